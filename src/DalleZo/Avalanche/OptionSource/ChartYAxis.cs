/*
 * A WinForms control that draws a chart's vertical value axis beside the plot area, sharing state
 * through the chart context. DoLayout places the axis using CalculateBounds and the context's
 * measures, then turns a percent setting into a pixel margin. OnPaint fills the background, draws
 * the optional axis line and value labels from the measures' scale, lets chart tools paint their
 * own marks, and outlines the control when it is selected. Mouse move and mouse down are
 * overridden with empty bodies and do not call the base handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche.Charts;


namespace DalleZo.Avalanche.OptionSource
{

    public class ChartYAxis : ChartControlBase
    {

        private const int ourYFontMargin = 1;
        /// <summary>
        /// Created once in the constructor and exposed read-only through AxisSettings; the drawing
        /// code reads dock side, line and value formatter from it.
        /// </summary>
        private ChartYAxisSettings myAxisSettings;

        public ChartYAxis(IChartContext chartContext)
            : base(chartContext)
        {

            myAxisSettings = new ChartYAxisSettings();

            Width = 50;

        }

        public ChartYAxisSettings AxisSettings
        {
            get { return myAxisSettings; }
        }

        public override void DoLayout()
        {

            // Layout is skipped until the chart settings exist.
            if (myChartContext.Settings == null)
                return;

            // DoLayout works on the axis registered in the chart context, not on this instance
            // directly.
            ChartYAxis axis = myChartContext.YAxis;
            ChartXAxis xaxis = myChartContext.XAxis;

            axis.Dock = DockStyle.None;
            Rectangle bounds = CalculateBounds(myChartContext.Measures);

            // Bounds is assigned only when it changes, which avoids redundant resize and layout
            // work in WinForms.
            if (bounds != axis.Bounds)
                axis.Bounds = bounds;

            if (axis.AxisSettings.MarginPercent != 0)
            {
                // Uses half the percentage of the client height, e.g. a height of 400 with
                // MarginPercent 10 gives 400 * 5 / 100 = 20.
                axis.AxisSettings.Margin = (int)Math.Abs(axis.ClientSize.Height * (axis.AxisSettings.MarginPercent / 2) / 100);
            }

        }

        internal Rectangle CalculateBounds(IChartMeasures measures)
        {

            ChartYAxis axis = myChartContext.YAxis;
            ChartXAxis xaxis = myChartContext.XAxis;

            Rectangle bounds = Rectangle.Empty;

            // Any dock other than Left puts the axis at the right edge, e.g. parent width 600 and
            // axis width 50 give X = 550.
            bounds.X = (axis.AxisSettings.AxisDock != EChartYAxisDockStyle.Left) ? 
                measures.ParentSize.Width - measures.YAxisSize.Width : 
                0;

            bounds.Width = measures.YAxisSize.Width;

            // A visible X axis docked anywhere but the bottom pushes the top down to its height
            // minus one, so the two controls overlap by one pixel.
            bounds.Y = (xaxis.Visible && xaxis.AxisSettings.AxisDock != EChartXAxisDockStyle.Bottom) ?
                (measures.XAxisSize.Height - 1) :
                0;

            // Whenever the X axis is visible, the height loses the same amount, whichever side it
            // is docked on.
            bounds.Height = measures.ParentSize.Height - (xaxis.Visible ? (measures.XAxisSize.Height - 1) : 0);

            if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels)
            {

                // In Labels title mode, title heights are taken from the height; Y moves down by
                // the X title height when the X axis is on top, otherwise by the Y title height.
                bounds.Height -= measures.YTitleSize.Height;

                if (myChartContext.XAxis.Visible)
                {

                    bounds.Height -= measures.XTitleSize.Height;

                    if (xaxis.AxisSettings.AxisDock == EChartXAxisDockStyle.Top)
                        bounds.Y += measures.XTitleSize.Height;
                    else
                        bounds.Y += measures.YTitleSize.Height;

                }

            }

            return bounds;

        }

        internal void DrawBackgroundAndLine(Graphics g, Rectangle clipRect, IChartMeasures measures)
        {

            // Forced black-and-white output overrides everything with white; an empty color falls
            // back to the control default.
            Color backgroundColor = (myAxisSettings.UseParentBackColor) ? 
                BackColor : 
                myChartContext.Settings.BackgroundColor;

            if (backgroundColor == Color.Empty)
                backgroundColor = Control.DefaultBackColor;

            if (measures.IsForcedBW)
                backgroundColor = Color.White;

            using (Brush brush = new SolidBrush(backgroundColor))
                g.FillRectangle(brush, clipRect);

            if (myAxisSettings.Line.Visible)
            {

                // The line runs along the edge nearest the plot: x = width - 1 when docked left, x
                // = 0 when docked right, spanning the clip rectangle vertically.
                Point p1 = new Point(0, clipRect.Top);
                if (myAxisSettings.AxisDock != EChartYAxisDockStyle.Right)
                    p1.X = measures.YAxisSize.Width - 1;

                Point p2 = (myAxisSettings.AxisDock == EChartYAxisDockStyle.Right) ? 
                    new Point(0, clipRect.Bottom) : new Point(measures.YAxisSize.Width - 1, clipRect.Bottom);

                Pen pen = myAxisSettings.Line.Pen;

                try
                {

                    if (measures.IsForcedBW)
                        pen.Color = Color.Black;

                    g.DrawLine(pen, p1, p2);

                }

                finally
                {

                    if (pen != null)
                        pen.Dispose();

                }

            }

        }

        internal void DrawValueScale(Graphics g, Rectangle clipRect, IChartMeasures measures)
        {

            // Value scales are computed lazily, on the first paint that finds them invalid.
            if (!measures.ValueScalesValid)
                measures.CalculateValueScales(g);

            ValueScaleRange scale = measures.YValueScaleRange;

            // The height of "H" is used to centre each label vertically on its value's y position.
            SizeF size = g.MeasureString("H", myChartContext.Settings.Font);

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Far;

            Color foreColor = measures.IsForcedBW ? Color.Black : myChartContext.Settings.ForegroundColor;

            Brush brush = new SolidBrush(foreColor);

            try
            {

                // Rounding each step to at least five decimals stops floating-point drift:
                // stepping 0 to 1 by 0.1 would otherwise sum to 0.9999999999999999, and rounding
                // gives exactly 1.0, so the last label is drawn.
                int decimalPlaces = Math.Max(5, myAxisSettings.ValueFormatter.DecimalPlaces);

                for (double i = scale.From; i <= scale.To; i = Math.Round(i + scale.Step, decimalPlaces))
                {

                    float y = measures.ValueToY(i) - size.Height / 2;

                    // Labels that would not fit fully inside the axis height are skipped rather
                    // than clipped.
                    if (y < 0.0f || y + size.Height > measures.YAxisSize.Height)
                        continue;

                    if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels)
                    {
                        // In Labels mode, labels above the Y title's bottom edge are skipped so
                        // they do not overlap the title.
                        if (y < measures.YTitleRect.Bottom)
                            continue;
                    }

                    // Right-docked labels are left-aligned at x = 3; left-docked labels are
                    // right-aligned (Far) to end at width - 2.
                    if (myAxisSettings.AxisDock == EChartYAxisDockStyle.Right)
                        g.DrawString(myAxisSettings.ValueFormatter.Format(i), myChartContext.Settings.Font, brush, 3, y);
                    else
                        g.DrawString(myAxisSettings.ValueFormatter.Format(i), myChartContext.Settings.Font, brush, measures.YAxisSize.Width - 2, y, format);

                }

            }

            finally
            {

                if (brush != null)
                    brush.Dispose();

            }

        }

        internal void DrawVisualObjects(Graphics g, IChartMeasures measures)
        {
            foreach (object vo in myChartContext.VisualObjectManager.GetVisualObjects(true))
                if (vo is IChartTool)
                    ((IChartTool)vo).YAxisPaintHook(g, measures);

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Paint order sets the layering: background, scale, tool marks, selection frame, then the
        /// active tool last so it appears on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {

            base.OnPaint(e);

            DrawBackgroundAndLine(e.Graphics, e.ClipRectangle, myChartContext.Measures);
            DrawValueScale(e.Graphics, e.ClipRectangle, myChartContext.Measures);
            DrawVisualObjects(e.Graphics, myChartContext.Measures);

            if (myChartContext.SelectionManager.SelectedObject == this && myChartContext.Settings.DrawSelectionRectangles)
            {

                Rectangle selectionRect = ClientRectangle;
                if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels)
                {
                    // The title's bottom is converted into this control's coordinates by
                    // subtracting Top, and the height shrinks by that offset plus one so the
                    // frame's bottom edge stays visible.
                    selectionRect.Y = myChartContext.YTitle.Top + myChartContext.YTitle.Height - Top;
                    selectionRect.Height -= (myChartContext.YTitle.Top + myChartContext.YTitle.Height - Top) + 1;
                }

                DrawSelectionRectangle(e.Graphics, selectionRect);

            }

            if (myChartContext.ActiveTool != null)
                myChartContext.ActiveTool.YAxisPaintHook(e.Graphics, myChartContext.Measures);

        }

    }

}
