/*
 * Exercises offline NFC-e contingency issue and cancel through the running program, plus the
 * invoice builder called directly in process. Each program test restarts the program with
 * ConfigureOffline as its setup, which fixes the enabled flag, the last used offline number, the
 * serie and the A1 certificate. It then posts a request built by GenerateRequest, a JSON string
 * with dates as "dd/MM/yyyy HH:mm:ss", and reads the response's JSON fields. XML in the responses
 * is loaded with whitespace kept, so its XMLDSig signature can be rechecked. The saved offline
 * number is read back from the program's registry values file by polling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using RalsaZo.Business.Fiscal;
using RalsaZo.Models.Fiscal;
using RalsaZo.Models.Sync;
using Xunit;

namespace CyraRel.Tests
{
    /// <summary>
    /// NFC-e in offline contingency: GenerateContingencyNfce and GenerateContingencyNfceCancel through the
    /// running program, with the offline settings and the A1 certificate that stubs/setup.d/contingency.sh makes.
    /// </summary>
    [Collection("Program")]
    public class ContingencyTests
    {
        /// <summary>
        /// Date format shared by every request serialisation here, so the program parses the dates
        /// it sends back and forth.
        /// </summary>
        private const string DATE_FORMAT = "dd/MM/yyyy HH:mm:ss";
        /// <summary>
        /// Selects the Id attribute of infNFe by local name, so it matches whatever namespace the
        /// document uses.
        /// </summary>
        private const string ACCESS_KEY_PATH = "//*[local-name()='infNFe']/@Id";
        private readonly ProgramFixture program;

        public ContingencyTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void GenerateContingencyNfce_IssuesSignedOfflineNfceWithQRCodeAndDanfe_AndAdvancesTheNumber()
        {
            // The last used offline number is 41, so the invoice issued below must take 42.
            program.Restart(() => ConfigureOffline(true, 41));

            var response = program.PostJson("GenerateContingencyNfce", GenerateRequest());

            Assert.True((bool)response["success"], (string)response["message"] + " " + (string)response["errorMessage"]);
            Assert.Equal(42, (long)response["InvoiceNumber"]);
            // InvoiceJson is itself a JSON string holding the invoice, so it is parsed a second
            // time to reach its Xml.
            var xml = Xml((string)JObject.Parse((string)response["InvoiceJson"])["Xml"]);
            // The Id attribute carries a three-character prefix before the access key; dropping it
            // leaves the key that the QR code must contain.
            string key = xml.SelectSingleNode(ACCESS_KEY_PATH).Value.Substring(3);
            Assert.Equal("9", Value(xml, "tpEmis"));
            Assert.Equal("42", Value(xml, "nNF"));
            Assert.Equal(2, xml.GetElementsByTagName("det").Count);
            // The signature is checked against the XML exactly as returned, so any change in the
            // document after signing makes this fail.
            Assert.True(SignatureIsValid(xml));
            Assert.StartsWith("https://", Value(xml, "qrCode"));
            // The QR code URL must carry this invoice's access key right after "?p=", followed by
            // the pipe-separated fields pinned here.
            Assert.Contains("?p=" + key + "|2|2|", Value(xml, "qrCode"));
            Assert.Contains("EMITIDA EM CONTINGÊNCIA", (string)response["Html"]);
            Assert.Contains(Value(xml, "qrCode"), (string)response["Html"]);
            // The program must also persist the advanced number, so the next offline NFC-e does
            // not reuse 42.
            Assert.Equal("42", SavedSetting("NfceOfflineNumber", "42"));
        }

        [Fact]
        public void GenerateContingencyNfce_WithoutOfflineSettings_IsRefusedByTheForm()
        {
            // Offline contingency is disabled here while the number stays at 41.
            program.Restart(() => ConfigureOffline(false, 41));

            // The form asks whether to configure it and then says it is not configured: both boxes are closed.
            var response = ProgramFixture.Answering(() => program.PostJson("GenerateContingencyNfce", GenerateRequest()), "Escape");

            Assert.False((bool)response["success"]);
            Assert.Equal("Operação cancelada", (string)response["message"]);
            // A refused request must leave the saved number at 41.
            Assert.Equal("41", SavedSetting("NfceOfflineNumber", "41"));
        }

        [Fact]
        public void GenerateContingencyNfceCancel_SignsTheCancelEventOfTheOfflineNfce()
        {
            // A fresh number range, 70, keeps this invoice apart from those issued by the other
            // tests.
            program.Restart(() => ConfigureOffline(true, 70));
            var issued = program.PostJson("GenerateContingencyNfce", GenerateRequest());
            // Deserialising into the issuer's Invoice model and reserialising with the same date
            // format reproduces what the PDV page would send back for cancellation.
            var invoice = JsonConvert.DeserializeObject<RalsaZo.InvoiceIssuer.Models.Fiscal.Invoice>((string)issued["InvoiceJson"]);
            string key = Xml(invoice.Xml).SelectSingleNode(ACCESS_KEY_PATH).Value.Substring(3);

            var response = program.PostJson("GenerateContingencyNfceCancel", new
            {
                RequestString = JsonConvert.SerializeObject(invoice, new IsoDateTimeConverter { DateTimeFormat = DATE_FORMAT })
            });

            Assert.True((bool)response["success"], (string)response["message"] + " " + (string)response["errorMessage"]);
            // CancelXml arrives URL-encoded, so it is decoded before it is parsed.
            var xml = Xml(WebUtility.UrlDecode((string)response["CancelXml"]));
            Assert.Equal("110111", Value(xml, "tpEvento"));
            Assert.Equal(key, Value(xml, "chNFe"));
            Assert.True(SignatureIsValid(xml));
        }

        [Fact]
        public void GenerateContingencyNfce_WhenTheIssuerRefuses_ReportsItsErrors()
        {
            program.Restart(() => ConfigureOffline(true, 80));
            var company = TestCompany();
            // Removing the CSC token leaves the issuer unable to build the QR code, and its error
            // text must name the CSC.
            company.QRCodeNfceTokenCsc = null;

            var response = program.PostJson("GenerateContingencyNfce", GenerateRequest(company));

            Assert.False((bool)response["success"]);
            Assert.Contains("não gerada", (string)response["message"]);
            Assert.Contains("CSC", (string)response["errorMessage"]);
        }

        [Fact]
        public void GenerateContingencyNfceCancel_WithoutAccessKey_ReportsTheIssuersRefusal()
        {
            program.Restart(() => ConfigureOffline(true, 90));

            // The request has a model, number and serie (3, the offline serie set by
            // ConfigureOffline) but no access key, so the issuer refuses it.
            var response = program.PostJson("GenerateContingencyNfceCancel", new { RequestString = "{\"InvoiceModel\":2,\"InvoiceNumber\":90,\"InvoiceSerie\":\"3\"}" });

            Assert.False((bool)response["success"]);
            Assert.Contains("Chave de acesso", (string)response["errorMessage"]);
            // On refusal no cancel XML is returned at all.
            Assert.Null((string)response["CancelXml"]);
        }

        /// <summary>
        /// A coupon discount is shared out over the items in proportion to their value, and the item's own
        /// CFOP rule wins over its transaction nature's.
        /// </summary>
        [Fact]
        public void BuildInvoiceAutonomus_ApportionsTheDiscountAndPrefersTheItemCfop()
        {
            // The business class is built directly, without the running program, so this test
            // checks the apportioning and CFOP choice alone.
            var business = new InvoiceBusiness(null, null, null, true);
            var order = new Order
            {
                Date = DateTime.Now,
                DiscountValue = 3,
                Items = new List<OperationItem>
                {
                    new OperationItem { ItemID = 1, Name = "A", Amount = 1, SaleValue = 10, TotalValue = 10, Ncm = "22021000", TransactionNatureID = 5 },
                    new OperationItem { ItemID = 2, Name = "B", Amount = 2, SaleValue = 10, TotalValue = 20, Ncm = "22021000", TransactionNatureID = 5 },
                },
            };
            // Rule 9 gives nature 5 the CFOP 5405, while the item list below overrides it with
            // 5102 for item 2 only.
            var natureCfops = new List<TransactionNatureTaxCfopInvoice> { new TransactionNatureTaxCfopInvoice { ID = 9, TransactionNatureID = 5, Cfop = "5405" } };
            var itemCfops = new List<TransactionNatureTaxCfopItemInvoice> { new TransactionNatureTaxCfopItemInvoice { TransactionNatureTaxCfopID = 9, ItemID = 2, Cfop = "5102" } };

            // Both items have nature 5, and rule ID 9 is passed in, so the item rules of 9 apply.
            var invoice = business.BuildInvoiceAutonomusAsync(null, InvoiceGenerationModeEnum.Offline, InvoiceModelEnum.NFCe, InvoiceOriginEnum.PDV, order, 1, "1", null, TestCompany(),
                null, natureCfops, null, itemCfops, null, 9, null, null).GetAwaiter().GetResult();

            // The discount of 3 over item totals 10 and 20 (30 in all) splits as 3×10/30 = 1 and
            // 3×20/30 = 2.
            Assert.Equal(new[] { 1.0, 2.0 }, invoice.Items.Select(i => i.Discount));
            // Total is 30 − 3 = 27.
            Assert.Equal(27.0, invoice.Total);
            // Item 1 has no item rule and falls back to the nature's 5405, while item 2 takes its
            // own 5102.
            Assert.Equal(new[] { "5405", "5102" }, invoice.Items.Select(i => i.TaxCfopCode));
        }

        /// <summary>
        /// Passed to program.Restart by each program test, so every test starts from its own
        /// enabled flag and last used number.
        /// </summary>
        private static void ConfigureOffline(bool enabled, long lastNumber)
        {
            UtilsConfiguration.NFceOfflineEnabled = enabled;
            UtilsConfiguration.NfceOfflineNumber = lastNumber;
            UtilsConfiguration.NfceOfflineSerie = 3;
            // Certificate generated under stubs/generated by the stub setup, with the password on
            // the next line.
            UtilsConfiguration.NfceOfflineCertificatePath = Path.Combine(ProgramFixture.RepositoryFolder, "stubs", "generated", "nfce-offline.pfx");
            UtilsConfiguration.NfceOfflineCertificatePassword = "1234";
        }

        /// <summary>
        /// What the PDV page sends: an operation with two items paid in cash, the company with its CSC token,
        /// one tax rule, the IBPT burden, all as a JSON string with the dates as "dd/MM/yyyy HH:mm:ss".
        /// </summary>
        private static object GenerateRequest(Company company = null)
        {
            // One timestamp serves both the contingency date and the operation date, so the two
            // agree.
            var now = DateTime.Now;
            var request = new
            {
                OmegaID = 7,
                EmissionCode = 9,
                IsProduction = false,
                ContingencyActive = true,
                ContigencyDate = now,
                ContigencyReason = "SEM COMUNICACAO COM A SEFAZ",
                AdditionalInformation = "Mesa 4",
                Pdv = new Pdv { PdvID = 1, Name = "CAIXA 1" },
                Company = company ?? TestCompany(),
                Operation = new Operation
                {
                    ID = 1001,
                    Date = now,
                    PdvID = 1,
                    Items = new List<OperationItem>
                    {
                        new OperationItem { ID = 1, ItemID = 10, Name = "REFRIGERANTE LATA", Unit = "UN", Amount = 2, SaleValue = 5.5, Ncm = "22021000" },
                        new OperationItem { ID = 2, ItemID = 11, Name = "X-SALADA", Unit = "UN", Amount = 1, SaleValue = 18, Ncm = "16025000" },
                    },
                    Payments = new List<OperationPayment> { new OperationPayment { PaymentTypeID = 1, Value = 30 } },
                    TotalValue = 29,
                },
                ListTaxCalc = new List<TaxCalculation> { new TaxCalculation { ID = 1, Csosn = "102", CstPis = "49", CstCofins = "49" } },
                ListTaxIBPT = new List<TaxIBPT> { new TaxIBPT { Ncm = "22021000", NationalAliquot = 13.45, StateAliquot = 18, Source = "IBPT" } },
                ListTransactionNature = new List<TransactionNature> { new TransactionNature { ID = 1, Name = "VENDA AO CONSUMIDOR" } },
            };
            // The program expects the request as a JSON string in RequestString, not as a nested
            // object.
            return new { RequestString = JsonConvert.SerializeObject(request, new IsoDateTimeConverter { DateTimeFormat = DATE_FORMAT }) };
        }

        private static Company TestCompany()
        {
            return new Company
            {
                OmegaID = 7,
                Name = "EMPRESA TESTE NFCE LTDA",
                CNPJ = "12.345.678/0001-95",
                IE = "0960012345",
                TaxRegimeID = 1,
                QRCodeNfceTokenID = "000001",
                QRCodeNfceTokenCsc = "0123456789ABCDEF0123456789ABCDEF",
                BillingAddressInvoice = new AddressInfo { Address = "Rua dos Andradas", Number = "100", Quarter = "Centro", City = "Porto Alegre", CityIbgeCode = 4314902, State = "RS", ZipCode = "90020-000" },
            };
        }

        private static XmlDocument Xml(string text)
        {
            // Whitespace is preserved because reformatting would alter the signed content and make
            // SignatureIsValid fail.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(text);
            return document;
        }

        /// <summary>
        /// Matches by local name regardless of namespace, and returns the first element's text, or
        /// null when none exists.
        /// </summary>
        private static string Value(XmlDocument document, string name) => document.SelectSingleNode("//*[local-name()='" + name + "']")?.InnerText;

        private static bool SignatureIsValid(XmlDocument document)
        {
            // CheckSignature with no argument verifies against the key carried in the signature's
            // own KeyInfo.
            var signedXml = new SignedXml(document);
            // Uses the first Signature element in the XMLDSig namespace.
            signedXml.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            return signedXml.CheckSignature();
        }

        /// <summary>
        /// A setting as the program saved it (its registry file), waiting a little for the value expected.
        /// </summary>
        private static string SavedSetting(string name, string expected)
        {
            string value = null;
            // Polls up to 40 times at 250 ms, about 10 seconds, stopping as soon as the expected
            // value appears.
            for (int i = 0; i < 40 && value != expected; i++)
            {
                Thread.Sleep(250);
                // Until the file exists the value stays null, and null is returned if it never
                // appears.
                if (File.Exists(ProgramFixture.RegistryValuesFile))
                    value = XDocument.Load(ProgramFixture.RegistryValuesFile).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name)?.Value;
            }
            // On timeout the last value read is returned, so the caller's assertion shows what was
            // actually saved.
            return value;
        }
    }
}
