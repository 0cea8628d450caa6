/*
 * Wraps an existing kit and exposes its record, symbol-info, time-series, news and weather-map
 * facets by forwarding each call. Calls for the first four facets go to a wrapper that is built
 * from the base kit on first use. Map-list change events from the base are raised again with this
 * kit as the source. GetDynamicProxy builds, once, a runtime object that implements every
 * interface of the base kit plus IHeldByProxyKit and DomObject. Each call on that object runs the
 * ProxyKit method with the same name and parameter types, or else goes straight to the base kit,
 * and Dispose unhooks the event and disposes the built wrappers.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.WeatherMapSuite;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.ProxyKitSupport
{
	
	
    public class ProxyKit : Kit, IDisposable,  //Standard Kit Interface
		RecordFacet,
		SymbolInfoFacet,
		TimeSeriesFacet,
		NewsFacet,
		IWeatherMapFacet
	{
		//Container classes for each facet
		protected ProxyRecordFacet	myRecordFacet = null;
		private ProxySymbolInfoFacet mySymbolInfoFacet = null;
		private ProxyTimeSeriesFacet myTimeSeriesFacet = null;
		private ProxyNewsFacet myNewsFacet = null;
		/// <summary>
		/// Unlike the four wrappers above, this is the base kit itself cast to the interface, or
		/// null when the base lacks it; it is never wrapped or disposed here.
		/// </summary>
		private IWeatherMapFacet myWeatherMapFacet = null;

		protected Kit myBaseKit;
		/// <summary>
		/// Built by the first GetDynamicProxy call and reused afterward for the life of this kit.
		/// </summary>
		private object myDynamicProxy; ///a Proxy to the Kit
		/// <summary>
		/// Subscribes to the base kit's map-list event only when the base implements
		/// IWeatherMapFacet; the facet wrappers are not built here but on first property access.
		/// </summary>
		public ProxyKit(Kit baseKit) {
			myBaseKit = baseKit;
			myWeatherMapFacet = baseKit as IWeatherMapFacet;
			if (myWeatherMapFacet != null) {
				myWeatherMapFacet.MapListChangedEvent += new DalleZo.Avalanche.WeatherMapSuite.WeatherMapFacetEventHandler(myWeatherMapFacet_MapListChangedEvent);
			}
		}

		public string KitPrefix {
			get { return myBaseKit.KitPrefix; }
		}
		/// <summary>
		/// The copy wraps the same base kit but starts with no facet wrappers or dynamic proxy of
		/// its own and makes its own event subscription, so it has to be disposed separately.
		/// </summary>
		public ProxyKit Clone() {
			return new ProxyKit(myBaseKit);
		}


		//IDispose Implementation
		public void Dispose() {
			if (myWeatherMapFacet != null) {
				// Removing a newly built delegate works because delegates compare equal when
				// target and method match, so this undoes the constructor's subscription.
				myWeatherMapFacet.MapListChangedEvent -= new DalleZo.Avalanche.WeatherMapSuite.WeatherMapFacetEventHandler(myWeatherMapFacet_MapListChangedEvent);
			}
			ReleaseAll();
		}

		public DalleZo.Avalanche.KitSupport.Kit BaseKit {
			get { return myBaseKit; }
		}

		/// <summary>
		/// Recurses through the proxy kit chain to find the base kit.
		/// If all proxy kits in the chain are feed kits, the base kit will
		/// contain the feed connections (if any).
		/// </summary>
		public static Kit FindBaseNonProxyKit(Kit kit) {
			// Follows BaseKit while the current kit is a ProxyKit: for a chain P1 -> P2 -> K it
			// returns K; a kit that is not a ProxyKit comes back unchanged, and null comes back as
			// null.
			Kit result = kit;
			ProxyKit pk = kit as ProxyKit;
			while (pk != null) {
				result = pk.BaseKit;
				pk = result as ProxyKit;
			}
			return result;
		}

		/// <summary>
		/// Built lazily and cached; stays null, and is tried again on each access, when the base
		/// kit does not implement RecordFacet. The forwarding members below dereference it, so they
		/// need a base that supports the facet. It is virtual so a derived class can supply a
		/// different wrapper.
		/// </summary>
		public virtual ProxyRecordFacet RecordFacet {
			get {
				if (myRecordFacet == null) {
					RecordFacet recordFacet = myBaseKit as RecordFacet;
					if (recordFacet != null) {
						myRecordFacet = new ProxyRecordFacet(recordFacet);
					}
				}
				return myRecordFacet;
			}
		}


		//Containers for sub-objects.
		public ProxySymbolInfoFacet SymbolInfoFacet {
			get {
				if (mySymbolInfoFacet == null) {
					DalleZo.Avalanche.SymbolInfoFacet f = myBaseKit as DalleZo.Avalanche.SymbolInfoFacet;  //Base Kit may not support this facet!
					if (f != null) {
						mySymbolInfoFacet = new ProxySymbolInfoFacet(f);
					}
				}
				return mySymbolInfoFacet;
			}
		}
		public ProxyTimeSeriesFacet TimeSeriesFacet {
			get {
				if (myTimeSeriesFacet == null) {
					DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet tsFacet = myBaseKit as DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet;
					if (tsFacet != null) {
						myTimeSeriesFacet = new ProxyTimeSeriesFacet(tsFacet);
					}
				}
				return myTimeSeriesFacet;
			}
		}
		public ProxyNewsFacet NewsFacet {
			get {
				if (myNewsFacet == null) {
					DalleZo.Avalanche.News.NewsFacet newsFacet = myBaseKit as DalleZo.Avalanche.News.NewsFacet;
					if (newsFacet != null) {
						myNewsFacet = new ProxyNewsFacet(newsFacet);
					}
				}
				return myNewsFacet;
			}
		}

		// *** Internal implementation ***
		private void ReleaseAll() {
			// Disposes every built wrapper, then clears the fields so a later property access
			// builds a new wrapper from the base kit rather than handing out a disposed one.
			SafeDispose(myRecordFacet);
			SafeDispose(mySymbolInfoFacet);
			SafeDispose(myTimeSeriesFacet);
			SafeDispose(myNewsFacet);

			myRecordFacet = null;
			mySymbolInfoFacet = null;
			myTimeSeriesFacet = null;
			myNewsFacet = null;
		}
		/// <summary>
		/// Skips wrappers that were never built, and swallows exceptions so one failing Dispose
		/// cannot stop the remaining wrappers from being released.
		/// </summary>
		private void SafeDispose(IDisposable d) {
			if (d != null) {
				try {
					d.Dispose();
				} catch {
					//Don't care about exceptions
				}
			}
		}

		// *** RecordFacet implementation ***
		public Record GetRecordFor(DalleZo.Avalanche.SymbolName symbol) {
			return RecordFacet.GetRecordFor(symbol);
		}
		public Record GetRecordFor(DalleZo.Avalanche.SymbolName symbol, bool isSnapshot)
		{
			return RecordFacet.GetRecordFor(symbol, isSnapshot);
		}
		public Record GetHistoricRecordFor(DalleZo.Avalanche.SymbolName symbol, System.DateTime forWhen, Aggregation ag, bool exactTime) {
			return RecordFacet.GetHistoricRecordFor(symbol, forWhen, ag, exactTime);
		}
		public RecordField[] GetFields() {
			return RecordFacet.GetFields();
		}
		public bool ThrottleRecordUpdates {
			get { return RecordFacet.ThrottleRecordUpdates; }
			set { RecordFacet.ThrottleRecordUpdates = value; }
		}


		// *** SymbolInfoFacet Implementation ***
		public bool IsQuotesOnlySymbol(DalleZo.Avalanche.SymbolName s) {
			return SymbolInfoFacet.IsQuotesOnlySymbol(s);
		}
		public LiveFormatDef GetFormatDefFor(DalleZo.Avalanche.SymbolName s) {
			return SymbolInfoFacet.GetFormatDefFor(s);
		}
		public LiveFormatDef GetFormatDefFor(DalleZo.Avalanche.SymbolName s, bool isSnapshot)
		{
			return SymbolInfoFacet.GetFormatDefFor(s, isSnapshot);
		}
		public ErgonomicName GetErgonomicNameFor(DalleZo.Avalanche.SymbolName s) {
			return SymbolInfoFacet.GetErgonomicNameFor(s);
		}
		public ErgonomicName GetErgonomicNameFor(DalleZo.Avalanche.SymbolName s, bool isSnapshot)
		{
			return SymbolInfoFacet.GetErgonomicNameFor(s,isSnapshot);
		}
		public TimeZoneOffset GetTimeZoneOffsetFor(DalleZo.Avalanche.SymbolName s) {
			return SymbolInfoFacet.GetTimeZoneOffsetFor(s);
		}
		public TimeZoneOffset GetTimeZoneOffsetFor(DalleZo.Avalanche.SymbolName s, bool isSnapshot)
		{
			return SymbolInfoFacet.GetTimeZoneOffsetFor(s,isSnapshot);
		}


		// *** TimeSeriesFacet Implementation ***
		public TimeSeries GetTimeSeriesFor(DalleZo.Avalanche.SymbolName symbol, TimeSeriesProperties timeSeriesProperties) {
			return TimeSeriesFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);
		}
		public TimeSeriesField[] GetFieldsFor(DalleZo.Avalanche.SymbolName symbol, TimeSeriesProperties timeSeriesProperties) {
			return TimeSeriesFacet.GetFieldsFor(symbol, timeSeriesProperties);
		}
		public TimeSeriesField GetDefaultFieldFor(DalleZo.Avalanche.SymbolName symbol, TimeSeriesProperties timeSeriesProperties) {
			return TimeSeriesFacet.GetDefaultFieldFor(symbol, timeSeriesProperties);
		}
		public bool GaplessIntraday {
			get { return TimeSeriesFacet.GaplessIntraday; }
			set { TimeSeriesFacet.GaplessIntraday = value; }
		}
		public bool UseCloseOnlyForDailyBars {
			get { return TimeSeriesFacet.UseCloseOnlyForDailyBars; }
			set { TimeSeriesFacet.UseCloseOnlyForDailyBars = value; }
		}
		public bool FixSettleRange {
			get { return TimeSeriesFacet.FixSettleRange; }
			set { TimeSeriesFacet.FixSettleRange = value; }
		}
		public SessionTimes GetSessionTimes(DalleZo.Avalanche.SymbolName symbol, int nSession) {
			return TimeSeriesFacet.GetSessionTimes(symbol, nSession);
		}
		public bool ThrottleTimeSeriesUpdates {
			get { return TimeSeriesFacet.ThrottleTimeSeriesUpdates; }
			set { TimeSeriesFacet.ThrottleTimeSeriesUpdates = value; }
		}
		public int TimeSeriesUpdatesPerSecond {
			get { return TimeSeriesFacet.TimeSeriesUpdatesPerSecond; }
			set { TimeSeriesFacet.TimeSeriesUpdatesPerSecond = value; }
		}


		// *** NewsFacet Implementation ***
		public NewsCollection GetNewsCollectionFor(NewsFilter filter) {
			return NewsFacet.GetNewsCollectionFor(filter);
		}
		public NewsBody GetNewsBodyFor(NewsStory story) {
			return NewsFacet.GetNewsBodyFor(story);
		}
		public NewsServerInfo GetNewsServerInfo() {
			return NewsFacet.GetNewsServerInfo();
		}
		public NewsFilter CreateDefaultFilter() {
			return NewsFacet.CreateDefaultFilter();
		}
		public NewsField[] GetVisibleFields() {
			return NewsFacet.GetVisibleFields();
		}
		public DalleZo.Avalanche.KitSupport.EConnectionStatus NewsConnectionStatus {
			get { return NewsFacet.NewsConnectionStatus; }
		}

		/// <summary>
		/// Returns the dynamic proxy.  Normally, the proxy will be created the first
		/// time this function is called.
		/// </summary>
		public Kit GetDynamicProxy() {
			// The GetProxyKitInternal call is routed through MyDynamicProxyMethodCall, which
			// answers it with this kit without touching the base; its result is not kept here.
			if (myDynamicProxy == null) {
				myDynamicProxy = CreateDynamicProxy();
				IHeldByProxyKit x = myDynamicProxy as IHeldByProxyKit;
				x.GetProxyKitInternal();
			}
			return myDynamicProxy as Kit;
		}

		private object CreateDynamicProxy() {
			Type[] interfaces = GetDynamicProxyInterfaces();
			return DynamicProxy.Create(new DynamicProxyTarget(MyDynamicProxyMethodCall), interfaces);
		}
		private Type[] GetDynamicProxyInterfaces() {
			// GetInterfaces lists every interface the base kit's runtime type implements,
			// including inherited ones, so the proxy can stand in wherever the base kit could.
			Type[] kitInterfaces = myBaseKit.GetType().GetInterfaces();
			ArrayList list = new ArrayList(kitInterfaces);

			// Some extra interfaces that are never explicitly advertised by a
			// ProxyKit, but that ProxyKits always support if the base kit supports
			// them.
			list.Add(typeof(IHeldByProxyKit));

			// Some extra interfaces that are only supported under rare circumstances.
			// We don't want to support these all the time, since that might mislead
			// people who aren't aware of the situation.
			if (!list.Contains(typeof(DomObject)))
				list.Add(typeof(DomObject));

			// IHeldByProxyKit is appended without a check, while DomObject is added only when the
			// base does not already list it, so DomObject appears once.
			return (Type[])list.ToArray(typeof(Type));
		}

		/// <summary>
		/// Checks to see if the ProxyKit has a method matching a particular signature.
		/// </summary>
		private static bool ContainsMethod(MethodInfo method) {
			// Matches on name plus exact parameter types against the public methods of ProxyKit
			// (ourType), ignoring return type; for example, an interface call
			// GetRecordFor(SymbolName, bool) matches the ProxyKit overload with those parameters.
			// A method added only in a subclass is not found this way, though an override of a
			// ProxyKit virtual member still runs, because Invoke dispatches on this.
			ParameterInfo[] paramInfos = method.GetParameters();
			Type[] paramTypes = new Type[paramInfos.Length];
			for (int i = 0; i < paramTypes.Length; i++) {
				paramTypes[i] = paramInfos[i].ParameterType;
			}
			return (ourType.GetMethod(method.Name, paramTypes) != null);
		}

		/// <summary>
		/// This method is called whenever a method on a dynamically-created proxy kit
		/// is invoked.  We look to see if the ProxyKit (or more-derived class) has an
		/// implementation, and dispatch accordingly.  Otherwise, the method is passed
		/// to the BaseKit, if possible.
		/// </summary>
		private object MyDynamicProxyMethodCall(object proxy, MethodInfo method, params object[] parameters) {
			bool foundNativeMethod = false;
			object result = null;
			// GetProxyKitInternal is answered by name before any lookup and returns this kit,
			// which is how code that holds only the proxy reaches the ProxyKit behind it.
			if (method.Name == "GetProxyKitInternal") {
				result = this;
				foundNativeMethod = true;
			} else if (ContainsMethod(method)) {
				try {
					result = method.Invoke(this, parameters);
					foundNativeMethod = true;
				} catch (TargetInvocationException tie) {
					// Throws the inner exception again so callers see the exception the ProxyKit
					// method raised rather than the reflection wrapper.
					throw tie.InnerException;
				}
			}

			if (!foundNativeMethod) {
				// Methods with no ProxyKit counterpart, such as interface members the base
				// implements but this class does not, run directly on the base kit with the same
				// arguments.
				result = method.Invoke(myBaseKit, parameters);
			}

			return result;
		}




		//IWeatherMapFacet proxy
		public IWeatherMap GetWeatherMapFor(string mapName) {
			return myWeatherMapFacet.GetWeatherMapFor(mapName);
		}
		public string[] GetWeatherMapCategories(bool enabledOnly) {
			return myWeatherMapFacet.GetWeatherMapCategories(enabledOnly);
		}
		public string[] GetWeatherMapNames(bool enabledOnly) {
			return myWeatherMapFacet.GetWeatherMapNames(enabledOnly);
		}
		public string[] GetWeatherMapNamesFor(string categoryName, bool enabledOnly) {
			return myWeatherMapFacet.GetWeatherMapNamesFor(categoryName, enabledOnly);
		}
		public bool IsMapListDownloaded {
			get { return myWeatherMapFacet.IsMapListDownloaded; }
		}
		public event DalleZo.Avalanche.WeatherMapSuite.WeatherMapFacetEventHandler MapListChangedEvent;
		/// <summary>
		/// Raises the base kit's event again with this kit as the source, so subscribers see the
		/// proxy rather than the object it wraps; nothing is raised when no one has subscribed.
		/// </summary>
		private void myWeatherMapFacet_MapListChangedEvent(IWeatherMapFacet source) {
			if (MapListChangedEvent != null) {
				MapListChangedEvent(this);
			}
		}		


		/// <summary>
		/// The getter reads only the record wrapper, while the setter writes both the record and
		/// symbol-info wrappers so the two stay in step.
		/// </summary>
		public bool IsSnapshot_Default {
			get { return RecordFacet.IsSnapshot_Default; }
			set {
				RecordFacet.IsSnapshot_Default = value;
				this.SymbolInfoFacet.IsSnapshot_Default = value;
			}
		}
		public bool IsSnapshot_ForceDefault {
			get { return RecordFacet.IsSnapshot_ForceDefault; }
			set {
				RecordFacet.IsSnapshot_ForceDefault = value;
				this.SymbolInfoFacet.IsSnapshot_ForceDefault = value;
			}
		}
		/// <summary>
		/// Refreshes the record wrapper first, then the symbol-info wrapper; the base kit has to
		/// support both facets.
		/// </summary>
		public void Refresh() {
			RecordFacet.Refresh();
			this.SymbolInfoFacet.Refresh();
		}
		
		/// <summary>
		/// Used by ContainsMethod, so dispatch lookups always search the public methods of ProxyKit
		/// whatever the runtime type of this is.
		/// </summary>
		private static Type ourType = typeof(ProxyKit);  //Necessary for method lookup/invocation
	}
}
