/*
 * Maps a WinForms HorizontalAlignment to the StringAlignment that GDI+ text layout uses: Right
 * gives Far, Center gives Center, and Left (or any other value) gives Near.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// Text layout helpers of the tree.
	/// </summary>
	public static class TextHelper
	{
		public static StringAlignment TranslateAlignment(HorizontalAlignment alignment)
		{
			switch (alignment)
			{
				case HorizontalAlignment.Right:
					return StringAlignment.Far;
				case HorizontalAlignment.Center:
					return StringAlignment.Center;
				default:
					return StringAlignment.Near;
			}
		}
	}
}
