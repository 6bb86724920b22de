using System;
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// This is a generic class used to hold information about something that needs to happen
	/// as part of the user jumps or other actions.
	/// </summary>
	public class ActionData : ActionReader, IBaseXmlWriter, IByteData
	{
		#region Public Data
		#endregion Public Data

		#region Initializations
		/// <summary>
		/// Creates an empty instance of this class
		/// </summary>
		public ActionData()
			: base()
		{
		}

		/// <summary>
		/// Create the object from the packed data stream
		/// </summary>
		public ActionData(byte[] pbPacketStream)
			: base(pbPacketStream)
		{
		}
		#endregion Initializations

		#region XML Creation Methods
		/// <summary>
		/// Returns a byte stream that represents this object. Object size is determined
		/// by the size of this object itself.
		/// </summary>
		public virtual byte[] ToBytes()
		{
			// An empty ActionContent gives null rather than an empty array, so callers must check
			// for null.
			if (ActionContent.Length == 0)
				return null;

			// Create the stream big enough to hold all contents of this class
			byte[] pbPacket = new byte[ActionContent.Length];

			int iIndex = 0; // Starting position in the stream

			// The packet is a copy of ActionContent, so later changes to the returned array do not
			// touch this object.
			Array.Copy(ActionContent, 0, pbPacket, iIndex, ActionContent.Length);
			iIndex += ActionContent.Length;

			return pbPacket;
		}

		/// <summary>
		/// This function builds an xml string representing the data in this object.
		/// </summary>
		public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
		{
			// The data objects do not follow the design of the others
			// They just write out the data inside the message, so we do nothing here
		}

		/// <summary>
		/// This function builds an xml string representing the data in this object.
		/// </summary>
		public virtual string ToXML(uint puiTabIndent)
		{
			// The final false is passed to XmlHelper.ToXML in both string overloads, and the only
			// difference is the starting indent.
			return XmlHelper.ToXML(this, puiTabIndent, false);
		}

		/// <summary>
		/// This function builds an xml string representing the data in this object.
		/// </summary>
		public virtual string ToXML()
		{
			return XmlHelper.ToXML(this, 0, false);
		}

		/// <summary>
		/// This function returns an XML string that represents the footer 
		/// of this tool object.
		/// </summary>
		public virtual string ToXMLFooter()
		{
			return XmlHelper.ToXMLFooter(this);
		}

		/// <summary>
		/// This function writes the XML footer of this tool object
		/// to the provided writer.
		/// </summary>
		public virtual void ToXMLFooter(XmlTextWriter poWrite)
		{
			XmlHelper.ToXMLFooter(poWrite);
		}

		/// <summary>
		/// This function returns an XML string that represents the header
		/// of this tool object.
		/// </summary>
		public virtual string ToXMLHeader()
		{
			return XmlHelper.ToXMLHeader(this);
		}
		/// <summary>
		/// This function writes the XML header of this tool object
		/// to the provided writer.
		/// </summary>
		public virtual void ToXMLHeader(XmlTextWriter poWrite)
		{
			// The header carries this object's Type and Version. The body overload ToXML(writer,
			// indent) writes nothing, so the content comes only from XmlHelper.
			XmlHelper.ToXMLHeader(poWrite, Type, Version);
		}
		#endregion XML Creation Methods
	}
}
