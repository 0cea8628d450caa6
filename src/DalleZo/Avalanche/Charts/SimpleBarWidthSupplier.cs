/*
 * Supplies chart bar widths by returning the given average width unchanged, ignoring the time,
 * graphics surface and rendering context.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.TimeSeriesSuite;


namespace DalleZo.Avalanche.Charts
{
    public class SimpleBarWidthSupplier: BarWidthSupplier
    {
        public int GetBarWidth(System.DateTime t, int averageBarWidth, System.Drawing.Graphics g, RenderingContext context)
        {
            return averageBarWidth;
        }
    }
}
