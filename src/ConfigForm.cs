/*
 * Shows a settings dialog that reports the state of the main service and the local server and
 * edits the stored settings for offline NFC-e, SAT, the scale, tab printers and certificates. On
 * load, each control is filled from UtilsConfiguration. On save, the controls are written back in
 * one pass, and the dialog closes with OK. The two Bind methods are public so the main window can
 * refresh the status labels from any thread. The service buttons open other dialogs and then
 * re-read the status.
 */
using CyraRel.Models;
using CyraRel.Utils;
using Newtonsoft.Json;
using RalsaZo.Library.Peripherals;
using RalsaZo.Library.Peripherals.Models;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace CyraRel
{
    /// <summary>
    /// Tela de configurações (menu "Configurações", operação ShowConfig). Mostra a situação do
    /// serviço principal e do servidor local e grava as configurações do UtilsConfiguration que só
    /// são definidas aqui. "Salvar" grava tudo e fecha com OK; "Fechar" fecha com Cancel.
    /// </summary>
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Chooses only the initial tab and focus at load. LocalServer opens the services tab with
        /// the local-server configure button focused, and Normal focuses Save.
        /// </summary>
        public enum Modes
        {
            Normal = 1
            , LocalServer = 2
        }

        // Textos aceitos por UtilsConfiguration.SatBrandEnum
        private static readonly string[] SAT_BRANDS = new string[] { "Sweda", "Bematech", "Bematech Sat Go", "Elgin SAT I", "Elgin SAT II", "Elgin Smart Sat", "Elgin MFE", "Gertec", "Urano", "Kryptus", "Dimep", "Tanca", "Nitere", "Daruma", "Control iD", "Epson", "CS Devices" };
        /// <summary>
        /// Loading stops at the first printer entry whose key is above this value. Every later
        /// entry is skipped too, even one with a smaller key, because the loop breaks instead of
        /// skipping.
        /// </summary>
        private const int BAR_TAB_PRINTERS = 10;

        /// <summary>
        /// Read once per form instance, and supplies the window title, the icon and the application
        /// name in the restart message.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        public Modes Mode { get; set; }
        /// <summary>
        /// Holds the start-with-Windows value read at load, so Save writes the setting only when
        /// the checkbox differs from it.
        /// </summary>
        private bool startWindows;

        /// <summary>
        /// Mode must be set before ShowDialog, because the Load handler reads it to choose the
        /// opening tab.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, Modes mode)
        {
            ConfigForm form = new ConfigForm();
            form.Mode = mode;
            return form.ShowDialog(owner);
        }

        public ConfigForm()
        {
            InitializeComponent();

            this.Text = "Configurações do " + appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Fills the controls in a fixed order and sets the focus last, after all data is in place.
        /// </summary>
        private void ConfigForm_Load(object sender, EventArgs e)
        {
            Log.WriteInformation("Tela de configurações iniciada", MethodBase.GetCurrentMethod(), string.Format("mode={0}", this.Mode));

            BindMainServiceSituation();
            BindLocalServerServiceSituation();

            // Iniciar com o Windows: fica desabilitado quando a chave Run não pode ser lida
            try
            {
                // If the value cannot be read, the checkbox is disabled, and Save then leaves the
                // setting alone.
                startWindows = UtilsConfiguration.GetStartWindows();
                chkStartWindows.Checked = startWindows;
            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Erro ao ler a configuração de iniciar com o Windows -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
                chkStartWindows.Enabled = false;
            }

            // NFC-e offline
            chkNfceOfflineEnabled.Checked = UtilsConfiguration.NFceOfflineEnabled;
            // Values are clamped first, because NumericUpDown throws when Value is set outside its
            // Minimum to Maximum range.
            SetValue(numNfceOfflineSerie, UtilsConfiguration.NfceOfflineSerie);
            SetValue(numNfceOfflineNumber, UtilsConfiguration.NfceOfflineNumber);
            txtNfceOfflineCertificatePath.Text = UtilsConfiguration.NfceOfflineCertificatePath;
            txtNfceOfflineCertificatePassword.Text = UtilsConfiguration.NfceOfflineCertificatePassword;

            // SAT
            cboSatBrand.Items.Add(string.Empty);
            cboSatBrand.Items.AddRange(SAT_BRANDS);
            cboSatBrand.SelectedItem = UtilsConfiguration.SatBrand ?? string.Empty;
            txtSatSerialNumber.Text = UtilsConfiguration.SatSerialNumber;
            txtSatActivationCode.Text = UtilsConfiguration.SatActivationCode;
            txtSatVersion.Text = UtilsConfiguration.SatVersion;

            // Balança
            foreach (ScaleModelsEnum model in Enum.GetValues(typeof(ScaleModelsEnum)))
                cboScaleModel.Items.Add(model);
            // The enum values are added boxed, so selecting the stored ScaleModel matches by value
            // equality.
            cboScaleModel.SelectedItem = UtilsConfiguration.ScaleModel;
            ScaleConfiguration scaleConfiguration = UtilsConfiguration.ScaleConfiguration;
            // The configuration is shown as indented JSON for hand editing, and a null
            // configuration shows an empty box.
            txtScaleConfiguration.Text = scaleConfiguration != null ? JsonConvert.SerializeObject(scaleConfiguration, Formatting.Indented) : string.Empty;

            // Impressoras das comandas: cada valor é "nome,impressora"
            foreach (KeyValuePair<int, string> printer in UtilsConfiguration.BarTabPrinterName)
            {
                if (printer.Key > BAR_TAB_PRINTERS)
                    break;
                string[] parts = printer.Value.Split(',');
                gridPrinters.Rows.Add(printer.Key.ToString(), parts[0], parts.Length > 1 ? parts[1] : string.Empty);
            }

            // Certificado
            SetValue(numCertificateWaitingTime, UtilsConfiguration.CertificateWaitingTime);
            chkUseWindowsCertificateInterfaceOnly.Checked = UtilsConfiguration.UseWindowsCertificateInterfaceOnly;

            if (this.Mode == Modes.LocalServer)
            {
                tabMain.SelectedTab = tabServices;
                this.ActiveControl = btnLocalServerConfigure;
            }
            else
                this.ActiveControl = btnSave;
        }

        /// <summary>
        /// Bounds the value to the control's range. For example, with Minimum 1 and Maximum 999, a
        /// stored value of 1500 is shown as 999.
        /// </summary>
        private static void SetValue(NumericUpDown control, decimal value)
        {
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }

        #region SITUAÇÃO DOS SERVIÇOS

        /// <summary>
        /// If called from another thread, the call is queued onto the UI thread with BeginInvoke
        /// and this call returns at once.
        /// </summary>
        public void BindMainServiceSituation()
        {
            // Chamado pelo MainForm quando o status muda, possivelmente fora da thread da tela
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(BindMainServiceSituation));
                return;
            }

            MainForm mainForm = UtilsDesktop.GetMainFormInstance();
            // A missing main window is treated the same as a service that has not started.
            MainServiceSituation situation = mainForm != null ? mainForm.GetMainServiceSituation() : null;

            lblMainServicePort.Text = string.Format("Porta: {0}", UtilsConfiguration.ServicePort);
            if (situation == null)
            {
                lblMainServiceStatus.Text = "Situação: não iniciado";
                return;
            }

            // Adds the message only when it is not empty, for example "Situação: em execução --
            // porta aberta".
            lblMainServiceStatus.Text = string.Format("Situação: {0}{1}", GetStatusText(situation.Status), string.IsNullOrEmpty(situation.Message) ? string.Empty : " -- " + situation.Message);
        }

        public void BindLocalServerServiceSituation()
        {
            // Chamado pelo MainForm quando o status muda, possivelmente fora da thread da tela
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(BindLocalServerServiceSituation));
                return;
            }

            MainForm mainForm = UtilsDesktop.GetMainFormInstance();
            LocalServerServiceSituation situation = mainForm != null ? mainForm.GetLocalServerSituation() : null;

            // The local-server flag controls both the address text and whether the remove button
            // can be used, so remove is only offered when a configuration exists.
            bool enabled = UtilsDesktop.LocalServerEnabled;
            lblLocalServerAddress.Text = enabled ? string.Format("Endereço: {0}:{1}", UtilsConfiguration.LocalServerIp, UtilsConfiguration.LocalServerPort) : "Endereço: não configurado";
            btnLocalServerRemove.Enabled = enabled;

            if (situation == null)
            {
                lblLocalServerStatus.Text = "Situação: não iniciado";
                lblLocalServerErpStatus.Text = string.Empty;
                return;
            }

            lblLocalServerStatus.Text = string.Format("Situação: {0}{1}", GetStatusText(situation.Status), string.IsNullOrEmpty(situation.Message) ? string.Empty : " -- " + situation.Message);
            // Any ERP status other than Correct or Invalid is shown as not verified.
            switch (situation.ErpStatus)
            {
                case LocalServerErpStatus.Correct:
                    lblLocalServerErpStatus.Text = "ERP: configuração confere";
                    break;
                case LocalServerErpStatus.Invalid:
                    lblLocalServerErpStatus.Text = "ERP: configuração diferente da cadastrada no ERP";
                    break;
                default:
                    lblLocalServerErpStatus.Text = "ERP: não verificado";
                    break;
            }
        }

        /// <summary>
        /// Maps each known status to its label, and anything else, including values added to the
        /// enum later, falls back to "não iniciado".
        /// </summary>
        private static string GetStatusText(MainServiceStatus status)
        {
            switch (status)
            {
                case MainServiceStatus.Starting: return "iniciando";
                case MainServiceStatus.NotConfigured: return "não configurado";
                case MainServiceStatus.ErrorStartService: return "erro ao iniciar";
                case MainServiceStatus.ErrorCheckService: return "erro na verificação";
                case MainServiceStatus.Running: return "em execução";
                default: return "não iniciado";
            }
        }

        /// <summary>
        /// Same mapping as for the main service, plus the unavailable-IP case that only the local
        /// server has.
        /// </summary>
        private static string GetStatusText(LocalServerStatus status)
        {
            switch (status)
            {
                case LocalServerStatus.Starting: return "iniciando";
                case LocalServerStatus.NotConfigured: return "não configurado";
                case LocalServerStatus.ErrorStartService: return "erro ao iniciar";
                case LocalServerStatus.ErrorCheckService: return "erro na verificação";
                case LocalServerStatus.ErrorIP: return "endereço de IP indisponível";
                case LocalServerStatus.Running: return "em execução";
                default: return "não iniciado";
            }
        }

        #endregion

        private void btnConfigService_Click(object sender, EventArgs e)
        {
            // Igual ao MainForm.OpenServiceConfig: a nova configuração só vale depois de reiniciar
            if (ConfigServiceForm.ShowDialog(this, ConfigServiceForm.ModeEnum.ConfigAgain) == DialogResult.OK)
            {
                // The new service settings are not applied in place, so the whole application
                // exits after this notice.
                UtilsDesktop.ShowMessageBoxAlert(this, "A aplicação precisa ser reiniciada para que as alterações sejam aplicadas.\r\n\r\nO aplicativo será fechado." + "\r\n\r\nPor favor, abra-o novamente utilizando o atalho do " + appGlobalConfiguration.APPLICATION_TITLE + " na sua área de trabalho.");
                Application.Exit();
            }
        }

        private void btnLocalServerConfigure_Click(object sender, EventArgs e)
        {
            ConfigureLocalServerResponse response;
            // The status is refreshed after the dialog closes, whatever its result.
            ConfigLocalServerServiceForm.ShowDialog(this, null, out response);
            BindLocalServerServiceSituation();
        }

        private void btnLocalServerRemove_Click(object sender, EventArgs e)
        {
            if (!UtilsDesktop.ShowQuestionOKCancel(this, "Remover a configuração de servidor local deste computador?"))
                return;

            // Refreshing afterwards updates the address label and disables the remove button.
            UtilsDesktop.GetMainFormInstance().DisableLocalServer(true);
            BindLocalServerServiceSituation();
        }

        private void btnNfceOfflineCertificateSearch_Click(object sender, EventArgs e)
        {
            // Accepts only existing .pfx files, and the path box changes only when the user
            // confirms.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.Filter = "Personal Information Exchange (*.pfx)|*.pfx";
            if (dialog.ShowDialog(this) == DialogResult.OK)
                txtNfceOfflineCertificatePath.Text = dialog.FileName;
        }

        /// <summary>
        /// The scale JSON is parsed before anything is written. If it is invalid, Save stops with
        /// nothing stored and the dialog stays open on the scale tab.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            ScaleConfiguration scaleConfiguration = null;
            if (!string.IsNullOrWhiteSpace(txtScaleConfiguration.Text))
            {
                try
                {
                    scaleConfiguration = JsonConvert.DeserializeObject<ScaleConfiguration>(txtScaleConfiguration.Text);
                }
                catch (Exception ex)
                {
                    UtilsDesktop.ShowMessageBoxError(this, string.Format("Configuração da balança inválida -- {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
                    tabMain.SelectedTab = tabScale;
                    txtScaleConfiguration.Focus();
                    return;
                }
            }

            try
            {
                // A failure here is reported but does not stop the remaining settings from being
                // saved.
                if (chkStartWindows.Enabled && chkStartWindows.Checked != startWindows)
                    UtilsConfiguration.SetStartWindows(chkStartWindows.Checked);
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, "Erro ao marcar esse programa para iniciar junto com o Windows", ex, MethodBase.GetCurrentMethod());
            }

            UtilsConfiguration.NFceOfflineEnabled = chkNfceOfflineEnabled.Checked;
            // Decimal values are cast to integers. The controls' ranges are assumed to fit int and
            // long.
            UtilsConfiguration.NfceOfflineSerie = (int)numNfceOfflineSerie.Value;
            UtilsConfiguration.NfceOfflineNumber = (long)numNfceOfflineNumber.Value;
            UtilsConfiguration.NfceOfflineCertificatePath = txtNfceOfflineCertificatePath.Text.Trim();
            UtilsConfiguration.NfceOfflineCertificatePassword = txtNfceOfflineCertificatePassword.Text;

            // The empty entry stores an empty string, while no selection at all stores null.
            UtilsConfiguration.SatBrand = cboSatBrand.SelectedItem as string;
            UtilsConfiguration.SatSerialNumber = txtSatSerialNumber.Text.Trim();
            UtilsConfiguration.SatActivationCode = txtSatActivationCode.Text.Trim();
            UtilsConfiguration.SatVersion = txtSatVersion.Text.Trim();

            // With no model selected, or blank scale JSON, the stored values are kept. Clearing
            // the JSON box therefore does not erase the saved scale configuration.
            if (cboScaleModel.SelectedItem != null)
                UtilsConfiguration.ScaleModel = (ScaleModelsEnum)cboScaleModel.SelectedItem;
            if (scaleConfiguration != null)
                UtilsConfiguration.ScaleConfiguration = scaleConfiguration;

            // The printer map is rebuilt only from the grid and replaces the stored one. Entries
            // not loaded into the grid are therefore not kept, and each row's first cell must hold
            // a distinct integer key.
            Dictionary<int, string> printers = new Dictionary<int, string>();
            foreach (DataGridViewRow row in gridPrinters.Rows)
            {
                if (row.IsNewRow)
                    continue;
                // Rejoins the name and printer with a comma. For example, row 3 | Cozinha | P1
                // becomes key 3 with "Cozinha,P1", and a null cell formats as empty text, giving
                // "Cozinha,".
                printers.Add(int.Parse(row.Cells[0].Value.ToString()), string.Format("{0},{1}", row.Cells[1].Value, row.Cells[2].Value));
            }
            UtilsConfiguration.BarTabPrinterName = printers;

            UtilsConfiguration.CertificateWaitingTime = (int)numCertificateWaitingTime.Value;
            UtilsConfiguration.UseWindowsCertificateInterfaceOnly = chkUseWindowsCertificateInterfaceOnly.Checked;

            Log.WriteInformation("Configurações gravadas", MethodBase.GetCurrentMethod());

            // Setting DialogResult before Close is how the static ShowDialog returns OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Nothing is written on this path. Settings change only through Save or the service
            // dialogs.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
