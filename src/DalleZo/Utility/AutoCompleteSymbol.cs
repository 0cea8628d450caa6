using System;

namespace DalleZo.Utility
{
	/// <summary>
	/// One suggestion of a symbol search as the user types: the symbol, what it is, and its
	/// exchange.
	/// </summary>
	[Serializable]
	public class AutoCompleteSymbol
	{
		private readonly string mySymbolName;
		private readonly string mySymbolDescription;
		private readonly string myExchange;

		public AutoCompleteSymbol(string symbolName, string symbolDescription, string exchange)
		{
			Param.NotNull(symbolName);
			mySymbolName = symbolName;
			mySymbolDescription = symbolDescription ?? "";
			myExchange = exchange ?? "";
		}

		public string SymbolName
		{
			get { return mySymbolName; }
		}

		public string SymbolDescription
		{
			get { return mySymbolDescription; }
		}

		public string Exchange
		{
			get { return myExchange; }
		}

		public override string ToString()
		{
			return mySymbolName;
		}
	}
}
