/*
 * ErrorTimeSeries is a series with no bars that reports Error with a caller-given description, yet
 * still answers timeline queries. TimeSeriesRecord keeps a TimeSeriesProxy and swaps its inner
 * series between one built from an expression and an ErrorTimeSeries. Both setters first release
 * any chart data source held. They then build the new inner series, create the proxy only if none
 * exists yet, and hand the series to the proxy before dropping their own reference. The proxy
 * object therefore stays the same across switches. Dispose releases the chart data source but
 * leaves the proxy alone.
 */
using System;

using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite 
{
    internal class ErrorTimeSeries: RefCountedImpl, TimeSeries, TimeSeriesSuite.Timeline, StatusSource, FieldCollection 
    {
   		/// <summary>
   		/// Listener lists kept by the explicit event accessors below. Nothing in this class invokes
   		/// them.
   		/// </summary>
   		private FieldsChanged myFieldsChangedDelegate;
		private BarsInRangeChanged myBarsInRangeListeners;
		private TimelineChanged myTimelineChangedDelegate;
		private TimelineIdentityChanged myTimelineIdentityChangedDelegate;
        private TimeSeriesSuite.LastTimeChanged myLastTimeChangedDelegate;
        private TimeSeriesSuite.FirstTimeChanged myFirstTimeChangedDelegate;

        private Aggregation myAggregation;
        private StatusDescription myStatusDescription;

        public ErrorTimeSeries(string errorDescription, Aggregation agg) {
            myStatusDescription = new SimpleStatusDescription(errorDescription);
            myAggregation = agg;
        }

        protected override void dispose() { // implement RefCount
            // do nothing
        }

        public event FieldsChanged FieldsChanged {
            add {
                myFieldsChangedDelegate = (FieldsChanged) Delegate.Combine(myFieldsChangedDelegate, value);
            }
            remove {
                myFieldsChangedDelegate = (FieldsChanged) Delegate.Remove(myFieldsChangedDelegate, value);
            }
        }

        public bool Expired {
            get {
                return true;
            }
        }

        public event BarsInRangeChanged BarsInRangeChanged {
            add {
                myBarsInRangeListeners = (BarsInRangeChanged) Delegate.Combine(myBarsInRangeListeners, value);
            }
            remove {
                myBarsInRangeListeners = (BarsInRangeChanged) Delegate.Remove(myBarsInRangeListeners, value);
            }
        }

        /// <summary>
        /// No bars exist, so the same shared empty iterator is returned for any date.
        /// </summary>
        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d) {
			return TimeSeriesSuite.Utilities.EmptyTimeSeriesIterator.Instance;
		}

		/// <summary>
		/// Built from FirstTime (DateTime.MinValue) and LastTime (today at midnight), with the flag
		/// set to true.
		/// </summary>
		public TimeSeriesDataInfo GetDataInfo() {
			return new TimeSeriesDataInfo(FirstTime, LastTime, true);
		}

        public event TimelineChanged TimelineChanged {
            add {
                myTimelineChangedDelegate = (TimelineChanged) Delegate.Combine(myTimelineChangedDelegate, value);
            }
            remove {
                myTimelineChangedDelegate = (TimelineChanged) Delegate.Remove(myTimelineChangedDelegate, value);
            }
        }

        /// <summary>
        /// The instance itself serves as the timeline identity, so each ErrorTimeSeries is its own
        /// identity.
        /// </summary>
        public object GetIdentity() {
            return this;
        }

        public event TimelineIdentityChanged TimelineIdentityChanged {
            add {
                myTimelineIdentityChangedDelegate = (TimelineIdentityChanged) Delegate.Combine(myTimelineIdentityChangedDelegate, value);
            }
            remove {
                myTimelineIdentityChangedDelegate = (TimelineIdentityChanged) Delegate.Remove(myTimelineIdentityChangedDelegate, value);
            }
        }

        public event LastTimeChanged LastTimeChanged {
            add {
                myLastTimeChangedDelegate = (LastTimeChanged) Delegate.Combine(myLastTimeChangedDelegate, value);
            }
            remove {
                myLastTimeChangedDelegate = (LastTimeChanged) Delegate.Remove(myLastTimeChangedDelegate, value);
            }
        }

        public event FirstTimeChanged FirstTimeChanged {
            add {
                myFirstTimeChangedDelegate = (FirstTimeChanged) Delegate.Combine(myFirstTimeChangedDelegate, value);
            }
            remove {
                myFirstTimeChangedDelegate = (FirstTimeChanged) Delegate.Remove(myFirstTimeChangedDelegate, value);
            }
        }

        /// <summary>
        /// Unlike the bar iterator, time iteration is handed to a simulated iterator built from d
        /// and the stored aggregation. Timeline queries therefore still receive times even though
        /// there are no bars.
        /// </summary>
        public TimeSeriesSuite.TimeIterator GetSmallerOrEqualTimeIterator(DateTime d) {
            return SimulatedTimeIterator.NewDefaultIteratorForAggregation(d, myAggregation);
        }

        /// <summary>
        /// Returns null rather than an empty array, so callers must check before using the result.
        /// </summary>
        public CanonicalSession[] GetSessions() {
            return null;
        }

        /// <summary>
        /// Today's date at midnight by the local clock, read again on each call, so the value moves
        /// forward when the day changes.
        /// </summary>
        public DateTime LastTime {
            get {
                return DateTime.Today;
            }
        }

        public DateTime FirstTime {
            get {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// False, so the DateTime.MinValue from FirstTime does not mark a real first bar.
        /// </summary>
        public bool HasFirstTime {
            get {
                return false;
            }
        }

        public Aggregation GetAggregation() {
            return myAggregation;
        }

        public StatusDescription StatusDescription {
            get {
                return myStatusDescription;
            }
        }

        public event StatusChanged StatusChangedEvent;

        public StatusCode StatusCode {
            get {
                return StatusCode.Error;
            }
        }

        /// <summary>
        /// A new empty array on each read. DefaultField still names StandardFields.Last, even
        /// though that field is not listed here.
        /// </summary>
        public TimeSeriesField[] Fields {
            get {
                return new TimeSeriesField[0];
            }
        }

        public TimeSeriesField DefaultField {
            get {
                return StandardFields.Last;
            }
        }
    }

    /// <summary>
    /// Holds one reference on myChartDataSource while it is set. The proxy holds the reference on
    /// whichever inner series it currently wraps.
    /// </summary>
    internal class TimeSeriesRecord: IDisposable {
        public TimeSeriesProperties TimeSeriesProperties;
        public TimeSeriesProxy TimeSeries;
        private ChartDataSource myChartDataSource;

        public TimeSeriesRecord(TimeSeriesProperties tsProps, Kit kit, string expr) {
            TimeSeriesProperties = tsProps;
            // TimeSeriesProperties must be assigned before this call, because SetExpression reads
            // it.
            SetExpression(kit, expr);
        }

        public TimeSeriesRecord(TimeSeriesProperties tsProps, string expr, string errDesc) {
            TimeSeriesProperties = tsProps;
            // Assigned first because SetError reads TimeSeriesProperties.Aggregation.
            SetError(expr, errDesc);
        }

        public void Dispose() {
            // The field is nulled after the release, so a second Dispose does not decrement the
            // count again.
            if (myChartDataSource != null) {
                myChartDataSource.DecrementRefCount();
                myChartDataSource = null;
            }
        }

        public void SetExpression(Kit kit, string expr) {
            // Releases the previous data source before replacing it, so switching expressions does
            // not leak its reference.
            if (myChartDataSource != null) {
                myChartDataSource.DecrementRefCount();
                myChartDataSource = null;
            }

            // The functions available to the expression come from the kit and this record's
            // properties. The new data source is then built from expr using them.
            FunctionCollection functionCollection = Charts.Expressions.ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, this.TimeSeriesProperties);
            myChartDataSource = Charts.Expressions.ChartDataSourceCreator.Create(functionCollection, expr, kit, this.TimeSeriesProperties, true);
                                                        
            TimeSeries ts = myChartDataSource.GetTimeSeries();

            // The proxy is created once and reused, so later SetExpression and SetError calls keep
            // the same TimeSeries object.
            if (this.TimeSeries == null) {
                this.TimeSeries = new TimeSeriesProxy();
            }
            this.TimeSeries.SetInnerTimeSeries(ts);
            // proxy has ref, so release ref from myChartDataSource.GetTimeSeries():
            ts.DecrementRefCount();
        }

        /// <summary>
        /// Unlike SetExpression, this leaves no data source behind. Dispose has nothing to release
        /// until SetExpression is called again.
        /// </summary>
        public void SetError(string expr, string errorDesc) {
            if (myChartDataSource != null) {
                myChartDataSource.DecrementRefCount();
                myChartDataSource = null;
            }

            // Takes the aggregation from TimeSeriesProperties, so this series' time iterator steps
            // by the same aggregation the properties name.
            TimeSeries errorTs = new ErrorTimeSeries(errorDesc, this.TimeSeriesProperties.Aggregation);
            if (this.TimeSeries == null) {
                this.TimeSeries = new TimeSeriesProxy();
            }
            this.TimeSeries.SetInnerTimeSeries(errorTs);
            // proxy has ref, so release the ref taken on construction:
            errorTs.DecrementRefCount();
        }
    }

}
