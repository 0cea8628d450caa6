/*
 * A news collection holding at most one story, identified by the service and number it was created
 * with. Construction starts a last-modified-time check against the story's address and a timer
 * that repeats the check. OnLMTCheckerEvent records a changed time and passes it to the story
 * through RefreshStory. On the first result it also announces the story with CLEAR, ADD and
 * CHECKPOINT events and sets the status. Until then the collection reports itself empty. Whichever
 * accessor first needs the story creates it; dispose releases it through its reference count and
 * removes the collection from MultiNewsFacet's shared list.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Utility.News;

namespace DalleZo.MultiKitHandlers
{
	internal class WSNNewsCollection : RefCountedStatusSource, NewsCollection
{
	private NewsCollectionChangedDelegate myNewsCollectionChangedDelegate = null;
	private NewsCollectionStoryEventHandler myNewsCollectionStoryEventDelegate = null;
	private NewsCollectionEventHandler myNewsCollectionEventDelegate = null;
	private ExtendableEventHandler myExtensionStartedDelegate = null;
	private	ExtendableEventHandler myExtensionFinishedDelegate = null;
	/// <summary>
	/// Stays MinValue when no check reports a time, which drives the "No stories found" status.
	/// </summary>
	private DateTime myLMTime = DateTime.MinValue;
	private ServiceAndNumber myServiceAndNumber;
	private LastModifiedTimeChecker myLMTChecker = null;
	private NewsFilter myFilter;
	/// <summary>
	/// True until the first check completes; while true, Count is 0, lookups return null or -1 and
	/// Stories is empty.
	/// </summary>
	private bool myInitialUpdate = true;
	/// <summary>
	/// Created lazily and shared by all accessors; the indexer adds one reference per successful
	/// lookup, and dispose drops one.
	/// </summary>
	private MKNewsStory myStory = null;
	/// <summary>
	/// A Windows Forms timer raises Tick through the message loop of the thread that created it, so
	/// each periodic check starts there.
	/// </summary>
	private System.Windows.Forms.Timer myRefreshTimer;

	public WSNNewsCollection(
		NewsFilter filter,
		ServiceAndNumber serviceAndNumber
	) : base(StatusCode.CHECKING_STATUS, new SimpleStatusDescription(StatusCode.CHECKING_STATUS))
	{
		myFilter = filter;
		myServiceAndNumber = serviceAndNumber;
		// storyUrl reads myServiceAndNumber, so this line must follow that assignment.
		myLMTChecker = new LastModifiedTimeChecker(storyUrl);
		myLMTChecker.LMTCheckerEvent += new LMTCheckerEventHandler(OnLMTCheckerEvent);
		myLMTChecker.StartChecking();
		myRefreshTimer = new System.Windows.Forms.Timer();
		myRefreshTimer.Interval = 3600000;	// 1 hour
		myRefreshTimer.Tick += new EventHandler(OnRefreshTimerTick);
		myRefreshTimer.Start();
	}

	public static string buildStoryUrl(ServiceAndNumber serviceAndNumber)
	{
		string s;
		// The address is a fixed base, then a folder named after the service, then a file named
		// after the number, with DJE and ODJ file names carrying a lowercase service prefix. For
		// example, DJE 123 ends in dje/dje123.txt and XYZ 7 ends in xyz/7.txt, once lowercased.
		if (serviceAndNumber.Service == "DJE")
			s = "http://download.newsfeed.example/workstation/"+serviceAndNumber.Service +
				"/dje"+serviceAndNumber.Number.ToString()+".txt";
		else if (serviceAndNumber.Service == "ODJ")
			s = "http://download.newsfeed.example/workstation/"+serviceAndNumber.Service +
				"/odj"+serviceAndNumber.Number.ToString()+".txt";
		else
			s = "http://download.newsfeed.example/workstation/"+serviceAndNumber.Service +
				"/"+serviceAndNumber.Number.ToString()+".txt";
		// The invariant culture keeps the lowercasing independent of the user's locale.
		string s2 = s.ToLower(CultureInfo.InvariantCulture);
		return s2;
	}

	private string storyUrl
	{
		get
		{
			return buildStoryUrl(myServiceAndNumber);
		}
	}

	protected override void dispose()
	{
		// Cancels a check still in progress so its event cannot arrive after the collection is
		// gone.
		if (myLMTChecker != null)
		{
			myLMTChecker.CancelChecking();
			myLMTChecker.Dispose();
			myLMTChecker = null;
		}
		if (myStory != null)
		{
			// Releases this collection's hold on the story rather than disposing it, since the
			// indexer may have handed out further references.
			myStory.DecrementRefCount();
			myStory = null;
		}
		if (myRefreshTimer != null)
		{
			myRefreshTimer.Stop();
			myRefreshTimer.Dispose();
			myRefreshTimer = null;
		}
		MultiNewsFacet.ourNewsCollections.Remove(this);
	}

	/// <summary>
	/// Handles the result of the first check and of every timer-started one.
	/// </summary>
	private void OnLMTCheckerEvent(LastModifiedTimeChecker source)
	{
		// Ignores a checker that a timer tick has replaced.
		if (source != myLMTChecker) return;
		// Any difference is recorded, not only a newer time; the story itself refreshes only on a
		// strictly newer one.
		if (myLMTChecker.LastModifiedTime != myLMTime)
		{
			myLMTime = myLMTChecker.LastModifiedTime;
			if (myStory != null)
				myStory.RefreshStory(myLMTime);
		}
		// Runs once, after the first check.
		if (myInitialUpdate)
		{
			myInitialUpdate = false;
			// With no subscriber at that moment the story is not built here; the first accessor to
			// need it creates it later with the recorded time.
			if (myNewsCollectionEventDelegate != null)
			{
				myNewsCollectionEventDelegate(this, ENewsCollectionEventType.CLEAR,
					null);
				myStory = new MKNewsStory(myServiceAndNumber, myLMTime);
				myNewsCollectionEventDelegate(this, ENewsCollectionEventType.ADD,
					myStory.ID);
				myNewsCollectionEventDelegate(this, ENewsCollectionEventType.CHECKPOINT,
					null);
			}
			// MinValue after the first check means the checker reported no time for the story.
			if (myLMTime == DateTime.MinValue)
				SetStatus(StatusCode.INACTIVE_WARNING_STATUS, new SimpleStatusDescription("No stories found"));
			else
				SetStatus(StatusCode.ACTIVE_STATUS, new SimpleStatusDescription(StatusCode.ACTIVE_STATUS));
		}
		// Each checker is used once; clearing the field lets the next tick and dispose see that no
		// check is running.
		myLMTChecker.Dispose();
		myLMTChecker = null;
	}

	private void OnRefreshTimerTick(object sender, EventArgs e)
	{
		// Replaces any check still in progress; its late event then fails the identity check and
		// is ignored.
		if (myLMTChecker != null)
			myLMTChecker.Dispose();
		myLMTChecker = new LastModifiedTimeChecker(storyUrl);
		myLMTChecker.LMTCheckerEvent += new LMTCheckerEventHandler(OnLMTCheckerEvent);
		myLMTChecker.StartChecking();
	}

	//## INTERFACE IMPLEMENTATIONS

	// NewsCollection

	public NewsStory this[NewsStoryID storyID]
	{
		get
		{
			// Matches only a ServiceAndNumberID whose service and number both equal this
			// collection's own, and each successful lookup adds one reference to the shared story.
			if (myInitialUpdate) return null;
			if (storyID is ServiceAndNumberID &&
				((ServiceAndNumberID)storyID).Service == myServiceAndNumber.Service &&
				((ServiceAndNumberID)storyID).Number == myServiceAndNumber.Number)
			{
				if (myStory == null)
					myStory = new MKNewsStory(myServiceAndNumber, myLMTime);
				myStory.IncrementRefCount();
				return myStory;
			}
			return null;
		}
	}

	public int Count
	{
		get
		{
			// Once the first check has finished, the single story is reported even when no time
			// was found.
			return myInitialUpdate ? 0 : 1;
		}
	}

	public NewsStory[] Stories
	{
		get
		{
			if (myInitialUpdate) return new NewsStory[0];
			// Unlike the indexer, this and GetStoryAt return the story without adding a reference.
			if (myStory == null)
				myStory = new MKNewsStory(myServiceAndNumber, myLMTime);
			return new NewsStory[] {myStory};
		}
	}

	public event NewsCollectionChangedDelegate newsCollectionChangedEvent
	{
		add
		{
			NewsCollectionChangedDelegate originalMulticaster;
			NewsCollectionChangedDelegate comparand;
			NewsCollectionChangedDelegate replacementMulticaster;

			originalMulticaster = myNewsCollectionChangedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsCollectionChangedDelegate)
					Delegate.Combine(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsCollectionChangedDelegate>
					(ref myNewsCollectionChangedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
		remove
		{
			NewsCollectionChangedDelegate originalMulticaster;
			NewsCollectionChangedDelegate comparand;
			NewsCollectionChangedDelegate replacementMulticaster;

			originalMulticaster = myNewsCollectionChangedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsCollectionChangedDelegate)
					Delegate.Remove(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsCollectionChangedDelegate>
					(ref myNewsCollectionChangedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
	}

	public int IndexOf(NewsStoryID storyID)
	{
		// Uses the same match as the indexer; the one story always sits at index 0.
		if (myInitialUpdate) return -1;
		if (storyID is ServiceAndNumberID &&
			((ServiceAndNumberID)storyID).Service == myServiceAndNumber.Service &&
			((ServiceAndNumberID)storyID).Number == myServiceAndNumber.Number)
			return 0;
		return -1;
	}

	public NewsStory GetStoryAt(int index)
	{
		// Only index 0 exists, and only after the first check.
		if (index != 0 || myInitialUpdate) return null;
		if (myStory == null)
			myStory = new MKNewsStory(myServiceAndNumber, myLMTime);
		return myStory;
	}

	public bool LockOldestStory(NewsStoryID prevOldestStoryID, NewsStoryID nextOldestStoryID)
	{
		// A one-story collection has no older story to lock.
		return false;
	}

	public event NewsCollectionStoryEventHandler LockedStoryDiscardedEvent
	{
		add
		{
			NewsCollectionStoryEventHandler originalMulticaster;
			NewsCollectionStoryEventHandler comparand;
			NewsCollectionStoryEventHandler replacementMulticaster;

			originalMulticaster = myNewsCollectionStoryEventDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsCollectionStoryEventHandler)
					Delegate.Combine(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsCollectionStoryEventHandler>
					(ref myNewsCollectionStoryEventDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
		remove
		{
			NewsCollectionStoryEventHandler originalMulticaster;
			NewsCollectionStoryEventHandler comparand;
			NewsCollectionStoryEventHandler replacementMulticaster;

			originalMulticaster = myNewsCollectionStoryEventDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsCollectionStoryEventHandler)
					Delegate.Remove(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsCollectionStoryEventHandler>
					(ref myNewsCollectionStoryEventDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
	}

	/// <summary>
	/// OnLMTCheckerEvent announces the story through this event; a handler attached after the first
	/// check has finished does not see that announcement.
	/// </summary>
	public event NewsCollectionEventHandler NewsCollectionEvent
	{
		add
		{
			NewsCollectionEventHandler originalMulticaster;
			NewsCollectionEventHandler comparand;
			NewsCollectionEventHandler replacementMulticaster;

			originalMulticaster = myNewsCollectionEventDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsCollectionEventHandler)
					Delegate.Combine(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsCollectionEventHandler>
					(ref myNewsCollectionEventDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
		remove
		{
			NewsCollectionEventHandler originalMulticaster;
			NewsCollectionEventHandler comparand;
			NewsCollectionEventHandler replacementMulticaster;

			originalMulticaster = myNewsCollectionEventDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (NewsCollectionEventHandler)
					Delegate.Remove(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<NewsCollectionEventHandler>
					(ref myNewsCollectionEventDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
	}

	//## INTERFACE IMPLEMENTATIONS

	// IFilterable

	public NewsFilter Filter
	{
		get
		{
			return myFilter;
		}
	}

	// IExtendable

	public int Capacity
	{
		get
		{
			// Matches the single story the collection can hold.
			return 1;
		}
		set
		{
			// do nothing - capacity 1 isn't changeable
		}
	}

	public bool IsExtending
	{
		get
		{
			return false;
		}
	}

	public ulong ExtensionLength
	{
		get
		{
			// Zero, since nothing is ever loaded by extending.
			return 0;
		}
		set
		{
			// do nothing
		}
	}

	public event ExtendableEventHandler ExtensionStarted
	{
		add
		{
			ExtendableEventHandler originalMulticaster;
			ExtendableEventHandler comparand;
			ExtendableEventHandler replacementMulticaster;

			originalMulticaster = myExtensionStartedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (ExtendableEventHandler)
					Delegate.Combine(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<ExtendableEventHandler>
					(ref myExtensionStartedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
		remove
		{
			ExtendableEventHandler originalMulticaster;
			ExtendableEventHandler comparand;
			ExtendableEventHandler replacementMulticaster;

			originalMulticaster = myExtensionStartedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (ExtendableEventHandler)
					Delegate.Remove(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<ExtendableEventHandler>
					(ref myExtensionStartedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
	}

	/// <summary>
	/// Returns false so callers see that nothing was added; CanExtend and IsExtending are false
	/// too.
	/// </summary>
	public bool Extend()
	{
		// no-op
		return false;
	}

	public event ExtendableEventHandler ExtensionFinished
	{
		add
		{
			ExtendableEventHandler originalMulticaster;
			ExtendableEventHandler comparand;
			ExtendableEventHandler replacementMulticaster;

			originalMulticaster = myExtensionFinishedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (ExtendableEventHandler)
					Delegate.Combine(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<ExtendableEventHandler>
					(ref myExtensionFinishedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
		remove
		{
			ExtendableEventHandler originalMulticaster;
			ExtendableEventHandler comparand;
			ExtendableEventHandler replacementMulticaster;

			originalMulticaster = myExtensionFinishedDelegate;
			do {
				comparand = originalMulticaster;
				replacementMulticaster = (ExtendableEventHandler)
					Delegate.Remove(comparand, value);
				originalMulticaster = Interlocked.CompareExchange<ExtendableEventHandler>
					(ref myExtensionFinishedDelegate, replacementMulticaster, comparand);
			} while (originalMulticaster != comparand);
		}
	}

	public bool CanExtend
	{
		get
		{
			// A collection of one fixed story has nothing further to load.
			return false;
		}
	}
}


}
