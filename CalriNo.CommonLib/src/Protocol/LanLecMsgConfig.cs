/*
 * Holds an admin configuration and a binary adjust record. AdminConfigData starts from defaults in
 * its field initializers. FromXML overwrites those defaults from an XML reader, stream or string,
 * and ToXML writes them back as the DataChannel, PriorityChannel, EventChannel, AliveChannel,
 * BroadcastChannel and Settings sections. The whole-document, header and footer output is
 * delegated to XmlHelper. AtAdjust packs offsets, gains, mark values and a mode into a byte array
 * after a four-byte ID, and its byte constructor reads them back in the same order.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// Any element missing from the XML leaves its field at the initializer default, so a partial
    /// file still gives a complete configuration.
    /// </summary>
    public class AdminConfigData : BaseConfig, IBaseXmlReader, IBaseXmlWriter
    {
        /// <summary>
        /// DefaultFileName, Type and Version are read-only and come from these first three fields;
        /// Type and Version are also handed to the XML header.
        /// </summary>
        private string  m_strDefaultFileName    = @"AdminConfig.xml";
        private string  m_strVersion            = "1.0";
        private string  m_strType               = "AdminData";
        /// <summary>
        /// DPort, PPort, EPort and APort take the Port read inside DataChannel, PriorityChannel,
        /// EventChannel and AliveChannel respectively, and their defaults count up by one.
        /// </summary>
        private ushort  m_usDPort               = 12200;
        private string  m_strDLogFile           = "";
        private string  m_strControlFile        = @"LECControlConfig.xml";
        private string  m_strStreamFile         = @"StreamData.txt";
        private ushort  m_usPPort               = 12201;
        private string  m_strPLogFile           = "";
        private ushort  m_usEPort               = 12202;
        private string  m_strELogFile           = "";
        private ushort  m_usAPort               = 12203;
        private string  m_strALogFile           = "";
        /// <summary>
        /// BPort takes any Port seen while no channel flag is set, which is how the Port inside
        /// BroadcastChannel reaches it.
        /// </summary>
        private ushort  m_usBPort               = 11000;
        private string  m_strAddress            = "224.168.100.2";
        /// <summary>
        /// SysTime/SysType and StatTime/StatType are the two Retransmit entries; FromXML decides
        /// which pair to fill from the type attribute.
        /// </summary>
        private ushort  m_usSysTime             = 5;
        private string  m_strSysType             = "SysInfoData";
        private ushort  m_usStatTime            = 5;
        private string  m_strStatType           = "StatInfoData";
        private string  m_strFriendlyName       = @"LEC-1";
        private string  m_strHeadSerialNumber   = @"TBD";
        private string  m_strClient             = "LANStream";
        private string  m_strPendant            = "QTERMJ10";
        private string  m_strUser               = "000000";
        private string  m_strAdmin              = "000000";
        private string  m_strLogFile            = "";
        /// <summary>
        /// These flags and LoggingLevel are read from and written to Settings, except
        /// EnableStreamToFile, which ToXML places in DataChannel.
        /// </summary>
        private bool    m_bEnableStreamToFile   = false;
        private bool    m_bLocalMode            = false;
        private bool    m_bBreakOK              = false;
        private ushort  m_usLoggingLevel        = 0;

        private static readonly string m_strDisplayName = @"Admin Config Information";
        public  const uint Opcode = 10;

        public AdminConfigData()
        {

        }

        #region public ### Methods ###

        /// <summary>
        /// Parses in one pass, using four flags to remember which channel section is open, so the
        /// shared Port and LogFile element names land in the right field.
        /// </summary>
        public void FromXML(XmlTextReader pxmlRead)
        {
            // Declared outside both loops so the section survives whitespace, text and end tags
            // between elements; only the next section start tag changes them. All four false means
            // no channel section.
            bool bIsDataChannel         = false;
            bool bIsPriorityChannel     = false;
            bool bIsEventChannel        = false;
            bool bIsAliveChannel        = false;

            while (pxmlRead.Read())
            {
                // Runs only while the reader sits on a start element. Each case advances the
                // reader itself, so after a value is taken the reader rests on its text node, this
                // loop ends, and the outer Read moves on.
                while (pxmlRead.NodeType == XmlNodeType.Element)
                {
                    switch (pxmlRead.Name)
                    {
                        // Each section case sets its own flag, clears the others and steps inside.
                        // For example, after EventChannel, a Port with text 12202 sets EPort to
                        // 12202.
                        case "DataChannel":
                            bIsDataChannel      = true;
                            bIsPriorityChannel  = false;
                            bIsEventChannel     = false;
                            bIsAliveChannel     = false;
                            pxmlRead.Read();
                            break;
                        case "PriorityChannel":
                            bIsDataChannel      = false;
                            bIsPriorityChannel  = true;
                            bIsEventChannel     = false;
                            bIsAliveChannel     = false;
                            pxmlRead.Read();
                            break;
                        case "EventChannel":
                            bIsDataChannel      = false;
                            bIsPriorityChannel  = false;
                            bIsEventChannel     = true;
                            bIsAliveChannel     = false;
                            pxmlRead.Read();
                            break;
                        case "AliveChannel":
                            bIsDataChannel      = false;
                            bIsPriorityChannel  = false;
                            bIsEventChannel     = false;
                            bIsAliveChannel     = true;
                            pxmlRead.Read();
                            break;
                        // Clears all flags, so a Port inside BroadcastChannel falls through to
                        // BPort and a LogFile inside Settings is ignored.
                        case "BroadcastChannel":
                        case "Settings":
                            bIsDataChannel      = false;
                            bIsPriorityChannel  = false;
                            bIsEventChannel     = false;
                            bIsAliveChannel     = false;
                            pxmlRead.Read();
                            break;
                        // The attributes are read while the reader is still on the element. Only a
                        // type of exactly SysInfoData fills SysTime and SysType; any other type,
                        // or a missing one (which sets StatType to null), fills StatTime and
                        // StatType, so the choice goes by value, not by element order.
                        case "Retransmit":
                            if (pxmlRead.GetAttribute("type") != "SysInfoData")
                            {
                                // Convert.ToUInt16 gives 0 for a missing time attribute and throws
                                // for non-numeric text or text out of range, such as 70000.
                                StatTime    = System.Convert.ToUInt16(pxmlRead.GetAttribute("time"));
                                StatType    = pxmlRead.GetAttribute("type");
                                pxmlRead.Read();
                                break;
                            } // if ("SysInfoData")
                            // SysInfoData
                            SysTime = System.Convert.ToUInt16(pxmlRead.GetAttribute("time"));
                            SysType = pxmlRead.GetAttribute("type");
                            pxmlRead.Read();
                            break;
                        // Read steps from the start tag to its content. An empty element yields no
                        // text node, so the case stops there and the inner loop handles the node
                        // reached if it is the next element.
                        case "Port":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            // The flags are exclusive, so at most one branch applies; with none
                            // set, the value becomes BPort.
                            if (bIsDataChannel == true)
                            { 
                                DPort = System.Convert.ToUInt16(pxmlRead.Value);
                                break;
                            } 
                            if (bIsPriorityChannel == true)
                            {
                                PPort = System.Convert.ToUInt16(pxmlRead.Value);
                                break;
                            } 
                            if (bIsEventChannel == true)
                            {
                                EPort = System.Convert.ToUInt16(pxmlRead.Value);
                                break;
                            } 
                            if (bIsAliveChannel == true)
                            {
                                APort = System.Convert.ToUInt16(pxmlRead.Value);
                                break;
                            } 
                            BPort = System.Convert.ToUInt16(pxmlRead.Value);
                            break;
                        // Uses the same routing as Port, but with no channel flag set the text is
                        // read and then dropped.
                        case "LogFile":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            if (bIsDataChannel == true)
                            {
                                DLogFile = pxmlRead.Value;
                                break;
                            }
                            if (bIsPriorityChannel == true)
                            {
                                PLogFile = pxmlRead.Value;
                                break;
                            }
                            if (bIsEventChannel == true)
                            {
                                ELogFile = pxmlRead.Value;
                                break;
                            }
                            if (bIsAliveChannel == true)
                            {
                                ALogFile = pxmlRead.Value;
                                break;
                            }
                            break;
                        // The cases from here on take their text regardless of section, so
                        // ControlFile and StreamFile are accepted anywhere, not only inside
                        // DataChannel where ToXML writes them.
                        case "ControlFile":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            ControlFile = pxmlRead.Value;
                            break;
                        case "StreamFile":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            StreamFile = pxmlRead.Value;
                            break;
                        case "Address":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            Address = pxmlRead.Value;
                            break;
                        case "FriendlyName":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            FriendlyName = pxmlRead.Value;
                            break;
                        case "HeadSerialNumber":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            HeadSerialNumber = pxmlRead.Value;
                            break;
                        case "Client":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            Client = pxmlRead.Value;
                            break;
                        case "Pendant":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            Pendant = pxmlRead.Value;
                            break;
                        case "User":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            User = pxmlRead.Value;
                            break;
                        case "Admin":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            Admin = pxmlRead.Value;
                            break;
                        case "EnableStreamToFile":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            // Convert.ToBoolean accepts True or False in any letter case and
                            // throws FormatException for other text, such as 1.
                            EnableStreamToFile = System.Convert.ToBoolean(pxmlRead.Value);
                            break;
                        case "LocalMode":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            LocalMode = System.Convert.ToBoolean(pxmlRead.Value);
                            break;
                        case "BreakOK":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            BreakOK = System.Convert.ToBoolean(pxmlRead.Value);
                            break;
                        case "LoggingLevel":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            // Text outside 0 to 65535 makes Convert.ToUInt16 throw
                            // OverflowException, while the fields parsed before it stay set.
                            LoggingLevel = System.Convert.ToUInt16(pxmlRead.Value);
                            break;
                        // Any other element is stepped over, but its child elements are still
                        // visited by the reads that follow, so nesting depth does not stop known
                        // names from being found.
                        default:
                            pxmlRead.Read();
                            break;
                    } // switch()
                } // while (pxmlRead.NodeType == XmlNodeType.Element)
            } // while(pxmlRead.Read())
        } // FromXML()

        /// <summary>
        /// Wraps the stream in an XmlTextReader, parses it with the reader overload, and then
        /// closes that XmlTextReader.
        /// </summary>
        public virtual void FromXML(StreamReader poData)
        {
            XmlTextReader oxmlData = new XmlTextReader(poData);
            FromXML(oxmlData);
            oxmlData.Close();
        } // FromXML()

        /// <summary>
        /// An empty string returns at once and leaves every field as it was; otherwise the text is
        /// parsed through a StringReader, and both readers are closed afterwards.
        /// </summary>
        public virtual void FromXML(string pstrData)
        {
            if (pstrData.Length == 0)
                return;

            StringReader ostrReader     = new StringReader(pstrData);
            XmlTextReader oxmlData      = new XmlTextReader(ostrReader);

            FromXML(oxmlData);

            oxmlData.Close();
            ostrReader.Close();
        } // FromXML(string)

        /// <summary>
        /// Writes only the six section elements, inside whatever element the writer already has
        /// open. Whitespace is written by hand, a CRLF plus the indent string from puiTabIndent
        /// before each tag, with an extra tab for child elements.
        /// </summary>
        public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
        {
            string strIndent = XmlHelper.Indent(puiTabIndent);

            // DataChannel carries DPort and DLogFile together with the control file, the
            // stream-to-file flag and the stream file.
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteStartElement(null, "DataChannel", null);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Port", DPort.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("ControlFile", ControlFile);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            // An empty log name, the default, is written as an element with no text; FromXML then
            // finds no text node and keeps the field's current value.
            poWrite.WriteElementString("LogFile", DLogFile);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            // bool.ToString writes True or False, which is the form FromXML parses back.
            poWrite.WriteElementString("EnableStreamToFile", EnableStreamToFile.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("StreamFile", StreamFile);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent);
            poWrite.WriteStartElement(null, "PriorityChannel", null);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Port", PPort.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("LogFile", PLogFile);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent);
            poWrite.WriteStartElement(null, "EventChannel", null);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Port", EPort.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("LogFile", ELogFile);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent);
            poWrite.WriteStartElement(null, "AliveChannel", null);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Port", APort.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("LogFile", ALogFile);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent);
            // BroadcastChannel holds BPort, the address and both Retransmit entries.
            poWrite.WriteStartElement(null, "BroadcastChannel", null);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Port", BPort.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Address", Address);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            // The Sys pair is written first and the Stat pair second, each as attributes on an
            // empty Retransmit element. FromXML tells them apart by type value, so with the
            // default types SysInfoData and StatInfoData, both pairs come back unchanged after a
            // round trip.
            poWrite.WriteStartElement(@"Retransmit");
            poWrite.WriteAttributeString("type", SysType);
            poWrite.WriteAttributeString("time", SysTime.ToString());
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteStartElement("Retransmit");
            poWrite.WriteAttributeString("type", StatType);
            poWrite.WriteAttributeString("time", StatTime.ToString());
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteEndElement();

            poWrite.WriteWhitespace("\r\n" + strIndent);
            // Every element name written in Settings matches a case in FromXML, so each of these
            // values reads back into the same property.
            poWrite.WriteStartElement(null, "Settings", null);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("FriendlyName", FriendlyName);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("HeadSerialNumber", HeadSerialNumber);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("LocalMode", LocalMode.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("BreakOK", BreakOK.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Client", Client);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Pendant", Pendant);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("User", User);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("Admin", Admin);

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteWhitespace("\t");
            poWrite.WriteElementString("LoggingLevel", LoggingLevel.ToString());

            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            poWrite.WriteEndElement();

            // Finishes with a newline and the base indent, so the next thing the caller writes
            // starts on a fresh line at that level.
            poWrite.WriteWhitespace("\r\n" + strIndent);
        } // ToXML (poWrite, puiTabIndent)

        /// <summary>
        /// This overload and the string-returning ToXML, ToXMLHeader and ToXMLFooter below pass
        /// this object to XmlHelper and return the text it builds.
        /// </summary>
        public virtual string ToXML(uint puiTabIndent)
        {
            return XmlHelper.ToXML(this, puiTabIndent);
        } // ToXML(puiTabIndent)

        public virtual string ToXML()
        {
            return XmlHelper.ToXML(this);
        } // ToXML()

        public virtual string ToXMLFooter()
        {
            return XmlHelper.ToXMLFooter(this);
        } // ToXMLFooter()

        public virtual void ToXMLFooter(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLFooter(poWrite);
        }

        public virtual string ToXMLHeader()
        {
            return XmlHelper.ToXMLHeader(this);
        } // ToXMLHeader()

        /// <summary>
        /// Passes the writer to XmlHelper together with Type and Version, which are AdminData and
        /// 1.0 from the fields above.
        /// </summary>
        public virtual void ToXMLHeader(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLHeader(poWrite, this.Type, this.Version);
        } // ToXMLHeader()
        #endregion ### public ### Methods ###

        #region ### public ### Properties

        /// <summary>
        /// The accessors do no validation; whatever a caller or FromXML assigns is stored and later
        /// written by ToXML.
        /// </summary>
        public string Address
        {
            get { return m_strAddress; }
            set { m_strAddress = value; }
        } // Address

        public string Admin
        {
            get { return m_strAdmin; }
            set { m_strAdmin = value; }
        } // Admin

        public string ALogFile
        {
            get { return m_strALogFile; }
            set { m_strALogFile = value; }
        } // ALogFile

        public ushort APort
        {
            get { return m_usAPort; }
            set { m_usAPort = value; }
        } // APort

        public ushort BPort
        {
            get { return m_usBPort; }
            set { m_usBPort = value; }
        } // BPort

        public bool BreakOK
        {
            get { return m_bBreakOK; }
            set { m_bBreakOK = value; }
        } // BreakOK

        public string Client
        {
            get { return m_strClient; }
            set { m_strClient = value; }
        } // Client        

        public string ControlFile
        {
            get { return m_strControlFile; }
            set { m_strControlFile = value; }
        } // ControlFile

        /// <summary>
        /// Overrides a BaseConfig member with the fixed file name from m_strDefaultFileName.
        /// </summary>
        public override string DefaultFileName
        {
            get { return m_strDefaultFileName; }
        } // DefaultFileName

        /// <summary>
        /// Static, so the display name is available without an instance.
        /// </summary>
        public static string DisplayName
        {
            get { return m_strDisplayName; }
        } // DisplayName

        public string DLogFile
        {
            get { return m_strDLogFile; }
            set { m_strDLogFile = value; }
        } // DLogFile

        /// <summary>
        /// ushort limits ports to 0 through 65535; larger text in the XML throws during FromXML
        /// rather than wrapping.
        /// </summary>
        public ushort DPort
        {
            get { return m_usDPort; }
            set { m_usDPort = value; }
        } // DPort

        public string ELogFile
        {
            get { return m_strELogFile; }
            set { m_strELogFile = value; }
        } // ELogFile

        public bool EnableStreamToFile
        {
            get { return m_bEnableStreamToFile; }
            set { m_bEnableStreamToFile = value; }
        } // EnableStreamToFile

        public ushort EPort
        {
            get { return m_usEPort; }
            set { m_usEPort = value; }
        } // EPort

        public string FriendlyName
        {
            get { return m_strFriendlyName; }
            set { m_strFriendlyName = value; }
        } // FriendlyName

        public string HeadSerialNumber
        {
            get { return m_strHeadSerialNumber; }
            set { m_strHeadSerialNumber = value; }
        } // HeadSerialNumber

        public bool LocalMode
        {
            get { return m_bLocalMode; }
            set { m_bLocalMode = value; }
        } // LocalMode

        public string LogFile
        {
            get { return m_strLogFile; }
            set { m_strLogFile = value; }
        } // LogFile

        /// <summary>
        /// Only the ushort range limits this value, both when it is set directly and when it is
        /// read from the LoggingLevel element.
        /// </summary>
        public ushort LoggingLevel
        {
            get { return m_usLoggingLevel; }
            set { m_usLoggingLevel = value; }
        } // LoggingLevel

        public string Pendant
        {
            get { return m_strPendant; }
            set { m_strPendant = value; }
        } // Pendant

        public string PLogFile
        {
            get { return m_strPLogFile; }
            set { m_strPLogFile = value; }
        } // PLogFile

        public ushort PPort
        {
            get { return m_usPPort; }
            set { m_usPPort = value; }
        } // PPort

        public ushort StatTime
        {
            get { return m_usStatTime; }
            set { m_usStatTime = value; }
        } // StatTime

        /// <summary>
        /// Set to null when FromXML meets a Retransmit element without a type attribute.
        /// </summary>
        public string StatType
        {
            get { return m_strStatType; }
            set { m_strStatType = value; }
        } // StatType

        public string StreamFile
        {
            get { return m_strStreamFile; }
            set { m_strStreamFile = value; }
        } // StreamFile

        public ushort SysTime
        {
            get { return m_usSysTime; }
            set { m_usSysTime = value; }
        } // SysTime

        public string SysType
        {
            get { return m_strSysType; }
            set { m_strSysType = value; }
        } // SysType

        /// <summary>
        /// Read-only; the value comes from m_strType and goes into the XML header.
        /// </summary>
        public override string Type
        {
            get { return m_strType; }
        } // Type

        public string User
        {
            get { return m_strUser; }
            set { m_strUser = value; }
        } // User

        public override string Version
        {
            get { return m_strVersion; }
        } // Version

        #endregion ### public ### Properties
    } // class AdminConfigData : BaseConfig
} // CalriNo.CommonLib.Protocol

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Converts an adjust record to and from a 24-byte array: a four-byte ID, then XOffset,
	/// YOffset, XGain, YGain, MarkPeriod, MarkStep and Mode.
	/// </summary>
	public class AtAdjust
	{

		/// <summary>
		/// The gains default to 1.0 and everything else to zero, including Mode, which starts as
		/// the zero value of AdjustType.
		/// </summary>
		private AdjustType	m_enumMode		= 0;
		private float		m_fXGain		= 1.0f;
		private float		m_fYGain		= 1.0f;
		private short		m_sMarkPeriod	= 0;
		private short		m_sMarkStep		= 0;
		private short		m_sXOffset		= 0;
		private short		m_sYOffset		= 0;

		/// <summary>
		/// Taken from PriorityIDs.Adjust; ToBytes writes it as the first four bytes.
		/// </summary>
		public static readonly int ID = (int)PriorityIDs.Adjust;

		public AtAdjust()
		{

		}

		/// <summary>
		/// Reads from offset 4, skipping the ID without checking it, in the order ToBytes writes
		/// the fields, which differs from the field declaration order. The array needs at least 24
		/// bytes, or BitConverter throws. BitConverter uses this machine's byte order, so bytes
		/// written on a machine of the other order read back as different values.
		/// </summary>
		public AtAdjust(Byte[] pbyteData)
		{
			int i = 4;
			XOffset = BitConverter.ToInt16 (pbyteData, i);
			i += sizeof(short);

			YOffset = BitConverter.ToInt16 (pbyteData, i);
			i += sizeof(short);

			// Offsets so far are 4 + 2 + 2, so XGain starts at byte 8, YGain at 12, MarkPeriod at
			// 16, MarkStep at 18 and Mode at 20.
			XGain = BitConverter.ToSingle (pbyteData, i);
			i += sizeof(float);

			YGain = BitConverter.ToSingle (pbyteData, i);
			i += sizeof(float);

			MarkPeriod = BitConverter.ToInt16 (pbyteData, i);
			i += sizeof(short);

			MarkStep = BitConverter.ToInt16 (pbyteData, i);
			i += sizeof(short);

			// Mode is stored as a four-byte integer and cast back to AdjustType without checking
			// that it names a defined member.
			Mode = (AdjustType) BitConverter.ToInt32 (pbyteData, i);
			i += sizeof(int);

		}

		/// <summary>
		/// Builds the exact layout the byte constructor expects, so the two must change together.
		/// </summary>
		public Byte[] ToBytes()
		{
			Byte[] abyteXOffset			= BitConverter.GetBytes (XOffset);
			Byte[] abyteYOffset			= BitConverter.GetBytes (YOffset);
			Byte[] abyteXGain			= BitConverter.GetBytes (XGain);
			Byte[] abyteYGain			= BitConverter.GetBytes (YGain);
			Byte[] abyteMarkPeriod		= BitConverter.GetBytes (MarkPeriod);
			Byte[] abyteMarkStep		= BitConverter.GetBytes (MarkStep);
			Byte[] abyteMode			= BitConverter.GetBytes ((Int32) Mode);

			// The length is 4 for the ID plus 2 + 2 + 4 + 4 + 2 + 2 + 4 for the fields, giving 24.
			int i= 4 + abyteXOffset.Length + abyteYOffset.Length + 
				abyteXGain.Length + abyteYGain.Length + 
				abyteMarkPeriod.Length + abyteMarkStep.Length +
				abyteMode.Length;

			Byte[] abyteRet = new Byte[i];

			int j = 0;
			// The ID is converted with BitConverter.GetBytes on an int, so its four bytes use the
			// same machine byte order as the fields.
			Array.Copy (BitConverter.GetBytes (ID), 0, abyteRet, j, 4);	j += 4;
			Array.Copy (abyteXOffset, 0, abyteRet, j, abyteXOffset.Length);	j += abyteXOffset.Length;
			Array.Copy (abyteYOffset, 0, abyteRet, j, abyteYOffset.Length);	j += abyteYOffset.Length;
			Array.Copy (abyteXGain, 0, abyteRet, j, abyteXGain.Length);		j += abyteXGain.Length;
			Array.Copy (abyteYGain, 0, abyteRet, j, abyteYGain.Length);		j += abyteYGain.Length;
			Array.Copy (abyteMarkPeriod, 0, abyteRet, j, abyteMarkPeriod.Length);	j += abyteMarkPeriod.Length;
			Array.Copy (abyteMarkStep, 0, abyteRet, j, abyteMarkStep.Length);		j += abyteMarkStep.Length;
			Array.Copy (abyteMode, 0, abyteRet, j, abyteMode.Length);		j += abyteMode.Length;

			return abyteRet;
		}

		#region properties
		/// <summary>
		/// The short and float ranges are the only limits; ToBytes writes whatever value is set.
		/// </summary>
		public short MarkPeriod
		{
			get
			{
				return m_sMarkPeriod;
			}
			set
			{
				m_sMarkPeriod = value;
			}
		}

		public short MarkStep
		{
			get
			{
				return m_sMarkStep;
			}
			set
			{
				m_sMarkStep = value;
			}
		}

		/// <summary>
		/// Accepts any AdjustType value, including undefined ones, and ToBytes writes it as an
		/// Int32.
		/// </summary>
		public AdjustType Mode
		{
			get
			{
				return m_enumMode;
			}
			set
			{
				m_enumMode = value;
			}
		}

		/// <summary>
		/// Defaults to 1.0, unlike the other numeric fields, which start at zero; stored in four
		/// bytes at offset 8.
		/// </summary>
		public float XGain
		{
			get
			{
				return m_fXGain;
			}
			set
			{
				m_fXGain = value;
			}
		}

		/// <summary>
		/// Sent as a two-byte signed value, from -32768 to 32767, at offset 4.
		/// </summary>
		public short XOffset
		{
			get
			{
				return m_sXOffset;
			}
			set
			{
				m_sXOffset = value;
			}
		}

		/// <summary>
		/// Also defaults to 1.0; stored in four bytes at offset 12.
		/// </summary>
		public float YGain
		{
			get
			{
				return m_fYGain;
			}
			set
			{
				m_fYGain = value;
			}
		}

		/// <summary>
		/// Sent as a two-byte signed value at offset 6, directly after XOffset.
		/// </summary>
		public short YOffset
		{
			get
			{
				return m_sYOffset;
			}
			set
			{
				m_sYOffset = value;
			}
		}

		#endregion
	}
} // CalriNo.CommonLib.Protocol
