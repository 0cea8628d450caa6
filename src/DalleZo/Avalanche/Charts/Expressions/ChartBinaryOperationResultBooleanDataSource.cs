/*
 * Computes a boolean from the latest and previous bar values of two chart operand series, combined
 * through a supplied compute function, and publishes each new result through BooleanValueUpdated.
 * The constructor resolves one field per operand, subscribes to every change event of both series
 * and to a CompositeStatus over them, and posts an initial Recalculate when that status is OK.
 * Each change event clears the matching per-series valid flag and posts Recalculate to the message
 * queue, so series are re-read later rather than inside the event. Recalculate re-reads only the
 * series whose flag is cleared, and computes only when both flags are set.
 */
using System;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.Charts.Expressions;
using System.Globalization;

namespace DalleZo.Avalanche.Charts.Expressions
{
    /// <summary>
    /// Reference counted: dispose, reached through the ref count, unhooks all handlers and releases
    /// both operands and both series.
    /// </summary>
    internal class ChartBinaryOperationResultBooleanDataSource : RefCountedImpl, BooleanDataSource
    {
        /// <summary>
        /// Selects the name layout in GetErgonomicName: "op(A, B)" when true, "A op B" when false.
        /// </summary>
        private bool myErgonomicNameAsFunction;
        private ChartDataSourceAndField myOperand1, myOperand2;
        private TimeSeries myOperandSeries1, myOperandSeries2;
        private string myOperator;
        private BooleanComputeFunctionDoubleParams myComputeFunction;
        private CompositeStatus myStatus;
        private bool myLastValue;
        private bool myIsValueValid;
        /// <summary>
        /// Set once Recalculate has read a series; any event from that series clears it again,
        /// forcing a re-read.
        /// </summary>
        private bool mySeries1Valid, mySeries2Valid;
        private TimeSeriesField myOperandField1, myOperandField2;
        private bool myDisposed;
        /// <summary>
        /// Per operand, slot 0 holds the value and time of the bar at or before the series' last
        /// time, slot 1 those of the bar before it (NaN and DateTime.MinValue when absent).
        /// </summary>
        private double[] myLastValues1 = new double[2], myLastValues2 = new double[2];
        private DateTime[] myLastTimes1 = new DateTime[2], myLastTimes2 = new DateTime[2];

        public ChartBinaryOperationResultBooleanDataSource(ChartDataSourceAndField op1, ChartDataSourceAndField op2, string op, BooleanComputeFunctionDoubleParams computeFunction)
        {
            myOperand1 = op1;
            myOperand2 = op2;
            myOperator = op;
            myComputeFunction = computeFunction;
            myOperand1.IncrementRefCount();
            myOperand2.IncrementRefCount();
            myOperandSeries1 = myOperand1.ChartDataSource.GetTimeSeries();
            myOperandSeries2 = myOperand2.ChartDataSource.GetTimeSeries();
            myStatus = new CompositeStatus();
            myStatus.Add(myOperandSeries1, myOperandSeries2);
            myStatus.StatusChangedEvent += new StatusChanged(OnStatusChanged);
            myOperandSeries1.BarsInRangeChanged += new BarsInRangeChanged(OnBarsInRangeChanged);
            myOperandSeries2.BarsInRangeChanged += new BarsInRangeChanged(OnBarsInRangeChanged);
            myOperandSeries1.FieldsChanged += new FieldsChanged(OnFieldsChanged);
            myOperandSeries2.FieldsChanged += new FieldsChanged(OnFieldsChanged);
            myOperandSeries1.LastTimeChanged += new LastTimeChanged(OnLastTimeChanged);
            myOperandSeries2.LastTimeChanged += new LastTimeChanged(OnLastTimeChanged);
            myOperandSeries1.TimelineChanged += new TimelineChanged(OnTimelineChanged);
            myOperandSeries2.TimelineChanged += new TimelineChanged(OnTimelineChanged);
            myOperandSeries1.TimelineIdentityChanged += new TimelineIdentityChanged(OnTimelineIdentityChanged);
            myOperandSeries2.TimelineIdentityChanged += new TimelineIdentityChanged(OnTimelineIdentityChanged);
            TimeSeriesField f1 = myOperand1.GetField();
            // DefaultDoubleField stands for whatever default field this particular operand series
            // has.
            if (f1 == StandardFields.DefaultDoubleField)
                f1 = myOperandSeries1.DefaultField;
            {
                String fname = f1.Name;
                // A null name maps to TimeSeriesField.None, and Recalculate then never marks this
                // series valid, so no result is computed.
                if (fname == null)
                    myOperandField1 = TimeSeriesField.None;
                else
                {
                    bool found = false;
                    foreach (TimeSeriesField f in myOperandSeries1.Fields)
                    {
                        // Names are matched without regard to case using the invariant culture, so
                        // "close" finds "Close"; the first match wins.
                        if (f.Name.ToUpper(CultureInfo.InvariantCulture) == fname.ToUpper(CultureInfo.InvariantCulture))
                        {
                            myOperandField1 = f;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // The caller never receives an object whose constructor throws, so its own
                        // reference is dropped before the exception.
                        DecrementRefCount();
                        throw new ExpressionException("Field " + fname + " not found", new InputPosition(0, 0));
                    }
                }
                TimeSeriesField f2 = myOperand2.GetField();
                if (f2 == StandardFields.DefaultDoubleField)
                    f2 = myOperandSeries2.DefaultField;
                {
                    TimeSeriesField f = f2;
                    {
                        String name = f.Name;
                        if (name == null)
                            myOperandField2 = TimeSeriesField.None;
                        else
                        {
                            bool found = false;
                            foreach (TimeSeriesField tsf in myOperandSeries2.Fields)
                            {
                                if (tsf.Name.ToUpper(CultureInfo.InvariantCulture) == name.ToUpper(CultureInfo.InvariantCulture))
                                {
                                    myOperandField2 = tsf;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                DecrementRefCount();
                                throw new ExpressionException("Field " + name + " not found", new InputPosition(0, 0));
                            }
                        }
                        // If the status is not yet OK, OnStatusChanged posts the first Recalculate
                        // once it turns OK.
                        if (myStatus.StatusCode == StatusCode.OK)
                            MessageQueuePoster.Post(new VoidFunction(Recalculate));
                    }
                }
            }
        }

        public bool ErgonomicNameAsFunction
        {
            get
            {
                return myErgonomicNameAsFunction;
            }
            set
            {
                myErgonomicNameAsFunction = value;
            }
        }

        /// <summary>
        /// Returns the last computed result; check IsValid first, as this stays false until a value
        /// has been computed.
        /// </summary>
        public bool ReadCurrentValue()
        {
            return myLastValue;
        }

        /// <summary>
        /// Nothing in this class clears myIsValueValid after Recalculate sets it, so this reports
        /// whether any value has been computed yet.
        /// </summary>
        public bool IsValid()
        {
            return myIsValueValid;
        }

        public StatusCode StatusCode
        {
            get
            {
                return myStatus.StatusCode;
            }
        }

        public StatusDescription StatusDescription
        {
            get
            {
                return myStatus.StatusDescription;
            }
        }

        public ErgonomicName GetErgonomicName()
        {
            ErgonomicName name0 = myOperand1.GetErgonomicName();
            ErgonomicName name1 = myOperand2.GetErgonomicName();
            ErgonomicName myName;
            // With operator ">" and operand names A and B this gives ">(A, B)" or "A > B".
            if (myErgonomicNameAsFunction)
                myName = new CompoundErgonomicName().Append(myOperator + '(').Append(name0).Append(", ").Append(name1).Append(")");
            else
                myName = new CompoundErgonomicName().Append(name0).Append(" " + myOperator + " ").Append(name1);
            // The operand names are released once appended; the compound name is returned to the
            // caller, who releases it.
            name0.DecrementRefCount();
            name1.DecrementRefCount();
            return myName;
        }

        /// <summary>
        /// Raised from Recalculate only when a new value was computed, carrying that value.
        /// </summary>
        public event BooleanValueUpdatedDelegate BooleanValueUpdated;

        public event StatusChanged StatusChangedEvent;

        protected override void dispose()
        {
            // Set first so that any Recalculate already posted to the message queue returns
            // without reading the released series.
            myDisposed = true;
            myOperandSeries1.BarsInRangeChanged -= new BarsInRangeChanged(OnBarsInRangeChanged);
            myOperandSeries2.BarsInRangeChanged -= new BarsInRangeChanged(OnBarsInRangeChanged);
            myOperandSeries1.FieldsChanged -= new FieldsChanged(OnFieldsChanged);
            myOperandSeries2.FieldsChanged -= new FieldsChanged(OnFieldsChanged);
            myOperandSeries1.LastTimeChanged -= new LastTimeChanged(OnLastTimeChanged);
            myOperandSeries2.LastTimeChanged -= new LastTimeChanged(OnLastTimeChanged);
            myOperandSeries1.TimelineChanged -= new TimelineChanged(OnTimelineChanged);
            myOperandSeries2.TimelineChanged -= new TimelineChanged(OnTimelineChanged);
            myOperandSeries1.TimelineIdentityChanged -= new TimelineIdentityChanged(OnTimelineIdentityChanged);
            myOperandSeries2.TimelineIdentityChanged -= new TimelineIdentityChanged(OnTimelineIdentityChanged);
            myStatus.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
            myStatus.Remove(myOperandSeries1, myOperandSeries2);
            myOperandSeries1.DecrementRefCount();
            myOperandSeries2.DecrementRefCount();
            myOperand1.DecrementRefCount();
            myOperand2.DecrementRefCount();
        }

        /// <summary>
        /// Forwards every status change to this object's listeners, then on OK clears both valid
        /// flags and schedules a full re-read.
        /// </summary>
        private void OnStatusChanged(StatusSource source)
        {
            if (StatusChangedEvent != null)
            {
                StatusChangedEvent(this);
            }
            if (source.StatusCode == StatusCode.OK)
            {
                mySeries1Valid = mySeries2Valid = false;
                MessageQueuePoster.Post(new VoidFunction(Recalculate));
            }
        }

        private void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
        {
            InvalidateSource(source);
        }

        private void OnFieldsChanged(TimeSeries source)
        {
            InvalidateSource(source);
        }

        /// <summary>
        /// Timeline events give a Timeline; the cast yields the operand series when the timeline is
        /// one of them.
        /// </summary>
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

        /// <summary>
        /// Clears the flag of whichever operand raised the event (both if the same series is used
        /// twice); any other source fails Param.Check.
        /// </summary>
        private void InvalidateSource(TimeSeries source)
        {
            if (source == myOperandSeries1)
                mySeries1Valid = false;
            if (source == myOperandSeries2)
                mySeries2Valid = false;
            else if (source != myOperandSeries1)
                Param.Check(false, "Invalid TimeSeries in InvalidateSource");
            // Posting rather than calling directly means several events in a row each queue a
            // Recalculate, and each one re-reads only series still marked invalid.
            if (myStatus.StatusCode == StatusCode.OK && !myDisposed)
                MessageQueuePoster.Post(new VoidFunction(Recalculate));
        }

        private void Recalculate()
        {
            if (myDisposed)
                return;
            if (!mySeries1Valid)
            {
                // The iterator starts at the bar at or before LastTime; if it is already at its
                // head there is no bar, and the series stays invalid.
                TimeSeriesIterator thisIt = myOperandSeries1.GetSmallerOrEqualIterator(myOperandSeries1.LastTime);
                if (!thisIt.IsAtHead())
                {
                    // Stepping back one bar reads the previous value; with a single bar the step
                    // reaches the head and slot 1 becomes NaN.
                    thisIt.Decrement();
                    if (!thisIt.IsAtHead())
                    {
                        if (myOperandField1 != TimeSeriesField.None)
                        {
                            myLastValues1[1] = thisIt.ReadDoubleField(myOperandField1);
                            myLastTimes1[1] = thisIt.Time;
                        }
                        else
                        {
                            myLastValues1[1] = double.NaN;
                            myLastTimes1[1] = DateTime.MinValue;
                        }
                    }
                    else
                    {
                        myLastValues1[1] = double.NaN;
                        myLastTimes1[1] = DateTime.MinValue;
                    }
                    // Steps forward again to the latest bar for slot 0; the series becomes valid
                    // only when it has a real field.
                    thisIt.Increment();
                    if (myOperandField1 != TimeSeriesField.None)
                    {
                        myLastValues1[0] = thisIt.ReadDoubleField(myOperandField1);
                        myLastTimes1[0] = thisIt.Time;
                        mySeries1Valid = true;
                    }
                    else
                    {
                        myLastValues1[0] = double.NaN;
                        myLastTimes1[0] = DateTime.MinValue;
                    }
                }
            }
            if (!mySeries2Valid)
            {
                TimeSeriesIterator thisIt = myOperandSeries2.GetSmallerOrEqualIterator(myOperandSeries2.LastTime);
                if (!thisIt.IsAtHead())
                {
                    thisIt.Decrement();
                    if (!thisIt.IsAtHead())
                    {
                        if (myOperandField2 != TimeSeriesField.None)
                        {
                            myLastValues2[1] = thisIt.ReadDoubleField(myOperandField2);
                            myLastTimes2[1] = thisIt.Time;
                        }
                        else
                        {
                            myLastValues2[1] = double.NaN;
                            myLastTimes2[1] = DateTime.MinValue;
                        }
                    }
                    else
                    {
                        myLastValues2[1] = double.NaN;
                        myLastTimes2[1] = DateTime.MinValue;
                    }
                    thisIt.Increment();
                    if (myOperandField2 != TimeSeriesField.None)
                    {
                        myLastValues2[0] = thisIt.ReadDoubleField(myOperandField2);
                        myLastTimes2[0] = thisIt.Time;
                        mySeries2Valid = true;
                    }
                    else
                    {
                        myLastValues2[0] = double.NaN;
                        myLastTimes2[0] = DateTime.MinValue;
                    }
                }
            }
            if (mySeries1Valid && mySeries2Valid)
            {
                // Ordered as latest1, latest2, previous1, previous2, so the leading count from
                // CheckParamsValidity tells which pairs are usable.
                double[] values = { myLastValues1[0], myLastValues2[0], myLastValues1[1], myLastValues2[1] };
                int l = CheckParamsValidity(values);
                // Time-aware functions need all four values; e.g. if previous1 is NaN, l is 2 and
                // nothing is computed, and the prior result stands.
                if (myComputeFunction is BooleanComputeFunctionDoubleAndTimeParams)
                {
                    if (l == 4)
                    {
                        DateTime[] times = { myLastTimes1[0], myLastTimes2[0], myLastTimes1[1], myLastTimes2[1] };
                        myLastValue = ((BooleanComputeFunctionDoubleAndTimeParams)myComputeFunction).Compute(values, times);
                        myIsValueValid = true;
                        if (BooleanValueUpdated != null)
                            BooleanValueUpdated(myLastValue);
                    }
                }
                else
                {
                    // Plain functions need only the two latest values; with l = 2 or 3 the
                    // trailing entries are still passed as they are.
                    if (l >= 2)
                    {
                        myLastValue = myComputeFunction.Compute(values);
                        myIsValueValid = true;
                        if (BooleanValueUpdated != null)
                            BooleanValueUpdated(myLastValue);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the leading entries that pass Value.IsDefined, stopping at the first that fails:
        /// {1, 2, NaN, 4} gives 2 if NaN fails that test.
        /// </summary>
        private int CheckParamsValidity(double[] parms)
        {
            int l = 0;
            for (; l < parms.Length && Value.IsDefined(parms[l]); ++l)
                ;
            return l;
        }
    }
}
