/*
 * Loads an XML install map and runs it as an install, a removal or a purge. Load reads the root
 * attributes and the string, condition, autocomp and component elements into objects by
 * reflection. The host then selects components and calls Install, UnInstall or UnInstallPurge with
 * an InstallData record, normally on a BackgroundWorker. Install checks preconditions and the
 * EULA, collects package parameters, applies each directive against a zip payload embedded in the
 * assembly, and records the install on disk and in the registry; UnInstall undoes the directives
 * in reverse. User interaction goes through events, which are raised on the form's thread when the
 * worker is a FormBackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using Microsoft.Win32;
using DG.Common.Utils.Encryption;

namespace Extractor
{
    /// <summary>
    /// The install map and the engine that runs it. Each element of the map is read into the class
    /// of its name and each attribute into the public field of its name.
    /// </summary>
    public class install : IInstallProgress
    {
        /// <summary>
        /// Passed to CustomInstall.EndCollectParameters; within this class only Install is ever
        /// passed.
        /// </summary>
        public enum InstallAction { Install, UnInstall, Purge }

        #region Events

        /// <summary>
        /// A handler sets Cancel to answer no; OnAsk returns the opposite of Cancel.
        /// </summary>
        public class AskEventArgs : EventArgs
        {
            public string Message;
            public bool Cancel = false;
            public AskEventArgs(string sMessage) { Message = sMessage; }
        }

        public class TellEventArgs : EventArgs
        {
            public string Message;
            public TellEventArgs(string sMessage) { Message = sMessage; }
        }

        public class TraceEventArgs : EventArgs
        {
            public string Message;
            public TraceEventArgs(string sMessage) { Message = sMessage; }
        }

        /// <summary>
        /// The handler reads the text through OpenEULATextStream and sets CancelInstall when the
        /// user declines.
        /// </summary>
        public class EulaEventArgs : EventArgs
        {
            public bool CancelInstall = false;
            private string _sResource;
            public EulaEventArgs(string sResource) { _sResource = sResource; }

            /// <summary>
            /// Each call opens a new stream from the manifest resource named by the map's eula
            /// attribute, or returns null when there is none; the caller disposes it.
            /// </summary>
            public Stream OpenEULATextStream()
            {
                return General.Loader.GetResourceStream(_sResource);
            }
        }

        /// <summary>
        /// Raised for a missing precondition whose response is download; setting Cancel stops the
        /// install, and leaving it false lets the install go on.
        /// </summary>
        public class DownloadEventArgs : EventArgs
        {
            public string URL;
            public string Message;
            public bool Cancel = false;
            public DownloadEventArgs(string sURL, string sMessage) { URL = sURL; Message = sMessage; }
        }

        /// <summary>
        /// The handler does the site work and fills in the result: unless it sets Succeeded,
        /// RunDirective throws, and URL is shown as progress.
        /// </summary>
        public class InstallSiteEventArgs : EventArgs
        {
            public string Target;
            public string Name;
            public FrameworkVersion FrameworkVersion;
            public string URL = "";
            public long ID = -1;
            public string Website = "";
            public bool Succeeded = false;
        }

        /// <summary>
        /// Parameters is the package's own list, so a handler edits the values in place; setting
        /// Cancel stops the install.
        /// </summary>
        public class CollectParametersEventArgs : EventArgs
        {
            public List<parameter> Parameters;
            public bool Cancel = false;
            public CollectParametersEventArgs(List<parameter> parameters) { Parameters = parameters; }
        }

        public delegate void AskEventHandler(object sender, AskEventArgs args);
        public delegate void TellEventHandler(object sender, TellEventArgs args);
        public delegate void TraceEventHandler(object sender, TraceEventArgs args);
        public delegate void EulaEventHandler(object sender, EulaEventArgs args);
        public delegate void DownloadEventHandler(object sender, DownloadEventArgs args);
        public delegate void InstallSiteEventHandler(object sender, InstallSiteEventArgs args);
        public delegate void CollectParametersEventHandler(object sender, CollectParametersEventArgs args);

        public event AskEventHandler Ask;
        public event TellEventHandler Tell;
        public event TraceEventHandler Trace;
        public event EulaEventHandler Eula;
        public event DownloadEventHandler Download;
        public event InstallSiteEventHandler InstallSite;
        public event CollectParametersEventHandler CollectParameters;

        #endregion

        #region Map

        /// <summary>
        /// Set from the root element's attributes by ReadFields, which matches field names exactly,
        /// so each field name must equal its attribute name.
        /// </summary>
        public bool requireadmin = false;
        public bool rollbackonfail = false;
        public string trackingPrefix = "";
        /// <summary>
        /// Only "embedded" is handled: source is then the manifest resource name of the zip payload
        /// that OpenPayload opens.
        /// </summary>
        public string sourceType = "";
        public string source = "";
        public string installpath = "";
        /// <summary>
        /// Manifest resource name of the license text; empty skips the EULA step.
        /// </summary>
        public string eula = "";

        /// <summary>
        /// Keyed by component name; a later component element with the same name replaces the
        /// earlier one.
        /// </summary>
        public Dictionary<string, component> Components = new Dictionary<string, component>();
        public List<condition> Preconditions = new List<condition>();
        private List<autocomp> _lstAutoComp = new List<autocomp>();
        /// <summary>
        /// Texts from the map's string elements, read by GetString; a repeated key keeps the last
        /// value.
        /// </summary>
        private Dictionary<string, string> _dctStrings = new Dictionary<string, string>();
        /// <summary>
        /// The raw map text, kept so SaveRecord can write an exact copy into the install folder.
        /// </summary>
        private string _sMapXml = "";

        public static RijndaelHelper ParameterEncryptor = new RijndaelHelper("Extractor.parameter");

        /// <summary>
        /// The whole text is read first and kept; disposing the reader also closes the stream.
        /// </summary>
        public void Load(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
                _sMapXml = reader.ReadToEnd();

            XmlDocument doc = new XmlDocument();
            // With no resolver the parser does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(_sMapXml);
            // Root attributes fill this object's fields first, then each child element is handled
            // by its name; children with other names are skipped.
            ReadFields(this, doc.DocumentElement);

            foreach (XmlElement e in doc.DocumentElement.SelectNodes("*"))
            {
                switch (e.Name)
                {
                    case "string":
                        _dctStrings[e.GetAttribute("key")] = e.GetAttribute("value");
                        break;
                    case "condition":
                        Preconditions.Add((condition)ReadElement(e));
                        break;
                    case "autocomp":
                        _lstAutoComp.Add((autocomp)ReadElement(e));
                        break;
                    case "component":
                        component c = (component)ReadElement(e);
                        // Only package children of a component are read. Inside a package,
                        // parameter children go to Parameters and every other child becomes a
                        // directive, so its element name must match a class (see ReadElement).
                        foreach (XmlElement ep in e.SelectNodes("package"))
                        {
                            package p = (package)ReadElement(ep);
                            foreach (XmlElement ed in ep.SelectNodes("*"))
                            {
                                if (ed.Name == "parameter")
                                    p.Parameters.Add((parameter)ReadElement(ed));
                                else
                                    p.Directives.Add(ReadElement(ed));
                            }
                            c.Packages.Add(p);
                        }
                        Components[c.name] = c;
                        break;
                }
            }
        }

        private static object ReadElement(XmlElement e)
        {
            // The element name picks the class: "path" maps to pathdirective, and any other name
            // is used as is, so "copy" becomes Extractor.copy. The lookup is case sensitive, and a
            // name with no class throws.
            string sType = e.Name == "path" ? "pathdirective" : e.Name;
            Type t = typeof(install).Assembly.GetType("Extractor." + sType);
            if (t == null)
                throw new ApplicationException("Unknown element in the install map: " + e.Name);
            object o = Activator.CreateInstance(t);
            ReadFields(o, e);
            // pathdirective also has its security and attributes text parsed by its own methods,
            // after the plain fields are set.
            if (o is pathdirective)
            {
                ((pathdirective)o).ParseSecurity(e.GetAttribute("security"));
                ((pathdirective)o).ParseAttributes(e.GetAttribute("attributes"));
            }
            return o;
        }

        /// <summary>
        /// Sets public fields by exact attribute name. Attributes with no matching field, and
        /// fields that are not bool, enum or string, are ignored. bool uses bool.Parse, so "true"
        /// or "False" work but "1" throws FormatException; enums ignore case, so check="Exists"
        /// gives enmCheck.exists.
        /// </summary>
        private static void ReadFields(object o, XmlElement e)
        {
            foreach (XmlAttribute a in e.Attributes)
            {
                FieldInfo f = o.GetType().GetField(a.Name);
                if (f == null)
                    continue;
                if (f.FieldType == typeof(bool))
                    f.SetValue(o, bool.Parse(a.Value));
                else if (f.FieldType.IsEnum)
                    f.SetValue(o, Enum.Parse(f.FieldType, a.Value, true));
                else if (f.FieldType == typeof(string))
                    f.SetValue(o, a.Value);
            }
        }

        /// <summary>
        /// A null key returns the default rather than reaching TryGetValue, which would throw.
        /// </summary>
        public string GetString(string sKey, string sDefault)
        {
            string s;
            if (sKey != null && _dctStrings.TryGetValue(sKey, out s))
                return s;
            return sDefault;
        }

        /// <summary>
        /// Falls back to the key itself, so an undefined displayKey is shown as its own text.
        /// </summary>
        public string GetString(string sKey)
        {
            return GetString(sKey, sKey);
        }

        public string PreferredInstallPath
        {
            // Environment variables are expanded, so %ProgramFiles%\App becomes the actual Program
            // Files path.
            get { return Environment.ExpandEnvironmentVariables(installpath); }
        }

        /// <summary>The value of the autocomp entry with that tag, else of the isDefault entry, else "".</summary>
        public string GetAutoCompDirectives(string sTag)
        {
            // An exact tag match wins even when it comes after a default entry; among several
            // isDefault entries the first one is used.
            autocomp def = null;
            foreach (autocomp a in _lstAutoComp)
            {
                if (a.tag == sTag)
                    return a.value;
                if (a.isDefault && def == null)
                    def = a;
            }
            return def != null ? def.value : "";
        }

        #endregion

        #region Settings and selection

        /// <summary>
        /// InstallForAllUsers picks the common desktop and programs folders for shortcuts;
        /// QuietInstall makes OnAsk answer no, skips the parameter events and fails at once on a
        /// rejected custom validation; Verbose also shows Detail messages as progress.
        /// </summary>
        public bool InstallForAllUsers = false;
        public bool QuietInstall = false;
        public bool Verbose = false;
        /// <summary>
        /// Failures counted in the last run; Run resets it to zero.
        /// </summary>
        public int Errors = 0;

        /// <summary>
        /// Filled by StateBagValueSet and emptied by ClearSettings; nothing in this class reads it.
        /// </summary>
        private Dictionary<string, object> _dctStateBag = new Dictionary<string, object>();
        /// <summary>
        /// Selected component names in selection order, which sets the order that packages install
        /// in and the reverse order of removal.
        /// </summary>
        private List<string> _lstSelected = new List<string>();
        /// <summary>
        /// The worker of the current run, stored by Run; progress goes through it while it is busy.
        /// </summary>
        private BackgroundWorker _worker = null;
        /// <summary>
        /// The percentage sent with each progress message; set before each step so that step's
        /// messages carry it.
        /// </summary>
        private int _iPercent = 0;

        /// <summary>
        /// Tests the Windows identity of the current process; under UAC a non-elevated process of
        /// an administrator account is not in the role.
        /// </summary>
        public static bool IsAdministratorContext
        {
            get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
        }

        public void StateBagValueSet(string sName, object value)
        {
            _dctStateBag[sName] = value;
        }

        /// <summary>Selects a component of the map; a name the map does not hold is ignored.</summary>
        public void SelectComponent(string sName)
        {
            // Repeated selections are ignored, so one name never installs its packages twice.
            if (Components.ContainsKey(sName) && !_lstSelected.Contains(sName))
                _lstSelected.Add(sName);
        }

        public void ClearSelectedComponents()
        {
            _lstSelected.Clear();
        }

        /// <summary>
        /// Resets what a run leaves behind but keeps the loaded map and the mode flags.
        /// </summary>
        public void ClearSettings()
        {
            _lstSelected.Clear();
            _dctStateBag.Clear();
            Errors = 0;
            _iPercent = 0;
        }

        /// <summary>
        /// Walks lazily through the selected components in selection order; the lookup does not
        /// miss because SelectComponent only adds names that the map holds.
        /// </summary>
        private IEnumerable<package> SelectedPackages
        {
            get
            {
                foreach (string s in _lstSelected)
                    foreach (package p in Components[s].Packages)
                        yield return p;
            }
        }

        public bool HasShortcutsInSelectedComponents
        {
            get
            {
                foreach (package p in SelectedPackages)
                    foreach (object d in p.Directives)
                        if (d is shortcut)
                            return true;
                return false;
            }
        }

        #endregion

        #region Previous installs

        /// <summary>
        /// Records live under Software\&lt;trackingPrefix&gt; of the given hive; writing creates
        /// the key, while reading returns null when it is absent.
        /// </summary>
        private static RegistryKey OpenRecordRoot(RegistryKey hive, string sTrackingPrefix, bool bWrite)
        {
            string sKey = @"Software\" + sTrackingPrefix;
            return bWrite ? hive.CreateSubKey(sKey) : hive.OpenSubKey(sKey);
        }

        /// <summary>
        /// Turns a target path into one registry key name, since a backslash would create nested
        /// keys; C:\Apps\Tool becomes C:_Apps_Tool.
        /// </summary>
        private static string RecordName(string sTarget)
        {
            return sTarget.Replace('\\', '_').Replace('/', '_');
        }

        /// <summary>
        /// Lists the HKEY_LOCAL_MACHINE records before the HKEY_CURRENT_USER ones; a value missing
        /// from a record reads as an empty string.
        /// </summary>
        public static List<InstallData> GetPreviousInstallList(install map)
        {
            List<InstallData> lst = new List<InstallData>();
            foreach (RegistryKey hive in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey root = OpenRecordRoot(hive, map.trackingPrefix, false))
                {
                    if (root == null)
                        continue;
                    foreach (string sName in root.GetSubKeyNames())
                    {
                        using (RegistryKey k = root.OpenSubKey(sName))
                        {
                            lst.Add(new InstallData(map.trackingPrefix, (string)k.GetValue("Date", ""), (string)k.GetValue("Target", ""),
                                (string)k.GetValue("UserContext", ""), (string)k.GetValue("Components", ""), (string)k.GetValue("Shortcuts", "")));
                        }
                    }
                }
            }
            return lst;
        }

        /// <summary>The target of the recorded install that holds sDir, else sDir.</summary>
        public string GetParentPathFromPreviousInstall(string sDir)
        {
            // Both paths are made full and lose a trailing separator, so C:\App\ equals C:\App.
            // The separator added before StartsWith keeps C:\Apps from matching a target C:\App,
            // and the ordinal comparison is case sensitive.
            string sFull = Path.GetFullPath(sDir).TrimEnd(Path.DirectorySeparatorChar);
            foreach (InstallData data in GetPreviousInstallList(this))
            {
                string sTarget = Path.GetFullPath(data.Target).TrimEnd(Path.DirectorySeparatorChar);
                if (sFull == sTarget || sFull.StartsWith(sTarget + Path.DirectorySeparatorChar))
                    return data.Target;
            }
            return sDir;
        }

        #endregion

        #region Reporting

        /// <summary>
        /// Calls the handler synchronously, on the form's thread through
        /// FormBackgroundWorker.Invoke or else on the current thread, so the caller can read fields
        /// the handler set as soon as this returns. DynamicInvoke wraps a handler's exception in
        /// TargetInvocationException; the catch rethrows the inner one.
        /// </summary>
        private void Raise(Delegate handler, object args)
        {
            if (handler == null)
                return;
            FormBackgroundWorker worker = _worker as FormBackgroundWorker;
            try
            {
                if (worker != null)
                    worker.Invoke(handler, this, args);
                else
                    handler.DynamicInvoke(this, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// While the worker is busy the message goes to ProgressChanged as UserState with the
        /// current percentage; otherwise, for example before a run, it is raised as a Trace event.
        /// </summary>
        public void ReportProgress(string sMessage)
        {
            if (_worker != null && _worker.IsBusy)
                _worker.ReportProgress(_iPercent, sMessage);
            else
                TraceMessage(sMessage);
        }

        /// <summary>
        /// Stores the percentage first so the message carries it.
        /// </summary>
        private void ReportProgress(int iPercent, string sMessage)
        {
            _iPercent = iPercent;
            ReportProgress(sMessage);
        }

        private void TraceMessage(string sMessage)
        {
            Raise(Trace, new TraceEventArgs(sMessage));
        }

        /// <summary>
        /// Always traced; shown as progress only in Verbose mode.
        /// </summary>
        private void Detail(string sMessage)
        {
            TraceMessage(sMessage);
            if (Verbose)
                ReportProgress(sMessage);
        }

        /// <summary>
        /// Counts the failure and shows its message; the caller decides whether the run goes on.
        /// </summary>
        private void Fail(string sMessage)
        {
            Errors++;
            ReportProgress(sMessage);
        }

        /// <summary>
        /// Serves IInstallProgress for custom installs; a quiet install answers no without raising
        /// Ask.
        /// </summary>
        public bool OnAsk(string sMessage)
        {
            if (QuietInstall)
                return false;
            AskEventArgs args = new AskEventArgs(sMessage);
            Raise(Ask, args);
            return !args.Cancel;
        }

        #endregion

        #region Install

        /// <summary>
        /// The delegate defers RunInstall until Run has stored the worker and reset Errors.
        /// </summary>
        public void Install(BackgroundWorker worker, InstallData data)
        {
            Run(worker, GetString("installing", "Installing") + " " + data.Target, delegate { RunInstall(data); });
        }

        /// <summary>Runs one action on the worker; what it throws counts in Errors.</summary>
        private void Run(BackgroundWorker worker, string sMessage, Action action)
        {
            // Stored before the first report so even the opening message goes through the worker.
            _worker = worker;
            Errors = 0;
            ReportProgress(0, sMessage);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // An exception escaping the action ends the run and counts once; failures of
                // single directives are caught inside the loops and do not end it.
                Fail(ex.Message);
            }
        }

        private void RunInstall(InstallData data)
        {
            // A failed precondition or a declined EULA counts as one error and stops before
            // anything is written.
            if (!CheckPreconditions() || !AcceptEula())
            {
                Errors++;
                return;
            }

            List<package> packages = new List<package>(SelectedPackages);
            // One step per package and per directive, plus 2 so the loop stays below 100 until the
            // final report. Two packages with 3 and 1 directives give 2+4+2 = 8 steps: the first
            // package reports 12%, its directives 25, 37 and 50, the second package 62 and its
            // directive 75.
            int iSteps = 2;
            foreach (package p in packages)
                iSteps += p.Directives.Count + 1;
            int iStep = 0;

            // The target must exist before the directives run and before SaveRecord writes the map
            // copy into it.
            Directory.CreateDirectory(data.Target);
            // The payload is opened once for all packages; if it is missing, the exception reaches
            // Run's catch before any package runs.
            using (ZipArchive payload = OpenPayload())
            {
                foreach (package p in packages)
                {
                    ReportProgress(++iStep * 100 / iSteps, GetString("package", "Package") + " " + p.name);
                    // Packages without parameters skip collection; a cancel stops the whole
                    // install before SaveRecord, so no record is written.
                    if (p.Parameters.Count > 0 && !CollectPackageParameters(p))
                    {
                        Fail(GetString("installcancelled", "Install cancelled."));
                        return;
                    }

                    foreach (object d in p.Directives)
                    {
                        // Set before the directive runs so its Detail and failure messages carry
                        // this step's percentage.
                        _iPercent = ++iStep * 100 / iSteps;
                        try
                        {
                            RunDirective(d, p, data, payload);
                        }
                        catch (Exception ex)
                        {
                            // The failure is counted and shown with the directive's class name,
                            // such as "copy: " and the message, and the next directive still runs.
                            Fail(d.GetType().Name + ": " + ex.Message);
                        }
                    }
                }
            }

            // Reached only when the loops finish, and then the record is written even if some
            // directives failed.
            SaveRecord(data);
            ReportProgress(100, Errors == 0 ? GetString("installcomplete", "Install complete.") : Errors + " " + GetString("installerrors", "error(s) during install."));
        }

        private bool CheckPreconditions()
        {
            foreach (condition c in Preconditions)
            {
                // Only exists checks are evaluated; conditions with any other check are skipped.
                if (c.check != condition.enmCheck.exists)
                    continue;
                // The tag is a path that may hold environment variables; a file or a folder at
                // that path meets the condition.
                string sPath = Environment.ExpandEnvironmentVariables(c.tag);
                if (File.Exists(sPath) || Directory.Exists(sPath))
                {
                    Detail("Condition met: " + sPath);
                    continue;
                }

                // displayKey is looked up as a string key, and the key itself is shown when no
                // string has it.
                string sMessage = GetString(c.displayKey);
                // exit tells the user and stops; download raises Download with the condition's URL
                // and moves on to the next condition unless the handler cancels.
                if (c.response == condition.enmResponse.exit)
                {
                    Raise(Tell, new TellEventArgs(sMessage));
                    ReportProgress(sMessage);
                    return false;
                }

                DownloadEventArgs args = new DownloadEventArgs(c.url, sMessage);
                Raise(Download, args);
                if (args.Cancel)
                {
                    ReportProgress(sMessage);
                    return false;
                }
            }
            return true;
        }

        private bool AcceptEula()
        {
            if (string.IsNullOrEmpty(eula))
                return true;
            EulaEventArgs args = new EulaEventArgs(eula);
            Raise(Eula, args);
            if (args.CancelInstall)
                ReportProgress(GetString("euladeclined", "The license agreement was declined."));
            return !args.CancelInstall;
        }

        /// <summary>Collects the package's parameters until its custom install, if any, accepts them.</summary>
        private bool CollectPackageParameters(package p)
        {
            // The plug-in is created once per package, so the same instance validates each round.
            CustomInstall custom = string.IsNullOrEmpty(p.custominstall) ? null : CreateCustomInstall(p.custominstall);
            // Each round raises CollectParameters (skipped when quiet) and then lets the plug-in
            // validate; a rejection starts another round, while a quiet install fails at once
            // because no one could change the values.
            while (true)
            {
                if (!QuietInstall)
                {
                    CollectParametersEventArgs args = new CollectParametersEventArgs(p.Parameters);
                    Raise(CollectParameters, args);
                    if (args.Cancel)
                        return false;
                }
                if (custom == null || custom.EndCollectParameters(InstallAction.Install, this, p) == CustomInstall.CustomInstallValidateResponse.ValidateOK)
                    return true;
                if (QuietInstall)
                    return false;
            }
        }

        private static CustomInstall CreateCustomInstall(string sAssembly)
        {
            // The plug-in assembly is looked for beside the Extractor assembly; the first
            // non-abstract CustomInstall subclass found is created through its parameterless
            // constructor.
            string sPath = Path.Combine(Path.GetDirectoryName(typeof(install).Assembly.Location), sAssembly);
            foreach (Type t in Assembly.LoadFrom(sPath).GetTypes())
            {
                if (t.IsSubclassOf(typeof(CustomInstall)) && !t.IsAbstract)
                    return (CustomInstall)Activator.CreateInstance(t);
            }
            throw new ApplicationException("No custom install found in " + sAssembly);
        }

        private ZipArchive OpenPayload()
        {
            // Only sourceType "embedded" is read; any other type, or a missing resource, throws.
            Stream stream = sourceType == "embedded" ? General.Loader.GetResourceStream(source) : null;
            if (stream == null)
                throw new ApplicationException("Source file not embedded; (sourcetype = " + sourceType + ").");
            // The ZipArchive takes over the resource stream and disposes it along with itself.
            return new ZipArchive(stream, ZipArchiveMode.Read);
        }

        /// <summary>The payload files under a copy's source, as (entry, installed path) pairs.</summary>
        private static IEnumerable<KeyValuePair<ZipArchiveEntry, string>> CopiedFiles(copy c, string sTarget, ZipArchive payload)
        {
            // Names are compared with forward slashes, and folder entries ending in / are skipped.
            // The rest of each name after the source prefix is joined under target: source "bin/",
            // entry "bin/x/a.dll" and target "app" give <Target>\app\x/a.dll. Install and removal
            // both call this, so removal finds the files that install copied.
            string sSource = c.source.Replace('\\', '/');
            foreach (ZipArchiveEntry entry in payload.Entries)
            {
                string sName = entry.FullName.Replace('\\', '/');
                if (sName.EndsWith("/") || !sName.StartsWith(sSource))
                    continue;
                yield return new KeyValuePair<ZipArchiveEntry, string>(entry, Path.Combine(Path.Combine(sTarget, c.target), sName.Substring(sSource.Length)));
            }
        }

        private void RunDirective(object d, package p, InstallData data, ZipArchive payload)
        {
            if (d is copy)
            {
                foreach (KeyValuePair<ZipArchiveEntry, string> file in CopiedFiles((copy)d, data.Target, payload))
                {
                    // Subfolders are created as needed, and an existing file is overwritten.
                    Directory.CreateDirectory(Path.GetDirectoryName(file.Value));
                    file.Key.ExtractToFile(file.Value, true);
                    Detail("Copied " + file.Value);
                }
            }
            else if (d is pathdirective)
            {
                pathdirective pd = (pathdirective)d;
                // path is relative to the install target. With create set the folder is made, each
                // parsed attribute is OR-ed into it, and all access rules are added before the ACL
                // is written back once.
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(data.Target, pd.path));
                if (pd.create)
                    dir.Create();
                foreach (FileAttributes a in pd.Attributes)
                    dir.Attributes |= a;
                if (pd.Security.Count > 0)
                {
                    DirectorySecurity sec = dir.GetAccessControl();
                    foreach (FileSystemAccessRule rule in pd.Security)
                        sec.AddAccessRule(rule);
                    dir.SetAccessControl(sec);
                }
                Detail("Path " + dir.FullName);
            }
            else if (d is xmlvalue)
            {
                SetXmlValue((xmlvalue)d, p, data.Target);
            }
            else if (d is shortcut)
            {
                shortcut s = (shortcut)d;
                foreach (string sFolder in ShortcutFolders(data))
                {
                    Directory.CreateDirectory(sFolder);
                    string sFile = Path.Combine(sFolder, s.name + ".url");
                    File.WriteAllText(sFile, "[InternetShortcut]\r\nURL=file:///" + Path.Combine(data.Target, s.target).Replace('\\', '/').TrimStart('/') + "\r\n");
                    Detail("Shortcut " + sFile);
                }
            }
            else if (d is site)
            {
                site s = (site)d;
                InstallSiteEventArgs args = new InstallSiteEventArgs();
                args.Target = Path.Combine(data.Target, s.target);
                args.Name = s.name;
                args.FrameworkVersion = s.framework;
                // The host does the web-site work in the InstallSite handler; if the handler
                // leaves Succeeded false, this directive fails and is counted.
                Raise(InstallSite, args);
                if (!args.Succeeded)
                    throw new ApplicationException(GetString("sitefailed", "Web site was not installed: ") + s.name);
                ReportProgress(args.URL);
            }
        }

        private void SetXmlValue(xmlvalue x, package p, string sTarget)
        {
            // Each [name] in the value is replaced with that parameter's value; "Server=[db]" with
            // db = sql1 gives "Server=sql1".
            string sValue = x.value;
            foreach (parameter par in p.Parameters)
                sValue = sValue.Replace("[" + par.name + "]", par.Value);

            string sFile = Path.Combine(sTarget, x.file);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(sFile);
            XmlNode node = doc.SelectSingleNode(x.xpath);
            // With create set, a missing last step is added under its parent: "@name" makes an
            // attribute and any other step a child element, so /configuration/appSettings/@mode
            // adds mode to appSettings. Only the last step is created; the parent must already
            // exist or the node stays null and the method throws.
            if (node == null && x.create)
            {
                int iSlash = x.xpath.LastIndexOf('/');
                XmlNode parent = doc.SelectSingleNode(x.xpath.Substring(0, iSlash));
                string sStep = x.xpath.Substring(iSlash + 1);
                if (parent != null && sStep.StartsWith("@"))
                    node = parent.Attributes.Append(doc.CreateAttribute(sStep.Substring(1)));
                else if (parent != null)
                    node = parent.AppendChild(doc.CreateElement(sStep));
            }
            if (node == null)
                throw new ApplicationException("No node at " + x.xpath);
            // An attribute takes the value directly; an element gets it as its whole text, which
            // replaces any child nodes.
            if (node is XmlAttribute)
                node.Value = sValue;
            else
                node.InnerText = sValue;
            doc.Save(sFile);
            Detail("Set " + x.xpath + " in " + sFile);
        }

        /// <summary>The desktop, start menu and quick launch folders that data.Shortcuts names.</summary>
        private IEnumerable<string> ShortcutFolders(InstallData data)
        {
            // Shortcuts is a comma list such as "desktop, menu"; unknown names and blanks are
            // skipped, and the quick launch folder is always the current user's.
            foreach (string s in (data.Shortcuts ?? "").Split(','))
            {
                string sFolder = "";
                switch (s.Trim())
                {
                    case "desktop":
                        sFolder = Environment.GetFolderPath(InstallForAllUsers ? Environment.SpecialFolder.CommonDesktopDirectory : Environment.SpecialFolder.DesktopDirectory);
                        break;
                    case "menu":
                        sFolder = Environment.GetFolderPath(InstallForAllUsers ? Environment.SpecialFolder.CommonPrograms : Environment.SpecialFolder.Programs);
                        break;
                    case "quick":
                        sFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch");
                        break;
                }
                if (!string.IsNullOrEmpty(sFolder))
                    yield return sFolder;
            }
        }

        private void SaveRecord(InstallData data)
        {
            // The map copy goes into the target folder before the registry record is written.
            File.WriteAllText(data.InstallFileName, _sMapXml);
            // "admin" records go under HKEY_LOCAL_MACHINE and all others under HKEY_CURRENT_USER,
            // with one subkey per target, so reinstalling to the same folder overwrites its
            // record.
            using (RegistryKey root = OpenRecordRoot(data.UserContext == "admin" ? Registry.LocalMachine : Registry.CurrentUser, data.TrackingPrefix, true))
            using (RegistryKey k = root.CreateSubKey(RecordName(data.Target)))
            {
                k.SetValue("Date", data.Date);
                k.SetValue("Target", data.Target);
                k.SetValue("UserContext", data.UserContext);
                k.SetValue("Components", data.Components);
                k.SetValue("Shortcuts", data.Shortcuts);
            }
            Detail("Recorded install " + data.InstallFileName);
        }

        #endregion

        #region UnInstall

        public void UnInstall(BackgroundWorker worker, InstallData data)
        {
            Run(worker, GetString("uninstalling", "Removing") + " " + data.Target, delegate { RunUnInstall(data); });
        }

        private void RunUnInstall(InstallData data)
        {

            // All directives of the selected packages are undone last to first, the reverse of the
            // order the install made them in.
            List<object> directives = new List<object>();
            foreach (package p in SelectedPackages)
                directives.AddRange(p.Directives);
            directives.Reverse();

            using (ZipArchive payload = OpenPayload())
            {
                for (int i = 0; i < directives.Count; i++)
                {
                    // Count + 1 keeps the loop below 100; 3 directives give 25, 50 and 75.
                    _iPercent = (i + 1) * 100 / (directives.Count + 1);
                    try
                    {
                        UndoDirective(directives[i], data, payload);
                    }
                    catch (Exception ex)
                    {
                        Fail(directives[i].GetType().Name + ": " + ex.Message);
                    }
                }
            }

            // After the directives, the map copy is deleted, empty folders under the target are
            // removed, and the registry record is deleted, which raises no error when it is
            // already absent.
            if (File.Exists(data.InstallFileName))
                File.Delete(data.InstallFileName);
            RemoveEmptyFolders(data.Target);
            using (RegistryKey root = OpenRecordRoot(data.UserContext == "admin" ? Registry.LocalMachine : Registry.CurrentUser, data.TrackingPrefix, true))
                root.DeleteSubKeyTree(RecordName(data.Target), false);
            ReportProgress(100, GetString("uninstallcomplete", "Removal complete."));
        }

        public void UnInstallPurge(BackgroundWorker worker, InstallData data)
        {
            // UnInstall runs first, and then the whole target folder is deleted along with any
            // files the payload did not place there.
            UnInstall(worker, data);
            if (Directory.Exists(data.Target))
                Directory.Delete(data.Target, true);
            ReportProgress(GetString("purgecomplete", "Install folder deleted."));
        }

        private void UndoDirective(object d, InstallData data, ZipArchive payload)
        {
            // Only files at the paths a copy would produce are deleted, so other files in the
            // target stay; xmlvalue directives have no branch here and are not reversed.
            if (d is copy)
            {
                foreach (KeyValuePair<ZipArchiveEntry, string> file in CopiedFiles((copy)d, data.Target, payload))
                {
                    if (File.Exists(file.Value))
                    {
                        File.Delete(file.Value);
                        Detail("Deleted " + file.Value);
                    }
                }
            }
            else if (d is pathdirective && ((pathdirective)d).create)
            {
                // Only folders that the directive created are cleaned, and only the ones left
                // empty.
                RemoveEmptyFolders(Path.Combine(data.Target, ((pathdirective)d).path));
            }
            else if (d is shortcut)
            {
                foreach (string sFolder in ShortcutFolders(data))
                {
                    string sFile = Path.Combine(sFolder, ((shortcut)d).name + ".url");
                    if (File.Exists(sFile))
                        File.Delete(sFile);
                }
            }
            else if (d is site)
            {
                string sName = ((site)d).name;
                IISHelper iis = IISHelperClass.Create();
                SiteInfo[] sites = iis.GetWebsiteList();
                // A website with the directive's name is removed as a website; otherwise the name
                // is treated as an application folder of the first website, which is how
                // General.AddSiteToIIS adds one.
                SiteInfo named = Array.Find(sites, delegate(SiteInfo si) { return si.Name == sName; });
                if (named != null)
                    iis.RemoveWebsite(named.SiteID, sName);
                else if (sites.Length > 0)
                    iis.RemoveApplicationFolder(sites[0].SiteID, sName);
                Detail("Removed web site " + sName);
            }
        }

        /// <summary>Deletes sDir and the folders below it that are left empty.</summary>
        private static void RemoveEmptyFolders(string sDir)
        {
            // Depth first: subfolders are cleaned before the folder itself is checked, so a folder
            // that still holds any file is kept along with every folder above it.
            if (!Directory.Exists(sDir))
                return;
            foreach (string sSub in Directory.GetDirectories(sDir))
                RemoveEmptyFolders(sSub);
            if (Directory.GetFileSystemEntries(sDir).Length == 0)
                Directory.Delete(sDir);
        }

        #endregion
    }
}
