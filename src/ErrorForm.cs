/*
 * Shows a modal error dialog. The static ShowDialog builds the form, stores the message and
 * details in properties, then shows it. The Load handler copies them into the controls, so they
 * must be set before the form loads. The report button passes the details on to
 * SendErrorReportForm.
 */
using CyraRel.Models;
using System;
using System.Windows.Forms;

namespace CyraRel
{
    /// <summary>
    /// Tela de erro crítico (UtilsDesktop.ShowCriticalError). Mostra a mensagem e os detalhes e
    /// oferece o envio do relatório de erros com os detalhes como mensagem do sistema.
    /// </summary>
    public partial class ErrorForm : Form
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the configuration is already
        /// loaded when the constructor reads the title and icon.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        public string Message { get; set; }
        public string Details { get; set; }

        public static DialogResult ShowDialog(IWin32Window owner, string message, string details)
        {
            ErrorForm form = new ErrorForm();
            form.Message = message;
            form.Details = details;

            return form.ShowDialog(owner);
        }

        public ErrorForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
        }

        private void ErrorForm_Load(object sender, EventArgs e)
        {
            // Read at load rather than in the constructor, because ShowDialog assigns these
            // properties after construction.
            lblMessage.Text = Message;
            txtDetails.Text = Details;
            // Focus starts on Close, so pressing Enter closes the dialog instead of opening the
            // report form.
            this.ActiveControl = btnClose;
        }

        private void btnSendReport_Click(object sender, EventArgs e)
        {
            // Only Details is sent to the report form; Message is not.
            SendErrorReportForm.ShowDialog(this, true, null, Details);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
