/*
 * Keeps a TCP heartbeat connection to a remote server. InitializeWorkThread connects from the
 * chosen local address and raises OnConnectionNotify with true. Each call to ExecuteWorkThread is
 * one cycle: wait the heartbeat period, write an alive packet, then check how long it has been
 * since the peer last sent data. A cycle returns false if the write fails, the wait exceeds
 * RetryTime or an exception occurs. InterruptWorkThread sets a shared flag that cuts a waiting
 * cycle short. TerminateWorkThread reports disconnection and closes the stream and client.
 */
namespace CalriNo.LECSession
{
	using System;
    using System.Net;
    using System.Net.Sockets;
	using CalriNo.CommonLib.General;
	using CalriNo.CommonLib.Threading;
	using CalriNo.CommonLib.Protocol;

	#region class LECAliveThread
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class LECAliveThread : BaseThread
	{
		int heartbeatPeriod;
		long lastTimeTick;
		uint heartbeatRetry;
		AtAlive aliveData;
		TransmitPacket transmitData;
		TcpClient tcpAliveChannel;
		NetworkStream tcpAliveStream;
		string remoteIPAddress;
		string localIPAddress;
		int remoteIPPort;
		bool m_bInterrupted;
		public event ConnectionNotify OnConnectionNotify;
			
		public LECAliveThread(string localAddress, string remoteAddress, int remotePort, uint heartbeatTimeout, int heartbeatPeriod)
		{
			localIPAddress = "";
            remoteIPAddress = "";
			// Ticks divided by 10,000,000 gives whole seconds, the unit in which elapsed time is
			// compared against RetryTime.
			lastTimeTick = System.DateTime.Now.Ticks / 10000000;
			localIPAddress = localAddress;
			remoteIPAddress = remoteAddress;
			remoteIPPort = remotePort;
			RetryTime = heartbeatTimeout;
			HeartbeatPeriod = heartbeatPeriod;
			ChildTerminateWait = 0;
		}

		public int HeartbeatPeriod
		{
			get { return heartbeatPeriod; }
			set{ heartbeatPeriod = value;}
		}

		protected bool Interrupted
		{
			get {return m_bInterrupted;}
			set { m_bInterrupted = value;}
		}

		public long LastTimeTick
		{
			get {return lastTimeTick;}
			set { lastTimeTick = value;}
		}

		public uint RetryTime
		{
			get { return heartbeatRetry; }
			set{heartbeatRetry= value;}
		}

		public new void Dispose()
		{
			if (tcpAliveStream != null)
			{
				tcpAliveStream.Close();
				tcpAliveStream = null;
			}
			if (tcpAliveChannel != null)
			{
				tcpAliveChannel.Close();
				tcpAliveChannel = null;
			}
		}

		protected override bool ExecuteWorkThread()
		{
			byte[]						baAlivePacket,
										connectData,
										rcvData;
			int							nCounter,
										nCount;
			long						tick;
			bool						bReturn = false;

			try
			{
				Logging.Instance.Log(4, "LECAlive.ExecuteWorkThread() - Start Executing Work.");
				// An interrupt raised between cycles is cleared here, and the cycle ends reporting
				// success without sending anything.
				if (Interrupted == true)
				{
					Interrupted=false;
					return true;
				}

				// A null stream means the connection was never opened or has already been
				// disposed.
				if (tcpAliveStream == null)
					return false;
				else
				{
					aliveData.Enable = true; 
					aliveData.RetryTime = this.RetryTime;
					connectData = aliveData.ToBytes();

					// Sleeps in one-second steps so that an interrupt is noticed within about a
					// second rather than after the whole period; HeartbeatPeriod is therefore a
					// count of seconds.
					for (nCounter=0;nCounter< HeartbeatPeriod;nCounter++)
					{
						System.Threading.Thread.Sleep(1000);
						if (Interrupted == true)
						{
							Interrupted=false;
							return true;
						}
					}

					if (tcpAliveStream.CanWrite == true)
					{
						transmitData.Address = IPAddress.Parse("127.0.0.1");
						transmitData.RequestAddress=IPAddress.Parse("127.0.0.1");
						transmitData.Opcode = ActionReader.Opcode;
						transmitData.DataSize = (uint) connectData.Length;
						transmitData.Data = connectData;
						baAlivePacket = transmitData.ToBytes();
						tcpAliveStream.Write(baAlivePacket, 0, baAlivePacket.Length);
						if (tcpAliveStream.CanRead == false)
							return false;

						// Only data waiting to be read refreshes LastTimeTick; up to four bytes
						// are read and then discarded.
						if (tcpAliveStream.DataAvailable==true)
						{
							LastTimeTick = System.DateTime.Now.Ticks / 10000000;
							rcvData=new byte[4];
							nCount = tcpAliveStream.Read(rcvData,0,rcvData.Length);
							Logging.Instance.Log(4, "LECAlive.ExecuteWorkThread() - Read {0} bytes.", rcvData.Length);
						}
						tick = System.DateTime.Now.Ticks / 10000000;
						// Example: with RetryTime 10, LastTimeTick 100 and tick 110, the
						// difference of 10 meets the limit and the cycle fails.
						if ((tick - LastTimeTick) >= RetryTime)
						{
							Logging.Instance.Log("LECAlive.ExecuteWorkThread() - No packet received within timeout period. Abort.");
							return false;
						}						
					}
					else
					{
						return false;
					}
				}
				bReturn = true;
			}
			catch(Exception)
			{
				Logging.Instance.Log("LECAlive.ExecuteWorkThread() - Exception thrown. Abort.");
				return false;
			}
			return bReturn;			
		}

		protected override bool InitializeWorkThread()
		{
			try
			{
				IPEndPoint endPoint;
				if (localIPAddress == "0.0.0.0"||localIPAddress == "")
					endPoint = new IPEndPoint(IPAddress.Any, 0);
				else
					endPoint = new IPEndPoint(IPAddress.Parse(localIPAddress), 0);
				tcpAliveChannel = new System.Net.Sockets.TcpClient(endPoint);
				tcpAliveChannel.Connect(remoteIPAddress, remoteIPPort);
				LingerOption lo = new LingerOption(false, 1);
				tcpAliveChannel.LingerState = lo;
				aliveData = new AtAlive();
				transmitData = new TransmitPacket();
				tcpAliveStream = tcpAliveChannel.GetStream();
				// Raised only after the stream is obtained, so listeners are told of a connection
				// that can already be used.
				OnConnectionNotify(remoteIPAddress, true);
			}
			catch (Exception)
			{
				// Closes whatever was opened before the failure, so a later attempt starts without
				// a half-open socket.
				Dispose();
				return false;
			}

			return base.InitializeWorkThread();
		}

		protected override void InterruptWorkThread(bool pbAbort)
		{
			// Set before the base call so that a cycle sleeping in ExecuteWorkThread sees it at
			// its next one-second check.
			Interrupted = true;
			base.InterruptWorkThread(pbAbort);
		}

		protected override bool TerminateWorkThread()
		{
			// Disconnection is reported before the stream and client are closed.
			OnConnectionNotify(remoteIPAddress, false);
			Dispose();
			return base.TerminateWorkThread();
		}
	}
	#endregion
}
