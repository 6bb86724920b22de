using System;
using System.IO;
using System.Xml;
using CalriNo.CommonLib.Extension;
using System.Globalization;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Encapsulate the control board data for serialization.
	/// </summary>
	public class ControlConfigData : ControlConfigReader, IBaseXmlWriter, IByteData
	{

		#region Data

		/// <summary>
		/// US culture to use to translate values to/from XML.
		/// </summary>
		private CultureInfo		usCulture;

		#endregion Data

		#region Properties

		#endregion Properties

		#region Construction

		/// <summary>
		/// Construct a ControlConfigData object.
		/// </summary>
		public ControlConfigData()
		{
			// A fixed en-US culture keeps the decimal separator stable in the XML whatever the
			// machine locale. Only MotfEncoderCal uses it when formatting.
			usCulture = new CultureInfo("en-US", false);
		}

		/// <summary>
		/// Construct a ControlConfigData object that represents the raw data.
		/// </summary>
		public ControlConfigData(byte[] pbPacketStream) : this()
		{
			//Obtain lengths.  Each file name element is 256 bytes in length.
			int	iIdx = 0;
			// The packet starts with five fixed 256-byte file-name slots. ValueLength gives the
			// used part of each slot, but the index always advances by the full 256 bytes.
			int	iLength = ArrayEx.ValueLength(pbPacketStream, iIdx, 256);

			//Obtain correction file 1.
			this.m_byteCorrFile1 = new byte[iLength];
			Array.Copy(pbPacketStream, iIdx, this.m_byteCorrFile1, 0, iLength);
			iIdx += 256;

			//Obtain correction file 2.
			iLength = ArrayEx.ValueLength(pbPacketStream, iIdx, 256);
			this.m_byteCorrFile2 = new byte[iLength];
			Array.Copy(pbPacketStream, iIdx, this.m_byteCorrFile2, 0, iLength);
			iIdx += 256;

			//Obtain laser file.
			iLength = ArrayEx.ValueLength(pbPacketStream, iIdx, 256);
			this.m_byteLaserFile = new byte[iLength];
			Array.Copy(pbPacketStream, iIdx, this.m_byteLaserFile, 0, iLength);
			iIdx += 256;

			//Obtain lens file.
			iLength = ArrayEx.ValueLength(pbPacketStream, iIdx, 256);
			this.m_byteLensFile = new byte[iLength];
			Array.Copy(pbPacketStream, iIdx, this.m_byteLensFile, 0, iLength);
			iIdx += 256;

			//Obtain user file.
			iLength = ArrayEx.ValueLength(pbPacketStream, iIdx, 256);
			this.m_byteUserFile = new byte[iLength];
			Array.Copy(pbPacketStream, iIdx, this.m_byteUserFile, 0, iLength);
			iIdx += 256;

			//Get MOTF capable
			this.MotfCapable = BitConverter.ToBoolean(pbPacketStream, iIdx);
			iIdx += sizeof(bool);

			//Get MOTF encoder calibration.
			this.MotfEncoderCal = BitConverter.ToSingle(pbPacketStream, iIdx);
			iIdx += sizeof(float);

			//Get MOTF encoder gain.
			this.MotfCalGain = BitConverter.ToSingle(pbPacketStream, iIdx);
			iIdx += sizeof(float);

			//Get MOTF mode.
			this.MotfMode = BitConverter.ToUInt16(pbPacketStream, iIdx);
			iIdx += sizeof(ushort);

			//Get MOTF direction.
			this.MotfDirection = BitConverter.ToInt16(pbPacketStream, iIdx);
			iIdx += sizeof(short);

			//Get the axis DAC range.
			this.AxisDACRange = BitConverter.ToUInt32(pbPacketStream, iIdx);
			iIdx += sizeof(uint);

			//Get the jump/mark period offsets.
			this.JumpPeriodOffset = BitConverter.ToInt32(pbPacketStream, iIdx);
			iIdx += sizeof(int);
			this.MarkPeriodOffset = BitConverter.ToInt32(pbPacketStream, iIdx);
			iIdx += sizeof(int);

			//Get the servo config value.
			this.ServoConfig = BitConverter.ToUInt32(pbPacketStream, iIdx);
			iIdx += sizeof(uint);

			//Get the interlock config value.
			this.InterlockConfig = BitConverter.ToUInt16(pbPacketStream, iIdx);
			iIdx += sizeof(ushort);

			//Get the pipeline delay value.
			this.PipelineDelay = BitConverter.ToUInt32(pbPacketStream, iIdx);
			iIdx += sizeof(uint);
		}

		#endregion Construction

		#region Operators

		//Type unsafe.
		public override bool Equals(object obj)
		{
			//Not valid.
			if (obj == null)
				return false;

			//Check type.
			if (this.GetType() != obj.GetType())
				return false;

			//Get instance.
			ControlConfigData	oData = (ControlConfigData) obj;

			//Same type.
			if (this.CardType != oData.CardType) return false;
			// CardType and ServerName are compared but never serialised, so two objects that are
			// equal after a byte round trip still depend on how those two are set.
			if (this.MotfCapable != oData.MotfCapable) return false;
			if (this.MotfEncoderCal != oData.MotfEncoderCal) return false;
			if (this.MotfCalGain != oData.MotfCalGain) return false;
			if (this.MotfMode != oData.MotfMode) return false;
			if (this.MotfDirection != oData.MotfDirection) return false;
			if (this.AxisDACRange != oData.AxisDACRange) return false;
			if (this.JumpPeriodOffset != oData.JumpPeriodOffset) return false;
			if (this.MarkPeriodOffset != oData.MarkPeriodOffset) return false;
			if (this.ServoConfig != oData.ServoConfig) return false;
			if (this.InterlockConfig != oData.InterlockConfig) return false;
			if (this.PipelineDelay != oData.PipelineDelay) return false;
			// A null ServerName on this object throws here.
			if (this.ServerName.CompareTo(oData.ServerName) != 0) return false;

			//All the same.
			return true;
		}

		/// <summary>
		/// This uses the same fields as Equals so that equal objects hash equally. Overflow wraps
		/// silently under the default unchecked arithmetic.
		/// </summary>
		public override int GetHashCode()
		{
		   int hash = 17;
			hash = 37* hash + this.CardType.GetHashCode();
			hash = 37* hash + (int) this.MotfCapable.GetHashCode();
			hash = 37* hash + (int) this.MotfEncoderCal.GetHashCode();
			hash = 37* hash + (int) this.MotfCalGain.GetHashCode();
			hash = 37* hash + (int) this.MotfMode;
			hash = 37* hash + this.MotfDirection.GetHashCode();
			hash = 37* hash + (int) this.AxisDACRange;
			hash = 37* hash + (int) this.JumpPeriodOffset;
			hash = 37* hash + (int) this.MarkPeriodOffset;
			hash = 37* hash + (int) this.ServoConfig;
			hash = 37* hash + (int) this.InterlockConfig;
			hash = 37* hash + (int) this.PipelineDelay;
			hash = 37* hash + (int) this.ServerName.GetHashCode();
			return hash;
		}
		
		#endregion Operators

		#region XML Creation Methods
		/// <summary>
		/// Returns a byte stream that represents this object. Object size is determined
		/// by the size of this object itself.
		/// </summary>
		public virtual byte[] ToBytes()
		{
			//Obtain MOTF vectors.
			byte[]	pbMotfCapable = BitConverter.GetBytes(this.MotfCapable);
			byte[]	pbMotfEncoderCal = BitConverter.GetBytes(this.MotfEncoderCal);
			byte[]	pbMotfCalGain = BitConverter.GetBytes(this.MotfCalGain);
			byte[]	pbMotfMode = BitConverter.GetBytes(this.MotfMode);
			byte[]	pbMotfDirection = BitConverter.GetBytes(this.MotfDirection);
			byte[]	pbAxisDACRange = BitConverter.GetBytes(this.AxisDACRange);
			byte[]	pbJumpPeriodOffset = BitConverter.GetBytes(this.JumpPeriodOffset);
			byte[]	pbMarkPeriodOffset = BitConverter.GetBytes(this.MarkPeriodOffset);
			byte[]	pbServoConfig = BitConverter.GetBytes(this.ServoConfig);
			byte[]	pbInterlockConfig = BitConverter.GetBytes(this.InterlockConfig);
			byte[]	pbPipelineDelay = BitConverter.GetBytes(this.PipelineDelay);

			int iLength = 0;
			// There are five 256-byte slots for the file names. Shorter names leave zero padding,
			// and a name longer than 256 bytes would make Array.Copy overrun into the next slot or
			// throw.
			iLength += 256;
			iLength += 256;
			iLength += 256;
			iLength += 256;
			iLength += 256;
			iLength += pbMotfCapable.Length;
			iLength += pbMotfEncoderCal.Length;
			iLength += pbMotfCalGain.Length;
			iLength += pbMotfMode.Length;
			iLength += pbMotfDirection.Length;
			iLength += pbAxisDACRange.Length;
			iLength += pbJumpPeriodOffset.Length;
			iLength += pbMarkPeriodOffset.Length;
			iLength += pbServoConfig.Length;
			iLength += pbInterlockConfig.Length;
			iLength += pbPipelineDelay.Length;
			byte[] pbPacket = new byte[iLength];

			int iIndex = 0;

			// Each slot advances by 256 no matter how long the name is, so the offsets match the
			// parsing constructor.
			Array.Copy(m_byteCorrFile1, 0, pbPacket, iIndex, m_byteCorrFile1.Length);
			iIndex += 256;

			Array.Copy(m_byteCorrFile2, 0, pbPacket, iIndex, m_byteCorrFile2.Length);
			iIndex += 256;

			Array.Copy(m_byteLaserFile, 0, pbPacket, iIndex, m_byteLaserFile.Length);
			iIndex += 256;

			Array.Copy(m_byteLensFile, 0, pbPacket, iIndex, m_byteLensFile.Length);
			iIndex += 256;

			Array.Copy(m_byteUserFile, 0, pbPacket, iIndex, m_byteUserFile.Length);
			iIndex += 256;

			Array.Copy(pbMotfCapable, 0, pbPacket, iIndex, pbMotfCapable.Length);
			iIndex += pbMotfCapable.Length;

			Array.Copy(pbMotfEncoderCal, 0, pbPacket, iIndex, pbMotfEncoderCal.Length);
			iIndex += pbMotfEncoderCal.Length;

			Array.Copy(pbMotfCalGain, 0, pbPacket, iIndex, pbMotfCalGain.Length);
			iIndex += pbMotfCalGain.Length;

			Array.Copy(pbMotfMode, 0, pbPacket, iIndex, pbMotfMode.Length);
			iIndex += pbMotfMode.Length;

			Array.Copy(pbMotfDirection, 0, pbPacket, iIndex, pbMotfDirection.Length);
			iIndex += pbMotfDirection.Length;

			Array.Copy(pbAxisDACRange, 0, pbPacket, iIndex, pbAxisDACRange.Length);
			iIndex += pbAxisDACRange.Length;

			Array.Copy(pbJumpPeriodOffset, 0, pbPacket, iIndex, pbJumpPeriodOffset.Length);
			iIndex += pbJumpPeriodOffset.Length;

			Array.Copy(pbMarkPeriodOffset, 0, pbPacket, iIndex, pbMarkPeriodOffset.Length);
			iIndex += pbMarkPeriodOffset.Length;

			Array.Copy(pbServoConfig, 0, pbPacket, iIndex, pbServoConfig.Length);
			iIndex += pbServoConfig.Length;

			Array.Copy(pbInterlockConfig, 0, pbPacket, iIndex, pbInterlockConfig.Length);
			iIndex += pbInterlockConfig.Length;

			Array.Copy(pbPipelineDelay, 0, pbPacket, iIndex, pbPipelineDelay.Length);
			iIndex += pbPipelineDelay.Length;

			return pbPacket;
		}

		/// <summary>
		/// This function returns an xml string of the data contained in this object.
		/// </summary>
		public virtual string ToXML()
		{
			return XmlHelper.ToXML(this, 0, false);
		}

		/// <summary>
		/// These function builds an xml string representing the data in this object.
		/// </summary>
		public virtual string ToXML(uint puiIndent)
		{
			return XmlHelper.ToXML(this, puiIndent, false);
		}

		/// <summary>
		/// These function builds an xml string representing the data in this object.
		/// </summary>
		public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
		{
			string	strIndent = XmlHelper.Indent(puiTabIndent);

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			// Only the file name without its directory and extension is written, so full paths do
			// not survive in the XML.
			poWrite.WriteElementString("CorrFile1", Path.GetFileNameWithoutExtension(this.CorrFile1));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("CorrFile2", Path.GetFileNameWithoutExtension(this.CorrFile2));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("LaserFile", Path.GetFileNameWithoutExtension(this.LaserFile));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("LensFile", Path.GetFileNameWithoutExtension(this.LensFile));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("UserFile", Path.GetFileNameWithoutExtension(this.UserFile));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("PerformanceFile", Path.GetFileNameWithoutExtension(this.PerformanceFile));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("MotfCapable", this.MotfCapable.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("MotfEncoderCal", this.MotfEncoderCal.ToString(this.usCulture));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("MotfCalGain", this.MotfCalGain.ToString(this.usCulture));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("MotfMode", this.MotfMode.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("MotfDirection", this.MotfDirection.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("AxisDACRange", this.AxisDACRange.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("JumpPeriodOffset", this.JumpPeriodOffset.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("MarkPeriodOffset", this.MarkPeriodOffset.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			// ServoConfig and InterlockConfig are written as hex with no prefix, so a reader must
			// parse them as hex.
			poWrite.WriteElementString("ServoConfig", this.ServoConfig.ToString("X"));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			// The element name is IntlockConfig, not InterlockConfig, and readers must use this
			// spelling.
			poWrite.WriteElementString("IntlockConfig", this.InterlockConfig.ToString("X"));

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			// PipelineDelay appears in the XML as LaserPipelineDelay.
			poWrite.WriteElementString("LaserPipelineDelay", this.PipelineDelay.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent);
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
		/// This function returns an XML string that represents the footer
		/// of this tool object.
		/// </summary>
		public virtual string ToXMLFooter()
		{
			return XmlHelper.ToXMLFooter(this);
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
			XmlHelper.ToXMLHeader(poWrite, this.Type, this.Version);
		}
		#endregion XML Creation Methods
	}
}
