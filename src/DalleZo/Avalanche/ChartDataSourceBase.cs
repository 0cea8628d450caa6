using System;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.Security.Permissions;
using DalleZo.Utility.Undo;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace DalleZo.Avalanche {
    /// <summary>
    /// Interacts with <see cref="Chart"/> objects, which in turn receive notification of events causing updates.
    /// </summary>
    /// <seealso cref="Chart"/>
    [SuppressMessage("Microsoft.Naming","CA1720:IdentifiersShouldNotContainTypeNames",MessageId="long")]
    [Serializable]
    public abstract class ChartDataSourceBase: RefCountedImpl, ChartDataSource, ISerializable, IDeserializationCallback {
		/// <summary>
		/// 	Default constructor.
		/// </summary>
        protected ChartDataSourceBase() { }

        /// <summary>
        /// Return the <see cref="ExtendedTimeSeriesInfoAtTime"/> that is associated with the data point at the given DateTime (exact match)
        /// </summary>
        public virtual ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d) { return (null); }
        /// <summary>
        /// Return the <see cref="ExtendedTimeSeriesInfoAtTime"/> that is associated with the data point at the given DateTime optionally returning the data point below or above the give time if it doesn't match the give time.
        /// </summary>
        public virtual ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1,DateTime d,DateTime d2) { return (null); }

        /// <summary>
        /// True if we have a TimeSeries and it in turn has a FirstTime
        /// </summary>
        public virtual bool TimeSeriesHasFirstTime {
            // Null-safe, unlike the other accessors, which assume the proxies were set up.
            get { return (myTimeSeries!=null && myTimeSeries.HasFirstTime); }
        }

        public TimeSeries TimeSeries {
            get { return (myTimeSeries); }
        }
        public LiveFormatDef FormatDef {
            get { return (myLiveFormatDef); }
        }
        public ErgonomicName ErgonomicName {
            get { return (myErgonomicName); }
        }
        public TimeZoneOffset TimeZoneOffset {
            get { return (myTimeZoneOffset); }
        }

        /// <summary>
        /// Get a "regular" reference to a <see cref="TimeSeries"/> object <b>and</b> increment <see cref="RefCounted.RefCount"/>.
        /// </summary>
        /// <seealso cref="RefCounted.DecrementRefCount"/>
        /// <seealso cref="GetInnerTimeSeries"/>
        public TimeSeries GetTimeSeries() {
            // Caller owns the added reference and must call DecrementRefCount when done.
            myTimeSeries.IncrementRefCount();
            return (myTimeSeries);
        }
        /// <summary>
        /// Get a "weak" reference to a <see cref="TimeSeries"/> object.
        /// </summary>
        /// <seealso cref="RefCounted.DecrementRefCount"/>
        /// <seealso cref="GetInnerTimeSeries"/>
        public TimeSeries GetInnerTimeSeries() {
            // Returns the proxied series without touching ref counts; the caller must not release
            // it.
            return (myTimeSeries.GetInnerTimeSeries());
        }

        /// <summary>
        /// Get a "regular" reference to a <see cref="LiveFormatDef"/> object <b>and</b> increment <see cref="RefCounted.RefCount"/>.
        /// </summary>
        /// <seealso cref="RefCounted.DecrementRefCount"/>
        public LiveFormatDef GetFormatDef() {
            myLiveFormatDef.IncrementRefCount();
            return (myLiveFormatDef);
        }
        /// <summary>
        /// Get a "regular" reference to a <see cref="ErgonomicName"/> object <b>and</b> increment <see cref="RefCounted.RefCount"/>.
        /// </summary>
        /// <seealso cref="RefCounted.DecrementRefCount"/>
        public ErgonomicName GetErgonomicName() {
            myErgonomicName.IncrementRefCount();
            return (myErgonomicName);
        }
        /// <summary>
        /// Get a "regular" reference to a <see cref="TimeZoneOffset"/> object <b>and</b> increment <see cref="RefCounted.RefCount"/>.
        /// </summary>
        /// <seealso cref="RefCounted.DecrementRefCount"/>
        public TimeZoneOffset GetTimeZoneOffset() {
            myTimeZoneOffset.IncrementRefCount();
            return (myTimeZoneOffset);
        }

        public void SetTimeSeries(TimeSeries ts) {
            Param.NotNull(ts);

            // Swaps the series inside the existing proxy, so holders of the proxy see the new
            // series without re-fetching.
            myTimeSeries.SetInnerTimeSeries(ts);
        }
        public void SetLiveFormatDef(LiveFormatDef lfd) {
            Param.NotNull(lfd);

            myLiveFormatDef.SetLiveFormatDef(lfd);
        }
        public void SetErgonomicName(ErgonomicName en) {
            Param.NotNull(en);

            myErgonomicName.SetErgonomicName(en);
        }
        public void SetTimeZoneOffset(TimeZoneOffset tzo) {
            Param.NotNull(tzo);

            myTimeZoneOffset.SetTimeZoneOffset(tzo);
        }

        /// <summary>
        /// Convenience function that gets an array of all the <see cref="TimeSeriesField"/> objects of the <see cref="TimeSeries"/> of this chart data source.
        /// </summary>
        /// <remarks>
        /// If the <see cref="TimeSeries"/> of this <see cref="ChartDataSourceBase"/> is a <see cref="AlternateTimeSeries"/>, will return null since an <see cref="AlternateTimeSeries"/> can only synthesize a default field representing it's value.
        /// </remarks>
        public TimeSeriesField[] Fields {
            get { return (myTimeSeries.Fields); }
        }

        /// <summary>
        /// Convenience function that gets the default <see cref="TimeSeriesField"/> of the <see cref="TimeSeries"/> of this chart data source.
        /// </summary>
        public TimeSeriesField DefaultField {
            get { return (myTimeSeries.DefaultField); }
        }

        /// <summary>
        /// Get formal name of this <see cref="ChartDataSourceBase"/>.
        /// </summary>
        /// <param name="kind">The kind of name to use.  The synthesized name will look different depending on whether we want the long or short symbol.</param>
        /// <remarks>
        /// Take care berafore modifying the output of this function.  A lot of code relies on it including the tooltip showing what a chart is, the "UnformattedName" context menu item shows this, and the "Data.ini" sample command also saves this.  Both unformatted name and this get saved to templates.
        /// </remarks>
        public abstract string GetName(KindOfName kind);
        /// <summary>
        /// Return true if this <see cref="ChartDataSourceBase"/> will generate differnet data based on the agggregation setting.
        /// </summary>
        public abstract bool IsAggregationSpecific();
        /// <summary>
        /// Return true if this <see cref="ChartDataSourceBase"/> is a <see cref="ChartDataSourceWithDefaultField"/> or <see cref="ChartDataSourceWithDefaultFieldSelection"/> of a <see cref="TimeSeriesWithDefaultField"/>.
        /// </summary>
        public abstract bool IsWithDefaultField();
        /// <summary>
        /// Returns true if it is or includes
        /// </summary>
        public abstract bool DependsOn(ChartDataSource chartDataSource);

        /// <summary>
        /// Placeholders are accepted because they derive from the types SetAll takes.
        /// </summary>
        protected ChartDataSourceBase(TimeSeries timeSeries,LiveFormatDefPlaceholder liveFormatDef,ErgonomicNamePlaceholder ergonomicName,TimeZoneOffsetPlaceholder timeZoneOffset) {
            SetAll(timeSeries,liveFormatDef,ergonomicName,timeZoneOffset);
        }
        protected void SetAll(TimeSeries timeSeries,LiveFormatDef liveFormatDef,ErgonomicName ergonomicName,TimeZoneOffset timeZoneOffset) {
            // Fields are created at declaration, so they exist before this constructor body runs.
            myTimeSeries.SetInnerTimeSeries(timeSeries);
            myLiveFormatDef.SetLiveFormatDef(liveFormatDef);
            myErgonomicName.SetErgonomicName(ergonomicName);
            myTimeZoneOffset.SetTimeZoneOffset(timeZoneOffset);
        }

        /// <summary>
        /// Releases the reference held on each of the four proxies; they are always non-null
        /// because they are created at declaration.
        /// </summary>
        protected override void dispose() {
            myTimeSeries.DecrementRefCount();
            myLiveFormatDef.DecrementRefCount();
            myErgonomicName.DecrementRefCount();
            myTimeZoneOffset.DecrementRefCount();
        }

        private TimeSeriesProxy myTimeSeries=new TimeSeriesProxy();
        private LiveFormatDefPlaceholder myLiveFormatDef=new LiveFormatDefPlaceholder();
        private ErgonomicNamePlaceholder myErgonomicName=new ErgonomicNamePlaceholder();
        private TimeZoneOffsetPlaceholder myTimeZoneOffset=new TimeZoneOffsetPlaceholder();

        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender) {
            OnDeserialization();
        }
        /// <summary>
        /// Called when de-serialization is complete.
        /// 
        /// If overridden, be sure to call the base to not break the proper work of this class.
        /// </summary>
        protected virtual void OnDeserialization() { }

        /// <summary>
        /// De-serialization constructor.
        /// </summary>
        public ChartDataSourceBase(SerializationInfo info,StreamingContext context) : base(0) { }
        /// <summary>
        /// Called to populate the supplied Info with the data needed to serialize this object.
        /// 
        /// If overridden, be sure to call the base to not break the proper work of this class.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand,Flags=SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info,StreamingContext context) { }

    }
}
