/*
 * Moves user configuration between a fixed byte layout and XML elements. The byte constructor
 * reads, and ToBytes writes, the same order: X offset, Y offset, X gain, Y gain, rotation, then
 * six 256-byte slots holding the user variable arrays inherited from UserConfigReader. Each slot
 * begins at the same offset no matter how long its content is, so one short value never shifts the
 * ones after it. ToXML writes one element per value. The header, footer and string forms go
 * through XmlHelper with the inherited Type and Version.
 */
using System;
using System.Globalization;
using System.Xml;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.Protocol;

namespace CalriNo.CommonLib.Protocol {
public class UserConfigData : UserConfigReader, IBaseXmlWriter, IByteData {

#region Constructors

	public UserConfigData() {
	}

	/// <summary>
	/// Expects at least 1552 bytes. The offsets take 2 bytes each and the floats 4 each, 16 in all,
	/// and then come six 256-byte slots starting at 16, 272, 528, 784, 1040 and 1296.
	/// </summary>
	public UserConfigData(byte[] pbPacketStream) {
		int iIndex = 0;

		XOffset = BitConverter.ToInt16(pbPacketStream,iIndex); iIndex += 2; // +-32k DAC
		YOffset = BitConverter.ToInt16(pbPacketStream,iIndex); iIndex += 2; // +-32k DAC
		XGain = BitConverter.ToSingle(pbPacketStream,iIndex); iIndex += 4;
		YGain = BitConverter.ToSingle(pbPacketStream,iIndex); iIndex += 4;
		Rotation = BitConverter.ToSingle(pbPacketStream,iIndex); iIndex += 4;

		int iLen;

		// Only the length ValueLength reports inside the 256-byte window is copied into
		// m_byteUserVar1. iIndex still advances the full 256 so that the next slot lines up, and
		// the same pattern repeats for all six slots.
		iLen = pbPacketStream.ValueLength(iIndex,256);
		m_byteUserVar1 = new byte[iLen];
		Array.Copy(pbPacketStream,iIndex,m_byteUserVar1,0,iLen);
		iIndex += 256;

		iLen = pbPacketStream.ValueLength(iIndex,256);
		m_byteUserVar2 = new byte[iLen];
		Array.Copy(pbPacketStream,iIndex,m_byteUserVar2,0,iLen);
		iIndex += 256;

		iLen = pbPacketStream.ValueLength(iIndex,256);
		m_byteUserVar3 = new byte[iLen];
		Array.Copy(pbPacketStream,iIndex,m_byteUserVar3,0,iLen);
		iIndex += 256;

		iLen = pbPacketStream.ValueLength(iIndex,256);
		m_byteUserVar4 = new byte[iLen];
		Array.Copy(pbPacketStream,iIndex,m_byteUserVar4,0,iLen);
		iIndex += 256;

		iLen = pbPacketStream.ValueLength(iIndex,256);
		m_byteUserVar5 = new byte[iLen];
		Array.Copy(pbPacketStream,iIndex,m_byteUserVar5,0,iLen);
		iIndex += 256;

		iLen = pbPacketStream.ValueLength(iIndex,256);
		m_byteUserVar6 = new byte[iLen];
		Array.Copy(pbPacketStream,iIndex,m_byteUserVar6,0,iLen);
		iIndex += 256;
	}

#endregion

#region Methods, Public

	/// <summary>
	/// Each fixed field takes as many bytes as BitConverter.GetBytes returns for its property's
	/// type, while the constructor reads 2 per offset and 4 per float. Each user variable then
	/// fills the start of its own 256-byte slot.
	/// </summary>
	public virtual byte[] ToBytes() {
		byte[] bXOffset = BitConverter.GetBytes(XOffset);
		byte[] bYOffset = BitConverter.GetBytes(YOffset);
		byte[] bXGain = BitConverter.GetBytes(XGain);
		byte[] bYGain = BitConverter.GetBytes(YGain);
		byte[] bRotation = BitConverter.GetBytes(Rotation);
		// A new array is zero-filled, so a user variable shorter than 256 bytes leaves the rest of
		// its slot as zeros.
		byte[] bResult = new byte[bXOffset.Length + bYOffset.Length + bXGain.Length + bYGain.Length + bRotation.Length + 256 + 256 + 256 + 256 + 256 + 256];

		int iIndex = 0;
		Array.Copy(bXOffset,0,bResult,iIndex,bXOffset.Length);
		iIndex += bXOffset.Length;

		Array.Copy(bYOffset,0,bResult,iIndex,bYOffset.Length);
		iIndex += bYOffset.Length;

		Array.Copy(bXGain,0,bResult,iIndex,bXGain.Length);
		iIndex += bXGain.Length;

		Array.Copy(bYGain,0,bResult,iIndex,bYGain.Length);
		iIndex += bYGain.Length;

		Array.Copy(bRotation,0,bResult,iIndex,bRotation.Length);
		iIndex += bRotation.Length;

		Array.Copy(m_byteUserVar1,0,bResult,iIndex,m_byteUserVar1.Length);
		// Steps a whole slot rather than the copied length, so UserVar2 starts 256 bytes after the
		// start of UserVar1.
		iIndex += 256;

		Array.Copy(m_byteUserVar2,0,bResult,iIndex,m_byteUserVar2.Length);
		iIndex += 256;

		Array.Copy(m_byteUserVar3,0,bResult,iIndex,m_byteUserVar3.Length);
		iIndex += 256;

		Array.Copy(m_byteUserVar4,0,bResult,iIndex,m_byteUserVar4.Length);
		iIndex += 256;

		Array.Copy(m_byteUserVar5,0,bResult,iIndex,m_byteUserVar5.Length);
		iIndex += 256;

		Array.Copy(m_byteUserVar6,0,bResult,iIndex,m_byteUserVar6.Length);
		iIndex += 256;

		return(bResult);
	}

	public virtual void ToXML(XmlTextWriter poWrite,uint puiTabIndent) {
		string strTabs = XmlHelper.Indent(puiTabIndent);

		// Every element is preceded by a line break and the outer indent plus one tab. The break
		// after UserVar6 drops back to the outer indent for the closing tag.
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("XOff",XOffset.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("YOff",YOffset.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		// ZOff is written from ZOffset, which has no place in the byte layout used by the
		// constructor and ToBytes.
		poWrite.WriteElementString("ZOff",ZOffset.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		// Floats are written with the invariant culture, so the decimal separator is always '.'.
		poWrite.WriteElementString("XGain",XGain.ToString(CultureInfo.InvariantCulture));
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("YGain",YGain.ToString(CultureInfo.InvariantCulture));
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("Rotation",Rotation.ToString(CultureInfo.InvariantCulture));
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("UserVar1",UserVar1.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("UserVar2",UserVar2.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("UserVar3",UserVar3.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("UserVar4",UserVar4.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("UserVar5",UserVar5.ToString());
		poWrite.WriteWhitespace("\r\n" + strTabs + "\t");
		poWrite.WriteElementString("UserVar6",UserVar6.ToString());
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
		// The header carries the inherited Type and Version properties, the same values the string
		// forms pass to XmlHelper through this object.
		XmlHelper.ToXMLHeader(poWrite,Type,Version);
	}

#endregion
}
}
