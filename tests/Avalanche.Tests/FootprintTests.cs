using System;
using DalmeVex;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class FootprintTests
	{
		private static Trade trade(int second, float price, int size, float bid, float ask)
		{
			Trade t = new Trade();
			t.TimeStamp = new DateTime(2010, 6, 5, 10, 0, second);
			t.TradePrice = price;
			t.TradeQuantity = size;
			t.BidPrice = bid;
			t.AskPrice = ask;
			return t;
		}

		[Fact]
		public void TradesAreSplitIntoBidAndAskVolumeByPriceAndColumn()
		{
			Footprint footprint = new Footprint(0.25f, Footprint.enumFootprintType.Tick, 2);
			footprint.AddTrade(trade(1, 100.00f, 5, 100.00f, 100.25f));   // at the bid
			footprint.AddTrade(trade(2, 100.25f, 3, 100.00f, 100.25f));   // at the ask
			footprint.AddTrade(trade(3, 100.25f, 2, 100.00f, 100.75f));   // nearer the bid
			FootprintUpdate update = footprint.AddTrade(trade(4, 100.50f, 4, 100.25f, 100.75f));   // midpoint counts as ask

			TotalsByPrice at100 = footprint.GetTotalsByPrice(100.00f);
			Assert.Equal(5, at100.BidTotal);
			Assert.Equal(0, at100.AskTotal);
			TotalsByPrice at10025 = footprint.GetTotalsByPrice(100.25f);
			Assert.Equal(2, at10025.BidTotal);
			Assert.Equal(3, at10025.AskTotal);
			Assert.Equal(4, footprint.GetTotalsByPrice(100.50f).AskTotal);
			// Ask volume 7 less bid volume 7.
			Assert.Equal(0, footprint.LantaVik);
			Assert.NotNull(update.Footprint);
			Assert.Equal(0, footprint.Series);

			// A reversal of two ticks starts a new column.
			footprint.AddTrade(trade(5, 100.00f, 1, 100.00f, 100.25f));
			Assert.Equal(1, footprint.Series);
			// Rebuilding from the stored trades with a wider reversal keeps the per-price totals
			// but no longer starts a column.
			footprint.SetFootprintType(Footprint.enumFootprintType.Tick, 3);
			Assert.Equal(6, footprint.GetTotalsByPrice(100.00f).BidTotal);
			Assert.Equal(3, footprint.GetTotalsByPrice(100.25f).AskTotal);
			Assert.Equal(0, footprint.Series);
			// The delta bars are by minute from the first trade: all five trades fall in one.
			Assert.Single(footprint.GetHistory(1));
		}

		[Fact]
		public void LowAndHighPriceAreTheTradedRangeAlsoAfterClear()
		{
			Footprint footprint = new Footprint(0.25f, Footprint.enumFootprintType.Tick, 2);
			footprint.AddTrade(trade(1, 100.25f, 5, 100.00f, 100.25f));
			footprint.AddTrade(trade(2, 100.00f, 3, 100.00f, 100.25f));
			footprint.AddTrade(trade(3, 100.50f, 2, 100.25f, 100.50f));
			Assert.Equal(100.00f, footprint.LowPrice);
			Assert.Equal(100.50f, footprint.HighPrice);
			footprint.Clear();
			footprint.AddTrade(trade(4, 99.75f, 1, 99.75f, 100.00f));
			Assert.Equal(99.75f, footprint.LowPrice);
		}
	}
}
