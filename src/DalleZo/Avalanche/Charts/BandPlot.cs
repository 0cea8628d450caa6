using System;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Band Plot.
	/// </summary>
	[Serializable]
    public class BandPlot : MultiFieldPlot
	{
		#region Construction
		///================================================================================
		/// <summary>
		/// Initializes a new instance of the BandPlot class.
		/// </summary>
		/// <param name="dataSource">ChartDataSource with which to associate the BandPlot.</param>
		/// <param name="field1">field for the bottom plot of the band</param>
		/// <param name="field2">field for the top plot of the band</param>
		/// <param name="owner">LayerObject that is the owner of the Band plot.</param>
        /// <param name="colorWithAlternate">Colors for the band when contracting (displaying multiple commodity values).</param>
		/// <param name="priority">Visual Object priority.</param>
		//-------------------------------------------------------------------------
        public BandPlot(ChartDataSource dataSource, TimeSeriesField field1, TimeSeriesField field2, LayerObject owner, Color[] colorWithAlternate, VisualObjectPriority priority) : base(dataSource, new TimeSeriesField[] { field1, field2 }, owner, colorWithAlternate, priority)
		{
		}
        ///================================================================================
        /// <summary>
        /// Initializes a new instance of the BandPlot class.
        /// </summary>
        /// <param name="dataSource">ChartDataSource with which to associate this object.</param>
        /// <param name="field1">field for the bottom plot of the band</param>
        /// <param name="field2">field for the top plot of the band</param>
        /// <param name="owner">LayerObject that is the owner of the Band plot.</param>
        /// <param name="priority">Visual Object priority.</param>
        /// <param name="reader">XmlReader to read from.</param>
        /// <param name="sharedObjects">See description of SetFinalReference(IdToObjectMap). May be null or IdToObjectMap.Empty if there are no shared references.</param>
        //-------------------------------------------------------------------------
        public BandPlot(ChartDataSource dataSource, TimeSeriesField field1, TimeSeriesField field2, LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects) : base(dataSource, new TimeSeriesField[] { field1, field2 }, owner, priority, reader, sharedObjects)
        {
        }
		#endregion Construction


		#region Utility
        private PointF[] GetPolyPoints(Graphics g, LayerRenderingContext context, DateTime from, DateTime to)
        {
            Param.NotNull(g, context);
            Param.Check(from <= to);


			// Find our cached values.
            TimeSeriesValues[] lines = GetLineData(from, to);
            // Exactly two lines are needed: the first is the bottom edge and the second is the top
            // edge.
            Param.Check(lines.Length == 2);

            // Put all the points into the ArrayList.
            ArrayList points = new ArrayList();
            // The bottom edge is walked left to right and the top edge right to left, so the
            // points form one closed outline for FillPolygon.
            for (int i = 0; i < lines[0].Count; i++)
		    {
                TimeSeriesValuesCacheItem item = lines[0][i];
                // Points that map to NaN pixels are dropped, and the neighbouring points are
                // joined directly.
                float x = context.DateTimeToXMid(item.Time);
                float y = context.ValueToY(item.Value);

                // Skip the value if it fails.
                if (float.IsNaN(x) || float.IsNaN(y))
                    continue;
                points.Add(new PointF(x, y));
            }
            for (int i = lines[1].Count - 1; i >= 0; i--)
            {
                TimeSeriesValuesCacheItem item = lines[1][i];
                float x = context.DateTimeToXMid(item.Time);
                float y = context.ValueToY(item.Value);

                // Skip the value if it fails.
                if (float.IsNaN(x) || float.IsNaN(y))
                    continue;
                points.Add(new PointF(x, y));
            }

            // Convert the ArrayList back into an array and return it.
            return (PointF[]) points.ToArray(typeof(PointF));
        }
		#endregion Utility


		#region Base class method implementations
        ///================================================================================
        /// <summary>
        /// Draw the plot, that is, a filled polygon for the high and low band.
        /// </summary>
        /// <param name="g">graphics object to be used for drawing</param>
        /// <param name="context">Layer container rendering context.</param>
        /// <param name="mode">The VisualObjectPaintMode to use for drawing.</param>
        /// <param name="focused">True if this object has the focus, otherwise false.</param>
        //-------------------------------------------------------------------------
        public override void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			Param.NotNull(g, context);

            // Find the visible date range.
            DateTime from, to;
            GetVisibleDateRange(context, context.RenderingContext, out from, out to);

			PointF[] lines = GetPolyPoints(g, context, from, to);
			// Fewer than three points cannot enclose an area, so nothing is drawn.
			if (lines.Length < 3)
				// Skip plotting because fewer than 3 points.
				return;

            	
            // AF6: Avalanche 6 uses the chart background color foreground color for a 100% Black&White chart
            bool isForcedBW = context.RenderingContext.IsForcedBW;

            // Draw the band between the lines
            if (!isForcedBW)
            {
                using (Brush brush = new SolidBrush(Color))
                    g.FillPolygon(brush, lines);
            }
        }
        ///================================================================================
        /// <summary>
        /// Return true if the plot is hit at (x, y), with context, with a graphics engine
        /// </summary>
        /// <param name="x">x coordinate to check for hit</param>
        /// <param name="y">y coordinate to check for hit</param>
        /// <param name="g">graphics engine to check the hit</param>
        /// <param name="context">Layer container rendering context</param>
        //-------------------------------------------------------------------------
        public override bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
        {
            // The band is never reported as hit, so it cannot be chosen by clicking it.
            return false;
        }

        /// <summary>
        /// Get an instance of PlotStyle for this plot type instance.
        /// </summary>
        //-------------------------------------------------------------------------
        public override PlotStyle PlotStyle
        {
            get { return Style; }
        }
		#endregion Base class method implementations


		#region Style
        ///================================================================================
        /// <summary>
        /// Get an instance of PlotStyle.
        /// </summary>
        //-------------------------------------------------------------------------
        public static PlotStyle Style
        {
            get
            {
                return new PlotStyle(new CreateBandPlot(), "Band Plot", OurIcon);
            }
        }
        ///================================================================================
        /// <summary>
        /// Instances of this class can be used to create Band plots.
        /// </summary>
        //-------------------------------------------------------------------------
        [Serializable]
        private class CreateBandPlot : PlotCreator
        {
            /// <summary>
            /// Create a new instance of a Band plot.
            /// </summary>
            //-------------------------------------------------------------------------
            public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority)
            {
                // New band plots default to Low as the bottom and High as the top, in black.
                return new BandPlot(dataSource, StandardFields.Low, StandardFields.High, owner, new Color[]{Color.Black}, priority);
            }
        }

        // Our representative icon.
        private static Image OurIcon = new Bitmap(typeof(AreaPlot), "AreaPlotIcon.png");

        #endregion Style
    }
}
