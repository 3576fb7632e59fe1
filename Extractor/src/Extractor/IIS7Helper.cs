/*
 * Manages IIS 7 and later sites and applications through the Microsoft.Web.Administration
 * ServerManager API. Each public call creates its own ServerManager, reads or edits its sites,
 * bindings, applications and pools, and saves edits with one CommitChanges on that manager.
 * Routines that take a ServerManager or Site only stage changes for that commit. Creating a site
 * or application also makes its application pool run the requested .NET runtime, reusing a pool or
 * adding one in the same manager. An ID of -1 makes the lookup and removal methods return early.
 */
using System;
using System.IO;
using System.Net;
using System.DirectoryServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.Web.Administration;

namespace Extractor 
{
	class IIS7Helper : IISHelper
	{
		/// <summary>
		/// Lists every site the ServerManager holds, in its order, with no filtering.
		/// </summary>
		public SiteInfo[] GetWebsiteList()
		{
			ArrayList siteList = new ArrayList();
			ServerManager sm = new ServerManager();
			foreach(Site site in sm.Sites)
			{
				siteList.Add(GetWebsiteInfo(site));
			}
			return (SiteInfo[])siteList.ToArray(typeof(SiteInfo));
		}

		/// <summary>
		/// Builds the URL from the site's first http binding, or from its first https binding when
		/// there is no http one. Returns an empty string for -1, for no matching site, or when the
		/// site has neither kind; unlike the IIS 6 helper, the URL has no trailing slash.
		/// </summary>
		public string GetWebsiteURL(long iSiteID)
		{
			if(iSiteID == -1)
				return "";
			
			ServerManager sm = new ServerManager();
			
			foreach(Site site in sm.Sites)
			{
				if(site.Id == iSiteID)
				{
					foreach(Binding binding in site.Bindings)
					{
						if(binding.Protocol == "http")
						{
							string infoPath = binding.Protocol + "://";
							if(binding.Host != "")
							{
								infoPath += binding.Host;
							}
							else
							{
								if(binding.EndPoint.Address.ToString() == "0.0.0.0")
								{
									infoPath += "localhost";
								}
								else
								{
									infoPath += binding.EndPoint.Address.ToString();
								}
							}
							// The default port 80 is left out.
							if(binding.EndPoint.Port != 80)
								infoPath += ":" + binding.EndPoint.Port;
							return infoPath;
						}
					}
					// I did not found any http binding so I look for https binding
					foreach(Binding binding in site.Bindings)
					{
						if(binding.Protocol == "https")
						{
							string infoPath = binding.Protocol + "://";
							// Unlike the http pass, a host header of "Default" counts as empty
							// here.
							if(!string.IsNullOrEmpty(binding.Host)
								&& binding.Host != "Default")
							{
								infoPath += binding.Host;
							}
							else
							{
								if(binding.EndPoint.Address.ToString() == "0.0.0.0")
								{
									infoPath += "localhost";
								}
								else
								{
									infoPath += binding.EndPoint.Address.ToString();
								}
							}
							if(binding.EndPoint.Port != 443)
								infoPath += ":" + binding.EndPoint.Port;
							return infoPath;
						}
					}	
				}
			}

			return "";
		}

		/// <summary>
		/// Renders the site as text, a ServerPath line then one line per stored attribute; returns
		/// an empty string for -1 or no match.
		/// </summary>
		public string GetWebsiteInfo(long iSiteID)
		{
			if(iSiteID == -1)
				return "";
			
			string sReturnValue = "";
			SiteInfo[] sitesInformation = GetWebsiteList();
			foreach(SiteInfo site in sitesInformation)
			{
				if(site.SiteID == iSiteID)
				{
					sReturnValue += "\nServerPath : " + site.ServerPath;
					foreach(System.Collections.Generic.KeyValuePair<string, object> info in site.Properties)
					{
						sReturnValue += "\n" + info.Key + ": " + info.Value.ToString();
					}
				}
			}
			return sReturnValue;
		}

		public long CreateBasicWebsite(string sSiteName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			// Binds all addresses on port 80 with no host header.
			return privCreateWebsite(sSiteName, "*", "80", "", sSitePhysicalFileRoot, fw);
		}

		/// <summary>
		/// Same checks as the IIS 6 helper: non-empty address and port, a port from 0 to 65535, and
		/// an address that parses or is "*".
		/// </summary>
		public long CreateWebsite(string sSiteName, string sIPAddress, string sPort, string sHostHeaderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			if(sIPAddress.Length == 0 || sPort.Length == 0)
				throw new ApplicationException("Some parameters were not supplied");

			int iPort = 0;
			try
			{
				iPort = int.Parse(sPort);
			}
			catch
			{
				throw new ApplicationException("Given port is not in correct format");
			}
			if(iPort > 65535 || iPort < 0)
				throw new ApplicationException("Given port number is out of range.");
			
			try
			{
				if(sIPAddress != "*")
				{
					System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(sIPAddress);
				}
			}
			catch
			{
				throw new ApplicationException("IP Address given is not in correct format");
			}

			return privCreateWebsite(sSiteName, sIPAddress, sPort, sHostHeaderName, sSitePhysicalFileRoot, fw);
		}

		/// <summary>
		/// Finds the first site with this name, stages the application in the same ServerManager,
		/// commits once, and returns the site's ID.
		/// </summary>
		public long CreateApplicationFolder(string sParentSiteName, string sApplicationFolderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			Site siteParent = null;
			
			ServerManager sm = new ServerManager();
			foreach(Site site in sm.Sites)
			{
				if(site.Name == sParentSiteName)
				{
					siteParent = site;
					break;
				}
			}
			
			if(siteParent == null)
				throw new ApplicationException("Parent Site not found.  Unable to create Virtual Directory");
			
			if(privCreateApplicationFolder(sm, ref siteParent, sApplicationFolderName, sSitePhysicalFileRoot, fw))
			{
				sm.CommitChanges();
				return siteParent.Id;
			}
			else
				return -1;
		}

		public void RemoveWebsite(long iSiteID, string sSiteName)
		{
			privRemoveWebsite(iSiteID, sSiteName);
		}

		/// <summary>
		/// Prefixes a slash so "shop" and "/shop" name the same application; every site with the ID
		/// is searched, and the manager commits even when nothing was removed.
		/// </summary>
		public void RemoveApplicationFolder(long iSiteID, string sApplicationFolderName)
		{
			if(iSiteID == -1)
				return;

			if(!sApplicationFolderName.StartsWith("/"))
				sApplicationFolderName = "/" + sApplicationFolderName;
			
			ServerManager serverManager = new ServerManager();
			foreach(Site site in serverManager.Sites)
			{
				if(site.Id == iSiteID)
				{
					privRemoveApplicationFolder(site, sApplicationFolderName);
				}
			}
			serverManager.CommitChanges();
		}



		/// <summary>
		/// Copies each attribute into Properties, skipping any whose read or insert throws.
		/// ServerPath is the physical folder of the root application's root virtual directory, with
		/// environment variables expanded, and stays null when there is no such directory.
		/// </summary>
		private SiteInfo GetWebsiteInfo(Site site)
		{
			SiteInfo si = new SiteInfo();

			si.Name = site.Name;
			
			foreach(ConfigurationAttribute info in site.Attributes)
			{
				try
				{
					si.Properties.Add(info.Name, info.Value);
				}
				catch(Exception)
				{
				}
			}

			si.SiteID = site.Id;
			bool foundIt = false;
			foreach(Application app in site.Applications)
			{
				foreach(VirtualDirectory virtualDirectory in app.VirtualDirectories)
				{
					if(app.Path == "/" && virtualDirectory.Path == "/")
					{
						si.ServerPath = System.Environment.ExpandEnvironmentVariables(virtualDirectory.PhysicalPath);
						foundIt = true;
						break;
					}
				}
				if(foundIt)
				{
					break;
				}
			}
			
			return si;
		}

		private long privCreateWebsite(string sSiteName, string sIPAddress, string sPort, string sHostHeaderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			ServerManager serverManager = new ServerManager();
			// Adds the site with one http binding in ip:port:hostheader form and a root
			// application at the given folder; the pool change is staged before the single commit,
			// and Id is read after it.
			Site site = serverManager.Sites.Add(sSiteName, "http", sIPAddress + ":" + sPort + ":" + sHostHeaderName, sSitePhysicalFileRoot);
			
			EnsureDotNetVersion(serverManager, site.Applications["/"], fw);

			serverManager.CommitChanges();
			return site.Id;
		}

		/// <summary>
		/// Stages replacement of the application at "/" plus the name under siteParent, removing an
		/// existing one first; the caller commits serverManager.
		/// </summary>
		private bool privCreateApplicationFolder(ServerManager serverManager, ref Site siteParent, string sApplicationFolderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			privRemoveApplicationFolder(siteParent, sApplicationFolderName);
			
			Application newApp = siteParent.Applications.Add("/" + sApplicationFolderName, sSitePhysicalFileRoot);

			EnsureDotNetVersion(serverManager, newApp, fw);
			
			return true;
		}

		/// <summary>
		/// Removes the first site whose name and ID both match and commits at once; otherwise
		/// nothing changes.
		/// </summary>
		private void privRemoveWebsite(long iSiteID, string sSiteName)
		{
			if(iSiteID == -1)
				return;
			
			ServerManager serverManager = new ServerManager();
			
			foreach(Site site in serverManager.Sites)
			{
				if(site.Name == sSiteName && site.Id == iSiteID)
				{
					serverManager.Sites.Remove(site);
					serverManager.CommitChanges();
					return;
				}
			}
		}

		/// <summary>
		/// Looks the application up by path, adding a leading slash if needed; a missing one is
		/// ignored.
		/// </summary>
		private void privRemoveApplicationFolder(Site site, string sApplicationFolderName)
		{
			if(!sApplicationFolderName.StartsWith("/"))
				sApplicationFolderName = "/" + sApplicationFolderName;

			Application application = site.Applications[sApplicationFolderName];
			if(application != null)
			{
				site.Applications.Remove(application);
			}
		}

		/// <summary>
		/// Works on serverManager, the one that owns app, so that its commit saves a new pool
		/// together with app. Enum names map to runtime strings, so v4_0 becomes "v4.0".
		/// </summary>
		private void EnsureDotNetVersion(ServerManager serverManager, Application app, FrameworkVersion fw)
		{
			// An application without its own pool runs in the default pool from
			// ApplicationDefaults, so that pool is the one checked.
			string sPoolName = string.IsNullOrEmpty(app.ApplicationPoolName)
				? serverManager.ApplicationDefaults.ApplicationPoolName			
				: app.ApplicationPoolName;
			ApplicationPool pool = serverManager.ApplicationPools[sPoolName];
			if(fw != FrameworkVersion.None)
			{
				string sVersion = fw.ToString().Replace('_', '.');
				if(pool.ManagedRuntimeVersion != sVersion)
				{
					// When the current pool runs another runtime, a pool that already runs the
					// requested one is reused; this pass looks for one named after the
					// application.
					foreach(ApplicationPool poolIt in serverManager.ApplicationPools)
					{
						if(poolIt.Name.StartsWith(app.Path.Trim('/') + " AppPool")	&& poolIt.ManagedRuntimeVersion == sVersion)
						{
							pool = poolIt;
							app.ApplicationPoolName = pool.Name;
							break;
						}
					}
					// This pass runs in either case and takes the first pool in the collection
					// with the requested runtime, so its pick is the one kept.
					foreach(ApplicationPool poolIt in serverManager.ApplicationPools)
					{
						if(poolIt.ManagedRuntimeVersion == sVersion)
						{
							pool = poolIt;
							app.ApplicationPoolName = pool.Name;
							break;
						}
					}
					
					// A new pool is added only when none runs the requested runtime, and it is
					// named after the application path: for "/shop" with "shop AppPool" taken, the
					// name becomes "shop AppPool 1", then "shop AppPool 2", and so on.
					if(pool.ManagedRuntimeVersion != sVersion)
					{
						string sPoolBaseName = app.Path.TrimStart('/') + " AppPool";
						int nPoolcount = 0;
						while(serverManager.ApplicationPools[sPoolBaseName] != null)
						{
	                        sPoolBaseName = app.Path.TrimStart('/') + " AppPool " + (++nPoolcount);
						}
						pool = serverManager.ApplicationPools.Add(sPoolBaseName);
						pool.ManagedRuntimeVersion = sVersion;
						// Run the pool under its own application pool identity
						pool.ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
						pool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
						pool.AutoStart = true;
						pool.QueueLength = 1000;
						pool.ProcessModel.IdleTimeout = TimeSpan.FromMinutes(20);

						// The new pool is saved with the caller's commit, together with the
						// application.
						app.ApplicationPoolName = pool.Name;
					}

					
				}
			}
		}
		
		/// <summary>
		/// Applies sec to dir itself and turns off inheritance protection on each file so it
		/// inherits from its folder, leaving the file's explicit rules in place. Then recurses into
		/// each subdirectory with the same sec.
		/// </summary>
		private static void ReplaceAllDescendantPermissionsFromObject(DirectoryInfo dir, DirectorySecurity sec)
		{
			dir.SetAccessControl(sec);
			
			// sets for all the files in the current directory
			foreach (FileInfo fi in dir.GetFiles())
			{
				FileSecurity fSec = fi.GetAccessControl();
				fSec.SetAccessRuleProtection(false, true);
				fi.SetAccessControl(fSec);
			}
			
			// sets recursively for all the sub directories
			foreach (DirectoryInfo d in dir.GetDirectories())
				ReplaceAllDescendantPermissionsFromObject(d, sec);
		}
	}
}
