/*
 * Holds one historical bar (open, high, low, close, volume, open interest and bar time) for a
 * symbol and raises FieldsChangedEvent when its values change. The bar is chosen either by an
 * index counted back from the newest bar or by a requested date, with optional gap filling, a
 * day-of-week mask and an intraday time range. The constructor checks the parameters and picks one
 * of two sources. One is a time series from the kit, which the record subscribes to and recomputes
 * from on status, last-time and bars-in-range events. The other is a historic record request,
 * whose fields are copied in OnRecordFieldsChanged. The date path can move from the first source
 * to the second while running. dispose releases whichever source is still held and tells
 * HistoricRTDRecordFactory the key is gone.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using System.Collections.Generic;

namespace DalleZo.Avalanche.HistoricRecord
{

	/// <summary>
	/// Provides implementation  of Record interface
	/// </summary>
	public class HistoricRTDRecord : RefCountedStatusSource, Record
	{
		#region TimeSeriesDisposed event
		/// <summary>
		/// Backing delegate for TimeSeriesDisposed. It is invoked directly, before the record gives
		/// up its time series, so that listeners can act while the series is still alive.
		/// </summary>
		private TimeSeriesDisposedDelegate myTimeSeriesDisposedEvent;
		public event TimeSeriesDisposedDelegate TimeSeriesDisposed
		{
			// Lock-free subscribe: the combined delegate is only stored if the field still holds
			// the value that was read. If another thread changed it in between, CompareExchange
			// returns a different reference and the loop retries with the new value, so no
			// subscription is lost.
			add { TimeSeriesDisposedDelegate oldValue; TimeSeriesDisposedDelegate newValue; do { oldValue = myTimeSeriesDisposedEvent; newValue = (TimeSeriesDisposedDelegate)global::System.Delegate.Combine(oldValue, value); } while (!ReferenceEquals(Interlocked.CompareExchange(ref myTimeSeriesDisposedEvent, newValue, oldValue), oldValue)); }
			remove { TimeSeriesDisposedDelegate oldValue; TimeSeriesDisposedDelegate newValue; do { oldValue = myTimeSeriesDisposedEvent; newValue = (TimeSeriesDisposedDelegate)global::System.Delegate.Remove(oldValue, value); } while (!ReferenceEquals(Interlocked.CompareExchange(ref myTimeSeriesDisposedEvent, newValue, oldValue), oldValue)); }
		}
		#endregion
		
        /// <summary>
        /// Becomes false once the record has no time series: when it was built for a bar request,
        /// after dispose, or after a date request gives the series up.
        /// </summary>
        public bool IsUsingTimeSeries()
        {
			return (myTimeSeries != null);
        }

		
		#region FieldsChangedEvent event
		private FieldsChangedDelegate myFieldsChangedEvent;
		public event FieldsChangedDelegate FieldsChangedEvent
		{
			add { FieldsChangedDelegate oldValue; FieldsChangedDelegate newValue; do { oldValue = myFieldsChangedEvent; newValue = (FieldsChangedDelegate)global::System.Delegate.Combine(oldValue, value); } while (!ReferenceEquals(Interlocked.CompareExchange(ref myFieldsChangedEvent, newValue, oldValue), oldValue)); }
			remove { FieldsChangedDelegate oldValue; FieldsChangedDelegate newValue; do { oldValue = myFieldsChangedEvent; newValue = (FieldsChangedDelegate)global::System.Delegate.Remove(oldValue, value); } while (!ReferenceEquals(Interlocked.CompareExchange(ref myFieldsChangedEvent, newValue, oldValue), oldValue)); }
		}
		#endregion
		
        /// <summary>
        /// Fields this record reports, in this order. SYMBOL is readable through ReadField but is
        /// not part of this list, so it is never reported as changed.
        /// </summary>
        private static RecordField[] ourFields = new RecordField[] { StandardRecordFields.OPEN, StandardRecordFields.HIGH, StandardRecordFields.LOW, StandardRecordFields.LAST, StandardRecordFields.BAR_TIME, StandardRecordFields.DATE, StandardRecordFields.VOLUME, StandardRecordFields.OPEN_INT };
        /// <summary>
        /// Returns the shared static array itself and not a copy, so every instance and caller sees
        /// the same array object.
        /// </summary>
        public RecordField[] GetFields()
        {
            return ourFields;
        }
        /// <summary>
        /// Appends one line of five pipe-separated columns (aggregation mask, RTD type, RTD name,
        /// caption, description), ended by a newline.
        /// </summary>
        private static void buildRtdFieldInfo(StringBuilder sb, string aggMask, string rtdType, string rtdName, string caption, string description)
        {
            sb.Append(aggMask).Append('|').Append(rtdType).Append('|').Append(rtdName).Append('|').Append(caption).Append('|').Append(description).Append('\n');
        }
        /// <summary>
        /// Writes the publisher field list, one line per field in ourFields order. BAR_TIME
        /// produces two lines; every other field produces at most one.
        /// </summary>
        public static void BuildRtdPublisherFieldListInfo(StringBuilder sb)
        {
            foreach (RecordField field in ourFields)
            {
                string rtdName = field.RtdName.Trim();
                // Fields whose trimmed RtdName is empty are left out of the published list.
                if (rtdName.Length == 0)
                {
                    continue;
                }
                // BAR_TIME is split by aggregation mask: the "I" line carries type "T" and the
                // "DWM" line carries type "D". Other fields use their own RtdFieldType under
                // "IDWM".
                if (field == StandardRecordFields.BAR_TIME)
                { // we need both, string and integer for bar time
                    buildRtdFieldInfo(sb, "I", "T", rtdName, field.Caption, field.Description);
                    buildRtdFieldInfo(sb, "DWM", "D", rtdName, field.Caption, field.Description);
                    continue;
                }
                buildRtdFieldInfo(sb, "IDWM", field.RtdFieldType, rtdName, field.Caption, field.Description);
            }
        }
        /// <summary>
        /// Values are only exposed in Ok or Error status. While the record is still downloading,
        /// the int.MinValue sentinel is returned instead of a partly filled value.
        /// </summary>
        int ReadIntField(RecordField field)
        {
            // Error is let through on purpose, so that values held before an error was set stay
            // readable.
            if (StatusCode != StatusCode.Ok && StatusCode != StatusCode.Error)
            {
                return int.MinValue;
            }
            if (field == StandardRecordFields.OPEN_INT)
            {
                return myOpenInterest;
            }
            // volume is long
            return int.MinValue;
        }

        /// <summary>
        /// Same status gate as ReadIntField. Only VOLUME has a value here, and long.MinValue stands
        /// for none.
        /// </summary>
        long ReadLongField(RecordField field)
        {
            if (StatusCode != StatusCode.Ok && StatusCode != StatusCode.Error)
            {
                return long.MinValue;
            }
            if (field == StandardRecordFields.VOLUME)
            {
                return myVolume;
            }
            // open interest is int
            return long.MinValue;
        }
        /// <summary>
        /// Maps the four price fields to the stored doubles. NaN means not ready or no value, and
        /// also covers any other field.
        /// </summary>
        double ReadDoubleField(RecordField field)
        {
            if (StatusCode != StatusCode.Ok && StatusCode != StatusCode.Error)
            {
                return double.NaN;
            }
            if (field == StandardRecordFields.OPEN)
            {
                return myOpen;
            }
            else if(field == StandardRecordFields.HIGH)
            {
                return myHigh;
            }
            else if (field == StandardRecordFields.LOW)
            {
                return myLow;
            }
            else if (field == StandardRecordFields.LAST)
            {
                return myClose;
            }
            return double.NaN;
        }
        /// <summary>
        /// Boxes the stored value in the type each field uses: a long for VOLUME, an int for
        /// OPEN_INT, a Price for the four prices, and a DateTime or a Date for the time fields. A
        /// field not handled here gives null.
        /// </summary>
        public object ReadField(RecordField field)
        {
            if (field == StandardRecordFields.SYMBOL)
            {
                return mySymbol;
            }
            else if(field == StandardRecordFields.VOLUME)
            {
                return ReadLongField(field);
            }
            else if(field == StandardRecordFields.OPEN_INT)
            {
                return ReadIntField(field);
            }
            else if(field == StandardRecordFields.OPEN || field == StandardRecordFields.HIGH || field == StandardRecordFields.LOW || field == StandardRecordFields.LAST)
            {
                return new Price(ReadDoubleField(field));
            }
			else if(field == StandardRecordFields.BAR_TIME)
			{
				// Tick, intraday and undefined bar times are returned as stored. Other
				// aggregations add 12 hours, so a daily bar stored at 00:00 is read as 12:00 on
				// the same day.
				if (!Value.IsDefined(myBarTime) || myAggregation == Aggregation.Tick || myAggregation.AggregationType == AggregationType.Intraday)
				{
					return myBarTime;
				}
				return myBarTime + TimeSpan.FromHours(12.0);
			}
            else if (field == StandardRecordFields.DATE)
            {
                // DATE is derived from myBarTime without the 12-hour shift, which is why every
                // change to the bar time reports both BAR_TIME and DATE.
                return Date.From(myBarTime);
            }
			return null;
		}
		
		/// <summary>
		/// Always false; assignments are accepted and ignored.
		/// </summary>
		public Boolean IsSnapshot
		{
			get { return false; }
			set { }
		}
		
		public void Refresh()
		{
            // do nothing
		}
		
		/// <summary>
		/// Always true, even while the status is still Downloading.
		/// </summary>
		public Boolean Initialized 
		{ 
			get { return true; }
		}
		
		/// <summary>
		/// Starts in Downloading status. The constructor normalizes the date, checks the parameters
		/// (setting Error and returning early on a bad combination), and then either requests a
		/// historic bar or subscribes to a time series. An early return leaves the record with no
		/// source and nothing subscribed.
		/// </summary>
		public HistoricRTDRecord(Kit kit, SymbolName symbol, EFillOption fillOpt, DayOfWeekMask dowMask, DateTime forWhen, Aggregation aggregation, TimeOfDayRange intradayTimeRange, int index, string key) : base(StatusCode.Downloading, new SimpleStatusDescription("Downloading"))
		{
			myKit = kit;
			mySymbol = symbol;
            myFillOption = fillOpt;
            myDowMask = dowMask;
            myRequestDate = forWhen;
            myIndex = index;
            myAggregation = aggregation;
			myIntradayTimeRange = intradayTimeRange;
			myKey = key;

			// The request date loses its time of day, and is then moved to the date that weekly
			// and monthly bars use.
			if (Value.IsDefined(myRequestDate))
			{
				myRequestDate = myRequestDate.Date;
				if (myAggregation == Aggregation.Weekly)
				{
					// Moves the date to the Friday of its Sunday-based week: Wednesday (3) gains 2
					// days, Saturday (6) goes back 1 day to the preceding Friday, and Sunday (0)
					// gains 5 days.
					myRequestDate += TimeSpan.FromDays(5 - (int)(myRequestDate.DayOfWeek));
				}
				else if (myAggregation == Aggregation.Monthly)
				{
					// Moves the date to the first of its month; for example, the 17th goes back 16
					// days to the 1st.
					myRequestDate -= TimeSpan.FromDays(myRequestDate.Day - 1);
				}
			}

			// A time range is only accepted with an intraday aggregation and must report IsValid;
			// otherwise the record stays in Error.
			if (myIntradayTimeRange != null)
			{
				if (!myAggregation.IsIntraday)
				{
					SetStatus(StatusCode.Error, new SimpleStatusDescription("Invalid parameter: Time range in aggregation other than Intraday"));
					return;
				}
				if (!myIntradayTimeRange.IsValid)
				{
					SetStatus(StatusCode.Error, new SimpleStatusDescription("Invalid parameter: Time range"));
					return;
				}
			}

            // requested date overrides index
            if (myIndex >= 0 && Value.IsDefined(myRequestDate))
            {
                // When both an index and a date are given, the date wins and the index becomes -1,
                // which the rest of the class reads as "no index".
                myIndex = -1;
            }


            // a date cannot be requested for intraday or tick aggregation
            if (Value.IsDefined(myRequestDate) && (myAggregation.AggregationType == AggregationType.Intraday || myAggregation == Aggregation.Tick))
            {
                SetStatus(StatusCode.Error, new SimpleStatusDescription("Invalid parameter: Date"));
                return;
            }
            // Any index, any fill option or any day mask needs the bar sequence of a time series;
            // a single historic bar request cannot provide that.
            bool useTimeSeries = (myIndex >= 0) || (myFillOption != EFillOption.None) || (myDowMask != null);
			
			// recent bars are taken from the time series
			if (!useTimeSeries)
			{
				// Even a plain date request uses the time series when the date is recent or in the
				// future. Older dates go to a one-off bar request.
				DateTime now = DateTime.UtcNow;
				if(myRequestDate > now)
				{
					useTimeSeries = true;
				}
				else
				{
					now = now.Date;
					if (myAggregation == Aggregation.Daily)
					{
						// Daily cutoff is two days before today's UTC date: on the 10th, requests
						// for the 8th or later use the time series and the 7th does not.
						now -= TimeSpan.FromDays(2);
						if (myRequestDate >= now)
						{
							useTimeSeries = true;
						}
					}
					else if (myAggregation == Aggregation.Weekly)
					{
						// Weekly cutoff is seven days back, so the normalized Friday of the
						// current or previous week usually falls on the time-series side.
						now -= TimeSpan.FromDays(7);
						if (myRequestDate >= now)
						{
							useTimeSeries = true;
						}
					}
					else if (myAggregation == Aggregation.Monthly)
					{
						// Monthly cutoff is the first of the current UTC month; a monthly request
						// (already moved to a 1st) for this month uses the time series and earlier
						// months do not.
						now -= TimeSpan.FromDays(now.Day - 1);
						if (myRequestDate >= now)
						{
							useTimeSeries = true;
						}
					}					
				}				
			}
			
            if (!useTimeSeries)
            {
				// Bar request path. myUsingBarRequest makes OnBarsInRangeChanged ignore
				// time-series events from then on.
				myUsingBarRequest = true;
				myWaitingForBarReply = true;
				SetStatus(StatusCode.Downloading, new SimpleStatusDescription("Downloading"));
				myRecord = ((RecordFacet)myKit).GetHistoricRecordFor(mySymbol, myRequestDate, myAggregation, true);

                // A record that is already Ok is copied at once, inside the constructor, so
                // FieldsChangedEvent fires before any caller has had a chance to subscribe.
                if (myRecord.StatusCode == StatusCode.Ok)
                {
                    OnRecordFieldsChanged(myRecord, myRecord.GetFields());
                }
                else
                {
                    // Otherwise the values arrive later through OnRecordFieldsChanged.
                    // OnRecordStatusChanged does nothing, so this record stays Downloading until
                    // the fields come.
                    myRecord.StatusChangedEvent += new StatusChanged(OnRecordStatusChanged);
                    myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnRecordFieldsChanged);
                }
				return;
            }
			else
			{
				// With a time range, a transient time template is registered and built from the
				// aggregation's intraday minutes. When the range is marked UTC, the current local
				// UTC offset is added to both ends, so 14:00 UTC at an offset of +60 becomes 900
				// minutes.
				var timeSeriesProperties =
					myIntradayTimeRange == null ?
					new SimpleTimeSeriesProperties(aggregation) :
					new SimpleTimeSeriesProperties(aggregation, TimeTemplatesManager.Instance.AddTransientTimeTemplate(new TimeTemplateEntry(
						myAggregation.IntradayMinutes,
						1,
						false,
						myIntradayTimeRange.From.TotalMinutes + (myIntradayTimeRange.IsUTC ? (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes : 0),
						myIntradayTimeRange.To.TotalMinutes + (myIntradayTimeRange.IsUTC ? (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes : 0),
						false,
						EAutoSessions.EASNone)));
				// The series is reference counted; dispose or a later switch to a bar request
				// calls DecrementRefCount on it exactly once and then clears the field.
				myTimeSeries = ((TimeSeriesFacet)myKit).GetTimeSeriesFor(mySymbol, timeSeriesProperties);

				if (myTimeSeries != null)
				{
					myTimeSeries.StatusChangedEvent += new StatusChanged(OnTimeSeriesStatusChanged);
					myTimeSeries.LastTimeChanged += new LastTimeChanged(OnLastTimeChanged);
					myTimeSeries.BarsInRangeChanged += new BarsInRangeChanged(OnBarsInRangeChanged);
				}
				else
				{
					// No series is subscribed in this case, so the Error status is final for this
					// record.
					SetStatus(StatusCode.Error, new SimpleStatusDescription("No data"));
					return;
				}

				myTimeSeries.GetSmallerOrEqualIterator(DateTime.Now);
				if (myTimeSeries.StatusCode == StatusCode.Ok)
				{
					// If the series is already Ok, no status event may follow, so the first
					// calculation is posted to the message queue and runs outside the constructor.
					MessageQueuePoster.Post(new StatusChanged(OnTimeSeriesStatusChanged), myTimeSeries);
				}
				}
		}

        #region Disposal mechanism
        /// <summary>
        /// Releases whichever source is still held and tells the factory, by key, that this record
        /// is gone. A series already given up by the date path is skipped, because its field is
        /// null.
        /// </summary>
        protected override void dispose()
        {
            if (myTimeSeries != null)
            {
                if (myTimeSeriesDisposedEvent != null)
                {
                    // Listeners are notified while the series is still subscribed and counted.
                    myTimeSeriesDisposedEvent(myTimeSeries);
                }
                // Unsubscribing with new delegate instances works because delegate equality
                // compares target and method.
                myTimeSeries.StatusChangedEvent -= new StatusChanged(OnTimeSeriesStatusChanged);
                myTimeSeries.LastTimeChanged -= new LastTimeChanged(OnLastTimeChanged);
                myTimeSeries.BarsInRangeChanged -= new BarsInRangeChanged(OnBarsInRangeChanged);
                myTimeSeries.DecrementRefCount();
                myTimeSeries = null;
            }
            if (myRecord != null)
            {
                myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(OnRecordFieldsChanged);
                myRecord.StatusChangedEvent -= new StatusChanged(OnRecordStatusChanged);
                myRecord.DecrementRefCount();
                myRecord = null;
            }
            // The factory is told on every dispose, whichever source was used.
            HistoricRTDRecordFactory.Instance.OnHistoricRecordDisposed(myKey);
        }
        #endregion

        #region Calculation - Filtering, Trading Hours and Filling Gaps
        /// <summary>
        /// Places barTime through the day traverser built from the mask at or before lastDate, then
        /// steps back index times through it.
        /// </summary>
        protected DateTime CalculateBarDate(DateTime lastDate, int index, DayOfWeekMask dowMask)
        {
            DayTraverser traverser = new DayTraverser(dowMask.BitMask, null);
            DateTime barTime;
            int traversedDays = 0;

            traverser.SetToSmallerOrEqualTime(out barTime, lastDate);
            for (; index > 0; --index)
            {
                traverser.Decrement(ref barTime, ref traversedDays);
            }
            return barTime;
        }

        /// <summary>
        /// Reports a bar with no data at barTime: each value goes back to its no-value sentinel,
        /// and only the fields that really changed are listed.
        /// </summary>
        protected void FireEventForEmptyBar(DateTime barTime)
        {
            List<RecordField> changedFields = new List<RecordField>();
            if (!double.IsNaN(myOpen))
            {
                changedFields.Add(StandardRecordFields.OPEN);
                myOpen = double.NaN;
            }
            if (!double.IsNaN(myHigh))
            {
                changedFields.Add(StandardRecordFields.HIGH);
                myHigh = double.NaN;
            }
            if (!double.IsNaN(myLow))
            {
                changedFields.Add(StandardRecordFields.LOW);
                myLow = double.NaN;
            }
            if (!double.IsNaN(myClose))
            {
                changedFields.Add(StandardRecordFields.LAST);
                myClose = double.NaN;
            }
            if (myVolume != long.MinValue)
            {
                changedFields.Add(StandardRecordFields.VOLUME);
                myVolume = long.MinValue;
            }
            if (myOpenInterest != int.MinValue)
            {
                changedFields.Add(StandardRecordFields.OPEN_INT);
                myOpenInterest = int.MinValue;
            }
            // A new bar time also changes DATE, so both are listed.
            if (myBarTime != barTime)
            {
                changedFields.Add(StandardRecordFields.BAR_TIME);
                changedFields.Add(StandardRecordFields.DATE);
                myBarTime = barTime;
            }
            if (StatusCode != StatusCode.Ok)
            {
                SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
            }
            // The event fires even when the list is empty, for example when the same empty bar is
            // reported again.
            if (myFieldsChangedEvent != null)
            {
                myFieldsChangedEvent(this, changedFields.ToArray());
            }
            return;
        }

        /// <summary>
        /// Linear interpolation between the two bars by tick position. With a value of 10 at day 0,
        /// 14 at day 2 and barTime at day 1, it gives (1/2)*(14-10)+10 = 12.
        /// </summary>
        private double InterpolateField(DateTime barTime, TimeSeriesIterator it1, TimeSeriesIterator it2, TimeSeriesField field)
        {
            double v11 = it1.ReadDoubleField(field);
            double v12 = it2.ReadDoubleField(field);
            DateTime t12 = it2.Time;

            // Two bars at the same time return the first value, which avoids a division by zero.
            if (t12.Ticks == it1.Time.Ticks)
            {
                return v11;
            }
            // interpolate
            return (barTime.Ticks - it1.Time.Ticks) * (v12 - v11) / (it2.Time.Ticks - it1.Time.Ticks) + v11;
        }

        /// <summary>
        /// Plain mean of the two bars' values for the field, ignoring barTime.
        /// </summary>
        private double AverageField(TimeSeriesIterator it1, TimeSeriesIterator it2, TimeSeriesField field)
        {
            double v11 = it1.ReadDoubleField(field);
            double v12 = it2.ReadDoubleField(field);

            return (v11 + v12) / 2;
        }

        /// <summary>
        /// Reports a synthesized bar at barTime whose prices are interpolated between it1 (earlier)
        /// and it2 (later). Volume and open interest are set to 0, because no trading is assumed.
        /// </summary>
        private void FireEventForInterpolatedBar(DateTime barTime, TimeSeriesIterator it1, TimeSeriesIterator it2)
        {
            // bounds checking: due to weekend filtering, both time iterators could become outside of time range
            if (it1.IsAtHead() || it2.IsAtHead())
            {
                return;
            }
            List<RecordField> changedFields = new List<RecordField>();
            double open = InterpolateField(barTime, it1, it2, StandardFields.Open);
            // NaN never equals anything, so a price that stays NaN is still reported as changed on
            // every call.
            if (myOpen != open)
            {
                changedFields.Add(StandardRecordFields.OPEN);
                myOpen = open;
            }
            double high = InterpolateField(barTime, it1, it2, StandardFields.High);
            if (myHigh != high)
            {
                changedFields.Add(StandardRecordFields.HIGH);
                myHigh = high;
            }
            double low = InterpolateField(barTime, it1, it2, StandardFields.Low);
            if (myLow != low)
            {
                changedFields.Add(StandardRecordFields.LOW);
                myLow = low;
            }
            double close = InterpolateField(barTime, it1, it2, StandardFields.Close);
            if (myClose != close)
            {
                changedFields.Add(StandardRecordFields.LAST);
                myClose = close;
            }
            // The 0 volume and open interest mark the bar as synthesized, not as missing (the
            // sentinel used for missing is MinValue).
            if (myVolume != 0)
            {
                changedFields.Add(StandardRecordFields.VOLUME);
                myVolume = 0;
            }
            if (myOpenInterest != 0)
            {
                changedFields.Add(StandardRecordFields.OPEN_INT);
                myOpenInterest = 0;
            }
            if (myBarTime != barTime)
            {
                changedFields.Add(StandardRecordFields.BAR_TIME);
                changedFields.Add(StandardRecordFields.DATE);
                myBarTime = barTime;
            }
            if (StatusCode != StatusCode.Ok)
            {
                SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
            }
            if (myFieldsChangedEvent != null)
            {
                myFieldsChangedEvent(this, changedFields.ToArray());
            }
            return;
        }
        /// <summary>
        /// Intraday selection by index. Without filling, the count is in real bars; with filling,
        /// it is in time-template slots, so empty slots count and get filled. myIndex is never a
        /// date here, because the constructor rejects dates for intraday aggregation.
        /// </summary>
        protected void CalculateAndFireEventForIntradayFilteredData()
        {
            int skip = myIndex;
            // No filling: the count is in real bars. For example, index 2 reaches the bar two
            // before the last.
            if (myFillOption == EFillOption.None)
            {
                TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
                while(skip > 0)
                {
                    bool ok = it.Decrement();
                    if (!ok)
                    {
                        break;
                    }
                    --skip;
                }
                // The series has fewer bars than the index asks for, so nothing is fired and the
                // current values stay as they are.
                if (skip > 0)
                {
                    return;
                }
                CheckAndFireFieldsChangedIfNeeded(it);
                return;
            }
            // step back the requested number of bars in the time template
            TimeIterator tit = myTimeSeries.GetSmallerOrEqualTimeIterator(myTimeSeries.LastTime);

            TimeSeriesDataInfo timeSeriesDataInfo = myTimeSeries.GetDataInfo();
            // Steps back through template slots until the count is used up or the slot falls
            // before the first bar. The loop can stop one slot before FirstBarTime.
            while (skip > 0 && tit.Time >= timeSeriesDataInfo.FirstBarTime)
            {
                tit.Decrement();
                --skip;
            }

            TimeSeriesIterator itTs;
            // The slot lies before the loaded data. While IsExhausted is false, older bars may
            // still be loaded, so the record waits and fires nothing.
            if (tit.Time < timeSeriesDataInfo.FirstBarTime)
            {
                // if it is less than the first time series time, first check  if data is exhausted
                if (!timeSeriesDataInfo.IsExhausted)
                {
                    return;
                }
                // we missed the first element of time series in previous steps
                if (myFillOption == EFillOption.Backwards || myFillOption == EFillOption.Interpolate)
                {
                    // With all history loaded, Backwards and Interpolate fall back to the first
                    // bar's prices, stamped at FirstBarTime with volume and open interest 0.
                    // Forward has no earlier bar and fires nothing.
                    itTs = myTimeSeries.GetSmallerOrEqualIterator(timeSeriesDataInfo.FirstBarTime);
                    CheckAndFireFieldsChangedIfNeeded(itTs, timeSeriesDataInfo.FirstBarTime.Ticks, 0);
                }
                return;
            }
         
            itTs = myTimeSeries.GetSmallerOrEqualIterator(tit.Time);
            // A real bar sits in this slot; passing its own time as the override leaves the bar
            // time unchanged.
            if (itTs.Time == tit.Time)
            {
                CheckAndFireFieldsChangedIfNeeded(itTs, tit.Time.Ticks);
                return;
            }

            // Backwards takes the prices of the next real bar, stamped at the slot time, with
            // volume and open interest 0.
            if (myFillOption == EFillOption.Backwards)
            {
                itTs.Increment();
                CheckAndFireFieldsChangedIfNeeded(itTs, tit.Time.Ticks, 0);
                return;
            }
            // Forward keeps the prices of the real bar at or before the slot.
            if (myFillOption == EFillOption.Forward)
            {
                CheckAndFireFieldsChangedIfNeeded(itTs, tit.Time.Ticks, 0);
                return;
            }

            //interpolate
            TimeSeriesIterator it1 = itTs;
            // it1 must stay on the earlier bar, so the later bar is reached through a copy;
            // incrementing itTs in place would move both.
            itTs = itTs.MakeCopy();
            itTs.Increment();

            FireEventForInterpolatedBar(tit.Time, it1, itTs);
        }


        /// <summary>
        /// Daily selection when a day-of-week mask is set. The target is either a mask day counted
        /// back by index from the last bar, or the requested date. Data at the target is then used
        /// as it is or filled according to myFillOption.
        /// </summary>
        protected void CalculateAndFireEventForDailyFilteredData()
        {
            //create simple date traverser for the days mask
            DayTraverser traverser = new DayTraverser(myDowMask.BitMask, null);
            DateTime barTime;
            int traversedDays = 0;
            int skip;
            // The index counts mask days, not real bars: barTime is placed through
            // SetToSmallerOrEqualTime on LastTime, then stepped back myIndex times.
            if (myIndex >= 0)
            {
                // first advance to the suitable index if we have index
                traverser.SetToSmallerOrEqualTime(out barTime, myTimeSeries.LastTime);
                for (skip = myIndex; skip > 0; --skip)
                {
                    traverser.Decrement(ref barTime, ref traversedDays);
                }
            }
            else
            {
                // A date request uses the normalized request date as it is, even when that date is
                // outside the mask.
                barTime = myRequestDate;
            }

            // now we need time series actual time or the one right before. This will tell us 
            // what data we have
            TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(barTime);

            // There is no bar at or before the target, so there is nothing to read or fill from
            // and no event fires.
            if (it.IsAtHead())
            {
                // the iterator with the index must falls within current time series data
                it.Decrement();
                return;
            }

            // A real bar exists on the target day and is used as it is.
            if (it.Time == barTime)
            {
                CheckAndFireFieldsChangedIfNeeded(it);
                return;
            }


            if (myFillOption == EFillOption.None)
            {
                // don't go back to get previous bar; simply signal no data for current bar
                FireEventForEmptyBar(barTime);
                return;
            }

            // Backwards takes the next real bar's prices, stamped on the target day with volume
            // and open interest 0.
            if (myFillOption == EFillOption.Backwards)
            {
                it.Increment();
                CheckAndFireFieldsChangedIfNeeded(it, barTime.Ticks, 0);
                return;
            }
            if (myFillOption == EFillOption.Forward)
            {
                // keep the old iterator/bar
                CheckAndFireFieldsChangedIfNeeded(it, barTime.Ticks, 0);
                return;
            }
            //interpolate
            TimeSeriesIterator it1 = it;
            // The copy keeps it1 on the earlier bar while the later bar is reached for
            // interpolation.
            it = it.MakeCopy();
            it.Increment();

            FireEventForInterpolatedBar(barTime, it1, it);
        }
        #endregion

        #region Event Subscriptions
        /// <summary>
        /// Runs the first calculation once the series is Ok, and hands any other non-downloading
        /// status on to this record. The date branch at the end can give up the series and switch
        /// to a bar request.
        /// </summary>
        protected void OnTimeSeriesStatusChanged(StatusSource src)
        {
            // Downloading is ignored, so the record keeps its own Downloading status until a
            // definite result arrives.
            if (src.StatusCode == StatusCode.Downloading)
            {
                return;
            }
            // Any other non-Ok status, such as Error, is copied with its description, and nothing
            // is calculated.
            if (src.StatusCode != StatusCode.Ok)
            {
                SetStatus(src.StatusCode, src.StatusDescription);
                return;
            }
			
            TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
            if (!it.IsAtHead())
            {
                // Remembers the newest bar time, so OnBarsInRangeChanged can tell a newly added
                // bar from an edit to an existing one.
                myLastKnownLastBarTime = it.Time;
            }

            // A masked daily request and any intraday request have their own calculations; plain
            // daily, weekly and monthly requests go on below.
            if (this.myAggregation.AggregationType == AggregationType.Daily && myDowMask != null)
            {
                CalculateAndFireEventForDailyFilteredData();
                return;
            }
            if (this.myAggregation.AggregationType == AggregationType.Intraday)
            {
                CalculateAndFireEventForIntradayFilteredData();
                return;
            }

            // Index takes precedence over Date
            if (myIndex >= 0)
            {
                // Index path: index 0 is the last bar and 1 the one before it. If stepping back
                // runs past the oldest bar, nothing is fired.
                it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
                if (it.IsAtHead())
                {
                    it.Decrement();
                    return;
                }
                // we go back the number of steps specified by myIndex (exclusive, i.e previous to the very last is 1)
                for (int i = 0; i < myIndex; ++i)
                {
                    it.Decrement();
                    if (it.IsAtHead())
                    {
                        it.Decrement();
                        return;
                    }
                }
                CheckAndFireFieldsChangedIfNeeded(it);
                return;
            }

            // The date path only looks at the series' last bar, not at the bar on the requested
            // date.
            it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);

            // we use myRequestDate
            if (!it.IsAtHead())
            {
                // When the last bar is the requested date, its values are reported.
                if (it.Time == myRequestDate)
                {
                    CheckAndFireFieldsChangedIfNeeded(it);
                }
                else
                {
                    // Otherwise the record becomes Ok and reports every field with whatever values
                    // it already holds, which are the sentinels if nothing was set before.
                    SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
                    if (myFieldsChangedEvent != null)
                    {
                        myFieldsChangedEvent(this, GetFields());
                    }
                }
                if (it.Time > myRequestDate)
                {
                    // if last available time on the time series is already past the requested date,
                    // dispose time series as we would not probably need it anymore
                    if (myTimeSeriesDisposedEvent != null)
                    {
                        myTimeSeriesDisposedEvent(myTimeSeries);
                    }
                    myTimeSeries.StatusChangedEvent -= new StatusChanged(OnTimeSeriesStatusChanged);
                    myTimeSeries.LastTimeChanged -= new LastTimeChanged(OnLastTimeChanged);
                    myTimeSeries.BarsInRangeChanged -= new BarsInRangeChanged(OnBarsInRangeChanged);
                    myTimeSeries.DecrementRefCount();
                    myTimeSeries = null;
                }
                return;
            }

            // The series has no bar at all, so listeners are notified before the series is
            // unsubscribed and released.
            if (myTimeSeriesDisposedEvent != null)
            {
                myTimeSeriesDisposedEvent(myTimeSeries);
            }

            // if we got to this point, then we haven't found the bar and we don't know if we
            // have all historic data we need.
            // we will switch to download using bar request and stop using time series
            myTimeSeries.StatusChangedEvent -= new StatusChanged(OnTimeSeriesStatusChanged);
            myTimeSeries.LastTimeChanged -= new LastTimeChanged(OnLastTimeChanged);
            myTimeSeries.BarsInRangeChanged -= new BarsInRangeChanged(OnBarsInRangeChanged);
            myTimeSeries.DecrementRefCount();
            myTimeSeries = null;

            myUsingBarRequest = true;
            myWaitingForBarReply = true;
            SetStatus(StatusCode.Downloading, new SimpleStatusDescription("Downloading"));
            // This is the same bar request as in the constructor. After this point myTimeSeries is
            // null and IsUsingTimeSeries returns false.
            myRecord = ((RecordFacet)myKit).GetHistoricRecordFor(mySymbol, myRequestDate, myAggregation, true);
            if (myRecord.StatusCode == StatusCode.Ok)
            {
                OnRecordFieldsChanged(myRecord, myRecord.GetFields());
            }
            else
            {
                myRecord.StatusChangedEvent += new StatusChanged(OnRecordStatusChanged);
                myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnRecordFieldsChanged);
            }
        }

        /// <summary>
        /// Takes no action on timeline changes.
        /// </summary>
        public void OnTimelineChanged(TimeSeries source, DateTime before, DateTime after)
        {
        }

        /// <summary>
        /// Recomputes when the series gains a new last bar. The dispatch is the same as in
        /// OnTimeSeriesStatusChanged, except that a date request looks for the bar at or before the
        /// requested date instead of the last bar.
        /// </summary>
        private void OnLastTimeChanged(Timeline source)
        {
            //when new data for time series is arrived
            if (this.myAggregation.AggregationType == AggregationType.Daily && myDowMask != null)
            {
                CalculateAndFireEventForDailyFilteredData();
                return;
            }
            if (this.myAggregation.AggregationType == AggregationType.Intraday)
            {
                CalculateAndFireEventForIntradayFilteredData();
                return;
            }
			
            if (myIndex >= 0)
            {
                // we use index
                // we will go back specified amount of bars in time series. By current rule we do not
                // count last bar (because it can update)
                TimeSeriesIterator it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
                if (it.IsAtHead())
                {
                    it.Decrement();
                    return;
                }
                // we go back the number of steps specified by myIndex (exclusive, i.e previous to the very last is 1)
                for (int i = 0; i < myIndex; ++i)
                {
                    it.Decrement();
                    if (it.IsAtHead())
                    {
                        it.Decrement();
                        return;
                    }
                }
                CheckAndFireFieldsChangedIfNeeded(it);
                return;
            }
            
            // we work with myRequestDate
            TimeSeriesIterator it1 = myTimeSeries.GetSmallerOrEqualIterator(myRequestDate);
            DateTime barTime = it1.Time;
            // No bar exists on or before the requested date, so no event fires.
            if (it1.IsAtHead())
            {
                return;
            }
            // Only an exact match on the requested date is reported. An earlier bar is neither
            // reported nor filled here.
            if (it1.Time == myRequestDate)
            {
                CheckAndFireFieldsChangedIfNeeded(it1);
            }

            if (barTime > myRequestDate)
            {
                // if last available time on the time series is already past the requested date,
                // dispose time series as we would not probably need it anymore
                if (myTimeSeriesDisposedEvent != null)
                {
                    myTimeSeriesDisposedEvent(myTimeSeries);
                }
                myTimeSeries.StatusChangedEvent -= new StatusChanged(OnTimeSeriesStatusChanged);
                myTimeSeries.LastTimeChanged -= new LastTimeChanged(OnLastTimeChanged);
                myTimeSeries.BarsInRangeChanged -= new BarsInRangeChanged(OnBarsInRangeChanged);
                myTimeSeries.DecrementRefCount();
                myTimeSeries = null;
            }		   
        }


        /// <summary>
        /// Handles edits to existing bars or the arrival of new ones. It is ignored once a bar
        /// request is in use. For plain aggregations it either treats the change as a new last bar
        /// or refreshes the current bar when that bar lies inside the changed range.
        /// </summary>
        private void OnBarsInRangeChanged(TimeSeries source, DateTime rangeFirst, DateTime rangeLast, TimeSeriesField changedField)
        {
            //when new data for time series is arrived
            if (myUsingBarRequest)
            {
                return;
            }

            if (this.myAggregation.AggregationType == AggregationType.Daily && myDowMask != null)
            {
                CalculateAndFireEventForDailyFilteredData();
                return;
            }
            if (this.myAggregation.AggregationType == AggregationType.Intraday)
            {
                CalculateAndFireEventForIntradayFilteredData();
                return;
            }
			
            // The range reaches past the newest bar seen so far. It only counts as a new bar if
            // the series' last bar is really newer.
            if (rangeLast > myLastKnownLastBarTime)
            {
                TimeSeriesIterator itt = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
                if (!itt.IsAtHead())
                {
                    DateTime ltt = itt.Time;
                    if (ltt > myLastKnownLastBarTime)
                    {
                        // The handler runs first and the remembered time is updated afterwards, so
                        // a later range ending at the same bar is not treated as new again.
                        OnLastTimeChanged(myTimeSeries);
                        myLastKnownLastBarTime = ltt;
                        return;
                    }
                }
            }
            // The current bar was edited; both paths below read it again without changing which
            // bar is selected.
            if (myBarTime >= rangeFirst && myBarTime <= rangeLast)
            {
                TimeSeriesIterator it;
                // Date path: a bar at a different time in the range is some other bar and is
                // ignored.
                if (Value.IsDefined(myRequestDate))
                {
                    it = myTimeSeries.GetSmallerOrEqualIterator(myRequestDate);
                    DateTime iterTime = it.Time;
                    if (iterTime != myRequestDate)
                    {
                        //this is on time series, but this is not our bar
                        return;
                    }
                    CheckAndFireFieldsChangedIfNeeded(it);
                    return;
                }
                // we use myIndex
                // we will go back specified amount of bars in time series. By current rule we do not
                // count last bar (because it can update)
                it = myTimeSeries.GetSmallerOrEqualIterator(myTimeSeries.LastTime);
                // Index path: same walk back from the last bar as in OnLastTimeChanged, with no
                // event if the series runs out.
                if (it.IsAtHead())
                {
                    it.Decrement();
                    return;
                }
                // we go back the number of steps specified by myIndex (exclusive, i.e previous to the very last is 1)
                for (int i = 0; i < myIndex; ++i)
                {
                    it.Decrement();
                    if (it.IsAtHead())
                    {
                        it.Decrement();
                        return;
                    }
                }
                CheckAndFireFieldsChangedIfNeeded(it);
                return;
            }	
        }

        /// <summary>
        /// Copies the listed fields from the requested record into this one, sets Ok and fires.
        /// Every field is reported, whichever fields the source listed.
        /// </summary>
        void OnRecordFieldsChanged(Record record, RecordField[] changedFields)
        {
            foreach (RecordField field in changedFields)
            {
                if (field == StandardRecordFields.OPEN)
                {
                    // Values are read from myRecord and not from the record argument, and cast to
                    // the types the source record boxes them in. DATE is not copied, because it is
                    // derived from the bar time.
                    myOpen = (double) (Price) myRecord.ReadField(StandardRecordFields.OPEN);
                }
                else if (field == StandardRecordFields.HIGH)
                {
                    myHigh = (double)(Price)myRecord.ReadField(StandardRecordFields.HIGH);
                }
                else if (field == StandardRecordFields.LOW)
                {
                    myLow = (double)(Price)myRecord.ReadField(StandardRecordFields.LOW);
                }
                else if (field == StandardRecordFields.LAST)
                {
                    myClose = (double)(Price)myRecord.ReadField(StandardRecordFields.LAST);
                }
                else if (field == StandardRecordFields.VOLUME)
                {
                    myVolume = (long)myRecord.ReadField(StandardRecordFields.VOLUME);
                }
                else if (field == StandardRecordFields.OPEN_INT)
                {
                    myOpenInterest = (int)myRecord.ReadField(StandardRecordFields.OPEN_INT);
                }
                else if (field == StandardRecordFields.BAR_TIME)
                {
                    myBarTime = (DateTime)myRecord.ReadField(StandardRecordFields.BAR_TIME);
                }
            }
            // Ok is set and the event raised on every reply, even one that lists no fields this
            // record knows.
            SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
            if (myFieldsChangedEvent != null)
            {
                myFieldsChangedEvent(this, GetFields());
            }
            // The waiting flag is cleared only after listeners have run.
            myWaitingForBarReply = false;
            return;
        }

        /// <summary>
        /// Status changes of the requested record are not mirrored, so an error there leaves this
        /// record in Downloading.
        /// </summary>
        void OnRecordStatusChanged(StatusSource source)
        {
        }
        #endregion
        #region Synchronization
        /// <summary>
        /// Copies the bar under the iterator into the fields and reports only what changed. A
        /// barTimeOverrideTicks of -1 keeps the bar's own time, which is safe because valid
        /// DateTime ticks are never negative. A volumeAndOpenIntOverride of 0 or more replaces both
        /// volume and open interest, and callers pass 0 for synthesized fill bars.
        /// </summary>
        void CheckAndFireFieldsChangedIfNeeded(TimeSeriesIterator it, long barTimeOverrideTicks = -1, int volumeAndOpenIntOverride = -1)
        {
            // An iterator with no bar to read leaves the values and status unchanged and fires
            // nothing.
            if (it.IsAtHead())
            {
                return;
            }

            List<RecordField> changedFields = new List<RecordField>();
            // Because of the NaN rule, a bar with a NaN price reports that price as changed on
            // every call.
            if (myOpen != it.ReadDoubleField(StandardFields.Open))
            {
                changedFields.Add(StandardRecordFields.OPEN);
                myOpen = it.ReadDoubleField(StandardFields.Open);
            }
            if (myHigh != it.ReadDoubleField(StandardFields.High))
            {
                changedFields.Add(StandardRecordFields.HIGH);
                myHigh = it.ReadDoubleField(StandardFields.High);
            }
            if (myLow != it.ReadDoubleField(StandardFields.Low))
            {
                changedFields.Add(StandardRecordFields.LOW);
                myLow = it.ReadDoubleField(StandardFields.Low);
            }
            if (myClose != it.ReadDoubleField(StandardFields.Close))
            {
                changedFields.Add(StandardRecordFields.LAST);
                myClose = it.ReadDoubleField(StandardFields.Close);
            }
            // override for synthesized bars
            if (myVolume != (volumeAndOpenIntOverride < 0 ? it.ReadLongField(StandardFields.Volume) : volumeAndOpenIntOverride))
            {
                changedFields.Add(StandardRecordFields.VOLUME);
                myVolume = (volumeAndOpenIntOverride < 0 ? it.ReadLongField(StandardFields.Volume) : volumeAndOpenIntOverride);
            }
            if (myOpenInterest != (volumeAndOpenIntOverride < 0 ? it.ReadIntField(StandardFields.OpenInterest) : volumeAndOpenIntOverride))
            {
                changedFields.Add(StandardRecordFields.OPEN_INT);
                myOpenInterest = (volumeAndOpenIntOverride < 0 ? it.ReadIntField(StandardFields.OpenInterest) : volumeAndOpenIntOverride);
            }
            // override for synthesized bars
            DateTime barTime = barTimeOverrideTicks == -1 ? it.Time : new DateTime(barTimeOverrideTicks);
            // Stamping a fill bar with the target time is what makes BAR_TIME and DATE change
            // while the prices may not.
            if (myBarTime != barTime)
            {
                changedFields.Add(StandardRecordFields.BAR_TIME);
                changedFields.Add(StandardRecordFields.DATE);
                myBarTime = barTime;
            }
            if (StatusCode != StatusCode.Ok)
            {
                SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
            }
            // The event fires even with an empty list, so listeners see every recalculation.
            if (myFieldsChangedEvent != null)
            {
                myFieldsChangedEvent(this, changedFields.ToArray());
            }
            return;
        }
        #endregion

		protected Hashtable myValues = new Hashtable();

        protected Kit myKit;
        protected SymbolName mySymbol;
        protected Aggregation myAggregation;
        protected int myIntradayMinutes;
		protected TimeOfDayRange myIntradayTimeRange;
		/// <summary>
		/// Key this record is registered under in HistoricRTDRecordFactory; it is passed back on
		/// dispose.
		/// </summary>
		protected string myKey;
        
        protected EFillOption myFillOption;
        protected DayOfWeekMask myDowMask;
        /// <summary>
        /// Bars to step back from the newest bar: 0 is the last bar, and -1 means a date request
        /// (or no index).
        /// </summary>
        protected int myIndex;
        /// <summary>
        /// Request date after normalization: time of day removed, weekly moved to a Friday, monthly
        /// moved to the 1st.
        /// </summary>
        protected DateTime myRequestDate;

        /// <summary>
        /// Once true, OnBarsInRangeChanged returns at once; it is set when the record relies on a
        /// historic bar request instead of the series.
        /// </summary>
        protected Boolean myUsingBarRequest;
        /// <summary>
        /// True from a bar request until its first reply has been copied.
        /// </summary>
        protected Boolean myWaitingForBarReply;

        /// <summary>
        /// Subscribed and counted series. It is null for bar requests and after release, and every
        /// release path unsubscribes and decrements before clearing it.
        /// </summary>
        protected TimeSeries myTimeSeries;


        /// <summary>
        /// Newest bar time seen in the series, compared against rangeLast to detect a new bar.
        /// </summary>
        protected DateTime myLastKnownLastBarTime;
        
        /// <summary>
        /// NaN, MinValue and UndefinedDateTime stand for "no value"; FireEventForEmptyBar puts them
        /// back, and the Read methods return them before Ok.
        /// </summary>
        protected double myOpen = double.NaN;
        protected double myHigh = double.NaN;
        protected double myLow = double.NaN;
        protected double myClose = double.NaN;
        protected long myVolume = long.MinValue;
        protected int myOpenInterest = int.MinValue;
        protected DateTime myBarTime = Value.UndefinedDateTime;
        /// <summary>
        /// Historic record used by the bar request path; its reference count is released in
        /// dispose.
        /// </summary>
        protected Record myRecord;
	}
}
