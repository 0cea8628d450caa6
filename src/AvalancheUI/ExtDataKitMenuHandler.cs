using System;
using DalleZo.Avalanche.ExtDataKitSuite;

namespace AvalancheUI
{
	/// <summary>
	/// Puts the external data symbols into the symbol menus from start-up on: their repository
	/// loads them and registers their categories with the symbol category registry when it is
	/// first used.
	/// </summary>
	public class ExtDataKitMenuHandler
	{
		public static void Init()
		{
			GC.KeepAlive(ExtDataSymbolRepository.Instance);
		}
	}
}
