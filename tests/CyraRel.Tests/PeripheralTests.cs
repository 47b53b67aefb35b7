/*
 * Drives the program's peripheral endpoints and checks their answers. The card-payment (TEF) flow
 * is stepped one prompt at a time through TEFStartTransaction and TEFContinueTransaction, then
 * confirmed or cancelled. Scale reads go through a socat pseudo-terminal pair, with an in-process
 * ScaleDevice on the far end. SAT coupons are issued and cancelled both over HTTP and through the
 * program's own forms, which a driver clicks. Pix payment pages are opened for bar tabs synced in
 * a throwaway installation and then followed through their return and cancel links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;
using RalsaZo.InvoiceIssuer.Models.Fiscal;
using RalsaZo.Library.Peripherals;
using RalsaZo.Library.Peripherals.Scales;
using Xunit;
using Sync = RalsaZo.Models.Sync;

namespace CyraRel.Tests
{
    /// <summary>
    /// TEF (SiTef), scale, SAT and the Pix payment pages through the running program's HTTP service.
    /// </summary>
    [Collection("Program")]
    public class PeripheralTests
    {
        /// <summary>
        /// Fixed TEF configuration posted before each transaction or menu, so every TEF test starts
        /// from the same settings.
        /// </summary>
        private const string TefConfig = "{\"TefType\":\"SiTef\",\"ServerAddress\":\"127.0.0.1\",\"Store\":\"00000000\",\"Terminal\":\"REST0001\"}";

        private readonly ProgramFixture program;

        public PeripheralTests(ProgramFixture program)
        {
            this.program = program;
        }

        private JObject Tef(string operation, object body) => program.PostJson(operation, body);

        /// <summary>
        /// Each sale first posts the TEF configuration and requires it to be accepted, then starts
        /// a transaction. The answer is the first step the terminal asks for.
        /// </summary>
        private JObject StartSale(string document, decimal amount, int function)
        {
            Assert.True((bool)program.PostJson("TEFSetConfig", JObject.Parse(TefConfig))["Success"]);
            return Tef("TEFStartTransaction", new { TefType = "SiTef", Amount = amount, Function = function, FiscalDocument = document });
        }

        [Fact]
        public void TefCreditSaleAsksEachStepAndIsConfirmed()
        {
            // The document number carries the time of day, so sales started by different runs
            // differ. Function 0 starts with command 21, a list of options that includes credit
            // card.
            JObject step = StartSale("T1" + DateTime.Now.ToString("HHmmss"), 50.00m, 0);
            Assert.Equal(21, (int)step["Command"]);
            Assert.Contains(step["Options"], o => (string)o["Description"] == "Cartao de Credito");

            // Option "1" is chosen first, then "2", and each answer is followed by a different
            // field prompt. The "2" shows up on the merchant receipt as two installments.
            step = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "1" });
            Assert.Equal(505, (int)step["FieldType"]);
            step = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "2" });
            Assert.Equal(512, (int)step["FieldType"]);
            step = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "4111111111111111" });

            // The card number ends the flow. The customer receipt carries the NSU and the card
            // with only its first six and last four digits shown.
            Assert.True((bool)step["Success"] && (bool)step["Finished"]);
            Assert.Contains("NSU " + (string)step["Nsu"], (string)step["CustomerReceipt"]);
            Assert.Contains("PARCELADO EM 2X", (string)step["MerchantReceipt"]);
            Assert.Contains("411111******1111", (string)step["CustomerReceipt"]);

            JObject confirmed = Tef("TEFConfirmTransaction", new { TefType = "SiTef" });
            Assert.True((bool)confirmed["Success"], (string)confirmed["Message"]);
        }

        [Fact]
        public void TefUnconfirmedSaleIsPendingUntilCancelled()
        {
            string document = "P" + DateTime.Now.ToString("HHmmssfff");
            // Function 2 goes straight to the card number, so one continue call ends the
            // transaction. It is left unconfirmed on purpose.
            StartSale(document, 12.30m, 2);
            JObject end = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "5555555555554444" });
            Assert.True((bool)end["Success"]);

            JObject pending = Tef("TEFGetPendentTransactions", new { TefType = "SiTef" });
            // An unconfirmed sale is listed as pending. Its Amount comes back as text with a comma
            // decimal separator.
            Assert.Contains(pending["PendentTransactions"], p => (string)p["FiscalDocument"] == document && (string)p["Amount"] == "12,30");

            // Cancelling needs the document plus the fiscal date and time from the final step.
            // After that the document is no longer pending.
            JObject cancelled = Tef("TEFCancelTransaction", new { TefType = "SiTef", FiscalDocument = document, FiscalDate = (string)end["FiscalDate"], FiscalTime = (string)end["FiscalTime"] });
            Assert.True((bool)cancelled["Success"], (string)cancelled["Message"]);
            Assert.DoesNotContain(Tef("TEFGetPendentTransactions", new { TefType = "SiTef" })["PendentTransactions"], p => (string)p["FiscalDocument"] == document);
        }

        [Fact]
        public void TefInvalidCardNumberIsDeclined()
        {
            StartSale("D" + DateTime.Now.ToString("HHmmssfff"), 10m, 2);
            // This number differs only in its last digit from the card accepted in the credit
            // test, and is declined with Finished true.
            JObject end = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "4111111111111112" });

            Assert.False((bool)end["Success"]);
            Assert.True((bool)end["Finished"]);
            Assert.Equal("CARTAO INVALIDO", (string)end["Message"]);
        }

        [Fact]
        public void TefManagementMenuRunsTheCommunicationTest()
        {
            Assert.True((bool)program.PostJson("TEFSetConfig", JObject.Parse(TefConfig))["Success"]);
            JObject menu = Tef("TEFGetManagementMenu", new { TefType = "SiTef" });
            Assert.Contains(menu["Options"], o => (string)o["Description"] == "Teste de comunicacao");

            // The option is chosen by the code the menu returns for it, not by a fixed value.
            JObject end = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = (string)menu["Options"].First(o => (string)o["Description"] == "Teste de comunicacao")["Code"] });
            Assert.True((bool)end["Success"]);
            Assert.StartsWith("TESTE DE COMUNICACAO OK", (string)end["Message"]);
        }

        // ---- scale (a socat pty pair: the program's port and the stand-in's end) ----

        private const string ScalePort = "/tmp/periph-scale-program", ScaleDevicePort = "/tmp/periph-scale-device";

        [Fact]
        public void ScaleReadWeightAnswersTheWeightOnThePlate()
        {
            program.Restart(() =>
            {
                UtilsConfiguration.ScaleModel = ScaleModelsEnum.ToledoPrix;
                UtilsConfiguration.ScaleConfiguration = new RalsaZo.Library.Peripherals.Models.ScaleConfiguration { Port = ScalePort };
            });
            // Old links are removed first, so the wait below sees only the links made by this
            // socat.
            File.Delete(ScalePort);
            File.Delete(ScaleDevicePort);
            using (Process socat = Process.Start("socat", $"pty,raw,echo=0,link={ScalePort} pty,raw,echo=0,link={ScaleDevicePort}"))
            {
                try
                {
                    // Waits up to 50 × 100 ms, about 5 seconds, for both links to exist.
                    for (int i = 0; i < 50 && !(File.Exists(ScalePort) && File.Exists(ScaleDevicePort)); i++) Thread.Sleep(100);
                    using (var scale = new ScaleDevice(ScaleModelsEnum.ToledoPrix, ScaleDevicePort) { Weight = 1.234m })
                    {
                        JObject read = program.PostJson("ScaleReadWeight", null);
                        Assert.True((bool)read["Success"], (string)read["Message"]);
                        Assert.Equal(1.234m, (decimal)read["Data"]["Weight"]);
                        Assert.True((bool)read["Data"]["Stable"]);
                    }
                }
                finally { socat.Kill(); }
            }
        }

        [Fact]
        public void ScaleReadWeightWithoutAModelSaysSo()
        {
            // With no scale model configured, the read fails with a fixed message instead of
            // opening a port.
            program.Restart(() => UtilsConfiguration.ScaleModel = ScaleModelsEnum.Empty);
            JObject read = program.PostJson("ScaleReadWeight", null);
            Assert.False((bool)read["Success"]);
            Assert.Equal("Balança não configurada!", (string)read["Message"]);
        }

        // ---- SAT (the device stand-in is activated with the development kit's code) ----

        private const string SatSignature = "SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT";

        /// <summary>
        /// Restarts the program with a SAT brand, serial number, activation code and version. An
        /// empty serial number is used for the refusal test.
        /// </summary>
        private void RestartWithSat(string serialNumber)
        {
            program.Restart(() =>
            {
                UtilsConfiguration.SatBrand = "Sweda";
                UtilsConfiguration.SatSerialNumber = serialNumber;
                UtilsConfiguration.SatActivationCode = "12345678";
                UtilsConfiguration.SatVersion = "0.08";
            });
        }

        private JObject SendSat(long operationId)
        {
            // One line, 2 × 12.5 = 25, paid with 30. The sale is sent as a JSON string inside
            // RequestString.
            var sale = new
            {
                IsProduction = false,
                EmissionCode = 1,
                OmegaID = 4321,
                Operation = new
                {
                    ID = operationId,
                    Date = DateTime.Now,
                    PdvID = 3,
                    TotalValue = 25.0,
                    Items = new[] { new { ID = 1, ItemID = 101, Name = "Cerveja", Unit = "UN", Amount = 2.0, SaleValue = 12.5, Ncm = "22030000", Origin = 0 } },
                    Payments = new[] { new { ID = 1, PaymentTypeID = 1, PaymentTypeCode = "01", Value = 30.0 } }
                },
                Pdv = new { PdvID = 3 },
                Company = new
                {
                    OmegaID = 4321, Name = "Restaurante Teste", CNPJ = "11222333000181", IE = "123456", TaxRegimeID = 1, CfeSignature = SatSignature,
                    BillingAddressInvoice = new { Address = "Rua A", Number = "1", Quarter = "Centro", City = "São Paulo", CityIbgeCode = 3550308, State = "SP", ZipCode = "01001000" }
                }
            };
            return program.PostJson("SendSat", new { installId = 4321, RequestString = JsonConvert.SerializeObject(sale) });
        }

        [Fact]
        public void SendSatIssuesTheCouponOnceAndCheckCouponSentSatFindsIt()
        {
            RestartWithSat("900000001");
            // Clock ticks give an operation id not used by earlier runs.
            long operationId = DateTime.Now.Ticks;

            JObject sent = SendSat(operationId);
            Assert.True((bool)sent["success"], (string)sent["message"]);
            string key = (string)JObject.Parse((string)sent["InvoiceJson"])["Danfe"];
            // The access key is read from Danfe inside InvoiceJson. The invoice number must equal
            // the six digits starting at offset 31 of that key.
            Assert.Matches("^35[0-9]{42}$", key);
            Assert.Equal(long.Parse(key.Substring(31, 6)), (long)sent["InvoiceNumber"]);
            Assert.Contains("Extrato do CF-e SAT", (string)sent["Html"]);

            // Sending the same operation again must give exactly the same answer, so the coupon is
            // issued only once.
            Assert.Equal(sent.ToString(), SendSat(operationId).ToString());
            JObject found = program.PostJson("CheckCouponSentSat", new { CouponID = operationId.ToString() });
            Assert.Equal((string)sent["InvoiceJson"], (string)found["InvoiceJson"]);
        }

        [Fact]
        public void SendSatWithoutTheSerialNumberIsRefused()
        {
            // An empty serial number makes the send fail before any coupon is issued.
            RestartWithSat("");
            JObject sent = SendSat(DateTime.Now.Ticks);
            Assert.False((bool)sent["success"]);
            Assert.StartsWith("O número de série do SAT não está configurado", (string)sent["message"]);
        }

        [Fact]
        public void CancelSatCancelsTheLastCoupon()
        {
            RestartWithSat("900000001");
            JObject sent = SendSat(DateTime.Now.Ticks);
            Assert.True((bool)sent["success"], (string)sent["message"]);

            // The cancel reuses the invoice JSON returned by the send. ServiceContext is passed as
            // 2.
            var cancel = new { installId = 4321, SatSignature, ServiceContext = 2, Invoice = JObject.Parse((string)sent["InvoiceJson"]) };
            JObject cancelled = program.PostJson("CancelSat", cancel);
            Assert.True((bool)cancelled["success"], (string)cancelled["message"]);
            // The cancel XML refers to the cancelled key as CFe followed by the access key.
            Assert.Contains("chCanc=\"CFe" + (string)cancel.Invoice["Danfe"], (string)JObject.Parse((string)cancelled["InvoiceJson"])["CancelXml"]);

            // A second cancel of the same coupon fails.
            JObject again = program.PostJson("CancelSat", cancel);
            Assert.False((bool)again["success"]);
        }

        [Fact]
        public void CheckSatStatusReadsTheDevice()
        {
            RestartWithSat("900000001");
            JObject status = program.PostJson("CheckSatStatus", null);
            Assert.True((bool)status["success"], (string)status["message"]);
            Assert.Equal("10000", (string)status["ConteudoRetorno"]["ErrorCode"]);
            Assert.Equal("900000001", (string)status["ConteudoRetorno"]["SerialNumber"]);
        }

        /// <summary>Send and Cancel of a CF-e: the forms the program opens, run here and clicked as the user does.</summary>
        [Fact]
        public void SendAndCancelOfACfeGoThroughTheSat()
        {
            // The settings are written directly, without a restart, because the forms below run
            // inside the test process and not in the program.
            UtilsConfiguration.SatBrand = "Sweda";
            UtilsConfiguration.SatSerialNumber = "900000001";
            UtilsConfiguration.SatActivationCode = "12345678";
            UtilsConfiguration.SatVersion = "0.08";
            var invoice = new Invoice
            {
                InvoiceModel = EnumInvoiceModel.CFe,
                InstallID = 4321,
                CompanyCrt = 1,
                Company = new CompanyConfiguration { Cnpj = "11222333000181", OfficialName = "Restaurante Teste" },
                Total = 10m,
                ProductTotal = 10m,
                Items = new List<InvoiceItem>
                {
                    new InvoiceItem { ItemID = 101, InternalCode = "101", Item = new Item { Name = "Agua" }, ItemUnit = new ItemUnit { Code = "UN" }, NcmCode = "22011000", TaxCfopCode = "5102", Amount = 1m, Value = 10m, Total = 10m }
                },
                Payments = new List<InvoicePayment> { new InvoicePayment { PaymentTypeID = 1, Value = 10m } }
            };

            var send = new CyraRel.Models.SendRequest { installId = 4321, OmegaNFSendRequest = JsonConvert.SerializeObject(new { requestInvoice = new { invoice }, SatSignature, InvoiceID = 5 }) };
            CyraRel.Models.SendResponse sent = null;
            CyraRel.Models.CancelResponse cancelled = null;
            JObject issued = null;
            // Records the forms whose button was already clicked, so each form is clicked at most
            // once. HashSet.Add returns false for a form already in the set.
            var clicked = new HashSet<System.Windows.Forms.Form>();
            // Both dialogs on one UI thread, as in the program.
            FormDriver.Run(() =>
            {
                // The send form runs first. If it fails, the delegate returns Abort and the cancel
                // form is never opened.
                SendForm.ShowDialog(null, send, out sent);
                if (!sent.success) return System.Windows.Forms.DialogResult.Abort;
                issued = JObject.Parse(sent.InvoiceJson);
                // The cancel request carries the invoice as issued by the send form.
                var cancel = new CyraRel.Models.CancelRequest { installId = 4321, OmegaNFCancelRequest = JsonConvert.SerializeObject(new { requestInvoice = new { invoice = issued, satSignature = SatSignature } }) };
                return CancelForm.ShowDialog(null, cancel, out cancelled);
            }, form =>
            {
                // Called for each form the driver sees. It clicks btnAction only once the button
                // is visible and enabled.
                var button = FormDriver.Control<System.Windows.Forms.Button>(form, "btnAction");
                if (button != null && button.Visible && button.Enabled && clicked.Add(form))
                    button.PerformClick();
            });

            Assert.True(sent.success, sent.message);
            Assert.Matches("^[0-9]{44}$", (string)issued["Danfe"]);
            Assert.True(cancelled.success, cancelled.message);
            // The cancel protocol XML must contain a CFeCanc element.
            Assert.Contains("<CFeCanc>", (string)JObject.Parse(cancelled.InvoiceJson)["CancelProtocolXml"]);
        }

        // ---- Pix payment pages of a bar tab (the payment provider is the StandIn) ----

        private const int PaymentInstallId = 4322;

        private JObject LocalServer(JObject install, string operation, object fields)
        {
            // The installation is cloned before merging, so the caller's JObject keeps only its
            // three identifying fields across calls.
            var body = (JObject)install.DeepClone();
            body.Merge(JObject.FromObject(fields));
            return program.PostJson(operation, body);
        }

        /// <summary>An installation whose tabs 1 and 2 are occupied (2 x 12,00 and 1 x 30,00).</summary>
        private JObject OccupiedTabs()
        {
            // A new domain each time gives the payment tests a fresh database.
            string domain = "pay" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var install = new JObject { ["installId"] = PaymentInstallId, ["installationDomain"] = domain, ["fullInstallationDomain"] = domain + ".erp.example" };
            var data = new Sync.SyncData
            {
                Company = new List<Sync.Company> { new Sync.Company { ID = "1", OmegaID = PaymentInstallId, Name = "Bar Teste", CNPJ = "11222333000181", UseBarTab = 1, UseBarTabServer = 1 } },
                Users = new List<Sync.User> { new Sync.User { ID = "1", Number = 10, Name = "Maria" } },
                Items = new List<Sync.Item> { new Sync.Item { ID = "101", ItemID = "101", Name = "Cerveja", SaleValue = 12 } },
                BarTabs = Enumerable.Range(1, 3).Select(n => new Sync.BarTab { ID = n.ToString(), Number = n }).ToList(),
            };
            JObject synced = LocalServer(install, "SyncDesktop", new { IsSyncFull = true, SyncData = JsonConvert.SerializeObject(data) });
            Assert.True((bool)synced["success"], (string)synced["message"]);
            // Tab 1 gets 2 × 12 = 24 and tab 2 gets 1 × 30 = 30. The unit value sent on the line,
            // not the catalogue price, is what counts.
            foreach (var tab in new[] { new { Number = 1, Amount = 2.0, Value = 12.0 }, new { Number = 2, Amount = 1.0, Value = 30.0 } })
            {
                var item = new Sync.ConsumptionItem { ItemID = "101", ItemName = "Cerveja", ItemAmount = tab.Amount, ItemUnitValue = tab.Value };
                JObject sent = LocalServer(install, "SendConsumption", new { BarTabNumber = tab.Number, UserID = 1, AttendantUserID = 1, ClientQuantity = 1, Items = new[] { item } });
                Assert.True((bool)sent["success"], (string)sent["message"]);
            }
            return install;
        }

        private string PaymentPage(JObject install, int barTab)
        {
            // The page is a GET with the installation fields, the tab number and the user in the
            // query string.
            return program.Get($"PaymentRequest?installId={install["installId"]}&installationDomain={install["installationDomain"]}&fullInstallationDomain={install["fullInstallationDomain"]}&barTabNumber={barTab}&userId=1");
        }

        private static string Link(string page, string id)
        {
            // Takes the href of the anchor with the given id and decodes HTML entities in it, such
            // as an escaped ampersand between query parameters. An anchor that is missing yields
            // an empty string.
            return WebUtility.HtmlDecode(Regex.Match(page, "id=\"" + id + "\" href=\"([^\"]+)\"").Groups[1].Value);
        }

        private static void PayAtProvider(string chargeId, decimal amount)
        {
            var request = (HttpWebRequest)WebRequest.Create("https://api.erp.example/v1/PaymentRouter/pix/charges/" + chargeId + "/pay");
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { amount }));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (request.GetResponse()) { }
        }

        [Fact]
        public void PaymentPageShowsThePixChargeAndThePaidReturnClosesTheTab()
        {
            JObject install = OccupiedTabs();

            string page = PaymentPage(install, 1);
            Assert.StartsWith("text/html", program.LastHeaders[HttpResponseHeader.ContentType]);
            // The page shows tab 1's total, 2 × 12 = R$ 24,00. The Pix copy-and-paste code in the
            // textarea must carry the same amount written as 24.00.
            Assert.Contains("R$ 24,00", page);
            string pixCode = Regex.Match(page, "<textarea id=\"pixCode\"[^>]*>([^<]+)</textarea>").Groups[1].Value;
            Assert.StartsWith("000201", pixCode);
            Assert.Contains("540524.00", pixCode);
            // Opening the page puts the tab in payment, so its consumption has an OperationID.
            Assert.NotNull((string)LocalServer(install, "GetBarTab", new { BarTabNumber = 1 })["Consumption"]["OperationID"]);

            string chargeId = Regex.Match(page, "<span id=\"chargeId\">([^<]+)</span>").Groups[1].Value;
            // Before the charge is paid, the return link reports the payment as pending.
            Assert.Contains("Pagamento pendente", program.Get(Link(page, "returnLink")));
            PayAtProvider(chargeId, 24.00m);

            // After the provider marks the charge paid, the same return link reports approval and
            // closes the tab, leaving no consumption on it.
            Assert.Contains("Pagamento aprovado", program.Get(Link(page, "returnLink")));
            JToken freed = LocalServer(install, "GetBarTab", new { BarTabNumber = 1 })["Consumption"];
            Assert.True(freed == null || freed.Type == JTokenType.Null);
        }

        [Fact]
        public void PaymentCancelPageTakesTheTabOutOfPayment()
        {
            JObject install = OccupiedTabs();
            string page = PaymentPage(install, 2);

            // Following the cancel link clears the tab's OperationID but keeps the consumption
            // open.
            Assert.Contains("Pagamento cancelado", program.Get(Link(page, "cancelLink")));
            JToken consumption = LocalServer(install, "GetBarTab", new { BarTabNumber = 2 })["Consumption"];
            Assert.Equal(JTokenType.Null, consumption["OperationID"].Type);
        }

        [Fact]
        public void PaymentPageOfAnUnknownTabIsAnErrorPage()
        {
            JObject install = OccupiedTabs();
            // Tab 99 was never synced, so the page is the error page, and its error paragraph
            // names the tab number.
            string page = PaymentPage(install, 99);
            Assert.Contains("Erro no pagamento", page);
            Assert.Contains("99", Regex.Match(page, "<p id=\"error\">([^<]+)</p>").Groups[1].Value);
        }
    }
}
