/*
 * A precondition from the install map: install.CheckPreconditions tests the expanded tag path and,
 * when it is missing, either exits or raises a download, as response says.
 */
namespace Extractor
{
    public class condition
    {
        public enum enmCheck { exists, existscontains }
        public enum enmResponse { exit, download }

        public enmCheck check = enmCheck.exists;
        public string tag = "";
        public enmResponse response = enmResponse.exit;
        public string url = "";
        public string displayKey = "";
    }
}
