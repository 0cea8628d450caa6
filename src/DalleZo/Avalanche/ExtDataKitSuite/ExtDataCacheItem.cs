/*
 * Shares one loaded data set per symbol among many holders. Each public ExtDataCacheItem gets its
 * symbol's inner item from the process-wide ExtDataCache, which creates that item on the first
 * request and reference-counts it, and the wrapper forwards its members to it. The inner item
 * looks the symbol up in ExtDataSymbolRepository and parses its records on a background task.
 * Then, on the message-queue posting thread, it drops every derived collection, restarts its
 * refresh timer and raises Changed, which each wrapper re-raises with itself as source. Derived
 * collections are built lazily from the parsed records, weekly and monthly ones from daily ones,
 * and the last wrapper to call Dispose unsubscribes the shared item and stops its timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using System.Threading.Tasks;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	#region class ExtDataCacheItem

	public class ExtDataCacheItem : IExtDataCacheItem, IDisposable
	{
        /// <summary>
        /// Subscribers of this wrapper; OnInnerChanged invokes them when the shared inner item
        /// changes.
        /// </summary>
        private ExtDataCacheItemEvent em;
        ExtDataCacheItem_Internal myInner;

        public ExtDataCacheItem(string symbol)
        {
            // Get raises the shared item's RefCount by one, so each constructed wrapper holds one
            // reference until its Dispose gives it back.
            myInner = ExtDataCache.Instance.Get(symbol);
            myInner.Changed += new ExtDataCacheItemEvent(OnInnerChanged);
        }       


        public void Dispose()
        {
            // Clearing myInner below makes a second Dispose call do nothing, so one wrapper never
            // releases its reference twice.
            if (myInner != null)
            {
                // remove event
                myInner.Changed -= new ExtDataCacheItemEvent(OnInnerChanged);
                // Unsubscribing comes first because Release disposes the inner item when this was
                // its last reference.
                ExtDataCache.Instance.Release(myInner.Symbol);
                myInner = null;
            }
        }

        
		public string Symbol => myInner.Symbol;

        public FormatDefinition FormatDef => myInner.FormatDef;

        public TimeSpan TimeZoneOffset => myInner.TimeZoneOffset;

        public object ReadField(RecordField fld)
        {
            return myInner.ReadField(fld);
        }
        public bool IsError => myInner.IsError;

        public string ErrorDescription => myInner.ErrorDescription;

        public void Refresh()
        {
            myInner.Refresh();
        }

        public ExtDataRecordCollection TickRecords => myInner.TickRecords;

        public ExtDataRecordCollection Intraday1Records => myInner.Intraday1Records;

        public ExtDataRecordCollection DailyRecords => myInner.DailyRecords;

        public ExtDataRecordCollection WeeklyRecords => myInner.WeeklyRecords;

        public ExtDataRecordCollection MonthlyRecords => myInner.MonthlyRecords;

        public ExtDataRecordCollection GetRecords(Aggregation agg)
        {
            return myInner.GetRecords(agg);
        }
        /// <summary>
        /// Lock-free subscription: Combine builds a new invocation list from a snapshot of em, and
        /// CompareExchange installs it only if em still equals that snapshot; if another thread
        /// changed em meanwhile, the loop retries with the fresh value. Remove follows the same
        /// pattern.
        /// </summary>
        public event ExtDataCacheItemEvent Changed
        {
            add
            {
                ExtDataCacheItemEvent origValue;
                do
                {
                    origValue = this.em;

                    ExtDataCacheItemEvent newValue = (ExtDataCacheItemEvent)Delegate.Combine(origValue, value);
                    ExtDataCacheItemEvent readValue = Interlocked.CompareExchange(ref this.em, newValue, origValue);

                    if (readValue == origValue)
                        break; // if exchange successeded.

                } while (true);
            }
            remove
            {
                ExtDataCacheItemEvent origValue;
                do
                {
                    origValue = this.em;

                    ExtDataCacheItemEvent newValue = (ExtDataCacheItemEvent) Delegate.Remove(origValue, value);
                    ExtDataCacheItemEvent readValue = Interlocked.CompareExchange(ref this.em, newValue, origValue);

                    if (readValue == origValue)
                        break; // if exchange successeded.

                } while (true);
            }
        }

        public bool ShowGaps => myInner.ShowGaps;

        public DateTime LastTime => myInner.LastTime;

        /// <summary>
        /// Internal times are UTC shifted by the symbol's whole-hour offset; with an offset of 3
        /// hours, internal 12:00 becomes 09:00 UTC, and ToInternalTime reverses this.
        /// </summary>
        public DateTime ToUtcTime(DateTime internalDT)
        {
            return internalDT - this.TimeZoneOffset;
        }

        public DateTime ToInternalTime(DateTime utcTime)
        {
            return utcTime + this.TimeZoneOffset;
        }

        /// <summary>
        /// Re-raises with this wrapper as source, so subscribers receive the object they subscribed
        /// to rather than the shared inner item.
        /// </summary>
        void OnInnerChanged(IExtDataCacheItem source)
        {
            if (em != null)
                em(this);
        }

        #region class ExtDataCacheItem_Internal

        /// <summary>
        /// One instance exists per symbol while any wrapper holds it; ExtDataCache changes its
        /// RefCount under its lock.
        /// </summary>
        class ExtDataCacheItem_Internal : IExtDataCacheItem, IDisposable
        {
            /// <summary>
            /// Keys are intraday minute counts other than 1 and values are collections aggregated
            /// from the 1-minute records; RefreshData empties it on every reload.
            /// </summary>
            Hashtable myIntradayCache = new Hashtable();

            public ExtDataCacheItem_Internal(string symbol)
            {
                mySymbol = symbol;
                Init();
            }

            public void Dispose()
            {
                Deinit();
            }

            public string Symbol => mySymbol;

            /// <summary>
            /// Falls back to a fixed default format while the symbol is not found in the
            /// repository.
            /// </summary>
            public FormatDefinition FormatDef => myExtDataSymbol != null ? myExtDataSymbol.FormatDef : FormatDefinition.Create(2, 1, 1);

            public TimeSpan TimeZoneOffset
            {
                get
                {
                    // Whole hours from the symbol's options; zero when the symbol is not found.
                    int offsetHrs = myExtDataSymbol != null ? myExtDataSymbol.Options.TimeZoneOffsetHrs : 0;
                    return new TimeSpan(offsetHrs, 0, 0);
                }
            }

            TimeSpan InvertedTimeZoneOffset
            {
                get
                {
                    int offsetHrs = myExtDataSymbol != null ? myExtDataSymbol.Options.TimeZoneOffsetHrs : 0;
                    return new TimeSpan(-offsetHrs, 0, 0);
                }
            }

            /// <summary>
            /// Reading DailyRecords builds the daily aggregation on first use; with no parsed data
            /// the field type's undefined value is returned.
            /// </summary>
            public object ReadField(RecordField fld)
            {
                if (this.DailyRecords != null)
                    return this.DailyRecords.ReadField(fld);
                else
                    return Value.GetUndefinedFor(fld.FieldType);
            }


            public bool IsError => myIsError;

            public string ErrorDescription => myErrorDescription;


            /// <summary>
            /// Does nothing for an unknown symbol; otherwise it starts an asynchronous reload and
            /// returns before the data is loaded.
            /// </summary>
            public void Refresh()
            {
                if (myExtDataSymbol == null)
                    return;

                loadData();
            }


            public ExtDataRecordCollection TickRecords
            {
                get
                {
                    // Built once from the parsed source and kept until RefreshData nulls it; it
                    // stays null while nothing has been parsed or after a failed parse.
                    if ((myTickRecords == null) && (mySourceRecords != null))
                        myTickRecords = mySourceRecords.Aggregate(Aggregation.Tick);
                    return myTickRecords;
                }
            }

            public ExtDataRecordCollection Intraday1Records
            {
                get
                {
                    if ((myIntraday1Records == null) && (mySourceRecords != null))
                        myIntraday1Records = mySourceRecords.Aggregate(Aggregation.Intraday1min);
                    return myIntraday1Records;
                }
            }

            public ExtDataRecordCollection DailyRecords
            {
                get
                {
                    if ((myDailyRecords == null) && (mySourceRecords != null))
                        myDailyRecords = mySourceRecords.Aggregate(Aggregation.Daily);
                    return myDailyRecords;
                }
            }

            public ExtDataRecordCollection WeeklyRecords
            {
                get
                {
                    // Weekly and monthly are derived from the daily collection, so reading either
                    // one also builds the daily records first.
                    if ((myWeeklyRecords == null) && (this.DailyRecords != null))
                        myWeeklyRecords = this.DailyRecords.Aggregate(Aggregation.Weekly);
                    return myWeeklyRecords;
                }
            }

            public ExtDataRecordCollection MonthlyRecords
            {
                get
                {
                    if ((myMonthlyRecords == null) && (this.DailyRecords != null))
                        myMonthlyRecords = this.DailyRecords.Aggregate(Aggregation.Monthly);
                    return myMonthlyRecords;
                }
            }

            /// <summary>
            /// Picks or builds the collection for an aggregation. For 5 minutes, the 1-minute
            /// records are aggregated to 5 minutes, stored under key 5 and returned from the cache
            /// on later calls. One minute returns Intraday1Records directly. Null comes back when
            /// no 1-minute data exists or the aggregation is not tick, intraday, daily, weekly or
            /// monthly.
            /// </summary>
            public ExtDataRecordCollection GetRecords(Aggregation agg)
            {
                if (agg.IsTick)
                    return TickRecords;
                if (agg.IsIntraday)
                {
                    if (agg.IntradayMinutes == 1)
                        return Intraday1Records;

                    if (Intraday1Records != null)
                    {
                        var res = myIntradayCache[agg.IntradayMinutes] as ExtDataRecordCollection;
                        if (res == null)
                        {
                            res = Intraday1Records.Aggregate(agg);
                            myIntradayCache.Add(agg.IntradayMinutes, res);
                        }
                        return res;
                    }

                    return null;
                }

                if (agg == Aggregation.Daily)
                    return DailyRecords;
                if (agg == Aggregation.Weekly)
                    return WeeklyRecords;
                if (agg == Aggregation.Monthly)
                    return MonthlyRecords;

                return null;
            }

            public bool ShowGaps => (myExtDataSymbol != null) && myExtDataSymbol.ShowGaps;

            /// <summary>
            /// Falls back to today's date at midnight when nothing has been parsed or the source is
            /// empty.
            /// </summary>
            public DateTime LastTime =>
                (mySourceRecords != null) && (mySourceRecords.Count > 0) ?
                mySourceRecords.LastDateTime : DateTime.Today;




            /// <summary>
            /// The repository handlers are attached before the lookup, so an item whose symbol is
            /// missing still hears when the symbol is added later and can reinitialize.
            /// </summary>
            void Init()
            {

                ExtDataSymbolRepository.Instance.Changed += new ExtDataSymbolRepositoryEvent(OnRepositoryChanged);
                ExtDataSymbolRepository.Instance.RefreshRequest += new ExtDataSymbolRepositoryEvent2(OnRefreshAction);

                myExtDataSymbol = ExtDataSymbolRepository.Instance[mySymbol] as ExtDataSymbol;
                // A missing symbol gets an error and no timer or load.
                if (myExtDataSymbol == null)
                {
                    this.setError("Symbol '" + mySymbol + "' not found");
                    return;
                }

                initRefreshTimer();
                loadData();
            }

            /// <summary>
            /// Undoes Init: stops the timer, detaches the repository handlers and marks the item as
            /// not initialized, which raises Changed. It runs on dispose and before every re-Init,
            /// so handlers and timers are never doubled.
            /// </summary>
            void Deinit()
            {
                deinitRefreshTimer();

                ExtDataSymbolRepository.Instance.Changed -= new ExtDataSymbolRepositoryEvent(OnRepositoryChanged);
                ExtDataSymbolRepository.Instance.RefreshRequest -= new ExtDataSymbolRepositoryEvent2(OnRefreshAction);

                setError("Not initialized");
            }

            /// <summary>
            /// Clears any error at once, parses on a pool thread, then refreshes caches and
            /// notifies on the posting thread. Work that finishes on another thread is posted to
            /// the posting thread, and work already on it is called directly.
            /// </summary>
            void loadData()
            {

                clearError();

                Task.Factory.StartNew(
                    () =>
                    {
                        try
                        {
                            // Collections derived from the previous source stay cached until
                            // RefreshData clears them.
                            mySourceRecords = ExtDataParser.Parse(this.myExtDataSymbol);
                        }
                        catch (Exception ex)
                        {
                            mySourceRecords = null;
                            // A parse failure is reported on the posting thread, by direct call
                            // when already there and otherwise by posting setError.
                            if (!MessageQueuePoster.IsPostingThread)
                            {
                                MessageQueuePoster.Post(new SetErrorDelegate(setError), new object[] { "Error loading data: " + ex.Message });
                                return;
                            }
                            setError("Error loading data: " + ex.Message);
                        }
                    }
                    ).ContinueWith(
                        t =>
                        {
                            // The continuation runs after both success and failure, so even a
                            // failed load clears the caches and notifies subscribers.
                            if (!MessageQueuePoster.IsPostingThread)
                            {
                                MessageQueuePoster.Post(new RefreshDelegate(RefreshData));
                                return;
                            }
                            RefreshData();
                        }
                    );
            }

            delegate void RefreshDelegate();

            /// <summary>
            /// Dropping every derived collection makes the next read re-aggregate from the new
            /// source. Restarting the timer makes the next automatic reload count from this load.
            /// </summary>
            void RefreshData()
            {
                myTickRecords = null;
                myIntraday1Records = null;
                myIntradayCache.Clear();
                myDailyRecords = null;
                myWeeklyRecords = null;
                myMonthlyRecords = null;

                reinitRefreshTimer();

                fireChanged();
            }


            #region Refresh Timer support
            /// <summary>
            /// Only symbols marked IsRefresh get a timer; the interval is converted from minutes to
            /// milliseconds, so 15 minutes gives 900000.
            /// </summary>
            void initRefreshTimer()
            {
                if (myExtDataSymbol.IsRefresh)
                {
                    myRefreshTimer = new CommonTimer(myExtDataSymbol.RefreshIntervalInMinutes * 60 * 1000);
                    myRefreshTimer.Circular = true;
                    myRefreshTimer.Tick += new EventHandler(myRefreshTimer_Tick);
                    myRefreshTimer.Start();
                }
            }

            /// <summary>
            /// Nulling the field makes reinitRefreshTimer a no-op and lets a later Init create a
            /// fresh timer.
            /// </summary>
            void deinitRefreshTimer()
            {
                if (myRefreshTimer != null)
                {
                    myRefreshTimer.Stop();
                    myRefreshTimer.Tick -= new EventHandler(myRefreshTimer_Tick);
                    myRefreshTimer = null;
                }
            }

            void reinitRefreshTimer()
            {
                if (myRefreshTimer != null)
                    myRefreshTimer.Restart();
            }

            #endregion


            #region Events support

            /// <summary>
            /// Same compare-and-swap subscription loop as the wrapper's Changed event; the
            /// subscribers here are the wrappers sharing this item.
            /// </summary>
            public event ExtDataCacheItemEvent Changed
            {
                add
                {
                    ExtDataCacheItemEvent origValue;
                    do
                    {
                        origValue = this.en;

                        ExtDataCacheItemEvent newValue = (ExtDataCacheItemEvent)Delegate.Combine(origValue, value);
                        ExtDataCacheItemEvent readValue = Interlocked.CompareExchange(ref this.en, newValue, origValue);

                        if (readValue == origValue)
                            break; // if exchange successeded.

                    } while (true);
                }
                remove
                {
                    ExtDataCacheItemEvent origValue;
                    do
                    {
                        origValue = this.en;

                        ExtDataCacheItemEvent newValue = (ExtDataCacheItemEvent)Delegate.Remove(origValue, value);
                        ExtDataCacheItemEvent readValue = Interlocked.CompareExchange(ref this.en, newValue, origValue);

                        if (readValue == origValue)
                            break; // if exchange successeded.

                    } while (true);
                }
            }

            ExtDataCacheItemEvent en;

            void fireChanged()
            {
                if (en != null)
                    en(this);
            }

            #endregion


            #region repository event handlers

            /// <summary>
            /// A symbol that was not found is reinitialized once the repository contains it; a
            /// found symbol is reinitialized when the repository reports its definition changed.
            /// Deinit runs first so handlers and the timer are not attached twice.
            /// </summary>
            void OnRepositoryChanged(ExtDataSymbolRepository source)
            {
                if (myExtDataSymbol == null)
                {
                    if (source.Contains(mySymbol))
                    {
                        Deinit();
                        this.Init();
                    }
                }
                else
                {
                    if (source.IsChanged(this.myExtDataSymbol))
                    {
                        Deinit();
                        Init();
                    }
                }
            }

            #region refresh event handlers

            /// <summary>
            /// Reacts only to requests for this item's own symbol. Changed fires now, before the
            /// load finishes, and RefreshData fires it again once the load completes.
            /// </summary>
            void OnRefreshAction(ExtDataSymbolRepository source, string symbolName)
            {
                if ((myExtDataSymbol != null) && (myExtDataSymbol.Name == symbolName))
                {
                    loadData();
                    fireChanged();
                }
            }

            void myRefreshTimer_Tick(object sender, EventArgs e)
            {
                loadData();
            }

            #endregion



            #endregion


            #region error handling

            /// <summary>
            /// setError always notifies, while clearError notifies only when an error was actually
            /// set, so a load without a previous error raises no extra event.
            /// </summary>
            void setError(string errorMessage)
            {
                myIsError = true;
                myErrorDescription = errorMessage;
                fireChanged();
            }

            void clearError()
            {
                if (myIsError)
                {
                    myIsError = false;
                    myErrorDescription = "";
                    fireChanged();
                }
            }

            #endregion

            /// <summary>
            /// Null while the symbol is not in the repository; most members check it before use.
            /// </summary>
            ExtDataSymbol myExtDataSymbol;

            ExtDataRecordCollection mySourceRecords;
            ExtDataRecordCollection myTickRecords;
            ExtDataRecordCollection myIntraday1Records;
            ExtDataRecordCollection myDailyRecords;
            ExtDataRecordCollection myWeeklyRecords;
            ExtDataRecordCollection myMonthlyRecords;

            bool myIsError;
            string myErrorDescription;

            CommonTimer myRefreshTimer;

            string mySymbol;

            delegate void SetErrorDelegate(string error);
            /// <summary>
            /// Number of live wrappers holding this item; only ExtDataCache changes it, under its
            /// lock.
            /// </summary>
            internal int RefCount;

        }

        #endregion






		#region class ExtDataCache

		/// <summary>
		/// Maps symbol names to shared inner items.
		/// </summary>
		class ExtDataCache
		{

            Hashtable myItems = new Hashtable();

            /// <summary>
            /// The first Get for a symbol creates the item with RefCount 1, and a second Get reuses
            /// it and raises the count to 2. The constructor, which looks up the symbol and starts
            /// the asynchronous load, runs inside the lock.
            /// </summary>
            internal ExtDataCacheItem_Internal Get(string symbol)
			{
                lock (this)
                {
                    ExtDataCacheItem_Internal res = myItems[symbol] as ExtDataCacheItem_Internal;
                    if (res == null)
                    {
                        res = new ExtDataCacheItem_Internal(symbol);
                        myItems[symbol] = res;
                    }
                    res.RefCount++;
                    return res;
                }
			}


			/// <summary>
			/// Unknown symbols are ignored. A count going from 2 to 1 keeps the item, and reaching
			/// 0 removes and disposes it, so the next Get builds a new one.
			/// </summary>
			internal void Release(string symbol)
			{
                lock (this)
                {
                    ExtDataCacheItem_Internal item = myItems[symbol] as ExtDataCacheItem_Internal;
                    if (item != null)
                    {
                        item.RefCount--;
                        if (item.RefCount == 0)
                        {
                            myItems.Remove(symbol);
                            item.Dispose();
                        }
                    }
                }
			}

            #region ourInstance

            static ExtDataCache ourInstance;
			/// <summary>
			/// Created on first access and kept for the rest of the process.
			/// </summary>
			internal static ExtDataCache Instance
			{
				get
				{
					if (ourInstance == null)
						ourInstance = new ExtDataCache();
					return ourInstance;
				}
			}
            #endregion
		}

		#endregion
	}

    #endregion
}
