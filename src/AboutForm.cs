using CyraRel.Models;
using System;
using System.Windows.Forms;

namespace CyraRel
{
    /// <summary>
    /// Caixa "Sobre": logo, nome, versão e autor do aplicativo.
    /// </summary>
    public partial class AboutForm : Form
    {
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public AboutForm()
        {
            InitializeComponent();

            this.Text = "Sobre o " + appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.pictureAppLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;

            this.lblTitle.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.lblVersion.Text = "Versão " + UtilsDesktop.GetAppVersion(true);
            this.lblCreatedBy.Text = appGlobalConfiguration.CREATED_BY;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
