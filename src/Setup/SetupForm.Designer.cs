namespace RALRITIA.Setup
{
    partial class SetupForm
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblSubTitle = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.tabWizard = new RALRITIA.Setup.Components.BetterTabControl();
            this.tabSelectApp = new System.Windows.Forms.TabPage();
            this.tvApplication = new RALRITIA.Setup.Components.NativeTreeView();
            this.lblAppTitle = new System.Windows.Forms.Label();
            this.lblAppVersion = new System.Windows.Forms.Label();
            this.lblAppInfo = new System.Windows.Forms.RichTextBox();
            this.tbxBetaCode = new System.Windows.Forms.TextBox();
            this.btnRedeemBeta = new System.Windows.Forms.Button();
            this.lblInBeta = new System.Windows.Forms.Label();
            this.tabMode = new System.Windows.Forms.TabPage();
            this.btnInstall = new RALRITIA.Setup.Components.StyledButtonControl();
            this.btnUpdate = new RALRITIA.Setup.Components.StyledButtonControl();
            this.btnRepair = new RALRITIA.Setup.Components.StyledButtonControl();
            this.btnRemove = new RALRITIA.Setup.Components.StyledButtonControl();
            this.lblCheckInstalls = new System.Windows.Forms.Label();
            this.tabOptions = new System.Windows.Forms.TabPage();
            this.lvInstallParts = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.lblInstallPath = new System.Windows.Forms.Label();
            this.ddlInstallPath = new System.Windows.Forms.ComboBox();
            this.btnBrowseInstall = new System.Windows.Forms.Button();
            this.lblDataPath = new System.Windows.Forms.Label();
            this.ddlInstallDataPath = new System.Windows.Forms.ComboBox();
            this.btnBrowseData = new System.Windows.Forms.Button();
            this.tabCheckInstalls = new System.Windows.Forms.TabPage();
            this.tabVerifyFiles = new System.Windows.Forms.TabPage();
            this.lblVerifyFilesStatus = new System.Windows.Forms.Label();
            this.downloadProgress = new System.Windows.Forms.ProgressBar();
            this.tabInstallTarget = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.ddlSite = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ddlAppPools = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxVirtualDirectory = new System.Windows.Forms.TextBox();
            this.lblTargetError = new System.Windows.Forms.Label();
            this.tabDatabase = new System.Windows.Forms.TabPage();
            this.btnExistingDb = new System.Windows.Forms.Button();
            this.btnNewDb = new System.Windows.Forms.Button();
            this.existingDbControl1 = new RALRITIA.Setup.Components.ExistingDbControl();
            this.pnlNewDb = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label12 = new System.Windows.Forms.Label();
            this.ddlNewDbServer = new System.Windows.Forms.ComboBox();
            this.cbxDbUseWindowsCred = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.tbxDbSAUsername = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.tbxDbSAPassword = new System.Windows.Forms.TextBox();
            this.btnDbSAConnect = new System.Windows.Forms.Button();
            this.gbxNewDatabase = new System.Windows.Forms.GroupBox();
            this.label15 = new System.Windows.Forms.Label();
            this.tbxDbNewName = new System.Windows.Forms.TextBox();
            this.cbxDbNewUser = new System.Windows.Forms.CheckBox();
            this.label16 = new System.Windows.Forms.Label();
            this.tbxDbNewUsername = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.tbxDbNewPassword = new System.Windows.Forms.TextBox();
            this.btnGeneratePassword = new System.Windows.Forms.Button();
            this.btnNewDbCreate = new System.Windows.Forms.Button();
            this.tabInstall = new System.Windows.Forms.TabPage();
            this.lblInstallStatus = new System.Windows.Forms.Label();
            this.installProgress = new System.Windows.Forms.ProgressBar();
            this.tbxInstallError = new System.Windows.Forms.TextBox();
            this.tabComplete = new System.Windows.Forms.TabPage();
            this.lblCompleted = new System.Windows.Forms.Label();
            this.lblLogInfo = new System.Windows.Forms.Label();
            this.tabProperties = new System.Windows.Forms.TabPage();
            this.installProperties = new RALRITIA.Setup.PropertyRenderer();
            this.tabSelectUpdate = new System.Windows.Forms.TabPage();
            this.lblUpgradeInstance = new System.Windows.Forms.Label();
            this.ddlUpdateInstance = new System.Windows.Forms.ComboBox();
            this.lblUpdateIPath = new System.Windows.Forms.Label();
            this.lblUInstallPath = new System.Windows.Forms.Label();
            this.lblUVersionLabel = new System.Windows.Forms.Label();
            this.lblUVersion = new System.Windows.Forms.Label();
            this.lblUSites = new System.Windows.Forms.Label();
            this.lbxUSites = new System.Windows.Forms.ListView();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.tabUpdating = new System.Windows.Forms.TabPage();
            this.lblUpdateStatus = new System.Windows.Forms.Label();
            this.updateProgress = new System.Windows.Forms.ProgressBar();
            this.tbxUpdateError = new System.Windows.Forms.TextBox();
            this.tabRepair = new System.Windows.Forms.TabPage();
            this.label21 = new System.Windows.Forms.Label();
            this.ddlRepairInstallation = new System.Windows.Forms.ComboBox();
            this.lblRepairVersion = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.lvRepairInstances = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.tabRemove = new System.Windows.Forms.TabPage();
            this.label23 = new System.Windows.Forms.Label();
            this.ddlRemoveInstallation = new System.Windows.Forms.ComboBox();
            this.label24 = new System.Windows.Forms.Label();
            this.lvRemoveInstances = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.cbxRemKeepFiles = new System.Windows.Forms.CheckBox();
            this.cbxRemKeepDb = new System.Windows.Forms.CheckBox();
            this.tabRemoving = new System.Windows.Forms.TabPage();
            this.label26 = new System.Windows.Forms.Label();
            this.tbxRemovingError = new System.Windows.Forms.TextBox();
            this.tabEULA = new System.Windows.Forms.TabPage();
            this.tbxEULA = new System.Windows.Forms.TextBox();
            this.cbxReadEULA = new System.Windows.Forms.CheckBox();
            this.tabUpgrade = new System.Windows.Forms.TabPage();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.verifyFilesWorker = new System.ComponentModel.BackgroundWorker();
            this.installWorker = new System.ComponentModel.BackgroundWorker();
            this.updateWorker = new System.ComponentModel.BackgroundWorker();
            this.removeWorker = new System.ComponentModel.BackgroundWorker();
            this.upgradeWorker = new System.ComponentModel.BackgroundWorker();
            this.timerInsertDbData = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.tabWizard.SuspendLayout();
            this.tabSelectApp.SuspendLayout();
            this.tabMode.SuspendLayout();
            this.tabOptions.SuspendLayout();
            this.tabVerifyFiles.SuspendLayout();
            this.tabInstallTarget.SuspendLayout();
            this.tabDatabase.SuspendLayout();
            this.pnlNewDb.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.gbxNewDatabase.SuspendLayout();
            this.tabInstall.SuspendLayout();
            this.tabComplete.SuspendLayout();
            this.tabProperties.SuspendLayout();
            this.tabSelectUpdate.SuspendLayout();
            this.tabUpdating.SuspendLayout();
            this.tabRepair.SuspendLayout();
            this.tabRemove.SuspendLayout();
            this.tabRemoving.SuspendLayout();
            this.tabEULA.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.lblSubTitle);
            this.panel1.Controls.Add(this.lblTitle);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(704, 64);
            this.panel1.TabIndex = 0;
            // 
            // lblSubTitle
            // 
            this.lblSubTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSubTitle.Location = new System.Drawing.Point(16, 38);
            this.lblSubTitle.Name = "lblSubTitle";
            this.lblSubTitle.Size = new System.Drawing.Size(676, 20);
            this.lblSubTitle.TabIndex = 1;
            this.lblSubTitle.Text = "Select the application to install, update, repair or remove";
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(113)))), ((int)(((byte)(179)))));
            this.lblTitle.Location = new System.Drawing.Point(12, 8);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(680, 28);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Artisan Installer";
            // 
            // tabWizard
            // 
            this.tabWizard.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabWizard.Controls.Add(this.tabSelectApp);
            this.tabWizard.Controls.Add(this.tabMode);
            this.tabWizard.Controls.Add(this.tabOptions);
            this.tabWizard.Controls.Add(this.tabCheckInstalls);
            this.tabWizard.Controls.Add(this.tabVerifyFiles);
            this.tabWizard.Controls.Add(this.tabInstallTarget);
            this.tabWizard.Controls.Add(this.tabDatabase);
            this.tabWizard.Controls.Add(this.tabInstall);
            this.tabWizard.Controls.Add(this.tabComplete);
            this.tabWizard.Controls.Add(this.tabProperties);
            this.tabWizard.Controls.Add(this.tabSelectUpdate);
            this.tabWizard.Controls.Add(this.tabUpdating);
            this.tabWizard.Controls.Add(this.tabRepair);
            this.tabWizard.Controls.Add(this.tabRemove);
            this.tabWizard.Controls.Add(this.tabRemoving);
            this.tabWizard.Controls.Add(this.tabEULA);
            this.tabWizard.Controls.Add(this.tabUpgrade);
            this.tabWizard.Location = new System.Drawing.Point(0, 64);
            this.tabWizard.Name = "tabWizard";
            this.tabWizard.SelectedIndex = 0;
            this.tabWizard.Size = new System.Drawing.Size(704, 358);
            this.tabWizard.TabIndex = 1;
            this.tabWizard.TabStop = false;
            // 
            // tabSelectApp
            // 
            this.tabSelectApp.Controls.Add(this.tvApplication);
            this.tabSelectApp.Controls.Add(this.lblAppTitle);
            this.tabSelectApp.Controls.Add(this.lblAppVersion);
            this.tabSelectApp.Controls.Add(this.lblAppInfo);
            this.tabSelectApp.Controls.Add(this.tbxBetaCode);
            this.tabSelectApp.Controls.Add(this.btnRedeemBeta);
            this.tabSelectApp.Controls.Add(this.lblInBeta);
            this.tabSelectApp.Location = new System.Drawing.Point(0, 0);
            this.tabSelectApp.Name = "tabSelectApp";
            this.tabSelectApp.Size = new System.Drawing.Size(704, 358);
            this.tabSelectApp.TabIndex = 0;
            this.tabSelectApp.Text = "Application";
            this.tabSelectApp.UseVisualStyleBackColor = true;
            // 
            // tvApplication
            // 
            this.tvApplication.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tvApplication.Location = new System.Drawing.Point(12, 12);
            this.tvApplication.Name = "tvApplication";
            this.tvApplication.Size = new System.Drawing.Size(240, 322);
            this.tvApplication.TabIndex = 0;
            this.tvApplication.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvApplication_AfterSelect);
            // 
            // lblAppTitle
            // 
            this.lblAppTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAppTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.lblAppTitle.Location = new System.Drawing.Point(264, 12);
            this.lblAppTitle.Name = "lblAppTitle";
            this.lblAppTitle.Size = new System.Drawing.Size(428, 24);
            this.lblAppTitle.TabIndex = 1;
            // 
            // lblAppVersion
            // 
            this.lblAppVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAppVersion.Location = new System.Drawing.Point(266, 38);
            this.lblAppVersion.Name = "lblAppVersion";
            this.lblAppVersion.Size = new System.Drawing.Size(426, 20);
            this.lblAppVersion.TabIndex = 2;
            // 
            // lblAppInfo
            // 
            this.lblAppInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAppInfo.BackColor = System.Drawing.SystemColors.Window;
            this.lblAppInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblAppInfo.Location = new System.Drawing.Point(266, 64);
            this.lblAppInfo.Name = "lblAppInfo";
            this.lblAppInfo.ReadOnly = true;
            this.lblAppInfo.Size = new System.Drawing.Size(426, 236);
            this.lblAppInfo.TabIndex = 3;
            this.lblAppInfo.TabStop = false;
            this.lblAppInfo.Text = "";
            // 
            // tbxBetaCode
            // 
            this.tbxBetaCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbxBetaCode.Location = new System.Drawing.Point(266, 311);
            this.tbxBetaCode.Name = "tbxBetaCode";
            this.tbxBetaCode.Size = new System.Drawing.Size(120, 20);
            this.tbxBetaCode.TabIndex = 4;
            this.tbxBetaCode.TextChanged += new System.EventHandler(this.tbxBetaCode_TextChanged);
            // 
            // btnRedeemBeta
            // 
            this.btnRedeemBeta.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRedeemBeta.Enabled = false;
            this.btnRedeemBeta.Location = new System.Drawing.Point(392, 309);
            this.btnRedeemBeta.Name = "btnRedeemBeta";
            this.btnRedeemBeta.Size = new System.Drawing.Size(150, 24);
            this.btnRedeemBeta.TabIndex = 5;
            this.btnRedeemBeta.Text = "Redeem Update Code";
            this.btnRedeemBeta.UseVisualStyleBackColor = true;
            this.btnRedeemBeta.Click += new System.EventHandler(this.btnRedeemBeta_Click);
            // 
            // lblInBeta
            // 
            this.lblInBeta.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInBeta.ForeColor = System.Drawing.Color.Red;
            this.lblInBeta.Location = new System.Drawing.Point(266, 314);
            this.lblInBeta.Name = "lblInBeta";
            this.lblInBeta.Size = new System.Drawing.Size(426, 20);
            this.lblInBeta.TabIndex = 6;
            this.lblInBeta.Text = "Update code redeemed.";
            this.lblInBeta.Visible = false;
            // 
            // tabMode
            // 
            this.tabMode.Controls.Add(this.btnInstall);
            this.tabMode.Controls.Add(this.btnUpdate);
            this.tabMode.Controls.Add(this.btnRepair);
            this.tabMode.Controls.Add(this.btnRemove);
            this.tabMode.Controls.Add(this.lblCheckInstalls);
            this.tabMode.Location = new System.Drawing.Point(0, 0);
            this.tabMode.Name = "tabMode";
            this.tabMode.Size = new System.Drawing.Size(704, 358);
            this.tabMode.TabIndex = 1;
            this.tabMode.Text = "Mode";
            this.tabMode.UseVisualStyleBackColor = true;
            // 
            // btnInstall
            // 
            this.btnInstall.Location = new System.Drawing.Point(20, 16);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(322, 90);
            this.btnInstall.TabIndex = 0;
            this.btnInstall.Text = "Install\r\nInstall a new instance of the application";
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(362, 16);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(322, 90);
            this.btnUpdate.TabIndex = 1;
            this.btnUpdate.Text = "Update\r\nUpdate installed instances to this version";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnRepair
            // 
            this.btnRepair.Location = new System.Drawing.Point(20, 122);
            this.btnRepair.Name = "btnRepair";
            this.btnRepair.Size = new System.Drawing.Size(322, 90);
            this.btnRepair.TabIndex = 2;
            this.btnRepair.Text = "Repair\r\nReinstall an installed version and change its database";
            this.btnRepair.Click += new System.EventHandler(this.btnRepair_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(362, 122);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(322, 90);
            this.btnRemove.TabIndex = 3;
            this.btnRemove.Text = "Remove\r\nRemove installed instances";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // lblCheckInstalls
            // 
            this.lblCheckInstalls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCheckInstalls.Location = new System.Drawing.Point(20, 228);
            this.lblCheckInstalls.Name = "lblCheckInstalls";
            this.lblCheckInstalls.Size = new System.Drawing.Size(664, 118);
            this.lblCheckInstalls.TabIndex = 4;
            // 
            // tabOptions
            // 
            this.tabOptions.Controls.Add(this.lvInstallParts);
            this.tabOptions.Controls.Add(this.lblInstallPath);
            this.tabOptions.Controls.Add(this.ddlInstallPath);
            this.tabOptions.Controls.Add(this.btnBrowseInstall);
            this.tabOptions.Controls.Add(this.lblDataPath);
            this.tabOptions.Controls.Add(this.ddlInstallDataPath);
            this.tabOptions.Controls.Add(this.btnBrowseData);
            this.tabOptions.Location = new System.Drawing.Point(0, 0);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.Size = new System.Drawing.Size(704, 358);
            this.tabOptions.TabIndex = 2;
            this.tabOptions.Text = "Options";
            this.tabOptions.UseVisualStyleBackColor = true;
            // 
            // lvInstallParts
            // 
            this.lvInstallParts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvInstallParts.CheckBoxes = true;
            this.lvInstallParts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvInstallParts.FullRowSelect = true;
            this.lvInstallParts.HideSelection = false;
            this.lvInstallParts.Location = new System.Drawing.Point(12, 12);
            this.lvInstallParts.Name = "lvInstallParts";
            this.lvInstallParts.Size = new System.Drawing.Size(680, 252);
            this.lvInstallParts.TabIndex = 0;
            this.lvInstallParts.UseCompatibleStateImageBehavior = false;
            this.lvInstallParts.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Part";
            this.columnHeader1.Width = 200;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Description";
            this.columnHeader2.Width = 450;
            // 
            // lblInstallPath
            // 
            this.lblInstallPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblInstallPath.Location = new System.Drawing.Point(12, 281);
            this.lblInstallPath.Name = "lblInstallPath";
            this.lblInstallPath.Size = new System.Drawing.Size(100, 20);
            this.lblInstallPath.TabIndex = 1;
            this.lblInstallPath.Text = "Install path:";
            // 
            // ddlInstallPath
            // 
            this.ddlInstallPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ddlInstallPath.Location = new System.Drawing.Point(112, 278);
            this.ddlInstallPath.Name = "ddlInstallPath";
            this.ddlInstallPath.Size = new System.Drawing.Size(484, 21);
            this.ddlInstallPath.TabIndex = 2;
            // 
            // btnBrowseInstall
            // 
            this.btnBrowseInstall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseInstall.Location = new System.Drawing.Point(602, 276);
            this.btnBrowseInstall.Name = "btnBrowseInstall";
            this.btnBrowseInstall.Size = new System.Drawing.Size(90, 25);
            this.btnBrowseInstall.TabIndex = 3;
            this.btnBrowseInstall.Text = "Browse...";
            this.btnBrowseInstall.UseVisualStyleBackColor = true;
            this.btnBrowseInstall.Click += new System.EventHandler(this.btnBrowseInstall_Click);
            // 
            // lblDataPath
            // 
            this.lblDataPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDataPath.Location = new System.Drawing.Point(12, 315);
            this.lblDataPath.Name = "lblDataPath";
            this.lblDataPath.Size = new System.Drawing.Size(100, 20);
            this.lblDataPath.TabIndex = 4;
            this.lblDataPath.Text = "Data path:";
            // 
            // ddlInstallDataPath
            // 
            this.ddlInstallDataPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ddlInstallDataPath.Location = new System.Drawing.Point(112, 312);
            this.ddlInstallDataPath.Name = "ddlInstallDataPath";
            this.ddlInstallDataPath.Size = new System.Drawing.Size(484, 21);
            this.ddlInstallDataPath.TabIndex = 5;
            // 
            // btnBrowseData
            // 
            this.btnBrowseData.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseData.Location = new System.Drawing.Point(602, 310);
            this.btnBrowseData.Name = "btnBrowseData";
            this.btnBrowseData.Size = new System.Drawing.Size(90, 25);
            this.btnBrowseData.TabIndex = 6;
            this.btnBrowseData.Text = "Browse...";
            this.btnBrowseData.UseVisualStyleBackColor = true;
            this.btnBrowseData.Click += new System.EventHandler(this.btnBrowseData_Click);
            // 
            // tabCheckInstalls
            // 
            this.tabCheckInstalls.Location = new System.Drawing.Point(0, 0);
            this.tabCheckInstalls.Name = "tabCheckInstalls";
            this.tabCheckInstalls.Size = new System.Drawing.Size(704, 358);
            this.tabCheckInstalls.TabIndex = 3;
            this.tabCheckInstalls.Text = "Installations";
            this.tabCheckInstalls.UseVisualStyleBackColor = true;
            // 
            // tabVerifyFiles
            // 
            this.tabVerifyFiles.Controls.Add(this.lblVerifyFilesStatus);
            this.tabVerifyFiles.Controls.Add(this.downloadProgress);
            this.tabVerifyFiles.Location = new System.Drawing.Point(0, 0);
            this.tabVerifyFiles.Name = "tabVerifyFiles";
            this.tabVerifyFiles.Size = new System.Drawing.Size(704, 358);
            this.tabVerifyFiles.TabIndex = 4;
            this.tabVerifyFiles.Text = "Files";
            this.tabVerifyFiles.UseVisualStyleBackColor = true;
            // 
            // lblVerifyFilesStatus
            // 
            this.lblVerifyFilesStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVerifyFilesStatus.Location = new System.Drawing.Point(20, 20);
            this.lblVerifyFilesStatus.Name = "lblVerifyFilesStatus";
            this.lblVerifyFilesStatus.Size = new System.Drawing.Size(664, 24);
            this.lblVerifyFilesStatus.TabIndex = 0;
            this.lblVerifyFilesStatus.Text = "Verifying installation files...";
            // 
            // downloadProgress
            // 
            this.downloadProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.downloadProgress.Location = new System.Drawing.Point(20, 50);
            this.downloadProgress.Name = "downloadProgress";
            this.downloadProgress.Size = new System.Drawing.Size(664, 23);
            this.downloadProgress.TabIndex = 1;
            // 
            // tabInstallTarget
            // 
            this.tabInstallTarget.Controls.Add(this.label1);
            this.tabInstallTarget.Controls.Add(this.ddlSite);
            this.tabInstallTarget.Controls.Add(this.label3);
            this.tabInstallTarget.Controls.Add(this.ddlAppPools);
            this.tabInstallTarget.Controls.Add(this.label2);
            this.tabInstallTarget.Controls.Add(this.tbxVirtualDirectory);
            this.tabInstallTarget.Controls.Add(this.lblTargetError);
            this.tabInstallTarget.Location = new System.Drawing.Point(0, 0);
            this.tabInstallTarget.Name = "tabInstallTarget";
            this.tabInstallTarget.Size = new System.Drawing.Size(704, 358);
            this.tabInstallTarget.TabIndex = 5;
            this.tabInstallTarget.Text = "Web site";
            this.tabInstallTarget.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(20, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Web site:";
            // 
            // ddlSite
            // 
            this.ddlSite.DisplayMember = "Name";
            this.ddlSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlSite.Location = new System.Drawing.Point(140, 20);
            this.ddlSite.Name = "ddlSite";
            this.ddlSite.Size = new System.Drawing.Size(400, 21);
            this.ddlSite.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(20, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 20);
            this.label3.TabIndex = 2;
            this.label3.Text = "Application pool:";
            // 
            // ddlAppPools
            // 
            this.ddlAppPools.DisplayMember = "Name";
            this.ddlAppPools.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlAppPools.Location = new System.Drawing.Point(140, 52);
            this.ddlAppPools.Name = "ddlAppPools";
            this.ddlAppPools.Size = new System.Drawing.Size(400, 21);
            this.ddlAppPools.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(20, 87);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 20);
            this.label2.TabIndex = 4;
            this.label2.Text = "Virtual directory:";
            // 
            // tbxVirtualDirectory
            // 
            this.tbxVirtualDirectory.Location = new System.Drawing.Point(140, 84);
            this.tbxVirtualDirectory.Name = "tbxVirtualDirectory";
            this.tbxVirtualDirectory.Size = new System.Drawing.Size(400, 20);
            this.tbxVirtualDirectory.TabIndex = 5;
            // 
            // lblTargetError
            // 
            this.lblTargetError.ForeColor = System.Drawing.Color.Red;
            this.lblTargetError.Location = new System.Drawing.Point(20, 120);
            this.lblTargetError.Name = "lblTargetError";
            this.lblTargetError.Size = new System.Drawing.Size(520, 40);
            this.lblTargetError.TabIndex = 6;
            this.lblTargetError.Visible = false;
            // 
            // tabDatabase
            // 
            this.tabDatabase.Controls.Add(this.btnExistingDb);
            this.tabDatabase.Controls.Add(this.btnNewDb);
            this.tabDatabase.Controls.Add(this.existingDbControl1);
            this.tabDatabase.Controls.Add(this.pnlNewDb);
            this.tabDatabase.Location = new System.Drawing.Point(0, 0);
            this.tabDatabase.Name = "tabDatabase";
            this.tabDatabase.Size = new System.Drawing.Size(704, 358);
            this.tabDatabase.TabIndex = 6;
            this.tabDatabase.Text = "Database";
            this.tabDatabase.UseVisualStyleBackColor = true;
            // 
            // btnExistingDb
            // 
            this.btnExistingDb.Location = new System.Drawing.Point(20, 20);
            this.btnExistingDb.Name = "btnExistingDb";
            this.btnExistingDb.Size = new System.Drawing.Size(322, 60);
            this.btnExistingDb.TabIndex = 0;
            this.btnExistingDb.Text = "Use an existing database";
            this.btnExistingDb.UseVisualStyleBackColor = true;
            this.btnExistingDb.Click += new System.EventHandler(this.btnExistingDb_Click);
            // 
            // btnNewDb
            // 
            this.btnNewDb.Location = new System.Drawing.Point(362, 20);
            this.btnNewDb.Name = "btnNewDb";
            this.btnNewDb.Size = new System.Drawing.Size(322, 60);
            this.btnNewDb.TabIndex = 1;
            this.btnNewDb.Text = "Create a new database";
            this.btnNewDb.UseVisualStyleBackColor = true;
            this.btnNewDb.Click += new System.EventHandler(this.btnNewDb_Click);
            // 
            // existingDbControl1
            // 
            this.existingDbControl1.Location = new System.Drawing.Point(20, 20);
            this.existingDbControl1.Name = "existingDbControl1";
            this.existingDbControl1.Size = new System.Drawing.Size(420, 180);
            this.existingDbControl1.TabIndex = 2;
            this.existingDbControl1.Visible = false;
            this.existingDbControl1.ConnectionValidated += new System.EventHandler(this.existingDbControl1_ConnectionValidated);
            // 
            // pnlNewDb
            // 
            this.pnlNewDb.Controls.Add(this.groupBox3);
            this.pnlNewDb.Controls.Add(this.gbxNewDatabase);
            this.pnlNewDb.Location = new System.Drawing.Point(12, 8);
            this.pnlNewDb.Name = "pnlNewDb";
            this.pnlNewDb.Size = new System.Drawing.Size(680, 340);
            this.pnlNewDb.TabIndex = 3;
            this.pnlNewDb.Visible = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label12);
            this.groupBox3.Controls.Add(this.ddlNewDbServer);
            this.groupBox3.Controls.Add(this.cbxDbUseWindowsCred);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.tbxDbSAUsername);
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Controls.Add(this.tbxDbSAPassword);
            this.groupBox3.Controls.Add(this.btnDbSAConnect);
            this.groupBox3.Location = new System.Drawing.Point(0, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(680, 140);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Database server (administrator)";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(12, 25);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(115, 20);
            this.label12.TabIndex = 0;
            this.label12.Text = "Server:";
            // 
            // ddlNewDbServer
            // 
            this.ddlNewDbServer.Location = new System.Drawing.Point(130, 22);
            this.ddlNewDbServer.Name = "ddlNewDbServer";
            this.ddlNewDbServer.Size = new System.Drawing.Size(300, 21);
            this.ddlNewDbServer.TabIndex = 1;
            this.ddlNewDbServer.TextChanged += new System.EventHandler(this.saInfoChanged);
            // 
            // cbxDbUseWindowsCred
            // 
            this.cbxDbUseWindowsCred.Location = new System.Drawing.Point(130, 48);
            this.cbxDbUseWindowsCred.Name = "cbxDbUseWindowsCred";
            this.cbxDbUseWindowsCred.Size = new System.Drawing.Size(300, 22);
            this.cbxDbUseWindowsCred.TabIndex = 2;
            this.cbxDbUseWindowsCred.Text = "Use Windows authentication";
            this.cbxDbUseWindowsCred.UseVisualStyleBackColor = true;
            this.cbxDbUseWindowsCred.CheckedChanged += new System.EventHandler(this.cbxDbUseWindowsCred_CheckedChanged);
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(12, 77);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(115, 20);
            this.label13.TabIndex = 3;
            this.label13.Text = "User name:";
            // 
            // tbxDbSAUsername
            // 
            this.tbxDbSAUsername.Location = new System.Drawing.Point(130, 74);
            this.tbxDbSAUsername.Name = "tbxDbSAUsername";
            this.tbxDbSAUsername.Size = new System.Drawing.Size(300, 20);
            this.tbxDbSAUsername.TabIndex = 4;
            this.tbxDbSAUsername.TextChanged += new System.EventHandler(this.saInfoChanged);
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(12, 105);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(115, 20);
            this.label14.TabIndex = 5;
            this.label14.Text = "Password:";
            // 
            // tbxDbSAPassword
            // 
            this.tbxDbSAPassword.Location = new System.Drawing.Point(130, 102);
            this.tbxDbSAPassword.Name = "tbxDbSAPassword";
            this.tbxDbSAPassword.PasswordChar = '*';
            this.tbxDbSAPassword.Size = new System.Drawing.Size(300, 20);
            this.tbxDbSAPassword.TabIndex = 6;
            this.tbxDbSAPassword.TextChanged += new System.EventHandler(this.saInfoChanged);
            // 
            // btnDbSAConnect
            // 
            this.btnDbSAConnect.Location = new System.Drawing.Point(446, 100);
            this.btnDbSAConnect.Name = "btnDbSAConnect";
            this.btnDbSAConnect.Size = new System.Drawing.Size(110, 25);
            this.btnDbSAConnect.TabIndex = 7;
            this.btnDbSAConnect.Text = "Connect";
            this.btnDbSAConnect.UseVisualStyleBackColor = true;
            this.btnDbSAConnect.Click += new System.EventHandler(this.btnDbSAConnect_Click);
            // 
            // gbxNewDatabase
            // 
            this.gbxNewDatabase.Controls.Add(this.label15);
            this.gbxNewDatabase.Controls.Add(this.tbxDbNewName);
            this.gbxNewDatabase.Controls.Add(this.cbxDbNewUser);
            this.gbxNewDatabase.Controls.Add(this.label16);
            this.gbxNewDatabase.Controls.Add(this.tbxDbNewUsername);
            this.gbxNewDatabase.Controls.Add(this.label17);
            this.gbxNewDatabase.Controls.Add(this.tbxDbNewPassword);
            this.gbxNewDatabase.Controls.Add(this.btnGeneratePassword);
            this.gbxNewDatabase.Controls.Add(this.btnNewDbCreate);
            this.gbxNewDatabase.Enabled = false;
            this.gbxNewDatabase.Location = new System.Drawing.Point(0, 148);
            this.gbxNewDatabase.Name = "gbxNewDatabase";
            this.gbxNewDatabase.Size = new System.Drawing.Size(680, 186);
            this.gbxNewDatabase.TabIndex = 1;
            this.gbxNewDatabase.TabStop = false;
            this.gbxNewDatabase.Text = "New database";
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(12, 25);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(115, 20);
            this.label15.TabIndex = 0;
            this.label15.Text = "Database name:";
            // 
            // tbxDbNewName
            // 
            this.tbxDbNewName.Location = new System.Drawing.Point(130, 22);
            this.tbxDbNewName.Name = "tbxDbNewName";
            this.tbxDbNewName.Size = new System.Drawing.Size(300, 20);
            this.tbxDbNewName.TabIndex = 1;
            this.tbxDbNewName.TextChanged += new System.EventHandler(this.newDbInfoChanged);
            // 
            // cbxDbNewUser
            // 
            this.cbxDbNewUser.Checked = true;
            this.cbxDbNewUser.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxDbNewUser.Location = new System.Drawing.Point(130, 48);
            this.cbxDbNewUser.Name = "cbxDbNewUser";
            this.cbxDbNewUser.Size = new System.Drawing.Size(300, 22);
            this.cbxDbNewUser.TabIndex = 2;
            this.cbxDbNewUser.Text = "Create the login on the server";
            this.cbxDbNewUser.UseVisualStyleBackColor = true;
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(12, 77);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(115, 20);
            this.label16.TabIndex = 3;
            this.label16.Text = "User name:";
            // 
            // tbxDbNewUsername
            // 
            this.tbxDbNewUsername.Location = new System.Drawing.Point(130, 74);
            this.tbxDbNewUsername.Name = "tbxDbNewUsername";
            this.tbxDbNewUsername.Size = new System.Drawing.Size(300, 20);
            this.tbxDbNewUsername.TabIndex = 4;
            this.tbxDbNewUsername.TextChanged += new System.EventHandler(this.newDbInfoChanged);
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(12, 105);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(115, 20);
            this.label17.TabIndex = 5;
            this.label17.Text = "Password:";
            // 
            // tbxDbNewPassword
            // 
            this.tbxDbNewPassword.Location = new System.Drawing.Point(130, 102);
            this.tbxDbNewPassword.Name = "tbxDbNewPassword";
            this.tbxDbNewPassword.PasswordChar = '*';
            this.tbxDbNewPassword.Size = new System.Drawing.Size(300, 20);
            this.tbxDbNewPassword.TabIndex = 6;
            this.tbxDbNewPassword.TextChanged += new System.EventHandler(this.newDbInfoChanged);
            // 
            // btnGeneratePassword
            // 
            this.btnGeneratePassword.Location = new System.Drawing.Point(446, 100);
            this.btnGeneratePassword.Name = "btnGeneratePassword";
            this.btnGeneratePassword.Size = new System.Drawing.Size(110, 25);
            this.btnGeneratePassword.TabIndex = 7;
            this.btnGeneratePassword.Text = "Generate";
            this.btnGeneratePassword.UseVisualStyleBackColor = true;
            this.btnGeneratePassword.Click += new System.EventHandler(this.btnGeneratePassword_Click);
            // 
            // btnNewDbCreate
            // 
            this.btnNewDbCreate.Enabled = false;
            this.btnNewDbCreate.Location = new System.Drawing.Point(130, 140);
            this.btnNewDbCreate.Name = "btnNewDbCreate";
            this.btnNewDbCreate.Size = new System.Drawing.Size(140, 25);
            this.btnNewDbCreate.TabIndex = 8;
            this.btnNewDbCreate.Text = "Create database";
            this.btnNewDbCreate.UseVisualStyleBackColor = true;
            this.btnNewDbCreate.Click += new System.EventHandler(this.btnNewDbCreate_Click);
            // 
            // tabInstall
            // 
            this.tabInstall.Controls.Add(this.lblInstallStatus);
            this.tabInstall.Controls.Add(this.installProgress);
            this.tabInstall.Controls.Add(this.tbxInstallError);
            this.tabInstall.Location = new System.Drawing.Point(0, 0);
            this.tabInstall.Name = "tabInstall";
            this.tabInstall.Size = new System.Drawing.Size(704, 358);
            this.tabInstall.TabIndex = 7;
            this.tabInstall.Text = "Install";
            this.tabInstall.UseVisualStyleBackColor = true;
            // 
            // lblInstallStatus
            // 
            this.lblInstallStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInstallStatus.Location = new System.Drawing.Point(20, 20);
            this.lblInstallStatus.Name = "lblInstallStatus";
            this.lblInstallStatus.Size = new System.Drawing.Size(664, 24);
            this.lblInstallStatus.TabIndex = 0;
            // 
            // installProgress
            // 
            this.installProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.installProgress.Location = new System.Drawing.Point(20, 50);
            this.installProgress.Name = "installProgress";
            this.installProgress.Size = new System.Drawing.Size(664, 23);
            this.installProgress.TabIndex = 1;
            // 
            // tbxInstallError
            // 
            this.tbxInstallError.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxInstallError.Location = new System.Drawing.Point(20, 86);
            this.tbxInstallError.Multiline = true;
            this.tbxInstallError.Name = "tbxInstallError";
            this.tbxInstallError.ReadOnly = true;
            this.tbxInstallError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbxInstallError.Size = new System.Drawing.Size(664, 258);
            this.tbxInstallError.TabIndex = 2;
            this.tbxInstallError.WordWrap = false;
            // 
            // tabComplete
            // 
            this.tabComplete.Controls.Add(this.lblCompleted);
            this.tabComplete.Controls.Add(this.lblLogInfo);
            this.tabComplete.Location = new System.Drawing.Point(0, 0);
            this.tabComplete.Name = "tabComplete";
            this.tabComplete.Size = new System.Drawing.Size(704, 358);
            this.tabComplete.TabIndex = 8;
            this.tabComplete.Text = "Complete";
            this.tabComplete.UseVisualStyleBackColor = true;
            // 
            // lblCompleted
            // 
            this.lblCompleted.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCompleted.Location = new System.Drawing.Point(20, 20);
            this.lblCompleted.Name = "lblCompleted";
            this.lblCompleted.Size = new System.Drawing.Size(664, 24);
            this.lblCompleted.TabIndex = 0;
            this.lblCompleted.Text = "Setup has finished. The log of this run was written to:";
            // 
            // lblLogInfo
            // 
            this.lblLogInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLogInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblLogInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.lblLogInfo.ForeColor = System.Drawing.Color.Blue;
            this.lblLogInfo.Location = new System.Drawing.Point(20, 48);
            this.lblLogInfo.Name = "lblLogInfo";
            this.lblLogInfo.Size = new System.Drawing.Size(664, 40);
            this.lblLogInfo.TabIndex = 1;
            this.lblLogInfo.Click += new System.EventHandler(this.lblLogInfo_Click);
            // 
            // tabProperties
            // 
            this.tabProperties.Controls.Add(this.installProperties);
            this.tabProperties.Location = new System.Drawing.Point(0, 0);
            this.tabProperties.Name = "tabProperties";
            this.tabProperties.Size = new System.Drawing.Size(704, 358);
            this.tabProperties.TabIndex = 9;
            this.tabProperties.Text = "Properties";
            this.tabProperties.UseVisualStyleBackColor = true;
            // 
            // installProperties
            // 
            this.installProperties.AutoScroll = true;
            this.installProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.installProperties.Name = "installProperties";
            this.installProperties.Padding = new System.Windows.Forms.Padding(12);
            this.installProperties.TabIndex = 0;
            this.installProperties.WrapContents = false;
            // 
            // tabSelectUpdate
            // 
            this.tabSelectUpdate.Controls.Add(this.lblUpgradeInstance);
            this.tabSelectUpdate.Controls.Add(this.ddlUpdateInstance);
            this.tabSelectUpdate.Controls.Add(this.lblUpdateIPath);
            this.tabSelectUpdate.Controls.Add(this.lblUInstallPath);
            this.tabSelectUpdate.Controls.Add(this.lblUVersionLabel);
            this.tabSelectUpdate.Controls.Add(this.lblUVersion);
            this.tabSelectUpdate.Controls.Add(this.lblUSites);
            this.tabSelectUpdate.Controls.Add(this.lbxUSites);
            this.tabSelectUpdate.Location = new System.Drawing.Point(0, 0);
            this.tabSelectUpdate.Name = "tabSelectUpdate";
            this.tabSelectUpdate.Size = new System.Drawing.Size(704, 358);
            this.tabSelectUpdate.TabIndex = 10;
            this.tabSelectUpdate.Text = "Update";
            this.tabSelectUpdate.UseVisualStyleBackColor = true;
            // 
            // lblUpgradeInstance
            // 
            this.lblUpgradeInstance.Location = new System.Drawing.Point(20, 23);
            this.lblUpgradeInstance.Name = "lblUpgradeInstance";
            this.lblUpgradeInstance.Size = new System.Drawing.Size(120, 20);
            this.lblUpgradeInstance.TabIndex = 0;
            this.lblUpgradeInstance.Text = "Installation:";
            // 
            // ddlUpdateInstance
            // 
            this.ddlUpdateInstance.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ddlUpdateInstance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlUpdateInstance.Location = new System.Drawing.Point(140, 20);
            this.ddlUpdateInstance.Name = "ddlUpdateInstance";
            this.ddlUpdateInstance.Size = new System.Drawing.Size(544, 21);
            this.ddlUpdateInstance.TabIndex = 1;
            this.ddlUpdateInstance.SelectedIndexChanged += new System.EventHandler(this.ddlUpdateInstance_SelectedIndexChanged);
            // 
            // lblUpdateIPath
            // 
            this.lblUpdateIPath.Location = new System.Drawing.Point(20, 52);
            this.lblUpdateIPath.Name = "lblUpdateIPath";
            this.lblUpdateIPath.Size = new System.Drawing.Size(120, 20);
            this.lblUpdateIPath.TabIndex = 2;
            this.lblUpdateIPath.Text = "Install path:";
            // 
            // lblUInstallPath
            // 
            this.lblUInstallPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUInstallPath.Location = new System.Drawing.Point(140, 52);
            this.lblUInstallPath.Name = "lblUInstallPath";
            this.lblUInstallPath.Size = new System.Drawing.Size(544, 20);
            this.lblUInstallPath.TabIndex = 3;
            // 
            // lblUVersionLabel
            // 
            this.lblUVersionLabel.Location = new System.Drawing.Point(20, 76);
            this.lblUVersionLabel.Name = "lblUVersionLabel";
            this.lblUVersionLabel.Size = new System.Drawing.Size(120, 20);
            this.lblUVersionLabel.TabIndex = 4;
            this.lblUVersionLabel.Text = "Version:";
            // 
            // lblUVersion
            // 
            this.lblUVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUVersion.Location = new System.Drawing.Point(140, 76);
            this.lblUVersion.Name = "lblUVersion";
            this.lblUVersion.Size = new System.Drawing.Size(544, 20);
            this.lblUVersion.TabIndex = 5;
            // 
            // lblUSites
            // 
            this.lblUSites.Location = new System.Drawing.Point(20, 104);
            this.lblUSites.Name = "lblUSites";
            this.lblUSites.Size = new System.Drawing.Size(300, 20);
            this.lblUSites.TabIndex = 6;
            this.lblUSites.Text = "Sites to update:";
            // 
            // lbxUSites
            // 
            this.lbxUSites.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbxUSites.CheckBoxes = true;
            this.lbxUSites.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader7,
            this.columnHeader8});
            this.lbxUSites.FullRowSelect = true;
            this.lbxUSites.HideSelection = false;
            this.lbxUSites.Location = new System.Drawing.Point(20, 126);
            this.lbxUSites.Name = "lbxUSites";
            this.lbxUSites.Size = new System.Drawing.Size(664, 220);
            this.lbxUSites.TabIndex = 7;
            this.lbxUSites.UseCompatibleStateImageBehavior = false;
            this.lbxUSites.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Site";
            this.columnHeader7.Width = 440;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Installed version";
            this.columnHeader8.Width = 200;
            // 
            // tabUpdating
            // 
            this.tabUpdating.Controls.Add(this.lblUpdateStatus);
            this.tabUpdating.Controls.Add(this.updateProgress);
            this.tabUpdating.Controls.Add(this.tbxUpdateError);
            this.tabUpdating.Location = new System.Drawing.Point(0, 0);
            this.tabUpdating.Name = "tabUpdating";
            this.tabUpdating.Size = new System.Drawing.Size(704, 358);
            this.tabUpdating.TabIndex = 11;
            this.tabUpdating.Text = "Updating";
            this.tabUpdating.UseVisualStyleBackColor = true;
            // 
            // lblUpdateStatus
            // 
            this.lblUpdateStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUpdateStatus.Location = new System.Drawing.Point(20, 20);
            this.lblUpdateStatus.Name = "lblUpdateStatus";
            this.lblUpdateStatus.Size = new System.Drawing.Size(664, 24);
            this.lblUpdateStatus.TabIndex = 0;
            // 
            // updateProgress
            // 
            this.updateProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.updateProgress.Location = new System.Drawing.Point(20, 50);
            this.updateProgress.Name = "updateProgress";
            this.updateProgress.Size = new System.Drawing.Size(664, 23);
            this.updateProgress.TabIndex = 1;
            // 
            // tbxUpdateError
            // 
            this.tbxUpdateError.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxUpdateError.Location = new System.Drawing.Point(20, 86);
            this.tbxUpdateError.Multiline = true;
            this.tbxUpdateError.Name = "tbxUpdateError";
            this.tbxUpdateError.ReadOnly = true;
            this.tbxUpdateError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbxUpdateError.Size = new System.Drawing.Size(664, 258);
            this.tbxUpdateError.TabIndex = 2;
            this.tbxUpdateError.WordWrap = false;
            // 
            // tabRepair
            // 
            this.tabRepair.Controls.Add(this.label21);
            this.tabRepair.Controls.Add(this.ddlRepairInstallation);
            this.tabRepair.Controls.Add(this.lblRepairVersion);
            this.tabRepair.Controls.Add(this.label22);
            this.tabRepair.Controls.Add(this.lvRepairInstances);
            this.tabRepair.Location = new System.Drawing.Point(0, 0);
            this.tabRepair.Name = "tabRepair";
            this.tabRepair.Size = new System.Drawing.Size(704, 358);
            this.tabRepair.TabIndex = 12;
            this.tabRepair.Text = "Repair";
            this.tabRepair.UseVisualStyleBackColor = true;
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(20, 23);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(120, 20);
            this.label21.TabIndex = 0;
            this.label21.Text = "Installation:";
            // 
            // ddlRepairInstallation
            // 
            this.ddlRepairInstallation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ddlRepairInstallation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlRepairInstallation.Location = new System.Drawing.Point(140, 20);
            this.ddlRepairInstallation.Name = "ddlRepairInstallation";
            this.ddlRepairInstallation.Size = new System.Drawing.Size(544, 21);
            this.ddlRepairInstallation.TabIndex = 1;
            this.ddlRepairInstallation.SelectedIndexChanged += new System.EventHandler(this.ddlRepairInstallation_SelectedIndexChanged);
            // 
            // lblRepairVersion
            // 
            this.lblRepairVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRepairVersion.Location = new System.Drawing.Point(140, 50);
            this.lblRepairVersion.Name = "lblRepairVersion";
            this.lblRepairVersion.Size = new System.Drawing.Size(544, 20);
            this.lblRepairVersion.TabIndex = 2;
            // 
            // label22
            // 
            this.label22.Location = new System.Drawing.Point(20, 80);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(664, 20);
            this.label22.TabIndex = 3;
            this.label22.Text = "Sites to repair (\"Change\" sets another database for a site):";
            // 
            // lvRepairInstances
            // 
            this.lvRepairInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvRepairInstances.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.lvRepairInstances.FullRowSelect = true;
            this.lvRepairInstances.Location = new System.Drawing.Point(20, 102);
            this.lvRepairInstances.Name = "lvRepairInstances";
            this.lvRepairInstances.Size = new System.Drawing.Size(664, 244);
            this.lvRepairInstances.TabIndex = 4;
            this.lvRepairInstances.UseCompatibleStateImageBehavior = false;
            this.lvRepairInstances.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Site";
            this.columnHeader3.Width = 520;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Database";
            this.columnHeader4.Width = 120;
            // 
            // tabRemove
            // 
            this.tabRemove.Controls.Add(this.label23);
            this.tabRemove.Controls.Add(this.ddlRemoveInstallation);
            this.tabRemove.Controls.Add(this.label24);
            this.tabRemove.Controls.Add(this.lvRemoveInstances);
            this.tabRemove.Controls.Add(this.cbxRemKeepFiles);
            this.tabRemove.Controls.Add(this.cbxRemKeepDb);
            this.tabRemove.Location = new System.Drawing.Point(0, 0);
            this.tabRemove.Name = "tabRemove";
            this.tabRemove.Size = new System.Drawing.Size(704, 358);
            this.tabRemove.TabIndex = 13;
            this.tabRemove.Text = "Remove";
            this.tabRemove.UseVisualStyleBackColor = true;
            // 
            // label23
            // 
            this.label23.Location = new System.Drawing.Point(20, 23);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(120, 20);
            this.label23.TabIndex = 0;
            this.label23.Text = "Installation:";
            // 
            // ddlRemoveInstallation
            // 
            this.ddlRemoveInstallation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ddlRemoveInstallation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlRemoveInstallation.Location = new System.Drawing.Point(140, 20);
            this.ddlRemoveInstallation.Name = "ddlRemoveInstallation";
            this.ddlRemoveInstallation.Size = new System.Drawing.Size(544, 21);
            this.ddlRemoveInstallation.TabIndex = 1;
            this.ddlRemoveInstallation.SelectedIndexChanged += new System.EventHandler(this.ddlRemoveInstallation_SelectedIndexChanged);
            // 
            // label24
            // 
            this.label24.Location = new System.Drawing.Point(20, 54);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(664, 20);
            this.label24.TabIndex = 2;
            this.label24.Text = "Instances to remove:";
            // 
            // lvRemoveInstances
            // 
            this.lvRemoveInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvRemoveInstances.CheckBoxes = true;
            this.lvRemoveInstances.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6});
            this.lvRemoveInstances.FullRowSelect = true;
            this.lvRemoveInstances.Location = new System.Drawing.Point(20, 76);
            this.lvRemoveInstances.Name = "lvRemoveInstances";
            this.lvRemoveInstances.Size = new System.Drawing.Size(664, 214);
            this.lvRemoveInstances.TabIndex = 3;
            this.lvRemoveInstances.UseCompatibleStateImageBehavior = false;
            this.lvRemoveInstances.View = System.Windows.Forms.View.Details;
            this.lvRemoveInstances.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvRemoveInstances_ItemChecked);
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Site";
            this.columnHeader5.Width = 330;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Instance";
            this.columnHeader6.Width = 310;
            // 
            // cbxRemKeepFiles
            // 
            this.cbxRemKeepFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbxRemKeepFiles.Checked = true;
            this.cbxRemKeepFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxRemKeepFiles.Location = new System.Drawing.Point(20, 298);
            this.cbxRemKeepFiles.Name = "cbxRemKeepFiles";
            this.cbxRemKeepFiles.Size = new System.Drawing.Size(300, 22);
            this.cbxRemKeepFiles.TabIndex = 4;
            this.cbxRemKeepFiles.Text = "Keep the site files";
            this.cbxRemKeepFiles.UseVisualStyleBackColor = true;
            // 
            // cbxRemKeepDb
            // 
            this.cbxRemKeepDb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbxRemKeepDb.Checked = true;
            this.cbxRemKeepDb.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxRemKeepDb.Location = new System.Drawing.Point(20, 322);
            this.cbxRemKeepDb.Name = "cbxRemKeepDb";
            this.cbxRemKeepDb.Size = new System.Drawing.Size(300, 22);
            this.cbxRemKeepDb.TabIndex = 5;
            this.cbxRemKeepDb.Text = "Keep the site databases";
            this.cbxRemKeepDb.UseVisualStyleBackColor = true;
            // 
            // tabRemoving
            // 
            this.tabRemoving.Controls.Add(this.label26);
            this.tabRemoving.Controls.Add(this.tbxRemovingError);
            this.tabRemoving.Location = new System.Drawing.Point(0, 0);
            this.tabRemoving.Name = "tabRemoving";
            this.tabRemoving.Size = new System.Drawing.Size(704, 358);
            this.tabRemoving.TabIndex = 14;
            this.tabRemoving.Text = "Removing";
            this.tabRemoving.UseVisualStyleBackColor = true;
            // 
            // label26
            // 
            this.label26.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label26.Location = new System.Drawing.Point(20, 20);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(664, 24);
            this.label26.TabIndex = 0;
            this.label26.Text = "Removing...";
            // 
            // tbxRemovingError
            // 
            this.tbxRemovingError.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxRemovingError.Location = new System.Drawing.Point(20, 50);
            this.tbxRemovingError.Multiline = true;
            this.tbxRemovingError.Name = "tbxRemovingError";
            this.tbxRemovingError.ReadOnly = true;
            this.tbxRemovingError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbxRemovingError.Size = new System.Drawing.Size(664, 294);
            this.tbxRemovingError.TabIndex = 1;
            this.tbxRemovingError.WordWrap = false;
            // 
            // tabEULA
            // 
            this.tabEULA.Controls.Add(this.tbxEULA);
            this.tabEULA.Controls.Add(this.cbxReadEULA);
            this.tabEULA.Location = new System.Drawing.Point(0, 0);
            this.tabEULA.Name = "tabEULA";
            this.tabEULA.Size = new System.Drawing.Size(704, 358);
            this.tabEULA.TabIndex = 15;
            this.tabEULA.Text = "License";
            this.tabEULA.UseVisualStyleBackColor = true;
            // 
            // tbxEULA
            // 
            this.tbxEULA.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxEULA.BackColor = System.Drawing.SystemColors.Window;
            this.tbxEULA.Location = new System.Drawing.Point(12, 12);
            this.tbxEULA.Multiline = true;
            this.tbxEULA.Name = "tbxEULA";
            this.tbxEULA.ReadOnly = true;
            this.tbxEULA.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbxEULA.Size = new System.Drawing.Size(680, 304);
            this.tbxEULA.TabIndex = 0;
            // 
            // cbxReadEULA
            // 
            this.cbxReadEULA.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxReadEULA.Location = new System.Drawing.Point(12, 324);
            this.cbxReadEULA.Name = "cbxReadEULA";
            this.cbxReadEULA.Size = new System.Drawing.Size(680, 22);
            this.cbxReadEULA.TabIndex = 1;
            this.cbxReadEULA.Text = "I have read and accept the license agreement";
            this.cbxReadEULA.UseVisualStyleBackColor = true;
            this.cbxReadEULA.CheckedChanged += new System.EventHandler(this.cbxReadEULA_CheckedChanged);
            // 
            // tabUpgrade
            // 
            this.tabUpgrade.Location = new System.Drawing.Point(0, 0);
            this.tabUpgrade.Name = "tabUpgrade";
            this.tabUpgrade.Size = new System.Drawing.Size(704, 358);
            this.tabUpgrade.TabIndex = 16;
            this.tabUpgrade.Text = "Upgrade";
            this.tabUpgrade.UseVisualStyleBackColor = true;
            // 
            // btnBack
            // 
            this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBack.Enabled = false;
            this.btnBack.Location = new System.Drawing.Point(424, 432);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(84, 28);
            this.btnBack.TabIndex = 2;
            this.btnBack.Text = "< Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Enabled = false;
            this.btnNext.Location = new System.Drawing.Point(514, 432);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(84, 28);
            this.btnNext.TabIndex = 3;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(608, 432);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(84, 28);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // verifyFilesWorker
            // 
            this.verifyFilesWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.verifyFilesWorker_DoWork);
            // 
            // installWorker
            // 
            this.installWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.installWorker_DoWork);
            // 
            // updateWorker
            // 
            this.updateWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.updateWorker_DoWork);
            // 
            // removeWorker
            // 
            this.removeWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.removeWorker_DoWork);
            // 
            // upgradeWorker
            // 
            this.upgradeWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.upgradeWorker_DoWork);
            // 
            // timerInsertDbData
            // 
            this.timerInsertDbData.Interval = 500;
            this.timerInsertDbData.Tick += new System.EventHandler(this.timerInsertDbData_Tick);
            // 
            // SetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(704, 472);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tabWizard);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnCancel);
            this.KeyPreview = true;
            this.Name = "SetupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Artisan Installer";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SetupForm_KeyDown);
            this.panel1.ResumeLayout(false);
            this.tabWizard.ResumeLayout(false);
            this.tabSelectApp.ResumeLayout(false);
            this.tabSelectApp.PerformLayout();
            this.tabMode.ResumeLayout(false);
            this.tabOptions.ResumeLayout(false);
            this.tabVerifyFiles.ResumeLayout(false);
            this.tabInstallTarget.ResumeLayout(false);
            this.tabInstallTarget.PerformLayout();
            this.tabDatabase.ResumeLayout(false);
            this.pnlNewDb.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.gbxNewDatabase.ResumeLayout(false);
            this.gbxNewDatabase.PerformLayout();
            this.tabInstall.ResumeLayout(false);
            this.tabInstall.PerformLayout();
            this.tabComplete.ResumeLayout(false);
            this.tabProperties.ResumeLayout(false);
            this.tabSelectUpdate.ResumeLayout(false);
            this.tabUpdating.ResumeLayout(false);
            this.tabUpdating.PerformLayout();
            this.tabRepair.ResumeLayout(false);
            this.tabRemove.ResumeLayout(false);
            this.tabRemoving.ResumeLayout(false);
            this.tabRemoving.PerformLayout();
            this.tabEULA.ResumeLayout(false);
            this.tabEULA.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
