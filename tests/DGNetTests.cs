/*
 * Tests the DG networking layer. A DGClient talks to a DGServer.exe child process on a free
 * loopback port, and another client talks to a port where nothing listens. DGMessage and
 * DGMessageResponse are sent through their string wire form and read back, including encrypted,
 * hashed and tampered forms. RijndaelHelper is checked on its own. The tests share no state, and
 * each one that needs a port picks its own with FreePort.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DG.Common.Utils.Encryption;
using DG.Utils.Net;
using DG.Utils.Net.DGServer;
using Xunit;

namespace Tests
{
    public class DGNetTests
    {
        static int FreePort()
        {
            // Binding to port 0 lets the operating system pick a free port, which is read back and
            // then released. The port is known to be free only at that moment, and the caller
            // binds it afterwards.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return iPort;
        }

        [Fact]
        public void TheLicenceServerStandInRefusesHelloConnectAndDisconnect()
        {
            int iPort = FreePort();
            string sServer = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "DGServer.exe"));
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + sServer + "\" " + iPort);
            psi.UseShellExecute = false;
            // Standard output is redirected so the test can read the server's banner and the line
            // it writes for each request.
            psi.RedirectStandardOutput = true;
            using (Process server = Process.Start(psi))
            {
                try
                {
                    // ReadLine blocks until the banner appears, so the client does not connect
                    // before the server is listening.
                    Assert.StartsWith("DG server stand-in", server.StandardOutput.ReadLine());
                    DGClient client = new DGClient();
                    Assert.True(client.Init(1, "test", "127.0.0.1", iPort, "sql", "user", "company"));
                    // bInitialized starts true and is still true after the refused Hello. The
                    // no-server test starts it false instead.
                    bool bInitialized = true;
                    Assert.False(client.Hello(ref bInitialized));
                    Assert.True(bInitialized);
                    Assert.False(client.Connect(1, 1, 0));
                    string sExecutive = null, sReadOnly = null;
                    // After a refused connect, GetInfo still sets both strings, to "".
                    client.GetInfo(ref sExecutive, ref sReadOnly);
                    Assert.Equal("", sExecutive);
                    Assert.Equal("", sReadOnly);
                    Assert.False(client.Disconnect(1));
                    // Only two log lines are read: HELLO and CONNECT, each refused with code 1.
                    Assert.Equal("HELLO: refused (1)", server.StandardOutput.ReadLine());
                    Assert.Equal("CONNECT: refused (1)", server.StandardOutput.ReadLine());
                }
                finally
                {
                    // Killing the process in finally keeps the child from outliving the test, even
                    // when an assert fails.
                    server.Kill();
                }
            }
        }

        [Fact]
        public void ConnectBeforeInitOrToNoServerFails()
        {
            DGClient client = new DGClient();
            // Connect fails before Init. Init then succeeds with nothing listening on the port, so
            // it does not contact the server; the Hello and Connect calls that follow fail.
            Assert.False(client.Connect(1, 1, 0));
            Assert.True(client.Init(1, "test", "127.0.0.1", FreePort(), "sql", "user", "company"));
            bool bInitialized = false;
            Assert.False(client.Hello(ref bInitialized));
            Assert.False(client.Connect(1, 1, 0));
        }

        [Fact]
        public void MessagesRoundTripPlainEncryptedAndHashed()
        {
            foreach (bool bEncrypted in new[] { false, true })
            {
                DGMessage sent = new DGMessage();
                sent.Message = Messages.CONNECT;
                sent.IsEncrypted = bEncrypted;
                sent.IsHashed = true;
                sent.AddValue("user", "a<b & c");
                string sWire = sent.ToStream();
                // A plain message carries the value XML-escaped ("a&lt;b"). An encrypted message
                // does not show it.
                Assert.Equal(bEncrypted, !sWire.Contains("a&lt;b"));

                DGMessage received = new DGMessage();
                Assert.True(received.FromStream(sWire));
                Assert.Equal(Messages.CONNECT, received.Message);
                Assert.Equal("a<b & c", received.GetValue("user"));
                // A key that was never added reads as "", not null.
                Assert.Equal("", received.GetValue("missing"));
            }

            DGMessageResponse reply = new DGMessageResponse();
            reply.RetVal = true;
            reply.ErrorCode = 4;
            reply.ErrorMessage = "none";
            reply.AddValue("init", "True");
            DGMessageResponse read = new DGMessageResponse();
            Assert.True(read.FromStream(reply.ToStream()));
            Assert.True(read.RetVal);
            Assert.Equal(4, read.ErrorCode);
            Assert.Equal("none", read.ErrorMessage);
            Assert.Equal("True", read.GetValue("init"));
        }

        [Fact]
        public void AWrongLengthOrHashIsRejected()
        {
            DGMessage sent = new DGMessage();
            sent.IsHashed = true;
            sent.AddValue("user", "ann");
            string sWire = sent.ToStream();

            // A leading "1" makes the stated length wrong. Changing the value makes the hash
            // wrong. Each change alone is enough for FromStream to return false, while the
            // untouched wire string is still accepted.
            Assert.False(new DGMessage().FromStream("1" + sWire));
            Assert.False(new DGMessage().FromStream(sWire.Replace("ann", "bob")));
            Assert.True(new DGMessage().FromStream(sWire));
        }

        [Fact]
        public void RijndaelRoundTripsAndLeavesEmptyEmpty()
        {
            RijndaelHelper helper = new RijndaelHelper("phrase");
            string sEncrypted = helper.Encrypt("secret value");
            Assert.NotEqual("secret value", sEncrypted);
            Assert.Equal("secret value", helper.Decrypt(sEncrypted));
            // An empty string maps to an empty string both ways, with no ciphertext involved.
            Assert.Equal("", helper.Encrypt(""));
            Assert.Equal("", helper.Decrypt(""));
        }
    }
}
