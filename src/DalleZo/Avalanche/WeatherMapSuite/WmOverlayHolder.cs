/*
 * Downloads and holds the image of one weather-map overlay. The constructor creates an ImageHolder
 * and, for a non-empty URL, starts a WeatherMapImageDownloader with the overlay's refresh
 * interval. Every content or status event from the downloader hands its current image stream to
 * the ImageHolder, and the holder's posted change notification is raised again as Changed. Dispose
 * stops the downloader, then clears and disposes the holder.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.WeatherMapSuite
{
    internal class WmOverlayHolder
    {
        public WmOverlayHolder (WeatherMapOverlayInfoRecord info, RouteMap routeMap)
            : this (info.Name, info.Url, routeMap, info.RefreshIntervalMs, info.SkipTopPixels)
        { }

        public WmOverlayHolder(string name, string url, RouteMap routeMap, int refreshIntervalMs, int skipTopPixels)
        {
            myName = name;
            myImageUrl = url;
            myRouteMap = routeMap;
            myRefreshIntervalMs = refreshIntervalMs;
            
            mySkipTopPixels = skipTopPixels;

            // Created before the download starts, because initImageDownload calls
            // deinitImageDownload, which reads Image through this holder.
            myImageHolder = new ImageHolder();
            myImageHolder.ImageChanged += new EventHandler(this.myImageHolder_ImageChanged);

            myImageDownloader = null;
            initImageDownload(myImageUrl, myRouteMap, myRefreshIntervalMs);
        }

        public void Dispose()
        {
            deinitImageDownload();

            if (myImageHolder != null)
            {
                myImageHolder.ImageChanged -= new EventHandler(this.myImageHolder_ImageChanged);
                myImageHolder.Dispose();
                myImageHolder = null;
            }
        }

        public string Name
        {
            get
            {
                return myName;
            }
        }

        public System.Drawing.Image Image
        {
            get
            {
                return myImageHolder.Image;
            }
        }

        public int SkipTopPixels
        {
            get
            {
                return this.mySkipTopPixels;
            }
        }

        public event WmOverlayHolderEventHandler Changed;

        private void fireChanged()
        {
            if (this.Changed != null)
            {
                this.Changed(this);
            }
        }

        /// <summary>
        /// Called only from downloader event handlers, which are attached while myImageDownloader
        /// is set and detached before it is cleared, so the downloader is non-null here. The holder
        /// takes the returned stream and closes the previous one.
        /// </summary>
        private void updateImage()
        {
            myImageHolder.ImageStream = myImageDownloader.GetDownloadedImageStream();
        }

        private void initImageDownload(string url, RouteMap routeMap, int refreshIntervalMs)
        {
            deinitImageDownload();

            // A null or empty URL leaves the overlay without a downloader, so its Image stays null
            // and Changed is never raised.
            if (url != null && url.Length > 0)
            {
                myImageDownloader = new WeatherMapImageDownloader(url, routeMap, /* async = */ true, refreshIntervalMs);
                myImageDownloader.ContentChangedEvent += new HttpDownloaderEventHandler(this.myImageDownloader_ContentChangedEvent);
                myImageDownloader.StatusChangedEvent += new HttpDownloaderEventHandler(this.myImageDownloader_StatusChangedEvent);
                myImageDownloader.Refresh();
            }
        }

        private void deinitImageDownload()
        {
            if (myImageDownloader != null)
            {
                // Detached before disposal, so no event from this downloader reaches updateImage
                // once myImageDownloader is null.
                myImageDownloader.ContentChangedEvent -= new HttpDownloaderEventHandler(this.myImageDownloader_ContentChangedEvent);
                myImageDownloader.StatusChangedEvent -= new HttpDownloaderEventHandler(this.myImageDownloader_StatusChangedEvent);
                myImageDownloader.Dispose();
                myImageDownloader = null;
            }
            if (Image != null)
            {
                myImageHolder.ImageStream = null;
            }
        }

        private void myImageHolder_ImageChanged(object sender, EventArgs e)
        {
            fireChanged();
        }

        private void myImageDownloader_ContentChangedEvent(HttpDownloader source)
        {
            updateImage();
        }

        private void myImageDownloader_StatusChangedEvent(HttpDownloader source)
        {
            // Status changes also re-read the stream, so a downloader event of either kind
            // reassigns the image and, through the holder's notification, raises Changed.
            updateImage();
        }

        private string myName;
        private string myImageUrl;

        private int mySkipTopPixels;

        private WeatherMapImageDownloader myImageDownloader;
        private ImageHolder myImageHolder;

        private RouteMap myRouteMap = null;
        private int myRefreshIntervalMs = 0;
    }
}
