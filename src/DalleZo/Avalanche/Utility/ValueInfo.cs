/*
 * Keeps the reference-counted caches behind LinkRecordCache. Analytics proxies sit in a
 * three-level tree: a dictionary keyed by upper-cased symbol name holds dictionaries keyed by
 * upper-cased analytics name, and these hold lists of proxies matched by parameters. Each level
 * drops its entry once it empties. ValueInfo bundles the format definition, ergonomic name and
 * time zone offset for one symbol, listens for changes on all three and raises one combined event.
 * ValueInfoCache shares one ValueInfo per upper-cased symbol, in separate tables for snapshot and
 * live records, creating it on first use and removing it on the last release.
 */
using System;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.Utility
{
    /// <summary>
    /// Holds the proxies that share one symbol and analytics name, so they differ only by
    /// parameters.
    /// </summary>
    class LinkRecordByAnalyticsParamsCache : System.Collections.CollectionBase
    {
        public AnalyticsRecordProxy FindRecord(
            string[] analyticsParams)
        {
            AnalyticsRecordProxy r;

            // Linear scan that returns the first matching proxy; an empty list or no match gives
            // null.
            foreach (object o in List)
            {
                r = o as AnalyticsRecordProxy;
                if (r.IsEqualSignature(r.RecordAnalyticsName, analyticsParams))
                    return r;
            }

            return null;
        }

        public bool ReuseRecord(
            AnalyticsRecordProxy rec)
        {
            // Param.Check flags a proxy not held here, and the test below still returns false in
            // that case, so only held proxies get their count raised.
            Param.Check(List.Contains(rec));

            if (List.Contains(rec) == false)
                return false;

            rec.IncrementRefCount();

            return true;
        }

        public bool AddRecord(
            AnalyticsRecordProxy rec)
        {
            Param.Check(List.Contains(rec) == false);

            if (List.Contains(rec))
                return false;

            List.Add(rec);

            return true;
        }

        public bool ReleaseRecord(
            AnalyticsRecordProxy rec)
        {
            Param.Check(List.Contains(rec));

            if (List.Contains(rec) == false)
                return false;

            // The entry leaves the list on the release that takes its count to zero: a count of 2
            // stays listed and falls to 1, while a count of 1 is removed and falls to 0.
            if (rec.RefCount == 1)
                List.Remove(rec);

            rec.DecrementRefCount();

            return true;
        }
    }

    /// <summary>
    /// Groups parameter lists by analytics name; keys are upper-cased, so name lookups ignore case.
    /// </summary>
    class LinkRecordByAnalyticsNameCache :
        System.Collections.DictionaryBase
    {
        public AnalyticsRecordProxy FindRecord(
            string analyticsName,
            string[] analyticsParams)
        {
            LinkRecordByAnalyticsParamsCache cache =
                FindCache(analyticsName);

            if (cache == null)
                return null;

            return cache.FindRecord(analyticsParams);
        }

        public bool ReuseRecord(
            AnalyticsRecordProxy rec)
        {
            LinkRecordByAnalyticsParamsCache cache =
                FindCache(rec.RecordAnalyticsName);

            if (cache == null)
                return false;

            return cache.ReuseRecord(rec);
        }

        public bool AddRecord(
            AnalyticsRecordProxy rec)
        {
            LinkRecordByAnalyticsParamsCache cache =
                FindCache(rec.RecordAnalyticsName);

            // The bucket for an analytics name is created with its first proxy.
            if (cache == null)
            {
                cache = new LinkRecordByAnalyticsParamsCache();

                Dictionary.Add(
                    rec.RecordAnalyticsName.ToUpper(),
                    cache);
            }

            return cache.AddRecord(rec);
        }

        public bool ReleaseRecord(
            AnalyticsRecordProxy rec)
        {
            string key = rec.RecordAnalyticsName;

            LinkRecordByAnalyticsParamsCache cache =
                FindCache(key);

            Param.Check(cache != null);

            if (cache == null)
                return false;

            bool result = cache.ReleaseRecord(rec);

            // Once the last proxy has left, the bucket is removed so no empty entries linger; the
            // key is upper-cased to match how it was stored.
            if (result == true && cache.Count == 0)
                Dictionary.Remove(key.ToUpper());

            return result;
        }

        private LinkRecordByAnalyticsParamsCache FindCache(
            string analyticsName)
        {
            // DictionaryBase is backed by a Hashtable, whose indexer yields null for a missing
            // key, so callers test the result for null.
            return this.Dictionary[analyticsName.ToUpper()] as
                LinkRecordByAnalyticsParamsCache;
        }
    }

    /// <summary>
    /// Top level of the tree, keyed by the upper-cased text of the proxy's SymbolName.
    /// </summary>
    class LinkRecordBySymbolNameCache :
        System.Collections.DictionaryBase
    {
        public AnalyticsRecordProxy FindRecord(
            string symbolName,
            string analyticsName,
            string[] analyticsParams)
        {
            LinkRecordByAnalyticsNameCache cache =
                FindCache(symbolName);

            if (cache == null)
                return null;

            return cache.FindRecord(analyticsName, analyticsParams);
        }

        public bool ReuseRecord(
            AnalyticsRecordProxy rec)
        {
            LinkRecordByAnalyticsNameCache cache =
                FindCache(rec.SymbolName.ToString());

            if (cache == null)
                return false;

            return cache.ReuseRecord(rec);
        }

        public bool AddRecord(
            AnalyticsRecordProxy rec)
        {
            LinkRecordByAnalyticsNameCache cache =
                FindCache(rec.SymbolName.ToString());

            if (cache == null)
            {
                cache = new LinkRecordByAnalyticsNameCache();

                Dictionary.Add(
                    rec.SymbolName.ToString().ToUpper(),
                    cache);
            }

            return cache.AddRecord(rec);
        }

        public bool ReleaseRecord(
            AnalyticsRecordProxy rec)
        {
            string key = rec.SymbolName.ToString();

            LinkRecordByAnalyticsNameCache cache =
                FindCache(key);

            Param.Check(cache != null);

            if (cache == null)
                return false;

            bool result = cache.ReleaseRecord(rec);

            // As in the level below, the symbol entry goes away once its last analytics-name
            // bucket is gone.
            if (result == true && cache.Count == 0)
                Dictionary.Remove(key.ToUpper());

            return result;
        }

        private LinkRecordByAnalyticsNameCache FindCache(
            string symbolName)
        {
            return this.Dictionary[symbolName.ToUpper()] as
                LinkRecordByAnalyticsNameCache;
        }
    }

    /// <summary>
    /// Per-symbol bundle of the format definition, ergonomic name and time zone offset; dispose
    /// releases what Init acquired.
    /// </summary>
    internal class ValueInfo : RefCountedImpl, IValueInfo
    {
        public ValueInfo(string symbolNameStr, bool isSnapshot)
        {
            myIsSnapshot = isSnapshot;
            myLocalKit = null;
            // Upper-cased here just as ValueInfoCache upper-cases its keys.
            Init(symbolNameStr.ToUpper());
        }

        public ValueInfo(string symbolNameStr, Kit localKit)
        {
            myIsSnapshot = false;
            myLocalKit = localKit;
            Init(symbolNameStr.ToUpper());
        }

        #region RefCountedImpl

        protected override void dispose()
        {
            Deinit();
        }

        #endregion

        private void Init(string symbolNameStr)
        {
            SymbolName sn = new SymbolName(symbolNameStr);

            // With a local kit, the three values come from that kit without a snapshot flag;
            // otherwise they come from the manager's base kit with the snapshot flag passed
            // through.
            if (myLocalKit != null)
            {
                SymbolInfoFacet f = myLocalKit as SymbolInfoFacet;
                myFormatDefinition = f.GetFormatDefFor(sn);
                myErgonomicName = f.GetErgonomicNameFor(sn);
                myTimeZoneOffset = f.GetTimeZoneOffsetFor(sn);
            }
            else
            {
                SymbolInfoFacet f =
                    RecordAnalyticsManager.Instance.BaseKit as
                    SymbolInfoFacet;

                myFormatDefinition = f.GetFormatDefFor(sn, myIsSnapshot);
                myErgonomicName = f.GetErgonomicNameFor(sn, myIsSnapshot);
                myTimeZoneOffset = f.GetTimeZoneOffsetFor(sn, myIsSnapshot);
            }

            // Each subscription made here is removed again in Deinit.
            myFormatDefinition.FormatDefChanged +=
                new FormatDefChanged(OnFormatDefChanged);

            myErgonomicName.ErgonomicNameChanged +=
                new ErgonomicNameChanged(OnErgonomicNameChanged);

            myTimeZoneOffset.TimeZoneOffsetChanged +=
                new TimeZoneOffsetChanged(OnTimeZoneOffsetChanged);
        }

        private void Deinit()
        {
            // Removing a newly built delegate works because delegates compare equal when target
            // and method match.
            myFormatDefinition.FormatDefChanged -=
                new FormatDefChanged(OnFormatDefChanged);

            myErgonomicName.ErgonomicNameChanged -=
                new ErgonomicNameChanged(OnErgonomicNameChanged);

            myTimeZoneOffset.TimeZoneOffsetChanged -=
                new TimeZoneOffsetChanged(OnTimeZoneOffsetChanged);

            // After unsubscribing, this object's references on the three members are released.
            myFormatDefinition.DecrementRefCount();
            myErgonomicName.DecrementRefCount();
            myTimeZoneOffset.DecrementRefCount();
        }

        private void OnFormatDefChanged(LiveFormatDef liveFormatDef)
        {
            OnAnythingChanged();
        }

        private void OnErgonomicNameChanged(ErgonomicName ergonomicName)
        {
            OnAnythingChanged();
        }

        private void OnTimeZoneOffsetChanged(TimeZoneOffset timeZoneOffset)
        {
            OnAnythingChanged();
        }

        #region IValueInfo

        public ErgonomicName ErgonomicName
        {
            get { return myErgonomicName; }
        }

        public LiveFormatDef LiveFormatDef
        {
            get { return myFormatDefinition; }
        }

        public TimeZoneOffset TimeZoneOffset
        {
            get { return myTimeZoneOffset; }
        }

        public event ValueInfoChangedHandler ValueInfoChangedEvent
        {
            // Lock-free add: combines the handler with the current list and publishes it through
            // CompareExchange, retrying if another thread replaced myChanged between the read and
            // the exchange.
            add
            {
                ValueInfoChangedHandler oldValue;
                ValueInfoChangedHandler newValue = myChanged;

                do
                {
                    oldValue = newValue;
                    ValueInfoChangedHandler handler =
                        (ValueInfoChangedHandler) Delegate.Combine(
                        oldValue, value);

                    newValue = System.Threading.Interlocked.CompareExchange(
                        ref myChanged, handler, oldValue);
                }
                while (newValue != oldValue);
            }
            // Same retry loop as add, using Delegate.Remove to take the handler out.
            remove
            {
                ValueInfoChangedHandler oldValue;
                ValueInfoChangedHandler newValue = myChanged;

                do
                {
                    oldValue = newValue;
                    ValueInfoChangedHandler handler =
                        (ValueInfoChangedHandler) Delegate.Remove(
                        oldValue, value);

                    newValue = System.Threading.Interlocked.CompareExchange(
                        ref myChanged, handler, oldValue);
                }
                while (newValue != oldValue);
            }
        }

        public bool IsSnapshot
        {
            get
            {
                return myIsSnapshot;
            }
            set
            {
                // Nothing happens when the value is unchanged; otherwise the flag is pushed to all
                // three members so they switch mode together.
                if (value == myIsSnapshot)
                    return;

                myIsSnapshot = value;
                myFormatDefinition.IsSnapshot = value;
                myErgonomicName.IsSnapshot = value;
                myTimeZoneOffset.IsSnapshot = value;
            }
        }

        public void Refresh()
        {
            // Only snapshot-mode info is refreshed on demand; live info updates through its change
            // events.
            if (myIsSnapshot == true)
            {
                myFormatDefinition.Refresh();
                myErgonomicName.Refresh();
                myTimeZoneOffset.Refresh();
            }
        }

        #endregion

        /// <summary>
        /// All three change events end up here and raise ValueInfoChangedEvent, passing this
        /// object.
        /// </summary>
        private void OnAnythingChanged()
        {
            if (myChanged != null)
                myChanged(this);
        }

        private ValueInfoChangedHandler myChanged;
        private ErgonomicName myErgonomicName;
        private LiveFormatDef myFormatDefinition;
        private TimeZoneOffset myTimeZoneOffset;
        private bool myIsSnapshot;
        private Kit myLocalKit;
    }

    /// <summary>
    /// Shares one ValueInfo per symbol and snapshot kind, counting how many records use it.
    /// </summary>
    class ValueInfoCache
    {
        private System.Collections.Hashtable myCache =
            new System.Collections.Hashtable();
        private System.Collections.Hashtable mySnapshotCache =
            new System.Collections.Hashtable();

        public ValueInfo Create(Record r)
        {
            string symbName = GetSymbolName(r);
            ValueInfo vi;

            // Snapshot and live infos for the same symbol are separate objects: a snapshot record
            // and a live record on one symbol get two different ValueInfos.
            if (r.IsSnapshot == true)
            {
                vi = mySnapshotCache[symbName] as ValueInfo;

                // The first request constructs the info; later requests raise the count of the
                // shared one.
                if (vi == null)
                {
                    vi = new ValueInfo(symbName, true);
                    mySnapshotCache.Add(symbName, vi);
                }
                else
                {
                    vi.IncrementRefCount();
                }

                return vi;
            }

            vi = myCache[symbName] as ValueInfo;

            if (vi == null)
            {
                vi = new ValueInfo(symbName, false);
                myCache.Add(symbName, vi);
            }
            else
            {
                vi.IncrementRefCount();
            }

            return vi;
        }

        public void Release(Record r)
        {
            string symbName = GetSymbolName(r);
            ValueInfo vi;

            if (r.IsSnapshot == true)
            {
                vi = mySnapshotCache[symbName] as ValueInfo;

                // Releasing a symbol that has no info is silently ignored.
                if (vi == null)
                    return;

                // Same rule as for proxies: the entry is removed on the release that takes the
                // count from 1 to 0.
                if (vi.RefCount == 1)
                    mySnapshotCache.Remove(symbName);

                vi.DecrementRefCount();
                return;
            }

            vi = myCache[symbName] as ValueInfo;

            if (vi == null)
                return;

            if (vi.RefCount == 1)
                myCache.Remove(symbName);

            vi.DecrementRefCount();
        }

        public ValueInfo Find(Record r)
        {
            string symbName = GetSymbolName(r);
            ValueInfo vi;

            if (r.IsSnapshot == true)
            {
                vi = mySnapshotCache[symbName] as ValueInfo;
                return vi;
            }

            vi = myCache[symbName] as ValueInfo;
            return vi;
        }

        private string GetSymbolName(Record r)
        {
            // The key comes from the record's SYMBOL field, upper-cased, so lookups ignore case.
            return r.ReadField(StandardRecordFields.SYMBOL).ToString().ToUpper();
        }
    }
}
