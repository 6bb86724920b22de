/*
 * Holds a device's system information, such as network settings, storage figures, a state word and
 * text fields like versions and serial numbers, with every text field kept as a byte array. The
 * constructor fills most fields with defaults, and the property setters replace them one at a
 * time. Text getters decode only up to the first zero byte that ArrayEx.ValueLength finds. The
 * StreamReader and string FromXML overloads wrap their input in an XmlTextReader and hand it to
 * the XmlTextReader overload, which walks the nodes and throws FormatException when a Data
 * element's type attribute differs from Type.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// State_ values are distinct bits; only State_Available is zero, so it means no bit is set.
	/// </summary>
	public class SysInfoReader : BaseConfig, IBaseXmlReader
	{
		/// <summary>
		/// Identifies this data in the protocol's opcode numbering; CorrTableReader uses 0x0d for
		/// its table.
		/// </summary>
		public const uint Opcode = 0x01;
		public const uint State_Available = 0x00000000;
		public const uint State_ClientLocal = 0x00000004;
		public const uint State_ClientSerial = 0x00000002;
		/// <summary>
		/// The three client bits are 1, 2 and 4, so a StateCode of 0x5 means State_ClientTCP and
		/// State_ClientLocal are both set.
		/// </summary>
		public const uint State_ClientTCP = 0x00000001;
		/// <summary>
		/// The error bits 0x100, 0x200 and 0x400 can be set alongside client or wait bits, so test
		/// them with a bitwise AND rather than equality.
		/// </summary>
		public const uint State_Error = 0x00000100;
		public const uint State_FPGAFirmwareError = 0x00000400;
		public const uint State_NotAvailable = 0x00000080;
		public const uint State_NotFound = 0x00000200;
		public const uint State_Pausing = 0x00000020;
		public const uint State_Restarting = 0x00000008;
		public const uint State_Waiting = 0x00000010;
		public const uint State_WaitingTCP = 0x00000040;
		#region Members
		
		/// <summary>
		/// These raw buffers are protected, so derived types can fill them directly; the string
		/// properties decode them again on every read.
		/// </summary>
		protected byte[]	m_byteApplicationVersion;
		protected byte[]	m_byteConnectedJobName;
		protected byte[]	m_byteFPGAFirmwareVersion;
		protected byte[]	m_byteFriendlyName;
		protected byte[]	m_byteMACAddress;
		protected byte[]	m_byteManufactureSerialNumber;
		protected byte[]	m_byteMarkHeadSerialNumber;
		protected byte[]	m_byteObjectExtensionVersion;
		protected byte[]	m_bytePermStoragePath;
		protected byte[]	m_bytePlatformVersion;
		protected byte[]	m_byteStreamVersion;
		protected byte[]	m_byteUSBStoragePath;
		private string		m_strDefaultFileName;
		/// <summary>
		/// These fields hold IPAddress objects, so Address, ConnectedAddress and NetMask return and
		/// store references and never a parsed or copied value.
		/// </summary>
		private System.Net.IPAddress		m_ipAddress;
		private System.Net.IPAddress		m_ipConnectedAddress;
		private System.Net.IPAddress		m_ipNetMask;
		private static readonly string		m_strDisplayName;
		private string		m_strType;
		private string		m_strVersion;
		private uint		m_uiFreePermStorage;
		private uint		m_uiFreeTempStorage;
		private uint		m_uiFreeUSBStorage;
		private uint		m_uiLastError;
		private uint		m_uiNetAssignType;
		/// <summary>
		/// The constructor does not set this field, so it starts at 0, which equals
		/// State_Available; FreeUSBStorage and LastError also start at 0.
		/// </summary>
		private uint		m_uiStateCode;
		/// <summary>
		/// Held as a ulong although TCP ports fit in 16 bits; the constructor sets it to 8631.
		/// </summary>
		private ulong		m_ulTCPPortNumber;
		#endregion

		#region Construction

		/// <summary>
		/// The defaults stand until FromXML or the property setters replace them.
		/// </summary>
		public SysInfoReader() 
		{
			// An empty DefaultFileName, unlike CorrTableReader's "CorrectionTable.xml", gives
			// callers no file name to load from.
			m_strDefaultFileName = "";
			m_strType = "SysInfoData";
			m_strVersion = "1.0";

			// Byte-backed text fields are stored as ASCII, except the friendly name and job name,
			// which use UTF-16.
			m_byteStreamVersion = new ASCIIEncoding().GetBytes("StreamVersion0x03d2");
			m_byteManufactureSerialNumber = new ASCIIEncoding().GetBytes("0000000000000000");

			m_bytePlatformVersion = new ASCIIEncoding().GetBytes("4.2.0");
			m_byteApplicationVersion = new ASCIIEncoding().GetBytes("1.0.0");
			m_byteObjectExtensionVersion = new ASCIIEncoding().GetBytes("1.0.0");

			m_byteFPGAFirmwareVersion = new ASCIIEncoding().GetBytes("20060101");

			// Empty arrays make PermStoragePath and USBStoragePath read back as empty strings
			// until a setter runs.
			m_bytePermStoragePath = new ASCIIEncoding().GetBytes(""); 
			m_byteUSBStoragePath = new ASCIIEncoding().GetBytes(""); 

			m_uiFreeTempStorage = 24000; 
			m_uiFreePermStorage = 32000;  
			

			// The MAC address is kept as its ASCII text, so this default is 17 bytes, not six raw
			// address bytes.
			m_byteMACAddress = new ASCIIEncoding().GetBytes("00:00:00:00:00:00");

			m_ipNetMask = IPAddress.Parse("255.255.255.255");
			m_uiNetAssignType = 1; 
			
			m_ipAddress = IPAddress.Parse("127.0.0.1");

			m_ipConnectedAddress = IPAddress.Parse("0.0.0.0");

			// In UTF-16 each character takes two bytes, so "LECDevice" is stored as 18 bytes.
			m_byteFriendlyName = new UnicodeEncoding().GetBytes("LECDevice");
	
			// An empty UTF-16 array converts to an empty ASCII array, so ConnectedJobName reads
			// back as an empty string.
			m_byteConnectedJobName = new UnicodeEncoding().GetBytes(""); 

			m_ulTCPPortNumber = 8631;
			m_byteMarkHeadSerialNumber = new ASCIIEncoding().GetBytes("0000000000000000");
		}

        static SysInfoReader()
		{
			// The static constructor runs once per type, before DisplayName is first read.
			m_strDisplayName = "System Information";
		}

		#endregion

		#region Properties

		public System.Net.IPAddress Address
		{
			get
			{
				return m_ipAddress;
			}
			set
			{
				m_ipAddress = value;
			}
		}


		public string ApplicationVersion
		{
			get
			{
				// Text stops at the first zero byte, so a fixed-size field padded with zeros reads
				// back without the padding.
				return new ASCIIEncoding().GetString(
					m_byteApplicationVersion, 
					0, 
					ArrayEx.ValueLength(m_byteApplicationVersion, 0, m_byteApplicationVersion.Length, Encoding.ASCII)
				);
			}
			set
			{
				// The setter stores exactly the ASCII bytes of value with no zero padding;
				// characters outside ASCII become '?', and a null value makes GetBytes throw
				// ArgumentNullException.
				m_byteApplicationVersion = new ASCIIEncoding().GetBytes(value);
			}
		}


		public System.Net.IPAddress ConnectedAddress
		{
			get
			{
				return m_ipConnectedAddress;
			}
			set
			{
				m_ipConnectedAddress = value;
			}
		}

		public string ConnectedJobName
		{
			get
			{
				// The job name is stored as UTF-16 and narrowed to ASCII before the
				// zero-terminated length is taken; non-ASCII characters turn into '?'.
				Byte[] b = UnicodeEncoding.Convert( Encoding.Unicode, Encoding.ASCII, m_byteConnectedJobName);
				return new ASCIIEncoding().GetString(
					b, 
					0, 
					ArrayEx.ValueLength(b, 0, b.Length, Encoding.ASCII)
				);
			}
			set
			{
				// The setter stores UTF-16 bytes, which the getter narrows to ASCII again, so a
				// name set with non-ASCII characters does not read back unchanged.
				m_byteConnectedJobName = new UnicodeEncoding().GetBytes(value);
			}
		}


		public override string DefaultFileName
		{
			get
			{
				return m_strDefaultFileName; 
			}
		}

		public static string DisplayName
		{
			get
			{
				return m_strDisplayName; 
			}
		}
		
		public string FPGAFirmwareVersion
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_byteFPGAFirmwareVersion, 
					0, 
					ArrayEx.ValueLength(m_byteFPGAFirmwareVersion, 0, m_byteFPGAFirmwareVersion.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_byteFPGAFirmwareVersion = new ASCIIEncoding().GetBytes(value);
			}
		}

		public uint FreePermStorage
		{
			get
			{
				return m_uiFreePermStorage; 
			}
			set
			{
				m_uiFreePermStorage = value; 
			}
		}

		public uint FreeTempStorage
		{
			get
			{
				return m_uiFreeTempStorage; 
			}
			set
			{
				m_uiFreeTempStorage = value; 
			}
		}

		public uint FreeUSBStorage
		{
			get
			{
				return m_uiFreeUSBStorage; 
			}
			set
			{
				m_uiFreeUSBStorage = value; 
			}
		}

		public string FriendlyName
		{
			get
			{
				// This takes the same UTF-16 to ASCII path as ConnectedJobName, then trims any
				// trailing NUL characters that are left.
				Byte[] b = UnicodeEncoding.Convert( Encoding.Unicode, Encoding.ASCII, m_byteFriendlyName);
				string strTemp = new ASCIIEncoding().GetString(
					b, 
					0, 
					ArrayEx.ValueLength(b, 0, b.Length, Encoding.ASCII)
				); 
				return strTemp.TrimEnd('\x0');
			}
			set
			{
				// The setter stores UTF-16, while most other text fields store ASCII, so this
				// buffer is twice the length of the name in characters.
				m_byteFriendlyName = new UnicodeEncoding().GetBytes(value);
			}
		}

		public uint LastError
		{
			get
			{
				return m_uiLastError;
			}
			set
			{
				m_uiLastError = value;
			}
		}

		public string ManufactureSerialNumber
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_byteManufactureSerialNumber, 
					0, 
					ArrayEx.ValueLength(m_byteManufactureSerialNumber, 0, m_byteManufactureSerialNumber.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_byteManufactureSerialNumber = new ASCIIEncoding().GetBytes(value);
			}
		}

		public string MarkHeadSerialNumber
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_byteMarkHeadSerialNumber, 
					0, 
					ArrayEx.ValueLength(m_byteMarkHeadSerialNumber, 0, m_byteMarkHeadSerialNumber.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_byteMarkHeadSerialNumber = new ASCIIEncoding().GetBytes(value);
			}
		}

		public uint NetAssignType
		{
			get
			{
				return m_uiNetAssignType;
			}
			set
			{
				m_uiNetAssignType = value;
			}
		}


		public System.Net.IPAddress NetMask
		{
			get
			{
				return m_ipNetMask;
			}
			set
			{
				m_ipNetMask = value;
			}
		}

		public string NodeMACAddress
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_byteMACAddress, 
					0, 
					ArrayEx.ValueLength(m_byteMACAddress, 0, m_byteMACAddress.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_byteMACAddress = new ASCIIEncoding().GetBytes(value);
			}
		}

		public string ObjectExtensionVersion
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_byteObjectExtensionVersion, 
					0, 
					ArrayEx.ValueLength(m_byteObjectExtensionVersion, 0, m_byteObjectExtensionVersion.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_byteObjectExtensionVersion = new ASCIIEncoding().GetBytes(value);
			}
		}

		public string PermStoragePath
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_bytePermStoragePath, 
					0, 
					ArrayEx.ValueLength(m_bytePermStoragePath, 0, m_bytePermStoragePath.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_bytePermStoragePath = new ASCIIEncoding().GetBytes(value);
			}
		}

		public string PlatformVersion
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_bytePlatformVersion, 
					0, 
					ArrayEx.ValueLength(m_bytePlatformVersion, 0, m_bytePlatformVersion.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_bytePlatformVersion = new ASCIIEncoding().GetBytes(value);
			}
		}

		/// <summary>
		/// The value combines the State_ bits; for example State_ClientTCP | State_Pausing gives
		/// 0x21.
		/// </summary>
		public uint StateCode
		{
			get
			{
				return m_uiStateCode;
			}
			set
			{
				m_uiStateCode = value;
			}
		}

		public string StreamVersion
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_byteStreamVersion, 
					0, 
					ArrayEx.ValueLength(m_byteStreamVersion, 0, m_byteStreamVersion.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_byteStreamVersion = new ASCIIEncoding().GetBytes(value);
			}
		}

		public ulong TCPPortNumber
		{
			get
			{
				return m_ulTCPPortNumber;
			}
			set
			{
				m_ulTCPPortNumber = value;
			}
		}

		public override string Type
		{
			get
			{
				return m_strType;
			}
		}
		
		public string USBStoragePath
		{
			get
			{
				return new ASCIIEncoding().GetString(
					m_byteUSBStoragePath, 
					0, 
					ArrayEx.ValueLength(m_byteUSBStoragePath, 0, m_byteUSBStoragePath.Length, Encoding.ASCII)
				);
			}
			set
			{
				m_byteUSBStoragePath = new ASCIIEncoding().GetBytes(value);
			}
		}
		
		public override string Version
		{
			get
			{
				return m_strVersion;
			}
		}

		#endregion

		#region IBaseXmlReader Members

		/// <summary>
		/// Reads the sys info data from a StreamReader
		/// </summary>
		public virtual void FromXML(
			System.IO.StreamReader poData
		)
		{
			XmlTextReader pxmlRead = new XmlTextReader( poData);
			this.FromXML( pxmlRead);
			pxmlRead.Close();
		}

		public virtual void FromXML(
			string pstrData
		)
		{
			// Unlike CorrTableReader's string overload, this one has no early return for an empty
			// string, so empty input still goes to the XmlTextReader.
			StringReader prdrData = new StringReader( pstrData);
			XmlTextReader pxmlRead = new XmlTextReader( prdrData);
			this.FromXML( pxmlRead);
			pxmlRead.Close();
			prdrData.Close();
		}

		/// <summary>
		/// Parses the XML stream until no further data exists.
		/// </summary>
		public void FromXML( XmlTextReader pxmlRead)
		{
			// External entities and DTDs are never fetched while parsing.
			pxmlRead.XmlResolver = null;

			// Each pass skips forward to the next element, checks it if it is Data, then reads one
			// node past it; the method returns only when Read reports the end of input or a type
			// check throws.
			while( true)
			{
				// Look for the first element or return.
				while( pxmlRead.NodeType != XmlNodeType.Element)
				{
					if( !pxmlRead.Read())
						return;
				}

				// Only a Data element's type attribute is checked; every other element is stepped
				// over by the Read below.
				if( pxmlRead.Name == "Data")
				{
					// Check for correct TYPE attribute.  If invalid, we
					// throw a FormatException.
					if( String.Compare( pxmlRead.GetAttribute("type"), Type) != 0)
						throw new FormatException( 
							"Parsing " + pxmlRead.GetAttribute("type") + 
							" when expecting " + Type );
				}
				
				// Move to the next node on the stream.
				pxmlRead.Read();
			}
		}


		#endregion

	}
}
