/*
 * Shared helpers that run the install engine for the tests. Maps load from the embedded sample or
 * from an XML string, and each gets a random tracking prefix so that registry records from
 * different tests do not collide. Data builds an InstallData with a fresh temporary target and
 * also selects its components on the map. Run executes Install, UnInstall or Purge on a
 * FormBackgroundWorker and collects progress in the static Reported, which each call resets.
 * AnswerDialogs closes frmMain's dialogs on a timer, and Forget deletes the registry key under a
 * map's prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Extractor;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    /// <summary>Runs the install engine the way frmMain.ExecuteInstall does: a FormBackgroundWorker on a form, pumped until done.</summary>
    public static class Engine
    {
        public static install Sample()
        {
            // The embedded map is the resource named by the ConfigName resource string.
            using (Stream s = General.Loader.GetResourceStream(General.Loader.GetResourceString("ConfigName")))
                return Load(s);
        }

        public static install Load(string sXml)
        {
            return Load(new MemoryStream(Encoding.UTF8.GetBytes(sXml)));
        }

        private static install Load(Stream s)
        {
            install map = new install();
            map.Load(s);
            map.trackingPrefix = "Test" + Guid.NewGuid().ToString("N");
            return map;
        }

        public static InstallData Data(install map, string sComponents)
        {
            string sTarget = Path.Combine(Path.GetTempPath(), "ext-" + Guid.NewGuid().ToString("N"));
            // The date uses a 12-hour clock with AM/PM. Because SelectComponent runs here, calling
            // Data twice on one map adds both selections; the reinstall test calls ClearSettings
            // first.
            InstallData data = new InstallData(map.trackingPrefix, DateTime.Now.ToString("MM-dd-yyyy hh-mm-ss tt"), sTarget, "user", sComponents, "desktop");
            foreach (string s in sComponents.Split(','))
                map.SelectComponent(s);
            return data;
        }

        /// <summary>What the last run reported, one line each.</summary>
        public static string Reported = "";

        public static void Run(install map, install.InstallAction action, InstallData data)
        {
            Reported = "";
            Form form = new Form();
            // Reading Handle creates the form's window handle without showing the form.
            IntPtr handle = form.Handle;
            using (FormBackgroundWorker worker = new FormBackgroundWorker(form))
            {
                worker.WorkerReportsProgress = true;
                // Each progress message becomes one line ending in "\n". The IIS test looks for
                // the site URL followed by "\n".
                worker.ProgressChanged += delegate(object sender, System.ComponentModel.ProgressChangedEventArgs e) { Reported += e.UserState + "\n"; };
                worker.DoWork += delegate
                {
                    // Any action other than Install or UnInstall runs UnInstallPurge.
                    if (action == install.InstallAction.Install) map.Install(worker, data);
                    else if (action == install.InstallAction.UnInstall) map.UnInstall(worker, data);
                    else map.UnInstallPurge(worker, data);
                };
                worker.RunWorkerAsync();
                // Pumping messages lets the worker's events run on this thread while the test
                // waits. The 1 ms sleep keeps the loop from spinning flat out.
                while (worker.IsBusy)
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
            }
            form.Dispose();
        }

        /// <summary>Answers each dialog that frmMain opens with what answer gives, and records its type name.</summary>
        public static Timer AnswerDialogs(Func<Form, DialogResult> answer, List<string> dialogs)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // frmMain itself and hidden forms are skipped. Setting DialogResult on a shown
                    // modal dialog closes it.
                    if (!(f is frmMain) && f.Visible)
                    {
                        dialogs.Add(f.GetType().Name);
                        f.DialogResult = answer(f);
                    }
                }
            };
            timer.Start();
            return timer;
        }

        public static void Forget(install map)
        {
            // false means no exception when the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + map.trackingPrefix, false);
        }
    }
}
