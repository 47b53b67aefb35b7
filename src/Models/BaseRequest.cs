/*
 * Common fields carried by every request type in these models: app version, authorization,
 * installation identifiers and domains, and invoice payload strings. Each specific request
 * inherits them.
 */
using System;

namespace CyraRel.Models
{
    public class BaseRequest
    {
        public string app_version { get; set; }
        public string authorization { get; set; }
        public int installId { get; set; }
        public string installationDomain { get; set; }
        public string invoiceRequest { get; set; }
        public RequestTypeEnum RequestType { get; set; }
        public string fullInstallationDomain { get; set; }
        /// <summary>
        /// Null when no segment is given, unlike installId, which defaults to zero.
        /// </summary>
        public Nullable<int> installSegmentID { get; set; }

        [Obsolete("Dependência RalsaZo.OmegaNF")]
        public string OmegaNFRequest { get; set; }
    }
}
