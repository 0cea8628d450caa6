/*
 * Wraps one chart data source for the data table and caches the time series, format definition,
 * ergonomic name and time-zone offset taken from it, all reference counted. A Symbol is built
 * either from a symbol name, which creates the source through ChartDataSourceCreator, or from the
 * SOAP text that GetSerializedCDS produces. Every Get method adds a reference that the caller owns
 * and must release, and Dispose releases the Symbol's own references. When the ergonomic name
 * changes, NameChanged is raised so the owner can refresh.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;

namespace DalleZo.Avalanche.HistoricData
{
	internal class Symbol
	{
		private TimeSeries myTimeSeries;
		private LiveFormatDef myFormatDef;
		private ErgonomicName myErgonomicName;
		private TimeZoneOffset myTimeZoneOffset;

		/// <summary>
		/// Invoked without arguments from OnNameChanged; unset means no notification.
		/// </summary>
		public VoidFunction NameChanged;
		private SymbolName mySymbolName;
		private ChartDataSource myChartDataSource;
		public Symbol(Kit kit, SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			// Only kit and properties are checked; symbol is dereferenced below through
			// symbol.Value.
			Param.NotNull(kit, timeSeriesProperties);
			ExpressionTimeSeriesPropertiesProxy tpProxy = new ExpressionTimeSeriesPropertiesProxy(timeSeriesProperties);

			// give old time series properties to TS Nickname Expressions
			FunctionCollection layerObjectExpressionsTs = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, tpProxy);
			// give current time properties for others
			FunctionCollection layerObjectExpressions = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(kit, timeSeriesProperties);
			
			// The proxy is used as the source's time-series properties, while the second
			// collection carries the current properties.
			myChartDataSource = ChartDataSourceCreator.Create(layerObjectExpressionsTs, symbol.Value, kit, tpProxy, true, layerObjectExpressions);
			mySymbolName = symbol;

			myTimeSeries = myChartDataSource.GetTimeSeries();
			myErgonomicName = myChartDataSource.GetErgonomicName();
			myFormatDef = myChartDataSource.GetFormatDef();
			myTimeZoneOffset = myChartDataSource.GetTimeZoneOffset();
			
			// Removed again in Dispose.
			myErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnNameChanged);
		}

		public Symbol(Kit kit, string serializedCDS, TimeSeriesProperties timeSeriesProperties)
		{
			SoapFormatter fmt = new SoapFormatter();
			NonSerializedEventsSurrogateSelector noNSEventsSelector = new NonSerializedEventsSurrogateSelector();
			RefCountedSurrogateSelector refCountedSurrogateSelector = new RefCountedSurrogateSelector();
			// The ref-counted selector comes first and chains to the selector for non-serialized
			// events.
			refCountedSurrogateSelector.ChainSelector(noNSEventsSelector);
			fmt.SurrogateSelector = refCountedSurrogateSelector;
			IDictionary dict = new Hashtable();
			// The context hands the kit, keyed by type, and the properties, keyed by name, to
			// objects rebuilt from the stream.
			dict[typeof(Kit)] = kit;
			dict["TimeSeriesProperties"] = timeSeriesProperties;
			fmt.Context = new StreamingContext(StreamingContextStates.All, dict);

			// serializedCDS must be UTF-8 SOAP text such as GetSerializedCDS returns.
			MemoryStream stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(serializedCDS));

			myChartDataSource = (ChartDataSource) fmt.Deserialize(stream);
			// Taking this reference before DecrementAll keeps the source alive when the
			// formatter's references are released.
			myChartDataSource.IncrementRefCount();

			refCountedSurrogateSelector.DecrementAll(); // NOTE - This is necessary because the formatter AddReferences on deserialization so it does need to be Decremented as above
			// The symbol for the ChartDataSource isn't serialized! We need to assign one here for it to work
			// mySymbolName is only used for the ToString of the Symbol class, this would normally be the case of using Symbol.Value
			mySymbolName = new SymbolName("");

			myTimeSeries = myChartDataSource.GetTimeSeries();
			myErgonomicName = myChartDataSource.GetErgonomicName();
			myErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnNameChanged);
			myFormatDef = myChartDataSource.GetFormatDef();
			myTimeZoneOffset = myChartDataSource.GetTimeZoneOffset();
		}
		
		/// <summary>
		/// Call once per Symbol; afterwards every cached field is null and no getter may be used.
		/// </summary>
		public void Dispose()
		{
			myTimeSeries.DecrementRefCount();
			myTimeSeries = null;
			myFormatDef.DecrementRefCount();
			myFormatDef = null;
			myErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(OnNameChanged);
			myErgonomicName.DecrementRefCount();
			myErgonomicName = null;
			myTimeZoneOffset.DecrementRefCount();
			myTimeZoneOffset = null;
			// Only the chart source is checked for null here.
			if (myChartDataSource != null)
			{
				myChartDataSource.DecrementRefCount();
				myChartDataSource = null;
			}
		}

		private void OnNameChanged(ErgonomicName ename)
		{
			if (NameChanged != null)
				NameChanged();
		}
		
		/// <summary>
		/// Read live from the source's legend label, so it follows renames.
		/// </summary>
		public string ErgonomicName
		{
			get { return myChartDataSource.GetName(KindOfName.LegendLabel); }
		}
		
		public override string ToString()
		{	
			return mySymbolName.ToString();
		}

		/// <summary>
		/// Each Get method increments the count, so the caller owns one reference and must call
		/// DecrementRefCount.
		/// </summary>
		public ChartDataSource GetDataSource()
		{
			myChartDataSource.IncrementRefCount();
			return myChartDataSource;
		}
		public TimeSeries GetTimeSeries()
		{
			myTimeSeries.IncrementRefCount();
			return myTimeSeries;
		}
		public LiveFormatDef GetFormatDef()
		{
			myFormatDef.IncrementRefCount();
			return myFormatDef;
		}
		public ErgonomicName GetErgonomicName()
		{
			myErgonomicName.IncrementRefCount();
			return myErgonomicName;
		}
		public TimeZoneOffset GetTimeZoneOffset()
		{
			myTimeZoneOffset.IncrementRefCount();
			return myTimeZoneOffset;
		}

		internal TimeSpan OffsetFromUtc(DateTime t)
		{
			// A null offset, as after Dispose, gives a zero offset from UTC.
			if (myTimeZoneOffset == null)
				return TimeSpan.FromTicks(0L);
			return myTimeZoneOffset.GetOffsetFromUTC(t);
		}
		public ChartDataSource ChartDataSource
		{
			get { return myChartDataSource; }
		}

		public string GetSerializedCDS()
		{
			// Returns null once Dispose has cleared the source.
			if (myChartDataSource == null)
				return null;
			MemoryStream stream = new MemoryStream();
			SoapFormatter fmt = new SoapFormatter();
			IDictionary dict = new Hashtable();
			// Unlike reading, writing uses no surrogate selector; the context instead supplies an
			// ObjectPathManager under "PathManager".
			dict["PathManager"] = new ObjectPathManager();
			fmt.Context = new StreamingContext(StreamingContextStates.All, dict);
			fmt.Serialize(stream, myChartDataSource);
            return UTF8Encoding.UTF8.GetString(stream.ToArray());
		}

		public  Aggregation Aggregation
		{
			// Taken from the cached time series, so it is unavailable after Dispose.
			get { return myTimeSeries.GetAggregation(); }
		}
	}
}
