/*
 * Sends a DG message to the host and port stored by Init and fills in the caller's response
 * object. Each send opens a new CSocket, writes the message's ToStream text as ASCII bytes, and
 * passes one read string to reply.FromStream. A false result from FromStream becomes an exception,
 * and the finally block closes the socket either way.
 */
using System;
using System.Text;
using DG.Utils.Net.DGServer;

namespace DG.Utils.Net
{
    /// <summary>Sends one DG message per connection and reads the server's response.</summary>
    class TCPClient
    {
        private string _sHost = "";
        private int _iPort = 0;

        public void Init(string sHost, int iPort)
        {
            _sHost = sHost;
            _iPort = iPort;
        }

        public void SendDGMessage(DGMessage mess, ref DGMessageResponse reply)
        {
            // Sends unencrypted, because the overload below copies this false into the message's
            // IsEncrypted.
            SendDGMessage(mess, ref reply, false);
        }

        public void SendDGMessage(DGMessage mess, ref DGMessageResponse reply, bool bEncrypt)
        {
            mess.IsEncrypted = bEncrypt;
            CSocket socket = new CSocket();
            try
            {
                socket.ConnectTo(_sHost, _iPort);
                byte[] data = Encoding.ASCII.GetBytes(mess.ToStream());
                socket.Write(data, 0, data.Length);
                if (!reply.FromStream(socket.ReadString(1000)))
                    throw new ApplicationException("The server's response could not be read.");
            }
            finally
            {
                socket.Close();
            }
        }
    }
}
