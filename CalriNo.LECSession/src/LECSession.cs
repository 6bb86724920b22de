/*
 * Builds laser job command streams and listens for controller events over TCP. AtJob holds
 * AtObject entries, either added directly or parsed from a "JobData" XML document by FromXML, and
 * flattens them into AtCommand lists and one byte array. A job is emitted as ToBeginJobCommands,
 * then ToCommands or ToBytes, then ToEndJobCommands, and that order matters: the first resets the
 * remembered first MarkAbs command, the second records it, and the third uses it for the MOTF
 * ring-speed command. LECEventThread connects in InitializeWorkThread, and each ExecuteWorkThread
 * pass reads one packet, splits it into event records and raises OnDataNotify with register XML or
 * OnEventNotify.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using CalriNo.CommonLib.Protocol;
using CalriNo.CommonLib.General;
using CalriNo.CommonLib.Threading;

namespace CalriNo.LECSession{
	[ComVisible(false)]
	sealed public class AtJob{
		
		/// <summary>
		/// Trigger mode 3 becomes the high byte of the external-start control word built in
		/// ToBeginJobCommands, so it only matters when ExternalStart is set.
		/// </summary>
		public AtJob(){
			m_iTriggerMode = 3;
			m_strJobName = "";
			m_lstObjects = new ArrayList();
		}
		
		#region Public Properties

		public int CacheSize{
			get{
				return cacheSize;
			}
			set{
				cacheSize = value;
			}
		}
		
		public bool EnableMOTF{
			get{
				return m_bEnableMOTF;
			}
			set{
				m_bEnableMOTF = value;
			}
		}

		public int ExternalPort{
			get{
				return m_iExternalPort;
			}
			set{
				m_iExternalPort = value;
			}
		}

		public bool ExternalStart{
			get{
				return m_bExternalStart;
			}
			set{
				m_bExternalStart = value;
			}
		}

		public int ExternalStartDebounce{
			get{
				return m_iExternalDebounce;
			}
			set{
				m_iExternalDebounce = value;
			}
		}

		public uint ExternalStartTimeout{
			get{
				return m_uiExternalStartTimeout;
			}
			set{
				m_uiExternalStartTimeout = value;
			}
		}

		/// <summary>
		/// Reads are valid for 0..Count-1. Writes also accept idx == Count, which appends, so with
		/// two objects setting [2] adds a third and setting [3] throws. Both sides throw
		/// InvalidOperationException rather than an argument exception.
		/// </summary>
		public object this[int idx] {
			get {
				if ((idx > -1) && (idx < m_lstObjects.Count))
					return m_lstObjects[idx];
				InvalidOperationException oEx = new InvalidOperationException("[AtJob.get_Item] Index out of range");
				throw(oEx);
			}
			set {
				if ((idx > -1) && (idx < m_lstObjects.Count))
					m_lstObjects[idx] = value;
				else if (idx == m_lstObjects.Count)
					m_lstObjects.Add(value);
				else{
					InvalidOperationException oEx = new InvalidOperationException("[AtJob.set_Item] Index out of range");
					throw(oEx);
				}
			}
		}
		
		public string JobName{
			get{
				return m_strJobName;
			}
			set{
				m_strJobName = value;
			}
		}

		public double MarkSpeedStepPeriod{
			get{
				return m_dMarkSpeedStepPeriod;
			}
			set{
				m_dMarkSpeedStepPeriod = value;
			}
		}

		public int MOTFWaitForCount{
			get{
				return m_iMOTFWaitForCount;
			}
			set{
				m_iMOTFWaitForCount = value;
			}
		}

		public bool Overwrite{
			get{
				return m_bOverwrite;
			}
			set{
				m_bOverwrite = value;
			}
		}
		
		/// <summary>
		/// Sums the sizes of the stored objects, casting each element to AtObject, and adds only
		/// the EnableJob and JobEnded opcode sizes. The WaitFor, PulseExtInEnableB, MOTF and
		/// ring-speed commands from the begin and end lists are not counted.
		/// </summary>
		public int Size{
			get{
				int iTotalSize = 0;
				foreach(AtObject oObject in m_lstObjects){
					iTotalSize += oObject.Size;
				}
				return (iTotalSize + AtCommand.OpcodeSize(LECOpcodes.EnableJob) + AtCommand.OpcodeSize(LECOpcodes.JobEnded));
			}
		}
		
		public int TriggerMode{
			get{
				return m_iTriggerMode;
			}
			set{
				m_iTriggerMode = value;
			}
		}
		
		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the new element's index from ArrayList.Add.
		/// </summary>
		public int Add(AtObject poObject){
			return m_lstObjects.Add(poObject);
		}
		
		public void Clear(){
			m_lstObjects.Clear();
		}
		
		/// <summary>
		/// Consumes the reader up to the closing draw element, collecting two values per vertex
		/// from that vertex's comma-separated text. At a vertex end tag, astrValues still holds the
		/// split of the preceding node, because the split at the bottom of the loop runs after the
		/// checks. A vertex text with fewer than two values throws IndexOutOfRangeException.
		/// Returns false when no vertex was seen, which makes FromXML fail.
		/// </summary>
		private bool DrawListFromXML(LECOpcodes oCmd, ref XmlTextReader xmlRead, ref AtObject oObject){
			string[] astrValues = null;
			char[] szSeparators = {' '};
			ArrayList lstValues = new ArrayList();

			while(xmlRead.Read()){
				if(xmlRead.NodeType == XmlNodeType.Text){
					szSeparators = new char[]{','};
				}
				else if((xmlRead.NodeType == XmlNodeType.EndElement) && (xmlRead.Name.ToLower().CompareTo("vertex") == 0)){
					lstValues.Add(astrValues[0]);
					lstValues.Add(astrValues[1]);
				}
				else if((xmlRead.NodeType == XmlNodeType.EndElement) && (xmlRead.Name.ToLower().CompareTo("draw") == 0))
					break;
				astrValues = xmlRead.Value.Split(szSeparators);
			}
			
			if(lstValues.Count == 0)
				return false;
			
			AtCommand oDrawList = new AtCommand(oCmd, lstValues);
			oObject.Add(oDrawList);
			return true;
		}

		/// <summary>
		/// Elements before a Data element of type "JobData" are ignored. Every later element is
		/// looked up as an opcode and turned into an AtCommand. Any unknown opcode, bad parameter
		/// count or failed draw or wobble element returns false, and nothing is added to the job.
		/// </summary>
		public bool FromXML(string pstrData){
			StringReader oStrReader = new StringReader(pstrData);
			XmlTextReader xmlRead = new XmlTextReader(oStrReader);
			// A null resolver stops the reader from fetching external DTDs or entities named in
			// the input.
			xmlRead.XmlResolver = null;
			AtObject oObject = new AtObject();
			bool bDataPresent = false;
			
			bool bNext = xmlRead.Read();
			while(bNext){
				if(xmlRead.NodeType == XmlNodeType.Element){
					if(xmlRead.Name.CompareTo("Data") == 0){
						if(xmlRead.GetAttribute("type").CompareTo("JobData") != 0){
							xmlRead.Close();
							oStrReader.Close();
							return false;
						}
						bDataPresent = true;
					}
					else if(bDataPresent){
						LECOpcodes iOpcode;

						String szOpcode = xmlRead.Name;
						// "set" is matched case-insensitively and combined with its id attribute,
						// so <set id="X"> resolves through the opcode name "SetX".
						if(szOpcode.ToLower().CompareTo("set") == 0) 
							szOpcode = "Set" + xmlRead.GetAttribute("id");
						iOpcode = AtCommand.ToOpcode(szOpcode);
						if((int)iOpcode == -2){
							xmlRead.Close();
							oStrReader.Close();
							return false;
						}

						if(iOpcode == LECOpcodes.DrawExec){
							// The helper has already read through the closing draw tag. The loop
							// therefore continues without another Read and re-examines that end
							// element, which then falls through to the normal Read.
							if(DrawListFromXML(iOpcode, ref xmlRead, ref oObject)){
								continue;
							}
							xmlRead.Close();
							oStrReader.Close();
							return false;
						}

						if(iOpcode == LECOpcodes.LaserWobbleA){
							// WobbleFromXML needs m_dMarkSpeedStepPeriod, so a LaserPulseTimingA
							// element must come earlier in the same document.
							if(WobbleFromXML(iOpcode, ref xmlRead, ref oObject)){
								continue;
							}
							xmlRead.Close();
							oStrReader.Close();
							return false;
						}

						UInt32 iCount = AtCommand.ParameterCount(iOpcode);
						UInt32 iMinCount = AtCommand.ParameterMinCount(iOpcode);
						string[] astrValues = null;

						// Opcodes without parameters skip this block. The others take the first
						// text node, or stop at an end element when the element is empty.
						if((iCount != 0) || (iMinCount != 0)){
							while(xmlRead.Read()){
								if(xmlRead.NodeType == XmlNodeType.Text){
									char[] szSeparators = {','};
									astrValues = xmlRead.Value.Split(szSeparators);
									break;
								}
								else if(xmlRead.NodeType == XmlNodeType.EndElement)
									break;
							}
						}
						
						// When no text was found, a parameterless command is added. Advancing here
						// is what the bottom-of-loop Read would also do.
						if(astrValues == null){
							AtCommand	oCommand = new AtCommand(iOpcode);
							oObject.Add(oCommand);
							bNext = xmlRead.Read();
							continue;
						}
						
						// The value count must lie between the minimum and ParameterCount. For
						// example, with a minimum of 1 and a maximum of 3, "1,2,3,4" fails.
						if(((uint)astrValues.Length < iMinCount) || ((uint)astrValues.Length > iCount)){
							xmlRead.Close();
							oStrReader.Close();
							return false;
						}

						if(iOpcode == LECOpcodes.LaserPulseTimingA){
							m_dMarkSpeedStepPeriod = Convert.ToDouble(astrValues[0]);
						}

						AtCommand oCmd = new AtCommand(iOpcode, astrValues);
						oObject.Add(oCmd);
					}
				}
				bNext = xmlRead.Read();
			}
			
			// All commands from the document go into one new AtObject, appended after any objects
			// already in the job.
			Add(oObject);
			
			xmlRead.Close();
			oStrReader.Close();
			return true;
		}

		/// <summary>
		/// The begin list is: optional WaitFor(0,1), PulseExtInEnableB, WaitFor(0,0) when
		/// ExternalStart is set, then EnableJob, then the optional MOTF enable and WaitForCount.
		/// </summary>
		public ArrayList ToBeginJobCommands(){
			// There is no guarantee that the first object in the list is an instance of AtCommand class.
			// But initial XY jump target is stored in member variable. 
			m_oFirstJumpAbs = null;
			
			ArrayList lstBeginJobCmds = new ArrayList();
			
			if(ExternalStart){
				AtCommand oWaitForCmd = new AtCommand(LECOpcodes.WaitFor, (short)0, 1);
				lstBeginJobCmds.Add(oWaitForCmd);
				
				// Trigger mode goes in the high byte and the port is added into the low byte, e.g.
				// mode 3 and port 2 give 3*256+2 = 770 (0x0302). A port above 255 would carry into
				// the mode byte.
				short shCtrl = (short)((short)TriggerMode * 256);
				shCtrl += (short)ExternalPort;
				AtCommand oPulseExtInCmd = new AtCommand(LECOpcodes.PulseExtInEnableB, shCtrl, ExternalStartTimeout, (UInt32)ExternalStartDebounce);
				lstBeginJobCmds.Add(oPulseExtInCmd);
				
				AtCommand oWaitNotForCmd = new AtCommand(LECOpcodes.WaitFor, (short)0, 0);
				lstBeginJobCmds.Add(oWaitNotForCmd);
			}
			
			AtCommand	oEnableJobCmd = new AtCommand(LECOpcodes.EnableJob);
			lstBeginJobCmds.Add(oEnableJobCmd);

			if(EnableMOTF){
				AtCommand oMotfCmd = new AtCommand(LECOpcodes.SetMotfEnable, (short)1);
				lstBeginJobCmds.Add(oMotfCmd);
			}
			if(MOTFWaitForCount != 0){
				AtCommand oWaitForCnt = new AtCommand(LECOpcodes.WaitForCount, (short)0, MOTFWaitForCount);
				lstBeginJobCmds.Add(oWaitForCnt);
			}
			return lstBeginJobCmds;
		}
		
		/// <summary>
		/// Serializes only the body commands. The begin and end lists must be converted separately
		/// through the overload.
		/// </summary>
		public byte[] ToBytes(){
			return ToBytes(ToCommands());
		}
		
		/// <summary>
		/// First serializes every command and sums the lengths, then copies the pieces back to back
		/// in list order. An empty list yields an empty array, and each element must be an
		/// AtCommand.
		/// </summary>
		public byte[] ToBytes(ArrayList plstCommands){
			Int32 iTotalSize = 0;
			ArrayList lstCmdBytes = new ArrayList();
			foreach(AtCommand oCmd in plstCommands){
				byte[] abBytes = oCmd.ToBytes();
				iTotalSize += abBytes.Length;
				lstCmdBytes.Add(abBytes);
			}
			
			byte[] abTotalBytes = new byte[iTotalSize];
			Int32 iIdx = 0;
			foreach(byte[] abCmdBytes in lstCmdBytes){
				Array.Copy(abCmdBytes, 0, abTotalBytes, iIdx, abCmdBytes.Length);
				iIdx += abCmdBytes.Length;
			}
			
			return abTotalBytes;
		}
		
		/// <summary>
		/// Concatenates each object's commands in order. The first MarkAbs is recorded only when
		/// none is stored, so repeated calls without ToBeginJobCommands keep the earlier one.
		/// </summary>
		public ArrayList ToCommands(){
			ArrayList lstCommands = new ArrayList();
			
			foreach(AtObject oObject in m_lstObjects)
				lstCommands.InsertRange(lstCommands.Count, (ICollection)oObject.ToCommands());
			
			if(m_oFirstJumpAbs == null){
				foreach(AtCommand oCmd in lstCommands)
					if(oCmd.Opcode == LECOpcodes.MarkAbs){
						m_oFirstJumpAbs = oCmd;
						break;
					}
			}
			return lstCommands;
		}
		
		/// <summary>
		/// The ring-speed command reuses parameters 0, 1, 2 and 5 of the recorded MarkAbs, with 0
		/// as the last value. It is omitted when MOTF is off or ToCommands found no MarkAbs.
		/// JobEnded always comes last.
		/// </summary>
		public ArrayList ToEndJobCommands(){
			ArrayList lstEndJobCmds = new ArrayList();
			
			if(EnableMOTF && (m_oFirstJumpAbs != null)){
				AtCommand	oDisableRingSpeedCmd = new AtCommand(LECOpcodes.SetFBellRingSpeed, (short)m_oFirstJumpAbs.Parameters[0], (short)m_oFirstJumpAbs.Parameters[1],
				                              (short)m_oFirstJumpAbs.Parameters[2], (short)m_oFirstJumpAbs.Parameters[5], (short)0);
				lstEndJobCmds.Add(oDisableRingSpeedCmd);
			}

			AtCommand oJobEndedCmd = new AtCommand(LECOpcodes.JobEnded);
			lstEndJobCmds.Add(oJobEndedCmd);
			
			return lstEndJobCmds;
		}
		
		/// <summary>
		/// Expects "frequency,amplitude" text inside a set element. It produces 257 values: the
		/// period count at index 0, followed by 256 sine samples.
		/// </summary>
		private bool WobbleFromXML(LECOpcodes oCmd, ref XmlTextReader xmlRead, ref AtObject oObject){
			string[] astrValues = null;
			char[] szSeparators = {' '};

			if (m_dMarkSpeedStepPeriod == 0)
				return false;

			double k = 2 * Math.PI / 1024.0;
            double dCycleFreqND;
            double dAmplitude;
			short nLowCycleFreqPeriod;
			Int32 ii = 0;
			short sample;
			Int16[] wobbleData = new Int16[257];

			while(xmlRead.Read()){
				if(xmlRead.NodeType == XmlNodeType.Text){
					szSeparators = new char[]{','};
				}
				else if(xmlRead.NodeType == XmlNodeType.EndElement){
					if (astrValues == null)
						return false;

					// The first end tag reached must close the set element itself, so a nested
					// child element makes the wobble invalid.
					if (xmlRead.Name.ToLower().CompareTo("set") != 0)
						return false;

					dCycleFreqND = Convert.ToDouble(astrValues[0]);
					dAmplitude = Convert.ToDouble(astrValues[1]);
					// This reduces to 1024 * period / frequency, e.g. frequency 1000 and period 10
					// give 256 / (0.00025 / 0.00001) = 10.24, which converts to 10. A result
					// outside the Int16 range throws OverflowException.
					nLowCycleFreqPeriod = Convert.ToInt16(256.0 / (dCycleFreqND / 1000000.0 / 4.0 / (m_dMarkSpeedStepPeriod / 1000000.0)));
					wobbleData[0] = nLowCycleFreqPeriod;

					for (ii = 0; ii < 256; ++ii)
					{
						// Since k is 2π/1024 and ii stops at 255, the samples cover one quarter of
						// a sine wave, from 0 up to just below the amplitude. An amplitude beyond
						// the Int16 range throws.
						sample = Convert.ToInt16(Math.Sin(k * ii) * dAmplitude);
						wobbleData[ii + 1] = sample;
					}
					break;
				}
				astrValues = xmlRead.Value.Split(szSeparators);
			}

			if (astrValues == null)
				return false;

			AtCommand oCommand = new AtCommand(oCmd, wobbleData, 257);
			oObject.Add(oCommand);
			return true;
		}
		
		#endregion

		#region Private Variables

		int cacheSize;
		bool m_bEnableMOTF;
		bool m_bExternalStart;
		bool m_bOverwrite;
		/// <summary>
		/// Set by FromXML from LaserPulseTimingA or through MarkSpeedStepPeriod. While it is zero,
		/// every wobble element fails.
		/// </summary>
		double m_dMarkSpeedStepPeriod;
		int m_iExternalDebounce;
		int m_iExternalPort;
		uint m_uiExternalStartTimeout;
		int m_iMOTFWaitForCount;
		int m_iTriggerMode;
		ArrayList m_lstObjects;
		/// <summary>
		/// Cleared by ToBeginJobCommands, filled by ToCommands and read by ToEndJobCommands.
		/// </summary>
		AtCommand m_oFirstJumpAbs;
		string m_strJobName;

		#endregion
	}

	/// <summary>
	/// Both events are raised without a null check, so handlers must be attached before the thread
	/// runs. Otherwise the raise throws, the catch logs it and the pass returns false.
	/// </summary>
	[ComVisible(false)]
	class LECEventThread : BaseThread{
		#region Event Delegation

		public delegate void DataNotify(UInt32 puiPayloadHigh, UInt32 puiPayloadLow, String pstrData);
		public event DataNotify OnDataNotify;

		public delegate void EventNotify(UInt32 puiPayloadHigh, UInt32 puiPayloadLow);
		public event EventNotify OnEventNotify;
		#endregion

		/// <summary>
		/// Only stores the endpoints. The socket is created later in InitializeWorkThread.
		/// </summary>
		public LECEventThread(String localAddress, String remoteAddress, int remotePort){
			localIPAddress = "";
			remoteIPAddress = "";

			localIPAddress = localAddress;
			remoteIPAddress = remoteAddress;
			remoteIPPort = remotePort;

			base.ChildTerminateWait = 1;
		}
		
		#region Public Properties

		protected bool Interrupted{
			get{
				return m_bInterrupted;
			}
			set{
				m_bInterrupted = value;
			}
		}
		
		#endregion

		#region Public Methods

		/// <summary>
		/// The stream and client are nulled after closing, so a repeated call does nothing, and any
		/// later ExecuteWorkThread pass returns false.
		/// </summary>
		public void Dispose(){
			if(tcpEventStream != null){
				tcpEventStream.Close();
				tcpEventStream = null;
			}

			if(tcpEventChannel != null){
				tcpEventChannel.Close();
				tcpEventChannel = null;
			}
		}
		
		/// <summary>
		/// Handles one packet per call. It polls DataAvailable every 1 ms so an interrupt can end
		/// the wait, and on interrupt it clears the flag and returns true without reading.
		/// </summary>
		protected override bool ExecuteWorkThread(){
			try{
				Logging.Instance.Log(4, "LECEvent.ExecuteWorkThread() - Start Executing Work.");

				if(tcpEventStream == null)
					return false;
				
				if(!tcpEventStream.CanRead)
					return false;

				byte[] tcpPacket = new byte[TransmitPacket.FixedPacketSize];
				while((!tcpEventStream.DataAvailable) && (!Interrupted))
					Thread.Sleep(1);
		
				if(Interrupted){
					Interrupted = false;
					return true;
				}

				// The header may also arrive in parts, so it is read until all of it is in.
				int iReadCount = 0, iHeaderCount = 0;
				// Stops early if Read returns 0, in which case the header is parsed from a partly
				// filled buffer.
				while(iHeaderCount < tcpPacket.Length && (iReadCount = tcpEventStream.Read(tcpPacket, iHeaderCount, tcpPacket.Length - iHeaderCount)) > 0)
					iHeaderCount += iReadCount;
				Logging.Instance.Log(4, "LECEvent.ExecuteWorkThread() - Read {0} bytes.", iHeaderCount);

				TransmitPacket aEventPacket = new TransmitPacket(tcpPacket);
				// A negative opcode or an empty payload ends the pass with false.
				if(aEventPacket.Opcode < 0)
					return false;
				if(aEventPacket.DataSize == 0)
					return false;

				int iTotalCount = 0;
				byte[] tcpData = new byte[aEventPacket.DataSize];
				// A closed stream breaks the loop, and the length check below then rejects the
				// short payload.
				while(iTotalCount != aEventPacket.DataSize) {
					iReadCount = tcpEventStream.Read(tcpData, iTotalCount, tcpData.Length - iTotalCount);
					Logging.Instance.Log(4, "LECEvent.ExecuteWorkThread() - Read {0} bytes.", iReadCount);
					if(iReadCount <= 0)
						break;
					iTotalCount += iReadCount;
				}

				if(iTotalCount != aEventPacket.DataSize)
					return false;

				Logging.Instance.Log(4, "LECEvent.ExecuteWorkThread() - Detected an FPGA event.");

				// Assume TCP packet contains multiple events (Data Notify or Event Notify) contiguously
				byte[] abyEvent = new byte[EventData.ToBytesSize];
				int iOffset = 0;
				// Records lie back to back. When the low 16 bits of PayloadHigh are below 65, the
				// record is followed by PayloadLow 32-bit register words, e.g. PayloadLow 3 means
				// 12 data bytes, and the next record starts after the record plus those 12 bytes.
				while(iOffset < tcpData.Length){
					if(tcpData.Length - iOffset < EventData.ToBytesSize)
						return false;
					Array.Copy(tcpData, iOffset, abyEvent, 0, EventData.ToBytesSize);
					EventReader evData = new EventData(abyEvent);

					if((evData.PayloadHigh & 0xFFFF) < 65){
						// The byte count is computed in long so a large word count cannot wrap
						// before it is checked against the bytes remaining.
						long lPayloadBytes = (long)evData.PayloadLow * 4;
						if((lPayloadBytes < 0) || (lPayloadBytes > (long)(tcpData.Length - iOffset - EventData.ToBytesSize)))
							return false;
						byte[] abyEventData = new byte[(int)evData.PayloadLow*4];
						Array.Copy(tcpData, iOffset + EventData.ToBytesSize, abyEventData, 0, (int)(evData.PayloadLow*4));
						
						iOffset += (int)evData.PayloadLow*4;
						String RegXml = RegistersToXml(abyEventData);
						OnDataNotify(evData.PayloadHigh, evData.PayloadLow, RegXml);
						Logging.Instance.Log(4, "LECEvent.ExecuteWorkThread() - Data Notify Sent: {0}, {1}, {2}, {3}",
							evData.PayloadHigh&0x0000FFFF, evData.PayloadHigh>>16, evData.PayloadLow&0x0000FFFF, evData.PayloadLow>>16);
					}
					else{
						// stamp
						if(evData.PayloadHigh == 0x41)
							Logging.Instance.LogTemp(0, "BeginJobEventReceived", Environment.TickCount);
						// stamp
						if(evData.PayloadHigh == 0x42)
							Logging.Instance.LogTemp(0, "EndJobEventReceived", Environment.TickCount);

						// Other records carry no trailing data. Codes 0x41 and 0x42 are also
						// stamped with the tick count before being forwarded.
						OnEventNotify(evData.PayloadHigh, evData.PayloadLow);
					}
					iOffset += EventData.ToBytesSize;
				}

				Logging.Instance.Log(4, "LECEvent.ExecuteWorkThread() - End Executing Work.");

				return true;
			}
			catch(Exception){
				Logging.Instance.Log("LECEvent.ExecuteWorkThread() - Exception thrown. Abort.");
				return false;
			}
		}
		
		protected override bool InitializeWorkThread(){
			try{
				IPEndPoint localEP;

				if( ( localIPAddress != "0.0.0.0" ) && ( localIPAddress != "" ) ) {	
					localEP = new IPEndPoint(IPAddress.Parse(localIPAddress),0);
				}
				else{
					localEP = new IPEndPoint(IPAddress.Any,0);
				}

				tcpEventChannel = new TcpClient(localEP);
				tcpEventChannel.Connect(remoteIPAddress, remoteIPPort);
				tcpEventChannel.NoDelay = true;

				// Lingering is disabled, so the time value is ignored and Close does not wait for
				// unsent data.
				LingerOption l = new System.Net.Sockets.LingerOption(false, 1);
				tcpEventChannel.LingerState = l;

				tcpEventStream = tcpEventChannel.GetStream();
			}
			catch(Exception){
				Dispose();
				return false;
			}
			return base.InitializeWorkThread();
		}
		
		/// <summary>
		/// The flag is set before the base call so the DataAvailable polling loop sees it and
		/// returns.
		/// </summary>
		protected override void InterruptWorkThread(bool pbAbort){
			Interrupted = true;
			base.InterruptWorkThread(pbAbort);
		}

		// for showing FPGA status
		private String RegistersToXml(byte[] regData){
			StringWriter oStrBuffer = new StringWriter();
			XmlTextWriter RegXml = new XmlTextWriter(oStrBuffer);
			RegXml.WriteStartDocument();
			RegXml.WriteWhitespace("\r\n");
			RegXml.WriteStartElement("Data");
			RegXml.WriteAttributeString("type", "HardwareState");
			RegXml.WriteAttributeString("rev", "1.0");

			int regIdx = 0;

			while(regIdx < regData.Length)
			{
				String regName = "RegName";
				bool unk = false;
				bool isU32 = false;
				bool isU16 = false;
				bool isS16 = false;
				bool isS32 = false;

				// regIdx == 0 already gives 0 for regIdx / 4, so both branches yield the same
				// register number.
				switch (regIdx == 0 ? 0 : regIdx / 4){
				case 17:
					regName = "ServoStatus";
					isU32 = true;
					break;
				case 18:	
					regName = "XDAC";
					isS16 = true;
					break;
				case 19:
					regName = "YDAC";
					isS16 = true;
					break;
				case 20:
					regName = "ZDAC";
					isS16 = true;
					break;
				case 21:
					regName = "A1DAC";
					isU16 = true;
					break;
				case 22:
					regName = "A2DAC";
					isU16 = true;
					break;
				case 24:
					regName = "XY2Chan1";
					isS16 = true;
					break;
				case 25:
					regName = "XY2Chan2";
					isS16 = true;
					break;
				case 26:
					regName = "XY2Chan3";
					isS16 = true;
					break;
				case 27:
					regName = "XY2Status";
					isU32 = true;
					break;
				case 29:
					regName = "LaserPower";
					isU16 = true;
					break;					
				case 31:
					regName = "MOTFPosition";
					isS32 = true;
					break;
				case 32:
					{
                      UInt32 DIOValue = BitConverter.ToUInt32(regData, regIdx);
                      RegXml.WriteWhitespace("\r\n\t");
                      RegXml.WriteElementString("DIO", "0x"+DIOValue.ToString("X"));

                      // DIO is split into fields: inputs from bits 0-3, outputs from bits 10-13,
                      // interlock from bits 6-9, and control from bits 14-16 moved to bits 1-3
                      // plus bit 4 as bit 0. For example, 0x14010 gives control 0xB.
                      UInt32 IN = DIOValue & 0x0F;
                      RegXml.WriteWhitespace("\r\n\t");
                      RegXml.WriteElementString("DIO.IN", "0x"+IN.ToString("X"));

                      UInt32 OUT = (DIOValue & 0x3C00) >> 10;
                      RegXml.WriteWhitespace("\r\n\t");
                      RegXml.WriteElementString("DIO.OUT", "0x"+OUT.ToString("X"));

                      UInt32 EN = ((DIOValue & 0x1C000) >> 14)<<1 ;
                      if( !( ( DIOValue & 0x10 ) == 0 ) ) 
                          EN |= 0x01;

                      RegXml.WriteWhitespace("\r\n\t");
                      RegXml.WriteElementString("DIO.Control", "0x"+EN.ToString("X"));

                      UInt32 INTERLOCK = (DIOValue & 0x3C0) >> 6;
                      RegXml.WriteWhitespace("\r\n\t");
                      RegXml.WriteElementString("DIO.Interlock", "0x"+INTERLOCK.ToString("X"));
                      regIdx+=4;
                      continue;
					}
				case 37:
					regName = "XVectCmd";
					isS16 = true;
					break;
				case 38:
					regName = "YVectCmd";
					isS16 = true;
					break;
				case 39:
					regName = "ZVectCmd";
					isS16 = true;
					break;						
				default:
					unk = true;
					break;
				}

				if (!unk)
				{
					RegXml.WriteWhitespace("\r\n\t");

					// 32-bit unsigned values are written in hex, and the 16-bit and signed ones in
					// decimal. Every case still advances a full 4 bytes.
					if (isU32) {
						RegXml.WriteElementString(regName, "0x"+System.BitConverter.ToUInt32(regData, regIdx).ToString("X"));
						//skip this 32bit register
						regIdx+=4;
						continue;
					}
					else if (isU16) {
						UInt16 val = System.BitConverter.ToUInt16(regData, regIdx);
						RegXml.WriteElementString(regName, val.ToString());
						//skip this 32bit register
						regIdx+=4;
						continue;
					}
					else if(isS16){
						short val = System.BitConverter.ToInt16(regData, regIdx);
						RegXml.WriteElementString(regName, val.ToString());
						//skip this 32bit register
						regIdx+=4;
						continue;
					}
					else if(isS32){
						int val = System.BitConverter.ToInt32(regData, regIdx);
						RegXml.WriteElementString(regName, val.ToString());
						//skip this 32bit register
						regIdx+=4;
						continue;
					}
				}

				regIdx+=4;
			}

			RegXml.WriteWhitespace("\r\n");
			RegXml.WriteEndElement();
			RegXml.WriteEndDocument();

			return oStrBuffer.ToString();
		}
		
		/// <summary>
		/// The socket is closed before base termination runs.
		/// </summary>
		protected override bool TerminateWorkThread(){
			Dispose();
			return base.TerminateWorkThread();
		}

		#endregion

		#region Private Variables
		String localIPAddress;
		/// <summary>
		/// Set by InterruptWorkThread, then polled and cleared inside ExecuteWorkThread.
		/// </summary>
		bool m_bInterrupted;
		String remoteIPAddress;
		int remoteIPPort;
		TcpClient tcpEventChannel = null;
		NetworkStream tcpEventStream;
		#endregion
	}	
}
