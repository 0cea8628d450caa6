using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A tree view that marks nodes with children by a triangle, pointing right when the node is
	/// collapsed and down when it is expanded, in place of the plus and minus boxes.
	/// </summary>
	public class TriangleTreeView : TreeView
	{
		public TriangleTreeView()
		{
			ShowPlusMinus = false;
			DrawMode = TreeViewDrawMode.OwnerDrawText;
		}

		protected override void OnDrawNode(DrawTreeNodeEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawNode(e);
			if (e.Node.Nodes.Count == 0 || e.Bounds.IsEmpty)
			{
				return;
			}
			int size = e.Bounds.Height / 3;
			int x = e.Bounds.Left - size - 4;
			int y = e.Bounds.Top + (e.Bounds.Height - size) / 2;
			Point[] triangle = e.Node.IsExpanded
				? new Point[] { new Point(x, y), new Point(x + size, y), new Point(x + size / 2, y + size) }
				: new Point[] { new Point(x, y), new Point(x + size, y + size / 2), new Point(x, y + size) };
			e.Graphics.FillPolygon(SystemBrushes.ControlDarkDark, triangle);
		}

		protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseClick(e);
			// A click left of the text, where the triangle is drawn, opens or closes the node.
			if (e.Node.Nodes.Count > 0 && e.X < e.Node.Bounds.Left)
			{
				e.Node.Toggle();
			}
		}
	}
}
