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
		ESLLOrange = 8
	}
}
