/*
 * Runs an asynchronous instrument search against the flash-search XML-RPC service and turns the
 * rows of the reply into SearchedInstrument objects. The constructor upper-cases the query and
 * sends the request on the current route at once. PostRequest and Requestcb share one
 * RoutesTraverser. A network failure in the callback marks the route down and posts PostRequest
 * again on the next route, until the last route fails. Each row holds ErgonomicSymbol, Quid and
 * UnderlyerQuid, and two passes over the rows resolve option underlyers before Hits is filled and
 * DONE is posted.
 */
using System;
using System.Net;
using System.Collections.Specialized;

using CookComputing.XmlRpc;

using DalleZo.Utility;
using DalleZo.Utility.XMLRPC.Services;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
  internal class QuantumInstrumentSearch : SimpleStatusSource, LiveInstrumentSearch
  {
    private string myQuery;
    private SearchedInstrument[] myHits = null;
    private QuantumKit myKit;
    private IAsyncResult myAsr = null;
    private RoutesTraverser myRoutes;
    private int myRefCount = 1;
    private StopWatch myStopWatch = new StopWatch();
    private string myUsername;
    private string myPassword;

    public QuantumInstrumentSearch(QuantumKit kit, RouteMap routeMap, string query) :
      base(StatusCode.SUSPENDED, new SimpleStatusDescription(StatusCode.SUSPENDED))
    {
      myKit = kit;
      // Upper-casing means "ibm" and "IBM" both send the query "fs IBM".
      myQuery = query.ToUpper();

      // Without flash-search parameters no route traverser is built and no request is made; only a
      // FAILED status is posted.
      if (myKit.FlashSearchParameters != null)
      {
        myRoutes = new RoutesTraverser(routeMap, myKit.FlashSearchParameters.ServerAddress);
        myUsername = myKit.FlashSearchParameters.Username;
        myPassword = myKit.FlashSearchParameters.Password;

        PostRequest();
      }
      else
      {
        MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED, 
          new SimpleStatusDescription("Service parameters are unavailable"));
      }
    }

    ~QuantumInstrumentSearch()
    {
      CancelSearch();
    }

    public void CancelSearch()
    {
      if (myAsr != null)
      {
        ((XmlRpcAsyncResult)myAsr).Abort();
        myAsr = null;
      }
    }

    public SearchedInstrument[] Hits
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

    #region Communications Methods

    private void PostRequest()
    {
      if (myKit.FlashSearchParameters == null)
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
          QueryFlashProxy proxy = new QueryFlashProxy();

          proxy.Url = "http://" + myRoutes.Route + ":" + myKit.FlashSearchParameters.ServerPort;
          // The field list asks for three columns per row, in this order, which Requestcb reads as
          // info[0], info[1] and info[2].
          myAsr = proxy.BeginQueryFlash(myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, "fs " + myQuery, "ErgonomicSymbol Quid UnderlyerQuid", new AsyncCallback(Requestcb), proxy);
          myStopWatch.Start();
        }
              
        catch 
        {
          myRoutes.SignalRouteDown();

          if (myRoutes.IsLastRoute)
          {
            MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
              new SimpleStatusDescription("InstrumentSearch: Invalid URL"));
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

    private void OnSyncSetStatus(object scode, object sdesc)
    {
      SetStatus((StatusCode)scode, sdesc as StatusDescription);
    }

    /// <summary>
    /// Handles the same failures as the other searches: cancellation, network failures with or
    /// without routes left, and any other exception from End. A successful reply is checked
    /// completely before any instrument is built, so one bad row fails the whole search.
    /// </summary>
    private void Requestcb(IAsyncResult asr)
    {
      object[] result = null;
      try
      {
        QueryFlashProxy proxy = (QueryFlashProxy)asr.AsyncState;
        result = proxy.EndQueryFlash(asr);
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

      // One slot per row. A row whose Quid has fewer than two words, or an option row with fewer
      // than seven, leaves its slot null in the published array.
      SearchedInstrument[] hits = new SearchedInstrument[result.Length];
      if (result.Length > 0)
      {

        // A string in place of the first row is an error message from the server, not data.
        if (result[0] is string)
        {

          MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
            new SimpleStatusDescription("Query " + result[0].ToString()));
          myAsr = null;
          return;
        }

        // Every row must be a three-element array before conversion starts; one malformed row
        // fails the whole search with "No Data".
        for (int i = 0; i < result.Length; ++i)
          if (!(result[i] is object[]) || ((object[])result[i]).Length != 3)
          {
            MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.FAILED,
              new SimpleStatusDescription("No Data"));
            myAsr = null;
            return;
          }

        // First pass: rows with an empty UnderlyerQuid are underlyings. Each one maps its Quid to
        // its symbol, so option rows in the second pass can find their underlyer's symbol whatever
        // order the rows arrive in.
        StringDictionary underLying = new StringDictionary();
        // This buffer is reused for every row; each CopyTo overwrites all three slots.
        string[] info = new string[3];
        for (int i = 0; i < result.Length; ++i)
        {
          ((object[])result[i]).CopyTo(info, 0);
          if (info[2] == "")
            underLying[info[1]] = info[0];
        }

        for (int i = 0; i < result.Length; ++i)
        {
          ((object[])result[i]).CopyTo(info, 0);

          string symbol = info[0];
          InstrumentType instrumentType = InstrumentType.UNKNOWN_TYPE;
          // The Quid is split on spaces and the second word names the type, so a Quid like "X
          // future" gives FUTURE; a word not in the list leaves UNKNOWN_TYPE.
          string[] values = info[1].Split(new char[]{' '});
          if (values.Length >= 2)
          {
            switch(values[1])
            {
              case "index":
                instrumentType = InstrumentType.INDEX;
                break;
              case "index_option":
                instrumentType = InstrumentType.INDEXOPTION;
                break;
              case "future":
                instrumentType = InstrumentType.FUTURE;
                break;
              case "future_option":
                instrumentType = InstrumentType.FUTUREOPTION;
                break;
              case "equity":
                instrumentType = InstrumentType.EQUITY;
                break;
              case "equity_option":
                instrumentType = InstrumentType.EQUITYOPTION;
                break;
              case "platts":
                instrumentType = InstrumentType.PLATTS;
                break;
              case "spread":
                instrumentType = InstrumentType.SPREAD;
                break;
              case "cash":
                instrumentType = InstrumentType.CASH;
                break;
              case "cash_forward":
                instrumentType = InstrumentType.CASHFORWARD;
                break;
              case "cash_bond":
                instrumentType = InstrumentType.CASHBOND;
                break;
              case "forex":
                instrumentType = InstrumentType.FXRATE;
                break;
            
            
            }
            if (!instrumentType.IsOption)
            {
              hits[i] = new QuantumSearchedInstrument(symbol, instrumentType);
            }
            else
              if (values.Length >= 7)
              {
                // Option rows need at least seven words. Word 3 is the put/call marker, compared
                // with the quoted 'P', so any other marker means a call. Words 4, 5 and 6 are the
                // strike, month and year.
                bool put = (values[3] == "\'P\'");
                int strikePrice;
                int month;
                int year;
                try
                {
                  strikePrice = int.Parse(values[4]);
                  month = int.Parse(values[5]);
                  year = int.Parse(values[6]);

                }
                catch
                {
                  // If any one of the three fails to parse, all three fall back to zero, not only
                  // the bad one.
                  strikePrice = 0;
                  month = 0;
                  year = 0;
                }

                // The underlyer symbol stays null when the row has no UnderlyerQuid or when the
                // first pass found no row with that Quid.
                string underLyingSymbol = null;
                if (info[2] != "")
                  if (underLying[info[2]] != null)
                    underLyingSymbol = underLying[info[2]];


                hits[i] = new QuantumSearchedOptionInstrument(info[0],  instrumentType, 
                  put, month, year, strikePrice, underLyingSymbol);
              }

          }
        }
      }

      // Hits is published only after every row is converted, so readers never see a half-filled
      // array.
      myHits = hits;

      MessageQueuePoster.Post(new VoidFunctionObjectParams(this.OnSyncSetStatus), StatusCode.DONE,
        new SimpleStatusDescription(StatusCode.DONE));
      myAsr = null;
    }

    #endregion
  }
}
