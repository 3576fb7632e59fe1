using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Extractor;
using Xunit;

namespace Tests
{
    /// <summary>Drives frmMain itself; the message boxes it shows are closed and their count kept.</summary>
    public class WizardTests
    {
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
            string sTarget = Path.Combine(Path.GetTempPath(), "ext-" + Guid.NewGuid().ToString("N"));
            frmMain frm = new frmMain();
            frm.Show();
            Application.DoEvents();
            typeof(frmMain).GetField("install", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frm, map);
            ((Control)Field(frm, "cmdBack")).Visible = true;
            ((TextBox)Field(frm, "txtInstallLocation")).Text = sTarget;
            ((RadioButton)Field(frm, "optInstall")).Checked = true;

            int iMessages = 0;
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    if (f != frm)
                    {
                        iMessages++;
                        f.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                typeof(frmMain).GetMethod("Finish", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, null);
            }
            finally
            {
                timer.Stop();
                frm.Dispose();
            }

            Assert.Equal(1, iMessages);
            Assert.False((bool)Field(frm, "_bFinishResult"));
            Assert.False(Directory.Exists(sTarget));
        }
    }
}
