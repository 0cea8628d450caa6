namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Reads an external data source once, by a setup, into a collection of records.
	/// </summary>
	public class ExtDataCollectionReader
	{
		/// <summary>
		/// Parses the link with the setup's options, as ExtDataParser parses a symbol; parsing
		/// errors are thrown.
		/// </summary>
		public static IExtDataRecordCollection ReadStaticCollection(ExtDataLink link, ExtDataSetup setup)
		{
			ExtDataSymbol symbol = new ExtDataSymbol();
			symbol.Link = link;
			symbol.Options = setup.ParsingOptions;
			return ExtDataParser.Parse(symbol);
		}
	}
}
