/*
 * Tracks one named weather-map image whose downloading is controlled by a parent collection. When
 * the parent reports changed info, the holder asks whether it may download; if that answer has
 * changed, it either fetches the URL and starts a refreshing downloader, or tears the downloader
 * down. Downloaded content is handed to an ImageHolder, and that holder's posted change
 * notification is forwarded as ImageChangedEvent. After each of these steps a status is recomputed
 * from the parent's info state, the URL, the downloader and the decode result, and
 * StatusChangedEvent fires only when the status differs.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMapSuite
{
    internal class WmImageHolder : IWmImageHolder, IDisposable, StatusSource
    {
        public WmImageHolder(string name, IWmImageHolderCollection parent)
        {
            myName = name;
            myParent = parent;
            myParent.WmInfoChanged += new WmImageHolderDelegate(this.myParent_WmInfoChanged);

            myImageHolder = new ImageHolder();
            myImageHolder.ImageChanged += new EventHandler(this.myImageHolder_ImageChanged);

            myImageDownloader = null;
            myImageUrl = null;
            myCanDownloadImage = false;

            // Placeholder status: UpdateDownloadingState below ends with UpdateStatus, which
            // replaces it with the computed status when the two differ.
            myWmStatus = WmStatus.CreateError("Not initialized");
            // myCanDownloadImage is false here, so the download starts now only if the parent
            // already allows it.
            UpdateDownloadingState();
        }

        public virtual void Dispose()
        {
            // Flagged first, so downloader content events that arrive during teardown are ignored
            // by myImageDownloader_ContentChangedEvent.
            myIsDisposed = true;
            // The downloader is removed while the image holder still exists, so
            // deinitImageDownload can clear the holder's image before the holder is disposed.
            deinitImageDownload();

            if (myImageHolder != null)
            {
                myImageHolder.ImageChanged -= new EventHandler(this.myImageHolder_ImageChanged);
                myImageHolder.Dispose();
                myImageHolder = null;
            }
            if (myParent != null)
            {
                myParent.WmInfoChanged -= new WmImageHolderDelegate(this.myParent_WmInfoChanged);
                myParent = null;
            }
        }

        public string Name
        {
            get
            {
                return myName;
            }
        }

        protected IWmImageHolderCollection Parent
        {
            get
            {
                return myParent;
            }
        }

        protected ImageHolder ImageHolder
        {
            get
            {
                return myImageHolder;
            }
        }

        public System.Drawing.Image Image
        {
            get
            {
                return myImageHolder.Image;
            }
        }

        public Size DefaultImageSize
        {
            get
            {
                return myParent.GetImageDefaultSizeFor(this);
            }
        }

        public string ImageUrl
        {
            get
            { 
                return myImageUrl; 
            }
            set
            {
                if (myImageUrl == value)
                {
                    return;
                }
            }
        }

        public event WmImageHolderEventHandler ImageChangedEvent;

        /// <summary>
        /// Returns false with both lengths zero when no downloader exists; otherwise the downloader
        /// supplies both values and the result.
        /// </summary>
        public bool GetDownloadingProgress(out int totalLength, out int downloadedLength)
        {
            if (myImageDownloader == null)
            {
                totalLength = 0;
                downloadedLength = 0;
                return false;
            }

            return myImageDownloader.GetProgressInfo(out totalLength, out downloadedLength);
        }

        protected virtual void FireImageChanged()
        {
            if (this.ImageChangedEvent != null)
            {
                this.ImageChangedEvent(this);
            }
        }

        public StatusCode StatusCode
        {
            get
            {
                return myWmStatus.StatusCode;
            }
        }
        public StatusDescription StatusDescription
        {
            get
            {
                return myWmStatus.StatusDescription;
            }
        }

        public event StatusChanged StatusChangedEvent;

        protected virtual void FireStatusChanged()
        {
            if (StatusChangedEvent != null)
            {
                StatusChangedEvent(this);
            }
        }

        protected WmStatus WmStatus
        {
            get
            {
                return myWmStatus;
            }
            set
            {
                // Assigning an equal status does nothing, so StatusChangedEvent fires only on real
                // changes.
                if (myWmStatus.IsEqual(value))
                {
                    return;
                }
                myWmStatus = value;
                FireStatusChanged();
            }
        }

        protected void initImageDownload(string url, DalleZo.Utility.RouteMap routeMap)
        {
            deinitImageDownload();

            if (url != null && url.Length > 0)
            {
                // The last argument is the refresh interval in milliseconds, as in
                // WmOverlayHolder, fixed here at 600000. Refresh is called only after both
                // handlers are attached, so events from the first download reach this holder.
                myImageDownloader = new WeatherMapImageDownloader(url, routeMap, /* async = */ true, 600000);
                myImageDownloader.ContentChangedEvent += new HttpDownloaderEventHandler(this.myImageDownloader_ContentChangedEvent);
                myImageDownloader.StatusChangedEvent += new HttpDownloaderEventHandler(this.myImageDownloader_StatusChangedEvent);
                myImageDownloader.Refresh();
            }
        }

        protected void deinitImageDownload()
        {
            if (myImageDownloader != null)
            {
                // Handlers are detached before disposal, so no event from the old downloader
                // reaches this holder after it has been replaced or torn down.
                myImageDownloader.ContentChangedEvent -= new HttpDownloaderEventHandler(this.myImageDownloader_ContentChangedEvent);
                myImageDownloader.StatusChangedEvent -= new HttpDownloaderEventHandler(this.myImageDownloader_StatusChangedEvent);
                myImageDownloader.Dispose();
                myImageDownloader = null;
            }
            // Clearing the stream makes the ImageHolder dispose the image and close its stream,
            // and it posts an ImageChanged that is forwarded as ImageChangedEvent.
            if (myImageHolder != null && myImageHolder.Image != null)
            {
                myImageHolder.ImageStream = null;
            }
        }

        private void myParent_WmInfoChanged(IWmImageHolderCollection source)
        {
            // Work continues only when the parent's CanDownload answer has changed; otherwise
            // UpdateDownloadingState has already refreshed the status in its finally block.
            if (!UpdateDownloadingState())
            {
                return;
            }

            UpdateStatus();
            UpdateImage();
        }

        private void myImageDownloader_ContentChangedEvent(HttpDownloader source)
        {
            if (myIsDisposed)
            {
                return;
            }

            UpdateStatus();
            // The ImageHolder takes the new stream and closes the previous one; the change is
            // reported later through the holder's own posted notification.
            UpdateImage();
        }

        private void myImageDownloader_StatusChangedEvent(HttpDownloader source)
        {
            // Status-only events recompute the status but leave the current image in place.
            UpdateStatus();
        }

        private void myImageHolder_ImageChanged(object sender, EventArgs e)
        {
            FireImageChanged();
        }

        private bool UpdateDownloadingState()
        {
            try
            {
                // Example: with myCanDownloadImage false and the parent now answering true, the
                // URL is fetched, a downloader starts and true is returned. A second call with the
                // same answer returns false and changes nothing but the status.
                bool canDownloadImageNew = myParent.CanDownload(this);
                if (canDownloadImageNew != myCanDownloadImage)
                {
                    myCanDownloadImage = canDownloadImageNew;
                    if (myCanDownloadImage)
                    {
                        myImageUrl = myParent.GetImageUrlFor(this);
                        initImageDownload(myImageUrl, myParent.RouteMap);
                    }
                    else
                    {
                        deinitImageDownload();
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                // Runs on every path, including when CanDownload or GetImageUrlFor throws, so the
                // status matches whatever state was left behind.
                UpdateStatus();
            }
        }

        private bool UpdateImage()
        {
            if (myImageDownloader == null)
            {
                return false;
            }
            // The holder takes ownership of whatever stream the downloader returns; a null stream
            // leaves the holder empty, with no error.
            myImageHolder.ImageStream = myImageDownloader.GetDownloadedImageStream();
            return true;
        }

        private bool UpdateStatus()
        {
            WmStatus statusNew = GetCurrentStatus();
            if(myWmStatus.IsEqual(statusNew))
            {
                return false;
            }
            this.WmStatus = statusNew;
            return true;
        }

        /// <summary>
        /// Checks run in priority order, and the first true condition wins. For example, with info
        /// complete, a URL set and a download in progress, the result is "Downloading Map" even if
        /// the last decode failed. A download error is reported ahead of a decode error, and Ok
        /// needs downloaded content with neither error.
        /// </summary>
        private WmStatus GetCurrentStatus()
        {
            if (!IsInfoDownloadCompleted)
            {
                return WmStatus.CreateDownloading("Waiting for Weather Map Info");
            }
            if (!IsMapInfoAvailable)
            {
                return WmStatus.CreateError ("Map not enabled");
            }
            if (IsDownloading)
            {
                return WmStatus.CreateDownloading ("Downloading Map");
            }
            if (IsDownloadingError)
            {
                return WmStatus.CreateError("Map downloading error: " + myImageDownloader.LastErrorText);
            }
            if (IsImageError)
            {
                return WmStatus.CreateError("Map error: " + myImageHolder.ImageErrorText);
            }
            if (IsDownloaded)
            {
                return WmStatus.Ok;
            }
            return WmStatus.CreateError("Unknown status");
        }

        private bool IsInfoDownloadCompleted
        {
            get
            {
                if (myParent == null)
                {
                    return false;
                }
                return myParent.IsInfoDownloadCompleted;
            }
        }

        private bool IsMapInfoAvailable
        {
            get
            {
                // myImageUrl is assigned from GetImageUrlFor only when CanDownload turns true. It
                // stays null until then, and it is not cleared when downloading is later
                // disallowed.
                return (this.myImageUrl != null);
            }
        }
        
        private bool IsDownloaded
        {
            get
            {
                return (myImageDownloader != null && myImageDownloader.HasDownloadedContent);
            }
        }

        private bool IsDownloading
        {
            get
            {
                if (myImageDownloader == null)
                {
                    return false;
                }
                return myImageDownloader.IsDownloading;
            }
        }

        private bool IsDownloadingError
        {
            get
            {
                if (myImageDownloader == null)
                {
                    return false;
                }
                return myImageDownloader.IsError;
            }
        }

        private bool IsImageError
        {
            get
            {
                return myImageHolder.IsImageError;
            }
        }


        private int myRefCount;

        private string myName;
        private string myImageUrl;
        private bool myCanDownloadImage;

        private IWmImageHolderCollection myParent;
        private ImageHolder myImageHolder;
        private WeatherMapImageDownloader myImageDownloader;
        private WmStatus myWmStatus;

        private bool myIsDisposed;

        internal int RefCount
        {
            get
            {
                return myRefCount;
            }
            set
            {
                myRefCount = value;
            }
        }
    }
}
