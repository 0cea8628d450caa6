/*
 * Renders price data as candlesticks. Draw picks colors from the forced black-and-white flag, the
 * traditional/NBars style setting, alternate coloring and focus, builds pens and brushes inside
 * using blocks, and passes them to one of two nested bar-drawing objects that the inherited Draw
 * or AlternateDraw overloads call once per bar. Each bar receives open, high, low and close
 * already as y pixel coordinates and draws two wick segments plus a body rectangle. The static
 * Style property and its private creator build new candlestick plots with default colors.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// Candlestick plot.
    /// </summary>
    [Serializable]
    public class CandlestickPlot : HighAndLowBasedPlotThatSupportsUpAndDownColors
    {
        #region Construction
        ///----------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the CandlestickPlot class.
        /// </summary>
        /// <param name="dataSource">ChartDataSource with which to associate the Candlestick plot.</param>
        /// <param name="owner">LayerObject that is the owner of the Candlestick plot.</param>
        /// <param name="colorWithAlternate">Colors for alternate candlesticks.</param>
        /// <param name="upColor">Color for up candlesticks.</param>
        /// <param name="dnColor">Color for down candlesticks.</param>
        /// <param name="priority">Visual Object priority.</param>
        //-------------------------------------------------------------------------
        public CandlestickPlot(ChartDataSource dataSource, LayerObject owner, Color[] colorWithAlternate, Color upColor, Color dnColor, VisualObjectPriority priority) : base(dataSource, owner, colorWithAlternate, upColor, dnColor, priority)
        {
        }
        ///----------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the CandlestickPlot class from an XMLReader.
        /// </summary>
        /// <param name="dataSource">ChartDataSource with which to associate the Candlestick plot.</param>
        /// <param name="owner">LayerObject that is the owner of the Candlestick plot.</param>
        /// <param name="priority">Visual Object priority.</param>
        /// <param name="reader">XmlReader to load the data from.</param>
        /// <param name="sharedObjects">See description of SetFinalReference(IdToObjectMap). May be null or IdToObjectMap.Empty if there are no shared references.</param>
        //-------------------------------------------------------------------------
        public CandlestickPlot(ChartDataSource dataSource, LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects) : base(dataSource, owner, priority, reader, sharedObjects, false)
        {
        }
        #endregion Construction

        #region Base class method implementations
        ///================================================================================
        /// <summary>
        /// Draw the plot, that is, each data point as a candlestick bar.
        /// </summary>
        /// <param name="g">graphics object to be used for drawing</param>
        /// <param name="context">Layer container rendering context.</param>
        /// <param name="mode">The VisualObjectPaintMode to use for drawing.</param>
        /// <param name="focused">True if this object has the focus, otherwise false.</param>
        //-------------------------------------------------------------------------
        public override void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
        {
            // AF5: Avalanche 5 used the default Plot color with OHLC and Candlestick plots.
            bool colorOHLCPlot = this.PlotStyleTraditional == PlotStyleTraditional.Traditional;
            // AF6: Avalanche 6 uses the chart background color foreground color for a 100% Black&White chart
            bool isForcedBW = context.RenderingContext.IsForcedBW;
            // The highlight pass runs before the normal pass, so the regular bar is painted over a
            // wider outline in the highlight color. It is skipped for cached painting, in
            // black-and-white mode, and when the plot is not focused.
            if (!isForcedBW && mode != VisualObjectPaintMode.Cached && focused)
            {
                Color highlightColor = context.SelectedObjectHighlightColor;
                // One pen fills every pen role and one brush fills both body roles, so up and down
                // bars look the same in the highlight. The final true argument is stored as the
                // highlight flag.
                using (Pen penForHighLight = new Pen(highlightColor, DrawingTweaks.HighlightSize))
                using (Brush brushForHighLight = new SolidBrush(highlightColor))
                    Draw(g, context, new DrawBarWithPenFunction(penForHighLight, penForHighLight, penForHighLight, brushForHighLight, penForHighLight, penForHighLight, penForHighLight, brushForHighLight, colorOHLCPlot, myLayer.ChartColors, true));
            }

            // In forced black-and-white mode, the outline is black and the chart's color scheme is
            // ignored.
            Color foreColor = isForcedBW ? System.Drawing.Color.Black : myLayer.LayerGroup.ChartColors.Foreground;
            Color backColor = isForcedBW ? Color.White : myLayer.LayerGroup.ChartColors.Background;
            // A line width of -1 means none was set, so it falls back to 1 pixel. Only the main
            // wick pens use this width. The light and dark body-edge pens keep the default width
            // of 1.
            float penWidth = (myLineWidth == -1f) ? 1 : myLineWidth;
            // Up bars use the plot's primary color and down bars use its alternate color, unless
            // black-and-white mode forces both to black.
            Color upcolor = isForcedBW ? System.Drawing.Color.Black : this.Color;
            Color dowcolor = isForcedBW ? System.Drawing.Color.Black : this.AlternateColor;

            // Traditional style with alternate coloring draws through AlternateDraw. Each bar's
            // pen and brush set is then chosen by the alternate flag the base supplies, not by bar
            // direction.
            if (this.PlotStyleTraditional == PlotStyleTraditional.Traditional && this.IsAlternateColored) // OHLC+Alternate
            {
                // All of these pens and brushes are disposed when AlternateDraw returns. The
                // function object that receives them must therefore only use them during this
                // call.
                using (Pen penFore = new Pen(foreColor, penWidth))
                using (Pen lightPenFore = new Pen(foreColor))
                using (Pen darkPenFore = new Pen(foreColor))
                    using (Pen alternatePenFore = new Pen(foreColor, penWidth))
                using (Pen alternateLightPenFore = new Pen(foreColor))
                using (Pen alternateDarkPenFore = new Pen(foreColor))
                using (Brush brushForeUpColor = new SolidBrush(upcolor))
                using (Brush brushForeDowColor = new SolidBrush(dowcolor))
                    AlternateDraw(g, context, new DrawBarWithAlternatingPensFunction(penFore, lightPenFore, darkPenFore, brushForeUpColor, alternatePenFore, alternateLightPenFore, alternateDarkPenFore, brushForeDowColor, myLayer.ChartColors));
            }
            else if (this.PlotStyleTraditional == PlotStyleTraditional.NBars)
            {
                // Draw alternate plot

                if (IsAlternateColored)
                {
                    // Same pen and brush set as the traditional alternate branch, with
                    // NumberOfBars also passed to AlternateDraw.
                    using (Pen penFore = new Pen(foreColor, penWidth))
                    using (Pen lightPenFore = new Pen(foreColor))
                    using (Pen darkPenFore = new Pen(foreColor))
                            using (Pen alternatePenFore = new Pen(foreColor, penWidth))
                    using (Pen alternateLightPenFore = new Pen(foreColor))
                    using (Pen alternateDarkPenFore = new Pen(foreColor))
                    using (Brush brushForeUpColor = new SolidBrush(upcolor))
                    using (Brush brushForeDowColor = new SolidBrush(dowcolor))
                        AlternateDraw(g, context, new DrawBarWithAlternatingPensFunction(penFore, lightPenFore, darkPenFore, brushForeUpColor, alternatePenFore, alternateLightPenFore, alternateDarkPenFore, brushForeDowColor, myLayer.ChartColors), NumberOfBars);
                }
            }
            else // traditional <OR> not alternate colored
            {
                {
                    // Draw ohlc plot
                    Color upColor = isForcedBW ? System.Drawing.Color.Black : (colorOHLCPlot ? Color : this.UpColor);
                    // When the style is traditional, both body brushes use the plot's single
                    // Color, so up and down bodies match. Otherwise UpColor and DownColor are
                    // used. In black-and-white mode both are black regardless of style.
                    Color downColor = isForcedBW ? System.Drawing.Color.Black : (colorOHLCPlot ? Color : this.DownColor);
                // The outline pens for both directions use the foreground color. Only the body
                // brushes differ between up and down.
                using (Pen penUp = new Pen(foreColor, penWidth))
                    using (Pen lightPenUp = new Pen(foreColor))
                    using (Pen darkPenUp = new Pen(foreColor))
                        using (Pen penDown = new Pen(foreColor, penWidth))
                    using (Pen lightPenDown = new Pen(foreColor))
                    using (Pen darkPenDown = new Pen(foreColor))
                    using (Brush brushUp = new SolidBrush(upColor))
                    using (Brush brushDown = new SolidBrush(downColor))
                            Draw(g, context, new DrawBarWithPenFunction(penUp, lightPenUp, darkPenUp, brushUp, penDown, lightPenDown, darkPenDown, brushDown, colorOHLCPlot, myLayer.ChartColors, false));
                    }
            }
        }
        #endregion



        #region Draw bar overloads
        ///================================================================================
        // Draw a bar for alternating plot
        private class DrawBarWithAlternatingPensFunction : HighAndLowBasedPlot.AlternateDrawBarFunction
        {
            #region Fields
            /// <summary>
            /// Two parallel sets of three pens and a brush. AlternateDrawBar chooses the whole set
            /// at once from its isAlternate argument. The objects are borrowed from Draw's using
            /// blocks and are not disposed here.
            /// </summary>
            private Pen myPen;
            private Pen myLightPen;
            private Pen myDarkPen;
            private Brush myBrush;
            private Pen myAlternatePen;
            private Pen myAlternateLightPen;
            private Pen myAlternateDarkPen;
            private Brush myAlternateBrush;
            private ChartColors myChartColors;
            #endregion Fields


            #region Construction
            /// <summary>
            /// Initializes a new instance of the DrawBarWithAlternatingPensFunction class.
            /// </summary>
            //-------------------------------------------------------------------------
            public DrawBarWithAlternatingPensFunction(Pen pen, Pen lightPen, Pen darkPen, Brush brush, Pen alternatePen, Pen alternateLightPen, Pen alternateDarkPen, Brush alternateBrush, ChartColors chartColors)
            {
                myPen = pen;
                myLightPen = lightPen;
                myDarkPen = darkPen;
                myBrush = brush;
                myAlternatePen = alternatePen;
                myAlternateLightPen = alternateLightPen;
                myAlternateDarkPen = alternateDarkPen;
                myAlternateBrush = alternateBrush;
                myChartColors = chartColors;
            }
            #endregion Construction


            #region Drawing
            /// <summary>
            /// Draw the item.
            /// </summary>
            //-------------------------------------------------------------------------
            public void AlternateDrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth, bool isAlternate)
            {
                // Every pen and the brush are switched together, so one bar never mixes the
                // primary and alternate sets.
                DrawBar(g, open, high, low, close, x, barWidth, isAlternate ? myAlternatePen : myPen, isAlternate ? myAlternateLightPen : myLightPen, isAlternate ? myAlternateDarkPen : myDarkPen, isAlternate ? myAlternateBrush : myBrush);
            }
            #endregion Drawing

            /// <summary>
            /// Static, so it draws only with the pens and brush passed in, not with instance state.
            /// </summary>
            private static void DrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth, Pen pen, Pen lightPen, Pen darkPen, Brush brush)
            {
                // The drawn body width comes from the helper rather than the raw slot width. If
                // the helper returns 7, halfBarWidth is 3, and with x = 100 the body spans from 97
                // to 104 while the wick stays at 100.
                int usefulBarWidth = DrawingTweaks.GetUsefulBarWidth(barWidth);
                int halfBarWidth = usefulBarWidth / 2;
                // The original x is kept as the wick position before x is shifted to the body's
                // left edge.
                int middlePointOfBar = x;
                x -= halfBarWidth;

                // If high or low is undefined, nothing is drawn for this bar.
                if (Value.IsDefined(high) && Value.IsDefined(low))
                {
                    // When open or close is missing, only a plain high-to-low line is drawn, with
                    // no body.
                    if (Value.IsDefined(open) && Value.IsDefined(close))
                    {
                        // Vertical line
                        float topPrice = open > close ? open : close;
                        // The values are pixel y coordinates, so the smaller one is the higher
                        // point on screen. For open = 40 and close = 60, topPrice is 60,
                        // bottomPrice is 40, and the body rectangle starts at y = 40 with height
                        // 21.
                        float bottomPrice = open > close ? close : open;
                        // The wick is split into two segments so it does not cross the body. With
                        // high = 20 and low = 80 in the example above, the segments run 20–40 and
                        // 60–80.
                        g.DrawLine(pen, middlePointOfBar, high, middlePointOfBar, bottomPrice);
                        g.DrawLine(pen, middlePointOfBar, topPrice, middlePointOfBar, low);

                        // Fill in the rectangle
                        RectangleF rectangle = new RectangleF(x, bottomPrice, usefulBarWidth, topPrice - bottomPrice + 1);
                        // A larger close y means close sits lower on screen than open. Those bars
                        // get a filled body, and all other bars get an outlined body drawn with
                        // the dark and light pens.
                        if (close > open)  // down
                            Rect3DFunctions.Fill(g, rectangle, brush, lightPen, darkPen);
                        else  // up
                            Rect3DFunctions.Draw(g, rectangle, darkPen, lightPen);
                    }
                    else
                    {
                        g.DrawLine(pen, middlePointOfBar, high, middlePointOfBar, low);
                    }

                }

            }


        }   // class DrawBarWithAlternatingPensFunction


        ///================================================================================
        // Draw a bar for not alternating plot
        private class DrawBarWithPenFunction : HighAndLowBasedPlot.DrawBarFunction
        {
            #region Fields
            /// <summary>
            /// Readonly references to pens and brushes owned by the caller's using blocks. They are
            /// valid only while the Draw call that created this object is running.
            /// </summary>
            private readonly Pen myUpPen;
            private readonly Pen myUpLightPen;
            private readonly Pen myUpDarkPen;
            private readonly Brush myUpBrush;
            private readonly Pen myDnPen;
            private readonly Pen myDnLightPen;
            private readonly Pen myDnDarkPen;
            private readonly Brush myDnBrush;
            private readonly bool myIsTraditional;
            private readonly ChartColors myChartColors;
            private readonly bool myIsHighlight;
            #endregion Fields


            #region Construction
            /// <summary>
            /// Initializes a new instance of the DrawBarWithPenFunction class.
            /// </summary>
            //-------------------------------------------------------------------------
            public DrawBarWithPenFunction(Pen upPen, Pen upLightPen, Pen upDarkPen, Brush upBrush, Pen dnPen, Pen dnLightPen, Pen dnDarkPen, Brush dnBrush, bool isTraditional, ChartColors chartColors, bool isHighlight)
            {
                myUpPen = upPen;
                myUpLightPen = upLightPen;
                myUpDarkPen = upDarkPen;
                myUpBrush = upBrush;
                myDnPen = dnPen;
                myDnLightPen = dnLightPen;
                myDnDarkPen = dnDarkPen;
                myDnBrush = dnBrush;
                myIsTraditional = isTraditional;
                myChartColors = chartColors;
                myIsHighlight = isHighlight;
            }
            #endregion Construction


            #region DrawBarFunction Members
            /// <summary>
            /// Draw the item.
            /// </summary>
            //-------------------------------------------------------------------------
            public void DrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth)
            {
                // Forwards to the static overload with both direction sets, which chooses between
                // them per bar.
                DrawBar(g, open, high, low, close, x, barWidth,
                    myUpPen, myUpLightPen, myUpDarkPen, myUpBrush,
                    myDnPen, myDnLightPen, myDnDarkPen, myDnBrush);
            }
            #endregion DrawBarFunction Members


            /// <summary>
            /// Unlike the alternating version, the pen and brush set here is chosen per bar by
            /// price direction.
            /// </summary>
            private static void DrawBar(Graphics g, float open, float high, float low, float close, int x, int barWidth, Pen upPen, Pen upLightPen, Pen upDarkPen, Brush upBrush, Pen dnPen, Pen dnLightPen, Pen dnDarkPen, Brush dnBrush)
            {
                // Same body geometry as the alternating drawer. The wick stays at the incoming x
                // and the body is centered on it.
                int usefulBarWidth = DrawingTweaks.GetUsefulBarWidth(barWidth);
                int halfBarWidth = usefulBarWidth / 2;
                int middlePointOfBar = x;
                x -= halfBarWidth;

                // If high or low is undefined, the bar is skipped entirely.
                if (Value.IsDefined(high) && Value.IsDefined(low))
                {
                    if (Value.IsDefined(open) && Value.IsDefined(close))
                    {
                        // Vertical line
                        float topPrice = open > close ? open : close;
                        // Pixel coordinates: bottomPrice is the smaller y, so it is the body's
                        // upper edge on screen.
                        float bottomPrice = open > close ? close : open;
                        // Both wick segments use the down pen when close lies below open on screen
                        // (larger y), and the up pen otherwise.
                        g.DrawLine((close > open) ? dnPen : upPen, middlePointOfBar, high, middlePointOfBar, bottomPrice);
                        g.DrawLine((close > open) ? dnPen : upPen, middlePointOfBar, topPrice, middlePointOfBar, low);

                        // Fill/Hollow the rectangle
                        RectangleF rectangle = new RectangleF(x, bottomPrice, usefulBarWidth, topPrice - bottomPrice + 1);
                        // Equal open and close fall into the up case and produce a 1-pixel-high
                        // body, because of the +1 in the rectangle height.
                        if (close > open)  // down
                            Rect3DFunctions.Fill(g, rectangle, dnBrush, dnLightPen, dnDarkPen);
                        else  // up
                        {
                            // A null up brush gives a hollow up body drawn only with the dark and
                            // light pens. Down bodies are always filled.
                            if (upBrush != null)
                                Rect3DFunctions.Fill(g, rectangle, upBrush, upLightPen, upDarkPen);
                            else
                                Rect3DFunctions.Draw(g, rectangle, upDarkPen, upLightPen);
                        }
                    }
                    else
                    {
                        // With no open or close, the direction is unknown, so the up pen is used
                        // for the plain high-low line.
                        g.DrawLine(upPen, middlePointOfBar, high, middlePointOfBar, low);
                    }

                }
            }
        }   // class DrawBarWithPenFunction
        #endregion Draw bar overloads


        #region Style
        /// <summary>
        /// Get an instance of PlotStyle.
        /// </summary>
        public static PlotStyle Style
        {
            // Each read builds a new PlotStyle, with a new creator instance and a reference to the
            // shared static icon.
            get
            {
                return new PlotStyle(new CreateCandlestickPlot(), "Candlestick", OurIcon);
            }
        }

        /// <summary>
        /// Get an instance of PlotStyle for this plot type instance.
        /// </summary>
        public override PlotStyle PlotStyle
        {
            // Each instance reports the same style as the static Style property.
            get { return Style; }
        }
        /// <summary>
        /// Instances of this class can be used to create Candlestick plots.
        /// </summary>
        [Serializable]
        private class CreateCandlestickPlot : PlotCreator
        {
            /// <summary>
            /// Create a new instance of a Candlestick plot.
            /// </summary>
            public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority)
            {
                // Default plots use black as the primary color and navy as the alternate, a mid
                // green (0, 192, 0) for up bars and red for down bars.
                return new CandlestickPlot(dataSource, owner, new Color[] { Color.Black, Color.Navy }, Color.FromArgb(0, 192, 0), Color.Red, priority);
            }
        }

        // Our representative icon.
        private static Image OurIcon = new Bitmap(typeof(CandlestickPlot), "CandlestickIcon.png");

        #endregion Style
    }
}
