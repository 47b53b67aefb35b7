using CyraRel.Models;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using CyraRel.Utils;

namespace CyraRel
{
    /// <summary>
    /// Verificação manual de atualização (menu "Verificar atualizações"): em segundo plano consulta
    /// a versão do servidor e, se for diferente, baixa a atualização. Fecha sozinha ao terminar; o
    /// chamador mostra NeedUpdateForm quando needUpdate volta true.
    /// </summary>
    public partial class CheckUpdateForm : Form
    {
        private AppGlobalConfiguration appGlobalConfiguration = UtilsDesktop.GetAppGlobalConfiguration();
        private BackgroundWorker worker = new BackgroundWorker();
        private bool finished = false;

        public bool NeedUpdate { get; set; }
        public string UpdateVersion { get; set; }

        public static DialogResult ShowDialog(IWin32Window owner, out bool needUpdate, out string updateVersion)
        {
            CheckUpdateForm form = new CheckUpdateForm();
            DialogResult result = form.ShowDialog(owner);

            needUpdate = form.NeedUpdate;
            updateVersion = form.UpdateVersion;
            return result;
        }

        public CheckUpdateForm()
        {
            InitializeComponent();

            this.Text = appGlobalConfiguration.APPLICATION_TITLE;
            this.Icon = appGlobalConfiguration.APP_ICO;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.lblStatus.Text = "Verificando atualizações do " + appGlobalConfiguration.APPLICATION_TITLE + "...";
        }

        private void CheckUpdateForm_Load(object sender, EventArgs e)
        {
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string versionToUpdate;
            if (UtilsDesktop.CheckHasUpdate(out versionToUpdate))
            {
                Log.WriteInformation(string.Format("Tem atualização do {0} -- versão {1}", appGlobalConfiguration.APPLICATION_TITLE, versionToUpdate), MethodBase.GetCurrentMethod());
                UtilsDesktop.DownloadUpdate(versionToUpdate);
                e.Result = versionToUpdate;
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            finished = true;

            if (e.Error != null)
            {
                UtilsDesktop.ShowMessageBoxError(this, string.Format("Erro ao verificar atualizações -- {0}", e.Error.Message), e.Error, MethodBase.GetCurrentMethod());
                this.DialogResult = DialogResult.Abort;
                this.Close();
                return;
            }

            UpdateVersion = e.Result as string;
            NeedUpdate = UpdateVersion != null;

            if (!NeedUpdate)
                UtilsDesktop.ShowMessageBoxInformation(this, "O " + appGlobalConfiguration.APPLICATION_TITLE + " já está atualizado.");

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void CheckUpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Só fecha depois que a verificação terminar, para não deixar o download pela metade
            if (!finished)
                e.Cancel = true;
        }
    }
}
