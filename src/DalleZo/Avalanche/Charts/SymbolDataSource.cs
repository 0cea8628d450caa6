using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts {

[Serializable()]
public class SymbolDataSource : RefCountedImpl, ChartDataSource, FieldCollection {

public SymbolDataSource (Kit kit, SymbolName symbol, TimeSeriesProperties properties)
{
	myKit = kit;
	mySymbol = symbol;
	myTimeSeriesProperties = properties;
}

public SymbolDataSource(System.Runtime.Serialization.SerializationInfo info,
                        System.Runtime.Serialization.StreamingContext context) : base(0)
{
	// we don't serialize the kit and the TimeSeriesProperties
	mySymbol = new SymbolName(info.GetString("mySymbol"));

	// we look for the kit and the TimeSeriesProperties in the dictionary
	System.Collections.IDictionary dict = (System.Collections.IDictionary)context.Context;
	// The two lookups use different keys: the properties by type name string, the kit by the Type
	// object itself.
	myTimeSeriesProperties = (TimeSeriesProperties)dict[typeof(TimeSeriesProperties).Name];
	myKit = (Kit)dict[typeof(Kit)];
}

// Name stuff
public string GetName
 (KindOfName kind)
{
	// Every display kind gives the bare symbol text; Individual and any other kind give an empty
	// string.
	switch (kind) {
	case KindOfName.ShortAsEntered:
	case KindOfName.LongAsEntered:
	case KindOfName.ShortAsDisplayed:
	case KindOfName.LongAsDisplayed:
	case KindOfName.Common:
		return mySymbol.Value;
	case KindOfName.Individual:
	default:
		return "";
	}
}
public bool IsAggregationSpecific() { return false; }

// Data specific
public bool IsWithDefaultField() { return true; }

// make things behave properly
public bool DependsOn (ChartDataSource chartDataSource) { return chartDataSource == this; }

public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d) { return null; }
public ExtendedTimeSeriesInfoAtTime GetExtendedTimeSeriesInfoAtTime(DateTime d1, DateTime d, DateTime d2) { return null; }
public bool TimeSeriesHasFirstTime { get { return false; } }

// Serialization
public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                          System.Runtime.Serialization.StreamingContext context)
{
	// Only the symbol is written; it must round-trip through SymbolName's string constructor.
	info.AddValue("mySymbol", mySymbol.ToString());
}

public TimeSeries GetTimeSeries() { return ((TimeSeriesFacet)myKit).GetTimeSeriesFor(mySymbol, myTimeSeriesProperties); }
public LiveFormatDef GetFormatDef() { return ((SymbolInfoFacet)myKit).GetFormatDefFor(mySymbol); }
public ErgonomicName GetErgonomicName() { return ((SymbolInfoFacet)myKit).GetErgonomicNameFor(mySymbol); }
public TimeZoneOffset GetTimeZoneOffset() { return ((SymbolInfoFacet)myKit).GetTimeZoneOffsetFor(mySymbol); }
public TimeSeriesField[] Fields { get { return ((TimeSeriesFacet)myKit).GetFieldsFor(mySymbol, myTimeSeriesProperties); } }
public TimeSeriesField DefaultField { get { return ((TimeSeriesFacet)myKit).GetDefaultFieldFor(mySymbol, myTimeSeriesProperties); } }

protected override void dispose() {}

KitSupport.Kit myKit;

SymbolName mySymbol;

TimeSeriesProperties myTimeSeriesProperties;	// When asked for a TimeSeries, I use this. Use of a local copy
												// here is required so that StudyOutputSources and SymbolExpressions can
												// return exactly the same time series that is shared with the popped-up
												// time series window

}

}
