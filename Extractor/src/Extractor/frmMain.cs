/*
 * Runs an installer wizard for the components described by an install map, which is read from an
 * embedded resource and wrapped by the `install` field. Five table panels are shown one at a time
 * by SwapPanel. OnVerifyPanel can block a forward move, and OnConfigurePanel prepares, redirects
 * or skips each panel as it is entered. OnShown builds the first component selection from previous
 * installs, component defaults and command-line directives, and in quiet mode goes on to Finish
 * without user input. Finish removes earlier installs and then installs through ExecuteInstall,
 * which runs the map on a background worker and routes the map's events to dialogs while the UI
 * thread pumps messages.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using Microsoft.Web.Administration;
using Application = System.Windows.Forms.Application;
using System.Threading;

namespace Extractor
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Trace log shared by every instance for the life of the process. Trace appends to it and
        /// ShowTraceData (Ctrl+Alt+T) displays it; nothing clears it.
        /// </summary>
        private static List<string> _traceData = new List<string>();

        public frmMain()
        {
            InitializeComponent();
            // Under Mono an auto-sized form shrinks to the width of its first column; keep the designed size.
            this.AutoSize = false;
        }

        /// <summary>
        /// Indexes into _lstWizardPanels, set in frmMain_Load from the order in which the panels
        /// are added: start 0, components 1, summary 4. They stay 0 until Load runs.
        /// </summary>
        int PANEL_START = 0;
        int PANEL_COMPONENTS = 0;
        int PANEL_SUMMARY = 0;

        /// <summary>
        /// The install map that this wizard configures and installs. It is loaded from the embedded
        /// config in frmMain_Load and reused by every later step.
        /// </summary>
        install install = new install();
        /// <summary>
        /// Parsed command-line options set by Run before the form loads. They may be null; the
        /// GetCommandArg helpers treat null as "no options".
        /// </summary>
        Dictionary<string, Object> _commandargs = null;
        /// <summary>
        /// Wizard pages in display order. SwapPanel and the Back/Next handlers move through them by
        /// index, and a Next past the last one triggers Finish.
        /// </summary>
        List<TableLayoutPanel> _lstWizardPanels = new List<TableLayoutPanel>();
        /// <summary>
        /// Index of the visible panel. Only SwapPanel changes it, and only after OnConfigurePanel
        /// accepts the new panel, so during configuration it still holds the panel being left.
        /// </summary>
        int _iCurrentPanel = 0;
        /// <summary>
        /// Outcome of the last Finish. Run turns it into the process result.
        /// </summary>
        bool _bFinishResult = false;

        /// <summary>
        /// Entry point for the GUI. It stores the options on a new form, blocks in Application.Run
        /// until the form closes, then returns 0 if Finish succeeded and -1 otherwise, including
        /// when the wizard is cancelled or closed early.
        /// </summary>
        public static int Run(Dictionary<string, Object> commandargs)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            frmMain frm = new frmMain();
            frm._commandargs = commandargs;

            Application.Run(frm);

            return frm._bFinishResult ? 0 : -1;
        }

        #region " Command Args "

        /// <summary>
        /// True only when options were supplied and the key is present; the stored value is not
        /// examined.
        /// </summary>
        bool CommandArgPresent(string sName)
        {
            if (_commandargs != null && _commandargs.ContainsKey(sName))
                return true;

            return false;
        }

        object GetCommandArg(string sName)
        {
            if (CommandArgPresent(sName))
                return _commandargs[sName];

            return null;
        }

        /// <summary>
        /// Returns "" for a missing or null option so callers can use String.IsNullOrEmpty. A
        /// present value that is not a string makes the cast throw.
        /// </summary>
        string GetCommandArgString(string sName)
        {
            object ob = GetCommandArg(sName);
            if (ob != null)
                return (string)ob;
            else
                return "";
        }

        /// <summary>
        /// Missing options read as false. A present value must be a boolean or the unboxing cast
        /// throws.
        /// </summary>
        bool GetCommandArgBool(string sName)
        {
            object ob = GetCommandArg(sName);
            if (ob != null)
                return (bool)ob;
            else
                return false;
        }

        /// <summary>
        /// A package install needs all four options: a non-empty InstallDir, a non-empty Components
        /// list, and QuietInstall and AcceptEULA present (their values are not checked here). The
        /// result is copied into the map's state bag on load and makes Finish skip the "Installed"
        /// precondition check.
        /// </summary>
        bool IsPackageInstall
        {
            get
            {
                if (
                    !String.IsNullOrEmpty(GetCommandArgString("InstallDir")) &&
                    CommandArgPresent("QuietInstall") &&
                    CommandArgPresent("AcceptEULA") &&
                    !String.IsNullOrEmpty(GetCommandArgString("Components"))
                    ) return true;

                return false;
            }
        }


        #endregion

        #region " Form Handlers "

        /// <summary>
        /// Builds the wizard from the embedded map and shows the first panel. Any exception,
        /// including the informational admin-rights one, is shown in a message box and closes the
        /// form, so Run then returns -1.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            try
            {
                this.Icon = new Icon(General.Loader.GetResourceStream("package.ico"));

                // The order of these Add calls defines the page order and the PANEL_* indexes
                // below; OnVerifyPanel and OnConfigurePanel match panels by Name, not index.
                _lstWizardPanels.Add(tblInstallDirection);
                _lstWizardPanels.Add(tblComponents);
                _lstWizardPanels.Add(tblInstallPath);
                _lstWizardPanels.Add(tblShortcuts);
                _lstWizardPanels.Add(tblSummary);

                PANEL_SUMMARY = _lstWizardPanels.IndexOf(tblSummary);
                PANEL_COMPONENTS = _lstWizardPanels.IndexOf(tblComponents);
                PANEL_START = _lstWizardPanels.IndexOf(tblInstallDirection);

                // Every page is stacked at the same spot and hidden, so only the panel that
                // SwapPanel makes visible shows.
                foreach (TableLayoutPanel pnl in _lstWizardPanels)
                {
                    pnl.Top = 30;
                    pnl.Left = 10;
                    pnl.Visible = false;
                }

                // The stream must stay open until Load has read it, and it is disposed after
                // IsPackageInstall has been stored for the map to consult.
                using (Stream sr = GetEmbeddedInstallStream())
                {
                    this.install.Load(sr);
                    this.install.StateBagValueSet("IsPackageInstall", this.IsPackageInstall);
                }

                // Both steps read strings and components from the map, so they have to follow
                // install.Load.
                Localize();
                LoadComponents();

                // A map that demands admin rights stops here in a non-admin process; the exception
                // reaches the catch below and the form closes.
                if (this.install.requireadmin && !install.IsAdministratorContext)
                {
                    string s = this.install.GetString("InstallRequiresAdmin", "This installer must be executed as an adminstrator.");
                    throw new Extractor.General.InformationalException(s);
                }

                // An explicit InstallDir is mapped back to its parent path through the map.
                // Without one, the map's preferred path is used. tblInstallPath repeats this
                // choice whenever it is entered in install mode.
                if (String.IsNullOrEmpty(GetCommandArgString("InstallDir")))
                {
                    txtInstallLocation.Text = this.install.PreferredInstallPath;
                }
                else
                {
                    txtInstallLocation.Text = this.install.GetParentPathFromPreviousInstall(GetCommandArgString("InstallDir"));
                }

                chkShortcutDesktop.Checked = true;
                chkShortcutMenu.Checked = true;
                chkShortcutQuick.Checked = false;

                // Entering the start panel fills the list of previous installs. If there are none,
                // OnConfigurePanel jumps straight to the components panel.
                this.SwapPanel(PANEL_START);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.Close();
            }
        }

        /// <summary>
        /// Runs once the form is visible. It walks the wizard forward so each page is configured,
        /// works out which components start selected, and in quiet mode builds the summary and may
        /// finish at once. Any error is shown and the form is closed.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            try
            {
                bool bQuiet = this.GetCommandArgBool("QuietInstall");

                // Steps from the components panel to the summary one panel at a time. Each forward
                // step goes through OnVerifyPanel, so the walk stops advancing while no component
                // box is checked.
                for (int i = PANEL_COMPONENTS; i <= PANEL_SUMMARY; i++)
                {
                    this.SwapPanel(i);
                }

                // Interactive runs go back to the first page after the walk, and quiet runs stay
                // on the summary.
                if (!bQuiet)
                {
                    this.SwapPanel(PANEL_START);
                }

                #region " Determine initial state " 

                bool bAutoComp = false;
                string sComponents;
                // AutoComp names a directive set that the map expands into a component list. If
                // the expansion is empty, bAutoComp stays false and an empty list falls through as
                // "no startup components".
                string sComp = this.GetCommandArgString("AutoComp");
                if (!String.IsNullOrEmpty(sComp))
                {
                    sComponents = this.install.GetAutoCompDirectives(sComp);
                    bAutoComp = !String.IsNullOrEmpty(sComponents);

                }
                else
                {
                    sComponents = this.GetCommandArgString("Components");
                }

                bool bHasStartupComponents = !String.IsNullOrEmpty(sComponents);

                Dictionary<string, string> dctComponents = new Dictionary<string, string>();

                // lstInstalls was filled when the start panel was configured, so its item count
                // tells whether earlier installations exist.
                bool bHasPrevious = this.lstInstalls.Items.Count > 0;

                #region " By Previous Install "

                // ------------------------------------------
                // By Previous Install
                // ------------------------------------------
                if (bHasPrevious)
                {
                    Trace("Processing previous install...");


                    // Each earlier install's comma-separated component list is marked "install",
                    // so a reinstall starts with the same components. The indexer-or-Add split
                    // only avoids a duplicate-key exception when two installs share a component.
                    foreach (ComboItem item in this.lstInstalls.Items)
                    {
                        InstallData data = (InstallData)item.Tag;
                        string[] rgPrevious = data.Components.Split(',');

                        foreach (string sComponentName in rgPrevious)
                        {
                            // A recorded component that needs admin rights cannot be reinstalled
                            // from a non-admin process, so the whole run stops with an
                            // informational message naming that component.
                            if (install.Components.ContainsKey(sComponentName)
                               && install.Components[sComponentName].requireadmin
                               && !install.IsAdministratorContext)
                            {
                                Trace("Inconsistent reinstall.  Run as adminstrator...");
                                string sMsg = install.GetString("InstallRequiresAdmin", "This installer must be executed as an adminstrator.") +
                                    " " + string.Format(install.GetString("ExistingInstallRequiresAdmin", "Existing install `{0}` requires admin privileges to reinstall."), install.GetString(install.Components[sComponentName].displaykey));
                                throw new General.InformationalException(sMsg);
                            }

                            if (dctComponents.ContainsKey(sComponentName))
                            {
                                Trace(sComponentName + ": install");
                                dctComponents[sComponentName] = "install";
                            }
                            else
                            {
                                Trace(sComponentName + ": install");
                                dctComponents.Add(sComponentName, "install");
                            }
                        }

                    }
                }

                #endregion

                #region " By Default "

                // ------------------------------------------
                // By Component Defaults
                // ------------------------------------------
                else if (!bHasStartupComponents)
                {
                    Trace("component defaults...");

                    // Without previous installs or startup directives, a component starts as
                    // "install" when it is checked by default and either needs no admin rights or
                    // the process is elevated. Every other component is entered as "skip".
                    foreach (KeyValuePair<string, component> kvp in install.Components)
                    {
                        if (kvp.Value.defaultchecked &&
                            ((kvp.Value.requireadmin && install.IsAdministratorContext) || (!kvp.Value.requireadmin)))
                        {
                            Trace(kvp.Value.name + ": install");
                            dctComponents.Add(kvp.Value.name, "install");
                        }
                        else
                        {
                            Trace(kvp.Value.name + ": skip");
                            dctComponents.Add(kvp.Value.name, "skip");
                        }
                    }
                }

                #endregion

                #region " By Command Line "

                // ------------------------------------------
                // By Command Line
                // ------------------------------------------

                if (bHasStartupComponents)
                {
                    // Directives apply on top of whichever base was chosen above. Commas, colons
                    // and spaces all separate tokens, so an empty token from doubled separators
                    // matches no component and is ignored.
                    string[] rgComponents = sComponents.Split(',', ':', ' ');

                    Trace("Processing command line component directives...");

                    foreach (string sComponent in rgComponents)
                    {
                        string s = sComponent.Trim();
                        // Suffixes are peeled in order: one '?' means confirm, a second '?' marks
                        // a container, then a trailing '-' means do not install. With AutoComp,
                        // "Web?" gives "install?", "Web??" is skipped as a container, and "Web-"
                        // gives "skip". Without AutoComp the question marks are just trimmed, so
                        // "Web?" becomes a plain "install".
                        bool bConfirmSingle = bAutoComp && s.EndsWith("?");
                        s = s.EndsWith("?") ? s.Substring(0, s.Length - 1) : s;
                        bool bContainer = bAutoComp && s.EndsWith("?");
                        s = s.TrimEnd('?');
                        bool bNegateInstall = s.EndsWith("-");
                        s = s.TrimEnd('-');
                        string sName = s;


                        // Names that are not in the map, and containers, leave the dictionary
                        // unchanged.
                        if (install.Components.ContainsKey(sName)
                            && !bContainer
                            )
                        {
                            // A negation overrides any earlier "install" for that name, whether it
                            // came from a previous install or from a default.
                            if (bNegateInstall)
                            {
                                Trace(sComponent + ": remove");
                                dctComponents[sName] = "skip";
                            }
                            else if (install.Components[sName].requireadmin && !install.IsAdministratorContext)
                            {
                                // SKIP (we're a required admin component installer running a non-admin context)
                            }
                            else
                            {
                                // A trailing '?' on the stored value later keeps that checkbox
                                // enabled even though startup components disable the rest, so the
                                // user can still confirm or clear it.
                                string sVal = "install" + (bConfirmSingle ? "?" : "");

                                Trace(sComponent + ": " + sVal);

                                if (!dctComponents.ContainsKey(sName))
                                {
                                    dctComponents.Add(sName, sVal);
                                }
                                else
                                {
                                    dctComponents[sName] = sVal;
                                }
                            }
                        }
                    }
                }

                #endregion

                // When startup components exist, SelectComponentsInGUI locks the boxes that have
                // no "?" value. The returned flag says whether anything is usable or selected.
                bool bSelected = SelectComponentsInGUI(dctComponents, bHasStartupComponents);


                if (bQuiet)
                {
                    PrepareReadySummary();

                    // Quiet AutoComp runs stop at the summary for confirmation, and an empty
                    // selection never reaches Finish.
                    if (!bAutoComp && bSelected)
                        Finish();
                }

                #endregion

            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Applies the decision dictionary to the component checkboxes, which are matched through
        /// their Tag (the component name). A box whose name is absent, or marked "skip", ends
        /// unchecked. It returns whether any box is enabled or checked, and throws when none is and
        /// the process is not elevated.
        /// </summary>
        bool SelectComponentsInGUI(Dictionary<string, string> dctComponents, bool bDisableThem)
        {
            Trace("Processing GUI...");

            // Now process the GUI
            int iSelected = 0;
            foreach (Control ctl in pnlComponents.Controls)
            {
                if (ctl is CheckBox && ctl.Tag != null)
                {
                    CheckBox chk = (CheckBox)ctl;

                    bool bChecked = false;
                    // By default a box keeps its enabled state only when selections are not
                    // locked. A box that LoadComponents disabled for lack of admin rights stays
                    // disabled either way.
                    bool bEnabled = chk.Enabled && !bDisableThem;

                    foreach (KeyValuePair<string, string> kvp in dctComponents)
                    {
                        if (chk.Tag.ToString() == kvp.Key)
                        {
                            // is either "install" or "skip"
                            if (kvp.Value.StartsWith("install"))
                            {
                                // A box is checked only when the component is usable in this
                                // context. With locking, "install?" stays editable while a plain
                                // "install" is locked: for example, "A" becomes checked and
                                // disabled, and "B?" becomes checked and enabled.
                                bChecked = (!install.Components[kvp.Key].requireadmin || (install.Components[kvp.Key].requireadmin && install.IsAdministratorContext));
                                bEnabled = chk.Enabled && (!bDisableThem || kvp.Value.EndsWith("?"));
                            }
                            break;
                        }
                    }

                    Trace(chk.Tag.ToString() + ": " + (bChecked ? "checked" : "unchecked"));
                    chk.Checked = bChecked;
                    chk.Enabled = bEnabled;

                    // Counts boxes the user can still act on or that are already selected. The
                    // quiet path finishes only if this count is above zero.
                    if (bEnabled || bChecked)
                    {
                        iSelected++;
                    }
                }
            }

            // Nothing installable plus no elevation means this installer cannot do anything, so it
            // stops with the admin-rights message.
            if (iSelected == 0 && !install.IsAdministratorContext)
            {
                string sMessage = install.GetString("InstallRequiresAdmin", "This installer must be executed as an adminstrator.");
                throw new General.InformationalException(sMessage);
            }

            return iSelected > 0;
        }

        #endregion

        /// <summary>
        /// Writes the embedded source package, and with "/extractall" also the install map, into
        /// the current directory. The map is found by the ConfigName resource string, first as
        /// given and then by its bare file name. Only maps whose sourceType is "embedded" are
        /// supported; any other value throws.
        /// </summary>
        public static void ExtractSource(string sArg)
        {
            string configName = General.Loader.GetResourceString("ConfigName");

            Stream stream = General.Loader.GetResourceStream(configName);

            if (stream == null)
            {
                // The configured name may carry a path; the resource can be registered under the
                // file name alone.
                configName = Path.GetFileName(General.Loader.GetResourceString("ConfigName"));
                stream = General.Loader.GetResourceStream(configName);
            }

            if (stream == null)
            {
                throw new ApplicationException("Failed to load installation map stream.  This installer appears to be corrupt.");
            }


            // The map is copied in 128-byte chunks to a file named after the resource. The stream
            // is then rewound so the same stream can still be loaded below, which needs a seekable
            // resource stream.
            if (sArg == "/extractall")
            {
                // Write the config file out
                using (FileStream fs = File.Create(configName))
                {
                    byte[] buffer = new byte[128];
                    int iCount;
                    iCount = stream.Read(buffer, 0, buffer.Length);
                    while (iCount > 0)
                    {
                        fs.Write(buffer, 0, iCount);
                        iCount = stream.Read(buffer, 0, buffer.Length);
                    }
                }
                stream.Position = 0;
            }

            install map = new install();
            map.Load(stream);
            stream.Close();

            Stream source = null;


            // The map names the resource that holds the payload. An unfound resource leaves source
            // null and nothing is written.
            if (map.sourceType == "embedded")
            {
                source = General.Loader.GetResourceStream(map.source);
            }
            else
            {
                throw new ApplicationException("Source file not embedded; (sourcetype = " + map.sourceType + ").");
            }

            // Write out source file to cd for easier testing
            if (source != null)
            {
                // The output file takes only the file-name part of map.source, so it always lands
                // in the current directory.
                using (FileStream fs = File.Create(Path.GetFileName(map.source)))
                {
                    byte[] buffer = new byte[128];
                    int iCount;
                    iCount = source.Read(buffer, 0, buffer.Length);
                    while (iCount > 0)
                    {
                        fs.Write(buffer, 0, iCount);
                        iCount = source.Read(buffer, 0, buffer.Length);
                    }
                }
                source.Close();
            }
        }

        #region " Installation "

        /// <summary>
        /// Same two-step lookup as ExtractSource: first the full ConfigName, then its file name. It
        /// throws when neither resource exists, and the caller owns and must dispose the returned
        /// stream.
        /// </summary>
        private Stream GetEmbeddedInstallStream()
        {
            Stream return_stream = General.Loader.GetResourceStream(General.Loader.GetResourceString("ConfigName"));

            if (return_stream == null)
            {
                return_stream = General.Loader.GetResourceStream(Path.GetFileName(General.Loader.GetResourceString("ConfigName")));
            }

            if (return_stream == null)
            {
                throw new ApplicationException("Failed to load installation map stream.  This installer appears to be corrupt.");
            }

            return return_stream;
        }

        #region Install Eventhandlers

        /// <summary>
        /// Answers the map's EULA request. The AcceptEULA option accepts without a dialog and logs
        /// that use implies acceptance. Otherwise the install is cancelled unless the user answers
        /// Yes in frmEULA, and a missing EULA text stream is a configuration error that throws.
        /// </summary>
        void install_Eula(object sender, install.EulaEventArgs args)
        {
            if (GetCommandArgBool("AcceptEULA"))
            {
                install.ReportProgress("EULA accepted via installer command line.");
                install.ReportProgress("Please note that any use of the software constitutes acceptance of the EULA.");
                args.CancelInstall = false;
                return;
            }

            // Set before the dialog, so closing it or any answer other than Yes leaves the install
            // cancelled.
            args.CancelInstall = true;

            using (Stream sr = args.OpenEULATextStream())
            {
                if (sr != null)
                {

                    frmEULA frmEULA = new frmEULA();
                    frmEULA.Icon = this.Icon;
                    frmEULA.Init(this.install, sr);

                    frmEULA.ShowDialog(this);

                    if (frmEULA.DialogResult == DialogResult.Yes)
                    {
                        args.CancelInstall = false;
                    }

                    frmEULA.Dispose();
                    frmEULA = null;
                }
                else
                {
                    throw new ApplicationException("Installer configuration problem:  EULA source stream was not found.");
                }
            }
        }

        /// <summary>
        /// Shows a map message with this form as owner; nothing is returned to the map.
        /// </summary>
        void install_Tell(object sender, install.TellEventArgs args)
        {
            MessageBox.Show(this, args.Message, this.Text);
        }

        /// <summary>
        /// Only a No answer sets Cancel; on Yes the args keep whatever Cancel value they were
        /// created with.
        /// </summary>
        void install_Ask(object sender, install.AskEventArgs args)
        {
            if (MessageBox.Show(this, args.Message, this.Text, MessageBoxButtons.YesNo) == DialogResult.No)
            {
                args.Cancel = true;
            }
        }

        void install_Trace(object sender, install.TraceEventArgs args)
        {
            Trace(args.Message);
        }

        /// <summary>
        /// Handles the map's request to fetch and run an external installer. The user confirms the
        /// download, picks a save location (the desktop by default), waits while the file
        /// downloads, then confirms running it. Cancel ends false only when the downloaded program
        /// was started and has exited; a refusal, error or empty URL leaves Cancel true.
        /// </summary>
        void install_Download(object sender, install.DownloadEventArgs args)
        {
            frmPleaseWait frmWait = new frmPleaseWait(this.install);
            string sInstallFile = "";

            try
            {
                if (String.IsNullOrEmpty(args.URL))
                {
                    args.Cancel = true;
                    return;
                }

                if (MessageBox.Show(this, args.Message, this.Text, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    args.Cancel = true;
                    return;
                }

                // We need the file name so we can write it to Desktop
                sInstallFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Path.GetFileName(args.URL));

                bool bMatch = false;

                // The save dialog repeats until the chosen file's folder exists, and dismissing it
                // cancels the download.
                do
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.FileName = sInstallFile;
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        args.Cancel = true;
                        return;
                    }
                    sInstallFile = dlg.FileName;

                    // Verify the directory
                    try
                    {
                        bMatch = Directory.Exists(Path.GetDirectoryName(sInstallFile));
                    }
                    catch
                    {
                        bMatch = false;
                    }

                } while (!bMatch);

                WebClient oWebClient = new WebClient();
                Exception exThread = null;

                frmWait.InitStage(2, this.install.GetString("Downloading", "Downloading") + "...");
                frmWait.Show(this);
                oWebClient.DownloadProgressChanged += delegate(object snd, DownloadProgressChangedEventArgs e)
                    {
                        frmWait.UpdateMessage(install.GetString("Downloading","Downloading") + "..." + e.ProgressPercentage + "%");
                    };

                // The download runs on its own thread so the UI thread can keep pumping messages
                // below. Exceptions are captured in exThread rather than left to end the thread.
                Thread oThread = new Thread(delegate()
                {
                    try
                    {
                        // The task form raises DownloadProgressChanged; the plain DownloadFile never does.
                        oWebClient.DownloadFileTaskAsync(args.URL, sInstallFile).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        exThread = ex;
                    }
                });

                oThread.Start();
                // Polls with DoEvents so the wait form repaints while the thread runs; the 1 ms
                // sleep keeps the loop from spinning at full speed.
                while (oThread.IsAlive)
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
                oWebClient.Dispose();

                if (exThread != null)
                {
                    MessageBox.Show(exThread.Message);
                    args.Cancel = true;
                    return;
                }

                frmWait.AdvanceStep(install.GetString("DownloadComplete", "Download complete."));


            }
            finally
            {
                frmWait.ShutDown();
            }

            // Second phase with a fresh wait form, because the first one was shut down in the
            // finally above.
            frmWait = new frmPleaseWait(this.install);
            try
            {
                if (MessageBox.Show(this, install.GetString("ExecuteInstaller", "Execute the installer?"), this.Text, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    args.Cancel = true;
                    return;
                }

                frmWait.InitStage(2, install.GetString("Installing", "Installing") + "...");
                frmWait.Show(this);

                string sProcessArgs = "";

                frmWait.UpdateMessage(install.GetString("AttemptingToExecuteInstaller", "Attempting to execute installer") + " (" + sInstallFile + ")");

                // Shell execution lets the downloaded file start like a double-click. The loop
                // pumps messages until that process exits, so the map does not resume while it is
                // running.
                Process p = new Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.FileName = sInstallFile;
                p.StartInfo.Arguments = sProcessArgs;
                try
                {

                    p.Start();
                    // Reached only after a successful start; the early return still passes through
                    // both finally blocks, so the process object is disposed and the wait form
                    // closed.
                    while (!p.HasExited)
                    {
                        Application.DoEvents();
                        Thread.Sleep(0);
                    }


                    frmWait.AdvanceStep(install.GetString("InstallComplete", "Install complete."));
                    args.Cancel = false;
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message);
                }
                finally
                {
                    p.Dispose();
                }
            }
            finally
            {
                frmWait.ShutDown();
            }

            // Reached when starting the program failed. The error has already been shown, and the
            // map is told to stop.
            args.Cancel = true; // At this point, we need to quit the install
        }

        /// <summary>
        /// Creates the IIS site the map asks for. The helper writes the final name, URL, ID and
        /// website back into the args fields. On failure the error is shown through DisplayError,
        /// which also asks the form to close, and Succeeded reports false.
        /// </summary>
        private void install_InstallSite(object sender, install.InstallSiteEventArgs args)
        {
            try
            {

                General.AddSiteToIIS(this, args.Target, ref args.Name, args.FrameworkVersion, out args.URL, out args.ID, out args.Website);

                args.Succeeded = true;

            }
            catch (Exception ex)
            {
                DisplayError(ex);
                args.Succeeded = false;
            }
        }

        /// <summary>
        /// Shows the parameter dialog until the user cancels or every required, non-hidden
        /// parameter has a value. The same dialog instance is reopened after each validation
        /// message, and it is disposed on both exits.
        /// </summary>
        void install_CollectParameters(object sender, install.CollectParametersEventArgs args)
        {
            frmParameters frmParameters = new frmParameters();
            frmParameters.Icon = this.Icon;
            frmParameters.Init(this.install, args);

            while (true)
            {
                DialogResult dr = frmParameters.ShowDialog(this);
                if (dr == DialogResult.Cancel)
                {
                    args.Cancel = true;
                    frmParameters.Dispose();
                    return;
                }

                // Validate all required parameters have been assigned a value
                bool bMissing = false;
                // Hidden parameters are exempt because the user cannot edit them; one missing
                // value is enough to show the message and reopen the dialog.
                foreach (parameter p in args.Parameters)
                {
                    if (p.required && string.IsNullOrEmpty(p.value) && p.type != parameter.enmParameterType.hidden)
                    {
                        General.Message(this, install.GetString("pleasesupplyallrequiredparameters", "Please supply all required (*) parameters."));
                        bMissing = true;
                        break;
                    }
                }

                if (!bMissing)
                {
                    frmParameters.Dispose();
                    return;
                }
            }
        }
        #endregion

        #endregion

        #region Localization
        /// <summary>
        /// Replaces fixed captions with strings from the map, passing each control's current text
        /// as the fallback, so a missing key keeps the designer text.
        /// </summary>
        private void Localize()
        {
            Text = install.GetString("title", Text);
            lblInstallBanner.Text = install.GetString("banner", lblInstallBanner.Text);
            cmdBack.Text = install.GetString("back", cmdBack.Text);
            cmdNext.Text = install.GetString("next", cmdNext.Text);
            lblSummary.Text = install.GetString("summary", lblSummary.Text);

            lblPathPrompt.Text = install.GetString("pathprompt", lblPathPrompt.Text);
            lblInstallPath.Text = install.GetString("path", lblInstallPath.Text);

            lblCreateShortcutsPrompt.Text = install.GetString("shortcutprompt", lblCreateShortcutsPrompt.Text);

            optInstall.Text = install.GetString("install", optInstall.Text);
            optUninstall.Text = install.GetString("uninstall", optUninstall.Text);
            chkVerbose.Text = install.GetString("verbose", chkVerbose.Text);
        }

        /// <summary>
        /// Guide keys are numbered from 1 (guide1 to guide5 for the five panels). If a key is
        /// missing, the previous step's guide text stays.
        /// </summary>
        private void LocalizeStep(int iStep)
        {
            lblGuide.Text = install.GetString("guide" + iStep, lblGuide.Text);
        }
        #endregion

        #region " UI Handlers "

        /// <summary>
        /// Finish disables Next for the whole install, so closing, including Close calls from error
        /// handlers, is refused until it re-enables the button.
        /// </summary>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = !this.cmdNext.Enabled;
        }

        /// <summary>
        /// The browse dialog starts at the typed path, and its selection is copied back without
        /// checking the dialog result.
        /// </summary>
        private void cmdPathBrowse_Click(object sender, EventArgs e)
        {
            dlgFolderBrowser.SelectedPath = txtInstallLocation.Text;
            dlgFolderBrowser.ShowDialog();
            txtInstallLocation.Text = dlgFolderBrowser.SelectedPath;
        }

        /// <summary>
        /// Ctrl+C copies every summary line, each ending with "\n". Failures, such as an
        /// unavailable clipboard, go only to debug output.
        /// </summary>
        private void lstSummary_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && (e.KeyCode == Keys.C))
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (string s in lstSummary.Items)
                    {
                        sb.Append(s + "\n");
                    }

                    Clipboard.SetText(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// These hidden shortcuts reach the form because KeyPreview is set: Ctrl+Alt+X lists the
        /// map XML, Ctrl+Alt+T lists the trace log, and Ctrl+Alt+R jumps to the summary and
        /// rebuilds it.
        /// </summary>
        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.Alt && e.KeyCode == Keys.X)
            {
                this.InspectXML();
            }
            else if (e.Control && e.Alt && e.KeyCode == Keys.T)
            {
                ShowTraceData();
            }
            else if (e.Control && e.Alt && e.KeyCode == Keys.R)
            {
                SwapPanel(PANEL_SUMMARY);
                PrepareReadySummary();
            }
        }

        /// <summary>
        /// Sends the message to System.Diagnostics tracing and also keeps it in _traceData for
        /// ShowTraceData.
        /// </summary>
        private static void Trace(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg);
            _traceData.Add(msg);
        }

        /// <summary>
        /// Reuses the summary list as a viewer, which replaces any summary shown there until it is
        /// rebuilt.
        /// </summary>
        private void ShowTraceData()
        {
            SwapPanel(PANEL_SUMMARY);
            lstSummary.Items.Clear();
            foreach (string s in _traceData)
            {
                lstSummary.Items.Add(s);
            }
        }

        /// <summary>
        /// Static re-entrancy guard: the assignments in optInstall_CheckedChanged raise
        /// CheckedChanged again, and while the flag is set those nested events are ignored.
        /// </summary>
        static bool bProtectCheck = false;
        /// <summary>
        /// Handles CheckedChanged for both direction options. The sender is flipped and the other
        /// option is set to the opposite of the sender's new state, so the two always end opposite;
        /// the previous-install list is then adjusted to the new direction.
        /// </summary>
        private void optInstall_CheckedChanged(object sender, EventArgs e)
        {
            if (!bProtectCheck)
            {
                RadioButton radio = (RadioButton)sender;
                if (!radio.Equals(optInstall))
                {
                    bProtectCheck = true;
                    radio.Checked = !radio.Checked;
                    this.optInstall.Checked = !radio.Checked;
                    bProtectCheck = false;
                }
                else
                {
                    bProtectCheck = true;
                    radio.Checked = !radio.Checked;
                    this.optUninstall.Checked = !radio.Checked;
                    bProtectCheck = false;
                }

                SetInstallListState();
            }
        }

        /// <summary>
        /// Uninstall allows picking a single earlier install and preselects the first, because the
        /// uninstall path and PrepareReadySummary read SelectedItem. Install mode switches
        /// selection off, since every listed install is removed anyway. The selection is cleared
        /// first, before the mode changes.
        /// </summary>
        private void SetInstallListState()
        {
            lstInstalls.ClearSelected();

            if (optUninstall.Checked)
            {
                lstInstalls.SelectionMode = SelectionMode.One;

                if (lstInstalls.Items.Count > 0)
                {
                    lstInstalls.SelectedIndex = 0;
                }
            }
            else
            {
                lstInstalls.SelectionMode = SelectionMode.None;
            }
        }

        /// <summary>
        /// Both user-scope options have AutoCheck off, so this shared Click handler provides the
        /// exclusivity: the clicked option becomes checked and the other is unchecked.
        /// </summary>
        private void optAllUsers_Click(object sender, EventArgs e)
        {
            RadioButton radio = (RadioButton)sender;
            if (!radio.Equals(optAllUsers))
            {
                radio.Checked = true;
                this.optAllUsers.Checked = !radio.Checked;
            }
            else
            {
                radio.Checked = true;
                this.optThisUser.Checked = !radio.Checked;
            }
        }

        /// <summary>
        /// Moves the wizard to a panel index. -1 (Back from the first page) is ignored, and one
        /// past the last page runs Finish. A forward move must pass OnVerifyPanel for the current
        /// page. The old page is hidden and the buttons relabelled before OnConfigurePanel decides
        /// whether the new page is shown; on false _iCurrentPanel stays unchanged, and several
        /// configure branches return false after their own nested SwapPanel call has already moved
        /// the wizard.
        /// </summary>
        private void SwapPanel(int iNextPanel)
        {
            if (iNextPanel == -1)
                return;

            if (iNextPanel > _lstWizardPanels.Count)
            {
                this.Close(); // falls off the edge of the planet
            }
            else if (iNextPanel == _lstWizardPanels.Count)
            {
                // Next on the summary (index 4) asks for 4 + 1 = 5, which equals the panel count,
                // so the wizard finishes here. After a finish, the "Close" button takes the same
                // route.
                this.Finish();
                return;
            }
            else if (iNextPanel - _iCurrentPanel > 0) // moving forward
            {
                // Example: Next on the components page asks for 2, and OnVerifyPanel(1) refuses
                // while no component box is checked, so nothing changes.
                if (!OnVerifyPanel(_iCurrentPanel)) //ask the previous panel to verify it's contents
                    return;
            }
            else if (iNextPanel + 1 == PANEL_SUMMARY && optUninstall.Checked)
            {
                // Uninstall never visits the middle pages, so Back from the summary (asking for 3)
                // returns to the first page.
                this.SwapPanel(PANEL_START);
                return;
            }

            // Hide the old panel
            _lstWizardPanels[_iCurrentPanel].Visible = false;
            // Back is hidden on the first page and shown on the middle ones. The last page turns
            // Next into Finish and refreshes the summary before it becomes visible.
            if (iNextPanel == PANEL_START)
            {
                this.cmdBack.Visible = false;
                this.cmdNext.Text = install.GetString("next", "Next >>");
            }
            else if (iNextPanel == _lstWizardPanels.Count - 1)
            {
                this.cmdNext.Text = install.GetString("finish", "Finish");

                this.PrepareReadySummary();
            }
            else
            {
                this.cmdBack.Visible = true;
                this.cmdNext.Text = install.GetString("next", "Next >>");
            }

            // OnConfigurePanel may redirect to another page; only when it accepts is this panel
            // shown and recorded as current.
            if (OnConfigurePanel(iNextPanel))
            {
                // let the new panel configure itself
                _lstWizardPanels[iNextPanel].Visible = true;
                _iCurrentPanel = iNextPanel;
            }
        }

        /// <summary>
        /// Errors from navigation are shown and the form is asked to close.
        /// </summary>
        private void cmdBack_Click(object sender, EventArgs e)
        {
            try
            {
                SwapPanel(_iCurrentPanel - 1);
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Same as Back, one page forward; from the summary this leads to Finish.
        /// </summary>
        private void cmdNext_Click(object sender, EventArgs e)
        {
            try
            {
                SwapPanel(_iCurrentPanel + 1);
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Shows the error and requests a close. The close is refused while cmdNext is disabled,
        /// that is, during Finish.
        /// </summary>
        private void DisplayError(Exception ex)
        {
            General.DisplayError(this, ex);
            this.Close();
        }

        /// <summary>
        /// Only the components page has a rule: at least one tagged checkbox must be checked. Every
        /// other page, or a renamed panel, passes.
        /// </summary>
        bool OnVerifyPanel(int iPanelLeaving)
        {
            string sPanelName = _lstWizardPanels[iPanelLeaving].Name;
            switch (sPanelName)
            {

                case "tblComponents":
                    // If user has selected no items, then we can't continue
                    bool bSelected = false;
                    foreach (Control ctl in pnlComponents.Controls)
                    {
                        if (ctl is CheckBox && ctl.Tag != null)
                        {
                            CheckBox chk = (CheckBox)ctl;

                            if (chk.Checked)
                            {
                                bSelected = true;
                                break;
                            }
                        }
                    }
                    return bSelected;
            }

            return true;
        }

        /// <summary>
        /// Prepares the panel being entered, which is matched by Name, and returns whether it
        /// should become visible. False means it either moved elsewhere by calling SwapPanel itself
        /// or refused the move. It sets the guide text first, so even a skipped panel updates the
        /// guide.
        /// </summary>
        bool OnConfigurePanel(int iPanelEntering)
        {
            this.LocalizeStep(iPanelEntering + 1);
            string sPanelName = _lstWizardPanels[iPanelEntering].Name;
            switch (sPanelName)
            {
                case "tblInstallDirection":

                    // Equal states (both checked or both clear) are reset to Install.
                    if (optInstall.Checked == optUninstall.Checked)
                    {
                        optInstall.Checked = true;
                        optUninstall.Checked = false;
                    }

                    optUninstall.Visible = false;
                    lstInstalls.Items.Clear();

                    // May throw when a non-admin process finds an admin install. The error reaches
                    // the caller's handler, which shows it and closes the form.
                    List<ComboItem> lstPrevious = GetPreviousInstallList();

                    if (lstPrevious != null && lstPrevious.Count > 0)
                    {

                        for (int i = 0; i < lstPrevious.Count; i++)
                        {
                            lstInstalls.Items.Add(lstPrevious[i]);
                        }

                        if (lstInstalls.Items.Count > 1)
                        {
                            lblSelectPreviousInstall.Visible = true;
                        }

                        // The list is sized to fit its items plus 4 px for the border; with a 13
                        // px item height, three installs give 43 px.
                        lstInstalls.Height = (lstInstalls.ItemHeight * lstInstalls.Items.Count) + 4;

                        optUninstall.Visible = true;
                        SetInstallListState();

                        optInstall.Text = install.GetString("reinstall", "Remove and Reinstall");
                    }

                    // With nothing to reinstall or remove, the direction page is skipped: the
                    // wizard jumps to components, Back is hidden there, and false keeps this page
                    // hidden.
                    if (lstInstalls.Items.Count == 0)
                    {
                        SwapPanel(PANEL_COMPONENTS);
                        cmdBack.Visible = false;
                        return false;
                    }
                    return true;
                case "tblComponents":
                    // Three cases: a map that requires admin fixes the choice to all users, a
                    // non-elevated process fixes it to this user, and an elevated process with an
                    // optional-admin map defaults to all users but leaves the options editable.
                    if (this.install.requireadmin)
                    {
                        optAllUsers.Checked = true;
                        optThisUser.Checked = false;
                        optAllUsers.Enabled = false;
                        optThisUser.Enabled = false;
                        this.install.InstallForAllUsers = true;
                    }
                    else if (!install.IsAdministratorContext)
                    {
                        optAllUsers.Checked = false;
                        optThisUser.Checked = true;
                        optAllUsers.Enabled = false;
                        optThisUser.Enabled = false;
                        this.install.InstallForAllUsers = false;
                    }
                    else
                    {
                        optAllUsers.Checked = true;
                    }

                    try
                    {
                        if (optInstall.Checked)
                        {
                            optAllUsers.Visible = !this.install.requireadmin;
                            optThisUser.Visible = !this.install.requireadmin;
                            lblProcessAsUser.Visible = !this.install.requireadmin;

                            txtInstallLocation.Enabled = true;
                            cmdPathBrowse.Enabled = true;
                            return true;

                        }
                        else if (optUninstall.Checked && lstInstalls.SelectedIndices.Count > 0)
                        {
                            // Uninstall follows the scope recorded for the selected install:
                            // "user" clears All users, and any other value checks it.
                            InstallData data = (InstallData)((ComboItem)lstInstalls.SelectedItem).Tag;

                            switch (data.UserContext)
                            {
                                case "user":
                                    optAllUsers.Checked = false;
                                    break;
                                default:
                                    optAllUsers.Checked = true;
                                    break;
                            }

                            optAllUsers.Enabled = false;
                            optThisUser.Enabled = false;
                            optAllUsers.Visible = false;
                            optThisUser.Visible = false;
                            lblProcessAsUser.Visible = false;

                            txtInstallLocation.Text = data.Target;
                            txtInstallLocation.Enabled = false;
                            cmdPathBrowse.Enabled = false;
                            // Removal needs no further pages, so the wizard jumps to the summary.
                            // Returning false keeps this page hidden because the nested swap has
                            // already set the current panel.
                            this.SwapPanel(PANEL_SUMMARY); // don't do the rest

                            return false;
                        }
                        return false; // something needs to be selected before we move on
                    }

                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "There was a problem loading the install configuration.  Install wizard cannot proceed.  " + ex.ToString());
                        Application.Exit();
                        return false;
                    }

                case "tblInstallPath":

                    // Assigned before the path is read below, and from the option rather than from
                    // this.install's earlier value.
                    this.install.InstallForAllUsers = optAllUsers.Checked;

                    if (optInstall.Checked)
                    {
                        // Install mode resets the path on every entry, so a path typed earlier is
                        // replaced when the user comes back here.
                        if (String.IsNullOrEmpty(GetCommandArgString("InstallDir")))
                        {
                            this.txtInstallLocation.Text = this.install.PreferredInstallPath;
                        }
                        else
                        {
                            this.txtInstallLocation.Text = this.install.GetParentPathFromPreviousInstall(GetCommandArgString("InstallDir"));
                        }

                    }

                    break;

                case "tblShortcuts":

                    // Pushes the checked boxes into the map's selection so
                    // HasShortcutsInSelectedComponents reflects them; uninstall counts as having
                    // no shortcuts.
                    UpdateSelectedComponents(this.install, null);

                    bool bHasShortcuts = optInstall.Checked ? this.install.HasShortcutsInSelectedComponents : false;

                    if (!bHasShortcuts)
                    {
                        // _iCurrentPanel still holds the page being left, so it gives the
                        // direction of travel. A page without shortcuts is skipped forward to the
                        // summary or backward to the path page.
                        if (_iCurrentPanel < iPanelEntering)
                        {
                            SwapPanel(iPanelEntering + 1);
                            return false;
                        }
                        else
                        {
                            SwapPanel(iPanelEntering - 1);
                            return false;
                        }
                    }

                    break;

            }

            return true;
        }

        #endregion

        #region " Inspector "

        /// <summary>
        /// Lists the raw map lines in the summary box. Unlike GetEmbeddedInstallStream, it uses the
        /// configured resource name only, with no file-name fallback.
        /// </summary>
        private void InspectXML()
        {
            SwapPanel(PANEL_SUMMARY);
            lstSummary.Items.Clear();

            using (Stream stream = General.Loader.GetResourceStream(General.Loader.GetResourceString("ConfigName")))
            using (StreamReader r = new StreamReader(stream))
            {
                while (!r.EndOfStream)
                {
                    lstSummary.Items.Add(r.ReadLine());
                }
            }
        }

        /// <summary>
        /// Wraps the map's earlier installs as list items whose Tag is the InstallData and whose
        /// text is the target, then the component list and date in parentheses. Elevated processes
        /// see every record and others see only "user" installs. A single admin install seen from a
        /// non-elevated process throws instead of being left out.
        /// </summary>
        private List<ComboItem> GetPreviousInstallList()
        {
            bool bAdminContext = install.IsAdministratorContext;

            List<ComboItem> cbo = new List<ComboItem>();

            List<InstallData> lst = install.GetPreviousInstallList(this.install);

            if (lst != null && lst.Count > 0)
            {

                for (int i = 0; i < lst.Count; i++)
                {
                    if (bAdminContext || lst[i].UserContext == "user")
                    {
                        ComboItem item = new ComboItem();
                        item.Tag = lst[i];
                        item.Text = lst[i].Target + "   (" + lst[i].Components + " @ " + lst[i].Date + ")";
                        cbo.Add(item);
                    }
                    else
                    {
                        //there are some previous admin installs the (non-admin)user is not allowed to remove
                        string msg = this.install.GetString("PreviousAdminInstallErr", "A previous install was detected which was installed using elevated admin privileges.  Re-run this installer as admin to remove or replace the previous installation.");
                        throw new ApplicationException(msg);

                    }
                }

            }

            return cbo;
        }

        /// <summary>
        /// Rebuilds one checkbox per map component inside pnlComponents. Only tagged checkboxes are
        /// removed, so any other controls in the panel survive a rebuild.
        /// </summary>
        private void LoadComponents()
        {
            Trace("Load components...");
            // --------------------------------------------------------------
            // Set up the installation components checkboxes
            // Enclosing code in a panel allows re-entrancy without dispose
            // --------------------------------------------------------------

            // remove the last set of check boxes

            for (int i = pnlComponents.Controls.Count - 1; i > -1; i--)
            {
                // Removing from the end keeps the remaining indexes valid during the loop.
                if (pnlComponents.Controls[i] is CheckBox && pnlComponents.Controls[i].Tag != null)
                {
                    pnlComponents.Controls.Remove(pnlComponents.Controls[i]);
                }
            }

            string sAdminRequired = install.GetString("ComponentRequiresAdmin", "This component must be installed as an administrator");

            // add the current checkboxes
            int iTop = 0;
            foreach (KeyValuePair<string, component> kvp in install.Components)
            {
                component c = kvp.Value;
                CheckBox chkMain = new CheckBox();
                chkMain.Font = new Font("Tahoma", 9.0f);
                chkMain.Text = install.GetString(c.displaykey, c.displaykey);
                // The component name in Tag is the key that every later step uses to map a
                // checkbox back to the map.
                chkMain.Tag = c.name;
                chkMain.AutoSize = true;
                chkMain.Checked = c.defaultchecked;
                Trace(c.name + ": " + (c.defaultchecked ? "checked" : "unchecked"));
                pnlComponents.Controls.Add(chkMain);
                chkMain.Top = iTop;

                // Admin-only components get a tooltip. In a non-elevated process they are also
                // labelled, unchecked and disabled, and SelectComponentsInGUI keeps them disabled.
                if (c.requireadmin)
                {
                    toolTip1.SetToolTip(chkMain, sAdminRequired);
                    if (!install.IsAdministratorContext)
                    {
                        chkMain.Text += " (" + sAdminRequired + ")";
                        chkMain.Checked = false;
                        chkMain.Enabled = false;
                    }

                }

                // increment by the height of current control + 3px
                iTop += chkMain.Height + 3;
            }
        }

        /// <summary>
        /// Makes the checked boxes the selection of the given map (the parameter, not the form's
        /// field) after clearing it, and writes the names into data.Components in panel order: with
        /// A and C checked the result is "A,C". Either argument may be null to skip that half.
        /// </summary>
        private void UpdateSelectedComponents(install install, InstallData data)
        {

            List<string> selectedComponents = new List<string>();

            if (install != null)
                install.ClearSelectedComponents();

            foreach (Control ctl in pnlComponents.Controls)
            {
                if (ctl is CheckBox && ctl.Tag != null)
                {
                    CheckBox chk = (CheckBox)ctl;

                    if (chk.Checked)
                    {
                        selectedComponents.Add(chk.Tag.ToString());

                        if (install != null)
                            install.SelectComponent(chk.Tag.ToString());

                    }
                }
            }

            if (data != null)
            {
                data.Components = String.Join(",", selectedComponents.ToArray());
            }
        }

        /// <summary>
        /// Rebuilds the summary list from the current choices: path, admin hint, direction, then
        /// for installs the checked components and, when the map reports shortcuts, the chosen
        /// shortcut kinds. In uninstall mode it needs an install selected in lstInstalls.
        /// </summary>
        private void PrepareReadySummary()
        {
            lstSummary.Items.Clear();
            this.AddSummaryItem("");
            this.AddSummaryItem(lblInstallPath.Text + " " + txtInstallLocation.Text);

            if (install.IsAdministratorContext)
                this.AddSummaryItem("(admin capability detected)");

            this.AddSummaryItem("");

            if (optInstall.Checked)
            {
                this.AddSummaryItem(optInstall.Text + (lstInstalls.Items.Count > 0 ? "(remove and reinstall)" : ""));
            }
            else
            {
                // Reads the selected earlier install; SetInstallListState preselects the first
                // item whenever uninstall is chosen.
                this.AddSummaryItem(optUninstall.Text + " " + lstInstalls.SelectedItem.ToString());
            }

            if (optInstall.Checked)
            {
                foreach (Control ctl in pnlComponents.Controls)
                {
                    if (ctl is CheckBox && ctl.Tag != null)
                    {
                        CheckBox chk = (CheckBox)ctl;

                        if (chk.Checked)
                        {
                            this.AddSummaryItem(chk.Text);
                        }
                    }
                }
                this.AddSummaryItem("");

                // Shortcut lines appear only when the map's selection has shortcuts, which depends
                // on the last UpdateSelectedComponents call, made when the shortcuts page is
                // entered.
                if (optInstall.Checked && this.install.HasShortcutsInSelectedComponents)
                {
                    this.AddSummaryItem(lblCreateShortcutsPrompt.Text);
                    if (chkShortcutDesktop.Checked)
                        this.AddSummaryItem(chkShortcutDesktop.Text);
                    if (chkShortcutMenu.Checked)
                        this.AddSummaryItem(chkShortcutMenu.Text);
                    if (chkShortcutQuick.Checked)
                        this.AddSummaryItem(chkShortcutQuick.Text);


                }
            }

            this.AddSummaryItem("");
            this.AddSummaryItem(install.GetString("ready", "Ready..."));
            this.AddSummaryItem("");
        }

        /// <summary>
        /// Writes each summary line to debug output.
        /// </summary>
        private void DumpSummary()
        {
            foreach (object s in lstSummary.Items)
            {
                Debug.WriteLine(s.ToString());
            }
        }

        /// <summary>
        /// Performs the chosen action. For install, each earlier install is removed in list order
        /// and then this map is installed; for uninstall, the selected install is purged. Each step
        /// runs only if the previous one succeeded. The result goes to _bFinishResult, and a
        /// successful quiet run closes the form.
        /// </summary>
        private void Finish()
        {
            // Back is hidden on the first page and after a completed Finish, so Finish from those
            // states just closes; that is how the "Close" button ends the program.
            if (!cmdBack.Visible)
            {
                this.Close();
                return;
            }

            try
            {
                _bFinishResult = false;

                this.cmdBack.Visible = false;
                // Disabling Next also blocks closing the form (see frmMain_FormClosing) until the
                // finally block re-enables it.
                this.cmdNext.Enabled = false;

                // The quiet flag counts only with an explicit InstallDir; it is passed on to each
                // run as the "InstallOverTop" state value.
                bool bQuiet = this.GetCommandArgBool("QuietInstall") && (!String.IsNullOrEmpty(this.GetCommandArgString("InstallDir")));

                bool bContinue = true;
                int iIndex = 0;


                if (optInstall.Checked)
                {
                    if (!this.IsPackageInstall)
                    {
                        // Outside package installs, each precondition of type existscontains
                        // tagged "Installed" with an exit response shows its message and stops the
                        // install. The condition itself is not evaluated here.
                        foreach (condition c in this.install.Preconditions)
                        {
                            if (c.check == condition.enmCheck.existscontains &&
                                c.tag == "Installed" &&
                                c.response == condition.enmResponse.exit)
                            {
                                MessageBox.Show(this, install.GetString(c.displayKey), this.Text);
                                bContinue = false;
                            }
                        }
                    }

                    // Stops at the first removal that fails. Example: with two earlier installs, a
                    // failure on the first leaves the second in place and skips the new install.
                    while (bContinue && iIndex < lstInstalls.Items.Count)
                    {
                        // --------------------------------------------
                        // Uninstall older versions or previous version
                        install theirMap = new install();
                        InstallData data = (InstallData)((ComboItem)lstInstalls.Items[iIndex++]).Tag;
                        // The install's own recorded map file is used when it still exists,
                        // because that describes what was installed; otherwise this package's
                        // embedded map is used.
                        if (File.Exists(data.InstallFileName))
                        {
                            // they are installing and YOU previously chose from a package that lived on
                            // disk to start the install
                            using (Stream sr = File.OpenRead(data.InstallFileName))
                            {
                                theirMap.Load(sr);
                            }
                        }
                        else
                        {
                            using (Stream sr = GetEmbeddedInstallStream())
                            {
                                theirMap.Load(sr);
                            }
                        }

                        theirMap.ClearSettings();

                        string[] rgComponents = data.Components.Split(',');

                        foreach (string sComponent in rgComponents)
                        {
                            theirMap.SelectComponent(sComponent);
                        }

                        // The state flag is set on this.install even though theirMap runs the
                        // removal.
                        this.install.StateBagValueSet("InstallOverTop", bQuiet);
                        bContinue = ExecuteInstall(install.InstallAction.UnInstall, theirMap, data);
                    }
                }
                else
                {
                    // ------------------------------------
                    // Purge out last installation
                    install theirMap = new install();
                    // Purge acts only on the install selected in the list.
                    InstallData data = (InstallData)((ComboItem)lstInstalls.SelectedItem).Tag;
                    if (File.Exists(data.InstallFileName))
                    {
                        // they are installing and YOU previously chose from a package that lived on
                        // disk to start the install
                        using (Stream srm = File.OpenRead(data.InstallFileName))
                        {
                            theirMap.Load(srm);
                        }
                    }
                    else
                    {
                        using (Stream srm = GetEmbeddedInstallStream())
                        {
                            theirMap.Load(srm);
                        }
                    }


                    theirMap.ClearSettings();

                    string[] rgComponents = data.Components.Split(',');

                    foreach (string sComponent in rgComponents)
                    {
                        theirMap.SelectComponent(sComponent);
                    }

                    this.install.StateBagValueSet("InstallOverTop", bQuiet);
                    bContinue = ExecuteInstall(install.InstallAction.Purge, theirMap, data);

                }

                // ------------------------------------
                // Install this version
                if (bContinue && optInstall.Checked)
                {
                    // New tracking record: the map's prefix, a local timestamp, the chosen path
                    // and the scope ("admin" for all users, "user" otherwise). Components and
                    // Shortcuts are filled in below.
                    InstallData data = new InstallData(
                            this.install.trackingPrefix,
                            DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss tt"),
                            this.txtInstallLocation.Text,
                            this.optAllUsers.Checked ? "admin" : "user",
                            "",
                            "");

                    // Settings are cleared before the checkboxes are applied, so the selection and
                    // data.Components match exactly what the user left checked.
                    this.install.ClearSettings();
                    UpdateSelectedComponents(this.install, data);
                    List<string> shortcuts = new List<string>();
                    if (chkShortcutDesktop.Checked)
                        shortcuts.Add("desktop");

                    if (chkShortcutMenu.Checked)
                        shortcuts.Add("menu");

                    if (chkShortcutQuick.Checked)
                        shortcuts.Add("quick");


                    // Shortcut kinds are stored as a comma list, for example "desktop,menu" when
                    // the quick-launch box is clear.
                    data.Shortcuts = String.Join(",", shortcuts.ToArray());
                    if (optInstall.Checked)
                    {
                        this.install.StateBagValueSet("InstallOverTop", bQuiet);
                        bContinue = ExecuteInstall(install.InstallAction.Install, this.install, data);
                    }
                }

                // A false result from any step, or a precondition stop, makes Run return -1.
                this._bFinishResult = bContinue;
            }
            finally
            {
                // Runs even when a step throws: the button becomes a Close button, and with
                // QuietInstall a successful run closes the form without waiting for the user.
                this.Cursor = Cursors.Default;
                this.cmdNext.Text = "Close";
                this.cmdNext.Enabled = true;

                if (this._bFinishResult && this.GetCommandArgBool("QuietInstall"))
                {
                    this.Close();
                }
            }
        }

        #region "Installation Phases"

        /// <summary>
        /// Runs one install, uninstall or purge of the given map on a FormBackgroundWorker. The UI
        /// thread keeps pumping messages until the worker stops, so the map's events can show
        /// dialogs. It reports success as zero map errors; a failed install with rollbackonfail
        /// offers to uninstall what was done.
        /// </summary>
        private bool ExecuteInstall(install.InstallAction enInstall, install map, InstallData data)
        {
            // Execute the worker thread
            using (FormBackgroundWorker worker = new FormBackgroundWorker(this))
            {
                try
                {

                    // The scope comes from the record, not from the options. A non-elevated
                    // process must never act on an admin record, so that case throws before any
                    // work starts.
                    if (install.IsAdministratorContext)
                    {
                        if (data.UserContext == "admin")
                        {
                            map.InstallForAllUsers = true;
                        }
                        else
                        {
                            map.InstallForAllUsers = false;
                        }
                    }
                    else
                    {
                        if (data.UserContext == "admin")
                        {
                            throw new ApplicationException("Assertion failed:  Removal of admin install by non-admin is not allowed.");
                        }
                        else
                        {
                            map.InstallForAllUsers = false;
                        }
                    }

                    // Quiet and verbose settings are copied onto the map for this run only.
                    map.QuietInstall = GetCommandArgBool("QuietInstall");
                    map.Verbose = chkVerbose.Checked;

                    worker.WorkerReportsProgress = true;

                    // Only the handler for the requested action is attached, and it passes the
                    // worker so the map can report progress.
                    switch (enInstall)
                    {
                        case install.InstallAction.Install:
                            worker.DoWork += delegate(object sender, DoWorkEventArgs args)
                            {
                                map.Install(worker, data);
                            };
                            break;

                        case install.InstallAction.UnInstall:
                            worker.DoWork += delegate(object sender, DoWorkEventArgs args)
                            {
                                map.UnInstall(worker, data);
                            };
                            break;

                        case install.InstallAction.Purge:
                            worker.DoWork += delegate(object sender, DoWorkEventArgs args)
                            {
                                map.UnInstallPurge(worker, data);
                            };
                            break;
                    }

                    // Attach local message pump
                    map.Ask += new install.AskEventHandler(install_Ask);
                    map.Tell += new install.TellEventHandler(install_Tell);
                    map.Eula += new install.EulaEventHandler(install_Eula);
                    map.Download += new install.DownloadEventHandler(install_Download);
                    map.Trace += new install.TraceEventHandler(install_Trace);
                    map.InstallSite += new install.InstallSiteEventHandler(install_InstallSite);
                    map.CollectParameters += new install.CollectParametersEventHandler(install_CollectParameters);
                    worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

                    // Let us listen for events that are demark the end of the job
                    this.Cursor = Cursors.WaitCursor;
                    // The form is passed as the worker argument, and the loop pumps messages with
                    // DoEvents until the worker finishes, so this method returns only after the
                    // action has completed.
                    worker.RunWorkerAsync(this);
                    while (worker.IsBusy)
                    {
                        Application.DoEvents();
                        Thread.Sleep(0);
                    }
                }
                finally
                {
                    // Detach local message pump
                    map.Ask -= new install.AskEventHandler(install_Ask);
                    // The handlers are detached even after an error so the same map, which is
                    // reused by the rollback below, never has duplicate subscriptions; removing
                    // with a new delegate works because delegate equality compares target and
                    // method.
                    map.Tell -= new install.TellEventHandler(install_Tell);
                    map.Eula -= new install.EulaEventHandler(install_Eula);
                    map.Download -= new install.DownloadEventHandler(install_Download);
                    map.Trace -= new install.TraceEventHandler(install_Trace);
                    map.InstallSite -= new install.InstallSiteEventHandler(install_InstallSite);
                    map.CollectParameters -= new install.CollectParametersEventHandler(install_CollectParameters);

                    worker.ProgressChanged -= new ProgressChangedEventHandler(worker_ProgressChanged);
                    worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                }
            }


            // Success means the map counted no errors. Exceptions inside the work itself are not
            // examined here.
            bool bSucceeded = map.Errors == 0;

            // Rollback is offered only for a failed Install and only when the map allows it. The
            // recursive UnInstall reuses the same map and record, and its own result is ignored,
            // so the method still returns false.
            if (enInstall == install.InstallAction.Install && !bSucceeded && map.rollbackonfail)
            {
                install.AskEventArgs args = new install.AskEventArgs("There were errors upon install, do you want to clean the failed install?");
                install_Ask(this, args);

                if (!args.Cancel)
                {
                    try
                    {
                        ExecuteInstall(install.InstallAction.UnInstall, map, data);
                    }
                    catch (Exception ex)
                    {
                        map.ReportProgress(ex.ToString());
                    }
                }
            }

            return bSucceeded;
        }

        #endregion

        /// <summary>
        /// Adds a completion line to the summary once the worker has finished.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.AddSummaryItem("Background process completed.");
        }

        /// <summary>
        /// Each progress report becomes a summary line ending with the percentage. The progress bar
        /// keeps its default 0 to 100 range, so the percentage must stay within it.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            AddSummaryItem(e.UserState.ToString() + " ( " + e.ProgressPercentage + "%)");
            this.progBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Appends a line and scrolls so the newest line sits at the bottom. At 225 px high with 13
        /// px items, 17 lines fit, so the twentieth line sets TopIndex to 3.
        /// </summary>
        private void AddSummaryItem(string sItem)
        {
            this.lstSummary.Items.Add(sItem);
            int pageItems = lstSummary.Height / lstSummary.ItemHeight;
            lstSummary.TopIndex = this.lstSummary.Items.Count - pageItems;
        }
        #endregion
    }

}
