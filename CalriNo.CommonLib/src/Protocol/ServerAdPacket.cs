/*
 * Builds and parses a fixed-header binary packet: the ASCII tag "LECs", a 32-bit protocol version,
 * two IP address fields each padded to iIPLength bytes, 16-bit packet count and number, 32-bit
 * opcode and data size, then the payload. The byte-array constructor reads the fields in that
 * order with BitConverter, and ToBytes writes them back in the same order, so the two must change
 * together. Integers use BitConverter's host byte order.
 */
using System;
using System.Net;
using System.Text;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
    public class ServerAdPacket
    {
        #region Public Members
        public byte[] Data;
        /// <summary>
        /// Width of each address field for both parsing and writing; the IPv4 octets fill the first
        /// four bytes and the rest stay zero. Because it is static and writable, changing it shifts
        /// every later field for all packets.
        /// </summary>
        public static int iIPLength = 8;
        /// <summary>
        /// Four-byte tag that starts every packet; it is readonly, so both constructors set it
        /// themselves.
        /// </summary>
        public readonly byte[] Protocol;
        #endregion

        #region Private Members
        #region Member Variables
        private IPAddress m_ipAddress, m_ipRequestAddress;
        private uint m_uiDataSize,
                     m_uiOpcode,
                     m_uiProtocolVersion;
        private ushort m_usPacketCount,
                       m_usPacketNumber;
        #endregion
        #endregion

        #region Properties
        public IPAddress Address { get { return m_ipAddress; } set { m_ipAddress = value; } }
        public uint DataSize { get { return m_uiDataSize; } set { m_uiDataSize = value; } }
        public uint Opcode { get { return m_uiOpcode; } set { m_uiOpcode = value; } }
        public ushort PacketCount { get { return m_usPacketCount; } set { m_usPacketCount = value; } }
        public ushort PacketNumber { get { return m_usPacketNumber; } set { m_usPacketNumber = value; } }
        public uint ProtocolVersion { get { return m_uiProtocolVersion; } set { m_uiProtocolVersion = value; } }
        public IPAddress RequestAddress { get { return m_ipRequestAddress; } set { m_ipRequestAddress = value; } }
        #endregion

        #region Ctor and Dtor
        /// <summary>
        /// The defaults describe a single packet (count 1, number 0) of version 1 with no addresses
        /// and no payload.
        /// </summary>
        public ServerAdPacket()
        {
            Protocol = new ASCIIEncoding().GetBytes("LECs");
            m_uiProtocolVersion = 1;
            m_usPacketCount = 1;
            m_usPacketNumber = 0;
            m_uiOpcode = 0;
            m_uiDataSize = 0;
            m_ipAddress = null;
            m_ipRequestAddress = null;
        }

        public ServerAdPacket(byte[] pbPacketStream)
        {
            Protocol = new ASCIIEncoding().GetBytes("LECs");

            // When the stream does not start with the Protocol tag, the constructor returns early
            // and leaves version, count and every other field at zero or null, not at the defaults
            // of the parameterless constructor.
            int iIndex = 0;

            // Read the Protocol data
            if (!(pbPacketStream.CompareTo(Protocol, Protocol.Length)))
                return;

            iIndex += Protocol.Length;

            // Read the protocol version
            m_uiProtocolVersion = BitConverter.ToUInt32(pbPacketStream, iIndex);
            iIndex += 4;

            // Padded IP Address
            object[] oaryIPValues = new object[4] { Convert.ToInt32(pbPacketStream[iIndex]), Convert.ToInt32(pbPacketStream[iIndex + 1]), Convert.ToInt32(pbPacketStream[iIndex + 2]), Convert.ToInt32(pbPacketStream[iIndex + 3]) };
            string strIPAddress = String.Format("{0}.{1}.{2}.{3}", oaryIPValues);
            m_ipAddress = IPAddress.Parse(strIPAddress);
            iIndex += iIPLength;

            // Padded IP Address
            oaryIPValues = new object[4] { Convert.ToInt32(pbPacketStream[iIndex]), Convert.ToInt32(pbPacketStream[iIndex + 1]), Convert.ToInt32(pbPacketStream[iIndex + 2]), Convert.ToInt32(pbPacketStream[iIndex + 3]) };
            strIPAddress = String.Format("{0}.{1}.{2}.{3}", oaryIPValues);
            m_ipRequestAddress = IPAddress.Parse(strIPAddress);
            iIndex += iIPLength;

            // Packet Count
            m_usPacketCount = BitConverter.ToUInt16(pbPacketStream, iIndex);
            iIndex += 2;

            // Packet Number
            m_usPacketNumber = BitConverter.ToUInt16(pbPacketStream, iIndex);
            iIndex += 2;
            
            // Opcode and data size are read as signed ints and cast, which keeps the bit pattern,
            // so a negative int becomes a large unsigned size that the length check below rejects.
            m_uiOpcode = (uint)BitConverter.ToInt32(pbPacketStream, iIndex);
            iIndex += 4;

            m_uiDataSize = (uint)BitConverter.ToInt32(pbPacketStream, iIndex);
            iIndex += 4;

            // With 8-byte address fields iIndex is 36 here, so a 40-byte packet leaves 4 payload
            // bytes: a declared size of 5 throws while 4 is accepted. A packet shorter than the
            // header has already thrown while the header was being read.
            if (m_uiDataSize > (uint)(pbPacketStream.Length - iIndex))
            {
                throw new ArgumentException("Data size exceeds the packet length", "pbPacketStream");
            }

            // Read any data
            if (m_uiDataSize != 0)
            {
                // Data stays null when the size is zero; any bytes after the declared payload are
                // ignored.
                Data = new byte[m_uiDataSize];
                Array.Copy(pbPacketStream, iIndex, Data, 0, (int)m_uiDataSize);
                iIndex += (int)m_uiDataSize;
            }
        }
        #endregion

        #region To Bytes
        /// <summary>
        /// Lays out the same fields as the parsing constructor; the buffer length adds up every
        /// part, including padding for address fields shorter than iIPLength.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[]
                baryProtocolVersion = BitConverter.GetBytes(m_uiProtocolVersion),
                baryIPAddress = new byte[iIPLength];
            // A null address is written as iIPLength zero bytes, and an IPv4 address yields four
            // bytes that are padded below.
            if (m_ipAddress != null)
            {
                baryIPAddress = m_ipAddress.GetAddressBytes();
            }

            byte[]
                baryRequestIPAddress = new byte[iIPLength];
            if (m_ipRequestAddress != null)
            {
                baryRequestIPAddress = m_ipRequestAddress.GetAddressBytes();
            }
            
            byte[]
                baryPacketCount = BitConverter.GetBytes(m_usPacketCount),
                baryPacketNumber = BitConverter.GetBytes(m_usPacketNumber),
                baryOpcode = BitConverter.GetBytes(m_uiOpcode),
                baryDataSize = BitConverter.GetBytes(m_uiDataSize);

            // For IPv4 addresses, both padded fields and no payload, the total is 4+4+8+8+2+2+4+4
            // = 36 bytes.
            byte[] baryRet = new byte[Protocol.Length +
                                      baryProtocolVersion.Length +
                                      baryIPAddress.Length + 
                                      (baryIPAddress.Length < iIPLength ? (iIPLength - baryIPAddress.Length) : 0) +
                                      baryRequestIPAddress.Length + 
                                      (baryRequestIPAddress.Length < iIPLength ? (iIPLength - baryRequestIPAddress.Length) : 0) +
                                      baryPacketCount.Length +
                                      baryPacketNumber.Length +
                                      baryOpcode.Length +
                                      baryDataSize.Length + 
                                      (Data != null ? Data.Length : 0)];

            int iIndex = 0;
            Array.Copy(Protocol, 0, baryRet, iIndex, Protocol.Length);
            iIndex += Protocol.Length;

            Array.Copy(baryProtocolVersion, 0, baryRet, iIndex, baryProtocolVersion.Length);
            iIndex += baryProtocolVersion.Length;

            Array.Copy(baryIPAddress, 0, baryRet, iIndex, baryIPAddress.Length);
            iIndex += baryIPAddress.Length;
            // The padding is skipped rather than written, relying on the new array being
            // zero-filled.
            if (baryIPAddress.Length < iIPLength)
            {
                iIndex += (iIPLength - baryIPAddress.Length);
            }

            Array.Copy(baryRequestIPAddress, 0, baryRet, iIndex, baryRequestIPAddress.Length);
            iIndex += baryRequestIPAddress.Length;
            if (baryRequestIPAddress.Length < iIPLength)
            {
                iIndex += (iIPLength - baryRequestIPAddress.Length);
            }

            Array.Copy(baryPacketCount, 0, baryRet, iIndex, baryPacketCount.Length);
            iIndex += baryPacketCount.Length;

            Array.Copy(baryPacketNumber, 0, baryRet, iIndex, baryPacketNumber.Length);
            iIndex += baryPacketNumber.Length;

            Array.Copy(baryOpcode, 0, baryRet, iIndex, baryOpcode.Length);
            iIndex += baryOpcode.Length;

            Array.Copy(baryDataSize, 0, baryRet, iIndex, baryDataSize.Length);
            iIndex += baryDataSize.Length;

            // Copy data
            if (m_uiDataSize != 0)
            {
                // The size field comes from DataSize while the copied bytes and the buffer length
                // come from Data, so the two must agree for the parser to read the payload back.
                Array.Copy(Data, 0, baryRet, iIndex, Data.Length);
                iIndex += Data.Length;
            }
            return baryRet;
        }
        #endregion
    }
}
