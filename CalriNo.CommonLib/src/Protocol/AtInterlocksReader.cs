/*
 * Holds the configuration byte of the interlocks entry, taken from index 4 of a received byte
 * array, and exposes a class-wide ID from PriorityIDs.Interlocks.
 */
namespace CalriNo.CommonLib.Protocol
{
    public class AtInterlocksReader
    {
        #region definitions
        #region constants

        public static readonly int ID;
        
        #endregion constants
        #endregion definitions

        #region members
        private byte m_uiConfig;
        #endregion members

        #region properties

        public byte Config
        {
            get { return m_uiConfig; }
            set { m_uiConfig = value; }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Runs once, before the first instance or static member is used, so ID is set before
        /// anything reads it.
        /// </summary>
        static AtInterlocksReader()
        {
            ID = (int)PriorityIDs.Interlocks;
        }

        public AtInterlocksReader() { }

        /// <summary>
        /// Reads only the byte at index 4, so the array needs at least 5 bytes or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public AtInterlocksReader(byte[] pbyteData)
        {
            int iMark = 4;
            this.Config = pbyteData[iMark];
            iMark += 4;
        }
        #endregion methods

        #region event handlers
        #endregion event handlers
    }
}
