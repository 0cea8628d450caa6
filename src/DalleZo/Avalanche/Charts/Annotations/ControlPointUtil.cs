/*
 * Draws a chart control point as an 8-pixel circle centred on (x, y), filled with semi-transparent
 * white and outlined in black.
 */
using System.Drawing;

namespace DalleZo.Avalanche.Charts.Annotations
{
    public class ControlPointUtil
    {
        static Brush ourControlPointBrush = new SolidBrush(Color.FromArgb(170, Color.White));

        public static void DrawPoint(Graphics g, float x, float y)
        {
            g.FillEllipse(ourControlPointBrush, x - 4, y - 4, 8, 8);
            g.DrawEllipse(Pens.Black, x - 4, y - 4, 8, 8);

        }
    }
}
