using System;
using System.Collections;
using System.Threading;
using CalriNo.CommonLib.Protocol;
using CalriNo.LECSession;
using Xunit;

// S1: the Session against the stand-in controller, as ECSession calls it.
[Collection("controller")]
public class SessionTests : IDisposable
{
    /// <summary>
    /// The limit passed to each Session call; a single value keeps all calls to the same bound.
    /// </summary>
    const uint Timeout = 1500;
    Session m_oSession = new Session();
    /// <summary>
    /// Handlers add to these lists while the test thread reads them, so each list is wrapped with
    /// ArrayList.Synchronized.
    /// </summary>
    ArrayList m_lstMessages = ArrayList.Synchronized(new ArrayList());
    ArrayList m_lstData = ArrayList.Synchronized(new ArrayList());
    ArrayList m_lstConnections = ArrayList.Synchronized(new ArrayList());

    public SessionTests()
    {
        m_oSession.OnMessageEvent += delegate(uint hi, uint lo) { m_lstMessages.Add(new uint[] { hi, lo }); };
        m_oSession.OnDataEvent += delegate(uint hi, uint lo, string xml) { m_lstData.Add(xml); };
        m_oSession.OnConnectionEvent += delegate(string name, bool connected) { m_lstConnections.Add(name + "=" + connected); };
    }

    /// <summary>
    /// Runs after every test; logging out of a session that never logged in must not fail the test.
    /// </summary>
    public void Dispose()
    {
        m_oSession.logoutSession(Timeout);
    }

    /// <summary>
    /// Polls up to 300 times at 10 ms, about 3 seconds, and returns whether the list reached the
    /// count.
    /// </summary>
    static bool WaitFor(ArrayList plstItems, int piCount)
    {
        for (int i = 0; i < 300 && plstItems.Count < piCount; i++)
            Thread.Sleep(10);
        return plstItems.Count >= piCount;
    }

    uint[] WaitForMessage(uint puiPayloadHigh)
    {
        for (int i = 0; i < 300; i++)
        {
            // ToArray takes a snapshot so that events added during the scan do not break the
            // enumeration.
            foreach (uint[] auiMessage in m_lstMessages.ToArray())
                if (auiMessage[0] == puiPayloadHigh)
                    return auiMessage;
            Thread.Sleep(10);
        }
        // A null result makes the callers' NotNull assertion fail after about 3 seconds.
        return null;
    }

    void Login()
    {
        Assert.Equal(0u, m_oSession.loginSession("", "127.0.0.1", 12200, "", "", Timeout));
    }

    [Fact]
    public void LoginAndLogoutRaiseConnectionEvents()
    {
        Login();
        Assert.Equal("127.0.0.1=True", m_lstConnections[0]);
        Assert.Equal(0u, m_oSession.logoutSession(Timeout));
        Assert.True(WaitFor(m_lstConnections, 2));
        Assert.Equal("127.0.0.1=False", m_lstConnections[1]);
        // A second logout also returns 0, so logging out is repeatable.
        Assert.Equal(0u, m_oSession.logoutSession(Timeout));
    }

    [Fact]
    public void LoginToAClosedPortFails()
    {
        // Port 12300 has no listener, and the result 2 is the same code that calls made before
        // login return.
        Assert.Equal(2u, m_oSession.loginSession("", "127.0.0.1", 12300, "", "", Timeout));
    }

    [Fact]
    public void CallsBeforeLoginFindNoConnection()
    {
        string strData;
        Assert.Equal(2u, m_oSession.requestFixedData(5, "LECControlConfig", out strData, Timeout));
        Assert.Equal(2u, m_oSession.sendPriorityData("<Data type='ServiceData'> <Msg id='Suspend'/> </Data>", Timeout));
    }

    [Fact]
    public void FixedDataIsWrittenAndReadBack()
    {
        Login();
        string strData;
        Assert.Equal(0u, m_oSession.requestFixedData(5, "LECControlConfig", out strData, Timeout));
        ControlConfigData oControl = new ControlConfigData();
        oControl.FromXML(strData);
        oControl.LensFile = "LensUnderTest";
        Assert.Equal(0u, m_oSession.sendFixedData(oControl.ToXML(), "ControlUnderTest", Timeout));
        // The send is confirmed by an event whose high payload is (15 << 16) | 0x43 = 0x000F0043.
        Assert.NotNull(WaitForMessage((15u << 16) | 0x43));

        // Reading under the lower-case name still finds the record, so name lookup here ignores
        // case.
        Assert.Equal(0u, m_oSession.requestFixedData(5, "controlundertest", out strData, Timeout));
        Assert.Contains("<LensFile>LensUnderTest</LensFile>", strData);
        // Fields the test did not change, such as PerformanceFile, are still present after the
        // round trip.
        Assert.Contains("<PerformanceFile>", strData);
    }

    [Fact]
    public void FixedDataErrors()
    {
        Login();
        string strData;
        // An unknown data type, a malformed or unknown XML type, and plain text are all refused
        // with 15, while an unknown name gets 11.
        Assert.Equal(15u, m_oSession.requestFixedData(0x99, "LECControlConfig", out strData, Timeout));
        Assert.Equal(11u, m_oSession.requestFixedData(5, "NoSuchName", out strData, Timeout));
        Assert.Equal(15u, m_oSession.sendFixedData("<Data type='NoSuchData'/>", "X", Timeout));
        Assert.Equal(15u, m_oSession.sendFixedData("no xml", "X", Timeout));
    }

    [Fact]
    public void JobStreamRunsAndIsSavedAndListed()
    {
        Login();
        Assert.Equal(0u, m_oSession.sendStreamData(ECUtils.strTstJobStream, Timeout));
        Assert.NotNull(WaitForMessage(0x41));
        Assert.NotNull(WaitForMessage(0x42));

        Assert.Equal(0u, m_oSession.saveJobData(1, "", ECUtils.strTstJobStream, 1, Timeout));
        // Saving the same stream again with the last argument 0 is refused with 26, while the
        // first save with 1 succeeded.
        Assert.Equal(26u, m_oSession.saveJobData(1, "", ECUtils.strTstJobStream, 0, Timeout));
        int iCount;
        string strNames;
        Assert.Equal(0u, m_oSession.requestJobNameList(1, out iCount, out strNames, Timeout));
        Assert.True(iCount >= 1);
        // An empty name is stored as "StreamData.txt".
        Assert.Contains("name=\"StreamData.txt\"", strNames);
        Assert.Equal(12u, m_oSession.requestJobNameList(5, out iCount, out strNames, Timeout));
    }

    [Fact]
    public void JobStorageIsManaged()
    {
        Login();
        Assert.Equal(0u, m_oSession.saveJobData(0, "first", ECUtils.strTstJobStream, 1, Timeout));
        // The trace shows the meaning of the codes: operation 1 moves "first" to "second", so the
        // next call on "first" gets 30, meaning the source is missing.
        Assert.Equal(0u, m_oSession.manageJobData(0, "first", "second", 1, Timeout));
        Assert.Equal(30u, m_oSession.manageJobData(0, "first", "third", 2, Timeout));
        // Operation 2 leaves "second" in place and creates "third", so moving "second" onto
        // "third" then gets 26, meaning the target exists.
        Assert.Equal(0u, m_oSession.manageJobData(0, "second", "third", 2, Timeout));
        Assert.Equal(26u, m_oSession.manageJobData(0, "second", "third", 1, Timeout));
        // Operation 7 is rejected with 9; operation 0 removes "second", and repeating it gets 30
        // because the name is gone.
        Assert.Equal(9u, m_oSession.manageJobData(0, "second", "", 7, Timeout));
        Assert.Equal(0u, m_oSession.manageJobData(0, "second", "", 0, Timeout));
        Assert.Equal(30u, m_oSession.manageJobData(0, "second", "", 0, Timeout));
    }

    [Fact]
    public void StreamDataThatIsNeitherJobNorConfigurationIsRefused()
    {
        Login();
        // Stream data must be job or configuration data: a ServiceData message, an unknown job
        // command, and a LensConfigData body given to saveJobData all get 15.
        Assert.Equal(15u, m_oSession.sendStreamData("<Data type='ServiceData'><Msg id='Suspend'/></Data>", Timeout));
        Assert.Equal(15u, m_oSession.sendStreamData("<Data type='JobData'><NoSuchCommand/></Data>", Timeout));
        Assert.Equal(15u, m_oSession.saveJobData(1, "x", "<Data type='LensConfigData'/>", 1, Timeout));
    }

    [Fact]
    public void PriorityMessagesAreAnsweredByEvents()
    {
        Login();
        Assert.Equal(0u, m_oSession.sendPriorityData("<Data type='ServiceData'> <Msg id='Suspend'/> </Data>", Timeout));
        // Each priority message is answered by an event whose high payload is its own number
        // shifted left by 16 and combined with 0x43.
        Assert.NotNull(WaitForMessage((13u << 16) | 0x43));
        Assert.Equal(0u, m_oSession.sendPriorityData("<Data type='ServiceData'> <Msg id='Resume'/> </Data>", Timeout));
        Assert.NotNull(WaitForMessage((14u << 16) | 0x43));
        Assert.Equal(0u, m_oSession.sendPriorityData("<Data type='ServiceData' rev='1.0'> <Msg id='Abort' reason='Job'/> </Data>", Timeout));
        // For Abort and SetInterlockEnable, the low payload echoes the reason and the config value
        // that were sent.
        Assert.Equal((uint)AbortReason.Job, WaitForMessage((9u << 16) | 0x43)[1]);
        Assert.Equal(0u, m_oSession.sendPriorityData("<Data type='ServiceData' rev='1.0'> <Msg id='SetInterlockEnable' config='0x11'/> </Data>", Timeout));
        Assert.Equal(0x11u, WaitForMessage((17u << 16) | 0x43)[1]);
        Assert.Equal(0u, m_oSession.sendPriorityData("<Data type='ServiceData'> <Msg id='Restart'/> </Data>", Timeout));
        Assert.NotNull(WaitForMessage((1u << 16) | 0x43));
        // Reboot is not a known priority message, so it is refused with 15 instead of being sent.
        Assert.Equal(15u, m_oSession.sendPriorityData("<Data type='ServiceData'> <Msg id='Reboot'/> </Data>", Timeout));
    }

    [Fact]
    public void RegistersArriveAsDataEvent()
    {
        Login();
        // Interlocks are set before GetRegisters, so the register dump must show the 0x5 just
        // written.
        Assert.Equal(0u, m_oSession.sendPriorityData("<Data type='ServiceData' rev='1.0'> <Msg id='SetInterlockEnable' config='0x5'/> </Data>", Timeout));
        Assert.Equal(0u, m_oSession.sendPriorityData("<Data type='ServiceData' rev='1.0'> <Msg id='GetRegisters'/> </Data>", Timeout));
        // The registers come back as a data event with XML, not as a message event.
        Assert.True(WaitFor(m_lstData, 1));
        string strXml = (string)m_lstData[0];
        Assert.Contains("type=\"HardwareState\"", strXml);
        Assert.Contains("<DIO.Interlock>0x5</DIO.Interlock>", strXml);
    }
}
