using System;
using System.IO;
using System.Windows.Forms;

namespace Extractor
{
    public static class General
    {
        /// <summary>Reads the package that is embedded in the Extractor assembly.</summary>
        public static class Loader
        {
            /// <summary>The manifest resource of that name, or null when there is none.</summary>
            public static Stream GetResourceStream(string sName)
            {
                return typeof(General).Assembly.GetManifestResourceStream(sName);
            }

            public static string GetResourceString(string sName)
            {
                using (Stream stream = GetResourceStream(sName))
                {
                    if (stream == null)
                        return null;
                    using (StreamReader reader = new StreamReader(stream))
                        return reader.ReadToEnd();
                }
            }
        }

        /// <summary>An error whose message alone is shown to the user.</summary>
        public class InformationalException : Exception
        {
            public InformationalException(string sMessage) : base(sMessage)
            {
            }
        }

        public static void Message(IWin32Window owner, string sText)
        {
            MessageBox.Show(owner, sText);
        }

        public static void DisplayError(IWin32Window owner, Exception ex)
        {
            Message(owner, ex is InformationalException ? ex.Message : ex.ToString());
        }

        /// <summary>
        /// Adds the application folder sName on sTarget to the first website, or a basic website
        /// sName when there is none.
        /// </summary>
        public static void AddSiteToIIS(IWin32Window owner, string sTarget, ref string sName, FrameworkVersion fw, out string sURL, out long iID, out string sWebsite)
        {
            IISHelper iis = IISHelperClass.Create();
            SiteInfo[] sites = iis.GetWebsiteList();
            if (sites.Length > 0)
            {
                sWebsite = sites[0].Name;
                iID = iis.CreateApplicationFolder(sWebsite, sName, sTarget, fw);
                sURL = iis.GetWebsiteURL(iID) + "/" + sName;
            }
            else
            {
                sWebsite = sName;
                iID = iis.CreateBasicWebsite(sName, sTarget, fw);
                sURL = iis.GetWebsiteURL(iID);
            }
        }
    }
}
