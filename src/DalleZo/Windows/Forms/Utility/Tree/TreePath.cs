using System;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// The chain of model objects from the top level of a tree model down to one node; an empty
	/// path stands for the model's root.
	/// </summary>
	public class TreePath
	{
		private readonly object[] _path;

		public TreePath()
		{
			_path = new object[0];
		}

		public TreePath(object[] path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			_path = path;
		}

		/// <summary>
		/// The objects from the top level down to the node, the node last.
		/// </summary>
		public object[] FullPath
		{
			get { return _path; }
		}

		/// <summary>
		/// The node the path leads to, or null for the root.
		/// </summary>
		public object LastNode
		{
			get { return (_path.Length > 0) ? _path[_path.Length - 1] : null; }
		}

		public bool IsEmpty()
		{
			return _path.Length == 0;
		}
	}
}
