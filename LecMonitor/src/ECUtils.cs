/*
 * Static helpers shared by the monitor. LogWrite sends each line to the console and, once LogOpen
 * has run, also to a file. Other helpers set console text colour through kernel32, read one value
 * out of XML by element name, occurrence and optional attribute, and replace one element's text or
 * attribute in an XML document. GetLocalIPAddress picks the local IP address from the registry's
 * TCP/IP interface keys and asks the user when several exist. DisplayErr turns broadcast error
 * codes into log text. The string and stream readers both funnel into the XmlTextReader overload,
 * and the string and stream writers into the XmlDocument overload.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using CalriNo.LECBroadcast;

public class ECUtils
{
    /// <summary>
    /// The single log writer used by every call; null means no log is open, and LogWrite then
    /// writes to the console only.
    /// </summary>
    private static StreamWriter m_oLog = null;

    /// <summary>
    /// Element and attribute names read from the controller's XML: SysInfo, the Control
    /// configuration's file names, and the broadcast server list.
    /// </summary>
    public const string strAVer = "AVer";
    public const string strFPGAFirmVer = "FPGAFirmVer";
    public const string strIP = "IP";
    public const string strPort = "Port";
    public const string strLensFile = "LensFile";
    public const string strLaserFile = "LaserFile";
    public const string strUserFile = "UserFile";
    public const string strCorrFile1 = "CorrFile1";
    public const string strCorrFile2 = "CorrFile2";
    public const string strPerfFile = "PerformanceFile";
    public const string strLEC = "LEC";
    public const string strName = "name";
    /// <summary>
    /// Attribute bits combined with |. For example, FOREGROUND_RED | FOREGROUND_INTENSITY is 4 | 8
    /// = 12, and FOREGROUND_WHITE 7 is blue 1 + green 2 + red 4.
    /// </summary>
    public enum CharacterAttributes
    {
        FOREGROUND_WHITE = 7,
        FOREGROUND_BLUE = 1,
        FOREGROUND_GREEN = 2,
        FOREGROUND_RED = 4,
        FOREGROUND_INTENSITY = 8,
        BACKGROUND_BLUE = 0x10,
        BACKGROUND_GREEN = 0x20,
        BACKGROUND_RED = 0x40,
        BACKGROUND_INTENSITY = 0x80,
        COMMON_LVB_LEADING_BYTE = 0x100,
        COMMON_LVB_TRAILING_BYTE = 0x200,
        COMMON_LVB_GRID_HORIZONTAL = 0x400,
        COMMON_LVB_GRID_LVERTICAL = 0x800,
        COMMON_LVB_GRID_RVERTICAL = 0x1000,
        COMMON_LVB_REVERSE_VIDEO = 0x4000,
        COMMON_LVB_UNDERSCORE = 0x8000,
    };

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetStdHandle(int nStdHandle);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool SetConsoleTextAttribute(
                                    IntPtr hConsoleOutput,
                                    CharacterAttributes wAttributes);
    /// <summary>
    /// Cached console output handle. IntPtr.Zero means ConsoleInit has not run or ConsoleEnd has
    /// cleared it; in that state both colour calls do nothing and return true.
    /// </summary>
    static IntPtr hConsole = IntPtr.Zero;
    public static int ConsoleInit( )
    {
        // The handle is fetched once; repeat calls return at once.
        if( IntPtr.Zero != hConsole) { return 0; }
        // -11 asks GetStdHandle for the standard output handle.
        int nStdHandle = -11;
        hConsole = GetStdHandle(nStdHandle);
        return 0;
    }
    public static bool ConsoleChangeColor( )
    {
        if( IntPtr.Zero == hConsole) { return true; }
        return  SetConsoleTextAttribute(hConsole, CharacterAttributes.FOREGROUND_RED | CharacterAttributes.FOREGROUND_INTENSITY);
    }
    public static bool ConsoleRestoreColor( )
    {
        if( IntPtr.Zero == hConsole) { return true; }
        return SetConsoleTextAttribute(hConsole, CharacterAttributes.FOREGROUND_WHITE);
    }
    public static int ConsoleEnd( )
    {
        if( IntPtr.Zero != hConsole) 
        {
            // Restores white text before dropping the handle, so a later ConsoleInit fetches the
            // handle again.
            ECUtils.SetConsoleTextAttribute (hConsole, CharacterAttributes.FOREGROUND_WHITE);
            hConsole = IntPtr.Zero;
        }
        return 0;
    } 

    /// <summary>
    /// Wraps the string in readers, runs the search and closes both readers; an empty string
    /// returns "" without parsing.
    /// </summary>
    static public void ReadFromXML(string pstrData,int iElementSkipCount, string strSearchElement, string strSearchAttribute, out string strOutString)
    {
        strOutString = "";
        if( pstrData.Length <= 0) { return; }
        StringReader oData = new StringReader(pstrData);
        XmlTextReader  poData = new XmlTextReader(oData);
        // A null resolver keeps the reader from resolving external references such as a DTD.
        poData.XmlResolver = null;
        ECUtils.ReadFromXML(poData,iElementSkipCount,strSearchElement,strSearchAttribute, out strOutString);
        poData.Close( );
        oData.Close( );
    }
    
    static public void ReadFromXML(StreamReader poData,int iElementSkipCount, string strSearchElement, string strSearchAttribute, out string strOutString)
    {
        strOutString = "";
        XmlTextReader  pxmlRead = new XmlTextReader(poData);
        pxmlRead.XmlResolver = null;
        ECUtils.ReadFromXML(pxmlRead,iElementSkipCount,strSearchElement,strSearchAttribute, out strOutString);
        pxmlRead.Close( );
    }

    /// <summary>
    /// Walks nodes forward from the reader's current position until a value is found, the target
    /// element closes, or the document ends. The first iElementSkipCount elements named
    /// strSearchElement are passed over, and the next one is the target. If strSearchAttribute is
    /// set and the target has that attribute, its value is returned. Otherwise the first Text node
    /// after the target's start tag is returned, which may lie inside a child element. Example: for
    /// &lt;A&gt;&lt;AVer&gt;1&lt;/AVer&gt;&lt;AVer&gt;2&lt;/AVer&gt;&lt;/A&gt; with skip 1, the
    /// first AVer is counted and passed over, and "2" is returned.
    /// </summary>
    static public void ReadFromXML(XmlTextReader pxmlRead,int iElementSkipCount, string strSearchElement, string strSearchAttribute, out string strOutString)
    {
        bool   fSearch = true;
        bool   fStartOk=false;
        int    iEleCnt=0;
        strOutString = "";

    // Before the first Read the node type is None, which no case matches, so the first pass just
    // advances into the document.
    while (fSearch) 
    {
        switch (pxmlRead.NodeType)
        {
            case XmlNodeType.Element:
                if( ( pxmlRead.Name != strSearchElement) )
                {   break;   /* skip 2nd level, 3rd level duplication */      }

                // The post-increment counts every element with the searched name, so skip 0 takes
                // the first match and skip 2 takes the third.
                if( iEleCnt++ < iElementSkipCount ) { break; }

                fStartOk=true;

                // When no attribute is requested, or the requested one is absent, the search falls
                // through to the element's text. Only an empty element such as <AVer/> ends the
                // search here, leaving "".
                if((null == strSearchAttribute) || (0 == pxmlRead.AttributeCount) || (false == pxmlRead.MoveToAttribute(strSearchAttribute)))
                { 
                    if(pxmlRead.IsEmptyElement) {  fSearch = false;   /* Nothing inside <Element/> */ }
                }
                else        
                {
                    fSearch = false;
                    // ReadAttributeValue steps through the attribute's value nodes, and the last
                    // one read is kept.
                    while( pxmlRead.ReadAttributeValue( ) )     
                    {
                            strOutString=pxmlRead.Value;
                    }
                }
                break;

            // Whitespace between tags is not reported as a Text node, so it is passed over rather
            // than returned.
            case XmlNodeType.Text:
                // Text that appears before the target element is ignored.
                if( fStartOk == false ) { break; }
                fSearch = false;
                strOutString=pxmlRead.Value; 
                break;

            // A closing tag with the searched name ends the search once the wanted element has
            // been reached, whether or not a value was found.
            case XmlNodeType.EndElement:
                if(( pxmlRead.Name != strSearchElement) || ( fStartOk == false ))
                {   break;   /* skip 2nd level duplication */      }

                fSearch = false;
                break;

            case XmlNodeType.Attribute:
                break;
        }
      // Reaching the end of the input returns whatever has been found so far, "" if nothing.
      if( pxmlRead.Read( ) == false ) { return ; } 
    }
    }

    //  <Element a='ss'> xxxxx </Element>
    static public void WriteToXML(ref string pstrData,int iElementSkipCount,string strSearchParent,string strSearchElement,string strSearchAttribute,string strInString)
    {
        // Parses the string, applies the edit, and replaces pstrData with the re-saved document;
        // an empty string is left unchanged.
        if( pstrData.Length <= 0) { return; }
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        StringReader stream = new StringReader(pstrData);
        xmlDoc.Load(stream);
        ECUtils.WriteToXML(xmlDoc,iElementSkipCount,strSearchParent,strSearchElement,strSearchAttribute,strInString);
        TextWriter sw = new StringWriter();
        xmlDoc.Save(sw);
        pstrData= sw.ToString();
    }

    /// <summary>
    /// Finds the target among all elements named strSearchElement, in document order, at index
    /// iElementSkipCount. When strSearchParent is not "", the index moves forward to the first such
    /// element whose parent has that name, and nothing is written if none does; only "" turns the
    /// parent check off. Example: given LensFile under Other, then LensFile under Control, with
    /// skip 0 and parent Control, index 0 fails the parent test and index 1 is changed.
    /// </summary>
    static public void WriteToXML(XmlDocument xmlDoc,int iElementSkipCount,string strSearchParent,string strSearchElement,string strSearchAttribute,string strInString)
    {
        XmlNodeList xmlDocNodeList;
        xmlDocNodeList = xmlDoc.GetElementsByTagName(strSearchElement);
        // No element has that name, so the document is left as it is.
        if( xmlDocNodeList.Count <=0) { return; }

        while( ( (""!=strSearchParent) && (xmlDocNodeList.Item(iElementSkipCount).ParentNode.Name != strSearchParent) ) )
        {
            iElementSkipCount++;
            if( iElementSkipCount >= xmlDocNodeList.Count) { return ; }
        }

        // With no attribute name, the element's whole content is replaced by the text, including
        // any child elements.
        if(null == strSearchAttribute) 
        { 
            if( xmlDocNodeList != null ) 
					{ xmlDocNodeList.Item(iElementSkipCount).InnerText = strInString; }
                else { ECUtils.LogWrite("Has No Element<"+ strSearchElement.ToString() + "> "); }
        }
        else { 
            // An attribute is overwritten only if it already exists; a missing one is logged, not
            // added.
            if( (xmlDocNodeList.Item(iElementSkipCount) != null) && (xmlDocNodeList.Item(iElementSkipCount).Attributes != null)  && (xmlDocNodeList.Item(iElementSkipCount).Attributes[strSearchAttribute] != null) )
                {  xmlDocNodeList.Item(iElementSkipCount).Attributes[strSearchAttribute].Value = strInString; }
            else { ECUtils.LogWrite("Has No Attrib<"+ strSearchAttribute.ToString() + "> "); }
        }
    }

    /// <summary>
    /// Loads the whole stream into a new document and applies the same edit to it.
    /// </summary>
    static public void WriteToXML(StreamReader poData,int iElementSkipCount,string strSearchParent,string strSearchElement,string strSearchAttribute,string strInString)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(poData);
        ECUtils.WriteToXML(xmlDoc,iElementSkipCount,strSearchParent,strSearchElement,strSearchAttribute,strInString);
    }

    static public void GetLocalIPAddress(out string strLocalIPAddress)
    {
        RegistryKey localMachine = Registry.LocalMachine;
        // The keys are opened for reading only.
        localMachine = localMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces");
        strLocalIPAddress = "0.0.0.0";
        int ifaceCounter = 0;
        bool fIsDHCP = false;

        string[] interfaceNames = localMachine.GetSubKeyNames();
        for(int i = 0; i < interfaceNames.Length; i++)
        {
            string interfaceName = interfaceNames[i];
            fIsDHCP = false;
            RegistryKey interfaceKey = localMachine.OpenSubKey(interfaceName);
            // If any one of these checks fails, the interface goes to the static-address test
            // below instead.
            if ((interfaceKey.GetValue("DhcpIPAddress") == null || interfaceKey.GetValue("DhcpIPAddress").ToString().CompareTo("0.0.0.0") == 0 || interfaceKey.GetValue("EnableDHCP") == null || !("1" == interfaceKey.GetValue("EnableDHCP").ToString()) || interfaceKey.GetValue("DhcpRetryStatus") == null))
            {
            }
            else
            {
                fIsDHCP = true;
                ECUtils.LogWrite("Found one of your Local IP addresses: " + interfaceKey.GetValue("DhcpIPAddress").ToString() + " ...\n");  
                ifaceCounter++;
                if( 1 == ifaceCounter) { strLocalIPAddress = interfaceKey.GetValue("DhcpIPAddress").ToString(); }
                // At the second address the user is first asked about the address already chosen;
                // Yes keeps it and ends the search.
                if( 2 == ifaceCounter)
                {
                    string strInfo = "Found multiple IP addresses in your PC\n Is Local IPAddress=  " + strLocalIPAddress + "   Connected to EC1000 ? ";
                    System.Windows.Forms.DialogResult iRetVal = MessageBox.Show(strInfo, "LecTester program", MessageBoxButtons.YesNo);
                    if( iRetVal == DialogResult.Yes ) { break; }
                }
                if( ifaceCounter > 1 ) 
                { 
                    strLocalIPAddress = "0.0.0.0"; 
                    string strInfo = "Found multiple IP addresses in your PC\n Is Local IPAddress=  " + interfaceKey.GetValue("DhcpIPAddress").ToString() + "   Connected to EC1000 ? ";
                    System.Windows.Forms.DialogResult iRetVal = MessageBox.Show(strInfo, "LecTester program", MessageBoxButtons.YesNo);
                    if( iRetVal == DialogResult.Yes ) { strLocalIPAddress = interfaceKey.GetValue("DhcpIPAddress").ToString(); break;}
                }
            }

            // The static IPAddress value is multi-string, read as string[], or a single string; only
            // its first entry is used, and an empty list has none.
            object oIPAddress = interfaceKey.GetValue("IPAddress", new string[0]);
            string[] astrIPAddress = oIPAddress as string[] ?? new string[] { oIPAddress.ToString() };
            // fIsDHCP keeps an interface that already supplied a DHCP address from being counted a
            // second time.
            if ((!fIsDHCP) && astrIPAddress.Length > 0 && astrIPAddress[0].CompareTo("0.0.0.0") != 0 )
            {
                string strCurVal = astrIPAddress[0];
                ECUtils.LogWrite("Found one of your Local IP addresses: " + strCurVal + " ...\n");  
                ifaceCounter++;
                if( 1 == ifaceCounter) { strLocalIPAddress = strCurVal; }
                // Runs the same two-prompt sequence as the DHCP branch above.
                if( 2 == ifaceCounter)
                {
                    string strInfo = "Found multiple IP addresses in your PC\n Is Local IPAddress=  " + strLocalIPAddress + "   Connected to EC1000 ? ";
                    System.Windows.Forms.DialogResult iRetVal = MessageBox.Show(strInfo, "LecTester program", MessageBoxButtons.YesNo);
                    if( iRetVal == DialogResult.Yes ) { break; }
                }
                if( ifaceCounter > 1 ) 
                { 
                    strLocalIPAddress = "0.0.0.0"; 
                    string strInfo = "Found multiple IP addresses in your PC\n Is Local IPAddress=  " + strCurVal + "   Connected to EC1000 ? ";
                    System.Windows.Forms.DialogResult iRetVal = MessageBox.Show(strInfo, "LecTester program", MessageBoxButtons.YesNo);
                    if( iRetVal == DialogResult.Yes ) { strLocalIPAddress = strCurVal; break;}
                }
            }
            interfaceKey.Close();
        }	/* Main loop end */
        localMachine.Close();
    }
	
    /// <summary>
    /// For err 0, logs a success line. Otherwise it logs a failure line with the call name and both
    /// parameters, then a second line naming the code. Codes 6 and 7, and anything above 31, are
    /// logged as Unknown error.
    /// </summary>
    static public void DisplayErr(uint err, string strFunctionName,string strParam1,string strParam2, string strRawData)
    {
        if (0 == err) 
        {  
            string[] strError = { "\n SUCCESS ", strFunctionName.ToString() , "( ", strParam1.ToString(), ", ", strParam2.ToString() 
            , " )  SUCCESS\n" };
            ECUtils.LogWrite( string.Concat( strError) );
        } 
        else 
        {   
			string[] strError = { "FAILED  ", strFunctionName.ToString() , "( ", strParam1.ToString(), ", ", strParam2.ToString() 
			, " ) FAILED err= ", err.ToString() , "\n" };
    		ECUtils.LogWrite( string.Concat( strError) ); 
            // Values above int.MaxValue become negative in this cast and also reach the default
            // case.
            switch ((int)err)
    		{
            case 1: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - AccessDenied  \n" ); break;
            case 2: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - CommunicationLink.  Could not establish a connection  \n" ); break;
            case 3: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - NotConnected. Licensing is dening access to Broadcast Feature  \n" ); break;
            case 4: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Illegal client identifier  \n" ); break;
            case 5: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - InvalidPersistState \n" ); break;
            case 8: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Server name not found  \n" ); break;
            case 9: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - InvalidParameter  \n" ); break;
            case 10:
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Network connection not established  \n" ); break;
            case 11: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Requested data not found in EC device  \n" ); break;
            case 12: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Location of data not found in EC device  \n" ); break;
            case 13: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Canot access remote location of where the data resides/written on the EC device  \n" ); break;
            case 14: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - LocalAccess. Canot access local destination/source location where the data is resides/written to  \n" ); break;
            case 15: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - The data type requested is unknown or error in data format \n" ); break;
            case 16: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Could not establish Event handling  \n" ); break;
            case 17: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  NotAvailable \n" ); break;
            case 18: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Cancelled by user  \n" ); break;
            case 19: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  Aborting \n" ); break;
            case 20: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  Aborted \n" ); break;
            case 21: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  LicenseUnavailable \n" ); break;
            case 22: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  LicenseAccessDenied \n" ); break;
            case 23: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  Exception. s/w error \n" ); break;
            case 24: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  Timeout \n" ); break;
            case 25: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  NoData \n" ); break;
            case 26: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  DataExists \n" ); break;
            case 27: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  LaserFile \n" ); break;
            case 28: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  RemoteAccess \n" ); break;
            case 29: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  StateError \n" ); break;
            case 30: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  NotFound \n" ); break;
            case 31: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " -  Buffer full \n" ); break;
            default: 
                ECUtils.LogWrite( "ERROR: " + err.ToString() + " - Unknown error\n" ); 
    		    break;
            }/* switch end */
        }
    }

    /// <summary>
    /// Public static sample job documents whose root is Data with type JobData. They are plain
    /// fields rather than constants, so any code can replace them.
    /// </summary>
    static public string strTstJobStream= 
	"<Data type='JobData' rev='1.0'>\r\n" + 
	"<LaserSignalOn />\r\n"               + 
	"<LongDelay>3000000</LongDelay>\r\n"  + 
	"<LaserSignalOff />\r\n"              + 
	"<Set id='JumpSpeed'>15,5</Set>\r\n"  + 
	"<Set id='MarkSpeed'>15,5</Set>\r\n"  + 
	"<JumpAbs>-15000,-15000</JumpAbs>\r\n" + 
	"<Set id='Wobble'>1000,100</Set>\r\n"  + 
	"<WobbleEnable>1</WobbleEnable>\r\n"   + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  + 
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  + 
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" +
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  + 
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  + 
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" + 
	"<WobbleEnable>0</WobbleEnable>\r\n"   + 
	"<LongDelay>1000000</LongDelay>\r\n"   + 
	"<Draw>\r\n" +
        "\t<Vertex>15000,-15000</Vertex>\r\n"  +  
        "\t<Vertex>15000,15000</Vertex>\r\n"   +  
        "\t<Vertex>-15000,15000</Vertex>\r\n"  +  
        "\t<Vertex>-15000,-15000</Vertex>\r\n" +
	"</Draw>\r\n" +
	"</Data>";
	
    /// <summary>
    /// A second sample job, wrapped in BeginJob and EndJob elements.
    /// </summary>
    static public string strTstJobStream1= 
	"<Data type='JobData' rev='1.0'>\r\n" + 
    "<BeginJob />\r\n" +
	"<Set id='JumpSpeed'>15,5</Set>\r\n" + 
	"<Set id='MarkSpeed'>15,5</Set>\r\n" + 
	"<Set id='MotfCalFactor'>0.5</Set>\r\n" + 
	"<WaitForIO>2,1,10000000,0</WaitForIO>\r\n" + 
	"<JumpAbs>-15000,-15000</JumpAbs>\r\n" + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  +
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   +
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  +
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" +
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  +
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" +
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  +
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" +
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  +
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  +
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" +
	"<MarkAbs>15000,15000</MarkAbs>\r\n"   + 
	"<MarkAbs>15000,-15000</MarkAbs>\r\n"  + 
	"<MarkAbs>-15000,15000</MarkAbs>\r\n"  +
	"<MarkAbs>-15000,-15000</MarkAbs>\r\n" + 
	"<LongDelay>1000000</LongDelay>\r\n" +
	"<MarkAbs>500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,500</MarkAbs>\r\n" +
	"<MarkAbs>500,-500</MarkAbs>\r\n" +
	"<MarkAbs>-500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,500</MarkAbs>\r\n" +
	"<MarkAbs>500,-500</MarkAbs>\r\n" +
	"<MarkAbs>-500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,-500</MarkAbs>\r\n" +
	"<MarkAbs>500,500</MarkAbs>\r\n" +
	"<MarkAbs>500,-500</MarkAbs>\r\n" +
	"<MarkAbs>-500,500</MarkAbs>\r\n" +
	"<MarkAbs>-500,-500</MarkAbs>\r\n" +
	"<JumpAbs>-15000,-15000</JumpAbs>\r\n" +
    "<EndJob />\r\n" +
	"</Data>";

    /// <summary>
    /// Creates the file only on the first call, overwriting any existing file, and AutoFlush writes
    /// each line to disk at once. A later call while the log is open keeps the first file, ignores
    /// strName, and writes the header line again.
    /// </summary>
    public static void LogOpen(string strName) 
    {
		if (m_oLog == null) 
        {
            m_oLog = new StreamWriter( strName, false);
            m_oLog.AutoFlush = true;
        }
        m_oLog.WriteLine("EC1000 Firmware Loader log file.");
    }
			
    /// <summary>
    /// Clearing the field lets a later LogOpen create a new file.
    /// </summary>
    public static void LogClose() 
    {
        if (m_oLog != null) 
        {
            m_oLog.Flush();
            m_oLog.Close();
            m_oLog = null;
        }
    }
		
    /// <summary>
    /// Every line goes to the console, and to the file only while one is open.
    /// </summary>
    public static void LogWrite(string str) 
    {
        System.Console.WriteLine(str);
        if (m_oLog != null) 
        {
            m_oLog.WriteLine(str);
        } 
    }

    /// <summary>
    /// Loads a fixed sample document whose elements are in a default namespace and logs two Value
    /// texts found by XPath. It sets strName to a fixed text and returns 0.
    /// </summary>
    static int readXmlFile2(ref string stream, out string strName)
    {
        strName = "LabOffice (02:00:00:00:00:01)";
        string strXmlDocCopy= 
		"<BusinessEntity xsi:type='DynamicEntity' Name='contact'\r\n" +
			"\t\t\t\txmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'\r\n" +
			"\t\t\t\txmlns='http://schemas.microsoft.com/crm/2006/WebServices'>\r\n" +
					"\t\t\t\t\t<Properties>\r\n" +
						"\t\t\t\t\t\t<Property xsi:type='KeyProperty' Name='contactid'>\r\n" +
							"\t\t\t\t\t\t\t<Value>{80FB716B-B189-DA11-84BD-0003FFC6732A}</Value>\r\n" +
						"\t\t\t\t\t\t</Property>\r\n" +
						"\t\t\t\t\t\t<Property xsi:type='StringProperty' Name='duplicateid'>\r\n" +
							"\t\t\t\t\t\t\t<Value>{8e0c0022-2078-4017-9630-6453e80695c0}</Value>\r\n" +
						"\t\t\t\t\t\t</Property>\r\n" +
					"\t\t\t\t\t</Properties>\r\n" +
				"\t\t\t\t</BusinessEntity>";

        XmlDocument xmlDoc = new XmlDocument();
        XmlNamespaceManager nsMgr = new XmlNamespaceManager( xmlDoc.NameTable );

        // get the contactid and duplicateid
        try
        {
            xmlDoc.LoadXml( strXmlDocCopy );
            // XPath names without a prefix match only elements in no namespace, so the default
            // namespace is mapped to the prefix def for the queries below.
            nsMgr.AddNamespace( "def", "http://schemas.microsoft.com/crm/2006/WebServices" );
            ECUtils.LogWrite("Here 1");
            // A query that finds nothing returns null; the NullReferenceException on InnerText is
            // then caught by the general handler and logged.
            string contactid = xmlDoc.SelectSingleNode( "//def:Property[@Name='contactid']/def:Value", nsMgr ).InnerText;
            ECUtils.LogWrite("Here 2");
            string duplicateid = xmlDoc.SelectSingleNode( "//def:Property[@Name='duplicateid']/def:Value", nsMgr ).InnerText;
            ECUtils.LogWrite( "Contact ID: " + contactid );
            ECUtils.LogWrite( "Duplicate ID: " + duplicateid );
        }
        catch( XmlException ex )
        {
            ECUtils.LogWrite( "Error loading XML: " + ex.Message );
        }
        catch( Exception ex )
        {
            ECUtils.LogWrite( "Error: " + ex.Message );
        }

        Console.Write( "\nPress any key to continue: " );
    return 0;
    }
    
}
