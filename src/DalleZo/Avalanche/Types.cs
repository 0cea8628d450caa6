/*
 * Wraps instrument symbol names and describes instrument kinds. A SymbolName keeps the name it was
 * built from and the name a global mapper delegate turned it into, and raises a static event when
 * the two differ. SymbolNameMappingTracker listens to that event while started and collects
 * original-to-decoded names. SymbolType pairs integer type codes with short and long display names
 * held in one static table. The entries of that table also supply the shared instances returned by
 * the named properties and the lookups.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DalleZo.Utility;
using System.Collections;
using System.Globalization;
using System.Text;

namespace DalleZo.Avalanche
{
    #region SymbolName Generic Future Symbol Names - FSSymbol_Canon

    /// <summary>
    /// Equality, ordering and hashing use the mapped name only, so two values built from different
    /// originals that map to the same name are equal. A default instance holds null for both names;
    /// it equals other default instances and hashes to 0.
    /// </summary>
    [Serializable]
    public struct SymbolName : IComparable, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Checked on every construction, including deserialization; while it is null, names are
        /// kept unchanged, IsMapped stays false and no mapped event fires.
        /// </summary>
        public static SymbolNameMapperDelegate GlobalSymbolNameMapper = null;

        #region Private Data

        private String myOriginalSymbolName;
        private string mySymbolName;

        #endregion // Private Data

        #region Constructors

        /// <summary>
        /// In a struct constructor, every field must be assigned before instance members can be
        /// used. That is why the mapper call is static and comes first, and the event fires last,
        /// when Original and Value hold their final values.
        /// </summary>
        public SymbolName(string s)
        {            
            myOriginalSymbolName = s;
            mySymbolName = MapSymbolNameIfNeeded(s);
            FireSymbolNameMappedIfNeeded();            
        }

        /// <summary>
        /// GetObjectData stores only the mapped name, so here that stored name becomes Original and
        /// passes through the current mapper again. After a round trip, Original is the previously
        /// mapped name, not the name first given.
        /// </summary>
        public SymbolName(SerializationInfo info, StreamingContext context)
        {
            string newName = info.GetString("mySymbolName");
            myOriginalSymbolName = newName;
            mySymbolName = MapSymbolNameIfNeeded(newName);
            FireSymbolNameMappedIfNeeded();
        }
        #endregion // Constructors

        #region Implementation of ISerializable

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("mySymbolName", this.mySymbolName);
        }

        #endregion // Implementation of ISerializable

        #region Public Overrides

        public override string ToString()
        {
            return mySymbolName;
        }
        public int CompareTo(Object other)
        {
            SymbolName otherSym = (SymbolName)other;
            // Orders by the mapped names using the current culture's string comparison, while ==
            // compares them ordinally; the argument must be a boxed SymbolName or the cast throws.
            return mySymbolName.CompareTo(otherSym.mySymbolName);
        }

        public static bool operator == (SymbolName a, SymbolName b)
        {
            return a.ToString() == b.ToString();
        }
        public static bool operator != (SymbolName a, SymbolName b)
        {
            return a.ToString() != b.ToString();
        }
        
        public override bool Equals(object other)
        {
            return other != null && other is SymbolName && this == (SymbolName)other;
        }
		public override int GetHashCode()
		{
			// Agrees with ==, under which two null names are equal.
			if(mySymbolName == null)
				return 0;
			return mySymbolName.GetHashCode();
		}
	
        #endregion // Public Overrides

        #region Public API SymbolName

        [XmlAttribute("value")]
        public String Value 
        {
            get
            {
                return mySymbolName;
            }
            // Setting replaces only the mapped name: the mapper does not run, no event fires and
            // Original keeps its old value, so IsMapped afterwards compares against that old
            // value.
            set
            {
                Param.NotNull(value);
                mySymbolName = value;
            }
        }

        /// <summary>
        /// Encoded, Decoded and Normalized each pass the mapped name, never Original, to
        /// SymbolNameEncoder.
        /// </summary>
        public string Encoded
        {
            get
            {
                return SymbolNameEncoder.Encode(mySymbolName);
            }        
        }

        public string Decoded
        {
            get
            {
                return SymbolNameEncoder.Decode(mySymbolName);
            }  
        }

        public string Normalized
        {
            get
            {
                return SymbolNameEncoder.Normalize(mySymbolName);
            }
        }

        public string Original
        {
            get
            {
                return myOriginalSymbolName;
            }
        }

        /// <summary>
        /// String inequality compares text, so a mapper that handles a name but returns the same
        /// text leaves this false and fires no event.
        /// </summary>
        public bool IsMapped
        {
            get
            {
                return myOriginalSymbolName != mySymbolName;
            }
        }

        #endregion // Public API SymbolName

        #region SymbolNameMappedEvent

        /// <summary>
        /// Static, so every subscriber hears about mappings from every SymbolName built anywhere in
        /// the process, and the event keeps each subscriber reachable until it unsubscribes.
        /// </summary>
        public static event SymbolNameEventHandler SymbolNameMappedEvent;

        private void FireSymbolNameMappedIfNeeded()
        {
            if(SymbolNameMappedEvent != null && IsMapped)
                SymbolNameMappedEvent(this);
        }

        /// <summary>
        /// When the mapper reports isHandled as false, its newName output is ignored; when it
        /// reports true, newName is used as given, even if null.
        /// </summary>
        private static string MapSymbolNameIfNeeded(string originalSymbolName)
        {
            if(GlobalSymbolNameMapper != null)
            {                
                bool isHandled;
                string newName;
                GlobalSymbolNameMapper(originalSymbolName, out isHandled, out newName);
                
                return isHandled ? newName : originalSymbolName;
            }
            else
                return originalSymbolName;
        }
        

        #endregion

    }

    /// <summary>
    /// Between Start and Stop, records each mapped name the first time its original is seen. Keys
    /// are the original trimmed and upper-cased with the invariant culture, so " abc " and "ABC"
    /// share one entry; values are the Decoded form of the mapped name.
    /// </summary>
    public class SymbolNameMappingTracker : IDisposable
    {
        bool myIsStarted = false;
        Hashtable myMap = new Hashtable();
        public SymbolNameMappingTracker(bool start)
        {
            if(start)
                Start(false);
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Clearing happens before the started check, so Start(true) on a running tracker empties
        /// the map without subscribing twice.
        /// </summary>
        public void Start(bool clear)
        {
            if(clear)
                Clear();
            if(myIsStarted)
                return;
            
            SymbolName.SymbolNameMappedEvent += new SymbolNameEventHandler(OnSymbolNameMapped);
            myIsStarted = true;
        }

        /// <summary>
        /// Removing a freshly built delegate works because delegates with the same target and
        /// method compare equal. The map is kept, so its contents stay readable after Dispose.
        /// </summary>
        public void Stop()
        {
            if(!myIsStarted)
                return;
            
            SymbolName.SymbolNameMappedEvent -= new SymbolNameEventHandler(OnSymbolNameMapped);            
            myIsStarted = false;
        }

        public void Clear()
        {
            myMap.Clear();
        }

        public bool IsStarted
        {
            get { return myIsStarted;}
        }
        
        void OnSymbolNameMapped(SymbolName symbolName)
        {
            string key = symbolName.Original.Trim().ToUpper(CultureInfo.InvariantCulture);
            // Later mappings of the same key are ignored, even if they produce a different name.
            if(!myMap.ContainsKey(key))
            {
                string newSymbolName = symbolName.Decoded;
                myMap[key] = newSymbolName;
            }
        }

        /// <summary>
        /// Returns the live table, not a copy, so callers see later additions and Clear.
        /// </summary>
        public Hashtable Map
        {
            get { return myMap; }
        }

    }
    #endregion // Name Mappers
    #region SymbolType

    /// <summary>
    /// Instances carry only a type code and do not override Equals, so two instances with the same
    /// code are equal only if they are the same object. The table's shared instances, reached
    /// through the properties, FromTypeCode, Parse and AsArray, make that hold; the public
    /// constructor and Unclassified create fresh objects. Compare TypeCode when the source of an
    /// instance is unknown.
    /// </summary>
    public class SymbolType
    {
        public const int NONE		 = -1;
        public const int INDEX		 = 0;
        public const int INDEX_OPTION	 = 1;
        public const int FUTURE		 = 2;
        public const int FUTURE_OPTION = 3;
        public const int EQUITY		 = 4;
        public const int EQUITY_OPTION = 5;
        public const int PLATTS		 = 6;
        public const int EQUITY_FUTURE = 7;
        public const int SPREAD		 = 8;
        public const int TERMED_SUPPLIER = 11;
        public const int CASH_PRICE	 = 12;
        public const int CASH_BOND	 = 13;
        public const int FOREX		 = 14; 
        public const int LME_SPREAD   = 15;
        public const int LME_WAREHOUSE = 16;
        public const int CURRENCY_OPTION = 17;
        public const int MONEY_FUND = 18;
        public const int MUTUAL_FUND = 19;
        public const int GARVIN_BOND = 20;

        // The same codes under the names the symbol search protocol uses.
        public const int UNDEF = NONE;
        public const int INDEX_TYPE = INDEX;
        public const int INDEXOPTIONS_TYPE = INDEX_OPTION;
        public const int FUTURE_TYPE = FUTURE;
        public const int FUTUREOPTIONS_TYPE = FUTURE_OPTION;
        public const int EQUITY_TYPE = EQUITY;
        public const int SINGLESTOCKFUTURE_TYPE = EQUITY_FUTURE;
        public const int EQUITYOPTIONS_TYPE = EQUITY_OPTION;
        public const int SYMBOLPLATTSINSTRUMENT_TYPE = PLATTS;
        public const int SPREAD_TYPE = SPREAD;
        public const int TERMED_SUPPLIER_TYPE = TERMED_SUPPLIER;
        public const int CASHPRICE_TYPE = CASH_PRICE;
        public const int CASHBOND_TYPE = CASH_BOND;
        public const int FOREXPRICE_TYPE = FOREX;
        public const int LMEOPTSPREAD_TYPE = LME_SPREAD;
        public const int LMEWARE_TYPE = LME_WAREHOUSE;

        // The shared instances under the names the symbol search protocol uses; Unclassified has no
        // table entry, so it is a fresh instance of NONE.
        public static SymbolType Index { get { return FromTypeCode(INDEX); } }
        public static SymbolType IndexOption { get { return FromTypeCode(INDEX_OPTION); } }
        public static SymbolType Future { get { return FromTypeCode(FUTURE); } }
        public static SymbolType FutureOption { get { return FromTypeCode(FUTURE_OPTION); } }
        public static SymbolType Equity { get { return FromTypeCode(EQUITY); } }
        public static SymbolType SingleStockFuture { get { return FromTypeCode(EQUITY_FUTURE); } }
        public static SymbolType EquityOption { get { return FromTypeCode(EQUITY_OPTION); } }
        /// <summary>
        /// Option returns the same shared instance as FutureOption.
        /// </summary>
        public static SymbolType Option { get { return FromTypeCode(FUTURE_OPTION); } }
        public static SymbolType SymbolSpreadInstrument { get { return FromTypeCode(SPREAD); } }
        public static SymbolType PlattsCategory { get { return FromTypeCode(PLATTS); } }
        public static SymbolType TermedSupplier { get { return FromTypeCode(TERMED_SUPPLIER); } }
        public static SymbolType CashPrice { get { return FromTypeCode(CASH_PRICE); } }
        public static SymbolType CashBond { get { return FromTypeCode(CASH_BOND); } }
        public static SymbolType Forex { get { return FromTypeCode(FOREX); } }
        public static SymbolType LmeOptionSpread { get { return FromTypeCode(LME_SPREAD); } }
        public static SymbolType LmeWarehouse { get { return FromTypeCode(LME_WAREHOUSE); } }
        public static SymbolType Unclassified { get { return new SymbolType(NONE); } }

        private int myTypeCode;

        /// <summary>
        /// Any integer is accepted; codes missing from the table get empty names.
        /// </summary>
        public SymbolType(int typeCode)
        {
            myTypeCode = typeCode;
        }

        public int TypeCode
        {
            get 
            { 
                return myTypeCode; 
            }
        }

        public bool IsOption 
        {
            get 
            { 
                // Only these three codes count; CURRENCY_OPTION is not among them, so it reports
                // false.
                switch(myTypeCode)
                {
                    case INDEX_OPTION:
                    case FUTURE_OPTION:
                    case EQUITY_OPTION:
                        return true;
                        
                    default:
                        return false;
                }
            }
        }

        public string LongName
        {
            get
            {
                // Linear search of the table; NONE and codes without a record give an empty
                // string, which ToString then returns too.
                foreach (SymbolTypeRecord rec in ourSymbolTypeRecords)                
                    if (myTypeCode == rec.TypeCode)
                        return rec.LongName;
                return "";
            }
        }

        public string ShortName
        {
            get
            {
                foreach (SymbolTypeRecord rec in ourSymbolTypeRecords)                
                    if (myTypeCode == rec.TypeCode)
                        return rec.ShortName;
                return "";
            }
        }

        public override string ToString()
        {
            return LongName;        
        }

        /// <summary>
        /// Follows table order, not code order: EQUITY_FUTURE (7) comes before PLATTS (6). NONE has
        /// no record, so it is absent.
        /// </summary>
        public static SymbolType[] AsArray()
        {
            ArrayList symbolTypesAL = new ArrayList();
            foreach (SymbolTypeRecord rec in ourSymbolTypeRecords)            
                symbolTypesAL.Add(rec.SymbolType);

            return (SymbolType[]) symbolTypesAL.ToArray(typeof(SymbolType));
        }

        /// <summary>
        /// Upper-cases with the current culture, then trims, and checks each record's short name
        /// before its long name; the first record in table order wins. For example, " fut " becomes
        /// "FUT" and matches the short name Fut, giving the FUTURE instance, while "stock" matches
        /// EQUITY by either name. A null argument throws, and an unmatched name gives null.
        /// </summary>
        public static SymbolType Parse(string shortOrLongName)
        {
            string name = shortOrLongName.ToUpper().Trim();
            foreach (SymbolTypeRecord rec in ourSymbolTypeRecords)
            {
                if (rec.ShortName.ToUpper() == name)
                    return rec.SymbolType;
                if (rec.LongName.ToUpper() == name)
                    return rec.SymbolType;
            }     
            return null;
        }

        public static bool IsValidName(string shortOrLongName)
        {
            return Parse(shortOrLongName) != null;
        }

        public static SymbolType FromTypeCode(int symbolTypeCode)
        {
            // NONE is checked first, so it gives null even though Unclassified represents it;
            // unknown codes also give null.
            if (symbolTypeCode == NONE)
                return null;

            foreach (SymbolTypeRecord rec in ourSymbolTypeRecords)
                if (rec.TypeCode == symbolTypeCode)
                    return rec.SymbolType;
            return null;
        }

        /// <summary>
        /// Each record builds the one SymbolType instance that all lookups hand out for its code.
        /// Codes absent here, such as NONE, have no shared instance.
        /// </summary>
        private static readonly SymbolTypeRecord[] ourSymbolTypeRecords = 
            new SymbolTypeRecord[]
            {
                new SymbolTypeRecord(SymbolType.INDEX, "Ind", "Index"),
                new SymbolTypeRecord(SymbolType.INDEX_OPTION, "IndOp", "Index Option"),
                new SymbolTypeRecord(SymbolType.FUTURE, "Fut", "Future"),
                new SymbolTypeRecord(SymbolType.FUTURE_OPTION, "FutOp", "Future Option"),
                new SymbolTypeRecord(SymbolType.EQUITY, "Stock", "Stock"),
                new SymbolTypeRecord(SymbolType.EQUITY_OPTION, "StockOp", "Stock Option"),
                new SymbolTypeRecord(SymbolType.EQUITY_FUTURE, "SSF", "Single Stock Future"),
                new SymbolTypeRecord(SymbolType.PLATTS, "PLATTS", "PLATTS"),
                new SymbolTypeRecord(SymbolType.SPREAD, "FutSprd", "Future Spread"),
                new SymbolTypeRecord(SymbolType.TERMED_SUPPLIER, "TermSupl", "Termed Supplier"),
                new SymbolTypeRecord(SymbolType.CASH_PRICE, "CshPrice", "Cash Price"),
                new SymbolTypeRecord(SymbolType.CASH_BOND, "CshBond", "Cash Bond"),
                new SymbolTypeRecord(SymbolType.FOREX, "Forex", "Forex"),
                new SymbolTypeRecord(SymbolType.LME_SPREAD, "LMESp", "LME Spread"),
                new SymbolTypeRecord(SymbolType.LME_WAREHOUSE, "LMEWh", "LME Warehouse"),
                new SymbolTypeRecord(SymbolType.CURRENCY_OPTION, "CurOp", "Currency Option"),
                new SymbolTypeRecord(SymbolType.MONEY_FUND, "MonFnd", "Money Fund"),
                new SymbolTypeRecord(SymbolType.MUTUAL_FUND, "MutFnd", "Mutual Fund"),
                new SymbolTypeRecord(SymbolType.GARVIN_BOND, "GBond", "Garvin Bond"),
            };

        private class SymbolTypeRecord
        {
            public readonly int TypeCode;
            public readonly string LongName;
            public readonly string ShortName;
            public readonly SymbolType SymbolType;

            /// <summary>
            /// Takes the short name before the long name, the reverse of the order in which the
            /// fields are declared.
            /// </summary>
            public SymbolTypeRecord(int typeCode, string shortName, string longName)
            {
                TypeCode = typeCode;
                ShortName = shortName;
                LongName = longName;
                SymbolType = new SymbolType(typeCode);
            }
        }
    }
    #endregion // SymbolType
}
