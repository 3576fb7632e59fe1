/*
 * Tests IISHelperClass and General.AddSiteToIIS. Each test instance points IIS_STANDIN_CONFIG at
 * its own new XML file, and results are checked through new ServerManager instances that read the
 * same file. The constructor also writes InetStp MajorVersion 10 under HKLM, which
 * IISHelperClass.Create requires, and Dispose deletes the file. The last test runs the sample
 * map's web component through Engine, with an InstallSite handler that calls AddSiteToIIS.
 */
using System;
using System.IO;
using System.Linq;
using Extractor;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>IISHelperClass and IIS7Helper on the stand-in, each test with a new stand-in file.</summary>
    public class IISTests : IDisposable
    {
        readonly string _sConfig = Path.Combine(Path.GetTempPath(), "iis-" + Guid.NewGuid().ToString("N") + ".xml");

        public IISTests()
        {
            Environment.SetEnvironmentVariable("IIS_STANDIN_CONFIG", _sConfig);
            // HKLM is shared by every test, so the test that deletes this key recreates it in
            // finally.
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\InetStp").SetValue("MajorVersion", 10);
        }

        public void Dispose()
        {
            File.Delete(_sConfig);
        }

        [Fact]
        public void WebsiteAndApplicationFolderAreCreatedFoundAndRemoved()
        {
            IISHelper iis = IISHelperClass.Create();

            // The call returns the new site's id, and the URL is built from the address and port.
            long id = iis.CreateWebsite("shop", "127.0.0.1", "8080", "", "/srv/shop", FrameworkVersion.v4_0);
            Assert.Equal("http://127.0.0.1:8080", iis.GetWebsiteURL(id));
            Assert.Contains("ServerPath : /srv/shop", iis.GetWebsiteInfo(id));
            // The list starts with "Default Web Site", which a fresh file already holds.
            Assert.Equal(new[] { "Default Web Site", "shop" }, iis.GetWebsiteList().Select(s => s.Name).ToArray());

            long parent = iis.CreateApplicationFolder("Default Web Site", "app", "/srv/app", FrameworkVersion.v4_0);
            Assert.Equal(1, parent);
            Assert.Equal("http://localhost", iis.GetWebsiteURL(parent));
            Application app = new ServerManager().Sites[0].Applications["/app"];
            Assert.Equal("/srv/app", app.VirtualDirectories[0].PhysicalPath);
            // With FrameworkVersion.v4_0, the folder goes in DefaultAppPool, running v4.0.
            Assert.Equal("v4.0", new ServerManager().ApplicationPools["DefaultAppPool"].ManagedRuntimeVersion);

            iis.RemoveApplicationFolder(parent, "app");
            Assert.Null(new ServerManager().Sites[0].Applications["/app"]);
            // The name must match the id. With "other" the site stays, and the list still has 2
            // entries.
            iis.RemoveWebsite(id, "other");
            Assert.Equal(2, iis.GetWebsiteList().Length);
            iis.RemoveWebsite(id, "shop");
            Assert.Single(iis.GetWebsiteList());
            // An id with no site gives an empty URL.
            Assert.Equal("", iis.GetWebsiteURL(id));
        }

        [Fact]
        public void FrameworkThatNoPoolRunsGetsASavedPoolThatTheNextFolderShares()
        {
            IISHelper iis = IISHelperClass.Create();
            // v2_0 gets a new pool, "legacy AppPool", named after the first folder. The second
            // folder reuses it, so there are 2 pools: DefaultAppPool and that one.
            iis.CreateApplicationFolder("Default Web Site", "legacy", "/srv/legacy", FrameworkVersion.v2_0);
            iis.CreateApplicationFolder("Default Web Site", "legacy2", "/srv/legacy2", FrameworkVersion.v2_0);

            ServerManager sm = new ServerManager();
            Assert.Equal("v2.0", sm.ApplicationPools["legacy AppPool"].ManagedRuntimeVersion);
            Assert.Equal("legacy AppPool", sm.Sites[0].Applications["/legacy"].ApplicationPoolName);
            Assert.Equal("legacy AppPool", sm.Sites[0].Applications["/legacy2"].ApplicationPoolName);
            Assert.Equal(2, sm.ApplicationPools.Count);
        }

        [Fact]
        public void CreateWebsiteChecksPortAndAddress()
        {
            IISHelper iis = IISHelperClass.Create(7);
            // 70000 is above the 65535 port limit. "eighty" is not a number, and 300 is not a
            // valid IPv4 octet. Each case throws ApplicationException with its own message.
            Assert.Equal("Given port number is out of range.", Assert.Throws<ApplicationException>(() => iis.CreateWebsite("s", "*", "70000", "", "/srv", FrameworkVersion.None)).Message);
            Assert.Equal("Given port is not in correct format", Assert.Throws<ApplicationException>(() => iis.CreateWebsite("s", "*", "eighty", "", "/srv", FrameworkVersion.None)).Message);
            Assert.Equal("IP Address given is not in correct format", Assert.Throws<ApplicationException>(() => iis.CreateWebsite("s", "300.1.1.1", "80", "", "/srv", FrameworkVersion.None)).Message);
            // A parent site name that does not exist throws instead of creating a site.
            Assert.Equal("Parent Site not found.  Unable to create Virtual Directory", Assert.Throws<ApplicationException>(() => iis.CreateApplicationFolder("none", "a", "/srv", FrameworkVersion.None)).Message);
        }

        [Fact]
        public void CreateWithoutTheInetStpKeyFails()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\InetStp");
            try
            {
                Assert.Equal("Can't detect IIS install.", Assert.Throws<ApplicationException>(() => IISHelperClass.Create()).Message);
            }
            finally
            {
                Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\InetStp").SetValue("MajorVersion", 10);
            }
        }

        [Fact]
        public void SiteDirectiveAddsTheFolderReportsItsUrlAndUninstallRemovesIt()
        {
            install map = Engine.Sample();
            map.QuietInstall = true;
            InstallData data = Engine.Data(map, "web");
            // The handler passes the target and framework, writes the name, URL, ID and website
            // back into the event args, and marks the step Succeeded.
            map.InstallSite += delegate(object sender, install.InstallSiteEventArgs args)
            {
                General.AddSiteToIIS(null, args.Target, ref args.Name, args.FrameworkVersion, out args.URL, out args.ID, out args.Website);
                args.Succeeded = true;
            };
            try
            {
                Engine.Run(map, install.InstallAction.Install, data);
                Assert.True(map.Errors == 0, Engine.Reported);
                // The reported URL uses the app name "sample" under localhost, and the folder is
                // the target's web subfolder.
                Assert.Contains("http://localhost/sample\n", Engine.Reported);
                Assert.Equal(Path.Combine(data.Target, "web"), new ServerManager().Sites[0].Applications["/sample"].VirtualDirectories[0].PhysicalPath);

                Engine.Run(map, install.InstallAction.UnInstall, data);
                Assert.True(map.Errors == 0, Engine.Reported);
                Assert.Null(new ServerManager().Sites[0].Applications["/sample"]);
            }
            finally
            {
                // The registry records are dropped even when an assert fails.
                Engine.Forget(map);
            }
        }
    }
}
