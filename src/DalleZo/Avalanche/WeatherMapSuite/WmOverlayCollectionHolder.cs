/*
 * Presents the overlays of one weather map as index-aligned arrays built from an info record
 * collection. The constructor creates one WmOverlayHolder per record, each downloading its own
 * image. It subscribes to each overlay, so that any overlay's Changed is raised again as this
 * collection's Changed. Dispose unsubscribes from and disposes every overlay. Names and
 * IsMandatory come straight from the info, while Images and SkipTopPixels are read from the
 * overlays at the time of each call.
 */
using System;
using System.Globalization;
using DalleZo.Utility;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMapSuite
{
    internal class WmOverlayCollectionHolder : IWeatherMapOverlayCollection, IDisposable
    {
        public WmOverlayCollectionHolder(WeatherMapOverlayInfoRecordCollection info, RouteMap routeMap)
        {
            myInfo = info;
            myRouteMap = routeMap;
            initOverlays();
        }

        public void Dispose()
        {
            deinitOverlays();
            myInfo = null;
            myRouteMap = null;
        }

        public string MapName
        {
            get
            {
                return myInfo.MapName;
            }
        }

        public int Count
        {
            get
            {
                if (myInfo == null)
                {
                    return 0;
                }
                return myInfo.Count;
            }
        }

        public string[] Names
        {
            get
            {
                if (myInfo == null)
                {
                    return new string[0];
                }
                return myInfo.Names;
            }
        }

        public Image[] Images
        {
            get
            {
                // Sized by Count, the info record count, so entry i pairs with Names[i] and
                // IsMandatory[i]. Each call builds a new array of the overlays' current images,
                // and an entry is null while that overlay has no decoded image.
                Image[] images = new Image[this.Count];
                for (int i = 0; i < images.Length; i++)
                {
                    images[i] = myOverlays[i].Image;
                }
                return images;
            }
        }

        public int[] SkipTopPixels
        {
            get
            {
                int[] skips = new int[this.Count];
                for (int i = 0; i < skips.Length; i++)
                {
                    skips[i] = myOverlays[i].SkipTopPixels;
                }
                return skips;
            }
        }

        public bool[] IsMandatory
        {
            get
            {
                if (myInfo == null)
                {
                    return new bool[0];
                }
                return myInfo.IsMandatory;
            }
        }

        public Image ImageForName(string name)
        {
            if (myOverlays != null)
            {
                foreach (WmOverlayHolder oh in myOverlays)
                {
                    // Both sides are upper-cased in the invariant culture, so "Radar" matches
                    // "RADAR". The first overlay with a matching name wins, and null is returned
                    // when none matches or after the overlays are released. name must not be null.
                    if (oh.Name.ToUpper(CultureInfo.InvariantCulture) == name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        return oh.Image;
                    }
                }
            }
            return null;
        }

        public event WmOverlayCollectionEventHandler Changed;

        private void initOverlays()
        {
            // Any previous overlays are released first, so a repeated call does not leave old
            // overlays subscribed or downloading.
            deinitOverlays();

            if (myInfo != null)
            {
                myOverlays = new WmOverlayHolder[myInfo.Count];
                for (int i = 0; i < myOverlays.Length; i++)
                {
                    myOverlays[i] = new WmOverlayHolder(myInfo[i], myRouteMap);
                    myOverlays[i].Changed += new WmOverlayHolderEventHandler(this.myOverlays_Changed);
                }
            }
        }

        private void deinitOverlays()
        {
            if (myOverlays != null)
            {
                for (int i = 0; i < myOverlays.Length; i++)
                {
                    // Unsubscribed before disposal, so an overlay's teardown cannot raise this
                    // collection's Changed.
                    myOverlays[i].Changed -= new WmOverlayHolderEventHandler(this.myOverlays_Changed);
                    myOverlays[i].Dispose();
                }
                myOverlays = null;
            }
        }

        private void fireChanged()
        {
            if (this.Changed != null)
            {
                this.Changed(this);
            }
        }

        private void myOverlays_Changed(WmOverlayHolder source)
        {
            fireChanged();
        }

        private WeatherMapOverlayInfoRecordCollection myInfo;
        private RouteMap myRouteMap;
        private WmOverlayHolder[] myOverlays;
    }
}
