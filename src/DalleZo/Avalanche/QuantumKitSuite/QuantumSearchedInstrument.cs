namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Represents a result record in a symbol search. These are created by the search service to represent the records
	/// that result from the search. The search service needs to interpret the XML returned from the remote search server.
	/// </summary>
	internal class QuantumSearchedInstrument : SearchedInstrument
	{
		private string mySymbol;
		/// <summary>
		/// The type is fixed at construction and never changes afterwards.
		/// </summary>
		private InstrumentType myType;  // e.g. InstrumentType.Future
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public QuantumSearchedInstrument(string symbol, InstrumentType type)
		{
			mySymbol = symbol;
			myType = type;
		}

		/// <value> A unique identification string </value>
		public string Symbol
		{
			get
			{
				return mySymbol;
			}
		}

		/// <value> The type of instrument </value>
		public InstrumentType InstrumentType
		{
			get
			{
				return myType;
			}
		}
	}
}
