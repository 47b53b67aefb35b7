using CyraRel.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyraRel.Tests
{
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    /// <summary>
    /// Runs the built program (mono TelleRa.exe, as the README starts it) with its main service on the default port, and
    /// calls its HTTP operations as the ERP page does. Settings for a test are written before a Restart: the program
    /// reads the registry when it starts.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public static readonly string RepositoryFolder = FindRepositoryFolder();
        public static readonly string ProgramFolder = Path.Combine(RepositoryFolder, "src", "bin", "Debug", "net48");
        public static readonly string RegistryValuesFile = "/etc/mono/registry/LocalMachine/software/" + new AppGlobalConfiguration().REGISTRY_ROOT_PATH.Split('\\').Last().ToLowerInvariant() + "/values.xml";

        private Process program;

        public string BaseUrl { get; private set; }
        public HttpStatusCode LastStatus { get; private set; }
        public WebHeaderCollection LastHeaders { get; private set; }

        public ProgramFixture()
        {
            Restart(null);
        }

        /// <summary>Stops the program, lets the test write its settings, and starts the program again.</summary>
        public void Restart(Action configure)
        {
            Stop();
            UtilsConfiguration.ServicePort = new AppGlobalConfiguration().SERVICE_DEFAULT_PORT;
            configure?.Invoke();
            FlushSettings();
            BaseUrl = $"https://{new AppGlobalConfiguration().CERTIFICATE_MAIN_HOST}:{UtilsConfiguration.ServicePort}/Message";
            var startInfo = new ProcessStartInfo("mono", $"TelleRa.exe {new AppGlobalConfiguration().PARAM_SYSTEM_START}")
            {
                WorkingDirectory = ProgramFolder,
                UseShellExecute = false
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            program = Process.Start(startInfo);
            WebException lastError = null;
            for (int i = 0; i < 120; i++)
            {
                if (program.HasExited)
                    throw new InvalidOperationException($"The program ended with code {program.ExitCode} before its service answered");
                try
                {
                    if (Get("Test").Contains("OK!"))
                        return;
                }
                catch (WebException ex) { lastError = ex; }
                Thread.Sleep(500);
            }
            throw new TimeoutException($"The program's service did not answer {BaseUrl} ({lastError?.Status}: {lastError?.Message})");
        }

        /// <summary>
        /// Makes the call while the program's windows (its error window and message boxes carry its title) are each given
        /// the focus and the key: Return closes the error window by its focused button, Escape a message box.
        /// </summary>
        public static T Answering<T>(Func<T> call, string key = "Return")
        {
            var task = System.Threading.Tasks.Task.Run(call);
            while (!task.Wait(TimeSpan.FromSeconds(1)))
                Process.Start(new ProcessStartInfo("bash", $"-c \"for w in $(xdotool search --name '^{new AppGlobalConfiguration().APPLICATION_TITLE}$'); do xdotool windowfocus $w key {key}; done\"") { UseShellExecute = false })?.WaitForExit();
            return task.Result;
        }

        /// <summary>Writes this process's pending registry changes to disk for the program to read.</summary>
        public static void FlushSettings()
        {
            Registry.LocalMachine.OpenSubKey(new AppGlobalConfiguration().REGISTRY_ROOT_PATH, true)?.Flush();
        }

        public string Post(string operation, object body)
        {
            return Send("POST", operation, body == null ? "" : JsonConvert.SerializeObject(body));
        }

        public JObject PostJson(string operation, object body)
        {
            return JObject.Parse(Post(operation, body));
        }

        public string Get(string operation)
        {
            return Send("GET", operation, null);
        }

        public string Send(string method, string operation, string json)
        {
            var request = (HttpWebRequest)WebRequest.Create($"{BaseUrl}/{operation}");
            request.Method = method;
            request.KeepAlive = false;
            request.Timeout = 5 * 60 * 1000;
            if (json != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response is HttpWebResponse error) { response = error; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                LastStatus = response.StatusCode;
                LastHeaders = response.Headers;
                return reader.ReadToEnd();
            }
        }

        public void Stop()
        {
            if (program == null || program.HasExited)
                return;
            program.Kill();
            program.WaitForExit(10000);
        }

        public void Dispose()
        {
            Stop();
        }

        private static string FindRepositoryFolder()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (folder != null && !File.Exists(Path.Combine(folder.FullName, "CyraRel.sln")))
                folder = folder.Parent;
            return folder?.FullName ?? throw new DirectoryNotFoundException("CyraRel.sln");
        }
    }

    /// <summary>Shows one of the program's dialogs in this process, as the program does, and acts on it as a user would.</summary>
    public static class FormDriver
    {
        /// <summary>Runs showDialog on a UI thread of its own; every 200 ms act sees the open forms, and message boxes are answered OK.</summary>
        public static T Run<T>(Func<T> showDialog, Action<Form> act, int timeoutSeconds = 120)
        {
            T result = default(T);
            Exception error = null;
            string seen = "";
            var thread = new Thread(() =>
            {
                PostToThisThread();
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    seen = string.Join(" | ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ": " + string.Join(" / ", f.Controls.Cast<Control>().Select(c => c.Text))));
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Posted, not run in the tick: a dialog it opens would stop this timer until it closes
                        if (form.GetType().Name == "MessageBoxForm")
                            form.BeginInvoke((Action)(() => form.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "OK")?.PerformClick()));
                        else
                            form.BeginInvoke((Action)(() => act(form)));
                    }
                };
                timer.Start();
                try { result = showDialog(); }
                catch (Exception ex) { error = ex; }
                timer.Stop();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(timeoutSeconds * 1000))
                throw new TimeoutException("The dialog did not close: " + seen);
            if (error != null)
                throw error;
            return result;
        }

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts (BackgroundWorker ends, BeginInvoke) through one static control
        /// made on the first UI thread of the process; each dialog thread makes it again on itself.
        /// </summary>
        public static void PostToThisThread()
        {
            FieldInfo invokeControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            if (invokeControl == null)
                return;
            var control = new Control();
            control.CreateControl();
            invokeControl.SetValue(null, control);
        }

        public static TControl Control<TControl>(Form form, string name) where TControl : Control
        {
            return (TControl)form.Controls.Find(name, true).FirstOrDefault();
        }
    }
}
