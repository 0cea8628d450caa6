/*
 * Stubs out the news facet, offering no filter, collection, body, server details or fields, so the
 * platform sees a news source with nothing in it.
 */
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.KitSupport;
using System.ServiceModel;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    /// <summary>
    /// Empty news source: it always reports Disconnected, and every lookup returns null, so callers
    /// must handle null results.
    /// </summary>
    public class ExtDataNewsFacet : NewsFacet
    {
        #region NewsFacet Members

        public NewsFilter CreateDefaultFilter()
        {
            return null;
        }

        /// <summary>
        /// The story argument is never read, so every story, null included, gives a null body.
        /// </summary>
        public NewsBody GetNewsBodyFor(NewsStory story)
        {
            return null;
        }

        public EConnectionStatus NewsConnectionStatus
        {
            // The value is constant, so the status never moves to connected.
            get { return EConnectionStatus.NotConnected; }
        }

        public NewsServerInfo GetNewsServerInfo()
        {
            return null;
        }

        #region NewsFacet Members


        /// <summary>
        /// The filter is not read, so any filter gives null rather than an empty collection.
        /// </summary>
        public NewsCollection GetNewsCollectionFor(NewsFilter filter)
        {
            return null;
        }

        #endregion

        #region NewsFacet Members


        /// <summary>
        /// This returns null, not an empty array, so callers must check for null before counting
        /// fields.
        /// </summary>
        public NewsField[] GetVisibleFields()
        {
            return null;
        }

        #endregion


        #endregion
    }

   

     
}
