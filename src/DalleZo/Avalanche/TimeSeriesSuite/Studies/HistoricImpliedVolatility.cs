/*
 * Charts a historical implied-volatility study by wrapping an OSHistoricalVolatility calculator
 * that is fed from an OSRecordSet built for the input chart's symbol. The Study class builds or
 * deserializes a HistoricImpliedVolatilityChartDataSource, which owns the record set, the
 * calculator and two timers. A startup timer retries building the calculator until one exists, and
 * a throttling timer copies the calculator's series into the PLOT buffer on each tick. Each study
 * also gets an HVCorrector, held in the static ourCorrectors list until its data source is
 * disposed, which turns aggregation and intraday timeline changes into posted InputsChanged calls.
 * Rate settings live in the study's property dictionary and change only through undoable actions;
 * HIVLinkStringCreator builds the link and RTD strings the record set is given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;
using System.Collections;
using DalleZo.Utility.Undo;
using DataInspection;
using System.Collections.Generic;
using DalleZo.Avalanche.Utility;





using DalleZo.Utility.Serialization;


using System.Xml;
using System.Xml.Serialization;
using System.IO;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.OptionSource;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Charts;
using DalleZo.Windows.Forms.Utility;
using System.Linq;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    /// <summary> Implements OptionSource's historical volatility study as an Avalanche's native study. </summary>
    public class HistoricImpliedVolatility : Study, ObjectWithAPropertiesDialog
    {
        /// <summary>
        /// Correctors for the live studies. Entries are added by the study constructors and by
        /// OnDeserialization, and an entry removes itself when its chart data source raises
        /// Disposed.
        /// </summary>
        internal static List<HVCorrector> ourCorrectors = new List<HVCorrector>();
        /// <summary>
        /// Process-wide defaults shared by every instance. The constructors read the color, and
        /// LoadSettings, ResetSettings and ChangeDefaultStudySettings overwrite both values.
        /// </summary>
        private static Color ourDefaultColor = Color.Blue;
        private static int ourDefaultBarCount = 20;

        /// <summary>
        /// Exposes the shared default bar count, which starts at 20 and is changed only by
        /// LoadSettings, ResetSettings or ChangeDefaultStudySettings.
        /// </summary>
        public static int DefaultBarCount
        {
            get { return ourDefaultBarCount; }
        }

        /// <summary>
        /// Builds the data source from the raw parameters first and then chains to the data-source
        /// constructor. The as-cast yields null if CreateDataSource ever returns another type,
        /// which the chained constructor does not check for.
        /// </summary>
        public HistoricImpliedVolatility(RenderingContext renderingContext, IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties)
            : this(renderingContext, CreateDataSource(parameters, kit, timeSeriesProperties) as ArrayDataSource.ArrayStudyChartDataSource, kit, timeSeriesProperties)
        {
        }

        /// <summary>
        /// Every study built this way registers its own HVCorrector and paints its first visual
        /// object in the current shared default color.
        /// </summary>
        public HistoricImpliedVolatility(RenderingContext renderingContext, ArrayDataSource.ArrayStudyChartDataSource studyDataSource, Kit kit, TimeSeriesProperties timeSeriesProperties)
            : base(renderingContext, studyDataSource, kit, timeSeriesProperties)
        {
            // The corrector gets the data source's own parameter dictionary, so it reads the same
            // "Input" entry the data source was built from.
            HVCorrector hvCorrector = new HVCorrector(kit, studyDataSource.GetDataSources(), studyDataSource, timeSeriesProperties);

            ourCorrectors.Add(hvCorrector);

            // Assumes the base study exposes at least one visual object and that the first one
            // implements Colored; otherwise the index or the cast throws.
            Colored c = (Colored) GetVisualObjects()[0];

            c.Color = ourDefaultColor;
        }

        /// <summary>
        /// XML restore path. By the time the base constructor returns, the data source has run
        /// OnDeserialization, which already created a corrector and added it to ourCorrectors.
        /// </summary>
        public HistoricImpliedVolatility(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties,
            XmlReader reader, IdToObjectMap sharedObjects, ObjectPathManager pathManager)
            : base(renderingContext, kit, timeSeriesProperties, reader, sharedObjects, pathManager)
        {
            // The cast to HistoricImpliedVolatilityChartDataSource on the next line throws if the
            // restored source is any other ArrayStudyChartDataSource.
            ArrayDataSource.ArrayStudyChartDataSource studyDataSource = (ArrayDataSource.ArrayStudyChartDataSource) GetStudyChartDataSource();
            
            // Reuses the corrector built during deserialization instead of creating a second one
            // that would also subscribe to the data source's events.
            HVCorrector hvCorrector = (studyDataSource as HistoricImpliedVolatilityChartDataSource).deserializedCorrector;

            ourCorrectors.Add(hvCorrector);

            // Drops one reference on the data source obtained just above; the study keeps using it
            // through the base class.
            studyDataSource.DecrementRefCount();

            Colored c = (Colored)GetVisualObjects()[0];

            c.Color = ourDefaultColor;
        }

        /// <summary>
        /// Every data source gets a fresh copy of the embedded template, so changes made to one
        /// study's template do not leak into another.
        /// </summary>
        public static StudyChartDataSource CreateDataSource(
            IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties)
        {
            string symbol = string.Empty;

            HistoricImpliedVolatilityChartDataSource result = new HistoricImpliedVolatilityChartDataSource(
                GetStudyTemplate(), parameters, kit, timeSeriesProperties);

            return result;
        }

        /// <summary>
        /// Entry point for ChangeStudySettings after it rewrites the rate properties; it only
        /// forwards to the base InputsChanged.
        /// </summary>
        public void ParametersChanged()
        {
            InputsChanged();  
        }

        /// <summary>
        /// Deserializes the template from the resource named HistoricImpliedVolatilityTemplate.xml,
        /// found next to this type's namespace in its assembly, on every call.
        /// </summary>
        public static StudyTemplate5 GetStudyTemplate()
        {
            // GetManifestResourceStream returns null when the resource is missing, and Deserialize
            // then fails, so the template has to be embedded in this assembly.
            using (Stream stream = typeof(HistoricImpliedVolatility).Assembly.GetManifestResourceStream(typeof(HistoricImpliedVolatility), "HistoricImpliedVolatilityTemplate.xml"))
            {
                XmlSerializer ser = new XmlSerializer(typeof(StudyTemplate5));
                StudyTemplate5 template = (StudyTemplate5) ser.Deserialize(stream);

                // Copies the deserialized template into a new StudyTemplate5 through SetTo, and
                // returns the copy rather than the deserialized object.
                StudyTemplate5 result = new StudyTemplate5();
                result.SetTo(template);

                return result;
            }
        }

        /// <summary>
        /// Writes only the default color; LoadSettings also accepts streams that start with a bar
        /// count.
        /// </summary>
        private static void SaveSettings(IFormatter formatter, Stream stream)
        {
            HierarchicalWriteAdapter diskFormat = new HierarchicalWriteAdapter(formatter, stream);

            diskFormat.Serialize(ourDefaultColor, "DefaultColor");

            diskFormat.Flush();
        }

        /// <summary>
        /// Reads one of two layouts: an int bar count followed by a Color, or a single Color. Any
        /// exception, such as an empty stream or a wrong type, is swallowed and leaves whatever
        /// values were already set.
        /// </summary>
        private static void LoadSettings(IFormatter formatter, Stream stream)
        {
            HierarchicalReadAdapter diskFormat = new HierarchicalReadAdapter(formatter, stream);

            try
            {
                object coloredOrBarCount = diskFormat.Deserialize();

                // Example: a stream holding 30 and then Red sets the bar count to 30 and the color
                // to Red. A stream holding only Green takes the else branch and leaves the bar
                // count unchanged.
                if (coloredOrBarCount is int)
                {
                    ourDefaultBarCount = (int)coloredOrBarCount;

                    ourDefaultColor = (Color)diskFormat.Deserialize();
                }
                else
                {
                    ourDefaultColor = (Color)coloredOrBarCount;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Restores the same values the static fields start with: 20 bars and blue.
        /// </summary>
        private static void ResetSettings()
        {
            ourDefaultBarCount = 20;

            ourDefaultColor = Color.Blue;
        }

        /// <summary>
        /// Edits the four rate properties. Missing keys are seeded first so that the casts below
        /// never see null, and the dialog result is always reported as null.
        /// </summary>
        public override ObjectWithAPropertiesDialogResult ShowPropertiesDialog(
            IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
        {
            using (HistoricImpliedVolatilityPropertiesDialog dialog = new HistoricImpliedVolatilityPropertiesDialog())
            {
                // Defaults for a study that never had its rates set: both use-default flags on and
                // both explicit rates at 0.
                if (!myProperties.Contains("UseDefaultDividendRate"))
                {
                    myProperties["UseDefaultDividendRate"] = true;
                }
                if (!myProperties.Contains("UseDefaultInterestRate"))
                {
                    myProperties["UseDefaultInterestRate"] = true;
                }

                if (!myProperties.Contains("DividendRate"))
                {
                    myProperties["DividendRate"] = 0d;
                }
                if (!myProperties.Contains("InterestRate"))
                {
                    myProperties["InterestRate"] = 0d;
                }
                dialog.UseDefaultDividendRate = (bool)myProperties["UseDefaultDividendRate"];
                dialog.UseDefaultInterestRate = (bool)myProperties["UseDefaultInterestRate"];
                dialog.DividendRate = (double)myProperties["DividendRate"];
                dialog.InterestRate = (double)myProperties["InterestRate"];

                // Only OK applies the edit. Cancel or any other result leaves myProperties
                // untouched.
                if (dialog.ShowDialog(parent) == DialogResult.OK)
                {
                    UserAction action = null;
                    // An undo step is recorded only when at least one of the four values really
                    // differs, so pressing OK without changes leaves no empty entry in the undo
                    // buffer.
                    if (dialog.UseDefaultDividendRate != (bool)myProperties["UseDefaultDividendRate"]
                        || dialog.UseDefaultInterestRate != (bool)myProperties["UseDefaultInterestRate"]
                        || dialog.DividendRate != (double)myProperties["DividendRate"]
                        || dialog.InterestRate != (double)myProperties["InterestRate"])
                    {
                        action = new ChangeStudySettings(this, 
                            dialog.InterestRate,
                            dialog.DividendRate, 
                            dialog.UseDefaultInterestRate,
                            dialog.UseDefaultDividendRate);
                    }
                    // Runs the change through the undo buffer rather than writing the properties
                    // here, so the returned inverse action can restore the old values.
                    if (action != null)
                        UndoBuffer.Get.Execute(action);
                }
            }
            return null;
        }

        /// <summary>
        /// Undoable edit of one study's rate properties. Perform applies the stored values and
        /// returns another ChangeStudySettings holding the values it replaced, so undoing runs that
        /// returned action.
        /// </summary>
        [Serializable]
        private class ChangeStudySettings : DoAndUndoUserAction
        {
            /// <summary>
            /// Only a reference to the study is serialized with the action, not the study itself.
            /// </summary>
            [SerializeReferenceOnly]
            private HistoricImpliedVolatility myStudy;
            private double myInterestRate;
            private double myDividendRate;
            private bool myUseDefaultInterestRate;
            private bool myUseDefaultDividendRate;

            public ChangeStudySettings(HistoricImpliedVolatility study, double interestRate, double dividendRate, bool useDefaultInterestRate, bool useDefaultDividendRate)
            {
                myStudy = study;
                myInterestRate = interestRate;
                myDividendRate = dividendRate;
                myUseDefaultDividendRate = useDefaultDividendRate;
                myUseDefaultInterestRate = useDefaultInterestRate;
            }

            /// <summary>
            /// Example: with InterestRate at 0 and the action holding 0.05, Perform stores 0.05 and
            /// returns an action holding 0. Running that action writes 0 back and returns one
            /// holding 0.05 again.
            /// </summary>
            protected override DoAndUndoUserAction Perform()
            {
                // The previous values are read before anything is written. All four keys must
                // already exist, which ShowPropertiesDialog guarantees before it creates this
                // action.
                double prevInterestRate = (double)myStudy.myProperties["InterestRate"];

                double prevDividendRate = (double)myStudy.myProperties["DividendRate"];

                bool prevUseDefaultDividendRate = (bool)myStudy.myProperties["UseDefaultDividendRate"];

                bool prevUseDefaultInterestRate = (bool)myStudy.myProperties["UseDefaultInterestRate"];

                myStudy.myProperties["UseDefaultDividendRate"] = myUseDefaultDividendRate;
                myStudy.myProperties["UseDefaultInterestRate"] = myUseDefaultInterestRate;
                myStudy.myProperties["DividendRate"] = myDividendRate;
                myStudy.myProperties["InterestRate"] = myInterestRate;
                // Notifies the study only after all four values are stored, so the recalculation
                // sees one consistent set of rates.
                myStudy.ParametersChanged();

                // The arguments follow the constructor's order of interest before dividend, while
                // the fields above are assigned in a different order.
                return new ChangeStudySettings(myStudy, prevInterestRate, prevDividendRate, prevUseDefaultInterestRate, prevUseDefaultDividendRate);
            }
            public override string GetActionName()
            {
                return "Change Study Properties";
            }
        }

        /// <summary>
        /// Undoable swap of the static default bar count and color, applied the same way: Perform
        /// stores the new pair and returns an action holding the old pair.
        /// </summary>
        [Serializable]
        private class ChangeDefaultStudySettings : DoAndUndoUserAction
        {
            private int myBarCount;
            private Color myColor;

            public ChangeDefaultStudySettings(int barCount, Color color)
            {
                myBarCount = barCount;
                myColor = color;
            }

            /// <summary>
            /// Changes only the shared defaults. Studies already created keep their colors, because
            /// the color is applied only in the constructors.
            /// </summary>
            protected override DoAndUndoUserAction Perform()
            {
                int prevBarCount = ourDefaultBarCount;

                Color prevColor = ourDefaultColor;

                ourDefaultBarCount = myBarCount;

                ourDefaultColor = myColor;

                 return new ChangeDefaultStudySettings(prevBarCount, prevColor);
            }
            public override string GetActionName()
            {
                return "Change Historic Volatility Defaults";
            }
        }

        /// <summary>
        /// Builds the field link strings and spreadsheet RTD formulas that OSRecordSet is handed
        /// for futures and option inputs.
        /// </summary>
        internal class HIVLinkStringCreator : ILinkStringCreator
        {
            internal HIVLinkStringCreator()
            {
            }

            /// <summary>
            /// Produces "osf:" + field name + ":" + the input's signature; the option overload
            /// below differs only by the "oso:" prefix.
            /// </summary>
            public string CreateLinkString(OSAFuturesInput fi, RecordField fld)
            {
                return "osf:" + fld.Name + ":" + fi.GetSignature();
            }

            public string CreateLinkString(OSAOptionInput oi, RecordField fld)
            {
                return "oso:" + fld.Name + ":" + oi.GetSignature();
            }

            #region RTD Helper Methods
            /// <summary>
            /// Returns true if the given record field is a base field, i.e. is supported
            /// by fields of OSRecordBase, and hence need not appear in RTD strings that
            /// query OSOptionSourceMarketData* methods (they get it from SYMBOL field).
            /// </summary>
            /// <param name="fld"></param>
            /// <returns></returns>
            private bool IsBaseRecordField(RecordField fld)
            {
                return RecordAnalyticsManager.Instance.IsBaseRecordField(fld);
            }

            private static string ourRtdLinkDecimalSeparator = null;
            /// <summary>
            /// The separator is picked once, from the culture current at the first call, and cached
            /// for the rest of the process. Where the decimal separator is a comma, arguments are
            /// separated with ";" instead of ",".
            /// </summary>
            private static string getRtdLinkParamSeparator()
            {
                if (ourRtdLinkDecimalSeparator == null)
                {
                    bool useCommaDecSep = (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",");

                    ourRtdLinkDecimalSeparator = useCommaDecSep ? ";" : ",";
                }
                return ourRtdLinkDecimalSeparator;
            }

            /// <summary>
            /// Builds an RTD formula whose first argument is "ESRTD". The separator is appended
            /// once after it and again before each parameter, which leaves the RTD server argument
            /// empty.
            /// </summary>
            private static string getRtdLinkStringInternal(params string[] paramList)
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();

                // Example with "," as separator and parameters {"A", "", "B"}:
                // =RTD("ESRTD",,"A",,"B"). A null or empty parameter keeps its slot but gets no
                // quotes.
                b.Append("=RTD(\"ESRTD\"");
                b.Append(getRtdLinkParamSeparator());

                // Parameters are wrapped in quotes as given, without escaping any quotes they
                // contain.
                foreach (string p in paramList)
                {
                    b.Append(getRtdLinkParamSeparator());

                    if (p != null && p.Length > 0)
                    {
                        b.Append("\"");
                        b.Append(p);
                        b.Append("\"");
                    }
                }

                b.Append(")");

                return b.ToString();
            }

            /// <summary>
            /// Puts the RTD function name in front of the parameters, so it becomes the first topic
            /// after the empty server slot.
            /// </summary>
            public static string GetRtdLinkString(string rtdFn, string[] rtdParams)
            {
                ArrayList rtdParList = new ArrayList();

                rtdParList.Add(rtdFn);
                rtdParList.AddRange(rtdParams);
                return (getRtdLinkStringInternal((string[])rtdParList.ToArray(typeof(string))));
            }

            /// <summary>
            /// Base record fields are addressed directly by the decoded underlying symbol plus the
            /// field's RtdName. All other fields use the input's own RTD parameters behind a
            /// function name chosen by isSnapshot.
            /// </summary>
            public string CreateRtdLinkString(bool isSnapshot, OSAFuturesInput fi, RecordField fld)
            {
                string[] rtdParams;

                if (IsBaseRecordField(fld))
                {
                    string[] parms = {fi.Symbol.Decoded, fld.RtdName};
                    return (getRtdLinkStringInternal(parms));
                }

                // rtdParams comes straight from the input. A null array makes AddRange in
                // GetRtdLinkString throw.
                rtdParams = fi.GetRtdParams(fld.RtdName);
                return (GetRtdLinkString(isSnapshot ? "*SOSF" : "*QOSF", rtdParams));
            }

            /// <summary>
            /// Option variant of the same rule, using the decoded option symbol for base fields and
            /// the "*SOSO" or "*QOSO" function name otherwise.
            /// </summary>
            public string CreateRtdLinkString(bool isSnapshot, OSAOptionInput oi, RecordField fld)
            {
                string[] rtdParams;

                if (IsBaseRecordField(fld))
                {
                    string[] parms = {oi.OptionSymbol.Decoded, fld.RtdName};
                    return (getRtdLinkStringInternal(parms));
                }

                rtdParams = oi.GetRtdParams(fld.RtdName);
                return (GetRtdLinkString(isSnapshot ? "*SOSO" : "*QOSO", rtdParams));
            }
            #endregion
        }

        /// <summary>
        /// Watches one study's time series and time-series properties and asks the chart data
        /// source to recalculate when aggregation or, for intraday charts, the timeline changes. It
        /// lives until the chart data source is disposed.
        /// </summary>
        internal class HVCorrector
        {
            private TimeSeries myTimeSeries;
            private TimeSeriesProperties myTimeSeriesProperties;
            private ArrayDataSource.ArrayStudyChartDataSource myChartDataSource;
            /// <summary>
            /// The cds argument must be a HistoricImpliedVolatilityChartDataSource, because
            /// InputsChanged below casts it to that type.
            /// </summary>
            public HVCorrector(Kit kit, IDictionary parameters, ArrayDataSource.ArrayStudyChartDataSource cds, TimeSeriesProperties timeSeriesProperties)
            {
                myChartDataSource = cds;
                myTimeSeriesProperties = timeSeriesProperties;
                // Subscribes to disposal first, so every handler added below is removed again in
                // OnCDS_Disposed.
                myChartDataSource.Disposed += new RefCountedDisposed(OnCDS_Disposed);
                ChartDataSource source = (ChartDataSource)parameters["Input"];
                myTimeSeries = myChartDataSource.GetTimeSeries();
                myTimeSeries.TimelineChanged += new TimelineChanged(OnTimelineChanged);
                myTimeSeries.TimelineIdentityChanged += new TimelineIdentityChanged(OnTimelineIdentityChanged);
                timeSeriesProperties.TimeSeriesPropertiesChangedEvent += new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
                // A proxy with no inner series has nothing to recalculate yet; later property or
                // timeline events reach UpdateTP through the posted handlers.
                if (!(myTimeSeries is TimeSeriesProxy)
                    || ((TimeSeriesProxy)myTimeSeries).PeekInnerSeries() != null)
                {
                    UpdateTP();
                }
            }

            /// <summary>
            /// Reverses every subscription made in the constructor and releases the time series.
            /// Nulling the fields makes any UpdateTP that was already posted return early.
            /// </summary>
            private void OnCDS_Disposed(RefCounted obj)
            {
                myTimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= new TimeSeriesPropertiesChanged(OnTimeSeriesPropertiesChanged);
                myTimeSeries.TimelineChanged -= new TimelineChanged(OnTimelineChanged);
                myTimeSeries.TimelineIdentityChanged -= new TimelineIdentityChanged(OnTimelineIdentityChanged);
                // Releases the time series reference taken by GetTimeSeries in the constructor.
                myTimeSeries.DecrementRefCount();
                myTimeSeries = null;
                myChartDataSource = null;

                // Removes the first entry equal to this corrector from the shared list.
                ourCorrectors.Remove(this);
            }

            /// <summary>
            /// Maps an aggregation to a count of bars: 262 for daily, 52 for weekly, down to 1 for
            /// annual. Tick, tick-bar and every other type not listed give 1, and intraday counts
            /// are derived from the sessions.
            /// </summary>
            private static int ComputeTP(Aggregation ag, CanonicalSession[] sessions)
            {
                switch (ag.AggregationType)
                {
                    // irregular aggregation types (are those used in charts):
                    case AggregationType.Tick:
                        return 1;
                    case AggregationType.TickBar:
                        return 1;
                    case AggregationType.Intraday:
                        return ComputeIntradayTP(ag.IntradayMinutes, sessions);
                    case AggregationType.Daily:
                        return 262;
                    case AggregationType.Weekly:
                        return 52;
                    case AggregationType.Monthly:
                        return 12;
                    case AggregationType.Quarterly:
                        return 4;
                    case AggregationType.Semiannually:
                        return 2;
                    case AggregationType.Annually:
                        return 1;

                    // all other aggregation types are irregular and are meaningless in the context
                    // of this presentation
                    default:
                        return 1;
                }
            }

            /// <summary>
            /// Sums, over all sessions, each session's Length divided by the bar size and rounded
            /// up, then scales the total by 262/5. Example: one session of Length 390 with
            /// 30-minute bars gives (390+29)/30 = 13, and 13*262/5 = 3406/5 = 681 after integer
            /// division.
            /// </summary>
            private static int ComputeIntradayTP(int intradayAggregation, CanonicalSession[] sessions)
            {
                int tp = 0, num = sessions.Length, i;

                // An empty session array gives 0. An IntradayMinutes of 0 throws
                // DivideByZeroException.
                for (i = 0; i < num; i++)
                    tp += ((sessions[i].Length + intradayAggregation - 1) / intradayAggregation);

                // The multiplication comes before the division so the integer division truncates
                // only once.
                return tp * 262 / 5;
            }

            /// <summary>
            /// Property-change handlers post the update to the message queue instead of running it
            /// inside the event.
            /// </summary>
            private void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop)
            {
                MessageQueuePoster.Post(new VoidFunction(UpdateTP));
            }

            /// <summary>
            /// Timeline changes matter only for intraday aggregation, the only case whose bar count
            /// depends on the sessions.
            /// </summary>
            private void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
            {
                if (myTimeSeriesProperties.Aggregation.AggregationType == AggregationType.Intraday)
                {
                    MessageQueuePoster.Post(new VoidFunction(UpdateTP));
                }
            }

            private void OnTimelineIdentityChanged(Timeline source)
            {
                if (myTimeSeriesProperties.Aggregation.AggregationType == AggregationType.Intraday)
                {
                    MessageQueuePoster.Post(new VoidFunction(UpdateTP));
                }
            }

            /// <summary>
            /// Skips work when the corrector has been disposed or the study series has no inner
            /// series yet, since GetSessions needs a live series.
            /// </summary>
            private void UpdateTP()
            {
                if (myTimeSeries == null || ArrayDataSource.ArrayStudyTimeSeries.TimeSeriesHasNullInner(myTimeSeries))
                    return;

                UpdateTP(myTimeSeriesProperties.Aggregation, myTimeSeries.GetSessions());
            }

            /// <summary>
            /// The aggregation and sessions are accepted but not used. Every update ends in the
            /// chart data source's InputsChanged, which compares aggregations itself.
            /// </summary>
            private void UpdateTP(Aggregation ag, CanonicalSession[] sessions)
            {
                InputsChanged();
            }

            /// <summary>
            /// Throws NullReferenceException if called after disposal, because myChartDataSource is
            /// then null; UpdateTP's guard prevents that path.
            /// </summary>
            protected void InputsChanged()
            {
                (myChartDataSource as HistoricImpliedVolatilityChartDataSource).InputsChanged();
            }
        }

        /// <summary>
        /// Chart data source that owns the volatility calculator and its record set, feeds the
        /// calculator's series into the "PLOT" buffer and rebuilds both when the input symbol
        /// changes.
        /// </summary>
        [Serializable]
        private class HistoricImpliedVolatilityChartDataSource : ArrayDataSource.ArrayStudyChartDataSource, IDataInspectionSource
        {
            private String myDataInspectionKey;

            private TimeSpan myChunkPeriod = new TimeSpan(200, 0, 0, 0);
            private OSOptions osOptions;
            private OSOptionSelectionMode optSelMode;
            private int maxStrikes;
            private bool allStrikes;
            private bool hideZeroQty;
            private OSHistoricalVolatility myHV;
            /// <summary>
            /// Interval given to both the startup and the throttling CommonTimer.
            /// </summary>
            private readonly int RecalculateInterval = 1000;
            private OSRecordSet myRecordSet;
            private DateTime myLastReadyDate;
            /// <summary>
            /// startupTimer keeps retrying CreateCalculator until myHV exists. throttlingTimer
            /// copies the calculator's current series into the plot on each tick.
            /// </summary>
            private CommonTimer throttlingTimer, startupTimer;
            private Kit myKit;
            private TimeSeries myTimeSeries;
            private TimeSeriesProperties myTimeSeriesProperties;
            private String mySymbolName;
            /// <summary>
            /// canRecalculate is cleared when a calculator is built and when data is plotted;
            /// firstDataArrived is set once a non-NaN last value has been plotted.
            /// </summary>
            private bool canRecalculate = false;
            private bool lastRecalculateDone = false;
            private bool firstDataArrived = false;
            private HIVTimeSeries myHIVTimeSeries;
            /// <summary>
            /// Set only by OnDeserialization and picked up by the study's XML constructor, which
            /// adds it to ourCorrectors.
            /// </summary>
            internal HVCorrector deserializedCorrector;

            #region Construction

            /// <summary>
            /// Live construction path. The symbol is resolved before Init, because Init builds the
            /// record set from mySymbolName.
            /// </summary>
            public HistoricImpliedVolatilityChartDataSource(StudyTemplate5 template, IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties)
                : base(template, parameters, kit, timeSeriesProperties)
            {
                myTimeSeriesProperties = timeSeriesProperties;
                myKit = kit;
                mySymbolName = ExtractSymbolName(parameters["Input"] as ChartDataSource);
                Init();
            }

            /// <summary>
            /// Binary deserialization path. Only the kit and the time-series properties are
            /// recovered here, from the streaming context; the rest of the setup waits for
            /// OnDeserialization.
            /// </summary>
            public HistoricImpliedVolatilityChartDataSource(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // A null context leaves myKit and myTimeSeriesProperties null, so later
                // CreateCalculator and HVCorrector calls would fail on them.
                if (context.Context == null) return;
                // Both dictionary kinds use the same keys: the Kit type object and the string
                // "TimeSeriesProperties".
                if (context.Context is System.Collections.Specialized.ListDictionary)
                {
                    System.Collections.Specialized.ListDictionary dict = context.Context as System.Collections.Specialized.ListDictionary;
                    myKit = dict[typeof(Kit)] as Kit;
                    myTimeSeriesProperties = dict["TimeSeriesProperties"] as TimeSeriesProperties;
                }
                else if (context.Context is System.Collections.Hashtable)
                {
                    System.Collections.Hashtable dict = context.Context as System.Collections.Hashtable;
                    myKit = dict[typeof(Kit)] as Kit;
                    myTimeSeriesProperties = dict["TimeSeriesProperties"] as TimeSeriesProperties;
                }
            }

            /// <summary>
            /// Shared setup for both construction paths. The order of the steps below matters,
            /// because CreateCalculator needs the inner series and the symbol.
            /// </summary>
            private void Init()
            {
                Disposed += new RefCountedDisposed(HistoricImpliedVolatilityChartDataSource_Disposed);
                ErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(ErgonomicName_ErgonomicNameChanged);

                ArrayDataSource.ArrayStudyTimeSeries ts = GetInnerTimeSeries() as ArrayDataSource.ArrayStudyTimeSeries;
                // Seeds PLOT with a single NaN so the chart has a series before the calculator
                // returns any data.
                ts.AddDefaultSeries<double>("PLOT", createEmptyPlot());

                CreateCalculator();

                myTimeSeries = GetTimeSeries();

                // CreateTimeSeries below always builds an HIVTimeSeries, so the proxy's inner
                // series is expected to be that type.
                myHIVTimeSeries = (myTimeSeries as TimeSeriesProxy).PeekInnerSeries() as HIVTimeSeries;

                ts.CalculatedFieldsChanged += new ArrayDataSource.ArrayStudyTimeSeries.CalculatedFieldsChangedDelegate(ts_CalculatedFieldsChanged);

                // Releases the reference taken by GetInnerTimeSeries at the start of Init; the
                // event subscription above stays in place.
                ts.DecrementRefCount();
            }

            #region HIVTimeSeries

            /// <summary>
            /// Study time series whose status combines the input series with extra dependencies,
            /// namely the calculator and the status sources it creates.
            /// </summary>
            public class HIVTimeSeries : ArrayDataSource.ArrayStudyTimeSeries
            {
                /// <summary>
                /// Holds the input series from construction onward, plus every dependency added
                /// later.
                /// </summary>
                private CompositeStatus statusProvider;

                public HIVTimeSeries(TimeSeries input, StudyTimeSeriesDataSource dataSource)
                    : base(input, dataSource)
                {
                    this.statusProvider = new CompositeStatus();

                    this.statusProvider.Add(input);

                    this.statusProvider.StatusChangedEvent += new StatusChanged(this.statusProvider_StatusChangedEvent);
                }

                public void AddStatusDependency(StatusSource dependency)
                {
                    this.statusProvider.Add(dependency);
                }

                public void RemoveStatusDependency(StatusSource dependency)
                {
                    this.statusProvider.Remove(dependency);
                }

                /// <summary>
                /// Clears every dependency and then re-adds the inner series, so the input series
                /// always stays part of the status.
                /// </summary>
                public void RemoveAllStatusDependencies()
                {
                    this.statusProvider.RemoveAll();
                    this.statusProvider.Add(base.InnerSeriesRef);
                }

                private void statusProvider_StatusChangedEvent(StatusSource source)
                {
                    this.OnInnerStatusChanged(source);
                }

                /// <summary>
                /// Any exception raised while computing the combined status is reported as
                /// Disconnected rather than propagated to the chart.
                /// </summary>
                public override StatusCode StatusCode
                {
                    get
                    {
                        try
                        {
                            return this.statusProvider.StatusCode;
                        }
                        catch (Exception)
                        {
                            return StatusCode.Disconnected;
                        }
                    }
                }

                public override StatusDescription StatusDescription
                {
                    get
                    {
                        return this.statusProvider.StatusDescription;
                    }
                }
            }
            #endregion

            /// <summary>
            /// Stops the throttling timer and releases the time series, the calculator and the
            /// record set. The calculator's data-inspection entry is unregistered only when a
            /// calculator existed.
            /// </summary>
            private void HistoricImpliedVolatilityChartDataSource_Disposed(RefCounted obj)
            {
                ErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(ErgonomicName_ErgonomicNameChanged);
                // Releases the reference taken by GetTimeSeries in Init.
                myTimeSeries.DecrementRefCount();

                if (throttlingTimer != null)
                    throttlingTimer.Enabled = false;
                throttlingTimer = null;

                if (myHV != null)
                {
                    myHV.Changed -= new OSHistoricalVolatility.ChangedHandler(myHV_Changed);
                    myHV.Dispose();
                    myHV = null;
                    UnregisterDataInspection();
                }
                if (myRecordSet != null)
                {
                    myRecordSet.Dispose();
                    myRecordSet = null;
                }
            }

            /// <summary>
            /// Stores the key returned by the manager; UnregisterDataInspection needs it to remove
            /// the same entry.
            /// </summary>
            private void RegisterDataInspection()
            {
                myDataInspectionKey = DataInspectionManager.Instance.Register("HistoricImpliedVolatility Study", myHV);
            }

            private void UnregisterDataInspection()
            {
                DataInspectionManager.Instance.Unregister(myDataInspectionKey);
            }

            /// <summary>
            /// The name change is handled later through the message queue, not inside the event.
            /// </summary>
            private void ErgonomicName_ErgonomicNameChanged(ErgonomicName n)
            {
                MessageQueuePoster.Post(new VoidFunction(ErgonomicNameChanged));
            }

            /// <summary>
            /// Rebuilds the calculator only when none exists or when the input's current symbol
            /// differs from the one the calculator uses. Any exception is swallowed, so a failed
            /// rebuild leaves the old state and the startup timer may retry.
            /// </summary>
            private void ErgonomicNameChanged()
            {
                try
                {
                    IDictionary parameters = GetDataSources();
                    string tickerName = ExtractSymbolName(GetDataSources()["Input"] as ChartDataSource);
                    // Example: if the input chart switches from symbol A to symbol B, the names
                    // differ, mySymbolName becomes B and CreateCalculator lets RecreateRecordset
                    // drop the A record set.
                    if (myHV == null || tickerName != myHV.Input.Symbol)
                    {
                        mySymbolName = tickerName;

                        CreateCalculator();
                    }
                }
                catch
                {
                }
            }

            #endregion


            #region TimeSeries callbacks etc...
            /// <summary>
            /// Keeps myRecordSet matched to mySymbolName. A record set for another symbol is torn
            /// down together with its calculator, and a missing record set, or one in the
            /// underlying-download error state, is created anew with the current option settings.
            /// </summary>
            private void RecreateRecordset()
            {
                // check if recordset was created for a different security and recreate it if so...
                if (myRecordSet != null && mySymbolName != myRecordSet.SrchQry)
                {
                    // Status dependencies pointing at the old calculator's sources are cleared
                    // before it is disposed.
                    if (myHIVTimeSeries != null)
                    {
                        myHIVTimeSeries.RemoveAllStatusDependencies();
                    }

                    myRecordSet.Dispose();
                    myRecordSet = null;

                    if (myHV != null)
                    {
                        myHV.Dispose();
                        myHV = null;

                        UnregisterDataInspection();
                    }
                }

                // check for error case - restystem...
                if (myRecordSet == null || (myRecordSet != null && myRecordSet.IsError && myRecordSet.ErrorText == "Error downloading underlying instrument"))
                {
                    // Only the error case reaches this point with a non-null record set, and that
                    // old set is disposed before being replaced.
                    if (myRecordSet != null)
                    {
                        myRecordSet.Dispose();
                    }

                    // The record set uses the option settings stored in the fields by
                    // CreateCalculator and gets its own HIVLinkStringCreator.
                    myRecordSet = new OSRecordSet(myKit, osOptions, mySymbolName, optSelMode, maxStrikes, allStrikes, hideZeroQty, new HIVLinkStringCreator());
                }
            }

            /// <summary>
            /// Creates the calculator at most once per record set, because it stays in place until
            /// disposal or a symbol change nulls it.
            /// </summary>
            private void CreateHV()
            {
                if (myHV == null)
                {
                    myHV = new OSHistoricalVolatility(myRecordSet);
                    myHV.Changed += new OSHistoricalVolatility.ChangedHandler(myHV_Changed);
                    myHIVTimeSeries.AddStatusDependency(myHV);

                    RegisterDataInspection();
                }
            }

            /// <summary>
            /// Builds or refreshes the calculator and its input. It returns early, leaving myHV
            /// null, if the inner series is missing or the record set has no underlier yet; the
            /// startup timer then calls it again.
            /// </summary>
            private void CreateCalculator()
            {
                // The startup timer is created on the first call only and disables itself once
                // myHV exists.
                if (startupTimer == null)
                {
                    startupTimer = new CommonTimer(RecalculateInterval, new EventHandler(startupTimerFired));
                    startupTimer.Enabled = true;
                }


                // Each path below that continues past this check must release ts exactly once,
                // which is why the early return on a missing underlier also calls
                // DecrementRefCount.
                ArrayDataSource.ArrayStudyTimeSeries ts = GetInnerTimeSeries() as ArrayDataSource.ArrayStudyTimeSeries;
                if (ts == null)
                    return;

                if (myHIVTimeSeries == null)
                {
                    myHIVTimeSeries = ts as HIVTimeSeries;
                }

                // Fixed option selection used for every record set: out-of-the-money options, at
                // most 10 strikes, no all-strikes mode and zero-quantity rows kept.
                osOptions = new OSOptions();
                optSelMode = OSOptionSelectionMode.OutOfTheMoney;
                maxStrikes = 10;
                allStrikes = false;
                hideZeroQty = false;

                RecreateRecordset();

                // The first underlier can still be null while the record set is loading, so the
                // calculator is not built yet.
                OSFuturesRecord udl = myRecordSet.FirstUnderlier;
                if (udl == null)
                {
                    ts.DecrementRefCount();
                    return;
                }

                // Runs after the underlier check, so a calculator is never built while the record
                // set has no underlier.
                CreateHV();

                OSHistoricalVolatility.SInput osHVInput = myHV.Input;

                osHVInput.Symbol = udl.Symbol;

                // When the series has no calculated first time, the NullReferenceException is
                // caught and the range starts 50 days before now.
                try
                {
                    osHVInput.FromDate = ts.CalculatedFirstTime;
                }
                catch (NullReferenceException)
                {
                    osHVInput.FromDate = DateTime.Now.Subtract(new TimeSpan(50, 0, 0, 0));
                }

                // The inner series is released here, before the remaining settings, which come
                // from the record set and the properties.
                ts.DecrementRefCount();

                osHVInput.ToDate = DateTime.Now;

                // Historical-volatility period, centering and incomplete-bar handling are taken
                // from the record source's OSOptions, not from the study's properties.
                osHVInput.HistVolPeriod = myRecordSet.RecordSource.OSOptions.HistVolDays;

                osHVInput.IsHistVolCentered = myRecordSet.RecordSource.OSOptions.HistVolCentered;

                osHVInput.HistVolIncludeIncomplete = myRecordSet.RecordSource.OSOptions.HistVolIncludeIncomplete;

                osHVInput.Aggregation = myTimeSeriesProperties.Aggregation;

                // With CalculateHV set to false the calculator is configured here, and the
                // throttling timer later sets ForceRecalculate on each tick.
                osHVInput.CalculateHV = false;

                // Changes to the input reach the calculator by assigning Input back, the same
                // read, edit, write-back pattern used everywhere else in this class.
                myHV.Input = osHVInput;

                myHV.ForceRecalculate = true;

                // Remembers the start of the requested range.
                myLastReadyDate = osHVInput.FromDate;

                // These subscriptions are added on every call that reaches this point, including
                // repeated calls for the same calculator.
                myHV.StatusSourceCreated += new OSHistoricalVolatility.StatusSourceCreatedHandler(myHV_StatusSourceCreated);
                myHV.StatusSourceDisposed += new OSHistoricalVolatility.StatusSourceDisposedHandler(myHV_StatusSourceDisposed);

                canRecalculate = false;

                // Any previous throttling timer is disabled and replaced, so only one drives the
                // plot.
                if (throttlingTimer != null)
                    throttlingTimer.Enabled = false;
                throttlingTimer = new CommonTimer(RecalculateInterval, new EventHandler(throttlingTimerFired));
                throttlingTimer.Enabled = true;
            }

            /// <summary>
            /// Keeps the combined status of HIVTimeSeries in line with the status sources the
            /// calculator creates and disposes.
            /// </summary>
            void myHV_StatusSourceDisposed(StatusSource source)
            {
                myHIVTimeSeries.RemoveStatusDependency(source);
            }

            void myHV_StatusSourceCreated(StatusSource newSource)
            {
                myHIVTimeSeries.AddStatusDependency(newSource);
            }

            /// <summary>
            /// Copies the calculator's series into PLOT. A null or empty series resets PLOT to a
            /// single NaN, and a series whose last value is NaN leaves the current plot as it is.
            /// </summary>
            private void SetPlot(OSHistoricalVolatility.SSeries series)
            {
                // Example: a series [0.21, 0.23, NaN] matches neither branch, so the chart keeps
                // its previous values until the last value is a number.
                if (series.HistImpVols == null || series.HistImpVols.Count == 0)
                {
                    ArrayDataSource.ArrayStudyTimeSeries ts = GetInnerTimeSeries() as ArrayDataSource.ArrayStudyTimeSeries;
                    if (ts != null)
                    {
                        ArrayDataSource.DoubleEndedBuffer<double> plot = ts.GetSeries<double>("PLOT");
                        if (plot == null)
                        {
                            ts.AddDefaultSeries<double>("PLOT", createEmptyPlot());
                        }
                        else
                        {
                            plot.Clear();
                            plot.Append(createEmptyPlot());
                        }
                        ts.DecrementRefCount();
                    }
                }
                else if (series.HistImpVols != null && series.HistImpVols.Count > 0 && !double.IsNaN(series.HistImpVols[series.HistImpVols.Count - 1]))
                {
                    // Unlike the empty branch, this one does not check ts for null before using
                    // it.
                    firstDataArrived = true;
                    ArrayDataSource.ArrayStudyTimeSeries ts = GetInnerTimeSeries() as ArrayDataSource.ArrayStudyTimeSeries;
                    ArrayDataSource.DoubleEndedBuffer<double> plot = ts.GetSeries<double>("PLOT");
                    if (plot == null)
                    {
                        ts.AddDefaultSeries<double>("PLOT", createEmptyPlot());
                        plot = ts.GetSeries<double>("PLOT");
                    }

                    // The whole series replaces the plot in one Assign, not value by value.
                    ArrayDataSource.DoubleEndedBuffer<double> hv = new ArrayDataSource.DoubleEndedBuffer<double>(series.HistImpVols.ToArray());

                    plot.Assign(hv);
                    canRecalculate = false;

                    ts.DecrementRefCount();
                }
            }

            /// <summary>
            /// A single NaN point is used as the "no data" placeholder in Init and in SetPlot.
            /// </summary>
            private static double[] createEmptyPlot()
            {
                return new double[] { double.NaN };
            }

            /// <summary>
            /// Retries creating the calculator on each tick while it is missing. Once it exists,
            /// the next tick disables the timer.
            /// </summary>
            private void startupTimerFired(object sender, EventArgs args)
            {
                // retry creation if it did not succeed the first time
                if (myHV == null)
                {
                    CreateCalculator();
                }


                else
                {
                    startupTimer.Enabled = false;
                }
            }

            /// <summary>
            /// Plot updates come from this timer rather than from the Changed event: each tick
            /// forces a recalculation, copies the current series and refreshes the time series.
            /// </summary>
            private void throttlingTimerFired(object sender, EventArgs args)
            {
                if (myHV != null)
                {
                    myHV.ForceRecalculate = true;
                    ArrayDataSource.ArrayStudyTimeSeries ts = GetInnerTimeSeries() as ArrayDataSource.ArrayStudyTimeSeries;

                    SetPlot(myHV.Series);
                    // Refresh runs even when SetPlot left the plot unchanged.
                    ts.Refresh();
                    ts.DecrementRefCount();
                }
            }

            /// <summary>
            /// Intentionally empty: plot updates come from throttlingTimerFired.
            /// </summary>
            void myHV_Changed(OSHistoricalVolatility source, bool isLastBarUpdateOnly)
            {
            }
            #endregion

            #region TimeSeries callbacks etc...
            /// <summary>
            /// Widens the calculator's date range so it covers every range of calculated fields the
            /// series reports, and never narrows it.
            /// </summary>
            private void ts_CalculatedFieldsChanged(ArrayDataSource.ArrayStudyTimeSeries source, List<string> changedSeries, DateTime from, DateTime to)
            {
                if (myHV == null)
                {
                    CreateCalculator();
                }

                // An empty range, or a calculator that still could not be built, needs no change.
                if (from == to || myHV == null)
                    return;

                OSHistoricalVolatility.SInput osHVInput = myHV.Input;

                // Example: an input range of 10..60 and a change of 0..30 give 0..60; a later
                // change of 20..70 gives 0..70.
                if (osHVInput.FromDate > from)
                {
                    osHVInput.FromDate = from;
                }

                if (osHVInput.ToDate < to)
                {
                    osHVInput.ToDate = to;
                }

                myHV.Input = osHVInput;
            }
            #endregion

            /// <summary>
            /// Runs the base handling first, then pushes the chart's current aggregation into the
            /// calculator and redraws. It does nothing more while no calculator exists or when the
            /// aggregation has not changed.
            /// </summary>
            public override void InputsChanged()
            {
                base.InputsChanged();

                if (myHV == null)
                {
                    return;
                }

                // Compares the calculator's aggregation with the one in the time-series
                // properties, so repeated calls for the same aggregation do no work.
                if (myHV.Input.Aggregation != myTimeSeriesProperties.Aggregation)
                {
                    OSHistoricalVolatility.SInput osHVInput = myHV.Input;

                    osHVInput.Aggregation = myTimeSeriesProperties.Aggregation;

                    myHV.Input = osHVInput;
                    SetPlot(myHV.Series);
                }
            }

            /// <summary>
            /// Applies the four rate properties to the calculator and then re-runs InputsChanged.
            /// It needs myHV to exist and all four keys to be present.
            /// </summary>
            internal void ParametersChanged()
            {
                IDictionary properties = GetProperties();
                myHV.InitRates(
                    (double)properties["InterestRate"],
                    (double)properties["DividendRate"],
                    (bool)properties["UseDefaultInterestRate"],
                    (bool)properties["UseDefaultDividendRate"]);
                InputsChanged();
            }

            /// <summary>
            /// Makes the study series an HIVTimeSeries, which Init and CreateCalculator rely on
            /// when they cast the inner series.
            /// </summary>
            protected override TimeSeries CreateTimeSeries(TimeSeries input)
            {
                return new HIVTimeSeries(input, this);
            }

            /// <summary>
            /// Keys containing "DividendRate" or "InterestRate" return false; every other parameter
            /// returns true.
            /// </summary>
            protected override bool IsDisplacementParam(System.Collections.IDictionaryEnumerator en)
            {
                return ((en.Key.ToString().Contains("DividendRate") || en.Key.ToString().Contains("InterestRate")) == false);
            }

            /// <summary>
            /// Produces "ShortName (&lt;input name&gt;)" for the short form and "LongName
            /// (&lt;input name&gt;)" for the long form.
            /// </summary>
            protected override ErgonomicName CreateErgonomicName(StudyTemplate5 template, IDictionary dataSources)
            {      
                CompoundErgonomicName sb = new CompoundErgonomicName();
               
                    sb.Append(template.ShortName + " (",  
                        template.LongName + " (");

                    ChartDataSource src = (ChartDataSource)dataSources["Input"];
                    ErgonomicName nm = src.GetErgonomicName();
                    sb.Append(nm);
                    // The input's name is released after being appended, since GetErgonomicName
                    // hands out a counted reference.
                    nm.DecrementRefCount();
                
                sb.Append(")");

                return sb;
            }

            /// <summary>
            /// Finishes a binary restore. Init can run only now, once the base data sources exist;
            /// it then builds a corrector for the restored source and publishes it in
            /// ourCorrectors.
            /// </summary>
            protected override void OnDeserialization()
            {
                base.OnDeserialization();

                mySymbolName = ExtractSymbolName(base.GetDataSources()["Input"] as ChartDataSource);

                Init();

                // Kept in deserializedCorrector so the study's XML constructor can reuse it rather
                // than creating another.
                deserializedCorrector = new HVCorrector(myKit, GetDataSources(), this, myTimeSeriesProperties);

                ourCorrectors.Add(deserializedCorrector);
            }

            /// <summary>
            /// Walks through any chain of proxies to the real source and returns the short
            /// ergonomic name when that source is a SymbolChartDataSource. Any other source, or
            /// null, gives an empty string.
            /// </summary>
            private string ExtractSymbolName(ChartDataSource source)
            {
                List<ChartDataSource> proxiesTodispose = new List<ChartDataSource>();
                // Each inner source returned by GetInner is collected so it can be released
                // afterwards; the source passed in is not released.
                while (source != null && source is ChartDataSourceProxy)
                {
                    source = ((ChartDataSourceProxy)source).GetInner();

                    proxiesTodispose.Add(source);
                }

                String sname = "";

                // Example: proxy → proxy → symbol source gives the symbol's short name and
                // releases the two inner references collected on the way.
                if (source is SymbolChartDataSource)
                {
                    sname = ((SymbolChartDataSource)source).ErgonomicName.ShortName;
                }

                // cleanup
                foreach (ChartDataSource cds in proxiesTodispose)
                {
                    // Released only after the name is read, so the inner sources stay alive while
                    // they are in use.
                    cds.DecrementRefCount();
                }

                return sname;
            }

            #region IDataInspectionSource Members

            /// <summary>
            /// Reports the calculator under the single key "Study"; the value is null while no
            /// calculator exists.
            /// </summary>
            public IDictionary<string, IDataInspection> GetDataInspections()
            {
                Dictionary<string, IDataInspection> result = new Dictionary<string, IDataInspection>();

                result.Add("Study", myHV);

                return result;

            }
            #endregion
        }
    }
}
