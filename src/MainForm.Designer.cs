namespace CyraRel
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.NotifyIcon notifyIconMain;
        private System.Windows.Forms.ContextMenuStrip ctxMenuMain;
        private System.Windows.Forms.ToolStripMenuItem ctxMenuMain_Exit;
        private System.Windows.Forms.ToolStripMenuItem ctxMenuMain_About;
        private System.Windows.Forms.ToolStripMenuItem ctxMenuMain_SendErrorReport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem ctxMenuMain_Config;
        private System.Windows.Forms.ToolStripMenuItem ctxMenuMain_OpenSite;
        private System.Windows.Forms.Timer timerCheckUpdate;
        private System.Windows.Forms.ToolStripMenuItem ctxMenuMain_CheckUpdates;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                // Mono's NotifyIcon(IContainer) does not join the container; disposed here, the tray icon goes away
                // while the display is still open (left to its finalizer, it hangs the process at exit)
                notifyIconMain.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIconMain = new System.Windows.Forms.NotifyIcon(this.components);
            this.ctxMenuMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ctxMenuMain_OpenSite = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenuMain_SendErrorReport = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenuMain_Config = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenuMain_CheckUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenuMain_About = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ctxMenuMain_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.timerCheckUpdate = new System.Windows.Forms.Timer(this.components);
            this.ctxMenuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIconMain
            // 
            this.notifyIconMain.ContextMenuStrip = this.ctxMenuMain;
            this.notifyIconMain.Text = "{APPLICATION_NAME}";
            this.notifyIconMain.Visible = true;
            this.notifyIconMain.BalloonTipClicked += new System.EventHandler(this.notifyIconMain_BalloonTipClicked);
            this.notifyIconMain.BalloonTipClosed += new System.EventHandler(this.notifyIconMain_BalloonTipClosed);
            this.notifyIconMain.DoubleClick += new System.EventHandler(this.notifyIconMain_DoubleClick);
            // 
            // ctxMenuMain
            // 
            this.ctxMenuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctxMenuMain_OpenSite,
            this.ctxMenuMain_SendErrorReport,
            this.ctxMenuMain_Config,
            this.ctxMenuMain_CheckUpdates,
            this.ctxMenuMain_About,
            this.toolStripSeparator1,
            this.ctxMenuMain_Exit});
            this.ctxMenuMain.Name = "ctxMenuMain";
            this.ctxMenuMain.Size = new System.Drawing.Size(186, 164);
            // 
            // ctxMenuMain_OpenSite
            // 
            this.ctxMenuMain_OpenSite.Image = global::CyraRel.Properties.Resources.placeholder_16x16;
            this.ctxMenuMain_OpenSite.Name = "ctxMenuMain_OpenSite";
            this.ctxMenuMain_OpenSite.Size = new System.Drawing.Size(185, 22);
            this.ctxMenuMain_OpenSite.Text = "Abrir o ERP...";
            this.ctxMenuMain_OpenSite.Click += new System.EventHandler(this.ctxMenuMain_OpenSite_Click);
            // 
            // ctxMenuMain_SendErrorReport
            // 
            this.ctxMenuMain_SendErrorReport.Image = global::CyraRel.Properties.Resources.report_error_16x16;
            this.ctxMenuMain_SendErrorReport.Name = "ctxMenuMain_SendErrorReport";
            this.ctxMenuMain_SendErrorReport.Size = new System.Drawing.Size(185, 22);
            this.ctxMenuMain_SendErrorReport.Text = "Relatar um problema";
            this.ctxMenuMain_SendErrorReport.Click += new System.EventHandler(this.ctxMenuMain_SendErrorReport_Click);
            // 
            // ctxMenuMain_Config
            // 
            this.ctxMenuMain_Config.Image = global::CyraRel.Properties.Resources.settings_16x16;
            this.ctxMenuMain_Config.Name = "ctxMenuMain_Config";
            this.ctxMenuMain_Config.Size = new System.Drawing.Size(185, 22);
            this.ctxMenuMain_Config.Text = "Configurações";
            this.ctxMenuMain_Config.Click += new System.EventHandler(this.ctxMenuMain_Config_Click);
            // 
            // ctxMenuMain_CheckUpdates
            // 
            this.ctxMenuMain_CheckUpdates.Image = global::CyraRel.Properties.Resources.update_16x16;
            this.ctxMenuMain_CheckUpdates.Name = "ctxMenuMain_CheckUpdates";
            this.ctxMenuMain_CheckUpdates.Size = new System.Drawing.Size(185, 22);
            this.ctxMenuMain_CheckUpdates.Text = "Verificar atualizações";
            this.ctxMenuMain_CheckUpdates.Click += new System.EventHandler(this.ctxMenuMain_CheckUpdates_Click);
            // 
            // ctxMenuMain_About
            // 
            this.ctxMenuMain_About.Image = global::CyraRel.Properties.Resources.info_16x16;
            this.ctxMenuMain_About.Name = "ctxMenuMain_About";
            this.ctxMenuMain_About.Size = new System.Drawing.Size(185, 22);
            this.ctxMenuMain_About.Text = "Sobre";
            this.ctxMenuMain_About.Click += new System.EventHandler(this.ctxMenuMain_About_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(182, 6);
            // 
            // ctxMenuMain_Exit
            // 
            this.ctxMenuMain_Exit.Image = global::CyraRel.Properties.Resources.close_16x16;
            this.ctxMenuMain_Exit.Name = "ctxMenuMain_Exit";
            this.ctxMenuMain_Exit.Size = new System.Drawing.Size(185, 22);
            this.ctxMenuMain_Exit.Text = "Sair";
            this.ctxMenuMain_Exit.Click += new System.EventHandler(this.ctxMenuMain_Exit_Click);
            // 
            // timerCheckUpdate
            // 
            this.timerCheckUpdate.Tick += new System.EventHandler(this.timerCheckUpdate_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "MainForm";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ctxMenuMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
