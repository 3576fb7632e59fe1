/*
 * Drives the main wizard form through reflection on its private fields and methods, while
 * Engine.AnswerDialogs answers the dialogs that appear and records them in a list. One test plants
 * a map whose Installed condition exits and expects Finish to fail after a single dialog without
 * creating the target. Another checks that the two user-context buttons stay mutually exclusive,
 * and the last runs ExecuteInstall on the shared EULA map and counts its dialogs. Each form is
 * shown and pumped once with Application.DoEvents before use, and the timer is stopped before the
 * form is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Extractor;
using Xunit;

namespace Tests
{
    /// <summary>Drives frmMain itself; the message boxes it shows are closed and their count kept.</summary>
    public class WizardTests
    {
        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null and the
        /// test fails.
        /// </summary>
        static object Field(frmMain frm, string sName)
        {
            return typeof(frmMain).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
        }

        [Fact]
        public void FinishStopsAWizardInstallWhenTheMapSaysInstalledExit()
        {
            install map = Engine.Load(
                "<install trackingPrefix='x' sourceType='embedded' source='payload.zip'>" +
                "<string key='wizardblocked' value='Use the package install.'/>" +
                "<condition check='existscontains' tag='Installed' response='exit' displayKey='wizardblocked'/>" +
                "<component name='docs' displaykey='docs' defaultchecked='true'><package name='p'><copy source='docs/' target=''/></package></component></install>");
            // A unique folder that must still not exist after Finish.
            string sTarget = Path.Combine(Path.GetTempPath(), "ext-" + Guid.NewGuid().ToString("N"));
            frmMain frm = new frmMain();
            frm.Show();
            Application.DoEvents();
            // Injects the map into the private install field and sets the back button, location
            // and install option that Finish reads.
            typeof(frmMain).GetField("install", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frm, map);
            ((Control)Field(frm, "cmdBack")).Visible = true;
            ((TextBox)Field(frm, "txtInstallLocation")).Text = sTarget;
            ((RadioButton)Field(frm, "optInstall")).Checked = true;

            List<string> dialogs = new List<string>();
            // Answers every dialog with OK; exactly one is expected, for the blocked install.
            Timer timer = Engine.AnswerDialogs(delegate { return DialogResult.OK; }, dialogs);
            try
            {
                typeof(frmMain).GetMethod("Finish", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, null);
            }
            finally
            {
                timer.Stop();
                frm.Dispose();
            }

            Assert.Single(dialogs);
            Assert.False((bool)Field(frm, "_bFinishResult"));
            Assert.False(Directory.Exists(sTarget));
        }

        [Fact]
        public void ClickedUserContextButtonEndsCheckedAndTheOtherUnchecked()
        {
            frmMain frm = new frmMain();
            frm.Show();
            Application.DoEvents();
            RadioButton optAllUsers = (RadioButton)Field(frm, "optAllUsers");
            RadioButton optThisUser = (RadioButton)Field(frm, "optThisUser");
            try
            {
                // PerformClick goes through the click path instead of setting Checked, so the
                // handlers wired to the buttons run.
                optThisUser.PerformClick();
                Assert.True(optThisUser.Checked && !optAllUsers.Checked);
                optAllUsers.PerformClick();
                Assert.True(optAllUsers.Checked && !optThisUser.Checked);
            }
            finally
            {
                frm.Dispose();
            }
        }

        [Fact]
        public void WizardInstallShowsTheEulaThenAsksAgainForAnEmptyRequiredParameter()
        {
            install map = Engine.Load(EulaAndParameterTests.Map);
            InstallData data = Engine.Data(map, "core");
            parameter p = map.Components["core"].Packages[0].Parameters[0];
            frmMain frm = new frmMain();
            frm.Show();
            Application.DoEvents();
            List<string> dialogs = new List<string>();
            Timer timer = Engine.AnswerDialogs(delegate(Form f)
            {
                // Once four dialogs are recorded, the parameter gets the temp path, which the
                // final assertion expects in app.config; the EULA form is answered Yes and every
                // other dialog OK.
                if (dialogs.Count == 4)
                    p.Value = Path.GetTempPath();
                return f is frmEULA ? DialogResult.Yes : DialogResult.OK;
            }, dialogs);
            try
            {
                Assert.True((bool)typeof(frmMain).GetMethod("ExecuteInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, new object[] { install.InstallAction.Install, map, data }));
                // Three of the four recorded dialogs are forms: the EULA and the parameters form
                // twice; the remaining entry does not start with frm.
                Assert.Equal("frmEULA,frmParameters,frmParameters", string.Join(",", dialogs.Where(d => d.StartsWith("frm"))));
                Assert.Equal(4, dialogs.Count);
                Assert.Equal(Path.GetTempPath(), EulaAndParameterTests.ReportLocation(data));
            }
            finally
            {
                timer.Stop();
                frm.Dispose();
                // Runs last, after the form is disposed, to forget the map and remove the target.
                EulaAndParameterTests.Clean(map, data);
            }
        }
    }
}
