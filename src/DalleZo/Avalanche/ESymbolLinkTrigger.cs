using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// User gesture that sends a window's symbol to its linked windows. ESLTDefault defers to
	/// SymbolLinksManager.DefaultTrigger.
	/// </summary>
	[Serializable]
	public enum ESymbolLinkTrigger
	{
		ESLTDefault = 0,
		ESLTSingleClick = 1,
		ESLTDoubleClick = 2,
		ESLTAltClick = 3,
		ESLTOff = 4,

		Click = ESLTSingleClick,
		SingleClick = ESLTSingleClick,
		DoubleClick = ESLTDoubleClick,
		AltClick = ESLTAltClick,
		AltSingleClick = ESLTAltClick,
		Off = ESLTOff,
		ROW_SELECTION = ESLTSingleClick,
		SingleClickAndArrowHit = ESLTSingleClick
	}
}
