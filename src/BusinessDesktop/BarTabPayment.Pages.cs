using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using CyraRel.Models;
using CyraRel.Utils;
using RalsaZo.Library.MercadoPago.Integration.Pix;
using RalsaZo.Library.RalsaZoPaymentRouter;

namespace CyraRel.BusinessDesktop
{
    /// <summary>
    /// The Pix payment pages of a bar tab's bill. The browser opens PaymentRequest with the installation
    /// (installId, installationDomain, fullInstallationDomain), the tab (barTabNumber) and the user (userId);
    /// the page marks the consumption in payment, creates the Pix charge and links to PaymentReturnRequest and
    /// PaymentCancelRequest, which carry the charge (chargeId) and the operation (operationId).
    /// </summary>
    public partial class BarTabPayment
    {
        public Stream GetPaymentPage()
        {
            try
            {
                NameValueCollection query = GetQuery();
                BaseRequest installation = GetInstallation(query);
                long barTabNumber = long.Parse(Required(query, "barTabNumber"));
                long userID = long.Parse(Required(query, "userId"));

                BarTab barTab = new BarTab(DatabaseConfig.CreateFromBaseRequest(installation));

                GetBarTabResponse barTabResponse = barTab.GetBarTab(Copy(installation, new GetBarTabRequest() { BarTabNumber = barTabNumber }));
                if (!barTabResponse.success)
                    return ErrorPage(barTabResponse.message);
                if (barTabResponse.Consumption == null)
                    return ErrorPage(string.Format("Mesa/Comanda ({0}) não possui consumo", barTabNumber));

                decimal total = barTabResponse.Consumption.Items
                    .Where(item => !item.IsCanceled && !item.MovedToConsumptionID.HasValue)
                    .Sum(item => (decimal)item.ItemTotalValue);
                if (total <= 0)
                    return ErrorPage(string.Format("Mesa/Comanda ({0}) não possui valor a pagar", barTabNumber));

                string operationID = Guid.NewGuid().ToString();

                SetConsumptionStatusInPaymentResponse statusResponse = barTab.SetConsumptionStatusInPayment(Copy(installation, new SetConsumptionStatusInPaymentRequest()
                {
                    BarTabNumber = barTabNumber,
                    OperationID = operationID,
                    UserID = userID
                }));
                if (!statusResponse.success)
                    return ErrorPage(statusResponse.message);

                PixCharge charge;
                try
                {
                    charge = CreateRouterClient().CreatePixCharge(new PixChargeRequest()
                    {
                        Amount = total,
                        Description = string.Format("Mesa/Comanda {0}", barTabNumber),
                        ExternalReference = operationID
                    });
                }
                catch (Exception)
                {
                    barTab.ClearConsumptionStatusInPayment(Copy(installation, new ClearConsumptionStatusInPaymentRequest() { OperationID = operationID, ApprovalUserID = userID }));
                    throw;
                }

                Log.WriteInformation(string.Format("Cobrança Pix {0} criada para a Mesa/Comanda {1} (operação {2}, valor {3})", charge.Id, barTabNumber, operationID, total), MethodBase.GetCurrentMethod());

                string links = LinkQuery(installation, charge.Id, operationID, userID);

                return Page("Pagamento Pix",
                    string.Format("<h1>Mesa/Comanda {0}</h1>", barTabNumber) +
                    string.Format("<p>Valor: <strong id=\"amount\">R$ {0}</strong></p>", Html(total.ToString("N2", new CultureInfo("pt-BR")))) +
                    "<p>Pix copia e cola:</p>" +
                    string.Format("<textarea id=\"pixCode\" readonly rows=\"4\" cols=\"60\">{0}</textarea>", Html(charge.QrCode)) +
                    string.Format("<p>Cobrança: <span id=\"chargeId\">{0}</span></p>", Html(charge.Id)) +
                    string.Format("<p><a id=\"returnLink\" href=\"PaymentReturnRequest?{0}\">Já paguei</a> | <a id=\"cancelLink\" href=\"PaymentCancelRequest?{0}\">Cancelar pagamento</a></p>", Html(links)));
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return ErrorPage(ex.Message);
            }
        }

        public Stream GetPaymentReturnPage()
        {
            try
            {
                NameValueCollection query = GetQuery();
                BaseRequest installation = GetInstallation(query);
                string chargeID = Required(query, "chargeId");
                string operationID = Required(query, "operationId");
                int userID = int.Parse(Required(query, "userId"));

                PixCharge charge = CreateRouterClient().GetPixCharge(chargeID);
                if (charge.ExternalReference != operationID)
                    return ErrorPage(string.Format("A cobrança {0} não pertence à operação {1}", chargeID, operationID));

                if (!charge.IsApproved)
                {
                    return Page("Pagamento pendente",
                        string.Format("<h1 id=\"status\">Pagamento {0}</h1>", charge.Status == PixCharge.StatusCancelled ? "cancelado" : "pendente") +
                        string.Format("<p>Cobrança {0}: aguardando a confirmação do Pix.</p>", Html(charge.Id)) +
                        string.Format("<p><a id=\"returnLink\" href=\"PaymentReturnRequest?{0}\">Verificar novamente</a></p>", Html(LinkQuery(installation, chargeID, operationID, userID))));
                }

                CloseConsumptionResponse closeResponse = new BarTab(DatabaseConfig.CreateFromBaseRequest(installation)).CloseConsumption(Copy(installation, new CloseConsumptionRequest()
                {
                    OperationID = operationID,
                    UserID = userID
                }));
                if (!closeResponse.success)
                    return ErrorPage(closeResponse.message);

                Log.WriteInformation(string.Format("Cobrança Pix {0} paga: consumo da operação {1} fechado", chargeID, operationID), MethodBase.GetCurrentMethod());

                return Page("Pagamento aprovado",
                    "<h1 id=\"status\">Pagamento aprovado</h1>" +
                    string.Format("<p>Cobrança {0} de R$ {1} paga. A conta foi fechada.</p>", Html(charge.Id), Html(charge.Amount.ToString("N2", new CultureInfo("pt-BR")))));
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return ErrorPage(ex.Message);
            }
        }

        public Stream GetPaymentCancelPage()
        {
            try
            {
                NameValueCollection query = GetQuery();
                BaseRequest installation = GetInstallation(query);
                string chargeID = Required(query, "chargeId");
                string operationID = Required(query, "operationId");
                long userID = long.Parse(Required(query, "userId"));

                PaymentRouterClient client = CreateRouterClient();
                PixCharge charge = client.GetPixCharge(chargeID);
                if (charge.ExternalReference != operationID)
                    return ErrorPage(string.Format("A cobrança {0} não pertence à operação {1}", chargeID, operationID));

                if (charge.Status != PixCharge.StatusCancelled)
                    client.CancelPixCharge(chargeID);

                ClearConsumptionStatusInPaymentResponse clearResponse = new BarTab(DatabaseConfig.CreateFromBaseRequest(installation)).ClearConsumptionStatusInPayment(Copy(installation, new ClearConsumptionStatusInPaymentRequest()
                {
                    OperationID = operationID,
                    ApprovalUserID = userID
                }));
                if (!clearResponse.success)
                    return ErrorPage(clearResponse.message);

                Log.WriteInformation(string.Format("Cobrança Pix {0} cancelada: operação {1} retirada do pagamento", chargeID, operationID), MethodBase.GetCurrentMethod());

                return Page("Pagamento cancelado",
                    "<h1 id=\"status\">Pagamento cancelado</h1>" +
                    string.Format("<p>A cobrança {0} foi cancelada e a conta voltou a ficar aberta.</p>", Html(chargeID)));
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.Message, ex, MethodBase.GetCurrentMethod());
                return ErrorPage(ex.Message);
            }
        }

        /// <summary>The payment router is reached through the ERP's web API address.</summary>
        private static PaymentRouterClient CreateRouterClient()
        {
            return new PaymentRouterClient(UtilsDesktop.GetWebApiUrl() + "/PaymentRouter");
        }

        private static NameValueCollection GetQuery()
        {
            Uri uri = OperationContext.Current.IncomingMessageHeaders.To;
            return HttpUtility.ParseQueryString(uri.Query);
        }

        private static string Required(NameValueCollection query, string name)
        {
            string value = query[name];
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException(string.Format("Parâmetro \"{0}\" não fornecido", name));
            return value;
        }

        private static BaseRequest GetInstallation(NameValueCollection query)
        {
            int installID;
            int.TryParse(query["installId"], out installID);
            return new BaseRequest()
            {
                installId = installID,
                installationDomain = query["installationDomain"],
                fullInstallationDomain = query["fullInstallationDomain"]
            };
        }

        private static T Copy<T>(BaseRequest installation, T request) where T : BaseRequest
        {
            request.installId = installation.installId;
            request.installationDomain = installation.installationDomain;
            request.fullInstallationDomain = installation.fullInstallationDomain;
            return request;
        }

        private static string LinkQuery(BaseRequest installation, string chargeID, string operationID, long userID)
        {
            return string.Format("installId={0}&installationDomain={1}&fullInstallationDomain={2}&chargeId={3}&operationId={4}&userId={5}",
                installation.installId, HttpUtility.UrlEncode(installation.installationDomain), HttpUtility.UrlEncode(installation.fullInstallationDomain),
                HttpUtility.UrlEncode(chargeID), HttpUtility.UrlEncode(operationID), userID);
        }

        private static string Html(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        private static Stream ErrorPage(string message)
        {
            return Page("Erro no pagamento", string.Format("<h1>Erro no pagamento</h1><p id=\"error\">{0}</p>", Html(message)));
        }

        private static Stream Page(string title, string body)
        {
            string html = string.Format("<!DOCTYPE html><html lang=\"pt-BR\"><head><meta charset=\"utf-8\"><title>{0}</title></head><body>{1}</body></html>", Html(title), body);

            if (WebOperationContext.Current != null)
                WebOperationContext.Current.OutgoingResponse.ContentType = "text/html; charset=utf-8";

            return new MemoryStream(Encoding.UTF8.GetBytes(html));
        }
    }
}
