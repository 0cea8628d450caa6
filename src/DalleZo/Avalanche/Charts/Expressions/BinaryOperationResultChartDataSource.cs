/*
 * Combines two operand chart sources with a one-character operator, and computes its values
 * through a FunctionSeries built on first request over both operands' time series and a compute
 * function. Each operand supplies a field list: its own field, or Open, High, Low and Close when
 * it uses the default double field and its source offers all four. Field changes in default-field
 * operands are pushed into the already-built series. Operands are reference-counted when
 * constructed or deserialized and released in dispose. After binary deserialization,
 * OnDeserialization must run to restore counts, field lists and subscriptions, because those
 * fields are not serialized.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts.Expressions {
	[Serializable]
	internal class BinaryOperationResultChartDataSource : ArithmeticResultChartDataSource, QuestionablyLinear, ISerializable, IDeserializationCallback {

		/// <summary>
		/// Stores both operands before calling DetermineOperandFields, which reads them. Takes one
		/// reference on each operand, which dispose gives back, and creates the format definition
		/// that non-linear results return.
		/// </summary>
		public BinaryOperationResultChartDataSource (ChartDataSourceAndField op1, ChartDataSourceAndField op2,
			char op, TimeSeriesComputeFunction computeFunction) {
			myOperand1 = op1;
			myOperand2 = op2;
			myOperator = op;
			myComputeFunction = computeFunction;
			myOperand1.IncrementRefCount ();
			myOperand2.IncrementRefCount ();
			myLiveFormatDef = new SimpleLiveFormatDef (FormatDefinition.Create (2, 1, 1), default (StatusCode));
			DetermineOperandFields ();
		}

		/// <summary>
		/// Only restores the four serialized values. Reference counts, field lists and
		/// FieldsChanged subscriptions are set up later in OnDeserialization, once the whole object
		/// graph exists.
		/// </summary>
		public BinaryOperationResultChartDataSource (SerializationInfo info, StreamingContext context) : base (0) {
			myOperand1 = (ChartDataSourceAndField) info.GetValue ("myOperand1", typeof (object));
			myOperand2 = (ChartDataSourceAndField) info.GetValue ("myOperand2", typeof (object));
			myOperator = (char) info.GetValue ("myOperator", typeof (char));
			myComputeFunction = (TimeSeriesComputeFunction) info.GetValue ("myComputeFunction", typeof (object));
			myLiveFormatDef = new SimpleLiveFormatDef (FormatDefinition.Create (2, 1, 1), default (StatusCode));
		}

		/// <summary>
		/// For example, operand 1 on the default field of a source with Open, High, Low, Close and
		/// Volume gets four fields. Operand 2 fixed to Close gets just Close.
		/// </summary>
		private void DetermineOperandFields () {
			myOp1Fields = new[] { myOperand1.GetField () };
			myOp2Fields = new[] { myOperand2.GetField () };
			if (myOperand1.GetField () == StandardFields.DefaultDoubleField) {
				TimeSeriesField[] fields = myOperand1.ChartDataSource.Fields;
				if (Array.IndexOf (fields, StandardFields.Open) >= 0 && Array.IndexOf (fields, StandardFields.High) >= 0 &&
					Array.IndexOf (fields, StandardFields.Low) >= 0 && Array.IndexOf (fields, StandardFields.Close) >= 0) {
					myOp1Fields = new[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close };
				}
				// Only default-field operands are subscribed to FieldsChanged, since a fixed field
				// cannot change its field set. The series reference is released at once; the
				// subscription is removed in dispose.
				TimeSeries timeSeries = myOperand1.ChartDataSource.GetTimeSeries ();
				timeSeries.FieldsChanged += OnFieldsChanged;
				timeSeries.DecrementRefCount ();
			}

			if (myOperand2.GetField () == StandardFields.DefaultDoubleField) {
				TimeSeriesField[] fields = myOperand2.ChartDataSource.Fields;
				if (Array.IndexOf (fields, StandardFields.Open) >= 0 && Array.IndexOf (fields, StandardFields.High) >= 0 &&
					Array.IndexOf (fields, StandardFields.Low) >= 0 && Array.IndexOf (fields, StandardFields.Close) >= 0) {
					myOp2Fields = new[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close };
				}
				TimeSeries timeSeries = myOperand2.ChartDataSource.GetTimeSeries ();
				timeSeries.FieldsChanged += OnFieldsChanged;
				timeSeries.DecrementRefCount ();
			}
		}

		/// <summary>
		/// Ignores which series raised the event and rebuilds both lists the same way as
		/// DetermineOperandFields, without subscribing again.
		/// </summary>
		private void OnFieldsChanged (TimeSeries source) {
			myOp1Fields = new[] { myOperand1.GetField () };
			myOp2Fields = new[] { myOperand2.GetField () };
			if (myOperand1.GetField () == StandardFields.DefaultDoubleField) {
				TimeSeriesField[] fields = myOperand1.ChartDataSource.Fields;
				if (Array.IndexOf (fields, StandardFields.Open) >= 0 && Array.IndexOf (fields, StandardFields.High) >= 0 &&
					Array.IndexOf (fields, StandardFields.Low) >= 0 && Array.IndexOf (fields, StandardFields.Close) >= 0) {
					myOp1Fields = new[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close };
				}
			}

			if (myOperand2.GetField () == StandardFields.DefaultDoubleField) {
				TimeSeriesField[] fields = myOperand2.ChartDataSource.Fields;
				if (Array.IndexOf (fields, StandardFields.Open) >= 0 && Array.IndexOf (fields, StandardFields.High) >= 0 &&
					Array.IndexOf (fields, StandardFields.Low) >= 0 && Array.IndexOf (fields, StandardFields.Close) >= 0) {
					myOp2Fields = new[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close };
				}
			}
			// A series not yet built picks up the current lists when GetTimeSeries creates it.
			if (myTimeSeries != null) {
				myTimeSeries.SetFields (new[] { myOp1Fields, myOp2Fields });
			}
		}

		/// <summary>
		/// Writes only the operands, operator and compute function, under the same keys the
		/// deserialization constructor reads.
		/// </summary>
		public virtual void GetObjectData (SerializationInfo info, StreamingContext context) {
			info.AddValue ("myOperand1", myOperand1);
			info.AddValue ("myOperand2", myOperand2);
			info.AddValue ("myOperator", myOperator);
			info.AddValue ("myComputeFunction", myComputeFunction);
		}

		public override ChartDataSource[] DependingOn {
			get { return new[] { myOperand1.ChartDataSource, myOperand2.ChartDataSource }; }
		}

		/// <summary>
		/// Multiplication and division are never treated as linear. Any other operator is linear
		/// only when both operand sources are.
		/// </summary>
		public bool IsLinear {
			get {
				if (myOperator == '*' || myOperator == '/') {
					return false;
				} else {
					return IsDataSourceLinear (myOperand1.ChartDataSource) &&
						IsDataSourceLinear (myOperand2.ChartDataSource);
				}
			}
		}

		public override bool IsAggregationSpecific () {
			return myOperand1.ChartDataSource.IsAggregationSpecific () || myOperand2.ChartDataSource.IsAggregationSpecific ();
		}

		public override bool IsWithDefaultField () {
			return true;
		}

		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime (DateTime d) {
			ExtendedTimeSeriesInfoAtTime op1 = myOperand1.GetExtendedTimeSeriesInfoAtTime (d);
			ExtendedTimeSeriesInfoAtTime op2 = myOperand2.GetExtendedTimeSeriesInfoAtTime (d);
			// If either operand has no information at that time, the result is null rather than a
			// partial value.
			if (op1 != null && op2 != null) {
				return op1.Apply (myOperator, op2);
			} else {
				return null;
			}
		}

		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime (DateTime d1, DateTime d, DateTime d2) {
			ExtendedTimeSeriesInfoAtTime op1 = myOperand1.GetExtendedTimeSeriesInfoAtTime (d1, d, d2);
			ExtendedTimeSeriesInfoAtTime op2 = myOperand2.GetExtendedTimeSeriesInfoAtTime (d1, d, d2);
			if (op1 != null && op2 != null) {
				return op1.Apply (myOperator, op2);
			} else {
				return null;
			}
		}

		public override bool TimeSeriesHasFirstTime {
			get {
				return myOperand1.TimeSeriesHasFirstTime || myOperand2.TimeSeriesHasFirstTime;
			}
		}

		public override string GetNameAsEntered () {
			// Produces text such as "A + B", with one space on each side of the operator.
			return myOperand1.GetNameAsEntered () + ' ' + myOperator + ' ' + myOperand2.GetNameAsEntered ();
		}

		public override string GetCommonName () {
			return myOperand1.GetCommonName () + ' ' + myOperator + ' ' + myOperand2.GetCommonName ();
		}

		public override string GetIndividualName () {
			// When both operands share an individual name, that name is used alone. Otherwise the
			// full entered expression is used.
			if (myOperand1.GetIndividualName () == myOperand2.GetIndividualName ()) {
				return myOperand1.GetIndividualName ();
			} else {
				return GetNameAsEntered ();
			}
		}

		public override ErgonomicName GetErgonomicName () {
			ErgonomicName op1 = myOperand1.GetErgonomicName ();
			ErgonomicName op2 = myOperand2.GetErgonomicName ();
			ErgonomicName result = new CompoundErgonomicName ().Append (op1).Append (" " + myOperator + " ").Append (op2);
			// The operand names obtained above are released once they have been appended.
			DecrementRefCounts (op1, op2);
			return result;
		}

		public override TimeSeriesField[] Fields {
			get {
				// A tie goes to operand 2: with one field each, operand 2's list is returned.
				if (myOp1Fields.Length <= myOp2Fields.Length) {
					return myOp2Fields;
				} else {
					return myOp1Fields;
				}
			}
		}

		/// <summary>
		/// Only operand 1 decides the time zone. Operand 2's offset is not consulted.
		/// </summary>
		public override TimeZoneOffset GetTimeZoneOffset () {
			ChartDataSource cds = myOperand1.ChartDataSource;

			return cds.GetTimeZoneOffset ();
		}

		public override LiveFormatDef GetFormatDef () {
			// Both paths return a counted reference. The non-linear path adds one to the shared
			// definition, so the caller must release what it receives.
			if (IsLinear) {
				return myOperand1.ChartDataSource.GetFormatDef ();
			} else {
				myLiveFormatDef.IncrementRefCount ();
				return myLiveFormatDef;
			}
		}

		public override TimeSeries GetTimeSeries () {
			// Built once and then reused. The field arrays passed here are replaced later through
			// SetFields when an operand's fields change.
			if (myTimeSeries == null) {
				ChartDataSource op1cds = myOperand1.GetDataSource ();
				ChartDataSource op2cds = myOperand2.GetDataSource ();
				TimeSeries op1TS = op1cds.GetTimeSeries ();
				TimeSeries op2TS = op2cds.GetTimeSeries ();
				myTimeSeries = new FunctionSeries (new[] { op1TS, op2TS }, new[] { myOp1Fields, myOp2Fields }, myComputeFunction);
				DecrementRefCounts (op1TS, op2TS, op1cds, op2cds);
			}
			// Each call hands the caller its own reference, which the caller must decrement.
			myTimeSeries.IncrementRefCount ();
			return myTimeSeries;
		}

		protected override void dispose () {
			base.dispose ();
			// Uses the same default-field test as DetermineOperandFields, so it unsubscribes
			// exactly the series that were subscribed. This has to happen before the operands are
			// released below, because it still reads them.
			if (myOperand1.GetField () == StandardFields.DefaultDoubleField) {
				TimeSeries timeSeries = myOperand1.ChartDataSource.GetTimeSeries ();
				timeSeries.FieldsChanged -= OnFieldsChanged;
				timeSeries.DecrementRefCount ();
			}
			if (myOperand2.GetField () == StandardFields.DefaultDoubleField) {
				TimeSeries timeSeries = myOperand2.ChartDataSource.GetTimeSeries ();
				timeSeries.FieldsChanged -= OnFieldsChanged;
				timeSeries.DecrementRefCount ();
			}
			myOperand1.DecrementRefCount ();
			myOperand2.DecrementRefCount ();
			myLiveFormatDef.DecrementRefCount ();
			if (myTimeSeries != null) {
				myTimeSeries.DecrementRefCount ();
			}
		}

		/// <summary>
		/// Forwards the runtime's deserialization notification to the overridable method.
		/// </summary>
		void IDeserializationCallback.OnDeserialization (Object sender) {
			OnDeserialization ();
		}

		/// <summary>
		/// Supplies what the deserialization constructor skipped: operand references, field lists
		/// and subscriptions.
		/// </summary>
		protected override void OnDeserialization () {
			base.OnDeserialization ();
			myOperand1.IncrementRefCount ();
			myOperand2.IncrementRefCount ();
			DetermineOperandFields ();
		}

		private ChartDataSourceAndField myOperand1;
		private ChartDataSourceAndField myOperand2;
		private char myOperator;
		private TimeSeriesComputeFunction myComputeFunction;
		/// <summary>
		/// These values are not saved. The format definition is recreated in both constructors, the
		/// field lists come from DetermineOperandFields, and the series is built again on demand.
		/// </summary>
		[NonSerialized]
		private LiveFormatDef myLiveFormatDef;
		[NonSerialized]
		private TimeSeriesField[] myOp1Fields;
		[NonSerialized]
		private TimeSeriesField[] myOp2Fields;
		[NonSerialized]
		private FunctionSeries myTimeSeries;
	}
}
