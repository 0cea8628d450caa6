using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// A QuantumSearchedSymbol.
	/// </summary>
	internal class QuantumSearchedSymbol : SearchedSymbol
	{
		private string myExchange;
		private string mySource;
		private SymbolType mySymbolType;
		private string mySymbol;
		private string myForward;
		private string myDesc;
		private bool myMatch;
		
		/// <summary>
		/// All values are stored exactly as passed; the search parser trims them before calling.
		/// </summary>
		public QuantumSearchedSymbol(string exchange, SymbolType symbolType, string symbol, string forward, string desc, string source, bool match)
		{
			myExchange = exchange;
			mySymbolType = symbolType;
			mySymbol = symbol;
			myForward = forward;
			myDesc = desc;
			mySource = source;
			myMatch   = match;
		}
		
		/// <value>Returns the Kit name</value>
		public string Kit 
		{
			// Always reports the same kit name, whatever the result came from.
			get{return "DalleZo";}

		}
		
		/// <value>Returns the Exchange name</value>
		public string Exchange
		{
			get{return myExchange;}
		}

		/// <value>A type which this symbol is assigned to.</value>
		public SymbolType SymbolType
		{
			get{ return mySymbolType; }
		}

		/// <value>A symbol or a value from MDSNewsService list</value>
		public string Symbol
		{
			get{return mySymbol;}
		}

		public string Forward
		{
			get{return myForward;}
		}

		public string Desc
		{
			get{return myDesc;}
		}
		
		public string Source
		{
			get {return mySource;}
		}
		
		/// <summary>
		/// Set from the reply's match attribute; true only when that attribute was exactly "1".
		/// </summary>
		public bool Match
		{
			get {return myMatch;}
		}
	}
}
