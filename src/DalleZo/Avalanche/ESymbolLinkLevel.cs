using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Symbol link group of a window. The values index SymbolLinksManager.Images and Glyphs and
	/// follow the order of the link menu, so they must keep their numbers: None, All, then the
	/// seven colours.
	/// </summary>
	[Serializable]
	public enum ESymbolLinkLevel
	{
		/// <summary>
		/// The window neither sends nor receives linked symbols.
		/// </summary>
		ESLLNone = 0,
		/// <summary>
		/// The window is linked with every linked window, whatever its colour.
		/// </summary>
		ESLLAll = 1,
		ESLLGreen = 2,
		ESLLRed = 3,
		ESLLBlue = 4,
		ESLLYellow = 5,
		ESLLPink = 6,
		ESLLPurple = 7,
		ESLLOrange = 8,
		/// <summary>
		/// The level a new chart window starts with: linked with every linked window.
		/// </summary>
		ByDate = ESLLAll,
		/// <summary>
		/// The level a new data table starts with: linked with every linked window.
		/// </summary>
		Column = ESLLAll,
		/// <summary>
		/// The level new time and sales and market profile windows start with: linked with every
		/// linked window.
		/// </summary>
		linkLevelTo = ESLLAll,
		SendReceive = ESLLAll,
		/// <summary>
		/// Link group 2, the one a new detailed quotes window joins.
		/// </summary>
		LINK_2 = ESLLGreen,
		/// <summary>
		/// The level a new quotes grid starts with: linked with every linked window.
		/// </summary>
		FollowsActiveTemplate = ESLLAll
	}
}
