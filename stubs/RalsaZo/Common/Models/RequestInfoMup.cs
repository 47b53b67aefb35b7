namespace RalsaZo.Common.Models
{
    /// <summary>
    /// Who asks (application, installation) and the request's ID, passed to every business call.
    /// </summary>
    public class RequestInfoMup
    {
        public ApplicationEnvironmentEnum ApplicationEnvironment { get; }
        public InstallAttributes InstallAttributes { get; }
        public string RequestID { get; }

        public RequestInfoMup(ApplicationEnvironmentEnum applicationEnvironment, InstallAttributes installAttributes, string requestID)
        {
            ApplicationEnvironment = applicationEnvironment;
            InstallAttributes = installAttributes;
            RequestID = requestID;
        }

        public int InstallID => InstallAttributes?.InstallID ?? 0;

        public override string ToString()
        {
            return string.Format("[{0} install={1} request={2}]", ApplicationEnvironment, InstallID, RequestID);
        }
    }
}
