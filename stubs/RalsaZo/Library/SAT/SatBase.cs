using System;
using System.Globalization;
using System.Text;
using RalsaZo.Library.SAT.Models;

namespace RalsaZo.Library.SAT
{
    /// <summary>
    /// A SAT device of one brand, reached through its vendor library.
    /// </summary>
    public class SatBase
    {
        private static readonly Random random = new Random();
        private static readonly object randomLock = new object();

        private readonly ISatLibrary library;
        private readonly string activationCode;

        protected SatBase(ISatLibrary library, SatModelEnum model, string activationCode, string version)
        {
            this.library = library;
            this.activationCode = activationCode;
            Model = model;
            LayoutVersion = string.IsNullOrEmpty(version) ? "0.08" : version;
        }

        /// <summary>
        /// The SAT of the brand; null when the brand is unknown. Every brand speaks the specification's
        /// functions; here they are answered by the SAT stand-in (SatDevice).
        /// </summary>
        public static SatBase Create(string activationCode, SatModelEnum model, string version)
        {
            if (!Enum.IsDefined(typeof(SatModelEnum), model))
                return null;

            return new SatBase(new SatDevice(), model, activationCode, version);
        }

        public SatModelEnum Model { get; }
        /// <summary>The CNPJ and IE the SAT was activated with (the development kit's taxpayer).</summary>
        public virtual string IssuerCNPJ => "11111111111111";
        public virtual string IssuerIE => "111111111111";
        /// <summary>The software house CNPJ of the development kit.</summary>
        public virtual string SoftwareHouseCNPJ => "16716114000172";
        public string LayoutVersion { get; }

        public SatSendResponse Send(string saleXml)
        {
            int session = NewSession();
            return ParseSale(library.EnviarDadosVenda(session, activationCode, saleXml));
        }

        /// <summary>key is "CFe" + the 44 digits.</summary>
        public SatSendResponse Cancel(string key, string cancelXml)
        {
            int session = NewSession();
            return ParseSale(library.CancelarUltimaVenda(session, activationCode, key, cancelXml));
        }

        public SatOperationalStatus GetStatus()
        {
            int session = NewSession();
            string raw = library.ConsultarStatusOperacional(session, activationCode);
            string[] f = raw.Split('|');
            var status = new SatOperationalStatus();
            FillHeader(status, raw, f);
            if (f.Length >= 27)
            {
                status.SerialNumber = f[6];
                status.LanIp = f[8];
                status.LanStatus = f[14];
                status.BatteryLevel = f[15];
                status.CurrentDateTime = f[18];
                status.SoftwareVersion = f[19];
                status.LayoutVersion = f[20];
                status.LastCfe = f[21];
                status.LastTransmission = f[24];
                status.CertificateExpiration = f[25];
                status.OperationState = f[26];
            }
            return status;
        }

        private static int NewSession()
        {
            lock (randomLock) return random.Next(100000, 999999);
        }

        private static void FillHeader(SatResponse response, string raw, string[] f)
        {
            response.RawResponse = raw;
            response.SessionCode = f.Length > 0 && int.TryParse(f[0], out int session) ? session : 0;
            response.ErrorCode = f.Length > 1 ? f[1] : null;
            response.ErrorMessage = f.Length > 3 ? f[3] : raw;
            response.SefazCode = f.Length > 4 ? f[4] : null;
            response.SefazMessage = f.Length > 5 ? f[5] : null;
        }

        /// <summary>numeroSessao|EEEEE|CCCC|mensagem|cod|mensagemSEFAZ|arquivoCFeBase64|timeStamp|CFe+chave|valorTotal|CPFCNPJValue|assinaturaQRCODE</summary>
        private static SatSendResponse ParseSale(string raw)
        {
            string[] f = raw.Split('|');
            var response = new SatSendResponse();
            FillHeader(response, raw, f);
            if (f.Length >= 12)
            {
                response.Xml = Encoding.UTF8.GetString(Convert.FromBase64String(f[6]));
                response.TimeStamp = f[7];
                response.InvoiceKey = f[8].StartsWith("CFe") ? f[8].Substring(3) : f[8];
                response.TotalAmount = decimal.Parse(f[9], CultureInfo.InvariantCulture);
                response.CustomerDocument = f[10];
                response.QRCodeSignature = f[11];
                response.QRCode = string.Join("|", response.InvoiceKey, response.TimeStamp, f[9], f[10], f[11]);
            }
            return response;
        }
    }
}
