/*
 * Keeps an RSS feed downloaded over HTTP and parsed into an SRssRoot, refreshing it on demand and
 * on a repeating timer. The constructor stores the URL and interval, then init builds a new
 * HttpDownloader and CommonTimer. Changing Url rebuilds both, while changing RefreshIntervalMins
 * rebuilds only the timer. When the downloader reports new content, it is parsed under the
 * downloader's lock and ContentChanged fires. Downloader status changes and parse failures update
 * IsError and StatusText and fire StatusChanged. Dispose tears down the timer before the
 * downloader.
 */
using System;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.RssReader
{
  public class SRssRootDownloader : IDisposable
  {
    #region Constructions

    public SRssRootDownloader(
      string url, 
      int refreshIntervalMins,
      bool refreshNow
      )
    {
      myUrl = url;
      myRefreshIntervalMins = refreshIntervalMins;

      init();

      // Refresh runs only after init, since Refresh does nothing while the downloader is null.
      if (refreshNow)
        {
          Refresh();
        }
    }

    #endregion

    #region Destructions

    public void Dispose()
    {
      deinit();
    }

    #endregion

    #region Variables

    private EventHandler myContentChangedHandler;
    private EventHandler myStatusChangedHandler;

    private string myUrl;
    private int myRefreshIntervalMins;

    private HttpDownloader myDownloader;
    private CommonTimer myTimer;

    private SRssRoot myRssRoot;
    private bool myIsError;
    private string myStatusText;

    #endregion

    #region Public Properties

    public string Url
    {
      get { return myUrl; }
      // A new URL replaces the downloader and also recreates the timer, because init rebuilds
      // both; the cached Content stays until the new downloader delivers content.
      set
        {
          if (myUrl == value) { return; }
          
          this.myUrl = value;

          init();
        }
    }

    public int RefreshIntervalMins
    {
      get
      {
        return myRefreshIntervalMins;
      }
      set
      {
        if (myRefreshIntervalMins == value) { return; }

        myRefreshIntervalMins = value;

        // A value of zero or less leaves no timer, so downloads happen only through Refresh.
        initTimer(this.myRefreshIntervalMins);
      }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Nothing happens until init has created a downloader; the timer is restarted only when one
    /// exists.
    /// </summary>
    public void Refresh()
    {
      if (myDownloader != null)
        {
          myDownloader.Refresh();

          if (myTimer != null)
            {
              myTimer.Restart();
            }
        }
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Subscribers are stored in myContentChangedHandler, which fireContentChanged invokes with
    /// null event args.
    /// </summary>
    public event EventHandler ContentChanged
    {
      add
      {
        myContentChangedHandler += value;
      }
      remove
      {
        myContentChangedHandler -= value;
      }
    }

    public event EventHandler StatusChanged
    {
      add
      {
        myStatusChangedHandler += value;
      }
      remove
      {
        myStatusChangedHandler -= value;
      }
    }

    #endregion

    #region Public Read-only Properties

    public SRssRoot Content
    { get { return myRssRoot; } }

    public bool IsDownloading
    {
      get
      {
        if (myDownloader == null) { return false; }

        return myDownloader.IsDownloading;
      }
    }

    public bool IsError
    { get { return myIsError; } }

    public string StatusText
    { get { return myStatusText; } }

    #endregion

    #region Functions

    private void init()
    {
      initDownloader(myUrl);
      initTimer(myRefreshIntervalMins);
    }

    private void deinit()
    {
      deinitTimer();
      deinitDownloader();
    }

    #endregion



    #region

    private void initDownloader(string url)
    {
      // The previous downloader is unhooked and disposed first, so its events no longer reach this
      // object.
      deinitDownloader();

      this.myDownloader = 
        new HttpDownloader(url, 
            DalleZo.Utility.CommonRouteMap.GetRouteMap());

      this.myDownloader.HeaderAccept = "*/*";
      this.myDownloader.HeaderUserAgent = "DalleZo Workstation";

      this.myDownloader.StatusChangedEvent +=
        new HttpDownloaderEventHandler(
          myDownloader_StatusChangedEvent);

      this.myDownloader.ContentChangedEvent +=
        new HttpDownloaderEventHandler(
          myDownloader_ContentChangedEvent);
    }


    private void deinitDownloader()
    {
      if (myDownloader != null)
        {
          // Unsubscribing with a newly created delegate works because delegate equality compares
          // target and method.
          this.myDownloader.StatusChangedEvent -=
            new HttpDownloaderEventHandler(
            myDownloader_StatusChangedEvent);

          this.myDownloader.ContentChangedEvent -=
            new HttpDownloaderEventHandler(
            myDownloader_ContentChangedEvent);

          this.myDownloader.Dispose();
          this.myDownloader = null;
        }
    }

    #endregion

    #region

    private void initTimer(int refreshIntervalMins)
    {
      deinitTimer();

      if (refreshIntervalMins > 0)
        {
          // The interval is given in minutes, so 15 becomes 15 * 60 * 1000 = 900000 milliseconds.
          this.myTimer = new CommonTimer(
                refreshIntervalMins * 60 * 1000);

          this.myTimer.Tick += new EventHandler(myTimer_Tick);
          this.myTimer.Start();
        }
    }

    private void deinitTimer()
    {
      if (myTimer != null)
        {
          this.myTimer.Tick -= new EventHandler(myTimer_Tick);
          this.myTimer.Dispose();
          this.myTimer = null;
        }
    }

    #endregion

    #region

    private void fireStatusChanged()
    {
      if (myStatusChangedHandler != null) myStatusChangedHandler(this, null);
    }

    private void fireContentChanged()
    {
      if (myContentChangedHandler != null) myContentChangedHandler(this, null);
    }

    #endregion

    #region

    /// <summary>
    /// Copies the downloader's status as it is and then notifies StatusChanged subscribers.
    /// </summary>
    private void myDownloader_StatusChangedEvent(
      HttpDownloader source)
    {
      myIsError = source.IsError;
      myStatusText = source.StatusText;

      fireStatusChanged();
    }

    private void myDownloader_ContentChangedEvent(
      HttpDownloader source)
    {
      // The lock is held while the content string is read and parsed, and the finally block
      // releases it even if parsing throws.
      myDownloader.Lock();

      try
        {
          EasyXmlReader xmlReader =
            EasyXmlReader.FromXml(
              myDownloader.DownloadedContentAsString
            );

          SRssRoot rssRoot = SRssRoot.Parse(xmlReader);

          this.myRssRoot = rssRoot;

          // A successful parse clears any earlier error, but only ContentChanged fires here, not
          // StatusChanged.
          myIsError = false;
          myStatusText = "OK";

          fireContentChanged();

        }
      catch (Exception ex)
        {
          // On failure the previous Content is kept and the exception message becomes StatusText.
          myIsError = true;
          myStatusText = ex.Message;

          fireStatusChanged();
        }
      finally
        {
          myDownloader.Unlock();
        }
    }

    /// <summary>
    /// Timer ticks call the downloader's Refresh directly, without restarting the timer the way the
    /// public Refresh does.
    /// </summary>
    private void myTimer_Tick(object sender, EventArgs e)
    {
      if (myDownloader != null)
        {
          myDownloader.Refresh();
        }
    }

    #endregion
  }
}
