using Newtonsoft.Json;

namespace RalsaZo.Library.MercadoPago.Integration.Pix
{
    public class PixChargeRequest
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>The caller's own reference of what is paid (e.g. the operation ID).</summary>
        [JsonProperty("external_reference")]
        public string ExternalReference { get; set; }
        [JsonProperty("return_url")]
        public string ReturnUrl { get; set; }
        [JsonProperty("cancel_url")]
        public string CancelUrl { get; set; }
    }

    public class PixCharge
    {
        public const string StatusPending = "pending";
        public const string StatusApproved = "approved";
        public const string StatusCancelled = "cancelled";

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("external_reference")]
        public string ExternalReference { get; set; }
        /// <summary>The Pix copy-and-paste code (EMV BR Code).</summary>
        [JsonProperty("qr_code")]
        public string QrCode { get; set; }
        [JsonProperty("date_created")]
        public string DateCreated { get; set; }

        public bool IsApproved => Status == StatusApproved;
    }
}
