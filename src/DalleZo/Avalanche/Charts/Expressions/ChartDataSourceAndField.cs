/*
 * Pairs a chart data source with a field and presents the pair as one named value. Names, time
 * series infos and ergonomic names get "." plus the field name appended unless the field is
 * StandardFields.DefaultDoubleField. The pair holds a reference on the data source from
 * construction, takes it again after deserialization, and releases it in dispose. GetDataSource
 * returns either the data source itself with an extra reference or a new
 * ChartDataSourceWithFieldNameProxy that exposes the field as its default field.
 */
using System;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Expressions
{
/// <summary>
/// A pair (ChartDataSource, field) that is the result of evaluation of an expression.
/// </summary>
[Serializable]
public class ChartDataSourceAndField : RefCountedImpl, IDeserializationCallback
{
	/// <summary>
	/// Creates ChartDataSourceAndField.
	/// </summary>
	/// <param name="dataSource">the chart data source</param>
	/// <param name="field">the optional field</param>
	public ChartDataSourceAndField(ChartDataSource dataSource, TimeSeriesField field)
	{
		myDataSource = dataSource;
		// Takes a reference on the data source that dispose releases; a null dataSource fails
		// here.
		myDataSource.IncrementRefCount();
		myField = field;
	}


	/// <summary>
	/// Returns the chart data source that corresponds to this.
	/// </summary>
	public ChartDataSource GetDataSource()
	{
		// The default-field branch adds a reference for the caller before returning the shared
		// source; the other branch builds a proxy, which takes its own reference on myDataSource.
		if(myField == StandardFields.DefaultDoubleField)
		{
			myDataSource.IncrementRefCount();
			return myDataSource;
		}
		else
		{
			return new ChartDataSourceWithFieldNameProxy(myDataSource, myField);
		}
	}


	/// <summary>
	/// Returns the printable name of this.
	/// </summary>
	public string GetNameAsEntered()
	{
		if(myField == StandardFields.DefaultDoubleField)
		{
			return myDataSource.GetName(KindOfName.ShortAsEntered);
		}
		else
		{
			// For a source whose short name is "abc" and field "WR", this gives "abc.WR".
			return myDataSource.GetName(KindOfName.ShortAsEntered) + "." + myField.Name;
		}
	}

	public string GetCommonName()
	{
		return myDataSource.GetName(KindOfName.Common);
	}

	public string GetIndividualName()
	{
		return myDataSource.GetName(KindOfName.Individual);
	}


	public bool IsWithDefaultField()
	{
		// False only when the field is the default double field and the data source itself reports
		// no default field.
		return myField != StandardFields.DefaultDoubleField || myDataSource.IsWithDefaultField();
	}


	public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
	{
		ExtendedTimeSeriesInfoAtTime tsi = myDataSource.GetExtendedTimeSeriesInfoAtTime(d);
		// A null info from the source passes through as null; otherwise a non-default field adds
		// its ".name" suffix.
		if(tsi != null)
		{
			if(myField == StandardFields.DefaultDoubleField)
			{
				return tsi;
			}
			else
			{
				return tsi.AddSuffix("." + myField.Name);
			}
		}
		else
			return null;
	}


	public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
	{
		ExtendedTimeSeriesInfoAtTime tsi = myDataSource.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
		if(tsi != null)
		{
			if(myField == StandardFields.DefaultDoubleField)
			{
				return tsi;
			}
			else
			{
				return tsi.AddSuffix("." + myField.Name);
			}
		}
		else
			return null;
	}


	public bool TimeSeriesHasFirstTime { get { return myDataSource.TimeSeriesHasFirstTime; }}


	public ErgonomicName GetErgonomicName()
	{
		ErgonomicName name = myDataSource.GetErgonomicName();
		if(myField == StandardFields.DefaultDoubleField)
		{
			return name;
		}

		// The source's name is appended into a new compound name, and the reference from
		// GetErgonomicName is then released; in the default-field branch that reference passes to
		// the caller unchanged.
		CompoundErgonomicName result = new CompoundErgonomicName().Append(name).Append("." + myField.Name);
		name.DecrementRefCount();
		return result;
	}


	/// <summary>
	/// Returns the chart data source.
	/// </summary>
	public ChartDataSource ChartDataSource { get { return myDataSource; }}


	/// <summary>
	/// Gets the field.
	/// </summary>
	public TimeSeriesField GetField()
	{
		return myField;
	}


	protected override void dispose()
	{
		// Releases the reference taken in the constructor.
		myDataSource.DecrementRefCount();
	}

	void IDeserializationCallback.OnDeserialization(object sender)
	{
		// Takes the reference again after deserialization so that the release in dispose stays
		// balanced.
		myDataSource.IncrementRefCount();
	}


	private ChartDataSource myDataSource;
	private TimeSeriesField myField;
}
}
