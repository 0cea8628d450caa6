/*
 * Combines one or more input series into one double-valued series through a compute function. The
 * constructor and SetFields record which fields are read from each input. The output fields are
 * the longest input field list when it has more than one entry, otherwise the single default
 * double field. GetSmallerOrEqualIterator maps those fields onto the composite base's merged
 * iterator and wraps it in FunctionIterator. That iterator reads inputs on the first double read
 * at each position, passes the values of the first input (and of the second, when there is one) to
 * the compute function, and caches the result until it moves.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using DalleZo.Utility;

using DalleZo.Avalanche.Expressions;

using DalleZo.Avalanche.TimeSeriesSuite.Utilities;

namespace DalleZo.Avalanche.TimeSeriesSuite.Functions
{
	public class FunctionSeries : CompositeSeries, TimeSeries
	{
		/// <summary>
		/// One field list per input series; its outer length matches the input count checked in the
		/// constructor.
		/// </summary>
		private TimeSeriesField[ ][ ] myInputFields;
		private TimeSeriesField[ ] myOutputFields;
		private TimeSeriesComputeFunction myComputeFunction;

		public FunctionSeries(TimeSeries[ ] inputSeries,
			TimeSeriesField[ ][ ] fields,
			TimeSeriesComputeFunction computeFunction)
			: base(inputSeries)
		{
			Param.ArrayNotNull(inputSeries);
			Param.NotNull(fields);
			Param.Check(inputSeries.Length == fields.Length);
			Param.Check(inputSeries.Length >= 1);

			myInputFields = fields;

			// Starting at 1 means only a list with more than one field replaces the default, and
			// ties keep the earlier list. Fields {[Close], [Open, High, Low, Close]} give the
			// four-field list.
			int maxNumberOfDataSourceInputFields = 1;
			myOutputFields = new TimeSeriesField[ ] { StandardFields.DefaultDoubleField };

			foreach (TimeSeriesField[ ] dataSourceInputFields in fields)
			{
				if (dataSourceInputFields.Length > maxNumberOfDataSourceInputFields)
				{
					maxNumberOfDataSourceInputFields = dataSourceInputFields.Length;
					myOutputFields = dataSourceInputFields;
				}
			}

			myComputeFunction = computeFunction;
		}

		/// <summary>
		/// Compares the new lists element by element and does nothing when all match. Otherwise it
		/// applies the same output rule as the constructor and raises OnFieldsChanged.
		/// </summary>
		public void SetFields(TimeSeriesField[ ][ ] fields)
		{
			bool changed = false;
			if (fields.Length != myInputFields.Length)
			{
				changed = true;
			}
			else
			{
				for (int i = 0; i < myInputFields.Length; ++i)
				{
					TimeSeriesField[ ] oldFields = myInputFields[i];
					TimeSeriesField[ ] newFields = fields[i];

					if (oldFields.Length != newFields.Length)
					{
						changed = true;
						break;
					}

					for (int j = 0; j < oldFields.Length; ++j)
					{
						if (oldFields[j] != newFields[j])
						{
							changed = true;
							break;
						}
					}

					if (changed)
						break;
				}
			}

			if (changed)
			{
				myInputFields = fields;

				int maxNumberOfDataSourceInputFields = 1;
				myOutputFields = new TimeSeriesField[ ] { StandardFields.DefaultDoubleField };

				foreach (TimeSeriesField[ ] dataSourceInputFields in fields)
				{
					if (dataSourceInputFields.Length > maxNumberOfDataSourceInputFields)
					{
						maxNumberOfDataSourceInputFields = dataSourceInputFields.Length;
						myOutputFields = dataSourceInputFields;
					}
				}

				this.OnFieldsChanged(this);
			}
		}

		/// <summary>
		/// Returns the shared empty iterator when any requested field is missing from its input.
		/// The current iterator version is passed along so iterators made before a change fail
		/// their checks.
		/// </summary>
		public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
		{
			TimeSeriesField[ ][ ] mappedInputFields = MapFieldsForIteratorUse();

			if (mappedInputFields == null)
				return EmptyTimeSeriesIterator.Instance;

			return new FunctionIterator(
				base.GetSmallerOrEqualIterator(d),
				mappedInputFields,
				myComputeFunction,
				myIteratorVersion);
		}

		/// <summary>
		/// For each input, the default double field is replaced by that input's DefaultField,
		/// checked against its Fields, then mapped to the base's merged iterator field. A single
		/// missing field makes the whole result null.
		/// </summary>
		private TimeSeriesField[ ][ ] MapFieldsForIteratorUse()
		{
			TimeSeries[ ] mappedTimeSeriesToInput = base.GetInputSeries();

			TimeSeriesField[ ][ ] mappedInputFields = new TimeSeriesField[myInputFields.Length][ ];
			for (int i = 0; i < mappedInputFields.Length; ++i)
			{
				mappedInputFields[i] = new TimeSeriesField[myInputFields[i].Length];

				for (int j = 0; j < mappedInputFields[i].Length; ++j)
				{
					TimeSeriesField inputField = myInputFields[i][j];

					if (inputField == StandardFields.DefaultDoubleField)
						inputField = mappedTimeSeriesToInput[i].DefaultField;

					if (Array.IndexOf(mappedTimeSeriesToInput[i].Fields, inputField) == -1)
						return null;

					mappedInputFields[i][j] = (base.MapField(i, inputField));
				}
			}

			return mappedInputFields;
		}

		//TimeSeries Methods
		public TimeSeriesField[ ] Fields
		{
			// Recomputed from the current input fields with the same rule that sets the output
			// fields.
			get
			{
				int maxNumberOfDataSourceInputFields = 1;
				TimeSeriesField[ ] result = new TimeSeriesField[ ] { StandardFields.DefaultDoubleField };

				foreach (TimeSeriesField[ ] dataSourceInputFields in myInputFields)
				{
					if (dataSourceInputFields.Length > maxNumberOfDataSourceInputFields)
					{
						result = dataSourceInputFields;
						maxNumberOfDataSourceInputFields = dataSourceInputFields.Length;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// A single output field means a plain value, reported as the default double field;
		/// multi-field outputs report Close.
		/// </summary>
		public TimeSeriesField DefaultField
		{
			get
			{
				if (myOutputFields.Length == 1)
					return StandardFields.DefaultDoubleField;
				else
					return StandardFields.Close;
			}
		}

		/// <summary>
		/// A change to All always passes through. Otherwise it passes only from a known input and
		/// only for a field read from it, with the default double field matching the source's own
		/// DefaultField. Changes from unknown sources are dropped.
		/// </summary>
		public override void OnBarsInRangeChanged(
			TimeSeries source,
			DateTime from,
			DateTime to,
			TimeSeriesField changedField)
		{
			if (changedField == StandardFields.All)
			{
				base.OnBarsInRangeChanged(source, from, to, changedField);
				return;
			}

			int index = GetInputTimeSeriesIndex(source);
			if (index >= 0)
			{
				for (int i = 0; i < myInputFields[index].Length; ++i)
				{
					if (changedField == myInputFields[index][i] ||
						(myInputFields[index][i] == StandardFields.DefaultDoubleField &&
						changedField == source.DefaultField))
					{
						base.OnBarsInRangeChanged(source, from, to, changedField);
						return;
					}
				}
			}
		}

		private class FunctionIterator : MarshalByRefObject, TimeSeriesIterator
		{
			private IteratorVersion myIteratorVersion;
			private int myVersion;
			private TimeSeriesIterator myInput;
			private TimeSeriesComputeFunction myComputeFunction;
			/// <summary>
			/// Per-input buffer of the latest values read at the current position.
			/// </summary>
			private double[ ][ ] myReadValues;
			private double[ ] myCurrentValues;
			/// <summary>
			/// Cleared on every move, so the next ReadDoubleField recomputes.
			/// </summary>
			private bool myCurrentValuesValid;
			private TimeSeriesField[ ][ ] myFields;
			/// <summary>
			/// Set when any input starts with at least four double fields; output is then Open,
			/// High, Low, Close.
			/// </summary>
			private bool myOutputOHLC;

			public FunctionIterator(
				TimeSeriesIterator input,
				TimeSeriesField[ ][ ] fields,
				TimeSeriesComputeFunction computeFunction,
				IteratorVersion version)
			{
				myInput = input;
				myComputeFunction = computeFunction;
				myReadValues = new double[fields.Length][ ];
				for (int i = 0; i < fields.Length; ++i)
				{
					myReadValues[i] = new double[fields[i].Length];
					if (fields[i].Length >= 4 &&
						fields[i][0].FieldType == typeof(double) &&
						fields[i][1].FieldType == typeof(double) &&
						fields[i][2].FieldType == typeof(double) &&
						fields[i][3].FieldType == typeof(double))
					{
						myOutputOHLC = true;
					}
				}
				myFields = fields;

				myIteratorVersion = version;
				// The version is captured here, and most members check it is unchanged before
				// doing anything.
				myVersion = myIteratorVersion.Version;
			}

			public override object InitializeLifetimeService()
			{
				// inifinite lifetime
				return null;
			}

			public bool Increment()
			{
				Param.Check(myIteratorVersion.Version == myVersion);

				myCurrentValuesValid = false;
				return myInput.Increment();
			}

			public bool Decrement()
			{
				Param.Check(myIteratorVersion.Version == myVersion);

				myCurrentValuesValid = false;
				return myInput.Decrement();
			}

			public bool IsAtHead()
			{
				return myInput.IsAtHead();
			}

			public DateTime Time
			{
				get
				{
					Param.Check(myIteratorVersion.Version == myVersion);

					return myInput.Time;
				}
			}

			/// <summary>
			/// The copy starts with an empty cache and shares the version object, so it is
			/// invalidated together with this one.
			/// </summary>
			public TimeSeriesIterator MakeCopy()
			{
				Param.Check(myIteratorVersion.Version == myVersion);

				return new FunctionIterator(
					myInput.MakeCopy(),
					myFields,
					myComputeFunction,
					myIteratorVersion);
			}

			/// <summary>
			/// Only doubles are produced; the object, int and long reads return null or MinValue
			/// sentinels.
			/// </summary>
			public object ReadField(TimeSeriesField field)
			{
				Param.Check(myIteratorVersion.Version == myVersion);

				return null;
			}

			public int ReadIntField(TimeSeriesField field)
			{
				Param.Check(myIteratorVersion.Version == myVersion);

				return int.MinValue;
			}

			public long ReadLongField(TimeSeriesField field)
			{
				Param.Check(myIteratorVersion.Version == myVersion);

				return long.MinValue;
			}

			public double ReadDoubleField(TimeSeriesField field)
			{
				Param.Check(myIteratorVersion.Version == myVersion);

				if (!myCurrentValuesValid)
				{
					try
					{
						for (int i = 0; i < myReadValues.Length; ++i)
						{
							// Reads at most the first four fields of each input and only
							// double-typed ones. Other slots keep their previous value, which is
							// zero at first.
							for (int j = 0; j < (myReadValues[i].Length > 4 ? 4 : myReadValues[i].Length); ++j)
							{
								if (myFields[i][j].FieldType == typeof(double))
									myReadValues[i][j] = myInput.ReadDoubleField(myFields[i][j]);
							}
						}

						// Inputs with fewer than four values are widened by repeating their first
						// value, so each OHLC component gets a full pair.
						if (myOutputOHLC)
						{
							double[ ] openSeries = null;
							double[ ] closeSeries = null;

							if (myReadValues[0].Length >= 4)
								openSeries = myReadValues[0];
							else
								openSeries = new double[ ]
									{
										myReadValues[0][0],
										myReadValues[0][0],
										myReadValues[0][0],
										myReadValues[0][0],
									};

							if (myReadValues.Length > 1)
							{
								if (myReadValues[1].Length >= 4)
									closeSeries = myReadValues[1];
								else
									closeSeries = new double[ ]
										{
											myReadValues[1][0],
											myReadValues[1][0],
											myReadValues[1][0],
											myReadValues[1][0],
										};
							}

							myCurrentValues = new double[ ] { 0, 0, 0, 0 };
							if (myReadValues.Length > 1)
							{
								for (int i = 0; i < 4; ++i)
									myCurrentValues[i] = myComputeFunction.Compute(new double[ ] { openSeries[i], closeSeries[i] }, this.Time);
							}
							else
							{
								for (int i = 0; i < 4; ++i)
									myCurrentValues[i] = myComputeFunction.Compute(new double[ ] { openSeries[i] }, this.Time);
							}

							// High and Low are rebuilt as the max and min of the four results
							// because the function may reorder them. Negation turns 10, 12, 9, 11
							// into -10, -12, -9, -11, so High becomes -9 and Low becomes -12.
							double max = myCurrentValues[0];
							double min = myCurrentValues[0];

							for (int i = 1; i < 4; ++i)
							{
								if (max < myCurrentValues[i])
									max = myCurrentValues[i];
								if (min > myCurrentValues[i])
									min = myCurrentValues[i];
							}

							myCurrentValues[1] = max;
							myCurrentValues[2] = min;
						}
						else
						{
							// Plain path: one value from the first field of the first input, and
							// of the second input if present.
							myCurrentValues = new double[ ] { 0 };
							if (myReadValues.Length > 1)
								myCurrentValues[0] = myComputeFunction.Compute(new double[ ] { myReadValues[0][0], myReadValues[1][0] }, this.Time);
							else
								myCurrentValues[0] = myComputeFunction.Compute(new double[ ] { myReadValues[0][0] }, this.Time);
						}
					}
					catch
					{
						// Any exception while reading or computing gives NaN for every output. It
						// is cached like a normal result, so the failed computation is not retried
						// at this position.
						if (myOutputOHLC)
						{
							myCurrentValues = new double[ ] { double.NaN, double.NaN, double.NaN, double.NaN };
						}
						else
							myCurrentValues = new double[ ] { double.NaN };
					}

					myCurrentValuesValid = true;
				}

				// Close and the default double field both read slot 3; any other field gives NaN.
				if (myOutputOHLC)
				{
					if (field == StandardFields.Open)
						return myCurrentValues[0];
					else if (field == StandardFields.High)
						return myCurrentValues[1];
					else if (field == StandardFields.Low)
						return myCurrentValues[2];
					else if (field == StandardFields.Close ||
						field == StandardFields.DefaultDoubleField)
						return myCurrentValues[3];
					else
						return double.NaN;
				}

				// Without OHLC, the single value is returned whatever field is asked for.
				return myCurrentValues[0];
			}
		}
	}
}
