/*
 * Puts a runtime-generated proxy in front of a base kit, so that per-symbol data from
 * SSInfoCollection can take the place of the base kit's answers. The proxy implements every
 * interface of the base kit's type plus IHeldBySSProxyKit and DomObject, and all its calls reach
 * one dispatcher. The dispatcher picks a call by method name and argument shape. It answers
 * record, symbol-info and time-series requests from the collection first and falls back to the
 * matching base facet, and it invokes anything else on the base kit by reflection. The static
 * BaseKit setter replaces the single holder, and the static Kit getter returns that holder's
 * lazily created proxy.
 */
using System;
using System.Linq;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Collections;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite
{
	public class SSProxyKitHolder : IDisposable
	{
		/// <summary>
		/// Null until the first GetDynamicProxy call, then reused for as long as this holder lives.
		/// </summary>
		private object myDynamicProxy = null;
		private Kit myBaseKit = null;
		/// <summary>
		/// Each facet field is null when the base kit does not implement that interface, since it
		/// comes from an as cast.
		/// </summary>
		private RecordFacet myBaseRecordFacet = null;
		private SymbolInfoFacet myBaseSymbolInfoFacet = null;
		private TimeSeriesFacet myBaseTimeSeriesFacet = null;
		private SSInfoCollection myInfoCollection = null;
		private static SSProxyKitHolder Instance = null;

		private SSProxyKitHolder(Kit baseKit)
		{
			myBaseKit = baseKit;
			myBaseRecordFacet = this.myBaseKit as RecordFacet;
			myBaseSymbolInfoFacet = this.myBaseKit as SymbolInfoFacet;
			myBaseTimeSeriesFacet = this.myBaseKit as TimeSeriesFacet;
			myInfoCollection = new SSInfoCollection(this.myBaseKit);
		}

		#region IDisposable
		/// <summary>
		/// This disposes the base kit, so a kit handed to the BaseKit setter belongs to the holder
		/// from then on.
		/// </summary>
		public void Dispose()
		{
			myInfoCollection = null;
			myBaseRecordFacet = null;
			myBaseSymbolInfoFacet = null;
			if (myBaseKit != null)
			{
				myBaseKit.Dispose();
				myBaseKit = null;
			}
		}
		#endregion

		#region Public members
		public Kit GetDynamicProxy()
		{
			if (myDynamicProxy == null)
			{
				myDynamicProxy = CreateDynamicProxy();
				IHeldBySSProxyKit proxy = myDynamicProxy as IHeldBySSProxyKit; //give myDynamicProxy a non kit reference to this so if the object gets lost
				// This call goes through MyDynamicProxyMethodCall, which answers it with this
				// holder and never reaches the base kit.
				proxy.GetProxyKitInternal(); //get rid of ambiguous compile warning
			}
			return myDynamicProxy as Kit;
		}
		#endregion

		#region Helper functions
		private object CreateDynamicProxy()
		{
			Type[] interfaces = GetDynamicProxyInterfaces();
			return DynamicProxy.Create(new DynamicProxyTarget(MyDynamicProxyMethodCall), interfaces);
		}

		/// <summary>
		/// ArrayList.Contains compares Type objects by equality, so neither extra interface is
		/// listed twice when the base kit already implements it.
		/// </summary>
		private Type[] GetDynamicProxyInterfaces()
		{
			Type[] baseInterfaces = myBaseKit.GetType().GetInterfaces();
			ArrayList interfaces = new ArrayList(baseInterfaces);
			if (!interfaces.Contains(typeof(IHeldBySSProxyKit)))
			{
				interfaces.Add(typeof(IHeldBySSProxyKit));
			}
			if (!interfaces.Contains(typeof(DomObject)))
			{
				interfaces.Add(typeof(DomObject));
			}
			return (Type[])interfaces.ToArray(typeof(System.Type));
		}

		/// <summary>
		/// Checks run in a fixed order: holder lookup, then symbol-keyed facet calls, then
		/// time-series calls, then forwarding to the base kit. A later check runs only while
		/// handledLocally is still false.
		/// </summary>
		private object MyDynamicProxyMethodCall(object proxy, System.Reflection.MethodInfo method, object[] parameters)
		{
			bool handledLocally = false;
			object returnValue = null;

			#region Look for IHeldBySSProxyKit
			// This matches on the name alone, whatever arguments were passed.
			if (method.Name == "GetProxyKitInternal")
			{
				returnValue = this;
				handledLocally = true;
			}
			#endregion

			#region Look for RecordFacet, SymbolInfoFacet
			if (!handledLocally)
			{
				// For example, GetRecordFor(sym) arrives with one parameter and GetRecordFor(sym,
				// true) with two. In the second case the boxed true becomes objIsSnapshot. The
				// type test is exact, so an instance of a SymbolName subclass does not match here.
				if (parameters.Length == 1 || parameters.Length == 2)
				{
					if (parameters[0].GetType() == typeof(SymbolName))
					{
						SymbolName sym = (SymbolName)parameters[0];

						// A null objIsSnapshot later selects the base facet overload without the
						// snapshot flag.
						bool hasSnapshotBoolean = (parameters.Length == 2) ? true : false;
						object objIsSnapshot = (hasSnapshotBoolean == true) ? parameters[1] : null;

						if (method.Name == "GetRecordFor")
						{
							returnValue = GetRecordFor(sym, objIsSnapshot);
							handledLocally = true;
						}
						else if (method.Name == "GetFormatDefFor")
						{
							returnValue = GetFormatDefFor(sym, objIsSnapshot);
							handledLocally = true;
						}
						else if (method.Name == "GetErgonomicNameFor")
						{
							returnValue = GetErgonomicNameFor(sym, objIsSnapshot);
							handledLocally = true;
						}
						else if (method.Name == "GetTimeZoneOffsetFor")
						{
							returnValue = GetTimeZoneOffsetFor(sym, objIsSnapshot);
							handledLocally = true;
						}
						else if (method.Name == "IsQuotesOnlySymbol")
						{
							// The second parameter is ignored here, even when one is passed.
							returnValue = IsQuotesOnlySymbol(sym);
							handledLocally = true;
						}
					}
				}
			}
			#endregion

			#region Look for TimeSeriesFacet
			// Two-parameter calls whose name matched none of the symbol-info cases reach this
			// branch. It handles them only when the second argument is assignable to
			// TimeSeriesProperties.
			if (!handledLocally &&
				parameters.Length == 2 &&
				parameters[0].GetType() == typeof(SymbolName) &&
				typeof(TimeSeriesProperties).IsAssignableFrom(parameters[1].GetType()))
			{
				SymbolName sym = (SymbolName)parameters[0];
				object objTimeSeriesProperties = parameters[1];

				if (method.Name == "GetTimeSeriesFor")
				{
					returnValue = GetTimeSeriesFor(sym, (TimeSeriesProperties)objTimeSeriesProperties);
					handledLocally = true;
				}
				else if (method.Name == "GetFieldsFor")
				{
					returnValue = GetFieldsFor(sym, (TimeSeriesProperties)objTimeSeriesProperties);
					handledLocally = true;
				}
				else if (method.Name == "GetDefaultFieldFor")
				{
					returnValue = GetDefaultFieldFor(sym, (TimeSeriesProperties)objTimeSeriesProperties);
					handledLocally = true;
				}
			}
			#endregion

			if (!handledLocally)
			{
				// Reflection wraps any exception thrown by the base kit in a
				// TargetInvocationException.
				returnValue = method.Invoke(myBaseKit, parameters);
			}
			return returnValue;
		}
		#endregion

		#region RecordFacet
		public Record GetRecordFor(SymbolName symbol, object objIsSnapshot)
		{
			// An entry in the collection overrides the base facet. Otherwise the base record is
			// wrapped in SSRecordProxy. Its reference count is decremented only after the wrapper
			// has received it.
			Record cbProxy = myInfoCollection.GetRecordFor(symbol);
			if (cbProxy == null)
			{
				Record realRecord = (objIsSnapshot != null) ? myBaseRecordFacet.GetRecordFor(symbol, (bool)objIsSnapshot) : myBaseRecordFacet.GetRecordFor(symbol);
				cbProxy = new SSRecordProxy(realRecord, null);
				realRecord.DecrementRefCount();
			}
			return cbProxy;
		}
		#endregion

		#region SymbolInfoFacet
		public bool IsQuotesOnlySymbol(SymbolName sym)
		{
			return myBaseSymbolInfoFacet.IsQuotesOnlySymbol(sym);
		}

		/// <summary>
		/// Unlike GetRecordFor, a base result is returned here as is, without a wrapper.
		/// </summary>
		public LiveFormatDef GetFormatDefFor(SymbolName sym, object objIsSnapshot)
		{
			LiveFormatDef cbProxy = myInfoCollection.GetFormatDefFor(sym);
			if (cbProxy == null)
			{
				cbProxy = (objIsSnapshot != null) ? myBaseSymbolInfoFacet.GetFormatDefFor(sym, (bool)objIsSnapshot) : myBaseSymbolInfoFacet.GetFormatDefFor(sym);
			}
			return cbProxy;
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName sym, object objIsSnapshot)
		{
			ErgonomicName cbProxy = myInfoCollection.GetErgonomicNameFor(sym);
			if (cbProxy == null)
			{
				cbProxy = (objIsSnapshot != null) ? myBaseSymbolInfoFacet.GetErgonomicNameFor(sym, (bool)objIsSnapshot) : myBaseSymbolInfoFacet.GetErgonomicNameFor(sym);
			}
			return cbProxy;
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName sym, object objIsSnapshot)
		{
			TimeZoneOffset cbProxy = myInfoCollection.GetTimeZoneOffsetFor(sym);
			if (cbProxy == null)
			{
				cbProxy = (objIsSnapshot != null) ? myBaseSymbolInfoFacet.GetTimeZoneOffsetFor(sym, (bool)objIsSnapshot) : myBaseSymbolInfoFacet.GetTimeZoneOffsetFor(sym);
			}
			return cbProxy;
		}
		#endregion

		#region TimeSeriesFacet
		/// <summary>
		/// A series from the collection takes the place of the base facet's series for the same
		/// symbol and properties.
		/// </summary>
		public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			TimeSeries timeSeries = null;
			timeSeries = myInfoCollection.GetTimeSeriesFor(symbol, timeSeriesProperties);
			if (timeSeries == null)
			{
				timeSeries = myBaseTimeSeriesFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);
			}
			return timeSeries;
		}

		public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			TimeSeries timeSeries = null;
			timeSeries = myInfoCollection.GetTimeSeriesFor(symbol, timeSeriesProperties);
			if (timeSeries == null)
			{
				return myBaseTimeSeriesFacet.GetFieldsFor(symbol, timeSeriesProperties);
			}
			else
			{
				// Fields is read before the reference from the collection is decremented. After
				// the decrement, the series is used only through the array already taken from it.
				TimeSeriesField[] retFields = timeSeries.Fields;
				timeSeries.DecrementRefCount();
				return retFields;
			}
		}

		public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			TimeSeries timeSeries = null;
			timeSeries = myInfoCollection.GetTimeSeriesFor(symbol, timeSeriesProperties);
			if (timeSeries == null)
			{
				return myBaseTimeSeriesFacet.GetDefaultFieldFor(symbol, timeSeriesProperties);
			}
			else
			{
				// The default field is taken from the substituted series, in the same order as in
				// GetFieldsFor.
				TimeSeriesField timeSeriesField = timeSeries.DefaultField;
				timeSeries.DecrementRefCount();
				return timeSeriesField;
			}
		}
		#endregion

		#region Static members
		public static Kit BaseKit
		{
			get
			{
				// Null until a kit has been assigned.
				if (Instance == null) return null;
				return Instance.myBaseKit;
			}
			set
			{
				// Replacing the holder disposes the old one, which also disposes its base kit.
				if (Instance != null)
				{
					Instance.Dispose(); //should cascade thru everything
					Instance = null;
				}
				// The new holder has no proxy yet, so the next Kit read creates a new one.
				Instance = new SSProxyKitHolder(value);
			}
		}
		public static Kit Kit
		{
			get
			{
				if (Instance == null) return null;
				// Repeated reads return the same cached proxy until BaseKit is set again.
				return Instance.GetDynamicProxy();
			}
		}
		#endregion
	}

	/// <summary>
	/// The proxy implements this interface, so code holding only the proxy can get back to its
	/// holder through GetProxyKitInternal.
	/// </summary>
	public interface IHeldBySSProxyKit
	{
		SSProxyKitHolder GetProxyKitInternal();
	}

	internal delegate void SSInfoRecordEvent(SSInfoRecord source);
	internal delegate void TimeSeriesRecordCollectionEvent(TimeSeriesRecordCollection source);
}
