/*
 * Holds a laser configuration as typed fields and fills them from XML given as a stream, a string
 * or an already-open XmlTextReader. The constructor sets defaults, then Initialize seeds the
 * correction table and the init and deinit string lists. The stream and string overloads of
 * FromXML wrap their input in an XmlTextReader and pass it to the reader-based overload. That
 * overload clears the three lists, walks the document forward node by node, turns each element
 * name into a case number through a table it builds on first use, and stores the parsed value
 * through the matching property. Nesting is not tracked, so a known element name is acted on
 * wherever it appears, and a later element for the same field overwrites an earlier one.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using CalriNo.CommonLib.Extension;


namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Class for reading Laser Configuration xml files.
	/// </summary>
	public class LaserConfigReader:BaseConfig, IBaseXmlReader
	{

		#region LaserRead
		/// <summary>
		/// Wraps LaserConfigData datagram.
		/// </summary>
		public const uint Opcode=6;
		
		#region Local Variables
		/// <summary>
		/// Returned by Type and compared against the type attribute of the Data element during
		/// parsing; it is set once in the constructor and parsing never changes it.
		/// </summary>
		private string m_strType;
		private string m_strVersion;
		private bool m_bFixedFreq;
		private bool m_bFixedPW;
		private bool m_bFixedWatts;
		private bool m_bWattsFlag;
        private bool m_bExtPwrCtrl;
        private bool m_bUseExtPwrCtrl;
        private bool m_bVisiblePointer;
		private bool m_bLaserEnableHigh;
		private bool m_bLaserOnHigh;
        private bool m_bLaserOn2High;
        /// <summary>
        /// An integer, not a flag like its neighbours: it is parsed from LON2Cfg with
        /// Convert.ToInt32 and starts at 2.
        /// </summary>
        private int m_iLaserOn2Cfg;
        /// <summary>
        /// True only when the LsrPwrMode text equals "7bit" ignoring case; any other text stores
        /// false.
        /// </summary>
        private bool m_bLaserPowerMode;
        private bool m_bLaserMOD1High;
        private bool m_bLaserMOD2High;
        private bool m_bLaserFPKHigh;
        private bool m_bInitLaser;
        private int m_iMinPulseWidth;
        private int m_iMaxPulseWidth;
        private int m_iMinBits;
        private int m_iMaxBits;
        private int m_iInitBits;
        private int m_iFpsPosition;
        private int m_iFpsWidth;
        private int m_iLaserPowerDelay;
        private int m_iTickleWidth;
        /// <summary>
        /// Float fields like this one are parsed with usCulture, so the decimal separator in the
        /// XML is always '.'.
        /// </summary>
        private float m_fTickleFrequency;
        private int m_iTickleWidth2;
        private float m_fTickleFrequency2;
        private int m_iMinDutyCycle;
        private int m_iMaxDutyCycle;
        private int m_iLaserType;
        private int m_iLaserPowerMap;
        private int m_iInitType;
        /// <summary>
        /// Unsigned, so a negative BaudRate text makes Convert.ToUInt32 throw OverflowException;
        /// the constructor leaves it at 0.
        /// </summary>
        private uint m_uiBaudRate;
        private float m_fMinFrequency;
        private float m_fMaxFrequency;
        private float m_fMinWatts;
        private float m_fMaxWatts;
        private float m_fMinVolts;
        private float m_fMaxVolts;
        private uint m_uiEnableDelay;
        private uint m_uiEnableTimeout;
        /// <summary>
        /// Holds boxed int values. Initialize seeds it with 0, 1, 2 and so on, and each FromXML run
        /// replaces that content with the values of the Entry elements.
        /// </summary>
        private ArrayList m_lstCorrTable;
        /// <summary>
        /// Holds UTF-16 bytes, unlike the three ASCII fields below. A subclass writing raw bytes
        /// here must keep that encoding, because the LaserName getter converts from Unicode to
        /// ASCII.
        /// </summary>
        protected byte[] m_byteLaserName;
        /// <summary>
        /// Holds ASCII bytes, written by the LineEnd setter and read back by its getter.
        /// </summary>
        protected byte[] m_byteLineEnd;
        protected byte[] m_byteDelimiter;
        protected byte[] m_byteInterlockTxtFile;
        /// <summary>
        /// Each item is a byte[]; FromXML appends one per InitString element, in document order.
        /// </summary>
        private ArrayList m_lstInitStrings;
        private ArrayList m_lstDeinitStrings;
        private uint m_uiLaserTiming;
        private uint m_uiLaserModDelay;
        /// <summary>
        /// Built with useUserOverride false, so regional settings changed by the user cannot alter
        /// the number format used to parse the float fields.
        /// </summary>
        private System.Globalization.CultureInfo usCulture;

		/// <summary>
		/// Returned by DefaultFileName; nothing in this class changes it.
		/// </summary>
		private string m_strDefaultFileName="LaserConfig.xml";
		#endregion Local Variables
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public LaserConfigReader()
		{
			 usCulture = new System.Globalization.CultureInfo("en-US", false);
			m_strType="LaserConfigData";
			m_strVersion="1.0";
			// Fields not assigned here keep their CLR defaults. WattsFlag, ExtPwrCtrl,
			// UseExtPwrCtrl, VisiblePointer, LaserPowerMode and InitLaser start false. FpsWidth,
			// MinDutyCycle, LaserPowerMap, InitType, BaudRate, MinWatts, MinVolts, EnableDelay,
			// EnableTimeout and LaserModDelay start at zero.
			m_bFixedFreq=true;
			m_bFixedPW=true;
			m_bFixedWatts=true;
			m_bLaserEnableHigh=true;
			m_bLaserOnHigh=true;
            m_bLaserOn2High = true;
            m_iLaserOn2Cfg = 2;
            m_bLaserMOD1High = true;
            m_bLaserMOD2High = true;
            m_bLaserFPKHigh = true;
            // The default pulse range is 2 to 65535. A Pulse element replaces both ends, while
            // MinPulse or MaxPulse replaces one end.
            m_iMinPulseWidth = 2;
            m_iMaxPulseWidth = 65535;
            m_iMinBits = 1;
            m_iMaxBits = 100;
            m_iInitBits = 1;
            m_iFpsPosition = 30;
            m_iLaserPowerDelay = 500;
            m_iTickleWidth = 1;
            m_fTickleFrequency = 5;
            m_iTickleWidth2 = 1;
            m_fTickleFrequency2 = 5;
            m_iMaxDutyCycle = 100;
            m_iLaserType = 1;
            m_lstCorrTable = new ArrayList();
            // 0.020f is 0.02, so the default frequency range is 0.02 to 250. A Freq element
            // replaces both ends, and a missing min or max attribute there becomes 0.
            m_fMinFrequency = 0.020f;
            m_fMaxFrequency = 250;
            m_fMaxWatts = 70;
            m_fMaxVolts = 10;
            ASCIIEncoding aEncode = new ASCIIEncoding();
            UnicodeEncoding uEncode = new UnicodeEncoding();
            // UnicodeEncoding.GetBytes writes no byte-order mark, so the 13 characters of "Default
            // Laser" become 26 bytes, two per character.
            m_byteLaserName = uEncode.GetBytes("Default Laser");
            // These three start as zero-length ASCII arrays until a setter or FromXML replaces
            // them.
            m_byteLineEnd = aEncode.GetBytes("");
            m_byteDelimiter = aEncode.GetBytes("");
            m_byteInterlockTxtFile = aEncode.GetBytes("");
            // The lists must exist before Initialize runs, because it reads their Count.
            m_lstInitStrings = new ArrayList();
            m_lstDeinitStrings = new ArrayList();
            m_uiLaserTiming = 49;

            // Must stay after the three ArrayList assignments above; called earlier, Initialize
            // would dereference null lists and throw NullReferenceException.
            Initialize();
		}

		#endregion Constructors
		#region Access Methods
		/// <summary>
		/// Type of configuration datagram.
		/// </summary>
		public override string Type
		{
			// FromXML compares this value with the type attribute of the Data element and rejects
			// the document when they differ.
			get {return m_strType;}
		}
		/// <summary>
		/// Version of configuration datagram.
		/// </summary>
		public override string Version
		{
			// Fixed at "1.0" by the constructor; FromXML does not read or check any version from
			// the document.
			get {return m_strVersion;}
		}
		/// <summary>
		/// Default file name.
		/// </summary>
		public override string DefaultFileName
		{
			get {return m_strDefaultFileName;}
		}

		/// <summary>
		/// Get/Set the FixedFreq property.<br/>
		/// </summary>
		public bool FixedFreq
		{ 
			get {return m_bFixedFreq;}
			set {m_bFixedFreq=value;}
		}
		/// <summary>
		/// Get/Set the FixedPW property.<br/>
		/// </summary>
		public bool FixedPW
		{ 
			get {return m_bFixedPW;}
			set {m_bFixedPW=value;}
		}
		/// <summary>
		/// Get/Set the FixedWatts property.<br/>
		/// </summary>
		public bool FixedWatts
		{ 
			get {return m_bFixedWatts;}
			set {m_bFixedWatts=value;}
		}
		/// <summary>
		/// Get/Set the WattsFlag property.<br/>
		/// </summary>
		public bool WattsFlag
		{ 
			get {return m_bWattsFlag;}
			set {m_bWattsFlag=value;}
		}
        /// <summary>
        /// Get/Set the ExtPwrCtrl property.<br />
        /// </summary>
        public bool ExtPwrCtrl
        {
            get { return m_bExtPwrCtrl; }
            set { m_bExtPwrCtrl = value; }
        }

        /// <summary>
        /// Get/Set the UseExtPwrCtrl property.<br />
        /// </summary>
        public bool UseExtPwrCtrl
        {
            get { return m_bUseExtPwrCtrl; }
            set { m_bUseExtPwrCtrl = value; }
        }
        /// <summary>
        /// Get/Set the VisiblePointer property.<br />
        /// </summary>
        public bool VisiblePointer
        {
            get { return m_bVisiblePointer; }
            set { m_bVisiblePointer = value; }
        }
		/// <summary>
		/// Get/Set the LaserEnableHigh property.<br/>
		/// </summary>
		public bool LaserEnableHigh
		{ 
			get {return m_bLaserEnableHigh;}
			set {m_bLaserEnableHigh=value;}
		}
		/// <summary>
		/// Get/Set the LaserOnHigh property.<br/>
		/// </summary>
		public bool LaserOnHigh
		{ 
			get {return m_bLaserOnHigh;}
			set {m_bLaserOnHigh=value;}
		}
        /// <summary>
        /// Get/Set the LaserOn2High property.<br />
        /// </summary>
        public bool LaserOn2High
        {
            get { return m_bLaserOn2High; }
            set { m_bLaserOn2High = value; }
        }

        /// <summary>
        /// Get/Set the LaserOn2Cfg property.<br />
        /// </summary>
        public int LaserOn2Cfg
        {
            // The setter takes any int; no range is enforced here or in FromXML.
            get { return m_iLaserOn2Cfg; }
            set { m_iLaserOn2Cfg = value; }
        }

        /// <summary>
        /// Get/Set the LaserPowerMode property.<br />
        /// </summary>
        public bool LaserPowerMode
        {
            // The XML gives this as text and FromXML maps it to a bool; the property itself stores
            // only the bool.
            get { return m_bLaserPowerMode; }
            set { m_bLaserPowerMode = value; }
        }

        /// <summary>
        /// Get/Set the LaserMOD1High property.<br />
        /// </summary>
        public bool LaserMOD1High
        {
            get { return m_bLaserMOD1High; }
            set { m_bLaserMOD1High = value; }
        }

        /// <summary>
        /// Get/Set the LaserMOD2High property.<br />
        /// </summary>
        public bool LaserMOD2High
        {
            get { return m_bLaserMOD2High; }
            set { m_bLaserMOD2High = value; }
        }

        /// <summary>
        /// Get/Set the LaserFPKHigh property.<br />
        /// </summary>
        public bool LaserFPKHigh
        {
            get { return m_bLaserFPKHigh; }
            set { m_bLaserFPKHigh = value; }
        }

        /// <summary>
        /// Get/Set the InitLaser property.<br />
        /// </summary>
        public bool InitLaser
        {
            get { return m_bInitLaser; }
            set { m_bInitLaser = value; }
        }

        /// <summary>
        /// Get/Set the MinPulseWidth property.<br />
        /// </summary>
        public int MinPulseWidth
        {
            get { return m_iMinPulseWidth; }
            set { m_iMinPulseWidth = value; }
        }

        /// <summary>
        /// Get/Set the MaxPulseWidth property.<br />
        /// </summary>
        public int MaxPulseWidth
        {
            get { return m_iMaxPulseWidth; }
            set { m_iMaxPulseWidth = value; }
        }

        /// <summary>
        /// Get/Set the MinBits property.<br />
        /// </summary>
        public int MinBits
        {
            get { return m_iMinBits; }
            set { m_iMinBits = value; }
        }

        /// <summary>
        /// Get/Set the MaxBits property.<br />
        /// </summary>
        public int MaxBits
        {
            get { return m_iMaxBits; }
            set { m_iMaxBits = value; }
        }

        /// <summary>
        /// Get/Set the InitBits property.<br />
        /// </summary>
        public int InitBits
        {
            get { return m_iInitBits; }
            set { m_iInitBits = value; }
        }

        /// <summary>
        /// Get/Set the FpsPosition property.<br />
        /// </summary>
        public int FpsPosition
        {
            get { return m_iFpsPosition; }
            set { m_iFpsPosition = value; }
        }

        /// <summary>
        /// Get/Set the FpsWidth property.<br />
        /// </summary>
        public int FpsWidth
        {
            get { return m_iFpsWidth; }
            set { m_iFpsWidth = value; }
        }

        /// <summary>
        /// Get/Set the LaserPowerDelay property.<br />
        /// </summary>
        public int LaserPowerDelay
        {
            get { return m_iLaserPowerDelay; }
            set { m_iLaserPowerDelay = value; }
        }
        /// <summary>
        /// Get/Set the TickleWidth property.<br />
        /// </summary>
        public int TickleWidth
        {
            get { return m_iTickleWidth; }
            set { m_iTickleWidth = value; }
        }

        /// <summary>
        /// Get/Set the TickleFrequency property.<br />
        /// </summary>
        public float TickleFrequency
        {
            get { return m_fTickleFrequency; }
            set { m_fTickleFrequency = value; }
        }

        /// <summary>
        /// Get/Set the TickleWidth2 property.<br />
        /// </summary>
        public int TickleWidth2
        {
            get { return m_iTickleWidth2; }
            set { m_iTickleWidth2 = value; }
        }

        /// <summary>
        /// Get/Set the TickleFrequency2 property.<br />
        /// </summary>
        public float TickleFrequency2
        {
            get { return m_fTickleFrequency2; }
            set { m_fTickleFrequency2 = value; }
        }

        /// <summary>
        /// Get/Set the MinDutyCycle property.<br />
        /// </summary>
        public int MinDutyCycle
        {
            get { return m_iMinDutyCycle; }
            set { m_iMinDutyCycle = value; }
        }
        /// <summary>
        /// Get/Set the MaxDutyCycle property.<br />
        /// </summary>
        public int MaxDutyCycle
        {
            get { return m_iMaxDutyCycle; }
            set { m_iMaxDutyCycle = value; }
        }

        /// <summary>
        /// Get/Set the LaserType property.<br />
        /// </summary>
        public int LaserType
        {
            get { return m_iLaserType; }
            set { m_iLaserType = value; }
        }

        /// <summary>
        /// Get/Set the LaserPowerMap property.<br />
        /// </summary>
        public int LaserPowerMap
        {
            get { return m_iLaserPowerMap; }
            set { m_iLaserPowerMap = value; }
        }

        /// <summary>
        /// Get/Set the BaudRate property.<br />
        /// </summary>
        public uint BaudRate
        {
            get { return m_uiBaudRate; }
            set { m_uiBaudRate = value; }
        }

        /// <summary>
        /// Get/Set the MinFrequency property.<br />
        /// </summary>
        public float MinFrequency
        {
            get { return m_fMinFrequency; }
            set { m_fMinFrequency = value; }
        }

        /// <summary>
        /// Get/Set the MaxFrequency property.<br />
        /// </summary>
        public float MaxFrequency
        {
            get { return m_fMaxFrequency; }
            set { m_fMaxFrequency = value; }
        }

        /// <summary>
        /// Get/Set the MinWatts property.<br />
        /// </summary>
        public float MinWatts
        {
            get { return m_fMinWatts; }
            set { m_fMinWatts = value; }
        }

        /// <summary>
        /// Get/Set the MaxWatts property.<br />
        /// </summary>
        public float MaxWatts
        {
            get { return m_fMaxWatts; }
            set { m_fMaxWatts = value; }
        }

        /// <summary>
        /// Get/Set the MinVolts property.<br />
        /// </summary>
        public float MinVolts
        {
            get { return m_fMinVolts; }
            set { m_fMinVolts = value; }
        }

        /// <summary>
        /// Get/Set the MaxVolts property.<br />
        /// </summary>
        public float MaxVolts
        {
            get { return m_fMaxVolts; }
            set { m_fMaxVolts = value; }
        }

        /// <summary>
        /// Get/Set the EnableDelay property.<br />
        /// </summary>
        public uint EnableDelay
        {
            get { return m_uiEnableDelay; }
            set { m_uiEnableDelay = value; }
        }

        /// <summary>
        /// Get/Set the EnableTimeout property.<br />
        /// </summary>
        public uint EnableTimeout
        {
            get { return m_uiEnableTimeout; }
            set { m_uiEnableTimeout = value; }
        }

        /// <summary>
        /// Get/Set the CorrTable property.<br />
        /// </summary>
        public ArrayList CorrTable
        {
            // The getter returns the live list, not a copy, so callers' changes show up here.
            // FromXML clears this same list in place. Setting it to null makes the next FromXML or
            // Initialize call throw when it reads Count.
            get { return m_lstCorrTable; }
            set { m_lstCorrTable = value; }
        }

        /// <summary>
        /// Get/Set the LaserName property.<br />
        /// </summary>
        public String LaserName
        {
            get
            {
                // Converts the stored UTF-16 bytes to ASCII first, which turns characters outside
                // ASCII into '?'. It then decodes only the leading byte count that the ValueLength
                // extension reports. Example: the default name is stored as 26 bytes and converts
                // to 13 ASCII bytes.
                byte[] byteArray = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, m_byteLaserName);
                return (Encoding.ASCII.GetString(byteArray, 0, byteArray.ValueLength(0, byteArray.Length, Encoding.ASCII)));
            }
            // Stores UTF-16 so the getter's Unicode-to-ASCII conversion applies; a null value
            // makes GetBytes throw ArgumentNullException.
            set { m_byteLaserName = new UnicodeEncoding().GetBytes(value); }
        }

        /// <summary>
        /// Get/Set the LineEnd property.<br />
        /// </summary>
        public String LineEnd
        {
            // Decodes only the prefix measured by ValueLength. The setter stores plain ASCII, so
            // characters outside ASCII come back as '?'.
            get { return (Encoding.ASCII.GetString(m_byteLineEnd, 0, m_byteLineEnd.ValueLength(0, m_byteLineEnd.Length, Encoding.ASCII))); }
            set { m_byteLineEnd = new ASCIIEncoding().GetBytes(value); }
        }

        /// <summary>
        /// Get/Set the Delimiter property.<br />
        /// </summary>
        public String Delimiter
        {
            // Same storage rule as LineEnd: ASCII bytes in, a ValueLength-bounded prefix out.
            get { return (Encoding.ASCII.GetString(m_byteDelimiter, 0, m_byteDelimiter.ValueLength(0, m_byteDelimiter.Length, Encoding.ASCII))); }
            set { m_byteDelimiter = new ASCIIEncoding().GetBytes(value); }
        }

        /// <summary>
        /// Get/Set the InterlockTxtFile property.<br />
        /// </summary>
        public String InterlockTxtFile
        {
            // Same storage rule as LineEnd and Delimiter.
            get { return (Encoding.ASCII.GetString(m_byteInterlockTxtFile, 0, m_byteInterlockTxtFile.ValueLength(0, m_byteInterlockTxtFile.Length, Encoding.ASCII))); }
            set { m_byteInterlockTxtFile = new ASCIIEncoding().GetBytes(value); }
        }

        /// <summary>
        /// Get/Set the InitStrings property.<br />
        /// </summary>
        public ArrayList InitStrings
        {
            // Items are raw byte arrays with no terminator added. After construction they are
            // placeholder arrays; after FromXML they are the ASCII bytes of each InitString
            // element.
            get { return m_lstInitStrings; }
            set { m_lstInitStrings = value; }
        }

        /// <summary>
        /// Get/Set the DeinitStrings property.<br />
        /// </summary>
        public ArrayList DeinitStrings
        {
            // Same contents rule as InitStrings, filled from DeinitString elements.
            get { return m_lstDeinitStrings; }
            set { m_lstDeinitStrings = value; }
        }

        /// <summary>
        /// Get/Set the InitType property.<br />
        /// </summary>
        public int InitType
        {
            get { return m_iInitType; }
            set { m_iInitType = value; }
        }

        /// <summary>
        /// Get/Set the LaserTiming property.<br />
        /// </summary>
        public uint LaserTiming
        {
            // Starts at 49 and is replaced by the LsrTiming element.
            get { return m_uiLaserTiming; }
            set { m_uiLaserTiming = value; }
        }

        /// <summary>
        /// Get/Set the LaserModDelay property.<br />
        /// </summary>
        public uint LaserModDelay
        {
            get { return m_uiLaserModDelay; }
            set { m_uiLaserModDelay = value; }
        }

        /// <summary>
        /// Display name of configuration.
        /// </summary>
        static readonly string m_strDisplayName = "Laser Configuration";
        /// <summary>
        /// Static, so it returns the same text for every instance and needs no object.
        /// </summary>
        public static string DisplayName
        { get { return m_strDisplayName; } }

		#endregion Access Methods
		#region FromXML

		/// <summary>
		/// Parse the stream using an XmlTextReader.
		/// </summary>
		/// <param name="poData">Stream to parse.</param>
		public virtual void FromXML(StreamReader poData)
		{
			// Wraps the caller's StreamReader; parsing starts from whatever position that reader
			// is at.
			XmlTextReader xmlRead=new XmlTextReader(poData);

			// All parsing happens in the XmlTextReader overload; this one only supplies the
			// reader.
			FromXML(xmlRead);

			// Reached only when parsing returns normally; an exception from a value conversion or
			// from the type check propagates before this line runs.
			xmlRead.Close();
		}

		/// <summary>
		/// Parse the string using an XmlTextReader.
		/// </summary>
		/// <param name="pstrData">string to parse.</param>
		public virtual void FromXML(string pstrData)
		{
			// An empty string returns before the lists are cleared, so every field and all list
			// contents keep their earlier values.
			if (pstrData.Length==0)
				return;

			StringReader sReader=new StringReader(pstrData);

			// The XmlTextReader reads from the StringReader, so it is closed first and the
			// StringReader after it.
			XmlTextReader xmlRead=new XmlTextReader(sReader);

			FromXML(xmlRead);

			xmlRead.Close();
			sReader.Close();

		}

		/// <summary>
		/// Parse the XML stream using an XmlTextReader.
		/// </summary>
		public void FromXML(XmlTextReader pxmlRead)
		{
			// Each case ends with continue, so these locals are only scratch values within a
			// single pass of the loop.
			string strType;
			bool bRead;
			string strName;
			// Built on the first element and local to this call, so each FromXML call rebuilds it.
			// A document with no elements returns before it is ever built.
			System.Collections.Hashtable htElementMap = null;

			// Clear the list before adding to it
			if (CorrTable.Count != 0)
			{
				CorrTable.Clear();
			}
            if (InitStrings.Count != 0)
            {
                InitStrings.Clear();
            }
            if (DeinitStrings.Count != 0)
            {
                DeinitStrings.Clear();
            }

			// The only normal exit is the return when Read reports end of input; conversion
			// failures and the type check leave through exceptions.
			while(true)
			{
				// Keep reading forward until we hit an element start.
				while(pxmlRead.NodeType != XmlNodeType.Element)
				{
					bRead=pxmlRead.Read();
					if (!bRead)
						return;
				}
				// Name is the qualified name, so an element written with a namespace prefix does
				// not match any key in the map.
				strName = pxmlRead.Name;
				if (strName!=null)
				{
					if (htElementMap==null)
					{
						// The capacity of 58 equals the number of names added below. The numbers
						// are only labels shared with the switch, so a new element needs a new
						// unique number here and a case with the same number. A duplicate name
						// would make Hashtable.Add throw ArgumentException when the first element
						// is read.
						htElementMap=new System.Collections.Hashtable(58);
						htElementMap.Add("Data",3);
						htElementMap.Add("FixedFreq",5);
						htElementMap.Add("FixedPW",6);
						htElementMap.Add("FixedWatts",7);
						htElementMap.Add("WattsUnits",9);
						htElementMap.Add("ExtPwrCtrl",11);
                        htElementMap.Add("UseExtPwrCtrl", 13);
                        htElementMap.Add("VisPtr", 15);
						htElementMap.Add("LENAHigh",17);
                        htElementMap.Add("LONHigh", 19);
						htElementMap.Add("LON2High", 21);
						htElementMap.Add("LON2Cfg", 23);
						htElementMap.Add("LsrPwrMode", 25);
						htElementMap.Add("LMOD1High", 27);
						htElementMap.Add("LMOD2High", 29);
						htElementMap.Add("LFPKHigh", 31);
						htElementMap.Add("InitLaser", 33);
						htElementMap.Add("MinPulse", 35);
						htElementMap.Add("MaxPulse", 37);
						htElementMap.Add("Pulse", 39);
						htElementMap.Add("MinBits", 41);
						htElementMap.Add("MaxBits", 43);
						htElementMap.Add("Bits", 45);
						htElementMap.Add("InitBits", 47);
						htElementMap.Add("FpsPos", 49);
						htElementMap.Add("FpsWidth", 51);
						htElementMap.Add("LsrPwrDly", 53);
						htElementMap.Add("TickleWidth1", 55);
						htElementMap.Add("TickleFreq1", 57);
						htElementMap.Add("TickleWidth2", 59);
						htElementMap.Add("TickleFreq2", 61);
						htElementMap.Add("MinDuty", 63);
						htElementMap.Add("MaxDuty", 65);
						htElementMap.Add("Duty", 67);
						htElementMap.Add("LsrType", 69);
						htElementMap.Add("LsrPowerMap", 71);
						htElementMap.Add("InitType", 73);
						htElementMap.Add("BaudRate", 75);
						htElementMap.Add("MinFreq", 77);
						htElementMap.Add("MaxFreq", 79);
						htElementMap.Add("Freq", 81);
						htElementMap.Add("MinWatts", 83);
						htElementMap.Add("MaxWatts", 85);
						htElementMap.Add("Watts", 87);
						htElementMap.Add("MinVolts", 89);
						htElementMap.Add("MaxVolts", 91);
						htElementMap.Add("Volts", 93);
						htElementMap.Add("LsrEnaDly", 95);
						htElementMap.Add("LsrEnaTmo", 97);
						htElementMap.Add("Entry", 99);
						htElementMap.Add("LsrName", 101);
						htElementMap.Add("InitStrEOL", 103);
						htElementMap.Add("InitStrDelim", 105);
						htElementMap.Add("Interlock", 107);
						htElementMap.Add("InitString", 109);
						htElementMap.Add("DeinitString", 111);
						htElementMap.Add("LsrTiming", 113);
						htElementMap.Add("LsrModDly", 115);
					}
					// Matching is case-sensitive, so an element such as "fixedfreq" is not found,
					// is left unprocessed and is stepped over by the Read at the end of the loop.
					if (htElementMap.ContainsKey(strName))
					{
						// Unboxes the stored int. Every case ends with continue, so none of them
						// reaches the Read at the bottom of the loop.
						switch((int)htElementMap[strName])
						{
							case 3:
							{
								// Read while still positioned on the element, before the Read
								// below moves off it.
								strType = pxmlRead.GetAttribute("type");
								// String.CompareTo is case-sensitive, so only the exact text
								// "LaserConfigData" passes; any other value throws FormatException
								// with both names in the message.
								if (strType.CompareTo(Type)!=0)
								{
									throw new FormatException("Parsing "+strType+" when expecting "+Type);
								}
								// Moves off the Data element; without this Read the next pass
								// would find the same element again and never advance.
								bRead=pxmlRead.Read();
								continue;
							}
							case 5:
							{
								// The shared pattern for text-valued elements: Read moves to the
								// first child, and only a Text node is parsed. An empty element, a
								// CDATA section or a child element leaves the field unchanged, and
								// the outer loop resumes from that node. After assignment the
								// reader still sits on the Text node, and the inner loop moves
								// past it.
								bRead= pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
								// Convert.ToBoolean accepts "true" or "false" in any letter case,
								// with surrounding whitespace. Text such as "1" or "yes" throws
								// FormatException and ends the parse, keeping the values stored so
								// far.
								FixedFreq = Convert.ToBoolean(pxmlRead.Value);
								continue;
							}
							case 6:
							{
								bRead = pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
								FixedPW = Convert.ToBoolean(pxmlRead.Value);
								continue;
							}
							case 7:
							{
								bRead = pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
								FixedWatts = Convert.ToBoolean(pxmlRead.Value);
								continue;
							}
							case 9:
							{
								bRead = pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
								WattsFlag = Convert.ToBoolean(pxmlRead.Value);
								continue;
							}
							case 11:
							{
								bRead = pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
								ExtPwrCtrl = Convert.ToBoolean(pxmlRead.Value);
								continue;
							}
                            case 13:
							{
								bRead = pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
                                UseExtPwrCtrl = Convert.ToBoolean(pxmlRead.Value);
                                continue;
							}
                            case 15:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                VisiblePointer = Convert.ToBoolean(pxmlRead.Value);
                                continue;
                            }
                            case 17:
							{
								bRead = pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
								LaserEnableHigh = Convert.ToBoolean(pxmlRead.Value);
								continue;
							}
							case 19:
							{
								bRead = pxmlRead.Read();
								if (pxmlRead.NodeType != XmlNodeType.Text)
									continue;
								LaserOnHigh = Convert.ToBoolean(pxmlRead.Value);
								continue;
							}
                            case 21:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                LaserOn2High = Convert.ToBoolean(pxmlRead.Value);
                                continue;
                            }
                            case 23:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Convert.ToInt32 parses with the current culture. "3" gives 3,
                                // while non-numeric text throws FormatException and too large a
                                // value throws OverflowException.
                                LaserOn2Cfg = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 25:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // The text is lower-cased and then compared, so "7BIT" and "7bit"
                                // give true, while "8bit" or "7 bit" give false.
                                if (pxmlRead.Value.ToLower().CompareTo("7bit") == 0)
                                {
                                LaserPowerMode = true;
                                }
                                else
                                {
                                    LaserPowerMode = false;
                                }
                                continue;
                            }
                            case 27:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                LaserMOD1High = Convert.ToBoolean(pxmlRead.Value);
                                continue;
                            }
                            case 29:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                LaserMOD2High = Convert.ToBoolean(pxmlRead.Value);
                                continue;
                            }
                            case 31:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                LaserFPKHigh = Convert.ToBoolean(pxmlRead.Value);
                                continue;
                            }
                            case 33:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                InitLaser = Convert.ToBoolean(pxmlRead.Value);
                                continue;
                            }
                            case 35:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // MinPulse and Pulse both write this field, so whichever element
                                // comes later in the document sets the final value.
                                MinPulseWidth = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 37:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MaxPulseWidth = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 39:
                            {
                                // The attribute form sets both ends from one element. A missing
                                // attribute yields null, and Convert.ToInt32(null) returns 0. For
                                // example, <Pulse min="2" max="65535"/> stores 2 and 65535, while
                                // <Pulse max="100"/> stores 0 and 100.
                                MinPulseWidth = Convert.ToInt32(pxmlRead.GetAttribute("min"));
                                MaxPulseWidth = Convert.ToInt32(pxmlRead.GetAttribute("max"));
                                // This case has no Text check, so this Read moves past the element
                                // and any text inside Pulse is skipped by the inner loop.
                                bRead = pxmlRead.Read();
                                continue;
                            }
                            case 41:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MinBits = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 43:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MaxBits = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 45:
                            {
                                // Same attribute rule as Pulse: a missing min or max becomes 0.
                                MinBits = Convert.ToInt32(pxmlRead.GetAttribute("min"));
                                MaxBits = Convert.ToInt32(pxmlRead.GetAttribute("max"));
                                bRead = pxmlRead.Read();
                                continue;
                            }
                            case 47:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                InitBits = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 49:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                FpsPosition = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 51:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                FpsWidth = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 53:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                LaserPowerDelay = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 55:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                TickleWidth = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 57:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Parsing with usCulture means "0.5" reads as one half on any
                                // machine; under a culture that uses a comma for decimals, the
                                // same text would not parse as one half.
                                TickleFrequency = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 59:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                TickleWidth2 = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 61:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                TickleFrequency2 = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 63:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MinDutyCycle = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 65:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MaxDutyCycle = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 67:
                            {
                                // Same attribute rule as Pulse, applied to the duty cycle range.
                                MinDutyCycle = Convert.ToInt32(pxmlRead.GetAttribute("min"));
                                MaxDutyCycle = Convert.ToInt32(pxmlRead.GetAttribute("max"));
                                bRead = pxmlRead.Read();
                                continue;
                            }
                            case 69:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                LaserType = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 71:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                LaserPowerMap = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 73:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                InitType = Convert.ToInt32(pxmlRead.Value);
                                continue;
                            }
                            case 75:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Convert.ToUInt32 turns "9600" into 9600 and throws
                                // OverflowException for "-1".
                                BaudRate = Convert.ToUInt32(pxmlRead.Value);
                                continue;
                            }
                            case 77:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MinFrequency = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 79:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MaxFrequency = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 81:
                            {
                                MinFrequency = (float)Convert.ToDouble(pxmlRead.GetAttribute("min"), usCulture);
                                MaxFrequency = (float)Convert.ToDouble(pxmlRead.GetAttribute("max"), usCulture);
                                bRead = pxmlRead.Read();
                                continue;
                            }
                            case 83:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MinWatts = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 85:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MaxWatts = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 87:
                            {
                                // Same attribute rule as Freq, applied to the watts range.
                                MinWatts = (float)Convert.ToDouble(pxmlRead.GetAttribute("min"), usCulture);
                                MaxWatts = (float)Convert.ToDouble(pxmlRead.GetAttribute("max"), usCulture);
                                bRead = pxmlRead.Read();
                                continue;
                            }
                            case 89:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MinVolts = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 91:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                MaxVolts = (float)Convert.ToDouble(pxmlRead.Value, usCulture);
                                continue;
                            }
                            case 93:
                            {
                                // Same attribute rule as Freq, applied to the volts range.
                                MinVolts = (float)Convert.ToDouble(pxmlRead.GetAttribute("min"), usCulture);
                                MaxVolts = (float)Convert.ToDouble(pxmlRead.GetAttribute("max"), usCulture);
                                bRead = pxmlRead.Read();
                                continue;
                            }
                            case 95:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Unsigned like EnableTimeout below, so negative text throws
                                // OverflowException.
                                EnableDelay = Convert.ToUInt32(pxmlRead.Value);
                                continue;
                            }
                            case 97:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                EnableTimeout = Convert.ToUInt32(pxmlRead.Value);
                                continue;
                            }
                            case 99:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Each Entry appends one int, so the list order follows document
                                // order and its length equals the number of Entry elements that
                                // have text. For example, Entry values 5, 7 and 9 give [5, 7, 9];
                                // repeated values are kept.
                                CorrTable.Add(Convert.ToInt32(pxmlRead.Value));
                                continue;
                            }
                            case 101:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // The LaserName setter re-encodes the text as UTF-16 bytes.
                                LaserName = pxmlRead.Value;
                                continue;
                            }
                            case 103:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // These text fields are stored as ASCII bytes, so characters
                                // outside ASCII are replaced when stored. The XML reader has
                                // already resolved entities such as &#13; into the characters they
                                // stand for. Text made only of whitespace is a Whitespace node,
                                // not a Text node, so it is skipped and the field keeps its
                                // earlier value.
                                LineEnd = pxmlRead.Value;
                                continue;
                            }
                            case 105:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                Delimiter = pxmlRead.Value;
                                continue;
                            }
                            case 107:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Stored as ASCII bytes through the InterlockTxtFile setter, under
                                // the same rules as LineEnd.
                                InterlockTxtFile = pxmlRead.Value;
                                continue;
                            }
                            case 109:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Each element appends a new array, so after FromXML the list
                                // holds these arrays instead of the shared placeholders from
                                // Initialize.
                                InitStrings.Add(new ASCIIEncoding().GetBytes(pxmlRead.Value));
                                continue;
                            }
                            case 111:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Same rule as InitString, filling DeinitStrings in document
                                // order.
                                DeinitStrings.Add(new ASCIIEncoding().GetBytes(pxmlRead.Value));
                                continue;
                            }
                            case 113:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Replaces the default of 49 set by the constructor.
                                LaserTiming = Convert.ToUInt32(pxmlRead.Value);
                                continue;
                            }
                            case 115:
                            {
                                bRead = pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text)
                                    continue;
                                // Without this element the value stays at its starting 0.
                                LaserModDelay = Convert.ToUInt32(pxmlRead.Value);
                                continue;
                            }
                        }
                    } // if (htElementMap.ContainsKey(strName))
				} // if (strName!=null)
				// Reached only for names missing from the map, since every case ends with
				// continue. Advancing here stops an unrecognized element from being seen again on
				// every pass; its text child is then skipped by the inner loop.
				bRead= pxmlRead.Read();
			} // while (true)
		} // FromXML(XmlTextReader pxmlRead)

        /// <summary>
        /// Fills only lists that are empty, so lists that already have content are left alone. It
        /// runs once, from the constructor; FromXML clears the lists but never calls it.
        /// </summary>
        private void Initialize()
        {
            if (CorrTable.Count == 0)
            {
                // Fills the table with its own indexes; with a limit of 4, for example, the table
                // would be [0, 1, 2, 3].
                for (int i = 0; i < LaserConfigData.MAXCORRTABLE; i++)
                {
                    CorrTable.Add(i);
                }
            }
            // This single one-byte array is shared by every placeholder slot in both lists.
            // Writing into its byte changes every placeholder at once; assigning a new array to a
            // slot affects only that slot.
            byte[] empty = new byte[1];
            if (InitStrings.Count == 0)
            {
                // Adds LaserConfigData.MAXINITSTRINGS references to the shared array.
                for (int i = 0; i < LaserConfigData.MAXINITSTRINGS; i++)
                {
                    InitStrings.Add(empty);
                }
            }
            if (DeinitStrings.Count == 0)
            {
                // Adds LaserConfigData.MAXDEINITSTRINGS references to the same shared array used
                // by InitStrings.
                for (int i = 0; i < LaserConfigData.MAXDEINITSTRINGS; i++)
                {
                    DeinitStrings.Add(empty);
                }
            }
        }

        #endregion FromXML
		#endregion LaserRead
    }
}
