/*
 * Keeps one OSTimeSeriesReader per symbol, created lazily on first use. Callers get a symbol-keyed
 * front end for readiness checks and field reads, and each one forwards to that symbol's reader.
 * Each created reader has its Changed event relayed through this class's Changed event and is
 * registered in a composite data inspection, whose removals and change notifications are relayed
 * through DataInspectionChanged. Reader creation and disposal are announced through their own
 * events. Clearing, disposing or changing Aggregation tears readers down, so the next query builds
 * a fresh reader with the current aggregation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;
using DataInspection;

namespace DalleZo.Avalanche.OptionSource
    {
    class OSTimeSeriesMultiReader : IDisposable, IDataInspection
        {
        public delegate void ChangedHandler(OSTimeSeriesReader source, bool isLastBarUpdateOnly);
        public delegate void TimeSeriesReaderCreatedHandler(OSTimeSeriesReader reader);
        public delegate void TimeSeriesReaderDisposedHandler(OSTimeSeriesReader reader);
        ChangedHandler myChangedHandler;
        TimeSeriesReaderCreatedHandler myReaderCreatedHandler;
        TimeSeriesReaderDisposedHandler myReaderDisposedHandler;
        Kit myKit;
        bool myInitRecord;
        /// <summary>
        /// Symbols whose readers survive Clear(true); the list is public and is read at clear time,
        /// so its content at that moment decides which readers are kept.
        /// </summary>
        public List<string> LastBarSymbols = new List<string>();
        /// <summary>
        /// Symbol to reader map; FindOrCreate is the only place that adds to it, while Clear and
        /// DisposeSymbol remove from it.
        /// </summary>
        Dictionary<string, OSTimeSeriesReader> myReaders = new Dictionary<string, OSTimeSeriesReader>();
        /// <summary>
        /// Aggregation handed to each reader when it is created; assigning it through the property
        /// clears all readers.
        /// </summary>
        Aggregation myAggregation = Aggregation.Daily;
        /// <summary>
        /// Holds one inspection entry per reader, keyed by symbol; its own change events are
        /// handled in myDataInspection_DataInspectionChanged.
        /// </summary>
        CompositeDataInspectionImpl myDataInspection = new CompositeDataInspectionImpl();
        DataInspectionChanged myDataInspectionChangedHandler;


        public OSTimeSeriesMultiReader(Kit kit, bool initRecord)
            {
            myKit = kit;
            myInitRecord = initRecord;
            myDataInspection.DataInspectionChanged += new DataInspectionChanged(myDataInspection_DataInspectionChanged);
            }

        /// <summary>
        /// Scans the batch for removed providers and removes the matching entries from the
        /// composite, then passes the original batch on to DataInspectionChanged subscribers.
        /// </summary>
        private void myDataInspection_DataInspectionChanged(IDataInspection sender, IList<ChangeEventData> eventData)
        {
            var removedReaders = new HashSet<string>();
            foreach (ChangeEventData data in eventData)
            {
                if (data.ChangeType == ChangeType.Removed && data.ChangeTarget == ChangeTarget.Provider)
                {
                    if (data.TargetProvider is OSTimeSeriesReader)
                    {
                        myDataInspection.Remove((data.TargetProvider as OSTimeSeriesReader), false);
                    }
                    else
                        if ((data.TargetProvider is TimeSeriesDataProvider))
                    {
                        // The symbol is the part of the key before ".TimeSeries", so key
                        // "ABC.TimeSeries" yields "ABC"; the key must contain that text, because
                        // IndexOf returns -1 otherwise and Substring then throws.
                        removedReaders.Add(data.Key.Substring(0, data.Key.IndexOf(".TimeSeries")));
                    }
                }
            }

            // Symbols are gathered in a set first, so a symbol named by several removed providers
            // is removed only once.
            foreach (var symbol in removedReaders)
            {
                myDataInspection.Remove(symbol, false);
            }
            


            // Subscribers receive the whole batch, including the entries handled above.
            if (myDataInspectionChangedHandler != null)
            {
                myDataInspectionChangedHandler(this, eventData);
            }
        }

        /// <summary>
        /// Disposing clears with keepLastBarReaders false, so every reader, LastBarSymbols
        /// included, is torn down and TimeSeriesReaderDisposed is raised for each.
        /// </summary>
        public void Dispose()
            {
            Clear(false);
            }
        public event ChangedHandler Changed
            {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // delegate read at the start of the loop; if another thread changed it in between, the
            // loop retries with the new value.
            add
                {
                ChangedHandler handler, value2;
                do
                    {
                    handler = myChangedHandler;
                    value2 = (ChangedHandler)System.Delegate.Combine(handler, value);
                    }
                while (System.Threading.Interlocked.CompareExchange<ChangedHandler>(ref myChangedHandler, value2, handler) != handler);
                }
            remove
                {
                ChangedHandler handler, value2;
                do
                    {
                    handler = myChangedHandler;
                    value2 = (ChangedHandler)System.Delegate.Remove(handler, value);
                    }
                while (System.Threading.Interlocked.CompareExchange<ChangedHandler>(ref myChangedHandler, value2, handler) != handler);
                }
            }
        /// <summary>
        /// Tears down readers from a snapshot of the map; with keepLastBarReaders true, readers
        /// whose Symbol is in LastBarSymbols stay, so with LastBarSymbols {"SPX"} only the SPX
        /// reader survives.
        /// </summary>
        public void Clear(bool keepLastBarReaders = false)
            {
            // Iterates a copy so entries can be removed from myReaders inside the loop.
            var readers = myReaders.ToList<KeyValuePair<string, OSTimeSeriesReader>>();
            // The change list is built before any reader is removed from the composite.
            var removedChanges = ChangeEventData.CreateChangeList(myDataInspection, ChangeType.Removed, "");
            foreach (var kvp in readers)
            {
                if (!keepLastBarReaders || !LastBarSymbols.Contains(kvp.Value.Symbol))
                {
                    myReaders.Remove(kvp.Key);
                    myDataInspection.Remove(kvp.Value, false);
                    // Disposed handlers run while the reader is still subscribed and not yet
                    // disposed, so they can still query it.
                    readerDisposed(kvp.Value);
                    unlinkEvents(kvp.Value);
                    kvp.Value.Dispose();
                }
            }

            if (myDataInspectionChangedHandler != null)
            {
                // When last-bar readers are kept, changes whose key starts with a kept symbol are
                // dropped, since those entries were not removed; the test is a plain prefix match
                // on the key text.
                myDataInspectionChangedHandler(this,
                    removedChanges
                    .Where(change => !keepLastBarReaders || !LastBarSymbols.Any(symbol => change.Key.StartsWith(symbol)))
                    .ToList());
            }
        }

        /// <summary>
        /// Disposes and forgets a reader without raising TimeSeriesReaderDisposed. Its Changed
        /// handler and inspection entry are removed as well.
        /// </summary>
        public void DisposeSymbol(string symbol)
        {
            // Unknown symbols are ignored.
            if (!myReaders.ContainsKey(symbol))
                return;
            OSTimeSeriesReader rd = myReaders[symbol];
            if (rd == null)
                return;
            myDataInspection.Remove(rd, false);
            unlinkEvents(rd);
            rd.Dispose();
            myReaders.Remove(symbol);
        }

        public int ReaderCount
            {
            get { return myReaders.Count; }
            }
        /// <summary>
        /// At the moment each reader is tested it falls into exactly one of ReadyReaderCount and
        /// DownloadingReaderCount, whose sum is ReaderCount.
        /// </summary>
        public int ReadyReaderCount
            {
            get { return myReaders.Count(reader => reader.Value.IsTimeSeriesReady); }
            }
        public int DownloadingReaderCount
            {
            get { return myReaders.Count(reader => !reader.Value.IsTimeSeriesReady); }
            }
        /// <summary>
        /// Lookup only: unlike FindOrCreate it never creates a reader and returns null for an
        /// unknown symbol.
        /// </summary>
        public OSTimeSeriesReader Find(string symbol)
            {
            if (!myReaders.ContainsKey(symbol))
                return null;
            return myReaders[symbol];
            }
        /// <summary>
        /// Returns the existing reader or builds one with the current Aggregation; a new reader is
        /// placed in myReaders before its events are linked, so handlers reached from linkEvents
        /// can already Find it.
        /// </summary>
        public OSTimeSeriesReader FindOrCreate(string symbol)
            {
            OSTimeSeriesReader rd;
            if (myReaders.ContainsKey(symbol))
                rd = myReaders[symbol];
            else
                {
                rd = new OSTimeSeriesReader(myKit, symbol, myInitRecord, Aggregation);
                myReaders.Add(symbol, rd);
                linkEvents(rd);
                // Subscribers to Changed get the initial notification from linkEvents before
                // TimeSeriesReaderCreated fires.
                readerCreated(rd);
                
                }
            return rd;
            }

        void readerCreated(OSTimeSeriesReader rd)
            {
            if (myReaderCreatedHandler != null)
                myReaderCreatedHandler(rd);
            }
        void readerDisposed(OSTimeSeriesReader rd)
            {
            if (myReaderDisposedHandler != null)
                myReaderDisposedHandler(rd);
            }

        /// <summary>
        /// Same compare-and-swap subscription pattern as Changed.
        /// </summary>
        public event TimeSeriesReaderCreatedHandler TimeSeriesReaderCreated
            {
                add
                {
                    TimeSeriesReaderCreatedHandler handler, value2;
                    do
                    {
                        handler = myReaderCreatedHandler;
                        value2 = (TimeSeriesReaderCreatedHandler)System.Delegate.Combine(handler, value);
                    }
                    while (System.Threading.Interlocked.CompareExchange<TimeSeriesReaderCreatedHandler>(ref myReaderCreatedHandler, value2, handler) != handler);
                }
                remove
                {
                    TimeSeriesReaderCreatedHandler handler, value2;
                    do
                    {
                        handler = myReaderCreatedHandler;
                        value2 = (TimeSeriesReaderCreatedHandler)System.Delegate.Remove(handler, value);
                    }
                    while (System.Threading.Interlocked.CompareExchange<TimeSeriesReaderCreatedHandler>(ref myReaderCreatedHandler, value2, handler) != handler);
                }
            }
        public event TimeSeriesReaderDisposedHandler TimeSeriesReaderDisposed
            {
                add
                {
                    TimeSeriesReaderDisposedHandler handler, value2;
                    do
                    {
                        handler = myReaderDisposedHandler;
                        value2 = (TimeSeriesReaderDisposedHandler)System.Delegate.Combine(handler, value);
                    }
                    while (System.Threading.Interlocked.CompareExchange<TimeSeriesReaderDisposedHandler>(ref myReaderDisposedHandler, value2, handler) != handler);
                }
                remove
                {
                    TimeSeriesReaderDisposedHandler handler, value2;
                    do
                    {
                        handler = myReaderDisposedHandler;
                        value2 = (TimeSeriesReaderDisposedHandler)System.Delegate.Remove(handler, value);
                    }
                    while (System.Threading.Interlocked.CompareExchange<TimeSeriesReaderDisposedHandler>(ref myReaderDisposedHandler, value2, handler) != handler);
                }
            }
        /// <summary>
        /// Goes through FindOrCreate, so touching a date for an unknown symbol adds a reader for
        /// it.
        /// </summary>
        public OSTimeSeriesReader TouchDate(string symbol, Date dateToTouch)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd != null)
                rd.TouchDate(dateToTouch);
            return rd;
            }

        /// <summary>
        /// Like every query below, this goes through FindOrCreate, so asking about an unknown
        /// symbol creates and registers a reader for it, raising Changed and
        /// TimeSeriesReaderCreated.
        /// </summary>
        public bool IsTimeSeriesReady(string symbol)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return false;
            return rd.IsTimeSeriesReady;
            }
        public bool IsDateReady(string symbol, Date d)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return false;
            return rd.IsDateReady(d);
            }

        public bool IsRecordReady(string symbol)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return false;
            return rd.IsRecordReady;
            }
        /// <summary>
        /// True only when the date and the record part are both ready.
        /// </summary>
        public bool AreDateAndRecordReady(string symbol, Date d)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return false;
            return rd.IsDateReady(d) && rd.IsRecordReady;
            }

        /// <summary>
        /// The read methods forward to the reader; each null branch returns the type's undefined
        /// marker: int.MinValue, long.MinValue, NaN, null, fld.UndefinedValue or
        /// Value.UndefinedDate.
        /// </summary>
        public int ReadInt(string symbol, TimeSeriesField fld, Date d, bool exactDate = false)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return int.MinValue;
            return rd.ReadInt(fld, d, exactDate);
            }
        public long ReadLong(string symbol, TimeSeriesField fld, Date d, bool exactDate = false)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return long.MinValue;
            return rd.ReadLong(fld, d, exactDate);
            }
        public double ReadDbl(string symbol, TimeSeriesField fld, Date d, bool exactDate = false)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return double.NaN;
            return rd.ReadDbl(fld, d, exactDate);
            }
        public object ReadObj(string symbol, TimeSeriesField fld, Date d, bool exactDate = false)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return null;
            return rd.ReadObj(fld, d, exactDate);
            }
        public string ReadStr(string symbol, TimeSeriesField fld, Date d, bool exactDate = false)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return null;
            return rd.ReadStr(fld, d, exactDate);
            }

        public object ReadRecordField(string symbol, RecordField fld)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return fld.UndefinedValue;
            return rd.ReadRecordField(fld);
            }
        public double ReadRecordDbl(string symbol, RecordField fld)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return double.NaN;
            return rd.ReadRecordDbl(fld);
            }
        public int ReadRecordInt(string symbol, RecordField fld)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return int.MinValue;
            return rd.ReadRecordInt(fld);
            }
        public Date ReadRecordDate(string symbol, RecordField fld)
            {
            OSTimeSeriesReader rd = FindOrCreate(symbol);
            if (rd == null)
                return Value.UndefinedDate;
            return rd.ReadRecordDate(fld);
            }

        /// <summary>
        /// Subscribes first, then raises one Changed with isLastBarUpdateOnly false so listeners
        /// learn of the new reader, then registers it in the composite under its symbol.
        /// </summary>
        void linkEvents(OSTimeSeriesReader rd)
            {
            if (rd != null)
                {
                rd.Changed += new OSTimeSeriesReader.ChangedHandler(rd_Changed);
                rd_Changed(rd, false);
                myDataInspection.Add(rd.Symbol, rd, true);
                }
            }
        void unlinkEvents(OSTimeSeriesReader rd)
            {
            if (rd != null)
                {
                // Removing a newly built delegate works because delegates with the same target and
                // method compare equal.
                rd.Changed -= new OSTimeSeriesReader.ChangedHandler(rd_Changed);
                }
            }

        /// <summary>
        /// Relays a reader's change to this class's subscribers; the source argument tells them
        /// which reader changed.
        /// </summary>
        void rd_Changed(OSTimeSeriesReader source, bool isLastBarUpdateOnly)
            {
            if (myChangedHandler != null)
                myChangedHandler(source, isLastBarUpdateOnly);
            }


        /// <summary>
        /// The Aggregation property. Default is Daily.
        /// </summary>
        public Aggregation Aggregation
            {
            get { return myAggregation; }
            // Any assignment, even of the current value, calls Clear() with keepLastBarReaders
            // false, so every reader is disposed and later queries rebuild readers with the new
            // aggregation.
            set
                {
                myAggregation = value;
                Clear();
                }
            }

        #region IDataInspection Members

        /// <summary>
        /// The IDataInspection members pass straight through to the composite, which holds one
        /// entry per linked reader.
        /// </summary>
        public IDictionary<string, IDataProvider> GetAvailableDataProviders()
        {
            return myDataInspection.GetAvailableDataProviders();
        }

        public IDictionary<string, IDataEvents> GetAvailableDataEvents()
        {
            return myDataInspection.GetAvailableDataEvents();
        }

        public IDictionary<string, IStatusEvents> GetAvailableStatusEvents()
        {
            return myDataInspection.GetAvailableStatusEvents();
        }

        public IDictionary<string, ILogEvents> GetAvailableLogEvents()
        {
            return myDataInspection.GetAvailableLogEvents();
        }

        /// <summary>
        /// Same compare-and-swap pattern; Clear and the composite's change handler both raise this
        /// event.
        /// </summary>
        public event DataInspectionChanged DataInspectionChanged
        {
            add
            {
                DataInspectionChanged handler, value2;
                do
                {
                    handler = myDataInspectionChangedHandler;
                    value2 = (DataInspectionChanged)System.Delegate.Combine(handler, value);
                }
                while (System.Threading.Interlocked.CompareExchange<DataInspectionChanged>(ref myDataInspectionChangedHandler, value2, handler) != handler);
            }
            remove
            {
                DataInspectionChanged handler, value2;
                do
                {
                    handler = myDataInspectionChangedHandler;
                    value2 = (DataInspectionChanged)System.Delegate.Remove(handler, value);
                }
                while (System.Threading.Interlocked.CompareExchange<DataInspectionChanged>(ref myDataInspectionChangedHandler, value2, handler) != handler);
            }
        }
        #endregion
        }
    }
