/*
 * Turns the latest one or two bars of one time series field, paired with a fixed constant, into a
 * boolean result and pushes it to listeners. The constructor resolves the operand field,
 * subscribes to the series' change events and to a composite status, and posts a first
 * recalculation when that status is OK. Each series change, and each status return to OK, clears
 * mySeriesValid and posts Recalculate through the message queue. Recalculate rereads the last two
 * bars, builds a four-slot argument array with the constant on the configured side, and calls the
 * compute function. dispose unsubscribes everything and decrements the series and operand
 * reference counts.
 */
using System;
using System.Globalization;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.BooleanExpressions;

namespace DalleZo.Avalanche.Charts.Expressions
{
	internal class ChartBinaryOperationResultBooleanDataSource2 : RefCountedImpl, BooleanDataSource, StatusSource
	{
		#region Private Variables

		private BooleanValueUpdatedDelegate myBooleanValueUpdated;
		private StatusChanged myStatusChangedEvent;
		private bool myErgonomicNameAsFunction;
		private ChartDataSourceAndField myOperand;
		private TimeSeries myOperandSeries;
		private readonly String myOperator;
		private readonly ParameterPosition myParameterPosition;
		private readonly double myConstant;
		private readonly BooleanComputeFunctionDoubleParams myComputeFunction;
		private CompositeStatus myStatus;
		private bool myLastValue;
		private bool myIsValueValid;
		/// <summary>
		/// Slot 0 holds the field value at the last bar and slot 1 the value at the bar before it;
		/// NaN is stored when that bar or the field is missing.
		/// </summary>
		private readonly double[] myLastValues = new double[2];
		/// <summary>
		/// Parallel to myLastValues: bar times, with DateTime.MinValue stored wherever the matching
		/// value is NaN.
		/// </summary>
		private readonly DateTime[] myLastTimes = new DateTime[2];
		/// <summary>
		/// False means the cached values must be reread from the series before the next
		/// computation.
		/// </summary>
		private bool mySeriesValid;
		private TimeSeriesField myOperandField;
		/// <summary>
		/// Recalculate checks this because recalculations already posted to the queue can run after
		/// dispose.
		/// </summary>
		private bool myDisposed;
		#endregion

		public ChartBinaryOperationResultBooleanDataSource2
		(
			ChartDataSourceAndField input,
			double constant,
			String op,
			BooleanComputeFunctionDoubleParams computeFunction,
			ParameterPosition constantPos)
		{
			myOperand = input;
			myOperator = op;
			myConstant = constant;
			myParameterPosition = constantPos;
			myComputeFunction = computeFunction;

			// Later events are matched against this exact instance by reference in
			// InvalidateSource.
			myOperandSeries = myOperand.ChartDataSource.GetTimeSeries();
			myOperand.IncrementRefCount();

			myStatus = new CompositeStatus();
			myStatus.Add(myOperandSeries);
			myStatus.StatusChangedEvent += new StatusChanged(OnStatusChanged);

			myOperandSeries.BarsInRangeChanged
				+= new BarsInRangeChanged(this.OnBarsInRangeChanged);
			myOperandSeries.FieldsChanged
				+= new FieldsChanged(this.OnFieldsChanged);
			myOperandSeries.LastTimeChanged
				+= new LastTimeChanged(this.OnLastTimeChanged);
			myOperandSeries.TimelineChanged
				+= new TimelineChanged(this.OnTimelineChanged);
			myOperandSeries.TimelineIdentityChanged
				+= new TimelineIdentityChanged(this.OnTimelineIdentityChanged);

			// see if the operand's name was provided in the name
			// or has to be defaulted
			TimeSeriesField seriesField = myOperand.GetField();
			// DefaultDoubleField is a marker that is replaced by the series' own default field.
			if (seriesField == StandardFields.DefaultDoubleField)
			{
				seriesField = myOperandSeries.DefaultField;
			}

			String seriesFieldName = seriesField.Name;
			if (seriesFieldName == null)
			{
				myOperandField = TimeSeriesField.None;
			}
			else
			{
				bool fieldFound = false;
				foreach (TimeSeriesField field in myOperandSeries.Fields)
				{
					// Names are compared upper-cased with the invariant culture, so a requested
					// "close" matches a field named "Close".
					if (field.Name.ToUpper(CultureInfo.InvariantCulture)
						== seriesFieldName.ToUpper(CultureInfo.InvariantCulture))
					{
						myOperandField = field;
						fieldFound = true;
						break;
					}
				}
				if (!fieldFound)
				{
					// The object's own count is dropped before throwing, since no caller receives
					// the instance to release it.
					DecrementRefCount();
					throw new ExpressionException("Field " + seriesFieldName + " not found",
						new InputPosition(0, 0));
				}
			}

			if (myStatus.StatusCode == StatusCode.OK)
			{
				// Posting rather than calling directly runs the first computation later from the
				// queue, after construction has returned.
				MessageQueuePoster.Post(new VoidFunction(this.Recalculate));
			}
		}

		public bool ErgonomicNameAsFunction
		{
			get { return myErgonomicNameAsFunction; }
			set { myErgonomicNameAsFunction = value; }
		}

		#region BooleanDataSource Members

		public bool ReadCurrentValue()
		{
			return myLastValue;
		}

		public bool IsValid()
		{
			return myIsValueValid;
		}
		#endregion

		#region StatusSource Members

		public DalleZo.Avalanche.StatusCode StatusCode
		{
			get { return myStatus.StatusCode; }
		}

		public DalleZo.Avalanche.StatusDescription StatusDescription
		{
			get { return myStatus.StatusDescription; }
		}

		#endregion

		#region ErgonomicName Members

		/// <summary>
		/// Function form gives "op(5, name)" or "op(name, 5)"; infix form gives "5 op name" or
		/// "name op 5". The invariant culture makes 2.5 print as "2.5" in any locale.
		/// </summary>
		public ErgonomicName GetErgonomicName()
		{
			ErgonomicName operandName = myOperand.GetErgonomicName();
			CompoundErgonomicName name = new CompoundErgonomicName();
			if (myErgonomicNameAsFunction)
			{
				if (myParameterPosition == ParameterPosition.Left)
				{
					name.Append(myOperator + "(" +
						myConstant.ToString(CultureInfo.InvariantCulture) + ", ")
						.Append(operandName).Append(")");
				}
				else
				{
					name.Append(myOperator + "(")
						.Append(operandName).Append(", " +
						myConstant.ToString(CultureInfo.InvariantCulture) + ")");
				}
			}
			else
			{
				if (myParameterPosition == ParameterPosition.Left)
				{
					name.Append(myConstant.ToString(CultureInfo.InvariantCulture)
						+ " " + myOperator + " ")
						.Append(operandName);
				}
				else
				{
					name.Append(operandName)
						.Append(" " + myOperator + " "
						+ myConstant.ToString(CultureInfo.InvariantCulture));
				}
			}
			// The operand name obtained above is released once it has been appended.
			operandName.DecrementRefCount();
			return name;
		}

		#endregion

		#region Event adders/removers

		public event BooleanValueUpdatedDelegate BooleanValueUpdated
			{ add { myBooleanValueUpdated += value; } remove { myBooleanValueUpdated -= value; } }

		public event StatusChanged StatusChangedEvent
			{ add { myStatusChangedEvent += value; } remove { myStatusChangedEvent -= value; } }

		#endregion

		protected override void dispose()
		{
			myDisposed = true;
			myOperandSeries.BarsInRangeChanged
				-= new BarsInRangeChanged(this.OnBarsInRangeChanged);
			myOperandSeries.FieldsChanged
				-= new FieldsChanged(this.OnFieldsChanged);
			myOperandSeries.LastTimeChanged
				-= new LastTimeChanged(this.OnLastTimeChanged);
			myOperandSeries.TimelineChanged
				-= new TimelineChanged(this.OnTimelineChanged);
			myOperandSeries.TimelineIdentityChanged
				-= new TimelineIdentityChanged(this.OnTimelineIdentityChanged);

			myStatus.StatusChangedEvent -= new StatusChanged(this.OnStatusChanged);
			myStatus.Remove(myOperandSeries);

			myOperandSeries.DecrementRefCount();
			myOperand.DecrementRefCount();
		}

		/// <summary>
		/// Own listeners hear of the change first; a return to OK then forces a reread, because
		/// bars may have changed while the status was not OK.
		/// </summary>
		private void OnStatusChanged(StatusSource source)
		{
			if (myStatusChangedEvent != null)
			{
				myStatusChangedEvent(this);
			}

			if (source.StatusCode == StatusCode.OK)
			{
				mySeriesValid = false;
				MessageQueuePoster.Post(new VoidFunction(this.Recalculate));
			}
		}

		#region Timeseries Event Listeners

		private void OnBarsInRangeChanged
			(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
		{
			InvalidateSource(source);
		}

		private void OnFieldsChanged(TimeSeries source)
		{
			InvalidateSource(source);
		}

		private void OnLastTimeChanged(DalleZo.Avalanche.TimeSeriesSuite.Timeline source)
		{
			InvalidateSource(source as TimeSeries);
		}

		private void OnTimelineChanged(DalleZo.Avalanche.TimeSeriesSuite.Timeline source,
			DateTime from, DateTime to)
		{
			InvalidateSource(source as TimeSeries);
		}

		private void OnTimelineIdentityChanged(DalleZo.Avalanche.TimeSeriesSuite.Timeline source)
		{
			InvalidateSource(source as TimeSeries);
		}
		#endregion

		/// <summary>
		/// Any source other than the operand series fails Param.Check. No recalculation is posted
		/// while the status is not OK, so the cleared flag waits for OnStatusChanged.
		/// </summary>
		private void InvalidateSource(TimeSeries source)
		{
			if (source == myOperandSeries)
			{
				mySeriesValid = false;
			}
			else
			{
				Param.Check(false, "Invalid TimeSeries in InvalidateSource");
			}
			if (myStatus.StatusCode == StatusCode.OK && !myDisposed)
			{
				MessageQueuePoster.Post(new VoidFunction(this.Recalculate));
			}
		}

		private void Recalculate()
		{
			if (myDisposed)
			{
				return;
			}

			if (!mySeriesValid)
			{
				// The iterator starts at the last bar at or before LastTime; being at head means
				// there is no such bar.
				TimeSeriesIterator iter = myOperandSeries.GetSmallerOrEqualIterator(myOperandSeries.LastTime);
				// No points in series means nothing to read.
				if (!iter.IsAtHead())
				{
					iter.Decrement();
					// A series with only one bar reaches head here, so slot 1 gets NaN.
					if (!iter.IsAtHead())
					{
						if (myOperandField != TimeSeriesField.None)
						{
							myLastValues[1] = iter.ReadDoubleField(myOperandField);
							myLastTimes[1] = iter.Time;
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
					// Steps back from the previous bar to the last bar, which is read into slot 0.
					iter.Increment();
					// for now, we assume that we don't need all of the fields, so as soon
					// as we know that we have at least one field, we mark the series as
					// not invalid anymore.
					if (myOperandField != TimeSeriesField.None)
					{
						// Without an operand field mySeriesValid stays false, so no result is
						// computed and every later recalculation retries the read.
						myLastValues[0] = iter.ReadDoubleField(myOperandField);
						myLastTimes[0] = iter.Time;
						mySeriesValid = true;
					}
					else
					{
						myLastValues[0] = Double.NaN;
						myLastTimes[0] = DateTime.MinValue;
					}
				}
			}

			if (mySeriesValid)
			{
				double[] parms;
				// With constant 5, last value 10 and previous value 8: Left gives {5, 10, 5, 8}
				// and Right gives {10, 5, 8, 5}.
				if (myParameterPosition == ParameterPosition.Left)
				{
					parms = new double[] {
						myConstant, myLastValues[0], myConstant, myLastValues[1]
					};
				}
				else
				{
					parms = new double[] {
						myLastValues[0], myConstant, myLastValues[1], myConstant
					};
				}
				// count is the number of defined leading slots. With a single bar, Left gives {5,
				// 10, 5, NaN} and count 3, while Right gives {10, 5, NaN, 5} and count 2.
				int count = CheckParamsValidity(parms);

				// Time-aware compute functions need both bars, so all four slots must be defined.
				// Plain functions can work from the latest pair alone. The constant stands beside
				// each bar at that bar's time.
				if (myComputeFunction is BooleanComputeFunctionDoubleAndTimeParams)
				{
					// When fewer than four slots are defined, the previous myLastValue and
					// myIsValueValid are kept and no event fires.
					if (count == 4)
					{
						// Each bar's time is repeated so that the constant in the neighbouring
						// slot carries the same time.
						DateTime[] times = { myLastTimes[0], myLastTimes[0], myLastTimes[1], myLastTimes[1] };
						myLastValue = ((BooleanComputeFunctionDoubleAndTimeParams)myComputeFunction).Compute(parms, times);
						myIsValueValid = true;
						if (myBooleanValueUpdated != null)
						{
							myBooleanValueUpdated(myLastValue);
						}
					}
				}
				else
				{
					// Two leading defined slots means the latest bar and the constant are present
					// in either order. If the last value is NaN, count is 1 or 0 and nothing is
					// computed.
					if (count >= 2)
					{
						myLastValue = myComputeFunction.Compute(parms);
						myIsValueValid = true;
						if (myBooleanValueUpdated != null)
						{
							myBooleanValueUpdated(myLastValue);
						}
					}
				}
			}
		}

		private int CheckParamsValidity(double[] parms)
		{
			int length = 0;
			// Counting stops at the first value that Value.IsDefined rejects, so defined slots
			// after a gap are not counted.
			while (length < parms.Length && Value.IsDefined(parms[length]))
			{
				++length;
			}
			return length;
		}
	}
}
