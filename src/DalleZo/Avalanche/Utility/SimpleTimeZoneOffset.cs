/*
 * A fixed UTC offset that is the same for every date, with a hand-managed reference count. The
 * count starts at 1, and the offset becomes TimeSpan.MinValue when DecrementRefCount brings it to
 * zero.
 */
using System;
using DalleZo.Utility.Serialization;

using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

namespace DalleZo.Avalanche.Utility
{
[Serializable]
public class SimpleTimeZoneOffset : SimpleStatusSource, TimeZoneOffset {
    public SimpleTimeZoneOffset(TimeSpan offset) : base(StatusCode.Ok, new SimpleStatusDescription(StatusCode.Ok)) {
        myOffset = offset;
        myRefCount = 1;
    }

    /// <summary>
    /// Example: 3600000 milliseconds gives a one-hour offset.
    /// </summary>
    public SimpleTimeZoneOffset(Int32 milliSeconds) : this(TimeSpan.FromMilliseconds(milliSeconds)) {}

    public SimpleTimeZoneOffset(TimeSpan offset, StatusCode status) : base(status, new SimpleStatusDescription(status)) {
        myOffset = offset;
        myRefCount = 1;
    }

    public TimeSpan GetOffsetFromUTC(DateTime t) {
        return OffsetFromUTC;
    }

    public TimeSpan OffsetFromUTC {
        get {
            return myOffset;
        }
        // TimeZoneOffsetChanged is raised only on a real change.
        set {
            if (myOffset == value) {
                return;
            }
            myOffset = value;
            if (TimeZoneOffsetChanged != null) {
                TimeZoneOffsetChanged(this);
            }
        }
    }

    /// <summary>
    /// Always false; the setter ignores its value.
    /// </summary>
    public bool IsSnapshot {
        get {
            return false;
        }
        set {}
    }

    public void Refresh() {}

    [NonSerializedEvent]
    public event TimeZoneOffsetChanged TimeZoneOffsetChanged;
    
    public void IncrementRefCount() {
        ++myRefCount;
    }

    public void DecrementRefCount() {
        --myRefCount;
        if (myRefCount == 0) {
            dispose();
        }
    }

    private void dispose() {
        myOffset = TimeSpan.MinValue;
    }

    public int RefCount {
        get {
            return GetRefCount();
        }
    }

    public int GetRefCount() {
        return myRefCount;
    }
    
    TimeSpan myOffset;

    /// <summary>
    /// Not serialized, so a deserialized instance starts with a count of 0 rather than 1.
    /// </summary>
    [NonSerialized]
    private Int32 myRefCount;
}

} // DalleZo.Avalanche.Utility
