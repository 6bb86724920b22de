/*
 * Builds and parses the header that wraps each request: a 4-byte ASCII marker, a protocol version,
 * two 8-byte address slots for the sender and the requested address, an opcode, a payload size,
 * and then the payload bytes. The byte constructor walks a received stream in that order and
 * ToBytes writes the same order back out, so field order and widths in the two, and
 * FixedPacketSize, must change together. Integers go through BitConverter and so use the machine's
 * byte order. Only the first four bytes of each address slot are read, as an IPv4 address, and the
 * rest of the slot is skipped.
 */
using System;
using System.Text;
using System.Net;
using CalriNo.CommonLib.Protocol;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.General;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// This object represents a Transmit packet which is a component of the Belvevo Tcp/Ip packet
    /// communication. This control transmit component may contain either Data requests, job 
    /// transmit requests or Identification verifications.
    /// </summary>
    public class TransmitPacket
    {
        #region constants

        /// <summary>
        /// Wire width of each address slot. It is wider than the 4 bytes of an IPv4 address, and
        /// ToBytes leaves the extra bytes zero.
        /// </summary>
        public const int IPLength = 8;

        public const string TransmitIdentify = "LECt";

        #endregion constants

        #region members
        
        /// <summary>
        /// Header length without payload. The static constructor gives 4 + 4 + 8 + 8 + 4 + 4 = 32
        /// bytes.
        /// </summary>
        public static int FixedPacketSize;
        
        /// <summary>
        /// Payload that follows the header. It stays null when a parsed stream carries none, and
        /// ToBytes writes it only when DataSize is also nonzero.
        /// </summary>
        public byte[] Data;

        private IPAddress           m_ipAddress;
        private IPAddress           m_ipRequestAddress;
        private uint                m_uiDataSize;
        private uint                m_uiOpcode;
        private uint                m_uiProtocolVersion;

        /// <summary>
        /// ASCII bytes of TransmitIdentify, set by each constructor. They are matched against the
        /// start of a received stream and written first by ToBytes.
        /// </summary>
        public readonly byte[]      Protocol;

        #endregion members

        #region methods static

        static TransmitPacket()
        {
            FixedPacketSize = TransmitPacket.TransmitIdentify.Length + 4 + IPLength + IPLength + 4 + 4;
        }

        #endregion methods static

        #region properties

        public IPAddress Address
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        public uint DataSize
        {
            get { return m_uiDataSize; }
            set { m_uiDataSize = value; }
        }

        public uint Opcode
        {
            get { return m_uiOpcode; }
            set { m_uiOpcode = value; }
        }

        public uint ProtocolVersion
        {
            get { return m_uiProtocolVersion; }
            set { m_uiProtocolVersion = value; }
        }

        public IPAddress RequestAddress
        {
            get { return m_ipRequestAddress; }
            set { m_ipRequestAddress = value; }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Gives every parsed field a default, so a stream cut short leaves version 1, opcode 0,
        /// size 0 and null addresses.
        /// </summary>
        private void Initialize()
        {
            this.m_uiProtocolVersion = 1;
            this.m_uiOpcode = 0;
            this.m_uiDataSize = 0;
            this.m_ipAddress = null;
            this.m_ipRequestAddress = null;
        }

        public TransmitPacket()
        {
            this.Protocol = new ASCIIEncoding().GetBytes(TransmitPacket.TransmitIdentify);
            Initialize();
        }

        /// <summary>
        /// Parses a received stream in wire order. Each step returns early once the stream has no
        /// room for the next field, so a short stream leaves the remaining fields at the defaults
        /// set by Initialize and leaves Data null.
        /// </summary>
        public TransmitPacket(byte[] pbPacketStream)
        {
            this.Protocol = new ASCIIEncoding().GetBytes(TransmitPacket.TransmitIdentify);
            this.Initialize();

            int i = 0; 

            // Parsing stops unless the stream is non-empty and the CompareTo check against the
            // Protocol bytes, over their length, passes.
            if (!(i < pbPacketStream.Length && pbPacketStream.CompareTo(Protocol, Protocol.Length)))
                return;

            i += Protocol.Length;
            
            if (i + 4 > pbPacketStream.Length)
                return;

            this.m_uiProtocolVersion = (uint)BitConverter.ToInt32(pbPacketStream, i);
            i += 4;
            // Only the four address bytes read next are checked for room, and then the index moves
            // past the whole 8-byte slot.
            if (i + 4 > pbPacketStream.Length)
                return;

            object[] values = 
            { 
                Convert.ToInt32(pbPacketStream[i]),
                Convert.ToInt32(pbPacketStream[i+1]),
                Convert.ToInt32(pbPacketStream[i+2]),
                Convert.ToInt32(pbPacketStream[i+3])
            };
            string strIP = String.Format("{0}.{1}.{2}.{3}", values);
            this.m_ipAddress = IPAddress.Parse(strIP);
            i += TransmitPacket.IPLength;
            if (i + 4 > pbPacketStream.Length)
                return;

            values = new Object[] 
            { 
                Convert.ToInt32(pbPacketStream[i]),
                Convert.ToInt32(pbPacketStream[i+1]),
                Convert.ToInt32(pbPacketStream[i+2]),
                Convert.ToInt32(pbPacketStream[i+3])
            };
            
            strIP = String.Format("{0}.{1}.{2}.{3}", values);
            this.m_ipRequestAddress = IPAddress.Parse(strIP);
            i += TransmitPacket.IPLength;

            if (i + 4 > pbPacketStream.Length)
                return;

            this.m_uiOpcode = (uint)BitConverter.ToInt32(pbPacketStream, i);
            i += 4;

            if (i + 4 > pbPacketStream.Length)
                return;
            // The signed value is cast to uint, so a stored -1 becomes 4294967295, which the
            // length check below then rejects.
            this.m_uiDataSize = (uint)BitConverter.ToInt32(pbPacketStream, i);
            i += 4;
            
            // A zero size, or no bytes left after the header, means there is no payload and Data
            // stays null.
            if (i >= pbPacketStream.Length || this.m_uiDataSize == 0)
                return;

            // A declared size larger than the remaining bytes drops the payload entirely instead
            // of copying part of it.
            if (this.m_uiDataSize > (uint)(pbPacketStream.Length - i))
                return;


            this.Data = new byte[this.m_uiDataSize];
            Array.Copy(pbPacketStream, i, this.Data, 0, (int)this.m_uiDataSize);
            i += (int)this.m_uiDataSize;
        }
        /// <summary>
        /// Serializes in the order the byte constructor reads. A null address leaves its 8-byte
        /// slot zero. An IPv4 address fills 4 bytes and the padding terms add 4 more, so with no
        /// payload the result is FixedPacketSize, 32 bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[]
                bVersion        = System.BitConverter.GetBytes(m_uiProtocolVersion),
                bIP             = new byte[IPLength],
                bReqIP          = new byte[IPLength],
                bOpcode         = System.BitConverter.GetBytes(m_uiOpcode),
                bDataSize       = System.BitConverter.GetBytes(m_uiDataSize);

            if (m_ipAddress != null)
                bIP = m_ipAddress.GetAddressBytes();      

            if (m_ipRequestAddress != null)
                bReqIP = m_ipRequestAddress.GetAddressBytes();

            byte[]
            bPacket = new byte[
                Protocol.Length + 
                bVersion.Length + 
                bIP.Length + 
                (bIP.Length < IPLength ? IPLength - bIP.Length : 0) + 
                bReqIP.Length + 
                (bReqIP.Length < IPLength ? IPLength - bReqIP.Length : 0) + 
                bOpcode.Length + 
                bDataSize.Length + 
                (Data != null ? Data.Length : 0)];

            int i = 0;
            System.Array.Copy(Protocol, 0, bPacket, i, Protocol.Length);
            i += Protocol.Length;
           
            System.Array.Copy(bVersion,0,bPacket,i,bVersion.Length);
            i += bVersion.Length;

            System.Array.Copy(bIP,0,bPacket,i,bIP.Length);
            i += bIP.Length;

            // Skipping ahead instead of copying keeps the zeros of the new array as padding.
            if (bIP.Length < IPLength)
                i += IPLength - bIP.Length;

            System.Array.Copy(bReqIP,0,bPacket,i,bReqIP.Length);
            i += bReqIP.Length;            
            
            if (bReqIP.Length < IPLength)
                i += IPLength - bReqIP.Length;

            System.Array.Copy(bOpcode,0,bPacket,i,bOpcode.Length);
            i += bOpcode.Length;

            System.Array.Copy(bDataSize,0,bPacket,i,bDataSize.Length);
            i += bDataSize.Length;

            // The payload is copied only when DataSize is nonzero and Data is set.
            if (m_uiDataSize != 0 && Data != null)
                {
                System.Array.Copy(Data, 0, bPacket, i, Data.Length);
                i += Data.Length;
                }

            return bPacket;
        }
        #endregion methods
   }
}
