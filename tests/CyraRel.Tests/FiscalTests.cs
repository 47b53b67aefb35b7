using System;
using System.IO;
using System.Linq;
using CyraRel.Models.Security.Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyraRel.Tests
{
    /// <summary>
    /// Fiscal documents of the local issuer through the running program's HTTP service: the issuer library
    /// builds, signs and sends them to the SEFAZ stand-in (its SefazHost setting, written by stubs/setup.d/fiscal.sh,
    /// names the stand-in's host). The certificate is saved for the installation, so the forms run without clicks.
    /// </summary>
    [Collection("Program")]
    public class FiscalTests
    {
        private const int InstallId = 9201;
        private const string Domain = "lojafiscal";
        private const string Cnpj = "11222333000181";
        /// <summary>
        /// Static because xUnit creates a new instance per test, so the certificate is saved and
        /// the program restarted only once per run.
        /// </summary>
        private static bool certificateSaved;
        /// <summary>
        /// Ticks / 10,000,000 counts seconds, and % 10,000,000 keeps at most seven digits; for
        /// example 63,900,000,123 seconds gives 123. Each run therefore starts from a different
        /// number.
        /// </summary>
        private static long lastNumber = DateTime.UtcNow.Ticks / 10000000 % 10000000;

        private readonly ProgramFixture program;

        public FiscalTests(ProgramFixture program)
        {
            this.program = program;
            if (certificateSaved)
                return;
            // The program reads the saved certificates from the registry it loaded when it started.
            string generated = Environment.GetEnvironmentVariable("STUBS_GENERATED") ?? Path.Combine(ProgramFixture.RepositoryFolder, "stubs", "generated");
            // The certificate must be saved inside the restart, since the program only sees
            // certificates that were in the registry when it started.
            program.Restart(() => UtilsCertificate.SaveSelectedCertificate(InstallId, Domain, new PKCS12Certificate("1234", Path.Combine(generated, "fiscal-a1.pfx"))));
            certificateSaved = true;
        }

        [Fact]
        public void Send_NFe_IsAuthorisedThroughTheReceiptInquiry()
        {
            JObject response = Send(NewInvoice(1));

            Assert.True((bool)response["success"], (string)response["message"]);
            var invoice = JObject.Parse((string)response["InvoiceJson"]);
            Assert.True((bool)invoice["Issued"]);
            Assert.Matches("^[0-9]{15}$", (string)invoice["Protocol"]);
            Assert.StartsWith("<nfeProc", (string)invoice["Xml"]);
            Assert.Contains("<protNFe", (string)invoice["Xml"]);
            // The item's own NCM rule of the tax matrix, not the general one: 18% of 21.00.
            Assert.Contains("<vICMS>3.78</vICMS>", (string)invoice["Xml"]);
            var sent = JObject.Parse((string)response["OmegaNFSendResponse"]);
            Assert.Equal(103, (int)sent["Code"]);
            Assert.Equal(100, (int)sent["InquireResponse"]["Code"]);
            // The DANFE page prints the access key in groups of four separated by spaces, so the
            // key is spaced the same way before searching.
            Assert.Contains(Spaced((string)invoice["Danfe"]), (string)response["Html"]);
        }

        [Fact]
        public void Send_NFCe_IsAuthorisedAtOnceWithItsQRCode()
        {
            JObject response = Send(NewInvoice(2));

            Assert.True((bool)response["success"], (string)response["message"]);
            var invoice = JObject.Parse((string)response["InvoiceJson"]);
            // In the 44-digit access key, positions 20–21 hold the document model, which for NFC-e
            // is 65.
            Assert.Equal("65", ((string)invoice["Danfe"]).Substring(20, 2));
            Assert.Contains("<infNFeSupl>", (string)invoice["Xml"]);
            var sent = JObject.Parse((string)response["OmegaNFSendResponse"]);
            Assert.Equal(100, (int)sent["Code"]);
            Assert.Contains("?p=" + (string)invoice["Danfe"] + "|2|2|1|", (string)sent["QRCode"]);
            Assert.Contains("DANFE NFC-e", (string)response["Html"]);
        }

        [Fact]
        public void Send_ItemWithoutTaxRule_ComesBackWithTheValidationError()
        {
            JObject invoice = NewInvoice(1);
            // Only the NCM-specific rule is kept, dropping the general rule with empty NCM.
            invoice["taxMatrix"] = new JArray(invoice["taxMatrix"][1]);
            // The remaining rule's NCM no longer matches the item's 22030000, so no rule applies
            // to the item.
            invoice["taxMatrix"][0]["NcmCode"] = "99999999";

            JObject response = Send(invoice);

            Assert.False((bool)response["success"]);
            Assert.Contains("nenhuma regra da matriz fiscal para o NCM 22030000", (string)response["message"]);
            // Validation fails before sending, so no XML was sent.
            Assert.Null((string)JObject.Parse((string)response["OmegaNFSendResponse"])["SentXml"]);
        }

        [Fact]
        public void Cancel_AuthorisedNFe_RegistersTheEvent()
        {
            JObject invoice = Authorised();
            // The reason is added to the invoice as the program returned it, so the cancel refers
            // to the authorised access key and protocol.
            invoice["CancelReason"] = "Pedido cancelado pelo cliente";

            JObject response = program.PostJson("Cancel", new { installId = InstallId, installationDomain = Domain, OmegaNFCancelRequest = Inner(new { requestInvoice = new { invoice } }) });

            Assert.True((bool)response["success"], (string)response["message"]);
            Assert.Equal(135, (int)JObject.Parse((string)response["OmegaNFCancelResponse"])["Code"]);
            var cancelled = JObject.Parse((string)response["InvoiceJson"]);
            Assert.Matches("^[0-9]{15}$", (string)cancelled["CancelProtocol"]);
            Assert.Contains("<tpEvento>110111</tpEvento>", (string)cancelled["CancelXml"]);
        }

        [Fact]
        public void SkipNumber_Range_IsVoided()
        {
            // The offset of 5,000,000 keeps the voided range clear of issued invoice numbers and
            // of the 6,000,000 range of the next test.
            long start = NextNumber() + 5000000;

            JObject response = program.PostJson("SkipNumber", new
            {
                installId = InstallId, installationDomain = Domain, InvoiceModel = 1, Environment = 2, Cnpj, StateIbgeCode = 35, CityIbgeCode = 3550308,
                Serie = 1, StartNumber = start, EndNumber = start + 2, Year = 2026, Justification = "Quebra de sequencia na numeracao", OmegaNFSkipNumberRequest = "inutilizar"
            });

            Assert.True((bool)response["success"], (string)response["message"]);
            var result = JObject.Parse((string)response["OmegaNFSkipNumberResponse"]);
            Assert.Equal(102, (int)result["Code"]);
            Assert.Matches("^[0-9]{15}$", (string)result["Protocol"]);
        }

        [Fact]
        public void SkipNumber_WithoutCityCode_IsRefusedAndVoidsNothing()
        {
            long start = NextNumber() + 6000000;
            // Both calls void the same three-number range, start to start + 2, and differ only in
            // the city IBGE code.
            Func<int, JObject> skip = city => program.PostJson("SkipNumber", new
            {
                installId = InstallId, installationDomain = Domain, InvoiceModel = 1, Environment = 2, Cnpj, StateIbgeCode = 35, CityIbgeCode = city,
                Serie = 1, StartNumber = start, EndNumber = start + 2, Year = 2026, Justification = "Quebra de sequencia na numeracao", OmegaNFSkipNumberRequest = "inutilizar"
            });

            // A city code of 0 makes the form show its boxes, which Answering closes.
            JObject refused = ProgramFixture.Answering(() => skip(0));
            JObject voided = skip(3550308);

            Assert.Equal("Operação cancelada", (string)refused["message"]);
            // Not "256 - Rejeição": the refused request voided nothing.
            Assert.Equal(102, (int)JObject.Parse((string)voided["OmegaNFSkipNumberResponse"])["Code"]);
        }

        [Fact]
        public void Correction_AuthorisedNFe_RegistersTheLetter()
        {
            string key = (string)Authorised()["Danfe"];

            // No invoice is passed, so the correction event is built from the incident's model,
            // environment and access key alone.
            JObject response = NFRequest("Correction", new { invoice = (object)null, incident = new { InvoiceModel = 1, Environment = 2, AccessKey = key, Description = "Endereco do destinatario: Rua das Flores, 100" } });

            Assert.True((bool)response["success"], (string)response["message"]);
            var result = JObject.Parse((string)response["OmegaNFResponse"]);
            Assert.Equal(135, (int)result["Code"]);
            Assert.Contains("<tpEvento>110110</tpEvento>", (string)result["SentXml"]);
        }

        [Fact]
        public void Correction_UnsupportedModel_IsRefusedAndSendsNoLetter()
        {
            string key = (string)Authorised()["Danfe"];
            const string text = "Endereco do destinatario: Rua das Flores, 100";

            // Model 6 is not supported for correction letters, whether it comes from the incident
            // or from the invoice.
            JObject noInvoice = ProgramFixture.Answering(() => NFRequest("Correction", new { invoice = (object)null, incident = new { InvoiceModel = 6, Environment = 2, AccessKey = key, Description = text } }));
            JObject cte = ProgramFixture.Answering(() => NFRequest("Correction", new { invoice = new { InvoiceModel = 6, Environment = 2, Danfe = key }, incident = new { InvoiceModel = 1, Environment = 2, AccessKey = key, Description = text } }));
            JObject letter = ProgramFixture.Answering(() => NFRequest("Correction", new { invoice = (object)null, incident = new { InvoiceModel = 1, Environment = 2, AccessKey = key, Description = text } }));

            Assert.Equal("Operação cancelada", (string)noInvoice["message"]);
            Assert.Equal("Operação cancelada", (string)cte["message"]);
            // The first letter of the invoice: the refused requests sent none.
            Assert.Equal(135, (int)JObject.Parse((string)letter["OmegaNFResponse"])["Code"]);
        }

        [Fact]
        public void Inquire_AuthorisedAndUnknownKeys()
        {
            string key = (string)Authorised()["Danfe"];
            string unknown = key.Substring(0, 25) + "999999999" + key.Substring(34);

            JObject authorised = NFRequest("Inquire", new { invoice = new { InvoiceModel = 1, Environment = 2, Danfe = key } });
            JObject notFound = NFRequest("Inquire", new { invoice = new { InvoiceModel = 1, Environment = 2, Danfe = unknown } });

            Assert.True((bool)authorised["success"], (string)authorised["message"]);
            Assert.Equal(100, (int)JObject.Parse((string)authorised["OmegaNFResponse"])["Code"]);
            Assert.False((bool)notFound["success"]);
            Assert.Equal(217, (int)JObject.Parse((string)notFound["OmegaNFResponse"])["Code"]);
        }

        private JObject Send(JObject invoice)
        {
            // The invoice is serialised into OmegaNFSendRequest as a string inside the posted
            // body, which is how the program expects it.
            return program.PostJson("Send", new { installId = InstallId, installationDomain = Domain, OmegaNFSendRequest = Inner(new { requestInvoice = new { invoice }, InvoiceID = 77 }) });
        }

        private JObject NFRequest(string operation, object requestInvoice)
        {
            return program.PostJson(operation, new { installId = InstallId, installationDomain = Domain, OmegaNFRequest = Inner(new { requestInvoice }) });
        }

        /// <summary>An NF-e authorised through the program's Send; its invoice as the program returned it.</summary>
        private JObject Authorised()
        {
            JObject response = Send(NewInvoice(1));
            Assert.True((bool)response["success"], (string)response["message"]);
            return JObject.Parse((string)response["InvoiceJson"]);
        }

        private static string Inner(object value) => JsonConvert.SerializeObject(value);

        /// <summary>
        /// Splits the key into runs of four characters, the last possibly shorter, joined by single
        /// spaces.
        /// </summary>
        private static string Spaced(string key) => string.Join(" ", System.Text.RegularExpressions.Regex.Matches(key, ".{1,4}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value));

        /// <summary>
        /// Pre-increment: the first call returns the seed plus one, and every call returns a number
        /// no earlier call returned.
        /// </summary>
        private static long NextNumber() => ++lastNumber;

        /// <summary>
        /// A homologation invoice of model 1 (NF-e) or 2 (NFC-e) with one item taxed by the tax matrix, which has a
        /// general rule and one for the item's NCM.
        /// </summary>
        private static JObject NewInvoice(int model)
        {
            // The invoice has one item of two units at 10.50 (21.00) and a cash payment of 21. The
            // NCM-specific rule sits at index 1 of taxMatrix, which Send_ItemWithoutTaxRule relies
            // on.
            return JObject.FromObject(new
            {
                InstallID = InstallId, InvoiceID = 77, InvoiceModel = model, Environment = 2, InvoiceNumber = NextNumber(), InvoiceSerie = "1",
                QRCodeTokenID = "000001", QRCodeTokenCsc = "CSC-DE-TESTE-0001",
                Company = new { Cnpj, OfficialName = "LOJA FISCAL TESTE LTDA", Ie = "111222333444" },
                CompanyCrt = 3,
                CompanyFatAddress = new { StreetName = "Rua Direita", StreetNumber = "10", Quarter = "Centro", CityIbgeCode = 3550308, City = "São Paulo", StateUF = "SP", StateIbgeCode = 35, ZipCode = "01002000" },
                Items = new[] { new { ItemID = 5, InternalCode = "CERV-01", Item = new { Name = "Cerveja lata 350ml" }, ItemUnit = new { Code = "UN" }, NcmCode = "22030000", TaxCfopCode = "5102", Amount = 2, Value = 10.5 } },
                Payments = new[] { new { PaymentTypeID = 1, Value = 21 } },
                taxMatrix = new[]
                {
                    new { NcmCode = "", IcmsCst = "00", IcmsAliquot = 12.0, PisCst = "01", PisAliquot = 0.65, CofinsCst = "01", CofinsAliquot = 3.0 },
                    new { NcmCode = "22030000", IcmsCst = "00", IcmsAliquot = 18.0, PisCst = "01", PisAliquot = 1.65, CofinsCst = "01", CofinsAliquot = 7.6 }
                }
            });
        }
    }
}
