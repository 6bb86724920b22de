using System;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Register definitions for the FPGA.
	///
	/// Suffixes:
	/// ARM - used by the host system (ARM CPU or BFIN computer)
	/// FPGA - used by the FPGA ( Eg. TDCursor Read)
	/// Render - used by the Render path (FPGA only)
	/// Entry - used by the core driver
	///
	/// All IRQ cleanup MUST utilize command write identifiers (1 thru 0xFFFE)
	/// for consistancy.
	/// </summary>
	public enum MecFPGARegister
	{
		/// <summary>
		/// Marks an invalid register number and is never a real index.
		/// </summary>
		MecReg_ILLEGAL = -1,

		MecReg_CMDFIFOPEEK = 0,  //CMD00a CMD00h
		 /* COMMAND BUILD REGISTER - POP ONLY DO NOT ADVANCE THE FIFO */

		MecReg_CONFIG = 1,  //CONFIG 
		 /* CONTROL STATUS REGISTER - FPGA LOADS THE REGISTER */

		MecReg_CONTROL = 2,  //CTNL 
		 /* CONFIG CONTROL REGISTER - ARMCPU LOADS THE CONTROL REGISTER */

		MecReg_STATUS = 3,	// STATUS 
		 /* FPGA STATUS REGISTER - THE FPGA SETS THIS REGISTER AS REQUIRED */

		MecReg_INTR2FPGACS = 4,   // INTR2FPGACS 
		 /* INTERRUPT PROCESING CONTROL STATUS */

		MecReg_INTR2FPGACOM = 5,   // INT2FPGACOM 
		 /* INTERRUPT PROCESING CONTROL COMMAND */

		MecReg_INTR2FPGADATA = 6,  // INT2FPGADATA 
		 /* INTERRUPT PROCESING CONTROL DATA */

		MecReg_INTR2FPGAREPLY = 7,  // INT2FPGAREPLY 
		 /* INTERRUPT PROCESING CONTROL REPLY DATA */

		MecReg_INTR2ARMCS = 8,   // INT2ARMCS
		 /* INTERRUPT PROCESING CONTROL STATUS */

		MecReg_INTR2ARMCOM1 = 9,   // INT2ARMCOM1
		 /* INTERRUPT PROCESING CONTROL COMMAND INTERRUPT 1 */

		MecReg_INTR2ARMDATA1 = 10,   // INT2ARMDATA1 
		 /* INTERRUPT PROCESING CONTROL DATA INTERRUPT 1 */

		MecReg_INTR2ARMREPLY1 = 11,   // INT2ARMREPLY1 
		 /* INTERRUPT PROCESING CONTROL REPLY INTERRUPT 1 */
     
		MecReg_INTR2ARMCOM2 = 12,  // INT2ARMCOM2
		 /* INTERRUPT PROCESING CONTROL COMMAND INTERRUPT 2*/

		MecReg_INTR2ARMDATA2 = 13,   // INT2ARMDATA2
		 /* INTERRUPT PROCESING CONTROL DATA INTERRUPT 2 */

		MecReg_INTR2ARMREPLY2 = 14,   // INT2ARMREPLY2
		 /* INTERRUPT PROCESING CONTROL REPLY INTERRUPT 2 */

		MecReg_CURRENTCMD = 15,  //RCMD
		 /* 4 Byte RO register for current running command */

		MecReg_CURRENTCMDCOUNT = 16,  // RCMDCOUNT
		 /* epoch count when the current command was loaded */

		MecReg_CURRENTSERVO = 17,  // RSERVO
		 /* 4 Byte RO register for current servo state */

		MecReg_CURRENTDACX = 18,  //RDACX
		 /* 2 Byte RO register for current DACX value */

		MecReg_CURRENTDACY = 19,  //RDACY
		 /* 2 Byte RO register for current DACY value */

		MecReg_CURRENTDACZ = 20,  //RDACZ
		 /* 2 Byte RO register for current DACZ value */

		MecReg_CURRENTT1DAC = 21,  //RT1DAC
		 /* 2 Byte RO register for current DACT1 value */

		MecReg_CURRENTT2DAC = 22,  //RT2DAC
		 /* 2 Byte RO register for current DACT2 value */

		MecReg_CURRENTXY2CTRL = 23,  //RXY2CTRL
		 /* 4 Byte RO register for current XY2-100 Configutation from fpga */

		MecReg_CURRENTXY2CHAN1 = 24,  //RXY2CHL1
		 /* 8 Byte RO register for current XY2-100 Configutation from fpga */

		MecReg_CURRENTXY2CHAN2 = 25,  //RXY2CHL2
		 /* 8 Byte RO register for current XY2-100 Configutation from fpga */

		MecReg_CURRENTXY2CHAN3 = 26,  //RXY2CHL3
		 /* 2 Byte RO register for current XY2-100 Configutation from arm */

		MecReg_CURRENTXY2STAT = 27,  //RXY2STAT
		 /* 2 Byte RO register for current XY2-100 Configutation from arm */

		MecReg_CURRENTLSRCTRL = 28,  //RLSRCTRL
		 /* 2 Byte RO register for current LSRCTRL */

		MecReg_CURRENTLSRPOWER = 29,  //RLSRPWR
		 /* 2 Byte RO register for current power value */

		MecReg_CURRENTLSRFREQ = 30,	// RLSRFREQ
		 /* 2 Byte RO register for current FREQ value */

		MecReg_CURRENTMOTF = 31,  // RMOTF
		 /* 2 Byte RO register for last received motf count value */

		MecReg_CURRENTDIO = 32,  // RDIO
		 /* 2 Byte RO register for DIO input bits */

		MecReg_CURRENTARMGPIO = 33,  // RARMGPIO
		 /*  Byte RO register for ARM GPIO input bits */

		MecReg_CURRENTTIMESTAMP = 34,	// RTIME
		 /* 4 Byte RO register for current FPGA running timestamp */

		MecReg_FPGASYNC = 35,  // ECHOSYNC
		 /* 4 Byte WO register for sync signalling */

		MecReg_FPGAECHO = 36,  // ECHOREGISTER

		/// <summary>
		/// X, Y and Z vector state take consecutive numbers from 37 to 39, and code may index them
		/// as a run.
		/// </summary>
		MecReg_CURRENTVECTX = 37,  //RVECT
		 /* 2 Byte RO register for current line internal state machine registers */

		MecReg_CURRENTVECTY = 38,  /* see above */

		MecReg_CURRENTVECTZ = 39,  /* see above */

		MecReg_MICROSTEPMISSCOUNT = 40, //RMICROMK

		/// <summary>
		/// Unlike register 0, reading this one advances the command FIFO.
		/// </summary>
		MecReg_CMDFIFODATA = 41,  //CMD00a CMD00h
		 /* COMMAND BUILD REGISTER - pop and advanc thge fifo add 1 sample */

		MecReg_LAST = 42,
		/// <summary>
		/// MecReg_LAST is one past the final real register, so 0 to 41 is the valid index range.
		/// MecReg_ALL requests every register and is not an index.
		/// </summary>
		MecReg_ALL = 43
	}
}
