/*
 * Top-most dialog that announces a new version already downloaded. Its designer buttons close it
 * with OK for "Atualizar agora" (also the Enter key) or Abort for "Sair", and the caller acts on
 * that result.
 */
using CyraRel.Models;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class NeedUpdateForm : Form
    {
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public NeedUpdateForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            // Replaces the designer's placeholder image with the application's large logo from the
            // shared configuration.
            this.pictureLogo.Image = appGlobalConfiguration.APP_LOGO_BIG;

            this.lblTitle.Text = "Nova versão disponível";
            this.lblMessage.Text = "Existe uma nova versão do " + appGlobalConfiguration.APPLICATION_TITLE + " disponível e ela já foi baixada para o seu computador.\r\n\r\nClique em \"Atualizar agora\" para instalar a nova versão, ou em \"Sair\" para encerrar o " + appGlobalConfiguration.APPLICATION_TITLE + ".";
        }
    }
}
