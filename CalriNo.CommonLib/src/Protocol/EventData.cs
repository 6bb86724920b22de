#region Variables
// Public
// static int ToBytesSize	:: The size used when calling ToBytes.
#endregion
using System;
using System.Xml;

namespace CalriNo.CommonLib.Protocol {
/// <summary>
/// Adds fixed-size byte output and XML output to the two payload words inherited from EventReader,
/// plus a constructor that rebuilds them from bytes.
/// </summary>
public class EventData : EventReader, IBaseXmlWriter, IByteData {

#region Variables

	/// <summary>
	/// Set to 8 by the static constructor, which matches the length ToBytes returns: two 4-byte
	/// payload words.
	/// </summary>
	public static int ToBytesSize;

#endregion

#region Constructors

	public EventData() {
	}

	/// <summary>
	/// Reads PayloadHigh from bytes 0 to 3 and PayloadLow from bytes 4 to 7, the same order ToBytes
	/// writes them in, so the two round-trip on machines with the same byte order.
	/// </summary>
	public EventData(byte[] pbPacketStream) {
		int iIndex = 0;

		PayloadHigh = BitConverter.ToUInt32(pbPacketStream,iIndex); iIndex += 4;
		PayloadLow = BitConverter.ToUInt32(pbPacketStream,iIndex); iIndex += 4;
	}

	static EventData() {
		ToBytesSize = 8; // 2 32 bit values.
	}

#endregion

#region Methods, Public

	/// <summary>
	/// With PayloadHigh 1 and PayloadLow 2 on a little-endian machine the result is 01 00 00 00 02
	/// 00 00 00.
	/// </summary>
	public virtual byte[] ToBytes() {
		byte[] bPayloadHigh = BitConverter.GetBytes(PayloadHigh);
		byte[] bPayloadLow = BitConverter.GetBytes(PayloadLow);
		byte[] bResult = new byte[bPayloadHigh.Length + bPayloadLow.Length];
		int iIndex = 0;

		Array.Copy(bPayloadHigh,0,bResult,iIndex,bPayloadHigh.Length);
		iIndex += bPayloadHigh.Length;

		Array.Copy(bPayloadLow,0,bResult,iIndex,bPayloadLow.Length);
		iIndex += bPayloadLow.Length;
		return(bResult);
	}

	public virtual void ToXML(XmlTextWriter poWrite,uint puiTabIndent) {
		string strTabs = XmlHelper.Indent(puiTabIndent);
				
		poWrite.WriteElementString("PayloadHigh",PayloadHigh.ToString());
		// This break indents PayloadLow one tab deeper than puiTabIndent; the break after
		// PayloadLow drops back to the outer indent for the closing tag.
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
				
		poWrite.WriteElementString("PayloadLow",PayloadLow.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs);
	}

	public virtual string ToXML(uint puiTabIndent) {
		return(XmlHelper.ToXML(this,puiTabIndent,false));
	}

	public virtual string ToXML() {
		return(XmlHelper.ToXML(this,0,false));
	}

	public virtual string ToXMLFooter() {
		return(XmlHelper.ToXMLFooter(this));
	}

	public virtual void ToXMLFooter(XmlTextWriter poWrite) {
		XmlHelper.ToXMLFooter(poWrite);
	}

	public virtual string ToXMLHeader() {
		return(XmlHelper.ToXMLHeader(this));
	}

	public virtual void ToXMLHeader(XmlTextWriter poWrite) {
		XmlHelper.ToXMLHeader(poWrite,Type,Version);
	}

#endregion
}
}
