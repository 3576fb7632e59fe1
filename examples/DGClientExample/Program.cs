/*
 * Calls DGClient's Init, Hello, Connect, GetInfo and Disconnect in that order and prints each
 * result. It targets the host and port given on the command line, which default to localhost and
 * 7600.
 */
using System;
using DG.Utils.Net;

namespace DGClientExample
{
    /// <summary>Calls DGClient as a caller would, against the server at the host and port it is given.</summary>
    class Program
    {
        static void Main(string[] args)
        {
            string sHost = args.Length > 0 ? args[0] : "localhost";
            // A second argument that is not an integer makes int.Parse throw before any client
            // call is made.
            int iPort = args.Length > 1 ? int.Parse(args[1]) : 7600;

            DGClient client = new DGClient();
            Console.WriteLine("Init:       " + client.Init(1, "example", sHost, iPort, "sqlserver", "user", "company"));
            bool bInitialized = false;
            Console.WriteLine("Hello:      " + client.Hello(ref bInitialized) + " (initialized " + bInitialized + ")");
            Console.WriteLine("Connect:    " + client.Connect(1, 1, 0));
            string sExecutive = "", sReadOnly = "";
            client.GetInfo(ref sExecutive, ref sReadOnly);
            Console.WriteLine("GetInfo:    \"" + sExecutive + "\", \"" + sReadOnly + "\"");
            Console.WriteLine("Disconnect: " + client.Disconnect(1));
        }
    }
}
