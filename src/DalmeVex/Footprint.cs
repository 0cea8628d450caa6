/*
 * Builds footprint data from trades: each trade is classified as bid or ask, stored in arrival
 * order in CategorizedTrades, then applied by IncrementSeries. That pass groups trades into
 * columns, by runs of tick movement or by fixed minute intervals. It also updates per-price cells,
 * per-price totals across columns, the last bid and ask price runs, and one-minute bars of
 * lantaVik, the running ask-minus-bid volume. SetFootprintType and Load rebuild all derived data
 * by replaying the stored list. Every IncrementSeries call runs under the lock on
 * CategorizedTrades.SyncRoot.
 */
using System;
using System.Collections;
using System.IO;

namespace DalmeVex
{
	/// <summary>
	/// Last price seen on each side and the volume traded there since that side's price last
	/// changed; copied out of TradeState after each applied trade.
	/// </summary>
	public struct BattlePriceStatus
	{
		public float BidPrice;
		public float AskPrice;
		public int BidVolume;
		public int AskVolume;
	}

	public partial class Footprint
	{

		/// <summary>
		/// The _Ticks and _Intraday members are aliases with the same values as Tick and Time.
		/// </summary>
		public enum enumFootprintType
		{
			Tick,
			Time,
			enumFootprintType_Ticks = Tick,
			enumFootprintType_Intraday = Time
		};

		/// <summary>
		/// Running state for the replay; cleared and rebuilt whenever the derived data is rebuilt.
		/// </summary>
		private TradeState state;

		BattlePriceStatus battlePrice;

		/// <summary>
		/// Kept as reciprocals by the PriceIncrement and TicksPerHandle setters: 0.01 goes with
		/// 100.
		/// </summary>
		float priceIncrement = .01F;
		int ticksPerHandle = 100;

		/// <summary>
		/// Per-price totals across all columns, keyed by the boxed price rounded to priceScale
		/// decimals; GetTotalsByPrice rounds the same way to find them.
		/// </summary>
		private Hashtable 	TotalTrades;
		/// <summary>
		/// Columns keyed by integer series number, starting at 0.
		/// </summary>
		private Hashtable 	Footprints;
		/// <summary>
		/// Stored trades keyed by arrival count, so enumeration replays them in order; its SyncRoot
		/// is the lock shared by rebuild and update work.
		/// </summary>
		private SortedList 	CategorizedTrades;
		/// <summary>
		/// One Bar per minute of lantaVik, from the first trade's minute onward.
		/// </summary>
		private ArrayList		BarHistory;
		private string 		underlyingSymbol;
		/// <summary>
		/// Number of decimals prices are rounded to before use as keys; set by SetPricePrecision.
		/// </summary>
		private int 		priceScale =2;
		private float 		priceFloor  = 0;
		private float 		priceCeiling = 0;
		private float 		tradePriceLast = 0;
		private float 		tradePriceOpen = 0;
		/// <summary>
		/// Value published by LantaVik; copied from state only after the minute bars are extended
		/// for a trade.
		/// </summary>
		private long 		lantaVik = 0;
		private long 		lantaVikHigh = 0;
		private long 		lantaVikLow = 0;
		private long 		footprintRowVolumeHigh = 0;
		private long 		footprintRowStrikesHigh = 0;
		private enumFootprintType footprintType;
		/// <summary>
		/// In Tick mode, the opposite move in ticks that starts a new column; in Time mode, the
		/// minutes each column spans.
		/// </summary>
		private int      tickInterval=2;
		/// <summary>
		/// Start minute of the newest bar in BarHistory.
		/// </summary>
		private DateTime footprintBarStart;

		/// <summary>
		/// 100 ticks per handle gives an increment of 0.01 and two decimals; SetFootprintType then
		/// replays the empty list, so state must already exist.
		/// </summary>
		public Footprint()
		{
			TotalTrades = new Hashtable();
			Footprints = new Hashtable();
			CategorizedTrades = new SortedList();
			BarHistory = new ArrayList();
			this.state = new TradeState();
			state.Clear();
			TicksPerHandle = 100;
			SetFootprintType(enumFootprintType.Tick, TickInterval);

		}
		/// <summary>
		/// Setting PriceIncrement also sets TicksPerHandle and the precision before the type is
		/// applied.
		/// </summary>
		public Footprint(float price_increment, enumFootprintType footprint_type,int tick_interval)
		{
			TotalTrades = new Hashtable();
			Footprints = new Hashtable();
			CategorizedTrades = new SortedList();
			BarHistory = new ArrayList();
			this.state = new TradeState();
			state.Clear();
			PriceIncrement = price_increment;
			SetFootprintType(footprint_type, tick_interval);

		}
		public Footprint(int ticks_per_handle, enumFootprintType footprint_type, int tick_interval)
		{
			TotalTrades = new Hashtable();
			Footprints = new Hashtable();
			CategorizedTrades = new SortedList();
			BarHistory = new ArrayList();
			this.state = new TradeState();
			state.Clear();
			TicksPerHandle = ticks_per_handle;
			SetFootprintType(footprint_type, tick_interval);

		}

		public string Symbol
		{
			get { return this.underlyingSymbol;}
			set {this.underlyingSymbol = value; }
		}
		public int Series
		{
			get {return this.state.iSeries;}
		}
		public float PriceIncrement
		{
			set 
			{ 
				this.priceIncrement = value; 
				// For example 0.25 gives 4 ticks per handle and two decimals.
				this.ticksPerHandle = (int)(1 / value);
				this.SetPricePrecision(ticksPerHandle);
			}
			get {return priceIncrement;}
		}
		public int TicksPerHandle
		{
			set 
			{ 
				this.ticksPerHandle = value; 
				// For example 4 gives an increment of 0.25.
				this.priceIncrement = (float)(1d / value); 
				this.SetPricePrecision(ticksPerHandle);
			}
			get{return this.ticksPerHandle;}
		}
		public int PricePrecision
		{
			get{return this.priceScale;}
		}

		public long LantaVik
		{
			get{return this.lantaVik;}
		}

		public enumFootprintType FootprintType
		{
			get {return this.footprintType;}
		}

		public int TickInterval
		{
			get {return this.tickInterval;}
			set {this.tickInterval = value;}
		}

		public float    OpenPrice {get{return tradePriceOpen;}}
		public float    HighPrice {get{return this.priceCeiling;}}
		public float    LowPrice  {get{return this.priceFloor;}}
		public float    LastPrice {get{return this.tradePriceLast;}}

		public long     HighLantaVik {get{return this.lantaVikHigh;}}
		public long     LowLantaVik {get{return this.lantaVikLow;}}
		public long     HighRowVolume {get{return this.footprintRowVolumeHigh;}}
		public long     HighRowStrikes {get{return this.footprintRowStrikesHigh;}}

		public void SetFootprintType(enumFootprintType footprint_type, int tick_interval)
		{
			lock(CategorizedTrades.SyncRoot)
			{
				// Changing the type resets every column, total and bar, then replays the stored
				// trades under the new grouping.
				this.footprintType = footprint_type;
				this.TickInterval = tick_interval;

				this.lantaVik = 0;
				state.Clear();
				this.Footprints.Clear();
				this.TotalTrades.Clear();
				this.BarHistory.Clear();

				// state.Clear zeroed the arrival counter; restoring it to the list size keeps
				// later keys from colliding with stored ones, which SortedList.Add would reject.
				state.tradeCount = CategorizedTrades.Count;
				this.WorkTheCategorizedList();
			}
		}

		public void Clear()
		{
			lock(CategorizedTrades.SyncRoot)
			{
				state.Clear();
				this.Footprints.Clear();
				this.TotalTrades.Clear();

				// Unlike SetFootprintType, Clear also drops the stored trades and the high and low
				// marks.
				this.CategorizedTrades.Clear();
				this.BarHistory.Clear();

				this.tradePriceOpen = 0;
				// A ceiling of 0 only rises for positive prices. A floor of 0 counts as unset, so
				// the next trade sets it.
				this.priceCeiling = 0;
				this.priceFloor = 0;
				this.tradePriceLast = 0;
				this.lantaVik = 0;
				this.lantaVikHigh = 0;
				this.lantaVikLow = 0;
				this.footprintRowVolumeHigh = 0;
				this.footprintRowStrikesHigh =0;
			}
		}
		
		public FootprintUpdate AddTrade(Trade trade)
		{
			FootprintUpdate update;

			try
			{
				// Classifies, stores and applies the trade, then returns the cell at its rounded
				// price in the current series, which is null if that lookup finds nothing.
				this.AddtradeToCategorizedList(trade);

				update.Footprint = this.GetFootprintItem(trade.TradePrice, this.Series);
			
				update.BattlePrice = this.battlePrice;
				update.LantaVik = LantaVik;
				return(update);
			}
			catch(Exception)
			{
				// Any exception yields a null cell and a LantaVik of 0, while the battle status is
				// still reported.
				update.Footprint = null;
				update.BattlePrice = this.battlePrice;
				update.LantaVik = 0;
				return(update);
			}
		}

		public void AddTrades(ArrayList trades)
		{
			try
			{
				// The list replaces all earlier data; AddTrade catches its own exceptions, so one
				// bad trade does not stop the rest.
				this.Clear();
				foreach(Trade trade in trades)
				{
					AddTrade(trade);
				}
			}
			catch(Exception)
			{
			}
		}

		public void Load(string filename)
		{
			StreamReader inputFile = null;

			try
			{
				System.Globalization.DateTimeFormatInfo format = new System.Globalization.DateTimeFormatInfo();
				this.Clear();
				// An empty name leaves the footprint cleared and reads nothing.
				if(!filename.Equals(""))
				{
					inputFile = new StreamReader(filename);

					if(inputFile != null)
					{
						// The header is three lines: symbol, price increment and an integer, the
						// layout Save writes.
						this.Symbol = inputFile.ReadLine();
						this.PriceIncrement = float.Parse(inputFile.ReadLine());

						int timeFrame = int.Parse(inputFile.ReadLine());
				
						CategorizedTrade nextItem =null;

						try
						{
							nextItem = CategorizedTrade.ReadLine(inputFile);
						}
						catch
						{
						}
						// CategorizedTrade.ReadLine returns null at end of stream, which ends the
						// loop; a throw also ends it.
						while(nextItem != null)
						{
							// This overload only stores the trade; derived data is built once
							// after the file is read.
							this.AddtradeToCategorizedList(nextItem);

							try
							{
								nextItem = CategorizedTrade.ReadLine(inputFile);
							}
							catch
							{
								nextItem = null;
							}
						}

					}
					inputFile.Close();
					//After we read in the trade history, start creating all derived data

					lock(CategorizedTrades.SyncRoot)
					{
						this.WorkTheCategorizedList();
					}
				}
			}
			catch(Exception)
			{
				// On any failure the file is closed and the derived data is not rebuilt.
				if(inputFile != null)
					inputFile.Close();
			}
		}

		public void Save(string filename)
		{
			try
			{
				StreamWriter outputFile = null;
				outputFile = new StreamWriter(filename);

				outputFile.WriteLine(this.Symbol);
				outputFile.WriteLine(this.PriceIncrement.ToString());
				// Writes 0 as the third header line, which Load parses as an integer.
				outputFile.WriteLine("0");
              
				CategorizedTrade nextItem = null;

				lock(CategorizedTrades.SyncRoot)
				{
					nextItem = null;
					// Enumerating the SortedList yields trades in ascending arrival key, so Load
					// replays them in the same order.
					IDictionaryEnumerator myEnumerator = CategorizedTrades.GetEnumerator();
					while(myEnumerator.MoveNext())
					{
						nextItem = (CategorizedTrade)myEnumerator.Value;
						nextItem.WriteLine(outputFile);
					}
				}

				outputFile.Close();
			}
			catch(Exception)
			{
			}
		}

		public FootprintItem GetFootprintItem(float price, int series) 
		{
			FootprintItem retVal=null;

			// Returns null when the series has no column or the column has no cell at the price
			// rounded to priceScale decimals.
			if(Footprints.Contains(series))
			{
				float searchPrice = (float)System.Math.Round((double)price, 
					this.priceScale);
				FootprintColumn searchSeries = (FootprintColumn)Footprints[series];

				if(searchSeries.SeriesList.Contains(searchPrice))
				{
					retVal = (FootprintItem)searchSeries.SeriesList[searchPrice];
				}
				else
				{
					retVal = null;
				}
			}
			else
			{
				retVal = null;
			}
			return retVal;
		}

		public FootprintColumn GetFootprintSeries(int series) 
		{
			FootprintColumn retVal = null;
			if(Footprints.ContainsKey(series))
			{
				retVal = (FootprintColumn)Footprints[series];
			}
			return(retVal);
		}

		public BattlePriceStatus GetBattlePriceStatus() {return this.battlePrice;}

		public TotalsByPrice GetTotalsByPrice(float price)
		{
			// Returns null when no trade printed at the rounded price, since a Hashtable lookup of
			// a missing key gives null.
			float searchPrice = (float)System.Math.Round((double)price,priceScale);
			return (TotalsByPrice)TotalTrades[searchPrice];
		}

		public ArrayList GetHistory(int interval_in_minutes)
		{
			ArrayList retVal;
			try
			{
				retVal = new ArrayList();
				lock(this.BarHistory.SyncRoot)
				{
					try
					{
						// Intervals below 1 are treated as 1, and 1 returns a shallow copy of the
						// minute bars.
						if(interval_in_minutes<1) 
							interval_in_minutes = 1;

						if(interval_in_minutes <= 1)
						{
							retVal = new ArrayList(this.BarHistory);
						}
						else
						{
							// With no bars, reading Current throws, the inner catch swallows it,
							// and the empty list is returned.
							IEnumerator myEnumerator = this.BarHistory.GetEnumerator();
							(myEnumerator).MoveNext();

							Bar myBar = (Bar)myEnumerator.Current;
            
							// The first bucket is aligned from the top of the first bar's hour:
							// with a 5-minute interval and a first bar at 10:12, myDate steps
							// 10:00, 10:05, 10:10 and stops since 10:12 is not after 10:15.
							DateTime myDate = new DateTime(myBar.TimeStamp.Year,myBar.TimeStamp.Month,myBar.TimeStamp.Day, myBar.TimeStamp.Hour,0,0);
							while(myBar.TimeStamp.CompareTo(myDate.AddMinutes(interval_in_minutes)) > 0)
							{
								myDate = myDate.AddMinutes(interval_in_minutes);
							}

							Bar newBar = new Bar();
							newBar.Open  = myBar.Open;
							newBar.Close = myBar.Close;
							newBar.High  = myBar.High;
							newBar.Low   = myBar.Low;
							newBar.Price = myBar.Price;
							newBar.TimeStamp = myDate;
							retVal.Add(newBar);

							while(myEnumerator.MoveNext())
							{
								myBar = (Bar)myEnumerator.Current;
								// Each boundary the bar has reached opens a new bucket flat at
								// this bar's Open, so skipped intervals appear as flat buckets.
								while(myDate.AddMinutes(interval_in_minutes).CompareTo(myBar.TimeStamp) <= 0)
								{
									myDate=myDate.AddMinutes(interval_in_minutes);
									newBar = new Bar();
									newBar.Open  = myBar.Open;
									newBar.High  = myBar.Open;
									newBar.Low   = myBar.Open;
									newBar.Close = myBar.Open;
									newBar.Price = myBar.Price;
									newBar.TimeStamp = myDate;
									retVal.Add(newBar);
								}
								// The bar is then merged into the newest bucket: high and low
								// widen, close and price take the bar's values.
								newBar = (Bar)retVal[retVal.Count-1];
								if(newBar != null)
								{
									if(myBar.High  > newBar.High) newBar.High = myBar.High;
									if(myBar.Low   < newBar.Low)  newBar.Low  = myBar.Low;
									newBar.Close = myBar.Close;
									newBar.Price = myBar.Price;
								}
							}
						}
					}
					catch {}
				}
			}
			catch(Exception)
			{
				retVal = null;
			}
			return retVal;
		}

		private void AddtradeToCategorizedList(CategorizedTrade newtrade)
		{
			lock(CategorizedTrades.SyncRoot)
			{ 
				// The running count is the key, so keys follow arrival order.
				CategorizedTrades.Add(state.tradeCount, newtrade);
				state.tradeCount += 1;
			}
		}

		/// <summary>
		/// Classifies a live trade against the quote it printed at and applies it at once. A
		/// trade at or below the bid, or nearer the bid than the ask, was sold into the bid; any
		/// other trade was bought from the ask.
		/// </summary>
		private void AddtradeToCategorizedList(Trade trade)
		{
			CategorizedTrade categorized = new CategorizedTrade();
			categorized.Price = trade.TradePrice;
			categorized.Quantity = trade.TradeQuantity;
			categorized.TimeStamp = trade.TimeStamp;
			// A trade exactly at the midpoint counts as Ask, since the comparison is strict: bid
			// 100, ask 101, trade 100.5 gives 0.5 < 0.5, which is false.
			if(trade.TradePrice <= trade.BidPrice)
				categorized.TradeType = enumTradeClassification.Bid;
			else if(trade.TradePrice >= trade.AskPrice)
				categorized.TradeType = enumTradeClassification.Ask;
			else
				categorized.TradeType = (trade.TradePrice - trade.BidPrice < trade.AskPrice - trade.TradePrice) ? enumTradeClassification.Bid : enumTradeClassification.Ask;

			lock(CategorizedTrades.SyncRoot)
			{
				// C# lock is reentrant, so the inner lock in the other overload does not block
				// here; storing and applying happen as one step.
				AddtradeToCategorizedList(categorized);
				IncrementSeries(categorized);
			}
		}

		/// <summary>
		/// Rebuilds the derived data by applying the stored trades in arrival order. Callers hold
		/// the list's lock.
		/// </summary>
		private void WorkTheCategorizedList()
		{
			foreach(DictionaryEntry entry in CategorizedTrades)
			{
				IncrementSeries((CategorizedTrade)entry.Value);
			}
		}


		private void IncrementSeries(CategorizedTrade nextTrade)
		{

			try
			{
				float tradePrice = nextTrade.Price;
				// Columns and bars count from the first trade's minute, not from DateTime.MinValue
				// (which built a bar for every minute since year 1).
				if(state.footprintBarStart == DateTime.MinValue) state.footprintBarStart = nextTrade.TimeStamp.AddTicks(-(nextTrade.TimeStamp.Ticks % TimeSpan.TicksPerMinute));

				if(this.FootprintType == enumFootprintType.Tick)
				{
					// Price change since the previous trade in whole increments, added to any
					// pending move: with increment 0.25, 100.00 then 100.50 adds 2. The first
					// trade measures from 0, so a positive price starts an upward series.
					state.iTicks += (int)System.Math.Round(((tradePrice - state.tradePrice) / this.PriceIncrement), 0);
					if(state.iTicks != 0)
					{
						// A move in the series' direction extends it; an opposite move starts a
						// new column only once it reaches TickInterval, otherwise it stays in
						// iTicks and accumulates. With TickInterval 2 in an up series, -1 is held,
						// and a further -1 makes -2 and opens the next column.
						if(state.iSeriesTicks == 0)
						{
							state.iSeriesTicks = state.iTicks;
							state.iTicks = 0;
						}
						else if(state.iSeriesTicks > 0 && state.iTicks > 0)
						{
							state.iSeriesTicks += state.iTicks;
							state.iTicks = 0;
						}
						else if(state.iSeriesTicks < 0 && state.iTicks < 0)
						{
							state.iSeriesTicks += state.iTicks;
							state.iTicks = 0;
						}
						else if(state.iSeriesTicks > 0 && state.iTicks <= -this.TickInterval)
						{
							state.iSeries += 1;
							state.iSeriesTicks = state.iTicks;
							state.iTicks = 0;
						}
						else if(state.iSeriesTicks < 0 && state.iTicks >= this.TickInterval)
						{
							state.iSeries += 1;
							state.iSeriesTicks = state.iTicks;
							state.iTicks = 0;
						}
					}
				}
				else if(nextTrade.TimeStamp > state.footprintBarStart)
				{
					// Time mode: from the column for iSeries, whole intervals are stepped until
					// the next one would reach the trade time, creating an empty column for each.
					// With 2-minute columns from 9:30, a trade at 9:35:10 creates columns 1 (9:32)
					// and 2 (9:34); a trade exactly at 9:32 stays in column 0.
					int result = state.iSeries;
					DateTime nextTime = state.footprintBarStart;
					nextTime = nextTime.AddMinutes(result * this.TickInterval);
					while(nextTime.AddMinutes(this.TickInterval) < nextTrade.TimeStamp)
					{
						nextTime = nextTime.AddMinutes(this.TickInterval);
						result += 1;
						FootprintColumn newColumn = new FootprintColumn();
						newColumn.SeriesList = new SortedList();
						newColumn.TimeStamp = nextTime;
						Footprints.Add(result, newColumn);
	              
					}
					// iTickSeries is the column for this trade; iSeries only moves forward,
					// keeping the highest column number.
					state.iTickSeries = result;
					if(result > state.iSeries) state.iSeries = result;
				}

				// From here the price is rounded, so the battle runs, totals and cells use the
				// same key as the lookups.
				tradePrice = (float)System.Math.Round((double)tradePrice, this.priceScale);

				// A run continues while same-side trades print at the same rounded price; a new
				// price restarts it with this quantity, while the side's total volume keeps
				// growing.
				if(nextTrade.TradeType == enumTradeClassification.Bid)
				{
					state.iBidVolume += nextTrade.Quantity;
					if(tradePrice == state.tradePriceBid)
					{
						state.iBid += nextTrade.Quantity;
					}
					else
					{
						state.tradePriceBid = tradePrice;
						state.iBid = nextTrade.Quantity;
					}
				}
				else
				{
					state.iAskVolume += nextTrade.Quantity;
					if(tradePrice == state.tradePriceAsk)
					{
						state.iAsk += nextTrade.Quantity;
					}
					else
					{
						state.tradePriceAsk = tradePrice;
						state.iAsk = nextTrade.Quantity;
					}
				}

				// Cumulative ask volume minus bid volume: asks of 5 and bids of 3 give 2.
				state.lantaVik = state.iAskVolume - state.iBidVolume;


				// Both marks start at 0, so the high stays at or above 0 and the low at or below
				// 0.
				if(state.lantaVik> this.lantaVikHigh)
					this.lantaVikHigh = state.lantaVik;
				if(state.lantaVik < this.lantaVikLow)
					this.lantaVikLow = state.lantaVik;

				// Totals are created on first use of a price; Delta goes down for bid trades and
				// up for ask trades.
				TotalsByPrice totalsByPrice = (TotalsByPrice)this.TotalTrades[tradePrice];
				if(totalsByPrice == null)
				{
					totalsByPrice = new TotalsByPrice();
					this.TotalTrades.Add(tradePrice, totalsByPrice);
				}

				totalsByPrice.Volume += nextTrade.Quantity;
				if(nextTrade.TradeType == enumTradeClassification.Bid)
				{
					totalsByPrice.Delta     -= nextTrade.Quantity;
					totalsByPrice.BidTotal  += nextTrade.Quantity;
					totalsByPrice.BidStrike += 1;
				}
				else
				{
					totalsByPrice.Delta     += nextTrade.Quantity;
					totalsByPrice.AskTotal  += nextTrade.Quantity;
					totalsByPrice.AskStrike += 1;
				}
				// Largest row volume and trade count any single price has reached across all
				// columns.
				if(this.footprintRowVolumeHigh < totalsByPrice.Volume)
					this.footprintRowVolumeHigh = totalsByPrice.Volume;

				if(this.footprintRowStrikesHigh < (totalsByPrice.BidStrike + totalsByPrice.AskStrike))
					footprintRowStrikesHigh = (totalsByPrice.BidStrike + totalsByPrice.AskStrike);


				int nextSeries ;
				DateTime seriesTime;
				// Tick mode puts the trade in the latest column and stamps it with the trade time;
				// Time mode recomputes the column from iTickSeries with the same stepping as above
				// and stamps it with the column's start.
				if(this.FootprintType == enumFootprintType.Tick)
				{
					nextSeries = state.iSeries;
					seriesTime = nextTrade.TimeStamp;
				}
				else
				{
					nextSeries = state.iTickSeries;
					seriesTime = state.footprintBarStart.AddMinutes((this.TickInterval * nextSeries));
					while(seriesTime.AddMinutes(this.TickInterval) < nextTrade.TimeStamp)
					{
						seriesTime = seriesTime.AddMinutes(this.TickInterval);
						nextSeries += 1;
					}
					state.iTickSeries = nextSeries;
					if(nextSeries > state.iSeries) state.iSeries = nextSeries;

				}
				// A missing column is created here, as for the first trade in either mode.
				FootprintColumn seriesFootprint = (FootprintColumn)this.Footprints[nextSeries];
				if(seriesFootprint == null)
				{
					seriesFootprint           = new FootprintColumn();
					seriesFootprint.SeriesList= new SortedList();
					Footprints.Add(nextSeries, seriesFootprint);
				}

				seriesFootprint.TimeStamp = seriesTime;

				// In Time mode iSeriesTicks stays 0, so every column is marked as not upward.
				if(state.iSeriesTicks > 0)
				{
					seriesFootprint.IsUpwardSeries = true;
				}
				else
				{
					seriesFootprint.IsUpwardSeries = false;
				}

				seriesFootprint.Volume += nextTrade.Quantity;

				if(nextTrade.TradeType == enumTradeClassification.Bid)
				{
					seriesFootprint.Delta     -= nextTrade.Quantity;
					seriesFootprint.BidTotal  += nextTrade.Quantity;
					seriesFootprint.BidStrike += 1;
				}
				else
				{
					seriesFootprint.Delta     += nextTrade.Quantity;
					seriesFootprint.AskTotal  += nextTrade.Quantity;
					seriesFootprint.AskStrike += 1;
				}

				FootprintItem myFootPrint;
				// The cell key is the rounded price, while a new cell's Price keeps the trade's
				// raw price and Series records iSeries.
				if(seriesFootprint.SeriesList.Contains(tradePrice))
				{
					myFootPrint = (FootprintItem)seriesFootprint.SeriesList[tradePrice];
					if(nextTrade.TradeType == enumTradeClassification.Bid)
					{
						myFootPrint.Bid += nextTrade.Quantity;
						myFootPrint.BidStrike += 1;
					}
					else
					{
						myFootPrint.Ask += nextTrade.Quantity;
						myFootPrint.AskStrike += 1;
					}
				}
				else
				{
					myFootPrint = new FootprintItem();
					myFootPrint.Series = state.iSeries;
					myFootPrint.Price  = nextTrade.Price;
					if(nextTrade.TradeType == enumTradeClassification.Bid)
					{
						myFootPrint.Bid = nextTrade.Quantity;
						myFootPrint.BidStrike = 1;
					}
					else
					{
						myFootPrint.Ask = nextTrade.Quantity;
						myFootPrint.AskStrike = 1;
					}
					myFootPrint.TimeStamp = nextTrade.TimeStamp;
					seriesFootprint.SeriesList.Add(tradePrice, myFootPrint);
				}
				// Stored after the tick step above, so the next trade's move is measured from this
				// rounded price.
				state.lastPriceChange = nextTrade.Price - state.tradePrice;
				state.tradePrice = tradePrice;



				tradePriceLast = tradePrice;

				if(this.HighPrice < this.LastPrice)
				{
					this.priceCeiling = this.LastPrice;
				}
				if(this.LowPrice > this.LastPrice || this.LowPrice == 0)
				{
					this.priceFloor = this.LastPrice;
				}


				lock(this.BarHistory.SyncRoot)
				{
					try
					{
						// The first bar opens at 0 and is stamped with the first trade's minute.
						if(this.BarHistory.Count == 0)
						{
							footprintBarStart = state.footprintBarStart;
							Bar newHistoryBar = new Bar();
							newHistoryBar.TimeStamp = footprintBarStart;

							newHistoryBar.Open  = 0;
							newHistoryBar.High  = state.lantaVik;
							newHistoryBar.Low   = state.lantaVik;
							newHistoryBar.Close = state.lantaVik;
							newHistoryBar.Price = tradePrice;
							this.BarHistory.Add(newHistoryBar);
						}

						// Each whole minute passed since the newest bar adds a bar opened flat at
						// this.lantaVik, which still holds the value before this trade because it
						// is updated only below. A trade at 9:33:20 after a 9:31 bar adds 9:32 and
						// 9:33.
						while(footprintBarStart.AddMinutes(1).CompareTo(nextTrade.TimeStamp) <= 0)
						{
							footprintBarStart = footprintBarStart.AddMinutes(1);
							Bar newHistoryBar = new Bar();
							newHistoryBar.TimeStamp = footprintBarStart;

							newHistoryBar.Open = this.LantaVik; 
							newHistoryBar.High = this.LantaVik; 
							newHistoryBar.Low  = this.LantaVik; 
							newHistoryBar.Close = this.LantaVik; 
							newHistoryBar.Price = tradePrice;
							this.BarHistory.Add(newHistoryBar);
						}

						// The trade then updates the newest bar's range, close and price.
						Bar currentBar = (Bar)this.BarHistory[this.BarHistory.Count-1];
						if(currentBar != null)
						{
							if(currentBar.Low > state.lantaVik) currentBar.Low = state.lantaVik;
							if(currentBar.High<state.lantaVik) currentBar.High= state.lantaVik;
							currentBar.Close = state.lantaVik;
							currentBar.Price = this.LastPrice;
						}
					}
					catch(Exception)
					{}
				}

				// Publishes this trade's results; a throw earlier in the method skips these,
				// leaving the previous trade's values.
				this.lantaVik = state.lantaVik;
				battlePrice.BidPrice = state.tradePriceBid;
				battlePrice.BidVolume = state.iBid;
				battlePrice.AskPrice = state.tradePriceAsk;
				battlePrice.AskVolume = state.iAsk;


			}
			catch(Exception)
			{}
		}

		/// <summary>
		/// Counts the decimals in the increment's text after trailing zeros are trimmed, capped at
		/// 7 in the finally block: 0.25 gives 2, 0.5 gives 1, and text with no decimal point gives
		/// 0.
		/// </summary>
		private void SetPricePrecision(int ticks_per_handle)
		{
			try
			{
				string ticker = this.priceIncrement.ToString();
				int pos =ticker.IndexOf(".");
				int count = 0;
				if(pos >=0)
				{
					while(ticker.Substring(ticker.Length-1).Equals("0"))
					{
						ticker = ticker.Substring(0,ticker.Length-1);
					}
					count = ticker.Length - (pos + 1);
				}
				this.priceScale =count;
			}
			catch {}
			finally
			{ if(priceScale > 7) priceScale =7;}
		}

		/// <summary>
		/// Replay state for IncrementSeries, reset as a whole by Clear; footprintBarStart at
		/// MinValue marks that no trade has been applied.
		/// </summary>
		private class TradeState
		{
			public long    lantaVik;
			public float   tradePrice;
			/// <summary>
			/// Signed length in ticks of the current tick-mode series; its sign gives the series
			/// direction.
			/// </summary>
			public int     iSeriesTicks;
			/// <summary>
			/// Move in ticks not yet absorbed into a series, such as an opposite move shorter than
			/// TickInterval.
			/// </summary>
			public int     iTicks;
			/// <summary>
			/// Highest column number so far; Series exposes it.
			/// </summary>
			public int     iSeries;

			public long    iBidVolume;
			public long    iAskVolume;

			public float   tradePriceBid;
			public int     iBid;
			public float   tradePriceAsk;
			public int     iAsk;
			public float   lastPriceChange;

			/// <summary>
			/// Next arrival key for CategorizedTrades.
			/// </summary>
			public long    tradeCount;
			public DateTime footprintBarStart;
			/// <summary>
			/// Column number the latest Time-mode trade fell into.
			/// </summary>
			public int    iTickSeries;
			public void Clear()
			{
				this.lantaVik = 0;
				this.tradePrice = 0;
				this.iSeriesTicks = 0;
				this.iTicks = 0;
				this.iSeries = 0;
				this.iBidVolume = 0;
				this.iAskVolume = 0;
				
				this.tradePriceAsk = 0;
				this.iAsk = 0;
				this.tradePriceBid = 0;
				this.iBid = 0;
				this.lastPriceChange = 0;
				this.tradeCount = 0;
				this.footprintBarStart = DateTime.MinValue;
				this.iTickSeries = 0;
			}
		}
	}
}
