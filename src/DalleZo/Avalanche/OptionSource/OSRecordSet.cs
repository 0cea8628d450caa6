/*
 * Manages an option chain table by running an option chain search from a query string or from
 * stored named values, then building a total record of underlier and option rows from the search
 * result. When the search completes, or when a selection setting changes, the total record is
 * rebuilt from the result's hits, chosen by selection mode and strike count, and StructureChanged
 * fires. Value changes inside the total record are forwarded as DataChanged. Each rebuild copies
 * user-defined values from the old total record into the new one, and a pending import info
 * filters hits once. Nested BlockEvents/UnblockEvents calls hold back both events and pass
 * blocking down to the total record. GetValues and SetValues save and restore the query, settings,
 * search state and total record.
 */
#region Using directives
using System;
using System.Reflection;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.OptionSource;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.RecordSuite;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
#endregion

namespace DalleZo.Avalanche.OptionSource
{
    #region OSRecordSet
    /// <summary>
    /// Holds one search and at most one total record; each is replaced rather than changed in
    /// place, with its handlers detached and the old instance disposed first.
    /// </summary>
    public class OSRecordSet : IOSRecordSet
    {
        /// <summary>
        /// Passed to every OSTotalRecord this set creates.
        /// </summary>
        private ILinkStringCreator myValueLinkStringCreator;
        /// <summary>
        /// Set only by the import constructor; the first rebuild that gets past its guards consumes
        /// it and clears it, so later rebuilds select by strike count instead.
        /// </summary>
        private OSImportInfo myImportInfo;
        /// <summary>
        /// Nesting depth of BlockEvents calls; events fire only when it is zero.
        /// </summary>
        private int myEventsBlockedCnt;
        /// <summary>
        /// Replaced on each initSearch; most members use it without a null check, so it must exist
        /// after construction.
        /// </summary>
        private OSOptionChainSearch mySearch;
        /// <summary>
        /// Created in every constructor, disposed and nulled in Dispose.
        /// </summary>
        private OSInstrumentSource myRecordSource;
        /// <summary>
        /// Null until a completed search builds one or SetValues restores one.
        /// </summary>
        private OSTotalRecord myTotalRecord;

        #region Construction
        /// <summary>
        /// Stores the display settings before starting the search, because a search that is already
        /// finished on creation is handled at once and builds the total record with them during
        /// this constructor.
        /// </summary>
        public OSRecordSet(Kit kit, OSOptions osOptions, string srchQry, OSOptionSelectionMode optSelMode, int maxStrikes, bool allStrikes, bool hideZeroQty, ILinkStringCreator valueLinkStringCreator)
        {
            myRecordSource = new OSInstrumentSource(kit, osOptions);
            myOptSelMode = optSelMode;
            myNStrikes = maxStrikes;
            myAllStrikes = allStrikes;
            myHideZeroQtyLines = hideZeroQty;
            myValueLinkStringCreator = valueLinkStringCreator;
            initSearch(kit, srchQry);
        }

        /// <summary>
        /// The selection fields keep their defaults only until SetValues overwrites them from nvs.
        /// </summary>
        public OSRecordSet(Kit kit, OSOptions osOptions, NamedValues nvs, ILinkStringCreator valueLinkStringCreator)
        // Not initialised by a search, for importing options from text or XML without acces to search or device
        // Instead nvs from GetValues is used to init total record
        {
            myRecordSource = new OSInstrumentSource(kit, osOptions);
            myValueLinkStringCreator = valueLinkStringCreator;
            SetValues(nvs);
        }

        /// <summary>
        /// The query comes from the first import row's Symbol, so importInfo.Rows must hold at
        /// least one row; the import info then limits the first built total record to its symbols.
        /// </summary>
        public OSRecordSet(Kit kit, OSOptions osOptions, OSImportInfo importInfo, OSOptionSelectionMode optSelMode, int maxStrikes, bool allStrikes, bool hideZeroQty, ILinkStringCreator valueLinkStringCreator)
        // A record manager intialised by unserialisation from an OSImportInfo containing the searchq query
        {
            myRecordSource = new OSInstrumentSource(kit, osOptions);
            myOptSelMode = optSelMode;
            myNStrikes = maxStrikes;
            myAllStrikes = allStrikes;
            myHideZeroQtyLines = hideZeroQty;
            myValueLinkStringCreator = valueLinkStringCreator;
            myImportInfo = importInfo;
            string srchQry = importInfo.Rows[0].Symbol;
            initSearch(kit, srchQry);
        }
        #endregion

        #region NamedValues GetValues() / SetValues(...)
        /// <summary>
        /// Writes flat settings entries plus a nested "Search" group and, when a total record
        /// exists, a "TotalRecord" group; SetValues reads the same keys back.
        /// </summary>
        public NamedValues GetValues(string nvsName)
        {
            NamedValues nvs = new NamedValues(nvsName);
            nvs["SrchQry"] = mySearch.SrchQry;

            nvs["OptSelModeName"] = myOptSelMode.Name;
            nvs["NStrikes"] = myNStrikes;
            nvs["AllStrikes"] = myAllStrikes;
            nvs["HideZeroQty"] = myHideZeroQtyLines;

            nvs.Add(mySearch.GetValues("Search"));
            if (myTotalRecord != null)
            {
                nvs.Add(myTotalRecord.GetValues("TotalRecord"));
            }

            return nvs;
        }

        /// <summary>
        /// Settings are restored before the search, since initSearch may rebuild instruments at
        /// once using them; a stored total record then replaces whatever that rebuild produced.
        /// </summary>
        public void SetValues(NamedValues nvs)
        {
            myOptSelMode = OSOptionSelectionMode.FromName(nvs.GetString("OptSelModeName"));
            myNStrikes = nvs.GetInt32("NStrikes");
            myAllStrikes = nvs.GetBoolean("AllStrikes");
            // HideZeroQty is optional and defaults to false when missing, while the other three
            // keys use the plain getters.
            myHideZeroQtyLines = nvs.SafeGetBoolean("HideZeroQty", false);

            initSearch(myRecordSource.Kit, nvs.GetNamedValues("Search"));

            NamedValues totalRecordInfo = nvs.SafeGet("TotalRecord", null) as NamedValues;
            // With no TotalRecord group but a TotalRecordSignature string present, the string is
            // parsed into the same NamedValues form.
            if (totalRecordInfo == null && nvs.Contains("TotalRecordSignature"))
            {
                totalRecordInfo = OSTotalRecord.ParseLegacySignature("TotalRecord", nvs.GetString("TotalRecordSignature"));
            }
            if (totalRecordInfo != null)
            {
                // Any total record built by the search completion is disposed, so the restored one
                // is the only one with handlers attached.
                deinitInstruments();
                myTotalRecord = new OSTotalRecord(myRecordSource, totalRecordInfo, myValueLinkStringCreator);
                myTotalRecord.PositionQuantityChanged += OnPositionQuantityChanged;
                myTotalRecord.DataChanged += OnTotalRecord_DataChanged;
                // Called directly so IsZeroQuantity and listeners reflect the restored quantities
                // without waiting for a change event.
                OnPositionQuantityChanged();
            }
        }

        #endregion

        /// <summary>
        /// Only the source's options change; the total record is not rebuilt and no event fires.
        /// </summary>
        public void UpdateOSOptions(OSOptions osOptions)
        {
            // change osOptions (e.g. for Fieldset selection maintenance)
            myRecordSource.OSOptions = osOptions;
        }

        #region Dispose
        /// <summary>
        /// Tears down search, total record and source in that order; each is null-checked and
        /// nulled, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            deinitSearch();
            deinitInstruments();
            if (myRecordSource != null)
            {
                myRecordSource.Dispose();
                myRecordSource = null;
            }
        }
        #endregion

        #region OSOptionChainSearch attribs, events
        /// <summary>
        /// Reports the search state only; a completed search does not guarantee a total record
        /// exists.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return mySearch.IsCompleted;
            }
        }

        public bool IsError
        {
            get
            {
                return mySearch.IsError;
            }
        }

        public string ErrorText
        {
            get
            {
                // Returns an empty string, not the search's text, when no error is flagged.
                if (!IsError) return "";
                return mySearch.ErrorText;
            }
        }
        #endregion

        #region Readyness events, properties, firing
        /// <summary>
        /// StructureChanged follows rebuilds, inserts, removals, reordering and search errors;
        /// DataChanged forwards total record value changes; both are held back while events are
        /// blocked.
        /// </summary>
        public event OSRecordSetEventHandler StructureChanged;
        public event OSRecordSetEventHandler DataChanged;

        #region Search attribs
        public string SrchQry
        {
            get
            {
                return mySearch.SrchQry;
            }
        }

        public OSOptionChainSearch Search
        {
            get
            {
                return mySearch;
            }
        }

        public OSOptionSelectionMode OptionSelectionMode
        {
            get
            {
                return myOptSelMode;
            }

            // The four settings setters share one pattern: no-op on an equal value, otherwise
            // rebuild from the search and fire StructureChanged; if the search has not completed,
            // the rebuild returns early but the event still fires.
            set
            {
                if (myOptSelMode == value) return;

                myOptSelMode = value;
                initInstruments();
                fireStructureChanged();
            }
        }

        public int MaxStrikes
        {
            get
            {
                return myNStrikes;
            }

            set
            {
                if (myNStrikes == value) return;

                myNStrikes = value;
                initInstruments();
                fireStructureChanged();
            }
        }

        public bool AllStrikes
        {
            get
            {
                return myAllStrikes;
            }

            set
            {
                if (myAllStrikes == value) return;

                myAllStrikes = value;
                initInstruments();
                fireStructureChanged();
            }
        }

        public bool HideZeroQtyLines
        {
            get
            {
                return myHideZeroQtyLines;
            }

            set
            {
                if (myHideZeroQtyLines == value) return;

                myHideZeroQtyLines = value;
                initInstruments();
                fireStructureChanged();
            }
        }
        #endregion

        #region OSTotalRecord wrapper
        /// <summary>
        /// These wrapper properties return 0 or null while no total record exists, so they can be
        /// read before the search finishes.
        /// </summary>
        public int UnderCnt
        {
            get
            {
                if (myTotalRecord != null)
                {
                    return myTotalRecord.UnderCnt;
                }
                return 0;
            }
        }

        public int RecordCnt
        {
            get
            {
                if (myTotalRecord != null)
                {
                    return myTotalRecord.RecordCnt;
                }
                return 0;
            }
        }

        public OSFuturesRecord FirstUnderlier
        {
            get
            {
                if (myTotalRecord != null)
                {
                    return myTotalRecord.FirstUnderlier;
                }
                return null;
            }
        }

        public OSFuturesRecord[] AllUnderliers
        {
            get
            {
                if (myTotalRecord != null)
                {
                    return myTotalRecord.AllUnderliers;
                }
                return null;
            }
        }

        public OSOptionRecord FirstOption
        {
            get
            {
                if (myTotalRecord != null)
                {
                    return myTotalRecord.FirstOption;
                }
                return null;
            }
        }

        public OSOptionRecord[] AllOptions
        {
            get
            {
                if (myTotalRecord != null)
                {
                    return myTotalRecord.AllOptions;
                }
                return null;
            }
        }

        public IOSRecord[] Records
        {
            get
            {
                if (myTotalRecord != null)
                {
                    return myTotalRecord.AllRecords;
                }
                return null;
            }
        }
        #endregion

        public OSTotalRecord TotalRecord
        {
            get
            {
                return myTotalRecord;
            }
        }

        /// <summary>
        /// Looks in the OSFields table first and falls back to the instrument source, so a name
        /// known to both resolves to the OSFields entry.
        /// </summary>
        public RecordField GetField(string fldName)
        {
            RecordField fld = OSFields.GetRecordFieldByName(fldName);
            if (fld == null)
            {
                fld = myRecordSource.GetField(fldName);
            }
            return fld;
        }

        /// <summary>
        /// Unlike the wrappers above, this and the editing and ordering methods below call
        /// myTotalRecord directly and need one to exist.
        /// </summary>
        public int RecordIndex(IOSRecord record)
        {
            return myTotalRecord.RecordIndexOf(record);
        }

        public void InsertFutures(int recordIndex, string symbol)
        {
            myTotalRecord.InsertFuturesAt(recordIndex, symbol);
            fireStructureChanged();
        }

        /// <summary>
        /// The returned index is looked up after insertion, so it is where the option actually
        /// landed, which may differ from recordIndex.
        /// </summary>
        public int InsertOption(int recordIndex, string underSym, string optionSym)
        {
            OSOptionRecord detachedRecord = myTotalRecord.InsertOptionAt(recordIndex, underSym, optionSym);
            int actualIndex = myTotalRecord.RecordIndexOf(detachedRecord);
            fireStructureChanged();
            return actualIndex;
        }

        public bool InsertSymbol(int recordIndex, string symbol)
        {
            this.mySearch.FindFirstCallSymbolAbove(22.0, "");
            return false;
        }

        public void InsertEmpty(int recordIndex)
        {
            myTotalRecord.InsertEmptyAt(recordIndex);
            fireStructureChanged();
        }

        /// <summary>
        /// StructureChanged fires only when DeleteRecord reports a removal.
        /// </summary>
        public void RemoveRecord(IOSRecord record)
        {
            if (myTotalRecord.DeleteRecord(record))
            {
                fireStructureChanged();
            }
        }

        /// <summary>
        /// Returns -1 and fires nothing when CloneRecordAt yields null; otherwise the event fires
        /// first and the clone's index is looked up afterwards.
        /// </summary>
        public int CloneRecord(int srcIndex) // returning detachedIndex
        {
            IOSRecord detachedRecord = myTotalRecord.CloneRecordAt(srcIndex);
            if (detachedRecord != null)
            {
                fireStructureChanged();
                return myTotalRecord.RecordIndexOf(detachedRecord);
            }
            return -1;
        }

        public long[] GetRecordOrder()
        {
            return myTotalRecord.GetRecordOrder();
        }

        /// <summary>
        /// Order is given as record ids; IsRecordOrder lets a caller compare first, since this
        /// method fires StructureChanged on every call.
        /// </summary>
        public void SetRecordOrder(long[] recordIds)
        {
            myTotalRecord.SetRecordOrder(recordIds);
            fireStructureChanged();
        }

        public bool IsRecordOrder(long[] recordIds)
        {
            return myTotalRecord.IsRecordOrder(recordIds);
        }

        public OSInstrumentSource RecordSource
        {
            get
            {
                return myRecordSource;
            }
        }

        /// <summary>
        /// Fires only with a zero block count and at least one handler attached.
        /// </summary>
        private void fireStructureChanged()
        {
            if (EventsBlocked == false && StructureChanged != null)
            {
                StructureChanged(this);
            }
        }

        private void fireDataChanged()
        {
            if (EventsBlocked == false && DataChanged != null)
            {
                DataChanged(this);
            }
        }

        /// <summary>
        /// Affects only the total record present at the moment of the call.
        /// </summary>
        private void blockRecordEvents()
        {
            if (TotalRecord != null) TotalRecord.BlockEvents();
        }

        /// <summary>
        /// Passes false so the total record raises nothing itself; this set decides what to fire in
        /// UnblockEvents.
        /// </summary>
        private void unblockRecordEvents()
        {
            if (TotalRecord != null) TotalRecord.UnblockEvents(false);
        }

        public void BlockEvents()
        {
            myEventsBlockedCnt++;
            blockRecordEvents();
        }

        /// <summary>
        /// Example: two BlockEvents calls, then UnblockEvents(true) drops the count to 1 and fires
        /// nothing; a second UnblockEvents(true) reaches 0 and fires StructureChanged, then
        /// DataChanged. The count never goes below zero, but an extra call with true at zero still
        /// fires both.
        /// </summary>
        public void UnblockEvents(bool fireEvents)
        {
            if (myEventsBlockedCnt > 0)
            {
                myEventsBlockedCnt--;
                unblockRecordEvents();
            }
            if (fireEvents && myEventsBlockedCnt == 0)
            {
                fireStructureChanged();
                fireDataChanged();
            }
        }

        public bool EventsBlocked
        {
            get
            {
                return myEventsBlockedCnt > 0;
            }
        }

        #endregion

        #region OSOptionChainSearch handling
        /// <summary>
        /// Returns an empty array, not null, before the search completes.
        /// </summary>
        public SearchedOption[] ValidOptions
        {
            get
            {
                if (mySearch.IsCompleted)
                {
                    return mySearch.Result.AllHits;
                }
                return new SearchedOption[0];
            }
        }

        /// <summary>
        /// Symbols come out in the same order as ValidOptions.
        /// </summary>
        public string[] ValidOptionSymbolNames
        {
            get
            {
                ArrayList optionNames = new ArrayList();
                foreach (SearchedOption opt in ValidOptions)
                {
                    optionNames.Add(opt.Symbol);
                }
                return (string[])optionNames.ToArray(typeof(string));
            }
        }

        #region Init/Deinit
        /// <summary>
        /// Both overloads dispose any old search and subscribe to Changed; a search already
        /// finished on creation gets the handler run synchronously, since no Changed event may
        /// follow.
        /// </summary>
        private void initSearch(Kit kit, NamedValues nvs)
        {
            deinitSearch();

            mySearch = new OSOptionChainSearch(kit, nvs);
            mySearch.Changed += new OSOptionChainSearchEventHandler(OnSearchStatusChangedEvent);
            if (!mySearch.IsSearching)
            {
                OnSearchStatusChangedEvent(mySearch);
            }
        }

        private void initSearch(Kit kit, string srch)
        {
            deinitSearch();

            mySearch = new OSOptionChainSearch(kit, srch);
            mySearch.Changed += new OSOptionChainSearchEventHandler(OnSearchStatusChangedEvent);
            if (!mySearch.IsSearching)
            {
                OnSearchStatusChangedEvent(mySearch);
            }
        }

        private void deinitSearch()
        {
            if (mySearch != null)
            {
                // A new delegate instance still unsubscribes, because delegate equality compares
                // target and method.
                mySearch.Changed -= new OSOptionChainSearchEventHandler(OnSearchStatusChangedEvent);
                mySearch.Dispose();
                mySearch = null;
            }
        }
        #endregion

        /// <summary>
        /// An error takes priority: StructureChanged fires so views can show ErrorText, and nothing
        /// is rebuilt; while still searching nothing happens; otherwise the total record is rebuilt
        /// from the result.
        /// </summary>
        private void OnSearchStatusChangedEvent(OSOptionChainSearch source)
        {
            if (mySearch.IsError)
            {
                fireStructureChanged();
                return;
            }

            if (mySearch.IsSearching)
            {
                return;
            }

            Log.Info("Search finished");

            initInstruments();
            fireStructureChanged();
        }
        #endregion

        #region OSTotalRecord handling
        #region Match quantity
        /// <summary>
        /// Starts true, so a set without a total record reports zero quantity.
        /// </summary>
        private bool myIsZeroQuantity = true;

        /// <summary>
        /// Becomes false at the first option record with a non-zero PositionQuantity; other record
        /// kinds are not checked.
        /// </summary>
        private void updateIsZeroQuantity()
        {
            foreach (IOSRecord record in myTotalRecord.AllRecords)
            {
                if (record is OSOptionRecord && ((record as OSOptionRecord).PositionQuantity != 0))
                {
                    myIsZeroQuantity = false;
                    return;
                }
            }
            myIsZeroQuantity = true;
        }

        public bool IsZeroQuantity
        {
            get { return myIsZeroQuantity; }
        }

        /// <summary>
        /// Raised after IsZeroQuantity has been recomputed, whether the trigger was the total
        /// record or SetValues.
        /// </summary>
        public event OSRecordSetEventHandler PositionQuantityChangedEvent;

        private void OnPositionQuantityChanged()
        {
            updateIsZeroQuantity();
            if (PositionQuantityChangedEvent != null) PositionQuantityChangedEvent(this);
        }
        #endregion

        #region Init/deinit from OSOptionChainSearch
        /// <summary>
        /// Defaults for the selection settings; the search-based constructors and SetValues
        /// overwrite all four.
        /// </summary>
        private OSOptionSelectionMode myOptSelMode = OSOptionSelectionMode.OutOfTheMoney;
        private int myNStrikes = 20;
        private bool myAllStrikes = false;
        private bool myHideZeroQtyLines = false; // for use with position import

        /// <summary>
        /// Builds a new total record from the completed search, carries state over from the old
        /// one, then swaps it in and subscribes to it.
        /// </summary>
        private void initInstruments()
        {
            // Before completion there is no result to select hits from.
            if (!mySearch.IsCompleted)
            {
                return;
            }

            // The search's flag causes exactly one rebuild to be skipped and is cleared here,
            // leaving the current total record in place.
            if (mySearch.mySettingNewBase)
            {
                mySearch.mySettingNewBase = false;
                return;
            }
            OSTotalRecord newTotal;
            SearchedOption[] selectedHits;

            // Import path: every strike around the mid strike is selected, then only hits whose
            // symbols occur in the import info are kept.
            if (myImportInfo != null) // for importing text options
            {
                int total = mySearch.Result.TotalStrikeCount;
                SearchedOption[] hits = mySearch.Result.SelectHits(mySearch.MidStrike, total, OptionSelectionMode);
                List<SearchedOption> hitlist = new List<SearchedOption>();
                foreach (SearchedOption hit in hits)
                {
                    if (myImportInfo.ContainsSymbol(hit.Symbol))
                    {
                        hitlist.Add(hit);
                    }
                }

                selectedHits = hitlist.ToArray();
                newTotal = new OSTotalRecord(myRecordSource, mySearch.UnderlyingSymbol, selectedHits, myValueLinkStringCreator);
            }
            else
            {
                // Example: with myAllStrikes false and myNStrikes 20, SelectHits gets n = 20
                // around MidStrike; with myAllStrikes true, n is the result's TotalStrikeCount.
                int n = myAllStrikes ? mySearch.Result.TotalStrikeCount : myNStrikes;
                selectedHits = mySearch.Result.SelectHits(mySearch.MidStrike, n, OptionSelectionMode);
                newTotal = new OSTotalRecord(myRecordSource, mySearch.UnderlyingSymbol, selectedHits, myValueLinkStringCreator);
            }

            NamedValues oldUdfs;

            // The new record is filled while the old one still exists, so its UDF values and
            // records can be copied across.
            if (myTotalRecord != null)
            {
                oldUdfs = myTotalRecord.GetUdfValues();
                newTotal.SetUdfValues(oldUdfs);
                newTotal.CloneNonZeroQtyRecordsFrom(myTotalRecord);
            }

            // Import values are applied after the carried-over UDF values, so they are written
            // last.
            if (myImportInfo != null) // for importing text options
            {
                newTotal.ImportUdfValues(myImportInfo);
                myImportInfo = null; // only once, IT'S FINISHED
            }

            if (myHideZeroQtyLines)
            {
                newTotal.DropNonZeroQtyRecords();
            }
            // The old record's handlers are detached and it is disposed before the new one becomes
            // current, so it raises nothing into this set afterwards.
            deinitInstruments();
            myTotalRecord = newTotal;
            myTotalRecord.DataChanged += new OSRecordEventHandler(OnTotalRecord_DataChanged);
            myTotalRecord.PositionQuantityChanged += OnPositionQuantityChanged;
            // A user valuation date set earlier is pushed to the new total record as well.
            if (IsUserValuationDate)
            {
                propagateValuationDate(myUserValuationDate);
            }
        }

        private void deinitInstruments()
        {
            if (myTotalRecord != null)
            {
                myTotalRecord.DataChanged -= OnTotalRecord_DataChanged;
                myTotalRecord.PositionQuantityChanged -= OnPositionQuantityChanged;
                myTotalRecord.Dispose();
                myTotalRecord = null;
            }
        }
        #endregion

        private void OnTotalRecord_DataChanged(IOSRecord source)
        {
            fireDataChanged();
        }


        /// <summary>
        /// NaN until a search exists and has completed; MinStrike and MaxStrike follow the same
        /// rule.
        /// </summary>
        public double StrikeInterval
        {
            get
            {
                if (mySearch == null || !mySearch.IsCompleted)
                    return double.NaN;

                return mySearch.Result.StrikeInterval;
            }
        }

        /// <summary>
        /// Mean over options of the first underlier, counting only defined volatilities; for
        /// example 0.20, undefined and 0.30 give 0.25, and no defined value gives NaN.
        /// </summary>
        public double MidVolatility
        {
            get
            {
                int count = 0;
                double sum = 0.0;
                foreach (OSOptionRecord rec in myTotalRecord.AllFirstUnderlierOptions)
                {
                    TVolatility vol = rec.Volatility;
                    if (vol.IsDefined())
                    {
                        count++;
                        sum += rec.Volatility.DoubleValue;
                    }
                }
                if (count != 0)
                {
                    return sum / count;
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// Returns the DTE of the first option whose value is not int.MinValue, and int.MinValue
        /// when none has one.
        /// </summary>
        public int AnyOptionDTE
        {
            get
            {
                int result;
                foreach (OSOptionRecord rec in TotalRecord.AllOptions)
                {
                    result = (int)rec.ReadFieldValue(StandardRecordFields.DTE, false);
                    if (result != int.MinValue)
                    {
                        return result;
                    }
                }
                return int.MinValue;
            }
        }

        public double MinStrike
        {
            get
            {
                if (mySearch == null || !mySearch.IsCompleted)
                    return double.NaN;

                return mySearch.Result.MinStrike;
            }
        }


        public double MaxStrike
        {
            get
            {
                if (mySearch == null || !mySearch.IsCompleted)
                    return double.NaN;

                return mySearch.Result.MaxStrike;
            }
        }

        #region UserValuationDate
        /// <summary>
        /// The undefined date means no user valuation date, so rebuilds push nothing.
        /// </summary>
        private Date myUserValuationDate = Value.UndefinedDate;

        public bool IsUserValuationDate
        {
            get
            {
                return Value.IsDefined(myUserValuationDate);
            }
        }

        public Date UserValuationDate
        {
            get
            {
                return myUserValuationDate;
            }
            // A new date goes at once to the current total record and is reapplied on each later
            // rebuild.
            set
            {
                if (myUserValuationDate == value) return;

                myUserValuationDate = value;
                propagateValuationDate(myUserValuationDate);
            }
        }

        private void propagateValuationDate(Date valuationDate)
        {
            if (myTotalRecord != null)
            {
                myTotalRecord.UserValuationDate = valuationDate;
            }
        }
        #endregion

        #region Find First above/below
        /// <summary>
        /// Both finders pass straight to the search, with an empty starting symbol by default.
        /// </summary>
        public string FindFirstPutSymbolBelow(double price, string startPut = "")
        {
            return mySearch.FindFirstPutSymbolBelow(price, startPut);
        }

        public string FindFirstCallSymbolAbove(double price, string startCall = "")
        {
            return mySearch.FindFirstCallSymbolAbove(price, startCall);
        }
        #endregion

        #endregion
    }
    #endregion
}
