/*
 * Top-most notice that the Windows version is unsupported. Its single close button returns OK and
 * is also the accept button, so the result carries no choice and only tells the caller the notice
 * was dismissed.
 */
using CyraRel.Models;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class NeedUpdateWindowsIncompatibleForm : Form
    {
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public NeedUpdateWindowsIncompatibleForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;

            this.lblTitle.Text = "Versão do Windows incompatível";
            // Starts with the configured incompatibility error text, then a blank line and the
            // minimum Windows requirement.
            this.lblMessage.Text = appGlobalConfiguration.ERROR_INCOMPATIBLE_WINDOWS_VERSION + "\r\n\r\nO " + appGlobalConfiguration.APPLICATION_TITLE + " precisa do Windows 7 com Service Pack 1 ou de uma versão mais recente do Windows. Atualize o Windows deste computador para continuar utilizando o " + appGlobalConfiguration.APPLICATION_TITLE + ".";
        }
    }
}
