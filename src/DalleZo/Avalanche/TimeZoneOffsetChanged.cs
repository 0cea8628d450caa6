namespace DalleZo.Avalanche
{
	/// <summary>
	/// Raised after the offset of a TimeZoneOffset changed.
	/// </summary>
	public delegate void TimeZoneOffsetChanged(TimeZoneOffset source);
}
