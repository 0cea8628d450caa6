/*
 * Central cache behind WeatherMapFacet. It downloads the map-info list lazily on first use and
 * keeps both the full list and the subset that passes the current enablements. It hands out
 * reference-counted WeatherMapRecord and WeatherMapKeyRecord objects keyed by upper-cased name.
 * Downloader events drive a status computed by UpdateStatus, while content arrival or an
 * enablement change raises EnablementsChangedEvent and WmInfoChanged so the facet and image
 * holders refresh. Records ask it, through CanDownload, GetImageUrlFor and GetImageDefaultSizeFor,
 * whether and where their image can be fetched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using DalleZo.Utility;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	internal class WeatherMapRecordCollection : IWmImageHolderCollection, IDisposable, StatusSource
  {
    internal delegate void InternalEventHandler();

    public event StatusChanged StatusChangedEvent;
    internal event InternalEventHandler EnablementsChangedEvent;
    public event DalleZo.Avalanche.WeatherMapSuite.WmImageHolderDelegate WmInfoChanged;

    /// <summary>
    /// Both tables are keyed by the upper-cased name, so "Radar" and "RADAR" share one record; each
    /// value's RefCount tracks how many holders have it.
    /// </summary>
    private Hashtable myRecords = new Hashtable();
		private Hashtable myKeyRecords = new Hashtable();

		private WeatherMapInfoDownloader myInfoDownloader;
		private WeatherMapInfoCollection myFullInfoCollection;
		private WeatherMapInfoCollection myEnabledInfoCollection;

    private StatusCode myStatusCode = StatusCode.Error;
    private string myStatusText = "Not Initialized";

    /// <summary>
    /// myInitStarted means a downloader exists; myInitCompleted means a usable info list has
    /// arrived. Deinit clears both.
    /// </summary>
    private bool myInitStarted = false;
		private bool myInitCompleted = false;

		private RouteMap myRouteMap;
    private string myInfoUrl;

    public WeatherMapRecordCollection(string infoUrl, RouteMap routeMap)
    {
      myRouteMap = routeMap;
      myInfoUrl = infoUrl;
      // Subscribes to the shared EnablementsHandler.Instance, which Dispose undoes before tearing
      // down the download.
      EnablementsHandler.Instance.EnablementsChanged += new EnablementsHandler.EnablementsChangedEventType(EnablementsHandler_EnablementsChanged);
    }

    public void Dispose()
    {
      EnablementsHandler.Instance.EnablementsChanged -= new EnablementsHandler.EnablementsChangedEventType(EnablementsHandler_EnablementsChanged);

      Deinit();
    }

    /// <summary>
    /// Lazy and repeatable: the lookup methods call it, so the first one starts the download and
    /// later calls do nothing until Deinit resets myInitStarted. Handlers are attached before
    /// Refresh so status and content events raised by it reach this collection.
    /// </summary>
    public void Init()
    {
      if (!myInitStarted)
      {
        myInitStarted = true;

        myInfoDownloader = new WeatherMapInfoDownloader(myInfoUrl, myRouteMap, true);
        myInfoDownloader.StatusChangedEvent += new DalleZo.Utility.HttpDownloaderEventHandler(InfoDownloader_StatusChangedEvent);
        myInfoDownloader.ContentChangedEvent += new DalleZo.Utility.HttpDownloaderEventHandler(InfoDownloader_ContentChangedEvent);
        myInfoDownloader.Refresh();
        UpdateStatus();
      }
    }

    /// <summary>
    /// Returns to the not-started state, so UpdateStatus reports "Not Initialized" and a later Init
    /// downloads afresh; records already in the tables are left in place.
    /// </summary>
    public void Deinit()
    {
      if (myInitStarted)
      {
        myInfoDownloader.StatusChangedEvent -= new DalleZo.Utility.HttpDownloaderEventHandler(InfoDownloader_StatusChangedEvent);
        myInfoDownloader.ContentChangedEvent -= new DalleZo.Utility.HttpDownloaderEventHandler(InfoDownloader_ContentChangedEvent);
        myInfoDownloader.Dispose();
        myInfoDownloader = null;
        myInitStarted = false;
        myInitCompleted = false;
        myFullInfoCollection = null;
        myEnabledInfoCollection = null;
        UpdateStatus();
      }
    }

		public RouteMap RouteMap
		{
			get { return myRouteMap;  }
		}

		public WeatherMapRecord GetRecord(string name)
		{
			Init();

			string key = name.ToUpper();
			WeatherMapRecord record;

			// Either branch adds exactly one reference, so two GetRecord calls for one name need
			// two ReleaseRecord calls before the entry is removed.
			if (myRecords.Contains(key))
			{
				record = myRecords[key] as WeatherMapRecord;
				record.RefCount += 1;
			}
			else
			{
				record = new WeatherMapRecord(name, this);
				myRecords.Add(key, record);
				record.RefCount += 1;
			}

			return record;
		}

		public bool ReleaseRecord(DalleZo.Avalanche.WeatherMapSuite.WeatherMapRecord record)
		{
			// Looks up by name, not identity, and returns false for a name not in the table. With
			// RefCount 3 the call just lowers it to 2; at 1 or less the entry is removed and the
			// record disposed.
			string key = record.Name.ToUpper();
			if (!myRecords.Contains(key))
				return false;

			WeatherMapRecord wmRecord = myRecords[key] as WeatherMapRecord;

			if (wmRecord.RefCount > 1)
			{
				wmRecord.RefCount -= 1;
				return true;
			}

			myRecords.Remove(key);
			record.Dispose();
			return true;
		}

		public WeatherMapKeyRecord GetKeyRecord(string name)
		{
			Init();

			string key = name.ToUpper();
			WeatherMapKeyRecord record;

			if (myKeyRecords.Contains(key))
			{
				record = myKeyRecords[key] as WeatherMapKeyRecord;
				record.RefCount += 1;
			}
			else
			{
				record = new WeatherMapKeyRecord(name, this);
				myKeyRecords.Add(key, record);
				record.RefCount += 1;
			}

			return record;
		}

		public bool ReleaseKeyRecord(WeatherMapKeyRecord keyRecord)
		{
			string key = keyRecord.Name.ToUpper();
			if (!myKeyRecords.Contains(key))
				return false;

			WeatherMapKeyRecord kRecord = myKeyRecords[key] as WeatherMapKeyRecord;

			if (kRecord.RefCount > 1)
			{
				kRecord.RefCount -= 1;
				return true;
			}

			myKeyRecords.Remove(key);
			kRecord.Dispose();
			return true;
		}

		/// <summary>
		/// Checks in priority order: not started, completed, download error, parsing error,
		/// downloading, then an in-between state still shown as Downloading. Returns true only when
		/// the code or text differs from before, which the downloader handlers use to avoid raising
		/// duplicate StatusChangedEvent notifications.
		/// </summary>
		private bool UpdateStatus()
		{
      StatusCode oldStatusCode = myStatusCode;
      string oldStatusText = myStatusText;

      if (!myInitStarted)
      {
        myStatusCode = StatusCode.Error;
        myStatusText = "Not Initialized";
      }
			else if (myInitCompleted)
			{
				myStatusCode = StatusCode.Ok;
				myStatusText = "Ok";
			}
			else if (myInfoDownloader.IsError)
			{
				myStatusCode = StatusCode.Error;
				myStatusText = myInfoDownloader.LastErrorText;
			}
			else if (myInfoDownloader.IsParsingError)
			{
				myStatusCode = StatusCode.Error;
				myStatusText = myInfoDownloader.ParsingErrorText;
			}
			else if (myInfoDownloader.IsDownloading)
			{
				myStatusCode = StatusCode.Downloading;
				myStatusText = "Downloading";
			}
			else
			{
				myStatusCode = StatusCode.Downloading;
				myStatusText = "Downloading?";
			}

      return oldStatusCode != myStatusCode || oldStatusText != myStatusText;
		}

		public StatusCode StatusCode
		{
			get { return myStatusCode; }
		}

		public StatusDescription StatusDescription
		{
			get { return new WMStatusDescription(myStatusText);  }
		}

		private void FireWmInfoChanged()
		{
			if (WmInfoChanged != null)
				WmInfoChanged(this);
		}

		private void FireStatusChangedEvent()
		{
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

    private void FireEnablementsChangedEvent()
    {
      if (EnablementsChangedEvent != null)
        EnablementsChangedEvent();
    }


    private void InfoDownloader_StatusChangedEvent(HttpDownloader source)
    {
      if (UpdateStatus())
      {
        FireStatusChangedEvent();
        FireWmInfoChanged();
      }
    }

		private void InfoDownloader_ContentChangedEvent(HttpDownloader source)
		{
      // A null result leaves the previous lists and flags untouched; either way the enablement and
      // info events fire so listeners re-query.
      WeatherMapInfoCollection downloadedInfo = myInfoDownloader.GetDownloadedInfo();
			if (downloadedInfo != null)
			{
        myFullInfoCollection = downloadedInfo;
        myEnabledInfoCollection = WeatherMapInfoUtility.GetEnabledCollection(myFullInfoCollection);
				myInitCompleted = true;
			}
			if (UpdateStatus())
				FireStatusChangedEvent();
      FireEnablementsChangedEvent();
			FireWmInfoChanged();
		}

		private void EnablementsHandler_EnablementsChanged()
		{
			// Before any list has arrived there is nothing to filter, but listeners are still
			// told.
			if (myFullInfoCollection != null)
        myEnabledInfoCollection = WeatherMapInfoUtility.GetEnabledCollection(myFullInfoCollection);

      FireEnablementsChangedEvent();
			FireWmInfoChanged();
		}

		public string[] GetWeatherMapCategories(bool enabledOnly)
		{
			Init();
			// The enabled list is only ever set together with the full list, so this check also
			// covers myFullInfoCollection; before the first download these methods return null,
			// not an empty array.
			if (myEnabledInfoCollection == null)
				return null;
			if (enabledOnly)
				return myEnabledInfoCollection.GetAllCategories();
			else
				return myFullInfoCollection.GetAllCategories();
		}

		public string[] GetWeatherMapNames(bool enabledOnly)
		{
			Init();
			if (myEnabledInfoCollection == null)
				return null;
			if (enabledOnly)
				return myEnabledInfoCollection.GetAllNames();
			else
				return myFullInfoCollection.GetAllNames();
		}

		public string[] GetWeatherMapNamesFor(string categoryName, bool enabledOnly)
		{
			Init();
			if (myEnabledInfoCollection == null)
				return null;
			if (enabledOnly)
				return myEnabledInfoCollection.GetAllNamesForCategory(categoryName);
			else
				return myFullInfoCollection.GetAllNamesForCategory(categoryName);
		}

		public bool IsInfoDownloadCompleted
		{
			get { return myInitCompleted; }
		}

		public WeatherMapInfoRecord GetInfoRecordFor(string name)
		{
			Init();
			if (!myInitCompleted)
				return null;

			// Map lookups go through the enabled subset, so a map that is listed but disabled
			// yields null here and cannot be downloaded.
			return myEnabledInfoCollection[name];
		}

		public WeatherMapKeyInfoRecord GetKeyInfoRecordFor(string name)
		{
			Init();
			if (!myInitCompleted)
				return null;

			// Key lookups use the full list's Keys, so a key stays available regardless of
			// enablements.
			return myFullInfoCollection.Keys[name];
		}

		public bool CanDownload(IWmImageHolder wmImageHolder)
		{
			if (!IsInfoDownloadCompleted)
				return false;

			// Maps and keys are told apart by interface; any other holder cannot download.
			if (wmImageHolder is IWeatherMap)
				return !(GetInfoRecordFor(wmImageHolder.Name) == null);
			else if (wmImageHolder is IWeatherMapKey)
				return !(GetKeyInfoRecordFor(wmImageHolder.Name) == null);

			return false;
		}


		public string GetImageUrlFor(IWmImageHolder wmImageHolder)
		{
			if (!CanDownload(wmImageHolder))
				return null;

			if (wmImageHolder is IWeatherMap)
				return GetInfoRecordFor(wmImageHolder.Name).Url;
			else if (wmImageHolder is IWeatherMapKey)
				return GetKeyInfoRecordFor(wmImageHolder.Name).Url;

			return null;
		}

		public Size GetImageDefaultSizeFor(IWmImageHolder wmImageHolder)
		{
			if (!CanDownload(wmImageHolder))
				return Size.Empty;

			if (wmImageHolder is IWeatherMap)
				return GetInfoRecordFor(wmImageHolder.Name).DefaultSize;
			else if (wmImageHolder is IWeatherMapKey)
				return GetKeyInfoRecordFor(wmImageHolder.Name).DefaultSize;

			return Size.Empty;
		}

	}
}
