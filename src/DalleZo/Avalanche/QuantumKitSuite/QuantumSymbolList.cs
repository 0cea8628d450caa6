/*
 * Runs one asynchronous XML-RPC symbol-details search for a category and exposes the hits along
 * with a status. The constructor starts PostRequest when search parameters exist, and PostRequest
 * begins the call on the current route, moving to the next route if setup throws. Requestcb
 * handles completion: cancellation and errors become FAILURE, while web errors with routes
 * remaining repost PostRequest on the next route. A successful reply's first string is parsed as
 * XML into QuantumSearchedSymbol hits. Status changes are posted through MessageQueuePoster to
 * OnSyncSetStatus rather than set directly, and myAsr is cleared on every completion path so
 * CancelSearch only aborts a pending call.
 */
using System;
using System.Collections;
using System.Net;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.XMLRPC.Services;
using CookComputing.XmlRpc;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Quantum (DalleZo) implementation of LiveSymbolList.
	/// </summary>
	internal class QuantumSymbolList : SimpleStatusSource, LiveSymbolList
	{
		// used to count queries
		private static int          ourQueryNo;
		
		/// <summary>
		/// Supplies the SymbolType and QuID that PostRequest combines into the query token.
		/// </summary>
		private QuantumSymbolCategory   myCategory;
		/// <summary>
		/// Stays null until a reply is handled; Requestcb first sets an empty array and replaces it
		/// only when hits are found.
		/// </summary>
		private SearchedSymbol[]  myHits;
		/// <summary>
		/// Starts at 1 for the creator; the increment and decrement methods do no bounds checks.
		/// </summary>
		private int           myRefCount = 1;
		private QuantumKit    myKit;
		private RoutesTraverser myRoutes;
		private string        myUsername;
		private string        myPassword;
		/// <summary>
		/// The pending asynchronous call, which is non-null only while a query is outstanding;
		/// CancelSearch uses it to abort.
		/// </summary>
		private IAsyncResult  myAsr = null;
		private bool          myUnexpiredOnly;
		private bool          myExactMatch;
		
		/// <summary>
		/// constructor
		/// </summary>
		public QuantumSymbolList(QuantumKit kit, RouteMap routeMap, QuantumSymbolCategory category, bool unexpiredOnly, bool exactMatch)
			: base(StatusCode.WORKING, new SimpleStatusDescription(StatusCode.WORKING))
		{
			myCategory = category;
			myKit = kit;
			myUnexpiredOnly = unexpiredOnly;
			myExactMatch = exactMatch;
			
			// Without parameters no request is sent, and the failure arrives later through the
			// message queue rather than during construction.
			if (myKit.SymbolSearchParameters != null)
			{
				myRoutes = new RoutesTraverser(
					routeMap,
					myKit.SymbolSearchParameters.ServerAddress);
				myUsername = myKit.SymbolSearchParameters.Username;
				myPassword = myKit.SymbolSearchParameters.Password;

				PostRequest ();
			}
			else
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.FAILURE, new SimpleStatusDescription("Service parameters are unavailable"));
			}
		}
		
		~QuantumSymbolList()
		{
			// If the object is collected while a query is still pending, the query is aborted.
			CancelSearch();
		}
		
		/// <summary>
		/// Stop the search in progress.
		/// </summary>
		public void CancelSearch()
		{
			if (null != myAsr)
			{
				((XmlRpcAsyncResult)myAsr).Abort();
				// Clearing the field makes a second CancelSearch call do nothing.
				myAsr = null; // GC the async result
			}
		}

		public bool ExactMatch
		{
			get {return myExactMatch;}
		}
		
		public SearchedSymbol[] Hits
		{
			get
			{
				return myHits;
			}
		}
		
		public void IncrementRefCount()
		{
			myRefCount++;
		}

		public void DecrementRefCount()
		{
			myRefCount--;
		}

		public int RefCount
		{
			get 
			{
				return myRefCount;
			}
		}

		/// <summary>
		/// initiate an XMLRPC query
		/// </summary>
		private void PostRequest ()
		{
			// Checked again because Requestcb reposts PostRequest after a route failover.
			if (myKit.SymbolSearchParameters == null)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.FAILURE, new SimpleStatusDescription("Service parameters are unavailable"));
				return;
			}
			else if (myRoutes.Route == null)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.FAILURE, new SimpleStatusDescription("No route for the service"));
				return;
			}

			DetailsSymbolSearchProxy proxy;
			string platsToken;
			
			// Each pass tries the current route; the loop ends after a successful begin or once
			// the last route has failed.
			while (true)
			{
				try
				{
					proxy = new DetailsSymbolSearchProxy();
					// The URL has the form scheme, route, colon, configured port.
					proxy.Url = "http://" + myRoutes.Route + ":" + myKit.SymbolSearchParameters.ServerPort;
					// For a future category this gives "fs future,<QuID>;", with the type text
					// coming from XmlSupport.
					platsToken = "fs " + XmlSupport.XmlTypeOfSymbolType(myCategory.SymbolType) + "," + myCategory.QuID + ";";
					// The proxy is passed as the async state so Requestcb can call EndQueryDetails
					// on the same object; the query number comes from a counter shared by all
					// lists.
					myAsr = proxy.BeginQueryDetails(
						myUsername,
						PasswordEncoder.EncodePassword(myPassword),
						"SID:" + EnablementsHandler.Instance.SessionID,
						platsToken,
						myUnexpiredOnly ? "unexpired" : "all",
						myExactMatch ? 1 : 0,
						GenerateQueryNo(),
						new AsyncCallback(Requestcb),
						proxy);
					break;
				}
				catch (Exception)
				{
					myRoutes.SignalRouteDown();
					// Only when no route is left is failure reported; otherwise the loop retries
					// on the next route.
					if (myRoutes.IsLastRoute)
					{
						MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
							StatusCode.FAILURE, new SimpleStatusDescription(
							"SymbolDetails: Invalid URL"));
						break;
					}
					myRoutes.MoveToNextRoute();
				}
			}
		}

		/// <summary>
		/// generate a query identifier
		/// </summary>
		private static int GenerateQueryNo()
		{
			// Pre-increment, so the first query sent is numbered 1.
			return ++ourQueryNo;
		}

		private void OnSyncSetStatus(object scode, object sdesc)
		{
			// A description that is not a StatusDescription becomes null through the "as" cast.
			this.SetStatus((StatusCode)scode, sdesc as StatusDescription);
		}
		
		
		/// <summary>
		/// handle XMLRPC response
		/// </summary>
		private void Requestcb(IAsyncResult asr)
		{
			string[] strings = null;
			
			try
			{
				DetailsSymbolSearchProxy proxy = (DetailsSymbolSearchProxy)asr.AsyncState;
				strings = proxy.EndQueryDetails(asr);
			}
			catch (WebException ex)
			{
				// An abort from CancelSearch shows up here and is reported without trying another
				// route.
				if (WebExceptionStatus.RequestCanceled == ex.Status)
				{
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
						StatusCode.FAILURE, new SimpleStatusDescription("Search cancelled."));
				}
				else
				{
					// With routes remaining, the status stays WORKING and the request is retried
					// on the next route.
					myRoutes.SignalRouteDown();
					if (myRoutes.IsLastRoute)
					{
						MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
							StatusCode.FAILURE, new SimpleStatusDescription("Communications error."));
					}
					else
					{
						myAsr = null;
						myRoutes.MoveToNextRoute();
						MessageQueuePoster.Post(new VoidFunction(PostRequest));
						return;
					}
				}
				myAsr = null;
				return;
			}
			catch (Exception)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.FAILURE, new SimpleStatusDescription("Query error."));
				myAsr = null;
				return;
			}

			// Reset first so earlier results never survive a failed or empty reply.
			myHits = new SearchedSymbol[0];
			
			if (strings.Length == 0)
			{
				// An empty reply counts as a query with no results.
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.SUCCEED, new SimpleStatusDescription("Query yielded no results"));
				myAsr = null;
				return;
			}
			
			// The prefix is matched case-insensitively, and the whole first string is appended to
			// the failure text.
			if (strings[0].ToLower().StartsWith("error:"))
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.FAILURE, new SimpleStatusDescription("Query " + strings[0]));
				myAsr = null;
				return;
			}
		
			XmlDocument doc = new XmlDocument();
			// With no resolver, the parser fetches nothing that the reply refers to.
			doc.XmlResolver = null;
			doc.PreserveWhitespace = false; 
			try		 
			{
				// For example, "a<lt;b" becomes "a&lt;b" before parsing.
				string xml = strings[0].Replace("<lt;", "&lt;").Replace(">gt;", "&gt;");
				doc.LoadXml(xml);
			}
			catch (Exception ex)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.FAILURE, new SimpleStatusDescription("Error processing reply: " + ex.Message));
				myAsr = null;
				return;
			}

			ArrayList hits = new ArrayList(32);

			// A missing item attribute makes GetNamedItem return null, and an unknown type makes
			// XmlSupport throw; both are reported here as processing errors.
			try
			{
				ParseDetailsSearchXmlResult(doc, hits);
			}
			catch (Exception ex)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.FAILURE, new SimpleStatusDescription("Error processing reply: " + ex.Message));
				myAsr = null;
				return;
			}

			if (hits.Count == 0)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
					StatusCode.SUCCEED, new SimpleStatusDescription("Query yielded no results"));
				myAsr = null;
				return;
			}

			// otherwise, pack up a list of symbols and call back with the query info
			SearchedSymbol[] symbolsFound = new SearchedSymbol[hits.Count];
			if (hits.Count > 0)
			{
				hits.CopyTo(symbolsFound);
				hits.Clear();
			}
			// Hits are stored before SUCCEED is posted, so a status handler reading Hits sees
			// them.
			myHits = symbolsFound;
			MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
				StatusCode.SUCCEED, new SimpleStatusDescription(StatusCode.SUCCEED));
			myAsr = null;
		}
		
		/// <summary>
		/// Parse XML Response of a DalleZo's Details Symbol Search
		/// into a list of QuantumSearchedSymbol objects.
		/// </summary>
		private void ParseDetailsSearchXmlResult(XmlDocument doc, ArrayList hits)
		{
			// Only a root element named "items" is parsed. Any other root yields no hits.
			XmlNode root = doc.DocumentElement;			
			if(root.Name.Equals("items"))
			{			
				foreach (XmlNode item in root.ChildNodes)
				{
					// Child nodes with other names, including whitespace or comments, are skipped.
					if(item.Name.Equals("item"))
					{
						// attributes
						string quid      = item.Attributes.GetNamedItem("quid").Value;
						string symbol    = item.Attributes.GetNamedItem("symbol").Value;
						string exchange  = item.Attributes.GetNamedItem("exchange").Value;
						string desc      = item.Attributes.GetNamedItem("desc").Value;
						string type      = item.Attributes.GetNamedItem("type").Value;
						string source    = item.Attributes.GetNamedItem("source").Value;
						string forward   = item.Attributes.GetNamedItem("forward").Value;
						// Only the exact text "1" counts as a match.
						bool match       = item.Attributes.GetNamedItem("match").Value=="1";
						
						// Every value is trimmed, and the type string is trimmed before XmlSupport
						// converts it.
						hits.Add(new Avalanche.QuantumKitSuite.QuantumSearchedSymbol(
							exchange.Trim(),
							XmlSupport.SymbolTypeOfXmlType(type.Trim()),
							symbol.Trim(),
							forward.Trim(),
							desc.Trim(),
							source.Trim(),
							match)
							);
					}
				}
			}
		}
	}
}
