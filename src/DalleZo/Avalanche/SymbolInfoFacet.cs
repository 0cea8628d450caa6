namespace DalleZo.Avalanche
{
	/// <summary>
	/// The facet of a kit that describes symbols: how their prices are formatted, what they are
	/// called and which time zone they trade in. Each Get...For call hands out a reference-counted
	/// object that the caller releases with DecrementRefCount.
	/// </summary>
	public interface SymbolInfoFacet
	{
		/// <summary>
		/// True when the kit has quotes but no trades for the symbol.
		/// </summary>
		bool IsQuotesOnlySymbol(SymbolName s);

		LiveFormatDef GetFormatDefFor(SymbolName s);

		LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot);

		ErgonomicName GetErgonomicNameFor(SymbolName s);

		ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot);

		TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s);

		TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot);
	}
}
