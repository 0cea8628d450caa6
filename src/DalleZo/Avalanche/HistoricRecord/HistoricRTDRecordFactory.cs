namespace DalleZo.Avalanche.HistoricRecord {
using System;
using System.Collections.Generic;
using System.Globalization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

    /**-------------------------------------------------------------------------------------
     * HistoricRTDRecordFactory
     * ---------------------------------------------------------------------------------------
     * Because we want to avoid the creation of multiple historic RTD Records for the same parameters,
     * we created this factory object.
     * When a request for an historic Record is made, the class checks if a Record with the 
     * same parameters exists in the Cache, and if it does, it returns the Record stored in the cache.
     * if it does not exist in the cache, a new object is created, serving the RTD request.
     * -------------------------------------------------------------------------------------*/
    public class HistoricRTDRecordFactory {
        private static HistoricRTDRecordFactory ourFactory;
        private Kit myKit;
        public static void Initialize(Kit kit) {
            ourFactory = new HistoricRTDRecordFactory(kit);
        }
        /// <summary>
        /// Keeps an existing factory and its cache; Initialize, by contrast, always replaces it
        /// with an empty one.
        /// </summary>
        public static void InitializeIfNeeded(Kit kit) {
            if (ourFactory == null) {
                Initialize(kit);
            }
        }
        public static HistoricRTDRecordFactory Instance {
            get { return ourFactory; }
        }
        // Dictionary of Records.
        private Dictionary<string, Record> myHistoricRecords = new Dictionary<string, Record>();
        //----------------------------------------------------------------------------------------------------------------------------
        private HistoricRTDRecordFactory(Kit kit) {
            this.myKit = kit;
        }

        /*---------------------------------------------------------------------
         * GetHistoricRecordFor() - returns an HistoricRecord.
         * It can return a new HistoricRecord object, based on the parameters that were just passed in,
         * OR it can return an existing Record object that was already requested earlier, and may still be active,
         * thus serving other subscribers to the object
         * ---------------------------------------------------------------------*/
        public Record GetHistoricRecordFor(SymbolName symbol, Aggregation ag, EFillOption fillOpt, DayOfWeekMask dowMask, TimeOfDayRange tr, DateTime forWhen, int index) {
            // Daily data with a fill option and no mask falls back to the shared Monday..Friday
            // mask, so the key and the record both see the workday set instead of null.
            if (ag.AggregationType == AggregationType.Daily && dowMask == null && fillOpt != EFillOption.None)
                dowMask = DayOfWeekMask.WORKDAYS;
            // building the key.
            // NOTE: make sure it is constructed in a way that will insure that every new request will yield a different key.
            String key = symbol.Decoded.Trim().ToUpper(CultureInfo.InvariantCulture) + "_" + (Value.IsDefined(forWhen) ? forWhen.Ticks.ToString() : "") + "_" + ag.ToString() + "_" + (tr != null ? tr.ToString() + (tr.IsUTC ? "U" : "L") + "_" : "") + index + "_" + fillOpt + "_" + (dowMask != null ? dowMask.ToString_Digits() : "");
            Record h;
            // If a HistoricRecord for that key already exists, return that instead of creating a new one with the same parameters
            if (myHistoricRecords.ContainsKey(key)) {
                // The same key returns the cached record with its reference count raised, so each
                // caller must release it separately before it goes away.
                h = myHistoricRecords[key];
                h.IncrementRefCount();
                return h;
            }
            // The key is handed to the record so that, on disposal, it can report back through
            // OnHistoricRecordDisposed and remove exactly this entry.
            HistoricRTDRecord hr = new HistoricRTDRecord(myKit, symbol, fillOpt, dowMask, forWhen, ag, tr, index, key);
            myHistoricRecords.Add(key, hr);
            return hr;
        }

        /*-----------------------------------------------
         * OnHistoricRecordDisposed
         * delete the entry from myHistoricRecords
         * -----------------------------------------------*/
        internal void OnHistoricRecordDisposed(string key) {
            // Removing a key that is absent does nothing, so a repeated dispose notification is
            // harmless.
            myHistoricRecords.Remove(key);
        }
    }
}
