namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// How to read an external data source before a symbol is made of it: the parsing options and,
	/// for text files, the separator.
	/// </summary>
	public class ExtDataSetup
	{
		public ExtDataSetup(ExtDataParsingOptions parsingOptions, char separator)
		{
			myParsingOptions = parsingOptions;
			mySeparator = separator;
		}

		/// <summary>
		/// A new setup with the default parsing options, for a worksheet (no separator).
		/// </summary>
		public static ExtDataSetup AllColumnsSetupForXLSorXLSX
		{
			get { return new ExtDataSetup(new ExtDataParsingOptions(), '\0'); }
		}

		/// <summary>
		/// The default parsing options for a text file split by the separator.
		/// </summary>
		public static ExtDataSetup CreateDefaultSetup(char separator)
		{
			return new ExtDataSetup(new ExtDataParsingOptions(), separator);
		}

		public ExtDataParsingOptions ParsingOptions { get { return myParsingOptions; } }
		public char Separator { get { return mySeparator; } }

		public ExtDataColumnSet Columns { get { return new ExtDataColumnSet(myParsingOptions.ColumnNames); } }

		/// <summary>
		/// True when the options name tick data; an unknown aggregation name counts as daily.
		/// </summary>
		public bool IsTickCollection
		{
			get { return ExtDataAggregationType.Find(myParsingOptions.AggregationType, ExtDataAggregationType.Default).IsTick; }
		}

		private ExtDataParsingOptions myParsingOptions;
		private char mySeparator;
	}
}
