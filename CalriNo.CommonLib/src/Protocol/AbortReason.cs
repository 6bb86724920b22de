/*
 * Two abort reasons, with Job fixed at zero and Terminate at one.
 */
namespace CalriNo.CommonLib.Protocol
{
	public enum AbortReason
	{
		Job = 0,
		Terminate
	}
}
