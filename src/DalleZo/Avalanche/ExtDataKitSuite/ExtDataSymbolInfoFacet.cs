/*
 * Answers symbol-info requests for external-data symbols by creating a new ExtDataTimeZoneOffset,
 * ExtDataErgonomicName or ExtDataFormatDef on each call. The isSnapshot argument is ignored, so
 * both overloads in each pair behave alike. No symbol is reported as quotes-only.
 */
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataSymbolInfoFacet : SymbolInfoFacet
	{
		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
		{
			return new ExtDataTimeZoneOffset(s);
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
		{
			return new ExtDataTimeZoneOffset(s);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
		{
			return new ExtDataErgonomicName(s);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s)
		{
			return new ExtDataErgonomicName(s);
		}

		public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
		{
			return new ExtDataFormatDef(s);
		}

		public LiveFormatDef GetFormatDefFor(SymbolName s)
		{
			return new ExtDataFormatDef(s);
		}

		public bool IsQuotesOnlySymbol(SymbolName s)
		{
			return false;
		}
	}
}
