/*
 * Wraps the legend image of a WeatherMap. The key record is requested from the map's inner record
 * only once the facet reports the map list downloaded. It is rebuilt or dropped each time
 * MapListChangedEvent fires, depending on that same flag. While no key record is held, the getters
 * return neutral values: null, zero, Size.Empty and an Error status. The record's image and status
 * events are re-raised with this wrapper as source.
 */
using System;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	public class WeatherMapKey : IWeatherMapKey, IWmImageHolder, IDisposable, StatusSource
	{
		private WeatherMapFacet myParent;
		private WeatherMap myMapRecord;
		private WeatherMapKeyRecord myKeyRecord;
		/// <summary>
		/// Starts true so a key not yet looked up reads as defined; only a lookup that yields no
		/// WeatherMapKeyRecord sets it false.
		/// </summary>
		private bool myIsKeyDefined = true;

		internal WeatherMapKey(WeatherMap mapRecord)
		{
			myMapRecord = mapRecord;
			myParent = myMapRecord.Parent;
			myParent.MapListChangedEvent +=new WeatherMapFacetEventHandler(myParent_MapListChangedEvent);

			if (myParent.IsMapListDownloaded)
				createInnerKeyRecord();
		}

		public void Dispose()
		{
			// Runs before myParent is cleared because dropping the key record calls back into the
			// parent.
			dropInnerKeyRecord();
			if (myParent != null)
			{
				myParent.MapListChangedEvent -= new WeatherMapFacetEventHandler(myParent_MapListChangedEvent);
				myParent = null;
			}
			myMapRecord = null;
		}


		public Image Image
		{
			get
			{
				if (myKeyRecord == null)
					return null;
				return myKeyRecord.Image;
			}
		}

		public event WmImageHolderEventHandler ImageChangedEvent;

		public bool GetDownloadingProgress(out int totalLength, out int downloadedLength)
		{
			if (myKeyRecord == null)
			{
				totalLength = 0;
				downloadedLength = 0;
				return false;
			}
			return myKeyRecord.GetDownloadingProgress(out totalLength, out downloadedLength);
		}

		public string Name
		{
			get
			{
				if (myKeyRecord == null)
					return null;
				return myKeyRecord.Name;
			}
		}

		public System.Drawing.Size DefaultImageSize
		{
			get
			{
				if (myKeyRecord == null)
					return Size.Empty;
				return myKeyRecord.DefaultImageSize;
			}
		}

		public bool IsDefined
		{
			get { return myIsKeyDefined; }
		}

		public StatusCode StatusCode
		{
			get
			{
				if (myKeyRecord != null)
					return myKeyRecord.StatusCode;

				return StatusCode.Error;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				if (myKeyRecord != null)
					return myKeyRecord.StatusDescription;

				return new WMStatusDescription("Key not initialized");
			}
		}

    public event StatusChanged StatusChangedEvent;

		private void createInnerKeyRecord()
		{
			// Releases any previous record first so repeated list changes never leave more than
			// one key record held by this wrapper.
			dropInnerKeyRecord();

			myKeyRecord = myMapRecord.InnerRecord.GetKey() as WeatherMapKeyRecord;
			if (myKeyRecord != null)
			{
				myKeyRecord.ImageChangedEvent += new WmImageHolderEventHandler(myKeyRecord_ImageChangedEvent);
				myKeyRecord.StatusChangedEvent +=new StatusChanged(myKeyRecord_StatusChangedEvent);
				myIsKeyDefined = true;
			}
			else
			{
				myIsKeyDefined = false;
			}
		}

		private void dropInnerKeyRecord()
		{
			if (myKeyRecord != null)
			{
				myKeyRecord.ImageChangedEvent -= new WmImageHolderEventHandler(myKeyRecord_ImageChangedEvent);
				myKeyRecord.StatusChangedEvent -=new StatusChanged(myKeyRecord_StatusChangedEvent);
				// Lets the collection lower the shared key record's count and dispose it when no
				// other holder remains.
				myParent.KeyDisposingCallback(myKeyRecord);
				myKeyRecord = null;
			}
		}

		private void myKeyRecord_ImageChangedEvent(IWmImageHolder source)
		{
			if (ImageChangedEvent != null)
				ImageChangedEvent(this);
		}

		private void myKeyRecord_StatusChangedEvent(StatusSource source)
		{
		  if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		private void myParent_MapListChangedEvent(IWeatherMapFacet source)
		{
			if (myParent.IsMapListDownloaded)
				createInnerKeyRecord();
			else
				dropInnerKeyRecord();
		}

	}
}
