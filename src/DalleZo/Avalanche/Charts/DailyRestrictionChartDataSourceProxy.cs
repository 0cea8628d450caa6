/*
 * Presents another chart data source through a filter that keeps only a day-and-month window of a
 * chosen season. SetTo is the only path that wires it up. It takes the inner source's time series,
 * format, name and time-zone parts, wraps the series in a DailyRestrictedTimeSeries, and puts each
 * part into a placeholder that the Get methods hand out. Only the inner source and the six
 * integers are serialized, and OnDeserialization replays SetTo to rebuild the placeholders.
 * Reference counts are balanced by hand: each Get call adds one that the caller must release, and
 * dispose releases everything the proxy holds.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts {
    [Serializable]
    public class DailyRestrictionChartDataSourceProxy : RefCountedImpl, ChartDataSource, FieldCollection, IDeserializationCallback {
        /// <summary>
        /// Leaves the proxy unwired with myInner null, so SetTo must run before GetName, GetInner,
        /// IsWithDefaultField or the field properties are used.
        /// </summary>
        public DailyRestrictionChartDataSourceProxy() {
        }

        /// <summary>
        /// The proxy takes over the caller's reference to dataSource instead of adding one of its
        /// own, and dispose releases it.
        /// </summary>
        public DailyRestrictionChartDataSourceProxy(ChartDataSource dataSource, int displaySeason, int restrictionSeason, int monthFrom, int dayFrom, int monthTo, int dayTo) {
            Param.NotNull(dataSource);
            SetTo(dataSource, displaySeason, restrictionSeason, monthFrom, dayFrom, monthTo, dayTo);
        }

        /// <summary>
        /// Restores only the inner source and the integers. The placeholders come from the field
        /// initializers, which run in this constructor too, and they stay empty until
        /// OnDeserialization calls SetTo. The "Season" entry holds the restriction season, not the
        /// display season.
        /// </summary>
        public DailyRestrictionChartDataSourceProxy(SerializationInfo info, StreamingContext context)
            : base(0) {
            myInner = (ChartDataSource)info.GetValue("Inner", typeof(Object));
            myRestrictionSeason = (Int32)info.GetValue("Season", typeof(Int32));
            myDisplaySeason = (Int32)info.GetValue("DisplaySeason", typeof(Int32));
            myMonthFrom = (Int32)info.GetValue("MonthFrom", typeof(Int32));
            myDayFrom = (Int32)info.GetValue("DayFrom", typeof(Int32));
            myMonthTo = (Int32)info.GetValue("MonthTo", typeof(Int32));
            myDayTo = (Int32)info.GetValue("DayTo", typeof(Int32));
        }

#region Implementation of ChartDataSource

        /// <summary>
        /// Technical, Letter and Unit all use the inner technical name, while Ergonomic uses the
        /// inner ergonomic name, and both get the same window suffix. For an inner name N, display
        /// season 2020 and a window from 3/1 to 5/31, the result is "N[2020/3/1-5/31]". Share,
        /// PriceScale and any other kind give an empty string.
        /// </summary>
        public string GetName(KindOfName kind) {
            switch(kind) {
                case KindOfName.Technical:
                case KindOfName.Letter:
                case KindOfName.Unit:
                    return myInner.GetName(KindOfName.Technical) + "["
                        + myDisplaySeason + "/" + myMonthFrom + "/" + myDayFrom + "-" + myMonthTo + "/" + myDayTo + "]";

                case KindOfName.Ergonomic:
                    return myInner.GetName(KindOfName.Ergonomic) + "["
                        + myDisplaySeason + "/" + myMonthFrom + "/" + myDayFrom + "-" + myMonthTo + "/" + myDayTo + "]";

                case KindOfName.Share:
                case KindOfName.PriceScale:
                    return "";

                default:
                    return "";
            }
        }

        public bool IsAggregationSpecific() {
            return true;
        }

        public bool IsWithDefaultField() {
            return myInner.IsWithDefaultField();
        }

        /// <summary>
        /// True for this proxy itself or for anything the inner source depends on. The null check
        /// lets it answer false before SetTo has run.
        /// </summary>
        public bool DependsOn(ChartDataSource chartDataSource) {
            return chartDataSource == this ||
                (myInner != null && myInner.DependsOn(chartDataSource));
        }

        /// <summary>
        /// Gives no extended info at any time, in either overload.
        /// </summary>
        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d) {
            return null;
        }

        public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2) {
            return null;
        }

        /// <summary>
        /// Reads from the restricted series in myTimeSeries, not from the inner source's unfiltered
        /// series.
        /// </summary>
        public bool TimeSeriesHasFirstTime {
            get {
                return myTimeSeries.HasFirstTime;
            }
        }

#endregion

#region Implementation of ISerializable

        /// <summary>
        /// Writes the inner source and the six integers under the same keys the serialization
        /// constructor reads. The placeholders are not written because SetTo rebuilds them.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Inner", myInner);
            info.AddValue("Season", myRestrictionSeason);
            info.AddValue("DisplaySeason", myDisplaySeason);
            info.AddValue("MonthFrom", myMonthFrom);
            info.AddValue("DayFrom", myDayFrom);
            info.AddValue("MonthTo", myMonthTo);
            info.AddValue("DayTo", myDayTo);
        }

#endregion

        /// <summary>
        /// Adds a reference for the caller, who must decrement it when done.
        /// </summary>
        public ChartDataSource GetInner() {
            myInner.IncrementRefCount();
            return myInner;
        }

        /// <summary>
        /// The four parts are fetched from dataSource, each with a reference held by this method,
        /// before the old inner's reference is dropped. The restriction season is passed for both
        /// season arguments of DailyRestrictedTimeSeries, and the last argument says whether the
        /// display season equals it.
        /// </summary>
        public void SetTo(ChartDataSource dataSource, int displaySeason, int restrictionSeason, int monthFrom, int dayFrom, int monthTo, int dayTo) {
            Param.NotNull(dataSource);

            TimeSeries newTimeSeries = dataSource.GetTimeSeries();
            LiveFormatDef newFormatDef = dataSource.GetFormatDef();
            ErgonomicName newErgonomicName = dataSource.GetErgonomicName();
            TimeZoneOffset newTimeZoneOffset = dataSource.GetTimeZoneOffset();

            if (myInner != null) {
                myInner.DecrementRefCount();
                myInner = null;
            }

            TimeSeries newInner = new DailyRestrictedTimeSeries(newTimeSeries, restrictionSeason, restrictionSeason, monthFrom,
                dayFrom, monthTo, dayTo, restrictionSeason == displaySeason);
            myTimeSeries.SetInnerTimeSeries(newInner);
            // Releases the reference that came with construction, so from here the restricted
            // series lives only while myTimeSeries holds its own.
            newInner.DecrementRefCount();
            myFormatDef.SetLiveFormatDef(newFormatDef);

            // Builds the inner name followed by the same bracket suffix that GetName appends, for
            // example "[2020/3/1-5/31]". The compound name is released once the placeholder has
            // been given it.
            CompoundErgonomicName ergonomicName = new CompoundErgonomicName();
            ergonomicName.Append(newErgonomicName);
            ergonomicName.Append("[");
            ergonomicName.Append(displaySeason.ToString());
            ergonomicName.Append("/");
            ergonomicName.Append(monthFrom.ToString());
            ergonomicName.Append("/");
            ergonomicName.Append(dayFrom.ToString());
            ergonomicName.Append("-");
            ergonomicName.Append(monthTo.ToString());
            ergonomicName.Append("/");
            ergonomicName.Append(dayTo.ToString());
            ergonomicName.Append("]");
            myErgonomicName.SetErgonomicName(ergonomicName);
            ergonomicName.DecrementRefCount();
            myTimeZoneOffset.SetTimeZoneOffset(newTimeZoneOffset);

            // Stored without adding a reference, which takes over the caller's reference.
            myInner = dataSource;

            // Each part was counted up by its Get call above. These releases balance that now that
            // the placeholders have been given the parts.
            newErgonomicName.DecrementRefCount();
            newFormatDef.DecrementRefCount();
            newTimeSeries.DecrementRefCount();
            newTimeZoneOffset.DecrementRefCount();

            myDisplaySeason = displaySeason;
            myRestrictionSeason = restrictionSeason;
            myMonthFrom = monthFrom;
            myDayFrom = dayFrom;
            myMonthTo = monthTo;
            myDayTo = dayTo;
        }

        /// <summary>
        /// This and the other three getters return the proxy's own placeholder, not the inner's
        /// object, with one added reference the caller must release. The placeholder field is never
        /// reassigned, so callers keep seeing updates from later SetTo calls.
        /// </summary>
        public TimeSeries GetTimeSeries() {
            myTimeSeries.IncrementRefCount();
            return myTimeSeries;
        }

        public LiveFormatDef GetFormatDef() {
            myFormatDef.IncrementRefCount();
            return myFormatDef;
        }

        public ErgonomicName GetErgonomicName() {
            myErgonomicName.IncrementRefCount();
            return myErgonomicName;
        }

        public TimeZoneOffset GetTimeZoneOffset() {
            myTimeZoneOffset.IncrementRefCount();
            return myTimeZoneOffset;
        }

#region Implementation of FieldCollection interface

        // Will use the Inner field, since the proxy has only one
        public TimeSeriesField[] Fields {
            get {
                return myInner.Fields;
            }
        }

        /// <summary>
        /// Like Fields, forwards to the inner source and so needs SetTo to have run.
        /// </summary>
        public TimeSeriesField DefaultField {
            get {
                return myInner.DefaultField;
            }
        }

#endregion

#region Overrides of RefCountedImpl

        /// <summary>
        /// Releases the inner source if set, then the four placeholders created by the field
        /// initializers.
        /// </summary>
        protected override void dispose() {
            if (myInner != null) {
                myInner.DecrementRefCount();
                myInner = null;
            }
            myTimeSeries.DecrementRefCount();
            myFormatDef.DecrementRefCount();
            myErgonomicName.DecrementRefCount();
            myTimeZoneOffset.DecrementRefCount();
        }

#endregion

#region Implementation of IDeserializationCallback interface

        /// <summary>
        /// Clears myInner before calling SetTo so that SetTo does not release the reference the
        /// deserializer produced. SetTo then keeps that same reference and rebuilds the
        /// placeholders from it. If no inner was restored, nothing is rebuilt.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender) {
            if (myInner != null) {
                ChartDataSource dataSource = myInner;
                myInner = null;
                SetTo(dataSource, myDisplaySeason, myRestrictionSeason, myMonthFrom, myDayFrom, myMonthTo, myDayTo);
            }
        }

#endregion

        private ChartDataSource myInner;

        private TimeSeriesProxy myTimeSeries = new TimeSeriesProxy();

        private LiveFormatDefPlaceholder myFormatDef = new LiveFormatDefPlaceholder();
        private ErgonomicNamePlaceholder myErgonomicName = new ErgonomicNamePlaceholder();
        private TimeZoneOffsetPlaceholder myTimeZoneOffset = new TimeZoneOffsetPlaceholder();

        private int myDisplaySeason;
        private int myRestrictionSeason;
        private int myMonthFrom;
        private int myDayFrom;
        private int myMonthTo;
        private int myDayTo;

#region Implementation of DomObject

        /// <summary>
        /// Lists only the inner source as a sub-object, since the placeholders are derived from it.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection) {
            collection.Add("Inner", myInner);
        }

#endregion
    }
}
