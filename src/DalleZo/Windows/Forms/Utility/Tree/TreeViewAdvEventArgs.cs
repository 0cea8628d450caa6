/*
 * Event data that carries one tree node, set at construction and read through Node.
 */
using System;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	public class TreeViewAdvEventArgs : EventArgs
	{
		private TreeNodeAdv _node;
		public TreeNodeAdv Node
		{
			get { return _node; }
		}

		public TreeViewAdvEventArgs(TreeNodeAdv node)
		{
			_node = node;
		}
	}

}
