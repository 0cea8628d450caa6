/*
 * Keeps a time series for one symbol in step with a TimeSeriesProperties object. The inner series
 * is built from the source delegate using the properties' aggregation, template and filter, and is
 * rebuilt the same way on every properties change.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.TimeSeriesSuite {
  [Serializable]
  public class TimeSeriesPropertiesAwareTimeSeriesProxy : TimeSeriesProxy {
    public TimeSeriesPropertiesAwareTimeSeriesProxy(SymbolName s, AggregationSpecificDataSource source, TimeSeriesProperties prop) :
      base(source(s, prop.Aggregation, prop.TimeTemplate, prop.FilterData)) {
      mySymbol = s;
      mySource = source;
      myTimeSeriesProperties = prop;
      // Releases the reference on the series that source returned, as
      // OnTimeSeriesPropertiesChanged also does after SetInnerTimeSeries.
      InnerSeries.DecrementRefCount();
      EventBinder.Bind(this, typeof(TimeSeriesPropertiesAwareTimeSeriesProxy));
    }

    [InitFromContext("TimeSeriesProperties")]
    [NonSerialized]
    private TimeSeriesProperties myTimeSeriesProperties;

    [ListensTo("myTimeSeriesProperties", "TimeSeriesPropertiesChangedEvent")]
    public void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop) {
      TimeSeries newInner = mySource(mySymbol, myTimeSeriesProperties.Aggregation, myTimeSeriesProperties.TimeTemplate, myTimeSeriesProperties.FilterData);
      SetInnerTimeSeries(newInner);
      newInner.DecrementRefCount();
    }
    
    protected override void dispose() {
      // Undoes the binding made in the constructor before the base proxy releases its state.
      EventBinder.Unbind(this, typeof(TimeSeriesPropertiesAwareTimeSeriesProxy));
      base.dispose ();
    }

    private SymbolName mySymbol;
    private AggregationSpecificDataSource mySource;
  }
}
