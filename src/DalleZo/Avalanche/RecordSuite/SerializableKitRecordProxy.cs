/*
 * Wraps a Record so it can be serialized as just its symbol name and rebuilt against a kit when
 * read back. Both constructors fetch the record through the kit's RecordFacet, pass it to
 * SetRecord and then decrement its reference count. GetObjectData writes only the symbol name.
 * Init registers a replacement for RecordFacet.GetRecordFor(SymbolName) that returns such a proxy
 * instead of the record.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RecordSuite
{
	//Serializable equivalent of a Record.
	[Serializable]
	public class SerializableKitRecordProxy : RecordProxy,
		ISerializable,
		IDeserializationCallback
	{
		private SymbolName mySymbolName;

		public SerializableKitRecordProxy(SymbolName symbol, Kit kit)
		: base()
		{
			mySymbolName = symbol;
			// The kit is cast through object to RecordFacet, which throws if the kit does not
			// implement it.
			RecordFacet rf = (RecordFacet)(object)kit;
			Record r = rf.GetRecordFor(mySymbolName);
			SetRecord(r);
			r.DecrementRefCount();
		}

		public SerializableKitRecordProxy(SerializationInfo info, StreamingContext context)
		: base(0)
		{
			// Read as object and cast, to match the AddValue call in GetObjectData.
			mySymbolName = (SymbolName)info.GetValue("mySymbolName", typeof(object));

			// The streaming context must carry an IDictionary with a SerializableKitInterface
			// under the Kit type key; the record is looked up in its underlying kit.
			IDictionary objectsFromContext = (IDictionary)context.Context;

			Kit db = ((SerializableKitInterface)objectsFromContext[typeof(Kit)]).UnderlyingKit;
			RecordFacet rf = (RecordFacet)(object)db;
			Record r = rf.GetRecordFor(mySymbolName);
			SetRecord(r);
			r.DecrementRefCount();
		}

		//
		//Deserialization processing
		//
		protected override void OnDeserialization()
		{
			SubscribeToEventsOnDeserialization();
		}
		
		/// <summary>
		/// Empty override, so no subscriptions are made after deserialization.
		/// </summary>
		protected override void SubscribeToEventsOnDeserialization()
		{
		}

		//
		//IDeserializationCallback Methods
		//
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			OnDeserialization();
		}

		//
		//ISerializable Methods
		//
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("mySymbolName", mySymbolName);
		}
		
		//
		//Special Serialization Setup 
		//
		public static void Init()
		{
			Type myType = typeof(RecordFacet);
			// GetRecordFor is looked up by its exact single SymbolName parameter, which is the
			// signature the replacement below unpacks.
			SerializableKitProxyMethodRegistry.AddMethod(
				myType.GetMethod("GetRecordFor", 
				new Type[] { typeof(SymbolName) }),
				new HijackedMethodImplementation(MyHijackedMethodImplementation));
		}
		
		private static object MyHijackedMethodImplementation(
			object realObject,
			object proxy,
			object[] parameters)
		{
			Param.NotNull(realObject, proxy);
			Param.ArrayNotNull(parameters);
			
			//RecordFacet.GetRecordFor(SymbolName) is the expected signature.
			SymbolName symbolName = (SymbolName)(parameters[0]);
			// realObject is the kit the original call was made on, so the proxy is built against
			// that same kit.
			Kit kit = (Kit)realObject;
			return new SerializableKitRecordProxy(symbolName, kit);
		}
	}
}
