/*
 * Pairs display text with any attached object; list controls show ToString, which returns Text.
 */
namespace Extractor
{
    public class ComboItem
    {
        public string Text = "";
        public object Tag = null;

        public override string ToString()
        {
            return Text;
        }
    }
}
