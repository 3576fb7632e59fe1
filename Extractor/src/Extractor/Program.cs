using System;
using System.Collections.Generic;

namespace Extractor
{
    static class Program
    {
        /// <summary>
        /// "/Name:value" gives a string argument and "/Flag" gives true; "/extract" and "/extractall"
        /// write the package out instead of starting the wizard.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Dictionary<string, Object> commandargs = new Dictionary<string, Object>();
            foreach (string arg in args)
            {
                if (arg == "/extract" || arg == "/extractall")
                {
                    frmMain.ExtractSource(arg);
                    return 0;
                }

                string s = arg.TrimStart('/');
                int iColon = s.IndexOf(':');
                if (iColon > 0)
                    commandargs[s.Substring(0, iColon)] = s.Substring(iColon + 1);
                else
                    commandargs[s] = true;
            }

            return frmMain.Run(commandargs);
        }
    }
}
