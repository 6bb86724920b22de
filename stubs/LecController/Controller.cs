// Stand-in for the laser controller, a device that is not rebuilt here: a plain program that
// lets LecTester and the Session class run. It advertises SysInfo and StatInfo over UDP, serves
// the data, priority, event and alive channels over TCP, and computes every answer from what it
// was sent or from its own state. It drives no laser and runs no job.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CalriNo.CommonLib.Protocol;

public class Controller
{
    // Status codes, as ECUtils.DisplayErr explains them.
    const uint Success = 0, InvalidParameter = 9, DataNotFound = 11, LocationNotFound = 12,
               UnknownData = 15, DataExists = 26, NotFound = 30;
    // Opcodes of the job storage requests (Session).
    const uint SaveJobOpcode = 9, ManageJobOpcode = 11, JobNameListOpcode = 12;
    // Event codes and statuses (CalriNo.LECSession's enums).
    const uint BeginJobEvent = 0x41, EndJobEvent = 0x42, StatusEvent = 0x43;
    const uint StatusFree = 1, FixDataDone = 15, JobAbort = 9, JobException = 11,
               PriorityBusy = 13, PriorityFree = 14, InterlockState = 17;
    const int RegisterCount = 40;

    AdminConfigData m_oAdmin = new AdminConfigData();
    IPAddress m_ipAddress;
    Hashtable m_mapConfig = new Hashtable();          // "opcode/name" -> XML
    Hashtable[] m_mapJobs = { new Hashtable(), new Hashtable(), new Hashtable() }; // temp, flash, USB
    ArrayList m_lstEventStreams = new ArrayList();
    bool m_bBusy, m_bSuspended;
    int m_iLastCommandCount, m_iLastOpcode;
    short m_sLastX, m_sLastY;
    byte m_byInterlocks;

    public static void Main(string[] args)
    {
        Controller oController = new Controller(File.ReadAllText(args.Length > 0 ? args[0] : "AdminConfig.xml"),
            args.Length > 1 ? IPAddress.Parse(args[1]) : IPAddress.Loopback);
        oController.Start();
        Console.WriteLine("Stand-in controller " + oController.m_oAdmin.FriendlyName + " on " + oController.m_ipAddress + ":" + oController.m_oAdmin.DPort);
        Thread.Sleep(Timeout.Infinite);
    }

    public Controller(string pstrAdminXml, IPAddress pipAddress)
    {
        m_oAdmin.FromXML(pstrAdminXml);
        m_ipAddress = pipAddress;
        // Each configuration starts from its own defaults, under the names the default Control
        // data gives.
        ControlConfigData oControl = new ControlConfigData();
        Store(AdminConfigData.Opcode, "AdminConfig", m_oAdmin.ToXML());
        Store(ControlConfigReader.Opcode, m_oAdmin.ControlFile, oControl.ToXML());
        Store(LensConfigReader.Opcode, oControl.LensFile, new LensConfigData().ToXML());
        Store(LaserConfigReader.Opcode, oControl.LaserFile, new LaserConfigData().ToXML());
        Store(UserConfigReader.Opcode, oControl.UserFile, new UserConfigData().ToXML());
        Store(CorrTableReader.Opcode, oControl.CorrFile1, new CorrTableData().ToXML());
        Store(CorrTableReader.Opcode, oControl.CorrFile2, new CorrTableData().ToXML());
        Store(PerformanceMatrixData.Opcode, oControl.PerformanceFile, new PerformanceMatrixData().ToXML());
    }

    public void Start()
    {
        Listen(m_oAdmin.DPort, new ChannelHandler(ServeData));
        Listen(m_oAdmin.PPort, new ChannelHandler(ServePriority));
        Listen(m_oAdmin.EPort, new ChannelHandler(ServeEvents));
        Listen(m_oAdmin.APort, new ChannelHandler(ServeAlive));
        StartThread(new ThreadStart(Advertise));
    }

    #region Channels

    delegate void ChannelHandler(NetworkStream poStream);

    static void StartThread(ThreadStart poStart)
    {
        Thread oThread = new Thread(poStart);
        oThread.IsBackground = true;
        oThread.Start();
    }

    void Listen(int piPort, ChannelHandler poHandler)
    {
        TcpListener oListener = new TcpListener(IPAddress.Any, piPort);
        oListener.Start();
        StartThread(delegate
        {
            while (true)
            {
                TcpClient oClient = oListener.AcceptTcpClient();
                oClient.NoDelay = true;
                // An event channel takes events from the moment it is accepted.
                if (piPort == m_oAdmin.EPort)
                    lock (m_lstEventStreams) m_lstEventStreams.Add(oClient.GetStream());
                StartThread(delegate
                {
                    try { poHandler(oClient.GetStream()); }
                    catch (Exception) { }
                    lock (m_lstEventStreams) m_lstEventStreams.Remove(oClient.GetStream());
                    oClient.Close();
                });
            }
        });
    }

    static byte[] ReadFully(NetworkStream poStream, int piCount)
    {
        byte[] abData = new byte[piCount];
        int iTotal = 0;
        while (iTotal < piCount)
        {
            int iRead = poStream.Read(abData, iTotal, piCount - iTotal);
            if (iRead <= 0)
                throw new IOException("closed");
            iTotal += iRead;
        }
        return abData;
    }

    static TransmitPacket ReadPacket(NetworkStream poStream)
    {
        TransmitPacket oPacket = new TransmitPacket(ReadFully(poStream, TransmitPacket.FixedPacketSize));
        oPacket.Data = ReadFully(poStream, (int)oPacket.DataSize);
        return oPacket;
    }

    static void WritePacket(NetworkStream poStream, uint puiOpcode, byte[] pabData)
    {
        TransmitPacket oPacket = new TransmitPacket();
        oPacket.Opcode = puiOpcode;
        oPacket.DataSize = (uint)pabData.Length;
        oPacket.Data = pabData;
        byte[] abPacket = oPacket.ToBytes();
        lock (poStream) poStream.Write(abPacket, 0, abPacket.Length);
    }

    static void Reply(NetworkStream poStream, uint puiOpcode, uint puiStatus, byte[] pabPayload)
    {
        byte[] abData = new byte[4 + pabPayload.Length];
        Array.Copy(BitConverter.GetBytes(puiStatus), abData, 4);
        Array.Copy(pabPayload, 0, abData, 4, pabPayload.Length);
        WritePacket(poStream, puiOpcode, abData);
    }

    void ServeEvents(NetworkStream poStream)
    {
        // Only watches for the session closing the channel.
        while (poStream.Read(new byte[1], 0, 1) > 0) { }
    }

    void ServeAlive(NetworkStream poStream)
    {
        // Each heartbeat (an AtAlive message) is answered with its 4-byte id.
        while (true)
        {
            TransmitPacket oPacket = ReadPacket(poStream);
            lock (poStream) poStream.Write(oPacket.Data, 0, 4);
        }
    }

    /// <summary>
    /// Sends one opcode-8 packet of [PayloadHigh][PayloadLow] records, register words after a
    /// data record, to every event channel.
    /// </summary>
    void SendEvent(uint puiPayloadHigh, uint puiPayloadLow, uint[] pauiWords)
    {
        EventData oEvent = new EventData();
        oEvent.PayloadHigh = puiPayloadHigh;
        oEvent.PayloadLow = puiPayloadLow;
        MemoryStream oData = new MemoryStream();
        oData.Write(oEvent.ToBytes(), 0, EventData.ToBytesSize);
        if (pauiWords != null)
            foreach (uint uiWord in pauiWords)
                oData.Write(BitConverter.GetBytes(uiWord), 0, 4);
        ArrayList lstStreams;
        lock (m_lstEventStreams) lstStreams = new ArrayList(m_lstEventStreams);
        foreach (NetworkStream oStream in lstStreams)
        {
            try { WritePacket(oStream, EventReader.Opcode, oData.ToArray()); }
            catch (Exception) { }
        }
    }

    void SendStatus(uint puiStatus, uint puiPayloadLow)
    {
        SendEvent((puiStatus << 16) | StatusEvent, puiPayloadLow, null);
    }

    #endregion

    #region Data channel

    static string ReadName(byte[] pabData, ref int piIndex)
    {
        int iLength = BitConverter.ToInt32(pabData, piIndex);
        string strName = Encoding.ASCII.GetString(pabData, piIndex + 4, iLength);
        piIndex += 4 + iLength;
        return strName;
    }

    static byte[] NameBytes(string pstrName)
    {
        byte[] abName = new byte[4 + pstrName.Length];
        Array.Copy(BitConverter.GetBytes(pstrName.Length), abName, 4);
        Encoding.ASCII.GetBytes(pstrName, 0, pstrName.Length, abName, 4);
        return abName;
    }

    static string Key(uint puiOpcode, string pstrName)
    {
        return puiOpcode + "/" + Path.GetFileNameWithoutExtension(pstrName).ToLower();
    }

    void Store(uint puiOpcode, string pstrName, string pstrXml)
    {
        lock (m_mapConfig) m_mapConfig[Key(puiOpcode, pstrName)] = pstrXml;
    }

    void ServeData(NetworkStream poStream)
    {
        while (true)
        {
            TransmitPacket oPacket = ReadPacket(poStream);
            uint uiOpcode = oPacket.Opcode;
            byte[] abData = oPacket.Data;
            int iIndex = 0;
            byte[] abReply = new byte[0];
            uint uiStatus;
            if (uiOpcode == JobReader.Opcode)
            {
                uiStatus = Success;
                Reply(poStream, uiOpcode, uiStatus, abReply);
                RunJob(abData);
                continue;
            }
            else if (uiOpcode == SaveJobOpcode)
                uiStatus = SaveJob(abData);
            else if (uiOpcode == ManageJobOpcode)
                uiStatus = ManageJob(abData);
            else if (uiOpcode == JobNameListOpcode)
                uiStatus = ListJobs(BitConverter.ToInt32(abData, 0), out abReply);
            else
            {
                string strName = ReadName(abData, ref iIndex);
                if (iIndex == abData.Length)
                {
                    // A request for stored configuration data.
                    string strXml;
                    lock (m_mapConfig) strXml = (string)m_mapConfig[Key(uiOpcode, strName)];
                    uiStatus = strXml == null ? DataNotFound : Success;
                    if (strXml != null)
                        abReply = Encoding.UTF8.GetBytes(strXml);
                }
                else
                {
                    uiStatus = StoreConfig(uiOpcode, strName, Encoding.UTF8.GetString(abData, iIndex, abData.Length - iIndex));
                }
            }
            Reply(poStream, uiOpcode, uiStatus, abReply);
        }
    }

    /// <summary>
    /// Stores a configuration under its name, or applies it at once with an empty name; both are
    /// reported by a FixDataDone event once done.
    /// </summary>
    uint StoreConfig(uint puiOpcode, string pstrName, string pstrXml)
    {
        uint uiStatus = UnknownData;
        try
        {
            BaseConfig oConfig = IdentifyReader.IdentifyConfigurationData(pstrXml);
            if (oConfig != null && (uint)oConfig.GetType().GetField("Opcode").GetValue(null) == puiOpcode)
                uiStatus = Success;
        }
        catch (Exception) { }
        if (uiStatus != Success)
            return uiStatus;
        if (pstrName.Length > 0)
            Store(puiOpcode, pstrName, pstrXml);
        StartThread(delegate { Thread.Sleep(50); SendStatus(FixDataDone, puiOpcode); });
        return Success;
    }

    uint SaveJob(byte[] pabData)
    {
        int iLocation = BitConverter.ToInt32(pabData, 0);
        uint uiAccess = BitConverter.ToUInt32(pabData, 4);
        int iIndex = 8;
        string strName = ReadName(pabData, ref iIndex);
        if (iLocation < 0 || iLocation >= m_mapJobs.Length)
            return LocationNotFound;
        if (strName.Length == 0)
            strName = m_oAdmin.StreamFile;
        byte[] abJob = new byte[pabData.Length - iIndex];
        Array.Copy(pabData, iIndex, abJob, 0, abJob.Length);
        lock (m_mapJobs)
        {
            if (m_mapJobs[iLocation].ContainsKey(strName) && (uiAccess & 1) == 0)
                return DataExists;
            m_mapJobs[iLocation][strName] = abJob;
        }
        return Success;
    }

    /// <summary>
    /// Actions: 0 delete, 1 rename, 2 copy.
    /// </summary>
    uint ManageJob(byte[] pabData)
    {
        int iLocation = BitConverter.ToInt32(pabData, 0);
        uint uiAction = BitConverter.ToUInt32(pabData, 4);
        int iIndex = 8;
        string strCurrent = ReadName(pabData, ref iIndex);
        string strNew = ReadName(pabData, ref iIndex);
        if (iLocation < 0 || iLocation >= m_mapJobs.Length)
            return LocationNotFound;
        if (uiAction > 2)
            return InvalidParameter;
        lock (m_mapJobs)
        {
            Hashtable mapJobs = m_mapJobs[iLocation];
            if (!mapJobs.ContainsKey(strCurrent))
                return NotFound;
            if (uiAction != 0 && mapJobs.ContainsKey(strNew))
                return DataExists;
            if (uiAction != 0)
                mapJobs[strNew] = mapJobs[strCurrent];
            if (uiAction != 2)
                mapJobs.Remove(strCurrent);
        }
        return Success;
    }

    uint ListJobs(int piLocation, out byte[] pabReply)
    {
        pabReply = new byte[0];
        if (piLocation < 0 || piLocation >= m_mapJobs.Length)
            return LocationNotFound;
        MemoryStream oReply = new MemoryStream();
        lock (m_mapJobs)
        {
            oReply.Write(BitConverter.GetBytes(m_mapJobs[piLocation].Count), 0, 4);
            foreach (string strName in m_mapJobs[piLocation].Keys)
            {
                byte[] abName = NameBytes(strName);
                oReply.Write(abName, 0, abName.Length);
            }
        }
        pabReply = oReply.ToArray();
        return Success;
    }

    /// <summary>
    /// Checks the job's commands (server opcodes and sizes) and reports it as begun and ended,
    /// or an exception event for a bad command.
    /// </summary>
    void RunJob(byte[] pabJob)
    {
        int iIndex = 0, iCount = 0;
        short sX = m_sLastX, sY = m_sLastY;
        int iOpcode = 0;
        while (iIndex < pabJob.Length)
        {
            iOpcode = (ushort)BitConverter.ToInt16(pabJob, iIndex);
            LECOpcodes eOpcode = AtCommand.ToServerOpcode(iOpcode);
            int iSize = AtCommand.OpcodeSize(eOpcode);
            if (eOpcode == LECOpcodes.OutputDrawList)
                iSize = 4 + 8 * BitConverter.ToInt16(pabJob, iIndex + 2);
            else if (eOpcode == LECOpcodes.SetWobble)
                iSize = 2 + 2 * 257;
            if (eOpcode == LECOpcodes.Unknown || iIndex + iSize > pabJob.Length)
            {
                SendStatus(JobException, (uint)ServerEvents.BadOpcode);
                return;
            }
            if (eOpcode == LECOpcodes.JumpAbs || eOpcode == LECOpcodes.MarkAbs)
            {
                sX = BitConverter.ToInt16(pabJob, iIndex + 2);
                sY = BitConverter.ToInt16(pabJob, iIndex + 4);
            }
            if (eOpcode == LECOpcodes.BeginJob)
            {
                m_bBusy = true;
                SendEvent(BeginJobEvent, 0, null);
            }
            iIndex += iSize;
            iCount++;
        }
        m_iLastCommandCount = iCount;
        m_iLastOpcode = iOpcode;
        m_sLastX = sX;
        m_sLastY = sY;
        if (AtCommand.ToServerOpcode(iOpcode) == LECOpcodes.EndJob)
        {
            m_bBusy = false;
            SendEvent(EndJobEvent, (uint)iCount, null);
        }
    }

    #endregion

    #region Priority channel

    void ServePriority(NetworkStream poStream)
    {
        while (true)
        {
            TransmitPacket oPacket = ReadPacket(poStream);
            byte[] abMessage = oPacket.Data;
            uint uiStatus = Success;
            switch ((PriorityIDs)BitConverter.ToInt32(abMessage, 0))
            {
                case PriorityIDs.Suspend:
                    m_bSuspended = true;
                    SendStatus(PriorityBusy, 0);
                    break;
                case PriorityIDs.Resume:
                    m_bSuspended = false;
                    SendStatus(PriorityFree, 0);
                    break;
                case PriorityIDs.Abort:
                    m_bBusy = false;
                    SendStatus(JobAbort, (uint)new AtAbortReader(abMessage).Reason);
                    break;
                case PriorityIDs.Interlocks:
                    m_byInterlocks = new AtInterlocksReader(abMessage).Config;
                    SendStatus(InterlockState, m_byInterlocks);
                    break;
                case PriorityIDs.Registers:
                    SendEvent((uint)AppEvents.GetRegisters, RegisterCount, Registers());
                    break;
                case PriorityIDs.Restart:
                    m_bBusy = false;
                    m_bSuspended = false;
                    m_iLastCommandCount = 0;
                    SendStatus(StatusFree, 0);
                    break;
                default:
                    uiStatus = UnknownData;
                    break;
            }
            Reply(poStream, oPacket.Opcode, uiStatus, new byte[0]);
        }
    }

    /// <summary>
    /// Register words (MecFPGARegister) from the state: the last job's last command and command
    /// count, its last position on the DACs and vector commands, the interlock bits in the DIO.
    /// </summary>
    uint[] Registers()
    {
        uint[] auiWords = new uint[RegisterCount];
        auiWords[(int)MecFPGARegister.MecReg_CURRENTCMD] = (uint)m_iLastOpcode;
        auiWords[(int)MecFPGARegister.MecReg_CURRENTCMDCOUNT] = (uint)m_iLastCommandCount;
        auiWords[(int)MecFPGARegister.MecReg_CURRENTDACX] = (ushort)m_sLastX;
        auiWords[(int)MecFPGARegister.MecReg_CURRENTDACY] = (ushort)m_sLastY;
        auiWords[37] = (ushort)m_sLastX;
        auiWords[38] = (ushort)m_sLastY;
        auiWords[32] = (uint)(m_byInterlocks & 0xF) << 6;
        return auiWords;
    }

    #endregion

    #region Advertising

    void Advertise()
    {
        UdpClient oUdp = new UdpClient();
        IPEndPoint oTarget = new IPEndPoint(IPAddress.Parse(m_oAdmin.Address), m_oAdmin.BPort);
        byte[] abIP = m_ipAddress.GetAddressBytes();
        while (true)
        {
            SysInfoData oSys = new SysInfoData();
            // The stream version is written in the form SysInfoData's and StatInfoData's parsers accept.
            oSys.StreamVersion = "StreamVersion0x03d=2";
            oSys.FriendlyName = m_oAdmin.FriendlyName;
            oSys.NodeMACAddress = string.Format("02:00:{0:X2}:{1:X2}:{2:X2}:{3:X2}", abIP[0], abIP[1], abIP[2], abIP[3]);
            oSys.Address = m_ipAddress;
            oSys.TCPPortNumber = m_oAdmin.DPort;
            // The listener's state codes: 0 free, 1 connected, 16 busy, 64 busy and connected.
            bool bConnected;
            lock (m_lstEventStreams) bConnected = m_lstEventStreams.Count > 0;
            oSys.StateCode = (m_bBusy || m_bSuspended) ? (bConnected ? 64u : 16u) : (bConnected ? 1u : 0u);
            StatInfoData oStat = new StatInfoData();
            oStat.StreamVersion = "StreamVersion0x03d=2";
            oStat.XPosition = m_sLastX;
            oStat.YPosition = m_sLastY;
            oStat.Interlock = m_byInterlocks;
            oStat.JobDataCounter = m_iLastCommandCount;
            Send(oUdp, oTarget, SysInfoReader.Opcode, oSys.ToBytes());
            Send(oUdp, oTarget, StatInfoReader.Opcode, oStat.ToBytes());
            Thread.Sleep(m_oAdmin.SysTime * 1000);
        }
    }

    void Send(UdpClient poUdp, IPEndPoint poTarget, uint puiOpcode, byte[] pabData)
    {
        ServerAdPacket oPacket = new ServerAdPacket();
        oPacket.Address = m_ipAddress;
        oPacket.Opcode = puiOpcode;
        oPacket.DataSize = (uint)pabData.Length;
        oPacket.Data = pabData;
        byte[] abPacket = oPacket.ToBytes();
        try { poUdp.Send(abPacket, abPacket.Length, poTarget); }
        catch (Exception) { }
    }

    #endregion
}
