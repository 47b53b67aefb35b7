namespace CyraRel
{
    partial class ConfigForm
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
            this.pnlButtons = new System.Windows.Forms.GroupBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabServices = new System.Windows.Forms.TabPage();
            this.tabNfce = new System.Windows.Forms.TabPage();
            this.tabSat = new System.Windows.Forms.TabPage();
            this.tabScale = new System.Windows.Forms.TabPage();
            this.tabPrinters = new System.Windows.Forms.TabPage();
            this.tabCertificate = new System.Windows.Forms.TabPage();
            this.grpMainService = new System.Windows.Forms.GroupBox();
            this.lblMainServiceStatus = new System.Windows.Forms.Label();
            this.lblMainServicePort = new System.Windows.Forms.Label();
            this.btnConfigService = new System.Windows.Forms.Button();
            this.chkStartWindows = new System.Windows.Forms.CheckBox();
            this.grpLocalServer = new System.Windows.Forms.GroupBox();
            this.lblLocalServerStatus = new System.Windows.Forms.Label();
            this.lblLocalServerAddress = new System.Windows.Forms.Label();
            this.lblLocalServerErpStatus = new System.Windows.Forms.Label();
            this.btnLocalServerConfigure = new System.Windows.Forms.Button();
            this.btnLocalServerRemove = new System.Windows.Forms.Button();
            this.chkNfceOfflineEnabled = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.numNfceOfflineSerie = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.numNfceOfflineNumber = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.txtNfceOfflineCertificatePath = new System.Windows.Forms.TextBox();
            this.btnNfceOfflineCertificateSearch = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.txtNfceOfflineCertificatePassword = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cboSatBrand = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtSatSerialNumber = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtSatActivationCode = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtSatVersion = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cboScaleModel = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtScaleConfiguration = new System.Windows.Forms.TextBox();
            this.gridPrinters = new System.Windows.Forms.DataGridView();
            this.colPrinterNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPrinterName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPrinterDevice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label11 = new System.Windows.Forms.Label();
            this.numCertificateWaitingTime = new System.Windows.Forms.NumericUpDown();
            this.chkUseWindowsCertificateInterfaceOnly = new System.Windows.Forms.CheckBox();
            this.pnlButtons.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabServices.SuspendLayout();
            this.tabNfce.SuspendLayout();
            this.tabSat.SuspendLayout();
            this.tabScale.SuspendLayout();
            this.tabPrinters.SuspendLayout();
            this.tabCertificate.SuspendLayout();
            this.grpMainService.SuspendLayout();
            this.grpLocalServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numNfceOfflineSerie)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numNfceOfflineNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPrinters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCertificateWaitingTime)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnSave);
            this.pnlButtons.Controls.Add(this.btnClose);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 367);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(560, 53);
            this.pnlButtons.TabIndex = 1;
            this.pnlButtons.TabStop = false;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Image = global::CyraRel.Properties.Resources.confirm_16x16;
            this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSave.Location = new System.Drawing.Point(345, 15);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(99, 28);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Salvar";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Image = global::CyraRel.Properties.Resources.close_16x16;
            this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnClose.Location = new System.Drawing.Point(449, 15);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(99, 28);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Fechar";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabServices);
            this.tabMain.Controls.Add(this.tabNfce);
            this.tabMain.Controls.Add(this.tabSat);
            this.tabMain.Controls.Add(this.tabScale);
            this.tabMain.Controls.Add(this.tabPrinters);
            this.tabMain.Controls.Add(this.tabCertificate);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Location = new System.Drawing.Point(0, 0);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(560, 367);
            this.tabMain.TabIndex = 0;
            // 
            // tabServices
            // 
            this.tabServices.Controls.Add(this.grpMainService);
            this.tabServices.Controls.Add(this.grpLocalServer);
            this.tabServices.Location = new System.Drawing.Point(4, 22);
            this.tabServices.Name = "tabServices";
            this.tabServices.Padding = new System.Windows.Forms.Padding(3);
            this.tabServices.Size = new System.Drawing.Size(552, 341);
            this.tabServices.TabIndex = 0;
            this.tabServices.Text = "Serviços";
            this.tabServices.UseVisualStyleBackColor = true;
            // 
            // tabNfce
            // 
            this.tabNfce.Controls.Add(this.chkNfceOfflineEnabled);
            this.tabNfce.Controls.Add(this.label1);
            this.tabNfce.Controls.Add(this.numNfceOfflineSerie);
            this.tabNfce.Controls.Add(this.label2);
            this.tabNfce.Controls.Add(this.numNfceOfflineNumber);
            this.tabNfce.Controls.Add(this.label3);
            this.tabNfce.Controls.Add(this.txtNfceOfflineCertificatePath);
            this.tabNfce.Controls.Add(this.btnNfceOfflineCertificateSearch);
            this.tabNfce.Controls.Add(this.label4);
            this.tabNfce.Controls.Add(this.txtNfceOfflineCertificatePassword);
            this.tabNfce.Location = new System.Drawing.Point(4, 22);
            this.tabNfce.Name = "tabNfce";
            this.tabNfce.Padding = new System.Windows.Forms.Padding(3);
            this.tabNfce.Size = new System.Drawing.Size(552, 341);
            this.tabNfce.TabIndex = 1;
            this.tabNfce.Text = "NFC-e offline";
            this.tabNfce.UseVisualStyleBackColor = true;
            // 
            // tabSat
            // 
            this.tabSat.Controls.Add(this.label5);
            this.tabSat.Controls.Add(this.cboSatBrand);
            this.tabSat.Controls.Add(this.label6);
            this.tabSat.Controls.Add(this.txtSatSerialNumber);
            this.tabSat.Controls.Add(this.label7);
            this.tabSat.Controls.Add(this.txtSatActivationCode);
            this.tabSat.Controls.Add(this.label8);
            this.tabSat.Controls.Add(this.txtSatVersion);
            this.tabSat.Location = new System.Drawing.Point(4, 22);
            this.tabSat.Name = "tabSat";
            this.tabSat.Padding = new System.Windows.Forms.Padding(3);
            this.tabSat.Size = new System.Drawing.Size(552, 341);
            this.tabSat.TabIndex = 2;
            this.tabSat.Text = "SAT";
            this.tabSat.UseVisualStyleBackColor = true;
            // 
            // tabScale
            // 
            this.tabScale.Controls.Add(this.label9);
            this.tabScale.Controls.Add(this.cboScaleModel);
            this.tabScale.Controls.Add(this.label10);
            this.tabScale.Controls.Add(this.txtScaleConfiguration);
            this.tabScale.Location = new System.Drawing.Point(4, 22);
            this.tabScale.Name = "tabScale";
            this.tabScale.Padding = new System.Windows.Forms.Padding(3);
            this.tabScale.Size = new System.Drawing.Size(552, 341);
            this.tabScale.TabIndex = 3;
            this.tabScale.Text = "Balança";
            this.tabScale.UseVisualStyleBackColor = true;
            // 
            // tabPrinters
            // 
            this.tabPrinters.Controls.Add(this.gridPrinters);
            this.tabPrinters.Location = new System.Drawing.Point(4, 22);
            this.tabPrinters.Name = "tabPrinters";
            this.tabPrinters.Padding = new System.Windows.Forms.Padding(3);
            this.tabPrinters.Size = new System.Drawing.Size(552, 341);
            this.tabPrinters.TabIndex = 4;
            this.tabPrinters.Text = "Impressoras";
            this.tabPrinters.UseVisualStyleBackColor = true;
            // 
            // tabCertificate
            // 
            this.tabCertificate.Controls.Add(this.label11);
            this.tabCertificate.Controls.Add(this.numCertificateWaitingTime);
            this.tabCertificate.Controls.Add(this.chkUseWindowsCertificateInterfaceOnly);
            this.tabCertificate.Location = new System.Drawing.Point(4, 22);
            this.tabCertificate.Name = "tabCertificate";
            this.tabCertificate.Padding = new System.Windows.Forms.Padding(3);
            this.tabCertificate.Size = new System.Drawing.Size(552, 341);
            this.tabCertificate.TabIndex = 5;
            this.tabCertificate.Text = "Certificado";
            this.tabCertificate.UseVisualStyleBackColor = true;
            // 
            // grpMainService
            // 
            this.grpMainService.Controls.Add(this.lblMainServiceStatus);
            this.grpMainService.Controls.Add(this.lblMainServicePort);
            this.grpMainService.Controls.Add(this.btnConfigService);
            this.grpMainService.Controls.Add(this.chkStartWindows);
            this.grpMainService.Location = new System.Drawing.Point(8, 8);
            this.grpMainService.Name = "grpMainService";
            this.grpMainService.Size = new System.Drawing.Size(536, 115);
            this.grpMainService.TabIndex = 0;
            this.grpMainService.TabStop = false;
            this.grpMainService.Text = "Serviço principal";
            // 
            // lblMainServiceStatus
            // 
            this.lblMainServiceStatus.Location = new System.Drawing.Point(10, 20);
            this.lblMainServiceStatus.Name = "lblMainServiceStatus";
            this.lblMainServiceStatus.Size = new System.Drawing.Size(516, 30);
            this.lblMainServiceStatus.TabIndex = 0;
            this.lblMainServiceStatus.Text = "[status]";
            // 
            // lblMainServicePort
            // 
            this.lblMainServicePort.Location = new System.Drawing.Point(10, 52);
            this.lblMainServicePort.Name = "lblMainServicePort";
            this.lblMainServicePort.Size = new System.Drawing.Size(300, 15);
            this.lblMainServicePort.TabIndex = 1;
            this.lblMainServicePort.Text = "[status]";
            // 
            // btnConfigService
            // 
            this.btnConfigService.Location = new System.Drawing.Point(10, 76);
            this.btnConfigService.Name = "btnConfigService";
            this.btnConfigService.Size = new System.Drawing.Size(250, 26);
            this.btnConfigService.TabIndex = 2;
            this.btnConfigService.Text = "Executar o assistente de configuração";
            this.btnConfigService.UseVisualStyleBackColor = true;
            this.btnConfigService.Click += new System.EventHandler(this.btnConfigService_Click);
            // 
            // chkStartWindows
            // 
            this.chkStartWindows.AutoSize = true;
            this.chkStartWindows.Location = new System.Drawing.Point(280, 81);
            this.chkStartWindows.Name = "chkStartWindows";
            this.chkStartWindows.Size = new System.Drawing.Size(182, 17);
            this.chkStartWindows.TabIndex = 3;
            this.chkStartWindows.Text = "Iniciar junto com o Windows";
            this.chkStartWindows.UseVisualStyleBackColor = true;
            // 
            // grpLocalServer
            // 
            this.grpLocalServer.Controls.Add(this.lblLocalServerStatus);
            this.grpLocalServer.Controls.Add(this.lblLocalServerAddress);
            this.grpLocalServer.Controls.Add(this.lblLocalServerErpStatus);
            this.grpLocalServer.Controls.Add(this.btnLocalServerConfigure);
            this.grpLocalServer.Controls.Add(this.btnLocalServerRemove);
            this.grpLocalServer.Location = new System.Drawing.Point(8, 131);
            this.grpLocalServer.Name = "grpLocalServer";
            this.grpLocalServer.Size = new System.Drawing.Size(536, 135);
            this.grpLocalServer.TabIndex = 1;
            this.grpLocalServer.TabStop = false;
            this.grpLocalServer.Text = "Servidor local";
            // 
            // lblLocalServerStatus
            // 
            this.lblLocalServerStatus.Location = new System.Drawing.Point(10, 20);
            this.lblLocalServerStatus.Name = "lblLocalServerStatus";
            this.lblLocalServerStatus.Size = new System.Drawing.Size(516, 30);
            this.lblLocalServerStatus.TabIndex = 0;
            this.lblLocalServerStatus.Text = "[status]";
            // 
            // lblLocalServerAddress
            // 
            this.lblLocalServerAddress.Location = new System.Drawing.Point(10, 52);
            this.lblLocalServerAddress.Name = "lblLocalServerAddress";
            this.lblLocalServerAddress.Size = new System.Drawing.Size(516, 15);
            this.lblLocalServerAddress.TabIndex = 1;
            this.lblLocalServerAddress.Text = "[status]";
            // 
            // lblLocalServerErpStatus
            // 
            this.lblLocalServerErpStatus.Location = new System.Drawing.Point(10, 70);
            this.lblLocalServerErpStatus.Name = "lblLocalServerErpStatus";
            this.lblLocalServerErpStatus.Size = new System.Drawing.Size(516, 15);
            this.lblLocalServerErpStatus.TabIndex = 2;
            this.lblLocalServerErpStatus.Text = "[status]";
            // 
            // btnLocalServerConfigure
            // 
            this.btnLocalServerConfigure.Location = new System.Drawing.Point(10, 96);
            this.btnLocalServerConfigure.Name = "btnLocalServerConfigure";
            this.btnLocalServerConfigure.Size = new System.Drawing.Size(120, 26);
            this.btnLocalServerConfigure.TabIndex = 3;
            this.btnLocalServerConfigure.Text = "Configurar";
            this.btnLocalServerConfigure.UseVisualStyleBackColor = true;
            this.btnLocalServerConfigure.Click += new System.EventHandler(this.btnLocalServerConfigure_Click);
            // 
            // btnLocalServerRemove
            // 
            this.btnLocalServerRemove.Location = new System.Drawing.Point(136, 96);
            this.btnLocalServerRemove.Name = "btnLocalServerRemove";
            this.btnLocalServerRemove.Size = new System.Drawing.Size(120, 26);
            this.btnLocalServerRemove.TabIndex = 4;
            this.btnLocalServerRemove.Text = "Remover";
            this.btnLocalServerRemove.UseVisualStyleBackColor = true;
            this.btnLocalServerRemove.Click += new System.EventHandler(this.btnLocalServerRemove_Click);
            // 
            // chkNfceOfflineEnabled
            // 
            this.chkNfceOfflineEnabled.AutoSize = true;
            this.chkNfceOfflineEnabled.Location = new System.Drawing.Point(15, 15);
            this.chkNfceOfflineEnabled.Name = "chkNfceOfflineEnabled";
            this.chkNfceOfflineEnabled.Size = new System.Drawing.Size(326, 17);
            this.chkNfceOfflineEnabled.TabIndex = 0;
            this.chkNfceOfflineEnabled.Text = "Habilitar a emissão de NFC-e offline (contingência)";
            this.chkNfceOfflineEnabled.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Série:";
            // 
            // numNfceOfflineSerie
            // 
            this.numNfceOfflineSerie.Location = new System.Drawing.Point(190, 45);
            this.numNfceOfflineSerie.Maximum = new decimal(new int[] { 999, 0, 0, 0});
            this.numNfceOfflineSerie.Minimum = new decimal(new int[] { 0, 0, 0, 0});
            this.numNfceOfflineSerie.Name = "numNfceOfflineSerie";
            this.numNfceOfflineSerie.Size = new System.Drawing.Size(80, 20);
            this.numNfceOfflineSerie.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 78);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(132, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Último número emitido:";
            // 
            // numNfceOfflineNumber
            // 
            this.numNfceOfflineNumber.Location = new System.Drawing.Point(190, 75);
            this.numNfceOfflineNumber.Maximum = new decimal(new int[] { 999999999, 0, 0, 0});
            this.numNfceOfflineNumber.Minimum = new decimal(new int[] { 0, 0, 0, 0});
            this.numNfceOfflineNumber.Name = "numNfceOfflineNumber";
            this.numNfceOfflineNumber.Size = new System.Drawing.Size(120, 20);
            this.numNfceOfflineNumber.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 108);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(180, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Certificado A1 (arquivo .pfx):";
            // 
            // txtNfceOfflineCertificatePath
            // 
            this.txtNfceOfflineCertificatePath.Location = new System.Drawing.Point(190, 105);
            this.txtNfceOfflineCertificatePath.Name = "txtNfceOfflineCertificatePath";
            this.txtNfceOfflineCertificatePath.Size = new System.Drawing.Size(290, 20);
            this.txtNfceOfflineCertificatePath.TabIndex = 6;
            // 
            // btnNfceOfflineCertificateSearch
            // 
            this.btnNfceOfflineCertificateSearch.Location = new System.Drawing.Point(486, 103);
            this.btnNfceOfflineCertificateSearch.Name = "btnNfceOfflineCertificateSearch";
            this.btnNfceOfflineCertificateSearch.Size = new System.Drawing.Size(40, 26);
            this.btnNfceOfflineCertificateSearch.TabIndex = 7;
            this.btnNfceOfflineCertificateSearch.Text = "...";
            this.btnNfceOfflineCertificateSearch.UseVisualStyleBackColor = true;
            this.btnNfceOfflineCertificateSearch.Click += new System.EventHandler(this.btnNfceOfflineCertificateSearch_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 138);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(126, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Senha do certificado:";
            // 
            // txtNfceOfflineCertificatePassword
            // 
            this.txtNfceOfflineCertificatePassword.Location = new System.Drawing.Point(190, 135);
            this.txtNfceOfflineCertificatePassword.Name = "txtNfceOfflineCertificatePassword";
            this.txtNfceOfflineCertificatePassword.PasswordChar = '*';
            this.txtNfceOfflineCertificatePassword.Size = new System.Drawing.Size(150, 20);
            this.txtNfceOfflineCertificatePassword.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 18);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(36, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Marca:";
            // 
            // cboSatBrand
            // 
            this.cboSatBrand.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSatBrand.FormattingEnabled = true;
            this.cboSatBrand.Location = new System.Drawing.Point(190, 15);
            this.cboSatBrand.Name = "cboSatBrand";
            this.cboSatBrand.Size = new System.Drawing.Size(200, 21);
            this.cboSatBrand.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 48);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(96, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Número de série:";
            // 
            // txtSatSerialNumber
            // 
            this.txtSatSerialNumber.Location = new System.Drawing.Point(190, 45);
            this.txtSatSerialNumber.Name = "txtSatSerialNumber";
            this.txtSatSerialNumber.Size = new System.Drawing.Size(200, 20);
            this.txtSatSerialNumber.TabIndex = 3;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(15, 78);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(114, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "Código de ativação:";
            // 
            // txtSatActivationCode
            // 
            this.txtSatActivationCode.Location = new System.Drawing.Point(190, 75);
            this.txtSatActivationCode.Name = "txtSatActivationCode";
            this.txtSatActivationCode.Size = new System.Drawing.Size(200, 20);
            this.txtSatActivationCode.TabIndex = 5;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 108);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(102, 13);
            this.label8.TabIndex = 6;
            this.label8.Text = "Versão do layout:";
            // 
            // txtSatVersion
            // 
            this.txtSatVersion.Location = new System.Drawing.Point(190, 105);
            this.txtSatVersion.Name = "txtSatVersion";
            this.txtSatVersion.Size = new System.Drawing.Size(100, 20);
            this.txtSatVersion.TabIndex = 7;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(15, 18);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(42, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "Modelo:";
            // 
            // cboScaleModel
            // 
            this.cboScaleModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboScaleModel.FormattingEnabled = true;
            this.cboScaleModel.Location = new System.Drawing.Point(190, 15);
            this.cboScaleModel.Name = "cboScaleModel";
            this.cboScaleModel.Size = new System.Drawing.Size(200, 21);
            this.cboScaleModel.TabIndex = 1;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(15, 48);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(120, 13);
            this.label10.TabIndex = 2;
            this.label10.Text = "Configuração (JSON):";
            // 
            // txtScaleConfiguration
            // 
            this.txtScaleConfiguration.Location = new System.Drawing.Point(15, 65);
            this.txtScaleConfiguration.Multiline = true;
            this.txtScaleConfiguration.Name = "txtScaleConfiguration";
            this.txtScaleConfiguration.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtScaleConfiguration.Size = new System.Drawing.Size(520, 200);
            this.txtScaleConfiguration.TabIndex = 3;
            // 
            // gridPrinters
            // 
            this.gridPrinters.AllowUserToAddRows = false;
            this.gridPrinters.AllowUserToDeleteRows = false;
            this.gridPrinters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridPrinters.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colPrinterNumber,
            this.colPrinterName,
            this.colPrinterDevice});
            this.gridPrinters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPrinters.Location = new System.Drawing.Point(3, 3);
            this.gridPrinters.Name = "gridPrinters";
            this.gridPrinters.RowHeadersVisible = false;
            this.gridPrinters.Size = new System.Drawing.Size(546, 335);
            this.gridPrinters.TabIndex = 0;
            // 
            // colPrinterNumber
            // 
            this.colPrinterNumber.HeaderText = "Nº";
            this.colPrinterNumber.Name = "colPrinterNumber";
            this.colPrinterNumber.ReadOnly = true;
            this.colPrinterNumber.Width = 40;
            // 
            // colPrinterName
            // 
            this.colPrinterName.HeaderText = "Nome";
            this.colPrinterName.Name = "colPrinterName";
            this.colPrinterName.Width = 200;
            // 
            // colPrinterDevice
            // 
            this.colPrinterDevice.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colPrinterDevice.HeaderText = "Impressora";
            this.colPrinterDevice.Name = "colPrinterDevice";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(15, 18);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(186, 13);
            this.label11.TabIndex = 0;
            this.label11.Text = "Tempo de espera do certificado:";
            // 
            // numCertificateWaitingTime
            // 
            this.numCertificateWaitingTime.Location = new System.Drawing.Point(200, 15);
            this.numCertificateWaitingTime.Maximum = new decimal(new int[] { 999, 0, 0, 0});
            this.numCertificateWaitingTime.Minimum = new decimal(new int[] { 1, 0, 0, 0});
            this.numCertificateWaitingTime.Name = "numCertificateWaitingTime";
            this.numCertificateWaitingTime.Size = new System.Drawing.Size(80, 20);
            this.numCertificateWaitingTime.TabIndex = 1;
            // 
            // chkUseWindowsCertificateInterfaceOnly
            // 
            this.chkUseWindowsCertificateInterfaceOnly.AutoSize = true;
            this.chkUseWindowsCertificateInterfaceOnly.Location = new System.Drawing.Point(15, 50);
            this.chkUseWindowsCertificateInterfaceOnly.Name = "chkUseWindowsCertificateInterfaceOnly";
            this.chkUseWindowsCertificateInterfaceOnly.Size = new System.Drawing.Size(380, 17);
            this.chkUseWindowsCertificateInterfaceOnly.TabIndex = 2;
            this.chkUseWindowsCertificateInterfaceOnly.Text = "Usar somente a tela do Windows para selecionar o certificado";
            this.chkUseWindowsCertificateInterfaceOnly.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(560, 420);
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigForm";
            this.Text = "Configurações";
            this.Load += new System.EventHandler(this.ConfigForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numNfceOfflineSerie)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numNfceOfflineNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPrinters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCertificateWaitingTime)).EndInit();
            this.grpLocalServer.ResumeLayout(false);
            this.grpLocalServer.PerformLayout();
            this.grpMainService.ResumeLayout(false);
            this.grpMainService.PerformLayout();
            this.tabCertificate.ResumeLayout(false);
            this.tabCertificate.PerformLayout();
            this.tabPrinters.ResumeLayout(false);
            this.tabPrinters.PerformLayout();
            this.tabScale.ResumeLayout(false);
            this.tabScale.PerformLayout();
            this.tabSat.ResumeLayout(false);
            this.tabSat.PerformLayout();
            this.tabNfce.ResumeLayout(false);
            this.tabNfce.PerformLayout();
            this.tabServices.ResumeLayout(false);
            this.tabServices.PerformLayout();
            this.tabMain.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox pnlButtons;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabServices;
        private System.Windows.Forms.TabPage tabNfce;
        private System.Windows.Forms.TabPage tabSat;
        private System.Windows.Forms.TabPage tabScale;
        private System.Windows.Forms.TabPage tabPrinters;
        private System.Windows.Forms.TabPage tabCertificate;
        private System.Windows.Forms.GroupBox grpMainService;
        private System.Windows.Forms.Label lblMainServiceStatus;
        private System.Windows.Forms.Label lblMainServicePort;
        private System.Windows.Forms.Button btnConfigService;
        private System.Windows.Forms.CheckBox chkStartWindows;
        private System.Windows.Forms.GroupBox grpLocalServer;
        private System.Windows.Forms.Label lblLocalServerStatus;
        private System.Windows.Forms.Label lblLocalServerAddress;
        private System.Windows.Forms.Label lblLocalServerErpStatus;
        private System.Windows.Forms.Button btnLocalServerConfigure;
        private System.Windows.Forms.Button btnLocalServerRemove;
        private System.Windows.Forms.CheckBox chkNfceOfflineEnabled;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numNfceOfflineSerie;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numNfceOfflineNumber;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtNfceOfflineCertificatePath;
        private System.Windows.Forms.Button btnNfceOfflineCertificateSearch;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtNfceOfflineCertificatePassword;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cboSatBrand;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtSatSerialNumber;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtSatActivationCode;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtSatVersion;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cboScaleModel;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtScaleConfiguration;
        private System.Windows.Forms.DataGridView gridPrinters;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPrinterNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPrinterName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPrinterDevice;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown numCertificateWaitingTime;
        private System.Windows.Forms.CheckBox chkUseWindowsCertificateInterfaceOnly;
    }
}
