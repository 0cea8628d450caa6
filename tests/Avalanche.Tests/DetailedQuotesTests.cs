/*
 * Drives the Detailed Quotes window through FuturesTestKit quotes. It opens a form from the
 * template, links it to a symbol, and reads the shown fields through its DataSource. The tests
 * cover formatting by value type, following live updates, switching symbols, layouts chosen by
 * instrument type, printing with no symbol, and dropping the retired bid/ask column from a saved
 * layout. The chart test uses a shared kit fixture, which loads real bars, and waits for them by
 * pumping messages.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DetailedQuotes;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class DetailedQuotesTests
	{
		/// <summary>
		/// Finds the shown field for a record field. First throws if the form does not show that
		/// field.
		/// </summary>
		private static DetailedQuotesField Field(DetailedQuotesForm form, RecordField field)
		{
			return form.DataSource.AddedFields.First(f => f.RecordField == field);
		}

		/// <summary>
		/// Sets up the message queue before the form is built, registers the form with the undo
		/// buffer, and then links the symbol. The tests read the fields only after this link.
		/// </summary>
		private static DetailedQuotesForm Open(FuturesTestKit kit, string symbol)
		{
			MessageQueuePoster.Init();
			DetailedQuotesForm form = (DetailedQuotesForm)DetailedQuotesTemplate.Instance.NewForm(kit);
			UndoBuffer.Get.AddTopObject(form);
			form.ReceiveSymbolLink(symbol);
			return form;
		}

		[Fact]
		public void TheLinkedSymbolsFieldsAreShownFormattedAndFollowItsUpdates()
		{
			FuturesTestKit kit = new FuturesTestKit();
			// Set gives the quote its starting values. Update, used later, changes a value after
			// the form is watching it.
			FuturesTestKit.Quote ibm = kit.Add("IBM").Set(StandardRecordFields.LAST, new Price(120.5)).Set(StandardRecordFields.NET_CHANGE, new Price(-1.25));
			DetailedQuotesForm form = Open(kit, "IBM");

			Assert.Equal("IBM", form.DataSource.CurrentSymbol);
			// A name the kit already knew, which no change reports.
			Assert.Equal("Detailed Quotes - IBM", form.Caption);
			// Prices are shown with two decimals, so 120.5 reads "120.50".
			Assert.Equal("120.50", Field(form, StandardRecordFields.LAST).RecordValueAsString);
			Assert.Equal(-1.25, Field(form, StandardRecordFields.NET_CHANGE).RecordValueAsDouble);
			// The form is already linked, so the update has to reach the field without the symbol
			// being linked again.
			ibm.Update(StandardRecordFields.LAST, new Price(121));
			Assert.Equal("121.00", Field(form, StandardRecordFields.LAST).RecordValueAsString);
			form.Dispose();
		}

		[Fact]
		public void TheGridRedrawsForANewSymbol()
		{
			FuturesTestKit kit = new FuturesTestKit();
			kit.Add("IBM").Set(StandardRecordFields.LAST, new Price(120.5));
			kit.Add("SPX").Set(StandardRecordFields.LAST, new Price(4500));
			DetailedQuotesForm form = Open(kit, "IBM");
			form.Show();
			// After Show, DoEvents handles the pending window messages before the control tree is
			// walked.
			System.Windows.Forms.Application.DoEvents();
			// The grid sits in the second panel of the SplitContainer that is the first child of
			// DetailQuoteDisplayControl. A change to that layout breaks this cast.
			DetailedQuotesGrid grid = (DetailedQuotesGrid)((System.Windows.Forms.SplitContainer)form.DetailQuoteDisplayControl.Controls[0]).Panel2.Controls[0];
			bool invalidated = false;
			// Any invalidation at all sets the flag, so the assertion only shows that linking SPX
			// caused a repaint.
			grid.Invalidated += (sender, e) => invalidated = true;

			form.ReceiveSymbolLink("SPX");
			Assert.True(invalidated);
			Assert.Equal("4500.00", Field(form, StandardRecordFields.LAST).RecordValueAsString);
			form.Dispose();
		}

		[Fact]
		public void ValuesAreShownByTypeAndALayoutIsPickedByInstrumentType()
		{
			FuturesTestKit kit = new FuturesTestKit();
			// Only these four fields are offered. LAST is given no value, to test how an undefined
			// price is shown.
			kit.Fields = new RecordField[] { StandardRecordFields.LAST, StandardRecordFields.VOLUME, StandardRecordFields.OPEN_INT, StandardRecordFields.SYMBOL };
			// VOLUME is set as a long and OPEN_INT as an int, and both are read back as text and
			// as a double.
			kit.Add("IBM").Set(StandardRecordFields.VOLUME, 1200L).Set(StandardRecordFields.OPEN_INT, 300);
			DetailedQuotesForm form = Open(kit, "IBM");

			// An undefined price is blank and no number.
			Assert.Equal("", Field(form, StandardRecordFields.LAST).RecordValueAsString);
			Assert.True(double.IsNaN(Field(form, StandardRecordFields.LAST).RecordValueAsDouble));
			Assert.Equal("1200", Field(form, StandardRecordFields.VOLUME).RecordValueAsString);
			// The int 300 is also available as a double.
			Assert.Equal(300, Field(form, StandardRecordFields.OPEN_INT).RecordValueAsDouble);

			// The options layout leads with the symbol, shown by its name; a type without a
			// layout of its own keeps the fields shown.
			form.DataSource.SetInstrumentTypeSpecificFields(PredefinedInstrumentTypeField.Options);
			// In the options layout, index 0 of the data source is SYMBOL, and its value is the
			// linked symbol's name.
			Assert.Equal(StandardRecordFields.SYMBOL, form.DataSource[0].RecordField);
			Assert.Equal("IBM", form.DataSource[0].RecordValueAsString);
			form.DataSource.SetInstrumentTypeSpecificFields(PredefinedInstrumentTypeField.Unknown);
			Assert.Equal(StandardRecordFields.SYMBOL, form.DataSource[0].RecordField);
			// With no symbol, SYMBOL's text is null, unlike the "" shown for an undefined price.
			form.DataSource.CurrentSymbol = null;
			Assert.Null(form.DataSource[0].RecordValueAsString);
			form.Dispose();
		}

		[Fact]
		public void AWindowWithoutASymbolPrintsItsFields()
		{
			MessageQueuePoster.Init();
			// No symbol is linked, so the print path has to cope with an empty window.
			DetailedQuotesForm form = (DetailedQuotesForm)DetailedQuotesTemplate.Instance.NewForm(new FuturesTestKit());
			// As the print manager runs it: the snapshot, then the pages.
			form.CreateSnapshot(new WSPrintFlags());
			form.BeginPrint(new WSPrintEventArgs());
			using (Bitmap page = new Bitmap(850, 1100))
			using (Graphics g = Graphics.FromImage(page))
			{
				// The 850x1100 bitmap is the page, and the first rectangle is a 650x900 print area
				// set in 100 pixels from the edges.
				WSPrintPageEventArgs e = new WSPrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
				form.PrintPage(e);
				// The fields fit on one page, so no further page is requested.
				Assert.False(e.HasMorePages);
			}
			form.DropSnapshot();
			form.Dispose();
		}

		[Fact]
		public void ASavedLayoutLosesTheRetiredBidAskColumnWherePositionsAreUnordered()
		{
			// Starts from the default collection and replaces only its futures layout, whose keys
			// are column positions.
			InstrumentTypeSpecificFieldCollection saved = InstrumentTypeSpecificFieldCollection.CreateDefault();
			// Reordered by the user: the bid/ask column is at the last position but saved first.
			saved.Futures = new Dictionary<int, string> { { 2, StandardRecordFields.BID_ASK.Name }, { 0, "Last" }, { 1, "Volume" } };
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, saved);
			stream.Position = 0;

			// The saved object still has three entries. Only the loaded copy loses the bid/ask
			// column, so the drop happens while the collection is read back.
			InstrumentTypeSpecificFieldCollection loaded = (InstrumentTypeSpecificFieldCollection)formatter.Deserialize(stream);
			Assert.Equal("Last", loaded.Futures[0]);
			Assert.Equal("Volume", loaded.Futures[1]);
			// The remaining columns keep positions 0 and 1, and the count falls from 3 to 2.
			Assert.Equal(2, loaded.Futures.Count);
		}
	}

	/// <summary>
	/// The tests in this collection share one kit fixture, which xUnit creates once and passes to
	/// the constructor. Its bars come from MarketData.txt.
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class DetailedQuotesChartTests
	{
		private readonly StandInFsKit myKit;

		public DetailedQuotesChartTests(StandInFsKit kit)
		{
			myKit = kit;
		}

		[Fact]
		public void ThePriceChartGetsTheClosesOfTheSymbolsBars()
		{
			MessageQueuePoster.Init();
			DetailedQuotesForm form = (DetailedQuotesForm)DetailedQuotesTemplate.Instance.NewForm(myKit.Kit);
			UndoBuffer.Get.AddTopObject(form);
			form.ReceiveSymbolLink("IBM");
			try
			{
				// As the chart paints it: no closes while the bars load, then the closes of all of
				// IBM's 64 days in MarketData.txt, fewer than the 100 the chart asks for.
				List<double> prices = null;
				// PumpUntil keeps processing messages until the lambda sees a non-empty list. The
				// last list it reads is left in prices.
				StandInFsKit.PumpUntil(() => (prices = form.DataSource.Symbol.GetPrices(100).ToList()).Count > 0);
				// GetPrices(100) returns every close there is when fewer than 100 exist, so the
				// count is 64.
				Assert.Equal(64, prices.Count);
				Assert.Equal(209.29, prices.Last());
			}
			finally
			{
				// The finally block disposes the form even when the bars never arrive or an
				// assertion fails.
				form.Dispose();
			}
		}
	}
}
