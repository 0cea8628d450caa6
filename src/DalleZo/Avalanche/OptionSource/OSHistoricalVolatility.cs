/*
 * Computes two volatility series for one symbol over a date range: a historical volatility built
 * from close-price change factors, and a historical implied volatility for each bar, produced by
 * an OSHistImpVolCalc. An OSTimeSeriesReader supplies the bar times and closes. Its Changed events
 * and the calculator's Changed events both lead to onChanged, which only marks the object dirty
 * and notifies listeners. The actual work is deferred until Series is read; it then either
 * refreshes just the last bar or rereads and recalculates everything. Results are cached per bar
 * time as CalculationPointData, which lets a date-only input change rebuild the series without
 * recomputing and decides when the result counts as complete.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using System.IO;
using DataInspection;


namespace DalleZo.Avalanche.OptionSource
{
    public class OSHistoricalVolatility : IDisposable, ICalculationDetails, IDataInspection, StatusSource
    {
        private readonly int chunkDelta = 100;
        private int currentChunkSize = 100;

        /// <summary>
        /// Reentrancy guard: while Changed handlers are running, any further onChanged call,
        /// including one they trigger, is dropped rather than nested.
        /// </summary>
        private bool myInChangedEvent;
        private bool chunkReady;
        /// <summary>
        /// Set by onChanged and cleared by recalculateHIV and recalculateHV; together with
        /// myWasLastBarUpdateOnly it selects the fast or the full path in recalculateIfNeeded.
        /// </summary>
        private bool myIsDirty;
        /// <summary>
        /// Stays true only while every change reported since the last recalculation was a
        /// last-bar-only update; a single full change makes it false until the next recalculation.
        /// </summary>
        private bool myWasLastBarUpdateOnly;
        /// <summary>
        /// Passed as the multiplier to every StdDevCalc call, so the full-list HV and the last-bar
        /// HV use the same scale (about 15.87).
        /// </summary>
        private static readonly double STD_DEV_MULTIPLIER = Math.Sqrt(252);
        private IOSRecordSet myOSRecordSet;
        private OSTimeSeriesReader myReader;
        private OSHistImpVolCalc myHistImpVolCalc;
        /// <summary>
        /// Per-bar cache keyed by bar time. Base prices come from
        /// SynchronizeCalculationPointsSourceData, HV from UpdateCalculationPointsWithHV, and whole
        /// last-bar points from UpdateCalculationPoint; the dictionary is also handed to the
        /// calculator. Only HIVParametersChanged(true) clears it, so it survives date-only changes.
        /// </summary>
        private Dictionary<DateTime, CalculationPointData> myCalculationPoints = new Dictionary<DateTime, CalculationPointData>();

        /// <summary>
        /// Because this is a struct, Input returns a copy: callers must change a copy and assign it
        /// back, as SetAggregation does, for the setter logic to run.
        /// </summary>
        public struct SInput
        {
            public bool CalculateHV;
            public string Symbol;
            public DateTime FromDate;
            public DateTime ToDate;
            public int HistVolPeriod;
            public bool IsHistVolCentered;
            public bool HistVolIncludeIncomplete;
            public Aggregation Aggregation;
            /// <summary>
            /// Leaves an invalid input (empty symbol, period 0); CalculateHV keeps whatever value
            /// it had.
            /// </summary>
            public void Clear()
            {
                Symbol = String.Empty;
                FromDate = ToDate = DateTime.MinValue;
                HistVolPeriod = 0;
                IsHistVolCentered = false;
                HistVolIncludeIncomplete = false;
                Aggregation = Aggregation.Daily;
            }
            /// <summary>
            /// ToDate is now and FromDate 500 days earlier, with a 20-bar centered period; with the
            /// parameterless overload the symbol is empty, so IsValidSymbol is false.
            /// </summary>
            public void SetDefaults(string symbol)
            {
                Symbol = symbol;
                ToDate = DateTime.Now;
                FromDate = ToDate - new TimeSpan(500, 0, 0, 0);
                HistVolPeriod = 20;
                IsHistVolCentered = true;
                HistVolIncludeIncomplete = false;
                Aggregation = Aggregation.Daily;
                CalculateHV = true;
            }
            public void SetDefaults()
            {
                SetDefaults(String.Empty);
            }
            public void CopyFrom(SInput other)
            {
                this = other;
            }
            public bool IsValidSymbol
            {
                get { return !String.IsNullOrEmpty(Symbol); }
            }
            public bool IsValidDateRange
            {
                // An open-ended range counts as valid: it passes when FromDate is defined and
                // ToDate is not (per Value.IsDefined), otherwise FromDate must not be after
                // ToDate.
                get { return (Value.IsDefined(FromDate) && !Value.IsDefined(ToDate)) ||
                             (FromDate <= ToDate); }
            }
            public bool IsValidHistVolParams
            {
                // The smallest accepted period is 3 bars.
                get { return HistVolPeriod > 2; }
            }
            public bool IsValid
            {
                get { return IsValidSymbol && IsValidDateRange && IsValidHistVolParams; }
            }
            public bool IsEqualSymbol(SInput other)
            {
                return String.Equals(Symbol, other.Symbol, StringComparison.InvariantCultureIgnoreCase);
            }
            public bool IsEqualDateRange(SInput other)
            {
                return FromDate == other.FromDate && ToDate == other.ToDate;
            }
            public bool IsEqualHistVolParams(SInput other)
            {
                return HistVolPeriod == other.HistVolPeriod &&
                       IsHistVolCentered == other.IsHistVolCentered &&
                       HistVolIncludeIncomplete == other.HistVolIncludeIncomplete;
            }
            /// <summary>
            /// CalculateHV plays no part in this check, so toggling it alone makes the Input setter
            /// return early.
            /// </summary>
            public bool IsEqualTo(SInput other)
            {
                return IsEqualSymbol(other) &&
                       IsEqualDateRange(other) &&
                       IsEqualHistVolParams(other) &&
                       IsEqualAggregation(other);
            }
            /// <summary>
            /// True when symbol, HV parameters and aggregation all match, so only the dates or
            /// CalculateHV differ; the Input setter then keeps the cached points instead of
            /// clearing them.
            /// </summary>
            public bool IsOnlyPeriodChange(SInput other)
            {
                return IsEqualSymbol(other) && IsEqualHistVolParams(other) && IsEqualAggregation(other);
            }
            bool IsEqualAggregation(SInput other)
            {
                return Aggregation == other.Aggregation;
            }
            public bool IsValidHistImpVol { get { return Aggregation != Aggregation.Tick; } }
        }

        /// <summary>
        /// Holds two time axes. Times and HVTimes/HVPrices start HistVolPeriod bars before FromDate
        /// to cover the lookback, while HIVTimes/HIVPrices start at FromDate and may be trimmed to
        /// the calculator's chunk. Most updates replace these lists rather than change them, so a
        /// list reference a caller kept can stop reflecting later updates.
        /// </summary>
        public class SSeries
        {
            public IList<DateTime> Times = new List<DateTime>();
            public IList<double> Prices = new List<double>();
            public IList<DateTime> HIVTimes = new List<DateTime>();
            public IList<double> HIVPrices = new List<double>();
            public IList<double> PriceChgFactors = new List<double>();
            public IList<double> HistVols = new List<double>();
            public IList<double> HistImpVols = new List<double>();

            public IList<DateTime> HVTimes = new List<DateTime>();
            public IList<double> HVPrices = new List<double>();

            public double GetHistVol( int timeIndex )
            {
                return HistVols[ timeIndex ];
            }
            public double GetHistImpVol( int timeIndex )
            {
                // HistImpVols is aligned to the tail of Times. Example: with 120 times and 100
                // values, index 25 maps to 5, and index 10 maps to -10, which gives NaN.
                timeIndex -= Times.Count - HistImpVols.Count;
                if( timeIndex >= 0 )
                    return HistImpVols[ timeIndex ];
                return Double.NaN;
            }
            /// <summary>
            /// Resets only the five lists below; Times, HVTimes and HVPrices keep their contents.
            /// </summary>
            public void Clear()
            {
                HIVTimes = new List<DateTime>();
                HIVPrices = new List<double>();
                PriceChgFactors = new List<double>();
                HistVols = new List<double>();
                HistImpVols = new List<double>();
            }

            public bool IsNullOrEmpty
            {
                get
                {
                    // Only the HIV axis and HistVols are checked, so HistImpVols may be empty
                    // while this reports false.
                    if( HIVTimes == null || HIVPrices == null || HistVols == null )
                        return true;

                    if( HIVTimes.Count == 0 || HIVPrices.Count == 0 || HistVols.Count == 0 )
                        return true;

                    return false;
                }
            }
        }


        /// <summary>
        /// isLastBarUpdateOnly carries the combined flag from onChanged, not just the flag of the
        /// latest source event.
        /// </summary>
        public delegate void ChangedHandler(OSHistoricalVolatility source, bool isLastBarUpdateOnly);
        public delegate void StatusSourceCreatedHandler(StatusSource newSource);
        public delegate void StatusSourceDisposedHandler(StatusSource newSource);
        

        /// <summary>
        /// Starts from SetDefaults() and with no reader; the reader is created when an assigned
        /// Input counts as more than a date change and HIVParametersChanged(true) calls initReader.
        /// </summary>
        public OSHistoricalVolatility(IOSRecordSet osRecordSet)
        {
            myOSRecordSet = osRecordSet;
            myHistImpVolCalc = new OSHistImpVolCalc(osRecordSet);
            myHistImpVolCalc.Changed += myHistImpVolCalc_Changed;
            ForceRecalculate = false;
            myCurInput.SetDefaults();
            myHistImpVolCalc.StatusSourceCreated += new OSHistImpVolCalc.StatusSourceCreatedHandler(myHistImpVolCalc_StatusSourceCreated);
            myHistImpVolCalc.StatusSourceDisposed += new OSHistImpVolCalc.StatusSourceDisposedHandler(myHistImpVolCalc_StatusSourceDisposed);
            // myDataInspection and the other fields with initializers are already set here,
            // because initializers run before the constructor body.
            CreateDataInspection();
        }

        /// <summary>
        /// Each provider reads myCurSeries through a lambda at read time, so the many places that
        /// replace a series list with a new one are still seen by inspection. The calculator's own
        /// inspection is nested under "HistImpVolCalc".
        /// </summary>
        private void CreateDataInspection()
        {
            myDataInspection.Add("HistImpVolCalc", myHistImpVolCalc.myDataInspection, false);
            myDataInspection.AddDataProvider("Dates", new SeriesDataProviderImpl<DateTime>
                (new SeriesDataProviderImpl<DateTime>.ListSource(()=>myCurSeries.HIVTimes)));
            myDataInspection.AddDataEvents("Dates", new SimpleDataEventsImpl());
            myDataInspection.AddDataProvider("HistVols", new SeriesDataProviderImpl<double>
                (new SeriesDataProviderImpl<double>.ListSource(()=>myCurSeries.HistVols)));
            myDataInspection.AddDataEvents("HistVols", new SimpleDataEventsImpl());
            myDataInspection.AddDataProvider("HistImpVols", new SeriesDataProviderImpl<double>
                (new SeriesDataProviderImpl<double>.ListSource(()=>myCurSeries.HistImpVols)));
            myDataInspection.AddDataEvents("HistImpVols", new SimpleDataEventsImpl());
            myDataInspection.AddDataProvider("Prices", new SeriesDataProviderImpl<double>
                (new SeriesDataProviderImpl<double>.ListSource(() => myCurSeries.HIVPrices)));
            myDataInspection.AddDataEvents("Prices", new SimpleDataEventsImpl());
            myDataInspection.AddDataProvider("PriceChgFactors", new SeriesDataProviderImpl<double>
                (new SeriesDataProviderImpl<double>.ListSource(() => myCurSeries.PriceChgFactors)));
            myDataInspection.AddDataEvents("PriceChgFactors", new SimpleDataEventsImpl());
            myDataInspection.DataInspectionChanged += new DataInspection.DataInspectionChanged(myDataInspection_DataInspectionChanged);
        }

        void myDataInspection_DataInspectionChanged(IDataInspection sender, IList<ChangeEventData> eventData)
        {
            FireDataInspectionChanged(eventData);
        }

        void myHistImpVolCalc_DataInspectionChanged(IDataInspection sender, IList<ChangeEventData> eventData)
        {
            FireDataInspectionChanged(eventData);
        }

        private void FireDataInspectionChanged(IList<ChangeEventData> eventData)
        {
            if (myDataInspectionChanged != null)
                myDataInspectionChanged(this, eventData);
        }
        void myHistImpVolCalc_StatusSourceDisposed(StatusSource newSource)
        {
            if (StatusSourceDisposed != null)
                StatusSourceDisposed(newSource);
        }

        void myHistImpVolCalc_StatusSourceCreated(StatusSource newSource)
        {
            if (StatusSourceCreated != null)
                StatusSourceCreated(newSource);
        }

        /// <summary>
        /// myCurInput still holds the zero-valued struct at this point, so assigning Input normally
        /// takes the full clear-and-create-reader path.
        /// </summary>
        public OSHistoricalVolatility(IOSRecordSet osRecordSet, SInput inputParams)
        {
            myOSRecordSet = osRecordSet;
            myHistImpVolCalc = new OSHistImpVolCalc(osRecordSet);
            myHistImpVolCalc.Changed += myHistImpVolCalc_Changed;
            ForceRecalculate = false;
            CreateDataInspection();
            Input = inputParams;
        }

        public void InitRates(double interestRate, double dividendRate, bool useDefaultInterestRate, bool useDefaultDividendRate)
        {
            myHistImpVolCalc.InitRates(interestRate, dividendRate, useDefaultInterestRate, useDefaultDividendRate);
        }
        /// <summary>
        /// Unsubscribes before disposing, so the calculator cannot raise Changed into this object
        /// during teardown; the reader is released afterwards by deinitReader.
        /// </summary>
        public void Dispose()
        {
            if (myHistImpVolCalc != null)
            {
                myHistImpVolCalc.Changed -= myHistImpVolCalc_Changed;
                myHistImpVolCalc.Dispose();
                myHistImpVolCalc = null;
            }
            deinitReader();
        }

        private SInput myCurInput = new OSHistoricalVolatility.SInput();
        /// <summary>
        /// Order in the setter matters: parameters are cleared or kept first, then dates and prices
        /// are reread, and only then, for a date-only change, are the value lists rebuilt from the
        /// cache.
        /// </summary>
        public SInput Input
        {
            get { return myCurInput; }
            set
            {
                if (myCurInput.IsEqualTo(value))
                    return;
                // True when anything other than the dates changed, which means cached points and
                // series data must be discarded.
                bool wasNonPeriodChange = !myCurInput.IsOnlyPeriodChange(value);
                myCurInput = value;
                HIVParametersChanged(wasNonPeriodChange);
                UpdateDatesAndPrices();
                // For a date-only change the HIV axis already covers the new range, so cached
                // HIV/HV values are copied out instead of being recomputed.
                if (!wasNonPeriodChange)
                    RebuildDataFromCalculatedPoints();
                CheckInvariants();
            }
        }

        /// <summary>
        /// Rebuilds HistImpVols, HistVols and the calculator's lastGoodResult so each has one entry
        /// per HIVTimes entry, using NaN for any bar with no cached value.
        /// </summary>
        private void RebuildDataFromCalculatedPoints()
        {
            myCurSeries.HistImpVols.Clear();
            myCurSeries.HistVols.Clear();
            myHistImpVolCalc.lastGoodResult.Clear();
            for (int i = 0; i < myCurSeries.HIVTimes.Count; i++)
            {
                // A bar without a point uses a fresh CalculationPointData, whose nullable values
                // become NaN through the ?? fallbacks.
                CalculationPointData data = myCalculationPoints.ContainsKey(myCurSeries.HIVTimes[i]) ? myCalculationPoints[myCurSeries.HIVTimes[i]] : new CalculationPointData();
                myCurSeries.HistImpVols.Add(data.HistoricalImpliedVolatility ?? double.NaN);
                myCurSeries.HistVols.Add(data.HistoricalVolatility ?? double.NaN);
                myHistImpVolCalc.lastGoodResult.Add(data.HistoricalImpliedVolatility ?? double.NaN);
            }
        }

        private SSeries myCurSeries = new OSHistoricalVolatility.SSeries();
        /// <summary>
        /// Reading this property does the deferred work: pending changes are recalculated before
        /// the series is returned.
        /// </summary>
        public SSeries Series
        {
            get
            {
                CheckInvariants();
                recalculateIfNeeded();
                CheckInvariants();
                return myCurSeries;
            }
        }

        /// <summary>
        /// Returns the series as it stands, without triggering any recalculation.
        /// </summary>
        public SSeries GetCurrentSeries()
        {
            return myCurSeries;
        }

        public event ChangedHandler Changed;
        public event StatusSourceCreatedHandler StatusSourceCreated;
        public event StatusSourceDisposedHandler StatusSourceDisposed;

        
        /// <summary>
        /// Example: two events since the last recalculation, the first last-bar-only and the second
        /// full, leave myWasLastBarUpdateOnly false, so the next Series read takes the full path.
        /// </summary>
        private void onChanged(bool isLastBarUpdateOnly)
        {
            if (myInChangedEvent)
                return;
            myInChangedEvent = true;
            if (!myIsDirty)
                myWasLastBarUpdateOnly = isLastBarUpdateOnly;
            else
                myWasLastBarUpdateOnly = myWasLastBarUpdateOnly && isLastBarUpdateOnly;
            myIsDirty = true;
            if (Changed != null)
                Changed(this, myWasLastBarUpdateOnly);
            myInChangedEvent = false;
        }
        /// <summary>
        /// Once HIV is complete, the status moves to Available and the calculator's readers are
        /// cleared except those kept for the last bar.
        /// </summary>
        private void CheckComplete()
        {
            bool resultComplete = IsHIVResultComplete();
            CheckStatusChanged(resultComplete);
            if (resultComplete)
                ClearReaders(true);
        }
        /// <summary>
        /// Does nothing for tick aggregation, or when the result is complete and nothing changed. A
        /// last-bar-only change takes the cheap path when the result is complete or the calculator
        /// is already at its reader limit; otherwise the whole HIV series is redone.
        /// </summary>
        private void recalculateHIV()
        {
            if (!myCurInput.IsValidHistImpVol)
                return;
            bool resultComplete = IsHIVResultComplete();
            if (resultComplete && !myIsDirty)
                return;
            myIsDirty = false;
            if (myWasLastBarUpdateOnly)
            {
                if (resultComplete || myHistImpVolCalc.DownloadingReaderCount >= myHistImpVolCalc.currentReaderLimit)
                {
                    updateLastBarOnly();
                    return;
                }
            }
            updateSeries();            
        }
        /// <summary>
        /// Always recomputes the whole HV series; there is no incremental path here.
        /// </summary>
        private void recalculateHV()
        {
            myIsDirty = false;
            updateHVSeries();
        }
        /// <summary>
        /// The fast path skips the time refresh, the HV recalculation and the completeness check.
        /// On the full path, recalculateHIV must run before recalculateHV, because recalculateHV
        /// clears myIsDirty and recalculateHIV reads it.
        /// </summary>
        private void recalculateIfNeeded()
        {
            if (myIsDirty && myWasLastBarUpdateOnly)
            {
                myIsDirty = false;
                updateLastBarOnly();
                return;
            }
            UpdateTimes();
            recalculateHIV();
            recalculateHV();
            CheckComplete();
        }

        private StatusCode myStatusCode = StatusCode.Unknown;
        /// <summary>
        /// In this class the status only ever moves to Available, and the event fires once, on that
        /// move.
        /// </summary>
        private void CheckStatusChanged(bool resultComplete)
        {
            if (resultComplete && myStatusCode != StatusCode.Available)
            {
                myStatusCode = StatusCode.Available;
                if (StatusChangedEvent != null)
                    StatusChangedEvent(this);
            }
        }

        private void ClearReaders(bool keepLastBarReaders)
        {
            myHistImpVolCalc.ClearReaders(keepLastBarReaders);
        }
        /// <summary>
        /// Returns false for a date not on the HIV axis; otherwise passes that bar's close to the
        /// calculator's readiness check.
        /// </summary>
        public bool IsReadyFor( DateTime d )
        {
            if (!myCurSeries.HIVTimes.Contains(d))
                return false;
            int i = myCurSeries.HIVTimes.IndexOf(d);
            double para = myCurSeries.HIVPrices[i];
            return myHistImpVolCalc.isReadyFor(d, para);
        }
        private bool IsCalculatedFor(DateTime d)
        {
            return !myCalculationPoints.ContainsKey(d) || !myCalculationPoints[d].Valid;
        }
        /// <summary>
        /// Exposes the live cache dictionary itself, so changes made by callers affect completeness
        /// checks and later rebuilds.
        /// </summary>
        public Dictionary<DateTime, CalculationPointData> CalculationPoints
        {
            get { return myCalculationPoints; }
        }

        public bool IsResultComplete()
        {
            return IsHVResultComplete() && IsHIVResultComplete();
        }
        /// <summary>
        /// Reads as A || (B &amp;&amp; C &amp;&amp; D) because &amp;&amp; binds tighter than ||.
        /// Example: with a 20-bar period, the lookback is complete when there are more than 20 HV
        /// bars and the bar at index 20 is FromDate.
        /// </summary>
        public bool IsHVResultComplete()
        {
            return (myCurInput.CalculateHV && !myCurInput.IsValidDateRange) ||
            myCurSeries.HVPrices.Count == myCurSeries.HVTimes.Count && myCurSeries.HVTimes.Count > myCurInput.HistVolPeriod &&
            myCurSeries.HVTimes[myCurInput.HistVolPeriod] == myCurInput.FromDate;
        }

        /// <summary>
        /// Needs an initialized reader; returns the reader's bar time at offset 0 from FromDate.
        /// </summary>
        public DateTime CalculateFirstDate()
        {
            return myReader.GetTimeAtOffset(myCurInput.FromDate, 0);
        }

        /// <summary>
        /// Checking starts at the first bar, or at the calculator's lastValidDate when that is
        /// later than FromDate. The result is complete only if the HIV axis reaches back to that
        /// date, a point exists for it, and no point between it and ToDate is invalid.
        /// </summary>
        public bool IsHIVResultComplete()
        {
            DateTime firstDate = CalculateFirstDate();
            if (myHistImpVolCalc.lastValidDate != null && myHistImpVolCalc.lastValidDate>myCurInput.FromDate)
                firstDate = myHistImpVolCalc.lastValidDate.Value;
            if (myCurSeries.HIVTimes.Count == 0 || myCurSeries.HIVTimes[0] > firstDate)
                return false;

            return !this.CalculationPoints.Any(cp => cp.Key >= firstDate && cp.Key <= myCurInput.ToDate && !cp.Value.Valid)
                && this.CalculationPoints.ContainsKey(firstDate);
        }

        /// <summary>
        /// The lookback period's worth of leading values only covers bars before FromDate, so those
        /// values are dropped. The rest are written into the cache and the inspection events are
        /// raised.
        /// </summary>
        private void updateHVSeries()
        {
            CheckInvariants();
            UpdateHVDatesAndPrices();
            if (myCurSeries.HVTimes.Count == 0)
                return;
            myCurSeries.HistVols = HistVolCalc.StdDevCalc.CalcList(myCurSeries.PriceChgFactors, myCurInput.HistVolPeriod, !myCurInput.IsHistVolCentered, myCurInput.HistVolIncludeIncomplete, STD_DEV_MULTIPLIER);
            myCurSeries.HistVols = myCurSeries.HistVols.Skip(myCurInput.HistVolPeriod).ToList();

            
            UpdateCalculationPointsWithHV(myCurSeries.HVTimes.Skip(myCurInput.HistVolPeriod).ToList(), myCurSeries.HistVols);
            ((DataInspection.SimpleDataEventsImpl)myDataInspection.RootDataEvents["PriceChgFactors"]).Raise(myDataInspection.RootDataProviders["PriceChgFactors"]);
            ((DataInspection.SimpleDataEventsImpl)myDataInspection.RootDataEvents["HistVols"]).Raise(myDataInspection.RootDataProviders["HistVols"]);
        }
        /// <summary>
        /// Rereads the HIV axis, possibly trimmed to a chunk, then recomputes all HIV values,
        /// handing the calculator the shared cache of points.
        /// </summary>
        private void updateSeries()
        {
            CheckInvariants();
            UpdateDatesAndPrices();
            
            if (myCurSeries.HIVTimes.Count == 0)
                return;
            
            if (myCurInput.IsValidHistImpVol)
            {
                CheckInvariants();

                myCurSeries.HistImpVols = myHistImpVolCalc.Calculate(myCurSeries.HIVTimes, myCurSeries.HIVPrices, myCalculationPoints);

            }

            CheckInvariants();
        }
        /// <summary>
        /// Times uses the same lookback start as the HV axis.
        /// </summary>
        public void UpdateTimes()
        {
            myCurSeries.Times = myReader.ReadBarTimes( HVFromDate, myCurInput.ToDate );
        }
        private void CheckInvariants()
        {
        }
        /// <summary>
        /// The bar time HistVolPeriod bars before FromDate, so the first HV value at FromDate
        /// already has a full window behind it.
        /// </summary>
        public DateTime HVFromDate
        {
            get { return myReader.GetTimeAtOffset(myCurInput.FromDate, -myCurInput.HistVolPeriod); }
        }
        /// <summary>
        /// Base prices are written into the cache before the change factors are derived from the
        /// same close list.
        /// </summary>
        private void UpdateHVDatesAndPrices()
        {
            myCurSeries.HVTimes = myReader.ReadBarTimes(HVFromDate, myCurInput.ToDate);
            myCurSeries.HVPrices = myReader.ReadColDbl(StandardFields.Close, HVFromDate, myCurInput.ToDate);
            SynchronizeCalculationPointsSourceData(myCurSeries.HVTimes, myCurSeries.HVPrices);
            myCurSeries.PriceChgFactors = HistVolCalc.PriceChgFactorCalc.CalcList(myCurSeries.HVPrices);            
        }

        /// <summary>
        /// Does nothing without a reader. Reads the full FromDate..ToDate range, stores base
        /// prices, then asks the calculator how many trailing bars to work on. A result of 0 leaves
        /// the full lists in place and raises no events.
        /// </summary>
        private void UpdateDatesAndPrices()
        {
            if (myReader == null)
                return;

            int lastTimesCount = myCurSeries.HIVTimes != null ? myCurSeries.HIVTimes.Count : 0;
            int lastPricesCount = myCurSeries.HIVPrices != null ? myCurSeries.HIVPrices.Count : 0;
            IList<DateTime> times = myReader.ReadBarTimes(myCurInput.FromDate, myCurInput.ToDate);
            IList<double> prices = myReader.ReadColDbl(StandardFields.Close, myCurInput.FromDate, myCurInput.ToDate);
            myCurSeries.HIVTimes = times;
            myCurSeries.HIVPrices = prices;
            SynchronizeCalculationPointsSourceData(myCurSeries.HIVTimes, myCurSeries.HIVPrices);
            // Example: with 100 bars and the latest bar lacking a valid point at index 70, the
            // span is 30; if 20 bars were present before, 30 is used.
            lastTimesCount = Math.Max (lastTimesCount, myCurSeries.HIVTimes.Count - FindLastCalculatedPointIndex()); 

            int chunkSize = myHistImpVolCalc.Prepare(myCurSeries.HIVTimes, myCurSeries.HIVPrices, lastTimesCount-1);

            if (chunkSize == 0)
                return;

            // Keeps only the last chunkSize bars, preserving their order.
            myCurSeries.HIVTimes = myCurSeries.HIVTimes.Reverse().Take(chunkSize).Reverse().ToList();
            myCurSeries.HIVPrices = myCurSeries.HIVPrices.Reverse().Take(chunkSize).Reverse().ToList();
            Log.Info("Options available for {0} points/prices", chunkSize);
            // Dates is compared against the adjusted lastTimesCount, while Prices is compared
            // against the count from before the reread.
            if (myCurSeries.HIVTimes.Count != lastTimesCount)
                ((DataInspection.SimpleDataEventsImpl)myDataInspection.RootDataEvents["Dates"]).Raise(myDataInspection.RootDataProviders["Dates"]);
            if (myCurSeries.HIVPrices.Count != lastPricesCount)
                ((DataInspection.SimpleDataEventsImpl)myDataInspection.RootDataEvents["Prices"]).Raise(myDataInspection.RootDataProviders["Prices"]);
        }

        /// <summary>
        /// Scanning from the end, returns the index of the latest bar with no point or an invalid
        /// one; returns 0 when every bar is valid or the axis is empty.
        /// </summary>
        private int FindLastCalculatedPointIndex()
        {
            for (int i = myCurSeries.HIVTimes.Count - 1; i >= 0; i--)
                if (!myCalculationPoints.ContainsKey(myCurSeries.HIVTimes[i]) || !myCalculationPoints[myCurSeries.HIVTimes[i]].Valid)
                    return i;
            return 0;
        }

        /// <summary>
        /// Aligns dates to the tail so they match histVols one to one. An HV value already in the
        /// cache is never overwritten; a NaN in the new list is replaced with the cached value, and
        /// because the list passed in is HistVols itself, this also fills the series. Dates without
        /// a point are skipped.
        /// </summary>
        private void UpdateCalculationPointsWithHV(IList<DateTime> dates, IList<double> histVols)
        {
            dates = dates.Skip(dates.Count - histVols.Count).ToList();
            for (int i = 0; i < dates.Count; i++)
                if (myCalculationPoints.ContainsKey(dates[i]))
                {
                    if (!myCalculationPoints[dates[i]].HistoricalVolatility.HasValue || double.IsNaN(myCalculationPoints[dates[i]].HistoricalVolatility.Value))
                    {
                        myCalculationPoints[dates[i]].HistoricalVolatility = histVols[i];
                    }
                    // By this point the HV value exists, since it was either already cached or
                    // just assigned above.
                    if (double.IsNaN(histVols[i]) && ! double.IsNaN(myCalculationPoints[dates[i]].HistoricalVolatility.Value))
                    {
                        histVols[i] = myCalculationPoints[dates[i]].HistoricalVolatility.Value;
                    }
                }
        }

        /// <summary>
        /// Creates a point for any new date and always overwrites BasePrice; if the list lengths
        /// differ, the shorter one decides how many are processed.
        /// </summary>
        private void SynchronizeCalculationPointsSourceData(IList<DateTime> dates, IList<double> prices)
        {
            for (int i = 0, n = Math.Min(dates.Count, prices.Count); i < n; i++)
            {
                if (!myCalculationPoints.ContainsKey(dates[i]))
                    myCalculationPoints[dates[i]] = new CalculationPointData();
                myCalculationPoints[dates[i]].BasePrice = prices[i];
            }
        }

        /// <summary>
        /// Updates only the last bar when it is still the same bar as before. A new bar, or an
        /// empty axis, falls back to a full updateSeries. If ToDate is before the reader's last
        /// bar, that bar is outside the range and nothing happens.
        /// </summary>
        private void updateLastBarOnly()
        {
            CheckInvariants();
            DateTime lastTime = myReader.LastTime;
            if (myCurInput.ToDate < lastTime)
                return;
            if (myCurSeries.HIVTimes == null || myCurSeries.HIVTimes.Count == 0)
            {
                updateSeries();
                return;
            }
            DateTime lastSeriesTime = myCurSeries.HIVTimes.Last();
            if (lastSeriesTime != lastTime)
            {
                updateSeries();
                return;
            }
            int histPriceIndex = myCurSeries.HIVPrices.Count - 1;
            // At least two prices are needed, because the change factor compares the last close
            // with the one before it.
            if (histPriceIndex < 1)
                return;
            double newClose = myReader.ReadDbl(StandardFields.Close, lastTime, false);
            double lastClose = myCurSeries.HIVPrices.Last();
            // A close that is softly equal to the cached one skips the HV update, but the HIV and
            // the cache point are still refreshed below.
            bool priceChanged = !Value.IsSoftEqual(newClose, lastClose);
            if (priceChanged)
            {
                myCurSeries.HIVPrices[histPriceIndex] = newClose;
                double lastPriceChgFactor = HistVolCalc.PriceChgFactorCalc.CalcAt(myCurSeries.HIVPrices, histPriceIndex);
                myCurSeries.PriceChgFactors[myCurSeries.PriceChgFactors.Count - 1] = lastPriceChgFactor;
                double hv = HistVolCalc.StdDevCalc.CalcAt(myCurSeries.PriceChgFactors.Count - 1, myCurSeries.PriceChgFactors,
                    myCurInput.HistVolPeriod, !myCurInput.IsHistVolCentered, myCurInput.HistVolIncludeIncomplete, STD_DEV_MULTIPLIER);
                myCurSeries.HistVols[myCurSeries.HistVols.Count - 1] = hv;
                ((DataInspection.SimpleDataEventsImpl)myDataInspection.RootDataEvents["Prices"]).Raise(null);
                ((DataInspection.SimpleDataEventsImpl)myDataInspection.RootDataEvents["PriceChgFactors"]).Raise(null);
                ((DataInspection.SimpleDataEventsImpl)myDataInspection.RootDataEvents["HistVols"]).Raise(null);
            }
            #region CalculateSingle data extract
            String putSymbol; double putStrike; double putClose; String callSymbol; double callStrike; double callClose; bool p_expired;
            #endregion
            // Fills the put and call details used for the last bar; a NaN result keeps the
            // previous HistImpVols entry.
            double hivs = myHistImpVolCalc.CalculateSingle(lastSeriesTime, newClose, 
                out putSymbol,out putStrike, out putClose, out callSymbol, out callStrike, out callClose, out p_expired);
            if (!double.IsNaN(hivs) && myCurSeries.HistImpVols.Count > 0)
                myCurSeries.HistImpVols[myCurSeries.HistImpVols.Count - 1] = hivs;
            // Replaces the cached point for the last bar as a whole, so option details from an
            // earlier calculation of this bar are not kept.
            UpdateCalculationPoint(lastSeriesTime, newClose, putSymbol, putStrike, putClose,
                callSymbol, callStrike, callClose,
                myCurSeries.HistVols[myCurSeries.HistVols.Count-1],
                myCurSeries.HistImpVols.Count > 0 ? myCurSeries.HistImpVols[myCurSeries.HistImpVols.Count-1] : double.NaN, p_expired);

            // Records the put and call symbols chosen for the last bar in the calculator's
            // LastBarSymbols.
            myHistImpVolCalc.LastBarSymbols.Clear();
            myHistImpVolCalc.LastBarSymbols.Add(putSymbol);
            myHistImpVolCalc.LastBarSymbols.Add(callSymbol);
            CheckInvariants();
        }
        /// <summary>
        /// A NaN HIV is stored as null. The point counts as valid only when HIV is a number or
        /// exhausted is true, so an unresolved bar keeps IsHIVResultComplete false.
        /// </summary>
        private void UpdateCalculationPoint( DateTime lastSeriesDate, double lastCloseFromTS,String put, double putStrike, double putClose,
            String call, double callStrike, double callClose, 
            double hvValue, double hivValue, bool exhausted = false)
        {
            var data = new CalculationPointData
            {
                BasePrice = lastCloseFromTS, PutOption= put,  PutClose = putClose,
                PutStrike = putStrike, CallOption = call, CallClose = callClose, CallStrike = callStrike,
                HistoricalVolatility = hvValue,
                HistoricalImpliedVolatility = Double.IsNaN(hivValue) ? null : hivValue,
                Valid = exhausted || !Double.IsNaN(hivValue)
            };
            myCalculationPoints[lastSeriesDate] = data;
        }

        private bool isReaderReady()
        {
            return myReader != null && myReader.IsTimeSeriesReady;
        }
        /// <summary>
        /// An existing reader for the same symbol and aggregation is kept and only touched at
        /// FromDate; otherwise it is replaced. The direct call to myReader_Changed marks the object
        /// dirty so the first Series read recalculates. Returns false when the new reader reports a
        /// time-series error.
        /// </summary>
        private bool initReader()
        {
            if( myReader != null )
            {
                if (myReader.Symbol == myCurInput.Symbol && myReader.Aggregation == myCurInput.Aggregation)
                {
                    myReader.TouchTime(myCurInput.FromDate);
                    return true;
                }
                else
                {
                    deinitReader();
                }
            }
            // The calculator's aggregation is set before the new reader is created, so both work
            // on the same bars.
            myHistImpVolCalc.Aggregation = myCurInput.Aggregation;
            myReader = new OSTimeSeriesReader(myOSRecordSet.RecordSource.Kit, myCurInput.Symbol, false, myCurInput.Aggregation);
            myReader.TouchTime(myCurInput.FromDate);
            myReader.TouchTime(myCurInput.ToDate);
            myReader.Changed += myReader_Changed;
            myReader_Changed(myReader, false);
            return !myReader.IsTimeSeriesError;
        }
        private void deinitReader()
        {
            if( myReader != null )
            {
                myReader.Changed -= myReader_Changed;
                myReader.Dispose();
                myReader = null;
            }
        }
        private void myReader_Changed(OSTimeSeriesReader sender, bool isLastBarUpdateOnly)
        {
            onChanged(isLastBarUpdateOnly);
        }
        void myHistImpVolCalc_Changed(OSHistImpVolCalc source, bool isLastBarUpdateOnly)
        {
            onChanged(isLastBarUpdateOnly);
        }
        public bool ForceRecalculate { get; set; }
        /// <summary>
        /// With clearData, every cached value and the reader are reset. In both cases Times is
        /// reread and a full (not last-bar-only) change is signalled, forcing a full recalculation
        /// on the next Series read. This relies on a reader existing afterwards.
        /// </summary>
        public void HIVParametersChanged(bool clearData)
        {
            if (clearData)
            {
                Log.Info("HIV Parameters changed, clearing data");
                myHistImpVolCalc.ClearCalculatedValues();
                myCalculationPoints.Clear();
                myCurSeries.HIVTimes.Clear();
                myCurSeries.HIVPrices.Clear();
                if (myCurSeries.PriceChgFactors != null)
                    myCurSeries.PriceChgFactors.Clear();
                if (myCurSeries.HistImpVols != null)
                    myCurSeries.HistImpVols.Clear();
                if (myCurSeries.HistVols != null)
                    myCurSeries.HistVols.Clear();
                initReader();
            }
            UpdateTimes();
            onChanged(false);
        }
        /// <summary>
        /// Changing aggregation is never date-only, so this always clears data and recreates the
        /// reader.
        /// </summary>
        public void SetAggregation( Aggregation ag )
        {
            SInput tmp = Input;
            tmp.Aggregation = ag;
            Input = tmp;
        }

       /// <summary>
       /// Writes one "; "-separated row per cached point, in the dictionary's enumeration order
       /// with no sorting; historical volatility is not among the columns.
       /// </summary>
       void ICalculationDetails.ExportToFile(string fileName)
        {
            using (StreamWriter wr = new StreamWriter(fileName))
            {
                String sep = "; ";
                string hdr = "Date" + sep + "Base Price" + sep + "Put Option" + sep + "Put Close" + sep + "Put Strike" + sep + "Call Option" + sep +
                    "Call Close" + sep + "Call Strike" + sep + "Historical Implied Volatility";
                wr.WriteLine(hdr);
                foreach (DateTime date in myCalculationPoints.Keys)
                {
                    CalculationPointData data = myCalculationPoints[date];
                    string str = date.ToString() + sep + data.BasePrice + sep + data.PutOption + sep + data.PutClose + sep + data.PutStrike + sep + 
                        data.CallOption + sep + data.CallClose + sep + data.CallStrike + sep + data.HistoricalImpliedVolatility;
                        wr.WriteLine( str);
                }
            }
        }
        public IDictionary<String, IDataProvider> GetAvailableDataProviders()
        {
            return myDataInspection.GetAvailableDataProviders();
        }
        public IDictionary<String, IDataEvents> GetAvailableDataEvents()
        {
            return myDataInspection.GetAvailableDataEvents();
        }
        public IDictionary<String, IStatusEvents> GetAvailableStatusEvents()
        {
            return myDataInspection.GetAvailableStatusEvents();
        }
        public IDictionary<String, ILogEvents> GetAvailableLogEvents()
        {
            return myDataInspection.GetAvailableLogEvents();
        }

        /// <summary>
        /// Subscribers are kept in myDataInspectionChanged, which FireDataInspectionChanged
        /// invokes.
        /// </summary>
        public event DataInspectionChanged DataInspectionChanged
        {
            add { myDataInspectionChanged += value; }
            remove { myDataInspectionChanged -= value; }
        }

        
        #region StatusSource Members

        public StatusCode StatusCode
        {
            get { return myStatusCode; }
        }

        /// <summary>
        /// Builds a new description from the current code on each read.
        /// </summary>
        public StatusDescription StatusDescription
        {
            get { return new SimpleStatusDescription(myStatusCode); }
        }

        public event StatusChanged StatusChangedEvent;

        #endregion

        /// <summary>
        /// Initialized at declaration so CreateDataInspection can use it from either constructor.
        /// </summary>
        private CompositeDataInspectionImpl myDataInspection = new CompositeDataInspectionImpl();
        private DataInspectionChanged myDataInspectionChanged;
    }
}
