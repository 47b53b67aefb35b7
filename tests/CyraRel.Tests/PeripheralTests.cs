using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaZo.Library.Peripherals;
using RalsaZo.Library.Peripherals.Scales;
using Xunit;

namespace CyraRel.Tests
{
    /// <summary>
    /// TEF (SiTef), scale, SAT and the Pix payment pages through the running program's HTTP service.
    /// </summary>
    [Collection("Program")]
    public class PeripheralTests
    {
        private const string TefConfig = "{\"TefType\":\"SiTef\",\"ServerAddress\":\"127.0.0.1\",\"Store\":\"00000000\",\"Terminal\":\"REST0001\"}";

        private readonly ProgramFixture program;

        public PeripheralTests(ProgramFixture program)
        {
            this.program = program;
        }

        private JObject Tef(string operation, object body) => program.PostJson(operation, body);

        private JObject StartSale(string document, decimal amount, int function)
        {
            Assert.True((bool)program.PostJson("TEFSetConfig", JObject.Parse(TefConfig))["Success"]);
            return Tef("TEFStartTransaction", new { TefType = "SiTef", Amount = amount, Function = function, FiscalDocument = document });
        }

        [Fact]
        public void TefCreditSaleAsksEachStepAndIsConfirmed()
        {
            JObject step = StartSale("T1" + DateTime.Now.ToString("HHmmss"), 50.00m, 0);
            Assert.Equal(21, (int)step["Command"]);
            Assert.Contains(step["Options"], o => (string)o["Description"] == "Cartao de Credito");

            step = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "1" });
            Assert.Equal(505, (int)step["FieldType"]);
            step = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "2" });
            Assert.Equal(512, (int)step["FieldType"]);
            step = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "4111111111111111" });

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
            StartSale(document, 12.30m, 2);
            JObject end = Tef("TEFContinueTransaction", new { TefType = "SiTef", Value = "5555555555554444" });
            Assert.True((bool)end["Success"]);

            JObject pending = Tef("TEFGetPendentTransactions", new { TefType = "SiTef" });
            Assert.Contains(pending["PendentTransactions"], p => (string)p["FiscalDocument"] == document && (string)p["Amount"] == "12,30");

            JObject cancelled = Tef("TEFCancelTransaction", new { TefType = "SiTef", FiscalDocument = document, FiscalDate = (string)end["FiscalDate"], FiscalTime = (string)end["FiscalTime"] });
            Assert.True((bool)cancelled["Success"], (string)cancelled["Message"]);
            Assert.DoesNotContain(Tef("TEFGetPendentTransactions", new { TefType = "SiTef" })["PendentTransactions"], p => (string)p["FiscalDocument"] == document);
        }

        [Fact]
        public void TefInvalidCardNumberIsDeclined()
        {
            StartSale("D" + DateTime.Now.ToString("HHmmssfff"), 10m, 2);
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
            File.Delete(ScalePort);
            File.Delete(ScaleDevicePort);
            using (Process socat = Process.Start("socat", $"pty,raw,echo=0,link={ScalePort} pty,raw,echo=0,link={ScaleDevicePort}"))
            {
                try
                {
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
            program.Restart(() => UtilsConfiguration.ScaleModel = ScaleModelsEnum.Empty);
            JObject read = program.PostJson("ScaleReadWeight", null);
            Assert.False((bool)read["Success"]);
            Assert.Equal("Balança não configurada!", (string)read["Message"]);
        }

        // ---- SAT (the device stand-in is activated with the development kit's code) ----

        private const string SatSignature = "SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT";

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
            long operationId = DateTime.Now.Ticks;

            JObject sent = SendSat(operationId);
            Assert.True((bool)sent["success"], (string)sent["message"]);
            string key = (string)JObject.Parse((string)sent["InvoiceJson"])["Danfe"];
            Assert.Matches("^35[0-9]{42}$", key);
            Assert.Equal(long.Parse(key.Substring(31, 6)), (long)sent["InvoiceNumber"]);
            Assert.Contains("Extrato do CF-e SAT", (string)sent["Html"]);

            Assert.Equal(sent.ToString(), SendSat(operationId).ToString());
            JObject found = program.PostJson("CheckCouponSentSat", new { CouponID = operationId.ToString() });
            Assert.Equal((string)sent["InvoiceJson"], (string)found["InvoiceJson"]);
        }

        [Fact]
        public void SendSatWithoutTheSerialNumberIsRefused()
        {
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

            var cancel = new { installId = 4321, SatSignature, ServiceContext = 2, Invoice = JObject.Parse((string)sent["InvoiceJson"]) };
            JObject cancelled = program.PostJson("CancelSat", cancel);
            Assert.True((bool)cancelled["success"], (string)cancelled["message"]);
            Assert.Contains("chCanc=\"CFe" + (string)cancel.Invoice["Danfe"], (string)JObject.Parse((string)cancelled["InvoiceJson"])["CancelXml"]);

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
    }
}
