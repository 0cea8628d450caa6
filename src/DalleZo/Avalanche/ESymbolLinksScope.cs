using System;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// How far a linked symbol travels: to the windows of the sender's page, or to the windows of
	/// every page.
	/// </summary>
	[Serializable]
	public enum ESymbolLinksScope
	{
		ESLSPage = 0,
		ESLSGlobal = 1,

		CurrentPage = ESLSPage,
		CURRENT_WORKSPACE = ESLSPage,
		WholeWorkspace = ESLSGlobal
	}
}
