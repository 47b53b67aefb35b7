using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal.Response;

using CyraRel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;


namespace CyraRel.OmegaNFHelper
{
    public static class Converter
    {

        public static ResponseInvoice NFResponseToResponseInvoiceIssuer(NFResponse response)
        {
            // The status passed to the constructor is BadRequest, and nothing below changes it, so
            // callers have to read success rather than the HTTP status. The description starts
            // empty and is overwritten from Message.
            ResponseInvoice responseInvoice = new ResponseInvoice(System.Net.HttpStatusCode.BadRequest,string.Empty);
            // NFResponse's constructor always creates a CertificateInformation, so this is null
            // only when a caller or the deserializer sets it to null. A missing ValidityDate
            // becomes DateTime.MinValue through GetValueOrDefault.
            if (response.CertificateInformation != null)
                responseInvoice.certificateInformation = new RalsaZo.InvoiceIssuer.Models.Fiscal.Response.CertificateInformation
                {
                    issuer = response.CertificateInformation.Issuer,
                    subject = response.CertificateInformation.Subject,
                    type = response.CertificateInformation.Type,
                    validityDate = response.CertificateInformation.ValidityDate.GetValueOrDefault()
                };

            responseInvoice.success = response.Success;
            responseInvoice.description = response.Message;
            responseInvoice.invoiceNumber = response.InvoiceNumber;
            // The integer code becomes its decimal text here; GetIntResponseCode performs the
            // reverse conversion.
            responseInvoice.code = response.Code.ToString();
            responseInvoice.protocol = response.Protocol;
            return responseInvoice;
        }

        public static NFResponse ResponseInvoiceToNFResponse(ResponseInvoice responseInvoice)
        {
            NFResponse response = new NFResponse();
            if (responseInvoice.certificateInformation != null)
                response.CertificateInformation = new OmegaNFHelper.CertificateInformation
                {
                    Issuer = responseInvoice.certificateInformation.issuer,
                    Subject = responseInvoice.certificateInformation.subject,
                    Type = responseInvoice.certificateInformation.type,
                    ValidityDate = responseInvoice.certificateInformation.validityDate,
                    UsedDesktop = true
                };

            response.Success = responseInvoice.success;
            response.Message = responseInvoice.description;
            // The code is converted back through GetIntResponseCode, so a null, empty or
            // unparsable code becomes 0 rather than throwing.
            response.Code = GetIntResponseCode(responseInvoice.code);
            // If invoiceNumber is null, InvoiceNumber keeps its default of 0.
            if (responseInvoice.invoiceNumber != null)
                response.InvoiceNumber = (int)responseInvoice.invoiceNumber.Value;
            response.Protocol = responseInvoice.protocol;
            // The XML fields are null whenever file, request or response is null; nothing here
            // fails on a missing file.
            response.SentXml = responseInvoice?.file?.request?.xml;
            response.ReceivedXml = responseInvoice?.file?.response?.xml;
            return response;
        }


        /// <summary>
        /// Converts a base NFResponse into a derived response type by serializing it to JSON and
        /// reading it back. Members that exist only on T are absent from the JSON, so they keep
        /// whatever T's constructor sets. For SendResponse that means a fresh, empty
        /// InquireResponse.
        /// </summary>
        public static T CastResponse<T>(NFResponse nfResponse)
        {
            return Deserialize<T>(JsonConvert.SerializeObject(nfResponse));
        }


        /// <summary>
        /// Builds the send result from the shared fields, then adds the QR code and invoice key
        /// that only SendResponse carries.
        /// </summary>
        public static SendResponse ResponseInvoiceToSendResponse(ResponseInvoice responseInvoice)
        {
            SendResponse response = CastResponse<SendResponse>(ResponseInvoiceToNFResponse(responseInvoice));
            response.QRCode = responseInvoice.qrcode;
            response.InvoiceKey = responseInvoice?.invoice?.Danfe;
            // The nested inquire result is rebuilt only on success. On failure it stays the empty
            // instance that SendResponse's constructor created, not null.
            if (response.Success)
            {
                // The inquire result comes from the same responseInvoice, so it repeats the outer
                // success, message, code and protocol.
                response.InquireResponse = CastResponse<InquireResponse>(ResponseInvoiceToInquireResponse(responseInvoice));
            }
            return response;
        }

        public static InquireResponse ResponseInvoiceToInquireResponse(ResponseInvoice responseInvoice)
        {
            return CastResponse<InquireResponse>(ResponseInvoiceToNFResponse(responseInvoice));
        }

        public static CancelResponse ResponseInvoiceToCancelResponse(ResponseInvoice responseInvoice)
        {
            // The cancel result's Html is filled from danfe, not from any XML field.
            CancelResponse response = CastResponse<CancelResponse>(ResponseInvoiceToNFResponse(responseInvoice));
            response.Html = responseInvoice.danfe;
            return response;
        }

        /// <summary>
        /// Converts a legacy send result back into a ResponseInvoice.
        /// </summary>
        public static ResponseInvoice SendResponseToResponseInvoiceIsser(SendResponse response)
        {
            ResponseInvoice responseInvoice = NFResponseToResponseInvoiceIssuer(response);
            // When an inquire result is present, it replaces the one built from the send fields
            // entirely. Only danfe and qrcode are then taken from the outer response. Because
            // SendResponse's constructor always creates InquireResponse, this replacement is the
            // usual path.
            if (response.InquireResponse != null)
                responseInvoice = InquireResponseToResponseInvoiceIssuer(response.InquireResponse);
            responseInvoice.danfe = response.InvoiceKey;
            responseInvoice.qrcode = response.QRCode;
            return responseInvoice;
        }

        public static ResponseInvoice InquireResponseToResponseInvoiceIssuer(InquireResponse response)
        {
            return NFResponseToResponseInvoiceIssuer(response);
        }

        public static ResponseInvoice CancelResponseToResponseInvoiceIssuer(CancelResponse response)
        {
            return NFResponseToResponseInvoiceIssuer(response);
        }



        /// <summary>
        /// Returns 0 for a null or empty code, or for text whose numeric characters do not parse as
        /// an int (for example, too many digits). TryParse also leaves 0 on failure.
        /// </summary>
        public static int GetIntResponseCode(string strResponseCode)
        {
            int responseCode = 0;
            if (!string.IsNullOrEmpty(strResponseCode))
                int.TryParse(RalsaZo.Library.Text.GetNumericCharacters(strResponseCode), out responseCode);
            return responseCode;
        }

        /// <summary>
        /// Reads dates as "dd/MM/yyyy HH:mm:ss" first, then retries with dashes. Any exception
        /// triggers the retry, not only a date error. If the second attempt also fails, its
        /// exception reaches the caller.
        /// </summary>
        public static T Deserialize<T>(string content)
        {
            T obj = default(T);
            try
            {
                obj = JsonConvert.DeserializeObject<T>(content, new IsoDateTimeConverter() { DateTimeFormat = "dd/MM/yyyy HH:mm:ss" });
            }
            catch
            {
                obj = JsonConvert.DeserializeObject<T>(content, new IsoDateTimeConverter() { DateTimeFormat = "dd-MM-yyyy HH:mm:ss" });
            }
            return obj;
        }

        /// <summary>
        /// Always writes dates with slashes, which matches the first format Deserialize tries.
        /// </summary>
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, new IsoDateTimeConverter() { DateTimeFormat = "dd/MM/yyyy HH:mm:ss" });
        }
    }
}
