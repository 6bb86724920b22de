using System;
using System.IO;
using System.Xml;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Summary description for IdentifyReader.
	/// </summary>
	public class IdentifyReader
	{
		/// <summary>
		/// Constructor for the IdentifyReader class
		/// </summary>
		public IdentifyReader()
		{}

		/// <summary>
		///     Returns the proper configuration object from an xml file
		/// </summary>
		/// <returns append="">a BaseConfig object</returns>
		private static BaseConfig IdentifyConfiguration(XmlTextReader pxmlRead)
		{
			while(pxmlRead.Read())
			{
				if(pxmlRead.NodeType != XmlNodeType.Element)
					continue;
				if(pxmlRead.Name != "Data")
					continue;
				
				string	sType = pxmlRead.GetAttribute("type");
				// A Data element without a type attribute is skipped and the scan continues to the
				// next Data element.
				if(!string.IsNullOrEmpty(sType))
				{
					// Each candidate type is instantiated only to read its Type string; the
					// comparison is ordinal and case-sensitive.
					if(sType.CompareTo(new AdminConfigData().Type) == 0)
					{
						return new AdminConfigData();
					}
					else if(sType.CompareTo(new ControlConfigReader().Type) == 0)
					{
						return new ControlConfigReader();
					}
					else if(sType.CompareTo(new LaserConfigReader().Type) == 0)
					{
						return new LaserConfigReader();
					}
					else if(sType.CompareTo(new LensConfigReader().Type) == 0)
					{
						return new LensConfigReader();
					}
					else if(sType.CompareTo(new CorrTableReader().Type) == 0)
					{
						return new CorrTableReader();
					}
					else if(sType.CompareTo(new UserConfigReader().Type) == 0)
					{
						return new UserConfigReader();
					}
					else if(sType.CompareTo(new PerformanceMatrixData().Type) == 0)
					{
						return new PerformanceMatrixData();
					}
					else
					{
						return null;
					}
				}
			}
			return null;
		}

		/// <summary>
		///     Read through a string of data and properly identify the data that is inside
		/// </summary>
		/// <param name="pstrData">string containing the XML data</param>
		/// <returns>BaseConfig object representing the correct type of data that was identified</returns>
		public static BaseConfig IdentifyConfigurationData(string pstrData)
		{
			StringReader	textRead = new StringReader(pstrData);
			XmlTextReader	xmlRead = new XmlTextReader(textRead);
			xmlRead.XmlResolver = null;
			// Identification and loading are separate passes: the string is parsed once to pick
			// the type and then again in full by FromXML.
			BaseConfig		obj = IdentifyConfiguration(xmlRead);
			
			xmlRead.Close();
			textRead.Close();

			if(obj != null)
				((IBaseXmlReader) obj).FromXML(pstrData);
			return obj;
		}
		  
		
		/// <summary>
		///     Read through the specified file and properly identify the data that is inside
		/// </summary>
		/// <param name="pstrFilename">string containing the filename and path to be read</param>
		/// <returns>BaseConfig object representing the correct type of data that was identified</returns>
		public static BaseConfig IdentifyConfigurationFile(string pstrFilename)
		{
			// A missing file yields null rather than an exception.
			if(!File.Exists(pstrFilename))
				return null;

			StreamReader textRead = new StreamReader(pstrFilename);
			XmlTextReader xmlRead = new XmlTextReader(textRead);
			xmlRead.XmlResolver = null;
			BaseConfig obj = IdentifyConfiguration(xmlRead);
			xmlRead.Close();
			textRead.Close();

			if(obj != null)
			{
				textRead = new StreamReader(pstrFilename);
				((IBaseXmlReader) obj).FromXML(textRead);
				textRead.Close();
			}

			return obj;
		}

	}
}
