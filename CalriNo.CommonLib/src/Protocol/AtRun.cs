/*
 * Builds and parses the run message, laid out as a 4-byte ID, a 4-byte name length, the ASCII
 * storage name, a 4-byte repeat count and a 1-byte flag, with integers in BitConverter's machine
 * byte order. The byte constructor and ToBytes walk this same layout with a running offset, so a
 * field change must be made in both.
 */
using System;
using System.Text;
using System.Data;

using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
    public class AtRun
    {
        public static readonly int ID = (int)PriorityIDs.Run;

        private bool m_bRemoveAfterRun;
        private int m_iRepeatCount;
        private string m_strStorageName;
        
        public AtRun()
        {
            m_strStorageName = "";
            // These are the same defaults as the parameterless constructor, so a parsed message
            // starts from the same state before its fields are overwritten.
            m_bRemoveAfterRun = true;
        }

        public AtRun(byte[] pbyteData)
        {
            m_strStorageName = "";
            m_bRemoveAfterRun = true;
            // Starts at 4 to skip the ID header that ToBytes writes first; the ID itself is not
            // checked here.
            int i = 4;

            int iStorageSize = BitConverter.ToInt32(pbyteData, i);
            i += 4;

            StorageName = System.Text.Encoding.ASCII.GetString(pbyteData, i, iStorageSize);
            i += iStorageSize;

            RepeatCount = BitConverter.ToInt32(pbyteData, i);
            i += 4;

            RemoveAfterRun = BitConverter.ToBoolean(pbyteData, i);
            i++;
        }

        public bool RemoveAfterRun
        {
            get { return m_bRemoveAfterRun; }
            set { m_bRemoveAfterRun = value; }
        }

        public int RepeatCount
        {
            get { return m_iRepeatCount; }
            set { m_iRepeatCount = value; }
        }

        public string StorageName
        {
            get { return m_strStorageName; }
            set { m_strStorageName = value; }
        }

        /// <summary>
        /// Convert the messages data into an array of bytes for transmission
        /// </summary>
        /// <returns>A byte array containing this objects data</returns>
        public byte[] ToBytes()
        {
            byte[] bRepeatCount = BitConverter.GetBytes(RepeatCount);
            byte[] bRemoveAfterRun = BitConverter.GetBytes(RemoveAfterRun);

            // For the name "AB", the size is 4 + 4 + 2 + 4 + 1 = 15, since BitConverter gives 4
            // bytes for an int and 1 for a bool, and ASCII gives one byte per character.
            int iTotalSize = 4 + 4 + StorageName.Length + bRepeatCount.Length + bRemoveAfterRun.Length;
            byte[] bytes = new byte[iTotalSize];

            int i = 0;
            Array.Copy(BitConverter.GetBytes(ID), 0, bytes, i, 4);
            i += 4;

            Array.Copy(BitConverter.GetBytes(StorageName.Length), 0, bytes, i, 4);
            i += 4;

            Array.Copy(new System.Text.ASCIIEncoding().GetBytes(StorageName), 0, bytes, i, StorageName.Length);
            i += StorageName.Length;

            Array.Copy(bRepeatCount, 0, bytes, i, bRepeatCount.Length);
            i += bRepeatCount.Length;

            Array.Copy(bRemoveAfterRun, 0, bytes, i, bRemoveAfterRun.Length);
            i += bRemoveAfterRun.Length;

            return bytes;
        }
    }


}
