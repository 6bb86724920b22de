/*
 * Parses a packet laid out as a 4-byte additional-info length, that many chars, then any number of
 * length-prefixed filenames, appending each name to the shared filename list.
 */
using System;
using System.Collections;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
	public partial class AtUpdateReader
	{
		#region Properties
		public ArrayList Filenames
		{
			get 
			{	return m_lstFilenames;
			}
			set
			{	m_lstFilenames = value;
			}
		}

		#endregion Properties

		public void FromBytes(byte[] pbPacketStream)
		{
			int	nFilenameLength, nAdditionalInfoLength;

			int	nIndex = 0;

			nAdditionalInfoLength	  = BitConverter.ToInt32(pbPacketStream, nIndex);
			nIndex					 += 4;
			// Each length is checked before its bytes are read, so a negative length or one past
			// the end throws ArgumentException.
			CheckFieldLength(pbPacketStream, nIndex, nAdditionalInfoLength);
			if(nAdditionalInfoLength > 0)
			{
				m_strAdditionalInfo	  = pbPacketStream.ValueString(nIndex, nAdditionalInfoLength);
				nIndex				 += nAdditionalInfoLength;
			}

			// Names are appended to the list already held, so a second call adds to the first
			// call's names.
			while (nIndex < pbPacketStream.Length)
			{
				nFilenameLength	  = BitConverter.ToInt32(pbPacketStream, nIndex);
				nIndex			 += 4;
				CheckFieldLength(pbPacketStream, nIndex, nFilenameLength);
				m_lstFilenames.Add(pbPacketStream.ValueString(nIndex, nFilenameLength));
				nIndex			 += nFilenameLength;
			}
		}

		private static void CheckFieldLength(byte[] pbPacketStream, int nIndex, int nLength)
		{
			// Comparing against Length - nIndex avoids the int overflow that nIndex + nLength
			// could cause.
			if (nLength < 0 || nIndex > pbPacketStream.Length || nLength > pbPacketStream.Length - nIndex)
				throw new ArgumentException("Field length exceeds the packet size.", "pbPacketStream");
		}
	}
}
