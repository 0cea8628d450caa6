using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// One way of starting a new window of a template, offered as a menu entry under the
	/// template's "new window" item.
	/// </summary>
	public interface IStartupOption
	{
		string Text { get; }

		Shortcut Shortcut { get; }

		/// <summary>
		/// False for an entry that only groups others, such as a category.
		/// </summary>
		bool IsSelectable { get; }
	}
}
