/*
 * Downloads the chain for one root through native EManager and IChain pointers, keeps the sorted
 * items and raises status and contents events. Native callbacks that arrive off the posting thread
 * repost themselves through MessageQueuePoster, so state changes on that thread. A 25-second retry
 * timer is restarted by each item callback and restarts the download if it expires; completion and
 * error stop it. Refresh downloads the same root into a second instance and swaps its items in
 * only when they differ. Auto refresh repeats this on a timer whose interval depends on the first
 * item's expiration.
 */
using System;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{

	public partial class ESignalChainInternal_IChain : IESignalChainInternal, IESignalChainListenerParent 
	{
		private unsafe global::EManager* myEManager;
		private string myRoot;
		private string myBareRoot;
		private string myRootExtension;
		/// <summary>
		/// Passed unchanged to the second instance that Refresh creates.
		/// </summary>
		private int myChainType;
		private bool myIsCompleted;
		private bool myIsError;
		private string myErrorMessage;
		/// <summary>
		/// Replaced as a whole on completion or refresh rather than edited in place.
		/// </summary>
		private System.Collections.ArrayList myItems;
		private unsafe ESignalChainListener* myChainListener;
		private unsafe global::IChain* myChain;
		private CommonTimer myRetryTimer;
		/// <summary>
		/// Second chain that downloads fresh items for Refresh; it is non-null only while a refresh
		/// is in progress.
		/// </summary>
		private ESignalChainInternal_IChain myRefreshChain;
		private CommonTimer myAutoRefreshTimer;
		/// <summary>
		/// The wanted auto-refresh state, kept across Disconnect so that Reconnect can start the
		/// timer again.
		/// </summary>
		private bool myIsAutoRefresh;
		
		public unsafe ESignalChainInternal_IChain(global::EManager* eManager, string root, int chainType)
		{
			myEManager = eManager;
			myRoot = root;
			myBareRoot = root;
			myRootExtension = null;
			myChainType = chainType;
			myIsCompleted = false;
			myIsError = false;
			myErrorMessage = null;
			myItems = new System.Collections.ArrayList();
			myRetryTimer = new CommonTimer(25000, new EventHandler(OnRetryTimer));
			myAutoRefreshTimer = null;
			myIsAutoRefresh = false;
			raise_ChainStatusChanged(this, null);
			initChainDownload();
		}
		
		/// <summary>
		/// Timers and any refresh chain are torn down before the native download is released, which
		/// is done by a posted call, as in the completion and error paths.
		/// </summary>
		public virtual void Dispose()
		{
			myRetryTimer.Stop();
			myRetryTimer.Dispose();
			deinitAutoRefresh();
			deinitRefresh();
			MessageQueuePoster.Post(new VoidFunction(deinitChainDownload));
			myIsCompleted = false;
			raise_ChainStatusChanged(this, null);
		}
		
		/// <summary>
		/// The auto-refresh timer is dropped but myIsAutoRefresh stays set, so Reconnect with a new
		/// manager starts it again.
		/// </summary>
		public unsafe void Disconnect()
		{
			myRetryTimer.Stop();
			deinitChainDownload();
			CommonTimer timer = myAutoRefreshTimer;
			if (timer != null)
			{
				timer.Dispose();
				myAutoRefreshTimer = null;
			}
			myEManager = null;
		}
		
		public unsafe void Reconnect(global::EManager* eManager)
		{
			myEManager = eManager;
			if (myIsAutoRefresh)
				initAutoRefresh();
		}
		
		public virtual string Root
		{
			get
			{
				return myRoot;
			}
		}
		
		public virtual int Count
		{
			get
			{
				return myItems.Count;
			}
		}
		
		public virtual bool IsReady
		{
			get
			{
				return myIsCompleted;
			}
		}
		
		public virtual bool IsError
		{
			get
			{
				return myIsError;
			}
		}
		
		public virtual string ErrorMessage
		{
			get
			{
				return myErrorMessage;
			}
		}
		
		public void OnChainHelper()
		{
			myRetryTimer.Restart();
		}
		
		/// <summary>
		/// Each item callback pushes the retry deadline back, so the retry fires only after 25
		/// seconds with no callbacks.
		/// </summary>
		public virtual unsafe void OnChain(global::IChain* i, global::IChainItem* item)
		{
			if (!MessageQueuePoster.IsPostingThread)
				MessageQueuePoster.Post(new VoidFunction(OnChainHelper));
			else
				myRetryTimer.Restart();
			return ;
		}
		
		/// <summary>
		/// Takes the finished list, stops the retry, releases the download and sorts the items. It
		/// then marks the chain ready and clears the error before raising status and then contents.
		/// </summary>
		public void OnChainDoneHelper(System.Collections.ArrayList items)
		{
			myItems = items;
			myRetryTimer.Stop();
			MessageQueuePoster.Post(new VoidFunction(deinitChainDownload));
			myItems.Sort(new ESignalChainItemComparer());
			myIsCompleted = true;
			myIsError = false;
			raise_ChainStatusChanged(this, null);
			raise_ChainContentsChanged(this, null);
		}
		
		/// <summary>
		/// From another thread the call reposts itself with the message. On the posting thread the
		/// error flag is set only if the chain never completed, so a failure after a good load
		/// leaves the old items and IsError false.
		/// </summary>
		public virtual void OnChainError(string msg)
		{
			if (!MessageQueuePoster.IsPostingThread)
			{
				object[] params_ = new object[1];
				params_[0] = msg;
				MessageQueuePoster.Post(new VoidFunctionString(OnChainError), params_);
			}
			else
			{
				myRetryTimer.Stop();
				MessageQueuePoster.Post(new VoidFunction(deinitChainDownload));
				if (!myIsCompleted)
				{
					myIsError = true;
					myErrorMessage = msg;
					raise_ChainStatusChanged(this, null);
				}
			}
			return ;
		}
		
		public virtual ESignalChainItemInternal GetItemAt(int index)
		{
			return (ESignalChainItemInternal) myItems[index];
		}
		
		public void RetryDownloadIfNeeded()
		{
			if (!IsReady || IsError)
				initChainDownload();
		}
		
		public void Refresh()
		{
			initRefresh();
		}
		
		public bool AutoRefresh
		{
			get
			{
				return myIsAutoRefresh;
			}
			set
			{
				// Acts only on a change, so setting the same value again does not restart the
				// timer.
				if (myIsAutoRefresh != value)
				{
					myIsAutoRefresh = value;
					if (value)
						initAutoRefresh();
					else
					{
						CommonTimer timer = myAutoRefreshTimer;
						if (timer != null)
						{
							timer.Dispose();
							myAutoRefreshTimer = null;
						}
					}
				}
			}
		}
		
		private void updateStatusLater()
		{
			MessageQueuePoster.Post(new VoidFunction(updateStatus));
		}
		
		private void updateStatus()
		{
			raise_ChainStatusChanged(this, null);
		}
		
		private void notifyContentsChangedLater()
		{
			MessageQueuePoster.Post(new VoidFunction(notifyContentsChanged));
		}
		
		private void notifyContentsChanged()
		{
			raise_ChainContentsChanged(this, null);
		}
		
		private unsafe bool isChainDownloading()
		{
			if (myChain == null)
				return false;
			return true;
		}
		
		/// <summary>
		/// Tears down the stalled download before starting a new one.
		/// </summary>
		private void OnRetryTimer(object src, EventArgs ea)
		{
			deinitChainDownload();
			initChainDownload();
		}
		
		private unsafe void initRefresh()
		{
			// Disposes any earlier refresh chain, so at most one refresh runs at a time.
			deinitRefresh();
			myRefreshChain = new ESignalChainInternal_IChain(myEManager, myRoot, myChainType);
			myRefreshChain.ChainContentsChanged += new EventHandler(OnRefreshDone);
			// The new chain may already be ready when its constructor returns, before this handler
			// was attached, so the handler is called directly.
			if (myRefreshChain != null && myRefreshChain.IsReady)
				OnRefreshDone(myRefreshChain, null);
		}
		
		private void deinitRefresh()
		{
			if (myRefreshChain != null)
			{
				myRefreshChain.ChainContentsChanged -= new EventHandler(OnRefreshDone);
				myRefreshChain.Dispose();
				myRefreshChain = null;
			}
		}
		
		private bool isRefreshActive()
		{
			if (myRefreshChain == null)
				return false;
			return true;
		}
		
		/// <summary>
		/// Items are swapped in, and contents raised, only when IsEqArray says they differ. The
		/// refresh chain is then disposed, which does not clear the list now held here, and the
		/// auto-refresh timer is re-armed from the new items.
		/// </summary>
		private void OnRefreshDone(object src, EventArgs ea)
		{
			System.Collections.ArrayList newItems, oldItems;
			oldItems = myItems;
			newItems = myRefreshChain.myItems;
			ESignalChainItemComparer cmp = new ESignalChainItemComparer();
			bool b = cmp.IsEqArray(oldItems, newItems);
			if (!b)
			{
				myItems = myRefreshChain.myItems;
				raise_ChainContentsChanged(this, null);
			}
			deinitRefresh();
			if (myIsAutoRefresh)
				initAutoRefresh();
		}
		
		/// <summary>
		/// The shared offset steps by 3 modulo 10 (3, 6, 9, 2, 5, …), so successive calls give
		/// between 10 and 19 minutes, for example 13, then 16, then 19, then 12.
		/// </summary>
		private static int getRandomAutoRefreshIntervalMs()
		{
			ourAutoRefreshOffset = (ourAutoRefreshOffset + 3) % 10;
			return (ourAutoRefreshOffset + 10) * 1000 * 60;
		}
		
		/// <summary>
		/// Picks the next auto-refresh delay. It is 30 seconds before the first load, and one hour
		/// for an empty chain or when the first item has no expiration. Once that expiration has
		/// passed: 24 hours after a day or more, one hour after an hour or more, 30 seconds within
		/// the first 5 minutes and 5 minutes otherwise. For example, expiring 3 minutes ago gives
		/// 30 seconds and 30 minutes ago gives 5 minutes.
		/// </summary>
		private int getSmartAutoRefreshIntervalMs()
		{
			if (!myIsCompleted)
				return 30000;
			if (myItems.Count == 0)
				return 60 * 60 * 1000;
			ESignalChainItemInternal item = GetItemAt(0);
			if (Avalanche.Value.IsUndefined(item.ExpirationDate))
				return 60 * 60 * 1000;
			DateTime now = DateTime.UtcNow;
			DateTime exdate = item.ExpirationUtcTime;
			TimeSpan delta = now - exdate;
			if (delta.Days >= 1)
				return 24 * 60 * 60 * 1000;
			if (delta.Hours >= 1)
				return 60 * 60 * 1000;
			if (delta.Minutes < 5)
				return 30000;
			return 300000;
		}
		
		/// <summary>
		/// Replaces any armed timer, so only one runs, and recomputes the interval each time.
		/// </summary>
		private void initAutoRefresh()
		{
			CommonTimer oldTimer = myAutoRefreshTimer;
			if (oldTimer != null)
			{
				oldTimer.Dispose();
				myAutoRefreshTimer = null;
			}
			CommonTimer timer = new CommonTimer(getSmartAutoRefreshIntervalMs(), new EventHandler(OnAutoRefreshTimer));
			myAutoRefreshTimer = timer;
			timer.Start();
		}
		
		private void deinitAutoRefresh()
		{
			CommonTimer timer = myAutoRefreshTimer;
			if (timer != null)
				timer.Dispose();
			myAutoRefreshTimer = null;
		}
		
		/// <summary>
		/// When auto refresh was turned off meanwhile, the tick only drops the timer.
		/// </summary>
		private void OnAutoRefreshTimer(object src, EventArgs ea)
		{
			if (myIsAutoRefresh)
			{
				initRefresh();
				initAutoRefresh();
			}
			else
			{
				CommonTimer timer = myAutoRefreshTimer;
				if (timer != null)
					timer.Dispose();
				myAutoRefreshTimer = null;
			}
		}
		
		public virtual event EventHandler ChainStatusChanged;
		protected virtual void raise_ChainStatusChanged(object i1, EventArgs i2)
		{
			if (ChainStatusChanged != null)
				ChainStatusChanged(i1, i2);
		}
		
		public virtual event EventHandler ChainContentsChanged;
		protected virtual void raise_ChainContentsChanged(object i1, EventArgs i2)
		{
			if (ChainContentsChanged != null)
				ChainContentsChanged(i1, i2);
		}
		
		/// <summary>
		/// Shared by every instance, so the intervals from getRandomAutoRefreshIntervalMs are
		/// spread across chains.
		/// </summary>
		private static int ourAutoRefreshOffset = 0;
		
		public delegate void ChainDoneAsyncDelegate(System.Collections.ArrayList items);
	}
}
