/*
 * Tests that drive the FS kit's searches, quote windows, records, option calculator, time and
 * sales, footprint window and fixed pages against servers of the StandInFsKit fixture, checking
 * the values they show for the data of MarketData.txt. Each test starts asynchronous requests and
 * calls StandInFsKit.PumpUntil with a condition until the replies have arrived, and only then
 * asserts. Private fields, methods and static members of the forms are reached by reflection,
 * through Field or direct GetMethod and GetField calls. The tests share one fixture through the
 * xUnit collection, so they run one after another, and a test that changes the kit's settings
 * restores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.FlashQuotes;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.OptionBoard;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.TimeAndSales;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.FixedPages;
using StandInServers;
using Xunit;
using Assert = Xunit.Assert;
using Record = DalleZo.Avalanche.RecordSuite.Record;

namespace Avalanche.Tests
{
	/// <summary>
	/// Windows of the FS kit's searches, quotes, history and news against the stand-in servers, on
	/// the data of MarketData.txt.
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class FsKitWindowsTests
	{
		/// <summary>
		/// The shared fixture whose Kit every test queries; a change to its settings is seen by the
		/// later tests of the collection.
		/// </summary>
		private readonly StandInFsKit myFs;

		public FsKitWindowsTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		/// <summary>
		/// Reads a non-public instance field by name; the lookup covers only fields declared on the
		/// object's runtime type, so GetField returns null for a private field of a base class and
		/// GetValue then throws.
		/// </summary>
		private static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		/// <summary>
		/// Waits only while the status is Downloading; any other status, errors included, ends the
		/// wait, so the asserts that follow are what detect a failed search.
		/// </summary>
		private static void Settle(StatusSource search)
		{
			StandInFsKit.PumpUntil(() => search.StatusCode != StatusCode.Downloading);
		}

		[Fact]
		public void SymbolChoiceFindsASymbolByNameAndTheCrudeOilFuturesByDescriptionAndByRoot()
		{
			// The searches below use 'D' with the description text crude and 'I' with the root CL;
			// both must reach the same two futures contracts.
			LiveSymbolSearch byName = myFs.Kit.GetSymbolSearchFor('I', "IBM", false);
			Settle(byName);
			Assert.Equal(new[] { "IBM" }, byName.Hits.Select(c => c.Symbol));

			foreach (LiveSymbolSearch search in new[] { myFs.Kit.GetSymbolSearchFor('D', "crude", false), myFs.Kit.GetSymbolSearchFor('I', "CL", false) })
			{
				Settle(search);
				// Single requires exactly one futures category among the hits; its contract list
				// is a second asynchronous request that must settle as well.
				SymbolCategory futures = search.Hits.Single(c => c.SymbolType.TypeCode == SymbolType.Future.TypeCode);
				LiveSymbolList contracts = futures.GetSymbols(true);
				Settle(contracts);
				Assert.Equal(new[] { "CLH27", "CLM27" }, contracts.Hits.Select(h => h.Symbol));
			}
		}

		// A symbol search service that finds nothing may answer an empty array, and its XML may
		// begin with a declaration; the search finishes either way.
		[Fact]
		public void ASymbolSearchFinishesOnAnEmptyReplyAndReadsAReplyWithAnXmlDeclaration()
		{
			Dictionary<string, Func<object[], object>> methods = new Dictionary<string, Func<object[], object>>();
			// The method answers an empty array only when the fourth parameter is "fs NONE", so
			// the empty result of the NONE search also shows the kit sends the text in that form;
			// any other search gets one item whose XML starts with a declaration.
			methods["query_category_items_by_symbolsearchtext"] = p => (string)p[3] == "fs NONE" ? new string[0] : new string[] {
				"<?xml version=\"1.0\"?><items><item quid=\"KO:equity\" desc=\"Coca-Cola\" symbol=\"KO\" exchange=\"NYSE\" type=\"equity\" source=\"NYSE\" match=\"1\"/></items>" };
			// Binding port 0 lets the system choose a free port, which is read and released at
			// once so the XML-RPC server can bind it.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			// The kit's own search settings are kept here and put back in finally, since the
			// fixture's kit serves the other tests.
			ServiceParameters saved = myFs.Kit.SymbolSearchParameters;
			using (new XmlRpcServer("127.0.0.1", new[] { port }, methods))
			{
				myFs.Kit.SymbolSearchParameters = new ServiceParameters("127.0.0.1", port, "demo", "demo");
				try
				{
					LiveSymbolSearch none = myFs.Kit.GetSymbolSearchFor('I', "NONE", false);
					LiveSymbolSearch ko = myFs.Kit.GetSymbolSearchFor('I', "KO", false);
					// Both searches are started before either is awaited, so the server handles
					// them side by side.
					Settle(none);
					Settle(ko);
					Assert.Empty(none.Hits);
					Assert.Equal(new[] { "KO" }, ko.Hits.Select(c => c.Symbol));
				}
				finally
				{
					myFs.Kit.SymbolSearchParameters = saved;
				}
			}
		}

		[Fact]
		public void FlashQuotesOfARootPairTheCallsAndPutsOfItsOptionsByStrike()
		{
			FlashQuotesForm form = new FlashQuotesForm(myFs.Kit, InstrumentInfoDownloader.Get(myFs.Kit, new SRootOrSymbolSet { Root = "CL" }));
			GridControl grid = Field<GridControl>(form, "myGrid");
			// The rows come before their prices, so the wait is for both strike rows and for the
			// call's last in the second row.
			StandInFsKit.PumpUntil(() => grid.Rows.Count == 2 && Cell(grid, 1, 4) == "4.28");
			// The underlyer, month, the call's bid, ask and last, the strike, the put's bid, ask and last.
			Assert.Equal(new[] { "CLM27", "May 2027", "7.08", "7.12", "7.10", "60", "3.63", "3.67", "3.65" },
				new[] { 0, 1, 2, 3, 4, 7, 8, 9, 10 }.Select(c => Cell(grid, 0, c)));
			// Column 7 holds the strike: the second row is the 65 strike.
			Assert.Equal("65", Cell(grid, 1, 7));
			form.Dispose();
		}

		private static string Cell(GridControl grid, int row, int column)
		{
			// Rows and columns carry their model objects in ExtId, so the cell text comes from the
			// row's instrument for the column's id rather than from what the grid has drawn.
			return ((IFlashQuotesInstrument)grid.Rows[row].ExtId).GetCellContentAsString(grid.Columns[column].ExtId);
		}

		[Fact]
		public void OptionBoardListsTheCallsAndPutsOfAFutureWithTheirPrices()
		{
			OptionBoardForm form = new OptionBoardForm(OptionBoardTemplate.Instance, myFs.Kit);
			form.Show();
			form.SetSearchExpression("CLM27");
			OBDisplayControl display = (OBDisplayControl)form.Controls.Find("OBDisplayControl", true)[0];
			// The first wait is for a full display with two rows, the second for the put's last of
			// the second row, which can arrive later.
			StandInFsKit.PumpUntil(() => display.DisplayState == EDisplayState.Full && display.Grid.GetPrintSnapshot().GetLength(0) == 2);
			StandInFsKit.PumpUntil(() => display.Grid.GetPrintSnapshot()[1, 8].Text == "5.83");

			Assert.Equal(new[] { "CLM27", "63.45" }, display.UnderlyerGrid.GetPrintSnapshot().Take(2).Select(c => c.Text));
			PrintCell[,] rows = display.Grid.GetPrintSnapshot();
			// Days to expiration, the call's last, the strike, the put's last.
			Assert.Equal(new[] { "154", "7.10", "60.00", "3.65" }, new[] { 0, 6, 7, 8 }.Select(c => rows[0, c].Text));
			// The option board writes strikes with two decimals, where the flash quotes show 65.
			Assert.Equal("65.00", rows[1, 7].Text);
			form.Dispose();
		}

		[Fact]
		public void VolumeOfAQuoteIsRead()
		{
			Record ibm = myFs.Kit.GetRecordFor(new SymbolName("IBM"));
			ibm.ReadField(StandardRecordFields.LAST);
			StandInFsKit.PumpUntil(() => ibm.StatusCode == StatusCode.Ok);
			// The field value is a boxed long, so the expected value needs the L suffix to compare
			// equal.
			Assert.Equal(4198010L, ibm.ReadField(StandardRecordFields.VOLUME));
			ibm.DecrementRefCount();
		}

		[Fact]
		public void AnOptionsYearIsReadFromTheExpirationDateInItsQualifiedName()
		{
			// The qualified name carries the expiration date (yyyyMMdd), in May 2027.
			Record option = myFs.Kit.GetRecordFor(new SymbolName("CLM27C60"));
			option.ReadField(StandardRecordFields.LAST);
			StandInFsKit.PumpUntil(() => option.StatusCode == StatusCode.Ok);
			// The year is a boxed int; comparing with a long would fail.
			Assert.Equal(2027, option.ReadField(StandardRecordFields.OPTION_YEAR));
			option.DecrementRefCount();
		}

		[Fact]
		public void OptionCalculatorFilledFromAnOptionSymbolComputesItsGreeks()
		{
			// The analytics manager is reached through a static Instance and needs the kit and the
			// Black-Scholes template before the dialog looks up the symbol.
			RecordAnalyticsManager.Instance.BaseKit = myFs.Kit;
			RecordAnalyticsManager.Instance.AddTemplateInstances(new ArrayList { new BlackScholesAnalyticsTemplate() });
			BlackScholesCalculatorDialog dialog = new BlackScholesCalculatorDialog();
			dialog.SetSymbol("CLM27C60");
			// Delta stays NaN until the calculator has its inputs, so its first real value ends
			// the wait.
			StandInFsKit.PumpUntil(() => !double.IsNaN(dialog.Output.Delta.SafeValue));
			// 7.10 paid for the 60 call on the future at 63.45, 154 days before expiration.
			Assert.Equal(0.3293, dialog.Output.ImpVol.SafeValue, 4);
			Assert.Equal(0.6383, dialog.Output.Delta.SafeValue, 4);
			// The previous settlement was a trading day back, one trading day more to expiry.
			BlackScholesInput input = Field<BlackScholesCalculator>(dialog, "myCalculator").Input;
			Assert.Equal(input.Option.DTE_TD.Value + 1, input.Option.OldSet_DTE_TD.Value);
			dialog.Dispose();
		}

		[Fact]
		public void TimeAndSalesListsTheBidsAsksAndTradesOfASymbol()
		{
			TimeAndSalesForm form = (TimeAndSalesForm)TimeAndSalesTemplate.Instance.NewForm(myFs.Kit);
			new TimeAndSalesForm.OnSetSymbol("IBM").Do(form);
			object symbol = Field<object>(form, "mySymbol");
			// GetTimeSeries is looked up on the field's runtime type and called by reflection.
			TimeSeries series = (TimeSeries)symbol.GetType().GetMethod("GetTimeSeries").Invoke(symbol, null);
			// Waits for an Ok status and at least one point at or before LastTime.
			StandInFsKit.PumpUntil(() => series.StatusCode == StatusCode.Ok && !series.GetSmallerOrEqualIterator(series.LastTime).IsAtHead());
			// The form's static field list; indices 4, 5 and 6 hold the entry's kind, price and
			// size, as the loop below reads them.
			TimeSeriesField[] fields = (TimeSeriesField[])typeof(TimeAndSalesForm).GetField("ourFields", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

			// The last minute's trade, with the ask and the bid just before it.
			TimeSeriesIterator it = series.GetSmallerOrEqualIterator(series.LastTime);
			// Walks back from the last point: the trade, then the ask, then the bid, stepping back
			// once after each row.
			foreach (object[] row in new[] { new object[] { BidAskSettleOrTrade.Trade, 209.29, 8155 },
				new object[] { BidAskSettleOrTrade.Ask, 209.31, 36 }, new object[] { BidAskSettleOrTrade.Bid, 209.27, 40 } })
			{
				Assert.Equal(row[0], it.ReadField(fields[4]));
				Assert.Equal((double)row[1], it.ReadDoubleField(fields[5]), 6);
				Assert.Equal(row[2], it.ReadIntField(fields[6]));
				it.Decrement();
			}
			series.DecrementRefCount();
			form.Dispose();
		}

		[Fact]
		public void FootprintKeepsTheChosenAggregationOnceItsRecordIsReady()
		{
			DalleZo.Footprint.FootprintWindow form = (DalleZo.Footprint.FootprintWindow)DalleZo.Footprint.FootprintTemplate.Instance.NewForm(myFs.Kit);
			BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			// The aggregation is set before the symbol, so the check shows that loading the record
			// does not replace it.
			typeof(DalleZo.Footprint.FootprintWindow).GetMethod("SetAggregationImpl", flags).Invoke(form,
				new object[] { DalleZo.Footprint.FootprintWindow.FootprintAggregation.Parse("5 ticks") });
			typeof(DalleZo.Footprint.FootprintWindow).GetMethod("SetSymbolImpl", flags).Invoke(form, new object[] { new SymbolName("IBM") });
			// Waits on the window's private flag that is set once its record is ready.
			StandInFsKit.PumpUntil(() => Field<bool>(form, "myIsRecordInitialized"));

			// "5 ticks" gives the window's footprint a tick interval of 5.
			Assert.Equal(5, Field<DalmeVex.Footprint>(form, "myFootprint").TickInterval);
			form.Dispose();
		}

		[Fact]
		public void FixedPagesOfferTheirServiceAndShowAPage()
		{
			FixedPagesDataSource pages = new FixedPagesDataSource(myFs.Kit);
			pages.Init();
			// The service list fills asynchronously after Init, so the wait is for its first
			// entry.
			StandInFsKit.PumpUntil(() => pages.Services.Length > 0);
			Assert.Equal(new[] { "WSN Fixed Pages" }, pages.Services);

			pages.SetServiceAndPageID("WSN", 101);
			StandInFsKit.PumpUntil(() => pages.CurrentStory != null);
			// The body is asked for as the page is shown; it comes with the story.
			((NewsFacet)myFs.Kit).GetNewsBodyFor(pages.CurrentStory);
			StandInFsKit.PumpUntil(() => pages.CurrentStory.Body != null);
			// The page's text, converted to an HTML body, must contain one contract's row with its
			// spacing as written.
			Assert.Contains("CLH27     65.11   68.54   65.11   68.03   162852", FpParser.ConvertToHtmlBody(pages.CurrentStory.Body.Text));
			pages.Dispose();
		}
	}
}
