/*
 * Exercises EULA handling, parameter collection and the parameter editors against one shared
 * install map that has a single required folder parameter written into app.config. Each install
 * test loads that map, builds InstallData for the core component, hooks the map's Eula,
 * CollectParameters and Ask events, runs Engine.Run and reads the written value back with
 * ReportLocation. Clean runs in a finally block, so a failed assertion still forgets the map and
 * removes the target folder. The map text and both helpers are internal because the wizard tests
 * reuse them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Extractor;
using Xunit;

namespace Tests
{
    public class EulaAndParameterTests
    {
        /// <summary>
        /// ReportLocation starts empty and required, the core folder is copied to the target root,
        /// and the xmlvalue step writes the collected value into app.config through the
        /// [ReportLocation] placeholder.
        /// </summary>
        internal const string Map =
            "<install trackingPrefix='x' sourceType='embedded' source='payload.zip' eula='eula.txt'>" +
            "<component name='core' displaykey='core'><package name='main' custominstall='BraraNix.dll'>" +
            "<parameter name='ReportLocation' type='folder' required='true' value=''/>" +
            "<copy source='core/' target=''/>" +
            "<xmlvalue file='app.config' xpath=\"/configuration/appSettings/add[@key='ReportLocation']/@value\" value='[ReportLocation]'/>" +
            "</package></component></install>";

        /// <summary>
        /// Reads back what the install wrote into the target's app.config. Load throws if the file
        /// is absent and a missing appSettings key leaves SelectSingleNode null, so call this only
        /// after a successful install.
        /// </summary>
        internal static string ReportLocation(InstallData data)
        {
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(data.Target, "app.config"));
            return config.SelectSingleNode("/configuration/appSettings/add[@key='ReportLocation']/@value").Value;
        }

        /// <summary>
        /// Forgets the map first, then deletes the target tree recursively; the existence check
        /// lets it run after an install that created nothing.
        /// </summary>
        internal static void Clean(install map, InstallData data)
        {
            Engine.Forget(map);
            if (Directory.Exists(data.Target))
                Directory.Delete(data.Target, true);
        }

        [Fact]
        public void EulaAcceptedInstallsAndDeclinedStops()
        {
            install map = Engine.Load(Map);
            map.QuietInstall = true;
            InstallData data = Engine.Data(map, "core");
            // Sets the required parameter directly because no CollectParameters handler is
            // attached; "." is the value the second run expects back in app.config.
            map.Components["core"].Packages[0].Parameters[0].Value = ".";
            string sText = null;
            bool bDecline = true;
            // Records the EULA text and declines or accepts according to bDecline, which the
            // closure reads at call time, so flipping it between the runs changes the answer.
            map.Eula += delegate(object sender, install.EulaEventArgs args)
            {
                using (StreamReader r = new StreamReader(args.OpenEULATextStream()))
                    sText = r.ReadToEnd();
                args.CancelInstall = bDecline;
            };
            try
            {
                // The first run declines: it is expected to count one error, copy nothing and
                // leave no previous-install entry for the map.
                Engine.Run(map, install.InstallAction.Install, data);
                Assert.StartsWith("SAMPLE PRODUCT LICENSE AGREEMENT", sText);
                Assert.Equal(1, map.Errors);
                Assert.False(File.Exists(Path.Combine(data.Target, "app.exe")));
                Assert.Empty(install.GetPreviousInstallList(map));

                // The same map and data run again with acceptance, and Errors is expected back at
                // zero, so the assertion treats Errors as counting only this run.
                bDecline = false;
                Engine.Run(map, install.InstallAction.Install, data);
                Assert.True(map.Errors == 0, Engine.Reported);
                Assert.Equal(".", ReportLocation(data));
            }
            finally
            {
                Clean(map, data);
            }
        }

        [Fact]
        public void CancelInTheParametersDialogStopsTheInstall()
        {
            install map = Engine.Load(Map);
            InstallData data = Engine.Data(map, "core");
            map.Eula += delegate(object sender, install.EulaEventArgs args) { args.CancelInstall = false; };
            // Cancelling parameter collection after the EULA is accepted must end with one error
            // and no copied files.
            map.CollectParameters += delegate(object sender, install.CollectParametersEventArgs args) { args.Cancel = true; };
            try
            {
                Engine.Run(map, install.InstallAction.Install, data);
                Assert.Equal(1, map.Errors);
                Assert.False(File.Exists(Path.Combine(data.Target, "app.exe")));
            }
            finally
            {
                Clean(map, data);
            }
        }

        [Fact]
        public void BraraNixAsksAboutAMissingFolderYesCollectsAgainNoGoesOn()
        {
            // A unique name under the temp path that is never created, so the folder is missing on
            // every pass.
            string sMissing = Path.Combine(Path.GetTempPath(), "no-such-folder-" + Guid.NewGuid().ToString("N"));
            // When bChange is true, the handler answers the question with Cancel false, which must
            // lead to a second collection; when it is false, Cancel is true and the missing path
            // is kept.
            foreach (bool bChange in new bool[] { true, false })
            {
                install map = Engine.Load(Map);
                InstallData data = Engine.Data(map, "core");
                List<string> asked = new List<string>();
                int iCollected = 0;
                map.Eula += delegate(object sender, install.EulaEventArgs args) { args.CancelInstall = false; };
                map.CollectParameters += delegate(object sender, install.CollectParametersEventArgs args)
                {
                    // The first collection yields the missing folder and every later one the temp
                    // folder, so iCollected counts the collections.
                    args.Parameters[0].Value = ++iCollected == 1 ? sMissing : Path.GetTempPath();
                };
                map.Ask += delegate(object sender, install.AskEventArgs args)
                {
                    asked.Add(args.Message);
                    args.Cancel = !bChange;
                };
                try
                {
                    Engine.Run(map, install.InstallAction.Install, data);
                    Assert.True(map.Errors == 0, Engine.Reported);
                    // Exactly one question is expected in both passes, and the message text
                    // includes two spaces before the newline.
                    Assert.Equal("Path does not exist: " + sMissing + "  \nDo you want to change it?", Assert.Single(asked));
                    Assert.Equal(bChange ? 2 : 1, iCollected);
                    // With bChange true, collection 1 gives the missing path, the question
                    // follows, and collection 2 gives the temp path, which lands in app.config;
                    // with false, the missing path is written as it is.
                    Assert.Equal(bChange ? Path.GetTempPath() : sMissing, ReportLocation(data));
                }
                finally
                {
                    Clean(map, data);
                }
            }
        }

        [Fact]
        public void AnEmptyReportLocationIsAskedAboutOrInAQuietInstallLetThrough()
        {
            // In the interactive pass, the empty first value must cause one question and a second
            // collection that yields the temp path; in the quiet pass, there is no question and ""
            // is written.
            foreach (bool bQuiet in new bool[] { false, true })
            {
                install map = Engine.Load(Map);
                map.QuietInstall = bQuiet;
                InstallData data = Engine.Data(map, "core");
                map.Eula += delegate(object sender, install.EulaEventArgs args) { args.CancelInstall = false; };
                int iCollected = 0;
                map.CollectParameters += delegate(object sender, install.CollectParametersEventArgs args)
                {
                    args.Parameters[0].Value = ++iCollected == 1 ? "" : Path.GetTempPath();
                };
                List<string> asked = new List<string>();
                // Leaves Cancel untouched, and the interactive pass then expects the parameters to
                // be collected again.
                map.Ask += delegate(object sender, install.AskEventArgs args) { asked.Add(args.Message); };
                try
                {
                    Engine.Run(map, install.InstallAction.Install, data);
                    Assert.True(map.Errors == 0, Engine.Reported);
                    Assert.Equal(bQuiet ? 0 : 1, asked.Count);
                    Assert.Equal(bQuiet ? "" : Path.GetTempPath(), ReportLocation(data));
                }
                finally
                {
                    Clean(map, data);
                }
            }
        }

        [Fact]
        public void ListTrueFalseAndIntegerEditorsShowTheValueAndSaveTheChoice()
        {
            // Builds one parameter per editor type, all sharing the options "slow, fast";
            // Enum.Parse maps the type text to parameter.enmParameterType.
            List<parameter> ps = new List<parameter>();
            foreach (string[] a in new[] { new[] { "Mode", "list", "fast" }, new[] { "Flag", "truefalse", "False" }, new[] { "Count", "integer", "250" } })
            {
                parameter p = new parameter();
                p.name = a[0];
                p.type = (parameter.enmParameterType)Enum.Parse(typeof(parameter.enmParameterType), a[1]);
                p.Value = a[2];
                p.options = "slow, fast";
                ps.Add(p);
            }
            using (ParameterListCtrl ctrl = new ParameterListCtrl())
            {
                ctrl.DataSource = ps;
                // Editors are looked up by parameter name, searching nested controls, and the list
                // editor must preselect the stored "fast".
                ComboBox mode = (ComboBox)ctrl.Controls.Find("Mode", true)[0];
                Assert.Equal("fast", mode.SelectedItem);
                // The integer text "250" must appear as 250 in the NumericUpDown.
                Assert.Equal(250, ((NumericUpDown)ctrl.Controls.Find("Count", true)[0]).Value);

                // Index 0 selects "slow" in the list editor and, going by the expected result,
                // "True" in the true/false editor.
                mode.SelectedIndex = 0;
                ((ComboBox)ctrl.Controls.Find("Flag", true)[0]).SelectedIndex = 0;
                // The private ctrl_SyncBack handler is invoked by reflection with the mode combo
                // as sender, and the assertion after it expects all three values written back,
                // including the unchanged count.
                typeof(ParameterListCtrl).GetMethod("ctrl_SyncBack", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ctrl, new object[] { mode, EventArgs.Empty });
                Assert.Equal(new[] { "slow", "True", "250" }, ps.Select(p => p.Value).ToArray());
            }
        }
    }
}
