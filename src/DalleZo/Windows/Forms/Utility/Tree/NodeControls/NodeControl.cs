using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility.Tree.NodeControls
{
	/// <summary>
	/// Draws one part of every row of a TreeViewAdv, in the column given by its index, and reacts
	/// to clicks on it.
	/// </summary>
	public abstract class NodeControl : Component
	{
		private TreeViewAdv _parent;
		private int _column;

		[Browsable(false)]
		public TreeViewAdv Parent
		{
			get { return _parent; }
			internal set { _parent = value; }
		}

		/// <summary>
		/// The index of the column the control draws in, when the tree uses columns.
		/// </summary>
		[DefaultValue(0)]
		public int Column
		{
			get { return _column; }
			set
			{
				_column = value;
				if (_parent != null)
					_parent.FullUpdate();
			}
		}

		public abstract Size MeasureSize(TreeNodeAdv node);

		public abstract void Draw(TreeNodeAdv node, DrawContext context);

		/// <summary>
		/// A mouse press on the control's part of the node's row, in coordinates of that part.
		/// </summary>
		public virtual void MouseDown(TreeNodeAdv node, MouseEventArgs args)
		{
		}
	}
}
