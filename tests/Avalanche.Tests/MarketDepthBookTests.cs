/*
 * Checks how MDLevel2DataSource turns an IMarketDepth book into rows. Rows builds a book of Quote
 * objects behind a DepthKit, reaches a level 2 source through MDDataSource and a level 1 quote
 * source for "ES", and forces one throttle tick by reflection to capture the first bids, asks and
 * maximum size sent. Other tests use the StandInFsKit fixture to check the form's book against a
 * quote and hidden columns carried to a new tab through the default properties. They also check
 * that an empty level 1 grid prints nothing and that CommonTimerTicker keeps ticking after one
 * timer's handler throws.
 */
using System;
using System.Globalization;
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.MarketDepth;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;
using StandInServers;
using Xunit;

namespace Avalanche.Tests
{
	[Collection("Stand-in FS kit")]
	public class MarketDepthBookTests
	{
		private readonly StandInFsKit myFs;

		public MarketDepthBookTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		/// <summary>
		/// Fixed quote data: a constant time, no changes, and every flag false except IsOpen.
		/// </summary>
		private class Quote : IMarketDepthData
		{
			private string myMM;
			private double myPrice;
			private long mySize;

			public Quote(string mm, double price, long size)
			{
				myMM = mm;
				myPrice = price;
				mySize = size;
			}

			public string GetMMID() { return myMM; }
			public string GetDisplayMMID() { return myMM; }
			public Price GetPrice() { return new Price(myPrice); }
			public long GetSize() { return mySize; }
			public DateTime GetTime() { return new DateTime(2024, 1, 2, 10, 0, 0); }
			public char GetBaseCode() { return ' '; }
			public int GetPriceChange() { return 0; }
			public int GetSizeChange() { return 0; }
			public bool IsOMDF() { return false; }
			public bool IsUQDF() { return false; }
			public bool IsPrimary() { return false; }
			public bool IsOpen() { return true; }
			public bool IsNonParticipant() { return false; }
			public bool IsLQ() { return false; }
		}

		/// <summary>
		/// The update event drops its subscribers, so rows go out only when the throttle tick is
		/// forced.
		/// </summary>
		private class Book : RefCountedStatusSource, IMarketDepth
		{
			public Quote[] Bids;
			public Quote[] Asks;
			public bool OrderBook;

			protected override void dispose() { }
			public int GetBidCount() { return Bids.Length; }
			public int GetAskCount() { return Asks.Length; }
			public IMarketDepthData GetBidData(int idx) { return Bids[idx]; }
			public IMarketDepthData GetAskData(int idx) { return Asks[idx]; }
			public int GetTSCount() { return 0; }
			public IMarketDepthTSData GetTSData(int idx) { return null; }
			public SymbolName Symbol { get { return new SymbolName("ES"); } }
			public bool IsOrderBook() { return OrderBook; }
			public event MarketDepthUpdated MarketDepthUpdatedEvent { add { } remove { } }
		}

		/// <summary>
		/// Returns the same Book whatever the symbol.
		/// </summary>
		private class DepthKit : Kit, MarketDepthFacet
		{
			public Book Book;
			public string KitPrefix { get { return ""; } }
			public IMarketDepth GetMarketDepthFor(SymbolName symbol) { return Book; }
			public void Dispose() { }
		}

		/// <summary>
		/// Subscribes a level 2 source to the book and returns the first rows it sends to its
		/// subscribers.
		/// </summary>
		private static MDRow[][] Rows(bool orderBook, out long maxSize)
		{
			Book book = new Book();
			book.OrderBook = orderBook;
			// Two bids share 10.5 (B with 50 and C with 80), and D has size 0; two asks share 11.0
			// (E with 10 and G with 30).
			book.Bids = new Quote[] { new Quote("A", 10.0, 100), new Quote("B", 10.5, 50),
				new Quote("C", 10.5, 80), new Quote("D", 9.5, 0) };
			book.Asks = new Quote[] { new Quote("E", 11.0, 10), new Quote("F", 10.75, 20),
				new Quote("G", 11.0, 30) };
			MDDataSource data = new MDDataSource(new DepthKit { Book = book });
			MDLevel2DataSource level2 = data.CreateLevel2DataSource(new MDLevel1QuoteDataSource(data, "ES"));

			MDRow[][] result = null;
			long max = 0;
			level2.MDRowsUpdated += delegate(MDRow[] bids, MDRow[] asks, long maxSizeSent)
			{
				// Only the first update is kept; later ones are ignored.
				if (result == null)
				{
					result = new MDRow[][] { bids, asks };
					max = maxSizeSent;
				}
			};
			// The rows go out on the throttle timer's next tick, which is run here at once.
			typeof(MDLevel2DataSource).GetMethod("OnThrottleTimerTick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(level2, new object[] { null, EventArgs.Empty });
			// Releases the level 2 source's reference once the rows are captured.
			level2.DecrementRefCount();
			Assert.NotNull(result);
			maxSize = max;
			return result;
		}

		private static string Describe(MDRow[] rows)
		{
			string[] parts = new string[rows.Length];
			for (int i = 0; i < rows.Length; i++)
				parts[i] = rows[i].MM + "@" + ((double)rows[i].Price).ToString(CultureInfo.InvariantCulture) + "x" + rows[i].Size;
			return string.Join(" ", parts);
		}

		[Fact]
		public void LevelsAreOrderedBestFirstAndOrderBooksMergeEqualPrices()
		{
			long maxSize;
			// Bids from the highest price, asks from the lowest; at one price the larger size comes
			// first. Rows without size are dropped.
			MDRow[][] rows = Rows(false, out maxSize);
			// C comes before B because at the same price the larger size leads; D has no size and
			// is missing; the maximum 100 is A's size.
			Assert.Equal("C@10.5x80 B@10.5x50 A@10x100", Describe(rows[0]));
			Assert.Equal("F@10.75x20 G@11x30 E@11x10", Describe(rows[1]));
			Assert.Equal(100, maxSize);

			// An order book shows one row a price level: sizes are added up, the level number
			// replaces the market maker, and the largest level sets the maximum.
			rows = Rows(true, out maxSize);
			// The 10.5 level adds 80 + 50 = 130, and levels are numbered from 1 in place of the
			// market maker.
			Assert.Equal("1@10.5x130 2@10x100", Describe(rows[0]));
			// The 11.0 asks add 30 + 10 = 40.
			Assert.Equal("1@10.75x20 2@11x40", Describe(rows[1]));
			Assert.Equal(130, maxSize);
		}

		[Fact]
		public void TheFsKitsBookIsTheBestBidAndAskOfTheQuote()
		{
			MarketDepthForm form = (MarketDepthForm)MarketDepthTemplate.Instance.NewForm(myFs.Kit);
			form.SetSymbol("SPX");
			// Reads the active page's private level 2 source by reflection to subscribe to its
			// rows.
			MDLevel2DataSource level2 = (MDLevel2DataSource)typeof(PageData).GetField("myLevel2DataSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.ActivePage);
			MDRow[][] rows = null;
			level2.MDRowsUpdated += delegate(MDRow[] bids, MDRow[] asks, long maxSizeSent)
			{
				// Skips updates without bids, which come before the kit's data has arrived.
				if (bids.Length > 0)
					rows = new MDRow[][] { bids, asks };
			};
			StandInFsKit.PumpUntil(() => rows != null);
			MarketData.Symbol spx = myFs.Data.Find("SPX");
			// The kit's integer price divided by 100 gives the shown price; 12345 would show as
			// 123.45.
			Func<int, int, string> level = (price, size) => spx.Root.Exchange + "@" + (price / 100.0).ToString(CultureInfo.InvariantCulture) + "x" + size;
			Assert.Equal(level(spx.Bid, spx.BidSize), Describe(rows[0]));
			Assert.Equal(level(spx.Ask, spx.AskSize), Describe(rows[1]));
			form.Dispose();
		}

		[Fact]
		public void ANewTabKeepsTheColumnsHiddenInTheSettingsMadeTheDefault()
		{
			MarketDepthProperties defaults = MarketDepthTemplate.DefaultProperties;
			MarketDepthForm form = (MarketDepthForm)MarketDepthTemplate.Instance.NewForm(myFs.Kit);
			try
			{
				// The user hides the Time column, takes these settings for new tabs and opens one.
				PageData first = form.ActivePage;
				// Column 3 is the Time column.
				new HideColumnAction(form, 3).PerformUserAction();
				// Makes the first page's current properties the default for new tabs.
				new MarketDepthTemplate.ChangeDefaultPropertiesForNewTabs(first.Properties).PerformUserAction();
				new CreateNewTabPageAction(form).PerformUserAction();
				Assert.NotSame(first, form.ActivePage);
				Assert.False(form.ActivePage.DisplayControl.L2BidHeader.IsColumnVisible(3));
				// Only the hidden column stays hidden; its neighbour is still shown.
				Assert.True(form.ActivePage.DisplayControl.L2BidHeader.IsColumnVisible(2));
			}
			finally
			{
				// Restores the static defaults captured before the test.
				MarketDepthTemplate.DefaultProperties = defaults;
				form.Dispose();
			}
		}

		[Fact]
		public void AShownLevel1GridWithNoSourcePrintsNoCells()
		{
			using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
			{
				MDDisplayControl display = new MDDisplayControl();
				form.Controls.Add(display);
				form.Show();
				Assert.Empty(display.L1QuoteGrid.GetPrintSnapshot());
			}
		}

		[Fact]
		public void AThrottleTimerStillTicksAfterAnotherTimersHandlerThrew()
		{
			// Only this thread's ticks count: the shared ticker may also run on a thread that pumps.
			System.Threading.Thread me = System.Threading.Thread.CurrentThread;
			int ticks = 0;
			CommonTimer failing = new CommonTimer(1, delegate { if (System.Threading.Thread.CurrentThread == me) throw new InvalidOperationException(); });
			CommonTimer throttle = new CommonTimer(1, delegate { if (System.Threading.Thread.CurrentThread == me) ticks++; });
			failing.Start();
			throttle.Start();
			MethodInfo tick = typeof(CommonTimerTicker).GetMethod("Timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
			System.Threading.Thread.Sleep(5);
			// Invoke through reflection wraps the handler's exception in a
			// TargetInvocationException.
			Assert.Throws<TargetInvocationException>(() => tick.Invoke(CommonTimerTicker.Instance, new object[] { null, EventArgs.Empty }));
			failing.Stop();
			// Resets the count so only the tick after the failing timer was stopped is counted,
			// and exactly one is expected.
			ticks = 0;
			System.Threading.Thread.Sleep(5);
			tick.Invoke(CommonTimerTicker.Instance, new object[] { null, EventArgs.Empty });
			throttle.Stop();
			Assert.Equal(1, ticks);
		}
	}
}
