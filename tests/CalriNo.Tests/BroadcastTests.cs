/*
 * Drives the broadcast listener singleton from end to end. Each test attaches a client to a
 * multicast group on loopback port 11000 and polls until advertisements from the controller
 * arrive. It then reads the data back as an XML string, a BaseConfig object or a server list. Send
 * builds a ServerAdPacket and sends it by UDP straight to port 11000, so a test can inject its own
 * advertisement. Every attach is paired with a detach, mostly in finally, because the singleton's
 * receiver stays running while any client remains attached. The "controller" collection keeps
 * these tests from running in parallel with each other.
 */
using System;
using System.Collections;
using System.Threading;
using CalriNo.CommonLib.Protocol;
using CalriNo.LECBroadcast;
using Xunit;

// B1: the broadcast listener, fed by the stand-in controller's advertisements.
[Collection("controller")]
public class BroadcastTests
{
    /// <summary>
    /// Multicast group passed on every attach; the first test shows that two attaches with the same
    /// group, address and port return the same client handle.
    /// </summary>
    const string Group = "224.168.100.2";
    const string Name = "LEC-1 (02:00:7F:00:00:01)";

    static int Attach()
    {
        // Filled through ref by clientAttachBroadcast; a zero return code means the attach
        // succeeded.
        int iClient = 0;
        Assert.Equal(0u, Broadcast.Instance.clientAttachBroadcast(Group, "127.0.0.1", 11000, ref iClient));
        return iClient;
    }

    /// <summary>
    /// Polls up to 50 times at 100 ms intervals (about 5 s) until getBroadcastData returns 0. It
    /// returns whatever the last call left in strData, so callers check the contents rather than a
    /// return code.
    /// </summary>
    static string WaitForData(int piClient, string pstrName, int piType)
    {
        string strData = "";
        for (int i = 0; i < 50 && Broadcast.Instance.getBroadcastData(piClient, pstrName, piType, out strData) != 0; i++)
            Thread.Sleep(100);
        return strData;
    }

    [Fact]
    public void ClientsShareOneReceiverThatStopsWithTheLast()
    {
        Broadcast oBroadcast = Broadcast.Instance;
        int iFirst = Attach();
        int iSecond = Attach();
        Assert.Equal(iFirst, iSecond);
        // Waiting here also ensures at least one advertisement has been taken in before the counts
        // below are read.
        Assert.Contains("<IP>127.0.0.1</IP>", WaitForData(iFirst, Name, 1));

        int iCount;
        Assert.Equal(0u, oBroadcast.getLECServerCount(iFirst, out iCount));
        Assert.True(iCount >= 1);
        string strList;
        Assert.Equal(0u, oBroadcast.getLECServerList(iFirst, out iCount, out strList));
        Assert.Contains("<LEC name=\"" + Name + "\" ip=\"127.0.0.1\" mac=\"02:00:7F:00:00:01\"", strList);
        ArrayList lstNames;
        Assert.Equal(0u, oBroadcast.getLECServerList(iFirst, out iCount, out lstNames));
        Assert.Equal(iCount, lstNames.Count);

        BaseConfig oStat;
        // Type 7 is looked up by IP address string rather than by name, and comes back as a
        // StatInfoData object.
        Assert.Equal(0u, oBroadcast.getBroadcastData(iFirst, "127.0.0.1", 7, out oStat));
        Assert.IsType<StatInfoData>(oStat);
        string strData;
        // An unknown server name gives 8, while an unknown client handle gives 4.
        Assert.Equal(8u, oBroadcast.getBroadcastData(iFirst, "NoSuchServer", 1, out strData));
        Assert.Equal(4u, oBroadcast.getBroadcastData(12345, Name, 1, out strData));

        Advertise(1);
        // The entry key is built from FriendlyName and NodeMACAddress in the same "name (mac)"
        // form as Name.
        Assert.Contains("<StateCode>1</StateCode>", WaitForData(iFirst, "Probe (02:00:00:00:00:99)", 1));
        Assert.Equal(0u, oBroadcast.clientDetachBroadcast(iSecond));
        // One sharer still remains after the first detach, so the handle still works; after the
        // second detach it returns 4 like an unknown handle.
        Assert.Equal(0u, oBroadcast.getLECServerCount(iFirst, out iCount));
        Assert.Equal(0u, oBroadcast.clientDetachBroadcast(iFirst));
        Assert.Equal(4u, oBroadcast.getLECServerCount(iFirst, out iCount));

        // Once the last client has left, nothing receives: this advertisement is not taken in.
        Advertise(2);
        // Gives the state-2 packet time to arrive; if a receiver were still running it would
        // replace the stored state 1.
        Thread.Sleep(300);
        int iAgain = Attach();
        // Still state 1 after reattaching, so stored entries outlived the stopped receiver.
        Assert.Contains("<StateCode>1</StateCode>", WaitForData(iAgain, "Probe (02:00:00:00:00:99)", 1));
        Assert.Equal(0u, oBroadcast.clientDetachBroadcast(iAgain));
    }

    static void Advertise(uint puiStateCode)
    {
        SysInfoData oSys = new SysInfoData();
        oSys.StreamVersion = "StreamVersion0x03d=2";
        oSys.FriendlyName = "Probe";
        oSys.NodeMACAddress = "02:00:00:00:00:99";
        oSys.StateCode = puiStateCode;
        Send(1, oSys.ToBytes(), null);
    }

    /// <summary>
    /// Wraps a payload in a ServerAdPacket with the given opcode and optional address, and sends it
    /// unicast to the listener's port, bypassing the group.
    /// </summary>
    static void Send(uint puiOpcode, byte[] pabData, System.Net.IPAddress pipAddress)
    {
        ServerAdPacket oPacket = new ServerAdPacket();
        oPacket.Address = pipAddress;
        oPacket.Opcode = puiOpcode;
        oPacket.Data = pabData;
        // DataSize must match the payload length.
        oPacket.DataSize = (uint)oPacket.Data.Length;
        byte[] abPacket = oPacket.ToBytes();
        new System.Net.Sockets.UdpClient().Send(abPacket, abPacket.Length, "127.0.0.1", 11000);
    }

    [Fact]
    public void StatInfoOfTwoControllersIsKeptByAddress()
    {
        Broadcast oBroadcast = Broadcast.Instance;
        int iClient = Attach();
        try
        {
            // Ensures the first controller's StatInfo exists, so oFirst read later is real data.
            WaitForData(iClient, "127.0.0.1", 7);
            StatInfoData oStat = new StatInfoData();
            oStat.StreamVersion = "StreamVersion0x03d=2";
            oStat.XPosition = 1234;
            // The second controller's StatInfo must not take the place of the first one's.
            BaseConfig oFirst, oSecond = null;
            for (int i = 0; i < 50 && oBroadcast.getBroadcastData(iClient, "127.0.0.2", 7, out oSecond) != 0; i++)
            {
                Send(7, oStat.ToBytes(), System.Net.IPAddress.Parse("127.0.0.2"));
                Thread.Sleep(100);
            }
            // XPosition 1234 shows the stored object came from the injected packet.
            Assert.Equal((short)1234, ((StatInfoData)oSecond).XPosition);
            Assert.Equal(0u, oBroadcast.getBroadcastData(iClient, "127.0.0.1", 7, out oFirst));
            Assert.NotSame(oFirst, oSecond);
        }
        finally
        {
            oBroadcast.clientDetachBroadcast(iClient);
        }
    }

    [Fact]
    public void StatesArePersistedOrSetOnce()
    {
        Broadcast oBroadcast = Broadcast.Instance;
        int iClient = Attach();
        try
        {
            WaitForData(iClient, Name, 1);
            // Connected without persisting is refused with 5, and an empty name with 8.
            Assert.Equal(5u, oBroadcast.updateBroadcastItemInList(iClient, Name, ConnectionType.Connected, false));
            Assert.Equal(8u, oBroadcast.updateBroadcastItemInList(iClient, "", ConnectionType.Lost, true));

            // A persisted state outlives the next advertisements.
            Assert.Equal(0u, oBroadcast.updateBroadcastItemInList(iClient, Name, ConnectionType.DisconnectedBusy, true));
            // Long enough for the controller to advertise again, so the check sees the state after
            // fresh advertisements.
            Thread.Sleep(2500);
            BaseConfig oSys;
            Assert.Equal(0u, oBroadcast.getBroadcastData(iClient, Name, 1, out oSys));
            Assert.Equal(16u, ((SysInfoData)oSys).StateCode);
            // Clearing the persisted state lets later advertisements show their own StateCode
            // again and leaves the entry as other tests expect.
            Assert.Equal(0u, oBroadcast.updateBroadcastItemInList(iClient, Name, ConnectionType.Null, true));

            // A one-off state is replaced by the next advertisement.
            Assert.Equal(0u, oBroadcast.updateBroadcastItemInList(iClient, Name, ConnectionType.NotFound, false));
            Assert.Equal(0u, oBroadcast.getBroadcastData(iClient, Name, 1, out oSys));
            // The one-off state shows at once; after the next advertisement the controller's own
            // StateCode 0 returns.
            Assert.Equal(512u, ((SysInfoData)oSys).StateCode);
            Thread.Sleep(2500);
            Assert.Equal(0u, oBroadcast.getBroadcastData(iClient, Name, 1, out oSys));
            Assert.Equal(0u, ((SysInfoData)oSys).StateCode);
        }
        finally
        {
            oBroadcast.clientDetachBroadcast(iClient);
        }
    }

    [Fact]
    public void ASilentServerIsAnnouncedAndExpires()
    {
        Broadcast oBroadcast = Broadcast.Instance;
        // Synchronized because the handler runs on the receiver's thread while the test reads the
        // list.
        ArrayList lstStatus = ArrayList.Synchronized(new ArrayList());
        AdvertiseEventHandler oHandler = delegate(object sender, AdvertiseEventArgs e) { lstStatus.Add(e.Status); };
        oBroadcast.OnAdvertiseEvent += oHandler;
        int iClient = Attach();
        try
        {
            // Naming a server that has never advertised creates an entry; the add event is
            // expected by the time the call returns.
            Assert.Equal(0u, oBroadcast.updateBroadcastItemInList(iClient, "Silent", ConnectionType.Disconnected, false));
            Assert.Contains(LECReceiveThread.AdvertiseAddSysInfo, lstStatus.ToArray());
            BaseConfig oSys = null;
            // Waits up to 14 s for the entry of the silent server to be updated.
            for (int i = 0; i < 140 && !lstStatus.Contains(LECReceiveThread.AdvertiseUpdateSysInfo); i++)
                Thread.Sleep(100);
            Assert.Equal(0u, oBroadcast.getBroadcastData(iClient, "Silent", 1, out oSys));
            Assert.Equal(128u, ((SysInfoData)oSys).StateCode);
        }
        finally
        {
            // Unsubscribing keeps the singleton from calling into this test's list after it ends.
            oBroadcast.OnAdvertiseEvent -= oHandler;
            oBroadcast.clientDetachBroadcast(iClient);
        }
    }
}
