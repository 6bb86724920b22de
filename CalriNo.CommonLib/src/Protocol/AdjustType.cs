/*
 * Two adjust modes, with Normal fixed at zero and ClearOnAbort at one.
 */
namespace CalriNo.CommonLib.Protocol
{
	public enum AdjustType
	{
		Normal = 0,
		ClearOnAbort
	}
}
