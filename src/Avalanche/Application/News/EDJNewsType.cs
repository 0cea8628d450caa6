namespace Avalanche.Application.News
{
	/// <summary>
	/// The Dow Jones NewsPlus service a browser news window shows. The value travels as an int in
	/// posted messages and saved windows, so the numbers must stay.
	/// </summary>
	public enum EDJNewsType
	{
		EDJNTNone = 0,
		EDJNTPlus = 1,
		EDJNTPlusGlobal = 2,
		EDJNTPlusEnergy = 3
	}
}
