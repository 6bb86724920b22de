/*
 * Exercises the application's helpers that need no user interface: reading the local address from
 * the registry, finding a controller by broadcast, reading and writing fixed data through
 * ECSession, the XML helpers, error logging, and console colours. The "controller" collection
 * keeps these tests from running in parallel with the session tests that use the same address and
 * port. Connected objects are always detached in a finally block so that a failed assertion does
 * not leave a connection open.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The program's own parts that need no dialog: P1 local address, P2 finding the controller,
// P4 fixed data through ECSession, U1 ECUtils.
[Collection("controller")]
public class ProgramTests
{
    [Fact]
    public void LocalAddressComesFromTheOneInterface()
    {
        // Calling the empty Use method forces TestRegistry's static constructor to run, which sets
        // the registry path before GetLocalIPAddress reads the interface key.
        TestRegistry.Use();
        string strAddress;
        ECUtils.GetLocalIPAddress(out strAddress);
        Assert.Equal("127.0.0.1", strAddress);

        // The static address as a single string, then as an empty list.
        RegistryKey oKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\{5e1a2c9b-0d3f-4a7e-9b61-2f8c4d7a1e03}", true);
        try
        {
            oKey.SetValue("IPAddress", "127.0.0.1");
            ECUtils.GetLocalIPAddress(out strAddress);
            Assert.Equal("127.0.0.1", strAddress);
            oKey.SetValue("IPAddress", new string[0]);
            ECUtils.GetLocalIPAddress(out strAddress);
            Assert.Equal("0.0.0.0", strAddress);
        }
        finally
        {
            // Restores the one-element multi-string so later tests read the original address.
            oKey.SetValue("IPAddress", new string[] { "127.0.0.1" });
        }
    }

    [Fact]
    public void BroadcastFindsTheControllerAndItsPort()
    {
        ECBroadcast oBroadcast = new ECBroadcast("127.0.0.1");
        try
        {
            int iCount;
            string strList;
            // A result of 0 means the search succeeded; iCount and strList then hold the number of
            // controllers and their XML list.
            Assert.Equal(0u, oBroadcast.SearchEC1000s(out iCount, out strList, 6));
            string strName = "";
            // Stops at the first name that starts with "LEC-1", or after the last entry; in that
            // case strName keeps the last name read.
            for (int i = 0; i < iCount && strName.IndexOf("LEC-1") != 0; i++)
                ECUtils.ReadFromXML(strList, i, ECUtils.strLEC, ECUtils.strName, out strName);
            string strInfo;
            oBroadcast.ReadStatInfo(strName, out strInfo);
            Assert.Contains("StatInfoData", strInfo);
            // ReadSysInfo is what sets the strCurr fields checked below, so they are asserted only
            // after it.
            oBroadcast.ReadSysInfo(strName, out strInfo);
            Assert.Equal("127.0.0.1", oBroadcast.strCurrECAddress);
            Assert.Equal(12200, oBroadcast.iCurrECPortNumber);
            Assert.Equal("1.0.0", oBroadcast.strCurrServerVer);
        }
        finally
        {
            oBroadcast.Detach();
        }
    }

    [Fact]
    public void FixedDataIsReadWrittenAndNamesTheSlots()
    {
        ECSession oSession = new ECSession("127.0.0.1", "127.0.0.1", 12200);
        Assert.True(oSession.Attach());
        try
        {
            string strData;
            // Slots 1 and 7 read back with 0, while slot 8 is refused with 1.
            Assert.Equal(0u, oSession.ReadFixData(out strData, 1));
            Assert.Equal("LECGLobalConfig", oSession.StorageName(7));
            Assert.Equal("LECCorr2", oSession.StorageName(6));
            // Writing back unchanged data checks the write path without altering the controller's
            // state for other tests.
            Assert.Equal(0u, oSession.WriteFixData(strData, 1));
            Assert.Equal(0u, oSession.ReadFixData(out strData, 7));
            Assert.Contains("PerformanceMatrixData", strData);
            Assert.Equal(1u, oSession.ReadFixData(out strData, 8));
        }
        finally
        {
            oSession.Detach();
        }
    }

    [Fact]
    public void XmlHelpersFindAndReplaceValues()
    {
        // The first ReadFromXML argument picks the element by zero-based index and the next by
        // tag, and an attribute name of null returns the inner text instead.
        string strList = "<LECs><LEC name='A'/><LEC name='B'/></LECs>";
        string strOut;
        ECUtils.ReadFromXML(strList, 1, "LEC", "name", out strOut);
        Assert.Equal("B", strOut);
        ECUtils.ReadFromXML(strList, 2, "LEC", "name", out strOut);
        // Index 2 is past the two LEC elements, so the result is an empty string, not an
        // exception.
        Assert.Equal("", strOut);
        ECUtils.ReadFromXML("<R><A>1</A><A>2</A></R>", 1, "A", null, out strOut);
        Assert.Equal("2", strOut);

        string strXml = "<R><P><E a='1'>one</E></P><Q><E a='2'>two</E></Q></R>";
        // Index 0 finds the first E in document order even though the two E elements sit under
        // different parents.
        ECUtils.ReadFromXML(strXml, 0, "E", null, out strOut);
        Assert.Equal("one", strOut);
        ECUtils.ReadFromXML(strXml, 0, "E", "a", out strOut);
        Assert.Equal("1", strOut);

        // A parent of "Q" limits the write to the E inside Q, while the empty parent on the next
        // call targets the first E in the whole document.
        ECUtils.WriteToXML(ref strXml, 0, "Q", "E", null, "zwei");
        ECUtils.WriteToXML(ref strXml, 0, "", "E", "a", "9");
        // The rewritten XML uses double-quoted attributes, so the string is reserialised rather
        // than edited in place.
        Assert.Contains("<E a=\"2\">zwei</E>", strXml);
        ECUtils.ReadFromXML(strXml, 0, "E", "a", out strOut);
        Assert.Equal("9", strOut);
    }

    [Fact]
    public void ErrorsAreExplainedAndLogged()
    {
        string strFile = Path.GetTempFileName();
        TextWriter oConsole = Console.Out;
        StringWriter oOut = new StringWriter();
        // Console output is captured so the test can show that LogWrite after LogClose still
        // reaches the console.
        Console.SetOut(oOut);
        try
        {
            ECUtils.LogOpen(strFile);
            // Code 0 is logged as a SUCCESS line; non-zero codes are logged as FAILED with the
            // code and a text taken from the code.
            ECUtils.DisplayErr(0, "cS.sendStreamData", "0", "", "");
            ECUtils.DisplayErr(11, "cS.requestFixedData", "LECLens", "00000002", "");
            ECUtils.DisplayErr(6, "cS.x", "", "", "");
            ECUtils.LogClose();
            // The log file is closed at this point, so this line must appear only in the captured
            // console output.
            ECUtils.LogWrite("after close");
        }
        finally
        {
            Console.SetOut(oConsole);
        }
        string strLog = File.ReadAllText(strFile);
        File.Delete(strFile);
        Assert.Contains("SUCCESS cS.sendStreamData( 0,  )  SUCCESS", strLog);
        Assert.Contains("FAILED  cS.requestFixedData( LECLens, 00000002 ) FAILED err= 11", strLog);
        Assert.Contains("Requested data not found in EC device", strLog);
        Assert.Contains("ERROR: 6 - Unknown error", strLog);
        Assert.DoesNotContain("after close", strLog);
        Assert.Contains("after close", oOut.ToString());
    }

    [Fact]
    public void ConsoleColourGoesThroughTheKernel32StandIn()
    {
        // Init, change, restore and end run in that order; initialisation and ending report 0, and
        // the two colour calls report true.
        Assert.Equal(0, ECUtils.ConsoleInit());
        Assert.True(ECUtils.ConsoleChangeColor());
        Assert.True(ECUtils.ConsoleRestoreColor());
        Assert.Equal(0, ECUtils.ConsoleEnd());
    }
}
