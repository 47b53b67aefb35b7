using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RalsaZo.Library.MercadoPago.Integration.Pix;

namespace RalsaZo.Library.RalsaZoPaymentRouter
{
    /// <summary>
    /// Client of the payment router: Pix charges created, read and cancelled at the payment provider.
    /// </summary>
    public class PaymentRouterClient
    {
        private readonly string baseUrl;

        public PaymentRouterClient(string baseUrl)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
        }

        public PixCharge CreatePixCharge(PixChargeRequest request)
        {
            return Call("POST", "/pix/charges", JsonConvert.SerializeObject(request));
        }

        public PixCharge GetPixCharge(string id)
        {
            return Call("GET", "/pix/charges/" + Uri.EscapeDataString(id), null);
        }

        public PixCharge CancelPixCharge(string id)
        {
            return Call("POST", "/pix/charges/" + Uri.EscapeDataString(id) + "/cancel", "{}");
        }

        private PixCharge Call(string method, string path, string body)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                try
                {
                    string json;
                    if (body == null)
                        json = client.DownloadString(baseUrl + path);
                    else
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        json = client.UploadString(baseUrl + path, method, body);
                    }
                    return JsonConvert.DeserializeObject<PixCharge>(json);
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response)
                {
                    string message;
                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                        message = reader.ReadToEnd();
                    try { message = (string)Newtonsoft.Json.Linq.JObject.Parse(message)["message"] ?? message; } catch (JsonException) { }
                    throw new InvalidOperationException(string.Format("Provedor de pagamento: {0} ({1})", message, (int)response.StatusCode), ex);
                }
            }
        }
    }
}
