// DEVICE STAND-IN: this file stands in for a checkout scale (Toledo Prix or Urano POP) on a serial line, which
// cannot be had here. It sits on one end of a pseudo-terminal pair (socat pty,link=A pty,link=B: the program's
// ScaleConfiguration.Port is A, the stand-in opens B) and answers each weight request (ENQ) with the model's
// frame for the weight a test sets: the weight in kilograms, or Unstable/Overload/Negative for those states.
// A pty has no modem lines: stubs/setup.d/periph.sh lets Mono 6.8's SerialPort open one (see there).
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace RalsaZo.Library.Peripherals.Scales
{
    public class ScaleDevice : IDisposable
    {
        public enum PlateState { Stable, Unstable, Overload, Negative }

        private readonly ScaleModelsEnum model;
        private readonly SerialPort port;
        private readonly Thread thread;
        private volatile bool running = true;

        public decimal Weight { get; set; }
        public PlateState State { get; set; } = PlateState.Stable;

        public ScaleDevice(ScaleModelsEnum model, string portPath)
        {
            this.model = model;
            port = new SerialPort(portPath, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 200 };
            port.Open();
            thread = new Thread(Serve) { IsBackground = true, Name = "ScaleDevice" };
            thread.Start();
        }

        private void Serve()
        {
            while (running)
            {
                int b;
                try { b = port.ReadByte(); }
                catch (TimeoutException) { continue; }
                catch (Exception) { if (!running) return; Thread.Sleep(50); continue; }

                if (b != 0x05) continue;
                string frame = "\x02" + Frame() + "\x03";
                port.Write(frame);
            }
        }

        private string Frame()
        {
            if (model == ScaleModelsEnum.ToledoPrix)
            {
                switch (State)
                {
                    case PlateState.Unstable: return "IIIII";
                    case PlateState.Overload: return "SSSSS";
                    case PlateState.Negative: return "NNNNN";
                    default: return ((int)Math.Round(Weight * 1000m)).ToString("00000");
                }
            }

            char status = State == PlateState.Unstable ? 'I' : State == PlateState.Overload ? 'S' : State == PlateState.Negative ? 'N' : 'E';
            return status + Weight.ToString("000.000", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        public void Dispose()
        {
            running = false;
            try { port.Close(); } catch (Exception) { }
            thread.Join(1000);
        }
    }
}
