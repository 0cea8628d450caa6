/*
 * Runs one request against a shared symbol list web service. Execute builds a URL from the
 * operation name, the credentials and any extra parameters, and a new worker thread fetches the
 * response. The worker thread only posts follow-up work through MessageQueuePoster: failures
 * schedule a 3-second timer retry up to MAX_RETRY_COUNT times, and a successful body goes to
 * ProcessResponse. ProcessResponse parses the XML into a status or portfolios response, sets the
 * status, cleans up through Abort and fires the completion handlers. The status starts as
 * Downloading and is changed only through SetStatus, which raises StatusChangedEvent.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using System.Threading;

namespace DalleZo.Avalanche.SharedSymbolsLists {
  public class SharedSymbolsListOperation : StatusSource  {
    /// <summary>
    /// The shorter constructors pass true for shouldCompleteBeforeShutdown; this class only stores
    /// that flag and exposes it.
    /// </summary>
    public SharedSymbolsListOperation(String username, 
      String password, 
      String operation,
      String opParams, 
      Object tag,
      EventHandler fireOnCompleted) : this(username, password, operation, opParams, tag, fireOnCompleted, true, null) {}

    public SharedSymbolsListOperation(String username,
      String password,
      String operation,
      String opParams,
      Object tag,
      EventHandler fireOnCompleted,
      EventHandler fireOnFailure) : this(username, password, operation, opParams, tag, fireOnCompleted, true, fireOnFailure) { }

    public SharedSymbolsListOperation(String username, 
      String password, 
      String operation,
      String opParams,
      Object tag,
      EventHandler fireOnCompleted,
      bool shouldCompleteBeforeShutdown,
      EventHandler fireOnFailure)   
    {
      myUsername = username;
      myPassword = password;
      myTag = tag;
      myFireOnCompleted = fireOnCompleted;
      myFireOnFailure = fireOnFailure;
      myShouldCompleteBeforeShutdown = shouldCompleteBeforeShutdown;
      myOperation = operation;
      // A null opParams becomes "", so the URL builder can test for "" and leave out the
      // separating &.
      myParams = (opParams == null ? "" : opParams);
    }

    public Object Tag {
      get { return myTag;}
    }

    public String ListId {
      get { return myListId; }
    }

    public bool ShouldCompleteBeforeShutdown {
      get { return myShouldCompleteBeforeShutdown; }
    }

    public void Execute() {
      // With a required field missing, no request is made; the error still reaches the handlers
      // through a posted OnOperationCompleted, as on the normal path.
      if (myUsername == null || myPassword == null || myOperation == null) {
        SetStatus(StatusCode.Error, new SimpleStatusDescription("Internal Parameters Not Set"));
        MessageQueuePoster.Post(new VoidFunction(OnOperationCompleted));
        return;
      }
      
      // For example, operation "get" with opParams "id=5" gives ourBaseUrl +
      // "get.action?&username=…&password=…&id=5". The credentials are escaped, but opParams is
      // appended exactly as given.
      String connect = ourBaseUrl  + myOperation + ".action" +
        "?&username=" + Uri.EscapeDataString(myUsername) + "&password=" + Uri.EscapeDataString(myPassword) +
        (myParams == "" ? "" : "&") + myParams;

      myWebRequest = (HttpWebRequest)WebRequest.Create(connect);
      ProcessWebRequest();
        
    }

    public StatusCode StatusCode {
      get { return myStatusCode; }
    }

    public StatusDescription StatusDescription {
      get { return myStatusDescription; }
    }

    public bool SkipNextOnFailure {
      get { return mySkipNextOnFailure; }
      set { mySkipNextOnFailure = value; }
    }

    private void ProcessWebRequest() {
      if (myWebRequest == null) {
        return;
      }
        
      // Each attempt gets a new thread, and a retry reaches this method again through OnWebRetry.
      myWebThread = new Thread(new ThreadStart(WebRequestThread));
      myWebThread.Start();
    }
    
    private void WebRequestThread() {
      Stream stream = null;
      String resultStr = null;
      try {
        HttpWebResponse webResponse = (HttpWebResponse)myWebRequest.GetResponse();
        stream = webResponse.GetResponseStream();
        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
        StreamReader reader = new StreamReader(stream, encode);

        reader.ReadLine(); // Skip the first line (<xml>)
        resultStr = reader.ReadToEnd();
        reader.Close();
        webResponse.Close();
      } catch (Exception) {
        if (stream != null) {
          stream.Close();
        }

        // The count is compared before it is incremented, so with MAX_RETRY_COUNT 3 the first
        // three failures each schedule a retry and the fourth failure gives up, making four
        // attempts in all.
        if (myRetryCount++ < MAX_RETRY_COUNT) {
          MessageQueuePoster.Post(new VoidFunction(OnWebDelayedRetry));
        } else {
          MessageQueuePoster.Post(new VoidFunction(OnWebTooManyRetries));
        }
        return ;
      }
      // Cleared after a successful read, so the Abort call in ProcessResponse has no request left
      // to cancel.
      myWebRequest = null;
      MessageQueuePoster.Post(new VoidFunctionString(ProcessResponse), resultStr);
    }
    
    private void OnWebRetry(Object sender, EventArgs e) {
      if (myWebRequest != null) {
        // An HttpWebRequest serves only one response, so a fresh one is created for the same URI.
        // If Abort has already cleared the request, ProcessWebRequest returns without starting
        // anything.
        myWebRequest = (HttpWebRequest)WebRequest.Create(myWebRequest.RequestUri);
      }
      ProcessWebRequest();
    }
    
    private void OnWebDelayedRetry() {
      const int WEB_RETRY_TIME = 3000; // 3s.
      myRetryTimer = new CommonTimer(WEB_RETRY_TIME, OnWebRetry);
      // A one-shot timer, so each failure leads to exactly one retry.
      myRetryTimer.Circular = false;
      myRetryTimer.Start();
    }
    
    private void OnWebTooManyRetries() {
      SetStatus(StatusCode.Error, new SimpleStatusDescription("Operation timed out"));
      Abort();
      OnOperationCompleted();
    }
    
    private void OnOperationCompleted() {
      if (OperationCompleted != null) {
        OperationCompleted(this, null);
      }

      if (myFireOnCompleted != null) {
        myFireOnCompleted(this, new SSLEventArgs(myStatusCode, myStatusDescription, myListId));
      }

      // The failure handler runs only on error and only when no completion handler was given,
      // because the completion handler already receives the error status in its SSLEventArgs.
      if (StatusCode == StatusCode.Error && myFireOnCompleted == null && myFireOnFailure != null) {
        myFireOnFailure(this, new SSLEventArgs(myStatusCode, myStatusDescription, myListId));
      }
    }
    
    /// <summary>
    /// Cancels any pending request and stops any retry timer. Every finished operation also calls
    /// this to release the timer.
    /// </summary>
    public void Abort() {
      if (myWebRequest != null) {
        myWebRequest.Abort();
        myWebRequest = null;
      }

      Thread.Sleep(100);

      if (myRetryTimer != null) {
        myRetryTimer.Stop();
        myRetryTimer.Dispose();
        myRetryTimer = null;
      }
    }

    public event StatusChanged StatusChangedEvent;
    public event EventHandler OperationCompleted;

    public SharedSymbolsListResponse Response {
      get { return myResponse; }
    }

    private void SetStatus(StatusCode status, StatusDescription description) {
      myStatusCode = status;
      myStatusDescription = description;

      if (StatusChangedEvent != null) {
        StatusChangedEvent(this);
      }
    }

    private void ProcessResponse(string xml) {
      XmlDocument xmlDocument = new XmlDocument();
      try {
        xmlDocument.LoadXml(xml);
      } catch (Exception) {
        SetStatus(StatusCode.Error, new SimpleStatusDescription("Error loading XML"));
        Abort();
        OnOperationCompleted();
        return;
      }

      // The root element's name, compared case-insensitively, decides the response kind. Any other
      // root is still reported as Ok, with Response left null.
      XmlNode myData = xmlDocument.FirstChild;
      if (myData.Name.ToLower() == "status") {
        SSLStatusResponse response = new SSLStatusResponse(myData);
        myResponse = response;
        SetStatus(
          response.StatusCode,
          new SimpleStatusDescription(response.StatusCode == StatusCode.Error ? response.Errors[0] : "Ok"));
      } else if (myData.Name.ToLower() == "portfolios" || myData.Name.ToLower() == "portfolio") {
        SSLPortfoliosResponse response = new SSLPortfoliosResponse(myData);
        myResponse = response;
        // ListId is set only when exactly one list comes back; otherwise it stays null.
        if (response.Lists.Length == 1) {
          myListId = response.Lists[0].Id; 
        }
        SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
      } else {
        SetStatus(StatusCode.Ok, new SimpleStatusDescription("Ok"));
      }
      Abort();
      OnOperationCompleted();
    }
    
    private StatusCode myStatusCode = StatusCode.Downloading;
    private StatusDescription myStatusDescription = new SimpleStatusDescription("Downloading");
    
    private String myUsername;
    private String myPassword;
    private String myOperation;
    private String myParams;
    private String myListId;
    private Object myTag;
    private EventHandler myFireOnCompleted;
    private EventHandler myFireOnFailure;
    private bool myShouldCompleteBeforeShutdown;
    private bool mySkipNextOnFailure;
    private SharedSymbolsListResponse myResponse;
    private HttpWebRequest myWebRequest;
    private CommonTimer myRetryTimer;
    private Thread myWebThread;
    private int myRetryCount;

    /// <summary>
    /// Counts the retries allowed after the first attempt.
    /// </summary>
    private const int MAX_RETRY_COUNT = 3;

    private static String ourBaseUrl = "http://lists.example/portfolios/xml/";
  }
}
