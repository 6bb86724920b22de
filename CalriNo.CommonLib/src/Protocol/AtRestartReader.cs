using System;
using System.IO;
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
	#region AtRestartReader

	/// <summary>
	/// This AtRestart message is passed between the client application and the
	/// DLL service module. The size and format of this message must be maintained
	/// for communication between the client and the DLL service. 
	/// </summary>
	public class AtRestartReader
	{
		#region Static

		/// <summary>
		/// The identifier used when communicating this object on the socket.
		/// </summary>
		public static readonly int ID = (int)PriorityIDs.Restart;

		#endregion

		#region Data
		#endregion Data

		#region Construction

		/// <summary>
		/// Construct an AtRestartReader object.
		/// </summary>
		public AtRestartReader()
		{
		}

		/// <summary>
		/// Construct an AtRestartReader object from the byte array specified.
		/// </summary>
		/// <param name="pbyteData">Byte array specifying an AtRestartReader message used to
		/// initialize this object.</param>
		public AtRestartReader(byte[] pbyteData)
		{
		}
		#endregion
	}
	#endregion AtRestartReader

	#region AtRestart

	/// <summary>
	/// This class defines the AtRestart message. This class inherits from the client/server
	/// byte packing structure, used to communicate this object between the client and server.
	/// </summary>
	public class AtRestart : AtRestartReader
	{
		#region Static

		#endregion

		#region Data
		#endregion Data

		#region Construction
		/// <summary>
		/// Construct an AtRestart object.
		/// </summary>
		public AtRestart() : base()
		{
		}
		#endregion Construction

		#region Parsing Functions

		/// <summary>
		/// This function extracts the data from the provided xml string.
		/// </summary>
		/// <param name="pstrData"></param>
		/// <returns></returns>
		public bool FromXML(string pstrData)
		{
			// The XML is scanned for a Msg element with id Restart. Any other Msg id, or a Data
			// type other than ServiceData, returns false.
			StringReader	loSR = new StringReader(pstrData);
			XmlTextReader	loMR = new XmlTextReader(loSR);
			bool			blFound = false;

			loMR.XmlResolver = null;

			do
			{
				if (loMR.NodeType == XmlNodeType.Element)
				{
					if (loMR.Name.CompareTo("Data") == 0)
					{
						// A Data element with no type attribute makes GetAttribute return null,
						// and the call throws.
						if (loMR.GetAttribute("type").CompareTo("ServiceData") == 0)
						{
						}
						else
						{
							// Close the streams.
							loMR.Close();
							loSR.Close();
							return false;
						}
					}
					else
					{
						if (loMR.Name.CompareTo("Msg") == 0)
						{
							if (loMR.GetAttribute("id").CompareTo("Restart") != 0)
							{
								// Close the streams.
								loMR.Close();
								loSR.Close();
								return false;
							}

							blFound = true;
						}

						// A Restart message carries no fields, so parsing stops as soon as the Msg
						// element is matched.
						if (blFound)
						{
							break;
						}
					}
				}
			} while (loMR.Read());

			// Close the streams.
			loMR.Close();
			loSR.Close();
			// True is also returned when the string holds no Msg element at all.
			return true;
		}
		#endregion Parsing Functions

		#region Formatting Methods
		/// <summary>
		/// This function creates a formatted data stream from the object based
		/// on the actual values contained in this AtRestartReader object
		/// (field-by-field construction).
		/// </summary>
		public byte[] ToBytes()
		{
			// 32 bits for the identifier
			int iLength = 0;
			// The packet is only the 4-byte ID. The byte-array constructor reads nothing, because
			// there is no payload.
			iLength += 4;
			byte[] pbyteData = new byte[iLength];

			int iIndex = 0;
			Array.Copy(BitConverter.GetBytes(AtRestartReader.ID), 0, pbyteData, iIndex, 4);
			iIndex += 4;

			return pbyteData;
		}

		#endregion Formatting Methods
	}
	#endregion AtRestart
}
