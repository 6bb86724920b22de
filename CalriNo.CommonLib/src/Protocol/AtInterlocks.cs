using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Xml;
using System.IO;

using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Set Interlock configurations
	/// </summary>
	public class AtInterlocks : AtInterlocksReader
	{
		#region Constructors
		public AtInterlocks()
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Import message from XML data
		/// </summary>
		public bool FromXML(string pstrData)
		{
			// Returns false when Data is not ServiceData or Msg is not SetInterlockEnable; true
			// otherwise, including when no Msg is found and Config is left unchanged.
			StringReader read = new StringReader(pstrData);
			XmlTextReader xmlReader = new XmlTextReader(read);
			// No resolver, so external references in the input are not fetched.
			xmlReader.XmlResolver = null;
			bool bFoundMessage = false;

			bool bResult = xmlReader.Read();
			while (bResult)
			{
				if (xmlReader.NodeType == XmlNodeType.Element) 
				{
					if (xmlReader.Name.CompareTo("Data") == 0)
					{
						// Make sure this message was sent as service data
						if (xmlReader.GetAttribute("type").CompareTo("ServiceData") != 0)
						{
							xmlReader.Close();
							read.Close();
							return false;
						}
					}
					else if (xmlReader.Name.CompareTo("Msg") == 0)
					{
						if (xmlReader.GetAttribute("id").CompareTo("SetInterlockEnable") != 0)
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
						string strData = xmlReader.GetAttribute("config");
						// config is read as hex text, e.g. "1F" gives 31. A missing attribute
						// yields 0; a value over FF or non-hex text throws.
						Config = Convert.ToByte(strData, 16);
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
		public byte [] ToBytes()
		{
			// Config is widened to 4 bytes, so the message is 8 bytes: ID then the config value in
			// machine byte order.
			byte[] bConfig = BitConverter.GetBytes((Int32)Config);

			int iTotalSize = 4 + bConfig.Length; // Msg Header
			byte[] bytes = new byte[iTotalSize];
			int i = 0;

			Array.Copy(BitConverter.GetBytes(AtInterlocksReader.ID), 0, bytes, i, 4);
			i += 4;

			Array.Copy(bConfig, 0, bytes, i, bConfig.Length);
			i += bConfig.Length;

			return bytes;
		}
		#endregion
	}
}
