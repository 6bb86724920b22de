/*
 * Contract for writing an object as XML into a supplied writer or as a string, with separate
 * header and footer output.
 */
using System.Xml;

namespace CalriNo.CommonLib.Protocol
{
    public interface IBaseXmlWriter
    {
        void ToXML(XmlTextWriter poWrite, uint puiTabIndent);
        string ToXML(uint puiTabIndent);
        string ToXML();

        void ToXMLFooter(XmlTextWriter poWrite);
        string ToXMLFooter();

        string ToXMLHeader();
        void ToXMLHeader(XmlTextWriter poWrite);
    }
}
