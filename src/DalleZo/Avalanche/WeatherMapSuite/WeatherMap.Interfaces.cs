using System.Web;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	using System;
	using System.Drawing;
	using DalleZo.Utility;

	/// <summary>
	/// Delegate for writing to the kit's log (like PopupInformer.Inform, but we use generic callback because we do not
	/// to depend on Avalanche.Utilitis.Popup.
	/// </summary>
	internal delegate void InfoCallback(string msg);

	/// <summary>
	/// Weather map interfaces that both client and toolkit code uses.
	/// </summary>
    public interface IWeatherMap : IWmImageHolder
    {
        /// <summary>
        /// Returns the category name of the map
        /// </summary>
        string Category
        {
            get;
        }

        /// <summary>
        /// Returns a key or a null reference, if there is no a key image for the map
        /// </summary>
        /// <returns></returns>
        IWeatherMapKey GetKey();

        /// <summary>
        /// Returnts overaly collection for this map.
        /// </summary>
        /// <returns></returns>
        IWeatherMapOverlayCollection GetOverlays();
    }

    /// <summary>
    /// Common weather image holder interface provides basic properties for all weather related images.
    /// </summary>
    public interface IWmImageHolder : IDisposable, StatusSource
    {
        /// <summary>
        /// Returns an image (map, key or overlay picture) or a null reference, if is not downloaded.
        /// </summary>
        Image Image
        {
            // Null until downloaded and after a failed download. ImageChangedEvent fires in both
            // cases, so a handler must still check for null.
            get;
        }

        /// <summary>
        /// Posted when the required image is downloaded or the download is failed.
        /// </summary>
        event WmImageHolderEventHandler ImageChangedEvent;

        /// <summary>
        /// Returns true if an image is already downloaded and fills totalLength and totalLength properties with the image length (both downloaded and total download). 
        /// </summary>
        /// <param name="totalLength"></param>
        /// <param name="downloadedLength"></param>
        /// <returns></returns>
        bool GetDownloadingProgress(out int totalLength, out int downloadedLength);

        /// <summary>
        /// Returnts weather map image's name.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Returs an actual map size for this weather map image (this size can differ from requested one) or null if the size info
        /// is not downloaded.
        /// </summary>
        /// <returns></returns>
        Size DefaultImageSize
        {
            // Size is a value type, so this never returns null. An unknown size has to be
            // recognised from its width and height.
            get;
        }
    }
    
    /// <summary>
    /// Interface WM key.
    /// </summary>
    public interface IWeatherMapKey : IWmImageHolder
    {
        /// <summary>
        /// Returns true if an image was downloaded and it's not an image of error 
        /// </summary>
        bool IsDefined
        {
            // False both before download and when the downloaded picture is an error image, so a
            // non-null Image alone does not mean the key is usable.
            get;
        }
    }
    
    /// <summary>
    /// Interface IWeatherMapOverlayCollection.
    /// </summary>
    public interface IWeatherMapOverlayCollection : IDisposable
    {
        /// <summary>
        /// Returns name of the map
        /// </summary>
        string MapName
        {
            get;
        }

        /// <summary>
        /// Returns amount of overlays for this map.
        /// </summary>
        int Count
        {
            // Names, Images, SkipTopPixels and IsMandatory are indexed per overlay, so the same
            // index selects the same overlay in each.
            get;
        }

        /// <summary>
        /// Returns an array of names of overlays.
        /// </summary>
        string[] Names
        {
            // ImageForName takes one of these strings. An unknown name gives null, not an
            // exception.
            get;
        }

        /// <summary>
        /// Returns an array of images for overlays or a null reference, if an overlayer image has not been downloaded or the download is failed.
        /// </summary>
        Image[] Images
        {
            // Check for null before indexing, and check each element, since undownloaded or failed
            // overlays have no image.
            get;
        }

        /// <summary>
        /// Returns an array of integers indicating the number of pixels in the overlayer image's top that should not be considered.
        /// Normally it's 173 but can be adjust using Service/Maps/OverlayList/NoLegendOverlays.
        /// </summary>
        int[] SkipTopPixels
        {
            // For example, an overlay 600 pixels high with 173 skipped leaves 427 usable rows.
            get;
        }       

        /// <summary>
        /// Returns an array of flags indicates whether an overlay displaying is obligatory or can be omitted/added by user. 
        /// Normally all overlayers should be IsMandatory= true except the ones listed
        /// in Service/Maps/OverlayList/NoLegendOverlays.
        /// </summary>
        bool[] IsMandatory
        {
            get;
        }

        /// <summary>
        /// Returns image of an overlay with specified name (provided using "names" property) or null, if the name is unknown or the image is not downloaded now.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Image ImageForName(string name);

        /// <summary>
        /// Posted when the required image is downloaded or the download is failed.
        /// </summary>
        event WmOverlayCollectionEventHandler Changed;
    }

	internal delegate void WmOverlayHolderEventHandler(WmOverlayHolder source);
}
