/*
 * Round-trips the wire packets and data records through their byte forms and checks how each
 * constructor handles short or altered input. Each test fills an object's fields, calls ToBytes,
 * feeds the result to the byte-array constructor and compares fields. Some tests also compare the
 * XML that ToXML renders. TransmitPacket accepts truncated or altered bytes without throwing,
 * while ServerAdPacket rejects a buffer that is one byte short.
 */
using System;
using System.Net;
using System.Text;
using CalriNo.CommonLib.Protocol;
using Xunit;

// C3: packets and broadcast data; C6: events and job data.
public class PacketTests
{
    [Fact]
    public void TransmitPacketRoundTrip()
    {
        TransmitPacket oPacket = new TransmitPacket();
        oPacket.Address = IPAddress.Parse("127.0.0.2");
        oPacket.RequestAddress = IPAddress.Parse("127.0.0.3");
        oPacket.Opcode = 6;
        oPacket.Data = new byte[] { 1, 2, 3 };
        oPacket.DataSize = 3;
        byte[] abPacket = oPacket.ToBytes();
        // The encoded length is the fixed header plus exactly DataSize bytes, so three data bytes
        // add 3 to FixedPacketSize.
        Assert.Equal(TransmitPacket.FixedPacketSize + 3, abPacket.Length);
        TransmitPacket oBack = new TransmitPacket(abPacket);
        Assert.Equal("127.0.0.2", oBack.Address.ToString());
        Assert.Equal("127.0.0.3", oBack.RequestAddress.ToString());
        Assert.Equal(6u, oBack.Opcode);
        Assert.Equal(new byte[] { 1, 2, 3 }, oBack.Data);

        // A stream cut inside the data size keeps the fields before it.
        byte[] abCut = new byte[30];
        // Only the first 30 bytes are copied; the rest of abCut stays zero.
        Array.Copy(abPacket, abCut, abCut.Length);
        TransmitPacket oCut = new TransmitPacket(abCut);
        Assert.Equal(6u, oCut.Opcode);
        Assert.Equal(0u, oCut.DataSize);

        // Overwriting the leading byte makes the constructor leave Opcode at 0 and Data null, so a
        // packet with a changed first byte is read as empty instead of throwing.
        abPacket[0] = (byte)'X';
        TransmitPacket oForeign = new TransmitPacket(abPacket);
        Assert.Equal(0u, oForeign.Opcode);
        Assert.Null(oForeign.Data);
    }

    [Fact]
    public void AdvertisementRoundTripAndShortPacket()
    {
        ServerAdPacket oPacket = new ServerAdPacket();
        oPacket.Address = IPAddress.Parse("127.0.0.9");
        oPacket.Opcode = 7;
        oPacket.Data = new byte[] { 9, 8 };
        oPacket.DataSize = 2;
        byte[] abPacket = oPacket.ToBytes();
        ServerAdPacket oBack = new ServerAdPacket(abPacket);
        Assert.Equal("127.0.0.9", oBack.Address.ToString());
        Assert.Equal(7u, oBack.Opcode);
        Assert.Equal(new byte[] { 9, 8 }, oBack.Data);

        // Dropping just the last data byte is enough for ServerAdPacket to throw, unlike
        // TransmitPacket's tolerance of a cut stream above.
        byte[] abShort = new byte[abPacket.Length - 1];
        Array.Copy(abPacket, abShort, abShort.Length);
        Assert.Throws<ArgumentException>(() => new ServerAdPacket(abShort));
    }

    [Fact]
    public void SystemInformationBytesAndXml()
    {
        SysInfoData oSys = new SysInfoData();
        oSys.StreamVersion = "StreamVersion0x03d=2";
        oSys.FriendlyName = "Bench";
        oSys.NodeMACAddress = "02:00:00:00:00:05";
        oSys.Address = IPAddress.Parse("127.0.0.5");
        oSys.TCPPortNumber = 12345;
        oSys.FreeUSBStorage = 77;
        SysInfoData oBack = new SysInfoData(oSys.ToBytes());
        // ServerName is composed on read from FriendlyName followed by the MAC address in
        // parentheses.
        Assert.Equal("Bench (02:00:00:00:00:05)", oBack.ServerName);
        Assert.Equal(77u, oBack.FreeUSBStorage);
        // TCPPortNumber is compared as a ulong, while FreeUSBStorage above is a uint.
        Assert.Equal(12345ul, oBack.TCPPortNumber);
        string strXml = oBack.ToXML();
        Assert.Contains("<IP>127.0.0.5</IP>", strXml);
        Assert.Contains("<Port>12345</Port>", strXml);
    }

    [Fact]
    public void StatusInformationKeepsTheDioWidthOfItsVersion()
    {
        StatInfoData oStat = new StatInfoData();
        oStat.StreamVersion = "StreamVersion0x03d=2";
        // 0x12345 needs more than 16 bits, so it survives only with the wider DIO field of the
        // "=2" version string.
        oStat.CurrentDIO = 0x12345;
        oStat.XPosition = -300;
        oStat.JobDataCounter = 42;
        StatInfoData oBack = new StatInfoData(oStat.ToBytes());
        Assert.Equal(0x12345u, oBack.CurrentDIO);
        Assert.Equal(-300, oBack.XPosition);
        Assert.Equal(42, oBack.JobDataCounter);
        Assert.Contains("<JobDataCntr>42</JobDataCntr>", oBack.ToXML());

        // With the "=1" version the value is kept under 16 bits (0x1234), and JobDataCounter must
        // still read 42, which shows that the fields after the narrower DIO stay aligned.
        oStat.StreamVersion = "StreamVersion0x03d=1";
        oStat.CurrentDIO = 0x1234;
        StatInfoData oNarrow = new StatInfoData(oStat.ToBytes());
        Assert.Equal(0x1234u, oNarrow.CurrentDIO);
        Assert.Equal(42, oNarrow.JobDataCounter);
    }

    [Fact]
    public void EventsAndJobDataBytes()
    {
        EventData oEvent = new EventData();
        // The high word 0x000F0043 is upper half 15 and lower half 0x43, the same layout the
        // session tests wait for as (15 << 16) | 0x43.
        oEvent.PayloadHigh = 0x000F0043;
        oEvent.PayloadLow = 5;
        EventData oBack = new EventData(oEvent.ToBytes());
        Assert.Equal(0x000F0043u, oBack.PayloadHigh);
        Assert.Equal(5u, oBack.PayloadLow);
        Assert.Contains("<PayloadLow>5</PayloadLow>", oBack.ToXML());

        byte[] abJob = { 1, 2, 3 };
        JobData oJob = new JobData(abJob);
        // Changing the caller's array after construction must not reach ToBytes, so JobData keeps
        // its own copy of the bytes.
        abJob[0] = 9;
        Assert.Equal(new byte[] { 1, 2, 3 }, oJob.ToBytes());
        // An empty job or action body encodes to null rather than to a zero-length array.
        Assert.Null(new JobData(new byte[0]).ToBytes());

        ActionData oAction = new ActionData();
        oAction.ActionContent = new byte[] { 4, 5 };
        Assert.Equal(new byte[] { 4, 5 }, oAction.ToBytes());
        oAction.ActionContent = new byte[0];
        Assert.Null(oAction.ToBytes());
    }

    [Fact]
    public void JobMarkerPacksTypePercentAndObject()
    {
        JobMarker oMarker = new JobMarker(MarkerType.ObjectPercent, 100, 7);
        // 0x8000 | (100 << 8) | 7 = 0xE407: the type flag is in the top bit, the percent in the
        // next byte's lower bits, and the object number in the low byte.
        Assert.Equal(0x8000 | (100 << 8) | 7, oMarker.Value);
        JobMarker oBack = new JobMarker(oMarker.Value);
        Assert.Equal(MarkerType.ObjectPercent, oBack.Id);
        Assert.Equal(100, oBack.Percent);
        Assert.Equal(7, oBack.Object);
        // A percent of 200 comes back as 72, which equals 200 & 0x7F, so values above 127 do not
        // keep their high bit.
        Assert.Equal(72, new JobMarker(MarkerType.CyclePercent, 200, 0).Percent);
    }
}
