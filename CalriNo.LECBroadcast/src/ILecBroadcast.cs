namespace CalriNo.LECBroadcast
{
  using System.Runtime.InteropServices;

  [Guid("6EECEB33-7389-44fa-80E4-BE0C7D94B45D")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface ILecBroadcast
  {
    /// <summary>
    /// Returns a status code; the new client id comes back through piClientId for use in the other
    /// calls.
    /// </summary>
    [DispId(1)]
    uint clientAttachBroadcast(
      string multicastAddress,
      string localAddress,
      int    localPortNumber,
      ref int piClientId);

    [DispId(2)]
    uint clientDetachBroadcast(int piClientId);

    [DispId(3)]
    uint getBroadcastData(
      int    piClientId,
      string pstrFriendlyName,
      int    piDataType,
      out string piData);

    [DispId(4)]
    uint getLECServerCount(
      int piClientId,
      out int piServerCount);

    [DispId(5)]
    uint getLECServerList(
      int piClientId,
      out int piServerCount,
      out string pstrFriendlyName);
  }
}
