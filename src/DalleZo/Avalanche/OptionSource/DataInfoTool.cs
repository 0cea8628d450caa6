/*
 * Tracks a cursor position on a chart and the data value under it. While active, it draws
 * crosshair lines in the plot area and value labels on both axes, and it hosts a floating data
 * window. Mouse moves and arrow keys go through SetNewPosition, which clamps the pixel into the
 * plot margins, looks up the value there and snaps the X pixel back onto that value's position.
 * Chart data events re-derive the value from the pixel, and layout events re-derive the pixel from
 * the value, so the two stay paired. Dispose detaches the tool from the chart context's events.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
    public class DataInfoTool : ChartToolBase, IChartDataTool, IDisposable
    {
        /// <summary>
        /// Selects what is painted: Off draws no plot lines, only Cross adds the horizontal line,
        /// and only Vertical hides the Y-axis label. The X-axis label ignores the mode.
        /// </summary>
        private EDataInfoMode myMode;
        private EDataInfoValueEvaluation myValueEvaluation;
        /// <summary>
        /// Pixel position of the cursor, kept inside the margins by NormalizePoint. Its X is
        /// snapped onto the current value.
        /// </summary>
        private Point myCurrentPosition = Point.Empty;
        /// <summary>
        /// Data value at the cursor. A NaN x means no value has been computed yet, which
        /// OnChartLayoutChanged checks.
        /// </summary>
        private PointData myCurrentValue = PointData.Empty;
        /// <summary>
        /// Created lazily when the tool becomes active, and disposed when it is deactivated or the
        /// tool is disposed.
        /// </summary>
        private SimpleDataWindow myDataWindow;
        
        /// <summary>
        /// Uses JustInfo mode and DefinedValues evaluation.
        /// </summary>
        public DataInfoTool(IChartContext chartContext, VoidFunction cancelThisTool)
            : this(chartContext, EDataInfoMode.JustInfo, cancelThisTool, EDataInfoValueEvaluation.DefinedValues)
        {
        }

        public DataInfoTool(IChartContext chartContext, EDataInfoMode mode, VoidFunction cancelThisTool, EDataInfoValueEvaluation valueEvaluation)
            : base(chartContext, cancelThisTool)
        {
            myMode = mode;

            // Both handlers are removed again in Dispose; without that, the context would keep
            // calling this tool.
            myChartContext.OnDataChangedEvent += this.OnDataChanged;
            myChartContext.OnLayoutChangedEvent += this.OnChartLayoutChanged; 
            myValueEvaluation = valueEvaluation;
        }

        public override bool Active
        {
            get { return myIsToolActive; }
            set
            {
                if (myIsToolActive != value)
                {
                    myIsToolActive = value;
                    if (myIsToolActive)
                    {
                        // Reuses an existing window; a new one subscribes itself to this tool's
                        // OnDataChangedEvent.
                        if (myDataWindow == null)
                        {
                            myDataWindow = new SimpleDataWindow(myChartContext, this);
                        }
                        myChartContext.GetChartControl().Controls.Add(myDataWindow);
                        // Index 0 puts the window at the front of the z-order, so it is drawn
                        // above the chart.
                        myChartContext.GetChartControl().Controls.SetChildIndex(myDataWindow, 0);
                    }
                    else if (myDataWindow != null)
                    {
                        // Disposing the window also detaches its own event handlers, as shown in
                        // SimpleDataWindow.Dispose.
                        myDataWindow.Dispose();
                        myDataWindow = null;
                    }
                }
            }
        }

        public Point CurrentPosition
        {
            get
            {
                return myCurrentPosition;
            }
        }

        public PointData Data
        {
            get
            {
                return myCurrentValue;
            }
        }

        /// <summary>
        /// Raised when a requested cursor X differs from the previous snapped X. A pure vertical
        /// move, or a data refresh at the same X, does not raise it.
        /// </summary>
        public event VoidFunction OnDataChangedEvent;

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Arrow keys move the cursor one pixel; SetNewPosition then clamps and snaps the
            // result.
            if (e.KeyCode == Keys.Left)
            {
                SetNewPosition(new Point(myCurrentPosition.X - 1, myCurrentPosition.Y));
            }
            else if (e.KeyCode == Keys.Right)
            {
                SetNewPosition(new Point(myCurrentPosition.X + 1, myCurrentPosition.Y));
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {

            SetNewPosition(new Point(e.X, e.Y));
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
        }

        public override void PlotAreaPaintHook(Graphics g, IChartMeasures measures)
        {
            // The X-axis label is still drawn in Off mode, because XAxisPaintHook checks only
            // whether the tool is active.
            if (!myIsToolActive || myMode == EDataInfoMode.Off)
            {
                return;
            }

            using (Pen p = new Pen(measures.IsForcedBW ? Color.Black : myChartContext.Settings.CrosshairsColor, 1.0f))
            {
                g.DrawLine(p, myCurrentPosition.X, 0, myCurrentPosition.X, measures.PlotAreaSize.Height);

                if (myMode == EDataInfoMode.Cross)
                {
                    g.DrawLine(p, 0, myCurrentPosition.Y, measures.PlotAreaSize.Width, myCurrentPosition.Y);
                }
            }
        }

        public override void XAxisPaintHook(Graphics g, IChartMeasures measures)
        {
            if (!myIsToolActive)
            {
                return;
            }

            double value = this.myCurrentValue.x;
            string text = myChartContext.XAxis.AxisSettings.ValueFormatter.Format(value);

            SizeF me = g.MeasureString(text, myChartContext.Settings.DataViewFont);
            float realWidth = me.Width;

            // Measuring the text with one "H" added on each side gives a box one letter wider per
            // side, and half the difference centers the text. For example, text 40 wide padded to
            // 56 gives an offset of 8.
            int realRangeWidth = (int)g.MeasureString("H" + text + "H", myChartContext.Settings.DataViewFont).Width;
            float offsetToTextStart = (realRangeWidth - realWidth) / 2;

            // Centers the box on the cursor but keeps it inside the axis. With X at 5 and a box
            // width of 60, 5 - 30 = -25 becomes 1; near the right end the box stops at
            // XAxisRealWidth - 1 - 60.
            int left = Math.Min(Math.Max(1, myCurrentPosition.X - realRangeWidth / 2), measures.XAxisRealWidth - 1 - realRangeWidth);
            Rectangle rec = new Rectangle(left, 3, realRangeWidth, measures.XAxisSize.Height - 6);

            // Colors are inverted: a foreground fill with background-colored text, with a light
            // top and left edge and a dark bottom and right edge. Forced black-and-white uses
            // plain black and white.
            using (Brush black = new SolidBrush(measures.IsForcedBW ? Color.Black : myChartContext.Settings.ForegroundColor))
            {
                g.FillRectangle(black, rec);
            }
            using (Pen highlight = new Pen(measures.IsForcedBW ? Color.Black : ControlPaint.LightLight(myChartContext.Settings.ForegroundColor)))
            {
                g.DrawLine(highlight, rec.Left, rec.Top, rec.Right, rec.Top);
                g.DrawLine(highlight, rec.Left, rec.Top, rec.Left, rec.Bottom);
            }
            using (Pen darksShadow = new Pen(measures.IsForcedBW ? Color.Black : ControlPaint.DarkDark(myChartContext.Settings.ForegroundColor)))
            {
                g.DrawLine(darksShadow, rec.Left, rec.Bottom, rec.Right, rec.Bottom);
                g.DrawLine(darksShadow, rec.Right, rec.Top, rec.Right, rec.Bottom);
            }

            using (Brush white = new SolidBrush(measures.IsForcedBW ? Color.White : myChartContext.Settings.BackgroundColor))
            {
                g.DrawString(text, myChartContext.Settings.DataViewFont, white, left + offsetToTextStart, rec.Top);
            }
        }

        public override void YAxisPaintHook(Graphics g, IChartMeasures measures)
        {
            if (!myIsToolActive || myMode == EDataInfoMode.Vertical)
            {
                return;
            }

            double value = myCurrentValue.y;
            string text = myChartContext.YAxis.AxisSettings.ValueFormatter.Format(value);

            int realHeight = (int)g.MeasureString("H", myChartContext.Settings.DataViewFont).Height;

            // Clamps the label vertically the same way as the X label, using one line of text as
            // the height.
            int top = Math.Min(Math.Max(1, myCurrentPosition.Y - realHeight / 2), measures.YAxisSize.Height - 1 - realHeight);
            Rectangle rec = new Rectangle(2, top, measures.YAxisSize.Width - 4, realHeight);

            using (Brush black = new SolidBrush(measures.IsForcedBW ? Color.Black : myChartContext.Settings.ForegroundColor))
            {
                g.FillRectangle(black, rec);
            }
            using (Pen highlight = new Pen(measures.IsForcedBW ? Color.Black : ControlPaint.LightLight(myChartContext.Settings.ForegroundColor)))
            {
                g.DrawLine(highlight, rec.Left, rec.Top, rec.Right, rec.Top);
                g.DrawLine(highlight, rec.Left, rec.Top, rec.Left, rec.Bottom);
            }
            using (Pen darksShadow = new Pen(measures.IsForcedBW ? Color.Black : ControlPaint.DarkDark(myChartContext.Settings.ForegroundColor)))
            {
                g.DrawLine(darksShadow, rec.Left, rec.Bottom, rec.Right, rec.Bottom);
                g.DrawLine(darksShadow, rec.Right, rec.Top, rec.Right, rec.Bottom);
            }

            using (Brush white = new SolidBrush(measures.IsForcedBW ? Color.White : myChartContext.Settings.BackgroundColor))
            {
                // For a right-docked axis the text starts at the box's left edge; for any other
                // dock it is right-aligned to the box's right edge.
                if (myChartContext.YAxis.AxisSettings.AxisDock == EChartYAxisDockStyle.Right)
                {
                    g.DrawString(text, myChartContext.Settings.DataViewFont, white, rec.Left + 1, rec.Top);
                }
                else
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Far;
                    g.DrawString(text, myChartContext.Settings.DataViewFont, white, rec.Right, rec.Top, format);
                }
            }
        }

        /// <summary>
        /// Clamps X to [XMargin, XAxisRealWidth - XMargin] and Y to [YMargin, Y-axis client height
        /// - YMargin]. For example, with XMargin 10 and a width of 500, an X of -3 becomes 10 and
        /// an X of 600 becomes 490.
        /// </summary>
        private Point NormalizePoint(Point point)
        {
            point.X = Math.Max(myChartContext.Measures.XMargin, point.X);
            point.X = Math.Min(myChartContext.Measures.XAxisRealWidth - myChartContext.Measures.XMargin, point.X);

            point.Y = Math.Max(myChartContext.Measures.YMargin, point.Y);
            point.Y = Math.Min(myChartContext.YAxis.ClientSize.Height - myChartContext.Measures.YMargin, point.Y);
            return point;
        }

        /// <summary>
        /// Keeps the value and moves the pixel, the reverse of SetNewPosition, so the cursor stays
        /// on the same data point after the layout changes.
        /// </summary>
        public void OnChartLayoutChanged()
        {
            if (!double.IsNaN(this.myCurrentValue.x))
            {
                Point newPoint = myChartContext.Measures.ValueToPoint(this.myCurrentValue);
                newPoint = NormalizePoint(newPoint);
                if (myCurrentPosition != newPoint)
                {
                    myCurrentPosition = newPoint;
                    // Repaints only when the mapped pixel actually moved.
                    myChartContext.InvalidateContext();
                }
            }
        }

        /// <summary>
        /// Writes the mode and then the window location; RestoreFromString reads them back in this
        /// same order.
        /// </summary>
        public override string SaveToString()
        {
            HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
            formatter.BeginWrite();

            formatter.Serialize(myMode, "DataTrackingMode");
            // With no window, the saved location lies far below any parent; the window's fit check
            // later pulls it up to the parent's bottom edge.
            formatter.Serialize(myDataWindow != null ? myDataWindow.Location : new Point(0, 10000), "DataWindowLocation");

            formatter.EndWrite();
            
            return formatter.ContentAsXml;
        }

        /// <summary>
        /// Any exception while reading is swallowed, so a bad string leaves in place whatever was
        /// assigned before the failure.
        /// </summary>
        public override void RestoreFromString(string str)
        {
            try
            {
                HierarchicalXmlFormatter formatter = new HierarchicalXmlFormatter();
                formatter.BeginRead(str);

                myMode = (EDataInfoMode) formatter.Deserialize();
                // Also writes the restored mode into the chart settings.
                myChartContext.Settings.TrackingMode = myMode;
                Point p = (Point) formatter.Deserialize();
                formatter.EndRead();

                // Activating first makes sure a window exists to receive the saved location.
                this.Active = true;
                if (myDataWindow != null && myDataWindow.Location != p)
                {
                    myDataWindow.Location = p;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recomputes the value at the current pixel, which also snaps the position again, even
        /// when the normalized point is unchanged. Scales that the new data invalidated are
        /// measured first, as the next paint would, so the value is read on them.
        /// </summary>
        private void OnDataChanged()
        {
            // CreateGraphics needs a window handle, so the scales are recalculated only once the
            // chart control has one.
            if (!myChartContext.Measures.ValueScalesValid && myChartContext.GetChartControl().IsHandleCreated)
            {
                using (Graphics g = myChartContext.GetChartControl().CreateGraphics())
                {
                    myChartContext.Measures.CalculateValueScales(g);
                }
            }
            SetNewPosition(myCurrentPosition, true);
        }

        /// <summary>
        /// Passing dataChanged forces the value to be recomputed even when the normalized pixel is
        /// unchanged.
        /// </summary>
        private void SetNewPosition(Point newPos, bool dataChanged = false)
        {
            newPos = NormalizePoint(newPos);

            if (dataChanged || myCurrentPosition != newPos)
            {
                // Compares the requested X with the old snapped X, before the new snap below is
                // applied.
                bool fireDataChangedEvent = myCurrentPosition.X != newPos.X;

                myCurrentPosition = newPos;
                myCurrentValue = CalculateNewValue(myCurrentPosition, myValueEvaluation);

                // Snaps X onto the pixel of the found value's x, so the vertical line sits on the
                // data point rather than under the mouse. Y keeps the pointer position.
                myCurrentPosition.X = (int)myChartContext.Measures.ValueToX(myCurrentValue.x);
               
                if (fireDataChangedEvent && OnDataChangedEvent != null)
                {
                    OnDataChangedEvent();
                }

                // Invalidates the chart context so the crosshair and both axis labels are
                // repainted.
                myChartContext.InvalidateContext();
            }
        }

        /// <summary>
        /// The null check guards the unsubscribe; the window's own Dispose removes its handlers.
        /// </summary>
        public void Dispose()
        {
            if (this.myChartContext != null)
            {
                myChartContext.OnDataChangedEvent -= this.OnDataChanged;
                myChartContext.OnLayoutChangedEvent -= this.OnChartLayoutChanged; 
            }

            if (myDataWindow != null)
            {
                myDataWindow.Dispose();
                myDataWindow = null;
            }
        }
    }
}
