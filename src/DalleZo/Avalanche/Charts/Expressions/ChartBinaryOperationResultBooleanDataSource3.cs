/*
 * Produces a boolean by handing a chart series operand and a record's LAST field to a compute
 * function, using the bar at the series' last time and the bar before it. The constructor takes
 * references on both operands, joins the series and record into one composite status, and hooks
 * their change events. Every change handler only clears a validity flag and posts Recalculate to
 * the message queue, so the work runs later and rereads only the stale side. dispose sets
 * myDisposed first, so recalculations that are already queued return without doing anything.
 */
using System;
using System.Globalization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using Field = DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField;

namespace DalleZo.Avalanche.Charts.Expressions
{

    internal class ChartBinaryOperationResultBooleanDataSource3 : RefCountedImpl, BooleanDataSource, StatusSource
    {

        /// <summary>
        /// Chooses between the function-call form and the infix form in GetErgonomicName.
        /// </summary>
        private bool myErgonomicNameAsFunction;

        private ChartDataSourceAndField myOperand;
        private RecordDataSource myRDSOperand;
        private TimeSeries myOperandSeries;
        private Record myOperandRecord;
        private string myOperator;

        private ParameterPosition myParameterPosition;
        private BooleanComputeFunctionDoubleParams myComputeFunction;

        private CompositeStatus myStatus;

        /// <summary>
        /// Last computed result; when Recalculate skips the compute, it and myIsValueValid keep
        /// their earlier values.
        /// </summary>
        private bool myLastValue;
        private bool myIsValueValid;
        /// <summary>
        /// Dirty flags read by Recalculate; the change handlers clear them so that only the stale
        /// operand is reread.
        /// </summary>
        private bool mySeriesValid;
        private bool myRecordValid;
        /// <summary>
        /// Index 0 holds the bar at or before the series' last time and index 1 the bar before it;
        /// NaN and DateTime.MinValue mark a missing bar.
        /// </summary>
        private DateTime[] myLastTimes = new DateTime[2];
        private double[] myLastValues = new double[2];
        private double myLastRecordValue;
        /// <summary>
        /// Resolved once in the constructor; it is Field.None when neither the chart field nor the
        /// series default has a name, and then series values read as NaN and mySeriesValid is never
        /// set.
        /// </summary>
        private Field myOperandField;

        private bool myDisposed;

        public ChartBinaryOperationResultBooleanDataSource3(
                ChartDataSourceAndField dsaf,
                RecordDataSource rds,
                string op,
                BooleanComputeFunctionDoubleParams computeFunction,
                ParameterPosition constantPos)
        {

            myOperand = dsaf;
            myOperator = op;
            myRDSOperand = rds;

            myParameterPosition = constantPos;
            myComputeFunction = computeFunction;

            // The series and record obtained here are released in dispose, together with the two
            // operands incremented below.
            myOperandSeries = myOperand.ChartDataSource.GetTimeSeries();
            myOperandRecord = myRDSOperand.GetRecord();

            myOperand.IncrementRefCount();
            myRDSOperand.IncrementRefCount();

            myStatus = new CompositeStatus();
            myStatus.Add(myOperandSeries, myOperandRecord);

            myStatus.StatusChangedEvent += OnStatusChanged;
            myOperandSeries.BarsInRangeChanged += OnBarsInRangeChanged;
            myOperandSeries.FieldsChanged += OnFieldsChanged;
            myOperandSeries.LastTimeChanged += OnLastTimeChanged;
            myOperandSeries.TimelineChanged += OnTimelineChanged;
            myOperandSeries.TimelineIdentityChanged += OnTimelineIdentityChanged;

            myOperandRecord.FieldsChangedEvent += OnRecordFieldsChanged;

            // Set up series fields
            Field f = myOperand.GetField();
            // The chart's default-field marker defers to the series' own default field.
            if (f == StandardFields.DefaultDoubleField)
                f = myOperandSeries.DefaultField;
            string n = f.Name;
            if (n == null)
                // The chart didn't have one, and neither did the series
                myOperandField = Field.None;
            else
            {

                bool found = false;
                // Names are compared after invariant upper-casing, so a chart field named close
                // matches a series field named Close.
                foreach (Field ff in myOperandSeries.Fields)
                    if (ff.Name.ToUpper(CultureInfo.InvariantCulture) == n.ToUpper(CultureInfo.InvariantCulture))
                    {
                        myOperandField = ff;
                        found = true;
                        break;
                    }
                if (!found)
                {

                    // The caller never receives this object when the constructor throws, so its
                    // own reference is dropped here to release what was acquired above.
                    DecrementRefCount();

                    throw new ExpressionException("Field " + n + " not found",
                            new InputPosition(0, 0));
                }
            }

            // The first computation is queued only when both sources already report OK; otherwise
            // OnStatusChanged queues it once the status turns OK.
            if (myStatus.StatusCode == StatusCode.OK)
                MessageQueuePoster.Post(new VoidFunction(Recalculate));
        }

        public bool ErgonomicNameAsFunction
        {
            get { return myErgonomicNameAsFunction; }
            set { myErgonomicNameAsFunction = value; }
        }

        public bool ReadCurrentValue()
        {
            return myLastValue;
        }

        public bool IsValid()
        {
            return myIsValueValid;
        }

        public event BooleanValueUpdatedDelegate BooleanValueUpdated;

        public StatusCode StatusCode
        {
            get { return myStatus.StatusCode; }
        }

        public StatusDescription StatusDescription
        {
            get { return myStatus.StatusDescription; }
        }

        public ErgonomicName GetErgonomicName()
        {
            ErgonomicName dsn = myOperand.GetErgonomicName();
            ErgonomicName rn = myRDSOperand.GetErgonomicName();

            CompoundErgonomicName res = new CompoundErgonomicName();
            if (myErgonomicNameAsFunction)
            {

                // Left puts the record operand first, giving op(record, series) here and record op
                // series in the infix branch.
                if (myParameterPosition == ParameterPosition.Left)
                    res.Append(myOperator + '(').Append(rn).Append(", ").Append(dsn).Append(")");
                else
                    res.Append(myOperator + '(').Append(dsn).Append(", ").Append(rn).Append(")");
            }
            else
            {

                if (myParameterPosition == ParameterPosition.Left)
                    res.Append(rn).Append(" " + myOperator + ' ').Append(dsn);
                else
                    res.Append(dsn).Append(" " + myOperator + ' ').Append(rn);
            }

            // The component names are released after they are appended; only the compound name
            // goes back to the caller.
            dsn.DecrementRefCount();
            rn.DecrementRefCount();

            return res;
        }

        public event StatusChanged StatusChangedEvent;

        protected override void dispose()
        {

            // This is set before unhooking, so any Recalculate already on the queue returns at
            // once.
            myDisposed = true;

            myOperandSeries.BarsInRangeChanged -= OnBarsInRangeChanged;
            myOperandSeries.FieldsChanged -= OnFieldsChanged;
            myOperandSeries.LastTimeChanged -= OnLastTimeChanged;
            myOperandSeries.TimelineChanged -= OnTimelineChanged;
            myOperandSeries.TimelineIdentityChanged -= OnTimelineIdentityChanged;
            myOperandRecord.FieldsChangedEvent -= OnRecordFieldsChanged;
            myStatus.StatusChangedEvent -= OnStatusChanged;

            myStatus.Remove(myOperandSeries, myOperandRecord);

            myOperandSeries.DecrementRefCount();
            myOperandRecord.DecrementRefCount();

            myOperand.DecrementRefCount();
            myRDSOperand.DecrementRefCount();
        }

        /// <summary>
        /// Forwards the composite status change and, when the status is OK again, rereads the
        /// series and recomputes; the record flag is left unchanged.
        /// </summary>
        private void OnStatusChanged(StatusSource source)
        {
            if (StatusChangedEvent != null)
                StatusChangedEvent(this);

            if (source.StatusCode == StatusCode.OK)
            {

                mySeriesValid = false;
                MessageQueuePoster.Post(new VoidFunction(Recalculate));
            }
        }

        private void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to,
                Field changedField)
        {
            InvalidateSource(source);
        }

        private void OnFieldsChanged(TimeSeries source)
        {
            InvalidateSource(source);
        }

        private void OnLastTimeChanged(Timeline source)
        {
            InvalidateSource(source as TimeSeries);
        }

        private void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
        {
            InvalidateSource(source as TimeSeries);
        }

        private void OnTimelineIdentityChanged(Timeline source)
        {
            InvalidateSource(source as TimeSeries);
        }

        private void InvalidateSource(TimeSeries source)
        {
            // Only the series passed to the constructor is expected; any other source is reported
            // through Param.Check, and recalculation is still queued.
            if (source == myOperandSeries)
            {
                mySeriesValid = false;
            }
            else
                Param.Check(false, "Invalid TimeSeries in InvalidateSource");

            // Posting is skipped while the status is not OK, because OnStatusChanged queues the
            // work once the status recovers.
            if (myStatus.StatusCode == StatusCode.OK && !myDisposed)
                MessageQueuePoster.Post(new VoidFunction(Recalculate));
        }

        private void InvalidateRecord()
        {
            myRecordValid = false;

            if (myStatus.StatusCode == StatusCode.OK && !myDisposed)
                MessageQueuePoster.Post(new VoidFunction(Recalculate));
        }
    
        private void OnRecordFieldsChanged(Record record, RecordField[] changedFields)
        {
            InvalidateRecord();
        }

        private void Recalculate()
        {
            // Stops calls that were queued before dispose ran.
            if (myDisposed)
                return;

            if (!mySeriesValid)
            {
                // Starts at the newest bar not later than LastTime; when the iterator is at head,
                // nothing is read and the series stays invalid.
                TimeSeriesIterator iterator =
                        myOperandSeries.GetSmallerOrEqualIterator(myOperandSeries.LastTime);

                if (!iterator.IsAtHead())
                {
                    // Steps back to read the previous bar into index 1; the Increment below
                    // returns to the current bar for index 0.
                    iterator.Decrement();
                    if (!iterator.IsAtHead())
                    {
                        if (myOperandField != Field.None)
                        {
                            myLastValues[1] = iterator.ReadDoubleField(myOperandField);
                            myLastTimes[1] = iterator.Time;
                        }
                        else
                        {
                            myLastValues[1] = Double.NaN;
                            myLastTimes[1] = DateTime.MinValue;
                        }
                    }
                    else
                    {
                        myLastValues[1] = Double.NaN;
                        myLastTimes[1] = DateTime.MinValue;
                    }
                    iterator.Increment();
                    if (myOperandField != Field.None)
                    {
                        myLastValues[0] = iterator.ReadDoubleField(myOperandField);
                        myLastTimes[0] = iterator.Time;

                        mySeriesValid = true;
                    }
                    else
                    {
                        myLastValues[0] = Double.NaN;
                        myLastTimes[0] = DateTime.MinValue;
                    }
                }
            }

            if (!myRecordValid)
            {
                // The record's LAST field is read as a Price and converted to double.
                myLastRecordValue = (double) (Price) myOperandRecord.ReadField(StandardRecordFields.LAST);
                myRecordValid = true;
            }

            if (mySeriesValid && myRecordValid)
            {
                double[] parms;

                // Pairs (0,1) and (2,3) hold the current bar and the previous bar; Left puts the
                // record value first in each pair and Right puts the series value first. For
                // example, Left with record 10, current 12 and previous 9 gives {10, 12, 10, 9}.
                if (myParameterPosition == ParameterPosition.Left)
                {
                    parms = new double[4];
                    parms[0] = myLastRecordValue;
                    parms[1] = myLastValues[0];
                    parms[2] = myLastRecordValue;
                    parms[3] = myLastValues[1];
                }
                else
                { /* Right */
                    parms = new double[4];
                    parms[0] = myLastValues[0];
                    parms[1] = myLastRecordValue;
                    parms[2] = myLastValues[1];
                    parms[3] = myLastRecordValue;
                }

                // c counts the leading values that Value.IsDefined accepts, so an undefined
                // previous-bar value gives 3 with Left and 2 with Right, while an undefined
                // current value gives at most 1.
                int c = CheckParamsValidity(parms);
                // Functions that also take times need all four values, so both bars must exist.
                // The record's value stands beside each bar at that bar's time.
                if (myComputeFunction is BooleanComputeFunctionDoubleAndTimeParams)
                {
                    // With fewer than four defined values the time function is skipped, and
                    // ReadCurrentValue keeps returning the earlier result.
                    if (c == 4)
                    {
                        DateTime[] times = { myLastTimes[0], myLastTimes[0], myLastTimes[1], myLastTimes[1] };
                        myLastValue = ((BooleanComputeFunctionDoubleAndTimeParams)myComputeFunction).Compute(parms, times);
                        myIsValueValid = true;

                        if (BooleanValueUpdated != null)
                            BooleanValueUpdated(myLastValue);
                    }
                }
                else
                if (c >= 2)
                {
                    // Other functions need only the current-bar pair, so they still run when the
                    // previous bar is missing.
                    myLastValue = myComputeFunction.Compute(parms);
                    myIsValueValid = true;

                    if (BooleanValueUpdated != null)
                        BooleanValueUpdated(myLastValue);
                }
            }
        }

        /// <summary>
        /// Returns the length of the defined prefix, not a total count: a, undefined, b, c gives 1.
        /// </summary>
        private int CheckParamsValidity(double[] parms)
        {
            int i = 0;

            for (; i < parms.Length && Value.IsDefined(parms[i]); i++)
                ;

            return i;
        }
    }
}
