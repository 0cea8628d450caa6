/*
 * A chart annotation defined by two anchor points and drawn as three arcs centred on the first
 * point, whose horizontal and vertical radii are percentages (by default 38.2, 50 and 61.8) of the
 * pixel distance to the second point, plus a line joining the two points. Each arc's geometry is
 * computed at draw time by the nested data source, which reads the owner's Percents by index, so a
 * changed percent shows on the next repaint. Connecting to a Layer registers the arcs, and the
 * control line when the user wants it; selection adds the line temporarily. Dragging offsets a
 * snapshot of the points taken by SetStartDrag. Static defaults are copied into new objects by
 * ApplyDefault and can be saved, loaded or reset as a group.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Charts.Annotations
{
    /// <summary>
    /// Summary description for FibonacciArcObject.
    /// </summary>
    [Serializable]
    public class FibonacciArcObject : LayerObjectWithTwoControlPoints3, LayerObjectWithTwoControlPoints2, LayerObjectWithTwoControlPoints, LayerObject, IDisposable, Saveable, ManipulableObject, Annotation, ControlPoints3, ControlPoints2, ControlPoints, ObjectWithAPropertiesDialog, DomObjectContainer, DomObject, DataPointInfoProvider, LineVisualObjectDataSource
    {
        /// <summary>
        /// Supplies one arc's bounding box, centred on control point myPoint1, with radii taken as
        /// a percentage of the offset to control point myPoint2.
        /// </summary>
        [Serializable]
        protected class myVisualObjectDataSource : ArcVisualObjectDataSource
        {
            /// <summary>
            /// Position of this arc's percent in the owner's Percents array.
            /// </summary>
            private int myIndex;
            private int myPoint1;
            private int myPoint2;
            /// <summary>
            /// Fallback percent; it is replaced on every GetArcData call when the owner is a
            /// FibonacciArcObject.
            /// </summary>
            private double myPercent;


            public myVisualObjectDataSource(int index, int pt1, int pt2, double percent)
            {
                myIndex = index;
                myPoint1 = pt1;
                myPoint2 = pt2;
                myPercent = percent;
            }
            /// <summary>
            /// Example: first point at pixel (100, 200), second at (160, 140), percent 50 gives
            /// deltaX 60 and deltaY -60, so x = 30 and y = -30; startAtSweepAngle is false, y
            /// becomes 30, and the box runs from (70, 170) to (130, 230) with Value1 = Value2 = 30.
            /// </summary>
            public ArcVisualObjectData GetArcData(VisualObject vobj, LayerRenderingContext context)
            {
                ArcVisualObjectData data = new ArcVisualObjectData();
                ControlPoints cp = (ControlPoints)vobj.Owner;
                ControlPoint p1 = cp.GetPoint(myPoint1);
                ControlPoint p2 = cp.GetPoint(myPoint2);

                FibonacciArcObject owner = cp as FibonacciArcObject;
                if (owner != null)
                {
                    // Reading the percent here, not in the constructor, lets SetPercent or a
                    // replaced Percents array take effect without rebuilding the arcs.
                    myPercent = owner.Percents[myIndex];
                }

                int x1 = context.DateTimeToXMid(p1.GetDateTime());
                int y1 = (int)context.ValueToY(p1.GetValue());
                int x2 = context.DateTimeToXMid(p2.GetDateTime());
                int y2 = (int)context.ValueToY(p2.GetValue());
                int deltaX = x2 - x1;
                int deltaY = y2 - y1;

                // Both radii are truncated to whole pixels; only the horizontal one drops its
                // sign, because the sign of the vertical offset is what selects startAtSweepAngle.
                float x = (int)Math.Abs(deltaX * myPercent / 100);
                float y = (int)(deltaY * myPercent / 100);

                // True when the second point's y pixel is at or beyond the first's, meaning deltaY
                // is zero or positive.
                bool startAtSweepAngle = y >= 0;
                y = Math.Abs(y);
                // A zero radius is raised to 1 so the bounding box never collapses to zero width
                // or height.
                if (x == 0)
                {
                    x = 1;
                }
                if (y == 0)
                {
                    y = 1;
                }

                // The box spans the centre point plus and minus each radius, so the ellipse is
                // centred on the first control point.
                data.SetData(x1 - x, y1 - y, x1 + x, y1 + y, startAtSweepAngle);
                data.Value1 = x;
                data.Value2 = y;

                return data;
            }
        }


        /// <summary>
        /// Shared defaults for new objects; DefaultFibonacciArcPropertyAction, LoadSettings and
        /// ResetSettings replace them.
        /// </summary>
        internal static bool ourDisplayControlLine = false;
        internal static Color ourLineColor = Color.Green;
        /// <summary>
        /// Default percents, one per arc.
        /// </summary>
        internal static double[] ourPercentRates = new double[] { 38.2, 50, 61.8 };

        /// <summary>
        /// Null until OnConnected and again after OnDisconnected; MovePoint, Move, IsAnyHit,
        /// SetStartPosition, Copy and GetInfoFor all dereference it, so they need the object to be
        /// connected.
        /// </summary>
        private Layer myLayer;

        /// <summary>
        /// Set by a creation tool; when true at OnConnected the control line is shown, and the flag
        /// is then cleared.
        /// </summary>
        private bool myStillDrawing;

        protected LineItem myControlLine;
        /// <summary>
        /// Whether the control line is currently registered with the layer, which may differ from
        /// myShowControlLine while the object is selected.
        /// </summary>
        private bool myControlLineVisible;
        /// <summary>
        /// The user's persistent choice to show the control line; Save writes this flag, not the
        /// current visibility.
        /// </summary>
        private bool myShowControlLine;
        protected ArcItem[] myArcs = new ArcItem[3];

        /// <summary>
        /// Per-object percents; entry i drives arc i through the nested data source.
        /// </summary>
        protected double[] myPercentRates = new double[] { 38.2, 50, 61.8 };


        /// <summary>
        /// The same array is returned from every GetInfoFor call and overwritten each time.
        /// </summary>
        private DataPointInfo[] myDataPointInfo = new DataPointInfo[3];

        /// <summary>
        /// Live control points: index 0 is the arc centre, index 1 sets the radii.
        /// </summary>
        protected AnchorPoint[] myControlPoints = new AnchorPoint[2];
        /// <summary>
        /// Snapshot taken by SetStartDrag; Move and MovePoint offset these copies, not the live
        /// points.
        /// </summary>
        private AnchorPoint[] myDragControlPoints = new AnchorPoint[2];
        protected bool myMoving;

        /// <summary>
        /// Builds an unconnected object with two new anchor points, default-coloured items and the
        /// current static defaults.
        /// </summary>
        public FibonacciArcObject()
        {
            myLayer = null;

            for (int i = 0; i < myControlPoints.Length; i++)
            {
                myControlPoints[i] = new AnchorPoint(true);
            }

            // CreateLines must run before ApplyDefault, which writes to myControlLine.
            CreateLines();

            // ApplyDefault replaces myPercentRates with a copy of the defaults after the arcs
            // exist; that still works because each arc reads its percent from Percents by index.
            ApplyDefault();
        }
        /// <summary>
        /// Reads the version 2 layout written by Save, or the older version 1 layout that has no
        /// Visible element, in the same element order; it does not call CreateLines or
        /// ApplyDefault, so all colours and percents come from the XML.
        /// </summary>
        public FibonacciArcObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
        {
            using (XmlReadBlock _1 = new XmlReadBlock(reader, "FibonacciArc"))
            {
                string version = _1.GetAttribute("Version");
                // Only versions 1 and 2 pass this check.
                Param.Check(version == "1" || version == "2");

                myControlPoints[0] = new AnchorPoint(reader, true);
                myControlPoints[1] = new AnchorPoint(reader, true);

                using (new XmlReadBlock(reader, "ControlLine"))
                {
                    myControlLine = new LineItem(this, XmlUtils.ReadColorElement(reader, "Color"), this);
                    myControlLine.Width = XmlUtils.ReadIntElement(reader, "Width");

                    if (version == "1")
                    {
                        //old format
                        myShowControlLine = false;
                    }
                    else
                    {
                        myShowControlLine = XmlUtils.ReadBoolElement(reader, "Visible");
                    }
                }
                // Exactly myArcs.Length (three) Arc elements are read in order, each percent
                // stored before its arc is built with the matching index.
                using (new XmlReadBlock(reader, "Arcs"))
                {
                    for (int i = 0; i < myArcs.Length; i++)
                    {
                        using (new XmlReadBlock(reader, "Arc"))
                        {
                            myPercentRates[i] = XmlUtils.ReadDoubleElement(reader, "Percent");

                            myArcs[i] = new ArcItem(this, XmlUtils.ReadColorElement(reader, "Color"), new myVisualObjectDataSource(i, 0, 1, myPercentRates[i]));
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Always writes version 2: two anchor points, a ControlLine element with Color, Width and
        /// Visible, then three Arc elements, each with Percent and Color.
        /// </summary>
        public virtual void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using (new XmlWriteBlock(writer, "FibonacciArc"))
            {
                writer.WriteAttributeString("Version", "2");
                myControlPoints[0].Save(writer, sharedObjects);
                myControlPoints[1].Save(writer, sharedObjects);

                using (new XmlWriteBlock(writer, "ControlLine"))
                {
                    XmlUtils.WriteColorElement(writer, "Color", myControlLine.Color);
                    XmlUtils.WriteIntElement(writer, "Width", myControlLine.Width);
                    // The user's show flag is saved, so a line shown only because the object was
                    // selected is not persisted.
                    XmlUtils.WriteBoolElement(writer, "Visible", myShowControlLine);
                }
                using (new XmlWriteBlock(writer, "Arcs"))
                {
                    for (int i = 0; i < 3; i++)
                    {
                        using (new XmlWriteBlock(writer, "Arc"))
                        {
                            XmlUtils.WriteDoubleElement(writer, "Percent", myPercentRates[i]);
                            XmlUtils.WriteColorElement(writer, "Color", myArcs[i].Color);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Deep copy for Copy: new anchor points, colours, width, arc selection state, show flag
        /// and a cloned percent array, left unconnected with myLayer null.
        /// </summary>
        public FibonacciArcObject(FibonacciArcObject other)
        {
            myLayer = null;

            ControlPoints otherCP = other;
            myControlPoints[0] = new AnchorPoint(otherCP.GetPoint(0));
            myControlPoints[1] = new AnchorPoint(otherCP.GetPoint(1));

            CreateLines();

            myControlLine.Color = other.ControlLine.Color;
            myControlLine.Width = other.ControlLine.Width;
            for (int i = 0; i < 3; i++)
            {
                ArcItem otherArc = other.GetArc(i);
                myArcs[i].Color = otherArc.Color;
                myArcs[i].Selected = otherArc.Selected;
            }
            // With myLayer still null, the setter only records the flag; OnConnected applies it
            // when the copy is added to a layer.
            ShowControlLine = other.ShowControlLine;
            // Cloning keeps the copy's percents independent; the arcs built by CreateLines still
            // pick up this array because they read Percents by index.
            myPercentRates = other.Percents == null ? null : (double[])other.Percents.Clone();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Creates a green control line and three blue arcs, each bound to its index and to control
        /// points 0 and 1; the constructors that call it rely on it to populate myControlLine and
        /// myArcs.
        /// </summary>
        protected virtual void CreateLines()
        {
            myControlLine = new LineItem(this, Color.Green, this);

            for (int i = 0; i < myArcs.Length; i++)
            {
                myArcs[i] = new ArcItem(this, Color.Blue, new myVisualObjectDataSource(i, 0 ,1,myPercentRates[i] ));
            }
        }

        /// <summary>
        /// Returns the three arcs, followed by the control line only while it is registered, so the
        /// array holds three or four items.
        /// </summary>
        public VisualObject[] GetVisualObjects()
        {
            int total = myControlLineVisible ? myArcs.Length + 1 : myArcs.Length;
            VisualObject[] retVal = new VisualObject[total];

            for (int i = 0; i < myArcs.Length; i++)
            {
                retVal[i] = myArcs[i];
            }

            if (myControlLineVisible)
            {
                retVal[myArcs.Length] = myControlLine;
            }

            return retVal;
        }

        public virtual string GetShortName()
        {
            return "Fibonacci Arc";
        }

        public string GetLongName()
        {
            return GetShortName();
        }

        public bool HasFirstTime
        {
            get
            {
                return false;
            }
        }

        public Layer Layer
        {
            get { return myLayer; }
        }

        /// <summary>
        /// Registers all arcs with the layer; the control line is added when the user wants it
        /// shown or the object is still being drawn.
        /// </summary>
        public void OnConnected(Layer layer)
        {
            Param.NotNull(layer);

            myLayer = layer;

            for (int i = 0; i < myArcs.Length; i++)
            {
                myLayer.AddVisualObject(myArcs[i]);
            }

            if (myShowControlLine || myStillDrawing)
            {
                myLayer.AddVisualObject(myControlLine);
                myControlLineVisible = true;
                // Clearing the flag means a later reconnection depends on myShowControlLine alone
                // unless StillDrawing is set again.
                myStillDrawing = false;
            }
        }

        /// <summary>
        /// Removes whatever OnConnected or OnSelected registered; the line is unregistered only if
        /// currently visible, to avoid removing an object that is not there.
        /// </summary>
        public void OnDisconnected()
        {
            for (int i = 0; i < myArcs.Length; i++)
            {
                myLayer.RemoveVisualObject(myArcs[i]);
            }

            if (myControlLineVisible)
            {
                myLayer.RemoveVisualObject(myControlLine);
            }
            myControlLineVisible = false;
            myLayer = null;
        }

        /// <summary>
        /// Selection always shows the control line and forces every item into the selected look.
        /// </summary>
        public void OnSelected()
        {
            if (!myControlLineVisible)
            {
                myLayer.AddVisualObject(myControlLine);
                myControlLineVisible = true;
            }
            myControlLine.ForceSelected = true;

            for (int i = 0; i < 3; i++)
            {
                myArcs[i].ForceSelected = true;
            }
        }

        /// <summary>
        /// The line is removed only if it was shown just for selection; a line the user asked for
        /// stays.
        /// </summary>
        public void OnDeselected()
        {
            if (!myShowControlLine && myControlLineVisible)
            {
                myLayer.RemoveVisualObject(myControlLine);
                myControlLineVisible = false;
            }

            myControlLine.ForceSelected = false;;

            for (int i = 0; i < 3; i++)
            {
                myArcs[i].ForceSelected = false;
            }
        }


        /// <summary>
        /// Always two, the length of myControlPoints.
        /// </summary>
        public int Count
        {
            get { return myControlPoints.Length; }
        }

        /// <summary>
        /// Snapshots both points so each later Move or MovePoint measures its pixel delta from the
        /// drag start; x and y are not used.
        /// </summary>
        public void SetStartDrag(int x, int y)
        {
            myDragControlPoints[0] = new AnchorPoint(myControlPoints[0]);
            myDragControlPoints[1] = new AnchorPoint(myControlPoints[1]);
            myMoving = true;
        }
        public void SetEndDrag()
        {
            myMoving = false;
        }

        /// <summary>
        /// Example: if point pt was at pixel (100, 50) when dragging began, MovePoint(10, -5, pt)
        /// puts it at (110, 45), and a later MovePoint(12, -5, pt) gives (112, 45), not a sum of
        /// both; a zero delta changes nothing and skips the repaint.
        /// </summary>
        public void MovePoint(int x, int y, int pt)
        {
            if (x != 0 || y != 0)
            {
                using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
                        myLayer.LayerGroup.Host.RenderingContext);

                    // Converts the snapshot to pixels, adds the delta and converts back to a date
                    // and value, so the move snaps to what the pixel scale can express.
                    myControlPoints[pt].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
                         context.YToValue((int)context.ValueToY(myDragControlPoints[pt].GetValue()) + y));

                    myLayer.LayerGroup.Invalidate();
                }
            }

        }

        /// <summary>
        /// Moves both points by the same pixel offset from their drag-start snapshots, keeping the
        /// arc shape while translating it.
        /// </summary>
        public void Move(int x, int y)
        {
            if (x != 0 || y != 0)
            {
                using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
                        myLayer.LayerGroup.Host.RenderingContext);

                    for (int i = 0; i < 2; i++)
                    {
                        myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x),
                             context.YToValue((int)context.ValueToY(myDragControlPoints[i].GetValue()) + y));
                    }
                    myLayer.LayerGroup.Invalidate();
                }
            }

        }

        /// <summary>
        /// Returns the index of the first visible control point whose 9-by-9-pixel square around it
        /// contains (x, y), or -1; point 0 is tested first, so it wins when the two overlap.
        /// </summary>
        public int IsAnyHit(int x, int y)
        {
            int retVal = -1;
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
                    myLayer.LayerGroup.Host.RenderingContext);

                for (int i = 0; i < 2; i++)
                {
                    if (myControlPoints[i].GetVisible())
                    {
                        int cpx = context.DateTimeToX(myControlPoints[i].GetDateTime());

                        int cpy = (int)context.ValueToY(myControlPoints[i].GetValue());

                        if (x >= cpx - 4 && x <= cpx + 4
                            && y >= cpy - 4 && y <= cpy + 4)
                        {
                            retVal = i;
                            break;
                        }

                    }
                }

            }


            return retVal;
        }

        /// <summary>
        /// Index must be 0 or 1; the array bounds are the only check.
        /// </summary>
        public ControlPoint GetPoint(int Index)
        {
            return myControlPoints[Index];
        }

        public void Move(DateTime dt, double Value)
        {
        }

        /// <summary>
        /// Sets a point directly in data coordinates and repaints; needs a connected layer.
        /// </summary>
        public void MovePoint(DateTime dt, double Value, int pt)
        {
            Param.Check(pt > -1);

            myControlPoints[pt].SetTo(dt, Value);

            myLayer.LayerGroup.Invalidate();
        }

        /// <summary>
        /// Returns the first selected arc, or the control line when no arc is selected.
        /// </summary>
        public virtual WithControlPoints GetSelectedObject()
        {
            WithControlPoints retVal = null;

            for (int i = 0; i < 3; i++)
            {
                if (myArcs[i].Selected)
                {
                    retVal = myArcs[i];
                    break;
                }
            }

            if (retVal == null)
            {
                retVal = myControlLine;
            }


            return retVal;
        }

        /// <summary>
        /// Adds a copy to this object's layer and returns the copy's selected part, which follows
        /// the source's arc selection because the copy constructor carries it over.
        /// </summary>
        public virtual WithControlPoints Copy()
        {
            FibonacciArcObject other = new FibonacciArcObject(this);
            myLayer.AddLayerObject(other);

            return other.GetSelectedObject();
        }

        public bool IsMoving
        {
            get { return myMoving; }
        }

        /// <summary>
        /// Shows the properties dialog modally for this object and returns null whatever the dialog
        /// does.
        /// </summary>
        public virtual ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
        {
            using (FibonacciArcPropertyDlg dlg = new FibonacciArcPropertyDlg(this))
            {
                dlg.ShowDialog(parent);
            }

            return null;

        }

        /// <summary>
        /// Converts a pixel position to a date and value through the layer's rendering context and
        /// stores it as the arc centre.
        /// </summary>
        public void SetStartPosition(Point startposition)
        {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
                    myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
            }
        }
        /// <summary>
        /// Same conversion as SetStartPosition, for the point that sets the radii.
        /// </summary>
        public void SetEndPosition(Point endposition)
        {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
                    myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
            }
        }

        /// <summary>
        /// Unlike MovePoint, this sets the point without repainting and without needing a layer.
        /// </summary>
        public void SetEndPosition(DateTime dt, double Value)
        {
            myControlPoints[1].SetTo(dt, Value);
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

        public LineItem ControlLine
        {
            get
            {
                return myControlLine;
            }
        }
        /// <summary>
        /// Valid indexes are 0 to 2.
        /// </summary>
        public ArcItem GetArc(int index)
        {
            return myArcs[index];
        }

        /// <summary>
        /// Makes the control line the layer's selected object, so the object appears selected
        /// through its line.
        /// </summary>
        public void SetStartSelection()
        {
            myLayer.SelectionManager.SelectedObject = myControlLine;
        }
        /// <summary>
        /// Uses the same mid-bar x conversion as the arcs, so the line starts exactly at the arc
        /// centre.
        /// </summary>
        public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
        {
            ControlPoint p1 = GetPoint(0);
            ControlPoint p2 = GetPoint(1);

            return new LineVisualObjectData(
                context.DateTimeToXMid(p1.GetDateTime()), (int)context.ValueToY(p1.GetValue()), context.DateTimeToXMid(p2.GetDateTime()), (int)context.ValueToY(p2.GetValue()), true, true);
        }

        /// <summary>
        /// The setter updates layer registration only when the value changes, the line is not
        /// force-selected and a layer is attached; otherwise OnDeselected or OnConnected applies
        /// the flag later.
        /// </summary>
        public bool ShowControlLine
        {
            get
            {
                return myShowControlLine;
            }
            set
            {
                if (myShowControlLine == value)
                    return;

                myShowControlLine = value;

                if (myControlLine.ForceSelected)
                    return;


                if (myShowControlLine && !myControlLineVisible)
                {
                    if (myLayer != null)
                    {
                        myLayer.AddVisualObject(myControlLine);
                        myControlLineVisible = true;
                    }
                }

                else if (!myShowControlLine && myControlLineVisible)
                {
                    if (myLayer != null)
                    {
                        myLayer.RemoveVisualObject(myControlLine);
                        myControlLineVisible = false;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the live array, not a copy; writes into it reach the arcs on the next draw, and
        /// the undo actions copy from it.
        /// </summary>
        public double[] Percents
        {
            get
            {
                return myPercentRates;
            }
        }
        /// <summary>
        /// Does not repaint; the property actions call Layer.OnDataChanged after their changes.
        /// </summary>
        public void SetPercent(double db, int index)
        {
            myPercentRates[index] = db;
        }

        /// <summary>
        /// Adds the control line only while it is registered, then the arcs named "Fibonacci Arc0"
        /// to "Fibonacci Arc2".
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            if (myControlLineVisible)
                collection.Add("Control line", myControlLine);

            for (int count = 0; count < myArcs.Length; count++)
                collection.Add("Fibonacci Arc" + count, myArcs[count]);
        }


        /// <summary>
        /// Fills one entry per arc with its formatted value at time t, or "n/a" when GetValueInside
        /// returns false; d and color are passed by reference and shared across iterations, so each
        /// arc starts from what the previous call left.
        /// </summary>
        public DataPointInfo[] GetInfoFor(DateTime t)
        {
            double d = double.NaN;
            Color color = myArcs[0].Color;

            FormatDefinition formatDef = myLayer.ValueScale.GetFormatDef();

            int j = 0;
            foreach (ArcItem aCurrChannel in myArcs)
            {
                string sValue = aCurrChannel.GetValueInside(t, ref d, ref color) ? formatDef.Format(d) : "n/a";
                myDataPointInfo[j++] = new DataPointInfo(GetShortName(), sValue, color);
            }
            return myDataPointInfo;
        }

        /// <summary>
        /// Returns an action that, when performed, makes these settings the static defaults for
        /// objects created afterwards.
        /// </summary>
        public virtual UserAction GetApplyGlobalAction(bool showControlLine, Color lineColor, double[] percents)
        {
            return new DefaultFibonacciArcPropertyAction(showControlLine, lineColor, percents);
        }

        /// <summary>
        /// Copies the static defaults onto this object's fields; the show flag is set on the field,
        /// not through ShowControlLine, so layer registration is unchanged, and arc colours are not
        /// touched.
        /// </summary>
        public virtual void ApplyDefault()
        {
            myShowControlLine = ourDisplayControlLine;

            myControlLine.Color = ourLineColor;
            // Cloning stops later edits to this object's percents from changing the shared default
            // array.
            myPercentRates = ourPercentRates == null ? null : (double[])ourPercentRates.Clone();

        }

        /// <summary>
        /// Writes the three defaults in this order; LoadSettings reads them back in the same order,
        /// so the two must change together.
        /// </summary>
        private static void SaveSettings(IFormatter formatter, System.IO.Stream stream)
        {
            HierarchicalWriteAdapter serializer = new HierarchicalWriteAdapter(formatter, stream);
            serializer.Serialize(ourDisplayControlLine, "DisplayControlLine");
            serializer.Serialize(ourLineColor, "LineColor");
            serializer.Serialize(ourPercentRates, "PercentRates");
            serializer.Flush();
        }

        private static void LoadSettings(IFormatter formatter, System.IO.Stream stream)
        {
            HierarchicalReadAdapter deserializer = new HierarchicalReadAdapter(formatter, stream);
            ourDisplayControlLine = (bool)deserializer.Deserialize();
            ourLineColor = (Color)deserializer.Deserialize();
            ourPercentRates = (double[])deserializer.Deserialize();
        }

        /// <summary>
        /// Restores the same values as the static field initializers.
        /// </summary>
        private static void ResetSettings()
        {
            ourDisplayControlLine = false;
            ourLineColor = Color.Green;
            ourPercentRates = new double[] { 38.2, 50, 61.8 };
        }


        /// <summary>
        /// Sets the arc centre directly in data coordinates, without repainting.
        /// </summary>
        public void SetStartPosition(DateTime dt, double Value)
        {
            myControlPoints[0].SetTo(dt, Value);
        }
    }	
}
