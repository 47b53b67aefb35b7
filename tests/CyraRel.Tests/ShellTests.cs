/*
 * Exercises the tray menu handlers and the settings dialogs: most run in this process on a hidden
 * MainForm inside FormDriver.Run, and ShowConfig runs in the program and is answered with xdotool
 * keys. Error reports and update files go through the folders under StandInData, which the tests
 * read and write to see what was sent or served. Settings are written through UtilsConfiguration
 * into the same registry the fixture flushes. Tests that publish a version file delete it in
 * finally, and the exit test restarts the program in finally, so later tests find no pending
 * update and a running service.
 */
using CyraRel.Models;
using CyraRel.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace CyraRel.Tests
{
    /// <summary>
    /// Tray menu and shell dialogs. ShowConfig goes through the running program; the tray items, whose
    /// handlers the tray calls, run in this process on MainForm and the dialogs, with the StandIn as ERP web API and
    /// update server.
    /// </summary>
    [Collection("Program")]
    public class ShellTests
    {
        private readonly ProgramFixture program;
        private readonly AppGlobalConfiguration config = new AppGlobalConfiguration();

        public ShellTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// The STANDIN_DATA variable takes precedence; when it is unset, the folder under the
        /// repository's stubs/generated is used.
        /// </summary>
        private static string StandInData => Environment.GetEnvironmentVariable("STANDIN_DATA") ?? Path.Combine(ProgramFixture.RepositoryFolder, "stubs", "generated", "standin");
        private static string ErrorReportFolder => Path.Combine(StandInData, "ErpApi", "ErrorReport");
        private static string UpdateServerFolder => Path.Combine(StandInData, "update");
        /// <summary>
        /// The update folder is resolved next to the assembly that holds MainForm, as this process
        /// loaded it, because the tray handlers run here and download into it.
        /// </summary>
        private static string ProgramUpdateFolder => Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), new AppGlobalConfiguration().UPDATE_FOLDER);

        /// <summary>
        /// Sent as the ShowConfig body; its id, domain and token match what SetInstallation writes.
        /// </summary>
        private static readonly object installation = new { installId = 31, installationDomain = "lojashell", fullInstallationDomain = "lojashell.erp.example", authorization = "token-shell" };

        [Fact]
        public void ShowConfig_OpensTheSettingsWindow_AndSaveAnswersOk()
        {
            // ShowConfig does not answer until its window closes, so it runs on a task while the
            // window is found and answered.
            var call = Task.Run(() => program.PostJson("ShowConfig", installation));
            // xdotool takes the name as a regular expression; ".*" matches whatever text follows
            // "Configura" before the title.
            string window = WaitForWindow("Configura.* do " + config.APPLICATION_TITLE);

            // Enter presses "Salvar", the window's default button
            Xdotool($"windowfocus --sync {window}");
            // The previous call's --sync waits until the window has the focus, so this Return
            // reaches it.
            Xdotool("key Return");

            Assert.True(call.Wait(60000));
            Assert.True((bool)call.Result["success"]);
            Assert.Equal("OK", (string)call.Result["message"]);
        }

        [Fact]
        public void ConfigForm_SavesAChangedSetting()
        {
            // Ticks make the serial differ on each run, so a value stored by an earlier run cannot
            // satisfy the check.
            string serial = "SAT-" + DateTime.Now.Ticks;

            // The callback runs on every tick while the form is open; the save click is expected
            // to close it with OK, which ends the run.
            DialogResult result = FormDriver.Run(() => ConfigForm.ShowDialog(null, ConfigForm.Modes.Normal), form =>
            {
                FormDriver.Control<TextBox>(form, "txtSatSerialNumber").Text = serial;
                FormDriver.Control<Button>(form, "btnSave").PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(serial, UtilsConfiguration.SatSerialNumber);
        }

        [Fact]
        public void ConfigForm_StoresTheOfflineCertificatePasswordProtected()
        {
            DialogResult result = FormDriver.Run(() => ConfigForm.ShowDialog(null, ConfigForm.Modes.Normal), form =>
            {
                FormDriver.Control<TextBox>(form, "txtNfceOfflineCertificatePassword").Text = "1234";
                FormDriver.Control<Button>(form, "btnSave").PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            // The raw registry value must differ from the typed text while the property reads back
            // "1234", so the value is stored in another form and turned back when read.
            Assert.NotEqual("1234", (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(config.REGISTRY_ROOT_PATH).GetValue("NfceOfflineCertificatePassword"));
            Assert.Equal("1234", UtilsConfiguration.NfceOfflineCertificatePassword);
        }

        [Fact]
        public void TrayAbout_ShowsTheVersion()
        {
            string version = null;
            // OnMainForm returns 0 so that the handler fits Run's Func<T>; only the about dialog
            // is read and closed, and other forms are left alone.
            FormDriver.Run(() => OnMainForm("ctxMenuMain_About_Click"), form =>
            {
                if (!(form is AboutForm))
                    return;
                version = FormDriver.Control<Label>(form, "lblVersion").Text;
                form.Close();
            });

            Assert.Equal("Versão " + UtilsDesktop.GetAppVersion(true), version);
        }

        [Fact]
        public void TrayErrorReport_SendsTheZippedLogsToTheErpApi()
        {
            // The report is sent with the installation values written here.
            SetInstallation();
            // Writes a line to the log so that the zipped logs hold today's file, which is checked
            // below.
            Log.WriteInformation("Linha do teste do relatório de erros");
            // Comparing the number of report folders before and after shows that one request
            // reached the folder.
            int before = CountReports();
            bool sent = false;

            FormDriver.Run(() => OnMainForm("ctxMenuMain_SendErrorReport_Click"), form =>
            {
                // After the click, the callback closes the form only when the send failed;
                // otherwise it waits for the form to close.
                if (sent)
                {
                    // The buttons come back only when the send failed
                    if (FormDriver.Control<Button>(form, "btnSendReport").Enabled)
                        form.Close();
                    return;
                }
                FormDriver.Control<TextBox>(form, "txtContactEmail").Text = "contato@lojashell.example";
                FormDriver.Control<TextBox>(form, "txtMessage").Text = "O cupom não imprime";
                FormDriver.Control<Button>(form, "btnSendReport").PerformClick();
                sent = true;
            });

            Assert.Equal(before + 1, CountReports());
            // Takes the last folder by name as the report just sent.
            string report = Directory.GetDirectories(ErrorReportFolder).OrderBy(d => d).Last();
            string request = File.ReadAllText(Path.Combine(report, "request.json"));
            Assert.Contains("O cupom não imprime", request);
            Assert.Contains("contato@lojashell.example", request);
            byte[] zip = File.ReadAllBytes(Path.Combine(report, "log.zip"));
            // A zip archive begins with a local header whose signature starts with "PK".
            Assert.Equal("PK", Encoding.ASCII.GetString(zip, 0, 2));
            // Zip headers hold file names as plain bytes, so decoding the whole archive as ASCII
            // finds today's log name.
            Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd") + ".txt", Encoding.ASCII.GetString(zip));
            // The end record is 22 bytes long when the archive has no comment, so its signature
            // starts 22 bytes before the end.
            Assert.Equal("PK\u0005\u0006", Encoding.ASCII.GetString(zip, zip.Length - 22, 4));    // the archive ends with its end record
        }

        [Fact]
        public void ErrorReport_WithoutEmail_IsRefusedByTheForm()
        {
            SetInstallation();
            int before = CountReports();
            string alert = null;
            bool clicked = false;

            FormDriver.Run(() => SendErrorReportForm.ShowDialog(null, false, null, "teste"), form =>
            {
                // The alert is Mono's MessageBoxForm; its text is read from the private
                // msgbox_text field. FormDriver also clicks its OK, which closes it.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                    alert = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                else if (!clicked)
                {
                    // With a message filled in and no email, the missing email is the only reason
                    // left for the form to refuse.
                    FormDriver.Control<TextBox>(form, "txtContactEmail").Text = "";
                    FormDriver.Control<TextBox>(form, "txtMessage").Text = "Descrição";
                    // Clicked from the message loop: the alert's own loop must not run inside this callback
                    form.BeginInvoke(new Action(FormDriver.Control<Button>(form, "btnSendReport").PerformClick));
                    clicked = true;
                }
                else if (alert != null)
                    form.Close();
            });

            Assert.Equal("Por favor, informe um e-mail para contato", alert);
            // The refused send must leave no new report folder behind.
            Assert.Equal(before, CountReports());
        }

        [Fact]
        public void TrayCheckUpdates_NewerVersion_DownloadsTheUpdateAndShowsNeedUpdateForm()
        {
            bool needUpdateShown = false;
            try
            {
                // Published above the program's version, so the check sees an update.
                PublishVersion("9.9.9.9");
                // These are the files the update downloads; the updater's content is checked
                // afterwards in the program's update folder.
                foreach (string file in new[] { config.SETUP_FILE_NAME, config.SOFTWARE_UPDATE_FILE_NAME, config.SOFTWARE_UPDATE_FILE_NAME + ".config" })
                    File.WriteAllText(Path.Combine(UpdateServerFolder, file), "conteúdo de " + file);

                FormDriver.Run(() => OnMainForm("ctxMenuMain_CheckUpdates_Click"), form =>
                {
                    if (form is NeedUpdateForm)
                    {
                        needUpdateShown = true;
                        // "Sair": closes without running the downloaded updater
                        form.DialogResult = DialogResult.Abort;
                    }
                });
            }
            finally
            {
                // Deleting the version file keeps later tests from seeing an update on the server.
                File.Delete(Path.Combine(UpdateServerFolder, config.VERSION_FILE_NAME));
            }

            Assert.True(needUpdateShown);
            Assert.Equal("conteúdo de " + config.SOFTWARE_UPDATE_FILE_NAME, File.ReadAllText(Path.Combine(ProgramUpdateFolder, config.SOFTWARE_UPDATE_FILE_NAME)));
            Assert.Equal("9.9.9.9", File.ReadAllText(Path.Combine(ProgramUpdateFolder, config.VERSION_FILE_NAME)));
        }

        [Fact]
        public void UpdateTimer_SameVersion_ShowsNothing()
        {
            var shown = new System.Collections.Generic.List<string>();
            bool served, finished = false;
            try
            {
                PublishVersion(UtilsDesktop.GetFullAppVersion());
                // served needs both results: no update reported, and the server's version read
                // back equal to the program's, which shows the check reached the file.
                served = UtilsDesktop.CheckHasUpdate(out string serverVersion) == false && serverVersion == UtilsDesktop.GetFullAppVersion();

                finished = FormDriver.Run(() =>
                {
                    // The worker reports its end through the UI thread's context, as under Application.Run
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    // The form is created but not shown; its tick handler and menu item are
                    // reached by reflection.
                    var mainForm = new MainForm(new string[0]);
                    try
                    {
                        Invoke(mainForm, "timerCheckUpdate_Tick");
                        var menuItem = (ToolStripMenuItem)typeof(MainForm).GetField("ctxMenuMain_CheckUpdates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm);
                        // The worker's end re-enables the menu item
                        var watch = Stopwatch.StartNew();
                        // Pumps messages for up to 60 s, so that the worker's end, posted to this
                        // thread, can run and enable the item.
                        while (!menuItem.Enabled && watch.Elapsed < TimeSpan.FromSeconds(60))
                        {
                            Application.DoEvents();
                            Thread.Sleep(50);
                        }
                        return menuItem.Enabled;
                    }
                    finally
                    {
                        mainForm.Dispose();
                    }
                }, form => shown.Add(form.GetType().Name));
            }
            finally
            {
                File.Delete(Path.Combine(UpdateServerFolder, config.VERSION_FILE_NAME));
            }

            Assert.True(served);
            Assert.True(finished);
            Assert.Empty(shown);
        }

        [Fact]
        public void TrayOpenErp_WithoutInstallation_AsksForItThenOpensTheInstallationsSite()
        {
            // The recording script is named after the host that the site is expected to open.
            string opened = RecordBrowser("lojashell." + config.ERP_DOMAIN);
            // An empty domain makes the handler ask for one with InstallationForm.
            UtilsConfiguration.InstallationDomain = "";
            bool asked = false;

            FormDriver.Run(() => OnMainForm("ctxMenuMain_OpenSite_Click"), form =>
            {
                if (form is InstallationForm && !asked)
                {
                    asked = true;
                    // Mixed case and a trailing space; the saved domain is expected lower case and
                    // trimmed, "lojashell".
                    FormDriver.Control<TextBox>(form, "txtDomain").Text = "LojaShell ";
                    FormDriver.Control<Button>(form, "btnConfirm").PerformClick();
                }
            });

            Assert.True(asked);
            Assert.Equal("lojashell", UtilsConfiguration.InstallationDomain);
            var watch = Stopwatch.StartNew();
            // The script runs in a process of its own, so the record file is polled for up to 10
            // s.
            while (!File.Exists(opened) && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(100);
            Assert.Contains("https://lojashell." + config.ERP_DOMAIN, File.ReadAllText(opened));
        }

        [Fact]
        public void ShowCriticalError_OpensErrorForm()
        {
            string message = null;
            FormDriver.Run(() =>
            {
                // Returns 0 so that the call fits Run's Func<T>; the callback reads and closes the
                // ErrorForm.
                UtilsDesktop.ShowCriticalError(null, "Falha crítica de teste", new InvalidOperationException("detalhe"));
                return 0;
            }, form =>
            {
                if (form is ErrorForm)
                {
                    message = FormDriver.Control<Label>(form, "lblMessage").Text;
                    form.Close();
                }
            });

            Assert.Equal("Falha crítica de teste", message);
        }

        [Fact]
        public void TrayExit_EndsTheProgramAndStopsItsServices()
        {
            // A tray host must be in the display before the program puts its icon there
            using (Process tray = Process.Start(new ProcessStartInfo("trayer", "--edge top --align right --widthtype request --height 24") { UseShellExecute = false }))
            {
                try
                {
                    // Restarting puts the program in the display after the tray host, so its icon
                    // is drawn in the panel.
                    program.Restart(null);
                    // Reads the fixture's private process by reflection, to wait for its exit.
                    var running = (Process)typeof(ProgramFixture).GetField("program", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program);

                    // Right click on the icon, then the menu's last item ("Sair") and OK on "Encerrar o ...?"
                    string panel = WaitForWindow("panel", "--classname");
                    string[] geometry = Xdotool($"getwindowgeometry --shell {panel}").Split('\n');
                    // Parses the KEY=value lines that --shell prints: "X=1000" gives 1000.
                    int Value(string name) => int.Parse(geometry.First(l => l.StartsWith(name + "=")).Substring(name.Length + 1));
                    // Right-clicks 12 px in from the panel's right edge, at half its height; with
                    // X=1000, WIDTH=48, Y=0 and HEIGHT=24 the mouse goes to 1036, 12.
                    Xdotool($"mousemove {Value("X") + Value("WIDTH") - 12} {Value("Y") + Value("HEIGHT") / 2} click 3");
                    // The pauses give the menu, and then the confirmation, time to appear before
                    // the keys are sent.
                    Thread.Sleep(1000);
                    Xdotool("key Up");
                    Thread.Sleep(300);
                    Xdotool("key Return");
                    Thread.Sleep(1000);
                    Xdotool("key Return");

                    Assert.True(running.WaitForExit(30000));
                    // With nothing listening there is no response, so Send's catch filter lets the
                    // WebException through.
                    Assert.Throws<System.Net.WebException>(() => program.Get("Test"));
                }
                finally
                {
                    tray.Kill();
                    // Restarts the program even after a failure, so later tests in the collection
                    // find it running.
                    program.Restart(null);
                }
            }
        }

        /// <summary>Calls a tray menu handler of a (hidden) MainForm, as a click on the tray menu does.</summary>
        private static int OnMainForm(string handler)
        {
            // Disposed once the handler returns; a modal dialog that the handler opens has closed
            // by then.
            using (var mainForm = new MainForm(new string[0]))
                Invoke(mainForm, handler);
            return 0;
        }

        private static void Invoke(MainForm mainForm, string handler)
        {
            // Handlers are private instance methods taking sender and EventArgs; the form itself
            // is passed as the sender.
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mainForm, new object[] { mainForm, EventArgs.Empty });
        }

        private static void SetInstallation()
        {
            UtilsConfiguration.InstallID = 31;
            UtilsConfiguration.Authorization = "token-shell";
            UtilsConfiguration.InstallationDomain = "lojashell";
            UtilsConfiguration.FullInstallationDomain = "lojashell." + new AppGlobalConfiguration().ERP_DOMAIN;
        }

        private static int CountReports()
        {
            // A missing folder means no report has been received, so the count is 0.
            return Directory.Exists(ErrorReportFolder) ? Directory.GetDirectories(ErrorReportFolder).Length : 0;
        }

        private void PublishVersion(string version)
        {
            Directory.CreateDirectory(UpdateServerFolder);
            // The update server answers with this file's text as the current version.
            File.WriteAllText(Path.Combine(UpdateServerFolder, config.VERSION_FILE_NAME), version);
        }

        /// <summary>
        /// Mono hands Process.Start(url) to no URL handler; it runs the URL as a path searched in PATH, so a
        /// "https:/host" executable in a PATH folder stands in for the browser and records that it was asked.
        /// </summary>
        private static string RecordBrowser(string host)
        {
            string folder = Path.Combine(Path.GetTempPath(), "shell-browser");
            string record = Path.Combine(folder, "opened.txt");
            Directory.CreateDirectory(Path.Combine(folder, "https:"));
            // Removes any earlier record, so that only this test's open can satisfy the check.
            File.Delete(record);
            string browser = Path.Combine(folder, "https:", host);
            // The script appends its own $0, the name it was started by, to the record.
            File.WriteAllText(browser, $"#!/bin/sh\necho \"$0\" >> '{record}'\n");
            // The file must be executable to be found and run through PATH.
            Process.Start("chmod", $"+x '{browser}'").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepends the folder once, so repeated calls do not grow PATH; processes started from
            // here inherit it.
            if (!path.StartsWith(folder + ":"))
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            return record;
        }

        private static string WaitForWindow(string pattern, string by = "--name")
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                // --onlyvisible skips hidden windows; the first non-blank output line is the first
                // id found.
                string id = Xdotool($"search --onlyvisible {by} \"{pattern}\"").Split('\n').FirstOrDefault(l => l.Trim().Length > 0);
                if (id != null)
                    return id.Trim();
                Thread.Sleep(300);
            }
            throw new TimeoutException("Window not shown: " + pattern);
        }

        private static string Xdotool(string arguments)
        {
            var startInfo = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                // Reads the output before waiting, so a full pipe cannot block xdotool.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
