namespace DalleZo.Avalanche
{
	/// <summary>
	/// How option greeks are written: the raw value, the value in ticks, in whole ticks, or as a
	/// price. The order matches the choices of the greek format lists.
	/// </summary>
	public enum EGreekDisplayFormat
	{
		Raw = 0,
		Ticks = 1,
		RoundedTicks = 2,
		Price = 3,
	}
}
