using System;
using System.IO;
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
	#region AtAbortReader

	/// <summary>
	/// This AtAbort message is passed between the client application and the
	/// DLL service module. The size and format of this message must be maintained
	/// for communication between the client and the DLL service. 
	/// </summary>
	public class AtAbortReader
	{
		#region Static

		/// <summary>
		/// The identifier used when communicating this object on the socket.
		/// </summary>
		public static readonly int ID = (int)PriorityIDs.Abort;

		#endregion

		#region Data

		/// <summary>
		/// The reason for the abort.
		/// </summary>
		private AbortReason m_enumReason;

		#endregion Data

		#region Construction

		/// <summary>
		/// Construct an AtAbortReader object.
		/// </summary>
		public AtAbortReader()
		{
		}

		/// <summary>
		/// Construct an AtAbortReader object with values specified in the byte array specified.
		/// </summary>
		/// <param name="pbyteData">Byte array specifying an AtAbortReader message used to
		/// initialize this object.</param>
		public AtAbortReader(byte[] pbyteData)
		{
			// The first four bytes hold the message ID written by AtAbort.ToBytes, so the reason
			// starts at offset 4.
			int	iIndex = 4;

			// The integer is cast to AbortReason without a range check, so an unknown value is
			// stored as it is.
			this.Reason = (AbortReason) BitConverter.ToInt32(pbyteData, iIndex);
			iIndex += 4;
		}
		#endregion

		#region Basic Properties
		/// <summary>
		/// Gets or sets the reason for the abort.
		/// </summary>
		public AbortReason Reason
		{
			set { m_enumReason = value; }
			get { return m_enumReason; }
		}
		#endregion Basic Properties
	}
	#endregion AtAbortReader

	#region AtAbort

	/// <summary>
	/// This class defines the AtAbort message, used to stop the current job and return the system
	/// to the not running state. This class inherits from the client/server byte packing structure,
	/// used to communicate this object between the client and server.
	/// </summary>
	public class AtAbort : AtAbortReader
	{
		#region Static

		#endregion

		#region Data
		#endregion Data

		#region Construction
		/// <summary>
		/// Construct an AtAbort object.
		/// </summary>
		public AtAbort() : base()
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
			// The XML is scanned node by node. A Data element whose type is not ServiceData, or a
			// Msg whose id is not Abort, returns false.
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
						// GetAttribute returns null when the attribute is absent, so a Data
						// element without a type attribute throws here.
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
							if (loMR.GetAttribute("id").CompareTo("Abort") != 0)
							{
								// Close the streams.
								loMR.Close();
								loSR.Close();
								return false;
							}

							blFound = true;
						}

						// Once the Msg element is matched, the reason is read from that same
						// element and scanning stops. Any reason other than Job or Terminate
						// leaves Reason unchanged.
						if (blFound)
						{
							if (loMR.GetAttribute("reason").CompareTo("Job") == 0)
							{
								this.Reason = AbortReason.Job;
							}

							if (loMR.GetAttribute("reason").CompareTo("Terminate") == 0)
							{
								this.Reason = AbortReason.Terminate;
							}
							break;
						}
					}
				}
			} while (loMR.Read());

			// Close the streams.
			loMR.Close();
			loSR.Close();
			// True is also returned when no Msg element was found, so a true result does not prove
			// that an Abort message was present.
			return true;
		}
		#endregion Parsing Functions

		#region Formatting Methods
		/// <summary>
		/// This function creates a formatted data stream from the object based
		/// on the actual values contained in this AtAbortReader object
		/// (field-by-field construction).
		/// </summary>
		public byte[] ToBytes()
		{
			// The packet is 8 bytes: the 4-byte ID followed by the 4-byte reason, both in machine
			// byte order. The byte-array constructor reads the reason back from offset 4.
			byte[] pReason = BitConverter.GetBytes((int) this.Reason);

			int iLength = 0;
			iLength += 4;
			iLength += pReason.Length;

			byte[] pbyteData = new byte[iLength];

			int iIndex = 0;
			Array.Copy(BitConverter.GetBytes(AtAbortReader.ID), 0, pbyteData, iIndex, 4);
			iIndex += 4;
			Array.Copy(pReason, 0, pbyteData, iIndex, pReason.Length);
			iIndex += pReason.Length;

			return pbyteData;
		}

		#endregion Formatting Methods
	}
	#endregion AtAbort
}
