/*
 * Core of QuantumSeries: it owns the aggregation strategy chosen by aggregation type, exposes
 * fields, times and iterators, and relays changes to observers. Subscription is lazy: the first
 * LastTime or iterator call sends the initial request, and reconnects or symbol expiry send it
 * again. Updates and corrections arrive through handlers registered under the qualified name and
 * go to the strategy. A once-a-minute timer renotifies observers and crops bars well behind the
 * oldest touched position, which lets Expand run again.
 */
using System;
using System.Diagnostics;
using System.Collections;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

using System.Windows.Forms;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	internal partial class QuantumSeries : RefCountedStatusSource,
		TimeSeries, FieldCollection
	{
		/// <summary>
		/// Field lists per aggregation kind; GetFieldsFor picks one and treats every kind other
		/// than tick, BATE and intraday as daily-like.
		/// </summary>
		private static readonly TimeSeriesField[] DAILY_WEEKLY_MONTHLY_FIELD_STORAGE =
			{ StandardFields.Open,StandardFields.High,StandardFields.Low,StandardFields.Close,StandardFields.HLCAvg,StandardFields.Volume,StandardFields.OpenInterest };
		private static readonly TimeSeriesField[] INTRADAY_FIELD_STORAGE =
			{ StandardFields.Open,StandardFields.High,StandardFields.Low,StandardFields.Close,StandardFields.HLCAvg,StandardFields.Volume,StandardFields.TickCount };
		private static readonly TimeSeriesField[] TICK_FIELD_STORAGE =
			{ StandardFields.Price, StandardFields.Size };
		private static readonly TimeSeriesField[] BATE_FIELD_STORAGE =
			{ StandardFields.BidAskSettleOrTrade, StandardFields.Price, StandardFields.Size, StandardFields.BidAskSettleOrTradeFlags };
		/// <summary>
		/// Built once in the static constructor; strategies compare against this instance by
		/// reference to tell whether real sessions have been installed.
		/// </summary>
		private static CanonicalSession[] DEFAULT_TRADING_SESSIONS;

		/// <summary>
		/// Cleanup timer period: one minute.
		/// </summary>
		private const int DELETE_SAMPLING_FREQUENCY_MS = 60000;
		/// <summary>
		/// Count of non-pending timer ticks after which observers are renotified; cropping happens
		/// on the tick after that.
		/// </summary>
		private const int LAZY_GUI_PERIOD = 4;
		/// <summary>
		/// Minimum number of bars kept when cropping.
		/// </summary>
		private const int BARS_IN_MEMORY = 200;

		/// <summary>
		/// Record for the symbol; its TYPE field drives IsPlatts, and a change to EXPIRED raises
		/// TimelineIdentityChanged.
		/// </summary>
		private readonly Record myTuple;
		private bool myAmIPlatts;
		private SymbolTracker myTracker;
		/// <summary>
		/// Set by the first LastTime or iterator request; until then nothing is requested from the
		/// server.
		/// </summary>
		private bool mySubscribedEver;
		private string myShortName;
		private string myLongName;
		private Aggregation myAggregation;
		private bool myGaplessIntraday;
		private string myQualifiedName;
		private readonly Finder myFinder;
		private AggregationStrategy myStrategy;
		private Date myLastHistoricDbDay;
		private Timer myCleanupTimer;
		private int myCleanupTimerTickCount;
		/// <summary>
		/// Smallest bar position touched by iterators since the last crop; 0 means nothing touched.
		/// </summary>
		private int myLastTouchedBarIndex;
		private bool isMyDataSourceExhausted;

		/// <summary>
		/// The default covers every day of the week, with open and close both 0 and a zero offset.
		/// </summary>
		static QuantumSeries()
		{
			TradingSession[] sessions = new TradingSession[] { new TradingSession(System.DayOfWeek.Monday, System.DayOfWeek.Sunday, 0, 0) };
			DEFAULT_TRADING_SESSIONS = CanonicalSession.BreakDown(sessions, new TimeSpan(0));
		}

		public TimeSeriesField[] Fields
		{
			get
			{
				return GetFieldsFor(myAggregation);
			}
		}

		public static TimeSeriesField[] GetFieldsFor(Aggregation ag)
		{
			if(ag.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Tick)
			 	return TICK_FIELD_STORAGE;
			if(ag.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.BATE)
				return BATE_FIELD_STORAGE;
			if(ag.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Intraday)
				return INTRADAY_FIELD_STORAGE;
			else //Daily like
				return DAILY_WEEKLY_MONTHLY_FIELD_STORAGE;
		}

		internal void OnNewDataStreamTime(DateTime t)
		{
			myStrategy.OnNewDataStreamTime(t);
		}

		public bool Expired
		{
			get
			{
				return (bool)myTuple.ReadField(StandardRecordFields.EXPIRED);
			}
		}

		public bool IsPlatts
		{
			get
			{
				return myAmIPlatts;
			}
		}

		public TimeSeriesField DefaultField
		{
			get
			{
				return GetDefaultFieldFor(myAggregation);
			}
		}

		/// <summary>
		/// BATE series have no single default field; tick series default to price and all others to
		/// close.
		/// </summary>
		public static TimeSeriesField GetDefaultFieldFor(Aggregation ag)
		{
			if(ag.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Tick)
				return StandardFields.Price;
			if(ag.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.BATE)
				return StandardFields.None;
			else
				return StandardFields.Close;
		}

		/// <summary>
		/// The first access sends the initial request when connected and otherwise only shows
		/// Pending. mySubscribedEver is set either way, so a later connection sends the request.
		/// </summary>
		public DateTime LastTime
		{
			get
			{	
				//Lazy subscription
				if (!mySubscribedEver)
				{
					if (myTracker.Kit.IsConnected())
						SendRequest(true);
					else
					{
						SetStatus(StatusCode.Pending, 
							new SimpleStatusDescription("Downloading"));
					}
					mySubscribedEver = true;
				}

				return myStrategy.GetLastDateTime();
			}
		}

		public DateTime FirstTime
		{
			get
			{
				return DateTime.MinValue;
			}
		}

		public bool HasFirstTime
		{
			get
			{
				return false;
			}
		} 


		public TimeSeriesDataInfo GetDataInfo()
		{
			return new TimeSeriesDataInfo();
		}

		private event TimelineIdentityChanged myTimelineIdentityChanged;
		private event TimelineChanged myTimelineChanged;
		private event LastTimeChanged myLastTimeChanged;
		private event global::DalleZo.Avalanche.TimeSeriesSuite.FirstTimeChanged myFirstTimeChanged;
		private event BarsInRangeChanged myBarsInRangeChanged;
		private event FieldsChanged myFieldsChanged;

		public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
		{
			//Lazy subscription
			if (!mySubscribedEver)
			{
				if (myTracker.Kit.IsConnected())
					SendRequest(true);
				else
				{
					SetStatus(StatusCode.Pending, 
						new SimpleStatusDescription("Downloading"));
				}
				mySubscribedEver = true;
			}

    		// The additional elements are read once and shared by the position search and the
    		// iterator, so both see the same combined timeline.
    		SeriesElement[] additionalElements = myStrategy.GetInstrumentBasedBars();
			int pos = FindBarPositionSmallerThanOrEqualTo(d);
			return new SeriesIterator(this, pos, additionalElements);
		}

		public object GetIdentity()
		{
			return this;
		}

		public Aggregation GetAggregation()
		{
			return myAggregation;
		}
	
		public CanonicalSession[] GetSessions()
		{
			return myStrategy.GetSessions();
		}

		public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
		{
			//Lazy subscription
			if (!mySubscribedEver)
			{
				if (myTracker.Kit.IsConnected())
					SendRequest(true);
				else
				{
					SetStatus(StatusCode.Pending, 
						new SimpleStatusDescription("Downloading"));
				}
				mySubscribedEver = true;
			}

			return myStrategy.NewTimeIterator(d);
		}

		/// <summary>
		/// Gapless affects only intraday strategies, but observers are told of a full timeline
		/// change in every case.
		/// </summary>
		public void SetGaplessIntraday(bool gapless)
		{
			if (myStrategy is IntradayAggregationStrategy)
				((IntradayAggregationStrategy)myStrategy).Gapless = gapless;

			if (myTimelineChanged != null)
				myTimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
		}


		public event TimelineIdentityChanged TimelineIdentityChanged
		{
			add
			{
				myTimelineIdentityChanged += value;
			}
			remove
			{
				myTimelineIdentityChanged -= value;
			}
		}

		public event TimelineChanged TimelineChanged
		{
			add
			{
				myTimelineChanged += value;
			}
			remove
			{
				myTimelineChanged -= value;
			}
		}

		public event LastTimeChanged LastTimeChanged
		{
			add
			{
				myLastTimeChanged += value;
			}
			remove
			{
				myLastTimeChanged -= value;
			}
		}		

		public event global::DalleZo.Avalanche.TimeSeriesSuite.FirstTimeChanged FirstTimeChanged
		{
			add
			{
				myFirstTimeChanged += value;
			}
			remove
			{
				myFirstTimeChanged -= value;
			}
		}

		public event BarsInRangeChanged BarsInRangeChanged
		{
			add
			{
				myBarsInRangeChanged += value;
			}
			remove
			{
				myBarsInRangeChanged -= value;
			}
		}

		public event FieldsChanged FieldsChanged
		{
			add
			{
				myFieldsChanged += value;
			}
			remove
			{
				myFieldsChanged -= value;
			}
		}

		public global::DalleZo.Avalanche.SymbolName SymbolName
		{
			get
			{
				return myTracker.GetSymbolName();	
			}	
		}

		/// <summary>
		/// Teardown order: stop the cleanup timer; drop the update and correction handlers if a
		/// qualified name was registered; unsubscribe only if a request was ever sent; detach from
		/// the tracker; dispose the strategy; then release the record.
		/// </summary>
		protected override void dispose()	
		{
			Trace.WriteLine("Quantum time series: destroying time series for " + myTracker.GetSymbolName());

			if (myCleanupTimer != null)
			{
				myCleanupTimer.Stop();
				myCleanupTimer.Dispose();
				myCleanupTimer  = null;
			}

			if(myQualifiedName != null)
			{
				myTracker.Kit.RemoveUpdateHandler(myQualifiedName, new UpdateHandler(ApplyUpdate));
				myTracker.Kit.RemoveCorrectionHandler(myQualifiedName, new CorrectionHandler(ApplyCorrection));
				myQualifiedName = null;
			}

			if (mySubscribedEver)
			{
				myStrategy.Unsubscribe();
			}

			myTracker.ClearSeries(this);
			myStrategy.Dispose();

			myTuple.FieldsChangedEvent -= new FieldsChangedDelegate(OnMyTupleChanged);
			myTuple.DecrementRefCount();
		}

		internal bool myInitialQuerySatisfied = false;
	
		/// <summary>
		/// The strategy is chosen from the aggregation type before anything else can call it. The
		/// record's TYPE field sets IsPlatts here, and later changes arrive through
		/// OnMyTupleChanged.
		/// </summary>
		internal QuantumSeries(SymbolTracker tracker, Aggregation aggregation, bool gaplessIntraday
		)
		{
			Trace.WriteLine("Quantum time series: creating time series for " + tracker.GetSymbolName());

			myTracker = tracker;
			myAggregation = aggregation;
			myGaplessIntraday = gaplessIntraday;
			myShortName = tracker.GetSymbolName().ToString();
			myLongName = tracker.GetSymbolName().ToString();
			myFinder = new Finder(this);

			if(aggregation.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.BATE)
				myStrategy = new BateAggregationStrategy(this);
			else if(aggregation.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Tick)
				myStrategy = new TickAggregationStrategy(this);
			else if(aggregation.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Intraday)
				myStrategy = new IntradayAggregationStrategy(this, aggregation.IntradayMinutes, myGaplessIntraday);
			else if(aggregation.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Daily)
				myStrategy = new DailyAggregationStrategy(this);
			else if(aggregation.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Weekly)
				myStrategy = new WeeklyAggregationStrategy(this);
			else if(aggregation.AggregationType == DalleZo.Avalanche.TimeSeriesSuite.AggregationType.Monthly)
				myStrategy = new MonthlyAggregationStrategy(this);
			
			myCleanupTimer = new Timer();
			myCleanupTimer.Interval = DELETE_SAMPLING_FREQUENCY_MS;
			myCleanupTimer.Tick += new EventHandler(OnCleanupTimerTick);
			myCleanupTimer.Start();

			myTuple = tracker.GetTuple();
			myTuple.FieldsChangedEvent += new FieldsChangedDelegate(OnMyTupleChanged);
			myTuple.ReadField(StandardRecordFields.EXPIRED);

			myAmIPlatts = (InstrumentType)myTuple.ReadField(StandardRecordFields.TYPE) == InstrumentType.PLATTS;
		}

		/// <summary>
		/// Resets everything tied to the old symbol state: handlers, names, bars, daily bars,
		/// multiplier and flags. It then tells observers the timeline identity changed and requests
		/// again if the series was ever subscribed. Until the new response arrives, updates are
		/// dropped because myInitialQuerySatisfied is false.
		/// </summary>
		public void OnSymbolExpired()
		{
			myTracker.Kit.RemoveUpdateHandler(myQualifiedName, new UpdateHandler(ApplyUpdate));
			myTracker.Kit.RemoveCorrectionHandler(myQualifiedName, new CorrectionHandler(ApplyCorrection));
			myShortName = myTracker.GetSymbolName().ToString();
			myLongName = myTracker.GetSymbolName().ToString();
			myStrategy.ClearBars();
			myLastDayTime = DateTime.Now.ToUniversalTime();
			myQualifiedName = null;
			isMyDataSourceExhausted = false;
			myInitialQuerySatisfied = false;
			myMultiplier = double.NaN;
			myCurrentDailyBar = OHLCVOi.CreateUndefined();
			myPreviousDailyBar = OHLCVOi.CreateUndefined();

			if (myTimelineIdentityChanged != null)
				myTimelineIdentityChanged(this);

			//Lazy subscription
			if (mySubscribedEver)
			{
				if (myTracker.Kit.IsConnected())
					SendRequest(true);
				else
				{
					SetStatus(StatusCode.Pending, 
						new SimpleStatusDescription("Downloading"));
				}
			}
		}

		internal void OnTimeZoneOffsetChanged(TimeSpan prev, TimeSpan nw)
		{
			myStrategy.OnTimeZoneOffsetChanged(prev, nw);
			if (myTimelineChanged != null)
				myTimelineChanged(this, DateTime.MinValue, DateTime.MaxValue);
		}

		/// <summary>
		/// A type change is acted on only when it newly sets IsPlatts, which changes how undefined
		/// closes read, so observers are renotified.
		/// </summary>
		private void OnMyTupleChanged(Record record, RecordField[] changedFields)
		{
			if (Array.IndexOf(changedFields, StandardRecordFields.EXPIRED) != -1)
			{
				if (myTimelineIdentityChanged != null)
				{
					myTimelineIdentityChanged(this);
				}
			}

			if (Array.IndexOf(changedFields, StandardRecordFields.TYPE) != -1)
			{
				if (((InstrumentType)myTuple.ReadField(StandardRecordFields.TYPE) == InstrumentType.PLATTS) && !myAmIPlatts)
				{
					myAmIPlatts = true;
					NotifyObservers();
				}
			}
		}

		/// <summary>
		/// Keeps the smallest position iterators have touched since the last crop, with 0 meaning
		/// none yet. Example: touches at 150, then 90, then 120 leave 90.
		/// </summary>
		internal void Touch(int bar)
		{
			if(bar < myLastTouchedBarIndex || myLastTouchedBarIndex == 0)//We are in reverse order so we keep the last index.
				myLastTouchedBarIndex = bar;
		}

		/// <summary>
		/// Called when bars are prepended or removed at the front, so the touched index keeps
		/// pointing at the same bar.
		/// </summary>
		internal void ShiftTouchedIndices(int diff)
		{
			if(diff != 0)
				myLastTouchedBarIndex += diff;
		}

		/// <summary>
		/// A new connection forgets the qualified name and the satisfied flag, so the next response
		/// registers the handlers again; it requests afresh only if the series had been subscribed.
		/// </summary>
		internal void OnServerConnectionEstablished()
		{	
			myInitialQuerySatisfied = false;
			myQualifiedName = null;
			isMyDataSourceExhausted = false;
			SetStatus(StatusCode.Ok, new SimpleStatusDescription("OK."));

			if (mySubscribedEver)
				SendRequest(true);
		}

		internal void OnServerConnectionTerminated()
		{
			myQualifiedName = null;
			SetStatus(StatusCode.Error, new SimpleStatusDescription("Disconnected from the server"));
		}

		public void OnConnectionAttemptFailed(Exception e)
		{
			SetStatus(StatusCode.Error, new SimpleStatusDescription(ExceptionFormatter.Format(e)));
		}
		
		/// <summary>
		/// Time and size of the last history request, which SendRequest uses to grow the size of
		/// quick follow-ups.
		/// </summary>
		private DateTime myLastQueryTime = DateTime.MinValue;
		private int myLastQueryBars = 200;

		/// <summary>
		/// Fallback last time while no bars exist; expiry resets it to the current UTC time.
		/// </summary>
		private DateTime myLastDayTime = DateTime.Now.ToUniversalTime();
		private double myMultiplier = double.NaN;
		private OHLCVOi myCurrentDailyBar = OHLCVOi.CreateUndefined();
		private OHLCVOi myPreviousDailyBar = OHLCVOi.CreateUndefined();
	
		internal IteratorVersion myIteratorVersion = new IteratorVersion();

		private void ApplyUpdate(QuantumUpdate update)
		{
			if (update.GetUpdateType() != UpdateType.UPDATETYPE_NEW
			)
				return;

			// Updates that arrive before the first history response are dropped. Until then
			// myMultiplier is NaN, and the bars they would extend do not exist yet.
			if (myInitialQuerySatisfied)
			{
				// Raw integer prices become Price values scaled by the current multiplier,
				// undefined prices become the undefined price, and other fields pass through
				// unchanged.
				Hashtable map = new Hashtable(update.Map.Count);
				IEnumerator it = update.Map.Keys.GetEnumerator();
				while (it.MoveNext())
				{
					RecordField f = (RecordField)it.Current;

					Object o = update.Map[f];
					if (f.FieldType == typeof(Price))
					{
						int iPrice = (int)o;
						if (Value.IsDefined(iPrice))
							map.Add(f, new Price(iPrice, myMultiplier));
						else
							map.Add(f, Value.UndefinedPrice);
					}
					else
						map.Add(f, o);
				}
				myStrategy.OnUpdate(map, update.GetUpdateType() == UpdateType.UPDATETYPE_REFRESH);
			}
		}

		/// <summary>
		/// Correction type 3 is handled as a daily update whatever the aggregation; other
		/// corrections reach the strategy only when they match this aggregation.
		/// </summary>
		private void ApplyCorrection(QuantumCorrection correction)
		{
			if(correction.GetCorrectionType() == 3)
			{
				OnDailyUpdate(	correction.GetTime(),
								correction.Open(),
								correction.High(),
								correction.Low(),
								correction.Close(),
								correction.Volume(),
								correction.OpenInt()	);
				return;
			}

			if(correction.Matches(myAggregation))
				myStrategy.OnCorrection(correction);
		}

		private void OnDailyUpdate(DateTime day, int open, int high, int low, int close, int volume, int openInterest)
		{
			myStrategy.OnDailyUpdate(day, open, high, low, close, volume, openInterest);
		}
		
		/// <summary>
		/// Requests 200 bars, but a follow-up within 10 seconds of the last request doubles the
		/// previous count, up to 10000; rapid scrolling thus asks for 200, 400, 800 and so on. The
		/// touched index is set to 199, below BARS_IN_MEMORY, and Touch only lowers a non-zero
		/// index, so the next crop removes nothing.
		/// </summary>
		private void SendRequest(bool initialRequest)
		{
			DateTime n = DateTime.Now.ToUniversalTime();
			int numBars = 200;

			if(myLastQueryTime <= n && n <= myLastQueryTime + TimeSpan.FromSeconds(10) && !initialRequest)
			{
				numBars = System.Math.Min(myLastQueryBars * 2, 10000);
			}

			myLastQueryTime = n;
			myLastQueryBars = numBars;
			myLastTouchedBarIndex = 199;

			myStrategy.GetMoreData(initialRequest, numBars);
		}
				
		internal void NotifyObservers()
		{
			NotifyObservers(DateTime.MinValue, DateTime.MaxValue);
		}

		internal void NotifyObservers(DateTime rangeFirst, DateTime rangeLast)
		{
			if (myBarsInRangeChanged != null)
				myBarsInRangeChanged(this, rangeFirst, rangeLast, StandardFields.All);
		}

		internal void NotifyObservers(DateTime rangeFirst, DateTime rangeLast, TimeSeriesField changedField)
		{
			if(myBarsInRangeChanged != null)
				myBarsInRangeChanged(this, rangeFirst, rangeLast, changedField);
		}

		internal void NotifyObserversOfTimelineChange()
		{
			NotifyObserversOfTimelineChange(DateTime.MinValue, DateTime.MaxValue);
		}

		/// <summary>
		/// Bumps the iterator version before raising the event, so handlers already see the new
		/// version.
		/// </summary>
		internal void NotifyObserversOfTimelineChange(DateTime from, DateTime to)
		{
			myIteratorVersion.IncrementVersion();

			if (myTimelineChanged != null)
				myTimelineChanged(this, from, to);
		}

		internal void NotifyObserversOfLastTimeChange()
		{
			if(myLastTimeChanged != null)
				myLastTimeChanged(this);
		}

		/// <summary>
		/// Returns the first out-of-order pair as [previous, current], or null when the bars are
		/// ordered; strict also rejects equal times. Example: times 1, 2, 2 fail the strict check
		/// and pass the non-strict one.
		/// </summary>
		private static DateTime[] IsAscending(ArrayList bars, bool strict)
		{
			if(bars.Count > 1)
			{
				DateTime prevTime = ((SeriesElement)bars[0]).GetDateTime();
				for(int i = 1; i < bars.Count; i++)
				{
					DateTime curTime = ((SeriesElement)bars[i]).GetDateTime();
					if((strict && curTime <= prevTime) ||  (!strict && curTime < prevTime))
						return new DateTime[] {prevTime, curTime};
					else
						prevTime = curTime;
				}
			}

			return null;
		}

		/// <summary>
		/// Same check over a stored collection.
		/// </summary>
		private static DateTime[] IsAscending(QuantumSeriesCollection bars, bool strict)
		{
			if(bars.Length > 1)
			{
				DateTime prevTime = bars.GetTimeFor(0);
				for(int i = 1; i < bars.Length; i++)
				{
					DateTime curTime = bars.GetTimeFor(i);
					if((strict && curTime <= prevTime) ||  (!strict && curTime < prevTime))
						return new DateTime[] {prevTime, curTime};
					else
						prevTime = curTime;
				}
			}

			return null;
		}

		internal SymbolTracker Tracker
		{
			get
			{
				return myTracker;
			}
		}

		/// <summary>
		/// Registering under the server's qualified name is what routes live updates and
		/// corrections to this series.
		/// </summary>
		private void SetQualifiedName(string name)
		{
			myQualifiedName = name;
			myTracker.QualifiedName = name;
			myTracker.Kit.AddUpdateHandler(name, new UpdateHandler(ApplyUpdate));
			myTracker.Kit.AddCorrectionHandler(name, new CorrectionHandler(ApplyCorrection));
		}

		private int FindBarPositionSmallerThanOrEqualTo(DateTime d)
		{
			SeriesElement[] additionalElements = myStrategy.GetInstrumentBasedBars();
			myFinder.SetTarget(d, additionalElements);
			return myFinder.Find(0, GetElementCount(additionalElements) - 1);
		}

		/// <summary>
		/// Server messages are shown as plain text and other exceptions are formatted, both
		/// prefixed with the symbol name.
		/// </summary>
		private void SetErrorStatus(Exception e)
		{
			string name = myTracker.GetSymbolName().ToString();
			string descr = (e is ServerErrorMessage) ? name + ": " + ((ServerErrorMessage)e).Message :
				name + ": " + ExceptionFormatter.Format(e);
			SetStatus(StatusCode.Error, new SimpleStatusDescription(descr));
		}

		/// <summary>
		/// A failed query also marks the source exhausted, which stops Expand until a crop or a
		/// reconnect clears it.
		/// </summary>
		private void OnQueryResultsError(Exception e)
		{
			SetErrorStatus(e);
			isMyDataSourceExhausted = true;
		}

		private static Date GetDateToWhichTickBelongs(DateTime utcTickTime, TimeSpan timeZoneOffset, CanonicalSession[] sessions, TimeSpan gracePeriod)
		{
			return TickTimeToDate.GetDateToWhichTickBelongs(utcTickTime, timeZoneOffset, sessions, gracePeriod);
		}

		public bool DataSourceExhausted
		{
			get
			{
				return isMyDataSourceExhausted;
			}
		}

		/// <summary>
		/// Asks for older history only once the initial response has arrived, while the source is
		/// not exhausted and no request is pending.
		/// </summary>
		internal void Expand()
		{
			if(isMyDataSourceExhausted || !myInitialQuerySatisfied)
				return;
			if(StatusCode != StatusCode.Pending)
			{
				if (myTracker.Kit.IsConnected())
					SendRequest(false);
				else
				{
					SetStatus(StatusCode.Pending, 
						new SimpleStatusDescription("Downloading"));
				}
			}
		}

		private delegate void SetQualifiedNameDelegate(string name);

		/// <summary>
		/// Example: 10 stored bars and 3 additional elements give 12 positions, since the
		/// additional elements replace the last stored bar.
		/// </summary>
		private int GetElementCount(SeriesElement[] additionalElements)
		{
			int myBarsLen = myStrategy.BarsCount;
			if(myBarsLen == 0)
				return additionalElements.Length;
			else//We do not constantly chenge the head of the timeline so head of the timeline is not an additional element.
				return myBarsLen - 1 + additionalElements.Length;
		}

		private void DbgCheckBars_FindAll()
		{
			for(int i = 0; i < myStrategy.BarsCount; i++)
			{
				DateTime time = myStrategy.GetDateTimeFor(i);
				myStrategy.FindBarPositionSmallerThanOrEqualToInMyBars(time);
			}
		}

		private void DbgCheckBars_FindHead()
		{
			DateTime time = myStrategy.FirstElementDateTime();
			time -= new TimeSpan(1);
		}

		private void DbgCheckBars_FindEnd()
		{
			DateTime endtm = myStrategy.LastElementDateTime();
			endtm += new TimeSpan(1);
			myStrategy.FindBarPositionSmallerThanOrEqualToInMyBars(endtm);
		}

		private void DbgCheckBars()
		{
			DbgCheckBars_FindAll();
			DbgCheckBars_FindHead();
			DbgCheckBars_FindEnd();
		}

		/// <summary>
		/// Runs once a minute but counts only ticks while not Pending. On the fourth counted tick
		/// observers are renotified; on the fifth the counter restarts and bars in front of the
		/// oldest touched position are cropped, keeping at least BARS_IN_MEMORY. Example: 1000 bars
		/// with touched index 900 give startFrom 899; since 1000 - 899 is under 200, startFrom
		/// becomes 800, leaving 200 bars.
		/// </summary>
		private void OnCleanupTimerTick(object sender, EventArgs e)
		{
			if(StatusCode == StatusCode.Pending)
				return;

			++myCleanupTimerTickCount;
        
			if(myCleanupTimerTickCount < LAZY_GUI_PERIOD)
				return;
        
			if(myCleanupTimerTickCount == LAZY_GUI_PERIOD)
			{
				NotifyObservers();
				NotifyObserversOfTimelineChange();
				NotifyObserversOfLastTimeChange();
				return;
			}

			myCleanupTimerTickCount = 0;
			if(myLastTouchedBarIndex > BARS_IN_MEMORY)
			{
				int startFrom = myLastTouchedBarIndex - 1;
				if(myStrategy.BarsCount - startFrom < BARS_IN_MEMORY)
					startFrom = myStrategy.BarsCount - BARS_IN_MEMORY;
				
				if(startFrom > 0)
				{
					myStrategy.RemoveBarsRange(0, startFrom);
					ShiftTouchedIndices(-startFrom);
					NotifyObservers();
					// Removed history must be downloadable again, so the exhausted flag is
					// cleared.
					isMyDataSourceExhausted = false;
				}
			}

			// The touched index restarts for the next period, and the strategy moves its expand
			// point to the new first bar.
			myLastTouchedBarIndex = 0;
			myStrategy.OnTimeSeriesCropped();
		}
	}
}
