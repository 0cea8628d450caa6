/*
 * Front end over one WeatherMapRecordCollection built from a map-info URL and a RouteMap. Map
 * handles, name lists and category lists are served from that collection, and its enablement
 * changes surface as MapListChangedEvent. Changing MapInfoUrl throws the collection away, builds a
 * new one with the same RouteMap, then raises MapListChangedEvent so open keys and overlays
 * rebuild. WeatherMap and WeatherMapKey wrappers report back through MapDisposingCallback and
 * KeyDisposingCallback to release their shared records.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	public class WeatherMapFacet : IWeatherMapFacet
	{
    private const string WEATHER_MAP_INFO_DEBUG = @"C:\Documents and Settings\devuser\My Documents\Work\WeatherMaps\wthrdx3.xml";
		private const string WEATHER_MAP_INFO_URL_PRODUCTION = @"http://maps.example/workstation/wthr/file/maps/wthrdx.xml";
    private const string WEATHER_MAP_INFO_URL_PRODUCTION_V2 = @"http://maps.example/workstation/wthr/file/maps/wthrdx2.xml";

		private const string DEFAULT_WEATHER_MAP_INFO_URL = WEATHER_MAP_INFO_URL_PRODUCTION_V2;


		private WeatherMapRecordCollection myWeatherMapCollection;
		private string myMapInfoUrl;

		public WeatherMapFacet(string mapInfoUrl, RouteMap routeMap)
		{
			init(mapInfoUrl, routeMap);
    }

		public void Dispose()
		{
			deinit();  
		}

		/// <summary>
		/// Calls deinit first so a rebuild never leaves the old collection subscribed or
		/// undisposed. A null or empty URL falls back to the default constant; for example, setting
		/// MapInfoUrl to null makes the getter afterwards return the default rather than null.
		/// </summary>
		private void init(string mapInfoUrl, RouteMap routeMap)
		{
			deinit();
			myMapInfoUrl = (mapInfoUrl == null || mapInfoUrl.Length == 0) ? DEFAULT_WEATHER_MAP_INFO_URL : mapInfoUrl;

			myWeatherMapCollection = new WeatherMapRecordCollection(myMapInfoUrl, routeMap);
			myWeatherMapCollection.EnablementsChangedEvent += new WeatherMapRecordCollection.InternalEventHandler(myWeatherMapCollection_EnablementsChangedEvent);
		}

		private void deinit()
		{
			if (myWeatherMapCollection != null)
			{
				myWeatherMapCollection.EnablementsChangedEvent -= new WeatherMapRecordCollection.InternalEventHandler(myWeatherMapCollection_EnablementsChangedEvent);
				myWeatherMapCollection.Dispose();
				myWeatherMapCollection = null;
			}
		}

		private void reinit()
		{
			string tempMapInfoUrl = myMapInfoUrl;
			// The RouteMap is kept only inside the collection, so it is read back from there
			// before init replaces that collection.
			RouteMap tempRouteMap = (myWeatherMapCollection != null) ? myWeatherMapCollection.RouteMap : null;
			init(tempMapInfoUrl, tempRouteMap);
		}

		public IWeatherMap GetWeatherMapFor(string mapName)
		{
			// Adds one reference to the shared record; the returned WeatherMap gives it back on
			// Dispose through MapDisposingCallback.
			WeatherMapRecord mapRecord = myWeatherMapCollection.GetRecord(mapName);
			return new WeatherMap(mapRecord, this);
		}

		public string[] GetWeatherMapCategories(bool enabledOnly)
		{
			return myWeatherMapCollection.GetWeatherMapCategories(enabledOnly);
		}

		public string[] GetWeatherMapNames(bool enabledOnly)
		{
			return myWeatherMapCollection.GetWeatherMapNames(enabledOnly);
		}

		public string[] GetWeatherMapNamesFor(string categoryName, bool enabledOnly)
		{
			return myWeatherMapCollection.GetWeatherMapNamesFor(categoryName, enabledOnly);
		}

		public bool IsMapListDownloaded
		{
			get { return myWeatherMapCollection.IsInfoDownloadCompleted; }
		}

    public event WeatherMapFacetEventHandler MapListChangedEvent;

    internal void MapDisposingCallback(WeatherMapRecord innerMapRecord)
		{
			myWeatherMapCollection.ReleaseRecord(innerMapRecord);
		}
		internal void KeyDisposingCallback(WeatherMapKeyRecord innerKeyRecord)
		{
			myWeatherMapCollection.ReleaseKeyRecord(innerKeyRecord);
		}

		private void myWeatherMapCollection_EnablementsChangedEvent()
		{
			FireMapListChanged();
		}

		private void FireMapListChanged()
		{
			if (MapListChangedEvent != null)
				MapListChangedEvent(this);
		}

		public string MapInfoUrl
		{
			get { return myMapInfoUrl; }
			set
			{
				if (myMapInfoUrl == value)
					return;
				myMapInfoUrl = value;
				reinit();
				FireMapListChanged();
			}
		}

	}
}
