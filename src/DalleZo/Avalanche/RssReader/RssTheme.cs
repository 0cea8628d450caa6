/*
 * Groups the category tree, item list and item preview themes into one theme that can be copied,
 * cloned and saved as three named XML nodes. Each sub-theme is created with defaults by its field
 * initializer and never replaced. Assign and Read only fill those objects, so the properties
 * always return the same instances.
 */
using vp = DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Summary description for RssTheme.
	/// </summary>
	public class RssTheme : vp.IEasyXmlTarget
	{
		private RssCategoryTreeTheme myCategoryTree = new RssCategoryTreeTheme();
		private RssItemListTheme myItemList = new RssItemListTheme();
		private RssItemPreviewTheme myItemPreview = new RssItemPreviewTheme();
		#region Constructors
		public RssTheme()
		{
		}
		/// <summary>
		/// The sub-themes already hold their defaults from the field initializers before Read runs.
		/// </summary>
		public RssTheme(vp.EasyXmlReader rd)
		{
			Read(rd);
		}
		public RssTheme(RssTheme other)
		{
			Assign(other);
		}
	
		#endregion

		public RssTheme Clone()
		{
			return new RssTheme(this);
		}
		public void Assign(RssTheme other)
		{
			myCategoryTree.Assign(other.myCategoryTree);
			myItemList.Assign(other.myItemList);
			myItemPreview.Assign(other.myItemPreview);
		}
		public void Write(vp.EasyXmlWriter wr)
		{
			wr.EasyWriteNode("categoryTree", myCategoryTree);
			wr.EasyWriteNode("itemList", myItemList);
			wr.EasyWriteNode("itemPreview", myItemPreview);
		}
		public void Read(vp.EasyXmlReader rd)
		{
			rd.EasyReadNode("categoryTree", myCategoryTree);
			rd.EasyReadNode("itemList", myItemList);
			rd.EasyReadNode("itemPreview", myItemPreview);
		}
		public RssCategoryTreeTheme CategoryTree { get { return myCategoryTree; } }
		public RssItemListTheme ItemList { get { return myItemList; } }
		public RssItemPreviewTheme ItemPreview { get { return myItemPreview; } }

	}
}
