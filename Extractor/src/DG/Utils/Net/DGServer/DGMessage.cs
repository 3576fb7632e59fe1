/*
 * Converts a message to and from a wire string made of a length line, "\r\n", and an XML body. The
 * body is rooted at <m> and holds <id>, the payload as plain <pt> or encrypted <en>, and an
 * optional <hsh>. The base class supplies Encrypt, Decrypt, HashCode and AppendHeader. FromStream
 * reverses ToStream and reports any failure as false rather than throwing.
 */
using System;
using System.Xml;
using DG.Utils.Net;

namespace DG.Utils.Net.DGServer
{
    class DGMessage : DGMessageBase
    {
        public Boolean FromStream(string sStream)
        {
            Int32 iLength;
            String sData = "";

            try
            {
                // Getting the reported length in bytes
                iLength = sStream.IndexOf("\r\n");
                // If there is no "\r\n", IndexOf gives -1 and the next Substring throws, which
                // gives false. For "5\r\nabcde", sData is "abcde" and the header parses to 5,
                // which matches. The check counts characters of sData.
                sData = sStream.Substring(iLength + 2);
                iLength = Int32.Parse(sStream.Substring(0, iLength));

                if (iLength == sData.Length) // Length conforms
                {
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, external resources referenced by the XML are not fetched.
                    xDoc.XmlResolver = null;
                    xDoc.InnerXml = sData;

                    Int32 hval = 0;

                    // The loop walks the children of the root element and ignores unknown names.
                    // If several payload elements appear, the last one wins.
                    foreach (XmlNode xNode in xDoc.ChildNodes.Item(0).ChildNodes)
                    {
                        if (xNode.Name == "id")
                            this._MessageID = Int32.Parse(xNode.ChildNodes.Item(0).Value);
                        else if (xNode.Name == "pt")
                        {
                            this.IsEncrypted = false;
                            this.XMLContents = xNode.InnerXml;
                        }
                        else if (xNode.Name == "en")
                        {
                            this.IsEncrypted = true;
                            this.XMLContents = Decrypt(xNode.InnerXml);
                        }
                        else if (xNode.Name == "hsh")
                        {
                            // After the loop, hval is compared with HashCode of the decrypted
                            // contents. A message without <hsh> is accepted unchecked.
                            hval = Int32.Parse(xNode.ChildNodes.Item(0).Value);
                            this.IsHashed = true;
                        }
                    }

                    // Checking hash
                    if (!this.IsHashed)
                        return true;
                    else
                        if (hval == HashCode(this.XMLContents, this.HashValue))
                        return true;
                    else
                        return false;
                }

                // A length mismatch rejects the message before any XML is parsed.
                return false;
            }
            catch
            {
                return false;
            }
        }

        public string ToStream()
        {
            string sRetVal = "";
            // Null or empty contents produce no payload element, only <id> and an optional hash.
            if (this.XMLContents != null)
            {
                if (this.XMLContents.Length > 0)
                {
                    sRetVal = this.XMLContents;

                    if (this.IsEncrypted)
                        sRetVal = "<en>" + Encrypt(sRetVal) + "</en>";
                    else
                        sRetVal = "<pt>" + sRetVal + "</pt>";
                }
            }

            // The element order is id, payload, then hash. The hash uses the plaintext
            // XMLContents, which matches FromStream hashing after Decrypt.
            sRetVal =
                "<id>" + this._MessageID + "</id>" +
                sRetVal;

            // Adding the hash if necessary
            if (this.IsHashed)
                sRetVal = sRetVal +
                    "<hsh>" + HashCode(this.XMLContents, this.HashValue) + "</hsh>";

            sRetVal = "<m>" + sRetVal + "</m>";

            return AppendHeader(sRetVal);
        }
    }
}
