/*
 * Exercises the installer's command-line jobs in two ways. Some tests start Extractor.exe under
 * mono as a child process and check its exit code and the files and records it leaves. The others
 * call frmMain.Run in this process, with timers that answer dialogs and close the wizard. Each
 * test instance gets its own temporary target path. The constructor points the shared Sample map
 * at the SampleProduct prefix, so GetPreviousInstallList sees what the exe recorded. Dispose
 * purges each record found under that prefix and then deletes the target folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Extractor;
using Xunit;

namespace Tests
{
    /// <summary>The command-line jobs, through Extractor.exe as a process or frmMain.Run in this one.</summary>
    public class CommandLineTests : IDisposable
    {
        /// <summary>
        /// The path is resolved from the test output folder, two levels up and into bin. Extractor
        /// starts it through mono rather than directly.
        /// </summary>
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "Extractor.exe"));
        /// <summary>
        /// The path is unique per test instance and is not created here. Tests that need the folder
        /// to exist create it themselves; otherwise the install creates it.
        /// </summary>
        readonly string _sTarget = Path.Combine(Path.GetTempPath(), "ext-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One map is shared by every test in the class. Engine.Sample gives it a random prefix,
        /// which the constructor then replaces.
        /// </summary>
        static readonly install Sample = Engine.Sample();

        public CommandLineTests()
        {
            // The sample map's prerequisite is present, so no download is offered.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".sample-prereq"));
            // Engine.Sample sets a random "Test…" prefix. The exe records installs under the
            // prefix its embedded map carries, and the extract test finds
            // trackingPrefix="SampleProduct" in that map. Setting it here lets lookups through
            // Sample find those records.
            Sample.trackingPrefix = "SampleProduct";
        }

        public void Dispose()
        {
            // Each record a test left behind is purged, so the next test starts from an empty
            // list.
            foreach (InstallData data in install.GetPreviousInstallList(Sample))
            {
                // A fresh map is built for each record, with the same prefix and that record's
                // components selected, so Purge acts on exactly what that install chose.
                install map = Engine.Sample();
                map.trackingPrefix = "SampleProduct";
                foreach (string s in data.Components.Split(','))
                    map.SelectComponent(s);
                Engine.Run(map, install.InstallAction.Purge, data);
            }
            // This still runs when nothing was recorded, for example after the rollback test,
            // which creates the folder itself.
            if (Directory.Exists(_sTarget))
                Directory.Delete(_sTarget, true);
        }

        static int Extractor(string sArgs, string sDir)
        {
            // The exe path is quoted so that a space in it does not split the arguments.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + sArgs);
            psi.UseShellExecute = false;
            // /extract and /extractall write into the working directory, which is why the extract
            // test passes _sTarget here.
            psi.WorkingDirectory = sDir;
            using (Process p = Process.Start(psi))
            {
                // 60000 ms is one minute. ExitCode is read only after WaitForExit has returned
                // true.
                Assert.True(p.WaitForExit(60000), "Extractor.exe " + sArgs + " did not finish");
                return p.ExitCode;
            }
        }

        /// <summary>Runs frmMain.Run, answering its dialogs, and closes the wizard once it is done or watch says so.</summary>
        static int RunWizard(Dictionary<string, object> args, DialogResult dialogAnswer, Func<frmMain, bool> watch, List<string> dialogs)
        {
            // Each dialog gets the same fixed answer, and its type name is appended to dialogs.
            Timer answers = Engine.AnswerDialogs(delegate { return dialogAnswer; }, dialogs);
            // A Windows Forms timer ticks on the thread that pumps messages. frmMain.Run blocks in
            // its own loop, so both timers must be started before it is called.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (frmMain frm in Application.OpenForms.OfType<frmMain>().ToList())
                {
                    // cmdNext is private, so it is read through reflection. Its text becomes
                    // "Close" when the wizard has finished.
                    Button next = (Button)typeof(frmMain).GetField("cmdNext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
                    if (watch(frm) || (next.Enabled && next.Text == "Close"))
                    {
                        // Both timers are stopped before the form closes, so that neither ticks
                        // against a closed wizard.
                        timer.Stop();
                        answers.Stop();
                        frm.Close();
                    }
                }
            };
            timer.Start();
            // The return value is the wizard's exit code. The rollback test expects -1 from it.
            return frmMain.Run(args);
        }

        [Fact]
        public void QuietPackageInstallAsAProcessExitsZero()
        {
            // "docs" followed by "docs-" shows that a later negation removes an earlier selection.
            // The asserts expect no docs folder and a recorded component list of just "core".
            string sArgs = "/InstallDir:" + _sTarget + " /Components:core,docs,docs- /QuietInstall /AcceptEULA";
            Assert.Equal(0, Extractor(sArgs, Path.GetTempPath()));

            Assert.True(File.Exists(Path.Combine(_sTarget, "app.exe")));
            Assert.False(Directory.Exists(Path.Combine(_sTarget, "docs")));
            InstallData data = Assert.Single(install.GetPreviousInstallList(Sample));
            Assert.Equal("core", data.Components);
            // "MM-dd-yyyy" is 10 characters long. That is the date prefix of the record's
            // "MM-dd-yyyy hh-mm-ss tt" style stamp.
            Assert.Equal(DateTime.Now.ToString("MM-dd-yyyy"), data.Date.Substring(0, 10));
        }

        [Fact]
        public void NegatedComponentIsLeftOutWithoutAPreviousInstall()
        {
            string sConfig = _sTarget + "-iis.xml";
            // The variable is set before the child starts, so the exe inherits it. ServerManager
            // in this process then reads the same file.
            Environment.SetEnvironmentVariable("IIS_STANDIN_CONFIG", sConfig);
            try
            {
                Assert.Equal(0, Extractor("/InstallDir:" + _sTarget + " /Components:core,web- /QuietInstall /AcceptEULA", Path.GetTempPath()));

                Assert.True(File.Exists(Path.Combine(_sTarget, "app.exe")));
                Assert.False(Directory.Exists(Path.Combine(_sTarget, "web")));
                // A null application shows that the web component's site directive did not run.
                Assert.Null(new Microsoft.Web.Administration.ServerManager().Sites[0].Applications["/sample"]);
                Assert.Equal("core", Assert.Single(install.GetPreviousInstallList(Sample)).Components);
            }
            finally
            {
                File.Delete(sConfig);
            }
        }

        [Fact]
        public void QuietInstallWithAFailingDirectiveRollsBackAndReturnsMinusOne()
        {
            Directory.CreateDirectory(_sTarget);
            // A file named logs occupies the path where the install creates a folder, so that step
            // fails.
            File.WriteAllText(Path.Combine(_sTarget, "logs"), "a file where the install makes a folder");
            List<string> dialogs = new List<string>();
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["InstallDir"] = _sTarget;
            args["Components"] = "core";
            args["QuietInstall"] = true;
            args["AcceptEULA"] = true;

            // The run expects -1 and exactly one dialog, answered Yes. After rollback app.exe is
            // gone, the pre-existing logs file remains, and no install is recorded.
            Assert.Equal(-1, RunWizard(args, DialogResult.Yes, delegate { return false; }, dialogs));

            Assert.Single(dialogs);
            Assert.False(File.Exists(Path.Combine(_sTarget, "app.exe")));
            Assert.True(File.Exists(Path.Combine(_sTarget, "logs")));
            Assert.Empty(install.GetPreviousInstallList(Sample));
        }

        [Fact]
        public void AutoCompSelectsByTagOrTheDefaultAndQuestionMarkLeavesTheBoxToTheUser()
        {
            // A known tag gives its own directive list. An unknown tag gives the default list, and
            // a map without any gives "". The wizard checks below show what each suffix leaves
            // checked and enabled.
            Assert.Equal("core,web?,docs??", Sample.GetAutoCompDirectives("server"));
            Assert.Equal("core,docs", Sample.GetAutoCompDirectives("nosuchtag"));
            Assert.Equal("", Engine.Load("<install/>").GetAutoCompDirectives("server"));

            foreach (string sTag in new string[] { "server", "nosuchtag" })
            {
                Dictionary<string, CheckBox> boxes = null;
                Dictionary<string, object> args = new Dictionary<string, object>();
                args["AutoComp"] = sTag;
                // The watch callback captures the component checkboxes, keyed by Tag, on its first
                // tick and returns true, so the wizard closes straight away. Dialogs are answered
                // No.
                RunWizard(args, DialogResult.No, delegate(frmMain frm)
                {
                    Panel pnl = (Panel)typeof(frmMain).GetField("pnlComponents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
                    boxes = pnl.Controls.OfType<CheckBox>().ToDictionary(c => c.Tag.ToString());
                    return true;
                }, new List<string>());

                // core is checked and locked for both tags. With "server", web is checked and
                // enabled and docs is unchecked. With the unknown tag, docs is checked.
                Assert.True(boxes["core"].Checked && !boxes["core"].Enabled);
                Assert.Equal(sTag == "server", boxes["web"].Checked && boxes["web"].Enabled);
                Assert.Equal(sTag != "server", boxes["docs"].Checked);
            }
        }

        [Fact]
        public void ExtractWritesThePayloadAndExtractAllTheMapToo()
        {
            Directory.CreateDirectory(_sTarget);
            Assert.Equal(0, Extractor("/extract", _sTarget));
            Assert.Equal(new[] { "payload.zip" }, Directory.GetFiles(_sTarget).Select(Path.GetFileName).ToArray());

            Assert.Equal(0, Extractor("/extractall", _sTarget));
            // The names are sorted because Directory.GetFiles returns them in no guaranteed order.
            Assert.Equal(new[] { "install.xml", "payload.zip" }, Directory.GetFiles(_sTarget).Select(Path.GetFileName).OrderBy(s => s).ToArray());
            Assert.Contains("trackingPrefix=\"SampleProduct\"", File.ReadAllText(Path.Combine(_sTarget, "install.xml")));
        }
    }
}
