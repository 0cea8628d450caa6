/*
 * Shifts horizontal and vertical lines by half the pen width so a thick stroke lies beside a given
 * coordinate rather than centered on it. The Above and Left variants subtract the half-width
 * rounded up, and the Below and Right variants add it rounded down. Each variant then draws
 * through drawHLine or drawVLine.
 */
using System.Drawing;

namespace LorleZo
{
    // Utility class dealing with line drawing in specific pixel locations despite odd pen widths
    class LineDrawHelper
    {
        #region VH Line

        internal static void drawHLine(Graphics g, Pen p, int y, int x1, int x2)
        {
            g.DrawLine(p, x1, y, x2, y);
        }

        internal static void drawHLineAbove(Graphics g, Pen p, int y, int x1, int x2)
        {
            int h = (int)p.Width;
            // Width 3 gives y - 2 and width 4 gives y - 2; the cast drops any fractional part of
            // the pen width first.
            int newY = y - (h + 1) / 2;
            drawHLine(g, p, newY, x1, x2);
        }

        internal static void drawHLineBelow(Graphics g, Pen p, int y, int x1, int x2)
        {
            int h = (int)p.Width;
            // Width 3 gives y + 1 and width 4 gives y + 2, rounding down where the Above variant
            // rounds up.
            int newY = y + h / 2;
            drawHLine(g, p, newY, x1, x2);
        }

        internal static void drawVLine(Graphics g, Pen p, int x, int y1, int y2)
        {
            g.DrawLine(p, x, y1, x, y2);
        }

        internal static void drawVLineLeft(Graphics g, Pen p, int x, int y1, int y2)
        {
            int h = (int)p.Width;
            // Mirrors drawHLineAbove on the x axis: width 3 moves x left by 2.
            int newX = x - (h + 1) / 2;
            drawVLine(g, p, newX, y1, y2);
        }

        internal static void drawVLineRight(Graphics g, Pen p, int x, int y1, int y2)
        {
            int h = (int)p.Width;
            // Mirrors drawHLineBelow on the x axis: width 3 moves x right by 1.
            int newX = x + h / 2;
            drawVLine(g, p, newX, y1, y2);
        }

        #endregion
    }
}
