/*
 * Draws a bevelled rectangle: Fill paints the interior and adds edges only when width is at least
 * 3, while Draw strokes top and left with one pen and bottom and right, one pixel inside, with
 * another.
 */
using System.Drawing;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Summary description for Rect3DFunctions.
	/// </summary>
	public class Rect3DFunctions
	{
		public static void Fill(Graphics g, RectangleF rect, Brush brush, Pen topLeft, Pen bottomRight)
		{
			g.FillRectangle(brush, rect);
            if (rect.Width >= 3)
            {
                Draw(g, rect, topLeft, bottomRight);
            }
		}

		public static void Draw(Graphics g, RectangleF rect, Pen topLeft, Pen bottomRight)
		{
			float x1 = rect.Left;
			float y1 = rect.Top;
			float x2 = rect.Right - 1;
			float y2 = rect.Bottom - 1;

			g.DrawLine(topLeft, x1, y1, x2, y1);	// top
			g.DrawLine(topLeft, x1, y1, x1, y2);	// left

			g.DrawLine(bottomRight, x1, y2, x2, y2);	// bottom
			g.DrawLine(bottomRight, x2, y1, x2, y2);	// right
		}
	}
}
