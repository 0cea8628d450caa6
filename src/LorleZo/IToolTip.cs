using System;

namespace LorleZo {
	/// <summary>
	/// Kê khai khả năng hiển thị ToolTip Text của ToolbarItem
	/// </summary>
	public interface IToolTip
	{
		/// <summary>
		/// The tooltip text of the item. Listeners are told of changes through ToolTipChanged.
		/// </summary>
		string ToolTip {get;}
		event EventHandler ToolTipChanged;
	}
}
