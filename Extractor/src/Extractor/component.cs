/*
 * A component read from the install map, whose Packages install in list order when the component
 * is selected.
 */
using System.Collections.Generic;

namespace Extractor
{
    public class component
    {
        public string name = "";
        public string displaykey = "";
        public bool defaultchecked = false;
        public bool requireadmin = false;

        public List<package> Packages = new List<package>();
    }
}
