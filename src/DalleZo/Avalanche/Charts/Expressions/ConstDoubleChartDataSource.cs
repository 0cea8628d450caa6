/*
 * Wraps one fixed double as a chart data source. Both constructors end in Init, which builds a
 * constant time series, a name from the value's text, a fixed-type format and a zero time zone
 * offset, passes them to SetAll, and then drops its own reference to each. Serialization stores
 * only the value. Deserialization rebuilds everything else from that value plus a Kit and
 * TimeSeriesProperties taken from the streaming context.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
    [Serializable]
    public class ConstDoubleChartDataSource : ChartDataSourceBase, ISerializable
    {
        private double myValue;
        // ──────────────────────────────────────────────────────────────────
        public ConstDoubleChartDataSource(Kit kit, double value, TimeSeriesProperties tsp)
        {
            Init(kit, value, tsp);
        }

        /// <summary>
        /// Both the normal and the deserialization constructor go through here, so a restored
        /// source gets the same parts as a new one.
        /// </summary>
        private void Init(Kit kit, double value, TimeSeriesProperties tsp)
        {
            myValue = value;
            TimeSeries ts = new ConstDoubleTimeSeries(kit, myValue, tsp);
            // Both name forms use the current culture's number text, so 1.5 may show as "1.5" or
            // "1,5" depending on the thread culture.
            ErgonomicName erg = new SimpleErgonomicName(myValue.ToString(),
                myValue.ToString());
            LiveFormatDef formatDef =
                new SimpleLiveFormatDef(new FormatDefinition(PriceFormatType.Fixed,
                    2, 1, 1, 1), StatusCode.Ok);
            TimeZoneOffset tzo = new SimpleTimeZoneOffset(0);
            SetAll(ts, formatDef, erg, tzo);
            // These objects were created in this method, and each of these calls drops this
            // method's own reference once SetAll has been given the object.
            ts.DecrementRefCount();
            erg.DecrementRefCount();
            formatDef.DecrementRefCount();
            tzo.DecrementRefCount();
        }
        // ──────────────────────────────────────────────────────────────────
        public override string GetName(KindOfName kind)
        {
            // Individual and any kind not listed give an empty string. Every other listed kind
            // shows the constant as text.
            switch (kind)
            {
                case KindOfName.ShortAsDisplayed:
                case KindOfName.LongAsDisplayed:
                case KindOfName.ShortAsEntered:
                case KindOfName.LongAsEntered:
                case KindOfName.Common:
                    return myValue.ToString();
                case KindOfName.Individual:
                    return "";
            }
            return "";
        }

        // ──────────────────────────────────────────────────────────────────
        public override bool IsAggregationSpecific() => false;

        // ──────────────────────────────────────────────────────────────────
        public override bool IsWithDefaultField() => false;

        // ──────────────────────────────────────────────────────────────────
        public override bool DependsOn(ChartDataSource chartDataSource) =>
            ReferenceEquals(chartDataSource, this);

        // ──────────────────────────────────────────────────────────────────
        public override void GetObjectData(SerializationInfo info, StreamingContext context) =>
            info.AddValue("Value", myValue);
        // ──────────────────────────────────────────────────────────────────
        public ConstDoubleChartDataSource(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The streaming context must carry an IDictionary holding the Kit under the key
            // typeof(Kit) and the properties under the string key "TimeSeriesProperties".
            IDictionary dic = (IDictionary)context.Context;
            Kit kit = (Kit)dic[typeof(Kit)];
            TimeSeriesProperties tsp = (TimeSeriesProperties)dic["TimeSeriesProperties"];
            // Only "Value" is read back, matching the single entry that GetObjectData writes.
            double value = info.GetDouble("Value");
            Init(kit, value, tsp);
        }
    }
}
