/*
 * Finds targets on the network, prints their status and system information, and runs the ECSession
 * test on one of them. An ECBroadcast object searches and reads per-target details, storing each
 * target's address and port in arrays; the user then picks a target, which is attached, tested and
 * detached, and the broadcast object is detached last. Any exception is reported on the console
 * and in a message box.
 */
using System;

class MainClass
{
    // -------------------------------------------------------------------------
    static public void Main(string[] args)
    {
        // Placeholder until GetLocalIPAddress fills in the local address used for both broadcast
        // and session.
        string strLocalIPAddress = "0.0.0.0";
        string strServerList = "";
        int iServerCount = 0;

        // -----------------------------------------------------------------------------
        try
        {
            ECUtils.ConsoleInit();
            #region ---> GET LOCAL ADDRESS
            ECUtils.GetLocalIPAddress(out strLocalIPAddress);
            #endregion

            #region ---> CREATE BRAODCAST
            ECBroadcast cB = new ECBroadcast(strLocalIPAddress);
            if (null == cB) return; //<=== FATAL ERROR
            #endregion

            #region ---> SEARCH FOR EC1000 ON NETWORK
            //poll the network 6 times
            if (0 != cB.SearchEC1000s(out iServerCount, out strServerList, 6)) return;
            #endregion

            #region ---> READ STAT & SYS Information
            string[] strECAddresses = new string[iServerCount];
            int[] iECPorts = new int[iServerCount];
            // ReadSysInfo updates cB's current address and port, so they are copied right after
            // that call and before the next target is read.
            for (int i = 0; i < iServerCount; i++)
            {
                String strECName, strStatInfo;
                ECUtils.ReadFromXML(strServerList, i, ECUtils.strLEC, ECUtils.strName, out strECName);
                cB.ReadStatInfo(strECName, out strStatInfo);
                Console.WriteLine(strStatInfo);
                cB.ReadSysInfo(strECName, out strStatInfo);
                strECAddresses[i] = cB.strCurrECAddress;
                iECPorts[i] = cB.iCurrECPortNumber;
                Console.WriteLine(strStatInfo);
            }
            #endregion

            #region ---> SELECT EC1000 WHERE TO ATTACH
            for (int i = 0; i < iServerCount; i++)
            {
                // With a single target there is no prompt; with several, each is offered in turn
                // and the first accepted one is used.
                if (iServerCount > 1)
                    if (System.Windows.Forms.DialogResult.Yes != System.Windows.Forms.MessageBox.Show("Want to connect to EC1000= " + strECAddresses[i] + " ?", "LecTester program", System.Windows.Forms.MessageBoxButtons.YesNo))
                        continue;
                ECSession cS = new ECSession(strLocalIPAddress, strECAddresses[i], iECPorts[i]);
                // Execute the LECSession test if sucessfully created
                if (null != cS)
                {
                    // Detach runs even when Attach failed, and break stops after the first tested
                    // target, so at most one session runs.
                    if (cS.Attach()) cS.SessionTest();
                    cS.Detach();
                    break;
                }
            }
           
            #endregion

            #region ---> DETACH FROM BROADCAST
            cB.Detach();
            #endregion

            ECUtils.ConsoleEnd();
        }
        catch (Exception ex)
        {
            Console.WriteLine("\nUnexpected LECBroadcast Client exception: " + ex.Message);
            System.Windows.Forms.MessageBox.Show("Unexpected LECBroadcast server exception:", "LecTester", System.Windows.Forms.MessageBoxButtons.OK);
        } // END OF catch{}

    }
}  // ======== END OF CLASS ========
