/*
 * Holds a tag, a value and a default flag; both strings start empty rather than null.
 */
using System.Windows.Forms;

namespace Extractor
{
    public class autocomp
    {
        public string tag = "";
        public string value = "";
        public bool isDefault = false;

        public autocomp() { }
    }
}
