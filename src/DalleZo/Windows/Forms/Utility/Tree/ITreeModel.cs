using System;
using System.Collections;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// What a TreeViewAdv shows: the children of each path, and the changes to them.
	/// </summary>
	public interface ITreeModel
	{
		IEnumerable GetChildren(TreePath treePath);

		bool IsLeaf(TreePath treePath);

		event EventHandler<TreeModelEventArgs> NodesInserted;

		event EventHandler<TreeModelEventArgs> NodesRemoved;

		event EventHandler<TreePathEventArgs> StructureChanged;
	}
}
