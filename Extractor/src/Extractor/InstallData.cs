namespace Extractor
{
    /// <summary>The record of one install, kept in the registry under Software\trackingPrefix.</summary>
    public class InstallData
    {
        public string TrackingPrefix;
        public string Date;
        public string Target;
        public string UserContext;
        public string Components;
        public string Shortcuts;

        public InstallData(string sTrackingPrefix, string sDate, string sTarget, string sUserContext, string sComponents, string sShortcuts)
        {
            TrackingPrefix = sTrackingPrefix;
            Date = sDate;
            Target = sTarget;
            UserContext = sUserContext;
            Components = sComponents;
            Shortcuts = sShortcuts;
        }

        /// <summary>The copy of the map saved in the install folder.</summary>
        public string InstallFileName
        {
            get { return System.IO.Path.Combine(Target, TrackingPrefix + ".install.xml"); }
        }
    }
}
