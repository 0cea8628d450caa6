/*
 * Holds the state of one in-place edit in the tree: the node, the editor control, the owning node
 * control and the editor's rectangle.
 */
using System.Windows.Forms;
using System.Drawing;
using DalleZo.Windows.Forms.Utility.Tree.NodeControls;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// Being a struct, it is copied on assignment, so setting a property on a copy leaves the
	/// original unchanged.
	/// </summary>
	public struct EditorContext
	{
		private TreeNodeAdv _currentNode;
		private Control _editor;
		private NodeControl _owner;
		private Rectangle _bounds;

		public TreeNodeAdv CurrentNode
		{
			get { return _currentNode; }
			set { _currentNode = value; }
		}

		public Control Editor
		{
			get { return _editor; }
			set { _editor = value; }
		}

		public NodeControl Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		public Rectangle Bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}
	}
}
