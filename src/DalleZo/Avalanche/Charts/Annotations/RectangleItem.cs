/*
 * Draws a rectangle annotation on a chart layer and answers hit tests for it, asking the data
 * source for its rectangle on every call. Draw records the selected state from the paint mode, and
 * IsHitAt reads that state to decide whether the owner's handles count as hits, so hit testing
 * follows the most recent paint. OnConnected and OnDisconnected set the layer that the Color
 * setter notifies, and ColoredChanged subscribers hear of each real colour change.
 * GetPointPositions supplies the eight handle positions that Draw paints when the item is
 * force-selected and its points are visible.
 */
namespace DalleZo.Avalanche.Charts.Annotations
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using DalleZo.Utility;
    using DalleZo.Utility.Undo;

    /// <summary>
    /// Visual part of a rectangle annotation: optional fill, optional border, a highlight when
    /// selected, and eight resize handles.
    /// </summary>
    [Serializable]
    public class RectangleItem : VisualObject, IDisposable, DomObject, Colored, WithControlPoints
    {
        /// <summary>
        /// Backing delegate for the ColoredChanged event; it stays null until a handler is added,
        /// which is why the Color setter checks it before invoking.
        /// </summary>
        private ColoredChanged myColoredChanged;

        /// <summary>
        /// IsHitAt and the ControlPoints property both cast this owner to ControlPoints.
        /// </summary>
        private LayerObject myOwner;

        private Color myColor;

        /// <summary>
        /// Only Draw writes this, from the paint mode, so its value reflects the last paint rather
        /// than the selection manager directly.
        /// </summary>
        private bool mySelected;
        /// <summary>
        /// Set from outside; it turns on the highlight and border like mySelected, and it is
        /// required before any handles are drawn.
        /// </summary>
        private bool myForceSelected;
        /// <summary>
        /// Lets the border show on a focused colour chart even when the item is not selected.
        /// </summary>
        private bool myVisibleBorder;
        /// <summary>
        /// The fill is drawn in every mode, focused or not, and in black on forced black-and-white
        /// output.
        /// </summary>
        private bool myFillInterior;

        /// <summary>
        /// Non-null only between OnConnected and OnDisconnected; the Color setter notifies the
        /// layer only in that span.
        /// </summary>
        private Layer myLayer;
        private RectVisualObjectDataSource myDataSource;

        #region Constructors

        public RectangleItem(LayerObject owner, Color color, RectVisualObjectDataSource dataSource)
        {
            this.myColor = color;
            this.myOwner = owner;
            this.myDataSource = dataSource;
        }

        public RectangleItem(RectangleItem other)
        {
        }

        #endregion

        public void Dispose()
        {
        }

        #region Additional event sig

        public Color Color
        {
            get
            {
                return myColor;
            }
            set
            {
                // Assigning the current colour again does nothing, so neither the layer nor the
                // subscribers are notified.
                if (myColor != value)
                {
                    myColor = value;
                    if (myLayer != null)
                    {
                        this.myLayer.OnDataChanged();
                    }

                    if (myColoredChanged != null)
                    {
                        myColoredChanged(this, value);
                    }
                }
            }
        }

        public bool IsColored
        {
            get
            {
                return true;
            }
        }

        public event ColoredChanged ColoredChanged
        {
            add
            {
                myColoredChanged += value;
            }
            remove
            {
                myColoredChanged -= value;
            }
        }

        #endregion

        #region VisualObject Members
        public virtual bool IsHitAt(int x, int y, System.Drawing.Graphics g, LayerRenderingContext context)
        {
            bool res = false;
            // The owner is expected to implement ControlPoints; otherwise cp is null and a
            // selected item throws here.
            ControlPoints cp = this.myOwner as ControlPoints;
            // Handles are tested first because they can lie outside the inflated rectangle.
            if (mySelected && cp.IsAnyHit(x, y) > -1)
            {
                return true;
            }
            using (GraphicsPath gp = new GraphicsPath())
            {
                // The rectangle comes back in the same coordinates as x and y, and it may have a
                // negative width or height while being dragged.
                RectangleF rectf = myDataSource.GetData(this, context);
                if (rectf == InvalidRectangleF.Instance)
                {
                    return false;
                }

                // Inflating by half the highlight width makes the whole drawn highlight band
                // clickable.
                float extend = DrawingTweaks.HighlightSize / 2f;
                // With a highlight size of 6, a rectangle at (10,10) sized 100 x 50 becomes (7,7)
                // sized 106 x 56.
                rectf.Inflate(extend, extend);

                gp.AddRectangle(rectf);
                // IsVisible covers the interior, and the outline test with a one-pixel pen also
                // catches points lying exactly on the edge.
                res = gp.IsVisible(x, y, g) || gp.IsOutlineVisible(x, y, Pens.Black, g);
            }

            return res;
        }

        public void GetMargins(System.Drawing.Graphics g, RenderingContext context, out float top, out float bottom)
        {
            // The item adds no vertical margin to the chart's layout.
            top = 0f;
            bottom = 0f;
        }

        public void OnDisconnected()
        {
            this.myLayer = null;
        }

        public DoubleRange GetVisibleDataRange(System.Drawing.Graphics g, RenderingContext context, DateTime from, DateTime to)
        {
            // Both ends are NaN, so the item reports no value range of its own for the given time
            // span.
            return new DoubleRange(double.NaN, double.NaN);
        }

        public void OnConnected(Layer layer)
        {
            this.myLayer = layer;
        }

        public virtual void Draw(System.Drawing.Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
        {
            RectangleF rectf = myDataSource.GetData(this, context);
            if (rectf == InvalidRectangleF.Instance)
            {
                return;
            }

            bool isForcedBW = context.RenderingContext.IsForcedBW;
            using (Pen pen = new Pen(isForcedBW ? Color.Black : myColor))
            {
                // Normalizes negative width or height, as happens while the user drags up or left,
                // because DrawRectangle draws nothing for negative sizes.
                RectangleF rect = new RectangleF(Math.Min(rectf.X, rectf.X + rectf.Width), Math.Min(rectf.Y, rectf.Y + rectf.Height), Math.Abs(rectf.Width), Math.Abs(rectf.Height)); //грамотный рект для превью не вида x+,y+

                // Any other mode leaves mySelected as the previous paint set it and keeps the
                // pen's default width of 1.
                switch (mode)
                {
                    case VisualObjectPaintMode.DynamicDefault:
                        this.mySelected = false;
                        pen.Width = 1f;
                        break;
                    case VisualObjectPaintMode.SelectedOrLocked:
                        this.mySelected = true;
                        // A selected item gets a 2-pixel border only on a focused chart.
                        pen.Width = focused ? 2f : 1f;
                        break;
                }

                // Highlight, border and handles are only drawn in colour mode on a focused chart.
                if (!isForcedBW)
                {
                    if (focused)
                    {
                        if (mySelected || myForceSelected)
                        {
                            // Alpha 150 out of 255 keeps the chart visible through the highlight
                            // band.
                            using (SolidBrush brush = new SolidBrush(Color.FromArgb(150, context.SelectedObjectHighlightColor)))
                            using (Pen highlightPen = new Pen(brush, DrawingTweaks.HighlightSize))
                            {
                                g.DrawRectangle(highlightPen, rect.X, rect.Y, rect.Width, rect.Height);
                            }
                        }
                    }
                }

                // The fill is drawn after the highlight, so it covers the inner half of the
                // highlight band.
                if (myFillInterior)
                {
                    // In forced black-and-white mode the fill is solid black, whatever the item's
                    // colour.
                    using (SolidBrush brush = new SolidBrush(isForcedBW ? Color.Black : myColor))
                    {
                        RectangleF a = new RectangleF(Math.Min(rect.X, rect.X + rect.Width), Math.Min(rect.Y, rect.Y + rect.Height), Math.Abs(rect.Width), Math.Abs(rect.Height));
                        g.FillRectangle(brush, a); //грамотный рект для заполнения
                    }
                }

                if (!isForcedBW)
                {
                    if (focused)
                    {
                        // When the item is unselected and VisibleBorder is false, only the fill
                        // (if any) appears on screen.
                        if (this.myVisibleBorder || mySelected || myForceSelected)
                        {
                            g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height); //natural - no invert
                        }
                    }
                }
            }

            // Each handle is a circle of radius 4 in an 8 x 8 box centred on its point; the handle
            // at (10,0) gets the box (6,-4,8,8).
            float SizeOfPoints = 4; //4 only(makes annotation 'edit' dashed-line rect) - other values(7) are too big
            // Handles are drawn only for force-selection, while IsHitAt tests the owner's handles
            // whenever mySelected is true.
            if (focused && myForceSelected && myPointsVisible)
            {
                // Alpha 170 gives semi-transparent white centres, outlined in black below.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(170, Color.White)))
                {
                    // Handles use the raw rectangle, so their order follows the drag direction
                    // when width or height is negative.
                    PointF[] ps = GetPointPositions(rectf);
                    for (int j = 0; j < ps.Length; j++)
                    {
                        g.FillEllipse(brush, ps[j].X - SizeOfPoints, ps[j].Y - SizeOfPoints, SizeOfPoints * 2, SizeOfPoints * 2); //грамотный рект
                        g.DrawEllipse(Pens.Black, ps[j].X - SizeOfPoints, ps[j].Y - SizeOfPoints, SizeOfPoints * 2, SizeOfPoints * 2); //грамотный рект
                    }
                }
            }
        }

        /// <summary>
        /// Returns eight handles clockwise from the top-left: the corners and edge midpoints. For
        /// (0,0,10,20): (0,0),(5,0),(10,0),(10,10),(10,20),(5,20),(0,20),(0,10).
        /// </summary>
        public PointF[] GetPointPositions(RectangleF data)
        {
            PointF[] pts = new PointF[8];
            pts[0].X = data.Left;
            pts[1].X = data.Left + data.Width / 2;
            pts[2].X = data.Left + data.Width;
            pts[3].X = data.Left + data.Width;
            pts[4].X = data.Left + data.Width;
            pts[5].X = data.Left + data.Width / 2;
            pts[6].X = data.Left;
            pts[7].X = data.Left;
            pts[0].Y = data.Top;
            pts[1].Y = data.Top;
            pts[2].Y = data.Top;
            pts[3].Y = data.Top + data.Height / 2;
            pts[4].Y = data.Top + data.Height;
            pts[5].Y = data.Top + data.Height;
            pts[6].Y = data.Top + data.Height;
            pts[7].Y = data.Top + data.Height / 2;

            return pts;
        }

        public LayerObject Owner
        {
            get
            {
                return myOwner;
            }
        }

        /// <summary>
        /// Returns null when the owner does not implement ControlPoints.
        /// </summary>
        public ControlPoints ControlPoints
        {
            get
            {
                return Owner as ControlPoints;
            }
        }

        /// <summary>
        /// Read-only because only Draw decides this value.
        /// </summary>
        public bool Selected
        {
            get
            {
                return mySelected;
            }
        }

        public bool ForceSelected
        {
            get
            {
                return myForceSelected;
            }
            set
            {
                myForceSelected = value;
            }

        }
        #endregion

        /// <summary>
        /// Exposes the same data source that Draw and IsHitAt query, so callers get rectangles
        /// consistent with what is painted.
        /// </summary>
        public RectVisualObjectDataSource GetDS
        {
            get { return myDataSource; }
        }
        public bool VisibleBorder { get { return myVisibleBorder; } set { myVisibleBorder = value; } }
        public bool FillInterior { get { return myFillInterior; } set { myFillInterior = value; } }

        // option to hide annotation points in chart
        private bool myPointsVisible=true;
        /// <summary>
        /// Affects drawing only; IsHitAt still tests the owner's handles for a selected item with
        /// hidden points.
        /// </summary>
        public bool PointsVisible { get { return myPointsVisible; } set { myPointsVisible = value; } }
    }
}
