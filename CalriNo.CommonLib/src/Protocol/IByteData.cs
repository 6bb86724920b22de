/*
 * Contract for objects that can produce their own contents as bytes.
 */
namespace CalriNo.CommonLib.Protocol
{
	public interface IByteData
	{
		byte[] ToBytes();
	}
}
