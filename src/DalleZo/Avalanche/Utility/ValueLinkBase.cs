/*
 * Provides value links, objects that expose a value, a status code and description, and change
 * events. ValueLinkBase gives the defaults and lock-free event registration. The fixed subclasses
 * return a constant or error text. The ergonomic-name links subscribe to a symbol's record and
 * ValueInfo in init, turn those objects' events into their own status and value change events, and
 * hand the record back in deinit. For them the constructor runs init, Dispose and a snapshot-mode
 * switch run deinit, and the value and status getters read fields that only init fills.
 */
using System;
using System.Threading;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.Utility
{
    /// <summary>
    /// Default link: null value and Error status until a subclass overrides them. Dispose,
    /// IsSnapshot and Refresh do nothing here.
    /// </summary>
    public class ValueLinkBase : IValueLink, StatusSource, IDisposable
    {
        /// <summary>
        /// Backing delegate list for ValueChangedEvent; null means no subscribers and is changed
        /// only through the compare-and-swap loops below.
        /// </summary>
        private ValueChangedEventHandler myValueChanged;
        private StatusChanged myStatusChanged;
        /// <summary>
        /// Stored as given and returned unchanged by CreationString; nothing else in this class
        /// reads it.
        /// </summary>
        private string myCreationString;

        public ValueLinkBase(string creationString)
        {
            myCreationString = creationString;
        }

        public virtual object Value
        {
            get
            {
		        return null;
            }
        }

        /// <summary>
        /// Same compare-and-swap loop as in ValueInfo so handlers can be added and removed
        /// concurrently.
        /// </summary>
        public event ValueChangedEventHandler ValueChangedEvent
        {
            add
            {
                ValueChangedEventHandler oldValue;
                // Snapshot of the current list; each pass builds a new combined list from it and
                // publishes that only if the field still holds the snapshot.
                ValueChangedEventHandler newValue = myValueChanged;

                do
                {
                    oldValue = newValue;
                    ValueChangedEventHandler handler =
                        (ValueChangedEventHandler) Delegate.Combine(
                        oldValue, value);

                    // CompareExchange returns the field's value before the attempt. If another
                    // thread added a handler in between, that value differs from oldValue, so the
                    // loop retries with the newer list and neither addition is lost.
                    newValue = System.Threading.Interlocked.CompareExchange(
                        ref myValueChanged, handler, oldValue);
                }
                while (newValue != oldValue);
            }
            remove
            {
                ValueChangedEventHandler oldValue;
                ValueChangedEventHandler newValue = myValueChanged;

                do
                {
                    oldValue = newValue;
                    // Delegate.Remove drops the last matching entry; if the handler is absent it
                    // returns the same list, so the swap succeeds and nothing changes.
                    ValueChangedEventHandler handler =
                        (ValueChangedEventHandler) Delegate.Remove(
                        oldValue, value);

                    newValue = System.Threading.Interlocked.CompareExchange(
                        ref myValueChanged, handler, oldValue);
                }
                while (newValue != oldValue);
            }
        }

        protected virtual void OnValueChanged()
        {
            // Handlers receive this link as the sender and run synchronously on the thread that
            // raised the change.
            if (myValueChanged != null)
                myValueChanged(this);
        }

        public virtual StatusCode StatusCode
        {
            get
            {
                return StatusCode.Error;
            }
        }

        public virtual StatusDescription StatusDescription
        {
            get
            {
                // A new description object is built on every read.
                return new SimpleStatusDescription("not implemented");
            }
        }

        public event StatusChanged StatusChangedEvent
        {
            add
            {
                StatusChanged oldValue;
                StatusChanged newValue = myStatusChanged;

                do
                {
                    oldValue = newValue;
                    StatusChanged handler =
                        (StatusChanged) Delegate.Combine(
                        oldValue, value);

                    newValue = System.Threading.Interlocked.CompareExchange(
                        ref myStatusChanged, handler, oldValue);
                }
                while (newValue != oldValue);
            }
            remove
            {
                StatusChanged oldValue;
                StatusChanged newValue = myStatusChanged;

                do
                {
                    oldValue = newValue;
                    StatusChanged handler =
                        (StatusChanged) Delegate.Remove(
                        oldValue, value);

                    newValue = System.Threading.Interlocked.CompareExchange(
                        ref myStatusChanged, handler, oldValue);
                }
                while (newValue != oldValue);
            }
        }

        protected virtual void OnStatusChanged()
        {
            if (myStatusChanged != null)
                myStatusChanged(this);
        }

        /// <summary>
        /// Nothing to release here; the ergonomic-name links override this to drop their
        /// subscriptions.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public string CreationString
        {
            get
            {
                return myCreationString;
            }
        }

        public virtual bool IsSnapshot
        {
            get
            {
                // Base links are never snapshots, and setting the flag has no effect.
                return false;
            }
            set
            {
                // no-op
            }
        }

        public virtual void Refresh()
        {
            // no-op
        }
    }

    /// <summary>
    /// Placeholder whose value is the error text and whose status is always Error.
    /// </summary>
    public class ErrorValueLink : ValueLinkBase
    {
        private string myErrorDescription;

        public ErrorValueLink(
            string creationString,
            string errorDescription) : base(creationString)
        {
            myErrorDescription = errorDescription;
        }

        public override object Value
        {
            get
            {
                return myErrorDescription;
            }
        }

        public override StatusCode StatusCode
        {
            get
            {
                return StatusCode.Error;
            }
        }

        public override StatusDescription StatusDescription
        {
            get
            {
                // The description is built from the status code, not from the stored error text,
                // which is exposed only through Value.
                return new SimpleStatusDescription(StatusCode.Error);
            }
        }
    }

    /// <summary>
    /// Placeholder that shows its description as the value; status stays the base Error.
    /// </summary>
    public class InvalidValueLink : ValueLinkBase
    {
        private StatusDescription myErrorDescription;

        public InvalidValueLink(
            string creationString,
            string errorDescription) : base(creationString)
        {
            // The text is wrapped once here, so StatusDescription returns the same object on every
            // read and Value returns its string form.
            myErrorDescription = new SimpleStatusDescription(errorDescription);
        }

        public override object Value
        {
            get
            {
                return myErrorDescription.ToString();
            }
        }

        public override StatusDescription StatusDescription
        {
            get
            {
                return myErrorDescription;
            }
        }
    }

    /// <summary>
    /// Fixed value with status Ok; it never raises change events.
    /// </summary>
    public class ConstantValueLink : ValueLinkBase
    {
        private object myValue;

        public ConstantValueLink(
            string creationString,
            object val) : base(creationString)
        {
            // The object is stored as given; no change event is raised for it.
            myValue = val;
        }

        public override object Value
        {
            get
            {
                return myValue;
            }
        }

        public override StatusCode StatusCode
        {
            get
            {
                return StatusCode.Ok;
            }
        }
    }

    /// <summary>
    /// Shows the long display name of a symbol; status comes from the symbol's base record and name
    /// changes are passed on as value changes.
    /// </summary>
    public class LongErgonomicNameValueLink : ValueLinkBase
    {
        private string mySymbolNameString;
        private bool myIsSnapshot;

        public LongErgonomicNameValueLink(
            string creationString,
            string symbolNameStr,
            bool isSnapshot) : base(creationString)
        {
            // Fields must be set before init runs, because init branches on myLocalKit and passes
            // myIsSnapshot to the cache.
            mySymbolNameString = symbolNameStr;
            myIsSnapshot = isSnapshot;
            myLocalKit = null;
            init();
        }

        public LongErgonomicNameValueLink(
            string creationString,
            string symbolNameStr,
            Kit localKit) : base(creationString)
        {
            mySymbolNameString = symbolNameStr;
            // A local kit always starts in live mode; the cache, not the kit, is what takes the
            // snapshot flag.
            myIsSnapshot = false;
            myLocalKit = localKit;
            init();
        }

        public override void Dispose()
        {
            // deinit nulls its fields as it goes, so a second Dispose does nothing.
            deinit();
		}

        public override object Value
        {
            get
            {
                // Reads the ValueInfo set by init, so after Dispose this getter has nothing to
                // read.
                return myValueInfo.ErgonomicName.LongName;
            }
        }

        public override StatusCode StatusCode
        {
            get
            {
                // Status is taken live from the record on each read rather than cached here.
                return myRecord.StatusCode;
            }
        }

        public override StatusDescription StatusDescription
        {
            get
            {
                return myRecord.StatusDescription;
            }
        }

        private void OnBaseStatusChanged(
            StatusSource source)
        {
            // Re-raises the record's change as this link's own event, so subscribers see this link
            // as the sender.
            OnStatusChanged();
        }

        private void OnValueInfoChanged(
            IValueInfo info)
        {
            // A ValueInfo change, such as a name update, is reported as a value change, since
            // Value is derived from the name.
            OnValueChanged();
        }

        public override bool IsSnapshot
        {
            get
            {
                return myIsSnapshot;
            }
            // Changing mode rebuilds the subscription, so the record and ValueInfo are released
            // and reacquired for the new mode.
            set
            {
                // Setting the current mode returns early and avoids a needless release and
                // reacquire.
                if (value == myIsSnapshot)
                    return;

                // Release happens under the old mode, and the flag is updated before init so the
                // cache lookup uses the new one.
                deinit();
                myIsSnapshot = value;
                init();
            }
        }

        public override void Refresh()
        {
            // Only snapshot mode forwards the refresh; in live mode this does nothing.
            if (myIsSnapshot == true)
                myValueInfo.Refresh();
        }

        protected Record myRecord;
        protected IValueInfo myValueInfo;
        protected Kit myLocalKit;
                
        /// <summary>
        /// A local kit gives its own record and a private ValueInfo; otherwise the shared cache
        /// supplies both, the ValueInfo created together with the base record.
        /// </summary>
        private void init()
        {
            if (myLocalKit != null)
            {
                // The kit must also be a RecordFacet; the as-cast otherwise yields null and this
                // call throws.
                myRecord = (myLocalKit as RecordFacet).GetRecordFor(
                    new SymbolName(mySymbolNameString));

                myValueInfo = new ValueInfo(mySymbolNameString, myLocalKit);
            }
            else
            {
                myRecord = LinkRecordCache.Instance.GetBaseRecord(
                    mySymbolNameString, myIsSnapshot);

                // The ValueInfo is looked up from the record just obtained, so both refer to the
                // same symbol and mode.
                myValueInfo = LinkRecordCache.Instance.FindRecordInfo(myRecord);
            }

            // Handlers are attached last, after both objects exist; deinit detaches them with
            // equal delegates (same target and method), which is how -= finds them.
            myRecord.StatusChangedEvent += new StatusChanged(OnBaseStatusChanged);
            myValueInfo.ValueInfoChangedEvent += new ValueInfoChangedHandler(OnValueInfoChanged);
        }

        private void deinit()
        {
            // Only the handler is detached here; no release call is made for the ValueInfo itself.
            if (myValueInfo != null)
            {
                myValueInfo.ValueInfoChangedEvent -=
                    new ValueInfoChangedHandler(OnValueInfoChanged);

                myValueInfo = null;
            }

            // The record is handed back the same way it was obtained: direct decrement for a local
            // kit, through the cache otherwise.
            if (myRecord != null)
            {
                myRecord.StatusChangedEvent -=
                    new StatusChanged(OnBaseStatusChanged); 
            
                // The same myLocalKit test as in init picks the release path, so the record goes
                // back to the source that supplied it.
                if (myLocalKit != null)
                    myRecord.DecrementRefCount();
                else
                    LinkRecordCache.Instance.ReleaseRecord(myRecord);

                // Clearing the field lets a later init, from the IsSnapshot setter, start from a
                // clean state.
                myRecord = null;
            }
        }
    }

    /// <summary>
    /// Same as the long-name link but shows the short display name.
    /// </summary>
    public class ShortErgonomicNameValueLink : LongErgonomicNameValueLink
    {
        public ShortErgonomicNameValueLink(
            string creationString,
            string symbolNameStr,
            bool isSnapshot) : base(
            creationString, symbolNameStr, isSnapshot)
        {
        }

        public ShortErgonomicNameValueLink(
            string creationString,
            string symbolNameStr,
            Kit localKit) : base(
            creationString, symbolNameStr, localKit)
        {
        }

        public override object Value
        {
            get
            {
                // Same source as the long-name link and the same change events, only the short
                // form of the name.
                return myValueInfo.ErgonomicName.ShortName;
            }
        }
    }
}
