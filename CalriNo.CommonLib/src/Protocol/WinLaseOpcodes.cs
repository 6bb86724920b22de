using System.Runtime.InteropServices;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// The list's opcodes are indexes 0 to 30 in a fixed order. Deprecated entries still hold their
	/// numbers, so later values do not shift.
	/// </summary>
	[ComVisible(false)]
    public enum WinLaseOpcodes {
        JumpAbs      = 0,
        LaserOn      = 1,
        LongDelay    = 2,
        MarkAbs      = 3,
        PolaAbs      = 4, // deprecated
        PolbAbs      = 5, // deprecated
        PolcAbs      = 6, // deprecated
        SetPen       = 7,
        EndList      = 8,
        PlaceholdLaserOn = 9,
        SetSpeed     = 10,
        WriteAnalog  = 11, /* bits 0 to 3 are DAC id, 4 to 15 are value */
        WriteDigital = 12, /* write to the digital port - local echo */
        BeginCharacter = 13,
        EndCharacter   = 14,
        TextRadius     = 15,
        TextAscent     = 16,
        TextDescent    = 17,
        /// <summary>
        /// BeginPixels (18) and EndPixels (19) bracket pixel data. Codes 20, 21, 30 and 29 share
        /// names with LECOpcodes, but their values differ there.
        /// </summary>
        BeginPixels  = 18, /* The point is duplciated when drawn with the laser off */
        EndPixels    = 19, /* Not incremented when drawn with the laser off */
        LaserSignalOn  = 20, /* turn on the laser signal. */
        LaserSignalOff = 21, /* turn off the laser signal. */
        JumpFire    =    22, /* NOT YET IMPLEMENTED in winlase */
        BeginCircle =    23,
        EndCircle   =    24,
        BeginText   =    25,
        EndText     =    26,
        JumpCircleStart = 27,
        JumpCircleEnd   = 28,
        StepMotor   =    29,
        WaitForIO   =    30
    }
}
