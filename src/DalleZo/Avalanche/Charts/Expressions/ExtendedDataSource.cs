/*
 * Turns one extended function call into a chart data source. The constructor asks
 * ExtendedExpressionGenerator for a plain expression, a display name and input parameters. It then
 * parses "=" plus that expression with the layer object expression functions into an inner data
 * source. The time series, format and time zone come from that inner source, and the series is
 * fetched once and cached. The ergonomic name is built on first request, each getter hands out a
 * new reference, and dispose releases the cached objects and the inner source.
 */
using System;
using System.Runtime.CompilerServices;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.ExtendedFunctionsCommon;
using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.Charts.Expressions {
    /// <summary>
    /// Reimplementation of the data source class to support extended functions.
    /// </summary>
    [Serializable]
    public class ExtendedDataSource : RefCountedImpl, ChartDataSource, FieldCollection {
        private Kit myKit;
        private string myExpression;
        private string myDisplayName;
        private string[] myInputParameters;
        private TimeSeriesProperties myTimeSeriesProperties;
        private ChartDataSource myDataSource;
        private TimeSeries myTimeSeries;
        private SimpleErgonomicName myErgonomicName;

        public ExtendedDataSource(Kit kit, TimeSeriesProperties tsprops, string name, string[] parameters) {
            myKit = kit;
            myTimeSeriesProperties = tsprops;
            myDataSource = null;
            // Create the necessary ExtendedExpressionGenerator
            ExtendedExpressionGenerator eeg = new ExtendedExpressionGenerator(name, parameters, false);
            // And get access to the necessary information
            this.myExpression = eeg.Expression;
            // A null expression becomes "0", so the inner source is parsed from "=0".
            if (this.myExpression == null) this.myExpression = "0";
            this.myDisplayName = eeg.DisplayName;
            this.myInputParameters = eeg.InputParameters;
            // These are the functions the generated expression can call, built from the same kit
            // and time series properties.
            FunctionCollection fc = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit, myTimeSeriesProperties);
            // Create the data source based on the user supplied expression.
            myDataSource = ChartDataSourceCreator.Create(fc, "=" + myExpression, myKit, myTimeSeriesProperties, true);
        }

        /// <summary>
        /// Always the four standard price fields in a new array each call, with Close as the
        /// default.
        /// </summary>
        public TimeSeriesField[] Fields {
            get {
                return new TimeSeriesField[] {
                    StandardFields.Open,	StandardFields.High,
                    StandardFields.Low,		StandardFields.Close,
                };
            }
        }

        public TimeSeriesField DefaultField {
            get {
                return StandardFields.Close;
            }
        }

        /// <summary>
        /// Returns the same fixed name whatever kind is asked for.
        /// </summary>
        public string GetName(KindOfName kind) {
            return "EFCDS";
        }

        public bool IsAggregationSpecific() {
            return false;
        }

        public bool IsWithDefaultField() {
            return true;
        }

        public bool DependsOn(ChartDataSource chartDataSource) {
            return false;
        }

        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d) {
            return null;
        }

        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2) {
            return null;
        }

        public bool TimeSeriesHasFirstTime {
            get {
                return false;
            }
        }

        /// <summary>
        /// Returns null once dispose has cleared the inner source. Otherwise the first call fetches
        /// and caches the series, and every call adds a reference for the caller. The cached
        /// reference itself is released in dispose.
        /// </summary>
        public TimeSeries GetTimeSeries() {
            if (myDataSource == null) return null;

            if (myTimeSeries == null) myTimeSeries = myDataSource.GetTimeSeries();

            myTimeSeries.IncrementRefCount();
            return myTimeSeries;
        }

        public LiveFormatDef GetFormatDef() {
            return myDataSource.GetFormatDef();
        }

        /// <summary>
        /// Builds the name on the first call only, then adds a reference for the caller each time.
        /// </summary>
        public ErgonomicName GetErgonomicName() {
            if (myErgonomicName == null)
                this.InitializeDataSource();

            myErgonomicName.IncrementRefCount();
            return myErgonomicName;
        }

        public TimeZoneOffset GetTimeZoneOffset() {

            return myDataSource.GetTimeZoneOffset();
        }

        /// <summary>
        /// Releases the name, the series and the inner source, nulling each one so a second run
        /// skips them.
        /// </summary>
        protected override void dispose() {
            if (myErgonomicName != null) {
                myErgonomicName.DecrementRefCount();
                myErgonomicName = null;
            }
            if (myTimeSeries != null) {
                myTimeSeries.DecrementRefCount();
                myTimeSeries = null;
            }
            if (myDataSource != null) {
                myDataSource.DecrementRefCount();
                myDataSource = null;
            }
        }

        /// Adds ergonomic name
        private void InitializeDataSource() {
            // If not created yet, then make a new one.
            if (myErgonomicName == null)
                myErgonomicName = new SimpleErgonomicName("", "");
            // Sets names
            myErgonomicName.SetNames(this.myDisplayName + "(" + String.Join(", ", this.myInputParameters) + ")", "{" + myExpression + "}");
        }

        /// <summary>
        /// Rebuilds both names on the existing SimpleErgonomicName, so references already handed
        /// out show the new text. With display name D, parameters {"a","b"} and expression E, the
        /// names become "D(a, b)" and "{E}".
        /// </summary>
        private void OnResolverSymbolsChanged() {
            InitializeDataSource();
        }
    }

}
