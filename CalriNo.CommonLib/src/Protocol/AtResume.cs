/*
 * Checks whether an XML message is a Resume message and encodes the inherited ID as a four-byte
 * buffer.
 */
using System;
using System.Xml;
using System.Net.Sockets;
using System.IO;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
	public class AtResume : AtResumeReader
	{
		public AtResume()
		{
		}

		/// <summary>
		/// Scans elements in document order. A Msg element decides the result by its id and ends
		/// the scan on Resume, and any Data element met before it must have the type ServiceData.
		/// Input with neither element returns true, and malformed XML throws.
		/// </summary>
		public bool FromXML( string pstrData)
		{
			StringReader prdrData = new StringReader( pstrData);
			XmlTextReader pxmlRead = new XmlTextReader( prdrData);
			// With no resolver, the reader does not load external DTDs or entities.
			pxmlRead.XmlResolver = null;
			bool blnFoundResumeElement = false;
			bool blnFound = pxmlRead.Read();
			while( blnFound)
			{
				// Look for the next element.
				if( pxmlRead.NodeType != XmlNodeType.Element)
				{
					blnFound = pxmlRead.Read();
					continue;
				}

				if( pxmlRead.Name != "Data")
				{
					if( pxmlRead.Name == "Msg" )
					{
						if( pxmlRead.GetAttribute("id") != "Resume" )
						{
							pxmlRead.Close();
							prdrData.Close();
							return false;
						}
						blnFoundResumeElement = true;
					}
			
					if( blnFoundResumeElement )
						break;

					blnFound = pxmlRead.Read();
					continue;
				}

				// Check for correct TYPE attribute.
				if( pxmlRead.GetAttribute("type") != "ServiceData" )
				{
					pxmlRead.Close();
					prdrData.Close();
					return false;
				}

				// Move to the next node on the stream.
				blnFound = pxmlRead.Read();
			}

			pxmlRead.Close();
			prdrData.Close();
			return true;
		}

		/// <summary>
		/// Copies the first four bytes of BitConverter's encoding of ID, which uses the machine's
		/// byte order.
		/// </summary>
		public byte[] ToBytes()
		{
			int iTotalByteSize = 4;
			Byte[] byteBuffer = new Byte[iTotalByteSize];

			int iIndex = 0;

			//Get the Opcode
			Array.Copy(BitConverter.GetBytes(ID), 0, byteBuffer, iIndex,4);
			iIndex += 4;

			return byteBuffer;
		}

	}
}
