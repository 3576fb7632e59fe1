/*
 * Holds one parameter's name, value, type, required flag, options and description, and builds its
 * display label from the description, the name and the required flag.
 */
namespace Extractor
{
    public class parameter
    {
        public enum enmParameterType { text, password, passwordenc, date, time, datetime, truefalse, check, integer, list, file, folder, hidden }

        public string name = "";
        public string value = "";
        public enmParameterType type = enmParameterType.text;
        public bool required = false;
        public string options = "";
        public string description = "";

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>The label text: the description (else the name), with " *" when required.</summary>
        public string Description
        {
            // An empty or null description falls back to the name: name "Port" with required true
            // gives "Port *", and the same with required false gives "Port".
            get { return (string.IsNullOrEmpty(description) ? name : description) + (required ? " *" : ""); }
        }
    }
}
