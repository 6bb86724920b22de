/*
 * Priority identifiers run consecutively from Abort at 1111 to Restart at 1120, with -1 for
 * Unknown.
 */
namespace CalriNo.CommonLib.Protocol
{
	public enum PriorityIDs
	{
		Unknown = -1,
		Abort = 1111,
		Alive = 1112,
		Adjust = 1113,
		Run = 1114,
		Update = 1115,
		Suspend = 1116,
		Resume = 1117,
		Registers = 1118,
		Interlocks = 1119,
		Restart = 1120
	}
}
