/*
 * Runs an asynchronous XML-RPC query for enablement records and reports the outcome through a
 * status source. The search constructor chooses between two requests. A query of exactly
 * "TIPNumber" asks the TIP-number service for the user's own number. Any other string goes to the
 * user-rights service with an "fs " prefix. Each request starts on the current route of a
 * RoutesTraverser, and a failure marks that route down and retries on the next route until the
 * last one fails. Every status change is posted through MessageQueuePoster to OnSyncSetStatus, and
 * Hits holds the parsed QuantumEnablementInfo records once DONE is posted.
 */
using System;
using System.Net;
using System.Collections;
using System.Xml;

using CookComputing.XmlRpc;

using DalleZo.Utility;
using DalleZo.Utility.XMLRPC.Services;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
  /// <summary>
  /// Read-only record built once from an id, a description and an enablement code string; it never
  /// changes after construction.
  /// </summary>
  internal class QuantumEnablementInfo : EnablementInfo
  {
    private string myID;
    private string myDescription;
    private bool myEnabled;
    private bool myRealTime;

    #region Constructors

    /// <summary>
    /// Enablement code "1" sets both Enabled and RealTime. Code "2" sets Enabled only. Any other
    /// value, including the empty string a missing attribute produces, leaves both false.
    /// </summary>
    public QuantumEnablementInfo(string id, string description, string enablement)
    {
      myID = id;
      myDescription = description;
      myEnabled = enablement == "1" || enablement == "2";
      myRealTime = (enablement == "1");
    }

    #endregion

    #region EnablementInfo implementation

    public string ID
    {
      get {return myID;}
    }

    public string Description
    {
      get {return myDescription;}
    }

    public bool Enabled
    {
      get {return myEnabled;}
    }

    public bool RealTime
    {
      get {return myRealTime;}
    }

    #endregion
  }

  /// <summary>
  /// The request starts inside the constructor, so a new instance is already in flight. Status
  /// starts as SUSPENDED and later moves to DONE or FAILED. myAsr holds the pending call so
  /// CancelSearch can abort it, and every callback exit path clears it.
  /// </summary>
  internal class QuantumEnablementInfoSearch : SimpleStatusSource, LiveEnablementInfoSearch
  {
    private QuantumKit myKit;
    private string myQuery;
    /// <summary>
    /// Stays null until a callback reaches the parsing stage, then becomes an empty array, which is
    /// replaced by the filled array on success.
    /// </summary>
    private EnablementInfo[] myHits = null;
    private IAsyncResult myAsr = null;
    private RoutesTraverser myRoutes;
    /// <summary>
    /// Starts at one for the creating owner; the shown methods only adjust and report the count and
    /// never act when it reaches zero.
    /// </summary>
    private int myRefCount = 1;
    private string myUsername;
    private string myPassword;

    #region Constructors

    public QuantumEnablementInfoSearch(QuantumKit kit, RouteMap routeMap, string query) :
      base(StatusCode.SUSPENDED, new SimpleStatusDescription(StatusCode.SUSPENDED))
    {
      myKit = kit;
      myQuery = query;

      // Without user-rights parameters no route traverser is built and no request is made; the
      // failure is posted to the message queue like every other status change.
      if (myKit.UserRightsParameters != null)
      {
        myRoutes = new RoutesTraverser(routeMap, myKit.UserRightsParameters.ServerAddress);
        myUsername = myKit.UserRightsParameters.Username;
        myPassword = myKit.UserRightsParameters.Password;

        // The literal "TIPNumber" selects the TIP-number service and is not sent as a search term.
        if (query == "TIPNumber")
        {
          PostTIPRequest();
        }
        else
        {
          PostRequest();
        }
      }
      else
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
          new SimpleStatusDescription("Service parameters are unavailable"));
      }
    }

    /// <summary>
    /// Aborts a call that is still pending when the object is collected.
    /// </summary>
    ~QuantumEnablementInfoSearch()
    {
      CancelSearch();
    }

    /// <summary>
    /// Clearing myAsr after the abort makes a second call do nothing.
    /// </summary>
    public void CancelSearch()
    {
      if (myAsr != null)
      {
        ((XmlRpcAsyncResult)myAsr).Abort();
        myAsr = null;
      }
    }

    #endregion
    
    #region LiveEnablementInfoSearch implementation

    public EnablementInfo[] Hits
    {
      get {return myHits;}
    }

    public void IncrementRefCount()
    {
      ++myRefCount;
    }

    public void DecrementRefCount()
    {
      --myRefCount;
    }

    public int RefCount
    {
      get { return myRefCount;}
    }

    #endregion

    #region Communications Methods

    /// <summary>
    /// Requestcb also runs this through the message queue after a route fails, so the parameter and
    /// route checks apply to every attempt, not just the first.
    /// </summary>
    private void PostRequest()
    {
      if (myKit.UserRightsParameters == null)
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
          new SimpleStatusDescription("Service parameters are unavailable"));
        return;
      }

      if (myRoutes.Route == null)
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
          new SimpleStatusDescription("No route for the service"));
        return;
      }
      
      // Loops over routes only while the Begin call throws synchronously; failures that arrive
      // later come back through Requestcb. When the last route fails the catch falls through to
      // break, so the loop always ends.
      for (;;)
      {
        try
        {
          UserRightsInfoProxy proxy = new UserRightsInfoProxy();
                  
          proxy.Url = "http://" + myRoutes.Route + ":" + myKit.UserRightsParameters.ServerPort;
          // The password is encoded before sending, and the session is passed as "SID:" plus the
          // session id. The proxy itself travels in AsyncState so Requestcb can call End on the
          // same instance that began the call.
          myAsr = proxy.BeginQueryUserRights(myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, "fs " + myQuery, new AsyncCallback(Requestcb), proxy);
        }
              
        catch 
        {
          myRoutes.SignalRouteDown();

          if (myRoutes.IsLastRoute)
          {
            MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
              new SimpleStatusDescription("UserRights: Invalid URL"));
          }
          else
          {
            myRoutes.MoveToNextRoute();
            continue;
          }
        }

        break;
      }
    }

    /// <summary>
    /// Uses the same route checks and retry loop as PostRequest, but calls the TIP-number service
    /// and passes the username both as the credential and as the subject of the query. TIPRequestcb
    /// runs it again after a route failure.
    /// </summary>
    private void PostTIPRequest()
    {
      if (myKit.UserRightsParameters == null)
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
          new SimpleStatusDescription("Service parameters are unavailable"));
        return;
      }

      if (myRoutes.Route == null)
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
          new SimpleStatusDescription("No route for the service"));
        return;
      }
      
      for (;;)
      {
        try
        {
          TipNumberInfoProxy proxy = new TipNumberInfoProxy();
                  
          proxy.Url = "http://" + myRoutes.Route + ":" + myKit.UserRightsParameters.ServerPort;
          myAsr = proxy.BeginQueryTipNumber(myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, myUsername, new AsyncCallback(TIPRequestcb), proxy);
        }
              
        catch 
        {
          myRoutes.SignalRouteDown();

          if (myRoutes.IsLastRoute)
          {
            MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
              new SimpleStatusDescription("TipNumber: Invalid URL"));
          }
          else
          {
            myRoutes.MoveToNextRoute();
            continue;
          }
        }

        break;
      }
    }

    /// <summary>
    /// Every posted status change arrives here. The boxed arguments are unpacked, and a description
    /// of any other type becomes null through the as cast.
    /// </summary>
    private void OnSyncSetStatus(object scode, object sdesc)
    {
      SetStatus((StatusCode)scode, sdesc as StatusDescription);
    }

    /// <summary>
    /// Runs when the user-rights call completes. A cancelled call, or a network failure on the last
    /// route, ends as FAILED. A network failure with routes left moves to the next route and posts
    /// PostRequest again. Any other exception from End gives "Query error.".
    /// </summary>
    private void Requestcb(IAsyncResult asr)
    {
      string[] result = null;
      try
      {
        UserRightsInfoProxy proxy = (UserRightsInfoProxy)asr.AsyncState;
        result = proxy.EndQueryUserRights(asr);
      }
      catch (System.Net.WebException wex)
      {
        if (wex.Status == WebExceptionStatus.RequestCanceled)
        {
          MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
            new SimpleStatusDescription("Search cancelled."));
        }
        else
        {
          // Only network failures other than cancellation count against the route.
          myRoutes.SignalRouteDown();

          if (myRoutes.IsLastRoute)
          {
            MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
              new SimpleStatusDescription("Communications error."));
          }
          else
          {
            myAsr = null;
            myRoutes.MoveToNextRoute();

            // The retry is posted rather than called directly, and this return skips the shared
            // reset below because myAsr was already cleared.
            MessageQueuePoster.Post(new VoidFunction(this.PostRequest));
            return;
          }
        }

        myAsr = null;

        return;
      }
      catch (Exception)
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
          new SimpleStatusDescription("Query error."));

        myAsr = null;
        return;
      }

      // Hits becomes an empty array before any check of the reply, so every failure after this
      // point still leaves Hits non-null.
      myHits = new EnablementInfo[0];
      if (result.Length > 0)
      {
        // Only the first string of the reply is used. The "error:" prefix is matched without
        // regard to case, so "ERROR: denied" gives the status text "Query ERROR: denied".
        if (result[0].ToLower().StartsWith("error:"))
        {
          MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
            new SimpleStatusDescription("Query " + result[0]));
          myAsr = null;
          return;
        }

        XmlDocument xmldoc = new XmlDocument();
        xmldoc.PreserveWhitespace = false;
        // A null resolver stops the parser from fetching external resources, such as a DTD, that
        // the reply refers to.
        xmldoc.XmlResolver = null;

        try
        {
          xmldoc.LoadXml(result[0]);
        }
        catch (Exception ex)
        {
          MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
            new SimpleStatusDescription("Error processing reply: " + ex.Message));
          myAsr = null;
          return;
        }
      
        ArrayList hits = new ArrayList(32);
        ParseUserRightsXmlResult(xmldoc, hits);
        // A well-formed document with no item elements counts as a successful search with no
        // results, not as a failure.
        if (hits.Count == 0)
        {
          MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.DONE,
            new SimpleStatusDescription("Query yielded no results"));
          myAsr = null;
          return;
        }

        // Copies the untyped list into the typed array that Hits exposes.
        EnablementInfo[] results = new EnablementInfo[hits.Count];
        if (hits.Count > 0)
        {
          hits.CopyTo(results);
          hits.Clear();
        }

        myHits = results;

        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.DONE,
          new SimpleStatusDescription(StatusCode.DONE));
        myAsr = null;
      }
      else
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.DONE,
          new SimpleStatusDescription("Query yielded no results"));
        myAsr = null;
      }
    }

    /// <summary>
    /// Handles errors the same way as Requestcb, but a good reply is not XML. Its first string
    /// becomes the single hit, used as both id and description, and code "1" marks it enabled and
    /// real-time.
    /// </summary>
    private void TIPRequestcb(IAsyncResult asr)
    {
      string[] result = null;
      try
      {
        TipNumberInfoProxy proxy = (TipNumberInfoProxy)asr.AsyncState;
        result = proxy.EndQueryTipNumber(asr);
      }
      catch (System.Net.WebException wex)
      {
        if (wex.Status == WebExceptionStatus.RequestCanceled)
        {
          MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
            new SimpleStatusDescription("Query cancelled."));
        }
        else
        {
          myRoutes.SignalRouteDown();

          if (myRoutes.IsLastRoute)
          {
            MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
              new SimpleStatusDescription("Communications error."));
          }
          else
          {
            myAsr = null;
            myRoutes.MoveToNextRoute();

            MessageQueuePoster.Post(new VoidFunction(this.PostTIPRequest));
            return;
          }
        }

        myAsr = null;

        return;
      }
      catch (Exception)
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
          new SimpleStatusDescription("Query error."));

        myAsr = null;
        return;
      }

      myHits = new EnablementInfo[0];
      if (result.Length > 0)
      {
        if (result[0].ToLower().StartsWith("error:"))
        {
          MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
            new SimpleStatusDescription("Query " + result[0]));
          myAsr = null;
          return;
        }

        EnablementInfo[] results = new EnablementInfo[1];
        results[0] = new QuantumEnablementInfo(result[0], result[0], "1");
        myHits = results;

        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.DONE,
          new SimpleStatusDescription(StatusCode.DONE));
        myAsr = null;
      }
      else
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.DONE,
          new SimpleStatusDescription("Query yielded no results"));
        myAsr = null;
      }
    }
    
    /// <summary>
    /// Reads only the direct item children of a root element named exactly "items"; any other root
    /// adds nothing. Missing attributes become empty strings and every value is trimmed, so id=" 42
    /// " becomes "42".
    /// </summary>
    void ParseUserRightsXmlResult(XmlDocument doc, ArrayList hits)
    {
      XmlNode node = doc.DocumentElement;
      if (node.Name.Equals("items"))
        foreach(XmlNode child in node.ChildNodes)
        {
          if (child.Name.Equals("item"))
          {
            string qid = "";
            if (child.Attributes.GetNamedItem("id") != null)
              qid = child.Attributes.GetNamedItem("id").Value;

            string description = "";
            if (child.Attributes.GetNamedItem("description") != null)
              description = child.Attributes.GetNamedItem("description").Value;

            string enablement = "";
            if (child.Attributes.GetNamedItem("enablement") != null)
              enablement = child.Attributes.GetNamedItem("enablement").Value;

            hits.Add(new QuantumEnablementInfo(qid.Trim(), description.Trim(), enablement.Trim()));
          }
        }
    }

    #endregion
  }
}
