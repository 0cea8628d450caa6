/*
 * Draws a time series as a filled area. The line points come from the base class, and two extra
 * corners close them down to the y of value zero. The polygon is filled with a half-transparent
 * version of the plot color, and then the line itself is stroked on top. A nested creator and the
 * static Style let the plot be offered in a style list and built with the default double field in
 * black.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Windows.Forms;
using System.Xml;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class AreaPlot : LineLikePlot
	{
		[Serializable] private class CreateAreaPlot : PlotCreator {
			public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority) {
				return new AreaPlot(dataSource,StandardFields.DefaultDoubleField,owner,new Color[]{Color.Black},priority);
			}
		}

		private static Image OurIcon = new Bitmap(typeof(AreaPlot), "AreaPlotIcon.png");
		public static PlotStyle Style { get { return new PlotStyle(new CreateAreaPlot(), "Area Plot", OurIcon); } }

		public AreaPlot(ChartDataSource dataSource, TimeSeriesField field, LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects) : base(dataSource, field, owner, priority, reader, sharedObjects) {}
		public AreaPlot(ChartDataSource dataSource, TimeSeriesField field, LayerObject owner, Color[] colorWithAlternate, VisualObjectPriority priority)
			: base(dataSource, field, owner, colorWithAlternate, priority) {
			PenWidth = 1;

		}


        public override void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			Param.NotNull(g, context);

			DateTime from, to;
			GetVisibleDateRange(context, context.RenderingContext, out from, out to);
			PointF[] p = GetLinePoints(g, context, from, to);

			// A single point gives neither a line nor a polygon, so nothing is drawn.
			if (p.Length < 2) return;
            bool bw = context.RenderingContext.IsForcedBW;
			PointF[] p2 = new PointF[p.Length + 2];

			// The baseline the area closes to is where value zero falls on screen.
			float y = context.ValueToY(0);
			
			//Stop us drawing past the edge of the clip bounds except by 1 pixel, it keeps us within 16 bit integer limits
			RectangleF bounds = g.VisibleClipBounds;
      
			if(y < bounds.Top)
      {
          y = bounds.Top - 1;
		}
			else if(y > bounds.Bottom)
      {
          y = bounds.Bottom + 1;
		}

			for (int i = 0; i < p.Length; i ++ )
				p2[i] = p[i];
			// These corners drop from the last point to the baseline and run back under the first
			// point, and FillPolygon closes the shape to p[0]. For example, points spanning
			// x=10..50 add (50,y) and (10,y).
			p2[p.Length] = new PointF(p[p.Length - 1].X, y);
			p2[p.Length + 1] = new PointF(p[0].X, y);
			// Alpha 128 of 255 makes the fill about half opaque, so whatever is behind it shows
			// through. In forced black-and-white the fill is solid black instead.
			using (Brush b = new SolidBrush(bw ? Color.Black : Color.FromArgb(128, Color)))
				g.FillPolygon(b, p2);
			// The wider highlight line is drawn before the normal line, so the normal line stays
			// visible in its middle. Its width exceeds PenWidth by HighlightSize - 1.
			if (!bw && mode != DalleZo.Avalanche.Charts.VisualObjectPaintMode.Normal) {
				if (focused)
					using (Pen p1 = new Pen(context.SelectedObjectHighlightColor, DrawingTweaks.HighlightSize + PenWidth - 1))
						g.DrawLines(p1, p);
			}
			using (Pen p1 = new Pen(bw ? Color.Black : Color, PenWidth)) {
				p1.DashStyle = this.PenDashStyle;
				g.DrawLines(p1, p);
			}

		}

		#region PlotFactory overrides
		public override PlotStyle PlotStyle {
			get { return Style; }
		}
		#endregion PlotFactory overrides

	}
}
