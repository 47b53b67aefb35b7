/*
 * Lets the user pick a signing certificate from the Windows store or from a PKCS#11 token and
 * hands it back through the static ShowDialog. On load, UpdateCertificates fills the list with
 * ListItem<ICertificate> entries and the first entry is selected; each selection change enables or
 * disables OK. Confirm is reached from OK, a double click or Enter. It stores the chosen
 * certificate in Certificate, first reloading a token certificate with the user's PIN, and then
 * closes with OK. Cancel and Escape close with Cancel, and the Windows button closes with Retry;
 * all of these leave Certificate null.
 */
using Net.Pkcs11Interop.Common;
using RalsaZo.Interfaces.Security.Certificates;
using RalsaZo.Interoperability.Security.Certificates;
using CyraRel.Models;
using CyraRel.Models.Security.Certificates;
using CyraRel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CyraRel
{
    public partial class SelectCertificateForm : Form
    {
        #region Atributos

        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();

        #endregion

        #region Propriedades

        /// <summary>
        /// Assigned only by a successful Confirm, so it stays null after Cancel, Retry or closing
        /// the window.
        /// </summary>
        public ICertificate Certificate;

        #endregion

        #region Construtores

        public SelectCertificateForm()
        {
            InitializeComponent();
            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Lists the A3 certificates of the store and of the tokens. OK returns the choice (a token
        /// certificate after its PIN), Retry asks the caller for the Windows picker instead, Cancel
        /// returns no certificate.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window owner, out ICertificate certificate)
        {
            // Each call uses a new form, so no list or selection carries over. Certificate is read
            // only after the modal loop returns.
            var selectCertificateForm = new SelectCertificateForm();

            var dialogResult = selectCertificateForm.ShowDialog(owner);

            certificate = selectCertificateForm.Certificate;

            return dialogResult;
        }

        #endregion

        #region Eventos

        private void SelectCertificateForm_Load(object sender, EventArgs e)
        {
            // OK starts disabled. Selecting index 0 below raises SelectedIndexChanged, and that
            // handler enables OK only for a certificate entry. After a failed load the list still
            // holds the "Carregando..." string, which gets selected but leaves OK off.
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
        /// Retry tells the caller of ShowDialog to open the Windows picker instead; Certificate
        /// stays null.
        /// </summary>
        private void UseWindowsInterface()
        {
            this.DialogResult = DialogResult.Retry;
            this.Close();
        }

        private void Confirm()
        {
            // Enter and double click call this even while OK is disabled. This check catches both
            // an empty selection and the placeholder string, which is not a ListItem.
            if (lstCertificates.SelectedItems.Count == 0 || !(lstCertificates.SelectedItem is ListItem<ICertificate>))
            {
                UtilsDesktop.ShowMessageBoxError(this, "Nenhum certificado selecionado");
                lstCertificates.Focus();
                return;
            }

            var certificate = ((ListItem<ICertificate>)lstCertificates.SelectedItem).Value;

            // A store certificate is returned as listed. A token certificate is replaced by the
            // one GetPKCS11CertificateFromURI returns for the private key URI after SetPinValue
            // has added the PIN to it.
            if (certificate is IPKCS11Certificate)
            {
                var tokenCertificate = (IPKCS11Certificate)certificate;

                // Pedir o PIN do token, até ser aceito ou cancelado
                while (true)
                {
                    // If the PIN prompt is cancelled, the method returns without closing, so the
                    // user stays on the list.
                    if (NFeCertificatePasswordForm.ShowDialog(this, UtilsCertificate.GetCN(certificate.X509Certificate.SubjectName), out string pin) != DialogResult.OK)
                        return;

                    // A wrong PIN or one of invalid length shows an error and loops back to the
                    // prompt. Any other failure shows its message and returns, leaving the form
                    // open and Certificate unset.
                    try
                    {
                        certificate = PKCS11Certificates.GetPKCS11CertificateFromURI(tokenCertificate.LibraryPath, tokenCertificate.CertificateURI, PKCS11Certificates.SetPinValue(tokenCertificate.PrivateKeyURI, pin));
                        break;
                    }
                    catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_PIN_INCORRECT || ex.RV == CKR.CKR_PIN_LEN_RANGE)
                    {
                        UtilsDesktop.ShowMessageBoxError(this, "PIN do token inválido", ex, MethodBase.GetCurrentMethod());
                    }
                    catch (Exception ex)
                    {
                        UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao acessar o certificado no token: {0}", ex.Message), ex, MethodBase.GetCurrentMethod());
                        return;
                    }
                }
            }

            this.Certificate = certificate;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void CertificateSelected()
        {
            // The placeholder text is a plain string, so it never enables OK.
            btnOK.Enabled = lstCertificates.SelectedItem is ListItem<ICertificate>;
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Store certificates come first, then the token ones; a store certificate that is also on
        /// a listed token is shown once, as the token entry, whose key signs on the token.
        /// </summary>
        public void UpdateCertificates()
        {
            // The list is cleared a second time only after both the store and the tokens have been
            // read. If either read throws, the placeholder stays and the list stays disabled. If a
            // later step throws, the list is left partly filled and still disabled, because the
            // line that re-enables it is never reached.
            lstCertificates.Items.Clear();
            lstCertificates.Items.Add("Carregando...");
            lstCertificates.Enabled = false;

            try
            {
                List<WindowsCertificate> windowsCertificates = UtilsCertificate.GetWindowsCertificates();
                List<IPKCS11Certificate> tokenCertificates = PKCS11Certificates.GetPKCS11Certificates();

                lstCertificates.Items.Clear();

                foreach (var windowsCertificate in windowsCertificates)
                {
                    // Certificates are matched by their thumbprint strings, scanning the whole
                    // token list once for each store certificate.
                    if (tokenCertificates.Any(c => c.X509Certificate.Thumbprint == windowsCertificate.X509Certificate.Thumbprint))
                        continue;

                    lstCertificates.Items.Add(new ListItem<ICertificate>(GetCertificateText(windowsCertificate), windowsCertificate));
                }

                foreach (var tokenCertificate in tokenCertificates)
                    lstCertificates.Items.Add(new ListItem<ICertificate>(GetCertificateText(tokenCertificate) + " (Token)", tokenCertificate));

                Log.WriteInformation(string.Format("Certificados A3 listados: {0}", lstCertificates.Items.Count), MethodBase.GetCurrentMethod(),
                    string.Join("\r\n", lstCertificates.Items.Cast<object>().Select(item => item.ToString())));

                lstCertificates.Enabled = true;
            }
            catch (Exception ex)
            {
                UtilsDesktop.ShowMessageBoxError(this, $"Erro ao listar os certificados instalados no seu computador:\r\n{ex.Message}", ex, MethodBase.GetCurrentMethod());
            }
        }

        private static string GetCertificateText(ICertificate certificate)
        {
            // The date uses NotAfter in local time. The slashes in "dd/MM/yyyy" are replaced by
            // the current culture's date separator.
            return string.Format("{0} -- Válido até {1}", UtilsCertificate.GetCN(certificate.X509Certificate.SubjectName), certificate.X509Certificate.NotAfter.ToString("dd/MM/yyyy"));
        }

        #endregion

        #region Eventos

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

        private void btnWindows_Click(object sender, EventArgs e)
        {
            UseWindowsInterface();
        }

        private void lstCertificates_SelectedIndexChanged(object sender, EventArgs e)
        {
            CertificateSelected();
        }

        private void lstCertificates_DoubleClick(object sender, EventArgs e)
        {
            Confirm();
        }

        private void lstCertificates_KeyUp(object sender, KeyEventArgs e)
        {
            // This handles key release, so Enter and Escape act when the key comes up.
            if (e.KeyCode == Keys.Return)
                Confirm();
            else if (e.KeyCode == Keys.Escape)
                Cancel();
        }

        #endregion
    }
}
