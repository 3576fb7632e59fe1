/*
 * Adds no members to copy; its only code is an empty constructor.
 */
using System.Configuration.Install;

namespace Extractor
{
    public class move : copy
    {
        public move()
        {
        }
    }
}
