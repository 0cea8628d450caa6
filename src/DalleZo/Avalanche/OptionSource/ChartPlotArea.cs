/*
 * Draws and lays out a chart's plotting region as a child control: background, alternating bands,
 * grid lines, X and Y markers with arrowheads, tool overlays and series polylines, with the
 * selected series painted last and highlighted. DoLayout sizes the control from the parent size
 * minus axis and title measures kept in the shared chart context, then places the series header
 * controls in one of four corners. Header dragging runs as StartDrag, then DragOverParent while
 * moving, then EndDrag; it tracks the quadrant under the pointer, shades the header rectangles for
 * that corner and, on drop, writes the new corner to the settings and submits an undo entry.
 * Settings, measures, the active tool and the selection, header and visual-object managers all
 * come from the chart context; the control itself holds only marker values, grid settings and drag
 * state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Windows.UsefulFunctions;

using AvalancheResources;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.OptionSource
{
        #region ChartPlotArea
    /// <summary>
    /// Plot area control that paints through the context's measures and also acts as the container
    /// and drop target for series header controls.
    /// </summary>
    public class ChartPlotArea : ChartControlBase, IChartSeriesHeaderContainer, IChartDnDParent
    {
                #region Private Members
        /// <summary>
        /// Created once in the constructor and read by DrawGrid on every paint; the GridSettings
        /// getter exposes this same instance, so callers change the grid by changing its
        /// properties.
        /// </summary>
        private ChartGridSettings      myGridSettings;
        /// <summary>
        /// Marker position in data units, not pixels; DrawMarkers skips an axis whose coordinate is
        /// NaN even when that marker is flagged visible.
        /// </summary>
        private PointData              myMarkerValue        = PointData.Empty;
        private bool                   myXMarkerVisible;
        private bool                   myYMarkerVisible;
        /// <summary>
        /// Header layout that ArrangeSeriesHeaders last applied; OnPaint compares it with the
        /// current setting so that a change made elsewhere re-arranges the headers on the next
        /// paint.
        /// </summary>
        private EChartHeadersLayout myPrevShowingHeaders;
        /// <summary>
        /// Corner currently under the pointer during a header drag; Hide means no corner has been
        /// chosen yet, and EndDrag resets it to Hide after a drop.
        /// </summary>
        private EChartHeadersLayout    myHeadersDragLocation = EChartHeadersLayout.Hide;
        /// <summary>
        /// Set by StartDrag and cleared by EndDrag; DragOverParent and DragPaintHook do nothing
        /// while it is false.
        /// </summary>
        private bool                   myChartDnDInProgress = false;
        private object                 myDnDObject          = null;
        private Point                  myStartDnDPoint      = Point.Empty;
        /// <summary>
        /// Header rectangles for the candidate corner, filled translucently by OnPaint while a
        /// header drag is running; EndDrag sets it to null again.
        /// </summary>
        private Rectangle[]            myChartHeadersRegion;
                #endregion


                #region ChartPlotArea Constructor

        public ChartPlotArea( IChartContext chartContext )
                    : base( chartContext )
        {
            // Grid settings belong to this control, unlike the axis and chart settings, which are
            // read from the context.
            myGridSettings     = new ChartGridSettings();
        }

                #endregion


                #region ChartGridSettings GridSettings

        public ChartGridSettings GridSettings
        {
            get { return myGridSettings; }
        }

                #endregion


                #region MarkersSettings

        /// <summary>
        /// Setting any marker property invalidates the control only when the value actually
        /// changes, so assigning the same value repeatedly causes no repaint.
        /// </summary>
        public double XMarker
        {
            get { return myMarkerValue.x; }
            set
            {
                if( myMarkerValue.x != value )
                {
                    myMarkerValue.x = value;
                    Invalidate();
                }
            }
        }

        public bool XMarkerVisible
        {
            get { return myXMarkerVisible; }
            set
            {
                if( myXMarkerVisible != value )
                {
                    myXMarkerVisible = value;
                    Invalidate();
                }
            }
        }

        public double YMarker
        {
            get { return myMarkerValue.y; }
            set
            {
                if( myMarkerValue.y != value )
                {
                    myMarkerValue.y = value;
                    Invalidate();
                }
            }
        }

        public bool YMarkerVisible
        {
            get { return myYMarkerVisible; }
            set
            {
                if( myYMarkerVisible != value )
                {
                    myYMarkerVisible = value;
                    Invalidate();
                }
            }
        }
        #endregion


                #region DoLayout

        /// <summary>
        /// Without settings nothing can be measured, so layout is skipped until they exist.
        /// </summary>
        public override void DoLayout()
        {
            if( myChartContext.Settings == null )
            {
                return;
            }

            // The context's plot area is taken as the control being positioned; docking is
            // switched off because a docked control has its bounds overwritten by the WinForms
            // layout engine.
            ChartPlotArea myThisControlName = myChartContext.PlotArea;

            myThisControlName.Dock          = DockStyle.None;

            Rectangle rect = CalculateBounds( myChartContext.Measures );
            // Bounds are assigned only when they differ, which avoids triggering resize and layout
            // work on every layout pass.
            if( rect != myThisControlName.Bounds )
            {
                myThisControlName.Bounds = rect;
            }

            ArrangeSeriesHeaders();
        }

        /// <summary>
        /// The axis size is subtracted from the width or height whenever the axis is visible, but
        /// the origin moves only when the axis is docked on the left or top. Example: parent
        /// 400x300, visible Y axis 50 wide docked left, visible X axis 20 high docked bottom, no
        /// titles: X=50, Width=350, Y=0, Height=280.
        /// </summary>
        internal Rectangle CalculateBounds( IChartMeasures measures )
        {
            ChartYAxis ya = myChartContext.YAxis;
            ChartXAxis xa = myChartContext.XAxis;

            Rectangle rect = Rectangle.Empty;

            rect.X      = ( ya.Visible && ya.AxisSettings.AxisDock != EChartYAxisDockStyle.Right )
                            ? measures.YAxisSize.Width
                            : 0;
            rect.Width  = measures.ParentSize.Width  - ( ya.Visible ? measures.YAxisSize.Width : 0 );
            rect.Y      = ( xa.Visible    && xa.AxisSettings.AxisDock != EChartXAxisDockStyle.Bottom )
                            ? measures.XAxisSize.Height
                            : 0;
            rect.Height = measures.ParentSize.Height - ( xa.Visible ? measures.XAxisSize.Height : 0 );

            // In Titles mode the Y title height is always removed from the height, and the X title
            // height too if the X axis is visible. In that case Y moves down by the X title height
            // when the X axis is on top, otherwise by the Y title height. Example continuing the
            // numbers above with both titles 15 high: Height=250, Y=15.
            if( myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Titles )
            {
                rect.Height -= measures.YTitleSize.Height;

                if( xa.Visible )
                {
                    rect.Height -= measures.XTitleSize.Height;
                    if( xa.AxisSettings.AxisDock == EChartXAxisDockStyle.Top )
                    {
                        rect.Y += measures.XTitleSize.Height;
                    }
                    else
                    {
                        rect.Y += measures.YTitleSize.Height;
                    }
                }
            }

            return rect;
        }

                #endregion // DoLayout


                #region Drawing routines

        /// <summary>
        /// Order sets the stacking: background, then grid, markers, tool overlays and series, and
        /// finally the active tool's hook, so whatever the tool paints lies above everything else.
        /// </summary>
        internal void DrawPlotArea( Graphics g, Rectangle clipRect, IChartMeasures measures )
        {
            DrawBackground     ( g, clipRect, measures );
            DrawGrid           ( g, clipRect, measures );
            DrawMarkers        ( g, clipRect, measures );
            DrawVisualObjects  ( g,           measures );
            DrawSeries         ( g, clipRect, measures );

            if( myChartContext.ActiveTool != null )
            {
                myChartContext.ActiveTool.PlotAreaPaintHook( g, measures );
            }
        }

        internal void DrawBackground( Graphics g, Rectangle clipRect, IChartMeasures measures )
        {
            // An unset background colour falls back to white, and forced black-and-white output
            // always uses white; the whole plot area is filled regardless of the clip rectangle.
            Color bgColor = (myChartContext.Settings.BackgroundColor == Color.Empty ) ? Color.White : myChartContext.Settings.BackgroundColor;
            if( measures.IsForcedBW ) bgColor = Color.White;
            using( Brush broad = new SolidBrush( bgColor ) )
            {
                g.FillRectangle( broad, new Rectangle( new Point(0,0), measures.PlotAreaSize ) );
            }
        }


        internal void DrawGrid( Graphics g, Rectangle clipRect, IChartMeasures measures )
        {
            // Scales are computed lazily with the given Graphics; DrawMarkers and DrawSeries
            // repeat the same check so that each can be called on its own.
            if( myGridSettings.GridStyle == EChartGridStyle.None ) return;

            if( !measures.ValueScalesValid )
                measures.CalculateValueScales( g );

            ValueScaleRange   xRange = measures.XValueScaleRange;
            ValueScaleRange   yRange = measures.YValueScaleRange;

            // Tick positions are rounded to at least 5 decimals, or more if the axis formatter
            // shows more. This stops repeated additions from drifting past To: 0.1 + 0.2 is
            // 0.30000000000000004 in double, and rounding restores 0.3, so the last tick is still
            // reached.
            int decCount = Math.Max( 5, myChartContext.XAxis.AxisSettings.ValueFormatter.DecimalPlaces );

            if( myGridSettings.AlternativeColor != Color.Empty && !measures.IsForcedBW )
            {
                // Bands are one step wide in pixels and start every second step, so every other
                // interval is shaded. Example: From 0, To 10, Step 1 fills the bands starting at
                // 0, 2, 4, 6, 8 and 10.
                float bandWidth = (float)(xRange.Step * measures.XCoef);

                using( Brush broad = new SolidBrush( myGridSettings.AlternativeColor ) )
                {
                    for( double i = xRange.From; i <= xRange.To; i = Math.Round( i + (2*xRange.Step), decCount ) )
                    {
                        g.FillRectangle( broad, measures.ValueToX( i ), 0, bandWidth, measures.PlotAreaSize.Height );
                    }
                }
            }

                        #region Vertical Lines

            float currentPos;

            if( myGridSettings.GridStyle == EChartGridStyle.Vertical ||
                myGridSettings.GridStyle == EChartGridStyle.Both )
            {
                if( myGridSettings.VerticalLine.Visible )
                {
                    // The line pen is disposed at the end of the block and is recoloured black for
                    // forced black-and-white output; the horizontal lines below follow the same
                    // pattern.
                    using( Pen pen = myGridSettings.VerticalLine.Pen )
                    {
                        if( measures.IsForcedBW ) pen.Color = Color.Black;

                        for( double x = xRange.From; x <= xRange.To; x = Math.Round( x + xRange.Step, decCount ) )
                        {
                            currentPos = currentPos = measures.ValueToX( x );
                            g.DrawLine( pen, currentPos, 0, currentPos, measures.PlotAreaSize.Height );
                        }
                    }
                }
            }

                        #endregion // Vertical

            // Horizontal tick rounding uses the Y axis formatter's decimal places, with the same
            // minimum of 5.
            decCount = Math.Max( 5, myChartContext.YAxis.AxisSettings.ValueFormatter.DecimalPlaces );

                        #region Horizontal Lines

            if( myGridSettings.GridStyle == EChartGridStyle.Horizontal ||
                myGridSettings.GridStyle == EChartGridStyle.Both )
            {
                if( myGridSettings.HorizontalLine.Visible )
                {
                    using( Pen pen = myGridSettings.HorizontalLine.Pen )
                    {
                        if( measures.IsForcedBW ) pen.Color = Color.Black;

                        for( double y = yRange.From; y <= yRange.To; y = Math.Round( y + yRange.Step, decCount ) )
                        {
                            currentPos = measures.ValueToY( y );
                            g.DrawLine( pen, 0, currentPos, measures.PlotAreaSize.Width, currentPos );
                        }
                    }
                }
            }

                        #endregion // Horizontal
        }

        /// <summary>
        /// Each marker is a full-length 1-pixel line in the marker colour plus a small filled
        /// triangle on the edge next to the matching axis.
        /// </summary>
        internal void DrawMarkers( Graphics g, Rectangle clipRect, IChartMeasures measures )
        {
            if( !measures.ValueScalesValid )
                measures.CalculateValueScales( g );

                        #region Draw Vertical Marker

            if( myXMarkerVisible && ! double.IsNaN( myMarkerValue.x ) )
            {
                // The pixel position is truncated to int because the arrowhead is built from
                // integer Points.
                int   currentPos = (int)measures.ValueToX( myMarkerValue.x );

                using( Pen pen   = new Pen( measures.IsForcedBW ? Color.Black : myChartContext.Settings.MarkerColor, 1.0F ) )
                {
                    // Any exception from drawing the vertical line or its arrowhead is swallowed
                    // so the rest of the plot still paints.
                    try
                    {
                        g.DrawLine( pen, currentPos, 0, currentPos, measures.PlotAreaSize.Height );
                    }
                    catch {}
                }


                Point[]      arrowPoints;  
                // Arrow sits on the bottom edge when the X axis is docked at the bottom, otherwise
                // on the top edge. Example at x=100 with height 200: (96,200), (100,196),
                // (105,200); the top variant is (97,0), (100,3), (104,0).
                if( myChartContext.XAxis.AxisSettings.AxisDock == EChartXAxisDockStyle.Bottom )
                {
                    arrowPoints = new Point[] 
                                     {new Point( currentPos - 4, measures.PlotAreaSize.Height    ),
                                      new Point( currentPos    , measures.PlotAreaSize.Height - 4),
                                      new Point( currentPos + 5, measures.PlotAreaSize.Height    )};
                }
                else
                {
                    arrowPoints = new Point[] {new Point( currentPos - 3, 0),
                                               new Point( currentPos    , 3),
                                               new Point( currentPos + 4, 0)};
                }
                using( Brush broad = new SolidBrush( measures.IsForcedBW ? Color.Black : myChartContext.Settings.MarkerColor ) )
                {
                    try
                    {
                        g.FillPolygon( broad, arrowPoints );
                    }
                    catch {}
                }
            }
                        #endregion // Draw Vertical Marker


                        #region Draw Horizontal Marker

            if( myYMarkerVisible && ! double.IsNaN( myMarkerValue.y ) )
            {
                int   currentPos         = (int)measures.ValueToY( myMarkerValue.y );

                using( Pen   pen   = new Pen(  measures.IsForcedBW ? Color.Black : myChartContext.Settings.MarkerColor, 1.0F ) )
                {
                    g.DrawLine( pen, 0, currentPos, measures.PlotAreaSize.Width, currentPos );
                }

                Point[]    arrowPoints  = null;
                // Arrow sits on the right edge when the Y axis is docked right, otherwise on the
                // left edge, pointing 4 pixels into the plot and spanning 8 pixels vertically.
                if( myChartContext.YAxis.AxisSettings.AxisDock == EChartYAxisDockStyle.Right )
                {
                    arrowPoints = new Point[] { new Point( measures.PlotAreaSize.Width    , currentPos - 4 ),
                                                new Point( measures.PlotAreaSize.Width - 4, currentPos     ),
                                                new Point( measures.PlotAreaSize.Width    , currentPos + 4 )};
                }
                else
                {
                    arrowPoints = new Point[] { new Point( 0, currentPos - 4 ),
                                                new Point( 4, currentPos     ),
                                                new Point( 0, currentPos + 4 )};
                }

                using( Brush broad = new SolidBrush( measures.IsForcedBW ? Color.Black : myChartContext.Settings.MarkerColor ) )
                {
                    g.FillPolygon( broad, arrowPoints );
                }
            }
                        #endregion // Draw Horizontal Marker
        }

        /// <summary>
        /// Only visual objects that implement IChartTool take part; each one paints through its
        /// PlotAreaPaintHook, after the markers and before the series.
        /// </summary>
        internal void DrawVisualObjects( Graphics g, IChartMeasures measures )
        {
            foreach( object obj in myChartContext.VisualObjectManager.GetVisualObjects( true ) )
            {
                if( obj is IChartTool )
                {
                    ((IChartTool)obj).PlotAreaPaintHook( g, measures );
                }
            }
        }

        /// <summary>
        /// Unselected series are drawn first, each inside its own try so that one failing series
        /// does not stop the rest. The selected series is drawn last with focused set, so it and
        /// its highlight lie on top of all the others.
        /// </summary>
        internal void DrawSeries( Graphics g, Rectangle clipRect, IChartMeasures measures )
        {
            if( !measures.ValueScalesValid ) measures.CalculateValueScales( g );

            foreach( IChartSeriesHeader cs in myChartContext.SeriesHeadersManager.GetSeriesHeaders() )
            {
                if( myChartContext.SelectionManager.SelectedObject != ((object)(cs)) )
                {
                    try
                    {
                        DrawSingleSeries( g, clipRect, cs.ChartSeries, false, measures );
                    }
                    catch {}
                }
            }

            if( myChartContext.SelectionManager.SelectedObject is IChartSeriesHeader )
            {
                try
                {
                    DrawSingleSeries( g, clipRect, ((IChartSeriesHeader)myChartContext.SelectionManager.SelectedObject).ChartSeries, true, measures );
                }
                catch {}
            }
        }

        /// <summary>
        /// Draws the series points from StartIndex to EndIndex, both inclusive, as one polyline, or
        /// as a full-width or full-height line when only one point remains.
        /// </summary>
        internal void DrawSingleSeries( Graphics g, Rectangle clipRect, IChartSeries series, bool focused, IChartMeasures measures )
        {
            if( series.DataSource != null && series.Line.Visible )
            {
                // Stale measures are rebuilt for the current visible X range; if they are still
                // invalid afterwards, the series is not drawn.
                if( ! series.ValidMeasures )
                {
                    series.ResetMeasures( measures.XValueScaleRange.From, measures.XValueScaleRange.To );
                }

                if( series.ValidMeasures )
                {
                    PointData[] serData = series.DataSource.GetData();

                    // A data source holding exactly one point is drawn only when the series
                    // defines a single-point action.
                    if( serData.Length == 1 && series.SinglePointAction == EChartSinglePointAction.None )
                    {
                        return;
                    }

                    int         start   = series.StartIndex;
                    int         end     = series.EndIndex;

                    PointF[]    points  = new PointF[ end - start + 1 ];

                    int         nans    = 0;

                        #region Fill points array

                    // NaN y values are dropped and the following points are shifted left, so the
                    // line joins across the gap. Example: start 2, end 6, NaN at index 4: indexes
                    // 2 and 3 go to slots 0 and 1, nans becomes 1, then 5 goes to slot 2 and 6 to
                    // slot 3, and the array is trimmed to length 4.
                    for( int i = start; i <= end; i++ )
                    {
                        if( double.IsNaN( serData[i].y ) )
                        {
                            nans++;
                        }
                        else
                        {
                            points[i - start - nans].X = measures.ValueToX( serData[i].x );
                            points[i - start - nans].Y = measures.ValueToY( serData[i].y );
                        }
                    }

                    if( nans != 0 )
                    {
                        int newArrayLength = end - start + 1 - nans;

                        // When every point in the range is NaN there is nothing to draw.
                        if( newArrayLength == 0 )
                        {
                            return;
                        }

                        PointF[] newPoints = new PointF[ newArrayLength ];

                        Array.Copy( points, 0, newPoints, 0, newArrayLength );

                        points = newPoints;
                    }

                        #endregion // Fill points array

                    // The highlight is a 7-pixel pen in the selection colour at alpha 150, drawn
                    // before the series line so that the normal line shows through on top of it.
                    if( focused && measures.DrawSelections )
                    {
                        using( Brush broad = new SolidBrush( Color.FromArgb( 150, myChartContext.Settings.SelectedObjectHighlightColor ) ) )
                        {
                            using( Pen highlight_pen = new Pen( broad, 7.0F ) )
                            {
                                // A single remaining point becomes a full-width horizontal line at
                                // its Y for the HorizontalLine action, and otherwise a full-height
                                // vertical line at its X; the pen-drawn pass below makes the same
                                // choice.
                                if( points.Length == 1 )
                                {
                                    if( series.SinglePointAction == EChartSinglePointAction.HorizontalLine )
                                    {
                                        g.DrawLine( highlight_pen, 0.0F, points[0].Y, measures.PlotAreaSize.Width, points[0].Y );
                                    }
                                    else
                                    {
                                        g.DrawLine( highlight_pen, points[0].X, measures.PlotAreaSize.Height, points[0].X, 0.0F );
                                    }
                                }
                                else if( start != end )
                                {
                                    g.DrawLines( highlight_pen, points );
                                }
                            }
                        }
                    }

                    // The series pen is disposed after use and recoloured black for forced
                    // black-and-white output.
                    using( Pen pen = series.Line.Pen )
                    {
                        if( measures.IsForcedBW ) pen.Color = Color.Black;

                        if( points.Length == 1 )
                        {
                            if( series.SinglePointAction == EChartSinglePointAction.HorizontalLine )
                            {
                                g.DrawLine( pen, 0.0F, points[0].Y, measures.PlotAreaSize.Width, points[0].Y );
                            }
                            else
                            {
                                g.DrawLine( pen, points[0].X, measures.PlotAreaSize.Height, points[0].X, 0.0F );
                            }
                        }
                        else if( start != end )
                        {
                            g.DrawLines( pen, points );
                        }
                    }
                }
            }
        }

                #endregion // Drawing routines

                #region Events

        internal override void DrawSelectionRectangle( Graphics g, Rectangle rect )
        {
            base.DrawSelectionRectangle( g, rect );

            if( myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels )
            {
                using( Pen broad = new Pen( myChartContext.Settings.SelectedPanelHighlightColor, 3.0f ) ) 
                {
                    int left = myChartContext.YTitle.Left - this.Left - ( 2 );
                    int top  = myChartContext.YTitle.Top  + myChartContext.YTitle.Height - this.Top + ( 1 );

                    g.DrawLine( broad, left, 0, left, top + 2 );
                    g.DrawLine( broad, left, top, ClientSize.Width, top );

                }
            }
        }

        /// <summary>
        /// Fills every rectangle of the pending header layout with a translucent colour at alpha
        /// 60, previewing where the headers would land.
        /// </summary>
        private void DrawHeadersDraggingHolder(Graphics g, Rectangle rect)
        {
            using( Brush broad = new SolidBrush( Color.FromArgb( 60, 128, 128, 158 ) ) )
            {
                g.FillRectangles( broad, myChartHeadersRegion );
            }
        }

        /// <summary>
        /// Double-clicks go only to the active tool; without a tool they are ignored.
        /// </summary>
        protected override void OnDoubleClick( EventArgs e )
        {
            if( myChartContext.ActiveTool != null )
            {
                myChartContext.ActiveTool.OnDoubleClick( e );
            }
        }

        /// <summary>
        /// The active tool sees the mouse-up first. A right click opens the context menu for the
        /// selected object at the click point only when there is no tool or the tool is the
        /// selection or data-info tool.
        /// </summary>
        protected override void OnMouseUp( MouseEventArgs e )
        {
            IChartTool tempTool = myChartContext.ActiveTool;

            if( tempTool != null )
            {
                tempTool.OnMouseUp( e );
            }

            if( e.Button == MouseButtons.Right )
            {
                if( tempTool == null || tempTool is SelectionTool || tempTool is DataInfoTool )
                {
                    ShowContextMenu( myChartContext.SelectionManager.SelectedObject, this, new Point( e.X, e.Y ) );
                }
            }
        }

        /// <summary>
        /// Headers are re-arranged before painting if the layout setting changed since the last
        /// arrangement; the drag preview is drawn last so that it covers the series.
        /// </summary>
        protected override void OnPaint( PaintEventArgs e )
        {
            base.OnPaint( e );

            if( myPrevShowingHeaders != myChartContext.Settings.ShowingHeaders )
            {
                ArrangeSeriesHeaders();
            }

            DrawPlotArea( e.Graphics, e.ClipRectangle, myChartContext.Measures );

            if( myChartContext.SelectionManager.SelectedObject == this && myChartContext.Settings.DrawSelectionRectangles )
            {
                DrawSelectionRectangle( e.Graphics, this.ClientRectangle );
            }

            if( myChartDnDInProgress == true && myDnDObject is IChartSeriesHeader && myChartHeadersRegion != null )
            {
                DrawHeadersDraggingHolder( e.Graphics, this.ClientRectangle );
            }
        }

        /// <summary>
        /// Series header controls are separate child controls, so each one is invalidated together
        /// with the plot area to repaint at the same time.
        /// </summary>
        protected override void OnInvalidated( InvalidateEventArgs e )
        {
            base.OnInvalidated(e);
            foreach( IChartSeriesHeader cshc in myChartContext.SeriesHeadersManager.GetSeriesHeaders() )
            {
                cshc.GetMyControl().Invalidate();
            }
        }

        #endregion // Events

                #region Series Headers

        /// <summary>
        /// Layout entries are indexed in the same order as the manager's header list, so data[i]
        /// belongs to the i-th header; with Hide every header control is hidden and no layout is
        /// computed.
        /// </summary>
        private void ArrangeSeriesHeaders()
        {
            HeaderLayoutData[] data = null;

            if( myChartContext.Settings.ShowingHeaders != EChartHeadersLayout.Hide )
            {
                data = GetSeriesHeadersLayout( myChartContext.Settings.ShowingHeaders, myChartContext.Measures );
            }

            ArrayList cshc = myChartContext.SeriesHeadersManager.GetSeriesHeaders();

            for( int i = 0; i < cshc.Count; i++ )
            {
                IChartSeriesHeader csh = (IChartSeriesHeader)cshc[i];

                if( myChartContext.Settings.ShowingHeaders == EChartHeadersLayout.Hide )
                {
                    csh.GetMyControl().Visible = false;
                }
                else
                {
                    csh.GetMyControl().Visible = true;
                    csh.DoLayout( data[i] );
                }
            }

            myPrevShowingHeaders = myChartContext.Settings.ShowingHeaders;
        }

        /// <summary>
        /// Measures text with a Graphics created from this control and disposes it afterwards;
        /// returns null whenever the current setting is Hide, whatever location is requested.
        /// </summary>
        public HeaderLayoutData[] GetSeriesHeadersLayout( EChartHeadersLayout headersLocation, IChartMeasures measures )
        {
            HeaderLayoutData[]  layoutData = null;
            if( myChartContext.Settings.ShowingHeaders == EChartHeadersLayout.Hide )
            {
                return layoutData;
            }
            using( Graphics g = this.CreateGraphics() )
            {
                layoutData = GetSeriesHeadersLayout( headersLocation, measures, g );
            }
            return layoutData;
        }

        public HeaderLayoutData[] GetSeriesHeadersLayout( EChartHeadersLayout headersLocation, IChartMeasures measures, Graphics g )
        {
            HeaderLayoutData[]  layoutData = null;
            if( myChartContext.Settings.ShowingHeaders == EChartHeadersLayout.Hide )
            {
                return layoutData;
            }

            // Top layouts start 3 pixels below the top edge and stack downward; bottom layouts
            // start 3 pixels above the bottom edge and stack upward.
            int currentYPos  = 3;

            if( headersLocation == EChartHeadersLayout.BottomLeft  ||
                headersLocation == EChartHeadersLayout.BottomRight  )
            {
                currentYPos  = measures.PlotAreaSize.Height - 3;
            }

            // For TopRight in Labels mode the stack starts below the Y title, using the title's
            // bottom measured relative to the plot area's top.
            if( headersLocation       == EChartHeadersLayout.TopRight &&
                myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels )
            {
                currentYPos += measures.YTitleRect.Top + measures.YTitleSize.Height - measures.PlotAreaRect.Top;
            }

            ArrayList headers = myChartContext.SeriesHeadersManager.GetSeriesHeaders();
                
            layoutData = new HeaderLayoutData[ headers.Count ];

            // The column widths start at Int32.MinValue and take the widest name, minimum and
            // maximum strings; series without a data source are skipped.
            int maxHeaderWidth = Int32.MinValue;
            int maxLoValWidth  = Int32.MinValue;
            int maxHiValWidth  = Int32.MinValue;

            foreach( IChartSeriesHeader header in headers )
            {
                IChartSeries series = header.ChartSeries;
                if( series.DataSource == null )   continue;

                Size widthHeight    = g.MeasureString( series.DataSource.ShortName, myChartContext.Settings.Font ).ToSize();
                maxHeaderWidth      = Math.Max( widthHeight.Width,    maxHeaderWidth );

                widthHeight         = g.MeasureString( series.MinValueStr,          myChartContext.Settings.Font ).ToSize();
                maxLoValWidth       = Math.Max( widthHeight.Width,    maxLoValWidth );

                widthHeight         = g.MeasureString( series.MaxValueStr,          myChartContext.Settings.Font ).ToSize();
                maxHiValWidth       = Math.Max( widthHeight.Width,    maxHiValWidth );
            }

            // One shared width keeps the headers aligned. Example: name 60, minimum 30, maximum 35
            // gives 60+30+35+9+2 = 136 pixels.
            int       seriesHeaderWidth = maxHeaderWidth + maxLoValWidth + maxHiValWidth + 9 + 2;

            Size      xSizes     = g.MeasureString("X", myChartContext.Settings.Font).ToSize();

            // Row height is the font height of "X" plus 2 pixels.
            int       yHeight    = xSizes.Height + 2;

            for( int i = 0; i < headers.Count; i++ )
            {
                IChartSeriesHeader header = null;
                // Bottom layouts walk the headers in reverse and store each result at index j, so
                // the first header is still topmost and the results still line up with the header
                // list. Example: 3 headers, height 200, row 16: start 197, header 2 at y=182,
                // header 1 at 166, header 0 at 150.
                int j = i;
                if( headersLocation == EChartHeadersLayout.BottomLeft  ||
                    headersLocation == EChartHeadersLayout.BottomRight    )
                {
                    j = ( headers.Count - i - 1 );
                }
                header = (IChartSeriesHeader)headers[ j ];

                IChartSeries series = header.ChartSeries;
                Point        point  = new Point( 3, currentYPos );

                if( headersLocation == EChartHeadersLayout.TopLeft     ||
                    headersLocation == EChartHeadersLayout.TopRight )
                {
                    currentYPos += yHeight;

                    // Right-hand corners align the block 2 pixels from the right edge; left-hand
                    // corners keep x=3.
                    if( headersLocation == EChartHeadersLayout.TopRight )
                    {
                        point.X  = measures.PlotAreaSize.Width - 2 - seriesHeaderWidth;
                    }
                }
                else if( headersLocation == EChartHeadersLayout.BottomLeft ||
                         headersLocation == EChartHeadersLayout.BottomRight )
                {
                    point.Y  = currentYPos - yHeight + 1;
                    currentYPos -= yHeight;

                    if( headersLocation == EChartHeadersLayout.BottomRight )
                    {
                        point.X  = measures.PlotAreaSize.Width - 2 - seriesHeaderWidth;
                    }
                }

                // Besides the bounds, each entry carries the name column width and the
                // minimum-value column width, each widened by 4 pixels.
                layoutData[ j ] = new HeaderLayoutData( new Rectangle( point.X, point.Y, seriesHeaderWidth, yHeight ), maxHeaderWidth + 2 + 2, maxLoValWidth + 2 + 2 );
            }
            return layoutData;
        }


        public ArrayList GetSeriesHeaders()
        {
            return null;
        }

        /// <summary>
        /// Null headers and controls that are already children are ignored; otherwise the control
        /// is added and every header is re-arranged, since the shared width and row positions
        /// depend on all of them.
        /// </summary>
        public void AddSeriesHeader( IChartSeriesHeader header )
        {
            if( header == null )
            {
                return;
            }

            Control headerControl = header.GetMyControl();

            if( Controls.Contains( headerControl ) )
            {
                return;
            }

            Controls.Add( header.GetMyControl() );
            ArrangeSeriesHeaders();
        }

        /// <summary>
        /// Remaining headers are re-arranged so that they close the gap and recompute the shared
        /// width.
        /// </summary>
        public void RemoveSeriesHeader( IChartSeriesHeader header )
        {
            Controls.Remove( header.GetMyControl() );
            ArrangeSeriesHeaders();
        }

        public IChartSeriesHeader FindNearestSeries( Point point )
        {
            return null;
        }


        #endregion // Series Headers

                #region drag'n'drop Headers
        /// <summary>
        /// A null sender is ignored. For series headers the grab cursor is shown and the corner
        /// under pos is computed straight away; pos is compared with this control's client size, so
        /// it must be in plot-area coordinates.
        /// </summary>
        public void StartDrag( object sender, Point pos ) // start drag
        {
            if( sender == null ) return;

            myChartDnDInProgress = true;
            this.myDnDObject = sender;

            if( myDnDObject is IChartSeriesHeader )
            {
                System.Windows.Forms.Cursor.Current = AvalancheCursors.HandGrab;
                DragChartHeaders( pos.X, pos.Y );
            }
        }

        /// <summary>
        /// The drop is committed only when a corner was chosen and it differs from the current
        /// layout; the undo label is picked by the corner's enum value. The drag state is cleared
        /// in every case.
        /// </summary>
        public void EndDrag( object sender, Point pos ) // drop finish
        {
            Cursor.Current = Cursors.Default;
            myChartDnDInProgress = false;

            if( myDnDObject is IChartSeriesHeader )
            {
                myChartHeadersRegion = null;
                if( myHeadersDragLocation != myChartContext.Settings.ShowingHeaders && myHeadersDragLocation != EChartHeadersLayout.Hide )
                {
                    myChartContext.Settings.ShowingHeaders = myHeadersDragLocation;
                    myChartContext.SubmitUndo( Chart.HeaderLayoutUndoActionNames[(int)myHeadersDragLocation] );
                }
                myHeadersDragLocation = EChartHeadersLayout.Hide;
            }

            myDnDObject = null;

            // We need this to keep highlighting off
            myChartContext.InvalidateContext();
        }

        /// <summary>
        /// Pointer moves are ignored unless a drag started through StartDrag is still running.
        /// </summary>
        public void DragOverParent( object sender, Point pos ) // called while dragging
        {
            if( sender == null || myChartDnDInProgress == false )
            {
                return;
            }

            if( myDnDObject is IChartSeriesHeader )
            {
                DragChartHeaders( pos.X, pos.Y );
            }
        }

        /// <summary>
        /// While a header is dragged, the sender control shades its whole area only when the corner
        /// under the pointer equals the current layout.
        /// </summary>
        public void DragPaintHook( object sender, Graphics g, Rectangle clipRect )  // called from sender control to highlight chart corners on draging object over them
        {
            if( sender == null || myChartDnDInProgress == false )
            {
                return;
            }

            if( myDnDObject is IChartSeriesHeader )
            {
                if( myHeadersDragLocation != myChartContext.Settings.ShowingHeaders )
                {
                    return;
                }

                using( Brush broad = new SolidBrush( Color.FromArgb( 60, 128, 128, 158 ) ) )
                {
                    g.FillRectangle( broad, 0, 0, ((Control)sender).Width, ((Control)sender).Height );
                }
            }
        }

        #endregion // drag'n'drop Headers

        /// <summary>
        /// Picks the quadrant from the client halves and recomputes the preview only when the
        /// quadrant changes. Example: client 400x300, pointer (250,100): 250 is not below 200 and
        /// 100 is below 150, so TopRight.
        /// </summary>
        private void DragChartHeaders( int X, int Y )
        {
            EChartHeadersLayout newLocation;

            if( X < ( ClientSize.Width / 2 ) )
            {
                if( Y < ( ClientSize.Height / 2 ) )
                {
                    newLocation = EChartHeadersLayout.TopLeft;
                }
                else
                {
                    newLocation = EChartHeadersLayout.BottomLeft;
                }
            }
            else
            {
                if( Y < ( ClientSize.Height / 2 ) )
                {
                    newLocation = EChartHeadersLayout.TopRight;
                }
                else
                {
                    newLocation = EChartHeadersLayout.BottomRight;
                }
            }

            if( myHeadersDragLocation != newLocation )
            {
                myHeadersDragLocation = newLocation;
                // The preview rectangles come from the same layout code used for the real headers,
                // so the shading matches where the headers will actually be placed.
                HeaderLayoutData[] data = GetSeriesHeadersLayout( myHeadersDragLocation, myChartContext.Measures );
                this.myChartHeadersRegion = new Rectangle[ data.Length ];

                for( int i = 0; i < data.Length; i++ )
                {
                    myChartHeadersRegion[i] = data[i].Bounds;
                }

                this.Invalidate();
            }
        }
    }
        #endregion
}
