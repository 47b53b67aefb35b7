using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using RalsaZo.Library.Peripherals.Models;
using RalsaZo.Library.Peripherals.Models.Responses;

namespace RalsaZo.Library.Peripherals.Scales
{
    /// <summary>
    /// A scale on a serial port: ReadWeight writes the model's request and parses the model's answer frame.
    /// </summary>
    public abstract class BaseScale
    {
        protected const byte ENQ = 0x05;
        protected const byte STX = 0x02;
        protected const byte ETX = 0x03;

        protected ScaleConfiguration Configuration { get; private set; }

        public static BaseScale Create(ScaleModelsEnum model)
        {
            switch (model)
            {
                case ScaleModelsEnum.ToledoPrix:
                    return new ToledoPrixScale();
                case ScaleModelsEnum.UranoPOP:
                    return new UranoPopScale();
                default:
                    throw new ArgumentOutOfRangeException(nameof(model), "Modelo de balança não suportado: " + model);
            }
        }

        public void Configure(ScaleConfiguration configuration)
        {
            if (configuration == null || string.IsNullOrEmpty(configuration.Port))
                throw new InvalidOperationException("Porta da balança não configurada!");

            Configuration = configuration;
        }

        public ScaleReadWeightResponse ReadWeight()
        {
            if (Configuration == null)
                throw new InvalidOperationException("Porta da balança não configurada!");

            using (var port = new SerialPort(Configuration.Port, Configuration.BaudRate, Configuration.Parity, Configuration.DataBits, Configuration.StopBits))
            {
                port.ReadTimeout = Configuration.ReadTimeout;
                port.WriteTimeout = Configuration.ReadTimeout;
                port.Open();
                port.DiscardInBuffer();

                byte[] request = Request();
                port.Write(request, 0, request.Length);

                // Reads one frame: STX ... ETX.
                var frame = new StringBuilder();
                bool started = false;
                while (true)
                {
                    int b;
                    try { b = port.ReadByte(); }
                    catch (TimeoutException) { throw new TimeoutException("A balança não respondeu em " + Configuration.ReadTimeout + " ms."); }

                    if (b < 0) throw new IOException("A porta da balança foi fechada.");
                    if (b == STX) { started = true; frame.Clear(); continue; }
                    if (!started) continue;
                    if (b == ETX) break;
                    frame.Append((char)b);
                }

                return Parse(frame.ToString());
            }
        }

        protected virtual byte[] Request() => new[] { ENQ };

        /// <summary>Parses the frame's content (without STX/ETX).</summary>
        protected abstract ScaleReadWeightResponse Parse(string frame);
    }

    /// <summary>
    /// Toledo Prix: ENQ, answer STX + 5 digits of grams + ETX; "IIIII" unstable, "SSSSS" overload, "NNNNN" negative.
    /// </summary>
    public class ToledoPrixScale : BaseScale
    {
        protected override ScaleReadWeightResponse Parse(string frame)
        {
            switch (frame)
            {
                case "IIIII": return new ScaleReadWeightResponse { Weight = 0, Stable = false };
                case "SSSSS": throw new InvalidOperationException("Peso acima da capacidade da balança.");
                case "NNNNN": throw new InvalidOperationException("Peso negativo na balança.");
            }

            int grams;
            if (frame.Length != 5 || !int.TryParse(frame, out grams))
                throw new InvalidDataException("Resposta inválida da balança: " + frame);

            return new ScaleReadWeightResponse { Weight = grams / 1000m, Stable = true };
        }
    }

    /// <summary>
    /// Urano POP: ENQ, answer STX + status (E stable, I unstable, S overload, N negative) + 7 characters
    /// "000,000" (kg with a comma) + ETX.
    /// </summary>
    public class UranoPopScale : BaseScale
    {
        protected override ScaleReadWeightResponse Parse(string frame)
        {
            if (frame.Length != 8)
                throw new InvalidDataException("Resposta inválida da balança: " + frame);

            char status = frame[0];
            if (status == 'S') throw new InvalidOperationException("Peso acima da capacidade da balança.");
            if (status == 'N') throw new InvalidOperationException("Peso negativo na balança.");

            decimal weight;
            if ((status != 'E' && status != 'I') || !decimal.TryParse(frame.Substring(1).Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out weight))
                throw new InvalidDataException("Resposta inválida da balança: " + frame);

            return new ScaleReadWeightResponse { Weight = weight, Stable = status == 'E' };
        }
    }
}
