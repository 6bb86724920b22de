/*
 * Encodes and decodes an alive message laid out as a 4-byte ID, a 1-byte enable flag and a 4-byte
 * retry time, in platform byte order. AtAlive.ToBytes writes this layout, and the AtAliveReader
 * byte constructor reads it back, skipping the ID without checking it.
 */
using System;
using System.Text;

namespace CalriNo.CommonLib.Protocol
{
  public class AtAliveReader
  {
    public static readonly int ID = (int)PriorityIDs.Alive;

    private bool m_bEnable;
    private uint m_uiRetryTime;

    public AtAliveReader()
    {
      // Retry time defaults to 5 unless it is read from data.
      m_uiRetryTime = 5;
    }

    /// <summary>
    /// Needs at least 9 bytes, or BitConverter throws.
    /// </summary>
    public AtAliveReader(byte[] pbyteData)
    {
      m_uiRetryTime = 5;
      int iPos = 4;
      Enable = BitConverter.ToBoolean(pbyteData, iPos);
      iPos += 1;
      RetryTime = BitConverter.ToUInt32(pbyteData, iPos);
      iPos += 4;
    }

    public bool Enable
    {
      get { return m_bEnable; }
      set { m_bEnable = value; }
    }

    public uint RetryTime
    {
      get { return m_uiRetryTime; }
      set { m_uiRetryTime = value; }
    }
  }

  public class AtAlive : AtAliveReader
  {
    public AtAlive()
    {
    }

    public byte[] ToBytes()
    {
      byte[] baEnable = BitConverter.GetBytes(Enable);
      byte[] baRetryTime = BitConverter.GetBytes(RetryTime);

      // A bool takes 1 byte and a uint 4, so the total is 4 + 1 + 4 = 9 bytes.
      int iLength = 4 + baEnable.Length + baRetryTime.Length;
      byte[] baData = new byte[iLength];

      int iPosition = 0;

      Array.Copy(BitConverter.GetBytes(ID), 0, baData, iPosition, 4);
      iPosition += 4;
      Array.Copy(baEnable, 0, baData, iPosition, baEnable.Length);
      iPosition += baEnable.Length;
      Array.Copy(baRetryTime, 0, baData, iPosition, baRetryTime.Length);
      iPosition += baRetryTime.Length;

      return baData;
    }
  }
}
