/*
 * Wraps one downloaded SRssItem with per-user state (read and flagged) and a timestamp. It raises
 * Changed when that state changes, and RssItemSet relays the event to the channel. The timestamp
 * is computed from the item data when built from a download, or read back from the "TimeStamp"
 * node when built from the cache. The text accessors turn null fields into empty strings.
 * TimeStampComparer orders items newest first and breaks ties with the sort-order helper.
 */
using System;
using System.Collections;
using DalleZo.Utility;
namespace DalleZo.Avalanche.RssReader
{
	public class RssItem : IRssObject, IEasyXmlTarget
	{
		public delegate void ChangedDelegate(RssItem source);
		public event ChangedDelegate Changed;

		private SRssItem myData;
		private RssChannel myParent;
		private bool myRead;
		private bool myFlagged;
		private DateTime myTimeStamp;
		/// <summary>
		/// Position of the item in its source feed or cache, used only to break timestamp ties in
		/// CDateComparer.
		/// </summary>
		private int mySortOrderHelper;

		public RssItem(RssChannel parent, SRssItem data, int sortOrderHelper)
		{
			myParent = parent;
			myData = data;
			myTimeStamp = myData.calcTimeStamp();
			mySortOrderHelper = sortOrderHelper;
		}

		public RssItem(RssChannel parent, EasyXmlReader rd, int sortOrderHelper)
		{
			myParent = parent;
			Read(rd);
			mySortOrderHelper = sortOrderHelper;
		}

		/// <summary>
		/// The read and flag attributes are written only when true. An absent attribute reads back
		/// as false.
		/// </summary>
		public void Write(EasyXmlWriter wr)
		{
			myData.Write(wr);
			if (myRead)
				wr.SetAttribute("read", "true");
			if (myFlagged)
				wr.SetAttribute("flag", "true");
			wr.AddNode("TimeStamp", TimeStampStr);
		}

		/// <summary>
		/// Only the exact text "true" sets read or flagged.
		/// </summary>
		public void Read(EasyXmlReader rd)
		{
			myData = new SRssItem(rd);
			myRead = (rd.SafeReadAttribute("read", null) == "true");
			myFlagged = (rd.SafeReadAttribute("flag", null) == "true");
			TimeStampStr = rd.ReadNode("TimeStamp");
		}

		public RssChannel Parent
		{
			get
			{
				return myParent;
			}
		}

		public SRssItem Data
		{
			get
			{
				return myData;
			}
		}

		public bool IsRead
		{
			get
			{
				return myRead;
			}

			set
			{
				if (myRead == value)
					return;
				myRead = value;
				fireChanged();
			}
		}

		public bool IsFlagged
		{
			get
			{
				return myFlagged;
			}

			set
			{
				if (myFlagged == value)
					return;
				myFlagged = value;
				fireChanged();
			}
		}

		/// <summary>
		/// Key that RssItemSet uses to detect duplicates.
		/// </summary>
		public string Guid
		{
			get
			{
				return Data.guidExt;
			}
		}

		public DateTime PubDate
		{
			get
			{
				return myTimeStamp;
			}
		}

		/// <summary>
		/// Counts calendar days by comparing dates only. An item stamped yesterday at 23:59 is 1
		/// day old today. A future stamp gives a negative value.
		/// </summary>
		public int AgeInDays
		{
			get
			{
				return (DateTime.Today - myTimeStamp.Date).Days;
			}
		}

		private string TimeStampStr
		{
			get
			{
				return RssParser.ToInternalTimeStamp(myTimeStamp);
			}

			set
			{
				myTimeStamp = RssParser.ParseInternalTimeStamp(value);
			}
		}

		static string safeString(string s)
		{
			if (s == null)
				return "";
			else return s;
		}

		public string Title
		{
			get
			{
				return safeString(Data.title);
			}
		}

		public string Link
		{
			get
			{
				return safeString(Data.link);
			}
		}

		public string Description
		{
			get
			{
				return safeString(Data.description);
			}
		}

		public string Author
		{
			get
			{
				return safeString(Data.author);
			}
		}

		public string Category
		{
			get
			{
				return safeString(Data.category);
			}
		}

		public string Comments
		{
			get
			{
				return safeString(Data.comments);
			}
		}

		public string Encoding
		{
			get
			{
				return myParent.Encoding;
			}
		}

		public static readonly IComparer TimeStampComparer = new CDateComparer(true /*inverted*/);

		private class CDateComparer : IComparer
		{
			bool myIsInverted;
			public CDateComparer(bool inverted)
			{
				myIsInverted = inverted;
			}
			#region IComparer Members
			/// <summary>
			/// Both arguments must be RssItem. Inversion puts newer dates first. At equal dates,
			/// helpers 2 and 5 give ret = -3, which inverts to 3, so the item with helper 5 sorts
			/// first.
			/// </summary>
			public int Compare(object x, object y)
			{
				RssItem item1 = x as RssItem;
				RssItem item2 = y as RssItem;
				int ret = DateTime.Compare(item1.PubDate, item2.PubDate);
				if (ret == 0)
					ret = item1.mySortOrderHelper - item2.mySortOrderHelper;
				if (!myIsInverted)
					return ret;
				else
					return 0 - ret;
			}
			#endregion
		}
		/// <summary>
		/// While this count is above zero, fireChanged does nothing.
		/// </summary>
		int myChangedBlockedCnt;
		private void fireChanged()
		{
			if (Changed != null && myChangedBlockedCnt <= 0)
				Changed(this);
		}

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

	}
}
