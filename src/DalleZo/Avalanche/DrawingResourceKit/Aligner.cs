using System.Drawing;

namespace DalleZo.Avalanche.DrawingResourceKit {
	/// <summary>
	/// Places a block of a given size inside a rectangle by horizontal and vertical alignment.
	/// </summary>
	public class Aligner {

		/// <summary>
		/// A size larger than the outer rectangle is cut down to it, so trimmed text keeps to its
		/// cell. NotSet aligns left and top; Justify takes the whole width. For example, 30x10 in
		/// (0,0,100,20) aligned Right/Middle gives (70,5,30,10).
		/// </summary>
		public static Rectangle AlignRect(Rectangle outerRect, Size size, EHorAlign horAlign, EVerAlign verAlign) {
			int width = System.Math.Min(size.Width, outerRect.Width);
			int height = System.Math.Min(size.Height, outerRect.Height);
			int x = outerRect.Left;
			int y = outerRect.Top;

			switch (horAlign) {
				case EHorAlign.Right:
					x = outerRect.Right - width;
					break;
				case EHorAlign.Center:
					x = outerRect.Left + (outerRect.Width - width) / 2;
					break;
				case EHorAlign.Justify:
					width = outerRect.Width;
					break;
			}
			switch (verAlign) {
				case EVerAlign.Bottom:
					y = outerRect.Bottom - height;
					break;
				case EVerAlign.Middle:
					y = outerRect.Top + (outerRect.Height - height) / 2;
					break;
			}
			return new Rectangle(x, y, width, height);
		}
	}
}
