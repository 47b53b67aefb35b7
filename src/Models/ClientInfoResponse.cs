/*
 * Describes the client machine and app: version, date, operating system, bitness, drivers, machine
 * name and IP list. It also gives the local server settings, whether the server is running, and a
 * status message.
 */
namespace CyraRel.Models
{
    public class ClientInfoResponse : BaseResponse
    {
        public string version { get; set; }
        public string date { get; set; }
        public string operationSystem { get; set; }
        public bool is64Bit { get; set; }
        public string[] drivers { get; set; }
        public string machineName { get; set; }
        public string[] ipList { get; set; }
        public bool localServerEnabled { get; set; }
        public string localServerIp { get; set; }
        public int localServerPort { get; set; }
        public bool localServerRunning { get; set; }
        public string localServerMessage { get; set; }
    }
}
