using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// Paints one node of a TreeViewEx.
	/// </summary>
	public delegate void PaintTreeNodeDelegate(TreeNode tNode, Graphics g, bool hasFocus);
}
