/*
 * Tests the command layer, reading byte layouts back with BitConverter at fixed offsets. AtCommand
 * maps text names and numeric codes to LECOpcodes and packs text parameters into 16-bit words or
 * 32-bit values. AtObject gathers commands, and ToCommands folds setting commands into the vector
 * commands that follow them, adding lengths and delays. AtJob parses a JobData XML document, wraps
 * it in begin and end commands and compiles the list to bytes. Jobs that cannot compile make
 * FromXML return false.
 */
using System;
using System.Collections;
using CalriNo.CommonLib.Protocol;
using CalriNo.LECSession;
using Xunit;

// C4: job commands and objects; S2: the job compiler.
public class CommandTests
{
    /// <summary>
    /// Reads the 16-bit value at byte offset 2 * piWord, so Word(b, 1) is the first parameter word
    /// after the leading word.
    /// </summary>
    static short Word(byte[] pabBytes, int piWord)
    {
        return BitConverter.ToInt16(pabBytes, 2 * piWord);
    }

    [Fact]
    public void NamesOpcodesAndCountsAgree()
    {
        // Text names need not match the enum names, as "Draw" and "MotfEnable" show.
        Assert.Equal(LECOpcodes.OutputDrawList, AtCommand.ToOpcode("Draw"));
        Assert.Equal(LECOpcodes.EnableMotf, AtCommand.ToOpcode("MotfEnable"));
        Assert.Equal(LECOpcodes.Unknown, AtCommand.ToOpcode("NoSuchCommand"));
        Assert.Equal(LECOpcodes.MarkAbs, AtCommand.ToOpcode(3));
        Assert.Equal(LECOpcodes.WaitForIO, AtCommand.ToOpcode(WinLaseOpcodes.WaitForIO));
        Assert.Equal(LECOpcodes.MarkAbs, AtCommand.ToServerOpcode((int)(ushort)LECOpcodes.MarkAbs));
        Assert.Equal(LECOpcodes.Unknown, AtCommand.ToServerOpcode(4356));
        // MarkAbs takes up to three parameters but needs only two, so the third is optional.
        Assert.Equal(3u, AtCommand.ParameterCount(LECOpcodes.MarkAbs));
        Assert.Equal(2u, AtCommand.ParameterMinCount(LECOpcodes.MarkAbs));
        Assert.Equal(4u, AtCommand.ParameterMinCount(LECOpcodes.WaitForIO));
        // 12 bytes: a 2-byte leading word, one word holding two byte values and two 4-byte values.
        Assert.Equal(12, AtCommand.OpcodeSize(LECOpcodes.WaitForIO));
    }

    [Fact]
    public void TextParametersBecomeWords()
    {
        // WaitForIO: two bytes in one word, then two unsigned 32-bit values.
        byte[] abIO = new AtCommand(LECOpcodes.WaitForIO, new string[] { "2", "1", "100000", "0" }).ToBytes();
        Assert.Equal(12, abIO.Length);
        // "2" lands in the low byte (offset 2) and "1" in the high byte (offset 3), which gives
        // 0x0102.
        Assert.Equal(0x0102, Word(abIO, 1));
        // 100000 does not fit in 16 bits, so it is stored as 32 bits at offset 4, with the final
        // "0" at offset 8.
        Assert.Equal(100000, BitConverter.ToInt32(abIO, 4));

        // Hex words, fixed point and the correction table renumbering.
        Assert.Equal(0x1F, Word(new AtCommand(LECOpcodes.SetServoConfig, new string[] { "1F" }).ToBytes(), 1));
        Assert.Equal(unchecked((short)0x8000), Word(new AtCommand(LECOpcodes.SetMotfCalFactor, new string[] { "1.5" }).ToBytes(), 1));
        // Table 3 is written as 2.
        Assert.Equal(2, Word(new AtCommand(LECOpcodes.SetActiveCorrectionTable, new string[] { "3" }).ToBytes(), 1));
        // 40000 is above 32767, and the constructor itself throws before any bytes are built.
        Assert.Throws<OverflowException>(() => new AtCommand(LECOpcodes.SetJumpSpeed, new string[] { "40000", "1" }));
    }

    [Fact]
    public void LongValuesKeepAllTheirBitsInAnObject()
    {
        AtObject oObject = new AtObject();
        oObject.Add(new AtCommand(LECOpcodes.LongDelay, new string[] { "3000000" }));
        oObject.Add(new AtCommand(LECOpcodes.LaserOn, new string[] { "70000" }));
        oObject.Add(new AtCommand(LECOpcodes.WaitForMotfCount, new string[] { "-5" }));
        byte[] abBytes = oObject.ToBytes();
        // Three commands of 8 bytes each: a leading word, a zero word and a 32-bit value at
        // offsets 4, 12 and 20. The sign of -5 is kept.
        Assert.Equal(24, abBytes.Length);
        Assert.Equal(0, Word(abBytes, 1));
        Assert.Equal(3000000, BitConverter.ToInt32(abBytes, 4));
        Assert.Equal(70000, BitConverter.ToInt32(abBytes, 12));
        Assert.Equal(-5, BitConverter.ToInt32(abBytes, 20));
    }

    [Fact]
    public void VectorsCarryLengthAndDelays()
    {
        AtObject oObject = new AtObject();
        oObject.Add(new AtCommand(LECOpcodes.SetMarkDelay, new string[] { "7" }));
        oObject.Add(new AtCommand(LECOpcodes.JumpAbs, new string[] { "0", "0" }));
        oObject.Add(new AtCommand(LECOpcodes.MarkAbs, new string[] { "3", "4" }));
        ArrayList lstCommands = oObject.ToCommands();
        // SetMarkDelay is absorbed, leaving only the jump and the mark.
        Assert.Equal(2, lstCommands.Count);
        AtCommand oMark = (AtCommand)lstCommands[1];
        // The mark from (0,0) to (3,4) carries its end point, length 5 and the mark delay 7 in the
        // sixth slot.
        Assert.Equal(new object[] { (short)3, (short)4, (short)0, (short)5, (short)0, (short)7 }, oMark.Parameters.ToArray());

        // A cleared object processes its new commands.
        oObject.Clear();
        oObject.Add(new AtCommand(LECOpcodes.SetJumpDelay, new string[] { "100" }));
        oObject.Add(new AtCommand(LECOpcodes.SetVariJumpDelay, new string[] { "90", "1000" }));
        oObject.Add(new AtCommand(LECOpcodes.JumpAbs, new string[] { "0", "0" }));
        oObject.Add(new AtCommand(LECOpcodes.JumpAbs, new string[] { "300", "400" }));
        lstCommands = oObject.ToCommands();
        // After Clear, the new set commands are folded away again, leaving only the two jumps.
        Assert.Equal(2, lstCommands.Count);
        // A jump of 500 within the distance of 1000: 500 * (100 - 90) / 1000.
        Assert.Equal((short)5, ((AtCommand)lstCommands[1]).Parameters[5]);
    }

    [Fact]
    public void CornerDelaysFollowTheTurnPast180Degrees()
    {
        AtObject oObject = new AtObject();
        oObject.Add(new AtCommand(LECOpcodes.SetVariPolyDelayFlag, new string[] { "1" }));
        oObject.Add(new AtCommand(LECOpcodes.SetPolyDelay, new string[] { "100" }));
        oObject.Add(new AtCommand(LECOpcodes.JumpAbs, new string[] { "1000", "0" }));
        oObject.Add(new AtCommand(LECOpcodes.MarkAbs, new string[] { "1000", "1000" }));
        oObject.Add(new AtCommand(LECOpcodes.MarkAbs, new string[] { "1174", "15" }));
        oObject.Add(new AtCommand(LECOpcodes.MarkAbs, new string[] { "2000", "15" }));
        ArrayList lstCommands = oObject.ToCommands();
        // Turns of 170 and 80 degrees: 100 * (1 - cos).
        Assert.Equal((short)198, ((AtCommand)lstCommands[1]).Parameters[5]);
        // From direction (174,-985) to (826,0) the turn is about 80 degrees: 100 * (1 - 0.174) =
        // 82.6, truncated to 82.
        Assert.Equal((short)82, ((AtCommand)lstCommands[2]).Parameters[5]);
    }

    [Fact]
    public void DrawListCarriesCountAndDistances()
    {
        byte[] abDraw = new AtCommand(LECOpcodes.OutputDrawList, new ArrayList(new string[] { "0", "0", "3", "4" })).ToBytes();
        // Four strings make two points; 20 bytes are the leading word plus nine words.
        Assert.Equal(2 + 2 * 9, abDraw.Length);
        // Word 1 holds the point count, and word 8 holds 5, the distance from (0,0) to (3,4).
        Assert.Equal(2, Word(abDraw, 1));
        Assert.Equal(5, Word(abDraw, 8));
    }

    [Fact]
    public void JobCompilesWithBeginAndEndCommands()
    {
        AtJob oJob = new AtJob();
        // Parses the sample job stream kept in ECUtils.
        Assert.True(oJob.FromXML(ECUtils.strTstJobStream));
        ArrayList lstCommands = oJob.ToBeginJobCommands();
        lstCommands.AddRange(oJob.ToCommands());
        lstCommands.AddRange(oJob.ToEndJobCommands());
        Assert.Equal(LECOpcodes.BeginJob, ((AtCommand)lstCommands[0]).Opcode);
        Assert.Equal(LECOpcodes.EndJob, ((AtCommand)lstCommands[lstCommands.Count - 1]).Opcode);
        byte[] abJob = oJob.ToBytes(lstCommands);
        Assert.Equal(0x41, Word(abJob, 0));
        // The 3000000 at byte 12 matches the LongDelay value of the earlier object test.
        Assert.Equal(3000000, BitConverter.ToInt32(abJob, 4 + 4 + 4));

        AtCommand oWobble = null;
        foreach (AtCommand oCommand in lstCommands)
            if (oCommand.Opcode == LECOpcodes.SetWobble)
                oWobble = oCommand;
        // Period word 256 / ((1000 / 4) * 15e-6) = 15, then a quarter sine of amplitude 100.
        Assert.Equal(257, oWobble.Parameters.Count);
        Assert.Equal((short)15, (short)oWobble.Parameters[0]);
        Assert.Equal((short)100, (short)oWobble.Parameters[256]);
    }

    [Fact]
    public void ExternalStartAndMotfWrapTheJob()
    {
        AtJob oJob = new AtJob();
        Assert.True(oJob.FromXML("<Data type='JobData'><JumpAbs>1,2</JumpAbs><MarkAbs>3,4</MarkAbs></Data>"));
        oJob.ExternalStart = true;
        oJob.ExternalPort = 2;
        oJob.EnableMOTF = true;
        // 70000 needs more than 16 bits, so WaitForCount is sized as a long command.
        oJob.MOTFWaitForCount = 70000;
        ArrayList lstCommands = oJob.ToBeginJobCommands();
        lstCommands.AddRange(oJob.ToCommands());
        lstCommands.AddRange(oJob.ToEndJobCommands());
        LECOpcodes[] aeExpected = { LECOpcodes.WaitFor, LECOpcodes.PulseExtInEnableB, LECOpcodes.WaitFor, LECOpcodes.EnableJob,
            LECOpcodes.SetMotfEnable, LECOpcodes.WaitForCount, LECOpcodes.JumpAbs, LECOpcodes.MarkAbs, LECOpcodes.SetFBellRingSpeed, LECOpcodes.JobEnded };
        Assert.Equal(aeExpected.Length, lstCommands.Count);
        for (int i = 0; i < aeExpected.Length; i++)
            Assert.Equal(aeExpected[i], ((AtCommand)lstCommands[i]).Opcode);
        byte[] abJob = oJob.ToBytes(lstCommands);
        Assert.Equal(0x0302, BitConverter.ToInt16(abJob, 8 + 2));
        // Sizes in the order of aeExpected: WaitFor 8, PulseExtInEnableB 12, WaitFor 8, EnableJob
        // 4, SetMotfEnable 4, WaitForCount 8, JumpAbs 16, MarkAbs 16, SetFBellRingSpeed 12 and
        // JobEnded 4, for 92 bytes.
        Assert.Equal(8 + 12 + 8 + 4 + 4 + 8 + 16 + 16 + 12 + 4, abJob.Length);
    }

    [Fact]
    public void JobsThatCannotCompileAreRefused()
    {
        // Refused: the wrong document type, an unknown command, MarkAbs below its two-parameter
        // minimum, and a Draw with no points.
        Assert.False(new AtJob().FromXML("<Data type='LensConfigData'/>"));
        Assert.False(new AtJob().FromXML("<Data type='JobData'><NoSuchCommand/></Data>"));
        Assert.False(new AtJob().FromXML("<Data type='JobData'><MarkAbs>1</MarkAbs></Data>"));
        Assert.False(new AtJob().FromXML("<Data type='JobData'><Draw></Draw></Data>"));
        // A wobble needs the mark speed before it.
        Assert.False(new AtJob().FromXML("<Data type='JobData'><Set id='Wobble'>1000,100</Set></Data>"));
    }
}
