using System.Drawing;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// The node state images of the tree. The images are not shipped: each is a blank placeholder.
	/// </summary>
	internal static class TreeResources
	{
		private const int IMAGE_SIZE = 16;

		public static Bitmap Leaf
		{
			get { return new Bitmap(IMAGE_SIZE, IMAGE_SIZE); }
		}

		public static Bitmap Folder
		{
			get { return new Bitmap(IMAGE_SIZE, IMAGE_SIZE); }
		}

		public static Bitmap FolderClosed
		{
			get { return new Bitmap(IMAGE_SIZE, IMAGE_SIZE); }
		}
	}
}
