/*
 * Wraps a chart data source so that one named field becomes its default field. Fields looks the
 * field up by name in the wrapped source, ignoring case, and the names and infos get "." plus the
 * field name. The time series is a TimeSeriesWithDefaultFieldOverrideProxy. It is built on the
 * first GetTimeSeries call, cached until dispose, and not serialized, so it is rebuilt on demand
 * after deserialization. An integer-typed field is reported as the proxy's own field and formatted
 * with zero decimal places.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.Charts.Expressions
{
/// <summary>
/// A chart data source that exposes one field of another chart data source as its default field.
/// </summary>
[Serializable]
public class ChartDataSourceWithFieldNameProxy : RefCountedImpl, ChartDataSource, IDeserializationCallback
{
	/// <summary>
	/// Create the proxy.
	/// </summary>
	/// <param name="dataSource">the single-double-field expression result, for instance (abc,COUPON).WR</param>
	/// <param name="field">the field that will be exposed, for instance WR</param>
	public ChartDataSourceWithFieldNameProxy(ChartDataSource dataSource, TimeSeriesField field)
	{
		myDataSource = dataSource;
		myDataSource.IncrementRefCount();
		myField = field;
	}


	public TimeSeriesField[] Fields
	{
		get
		{
			// Names are upper-cased with the invariant culture before comparing, so "wr" matches
			// "WR". An int-typed match returns myField instead of the source's field, and no match
			// gives an empty array.
			string name = myField.Name.ToUpper(CultureInfo.InvariantCulture);
			for(int i = 0; i < myDataSource.Fields.Length; ++ i)
			{
				TimeSeriesField @field = myDataSource.Fields[i];
				if(@field.Name.ToUpper(CultureInfo.InvariantCulture) == name)
				{
					if(@field.FieldType == typeof(int))
						return new TimeSeriesField[] { myField };
					else
						return new TimeSeriesField[] { @field };
				}
			}
			return new TimeSeriesField[0];	
		}
	}


	public TimeSeriesField DefaultField { get { return myField; } }


	public TimeSeries GetTimeSeries()
	{
		// The first call builds and caches the series. Every call adds a reference for the caller,
		// and dispose releases the cache's own reference.
		if(myTimeSeries == null)
		{
			CreateTimeSeries();
		}
		myTimeSeries.IncrementRefCount();
		return myTimeSeries;
	}

	
	public LiveFormatDef GetFormatDef()
	{
		string name = myField.Name.ToUpper(CultureInfo.InvariantCulture);
		foreach(TimeSeriesField field in myDataSource.Fields)
		{
			// An int-typed field with the same name gets a format of zero decimal places;
			// otherwise the wrapped source's format definition is returned.
			if(field.Name.ToUpper(CultureInfo.InvariantCulture) == name
				&& field.FieldType == typeof(int))
			{
				return
					new Avalanche.Utility.SimpleLiveFormatDef(
					FormatDefinition.Create(0, 1, 1), StatusCode.Ok);
			}
		}
		return myDataSource.GetFormatDef();
	}


	public string GetName(KindOfName kind)
	{
		// The short and displayed kinds use the dotted name. LongAsEntered prefixes "=", giving
		// for example "=abc.WR". Any other kind goes to the wrapped source.
		switch(kind)
		{
		case KindOfName.ShortAsEntered:
		case KindOfName.ShortAsDisplayed:
		case KindOfName.LongAsDisplayed:
			return GetNameAsEntered();
		case KindOfName.LongAsEntered:
			return "=" + GetNameAsEntered();
		default:
			return myDataSource.GetName(kind);
		}
	}


	public string GetNameAsEntered()
	{
		if(myField == StandardFields.DefaultDoubleField)
		{
			return myDataSource.GetName(KindOfName.ShortAsEntered);
		}
		else
		{
			return myDataSource.GetName(KindOfName.ShortAsEntered) + "." + myField.Name;
		}
	}


	public bool IsAggregationSpecific()
	{
		return myDataSource.IsAggregationSpecific();
	}


	public bool IsWithDefaultField() { return true; }


	public bool DependsOn(ChartDataSource chartDataSource)
	{ return chartDataSource == this || myDataSource.DependsOn(chartDataSource); }


	public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d)
	{
		ExtendedTimeSeriesInfoAtTime tsi = myDataSource.GetExtendedTimeSeriesInfoAtTime(d);
		if(tsi != null)
		{
			// Unlike ChartDataSourceAndField, the suffix is added here even when myField is the
			// default double field.
			return tsi.AddSuffix("." + myField.Name);
		}
		else
			return null;
	}


	public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2)
	{
		ExtendedTimeSeriesInfoAtTime tsi = myDataSource.GetExtendedTimeSeriesInfoAtTime(d1, d, d2);
		if(tsi != null)
		{
			return tsi.AddSuffix("." + myField.Name);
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

		// The source's name is appended into a compound name and its reference released; in the
		// default-field branch the caller receives that reference as is.
		CompoundErgonomicName result = new CompoundErgonomicName().Append(name).Append("." + myField.Name);
		name.DecrementRefCount();
		return result;
	}


	public TimeZoneOffset GetTimeZoneOffset()
	{
		return myDataSource.GetTimeZoneOffset();
	}


	protected override void dispose()
	{
		// Releases the wrapped source and, only if it was built, the cached series.
		myDataSource.DecrementRefCount();
		if(myTimeSeries != null)
		{
			myTimeSeries.DecrementRefCount();
		}
	}

	void IDeserializationCallback.OnDeserialization(object sender)
	{
		// Takes the reference on the wrapped source again; myTimeSeries is not serialized, so
		// GetTimeSeries rebuilds it on demand.
		myDataSource.IncrementRefCount();
	}

	private void CreateTimeSeries()
	{
		TimeSeries ts = myDataSource.GetTimeSeries();
		// create a proxy that changes default value to myField
		myTimeSeries = new TimeSeriesWithDefaultFieldOverrideProxy(ts, myField);
		// Releases the reference from the wrapped source's GetTimeSeries once the override proxy
		// has been built around it.
		ts.DecrementRefCount();
	}


	private ChartDataSource myDataSource;
	private TimeSeriesField myField;
	[NonSerialized] private TimeSeries myTimeSeries;
}
}
