namespace RalsaZo.Library.SAT.Models
{
    /// <summary>SAT brands; "CS Devices" is PcSat.</summary>
    public enum SatModelEnum
    {
        Sweda = 1,
        Bematech,
        BematechSatGo,
        ElginSATI,
        ElginSATII,
        ElginSmartSat,
        ElginMFE,
        Gertec,
        Urano,
        Kryptus,
        Dimep,
        Tanca,
        Nitere,
        Daruma,
        ControlID,
        Epson,
        PcSat
    }

    /// <summary>
    /// The common part of every SAT answer: "numeroSessao|EEEEE|CCCC|mensagem|cod|mensagemSEFAZ|...".
    /// </summary>
    public class SatResponse
    {
        public int SessionCode { get; set; }
        /// <summary>EEEEE: 06000 sale authorised, 07000 cancelled, 10000 status read.</summary>
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string SefazCode { get; set; }
        public string SefazMessage { get; set; }
        /// <summary>The CF-e XML the SAT returned (decoded from base 64).</summary>
        public string Xml { get; set; }
        public string RawResponse { get; set; }
    }

    /// <summary>Result of a sale (EnviarDadosVenda) or of a cancellation (CancelarUltimaVenda).</summary>
    public class SatSendResponse : SatResponse
    {
        /// <summary>The 44-digit access key, without the "CFe" prefix.</summary>
        public string InvoiceKey { get; set; }
        public string TimeStamp { get; set; }
        public decimal TotalAmount { get; set; }
        public string CustomerDocument { get; set; }
        public string QRCodeSignature { get; set; }
        /// <summary>QR code content: key|timestamp|total|customer document|signature.</summary>
        public string QRCode { get; set; }
    }

    /// <summary>Result of ConsultarStatusOperacional.</summary>
    public class SatOperationalStatus : SatResponse
    {
        public string SerialNumber { get; set; }
        public string LanIp { get; set; }
        public string LanStatus { get; set; }
        public string BatteryLevel { get; set; }
        public string CurrentDateTime { get; set; }
        public string SoftwareVersion { get; set; }
        public string LayoutVersion { get; set; }
        public string LastCfe { get; set; }
        public string LastTransmission { get; set; }
        public string CertificateExpiration { get; set; }
        public string OperationState { get; set; }
    }
}
