#region Variable Descriptions
// Public
// static readonly int ID				:: ID of the command
// 
// Protected
// ArrayList m_lstFilenames			:: Filenames of the files requested for download
#endregion
using System;
using System.Collections;
using System.Text;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol {
	/// <summary>
	/// Parses a download request packet: a 4-byte ID, a length-prefixed ASCII info string, then
	/// length-prefixed file names to the end of the packet.
	/// </summary>
	public partial class AtUpdateReader {

#region Variables

		public static readonly int ID = (int)PriorityIDs.Update;

		protected ArrayList m_lstFilenames = new ArrayList();
		protected string m_strAdditionalInfo = "";
	#endregion

	#region Constructors

		public AtUpdateReader() {
		}

		public AtUpdateReader(byte [] pbyteData) {
			// Start at 4 because the first 4 bytes are the ID
			int iIndex = 4;

			// 4 bytes give the length of the additional info.
			int iTemp = BitConverter.ToInt32 (pbyteData, iIndex);
			iIndex += 4;
			// Rejects negative lengths and lengths past the packet end before decoding, so a bad
			// length raises a FormatException instead of reading out of range.
			if (iTemp < 0 || iTemp > pbyteData.Length - iIndex) {
				throw new FormatException("Additional info length " + iTemp + " exceeds the packet size");
			}

			// Read Additional Info into a string
			if (iTemp > 0) {
				AdditionalInfo = Encoding.ASCII.GetString(pbyteData, iIndex, iTemp);
				iIndex += iTemp;
			}

			// Read in file name(s)
			while (iIndex < pbyteData.Length) {
				iTemp = BitConverter.ToInt32 (pbyteData, iIndex);
				iIndex += 4;
				if (iTemp < 0 || iTemp > pbyteData.Length - iIndex) {
					throw new FormatException("File name length " + iTemp + " exceeds the packet size");
				}
				string strFilePath = Encoding.ASCII.GetString(pbyteData, iIndex, iTemp);
				iIndex += iTemp;

				// Add to the file name array
				if (strFilePath.Length > 0) {
					m_lstFilenames.Add (strFilePath);
				}
			}
		}

#endregion


		public string AdditionalInfo {
			get {
				return(m_strAdditionalInfo);
			}
			set {
				m_strAdditionalInfo = value;
			}
		}

		public ArrayList FileNames {
			get {
				return(m_lstFilenames);
			}
		}
	}
}
