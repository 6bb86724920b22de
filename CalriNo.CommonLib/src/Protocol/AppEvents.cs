/*
 * Application event codes run from zero through DriverError at twelve, then FixDataProcessed at 15
 * and GetRegisters at 16.
 */
using System.Runtime.InteropServices;


namespace CalriNo.CommonLib.Protocol
{
	[ComVisible(false)]
	public enum AppEvents
	{
		BeginJob,
		EndJob,
		BeginObject,
		EndObject,
		BeginTask,
		EndTask,
		MarkProgress,
		UpdateSysInfo,
		UpdateStatInfo,
		JobAbort,
		ConnectionLost,
		Error,
		DriverError,
		FixDataProcessed = 15,
		GetRegisters = 16
	}
}
