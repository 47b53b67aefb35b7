/*
 * Appends timestamped text entries to one file per day, in a folder named after the install ID
 * under the executing assembly. Clear prunes those files, GenerateZipFile packs them into log.zip
 * in the same folder, and SendErrorReportWebApi sends that zip with an error report. Write
 * failures are swallowed, so SaveLog never throws to its caller.
 */
using RalsaZo.Library;
using RalsaZo.Library.Extensions;
using CyraRel.Logging;
using CyraRel.Models;
using SharpCompress.Writers;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace CyraRel.Utils
{
    public static class Log
    {
        /// <summary>
        /// This is how many files Clear spares, counted from the end of the GetFiles order, when
        /// onlyExceeding is set.
        /// </summary>
        private static int MAX_LOGS_KEPT = 30;

        public static void WriteError(string message, Exception exception = null, System.Reflection.MethodBase method = null, string additionalInfo = null)
        {
            Log.SaveLog(String.Format("(!) ERROR: {0}", message), exception, method, additionalInfo);
        }

        public static void WriteInformation(string message, System.Reflection.MethodBase method = null, string additionalInfo = null)
        {
            Log.SaveLog(message, null, method, additionalInfo);
        }

        public static void SaveLog(string message, Exception exception = null, System.Reflection.MethodBase method = null, string additionalInformation = null)
        {
            // Any failure, I/O errors included, ends in the empty catch below, and nothing is
            // written.
            try
            {
                StringBuilder sb = new StringBuilder();

                // An empty message falls back to the exception's message, and with no exception as
                // well the resulting NullReferenceException is caught and nothing is logged.
                if (String.IsNullOrEmpty(message))
                    message = exception.Message;

                sb.AppendFormat("* LOG: {0}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                sb.AppendFormat("- Message: {0}\r\n", message);

                if (method != null)
                    sb.AppendFormat("- Method: {0}\r\n", method.GetFullMethodName());

                if (exception != null)
                    sb.AppendFormat("- Exception:\r\n{0}\r\n", exception.GetFullExceptionMessage());

                if (!String.IsNullOrEmpty(additionalInformation))
                    sb.AppendFormat("- Additional Information:\r\n{0}\r\n", additionalInformation);

                sb.Append("----------------------------------------------------------------------------\r\n");

                String log = sb.ToString();

                // The file name comes from a separate DateTime.Now read, so an entry written at
                // midnight can carry one day's header in the next day's file.
                String path = GetLogFolder() + String.Format("\\{0}.txt", DateTime.Now.ToString("yyyy-MM-dd"));
                FileInfo file = new FileInfo(path);

                if (!file.Directory.Exists)
                    file.Directory.Create();

                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.Write(log);
                    sw.Close();
                }
            }
            catch
            {
                // silent
            }
        }

        private static String GetLogFolder()
        {
            return RalsaZo.Library.IO.GetFullPathFromRelative(System.Reflection.Assembly.GetExecutingAssembly(), String.Format("log\\{0}", UtilsConfiguration.InstallID));
        }

        public static void Clear(Boolean onlyExceeding = false)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(GetLogFolder());

            if (!directoryInfo.Exists)
                return;

            FileInfo[] files = directoryInfo.GetFiles();

            // Deletes files in GetFiles order. For example, with 45 files and onlyExceeding set, i
            // runs from 0 to 14 and 15 files go. With 20 files the bound is -10, so nothing is
            // deleted. A log.zip in the folder counts too.
            for (int i = 0; i < files.Length - (onlyExceeding? MAX_LOGS_KEPT : 0); i++)
                files[i].Delete();
        }

        public static Boolean GenerateZipFile()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(GetLogFolder());
            // No existence check is made here, so a missing folder makes GetFiles throw
            // DirectoryNotFoundException.
            FileInfo[] files = directoryInfo.GetFiles();

            if (files.Length < 1)
                return false;

            // FileMode.Create overwrites any earlier log.zip instead of appending to it.
            using (FileStream fileStream = new FileStream(GetLogFolder() + "\\log.zip", FileMode.Create))
            {
                SharpCompress.Writers.Zip.ZipWriterOptions compressionInfo = new SharpCompress.Writers.Zip.ZipWriterOptions(SharpCompress.Common.CompressionType.Deflate);
                using (SharpCompress.Writers.Zip.ZipWriter sharpCompressWriter = new SharpCompress.Writers.Zip.ZipWriter(fileStream, compressionInfo))
                {
                    foreach (FileInfo fi in files)
                    {
                        // Skips any .zip file in any letter case, including an earlier log.zip
                        // that was listed before this one was opened.
                        if (fi.Extension.ToLower() == ".zip")
                        {
                            continue;
                        }
                        // Bytes are copied from the reader's underlying stream, so no text
                        // decoding takes place.
                        using (Stream fs = fi.OpenText().BaseStream)
                        {
                            sharpCompressWriter.Write(fi.Name, fs);
                        }
                    }
                }
                fileStream.Flush();
            }

            return true;
        }

        public static Boolean IsLogEnabled()
        {
            // A missing LogEnabled key reads as null and counts as disabled, and SaveLog does not
            // check this flag.
            return Debugger.IsAttached || String.Equals(ConfigurationManager.AppSettings["LogEnabled"], "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string FormatStringToPost(string text)
        {
            if (String.IsNullOrEmpty(text))
                return text;

            // Spaces are encoded as plus signs.
            return HttpUtility.UrlEncode(text);
        }

        public static void SendErrorReportWebApi(ErrorReportInfo info)
        {
            var errorReportParameter = new RalsaZo.Models.CyraRel.ErrorReportParameter(UtilsConfiguration.InstallID, UtilsConfiguration.Authorization, UtilsDesktop.GetAppVersion(true), UtilsConfiguration.DesktopClientID, info.ContactEmail, info.ContactDomain, info.SystemMessage, info.UserMessage);
            // With an empty folder no zip is made and a null path is sent.
            string zipFilePath = Log.GenerateZipFile() ? $"{GetLogFolder()}\\log.zip" : null;
            UtilsApiErp.ErrorReport(errorReportParameter, zipFilePath);
        }

        public static Logger GetLogger(int installID = 0)
        {
            return new Logger();
        }

        public static LoggerInvoiceIssuer GetLoggerInvoiceIssuer(int installID = 0)
        {
            return new LoggerInvoiceIssuer();
        }
    }
}
