/*
 * Tracks the latest configuration advertised by one server and raises an advertise event when
 * updates stop. Assigning ServerData stamps the tick time and clears the retry count. The
 * three-argument constructor starts a timer that periodically checks elapsed time against the
 * expiration time. On expiry the stored data is marked unavailable in place and subscribers are
 * notified; while that marker stays set, later ticks raise nothing.
 */
namespace CalriNo.LECBroadcast
{
  using System;
  using System.Net;
  using System.Threading;
  using System.Runtime.InteropServices;

  using CalriNo.CommonLib.Protocol;

  [ComVisible(false)]
  public delegate void AdvertiseEventHandler(Object sender, AdvertiseEventArgs e);
  
  [ComVisible(false)]
  class DeviceBroadcastPacket
  {
    /// <summary>
    /// Milliseconds without an update before the data counts as expired; the three-argument
    /// constructor replaces this default.
    /// </summary>
    private int expirationTime = 8000;    
    public event AdvertiseEventHandler OnAdvertiseEvent;

    /// <summary>
    /// Environment.TickCount in milliseconds at the last ServerData assignment.
    /// </summary>
    private int m_dtLastUpdate;
    private IPAddress m_ipServerAddress;
    private BaseConfig m_oServerData;
    private String m_strClientData = "";
    private UInt32 m_uiContactRetry;
    private Timer validateTimer;

    public DeviceBroadcastPacket()
    {
    }

    /// <summary>
    /// ServerData is set before the timer starts, so the first check sees a fresh stamp; with
    /// expirationTime 8000 the timer fires after 10000 ms and then every 10000 ms.
    /// </summary>
    public DeviceBroadcastPacket(IPAddress serverAddress, BaseConfig serverData, int expirationTime)
    {
      this.ServerAddress = serverAddress;
      this.ServerData = serverData;
      this.expirationTime = expirationTime;

      validateTimer = new Timer(ValidateTimeoutCallback, this, ValidateTimeout, ValidateTimeout);
    }

    public String ClientData
    {
      get { return m_strClientData; }
      set { m_strClientData = value; }
    }

    public UInt32 ContactRetry
    {
      get { return m_uiContactRetry; }
      set { m_uiContactRetry = value; }
    }

    public int LastUpdate
    {
      get { return m_dtLastUpdate; }
    }

    public IPAddress ServerAddress
    {
      get { return m_ipServerAddress; }
      set { m_ipServerAddress = value; }
    }
    
    public BaseConfig ServerData
    {
      get { return m_oServerData; }
      set
      {
        m_oServerData = value;

        // Every assignment counts as a new update, even with the same object.
        m_dtLastUpdate = Environment.TickCount;        
        m_uiContactRetry = 0;                
      }
    }

    private int ValidateTimeout
    {
      get
      {
        return expirationTime + 2000;
      }
    }
    public Type GetDataType()
    {
      return ServerData.GetType();
    }

    public void ValidateTimeoutCallback(Object stateInfo)
    {
      // Suspends the timer while the check runs; it is rearmed at the end.
      if (validateTimer != null)
        validateTimer.Change(Timeout.Infinite, ValidateTimeout);

      int dtNow = Environment.TickCount;
      // Unchecked int subtraction keeps the interval correct across TickCount wraparound.
      if (dtNow - LastUpdate >= this.expirationTime)
      {
        AdvertiseEventArgs args = null;

        if (ServerData is SysInfoData)
        {
          SysInfoData oSysInfoData = ServerData as SysInfoData;

          // Only the first expiry changes the state and emits an event.
          if (oSysInfoData.StateCode != SysInfoData.State_NotAvailable)
          {
            oSysInfoData.StateCode = SysInfoData.State_NotAvailable;

            args = new AdvertiseEventArgs(GetDataType().ToString(),
              (ServerAddress == null) ? IPAddress.Parse("127.0.0.1") : ServerAddress,
              LECReceiveThread.AdvertiseUpdateSysInfo);
          }          
        }
        else
        {
          // Any data that is not SysInfoData is handled as StatInfoData.
          StatInfoData oStatInfoData = ServerData as StatInfoData;

          if (oStatInfoData.JobDataCounter != -1)
          {
            oStatInfoData.JobDataCounter = -1;

            args = new AdvertiseEventArgs(GetDataType().ToString(),
              (ServerAddress == null) ? IPAddress.Parse("127.0.0.1") : ServerAddress,
              LECReceiveThread.AdvertiseUpdateStatInfo);
          }        
        }
        
        if(args != null)
          OnAdvertiseEvent(this, args);
      }

      if (validateTimer != null)
        validateTimer.Change(ValidateTimeout, ValidateTimeout);
    }
  }
}
