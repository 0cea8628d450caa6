/*
 * FootprintUpdate bundles what AddTrade returns; FootprintColumn holds one series' per-price cells
 * in SeriesList, keyed by rounded price, plus column-wide totals.
 */
using System;
using System.Collections;

namespace DalmeVex
{
	public struct FootprintUpdate
	{
		public FootprintItem Footprint;
		public BattlePriceStatus BattlePrice;
		public long LantaVik; 
	}

	public class FootprintColumn
	{
		public SortedList SeriesList;
		public DateTime TimeStamp;
		public bool IsUpwardSeries=false;
		public int Delta = 0;
		public long Volume = 0;
		public long BidTotal = 0;
		public long AskTotal = 0;
		public long BidStrike = 0;
		public long AskStrike = 0;
	}
}
