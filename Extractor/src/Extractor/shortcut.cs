namespace Extractor
{
    /// <summary>A shortcut named name to the installed file target.</summary>
    public class shortcut
    {
        public string name = "";
        public string target = "";
    }
}
