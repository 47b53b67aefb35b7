/*
 * Shows a modal list of the current user's personal certificates, lets the user pick one, and
 * hands it back with a password. The load handler, the refresh button and the checkbox all rebuild
 * the list through UpdateCertificates, and selection changes turn the confirm button on or off.
 * Double-click, Enter and the confirm button all go through Confirm, which checks the certificate
 * and then loops on the password dialog. The static ShowDialog reads the two public fields after
 * the dialog closes, and they are filled only when Confirm gets to its end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using CyraRel.Models;

namespace CyraRel
{
    public partial class NFeCertificateSelectForm : Form
    {
        #region Atributos

        /// <summary>
        /// Initialized before the constructor body runs, which uses it for the window title and
        /// icon, replacing the designer's caption.
        /// </summary>
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        #endregion

        #region Propriedades

        /// <summary>
        /// Both stay null unless Confirm completes, so cancelling or closing the window leaves them
        /// null and the static ShowDialog passes them out that way.
        /// </summary>
        public CertificateInfo CertificateInfo;
        public string Password;

        #endregion

        #region Construtores

        public NFeCertificateSelectForm()
        {
            InitializeComponent();
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Builds a new dialog and blocks until it closes. It copies the result fields out before
        /// disposing the dialog, so the out values are null whenever the result is not OK.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, out CertificateInfo certificateInfo, out string password)
        {
            var selectCertificateForm = new NFeCertificateSelectForm();

            var dialogResult = selectCertificateForm.ShowDialog(owner);

            certificateInfo = selectCertificateForm.CertificateInfo;
            password = selectCertificateForm.Password;
            // A form shown with ShowDialog is hidden rather than disposed when it closes, which is
            // why the fields above can still be read and why disposal happens here.
            selectCertificateForm.Dispose();

            return dialogResult;
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Confirm starts disabled, and setting SelectedIndex to 0 raises SelectedIndexChanged,
        /// which enables it. An empty list therefore leaves it disabled.
        /// </summary>
        private void SelectCertificateForm_Load(object sender, EventArgs e)
        {
            btnOK.Enabled = false;

            UpdateCertificates();

            if (lstCertificates.Items.Count > 0)
            {
                lstCertificates.SelectedItems.Clear();
                lstCertificates.SelectedIndex = 0;
            }

            lstCertificates.Focus();
        }

        private void Cancel()
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// The checks run in order: a selection exists, the chain validates through Verify, then a
        /// private key is present. Each failure shows a message, refocuses the list and leaves the
        /// dialog open.
        /// </summary>
        private void Confirm()
        {
            if (lstCertificates.SelectedItems.Count == 0)
            {
                UtilsDesktop.ShowMessageBoxError(this, "Nenhum certificado selecionado");
                lstCertificates.Focus();
                return;
            }

            var selectedCertificate = (ListItem<CertificateInfo>)lstCertificates.SelectedItems[0];
            var certificateInfo = selectedCertificate.Value;

            if (!certificateInfo.Certificate.Verify())
            {
                UtilsDesktop.ShowMessageBoxError(this, "Verificação do certificado falhou");
                lstCertificates.Focus();
                return;
            }

            if (!certificateInfo.Certificate.HasPrivateKey)
            {
                UtilsDesktop.ShowMessageBoxError(this, "Não foi possível obter a chave privada do certificado");
                lstCertificates.Focus();
                return;
            }

            // Pedir senha
            while (true)
            {
                // Loops until the private key can be read or the password dialog is not confirmed.
                // A read that throws shows an error and prompts again.
                if (NFeCertificatePasswordForm.ShowDialog(this, certificateInfo.ShortName, out string password) == DialogResult.OK)
                {
                    // Testar senha
                    try
                    {
                        // Esta sendo testado a senha aqui, pois, o teste realmente só é realizado
                        // quando a chave privada é requisitada
                        var privateKey = certificateInfo.Certificate.PrivateKey;
                    }
                    catch (Exception)
                    {
                        UtilsDesktop.ShowMessageBoxError(this, "Senha inválida");
                        continue;
                    }

                    // Retornar certificado selecioado
                    this.CertificateInfo = certificateInfo;
                    // Set before DialogResult so the static ShowDialog finds them once the modal
                    // loop ends.
                    this.Password = password;

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    // Dismissing the password dialog returns to the list without closing this one.
                    return;
                }

                break;
            }
        }

        private void CertificateSelected()
        {
            btnOK.Enabled = lstCertificates.SelectedItems.Count > 0;
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Runs on the UI thread, so the placeholder and the disabled list stay up while the store
        /// is read. With the checkbox checked every certificate is listed under FullName, otherwise
        /// only A1 and A3 ones under FormatedName. When reading fails the message is shown and the
        /// list stays disabled.
        /// </summary>
        public void UpdateCertificates()
        {
            lstCertificates.Items.Clear();
            lstCertificates.Items.Add("Carregando...");
            lstCertificates.Enabled = false;

            try
            {
                var certificateInfoList = ListCertificatesInfo();

                lstCertificates.Items.Clear();
                foreach (var certificateInfo in certificateInfoList)
                {
                    if (chkAllCertificates.Checked)
                    {
                        lstCertificates.Items.Add(new ListItem<CertificateInfo>(certificateInfo.FullName, certificateInfo));
                    }
                    else
                    {
                        if (certificateInfo.Type == CertificateTypeEnum.A1 || certificateInfo.Type == CertificateTypeEnum.A3)
                            lstCertificates.Items.Add(new ListItem<CertificateInfo>(certificateInfo.FormatedName, certificateInfo));
                    }
                }

                lstCertificates.Enabled = true;
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, $"Erro ao listar os certificados instalados no seu computador:\r\n{ex.Message}");
            }
        }

        /// <summary>
        /// Opens the current user's personal store read-only and wraps each certificate in a
        /// CertificateInfo. Exceptions reach UpdateCertificates, which reports them.
        /// </summary>
        public List<CertificateInfo> ListCertificatesInfo()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            var certificates = new List<CertificateInfo>();

            foreach (var certificate in store.Certificates)
            {
                certificates.Add(new CertificateInfo(certificate));
            }

            store.Close();

            return certificates;
        }

        #endregion

        #region Eventos

        #region Button

        private void btnOK_Click(object sender, EventArgs e)
        {
            Confirm();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            UpdateCertificates();
        }

        #endregion

        #region CheckBox

        private void chkAllCertificates_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCertificates();
        }

        #endregion

        #region ListBox

        private void lstCertificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            CertificateSelected();
        }

        private void lstCertificates_DoubleClick(object sender, EventArgs e)
        {
            Confirm();
        }

        /// <summary>
        /// Fires only while the list has focus.
        /// </summary>
        private void lstCertificates_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                Confirm();
            else if (e.KeyCode == Keys.Escape)
                Cancel();
        }
        #endregion

        #endregion
    }
}
