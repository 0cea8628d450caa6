namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Represents a result record (an instrument) in a symbol search.
	/// These are created by the search service
	/// to represent the records that result from the search.
	/// The search service needs to interpret the XML returned 
	/// from the remote search server.
	/// </summary>
	internal class QuantumSearchedOptionInstrument : SearchedOptionInstrument
	{
		private string mySymbol;
		/// <summary>
		/// The option data is kept exactly as passed, with no range checks.
		/// </summary>
		private InstrumentType myType;  // i.e. option
		private bool myIsPut;
		private int myYear;
		private int myMonth;
		/// <summary>
		/// An integer strike, e.g. 1250 for the symbol IXBF:PH3+125_P, so the caller decides the
		/// scaling.
		/// </summary>
		private int myStrike;
		private string myUnderlyer;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="symbol">the option symbol, e.g. IXBF:PH3+125_P</param>
		/// <param name="type">the instrument type, e.g. InstrumentType.Option</param>
		/// <param name="isPut">is a put option</param>
		/// <param name="month">e.g. 12</param>
		/// <param name="year">e.g. 2002</param>
		/// <param name="strike">e.g. 1250</param>
		/// <param name="underlyer">underlying symbol, e.g. IXBF:PH3</param>
		public QuantumSearchedOptionInstrument(string symbol, InstrumentType type, bool isPut, int month, int year, int strike, string underlyer)
		{
			mySymbol = symbol;
			myType = type;
			myIsPut = isPut;
			myYear = year;
			myMonth = month;
			myStrike = strike;
			myUnderlyer = underlyer;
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

		/// <value> Indicate if this option is a put option </value>
		public bool IsPut
		{
			get
			{
                return myIsPut;
			}
		}

		/// <value> Indicate if this option is a call option </value>
		public bool IsCall
		{
			get
			{
				// Derived from IsPut, so every option is either a put or a call and never neither.
				return !myIsPut;
			}
		}

		/// <value> the last year of the option </value>
		public int Year
		{
			get
			{
				return myYear;
			}
		}

		/// <value> the last month of the option </value>
		public int Month
		{
			get
			{
				return myMonth;
			}
		}

		/// <value> the strike price of the option </value>
		public int Strike
		{
			get
			{
				return myStrike;
			}
		}

		/// <value> the name of the underlying security </value>
		public string Underlyer
		{
			get
			{
				return myUnderlyer;
			}
		}
	}
}
