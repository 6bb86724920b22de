/*
 * Holds numeric offsets, gains and a rotation plus six ASCII text variables, filled from XML whose
 * Data element must carry the type "UserConfigData". The string and StreamReader overloads of
 * FromXML each wrap their input in an XmlTextReader with no resolver and pass it to the
 * XmlTextReader overload, which walks every node and assigns recognised elements through the
 * properties. Instances can be merged with +, which adds one set of values into another, and
 * compared by their offsets, gains and rotation.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
    public class UserConfigReader : BaseConfig, IBaseXmlReader
    {
        #region Public Constants
        public const uint Opcode = 15;
        #endregion

        #region Public Static Properties
        public static string DisplayName { get { return m_strDisplayName; } }

        #region Misc Data
        /// <summary>
        /// Stored as raw ASCII bytes; the constructor sets each one to an empty array, so the
        /// getters start from an empty array rather than null.
        /// </summary>
        protected byte[] m_byteUserVar1,
                         m_byteUserVar2,
                         m_byteUserVar3,
                         m_byteUserVar4,
                         m_byteUserVar5,
                         m_byteUserVar6;
        #endregion

        #endregion

        #region Private Members
        #region Member Variables
        private float m_fRotation,
                      m_fXGain,
                      m_fYGain;
        private string m_strDefaultFileName;
        /// <summary>
        /// Shared by all instances and set once in the static constructor.
        /// </summary>
        private static readonly string m_strDisplayName;
        private string m_strType;
        private string m_strVersion;
        private short m_sXOffset,
                      m_sYOffset,
                      m_sZOffset;
        #endregion
        #endregion

        #region Properties
        public override string DefaultFileName { get { return m_strDefaultFileName; } }
        public float Rotation { get { return m_fRotation; } set { m_fRotation = value; } }
        public override string Type { get { return m_strType; } }
        /// <summary>
        /// The getter decodes only as many bytes as the ValueLength extension reports for the
        /// array. The setter encodes with ASCII, so characters outside ASCII are stored as '?' and
        /// a null value throws.
        /// </summary>
        public string UserVar1
        {
            get
            {
                return Encoding.ASCII.GetString(m_byteUserVar1, 0, m_byteUserVar1.ValueLength(0, m_byteUserVar1.Length, Encoding.ASCII));
            }
            set
            {
                m_byteUserVar1 = new ASCIIEncoding().GetBytes(value);
            }
        }
        public string UserVar2
        {
            get
            {
                return Encoding.ASCII.GetString(m_byteUserVar2, 0, m_byteUserVar2.ValueLength(0, m_byteUserVar2.Length, Encoding.ASCII));
            }
            set
            {
                m_byteUserVar2 = new ASCIIEncoding().GetBytes(value);
            }
        }
        public string UserVar3
        {
            get
            {
                return Encoding.ASCII.GetString(m_byteUserVar3, 0, m_byteUserVar3.ValueLength(0, m_byteUserVar3.Length, Encoding.ASCII));
            }
            set
            {
                m_byteUserVar3 = new ASCIIEncoding().GetBytes(value);
            }
        }
        public string UserVar4
        {
            get
            {
                return Encoding.ASCII.GetString(m_byteUserVar4, 0, m_byteUserVar4.ValueLength(0, m_byteUserVar4.Length, Encoding.ASCII));
            }
            set
            {
                m_byteUserVar4 = new ASCIIEncoding().GetBytes(value);
            }
        }
        public string UserVar5
        {
            get
            {
                return Encoding.ASCII.GetString(m_byteUserVar5, 0, m_byteUserVar5.ValueLength(0, m_byteUserVar5.Length, Encoding.ASCII));
            }
            set
            {
                m_byteUserVar5 = new ASCIIEncoding().GetBytes(value);
            }
        }
        public string UserVar6
        {
            get
            {
                return Encoding.ASCII.GetString(m_byteUserVar6, 0, m_byteUserVar6.ValueLength(0, m_byteUserVar6.Length, Encoding.ASCII));
            }
            set
            {
                m_byteUserVar6 = new ASCIIEncoding().GetBytes(value);
            }
        }
        public override string Version { get { return m_strVersion; } }
        public float XGain { get { return m_fXGain; } set { m_fXGain = value; } }
        public short XOffset { get { return m_sXOffset; } set { m_sXOffset = value; } }
        public float YGain { get { return m_fYGain; } set { m_fYGain = value; } }
        public short YOffset { get { return m_sYOffset; } set { m_sYOffset = value; } }
        public short ZOffset { get { return m_sZOffset; } set { m_sZOffset = value; } }
        #endregion

        #region Operator
        /// <summary>
        /// Changes and returns the left operand instead of creating a new object. Gains combine as
        /// offsets from 1.0: a target of 1.2 plus a source of 0.9 gives 1.2 + (0.9 - 1) = 1.1, and
        /// a source gain of 1.0 leaves the target unchanged. Offsets and rotation simply add, while
        /// ZOffset and the text variables are not touched. In an unchecked context, short offsets
        /// wrap past 32767.
        /// </summary>
        public static UserConfigReader operator +(UserConfigReader poRet, UserConfigReader poSrc)
        {
            poRet.XGain += (poSrc.XGain - 1);
            poRet.YGain += (poSrc.YGain - 1);
            poRet.XOffset += poSrc.XOffset;
            poRet.YOffset += poSrc.YOffset;
            poRet.Rotation += poSrc.Rotation;
            return poRet;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Two objects are equal only when they have the exact same runtime type and their
        /// Rotation, XGain, XOffset, YGain and YOffset all match exactly; ZOffset and the text
        /// variables play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (GetType() != obj.GetType())
                return false;

            UserConfigReader oCompare = (UserConfigReader)obj;

            if (Rotation != oCompare.Rotation)
                return false;

            if (XGain != oCompare.XGain)
                return false;

            if (XOffset != oCompare.XOffset)
                return false;

            if (YGain != oCompare.YGain)
                return false;

            if (YOffset == oCompare.YOffset)
                return true;

            return false;
        }

        /// <summary>
        /// Mixes in the same five fields that Equals compares, so equal objects hash alike;
        /// starting at 17 and multiplying by 37 before each field makes the order of the fields
        /// matter.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = (37 * hash) + Rotation.GetHashCode();
            hash = (37 * hash) + XGain.GetHashCode();
            hash = (37 * hash) + XOffset.GetHashCode();
            hash = (37 * hash) + YGain.GetHashCode();
            return (37 * hash) + YOffset.GetHashCode();
        }
        #endregion

        #region Ctor and Dtor
        static UserConfigReader()
        {
            m_strDisplayName = "User Configuration";
        }

        /// <summary>
        /// Gains start at 1.0, the value that the + operator treats as no change; offsets and
        /// rotation start at zero.
        /// </summary>
        public UserConfigReader()
        {
            m_strDefaultFileName = "UserConfig.xml";
            m_strType = "UserConfigData";
            m_strVersion = "1.0";
            m_fXGain = 1.0f;
            m_fYGain = 1.0f;

            // Init the Types
            m_byteUserVar1 = new ASCIIEncoding().GetBytes("");
            m_byteUserVar2 = new ASCIIEncoding().GetBytes("");
            m_byteUserVar3 = new ASCIIEncoding().GetBytes("");
            m_byteUserVar4 = new ASCIIEncoding().GetBytes("");
            m_byteUserVar5 = new ASCIIEncoding().GetBytes("");
            m_byteUserVar6 = new ASCIIEncoding().GetBytes("");
        }
        #endregion

        #region Implementation of IBaseXmlReader
        public virtual void FromXML(string pstrData)
        {
            // An empty string leaves every property unchanged, while a null string throws at the
            // Length check.
            if (pstrData.Length == 0)
            {
                return;
            }

            StringReader oStrRead = new StringReader(pstrData);
            XmlTextReader oXmlRead = new XmlTextReader(oStrRead);
            // With no resolver, external resources referenced by the document are not loaded.
            oXmlRead.XmlResolver = null;

            FromXML(oXmlRead);

            oXmlRead.Close();
            oStrRead.Close();
        }

        public void FromXML(XmlTextReader pxmlRead)
        {
            string strData;
            String strName;

            // A fresh reader sits on no node, so the first pass falls through to Read. Each
            // recognised element advances once to its child. If that child is text, the value is
            // assigned and the next pass moves past it; otherwise the child node itself is
            // examined on the next pass, so an empty or nested element is not skipped. The loop
            // ends only when Read returns false.
            for (; ; )
            {
                if (pxmlRead.NodeType == XmlNodeType.Element)
                {
                    strName = pxmlRead.Name;
                    switch (strName)
                    {
                        // The type attribute must equal Type ("UserConfigData"). Any other value
                        // throws FormatException, and a missing attribute leaves strData null, so
                        // the comparison throws.
                        case "Data":
                            strData = pxmlRead.GetAttribute("type");
                            if (strData.CompareTo(Type) != 0)
                            {
                                throw new FormatException("Parsing " + strData + " when expecting " + Type);
                            }
                            pxmlRead.Read();
                            break;
                        case "XOff":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            // Offsets use Convert.ToInt16 with the current culture; text such as
                            // "40000" is outside the short range and throws OverflowException, and
                            // non-numeric text throws FormatException.
                            XOffset = Convert.ToInt16(pxmlRead.Value);
                            break;
                        case "YOff":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            YOffset = Convert.ToInt16(pxmlRead.Value);
                            break;
                        case "ZOff":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            ZOffset = Convert.ToInt16(pxmlRead.Value);
                            break;
                        case "XGain":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            // Parsed with the invariant culture, as UserConfigData writes it.
                            XGain = Convert.ToSingle(pxmlRead.Value, CultureInfo.InvariantCulture);
                            break;
                        case "YGain":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            // Text such as "1.5" gives 1.5 whatever the local decimal separator
                            // is.
                            YGain = Convert.ToSingle(pxmlRead.Value, CultureInfo.InvariantCulture);
                            break;
                        case "Rotation":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            Rotation = Convert.ToSingle(pxmlRead.Value, CultureInfo.InvariantCulture);
                            break;
                        // Text variables go through the property setters, so they are re-encoded
                        // as ASCII bytes.
                        case "UserVar1":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            UserVar1 = pxmlRead.Value;
                            break;
                        case "UserVar2":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            UserVar2 = pxmlRead.Value;
                            break;
                        case "UserVar3":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            UserVar3 = pxmlRead.Value;
                            break;
                        case "UserVar4":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            UserVar4 = pxmlRead.Value;
                            break;
                        case "UserVar5":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            UserVar5 = pxmlRead.Value;
                            break;
                        case "UserVar6":
                            pxmlRead.Read();
                            if (pxmlRead.NodeType != XmlNodeType.Text)
                                break;
                            UserVar6 = pxmlRead.Value;
                            break;
                        // Unknown elements only advance one node, so their children are still
                        // visited and a known element nested inside them is still read.
                        default:
                            pxmlRead.Read();
                            break;
                    }
                }
                else if (!pxmlRead.Read())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same flow as the string overload, but without the empty-input check; the caller's
        /// StreamReader is handed straight to the XmlTextReader.
        /// </summary>
        public virtual void FromXML(StreamReader poData)
        {
            System.Xml.XmlTextReader oXmlRead = new System.Xml.XmlTextReader(poData);
            oXmlRead.XmlResolver = null;
            
            FromXML(oXmlRead);

            oXmlRead.Close();
        }
        #endregion
    }
}
