using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// A tree model made of Node objects under one invisible root; its top-level nodes are the
	/// root's children.
	/// </summary>
	public class TreeModel : ITreeModel
	{
		private readonly Node _root;

		public TreeModel()
		{
			_root = new Node();
			_root.SetModel(this);
		}

		public Node Root
		{
			get { return _root; }
		}

		/// <summary>
		/// The top-level nodes.
		/// </summary>
		public Collection<Node> Nodes
		{
			get { return _root.Nodes; }
		}

		/// <summary>
		/// The path from the top level down to the node; empty for the root or a node of another
		/// model.
		/// </summary>
		public TreePath GetPath(Node node)
		{
			if (node == _root || node == null || node.Model != this)
				return new TreePath();
			List<object> list = new List<object>();
			while (node != _root)
			{
				list.Insert(0, node);
				node = node.Parent;
			}
			return new TreePath(list.ToArray());
		}

		private Node FindNode(TreePath path)
		{
			if (path == null || path.IsEmpty())
				return _root;
			Node node = path.LastNode as Node;
			return (node != null && node.Model == this) ? node : null;
		}

		#region ITreeModel Members

		public IEnumerable GetChildren(TreePath treePath)
		{
			Node node = FindNode(treePath);
			if (node != null)
				return node.Nodes;
			return new Node[0];
		}

		public bool IsLeaf(TreePath treePath)
		{
			Node node = FindNode(treePath);
			if (node == null)
				throw new ArgumentException("treePath");
			return node.IsLeaf;
		}

		public event EventHandler<TreeModelEventArgs> NodesInserted;

		public event EventHandler<TreeModelEventArgs> NodesRemoved;

		public event EventHandler<TreePathEventArgs> StructureChanged;

		#endregion

		internal void OnNodeInserted(Node parent, int index, Node node)
		{
			if (NodesInserted != null)
				NodesInserted(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}

		internal void OnNodeRemoved(Node parent, int index, Node node)
		{
			if (NodesRemoved != null)
				NodesRemoved(this, new TreeModelEventArgs(GetPath(parent), new int[] { index }, new object[] { node }));
		}

		internal void OnStructureChanged(Node node)
		{
			if (StructureChanged != null)
				StructureChanged(this, new TreePathEventArgs(GetPath(node)));
		}
	}
}
