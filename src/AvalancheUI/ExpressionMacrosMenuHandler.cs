using System;
using DalleZo.Avalanche.Expressions;

namespace AvalancheUI
{
	/// <summary>
	/// Puts the expression shortcuts into the symbol menus from start-up on: their manager loads
	/// the shortcuts and registers their categories with the symbol category registry when it is
	/// first used.
	/// </summary>
	public class ExpressionMacrosMenuHandler
	{
		public static void Init()
		{
			GC.KeepAlive(MacroManager.Instance);
		}
	}
}
