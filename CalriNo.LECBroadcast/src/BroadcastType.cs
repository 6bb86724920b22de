namespace CalriNo.LECBroadcast
{
  using System.Runtime.InteropServices;

  /// <summary>
  /// The broadcast data types the listener keeps and serves: the advertised opcodes.
  /// </summary>
  [ComVisible(false)]
  public enum BroadcastType
  {
    /// <summary>
    /// SysInfoData, opcode 1
    /// </summary>
    SYSTEM_INFO = 1,
    /// <summary>
    /// StatInfoData, opcode 7
    /// </summary>
    SYSTEM_STATUS = 7
  };
}
