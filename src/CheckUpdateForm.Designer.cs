namespace CyraRel
{
    partial class CheckUpdateForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.pBarMain = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 15);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(41, 13);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "[status]";
            // 
            // pBarMain
            // 
            this.pBarMain.Location = new System.Drawing.Point(15, 40);
            this.pBarMain.MarqueeAnimationSpeed = 30;
            this.pBarMain.Name = "pBarMain";
            this.pBarMain.Size = new System.Drawing.Size(357, 18);
            this.pBarMain.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pBarMain.TabIndex = 1;
            // 
            // CheckUpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(384, 75);
            this.ControlBox = false;
            this.Controls.Add(this.pBarMain);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckUpdateForm";
            this.ShowInTaskbar = false;
            this.Text = "Verificar atualizações";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CheckUpdateForm_FormClosing);
            this.Load += new System.EventHandler(this.CheckUpdateForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar pBarMain;
    }
}
