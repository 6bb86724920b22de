using System.IO;
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Summary description for XmlHelper.
	/// </summary>
	public class XmlHelper
	{
		public XmlHelper()
		{}

		/// <summary>
		///     Calculates the numbers of tabs needed to be in the specified indent
		/// </summary>
		/// <param name="puiTabIndent">number of tabs to be placed in indent</param>
		/// <returns></returns>
		public static string Indent(uint puiTabIndent)
		{
			uint i;
			string strIndent = "";
			for(i=0; i<puiTabIndent; i++)
				strIndent += "\t";
			return strIndent;
		}

		public static string ToXML(object poWriter)
		{
			return ToXML(poWriter, 0, false);
		}

		public static string ToXML(object poWriter, uint puiTabIndent)
		{
			return ToXML(poWriter, puiTabIndent, false);
		}

		/// <summary>
		/// With bFragment false the output is a complete document with header and footer around the
		/// body; poWriter must implement IBaseXmlWriter.
		/// </summary>
		public static string ToXML(object poWriter, uint puiTabIndent, bool bFragment)
		{
			if(poWriter == null)
				return "";

			IBaseXmlWriter	obj = poWriter as IBaseXmlWriter;
			StringWriter	textWrite = new StringWriter();
			XmlTextWriter	xmlWrite = new XmlTextWriter(textWrite);

			if(!bFragment)
			{
				obj.ToXMLHeader(xmlWrite);
			}
			obj.ToXML(xmlWrite, puiTabIndent);
			if(!bFragment)
			{
				obj.ToXMLFooter(xmlWrite);
			}
			// The writer is closed before reading the text so all buffered output is flushed into
			// the string.
			xmlWrite.Close();
			textWrite.Close();
			return textWrite.ToString();
		}

		/// <summary>
		/// Closes the Data element opened by ToXMLHeader and then the document, so it must pair
		/// with that header on the same writer.
		/// </summary>
		public static void ToXMLFooter(XmlTextWriter poWrite)
		{
			poWrite.WriteEndElement();
			poWrite.WriteEndDocument();
		}

		public static string ToXMLFooter(object poWriter)
		{
			if(poWriter == null)
				return "";

			IBaseXmlWriter	obj = poWriter as IBaseXmlWriter;
			StringWriter	textWrite = new StringWriter();
			XmlTextWriter	xmlWrite = new XmlTextWriter(textWrite);
			obj.ToXMLFooter(xmlWrite);
			xmlWrite.Close();
			textWrite.Close();
			return textWrite.ToString();
		}

		/// <summary>
		///     Places the proper header tags used in all xml representation of SMP classes
		/// </summary>
		/// <param name="poWrite">XmlTextWriter to receive the tags</param>
		/// <param name="strObjectType">object type of the XML Data object</param>
		/// <param name="strRevision">software revision that generated the XML Data object</param>
		public static void ToXMLHeader(XmlTextWriter poWrite, string strObjectType, string strRevision)
		{
			// Every object is wrapped in a Data element whose type attribute is what
			// IdentifyReader matches on when loading.
			poWrite.WriteStartDocument();
			poWrite.WriteWhitespace("\r\n");
			poWrite.WriteStartElement("Data");
			poWrite.WriteAttributeString("type", strObjectType);
			poWrite.WriteAttributeString("rev", strRevision);
		}

		
		/// <summary>
		///     Retrieves a string reprsentation of the proper header tags used in all xml representation 
		///     of SMP classes
		/// </summary>
		/// <param name="poWriter">an object implementing the IBaseXmlWriter Interface</param>
		/// <returns>properly formatted string</returns>
		public static string ToXMLHeader(object poWriter)
		{
			IBaseXmlWriter	obj = poWriter as IBaseXmlWriter;
			if(poWriter == null)
				return "";

			StringWriter	textWrite = new StringWriter();
			XmlTextWriter	xmlWrite = new XmlTextWriter(textWrite);
			obj.ToXMLHeader(xmlWrite);
			xmlWrite.Close();
			textWrite.Close();
			return textWrite.ToString();
		}

	}
}
