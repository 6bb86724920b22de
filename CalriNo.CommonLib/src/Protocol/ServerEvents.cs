/*
 * Server event codes include BufferFull at 8001, a run from 9000 to 9014, then 9020 and 9021, a
 * run from 9101 to 9105, and Error at hex A678. Every member has an explicit value, so adding a
 * member does not change any other code.
 */
using System.Runtime.InteropServices;

namespace CalriNo.CommonLib.Protocol
{
	[ComVisible(false)]
	public enum ServerEvents
	{
		BufferFull = 8001,
		Start = 9000,
		ProcessAbort = 9001,
		FifoEmptyTimeout = 9002,
		EventTimeout = 9003,
		BadOpcode = 9004,
		FirmwareBug = 9005,
		WriteDigitalBad = 9006,
		SetLaserPowerBad = 9007,
		SetCorrectionTableBad = 9008,
		SetLaserPulseBad = 9009,
		WaitForIOBad = 9010,
		WaitForIOTimeout = 9011,
		SetLaserStandbyBad = 9012,
		CPLDTimeout = 9013,
		LaserActiveTimeout = 9014,
		ServoFault = 9020,
		Interlock = 9021,
		SetMblazeRegBad = 9101,
		GetMblazeRegBad = 9102,
		SetDACValueBad  = 9103,
		GetCorrectionTableBad= 9104,
		End = 9105,
		Error = 0xA678
	}
}
