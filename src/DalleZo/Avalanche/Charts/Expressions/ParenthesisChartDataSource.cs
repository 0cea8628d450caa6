/*
 * Wraps an operand chart data source as a parenthesized expression. Names gain surrounding
 * brackets, and most other properties are passed through to the operand. Its time series is a
 * FunctionSeries that applies DataSourceFunctions.PlusFunction to the operand's single series over
 * the chosen fields. When the operand uses the default field and offers Open, High, Low and Close,
 * all four are exposed instead. The built series is not serialized; after deserialization the
 * operand reference and field tracking are set up again, and the series is rebuilt on the next
 * request.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Expressions
{
    [Serializable]
    internal class ParenthesisChartDataSource : ArithmeticResultChartDataSource,
        QuestionablyLinear, IDeserializationCallback
    {
        private ChartDataSourceAndField myOperand;
        /// <summary>
        /// A single operand field, or the four OHLC fields when the default field is expanded.
        /// </summary>
        private TimeSeriesField[] myOperandFields;
        [NonSerialized]
        private FunctionSeries myTimeSeries;

        public ParenthesisChartDataSource(ChartDataSourceAndField dsaf)
        {
            myOperand = dsaf;
            myOperand.IncrementRefCount();
            DetermineOperandFields();
        }

        /// <summary>
        /// Called from the constructor and after deserialization. The operand series is only
        /// watched for field changes when the default field is in use, since only then can the
        /// exposed field list change.
        /// </summary>
        private void DetermineOperandFields()
        {
            myOperandFields = new TimeSeriesField[] { myOperand.GetField() };
            if (myOperand.GetField() == StandardFields.DefaultDoubleField)
            {
                TimeSeriesField[] fields = myOperand.ChartDataSource.Fields;
                if (Array.IndexOf(fields, StandardFields.Open) >= 0 &&
                    Array.IndexOf(fields, StandardFields.High) >= 0 &&
                    Array.IndexOf(fields, StandardFields.Low) >= 0 &&
                    Array.IndexOf(fields, StandardFields.Close) >= 0)
                    myOperandFields = new TimeSeriesField[] { StandardFields.Open,
                        StandardFields.High, StandardFields.Low, StandardFields.Close };
                TimeSeries ts = myOperand.ChartDataSource.GetTimeSeries();
                ts.FieldsChanged += new FieldsChanged(OnFieldsChanged);
                // The handler stays attached after this reference is released, so later field
                // changes still reach OnFieldsChanged.
                ts.DecrementRefCount();
            }
        }

        /// <summary>
        /// Rebuilds the field list as DetermineOperandFields does, and pushes it into the cached
        /// series so its output tracks the new fields.
        /// </summary>
        private void OnFieldsChanged(TimeSeries source)
        {
            myOperandFields = new TimeSeriesField[] { myOperand.GetField() };
            TimeSeriesField[] fields = myOperand.ChartDataSource.Fields;
            if (Array.IndexOf(fields, StandardFields.Open) >= 0 &&
                Array.IndexOf(fields, StandardFields.High) >= 0 &&
                Array.IndexOf(fields, StandardFields.Low) >= 0 &&
                Array.IndexOf(fields, StandardFields.Close) >= 0)
                myOperandFields = new TimeSeriesField[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close };
            if (myTimeSeries != null)
                myTimeSeries.SetFields(new TimeSeriesField[][] { myOperandFields });
        }

        public bool IsLinear { get { return IsDataSourceLinear(myOperand.ChartDataSource); } }

        public override bool IsAggregationSpecific()
        {
            return myOperand.ChartDataSource.IsAggregationSpecific();
        }

        /// <summary>
        /// Always reports a default field, whatever the operand's own field is.
        /// </summary>
        public override bool IsWithDefaultField() { return true; }

        public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
        {
            ExtendedTimeSeriesInfoAtTime etsi = myOperand.GetExtendedTimeSeriesInfoAtTime(d);
            if (etsi != null)
                return etsi.AddPrefix("(").AddSuffix(")");
            return null;
        }

        public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
        {
            ExtendedTimeSeriesInfoAtTime etsi = myOperand.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
            if (etsi != null)
                return etsi.AddPrefix("(").AddSuffix(")");
            return null;
        }

        public override bool TimeSeriesHasFirstTime { get { return myOperand.TimeSeriesHasFirstTime; } }

        public override string GetNameAsEntered()
        {
            return "(" + myOperand.GetNameAsEntered() + ")";
        }

        public override string GetCommonName()
        {
            return "(" + myOperand.GetCommonName() + ")";
        }

        /// <summary>
        /// Unlike the other names, this one is passed through without brackets.
        /// </summary>
        public override string GetIndividualName()
        {
            return myOperand.GetIndividualName();
        }

        public override ErgonomicName GetErgonomicName()
        {
            ErgonomicName on = myOperand.GetErgonomicName();
            CompoundErgonomicName cen = new CompoundErgonomicName();
            cen.Append("(").Append(on).Append(")");
            on.DecrementRefCount();
            return cen;
        }

        public override TimeSeriesField[] Fields
        {
            get
            {
                return myOperandFields;
            }
        }

        public override TimeZoneOffset GetTimeZoneOffset()
        {
            ChartDataSource op = myOperand.ChartDataSource;
            return op.GetTimeZoneOffset();
        }

        public override LiveFormatDef GetFormatDef()
        {
            ChartDataSource op = myOperand.ChartDataSource;
            return op.GetFormatDef();
        }

        /// <summary>
        /// Each call returns a series carrying one extra reference that the caller must release;
        /// the cached reference itself is released in dispose.
        /// </summary>
        public override TimeSeries GetTimeSeries()
        {
            if (myTimeSeries == null)
            {
                ChartDataSource op = myOperand.GetDataSource();
                TimeSeries ts = op.GetTimeSeries();
                myTimeSeries = new FunctionSeries(new TimeSeries[] { ts }, new TimeSeriesField[][] { Fields }, DataSourceFunctions.PlusFunction.Instance);
                // Releases the data source and operand series obtained above; the FunctionSeries
                // is relied on to hold what it needs.
                DecrementRefCounts(ts, op);
            }
            myTimeSeries.IncrementRefCount(); // We keep one, return another.
            return myTimeSeries;
        }

        protected override void dispose()
        {
            base.dispose();
            if (myTimeSeries != null)
                myTimeSeries.DecrementRefCount();
            myOperand.DecrementRefCount();
        }

        public override ChartDataSource[] DependingOn
        {
            get
            {
                return new ChartDataSource[] {myOperand.ChartDataSource};
            }
        }


        /// <summary>
        /// myOperand comes back from serialization without this object's reference, so it is taken
        /// again to balance the release in dispose.
        /// </summary>
        protected override void OnDeserialization()
        {
            base.OnDeserialization();
            myOperand.IncrementRefCount();
            DetermineOperandFields();
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            OnDeserialization();
        }
    }
}
