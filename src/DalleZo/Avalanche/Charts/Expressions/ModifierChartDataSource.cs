/*
 * Wraps one chart data source under a modifier name and delegates time zone, format, aggregation,
 * extended bar info and dependencies to that operand. Display names are built from the modifier
 * name, then the operand's name, then a closing parenthesis. The operand's reference is taken in
 * the constructor and taken again after deserialization, because deserialization does not run
 * constructors. It is released in dispose after the base cleanup.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Expressions {

    [Serializable]
    public class ModifierChartDataSource : ArithmeticResultChartDataSource, QuestionablyLinear, IDeserializationCallback
    {
        /// <summary>
        /// Written directly before the operand's name; the name methods add the closing
        /// parenthesis.
        /// </summary>
        private String myModName;
        private ChartDataSourceAndField myOperand;

        public ModifierChartDataSource(string modName, ChartDataSourceAndField dsaf)
        {
            myModName = modName;
            myOperand = dsaf;
            myOperand.IncrementRefCount();
        }

        /// <summary>
        /// Linearity is decided by the operand's chart data source.
        /// </summary>
        public bool IsLinear { get { return IsDataSourceLinear(myOperand.ChartDataSource); } }

        public override bool IsAggregationSpecific()
        {
            return myOperand.ChartDataSource.IsAggregationSpecific();
        }

        public override bool IsWithDefaultField()
        {
            return true;
        }

        public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
        {
            return myOperand.GetExtendedTimeSeriesInfoAtTime(d);
        }

        public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
        {
            return myOperand.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
        }

        public override bool TimeSeriesHasFirstTime { get { return myOperand.TimeSeriesHasFirstTime; } }

        public override string GetNameAsEntered()
        {
            return myModName + myOperand.GetNameAsEntered() + ")";
        }

        public override string GetCommonName()
        {
            return myModName + myOperand.GetCommonName() + ")";
        }

        public override string GetIndividualName()
        {
            return myOperand.GetIndividualName();
        }

        /// <summary>
        /// Uses the operand's entered name prefixed with "=", without the modifier name.
        /// </summary>
        public string GetInnerName()
        {
            return "=" + myOperand.GetNameAsEntered();
        }

        public override ErgonomicName GetErgonomicName()
        {
            ErgonomicName n = myOperand.GetErgonomicName();
            CompoundErgonomicName cen = new CompoundErgonomicName();
            cen.Append(myModName).Append(n).Append(")");
            n.DecrementRefCount();
            return cen;
        }

        public override TimeSeriesField[] Fields
        {
            get
            {
                // An operand bound to a specific field yields a single default double field;
                // otherwise the operand's whole field list passes through.
                if (myOperand.GetField() != StandardFields.DefaultDoubleField)
                    return new TimeSeriesField[] { StandardFields.DefaultDoubleField };
                else
                    return myOperand.ChartDataSource.Fields;
            }
        }

        public override TimeZoneOffset GetTimeZoneOffset()
        {
            ChartDataSource cds = myOperand.ChartDataSource;
            return cds.GetTimeZoneOffset();
        }

        public override LiveFormatDef GetFormatDef()
        {
            ChartDataSource cds = myOperand.ChartDataSource;
            return cds.GetFormatDef();
        }

        public override TimeSeries GetTimeSeries()
        {
            // Builds a FunctionSeries over the operand's series, using PlusFunction and the field
            // list from Fields; the data source and series fetched here are released afterwards by
            // DecrementRefCounts.
            ChartDataSource cds = myOperand.GetDataSource();
            TimeSeries ts = cds.GetTimeSeries();
            TimeSeries res = new FunctionSeries(new TimeSeries[] { ts },
                    new TimeSeriesField[][] { Fields}, DataSourceFunctions.PlusFunction.Instance);
            DecrementRefCounts(ts, cds);
            return res;
        }

        protected override void dispose()
        {
            // Base cleanup runs before the operand reference is released.
            base.dispose();
            myOperand.DecrementRefCount();
        }

        public override ChartDataSource[] DependingOn {
            get
            {
                return new ChartDataSource[] { myOperand.ChartDataSource };
            }
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // Forwards the runtime's callback to the overridable method, so subclasses extend a
            // single path.
            OnDeserialization();
        }

        protected override void OnDeserialization()
        {
            base.OnDeserialization();
            // Restores the reference the constructor would have taken, because deserialization
            // bypasses the constructor.
            myOperand.IncrementRefCount();
        }
    }
}
