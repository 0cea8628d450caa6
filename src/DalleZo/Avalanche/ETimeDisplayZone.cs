namespace DalleZo.Avalanche
{
	/// <summary>
	/// The clock in which times are shown: the computer's local time, the exchange's time or UTC.
	/// The order matches the choices of the time zone menu.
	/// </summary>
	public enum ETimeDisplayZone
	{
		DisplayInLocal = 0,
		DisplayInExchange = 1,
		DisplayInUtc = 2,

		// Other names the parts use for the same zones.
		Local = DisplayInLocal,
		Exchange = DisplayInExchange,
		UTC = DisplayInUtc,
	}
}
