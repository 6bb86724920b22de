/*
 * Loads lens calibration settings from XML into typed properties, starting from defaults set by
 * the constructor. The string and StreamReader overloads of FromXML wrap their input in an
 * XmlTextReader and pass it to the XmlTextReader overload. That overload walks the document
 * element by element and assigns each recognised element's text to the matching property. It
 * rejects a Data element whose type attribute differs from Type. Floats are parsed with a fixed
 * en-US culture, and Equals and GetHashCode cover the same eighteen values, while EqualsTable1 and
 * EqualsTable2 compare only one table's rotation, gains and offsets.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// Read the lens config file
    /// </summary>
    public class LensConfigReader : BaseConfig, IBaseXmlReader
    {
        public const uint Opcode = 2;

        /// <summary>
        /// Sets the values that remain when the XML leaves an element out; offsets, rotations,
        /// ZMode and CalibrateFlag are not set here and so stay at zero or false.
        /// </summary>
        public LensConfigReader()
        {
            // The false argument ignores user overrides of the en-US settings, so the float
            // parsing in FromXML always expects a dot as decimal separator, e.g. "1.25" reads as
            // 1.25 whatever the machine's own culture.
            usCulture = new System.Globalization.CultureInfo("en-US", false);

            m_strDefaultFileName = "LensConfig.xml";
            m_strType = "LensConfigData";
            m_strVersion = "1.0";

            // The name is held as UTF-16 bytes; LensName converts them back to ASCII on every
            // read.
            m_byteLensName = new UnicodeEncoding().GetBytes("Default");
            m_iKFactor = 500;
            m_iZKFactor = 500;
            m_iFocalLength = 163;
            m_iAperture = 15;

            m_fTable1XGain = 1;
            m_fTable1YGain = 1;
            m_fTable2XGain = 1;
            m_fTable2YGain = 1;
        }

        /// <summary>
        /// Get the version of the file
        /// </summary>
        public override string Version
        {
            get
            {
                return m_strVersion;
            }
        }

        /// <summary>
        /// Get the default filename
        /// </summary>
        public override string DefaultFileName
        {
            get
            {
                return m_strDefaultFileName;
            }
        }

        /// <summary>
        /// Static label for this config type, the same for every instance.
        /// </summary>
        public static string DisplayName
        {
            get
            {
                return m_strDisplayName;
            }
        }

        /// <summary>
        /// Decode the XML file
        /// </summary>
        /// <param name="poData"></param>
        public virtual void FromXML(StreamReader poData)
        {
            // Delegates all parsing to the XmlTextReader overload, then closes the reader it
            // created here.
            XmlTextReader reader = new XmlTextReader(poData);
            FromXML(reader);
            reader.Close();
        }

        /// <summary>
        /// An empty string returns at once and leaves every property at its current value;
        /// otherwise the text is parsed through a StringReader.
        /// </summary>
        public virtual void FromXML(string pstrData)
        {
            if (pstrData.Length == 0)
            {
                return;
            }

            StringReader strRead = new StringReader(pstrData);
            XmlTextReader reader = new XmlTextReader(strRead);

            FromXML(reader);

            reader.Close();
            strRead.Close();
        }

        /// <summary>
        /// Walks the reader forward with no depth tracking, so each known element name is matched
        /// wherever it appears in the tree. If the same element occurs twice, the later value
        /// overwrites the earlier one.
        /// </summary>
        public void FromXML(XmlTextReader pxmlRead)
        {
            string strRead;

            while (true)
            {
                // Skips text, end tags, whitespace, comments and declarations until the next start
                // tag; running out of nodes ends the parse, and this return is the only way out of
                // the outer loop other than an exception.
                while (pxmlRead.NodeType != XmlNodeType.Element)
                {
                    if (!pxmlRead.Read())
                    {
                        return;
                    }
                }

                switch (pxmlRead.Name)
                {
                    case "Data":
                        strRead = pxmlRead.GetAttribute("type");

                        // The type attribute must compare equal to Type, set to "LensConfigData"
                        // in the constructor, so a file written for another config type is
                        // rejected with FormatException instead of being read as a lens.
                        if (strRead.CompareTo(Type) != 0)
                        {
                            throw new FormatException("Parsing " + strRead + " when expecting " + Type);
                        }

                        // Moves off the Data start tag so the next pass reaches its first child
                        // element.
                        pxmlRead.Read();
                        break;
                    case "LensName":
                        // Each value element follows this pattern: Read moves to the child node
                        // and only a Text node is converted. An empty element such as <KFactor/>,
                        // or one whose next node is not text, leaves the property unchanged, and
                        // the reader stays on that node so an element found there is still handled
                        // on the next pass.
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        // The reader is left on the text node; the next pass skips it and the
                        // closing tag.
                        LensName = pxmlRead.Value;
                        break;
                    case "CalFlag":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        // Convert.ToBoolean accepts only "True" or "False" in any letter case;
                        // other text such as "1" throws FormatException.
                        CalibrateFlag = Convert.ToBoolean(pxmlRead.Value);
                        break;
                    case "KFactor":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        // Integers are parsed with the current culture; non-numeric text throws
                        // FormatException and values beyond the Int32 range throw
                        // OverflowException, ending the whole parse with the properties read
                        // before it already set.
                        KFactor = Convert.ToInt32(pxmlRead.Value);
                        break;
                    case "ZKFactor":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        ZKFactor = Convert.ToInt32(pxmlRead.Value);
                        break;
                    case "FocalLen":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        FocalLength = Convert.ToInt32(pxmlRead.Value);
                        break;
                    case "Aperture":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Aperture = Convert.ToInt32(pxmlRead.Value);
                        break;
                    case "ZMode":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        // Int16 limits apply here and to the four offsets: anything outside -32768
                        // to 32767, such as "40000", throws OverflowException.
                        ZMode = Convert.ToInt16(pxmlRead.Value);
                        break;
                    case "Tbl1XOff":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table1XOffset = Convert.ToInt16(pxmlRead.Value);
                        break;
                    case "Tbl1YOff":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table1YOffset = Convert.ToInt16(pxmlRead.Value);
                        break;
                    case "Tbl2XOff":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table2XOffset = Convert.ToInt16(pxmlRead.Value);
                        break;
                    case "Tbl2YOff":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table2YOffset = Convert.ToInt16(pxmlRead.Value);
                        break;
                    case "Tbl1XGain":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        // Gains and rotations go through the fixed en-US culture, so "0.5" gives
                        // 0.5f on any machine.
                        Table1XGain = Convert.ToSingle(pxmlRead.Value, usCulture);
                        break;
                    case "Tbl1YGain":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table1YGain = Convert.ToSingle(pxmlRead.Value, usCulture);
                        break;
                    case "Tbl2XGain":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table2XGain = Convert.ToSingle(pxmlRead.Value, usCulture);
                        break;
                    case "Tbl2YGain":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table2YGain = Convert.ToSingle(pxmlRead.Value, usCulture);
                        break;
                    case "Tbl1Rotation":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table1Rotation = Convert.ToSingle(pxmlRead.Value, usCulture);
                        break;
                    case "Tbl2Rotation":
                        pxmlRead.Read();
                        if (pxmlRead.NodeType != XmlNodeType.Text)
                        {
                            break;
                        }
                        Table2Rotation = Convert.ToSingle(pxmlRead.Value, usCulture);
                        break;
                    default:
                        // Unrecognised elements, including any root or wrapper element, are
                        // entered with one Read and contribute nothing themselves; their child
                        // elements are still matched on later passes.
                        pxmlRead.Read();
                        break;
                }
            }
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// plain LensConfigReader. Each value is then compared in turn and the first difference
        /// returns false; floats are compared exactly, with no tolerance.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;

            if (this.GetType() != obj.GetType())
                return false;

            LensConfigReader lens = (LensConfigReader)obj;

            if (Table1Rotation != lens.Table1Rotation)
                return false;

            if (Table2Rotation != lens.Table2Rotation)
                return false;

            if (Aperture != lens.Aperture)
                return false;

            if (ZMode != lens.ZMode)
                return false;

            if (CalibrateFlag != lens.CalibrateFlag)
                return false;

            if (Table1XGain != lens.Table1XGain)
                return false;

            if (Table1XOffset != lens.Table1XOffset)
                return false;

            if (Table1YGain != lens.Table1YGain)
                return false;

            if (Table1YOffset != lens.Table1YOffset)
                return false;

            if (FocalLength != lens.FocalLength)
                return false;

            if (KFactor != lens.KFactor)
                return false;

            // The name is compared through the ASCII view from LensName, so two names that decode
            // to the same ASCII text compare equal.
            if (LensName.CompareTo(lens.LensName) != 0)
                return false;

            if (Table2XGain != lens.Table2XGain)
                return false;

            if (Table2XOffset != lens.Table2XOffset)
                return false;

            if (Table2YGain != lens.Table2YGain)
                return false;

            if (Table2YOffset != lens.Table2YOffset)
                return false;

            // ServerName is not declared in this class; it is compared with CompareTo like the
            // name, where 0 means equal.
            if (ServerName.CompareTo(lens.ServerName) != 0)
                return false;

            if (ZKFactor != lens.ZKFactor)
                return false;

            return true;
        }

        /// <summary>
        /// Same type check as Equals, but only the five table 1 values decide the result: rotation,
        /// X and Y gain, X and Y offset. Name, factors and table 2 are ignored.
        /// </summary>
        public bool EqualsTable1(Object obj)
        {
            if (obj == null)
                return false;

            if (this.GetType() != obj.GetType())
                return false;

            LensConfigReader lens = (LensConfigReader)obj;

            if (Table1Rotation != lens.Table1Rotation)
                return false;

            if (Table1XGain != lens.Table1XGain)
                return false;

            if (Table1XOffset != lens.Table1XOffset)
                return false;

            if (Table1YGain != lens.Table1YGain)
                return false;

            if (Table1YOffset != lens.Table1YOffset)
                return false;

            return true;
        }

        /// <summary>
        /// Mirror of EqualsTable1 for the five table 2 values.
        /// </summary>
        public bool EqualsTable2(Object obj)
        {
            if (obj == null)
                return false;

            if (this.GetType() != obj.GetType())
                return false;

            LensConfigReader lens = (LensConfigReader)obj;

            if (Table2Rotation != lens.Table2Rotation)
                return false;

            if (Table2XGain != lens.Table2XGain)
                return false;

            if (Table2XOffset != lens.Table2XOffset)
                return false;

            if (Table2YGain != lens.Table2YGain)
                return false;

            if (Table2YOffset != lens.Table2YOffset)
                return false;

            return true;
        }


        /// <summary>
        /// Get the type for the file
        /// </summary>
        public override string Type
        {
            get
            {
                return m_strType;
            }
        }

        public string LensName
        {
            get
            {
                // Encoding.Convert maps each UTF-16 character to one ASCII byte, and characters
                // outside ASCII become '?', e.g. "Lens-é" yields "Lens-?".
                byte[] byteOut = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, m_byteLensName);
                // Only the first ValueLength(0, Length, ASCII) bytes are decoded; that extension
                // method from CalriNo.CommonLib.Extension decides where the returned name ends.
                return System.Text.Encoding.ASCII.GetString(byteOut, 0, byteOut.ValueLength(0, byteOut.Length, System.Text.Encoding.ASCII));
            }
            set
            {
                // Replaces the stored array with the new name's UTF-16 bytes; a null value throws
                // ArgumentNullException from GetBytes.
                m_byteLensName = new UnicodeEncoding().GetBytes(value);
            }
        }

        public int KFactor
        {
            set
            {
                m_iKFactor = value;
            }
            get
            {
                return m_iKFactor;
            }
        }

        public int ZKFactor
        {
            set
            {
                m_iZKFactor = value;
            }
            get
            {
                return m_iZKFactor;
            }
        }

        public int FocalLength
        {
            set
            {
                m_iFocalLength = value;
            }
            get
            {
                return m_iFocalLength;
            }
        }

        public int Aperture
        {
            set
            {
                m_iAperture = value;
            }
            get
            {
                return m_iAperture;
            }
        }

        public short ZMode
        {
            set
            {
                m_sZMode = value;
            }
            get
            {
                return m_sZMode;
            }
        }

        public bool CalibrateFlag
        {
            set
            {
                m_bCalibrateFlag = value;
            }
            get
            {
                return m_bCalibrateFlag;
            }
        }

        public float Table1XGain
        {
            set
            {
                m_fTable1XGain = value;
            }
            get
            {
                return m_fTable1XGain;
            }
        }

        public float Table1YGain
        {
            set
            {
                m_fTable1YGain = value;
            }
            get
            {
                return m_fTable1YGain;
            }
        }

        public float Table2XGain
        {
            set
            {
                m_fTable2XGain = value;
            }
            get
            {
                return m_fTable2XGain;
            }
        }

        public float Table2YGain
        {
            set
            {
                m_fTable2YGain = value;
            }
            get
            {
                return m_fTable2YGain;
            }
        }

        public short Table1XOffset
        {
            set
            {
                m_sTable1XOffset= value;
            }
            get
            {
                return m_sTable1XOffset;
            }
        }

        public short Table1YOffset
        {
            set
            {
                m_sTable1YOffset = value;
            }
            get
            {
                return m_sTable1YOffset;
            }
        }

        public short Table2XOffset
        {
            set
            {
                m_sTable2XOffset = value;
            }
            get
            {
                return m_sTable2XOffset;
            }
        }

        public short Table2YOffset
        {
            set
            {
                m_sTable2YOffset = value;
            }
            get
            {
                return m_sTable2YOffset;
            }
        }

        public float Table1Rotation
        {
            set
            {
                m_fTable1Rotation = value;
            }
            get
            {
                return m_fTable1Rotation;
            }
        }

        public float Table2Rotation
        {
            set
            {
                m_fTable2Rotation = value;
            }
            get
            {
                return m_fTable2Rotation;
            }
        }

        /// <summary>
        /// Combines the same eighteen values that Equals compares: starting at 17, each step
        /// multiplies by 37 and adds one value's hash, so after the first step the hash is 629 plus
        /// the hash of Table1Rotation. Term order matters, since each earlier term is multiplied by
        /// 37 again at every later step.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            hash = 37 * hash + Table1Rotation.GetHashCode();
            hash = 37 * hash + Table2Rotation.GetHashCode();
            hash = 37 * hash + Aperture.GetHashCode();
            hash = 37 * hash + ZMode.GetHashCode();
            hash = 37 * hash + CalibrateFlag.GetHashCode();
            hash = 37 * hash + Table1XGain.GetHashCode();
            hash = 37 * hash + Table1XOffset.GetHashCode();
            hash = 37 * hash + Table1YGain.GetHashCode();
            hash = 37 * hash + Table1YOffset.GetHashCode();
            hash = 37 * hash + FocalLength.GetHashCode();
            hash = 37 * hash + KFactor.GetHashCode();
            hash = 37 * hash + LensName.GetHashCode();
            hash = 37 * hash + Table2XGain.GetHashCode();
            hash = 37 * hash + Table2XOffset.GetHashCode();
            hash = 37 * hash + Table2YGain.GetHashCode();
            hash = 37 * hash + Table2YOffset.GetHashCode();
            hash = 37 * hash + ServerName.GetHashCode();
            hash = 37 * hash + ZKFactor.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Raw UTF-16 name bytes, protected so derived classes can reach them; LensName is the
        /// string view.
        /// </summary>
        protected byte[] m_byteLensName;
        private int m_iKFactor;
        private int m_iFocalLength;
        private int m_iAperture;
        private short m_sZMode;
        private bool m_bCalibrateFlag;
        /// <summary>
        /// The four gain fields start at 1 from the constructor; the other numeric fields start at
        /// 0.
        /// </summary>
        private float m_fTable1XGain;
        private float m_fTable1YGain;
        private float m_fTable2XGain;
        private float m_fTable2YGain;
        private short m_sTable1XOffset;
        private short m_sTable1YOffset;
        private short m_sTable2XOffset;
        private short m_sTable2YOffset;
        private float m_fTable1Rotation;
        private float m_fTable2Rotation;
        private int m_iZKFactor;
        /// <summary>
        /// Set once in the constructor and returned by DefaultFileName, Version and Type.
        /// </summary>
        private string m_strDefaultFileName;
        private string m_strVersion;
        private string m_strType;
        private static readonly string m_strDisplayName = "Lens Configuration";
        /// <summary>
        /// Fixed en-US culture, used only for the float conversions in FromXML.
        /// </summary>
        private System.Globalization.CultureInfo usCulture;
    }
    
}
