using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility
{
	/// <summary>
	/// A tree view whose nodes are painted by its owner, through the PaintTreeNode event or an
	/// override of OnPaintTreeNode.
	/// </summary>
	public class TreeViewEx : TreeView
	{
		public TreeViewEx()
		{
			DrawMode = TreeViewDrawMode.OwnerDrawText;
		}

		public event PaintTreeNodeDelegate PaintTreeNode;

		protected override void OnDrawNode(DrawTreeNodeEventArgs e)
		{
			base.OnDrawNode(e);
			if (e.Node == null || e.Bounds.IsEmpty)
			{
				return;
			}
			bool hasFocus = (e.State & TreeNodeStates.Focused) != 0;
			OnPaintTreeNode(e.Node, e.Graphics, hasFocus);
		}

		protected virtual void OnPaintTreeNode(TreeNode tNode, System.Drawing.Graphics g, bool hasFocus)
		{
			if (PaintTreeNode != null)
			{
				PaintTreeNode(tNode, g, hasFocus);
			}
		}
	}
}
