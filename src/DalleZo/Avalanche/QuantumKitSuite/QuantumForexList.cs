/*
 * Runs one asynchronous XML-RPC forex query for a symbol category and exposes the parsed results
 * as a live list. Its status starts as PENDING and ends as COMPLETE or FAILED. The constructor
 * reads the kit's symbol search parameters and calls PostRequest, which builds a proxy against the
 * current route and begins the query. Requestcb receives the reply on the callback, parses its XML
 * into QuantumSearchedForex objects and stores them for Hits. Every status change is posted
 * through MessageQueuePoster to OnSyncSetStatus instead of set directly, and network failures move
 * the query on to the next route until the last route has failed.
 */
using System;
using System.Xml;
using System.Collections;
using CookComputing.XmlRpc;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Utility.XMLRPC.Services;

namespace DalleZo.Avalanche.QuantumKitSuite
{
    #region Class QuantumForexList

    /// <summary>
    /// Live Forex list.
    /// </summary>
    internal class QuantumForexList : SimpleStatusSource, LiveForexList
    {
        #region Private Members

        // state variables and IDs
        private int myRefCount = 1;
        /// <summary>
        /// The category whose QuID is put into the query string; QuantumSymbolCategory.GetForexes
        /// passes itself here.
        /// </summary>
        private QuantumSymbolCategory myCategory;
        /// <summary>
        /// Stays null if the query fails before a reply is processed, becomes an empty array once a
        /// reply arrives, and holds the parsed hits only when parsing fully succeeds.
        /// </summary>
        private SearchedForex[] myHits;
        private QuantumKit myKit;
        private bool myExactMatch;
        /// <summary>
        /// Gives PostRequest and Requestcb the current route and moves on after failures. It stays
        /// null when the kit has no search parameters, and then no request is ever posted.
        /// </summary>
        private RoutesTraverser myRoutes;
        private string myUsername;
        private string myPassword;
        /// <summary>
        /// Handle of the pending call, set by BeginQueryForex and cleared on every exit path of
        /// Requestcb, so CancelSearch does nothing once a reply has been handled.
        /// </summary>
        private IAsyncResult myAsr = null;

        #endregion

        #region Constructors


        /// <summary>
        /// Creates the list and posts the forex query for the given category.
        /// </summary>
        public QuantumForexList(QuantumKit kit, RouteMap routeMap, QuantumSymbolCategory category, bool exactMatch) :
            base(StatusCode.PENDING, new SimpleStatusDescription(StatusCode.PENDING))
        {
            myCategory = category;
            myKit = kit;
            myExactMatch = exactMatch;
            // Without search parameters no traverser is created and PostRequest is not called;
            // only the failure status is queued.
            if (myKit.SymbolSearchParameters != null)
            {
                myRoutes = new RoutesTraverser(routeMap, myKit.SymbolSearchParameters.ServerAddress);
                myUsername = myKit.SymbolSearchParameters.Username;
                myPassword = myKit.SymbolSearchParameters.Password;
                // Called last because it reads myRoutes, the credentials and myCategory set above.
                PostRequest();
            } else {
                // Posting instead of calling SetStatus keeps every status change in this class on
                // the message queue's thread.
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("Service parameters are unavailable"));
            }
        }

        /// <summary>
        /// The finalizer aborts a call that is still pending when the list is collected.
        /// </summary>
        ~QuantumForexList()
        {
            CancelSearch();
        }

        #endregion

        #region Public Members

        /// <see cref="LiveForexList.ExactMatch">
        public bool ExactMatch
        {
            get
            {
                return myExactMatch;
            }
        }

        /// <see cref="LiveForexList.Hits">
        public SearchedForex[] Hits
        {
            get
            {
                return myHits;
            }
        }

        #endregion

        #region Package Members (RefCounting)


        /// <summary>
        /// Allows users of the LiveForexList to declare that it is being
        /// used
        /// </summary>
        public void IncrementRefCount()
        {
            // The count starts at 1 from the field initializer, and GetForexes increments it right
            // after creating the list, so a fresh list handed out once has a count of 2.
            myRefCount++;
        }

        /// <summary>
        /// Flags that users of LiveForexList is releasing it.
        /// </summary>
        public void DecrementRefCount()
        {
            // Only changes the counter; nothing is cancelled or released when it reaches zero.
            myRefCount--;
        }

        /// <summary>
        /// Allows internal code to see if the object is actually being used by
        /// anyone anywhere.
        /// </summary>
        public int RefCount
        {
            get { return myRefCount; }
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Cancel the search
        /// </summary>
        public void CancelSearch()
        {
            // Only a pending call is aborted; the cast relies on the handle coming from the
            // XML-RPC proxy's Begin call.
            if (myAsr != null)
            {
                ((XmlRpcAsyncResult)myAsr).Abort();
                // Clearing the handle makes a second call, such as the one from the finalizer, a
                // no-op.
                myAsr = null;
            }
        }

        #endregion

        #region Private Members (Query)

        /// <summary>
        /// Posts an asynchronous symbol query
        /// </summary>
        private void PostRequest()
        {
            // create the service of the correct type
            if (myKit.SymbolSearchParameters == null)
            {
                // Checked again here because Requestcb queues this method again when it retries on
                // another route.
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("Service parameters are unavailable"));
                return;
            }

            // With no route at all, the query fails before any proxy is built.
            if (myRoutes.Route == null)
            {
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.FAILED, new SimpleStatusDescription("No route for the service"));
                return;
            }

            // Each pass builds a proxy for the current route and returns once the call has begun.
            // A throw marks that route down and advances the route, and the loop stops after the
            // last route fails.
            while (true)
            {
                try
                {
                    ForexSymbolSearchProxy myService = new ForexSymbolSearchProxy();
                    myService.Url = "http://" + myRoutes.Route + ":" + myKit.SymbolSearchParameters.ServerPort;
                    string queryString = "fs " + myCategory.QuID + " ";
                    // The query reads "fs ", the QuID, a space and " details", so QuID Q1 is sent
                    // as "fs Q1  details". The proxy is passed as the async state so Requestcb can
                    // end the call on the same instance.
                    myAsr = myService.BeginQueryForex(myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, queryString + " details", new AsyncCallback(Requestcb), myService);
                    return;
                }
                catch (Exception e)
                {
                    myRoutes.SignalRouteDown();
                    if (myRoutes.IsLastRoute)
                    {
                        MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                            StatusCode.FAILED, new SimpleStatusDescription("ForexList: " + e.Message));
                        return;
                    }
                    
                    // Reached only when a later route exists, so the next pass retries with it.
                    myRoutes.MoveToNextRoute();
                }
            }
        }

        /// <summary>
        /// Here for use by the MQP to call protected method from MQP thread
        /// </summary>
        void OnSyncSetStatus(object scode, object sdesc)
        {
            // The queue delivers both values as objects; a description that is not a
            // StatusDescription becomes null through the as-cast.
            SetStatus((StatusCode) scode, sdesc as StatusDescription);
        }

        /// <summary>
        /// After query
        /// </summary>
        private void Requestcb(IAsyncResult asr)
        {
            // Runs on the asynchronous callback, so it posts status changes instead of setting
            // them, and it clears myAsr before every return.
            String[] thisResult = null;
            try
            {
                ForexSymbolSearchProxy forexService = (ForexSymbolSearchProxy)asr.AsyncState;
                thisResult = forexService.EndQueryForex(asr);
            }
            catch (System.Net.WebException wx)
            {
                // An aborted request surfaces as RequestCanceled and fails the list without
                // touching the routes.
                if (wx.Status == System.Net.WebExceptionStatus.RequestCanceled)
                {
                    MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                        StatusCode.FAILED, new SimpleStatusDescription("Search cancelled."));
                } else {
                    // Other network errors mark the route down. If more routes remain, PostRequest
                    // is queued for the next one and the method returns while the status is still
                    // PENDING.
                    myRoutes.SignalRouteDown();

                    if (myRoutes.IsLastRoute)
                    {
                        MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                            StatusCode.FAILED, new SimpleStatusDescription("Communications error."));
                    } else {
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
                // Any other exception fails the query at once, with no retry on another route.
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("Query error."));
                myAsr = null;
                return;
            }

            // process the result
            myHits = new SearchedForex[0];
            // An empty reply array leaves myHits empty and completes with no results.
            if (thisResult.Length > 0)
            {
                // The prefix test ignores case, so a reply of "ERROR: bad id" fails with the
                // description "Query ERROR: bad id".
                if (thisResult[0].ToLower().StartsWith("error:"))
                {
                    MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                        StatusCode.FAILED, new SimpleStatusDescription("Query " + thisResult[0]));
                    myAsr = null;

                    return;
                }

                XmlDocument xmlResult = new XmlDocument();
                // With no resolver, external entities and DTDs named in the reply are not fetched.
                xmlResult.XmlResolver = null;
                xmlResult.PreserveWhitespace = false;
                try
                {
                    // Only the first string of the reply array is parsed; any further strings are
                    // ignored.
                    xmlResult.LoadXml(thisResult[0]);
                }
                catch (Exception exception)
                {
                    MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                        StatusCode.FAILED, new SimpleStatusDescription("Error processing reply: " + exception.Message));
                    myAsr = null;
                    return;
                }

                ArrayList hits = new ArrayList(32);
                try
                {
                    // A missing required attribute makes GetNamedItem return null, and the Value
                    // access then throws into this catch.
                    ParseForexDetailsSearchXmlResult(xmlResult, hits);
                }
                catch (Exception exception)
                {
                    MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                        StatusCode.FAILED, new SimpleStatusDescription("Error processing reply: " + exception.Message));
                    myAsr = null;
                    return;
                }
                // A root with another name, or an items root with no item children, completes with
                // no results instead of failing.
                if (hits.Count == 0)
                {
                    MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                        StatusCode.COMPLETE, new SimpleStatusDescription("Query yielded no results"));
                    myAsr = null;
                    return;
                }

                // The untyped list is copied into a typed array so that Hits can return
                // SearchedForex[].
                SearchedForex[] ff = new SearchedForex[hits.Count];
                if (hits.Count > 0)
                {
                    hits.CopyTo(ff);
                    hits.Clear();
                }

                // The hits are stored before COMPLETE is posted, so they are already in place when
                // the status change is handled.
                myHits = ff;

                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.COMPLETE, new SimpleStatusDescription(StatusCode.COMPLETE));
                myAsr = null;
            }
            else
            {
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.COMPLETE, new SimpleStatusDescription("Query yielded no results"));
                myAsr = null;
            }
        }

        /// <summary>
        /// Parses a forex details search result that looks like this:
        /// <items>
        ///   <item quid="Q41890" symbol="EURUSD" contributor="Exchange" currency="USA/EUR" delivery="FUT" source="FOREX.COM" match="1"/>
        /// </items>
        /// </summary>
        /// <returns>set of items</returns>
        private void ParseForexDetailsSearchXmlResult(XmlDocument doc, ArrayList hits)
        {
            // Only the root element is checked; it must be named "items".
            XmlNode root = doc.DocumentElement;

            // A root with any other name leaves hits empty.
            if (root.Name.Equals("items"))
            {
                foreach (XmlNode dataNode in root.ChildNodes)
                {
                    if (dataNode.Name.Equals("item"))
                    {
                        // The quid, symbol, contributor, currency, delivery and source attributes
                        // are required; if one is missing, the Value access throws and the whole
                        // reply fails.
                        string quid = dataNode.Attributes.GetNamedItem("quid").Value;
                        string symbol = dataNode.Attributes.GetNamedItem("symbol").Value;
                        string contributor = dataNode.Attributes.GetNamedItem("contributor").Value;
                        string currency = dataNode.Attributes.GetNamedItem("currency").Value;
                        string delivery = dataNode.Attributes.GetNamedItem("delivery").Value;
                        string source = dataNode.Attributes.GetNamedItem("source").Value;
                        bool match = false;
                        // The match attribute is optional, and only the exact value "1" counts, so
                        // "true" or "01" give false.
                        if (dataNode.Attributes.GetNamedItem("match") != null)
                        {
                            match = (dataNode.Attributes.GetNamedItem("match").Value == "1");
                        }
                        
                        // All values are trimmed before the result object is built.
                        hits.Add(new QuantumSearchedForex(symbol.Trim(), contributor.Trim(), currency.Trim(), delivery.Trim(), source.Trim(), match));
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
