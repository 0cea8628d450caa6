/*
 * Presents another chart data source through a filter that keeps a month range of a chosen season,
 * wrapping the inner series in a RestrictedTimeSeries. SetTo wires the inner source's series,
 * format, name and time-zone parts into placeholders that the Get methods hand out, and it appends
 * a bracketed season and month suffix to the name. Only the inner source and the four integers are
 * serialized, and OnDeserialization replays SetTo to rebuild the placeholders. Each Get call adds
 * a reference the caller must release, and dispose releases what the proxy holds.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts {
    [Serializable]
    public class RestrictionChartDataSourceProxy : RefCountedImpl, ChartDataSource, FieldCollection, IDeserializationCallback {
        /// <summary>
        /// Leaves myInner null, so SetTo must run before GetName, GetInner, IsWithDefaultField or
        /// the field properties are used.
        /// </summary>
        public RestrictionChartDataSourceProxy() {
        }

        /// <summary>
        /// The proxy takes over the caller's reference to dataSource rather than adding one, and
        /// dispose releases it.
        /// </summary>
        public RestrictionChartDataSourceProxy(ChartDataSource dataSource, int displaySeason, int restrictionSeason, int monthFrom, int monthTo) {
            Param.NotNull(dataSource);
            SetTo(dataSource, displaySeason, restrictionSeason, monthFrom, monthTo);
        }

        /// <summary>
        /// Restores the inner source and integers only. The field-initialized placeholders stay
        /// empty until OnDeserialization calls SetTo. "Season" is the restriction season.
        /// </summary>
        public RestrictionChartDataSourceProxy(SerializationInfo info, StreamingContext context)
            : base(0) {
            myInner = (ChartDataSource)info.GetValue("Inner", typeof(Object));
            myRestrictionSeason = (Int32)info.GetValue("Season", typeof(Int32));
            myDisplaySeason = (Int32)info.GetValue("DisplaySeason", typeof(Int32));
            myMonthFrom = (Int32)info.GetValue("MonthFrom", typeof(Int32));
            myMonthTo = (Int32)info.GetValue("MonthTo", typeof(Int32));
        }

#region Implementation of ChartDataSource

        /// <summary>
        /// The month part is left out when the range is the whole year, 1 to 12. With inner name N
        /// and display season 2021, months 1 to 12 give "N[2021]" and months 4 to 9 give
        /// "N[2021/4-9]". Technical, Letter and Unit use the inner technical name, Ergonomic uses
        /// the inner ergonomic name, and every other kind gives an empty string.
        /// </summary>
        public string GetName(KindOfName kind) {
            switch(kind) {
                case KindOfName.Technical:
                case KindOfName.Letter:
                case KindOfName.Unit:
                    return myInner.GetName(KindOfName.Technical) + "["
                        + myDisplaySeason
                        + (myMonthFrom == 1 && myMonthTo == 12 ? "" : "/" + myMonthFrom + "-" + myMonthTo)
                        + "]";

                case KindOfName.Ergonomic:
                    return myInner.GetName(KindOfName.Ergonomic) + "["
                        + myDisplaySeason
                        + (myMonthFrom == 1 && myMonthTo == 12 ? "" : "/" + myMonthFrom + "-" + myMonthTo)
                        + "]";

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
        /// True for this proxy or for anything the inner source depends on. The null check lets it
        /// answer false before SetTo has run.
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
        /// Reads from the restricted series in myTimeSeries, not from the inner's unfiltered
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
        /// Uses the keys the serialization constructor reads. The placeholders are rebuilt rather
        /// than written.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Inner", myInner);
            info.AddValue("Season", myRestrictionSeason);
            info.AddValue("DisplaySeason", myDisplaySeason);
            info.AddValue("MonthFrom", myMonthFrom);
            info.AddValue("MonthTo", myMonthTo);
        }

#endregion

        /// <summary>
        /// Adds a reference that the caller must release.
        /// </summary>
        public ChartDataSource GetInner() {
            myInner.IncrementRefCount();
            return myInner;
        }

        /// <summary>
        /// The four parts are fetched from dataSource before the old inner is released. The
        /// restriction season fills both season arguments of RestrictedTimeSeries, and the last
        /// argument says whether it matches the display season.
        /// </summary>
        public void SetTo(ChartDataSource dataSource, int displaySeason, int restrictionSeason, int monthFrom, int monthTo) {
            Param.NotNull(dataSource);

            TimeSeries newTimeSeries = dataSource.GetTimeSeries();
            LiveFormatDef newFormatDef = dataSource.GetFormatDef();
            ErgonomicName newErgonomicName = dataSource.GetErgonomicName();
            TimeZoneOffset newTimeZoneOffset = dataSource.GetTimeZoneOffset();

            if (myInner != null) {
                myInner.DecrementRefCount();
                myInner = null;
            }

            TimeSeries newInner = new RestrictedTimeSeries(newTimeSeries, restrictionSeason, restrictionSeason, monthFrom,
                monthTo, restrictionSeason == displaySeason);
            myTimeSeries.SetInnerTimeSeries(newInner);
            // Drops the construction reference, so the restricted series now lives only while
            // myTimeSeries holds it.
            newInner.DecrementRefCount();
            myFormatDef.SetLiveFormatDef(newFormatDef);
            CompoundErgonomicName ergonomicName = new CompoundErgonomicName();
            ergonomicName.Append(newErgonomicName);
            ergonomicName.Append("[");
            ergonomicName.Append(displaySeason.ToString());
            // This is the negation of the whole-year test in GetName, so the ergonomic name and
            // GetName agree on when the month part appears.
            if(monthFrom != 1 || monthTo != 12) {
                ergonomicName.Append("/");
                ergonomicName.Append(monthFrom.ToString());
                ergonomicName.Append("-");
                ergonomicName.Append(monthTo.ToString());
            }
            ergonomicName.Append("]");
            myErgonomicName.SetErgonomicName(ergonomicName);
            // Released once the placeholder has been given the compound name.
            ergonomicName.DecrementRefCount();
            myTimeZoneOffset.SetTimeZoneOffset(newTimeZoneOffset);

            // Kept without adding a reference, which takes over the caller's reference.
            myInner = dataSource;

            // Balances the references added by the four Get calls above now that the placeholders
            // have been given the parts.
            newErgonomicName.DecrementRefCount();
            newFormatDef.DecrementRefCount();
            newTimeSeries.DecrementRefCount();
            newTimeZoneOffset.DecrementRefCount();

            myDisplaySeason = displaySeason;
            myRestrictionSeason = restrictionSeason;
            myMonthFrom = monthFrom;
            myMonthTo = monthTo;
        }

        /// <summary>
        /// This and the other three getters return the proxy's own, never-reassigned placeholder
        /// with one added reference the caller must release, so later SetTo calls are seen through
        /// it.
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
        /// Forwards to the inner source, like Fields, and needs SetTo to have run.
        /// </summary>
        public TimeSeriesField DefaultField {
            get {
                return myInner.DefaultField;
            }
        }

#endregion

#region Overrides of RefCountedImpl

        /// <summary>
        /// Releases the inner source if set, then the four placeholders.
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
        /// Clears myInner first so SetTo keeps the deserialized reference instead of releasing it,
        /// then rebuilds the placeholders from it. Nothing happens if no inner was restored.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender) {
            if (myInner != null) {
                ChartDataSource dataSource = myInner;
                myInner = null;
                SetTo(dataSource, myDisplaySeason, myRestrictionSeason, myMonthFrom, myMonthTo);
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
        private int myMonthTo;

#region Implementation of DomObject

        /// <summary>
        /// Only the inner source is exposed, since the placeholders derive from it.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection) {
            collection.Add("Inner", myInner);
        }

#endregion
    }
}
