/*
 * Checks that XML text describes a suspend request, and encodes that request as a bare 4-byte ID.
 * FromXML reads elements in document order. It returns false as soon as a Data element's type is
 * not ServiceData or a Msg element's id is not Suspend, and stops at the first matching Msg. It
 * also returns true when no Msg element appears at all. The message has no payload, so a
 * successful FromXML changes no state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Xml;
using System.IO;

using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
    public class AtSuspend : AtSuspendReader
    {
        public AtSuspend()
        {
        }

        public bool FromXML(string pstrData)
        {
            StringReader read = new StringReader(pstrData);
            XmlTextReader xmlReader = new XmlTextReader(read);
            // Clearing the resolver keeps the reader from fetching external entities or DTDs named
            // in the text.
            xmlReader.XmlResolver = null;
            bool bFoundMessage = false;

            bool bResult = xmlReader.Read();
            while (bResult)
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name.CompareTo("Data") == 0)
                    {
                        if (xmlReader.GetAttribute("type").CompareTo("ServiceData") != 0)
                        {
                            xmlReader.Close();
                            read.Close();
                            return false;
                        }
                    }
                    else if (xmlReader.Name.CompareTo("Msg") == 0)
                    {
                        if (xmlReader.GetAttribute("id").CompareTo("Suspend") != 0)
                        {
                            xmlReader.Close();
                            read.Close();
                            return false;
                        }
                        else
                        {
                            bFoundMessage = true;
                        }
                    }

                    if (bFoundMessage)
                    {
                        // No attributes of the suspend message are read, so parsing ends once it
                        // is found.
                        break;
                    }
                }

                bResult = xmlReader.Read();
            }
            xmlReader.Close();
            read.Close();

            return true;
        }

        /// <summary>
        /// Convert the messages data into an array of bytes for transmission
        /// </summary>
        /// <returns>A byte array containing this objects data</returns>
        public byte[] ToBytes()
        {
            // The four bytes hold only the ID, in BitConverter's machine byte order.
            int iTotalSize = 4; // Msg Header
            byte[] bytes = new byte[iTotalSize];
            int i = 0;

            Array.Copy(BitConverter.GetBytes(AtSuspendReader.ID), 0, bytes, i, 4);
            i += 4;

            return bytes;
        }
    }
}
