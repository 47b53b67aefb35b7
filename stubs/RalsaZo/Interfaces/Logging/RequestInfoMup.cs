namespace RalsaZo.Interfaces.Logging
{
    /// <summary>
    /// Who asks for an issuer operation: the environment, the installation and a request id that
    /// ties the log lines of one call together.
    /// </summary>
    public class RequestInfoMup
    {
        public RequestInfoMup(RalsaZo.Enums.Environment environment, int installID, string requestID, string userName = null, string ipAddress = null, string userAgent = null, string origin = null)
        {
            Environment = environment;
            InstallID = installID;
            RequestID = requestID;
            UserName = userName;
            IpAddress = ipAddress;
            UserAgent = userAgent;
            Origin = origin;
        }

        public RalsaZo.Enums.Environment Environment { get; }
        public int InstallID { get; }
        public string RequestID { get; }
        public string UserName { get; }
        public string IpAddress { get; }
        public string UserAgent { get; }
        public string Origin { get; }

        public override string ToString() => $"[{Environment}][install {InstallID}][{RequestID}]";
    }
}
