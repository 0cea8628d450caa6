/*
 * Three chart data sources each wrap one operand and derive a computed series from it: one
 * combines the operand with a constant, one with a record, and one negates it. Each takes a
 * reference on its operand when constructed or deserialized and gives it back in dispose. The
 * constant and minus variants build one FunctionSeries on first request and cache it. When the
 * operand uses the default double field, they listen to FieldsChanged; if the operand then offers
 * Open, High, Low and Close, they feed all four to the function. The record variant builds a new
 * CombinedSeries on every request, and each variant composes display names from its operand's
 * names.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Windows.Forms;

namespace DalleZo.Avalanche.Charts.Expressions
{
	// --------------------------------------------------------------

	[Serializable]
	internal class BinaryOperationResultChartDataSource2 : ArithmeticResultChartDataSource,
		QuestionablyLinear, IDeserializationCallback
	{
		/// <summary>
		/// Wrapped operand; this instance holds one reference on it from construction or
		/// deserialization until dispose.
		/// </summary>
		private ChartDataSourceAndField		myOperand;
		/// <summary>
		/// Used only to build display names and extended info; the arithmetic itself comes from
		/// myComputeFunction.
		/// </summary>
		private char						myOperator;
		private TimeSeriesComputeFunction	myComputeFunction;
		/// <summary>
		/// Decides whether the constant is written before or after the operator in names and
		/// extended info.
		/// </summary>
		private ParameterPosition			myParameterPosition;
		/// <summary>
		/// Formatted with the invariant culture wherever it appears in text, so 2.5 prints as "2.5"
		/// regardless of the user's locale.
		/// </summary>
		private double						myConstant;

		/// <summary>
		/// Not serialized, so after deserialization it is rebuilt by OnDeserialization, which also
		/// attaches the FieldsChanged handler again.
		/// </summary>
		[NonSerialized]
		private TimeSeriesField[]			myOperandFields;

		/// <summary>
		/// Cached result of GetTimeSeries; it is not serialized, so after deserialization it is
		/// null until the next request builds it again.
		/// </summary>
		[NonSerialized]
		private FunctionSeries				myTimeSeries;

		/// <summary>
		/// Fields start as the operand's own field. For the default double field they may widen to
		/// OHLC, and a FieldsChanged subscription is added, which dispose later removes.
		/// </summary>
		public BinaryOperationResultChartDataSource2(ChartDataSourceAndField dsaf,
			double constant, char op, TimeSeriesComputeFunction computeFunction,
			ParameterPosition constantPos)
		{
			myOperand = dsaf;
			myOperator = op;
			myComputeFunction = computeFunction;
			myParameterPosition = constantPos;
			myConstant = constant;
			// -------- establish field subscription:
			myOperandFields = new TimeSeriesField[] { myOperand.GetField() };
			// Only an operand on the default double field gets OHLC widening and the subscription;
			// an operand bound to an explicit field keeps that single field.
			if (myOperand.GetField() == StandardFields.DefaultDoubleField) { // ---- subscribe to OHLC
				TimeSeriesField[] fields = myOperand.ChartDataSource.Fields;
				// ---- does input contain OHLC data?
				if (Array.IndexOf(fields, StandardFields.Open) >= 0 && Array.IndexOf(fields, StandardFields.High) >= 0
					&& Array.IndexOf(fields, StandardFields.Low) >= 0 && Array.IndexOf(fields, StandardFields.Close) >= 0) {
					// The widening needs all four of Open, High, Low and Close; if any one is
					// missing, the single default field is kept.
					myOperandFields = new TimeSeriesField[] { StandardFields.Open, 
						StandardFields.High, StandardFields.Low, StandardFields.Close };
				}
				// The series is fetched only to attach the handler, so its reference is given back
				// at once; the subscription is removed in dispose.
				TimeSeries t = myOperand.ChartDataSource.GetTimeSeries();
				t.FieldsChanged += new FieldsChanged(OnFieldsChanged);
				t.DecrementRefCount();
			}
			// Balanced by the DecrementRefCount in dispose.
			myOperand.IncrementRefCount();
		}

		/// <summary>
		/// Repeats the OHLC check against the operand's current fields, because the operand can
		/// gain or lose OHLC after construction. If a series is already cached, it gets the new
		/// field list at once; otherwise the next GetTimeSeries builds it with the new list.
		/// </summary>
		private void OnFieldsChanged(TimeSeries source)
		{
			myOperandFields = new TimeSeriesField[] { myOperand.GetField() };
			TimeSeriesField[] fields = myOperand.ChartDataSource.Fields;
			if (Array.IndexOf(fields, StandardFields.Open) >= 0 && Array.IndexOf(fields, StandardFields.High) >= 0
				&& Array.IndexOf(fields, StandardFields.Low) >= 0 && Array.IndexOf(fields, StandardFields.Close) >= 0) {
				myOperandFields = new TimeSeriesField[] { StandardFields.Open, 
					StandardFields.High, StandardFields.Low, StandardFields.Close };
			}
			// Null until GetTimeSeries has run, and always null when this runs from
			// OnDeserialization.
			if (myTimeSeries != null) {
				myTimeSeries.SetFields(new TimeSeriesField[][] { myOperandFields });
			}
		}

		// --------------------------------------

		public bool IsLinear
		{
			// Linearity is whatever the base helper reports for the operand; the constant and
			// operator do not change it.
			get { return IsDataSourceLinear(myOperand.ChartDataSource); }
		}

		// --------------------------------------
		public override bool IsAggregationSpecific()
		{
			// Passes the answer through from the operand's data source.
			return myOperand.ChartDataSource.IsAggregationSpecific();
		}

		// --------------------------------------
		public override bool IsWithDefaultField()
		{
			// This result is always reported as having a default field.
			return true;
		}
		// --------------------------------------
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
		{
			// For Left with constant 3 and operator '-', the operand's info gets the prefix "3 -
			// "; for Right it gets the suffix " - 3". A null from the operand is passed through as
			// null.
			ExtendedTimeSeriesInfoAtTime eitsiat = myOperand.GetExtendedTimeSeriesInfoAtTime(d);
			if (eitsiat != null) {
				if (myParameterPosition == ParameterPosition.Left) {
					return eitsiat.AddPrefix(myConstant.ToString(CultureInfo.InvariantCulture) + " " + myOperator + " ");
				} else {
					return eitsiat.AddSuffix(" " + myOperator + " " + myConstant.ToString(CultureInfo.InvariantCulture));
				}
			}
			return null;
		}
		// --------------------------------------
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
		{
			// Same prefix and suffix rule as the single-time overload, applied to the operand's
			// info for the range d1, d, d2.
			ExtendedTimeSeriesInfoAtTime eitsiat = myOperand.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
			if (eitsiat != null) {
				if (myParameterPosition == ParameterPosition.Left) {
					return eitsiat.AddPrefix(myConstant.ToString(CultureInfo.InvariantCulture) + " " + myOperator + " ");
				} else {
					return eitsiat.AddSuffix(" " + myOperator + " " + myConstant.ToString(CultureInfo.InvariantCulture));
				}
			}
			return null;
		}
		// --------------------------------------
		public override bool TimeSeriesHasFirstTime
		{
			// Whether a first time exists is taken from the operand unchanged.
			get { return myOperand.TimeSeriesHasFirstTime; }
		}
		// --------------------------------------------------------------------------- cp
		public override string GetNameAsEntered()
		{
			// With Right, operand name "X", operator '/' and constant 100, this returns "X / 100";
			// with Left it returns "100 / X".
			if (myParameterPosition == ParameterPosition.Left) {
				return myConstant.ToString(CultureInfo.InvariantCulture) + ' ' + myOperator + ' '
					+ myOperand.GetNameAsEntered();
			} else {
				return myOperand.GetNameAsEntered() + ' ' + myOperator + ' '
					+ myConstant.ToString(CultureInfo.InvariantCulture);
			}
		}

		// --------------------------------------
		public override string GetCommonName()
		{
			// Same layout as GetNameAsEntered, built from the operand's common name.
			if (myParameterPosition == ParameterPosition.Left) {
				return myConstant.ToString(CultureInfo.InvariantCulture) + ' ' + myOperator + ' '
					+ myOperand.GetCommonName();
			} else {
				return myOperand.GetCommonName() + ' ' + myOperator + ' '
					+ myConstant.ToString(CultureInfo.InvariantCulture);
			}
		}
		// --------------------------------------
		public override string GetIndividualName()
		{
			// The individual name is the operand's own; the constant and operator are not added.
			return myOperand.GetIndividualName();
		}
		// --------------------------------------
		public override ErgonomicName GetErgonomicName()
		{
			// The operand's ergonomic name comes back with a reference that this method must
			// release, which it does once the name is appended to the compound result.
			ErgonomicName nodeName = myOperand.GetErgonomicName();
			CompoundErgonomicName result = new CompoundErgonomicName();
			if (myParameterPosition == ParameterPosition.Left) {	// position => pattern -- [constant] op node
				result.Append(myConstant.ToString(CultureInfo.InvariantCulture) + ' ' + myOperator + ' ')
						.Append(nodeName);
			} else { // ------ [node] op constant
				result.Append(nodeName).Append(" " + myOperator + ' '
						+ myConstant.ToString(CultureInfo.InvariantCulture));
			}
			nodeName.DecrementRefCount();
			return result;
		}
		// --------------------------------------
		public override TimeSeriesField[] Fields
		{
			// Returns the current array, which OnFieldsChanged may replace; callers should not
			// keep it across field changes.
			get { return myOperandFields; }
		}
		// --------------------------------------
		public override TimeZoneOffset GetTimeZoneOffset()
		{
			// Time zone and format are both taken from the operand's data source.
			ChartDataSource operand = myOperand.ChartDataSource;
			return operand.GetTimeZoneOffset();
		}
		// --------------------------------------
		public override LiveFormatDef GetFormatDef()
		{
			ChartDataSource operand = myOperand.ChartDataSource;
			return operand.GetFormatDef();
		}
		// --------------------------------------
		public override TimeSeries GetTimeSeries()
		{
			// The series is built only once. The temporary references to the operand's data source
			// and series are released right after the FunctionSeries has been constructed from
			// them.
			if (myTimeSeries == null) {
				ChartDataSource cds = myOperand.GetDataSource();
				TimeSeries operand = cds.GetTimeSeries();
				myTimeSeries = new FunctionSeries(new TimeSeries[] { operand }, new TimeSeriesField[][] { myOperandFields }, myComputeFunction);
				DecrementRefCounts(operand, cds);
			}
			// Each call adds one reference for the caller, who must give it back; the cached
			// reference itself is released in dispose.
			myTimeSeries.IncrementRefCount();
			return myTimeSeries;
		}
		// --------------------------------------
		protected override void dispose()
		{
			// Mirrors the constructor: the operand series is fetched again only to detach the
			// handler, then released. Delegate equality on the same target and method lets the new
			// delegate remove the earlier subscription.
			base.dispose();
			if (myOperand.GetField() == StandardFields.DefaultDoubleField) {
				TimeSeries t = myOperand.ChartDataSource.GetTimeSeries();
				t.FieldsChanged -= new FieldsChanged(OnFieldsChanged);
				t.DecrementRefCount();
			}
			// Releases the reference held by the cache, which exists only if GetTimeSeries was
			// ever called.
			if (myTimeSeries != null) {
				myTimeSeries.DecrementRefCount();
			}
			myOperand.DecrementRefCount();
		}
		// --------------------------------------
		public override ChartDataSource[] DependingOn
		{
			// A new single-element array on each call, naming the operand's data source.
			get { return new ChartDataSource[] { myOperand.ChartDataSource }; }
		}

		/// <summary>
		/// Custom OnDeserialization-method.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// The runtime calls this once the whole object graph is deserialized; it forwards to
			// the protected override, which restores the non-serialized state.
			OnDeserialization();
		}

		// --------------------------------------
		protected override void OnDeserialization()
		{
			// Reference counts and event subscriptions do not survive serialization, so the
			// operand reference is taken again and the fields are recomputed.
			base.OnDeserialization();
			myOperand.IncrementRefCount();
			myOperandFields = new TimeSeriesField[] { myOperand.GetField() };
			if (myOperand.GetField() == StandardFields.DefaultDoubleField) {
				TimeSeries t = myOperand.ChartDataSource.GetTimeSeries();
				t.FieldsChanged += new FieldsChanged(OnFieldsChanged);
				// Called directly so the OHLC check runs on the freshly attached series, even
				// without a change event.
				OnFieldsChanged(t);
				t.DecrementRefCount();
			}
		}
	}

	// --------------------------------------------------------------

	[Serializable]
	internal class BinaryOperationResultChartDataSource3 : ArithmeticResultChartDataSource,
		QuestionablyLinear, IDeserializationCallback
	{
		/// <summary>
		/// Wrapped series operand; referenced from construction or deserialization until dispose.
		/// </summary>
		private	ChartDataSourceAndField		myOperand;
		/// <summary>
		/// Record operand, reference-counted alongside myOperand.
		/// </summary>
		private	RecordDataSource			myRDSOperand;
		private char						myOperator;
		private TimeSeriesComputeFunction	myComputeFunction;
		/// <summary>
		/// Decides whether the record is written left or right of the operator, and is also passed
		/// to CombinedSeries.
		/// </summary>
		private ParameterPosition			myRDSPosition;

		public BinaryOperationResultChartDataSource3(ChartDataSourceAndField dsaf,
			RecordDataSource rds, char op, TimeSeriesComputeFunction computeFunction, ParameterPosition rdsPos)
		{
			myOperand = dsaf;
			myOperator = op;
			myRDSOperand = rds;
			myComputeFunction = computeFunction;
			myRDSPosition = rdsPos;
			// Both operands get a reference here, and dispose releases both.
			myOperand.IncrementRefCount();
			myRDSOperand.IncrementRefCount();
		}

		// --------------------------------------

		public bool IsLinear
		{
			// Linearity depends only on the series operand, not on the record.
			get { return IsDataSourceLinear(myOperand.ChartDataSource); }
		}

		// --------------------------------------
		public override bool IsAggregationSpecific()
		{
			return myOperand.ChartDataSource.IsAggregationSpecific();
		}

		// --------------------------------------
		public override bool IsWithDefaultField()
		{
			return true;
		}

		// --------------------------------------
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
		{
			// This variant never supplies extended info, so both overloads return null.
			return null;
		}
		// --------------------------------------
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
		{
			return null;
		}
		// --------------------------------------
		public override bool TimeSeriesHasFirstTime
		{
			// Always false, whatever the operand reports.
			get { return false; }
		}
		// --------------------------------------------------------------------------- cp
		public override string GetNameAsEntered()
		{
			if (myRDSPosition == ParameterPosition.Left) {
				// The record's ToString stands in for its name, e.g. "R + X" for Left and "X + R"
				// for Right.
				return myRDSOperand.ToString() + ' ' + myOperator + ' ' + myOperand.GetNameAsEntered();
			} else {
				return myOperand.GetNameAsEntered() + ' ' + myOperator + ' ' + myRDSOperand.ToString();
			}
		}

		// --------------------------------------
		public override string GetCommonName()
		{
			if (myRDSPosition == ParameterPosition.Left) {
				return myRDSOperand.ToString() + ' ' + myOperator + ' ' + myOperand.GetCommonName();
			} else {
				return myOperand.GetCommonName() + ' ' + myOperator + ' ' + myRDSOperand.ToString();
			}
		}
		// --------------------------------------
		public override string GetIndividualName()
		{
			return myOperand.GetIndividualName();
		}
		// --------------------------------------
		public override ErgonomicName GetErgonomicName()
		{
			// Both ergonomic names are obtained with references and released together after they
			// are appended.
			ErgonomicName nodeName = myOperand.GetErgonomicName();
			ErgonomicName recordName = myRDSOperand.GetErgonomicName();
			CompoundErgonomicName result = new CompoundErgonomicName();
			if (myRDSPosition == ParameterPosition.Left) {	// position => pattern -- [record] op node
				result.Append(recordName)
						.Append(" " + myOperator + " ")
						.Append(nodeName) ;
			} else { // ------ [node] op record
				result.Append(nodeName)
						.Append(" " + myOperator + " ")
						.Append(recordName) ;
			}
			DecrementRefCounts(nodeName, recordName);
			return result;
		}
		// --------------------------------------
		public override TimeSeriesField[] Fields
		{
			// Always the single default double field, as a new array on each call.
			get { return new TimeSeriesField[] { StandardFields.DefaultDoubleField }; }
		}
		// --------------------------------------
		public override TimeZoneOffset GetTimeZoneOffset()
		{
			ChartDataSource operand = myOperand.ChartDataSource;
			return operand.GetTimeZoneOffset();
		}
		// --------------------------------------
		public override LiveFormatDef GetFormatDef()
		{
			ChartDataSource operand = myOperand.ChartDataSource;
			return operand.GetFormatDef();
		}
		// --------------------------------------
		public override TimeSeries GetTimeSeries()
		{
			// Not cached: each call builds a new CombinedSeries, which the caller then owns. The
			// temporary references to the data source, its series and the record are released once
			// the combined series is built.
			ChartDataSource cds = myOperand.GetDataSource();
			TimeSeries operand = cds.GetTimeSeries();
			Record rec = myRDSOperand.GetRecord();
			CombinedSeries result = new CombinedSeries(new TimeSeries[] { operand },
				new TimeSeriesField[] { myOperand.GetField() }, new Record[] { rec }, myComputeFunction, myRDSPosition);
			DecrementRefCounts(operand, cds, rec);
			return result;
		}
		// --------------------------------------
		protected override void dispose()
		{
			// Releases the two references taken in the constructor or in OnDeserialization.
			base.dispose();
			myOperand.DecrementRefCount();
			myRDSOperand.DecrementRefCount();
		}

		/// <summary>
		/// Custom OnDeserialization-method.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			OnDeserialization();
		}

		// --------------------------------------
		protected override void OnDeserialization()
		{
			// Takes both operand references again, because reference counts are not serialized.
			base.OnDeserialization();
			myOperand.IncrementRefCount();
			myRDSOperand.IncrementRefCount();
		}
	}

	// --------------------------------------------------------------

	[Serializable]
	internal class UnaryMinusResultChartDataSource : ArithmeticResultChartDataSource,
		QuestionablyLinear, IDeserializationCallback
	{
		/// <summary>
		/// Wrapped operand; referenced from construction or deserialization until dispose.
		/// </summary>
		private ChartDataSourceAndField		myOperand;

		/// <summary>
		/// Fields passed to the function series, either the operand's single field or the four OHLC
		/// fields; rebuilt after deserialization.
		/// </summary>
		[NonSerialized]
		private TimeSeriesField[]			myOperandFields;

		/// <summary>
		/// Cached negated series, created on first GetTimeSeries and not serialized.
		/// </summary>
		[NonSerialized]
		private FunctionSeries				myTimeSeries;

		public UnaryMinusResultChartDataSource(ChartDataSourceAndField dsaf)
		{
			myOperand = dsaf;
			myOperand.IncrementRefCount();
			// Runs after the reference is taken, so the operand is held while its fields are read
			// and its series is fetched.
			DetermineOperandFields();
		}

		/// <summary>
		/// Shared by the constructor and OnDeserialization. It sets the field list and, for the
		/// default double field, subscribes to FieldsChanged on the operand's series, whose
		/// temporary reference is released at once.
		/// </summary>
		private void DetermineOperandFields()
		{
			myOperandFields = new TimeSeriesField[] { myOperand.GetField() };
			if (myOperand.GetField() == StandardFields.DefaultDoubleField) { // ---- subscribe to OHLC
				TimeSeriesField[] fields = myOperand.ChartDataSource.Fields;
				// ---- does input contain OHLC data?
				if (Array.IndexOf(fields, StandardFields.Open) >= 0 && Array.IndexOf(fields, StandardFields.High) >= 0
					&& Array.IndexOf(fields, StandardFields.Low) >= 0 && Array.IndexOf(fields, StandardFields.Close) >= 0) {
					myOperandFields = new TimeSeriesField[] { StandardFields.Open, 
						StandardFields.High, StandardFields.Low, StandardFields.Close };
				}
				TimeSeries t = myOperand.ChartDataSource.GetTimeSeries();
				t.FieldsChanged += new FieldsChanged(OnFieldsChanged);
				t.DecrementRefCount();
			}
		}

		/// <summary>
		/// Recomputes the OHLC choice and pushes it into the cached series, if there is one.
		/// </summary>
		private void OnFieldsChanged(TimeSeries source)
		{
			myOperandFields = new TimeSeriesField[] { myOperand.GetField() };
			TimeSeriesField[] fields = myOperand.ChartDataSource.Fields;
			if (Array.IndexOf(fields, StandardFields.Open) >= 0 && Array.IndexOf(fields, StandardFields.High) >= 0
				&& Array.IndexOf(fields, StandardFields.Low) >= 0 && Array.IndexOf(fields, StandardFields.Close) >= 0) {
				myOperandFields = new TimeSeriesField[] { StandardFields.Open, 
					StandardFields.High, StandardFields.Low, StandardFields.Close };
			}
			if (myTimeSeries != null) {
				myTimeSeries.SetFields(new TimeSeriesField[][] { myOperandFields });
			}
		}

		// --------------------------------------
		public bool IsLinear
		{
			// Linearity is delegated to the base helper for the operand's data source.
			get { return IsDataSourceLinear(myOperand.ChartDataSource); }
		}

		// --------------------------------------
		public override bool IsAggregationSpecific()
		{
			return myOperand.ChartDataSource.IsAggregationSpecific();
		}

		// --------------------------------------
		public override bool IsWithDefaultField()
		{
			return true;
		}

		// --------------------------------------
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
		{
			ExtendedTimeSeriesInfoAtTime eitsiat = myOperand.GetExtendedTimeSeriesInfoAtTime(d);
			if (eitsiat != null) {
				// A "-" prefix marks the operand's info as negated; a null from the operand is
				// passed through.
				return eitsiat.AddPrefix("-");
			}
			return null;
		}
		// --------------------------------------
		public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
		{
			ExtendedTimeSeriesInfoAtTime eitsiat = myOperand.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
			if (eitsiat != null) {
				return eitsiat.AddPrefix("-");
			}
			return null;
		}
		// --------------------------------------
		public override bool TimeSeriesHasFirstTime
		{
			get { return myOperand.TimeSeriesHasFirstTime; }
		}
		// --------------------------------------------------------------------------- cp
		public override string GetNameAsEntered()
		{
			// An operand entered as "Close" is named "-Close".
			return "-" + myOperand.GetNameAsEntered();
		}

		// --------------------------------------
		public override string GetCommonName()
		{
			return "-" + myOperand.GetCommonName();
		}
		// --------------------------------------
		public override string GetIndividualName()
		{
			return myOperand.GetIndividualName();
		}
		// --------------------------------------
		public override ErgonomicName GetErgonomicName()
		{
			// The operand's ergonomic name is released after being appended behind the "-".
			ErgonomicName nodeName = myOperand.GetErgonomicName();
			CompoundErgonomicName result = new CompoundErgonomicName();
			result.Append("-").Append(nodeName);
			nodeName.DecrementRefCount();
			return result;
		}
		// --------------------------------------
		public override TimeSeriesField[] Fields
		{
			get { return myOperandFields; }
		}
		// --------------------------------------
		public override TimeZoneOffset GetTimeZoneOffset()
		{
			ChartDataSource operand = myOperand.ChartDataSource;
			return operand.GetTimeZoneOffset();
		}
		// --------------------------------------
		public override LiveFormatDef GetFormatDef()
		{
			ChartDataSource operand = myOperand.ChartDataSource;
			return operand.GetFormatDef();
		}
		// --------------------------------------
		public override TimeSeries GetTimeSeries()
		{
			if (myTimeSeries == null) {
				ChartDataSource cds = myOperand.GetDataSource();
				TimeSeries operand = cds.GetTimeSeries();
				// Built once with the shared MinusFunction; the temporary data source and series
				// references are released afterwards.
				myTimeSeries = new FunctionSeries(new TimeSeries[] { operand }, new TimeSeriesField[][] { myOperandFields }, MinusFunction.Instance);
				DecrementRefCounts(operand, cds);
			}
			// Adds one reference for the caller on each call.
			myTimeSeries.IncrementRefCount();
			return myTimeSeries;
		}
		// --------------------------------------
		protected override void dispose()
		{
			// Releases the cached series, if one was built, and then the operand reference.
			base.dispose();
			if (myTimeSeries != null) {
				myTimeSeries.DecrementRefCount();
			}
			myOperand.DecrementRefCount();
		}
		// --------------------------------------
		public override ChartDataSource[] DependingOn
		{
			// The operand's data source is the only dependency.
			get { return new ChartDataSource[] { myOperand.ChartDataSource }; }
		}

		// --------------------------------------
		private sealed class MinusFunction : TimeSeriesComputeFunction
		{
			/// <summary>
			/// Stateless, so one shared instance serves every negated series.
			/// </summary>
			public static readonly MinusFunction Instance = new MinusFunction();
			public double Compute(double[] values, DateTime at)
			{
				// Negates the first value it receives, e.g. 4.2 gives -4.2.
				return -values[0];
			}
		}

		// --------------------------------------
		protected override void OnDeserialization()
		{
			// Takes the operand reference again, then rebuilds fields and the subscription through
			// the same path the constructor uses.
			base.OnDeserialization();
			myOperand.IncrementRefCount();
			DetermineOperandFields();
		}

		/// <summary>
		/// Custom OnDeserialization-method.
		/// </summary>
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// Forwards the runtime's post-deserialization callback to the protected override.
			OnDeserialization();
		}

	}


} // ---- end of DalleZo.Avalanche.Charts.Expressions
