// STAND-IN for the DG licence server, which is not to be had here. It listens on the port that
// its argument gives, reads each request with the project's DGMessage.FromStream and answers it
// with a DGMessageResponse that always refuses: RetVal false, an error code and a message. It never
// hands out a licence or a password.
using System;
using System.Text;
using DG.Utils.Net;
using DG.Utils.Net.DGServer;

namespace DGServerStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            int iPort = int.Parse(args[0]);
            CSocket listener = new CSocket();
            listener.ListenOn(iPort);
            Console.WriteLine("DG server stand-in on port " + iPort + ": every request is refused.");

            while (true)
            {
                CSocket client = listener.Accept();
                try
                {
                    DGMessage request = new DGMessage();
                    DGMessageResponse reply = new DGMessageResponse();
                    if (request.FromStream(client.ReadString()))
                    {
                        reply.Message = request.Message;
                        reply.IsEncrypted = request.IsEncrypted;
                        reply.IsHashed = request.IsHashed;
                        reply.ErrorCode = 1;
                        reply.ErrorMessage = "No licence is available from this server.";
                    }
                    else
                    {
                        reply.ErrorCode = 2;
                        reply.ErrorMessage = "The request could not be read.";
                    }
                    byte[] data = Encoding.ASCII.GetBytes(reply.ToStream());
                    client.Write(data, 0, data.Length);
                    Console.WriteLine(request.Message + ": refused (" + reply.ErrorCode + ")");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    client.Close();
                }
            }
        }
    }
}
