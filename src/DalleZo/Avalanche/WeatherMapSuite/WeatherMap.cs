/*
 * Gives each caller its own handle on a WeatherMapRecord shared through WeatherMapFacet. Image,
 * name, category, size, progress and status reads pass straight through to the record. The
 * record's image and status events are re-raised with this handle as the source, so subscribers
 * see the handle rather than the shared record. Dispose detaches those handlers and hands the
 * record back to the facet so its reference count can drop.
 */
using System;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	public class WeatherMap : IWeatherMap, IWmImageHolder, IDisposable, StatusSource
	{
		private WeatherMapRecord myMapRecord;
		private WeatherMapFacet myParent;

		/// <summary>
		/// Subscribes at once, so the record must already be counted for this handle;
		/// WeatherMapFacet.GetWeatherMapFor does that through GetRecord.
		/// </summary>
		internal WeatherMap(WeatherMapRecord mapRecord, WeatherMapFacet parent)
		{
			myParent = parent;
			myMapRecord = mapRecord;
			myMapRecord.ImageChangedEvent +=new WmImageHolderEventHandler(myMapRecord_ImageChangedEvent);
			myMapRecord.StatusChangedEvent +=new StatusChanged(myMapRecord_StatusChangedEvent);
		}

		public void Dispose()
		{
			myMapRecord.ImageChangedEvent -= new WmImageHolderEventHandler(myMapRecord_ImageChangedEvent);
			myMapRecord.StatusChangedEvent -= new StatusChanged(myMapRecord_StatusChangedEvent);
			// Comes after the unsubscribes because, once the last handle releases it, the
			// collection disposes the record.
			myParent.MapDisposingCallback(myMapRecord);
		}


		public Image Image
		{
			get
			{
				return myMapRecord.Image;
			}
		}

		public event WmImageHolderEventHandler ImageChangedEvent;

		public bool GetDownloadingProgress(out int totalLength, out int downloadedLength)
		{
			return myMapRecord.GetDownloadingProgress(out totalLength, out downloadedLength);
		}

		public string Name
		{
			get { return myMapRecord.Name; }
		}

		public string Category
		{
			get { return myMapRecord.Category; }
		}

		public System.Drawing.Size DefaultImageSize
		{
			get { return myMapRecord.DefaultImageSize; }
		}

		public IWeatherMapKey GetKey()
		{
			return new WeatherMapKey(this);
		}

		public IWeatherMapOverlayCollection GetOverlays()
		{
			return new WeatherMapOverlays(this);
		}

		public StatusCode StatusCode
		{
			get { return myMapRecord.StatusCode; }
		}

		public StatusDescription StatusDescription
		{
			get { return myMapRecord.StatusDescription; }
		}

    public event StatusChanged StatusChangedEvent;

    internal WeatherMapFacet Parent
		{
			get {  return myParent; }
		}

    internal WeatherMapRecord InnerRecord
		{
			get {  return myMapRecord; }
		}

		private void myMapRecord_ImageChangedEvent(IWmImageHolder source)
		{
			if (ImageChangedEvent != null)
				ImageChangedEvent(this);
		}

		private void myMapRecord_StatusChangedEvent(StatusSource source)
		{
		  if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}
	}
}
