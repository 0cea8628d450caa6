using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using Xunit;

namespace Avalanche.Tests
{
	public class SymbolNameTests
	{
		[Fact]
		public void SymbolNamesAreNormalizedAndSplitFromFields()
		{
			// Names are upper-cased; a name with a special character is quoted, a plain one is not.
			Assert.Equal("'EUR/USD'", new SymbolName("eur/usd").Normalized);
			Assert.Equal("ABC", new SymbolName("'abc'").Normalized);
			Assert.Equal("EUR/USD", new SymbolName("'EUR/USD'").Decoded);
			Assert.Equal("'IBM'", new SymbolName("IBM").Encoded);
			Assert.Equal(new SymbolName("GC"), new SymbolName("GC"));

			// Expression symbols: "<symbol>.<field>", else the default field.
			string symbol, field;
			SymbolNameParser withField = new SymbolNameParser("HG.BBPRIME");
			withField.ExtractSymbolAndFieldName(out symbol, out field);
			Assert.Equal("HG", symbol);
			Assert.Equal("BBPRIME", field);

			SymbolNameParser withDefault = new SymbolNameParser("GC");
			withDefault.DefaultFieldName = "LAST";
			withDefault.ExtractSymbolAndFieldName(out symbol, out field);
			Assert.Equal("GC", symbol);
			Assert.Equal("LAST", field);

			// A trailing '!' belongs to the name; an operator ends it; a digit cannot start it.
			Assert.Equal("ES!.LAST", new SymbolNameParser("ES!.LAST+1").GetSymbolAndFieldName());
			Assert.Null(new SymbolNameParser("1ABC").GetSymbolName());
			Assert.Null(new SymbolNameParser("GC.").GetSymbolAndFieldName());
		}
	}
}
