/*
 * Tests for reading external data: a text reader that splits a file into rows of fields, the date,
 * time and price parsers, the parser that turns a linked CSV into records sorted by date, the
 * factory that picks a file's separator, and the time iterators of economic series. Each test
 * writes its input files into a fresh folder under the temp path. The constructor creates that
 * folder and Dispose deletes it with its contents. xUnit makes a new instance for each test, so
 * each test gets its own folder and files of the same name do not clash.
 */
using System;
using System.IO;
using System.Text;
using DalleZo.Avalanche;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;
using Record = DalleZo.Avalanche.RecordSuite.Record;

namespace Avalanche.Tests
{
	public class ExtDataReaderTests : IDisposable
	{
		/// <summary>
		/// A GUID in the name keeps the folders of parallel or earlier runs apart; the "N" format
		/// writes its 32 hex digits without hyphens.
		/// </summary>
		private readonly string myFolder = Path.Combine(Path.GetTempPath(), "ExtDataReaderTests-" + Guid.NewGuid().ToString("N"));

		public ExtDataReaderTests()
		{
			Directory.CreateDirectory(myFolder);
		}

		public void Dispose()
		{
			// The recursive delete also removes every file the test wrote; xUnit calls Dispose
			// after each test.
			Directory.Delete(myFolder, true);
		}

		/// <summary>
		/// Writes the text under the test folder, replacing any file of the same name, and returns
		/// the full path so it can go straight into a reader or a link.
		/// </summary>
		private string write(string name, string text)
		{
			string path = Path.Combine(myFolder, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void TextReaderSplitsLinesAndFindsSeparators()
		{
			// The spaces around the first line and the empty line between the rows exercise
			// trimming and blank lines; the trailing newline adds no row, as the count of two
			// shows.
			string path = write("prices.dat", "  a;b;c  \n\n1;2\n");
			ExtDataReader_Text reader = new ExtDataReader_Text(path, ';', true);
			Assert.Equal(2, reader.Rows.Length);
			Assert.Equal(new[] { "a", "b", "c" }, reader.Rows[0].ReadAsStringArray());
			// Blank lines keep their row number, so the second row is row 2.
			Assert.Equal(2, reader.Rows[1].RowIndex);
			Assert.Equal(0, reader.MinRowIndex);
			Assert.Equal(2, reader.MaxRowIndex);
			// MaxColIndex is zero-based: the three fields a, b and c give 2.
			Assert.Equal(2, reader.MaxColIndex);

			// A file of more lines than 65536 keeps a row of its own for each line.
			string longFile = write("long.dat", "a;b\n" + new StringBuilder().Insert(0, "1;2\n", 70000));
			ExtDataReader_Text longReader = new ExtDataReader_Text(longFile, ';', true);
			Assert.Equal(70001, longReader.Rows.Length);
			Assert.Equal(70000, longReader.Rows[70000].RowIndex);
			Assert.Equal(70000, longReader.MaxRowIndex);

			// After a leading blank line the text holds one ';' and one ','; the comma is the
			// separator found for this input.
			Assert.Equal(',', ExtDataReader_Text.DiscoverSeparator(write("mixed.dat", "\na;b,c\n")));

			// With tabs, empty fields at the edges keep their columns.
			ExtDataReader_Text tabs = new ExtDataReader_Text(write("tabs.txt", "\t10\t\n"), '\t', true);
			Assert.Equal(new[] { "", "10", "" }, tabs.Rows[0].ReadAsStringArray());
		}

		[Fact]
		public void DateParsersReadEachOrderAndDayNumbers()
		{
			// Find returns the same shared instance that All holds, which Assert.Same checks, not
			// a new parser.
			DateParser mdy = DateParser.Find("Month/Day/Year");
			Assert.Same(DateParser.All[0], mdy);
			Assert.Equal(new Date(2020, 1, 2), mdy.Parse("1/2/2020"));
			// Surrounding spaces, leading zeros, '-' as the separator and a two-digit year still
			// read as 2 January 2020.
			Assert.Equal(new Date(2020, 1, 2), mdy.Parse(" 01-02-20 "));
			Assert.Equal(new Date(2019, 12, 31), DateParser.Find("Day.Month.Year").Parse("31.12.2019"));
			Assert.Equal(new Date(2019, 12, 31), DateParser.Find("Year Month Day").Parse("2019/12/31"));
			// In month-first order 31 is no valid month, so parsing throws FormatException rather
			// than swapping the fields.
			Assert.Throws<FormatException>(() => mdy.Parse("31/12/2019"));

			// Excel's day numbers count from 1899-12-30; fractions of a day are dropped.
			DateParser excel = DateParser.All[4];
			// Day 43831 counted from 1899-12-30 is 2020-01-01; the .75 is dropped.
			Assert.Equal(new Date(2020, 1, 1), excel.Parse("43831.75"));
			// All[3] reads day 1 as 1904-01-01, so it counts from a different base than the Excel
			// parser.
			Assert.Equal(new Date(1904, 1, 1), DateParser.All[3].Parse("1"));
			Assert.Throws<FormatException>(() => excel.Parse("x"));
			// An unknown name gives null rather than an exception, so a caller must check the
			// result.
			Assert.Null(DateParser.Find("Weeks"));
		}

		[Fact]
		public void TimeParserReadsClockTimesAndDayFractions()
		{
			// Text without a colon is a fraction of a day: 0.5 of 24 hours is 12:00 and 0.75 is
			// 18:00.
			Assert.Equal(new TimeSpan(12, 0, 0), TimeParser.Parse("0.5"));
			Assert.Equal(new TimeSpan(18, 0, 0), TimeParser.Parse("0.75"));
			Assert.Equal(new TimeSpan(9, 30, 0), TimeParser.Parse("9:30"));
			// PM adds twelve hours to 1:05:09, giving 13:05:09; hour 12 works the other way, 12 AM
			// being hour 0 and 12 PM hour 12.
			Assert.Equal(new TimeSpan(13, 5, 9), TimeParser.Parse("1:05:09 PM"));
			Assert.Equal(new TimeSpan(0, 15, 0), TimeParser.Parse("12:15 AM"));
			Assert.Equal(new TimeSpan(12, 15, 0), TimeParser.Parse("12:15 PM"));
			// Hour 24, minute 61, trailing words and a missing hour are each rejected with
			// FormatException.
			Assert.Throws<FormatException>(() => TimeParser.Parse("24:00"));
			Assert.Throws<FormatException>(() => TimeParser.Parse("10:61"));
			Assert.Throws<FormatException>(() => TimeParser.Parse("10:30 later"));
			Assert.Throws<FormatException>(() => TimeParser.Parse(":30"));
			// The day part of the span is dropped, so 1 day 2:03:04 prints as 02:03:04; the flag
			// decides whether seconds are written.
			Assert.Equal("02:03:04", TimeParser.ToTimeOfDayString(new TimeSpan(1, 2, 3, 4), true));
			Assert.Equal("02:03", TimeParser.ToTimeOfDayString(new TimeSpan(2, 3, 4), false));
		}

		[Fact]
		public void PriceParsersReadDecimalsAndFractions()
		{
			Assert.Equal(12.34, SimplifiedPriceParser.dec_2.Parse("12.34").AsDouble, 6);
			// In 32nds, 101'16 is 101 + 16/32 = 101.5.
			Assert.Equal(101.5, SimplifiedPriceParser.sf_32nds.Parse("101'16").AsDouble, 6);
			// The digit after the point counts halves of a 32nd: 16.1 gives 16.5/32, so the price
			// is 101.515625.
			Assert.Equal(101 + 16.5 / 32, SimplifiedPriceParser.df_32_halfs.Parse("101'16.1").AsDouble, 6);
			Assert.True(SimplifiedPriceParser.dec_2.Parse("null").IsUndefined());
			// Text that is no price reads as an undefined price, not an error.
			Assert.True(SimplifiedPriceParser.fmt_dec.Parse("12x4").IsUndefined());

			// Unknown names fall back: parsing to formatted decimals, display to two decimals.
			Assert.Same(SimplifiedPriceParser.fmt_dec, SimplifiedPriceParser.FindParsing("Dec 2"));
			// The upper-case name "32NDS" still finds sf_32nds.
			Assert.Same(SimplifiedPriceParser.sf_32nds, SimplifiedPriceParser.FindParsing("32NDS"));
			Assert.Same(SimplifiedPriceParser.dec_2, SimplifiedPriceParser.FindDisplay(null));
		}

		[Fact]
		public void ParserReadsDailyCsvIntoSortedRecords()
		{
			// The leading // line, the blank line and the empty fields of the last row test
			// comments, blank rows and missing values; the file lists 3 January before 2 January.
			string path = write("daily.csv",
				"// exported prices\n" +
				"Date,Open,High,Low,Close,Volume,OpenInt\n" +
				"01/03/2020,10.5,11,10,10.75,1200,345\n" +
				"\n" +
				"01/02/2020,,,,10.5,\n");
			ExtDataSymbol symbol = new ExtDataSymbol();
			symbol.Name = "DAILY";
			// The first link found for the file supplies its path and separator.
			symbol.Link = ExtDataReaderFactory.GetDataLinksForFile(path)[0];

			ExtDataRecordCollection records = ExtDataParser.Parse(symbol);

			// Only the two dated rows become records, sorted ascending by date whatever their
			// order in the file.
			Assert.Equal(2, records.Count);
			Assert.Equal(new Date(2020, 1, 2), records[0].GetDate());
			Assert.Equal(new Date(2020, 1, 3), records[1].GetDate());
			// A row with only a close gets open, high and low from it.
			Assert.Equal(10.5, records[0].GetDoubleValue(ExtDataColumn.Open), 6);
			Assert.Equal(10.5, records[0].GetDoubleValue(ExtDataColumn.High), 6);
			Assert.Equal(10.5, records[0].GetDoubleValue(ExtDataColumn.Low), 6);
			// The empty volume field reads as undefined, not as zero.
			Assert.True(Value.IsUndefined(records[0].GetLongValue(ExtDataColumn.Volume)));
			Assert.Equal(10.75, records[1].GetDoubleValue(ExtDataColumn.Close), 6);
			Assert.Equal(1200, records[1].GetLongValue(ExtDataColumn.Volume));

			// The kit's record of that day, as a forward curve at a past date asks for it.
			MessageQueuePoster.Init();
			// The symbol is added to the shared repository so the kit can find DAILY by name.
			ExtDataSymbolRepository.Instance.Add(symbol);
			Record day = new ExtDataKit().GetHistoricRecordFor(new SymbolName("DAILY"), new DateTime(2020, 1, 3), Aggregation.Daily, false);
			try
			{
				// The record is filled asynchronously, so the test pumps until LAST is no longer
				// NaN before reading the other fields.
				StandInFsKit.PumpUntil(() => !double.IsNaN((double)day.ReadField(StandardRecordFields.LAST)));
				Assert.Equal(1200L, day.ReadField(StandardRecordFields.VOLUME));
				// Assert.Equal compares boxed values here, so volume must be given as a long and
				// open interest as an int.
				Assert.Equal(345, day.ReadField(StandardRecordFields.OPEN_INT));
			}
			finally
			{
				// The finally block releases the record and removes DAILY from the shared
				// repository even when an assert fails.
				day.DecrementRefCount();
				ExtDataSymbolRepository.Instance.Delete("DAILY");
			}
		}

		[Fact]
		public void ParserRejectsBadRowsAndMissingSources()
		{
			ExtDataSymbol symbol = new ExtDataSymbol();
			symbol.Link = new ExtDataLink(write("bad.csv", "Date,Close\nnot a date,10\n"), ',');
			// A row whose date cannot be read fails the whole parse rather than being skipped.
			Assert.Throws<FormatException>(() => ExtDataParser.Parse(symbol));

			symbol.Link = new ExtDataLink(write("negative.csv", "Date,Close,Volume\n01/02/2020,10,-5\n"), ',');
			// A negative volume is rejected the same way.
			Assert.Throws<FormatException>(() => ExtDataParser.Parse(symbol));

			symbol.Link = new ExtDataLink(Path.Combine(myFolder, "missing.csv"), ',');
			// Assert.Throws matches the exact type, so the parse throws IOException itself and not
			// a derived type such as FileNotFoundException.
			Assert.Throws<IOException>(() => ExtDataParser.Parse(symbol));

			symbol.Options.DateFormat = "no such format";
			// The link still names the missing file, yet FormatException comes out, so the date
			// format is checked before the file is read.
			Assert.Throws<FormatException>(() => ExtDataParser.Parse(symbol));
		}

		[Fact]
		public void LinksForFilesPickTheirSeparators()
		{
			string path = write("prices.dat", "a;b;c\n");
			// For .dat the content decides the separator, while .CSV in any case gives ',' and
			// .txt gives a tab whatever the text holds.
			Assert.Equal(';', ExtDataReaderFactory.GetDataLinksForFile(path)[0].Separator);
			Assert.Equal(',', ExtDataReaderFactory.GetDataLinksForFile(write("x.CSV", "a;b\n"))[0].Separator);
			Assert.Equal('\t', ExtDataReaderFactory.GetDataLinksForFile(write("x.txt", "a,b\n"))[0].Separator);
			// A file without a separator and a missing file both give an empty list rather than an
			// exception.
			Assert.Empty(ExtDataReaderFactory.GetDataLinksForFile(write("single.dat", "abc\n")));
			Assert.Empty(ExtDataReaderFactory.GetDataLinksForFile(Path.Combine(myFolder, "none.csv")));
		}

		[Fact]
		public void EconomicSeriesStepWeeksByDaysAndHalfYearsByMonths()
		{
			DateTime start = new DateTime(2020, 1, 6);
			TimeIterator weeks = ZEDataTimeIteratorFactory.Create(Aggregation.Weekly, start, null);
			weeks.Increment();
			// A weekly step adds seven days: 6 January becomes 13 January.
			Assert.Equal(new DateTime(2020, 1, 13), weeks.Time);

			TimeIterator halfYears = ZEDataTimeIteratorFactory.Create(Aggregation.Semiannually, start, null);
			halfYears.Increment();
			// A semiannual step adds six months and keeps the day: 6 January becomes 6 July.
			Assert.Equal(new DateTime(2020, 7, 6), halfYears.Time);
		}
	}
}
