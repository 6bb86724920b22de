/*
 * Holds no data: the byte-array constructor ignores its argument, and ID comes from
 * PriorityIDs.Suspend.
 */
namespace CalriNo.CommonLib.Protocol
{
    public class AtSuspendReader
    {
        public AtSuspendReader()
        {

        }

        public AtSuspendReader(byte[] pbyteData)
        {
        }

        public static readonly int ID = (int)PriorityIDs.Suspend;
    }
}
