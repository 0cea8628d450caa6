/*
 * Provides a record that averages the symbols a resolver finds for a root, a year and a season.
 * The constructor upper-cases and decodes the root, creates a SeasonAverageSymbolsResolver,
 * subscribes to its status and symbol events, and starts in Resolving status. Each time the
 * resolver is Ok, InitializeDataSource builds a SeasonAverageRecord over the resolved symbols,
 * places it in a cached proxy record, refreshes the ergonomic name and tooltip, and reports Ok. A
 * resolver error or an empty symbol set sets Error instead. GetRecord and GetErgonomicName return
 * cached objects with one added reference per call. dispose unsubscribes and releases the
 * resolver, the name and the proxy.
 */
using System;
using System.Globalization;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.RecordFunctions
{
    [Serializable]
    public class SeasonAverageRecordDataSource :
        RefCountedStatusSource, RecordDataSource
    {
        private Kit myKit;
        private string myRoot;
        private int myYear;
        private ESeason mySeason;
        /// <summary>
        /// When true, expired symbols join the active ones in the average, the name and the
        /// tooltip. When false, only active symbols count.
        /// </summary>
        private bool myUseExpired;

        private SeasonAverageSymbolsResolver myResolver;

        /// <summary>
        /// The same proxy object is kept across re-initializations; only its inner record is
        /// replaced through SetRecord.
        /// </summary>
        private SeasonAverageRecordProxy myRecord;

        private SimpleErgonomicName myErgonomicName;

        public SeasonAverageRecordDataSource(Kit kit, string root, int year, ESeason season,
            bool useExpired) :
            base(StatusCode.Resolving, new SimpleStatusDescription("Resolving"))
        {
            myKit = kit;
            // The root is upper-cased with the invariant culture before decoding, so "cl" and "CL"
            // resolve alike.
            myRoot = new SymbolName(root.ToUpper(CultureInfo.InvariantCulture)).Decoded;
            myYear = year;
            mySeason = season;
            myUseExpired = useExpired;
            myResolver = new SeasonAverageSymbolsResolver(myKit, myRoot, myYear, mySeason);
            // Subscribing comes before the status check so that a resolver finishing later still
            // reaches InitializeDataSource.
            myResolver.StatusChangedEvent += OnResolverStatusChanged;
            myResolver.SymbolsChanged += OnResolverSymbolsChanged;
            // If the resolver is already Ok, the record is built now; otherwise the first status
            // or symbols event builds it.
            if (myResolver.StatusCode == StatusCode.Ok)
                InitializeDataSource();
        }
        // ──────────────────────────────────────────────────────────────────
        public Record GetRecord()
        {
            // A caller may ask before resolution finishes. It then gets a proxy with no record set
            // yet, which InitializeDataSource fills later.
            if (myRecord == null)
                myRecord = new SeasonAverageRecordProxy(this);
            // Each call adds a reference for the caller to release; the one kept in myRecord is
            // released in dispose.
            myRecord.IncrementRefCount();
            return myRecord;
        }

        // ──────────────────────────────────────────────────────────────────
        public LiveFormatDef GetFormatDef() => myResolver.GetFormatDef();

        // ──────────────────────────────────────────────────────────────────
        public ErgonomicName GetErgonomicName()
        {
            // This builds a placeholder when InitializeDataSource has not yet set names. Both
            // forms are the function call: root "CL" and year 2020 give the season's function name
            // followed by "(CL, 2020)".
            if (myErgonomicName == null)
                myErgonomicName = new SimpleErgonomicName(SeasonAverageSymbolsResolver.
                    SeasonToFunctionName(mySeason, myUseExpired) + "(" + myRoot + ", " +
                        myYear.ToString() + ")",
                        SeasonAverageSymbolsResolver.
                            SeasonToFunctionName(mySeason, myUseExpired) + "(" + myRoot + ", " +
                        myYear.ToString() + ")", StatusCode.Ok);
            myErgonomicName.IncrementRefCount();
            return myErgonomicName;
        }

        // ──────────────────────────────────────────────────────────────────
        public TimeZoneOffset GetTimeZoneOffset() => myResolver.GetTimeZoneOffset();

        /// <summary>
        /// The tooltip stays empty until the first successful InitializeDataSource.
        /// </summary>
        private string myToolTipText = "";
        public string ToolTipText => myToolTipText;

        // ──────────────────────────────────────────────────────────────────
        protected override void dispose()
        {
            // Unsubscribing comes first so that no resolver callback can reach
            // InitializeDataSource after myResolver is null.
            if (myResolver != null)
            {
                myResolver.StatusChangedEvent -= OnResolverStatusChanged;
                myResolver.SymbolsChanged -= OnResolverSymbolsChanged;
                myResolver.DecrementRefCount();
                myResolver = null;
            }
            if (myErgonomicName != null)
            {
                myErgonomicName.DecrementRefCount();
                myErgonomicName = null;
            }
            if (myRecord != null)
            {
                myRecord.DecrementRefCount();
                myRecord = null;
            }
        }

        // ──────────────────────────────────────────────────────────────────
        private void InitializeDataSource()
        {
            // OnResolverStatusChanged also calls this for states other than Error, such as
            // Resolving. Those states return here and keep the current status.
            if (myResolver.StatusCode != StatusCode.Ok)
                return;
            if (myUseExpired)
            {
                // This is an error only when both lists are empty; a season with only expired
                // symbols still averages.
                if (myResolver.ActiveSymbols.Length == 0 && myResolver.ExpiredSymbols.Length == 0)
                {
                    SetStatus(StatusCode.Error,
                        new SimpleStatusDescription("No mathcing symbols"));
                    return;
                }
                Record r = new SeasonAverageRecord(myKit,
                    myResolver.ExpiredSymbols, myResolver.ActiveSymbols);
                if (myRecord == null)
                    myRecord = new SeasonAverageRecordProxy(this);
                myRecord.SetRecord(r);
                // The local reference is released once the record has been passed to the proxy.
                r.DecrementRefCount();
                // Example: expired [A, B] and active [C] give "(A + B" after the first loop, then
                // " + C", and then ") / 3", making "(A + B + C) / 3".
                var name = "(";
                if (myResolver.ExpiredSymbols.Length > 0)
                {
                    for (var i = 0; i < myResolver.ExpiredSymbols.Length - 1; i++)
                        name += myResolver.ExpiredSymbols[i] + " + ";

                    name += myResolver.ExpiredSymbols[myResolver.ExpiredSymbols.Length - 1];
                }
                if (myResolver.ActiveSymbols.Length > 0)
                {
                    // A bare "(" has length 1, so this keeps a leading separator out when no
                    // expired symbol was appended.
                    if (name.Length > 2)
                        name += " + ";
                    for (var i = 0; i < myResolver.ActiveSymbols.Length - 1; i++)
                        name += myResolver.ActiveSymbols[i] + " + ";

                    name += myResolver.ActiveSymbols[myResolver.ActiveSymbols.Length - 1];
                }
                name += ") / " + (myResolver.ExpiredSymbols.Length + myResolver.ActiveSymbols.Length).ToString();
                // The first name is the function call form and the second is the averaging
                // expression built above.
                if (myErgonomicName == null)
                    myErgonomicName = new SimpleErgonomicName("", "");
                myErgonomicName.SetNames(SeasonAverageSymbolsResolver.
                    SeasonToFunctionName(mySeason, myUseExpired) + "(" + myRoot + ", " +
                        myYear.ToString() + ")",
                     name);
            }
            else
            {
                // Without expired symbols, an empty active list is an error even if expired
                // symbols exist.
                if (myResolver.ActiveSymbols.Length == 0)
                {
                    SetStatus(StatusCode.Error,
                        new SimpleStatusDescription("All symbols have expired"));
                    return;
                }
                // An empty expired list keeps expired contracts out of the average.
                Record r = new SeasonAverageRecord(myKit,
                     new string[0], myResolver.ActiveSymbols);
                if (myRecord == null)
                    myRecord = new SeasonAverageRecordProxy(this);
                myRecord.SetRecord(r);
                r.DecrementRefCount();
                var name = "(";
                for (var i = 0; i < myResolver.ActiveSymbols.Length - 1; i++)
                    name += myResolver.ActiveSymbols[i] + " + ";

                name += myResolver.ActiveSymbols[myResolver.ActiveSymbols.Length - 1];
                name += ") / " + myResolver.ActiveSymbols.Length.ToString();
                if (myErgonomicName == null)
                    myErgonomicName = new SimpleErgonomicName("", "");
                myErgonomicName.SetNames(SeasonAverageSymbolsResolver.
                    SeasonToFunctionName(mySeason, myUseExpired) + "(" + myRoot + ", " +
                        myYear.ToString() + ")",
                     name);
            }
            // The tooltip and Ok status come only after the record and names are in place. The
            // error returns above skip both and leave any earlier record and names unchanged.
            SetToolTipText();
            SetStatus(StatusCode.Ok, myResolver.StatusDescription);
        }

        // ──────────────────────────────────────────────────────────────────
        private void OnResolverStatusChanged(StatusSource source)
        {
            // An error is passed through with the resolver's description. Any other status retries
            // initialization, which does nothing unless the status is Ok.
            if (myResolver.StatusCode == StatusCode.Error)
                SetStatus(StatusCode.Error, myResolver.StatusDescription);
            else
                InitializeDataSource();
        }

        // ──────────────────────────────────────────────────────────────────
        private void OnResolverSymbolsChanged() => InitializeDataSource();

        // ──────────────────────────────────────────────────────────────────
        private void SetToolTipText()
        {
            // Follows the same pattern as the name, but puts a space before the closing
            // parenthesis. Expired [A] and active [B, C] give "(A + B + C ) / 3".
            var ttt = "(";
            if (myUseExpired)
            {
                if (myResolver.ExpiredSymbols.Length > 0)
                {
                    for (var i = 0; i < myResolver.ExpiredSymbols.Length - 1; i++)
                        ttt += myResolver.ExpiredSymbols[i] + " + ";

                    ttt += myResolver.ExpiredSymbols[myResolver.ExpiredSymbols.Length - 1];
                }
                if (myResolver.ActiveSymbols.Length > 0)
                {
                    // Here a bare "(" is length 1, so any appended expired symbol makes the length
                    // greater than 1 and adds the separator.
                    if (ttt.Length > 1)
                        ttt += " + ";

                    for (var i = 0; i < myResolver.ActiveSymbols.Length - 1; i++)
                        ttt += myResolver.ActiveSymbols[i] + " + ";

                    ttt += myResolver.ActiveSymbols[myResolver.ActiveSymbols.Length - 1];
                }
                ttt += " ) / " + (myResolver.ExpiredSymbols.Length + myResolver.ActiveSymbols.Length).ToString();
            }
            else
            {
                // This relies on InitializeDataSource having already returned when ActiveSymbols
                // is empty. Otherwise the index Length - 1 below would be -1.
                for (var i = 0; i < myResolver.ActiveSymbols.Length - 1; i++)
                    ttt += myResolver.ActiveSymbols[i] + " + ";

                ttt += myResolver.ActiveSymbols[myResolver.ActiveSymbols.Length - 1];
                ttt += " ) / " + myResolver.ActiveSymbols.Length.ToString();
            }
            myToolTipText = ttt;
        }
    }
}
