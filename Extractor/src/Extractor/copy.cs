namespace Extractor
{
    /// <summary>Copies the payload entries under source to target in the install folder.</summary>
    public class copy
    {
        public string source = "";
        public string target = "";
    }
}
