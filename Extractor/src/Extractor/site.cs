namespace Extractor
{
    /// <summary>A web site or application folder named name on the install folder's target.</summary>
    public class site
    {
        public string name = "";
        public string target = "";
        public FrameworkVersion framework = FrameworkVersion.None;
    }
}
