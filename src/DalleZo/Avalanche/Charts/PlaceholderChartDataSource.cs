/*
 * Provides a chart data source for when no symbol has been entered yet, built from an empty time
 * series, a fixed prompt name, an empty format definition and a zero time-zone offset. Both the
 * normal and the deserializing constructor route through Init, so both build the same parts.
 * Serialization writes no fields of its own; on load the kit and time series properties are taken
 * from the streaming context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Utilities;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class PlaceholderChartDataSource : ChartDataSourceBase, ISerializable
    {
        public PlaceholderChartDataSource(Kit kit, TimeSeriesProperties tsp)
        {
            Init(kit, tsp);
        }

        /// <summary>
        /// Each of the four parts is handed to SetAll and then has DecrementRefCount called once,
        /// so this method keeps no count of its own after the hand-off.
        /// </summary>
        private void Init(Kit kit, TimeSeriesProperties tsp)
        {
            TimeSeries ts = new EmptyTimeSeries(kit, tsp);
            ErgonomicName e = new SimpleErgonomicName("Enter Symbol", "Enter Symbol");
            LiveFormatDef f = new EmptyLiveFormatDef();
            TimeZoneOffset t = new SimpleTimeZoneOffset(0);
            SetAll(ts, f, e, t);
            ts.DecrementRefCount();
            e.DecrementRefCount();
            f.DecrementRefCount();
            t.DecrementRefCount();
        }

        #region ChartDataSource
        /// <summary>
        /// Every display and entry form of the name is "Placeholder", while Individual and any
        /// other kind give an empty string.
        /// </summary>
        public override string GetName(KindOfName kind)
        {
            switch (kind)
            {
                case KindOfName.ShortAsEntered:
                case KindOfName.LongAsEntered:
                case KindOfName.ShortAsDisplayed:
                case KindOfName.Common:
                case KindOfName.LongAsDisplayed:
                    return "Placeholder";
                case KindOfName.Individual:
                    return "";
                default:
                    return "";
            }
        }

        public override bool IsAggregationSpecific()
        {
            return false;
        }

        public override bool IsWithDefaultField()
        {
            return false;
        }

        public override bool DependsOn(ChartDataSource chartDataSource)
        {
            // Depends only on itself, judged by reference equality.
            return chartDataSource == this;
        }
        #endregion

        #region serialization
        /// <summary>
        /// Writes no data of its own; the deserializing constructor rebuilds everything from the
        /// context instead.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // nothing for now...
        }

        /// <summary>
        /// The base constructor runs first; context.Context must be an IDictionary holding the kit
        /// under typeof(Kit) and the properties under the string key "TimeSeriesProperties",
        /// otherwise the cast throws or null is passed to Init.
        /// </summary>
        public PlaceholderChartDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            IDictionary ctx = (IDictionary)context.Context;
            Kit kit = (Kit)ctx[typeof(Kit)];
            TimeSeriesProperties tsp = (TimeSeriesProperties)ctx["TimeSeriesProperties"];
            Init(kit, tsp);
        }
        #endregion
    }
}
