namespace CyraRel
{
    /// <summary>What the service wizards hand to their workers: the port and, for the local server, the IP.</summary>
    public class ConfigServiceParameter
    {
        public string Ip { get; set; }
        public int Port { get; set; }

        public ConfigServiceParameter(int port)
        {
            Port = port;
        }

        public ConfigServiceParameter(string ip, int port)
        {
            Ip = ip;
            Port = port;
        }
    }
}
