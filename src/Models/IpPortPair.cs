namespace CyraRel.Models
{
    /// <summary>
    /// An "IP:port" SSL binding of netsh.
    /// </summary>
    public class IpPortPair
    {
        public string Ip { get; set; }
        public int Port { get; set; }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Ip, Port);
        }
    }
}
