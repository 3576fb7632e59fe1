using System;
using System.Net;
using System.DirectoryServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;

namespace Extractor 
{
	/// <summary>
	/// Keeps no state of its own, so every call reads the metabase afresh.
	/// </summary>
	class IIS6Helper : IISHelper
	{
		/// <summary>
		/// Builds one SiteInfo per IIsWebServer child of the root; other kinds of child are
		/// skipped, and the result is an empty array when Children is null.
		/// </summary>
		public SiteInfo[] GetWebsiteList()
		{
			ArrayList siteList = new ArrayList();
			DirectoryEntry root;
			try
			{
				root = new DirectoryEntry("IIS://localhost/W3SVC");
			}
			catch(Exception ex)
			{
				// Wraps the failure so the installer shows why setup cannot go on, with the
				// original message appended.
				throw new ApplicationException("Couldn't find root IIS node in directory services, IIS may not be installed.  IIS must be installed prior to installing this product.  " + ex.Message);
			}
					
			if(root.Children != null)
			{
				try
				{
					// Requests an enumerator only to test that the children can be listed, so a
					// failure is reported with install advice instead of surfacing inside the
					// foreach below.
					root.Children.GetEnumerator();
				}
				catch(Exception ex)
				{
					throw new ApplicationException("Failed to enumerate IIS websites.  IIS may not be installed or IIS 6 Compatibility layer may not be installed.  Install IIS with IIS 6 Compatibility and rerun this installer.  " + ex.Message);
				}
				
				foreach (DirectoryEntry site in root.Children)
				{
					if(site.SchemaClassName == "IIsWebServer")
					{
						siteList.Add(GetWebsiteInfo(site));
					}
				}
			}
			return (SiteInfo[])siteList.ToArray(typeof(SiteInfo));
		}

		/// <summary>
		/// Turns the matching site's ServerBindings, each in ip:port:hostheader form, into a URL;
		/// returns an empty string for -1, for an unknown ID, or when the site has no bindings.
		/// </summary>
		public string GetWebsiteURL(long iSiteID)
		{
			if(iSiteID == -1)
				return "";
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC");
			
			int siteID;
			foreach(DirectoryEntry site in root.Children)
			{
				if(site.SchemaClassName == "IIsWebServer")
				{
					// Site node names are numeric IDs; int.Parse throws on any other name.
					siteID = int.Parse(site.Name);
					if(siteID == iSiteID)
					{
						if(site.Properties["ServerBindings"] != null && site.Properties["ServerBindings"].Value != null)
						{
							// A multi-valued binding list arrives as an object array, recognised
							// here by its ToString text; a single binding arrives as a plain
							// string and takes the else branch.
							if(site.Properties["ServerBindings"].Value.ToString() == "System.Object[]")
							{
								object [] servers = (object[])site.Properties["ServerBindings"].Value;
								// Returns on its first pass, so the first binding gives the URL.
								for(int f=0; f<servers.Length; f++)
								{
									string serverAndPort = servers[f].ToString();
									string server = serverAndPort.Substring(0, serverAndPort.LastIndexOf(":"));
									//handle case like ":80:Hostheader"
									if(server.StartsWith(":")) server = "localhost"+server;
									
									string hostheader = serverAndPort.Substring(serverAndPort.LastIndexOf(":") + 1);
									if(hostheader.Length > 0)
										return "http://" + hostheader + server.Substring(server.LastIndexOf(":")) + "/";
									return "http://" + server + "/";
								}
							}
							else
							{
								string serverAndPort = site.Properties["ServerBindings"].Value.ToString();
								string[] bindingElements = serverAndPort.Split(':');
								if(bindingElements.Length < 3) {
									return "http://localhost";
								}
								string proto = "http";
								int port    = 80;
								string ip		= bindingElements[0];
								string hostheader    = bindingElements[2];
								// When the port text does not parse, TryParse leaves port at 0 and
								// the URL gets ":0".
								int.TryParse(bindingElements[1], out port);
								string portPart = ":" + port;
								// 443 switches the scheme to https; it and 80 are default ports,
								// so neither is written into the URL.
								if(port == 443) {
									proto="https";
									portPart = "";
								}
								if(port == 80) {
									portPart="";
								}
								// An empty host header or the word Default both mean no host
								// header and become localhost.
								if( string.IsNullOrEmpty(hostheader) || hostheader == "Default") {
									hostheader="localhost";
								}
								
								
								return proto + "://" + hostheader + portPart + "/";
							}
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Renders the matching site as newline-separated text: a ServerPath line, then one "name:
		/// value" line per stored property. It lists every site first, so each call is a full
		/// enumeration; returns an empty string for -1 or no match.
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

		/// <summary>
		/// Goes straight to the shared routine on port 80, skipping the input checks that
		/// CreateWebsite makes.
		/// </summary>
		public long CreateBasicWebsite(string sSiteName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			// An empty address and host header bind every address with no host header; the URL code
			// maps the empty host header to localhost.
			return privCreateWebsite(sSiteName, "", "80", "", sSitePhysicalFileRoot, fw);
		}

		public long CreateWebsite(string sSiteName, string sIPAddress, string sPort, string sHostHeaderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			// Only the address and port must be non-empty; an empty host header is allowed.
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
			// Accepts 0 to 65535 inclusive; text too large for int already failed in int.Parse and
			// got the format message.
			if(iPort > 65535 || iPort < 0)
				throw new ApplicationException("Given port number is out of range.");
			
			try
			{
				// The literal "*" is accepted without parsing; a parsed address is discarded,
				// since the call only checks the format.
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
		/// Finds the first site whose ServerComment equals sParentSiteName and creates the folder
		/// under that site's Root virtual directory. Returns the site's ID, parsed from the name of
		/// Root's parent node.
		/// </summary>
		public long CreateApplicationFolder(string sParentSiteName, string sApplicationFolderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			DirectoryEntry IIS = new DirectoryEntry("IIS://localhost/W3SVC");
			DirectoryEntry siteParent = null;
			
			foreach (DirectoryEntry site in IIS.Children)
			{
				if(site.SchemaClassName == "IIsWebServer")
				{
					if(site.Properties["ServerComment"].Value.ToString() == sParentSiteName)
					{
						siteParent = site.Children.Find("Root", "IIsWebVirtualDir");
						break;
					}
				}
			}
			
			if(siteParent == null)
				throw new ApplicationException("Parent Site not found.  Unable to create Virtual Directory");
			
			// siteParent is Root here, so the new folder sits directly under it; a folder of the
			// same name is deleted first by the shared routine.
			if(privCreateApplicationFolder(ref siteParent, sApplicationFolderName, sSitePhysicalFileRoot, fw))
			{
				siteParent.CommitChanges();
				return int.Parse(siteParent.Parent.Name);
			}
			else
				return -1;
		}

		/// <summary>
		/// Nothing is deleted unless both the ID and the ServerComment name match.
		/// </summary>
		public void RemoveWebsite(long iSiteID, string sSiteName)
		{
			privRemoveWebsite(iSiteID, sSiteName);
		}

		public void RemoveApplicationFolder(long iSiteID, string sApplicationFolderName)
		{
			privRemoveApplicationFolder(iSiteID, sApplicationFolderName);
		}



		/// <summary>
		/// Copies every metabase property into Properties, the ID from the node name and Name from
		/// ServerComment. ServerPath is the node's ADSI path, not a disk folder.
		/// </summary>
		private SiteInfo GetWebsiteInfo(DirectoryEntry site)
		{
			// Debug.WriteLine is only compiled into DEBUG builds.
			Debug.WriteLine("Name: " + site.Name);
			Debug.WriteLine("Path: " + site.Path);

			SiteInfo si = new SiteInfo();

			foreach(PropertyValueCollection info in site.Properties)
			{
				si.Properties.Add(info.PropertyName, info.Value);
			}

			si.SiteID = long.Parse(site.Name);
			si.ServerPath = site.Path;
			si.Name = site.Properties["ServerComment"].Value.ToString();
			
			return si;
		}

		/// <summary>
		/// Needs both the ID and the name to match, so a site whose ServerComment has changed is
		/// left alone.
		/// </summary>
		private void privRemoveWebsite(long iSiteID, string sSiteName)
		{
			if(iSiteID == -1)
				return;
			
			DirectoryEntry IIS = new DirectoryEntry("IIS://localhost/W3SVC");

			int siteID;
			foreach(DirectoryEntry site in IIS.Children)
			{
				if(site.SchemaClassName == "IIsWebServer")
				{
					siteID = int.Parse(site.Name);
					if(siteID == iSiteID)
					{
						if(site.Properties["ServerComment"].Value.ToString() == sSiteName)
						{
							// Deletion goes through the parent, naming the child's class and name,
							// and CommitChanges writes it.
							IIS.Invoke("Delete", new String[] {site.SchemaClassName, site.Name});
							IIS.CommitChanges();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches the site by comparing its node name with the ID's text, then deletes the first
		/// Root child with the given name; if no child matches, nothing changes.
		/// </summary>
		private void privRemoveApplicationFolder(long iSiteID, string sApplicationFolderName)
		{
			if(iSiteID == -1)
				return;

			DirectoryEntry IIS = new DirectoryEntry("IIS://localhost/W3SVC");
			
			foreach(DirectoryEntry site in IIS.Children)
			{
				if(site.SchemaClassName == "IIsWebServer")
				{
					if(site.Name == iSiteID.ToString())
					{
						DirectoryEntry Root = site.Children.Find("Root", "IIsWebVirtualDir");
						foreach(DirectoryEntry folder in Root.Children)
						{
							if(folder.Name == sApplicationFolderName)
							{
								Root.Invoke("Delete", new String[] {folder.SchemaClassName, folder.Name});
								Root.CommitChanges();
								break;
							}
						}
						// Stops after the matching site whether or not the folder was found.
						break;
					}
				}
			}
		}

		private long privCreateWebsite(string sSiteName, string sIPAddress, string sPort, string sHostHeaderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			DirectoryEntry IIS = new DirectoryEntry("IIS://localhost/W3SVC");

			//Find unique ID for site creation
			int iLargestSiteIdentifier = 1;
			int iCurrentIdentifier;
			// The new ID ends as one more than the largest existing site ID, and at least 1: sites
			// 1 and 3 give 4, and no sites give 1. Convert.ToInt32 throws on a non-numeric node
			// name.
			foreach(DirectoryEntry site in IIS.Children)
			{
				if(site.SchemaClassName == "IIsWebServer")
				{
					iCurrentIdentifier = Convert.ToInt32(site.Name);
					if(iCurrentIdentifier >= iLargestSiteIdentifier)
					{
						iLargestSiteIdentifier = iCurrentIdentifier + 1;
					}
				}
			}
			
			// Create takes the schema class and the new ID, which becomes the node name.
			DirectoryEntry siteVDir = (DirectoryEntry)IIS.Invoke("Create", new Object[] {"IIsWebServer", iLargestSiteIdentifier});
			siteVDir.Invoke("Put", new object[] {"ServerComment", sSiteName});
			siteVDir.Invoke("Put", new object[] {"KeyType", "IIsWebServer"});
			siteVDir.Invoke("Put", new object[] {"ServerBindings", ":" + sPort + ":"});
			siteVDir.Invoke("Put", new object[] {"ServerBindings",  sIPAddress + ":" + sPort + ":" +  sHostHeaderName});
			siteVDir.Invoke("Put", new object[] {"ServerState", 2});
			siteVDir.Invoke("Put", new object[] {"FrontPageWeb", 1});
			siteVDir.Invoke("Put", new object[] {"DefaultDoc", "Default.aspx"});
			siteVDir.Invoke("Put", new object[] {"SecureBindings", ":443:"});
			siteVDir.Invoke("Put", new object[] {"ServerAutoStart", 1});
			siteVDir.Invoke("Put", new object[] {"ServerSize", 1});
			// SetInfo saves the site node and its properties before the Root folder is built under
			// it.
			siteVDir.Invoke("SetInfo", new object[0]);
			
			// The site node and its Root folder below both get the requested fw.
			EnsureDotNetVersion(siteVDir, fw);
			
			// Root is made by the same routine as any folder, so it gets the same access flags and
			// script map rewrite.
			if(privCreateApplicationFolder(ref siteVDir, "Root", sSitePhysicalFileRoot, fw))
			{
				siteVDir.CommitChanges();
				return iLargestSiteIdentifier;
			}
			else
				return -1;
		}

		/// <summary>
		/// Replaces any child named sApplicationFolderName under siteParent with a new application
		/// virtual directory pointing at sSitePhysicalFileRoot. The new entry is committed here,
		/// and the caller commits siteParent afterwards.
		/// </summary>
		private bool privCreateApplicationFolder(ref DirectoryEntry siteParent, string sApplicationFolderName, string sSitePhysicalFileRoot, FrameworkVersion fw)
		{
			foreach (DirectoryEntry folder in siteParent.Children)
			{
				if(folder.Name == sApplicationFolderName)
				{
					// The old folder is deleted and committed first, so the name is free for Add
					// below.
					siteParent.Invoke("Delete", new String[] {folder.SchemaClassName, sApplicationFolderName});
					siteParent.CommitChanges();
					break;
				}
			}
			DirectoryEntry newVDir = siteParent.Children.Add(sApplicationFolderName, "IISWebVirtualDir");

			// Grants read and script access only: no browsing, execute or write.
			newVDir.Properties["Path"][0] = sSitePhysicalFileRoot;
			newVDir.Properties["EnableDirBrowsing"][0] = false;
			newVDir.Properties["AccessRead"][0] = true;
			newVDir.Properties["AccessExecute"][0] = false;
			newVDir.Properties["AccessWrite"][0] = false;
			newVDir.Properties["AccessScript"][0] = true;
			// AppCreate makes the folder an application; the script maps are then rewritten and
			// everything is committed.
			newVDir.Invoke("AppCreate", new object[] {1});
			EnsureDotNetVersion(newVDir, fw);
			newVDir.CommitChanges();

			return true;
		}
		
		/// <summary>
		/// Rewrites each ScriptMaps entry of the node by replacing older framework version strings
		/// with the requested one. For v4_0 an entry holding 2.0.50727 ends up holding 4.0.30319,
		/// while v2_0 leaves 4.0.30319 entries as they are. None leaves the maps untouched, and
		/// nothing is saved until the caller commits.
		/// </summary>
		private void EnsureDotNetVersion(DirectoryEntry site, FrameworkVersion fw)
		{
			if(fw != FrameworkVersion.None)
			{
				string v1_0 = "1.0.3705";
				string v1_1 = "1.1.4322";
				string v2_0 = "2.0.50727";
				string v4_0 = "4.0.30319";
				for(int i=0;i<site.Properties["ScriptMaps"].Count;++i)
				{
					if(fw == FrameworkVersion.v2_0)
					{
						site.Properties["ScriptMaps"][i] = site.Properties["ScriptMaps"][i].ToString().Replace(v1_0, v2_0);
						site.Properties["ScriptMaps"][i] = site.Properties["ScriptMaps"][i].ToString().Replace(v1_1, v2_0);
					}
					else if(fw == FrameworkVersion.v4_0)
					{
						site.Properties["ScriptMaps"][i] = site.Properties["ScriptMaps"][i].ToString().Replace(v1_0, v4_0);
						site.Properties["ScriptMaps"][i] = site.Properties["ScriptMaps"][i].ToString().Replace(v1_1, v4_0);
						site.Properties["ScriptMaps"][i] = site.Properties["ScriptMaps"][i].ToString().Replace(v2_0, v4_0);
					}
				}
			}
		}
		
	}
}
