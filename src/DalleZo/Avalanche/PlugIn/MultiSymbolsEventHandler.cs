using System;

namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Binds a set of symbols to a menu item's click: DoHandle, used as the item's EventHandler,
	/// calls the handler with the symbols the item was made for.
	/// </summary>
	public class MultiSymbolsEventHandler
	{
		private string[] mySymbols;
		private MultiSymbolsHandler myHandler;

		public MultiSymbolsEventHandler(string[] symbols, MultiSymbolsHandler handler)
		{
			mySymbols = symbols;
			myHandler = handler;
		}

		public void DoHandle(object sender, EventArgs e)
		{
			myHandler(mySymbols);
		}
	}
}
