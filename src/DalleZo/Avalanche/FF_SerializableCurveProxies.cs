/*
 * Three serializable placeholders stand in for objects a Kit hands out per symbol: a live format
 * definition, an ergonomic name and a time zone offset. Each class's Init registers a handler in
 * SerializableKitProxyMethodRegistry for the matching SymbolInfoFacet lookup, and that handler
 * builds the proxy from the real kit and the requested SymbolName. A proxy writes only its symbol
 * name when serialized and looks the object up again in the Kit carried by the streaming context
 * when deserialized. The three classes share one layout and differ only in the lookup method and
 * the base setter they call.
 */
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace DalleZo.Avalanche {

	[Serializable]
	public class SerializableKitLiveFormatDefProxy : LiveFormatDefPlaceholder, ISerializable, IDeserializationCallback 
	{
		/// <summary>
		/// The only state GetObjectData writes; the looked-up def itself is never serialized and is
		/// fetched again from the kit on the loading side.
		/// </summary>
		private SymbolName mySymbolName;

		public SerializableKitLiveFormatDefProxy( SymbolName symbol, Kit kit ) 
		{
			mySymbolName = symbol;
			// The kit is cast to SymbolInfoFacet, so a Kit that does not implement that interface
			// throws InvalidCastException here.
			SymbolInfoFacet symbolInfo = (SymbolInfoFacet)kit;
			LiveFormatDef formDef = symbolInfo.GetFormatDefFor( symbol );
			SetLiveFormatDef( formDef );
			// Drops one reference count on the def after the base has been given it; the
			// deserialization constructor does the same, so both ways of building a proxy leave
			// the count alike.
			formDef.DecrementRefCount();
		}

		public SerializableKitLiveFormatDefProxy( SerializationInfo info, StreamingContext context )
			: base( 0 ) 
		{
			mySymbolName = (SymbolName)info.GetValue( "mySymbolName", typeof( Object ) );
			// The streaming context must carry an IDictionary whose entry under typeof(Kit) is a
			// SerializableKitInterface; the symbol is resolved against its UnderlyingKit, so the
			// result comes from the kit present at load time.
			IDictionary ctx = (IDictionary)context.Context;
			Kit kit = ((SerializableKitInterface)(ctx[ typeof( Kit ) ])).UnderlyingKit;
			SymbolInfoFacet symbolInfo = (SymbolInfoFacet)kit;
			LiveFormatDef formDef = symbolInfo.GetFormatDefFor( mySymbolName );
			SetLiveFormatDef( formDef );
			formDef.DecrementRefCount();
		}
		protected override void OnDeserialization() {
			SubscribeToEventsOnDeserialization();
		}

		protected override void SubscribeToEventsOnDeserialization() {	// we dont listen to any events from the underlying object
												// nor it listens to our events since we are disposable
		}

		/// <summary>
		/// The .NET deserialization machinery calls this after the whole object graph is rebuilt;
		/// it routes to the empty subscription step below.
		/// </summary>
		void IDeserializationCallback.OnDeserialization( Object sender ) {
			OnDeserialization();
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context ) {
			info.AddValue( "mySymbolName", mySymbolName );
		}

		#region Call substitutes' registration
		/// <summary>
		/// Must run before proxied calls are made: it keys MyHijackedMethodImplementation to the
		/// reflected SymbolInfoFacet.GetFormatDefFor(SymbolName), so the registry can hand back
		/// this proxy in place of the real result.
		/// </summary>
		public static void Init() 
		{
			SerializableKitProxyMethodRegistry.AddMethod( typeof( SymbolInfoFacet ).GetMethod( "GetFormatDefFor", new Type[] { typeof( SymbolName ) } ), new HijackedMethodImplementation( MyHijackedMethodImplementation ) );
		}

		private static object MyHijackedMethodImplementation( object realObject, object proxy, object[] parameters ) 
		{
			Param.NotNull( realObject, proxy );
			Param.ArrayNotNull( parameters );
			// Takes the first parameter as the SymbolName and realObject as the Kit, matching the
			// single-argument signature registered in Init; proxy is only checked, not used.
			SymbolName symbol = (SymbolName)parameters[ 0 ];
			Kit kit = (Kit)realObject;
			return new SerializableKitLiveFormatDefProxy( symbol, kit );
		}
		#endregion Call substitutes' registration
	}

	[Serializable]
	public class SerializableErgonomicNameProxy : ErgonomicNamePlaceholder, ISerializable, IDeserializationCallback 
	{
		private SymbolName mySymbolName;

		/// <summary>
		/// Mirrors the format-def proxy, with GetErgonomicNameFor and SetErgonomicName in place of
		/// GetFormatDefFor and SetLiveFormatDef.
		/// </summary>
		public SerializableErgonomicNameProxy( SymbolName symbol, Kit kit ) 
		{
			mySymbolName = symbol;
			SymbolInfoFacet symbolInfo = (SymbolInfoFacet)kit;
			ErgonomicName formDef = symbolInfo.GetErgonomicNameFor( symbol );
			SetErgonomicName( formDef );
			formDef.DecrementRefCount();
		}

		public SerializableErgonomicNameProxy( SerializationInfo info, StreamingContext context )
			: base( 0 ) 
		{
			mySymbolName = (SymbolName)info.GetValue( "mySymbolName", typeof( Object ) );
			IDictionary ctx = (IDictionary)context.Context;
			Kit kit = ((SerializableKitInterface)(ctx[ typeof( Kit ) ])).UnderlyingKit;
			SymbolInfoFacet symbolInfo = (SymbolInfoFacet)kit;
			ErgonomicName formDef = symbolInfo.GetErgonomicNameFor( mySymbolName );
			SetErgonomicName( formDef );
			formDef.DecrementRefCount();
		}
		protected override void OnDeserialization() {
			SubscribeToEventsOnDeserialization();
		}

		protected override void SubscribeToEventsOnDeserialization() {	// we dont listen to any events from the underlying object
												// nor it listens to our events since we are disposable
		}

		void IDeserializationCallback.OnDeserialization( Object sender ) {
			OnDeserialization();
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context ) {
			info.AddValue( "mySymbolName", mySymbolName );
		}

		#region Call substitutes' registration
		public static void Init() 
		{
			// Registers against GetErgonomicNameFor(SymbolName); each of the three Init methods
			// must be called for its own lookup to be substituted.
			SerializableKitProxyMethodRegistry.AddMethod( typeof( SymbolInfoFacet ).GetMethod( "GetErgonomicNameFor", new Type[] { typeof( SymbolName ) } ), new HijackedMethodImplementation( MyHijackedMethodImplementation ) );
		}

		private static object MyHijackedMethodImplementation( object realObject, object proxy, object[] parameters ) 
		{
			Param.NotNull( realObject, proxy );
			Param.ArrayNotNull( parameters );
			SymbolName symbol = (SymbolName)parameters[ 0 ];
			Kit kit = (Kit)realObject;
			return new SerializableErgonomicNameProxy( symbol, kit );
		}
		#endregion Call substitutes' registration
	}

	[Serializable]
	public class SerializableTimeZoneOffsetProxy : TimeZoneOffsetPlaceholder, ISerializable, IDeserializationCallback 
	{
		private SymbolName mySymbolName;

		/// <summary>
		/// Same pattern for time zone offsets through GetTimeZoneOffsetFor and SetTimeZoneOffset,
		/// with one reference count released after the set.
		/// </summary>
		public SerializableTimeZoneOffsetProxy( SymbolName symbol, Kit kit ) 
		{
			mySymbolName = symbol;
			SymbolInfoFacet symbolInfo = (SymbolInfoFacet)kit;
			TimeZoneOffset formDef = symbolInfo.GetTimeZoneOffsetFor( symbol );
			SetTimeZoneOffset( formDef );
			formDef.DecrementRefCount();
		}

		public SerializableTimeZoneOffsetProxy( SerializationInfo info, StreamingContext context )
			: base( 0 ) 
		{
			mySymbolName = (SymbolName)info.GetValue( "mySymbolName", typeof( Object ) );
			IDictionary ctx = (IDictionary)context.Context;
			Kit kit = ((SerializableKitInterface)(ctx[ typeof( Kit ) ])).UnderlyingKit;
			SymbolInfoFacet symbolInfo = (SymbolInfoFacet)kit;
			TimeZoneOffset formDef = symbolInfo.GetTimeZoneOffsetFor( mySymbolName );
			SetTimeZoneOffset( formDef );
			formDef.DecrementRefCount();
		}
		protected override void OnDeserialization() {
			SubscribeToEventsOnDeserialization();
		}

		protected override void SubscribeToEventsOnDeserialization() {	// we dont listen to any events from the underlying object
												// nor it listens to our events since we are disposable
		}

		void IDeserializationCallback.OnDeserialization( Object sender ) {
			OnDeserialization();
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context ) {
			info.AddValue( "mySymbolName", mySymbolName );
		}

		#region Call substitutes' registration
		public static void Init() 
		{
			SerializableKitProxyMethodRegistry.AddMethod( typeof( SymbolInfoFacet ).GetMethod( "GetTimeZoneOffsetFor", new Type[] { typeof( SymbolName ) } ), new HijackedMethodImplementation( MyHijackedMethodImplementation ) );
		}

		private static object MyHijackedMethodImplementation( object realObject, object proxy, object[] parameters ) 
		{
			Param.NotNull( realObject, proxy );
			Param.ArrayNotNull( parameters );
			SymbolName symbol = (SymbolName)parameters[ 0 ];
			Kit kit = (Kit)realObject;
			return new SerializableTimeZoneOffsetProxy( symbol, kit );
		}
		#endregion Call substitutes' registration
	}
}
