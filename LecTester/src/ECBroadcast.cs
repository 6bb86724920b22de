/*
 * Wraps one tester's attachment to the shared LECBroadcast multicast service. The constructor
 * attaches and keeps the client id, which every later call passes back. SearchEC1000s polls the
 * list of controllers. ReadSysInfo and ReadStatInfo block until data for a named controller
 * arrives, and Detach ends the attachment. ReadSysInfo also fills the public version, address and
 * port fields from the system info XML, so those fields hold real values only after it returns.
 */
using System;
using System.Threading;
using CalriNo.LECBroadcast;

// -------------------------------------------------------------------------
public class ECBroadcast
{
    ILecBroadcast iA = null;
    /// <summary>
    /// Set through the ref argument of clientAttachBroadcast; a failed attach is only logged, so
    /// later calls use whatever value is left here.
    /// </summary>
    int piClientId = 0;

    #region --> END USER FUNCTIONS

    //-----------------------------------------------------------------------
    public string strCurrServerVer;
    public string strCurrFpgaVer;
    public string strCurrECAddress;
    public int iCurrECPortNumber;

    //-----------------------------------------------------------------------
    const String strAddress = "224.168.100.2";
    /// <summary>
    /// The multicast group and port for the attach; only the local address comes from the caller.
    /// </summary>
    const int iPortNumber = 11000;

    //-----------------------------------------------------------------------
    public ECBroadcast(string strLocalAddress)
    {
        // Defined values before ReadSysInfo fills these fields.
        strCurrECAddress = "";
        iCurrECPortNumber = 0;
        try
        {
            // Create an instance and query the object
            ECUtils.LogWrite("Creating BROADCAST object. ");
            ECUtils.LogWrite("Querying BROADCAST Interface. ");
            // Broadcast.Instance gives the one shared broadcast object.
            iA = Broadcast.Instance;

            // Issue a clientAttach on the Broadcast interface
            if (0 != iA.clientAttachBroadcast(strAddress, strLocalAddress, iPortNumber, ref piClientId))
            {
                ECUtils.LogWrite("\n iA.clientAttachBroadcast(" + strLocalAddress + ") FAILED. piClientId= " + piClientId);
            }
            else
            {
                ECUtils.LogWrite("\n iA.clientAttachBroadcast(" + strLocalAddress + ") Suceeded. piClientId= " + piClientId);
            }

        }
        catch (Exception ex)
        {
            // Errors while creating or attaching are logged and swallowed, so the constructor
            // itself does not throw.
            ECUtils.LogWrite("\nUnexpected LECBroadcast server exception: " + ex.Message);
        }
    }

    //-----------------------------------------------------------------------
    public void Detach()
    {
        ECUtils.LogWrite("\n\n Exiting.  clientDetachBroadcast( ) .......");
        // The detach status is not checked; the half-second pause follows every call.
        iA.clientDetachBroadcast(piClientId);
        Thread.Sleep(500);
    }

    //-----------------------------------------------------------------------
    public uint SearchEC1000s(out int iServerCount, out string strServerList, int iPollCnt)
    {
        strServerList = "";
        iServerCount = 0;
        uint status = 0;
        // Each poll overwrites the count and list, so only the last poll's results are kept; with
        // iPollCnt 3 this takes about three seconds. An iPollCnt of 0 or less skips polling,
        // leaves the count at 0 and returns 1.
        for (int i = 0; i < iPollCnt; i++)
        {
            status = iA.getLECServerList(piClientId, out iServerCount, out strServerList);
            Console.Write("{0}", iServerCount);
            System.Threading.Thread.Sleep(1000);
        }
        ECUtils.LogWrite(" - Poll found " + iServerCount.ToString() + " target(s)\n");
        // Returns 1 when nothing is found, even if the last poll returned status 0, so Main stops.
        if (iServerCount == 0) return (1);
        else return (status);
    }

    //-----------------------------------------------------------------------
    public void ReadSysInfo(string strECName, out string strSysInfo) {
    
        uint status = 0;
        strSysInfo = "";
        // Seeded nonzero so the loop makes at least one request.
        status = 1;
        // Retries once a second with no limit; this blocks until the controller answers.
        while ( status  != 0 )
        {
          status = iA.getBroadcastData(piClientId, strECName, (int)BroadcastType.SYSTEM_INFO, out strSysInfo);
          if (0 == status)
          {
            ECUtils.LogWrite("\n\n SUCCESS iA.getBroadcastData('" + strECName + "', 0x00000001)\n");
            // Fills the public fields using the element names held in ECUtils; strCurrECAddress is
            // replaced by the address the controller reports.
            ECUtils.ReadFromXML(strSysInfo, 0, ECUtils.strAVer, null, out strCurrServerVer);
            ECUtils.ReadFromXML(strSysInfo, 0, ECUtils.strFPGAFirmVer, null, out strCurrFpgaVer );
            ECUtils.ReadFromXML(strSysInfo, 0, ECUtils.strIP, null, out strCurrECAddress);
            String strPort = "";
            ECUtils.ReadFromXML(strSysInfo, 0, ECUtils.strPort, null, out strPort);
            // Throws FormatException if the port text is missing or not a number.
            iCurrECPortNumber = Convert.ToInt32(strPort);
          }
          else
          {
              System.Console.Write(".");
              Thread.Sleep(1000);
          }
        }
    }

    //-----------------------------------------------------------------------
    public void ReadStatInfo(string strECName, out string strStatInfo)
    {

        uint status = 0;
        strStatInfo = "";
        // Seeded nonzero so at least one request is made.
        status = 1;
        // Retries once a second with no retry limit.
        while (status != 0)
        {
            // Unlike ReadSysInfo, the status XML is only returned; no fields are parsed from it.
            status = iA.getBroadcastData(piClientId, strECName, (int)BroadcastType.SYSTEM_STATUS, out strStatInfo);
            if (0 == status)
            {
                ECUtils.LogWrite("\n\n SUCCESS iA.getBroadcastData('" + strECName + "', 0x00000007)\n");
            }
            else
            {
                System.Console.Write(".");
                Thread.Sleep(1000);
            }
        }
    }
    #endregion
} // ======== END OF CLASS ========
