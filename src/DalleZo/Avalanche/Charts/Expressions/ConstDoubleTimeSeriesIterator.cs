/*
 * Iterates over the constant series. It hands all movement to a SimulatedTimeIterator built for
 * the aggregation and returns the constant for every double field. Increment and Decrement always
 * report success and IsAtHead is always false, so a caller has to limit its walk by time. Integer
 * and long reads return their type's MinValue.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
    class ConstDoubleTimeSeriesIterator : MarshalByRefObject, TimeSeriesIterator
    {
        private double myValue;
        private DateTime myDate;
        private TimeSeriesProperties myTimeSeriesProperties;
        private SimulatedTimeIterator myTimeIterator;
        public ConstDoubleTimeSeriesIterator(double value, DateTime d,
            TimeSeriesProperties timeSeriesProperties)
        {
            myValue = value;
            myDate = d;
            myTimeSeriesProperties = timeSeriesProperties;
            myTimeIterator =
                SimulatedTimeIterator.NewDefaultIteratorForAggregation(d,
                    timeSeriesProperties.Aggregation);
        }
        #region TimeSeriesIterator Members
        public bool Increment()
        {
            myTimeIterator.Increment();
            return true;
        }

        /// <summary>
        /// A null lease keeps a remoting proxy to this iterator alive for as long as it is
        /// referenced.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public bool Decrement()
        {
            myTimeIterator.Decrement();
            return true;
        }

        public bool IsAtHead() => false;

        public DateTime Time => myTimeIterator.Time;

        public object ReadField(TimeSeriesField field)
        {
            Param.Check(false);
            return null;
        }

        public int ReadIntField(TimeSeriesField field) => int.MinValue;

        public long ReadLongField(TimeSeriesField field) => long.MinValue;

        public double ReadDoubleField(TimeSeriesField field) => myValue;

        /// <summary>
        /// The copy starts from the current position, not the original d, so it carries on from
        /// where this iterator stands.
        /// </summary>
        public TimeSeriesIterator MakeCopy() =>
            new ConstDoubleTimeSeriesIterator(myValue, myTimeIterator.Time, myTimeSeriesProperties);
        #endregion
    }
}
