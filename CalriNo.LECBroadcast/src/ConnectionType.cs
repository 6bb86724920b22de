namespace CalriNo.LECBroadcast
{
  using System.Runtime.InteropServices;

  /// <summary>
  /// Hidden from COM. The &lt;x&gt; timeouts named below are not defined in this file.
  /// </summary>
  [ComVisible(false)]
  public enum ConnectionType
  {
    /// <summary>
    /// initial setting
    /// </summary>
    Null,
    /// <summary>
    /// next advertise packet received
    /// </summary>
    Connected,
    /// <summary>
    /// busy advertise received
    /// </summary>
    ConnectedBusy,
    /// <summary>
    /// no advertise packet in <x> seconds
    /// value: e_dtAdvertisePacketTimeout
    /// </summary>
    Disconnected,
    /// <summary>
    /// no busy advertise packet in <x> seconds
    /// value: e_dtAdvertisePacketTimeout
    /// </summary>
    DisconnectedBusy,
    /// <summary>
    /// no updates in <x> seconds
    /// value: e_dtServerUpdateTimeout
    /// </summary>
    Lost,
    /// <summary>
    /// after contact <x> times
    /// value: e_dtServerUpdateTimeout
    /// </summary>
    NotFound
  };
}
