/*
 * Defines the contract both IIS helpers implement, the framework choice passed to create calls,
 * and the SiteInfo record returned for each site.
 */
using System.Collections.Generic;

namespace Extractor
{
    public enum FrameworkVersion { None, v2_0, v4_0 }

    public class SiteInfo
    {
        public string Name;
        public long SiteID;
        /// <summary>
        /// Holds the metabase path under the IIS 6 helper and the root physical folder under the
        /// IIS 7 helper.
        /// </summary>
        public string ServerPath;
        /// <summary>
        /// Created empty so helpers can add to it directly.
        /// </summary>
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
    }

    public interface IISHelper
    {
        SiteInfo[] GetWebsiteList();
        string GetWebsiteURL(long iSiteID);
        string GetWebsiteInfo(long iSiteID);
        long CreateBasicWebsite(string sSiteName, string sSitePhysicalFileRoot, FrameworkVersion fw);
        long CreateWebsite(string sSiteName, string sIPAddress, string sPort, string sHostHeaderName, string sSitePhysicalFileRoot, FrameworkVersion fw);
        long CreateApplicationFolder(string sParentSiteName, string sApplicationFolderName, string sSitePhysicalFileRoot, FrameworkVersion fw);
        void RemoveWebsite(long iSiteID, string sSiteName);
        void RemoveApplicationFolder(long iSiteID, string sApplicationFolderName);
    }
}
