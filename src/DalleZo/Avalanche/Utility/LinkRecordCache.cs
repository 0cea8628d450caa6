/*
 * Hands out analytics records per symbol through one shared instance, and pairs each record it
 * returns with a shared, reference-counted ValueInfo. Non-snapshot analytics proxies are cached in
 * a nested table keyed by symbol, then analytics name, then parameters. Repeated requests
 * therefore reuse one proxy and raise its count instead of asking RecordAnalyticsManager again.
 * Each successful GetRecord or GetBaseRecord call is meant to be balanced by one ReleaseRecord,
 * which drops both the info reference and the record reference.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.Utility
{
    internal class LinkRecordCache
    {
        /// <summary>
        /// Holds non-snapshot analytics proxies only; snapshot proxies and base records never enter
        /// it.
        /// </summary>
        private LinkRecordBySymbolNameCache myCache = new LinkRecordBySymbolNameCache();
        private ValueInfoCache myInfoCache = new ValueInfoCache();

        private static LinkRecordCache myInstance;

        #region Accessors

        /// <summary>
        /// Created on first access and shared by every later caller.
        /// </summary>
        public static LinkRecordCache Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new LinkRecordCache();

                return myInstance;
            }
        }

        #endregion

        #region Interface

        public Record GetRecord(
            string signature,
            bool isSnapshot)
        {
            // Splits the signature into symbol, analytics name and parameters; an unparsable
            // signature returns null before either cache is touched.
            AnalyticsSignatureParser parser =
                new AnalyticsSignatureParser(signature);

            string symbolName;
            string analyticsName;
            string[] analyticsParams;

            if (parser.ExtractRecordSignature(
                out symbolName,
                out analyticsName,
                out analyticsParams) == false)
                return null;

            return GetRecord(
                symbolName, isSnapshot, analyticsName, analyticsParams);
        }

        public Record GetRecord(
            string symbolName,
            bool isSnapshot,
            string analyticsName,
            string[] analyticsParams)
        {
            // Snapshot proxies are requested fresh on every call and are not cached, but their
            // ValueInfo is still created or counted.
            if (isSnapshot == true)
            {
                AnalyticsRecordProxy snapshotRec =
                    RecordAnalyticsManager.Instance.
                    GetAnalyticsRecordProxyFor(
                    new SymbolName(symbolName),
                    true,
                    analyticsName,
                    analyticsParams);

                myInfoCache.Create(snapshotRec);
                return snapshotRec;
            }

            AnalyticsRecordProxy rec =
                myCache.FindRecord(
                symbolName,
                analyticsName,
                analyticsParams);

            // On a miss the new proxy is stored; on a hit its count is raised, so one release per
            // GetRecord call keeps the count balanced.
            if (rec == null)
            {
                rec = RecordAnalyticsManager.Instance.
                    GetAnalyticsRecordProxyFor(
                    new SymbolName(symbolName),
                    false,
                    analyticsName,
                    analyticsParams);

                myCache.AddRecord(rec);
            }
            else
            {
                myCache.ReuseRecord(rec);
            }

            myInfoCache.Create(rec);
            return rec;
        }

        public Record GetBaseRecord(
            string symbolName,
            bool isSnapshot)
        {
            // Base records bypass the proxy cache entirely and only take part in the info cache.
            Record rec = RecordAnalyticsManager.Instance.
                GetBaseRecordFor(
                new SymbolName(symbolName),
                isSnapshot);

            myInfoCache.Create(rec);
            return rec;
        }

        public bool ReleaseRecord(
            Record record)
        {
            // The info reference is dropped first, for any kind of record; proxies are then
            // released through the cache, and other records are decremented directly.
            myInfoCache.Release(record);

            AnalyticsRecordProxy proxy =
                record as AnalyticsRecordProxy;

            if (proxy != null)
                return myCache.ReleaseRecord(proxy);

            record.DecrementRefCount();
            return true;
        }

        /// <summary>
        /// Returns null when no info has been created for this record's symbol and snapshot kind.
        /// </summary>
        public ValueInfo FindRecordInfo(Record record)
        {
            return myInfoCache.Find(record);
        }

        public void CreateRecordInfo(Record record)
        {
            myInfoCache.Create(record);
        }

        public void ReleaseRecordInfo(Record record)
        {
            myInfoCache.Release(record);
        }

        #endregion
    }
}
