/*
 * Draws a line plot and also fills a square dot at each defined data point in the visible date
 * range, on top of whatever the base class draws. The dot size lives in myDotSize and is saved as
 * a "DotPlot" XML element after the base plot's own data. It is also exchanged through
 * AdditionalSettings and through a properties dialog. Dialog edits go to the undo buffer as an
 * action that applies the new properties and returns a copy of itself with old and new swapped.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class LineAndDotPlot : LinePlot
    {
        /// <summary>
        /// -1 is a marker value: while it is set, GetRects sizes each dot from the bar width at
        /// that point's time instead of using a fixed size.
        /// </summary>
        private float myDotSize = -1;

        #region constructors

        public LineAndDotPlot(ChartDataSource dataSource, TimeSeriesField field,
            LayerObject owner, Color[] colorWithAlternate, VisualObjectPriority priority)
            : base(dataSource, field, owner, colorWithAlternate, priority) { }

        public LineAndDotPlot(ChartDataSource dataSource, TimeSeriesField field,
            LayerObject owner, VisualObjectPriority priority, XmlReader reader, IdToObjectMap sharedObjects)
            : base(dataSource, field, owner, priority, reader, sharedObjects)
        {
            // The DotPlot element is optional, so data without it loads with the automatic -1
            // size; the base constructor has already read its part, matching the order Save writes
            // in.
            if (reader.IsStartElement("DotPlot"))
            {
                using (XmlReadBlock block = new XmlReadBlock(reader, "DotPlot"))
                {
                    int version = int.Parse(block.GetAttribute("Version"));
                    myDotSize = XmlUtils.ReadFloatElement(reader, "DotSize");
                }
            }
            else
            {
                myDotSize = -1;
            }
        }

        #endregion

        #region public functions

        #region overrides

        public override void Save(System.Xml.XmlWriter writer, ObjectToIdMap sharedObjects)
        {
            // The base data must be written first, because the loading constructor runs the base
            // constructor before it looks for DotPlot.
            base.Save(writer, sharedObjects);

            using (XmlWriteBlock block = new XmlWriteBlock(writer, "DotPlot"))
            {
                writer.WriteAttributeString("Version", "1");
                XmlUtils.WriteFloatElement(writer, "DotSize", myDotSize);
            }

        }

        #endregion

        #endregion

        #region private functions

        /// <summary>
        /// Inflate grows every side by the given amounts, so an inflate of h makes each side 2h
        /// longer; it works on a copy of each struct, so the caller's array is left unchanged and
        /// can be drawn again.
        /// </summary>
        void DrawPoints(Graphics g, RectangleF[] rs, Brush b, float xInflate, float yInflate)
        {
            foreach (RectangleF r in rs)
            {
                RectangleF rect = r;
                rect.Inflate(xInflate, yInflate);
                g.FillRectangle(b, rect);
            }
        }


        /// <summary>
        /// Walks the data in order and stops at the first point later than to, so the points must
        /// be in ascending time order; points whose value or screen position is undefined are
        /// skipped. Each square is centred on the point: with sz 6 at x=100, y=50 the rectangle is
        /// (97, 47, 6, 6).
        /// </summary>
        private RectangleF[] GetRects(TimeSeriesValues lineData, LayerRenderingContext context, DateTime from, DateTime to)
        {
            int cnt = lineData.Count;
            RectangleF[] rs = new RectangleF[cnt];
            int rCnt = 0;
            for (int i = 0; i < cnt; i++)
            {
                TimeSeriesValuesCacheItem elem = lineData[i];
                if (elem.Time >= from)
                {
                    if (elem.Time > to) break;
                    if (Value.IsDefined(elem.Value))
                    {
                        int x = context.DateTimeToXMid(elem.Time);
                        float y = context.ValueToY(elem.Value);
                        if (Value.IsDefined(x) && Value.IsDefined(y))
                        {
                            float sz;
                            if (myDotSize != -1) sz = myDotSize;
                            else sz = DrawingTweaks.GetUsefulBarWidth(context.GetBarWidthForPainting(elem.Time));
                            rs[rCnt++] = new RectangleF(x - sz / 2, y - sz / 2, sz, sz);
                        }
                    }
                }
            }
            // Shrinks the array to the dots actually filled, so callers never see empty slots;
            // with no dots it returns an empty array.
            if (rCnt != rs.Length)
            {
                RectangleF[] tmp = new RectangleF[rCnt];
                Array.Copy(rs, tmp, rCnt);
                rs = tmp;
            }
            return rs;
        }

        RectangleF[] GetRects(LayerRenderingContext context)
        {
            DateTime from, to;
            // The visible range both limits the data fetched and is passed on, so GetRects filters
            // again by the same bounds.
            GetVisibleDateRange(context, context.RenderingContext, out from, out to);

            TimeSeriesValues lineData = GetLineData(from, to);
            return GetRects(lineData, context, from, to);
        }

        RectangleF[] GetDrawRects(Graphics g, LayerRenderingContext context)
        {
            return GetRects(context);
        }
        #endregion

        #region object drawing

        public override void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
        {
            base.Draw(g, context, mode, focused);

            RectangleF[] rs = GetDrawRects(g, context);
            
            // In forced black-and-white rendering there is no selection highlight, and the dots
            // are drawn black instead of in the plot colour.
            bool wantFixed = context.RenderingContext.IsForcedBW;
            bool wantSelected = !wantFixed && mode == VisualObjectPaintMode.Selected && focused;
            // The enlarged highlight squares are drawn first, so the normal dots painted
            // afterwards cover their centres and leave only a border.
            if (wantSelected)
            {
                using (SolidBrush b = new SolidBrush(context.SelectedObjectHighlightColor))
                {
                    DrawPoints(g, rs, b, DrawingTweaks.HighlightSize, DrawingTweaks.HighlightSize);
                }
            }
            using (SolidBrush b = new SolidBrush(wantFixed ? Color.Black : Color))
            {
                DrawPoints(g, rs, b, 0, 0);
            }
        }

        #endregion

        #region properties

        public override AdditionalSettings AdditionalSettings
        {
            get
            {
                // A new settings object is built on each read, so changing the returned object
                // does not change the plot.
                return new LineAndDotAdditionalSettings(myPenDashStyle, myPenWidth, myDotSize);
            }
            set
            {
                // Param.Check rejects any other settings type before the cast.
                Param.Check(value is LineAndDotAdditionalSettings);
                LineAndDotAdditionalSettings settings = (LineAndDotAdditionalSettings)value;
                myPenDashStyle = settings.PenDashStyle;
                myPenWidth = settings.PenWidth;
                myDotSize = settings.DotSize;
            }
        }

        public override PlotStyle PlotStyle
        {
            get { return Style; }
        }
             
        #endregion

        #region properties dialog functions

        public override ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
        {
            LineAndDotPlotProperties oldProps = getProperties();
            using (LineAndDotPropertiesDialog dlg = new LineAndDotPropertiesDialog())
            {
                dlg.setProperties(oldProps);
                if (dlg.ShowDialog(parent) == DialogResult.OK)
                {
                    LineAndDotPlotProperties newProps = dlg.getProperties();
                    // When nothing changed, no action goes into the undo buffer.
                    if (!(oldProps.Equals(newProps)))
                        DalleZo.Utility.Undo.UndoBuffer.Get.Execute(new ChangePlotPropertiesAction(this, oldProps, newProps));

					// commit regular plot properties and dot size as defaults, if requested.
					if (dlg.SetDefaults)
					{
						// The request to store defaults is sent whenever the box is ticked, even
						// if the properties did not change.
						this.myLayer.ChartContext.FireNewPlotStyleDefaultsSetRequested(this.PlotStyle, this.AdditionalSettings);
					}
                }
            }
            return null; 
        }

        private LineAndDotPlotProperties getProperties()
        {
            return new LineAndDotPlotProperties(myColor, myPenWidth, myPenDashStyle, myDotSize);
        }

        /// <summary>
        /// The Color property is set rather than the field, unlike the other values; the layer is
        /// told about the change only when the plot has one.
        /// </summary>
        private void setProperties(LineAndDotPlotProperties props)
        {
            Color = props.Color;
            myDotSize = props.DotSize;
            myPenWidth = props.LineWidth;
            myPenDashStyle = props.LineStyle;
            if (myLayer != null)
                myLayer.OnDataChanged();
        }

        #endregion

        #region statics

        static Image OurIcon = new Bitmap(typeof(LinePlot), "LineDotPlotIcon.png");
        public static PlotStyle Style
        {
            get
            {
                // Each read builds a new PlotStyle that shares the single static icon.
                return new PlotStyle(new CreateLineAndDotPlot(), "Line And Dot Plot", OurIcon);
            }
        }

        #endregion

        #region inner classes

        [Serializable]
        private class CreateLineAndDotPlot : PlotCreator
        {
            #region IPlotCreator Members

            public Plot CreatePlot(LayerObject owner, ChartDataSource dataSource, VisualObjectPriority priority)
            {
                // New plots start with the default double field and black as their only colour.
                return new LineAndDotPlot(dataSource,  StandardFields.DefaultDoubleField,
                    owner, new Color[] { Color.Black }, priority);
            }

            #endregion
        }

        [Serializable]
        private class ChangePlotPropertiesAction : DoAndUndoUserAction
        {
            [SerializeReferenceOnly]
            private LineAndDotPlot myPlot;
            private LineAndDotPlotProperties myOldProperties;
            private LineAndDotPlotProperties myNewProperties;

            public ChangePlotPropertiesAction(LineAndDotPlot plot, LineAndDotPlotProperties oldProps,
                LineAndDotPlotProperties newProps)
            {
                myPlot = plot;
                myOldProperties = oldProps;
                myNewProperties = newProps;
            }

            /// <summary>
            /// Returns a copy with old and new swapped, so running the returned action restores the
            /// earlier properties, and undo and redo keep switching between the two sets.
            /// </summary>
            protected override DoAndUndoUserAction Perform()
            {
                myPlot.setProperties(myNewProperties);
                myPlot.FireColorChanged(myPlot.myColor);
                return new ChangePlotPropertiesAction(myPlot, myNewProperties, myOldProperties);
            }

            public override string GetActionName()
            {
                return "Change Plot Properties";
            }
        }
        #endregion
    }
}
