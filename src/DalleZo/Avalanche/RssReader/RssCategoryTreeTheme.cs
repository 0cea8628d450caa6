/*
 * Holds the font and the two colour pairs used by the category tree, one for category rows and one
 * for feed rows. It can copy, clone and save them. Each record is created once with the object and
 * never replaced. Constructors, Assign, Read and SetDefaults only fill the existing records, so
 * the property getters always hand out the same owned instances.
 */
using ve = DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Summary description for RssCategoryTreeTheme.
	/// </summary>
	public class RssCategoryTreeTheme : ve.IEasyXmlTarget
	{
		private RssFontRecord myFont = new RssFontRecord();
		private RssColorPairRecord myCategoryColorPair = new RssColorPairRecord();
		private RssColorPairRecord myFeedColorPair = new RssColorPairRecord();
		#region Constructors
		public RssCategoryTreeTheme()
		{
			SetDefaults();
		}
		/// <summary>
		/// Unlike the parameterless constructor, this one skips SetDefaults. The records start
		/// freshly constructed, and Read then fills them from the reader.
		/// </summary>
		public RssCategoryTreeTheme(ve.EasyXmlReader rd)
		{
			Read(rd);
		}
		public RssCategoryTreeTheme(RssCategoryTreeTheme other)
		{
			Assign(other);
		}
		#endregion
	
		#region Assignment and Cloning
		public void Assign(RssCategoryTreeTheme other)
		{
			myFont.Assign(other.myFont);
			myCategoryColorPair.Assign(other.myCategoryColorPair);
			myFeedColorPair.Assign(other.myFeedColorPair);
		}

		public RssCategoryTreeTheme Clone()
		{
			return new RssCategoryTreeTheme(this);
		}
		#endregion
	
		#region Read/Write to Xml
		public void Write(ve.EasyXmlWriter wr)
		{
			wr.EasyWriteNode("font", myFont);
			wr.EasyWriteNode("category", myCategoryColorPair);
			wr.EasyWriteNode("feed", myFeedColorPair);
		}
		/// <summary>
		/// Uses the same node names as Write: font, category and feed.
		/// </summary>
		public void Read(ve.EasyXmlReader rd)
		{
			rd.EasyReadNode("font", myFont);
			rd.EasyReadNode("category", myCategoryColorPair);
			rd.EasyReadNode("feed", myFeedColorPair);
		}
		#endregion

		#region Properties
		public RssFontRecord Font { get { return myFont; } }
		public RssColorPairRecord CategoryItem { get { return myCategoryColorPair; } }
		public RssColorPairRecord FeedItem { get { return myFeedColorPair; } }
		#endregion

		private void SetDefaults()
		{
			myFont.Assign(RssFontRecord.DefaultControl);
			myCategoryColorPair.Assign(RssColorPairRecord.DefaultControl);
			myFeedColorPair.Assign(RssColorPairRecord.DefaultControl);
		}
	}
}
