using System.Net;



namespace CalriNo.CommonLib.Extension
{
/// <summary>
/// Summary description for IPAddressEx.
/// </summary>
public class IPAddressEx
{
	public IPAddressEx()
	{
	}

	public static System.Net.IPAddress CurrentAddress
	{
		get
		{
			string strHostName = System.Net.Dns.GetHostName();
			if( strHostName.Length == 0)
				return System.Net.IPAddress.Parse("0.0.0.0");

			IPHostEntry ipHostEntry;
			ipHostEntry = Dns.GetHostByName( strHostName);
			System.Net.IPAddress[] ipList = ipHostEntry.AddressList;

			if( ipList.Length < 1)
				return System.Net.IPAddress.Parse("0.0.0.0");

			return ipList[0];
		}
	}

	public static System.Net.IPAddress[] CurrentAddressList
	{
		get
		{
			string strHostName = System.Net.Dns.GetHostName();
			if( strHostName.Length == 0)
			{
				System.Net.IPAddress[] lstIpList = new System.Net.IPAddress[1];
				lstIpList[0] = System.Net.IPAddress.Parse("0.0.0.0");
				return lstIpList;
			}
	
			IPHostEntry ipHostEntry;
			ipHostEntry = Dns.GetHostByName( strHostName);
			return ipHostEntry.AddressList;
		}

	}
}

}
