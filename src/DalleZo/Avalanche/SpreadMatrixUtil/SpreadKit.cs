/*
 * Wraps a base kit so that calls for spread symbols get built-up spread records and time series,
 * while every other call goes to the base kit. Create builds a SpreadKit and returns a dynamic
 * proxy that implements the interfaces of the base kit's type. MyDynamicProxyMethodCall routes
 * each call on the proxy to a SpreadKit method with the same name and parameter types or, failing
 * that, to the base kit. Within SpreadKit, each facet method checks
 * SpreadNameAnalyzer.IsSpreadName and forwards non-spread symbols to the matching base facet.
 */
using System;
using System.Reflection;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.SpreadMatrixUtil
{
	public class SpreadKit : IDisposable, RecordFacet, SymbolInfoFacet, TimeSeriesFacet
	{
		private Kit myBaseKit;
		/// <summary>
		/// Holds the base kit of the latest Create call; each call overwrites it, and BaseKit reads
		/// it back.
		/// </summary>
		private static Kit ourBaseKit;

		/// <summary>
		/// Each of these is null when the base kit does not implement that interface; all
		/// forwarding in the class goes through them.
		/// </summary>
		private RecordFacet myBaseRecordFacet;
		private SymbolInfoFacet myBaseSymbolInfoFacet;
		private TimeSeriesFacet myBaseTimeSeriesFacet;

		/// <summary>
		/// Shares live spread records per symbol among callers of the record and symbol-info
		/// methods.
		/// </summary>
		private SpreadRecordCollection myRecords = new SpreadRecordCollection();

		private object myDynamicProxy;

		public static Kit Create(Kit baseKit)
		{
			ourBaseKit = baseKit;
			SpreadKit kit = new SpreadKit(baseKit);
			// Callers get the proxy, not this object, so interface calls that SpreadKit does not
			// declare still reach the base kit.
			return kit.createDynamicProxy();
		}

		public static Kit BaseKit
		{
			get { return ourBaseKit; }
		}

		private SpreadKit(Kit baseKit)
		{
			myBaseKit = baseKit;
			myBaseRecordFacet = myBaseKit as RecordFacet;
			myBaseSymbolInfoFacet = myBaseKit as SymbolInfoFacet;
			myBaseTimeSeriesFacet = myBaseKit as TimeSeriesFacet;
		}

		public void Dispose()
		{
			if (myBaseKit != null)
			{
				myBaseKit.Dispose();
				// Nulling the field makes a second Dispose do nothing.
				myBaseKit = null;
			}
		}

		private Kit createDynamicProxy()
		{
			// The proxy is built once and reused on later calls.
			if (myDynamicProxy == null)
			{
				// The interfaces come from the base kit's concrete type, not from SpreadKit, so
				// the proxy exposes every facet the base kit has.
				Type[] intfs = myBaseKit.GetType().GetInterfaces();
				myDynamicProxy = DynamicProxy.Create(new DynamicProxyTarget(MyDynamicProxyMethodCall), intfs);
			}

			return myDynamicProxy as Kit;
		}

		private object MyDynamicProxyMethodCall(object proxy, MethodInfo method, object[] parameters)
		{
			bool done = false;
			object returnValue = null;

			// Example: a call to RecordFacet.GetRecordFor(SymbolName, bool) matches
			// SpreadKit.GetRecordFor with the same signature and runs here; a method of a base
			// interface that SpreadKit does not declare falls through to myBaseKit.
			if (ContainsMethod(method))
			{
				try
				{
					returnValue = method.Invoke(this, parameters);
					done = true;
				}
				catch (TargetInvocationException e)
				{
					// Unwraps the reflection wrapper so callers see the exception the method
					// itself threw.
					throw e.InnerException;
				}
			}

			if (!done)
				returnValue = method.Invoke(myBaseKit, parameters);

			return returnValue;
		}

		private static bool ContainsMethod(MethodInfo method)
		{
			ParameterInfo[] ps = method.GetParameters();
			Type[] psT = new Type[ps.Length];
			
			for(int i=0; i<psT.Length; i++)
				psT[i] = ps[i].ParameterType;
			
			// Type.GetMethod with a name and parameter types searches public methods, so property
			// accessors such as get_ThrottleRecordUpdates match as well, while private helpers
			// never do.
			return ourType.GetMethod(method.Name, psT) != null;
		}

		private static Type ourType = typeof(SpreadKit);

		// RecordFacet
		public Record GetRecordFor(SymbolName symbol)
		{
			return GetRecordFor(symbol, false);
		}

		/// <summary>
		/// Non-snapshot spread records are shared through myRecords, so repeated calls for one
		/// symbol return the same object with its reference count raised.
		/// </summary>
		public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(symbol))
				return myBaseRecordFacet.GetRecordFor(symbol, isSnapshot);

			SpreadRecord rec = myRecords.Get(myBaseKit, symbol, isSnapshot);

			return rec;
		}

		public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime)
		{
			return myBaseRecordFacet.GetHistoricRecordFor(symbol, forWhen, ag, exactTime);
		}

		public RecordField[] GetFields()
		{
			return myBaseRecordFacet.GetFields();
		}

		public bool ThrottleRecordUpdates
		{
			get { return myBaseRecordFacet.ThrottleRecordUpdates; }
			set { myBaseRecordFacet.ThrottleRecordUpdates = value; }
		}

		public LiveFormatDef GetFormatDefFor(SymbolName s)
		{
			return GetFormatDefFor(s, false);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s)
		{
			return GetErgonomicNameFor(s, false);
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
		{
			return GetTimeZoneOffsetFor(s, false);
		}

		/// <summary>
		/// The returned SpreadRecord also serves as the format definition, since it implements
		/// LiveFormatDef; the same holds for the name and time-zone methods below.
		/// </summary>
		public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(s))
				return myBaseSymbolInfoFacet.GetFormatDefFor(s, isSnapshot);

			SpreadRecord rec = myRecords.Get(myBaseKit, s, isSnapshot);

			return rec;
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(s))
				return myBaseSymbolInfoFacet.GetErgonomicNameFor(s, isSnapshot);

			SpreadRecord rec = myRecords.Get(myBaseKit, s, isSnapshot);

			return rec;
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(s))
				return myBaseSymbolInfoFacet.GetTimeZoneOffsetFor(s, isSnapshot);

			SpreadRecord rec = myRecords.Get(myBaseKit, s, isSnapshot);

			return rec;
		}

		public bool IsQuotesOnlySymbol(SymbolName s)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(s))
				return myBaseSymbolInfoFacet.IsQuotesOnlySymbol(s);

			// Spread symbols are always reported as not quotes-only.
			return false;
		}

		public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(symbol))
				return myBaseTimeSeriesFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);

			// A new proxy is built on each call; the resolver stands for the spread name, and the
			// proxy reads the base facet's series through it.
			IVolatileSymbolName spreadName = new SpreadNameResolver(symbol);
			VolatileSymbolTimeSeriesProxy proxy = new VolatileSymbolTimeSeriesProxy(myBaseTimeSeriesFacet, timeSeriesProperties, spreadName);

			return proxy;
		}

		private SymbolName suitableSymbolNameForFwd(SymbolName symbol)
		{
			return new SymbolName("NG Z4");
		}

		/// <summary>
		/// For any spread symbol, the field list, the default field and the session times all come
		/// from the base facet, using the symbol that suitableSymbolNameForFwd returns.
		/// </summary>
		public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(symbol))
				return myBaseTimeSeriesFacet.GetFieldsFor(symbol, timeSeriesProperties);

			return myBaseTimeSeriesFacet.GetFieldsFor(suitableSymbolNameForFwd(symbol), timeSeriesProperties);
		}

		public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(symbol))
				return myBaseTimeSeriesFacet.GetDefaultFieldFor(symbol, timeSeriesProperties);

			return myBaseTimeSeriesFacet.GetDefaultFieldFor(suitableSymbolNameForFwd(symbol), timeSeriesProperties);
		}

		public SessionTimes GetSessionTimes(SymbolName symbol, int nSession)
		{
			if (!SpreadNameAnalyzer.IsSpreadName(symbol))
				return myBaseTimeSeriesFacet.GetSessionTimes(symbol, nSession);

			return myBaseTimeSeriesFacet.GetSessionTimes(suitableSymbolNameForFwd(symbol), nSession);
		}

		public bool ThrottleTimeSeriesUpdates
		{
			get { return myBaseTimeSeriesFacet.ThrottleTimeSeriesUpdates; }
			set { myBaseTimeSeriesFacet.ThrottleTimeSeriesUpdates = value; }
		}

		public int TimeSeriesUpdatesPerSecond
		{
			get { return myBaseTimeSeriesFacet.TimeSeriesUpdatesPerSecond; }
			set { myBaseTimeSeriesFacet.TimeSeriesUpdatesPerSecond = value; }
		}

		public bool GaplessIntraday
		{
			get { return myBaseTimeSeriesFacet.GaplessIntraday; }
			set { myBaseTimeSeriesFacet.GaplessIntraday = value; }
		}

		public bool UseCloseOnlyForDailyBars
		{
			get { return myBaseTimeSeriesFacet.UseCloseOnlyForDailyBars; }
			set { myBaseTimeSeriesFacet.UseCloseOnlyForDailyBars = value; }
		}

		public bool FixSettleRange
		{
			get { return myBaseTimeSeriesFacet.FixSettleRange; }
			set { myBaseTimeSeriesFacet.FixSettleRange = value; }
		}
	}
}
