/*
 * Event data naming the TreeColumn an event concerns. The column is fixed at construction and
 * read-only afterwards.
 */
using System;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	public class TreeColumnEventArgs : EventArgs
	{
		private TreeColumn _column;
		public TreeColumn Column
		{
			get { return _column; }
		}

		public TreeColumnEventArgs(TreeColumn column)
		{
			_column = column;
		}
	}
}
