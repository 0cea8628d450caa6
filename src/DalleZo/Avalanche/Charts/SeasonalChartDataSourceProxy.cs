/*
 * Presents another chart data source through a SeasonalTimeSeries built for one season number,
 * while the format, name and time-zone parts pass through unchanged. SetTo fetches those parts
 * from the inner source, places them in placeholders the Get methods hand out, and releases its
 * own references to them. Only the inner source and the season are serialized, and
 * OnDeserialization replays SetTo to rebuild the placeholders. Unlike the restriction proxies, the
 * names carry no suffix.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts {
    [Serializable]
    public class SeasonalChartDataSourceProxy : RefCountedImpl, ChartDataSource, FieldCollection, IDeserializationCallback {
        /// <summary>
        /// Leaves myInner null, so SetTo must run before GetName, GetInner, IsWithDefaultField or
        /// the field properties are used.
        /// </summary>
        public SeasonalChartDataSourceProxy() {
        }

        /// <summary>
        /// Takes over the caller's reference to dataSource, which dispose later releases.
        /// </summary>
        public SeasonalChartDataSourceProxy(ChartDataSource dataSource, int season) {
            Param.NotNull(dataSource);
            SetTo(dataSource, season);
        }

        /// <summary>
        /// The placeholders from the field initializers stay empty until OnDeserialization calls
        /// SetTo.
        /// </summary>
        public SeasonalChartDataSourceProxy(SerializationInfo info, StreamingContext context)
            : base(0) {
            myInner = (ChartDataSource)info.GetValue("Inner", typeof(Object));
            mySeason = (Int32)info.GetValue("Season", typeof(Int32));
        }

#region Implementation of ChartDataSource

        /// <summary>
        /// Letter and Unit are answered with the inner technical name. Every other kind, including
        /// Technical and Ergonomic, is passed to the inner source unchanged.
        /// </summary>
        public string GetName(KindOfName kind) {
            if(kind == KindOfName.Letter || kind == KindOfName.Unit) {
                return myInner.GetName(KindOfName.Technical);
            } else {
                return myInner.GetName(kind);
            }
        }

        public bool IsAggregationSpecific() {
            return true;
        }

        public bool IsWithDefaultField() {
            return myInner.IsWithDefaultField();
        }

        /// <summary>
        /// True for this proxy or for any source the inner depends on. The null check allows a
        /// false answer before SetTo.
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
        /// Reads from the seasonal series in myTimeSeries, not from the inner's series.
        /// </summary>
        public bool TimeSeriesHasFirstTime {
            get {
                return myTimeSeries.HasFirstTime;
            }
        }

#endregion

#region Implementation of ISerializable

        /// <summary>
        /// Matches the keys read by the serialization constructor. The placeholders are rebuilt,
        /// not stored.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Inner", myInner);
            info.AddValue("Season", mySeason);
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
        /// The four parts are fetched before the old inner is released, so this method holds them
        /// while the inner changes.
        /// </summary>
        public void SetTo(ChartDataSource dataSource, int season) {
            Param.NotNull(dataSource);

            TimeSeries newTimeSeries = dataSource.GetTimeSeries();
            LiveFormatDef newFormatDef = dataSource.GetFormatDef();
            ErgonomicName newErgonomicName = dataSource.GetErgonomicName();
            TimeZoneOffset newTimeZoneOffset = dataSource.GetTimeZoneOffset();
            
            if (myInner != null) {
                myInner.DecrementRefCount();
                myInner = null;
            }

            TimeSeries newInner = new SeasonalTimeSeries(newTimeSeries, season);
            myTimeSeries.SetInnerTimeSeries(newInner);
            // Drops the construction reference, leaving the seasonal series alive only while
            // myTimeSeries holds it.
            newInner.DecrementRefCount();
            myFormatDef.SetLiveFormatDef(newFormatDef);
            // The inner's ergonomic name is used as is, unlike the restriction proxies, which add
            // a bracket suffix.
            myErgonomicName.SetErgonomicName(newErgonomicName);
            myTimeZoneOffset.SetTimeZoneOffset(newTimeZoneOffset);

            // Kept without adding a reference, which takes over the caller's reference.
            myInner = dataSource;

            // Balances the references added by the Get calls above now that the placeholders have
            // the parts.
            newErgonomicName.DecrementRefCount();
            newFormatDef.DecrementRefCount();
            newTimeSeries.DecrementRefCount();
            newTimeZoneOffset.DecrementRefCount();

            mySeason = season;
        }

        /// <summary>
        /// This and the other getters return the proxy's own placeholder, which is never
        /// reassigned, with one added reference the caller must release.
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

        public TimeSeriesField DefaultField {
            get {
                return myInner.DefaultField;
            }
        }

#endregion

#region Overrides of RefCountedImpl

        /// <summary>
        /// Releases the inner source if set, then all four placeholders.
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
        /// Clears myInner so SetTo does not release the deserialized reference, then rebuilds the
        /// placeholders from it.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender) {
            if (myInner != null) {
                ChartDataSource dataSource = myInner;
                myInner = null;
                SetTo(dataSource, mySeason);
            }
        }

#endregion

        private ChartDataSource myInner;

        private TimeSeriesProxy myTimeSeries = new TimeSeriesProxy();

        private LiveFormatDefPlaceholder myFormatDef = new LiveFormatDefPlaceholder();
        private ErgonomicNamePlaceholder myErgonomicName = new ErgonomicNamePlaceholder();
        private TimeZoneOffsetPlaceholder myTimeZoneOffset = new TimeZoneOffsetPlaceholder();

        private int mySeason;

#region Implementation of DomObject

        /// <summary>
        /// Only the inner source is listed, since the placeholders derive from it.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection) {
            collection.Add("Inner", myInner);
        }

#endregion
    }
}
