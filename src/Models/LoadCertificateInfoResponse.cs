namespace CyraRel.Models
{
    /// <summary>
    /// Answer of LoadCertificateInfo: the CNPJ read from the chosen certificate.
    /// </summary>
    public class LoadCertificateInfoResponse : BaseResponse
    {
        public string certificateCnpj { get; set; }

        public LoadCertificateInfoResponse() : base()
        {

        }

        /// <summary>
        /// Copies only success and message from a generic response.
        /// </summary>
        public LoadCertificateInfoResponse(BaseResponse response) : base()
        {
            this.success = response.success;
            this.message = response.message;
        }
    }
}
