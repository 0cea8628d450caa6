/*
 * Computes a historical implied-volatility series for an option chain by averaging, on each date,
 * the Black-Scholes implied volatilities of the nearest put below and the nearest call above the
 * underlying price. Prepare and PrepareSingle walk dates from the newest backward and hand the
 * needed symbols and dates to a shared multi-reader, stopping once its reader limit is reached.
 * Calculate first reuses values cached in the calculation-point dictionary and keeps the newest
 * unbroken run of them, then computes older dates through CalculateSingle. When an option has no
 * close on a date even though its series is complete, it is marked exhausted and the search moves
 * on to the next strike. Per-date start symbols and a sentinel string record how far each search
 * has gone. Interest and dividend rates come from the record source's options and are refreshed on
 * its change event, and reader events are relayed as Changed and status-source events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.RecordSuite;

using DataInspection;

namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// Calculates Historical Implied Volatilitites for all options between first put below and first call above.
    /// </summary>
    public class OSHistImpVolCalc : IDisposable, IDataInspection
    {
        /// <summary>
        /// Holds the implied volatilities Calculate last produced for the newest continuous stretch
        /// of dates, oldest first. ResultCount reports its length and ClearCalculatedValues empties
        /// it.
        /// </summary>
        internal List<double> lastGoodResult = new List<double>();
        internal int currentReaderLimit = 10; // Only for when retrieving just one value
        /// <summary>
        /// Sentinel stored in the per-date start maps once the put or call search for that date has
        /// run out of symbols. CalculateSingle then returns NaN with exhausted set, without
        /// searching again.
        /// </summary>
        private const string SExhausted = "--EXHAUSTED--";
        
        private Aggregation myAggregation = Aggregation.Daily;

        /// <summary>
        /// Per date, the option symbol that a later search resumes from after a put or call had no
        /// close. Empty or absent means the search starts from the first symbol near the underlying
        /// price.
        /// </summary>
        Dictionary<Date, string> startPutForDate = new Dictionary<Date, string>();
        Dictionary<Date, string> startCallForDate = new Dictionary<Date, string>();

        /// <summary>
        /// Set by CalculateSingle to the bar time at which a put or call search ran out of symbols.
        /// ClearCalculatedValues resets it to null.
        /// </summary>
        internal DateTime? lastValidDate = null;

        public delegate void StatusSourceCreatedHandler(StatusSource newSource);
        public delegate void StatusSourceDisposedHandler(StatusSource newSource);
        private StatusSourceCreatedHandler StatusSourceCreatedEvent;
        private StatusSourceDisposedHandler StatusSourceDisposedEvent;

        /// <summary>
        /// Per option symbol, the latest date on which it was found to have no close despite a
        /// complete series. IsOptionExhaustedAt treats that date and every later date as exhausted.
        /// </summary>
        internal Dictionary<string, Date> myOptionsExhaustionDate = new Dictionary<string, Date>();

        public delegate void ChangedHandler(OSHistImpVolCalc source, bool isLastBarUpdateOnly);
        private ChangedHandler ChangedEvent;

        private IOSRecordSet myRecordSet;
        private OSInstrumentSource myRecordSource;
        private OSTimeSeriesMultiReader myReader;
        private double myInterestRate;
        private double myDividendRate;

        /// <summary>
        /// Composite through which the inner multi-reader is exposed for data inspection. Its
        /// change notices are re-raised from this object's DataInspectionChanged.
        /// </summary>
        internal CompositeDataInspectionImpl myDataInspection = new CompositeDataInspectionImpl();

        /// <summary>
        /// Constructor
        /// </summary>
        public OSHistImpVolCalc(IOSRecordSet recordSet)
        {
            myRecordSet = recordSet;
            // The reader must exist before linkEvents runs, because that method subscribes to its
            // events and registers it for inspection. InitRates with both flags true starts from
            // the record source's default rates.
            myReader = new OSTimeSeriesMultiReader(myRecordSet.RecordSource.Kit, true);

            InitRates(0, 0, true, true);
            linkEvents();
        }

        void myDataInspection_DataInspectionChanged(IDataInspection sender, IList<ChangeEventData> eventData)
        {
            if (DataInspectionChanged != null)
                DataInspectionChanged(this, eventData);
        }

        /// <summary>
        /// Each rate takes the record source's option default when its flag is true, and the given
        /// value otherwise; InitRates(0.05, 0, false, true) uses 5% interest and the source's
        /// dividend rate. A later OSOptionsChanged notice that differs from the current rates
        /// overwrites both with the source's values.
        /// </summary>
        public void InitRates(double interestRate, double dividendRate,
            bool useDefaultInterestRate, bool useDefaultDividendRate)
        {
            if (useDefaultInterestRate)
                myInterestRate = myRecordSet.RecordSource.OSOptions.InterestRate;
            else
                myInterestRate = interestRate;

            if (useDefaultDividendRate)
                myDividendRate = myRecordSet.RecordSource.OSOptions.DividendRate;
            else
                myDividendRate = dividendRate;
        }

        public void Dispose()
        {
            // Unsubscribes from the record source captured in linkEvents, then disposes the reader
            // through Clear.
            myRecordSource.OSOptionsChanged -= new OSInstrumentSourceEventHandler(RecordSource_OSOptionsChanged);
            Clear();
        }

        /// <summary>
        /// Triggered when an inner time series reader is created.
        /// </summary>
        public event StatusSourceCreatedHandler StatusSourceCreated 
        {
            add { StatusSourceCreatedEvent += value; }
            remove { StatusSourceCreatedEvent -= value; }
        }

        /// <summary>
        /// Triggered when an inner time series reader is disposed.
        /// </summary>
        public event StatusSourceDisposedHandler StatusSourceDisposed
        {
            add { StatusSourceDisposedEvent += value; }
            remove { StatusSourceDisposedEvent -= value; }
        }

        /// <summary>
        /// Triggered when a full or a last bar update is complete or its data may have changed.
        /// </summary>
        public event ChangedHandler Changed
        {
            add { ChangedEvent += value; }
            remove { ChangedEvent -= value; }
        }

        /// <summary>
        /// Clears all data.
        /// </summary>
        public void Clear()
        {
            // Disposing the reader leaves myReader null; other members that use it must check for
            // that.
            if (myReader != null)
            {
                myReader.Dispose();
                myReader = null;
            }
            // Notifies inspection listeners that the "Readers." entry was cleared; this also runs
            // when the reader was already gone.
            myDataInspection.RaiseDataInspectionChanged(myDataInspection, ChangeEventData.CreateChangeList(myDataInspection, ChangeType.Clear, "Readers."));
        }

        /// <summary>
        /// Resets the cached results and the per-date search state but keeps the per-option
        /// exhaustion dates and the readers, so options already found exhausted are still skipped.
        /// </summary>
        public void ClearCalculatedValues()
        {
            lastGoodResult.Clear();
            startPutForDate.Clear();
            startCallForDate.Clear();
            lastValidDate = null;
        }

        /// <summary>
        /// Walks dates from the newest backward, skipping the lastPreparedIndex + 1 newest ones,
        /// and stops at the first date PrepareSingle refuses. With 100 times and lastPreparedIndex
        /// -1 it starts at index 99; if 99, 98 and 97 succeed and 96 fails, it returns 3.
        /// </summary>
        public int Prepare(IList<DateTime> times, IList<double> underPrices, int lastPreparedIndex)
        {
            int last_prepared_index = lastPreparedIndex + 1;
            for (int ib = times.Count - last_prepared_index - 1; ib >= 0; ib--)
            {
                if (!PrepareSingle(times[ib], underPrices[ib]))
                    break;
                last_prepared_index++;
            }

            return last_prepared_index;
        }

        public int ResultCount
        {
            get
            {
                return lastGoodResult.Count;
            }
        }

        /// <summary>
        /// Seeds each date's value from HistoricalImpliedVolatility in calculationPoints, using NaN
        /// where the entry is absent or null. It keeps only the trailing run of non-NaN values,
        /// then computes older dates one at a time with CalculateSingle, newest first. The returned
        /// list has dates.Count entries, padded with leading NaN where needed.
        /// </summary>
        public IList<double> Calculate(IList<DateTime> dates, IList<double> underPrices, Dictionary<DateTime, CalculationPointData> calculationPoints)
        {
            var result = new List<double>();
            lastGoodResult.Clear();

            for (int ib = 0; ib < dates.Count; ib++)
            {
                if (calculationPoints.ContainsKey(dates[ib]))
                    lastGoodResult.Add(calculationPoints[dates[ib]].HistoricalImpliedVolatility ?? double.NaN);
                else
                    lastGoodResult.Add(double.NaN);
            }

            result.AddRange(lastGoodResult);

            int count_of_exhausted = 0;

            int start_from = lastGoodResult.Count;
            // Scans back from the last value to find where the newest unbroken run of non-NaN
            // values begins. With values [NaN, 0.2, NaN, 0.3, 0.4], start_from ends at 3; if the
            // last value is NaN it stays at Count, so nothing is kept.
            for (int ib = lastGoodResult.Count - 1; ib >= 0; ib--)
            {
                if (double.IsNaN(lastGoodResult[ib]))
                    break;
                start_from = ib;
            }

            // Chop off the beginning of the result until we have a continuous block of data if in the middle.
            result = result.AsEnumerable().Reverse().Take(lastGoodResult.Count - start_from).Reverse().ToList();
            // lastGoodResult and result now hold just that run; in the example both become [0.3,
            // 0.4].
            lastGoodResult = lastGoodResult.AsEnumerable().Reverse().Take(lastGoodResult.Count - start_from).Reverse().ToList();

            var tempList = new List<double>();
            // Starts at the newest date before the kept run: with 5 dates and 2 kept values it
            // computes index 2, then 1, then 0.
            for (int ib = dates.Count - lastGoodResult.Count - 1; ib >= 0; ib--)
            {
                string put, call;
                double put_strike, call_strike, put_close, call_close;
                bool exhausted;

                var theVal = CalculateSingle(dates[ib], underPrices[ib], out put, out put_strike, out put_close, out call, out call_strike, out call_close, out exhausted);

                // Calculated details only fill fields that are unset (null, empty, zero or NaN),
                // so values already stored for a date take precedence.
                var calculationPoint = calculationPoints.ContainsKey(dates[ib]) ? calculationPoints[dates[ib]] : new CalculationPointData();

                // Set all unset stuff. 
                if (calculationPoint.BasePrice == 0 || double.IsNaN(calculationPoint.BasePrice))
                    calculationPoint.BasePrice = underPrices[ib];

                if (string.IsNullOrEmpty(calculationPoint.PutOption))
                    calculationPoint.PutOption = put;
                if (!calculationPoint.PutClose.HasValue || calculationPoint.PutClose == 0 || Double.IsNaN(calculationPoint.PutClose.Value))
                    calculationPoint.PutClose = put_close;
                if (!calculationPoint.PutStrike.HasValue || calculationPoint.PutStrike == 0 || Double.IsNaN(calculationPoint.PutStrike.Value))
                    calculationPoint.PutStrike = put_strike;

                if (string.IsNullOrEmpty(calculationPoint.CallOption))
                    calculationPoint.CallOption = call;
                if (!calculationPoint.CallClose.HasValue || calculationPoint.CallClose == 0 || Double.IsNaN(calculationPoint.CallClose.Value))
                    calculationPoint.CallClose = call_close;
                if (!calculationPoint.CallStrike.HasValue || calculationPoint.CallStrike == 0 || Double.IsNaN(calculationPoint.CallStrike.Value))
                    calculationPoint.CallStrike = call_strike;

                if (!calculationPoint.HistoricalImpliedVolatility.HasValue)
                    calculationPoint.HistoricalImpliedVolatility = double.IsNaN(theVal) ? null : theVal;

                // A point counts as valid when it produced a number or when the option search for
                // that date has run out. Only absent or invalid entries are written back to the
                // dictionary.
                calculationPoint.Valid = exhausted || !double.IsNaN(theVal);

                if (!calculationPoints.ContainsKey(dates[ib]) || !calculationPoints[dates[ib]].Valid)
                    calculationPoints[dates[ib]] = calculationPoint;

                // Each computed value, NaN included, is prepended so tempList stays in date order.
                // count_of_exhausted counts consecutive NaN results and is reset by any number.
                if (!double.IsNaN(theVal))
                {
                    tempList.Insert(0, theVal);
                    count_of_exhausted = 0;
                }
                else
                {
                    tempList.Insert(0, theVal);
                    count_of_exhausted++;
                    // Ten NaN results in a row end the backward walk; the dates not reached are
                    // filled with NaN below.
                    if (count_of_exhausted >= 10)
                        break;
                }
            }
            lastGoodResult.InsertRange(0, tempList);
            result.InsertRange(0, tempList);
            // Pads the front so the output lines up index by index with dates.
            if (result.Count < dates.Count)
                result.InsertRange(0, Enumerable.Repeat(double.NaN, dates.Count - result.Count));

            return result;
        }

        /// <summary>
        /// Hands the put just below and the call just above underPrice to the multi-reader for date
        /// d. Returns false, which stops Prepare, when the price is undefined, the reader is gone,
        /// or the reader limit is reached and a needed symbol has no reader yet. A missing symbol
        /// is only logged, but it also makes the result false.
        /// </summary>
        public bool PrepareSingle(DateTime d, double underPrice)
        {
            if (Value.IsUndefined(underPrice))
            {
                Log.Info("Underprice undefined for " + d.ToString());
                return false;
            }

            if (myReader == null)
                return false;

            var putSymbol = myRecordSet.FindFirstPutSymbolBelow(underPrice, string.Empty);
            if (!string.IsNullOrEmpty(putSymbol))
            {
                // Symbols that already have a reader pass even at the limit; only new ones are
                // refused once DownloadingReaderCount reaches currentReaderLimit.
                if (myReader.DownloadingReaderCount >= currentReaderLimit && myReader.Find(putSymbol) == null)
                    return false;

                myReader.TouchDate(putSymbol, Date.From(d));
            }
            else
                Log.Info("Empty put for " + d.ToString());


            var callSymbol = myRecordSet.FindFirstCallSymbolAbove(underPrice, string.Empty);
            if (!string.IsNullOrEmpty(callSymbol))
            {
                if (myReader.DownloadingReaderCount >= currentReaderLimit && myReader.Find(callSymbol) == null)
                    return false;

                myReader.TouchDate(callSymbol, Date.From(d));
            }
            else
                Log.Info("Empty call for " + d.ToString());

            return !string.IsNullOrEmpty(putSymbol) && !string.IsNullOrEmpty(callSymbol);
        }

        /// <summary>
        /// Asks the reader whether the put below and the call above underPrice both have their
        /// record and the given date ready. Returns false at once for a missing reader,
        /// DateTime.MinValue or an undefined price.
        /// </summary>
        internal bool isReadyFor(DateTime d, double underPrice)
        {
            if (myReader == null || d == DateTime.MinValue || Value.IsUndefined(underPrice))
                return false;

            var putSymbol = myRecordSet.FindFirstPutSymbolBelow(underPrice, string.Empty);
            var put_ready = myReader.AreDateAndRecordReady(putSymbol, Date.From(d));

            var callSymbol = myRecordSet.FindFirstCallSymbolAbove(underPrice, string.Empty);
            var call_ready = myReader.AreDateAndRecordReady(callSymbol, Date.From(d));

            return put_ready && call_ready;
        }

        /// <summary>
        /// Averages the implied volatilities of the put below and the call above underPrice on d;
        /// with 0.22 and 0.26 it returns 0.24, and a NaN on either side makes the average NaN.
        /// Returns NaN with empty outputs when the inputs are unusable or a search for the date has
        /// run out, and sets exhausted only in the latter case.
        /// </summary>
        public double CalculateSingle(DateTime d, double underPrice, out string put, out double putStrike, out double putClose, out string call, out double callStrike, out double callClose, out bool exhausted)
        {
            if (myReader == null || d == DateTime.MinValue || Value.IsUndefined(underPrice))
            {
                exhausted = false;
                return CalculateSingleReturnEmpty(out put, out putStrike, out putClose, out call, out callStrike, out callClose);
            }

            var date = Date.From(d);

            // Days between d and today; this is added to the record's days to expiry to get the
            // time to expiry as of d.
            var daysDifference = (DateTime.Now.Date - d.Date).Days;

            var startPutSymbol = string.Empty;
            if (startPutForDate.ContainsKey(date))
                startPutSymbol = startPutForDate[date];
            if (startPutSymbol == SExhausted)
            {
                exhausted = true;
                return CalculateSingleReturnEmpty(out put, out putStrike, out putClose, out call, out callStrike, out callClose);
            }
            // Resumes below the symbol stored for this date, or starts from the first put below
            // the price when none is stored. A null result means no put remains, so the date is
            // marked with the sentinel.
            put = myRecordSet.FindFirstPutSymbolBelow(underPrice, startPutSymbol);
            if (put == null)
            {
                lastValidDate = d;
                startPutForDate[date] = SExhausted;
                exhausted = true;
                return CalculateSingleReturnEmpty(out put, out putStrike, out putClose, out call, out callStrike, out callClose);
            }

            var putDTE = myReader.ReadRecordInt(put, StandardRecordFields.DTE);

            const int denominator = 365; // Avalanche is IN years, not in 8 hour steps.

            // For example, a put with 30 days to expiry on a bar 10 days old gives 40 days and T =
            // 40 / 365, about 0.11 years.
            var putDatedDTE = putDTE + daysDifference;
            double putT = putDatedDTE / (double)denominator;
            putStrike = myReader.ReadRecordDbl(put, StandardRecordFields.STRIKE);
            putClose = myReader.ReadDbl(put, StandardFields.Close, date, false);

            // A NaN close while the series is still loading is left alone, since the data may yet
            // arrive; only a complete series without a close marks the option exhausted.
            if (double.IsNaN(putClose) && myReader.IsTimeSeriesReady(put))
            {
                // No close even though complete, try other
                SetOptionExhaustedAt(put, date);
                // The failed put becomes the start for this date's next search. The loop skips
                // puts already exhausted on or before this date and touches the next one so a
                // later call can read it. This call still uses the failed put's NaN close.
                startPutForDate[date] = put;
                do
                {
                    put = myRecordSet.FindFirstPutSymbolBelow(underPrice, put);
                }
                while (put != null && IsOptionExhaustedAt(put, date));
                if (put != null)
                    myReader.TouchDate(put, date);
                else
                {
                    lastValidDate = d;
                    startPutForDate[date] = SExhausted;
                }
            }

            var putCalc = BaseBSCalculator.ImpliedVolatility(
                underPrice, putStrike, putT, myInterestRate, myDividendRate,
                  true, putClose, 0.00);

            ///////////////////////////////////
            /// CALL

            var startCallSymbol = string.Empty;
            // The call side mirrors the put side. If its search has run out, the put result
            // already computed is discarded and NaN is returned with all outputs empty.
            if (startCallForDate.ContainsKey(date))
                startCallSymbol = startCallForDate[date];
            if (startCallSymbol == SExhausted)
            {
                exhausted = true;
                return CalculateSingleReturnEmpty(out put, out putStrike, out putClose, out call, out callStrike, out callClose);
            }
            call = myRecordSet.FindFirstCallSymbolAbove(underPrice, startCallSymbol);
            if (call == null)
            {
                lastValidDate = d;
                startCallForDate[date] = SExhausted;
                exhausted = true;
                return CalculateSingleReturnEmpty(out put, out putStrike, out putClose, out call, out callStrike, out callClose);
            }

            var callDTE = myReader.ReadRecordInt(call, StandardRecordFields.DTE);
            var callDatedDTE = callDTE + daysDifference;
            double callT = callDatedDTE / (double)(denominator);
            callStrike = myReader.ReadRecordDbl(call, StandardRecordFields.STRIKE);
            callClose = myReader.ReadDbl(call, StandardFields.Close, date, false);

            if (double.IsNaN(callClose) && myReader.IsTimeSeriesReady(call))
            {
                // No close even though complete, try other
                SetOptionExhaustedAt(call, date);
                startCallForDate[date] = call;
                do
                {
                    call = myRecordSet.FindFirstCallSymbolAbove(underPrice, call);
                }
                while (call != null && IsOptionExhaustedAt(call, date));
                if (call != null)
                    myReader.TouchDate(call, date);
                else
                {
                    lastValidDate = d;
                    startCallForDate[date] = SExhausted;
                }
            }

            var callCalc = BaseBSCalculator.ImpliedVolatility(
                underPrice, callStrike, callT, myInterestRate, myDividendRate,
                  false, callClose, 0.00);

            // Reaching this point means both searches found a symbol, so exhausted is false even
            // when a close was NaN.
            exhausted = false;

            var toReturn = (putCalc + callCalc) / 2d;

            return toReturn;
        }

        /// <summary>
        /// Keeps the latest date per option: marking day 10 after day 12 leaves day 12.
        /// </summary>
        internal void SetOptionExhaustedAt(string option, Date d)
        {
            if (!myOptionsExhaustionDate.ContainsKey(option) || myOptionsExhaustionDate[option] < d)
                myOptionsExhaustionDate[option] = d;
        }

        /// <summary>
        /// With the option marked on day 12, days 12 and later report exhausted and day 11 does
        /// not. An empty or null symbol is never exhausted.
        /// </summary>
        internal bool IsOptionExhaustedAt(string option, Date d)
        {
            if (string.IsNullOrEmpty(option))
                return false;
            return myOptionsExhaustionDate.ContainsKey(option) && myOptionsExhaustionDate[option] <= d;
        }

        private static double CalculateSingleReturnEmpty(out string put, out double putStrike, out double putClose, out string call, out double callStrike, out double callClose)
        {
            call = string.Empty;
            callStrike = 0;
            callClose = 0;
            put = string.Empty;
            putStrike = 0;
            putClose = 0;
            return double.NaN;
        }

        private void fireChanged(bool isLastBarUpdateOnly = false)
        {
            if (ChangedEvent != null)
                ChangedEvent(this, isLastBarUpdateOnly);
        }

        /// <summary>
        /// Captures the record source so Dispose can unsubscribe from the same instance. Then
        /// relays the reader's events and registers the reader as the "Readers" inspection entry.
        /// </summary>
        private void linkEvents()
        {
            myRecordSource = myRecordSet.RecordSource;
            myRecordSource.OSOptionsChanged += new OSInstrumentSourceEventHandler(RecordSource_OSOptionsChanged);

            myReader.Changed += this.myReader_Changed;
            myReader.TimeSeriesReaderCreated += new OSTimeSeriesMultiReader.TimeSeriesReaderCreatedHandler(myReader_TimeSeriesReaderCreated);
            myReader.TimeSeriesReaderDisposed += new OSTimeSeriesMultiReader.TimeSeriesReaderDisposedHandler(myReader_TimeSeriesReaderDisposed);
            myDataInspection.DataInspectionChanged += this.myDataInspection_DataInspectionChanged;
            myDataInspection.Add("Readers", myReader, true);
        }

        /// <summary>
        /// Both handlers pass the affected reader's status source on to this object's listeners.
        /// </summary>
        void myReader_TimeSeriesReaderDisposed(OSTimeSeriesReader reader)
        {
            if (StatusSourceDisposedEvent != null)
                StatusSourceDisposedEvent(reader.GetStatusSource());
        }

        void myReader_TimeSeriesReaderCreated(OSTimeSeriesReader reader)
        {
            if (StatusSourceCreatedEvent != null)
                StatusSourceCreatedEvent(reader.GetStatusSource());
        }

        private void unlinkEvents()
        {
            myRecordSet.RecordSource.OSOptionsChanged -= new OSInstrumentSourceEventHandler(RecordSource_OSOptionsChanged);
            myReader.Changed -= this.myReader_Changed;
        }

        /// <summary>
        /// Only changes from readers reporting IsReady are forwarded, so Changed listeners do not
        /// see partial loads.
        /// </summary>
        private void myReader_Changed(OSTimeSeriesReader source, bool isLastBarUpdateOnly)
        {
            if (source.IsReady)
                fireChanged(isLastBarUpdateOnly);
        }

        /// <summary>
        /// Number of open downloading time series readers in progress.
        /// </summary>
        public int DownloadingReaderCount
        {
            get
            {
                return myReader == null ? 0 : myReader.DownloadingReaderCount;
            }
        }

        /// <summary>
        /// Replaces both rates with the source's current values and fires a full Changed only when
        /// either differs beyond Value.IsSoftEqual's tolerance. A null options object is ignored.
        /// </summary>
        private void RecordSource_OSOptionsChanged(OSInstrumentSource source)
        {
            var curr_option = myRecordSet.RecordSource.OSOptions;
            if (curr_option == null)
                return;

            var new_int = myRecordSet.RecordSource.OSOptions.InterestRate;
            var new_div = myRecordSet.RecordSource.OSOptions.DividendRate;

            bool changed = !Value.IsSoftEqual(new_int, myInterestRate) || !Value.IsSoftEqual(new_div, myDividendRate);
            if (changed)
            {
                myInterestRate = new_int;
                myDividendRate = new_div;

                fireChanged();
            }
        }

        /// <summary>
        /// The aggregation of the inner OSTimeSeriesMultReader
        /// </summary>
        public Aggregation Aggregation
        {
            get { return myAggregation; }
            // The value is stored even without a reader, and is pushed to the reader while one
            // exists.
            set { myAggregation = value; if (myReader != null) myReader.Aggregation = value; }
        }

        /// <summary>
        /// These members use the reader directly, so call them only before Clear or Dispose.
        /// </summary>
        internal void DisposeSymbol(string symbol)
        {
            myReader.DisposeSymbol(symbol);
        }

        internal void ClearReaders(bool keepLastBarReaders)
        {
            myReader.Clear(keepLastBarReaders);
        }

        public IList<string> LastBarSymbols
        {
            get
            {
                return myReader.LastBarSymbols;
            }
        }

        #region Data Inspection
        /// <summary>
        /// The data inspection members forward to the composite that holds the reader.
        /// </summary>
        public IDictionary<string, IDataProvider> GetAvailableDataProviders()
        {
            return myDataInspection.GetAvailableDataProviders();
        }

        public IDictionary<string, IDataEvents> GetAvailableDataEvents()
        {
            return myDataInspection.GetAvailableDataEvents();
        }

        public IDictionary<string, IStatusEvents> GetAvailableStatusEvents()
        {
            return myDataInspection.GetAvailableStatusEvents();
        }

        public IDictionary<string, ILogEvents> GetAvailableLogEvents()
        {
            return myDataInspection.GetAvailableLogEvents();
        }

        public event DataInspectionChanged DataInspectionChanged;
        #endregion
    }
}
