/*
 * Builds an update packet on top of AtUpdateReader's state: Add queues filenames in the shared
 * list, and ToBytes writes the ID, then the additional info and each filename as length-prefixed
 * ASCII, the same layout after the ID that FromBytes parses.
 */
using System;
using System.Text;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Summary description for AtUpdate.
	/// </summary>
	public class AtUpdate : AtUpdateReader
	{	public AtUpdate()
		{}

		public void Add(string pstrFilename)
		{	m_lstFilenames.Add(pstrFilename);
		}

		public byte[] ToBytes()
		{	int	nSize = 8 + this.AdditionalInfo.Length;
			foreach (string filename in m_lstFilenames)
			{	nSize += 4 + filename.Length;
			}

			byte[] aBytes = new byte[nSize];
			int	nIndex = 0;
			
			Array.Copy(System.BitConverter.GetBytes(ID), 0, aBytes, nIndex, 4);
			nIndex += 4;

			Array.Copy(System.BitConverter.GetBytes(this.AdditionalInfo.Length), 0, aBytes, nIndex, 4);
			nIndex += 4;

			if (this.AdditionalInfo.Length > 0)
			{	Array.Copy((new ASCIIEncoding()).GetBytes(this.AdditionalInfo), 0, aBytes, nIndex, this.AdditionalInfo.Length);
				nIndex += this.AdditionalInfo.Length;
			}

			foreach (string filename in m_lstFilenames)
			{	Array.Copy(System.BitConverter.GetBytes(filename.Length), 0, aBytes, nIndex, 4);
				nIndex += 4;

				Array.Copy((new ASCIIEncoding()).GetBytes(filename), 0, aBytes, nIndex, filename.Length);
				nIndex += filename.Length;
			}

			return aBytes;
		}
	}
}
