/*
 * Runs one interactive test session against a single target through the CalriNo.LECSession Session
 * object. The constructor wires three event handlers, Attach logs in, SessionTest runs fixed-data,
 * stream, job and priority-message calls picked through Yes/No dialogs, and Detach logs out, so
 * calls must come in that order. Fixed-data reads and writes take an index 0..7 into two parallel
 * arrays of type codes and storage names, and a successful CONTROL read rewrites the later storage
 * names. The handlers set two flags that the polling waits in SessionTest and WriteFixData check
 * to end early.
 */
using System;
using System.IO;
using CalriNo.LECSession;

// -------------------------------------------------------------------------
public class ECSession
{
    //-----------------------------------------------------------------------
    public const int FIXDATACOUNT = 8;
    /// <summary>
    /// Codes for the eight fixed-data kinds; CORRECTION2 differs from CORRECTION only in its upper
    /// 16 bits, which ReadFixData masks off, so both are requested with type 0x0000000D.
    /// </summary>
    public enum eFixDataType
    {
        ADMIN = 0x0000000A,
        CONTROL = 0x00000005,
        LENS = 0x00000002,
        LASER = 0x00000006,
        USER = 0x0000000F,
        CORRECTION = 0x0000000D,
        CORRECTION2 = 0x1000000D,
        PERFORMANCE = 0x00000010
    }

    /// <summary>
    /// Index i must be 0..7 because it reads the parallel type array; the stored int is cast back
    /// to the enum.
    /// </summary>
    public eFixDataType FixDataType(int i) { return (eFixDataType)iFixDataType[i]; }
    public string StorageName(int i)  { return strStorageName[i]; }
    string _LocalIPAddress;
    public string LocalIPAddress { get { return _LocalIPAddress; } set { _LocalIPAddress = value; } }

    string _strAddress;
    public string Address { get { return _strAddress; } }

    int _iPortNumber;
    public int PortNumber { get { return _iPortNumber; } }

    /// <summary>
    /// Timeout passed to every Session call in this class.
    /// </summary>
    uint LEC_TIMEOUT = 1500;

    /// <summary>
    /// Created in the constructor and used by every method after it, so Attach must succeed before
    /// the other calls are useful.
    /// </summary>
    Session cS = null;
    /// <summary>
    /// Same order as strStorageName: entry i of both arrays describes the same fixed-data item, so
    /// the two must be kept aligned when editing.
    /// </summary>
    int[] iFixDataType = new int[] { (int)eFixDataType.ADMIN,     (int)eFixDataType.CONTROL, (int)eFixDataType.LENS,
                                     (int)eFixDataType.LASER,     (int)eFixDataType.USER,    (int)eFixDataType.CORRECTION,
                                     (int)eFixDataType.CORRECTION2,(int)eFixDataType.PERFORMANCE };
    /// <summary>
    /// Default storage names; entries 2..7 are replaced by UpdateStorageNames after a CONTROL read,
    /// while entries 0 and 1 stay fixed.
    /// </summary>
    string[]strStorageName = new string[] { "AdminConfig", "LECControlConfig", "LECLens", "laser00","LecUser", "NoCorrection", "NoCorrection", "GlobalConfig" };
    /// <summary>
    /// Set by cS_OnDataEvent and cleared before each GetRegisters send, so the wait loop only sees
    /// replies that come after its own request.
    /// </summary>
    bool bDataEventArrived = false;
    /// <summary>
    /// Set by cS_OnMessageEvent on a FIXDATAEV status and cleared by WriteFixData before each send.
    /// </summary>
    bool bFixDataEventArrived = false;

    // -------------------------------------------------------------------------
    // -------------------------------------------------------------------------
    public ECSession(string strLocalIPAddress, string strAddress, int piPortNumber)
    {
        _strAddress = strAddress;
        _iPortNumber = piPortNumber;
        _LocalIPAddress = strLocalIPAddress;
        // Create a new instance of the session object
        Console.WriteLine("\n\nCreating SESSION object. ");
        // Handlers are attached before any login so events raised during Attach already reach
        // them.
        cS = new Session();

        // Subscribe to the session events
        cS.OnMessageEvent    += cS_OnMessageEvent;
        cS.OnDataEvent       += cS_OnDataEvent;
        cS.OnConnectionEvent += cS_OnConnectionEvent;
    }

    //-----------------------------------------------------------------------
    public bool Attach()
    {
        string strErr  = "";
        string strBool = "";
        uint err;
        bool bPassed = true;

        Console.WriteLine("\nAbout to loginSession( ) .......");
        // Login to the target vision server
        err = cS.loginSession(LocalIPAddress, Address, PortNumber, strErr, strBool, LEC_TIMEOUT);
        ECUtils.DisplayErr(err, "cS.loginSession", Address, Convert.ToString(PortNumber), "");
        if (0 != err)
        {
            System.Windows.Forms.MessageBox.Show("ERROR: failed to login to target: " + Address, "LecSession client", System.Windows.Forms.MessageBoxButtons.OK);
            return false;
        }
        // One-second pause after a successful login before the caller starts SessionTest.
        System.Threading.Thread.Sleep(1000);
        return true;
    }
    //-----------------------------------------------------------------------
    public bool Detach()
    {
        Console.WriteLine("\nAbout to logoutSession( ) .......");
        // Logout from the target vision server
        uint err = cS.logoutSession(LEC_TIMEOUT);
        ECUtils.DisplayErr(err, "cS.logoutSession", Address, "", "");
        // Returns true whatever logoutSession reports; the error code is only printed.
        return true;
    }

    //-----------------------------------------------------------------------
    public bool SessionTest()
    {
        System.Windows.Forms.DialogResult dr;
        string strData = "";
        string strNum = "5";
        uint err = 0;

        try
        {
            #region -> CHECK FIXED DATA 8
            // The whole test block repeats while the user answers Yes to the closing dialog; the
            // restart question below is asked only once, after the loop.
            do
            {
                // The reads run in index order, so CONTROL (index 1) is read and refreshes names
                // 2..7 before those entries are read and written back; an entry is written back
                // only when its read returned 0.
                if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show("Do you want to Read & Write back all FixData ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo))
                    for (int i = 0; i < FIXDATACOUNT; i++)
                    {
                        err = ReadFixData(out strData, i);
                        if (0 == err)
                            WriteFixData(strData, i);
                    }

              dr = System.Windows.Forms.MessageBox.Show("Do you want to Send (45º Rotation) CorrectionData via sendStreamData() ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo);
              if (dr == System.Windows.Forms.DialogResult.Yes)
              {
                try
                {
                    // The rotated correction file is read from the working directory; a missing
                    // file is only logged and the sequence continues.
                    StreamReader myStreamReader = new StreamReader(@".\D2_012_rotated.xml");
                    strData = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    err = cS.sendStreamData(strData, LEC_TIMEOUT);
                    ECUtils.DisplayErr(err, "cS.sendStreamData", "CorrectionData", "", strData);
                }
                catch (Exception ex)
                {
                    ECUtils.LogWrite(ex.Message);
                }
              }
              #endregion
              
              #region -> SEND TEST JOBS
              int repeatCount = 2;
              Console.Write("\n\nEnter number of times to sendStreamData( ) test (1) > ");
              strNum = Console.ReadLine();
              // An empty entry means one send; text that is not a number makes Convert.ToInt32
              // throw, which lands in the outer catch and logs out.
              if ("" == strNum) repeatCount = 1; else repeatCount = Convert.ToInt32(strNum);

              Console.Write("\n\nCalling sendStreamData( ) {0} times. \n", repeatCount);

              // The built-in job stream is kept when TestJobData.xml cannot be read, so the sends
              // below always have data.
              string strDataToSend = ECUtils.strTstJobStream;
              try
              {
                  StreamReader myStreamReader = new StreamReader(@".\TestJobData.xml");
                  strDataToSend = myStreamReader.ReadToEnd();
                  myStreamReader.Close();
              }catch(Exception ex) { ECUtils.LogWrite(ex.Message); }
              
              for(int i=0; i<repeatCount; i++)
              {
                err = cS.sendStreamData(strDataToSend, LEC_TIMEOUT);
                ECUtils.DisplayErr(err, "cS.sendStreamData", Convert.ToString(i), "", strDataToSend);
              }
              #endregion
              #region -> SAVE JOB DATA
              // Saves the same stream that was just sent, whichever source it came from.
              err = cS.saveJobData(1, "", strDataToSend, 0x00000001, LEC_TIMEOUT);
              ECUtils.DisplayErr(err, "cS.saveJobData", "", "", strDataToSend);
              #endregion
              #region -> REQUEST NAME LISTS
              int iCount = 0;
              err = cS.requestJobNameList(1, out iCount, out strData, LEC_TIMEOUT);
              ECUtils.DisplayErr(err, "cS.requestJobNameList", Convert.ToString(iCount), "", strData);

              err = cS.requestJobNameList(2, out iCount, out strData, LEC_TIMEOUT);
              ECUtils.DisplayErr(err, "cS.requestJobNameList", Convert.ToString(iCount), "", strData);
              #endregion

              #region -> SEND SUSPEND
              dr = System.Windows.Forms.MessageBox.Show("Do you want to SUSPEND JOB ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo);
              if (dr == System.Windows.Forms.DialogResult.Yes)
              {
                strData = "<Data type='ServiceData'> <Msg id='Suspend'/> </Data>";
                err = cS.sendPriorityData(strData, LEC_TIMEOUT);
                ECUtils.DisplayErr(err, "cS.sendPriorityData", "SUSPEND JOB", "", "");
              }

              #endregion
              #region -> SEND RESUME
              dr = System.Windows.Forms.MessageBox.Show("Do you want to RESUME JOB ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo);
              if (dr == System.Windows.Forms.DialogResult.Yes)
              {
                strData = "<Data type='ServiceData'> <Msg id='Resume'/> </Data>";
                err = cS.sendPriorityData(strData, LEC_TIMEOUT);
                ECUtils.DisplayErr(err, "cS.sendPriorityData", "RESUME JOB", "", "");
              }
              #endregion
              #region -> SEND ABORT 
              dr = System.Windows.Forms.MessageBox.Show("Do you want to ABORT JOB ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo);
              if (dr == System.Windows.Forms.DialogResult.Yes)
              {
                strData = "<Data type='ServiceData' rev='1.0'> <Msg id='Abort' reason='Job'/> </Data>";
                err = cS.sendPriorityData(strData, LEC_TIMEOUT);
                ECUtils.DisplayErr(err, "cS.sendPriorityData", "ABORT JOB", "", "");
                System.Threading.Thread.Sleep(1000);
              }
              #endregion

              #region -> TEST INTERLOCKS
              dr = System.Windows.Forms.MessageBox.Show("Do you want to SET INTERLOCKS ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo);
              if (dr == System.Windows.Forms.DialogResult.Yes)
              {
                //Set Config=0x1100 to set Flag11 & disable Flag0 interlocks, Config=0x0011 to enable Flag0 & disable Flag11
                strData = "<Data type='ServiceData' rev='1.0'> <Msg id='SetInterlockEnable' config='0x11'/> </Data>";
                err = cS.sendPriorityData(strData, LEC_TIMEOUT);
                ECUtils.DisplayErr(err, "cS.sendPriorityData", "SetInterlockEnable", "", "");
              }
              #endregion

              #region -> GET FPGA REGISTERS
              dr = System.Windows.Forms.MessageBox.Show("Do you want to GET FPGA REGISTERS ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo);
              if (dr == System.Windows.Forms.DialogResult.Yes)
              {
                strData = "<Data type='ServiceData' rev='1.0'> <Msg id='GetRegisters'/> </Data>";
                DateTime t1 = DateTime.Now;
                Console.WriteLine("repeat GetRegisters 10 times\n" + t1);
                // For each of the ten requests the time from send to data event is printed, then
                // the total since t1.
                for(int i=0; i<10; i++)
                {
                  #region THIS CODE WAITS FOR DATA EVENT AND PRINTS TIME TO GET THEM BACK
                  bDataEventArrived = false;
                  err = cS.sendPriorityData(strData, LEC_TIMEOUT);
                  ECUtils.DisplayErr(err, "cS.sendPriorityData", "GetRegisters", "", "");
                  DateTime t2 = DateTime.Now;
                  int k = 0;
                  // Polls every 10 ms; the break happens when k reaches 201 before incrementing,
                  // after 202 sleeps, about 2 s, if no data event arrives.
                  while (!bDataEventArrived)
                  { System.Threading.Thread.Sleep(10);
                    if (k++ > 200) { Console.WriteLine("TIMEOUT: waiting for DataEvent with Registers data."); break; }
                  }
                  DateTime t3 = DateTime.Now;
                  TimeSpan ts2 = t3 - t2;
                  Console.Write(ts2 + "  ");
                  #endregion
                }
                DateTime t4 = DateTime.Now;
                Console.WriteLine(t4);
                TimeSpan ts4 = t4 - t1;
                Console.WriteLine(ts4);
              }
              #endregion

              
            } while(System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show("**** DO YOU WANT TO REPEAT TESTS ?  ******", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo));

            #region -> SEND RESTART 
            dr = System.Windows.Forms.MessageBox.Show("Do you want to REBOOT/RESTART target ?", "LecTester Program", System.Windows.Forms.MessageBoxButtons.YesNo);
            if (dr == System.Windows.Forms.DialogResult.Yes)
            {
                strData = "<Data type='ServiceData'> <Msg id='Restart'/> </Data>";
                err = cS.sendPriorityData(strData, LEC_TIMEOUT);
                ECUtils.DisplayErr(err, "cS.sendPriorityData", "RESTART TARGET", "", "");
                System.Threading.Thread.Sleep(1000);
            }
            #endregion
        } // END OF try{...}

        catch (Exception ex)
        {
            // Any exception from the test sequence ends it here after a logout; SessionTest still
            // returns true.
            Console.WriteLine("Unexpected LECSession Server exception: " + ex.Message);
            Console.WriteLine("\n\n Exiting test.  logoutSession( ) .......");
            cS.logoutSession(LEC_TIMEOUT);
        }
        return true;
    }

    //-----------------------------------------------------------------------
    public void UpdateStorageNames(string strFixData)
    {
        // Each call fills one storage name from the CONTROL data, overwriting indices 2..7 in
        // place.
        ECUtils.ReadFromXML(strFixData, 0, ECUtils.strLensFile, null, out strStorageName[2]);
        ECUtils.ReadFromXML(strFixData, 0, ECUtils.strLaserFile, null, out strStorageName[3]);
        ECUtils.ReadFromXML(strFixData, 0, ECUtils.strUserFile, null, out strStorageName[4]);
        ECUtils.ReadFromXML(strFixData, 0, ECUtils.strCorrFile1, null, out strStorageName[5]);
        ECUtils.ReadFromXML(strFixData, 0, ECUtils.strCorrFile2, null, out strStorageName[6]);
        ECUtils.ReadFromXML(strFixData, 0, ECUtils.strPerfFile, null, out strStorageName[7]);
        Console.WriteLine("\nUpdateStorageNames: ");
        for (int i = 0; i < FIXDATACOUNT; i++) Console.WriteLine(strStorageName[i] + " ");
    }
    //-----------------------------------------------------------------------
    public uint ReadFixData(out string strFixData, int i)
    {
        // The out value starts empty and afterwards holds the last response, including after a
        // failed attempt.
        strFixData = "";
        uint err = 1;
        int trycnt = 0;
        // Only the upper bound is checked; an index of 8 or more returns 1 with no request.
        if (i >= FIXDATACOUNT) return err;
        while (0 != err)
        {
          // Masking keeps the low 16 bits, e.g. CORRECTION2 0x1000000D becomes 0x0000000D; the
          // other codes are already below 0x10000 and pass unchanged.
          err = cS.requestFixedData(iFixDataType[i] & 0x0000FFFF, strStorageName[i], out strFixData, LEC_TIMEOUT);
          // The code is shown as eight hex digits, e.g. CONTROL 5 prints as "00000005".
          ECUtils.DisplayErr(err, "cS.requestFixedData", strStorageName[i], iFixDataType[i].ToString("X").PadLeft(8, '0') , strFixData);
          // A successful CONTROL read refreshes the storage names that later indices use.
          if (0 == err) { if (iFixDataType[i] == (int)eFixDataType.CONTROL) UpdateStorageNames(strFixData); }
          else
          { System.Threading.Thread.Sleep(1000);   //could be right after get FixDataEvent
              // At most two attempts: the first failure sets trycnt to 1 and retries, the second
              // makes it 2 and stops, each after a one-second pause.
              if(++trycnt>1) break;
          }
        }
        return err;
    }
    //-----------------------------------------------------------------------
    public uint WriteFixData(string strFixData, int i)
    {
      uint err = 1;
      int trycnt = 0;
      // Wait limits per index in 100 ms ticks, so i must be 0..7; index 5 and 6 (the correction
      // entries) get the long limit.
      int[] iDelay = new int[] {10,10,10,10,10, 200,200, 10}; //could be up to 20 sec on correction files

      while(0 != err)
      {
        // Cleared before the send so an event from an earlier write cannot end this wait.
        bFixDataEventArrived = false;
        err = cS.sendFixedData(strFixData, strStorageName[i], LEC_TIMEOUT);
        ECUtils.DisplayErr(err, "cS.sendFixedData", strStorageName[i], iFixDataType[i].ToString("X").PadLeft(8,'0') , strFixData);

        #region TIMEOUT
        int ik = 0;
        // The wait runs even when the send failed; it ends on the event or when ik reaches the
        // limit plus one, e.g. a limit of 10 gives 12 sleeps, about 1.2 s, and 200 about 20.2 s.
        while (!bFixDataEventArrived)
        {
          System.Threading.Thread.Sleep(100);
          // The printed seconds are the limit divided by 10 in integer math, so 10 prints 1 and
          // 200 prints 20.
          if (ik++ > iDelay[i]) { Console.WriteLine("TIMEOUT: {0} sec waiting for FixData Event Done.", iDelay[i]/10); break; }
        }
        #endregion

        if (0 != err)
        { //could be right after FixDataEvent XMLDone
            System.Threading.Thread.Sleep(1000);
            // At most three sends: trycnt reaches 3 on the third failure and the loop stops.
            if(++trycnt>2) break;
        }
      }
      return err;
    }

    #region CALLBACKS
    void cS_OnConnectionEvent(string pstrName, Boolean pbConnected)
    {
        ECUtils.ConsoleChangeColor();
        Console.WriteLine("<<=== cS_OnConnectionEvent:  pstrName= {0} pbConnected= {1}\n", pstrName, pbConnected);
        ECUtils.ConsoleRestoreColor();
    }

    //-----------------------------------------------------------------------
    void cS_OnMessageEvent(uint puiPayloadHigh, uint puiPayloadLow)
    {
        // The high payload word is split into two 16-bit halves, e.g. 0x00050003 gives errstat 5
        // and eventCode 3.
        uint errstat   = puiPayloadHigh >> 16;
        uint eventCode = puiPayloadHigh & 0xFFFF;
        ECUtils.ConsoleChangeColor();
        switch (eventCode)
        {
            case (int)ServicesEvent.STATUS_BUSY:  Console.Write(" <=Busy"); break;
            case (int)ServicesEvent.STATUS_READY: Console.Write(" <=Free"); break;
            // Only this event code looks at errstat; other codes skip the inner switch and go
            // straight to the full dump below.
            case (int)UnsolicitedWarningExecptions.STATUS:
                switch (errstat)
                {
                    case (int)StatusEvents.BUSY: 
                    case (int)PriorInterl.BUSY: 
                        Console.Write(" <=Busy{0}", errstat); break;
                    case (int)StatusEvents.FREE: 
                    case (int)PriorInterl.FREE: 
                        Console.Write(" <=Free 0x{0:X4}", errstat); break;
                    // The only place that ends the WriteFixData wait.
                    case (int)ServicesEvent.FIXDATAEV: Console.Write(" <=FixDataDone"); bFixDataEventArrived = true; break;
                    case (int)JobEvent.JOBABORT: Console.Write(" <=Aborted"); break;
                    case (int)PriorInterl.SYNCPULSE: Console.Write(" <=Interlock 0x{0:X4}", puiPayloadLow&0xFFFF); break;
                    // The low 16 bits of the second payload word select between the
                    // Wait4IO_Timeout text and a generic exception line with that value.
                    case (int)JobEvent.JOBEXCEPTION: if (0x00002333==(puiPayloadLow & 0x0000FFFF)) Console.Write(" <=Wait4IO_Timeout"); else Console.Write(" <=Exeption 0x{0:X4}", puiPayloadLow & 0x0000FFFF); break;
                    default:
                        Console.WriteLine("\n  <== Exception: PayLoadHigh= Lo={0}(0x{1:X4}) Hi={2}(0x{3:X4}),\n\tPayLoadLow= {4}(0x{5:X8}) ",
                        puiPayloadHigh & 0xFFFF, puiPayloadHigh & 0xFFFF, puiPayloadHigh >> 16, puiPayloadHigh >> 16, puiPayloadLow, puiPayloadLow);
                        break;
                }
                break; //JOBWARN 
            default:
                break;
        }

        // Printed for every message, whether or not a case above matched.
        Console.WriteLine("\n  <== OnMessageEvent: PayLoadHigh= Lo={0}(0x{1:X4}) Hi={2}(0x{3:X4}),\n\tPayLoadLow= {4}(0x{5:X8}) ",
                        puiPayloadHigh & 0xFFFF, puiPayloadHigh & 0xFFFF, puiPayloadHigh >> 16, puiPayloadHigh >> 16, puiPayloadLow, puiPayloadLow);
        ECUtils.ConsoleRestoreColor();
    }

    //-----------------------------------------------------------------------
    void cS_OnDataEvent(uint puiDataID, uint puiErrorCode, string pstrData)
    {
        ECUtils.ConsoleChangeColor();
        Console.WriteLine("<<=== cS_OnDataEvent:  puiDataID= {0} puiErrorCode= {1} \n{2}\n", Convert.ToString(puiDataID, 16), Convert.ToString(puiErrorCode, 16), pstrData);
        ECUtils.ConsoleRestoreColor();
        // Set after printing, which ends the GetRegisters wait loop in SessionTest.
        bDataEventArrived = true;
    }
}
#endregion
