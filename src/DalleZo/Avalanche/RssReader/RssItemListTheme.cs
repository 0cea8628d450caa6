/*
 * Holds the font and the colour pairs for unread, read and flagged rows of the item list, and can
 * copy, clone and save them as named nodes. The records are created with the object and only ever
 * filled in place, so the getters return the same owned instances. RssItemListCellKitFactory reads
 * these records when it builds its cell kits.
 */
using ve = DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Summary description for RssItemListTheme.
	/// </summary>
	public class RssItemListTheme : ve.IEasyXmlTarget
	{
		private RssFontRecord myFont = new RssFontRecord();
		private RssColorPairRecord myUnreadColorPair = new RssColorPairRecord();
		private RssColorPairRecord myReadColorPair = new RssColorPairRecord();
		private RssColorPairRecord myFlaggedColorPair = new RssColorPairRecord();
		#region Constructors
		public RssItemListTheme()
		{
			SetDefaults();
		}
		/// <summary>
		/// Skips SetDefaults. The records start freshly constructed, and Read then fills them.
		/// </summary>
		public RssItemListTheme(ve.EasyXmlReader rd)
		{
			Read(rd);
		}
		public RssItemListTheme(RssItemListTheme other)
		{
			Assign(other);
		}
		#endregion
	
		#region Assignment and Cloning
		/// <summary>
		/// Copies into this theme's own records through their Assign, leaving the field references
		/// unchanged.
		/// </summary>
		public void Assign(RssItemListTheme other)
		{
			myFont.Assign(other.myFont);
			myUnreadColorPair.Assign(other.myUnreadColorPair);
			myReadColorPair.Assign(other.myReadColorPair);
			myFlaggedColorPair.Assign(other.myFlaggedColorPair);
		}

		public RssItemListTheme Clone()
		{
			return new RssItemListTheme(this);
		}
		#endregion
	
		#region Read/Write to Xml
		public void Write(ve.EasyXmlWriter wr)
		{
			wr.EasyWriteNode("font", myFont);
			wr.EasyWriteNode("unread", myUnreadColorPair);
			wr.EasyWriteNode("read", myReadColorPair);
			wr.EasyWriteNode("flagged", myFlaggedColorPair);
		}
		public void Read(ve.EasyXmlReader rd)
		{
			rd.EasyReadNode("font", myFont);
			rd.EasyReadNode("unread", myUnreadColorPair);
			rd.EasyReadNode("read", myReadColorPair);
			rd.EasyReadNode("flagged", myFlaggedColorPair);
		}
		#endregion

		#region Properties
		public RssFontRecord Font { get { return myFont; } }
		public RssColorPairRecord UnreadItem { get { return myUnreadColorPair; } }
		public RssColorPairRecord ReadItem { get { return myReadColorPair; } }
		public RssColorPairRecord FlaggedItem { get { return myFlaggedColorPair; } }
		#endregion

		/// <summary>
		/// Every slot, including flagged, starts from the same DefaultControl pair.
		/// </summary>
		private void SetDefaults()
		{
			myFont.Assign(RssFontRecord.DefaultControl);
			myUnreadColorPair.Assign(RssColorPairRecord.DefaultControl);
			myReadColorPair.Assign(RssColorPairRecord.DefaultControl);
			myFlaggedColorPair.Assign(RssColorPairRecord.DefaultControl);
		}
	}
}
