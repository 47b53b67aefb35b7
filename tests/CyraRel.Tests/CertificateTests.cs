using CyraRel.Models;
using CyraRel.Models.Security.Certificates;
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.Interoperability.Security.Certificates;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace CyraRel.Tests
{
    /// <summary>
    /// Certificates and the local-server host. The certificate files are made by
    /// stubs/setup.d/cert.sh: A1 .pfx files (password "senha123") and the SoftHSM2 token "CyraRel A3" (PIN 1234).
    /// Dialogs of the program's code run in this process are driven through their controls (CertUi); dialogs of the
    /// running program are driven with xdotool (ProgramUi).
    /// </summary>
    [Collection("Program")]
    public class CertificateTests
    {
        private const string Password = "senha123";
        private const string Pin = "1234";
        private readonly ProgramFixture program;

        public CertificateTests(ProgramFixture program)
        {
            this.program = program;
        }

        private static string TestCertificate(string name) => Path.Combine(CertUi.Generated, "certificates-test", name);

        #region Certificates

        [Fact]
        public void A1_PickedWithPassword_IsSavedForTheInstallationAndUsedAgain_WrongPasswordAsksAgain()
        {
            string file = TestCertificate("a1-pj.pfx");

            // The wrong password is refused with a message box (answered OK) and the password is asked again
            ICertificate picked = CertUi.Run(() => UtilsDesktop.SelectCertificate(null, CertificateTypeEnum.A1),
                form => CertUi.ChooseFile(form, file),
                form => CertUi.TypeAndConfirm(form, "errada"),
                form => CertUi.TypeAndConfirm(form, Password));

            Assert.IsAssignableFrom<IPKCS12Certificate>(picked);
            Assert.True(picked.HasPrivateKey);

            UtilsCertificate.SaveSelectedCertificate(990001, "teste-a1", picked);
            ICertificate saved = UtilsCertificate.GetSavedCertificate(990001);

            Assert.Equal(picked.X509Certificate.Thumbprint, saved.X509Certificate.Thumbprint);
            Assert.True(saved.HasPrivateKey);
        }

        [Fact]
        public void ChoosingAnotherCertificate_ReplacesOnlyThatInstallationsChoice()
        {
            var company = new PKCS12Certificate(Password, TestCertificate("a1-pj.pfx"));
            var person = new PKCS12Certificate(Password, TestCertificate("a1-pf.pfx"));

            UtilsCertificate.SaveSelectedCertificate(990011, "teste-1", company);
            UtilsCertificate.SaveSelectedCertificate(990012, "teste-2", company);
            UtilsCertificate.SaveSelectedCertificate(990012, "teste-2", person);

            Assert.Equal(company.X509Certificate.Thumbprint, UtilsCertificate.GetSavedCertificate(990011).X509Certificate.Thumbprint);
            Assert.Equal(person.X509Certificate.Thumbprint, UtilsCertificate.GetSavedCertificate(990012).X509Certificate.Thumbprint);
            Assert.Single(UtilsConfiguration.GetSavedCertificates(), s => s.InstallID == 990012);
        }

        [Fact]
        public void SavedCertificate_IsLabelledWithItsCommonName_WhereverItStandsInTheName()
        {
            // Named "O=Loja Teste, CN=LOJA TESTE LTDA" (issuer too); the company's issuer is "CN=CyraRel Test CA ..."
            string crt = Path.Combine(Path.GetTempPath(), "cn-primeiro.crt");
            Process.Start("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout /dev/null -days 30 -subj \"/CN=LOJA TESTE LTDA/O=Loja Teste\" -out {crt}").WaitForExit();

            UtilsCertificate.SaveSelectedCertificate(990013, "teste-cn", new WindowsCertificate(new X509Certificate2(crt)));
            UtilsCertificate.SaveSelectedCertificate(990014, "teste-cn", new PKCS12Certificate(Password, TestCertificate("a1-pj.pfx")));

            var saved = UtilsConfiguration.GetSavedCertificates();
            Assert.StartsWith($"LOJA TESTE LTDA{Environment.NewLine}Emitido por: LOJA TESTE LTDA{Environment.NewLine}", saved.Single(s => s.InstallID == 990013).Label);
            Assert.StartsWith($"EMPRESA TESTE LTDA:11222333000181{Environment.NewLine}Emitido por: CyraRel Test CA", saved.Single(s => s.InstallID == 990014).Label);
        }

        [Fact]
        public void A3_PickedOnTheToken_IsSavedByItsUris_RestoredAndSigns()
        {
            ICertificate picked = CertUi.Run(() => UtilsDesktop.SelectCertificate(null, CertificateTypeEnum.A3),
                form => CertUi.SelectListItem(form, "EMPRESA A3 TESTE"),
                form => CertUi.TypeAndConfirm(form, Pin));

            var token = Assert.IsAssignableFrom<IPKCS11Certificate>(picked);
            Assert.Contains("token=CyraRel%20A3", token.CertificateURI);

            UtilsCertificate.SaveSelectedCertificate(990002, "teste-a3", picked);
            SavedCertificate saved = UtilsConfiguration.GetSavedCertificates().Single(s => s.InstallID == 990002);
            Assert.Equal(CertificateType.PKCS11, saved.Type);
            Assert.Equal(token.PrivateKeyURI, saved.PrivateKeyURI);

            ICertificate restored = UtilsCertificate.GetSavedCertificate(990002);
            byte[] data = Encoding.UTF8.GetBytes("<infNFe Id=\"NFe1\"/>");
            byte[] signature = restored.RSAPrivateKey.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);

            Assert.True(restored.X509Certificate.GetRSAPublicKey().VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void LoadCertificateInfo_AnswersTheCnpjOfTheTokenCertificate()
        {
            Task<string> call = Task.Run(() => program.Post("LoadCertificateInfo", new { installId = 990003, installationDomain = "teste", fullInstallationDomain = "teste.erp.example" }));

            ProgramUi.Click("Selecionar certificado");      // A3 (Token) is checked
            ProgramUi.Click("Confirmar");                   // the token certificate, selected first in the list
            ProgramUi.TypeInNewestForm(Pin);
            ProgramUi.Click("Carregar Certificado");

            var response = Newtonsoft.Json.Linq.JObject.Parse(ProgramUi.Wait(call));
            Assert.True((bool)response["success"], (string)response["message"]);
            Assert.Equal("11222333000181", (string)response["certificateCnpj"]);
        }

        [Fact]
        public void LoadCertificateInfo_RefusesTheCertificateOfAPerson()
        {
            string file = TestCertificate("a1-pf.pfx");
            var texts = new List<string>();

            LoadCertificateInfoResponse response = CertUi.Run(() => { LoadCertificateInfoForm.ShowDialog(null, new BaseRequest(), out LoadCertificateInfoResponse r); return r; },
                form => { CertUi.Control<RadioButton>(form, "radTypeA1").Checked = true; CertUi.Click(form, "btnSelectCertificate"); },
                form => CertUi.ChooseFile(form, file),
                form => CertUi.TypeAndConfirm(form, Password),
                form => CertUi.Click(form, "btnAction"),
                form => { texts.AddRange(CertUi.Texts(form)); form.Close(); },
                form => CertUi.Click(form, "btnCancel"));

            Assert.False(response.success);
            Assert.Null(response.certificateCnpj);
            Assert.Contains(texts, t => t.Contains("Não é valido para abertura de conta"));
        }

        [Fact]
        public void GetCertificateInfo_AnswersThroughItsForm()
        {
            Task<string> call = Task.Run(() => program.Post("GetCertificateInfo", new { installId = 990004, installationDomain = "teste", fullInstallationDomain = "teste.erp.example" }));

            ProgramUi.Click("Selecionar certificado");
            ProgramUi.Click("Confirmar");
            ProgramUi.TypeInNewestForm(Pin);
            ProgramUi.Click("Obter Informa");

            var response = Newtonsoft.Json.Linq.JObject.Parse(ProgramUi.Wait(call));
            Assert.True((bool)response["success"], (string)response["message"]);
            string info = Encoding.UTF8.GetString(Convert.FromBase64String((string)response["message"]));
            Assert.Contains("EMPRESA A3 TESTE LTDA:11222333000181", info);
        }

        #endregion

        #region Local-server host

        private const int LocalServerInstall = 990020;

        private void RestartWithoutLocalServer(string storedIp = null) => program.Restart(() =>
        {
            UtilsConfiguration.LocalServerIp = storedIp;
            UtilsConfiguration.LocalServerPort = storedIp == null ? 0 : 9003;
            UtilsConfiguration.InstallID = LocalServerInstall;
            UtilsConfiguration.Authorization = "teste-servidor-local";
        });

        /// <summary>Opens the wizard through ConfigureLocalServer, starts it with the first IP and the default port
        /// and closes it when it has finished; answers the operation's response.</summary>
        private Newtonsoft.Json.Linq.JObject ConfigureLocalServer()
        {
            // The wizard counts every TCP connection on the port as a use, an earlier test's TIME_WAIT ones too
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(90) && System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Any(c => c.LocalEndPoint.Port == 9003))
                Thread.Sleep(1000);
            Task<string> call = Task.Run(() => program.Post("ConfigureLocalServer", new { installId = LocalServerInstall, installationDomain = "teste", fullInstallationDomain = "teste.erp.example" }));
            ProgramUi.Click("Iniciar configura");
            ProgramUi.WaitWindow("Processo de configura", 120);   // "Processo de configuração finalizado"
            ProgramUi.Click("Fechar");
            return Newtonsoft.Json.Linq.JObject.Parse(ProgramUi.Wait(call));
        }

        [Fact]
        public void ConfigureLocalServer_ServesTheLanServiceOverHttpsAtItsHostName()
        {
            RestartWithoutLocalServer();
            string logFile = Path.Combine(ProgramFixture.ProgramFolder, "log", LocalServerInstall.ToString(), DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            long logStart = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            var response = ConfigureLocalServer();

            Assert.True((bool)response["success"], (string)response["message"]);
            string ip = (string)response["LocalServerIp"];
            Assert.Equal(9003, (int)response["LocalServerPort"]);
            var info = program.PostJson("ClientInfo", new { });
            Assert.True((bool)info["localServerRunning"], (string)info["localServerMessage"]);
            Assert.Equal(ip, (string)info["localServerIp"]);

            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create($"https://local-{ip.Replace('.', '-')}.dsk.erp.example:9003/Message/Test");
            using (var lan = (System.Net.HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(lan.GetResponseStream()))
                Assert.Contains("OK!", reader.ReadToEnd());

            // The ERP check (GetServerConfig on the ERP stand-in) ran without an error
            Thread.Sleep(2000);
            string log = File.ReadAllText(logFile).Substring((int)logStart);
            Assert.DoesNotContain("Erro ao obter a configuração do CyraRel no servidor", log);
            Assert.DoesNotContain("Erro ao obter o status do Servidor Local no ERP", log);
        }

        [Fact]
        public void ConfigureLocalServer_WizardRefusesAPortInUse()
        {
            // "A porta 9003 já está sendo utilizada...": the user cancels
            var response = ConfigureLocalServerWhilePortIsTaken("Cancel");

            Assert.False((bool)response["success"]);
            Assert.False((bool)program.PostJson("ClientInfo", new { })["localServerEnabled"]);
        }

        [Fact]
        public void ConfigureLocalServer_OnAPortThatFailsToOpen_AnswersTheFailure()
        {
            // The user goes on past the busy port; then "ATENÇÃO: ... * Erro: Erro ao iniciar o serviço do Servidor Local"
            var response = ConfigureLocalServerWhilePortIsTaken("OK", "OK");

            Assert.False((bool)response["success"]);
            Assert.False((bool)program.PostJson("ClientInfo", new { })["localServerRunning"]);
            RestartWithoutLocalServer();
        }

        /// <summary>Runs the local-server wizard from ConfigureLocalServer while another program listens on port 9003.</summary>
        private Newtonsoft.Json.Linq.JObject ConfigureLocalServerWhilePortIsTaken(params string[] answers)
        {
            RestartWithoutLocalServer();
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 9003);
            listener.Start();
            try
            {
                Task<string> call = Task.Run(() => program.Post("ConfigureLocalServer", new { installId = LocalServerInstall, installationDomain = "teste", fullInstallationDomain = "teste.erp.example" }));
                ProgramUi.Click("Iniciar configura");
                foreach (string answer in answers)
                    ProgramUi.Click(answer);
                ProgramUi.Click("Fechar");

                return Newtonsoft.Json.Linq.JObject.Parse(ProgramUi.Wait(call));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void RemoveLocalServer_StopsTheLanService()
        {
            RestartWithoutLocalServer();
            Assert.True((bool)ConfigureLocalServer()["success"]);

            var response = program.PostJson("RemoveLocalServer", new { installId = LocalServerInstall, installationDomain = "teste", fullInstallationDomain = "teste.erp.example" });

            Assert.True((bool)response["success"], (string)response["message"]);
            var info = program.PostJson("ClientInfo", new { });
            Assert.False((bool)info["localServerEnabled"]);
            Assert.False((bool)info["localServerRunning"]);
        }

        [Fact]
        public void StartWithAStoredIpThisMachineNoLongerHas_ReportsTheIpError()
        {
            try
            {
                RestartWithoutLocalServer("10.255.255.1");

                var info = program.PostJson("ClientInfo", new { });

                Assert.False((bool)info["localServerRunning"]);
                Assert.Contains("10.255.255.1 não está mais diponível", (string)info["localServerMessage"]);
            }
            finally
            {
                RestartWithoutLocalServer();
            }
        }

        #endregion
    }

    /// <summary>
    /// Runs program code that opens dialogs on an STA thread of this process and answers each dialog, in order, as a
    /// user would, through its controls.
    /// </summary>
    internal static class CertUi
    {
        public static string Generated => Environment.GetEnvironmentVariable("STUBS_GENERATED")
            ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "generated"));

        /// <summary>
        /// Runs the action on the harness's UI thread (FormDriver) and answers each dialog it opens, in order: a step
        /// acts on a new top form once it has been shown for a moment. Message boxes are answered OK by FormDriver.
        /// </summary>
        public static T Run<T>(Func<T> action, params Action<Form>[] steps)
        {
            int next = 0;
            Form handled = null, seen = null;
            int seenTicks = 0;

            T result = FormDriver.Run(action, form =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form != top || top == handled || next >= steps.Length)
                    return;
                seenTicks = top == seen ? seenTicks + 1 : 0;
                seen = top;
                if (seenTicks < 2)
                    return;
                handled = top;
                steps[next++](top);
            }, 60);

            Assert.Equal(steps.Length, next);
            return result;
        }

        public static IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control parent)
        {
            foreach (System.Windows.Forms.Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in All(child))
                    yield return grandChild;
            }
        }

        public static T Control<T>(Form form, string name) where T : System.Windows.Forms.Control
            => All(form).OfType<T>().First(c => c.Name == name);

        /// <summary>The texts a user reads on the form, also those a form draws itself (Mono's message box).</summary>
        public static IEnumerable<string> Texts(Form form) => new[] { form.Text }.Concat(All(form).Select(c => c.Text))
            .Concat(form.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(form)).Where(t => t != null));

        /// <summary>Clicks the button with that name, or else with that text.</summary>
        public static void Click(Form form, string nameOrText)
            => All(form).OfType<Button>().First(b => b.Name == nameOrText || (b.Name == string.Empty && b.Text == nameOrText)).PerformClick();

        /// <summary>Types into the form's text box and confirms with Return (the password and PIN prompt).</summary>
        public static void TypeAndConfirm(Form form, string text)
        {
            var box = All(form).OfType<TextBox>().First();
            box.Text = text;
            Control<Button>(form, "btnOK").PerformClick();
        }

        /// <summary>
        /// Answers Mono's open-file dialog with a path. It opens the file's folder first: the dialog starts in the last
        /// folder used, or on the Desktop once that folder is gone, and refuses any file while its folder does not exist.
        /// </summary>
        public static void ChooseFile(Form form, string path)
        {
            var fileName = All(form).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
            var open = All(form).OfType<Button>().First(b => b.Text.Contains("Open"));
            foreach (string text in new[] { Path.GetDirectoryName(path), path })
            {
                fileName.Text = text;
                open.PerformClick();
            }
        }

        public static void SelectListItem(Form form, string text)
        {
            var list = Control<ListBox>(form, "lstCertificates");
            list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString().Contains(text));
            Control<Button>(form, "btnOK").PerformClick();
        }
    }

    /// <summary>
    /// Drives the running program's windows with xdotool on the shared X display. Mono gives every control its own X
    /// window named with the control's text, so buttons are found by their text.
    /// </summary>
    internal static class ProgramUi
    {
        public static T Wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(90)), "the operation did not answer");
            return task.Result;
        }

        /// <summary>Clicks the newest visible window whose name (a button's text) starts with the text.</summary>
        public static void Click(string text)
        {
            string window = WaitWindow(text);
            Xdotool($"mousemove --window {window} 10 8 click 1");
            Thread.Sleep(500);
        }

        /// <summary>Types into the focused control of the newest form (the password or PIN prompt) and presses Return.</summary>
        public static void TypeInNewestForm(string text)
        {
            string form = WaitWindow(new AppGlobalConfiguration().APPLICATION_TITLE);
            Xdotool($"windowfocus --sync {form}");
            Xdotool($"type --delay 30 --window {form} {text}");
            Xdotool($"key --window {form} Return");
            Thread.Sleep(500);
        }

        public static string WaitWindow(string text, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                string window = Xdotool($"search --onlyvisible --name \"^{text}\"")
                    .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(long.Parse).LastOrDefault();
                if (window != null)
                {
                    Thread.Sleep(500);
                    return window;
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("no window " + text);
        }

        private static string Xdotool(string arguments)
        {
            var info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
