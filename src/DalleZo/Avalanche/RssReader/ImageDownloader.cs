/*
 * Wraps an HttpDownloader for one image URL and re-raises both its status and content
 * notifications as a single Changed event. The constructor builds the downloader and starts a
 * refresh at once, so listeners added afterwards may miss the first changes. Image decodes
 * whatever content has arrived so far. After Dispose, Image returns null and Refresh does nothing.
 */
using System;
using System.Drawing;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	public class ImageDownloader : IDisposable
	{
		#region defs

		#region --------- event: Changed --------

		public delegate void ChangedDelegate(ImageDownloader source);

		public event ChangedDelegate Changed;

		protected virtual void fireChanged()
		{
			if (Changed != null)
				Changed(this);

		}

		#endregion // Changed
		#endregion // defs

		public ImageDownloader(string imageUrl)
		{
			initDownloader(imageUrl);
			Refresh();
		}

		public void Dispose()
		{
			deinitDownloader();
		}
		
		
		public void Refresh()
		{
			if (myDownloader != null)
				myDownloader.Refresh();
		}

		public Image Image
		{
			get
			{
				if (myDownloader == null)
					return null;

				return myDownloader.DownloadedContentAsImage;
			}
		}

		private void initDownloader(string url)
		{
			// Releases any earlier downloader first, so its handlers are detached before the field
			// is replaced.
			deinitDownloader();
			myDownloader = new HttpDownloader(url, CommonRouteMap.GetRouteMap());
			myDownloader.StatusChangedEvent += myDownloader_StatusChangedEvent;
			myDownloader.ContentChangedEvent += myDownloader_ContentChangedEvent;
		}

		private void deinitDownloader()
		{
			if (myDownloader != null)
			{
				// Unhooking before Dispose means a late notification from this downloader no
				// longer reaches Changed.
				myDownloader.StatusChangedEvent -= myDownloader_StatusChangedEvent;
				myDownloader.ContentChangedEvent -= myDownloader_ContentChangedEvent;
				myDownloader.Dispose();
				// Clearing the field makes a second Dispose a no-op.
				myDownloader = null;
			}
		}

		/// <summary>
		/// Subscribers are not told which kind of change happened; both handlers forward the same
		/// Changed call.
		/// </summary>
		private void myDownloader_ContentChangedEvent(HttpDownloader source)
		{
			fireChanged();
		}

		private void myDownloader_StatusChangedEvent(HttpDownloader source)
		{
			fireChanged();
		}

		HttpDownloader myDownloader;
	}
}
