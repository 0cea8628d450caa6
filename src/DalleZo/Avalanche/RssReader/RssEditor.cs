/*
 * Two enums: the kinds of table cell styling, and how an RSS item preview is chosen.
 */
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using System.Diagnostics.CodeAnalysis;

namespace DalleZo.Avalanche.RssReader
{
	public enum ECellType
	{
		/// <summary>
		/// NotSet is 0, so an unassigned ECellType field reads as NotSet.
		/// </summary>
		NotSet,
		Alternate,
		Default,
		Title,
		Header
	};

	public enum ERssItemPreview
	{
		Auto=0,
		Text=1,
		Link=2,
	};
}
