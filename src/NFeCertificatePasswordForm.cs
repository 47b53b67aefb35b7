/*
 * Modal prompt for a certificate password. The static ShowDialog builds the form, puts the
 * certificate name in the label, shows it and reads Password back once it closes. Confirm, through
 * the OK button or Return, copies the text box into Password and closes with OK. Cancel, through
 * its button or Escape, closes with Cancel and leaves Password null, as does closing the window
 * any other way.
 */
using CyraRel.Models;
using System;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class NFeCertificatePasswordForm : Form
    {
        #region Atributos

        /// <summary>
        /// Read each time a form is built and supplies the title and icon the constructor sets.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        #endregion

        #region Propriedades

        public string Password;

        #endregion

        #region Construtores

        public NFeCertificatePasswordForm()
        {
            InitializeComponent();
            // Replaces the designer's caption with the application title.
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Asks the password (or PIN) of the named certificate. The out value is null unless the
        /// user confirmed.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, string certificateName, out string password)
        {
            var passwordForm = new NFeCertificatePasswordForm();
            passwordForm.lblCertificate.Text = certificateName;

            var dialogResult = passwordForm.ShowDialog(owner);

            // Read after the modal loop ends, because the closed instance still holds the field.
            password = passwordForm.Password;

            return dialogResult;
        }

        #endregion

        #region Eventos

        private void NFeCertificatePasswordForm_Load(object sender, EventArgs e)
        {
            // Puts the cursor in the password box so that Return and Escape reach its KeyUp
            // handler.
            txtPassword.Focus();
        }

        private void Confirm()
        {
            this.Password = txtPassword.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void Cancel()
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Confirm();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                Confirm();
            else if (e.KeyCode == Keys.Escape)
                Cancel();
        }

        #endregion
    }
}
