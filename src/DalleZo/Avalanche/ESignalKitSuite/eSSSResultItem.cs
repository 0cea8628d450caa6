/*
 * Parses one pipe-delimited search-result row into read-only fields and derives a root and futures
 * details from them. The fields are, in order, symbol, name, instrument type, exchange and CUSIP.
 * Missing trailing fields become empty strings, and an empty type defaults to the Stock code. The
 * root comes from eSSymbolNameParser, while futures and spreads also go through
 * ESSSymbolSegmenter. Forward stays empty until SetForward or ForceForward fills it.
 */
using System;

namespace DalleZo.Avalanche.ESignalKitSuite
{
    //===========================================================
    public class eSSSResultItem
    {
        //------------------------------------------------------------------------------
        public readonly string Symbol;
        public readonly string SymbolRoot;
        public readonly string Name;
        public readonly string InstrumentType;
        public readonly string Exchange;
        public readonly string Cusip;
        /// <summary>
        /// Filled only for futures; null for every other type.
        /// </summary>
        public readonly string FuturesSymbolRoot;
        /// <summary>
        /// Filled for futures and spreads; 0 otherwise.
        /// </summary>
        public readonly int FuturesMonth;
		/// <summary>
		/// Filled only for spreads; stays 0 for every other type, futures included.
		/// </summary>
		public readonly int FuturesYear;
        public readonly bool IsExactMatch;

        private string myForward = "";

		//------------------------------------------------------------------------------
		public eSSSResultItem(string s, string srchString)
		{
			// Split keeps empty fields, so "X||Y" yields the name "" and the type "Y". Indexes
			// past the end are read as "" by extractItem.
			string[] items = s.Split('|');

			Symbol			= extractItem(items, 0);
			Name			= extractItem(items, 1);
			InstrumentType	= safeExtractItem(items, 2, eSInstrumentType.Stock.Code);
			Exchange		= extractItem(items, 3);
			Cusip			= extractItem(items, 4);

			SymbolRoot = eSSymbolNameParser.ExtractRoot(Symbol, InstrumentType, Exchange);

			if (InstrumentType == eSInstrumentType.Future.Code)
			{
				ESSSymbolSegmenter fss = new ESSSymbolSegmenter(Symbol);
				FuturesSymbolRoot	= fss.Root;
				FuturesMonth		= fss.ExpMonth;
			}
			else if (InstrumentType == eSInstrumentType.Spread.Code)
			{
				ESSSymbolSegmenter fss = new ESSSymbolSegmenter(Symbol);
				FuturesMonth		= fss.ExpMonth;
				FuturesYear			= fss.ExpYear;
			}
			// Compares the symbol against the search text.
			IsExactMatch	= Symbol.ToUpper() == srchString.ToUpper();
		}
        //------------------------------------------------------------------------------
        public static bool IsValidCreationString(string s)
        {
            // Requires a pipe after at least one character: "X|Y" passes, while "|Y" and "XY" do
            // not.
            return s != null && s.IndexOf('|') > 0;
        }
		//------------------------------------------------------------------------------
		private string safeExtractItem(string[] items, int index, string defaultValue)
		{
			string rslt = extractItem(items, index);
			return rslt == "" ? defaultValue : rslt;
		}
        //------------------------------------------------------------------------------
		private string extractItem(string[] items, int index)
		{
			return index < items.Length ? items[index].Trim() : "";
		}
        //------------------------------------------------------------------------------
        public string Forward
        {
            get { return myForward; }
        }
        //------------------------------------------------------------------------------
        public void SetForward(int forwardOrder)
        {
            // Only futures whose symbol does not end in "-EOX" get a forward string; every other
            // case resets it to empty.
            if (InstrumentType == eSInstrumentType.Future.Code && ! Symbol.EndsWith("-EOX"))
            {
                // A dash at position 0 is ignored. Otherwise the order goes before the last dash:
                // root "AB-CD" with order 2 gives 'AB 2!-CD', and root "AB" gives 'AB 2!'.
                if (FuturesSymbolRoot.IndexOf("-") > 0)
                {
                    int idx         = FuturesSymbolRoot.LastIndexOf("-");
                    string left     = FuturesSymbolRoot.Substring(0, idx);
                    string right    = FuturesSymbolRoot.Substring(idx);
                    myForward = "'" + left + " " + forwardOrder + "!" + right + "'";
                }
                else
                {
                    myForward = "'" + FuturesSymbolRoot + " " + forwardOrder + "!'";
                }
            }
            else
            {
                myForward = "";
            }
        }
        //------------------------------------------------------------------------------
        public void ForceForward(string forwardStr)
        {
            // Stores the string exactly as given, without the instrument-type check that
            // SetForward applies.
            myForward = forwardStr;
        }
        //------------------------------------------------------------------------------
    }
    //===========================================================
}
