using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Avalanche.TimeSeriesSuite.Utilities;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExpressionFunctions
{
    /// <summary>
    /// Derived series with a single double output, computed per bar from the mapped fields of the
    /// input series and the LAST value of each input record. Each input record is ref-counted and
    /// subscribed for as long as this series lives.
    /// </summary>
    public class CombinedSeries : CompositeSeries, TimeSeries, FieldCollection
    {
        TimeSeriesField[] myInputFields;
        Record[] myInputRecords;
        TimeSeriesComputeFunction myComputeFunction;
        ParameterPosition myRDSPosition;

        public CombinedSeries(TimeSeries[] inputSeries, TimeSeriesField[] fields, Record[] inputRecords, TimeSeriesComputeFunction computeFunction, ParameterPosition RDSPosition)
            : base(inputSeries)
        {
            Param.NotNull(inputSeries);
            Param.NotNull(fields);
            Param.NotNull(inputRecords);

            // One field per input series, so field i is read from series i; at least one series
            // and one record are required.
            Param.Check(inputSeries.Length == fields.Length);
            Param.Check(inputSeries.Length >= 1);
            Param.Check(inputRecords.Length >= 1);

            myInputRecords = inputRecords;
            // Every record is ref-counted and subscribed here; Dispose must undo both for the same
            // array, or the record stays alive and keeps raising events into a disposed series.
            foreach (Record r in myInputRecords)
            {
                r.IncrementRefCount();
                r.FieldsChangedEvent += OnRecordFieldsChanged;
            }

            myInputFields = fields;
            myComputeFunction = computeFunction;
            myRDSPosition = RDSPosition;
        }

        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            // Mapping is redone for each iterator, so it follows the current input series and
            // their current default fields.
            TimeSeriesField[] iteratorFields = MapFieldsForIteratorUse();
            if (iteratorFields == null)
            {
                // Input series don't suport given field. Return an empty iterator
                return EmptyTimeSeriesIterator.Instance; 
            }

            // The base iterator walks the input series together; CombinedIterator only adds the
            // computation on top of it.
            return new CombinedIterator(base.GetSmallerOrEqualIterator(d), iteratorFields, myInputRecords, myComputeFunction, myRDSPosition);
        }

        //
        // This methods maps myInputFields ( defined in constructor ), to
        // fields which can be used for iterators returned from input series.
        //
        // This is not quite trivial because input series can not be subcharts, in which case MapField does nothing,
        // but we also need to account for the possibility that input series is StaticForwardCurveDataSource, in which case MapField returns an EnvelopeDirectionField.
        //
        // For instance, if input series is a subchart of a bar chart, and myInputField is StandardFields.OpenField, we should return StandardFields.OpenField,
        // Also, if input series is subchart for StaticForwardCurve and myInputFields is DefaultDoubleField ( which is default ), we should return PriceField which
        // is the default field for FCs, instead of DefaultDoubleField.
        // If input series is a StaticForwardCurve and myInputField is LowField, we should return ContourDownField,
        private TimeSeriesField[] MapFieldsForIteratorUse()
        {
            TimeSeries[] inputSeries = this.GetInputSeries();
            TimeSeriesField[] fields = new TimeSeriesField[myInputFields.Length];

            for (int i = 0; i < fields.Length; i++)
            {
                TimeSeriesField inputField = myInputFields[i];

                // DefaultDoubleField acts as a placeholder meaning "whatever this input's default
                // is", and is resolved per series before the presence check.
                if (inputField == StandardFields.DefaultDoubleField)
                {
                    inputField = inputSeries[i].DefaultField;
                }

                // A single unsupported field makes the whole result null, and the caller then
                // hands out an empty iterator instead of a partial one.
                if (Array.IndexOf<TimeSeriesField>(inputSeries[i].Fields, inputField) == -1)
                {
                    return null;
                }

                fields[i] = this.MapField(i, inputField);
            }

            return fields;
        }

        /// <summary>
        /// A new array is returned on every call, so callers cannot alter a shared instance.
        /// </summary>
        public TimeSeriesField[] Fields
        {
            get
            {
                TimeSeriesField[] fields = new TimeSeriesField[1];
                fields[0] = StandardFields.DefaultDoubleField;
                return fields;
            }
        }

        public TimeSeriesField DefaultField
        {
            get
            {
                return StandardFields.DefaultDoubleField;
            }
        }

        /// <summary>
        /// Unsubscribes and releases records before the base disposes the input series, matching
        /// the constructor in reverse.
        /// </summary>
        override protected void Dispose()
        {
            foreach (Record r in myInputRecords)
            {
                r.FieldsChangedEvent -= OnRecordFieldsChanged;
                r.DecrementRefCount();
            }
            base.Dispose();
        }

        /// <summary>
        /// Which fields changed is ignored: a new record quote can alter every bar's result, so the
        /// whole time range is reported as changed.
        /// </summary>
        void OnRecordFieldsChanged(Record record, RecordField[] changedFields)
        {
            OnBarsInRangeChanged(this, DateTime.MinValue, DateTime.MaxValue, StandardFields.All);
        }

        //
        // CombinedIterator enumerates a series combining the values from input series with the value from a custom function
        // which can take multiple input fields and produce one output value.
        //
        // There is no SymbolValidityChecker - the user of this class must do field validity check before the construction,
        // because we need to know the input fields of input series to be able to call the custom function.
        //
        class CombinedIterator : MarshalByRefObject, TimeSeriesIterator
        {
            private TimeSeriesIterator myInput;
            private Record[] myRecords;
            private TimeSeriesComputeFunction myComputeFunction;
            private double[] myReadValues;
            private double myCurrentValue;
            private bool myCurrentValueValid;
            private TimeSeriesField[] myFields;
            private ParameterPosition myRDSPosition;


            public CombinedIterator(TimeSeriesIterator input, TimeSeriesField[] fields, Record[] records, TimeSeriesComputeFunction computeFunction, ParameterPosition RDSPosition)
            {
                myInput = input;
                myRecords = records;
                myComputeFunction = computeFunction;
                // Sized for every series field plus every record value; the compute function
                // always receives exactly fields.Length + records.Length inputs.
                myReadValues = new double[ fields.Length + records.Length ];
                myFields = fields;
                myRDSPosition = RDSPosition;
            }

            /// <summary>
            /// A null lease keeps this remoted iterator alive until it is collected, instead of
            /// expiring after the default lease time.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }

            public bool Increment()
            {
                // Moving invalidates the cached value so the next read recomputes it for the new
                // bar.
                myCurrentValueValid = false;
                return myInput.Increment();
            }

            public bool Decrement()
            {
                myCurrentValueValid = false;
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
                    return myInput.Time;
                }
            }

            public TimeSeriesIterator MakeCopy()
            {
                // The copy shares fields, records and function but starts with no cached value.
                return new CombinedIterator(myInput.MakeCopy(), myFields, myRecords, myComputeFunction, myRDSPosition);
            }

            /// <summary>
            /// Only double values are produced; any non-double read fails the parameter check.
            /// </summary>
            public object ReadField(TimeSeriesField field)
            {
                Param.Check(false, "Field " + field.Name + "not present");
                return null;
            }

            public int ReadIntField(TimeSeriesField field)
            {
                Param.Check(false, "Field " + field.Name + "not present");
                return 0;
            }


            public long ReadLongField(TimeSeriesField field)
            {
                Param.Check(false, "Field " + field.Name + "not present");
                return 0;
            }

            /// <summary>
            /// The field argument is not used: every double field returns the single computed
            /// value, cached until the iterator moves.
            /// </summary>
            public double ReadDoubleField(TimeSeriesField field)
            {
                if (!myCurrentValueValid)
                {
                    try
                    {
                        // Get values into the array in the order expected.
                        if (myRDSPosition == ParameterPosition.Right)
                        {
                            for (int i = 0; i < myFields.Length; i++)
                            {
                                myReadValues[i] = myInput.ReadDoubleField(myFields[i]);
                            }
                            for (int i = 0; i < myRecords.Length; i++)
                            {
                                myReadValues[i + myFields.Length] = (double)(Price)myRecords[i].ReadField(StandardRecordFields.LAST);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < myRecords.Length; i++)
                            {
                                myReadValues[i] = (double)(Price)myRecords[i].ReadField(StandardRecordFields.LAST);
                            }
                            for (int i = 0; i < myFields.Length; i++)
                            {
                                myReadValues[i + myRecords.Length] = myInput.ReadDoubleField(myFields[i]);
                            }
                        }

                        myCurrentValue = myComputeFunction.Compute(myReadValues, this.Time);
                    }
                    catch
                    {
                        myCurrentValue = double.NaN;
                    }

                    myCurrentValueValid = true;
                }

                return myCurrentValue;
            }
        }
    }
}
