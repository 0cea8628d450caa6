/*
 * Builds eSignal-backed symbol searches. The facet reads an embedded XML resource in its
 * constructor into a table of named exchange groups, and hands out live symbol searches, futures
 * searches and extra search dialogs. ESignalLiveSymbolSearch turns its flags and query into
 * arguments for eSSymbolSearch.SearchGroups and runs that call on a thread-pool thread. It stores
 * the outcome under a monitor lock and posts status changes through MessageQueuePoster. Results
 * are wrapped lazily as ESignalSymbolCategory objects, which translate eSignal type codes through
 * SymbolTypeMatcher; once a search is canceled, a result that arrives later is dropped.
 */
#region Using directives
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.MivoLinSuite;
using DalleZo.Utility;
#endregion

namespace DalleZo.Avalanche.ESignalKitSuite
{
	// eSignal's symbol search.
	public class ESignalSymbolSearchFacet : SymbolSearchFacet, FuturesSearchFacet
	{
		/// <summary>
		/// Maps a group name from the XML's outer elements to an XSSExchange. It is filled once by
		/// the constructor and read by ESignalLiveSymbolSearch when none of its search-type flags
		/// is set.
		/// </summary>
		internal Hashtable myExchangesSearch;
		
		/// <summary>
		/// A first node not named SymbolSearchExchanges leaves the table empty instead of throwing.
		/// Each child is a named group, and each of its children names an exchange code; rows that
		/// share a code merge into one XSSExchangeInfo. A row's name becomes a filter root only
		/// when its own filter attribute or its group's is "yes" in any case. For example, a group
		/// with filter="yes" and rows for codes X, X and Y gives X two roots and Y one.
		/// </summary>
		public ESignalSymbolSearchFacet()
		{
			// load up exchanges search
			Stream stream = AvalancheResources.AvalancheXMLs.ESignalSymbolsByExchange;
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.Load(stream);
			// Load has already parsed the whole document, so the stream can be closed before the
			// nodes are walked.
			stream.Close();

			myExchangesSearch = new Hashtable();
			
			System.Xml.XmlNode firstNode = doc.FirstChild;
			if (firstNode.Name != "SymbolSearchExchanges")
				return;

			foreach ( System.Xml.XmlNode xn in firstNode.ChildNodes )
			{
				bool exchangeHasFilter = false;
				if (xn.Attributes["filter"] != null)
					if (xn.Attributes["filter"].Value.ToLower() == "yes")
						exchangeHasFilter = true;

				Hashtable exchangeInfos = new Hashtable();
				
				foreach ( System.Xml.XmlNode xnsub in xn.ChildNodes )
				{
					bool reHasFilter = false;
					if (xnsub.Attributes["filter"] != null)
						if (xnsub.Attributes["filter"].Value.ToLower() == "yes")
							reHasFilter = true;

					string exchange = xnsub.Attributes["exchange"].Value;
					XSSExchangeInfo exchangeInfo;
					if (!exchangeInfos.Contains(exchange))
					{
						exchangeInfo = new XSSExchangeInfo(exchange);
						exchangeInfos[exchange] = exchangeInfo;
					}
					else
					{
						exchangeInfo = exchangeInfos[exchange] as XSSExchangeInfo;
					}
					
					if (exchangeHasFilter || reHasFilter)
					{
						exchangeInfo.FilterInfo.Add(new XSSREInfo(
							xnsub.Attributes["name"].Value,
							exchange
							));
					}
				}

				// For a duplicate group name, the first occurrence is kept and later ones are
				// parsed but discarded.
				if (!myExchangesSearch.Contains(xn.Attributes["name"].Value))
					myExchangesSearch.Add(
						xn.Attributes["name"].Value,
						new XSSExchange(exchangeInfos)
						);
			}
		}
		
		
		/// <summary>
		/// Created during type initialisation, so the XML is read the first time the class is
		/// touched.
		/// </summary>
		public static ESignalSymbolSearchFacet Instance = new ESignalSymbolSearchFacet();
		
		/// <summary>
		/// A query of "p-" in any case, with surrounding spaces, ignores the search type and
		/// returns a Platts search. Otherwise each flag is true only for its own letter, compared
		/// upper-cased. Any other letter leaves all four flags false, which the live search treats
		/// as a lookup of a named exchange group.
		/// </summary>
		public LiveSymbolSearch GetSymbolSearchFor(char searchType, string query, bool hideSessions)
		{
			if (query.Trim().ToUpper() == "P-")
			{
				return new ESignalLivePlattsSearch(this);
			}

			bool srchByName =  (char.ToUpper(searchType) == 'I');
			bool srchBySymbol = (char.ToUpper(searchType) == 'D');
			bool srchByExchange = (char.ToUpper(searchType) == 'E');
			bool srchByLiteralExchange = (char.ToUpper(searchType) == 'L');

			return new ESignalLiveSymbolSearch(
				this, query, srchBySymbol, srchByName, srchByExchange,
				srchByLiteralExchange, hideSessions);
		}


		public string[] GetAdditionalSearchDesignators()
		{
			return new string[] {"@Symbol Lookup", "eSignal Extended Search"};	
		}

		/// <summary>
		/// Recognises only the two strings returned by GetAdditionalSearchDesignators, compared
		/// exactly and case-sensitively; any other string yields null.
		/// </summary>
		public AdditionalSearch GetAdditionalSearch(string designator)
		{
			if (designator == "eSignal Extended Search")
			{
				return new eSignalExtendedSearch();
			}
			else if (designator == "@Symbol Lookup")
			{
				return new SymbolLookupForm();
			}
			else
			{
				return null;
			}
		}

		#region FuturesSearchFacet Members

		public LiveFuturesSearch GetFuturesSearchFor(string root)
		{
			return new ESignalLiveFuturesSearch(root);
		}

		#endregion
	}

	/// <summary>
	/// Holds one exchange group: the per-code XSSExchangeInfo table and a de-duplicated array of
	/// its codes, computed once at construction.
	/// </summary>
	public class XSSExchange
	{
		public Hashtable Exchanges;
		private string[] myExchangeCodes;
		
		public XSSExchange(Hashtable exchangeInfos)
		{
			Exchanges = exchangeInfos;
			
			ArrayList exCodes = new ArrayList();
			foreach (XSSExchangeInfo xsse in Exchanges.Values)
			{
				if (!exCodes.Contains(xsse.Exchange))
					exCodes.Add(xsse.Exchange);
			}
			myExchangeCodes = (string[]) exCodes.ToArray(typeof (string));
		}
		
		/// <summary>
		/// The codes are joined with commas, so codes X and Y give "X,Y". Their order follows
		/// Hashtable enumeration, not the XML order.
		/// </summary>
		public string ExchangeCodes
		{
			get {return string.Join(",", myExchangeCodes);}
		}
	}

	// Represents information for a certaing echange
	public class XSSExchangeInfo
	{
		public readonly string Exchange;
		public ArrayList FilterInfo = new ArrayList();

		public XSSExchangeInfo(string exchange)
		{
			Exchange = exchange;
		}

		/// <summary>
		/// True once the facet constructor has added at least one root for this code.
		/// </summary>
		public bool HasFilter
		{
			get {return FilterInfo.Count > 0;}
		}
	}

	// represents information to add a root to 
	// a certain exchange
	public class XSSREInfo
	{
		public readonly string Root;
		public readonly string Exchange;
		
		
		public XSSREInfo(string root, string exchange)
		{
			Root = root;
			Exchange = exchange;
		}
	}



	// This class is thread-safe.
	internal class ESignalLiveSymbolSearch : LiveSymbolSearch, StatusSource, RefCounted
	{
		private ESignalSymbolSearchFacet myParentFacet;
		private string myOriginalSrchString;	// as given by the user. 
		private string mySrchString;	// adjusted for prefix and suffix if necessary.
		private bool mySrchByName;
		private bool mySrchBySymbol;
		private bool mySrchByExchange;
		private bool mySrchByLiteralExchange; 
		private bool myHideSessions;
		
		// till completion or error:
		private eSSSResultItemGroup[] mySrchResult;
		private bool myIsCompleted;
		private bool myIsError;
		private string myErrorMessage;
		private bool myIsCanceled;

		// till completion:
		private ESignalSymbolCategory[] myHits;

		private int myRefCount;
			
		/// <summary>
		/// The reference count starts at one for the creator. The search is queued at once, so
		/// SearchEntryPoint may run before the caller receives the object; this is why every flag
		/// field is assigned first. The if/else chain picks exchange, then symbol, then name
		/// adjustment, and otherwise keeps the trimmed query as is.
		/// </summary>
		public ESignalLiveSymbolSearch(ESignalSymbolSearchFacet parentFacet,
			string srchString, bool srchByName, bool srchBySymbol,
			bool srchByExchange, bool srchByLiteralExchange, bool hideSessions)
		{
			myParentFacet = parentFacet;
			myOriginalSrchString = srchString.Trim();
			if (srchByLiteralExchange)
				mySrchString = adjustSrchByLiteralExchangeString(myOriginalSrchString);
			if (srchByExchange)
				mySrchString = adjustSrchByExchangeString(myOriginalSrchString);
			else if (srchBySymbol)
				mySrchString = adjustSrchBySymbolString(myOriginalSrchString);
			else if (srchByName)
				mySrchString = adjustSrchByNameString(myOriginalSrchString);
			else
				// leave up to the caller
				mySrchString = myOriginalSrchString;
			

			mySrchByName = srchByName;
			mySrchBySymbol = srchBySymbol;
			mySrchByExchange = srchByExchange;
			mySrchByLiteralExchange = srchByLiteralExchange;
			myHideSessions = hideSessions;
			
			myRefCount = 1;
			
			// start the async search
			System.Threading.ThreadPool.QueueUserWorkItem(
				new System.Threading.WaitCallback(SearchEntryPoint));
		}


		private string adjustSrchByExchangeString(string srchString)
		{
			return srchString;
		}
		
		private string adjustSrchByLiteralExchangeString(string srchString)
		{
			return srchString;
		}
		
		/// <summary>
		/// Appends " *" only when the query has neither a star nor a space. For example, "IBM"
		/// becomes "IBM *", while "IB*" and "IBM US" are kept unchanged.
		/// </summary>
		private string adjustSrchBySymbolString(string srchString)
		{
			if (srchString.IndexOfAny("* ".ToCharArray()) == -1)
				return srchString.Trim() + " *";
			else
				return srchString;
		}

		/// <summary>
		/// Appends a star unless one is present anywhere, so "Micro" becomes "Micro*".
		/// </summary>
		private string adjustSrchByNameString(string srchString)
		{
			if (srchString.IndexOf("*") == -1) 
				return srchString.Trim() + "*";
			else
				return srchString;
		}
		
				
		/// <summary>
		/// Builds the wrappers on the first read and then caches them. It relies on mySrchResult
		/// having been set, which happens only when the worker finishes or finds an unknown group.
		/// </summary>
		private	ESignalSymbolCategory[] getOrCreateHits()
		{
			if (myHits == null)
			{
				myHits = new ESignalSymbolCategory[mySrchResult.Length];
				for (int i=0; i<mySrchResult.Length; i++)
				{
					myHits[i] = new ESignalSymbolCategory(mySrchResult[i]);
				}
			}
			return myHits;
		}
		
		/// <summary>
		/// Locks on the instance itself; the worker's publish step and CancelSearch share this
		/// monitor.
		/// </summary>
		private void Lock()
		{
			System.Threading.Monitor.Enter(this);
		}
		
		private bool TryLock(int toutMs)
		{
			return System.Threading.Monitor.TryEnter(this, toutMs);
		}
		
		private void Unlock()
		{
			System.Threading.Monitor.Exit(this);
		}
		
		/// <summary>
		/// Runs on a thread-pool thread. The blocking SearchGroups call runs without the lock, so
		/// CancelSearch can proceed meanwhile, and the result is stored only under the lock after
		/// checking cancellation again. Symbol and name searches span all exchanges. A
		/// literal-exchange search passes the query as the exchange list with filtering on.
		/// Otherwise the query must name an XML group, whose codes and filter roots are passed on.
		/// </summary>
		private void SearchEntryPoint(object notUsed)
		{
			if (myIsCanceled)
				return;
			
			eSSearchBy searchType; 
			string srchBy;
			string srchExchanges;
			string srchTypes;
			XSSExchange xsse = null;

			if (mySrchBySymbol)
			{
				searchType = eSSearchBy.SymbolName;
				srchBy = mySrchString;
				srchExchanges = "(All)";
				srchTypes = "(All)";
			}
			else if (mySrchByName)
			{
				searchType = eSSearchBy.CompanyName;
				srchBy = mySrchString;
				srchExchanges = "(All)";
				srchTypes = "(All)";
			}
			else if (mySrchByLiteralExchange)
			{
				searchType = eSSearchBy.SymbolName;
				srchBy = "*";
				srchExchanges = mySrchString;
				srchTypes = "(All)";
			}
			else
			{
				searchType = eSSearchBy.SymbolName;
				srchBy = "*";
				
				if (myParentFacet.myExchangesSearch.Contains(mySrchString))
				{
					xsse = myParentFacet.myExchangesSearch[mySrchString] as XSSExchange;
					srchExchanges = xsse.ExchangeCodes;
					srchTypes = "(All)";
				}
				else
				{
					// An unknown group name ends as an empty successful result, not as an error.
					myIsCompleted = true;
					myIsError = false;
					mySrchResult = new eSSSResultItemGroup[] {};
					MessageQueuePoster.Post(new VoidFunction(FireStatusChanged));
					return;
				}
			}
			
			eSSSResultItemGroup[] hits;
			string reason;
			
			bool success = eSSymbolSearch.SearchGroups(searchType, srchBy, srchExchanges, 
				mySrchByLiteralExchange /*useFilter */, srchTypes,
				out hits, out reason, xsse, myHideSessions);
			
			try
			{
				Lock();
				if (myIsCanceled)
				{
					// do nothing.
					return;
				}
				else
				{
					// A "No records" failure is stored as an empty success, so the status reads Ok
					// rather than showing the reason text.
					if (!success && (reason == "No records"))
					{
						myIsCompleted = true;
						myIsError = false;
						mySrchResult = new eSSSResultItemGroup[] {};
					}
					else
					{
						myIsCompleted = success;	// everything preceding is soon overridden if myIsCanceled
						myIsError = !success;	// ditto
						myErrorMessage = reason;
						mySrchResult = hits;
					}
					// Posted through MessageQueuePoster here, whereas CancelSearch fires the event
					// directly on its caller's thread.
					MessageQueuePoster.Post(new VoidFunction(FireStatusChanged));
				}
			}
			finally
			{
				Unlock();
			}		
		}


		#region SymbolSearch Members

		public SymbolCategory[] Hits
		{
			get {return getOrCreateHits();}
		}

		public bool ForForex
		{
			get {return false;}
		}

		public bool ByExchange
		{
			get {return mySrchByExchange;}
		}

		public bool ByDescription
		{
			get {return mySrchByName;}
		}

		/// <summary>
		/// Sets the flag under the same lock as the worker's publish step, so a search canceled
		/// before that step never stores its hits. The event fires synchronously while the lock is
		/// held.
		/// </summary>
		public void CancelSearch()
		{
			try
			{
				Lock();
				myIsCanceled = true;
				FireStatusChanged();
			}
			finally
			{
				Unlock();
			}		
		}

		#endregion

		#region StatusSource Members

		/// <summary>
		/// Cancellation is checked first, so a canceled search reads Canceled even if an error or
		/// result was stored.
		/// </summary>
		public StatusDescription StatusDescription
		{
			get
			{
				if (myIsCanceled)
				{
					return new SimpleStatusDescription("Canceled");
				}
				if (myIsError)
				{
					return new SimpleStatusDescription(myErrorMessage);
				}
				if (myIsCompleted)
				{
					return new SimpleStatusDescription("Ok");
				}
				return new SimpleStatusDescription("Downloading");
			}
		}

		private void FireStatusChanged()
		{
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}


		public event StatusChanged StatusChangedEvent;

		/// <summary>
		/// Follows the same order as StatusDescription: canceled and error give Critical, finished
		/// gives Active, still running gives Warning.
		/// </summary>
		public StatusCode StatusCode 
		{
			get
			{
				if (myIsCanceled) return StatusCode.Critical;
				if (myIsError) return StatusCode.Critical;
				if (myIsCompleted) return StatusCode.Active;
				return StatusCode.Warning;
			}
		}

		#endregion

		#region RefCounted Members

		/// <summary>
		/// Cancels when the count reaches zero or less; every further decrement cancels again and
		/// fires another status event.
		/// </summary>
		public void DecrementRefCount()
		{
			myRefCount--;
			if (myRefCount <= 0)
			{
				CancelSearch();
			}
		}

		public void IncrementRefCount()
		{
			myRefCount++;
		}

		public int RefCount
		{
			get {return myRefCount;}
		}

		#endregion
	}

	// Actually mangles fs-types and e-types.
	internal class SymbolTypeMatcher
	{
		/// <summary>
		/// Codes 2 and 7 both give Future. Several listed codes give UNDEFINED, just as any
		/// unlisted code does, so this mapping cannot be reversed one-to-one.
		/// </summary>
		public static eSInstrumentType GetEsInstrumentType(SymbolType fsType)
		{
			switch (fsType.TypeCode)
			{
				case 0: return eSInstrumentType.Index;
				case 1: return eSInstrumentType.UNDEFINED;
				case 2: return eSInstrumentType.Future;
				case 3: return eSInstrumentType.FutureOption;
				case 4: return eSInstrumentType.Stock;
				case 7: return eSInstrumentType.Future;
				case 5: return eSInstrumentType.StockOption;
				case 6: return eSInstrumentType.UNDEFINED;
				case 8: return eSInstrumentType.Spread;
				case 11: return eSInstrumentType.UNDEFINED;
				case 12: return eSInstrumentType.UNDEFINED;
				case 13: return eSInstrumentType.UNDEFINED;
				case 14: return eSInstrumentType.Forex;
				case 15: return eSInstrumentType.UNDEFINED;
				case 16: return eSInstrumentType.UNDEFINED;
				case 17: return eSInstrumentType.CurrencyOption;
				case 18: return eSInstrumentType.MoneyFund;
				case 19: return eSInstrumentType.MutualFund;
				case 20: return eSInstrumentType.GarvinBonds;
				// better safe than sorry!
				default: 
					return eSInstrumentType.UNDEFINED;
			}
		}
		
		public static SymbolType GetFsSymbolType(eSInstrumentType esType)
		{
			// the result is offshot of an indexing code, 
			// but that's not important
			return GetFsSymbolType(esType.Code);
		}
		
		/// <summary>
		/// Any letter or digit not listed becomes type code -1. No case returns codes 1, 6, 7, 11
		/// to 13, 15 or 16, so those codes do not survive a round trip through GetEsInstrumentType.
		/// </summary>
		public static SymbolType GetFsSymbolType(string esTypeCode)
		{
			switch (esTypeCode)
			{
				case "A": return SymbolType.FromTypeCode(0);
				case "B": return SymbolType.FromTypeCode(4);
				case "G": return SymbolType.FromTypeCode(5);
				case "H": return SymbolType.FromTypeCode(2);
				case "I": return SymbolType.FromTypeCode(3);
				case "J": return SymbolType.FromTypeCode(17);
				case "K": return SymbolType.FromTypeCode(19);
				case "L": return SymbolType.FromTypeCode(18);
				case "1": return SymbolType.FromTypeCode(14);
				case "2": return SymbolType.FromTypeCode(20);
				case "Y": return SymbolType.FromTypeCode(8);
				default: return SymbolType.FromTypeCode(-1);
			}
		}
	}

	/// <summary>
	/// Exposes one eSignal result group as a SymbolCategory. Each property reads through to the
	/// wrapped group on every access, and the type is translated from its letter code.
	/// </summary>
	internal class ESignalSymbolCategory : SymbolCategory
	{
		private eSSSResultItemGroup myOriginalItemGroup;

		public ESignalSymbolCategory(eSSSResultItemGroup originalItemGroup)
		{
			myOriginalItemGroup = originalItemGroup;
		}

		#region SymbolCategory Members

		public string Source
		{
			get {return myOriginalItemGroup.Source;}
		}

		public string Symbol
		{
			get {return myOriginalItemGroup.Root;}
		}

		public SymbolType SymbolType
		{
			get {return SymbolTypeMatcher.GetFsSymbolType(myOriginalItemGroup.TypeChar);}
		}

		public string Exchange
		{
			get {return myOriginalItemGroup.Exchange;}
		}

		public bool ExactMatch
		{
			get {return myOriginalItemGroup.IsExactMatch;}
		}

		public string Kit
		{
			get {return "eSignal";}
		}

		public string Desc
		{
			get {return myOriginalItemGroup.Description;}
		}

		/// <summary>
		/// Wraps the same group in a new list object on each call.
		/// </summary>
		public LiveForexList GetForexes()
		{
			return new ESignalLiveForexList(myOriginalItemGroup);
		}

		public LiveSymbolList GetSymbols(bool unexpiredOnly)
		{
			// currently not in use.
			return new ESignalLiveSymbolList(myOriginalItemGroup);
		}

		#endregion
	}
}
