/*
 * Exposes a ChartDataSourceAndField as a chart data source whose values pass through a
 * FunctionSeries applying PlusFunction over the operand fields, with a fixed format of the given
 * decimal places. If the input uses the default double field and its source has Open, High, Low
 * and Close, all four become the operand fields. A FieldsChanged subscription on the source's
 * series recomputes them. Only the input and the decimal places are serialized. The format,
 * operand fields and subscription are rebuilt in OnDeserialization, and dispose unsubscribes and
 * releases the references it holds.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite.Functions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
/// <summary>
/// Acts as a proxy for chart data source, changing the format
/// definition in the process.
/// </summary>
[Serializable]
internal class FormatDefOverrideChartDataSource : ArithmeticResultChartDataSource, ISerializable, IDeserializationCallback
{
	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="input">chart data source that overrides its format.</param>
	/// <param name="decimalPlaces">new number of decimal places used for format.</param>
	public FormatDefOverrideChartDataSource(ChartDataSourceAndField input, int decimalPlaces)
	{
		myInput = input;
		// Takes a reference on the input that dispose releases.
		myInput.IncrementRefCount();

		myDecimalPlaces = decimalPlaces;

		myLiveFormatDef =
			new SimpleLiveFormatDef(FormatDefinition.Create(myDecimalPlaces, 1, 1), StatusCode.Ok);
		myOperandFields = new TimeSeriesField[] { myInput.GetField() };
		// Only the default-field case inspects the container fields and subscribes to
		// FieldsChanged; dispose checks the same condition to unsubscribe, so the two must stay in
		// step.
		if(myInput.GetField() == StandardFields.DefaultDoubleField)
		{
			TimeSeriesField[] containerFields = myInput.ChartDataSource.Fields;
			// For a source holding Open, High, Low and Close, the operands become those four, in
			// that order.
			if(Array.IndexOf(containerFields, StandardFields.Open) >= 0
			   && Array.IndexOf(containerFields, StandardFields.High) >= 0
			   && Array.IndexOf(containerFields, StandardFields.Low) >= 0
			   && Array.IndexOf(containerFields, StandardFields.Close) >= 0)
			{
				myOperandFields = new TimeSeriesField[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close};
			}

			// The series is fetched only to attach the handler, and its reference is then
			// released.
			TimeSeries ts = myInput.ChartDataSource.GetTimeSeries();
			ts.FieldsChanged += OnFieldsChanged;
			ts.DecrementRefCount();
		}
	}

	private void OnFieldsChanged(TimeSeries source)
	{
		// Recomputes the operand fields by the constructor's rule and pushes them into an existing
		// function series. If GetTimeSeries has not run yet, the new fields are used when it does.
		myOperandFields = new TimeSeriesField[] { myInput.GetField() };
		TimeSeriesField[] containerFields = myInput.ChartDataSource.Fields;
		if(Array.IndexOf(containerFields, StandardFields.Open) >= 0
			   && Array.IndexOf(containerFields, StandardFields.High) >= 0
			   && Array.IndexOf(containerFields, StandardFields.Low) >= 0
			   && Array.IndexOf(containerFields, StandardFields.Close) >= 0)
		{
			myOperandFields = new TimeSeriesField[] { StandardFields.Open, StandardFields.High, StandardFields.Low, StandardFields.Close };
		}
		if(myTimeSeries != null)
			myTimeSeries.SetFields(new TimeSeriesField[][] { myOperandFields });
	}

	/// <summary>
	/// Restores only the input and the decimal places and rebuilds the format; the input reference,
	/// operand fields and subscription are set in OnDeserialization.
	/// </summary>
	public FormatDefOverrideChartDataSource(SerializationInfo info, StreamingContext context)
		: base(0)
	{
		myInput = (ChartDataSourceAndField) info.GetValue("myInput", typeof(object));
		myDecimalPlaces = (int) info.GetValue("myDecimalPlaces", typeof(int));
		myLiveFormatDef =
			new SimpleLiveFormatDef(FormatDefinition.Create(myDecimalPlaces, 1, 1), StatusCode.Ok);
	}

	public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// Writes exactly the two values the deserialization constructor reads, under the same
		// keys.
		info.AddValue("myInput", myInput);
		info.AddValue("myDecimalPlaces", myDecimalPlaces);
	}

	public override ChartDataSource[] DependingOn
	{
		get { return new ChartDataSource[] { myInput.ChartDataSource }; }
	}

	public override bool IsAggregationSpecific()
	{
		return myInput.ChartDataSource.IsAggregationSpecific();
	}

	public override bool IsWithDefaultField() { return myInput.IsWithDefaultField(); }


	public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
	{
		return myInput.GetExtendedTimeSeriesInfoAtTime(d);
	}


	public override ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
	{
		return myInput.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
	}

	public override bool TimeSeriesHasFirstTime { get { return myInput.TimeSeriesHasFirstTime; } }


	public override string GetNameAsEntered()
	{
		// An input named "abc.WR" with 2 decimal places gives "abc.WR,2".
		return myInput.GetNameAsEntered() + "," + myDecimalPlaces;
	}

	public override string GetCommonName()
	{
		return myInput.GetCommonName();
	}

	public override string GetIndividualName()
	{
		return myInput.GetIndividualName();
	}

	public override ErgonomicName GetErgonomicName()
	{
		ErgonomicName name = myInput.GetErgonomicName();
		CompoundErgonomicName result = new CompoundErgonomicName();
		// The input's name is wrapped in a new compound name, and the reference obtained for it is
		// released.
		result.Append(name);
		name.DecrementRefCount();
		return result;
	}

	public override TimeSeriesField[] Fields
	{
		get
		{
			// Returns the stored array itself, not a copy.
			return myOperandFields;
		}
	}

	public override TimeSeries GetTimeSeries()
	{
		if(myTimeSeries == null)
		{
			// On the first call, the function series is built over the series of the input's data
			// source, which is either the source itself or a field proxy from GetDataSource. The
			// temporary references are then released. Every call adds a reference for the caller.
			ChartDataSource tmp = myInput.GetDataSource();
			TimeSeries timeSeries = tmp.GetTimeSeries();

			myTimeSeries = new FunctionSeries(
				new TimeSeries[] { timeSeries },
				new TimeSeriesField[][] { myOperandFields },
				DataSourceFunctions.PlusFunction.Instance);

			DecrementRefCounts(timeSeries, tmp);
		}

		myTimeSeries.IncrementRefCount();
		return myTimeSeries;
	}

	public override LiveFormatDef GetFormatDef()
	{
		// Every call adds a reference on the shared format for the caller; dispose releases the
		// reference created with it.
		myLiveFormatDef.IncrementRefCount();
		return myLiveFormatDef;
	}

	public override TimeZoneOffset GetTimeZoneOffset()
	{
		ChartDataSource cs = myInput.ChartDataSource;
		return cs.GetTimeZoneOffset();
	}

	protected override void dispose()
	{
		base.dispose();
		// Mirrors the constructor's subscription condition; the series is fetched again only to
		// detach the handler.
		if(myInput.GetField() == StandardFields.DefaultDoubleField)
		{
			TimeSeries ts = myInput.ChartDataSource.GetTimeSeries();
			ts.FieldsChanged -= OnFieldsChanged;
			ts.DecrementRefCount();
		}
		myInput.DecrementRefCount();
		myLiveFormatDef.DecrementRefCount();
		if(myTimeSeries != null)
			myTimeSeries.DecrementRefCount();
	}

	void IDeserializationCallback.OnDeserialization(object sender)
	{
		OnDeserialization();
	}

	protected override void OnDeserialization()
	{
		// Takes the input reference again, resets the operand fields and, in the default-field
		// case, subscribes again and applies the Open/High/Low/Close rule at once through
		// OnFieldsChanged.
		base.OnDeserialization();
		myInput.IncrementRefCount();
		myOperandFields = new TimeSeriesField[] { myInput.GetField() };
		if(myInput.GetField() == StandardFields.DefaultDoubleField)
		{
			TimeSeries ts = myInput.ChartDataSource.GetTimeSeries();
			ts.FieldsChanged += OnFieldsChanged;
			ts.DecrementRefCount();
			OnFieldsChanged(ts);
		}
	}

	private ChartDataSourceAndField myInput;
	private int myDecimalPlaces;
	[NonSerialized] private LiveFormatDef myLiveFormatDef;
	[NonSerialized] private FunctionSeries myTimeSeries;
	[NonSerialized] private TimeSeriesField[] myOperandFields;
}
}
