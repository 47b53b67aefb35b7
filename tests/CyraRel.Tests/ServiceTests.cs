/*
 * Tests the program through the one instance that ProgramFixture starts for the whole "Program"
 * collection. Most tests call its HTTP operations with Get, PostJson or Send, then read LastStatus
 * and LastHeaders, which hold the latest answer. The welcome wizard test instead opens
 * ConfigServiceForm in this process through FormDriver, after deleting the stored port. The tests
 * share the registry settings and the program's log folder, and the assembly turns off test
 * parallelization, so they run one after another.
 */
using CyraRel.Models;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CyraRel.Tests
{
    [Collection("Program")]
    public class ServiceTests
    {
        private readonly ProgramFixture program;

        public ServiceTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void FirstStart_WelcomeWizard_SavesThePortAndRunsItsSteps()
        {
            var config = new AppGlobalConfiguration();
            // Removing ServicePort makes the settings look like a first start; the false argument
            // keeps DeleteValue from throwing when the value is already gone.
            Registry.LocalMachine.OpenSubKey(config.REGISTRY_ROOT_PATH, true).DeleteValue("ServicePort", false);
            Assert.False(UtilsConfiguration.HasServicePort());
            bool started = false;
            // Points the current directory at the built program's folder, so that a relative path
            // used by the wizard's steps resolves there.
            Environment.CurrentDirectory = ProgramFixture.ProgramFolder;

            // FormDriver calls this callback on every 200 ms tick. The started flag makes Start be
            // clicked once; later ticks close the form when the status label begins with
            // "Processo", and closing it ends ShowDialog.
            DialogResult result = FormDriver.Run(() => ConfigServiceForm.ShowDialog(null, ConfigServiceForm.ModeEnum.Welcome), form =>
            {
                var start = FormDriver.Control<Button>(form, "btnStart");
                // Ticks that come before Start is enabled do nothing, so the click waits until the
                // wizard allows it.
                if (!started && start.Enabled)
                {
                    started = true;
                    start.PerformClick();
                }
                else if (started && FormDriver.Control<Label>(form, "lblLastStatus").Text.StartsWith("Processo"))
                    form.Close();
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(config.SERVICE_DEFAULT_PORT, UtilsConfiguration.ServicePort);
            Assert.True(UtilsConfiguration.GetStartWindows());
        }

        [Fact]
        public void SecondStart_MainServiceAnswersAndItsOwnCheckSucceeded()
        {
            Assert.Contains("\"message\":\"OK!\"", program.Get("Test"));
            // Reads every file under the log folder, subfolders included, and joins them, so the
            // check's line is found whichever file holds it.
            string log = string.Join("\n", Array.ConvertAll(Directory.GetFiles(Path.Combine(ProgramFixture.ProgramFolder, "log"), "*", SearchOption.AllDirectories), File.ReadAllText));
            Assert.Contains("Retorno da checagem do serviço principal -- success=True", log);
        }

        [Fact]
        public void TestPost_EchoesTheMessage()
        {
            Assert.Equal("OK! Mensagem recebida: olá", (string)program.PostJson("TestPost", new { message = "olá" })["message"]);
        }

        [Fact]
        public void TestError400_AnswersBadRequest()
        {
            string body = program.Get("TestError400");
            // Send catches a WebException that carries a response and reads that response, so the
            // 400 body comes back and LastStatus keeps the code.
            Assert.Equal(HttpStatusCode.BadRequest, program.LastStatus);
            Assert.Contains("Formato inválido", body);
        }

        [Fact]
        public void Preflight_IsAnsweredWithCorsHeaders()
        {
            string body = program.Send("OPTIONS", "ClientInfo", null);
            Assert.Equal(HttpStatusCode.OK, program.LastStatus);
            Assert.Contains("\"message\":\"CORS\"", body);
            Assert.Equal("*", program.LastHeaders["Access-Control-Allow-Origin"]);
        }

        [Fact]
        public void Ping_StoresTheInstallationInTheSettings()
        {
            // The stored values may reach the mono registry file after Pong is answered, so the
            // file is read up to 40 times, 250 ms apart (about 10 s), until it holds the domain.
            var answer = program.PostJson("Ping", new { installId = 4321, installationDomain = "lojaping", fullInstallationDomain = "lojaping.dev.erp.example" });
            Assert.Equal("Pong", (string)answer["message"]);
            string values = "";
            for (int i = 0; i < 40 && !values.Contains("lojaping"); i++)
            {
                Thread.Sleep(250);
                values = File.Exists(ProgramFixture.RegistryValuesFile) ? File.ReadAllText(ProgramFixture.RegistryValuesFile) : "";
            }
            // The values file is XML, so the stored domain and id appear as element text between
            // '>' and '<'.
            Assert.Contains(">lojaping<", values);
            Assert.Contains(">4321<", values);
        }

        [Fact]
        public void ClientInfo_ReportsVersionMachineAddressesAndLocalServer()
        {
            var info = program.PostJson("ClientInfo", new { });
            Assert.True((bool)info["success"]);
            Assert.Equal(UtilsDesktop.GetAppVersion(false), (string)info["version"]);
            Assert.Equal(Environment.MachineName, (string)info["machineName"]);
            Assert.NotEmpty(info["ipList"]);
            Assert.False((bool)info["localServerEnabled"]);
        }
    }
}
