/*
 * Runs one asynchronous XML-RPC symbol search and turns the reply into QuantumSymbolCategory hits,
 * with status going from PENDING to COMPLETE or FAILED. The constructor upper-cases the query and
 * picks a mode: forex when the query starts with FX, by exchange for search type E, otherwise
 * category search by description for D or by id. It then reads both credential sets from the kit
 * and calls PostRequest. PostRequest begins the call on the proxy for that mode and the current
 * route, and Requestcb ends it on the same proxy, parses the XML and stores the categories for
 * Hits. Status changes are posted through MessageQueuePoster to OnSyncSetStatus, network errors
 * move to the next route, and myAsr keeps the pending call so CancelSearch can abort it.
 */
using System;
using System.Xml;
using System.Collections;

using CookComputing.XmlRpc;
using DalleZo.Utility;
using DalleZo.Utility.XMLRPC.Services;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;


namespace DalleZo.Avalanche.QuantumKitSuite
{
    #region Class QuantumSymbolSearch

    /// <summary>
    /// Live search result containing the symbol categories matching a query.
    /// </summary>
    internal class QuantumSymbolSearch : SimpleStatusSource, LiveSymbolSearch
    {
        #region Private Members

        // state variables and IDs
        private int myRefCount = 1;
        /// <summary>
        /// An upper-cased copy of the caller's query. It is sent after "fs ", and in exchange mode
        /// it also becomes the exchange of every hit.
        /// </summary>
        private string myQuery;
        /// <summary>
        /// Stays null if the search fails before a reply is processed, becomes an empty array once
        /// a reply arrives, and holds the parsed categories only on full success.
        /// </summary>
        private SymbolCategory[] myHits;
        private QuantumKit myKit;
        /// <summary>
        /// Passed on to every category created from the reply, so that its own lists can route
        /// their queries.
        /// </summary>
        private RouteMap myRouteMap;
        private RoutesTraverser myRoutes;
        private string        myUsername;
        private string        myPassword;
        /// <summary>
        /// Credentials for the user rights service, sent only in exchange mode.
        /// </summary>
        private string        myUserRightsUsername;
        private string        myUserRightsPassword;
        /// <summary>
        /// Set by the Begin call in PostRequest and cleared on every exit path of Requestcb.
        /// </summary>
        private IAsyncResult  myAsr = null;
        private bool mySearchByDescription;
        private bool mySearchByExchange;
        /// <summary>
        /// Forex mode is decided from the query text alone, while the other two flags come from the
        /// search type.
        /// </summary>
        private bool mySearchForForex;
        #endregion

        #region Constructors


        /// <summary>
        /// Creates the search and posts the query of the given type.
        /// </summary>
        public QuantumSymbolSearch(QuantumKit kit, RouteMap routeMap, char searchType, string query) :
            base(StatusCode.PENDING, new SimpleStatusDescription(StatusCode.PENDING))
        {
            myKit = kit;
            myRouteMap = routeMap;
            // A null query throws here, before any status is set.
            myQuery = query.ToUpper();
            // The type 'd' or 'D' selects description search and 'e' or 'E' selects exchange
            // search. Any other character leaves both flags false, which means category search by
            // id.
            mySearchByDescription = char.ToUpper(searchType) == 'D';
            mySearchByExchange = char.ToUpper(searchType) == 'E';
            // The test runs on the trimmed, upper-cased query, so " fxeur" counts as forex.
            mySearchForForex = myQuery.Trim().StartsWith("FX");
            // Missing search parameters end construction before the user rights check, so myRoutes
            // stays null and no request is posted.
            if (myKit.SymbolSearchParameters != null)
            {
                myRoutes = new RoutesTraverser(routeMap, myKit.SymbolSearchParameters.ServerAddress);
                myUsername = myKit.SymbolSearchParameters.Username;
                myPassword = myKit.SymbolSearchParameters.Password;
            } else {
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("Service parameters not set"));
                return;
            }

            // Both parameter sets are required in every mode; a missing set fails the search and
            // PostRequest is never called.
            if (myKit.UserRightsParameters != null)
            {
                myUserRightsUsername = myKit.UserRightsParameters.Username;
                myUserRightsPassword = myKit.UserRightsParameters.Password;
            } else {
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("User Rights Service parameters set"));
                return;
            }
            
            PostRequest();
        }

        /// <summary>
        /// The finalizer aborts a call that is still pending when the search is collected.
        /// </summary>
        ~QuantumSymbolSearch()
        {
            CancelSearch();
        }

        #endregion

        #region Public Members

        /// <see cref="LiveSymbolSearch.ByDescription">
        public bool ByDescription
        {
            get
            {
                return mySearchByDescription;
            }
        }

        /// <see cref="LiveSymbolSearch.ByExchange">
        public bool ByExchange
        {
            get
            {
                return mySearchByExchange;
            }
        }

        /// <see cref="LiveSymbolSearch.ForForex">
        public bool ForForex
        {
            get
            {
                return mySearchForForex;
            }
        }
        #endregion

        #region Internal Members

        /// <summary>
        /// Cancel the search
        /// </summary>
        public void CancelSearch()
        {
            // Only a pending call is aborted, and clearing the handle makes a repeated call, such
            // as the one from the finalizer, do nothing.
            if (myAsr != null)
            {
                ((XmlRpcAsyncResult)myAsr).Abort();
                myAsr = null;
            }
        }

        /// <see cref="LiveSymbolSearch.Hits">
        public SymbolCategory[] Hits
        {
            get
            {
                return myHits;
            }
        }

        #endregion

        #region Package Members (RefCounting)


        /// <summary>
        /// Allows users of the LiveSymbolSearch to declare that it is being
        /// used
        /// </summary>
        public void IncrementRefCount()
        {
            // The count starts at 1 from the field initializer; these members only change or
            // report it and release nothing at zero.
            myRefCount++;
        }

        /// <summary>
        /// Flags that users of LiveSymbolSearch is releasing it.
        /// </summary>
        public void DecrementRefCount()
        {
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

        #region Private Members (Query)

        /// <summary>
        /// Posts an asynchronous symbol query
        /// </summary>
        private void PostRequest()
        {
            // create the service of the correct type
            if (myKit.SymbolSearchParameters == null)
            {
                // Checked again because Requestcb queues this method again when it retries on
                // another route.
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("Service parameters are unavailable"));
                return;
            }

            if (myRoutes.Route == null)
            {
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("No route for the service"));
                return;
            }

            // Each pass begins the call on the current route and returns. A throw marks the route
            // down and advances it, until the last route has failed.
            while (true)
            {
                try
                {
                    // Forex takes precedence over exchange mode, so a query starting with FX uses
                    // the forex service even when the search type is E.
                    if (mySearchForForex)
                    {
                        ForexSymbolSearchProxy forexService = new ForexSymbolSearchProxy();
                        forexService.Url = "http://" + myRoutes.Route + ":" + myKit.SymbolSearchParameters.ServerPort;
                        myAsr = forexService.BeginQueryForex(myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, "fs " + myQuery, new AsyncCallback(Requestcb), forexService);
                    }
                    else if (mySearchByExchange)
                    {
                        UserRightsInfoProxy userRightsInfoService = new UserRightsInfoProxy();
                        userRightsInfoService.Url = "http://" + myRoutes.Route + ":" + myKit.UserRightsParameters.ServerPort;
                        // The user-rights username is sent with the user-rights password.
                        myAsr = userRightsInfoService.BeginQueryUserRights(myUserRightsUsername, PasswordEncoder.EncodePassword(myUserRightsPassword), "SID:" + EnablementsHandler.Instance.SessionID, "fs roots " + myQuery, new AsyncCallback(Requestcb), userRightsInfoService);
                    }
                    else
                    {
                        CategorySymbolSearchProxy categorySymbolSearchService = new CategorySymbolSearchProxy();
                        categorySymbolSearchService.Url = "http://" + myRoutes.Route + ":" + myKit.SymbolSearchParameters.ServerPort;
                        // The last query argument tells the category service whether to match on
                        // description or on id.
                        myAsr = categorySymbolSearchService.BeginQueryCategory(myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, "fs " + myQuery, (mySearchByDescription ? "by_description" : "by_id"), new AsyncCallback(Requestcb), categorySymbolSearchService);
                    }
                    return;
                }
                catch
                {
                    // Any throw while building the proxy or beginning the call marks the route
                    // down, and every cause gives the same failure text.
                    myRoutes.SignalRouteDown();
                    if (myRoutes.IsLastRoute)
                    {
                        MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                            StatusCode.FAILED, new SimpleStatusDescription("SymbolCategory: Invalid URL"));
                        return;
                    }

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
            // Runs on the asynchronous callback, so status is posted rather than set, and myAsr is
            // cleared before every return.
            String[] thisResult = null;
            try
            {
                // The mode flags are tested in the same order as in PostRequest, so the cast
                // matches the proxy type stored as the async state.
                if (mySearchForForex)
                {
                    ForexSymbolSearchProxy forexService = (ForexSymbolSearchProxy)asr.AsyncState;
                    thisResult = forexService.EndQueryForex(asr);
                }
                else if (mySearchByExchange)
                {
                    UserRightsInfoProxy userRightsInfoService = (UserRightsInfoProxy)asr.AsyncState;
                    thisResult = userRightsInfoService.EndQueryUserRights(asr);

                }
                else
                {
                    CategorySymbolSearchProxy categorySymbolSearchService = (CategorySymbolSearchProxy)asr.AsyncState;
                    thisResult = categorySymbolSearchService.EndQueryCategory(asr);
                }
            }
            catch (System.Net.WebException wx)
            {
                // An aborted request surfaces as RequestCanceled and fails the search without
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
                // Any other exception fails the search at once, with no retry on another route.
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.FAILED, new SimpleStatusDescription("Query error."));
                myAsr = null;
                return;
            }

            // process the result
            myHits = new SymbolCategory[0];
            // An empty reply array leaves Hits empty and completes the search with no results.
            if (thisResult.Length > 0)
            {
                // The prefix test ignores case, so a reply of "ERROR: no access" fails with the
                // description "Query ERROR: no access".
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
                    ParseCategorySearchXmlResult(xmlResult, hits);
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
                // SymbolCategory[].
                SymbolCategory[] ff = new SymbolCategory[hits.Count];
                if (hits.Count > 0)
                {
                    hits.CopyTo(ff);
                    hits.Clear();
                }

                // The hits are stored before COMPLETE is posted, so they are in place when the
                // status change is handled.
                myHits = ff;

                // Unlike the other posts, an exception from posting COMPLETE is swallowed, so
                // myAsr is still cleared below.
                try
                {
                    MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                        StatusCode.COMPLETE, new SimpleStatusDescription(StatusCode.COMPLETE));
                }
                catch (Exception)
                {
                }

                myAsr = null;
            }
            else
            {
                MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus),
                    StatusCode.COMPLETE, new SimpleStatusDescription("Query yielded no results"));
                myAsr = null;
            }
        }

        #endregion

        #region Results Parsers


        /// <summary>
        /// Parses symbol search result that looks like this:
        /// <items>
        ///   <item quid="demo" desc="Coca-Cola" symbol="KO" exchange="NYSE" type="stock" source="NYSE" match="1"/>
        /// </items>
        /// </summary>
        /// <returns>set of items</returns>
        private void ParseCategorySearchXmlResult(XmlDocument doc, ArrayList hits)
        {
            // Only the root element is checked; it must be named "items".
            XmlNode root = doc.DocumentElement;
            if (root.Name.Equals("items"))
            {
                foreach (XmlNode dataNode in root.ChildNodes)
                {
                    if (dataNode.Name.Equals("item"))
                    {
                        // The quid attribute is required in every mode and becomes the category's
                        // QuID.
                        string myQuID = dataNode.Attributes.GetNamedItem("quid").Value;

                        string symbol;
                        string exchange;
                        string description;
                        bool   exactMatch = false;

                        // Category search requires symbol, exchange, desc and match; a missing
                        // match throws and fails the whole reply.
                        if (!this.mySearchByExchange && !this.mySearchForForex)
                        {
                            symbol = dataNode.Attributes.GetNamedItem("symbol").Value;
                            exchange = dataNode.Attributes.GetNamedItem("exchange").Value;
                            description = dataNode.Attributes.GetNamedItem("desc").Value;
                            exactMatch = (dataNode.Attributes.GetNamedItem("match").Value == "1");
                        }
                        else if (mySearchByExchange)
                        {
                            // Exchange mode reads id and description, every hit takes the
                            // upper-cased query as its exchange, and exactMatch stays false.
                            symbol = dataNode.Attributes.GetNamedItem("id").Value;
                            exchange = myQuery;
                            description = dataNode.Attributes.GetNamedItem("description").Value;
                        }
                        else
                        {
                            // Forex mode reads symbol, exchange and description, and match is
                            // optional, so only the exact value "1" sets exactMatch.
                            symbol = dataNode.Attributes.GetNamedItem("symbol").Value;
                            exchange = dataNode.Attributes.GetNamedItem("exchange").Value;
                            description = dataNode.Attributes.GetNamedItem("description").Value;
                            if (dataNode.Attributes.GetNamedItem("match") != null)
                            {
                                exactMatch = (dataNode.Attributes.GetNamedItem("match").Value == "1");
                            }
                        }
                        // The type and source attributes are required in every mode.
                        string symbolType = dataNode.Attributes.GetNamedItem("type").Value;
                        string source = dataNode.Attributes.GetNamedItem("source").Value;

                        // Every value is trimmed and the type string is mapped to a SymbolType.
                        // Each category also gets the kit and route map so it can build its own
                        // symbol and forex lists later.
                        hits.Add(new QuantumSymbolCategory(myKit, myRouteMap, myQuID.Trim(), exchange.Trim(), XmlSupport.SymbolTypeOfXmlType(symbolType.Trim()), symbol.Trim(), description.Trim(), source.Trim(), exactMatch));
                    }
                }
            }
        }

        #endregion

    }

    #endregion
}
