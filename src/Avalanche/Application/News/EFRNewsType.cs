namespace Avalanche.Application.News
{
	/// <summary>
	/// The market insight service a browser news window shows. The value travels as an int in
	/// posted messages and saved windows, so the numbers must stay.
	/// </summary>
	public enum EFRNewsType
	{
		EFRNTNone = 0,
		EFRNTEnergy = 1,
		EFRNTAgricultural = 2,
		EFRNTMetals = 3
	}
}
