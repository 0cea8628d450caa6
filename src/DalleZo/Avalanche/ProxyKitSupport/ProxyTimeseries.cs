/*
 * Wraps time series from an underlying facet in proxies that forward each query to the wrapped
 * series and re-raise its events with the proxy as sender. ProxyTimeSeriesFacet creates these
 * proxies in GetTimeSeriesFor and keeps them in a tracking collection. When a proxy's own
 * reference count reaches zero, the facet removes and disposes it, and disposing the facet
 * disposes every proxy still tracked. A proxy holds one reference on its base series from
 * construction, or from OnDeserialization, until Dispose releases it. After deserialization the
 * constructor only restores fields, so OnDeserialization must run before the proxy is usable.
 */
using System;
using System.Runtime.Serialization;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.CommonCollections;

namespace DalleZo.Avalanche.ProxyKitSupport
{
    [Serializable]
    public class ProxyTimeSeries
        : 
        IDisposable,
        IDisposeSignal,
        TimeSeries, 
        IDeserializationCallback, 
        ISerializable
    {
        /// <summary>
        /// Facet told of every change to this proxy's count, and the one that tracks this proxy
        /// after deserialization.
        /// </summary>
        private ProxyTimeSeriesFacet myParent;
        /// <summary>
        /// The proxy's own count, kept apart from the base series' count; the base only ever sees
        /// the single reference this proxy holds.
        /// </summary>
        private int myRefCount = 0;
        
        /// <summary>
        /// Set to null by Dispose, which is how a second Dispose call knows the base reference was
        /// already released.
        /// </summary>
        private TimeSeries myBaseObject;
        
        /// <summary>
        /// This constructor is called from within the time series facet.
        /// </summary>
        internal ProxyTimeSeries(ProxyTimeSeriesFacet parent, TimeSeries baseTimeSeries)
        {
            myParent = parent;
            myBaseObject = baseTimeSeries;
            // Holds the base series alive for as long as this proxy exists; Dispose gives this
            // reference back.
            baseTimeSeries.IncrementRefCount();
            // Starts at one for the caller, set directly so the parent is not notified during
            // construction.
            myRefCount = 1;
            SubscribeToBaseEvents();
        }

        #region TimeSeries Members

        public DateTime LastTime
        {
            get { return myBaseObject.LastTime; }
        }

        public DateTime FirstTime
        {
            get { return myBaseObject.FirstTime; }
        }

        public bool HasFirstTime
        {
            get { return myBaseObject.HasFirstTime; }
        }

        public TimeSeriesDataInfo GetDataInfo()
        {
            return myBaseObject.GetDataInfo();
        }

        #endregion

        /// <summary>
        /// Deserialization constructor: the parent facet comes from the kit carried in the
        /// streaming context. The base series is read back under the same key GetObjectData writes.
        /// No reference is taken and no events are hooked here, because other objects in the graph
        /// may not be complete until OnDeserialization runs.
        /// </summary>
        public ProxyTimeSeries(SerializationInfo info, StreamingContext context) 
        {
            ProxyKit kit = KitSerializationContextHelpers.GetProxyKitFromStreamingContext(context);
            myParent = kit.TimeSeriesFacet;
            myBaseObject = info.GetValue("BaseObject", typeof(object)) as TimeSeries;
            myRefCount = 1;
        }

        /// <summary>
        /// Runs once the whole graph is deserialized. It takes the base reference, hooks the base
        /// events, and registers with the facet so that disposing the facet also covers this proxy.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            myBaseObject.IncrementRefCount();

            SubscribeToBaseEvents();
            myParent.JustDeserialized(this);
        }

        /// <summary>
        /// Only the base series is written; the parent and the count are rebuilt on load from the
        /// context and set to one.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("BaseObject", myBaseObject);
        }

        
        /// <summary>
        /// Releases the base reference at most once, but raises Disposed on every call, so
        /// listeners may hear of a second disposal.
        /// </summary>
        public void Dispose()
        {
            if (myBaseObject != null)
            {
                UnsubscribeFromBaseEvents();
                myBaseObject.DecrementRefCount();
                myBaseObject = null;
            }
            if (Disposed != null)
            {
                Disposed(this);
            }
        }

        public bool Expired
        {
            get { return myBaseObject.Expired; }
        }

        public TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            return myBaseObject.GetSmallerOrEqualIterator(d);
        }

        public event BarsInRangeChanged BarsInRangeChanged;

        public event FieldsChanged FieldsChanged;

        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            return myBaseObject.GetSmallerOrEqualTimeIterator(d);
        }

        public Aggregation GetAggregation()
        {
            return myBaseObject.GetAggregation();
        }

        public CanonicalSession[] GetSessions()
        {
            return myBaseObject.GetSessions();
        }

        public event TimelineIdentityChanged TimelineIdentityChanged;

        public event TimelineChanged TimelineChanged;

        public event LastTimeChanged LastTimeChanged;

        public event FirstTimeChanged FirstTimeChanged;

        public object GetIdentity()
        {
            return myBaseObject.GetIdentity();
        }

        /// <summary>
        /// Reports the old and new counts to the parent, which acts only when the new count is
        /// zero.
        /// </summary>
        public void IncrementRefCount()
        {
            int prevRefCount = myRefCount;
            ++myRefCount;

            myParent.RefCountChanged(this, prevRefCount, myRefCount);
        }

        /// <summary>
        /// For example, with a count of 1 this drops to 0, and the parent then removes this proxy
        /// from its collection and disposes it.
        /// </summary>
        public void DecrementRefCount()
        {
            int prevRefCount = myRefCount;
            --myRefCount;

            myParent.RefCountChanged(this, prevRefCount, myRefCount);
        }

        public int RefCount
        {
            get { return myRefCount; }
        }

        #region StatusSource Members

        public StatusCode StatusCode
        {
            get { return myBaseObject.StatusCode; }
        }

        public StatusDescription StatusDescription
        {
            get { return myBaseObject.StatusDescription; }
        }

        public event StatusChanged StatusChangedEvent;

        #endregion

        #region FieldCollection Members

        public TimeSeriesField[] Fields
        {
            get { return myBaseObject.Fields; }
        }

        public TimeSeriesField DefaultField
        {
            get { return myBaseObject.DefaultField; }
        }

        #endregion

        /// <summary>
        /// Hooks seven base events; each handler below re-raises its event with this proxy as the
        /// source, so listeners are given the proxy rather than the base object.
        /// </summary>
        private void SubscribeToBaseEvents()
        {
            myBaseObject.BarsInRangeChanged += 
                new BarsInRangeChanged(BaseObject_BarsInRangeChanged);
            myBaseObject.FieldsChanged += 
                new FieldsChanged(BaseObject_FieldsChanged);
            myBaseObject.LastTimeChanged += 
                new LastTimeChanged(BaseObject_LastTimeChanged);
            myBaseObject.FirstTimeChanged += 
                new FirstTimeChanged(BaseObject_FirstTimeChanged);
            myBaseObject.StatusChangedEvent += 
                new StatusChanged(BaseObject_StatusChangedEvent);
            myBaseObject.TimelineChanged += 
                new TimelineChanged(BaseObject_TimelineChanged);
            myBaseObject.TimelineIdentityChanged += 
                new TimelineIdentityChanged(BaseObject_TimelineIdentityChanged);
        }

        /// <summary>
        /// New delegate instances can unhook the ones added earlier because delegates to the same
        /// method on the same target compare equal.
        /// </summary>
        private void UnsubscribeFromBaseEvents()
        {
            myBaseObject.BarsInRangeChanged -= 
                new BarsInRangeChanged(BaseObject_BarsInRangeChanged);
            myBaseObject.FieldsChanged -=
                new FieldsChanged(BaseObject_FieldsChanged);
            myBaseObject.LastTimeChanged -=
                new LastTimeChanged(BaseObject_LastTimeChanged);
            myBaseObject.FirstTimeChanged -=
                new FirstTimeChanged(BaseObject_FirstTimeChanged);
            myBaseObject.StatusChangedEvent -=
                new StatusChanged(BaseObject_StatusChangedEvent);
            myBaseObject.TimelineChanged -=
                new TimelineChanged(BaseObject_TimelineChanged);
            myBaseObject.TimelineIdentityChanged -=
                new TimelineIdentityChanged(BaseObject_TimelineIdentityChanged);
        }

        /// <summary>
        /// Forwards the changed range and field unchanged and swaps only the source; the event is
        /// raised only if something subscribed.
        /// </summary>
        private void BaseObject_BarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
        {
            if (BarsInRangeChanged != null)
            {
                BarsInRangeChanged(this, from, to, changedField);
            }
        }

        private void BaseObject_FieldsChanged(TimeSeries source)
        {
            if (FieldsChanged != null)
            {
                FieldsChanged(this);
            }
        }

        private void BaseObject_LastTimeChanged(Timeline source)
        {
            if (LastTimeChanged != null)
            {
                LastTimeChanged(this);
            }
        }

        private void BaseObject_FirstTimeChanged(Timeline source)
        {
            if (FirstTimeChanged != null)
            {
                FirstTimeChanged(this);
            }
        }

        private void BaseObject_StatusChangedEvent(StatusSource source)
        {
            if (StatusChangedEvent != null)
            {
                StatusChangedEvent(this);
            }
        }

        /// <summary>
        /// Passes the from and to times through unchanged, the same way the other handlers forward
        /// their arguments.
        /// </summary>
        private void BaseObject_TimelineChanged(Timeline source, DateTime from, DateTime to)
        {
            if (TimelineChanged != null)
            {
                TimelineChanged(this, from, to);
            }
        }

        private void BaseObject_TimelineIdentityChanged(Timeline source)
        {
            if (TimelineIdentityChanged != null)
            {
                TimelineIdentityChanged(this);
            }
        }

        /// <summary>
        /// Raised by every Dispose call, after the base reference is released.
        /// </summary>
        public event Disposed Disposed;
    }

    /// <summary>
    /// Wraps the original TimeSeriesFacet
    /// </summary>
    public class ProxyTimeSeriesFacet : TimeSeriesFacet, IDisposable
    {
        /// <summary>
        /// Clones share this base facet, so all state that is read or set through the properties
        /// below is shared among them.
        /// </summary>
        private TimeSeriesFacet myBaseTimeSeriesFacet;

        public ProxyTimeSeriesFacet(TimeSeriesFacet baseTimeSeriesFacet)
        {
            myBaseTimeSeriesFacet = baseTimeSeriesFacet;
        }

        /// <summary>
        /// The clone starts with an empty tracking collection, so it never disposes proxies handed
        /// out by this facet.
        /// </summary>
        public ProxyTimeSeriesFacet Clone()
        {
            return new ProxyTimeSeriesFacet(myBaseTimeSeriesFacet);
        }

        /// <summary>
        /// Holds the proxies from GetTimeSeriesFor and JustDeserialized; RefCountChanged removes
        /// one when its count reaches zero.
        /// </summary>
        private ObjectCollection myTimeSeries = new ObjectCollection();

        #region IDisposable Members

        /// <summary>
        /// Iterating while disposing is possible because a proxy's Dispose does not call back into
        /// RefCountChanged, so the collection is not changed until Clear.
        /// </summary>
        public void Dispose()
        {
            foreach( object obj in myTimeSeries )
            {
                ProxyTimeSeries ts = obj as ProxyTimeSeries;
                ts.Dispose();
            }
            myTimeSeries.Clear();
        }

        #endregion

        #region TimeSeriesFacet Members

        /// <summary>
        /// The base facet's reference on the returned series is dropped once the proxy has taken
        /// its own. For example, if the base hands back a count of 1, the proxy raises it to 2 and
        /// this line lowers it to 1, so disposing the proxy brings it to 0.
        /// </summary>
        public TimeSeries GetTimeSeriesFor(SymbolName symbol, DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesProperties timeSeriesProperties)
        {
            TimeSeries retVal = myBaseTimeSeriesFacet.GetTimeSeriesFor(symbol, timeSeriesProperties);
            ProxyTimeSeries proto = new ProxyTimeSeries(this, retVal);
            myTimeSeries.Add(proto);
            retVal.DecrementRefCount();
            return proto;
        }

        public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
        {
            return myBaseTimeSeriesFacet.GetFieldsFor(symbol, timeSeriesProperties);
        }

        public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
        {
            return myBaseTimeSeriesFacet.GetDefaultFieldFor(symbol, timeSeriesProperties);
        }

        /// <summary>
        /// Setters write straight through to the base facet, so a change made here is seen by every
        /// clone and by the base's other users.
        /// </summary>
        public bool GaplessIntraday
        {
            get
            {
                return myBaseTimeSeriesFacet.GaplessIntraday;
            }
            set
            {
                myBaseTimeSeriesFacet.GaplessIntraday = value;
            }
        }

        public bool UseCloseOnlyForDailyBars
        {
            get
            {
                return myBaseTimeSeriesFacet.UseCloseOnlyForDailyBars;
            }
            set
            {
                myBaseTimeSeriesFacet.UseCloseOnlyForDailyBars = value;
            }
        }

        public bool FixSettleRange
        {
            get
            {
                return myBaseTimeSeriesFacet.FixSettleRange;
            }
            set
            {
                myBaseTimeSeriesFacet.FixSettleRange = value;
            }
        }

        public SessionTimes GetSessionTimes(SymbolName symbol, int nSession)
        {
            return myBaseTimeSeriesFacet.GetSessionTimes(symbol, nSession);
        }

        public bool ThrottleTimeSeriesUpdates
        {
            get
            {
                return myBaseTimeSeriesFacet.ThrottleTimeSeriesUpdates;
            }
            set
            {
                myBaseTimeSeriesFacet.ThrottleTimeSeriesUpdates = value;
            }
        }

        public int TimeSeriesUpdatesPerSecond
        {
            get
            {
                return myBaseTimeSeriesFacet.TimeSeriesUpdatesPerSecond;
            }
            set
            {
                myBaseTimeSeriesFacet.TimeSeriesUpdatesPerSecond = value;
            }
        }

        /// <summary>
        /// Removes the proxy before disposing it, so a later facet Dispose does not dispose it
        /// again; other count changes are ignored.
        /// </summary>
        internal void RefCountChanged(ProxyTimeSeries source, int prevRefCount, int nextRefCount)
        {
            if (nextRefCount == 0)
            {
                myTimeSeries.Remove(source);
                source.Dispose();
            }
        }

        /// <summary>
        /// Adds the proxy without checking whether it is already tracked.
        /// </summary>
        internal void JustDeserialized(ProxyTimeSeries source)
        {
            myTimeSeries.Add(source);
        }

        #endregion
    }
}
