/*
 * Exposes a study computed by a StudyTimeSeriesDataSource as a time series of its own, layered
 * over an inner time series. Timeline bounds, status, sessions and identity are read straight from
 * the inner series. Field values are read through CachingTimeSeriesIterator instances, which pull
 * them from a TimeSeriesCache that the wrapper builds lazily on a StudyIterator and shares among
 * all its iterators. The wrapper holds a reference count on the inner series and binds to its
 * events; each change flushes or invalidates the cache from the changed time before the event is
 * raised again to the wrapper's own listeners. The file also holds attributes for describing study
 * classes and their fields, a prefix-based string encoder, and growable vectors of doubles and of
 * strictly increasing times.
 */
using System;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
    /// <summary>
    /// myInner, myDataSource and myCache go into the serialized stream, while the field metadata
    /// and event delegates do not, so OnDeserialization has to redo the reference counting and
    /// event binding done by the constructor.
    /// </summary>
    [Serializable]
    public class StudyTimeSeries : RefCountedImpl, TimeSeries, System.Runtime.Serialization.IDeserializationCallback, CachingTimeSeriesIteratorSource, RebaseIteratorsDataSource
    {
        public StudyTimeSeries(TimeSeries input, StudyTimeSeriesDataSource dataSource)
        {
            Param.NotNull(input, dataSource);

            myInner = input;
            myDataSource = dataSource;

            // The reference taken here is released in CleanUpInnerSeries on dispose, and Bind
            // attaches the ListensTo methods below to myInner's events.
            myInner.IncrementRefCount();
            EventBinder.Bind(this, typeof(StudyTimeSeries));

            // Field metadata stays unresolved here; Fields and DefaultField resolve it on first
            // read.
            myAreTimeSeriesFieldsInitialized = false;
        }

        public DateTime LastTime
        {
            get
            {
                return myInner.LastTime;
            }
        }

        public DateTime FirstTime
        {
            get
            {
                return myInner.FirstTime;
            }
        }

        public bool HasFirstTime
        {
            get
            {
                return myInner.HasFirstTime;
            }
        }

        public bool Expired
        {
            get
            {
                return myInner.Expired;
            }
        }

        public TimeSeriesDataInfo GetDataInfo()
        {
            return myInner.GetDataInfo();
        }

        /// <summary>
        /// Passes an empty iterator to the data source, so only the field list is taken from the
        /// field/function pairs and no study values are produced.
        /// </summary>
        private void ExtractFieldInfoFromDataSource()
        {
            FieldAndFunctionPair[] fieldsAndFunctions = myDataSource.GetFieldAndFunctionPairs(Utilities.EmptyTimeSeriesIterator.Instance);
            myFields = new TimeSeriesField[fieldsAndFunctions.Length];
            for (int i = 0; i < myFields.Length; ++i)
                myFields[i] = fieldsAndFunctions[i].Field;

            // A single field becomes the default; zero or several fields give
            // TimeSeriesField.None, so a study with fields A and B has no default field.
            if (myFields.Length == 1)
                myDefaultField = myFields[0];
            else
                myDefaultField = TimeSeriesField.None;
        }

        public StudyTimeSeries(TimeSeries input, StudyTimeSeriesDataSource dataSource, TimeSeriesField defaultField)
            : this(input, dataSource)
        {
            Param.Check(defaultField != TimeSeriesField.None);
            // Reading Fields resolves the study's fields from the data source.
            Param.PartOf(Fields, defaultField);

            // Assigned after the Fields read so it replaces the default set during extraction; the
            // flag set next stops a later read from extracting again and overwriting it.
            myDefaultField = defaultField;
            myAreTimeSeriesFieldsInitialized = true;
        }

        /// <summary>
        /// Builds the study iterator in the AppDomain the data source asks for: directly when that
        /// is the current domain, otherwise through CreateInstanceAndUnwrap with the constructor
        /// arguments (it, myDataSource) and a cast of the unwrapped result.
        /// </summary>
        private StudyIterator CreateStudyIterator(TimeSeriesIterator it)
        {
            AppDomain appDomain = myDataSource.GetIteratorAppDomain();
            if (appDomain == AppDomain.CurrentDomain)
                return new StudyIterator(it, myDataSource);

            object result = myDataSource.GetIteratorAppDomain().CreateInstanceAndUnwrap(typeof(StudyIterator).Assembly.FullName, typeof(StudyIterator).FullName, false,
                System.Reflection.BindingFlags.Default, null, new object[] { it, myDataSource }, null, null, null);

            return (StudyIterator)result;
        }

        /// <summary>
        /// When the data source reports invalid inputs, callers get the shared empty iterator and
        /// never touch the cache; otherwise the inner iterator at d is wrapped so that positioning
        /// follows the inner series and values come through this series' cache.
        /// </summary>
        public virtual TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d)
        {
            if (myDataSource.AreInputsValid())
            {
                TimeSeriesIterator it = myInner.GetSmallerOrEqualIterator(d);
                return new CachingTimeSeriesIterator(it, this);
            }

            return Utilities.EmptyTimeSeriesIterator.Instance;
        }

        /// <summary>
        /// Resolved once and then served from myFields; the same flag also covers DefaultField, so
        /// whichever of the two is read first fills both.
        /// </summary>
        public TimeSeriesField[] Fields
        {
            get
            {
                if (!myAreTimeSeriesFieldsInitialized)
                {
                    ExtractFieldInfoFromDataSource();
                    myAreTimeSeriesFieldsInitialized = true;
                }

                return myFields;
            }
        }

        /// <summary>
        /// Names are compared after ToUpper on both sides, so "close" matches a field named
        /// "Close". When nothing matches, Param.Check(false) is reached before None is returned.
        /// </summary>
        public DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField FindField(string fieldName)
        {
            foreach (DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField field in Fields)
                if (field.Name.ToUpper() == fieldName.ToUpper())
                    return field;
            Param.Check(false);
            return DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField.None;
        }

        /// <summary>
        /// The three field-metadata members are NonSerialized, so after deserialization the flag is
        /// false again and the default is re-extracted from the data source, even for an instance
        /// built with an explicit default field.
        /// </summary>
        public TimeSeriesField DefaultField
        {
            get
            {
                if (!myAreTimeSeriesFieldsInitialized)
                {
                    ExtractFieldInfoFromDataSource();
                    myAreTimeSeriesFieldsInitialized = true;
                }

                return myDefaultField;
            }
        }

        /// <summary>
        /// Time-only queries need no study values, so they go to the inner series and bypass the
        /// cache.
        /// </summary>
        public TimeIterator GetSmallerOrEqualTimeIterator(DateTime d)
        {
            return myInner.GetSmallerOrEqualTimeIterator(d);
        }

        public Aggregation GetAggregation()
        {
            return myInner.GetAggregation();
        }

        public CanonicalSession[] GetSessions()
        {
            return myInner.GetSessions();
        }

        public object GetIdentity()
        {
            return myInner.GetIdentity();
        }

        /// <summary>
        /// Counts the caches that FlushCache has discarded.
        /// </summary>
        int myCount = 0;
        /// <summary>
        /// Shared by every CachingTimeSeriesIterator this series creates; null before the first
        /// value read, after a full flush and after OnDataSourceChanged.
        /// </summary>
        private TimeSeriesCache myCache;
        private TimeSeries myInner;
        private StudyTimeSeriesDataSource myDataSource;

        [NonSerialized]
        private TimeSeriesField[] myFields;
        [NonSerialized]
        private TimeSeriesField myDefaultField;
        [NonSerialized]
        private bool myAreTimeSeriesFieldsInitialized;

        /// <summary>
        /// True while the cache's iterators must be rebased against the inner series before the
        /// cache is handed out again; set after a partial invalidation or a recreated study
        /// iterator, cleared in GetCacheFor.
        /// </summary>
        private bool myCacheIteratorsAreInvalid = true;

        /// IAvalancheStatus members /////////////////////////////////////
        public virtual StatusCode StatusCode
        {
            get
            {
                return myInner.StatusCode;
            }
        }

        public virtual StatusDescription StatusDescription
        {
            get
            {
                return myInner.StatusDescription;
            }
        }

        ///// IDisposable members /////////////////////////////////////////

        protected override void dispose()
        {
            // Runs once per the reference counting in RefCountedImpl and releases the inner
            // series.
            CleanUpInnerSeries();
        }

        private void CleanUpInnerSeries()
        {
            // The null check turns a repeated clean-up into a no-op. Unbinding comes before the
            // reference is dropped so no inner event arrives after myInner is cleared.
            if (myInner != null)
            {
                EventBinder.Unbind(this, typeof(StudyTimeSeries));
                myInner.DecrementRefCount();
                myInner = null;
            }
        }

        /////////////////////////////////////////////////////////////////
        /// Event Listeners /////////////////////////////////////////////

        [ListensTo("myInner", "StatusChangedEvent")]
        public void OnInnerStatusChanged(StatusSource source)
        {
            // Status is read through to the inner series, so only the notification is re-raised,
            // with this wrapper as the source.
            if (StatusChangedDelegate != null)
                StatusChangedDelegate(this);
        }

        [ListensTo("myInner", "TimelineChanged")]
        public void OnTimelineChanged(Timeline source, DateTime from, DateTime to)
        {
            // Study values from `from` onward may be stale, so the cache is cut there, and the
            // forwarded range always ends at DateTime.MaxValue whatever `to` the inner series
            // reported.
            FlushCache(from);
            if (TimelineChangedDelegate != null)
                TimelineChangedDelegate(this, from, DateTime.MaxValue);
        }

        [ListensTo("myInner", "BarsInRangeChanged")]
        public void OnBarsInRangeChanged(TimeSeries source, DateTime from, DateTime to, TimeSeriesField changedField)
        {
            // The cache is cut even when the change is then not forwarded. Listeners hear of it
            // only when all fields changed or the data source marks the field as a relevant input,
            // and they are told that every field from `from` to the end changed.
            FlushCache(from);
            if (changedField == StandardFields.All || myDataSource.IsRelevantInputField(changedField))
                if (BarsInRangeChangedDelegate != null)
                    BarsInRangeChangedDelegate(this, from, DateTime.MaxValue, StandardFields.All);
        }

        [ListensTo("myInner", "FieldsChanged")]
        public void OnFieldsChanged(TimeSeries source)
        {
            // DateTime.MinValue invalidates the cache from its very start.
            FlushCache(DateTime.MinValue);
            if (FieldsChangedDelegate != null)
                FieldsChangedDelegate(this);
        }

        [ListensTo("myInner", "TimelineIdentityChanged")]
        public void OnTimelineIdentityChanged(Timeline source)
        {
            FlushCache(DateTime.MinValue);
            if (TimelineIdentityChangedDelegate != null)
                TimelineIdentityChangedDelegate(this);
        }

        /// <summary>
        /// Only a bound of the timeline moved, so the cache is left alone and the event is just
        /// re-raised; the same holds for FirstTimeChanged below.
        /// </summary>
        [ListensTo("myInner", "LastTimeChanged")]
        public void OnLastTimeChanged(Timeline source)
        {
            if (LastTimeChangedDelegate != null)
                LastTimeChangedDelegate(this);
        }

        [ListensTo("myInner", "FirstTimeChanged")]
        public void OnFirstTimeChanged(Timeline source)
        {
            if (FirstTimeChangedDelegate != null)
                FirstTimeChangedDelegate(this);
        }

        /// <summary>
        /// Returns null after the wrapper has been disposed.
        /// </summary>
        public TimeSeries InnerSeriesRef
        {
            get
            {
                return myInner;
            }
        }

        /// <summary>
        /// Drops the whole cache, since every computed value may now differ, and reports all fields
        /// changed over the full time range.
        /// </summary>
        public void OnDataSourceChanged()
        {
            myCache = null;
            if (BarsInRangeChangedDelegate != null)
                BarsInRangeChangedDelegate(this, DateTime.MinValue, DateTime.MaxValue, StandardFields.All);
        }
    #region IDeserializationCallback Members

        /// <summary>
        /// Restores the reference count and event binding that the constructor set up, since
        /// deserialization does not run the constructor; these pair with the release in
        /// CleanUpInnerSeries.
        /// </summary>
        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
        {
            myInner.IncrementRefCount();
            EventBinder.Bind(this, typeof(StudyTimeSeries));
        }

    #endregion

    #region Caching

        /// <summary>
        /// Hands out the shared cache when it exists and its first time is at or before t;
        /// otherwise builds a new one. For example, with a cache starting at 10:00, a request for
        /// 09:30 replaces it with a cache started at 09:30, while a request for 10:05 reuses it.
        /// </summary>
        TimeSeriesCache CachingTimeSeriesIteratorSource.GetCacheFor(DateTime t)
        {
            if (myCache != null && myCache.GetTimeAt(0) <= t)
            {
                if (myCacheIteratorsAreInvalid)
                {
                    // Before reuse after an invalidation, the inner series is asked for an
                    // iterator at the cache's last time, and the cache then rebases its iterators
                    // through the RebaseIteratorsDataSource methods of this class.
                    DateTime lastCacheTime = myCache.GetTimeAt(myCache.Size - 1);
                    myInner.GetSmallerOrEqualIterator(lastCacheTime);
                    myCache.RebaseIterators(this);
                    myCacheIteratorsAreInvalid = false;
                }
                return myCache;
            }

            // A new cache starts from the inner series' bar at or before t and holds every field,
            // with the cutoff time from FindSuitableCacheCutoffTime.
            TimeSeriesIterator it2 = myInner.GetSmallerOrEqualIterator(t);
            StudyIterator studyIterator = CreateStudyIterator(it2);
            myCache = new TimeSeriesCache(Fields, studyIterator, FindSuitableCacheCutoffTime());
            myCacheIteratorsAreInvalid = false;

            return myCache;
        }

        /// <summary>
        /// Called by an iterator that has given up on the cache; marking the cache iterators
        /// invalid makes the next GetCacheFor rebase them before reuse.
        /// </summary>
        StudyIterator CachingTimeSeriesIteratorSource.RecreateStudyIterator(TimeSeriesIterator inner)
        {
            myCacheIteratorsAreInvalid = true;
            return CreateStudyIterator(inner);
        }

    #endregion

    #region RebaseIteratorsDataSource members

        /// <summary>
        /// Used while the cache rebases its iterators, giving it fresh inner iterators at the times
        /// it needs.
        /// </summary>
        TimeSeriesIterator RebaseIteratorsDataSource.GetInnerIterator(DateTime t)
        {
            return myInner.GetSmallerOrEqualIterator(t);
        }

        DateTime RebaseIteratorsDataSource.GetIteratorSaveTime()
        {
            return FindSuitableCacheCutoffTime();
        }

        /// <summary>
        /// Takes the time of the bar just before the inner series' last bar. With bars at 10:00,
        /// 10:01 and 10:02 it positions at 10:02, steps back and returns 10:01. DateTime.MinValue
        /// is returned when the iterator reports the head either at the last bar or after stepping
        /// back.
        /// </summary>
        private DateTime FindSuitableCacheCutoffTime()
        {
            TimeSeriesIterator it = myInner.GetSmallerOrEqualIterator(myInner.LastTime);

            AggregationType type = GetAggregation().AggregationType;
            if (type == AggregationType.Intraday || type == AggregationType.Tick)
            {
                if (it.IsAtHead()) return DateTime.MinValue;
                it.Decrement();
                if (it.IsAtHead()) return DateTime.MinValue;
                return it.Time;
            }
            else
            {
                if (it.IsAtHead()) return DateTime.MinValue;
                it.Decrement();
                if (it.IsAtHead()) return DateTime.MinValue;
                return it.Time;
            }
        }

    #endregion

        /// <summary>
        /// A cache that can be cut at `from` is kept with its iterators marked for rebasing; one
        /// that cannot is dropped and counted, so the next read builds a new one. With no cache
        /// there is nothing to do.
        /// </summary>
        private void FlushCache(DateTime from)
        {
            if (myCache != null)
            {
                if (myCache.InvalidateFrom(from))
                {
                    myCacheIteratorsAreInvalid = true;
                }
                else
                {
                    myCount++;
                    myCache = null;
                }
            }
        }

        #region Events
        /// <summary>
        /// Each event below stores its handlers in a private delegate field updated without locks:
        /// add and remove read the field, build the combined or reduced delegate, and swap it in
        /// with CompareExchange, retrying when another thread changed the field in between so no
        /// concurrent subscription is lost.
        /// </summary>
        private TimelineIdentityChanged TimelineIdentityChangedDelegate;

        [NonSerializedEvent]
        public event TimelineIdentityChanged TimelineIdentityChanged
        {
            add
            {
                bool success = false;
                TimelineIdentityChanged tmp = TimelineIdentityChangedDelegate;
                do
                {
                    tmp = TimelineIdentityChangedDelegate;
                    TimelineIdentityChanged newDelegate = (TimelineIdentityChanged)Delegate.Combine(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref TimelineIdentityChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }

            remove
            {
                bool success = false;
                TimelineIdentityChanged tmp = TimelineIdentityChangedDelegate;
                do
                {
                    tmp = TimelineIdentityChangedDelegate;
                    TimelineIdentityChanged newDelegate = (TimelineIdentityChanged)Delegate.Remove(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref TimelineIdentityChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }
        }
        /// <summary>
        /// Raised from OnTimelineChanged with a range that always ends at DateTime.MaxValue.
        /// </summary>
        private TimelineChanged TimelineChangedDelegate;
        [NonSerializedEvent]
        public event TimelineChanged TimelineChanged
        {
            add
            {
                bool success = false;
                TimelineChanged tmp = TimelineChangedDelegate;
                do
                {
                    tmp = TimelineChangedDelegate;
                    TimelineChanged newDelegate = (TimelineChanged)Delegate.Combine(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref TimelineChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }

            remove
            {
                bool success = false;
                TimelineChanged tmp = TimelineChangedDelegate;
                do
                {
                    tmp = TimelineChangedDelegate;
                    TimelineChanged newDelegate = (TimelineChanged)Delegate.Remove(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref TimelineChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }
        }
        private LastTimeChanged LastTimeChangedDelegate;
        [NonSerializedEvent]
        public event LastTimeChanged LastTimeChanged
        {
            add
            {
                bool success = false;
                LastTimeChanged tmp = LastTimeChangedDelegate;
                do
                {
                    tmp = LastTimeChangedDelegate;
                    LastTimeChanged newDelegate = (LastTimeChanged)Delegate.Combine(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref LastTimeChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }

            remove
            {
                bool success = false;
                LastTimeChanged tmp = LastTimeChangedDelegate;
                do
                {
                    tmp = LastTimeChangedDelegate;
                    LastTimeChanged newDelegate = (LastTimeChanged)Delegate.Remove(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref LastTimeChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }
        }
        private FirstTimeChanged FirstTimeChangedDelegate;
        [NonSerializedEvent]
        public event FirstTimeChanged FirstTimeChanged
        {
            add
            {
                bool success = false;
                FirstTimeChanged tmp = FirstTimeChangedDelegate;
                do
                {
                    tmp = FirstTimeChangedDelegate;
                    FirstTimeChanged newDelegate = (FirstTimeChanged)Delegate.Combine(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref FirstTimeChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }

            remove
            {
                bool success = false;
                FirstTimeChanged tmp = FirstTimeChangedDelegate;
                do
                {
                    tmp = FirstTimeChangedDelegate;
                    FirstTimeChanged newDelegate = (FirstTimeChanged)Delegate.Remove(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref FirstTimeChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }
        }
        /// <summary>
        /// Raised with StandardFields.All as the changed field, both for inner bar changes and for
        /// OnDataSourceChanged.
        /// </summary>
        private BarsInRangeChanged BarsInRangeChangedDelegate;
        [NonSerializedEvent]
        public event BarsInRangeChanged BarsInRangeChanged
        {
            add
            {
                bool success = false;
                BarsInRangeChanged tmp = BarsInRangeChangedDelegate;
                do
                {
                    tmp = BarsInRangeChangedDelegate;
                    BarsInRangeChanged newDelegate = (BarsInRangeChanged)Delegate.Combine(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref BarsInRangeChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }

            remove
            {
                bool success = false;
                BarsInRangeChanged tmp = BarsInRangeChangedDelegate;
                do
                {
                    tmp = BarsInRangeChangedDelegate;
                    BarsInRangeChanged newDelegate = (BarsInRangeChanged)Delegate.Remove(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref BarsInRangeChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }
        }
        private FieldsChanged FieldsChangedDelegate;
        [NonSerializedEvent]
        public event FieldsChanged FieldsChanged
        {
            add
            {
                bool success = false;
                FieldsChanged tmp = FieldsChangedDelegate;
                do
                {
                    tmp = FieldsChangedDelegate;
                    FieldsChanged newDelegate = (FieldsChanged)Delegate.Combine(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref FieldsChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }

            remove
            {
                bool success = false;
                FieldsChanged tmp = FieldsChangedDelegate;
                do
                {
                    tmp = FieldsChangedDelegate;
                    FieldsChanged newDelegate = (FieldsChanged)Delegate.Remove(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref FieldsChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }
        }


        /// <summary>
        /// Raised from OnInnerStatusChanged; StatusCode and StatusDescription read through to the
        /// inner series, so listeners see the inner status.
        /// </summary>
        private StatusChanged StatusChangedDelegate;
        [NonSerializedEvent]
        public event StatusChanged StatusChangedEvent
        {
            add
            {
                bool success = false;
                StatusChanged tmp = StatusChangedDelegate;
                do
                {
                    tmp = StatusChangedDelegate;
                    StatusChanged newDelegate = (StatusChanged)Delegate.Combine(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref StatusChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }

            remove
            {
                bool success = false;
                StatusChanged tmp = StatusChangedDelegate;
                do
                {
                    tmp = StatusChangedDelegate;
                    StatusChanged newDelegate = (StatusChanged)Delegate.Remove(tmp, value);
                    success = System.Threading.Interlocked.CompareExchange(ref StatusChangedDelegate, newDelegate, tmp) == tmp;
                } while (!success);
            }
        }
        #endregion
    }

    /// <summary>
    /// Moves through the inner series with its own inner iterator and reads double values from the
    /// cache shared through the source, keeping myCachePosition as the index in that cache that
    /// matches the inner position.
    /// </summary>
    internal class CachingTimeSeriesIterator : TimeSeriesIterator
    {
        private readonly TimeSeriesIterator myInner;
        private TimeSeriesCache myCache;
        /// <summary>
        /// Stays in step with the inner iterator through Increment and Decrement and is recomputed
        /// from Time whenever EnsureCacheIsOk fetches the cache again.
        /// </summary>
        private int myCachePosition;

        private readonly CachingTimeSeriesIteratorSource myDataSource;

        public CachingTimeSeriesIterator(TimeSeriesIterator inner, CachingTimeSeriesIteratorSource dataSource)
        {
            myInner = inner;
            myDataSource = dataSource;
        }

        /// <summary>
        /// When a cache is attached and the position has reached its end, the cache is expanded
        /// before the position advances, so the next read can find the new bar.
        /// </summary>
        public bool Increment()
        {
            bool result = myInner.Increment();
            if (result && myCache != null)
            {
                if (myCachePosition == myCache.Size)
                    myCache.Expand();
                ++myCachePosition;
            }

            return result;
        }

        /// <summary>
        /// The position moves back even with no cache; a negative result makes EnsureCacheIsOk look
        /// the cache up again.
        /// </summary>
        public bool Decrement()
        {
            bool result = myInner.Decrement();
            if (result)
            {
                --myCachePosition;
            }

            return result;
        }

        public bool IsAtHead()
        {
            return myInner.IsAtHead();
        }

        public DateTime Time
        {
            get
            {
                return myInner.Time;
            }
        }

        /// <summary>
        /// Only double values are cached, so the other read methods throw NotSupportedException.
        /// </summary>
        public object ReadField(TimeSeriesField field)
        {
            throw new NotSupportedException();
        }
        public int ReadIntField(TimeSeriesField field)
        {
            throw new NotSupportedException();
        }

        public long ReadLongField(TimeSeriesField field)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads within the cache's range come from the cache; a position outside it, or any
        /// exception from the cache read, drops the local cache and reads the value from a study
        /// iterator freshly created at the inner position.
        /// </summary>
        public double ReadDoubleField(TimeSeriesField field)
        {
            EnsureCacheIsOk();
            double result;
            if (myCachePosition >= 0 && myCachePosition < myCache.Size)
            {
                try
                {
                    result = myCache.ReadDoubleField(myCachePosition, field);
                }
                catch (Exception)
                {
                    // RecreateStudyIterator also marks the shared cache's iterators invalid, so
                    // the next GetCacheFor rebases them.
                    myCache = null;
                    result = myDataSource.RecreateStudyIterator(myInner).ReadDoubleField(field);
                }
            }
            else
            {
                myCache = null;
                return myDataSource.RecreateStudyIterator(myInner).ReadDoubleField(field);
            }
            
            return result;
        }

        /// <summary>
        /// The copy gets its own inner iterator but shares the cache object and starts at the same
        /// position.
        /// </summary>
        public TimeSeriesIterator MakeCopy()
        {
            return new CachingTimeSeriesIterator(this);
        }

        /// <summary>
        /// Gets the cache ready for the current position. When the position lies past the cache's
        /// end, the cache is expanded until it reaches the position or an expansion returns false.
        /// When the position is already inside the cache, the loop does not run, expanded stays
        /// false, and the cache is fetched again below.
        /// </summary>
        private void EnsureCacheIsOk()
        {
            bool expanded = false;
            if (myCache != null && myCachePosition >= 0)
                while (myCachePosition >= myCache.Size)
                {
                    expanded = myCache.Expand();
                    if (!expanded) break;
                }

            // Only a successful expansion returns early; a null cache, a negative position, a
            // position already in range or a failed expansion all fall through to a fresh lookup.
            if (expanded)
                return;

            // The cache for the current time is fetched and grown until its last time reaches
            // Time, e.g. a cache ending at 10:01 is expanded once for an iterator at 10:02.
            myCache = myDataSource.GetCacheFor(Time);
            while (myCache.GetTimeAt(myCache.Size - 1) < Time)
                myCache.Expand();

            // Binary search by time; with strictly increasing cache times this finds the single
            // index holding Time.
            myCachePosition = myCache.GetTimeIndex(Time);
        }

        /// <summary>
        /// Used only by MakeCopy; copying the inner iterator keeps the two iterators' positions
        /// independent while the cache is shared.
        /// </summary>
        private CachingTimeSeriesIterator(CachingTimeSeriesIterator other)
        {
            myInner = other.myInner.MakeCopy();
            myCache = other.myCache;
            myCachePosition = other.myCachePosition;
            myDataSource = other.myDataSource;
        }
    }
    /// <summary>
    /// Gives a study class its short and long names; AllowMultiple is false, so a class carries at
    /// most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class StudyNameAttribute : Attribute
    {
        public readonly string ShortName;
        public readonly string LongName;

        public StudyNameAttribute(string shortName, string longName)
        {
            this.ShortName = shortName;
            this.LongName = longName;
        }
    }
    /// <summary>
    /// Marker with no data, allowed only on fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HelpsIdentifyStudyAttribute : Attribute
    {
        public HelpsIdentifyStudyAttribute()
        {
        }
    }

    /// <summary>
    /// Holds a default for a field as an untyped object; nothing in this class checks its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DefaultValueAttribute : Attribute
    {
        public readonly object Value;

        public DefaultValueAttribute(object val)
        {
            this.Value = val;
        }
    }

    /// <summary>
    /// Holds lower and upper bounds for a field as untyped objects; no check here relates them to
    /// each other or to the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValidRangeAttribute : Attribute
    {
        public readonly object Min;
        public readonly object Max;

        public ValidRangeAttribute(object min, object max)
        {
            Min = min;
            Max = max;
        }
    }
    /// <summary>
    /// Marks encoded strings with a fixed prefix, so encoded and plain strings can be told apart.
    /// </summary>
    public class StudyCodeObfuscator
    {
        private const string OBFUSCATION_PREFIX = "1212967710130";

        /// <summary>
        /// Null and empty strings count as not encoded.
        /// </summary>
        public static bool IsEncoded(string s)
        {
            if (s == null || s.Length == 0)
                return false;

            return s.StartsWith(OBFUSCATION_PREFIX);
        }

        public static string Encode(string s)
        {
            return OBFUSCATION_PREFIX + StringObfuscator.Obfuscate(s);
        }

        public static string Decode(string s)
        {
            // Strips the prefix before reversing the encoding; a string without the prefix is
            // returned unchanged, so Decode can be called on plain text too.
            if (IsEncoded(s))
                return StringObfuscator.Unobfuscate(s.Substring(OBFUSCATION_PREFIX.Length));
            else
                return s;
        }
    }
    /// <summary>
    /// A dynamically growing vector of double precision floating point numbers
    /// </summary>
    internal class DoubleVector
    {
        /// <summary>
        /// Starts with room for 100 values and only ever grows.
        /// </summary>
        private double[] myData = new double[100];
        private int mySize = 0;

        /// <summary>
        /// Adds a new floating point number to the container
        /// </summary>
        public void Add(double d)
        {
            // Capacity doubles when full: the 101st Add grows the array from 100 to 200 slots and
            // copies the first 100 values across.
            if (mySize == myData.Length)
            {
                double[] newData = new double[myData.Length * 2];
                Array.Copy(myData, newData, mySize);
                myData = newData;
            }
            myData[mySize++] = d;
        }

        /// <summary>
        /// Returns the number of values in the vector
        /// </summary>
        public int Size
        {
            get { return mySize; }
        }

        /// <summary>
        /// Erases the latter part of the vector 
        /// </summary>
        public void Truncate(int newSize)
        {
            // Only lowers the logical size; the array keeps its capacity and later Adds overwrite
            // the slots past the new size. Growing through Truncate is rejected by the check.
            Param.Check(newSize <= mySize);
            mySize = newSize;
        }

        /// <summary>
        /// Returns the floating point number at the given index
        /// </summary>
        public double this[int index]
        {
            // Indexes at or past Size are refused even though the array may still hold old values
            // there.
            get { Param.Check(0 <= index && index < mySize); return myData[index]; }
        }
    }

    /// <summary>
    /// A dynamically growing vector of DateTime objects
    /// </summary>
    internal class TimeVector
    {
        /// <summary>
        /// Starts with room for 100 times and doubles when full, as DoubleVector does.
        /// </summary>
        private DateTime[] myData = new DateTime[100];
        private int mySize = 0;

        /// <summary>
        /// Adds a new DateTime object to the container. The time object must 
        /// be larger than all other objects in the container
        /// </summary>
        public void Add(DateTime d)
        {
            if (mySize == myData.Length)
            {
                DateTime[] newData = new DateTime[myData.Length * 2];
                Array.Copy(myData, newData, mySize);
                myData = newData;
            }
            // Keeps the times strictly increasing, which GetTimeIndex's binary search relies on;
            // equal times are refused as well, so no time appears twice.
            if (mySize != 0)
                Param.Check(myData[mySize - 1] < d);
            myData[mySize++] = d;
        }

        /// <summary>
        /// Returns true if the given time is larger than all the times already in the container
        /// </summary>
        public bool IsSafeToAdd(DateTime d)
        {
            // Lets a caller test the ordering rule that Add checks before calling it.
            return mySize == 0 || myData[mySize - 1] < d;
        }

        /// <summary>
        /// Returns the number of DateTime objects in the container 
        /// </summary>
        public int Size
        {
            get { return mySize; }
        }

        /// <summary>
        /// Truncates the container 
        /// </summary>
        public void Truncate(int newSize)
        {
            Param.Check(newSize <= mySize);
            mySize = newSize;
        }

        /// <summary>
        /// Returns the DateTime object at the given index 
        /// </summary>
        public DateTime this[int index]
        {
            get { Param.Check(0 <= index && index < mySize); return myData[index]; }
        }

        /// <summary>
        /// Performs a binary search for the given DateTime object and returns any index in the vector
        /// where identical elements can be found (possibly larger, possibly smaller), or a negative
        /// number if not even one element was found.
        /// </summary>
        public int GetTimeIndex(DateTime t)
        {
            // Searches only the first Size entries. When t is missing, Array.BinarySearch returns
            // the bitwise complement of the insertion index: for 10:00, 10:01 and 10:03, searching
            // 10:02 gives ~2, which is -3.
            return Array.BinarySearch(myData, 0, mySize, t);
        }
    }
}
