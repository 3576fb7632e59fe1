namespace Extractor
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.tblComponents = new System.Windows.Forms.TableLayoutPanel();
            this.chkVerbose = new System.Windows.Forms.CheckBox();
            this.pnlComponents = new System.Windows.Forms.Panel();
            this.optAllUsers = new System.Windows.Forms.RadioButton();
            this.optThisUser = new System.Windows.Forms.RadioButton();
            this.lblProcessAsUser = new System.Windows.Forms.Label();
            this.cmdNext = new System.Windows.Forms.Button();
            this.tblMain = new System.Windows.Forms.TableLayoutPanel();
            this.cmdBack = new System.Windows.Forms.Button();
            this.pnlWizard = new System.Windows.Forms.Panel();
            this.tblInstallDirection = new System.Windows.Forms.TableLayoutPanel();
            this.optInstall = new System.Windows.Forms.RadioButton();
            this.optUninstall = new System.Windows.Forms.RadioButton();
            this.lstInstalls = new System.Windows.Forms.ListBox();
            this.lblSelectPreviousInstall = new System.Windows.Forms.Label();
            this.tblInstallPath = new System.Windows.Forms.TableLayoutPanel();
            this.txtInstallLocation = new System.Windows.Forms.TextBox();
            this.cmdPathBrowse = new System.Windows.Forms.Button();
            this.lblInstallPath = new System.Windows.Forms.Label();
            this.lblPathPrompt = new System.Windows.Forms.Label();
            this.tblShortcuts = new System.Windows.Forms.TableLayoutPanel();
            this.chkShortcutMenu = new System.Windows.Forms.CheckBox();
            this.lblCreateShortcutsPrompt = new System.Windows.Forms.Label();
            this.chkShortcutDesktop = new System.Windows.Forms.CheckBox();
            this.chkShortcutQuick = new System.Windows.Forms.CheckBox();
            this.tblSummary = new System.Windows.Forms.TableLayoutPanel();
            this.lblSummary = new System.Windows.Forms.Label();
            this.lstSummary = new System.Windows.Forms.ListBox();
            this.progBar = new System.Windows.Forms.ProgressBar();
            this.pnlBanner = new System.Windows.Forms.Panel();
            this.lblInstallBanner = new System.Windows.Forms.Label();
            this.picBanner = new System.Windows.Forms.PictureBox();
            this.pnlGuide = new System.Windows.Forms.Panel();
            this.lblGuide = new System.Windows.Forms.Label();
            this.dlgFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tblComponents.SuspendLayout();
            this.tblMain.SuspendLayout();
            this.pnlWizard.SuspendLayout();
            this.tblInstallDirection.SuspendLayout();
            this.tblInstallPath.SuspendLayout();
            this.tblShortcuts.SuspendLayout();
            this.tblSummary.SuspendLayout();
            this.pnlBanner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBanner)).BeginInit();
            this.pnlGuide.SuspendLayout();
            this.SuspendLayout();
            // 
            // tblComponents
            // 
            this.tblComponents.AutoSize = true;
            this.tblComponents.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblComponents.ColumnCount = 2;
            this.tblComponents.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblComponents.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblComponents.Controls.Add(this.chkVerbose, 0, 7);
            this.tblComponents.Controls.Add(this.pnlComponents, 0, 1);
            this.tblComponents.Controls.Add(this.optAllUsers, 1, 5);
            this.tblComponents.Controls.Add(this.optThisUser, 1, 6);
            this.tblComponents.Controls.Add(this.lblProcessAsUser, 0, 4);
            this.tblComponents.Location = new System.Drawing.Point(12, 18);
            this.tblComponents.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.tblComponents.Name = "tblComponents";
            this.tblComponents.RowCount = 7;
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblComponents.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblComponents.Size = new System.Drawing.Size(226, 165);
            this.tblComponents.TabIndex = 0;
            // 
            // chkVerbose
            // 
            this.chkVerbose.AutoSize = true;
            this.tblComponents.SetColumnSpan(this.chkVerbose, 2);
            this.chkVerbose.Font = new System.Drawing.Font("Tahoma", 9F);
            this.chkVerbose.ForeColor = System.Drawing.SystemColors.GrayText;
            this.chkVerbose.Location = new System.Drawing.Point(3, 144);
            this.chkVerbose.Name = "chkVerbose";
            this.chkVerbose.Size = new System.Drawing.Size(220, 18);
            this.chkVerbose.TabIndex = 5;
            this.chkVerbose.Text = "Verbose install (not recommended)";
            this.chkVerbose.UseVisualStyleBackColor = true;
            // 
            // pnlComponents
            // 
            this.pnlComponents.AutoSize = true;
            this.tblComponents.SetColumnSpan(this.pnlComponents, 2);
            this.pnlComponents.Location = new System.Drawing.Point(3, 27);
            this.pnlComponents.MinimumSize = new System.Drawing.Size(220, 25);
            this.pnlComponents.Name = "pnlComponents";
            this.pnlComponents.Size = new System.Drawing.Size(220, 25);
            this.pnlComponents.TabIndex = 6;
            // 
            // optAllUsers
            // 
            this.optAllUsers.AutoCheck = false;
            this.optAllUsers.AutoSize = true;
            this.optAllUsers.Checked = true;
            this.optAllUsers.Location = new System.Drawing.Point(54, 98);
            this.optAllUsers.Name = "optAllUsers";
            this.optAllUsers.Size = new System.Drawing.Size(169, 17);
            this.optAllUsers.TabIndex = 7;
            this.optAllUsers.TabStop = true;
            this.optAllUsers.Text = "All users (requires admin rights)";
            this.optAllUsers.UseVisualStyleBackColor = true;
            this.optAllUsers.Click += new System.EventHandler(this.optAllUsers_Click);
            // 
            // optThisUser
            // 
            this.optThisUser.AutoCheck = false;
            this.optThisUser.AutoSize = true;
            this.optThisUser.Location = new System.Drawing.Point(54, 121);
            this.optThisUser.Name = "optThisUser";
            this.optThisUser.Size = new System.Drawing.Size(90, 17);
            this.optThisUser.TabIndex = 8;
            this.optThisUser.TabStop = true;
            this.optThisUser.Text = "This user only";
            this.optThisUser.UseVisualStyleBackColor = true;
            this.optThisUser.Click += new System.EventHandler(this.optAllUsers_Click);
            // 
            // lblProcessAsUser
            // 
            this.lblProcessAsUser.AutoSize = true;
            this.tblComponents.SetColumnSpan(this.lblProcessAsUser, 2);
            this.lblProcessAsUser.Location = new System.Drawing.Point(3, 75);
            this.lblProcessAsUser.Name = "lblProcessAsUser";
            this.lblProcessAsUser.Size = new System.Drawing.Size(96, 13);
            this.lblProcessAsUser.TabIndex = 9;
            this.lblProcessAsUser.Text = "Make changes for:";
            // 
            // cmdNext
            // 
            this.cmdNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdNext.Font = new System.Drawing.Font("Tahoma", 9F);
            this.cmdNext.Location = new System.Drawing.Point(456, 450);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.Size = new System.Drawing.Size(75, 23);
            this.cmdNext.TabIndex = 4;
            this.cmdNext.Text = "Next >>";
            this.cmdNext.UseVisualStyleBackColor = true;
            this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
            // 
            // tblMain
            // 
            this.tblMain.AutoSize = true;
            this.tblMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblMain.ColumnCount = 3;
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblMain.Controls.Add(this.cmdBack, 1, 3);
            this.tblMain.Controls.Add(this.cmdNext, 2, 3);
            this.tblMain.Controls.Add(this.pnlWizard, 0, 2);
            this.tblMain.Controls.Add(this.pnlBanner, 0, 0);
            this.tblMain.Controls.Add(this.pnlGuide, 0, 1);
            this.tblMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblMain.Location = new System.Drawing.Point(0, 0);
            this.tblMain.Margin = new System.Windows.Forms.Padding(10);
            this.tblMain.Name = "tblMain";
            this.tblMain.RowCount = 4;
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblMain.Size = new System.Drawing.Size(534, 476);
            this.tblMain.TabIndex = 1;
            // 
            // cmdBack
            // 
            this.cmdBack.Font = new System.Drawing.Font("Tahoma", 9F);
            this.cmdBack.Location = new System.Drawing.Point(361, 450);
            this.cmdBack.Name = "cmdBack";
            this.cmdBack.Size = new System.Drawing.Size(89, 23);
            this.cmdBack.TabIndex = 6;
            this.cmdBack.Text = "<< Back";
            this.cmdBack.UseVisualStyleBackColor = true;
            this.cmdBack.Visible = false;
            this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
            // 
            // pnlWizard
            // 
            this.pnlWizard.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlWizard.AutoSize = true;
            this.pnlWizard.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlWizard.BackColor = System.Drawing.SystemColors.Window;
            this.pnlWizard.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tblMain.SetColumnSpan(this.pnlWizard, 3);
            this.pnlWizard.Controls.Add(this.tblSummary);
            this.pnlWizard.Controls.Add(this.tblInstallDirection);
            this.pnlWizard.Controls.Add(this.tblComponents);
            this.pnlWizard.Controls.Add(this.tblInstallPath);
            this.pnlWizard.Controls.Add(this.tblShortcuts);
            this.pnlWizard.Location = new System.Drawing.Point(0, 114);
            this.pnlWizard.Margin = new System.Windows.Forms.Padding(0);
            this.pnlWizard.MinimumSize = new System.Drawing.Size(450, 300);
            this.pnlWizard.Name = "pnlWizard";
            this.pnlWizard.Size = new System.Drawing.Size(534, 333);
            this.pnlWizard.TabIndex = 5;
            // 
            // tblInstallDirection
            // 
            this.tblInstallDirection.AutoSize = true;
            this.tblInstallDirection.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblInstallDirection.ColumnCount = 2;
            this.tblInstallDirection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInstallDirection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInstallDirection.Controls.Add(this.optInstall, 0, 0);
            this.tblInstallDirection.Controls.Add(this.optUninstall, 1, 0);
            this.tblInstallDirection.Controls.Add(this.lstInstalls, 0, 2);
            this.tblInstallDirection.Controls.Add(this.lblSelectPreviousInstall, 0, 1);
            this.tblInstallDirection.Location = new System.Drawing.Point(40, 25);
            this.tblInstallDirection.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.tblInstallDirection.Name = "tblInstallDirection";
            this.tblInstallDirection.RowCount = 3;
            this.tblInstallDirection.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInstallDirection.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInstallDirection.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInstallDirection.Size = new System.Drawing.Size(480, 86);
            this.tblInstallDirection.TabIndex = 6;
            // 
            // optInstall
            // 
            this.optInstall.AutoSize = true;
            this.optInstall.Checked = true;
            this.optInstall.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.optInstall.Location = new System.Drawing.Point(3, 3);
            this.optInstall.Name = "optInstall";
            this.optInstall.Size = new System.Drawing.Size(63, 18);
            this.optInstall.TabIndex = 0;
            this.optInstall.TabStop = true;
            this.optInstall.Text = "Install";
            this.optInstall.UseVisualStyleBackColor = true;
            this.optInstall.CheckedChanged += new System.EventHandler(this.optInstall_CheckedChanged);
            // 
            // optUninstall
            // 
            this.optUninstall.AutoSize = true;
            this.optUninstall.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.optUninstall.Location = new System.Drawing.Point(112, 3);
            this.optUninstall.Name = "optUninstall";
            this.optUninstall.Size = new System.Drawing.Size(133, 18);
            this.optUninstall.TabIndex = 4;
            this.optUninstall.Text = "Uninstall/Cleanup";
            this.optUninstall.UseVisualStyleBackColor = true;
            this.optUninstall.CheckedChanged += new System.EventHandler(this.optInstall_CheckedChanged);
            // 
            // lstInstalls
            // 
            this.tblInstallDirection.SetColumnSpan(this.lstInstalls, 2);
            this.lstInstalls.FormattingEnabled = true;
            this.lstInstalls.Location = new System.Drawing.Point(3, 40);
            this.lstInstalls.Name = "lstInstalls";
            this.lstInstalls.Size = new System.Drawing.Size(474, 43);
            this.lstInstalls.TabIndex = 10;
            // 
            // lblSelectPreviousInstall
            // 
            this.lblSelectPreviousInstall.AutoSize = true;
            this.lblSelectPreviousInstall.Location = new System.Drawing.Point(3, 24);
            this.lblSelectPreviousInstall.Name = "lblSelectPreviousInstall";
            this.lblSelectPreviousInstall.Size = new System.Drawing.Size(103, 13);
            this.lblSelectPreviousInstall.TabIndex = 11;
            this.lblSelectPreviousInstall.Text = "Existing installations:";
            // 
            // tblInstallPath
            // 
            this.tblInstallPath.AutoSize = true;
            this.tblInstallPath.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblInstallPath.ColumnCount = 3;
            this.tblInstallPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInstallPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInstallPath.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblInstallPath.Controls.Add(this.txtInstallLocation, 1, 1);
            this.tblInstallPath.Controls.Add(this.cmdPathBrowse, 2, 1);
            this.tblInstallPath.Controls.Add(this.lblInstallPath, 0, 1);
            this.tblInstallPath.Controls.Add(this.lblPathPrompt, 0, 0);
            this.tblInstallPath.Location = new System.Drawing.Point(10, 175);
            this.tblInstallPath.Name = "tblInstallPath";
            this.tblInstallPath.RowCount = 2;
            this.tblInstallPath.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblInstallPath.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblInstallPath.Size = new System.Drawing.Size(384, 49);
            this.tblInstallPath.TabIndex = 1;
            this.tblInstallPath.Visible = false;
            // 
            // txtInstallLocation
            // 
            this.txtInstallLocation.Location = new System.Drawing.Point(80, 23);
            this.txtInstallLocation.Name = "txtInstallLocation";
            this.txtInstallLocation.Size = new System.Drawing.Size(260, 20);
            this.txtInstallLocation.TabIndex = 0;
            // 
            // cmdPathBrowse
            // 
            this.cmdPathBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdPathBrowse.Location = new System.Drawing.Point(346, 23);
            this.cmdPathBrowse.Name = "cmdPathBrowse";
            this.cmdPathBrowse.Size = new System.Drawing.Size(35, 23);
            this.cmdPathBrowse.TabIndex = 1;
            this.cmdPathBrowse.Text = "...";
            this.cmdPathBrowse.UseVisualStyleBackColor = true;
            this.cmdPathBrowse.Click += new System.EventHandler(this.cmdPathBrowse_Click);
            // 
            // lblInstallPath
            // 
            this.lblInstallPath.AutoSize = true;
            this.lblInstallPath.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblInstallPath.Location = new System.Drawing.Point(3, 26);
            this.lblInstallPath.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblInstallPath.Name = "lblInstallPath";
            this.lblInstallPath.Size = new System.Drawing.Size(71, 14);
            this.lblInstallPath.TabIndex = 2;
            this.lblInstallPath.Text = "Install path:";
            // 
            // lblPathPrompt
            // 
            this.lblPathPrompt.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblPathPrompt.AutoSize = true;
            this.tblInstallPath.SetColumnSpan(this.lblPathPrompt, 3);
            this.lblPathPrompt.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblPathPrompt.Location = new System.Drawing.Point(3, 3);
            this.lblPathPrompt.Name = "lblPathPrompt";
            this.lblPathPrompt.Size = new System.Drawing.Size(251, 14);
            this.lblPathPrompt.TabIndex = 3;
            this.lblPathPrompt.Text = "Install components to the following location:";
            // 
            // tblShortcuts
            // 
            this.tblShortcuts.AutoSize = true;
            this.tblShortcuts.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblShortcuts.ColumnCount = 1;
            this.tblShortcuts.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblShortcuts.Controls.Add(this.chkShortcutMenu, 0, 1);
            this.tblShortcuts.Controls.Add(this.lblCreateShortcutsPrompt, 0, 0);
            this.tblShortcuts.Controls.Add(this.chkShortcutDesktop, 0, 2);
            this.tblShortcuts.Controls.Add(this.chkShortcutQuick, 0, 3);
            this.tblShortcuts.Location = new System.Drawing.Point(10, 234);
            this.tblShortcuts.Name = "tblShortcuts";
            this.tblShortcuts.RowCount = 6;
            this.tblShortcuts.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShortcuts.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShortcuts.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShortcuts.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShortcuts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblShortcuts.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblShortcuts.Size = new System.Drawing.Size(183, 106);
            this.tblShortcuts.TabIndex = 2;
            this.tblShortcuts.Visible = false;
            // 
            // chkShortcutMenu
            // 
            this.chkShortcutMenu.AutoSize = true;
            this.chkShortcutMenu.Font = new System.Drawing.Font("Tahoma", 9F);
            this.chkShortcutMenu.Location = new System.Drawing.Point(3, 17);
            this.chkShortcutMenu.Name = "chkShortcutMenu";
            this.chkShortcutMenu.Size = new System.Drawing.Size(138, 18);
            this.chkShortcutMenu.TabIndex = 2;
            this.chkShortcutMenu.Text = "Start menu shortcut";
            this.chkShortcutMenu.UseVisualStyleBackColor = true;
            // 
            // lblCreateShortcutsPrompt
            // 
            this.lblCreateShortcutsPrompt.AutoSize = true;
            this.lblCreateShortcutsPrompt.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblCreateShortcutsPrompt.Location = new System.Drawing.Point(3, 0);
            this.lblCreateShortcutsPrompt.Name = "lblCreateShortcutsPrompt";
            this.lblCreateShortcutsPrompt.Size = new System.Drawing.Size(177, 14);
            this.lblCreateShortcutsPrompt.TabIndex = 4;
            this.lblCreateShortcutsPrompt.Text = "Create the following shortcuts:";
            // 
            // chkShortcutDesktop
            // 
            this.chkShortcutDesktop.AutoSize = true;
            this.chkShortcutDesktop.Font = new System.Drawing.Font("Tahoma", 9F);
            this.chkShortcutDesktop.Location = new System.Drawing.Point(3, 41);
            this.chkShortcutDesktop.Name = "chkShortcutDesktop";
            this.chkShortcutDesktop.Size = new System.Drawing.Size(121, 18);
            this.chkShortcutDesktop.TabIndex = 3;
            this.chkShortcutDesktop.Text = "Desktop shortcut";
            this.chkShortcutDesktop.UseVisualStyleBackColor = true;
            // 
            // chkShortcutQuick
            // 
            this.chkShortcutQuick.AutoSize = true;
            this.chkShortcutQuick.Font = new System.Drawing.Font("Tahoma", 9F);
            this.chkShortcutQuick.Location = new System.Drawing.Point(3, 65);
            this.chkShortcutQuick.Name = "chkShortcutQuick";
            this.chkShortcutQuick.Size = new System.Drawing.Size(141, 18);
            this.chkShortcutQuick.TabIndex = 5;
            this.chkShortcutQuick.Text = "Quicklaunch shortcut";
            this.chkShortcutQuick.UseVisualStyleBackColor = true;
            // 
            // tblSummary
            // 
            this.tblSummary.AutoSize = true;
            this.tblSummary.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblSummary.ColumnCount = 1;
            this.tblSummary.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblSummary.Controls.Add(this.lblSummary, 0, 0);
            this.tblSummary.Controls.Add(this.lstSummary, 0, 1);
            this.tblSummary.Controls.Add(this.progBar, 0, 2);
            this.tblSummary.Location = new System.Drawing.Point(10, 1);
            this.tblSummary.Name = "tblSummary";
            this.tblSummary.RowCount = 3;
            this.tblSummary.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblSummary.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblSummary.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblSummary.Size = new System.Drawing.Size(510, 265);
            this.tblSummary.TabIndex = 5;
            this.tblSummary.Visible = false;
            // 
            // lblSummary
            // 
            this.lblSummary.AutoSize = true;
            this.lblSummary.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblSummary.Location = new System.Drawing.Point(3, 0);
            this.lblSummary.Name = "lblSummary";
            this.lblSummary.Size = new System.Drawing.Size(61, 14);
            this.lblSummary.TabIndex = 4;
            this.lblSummary.Text = "Summary:";
            // 
            // lstSummary
            // 
            this.lstSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstSummary.FormattingEnabled = true;
            this.lstSummary.HorizontalScrollbar = true;
            this.lstSummary.Location = new System.Drawing.Point(3, 17);
            this.lstSummary.Name = "lstSummary";
            this.lstSummary.Size = new System.Drawing.Size(504, 225);
            this.lstSummary.TabIndex = 5;
            this.lstSummary.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstSummary_KeyDown);
            // 
            // progBar
            // 
            this.progBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progBar.Location = new System.Drawing.Point(3, 248);
            this.progBar.Name = "progBar";
            this.progBar.Size = new System.Drawing.Size(504, 14);
            this.progBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progBar.TabIndex = 6;
            // 
            // pnlBanner
            // 
            this.pnlBanner.AutoSize = true;
            this.pnlBanner.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlBanner.BackColor = System.Drawing.Color.White;
            this.tblMain.SetColumnSpan(this.pnlBanner, 3);
            this.pnlBanner.Controls.Add(this.lblInstallBanner);
            this.pnlBanner.Controls.Add(this.picBanner);
            this.pnlBanner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBanner.Location = new System.Drawing.Point(0, 0);
            this.pnlBanner.Margin = new System.Windows.Forms.Padding(0);
            this.pnlBanner.Name = "pnlBanner";
            this.pnlBanner.Size = new System.Drawing.Size(534, 73);
            this.pnlBanner.TabIndex = 22;
            // 
            // lblInstallBanner
            // 
            this.lblInstallBanner.AutoSize = true;
            this.lblInstallBanner.Font = new System.Drawing.Font("Tahoma", 9F);
            this.lblInstallBanner.Location = new System.Drawing.Point(16, 18);
            this.lblInstallBanner.MaximumSize = new System.Drawing.Size(430, 0);
            this.lblInstallBanner.Name = "lblInstallBanner";
            this.lblInstallBanner.Size = new System.Drawing.Size(263, 14);
            this.lblInstallBanner.TabIndex = 22;
            this.lblInstallBanner.Text = "Welcome to the e-automate system installer...";
            // 
            // picBanner
            // 
            this.picBanner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picBanner.Image = ((System.Drawing.Image)(resources.GetObject("picBanner.Image")));
            this.picBanner.Location = new System.Drawing.Point(36, 1);
            this.picBanner.Name = "picBanner";
            this.picBanner.Size = new System.Drawing.Size(495, 69);
            this.picBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picBanner.TabIndex = 21;
            this.picBanner.TabStop = false;
            // 
            // pnlGuide
            // 
            this.pnlGuide.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlGuide.AutoSize = true;
            this.pnlGuide.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlGuide.BackColor = System.Drawing.SystemColors.Info;
            this.pnlGuide.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tblMain.SetColumnSpan(this.pnlGuide, 3);
            this.pnlGuide.Controls.Add(this.lblGuide);
            this.pnlGuide.Location = new System.Drawing.Point(3, 76);
            this.pnlGuide.Name = "pnlGuide";
            this.pnlGuide.Padding = new System.Windows.Forms.Padding(10);
            this.pnlGuide.Size = new System.Drawing.Size(528, 35);
            this.pnlGuide.TabIndex = 6;
            // 
            // lblGuide
            // 
            this.lblGuide.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblGuide.AutoSize = true;
            this.lblGuide.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblGuide.Location = new System.Drawing.Point(123, 9);
            this.lblGuide.Name = "lblGuide";
            this.lblGuide.Size = new System.Drawing.Size(287, 14);
            this.lblGuide.TabIndex = 0;
            this.lblGuide.Text = "Choose the component install options below.";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(534, 476);
            this.Controls.Add(this.tblMain);
            this.KeyPreview = true;
            this.Name = "frmMain";
            this.Text = "Installation...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
            this.tblComponents.ResumeLayout(false);
            this.tblComponents.PerformLayout();
            this.tblMain.ResumeLayout(false);
            this.tblMain.PerformLayout();
            this.pnlWizard.ResumeLayout(false);
            this.pnlWizard.PerformLayout();
            this.tblInstallDirection.ResumeLayout(false);
            this.tblInstallDirection.PerformLayout();
            this.tblInstallPath.ResumeLayout(false);
            this.tblInstallPath.PerformLayout();
            this.tblShortcuts.ResumeLayout(false);
            this.tblShortcuts.PerformLayout();
            this.tblSummary.ResumeLayout(false);
            this.tblSummary.PerformLayout();
            this.pnlBanner.ResumeLayout(false);
            this.pnlBanner.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBanner)).EndInit();
            this.pnlGuide.ResumeLayout(false);
            this.pnlGuide.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tblComponents;
        private System.Windows.Forms.TableLayoutPanel tblMain;
        private System.Windows.Forms.Button cmdNext;
        private System.Windows.Forms.Panel pnlWizard;
        private System.Windows.Forms.TableLayoutPanel tblInstallPath;
        private System.Windows.Forms.TextBox txtInstallLocation;
        private System.Windows.Forms.Button cmdPathBrowse;
        private System.Windows.Forms.Label lblInstallPath;
        private System.Windows.Forms.FolderBrowserDialog dlgFolderBrowser;
        private System.Windows.Forms.TableLayoutPanel tblShortcuts;
        private System.Windows.Forms.CheckBox chkShortcutMenu;
        private System.Windows.Forms.Label lblCreateShortcutsPrompt;
        private System.Windows.Forms.CheckBox chkShortcutDesktop;
        private System.Windows.Forms.CheckBox chkShortcutQuick;
        private System.Windows.Forms.Label lblPathPrompt;
        private System.Windows.Forms.TableLayoutPanel tblSummary;
        private System.Windows.Forms.Label lblSummary;
        private System.Windows.Forms.Button cmdBack;
        private System.Windows.Forms.Panel pnlBanner;
        private System.Windows.Forms.PictureBox picBanner;
        private System.Windows.Forms.Label lblInstallBanner;
        private System.Windows.Forms.ListBox lstSummary;
        private System.Windows.Forms.CheckBox chkVerbose;
        private System.Windows.Forms.ProgressBar progBar;
        private System.Windows.Forms.Panel pnlGuide;
        private System.Windows.Forms.Label lblGuide;
        private System.Windows.Forms.Panel pnlComponents;
        private System.Windows.Forms.RadioButton optAllUsers;
        private System.Windows.Forms.RadioButton optThisUser;
        private System.Windows.Forms.Label lblProcessAsUser;
        private System.Windows.Forms.TableLayoutPanel tblInstallDirection;
        private System.Windows.Forms.RadioButton optInstall;
        private System.Windows.Forms.RadioButton optUninstall;
        private System.Windows.Forms.ListBox lstInstalls;
        private System.Windows.Forms.Label lblSelectPreviousInstall;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
