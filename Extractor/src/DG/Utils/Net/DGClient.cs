/*
 * Holds one client's session with a remote server. Init stores the connection settings, sets up
 * the TCP connection and collects local identity, namely IP, process id and machine name. Hello,
 * Connect and Disconnect each build a DGMessage of named values, send it through TCPClient and
 * read RetVal and error fields from the DGMessageResponse. Connect refuses to run until Init has
 * succeeded. Each request returns a bool and leaves its details in the last-error fields. On
 * success Connect keeps two values from the reply, and GetInfo hands them out.
 */
using System;
using DG.Utils.Net.DGServer;
using DG.Utils.Net;
using System.Diagnostics;
using System.Net;

namespace DG.Utils.Net
{
    public class DGClient
    {
        /// <summary>
        /// The last error is cleared at the start of each request. Connect sets -3 and -4 locally,
        /// exceptions set 0, and other codes come from the server's reply.
        /// </summary>
        private string _sLastError = "";
        private int _iLastErrorCode = 0;
        private string _sCompany = "";
        /// <summary>
        /// This is set true only as Init's last step after every other step succeeds, and Connect
        /// checks it.
        /// </summary>
        private Boolean _bInit = false;
        
        // Server info
        private int _iPort = 0;
        /// <summary>
        /// Connect rejects an empty host or a zero port.
        /// </summary>
        private string _sHost = "";

        // Connection info
        private string _sSqlServer = "";
        private string _sUser = "";
        private string _sClientRef = "";

        // Identification info
        private string _sProcessID = "";
        private string _sMachineName = "";
        private string _sUniqueID = "";
        private string _sIPAddress = "";

        // Connection feature
        private int _iLastFeature = 0;

        // Data returned by the server
        private string _executivepwdenc = "";
        private string _readonlypwdenc = "";

        // The TCP Client
        TCPClient _DGServerConnection = new TCPClient();

        private void ClearLastErrorInfo()
        {
            _sLastError = "";
            _iLastErrorCode = 0;
        }

        /// <summary>
        /// Init clears _bInit first, so a failed re-Init blocks Connect until Init succeeds again.
        /// On an exception only the message is stored and the error code is left as it was.
        /// </summary>
        public Boolean Init(int iApplicationID, string sClientRef, string sDGServerHostName, int iPort, string sSqlServer, string sUser, string sCompany)
        {
            try
            {
                _bInit = false;
                _sHost = sDGServerHostName;
                _iPort = iPort;
                _sSqlServer = sSqlServer;
                _sUser = sUser;
                _sClientRef = sClientRef;

                _DGServerConnection.Init(_sHost, _iPort);

                // Retrieving local data
                _sIPAddress = GetLocalIP();
                _sProcessID = GetProcessID();
                _sMachineName = GetMachineName();
                // A machine "HOST1" running process 4242 gets "HOST1_4242". That id tells the
                // server which process sent Connect and Disconnect.
                _sUniqueID = _sMachineName + "_" + _sProcessID;

                // Company name
                _sCompany = sCompany;

                _bInit = true;

                return true;
            }
            catch (System.Exception ex)
            {
                _sLastError = ex.Message;
                return false;
            }
        }

        // Sends a hello message and gets in return the init property
        public Boolean Hello(ref Boolean bInitialized)
        {
            // Hello does not check _bInit.
            Boolean bRetVal = false;
            try
            {
                ClearLastErrorInfo();

                // Sending hello message
                DGMessage mess = new DGMessage();
                mess.Message = Messages.HELLO;
                mess.AddValue("sqlserver", _sSqlServer);

                DGMessageResponse reply = new DGMessageResponse();
                _DGServerConnection.SendDGMessage(mess, ref reply, true);

                // Error info is copied from every parsed reply, so a successful reply can still
                // leave a server message behind.
                ExtractLastErrorInfo(ref reply);
                bRetVal = reply.RetVal;

                if (bRetVal)    // Connection was successful
                {
                    // bInitialized is written only on success, so on failure the caller's value is
                    // unchanged. Convert.ToBoolean accepts "True" or "False" in any case; other
                    // text throws FormatException, which the catch turns into a false result.
                    bInitialized = Convert.ToBoolean(reply.GetValue("init"));
                }
            }
            catch (System.Exception ex)
            {
                _iLastErrorCode = 0;
                _sLastError = ex.Message;
                bRetVal = false;
            }
            return bRetVal;
        }

        public Boolean Connect(int iFeature, int iMajor, int iMinor)
        {
            Boolean bRetVal = false;

            try
            {
                ClearLastErrorInfo();

                if (_bInit == false)
                {
                    _sLastError = "Need to call Init before connect.";
                    _iLastErrorCode = -3;
                    return false;
                }

                if (_sHost.Length == 0 || _iPort == 0)
                {
                    _sLastError = "Server host name and port are not set.";
                    _iLastErrorCode = -4;
                    return false;
                }


                // Sending connect message
                DGMessage mess = new DGMessage();
                mess.Message = Messages.CONNECT;

                // The feature is recorded before sending, so it reflects the last attempt even
                // when the send fails.
                _iLastFeature = iFeature;

                mess.AddValue("feature", iFeature.ToString());
                mess.AddValue("user", _sUser);
                mess.AddValue("uniqueid", _sUniqueID);
                mess.AddValue("major", iMajor.ToString());
                mess.AddValue("minor", iMinor.ToString());
                mess.AddValue("ipaddress", _sIPAddress);
                mess.AddValue("clientref", _sClientRef);
                mess.AddValue("sqlserver", _sSqlServer);
                mess.AddValue("company", _sCompany);

                DGMessageResponse reply = new DGMessageResponse();
                _DGServerConnection.SendDGMessage(mess, ref reply);

                // Unlike in Hello, error info is copied only on failure, so after a success the
                // error fields stay cleared.
                bRetVal = reply.RetVal;

                if (bRetVal == true)    // Connection was successful
                {
                    // These two values persist until the next successful Connect. GetInfo returns
                    // empty strings before then.
                    _executivepwdenc = reply.GetValue("executivepwd");
                    _readonlypwdenc = reply.GetValue("readonlypwd");
                }
                else
                {
                    ExtractLastErrorInfo(ref reply);
                }
            }
            catch (System.Exception ex)
            {
                _iLastErrorCode = 0;
                _sLastError = ex.Message;
                bRetVal = false;
            }
            return bRetVal;
        }

        public void GetInfo(ref string sOutput1, ref string sOutput2)
        {
            sOutput1 = _executivepwdenc;
            sOutput2 = _readonlypwdenc;
        }

        /// <summary>
        /// Disconnect does not check _bInit. An exception leaves bRetVal false, as it was
        /// initialized.
        /// </summary>
        public Boolean Disconnect(int iFeature)
        {
            System.Boolean bRetVal = false;

            try
            {
                ClearLastErrorInfo();

                // Sending disconnect message
                DGMessage mess = new DGMessage();
                mess.Message = Messages.DISCONNECT;

                mess.AddValue("feature", iFeature.ToString());
                mess.AddValue("user", _sUser);
                mess.AddValue("uniqueid", _sUniqueID);
                mess.AddValue("sqlserver", _sSqlServer.ToString());

                DGMessageResponse reply = new DGMessageResponse();
                _DGServerConnection.SendDGMessage(mess, ref reply);

                bRetVal = reply.RetVal;

                ExtractLastErrorInfo(ref reply);
            }
            catch (System.Exception ex)
            {
                _iLastErrorCode = 0;
                _sLastError = ex.Message;
            }
            return bRetVal;

        }

        private void ExtractLastErrorInfo(ref DGMessageResponse reply)
        {
            _sLastError = reply.ErrorMessage;
            _iLastErrorCode = reply.ErrorCode;
        }

        private string GetProcessID()
        {
            Process pr = Process.GetCurrentProcess();

            return pr.Id.ToString();
        }

        /// <summary>
        /// GetLocalIP picks the first address whose text contains a dot, which skips IPv6 addresses
        /// written with colons. If none matches, i equals the list length and the index throws;
        /// Init catches that and returns false.
        /// </summary>
        private string GetLocalIP()
        {
            int i;
            string strHostName = "";

            // Getting the current host name
            strHostName = System.Net.Dns.GetHostName();

            // Gettin the IP
            IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(strHostName);

            for (i = 0; i < ipEntry.AddressList.Length; i++)
            {
                if (ipEntry.AddressList[i].ToString().Contains("."))
                    break;
            }

            return ipEntry.AddressList[i].ToString();

        }


        private string GetMachineName()
        {
            string strHostName = "";

            // Getting the current host name
            strHostName = System.Net.Dns.GetHostName();

            return strHostName;
        }


    }
}
