/*
 * Wraps a news collection from a base facet, so callers hold a proxy and not the base object. Each
 * data member forwards to the wrapped collection, and each base event is raised again with the
 * proxy as its source. The proxy keeps its own reference count, apart from the count it holds on
 * the base collection, and reports each change to its parent ProxyNewsFacet, which removes and
 * disposes it at zero. Serialization stores only the wrapped collection; on load, the parent comes
 * from the ProxyKit in the streaming context.
 */
using System;
using System.Runtime.Serialization;

using DalleZo.Avalanche.News;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.ProxyKitSupport
{
    // ProxyNewsCollection

    [Serializable]
    public class ProxyNewsCollection : IDisposable, DalleZo.Avalanche.News.NewsCollection, RefCounted, StatusSource,
        IExtendable, ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// Takes one count on the base collection for as long as this proxy lives, and Dispose
        /// gives it back. The proxy itself starts at a count of 1, held by whoever the parent facet
        /// returns it to.
        /// </summary>
        internal ProxyNewsCollection(ProxyNewsFacet parent, DalleZo.Avalanche.News.NewsCollection baseNewsCollection)
        {
            myParent = parent;
            myBaseObject = baseNewsCollection;
            baseNewsCollection.IncrementRefCount();
            myRefCount = 1;
            SubscribeToBaseEvents();
        }

        /// <summary>
        /// Only fields are set here, because the object from GetValue may not be fully deserialized
        /// yet. Calls into it wait for OnDeserialization. If the stored value is not a
        /// NewsCollection, the as cast leaves myBaseObject null.
        /// </summary>
        public ProxyNewsCollection(SerializationInfo info, StreamingContext context)
        {
            ProxyKit proxyKit = KitSerializationContextHelpers.GetProxyKitFromStreamingContext(context);
            myParent = proxyKit.NewsFacet;
            myBaseObject = info.GetValue("BaseObject", typeof(object)) as DalleZo.Avalanche.News.NewsCollection;
            myRefCount = 1;
        }

        #region ISerializable Members

        /// <summary>
        /// Runs once the object graph is complete, and this count pairs with the DecrementRefCount
        /// in Dispose. JustDeserialized adds the proxy to the parent's list, so the parent's
        /// Dispose and RefCountChanged cover it.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            // Only increment myBaseObject's refcount when the myBaseObject has been
            // prepared (GetObjectData is called when we know that Deserialization will happen)
            myBaseObject.IncrementRefCount();
            SubscribeToBaseEvents();
            myParent.JustDeserialized(this);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("BaseObject", myBaseObject);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unsubscribes before releasing the count, so the base no longer calls back into this
        /// proxy. Nulling myBaseObject makes a second call do nothing, but the forwarding members
        /// need a non-null myBaseObject. No RefCountChanged is raised here, so the parent's list is
        /// left unchanged.
        /// </summary>
        public void Dispose()
        {
            if (myBaseObject != null)
            {
                UnsubscribeFromBaseEvents();
                myBaseObject.DecrementRefCount();
                myBaseObject = null;
            }
        }

        #endregion
        
        #region NewsCollection

        /// <summary>
        /// The members in this region keep no state of their own; their results, setters and edge
        /// cases are those of the wrapped collection.
        /// </summary>
        public NewsStory this[NewsStoryID storyID]
        {
            get { return myBaseObject[storyID]; }
        }

        public NewsStory[] Stories
        {
            get { return myBaseObject.Stories; }
        }

        public NewsFilter Filter
        {
            get { return myBaseObject.Filter; }
        }

        public int Count
        {
            get { return myBaseObject.Count; }
        }

        public int Capacity
        {
            get { return myBaseObject.Capacity; }
            set { myBaseObject.Capacity = value; }
        }

        public int IndexOf(NewsStoryID storyID)
        {
            return myBaseObject.IndexOf(storyID);
        }

        public NewsStory GetStoryAt(int index)
        {
            return myBaseObject.GetStoryAt(index);
        }

        public bool LockOldestStory(NewsStoryID prevOldestStoryID, NewsStoryID nextOldestStoryID)
        {
            return myBaseObject.LockOldestStory(prevOldestStoryID, nextOldestStoryID);
        }

        /// <summary>
        /// These events are raised only by the BaseObject_ handlers below, so subscribers always
        /// see the proxy as the sender.
        /// </summary>
        public event NewsCollectionStoryEventHandler LockedStoryDiscardedEvent;// NewsCollection
        public event NewsCollectionChangedDelegate newsCollectionChangedEvent;// NewsCollection
        public event NewsCollectionEventHandler NewsCollectionEvent;// NewsCollection

        #endregion

        #region IExtendable

        public bool CanExtend
        {
            get { return myBaseObject.CanExtend; }
        }

        public bool IsExtending
        {
            get { return myBaseObject.IsExtending; }
        }

        public bool Extend()
        {
            return myBaseObject.Extend();
        }

        public UInt64 ExtensionLength
        {
            get
            {
                return myBaseObject.ExtensionLength;
            }
            set
            {
                myBaseObject.ExtensionLength = value;
            }
        }

        public event ExtendableEventHandler ExtensionFinished;// IExtendable

        public event ExtendableEventHandler ExtensionStarted;// IExtendable

        #endregion

        #region RefCounted

        public void IncrementRefCount()
        {
            int prevRefCount = myRefCount;
            myRefCount++;
            myParent.RefCountChanged(this, prevRefCount, myRefCount);
        }

        /// <summary>
        /// For example, a proxy at 2 reports 2 to 1 and nothing happens; the next decrement reports
        /// 1 to 0, and the parent removes and disposes it. Going past zero reports a negative
        /// count, which the parent ignores.
        /// </summary>
        public void DecrementRefCount()
        {
            int prevRefCount = myRefCount;
            myRefCount--;
            myParent.RefCountChanged(this, prevRefCount, myRefCount);
        }

        public int RefCount
        {
            get { return myRefCount; }
        }

        #endregion

        #region StatusSource

        public StatusCode StatusCode
        {
            get { return myBaseObject.StatusCode; }
        }


        public StatusDescription StatusDescription
        {
            get { return myBaseObject.StatusDescription; }
        }

        public event StatusChanged StatusChangedEvent;// StatusSource

        #endregion

        #region Private

        /// <summary>
        /// Called from the constructor or from OnDeserialization. A second call would add each
        /// handler again and raise events twice, and UnsubscribeFromBaseEvents removes only one
        /// copy.
        /// </summary>
        private void SubscribeToBaseEvents()
        {
            myBaseObject.newsCollectionChangedEvent    += BaseObject_newsCollectionChangedEvent;
            myBaseObject.NewsCollectionEvent           += BaseObject_NewsCollectionEvent;
            myBaseObject.StatusChangedEvent            += BaseObject_StatusChangedEvent;
            myBaseObject.ExtensionStarted              += BaseObject_ExtensionStarted;
            myBaseObject.ExtensionFinished             += BaseObject_ExtensionFinished;
            myBaseObject.LockedStoryDiscardedEvent     += BaseObject_LockedStoryDiscardedEvent;
        }

        private void UnsubscribeFromBaseEvents()
        {
            myBaseObject.newsCollectionChangedEvent    -= BaseObject_newsCollectionChangedEvent;
            myBaseObject.NewsCollectionEvent           -= BaseObject_NewsCollectionEvent;
            myBaseObject.StatusChangedEvent            -= BaseObject_StatusChangedEvent;
            myBaseObject.ExtensionStarted              -= BaseObject_ExtensionStarted;
            myBaseObject.ExtensionFinished             -= BaseObject_ExtensionFinished;
            myBaseObject.LockedStoryDiscardedEvent     -= BaseObject_LockedStoryDiscardedEvent;
        }

        /// <summary>
        /// Each handler drops the base source and raises the matching proxy event with this as the
        /// sender, passing the other arguments through. When there is no subscriber, the null check
        /// skips the call.
        /// </summary>
        private void BaseObject_newsCollectionChangedEvent(NewsCollection source, NewsCollectionUpdate update)
        {
            if (newsCollectionChangedEvent != null)
                newsCollectionChangedEvent(this, update);
        }

        private void BaseObject_NewsCollectionEvent(NewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id)
        {
            if (NewsCollectionEvent != null)
                NewsCollectionEvent(this, eventType, id);
        }

        private void BaseObject_StatusChangedEvent(StatusSource source)
        {
            if (StatusChangedEvent != null)
                StatusChangedEvent(this);
        }

        private void BaseObject_ExtensionStarted(IExtendable source)
        {
            if (ExtensionStarted != null)
                ExtensionStarted(this);
        }

        private void BaseObject_ExtensionFinished(IExtendable source)
        {
            if (ExtensionFinished != null)
                ExtensionFinished(this);
        }

        private void BaseObject_LockedStoryDiscardedEvent(NewsCollection source, NewsStoryID id)
        {
            if (LockedStoryDiscardedEvent != null)
                LockedStoryDiscardedEvent(this, id);
        }

        private ProxyNewsFacet myParent;
        private int myRefCount;
        private DalleZo.Avalanche.News.NewsCollection myBaseObject;


        #endregion
    }
}
