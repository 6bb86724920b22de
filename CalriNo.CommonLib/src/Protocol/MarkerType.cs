namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Status display mode
	/// </summary>
	public enum MarkerType
	{
		CyclePercent=0,
		ObjectPercent
	}
}
