/*
 * Tracks a feed connection's state and turns it into status text, per-feed flags and events.
 * Changes that arrive on other threads are re-posted through MessageQueuePoster, so
 * OnConnectionStatusChanged and OnEnablementsChanged raise their events only on the posting
 * thread. The three SetDisconnected methods instead update state and raise ConnectionStatusChanged
 * on whichever thread calls them. Each of those methods clears both feed masks first, so the
 * Is...Connected checks read false afterwards. A transition into Connected also asks
 * ESignalChainCache to retry a download.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using DalleZo.Avalanche.CCS;

namespace DalleZo.Avalanche.ESignalKitSuite
{
  using System;
  using System.Runtime.InteropServices;  
  using DalleZo.Avalanche;
  using DalleZo.Avalanche.KitSupport;
  using DalleZo.Avalanche.Utility;
  using DalleZo.Avalanche.TimeSeriesSuite;
  using DalleZo.Avalanche.CCS;	
  using DalleZo.Utility;

  public partial class ConnectionStatusConverter : IConnectionStatus
  {
    /// <summary>
    /// Both delegates match their handler's signature, so a handler can post itself back onto the
    /// message queue with its arguments packed in an object array.
    /// </summary>
    internal delegate void ConnectionChangedAsyncDelegate(EConnectionStatus status);  
    internal delegate void EnablementsChangedAsyncDelegate(string category, EnablementInfo[] enablements);

    ConnectionStatusChangedEvent myConnectionStatusChanged;
    EnablementsChangedEvent myEnablementsChanged;
    EConnectionStatus myConnectionStatus;
    /// <summary>
    /// Shown in the NotConnected and Connecting descriptions; the code here only ever sets it to 0.
    /// </summary>
    int myStatusCode = 0;
    /// <summary>
    /// Bit mask of connected feeds read by the Is...Connected methods: bit 0 for quotes, bit 3 for
    /// IsMDConnected and bit 5 for news.
    /// </summary>
    int myConnectedFeeds;
    int myAltConnectedFeeds;
    bool myEnt1, myEnt2, myEnt3;
	
    public ConnectionStatusConverter()
    {
      myConnectionStatusChanged = null;
      myEnablementsChanged = null;
      myConnectionStatus = EConnectionStatus.NotConnected;
      
      // All three entitlements start out granted.
      myEnt1 = myEnt2 = myEnt3 = true;
      myStatusCode = 0;
    }

    public virtual EConnectionStatus ConnectionStatus
    {
      get
      {
        return myConnectionStatus;
      }
    }
      
    public virtual string ConnectionStatusString 
    { 
      get
      {
        // Gives a short label, and the default branch covers any enum value not listed.
        switch (myConnectionStatus)
        {
          case EConnectionStatus.NotConnected:
            return "Not Connected";
          case EConnectionStatus.NotConnectedAltLogin:
            return "Not Connected/Alternate Login";          
          case EConnectionStatus.NotConnectedBadCredentials:
            return "Not Connected/Not Entitled";     
          case EConnectionStatus.Connecting:
            return "Connecting";
          case EConnectionStatus.Connected:
            return "Connected";
          default:
            return "Unknown";
        }        
      }       
    }
  
    public virtual string ConnectionStatusDescription 
    { 
      get
      {
        switch (myConnectionStatus)
        {
          case EConnectionStatus.NotConnected:
            // Example: NotConnected with status code 0 gives "Not Connected (0)".
            return string.Format("Not Connected ({0})", myStatusCode);
          case EConnectionStatus.NotConnectedAltLogin:
            return("Not Connected\n\nYou logged in\nfrom another location");
          case EConnectionStatus.NotConnectedBadCredentials:
            return ("Not Connected\nYou are not entitled\nfor this application");
          case EConnectionStatus.Connecting:
            return string.Format("Connecting ({0})", myStatusCode);
          case EConnectionStatus.Connected:            
            return string.Format("Connected {0}", GetConnectedFeedsNames());
          default:
            return "Unknown";
        }
      }       

    }
    
    public bool Entitlement1
    {
      // I1 marshals the bool as a single byte for native callers.
      [return: MarshalAs (UnmanagedType.I1)]
      get
      {
        return myEnt1;
      }
    }
      
    public bool Entitlement2
    {
      [return: MarshalAs (UnmanagedType.I1)]
      get
      {
        return myEnt2;
      }
    }

    public bool Entitlement3
    {
      [return: MarshalAs (UnmanagedType.I1)]
      get
      {
        return myEnt3;
      }
    }
    
    internal void OnConnectionStatusChanged(EConnectionStatus status)
    {
      // Off the posting thread, the call is queued with the status boxed in an object array and
      // runs again here on the posting thread, so state changes only on that thread.
      if (MessageQueuePoster.IsPostingThread)
      {
        // The previous status is kept so the retry below runs only on a transition into Connected,
        // not on repeated Connected notifications.
        EConnectionStatus oldStatus = myConnectionStatus;
        myConnectionStatus = status;
        if (myConnectionStatusChanged != null)
          myConnectionStatusChanged(this, status);
        
        // Subscribers are notified before the retry, and the null-conditional skips the retry when
        // no cache instance exists.
        if (myConnectionStatus == EConnectionStatus.Connected && oldStatus != EConnectionStatus.Connected)
          ESignalChainCache.Instance?.RetryDownloadIfNeeded();
      }
      else
        MessageQueuePoster.Post(new ConnectionChangedAsyncDelegate(OnConnectionStatusChanged), new object[] {status});
    }   
    
    [return: MarshalAs (UnmanagedType.I1)]
    internal bool IsNewsConnected()
    {
      // The >> operator binds tighter than &, so this tests bit 5. Example: mask 0x29 (binary
      // 101001) makes the news, quotes and market-depth checks all true, while 0x08 makes only
      // IsMDConnected true.
      return (myConnectedFeeds >> 5 & 0x01) != 0;
    }
    
    [return: MarshalAs (UnmanagedType.I1)]
    internal bool IsQuotesConnected()
    {
      return (myConnectedFeeds & 0x01) != 0;
    }

    [return: MarshalAs (UnmanagedType.I1)]
    internal bool IsMDConnected()
    {
      return (myConnectedFeeds >> 3 & 0x01) != 0;
    }

    /// <summary>
    /// Hashes the ASCII bytes of s with MD5 and returns 32 lowercase hex digits. Characters outside
    /// ASCII are encoded as '?', so strings that differ only in such characters produce the same
    /// hash.
    /// </summary>
    internal static string ComputeHash(string s)
    {
      MD5CryptoServiceProvider md5Hasher;
      byte[] hashBytes;

      md5Hasher = new MD5CryptoServiceProvider();

      hashBytes = md5Hasher.ComputeHash(System.Text.Encoding.ASCII.GetBytes(s));

      // Dispose of md5Hasher which implements IDisposable
      md5Hasher.Dispose();

      // Loop through each byte of the hashed data
      // and format each one as a hexadecimal string.
      StringBuilder sb = new StringBuilder();

      for (int i = 0; i < hashBytes.Length; i++)
      {
        // The "x2" format pads each byte to two digits, e.g. 0x0A becomes "0a", which keeps the
        // output length fixed.
        sb.Append(hashBytes[i].ToString("x2"));
      }

      // Return the hexadecimal string.
      return sb.ToString();
    }

    internal void OnEnablementsChanged(string category, EnablementInfo[] enablements)
    {
      // Uses the same posting pattern as OnConnectionStatusChanged, passing the category and array
      // through unchanged.
      if (MessageQueuePoster.IsPostingThread)
      {
        if (myEnablementsChanged != null)
          myEnablementsChanged(category, enablements);
      }
      else
      {
        MessageQueuePoster.Post(new EnablementsChangedAsyncDelegate(OnEnablementsChanged), new object[] {category, enablements});
      }
    }

    internal void SetDisconnectedBeforeReconnecting()
    {
      // Unlike OnConnectionStatusChanged, this does not check the thread and does not trigger the
      // download retry.
      myConnectedFeeds = 0;
      myAltConnectedFeeds = 0;
      myConnectionStatus = EConnectionStatus.Connecting;

      if (myConnectionStatusChanged != null)
        myConnectionStatusChanged(this, EConnectionStatus.Connecting);
    }

    internal void SetDisconnected()
    {
      myConnectedFeeds = 0;
      myAltConnectedFeeds = 0;
      myConnectionStatus = EConnectionStatus.NotConnectedAltLogin;
      
      // CCSManager updates are suspended before subscribers learn of the disconnect, and only this
      // variant does so.
      CCSManager.Instance.SuspendUpdates();
      if (myConnectionStatusChanged != null)
        myConnectionStatusChanged(this, myConnectionStatus);
    }

    internal void SetDisconnectedBadCredentials()
    {
      myConnectedFeeds = 0;
      myAltConnectedFeeds = 0;
      myConnectionStatus = EConnectionStatus.NotConnectedBadCredentials;

      if (myConnectionStatusChanged != null)
        myConnectionStatusChanged(this, EConnectionStatus.NotConnectedBadCredentials);
    }
    
    public virtual event ConnectionStatusChangedEvent ConnectionStatusChanged 
    {
      // Synchronized locks the instance, so concurrent add and remove calls cannot lose a handler
      // while combining.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        myConnectionStatusChanged = (ConnectionStatusChangedEvent)System.Delegate.Combine(myConnectionStatusChanged, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        myConnectionStatusChanged = (ConnectionStatusChangedEvent)System.Delegate.Remove(myConnectionStatusChanged, value);
      }
    }
    /// <summary>
    /// Raises the event with a source and status supplied by the caller, and does nothing when no
    /// handler is attached.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_ConnectionStatusChanged(IConnectionStatus i1, EConnectionStatus i2)
    {
      if (myConnectionStatusChanged != null)
      {
        myConnectionStatusChanged(i1, i2);
      }
    }
    public event EnablementsChangedEvent EnablementsChanged 
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add
      {
        myEnablementsChanged = (EnablementsChangedEvent)System.Delegate.Combine(myEnablementsChanged, value);
      }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove
      {
        myEnablementsChanged = (EnablementsChangedEvent)System.Delegate.Remove(myEnablementsChanged, value);
      }
    }
    [System.Runtime.CompilerServices.SpecialName]
    protected void raise_EnablementsChanged(string i1, EnablementInfo[] i2)
    {
      if (myEnablementsChanged != null)
      {
        myEnablementsChanged(i1, i2);
      }
    }
  }    
}
