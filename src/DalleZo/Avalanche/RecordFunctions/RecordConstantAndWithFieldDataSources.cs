/*
 * Provides two record data sources for expressions. One serves a fixed number as a record whose
 * price fields all read that number. The other wraps another data source and exposes one of its
 * fields, matched by name without regard to case. RecordWithFieldDataSource takes a reference on
 * the wrapped source and releases it together with its record in dispose.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using System.Globalization;
using System.Runtime.Serialization;

namespace DalleZo.Avalanche.RecordFunctions
{
  [Serializable]
  public class RecordConstantDataSource : RefCountedImpl, RecordDataSource
  {
    private double myConstant;

    public RecordConstantDataSource(double constant)
    {
      myConstant = constant;
    }

    /// <summary>
    /// Each call returns a new RecordConstant holding the same number.
    /// </summary>
    public Record GetRecord()
    {
      return new RecordConstant(myConstant);
    }

    public LiveFormatDef GetFormatDef()
    {
      return new SimpleLiveFormatDef(FormatDefinition.Create(2, 1, 1), StatusCode.Ok);
    }

    public ErgonomicName GetErgonomicName()
    {
      // Both name forms are the invariant-culture text of the number, so 1.5 becomes "1.5" on any
      // locale. The added reference belongs to the caller.
      ErgonomicName name = new SimpleErgonomicName(myConstant.ToString(CultureInfo.InvariantCulture), myConstant.ToString(CultureInfo.InvariantCulture), StatusCode.Ok);
      name.IncrementRefCount();
      return name;
    }

    public DalleZo.Avalanche.TimeZoneOffset GetTimeZoneOffset()
    {
      return new SimpleTimeZoneOffset(TimeSpan.Zero);
    }

    protected override void dispose()
    {
      //empty
    }
  }

  [Serializable]
  public class RecordConstant : RefCountedImpl, Record
  {
    private double myConstant;
    
    public RecordConstant(double constant)
    {
      myConstant = constant;
    }

    /// <summary>
    /// The field set depends on AllowExtendedExpressions: eight fields when it is enabled,
    /// otherwise only LAST and LAST_TIME.
    /// </summary>
    public RecordField[] GetFields()
    {
      if (EnablementsHandler.Instance.AllowExtendedExpressions)
        return new RecordField[] { StandardRecordFields.LAST, StandardRecordFields.OPEN, StandardRecordFields.HIGH, StandardRecordFields.LOW, StandardRecordFields.NET_CHANGE, StandardRecordFields.LAST_TIME, StandardRecordFields.PREV_SETTLE, StandardRecordFields.RECENT };

      return new RecordField[] { StandardRecordFields.LAST, StandardRecordFields.LAST_TIME };
    }

    public object ReadField(RecordField field)
    {
      // Every price field on offer returns the same constant, so the open, high, low, last and net
      // change of a constant 3 all read 3.
      if (field == StandardRecordFields.LAST || (EnablementsHandler.Instance.AllowExtendedExpressions &&
          (field == StandardRecordFields.OPEN || field == StandardRecordFields.HIGH || field == StandardRecordFields.LOW
          || field == StandardRecordFields.NET_CHANGE || field == StandardRecordFields.PREV_SETTLE || field == StandardRecordFields.RECENT)))
        return new Price(myConstant);

      // A constant has no time, so LAST_TIME is always undefined.
      if (field == StandardRecordFields.LAST_TIME)
        return Value.UndefinedDateTime;

      return Value.GetUndefinedFor(field.FieldType);
    }

    /// <summary>
    /// Neither event is raised anywhere in this class, because the value never changes.
    /// </summary>
    public event FieldsChangedDelegate FieldsChangedEvent;

    public bool Initialized
    {
      get { return true; }
    }

    public bool IsSnapshot
    {
      get { return false; }
      set { }
    }

    public void Refresh()
    {
    }

    public event StatusChanged StatusChangedEvent;

    public StatusCode StatusCode
    {
      get { return StatusCode.Ok; }
    }

    private StatusDescription myStatusDescription = new SimpleStatusDescription(StatusCode.Ok);

    public StatusDescription StatusDescription
    {
      get { return myStatusDescription; }
    }

    protected override void dispose()
    {
      //empty
    }
  }
  [Serializable]
  public class RecordWithFieldDataSource : RefCountedImpl, RecordDataSource, IDeserializationCallback
  {
    private RecordDataSource myDataSource;

    private Record myRecord;
    private RecordField myRecordField;

    public RecordWithFieldDataSource(RecordDataSource dataSource, RecordField recordField)
    {
      this.myDataSource = dataSource;
      // The reference taken here on the source is released in dispose and taken again in
      // OnDeserialization.
      myDataSource.IncrementRefCount();

      string name = recordField.Name;
      if (myRecordField == StandardRecordFields.LAST)
      {
        myRecord = myDataSource.GetRecord();
        myRecordField = recordField;
      }
      else
      {
        Record record = myDataSource.GetRecord();

        name = recordField.Name;
        // The first field whose name matches in upper case under the invariant culture wins, so
        // "last" finds LAST.
        foreach (RecordField field in record.GetFields())
        {
          if (field.Name.ToUpper(CultureInfo.InvariantCulture) == name.ToUpper(CultureInfo.InvariantCulture))
          {
            myRecordField = field;
            break;
          }
        }

        myRecord = new RecordWithField(record, myRecordField);
        // The local reference obtained from GetRecord is released once it has been wrapped.
        record.DecrementRefCount();
      }

      // This object's reference count is dropped before throwing, since the caller never receives
      // the object and so cannot release it.
      if (myRecordField == null)
      {
        this.DecrementRefCount();
        throw new Expressions.ExpressionException("Field " + name + " not found", new Expressions.InputPosition(0, 0));
      }
    }

    public Record GetRecord()
    {
      // The caller gets its own reference and must release it.
      myRecord.IncrementRefCount();
      return myRecord;
    }

    public LiveFormatDef GetFormatDef()
    {
      // Integer fields get their own format definition; every other field uses the source's
      // format.
      if (myRecordField.FieldType == typeof(int))
        return new SimpleLiveFormatDef(FormatDefinition.Create(0, 1, 1), StatusCode.Ok);

      return myDataSource.GetFormatDef();
    }

    public ErgonomicName GetErgonomicName()
    {
      ErgonomicName name = myDataSource.GetErgonomicName();
      // Appends ".FieldName" to the source's name, then releases the source name's reference.
      CompoundErgonomicName name2 = new CompoundErgonomicName().Append(name).Append("." + myRecordField.Name);
      name.DecrementRefCount();

      return name2;
    }

    public DalleZo.Avalanche.TimeZoneOffset GetTimeZoneOffset()
    {
      return myDataSource.GetTimeZoneOffset();
    }

    protected override void dispose()
    {
      myRecord.DecrementRefCount();
      myDataSource.DecrementRefCount();
    }

    void IDeserializationCallback.OnDeserialization(object sender)
    {
      // Deserialization does not run the constructor, so the reference on the source that the
      // constructor took is taken again here, balancing the release in dispose.
      myDataSource.IncrementRefCount();
    }
  }
}
