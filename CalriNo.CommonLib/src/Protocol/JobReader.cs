using System;
using System.IO;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// This class represents the node that will be placed in the Tcpip packet when 
    /// requesting a job file be read from a non-local storage.  This node details the
    /// the job file to be read.
    /// </summary>
    public class JobReader : BaseConfig, IBaseXmlReader
    {
        #region definitions

        #region constants

        /// <summary>
        /// The opcode that identifies job packets in TransmitPacket.Opcode.
        /// </summary>
        public const uint Opcode = 4;

        #endregion constants

        #endregion definitions

        #region members

        /// <summary>
        /// Raw job bytes. This class and JobData neither interpret nor check them.
        /// </summary>
        public byte[] JobContent;
        private readonly static string m_strDisplayName;
        private string m_strType;
        private string m_strVersion;
        private string m_strDefaultFileName;

        #endregion members

        #region methods static
        static JobReader()
        {
            m_strDisplayName = "Job";
        }

        #endregion methods static

        #region properties

        public override string DefaultFileName
        {
            get { return m_strDefaultFileName; }
        }

        public static string DisplayName
        {
            get { return m_strDisplayName; }

        }

        public override string Type
        {
            get { return m_strType; }
        }

        public override string Version
        {
            get { return m_strVersion; }
        }

        #endregion properties

        #region methods
        /// <summary>
        /// Type and Version identify this object in the XML header and footer written by XmlHelper.
        /// </summary>
        public JobReader()
        {
            m_strDefaultFileName = "";
            m_strType = "JobData";
            m_strVersion = "1.0";
        }

        public virtual void FromXML(StreamReader poData)
        {

        }

        public virtual void FromXML(string pstrData)
        {

        }
        #endregion methods

        #region event handlers
        #endregion event handlers
    }
}
