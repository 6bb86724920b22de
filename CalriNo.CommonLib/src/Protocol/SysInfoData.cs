using System;
using System.Net;
using System.Xml;
using CalriNo.CommonLib.Extension;
using System.Text;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	///     Concrete implementation of SysInfoReader that supports serialization/deserialization of managed data.
	/// </summary>
	public class SysInfoData : SysInfoReader, IBaseXmlWriter, IByteData
	{
		/// <summary>
		///     Constructor that requires no parameters.
		/// </summary>
		public SysInfoData()
		{}

		/// <summary>
		///     Constructor that requires that the server name is specified.
		/// </summary>
		/// <param name="pstrServerName"></param>
		public SysInfoData(string pstrServerName)
		{
			m_strServerName = pstrServerName;
		}

		/// <summary>
		///     Create a SysInfoData object from a sequence of bytes.
		/// </summary>
		/// <param name="pbPacketStream"></param>
		public SysInfoData(byte[] pbPacketStream)
		{
			// The cursor only moves past the 20-byte version field when that field carries the
			// stream-version marker; otherwise the serial number is read from offset zero.
			int		iIndex = 0;
			int		iStreamVersion = 0;
			int		iSize;

			iSize					= pbPacketStream.ValueLength(iIndex, 20, Encoding.ASCII);
			m_byteStreamVersion		= new byte[iSize];
			Array.Copy(pbPacketStream, iIndex, m_byteStreamVersion, 0, iSize);
			string	strVersion = StreamVersion.TrimEnd((char)0);
			// A stream without the marker is treated as version 0, which omits both the object
			// extension version and the free USB storage fields.
			if (strVersion.IndexOf("StreamVersion0x03d") > -1)   //Check for StreamVersion indication
			{
				// Takes everything after the first '=' as the version number; int.Parse throws if
				// that text is not a plain integer.
				iStreamVersion = int.Parse(strVersion.Substring(strVersion.IndexOf('=') + 1, (strVersion.Length - (strVersion.IndexOf('=') + 1))));
				iIndex		  += 20;
			}

			// Fixed-width text fields are copied only up to the length ValueLength reports, but
			// the cursor always advances by the full field width so later offsets stay fixed.
			iSize						= pbPacketStream.ValueLength(iIndex, 16, Encoding.ASCII);
			m_byteManufactureSerialNumber = new byte[iSize];
			Array.Copy(pbPacketStream, iIndex, m_byteManufactureSerialNumber, 0, iSize);
			iIndex						+= 16;

			m_bytePlatformVersion		= new byte[12];
			Array.Copy(pbPacketStream, iIndex, m_bytePlatformVersion, 0, 12);
			iIndex						+= 12;

			m_byteApplicationVersion	= new byte[12];
			Array.Copy(pbPacketStream, iIndex, m_byteApplicationVersion, 0, 12);
			iIndex						+= 12;

			// The object extension version is present only from stream version 2 on; older streams
			// leave the field unset.
			if (iStreamVersion > 1)
			{
				m_byteObjectExtensionVersion	= new byte[12];
				Array.Copy(pbPacketStream, iIndex, m_byteObjectExtensionVersion, 0, 12);
				iIndex							+= 12;
			}

			m_byteFPGAFirmwareVersion	= new byte[8];
			Array.Copy(pbPacketStream, iIndex, m_byteFPGAFirmwareVersion, 0, 8);
			iIndex						+= 8;

			// Integer fields are read in the machine's byte order and reinterpreted as unsigned,
			// so a raw value above int.MaxValue keeps its bit pattern.
			StateCode					= (uint)System.BitConverter.ToInt32(pbPacketStream, iIndex);
			iIndex						+= 4;

			LastError					= (uint)System.BitConverter.ToInt32(pbPacketStream, iIndex);
			iIndex						+= 4;

			FreeTempStorage				= (uint)System.BitConverter.ToInt32(pbPacketStream, iIndex);
			iIndex						+= 4;

			iSize						= pbPacketStream.ValueLength(iIndex, 64);
			m_bytePermStoragePath		= new byte[iSize];
			Array.Copy(pbPacketStream, iIndex, m_bytePermStoragePath, 0, iSize);
			iIndex						+= 64;

			FreePermStorage				= (uint)System.BitConverter.ToInt32(pbPacketStream, iIndex);
			iIndex						+= 4;

			// Free USB storage is present from stream version 1 on.
			if (iStreamVersion > 0)
			{
				FreeUSBStorage				= (uint)System.BitConverter.ToInt32(pbPacketStream, iIndex);
				iIndex						+= 4;
			}

			iSize						= pbPacketStream.ValueLength(iIndex, 17, Encoding.ASCII);
			m_byteMACAddress			= new byte[iSize];
			Array.Copy(pbPacketStream, iIndex, m_byteMACAddress, 0, iSize);
			iIndex						+= 17;

			// Each address is four raw bytes formatted as dotted decimal, e.g. bytes 255,255,255,0
			// give 255.255.255.0.
			string	strIP = string.Format("{0}.{1}.{2}.{3}", Convert.ToInt32(pbPacketStream[iIndex]), Convert.ToInt32(pbPacketStream[iIndex+1]), Convert.ToInt32(pbPacketStream[iIndex+2]), Convert.ToInt32(pbPacketStream[iIndex+3]));
			NetMask						= IPAddress.Parse(strIP);
			// The cursor advances by BaseConfig.iIPLength, not by the four bytes read, so the wire
			// layout depends on that constant.
			iIndex						+= BaseConfig.iIPLength;

			NetAssignType				= (uint)System.BitConverter.ToInt32(pbPacketStream, iIndex);
			iIndex						+= 4;

			strIP						= string.Format("{0}.{1}.{2}.{3}", Convert.ToInt32(pbPacketStream[iIndex]), Convert.ToInt32(pbPacketStream[iIndex+1]), Convert.ToInt32(pbPacketStream[iIndex+2]), Convert.ToInt32(pbPacketStream[iIndex+3]));
			Address						= IPAddress.Parse(strIP);
			iIndex						+= BaseConfig.iIPLength;

			strIP						= string.Format("{0}.{1}.{2}.{3}", Convert.ToInt32(pbPacketStream[iIndex]), Convert.ToInt32(pbPacketStream[iIndex+1]), Convert.ToInt32(pbPacketStream[iIndex+2]), Convert.ToInt32(pbPacketStream[iIndex+3]));
			ConnectedAddress			= IPAddress.Parse(strIP);
			iIndex						+= BaseConfig.iIPLength;

			iSize						= pbPacketStream.ValueLength(iIndex, 80);
			m_byteFriendlyName			= new byte[iSize];
			Array.Copy(pbPacketStream, iIndex, m_byteFriendlyName, 0, iSize);
			iIndex						+= 80;

			iSize						= pbPacketStream.ValueLength(iIndex, 80);
			m_byteConnectedJobName		= new byte[iSize];
			Array.Copy(pbPacketStream, iIndex, m_byteConnectedJobName, 0, iSize);
			iIndex						+= 80;

			// The port occupies eight bytes on the wire; only the low 32 bits are kept after the
			// cast.
			TCPPortNumber				= (uint)System.BitConverter.ToUInt64(pbPacketStream, iIndex);
			iIndex						+= 8;

			m_byteMarkHeadSerialNumber	= new byte[16];
			Array.Copy(pbPacketStream, iIndex, m_byteMarkHeadSerialNumber, 0, 16);
			iIndex						+= 16;


			//data is read in, so we can fulfill this now.
			if(NodeMACAddress.Length > 0)
			{
				m_strServerName = FriendlyName + " (" + NodeMACAddress + ")";
				this.macAddress = this.NodeMACAddress;
			}
			else
			{
				m_strServerName = FriendlyName;
				this.macAddress = "";
			}
		}

		/// <summary>
		///     Convert the class to a sequence of bytes.
		/// </summary>
		/// <returns>Sequence of bytes that match this class</returns>
		public virtual byte[] ToBytes()
		{
			byte[]	byteStateCode;
			byte[]	byteLastError;
			byte[]	byteFreeTemp;
			byte[]	byteFreePerm;
			byte[]	byteFreeUSB;
			byte[]	byteNetMask;
			byte[]	byteNetType;
			byte[]	byteIP;
			byte[]	byteConIP;
			byte[]	portNum;
			int		iIndex = 0;

			byteStateCode		= BitConverter.GetBytes(StateCode);
			byteLastError		= BitConverter.GetBytes(LastError);
			byteFreeTemp		= BitConverter.GetBytes(FreeTempStorage);
			byteFreePerm		= BitConverter.GetBytes(FreePermStorage);
			// GetBytes on a uint yields four bytes, so these fields are written at four bytes
			// each.
			byteFreeUSB			= BitConverter.GetBytes(FreeUSBStorage);
 
			// Zero-filled defaults are used when an address is null, so a missing address is
			// written as all zeros.
			byteNetMask			= new byte[BaseConfig.iIPLength];
			byteNetType			= BitConverter.GetBytes(NetAssignType);
			
			byteIP				= new byte[BaseConfig.iIPLength];
			byteConIP			= new byte[BaseConfig.iIPLength];
			// GetBytes on TCPPortNumber's type decides the port width here, while the parser
			// always consumes eight bytes for it.
			portNum				= BitConverter.GetBytes(TCPPortNumber);

			if(NetMask != null)
				byteNetMask		= NetMask.GetAddressBytes();
			if(Address != null)
				byteIP			= Address.GetAddressBytes();
			if(ConnectedAddress != null)
				byteConIP		= ConnectedAddress.GetAddressBytes();

			// The 80 reserved up front covers stream version, serial number, platform,
			// application, object extension and FPGA versions: 20+16+12+12+12+8.
			byte[]	byte_info = new byte[80 + 	//StreamVersion
										byteStateCode.Length +
										byteLastError.Length +
										byteFreeTemp.Length +
										64 +			//PermStoragePath
										byteFreePerm.Length +
										byteFreeUSB.Length +
										17 +	//MACAddress
										byteNetMask.Length +
										(byteNetMask.Length < BaseConfig.iIPLength ? (BaseConfig.iIPLength-byteNetMask.Length):0) + 
										byteNetType.Length +
										byteIP.Length +
										(byteIP.Length < BaseConfig.iIPLength ? (BaseConfig.iIPLength - byteIP.Length):0) +
										byteConIP.Length +
										(byteConIP.Length < BaseConfig.iIPLength ? (BaseConfig.iIPLength-byteConIP.Length):0) +
										80 +	//FriendlyName
										80 +	//ConnectedJobName
										portNum.Length +
										16	//MarkHeadSerialNumber
										];

			// Each field is copied at its actual length and the cursor then jumps by the fixed
			// width, leaving unused bytes as zero.
			Array.Copy(m_byteStreamVersion, 0, byte_info, iIndex, m_byteStreamVersion.Length);
			iIndex += 20;

			Array.Copy(m_byteManufactureSerialNumber, 0, byte_info, iIndex, m_byteManufactureSerialNumber.Length);
			iIndex += 16;

			Array.Copy(m_bytePlatformVersion, 0, byte_info, iIndex, m_bytePlatformVersion.Length);
			iIndex += 12;

			Array.Copy(m_byteApplicationVersion, 0, byte_info, iIndex, m_byteApplicationVersion.Length);
			iIndex += 12;

			// Throws if m_byteObjectExtensionVersion is null, which is the case after parsing a
			// stream older than version 2.
			Array.Copy(m_byteObjectExtensionVersion, 0, byte_info, iIndex, m_byteObjectExtensionVersion.Length);
			iIndex += 12;

			Array.Copy(m_byteFPGAFirmwareVersion, 0, byte_info, iIndex, m_byteFPGAFirmwareVersion.Length);
			iIndex += 8;

			Array.Copy(byteStateCode, 0, byte_info, iIndex, byteStateCode.Length);
			iIndex += byteStateCode.Length;
			Array.Copy(byteLastError, 0, byte_info, iIndex, byteLastError.Length);
			iIndex += byteLastError.Length;
			Array.Copy(byteFreeTemp, 0, byte_info, iIndex, byteFreeTemp.Length);
			iIndex += byteFreeTemp.Length;
			Array.Copy(m_bytePermStoragePath, 0, byte_info, iIndex, m_bytePermStoragePath.Length);
			iIndex += 64;
			Array.Copy(byteFreePerm, 0, byte_info, iIndex, byteFreePerm.Length);
			iIndex += byteFreePerm.Length;
			Array.Copy(byteFreeUSB, 0, byte_info, iIndex, byteFreeUSB.Length);
			iIndex += byteFreeUSB.Length;
			Array.Copy(m_byteMACAddress, 0, byte_info, iIndex, m_byteMACAddress.Length);
			iIndex += 17;

			Array.Copy(byteNetMask, 0, byte_info, iIndex, byteNetMask.Length);
			iIndex += byteNetMask.Length;
			// Skipping the padding keeps the following fields at the same offsets the parser
			// expects.
			if(byteNetMask.Length < BaseConfig.iIPLength)
				iIndex += (BaseConfig.iIPLength-byteNetMask.Length);
			Array.Copy(byteNetType, 0, byte_info, iIndex, byteNetType.Length);
			iIndex += byteNetType.Length;

			Array.Copy(byteIP, 0, byte_info, iIndex, byteIP.Length);
			iIndex += byteIP.Length;
			if(byteIP.Length < BaseConfig.iIPLength)
				iIndex += (BaseConfig.iIPLength-byteIP.Length);
			Array.Copy(byteConIP, 0, byte_info, iIndex, byteConIP.Length);
			iIndex += byteConIP.Length;
			if(byteConIP.Length < BaseConfig.iIPLength)
				iIndex += (BaseConfig.iIPLength-byteConIP.Length);
			Array.Copy(m_byteFriendlyName, 0, byte_info, iIndex, m_byteFriendlyName.Length);
			iIndex += 80;
			Array.Copy(m_byteConnectedJobName, 0, byte_info, iIndex, m_byteConnectedJobName.Length);
			iIndex += 80;
			Array.Copy(portNum, 0, byte_info, iIndex, portNum.Length);
			iIndex += portNum.Length;
			Array.Copy(m_byteMarkHeadSerialNumber, 0, byte_info, iIndex, m_byteMarkHeadSerialNumber.Length);
			iIndex += 16;

			return byte_info;
		}

		/// <summary>
		///     Convert the class data to an XML representation.
		/// </summary>
		/// <param name="poWrite">XMLTextWriter that represents the XML outputs</param>
		/// <param name="puiTabIndent">Number of tabs to indent</param>
		public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
		{
			string	strIndent = XmlHelper.Indent(puiTabIndent);
			uint	i;

			#region Store the required data fields

			//--------------------------------
			// Manufacture Serial Number
			//--------------------------------
			poWrite.WriteElementString("MSN", ManufactureSerialNumber);

			//--------------------------------
			// Platform Version
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("PVer", PlatformVersion);

			//--------------------------------
			// Application Version
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("AVer", ApplicationVersion);

			//--------------------------------
			// Object Extension Version
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("ObjExtVer", ObjectExtensionVersion);

			//--------------------------------
			// FPGA Firmware Version
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("FPGAFirmVer", FPGAFirmwareVersion);
			#endregion

			//--------------------------------
			// Read the current state of the device
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			i = StateCode;
			poWrite.WriteElementString("StateCode", i.ToString());

			//--------------------------------
			// Read the last error on the device
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			i = LastError;
			poWrite.WriteElementString("LastError", i.ToString());

			//--------------------------------
			// Read amount of free space available on the device
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			i = FreeTempStorage;
			poWrite.WriteElementString("FreeTempStorage", i.ToString());

			//--------------------------------
			// Read the permanent storage path string
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("PermStoragePath", PermStoragePath);

			//--------------------------------
			// Read amount of free space available on the device
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			i = FreePermStorage;
			poWrite.WriteElementString("FreePermStorage", i.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			i = FreeUSBStorage;
			poWrite.WriteElementString("FreeUSBStorage", i.ToString());
			//--------------------------------
			// Read the node MAC Address
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("MAC", NodeMACAddress);

			//--------------------------------
			// Read the outgoing network netmask
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			// NetMask, Address and ConnectedAddress are dereferenced directly here, unlike ToBytes
			// which tolerates null.
			poWrite.WriteElementString("NetMask", NetMask.ToString());

			//--------------------------------
			// Read the outgoing network assign type
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			i = NetAssignType;
			poWrite.WriteElementString("NetAssign", i.ToString());

			//--------------------------------
			// Read the outgoing network address
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("IP", Address.ToString());

			//--------------------------------
			// Read the IP address of the current Host (or the outbound adapter)
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("ConnectIP", ConnectedAddress.ToString());

			//--------------------------------
			// Read the nGoLaser Friendly Name
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("FriendlyName", FriendlyName);

			//--------------------------------
			// Read the currently connected job name
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("ConnectJob", ConnectedJobName);

			//--------------------------------
			// Read the port number the current connection will use
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			ulong	l = TCPPortNumber;
			poWrite.WriteElementString("Port", l.ToString());

			//--------------------------------
			// Read Mark Head serial number
			//--------------------------------
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
			poWrite.WriteElementString("HSN", MarkHeadSerialNumber);

			// Closes the body with a newline at the parent indent so the footer's end tag lines
			// up.
			poWrite.WriteWhitespace("\r\n" + strIndent);
		}

		/// <summary>
		///     Convert the class data to an XML representation.
		/// </summary>
		/// <param name="puiTabIndent">Number of tabs to indent</param>
		/// <returns>string that represents the XML outputs</returns>
		public virtual string ToXML(uint puiTabIndent)
		{
			return XmlHelper.ToXML(this, puiTabIndent, false);
		}

		/// <summary>
		///     Convert the class data to an XML representation.
		/// </summary>
		/// <returns>string that represents the XML outputs</returns>
		public virtual string ToXML()
		{
			return XmlHelper.ToXML(this, 0, false);
		}

		/// <summary>
		///     Convert the class footer data to an XML representation.
		/// </summary>
		/// <returns>string that represents the XML output footer</returns>
		public virtual string ToXMLFooter()
		{
			return XmlHelper.ToXMLFooter(this);
		}

		
		/// <summary>
		///     Convert the class footer data to an XML representation.
		/// </summary>
		/// <param name="poWrite">XMLTextWrite that represents the XML outputs</param>
		public virtual void ToXMLFooter(XmlTextWriter poWrite)
		{
			XmlHelper.ToXMLFooter(poWrite);
		}

		/// <summary>
		///     Convert the class header data to an XML representation.
		/// </summary>
		/// <returns>string that represents the XML output headers</returns>
		public virtual string ToXMLHeader()
		{
			return XmlHelper.ToXMLHeader(this);
		}

		
		/// <summary>
		///     Convert the class header data to an XML representation.
		/// </summary>
		/// <param name="poWrite">XMLTextWrite that represents the XML outputs</param>
		public virtual void ToXMLHeader(XmlTextWriter poWrite)
		{
			XmlHelper.ToXMLHeader(poWrite, Type, Version);
		}
	}
}
