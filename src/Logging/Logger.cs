using System;
using System.Configuration;
using RalsaZo.Interfaces.Logging;

namespace CyraRel.Logging
{
    /// <summary>
    /// Writes what the maker's business libraries log into this program's log (Utils.Log).
    /// </summary>
    public class Logger : ILoggerMup
    {
        public void Information(RequestInfoMup requestInfo, string message, string details = null)
        {
            Utils.Log.WriteInformation(Format(requestInfo, message), null, details);
        }

        public void Error(RequestInfoMup requestInfo, string message, Exception exception = null, string details = null)
        {
            Utils.Log.WriteError(Format(requestInfo, message), exception, null, details);
        }

        private static string Format(RequestInfoMup requestInfo, string message)
        {
            return requestInfo == null ? message : string.Format("{0} {1}", requestInfo, message);
        }
    }

    /// <summary>
    /// Logger of the invoice issuer (SOAP calls, signing).
    /// </summary>
    public class LoggerInvoiceIssuer : Logger, ILoggerInvoiceIssuer
    {
    }

    /// <summary>
    /// The settings the business libraries read: this program's appSettings.
    /// </summary>
    public class DesktopConfigurationMup : IConfigurationMup
    {
        public string this[string key] => ConfigurationManager.AppSettings[key];
    }
}
