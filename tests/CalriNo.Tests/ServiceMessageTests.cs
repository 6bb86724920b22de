/*
 * Checks that service messages are recognised from XML and survive the trip to bytes and back.
 * FromXML on an AtPriority object only names the kind of message, while each specific At class
 * parses its own attributes and reports with a bool whether the XML matched it. Its ToBytes output
 * is then read by a matching Reader class or by a byte-array constructor. The encoded form begins
 * with the message id as a 32-bit integer, which several tests read directly with BitConverter.
 */
using System;
using System.Text;
using CalriNo.CommonLib.Protocol;
using Xunit;

// C5: service messages from XML or fields to bytes and back.
public class ServiceMessageTests
{
    [Fact]
    public void PriorityMessagesAreIdentifiedFromXml()
    {
        AtPriority oPriority = new AtPriority();
        // Whitespace around the Msg element is allowed; the Data type must be ServiceData and the
        // Msg id must be a known one, or the result is Unknown.
        Assert.Equal(PriorityIDs.Suspend, oPriority.FromXML("<Data type='ServiceData'> <Msg id='Suspend'/> </Data>"));
        Assert.Equal(PriorityIDs.Interlocks, oPriority.FromXML("<Data type='ServiceData'><Msg id='SetInterlockEnable' config='0x11'/></Data>"));
        Assert.Equal(PriorityIDs.Unknown, oPriority.FromXML("<Data type='JobData'><Msg id='Suspend'/></Data>"));
        Assert.Equal(PriorityIDs.Unknown, oPriority.FromXML("<Data type='ServiceData'><Msg id='Reboot'/></Data>"));
    }

    [Fact]
    public void PriorityMessagesCarryTheirIdAndFields()
    {
        AtAbort oAbort = new AtAbort();
        Assert.True(oAbort.FromXML("<Data type='ServiceData'><Msg id='Abort' reason='Terminate'/></Data>"));
        AtAbortReader oAbortRead = new AtAbortReader(oAbort.ToBytes());
        Assert.Equal(AbortReason.Terminate, oAbortRead.Reason);
        // FromXML returns false when the Msg id belongs to a different message, and does not
        // throw.
        Assert.False(new AtAbort().FromXML("<Data type='ServiceData'><Msg id='Resume'/></Data>"));

        AtInterlocks oInterlocks = new AtInterlocks();
        Assert.True(oInterlocks.FromXML("<Data type='ServiceData'><Msg id='SetInterlockEnable' config='0x1A'/></Data>"));
        // The config attribute is read as hexadecimal, so '0x1A' arrives as 26.
        Assert.Equal(0x1A, new AtInterlocksReader(oInterlocks.ToBytes()).Config);

        // Messages with no fields encode only their id, so the first four bytes carry the whole
        // meaning.
        Assert.Equal((int)PriorityIDs.Suspend, BitConverter.ToInt32(new AtSuspend().ToBytes(), 0));
        Assert.Equal((int)PriorityIDs.Resume, BitConverter.ToInt32(new AtResume().ToBytes(), 0));
        Assert.Equal((int)PriorityIDs.Registers, BitConverter.ToInt32(new AtRegisters().ToBytes(), 0));
        Assert.Equal((int)PriorityIDs.Restart, BitConverter.ToInt32(new AtRestart().ToBytes(), 0));
        Assert.False(new AtResume().FromXML("<Data type='JobData'><Msg id='Resume'/></Data>"));
        Assert.False(new AtRestart().FromXML("<Data type='ServiceData'><Msg id='Suspend'/></Data>"));
    }

    [Fact]
    public void RunAliveAndAdjustRoundTrip()
    {
        AtRun oRun = new AtRun();
        oRun.StorageName = "Job7";
        oRun.RepeatCount = 3;
        oRun.RemoveAfterRun = false;
        // AtRun reads its own bytes through a constructor instead of a separate Reader class.
        AtRun oRunBack = new AtRun(oRun.ToBytes());
        Assert.Equal("Job7", oRunBack.StorageName);
        Assert.Equal(3, oRunBack.RepeatCount);
        Assert.False(oRunBack.RemoveAfterRun);

        AtAlive oAlive = new AtAlive();
        oAlive.Enable = true;
        oAlive.RetryTime = 9;
        AtAliveReader oAliveBack = new AtAliveReader(oAlive.ToBytes());
        Assert.True(oAliveBack.Enable);
        Assert.Equal(9u, oAliveBack.RetryTime);

        AtAdjust oAdjust = new AtAdjust();
        oAdjust.XOffset = -12;
        oAdjust.YGain = 1.5f;
        oAdjust.Mode = AdjustType.ClearOnAbort;
        // The round trip covers a negative int, a float and an enum in one message.
        AtAdjust oAdjustBack = new AtAdjust(oAdjust.ToBytes());
        Assert.Equal(-12, oAdjustBack.XOffset);
        Assert.Equal(1.5f, oAdjustBack.YGain);
        Assert.Equal(AdjustType.ClearOnAbort, oAdjustBack.Mode);
    }

    [Fact]
    public void UpdateRequestIsReadBackByBothReaders()
    {
        AtUpdate oUpdate = new AtUpdate();
        oUpdate.AdditionalInfo = "firmware";
        // File names are appended in order, and both readers must return them in that same order.
        oUpdate.Add("a.bin");
        oUpdate.Add("bb.bin");
        byte[] abPacket = oUpdate.ToBytes();
        Assert.Equal((int)PriorityIDs.Update, BitConverter.ToInt32(abPacket, 0));

        AtUpdateReader oRead = new AtUpdateReader(abPacket);
        Assert.Equal("firmware", oRead.AdditionalInfo);
        Assert.Equal(new object[] { "a.bin", "bb.bin" }, oRead.FileNames.ToArray());

        // FromBytes takes the packet from the info length on, without the id.
        byte[] abBody = new byte[abPacket.Length - 4];
        Array.Copy(abPacket, 4, abBody, 0, abBody.Length);
        AtUpdateReader oFromBytes = new AtUpdateReader();
        oFromBytes.FromBytes(abBody);
        Assert.Equal("firmware", oFromBytes.AdditionalInfo);
        // This reader exposes the list as Filenames, a different property from the FileNames used
        // above, and both must give the same names.
        Assert.Equal(new object[] { "a.bin", "bb.bin" }, oFromBytes.Filenames.ToArray());
    }

    [Fact]
    public void UpdateRequestWithABadLengthIsRefused()
    {
        byte[] abPacket = new byte[12];
        BitConverter.GetBytes(1115).CopyTo(abPacket, 0);
        // An info length of 100 points past the end of the 12-byte buffer.
        BitConverter.GetBytes(100).CopyTo(abPacket, 4);
        Assert.Throws<FormatException>(() => new AtUpdateReader(abPacket));
        byte[] abBody = new byte[8];
        BitConverter.GetBytes(100).CopyTo(abBody, 0);
        // The same overrun is reported as FormatException by the full-packet constructor but as
        // ArgumentException by FromBytes.
        Assert.Throws<ArgumentException>(() => new AtUpdateReader().FromBytes(abBody));
    }

    [Fact]
    public void CorrectionInfoIsReadFromXml()
    {
        AtUpdateCorrInfo oInfo = new AtUpdateCorrInfo();
        // The unknown Other element is skipped, and the numeric text 3 becomes the combination of
        // two transform flags.
        oInfo.FromXML("<Data><ApplyTransforms>3</ApplyTransforms><Other/><ApplyTable>Correction2</ApplyTable></Data>");
        Assert.Equal(AtUpdateCorrInfo.TransformType.Rotation | AtUpdateCorrInfo.TransformType.Offset, oInfo.ApplyTransforms);
        Assert.Equal(AtUpdateCorrInfo.TableType.Correction2, oInfo.ApplyTable);
        // Reading again on the same object replaces the earlier Correction2; the text "Both"
        // leaves ApplyTable at Correction1.
        oInfo.FromXML("<Data><ApplyTable>Both</ApplyTable></Data>");
        Assert.Equal(AtUpdateCorrInfo.TableType.Correction1, oInfo.ApplyTable);
    }
}
