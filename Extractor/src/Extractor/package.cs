using System.Collections.Generic;

namespace Extractor
{
    public class package
    {
        public string name = "";
        /// <summary>File name of an assembly beside Extractor.exe that holds a CustomInstall subclass.</summary>
        public string custominstall = "";

        public List<parameter> Parameters = new List<parameter>();
        /// <summary>The copy, move, path, xmlvalue, shortcut and site directives, in map order.</summary>
        public List<object> Directives = new List<object>();
    }
}
