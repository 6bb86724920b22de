using System;
using System.Text;
using System.Xml;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// Converts a status report between the byte stream, the XML form, and the fields held in
    /// StatInfoReader.
    /// </summary>
    public class StatInfoData : StatInfoReader, IBaseXmlWriter, IByteData
    {
        #region definitions

        #region constants


        #endregion constants

        #endregion definitions

        #region members


        #endregion members

        #region methods static


        #endregion methods static

        #region properties

        #endregion properties

        #region methods

        public StatInfoData()
        {

        }

        /// <summary>
        /// This function constructs a status information object by reading the given data 
        /// and performing the necessary conversions of TcpIp byte data to the formal 
        /// configuration of this object's representation.
        /// </summary>
        /// <param name="pbPacketStream"></param>
        public StatInfoData(byte[] pbPacketStream)
        {
            int i = 0, iRev = 0;

            // The version tag occupies a fixed 20-byte field at the start of the stream. iSize is
            // the length of the value within it.
            int iSize = pbPacketStream.ValueLength(i, 20, System.Text.Encoding.ASCII);
            this.m_byteStreamVersion = new byte[iSize];
            System.Array.Copy(pbPacketStream, i, this.m_byteStreamVersion, 0, iSize);
            // Strips trailing NUL padding from the fixed field before the tag is examined.
            string strV = StreamVersion.TrimEnd(new char[1]);
            // Without this prefix the stream is read as having no version field. Fields then start
            // at offset 0 and no CurrentDIO field is read.
            if (strV.IndexOf("StreamVersion0x03d") > -1)
            {
                // The revision is the integer after '='. A tag with the prefix but no '=' makes
                // IndexOf return -1, so the whole tag is parsed and int.Parse throws.
                iRev = int.Parse( strV.Substring( strV.IndexOf('=') + 1, strV.Length - (strV.IndexOf('=') + 1)));
                i += 20;
            }

            // Fixed part, 18 bytes in wire order: two position acks (1 byte each), four positions
            // (2 each), two axis temperatures (1 each), controller temperature (2), two power
            // flags (1 each), interlock (2).
            this.XPositionAck                   = System.BitConverter.ToBoolean(pbPacketStream, i); i++;
            this.YPositionAck                   = System.BitConverter.ToBoolean(pbPacketStream, i); i++;
            this.XPosition                      = System.BitConverter.ToInt16(pbPacketStream, i); i += 2;
            this.YPosition                      = System.BitConverter.ToInt16(pbPacketStream, i); i += 2;
            this.XActualPosition                = System.BitConverter.ToInt16(pbPacketStream, i); i += 2;
            this.YActualPosition                = System.BitConverter.ToInt16(pbPacketStream, i); i += 2;
            this.XTemperatureStatus             = System.BitConverter.ToBoolean(pbPacketStream, i); i++;
            this.YTemperatureStatus             = System.BitConverter.ToBoolean(pbPacketStream, i); i++;
            this.ControllerTemperatureStatus    = System.BitConverter.ToInt16(pbPacketStream, i); i += 2;
            this.XPowerStatus                   = System.BitConverter.ToBoolean(pbPacketStream, i); i++;
            this.YPowerStatus                   = System.BitConverter.ToBoolean(pbPacketStream, i); i++;
            this.Interlock                      = System.BitConverter.ToUInt16(pbPacketStream, i); i += 2;

            // The width of CurrentDIO depends on the revision: 2 bytes for 1, 4 bytes for 2, and
            // absent otherwise. Every later offset shifts with it.
            if (iRev == 1)
            {
                this.CurrentDIO = System.BitConverter.ToUInt16(pbPacketStream, i);
                i += 2;
            }
            else if (iRev == 2)
            {
                this.CurrentDIO = System.BitConverter.ToUInt32(pbPacketStream, i);
                i += 4;
            }
            this.JobMarker = System.BitConverter.ToUInt16(pbPacketStream, i);
            i += 2;
            // JobMarker and JobDataCounter always close the record. For revision 2 the record is
            // 20 + 18 + 4 + 2 + 4 = 48 bytes.
            this.JobDataCounter = System.BitConverter.ToInt32(pbPacketStream, i);
            i += 4;
        }

        #region interfaces
        #region IByteData

        /// <summary>
        /// This function will populate an array of bytes reflecting a Tcpip streamed version of
        /// this object.  
        /// 
        /// If any portion of the object is not represented within this object, the bytes will not 
        /// be present in the returned array.
        /// </summary>
        /// <returns></returns>
        public virtual byte[] ToBytes()
        {
            // CurrentDIO takes the width that the stored tag's revision gives it, as the byte
            // constructor reads it: 2 bytes for 1, 4 bytes for 2 or a tag without a revision
            // number, and none for any other revision.
            int iRev;
            if (!int.TryParse(StreamVersion.Substring(StreamVersion.IndexOf('=') + 1), out iRev))
                iRev = 2;
            byte[]
                bXPositionAck               = System.BitConverter.GetBytes(XPositionAck), 
                bYPositionAck               = System.BitConverter.GetBytes(YPositionAck),
                bXPosition                  = System.BitConverter.GetBytes(XPosition),
                bYPosition                  = System.BitConverter.GetBytes(YPosition),
                bXActPos                    = System.BitConverter.GetBytes(XActualPosition),
                bYActPos                      = System.BitConverter.GetBytes(YActualPosition),
                bXTemperatureStatus         = System.BitConverter.GetBytes(XTemperatureStatus),
                bYTemperatureStatus         = System.BitConverter.GetBytes(YTemperatureStatus),
                bControllerTemperatureStatus = System.BitConverter.GetBytes(ControllerTemperatureStatus),
                bXPowerStatus               = System.BitConverter.GetBytes(XPowerStatus),
                bYPowerStatus               = System.BitConverter.GetBytes(YPowerStatus),
                bInterlock                  = System.BitConverter.GetBytes(Interlock),
                bCurrentDIO                 = System.BitConverter.GetBytes(CurrentDIO),
                bJobMarker                  = System.BitConverter.GetBytes(JobMarker),
                bJobDataCounter             = System.BitConverter.GetBytes(JobDataCounter);
            if (iRev == 1)
                bCurrentDIO = System.BitConverter.GetBytes((ushort)CurrentDIO);
            else if (iRev != 2)
                bCurrentDIO = new byte[0];
                    

            // The version field is a fixed 20 bytes. With the 18-byte fixed part, 4-byte DIO,
            // 2-byte marker and 4-byte counter, a revision 2 packet is 48 bytes.
            byte[]
            bPacket = new byte[20+
                bXPositionAck.Length + 
                bYPositionAck.Length + 
                bXPosition.Length + 
                bYPosition.Length + 
                bXActPos.Length + 
                bYActPos.Length + 
                bXTemperatureStatus.Length + 
                bYTemperatureStatus.Length + 
                bControllerTemperatureStatus.Length + 
                bXPowerStatus.Length + 
                bYPowerStatus.Length + 
                bInterlock.Length + 
                bCurrentDIO.Length + 
                bJobMarker.Length + 
                bJobDataCounter.Length  ];

            int i = 0;
            
            // The tag must be at most 20 bytes. A shorter tag leaves NUL padding, which the reader
            // trims.
            System.Array.Copy(m_byteStreamVersion, 0, bPacket, i, m_byteStreamVersion.Length);
            i += 20;

            System.Array.Copy(bXPositionAck, 0, bPacket, i, bXPositionAck.Length);
            i += bXPositionAck.Length;

            System.Array.Copy(bYPositionAck, 0, bPacket, i, bYPositionAck.Length);
            i += bYPositionAck.Length;

            System.Array.Copy(bXPosition, 0, bPacket, i, bXPosition.Length);
            i += bXPosition.Length;

            System.Array.Copy(bYPosition, 0, bPacket, i, bYPosition.Length);
            i += bYPosition.Length;

            System.Array.Copy(bXActPos, 0, bPacket, i, bXActPos.Length);
            i += bXActPos.Length;

            System.Array.Copy(bYActPos, 0, bPacket, i, bYActPos.Length);
            i += bYActPos.Length;

            System.Array.Copy(bXTemperatureStatus, 0, bPacket, i, bXTemperatureStatus.Length);
            i += bXTemperatureStatus.Length;

            System.Array.Copy(bYTemperatureStatus, 0, bPacket, i, bYTemperatureStatus.Length);
            i += bYTemperatureStatus.Length;

            System.Array.Copy(bControllerTemperatureStatus, 0, bPacket, i, bControllerTemperatureStatus.Length);
            i += bControllerTemperatureStatus.Length;

            System.Array.Copy(bXPowerStatus, 0, bPacket, i, bXPowerStatus.Length);
            i += bXPowerStatus.Length;

            System.Array.Copy(bYPowerStatus, 0, bPacket, i, bYPowerStatus.Length);
            i += bYPowerStatus.Length;

            System.Array.Copy(bInterlock, 0, bPacket, i, bInterlock.Length);
            i += bInterlock.Length;

            System.Array.Copy(bCurrentDIO, 0, bPacket, i, bCurrentDIO.Length);
            i += bCurrentDIO.Length;

            System.Array.Copy(bJobMarker, 0, bPacket, i, bJobMarker.Length);
            i += bJobMarker.Length;

            System.Array.Copy(bJobDataCounter, 0, bPacket, i, bJobDataCounter.Length);
            i += bJobDataCounter.Length;

            return bPacket;
        }



        #endregion IByteData
        #region IBaseXmlWriter
       
        /// <summary>
        /// This method constructs the xml data element representation of this object.  Method
        /// "ToXML(uint)" or "ToXml()" should be called rather than this method directly.
        /// </summary>
        /// <param name="poWrite"></param>
        /// <param name="puiTabIndent"></param>
        /// <remarks>This function does not produce a header or footer data xml section, only
        /// the body portion is created. </remarks>
        public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
        {

            // Writes only the body elements. The element names and their order form the XML layout
            // that readers expect.
            string strIndent = XmlHelper.Indent(puiTabIndent);

            poWrite.WriteElementString("XPosAck", this.XPositionAck.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("YPosAck", this.YPositionAck.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("XPos", this.XPosition.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("YPos", this.YPosition.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("XActPos", this.XActualPosition.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("YActPos", this.YActualPosition.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("XTemp", this.XTemperatureStatus.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            
            poWrite.WriteElementString("YTemp", this.YTemperatureStatus.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("ContrlTemp", this.ControllerTemperatureStatus.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");

            poWrite.WriteElementString("XPower", this.XPowerStatus.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            
            poWrite.WriteElementString("YPower", this.YPowerStatus.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent + "\t");
            
            poWrite.WriteElementString("Interlock", this.Interlock.ToString());
            // From here on the separator omits the extra tab, so the last four elements are
            // indented one level less.
            poWrite.WriteWhitespace("\r\n" + strIndent );
            
            poWrite.WriteElementString("CurrentDIO", this.CurrentDIO.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent); 
            
            poWrite.WriteElementString("JobMarker", this.JobMarker.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent);

            poWrite.WriteElementString("JobDataCntr", this.JobDataCounter.ToString());
            poWrite.WriteWhitespace("\r\n" + strIndent);


        }

        /// <summary>
        /// This function will return the xml representation of the current object.
        /// It will contain the header, body and footer of the xml data.
        /// 
        /// Body is build using the current object's ToXML(XmlTextWrite,uint) method.
        /// </summary>
        /// <param name="puiTabIndent"></param>
        public virtual string ToXML(uint puiTabIndent)
        {
            return XmlHelper.ToXML(this,puiTabIndent, false);
        }
       
        /// <summary>
        /// This function will return the xml representation of the current object.
        /// It will contain the header, body and footer of the xml data.
        /// 
        /// Body is build using the current object's ToXML(XmlTextWrite,int iTabIndent) method.
        /// 
        /// Tab indent used to build xml data is defaulted to 0.
        /// </summary>
        public virtual string ToXML()
        {
            return XmlHelper.ToXML(this,0,false);
        }

        /// <summary>
        /// This function will create a string to represent the xml footer data based upon
        /// the current object's BaseType, DeviceType and Version.
        /// </summary>
        public virtual string ToXMLFooter()
        {
            return XmlHelper.ToXMLFooter(this);
        }
        
        /// <summary>
        /// This function will create a string to represent the xml footer data based upon
        /// the current object's BaseType, DeviceType and Version.
        /// </summary>
        /// <param name="poWrite"></param>
        public virtual void ToXMLFooter(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLFooter(poWrite);
        }

        /// <summary>
        /// This function will create a string to represent the xml header data based upon
        /// the current object's BaseType, DeviceType and Version.
        /// </summary>
         public virtual string ToXMLHeader()
        {
            return XmlHelper.ToXMLHeader(this);
        }

        /// <summary>
        /// This function will create a string to represent the xml header data based upon
        /// the current object's BaseType, DeviceType and Version.
        /// </summary>
        /// <param name="poWrite"></param>
        public virtual void ToXMLHeader(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLHeader(poWrite, this.Type, this.Version);
        }
        #endregion IBaseXmlWriter

        #endregion interfaces
        #endregion methods
    }
}
