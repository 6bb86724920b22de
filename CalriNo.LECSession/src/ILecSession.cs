using System;
using System.Threading;
using System.Runtime.InteropServices;

using CalriNo.CommonLib.Protocol;
using CalriNo.CommonLib.General;




namespace CalriNo.LECSession
{
     #region ILecSession Interface definition

	/// <summary>
	/// A dual interface, so clients can bind early through the vtable or late through IDispatch
	/// with these DispIds. Changing a DispId or a signature breaks clients already built against
	/// it.
	/// </summary>
	[Guid("F02398EE-A159-4ae0-9BDE-6BA160C9B8B6"),
		InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILecSession
	{
		/// <summary>
		/// Each call returns a uint status code and takes a timeout as its last argument.
		/// </summary>
		[DispId(1)]
		uint loginSession(			
			 string localAddress,
			 string remoteAddress,
			 int remotePortNumber,
			 string pstrUsername,
			 string pstrPassword, 
			 uint puiTimeout );

		[DispId(2)]
		uint logoutSession(			
			uint puiTimeout );

		[DispId(3)]
		uint sendFixedData(			
			string pstrData,
			string pstrStorageName,
			uint puiTimeout );

		[DispId(4)]
		uint requestFixedData(		
			int piDataType,
			string pstrStorageName,
			out string pstrData,
			uint puiTimeout );

		[DispId(5)]
		uint sendStreamData(		
			string pstrData,
			uint puiTimeout );

		[DispId(6)]
		uint sendPriorityData(		
			string pstrData,
			uint puiTimeout );

		[DispId(7)]
		uint saveJobData(			
			int iTargetLocation,			
			string pstrStorageName,
			string pstrJobData,
			uint puiAccessType,
			uint puiTimeout );

		[DispId(8)]
		uint manageJobData(		
			int iTargetLocation,			
			string pstrCurrentStorageName,
			string pstrNewStorageName,
			uint puiActionType,
			uint puiTimeout );

		[DispId(9)]
		uint requestJobNameList(		
			int iTargetLocation,		
			out int piJobCount,
			out string pstrStorageName,
			uint puiTimeout );
	}

	/// <summary>
	/// The outcome of a call that waits on the controller.
	/// </summary>
	[ComVisible(false)]
	public enum InvokeState {Completed, Timeout, InvokeFailed};

	// delegate called when a new message has been received from the current server
	[ComVisible(false)]
	public delegate void MessageEventHandler(uint puiPayloadHigh, uint puiPayloadLow);

		// delegate called when a new data has been received from the current server
	[ComVisible(false)]
	public delegate void DataEventHandler(uint puiPayloadHigh, uint puiPayloadLow, string pstrData);

	// delegate called when connection with current server has changed state
	[ComVisible(false)]
	public delegate void ConnectionEventHandler(string pstrName, bool pbConnected);

	/// 
	/// This interface implements the COM source asynchronous events raised 
	///  by LecSession control.
	[Guid("8E698D6A-E4A9-4dc1-8C1B-4458DB3643EC"),
		  InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
		public interface ILecEvents
		{

			/// <summary>
			/// These DispIds must match what sink implementations expect; they are separate from
			/// the method DispIds above.
			/// </summary>
			[DispId(14)]
			void OnMessageEvent([In]uint puiPayloadHigh, [In]uint puiPayloadLow);

			[DispId(15)]
			void OnConnectionEvent([In, MarshalAs(UnmanagedType.LPStr)] string pstrName, [In]bool pbConnected);

			[DispId(16)]
			void OnDataEvent([In]uint puiDataID, [In]uint puiErrorCode, [In, MarshalAs(UnmanagedType.LPStr)] string pstrData);
		}

	    /// <summary>
	    /// Raised by the alive thread with the remote address and the new connection state.
	    /// </summary>
	    [ComVisible(false)]
	    // delegate called when connection with media changed state
	    public delegate void ConnectionNotify(string pstrName, bool pbConnected);
    #endregion
}
