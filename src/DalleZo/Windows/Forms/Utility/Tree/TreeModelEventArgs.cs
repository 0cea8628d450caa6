using System;

namespace DalleZo.Windows.Forms.Utility.Tree
{
    /// <summary>
    /// Contains event information about changes in a tree model.
    /// </summary>
    public class TreePathEventArgs : EventArgs
    {
        private TreePath _path;

        /// <summary>
        /// Gets the tree path of items where the change occurred.
        /// </summary>
        public TreePath Path
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// With no path given, an empty TreePath is used, so Path is never null.
        /// </summary>
        public TreePathEventArgs()
        {
            _path = new TreePath();
        }

        public TreePathEventArgs(TreePath path)
        {
            if (path == null)
                throw new ArgumentNullException();

            _path = path;
        }
    }

    /// <summary>
    /// Contains event information about changes in a tree model.
    /// </summary>
    public class TreeModelEventArgs : TreePathEventArgs
    {
        /// <summary>
        /// The children must not be null. Indices may be null, and when given, each entry matches
        /// the element at the same position in children.
        /// </summary>
        private object[] _children;
        private int[] _indices;

        /// <summary>
        /// Gets the items that were changed, inserted or removed.
        /// </summary>
        public object[] Children
        {
            get
            {
                return _children;
            }
        }

        /// <summary>
        /// Gets the indices of the items that were changed, inserted or removed.
        /// </summary>
        /// <remarks>
        /// Indices can be null when the event is a structure-changed event. If this is the case,
        /// the children affected by the event are the ones pointed by the TreePath.
        /// </remarks>
        public int[] Indices
        {
            get
            {
                return _indices;
            }
        }

        /// <summary>
        /// Creates a new TreeModelEventArgs.
        /// </summary>
        /// <remarks>
        /// This constructor is used for the StructureChanged event where instead of sending
        /// the indices of the affected children, the complete TreePath to the root
        /// must be sent. This means that all child nodes will be invalidated.
        /// </remarks>
        public TreeModelEventArgs(TreePath parent, object[] children)
            : this(parent, null, children)
        {
        }

        /// <summary>
        /// Creates a new TreeModelEventArgs.
        /// </summary>
        public TreeModelEventArgs(TreePath parent, int[] indices, object[] children) : base(parent)
        {
            if (children == null)
                throw new ArgumentNullException();

            // Only the lengths are checked. The index values are not checked against the parent.
            if (indices != null && indices.Length != children.Length)
                throw new ArgumentException("indices and children arrays must have the same length");

            _indices = indices;
            _children = children;
        }
    }
}
