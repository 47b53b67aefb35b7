/*
 * Fixed-size, top-most dialog that asks to install a framework update. Its designer buttons close
 * it with OK ("Instalar", also the Enter key) or Cancel, and have no handlers, so the caller acts
 * on the returned result.
 */
using CyraRel.Models;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class NeedUpdateDotNetForm : Form
    {
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public NeedUpdateDotNetForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;

            this.lblTitle.Text = "Atualização do Microsoft .NET Framework";
            // The message repeats the configured application title twice.
            this.lblMessage.Text = "Para continuar utilizando o " + appGlobalConfiguration.APPLICATION_TITLE + " é necessário instalar o Microsoft .NET Framework 4.7, que já foi baixado para o seu computador.\r\n\r\nClique em \"Instalar\" para iniciar a instalação. O " + appGlobalConfiguration.APPLICATION_TITLE + " será fechado.";
        }
    }
}
