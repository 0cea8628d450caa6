/*
 * Defines the record fields that option-source analytics adds to instruments and the set of
 * theoretical-price modes. OSFields creates each field with a name, short name and value type, and
 * gathers all twenty in one array and one RecordFieldSet. It finds fields by set membership or by
 * case-insensitive name. OSTheoreticalPriceMode is a closed set of instances compared by Id. It
 * maps most modes to the standard field that supplies the price, and resolves user text by
 * one-letter id or description prefix, falling back to Market.
 */
using System;

using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
	public class OSFields
    {
        public static bool IsOSField(RecordField fld)
        {
            return All.Contains(fld);
        }

		
        /// <summary>
        /// Each field gets a name, a short name and the type of value it carries.
        /// </summary>
        public static readonly RecordField PC = new RecordField("P/C", "P/C", typeof(string));
        public static readonly RecordField Qty = new RecordField("Qty", "Qty", typeof(int));
        public static readonly RecordField U = new RecordField("Update", "Upd", typeof(string));
        /// <summary>
        /// The field named Price hides the Price type inside this class, which is why the field
        /// types name it as DalleZo.Avalanche.Price.
        /// </summary>
        public static readonly RecordField Price = new RecordField("Price", "Pr", typeof(DalleZo.Avalanche.Price));
        public static readonly RecordField Value = new RecordField("Value", "Val", typeof(DalleZo.Avalanche.Price));
        public static readonly RecordField DTE_OS = new RecordField("DTE OS", "DTE OS", typeof(int));
        public static readonly RecordField DPY_OS = new RecordField("DPY OS", "DPY OS", typeof(int));
        public static readonly RecordField TotalPL = new RecordField("Sum P/L", "Sum P/L", typeof(DalleZo.Avalanche.Price));
        public static readonly RecordField SinglePL = new RecordField("P/L", "P/L", typeof(DalleZo.Avalanche.Price));
        public static readonly RecordField USD_Price = new RecordField("$Price", "$Pr", typeof(TCurrency));
        public static readonly RecordField USD_Value = new RecordField("$Value", "$Val", typeof(TCurrency));
        public static readonly RecordField USD_TotalPL = new RecordField("$Sum P/L", "$Sum P/L", typeof(TCurrency));
        public static readonly RecordField USD_SinglePL = new RecordField("$P/L", "$P/L", typeof(TCurrency));
        public static readonly RecordField USD_Theta = new RecordField("$Theta", "$Th", typeof(TCurrency));
        public static readonly RecordField USD_Vega = new RecordField("$Vega", "$Vg", typeof(TCurrency));
		
        /// <summary>
        /// BidAskSize, BidAsk, USD_Change and USD_Last are the fields
        /// BaseOSACalculator.IsOSCalculatedField recognises and builds from instrument data.
        /// </summary>
        public static readonly RecordField BidAskSize = new RecordField("Size", "Size", typeof(string));
        public static readonly RecordField BidAsk = new RecordField("Bid/Ask", "B/A", typeof(string));
        public static readonly RecordField USD_Change = new RecordField("$Change", "$Chg", typeof(TCurrency));
		public static readonly RecordField USD_Last = new RecordField("$Last", "$L", typeof(TCurrency));
		public static readonly RecordField USD_Delta = new RecordField("$Delta", "$Dl", typeof(TCurrency));		

        /// <summary>
        /// Static fields initialize in textual order, so this array must stay below the fields it
        /// lists; moved above them it would hold nulls.
        /// </summary>
        private static readonly RecordField[] _All = { 
                PC,
                Qty,
                U,
                Price,
                Value,
                DTE_OS,
                DPY_OS,
                TotalPL,
                SinglePL,
                USD_Price,
                USD_Value,
                USD_TotalPL,
                USD_SinglePL,
                USD_Theta,
		        USD_Vega,
                
                BidAskSize,
                BidAsk,
                USD_Change,
        		USD_Last,
        		USD_Delta
        };
        
        /// <summary>
        /// IsOSField tests membership in this set, which is built from _All.
        /// </summary>
        public static readonly RecordFieldSet All = new RecordFieldSet(_All);
        
        /// <summary>
        /// Filled on the first GetRecordFieldByName call, keyed by the invariant-culture upper-case
        /// field name.
        /// </summary>
        private static System.Collections.Hashtable ourRecordFieldByNameMap = null;
        /// <summary>
        /// Case-insensitive lookup: "sum p/l" and "SUM P/L" both find TotalPL, and an unknown name
        /// gives null. Building the map throws if two names differ only by case, since
        /// Hashtable.Add rejects duplicate keys.
        /// </summary>
        public static RecordField GetRecordFieldByName(string name)
        {
            if (ourRecordFieldByNameMap == null)
            {
                ourRecordFieldByNameMap = new System.Collections.Hashtable();
                foreach (RecordField fld in _All)
                {
                    ourRecordFieldByNameMap.Add(fld.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), fld);
                }
            }
            return ourRecordFieldByNameMap[name.ToUpper(System.Globalization.CultureInfo.InvariantCulture)] as RecordField;
        }
	}


    /// <summary>
    /// Enum-like set of ways to pick the theoretical price; the constructor is private, so only the
    /// static instances below exist, and identity is the one-letter Id.
    /// </summary>
    public class OSTheoreticalPriceMode
    {
    	
        private string myId;
        private string myDescription;
        private OSTheoreticalPriceMode(string id, string description)
        {
            myId = id;
            myDescription = description;
        }

        public string Id
        {
            get { return myId; }
        }

        public string Description
        {
            get { return myDescription; }
        }

        /// <summary>
        /// Compares Id strings, so instances with the same Id count as the same mode.
        /// </summary>
        public bool IsEqualTo(OSTheoreticalPriceMode other)
        {
            return this.Id == other.Id;
        }

        public bool IsLast
        {
            get { return IsEqualTo(Last);}
        }

        public bool IsSettle
        {
            get { return IsEqualTo(Settle);}
        }

        public bool IsRecent
        {
            get { return IsEqualTo(Recent);}
        }

        public bool IsBid
        {
            get { return IsEqualTo(Bid);}
        }

        public bool IsAsk
        {
            get { return IsEqualTo(Ask);}
        }

        public bool IsMidPoint
        {
            get { return IsEqualTo(MidPoint);}
        }

        public bool IsMarket
        {
            get { return IsEqualTo(Market);}
        }

        public bool IsNewSettle
        {
            get { return IsEqualTo(NewSettle);}
        }
        public bool IsThValue
        {
            get { return IsEqualTo(ThValue); }
        }

        public bool IsUserDefined
        {
            get { return IsEqualTo(UserDefined); }
        }

        public bool IsFromUdfIV
        {
            get { return IsEqualTo(FromUdfIV); }
        }

        public bool IsFromOldSetIV
        {
            get { return IsEqualTo(FromOldSetIV); }
        }

        /// <summary>
        /// True for ImpVol and OldSetIV, the two modes that GetRecordField maps to no record field.
        /// </summary>
        public bool IsFromVolatility
        {
            get { return IsFromUdfIV || IsFromOldSetIV; }
        }
        
        public bool IsRecordField
        {
            get { return GetRecordField() != null;}
        }


        /// <summary>
        /// Maps each mode to the instrument field that supplies its price; Settle reads PREV_SETTLE
        /// while NewSettle reads NEW_SETTLE. UserDefined, ImpVol and OldSetIV fall through to null,
        /// which makes IsRecordField false.
        /// </summary>
        public RecordField GetRecordField()
        {
        	RecordField  fld = null;
        	
        	if (IsLast)
        		fld = StandardRecordFields.LAST;
        	else if (IsSettle)
        		fld = StandardRecordFields.PREV_SETTLE;
        	else if (IsRecent)
        		fld = StandardRecordFields.RECENT;
        	else if (IsBid)
        		fld = StandardRecordFields.BID;
        	else if (IsAsk)
        		fld = StandardRecordFields.ASK;
        	else if (IsMidPoint)
        		fld = StandardRecordFields.MIDPOINT;
        	else if (IsMarket)
        		fld = StandardRecordFields.MARKET;
        	else if (IsNewSettle)
        		fld = StandardRecordFields.NEW_SETTLE;
        	else if (IsThValue)
        		fld = BlackScholesRecordFields.TheoreticalPrice;
        	
        	return fld;
        }

        /// <summary>
        /// Case-insensitive exact match on Id; an unmatched id returns Default (Market) rather than
        /// null.
        /// </summary>
        public static OSTheoreticalPriceMode FromId(string id)
        {
            string idUp = id.ToUpper();
            foreach (OSTheoreticalPriceMode x in All)
            {
                if (x.Id.ToUpper() == idUp)
                    return x;
            }
            return OSTheoreticalPriceMode.Default;
        }

        /// <summary>
        /// Prefix match on description in the order of All, so the first match wins: "Ol" returns
        /// Settle (description "OldSet") before OldSetIV, and "Ma" returns Market. An empty string
        /// matches Last.
        /// </summary>
        public static OSTheoreticalPriceMode FromDescription(string description)
        {
            description = description.ToUpper();
            foreach (OSTheoreticalPriceMode x in All)
            {
                if (x.Description.ToUpper().StartsWith(description))
                    return x;
            }
            return OSTheoreticalPriceMode.Default;
        }

        /// <summary>
        /// One character is treated as an id and anything longer as a description prefix: "O" gives
        /// OldSetIV, but "Ol" gives Settle.
        /// </summary>
        public static OSTheoreticalPriceMode Find(string srchString)
        {
            if (srchString.Length == 1)
                return FromId(srchString);
            return FromDescription(srchString);
        }

        public static readonly OSTheoreticalPriceMode Last = new OSTheoreticalPriceMode("L", "Last");
        public static readonly OSTheoreticalPriceMode Settle = new OSTheoreticalPriceMode("S", "OldSet");
        public static readonly OSTheoreticalPriceMode Recent = new OSTheoreticalPriceMode("R", "Recent");
        public static readonly OSTheoreticalPriceMode Bid = new OSTheoreticalPriceMode("B", "Bid");
        public static readonly OSTheoreticalPriceMode Ask = new OSTheoreticalPriceMode("A", "Ask");
        public static readonly OSTheoreticalPriceMode MidPoint = new OSTheoreticalPriceMode("D", "Midpoint");
        public static readonly OSTheoreticalPriceMode Market = new OSTheoreticalPriceMode("M", "Market");
        public static readonly OSTheoreticalPriceMode NewSettle = new OSTheoreticalPriceMode("N", "New Settle");
        public static readonly OSTheoreticalPriceMode ThValue = new OSTheoreticalPriceMode("T", "TheoreticalPrice");
        public static readonly OSTheoreticalPriceMode UserDefined = new OSTheoreticalPriceMode("U", "User Defined");
        public static readonly OSTheoreticalPriceMode FromUdfIV = new OSTheoreticalPriceMode("V", "ImpVol");
        public static readonly OSTheoreticalPriceMode FromOldSetIV = new OSTheoreticalPriceMode("O", "OldSetIV");
        
        /// <summary>
        /// The order here sets precedence for FromDescription prefix matches; the array must stay
        /// below the instances for the same static-initialization reason as OSFields._All.
        /// </summary>
        public static readonly OSTheoreticalPriceMode[] All = new OSTheoreticalPriceMode[]
        {
        	Last, 
        	Settle,
        	NewSettle,
        	Recent,
        	Bid,
        	Ask,
        	MidPoint,
        	Market,
        	ThValue
            , UserDefined

            , FromUdfIV, FromOldSetIV
        };
        
        /// <summary>
        /// Omits ThValue, FromUdfIV and FromOldSetIV.
        /// </summary>
        public static readonly OSTheoreticalPriceMode[] AllForNonOption = new OSTheoreticalPriceMode[]
        {
        	Last, 
        	Settle,
        	NewSettle,
        	Recent,
        	Bid,
        	Ask,
        	MidPoint,
        	Market
            , UserDefined
        };
        


        /// <summary>
        /// Fallback for FromId, FromDescription and Find when nothing matches.
        /// </summary>
        public static OSTheoreticalPriceMode Default
        {
            get { return OSTheoreticalPriceMode.Market; }
        }

        /// <summary>
        /// Returns the description, so a mode shows as "Midpoint" rather than "D".
        /// </summary>
        public override string ToString()
        {
            return this.myDescription;
        }
    }
    
    
    
    


}
