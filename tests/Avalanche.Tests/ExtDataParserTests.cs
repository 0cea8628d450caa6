using System;
using System.IO;
using DalleZo.Avalanche;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class ExtDataParserTests : IDisposable
	{
		private readonly string myFolder = Path.Combine(Path.GetTempPath(), "ExtDataParserTests-" + Guid.NewGuid().ToString("N"));

		public ExtDataParserTests()
		{
			Directory.CreateDirectory(myFolder);
		}

		public void Dispose()
		{
			Directory.Delete(myFolder, true);
		}

		private string write(string name, string text)
		{
			string path = Path.Combine(myFolder, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void ParserReadsDailyCsvIntoSortedRecords()
		{
			string path = write("daily.csv",
				"// exported prices\n" +
				"Date,Open,High,Low,Close,Volume\n" +
				"01/03/2020,10.5,11,10,10.75,1200\n" +
				"\n" +
				"01/02/2020,,,,10.5,\n");
			ExtDataSymbol symbol = new ExtDataSymbol();
			symbol.Name = "DAILY";
			symbol.Link = ExtDataReaderFactory.GetDataLinksForFile(path)[0];

			ExtDataRecordCollection records = ExtDataParser.Parse(symbol);

			Assert.Equal(2, records.Count);
			Assert.Equal(new Date(2020, 1, 2), records[0].GetDate());
			Assert.Equal(new Date(2020, 1, 3), records[1].GetDate());
			// A row with only a close gets open, high and low from it.
			Assert.Equal(10.5, records[0].GetDoubleValue(ExtDataColumn.Open), 6);
			Assert.Equal(10.5, records[0].GetDoubleValue(ExtDataColumn.High), 6);
			Assert.Equal(10.5, records[0].GetDoubleValue(ExtDataColumn.Low), 6);
			Assert.True(Value.IsUndefined(records[0].GetLongValue(ExtDataColumn.Volume)));
			Assert.Equal(10.75, records[1].GetDoubleValue(ExtDataColumn.Close), 6);
			Assert.Equal(1200, records[1].GetLongValue(ExtDataColumn.Volume));
		}

		[Fact]
		public void ParserRejectsBadRowsAndMissingSources()
		{
			ExtDataSymbol symbol = new ExtDataSymbol();
			symbol.Link = new ExtDataLink(write("bad.csv", "Date,Close\nnot a date,10\n"), ',');
			Assert.Throws<FormatException>(() => ExtDataParser.Parse(symbol));

			symbol.Link = new ExtDataLink(write("negative.csv", "Date,Close,Volume\n01/02/2020,10,-5\n"), ',');
			Assert.Throws<FormatException>(() => ExtDataParser.Parse(symbol));

			symbol.Link = new ExtDataLink(Path.Combine(myFolder, "missing.csv"), ',');
			Assert.Throws<IOException>(() => ExtDataParser.Parse(symbol));

			symbol.Options.DateFormat = "no such format";
			Assert.Throws<FormatException>(() => ExtDataParser.Parse(symbol));
		}

		[Fact]
		public void LinksForFilesPickTheirSeparators()
		{
			string path = write("prices.dat", "a;b;c\n");
			Assert.Equal(';', ExtDataReaderFactory.GetDataLinksForFile(path)[0].Separator);
			Assert.Equal(',', ExtDataReaderFactory.GetDataLinksForFile(write("x.CSV", "a;b\n"))[0].Separator);
			Assert.Equal('\t', ExtDataReaderFactory.GetDataLinksForFile(write("x.txt", "a,b\n"))[0].Separator);
			Assert.Empty(ExtDataReaderFactory.GetDataLinksForFile(write("single.dat", "abc\n")));
			Assert.Empty(ExtDataReaderFactory.GetDataLinksForFile(Path.Combine(myFolder, "none.csv")));
		}
	}
}
