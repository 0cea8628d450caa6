/*
 * Routes NewsFacet calls made on a group of kits by comparing the called method's name, and merges
 * or forwards the kits' results. News collections are cached in a static list. An equal filter
 * reuses the cached collection with its reference count raised; a WSN request, or a DJE/ODJ
 * request with a low story number, gets a WSNNewsCollection. Any other request gets a
 * MultiNewsCollection, which subscribes to each kit's own collection, copies added stories into
 * one sorted store and re-raises the kits' events with itself as the source. A ten-second timer
 * moves it from downloading to OK once a kit reports connected, and disposal unsubscribes,
 * releases the children and drops it from the cache.
 */
using DalleZo.Avalanche;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.KitSupport;
using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Reflection;
using System.Collections;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.MultiKitHandlers
{
	[MultiFacetHandlerClass(typeof(NewsFacet))]
	public class MultiNewsFacet
	{
		public MultiNewsFacet()
		{
		}

		/// <summary>
		/// Dispatch uses only method.Name, so overloads of one name share a branch, and any
		/// unmatched name returns null. The kits array may contain kits without news support, so
		/// each branch filters with is/as NewsFacet before calling into a kit.
		/// </summary>
		[MultiFacetHandlerMethod(typeof(NewsFacet))]
		public static object MultiNewsFacetHandler(Kit[] kits, MethodInfo method, object[] parameters)
		{
			if (method.Name == "GetNewsCollectionFor")
			{
				// The cache is searched by filter equality. A hit is returned with its reference
				// count raised, while the new collections built below are added to the cache
				// without such an increment here.
				foreach (NewsCollection nc in ourNewsCollections)
				{
					if (nc.Filter.Equals(parameters[0]))
					{
						nc.IncrementRefCount();
						return nc;
					}
				}

				// check for WSN or DJE and create WSNNewsCollection
				NewsFilter wsnFilter = parameters[0] as NewsFilter;
				if (wsnFilter != null)
				{
					// Only the first SERVICE_NUM entry decides the WSN path; other entries are
					// ignored for this choice.
					Object[] serviceAndNumbers = wsnFilter[StandardNewsAttributes.SERVICE_NUM];
					if (serviceAndNumbers != null && serviceAndNumbers.Length > 0)
					{
						ServiceAndNumber sn = serviceAndNumbers[0] as ServiceAndNumber;
						// Trimming and invariant upper-casing let " wsn" or "Dje" match. For
						// example, DJE with story 7 gives 7 <= 10 and takes the WSN path, while
						// DJE with story 11 falls through to a MultiNewsCollection.
						string serviceName = sn.Service.Trim().ToUpper(CultureInfo.InvariantCulture);
						uint storyNumber = sn.Number;
						bool useWsnNews = false;
						if (serviceName == "WSN")  useWsnNews = true;
						if ((serviceName == "DJE" || serviceName == "ODJ") && storyNumber <= 10)  useWsnNews = true;

						if (useWsnNews)
						{
							// The WSN collection is cached like the multi collection, so a later
							// equal filter returns it from the loop above.
							WSNNewsCollection WSNCollection = new WSNNewsCollection(wsnFilter, serviceAndNumbers[0] as ServiceAndNumber);
							ourNewsCollections.Add(WSNCollection);
							return WSNCollection;
						}
					}
				}

				// Fallback for every request not routed to WSN; a parameter that is not a
				// NewsFilter reaches the constructor as null.
				MultiNewsCollection nwCollection = new MultiNewsCollection(kits, parameters[0] as NewsFilter);
				ourNewsCollections.Add(nwCollection);
				return nwCollection;
			}
			else if (method.Name == "GetNewsBodyFor")
			{
				// Bodies are resolved in order: an MKNewsStory with prefix MK answers from its own
				// Body, then the first news kit whose KitPrefix matches the story's, and otherwise
				// a placeholder body naming the missing prefix.
				NewsStory story = parameters[0] as NewsStory;

				// handle mk news bodies ourselves
				if (story.KitPrefix == "MK" && story is MKNewsStory)
				{
					return ((MKNewsStory)story).Body;
				}

				foreach (Kit kit in kits)
				{
					if (kit is NewsFacet && story.KitPrefix == kit.KitPrefix)
						return ((NewsFacet)kit).GetNewsBodyFor(story);
				}
				return new KitNotPresentStoryBody(story.KitPrefix);
			}
			else if (method.Name == "GetNewsServerInfo")
			{
				// Created on first request and then shared. The kits passed on that first call are
				// the ones it holds, even if later calls pass other kits.
				if (ourServerInfo == null)
				{
					ourServerInfo = new MultiNewsServerInfo(kits);
				}
				return ourServerInfo;
			}
			else if (method.Name == "CreateDefaultFilter")
			{
				return new MDSNewsFilter();
			}
			else if (method.Name == "GetVisibleFields")
			{
				// Builds a union of the kits' visible fields in kit order, keeping the first copy
				// of each field equal to another. Example: kit A gives {X, Y} and kit B gives {Y,
				// Z}, which yields {X, Y, Z}.
				ArrayList fields = new ArrayList();

				foreach (Kit kit in kits)
				{
					NewsFacet nh = kit as NewsFacet;
					if (nh != null)
					{
						NewsField[] nfs = nh.GetVisibleFields();
						foreach (NewsField field in nfs)
						{
							if (!fields.Contains(field))
								fields.Add(field);
						}
					}
				}
				return (NewsField[])fields.ToArray(typeof(NewsField));
			}
			else if (method.Name == "get_NewsConnectionStatus")
			{
				// Any kit that is Connecting returns at once. Otherwise any Disconnected kit makes
				// the result DISCONNECTED, and the result is Connected only when no kit says
				// otherwise, which includes the case of no news kits. Example: Connected and
				// Disconnected give DISCONNECTED; Disconnected then Connecting give Connecting.
				EConnectionStatus status = EConnectionStatus.Connected;

				foreach (Kit kit in kits)
				{
					NewsFacet nh = kit as NewsFacet;
					if (nh != null)
					{
						if (nh.NewsConnectionStatus == EConnectionStatus.Connecting)
							return EConnectionStatus.Connecting;
						else if (nh.NewsConnectionStatus == EConnectionStatus.DISCONNECTED)
							status = EConnectionStatus.DISCONNECTED;
					}
				}
				return status;
			}

			return null;
		}

		/// <summary>
		/// Shared by all dispatch calls and holds both WSN and multi collections;
		/// MultiNewsCollection.dispose removes its own entry.
		/// </summary>
		internal static ArrayList ourNewsCollections = new ArrayList();
		private static MultiNewsServerInfo ourServerInfo = null;
	}


	internal class MultiNewsCollection : RefCountedStatusSource, NewsCollection
	{
		/// <summary>
		/// Backing delegates for the five events below. Their accessors update them with a
		/// compare-exchange loop instead of the compiler's default.
		/// </summary>
		private NewsCollectionChangedDelegate newsCollectionChanged;
		private NewsCollectionStoryEventHandler lockedStoryDiscardedEvent;
		private NewsCollectionEventHandler newsCollectionEvent;
		private ExtendableEventHandler extensionStarted;
		private ExtendableEventHandler extensionFinished;

		public MultiNewsCollection(Kit[] kits, NewsFilter filter)
			: base(StatusCode.DOWNLOADING, new SimpleStatusDescription("Donwloading"))
		{
			myFilter = filter;
			myKits = kits;
			myStories = new SortedNewsCollection();
			// Sized from all kits, at 10000 per kit: three kits give 30000, even if fewer of them
			// return a collection.
			myStories.Capacity = kits.Length * 10000;
			myStories.CollectionEvent += new SortedNewsCollection.SortedNewsCollectionEventHandler(OnStoriesCollectionEvent);
			myCompositeStatus = new CompositeStatus();

			ArrayList nCollections = new ArrayList();
			foreach (Kit kit in kits)
			{
				NewsFacet nFacet = kit as NewsFacet;
				if (nFacet != null)
				{
					NewsCollection nc = nFacet.GetNewsCollectionFor(filter);
					if (nc != null)
					{
						// Each child collection is capped at 10000 stories, which matches the
						// per-kit share of the merged store above.
						nc.Capacity = 10000;

						// These five subscriptions are undone in dispose with equal delegates, so
						// any handler added here needs a matching removal there.
						nc.ExtensionStarted += new ExtendableEventHandler(this.MultiNewsCollection_ExtensionStarted);
						nc.ExtensionFinished += new ExtendableEventHandler(this.MultiNewsCollection_ExtensionFinished);
						nc.NewsCollectionEvent += new NewsCollectionEventHandler(this.MultiNewsCollection_NewsCollectionEvent);
						nc.newsCollectionChangedEvent += new NewsCollectionChangedDelegate(this.MultiNewsCollection_newsCollectionChangedEvent);
						nc.LockedStoryDiscardedEvent += new NewsCollectionStoryEventHandler(this.MultiNewsCollection_LockedStoryDiscardedEvent);

						nCollections.Add(nc);
						myCompositeStatus.Add(nc);
					}
				}
			}

			myCollections = (NewsCollection[])nCollections.ToArray(typeof(NewsCollection));
			myCompositeStatus.StatusChangedEvent += new StatusChanged(myCompositeStatus_StatusChangedEvent);
			// Polls kit connection state every 10000 ms until OnCollectionTimerTick finds a
			// connected kit and stops the timer.
			myCollectionTimer = new CommonTimer(10000, new EventHandler(OnCollectionTimerTick));
			myCollectionTimer.Start();
		}

		// NewsCollection implementation

		public NewsStory this[NewsStoryID storyID]
		{
			get
			{
				return myStories.GetById(storyID);
			}
		}

		public int Count
		{
			get
			{
				return myStories.Count;
			}
		}

		public NewsStory[] Stories
		{
			get
			{
				return myStories.AsArray();
			}
		}

		public event NewsCollectionChangedDelegate newsCollectionChangedEvent
		{
			add
			{
				// Lock-free add: read the current delegate, combine, and swap it in only if no
				// other thread changed the field meanwhile, retrying otherwise. The other event
				// accessors below use the same loop.
				NewsCollectionChangedDelegate originalValue;
				NewsCollectionChangedDelegate tempValue = this.newsCollectionChanged;

				do
				{
					originalValue = tempValue;
					NewsCollectionChangedDelegate newValue = (NewsCollectionChangedDelegate)Delegate.Combine(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.newsCollectionChanged, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
			remove
			{
				NewsCollectionChangedDelegate originalValue;
				NewsCollectionChangedDelegate tempValue = this.newsCollectionChanged;

				do
				{
					originalValue = tempValue;
					NewsCollectionChangedDelegate newValue = (NewsCollectionChangedDelegate)Delegate.Remove(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.newsCollectionChanged, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
		}

		public int IndexOf(NewsStoryID storyID)
		{
			return myStories.IndexOfId(storyID);
		}

		public NewsStory GetStoryAt(int index)
		{
			return myStories.GetByIndex(index);
		}

		public bool LockOldestStory(NewsStoryID prevOldestStoryID, NewsStoryID nextOldestStoryID)
		{
			return true;
		}

		public event NewsCollectionStoryEventHandler LockedStoryDiscardedEvent
		{
			add
			{
				NewsCollectionStoryEventHandler originalValue;
				NewsCollectionStoryEventHandler tempValue = this.lockedStoryDiscardedEvent;

				do
				{
					originalValue = tempValue;
					NewsCollectionStoryEventHandler newValue = (NewsCollectionStoryEventHandler)Delegate.Combine(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.lockedStoryDiscardedEvent, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
			remove
			{
				NewsCollectionStoryEventHandler originalValue;
				NewsCollectionStoryEventHandler tempValue = this.lockedStoryDiscardedEvent;

				do
				{
					originalValue = tempValue;
					NewsCollectionStoryEventHandler newValue = (NewsCollectionStoryEventHandler)Delegate.Remove(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.lockedStoryDiscardedEvent, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
		}

		public event NewsCollectionEventHandler NewsCollectionEvent
		{
			add
			{
				NewsCollectionEventHandler originalValue;
				NewsCollectionEventHandler tempValue = this.newsCollectionEvent;

				do
				{
					originalValue = tempValue;
					NewsCollectionEventHandler newValue = (NewsCollectionEventHandler)Delegate.Combine(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.newsCollectionEvent, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
			remove
			{
				NewsCollectionEventHandler originalValue;
				NewsCollectionEventHandler tempValue = this.newsCollectionEvent;

				do
				{
					originalValue = tempValue;
					NewsCollectionEventHandler newValue = (NewsCollectionEventHandler)Delegate.Remove(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.newsCollectionEvent, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
		}

		public NewsFilter Filter
		{
			get { return myFilter; }
		}

		public int Capacity
		{
			get { return myStories.Capacity; }
			// The assigned value counts per child, while the getter returns the total. With two
			// children, setting 5000 stores 10000, and reading it back gives 10000.
			set { myStories.Capacity = (myCollections.Length * value); }
		}

		public bool IsExtending
		{
			get
			{
				foreach (NewsCollection nc in myCollections)
				{
					if (nc != null && nc.IsExtending)
						return true;
				}
				return false;
			}
		}

		public ulong ExtensionLength
		{
			get
			{
				// Both accessors act on the first child with a nonzero extension length. When
				// every child is zero, the getter returns 0 and the setter changes nothing.
				foreach (NewsCollection nc in myCollections)
				{
					if (nc.ExtensionLength > 0)
						return nc.ExtensionLength;
				}
				return 0;
			}
			set
			{
				foreach (NewsCollection nc in myCollections)
				{
					if (nc.ExtensionLength > 0)
					{
						nc.ExtensionLength = value;
						break;
					}
				}
			}
		}

		public event ExtendableEventHandler ExtensionStarted
		{
			add
			{
				ExtendableEventHandler originalValue;
				ExtendableEventHandler tempValue = this.extensionStarted;

				do
				{
					originalValue = tempValue;
					ExtendableEventHandler newValue = (ExtendableEventHandler)Delegate.Combine(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.extensionStarted, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
			remove
			{
				ExtendableEventHandler originalValue;
				ExtendableEventHandler tempValue = this.extensionStarted;

				do
				{
					originalValue = tempValue;
					ExtendableEventHandler newValue = (ExtendableEventHandler)Delegate.Remove(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.extensionStarted, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
		}

		public bool Extend()
		{
			// Only the first child that can extend and already holds stories is extended on each
			// call, and its result is returned. The others wait for later calls.
			foreach (NewsCollection nc in myCollections)
			{
				if (nc.CanExtend && nc.Count > 0)
					return nc.Extend();
			}
			return false;
		}

		public event ExtendableEventHandler ExtensionFinished
		{
			add
			{
				ExtendableEventHandler originalValue;
				ExtendableEventHandler tempValue = this.extensionFinished;

				do
				{
					originalValue = tempValue;
					ExtendableEventHandler newValue = (ExtendableEventHandler)Delegate.Combine(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.extensionFinished, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
			remove
			{
				ExtendableEventHandler originalValue;
				ExtendableEventHandler tempValue = this.extensionFinished;

				do
				{
					originalValue = tempValue;
					ExtendableEventHandler newValue = (ExtendableEventHandler)Delegate.Remove(originalValue, value);
					tempValue = System.Threading.Interlocked.CompareExchange(ref this.extensionFinished, newValue, originalValue);
				}
				while (tempValue != originalValue);
			}
		}

		public bool CanExtend
		{
			get
			{
				foreach (NewsCollection nc in myCollections)
				{
					if (nc.CanExtend)
						return true;
				}
				return false;
			}
		}

		protected override void dispose()
		{
			// The timer is disposed and cleared first, so it cannot tick and set status during or
			// after teardown.
			if (myCollectionTimer != null)
			{
				myCollectionTimer.Dispose();
				myCollectionTimer = null;
			}

			// Detaches from the merged store before clearing it, so the clear raises nothing into
			// this object.
			myStories.CollectionEvent -= new SortedNewsCollection.SortedNewsCollectionEventHandler(OnStoriesCollectionEvent);
			myStories.Clear();
			myCompositeStatus.StatusChangedEvent -= new StatusChanged(myCompositeStatus_StatusChangedEvent);

			foreach (NewsCollection nc in myCollections)
			{
				if (nc != null)
				{
					nc.ExtensionStarted -= new ExtendableEventHandler(this.MultiNewsCollection_ExtensionStarted);
					nc.ExtensionFinished -= new ExtendableEventHandler(this.MultiNewsCollection_ExtensionFinished);
					nc.NewsCollectionEvent -= new NewsCollectionEventHandler(this.MultiNewsCollection_NewsCollectionEvent);
					nc.newsCollectionChangedEvent -= new NewsCollectionChangedDelegate(this.MultiNewsCollection_newsCollectionChangedEvent);
					nc.LockedStoryDiscardedEvent -= new NewsCollectionStoryEventHandler(this.MultiNewsCollection_LockedStoryDiscardedEvent);
					// Releases this object's hold on each child after its handlers are removed.
					nc.DecrementRefCount();
				}
			}
			// An empty array rather than null keeps IsExtending, CanExtend, Extend and the
			// Capacity setter working after disposal; for example, the setter then stores 0.
			myCollections = new NewsCollection[0];
			// Drops this collection from the shared cache so a later equal filter builds a new one
			// instead of reusing a disposed one.
			MultiNewsFacet.ourNewsCollections.Remove(this);
		}

		private void OnStoriesCollectionEvent(SortedNewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id)
		{
		}

		private void MultiNewsCollection_ExtensionStarted(IExtendable source)
		{
			if (extensionStarted != null)
				extensionStarted(this);
		}

		private void MultiNewsCollection_ExtensionFinished(IExtendable source)
		{
			if (extensionFinished != null)
				extensionFinished(this);
		}

		private void OnCollectionTimerTick(object source, EventArgs e)
		{
			// Here one Connected kit is enough, unlike the dispatch-level status, where any
			// Connecting or Disconnected kit dominates. Connecting is kept only as a fallback.
			EConnectionStatus status = EConnectionStatus.DISCONNECTED;
			foreach (Kit kit in myKits)
			{
				NewsFacet nh = kit as NewsFacet;
				if (nh != null)
				{
					if (nh.NewsConnectionStatus == EConnectionStatus.Connected)
					{
						status = EConnectionStatus.Connected;
						break;
					}
					else if (nh.NewsConnectionStatus == EConnectionStatus.Connecting)
						status = EConnectionStatus.Connecting;
				}
			}

			// The timer keeps polling until some kit is Connected. On that tick it stops and sets
			// OK, which also stops the composite-status copying below.
			if (status != EConnectionStatus.Connected)
				return;

			myCollectionTimer.Stop();
			SetStatus(StatusCode.OK, new SimpleStatusDescription("Ok"));
		}

		private void myCompositeStatus_StatusChangedEvent(StatusSource source)
		{
			// Child status is mirrored only before this collection reaches OK; after that,
			// composite changes are ignored.
			if (StatusCode != StatusCode.OK)
			{
				SetStatus(myCompositeStatus.StatusCode, myCompositeStatus.StatusDescription);
			}
		}

        private void MultiNewsCollection_NewsCollectionEvent(NewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id)
		{
			if (eventType == ENewsCollectionEventType.ADDED)
			{
				// The story is read back from the child that raised ADDED. A missing story, or one
				// the sorted store declines to add, produces no forwarded event.
				NewsStory story = source[id];
				if (story == null)
					return;
				if (myStories.Add(story) == false)
					return;
			}
			else if (eventType == ENewsCollectionEventType.REMOVED)
			{
				myStories.Remove(id);
			}
			else if (eventType == ENewsCollectionEventType.CLEARED)
			{
				myStories.Clear();
			}
			else if (eventType == ENewsCollectionEventType.BURST_START)
			{
				// Bursts from several children are nested into one. Only the first BURST_START and
				// the BURST_END that brings the count back to zero are forwarded. Example: two
				// starts take the count to 1 (forwarded) and 2 (suppressed), and two ends take it
				// to 1 (suppressed) and 0 (forwarded).
				myBurstCount++;
				if (myBurstCount > 1)
					return;
			}
			else if (eventType == ENewsCollectionEventType.BURST_END)
			{
				myBurstCount--;
				if (myBurstCount > 0)
					return;
			}

			// Forwarded with this object as the source, so subscribers see the merged collection
			// and not the individual kit collections.
			if (newsCollectionEvent != null)
				newsCollectionEvent(this, eventType, id);
		}

		private void MultiNewsCollection_newsCollectionChangedEvent(NewsCollection source, NewsCollectionUpdate update)
		{
			if (newsCollectionChanged != null)
				newsCollectionChanged(this, update);
		}

		private void MultiNewsCollection_LockedStoryDiscardedEvent(NewsCollection source, NewsStoryID id)
		{
			if (lockedStoryDiscardedEvent != null)
				lockedStoryDiscardedEvent(this, id);
		}

		private SortedNewsCollection myStories;
		private NewsCollection[] myCollections;
		private NewsFilter myFilter;
		private CompositeStatus myCompositeStatus;
		private CommonTimer myCollectionTimer;
		private Kit[] myKits;
		/// <summary>
		/// Number of bursts currently open across all children, kept by
		/// MultiNewsCollection_NewsCollectionEvent.
		/// </summary>
		private volatile int myBurstCount;
	};

}
