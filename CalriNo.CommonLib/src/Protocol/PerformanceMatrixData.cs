/*
 * Holds laser power, power compensation, mark speed, period and pulse width percentages, plus
 * field orientation and X, Y, Z offsets, and converts them to and from XML. Reading starts at the
 * string or stream overloads, which wrap the input in an XmlTextReader with no resolver and hand
 * it to the reader overload. That overload walks the elements and sets the property whose element
 * name it knows. Writing emits one child element per value with hand-built indentation, while the
 * string, header and footer forms delegate to XmlHelper. Doubles are parsed and formatted with a
 * fixed en-US culture, so the decimal separator is a period whatever the machine's locale.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// Element names in FromXML and ToXML must match exactly; renaming one side loses that value on
    /// a round trip.
    /// </summary>
    public class PerformanceMatrixData : BaseConfig, IBaseXmlReader, IBaseXmlWriter
    {

        public const uint Opcode = 16;

        //Configuration Info Variables
        private ushort m_Orientation;
		private double m_dLaserPower;
		private double m_dLaserPowerComp;
		private double m_dMarkSpeed;
		private double m_dPeriod;
		private double m_dPulseWidth;
		private string m_strDefaultFileName;

		private readonly static string m_strDisplayName;
		private string m_strType;

		private string m_strVersion;
		private Int16 m_sXOffset;
		private Int16 m_sYOffset;
		private Int16 m_sZOffset;

    private CultureInfo usCulture;

		public PerformanceMatrixData()
		{
			// The false argument ignores user overrides of the regional settings, so "1.5" always
			// reads as one and a half and is written back the same way.
			usCulture = new CultureInfo("en-US", false);
			m_strDefaultFileName = "GlobalConfig.xml";

			m_strVersion = "1.0";
			// Percentages start at 1.0, while the offsets and orientation keep their field default
			// of zero.
			m_dMarkSpeed = 1.0;
			m_dLaserPower = 1.0;
			m_dLaserPowerComp = 1.0;
			m_dPulseWidth = 1.0;
			m_dPeriod = 1.0;

			// Returned by Type and passed with Version "1.0" to the header writer.
			m_strType = "PerformanceMatrixData";
		}//PerformanceMatrixData()

		static PerformanceMatrixData()
		{
			m_strDisplayName = "Performance Matrix Information";
		}

		// ------------------------------ BaseFile -----------------------------
		public override string DefaultFileName { get { return m_strDefaultFileName; } }

		// ------------------------------ BaseConfig ----------------------------
		public static string DisplayName { get { return m_strDisplayName; } }
		/// <summary>
		/// FieldOrientation is neither read nor written by the XML methods, so FromXML keeps its
		/// current value and ToXML does not save it.
		/// </summary>
		public ushort FieldOrientation { get { return m_Orientation; } set { m_Orientation = value; } }
		public double LaserPowerCompPercent { get { return m_dLaserPowerComp; } set { m_dLaserPowerComp = value; } }
		public double LaserPowerPercent { get { return m_dLaserPower; } set { m_dLaserPower = value; } }
		public double MarkSpeedPercent { get { return m_dMarkSpeed; } set { m_dMarkSpeed = value; } }
		public double PeriodPercent { get { return m_dPeriod; } set { m_dPeriod = value; } }
		public double PulseWidthPercent { get { return m_dPulseWidth; } set { m_dPulseWidth = value; } }
		public override string Type { get { return m_strType; } }
		public override string Version { get { return m_strVersion; } }
		public Int16 XOffset { get { return m_sXOffset; } set { m_sXOffset = value; } }
		public Int16 YOffset { get { return m_sYOffset; } set { m_sYOffset = value; } }
		public Int16 ZOffset { get { return m_sZOffset; } set { m_sZOffset = value; } }

		#region IBaseXmlReader Members

		/// <summary>
		/// Elements are read in any order, and a value whose element is missing keeps its current
		/// value, since nothing is reset first. Text that does not parse throws FormatException,
		/// and "40000" for an offset throws OverflowException. Values set before the failing
		/// element stay changed.
		/// </summary>
		public void FromXML(XmlTextReader pxmlRead)
		{
            Dictionary<string, int> dictCodes = null;
            string strElementName;
            // When the reader already sits on an element, that element is handled without another
            // Read. For example, after an empty <MarkSpeed/>, the Read in its case can land on the
            // next element, and continue then handles it instead of skipping it. The loop ends
            // when Read finds no more input.
            while (pxmlRead.NodeType == XmlNodeType.Element || pxmlRead.Read()) {
                if (pxmlRead.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if ((strElementName = pxmlRead.Name) != null)
                {
                    if (dictCodes == null)
                    {
                        // Built on the first named element and reused for the rest of the call.
                        dictCodes = new Dictionary<string, int>(8);
                        dictCodes.Add("MarkSpeed", 0);
                        dictCodes.Add("XOffset", 1);
                        dictCodes.Add("YOffset", 2);
                        dictCodes.Add("ZOffset", 3);
                        dictCodes.Add("LaserPower", 4);
                        dictCodes.Add("LaserPowerComp", 5);
                        dictCodes.Add("PulseWidth", 6);
                        dictCodes.Add("Period", 7);
                    }
                    int iElementId;
                    // An unknown element, such as the enclosing header element, falls through to
                    // the Read below, which steps into its children.
                    if (dictCodes.TryGetValue(strElementName, out iElementId))
                    {
                        switch (iElementId)
                        {
                            case 0:  // MarkSpeed
                                // Moves onto the element's text. For <MarkSpeed>2.5</MarkSpeed>
                                // this is the Text node "2.5", which sets MarkSpeedPercent to 2.5.
                                // The loop then reads past the end tag.
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                MarkSpeedPercent = Convert.ToDouble(pxmlRead.Value, this.usCulture);
                                break;
                            case 1:  // XOffset
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                XOffset = Convert.ToInt16(pxmlRead.Value);
                                break;
                            case 2:  // YOffset
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                YOffset = Convert.ToInt16(pxmlRead.Value);
                                break;
                            case 3:  // ZOffset
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                ZOffset = Convert.ToInt16(pxmlRead.Value);
                                break;
                            case 4:  // LaserPower
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                LaserPowerPercent = Convert.ToDouble(pxmlRead.Value, this.usCulture);
                                break;
                            case 5:  // LaserPowerComp
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                LaserPowerCompPercent = Convert.ToDouble(pxmlRead.Value, this.usCulture);
                                break;
                            case 6:  // PulseWidth
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                PulseWidthPercent = Convert.ToDouble(pxmlRead.Value, this.usCulture);
                                break;
                            case 7:  // Period
                                pxmlRead.Read();
                                if (pxmlRead.NodeType != XmlNodeType.Text) { continue; }
                                PeriodPercent = Convert.ToDouble(pxmlRead.Value, this.usCulture);
                                break;
                            default:
                                pxmlRead.Read();
                                break;
                        }
                        // Skips the final Read, so a node that a case has landed on is checked by
                        // the loop condition.
                        continue;
                    }
                }
                pxmlRead.Read();
            }
		}

		public virtual void FromXML(string pstrData)
		{
			// An empty string leaves every value unchanged. A null string throws
			// NullReferenceException here.
			if( pstrData.Length == 0 )
				return;

            System.IO.StringReader poIn = new System.IO.StringReader(pstrData);
            System.Xml.XmlTextReader pxmlRead = new System.Xml.XmlTextReader(poIn);
            // With no resolver, external DTDs and entities are not fetched while parsing.
            pxmlRead.XmlResolver = null;

			FromXML(pxmlRead);

			pxmlRead.Close();
            poIn.Close();
		}

		public virtual void FromXML(System.IO.StreamReader poData)
		{
            System.Xml.XmlTextReader pxmlRead = new System.Xml.XmlTextReader(poData);
            pxmlRead.XmlResolver = null;

			FromXML(pxmlRead);

			pxmlRead.Close();
		}

		#endregion

		#region IBaseXmlWriter Members

		/// <summary>
		/// Writes only the child elements, not the enclosing element. Each one is preceded by a
		/// line break, the indent and one tab, and a final line break and indent put the closing
		/// tag in line with the opening tag. For example, LaserPowerPercent 0.75 is written as
		/// &lt;LaserPower&gt;0.75&lt;/LaserPower&gt;. The write order differs from the order of the
		/// reader's table, which does not matter because the reader matches elements by name.
		/// </summary>
		public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
		{
			string strIndent = XmlHelper.Indent(puiTabIndent);

			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("LaserPower", LaserPowerPercent.ToString(usCulture) );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("LaserPowerComp", LaserPowerCompPercent.ToString(usCulture) );

			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("Period", PeriodPercent.ToString(usCulture) );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("PulseWidth", PulseWidthPercent.ToString(usCulture) );

			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("MarkSpeed", MarkSpeedPercent.ToString(usCulture) );

			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("XOffset", XOffset.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("YOffset", YOffset.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent + "\t" );
			poWrite.WriteElementString("ZOffset", ZOffset.ToString() );
			poWrite.WriteWhitespace( "\r\n" + strIndent );
		}//ToXML(...)

		public virtual string ToXML(uint puiTabIndent)
		{
			// Top-level serialization goes through XmlHelper, which receives this object together
			// with the indent.
			return XmlHelper.ToXML(this, puiTabIndent, false);
		}

		public virtual string ToXML()
		{
			return XmlHelper.ToXML(this, 0, false);
		}

		public virtual string ToXMLFooter()
		{
			return XmlHelper.ToXMLFooter(this);
		}

		public virtual void ToXMLFooter(XmlTextWriter poWrite)
		{
			XmlHelper.ToXMLFooter(poWrite);
		}

		public virtual string ToXMLHeader()
		{
			return XmlHelper.ToXMLHeader(this);
		}

		public virtual void ToXMLHeader(XmlTextWriter poWrite)
		{
			// The header carries this object's Type and Version, so the element written identifies
			// the data as PerformanceMatrixData version 1.0.
			XmlHelper.ToXMLHeader(poWrite, Type, Version);
		}

		#endregion

	}//public class PerformanceMatrixData : BaseConfig, IBaseXmlReader, IBaseXmlWriter
}//namespace CalriNo.CommonLib.Protocol
