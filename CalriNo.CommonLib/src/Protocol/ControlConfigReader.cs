#region Variable Descriptions
// Public
// bool		m_bMotfCapable		:: True if the control card is MO-TF capable.
// float	m_fMotfCalGain		:: Calibration Gain for the built-in encoder.
// float	m_fMotfEncoderCal	:: Calibration Scale Factor for the built-in encoder.
// int		m_iCardType			:: Type of nScan controller card being used.  (16 bit platform, 20 bit platform etc.)
// ushort	m_usInterlockConfig	:: Defines how interlocks are configured.
// int		m_iJumpPeriodOffset	:: Additional time that control spends after the shortest laser jump, similar to (DSP_TIMING_COMPENSATE) in legacy scanners.
// int		m_iMarkPeriodOffset	:: Additional time that control spends after the shortest laser mark, similar to (DSP_TIMING_COMPENSATE) in legacy scanners.
// uint		m_uiServoConfig		:: Determines the auto-scale and unification settings.
// short	m_sMotfDirection	:: Rotation that standardizes the onboard encoder's motion with the direction needed in the nScanCore architecture.
// string	m_strDefaultFileName :: Name of the file containing the Controller Configuration table
// string	m_strType			:: Name of the Controller Configuration table
// string	m_strVersion		:: Version of the Controller Configuration table
// uint		m_uiAxisDACRange	:: Determines the range of outputs on the X and Y axis.  +/-5V or +/-10V
// uint		m_uiPipelineDelay	:: Time difference between when the servo command is sent and the analog output.
// ushort	m_usMotfMode		:: Rotation that standardizes the onboard encoder's motion with the direction needed in the nScanCore architecture.

// Internal
// CultureInfo	usCulture			:: The current culture settings in use

// Protected
// byte[]	m_byteCorrFile1		:: Name of the binary correction file 1 currently in use.
// byte[]	m_byteCorrFile2		:: Name of the binary correction file 2 currently in use.
// byte[]	m_byteLaserFile		:: Name of the binary laser file currently in use.
// byte[]	m_byteLensFile		:: Name of the binary lens file currently in use.
// byte[]	m_bytePerformanceFile	:: Name of the control card global configuration file.
// byte[]	m_byteUserFile			:: Name of the binary user file currently in use.

// Private
// static readonly string m_strDisplayName :: The name of the config file which is also it's unique identifier
#endregion
using System;
using System.IO;
using System.Text;
using 	System.Xml;
using System.Globalization;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.Protocol;

namespace CalriNo.CommonLib.Protocol {
/// <summary>
/// Holds the controller configuration read from XML; file names are kept as ASCII byte arrays and
/// exposed as strings through the properties.
/// </summary>
public class ControlConfigReader : BaseConfig, IBaseXmlReader {

#region Variables

	public const uint Opcode = 5;

	private bool m_bMotfCapable;
	protected byte[] m_byteCorrFile1;
	protected byte[] m_byteCorrFile2;
	protected byte[] m_byteLaserFile;
	protected byte[] m_byteLensFile;
	protected byte[] m_bytePerformanceFile;
	protected byte[] m_byteUserFile;
	private float m_fMotfCalGain;
	private float m_fMotfEncoderCal;
	private int m_iCardType;
	private ushort m_usInterlockConfig;
	private int m_iJumpPeriodOffset;
	private int m_iMarkPeriodOffset;
	private uint m_uiServoConfig;
	private short m_sMotfDirection;
	private string m_strDefaultFileName;
	private static readonly string m_strDisplayName;
	private string m_strType;
	private string m_strVersion;
	private uint m_uiAxisDACRange;
	private uint m_uiPipelineDelay;
	private ushort m_usMotfMode;
	private CultureInfo usCulture;

#endregion

#region Constructors

	/// <summary>
	/// Defaults apply to any element missing from the XML, since FromXML only overwrites values it
	/// finds.
	/// </summary>
	public ControlConfigReader() {
		// The en-US culture is built with user overrides off, so a "." decimal separator parses
		// the same on every machine.
		usCulture = new CultureInfo("en-US",false);
		m_strDefaultFileName = "ControlConfig.xml";
		m_strType = "ControlConfigData";
		m_strVersion = "1.0";
		m_iCardType = 8;
		m_byteCorrFile1 = new ASCIIEncoding().GetBytes("LECCorr1");
		m_byteCorrFile2 = new ASCIIEncoding().GetBytes("LECCorr2");
		m_byteLaserFile = new ASCIIEncoding().GetBytes("LECLaser");
		m_byteLensFile = new ASCIIEncoding().GetBytes("LECLens");
		m_byteUserFile = new ASCIIEncoding().GetBytes("LECUser");
		m_bytePerformanceFile = new ASCIIEncoding().GetBytes("LECGLobalConfig");
		m_bMotfCapable = true;
		m_fMotfEncoderCal = 1f;
		m_fMotfCalGain = 1f;
		m_uiAxisDACRange = 1;
	}

	static ControlConfigReader() {
		m_strDisplayName = "Controller Configuration";
	}

#endregion

#region Properties

	public uint AxisDACRange {
		get {
			return(m_uiAxisDACRange);
		}
		set {
			m_uiAxisDACRange = value;
		}
	}

	public int CardType {
		get {
			return(m_iCardType);
		}
	}

	public string CorrFile1 {
		get {
			// Decodes only the first ValueLength bytes of the stored name, so trailing bytes
			// beyond that count are not returned.
			return(Encoding.ASCII.GetString(m_byteCorrFile1,0,m_byteCorrFile1.ValueLength(0,m_byteCorrFile1.Length,Encoding.ASCII)));
		}
		set {
			// Non-ASCII characters in the value are replaced during encoding, so the name read
			// back may differ from the one set.
			m_byteCorrFile1 = new ASCIIEncoding().GetBytes(value);
		}
	}

	public string CorrFile2 {
		get {
			return(Encoding.ASCII.GetString(m_byteCorrFile2,0,m_byteCorrFile2.ValueLength(0,m_byteCorrFile2.Length,Encoding.ASCII)));
		}
		set {
			m_byteCorrFile2 = new ASCIIEncoding().GetBytes(value);
		}
	}

	public override string DefaultFileName {
		get {
			return(m_strDefaultFileName);
		}
	}

	static public string DisplayName {
		get {
			return(m_strDisplayName);
		}
	}

	public ushort InterlockConfig {
		get {
			return(m_usInterlockConfig);
		}
		set {
			m_usInterlockConfig = value;
		}
	}

	public int JumpPeriodOffset {
		get {
			return(m_iJumpPeriodOffset);
		}
		set {
			m_iJumpPeriodOffset = value;
		}
	}

	public string LaserFile {
		get {
			return(Encoding.ASCII.GetString(m_byteLaserFile,0,m_byteLaserFile.ValueLength(0,m_byteLaserFile.Length,Encoding.ASCII)));
		}
		set {
			m_byteLaserFile = new ASCIIEncoding().GetBytes(value);
		}
	}

	public string LensFile {
		get {
			return(Encoding.ASCII.GetString(m_byteLensFile,0,m_byteLensFile.ValueLength(0,m_byteLensFile.Length,Encoding.ASCII)));
		}
		set {
			m_byteLensFile = new ASCIIEncoding().GetBytes(value);
		}
	}

	public int MarkPeriodOffset {
		get {
			return(m_iMarkPeriodOffset);
		}
		set {
			m_iMarkPeriodOffset = value;
		}
	}

	public float MotfCalGain {
		get {
			return(m_fMotfCalGain);
		}
		set {
			m_fMotfCalGain = value;
		}
	}

	public bool MotfCapable {
		get {
			return(m_bMotfCapable);
		}
		set {
			m_bMotfCapable = value;
		}
	}

	public short MotfDirection {
		get {
			return(m_sMotfDirection);
		}
		set {
			m_sMotfDirection = value;
		}
	}

	public float MotfEncoderCal {
		get {
			return(m_fMotfEncoderCal);
		}
		set {
			m_fMotfEncoderCal = value;
		}
	}

	public ushort MotfMode {
		get {
			return(m_usMotfMode);
		}
		set {
			m_usMotfMode = value;
		}
	}

	public string PerformanceFile {
		get {
			return(Encoding.ASCII.GetString(m_bytePerformanceFile,0,m_bytePerformanceFile.ValueLength(0,m_bytePerformanceFile.Length,Encoding.ASCII)));
		}
		set {
			m_bytePerformanceFile = new ASCIIEncoding().GetBytes(value);
		}
	}
	public uint PipelineDelay {
		get {
			return(m_uiPipelineDelay);
		}
		set {
			m_uiPipelineDelay = value;
		}
	}

	public uint ServoConfig {
		get {
			return(m_uiServoConfig);
		}
		set {
			m_uiServoConfig = value;
		}
	}

	public override string Type {
		get {
			return(m_strType);
		}
	}

	public string UserFile {
		get {
			return(Encoding.ASCII.GetString(m_byteUserFile,0,m_byteUserFile.ValueLength(0,m_byteUserFile.Length,Encoding.ASCII)));
		}
		set {
			m_byteUserFile = new ASCIIEncoding().GetBytes(value);
		}
	}

	public override string Version {
		get {
			return(m_strVersion);
		}
	}

#endregion

#region Methods, Public

	/// <summary>
	/// Closes the XmlTextReader after parsing, which also closes the StreamReader passed in.
	/// </summary>
	public virtual void FromXML(StreamReader poData) {
		XmlTextReader xml = new XmlTextReader(poData);

		FromXML(xml);

		xml.Close();
	}

	public virtual void FromXML(string pstrData) {
		StringReader strRdr = new StringReader(pstrData);
		XmlTextReader xml = new XmlTextReader(strRdr);

		FromXML(xml);

		xml.Close();
		strRdr.Close();
	}

	/// <summary>
	/// Scans forward from the current node to the end of the document, setting each property whose
	/// element it recognizes; unknown elements are skipped.
	/// </summary>
	public void FromXML(XmlTextReader pxmlRead) {
		string strVal;
		while ( true ) {
			if ( pxmlRead.NodeType == XmlNodeType.Element ) {
				switch ( pxmlRead.Name ) {
					// The type attribute must match Type exactly, otherwise a FormatException
					// stops the parse; a Data element with no type attribute gives a null here and
					// throws on CompareTo.
					case "Data":
						strVal = pxmlRead.GetAttribute("type");
						if ( strVal.CompareTo(Type) != 0 ) {
							throw new FormatException("Parsing " + strVal + " when expecting " + Type);
						}
						pxmlRead.Read();
						break;

					case "CorrFile1":
						// Steps onto the element's content; an empty element leaves the reader on
						// a non-text node, and the property keeps its previous value.
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						CorrFile1 = pxmlRead.Value;
						break;

					case "CorrFile2":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						CorrFile2 = pxmlRead.Value;
						break;

					case "LaserFile":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						LaserFile = pxmlRead.Value;
						break;

					case "LensFile":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						LensFile = pxmlRead.Value;
						break;

					case "UserFile":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						UserFile = pxmlRead.Value;
						break;

					case "PerformanceFile":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						PerformanceFile = pxmlRead.Value;
						break;

					case "MotfCapable":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						MotfCapable = Convert.ToBoolean(pxmlRead.Value);
						break;

					case "MotfEncoderCal":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						// Parsed with the en-US culture, so "1.5" reads as one and a half whatever
						// the machine's locale.
						MotfEncoderCal = Convert.ToSingle(Convert.ToDouble(pxmlRead.Value,usCulture));
						break;

					case "MotfCalGain":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						// Like MotfEncoderCal, parsed with the en-US culture whatever the locale.
						MotfCalGain = Convert.ToSingle(Convert.ToDouble(pxmlRead.Value,usCulture));
						break;

					case "MotfMode":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						MotfMode = Convert.ToUInt16(pxmlRead.Value);
						break;

					case "MotfDirection":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						MotfDirection = Convert.ToInt16(pxmlRead.Value);
						break;

					case "AxisDACRange":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						AxisDACRange = Convert.ToUInt32(pxmlRead.Value);
						break;

					case "JumpPeriodOffset":
						pxmlRead.Read();
						if (pxmlRead.NodeType != XmlNodeType.Text ){
							break;
						}
						JumpPeriodOffset = Convert.ToInt32(pxmlRead.Value);
						break;

					case "MarkPeriodOffset":
						pxmlRead.Read();
						if (pxmlRead.NodeType != XmlNodeType.Text ){
							break;
						}
						MarkPeriodOffset = Convert.ToInt32(pxmlRead.Value);
						break;

					case "ServoConfig":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						// The text is hexadecimal without a prefix check by Convert; "1F" gives
						// 31.
						ServoConfig = Convert.ToUInt32(pxmlRead.Value,16);
					break;

					// The element is named IntlockConfig in the XML, not InterlockConfig.
					case "IntlockConfig":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						// Also read as hexadecimal, and must fit in 16 bits or Convert throws an
						// OverflowException.
						InterlockConfig = Convert.ToUInt16(pxmlRead.Value,16);
						break;

					case "LaserPipelineDelay":
						pxmlRead.Read();
						if ( pxmlRead.NodeType != XmlNodeType.Text ) {
							break;
						}
						PipelineDelay = Convert.ToUInt32(pxmlRead.Value);
						break;

					default:
						pxmlRead.Read();
						break;
				}
				// Each case has already advanced the reader, so the loop re-checks the new node
				// without reading again; reading here would skip an element that directly follows.
				continue;
			}

			// Read returns false at end of input, which is the only normal exit from the loop.
			if ( ! pxmlRead.Read() ) {
				break;
			}
		}
	}

#endregion
}
}
