using System.Windows.Forms;
using DalleZo.Avalanche.News;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// A theme of the collection was added, changed, deleted or made the default.
	/// </summary>
	public delegate void FpThemeDelegate(FpThemeRecordCollection source, string themeName);

	/// <summary>
	/// The first story of a requested fixed page has arrived.
	/// </summary>
	public delegate void StoryArrived(NewsStory story);

	/// <summary>
	/// A message about fetching a fixed page, shown in place of the page.
	/// </summary>
	public delegate void CollectionRetrievalMessage(string message);

	/// <summary>
	/// A page link was followed; an empty service means the current one.
	/// </summary>
	public delegate void LinkToPageType(uint pageID, string service);

	/// <summary>
	/// A link to outside the fixed pages was followed.
	/// </summary>
	public delegate void LinkRequested(string link);

	/// <summary>
	/// A letter or digit was typed on the page.
	/// </summary>
	public delegate void AlNumPressedType(char chr);

	/// <summary>
	/// Supplies the items of the page's context menu.
	/// </summary>
	public delegate MenuItem[] PopupMenuItemsDelegateType();
}
