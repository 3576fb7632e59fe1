// STAND-IN, not the real IIS administration library: IIS is a host program that is not on this
// machine. This keeps the sites, bindings, applications and application pools that IIS7Helper
// uses in an XML file: the path in the environment setting IIS_STANDIN_CONFIG, by default
// ~/.iis-standin/applicationHost.xml. A new file starts with "Default Web Site" (id 1, *:80:)
// and "DefaultAppPool" (v4.0). Only the members that IIS7Helper calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ProcessModelIdentityType { LocalSystem, LocalService, NetworkService, SpecificUser, ApplicationPoolIdentity }

    public enum ManagedPipelineMode { Integrated, Classic }

    /// <summary>
    /// This stub does not implement IDisposable, while the real ServerManager does.
    /// </summary>
    public class ServerManager
    {
        public SiteCollection Sites = new SiteCollection();
        public ApplicationPoolCollection ApplicationPools = new ApplicationPoolCollection();
        public ApplicationDefaults ApplicationDefaults = new ApplicationDefaults();

        public static string ConfigPath
        {
            get
            {
                string sPath = Environment.GetEnvironmentVariable("IIS_STANDIN_CONFIG");
                return string.IsNullOrEmpty(sPath)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".iis-standin", "applicationHost.xml")
                    : sPath;
            }
        }

        public ServerManager()
        {
            if (!File.Exists(ConfigPath))
            {
                Site site = Sites.Add("Default Web Site", "http", "*:80:", Path.Combine(Path.GetDirectoryName(ConfigPath), "wwwroot"));
                site.Id = 1;
                ApplicationPools.Add("DefaultAppPool").ManagedRuntimeVersion = "v4.0";
                return;
            }

            XElement root = XElement.Load(ConfigPath);
            ApplicationDefaults.ApplicationPoolName = (string)root.Attribute("defaultApplicationPool");
            foreach (XElement e in root.Elements("applicationPool"))
            {
                ApplicationPool pool = ApplicationPools.Add((string)e.Attribute("name"));
                pool.ManagedRuntimeVersion = (string)e.Attribute("managedRuntimeVersion");
                pool.ManagedPipelineMode = (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), (string)e.Attribute("managedPipelineMode"));
                pool.AutoStart = (bool)e.Attribute("autoStart");
                pool.QueueLength = (long)e.Attribute("queueLength");
                pool.ProcessModel.IdentityType = (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), (string)e.Attribute("identityType"));
                pool.ProcessModel.IdleTimeout = (TimeSpan)e.Attribute("idleTimeout");
            }
            foreach (XElement e in root.Elements("site"))
            {
                Site site = new Site((string)e.Attribute("name"), (long)e.Attribute("id"));
                foreach (XElement b in e.Elements("binding"))
                    site.Bindings.Add(new Binding((string)b.Attribute("protocol"), (string)b.Attribute("bindingInformation")));
                foreach (XElement a in e.Elements("application"))
                {
                    Application app = new Application((string)a.Attribute("path"));
                    app.ApplicationPoolName = (string)a.Attribute("applicationPool") ?? "";
                    foreach (XElement v in a.Elements("virtualDirectory"))
                        app.VirtualDirectories.Add(new VirtualDirectory((string)v.Attribute("path"), (string)v.Attribute("physicalPath")));
                    site.Applications.Add(app);
                }
                Sites.Add(site);
            }
        }

        public void CommitChanges()
        {
            XElement root = new XElement("iis", new XAttribute("defaultApplicationPool", ApplicationDefaults.ApplicationPoolName),
                ApplicationPools.Select(p => new XElement("applicationPool",
                    new XAttribute("name", p.Name), new XAttribute("managedRuntimeVersion", p.ManagedRuntimeVersion ?? ""),
                    new XAttribute("managedPipelineMode", p.ManagedPipelineMode), new XAttribute("autoStart", p.AutoStart),
                    new XAttribute("queueLength", p.QueueLength), new XAttribute("identityType", p.ProcessModel.IdentityType),
                    new XAttribute("idleTimeout", p.ProcessModel.IdleTimeout))),
                Sites.Select(s => new XElement("site", new XAttribute("name", s.Name), new XAttribute("id", s.Id),
                    s.Bindings.Select(b => new XElement("binding", new XAttribute("protocol", b.Protocol), new XAttribute("bindingInformation", b.BindingInformation))),
                    s.Applications.Select(a => new XElement("application", new XAttribute("path", a.Path), new XAttribute("applicationPool", a.ApplicationPoolName ?? ""),
                        a.VirtualDirectories.Select(v => new XElement("virtualDirectory", new XAttribute("path", v.Path), new XAttribute("physicalPath", v.PhysicalPath))))))));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            root.Save(ConfigPath);
        }
    }

    public class ApplicationDefaults
    {
        public string ApplicationPoolName = "DefaultAppPool";
    }

    public class SiteCollection : List<Site>
    {
        /// <summary>A new site with the next free id, one binding and a root application on physicalPath.</summary>
        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            Site site = new Site(name, this.Count == 0 ? 1 : this.Max(s => s.Id) + 1);
            site.Bindings.Add(new Binding(bindingProtocol, bindingInformation));
            site.Applications.Add("/", physicalPath);
            Add(site);
            return site;
        }
    }

    public class Site
    {
        public string Name;
        public long Id;
        public List<Binding> Bindings = new List<Binding>();
        public ApplicationCollection Applications = new ApplicationCollection();

        /// <summary>
        /// This stub gives Site a public constructor. In the real library a site is not built
        /// directly but comes from Sites.Add.
        /// </summary>
        public Site(string name, long id)
        {
            Name = name;
            Id = id;
        }

        public List<ConfigurationAttribute> Attributes
        {
            // This stub returns only name and id, in a new list on every call, so setting an
            // entry's Value does not change the site. In the real library the Attributes
            // collection covers the element's attributes, and setting a Value writes through to
            // the configuration.
            get { return new List<ConfigurationAttribute> { new ConfigurationAttribute("name", Name), new ConfigurationAttribute("id", Id) }; }
        }
    }

    public class ConfigurationAttribute
    {
        public string Name;
        public object Value;

        public ConfigurationAttribute(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>A binding "address:port:host"; address "*" is every address.</summary>
    public class Binding
    {
        public string Protocol;
        public string BindingInformation;

        public Binding(string protocol, string bindingInformation)
        {
            Protocol = protocol;
            BindingInformation = bindingInformation;
        }

        public string Host
        {
            get { return BindingInformation.Split(':')[2]; }
        }

        public IPEndPoint EndPoint
        {
            get
            {
                string[] parts = BindingInformation.Split(':');
                return new IPEndPoint(parts[0] == "*" ? IPAddress.Any : IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            }
        }
    }

    public class ApplicationCollection : List<Application>
    {
        /// <summary>The application at that path, or null.</summary>
        public Application this[string path]
        {
            get { return this.FirstOrDefault(a => a.Path == path); }
        }

        public Application Add(string path, string physicalPath)
        {
            Application app = new Application(path);
            app.VirtualDirectories.Add(new VirtualDirectory("/", physicalPath));
            Add(app);
            return app;
        }
    }

    public class Application
    {
        public string Path;
        public string ApplicationPoolName = "";
        public List<VirtualDirectory> VirtualDirectories = new List<VirtualDirectory>();

        public Application(string path)
        {
            Path = path;
        }
    }

    public class VirtualDirectory
    {
        public string Path;
        public string PhysicalPath;

        public VirtualDirectory(string path, string physicalPath)
        {
            Path = path;
            PhysicalPath = physicalPath;
        }
    }

    public class ApplicationPoolCollection : List<ApplicationPool>
    {
        /// <summary>The pool of that name, or null.</summary>
        public ApplicationPool this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }

        public ApplicationPool Add(string name)
        {
            ApplicationPool pool = new ApplicationPool();
            pool.Name = name;
            Add(pool);
            return pool;
        }
    }

    public class ApplicationPool
    {
        public string Name;
        public string ManagedRuntimeVersion = "";
        public ManagedPipelineMode ManagedPipelineMode = ManagedPipelineMode.Integrated;
        public bool AutoStart = true;
        public long QueueLength = 1000;
        public ApplicationPoolProcessModel ProcessModel = new ApplicationPoolProcessModel();
    }

    public class ApplicationPoolProcessModel
    {
        public ProcessModelIdentityType IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
        public TimeSpan IdleTimeout = TimeSpan.FromMinutes(20);
    }
}
