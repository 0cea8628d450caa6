using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.MarketDepth {
	public class MDLevel2DataSource : RefCountedStatusSource {
		public event VoidFunction MarketDepthUpdated;
		public event MDRowsUpdatedType MDRowsUpdated;

		private List<MDRow> myThrottledBids = new List<MDRow>();
		private List<MDRow> myThrottledAsks = new List<MDRow>();
		private long myThrottledMaxSize = 0;
		private bool myThrottledUpdatePending = false;

		private IMarketDepth myMD;
		private MDDataSource myParent;
		private MDLevel1QuoteDataSource myLevel1DataSource;
		private String myResolvedName = "";
		CommonTimer myThrottleTimer;

		public MDLevel2DataSource(MDDataSource parent, MDLevel1QuoteDataSource dsl1) {
			myParent = parent;
			myLevel1DataSource = dsl1;
		}

		public void Initialize() {
			//For forward symbols, subscribe to L2 data for the resolved serial contract month.
			if (IsForwardSymbol(myLevel1DataSource.SymbolName)) {
				myLevel1DataSource.SymbolNameChanged += new Level1QuoteNameChangedType(OnSymbolNameChanged);
				myLevel1DataSource.StatusChangedEvent += new StatusChanged(OnL1StatusChangedEvent);

				if (myLevel1DataSource.StatusCode == StatusCode.OK && !IsForwardSymbol(myLevel1DataSource.ResolvedName)) {
					myResolvedName = myLevel1DataSource.ResolvedName;
					myMD = ((MarketDepthFacet)myParent.Kit).GetMarketDepthFor(new SymbolName(myResolvedName));
					myMD.MarketDepthUpdatedEvent += new MarketDepthUpdated(OnMarketDepthUpdated);
					OnMarketDepthUpdated();
					//Limit the speed at which updated events are sent to the subscriber. this can be a particular problem for bid/ask spreads, in which the peak can be just the second as VF worth of updates, but at the peak, we can get many updates per second, depending on feed speed, roundtrip, etc. We don't need that to go to the UI immediately, and this is a horribly old, busy control whose painting we want to minimize. Far better to throttle the updates to some number of times per second.
					myThrottleTimer = new CommonTimer(300, new EventHandler(OnThrottleTimerTick));
					myThrottleTimer.Start();
				}
			} else {
				myMD = ((MarketDepthFacet)myParent.Kit).GetMarketDepthFor(new SymbolName(myLevel1DataSource.SymbolName));
				myMD.MarketDepthUpdatedEvent += new MarketDepthUpdated(OnMarketDepthUpdated);
				OnMarketDepthUpdated();
				//Limit the speed at which updated events are sent to the subscriber. this can be a particular problem for bid/ask spreads, in which the peak can be just the second as VF worth of updates, but at the peak, we can get many updates per second, depending on feed speed, roundtrip, etc. We don't need that to go to the UI immediately, and this is a horribly old, busy control whose painting we want to minimize. Far better to throttle the updates to some number of times per second.
				myThrottleTimer = new CommonTimer(300, new EventHandler(OnThrottleTimerTick));
				myThrottleTimer.Start();
			}
		}

		public IMarketDepth MarketDepth {
			get { return myMD; }
		}

		/// <summary>
		/// Sends empty arrays with a zero max as a last event, so listeners clear what they were
		/// showing.
		/// </summary>
		protected override void dispose() {
			myLevel1DataSource.SymbolNameChanged -= new Level1QuoteNameChangedType(OnSymbolNameChanged);
			myLevel1DataSource.StatusChangedEvent -= new StatusChanged(OnL1StatusChangedEvent);
			if (myMD != null) {
				myMD.MarketDepthUpdatedEvent -= new MarketDepthUpdated(OnMarketDepthUpdated);
				myMD.DecrementRefCount();
				myMD = null;
			}
			if (myThrottleTimer != null) {
				myThrottleTimer.Stop();
				myThrottleTimer.Dispose();
				myThrottleTimer = null;
			}
			if (MDRowsUpdated != null) {
				MDRowsUpdated(new MDRow[0], new MDRow[0], 0);
			}
		}

		/// <summary>
		/// A forward symbol has a '!' that is not the first character and is directly preceded by a
		/// digit.
		/// </summary>
		private bool IsForwardSymbol(String s) {
			String symbolName = s.Trim();
			int fIndex = symbolName.IndexOf("!");
			if (fIndex < 1) {	//There may be an E in the middle of the func name, so F symbols will not have a ! at the 0 index
				return false;
			} else {
				return Char.IsDigit(symbolName, fIndex - 1);	//F symbols must be preceded by a digit year
			}
		}

		/// <summary>
		/// Merges consecutive rows with the same price into one row, so the list must already be
		/// sorted by price. Each kept row's MM is overwritten with its 1-based level number. For
		/// example, prices 10, 10, 9 with sizes 5, 3, 4 give two rows: "1" with size 8 and "2" with
		/// size 4. maxvol only ever grows, so the merged total replaces a smaller per-row maximum.
		/// </summary>
		private List<MDRow> CompressData(List<MDRow> list, ref long maxvol) {
			List<MDRow> ret = new List<MDRow>();

			int newIndex = -1;
			double prevprice = double.NaN;
			for (int i = 0; i < list.Count; i++) {
				// NaN never equals any price, so the first row always starts a new level.
				if ((double)list[i].Price != prevprice) {
					prevprice = (double)list[i].Price;
					newIndex++;
					list[i].MM = (newIndex + 1).ToString();
					ret.Add(list[i]);
					if (maxvol < list[i].Size)
						maxvol = list[i].Size;
				} else {
					// Merging changes the Size and Time of the first row at that price, which is
					// also the object held in the input list.
					ret[newIndex].Size += list[i].Size;
					if (ret[newIndex].Time < list[i].Time)
						ret[newIndex].Time = list[i].Time;
					if (maxvol < ret[newIndex].Size)
						maxvol = ret[newIndex].Size;
				}
			}
			return ret;
		}

		/// <summary>
		/// Runs on the timer every 300 ms and only sends when a snapshot has arrived since the last
		/// send. A burst of depth updates between ticks therefore reaches subscribers once, as the
		/// latest snapshot only.
		/// </summary>
		private void OnThrottleTimerTick(object sender, EventArgs e) {
			if (!myThrottledUpdatePending) return;

			List<MDRow> bids;
			List<MDRow> asks;
			long maxSize;
			//Be sure all the throttled info gets sent to UI when called
			lock (this) {
				bids = myThrottledBids;
				asks = myThrottledAsks;
				maxSize = myThrottledMaxSize;
				//kind of a flag to optimize resending
				myThrottledUpdatePending = false;
			}

			if (MDRowsUpdated != null) {
				bids.Sort(new MDRowComparer(true));
				asks.Sort(new MDRowComparer(false));
				// Rows are merged by price only for order books; otherwise each row keeps its own
				// MM and size.
				if (myMD.IsOrderBook()) {
					bids = (CompressData(bids, ref maxSize));
					asks = (CompressData(asks, ref maxSize));
				}
				MDRowsUpdated(bids.ToArray(), asks.ToArray(), maxSize);
			}
		}

		/// <summary>
		/// Rebuilds a full snapshot on every update, dropping rows whose size is zero or less.
		/// maxSize here is the largest single row, which CompressData may later raise to a merged
		/// level total.
		/// </summary>
		private void OnMarketDepthUpdated() {
			if (MarketDepthUpdated != null) {
				MarketDepthUpdated();
			}

			long maxSize = 0;
			int bidCount = myMD.GetBidCount();
			List<MDRow> tempBids = new List<MDRow>();
			for (int i = 0; i < bidCount; i++) {
				MDRow row = new MDRow(myMD.GetBidData(i));
				if (row.Size > 0) {
					if (row.Size > maxSize) maxSize = row.Size;
					tempBids.Add(row);
				}
			}

			int askCount = myMD.GetAskCount();
			List<MDRow> tempAsks = new List<MDRow>();
			for (int i = 0; i < askCount; i++) {
				MDRow row = new MDRow(myMD.GetAskData(i));
				if (row.Size > 0) {
					if (row.Size > maxSize) maxSize = row.Size;
					tempAsks.Add(row);
				}
			}

			//save the updates, which will be sent in a timer
			lock (this) {
				myThrottledBids = tempBids;
				myThrottledAsks = tempAsks;
				myThrottledMaxSize = maxSize;
				myThrottledUpdatePending = true;
			}
		}

		/// <summary>
		/// Once level 1 is OK with a non-forward resolved name, subscribing is posted to the
		/// message queue rather than done inside this status callback.
		/// </summary>
		private void OnL1StatusChangedEvent(StatusSource source) {
			if (myLevel1DataSource.StatusCode == StatusCode.OK && !IsForwardSymbol(myLevel1DataSource.ResolvedName)) {
				MessageQueuePoster.Post(new VoidFunction(this.SubscribeToMDLater));
			}
		}

		private void OnSymbolNameChanged(MDLevel1QuoteDataSource dataSource) {
			// Skips when the name has not resolved yet or is already the one subscribed.
			if (IsForwardSymbol(myLevel1DataSource.ResolvedName) || (myResolvedName == myLevel1DataSource.ResolvedName)) {
				return;
			}
			MessageQueuePoster.Post(new VoidFunction(this.ResubscribeToMDLater));
		}

		/// <summary>
		/// The null checks make repeated posts harmless, since they subscribe and start the timer
		/// only once.
		/// </summary>
		private void SubscribeToMDLater() {
			lock (this) {
				if (myMD == null) {
					myResolvedName = myLevel1DataSource.ResolvedName;
					myMD = ((MarketDepthFacet)myParent.Kit).GetMarketDepthFor(new SymbolName(myResolvedName));
					myMD.MarketDepthUpdatedEvent += new MarketDepthUpdated(OnMarketDepthUpdated);
					OnMarketDepthUpdated();
				}
				if (myThrottleTimer == null) {
					//Limit the speed at which updated events are sent to the subscriber. this can be a particular problem for bid/ask spreads, in which the peak can be just the second as VF worth of updates, but at the peak, we can get many updates per second, depending on feed speed, roundtrip, etc. We don't need that to go to the UI immediately, and this is a horribly old, busy control whose painting we want to minimize. Far better to throttle the updates to some number of times per second.
					myThrottleTimer = new CommonTimer(300, new EventHandler(OnThrottleTimerTick));
					myThrottleTimer.Start();
				}
			}
		}

		/// <summary>
		/// Releases the old depth subscription before taking the new one, so the reference count
		/// taken for the previous resolved name is returned.
		/// </summary>
		private void ResubscribeToMDLater() {
			lock (this) {
				if (myResolvedName == myLevel1DataSource.ResolvedName) {
					return;	//Another thread beat us? Seems to happen.
				}
				if (myMD != null) {
					myMD.MarketDepthUpdatedEvent -= new MarketDepthUpdated(OnMarketDepthUpdated);
					myMD.DecrementRefCount();
					myMD = null;
				}
				myResolvedName = myLevel1DataSource.ResolvedName;
				myMD = ((MarketDepthFacet)myParent.Kit).GetMarketDepthFor(new SymbolName(myResolvedName));
				myMD.MarketDepthUpdatedEvent += new MarketDepthUpdated(OnMarketDepthUpdated);
				OnMarketDepthUpdated();
				if (myThrottleTimer == null) {
					//Limit the speed at which updated events are sent to the subscriber. this can be a particular problem for bid/ask spreads, in which the peak can be just the second as VF worth of updates, but at the peak, we can get many updates per second, depending on feed speed, roundtrip, etc. We don't need that to go to the UI immediately, and this is a horribly old, busy control whose painting we want to minimize. Far better to throttle the updates to some number of times per second.
					myThrottleTimer = new CommonTimer(300, new EventHandler(OnThrottleTimerTick));
					myThrottleTimer.Start();
				}
			}
		}

	}

	public class MDRow {
		string myMM;
		Price myPrice;
		long mySize;
		DateTime myTime;
		private int myPriceChange;
		private int mySizeChange;

		public MDRow(String mm, Price price, long size, DateTime time, int pricechange, int sizechange) {
			myMM = mm;
			myPrice = price;
			mySize = size;
			myTime = time;
			myPriceChange = pricechange;
			mySizeChange = sizechange;
		}

		public MDRow(IMarketDepthData data) {
			myMM = data.GetDisplayMMID();
			myPrice = data.GetPrice();
			mySize = data.GetSize();
			myTime = data.GetTime();
			myPriceChange = data.GetPriceChange();
			mySizeChange = data.GetSizeChange();
		}

		public string MM {
			get { return myMM; }
			set { myMM = value; }
		}

		public Price Price {
			get { return myPrice; }
		}

		public long Size {
			get { return mySize; }
			set { mySize = value; }
		}

		public DateTime Time {
			get { return myTime; }
			set { myTime = value; }
		}

		public int PriceChange {
			get { return myPriceChange; }
		}

		public int SizeChange {
			get { return mySizeChange; }
		}
	}

	class MDRowComparer : IComparer<MDRow> {
		private bool myCompareBids = true;
		public MDRowComparer(bool compareBids) {
			myCompareBids = compareBids;
		}
		/// <summary>
		/// Nulls sort first. Bids sort by price descending and asks ascending, then by larger size
		/// first, then MM in reverse order.
		/// </summary>
		public int Compare(MDRow o1, MDRow o2) {
			if (o1 == null || o2 == null) {
				if (o1 == null && o2 != null) {
					return -1;
				} else if (o1 != null) {
					return 1;
				} else {
					return 0;
				}
			}
			if (myCompareBids) {
				if (o1.Price != o2.Price) {
					return (double)o1.Price > (double)o2.Price ? -1 : 1;
				}
			} else {
				if (o1.Price != o2.Price) {
					return (double)o1.Price > (double)o2.Price ? 1 : -1;
				}
			}
			if (o1.Size != o2.Size) {
				//we want largest size first
				return o2.Size > o1.Size ? 1 : -1;
			}
			if (o1.MM != o2.MM) {
				return String.Compare(o2.MM, o1.MM);
			}
			return 0;
		}
	}
}
