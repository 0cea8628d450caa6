using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// A node as a TreeViewAdv shows it: the model object in Tag, its children as far as they have
	/// been read from the model, and its expansion and selection.
	/// </summary>
	public sealed class TreeNodeAdv
	{
		private readonly TreeViewAdv _tree;
		private readonly TreeNodeAdv _parent;
		private readonly object _tag;
		private readonly List<TreeNodeAdv> _children = new List<TreeNodeAdv>();
		private bool _isExpanded;
		private bool _isLeaf;

		internal TreeNodeAdv(TreeViewAdv tree, TreeNodeAdv parent, object tag)
		{
			_tree = tree;
			_parent = parent;
			_tag = tag;
		}

		public TreeViewAdv Tree
		{
			get { return _tree; }
		}

		public TreeNodeAdv Parent
		{
			get { return _parent; }
		}

		/// <summary>
		/// The model object the node shows; null for the invisible root.
		/// </summary>
		public object Tag
		{
			get { return _tag; }
		}

		public ReadOnlyCollection<TreeNodeAdv> Children
		{
			get { return _children.AsReadOnly(); }
		}

		internal List<TreeNodeAdv> ChildList
		{
			get { return _children; }
		}

		/// <summary>
		/// Top-level nodes are level 0.
		/// </summary>
		public int Level
		{
			get { return (_parent == null || _parent._parent == null) ? 0 : _parent.Level + 1; }
		}

		public bool IsLeaf
		{
			get { return _isLeaf; }
			internal set { _isLeaf = value; }
		}

		public bool CanExpand
		{
			get { return !_isLeaf && _children.Count > 0; }
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				if (value != _isExpanded)
				{
					_isExpanded = value;
					_tree.OnExpandedChanged(this);
				}
			}
		}

		internal void SetExpandedSilently(bool expanded)
		{
			_isExpanded = expanded;
		}

		public bool IsSelected
		{
			get { return _tree.IsNodeSelected(this); }
		}
	}
}
