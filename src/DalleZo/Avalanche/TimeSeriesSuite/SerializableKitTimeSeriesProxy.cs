using System;
using System.Runtime.Serialization;
using System.Runtime;
using System.Collections;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite {
	/// <summary>
	/// Only the symbol name is written; the properties and the kit come from the streaming context
	/// on load, so the handle reconnects to live data instead of carrying a snapshot.
	/// </summary>
	[Serializable]
	public class SerializableKitTimeSeriesProxy: TimeSeriesProxy, ISerializable, IDeserializationCallback {
		private SymbolName mySymbolName;
		private TimeSeriesProperties myTimeSeriesProperties;
		
		/// <summary>
		/// This is for local creation of the TimeSeries.  The TimeSeriesProxy deserialization
		/// constructor will be used for de-serialization purposes.
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="kit"></param>
		/// <param name="timeSeriesProperties"></param>
		public SerializableKitTimeSeriesProxy(SymbolName symbol, Kit kit, TimeSeriesProperties timeSeriesProperties) {
			mySymbolName = symbol;
			myTimeSeriesProperties = timeSeriesProperties;
			// The kit must also implement TimeSeriesFacet, or this cast throws.
			TimeSeriesFacet facet = (TimeSeriesFacet)kit;
			TimeSeries ts = facet.GetTimeSeriesFor(mySymbolName, myTimeSeriesProperties);
			SetInnerTimeSeries(ts);
			// The proxy takes its own reference in SetInnerTimeSeries, so the reference returned
			// by GetTimeSeriesFor is released here to keep the count balanced.
			ts.DecrementRefCount();
		}

		/// <summary>
		/// This accesses the Kit object through the streaming context. This makes it
		/// important for the deserialization information to come later than the Kit object in
		/// the serialization stream.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public SerializableKitTimeSeriesProxy(SerializationInfo info, StreamingContext context): base(0) {
			mySymbolName = (SymbolName)info.GetValue("mySymbolName", typeof(object));

			// The context must hold a dictionary with the properties under the type's name string
			// and the kit wrapper under the Kit type object itself; a missing entry gives null and
			// fails at the cast or use below.
			IDictionary dictionary = (IDictionary)context.Context;
			myTimeSeriesProperties = (TimeSeriesProperties)dictionary[typeof(TimeSeriesProperties).Name];

			SerializableKitInterface kitInterface;
			kitInterface = (SerializableKitInterface)dictionary[typeof(Kit)];

			Kit kit;
			kit = kitInterface.UnderlyingKit;

			TimeSeriesFacet facet = (TimeSeriesFacet)kit;
			TimeSeries ts = facet.GetTimeSeriesFor(mySymbolName, myTimeSeriesProperties);
			SetInnerTimeSeries(ts);
			// Same balancing of the reference count as in the local constructor.
			ts.DecrementRefCount();
		}


		protected override void OnDeserialization() {
			SubscribeToEventsOnDeserialization();
		}
		protected override void SubscribeToEventsOnDeserialization() {
			// since I currently update the remains up to date copy
			// (create another copy whenever a new event arrives)
			// this is not relevant here
		}

		#region IDeserializationCallback Members
		void IDeserializationCallback.OnDeserialization(object sender) {
			OnDeserialization();
		}
		#endregion

		#region ISerializable implementation
		/// <summary>
		/// Only the symbol name needs to be saved for this proxy
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("mySymbolName", mySymbolName);
		}
		#endregion

		public static void Init() {
			// Routes proxied calls to GetTimeSeriesFor through MyHijackedMethodImplementation, so
			// series fetched through a serializable kit come back as this proxy; must run before
			// such calls.
			SerializableKitProxyMethodRegistry.AddMethod(typeof(TimeSeriesFacet).GetMethod("GetTimeSeriesFor"),
				new HijackedMethodImplementation(MyHijackedMethodImplementation));
		}
		private static object MyHijackedMethodImplementation(object realObject,
			object proxy, object[] parameters) {
			Param.NotNull(realObject, proxy); Param.ArrayNotNull(parameters);
			// Parameters are expected in the order of GetTimeSeriesFor: symbol, then properties.
			SymbolName symbolName = (SymbolName)parameters[0];
			TimeSeriesProperties tsProperties = (TimeSeriesProperties)parameters[1];
			Kit kit = (Kit)realObject;
			return new SerializableKitTimeSeriesProxy(symbolName, kit, tsProperties);
		}
	}
}
