/*
 * Downloaders built on WeatherMapHttpDownloader for the map catalogue and for map images, plus a
 * reference-counted pool of image downloaders. Each downloader listens to the base
 * StatusChangedEvent and, on a download error or a failure to decode the content, restarts a retry
 * timer; when it fires and the error remains, Refresh is called unless a download is already
 * running. Image downloaders can also refresh on a fixed interval. The repository hands out one
 * shared image downloader per URL and disposes it when the last user releases it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	internal class WeatherMapInfoDownloader : WeatherMapHttpDownloader
	{
		const int RETRY_INTERVAL_MS = 10 * 1000; // 10 sec

		private bool myAutoRetry;
		private CommonTimer myRetryTimer;
		private bool myIsParsingError;
		private string myParsingErrorText;

		public WeatherMapInfoDownloader(string infoUrl, RouteMap routeMap, bool autoRetry) : base(infoUrl, routeMap)
		{
			myAutoRetry = autoRetry;
			base.StatusChangedEvent += new HttpDownloaderEventHandler(Base_StatusChangedEvent);
		}

		public override void Dispose()
		{
			// Retrying is switched off and the handler detached first so no new retry timer is
			// created while the timers are torn down.
			myAutoRetry = false;
			// A new delegate removes the earlier one because delegates compare equal when target
			// and method match.
			base.StatusChangedEvent -= new HttpDownloaderEventHandler(Base_StatusChangedEvent);
			if(myRetryTimer != null)
			{
				myRetryTimer.Dispose();
				myRetryTimer = null;
			}
			base.Dispose();
		}

		public WeatherMapInfoCollection GetDownloadedInfo()
		{
			byte[] byteContent = base.DownloadedContent;
			if(byteContent == null)
				return null;

			// Each call parses the current DownloadedContent afresh and updates the parsing error
			// state; null content returns null and leaves that state untouched.
			MemoryStream ms = new MemoryStream(byteContent);

			WeatherMapInfoCollection result = null;
			try
			{
				result = WeatherMapInfoUtility.Parse(ms);
				result.BuildMapKeyRecords();
				myIsParsingError = false;
				myParsingErrorText = null;
			}
			catch(Exception ex)
			{
				result = null;
				myIsParsingError = true;
				myParsingErrorText = "Parsing error: \n" + ex.Message;
				Base_StatusChangedEvent(this);
			}

			ms.Close();
			return result;
		}

		public bool IsParsingError { get { return myIsParsingError; } }
		public string ParsingErrorText { get { return myParsingErrorText; } }

		private void Base_StatusChangedEvent(HttpDownloader source)
		{
			if(myAutoRetry)
			{
				// IsParsingError only changes when GetDownloadedInfo is called, which calls this
				// handler on a parse failure so the retry is scheduled at once.
				if(IsError || IsParsingError)
				{
					if(myRetryTimer == null)
					{
						// One timer is created on the first error and then reused; it is set
						// non-circular and restarted on every error report.
						myRetryTimer = new CommonTimer(RETRY_INTERVAL_MS, new EventHandler(OnRetryTimer));
						myRetryTimer.Circular = false;
					}
					myRetryTimer.Restart();
				}
			}
		}

		private void OnRetryTimer(object sender, EventArgs e)
		{
			// The condition is checked again because a later download may have succeeded before
			// the timer fired.
			if(IsError || IsParsingError)
			{
				if(!this.IsDownloading)
					this.Refresh();
			}
		}
	}

	internal class WeatherMapImageDownloader : WeatherMapHttpDownloader
	{
		const int RETRY_INTERVAL_MS = 10 * 1000; // 10 sec

		private bool myIsImageError;
		private String myImageErrorText;
		private CommonTimer myRetryTimer;
		private bool myAutoRetry;
		private CommonTimer myRefreshTimer;

		public WeatherMapImageDownloader(string imageUrl, RouteMap routeMap) : this(imageUrl, routeMap, false, 0)
		{}

		public WeatherMapImageDownloader(string imageUrl, RouteMap routeMap, bool autoRetry, int refreshIntervalMs) : base(imageUrl, routeMap)
		{
			base.StatusChangedEvent += new HttpDownloaderEventHandler(Base_StatusChangedEvent);
			myAutoRetry = autoRetry;

			// A positive interval starts a circular timer that calls Refresh on each tick; zero or
			// negative means no periodic refresh.
			if(refreshIntervalMs > 0)
			{
				myRefreshTimer = new CommonTimer(refreshIntervalMs, new EventHandler(OnRefreshTimer));
				myRefreshTimer.Circular = true;
				myRefreshTimer.Start();
			}
		}

		public override void Dispose()
		{
			base.StatusChangedEvent -= new HttpDownloaderEventHandler(Base_StatusChangedEvent);
			myAutoRetry = false;
			if(myRetryTimer != null)
			{
				myRetryTimer.Dispose();
				myRetryTimer = null;
			}
			if(myRefreshTimer != null)
			{
				myRefreshTimer.Dispose();
				myRefreshTimer = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// Returns a new stream over the downloaded bytes on each call, or null before any content
		/// exists; the stream is not kept here, so the caller owns it.
		/// </summary>
		public Stream GetDownloadedImageStream()
		{
			byte[] byteContent = base.DownloadedContent;
			if(byteContent != null)
				return new MemoryStream(byteContent);

			return null;
		}

		public Image GetDownloadedImage()
		{
			byte[] byteContent = base.DownloadedContent;
			if(byteContent == null)
				return null;

			MemoryStream ms = new MemoryStream(byteContent);

			Image result = null;
			try
			{
				result = Image.FromStream(ms);
				myIsImageError = false;
				myImageErrorText = null;
			}
			catch(Exception ex)
			{
				result = null;
				myIsImageError = true;
				myImageErrorText = ex.Message;
			}

			// The image needs its stream open for its lifetime; close it only on failure.
			if(result == null)
				ms.Close();
			return result;
		}

		public bool IsImageError { get { return myIsImageError; } }
		public string ImageErrorText { get { return myImageErrorText; } }

		private void Base_StatusChangedEvent(HttpDownloader sender)
		{
			// A retry is scheduled on a download error or when the last GetDownloadedImage call
			// failed to decode.
			if(IsError || IsImageError)
			{
				if(myRetryTimer == null)
				{
					myRetryTimer = new CommonTimer(RETRY_INTERVAL_MS, new EventHandler(OnRetryTimer));
					myRetryTimer.Circular = false;
				}

				myRetryTimer.Restart();
			}
		}

		private void OnRefreshTimer(object sender, EventArgs e)
		{
			this.Refresh();
		}

		private void OnRetryTimer(object sender, EventArgs e)
		{
			if(IsError || IsImageError)
			{
				if(!this.IsDownloading)
					this.Refresh();
			}
		}

	}

	internal class WeatherMapImageDownloaderRepository
	{
		internal class WMDownloaderRecord
		{
			public WeatherMapImageDownloader Downloader;
			public int RefCount;
		};

		private RouteMap myRouteMap;
		private Hashtable myDownloaders = new Hashtable();

		public WeatherMapImageDownloaderRepository(RouteMap routeMap)
		{
			myRouteMap = routeMap;
		}

		/// <summary>
		/// Only the first Get for a URL sets the refresh interval: Get(u, 60000) then Get(u, 30000)
		/// return the same downloader with RefCount 2, still refreshing every 60000 ms. Downloaders
		/// made here always auto-retry.
		/// </summary>
		public WeatherMapImageDownloader Get(string imageUrl, int refreshIntervalMs)
		{
			WMDownloaderRecord dwn = myDownloaders[imageUrl] as WMDownloaderRecord;
			if(dwn == null)
			{
				dwn = new WMDownloaderRecord();
				dwn.Downloader = new WeatherMapImageDownloader(imageUrl, myRouteMap, true, refreshIntervalMs);
				dwn.RefCount = 1;
				myDownloaders[imageUrl] = dwn;
			}
			else
			{
				dwn.RefCount++;
			}

			return dwn.Downloader;
		}

		/// <summary>
		/// Each Get must be matched by one Release; at zero the entry is removed before the
		/// downloader is disposed, so a later Get creates a fresh one. URLs not in the table are
		/// ignored.
		/// </summary>
		public void Release(WeatherMapImageDownloader downloader)
		{
			WMDownloaderRecord dwn = myDownloaders[downloader.Url] as WMDownloaderRecord;
			if(dwn != null)
			{
				Param.Check(downloader == dwn.Downloader);
				Param.Check(dwn.RefCount > 0);
				dwn.RefCount--;
				if(dwn.RefCount <= 0)
				{
					myDownloaders.Remove(downloader.Url);
					dwn.Downloader.Dispose();
				}
			}
		}

	}
}
