using System;

namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Binds a symbol to a menu item's click: DoHandle, used as the item's EventHandler, calls the
	/// handler with the symbol the item was made for.
	/// </summary>
	public class SymbolEventHandler
	{
		private string mySymbol;
		private SymbolHandler myHandler;

		public SymbolEventHandler(string symbol, SymbolHandler handler)
		{
			mySymbol = symbol;
			myHandler = handler;
		}

		public void DoHandle(object sender, EventArgs e)
		{
			myHandler(mySymbol);
		}
	}
}
