/*
 * Tests the install engine end to end on the embedded sample map and on small inline maps. The
 * tests cover install then uninstall, purge, reinstall from the map saved at install time, error
 * counting and security-rule parsing. Each test gets a fresh prefix from Engine.Sample or
 * Engine.Load and a fresh target from Engine.Data. It calls Engine.Forget in finally, so no
 * registry records carry over to other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Xml;
using Extractor;
using Xunit;

namespace Tests
{
    public class InstallTests
    {
        /// <summary>
        /// The sample map's shortcuts are written here as .url files.
        /// </summary>
        static string Desktop { get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); } }

        [Fact]
        public void InstallThenUninstallTheSelectedComponents()
        {
            install map = Engine.Sample();
            InstallData data = Engine.Data(map, "core");
            string sReports = Path.GetTempPath().TrimEnd('/');
            // The handlers fill the first collected parameter with the report folder and accept
            // the EULA. The parameter value ends up as ReportLocation in app.config.
            map.CollectParameters += delegate(object sender, install.CollectParametersEventArgs args) { args.Parameters[0].Value = sReports; };
            map.Eula += delegate(object sender, install.EulaEventArgs args) { args.CancelInstall = false; };
            try
            {
                Engine.Run(map, install.InstallAction.Install, data);

                Assert.True(map.Errors == 0, Engine.Reported);
                Assert.True(File.Exists(Path.Combine(data.Target, "app.exe")));
                Assert.True(Directory.Exists(Path.Combine(data.Target, "logs")));
                Assert.False(Directory.Exists(Path.Combine(data.Target, "docs")));
                XmlDocument config = new XmlDocument();
                config.Load(Path.Combine(data.Target, "app.config"));
                Assert.Equal(sReports, config.SelectSingleNode("/configuration/appSettings/add[@key='ReportLocation']/@value").Value);
                // The shortcut holds the exe path without its leading '/'.
                Assert.Contains(Path.Combine(data.Target, "app.exe").TrimStart('/'), File.ReadAllText(Path.Combine(Desktop, "Sample App.url")));
                // Each install saves its map as a file in the target; the reinstall test loads it
                // back.
                Assert.True(File.Exists(data.InstallFileName));

                List<InstallData> previous = install.GetPreviousInstallList(map);
                Assert.Single(previous);
                Assert.Equal(data.Target, previous[0].Target);
                Assert.Equal("core", previous[0].Components);
                Assert.Equal(data.Date, previous[0].Date);

                // Uninstall works from the record read back from the registry, not from the
                // InstallData built here.
                Engine.Run(map, install.InstallAction.UnInstall, previous[0]);

                Assert.True(map.Errors == 0, Engine.Reported);
                // Uninstall removes the whole target folder, the shortcut and the record.
                Assert.False(Directory.Exists(data.Target));
                Assert.False(File.Exists(Path.Combine(Desktop, "Sample App.url")));
                Assert.Empty(install.GetPreviousInstallList(map));
            }
            finally
            {
                Engine.Forget(map);
            }
        }

        [Fact]
        public void PurgeDeletesTheFolderWithWhatWasAddedLater()
        {
            install map = Engine.Sample();
            map.QuietInstall = true;
            InstallData data = Engine.Data(map, "docs");
            try
            {
                Engine.Run(map, install.InstallAction.Install, data);
                Assert.True(File.Exists(Path.Combine(data.Target, "docs", "readme.txt")));
                // The file is added after install, so only Purge is expected to delete it along
                // with the folder.
                File.WriteAllText(Path.Combine(data.Target, "user.txt"), "added after install");

                Engine.Run(map, install.InstallAction.Purge, data);

                Assert.False(Directory.Exists(data.Target));
                Assert.Empty(install.GetPreviousInstallList(map));
            }
            finally
            {
                Engine.Forget(map);
            }
        }

        [Fact]
        public void ReinstallOverAPreviousInstallFromItsSavedMap()
        {
            install map = Engine.Sample();
            map.QuietInstall = true;
            InstallData data = Engine.Data(map, "core,docs");
            try
            {
                Engine.Run(map, install.InstallAction.Install, data);
                // A path under a recorded target maps to that target. A path under no target comes
                // back unchanged.
                Assert.Equal(data.Target, map.GetParentPathFromPreviousInstall(Path.Combine(data.Target, "docs")));
                Assert.Equal("/elsewhere", map.GetParentPathFromPreviousInstall("/elsewhere"));

                install theirMap = new install();
                using (Stream s = File.OpenRead(data.InstallFileName))
                    theirMap.Load(s);
                // The saved map's settings are cleared, and the recorded components are then
                // selected on it.
                theirMap.ClearSettings();
                foreach (string s in data.Components.Split(','))
                    theirMap.SelectComponent(s);
                Engine.Run(theirMap, install.InstallAction.UnInstall, data);
                Assert.False(File.Exists(Path.Combine(data.Target, "docs", "readme.txt")));

                // ClearSettings also resets QuietInstall, so it is set again.
                map.ClearSettings();
                map.QuietInstall = true;
                InstallData again = Engine.Data(map, "docs");
                again.Target = data.Target;
                // Only docs is selected this time, at the same target. docs comes back, app.exe
                // stays removed, and a single record now lists only "docs".
                Engine.Run(map, install.InstallAction.Install, again);

                Assert.True(File.Exists(Path.Combine(data.Target, "docs", "readme.txt")));
                Assert.False(File.Exists(Path.Combine(data.Target, "app.exe")));
                Assert.Equal("docs", Assert.Single(install.GetPreviousInstallList(map)).Components);
            }
            finally
            {
                Engine.Forget(map);
                Directory.Delete(data.Target, true);
                // The docs component leaves a Readme shortcut on the desktop, which is removed
                // here.
                File.Delete(Path.Combine(Desktop, "Sample Readme.url"));
            }
        }

        [Fact]
        public void AFailingDirectiveCountsAndTheRestGoOn()
        {
            // The xmlvalue directive names a file that does not exist, so it fails. The copy
            // directive after it still runs.
            install map = Engine.Load(
                "<install trackingPrefix='x' sourceType='embedded' source='payload.zip'>" +
                "<component name='c' displaykey='c'><package name='p'>" +
                "<xmlvalue file='missing.config' xpath='/a/@b' value='1'/>" +
                "<copy source='docs/' target=''/>" +
                "</package></component></install>");
            // "unknown" names no component in the map.
            InstallData data = Engine.Data(map, "c,unknown");
            try
            {
                Engine.Run(map, install.InstallAction.Install, data);

                // Only the failed directive counts as an error. The copy still happens, and the
                // install is still recorded.
                Assert.Equal(1, map.Errors);
                Assert.True(File.Exists(Path.Combine(data.Target, "readme.txt")));
                // Only the first recorded component is checked, so the list may hold more after
                // "c".
                Assert.Equal("c", Assert.Single(install.GetPreviousInstallList(map)).Components.Split(',')[0]);
            }
            finally
            {
                Engine.Forget(map);
                Directory.Delete(data.Target, true);
            }
        }

        [Fact]
        public void AMisspelledRightOrAccessTypeStopsTheMapInsteadOfDroppingTheRule()
        {
            string sMap = "<install trackingPrefix='x'><component name='c' displaykey='c'><package name='p'>" +
                "<path path='logs' security='Users:Modify:{0}'/></package></component></install>";
            // {0} fills the access type in 'Users:Modify:{0}'. "Deny" parses into a single rule of
            // type Deny.
            pathdirective pd = (pathdirective)Engine.Load(string.Format(sMap, "Deny")).Components["c"].Packages[0].Directives[0];
            Assert.Equal(AccessControlType.Deny, Assert.Single(pd.Security).AccessControlType);
            // A misspelled type makes Load throw ApplicationException instead of loading the map
            // without the rule.
            Assert.Throws<ApplicationException>(() => Engine.Load(string.Format(sMap, "Dny")));
        }
    }
}
