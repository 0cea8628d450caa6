/*
 * Wraps one auto-complete lookup against the shared SymbolsAutoComplete singleton and writes its
 * outcome as pipe-delimited text lines. The constructor subscribes to the singleton's search-done
 * event and then queues the query. Every completion the singleton raises reaches
 * OnAutoCompleteSearchDone, which keeps only the one matching this keyword and search type, stores
 * its symbols and raises EvCompleted. IsCompleted, IsReady and IsError read that stored state, and
 * the Add*Lines methods write the search-type table, a header and the numbered results into a
 * caller's StringBuilder. Dispose detaches the handler from the singleton.
 */
using System;
using System.Text;

using DalleZo.Utility;
using DalleZo.Avalanche.SymbolChoice;

namespace DalleZo.Avalanche.ESignalKitSuite
{
    //===========================================================
	public class BasicAutoSuggestHandler : IDisposable
	{
		//------------------------------------------------------------------------------
        public delegate void EvHandler(BasicAutoSuggestHandler src);
		//------------------------------------------------------------------------------
		private string					myKeyword;
		/// <summary>
		/// Row index into ourSearchTypes, or -1 to accept whatever CurrentSearchMode the singleton
		/// reports when the result arrives.
		/// </summary>
		private int						mySearchType;
		private bool					myIsCompleted;
		/// <summary>
		/// Stays null until a matching completion arrives; a completion that delivers null leaves
		/// it null with IsCompleted true, and IsError reports that case.
		/// </summary>
		private	AutoCompleteSymbol[]	mySymbols = null;
		//------------------------------------------------------------------------------
		public event EvHandler EvCompleted;
		//------------------------------------------------------------------------------
		public BasicAutoSuggestHandler(string keyword, int srchType)
		{
			// Trimming and upper-casing here, plus upper-casing the incoming keyword in the
			// handler, makes the match case-insensitive: " abc " and a completion for "Abc" both
			// become "ABC". The keyword must not be null, or Trim throws.
			myKeyword		= keyword.Trim().ToUpperInvariant();
			mySearchType	= srchType;
			myIsCompleted = false;

            // Subscribing before AddQuery means a completion raised from inside AddQuery is still
            // caught.
            SymbolsAutoComplete.Instance.AutoCompleteSearchDone += new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
            SymbolsAutoComplete.Instance.AddQuery(myKeyword, mySearchType);
		}
		//------------------------------------------------------------------------------
        private void OnAutoCompleteSearchDone(string keyword, int searchType, AutoCompleteSymbol[] symbols)
		{ 
			// The singleton raises this for every query, including other handlers' queries, so
			// both keyword and search type must match before the result is taken. With
			// mySearchType -1, the type must equal the singleton's current mode at callback time.
			if (keyword.ToUpperInvariant() == myKeyword)
                if (mySearchType == -1 ? searchType == SymbolsAutoComplete.Instance.CurrentSearchMode : searchType == mySearchType)
				{
					mySymbols		= symbols; 
					myIsCompleted	= true;
					if (EvCompleted != null)
						EvCompleted(this);
				}

		}
		//------------------------------------------------------------------------------
		public bool IsInitialized
		{
			get
			{
				return true;
			}
		}
		//------------------------------------------------------------------------------
		public bool IsCompleted
		{
			get 
			{
				return myIsCompleted;
			}
		}
		//------------------------------------------------------------------------------
		public bool IsReady
		{
			get 
			{
				if (! IsCompleted)
					return false;

				return (mySymbols != null);
			}
		}
		//------------------------------------------------------------------------------
		public bool IsError
		{
			get 
			{
				if (! IsCompleted)
					return false;

				return (mySymbols == null);
			}
		}
		//------------------------------------------------------------------------------
		public AutoCompleteSymbol[] Symbols
		{
			get { return mySymbols; }
		}
		//------------------------------------------------------------------------------
        public void Dispose()
        {
            // Delegate removal matches by target and method, so this new delegate detaches the one
            // added in the constructor. Without this call the singleton keeps this handler alive
            // and keeps calling it.
            SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= new SymbolsAutoComplete.AutoCompleteSearchDoneDelegate(OnAutoCompleteSearchDone);
        }
		//------------------------------------------------------------------------------
        private static string[,] ourSearchTypes = new string[,]
            {{"MRU", "Recently Used Symbols"}, {"ALL", "All Symbol Types"}, {"FUT", "Future"}, {"IND", "Index"}, {"STK", "Stock"}, {"FND", "Fund"}, {"FRX", "Forex"}, {"ETF", "ETF"}};
        public static string[,] SearchTypes
        {
            get { return ourSearchTypes; }
        }
        //------------------------------------------------------------------------------
        public static int SearchTypeByName(string searchTypeName)
        {
            // Null, and any trimmed name that is not exactly three characters long, return -1,
            // which the constructor treats as the singleton's current mode.
            searchTypeName = searchTypeName == null ? null : searchTypeName.Trim().ToUpperInvariant();
            if (searchTypeName == null || searchTypeName.Length != 3)
                return -1;

            // Returns the row index, so " fnd " becomes "FND" and matches row 5; the comparison is
            // exact after upper-casing.
            for (int i = 0; i <= ourSearchTypes.GetUpperBound(0); i++)
            {
                if (searchTypeName == ourSearchTypes[i, 0])
                    return i;
            }

            return -1;
        }
        //------------------------------------------------------------------------------
        public void AddSearchTypesLines(StringBuilder sb)
        {
            for (int i = 0; i <= ourSearchTypes.GetUpperBound(0); i++)
            {
                // Each row becomes a line such as "A|MRU|Recently Used Symbols|", with a trailing
                // pipe before the newline.
                sb.Append("A")
                    .Append("|" + ourSearchTypes[i, 0])
                    .Append("|" + ourSearchTypes[i, 1])
                    .Append("|\n");
            }
        }
        //------------------------------------------------------------------------------
        public void AddHeaderLines(StringBuilder sb)
        {
            sb.Append("HDR|Symbol|Exchange|Name\n");
        }
        //------------------------------------------------------------------------------
        public void AddResultLines(StringBuilder sb)
        {
            // Nothing is written for a null or empty result, not even a blank line, so a caller
            // that also wrote the header gets just that line.
            if (mySymbols == null || mySymbols.Length == 0)
                return;

            int i = 0;
            foreach (AutoCompleteSymbol item in mySymbols)
            {
                // Rows are numbered from 0 in array order, for example "0|SYM|EXCH|Description".
                sb.Append(i++.ToString())
                    .Append("|" + item.SymbolName)
                    .Append("|" + item.Exchange)
                    .Append("|" + item.SymbolDescription)
                    .Append("\n");
            }
        }
        //------------------------------------------------------------------------------
	}
    //===========================================================
}
