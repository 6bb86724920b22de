/*
 * Listens for UDP multicast server advertisements and keeps one process-wide list of the servers
 * heard, which COM clients query through Broadcast. A client attaches with a multicast address and
 * port. Broadcast keys the attachment by that pair and starts an LECReceiveThread for it, which
 * binds a UdpClient, joins the group and feeds each packet tagged "LECs" into UpdateServerList.
 * All receivers share the single BroadcastPacketList, so a lookup through any client id sees
 * servers heard by every receiver, plus local entries added by updateBroadcastItemInList. Add and
 * change events travel from UpdateServerList, or from a stored packet's own event, through
 * Broadcast.OnAdvertiseEvent to the client.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;

using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.IO;

using CalriNo.CommonLib.General;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.Threading;
using CalriNo.CommonLib.Protocol;

namespace CalriNo.LECBroadcast
{
	#region Broadcast Name Structure

	/// <summary>
	/// Value type pairing a server's display name, IP text and MAC text; GetServerNameList builds
	/// one per listed server and ServerList writes each as an XML element.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=8)]
	[ComVisible(false)]
	public struct BroadcastNameData
	{
		#region Construction

		public BroadcastNameData (string pstrName, string pstrIP, string pstrMAC)
		{
			// Data
			m_strName = pstrName;
			m_strIP = pstrIP;
			m_strMAC = pstrMAC;
		}

		#endregion

		#region Properties
    
		public string Name
		{
			get { return m_strName; }
		}

		public string IP
		{
			get { return m_strIP; }
		}

		public string MAC
		{
			get { return m_strMAC; }
		}

		#endregion

        #region Members

		private string m_strName;
		private string m_strMAC;
		private string m_strIP;

		#endregion
	}
	#endregion

	#region Broadcast class

	/// <summary>
	/// COM-creatable entry point. Each instance keeps its own client records in broadcastRecords,
	/// while the server data they read lives in the process-wide BroadcastPacketList, so instances
	/// attached to different groups still see the same servers.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("123D4A73-5433-4087-BD84-31C7A71C68C0")]
	[ProgId("LEC.Broadcast")]
	public sealed class Broadcast : ILecBroadcast
	{
		#region Construction

		public Broadcast() {
			broadcastRecords = new SharedArrayList();
		}
		#endregion

		#region Constants
		
		/// <summary>
		/// Return codes of the interface methods; Success is 0, and any exception caught in a
		/// method is reported as Error_Exception.
		/// </summary>
		public const uint Error_Exception				= 23;
		public const uint Error_IllegalClientId			= 4;
		public const uint Error_InvalidPersistState		= 5;
		public const uint Error_LicenseAccessDenied		= 22;
		public const uint Error_LicenseUnavailable		= 21;
		public const uint Error_NotConnected			= 3;
		public const uint Error_ServerNameNotFound		= 8;
		public const uint Success						= 0;

		#endregion

		#region Events
		
		/// <summary>
		/// Raised with this Broadcast as sender whenever an attached receiver reports a server
		/// added or changed.
		/// </summary>
		public event AdvertiseEventHandler OnAdvertiseEvent;
		
		#endregion
	
		#region Interface Methods

		public uint clientAttachBroadcast(string multicastAddress, string localAddress, int localPortNumber, ref int piClientId)
		{
			try {
				piClientId = SharedArrayList.CalcId(multicastAddress + localPortNumber.ToString());

				// Attach client
				int nResult = -1;
				lock(broadcastRecords.SyncRoot)
				{
					// When adding the bare id gives a result other than -1, the method returns
					// Success at once and no second receiver is created for this id.
					nResult = broadcastRecords.Add(piClientId);
				}

				if (nResult != -1) {

					return Broadcast.Success;

				}

				// Create broadcast receiver for this client
				LECReceiveThread oUDPNewRec = new LECReceiveThread(IPAddress.Parse(multicastAddress), IPAddress.Parse(localAddress), localPortNumber);
				// The handler is attached before StartThread, since the receive thread raises its
				// event without a null check as soon as a packet is filed.
				oUDPNewRec.OnAdvertiseEvent += new AdvertiseEventHandler(oUDPNewRec_OnAdvertiseEvent);
				
				// Start receiving UDP broadcast
				if (oUDPNewRec.StartThread() == true) {

					// Store broadcast record for client
					lock(broadcastRecords.SyncRoot)
					{
						// Only a receiver whose thread started is stored; on a failed start the id
						// is reset to -1 and Error_NotConnected returned, so the caller must not
						// use that id.
						broadcastRecords.Add(oUDPNewRec, piClientId);
					}
				}
				else {

					piClientId = -1;

					return Broadcast.Error_NotConnected;
				}

				return Broadcast.Success;

			}

			catch (Exception)
			{
				// Any exception, including a format error from IPAddress.Parse on either address
				// string, ends here as Error_Exception.
				return Broadcast.Error_Exception;
			}
		}

		/// <summary>
		/// Stops the receive thread only when the share count at the record is 1 or less; the
		/// record is removed in either case, and an unknown id still returns Success.
		/// </summary>
		public uint clientDetachBroadcast(int piClientId)
		{
			int nIndex;
			LECReceiveThread oReceiveThread;

			try {

				// Detach client
				lock(broadcastRecords.SyncRoot)
				{
					nIndex = broadcastRecords.IndexOf(piClientId);
					
					if (nIndex != -1)
					{

						// Check if client is still using these broadcast records
						if (broadcastRecords.ShareCountAt(nIndex) <= 1) {
						
							// Break thread loop and wait for it to exit
							oReceiveThread = (LECReceiveThread)broadcastRecords[nIndex];

							if (oReceiveThread.IsThreadRunning == true) {

								// StopThread runs while the record lock is held, so lookups from
								// other clients wait until the stop call returns.
								oReceiveThread.StopThread();
							}

						}

						// Remove broadcast device record
						broadcastRecords.RemoveAt(nIndex);

					}
				}

				return Broadcast.Success;

			}

			catch (Exception)
			{
				return Broadcast.Error_Exception;
			}
		}

		/// <summary>
		/// Returns the record as XML text. An unknown id gives Error_IllegalClientId, a name
		/// GetData cannot resolve gives Error_ServerNameNotFound, and so does a found record whose
		/// XML comes back empty.
		/// </summary>
		public uint getBroadcastData(int piClientId, string pstrFriendlyName, int piDataType, out string piData)
		{
			piData = "";

			int nIndex;
			LECReceiveThread oReceiveThread;

			try {

				// Fetch data from broadcast
				lock(broadcastRecords.SyncRoot)
				{
					nIndex = broadcastRecords.IndexOf(piClientId);

					if (nIndex != -1) {

						oReceiveThread = (LECReceiveThread)broadcastRecords[nIndex];

						if (oReceiveThread.GetData(pstrFriendlyName, piDataType, out piData) == false) {

							piData = "";

							return Broadcast.Error_ServerNameNotFound;
						}
					}
					else {							
						return Broadcast.Error_IllegalClientId;
					}
				}
				
				switch (piData) {

					case "":
						return Broadcast.Error_ServerNameNotFound;

					default:
						{
							return Broadcast.Success;
						}
				}

			}

			catch (Exception)
			{
				return Broadcast.Error_Exception;
			}
		}
		
		/// <summary>
		/// Object form of the lookup. An empty name is rejected before any lookup, and a null name
		/// throws into the catch, giving Error_Exception.
		/// </summary>
		public uint getBroadcastData(int piClientId, string pstrFriendlyName, int piDataType, out BaseConfig poData)
		{
			poData = null;

			int nIndex;
			LECReceiveThread oReceiveThread;

			try {

				// Check input parameters
				if (pstrFriendlyName.Length == 0) {
					return Broadcast.Error_ServerNameNotFound;
				}

				// Fetch data from broadcast
				lock(broadcastRecords.SyncRoot)
				{
					nIndex = broadcastRecords.IndexOf(piClientId);

					if (nIndex != -1) {

						oReceiveThread = (LECReceiveThread)broadcastRecords[nIndex];
						
						// Call data local server
						if (oReceiveThread.GetData(pstrFriendlyName, piDataType, out poData) == true) {
						}
					}
					else {
						return Broadcast.Error_IllegalClientId;
					}
				}

				// Check data
				if (poData == null) {
					return Broadcast.Error_ServerNameNotFound;
				}

				// Return success
				return Broadcast.Success;

			}

			catch (Exception)
			{
				return Broadcast.Error_Exception;
			}
		}

		/// <summary>
		/// The count comes from ServerListCount, which rebuilds the de-duplicated name list on each
		/// call, so it matches the entries getLECServerList would list at that moment.
		/// </summary>
		public uint getLECServerCount(int piClientId, out int piServerCount)
		{
			LECReceiveThread oReceiveThread;

			// Initialize value
			piServerCount = 0;

			try {

				// Look up client record
				lock(broadcastRecords.SyncRoot)
				{
					int nIndex = broadcastRecords.IndexOf(piClientId);

					if (nIndex != -1) {

						oReceiveThread = (LECReceiveThread)broadcastRecords[nIndex];

						piServerCount = oReceiveThread.ServerListCount;

						return Broadcast.Success;
					}
				}

			
				return Broadcast.Error_IllegalClientId;

			}

			catch (Exception)
			{
				return Broadcast.Error_Exception;
			}
		}


		/// <summary>
		/// ArrayList form returns BroadcastNameData entries; an unknown id here gives
		/// Error_NotConnected, while the string form gives Error_IllegalClientId.
		/// </summary>
		public uint getLECServerList(int piClientId, out int piServerCount, out ArrayList plstFriendlyName)
		{
			LECReceiveThread oReceiveThread;

			// Initialize value
			piServerCount = 0;
			plstFriendlyName = new ArrayList();

			try {

				// Look up client record
				lock(broadcastRecords.SyncRoot)
				{
					int nIndex = broadcastRecords.IndexOf(piClientId);

					if (nIndex != -1) {

						oReceiveThread = (LECReceiveThread)broadcastRecords[nIndex];

						piServerCount = oReceiveThread.ServerListCount;
						plstFriendlyName = oReceiveThread.ServerArrayList;
						
						return Broadcast.Success;
					}
				}

				return Broadcast.Error_NotConnected;
			}

			catch {

				// Return exception
				return Broadcast.Error_Exception;
			}
		}

		/// <summary>
		/// String form returns the ServerList XML: a LECList element holding one LEC element, with
		/// name, ip and mac attributes, per server.
		/// </summary>
		public uint getLECServerList(int piClientId, out int piServerCount, out string pstrFriendlyName)
		{
			LECReceiveThread oReceiveThread;

			// Initialize value
			piServerCount = 0;
			pstrFriendlyName = "";

			try {

				// Look up client record
				lock(broadcastRecords.SyncRoot)
				{
					int nIndex = broadcastRecords.IndexOf(piClientId);

					if (nIndex != -1) {

						oReceiveThread = (LECReceiveThread)broadcastRecords[nIndex];

						piServerCount = oReceiveThread.ServerListCount;
						pstrFriendlyName = oReceiveThread.ServerList;

						return Broadcast.Success;
					}
				}

				return Broadcast.Error_IllegalClientId;
			}

			catch (Exception)
			{

				// Return exception
				return Broadcast.Error_Exception;
			}
		}

		/// <summary>
		/// Records a local connection state against a named server. The state is either persisted
		/// as a numeric string in the packet's ClientData, which GetLocData later overlays on the
		/// SysInfoData, or written straight into the stored SysInfoData.
		/// </summary>
		public uint updateBroadcastItemInList(int piClientId, string pstrFriendlyName, ConnectionType penumState, bool pbPersistState)
		{
			BaseConfig oRecData = null;

			try {

				// Check input parameters
				if (pstrFriendlyName.Length == 0) {
					return Broadcast.Error_ServerNameNotFound;
				}
				// Connected without persistence is refused with Error_InvalidPersistState before
				// the record lock is taken.
				if (penumState == ConnectionType.Connected && pbPersistState == false) {
					return Broadcast.Error_InvalidPersistState;
				}

				// Look up client record
				lock(broadcastRecords.SyncRoot)
				{
					int nIndex = broadcastRecords.IndexOf(piClientId);

					if (nIndex != -1) {

						LECReceiveThread oReceiveThread = (LECReceiveThread)broadcastRecords[nIndex];

						IPAddress ipAddress = IPAddress.Parse ("0.0.0.0");
						uint stateCode = SysInfoData.State_NotAvailable;

						// Calc connection state code
						switch (penumState)
						{
							case ConnectionType.Connected:
							{
								stateCode = SysInfoData.State_ClientTCP;
								ipAddress = IPAddressEx.CurrentAddress;
							}
								break;

							case ConnectionType.ConnectedBusy:
							{
								stateCode = SysInfoData.State_WaitingTCP;
								ipAddress = IPAddressEx.CurrentAddress;
							}
								break;

							case ConnectionType.Disconnected:
							{
								stateCode = SysInfoData.State_Available;
							}
								break;

							case ConnectionType.DisconnectedBusy:
							{
								stateCode = SysInfoData.State_Waiting;
							}
								break;

							case ConnectionType.Lost:
							{
								stateCode = SysInfoData.State_NotAvailable;
							}
								break;

							case ConnectionType.NotFound:
							{
								stateCode = SysInfoData.State_NotFound;
							}
								break;
						}
                        
						// Get previous RF server data
						int nDataIndex = oReceiveThread.GetLocData(pstrFriendlyName, (int)BroadcastType.SYSTEM_INFO, out oRecData);
						
						if (nDataIndex == -1) {

							// With no record yet, a new SysInfoData with no address is filed
							// through AddData, where UpdateServerList matches it by MAC or appends
							// it; this also runs when the state is Null.
							SysInfoData oNewRecData = new SysInfoData(pstrFriendlyName);
							oNewRecData.ConnectedAddress = ipAddress;
							oNewRecData.StateCode = stateCode;
							oNewRecData.Address = null;

							oReceiveThread.AddData(oNewRecData);
						}
						else {
							
							// Check input parameters
							if (penumState == ConnectionType.Null) {
								
								// Delete state code value
								oReceiveThread.SetClientData(nDataIndex, "");
								
								return Broadcast.Success;
							}

							if (pbPersistState == true ) {

								// Set state code value
								oReceiveThread.SetClientData(nDataIndex, stateCode.ToString());
							}
							else {

								// Set data
								SysInfoData oNewRecData = (SysInfoData)oRecData;
								oNewRecData.ConnectedAddress = ipAddress;
								oNewRecData.StateCode = stateCode;
						
								// Store data
								oReceiveThread.SetData(nDataIndex, oNewRecData);
							}
						}
					}
					else {
						return Broadcast.Error_IllegalClientId;
					}
				}
						
				return Broadcast.Success;
				
			}

			catch (Exception)
			{
				return Broadcast.Error_Exception;
			}
		}

		#endregion
	
		#region Properties


		/// <summary>
		/// Process-wide instance; the public constructor still lets COM create further instances,
		/// each with its own client records.
		/// </summary>
		public static Broadcast Instance
		{
			get { return Broadcast.instance; }
		}

		#endregion
	
		#region Private Methods

		/// <summary>
		/// Relays the receiver's event with this Broadcast as sender and the same arguments;
		/// nothing is sent when no client has subscribed.
		/// </summary>
		private void oUDPNewRec_OnAdvertiseEvent(object sender, AdvertiseEventArgs e)
		{
			// Relay advertise event through broadcast dll
			if (OnAdvertiseEvent != null) {

				OnAdvertiseEvent(this, e);

			}
		}

		#endregion

		#region Members
		private static readonly Broadcast instance = new Broadcast();
		/// <summary>
		/// Per-instance client records; every access in this class takes a lock on SyncRoot.
		/// </summary>
		private SharedArrayList broadcastRecords;
		#endregion
	}
	#endregion

	#region Receive thread class

	/// <summary>
	/// Owns one multicast UdpClient. InitializeWorkThread binds it and joins the group,
	/// ExecuteWorkThread receives and decodes packets into the shared BroadcastPacketList, and
	/// TerminateWorkThread closes the socket.
	/// </summary>
	[ComVisible(false)]
	public sealed class LECReceiveThread : BaseThread
	{
		#region Construction

		public LECReceiveThread (IPAddress multicastAddress, IPAddress localAddress, int localPort)
		{
			m_oReceiveEvent = new ManualResetEvent(false);

			MulticastAddress = multicastAddress;
			LocalAddress = localAddress;
			LocalPort = localPort;
		}

		#endregion

		#region Constants

		/// <summary>
		/// Status values carried in AdvertiseEventArgs. The Add values are used when
		/// UpdateServerList files a new record, and the Update values when an existing record's
		/// bytes change; this class raises none of the Delete values.
		/// </summary>
		public static readonly uint AdvertiseAddSysInfo = 0x00000000;
		public static readonly uint AdvertiseAddStatInfo = 0x00000001;
		public static readonly uint AdvertiseUpdateSysInfo = 0x00000002;
		public static readonly uint AdvertiseDeleteSysInfo = 0x00000003;
		public static readonly uint AdvertiseUpdateStatInfo = 0x00000004;
		public static readonly uint AdvertiseDeleteStatInfo = 0x00000005;
        /// <summary>
        /// Passed to each new DeviceBroadcastPacket created by UpdateServerList.
        /// </summary>
        public static readonly int ExpirationTime = 8000;

		#endregion

		#region Events
		
		public event AdvertiseEventHandler OnAdvertiseEvent;
		
		#endregion

		#region Methods

		/// <summary>
		/// Files a locally built record through the same path as received packets, with no source
		/// address; the result is always true.
		/// </summary>
		public bool AddData(BaseConfig poData)
		{
            UpdateServerList(null, poData);
			return true;
		}

		/// <summary>
		/// Each pass starts a background thread for one blocking Receive and waits on
		/// m_oReceiveEvent. That event is set when Receive returns or fails, or by
		/// InterruptWorkThread on abort, so shutdown can end the wait without a datagram arriving.
		/// </summary>
		protected override bool ExecuteWorkThread()
		{
			try {

				// m_oGroupEP is passed by reference to Receive, which overwrites it with the
				// sender's endpoint, so after the first datagram it holds the last sender rather
				// than the group.
				m_oGroupEP = new IPEndPoint(MulticastAddress, LocalPort);

				while (Shutdown == false) {

					// Receive broadcast
					m_oReceiveEvent.Reset();
					// Cleared before each receive, so a failed Receive leaves null and that pass
					// is skipped.
					m_abReceived = null;
					Thread threadReceive = new Thread(new ThreadStart(this.ReceiveProc));
					threadReceive.IsBackground = true;
					threadReceive.Start();
					m_oReceiveEvent.WaitOne();
						
					// Check exit condition
					if (Shutdown == true) {

						return false;
					}

					// Check result
					if (m_abReceived == null) {

						continue;
					}

					// Check data id
					byte[] abDataId = new byte[4];
					if (m_abReceived.Length < abDataId.Length) {

						continue;
					}
					Array.Copy(m_abReceived, abDataId, abDataId.Length);

					// A datagram must start with the four ASCII bytes "LECs"; shorter or
					// differently tagged datagrams are dropped before ServerAdPacket parses them.
					if ("LECs".CompareTo(Encoding.ASCII.GetString(abDataId)) != 0) {

						continue;
					}

					// Process packet
					ServerAdPacket newPacket = new ServerAdPacket(m_abReceived);

					// Initialize data
					BaseConfig recPackage = null;

					// Determine packet type
					uint opcode = newPacket.Opcode;
					// Only the SysInfo and StatInfo opcodes produce a record; packets with any
					// other opcode are ignored.
					if (opcode == SysInfoData.Opcode) {

						recPackage = new SysInfoData(newPacket.Data);
					}
					else if (opcode == StatInfoData.Opcode) {

						recPackage = new StatInfoData(newPacket.Data);
					}

					// Process data
					if (recPackage != null) {
						// The packet's Address is what UpdateServerList matches on for records
						// heard from the network.
						UpdateServerList(newPacket.Address, recPackage);
					}
				}

			}

			catch (Exception exception)
			{
				// Any exception ends the loop for good, since the method returns false after
				// logging.
				Logging.Instance.Log ("LECReceive.ExecuteWorkThread() - Exception 0x03d  " + exception.Message);
				Logging.Instance.Log (Logging.Levels.InfoLevel, exception.ToString());
			}
			
			// Function complete, don't restart
			return false;
		}

		/// <summary>
		/// Runs on its own background thread. A Receive that throws, for instance after the socket
		/// is closed, is swallowed, and the finally still wakes the worker.
		/// </summary>
		private void ReceiveProc()
		{
			try {				
				if (m_oClientReceive != null && m_oGroupEP != null) {
					m_abReceived = m_oClientReceive.Receive(ref m_oGroupEP);
				}
			}
				
			catch (Exception) {
			}
				
			finally {

				m_oReceiveEvent.Set();
			}
		}

		protected override bool InitializeWorkThread()
		{
			IPEndPoint ipEndPoint;

			try {
			
				// Check local address to support unicast
				if (!((LocalAddress.ToString() == "0.0.0.0") || (LocalAddress.ToString() == ""))) {
					ipEndPoint = new IPEndPoint(LocalAddress, LocalPort);
				}
				else {
					ipEndPoint = new IPEndPoint(IPAddress.Any, LocalPort);
				}

				// Create new udp client
				m_oClientReceive = new UdpClient(ipEndPoint);
                if (m_oClientReceive == null) {

                    return false;
                }

				// Join the broadcast group
				m_oClientReceive.JoinMulticastGroup((MulticastAddress), 50);
				
				// Return success
				return true;
			}

			catch (Exception)
			{				
				return false;
			}
		}

		/// <summary>
		/// On abort, Shutdown is set before the event so that the woken worker sees it and returns
		/// instead of processing m_abReceived.
		/// </summary>
		protected override void InterruptWorkThread(bool pbAbort)
		{
			// Check for abort flag
			if (pbAbort == true) {

				Shutdown = true;
				m_oReceiveEvent.Set();
			}

			// Pass through inherited routine
			base.InterruptWorkThread(pbAbort);
		}


		/// <summary>
		/// Sets the persisted state text on a record of the shared list; an index below 0 or past
		/// the end returns false and changes nothing.
		/// </summary>
		public bool SetClientData(int piIndex, string poClientData)
		{
			// Check index
			if (!(piIndex >= 0)) {
				return false;
			}

			if (!(piIndex < BroadcastPacketList.Instance.Count)) {

				return false;
			}

			// Update
			BroadcastPacketList.Instance[piIndex].ClientData = poClientData;
			
			return true;
		}

		/// <summary>
		/// Replaces a record's ServerData by index, under the same bounds rule as SetClientData.
		/// </summary>
		public bool SetData(int piIndex, BaseConfig poData)
		{
			// Check index
			if (!(piIndex >= 0)) {
				return false;
			}

			if (!(piIndex < BroadcastPacketList.Instance.Count)) {
				return false;
			}

			// Update
			BroadcastPacketList.Instance[piIndex].ServerData = poData;
			
			return true;
		}
		
		/// <summary>
		/// Closing the client also makes a Receive still blocked in ReceiveProc throw, which
		/// ReceiveProc catches.
		/// </summary>
		protected override bool TerminateWorkThread()
		{
			// Close client
			m_oClientReceive.Close();

			// Pass through inherited routine
			return base.TerminateWorkThread();
		}

		private void UpdateServerList(IPAddress pipAddress, BaseConfig newDataPackage)
		{
			// Check to see if this is a new server advertisement
			int i = 0;
			
			while (i < BroadcastPacketList.Instance.Count) {

				DeviceBroadcastPacket oAdPacket = (DeviceBroadcastPacket)BroadcastPacketList.Instance[i];

				// Check for same server MAC or already in list advertised packet type and process
				if (((pipAddress == null || oAdPacket.ServerAddress == null) && oAdPacket.ServerData.MACAddressString.CompareTo(newDataPackage.MACAddressString) == 0 ||
					(pipAddress != null && oAdPacket.ServerAddress != null && oAdPacket.ServerAddress.Equals(pipAddress))) && 
					oAdPacket.GetDataType() == newDataPackage.GetType()) {

					// Update server address
					oAdPacket.ServerAddress = pipAddress;
                    
					// Check to see if data changed
					bool bChangedRecord = false;
					if (newDataPackage is SysInfoData) {

						// Compare SysInfo data packets
						byte[] abOld = ((SysInfoData)oAdPacket.ServerData).ToBytes();
						byte[] abNew = ((SysInfoData)newDataPackage).ToBytes();
						
						// Change is decided by comparing the ToBytes forms of old and new data;
						// when the bytes are equal the data is still replaced, but no event is
						// raised.
						bChangedRecord = !ArrayEx.CompareTo(abOld, abNew);

					}
					else {

						// Compare StatInfo data packets
						byte[] abOld = ((StatInfoData)oAdPacket.ServerData).ToBytes();
						byte[] abNew = ((StatInfoData)newDataPackage).ToBytes();
						
						bChangedRecord = !ArrayEx.CompareTo(abOld, abNew);

					}

					// Replace server data
					oAdPacket.ServerData = newDataPackage;
                                                
					if (bChangedRecord == true) {

						// Notify listeners that device data has changed.
						if (newDataPackage is SysInfoData) {

							AdvertiseEventArgs oParam = new AdvertiseEventArgs
								(
								  oAdPacket.GetDataType().ToString(),	// type
								  oAdPacket.ServerAddress == null ? IPAddress.Parse("127.0.0.1") : oAdPacket.ServerAddress,
                                                                                // address
								  AdvertiseUpdateSysInfo				// status
								  );

							// Raised on the calling thread with no null check; Broadcast attaches
							// its handler before the thread starts.
							OnAdvertiseEvent(this, oParam);

						}
						else {

							AdvertiseEventArgs oParam = new AdvertiseEventArgs
								(
								  oAdPacket.GetDataType().ToString(),	// type
								  oAdPacket.ServerAddress == null ? IPAddress.Parse("127.0.0.1") : oAdPacket.ServerAddress,
                                                                                // address
								  AdvertiseUpdateStatInfo				// status
								  );
							
							OnAdvertiseEvent(this, oParam);

						}
					}

					// Send a log message
					Logging.Instance.Log(Logging.Levels.BroadcastLevel, 
										 "LECReceive.UpdateServerList() - Server " +
										 (pipAddress == null ? "127.0.0.1" : pipAddress.ToString()) +
										 " holding " +
										 newDataPackage.GetType().ToString() +
										 " updated within receive list."
					);

					// Stops at the first match, so each call updates at most one stored record.
					return;
				}
						
				i++;
			}

			// Create new packet and store timer
			DeviceBroadcastPacket newAdPacket = new DeviceBroadcastPacket(pipAddress, newDataPackage, ExpirationTime);
			// Wraps this receiver's current subscriber list in a new delegate, so handlers
			// attached to the receiver later are not reached through this packet's event.
			newAdPacket.OnAdvertiseEvent += new AdvertiseEventHandler(OnAdvertiseEvent);

			// Save packet in list
			BroadcastPacketList.Instance.Add(newAdPacket);

			// Check if SysInfo or StatInfo
			if (newDataPackage is SysInfoData) {

				// Store new packet data and update status
				AdvertiseEventArgs oParam = new AdvertiseEventArgs 
					( 
					  newAdPacket.GetDataType().ToString(),					// type
					  newAdPacket.ServerAddress == null ? IPAddress.Parse("127.0.0.1") : newAdPacket.ServerAddress,			// address
					  AdvertiseAddSysInfo						// status
					  );

				this.OnAdvertiseEvent(this, oParam);


			}
			else {

				// Store new packet data and update status
				AdvertiseEventArgs oParam = new AdvertiseEventArgs 
					( 
					  newAdPacket.GetDataType().ToString(),					// type
					  newAdPacket.ServerAddress == null ? IPAddress.Parse("127.0.0.1") : newAdPacket.ServerAddress,			// address
					  AdvertiseAddStatInfo						// status
					  );

				this.OnAdvertiseEvent(this, oParam);

			}

			// Send a log message
			Logging.Instance.Log(Logging.Levels.BroadcastLevel, 
								 "LECReceive.UpdateServerList() - Server " +
								 (pipAddress == null ? "127.0.0.1" : pipAddress.ToString()) +
								 " holding " +
								 newDataPackage.GetType().ToString() +
								 " added to receive list."
				);
		}

		#endregion

        #region Properties

        public IPAddress LocalAddress
        {
            get { return localIPAddress; }
            set { localIPAddress = value; }
        }

        public int LocalPort
        {
            get { return m_iPort; }
            set { m_iPort = value; }
        }

        public IPAddress MulticastAddress
        {
            get { return multicastIPAddress; }
            set { multicastIPAddress = value; }
        }

        public ArrayList ServerArrayList
        {
            get { return GetServerNameList(); }
        }

        /// <summary>
        /// Builds XML of the form &lt;LECList&gt;&lt;LEC name ip mac/&gt;...&lt;/LECList&gt; from a
        /// freshly built name list, one LEC element per entry in list order.
        /// </summary>
        public string ServerList
        {
            get
            {
                // Get list
                StringWriter oWriter = new StringWriter();
                XmlTextWriter oTextWriter = new XmlTextWriter(oWriter);
                oTextWriter.WriteStartElement(null, "LECList", null);

                // Traverse data to find selected server and configuration record
                ArrayList oDataList = GetServerNameList();

                foreach (BroadcastNameData oData in oDataList)
                {

                    oTextWriter.WriteStartElement(null, "LEC", null);
                    oTextWriter.WriteAttributeString(null, "name", null, oData.Name);
                    oTextWriter.WriteAttributeString(null, "ip", null, oData.IP);
                    oTextWriter.WriteAttributeString(null, "mac", null, oData.MAC);
                    oTextWriter.WriteEndElement();
                }

                oTextWriter.WriteEndElement();

                return oWriter.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the whole name list just to count it.
        /// </summary>
        public int ServerListCount
        {
            get
            {
                ArrayList oDataList = GetServerNameList();
                return oDataList.Count;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// True when GetLocData finds an index; poData then holds the stored ServerData, with any
        /// persisted client state applied.
        /// </summary>
        public bool GetData(string pstrServerName, int piData, out BaseConfig poData)
        {
            return !(GetLocData(pstrServerName, piData, out poData) == -1);
        }

        /// <summary>
        /// Serializes the found record through its IBaseXmlWriter.ToXML; a miss gives "" and false.
        /// </summary>
        public bool GetData(string pstrServerName, int piData, out string pstrData)
        {
            BaseConfig poData = null;

            //Check for proper return
            if (GetData(pstrServerName, piData, out poData) == false)
            {
                pstrData = "";
                return false;
            }

            pstrData = ((IBaseXmlWriter)poData).ToXML();
            return true;
        }

        /// <summary>
        /// Finds the record for a name given as "client@ip", as a plain server name or as IP text,
        /// returning its index in the shared list and the packet, or -1 and null.
        /// </summary>
        private int GetDetectedDeviceData(string pstrServerName,
                                    int piData, out DeviceBroadcastPacket poData)
        {
            Type oDataType = null;

            //Set the data type
            switch (piData)
            {
                //SysInfo
                case (int)BroadcastType.SYSTEM_INFO:
                    oDataType = typeof(SysInfoData);
                    break;
                //StatInfo
                case (int)BroadcastType.SYSTEM_STATUS:
                    oDataType = typeof(StatInfoData);
                    break;
            }

            //Get the server name without the client name 
            int nIndex = pstrServerName.IndexOf("@");
            string strServerInfo;
            if (nIndex != -1)
            {
                strServerInfo = pstrServerName.Substring(nIndex + 1);
            }
            else
            {
                strServerInfo = pstrServerName;
            }

            //Iterate through the detected devices
            bool bMissedFindThis = false;

            while (true)
            {
                //Var declaration
                bool bMissedFromNoClient = false;
                int nLocID = 0;
                DeviceBroadcastPacket oLR;

                while (nLocID < BroadcastPacketList.Instance.Count)
                {
                    //Get the next record
                    oLR = BroadcastPacketList.Instance[nLocID];

                    //Check the record type
                    bool bMatch = pstrServerName.CompareTo(oLR.ServerData.ServerName) == 0;

                    if (oDataType == oLR.GetDataType())
                    {

                        // A record of the right type matches by address text or by full name,
                        // whichever comes first in list order.
                        if ((oLR.ServerAddress != null && oLR.ServerAddress.ToString().CompareTo(strServerInfo) == 0) || bMatch)
                        {

                            poData = oLR;
                            return nLocID;
                        }
                        else
                        {
                            bMissedFindThis = true;
                        }
                    }

                    //See if just missed due to no client identifier
                    if (nIndex == -1 && bMatch == true && oLR.ServerAddress != null)
                    {

                        //Save the id part to redo the loop again
                        strServerInfo = oLR.ServerAddress.ToString();
                        // Setting nIndex lets this substitution happen only once, which also stops
                        // the retry after the second pass.
                        nIndex = 0;

                        //Ok to raise flag.  Already identified the correct type earlier
                        if (bMissedFindThis == true)
                        {

                            // A rescan is needed only when a record of the wanted type was skipped
                            // earlier; later records in the same pass are already checked against
                            // the new address.
                            bMissedFromNoClient = true;
                        }
                    }

                    nLocID++;
                }

                //If missed from match due to type but found missing client ID, loop again
                if (bMissedFromNoClient == false) break;
            }

            //No record found
            poData = null;
            return -1;
        }

        /// <summary>
        /// Wraps GetDetectedDeviceData and returns its index. For SYSTEM_INFO records with
        /// non-empty ClientData, the persisted state is parsed and set on the returned SysInfoData
        /// first.
        /// </summary>
        public int GetLocData(string pstrServerName,
                                int piData, out BaseConfig poData)
        {
            DeviceBroadcastPacket oDetData;

            //Var declarations
            int nDevice = GetDetectedDeviceData(pstrServerName, piData, out oDetData);
            if (nDevice == -1)
            {
                poData = null;
                return -1;
            }
            poData = oDetData.ServerData;

            //Look for the client data
            if (oDetData.ClientData.Length <= 0)
            {
                return nDevice;
            }

            //Only sysinfo data holds client data
            if (piData != (int)BroadcastType.SYSTEM_INFO)
            {
                return nDevice;
            }

            //Initialize data
            SysInfoData oSysInfo = (SysInfoData)poData;
            IPAddress oIPAddress = IPAddress.Parse("0.0.0.0");
            // ClientData holds the decimal state written by updateBroadcastItemInList; non-numeric
            // text makes Convert.ToUInt32 throw to the caller.
            uint nState = Convert.ToUInt32(oDetData.ClientData);

            // Only the two TCP states take the current local address; every other state sets
            // ConnectedAddress to 0.0.0.0.
            if (nState == SysInfoData.State_ClientTCP || nState == SysInfoData.State_WaitingTCP)
            {
                oIPAddress = IPAddressEx.CurrentAddress;
            }
            oSysInfo.ConnectedAddress = oIPAddress;
            oSysInfo.StateCode = nState;

            return nDevice;
        }

        /// <summary>
        /// Lists every non-StatInfo record as a BroadcastNameData. The name falls back to the IP
        /// text when ServerName is empty, and the MAC is taken only from SysInfoData.
        /// </summary>
        private ArrayList GetServerNameList()
        {
            // Traverse data to find selected server and configuration record
            ArrayList oNewDataList = new ArrayList();
            // Space-joined record of what has been listed so far: each entry's IP, or its name
            // when it has no IP. Later records are checked against it with IndexOf.
            string strIPList = "";

            int i = 0;

            while (i < BroadcastPacketList.Instance.Count)
            {

                DeviceBroadcastPacket oDeviceData = (DeviceBroadcastPacket)BroadcastPacketList.Instance[i];

                if (oDeviceData.ServerData is StatInfoData == false)
                {

                    string strIP = oDeviceData.ServerAddress == null ? "" : oDeviceData.ServerAddress.ToString();
                    string strName = oDeviceData.ServerData.ServerName.Length > 0 ? oDeviceData.ServerData.ServerName : strIP;
                    string strMAC = oDeviceData.ServerData is SysInfoData ? ((SysInfoData)oDeviceData.ServerData).NodeMACAddress : "";

                    // A record is listed when it has any of IP, name or MAC, and either the list
                    // is still empty or its IP or its name is not yet found in strIPList.
                    if ((strIP.Length > 0 ||
                        strName.Length > 0 ||
                        strMAC.Length > 0)
                        &&
                        ((strIPList.Length == 0) ||
                        (strIP.Length > 0 && strIPList.IndexOf(strIP) == -1) ||
                        (strName.Length > 0 && strIPList.IndexOf(strName) == -1)))
                    {
                        if (strIP.Length > 0)
                        {
                            strIPList += " " + strIP;
                        }
                        else
                        {
                            strIPList += " " + strName;
                        }

                        oNewDataList.Add
                        (
                            new BroadcastNameData
                            (
                                strName,
                                strIP,
                                strMAC
                            )
                        );
                    }
                }

                i++;
            }
            return oNewDataList;
        }

        #endregion

        #region Members

		private IPAddress localIPAddress;
		private IPAddress multicastIPAddress;

		/// <summary>
		/// Created in InitializeWorkThread, read on the ReceiveProc thread and closed in
		/// TerminateWorkThread.
		/// </summary>
		private UdpClient m_oClientReceive;
		private IPEndPoint m_oGroupEP;
		private int m_iPort;
		/// <summary>
		/// Written on the ReceiveProc thread and read by the worker only after m_oReceiveEvent is
		/// set.
		/// </summary>
		private byte[] m_abReceived;
		/// <summary>
		/// Manual reset, so it stays set until the worker resets it at the start of the next pass.
		/// </summary>
		private ManualResetEvent m_oReceiveEvent;

		#endregion
	}
	#endregion

	#region Broadcast data list class

	/// <summary>
	/// One list shared by all receivers in the process; it is synchronized, so receive threads and
	/// client calls may add and read at once.
	/// </summary>
	internal sealed class BroadcastPacketList
	{
		#region Construction

		private BroadcastPacketList()
		{
			// ArrayList.Synchronized wraps the list so each single call on it takes the list's
			// lock.
			packetList = ArrayList.Synchronized(new ArrayList());
		}
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Returns the new index, or -1 for null without adding; this class never removes entries,
		/// so indices stay stable.
		/// </summary>
		internal int Add(DeviceBroadcastPacket obj) 
		{
			if (obj == null) {

				return -1;
			}

			return packetList.Add(obj);
		}

		#endregion
		
		#region Properties

		public static BroadcastPacketList Instance
		{
			get { return BroadcastPacketList.instance; }
		}


		public int Count 
		{
			get { return packetList.Count; }
		}

		/// <summary>
		/// Neither accessor checks bounds, so an out-of-range index throws
		/// ArgumentOutOfRangeException from ArrayList.
		/// </summary>
		internal DeviceBroadcastPacket this[int index] 
		{
			get { return (DeviceBroadcastPacket)packetList[index]; }
			set { packetList[index] = value; }
		}
		#endregion

		#region Members

		private static readonly BroadcastPacketList instance = new BroadcastPacketList();
		private ArrayList packetList;

		#endregion
	}
	#endregion

	#region Advertise Event Class

	[ComVisible(false)]
	public class AdvertiseEventArgs : EventArgs
	{
		#region Construction

		public AdvertiseEventArgs (string type, IPAddress address, uint status)
		{
			// Data
			m_strType = type;
			m_ipAddress = address;
			m_uiStatus = status;
		}

		#endregion

		#region Properties
    
		public IPAddress Address
		{
			get { return m_ipAddress; }
		}

		public uint Status
		{
			get { return m_uiStatus; }
		}

	
		public string Type
		{
			get { return m_strType; }
		}

		#endregion

		#region Members

		private readonly string m_strType;
		private readonly IPAddress m_ipAddress;
		private readonly uint m_uiStatus;

		#endregion
	}
	#endregion
}
