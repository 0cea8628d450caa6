/*
 * Wraps the overlay collection of a WeatherMap and keeps it in step with the facet's map list. An
 * inner collection is fetched from the map's record if the list is already downloaded at
 * construction, and it is replaced on every MapListChangedEvent. Both that replacement and any
 * change inside the inner collection surface as a single Changed event from this wrapper. Until an
 * inner collection exists, Count is zero, Names, Images and IsMandatory are empty arrays, and
 * MapName, SkipTopPixels and ImageForName give null.
 */
using System;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	public class WeatherMapOverlays : IWeatherMapOverlayCollection, IDisposable
	{
		private WeatherMapFacet myParent;
		private WeatherMap myMapRecord;
		private IWeatherMapOverlayCollection myOverlayRecord;

		internal WeatherMapOverlays(WeatherMap mapRecord)
		{
			myMapRecord = mapRecord;
			myParent = myMapRecord.Parent;
			myParent.MapListChangedEvent +=new WeatherMapFacetEventHandler(myParent_MapListChangedEvent);

			if (myParent.IsMapListDownloaded)
				createInnerOverlayRecord();
		}

		public void Dispose()
		{
			dropInnerOverlayRecord();
			if (myParent != null)
			{
				myParent.MapListChangedEvent -= new WeatherMapFacetEventHandler(myParent_MapListChangedEvent);
				myParent = null;
			}
			myMapRecord = null;
		}

		public string MapName
		{
			get
			{
				if (myOverlayRecord == null)
					return null;

				return myOverlayRecord.MapName;
			}
		}

		public int Count
		{
			get
			{
				if (myOverlayRecord == null)
					return 0;

				return myOverlayRecord.Count;
			}
		}

		public string[] Names
		{
			get
			{
				if (myOverlayRecord == null)
					return new string[0];

				return myOverlayRecord.Names;
			}
		}

		public System.Drawing.Image[] Images
		{
			get
			{
				if (myOverlayRecord == null)
					return new Image[0];

				return myOverlayRecord.Images;
			}
		}

		public int[] SkipTopPixels
		{
			get
			{
				if (myOverlayRecord == null)
					return null;

				return myOverlayRecord.SkipTopPixels;
			}
		}

		public bool[] IsMandatory
		{
			get
			{
				if (myOverlayRecord == null)
					return new bool[0];

				return myOverlayRecord.IsMandatory;
			}
		}

		public event WmOverlayCollectionEventHandler Changed;

		public Image ImageForName(string name)
		{
			if (myOverlayRecord == null)
				return null;
			return myOverlayRecord.ImageForName(name);
		}

		private void fireChanged()
		{
			if (Changed != null)
				Changed(this);
		}

		private void myParent_MapListChangedEvent(IWeatherMapFacet source)
		{
			// Unlike the key wrapper, this rebuilds whether or not the list is downloaded, then
			// raises Changed unconditionally.
			createInnerOverlayRecord();
			fireChanged();
		}

		private void myOverlayRecord_Changed(IWeatherMapOverlayCollection source)
		{
			fireChanged();
		}

		private void createInnerOverlayRecord()
		{
			dropInnerOverlayRecord();

			myOverlayRecord = myMapRecord.InnerRecord.GetOverlays();
			if (myOverlayRecord != null)
				myOverlayRecord.Changed += new WmOverlayCollectionEventHandler(myOverlayRecord_Changed); 
		}

		private void dropInnerOverlayRecord()
		{
			if (myOverlayRecord != null)
			{
				myOverlayRecord.Changed -= new WmOverlayCollectionEventHandler(myOverlayRecord_Changed);
				// The inner collection is disposed here when dropped rather than handed back to
				// the facet.
				myOverlayRecord.Dispose();
				myOverlayRecord = null;
			}
		}
	}
}
