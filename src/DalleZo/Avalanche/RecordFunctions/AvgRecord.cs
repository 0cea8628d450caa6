/*
 * Builds records that average prices across several symbols and exposes them as named expression
 * functions. SeasonAverageRecord gets one inner record per symbol from the kit: daily historic
 * records for expired symbols and live records for active ones. Their statuses feed one composite
 * status, and whenever an inner record changes while that status is Ok, it recomputes and caches
 * the averages and raises its own FieldsChangedEvent. SeasonAverageRecordProxy stands in for a
 * record that arrives later through SetRecord, forwarding reads and events to it and reporting the
 * parent data source's status until then. SeasonAverageRecordFunction maps a symbol token and an
 * int to a SeasonAverageRecordDataSource, and SeasonAverageFunctionCollection registers ten such
 * functions, one per season name.
 */
using System;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

using DalleZo.Avalanche.Expressions;



namespace DalleZo.Avalanche.RecordFunctions
{
internal class SeasonAverageRecord : RefCountedStatusSource, Record
{
    /// <summary>
    /// Both symbol arrays must be non-null. With none at all, every average becomes 0.0/0, which is
    /// NaN.
    /// </summary>
    public SeasonAverageRecord (Kit kit, String[] expiredSymbols, String[] activeSymbols) : base (StatusCode.Initializing, new SimpleStatusDescription(StatusCode.Initializing))
    {
        myKit=kit; myExpiredSymbols= expiredSymbols; myActiveSymbols= activeSymbols;
        // Cached values start as NaN and an undefined time. ReadField hides them anyway until the
        // composite status is Ok.
        myOpen= myHigh= myLow= myLast= myChange= myRecent= Double.NaN; myLastTime=Value.UndefinedDateTime;
        myStatus = new CompositeStatus ();
        
        // Expired records fill indices [0, E) and active records fill [E, E+A). For example, with
        // 2 expired and 3 active symbols, the first active symbol lands at index 2.
        myRecords= new Record [myExpiredSymbols.Length + myActiveSymbols.Length];
        
        for (int i=0; i< myExpiredSymbols.Length; i++) 
        {
            myRecords[i] = ((RecordFacet)myKit).GetHistoricRecordFor (new SymbolName(myExpiredSymbols[i]), Value.UndefinedDateTime, Aggregation.Daily , false);
            // Each inner record joins the composite status, whose code gates both recomputation
            // and ReadField.
            myStatus.Add (myRecords[i]);
            myRecords[i].FieldsChangedEvent += new FieldsChangedDelegate (OnRecordFieldsChangedEvent);
        }
        
        for (int i=0; i< myActiveSymbols.Length; i++)
        {
            myRecords[myExpiredSymbols.Length + i] = ((RecordFacet)myKit).GetRecordFor (new SymbolName (myActiveSymbols[i]));
            myStatus.Add (myRecords[myExpiredSymbols.Length + i]);
            myRecords[myExpiredSymbols.Length + i].FieldsChangedEvent += new FieldsChangedDelegate (OnRecordFieldsChangedEvent);
        }
        
        // The composite handler is attached only after every inner record has been added, so it
        // observes the complete set.
        myStatus. StatusChangedEvent += new StatusChanged (OnCompositeStatusChanged);
        // Events from the inner records may have arrived, and been ignored, before this handler
        // was attached. If everything is already Ok, the cache is filled here, because no
        // later status change would trigger it.
        if (myStatus.StatusCode== StatusCode .Ok) 
        {   OnRecordFieldsChangedEvent (null, null); OnCompositeStatusChanged (myStatus); }
    }
    
    /// <summary>
    /// The same array is sent as the changed-fields list in every FieldsChangedEvent this record
    /// raises, so listeners always see all seven fields as changed.
    /// </summary>
    public RecordField[] GetFields () 
    {   return new RecordField[] {
        StandardRecordFields.OPEN,  
        StandardRecordFields.HIGH, 
        StandardRecordFields.LOW, 
        StandardRecordFields.LAST, 
        StandardRecordFields.NET_CHANGE, 
        StandardRecordFields.LAST_TIME, 
        StandardRecordFields.RECENT
        };
    }
    

    public event FieldsChangedDelegate FieldsChangedEvent;
    /// <summary>
    /// Initialized is fixed at true regardless of inner state, and the IsSnapshot setter discards
    /// its value.
    /// </summary>
    public bool Initialized { get { return true;}}
    public bool IsSnapshot { get {return false;} set{}}
    public void Refresh () {}


    private Kit myKit;
    private String[] myExpiredSymbols;
    private String[] myActiveSymbols;
    private CompositeStatus myStatus;
    private Record[] myRecords; 
    
    //cache needed fields
    Double myOpen, myHigh, myLow, myLast, myChange, myRecent;
    DateTime myLastTime;

    /// <summary>
    /// Releases exactly one reference per inner record and detaches the recompute handler. Swapping
    /// in an empty array means a repeated dispose loops over nothing instead of decrementing twice.
    /// </summary>
    protected override void dispose ()
    {
        myStatus.RemoveAll ();
        for (int i=0; i< myRecords.Length; i++)
        {
            myRecords[i].FieldsChangedEvent -= new FieldsChangedDelegate (OnRecordFieldsChangedEvent);
            myRecords[i].DecrementRefCount ();
        }
        myRecords = new Record [0];
    }
    
    public Object ReadField (RecordField field)
    {   
        // Until the composite is Ok, every field reads as undefined, even if the cache holds older
        // values.
        if (myStatus.StatusCode != StatusCode.Ok) 
            return Value.GetUndefinedFor(field.FieldType);
        
        // Each price is wrapped fresh from the cached double. LAST and RECENT return the same
        // number because the recompute copies one into the other.
        if (field == StandardRecordFields.OPEN) 
            return new Price (myOpen);
            
        else if (field == StandardRecordFields.HIGH) 
            return new Price (myHigh);
            
        else if (field == StandardRecordFields.LOW) 
            return new Price (myLow);
            
        else if (field == StandardRecordFields.LAST)
            return new Price (myLast);

        else if (field == StandardRecordFields.RECENT)
            return new Price (myRecent);
            
        else if (field == StandardRecordFields.NET_CHANGE)
            return new Price (myChange);

        else if (field == StandardRecordFields.LAST_TIME)
            return myLastTime;
            
        else 
            return Value.GetUndefinedFor(field.FieldType);
    }

    /// <summary>
    /// An undefined argument counts as absent. For example, undefined and 10:00 give 10:00, while
    /// two undefined values give undefined (dt2).
    /// </summary>
    private DateTime maxDateTime (DateTime dt1, DateTime dt2)
    {
        if (Value.IsUndefined (dt1))
            return dt2;
        if (Value.IsUndefined (dt2))
            return dt1;
        if (dt1 > dt2)
            return dt1;
        else
            return dt2;
    }

    /// <summary>
    /// Recomputes from all inner records rather than only the sender. Both arguments are ignored,
    /// which is why callers pass null. Example: three inner opens of 10, 12 and 14 sum to 36, and
    /// 36/3 gives myOpen 12. Each inner field is cast straight to Price and then to double, so an
    /// inner record must hand back a Price for these fields.
    /// </summary>
    private void OnRecordFieldsChangedEvent (Record record, RecordField[] changedFields)
    {
        if (myStatus.StatusCode != StatusCode.Ok) return;
        
        double open = 0.0, high = 0.0, low=0.0, last=0.0, change = 0.0;
        DateTime lastTime= Value.UndefinedDateTime;
        
        for (int i=0; i< myRecords.Length; i++)
        {
            open += (double)(Price)myRecords[i].ReadField(StandardRecordFields.OPEN);
            high += (double)(Price)myRecords[i].ReadField(StandardRecordFields.HIGH);
            low += (double)(Price)myRecords[i].ReadField(StandardRecordFields.LOW);
            // The averaged LAST is built from each inner record's RECENT field, not its LAST
            // field.
            last += (double)(Price)myRecords[i].ReadField(StandardRecordFields.RECENT);
            change += (double)(Price)myRecords[i].ReadField(StandardRecordFields.NET_CHANGE);
            // The combined time is the latest time across inner records, not an average.
            lastTime = maxDateTime (lastTime, (DateTime) myRecords[i].ReadField (StandardRecordFields.LAST_TIME));
        }

        myOpen = open/myRecords.Length;
        myHigh = high/myRecords.Length;
        myLow = low/myRecords.Length;
        myLast = last/myRecords.Length;
        myRecent = myLast;
        myChange= change/ myRecords.Length;
        myLastTime = lastTime;
        
        // Raised only after every cached field is updated, so handlers reading back through
        // ReadField see a consistent set.
        if (FieldsChangedEvent!=null) FieldsChangedEvent (this, GetFields ());
    }
    
    private void OnCompositeStatusChanged (StatusSource source)
    {
        // The recompute runs before SetStatus, so listeners that react to the Ok status already
        // read fresh averages.
        if (myStatus.StatusCode == StatusCode.Ok) OnRecordFieldsChangedEvent (null, null);
        SetStatus (myStatus.StatusCode, myStatus.StatusDescription);
    }
}

[Serializable]
internal class SeasonAverageRecordProxy : RefCountedImpl, Record, System.Runtime.Serialization.IDeserializationCallback
{
    /// <summary>
    /// Until SetRecord supplies an inner record, status comes from the parent data source, so the
    /// proxy listens to that source's changes from construction.
    /// </summary>
    public SeasonAverageRecordProxy (SeasonAverageRecordDataSource parentDS)
    {
        myParentDS = parentDS; myParentDS.StatusChangedEvent += OnParentDSStatusChanged;
    }

    protected virtual void SubscribeToEventsOnDeserialization ()
    {
        EventBinder.Bind (this, typeof (SeasonAverageRecordProxy));
    }
    
    /// <summary>
    /// The proxy's events are marked NonSerializedEvent. After deserialization it takes its own
    /// reference on the restored inner object and rebinds the ListensTo handlers with the same
    /// EventBinder call SetRecord uses.
    /// </summary>
    protected virtual void OnDeserialization ()
    {
        if (myInnerObject != null)
        {
            myInnerObject.IncrementRefCount ();
            SubscribeToEventsOnDeserialization ();
        }
    }
    
    void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization (Object sender)
    {
        OnDeserialization ();
    }

    [NonSerializedEvent]
    public event StatusChanged StatusChangedEvent;

    /// <summary>
    /// Passing the current inner record again does nothing. Otherwise the old record is unbound and
    /// released before the new one is referenced and bound, so the proxy holds one reference at a
    /// time.
    /// </summary>
    public void SetRecord (Record record)
	{
		Param.NotNull (record);
		
		if (myInnerObject == record) return;

		// Captured before the old record is released. With no previous record, Unknown serves as
		// the baseline, so an Ok record arriving first still raises a status change.
		StatusCode originalStatus= myInnerObject==null? StatusCode .Unknown : myInnerObject.StatusCode;

        if (myInnerObject!=null) 
        {
            EventBinder.Unbind (this, typeof (SeasonAverageRecordProxy));
            myInnerObject.DecrementRefCount ();
            myInnerObject = null;
        }
		
		if (record!=null) 
        {
            record.IncrementRefCount ();
            myInnerObject = record;
            EventBinder.Bind (this, typeof (SeasonAverageRecordProxy));
        }
		
		// Listeners receive the new record's full field list, since every value may differ from
		// the previous record's.
		if (FieldsChangedEvent!=null && myInnerObject!=null) FieldsChangedEvent (this, myInnerObject.GetFields ());
        
		if (StatusChangedEvent != null && myInnerObject!=null && myInnerObject.StatusCode != originalStatus )
			OnInnerStatusChanged (this);
    }

	/// <summary>
	/// With no inner record there are no fields; ReadField then returns undefined values of the
	/// requested type.
	/// </summary>
	public virtual RecordField[] GetFields()
	{
		if (myInnerObject == null)
			return new RecordField[] {};

		else
			return myInnerObject.GetFields();
	}

	public virtual object ReadField(RecordField field)
	{
		if (myInnerObject == null)
			return Value.GetUndefinedFor(field.FieldType);

		else
			return myInnerObject.ReadField(field);
	}

    [NonSerializedEvent]
    public event FieldsChangedDelegate FieldsChangedEvent;
    
    /// <summary>
    /// Bound by EventBinder to the inner record's event. It re-raises with the proxy as sender so
    /// listeners never see the inner object.
    /// </summary>
    [DalleZo.Utility.ListensTo ("myInnerObject","FieldsChangedEvent")]
    public void OnFieldsChanged (Record record, RecordField[] changedFields)
    {
        if (FieldsChangedEvent != null) 
            FieldsChangedEvent (this, changedFields);
    }
    



	public bool Initialized
	{
		get { return myInnerObject != null && myInnerObject.Initialized; }
	}

	public bool IsSnapshot
	{
		get 
        { return myInnerObject != null && myInnerObject.IsSnapshot; }

        set
        { if (myInnerObject != null) myInnerObject.IsSnapshot = value; }
    }
	
    public void Refresh ()
    { if (myInnerObject != null) myInnerObject.Refresh (); }

	/// <summary>
	/// Falls back to the parent data source's status while no inner record is set.
	/// </summary>
	public StatusCode StatusCode
	{
		get 
        { 
            if (myInnerObject == null)
				return myParentDS.StatusCode;

			else 
				return myInnerObject.StatusCode;
		}
	}

	public StatusDescription StatusDescription
	{
		get 
        {            
            if (myInnerObject == null)
				return myParentDS.StatusDescription; 

			else 
				return myInnerObject.StatusDescription;
		}
	}

    [DalleZo.Utility.ListensTo ("myInnerObject", "StatusChangedEvent")]
	public void OnInnerStatusChanged (StatusSource s)
	{
		if (StatusChangedEvent != null) 
            StatusChangedEvent (this);
	}

    protected override void dispose ()
    {
		if (myInnerObject != null)
		{
			EventBinder.Unbind (this, typeof (SeasonAverageRecordProxy));
			myInnerObject.DecrementRefCount ();
			myInnerObject = null;
		}
    }

	private Record myInnerObject;
	private SeasonAverageRecordDataSource myParentDS;

	internal Record BaseRecord
	{
		get { return myInnerObject; }
	}
	
	private void OnParentDSStatusChanged (StatusSource source)
	{
		// Fire a status changed event when this instance does not have a 
		// base object, but the owning data source does.

		if (myInnerObject == null && StatusChangedEvent != null)
			StatusChangedEvent (this);
	}

}
}



namespace DalleZo.Avalanche.RecordFunctions
{
/// <summary>
/// Call relies on GetParameterTypes order: parameters[0] must be a SymbolToken and parameters[1] a
/// boxed int. Anything else fails at the cast or at .Value.
/// </summary>
public class SeasonAverageRecordFunction : Function
{
    public SeasonAverageRecordFunction
        (Kit kit, String name, ESeason season, bool includeExpired)
    {
        Param.NotNull(kit);
        myKit = kit;
        myName = name;
        mySeason = season;
        myIncludeExpired= includeExpired;
    }

    public Type GetReturnType()
    {   return typeof (SeasonAverageRecordDataSource);}
    
    public Type[] GetParameterTypes()
    {   return new Type[]{ typeof(SymbolToken), typeof (int)} ;   }
    
    public object Call (object[] parameters)
    {
        String baseSymbol = (parameters[0] as SymbolToken).Value;
        int y= (int) parameters[1];
        SeasonAverageRecordDataSource ds = 
            new SeasonAverageRecordDataSource (myKit, baseSymbol, y, mySeason, myIncludeExpired);

        return ds;
    }

    public String GetName()
    { return myName; }

    /// <summary>
    /// Returns two entries, both null, one per parameter.
    /// </summary>
    public String[] GetParameterDiscriminators()
    { return new String[2]; }

    private readonly Kit myKit;
    private readonly String myName;
    private readonly ESeason mySeason;
    private readonly bool myIncludeExpired;
}

    
public class SeasonAverageFunctionCollection
{
    /// <summary>
    /// Builds ten functions sharing one kit, each named for its season value and each created with
    /// includeExpired false.
    /// </summary>
    public static FunctionCollection Create (Kit kit)
    {
        FunctionCollection fc = new FunctionCollection ();
        bool include= false;
        
        fc.Add (new SeasonAverageRecordFunction (kit, "SUMMER",ESeason.ESSummer, include));
        fc.Add (new SeasonAverageRecordFunction (kit, "WINTER",ESeason.ESWinter, include));
        fc.Add (new SeasonAverageRecordFunction (kit, "ANNUAL",ESeason.ESWholeYear, include));
        fc.Add (new SeasonAverageRecordFunction (kit, "CAL",ESeason.ESWholeYearAlt, include));
        
        fc.Add (new SeasonAverageRecordFunction (kit, "QUARTER1",ESeason.ESQuarter1, include));
        fc.Add (new SeasonAverageRecordFunction (kit, "QUARTER2",ESeason.ESQuarter2, include));
        fc.Add (new SeasonAverageRecordFunction (kit, "QUARTER3",ESeason.ESQuarter3, include));
        fc.Add (new SeasonAverageRecordFunction (kit, "QUARTER4",ESeason.ESQuarter4, include));
        
        fc.Add (new SeasonAverageRecordFunction (kit, "SEMIANNUAL1",ESeason.ESSemiAnnual1, include));
        fc.Add (new SeasonAverageRecordFunction (kit, "SEMIANNUAL2",ESeason.ESSemiAnnual2, include));
        
        return fc;
    }
}
    
}
