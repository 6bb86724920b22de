/*
 * Contract for objects that expose a type name and load their state from XML.
 */
using System;
using System.IO;

namespace CalriNo.CommonLib.Protocol
{
    public interface IBaseXmlReader
    {
        string Type { get; }

        void FromXML(StreamReader poData);
        void FromXML(string pstrData);
    }
}
