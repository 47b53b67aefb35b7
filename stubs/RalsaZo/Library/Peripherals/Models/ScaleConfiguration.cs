using System.IO.Ports;

namespace RalsaZo.Library.Peripherals.Models
{
    /// <summary>Serial settings of the scale; Port is a port name (COM1) or a device path (/dev/ttyUSB0).</summary>
    public class ScaleConfiguration
    {
        public string Port { get; set; }
        public int BaudRate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.None;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;
        /// <summary>Milliseconds to wait for the scale's answer.</summary>
        public int ReadTimeout { get; set; } = 2000;
    }
}
