/*
 * Names the cell kinds that a theme styles separately; zero means not set.
 */
namespace DalleZo.Avalanche.FlashQuotes
{
	public enum ECellType : int
	{
		NotSet = 0,
		Alternate = 1,
		Default = 2,
		Total = 3,
		Header = 4,
	}
}
