/*
 * Holds which transforms and correction tables an update should apply, as flag enums that default
 * to all set, and fills them from an XML string, an XmlTextReader or a StreamReader, all of which
 * end in the same reader loop.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Summary description for AtUpdateCorrInfo.
	/// </summary>
	[XmlRoot("UpdateCorrInfo")]
	public class AtUpdateCorrInfo : IBaseXmlReader
	{
		#region members

		TransformType	m_eApplyTransforms;
		TableType		m_eApplyTable;

		#endregion members

		public AtUpdateCorrInfo() : base()
		{
			m_eApplyTransforms = TransformType.Rotation | TransformType.Offset | TransformType.Gain;
			m_eApplyTable	   = TableType.Correction1 | TableType.Correction2;
		}

		#region Types

		public enum TransformType : int
		{
			Rotation	= 0x0001,
			Offset		= 0x0002,
			Gain		= 0x0004
		}

		public enum TableType : int
		{
			Correction1		= 0x0001,
			Correction2		= 0x0002
		}

		#endregion Types

		#region Properties

		public TableType ApplyTable
		{
			get 
			{
				return m_eApplyTable;
			}
			set
			{
				m_eApplyTable = value;
			}
		}

		public TransformType ApplyTransforms
		{	get
			{	return m_eApplyTransforms;
			}

			set
			{	m_eApplyTransforms = value;
			}
		}

		public virtual string Type
		{	get
			{	return null;
			}
		}

		#endregion Properties

		/// <summary>
		/// Only the two exact names map; any other text, including a combined value, falls back to
		/// Correction1.
		/// </summary>
		protected TableType ConvertTableType(string pstrValue)
		{	switch(pstrValue)
			{	case "Correction1":	return TableType.Correction1;
				case "Correction2":	return TableType.Correction2;
			}
			return TableType.Correction1;
		}

		#region File and Xml Reading and Writing

		public virtual void FromXML(string pstrData)
		{
			// An empty string returns at once and keeps the constructor's defaults.
			if (pstrData.Length == 0)
				return;
			
			StringReader	textRead = new StringReader(pstrData);
			XmlTextReader	xmlRead = new XmlTextReader(textRead);
			// A null XmlResolver keeps the reader from fetching external resources such as a DTD.
			xmlRead.XmlResolver = null;
			FromXML(xmlRead);
			xmlRead.Close();
			textRead.Close();
		}

		public void FromXML(XmlTextReader pxmlRead)
		{
			// Runs until Read returns false. On a known element it steps once into its content, so
			// the next pass sees the text node and moves past it; an element whose content is not
			// text is handled on the next pass instead.
			while(true)
			{
				if(pxmlRead.NodeType == XmlNodeType.Element)
				{
					switch(pxmlRead.Name)
					{
						case "ApplyTransforms":
						{
							pxmlRead.Read();
							if(pxmlRead.NodeType == XmlNodeType.Text)
							{
								// The integer is cast as stored, so "5" yields Rotation | Gain;
								// non-numeric text makes Convert.ToInt32 throw.
								ApplyTransforms = (TransformType)Convert.ToInt32(pxmlRead.Value);
							}
							break;
						}
						case "ApplyTable":
						{	pxmlRead.Read();
							if(pxmlRead.NodeType == XmlNodeType.Text)
							{	ApplyTable = ConvertTableType(pxmlRead.Value);
							}
							break;
						}
						default:
						{
							// Unknown elements only advance one node, so nested content is still
							// scanned and a nested ApplyTable is still read.
							pxmlRead.Read();
							break;
						}
					}
				}
				else
				{
					if(!pxmlRead.Read())
						break;
				}
			}
		}
		
		void IBaseXmlReader.FromXML(StreamReader poData)
		{
			XmlTextReader	xmlRead = new XmlTextReader(poData);
			xmlRead.XmlResolver = null;
			FromXML(xmlRead);
			xmlRead.Close();
		}

		#endregion File and Xml Reading and Writing
	}
}
