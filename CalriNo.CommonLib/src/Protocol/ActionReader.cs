/*
 * Describes action data under opcode 3 with the identifiers that BaseConfig requires: type
 * "ActionData", version "1.0" and an empty default file name, set the same way by both
 * constructors. It takes part in the IBaseXmlReader contract through two FromXML overloads, one
 * taking a StreamReader and one a string, and exposes a raw byte payload in ActionContent.
 */
using System;
using System.IO;

namespace CalriNo.CommonLib.Protocol
{
    public class ActionReader : BaseConfig, IBaseXmlReader
    {
        #region Public Constants
        public const uint Opcode = 3;
        #endregion

        #region Public Static Properties

        #region Misc Data
        /// <summary>
        /// No constructor here assigns this array, so it is null until a caller sets it.
        /// </summary>
        public byte[] ActionContent;
        #endregion

        #endregion

        #region Private Members
        #region Member Variables
        private string m_strDefaultFileName;
        private string m_strType;
        private string m_strVersion;
        #endregion
        #endregion

        #region Properties
        public override string DefaultFileName { get { return m_strDefaultFileName; } }
        public override string Type { get { return m_strType; } }
        public override string Version { get { return m_strVersion; } }
        #endregion

        #region Ctor and Dtor
        public ActionReader()
        {
            m_strDefaultFileName = "";
            m_strType = "ActionData";
            m_strVersion = "1.0";
        }

        public ActionReader(byte[] pbPacketStream)
        {
            m_strDefaultFileName = "";
            m_strType = "ActionData";
            m_strVersion = "1.0";
        }
        #endregion

        #region Implementation of IBaseXmlReader
        public virtual void FromXML(StreamReader poData)
        {
        }

        public virtual void FromXML(string pstrData)
        {
        }
        #endregion
    }
}
