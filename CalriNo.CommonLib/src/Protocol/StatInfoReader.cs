/*
 * Holds the decoded fields of a status information message: position acknowledgements, commanded
 * and actual X/Y positions, temperature and power flags, interlock bits, digital I/O, job marker
 * and job data counter, plus the raw ASCII stream-version tag. The properties are plain storage.
 * StatInfoData in this document fills them from a byte stream in its constructor and writes them
 * back in the same order in ToBytes and ToXML. The revision number in the stream-version tag
 * decides how many bytes CurrentDIO takes on the wire.
 */
using System;
using System.IO;
using System.Text;
using CalriNo.CommonLib.General;
using CalriNo.CommonLib.Extension;
using System.Security;

namespace CalriNo.CommonLib.Protocol
{
    public class StatInfoReader : BaseConfig, IBaseXmlReader
    {
        #region definitions

        #region constants

        public const uint Opcode = 7;

        #endregion constants

        #endregion definitions

        #region members

        private bool    m_bXPositionAck;
        private bool    m_bXPowerStatus;
        private bool    m_bXTemperatureStatus;
        private bool    m_bYPositionAck;
        private bool    m_bYPowerStatus;
        private bool    m_bYTemperatureStatus;
        /// <summary>
        /// Raw ASCII bytes of the stream-version tag. It is protected so StatInfoData can copy
        /// received bytes straight in and write them at the start of ToBytes, where a fixed 20-byte
        /// slot is reserved for them.
        /// </summary>
        protected byte[] m_byteStreamVersion;
        private short   m_sControllerTemperatureStatus;
        private readonly static string m_strDisplayName;
        private string  m_strType;
        private string  m_strVersion;
        private string  m_strDefaultFileName;
        private short   m_sXActualPosition;
        private short   m_sXPosition;
        private short   m_sYActualPosition;
        private short   m_sYPosition;
        private int     m_iJobDataCounter;
        /// <summary>
        /// Kept as uint so a 4-byte revision 2 value fits, while a 2-byte revision 1 value is
        /// widened into it.
        /// </summary>
        private uint    m_uiCurrentDIO;
        private ushort  m_usInterlock;
        /// <summary>
        /// Packed 16-bit marker word; the JobMarker class in this document can split such a value
        /// into its id, percent and object bits.
        /// </summary>
        private ushort  m_usJobMarker;

        #endregion members

        #region methods static

        /// <summary>
        /// Sets the shared display name once, before first use.
        /// </summary>
        static StatInfoReader()
        {
            m_strDisplayName = "Status Information";   
        }

        #endregion methods static

        #region properties

        public short ControllerTemperatureStatus
        {
            get { return m_sControllerTemperatureStatus; }
            set { m_sControllerTemperatureStatus = value; }
        }

        public uint CurrentDIO
        {
            get { return m_uiCurrentDIO; }
            set { m_uiCurrentDIO = value; }
        }

        /// <summary>
        /// Always the empty string set by the constructor, since nothing here assigns it again.
        /// </summary>
        public override string DefaultFileName
        {
            get { return m_strDefaultFileName; }
        }

        public static string DisplayName
        {
            get { return m_strDisplayName; }
        }

        public ushort Interlock
        {
            get { return m_usInterlock; }
            set { m_usInterlock = value; }
        }

        public int JobDataCounter
        {
            get { return m_iJobDataCounter; }
            set { m_iJobDataCounter = value; }
        }

        public ushort JobMarker
        {
            get { return m_usJobMarker; }
            set { m_usJobMarker = value; }
        }

        /// <summary>
        /// The getter decodes every stored byte as ASCII, including trailing zero padding, which is
        /// why StatInfoData trims '\0' before matching the tag. The setter replaces the array with
        /// the string's bytes, so its length follows the string rather than the 20-byte wire slot.
        /// </summary>
        public string StreamVersion
        {
            get { return Encoding.ASCII.GetString(m_byteStreamVersion,0,m_byteStreamVersion.Length); }

            set { m_byteStreamVersion = new ASCIIEncoding().GetBytes(value); }
        }

        public override string Type
        {
            get { return m_strType; }
        }

        public override string Version
        {
            get { return m_strVersion; }
        }

        public short XActualPosition
        {
            get { return m_sXActualPosition; }
            set { m_sXActualPosition = value; }
        }

        public short XPosition
        {
            get { return m_sXPosition; }
            set { m_sXPosition = value; }
        }

        public bool XPositionAck
        {
            get { return m_bXPositionAck; }
            set { m_bXPositionAck = value; }
        }

        public bool XPowerStatus
        {
            get { return m_bXPowerStatus; }
            set { m_bXPowerStatus = value; }
        }

        public bool XTemperatureStatus
        {
            get { return m_bXTemperatureStatus; }
            set { m_bXTemperatureStatus = value; }
        }

        public short YActualPosition
        {
            get { return m_sYActualPosition; }
            set { m_sYActualPosition = value; }
        }

        public short YPosition
        {
            get { return m_sYPosition; }
            set { m_sYPosition = value; }
        }

        public bool YPositionAck
        {
            get { return m_bYPositionAck; }
            set { m_bYPositionAck = value; }
        }

        public bool YPowerStatus
        {
            get { return m_bYPowerStatus; }
            set { m_bYPowerStatus = value; }
        }

        public bool YTemperatureStatus
        {
            get { return m_bYTemperatureStatus; }
            set { m_bYTemperatureStatus = value; }
        }

        #endregion properties

        #region methods

        public StatInfoReader()
        {
            m_strDefaultFileName = "";
            m_strType = "StatInfoData";
            m_strVersion = "1.0";
            // Default tag for a locally built object. It is 19 ASCII bytes, so ToBytes leaves one
            // zero byte at the end of its 20-byte slot. It has no '=', so ToBytes finds no number
            // after one and falls back to revision 2, writing a 4-byte CurrentDIO.
            m_byteStreamVersion = new ASCIIEncoding().GetBytes("StreamVersion0x03d2");
        }

        public virtual void FromXML(StreamReader poData)
        {

        }

        public virtual void FromXML(string pstrData)
        {

        }
        #endregion methods

   }
}
