/*
 * Describes one XML value by file, XPath and value, as a kind of update; create defaults to true.
 */
using System.DirectoryServices;

namespace Extractor
{
    public class xmlvalue : update
    {
        public string file;
        public string xpath;
        public string value;
        public bool create = true;

        public xmlvalue()
        {
        }
    }
}
