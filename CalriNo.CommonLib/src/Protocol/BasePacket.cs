/*
 * Constants for four-character identify strings and one message code, shared by protocol code.
 */
namespace CalriNo.CommonLib.Protocol
{
    public class BasePacket
    {
        public const string TransmitIdentify = "LECt";
        public const string ReceiveIdentify = "LECr";
        public const string ClientIdentify = "LECc";
        public const string ServerIdentify = "LECs";

        public const int MsgServerAd = 0x01;
    }
}
