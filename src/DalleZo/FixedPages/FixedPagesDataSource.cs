using System;
using System.Collections;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Utility;
using LorleZo;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// Fetches fixed pages from the news kit. A fixed page is the collection of stories of one
	/// service and page number (story number); its stories are the page's sub-pages, browsed with
	/// next and previous. Pages visited are kept for back and forward, each with a reference to its
	/// collection so that its stories are there at once, and the page numbers typed for each service
	/// are kept as that service's history.
	/// </summary>
	public class FixedPagesDataSource : IDisposable
	{
		private NewsFacet myFacet;
		private NewsServerInfo myServerInfo;
		private NewsCollection myCollection;
		private string myServiceName = "";
		private string myPageID = "";
		private NewsStory myCurrentStory;
		private int myPosition = -1;
		private bool myWasOnLastPage;
		private ArrayList myVisited = new ArrayList();
		private int myVisitedIndex = -1;
		private Hashtable myPageHistories = new Hashtable();

		public event VoidFunction ServicesListUpdated;
		public event StoryArrived FirstStoryArrived;
		public event VoidFunction NewStoryArrived;
		public event CollectionRetrievalMessage CollectionMessage;

		public FixedPagesDataSource(Kit kit)
		{
			myFacet = (NewsFacet)kit;
		}

		/// <summary>
		/// Starts listening to the kit; the service list is announced as soon as it is known.
		/// </summary>
		public void Init()
		{
			myServerInfo = myFacet.GetNewsServerInfo();
			if (myServerInfo == null)
				return;
			myServerInfo.newsInfoReceivedEvent += new NewsInfoReceivedDelegate(OnNewsInfoReceived);
			if (myServerInfo.Fields != null)
				OnNewsInfoReceived(myServerInfo, EventArgs.Empty);
		}

		public void Dispose()
		{
			if (myServerInfo != null)
				myServerInfo.newsInfoReceivedEvent -= new NewsInfoReceivedDelegate(OnNewsInfoReceived);
			releaseCollection();
			releaseVisited(0);
		}

		/// <summary>
		/// The fixed page services as "NAME description", or every service when the kit marks none
		/// as holding fixed pages.
		/// </summary>
		public string[] Services
		{
			get
			{
				if (myServerInfo == null || myServerInfo.Fields == null)
					return new string[0];
				StandardNewsService[] all = NewsHelpers.GetNewsServices(myServerInfo, true);
				ArrayList regular = new ArrayList(NewsHelpers.GetNewsServiceNames(myServerInfo, false));
				ArrayList fixedServices = new ArrayList();
				ArrayList allServices = new ArrayList();
				foreach (StandardNewsService service in all)
				{
					string entry = service.Name.Trim().ToUpper() + " " + service.Description;
					allServices.Add(entry);
					if (!regular.Contains(service.Name.Trim().ToUpper()))
						fixedServices.Add(entry);
				}
				return (string[])(fixedServices.Count > 0 ? fixedServices : allServices).ToArray(typeof(string));
			}
		}

		public string CurrentServiceName
		{
			get { return myServiceName; }
		}

		/// <summary>
		/// The page number shown, or "" before any page was asked for.
		/// </summary>
		public string CurrentFixedPageID
		{
			get { return myPageID; }
		}

		public NewsStory CurrentStory
		{
			get { return myCurrentStory; }
		}

		/// <summary>
		/// The index of the shown sub-page among the page's stories.
		/// </summary>
		public int CurrentStoryPosition
		{
			get { return myPosition; }
		}

		/// <summary>
		/// Whether the last sub-page was shown when the latest story of the page arrived.
		/// </summary>
		public bool WasOnLastPage
		{
			get { return myWasOnLastPage; }
		}

		public bool HasNextPage
		{
			get { return myCollection != null && myPosition >= 0 && myPosition < myCollection.Count - 1; }
		}

		public bool HasPreviousPage
		{
			get { return myCollection != null && myPosition > 0; }
		}

		public bool HasPageBack
		{
			get { return myVisitedIndex > 0; }
		}

		public bool HasPageForward
		{
			get { return myVisitedIndex >= 0 && myVisitedIndex < myVisited.Count - 1; }
		}

		/// <summary>
		/// The page numbers asked for on service, most recent first.
		/// </summary>
		public StringHistory GetStringHistoryFor(string serviceName)
		{
			string key = serviceName.Trim().ToUpper();
			StringHistory history = (StringHistory)myPageHistories[key];
			if (history == null)
			{
				history = new StringHistory();
				myPageHistories[key] = history;
			}
			return history;
		}

		/// <summary>
		/// Asks for a page; it becomes the latest page visited.
		/// </summary>
		public void SetServiceAndPageID(string serviceName, uint pageID)
		{
			releaseVisited(myVisitedIndex + 1);
			object[] page = new object[] { serviceName.Trim().ToUpper(), pageID, null };
			myVisited.Add(page);
			myVisitedIndex = myVisited.Count - 1;
			GetStringHistoryFor(serviceName).SetMRUItem(pageID.ToString());
			load(serviceName, pageID);
			myCollection.IncrementRefCount();
			page[2] = myCollection;
		}

		/// <summary>
		/// Moves to the page visited before; true when that page's story is shown at once.
		/// </summary>
		public bool GoBack()
		{
			if (!HasPageBack)
				return false;
			myVisitedIndex--;
			loadVisited();
			return myCurrentStory != null;
		}

		public bool GoForward()
		{
			if (!HasPageForward)
				return false;
			myVisitedIndex++;
			loadVisited();
			return myCurrentStory != null;
		}

		public bool GoToNextPage()
		{
			return HasNextPage && showStoryAt(myPosition + 1);
		}

		public bool GoToPreviousPage()
		{
			return HasPreviousPage && showStoryAt(myPosition - 1);
		}

		public bool GoToLastPage()
		{
			return myCollection != null && myCollection.Count > 0 && showStoryAt(myCollection.Count - 1);
		}

		private void loadVisited()
		{
			object[] page = (object[])myVisited[myVisitedIndex];
			load((string)page[0], (uint)page[1]);
		}

		private void load(string serviceName, uint pageID)
		{
			releaseCollection();
			myServiceName = serviceName.Trim().ToUpper();
			myPageID = pageID.ToString();
			myCurrentStory = null;
			myPosition = -1;
			myWasOnLastPage = false;

			NewsFilter filter = myFacet.CreateDefaultFilter();
			filter[StandardNewsAttributes.SERVICE_NUM] = new object[] { new ServiceAndNumberID(myServiceName, pageID) };
			myCollection = myFacet.GetNewsCollectionFor(filter);
			myCollection.NewsCollectionEvent += new NewsCollectionEventHandler(OnNewsCollectionEvent);
			myCollection.StatusChangedEvent += new StatusChanged(OnCollectionStatusChanged);
			if (myCollection.Count > 0)
				showFirstStory();
			else
				fireMessage("Requesting page " + myServiceName + " " + myPageID + "...");
			// A page visited before keeps its collection, whose status is already known.
			OnCollectionStatusChanged(myCollection);
		}

		private void releaseCollection()
		{
			if (myCollection == null)
				return;
			myCollection.NewsCollectionEvent -= new NewsCollectionEventHandler(OnNewsCollectionEvent);
			myCollection.StatusChangedEvent -= new StatusChanged(OnCollectionStatusChanged);
			myCollection.DecrementRefCount();
			myCollection = null;
		}

		private void releaseVisited(int from)
		{
			for (int i = from; i < myVisited.Count; i++)
				((NewsCollection)((object[])myVisited[i])[2]).DecrementRefCount();
			myVisited.RemoveRange(from, myVisited.Count - from);
		}

		private bool showStoryAt(int position)
		{
			if (position < 0 || position >= myCollection.Count)
				return false;
			myPosition = position;
			myCurrentStory = myCollection.GetStoryAt(position);
			return true;
		}

		private void showFirstStory()
		{
			showStoryAt(0);
			if (FirstStoryArrived != null)
				FirstStoryArrived(myCurrentStory);
		}

		private void OnNewsCollectionEvent(NewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id)
		{
			if (source != myCollection)
				return;
			switch (eventType)
			{
				case ENewsCollectionEventType.AFTER_ADD:
					if (myCurrentStory == null)
					{
						showFirstStory();
						return;
					}
					int index = source.IndexOf(id);
					// The shown sub-page was the last one before this story came in.
					myWasOnLastPage = myPosition == source.Count - 2;
					if (index >= 0 && index <= myPosition)
						myPosition++;
					if (NewStoryArrived != null)
						NewStoryArrived();
					break;
				case ENewsCollectionEventType.AFTER_REMOVE:
				case ENewsCollectionEventType.AFTER_CLEAR:
					if (myCurrentStory != null && source.IndexOf(myCurrentStory.ID) < 0)
					{
						myCurrentStory = null;
						myPosition = -1;
						if (source.Count > 0)
							showFirstStory();
					}
					else if (myCurrentStory != null)
						myPosition = source.IndexOf(myCurrentStory.ID);
					break;
			}
		}

		private void OnCollectionStatusChanged(StatusSource source)
		{
			if (myCollection == null || myCurrentStory != null)
				return;
			if (myCollection.StatusCode == StatusCode.Error)
				fireMessage("Page " + myServiceName + " " + myPageID + " could not be retrieved.");
			else if (myCollection.StatusCode == StatusCode.Ok && myCollection.Count == 0)
				fireMessage("Page " + myServiceName + " " + myPageID + " does not exist.");
		}

		private void OnNewsInfoReceived(NewsServerInfo source, EventArgs args)
		{
			myServerInfo = source;
			if (ServicesListUpdated != null)
				ServicesListUpdated();
		}

		private void fireMessage(string message)
		{
			if (CollectionMessage != null)
				CollectionMessage(message);
		}
	}
}
