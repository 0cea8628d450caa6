/*
 * Paints per-node images in a tree. NodeIcon reads the node's bound value and, if it is an Image,
 * sizes and draws it. NodeStateIcon falls back to leaf, open-folder or closed-folder bitmaps when
 * no image is bound.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility.Tree.NodeControls
{
	/// <summary>
	/// Displays an image stored in the column property.
	/// </summary>
	public class NodeIcon : BindableControl
	{
		public override Size MeasureSize(TreeNodeAdv node)
		{
			Image image = GetIcon(node);
			if (image != null)
				return image.Size;
			else
				return Size.Empty;
		}

		public override void Draw(TreeNodeAdv node, DrawContext context)
		{
			Image image = GetIcon(node);
			if (image != null)
			{
				// Centres the image vertically in the cell: with a bounds height of 20 and an
				// image height of 16, it is drawn 2 pixels below the top.
				Point point = new Point(context.Bounds.X, context.Bounds.Y +
					(context.Bounds.Height - image.Height) / 2);
				context.Graphics.DrawImage(image, point);
			}
		}

		protected virtual Image GetIcon(TreeNodeAdv node)
		{
			return GetValue(node) as Image;
		}
	}

	/// <summary>
	/// Display a separate icon depending on the node's state: Leaf, Opened, Closed.
	/// </summary>
	public class NodeStateIcon : NodeIcon
	{
		private Image _leaf;
		private Image _opened;
		private Image _closed;

		public NodeStateIcon()
		{
			_leaf = MakeTransparent(TreeResources.Leaf);
			_opened = MakeTransparent(TreeResources.Folder);
			_closed = MakeTransparent(TreeResources.FolderClosed);
		}

		private static Image MakeTransparent(Bitmap bitmap)
		{
			// The top-left pixel's colour becomes transparent everywhere in the bitmap, which is
			// changed in place and returned.
			bitmap.MakeTransparent(bitmap.GetPixel(0, 0));
			return bitmap;
		}

		protected override Image GetIcon(TreeNodeAdv node)
		{
			Image img = base.GetIcon(node);
			if (img != null)
				return img;
			else
			{
				// Leaf is tested first. A non-leaf that cannot expand, or is collapsed, gets the
				// closed icon.
				if (node.IsLeaf)
					return _leaf;
				else if (node.CanExpand && node.IsExpanded)
					return _opened;
				else
					return _closed;
			}
		}
	}
}
