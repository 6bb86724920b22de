using System.Runtime.InteropServices;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Marking driver command codes.
	/// 
	/// Codes below zero are internal to the driver, while codes from zero
	/// up are externally visible. This is to maintain backwards compatibility
	/// after the introduction of the driver pipeline for preprocessing commands.
	/// </summary>
	[ComVisible(false)]
	public enum LECOpcodes
	{
		/// <summary>
		/// Negative values never reach the controller. Only values from zero up form the external
		/// command set.
		/// </summary>
		Unknown = -2,			/// Unknown operator - used by files lister
		Skip = -1,				/// Skip reserved value used internally by driver

		/// <summary>
		/// Values are the wire codes the controller receives, so changing one breaks compatibility
		/// with the controller.
		/// </summary>
		JumpAbs = 45056,		/// jump absolute position
		LaserOn = 12289,		/// draw absolute distance
		LongDelay = 12290,  /// one to 255 milliseconds
		MarkAbs = 45059,		/// draw absolute position
		WriteAnalog = 16395,/// bits 0 to 3 are DAC id, 4 to 15 are value
		WriteDigital = 16396,/// write to the digital port - local echo
		LaserSignalOn = 0x14, /// turn on the laser signal.
		LaserSignalOff = 0x15, /// turn off the laser signal.

		ApplicationEvent = 0x5040,/// key,val...
		BeginJob = 0x041,						/// no operands, used to reset the pipeline
		EndJob = 0x042,							/// no operands, used to mark the end of the data
		JobMarker = 0x1043,					/// key system parameter, only used in preprocessor test path 
		EnableJob = BeginJob,				/// opens the job stream
		JobEnded = EndJob,					/// closes the job stream

   
     
		SetMarkSpeed = 0x4100,    /// speed
		LaserPulseTimingA = SetMarkSpeed, /// step period, as the wobble period needs it
		SetJumpSpeed = 0x4101,    /// speed
		/// <summary>
		/// The SetPM codes carry the percentages from PerformanceMatrixData: speed 0x3123, power
		/// 0x3124, pulse width 0x3125, period 0x3126.
		/// </summary>
		SetPMMarkSpeedPct = 0x3123,/// speed percentage (from performance matrix)
    
		SetLaserPower = 0x1102,		 /// power
		SetLaserOffDelay = 0x1103, /// delay
		SetPMLaserPowerPct = 0x3124,/// power percentage (from performance matrix)
    
		SetLaserOnDelay = 0x2104,
		SetWobble = 0x1105,
		LaserWobbleA = SetWobble,	/// frequency period, 256 sine samples
		WobbleEnable = 0x1106,
		SetRaster = 0x6106,				    /// raster on|off, stroke count
		SetRasterLine = 0x8107,		  /// stroke id, start, stop
		SetResetJump = 0x108,				  /// index, delay

		/// <summary>
		/// Carries the matrix X, Y and Z offsets.
		/// </summary>
		SetPMFieldOffset      = 0x6127,
		/// <summary>
		/// Carries the matrix FieldOrientation.
		/// </summary>
		SetPMFieldOrientation = 0x1128,
		SetMotfMode = 0x1109,		 /// MOTF mode
		SetMotfDirection = 0x110b, /// forward|reverse
		EnableMotf = 0x110c,
		SetMotfEnable = EnableMotf,
    
		SetLaserPowerChangeDelay = 0x3109, /// delay

    SetMotfCalFactor = 0x310a,
		WaitForMotfCount = 0x310d, /// count
		WaitForCount = WaitForMotfCount,
		WaitFor = 0x310b,		 /// flag; brackets the external start
		SetFBellRingSpeed = 0x710f, /// x, y, z, speed, reserved
		MotfResetJump = 0x710e,		 /// delay

		SetCorrectionTable = 0x5111, /// index, data[], each columns nBytesPerColumn
		SetActiveCorrectionTable = 0x1112,
		SetFIFOCounter = 0x1113,
		SetLaserModeConfig = 0x1114,
		SetLaserTiming = 0x1115,
		SetLaserPulse = 0x9116,
		SetLaserStandby = 0x9117,
    
		SetPMPulseWidthPct = 0x3125,    /// pulse width percentage (from performance matrix)
		SetPMPulsePeriodPct = 0x3126,   /// pulse period percentage (from performance matrix)
    
		SetLaserFPK = 0x4118,
		SetLaserModDelay = 0x1119,
		SetEnableLaser = 0x111a,
		SetLaserEnableDelay = 0x111b,
		SetLaserEnableTimeout = 0x111c,
		SetGalvoDACConfig = 0x111d,
		WaitForIO = 0x911f,
		PulseExtInEnableB = WaitForIO, /// trigger mode and port, timeout, debounce
		SetLaserPipelineDelay = 0x1120, /// microseconds min/max io setup and hold
		SetMicrovectorDelay = 0x1121,
		SetServoConfig = 0x1122,

		OutputTDData = 0x5400,
		OutputDrawList = 0x1401,
		DrawExec = OutputDrawList,

		/// <summary>
		/// Plain decimal codes from 300 to 310 are kept apart from the hex-coded groups above; new
		/// entries must not reuse them.
		/// </summary>
		SetPolyDelay = 300,		/// microseconds
		SetVariPolyDelayFlag = 301,	/// on|off
		SetJumpDelay = 302,	/// microseconds
		SetVariJumpDelay = 303,	/// min/max/step
		SetMarkDelay = 304,	/// microseconds
		SetPen = 305,	/// pen id
		BeginPixels = 306,
		EndPixels = 307,
		JumpCircleStart = 308,
		JumpCircleEnd = 309,
		StepMotor = 310,
	}
}
