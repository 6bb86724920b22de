/*
 * Attaches to the broadcast service as a multicast client in the constructor, and every later
 * query passes the client id it gets back. SearchEC1000s polls the server list. ReadSysInfo and
 * ReadStatInfo block until the named server's data arrives, and ReadSysInfo also copies version,
 * address and port from the returned XML into the public fields. Detach releases the client id and
 * belongs after all other calls.
 */
using System;
using CalriNo.LECBroadcast;

public class ECBroadcast
{
    /// <summary>
    /// Broadcast service singleton, assigned in the constructor; every other method calls through
    /// it.
    /// </summary>
    CalriNo.LECBroadcast.ILecBroadcast      iA;
    public string			                        strCurrECAddress="";
    public string			                        strCurrServerVer;
    public string			                        strCurrFpgaVer;
    public int				                        iCurrECPortNumber=0;
    /// <summary>
    /// Client id written by clientAttachBroadcast through ref and passed to every later library
    /// call.
    /// </summary>
    int						                        piClientId=0;

    public ECBroadcast(string strLocalAddress)
    {
        string strMulticastGroup = "224.168.100.2";
        int iMulticastPortNo = 11000;
      try {
          ECUtils.LogWrite("Creating BROADCAST object. ");
          ECUtils.LogWrite("Querying BROADCAST Interface. ");
          iA = CalriNo.LECBroadcast.Broadcast.Instance;
    
          // A nonzero return means the attach failed. The failure is only logged, so the object is
          // still built and later calls use whatever value piClientId holds.
          if( 0 != iA.clientAttachBroadcast(strMulticastGroup, strLocalAddress, iMulticastPortNo, ref piClientId))
            {
                string[] strError = { "\n iA.clientAttachBroadcast(",strLocalAddress ,") FAILED. piClientId= ", piClientId.ToString()};
                ECUtils.LogWrite( string.Concat( strError) );
                return;
            }
            else
            {
                string[] strText = {"\n iA.clientAttachBroadcast(",strLocalAddress ,") Suceeded. piClientId= ", piClientId.ToString()};
                ECUtils.LogWrite(string.Concat (strText));
    		}
        } 
        catch (System.Exception ex) 
        {
            // Exceptions raised inside the try are logged and swallowed, so the constructor does
            // not pass them on to the caller.
            ECUtils.LogWrite("\nUnexpected LECBroadcast server exception: " + ex.Message);
        }
    }

    public void Detach()
    { 
    ECUtils.LogWrite("\n\n Exiting.  clientDetachBroadcast( ) .......");

    iA.clientDetachBroadcast(piClientId);
    System.Threading.Thread.Sleep(500);
    }

    // To read the the information from each of the server that's avialable after successfully Poll the server list
    // WHICH==LECBroadcast.BroadcastDataType.BLDT_SYSINFO) 
    public void ReadSysInfo( string strECName, out string strSysInfo)
    {
        strSysInfo = "";
        while(true)
        {
            // Retries once a second, printing a dot each time, until the call returns 0. There is
            // no retry limit, so a server that never answers keeps the caller waiting.
            if( 0 != iA.getBroadcastData(piClientId, strECName, (int)CalriNo.LECBroadcast.BroadcastDataType.BLDT_SYSINFO, out strSysInfo) )
            {
                System.Console.Write(".");
                System.Threading.Thread.Sleep(1000);
            }
            else
            {
                ECUtils.LogWrite( "\n\n SUCCESS iA.getBroadcastData('"+strECName+"', 0x00000001)\n" ); 

                // The four values are read as element text from the SysInfo XML; an element that
                // is absent leaves its field as an empty string.
                ECUtils.ReadFromXML(strSysInfo,0,"AVer",null, out strCurrServerVer);
                ECUtils.ReadFromXML(strSysInfo,0,"FPGAFirmVer",null, out strCurrFpgaVer);
                ECUtils.ReadFromXML(strSysInfo,0,"IP",null, out strCurrECAddress);
                string strCurrECPortNumber="";
                ECUtils.ReadFromXML(strSysInfo,0,"Port",null, out strCurrECPortNumber);
                // Convert.ToInt32 throws FormatException when Port is missing or empty. By then
                // the other three fields have already been set.
                iCurrECPortNumber = Convert.ToInt32( strCurrECPortNumber );
                break;
            }
        }
    }

    // WHICH==LECBroadcast.BroadcastDataType.BLDT_STATINFO) 
    public void ReadStatInfo( string strECName, out string strStatInfo)
    {
        strStatInfo = "";
        while(true)
        {
            // Uses the same unbounded one-second retry as ReadSysInfo; the raw XML is handed back
            // through strStatInfo without parsing.
            if( 0 != iA.getBroadcastData(piClientId, strECName, (int)CalriNo.LECBroadcast.BroadcastDataType.BLDT_STATINFO, out strStatInfo) )
            {
                System.Console.Write(".");
                System.Threading.Thread.Sleep(1000);
            }
            else
            {
                ECUtils.LogWrite( "\n\n SUCCESS iA.getBroadcastData('"+strECName+"', 0x00000007)\n" ); 
                break;
            }
        }
    }

    public uint SearchEC1000s(out int iServerCount, out string strServerList, int iPollCnt)
    {
        uint   uiCode=0;
        iServerCount = 0;
        strServerList = "";

        // Each poll overwrites the count and list, so only the last poll's result survives; the
        // count is printed after every poll.
        for (int x = 0; x < iPollCnt ; ++x) 
		{
    		uiCode = iA.getLECServerList(piClientId, out iServerCount, out strServerList);
            System.Console.Write("{0}", iServerCount );
            System.Threading.Thread.Sleep(1000);
        }

        ECUtils.LogWrite(" - Poll found "+ iServerCount.ToString( ) +" target(s)\n");
        // Returns the last call's code when any server was found, otherwise 1. With iPollCnt 0 no
        // call is made, the count stays 0, and 1 is returned.
        if(0 != iServerCount ) { return  uiCode; }
        else { return 1; }
    }
}
