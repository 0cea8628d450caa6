/*
 * Draws Andrew's Pitchfork annotations on a chart. AndrewPitchforkTool turns three left clicks
 * into a PitchforkObject, which keeps three anchor points in date/value space and renders three
 * lines from them. The first click adds the object to the top layer with all anchors at the click.
 * The second click places anchors 1 and 2, and the third places anchor 2, selects the figure and
 * hands it to the undo buffer. Each line gets its pixel endpoints from the nested data source,
 * which converts the anchors to screen coordinates at render time. Escape or a right click removes
 * an unfinished object and switches the chart back to the selection tool.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts.Annotations
{
    [Serializable]
    public class AndrewPitchforkTool : AnnotationTool
    {
        /// <summary>
        /// Static, so the creator type set through CreatorType is shared by every instance of this
        /// tool.
        /// </summary>
        private static Type myCreatorType;

        /// <summary>
        /// The pitchfork being placed: null before the first click and after the third click or a
        /// cancel.
        /// </summary>
        private PitchforkObject myPitchforkObject = null;
        /// <summary>
        /// Clicks taken for the current pitchfork: 0 means none is in progress, and 1 or 2 means
        /// the object is on the layer waiting for the next click.
        /// </summary>
        private int myPasses = 0;

        public AndrewPitchforkTool(Chart chart)
            : base(chart)
        {

        }

        public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
        {
            // Character 27 is Escape.
            if (key.KeyChar == ((char)27))
            {
                key.Handled = true;
                // Only an object still being placed is removed, and the counter is reset so the
                // next click starts a new pitchfork.
                if ((myPitchforkObject != null) && (myPasses > 0))
                {
                    Layer layer = myPitchforkObject.Layer;

                    layer.RemoveLayerObject(myPitchforkObject);
                    myPitchforkObject.Dispose();
                    myPitchforkObject = null;

                    myPasses = 0;
                }
                this.Cancel();

                // Chart.ChartTool is now the SelectionTool installed by Cancel, and a button-less
                // move at the current cursor position lets it react to the pointer at once rather
                // than on the next real move.
                Point currentPos = this.Chart.Host.PointToClient(Cursor.Position);
                this.Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, currentPos.X, currentPos.Y, 0));
            }
        }

        public override ManipulableObject GetManipulatedObject()
        {
            return myPitchforkObject;
        }

        public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
        {
            if ((args.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // A zero count means no pitchfork is in progress, so any leftover reference is
                // dropped before a new one is started.
                if (myPasses == 0)
                {
                    myPitchforkObject = null;
                }
                if (myPitchforkObject == null)
                {
                    // The object must be on a layer before the Set*Position calls, because they
                    // convert pixels through that layer's rendering context.
                    myPitchforkObject = new PitchforkObject();
                    layerGroup.TopLayer.AddLayerObject(myPitchforkObject);
                    // All three anchors start at the click, so the figure collapses to one spot
                    // until later clicks spread it.
                    myPitchforkObject.SetStartPosition(new Point(args.X, args.Y));
                    myPitchforkObject.SetEndPosition_1(new Point(args.X, args.Y));
                    myPitchforkObject.SetEndPosition_2(new Point(args.X, args.Y));
                    layerGroup.OnDataChanged();
                    myPasses = 1;
                }
                else if (myPasses == 1)
                {
                    // Anchor 2 follows anchor 1 here, so the third click only has to move anchor
                    // 2.
                    myPitchforkObject.SetEndPosition_1(new Point(args.X, args.Y));
                    myPitchforkObject.SetEndPosition_2(new Point(args.X, args.Y));
                    layerGroup.Invalidate();
                    myPasses = 2;
                }
                else if (myPasses == 2)
                {
                    // The third click places the last anchor and resets the counter, ending this
                    // figure.
                    myPitchforkObject.SetEndPosition_2(new Point(args.X, args.Y));
                    myPasses = 0;
                    myPitchforkObject.SetStartSelection();
                    Layer layer = myPitchforkObject.Layer;
                    // The object is taken off the layer and added back through the undo action, so
                    // adding it becomes one undoable step. The field is cleared so this tool no
                    // longer reports it as the manipulated object.
                    layer.RemoveLayerObject(myPitchforkObject);
                    LayerObject layerObject = myPitchforkObject;
                    myPitchforkObject = null;
                    UndoBuffer.Get.Execute(new AddNewObjectToExistingLayerAction(layer, layerObject, "Andrew's Pitchfork", layer.ChartContext.Kit, layer.ChartContext.TimeSeriesProperties));
                }
            }
            else if ((args.Button & MouseButtons.Right) == MouseButtons.Right)
            {
                if ((myPitchforkObject != null) && (myPasses > 0))
                {
                    Layer layer = myPitchforkObject.Layer;

                    layer.RemoveLayerObject(myPitchforkObject);
                    myPitchforkObject.Dispose();
                    myPitchforkObject = null;
                    myPasses = 0;
                }
                this.Cancel();

                Point currentPos = this.Chart.Host.PointToClient(Cursor.Position);
                this.Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, currentPos.X, currentPos.Y, 0));
            }
            else
            {
                // Other buttons fall through to the base scrolling and scaling behavior.
                base.OnClick(layerGroup, args);
            }
        }

        public override Type CreatorType
        {
            get
            {
                return myCreatorType;
            }
            set
            {
                myCreatorType = value;
            }
        }
    }

    /// <summary>
    /// Holds a pitchfork's three anchors (0 the pivot, 1 and 2 the outer points) and three
    /// LineItems that draw the median and two parallel tines, registering those lines with
    /// whichever layer it is connected to.
    /// </summary>
    [Serializable]
    public class PitchforkObject : LayerObject, IDisposable, Saveable, ManipulableObject,
        ControlPoints3, ControlPoints2, ControlPoints, DomObjectContainer, DomObject, 
        DataPointInfoProvider, Annotation
    {
        /// <summary>
        /// Computes pixel endpoints for one pitchfork line. The first index names the anchor where
        /// the line starts. The second picks the far point: 3 the midpoint of anchors 1 and 2, 4
        /// the upper tine point, and anything else the lower tine point.
        /// </summary>
        [Serializable]
        private class myVisualObjectDataSource : LineVisualObjectDataSource
        {
            private int myPoint1, myPoint2, myExtendable;

            public myVisualObjectDataSource(int pt1, int pt2)
            {
                myPoint1 = pt1;
                myPoint2 = pt2;
            }

            public myVisualObjectDataSource(int pt1, int pt2, int extendable)
            {
                myPoint1 = pt1;
                myPoint2 = pt2;
                myExtendable = extendable;
            }
            
            public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
            {
                LineVisualObjectData retVal;
                retVal = new LineVisualObjectData();
                // The owner is the PitchforkObject, read through ControlPoints so all three
                // anchors are reachable by index.
                ControlPoints point = (ControlPoints)vobj.Owner;

                float[] xs = new float[3];
                float[] ys = new float[3];

                int i;

                for (i = 0; i < 3; i++)
                {
                    xs[i] = context.DateTimeToX(point.GetPoint(i).GetDateTime());
                    ys[i] = context.ValueToY(point.GetPoint(i).GetValue());
                }

                // Both ends of the line are shifted right by half the usable bar width, measured
                // at the start anchor's date, so the slope is unchanged.
                float step = DrawingTweaks.GetUsefulBarWidth(context.GetBarWidth(point.GetPoint(myPoint1).GetDateTime())) / 2;
                float xmiddle = (xs[1] + xs[2]) / 2;
                float ymiddle = (ys[1] + ys[2]) / 2;

                // xupperm simplifies to x1 + (xmiddle - x0): anchor 1 moved by the vector from the
                // pivot to the midpoint, so its line runs parallel to the median, and xlowerm does
                // the same from anchor 2. Example: anchors (0,0), (10,-10) and (10,10) give
                // midpoint (10,0), upper point (20,-10) and lower point (20,10).
                float xupperm = 2 * xs[1] + xs[2] - xs[0] - xmiddle;
                float xlowerm = 2 * xs[2] + xs[1] - xs[0] - xmiddle;

                float yupperm = 2 * ys[1] + ys[2] - ys[0] - ymiddle;
                float ylowerm = 2 * ys[2] + ys[1] - ys[0] - ymiddle;

                float xl2 = 0, yl2 = 0;
                if (myPoint2 == 3)
                {
                    xl2 = xmiddle;
                    yl2 = ymiddle;
                }
                else if (myPoint2 == 4)
                {
                    xl2 = xupperm;
                    yl2 = yupperm;
                }
                else
                {
                    xl2 = xlowerm;
                    yl2 = ylowerm;
                }

                retVal.SetData(xs[myPoint1] + step, ys[myPoint1], xl2 + step, yl2, true, false);

                return retVal;
            }

            public int ExtendForever
            {
                set
                {
                    myExtendable = value;
                }
                get
                {
                    return myExtendable;
                }
            }
        }

        /// <summary>
        /// Connected layer: null until OnConnected and again after OnDisconnected. Every
        /// pixel-based method below dereferences it.
        /// </summary>
        private Layer myLayer;
        private bool myStillDrawing = false;
        private bool myMoving = false;

        /// <summary>
        /// Anchors are kept as date and value rather than pixels, and are converted through the
        /// rendering context whenever they are drawn or hit-tested.
        /// </summary>
        private AnchorPoint[] myControlPoints = new AnchorPoint[3];
        /// <summary>
        /// Snapshot taken by SetStartDrag. The pixel-offset Move and MovePoint add their offsets to
        /// these copies, not to the live anchors, so each offset is a total measured from the drag
        /// start.
        /// </summary>
        private AnchorPoint[] myDragControlPoints = new AnchorPoint[3];
        private LineItem[] myLines = new LineItem[3];

        public PitchforkObject()
        {
            myLayer = null;

            InitState();
        }

        /// <summary>
        /// Copies anchor positions, line colors and line widths. Each line gets a fresh data source
        /// with the same index pairs, and the copy starts with no layer.
        /// </summary>
        public PitchforkObject(PitchforkObject other)
        {
            int i;

            for (i = 0; i < myControlPoints.Length; i++)
                myControlPoints[i] = new AnchorPoint(other.GetPoint(i));

            for (i = 0; i < myLines.Length; i++)
            {
                myLines[i] = new LineItem(this, other.Lines[i].Color, new myVisualObjectDataSource(i, i + 3));
                myLines[i].ExtendForever(LineExtension.ThroughPoint2);
                myLines[i].Width = other.Lines[i].Width;
            }
        }

        public PitchforkObject(RenderingContext renderingContext,
            Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader,
            IdToObjectMap sharedObjects)
        {
            // Reads the element written by Save: the version must be 1, followed by three anchors
            // and then Color0 to Color2, in that order.
            using (XmlReadBlock block = new XmlReadBlock(reader, "AndrewsPitchfork"))
            {
                Param.Check(block.GetAttribute("Version") == "1");

                myControlPoints[0] = new AnchorPoint(reader, true);
                myControlPoints[1] = new AnchorPoint(reader, true);
                myControlPoints[2] = new AnchorPoint(reader, true);

                for (int i = 0; i < myLines.Length; i++)
                {
                    myLines[i] = new LineItem(this, XmlUtils.ReadColorElement(reader, "Color" + i), new myVisualObjectDataSource(i, i + 3));
                    myLines[i].Extension = LineExtension.ThroughPoint2;
                }
            }
        }


        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects,
            ObjectPathManager pathManager)
        {
            // Writes the anchors and then the line colors, in the order the reading constructor
            // expects.
            using (XmlWriteBlock block = new XmlWriteBlock(writer, "AndrewsPitchfork"))
            {
                writer.WriteAttributeString("Version", "1");

                myControlPoints[0].Save(writer, sharedObjects);
                myControlPoints[1].Save(writer, sharedObjects);
                myControlPoints[2].Save(writer, sharedObjects);

                for (int i = 0; i < myLines.Length; i++)
                {
                    XmlUtils.WriteColorElement(writer, "Color" + i, myLines[i].Color);
                }
            }

        }

        public VisualObject[] GetVisualObjects()
        {
            return myLines;
        }

        public string GetShortName()
        {
            return "Andrew's Pitchfork";
        }

        public string GetLongName()
        {
            return this.GetShortName();
        }

        public bool HasFirstTime
        {
            get
            {
                return false;
            }
        }

        private void InitState()
        {
            int i;
            for (i = 0; i < myControlPoints.Length; i++)
            {
                // i < 3 holds for all three indexes, so every anchor is built with true.
                myControlPoints[i] = new AnchorPoint(i < 3);
            }
            for (i = 0; i < myLines.Length; i++)
            {
                myLines[i] = new LineItem(this, Color.Red, new myVisualObjectDataSource(i, i + 3));
                myLines[i].ExtendForever(LineExtension.ThroughPoint2);
                // While the figure is being placed, the lines draw only their points;
                // SetStartSelection turns on full drawing after the third click.
                myLines[i].DrawPointsOnly = true;
            } 
        }

        public void OnDeselected()
        {
            for (int i = 0; i < myLines.Length; i++)
            {
                myLines[i].ForceSelected = false;
            }
        }
        /// <summary>
        /// Marks all three lines selected together, and OnDeselected clears them together, so the
        /// figure highlights as one.
        /// </summary>
        public void OnSelected()
        {
            for (int i = 0; i < myLines.Length; i++)
            {
                myLines[i].ForceSelected = true;
            }
        }

        /// <summary>
        /// Removes each line from the layer before dropping the reference, so it must only be
        /// called while connected.
        /// </summary>
        public void OnDisconnected()
        {
            for (int i = 0; i < myLines.Length; i++)
            {
                myLayer.RemoveVisualObject(myLines[i]);
            }
            myLayer = null;
        }

        public void OnConnected(Layer layer)
        {
            myLayer = layer;

            for (int i = 0; i < myLines.Length; i++)
            {
                myLayer.AddVisualObject(myLines[i]);
            }
        }

        public Layer Layer
        {
            get
            {
                return myLayer;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// x and y are pixel offsets applied to the snapshot of anchor pt, so SetStartDrag must run
        /// first; a zero offset leaves the anchor unchanged. Example: a snapshot at x 200 with
        /// offset 15 sets the anchor to the date at x 215.
        /// </summary>
        public void MovePoint(int x, int y, int pt)
        {
            if ((x != 0) || (y != 0))
            {
                using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                    myControlPoints[pt].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
                        context.YToValue((int)context.ValueToY(myDragControlPoints[pt].GetValue()) + y));
                    myLayer.LayerGroup.Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns the index of the first visible anchor whose box of plus or minus 4 pixels
        /// contains the point, or -1 if none does. Example: an anchor at (100, 50) is hit by (104,
        /// 46) but not by (105, 50).
        /// </summary>
        public int IsAnyHit(int x, int y)
        {
            int i, x1, y1, retVal = -1;

            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                
                for (i = 0; i < myControlPoints.Length; i++)
                {
                    if (myControlPoints[i].GetVisible())
                    {
                        x1 = context.DateTimeToX(myControlPoints[i].GetDateTime());
                        y1 = (int)context.ValueToY(myControlPoints[i].GetValue());

                        if ((x >= x1 - 4 && x <= x1 + 4) &&
                            (y >= y1 - 4 && y <= y1 + 4))
                        {
                            retVal = i;
                            break;
                        }
                    }
                }
            }

            return retVal;
        }

        public ControlPoint GetPoint(int Index)
        {
            return myControlPoints[Index];
        }

        /// <summary>
        /// Adds the duplicate to this object's layer and returns the duplicate's first line as the
        /// handle for it.
        /// </summary>
        public WithControlPoints Copy()
        {
            PitchforkObject pf = new PitchforkObject(this);
            myLayer.AddLayerObject(pf);
            return pf.Lines[0];
        }

        public void SetEndDrag()
        {
            myMoving = false;
        }

        /// <summary>
        /// Snapshots every anchor so that later pixel moves are measured from these positions.
        /// </summary>
        public void SetStartDrag(int x, int y)
        {
            for (int i = 0; i < myDragControlPoints.Length; i++)
            {
                myDragControlPoints[i] = new AnchorPoint(myControlPoints[i]);
            }
            myMoving = true;
        }

        /// <summary>
        /// Shifts all three anchors by the same pixel offset from their snapshots, moving the whole
        /// figure; SetStartDrag must run first.
        /// </summary>
        public void Move(int x, int y)
        {
            if ((x != 0) || (y != 0))
            {
                using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                    for (int i = 0; i < 3; i++)
                    {
                        myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x),
                            context.YToValue((int)context.ValueToY(myDragControlPoints[i].GetValue()) + y));
                    }
                    myLayer.LayerGroup.Invalidate();
                }
            }
        }

        public int Count
        {
            get
            {
                return myControlPoints.Length;
            }
        }

        public bool IsMoving
        {
            get
            {
                return myMoving;
            }
        }

        public void Move(DateTime dt, double Value)
        {
            //Don't really do anything
        }

        public void MovePoint(DateTime dt, double Value, int pt)
        {
            // Negative indexes are rejected here; an index above 2 fails on the array access.
            Param.Check(pt > -1);
            myControlPoints[pt].SetTo(dt, Value);
            myLayer.LayerGroup.Invalidate();
        }

        /// <summary>
        /// Converts the pixel position to a date and value through the connected layer's rendering
        /// context. SetEndPosition_1 and SetEndPosition_2 do the same for anchors 1 and 2.
        /// </summary>
        public void SetStartPosition(Point startposition)
        {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
            }
        }

        public void SetEndPosition_1(Point endposition)
        {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
            }
        }

        public void SetEndPosition_2(Point endposition)
        {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[2].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
            }
        }

        public bool StillDrawing
        {
            get
            {
                return myStillDrawing;
            }
            set
            {
                myStillDrawing = value;
            }
        }

        public void SetStartSelection()
        {
            for (int i = 0; i < myLines.Length; i++)
            {
                myLines[i].DrawPointsOnly = false;
            }
            myLayer.SelectionManager.SelectedObject = myLines[0];
        }

        public LineItem[] Lines
        {
            get
            {
                return myLines;
            }
        }

        public void GetDomSubObjects(DomObjectCollection collection)
        {
            for (int i = 0; i < myLines.Length; i++)
            {
                // Each line is listed under a name ending in its index, from PitchFork Line0 to
                // PitchFork Line2.
                collection.Add("PitchFork Line" + i, myLines[i]);
            }
        }


        /// <summary>
        /// Returns one entry per line at time t, each labeled with the short name. The text is the
        /// line's own info string if it gives one, otherwise the value formatted by the layer's
        /// value scale, or n/a when the value is undefined.
        /// </summary>
        public  DataPointInfo[] GetInfoFor(DateTime t)
        {
            FormatDefinition format = myLayer.ValueScale.GetFormatDef();
            DataPointInfo[] retVal = new DataPointInfo[myLines.Length];

            int i = 0;
            Color color;
            string inform;
            double v;
            string formatted;

            foreach (LineItem line in myLines)
            {
                v = line.GetValueInside(t, out color, out inform);
                formatted = (inform != null)
                    ? inform
                    : Value.IsDefined(v)
                        ? format.Format(v)
                        : "n/a";

                retVal[i++] = new DataPointInfo(this.GetShortName(), formatted, color);
            }
            return retVal;
        }
    }
}
