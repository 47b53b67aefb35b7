using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using RalsaZo.Interfaces.Logging;
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.InvoiceIssuer.Interfaces.Business;
using RalsaZo.InvoiceIssuer.Models.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal.Response;
using RalsaZo.InvoiceIssuer.Models.Validation;
using RalsaZo.InvoiceIssuer.Models.ViewModel;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// The issuer: builds the NF-e/NFC-e 4.00 documents, signs them with the request's certificate,
    /// sends them to the tax authority's web service of the invoice's state and environment and
    /// answers with the authority's status, the protocol, the XML and the DANFE as HTML. Any fault
    /// comes back as an unsuccessful ResponseInvoice, never as an exception.
    /// </summary>
    public partial class InvoiceIssuerBusiness : IInvoiceIssuerBusiness
    {
        private static readonly Random random = new Random();
        private const int INQUIRE_ATTEMPTS = 3;
        private const int INQUIRE_WAIT_MILLISECONDS = 2000;

        private readonly ProviderService providerService;
        private readonly ILoggerInvoiceIssuer logger;
        private readonly IConfiguration configuration;
        private readonly InvoiceIssuerControl invoiceIssuerControl;
        private readonly DanfeBusiness danfeBusiness;

        /// <summary>
        /// context is not used by the desktop (it passes null).
        /// </summary>
        public InvoiceIssuerBusiness(ProviderService providerService, ILoggerInvoiceIssuer logger, object context, IConfiguration configuration, InvoiceIssuerControl invoiceIssuerControl, DanfeBusiness danfeBusiness)
        {
            this.providerService = providerService;
            this.logger = logger;
            this.configuration = configuration;
            this.invoiceIssuerControl = invoiceIssuerControl ?? new InvoiceIssuerControl(configuration);
            this.danfeBusiness = danfeBusiness ?? new DanfeBusiness(configuration);
        }

        /// <summary>Sends the invoice as it is (its items carry their taxes).</summary>
        public Task<ResponseInvoice> SendAsync(RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "Send", () => Send(requestInfo, request, TRANSMITE_NFCE.ALWAYS_TRANSMIT, false));
        }

        /// <summary>Computes the items' taxes from the tax matrix, then sends.</summary>
        public Task<ResponseInvoice> CalcAndSendAsync(RequestInfoMup requestInfo, RequestInvoice request, TRANSMITE_NFCE transmit)
        {
            return Run(requestInfo, "CalcAndSend", () => Send(requestInfo, request, transmit, true));
        }

        /// <summary>
        /// The result of a send: by the receipt (nRec, in invoice.Protocol) while the invoice is not
        /// issued, otherwise by the access key. An authorised invoice gets its nfeProc and DANFE.
        /// </summary>
        public Task<ResponseInvoice> InquireAsync(RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "Inquire", () => Inquire(requestInfo, request));
        }

        /// <summary>Situation of an invoice by its access key (invoice.Danfe).</summary>
        public Task<ResponseInvoice> InquireInvoiceAsync(RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "InquireInvoice", () => InquireInvoice(requestInfo, request));
        }

        /// <summary>Cancel event (110111) of an authorised invoice.</summary>
        public Task<ResponseInvoice> CancelAsync(RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "Cancel", () => Cancel(requestInfo, request));
        }

        /// <summary>Voids the number range of request.skipNumber (inutilização).</summary>
        public Task<ResponseInvoice> SkipNumberAsync(RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "SkipNumber", () => SkipNumber(requestInfo, request));
        }

        /// <summary>The event of request.incident (carta de correção unless it names another type).</summary>
        public Task<ResponseInvoice> EventAsync(RequestInfoMup requestInfo, RequestInvoice request, EnumMethodRequest methodRequest)
        {
            return Run(requestInfo, "Event", () => Event(requestInfo, request));
        }

        /// <summary>The DANFE of request.invoice as HTML.</summary>
        public Task<ResponseInvoice> GenerateDanfeAsync(RequestInfoMup requestInfo, RequestInvoice request)
        {
            return Run(requestInfo, "GenerateDanfe", () =>
            {
                if (request?.invoice == null) return Fail(HttpStatusCode.BadRequest, "Nota fiscal não informada");
                var response = new ResponseInvoice(HttpStatusCode.OK, "DANFE gerado");
                response.invoice = request.invoice;
                response.invoiceNumber = request.invoice.InvoiceNumber;
                response.qrcode = request.invoice.QRCode;
                response.danfe = danfeBusiness.Generate(request.invoice);
                return response;
            });
        }

        private Task<ResponseInvoice> Run(RequestInfoMup requestInfo, string operation, Func<ResponseInvoice> job)
        {
            return Task.Run(() =>
            {
                try
                {
                    ResponseInvoice response = job();
                    logger?.Information(requestInfo, string.Format("InvoiceIssuer {0} [{1}] {2}", operation, response.code, response.description));
                    return response;
                }
                catch (Exception ex)
                {
                    logger?.Error(requestInfo, "InvoiceIssuer " + operation, ex);
                    var response = Fail(HttpStatusCode.InternalServerError, ex.Message);
                    response.errors.Add(new ErrorMessage(null, ex.Message));
                    return response;
                }
            });
        }

        private ResponseInvoice Send(RequestInfoMup requestInfo, RequestInvoice request, TRANSMITE_NFCE transmit, bool calculate)
        {
            Invoice invoice = request?.invoice;
            if (invoice == null) return Fail(HttpStatusCode.BadRequest, "Nota fiscal não informada");
            if (request.certificate == null) return Fail(HttpStatusCode.BadRequest, "Certificado não informado");

            List<ErrorMessage> errors = NFeXml.Validate(invoice);
            if (errors.Count == 0 && calculate) errors = NFeXml.CalculateTaxes(invoice);
            if (errors.Count > 0) return Invalid(errors, invoice);

            bool nfce = invoice.InvoiceModel == EnumInvoiceModel.NFCe;
            DateTime issueDate = invoice.IssueDate ?? DateTime.Now;
            invoice.IssueDate = issueDate;
            int cNF;
            do cNF = random.Next(10000000, 100000000); while (cNF == invoice.InvoiceNumber);

            XElement nfe = NFeXml.BuildNFe(invoice, issueDate, cNF);
            int cUF = invoice.CompanyFatAddress.StateIbgeCode;
            Provider provider = invoiceIssuerControl.GetProvider(cUF, invoice.InvoiceModel, invoice.Environment, InvoiceIssuerControl.AUTORIZACAO);

            // NFC-e is authorised synchronously; an NF-e batch gets a receipt to inquire.
            string signed = providerService.Sign(provider, NFeXml.ToXml(NFeXml.EnviNFe(NewBatchID(), nfce, nfe)), request.certificate);
            XElement enviNFe = XElement.Parse(signed);
            XElement signedNFe = NFeXml.Find(enviNFe, "NFe");

            if (nfce)
            {
                invoiceIssuerControl.GetNfceUrls(cUF, out string qrCodeUrl, out string queryUrl);
                invoice.QRCode = NFeXml.QRCode(qrCodeUrl, invoice.Danfe, NFeXml.TpAmb(invoice.Environment), invoice.QRCodeTokenID, invoice.QRCodeTokenCsc);
                // infNFeSupl sits between infNFe and the signature, outside what is signed.
                NFeXml.Find(signedNFe, "infNFe").AddAfterSelf(new XElement(NFeXml.Ns + "infNFeSupl",
                    new XElement(NFeXml.Ns + "qrCode", invoice.QRCode), new XElement(NFeXml.Ns + "urlChave", queryUrl)));
            }
            invoice.Xml = NFeXml.ToXml(signedNFe);

            string answer = Post(requestInfo, provider, NFeXml.ToXml(enviNFe), request.certificate);
            var response = Answer(request, invoice.Xml, answer);
            response.invoice = invoice;
            response.invoiceNumber = invoice.InvoiceNumber;
            response.qrcode = invoice.QRCode;
            if (string.IsNullOrEmpty(answer)) return response;

            XElement ret = XElement.Parse(answer);
            XElement protNFe = NFeXml.Find(ret, "protNFe");
            if (protNFe != null)
            {
                Authorise(response, invoice, protNFe);
            }
            else
            {
                response.code = Child(ret, "cStat");
                response.description = Child(ret, "xMotivo");
                response.success = response.code == "103";
                // The receipt of the batch, for the inquiry that follows.
                response.protocol = NFeXml.Value(ret, "nRec");
            }
            return response;
        }

        private ResponseInvoice Inquire(RequestInfoMup requestInfo, RequestInvoice request)
        {
            Invoice invoice = request?.invoice;
            if (invoice == null) return Fail(HttpStatusCode.BadRequest, "Nota fiscal não informada");
            string key = invoice.Danfe;
            bool byReceipt = !invoice.Issued && !string.IsNullOrEmpty(invoice.Protocol);
            if (!byReceipt && NFeXml.Digits(key).Length != 44) return Fail(HttpStatusCode.BadRequest, "Chave de acesso inválida");

            int cUF = key != null && key.Length >= 2 ? int.Parse(key.Substring(0, 2)) : invoice.CompanyFatAddress?.StateIbgeCode ?? 0;
            int tpAmb = NFeXml.TpAmb(invoice.Environment);
            Provider provider = invoiceIssuerControl.GetProvider(cUF, invoice.InvoiceModel, invoice.Environment, byReceipt ? InvoiceIssuerControl.RET_AUTORIZACAO : InvoiceIssuerControl.CONSULTA_PROTOCOLO);
            string xml = NFeXml.ToXml(byReceipt ? NFeXml.ConsReciNFe(tpAmb, invoice.Protocol) : NFeXml.ConsSitNFe(tpAmb, key));

            string answer = null;
            XElement ret = null;
            // 105: the batch is still being processed; ask again a little later.
            for (int attempt = 1; attempt <= INQUIRE_ATTEMPTS; attempt++)
            {
                answer = Post(requestInfo, provider, xml, request.certificate);
                if (string.IsNullOrEmpty(answer)) break;
                ret = XElement.Parse(answer);
                if (Child(ret, "cStat") != "105" || attempt == INQUIRE_ATTEMPTS) break;
                Thread.Sleep(INQUIRE_WAIT_MILLISECONDS);
            }

            var response = Answer(request, xml, answer);
            response.invoice = invoice;
            response.invoiceNumber = invoice.InvoiceNumber;
            response.qrcode = invoice.QRCode;
            if (ret == null) return response;

            XElement protNFe = NFeXml.Find(ret, "protNFe");
            if (protNFe != null)
            {
                Authorise(response, invoice, protNFe);
            }
            else
            {
                response.code = Child(ret, "cStat");
                response.description = Child(ret, "xMotivo");
                response.success = false;
            }
            return response;
        }

        private ResponseInvoice InquireInvoice(RequestInfoMup requestInfo, RequestInvoice request)
        {
            Invoice invoice = request?.invoice;
            string key = NFeXml.Digits(invoice?.Danfe ?? request?.incident?.AccessKey);
            if (key.Length != 44) return Fail(HttpStatusCode.BadRequest, "Chave de acesso inválida");

            EnumEnvironment environment = invoice?.Environment ?? request.incident.Environment;
            EnumInvoiceModel model = key.Substring(20, 2) == "65" ? EnumInvoiceModel.NFCe : EnumInvoiceModel.NFe;
            Provider provider = invoiceIssuerControl.GetProvider(int.Parse(key.Substring(0, 2)), model, environment, InvoiceIssuerControl.CONSULTA_PROTOCOLO);
            string xml = NFeXml.ToXml(NFeXml.ConsSitNFe(NFeXml.TpAmb(environment), key));

            string answer = Post(requestInfo, provider, xml, request.certificate);
            var response = Answer(request, xml, answer);
            response.invoice = invoice;
            response.invoiceNumber = long.Parse(key.Substring(25, 9));
            if (string.IsNullOrEmpty(answer)) return response;

            XElement ret = XElement.Parse(answer);
            response.code = Child(ret, "cStat");
            response.description = Child(ret, "xMotivo");
            // 100 autorizada, 101 cancelada, 150/151 the same out of time, 110 denegada.
            response.success = new[] { "100", "101", "110", "150", "151" }.Contains(response.code);
            response.protocol = NFeXml.Value(NFeXml.Find(ret, "protNFe"), "nProt");
            if (invoice != null && response.success)
            {
                invoice.Protocol = response.protocol;
                invoice.ProtocolXml = NFeXml.Find(ret, "protNFe")?.ToString(SaveOptions.DisableFormatting);
            }
            return response;
        }

        private ResponseInvoice Cancel(RequestInfoMup requestInfo, RequestInvoice request)
        {
            Invoice invoice = request?.invoice;
            if (invoice == null) return Fail(HttpStatusCode.BadRequest, "Nota fiscal não informada");
            if (request.certificate == null) return Fail(HttpStatusCode.BadRequest, "Certificado não informado");

            string key = NFeXml.Digits(invoice.Danfe);
            string justification = (invoice.CancelReason ?? request.incident?.Description ?? string.Empty).Trim();
            var errors = new List<ErrorMessage>();
            if (key.Length != 44) errors.Add(new ErrorMessage("E120", "Chave de acesso da nota inválida"));
            if (string.IsNullOrEmpty(invoice.Protocol)) errors.Add(new ErrorMessage("E121", "Protocolo de autorização da nota não informado"));
            if (justification.Length < 15 || justification.Length > 255) errors.Add(new ErrorMessage("E122", "A justificativa do cancelamento deve ter de 15 a 255 caracteres"));
            if (errors.Count > 0) return Invalid(errors, invoice);

            ResponseInvoice response = SendEvent(requestInfo, request, key, invoice.Environment, NFeXml.EVENT_CANCEL, 1, invoice.Protocol, justification, out string procEvento, out XElement retEvento);
            response.invoice = invoice;
            response.invoiceNumber = invoice.InvoiceNumber;
            if (response.success)
            {
                invoice.CancelXml = procEvento;
                invoice.CancelProtocol = response.protocol;
                invoice.CancelProtocolXml = retEvento?.ToString(SaveOptions.DisableFormatting);
            }
            return response;
        }

        private ResponseInvoice Event(RequestInfoMup requestInfo, RequestInvoice request)
        {
            Incident incident = request?.incident;
            if (incident == null) return Fail(HttpStatusCode.BadRequest, "Evento não informado");
            if (request.certificate == null) return Fail(HttpStatusCode.BadRequest, "Certificado não informado");

            string key = NFeXml.Digits(string.IsNullOrEmpty(incident.AccessKey) ? request.invoice?.Danfe : incident.AccessKey);
            int eventType = incident.EventType > 0 ? incident.EventType : NFeXml.EVENT_CORRECTION;
            int sequence = incident.Sequence > 0 ? incident.Sequence : 1;
            string text = (incident.Description ?? string.Empty).Trim();
            var errors = new List<ErrorMessage>();
            if (key.Length != 44) errors.Add(new ErrorMessage("E130", "Chave de acesso da nota inválida"));
            if (eventType != NFeXml.EVENT_CORRECTION) errors.Add(new ErrorMessage("E131", string.Format("Tipo de evento {0} não suportado", eventType)));
            if (text.Length < 15 || text.Length > 1000) errors.Add(new ErrorMessage("E132", "O texto da correção deve ter de 15 a 1000 caracteres"));
            if (sequence > 20) errors.Add(new ErrorMessage("E133", "Número de sequência do evento inválido"));
            if (errors.Count > 0) return Invalid(errors, request.invoice);

            EnumEnvironment environment = incident.Environment != 0 ? incident.Environment : request.invoice?.Environment ?? EnumEnvironment.Production;
            ResponseInvoice response = SendEvent(requestInfo, request, key, environment, eventType, sequence, null, text, out string procEvento, out XElement retEvento);
            response.invoice = request.invoice;
            if (response.success)
            {
                incident.Protocol = response.protocol;
                incident.Xml = procEvento;
            }
            return response;
        }

        /// <summary>
        /// Builds, signs and sends one event; the answer's retEvento gives the status (135/136/155
        /// registered). procEvento is the signed event with its retEvento.
        /// </summary>
        private ResponseInvoice SendEvent(RequestInfoMup requestInfo, RequestInvoice request, string key, EnumEnvironment environment, int eventType, int sequence, string protocol, string text, out string procEvento, out XElement retEvento)
        {
            procEvento = null;
            retEvento = null;
            EnumInvoiceModel model = key.Substring(20, 2) == "65" ? EnumInvoiceModel.NFCe : EnumInvoiceModel.NFe;
            Provider provider = invoiceIssuerControl.GetProvider(int.Parse(key.Substring(0, 2)), model, environment, InvoiceIssuerControl.RECEPCAO_EVENTO);
            XElement envEvento = NFeXml.EnvEvento(NewBatchID(), NFeXml.TpAmb(environment), key, eventType, sequence, DateTime.Now, protocol, text);
            string signed = providerService.Sign(provider, NFeXml.ToXml(envEvento), request.certificate);
            XElement evento = NFeXml.Find(XElement.Parse(signed), "evento");

            string answer = Post(requestInfo, provider, signed, request.certificate);
            var response = Answer(request, NFeXml.ToXml(evento), answer);
            if (string.IsNullOrEmpty(answer)) return response;

            XElement ret = XElement.Parse(answer);
            retEvento = NFeXml.Find(ret, "retEvento");
            XElement source = retEvento ?? ret;
            response.code = NFeXml.Value(source, "cStat");
            response.description = NFeXml.Value(source, "xMotivo");
            response.protocol = NFeXml.Value(retEvento, "nProt");
            response.success = retEvento != null && new[] { "135", "136", "155" }.Contains(response.code);
            if (response.success)
                procEvento = NFeXml.ToXml(new XElement(NFeXml.Ns + "procEventoNFe", new XAttribute("versao", NFeXml.EVENT_VERSION), evento, retEvento));
            return response;
        }

        private ResponseInvoice SkipNumber(RequestInfoMup requestInfo, RequestInvoice request)
        {
            SkipNumber skip = request?.skipNumber;
            if (skip == null) return Fail(HttpStatusCode.BadRequest, "Inutilização não informada");
            if (request.certificate == null) return Fail(HttpStatusCode.BadRequest, "Certificado não informado");

            var errors = new List<ErrorMessage>();
            long.TryParse(skip.StartNumber, out long start);
            long.TryParse(skip.EndNumber, out long end);
            int.TryParse(skip.InvoiceSerie, out int serie);
            string justification = (skip.Justification ?? string.Empty).Trim();
            if (skip.InvoiceModel != EnumInvoiceModel.NFe && skip.InvoiceModel != EnumInvoiceModel.NFCe) errors.Add(new ErrorMessage("E140", string.Format("Modelo de nota {0} não inutilizado por este emissor", skip.InvoiceModel)));
            if (NFeXml.Digits(skip.Cnpj).Length != 14) errors.Add(new ErrorMessage("E141", "CNPJ do emitente inválido"));
            if (start < 1 || end < start || end > 999999999) errors.Add(new ErrorMessage("E142", "Faixa de numeração inválida"));
            if (serie < 0 || serie > 999 || string.IsNullOrEmpty(skip.InvoiceSerie)) errors.Add(new ErrorMessage("E143", "Série inválida"));
            if (justification.Length < 15 || justification.Length > 255) errors.Add(new ErrorMessage("E144", "A justificativa da inutilização deve ter de 15 a 255 caracteres"));
            if (skip.StateCode < 11 || skip.StateCode > 53) errors.Add(new ErrorMessage("E145", "UF do emitente inválida"));
            if (errors.Count > 0) return Invalid(errors, null);

            string year = string.IsNullOrEmpty(skip.Year) || skip.Year == "0" ? DateTime.Now.Year.ToString() : skip.Year;
            Provider provider = invoiceIssuerControl.GetProvider(skip.StateCode, skip.InvoiceModel, skip.Environment, InvoiceIssuerControl.INUTILIZACAO);
            XElement inutNFe = NFeXml.InutNFe(NFeXml.TpAmb(skip.Environment), skip.StateCode, year, skip.Cnpj, NFeXml.Mod(skip.InvoiceModel), serie, start, end, justification);
            string signed = providerService.Sign(provider, NFeXml.ToXml(inutNFe), request.certificate);

            string answer = Post(requestInfo, provider, signed, request.certificate);
            var response = Answer(request, signed, answer);
            if (string.IsNullOrEmpty(answer)) return response;

            XElement ret = XElement.Parse(answer);
            response.code = NFeXml.Value(ret, "cStat");
            response.description = NFeXml.Value(ret, "xMotivo");
            response.protocol = NFeXml.Value(ret, "nProt");
            response.success = response.code == "102";
            return response;
        }

        /// <summary>
        /// An authorisation (protNFe) of the invoice: 100/150 make it issued, with its nfeProc,
        /// protocol and DANFE; any other status is the rejection.
        /// </summary>
        private void Authorise(ResponseInvoice response, Invoice invoice, XElement protNFe)
        {
            response.code = NFeXml.Value(protNFe, "cStat");
            response.description = NFeXml.Value(protNFe, "xMotivo");
            response.success = response.code == "100" || response.code == "150";
            if (!response.success) return;

            response.protocol = NFeXml.Value(protNFe, "nProt");
            invoice.Issued = true;
            invoice.Protocol = response.protocol;
            invoice.ProtocolXml = protNFe.ToString(SaveOptions.DisableFormatting);
            if (!string.IsNullOrEmpty(invoice.Xml) && !invoice.Xml.Contains("<nfeProc"))
                invoice.Xml = "<nfeProc versao=\"" + NFeXml.VERSION + "\" xmlns=\"" + NFeXml.Ns.NamespaceName + "\">" + invoice.Xml + invoice.ProtocolXml + "</nfeProc>";
            response.danfe = danfeBusiness.Generate(invoice);
        }

        /// <summary>
        /// The response around one exchange with the authority; an empty answer means no
        /// communication.
        /// </summary>
        private ResponseInvoice Answer(RequestInvoice request, string sentXml, string answer)
        {
            ResponseInvoice response;
            if (string.IsNullOrEmpty(answer))
            {
                response = Fail(HttpStatusCode.ServiceUnavailable, "Sem comunicação com o serviço da SEFAZ");
                response.errors.Add(new ErrorMessage(null, response.description));
            }
            else
            {
                response = new ResponseInvoice(HttpStatusCode.OK, null) { success = false };
            }
            response.XML = answer;
            response.file = new FileInvoice { request = new FileXml(sentXml), response = new FileXml(answer) };
            response.certificateInformation = CertificateInformationOf(request.certificate);
            return response;
        }

        /// <summary>
        /// Posts the XML to the provider's web service; a failed TLS handshake is tried once more
        /// with TLS 1.2. Empty when nothing came back.
        /// </summary>
        private string Post(RequestInfoMup requestInfo, Provider provider, string xml, ICertificate certificate)
        {
            Request soapRequest = providerService.SoapClient.buildRequest(requestInfo, provider, xml, null, certificate, null, null);
            string answer = soapRequest.post(requestInfo);
            if (answer == Request.INVALID_HANDSHAKE)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                answer = soapRequest.post(requestInfo);
            }
            return answer == Request.INVALID_HANDSHAKE ? string.Empty : answer;
        }

        private static CertificateInformation CertificateInformationOf(ICertificate certificate)
        {
            var x509 = certificate?.X509Certificate;
            if (x509 == null) return null;
            return new CertificateInformation
            {
                issuer = x509.Issuer,
                subject = x509.Subject,
                type = x509.Subject.IndexOf("A3", StringComparison.Ordinal) > -1 ? "A3" : "A1",
                validityDate = x509.NotAfter,
            };
        }

        private static string Child(XElement element, string name) => element.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

        private static long NewBatchID() => DateTime.Now.Ticks % 1000000000000000L;

        private static ResponseInvoice Fail(HttpStatusCode statusCode, string description)
        {
            return new ResponseInvoice(statusCode, description) { success = false };
        }

        /// <summary>
        /// Refused before reaching the authority: code is the first error's code.
        /// </summary>
        private static ResponseInvoice Invalid(List<ErrorMessage> errors, Invoice invoice)
        {
            var response = Fail(HttpStatusCode.BadRequest, "Nota fiscal com informações inválidas");
            response.errors = errors;
            response.code = errors[0].code;
            response.invoice = invoice;
            return response;
        }
    }
}
