using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DG.Utils.Net
{
	/// <summary>
	/// Another Socket wrapper class.
	/// </summary>
	public class CSocket
	{
		private Socket	_this = new Socket(AddressFamily.InterNetwork,
                                        SocketType.Stream,
                                        ProtocolType.Tcp);
	
		/// <summary> Resolves a host name to an IP. </summary>
		/// <param name="sHostName">IP address or host name</param>
		/// <returns>Resolved IP Address</returns>
		public IPAddress GetHostIP( String sHostName )
		{
            int i;
            IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(sHostName);

            for (i = 0; i < hostEntry.AddressList.Length; i++)
            {
                if (hostEntry.AddressList[i].ToString().Contains("."))
                    break;
            }

			return hostEntry.AddressList[i];
		}

		/// <summary> Connects to host using 5 second default timeout. </summary>
		/// <param name="sHostName">IP address or host name of host to connect to.</param>
		/// <param name="iPort">Port to connect to.</param>
		public void ConnectTo( String sHostName, int iPort )
		{
			ConnectTo( sHostName, iPort, 5000 );
		}

        /// <summary> Connects to host in blocking mode. </summary>
        /// <param name="sHostName">IP address or host name of host to connect to.</param>
        /// <param name="iPort">Port to connect to.</param>
        public void BlockConnectTo(String sHostName, int iPort)
        {
            IPEndPoint remoteEP = new IPEndPoint(GetHostIP(sHostName), iPort);
            _this.Connect(remoteEP);
        }

		/// <summary> Connects to host. </summary>
		/// <param name="sHostName">IP address or host name of host to connect to.</param>
		/// <param name="iPort">Port to connect to.</param>
		/// <param name="timeout">Time to timeout in milliseconds.</param>
        public void ConnectTo(String sHostName, int iPort, int timeout)
        {
            _this.Blocking = false;
            IPEndPoint remoteEP = new IPEndPoint(GetHostIP(sHostName), iPort);
            try
            {
                try
                {
                    _this.Connect(remoteEP);
                }
                catch (SocketException ex)
                {
                    if (ex.ErrorCode == (int)SocketError.WouldBlock)
                    {
                        if (!_this.Poll(timeout * 1000, SelectMode.SelectWrite))
                            throw new Exception("Unable to connect to host before timeout period.");
                        // else success for non-blocking on windows
                    }
                    else
                        throw;
                }
            }
            finally
            {
                _this.Blocking = true;
            }
        }

		/// <summary> Checks if the socket is still connected. </summary>
		/// <returns>True/false</returns>
		public bool Connected
		{
			get
            {
                bool blockingState = _this.Poll(10, SelectMode.SelectRead);
                bool checkConn = (_this.Available == 0);
                return !(blockingState == checkConn);
            }
		}

		/// <summary> Binds a server socket to the specified IP and port. </summary>
		/// <param name="iPort">Port the socket will listen on.</param>
		public void ListenOn( int iPort )
		{
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, iPort);
            _this.Bind(localEP);
            _this.Listen(100);
		}

		/// <summary> Checks if socket has a connection pending. </summary>
		/// <returns>True/false</returns>
		public bool Pending()
		{
			return _this.Poll(10, SelectMode.SelectRead);
		}

		/// <summary> Accepts an incoming connection. </summary>
		/// <returns>CSocket with new connection.</returns>
		public CSocket Accept()
		{
			CSocket newSocket = new CSocket();
			newSocket.Close();
			newSocket._this = _this.Accept();

			return newSocket;
		}

		/// <summary> Closes the connection to the remote host. </summary>
		public void Close()
		{
			_this.Close();
		}

		/// <summary> Reads data from the socket. </summary>
		/// <param name="buffer">Buffer to store information read from the socket.</param>
		/// <param name="offset">Offset in the buffer to start storing.</param>
		/// <param name="size">Maximum amount of bytes to read.</param>
		/// <returns>Bytes actually read from the socket.</returns>
		public int Read(byte[] buffer, int offset, int size)
		{
            return _this.Receive(buffer, offset, size, SocketFlags.None);
		}

        public string ReadString()
        {
            return ReadString(100);
        }

        // Reads from the socket until the iMSMaxWait timeout is reached and no more data is available to read
        public string ReadString(int iMSMaxWait)
        {
            const int iBufferSize = 512;
            byte[] aBuffer;
            int iRead;
            int iWaited = 0;

            string strRetVal = "";

            aBuffer = new byte[iBufferSize];

            while (_this.Available > 0 || iWaited < iMSMaxWait)
            {
                if (_this.Available > 0)
                {
                    // Read data                   
                    iRead = _this.Receive(aBuffer, 0, aBuffer.Length, SocketFlags.None);
                    string aux = System.Text.Encoding.ASCII.GetString(aBuffer, 0, iRead);

                    strRetVal += aux;
                }
                else
                {
                    Thread.Sleep(50);
                    iWaited += 50;
                }
            }

            return strRetVal;

        }

		/// <summary> Stream socket bytes available to be read. </summary>
		/// <returns>Bytes available.</returns>
		public int Available
		{
			get { return _this.Available; }
		}

		/// <summary> Writes data to the socket. </summary>
		/// <param name="buffer">Data to be written.</param>
		/// <param name="offset">Offset in the buffer to start writing from.</param>
		/// <param name="size">Amount of bytes to write.</param>
        /// <returns>The number of bytes sent to the Socket</returns>
		public int Write(byte[] buffer, int offset, int size)
		{
            return _this.Send(buffer, offset, size, SocketFlags.None);
        }
    }

}
