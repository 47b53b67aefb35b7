using CyraRel.Models;
using System;
using System.Windows.Forms;

namespace CyraRel
{
    /// <summary>
    /// Pede o nome da instalação quando ele ainda não é conhecido (UtilsDesktop.OpenLoginWebsite)
    /// e o grava em UtilsConfiguration.InstallationDomain. Retorna OK somente depois de gravar.
    /// </summary>
    public partial class InstallationForm : Form
    {
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public InstallationForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;

            // Suffix shown after the text box; for an ERP_DOMAIN of "example.com" the label reads
            // ".example.com".
            lblDomain.Text = "." + appGlobalConfiguration.ERP_DOMAIN;
        }

        private void InstallationForm_Load(object sender, EventArgs e)
        {
            txtDomain.Text = UtilsConfiguration.InstallationDomain;
            this.ActiveControl = txtDomain;
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            string msg;
            // Trimmed and lowercased before validation, so " Loja " is checked and stored as
            // "loja".
            string domain = txtDomain.Text.Trim().ToLower();
            if (!UtilsDesktop.CheckInstallDomainIsValid(domain, out msg))
            {
                UtilsDesktop.ShowMessageBoxAlert(this, msg);
                txtDomain.Focus();
                // Invalid input leaves the dialog open, puts the focus back in the text box and
                // saves nothing.
                return;
            }

            UtilsConfiguration.InstallationDomain = domain;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
