using System.Collections.ObjectModel;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// A node of a TreeModel. Derived nodes carry the data that the tree's node controls show
	/// through their bound properties. Adding or removing children tells the model, which tells
	/// the trees that show it.
	/// </summary>
	public class Node
	{
		private readonly NodeCollection _nodes;
		private Node _parent;
		private TreeModel _model;

		public Node()
		{
			_nodes = new NodeCollection(this);
		}

		public Node Parent
		{
			get { return _parent; }
		}

		public Collection<Node> Nodes
		{
			get { return _nodes; }
		}

		/// <summary>
		/// The model the node belongs to, found through its root; null while it is not in one.
		/// </summary>
		public TreeModel Model
		{
			get
			{
				Node node = this;
				while (node._parent != null)
					node = node._parent;
				return node._model;
			}
		}

		internal void SetModel(TreeModel model)
		{
			_model = model;
		}

		public virtual bool IsLeaf
		{
			get { return _nodes.Count == 0; }
		}

		private class NodeCollection : Collection<Node>
		{
			private readonly Node _owner;

			public NodeCollection(Node owner)
			{
				_owner = owner;
			}

			protected override void InsertItem(int index, Node item)
			{
				if (item._parent != null && item._parent != _owner)
					item._parent.Nodes.Remove(item);
				item._parent = _owner;
				base.InsertItem(index, item);
				TreeModel model = _owner.Model;
				if (model != null)
					model.OnNodeInserted(_owner, index, item);
			}

			protected override void RemoveItem(int index)
			{
				Node item = this[index];
				base.RemoveItem(index);
				item._parent = null;
				TreeModel model = _owner.Model;
				if (model != null)
					model.OnNodeRemoved(_owner, index, item);
			}

			protected override void SetItem(int index, Node item)
			{
				RemoveItem(index);
				InsertItem(index, item);
			}

			protected override void ClearItems()
			{
				foreach (Node item in this)
					item._parent = null;
				base.ClearItems();
				TreeModel model = _owner.Model;
				if (model != null)
					model.OnStructureChanged(_owner);
			}
		}
	}
}
