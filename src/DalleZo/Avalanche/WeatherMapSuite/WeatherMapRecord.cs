/*
 * Exposes a named weather map whose category, key and overlays are read on demand from the parent
 * collection. Every accessor goes through InfoRecord, which asks the parent
 * WeatherMapRecordCollection for the info record matching this record's Name. When the parent is
 * not that collection, or no info record exists, Category, GetKey and GetOverlays return null.
 */
namespace DalleZo.Avalanche.WeatherMapSuite
{
    internal class WeatherMapRecord : WmImageHolder, IWeatherMap
    {
        public WeatherMapRecord(string name, WeatherMapRecordCollection parent) : base(name, parent) { }
        public string Category
        {
            get
            {
                WeatherMapInfoRecord infoRecord = this.InfoRecord;
                if (infoRecord != null)
                {
                    return infoRecord.Category;
                }
                return null;
            }
        }
        public IWeatherMapKey GetKey()
        {
            WeatherMapKeyInfoRecord keyInfoRecord = this.KeyInfoRecord;
            if (keyInfoRecord == null)
            {
                return null;
            }
            // A key name that is null or empty counts as no key, so null is returned without a
            // lookup.
            if (keyInfoRecord.Name == null || keyInfoRecord.Name.Length == 0)
            {
                return null;
            }
            // The parent was already confirmed as a WeatherMapRecordCollection when KeyInfoRecord
            // resolved, so the key record is fetched from that same collection by name.
            return (base.Parent as WeatherMapRecordCollection).GetKeyRecord(keyInfoRecord.Name);
        }
        public IWeatherMapOverlayCollection GetOverlays()
        {
            WeatherMapOverlayInfoRecordCollection overlaysInfoRecord = this.OverlaysInfoRecord;
            if (overlaysInfoRecord != null)
            {
                // A new holder is built on every call, pairing the overlay info with the parent
                // collection's route map.
                return new WmOverlayCollectionHolder(overlaysInfoRecord, this.RouteMap);
            }
            return null;
        }

        private DalleZo.Utility.RouteMap RouteMap
        {
            get
            {
                WeatherMapRecordCollection parentRecord = base.Parent as WeatherMapRecordCollection;
                if (parentRecord == null)
                {
                    return null;
                }
                return parentRecord.RouteMap;
            }
        }
        /// <summary>
        /// Nothing is cached here, so each accessor that reads InfoRecord repeats the
        /// GetInfoRecordFor lookup by Name.
        /// </summary>
        private WeatherMapInfoRecord InfoRecord
        {
            get
            {
                WeatherMapRecordCollection parentRecord = base.Parent as WeatherMapRecordCollection;
                if (parentRecord == null)
                {
                    return null;
                }
                return parentRecord.GetInfoRecordFor(base.Name);
            }
        }
        private WeatherMapKeyInfoRecord KeyInfoRecord
        {
            get
            {
                WeatherMapInfoRecord infoRecord = this.InfoRecord;
                if (infoRecord != null)
                {
                    return infoRecord.KeyRecord;
                }
                return null;
            }
        }
        private WeatherMapOverlayInfoRecordCollection OverlaysInfoRecord
        {
            get
            {
                WeatherMapInfoRecord infoRecord = this.InfoRecord;
                if (infoRecord != null)
                {
                    return infoRecord.Overlays;
                }
                return null;
            }
        }
    }
}
