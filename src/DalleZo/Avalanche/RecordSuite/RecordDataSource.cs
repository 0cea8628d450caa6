/*
 * Provides record data sources. RecordDataSourceProxy wraps a replaceable inner source behind four
 * placeholder objects that callers can keep while SetTo retargets them.
 * SymbolBoundRecordDataSource looks up each item from a kit by symbol on every call. Every getter
 * on the proxy adds a reference before returning, so the caller must release it. Only the inner
 * source is serialized, and the placeholders are rebound from it after deserialization.
 */
using System;

using DalleZo.Utility;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.RecordSuite
{
[Serializable]
public class RecordDataSourceProxy: RefCountedImpl, RecordDataSource, System.Runtime.Serialization.IDeserializationCallback, System.Runtime.Serialization.ISerializable, DalleZo.Utility.Undo.DomObjectContainer
{
	/// <summary>
	/// The placeholders are created once per instance, including on deserialization, and are handed
	/// out unchanged; SetTo only changes what they point at.
	/// </summary>
	private RecordDataSource myInner;
	private RecordProxy myRecord= new RecordProxy();
	private LiveFormatDefPlaceholder myFormatDef= new LiveFormatDefPlaceholder();
	private ErgonomicNamePlaceholder myErgonomicName= new ErgonomicNamePlaceholder();
	private TimeZoneOffsetPlaceholder myTimeZoneOffset= new TimeZoneOffsetPlaceholder();

	//
	//	Constructors
	//	------------
	//

	public RecordDataSourceProxy()
	{

	}

	public RecordDataSourceProxy(RecordDataSource dataSource)
	{
		Param.NotNull(dataSource);
		SetTo(dataSource);
	}

	//	Deserialization constructor
	//
	public RecordDataSourceProxy(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(0)
	{
		myInner= (RecordDataSource)info.GetValue("Inner", typeof(object));
	}

	//	ISerializable.GetObjectData
	//
	public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		info.AddValue("Inner", myInner);
	}

	//
	//	Accessors
	//	---------
	//

	public RecordDataSource GetInner()
	{
		myInner.IncrementRefCount();
		return myInner;
	}

	/// <summary>
	/// The four parts are fetched before anything changes, so a throwing getter leaves the proxy as
	/// it was. The references those getters return are released at the end, once the placeholders
	/// have been set from them.
	/// </summary>
	public void SetTo(RecordDataSource dataSource)
	{
		Param.NotNull(dataSource);

		// Returning early on the same source avoids releasing and re-taking its reference.
		if (dataSource == myInner)
			return;

		Record record= dataSource.GetRecord();
		LiveFormatDef formatDef= dataSource.GetFormatDef();
		ErgonomicName ergonomicName= dataSource.GetErgonomicName();
		TimeZoneOffset timeZoneOffset= dataSource.GetTimeZoneOffset();

		if (myInner != null)
		{
			myInner.DecrementRefCount();
			myInner= null;	//	If the following throws an exception, we are in a consistent state.
		}

		myRecord.SetRecord(record);
		myFormatDef.SetLiveFormatDef(formatDef);
		myErgonomicName.SetErgonomicName(ergonomicName);
		myTimeZoneOffset.SetTimeZoneOffset(timeZoneOffset);
		myInner= dataSource;
		myInner.IncrementRefCount();

		ergonomicName.DecrementRefCount();
		formatDef.DecrementRefCount();
		record.DecrementRefCount();
		timeZoneOffset.DecrementRefCount();
	}

	//
	//	Record Data Source Implementation
	//	---------------------------------
	//
	public Record GetRecord()
	{
		myRecord.IncrementRefCount();
		return myRecord;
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

	/// <summary>
	/// Releases the inner source and the proxy's own references to the four placeholders created by
	/// its field initializers.
	/// </summary>
	protected override void dispose()
	{
		if (myInner != null)
		{
			myInner.DecrementRefCount();
			myInner= null;
		}
		myRecord.DecrementRefCount();
		myFormatDef.DecrementRefCount();
		myErgonomicName.DecrementRefCount();
		myTimeZoneOffset.DecrementRefCount();
	}

	//	System.Runtime.Serialization.IDeserializationCallback.OnDeserialization
	void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
	{
		// myInner is cleared first so SetTo does not stop at its same-source check, and instead
		// binds the placeholders and takes its own reference to the restored source.
		if (myInner != null)
		{
			RecordDataSource inner= myInner;
			myInner= null;
			SetTo(inner);
		}
	}

	//	DomObject.GetDomSubObjects
	//
	public void GetDomSubObjects(DalleZo.Utility.Undo.DomObjectCollection collection)
	{
		// Only the inner source is reported, under the same "Inner" key used for serialization.
		collection.Add("Inner", myInner);
	}
}

public class SymbolBoundRecordDataSource: RefCountedImpl, RecordDataSource
{
	private readonly KitSupport.Kit myKit;
	private readonly SymbolName mySymbol;

	//
	//	Constructors
	//	------------
	//
	public SymbolBoundRecordDataSource(Kit kit, SymbolName symbol)
	{
		Param.NotNull(kit, symbol);
		// Both facets are required because the getters cast the kit to RecordFacet and
		// SymbolInfoFacet.
		Param.Check(kit is RecordFacet && kit is SymbolInfoFacet);
		myKit= kit;
		mySymbol= symbol;
	}

	public Record GetRecord()
	{
		return ((RecordFacet)myKit).GetRecordFor(mySymbol);
	}

	public LiveFormatDef GetFormatDef()
	{
		return ((SymbolInfoFacet)myKit).GetFormatDefFor(mySymbol);
	}

	public ErgonomicName GetErgonomicName()
	{
		return ((SymbolInfoFacet)myKit).GetErgonomicNameFor(mySymbol);
	}

	public TimeZoneOffset GetTimeZoneOffset()
	{
		return ((SymbolInfoFacet)myKit).GetTimeZoneOffsetFor(mySymbol);
	}

	/// <summary>
	/// Holds no counted references, so there is nothing to release.
	/// </summary>
	protected override void dispose()
	{
	}
}

//	I would put this class in StudyLanguage where it belongs, but that package currently does not have access
//	to the Kit class.
//
public class RecordExpressionParser
{
	/// <summary>
	/// The whole string becomes one symbol name; no further parsing is done here.
	/// </summary>
	public static RecordDataSource CreateFor(string s, Kit kit)
	{
		return new SymbolBoundRecordDataSource(kit, new SymbolName(s));
	}
}
}
