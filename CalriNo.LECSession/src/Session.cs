using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using CalriNo.CommonLib.Protocol;

namespace CalriNo.LECSession
{
	/// <summary>
	/// The session to one controller. Four TCP channels on the advertised port P: data (P),
	/// priority (P+1), event (P+2, LECEventThread) and alive (P+3, LECAliveThread). Every packet is
	/// a TransmitPacket; a reply carries the request's opcode and [uint32 status][payload]. Names
	/// travel as [int32 length][ASCII], XML text as UTF-8.
	/// </summary>
	[ComVisible(false)]
	public class Session : ILecSession
	{
		#region Status codes
		const uint Success = 0;
		const uint Error_CommunicationLink = 2;
		const uint Error_UnknownData = 15;
		const uint Error_EventHandling = 16;
		const uint Error_Timeout = 24;
		#endregion

		#region Opcodes of the job storage requests
		const uint SaveJobOpcode = 9;
		const uint ManageJobOpcode = 11;
		const uint JobNameListOpcode = 12;
		#endregion

		public event MessageEventHandler OnMessageEvent;
		public event DataEventHandler OnDataEvent;
		public event ConnectionEventHandler OnConnectionEvent;

		/// <summary>
		/// Seconds between heartbeats, and seconds without an answer before the link counts as lost.
		/// </summary>
		const int HeartbeatPeriod = 1;
		const uint HeartbeatRetry = 5;

		#region ILecSession

		public uint loginSession(string localAddress, string remoteAddress, int remotePortNumber, string pstrUsername, string pstrPassword, uint puiTimeout)
		{
			logoutSession(puiTimeout);
			try
			{
				m_tcpData = Connect(localAddress, remoteAddress, remotePortNumber, puiTimeout);
				m_tcpPriority = Connect(localAddress, remoteAddress, remotePortNumber + 1, puiTimeout);
			}
			catch (Exception)
			{
				logoutSession(puiTimeout);
				return Error_CommunicationLink;
			}

			m_oEventThread = new LECEventThread(localAddress, remoteAddress, remotePortNumber + 2);
			m_oEventThread.OnEventNotify += new LECEventThread.EventNotify(EventThread_OnEventNotify);
			m_oEventThread.OnDataNotify += new LECEventThread.DataNotify(EventThread_OnDataNotify);
			if (!m_oEventThread.StartThread())
			{
				logoutSession(puiTimeout);
				return Error_EventHandling;
			}

			m_oAliveThread = new LECAliveThread(localAddress, remoteAddress, remotePortNumber + 3, HeartbeatRetry, HeartbeatPeriod);
			m_oAliveThread.OnConnectionNotify += new ConnectionNotify(AliveThread_OnConnectionNotify);
			if (!m_oAliveThread.StartThread())
			{
				logoutSession(puiTimeout);
				return Error_CommunicationLink;
			}
			return Success;
		}

		public uint logoutSession(uint puiTimeout)
		{
			if (m_oAliveThread != null)
			{
				if (m_oAliveThread.IsThreadRunning)
					m_oAliveThread.StopThread();
				m_oAliveThread = null;
			}
			if (m_oEventThread != null)
			{
				if (m_oEventThread.IsThreadRunning)
					m_oEventThread.StopThread();
				m_oEventThread.Dispose();
				m_oEventThread = null;
			}
			if (m_tcpData != null)
			{
				m_tcpData.Close();
				m_tcpData = null;
			}
			if (m_tcpPriority != null)
			{
				m_tcpPriority.Close();
				m_tcpPriority = null;
			}
			return Success;
		}

		public uint sendFixedData(string pstrData, string pstrStorageName, uint puiTimeout)
		{
			uint uiOpcode;
			if (!IdentifyConfiguration(pstrData, out uiOpcode))
				return Error_UnknownData;
			byte[] abReply;
			return Request(m_tcpData, uiOpcode, Join(NameBytes(pstrStorageName), Encoding.UTF8.GetBytes(pstrData)), puiTimeout, out abReply);
		}

		public uint requestFixedData(int piDataType, string pstrStorageName, out string pstrData, uint puiTimeout)
		{
			pstrData = "";
			switch ((uint)piDataType)
			{
				case AdminConfigData.Opcode:
				case ControlConfigReader.Opcode:
				case LensConfigReader.Opcode:
				case LaserConfigReader.Opcode:
				case UserConfigReader.Opcode:
				case CorrTableReader.Opcode:
				case PerformanceMatrixData.Opcode:
					break;
				default:
					return Error_UnknownData;
			}
			byte[] abReply;
			uint uiStatus = Request(m_tcpData, (uint)piDataType, NameBytes(pstrStorageName), puiTimeout, out abReply);
			if (uiStatus == Success)
				pstrData = Encoding.UTF8.GetString(abReply);
			return uiStatus;
		}

		public uint sendStreamData(string pstrData, uint puiTimeout)
		{
			uint uiOpcode = JobReader.Opcode;
			byte[] abPayload = JobBytes(pstrData);
			if (abPayload == null)
			{
				// Configuration data with an empty storage name is applied at once.
				if (!IdentifyConfiguration(pstrData, out uiOpcode))
					return Error_UnknownData;
				abPayload = Join(NameBytes(""), Encoding.UTF8.GetBytes(pstrData));
			}
			byte[] abReply;
			return Request(m_tcpData, uiOpcode, abPayload, puiTimeout, out abReply);
		}

		public uint sendPriorityData(string pstrData, uint puiTimeout)
		{
			byte[] abMessage = null;
			try
			{
				switch (new AtPriority().FromXML(pstrData))
				{
					case PriorityIDs.Abort:
						AtAbort oAbort = new AtAbort();
						if (oAbort.FromXML(pstrData))
							abMessage = oAbort.ToBytes();
						break;
					case PriorityIDs.Suspend:
						AtSuspend oSuspend = new AtSuspend();
						if (oSuspend.FromXML(pstrData))
							abMessage = oSuspend.ToBytes();
						break;
					case PriorityIDs.Resume:
						AtResume oResume = new AtResume();
						if (oResume.FromXML(pstrData))
							abMessage = oResume.ToBytes();
						break;
					case PriorityIDs.Registers:
						AtRegisters oRegisters = new AtRegisters();
						if (oRegisters.FromXML(pstrData))
							abMessage = oRegisters.ToBytes();
						break;
					case PriorityIDs.Interlocks:
						AtInterlocks oInterlocks = new AtInterlocks();
						if (oInterlocks.FromXML(pstrData))
							abMessage = oInterlocks.ToBytes();
						break;
					case PriorityIDs.Restart:
						AtRestart oRestart = new AtRestart();
						if (oRestart.FromXML(pstrData))
							abMessage = oRestart.ToBytes();
						break;
				}
			}
			catch (Exception)
			{
				abMessage = null;
			}
			if (abMessage == null)
				return Error_UnknownData;
			byte[] abReply;
			return Request(m_tcpPriority, ActionReader.Opcode, abMessage, puiTimeout, out abReply);
		}

		public uint saveJobData(int iTargetLocation, string pstrStorageName, string pstrJobData, uint puiAccessType, uint puiTimeout)
		{
			byte[] abJob = JobBytes(pstrJobData);
			if (abJob == null)
				return Error_UnknownData;
			byte[] abReply;
			return Request(m_tcpData, SaveJobOpcode, Join(Join(BitConverter.GetBytes(iTargetLocation), BitConverter.GetBytes(puiAccessType)),
				Join(NameBytes(pstrStorageName), abJob)), puiTimeout, out abReply);
		}

		public uint manageJobData(int iTargetLocation, string pstrCurrentStorageName, string pstrNewStorageName, uint puiActionType, uint puiTimeout)
		{
			byte[] abReply;
			return Request(m_tcpData, ManageJobOpcode, Join(Join(BitConverter.GetBytes(iTargetLocation), BitConverter.GetBytes(puiActionType)),
				Join(NameBytes(pstrCurrentStorageName), NameBytes(pstrNewStorageName))), puiTimeout, out abReply);
		}

		public uint requestJobNameList(int iTargetLocation, out int piJobCount, out string pstrStorageName, uint puiTimeout)
		{
			piJobCount = 0;
			pstrStorageName = "";
			byte[] abReply;
			uint uiStatus = Request(m_tcpData, JobNameListOpcode, BitConverter.GetBytes(iTargetLocation), puiTimeout, out abReply);
			if (uiStatus != Success)
				return uiStatus;

			// The names are passed on in the form of the server list: <JobList><Job name="..."/></JobList>
			piJobCount = BitConverter.ToInt32(abReply, 0);
			StringWriter oText = new StringWriter();
			System.Xml.XmlTextWriter oXml = new System.Xml.XmlTextWriter(oText);
			oXml.WriteStartElement("JobList");
			int iIndex = 4;
			for (int i = 0; i < piJobCount; i++)
			{
				int iLength = BitConverter.ToInt32(abReply, iIndex);
				oXml.WriteStartElement("Job");
				oXml.WriteAttributeString("name", Encoding.ASCII.GetString(abReply, iIndex + 4, iLength));
				oXml.WriteEndElement();
				iIndex += 4 + iLength;
			}
			oXml.WriteEndElement();
			oXml.Close();
			pstrStorageName = oText.ToString();
			return Success;
		}

		#endregion

		#region Helpers

		private static TcpClient Connect(string localAddress, string remoteAddress, int remotePort, uint puiTimeout)
		{
			// The same local binding rule as the event and alive threads: empty or any lets the
			// system choose.
			IPEndPoint oLocal;
			if (localAddress == "0.0.0.0" || localAddress == "")
				oLocal = new IPEndPoint(IPAddress.Any, 0);
			else
				oLocal = new IPEndPoint(IPAddress.Parse(localAddress), 0);
			TcpClient oClient = new TcpClient(oLocal);
			oClient.Connect(remoteAddress, remotePort);
			oClient.NoDelay = true;
			oClient.ReceiveTimeout = (int)puiTimeout;
			oClient.SendTimeout = (int)puiTimeout;
			return oClient;
		}

		/// <summary>
		/// The opcode of a configuration document, or false when it is none or does not parse.
		/// </summary>
		private static bool IdentifyConfiguration(string pstrData, out uint puiOpcode)
		{
			puiOpcode = 0;
			BaseConfig oConfig;
			try
			{
				oConfig = IdentifyReader.IdentifyConfigurationData(pstrData);
			}
			catch (Exception)
			{
				return false;
			}
			if (oConfig is AdminConfigData)
				puiOpcode = AdminConfigData.Opcode;
			else if (oConfig is ControlConfigReader)
				puiOpcode = ControlConfigReader.Opcode;
			else if (oConfig is LaserConfigReader)
				puiOpcode = LaserConfigReader.Opcode;
			else if (oConfig is LensConfigReader)
				puiOpcode = LensConfigReader.Opcode;
			else if (oConfig is CorrTableReader)
				puiOpcode = CorrTableReader.Opcode;
			else if (oConfig is UserConfigReader)
				puiOpcode = UserConfigReader.Opcode;
			else if (oConfig is PerformanceMatrixData)
				puiOpcode = PerformanceMatrixData.Opcode;
			return puiOpcode != 0;
		}

		/// <summary>
		/// The controller commands of a JobData document, begin and end commands around the job's
		/// own; null when the text is no job.
		/// </summary>
		private static byte[] JobBytes(string pstrData)
		{
			try
			{
				AtJob oJob = new AtJob();
				if (!oJob.FromXML(pstrData))
					return null;
				// The end commands use what ToCommands found, so the order matters.
				ArrayList lstCommands = oJob.ToBeginJobCommands();
				lstCommands.AddRange(oJob.ToCommands());
				lstCommands.AddRange(oJob.ToEndJobCommands());
				return oJob.ToBytes(lstCommands);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static byte[] NameBytes(string pstrName)
		{
			return Join(BitConverter.GetBytes(pstrName.Length), Encoding.ASCII.GetBytes(pstrName));
		}

		private static byte[] Join(byte[] abFirst, byte[] abSecond)
		{
			byte[] abResult = new byte[abFirst.Length + abSecond.Length];
			Array.Copy(abFirst, 0, abResult, 0, abFirst.Length);
			Array.Copy(abSecond, 0, abResult, abFirst.Length, abSecond.Length);
			return abResult;
		}

		/// <summary>
		/// Sends one packet and returns the status of the controller's reply, or the status of a
		/// failed exchange.
		/// </summary>
		private uint Request(TcpClient poChannel, uint puiOpcode, byte[] pabPayload, uint puiTimeout, out byte[] pabReply)
		{
			uint uiStatus;
			switch (Invoke(poChannel, puiOpcode, pabPayload, puiTimeout, out uiStatus, out pabReply))
			{
				case InvokeState.Completed:
					return uiStatus;
				case InvokeState.Timeout:
					return Error_Timeout;
				default:
					return Error_CommunicationLink;
			}
		}

		private InvokeState Invoke(TcpClient poChannel, uint puiOpcode, byte[] pabPayload, uint puiTimeout, out uint puiStatus, out byte[] pabReply)
		{
			puiStatus = Error_CommunicationLink;
			pabReply = new byte[0];
			if (poChannel == null)
				return InvokeState.InvokeFailed;
			lock (poChannel)
			{
				try
				{
					NetworkStream oStream = poChannel.GetStream();
					oStream.ReadTimeout = (int)puiTimeout;
					TransmitPacket oPacket = new TransmitPacket();
					oPacket.Opcode = puiOpcode;
					oPacket.DataSize = (uint)pabPayload.Length;
					oPacket.Data = pabPayload;
					byte[] abPacket = oPacket.ToBytes();
					oStream.Write(abPacket, 0, abPacket.Length);

					byte[] abHeader = ReadFully(oStream, TransmitPacket.FixedPacketSize);
					TransmitPacket oReply = new TransmitPacket(abHeader);
					byte[] abData = ReadFully(oStream, (int)oReply.DataSize);
					if (oReply.Opcode != puiOpcode || abData.Length < 4)
						return InvokeState.InvokeFailed;
					puiStatus = BitConverter.ToUInt32(abData, 0);
					pabReply = new byte[abData.Length - 4];
					Array.Copy(abData, 4, pabReply, 0, pabReply.Length);
					return InvokeState.Completed;
				}
				catch (IOException oEx)
				{
					SocketException oSocketEx = oEx.InnerException as SocketException;
					if (oSocketEx != null && oSocketEx.SocketErrorCode == SocketError.TimedOut)
						return InvokeState.Timeout;
					return InvokeState.InvokeFailed;
				}
				catch (Exception)
				{
					return InvokeState.InvokeFailed;
				}
			}
		}

		/// <summary>
		/// Reads until piCount bytes are in, as LECEventThread does; the peer closing throws.
		/// </summary>
		private static byte[] ReadFully(NetworkStream poStream, int piCount)
		{
			byte[] abData = new byte[piCount];
			int iTotal = 0;
			while (iTotal < piCount)
			{
				int iRead = poStream.Read(abData, iTotal, piCount - iTotal);
				if (iRead <= 0)
					throw new IOException("Connection closed by the controller");
				iTotal += iRead;
			}
			return abData;
		}

		private void EventThread_OnEventNotify(uint puiPayloadHigh, uint puiPayloadLow)
		{
			if (OnMessageEvent != null)
				OnMessageEvent(puiPayloadHigh, puiPayloadLow);
		}

		private void EventThread_OnDataNotify(uint puiPayloadHigh, uint puiPayloadLow, string pstrData)
		{
			if (OnDataEvent != null)
				OnDataEvent(puiPayloadHigh, puiPayloadLow, pstrData);
		}

		private void AliveThread_OnConnectionNotify(string pstrName, bool pbConnected)
		{
			if (OnConnectionEvent != null)
				OnConnectionEvent(pstrName, pbConnected);
		}

		#endregion

		#region Private Variables
		TcpClient m_tcpData;
		TcpClient m_tcpPriority;
		LECEventThread m_oEventThread;
		LECAliveThread m_oAliveThread;
		#endregion
	}

	/// <summary>
	/// Event codes, the low 16 bits of an event's PayloadHigh (65 and above arrive as events).
	/// </summary>
	[ComVisible(false)]
	public enum ServicesEvent
	{
		/// <summary>The begin job event: the controller is busy.</summary>
		STATUS_BUSY = 0x41,
		/// <summary>The end job event: the controller is free.</summary>
		STATUS_READY = 0x42,
		/// <summary>Status of a stored configuration (AppEvents.FixDataProcessed).</summary>
		FIXDATAEV = 15
	}

	[ComVisible(false)]
	public enum UnsolicitedWarningExecptions
	{
		/// <summary>A status report; its status sits in the high 16 bits of PayloadHigh.</summary>
		STATUS = 0x43
	}

	/// <summary>
	/// Statuses of a STATUS event, the high 16 bits of its PayloadHigh.
	/// </summary>
	[ComVisible(false)]
	public enum StatusEvents
	{
		BUSY = 0,
		FREE = 1
	}

	[ComVisible(false)]
	public enum JobEvent
	{
		/// <summary>AppEvents.JobAbort; PayloadLow holds the abort reason.</summary>
		JOBABORT = 9,
		/// <summary>AppEvents.Error; PayloadLow holds a ServerEvents code.</summary>
		JOBEXCEPTION = 11
	}

	[ComVisible(false)]
	public enum PriorInterl
	{
		BUSY = 13,
		FREE = 14,
		/// <summary>Interlock state; PayloadLow holds the interlock bits.</summary>
		SYNCPULSE = 17
	}
}
