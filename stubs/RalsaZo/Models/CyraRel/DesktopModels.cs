using System;

namespace RalsaZo.Models.CyraRel
{
    /// <summary>Events of the desktop program that the ERP web API records.</summary>
    public enum DesktopLogTypes
    {
        ApplicationStarted = 1
    }

    public class SaveDesktopLogParameter
    {
        public int InstallID { get; set; }
        public string Authorization { get; set; }
        public string AppVersion { get; set; }
        public string DesktopClientID { get; set; }
        public DateTime? LastExecutionDate { get; set; }
        public string LastExecutionVersion { get; set; }
        public string MachineName { get; set; }
        public string OperationSystem { get; set; }
        public int Type { get; set; }
        public bool DotNetFramework47Installed { get; set; }

        public SaveDesktopLogParameter(int installID, string authorization, string appVersion, string desktopClientID, DateTime? lastExecutionDate, string lastExecutionVersion, string machineName, string operationSystem, int type, bool dotNetFramework47Installed)
        {
            InstallID = installID;
            Authorization = authorization;
            AppVersion = appVersion;
            DesktopClientID = desktopClientID;
            LastExecutionDate = lastExecutionDate;
            LastExecutionVersion = lastExecutionVersion;
            MachineName = machineName;
            OperationSystem = operationSystem;
            Type = type;
            DotNetFramework47Installed = dotNetFramework47Installed;
        }
    }

    public class ServerConfigParameter
    {
        public int InstallID { get; set; }

        public ServerConfigParameter(int installID)
        {
            InstallID = installID;
        }
    }

    public class ServerConfig
    {
        public string LocalServerIp { get; set; }
        public int LocalServerPort { get; set; }
    }

    public class ErrorReportParameter
    {
        public int InstallID { get; set; }
        public string Authorization { get; set; }
        public string AppVersion { get; set; }
        public string DesktopClientID { get; set; }
        public string ContactEmail { get; set; }
        public string ContactDomain { get; set; }
        public string SystemMessage { get; set; }
        public string UserMessage { get; set; }

        public ErrorReportParameter(int installID, string authorization, string appVersion, string desktopClientID, string contactEmail, string contactDomain, string systemMessage, string userMessage)
        {
            InstallID = installID;
            Authorization = authorization;
            AppVersion = appVersion;
            DesktopClientID = desktopClientID;
            ContactEmail = contactEmail;
            ContactDomain = contactDomain;
            SystemMessage = systemMessage;
            UserMessage = userMessage;
        }
    }
}
