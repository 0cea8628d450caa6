/*
 * Hands out ProxyNewsCollection wrappers for the base facet's collections and keeps each one in a
 * list, so disposing the facet disposes them all. The other members forward to the base facet.
 * Proxies report count changes and deserialization back to the facet, and the facet drops a proxy
 * whose count reaches zero.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche.News;
using DalleZo.Utility.CommonCollections;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.ProxyKitSupport
{
    // ProxyNewsFacet

    public class ProxyNewsFacet : IDisposable, DalleZo.Avalanche.News.NewsFacet
    {
        public ProxyNewsFacet(DalleZo.Avalanche.News.NewsFacet baseNewsFacet)
        {
            myBaseNewsFacet = baseNewsFacet;
        }

        /// <summary>
        /// The clone shares the base facet but starts with an empty list, so it never disposes
        /// proxies made by this facet.
        /// </summary>
        public ProxyNewsFacet Clone()
        {
            return new ProxyNewsFacet(myBaseNewsFacet);
        }

        #region IDisposable Members

        public void Dispose()
        {
            ProxyNewsCollection newsCollection;
            // A proxy's Dispose does not call back into the facet, so the list stays unchanged
            // during this loop.
            foreach (object obj in myNewsCollections)
            {
                newsCollection = obj as ProxyNewsCollection;
                newsCollection.Dispose();
            }
            myNewsCollections.Clear();
        }

        #endregion

        #region NewsFacet

        public NewsCollection GetNewsCollectionFor(NewsFilter filter)
        {
            NewsCollection baseNewsCollection = myBaseNewsFacet.GetNewsCollectionFor(filter);
            ProxyNewsCollection collection = new ProxyNewsCollection(this, baseNewsCollection);
            myNewsCollections.Add(collection);
            // The proxy constructor took its own count on the base collection, and this decrement
            // gives one back. That leaves the proxy as the holder, released in its Dispose.
            baseNewsCollection.DecrementRefCount();
            return collection;
        }

        public NewsBody GetNewsBodyFor(NewsStory story)
        {
            return myBaseNewsFacet.GetNewsBodyFor(story);
        }

        public NewsServerInfo GetNewsServerInfo()
        {
            return myBaseNewsFacet.GetNewsServerInfo();
        }

        public NewsFilter CreateDefaultFilter()
        {
            return myBaseNewsFacet.CreateDefaultFilter();
        }

        public NewsField[] GetVisibleFields()
        {
            return myBaseNewsFacet.GetVisibleFields();
        }

        public EConnectionStatus NewsConnectionStatus
        {
            get { return myBaseNewsFacet.NewsConnectionStatus; }
        }

        #endregion

        #region Internal for ProxyNewsCollection

        internal void RefCountChanged(ProxyNewsCollection source, int prevRefCount, int nextRefCount)
        {
            // Only an exact zero acts. Removing before Dispose keeps a disposed proxy out of the
            // list.
            if (nextRefCount == 0)
            {
                myNewsCollections.Remove(source);
                source.Dispose();
            }
        }

        internal void JustDeserialized(ProxyNewsCollection source)
        {
            myNewsCollections.Add(source);
        }

        #endregion

        private DalleZo.Avalanche.News.NewsFacet myBaseNewsFacet;
        private ObjectCollection myNewsCollections = new ObjectCollection();
    }
}
