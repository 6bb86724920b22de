using System;
using System.Xml;
namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// This object represents the overall job contained in an atb file.  This class is
    /// only a byte container and has no knowledge on how to interpret or operate with 
    /// the data.  However, the byte data is maintained and operated on by this class
    /// as an entirety.  The byte data content has no knowledge on how or what to do with the
    /// job data contents other than passing this object along to other sections of the application
    /// that may need to know.
    /// </summary>
    public class JobData : JobReader, IBaseXmlWriter, IByteData
    {
        #region definitions

        #endregion definitions

        #region members


        #endregion members

        #region methods static


        #endregion methods static

        #region properties

        #endregion properties

        #region methods

        /// <summary>
        /// Creates an empty job. JobContent stays null until it is assigned.
        /// </summary>
        public JobData()
        {

        }

        /// <summary>
        /// Constructor for JobData 
        /// </summary>
        /// <param name="pbPacketStream"></param>
        public JobData(byte[] pbPacketStream)
        {
            // An empty stream leaves JobContent null, and ToBytes then returns null.
            int iLen = pbPacketStream.Length;
            if( iLen == 0 )
                return;

            int iMark = 0;


            // Keeps a copy of the whole stream, so later changes to the caller's array do not
            // reach the job.
            JobContent = new byte[ iLen ];
            System.Array.Copy(pbPacketStream, iMark, JobContent, 0, iLen);
            iMark += iLen;
        }

        #region interfaces

        #region IByteData

        /// <summary>
        /// This function transforms the job data object into a byte array based on the Tcpip
        /// streamed version of the same job.
        /// </summary>
        /// <returns></returns>
        public virtual byte[] ToBytes()
        {
            // Returns null rather than an empty array when there is no content. Callers must check
            // for null before sending.
            if (JobContent == null || JobContent.Length == 0)
                return null;

            // Returns a new copy, so callers can change the result without altering JobContent.
            byte[] bPacket = new byte[JobContent.Length];
            
            int i = 0;

            System.Array.Copy(JobContent, 0, bPacket, i, JobContent.Length);
            i += JobContent.Length;


            return bPacket;
        }

        #endregion IByteData

        #region IBaseXmlWriter

        /// <summary>
        /// This function will add all the data contained in the current job file's object
        /// to the xml data.
        /// </summary>
        /// <param name="poWrite">The object to construct the xml data</param>
        /// <param name="puiTabIndent">The base indent used to create xml elements.</param>
        public virtual void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
        {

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
            // The false argument is passed to XmlHelper for every JobData XML request. Its meaning
            // is defined by XmlHelper.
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

        #region event handlers
        #endregion event handlers
    }
}
