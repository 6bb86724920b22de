/*
 * Adds value comparison and XML writing to the correction table from CorrTableReader. Equals and
 * GetHashCode both walk the points by index through the indexer and use X, Y and Z. The string
 * overloads hand this object to XmlHelper, which calls back into the header, body and footer
 * writers here, and the body writes CorrectOffsets as three comma-separated per-axis lists.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Summary description for CorrTableData.
	/// </summary>
	public class CorrTableData : CorrTableReader, IBaseXmlWriter
	{	public CorrTableData() : base()
		{}

		#region Properties

		public virtual string FileExtension
		{	get
			{	return null;
			}
		}
		#endregion Properties

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			// The exact runtime type must match, so a subclass instance never equals a plain
			// CorrTableData.
			if (this.GetType() != obj.GetType())
				return false;

			Point3D pt3DThis;
			Point3D pt3DThat;

			CorrTableData ThatTable = obj as CorrTableData;
			if (ThatTable == null)
				return false;

			// Points are compared by index for this table's TotalPoints, using exact double
			// comparison.
			for (int i=0; i<this.TotalPoints; i++)
			{	pt3DThis = this[i] as Point3D;
				pt3DThat = ThatTable[i] as Point3D;

				if(pt3DThis.X != pt3DThat.X ||
					pt3DThis.Y != pt3DThat.Y ||
					pt3DThis.Z != pt3DThat.Z)
				{
					return false;
				}

			}

			return true;
		}
		
		public virtual void FromFile(string pstrFileName)
		{
		}

		public override int GetHashCode()
		{
			// Each coordinate is folded in as hash = 37 * hash + h; e.g. one point gives ((17 * 37
			// + hX) * 37 + hY) * 37 + hZ, and overflow wraps under the default unchecked
			// arithmetic.
			int nHash = 17;
			Point3D pt3D;

			for(int i=0; i<this.TotalPoints; i++)
			{	pt3D = this[i] as Point3D;
				nHash = 37 * nHash + pt3D.X.GetHashCode();
				nHash = 37 * nHash + pt3D.Y.GetHashCode();
				nHash = 37 * nHash + pt3D.Z.GetHashCode();
			}

			return nHash;
		}

		public virtual string ToXML()
		{
			// Indent 0 and fragment false, so the string includes the Data header and the closing
			// footer.
			return XmlHelper.ToXML(this, 0, false);
		}

		public virtual string ToXML(uint puiTabIndent)
		{
			return XmlHelper.ToXML(this, puiTabIndent, false);
		}

		/// <summary>
		/// Writes three parallel comma-separated lists, one per axis, in the same point order, e.g.
		/// offsets (1,2,3) and (4,5,6) give x-axis "1,4", y-axis "2,5", z-axis "3,6", with
		/// invariant-culture numbers.
		/// </summary>
		public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
		{
			string	strIndent = XmlHelper.Indent(puiTabIndent);

			// Each axis element starts on a new line at the indent plus one tab; the last
			// whitespace uses the base indent so the footer's end tag lines up.
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

			StringBuilder	xDelimitedString = new StringBuilder();
			foreach(Point3D ptOffset in this.CorrectOffsets)
			{	if(xDelimitedString.Length != 0)
					xDelimitedString.Append("," + ptOffset.X.ToString(CultureInfo.InvariantCulture));
				else
					xDelimitedString.Append(ptOffset.X.ToString(CultureInfo.InvariantCulture));
			}

			poWrite.WriteElementString("x-axis", xDelimitedString.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

			StringBuilder	yDelimitedString = new StringBuilder();
			foreach(Point3D ptOffset in this.CorrectOffsets)
			{	if(yDelimitedString.Length != 0)
					yDelimitedString.Append("," + ptOffset.Y.ToString(CultureInfo.InvariantCulture));
				else
					yDelimitedString.Append(ptOffset.Y.ToString(CultureInfo.InvariantCulture));
			}
			poWrite.WriteElementString("y-axis", yDelimitedString.ToString());

			poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

			StringBuilder	zDelimitedString = new StringBuilder();
			foreach(Point3D ptOffset in this.CorrectOffsets)
			{	if(zDelimitedString.Length != 0)
					zDelimitedString.Append("," + ptOffset.Z.ToString(CultureInfo.InvariantCulture));
				else
					zDelimitedString.Append(ptOffset.Z.ToString(CultureInfo.InvariantCulture));
			}

			poWrite.WriteElementString("z-axis", zDelimitedString.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent);
		}

		public virtual string ToXMLFooter()
		{
			return XmlHelper.ToXMLFooter(this);
		}

		public virtual void ToXMLFooter(XmlTextWriter poWrite)
		{
			XmlHelper.ToXMLFooter(poWrite);
		}

		public virtual void ToXMLHeader(XmlTextWriter poWrite)
		{
			// Type and Version fill the type and rev attributes of the Data element, which
			// IdentifyReader reads back through the type attribute.
			XmlHelper.ToXMLHeader(poWrite, Type, Version);
		}

		public virtual string ToXMLHeader()
		{
			return XmlHelper.ToXMLHeader(this);
		}

	}
}
