using System;
using System.Security;
using System.Xml;
using DG.Common.Utils.Encryption;

namespace DG.Utils.Net
{
    /// <summary>
    /// What a DG message and its response share: the id, the XML contents as a list of named values,
    /// the optional encryption and hash, and the length header of the wire format.
    /// </summary>
    public class DGMessageBase
    {
        protected Int32 _MessageID = 0;
        public Boolean IsEncrypted = false;
        public Boolean IsHashed = false;
        public Int32 HashValue = 7919;
        public string XMLContents = "";

        private static RijndaelHelper _Encryptor = new RijndaelHelper("DG.Utils.Net.DGMessage");

        public Messages Message
        {
            get { return (Messages)_MessageID; }
            set { _MessageID = (Int32)value; }
        }

        public void AddValue(string sName, string sValue)
        {
            XMLContents += "<" + sName + ">" + SecurityElement.Escape(sValue) + "</" + sName + ">";
        }

        /// <summary>The value of the named entry of the contents, or "" when there is none.</summary>
        public string GetValue(string sName)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.InnerXml = "<v>" + XMLContents + "</v>";
            XmlNode xNode = xDoc.DocumentElement.SelectSingleNode(sName);
            return xNode == null ? "" : xNode.InnerText;
        }

        /// <summary>The hash that both ends compute alike over the contents, seeded with iValue.</summary>
        protected Int32 HashCode(string sContents, Int32 iValue)
        {
            Int32 iHash = iValue;
            foreach (char c in sContents ?? "")
                iHash = unchecked(iHash * 31 + c);
            return iHash;
        }

        protected string Encrypt(string sValue)
        {
            return _Encryptor.Encrypt(sValue);
        }

        protected string Decrypt(string sValue)
        {
            return _Encryptor.Decrypt(sValue);
        }

        protected string AppendHeader(string sData)
        {
            return sData.Length + "\r\n" + sData;
        }
    }
}
