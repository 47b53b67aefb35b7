/*
 * Runs the program's SignAnd* operations end to end and checks the JSON it returns, using the
 * running program shared through ProgramFixture. The constructor saves one certificate for each of
 * two installation ids, restarting the program so it loads them; a static flag makes this happen
 * only once per run. SignAnd nests invoice JSON and basic info into the request body that the
 * program expects. NewInvoiceData gives each invoice a new number from the shared static counter
 * lastNumber. Authorise builds an invoice that is already authorised by generating, signing and
 * sending its XML directly through the library and the local invoice-issuer service, so cancel,
 * event and inquiry tests have something to act on.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Xml;
using CyraRel.Logging;
using CyraRel.Models;
using CyraRel.Models.Security.Certificates;
using CyraRel.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaZo.InvoiceIssuer.Business;
using Xunit;

namespace CyraRel.Tests
{
    /// <summary>
    /// SignAnd* jobs through the running program's HTTP service, with the certificate saved for the
    /// installation so the forms run without clicks. The installation domain is a "dev" one, so the program asks the
    /// invoice-issuer stand-in on localhost:62554, which names the SEFAZ stand-in as the web service.
    /// </summary>
    [Collection("Program")]
    public class SignTests
    {
        private const int InstallId = 9101;
        private const int UntrustedInstallId = 9102;
        private const string Domain = "lojasign";
        private const string FullDomain = "lojasign.dev.erp.example";
        /// <summary>
        /// Resolved once, when the class loads. If neither the environment variable nor the folder
        /// is found it is null, and the Path.Combine calls that use it then throw
        /// ArgumentNullException.
        /// </summary>
        private static readonly string Generated = FindGenerated();
        /// <summary>
        /// Seeds the invoice numbers from the current UTC time in whole seconds (Ticks /
        /// 10,000,000), keeping only the last eight digits. For example, 63,912,345,678 seconds
        /// gives 12,345,678. A fresh run therefore starts from numbers the authority has not seen
        /// yet.
        /// </summary>
        private static long lastNumber = DateTime.UtcNow.Ticks / 10000000 % 100000000;

        /// <summary>
        /// Static because xUnit creates a new instance for every test, while the certificates only
        /// need saving once per run.
        /// </summary>
        private static bool configured;
        private readonly ProgramFixture program;

        public SignTests(ProgramFixture program)
        {
            this.program = program;
            if (configured)
                return;
            // The program reads the saved certificates and settings from the registry it loaded when it started.
            program.Restart(() =>
            {
                // The first certificate is the one the authority accepts. The second, for
                // UntrustedInstallId, is used to get a signature rejection.
                UtilsCertificate.SaveSelectedCertificate(InstallId, Domain, new PKCS12Certificate("1234", Path.Combine(Generated, "sign-a1.pfx")));
                UtilsCertificate.SaveSelectedCertificate(UntrustedInstallId, Domain, new PKCS12Certificate("1234", Path.Combine(Generated, "sign-untrusted.pfx")));
            });
            // Set only after Restart returns, so if it throws, the next test tries the setup
            // again.
            configured = true;
        }

        [Fact]
        public void SignAndSend_AuthorisesNFe()
        {
            // The response's invoiceData is itself a JSON string, which is why it is parsed a
            // second time below.
            var response = SignAnd("SignAndSend", NewInvoiceData(), issync: 1);

            Assert.True((bool)response["success"], (string)response["message"]);
            Assert.Null((string)response["errorMessage"]);
            Assert.Null((string)response["message"]);
            Assert.True((bool)response["Invoice"]["Issued"]);
            var data = JObject.Parse((string)response["invoiceData"]);
            Assert.Equal("Authorised", (string)data["Status"]);
            Assert.Matches("^[0-9]{15}$", (string)data["Protocol"]);
        }

        [Fact]
        public void SignAndSend_AsyncAuthorisationGoesThroughInquiry()
        {
            // With issync 0 the send is not synchronous. The final answer, kept in the
            // SendResponse string, must still carry the authorisation description.
            var response = SignAnd("SignAndSend", NewInvoiceData(), issync: 0);

            Assert.Null((string)response["errorMessage"]);
            Assert.Null((string)response["message"]);
            Assert.True((bool)response["Invoice"]["Issued"]);
            var sendResponse = JObject.Parse((string)response["SendResponse"]);
            Assert.Equal(2, (int)sendResponse["methodRequest"]);
            Assert.Equal("100 - Autorizado o uso da NF-e", (string)sendResponse["description"]);
        }

        [Fact]
        public void SignAndSend_SignatureTheAuthorityRefusesComesBackWithItsError()
        {
            // Same invoice shape, but signed with the untrusted installation's certificate, so the
            // authority's code 290 is expected in errorMessage.
            var response = SignAnd("SignAndSend", NewInvoiceData(), issync: 1, installId: UntrustedInstallId);

            Assert.StartsWith("290 - Rejeição", (string)response["errorMessage"]);
        }

        [Fact]
        public void SignAndInquire_ReadsTheProtocol()
        {
            // Inquiry and the later operations need an invoice that is already authorised. Its
            // AccessKey is what controlList carries.
            string authorised = Authorise(NewInvoiceData());
            string key = (string)JObject.Parse(authorised)["AccessKey"];

            var response = SignAnd("SignAndInquire", authorised, controlList: new[] { key });

            Assert.Null((string)response["errorMessage"]);
            Assert.Equal("100 - Autorizado o uso da NF-e", (string)JObject.Parse((string)response["SendResponse"])["description"]);
        }

        [Fact]
        public void SignAndCancel_CancelsTheNFe()
        {
            // The cancellation text comes from CancelJustification in NewInvoiceData.
            var response = SignAnd("SignAndCancel", Authorise(NewInvoiceData()));

            Assert.Null((string)response["errorMessage"]);
            Assert.Null((string)response["message"]);
            var data = JObject.Parse((string)response["invoiceData"]);
            Assert.Equal("Cancelled", (string)data["Status"]);
            Assert.Matches("^[0-9]{15}$", (string)data["CancelProtocol"]);
        }

        [Fact]
        public void SignAndEvent_RegistersACorrectionLetter()
        {
            // The incident supplies the letter's sequence and text. The registered event is
            // expected as the first entry of Events, with type "110110".
            var response = SignAnd("SignAndEvent", Authorise(NewInvoiceData()), incident: new { Sequence = 1, Description = "Endereco do destinatario: Rua das Flores, 100" });

            Assert.Null((string)response["errorMessage"]);
            Assert.Null((string)response["message"]);
            var letter = JObject.Parse((string)response["invoiceData"])["Events"][0];
            Assert.Equal("110110", (string)letter["Type"]);
            Assert.Matches("^[0-9]{15}$", (string)letter["Protocol"]);
        }

        [Fact]
        public void SignAndSkipNumber_VoidsTheRangeOnce()
        {
            // Offset by 500,000 from the counter so the voided range stays clear of numbers other
            // tests issue in the same run. For example, with lastNumber at 12,345,678 the range is
            // 12,845,679 to 12,845,681, which is three numbers.
            long start = ++lastNumber + 500000;
            string data = NewInvoiceData(skip: new { Year = 26, Serie = 1, Start = start, End = start + 2, Justification = "Quebra de sequencia na numeracao" });

            var voided = SignAnd("SignAndSkipNumber", data);
            // The identical request is sent again; the authority answering 256 shows the range was
            // voided only once.
            var again = SignAnd("SignAndSkipNumber", data);

            Assert.True((bool)voided["success"], (string)voided["errorMessage"]);
            Assert.Equal("102 - Inutilização de número homologado", (string)voided["message"]);
            Assert.False((bool)again["success"]);
            Assert.StartsWith("256 - Rejeição", (string)again["errorMessage"]);
        }

        [Fact]
        public void SignAndSend_RefusesARequestFromAnotherApp()
        {
            // The form shows its error window; Return presses its focused Close button.
            var refused = ProgramFixture.Answering(() => SignAnd("SignAndSend", NewInvoiceData(), issync: 1, sourceId: 57));

            // A non-zero SourceID makes the program treat the request as coming from another app.
            // Once the error window is closed, the reply is the cancellation message.
            Assert.False((bool)refused["success"]);
            Assert.Equal("Operação cancelada", (string)refused["message"]);
        }

        [Fact]
        public void SignAndSend_UnknownModel_IsRefusedAndSendsNothing()
        {
            string data = NewInvoiceData();

            // The same data is posted both times. If the refused request had sent anything, this
            // second send would come back as a duplicate.
            var refused = ProgramFixture.Answering(() => SignAnd("SignAndSend", data, issync: 1, model: 9));
            var sent = SignAnd("SignAndSend", data, issync: 1);

            Assert.False((bool)refused["success"]);
            // Not "204 - Rejeição: Duplicidade de NF-e": the refused request sent nothing.
            Assert.Null((string)sent["errorMessage"]);
        }

        [Fact]
        public void SignAndCancel_UnknownModel_IsRefusedAndCancelsNothing()
        {
            string authorised = Authorise(NewInvoiceData());

            var refused = ProgramFixture.Answering(() => SignAnd("SignAndCancel", authorised, model: 9));
            // This succeeds only if the refused call above left the invoice uncancelled.
            var cancelled = SignAnd("SignAndCancel", authorised);

            Assert.False((bool)refused["success"]);
            Assert.Null((string)cancelled["errorMessage"]);
        }

        [Fact]
        public void SignAndEvent_UnknownModel_IsRefusedAndRegistersNothing()
        {
            string authorised = Authorise(NewInvoiceData());
            var letter = new { Sequence = 1, Description = "Endereco do destinatario: Rua das Flores, 100" };

            var refused = ProgramFixture.Answering(() => SignAnd("SignAndEvent", authorised, incident: letter, model: 9));
            // The same letter with the same sequence would be refused if the first call had
            // registered it.
            var registered = SignAnd("SignAndEvent", authorised, incident: letter);

            Assert.False((bool)refused["success"]);
            Assert.Null((string)registered["errorMessage"]);
        }

        [Fact]
        public void SignAndInquire_UnknownModel_IsRefusedAndInquiresNothing()
        {
            string authorised = Authorise(NewInvoiceData());
            string key = (string)JObject.Parse(authorised)["AccessKey"];

            var refused = ProgramFixture.Answering(() => SignAnd("SignAndInquire", authorised, controlList: new[] { key }, model: 9));
            var inquired = SignAnd("SignAndInquire", authorised, controlList: new[] { key });

            Assert.False((bool)refused["success"]);
            Assert.Null((string)inquired["errorMessage"]);
            // The inquiry leaves nothing at the stand-ins; the program's log of the day holds one authority answer for the key.
            string log = File.ReadAllText(Path.Combine(ProgramFixture.ProgramFolder, "log", InstallId.ToString(), DateTime.Now.ToString("yyyy-MM-dd") + ".txt"));
            // Entries are split on their "* LOG:" marker. Assert.Single requires exactly one entry
            // with both the response tag and the key, which would fail if the refused call had
            // also reached the authority.
            Assert.Single(log.Split(new[] { "* LOG:" }, StringSplitOptions.None), entry => entry.Contains("SignAndInquire [response]") && entry.Contains(key));
        }

        [Fact]
        public void SignAndInquire_SeveralKeys_TheAuthorisedOneComesBackWithoutTheEarlierError()
        {
            string authorised = Authorise(NewInvoiceData());
            string key = (string)JObject.Parse(authorised)["AccessKey"];
            // Replaces the nine characters from index 25 with nines and keeps the length. For a
            // 44-character key that is 25 + 9 + 10 characters.
            string unknown = key.Substring(0, 25) + "999999999" + key.Substring(34);

            // The unknown key comes first, so the assertions check that its error does not carry
            // over into the result for the authorised key.
            var response = SignAnd("SignAndInquire", authorised, controlList: new[] { unknown, key });

            Assert.Null((string)response["errorMessage"]);
            Assert.Null((string)response["message"]);
            Assert.Equal("100 - Autorizado o uso da NF-e", (string)JObject.Parse((string)response["SendResponse"])["description"]);
        }

        /// <summary>
        /// Builds a three-level request: invoiceData is a JSON string inside the inner object, and
        /// the inner object is serialized to a string and placed in OmegaNFSendRequest of the
        /// posted body.
        /// </summary>
        private JObject SignAnd(string operation, string invoiceData, int? issync = null, int installId = InstallId, string[] controlList = null, object incident = null, int sourceId = 0, int model = 1)
        {
            // InvoiceID 77 matches the invoices NewInvoiceData builds. IsSyncEmission stays null
            // unless issync is passed.
            var basicInfo = new { SourceID = sourceId, InvoiceModel = model, InstallID = installId, InvoiceID = 77, IsSyncEmission = issync, IsContigency = (bool?)null, Issued = false };
            string inner = JsonConvert.SerializeObject(new { InvoiceData = invoiceData, InvoiceBasicInfo = basicInfo, InvoiceControlDataList = controlList, Incident = incident });
            return program.PostJson(operation, new { installId, installationDomain = Domain, fullInstallationDomain = FullDomain, OmegaNFSendRequest = inner });
        }


        /// <summary>An NF-e authorised beforehand through the stand-ins, signed by the program's library.</summary>
        private static string Authorise(string invoiceData)
        {
            var api = new JsonWebClient();
            string url = "http://localhost:62554/v1/InvoiceIssuer";
            // The service returns the provider, the unsigned XML and updated invoice data. These
            // feed the signing and processing steps below, in that order.
            var generated = api.PostObjReturnObject<GenerateXmlResponse>(new Uri(url + "/GenerateXml"), new GenerateXmlRequest { invoiceData = invoiceData, methodRequest = 11 });
            var soapClient = new SoapClient(new LoggerInvoiceIssuer());
            var certificate = new PKCS12Certificate("1234", Path.Combine(Generated, "sign-a1.pfx"));
            // Signs with the same certificate file that InstallId uses in the program.
            string signed = new ProviderService(soapClient, new LoggerInvoiceIssuer(), null).Sign(generated.provider, generated.xml, certificate);
            var document = new XmlDocument();
            document.LoadXml(signed);
            // The parsed document of the signed XML goes into buildRequest alongside the raw
            // string. post sends it to the web service that the provider names, and returns the
            // raw reply.
            string reply = soapClient.buildRequest(null, generated.provider, signed, null, certificate, document).post(null);
            var processed = api.PostObjReturnObject<ProcessSignAndSendResultResponse>(new Uri(url + "/ProcessDesktopResults"),
                new ProcessSignAndSendResultRequest { invoiceData = generated.invoiceData, provider = generated.provider, xmlRequest = signed, xmlResponse = reply, methodRequest = 11 });
            Assert.True(processed.success, processed.errorMessage);
            return processed.invoiceData;
        }

        private static string NewInvoiceData(object skip = null)
        {
            // Every call takes a new Number from the shared counter, so two invoices never repeat
            // a number and are not rejected as duplicates.
            return JsonConvert.SerializeObject(new
            {
                InstallID = InstallId,
                InvoiceID = 77,
                Model = 55,
                Environment = 2,
                Serie = 1,
                Number = ++lastNumber,
                Issuer = new { Cnpj = "11222333000181", Name = "EMPRESA TESTE LTDA", Ie = "111222333444", Address = new { Street = "Rua A", Number = "1", District = "Centro", CityCode = 3550308, City = "Sao Paulo", State = "SP", Zip = "01001000" } },
                Recipient = new { Cpf = "12345678909", Name = "Consumidor Teste" },
                Items = new[] { new { Code = "1", Description = "Cerveja lata", Ncm = "22030000", Cfop = "5102", Unit = "UN", Quantity = 2, UnitPrice = 5.5 } },
                CancelJustification = "Cancelamento por erro de digitacao",
                SkipNumber = skip
            });
        }

        private static string FindGenerated()
        {
            // The environment variable, when set, takes priority. Otherwise the loop climbs from
            // the test's base directory towards the root and stops at the first stubs/generated
            // folder that holds ca.crt.
            string generated = Environment.GetEnvironmentVariable("STUBS_GENERATED");
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); generated == null && dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "generated", "ca.crt")))
                    generated = Path.Combine(dir.FullName, "stubs", "generated");
            // Null when neither source yields a folder.
            return generated;
        }
    }
}
