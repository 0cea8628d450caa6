/*
 * Represents one subscribed feed: the user's settings (link, title, category, refresh interval,
 * removal age) plus the last downloaded channel data and its item set. An SRssRootDownloader
 * fetches the feed. Its status and content events are posted through MessageQueuePoster rather
 * than handled in place, and the posted merge replaces the channel data, merges items by guid into
 * an RssItemSet, writes an XML cache file named after the id and starts a favicon download. Item
 * changes only set a dirty flag, and a later PeriodicTask writes the cache. The settings are
 * persisted separately through ReadHeader and WriteHeader.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Globalization;

using UtilityLibrary;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Bundle of user settings, copied in and out through RssChannel.UdfData.
	/// </summary>
	public struct RssChannelData
	{
		public string Link;
		public string Title;
		public int CategoryId;
		public int RefreshIntervalMins;
		public int RemoveAfterDays;
		/// <summary>
		/// Empty link and title, category 0, refresh every 60 minutes and removal after 60 days.
		/// </summary>
		public static RssChannelData GetDefault()
		{
			return new RssChannelData()
			{
				Link = "",
				Title = "",
				CategoryId = 0,
				RefreshIntervalMins = 60,
				RemoveAfterDays = 60
			};
		}
	};

	public class RssChannel : IRssObject, IDisposable
	{
		public delegate void ChangedDelegate(RssChannel source);

		private RssManager myParent;
		private int myId;
		private string myLink;
		private int myRefreshIntervalMins = 60;

		private SRssRootDownloader myDownloader;

		// User defined fields
		private string myUdfTitle;
		private int myUdfCategoryId;
		private int myUdfRemoveAfterDays = 100;

		private SRssChannel myData;
		private RssItemSet myItems;

		/// <summary>
		/// The id is set before ReadCache because the cache file name comes from it. The downloader
		/// is created last, from the loaded link.
		/// </summary>
		public RssChannel(RssManager parent, int id, string link, bool refreshNow)
		{
			myParent = parent;
			myId = id;
			myLink = link;
			ReadCache();
			initDownloader(refreshNow);
		}

		/// <summary>
		/// myParent must be set first, because ReadHeader may resolve a category name through the
		/// parent's category set.
		/// </summary>
		public RssChannel(RssManager parent, EasyXmlReader rd, bool refreshNow)
		{
			myParent = parent;
			ReadHeader(rd);
			ReadCache();
			initDownloader(refreshNow);
		}

		/// <summary>
		/// Setting Link through UdfData drops any cache file for this id and starts a downloader.
		/// initDownloader below disposes that downloader and creates another.
		/// </summary>
		public RssChannel(RssManager parent, int id, RssChannelData udfData, bool refreshNow)
		{
			myParent = parent;
			myId = id;
			UdfData = udfData;
			initDownloader(refreshNow);
		}

		public void Dispose()
		{
			setImage(null);
			deinitImageDownloader();
			deinitDownloader();
		}

		public void Refresh()
		{
			myDownloader.Refresh();
		}

		/// <summary>
		/// The getter returns a snapshot. The setter holds back Changed while it assigns each
		/// property, then raises it once at the end.
		/// </summary>
		public RssChannelData UdfData
		{
			get
			{
				return new RssChannelData()
				{
					Link = Link,
					Title = UdfTitle,
					CategoryId = UdfCategoryId,
					RefreshIntervalMins = RefreshIntervalMins,
					RemoveAfterDays = UdfRemoveAfterDays
				};
			}

			set
			{
				blockChanged();
				Link = value.Link;
				UdfTitle = value.Title;
				UdfCategoryId = value.CategoryId;
				RefreshIntervalMins = value.RefreshIntervalMins;
				UdfRemoveAfterDays = value.RemoveAfterDays;
				unblockChanged(true);
			}
		}

		/// <summary>
		/// Gives an empty array rather than null when nothing has been downloaded or cached yet.
		/// </summary>
		public RssItem[] Items
		{
			get
			{
				if (myItems == null)
					return new RssItem[] { };
				return myItems.AsArray;
			}
		}

		#region Downloader management

		/// <summary>
		/// The old downloader is unhooked and disposed first, so only one downloader feeds this
		/// channel. The interval is taken from RefreshIntervalMins at this moment.
		/// </summary>
		private void initDownloader(bool refreshNow)
		{
			deinitDownloader();
			myDownloader = new SRssRootDownloader(Link, RefreshIntervalMins, false);
			myDownloader.StatusChanged += new EventHandler(myDownloader_StatusChanged);
			myDownloader.ContentChanged += new EventHandler(myDownloader_ContentChanged);
			if (refreshNow)
				myDownloader.Refresh();
		}

		private void deinitDownloader()
		{
			if (myDownloader != null)
			{
				myDownloader.StatusChanged -= new EventHandler(myDownloader_StatusChanged);
				myDownloader.ContentChanged -= new EventHandler(myDownloader_ContentChanged);
				myDownloader.Dispose();
				myDownloader = null;
			}
		}

		/// <summary>
		/// A status change only needs a Changed event. It is posted rather than raised directly.
		/// </summary>
		private void myDownloader_StatusChanged(object sender, EventArgs e)
		{
			DalleZo.Utility.MessageQueuePoster.Post(new VoidFunction(this.fireChanged));
		}

		/// <summary>
		/// Content is read when the event fires and passed along with the posted call. A null root
		/// is ignored.
		/// </summary>
		private void myDownloader_ContentChanged(object sender, EventArgs e)
		{
			SRssRoot root = myDownloader.Content;
			if (root != null)
				DalleZo.Utility.MessageQueuePoster.Post(new VoidFunctionObjectParam(this.objMerge), new object[] { root });
		}

		private void objMerge(object rssRoot)
		{
			Merge(rssRoot as SRssRoot);
		}

		/// <summary>
		/// rssRoot must not be null. When items already exist, only items with new guids are added,
		/// so read and flag state on known items is kept.
		/// </summary>
		private void Merge(SRssRoot rssRoot)
		{
			myData = rssRoot.channel;
			if (myItems == null)
			{
				myItems = new RssItemSet(this, myData.items);
				myItems.Changed += new RssItemSet.ChangedDelegate(myItems_Changed);
			}
			else
				myItems.Merge(this, myData.items);
			// Once its entries are held in myItems, the raw item list is emptied. From then on
			// myItems alone holds the channel's items.
			myData.items.Clear();

			// The cache is written at once on each merge, and the favicon download is restarted
			// from the new channel link.
			WriteCache();
			initImageDownloader();
			fireChanged();
		}

		#endregion

		#region Persistence management

		/// <summary>
		/// The id is read first, because it also names the cache file. A "category" node, matched
		/// by name, takes precedence over "categoryId". An unknown name resolves to 0.
		/// </summary>
		public void ReadHeader(EasyXmlReader rd)
		{
			strId = rd.ReadAttribute("id");
			myLink = rd.ReadNode("link");
			strRefreshIntervalMins = rd.SafeReadNode("refreshMins", "0");
			UdfTitle = rd.SafeReadNode("title", null);
			if (rd.ContainsNode("category"))
				UdfCategoryName = rd.SafeReadNode("category", null);
			else
				UdfCategoryId = rd.SafeReadIntNode("categoryId", 0);
			// Numeric nodes go through int.Parse, so a non-numeric value throws.
			strUdfRemoveAfterDays = rd.SafeReadNode("removeAfterDays", "100");
		}

		public void WriteHeader(EasyXmlWriter wr)
		{
			// The category is always written by id, so the name form is only ever read.
			wr.SetAttribute("id", strId);
			wr.AddNode("link", Link);
			wr.AddNode("refreshMins", strRefreshIntervalMins);
			wr.AddNodeIfNotEmpty("title", UdfTitle);
			wr.AddNode("categoryId", UdfCategoryId);
			wr.AddNode("removeAfterDays", strUdfRemoveAfterDays);
		}

		/// <summary>
		/// Returns false, with no data and no items, when the cache file is missing or has no
		/// "channel" node. The old item set is unhooked first so its events no longer reach this
		/// channel.
		/// </summary>
		public bool ReadCache()
		{
			myData = null;
			// Dispose the current items
			if (myItems != null)
			{
				myItems.Changed -= new RssItemSet.ChangedDelegate(myItems_Changed);
				myItems = null;
			}
			myItems = null;

			string xml = RssFolder.Load(cacheFileName);
			if (xml == null)
				return false;
			EasyXmlReader rd = EasyXmlReader.FromXml(xml);
			// Read
			if (!rd.BeginReadNode("channel"))
				return false;	// Error
			myData = new SRssChannel(rd, false);
			myItems = new RssItemSet(this, rd);
			myItems.Changed += new RssItemSet.ChangedDelegate(myItems_Changed);
			return true;
		}

		public void WriteCache()
		{
			EasyXmlWriter wr = new EasyXmlWriter();
			wr.Encoding = Encoding;
			if (myData != null)
			{
				// Writes the same "channel" layout that ReadCache expects: channel data followed
				// by the items.
				using (wr.AutoWriteNode("channel"))
				{
					myData.Write(wr, false);
					if (myItems != null)
						myItems.Write(wr);
				}
				RssFolder.Save(wr.Xml, cacheFileName);
			}
			else
				RssFolder.Drop(cacheFileName);
		}
		#endregion

		public int Id
		{
			get
			{
				return myId;
			}
		}

		/// <summary>
		/// Id as invariant-culture text, used in XML and in the cache file name.
		/// </summary>
		private string strId
		{
			get
			{
				return myId.ToString(CultureInfo.InvariantCulture);
			}

			set
			{
				myId = int.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// For example, id 7 gives "7.xml".
		/// </summary>
		private string cacheFileName
		{
			get
			{
				return strId + ".xml";
			}
		}

		public string Link
		{
			get
			{
				return myLink;
			}

			// A new link makes the old cache meaningless. The cache is dropped, and the ReadCache
			// that follows finds no file and clears data and items. The dirty flag is reset so no
			// pending write stores stale items, and a fresh download starts at once.
			set
			{
				if (myLink == value)
					return;
				myLink = value;
				RssFolder.Drop(cacheFileName);
				ReadCache();
				myShouldWriteCache = false;
				initDownloader(true);
				fireChanged();
			}
		}

		public int RefreshIntervalMins
		{
			get
			{
				return myRefreshIntervalMins;
			}

			// The downloader gets the interval only when initDownloader runs, so changing it here
			// does not affect a downloader that already exists.
			set
			{
				if (myRefreshIntervalMins == value)
					return;
				myRefreshIntervalMins = value;
				fireChanged();
			}
		}

		private string strRefreshIntervalMins
		{
			get
			{
				return RefreshIntervalMins.ToString(CultureInfo.InvariantCulture);
			}

			set
			{
				RefreshIntervalMins = int.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		public string UdfTitle
		{
			get
			{
				return myUdfTitle;
			}

			set
			{
				if (myUdfTitle == value)
					return;
				myUdfTitle = value;
				fireChanged();
			}
		}

		public int UdfCategoryId
		{
			get
			{
				return myUdfCategoryId;
			}

			set
			{
				if (myUdfCategoryId == value)
					return;
				myUdfCategoryId = value;
				fireChanged();
			}
		}

		/// <summary>
		/// Resolves through the parent's category set, so pseudo-category names and ids resolve
		/// too. An unknown name stores 0.
		/// </summary>
		public string UdfCategoryName
		{
			get
			{
				RssCategory cat = myParent.Categories[UdfCategoryId];
				return cat == null ? null : cat.Name;
			}

			set
			{
				RssCategory cat = myParent.Categories[value];
				UdfCategoryId = cat != null ? cat.Id : 0;
			}
		}

		public int UdfRemoveAfterDays
		{
			get
			{
				return myUdfRemoveAfterDays;
			}
			set
			{
				if (myUdfRemoveAfterDays == value)
					return;
				myUdfRemoveAfterDays = value;
				fireChanged();
			}
		}

		private string strUdfRemoveAfterDays
		{
			get
			{
				return UdfRemoveAfterDays.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				UdfRemoveAfterDays = int.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Prefers the user's title, then the feed's own title, then the link.
		/// </summary>
		public string GetDisplayTitle()
		{
			if (UdfTitle != null && UdfTitle.Length > 0)
				return UdfTitle;
			if (myData != null && myData.title != null && myData.title.Length > 0)
				return myData.title;
			return Link;
		}

		#region Image and generic public event
		public event ChangedDelegate Changed;
		/// <summary>
		/// Suppressed while blockChanged calls outnumber unblockChanged calls.
		/// </summary>
		private void fireChanged()
		{
			if (Changed != null && myChangedBlockedCnt <= 0)
				Changed(this);
		}

		int myChangedBlockedCnt;
		private void blockChanged()
		{
			myChangedBlockedCnt++;
		}

		private void unblockChanged(bool fire)
		{
			myChangedBlockedCnt--;
			if (fire)
				fireChanged();
		}

		public event ChangedDelegate ImageChanged;
		Image myImage;
		/// <summary>
		/// Reads straight from the favicon downloader. The result is null when no favicon URL could
		/// be built.
		/// </summary>
		public Image Image
		{
			get
			{
				if (myImageDownloader == null)
					return null;
				return myImageDownloader.Image;
			}
		}

		/// <summary>
		/// Disposes the previously held image before keeping the new one.
		/// </summary>
		private void setImage(Image img)
		{
			if (myImage != null)
			{
				myImage.Dispose();
				myImage = null;
			}
			myImage = img;
		}

		private void fireImageChanged()
		{
			if (ImageChanged != null)
				ImageChanged(this);
		}

		private string imageUrl
		{
			get
			{
				if (myData != null && myData.image != null)
					return myData.image.url;
				return null;
			}
		}


		/// <summary>
		/// Only http links give a URL. Other schemes, and a link that Uri cannot parse (the
		/// exception is caught), give null.
		/// </summary>
		private string faviconUrl
		{
			get
			{
				if (myData != null && myData.link!=null)
				{
					// Typically for a link: "http://www.mylink.example/index.html"
					// the faviconUrl will be "http://www.mylink.example/favicon.ico
					try
					{
						Uri channelLink = new Uri(myData.link);
						if (channelLink == null)
							return null;
						if (channelLink.Scheme.ToLower() != "http")
							return null;
						UriBuilder favIconURIBuilder = new UriBuilder("http", channelLink.Authority);
						favIconURIBuilder.Path = "favicon.ico";
						Uri favIconUri = favIconURIBuilder.Uri;
						return favIconUri.AbsoluteUri;
					}
					catch
					{
					}
				}
				return null;
			}
		}

		private void deinitImageDownloader()
		{
			if (myImageDownloader != null)
			{
				myImageDownloader.Changed -= new ImageDownloader.ChangedDelegate(myImageDownloader_Changed);
				myImageDownloader.Dispose();
				myImageDownloader = null;
			}
		}

		/// <summary>
		/// When no favicon URL exists, no downloader is created and Image stays null.
		/// </summary>
		private void initImageDownloader()
		{
			deinitImageDownloader();
			if (faviconUrl != null)
			{
				myImageDownloader = new ImageDownloader(faviconUrl);
				myImageDownloader.Changed += new ImageDownloader.ChangedDelegate(myImageDownloader_Changed);
			}
		}

		/// <summary>
		/// Copies the downloaded image into myImage and then raises ImageChanged.
		/// </summary>
		private void myImageDownloader_Changed(ImageDownloader source)
		{
			Image img = myImageDownloader != null ? myImageDownloader.Image : null;
			setImage(img);
			fireImageChanged();
		}

		/// <summary>
		/// Item changes such as read or flag are not written at once. They only mark the cache
		/// dirty.
		/// </summary>
		private void myItems_Changed(RssItemSet source)
		{
			myShouldWriteCache = true;
		}

		/// <summary>
		/// Writes the cache at most once per call, and only when items changed since the last
		/// write.
		/// </summary>
		internal void PeriodicTask()
		{
			if (myShouldWriteCache)
			{
				WriteCache();
				myShouldWriteCache = false;
			}
		}

		private ImageDownloader myImageDownloader;
		private bool myShouldWriteCache;
		#endregion

		/// <summary>
		/// Needs downloaded or cached channel data. RssItem.Encoding delegates here.
		/// </summary>
		public string Encoding
		{
			get
			{
				return myData.encoding;
			}
		}
	}
}
