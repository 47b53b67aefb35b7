/*
 * Plain result of a service configuration step that does not derive from BaseResponse. Each of the
 * three constructors sets success and message, and may also set the address and port.
 */
namespace CyraRel.Models
{
    public class ConfigServiceResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }

        public ConfigServiceResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public ConfigServiceResult(bool success, string message, string ip, int port)
        {
            Success = success;
            Message = message;
            Ip = ip;
            Port = port;
        }

        /// <summary>
        /// Port-only form, so Ip stays null.
        /// </summary>
        public ConfigServiceResult(bool success, string message, int port)
        {
            Success = success;
            Message = message;
            Port = port;
        }
    }
}
