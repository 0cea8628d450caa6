using System;

namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Binds a symbol and an aggregation to a menu item's click: DoHandle, used as the item's
	/// EventHandler, calls the handler with the symbol and aggregation the item was made for.
	/// </summary>
	public class SymbolAndAggregationEventHandler
	{
		private string mySymbol;
		private string myAggregation;
		private SymbolAndAggregationHandler myHandler;

		public SymbolAndAggregationEventHandler(string symbol, string aggregation, SymbolAndAggregationHandler handler)
		{
			mySymbol = symbol;
			myAggregation = aggregation;
			myHandler = handler;
		}

		public void DoHandle(object sender, EventArgs e)
		{
			myHandler(mySymbol, myAggregation);
		}
	}
}
