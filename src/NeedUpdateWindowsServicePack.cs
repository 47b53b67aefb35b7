/*
 * Shows a centred, topmost window telling the user that Windows 7 Service Pack 1 must be installed
 * to keep using the application. The title and icon come from the global configuration, and the
 * label texts are set in code.
 */
using CyraRel.Models;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class NeedUpdateWindowsServicePack : Form
    {
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public NeedUpdateWindowsServicePack()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;

            // These texts must be set after InitializeComponent, which creates lblTitle and
            // lblMessage; before that call both fields are null.
            this.lblTitle.Text = "Atualização do Windows necessária";
            this.lblMessage.Text = "Para continuar utilizando o " + appGlobalConfiguration.APPLICATION_TITLE + " é necessário instalar o Service Pack 1 do Windows 7.\r\n\r\nClique em \"Atualizar o Windows\" para abrir o Windows Update.";
        }
    }
}
