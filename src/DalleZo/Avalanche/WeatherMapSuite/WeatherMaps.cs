namespace DalleZo.Avalanche.WeatherMapSuite
{
	using System.Drawing;
	using DalleZo.Avalanche.WeatherMapSuite;
	using DalleZo.Utility;
	
	/// <summary>
	/// Weather map interfaces that both client and toolkit code uses.
	/// </summary>
    public interface IWeatherMapFacet
    {
        /// <summary>
        /// Returns a weather map for a specified name or a null reference, if the specified name doesn't exists.
        /// </summary>
        /// <param name="mapName"></param>
        /// <returns></returns>
        IWeatherMap GetWeatherMapFor(string mapName);

        /// <summary>
        /// Returns an array of all weather map category names.
        /// </summary>
        /// <param name="enabledOnly"></param>
        /// <returns></returns>
        string[] GetWeatherMapCategories(bool enabledOnly);

        /// <summary>
        /// Returns an array of all weather map names.
        /// </summary>
        /// <param name="enabledOnly"></param>
        /// <returns></returns>
        string[] GetWeatherMapNames(bool enabledOnly);

        /// <summary>
        /// Returns an array of all weather map's names for a specified category name.
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="enabledOnly"></param>
        /// <returns></returns>
        string[] GetWeatherMapNamesFor(string categoryName, bool enabledOnly);

        /// <summary>
        /// Returns true if weather map list has been downloaded. WeatherMapFacet is unusable until this is true.
        /// </summary>
        bool IsMapListDownloaded
        {
            // Check this before calling the other members. Until it becomes true, wait for
            // MapListChangedEvent rather than polling.
            get;
        }

        /// <summary>
        /// Posted when the map list changes.
        /// </summary>
        event WeatherMapFacetEventHandler MapListChangedEvent;
    }

    /// <summary>
    /// Posted when the weather map list is downloaded or the download is failed.
    /// </summary>
    /// <param name="source"></param>
    public delegate void WeatherMapFacetEventHandler(IWeatherMapFacet source);

    /// <summary>
    /// Posted when the weather map list is downloaded or the download is failed.
    /// </summary>
    /// <param name="source"></param>
    internal delegate void WmImageHolderDelegate(IWmImageHolderCollection source);

    /// <summary>
    /// IWmImageHolderCollection encapsulates properties that are common for all weather map images.
    /// </summary>
    internal interface IWmImageHolderCollection
    {
        /// <summary>
        /// Returns true if there was no attempt to download the map list yet or the attempt is still in progress. 
        /// </summary>
        bool IsInfoDownloadCompleted
        {
            get;
        }

        /// <summary>
        /// Audience Routemap This will be set by AvalancheKit as soon as it reads DESKTOP_META file.
        /// </summary>
        RouteMap RouteMap
        {
            // CanDownload decides by the image groups listed in this RouteMap, so its answers
            // depend on the route map being set.
            get;
        }

        /// <summary>
        /// Returns true if a Weather Map object is allowed to be downloaded.
        /// It cannot be downloaded if the the country group (e.g. "US", "NA" or "WORLD") is not in the RouteMap's ImageGroups node list. 
        /// </summary>
        /// <param name="wmImageHolder"></param>
        /// <returns></returns>
        bool CanDownload(IWmImageHolder wmImageHolder);

        /// <summary>
        /// Returns url of the image
        /// </summary>
        /// <param name="wmImageHolder"></param>
        /// <returns></returns>
        string GetImageUrlFor(IWmImageHolder wmImageHolder);
        
        /// <summary>
        /// Returns defavult size of the specified map or overlay.
        /// </summary>
        /// <param name="wmImageHolder"></param>
        /// <returns></returns>
        Size GetImageDefaultSizeFor(IWmImageHolder wmImageHolder);

        /// <summary>
        /// Informs listeners that the required image is downloaded or the download is failed.
        /// </summary>
        event WmImageHolderDelegate WmInfoChanged;
    }
    
	/// <summary>
	/// Posted when the weather map list is downloaded or the download is failed.
	/// </summary>
	/// <param name="source">The IWmImageHolder object that is posting the event</param>
	public delegate void WmImageHolderEventHandler(IWmImageHolder source);
	 
	 /// <summary> 
	 /// Posted when the weather image overlayer collection is downloaded or the download is failed.
	 /// </summary>
	 /// 
	 /// <param name="source">The IWeatherMapOverlayCollection object that is posting the event</param>
	 public delegate void WmOverlayCollectionEventHandler(IWeatherMapOverlayCollection source);
}
