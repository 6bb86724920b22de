/*
 * Reads a message XML string and returns the PriorityIDs value named by the id attribute of its
 * first Msg element, or Unknown when none is recognised. A single forward scan sets one flag per
 * known id, and a chain after the loop turns that flag into the result.
 */
using System;
using System.IO;
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
	#region AtPriority

	/// <summary>
	/// This class defines the AtPriority message.  This message may be inherited from
	/// other service objects.
	/// </summary>
	public class AtPriority
	{
		#region Construction
		/// <summary>
		/// Construct an AtPriority object.
		/// </summary>
		public AtPriority()
		{
		}
		#endregion Construction
		#region Parsing Functions

		/// <summary>
		/// This function extracts the data from the provided xml string.
		/// </summary>
		/// <param name="pstrData"></param>
		/// <returns></returns>
		public PriorityIDs FromXML(string pstrData)
		{
			StringReader	loSR = new StringReader(pstrData);
			XmlTextReader	loMR = new XmlTextReader(loSR);
			PriorityIDs		enumRet = PriorityIDs.Unknown;
			bool			blRetAbort = false;
			bool			blRetSuspend = false;
			bool			blRetResume = false;
			bool			blRetRegisters = false;
			bool			blRetInterlocks = false;
			bool			blRetRestart = false;

			// Clearing the resolver keeps the reader from fetching external resources named in the
			// input.
			loMR.XmlResolver = null;

			// On the first pass the reader has not yet read anything, so its NodeType is None and
			// the loop just advances.
			do
			{
				if (loMR.NodeType == XmlNodeType.Element)
				{
					// A Data element of type ServiceData is passed over; any other type ends the
					// scan with Unknown.
					if (loMR.Name.CompareTo("Data") == 0)
					{
						if (loMR.GetAttribute("type").CompareTo("ServiceData") == 0)
						{
						}
						else
						{
							break;
						}
					}
					else if (loMR.Name.CompareTo("Msg") == 0)
					{
						// Each known id sets exactly one flag and stops the scan, and an unknown
						// id stops it with no flag set.
						if (loMR.GetAttribute("id").CompareTo("Abort") == 0)
						{
							blRetAbort = true;
							break;
						}
						else if (loMR.GetAttribute("id").CompareTo("Suspend") == 0)
						{
							blRetSuspend = true;
							break;
						}
						else if (loMR.GetAttribute("id").CompareTo("Resume") == 0)
						{
							blRetResume = true;
							break;
						}
						else if (loMR.GetAttribute("id").CompareTo("GetRegisters") == 0)
						{
							blRetRegisters = true;
							break;
						}
						else if (loMR.GetAttribute("id").CompareTo("SetInterlockEnable") == 0)
						{
							blRetInterlocks = true;
							break;
						}
						else if (loMR.GetAttribute("id").CompareTo("Restart") == 0)
						{
							blRetRestart = true;
							break;
						}
						else
						{
							break;
						}
					}
					else
					{
						// Any other element ends the scan, so a Msg must come before it: <Data
						// type="ServiceData"><Msg id="Resume"/> gives Resume, but <Root><Msg
						// id="Abort"/> gives Unknown.
						break;
					}
				}
			} while (loMR.Read());

			// At most one flag can be true, so the order of this chain does not change the result.
			if (blRetAbort == true)
			{
				enumRet = PriorityIDs.Abort;
			}
			else if (blRetSuspend == true)
			{
				enumRet = PriorityIDs.Suspend;
			}
			else if (blRetResume == true)
			{
				enumRet = PriorityIDs.Resume;
			}
			else if (blRetRegisters == true)
			{
				enumRet = PriorityIDs.Registers;
			}
			else if (blRetInterlocks == true)
			{
				enumRet = PriorityIDs.Interlocks;
			}
			else if (blRetRestart == true)
			{
				enumRet = PriorityIDs.Restart;
			}
			else
			{
				enumRet = PriorityIDs.Unknown;
			}

			// Close the streams.
			loMR.Close();
			loSR.Close();
			return enumRet;
		}

		#endregion

	}

	#endregion
}
