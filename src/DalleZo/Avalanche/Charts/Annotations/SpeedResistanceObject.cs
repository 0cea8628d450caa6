/*
 * Implements a speed resistance fan: two anchor points and three lines drawn from the first anchor
 * toward heights spaced in thirds between the anchors. Each line's geometry comes from the nested
 * data source, which reads the owner's anchors at render time, so moving an anchor reshapes all
 * three lines without updating them one by one. The object registers its lines with a layer on
 * connect and moves anchors by pixel offsets from positions saved at drag start. It reads and
 * writes its anchors and line styles as XML. Default color and width are static and shared, and
 * the action classes change those defaults or per-line styles in an undoable way.
 */
using System;
using System.Collections.Generic;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts.Annotations
{
    /// <summary>
    /// represents an speedResistance object added on a chart.
    /// </summary>
    [Serializable]
    public class SpeedResistanceObject :
        LayerObjectWithTwoControlPoints3, ControlPoints2
    {
        /// <summary>
        /// Supplies one fan line's endpoints; myPoint2 selects which of the three lines (1, 2 or 3)
        /// this source describes.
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

            #region LineVisualObjectDataSource Members

            public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context)
            {
                LineVisualObjectData returnValue = new LineVisualObjectData();
                ControlPoints c = (ControlPoints)vobj.Owner;

                ControlPoint p1 = c.GetPoint(0);
                ControlPoint p2 = c.GetPoint(1);

                float x1 = context.DateTimeToXMid(p1.GetDateTime());
                float y1 = context.ValueToY(p1.GetValue());
                float x2 = context.DateTimeToXMid(p2.GetDateTime());
                float y2 = context.ValueToY(p2.GetValue());
                float my2 = (myPoint2 != 1 ? y2 + ((y1 - y2) * ((myPoint2 - 1) / 3.0f)) : y2);
                returnValue.SetData(x1, y1, x2, my2, true, myPoint2 == 1);

                return returnValue;
            }

            public int ExtendForever
            {
                get { return myExtendable; }
                set { myExtendable = value; }
            }

            #endregion
        }

        /// <summary>
        /// Defaults for new fans, shared by all instances. ApplyDefault copies them onto the lines,
        /// and DefaultSpeedResistancePropertiesAction, SaveSettings and LoadSettings change them.
        /// </summary>
        internal static System.Drawing.Color ourColor = System.Drawing.Color.Blue;
        internal static int ourWidth = 1;

        private Layer myLayer;
        /// <summary>
        /// Buffer with one entry per line; GetInfoFor overwrites this same array and returns it on
        /// every call.
        /// </summary>
        private DataPointInfo[] myDataPointInfo = new DataPointInfo[3];
        private AnchorPoint[] myControlPoints = new AnchorPoint[2];
        /// <summary>
        /// Anchor positions captured by SetStartDrag; the pixel-based MovePoint and Move offset
        /// from these, not from the current anchors.
        /// </summary>
        private AnchorPoint[] myDragControlPoints = new AnchorPoint[2];
        /// <summary>
        /// The three fan lines, in the same order as the saved Line elements and the data sources
        /// numbered 1 to 3.
        /// </summary>
        private LineItem[] myResistanceLines = new LineItem[3];
        private bool myStillDrawing;
        private bool myMoving;

        /// <summary>
        /// intializes the new instance
        /// </summary>
        public SpeedResistanceObject()
        {
            myLayer = null;
            CreateLines();
            this.ApplyDefault();
        }

        /// <summary>
        /// Copies the anchor positions and each line's color, extension, selection and width from
        /// other. Defaults are not applied, so the copy looks like the original. The new object has
        /// no layer until it is added to one.
        /// </summary>
        public SpeedResistanceObject(SpeedResistanceObject other)
        {
            if (this != other)
            {
                myLayer = null;
                this.CreateLines();
                ControlPoints c = other;

                myControlPoints[0].SetTo(c.GetPoint(0).GetDateTime(), c.GetPoint(0).GetValue());
                myControlPoints[1].SetTo(c.GetPoint(1).GetDateTime(), c.GetPoint(1).GetValue());

                for (int i = 0; i < myResistanceLines.Length; ++i)
                {
                    LineItem line = other.GetLine(i);
                    myResistanceLines[i].Color = line.Color;
                    myResistanceLines[i].Extension = line.Extension;
                    myResistanceLines[i].Selected = line.Selected;
                    myResistanceLines[i].Width = line.Width;
                }
            }
        }

        /// <summary>
        /// Reads the format Save writes: a SpeedResistanceFan element with Version 1, two anchors,
        /// then a Lines element holding three Line elements of Color then Width. Any other version
        /// fails the Param.Check. Every line gets the ThroughPoint2 extension, which is not stored.
        /// </summary>
        public SpeedResistanceObject(RenderingContext renderingContext,
                                    Kit kit, TimeSeriesProperties timeSeriesProperties,
                                    XmlReader reader,
                                    IdToObjectMap sharedObjects)
        {
            using (XmlReadBlock block = new XmlReadBlock(reader, "SpeedResistanceFan"))
            {
                Param.Check(block.GetAttribute("Version") == "1");
                myControlPoints[0] = new AnchorPoint(reader, true);
                myControlPoints[1] = new AnchorPoint(reader, true);

                using (XmlReadBlock resistanceLineshb = new XmlReadBlock(reader, "Lines"))
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        using (XmlReadBlock item = new XmlReadBlock(reader, "Line"))
                        {
                            myResistanceLines[i] = new LineItem(this, XmlUtils.ReadColorElement(reader, "Color"),
                                new myVisualObjectDataSource(0, i + 1));
                            myResistanceLines[i].Width = XmlUtils.ReadIntElement(reader, "Width");
                            myResistanceLines[i].Extension = LineExtension.ThroughPoint2;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Element order must match the reading constructor; only the anchors and each line's color
        /// and width are written.
        /// </summary>
        public void Save(XmlWriter writer,
                         ObjectToIdMap sharedObjects,
                         ObjectPathManager pathManager)
        {
            using (XmlWriteBlock valueHb = new XmlWriteBlock(writer, "SpeedResistanceFan"))
            {
                writer.WriteAttributeString("Version", "1");
                myControlPoints[0].Save(writer, sharedObjects);
                myControlPoints[1].Save(writer, sharedObjects);
                using (XmlWriteBlock resistanceLineshb = new XmlWriteBlock(writer, "Lines"))
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        using (XmlWriteBlock item = new XmlWriteBlock(writer, "Line"))
                        {
                            XmlUtils.WriteColorElement(writer, "Color", myResistanceLines[i].Color);
                            XmlUtils.WriteIntElement(writer, "Width", myResistanceLines[i].Width);
                        }
                    }
                }

            }
        }

        #region VisualObjectOwner

        /// <summary>
        /// Returns the live line array, not a copy.
        /// </summary>
        public VisualObject[] GetVisualObjects()
        {
            return myResistanceLines;
        }

        #endregion

        #region NamedObject Members

        /// <summary>
        /// same as GetLongName
        /// </summary>
        public string GetShortName()
        {
            return "Speed Resistance";
        }

        /// <summary>
        /// same as GetShortName
        /// </summary>
        public string GetLongName()
        {
            return GetShortName();
        }

        #endregion

        #region PointBasedFigure Members

        public bool HasFirstTime
        {
            get { return false; }
        }
        #endregion

        #region PointBasedFigure Helpers

        /// <summary>
        /// Creates fresh anchors and three blue lines, each fed by a data source numbered 1 to 3 so
        /// the lines fan out as GetData describes.
        /// </summary>
        private void CreateLines()
        {
            for (int i = 0; i < myControlPoints.Length; ++i)
            {
                myControlPoints[i] = new AnchorPoint(i < 2);
            }

            for (int i = 0; i < myResistanceLines.Length; ++i)
            {
                myResistanceLines[i] = new LineItem(this, Color.Blue, new myVisualObjectDataSource(0, i + 1));
                myResistanceLines[i].ExtendForever(LineExtension.ThroughPoint2);
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region LayerObject Members

        public Layer Layer
        {
            get { return myLayer; }
        }

        /// <summary>
        /// The layer must not be null. The lines are added to it so it draws them, and
        /// OnDisconnected undoes both steps.
        /// </summary>
        public void OnConnected(Layer layer)
        {
            Param.NotNull(layer);
            myLayer = layer;
            for (int i = 0; i < myResistanceLines.Length; ++i)
            {
                myLayer.AddVisualObject(myResistanceLines[i]);
            }
        }

        /// <summary>
        /// Expects a prior OnConnected, since it uses myLayer before clearing it.
        /// </summary>
        public void OnDisconnected()
        {
            for (int i = 0; i < myResistanceLines.Length; ++i)
            {
                myLayer.RemoveVisualObject(myResistanceLines[i]);
            }
            myLayer = null;
        }

        /// <summary>
        /// Selecting the fan highlights all three lines together; OnDeselected clears the forced
        /// flag on each.
        /// </summary>
        public void OnSelected()
        {
            for (int i = 0; i < myResistanceLines.Length; ++i)
            {
                myResistanceLines[i].ForceSelected = true;
            }
        }

        public void OnDeselected()
        {
            for (int i = 0; i < myResistanceLines.Length; ++i)
            {
                myResistanceLines[i].ForceSelected = false;
            }
        }

        #endregion

        #region ControlPoints Members

        public int Count
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Index 0 is the origin anchor every line starts from and 1 is the far anchor; any other
        /// index throws from the array access.
        /// </summary>
        public ControlPoint GetPoint(int Index)
        {
            return myControlPoints[Index];
        }

        /// <summary>
        /// Must run before the pixel-based MovePoint or Move, which offset from the copies made
        /// here; the x and y arguments are not read.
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
        /// x and y are the total pixel offset since SetStartDrag, not a step. The saved anchor is
        /// converted to pixels, shifted, and converted back to a date and value. Example: a saved
        /// anchor at X 120 with x = 15 lands on the date at X 135. A zero offset leaves the anchor
        /// unchanged.
        /// </summary>
        public void MovePoint(int x, int y, int pt)
        {
            if (x != 0 || y != 0)
            {
                using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                    // The Y pixel is truncated to an int before the offset is added.
                    myControlPoints[pt].SetTo(
                        context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
                        context.YToValue((int)context.ValueToY(myDragControlPoints[pt].GetValue()) + y));
                    myLayer.LayerGroup.Invalidate();
                }
            }
        }

        /// <summary>
        /// Shifts both anchors by the same pixel offset from their saved drag positions, so the
        /// whole fan moves without changing shape.
        /// </summary>
        public void Move(int x, int y)
        {
            if (x != 0 || y != 0)
            {
                using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                    for (int pt = 0; pt < 2; ++pt)
                    {
                        myControlPoints[pt].SetTo(
                            context.XTODateTime(context.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
                            context.YToValue((int)context.ValueToY(myDragControlPoints[pt].GetValue()) + y));
                    }

                    myLayer.LayerGroup.Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns the index of the first visible anchor lying within 4 pixels of the point on both
        /// axes, bounds included, or -1. Example: an anchor at (100, 50) is hit at (104, 46) but
        /// not at (105, 50).
        /// </summary>
        public int IsAnyHit(int x, int y)
        {
            int retVal = -1;
            using (System.Drawing.Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                for (int i = 0; i < 2; ++i)
                {
                    if (myControlPoints[i].GetVisible())
                    {
                        int x0 = context.DateTimeToX(myControlPoints[i].GetDateTime());
                        int y0 = (int)context.ValueToY(myControlPoints[i].GetValue());

                        if (x >= x0 - 4 && x <= x0 + 4 && y >= y0 - 4 && y <= y0 + 4)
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
        /// The copy joins this object's layer. Since the copy keeps each line's selection, the line
        /// returned is its selected line, or its first line if none is selected.
        /// </summary>
        public WithControlPoints Copy()
        {
            SpeedResistanceObject dest = new SpeedResistanceObject(this);
            myLayer.AddLayerObject(dest);
            return dest.GetSelectedObject();
        }

        #endregion

        #region GUI

        public bool IsMoving
        {
            get { return myMoving; }
        }

        public void Move(System.DateTime dt, double Value)
        {
        }

        /// <summary>
        /// Sets an anchor directly in data space; pt must not be negative.
        /// </summary>
        public void MovePoint(System.DateTime dt, double Value, int pt)
        {
            Param.Check(pt > -1);
            myControlPoints[pt].SetTo(dt, Value);
            myLayer.LayerGroup.Invalidate();
        }

        /// <summary>
        /// Shows the dialog modally and disposes it; null is returned whatever the dialog result.
        /// </summary>
        public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(System.Windows.Forms.IWin32Window parent, ObjectWithAPropertiesDialogArgument argument)
        {
            using (SpeedResistanceLinesPropDlg d = new SpeedResistanceLinesPropDlg(this))
            {
                DialogResult result = d.ShowDialog(parent);
            }
            return null;
        }

        /// <summary>
        /// sets the start anchor at a certaint position
        /// </summary>
        /// <param name="startposition"></param>
        public void SetStartPosition(Point startposition)
        {
            // Needs a connected layer, since the rendering context that maps pixels to dates and
            // values comes from its host.
            using (System.Drawing.Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
            }
        }

        ///<summary>
        /// sets the end anchor at a certain position 
        /// </summary>
        /// <param name="endposition"></param>
        public void SetEndPosition(Point endposition)
        {
            using (System.Drawing.Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
            }
        }

        /// <summary>
        /// sets the end anchor at a certain position 
        /// </summary>
        public void SetEndPosition(DateTime dt, double Value)
        {
            myControlPoints[1].SetTo(dt, Value);
        }

        public bool StillDrawing
        {
            get { return myStillDrawing; }
            set { myStillDrawing = value; }
        }

        public void SetStartSelection()
        {
            myLayer.SelectionManager.SelectedObject = myResistanceLines[0];
        }

        public LineItem GetLine(int index)
        {
            return myResistanceLines[index];
        }

        /// <summary>
        /// Returns the first line whose Selected flag is set, or the first line if none is.
        /// </summary>
        public WithControlPoints GetSelectedObject()
        {
            WithControlPoints retVal = myResistanceLines[0];
            foreach (LineItem line in myResistanceLines)
            {
                if (line.Selected)
                {
                    retVal = line;
                    break;
                }
            }
            return retVal;
        }

        #endregion

        #region DomObject

        /// <summary>
        /// Each name is the prefix followed by the index, from Speed resistance line0 to line2.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            for (int i = 0; i < myResistanceLines.Length; ++i)
            {
                collection.Add("Speed resistance line" + i, myResistanceLines[i]);
            }
        }

        #endregion

        #region DataPointInfoProvider Members

        /// <summary>
        /// Builds one entry per line at time t. The text is the line's special text if it supplies
        /// one, else its value formatted by the value scale, else n/a when the value is undefined.
        /// Each entry is labelled with the short name and the line's color.
        /// </summary>
        public DataPointInfo[] GetInfoFor(DateTime t)
        {
            FormatDefinition fd = myLayer.ValueScale.GetFormatDef();

            int c = 0;
            foreach (LineItem li in myResistanceLines)
            {
                Color color;
                string specialValue;
                double value = li.GetValueInside(t, out color, out specialValue);
                string text = specialValue ?? (Value.IsDefined(value) ? fd.Format(value) : "n/a");
                myDataPointInfo[c++] = new DataPointInfo(GetShortName(), text, color);
            }

            return myDataPointInfo;
        }

        #endregion

        #region Defaults

        /// <summary>
        /// Copies the static defaults onto all three lines. The default constructor calls it, so
        /// later default changes reach only new fans unless this is called again.
        /// </summary>
        public virtual void ApplyDefault()
        {
            foreach (LineItem line in myResistanceLines)
            {
                line.Color = ourColor;
                line.Width = ourWidth;
            }
        }

        /// <summary>
        /// Writes color then width. LoadSettings reads them back in that order with casts, so order
        /// and types must match.
        /// </summary>
        private static void SaveSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            HierarchicalWriteAdapter writer = new HierarchicalWriteAdapter(formatter, stream);
            writer.Serialize(ourColor, "Color");
            writer.Serialize(ourWidth, "Width");
            writer.Flush();
        }

        private static void LoadSettings(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            HierarchicalReadAdapter reader = new HierarchicalReadAdapter(formatter, stream);
            ourColor = (System.Drawing.Color)reader.Deserialize();
            ourWidth = (int)reader.Deserialize();
        }

        /// <summary>
        /// Restores the same values as the field initializers.
        /// </summary>
        private static void ResetSettings()
        {
            ourColor = System.Drawing.Color.Blue;
            ourWidth = 1;
        }

        #endregion

        #region SpeedResistanceObject Private

        public void SetStartPosition(DateTime dt, double Value)
        {
            myControlPoints[0].SetTo(dt, Value);
        }
        #endregion
    }

    /// <summary>
    /// represents a user action for changing the
    /// speedresistance default properties
    /// </summary>
    [Serializable]
    public class DefaultSpeedResistancePropertiesAction : DoAndUndoUserAction
    {
        private System.Drawing.Color myColor;
        private int myLineWidth;

        public DefaultSpeedResistancePropertiesAction(System.Drawing.Color color, int lineWidth)
        {
            myColor = color;
            myLineWidth = lineWidth;
        }

        /// <summary>
        /// Swaps the stored values into the static defaults and returns a new action holding the
        /// previous ones, so performing the returned action restores them. Fans that already exist
        /// are not restyled here.
        /// </summary>
        protected override DoAndUndoUserAction Perform()
        {
            System.Drawing.Color clr = SpeedResistanceObject.ourColor;
            int wd = SpeedResistanceObject.ourWidth;
            SpeedResistanceObject.ourColor = myColor;
            SpeedResistanceObject.ourWidth = myLineWidth;
            return new DefaultSpeedResistancePropertiesAction(clr, wd);
        }

        #region IUserAction Members

        public override string GetActionName()
        {
            return "Change Default Speed Resistance Properties";
        }

        #endregion
    }

    /// <summary>
    /// represents the user action for changing the
    /// speedresistance properties
    /// </summary>
    [Serializable]
    public class SpeedResistancePropertiesAction : UserAction
    {
        [SerializeReferenceOnly]
        private SpeedResistanceObject myOwner;
        private System.Drawing.Color[] myColors = new System.Drawing.Color[3];
        private int[] myWidths = new int[3];

        /// <summary>
        /// The arrays are copied, so later changes to the caller's arrays do not affect the action;
        /// an array with more than three entries makes CopyTo throw.
        /// </summary>
        public SpeedResistancePropertiesAction(SpeedResistanceObject owner, System.Drawing.Color[] colors, int[] widths)
        {
            Param.NotNull(owner, colors, widths);
            myOwner = owner;
            colors.CopyTo(myColors, 0);
            widths.CopyTo(myWidths, 0);
        }

        #region UserAction Members

        /// <summary>
        /// The undo action is built before the new styles are applied so that it captures the old
        /// ones; OnDataChanged then tells the layer its content changed.
        /// </summary>
        public UndoAction PerformUserAction()
        {
            SpeedResistancePropertiesUndoAction undo = new SpeedResistancePropertiesUndoAction(this, myOwner);

            for (int i = 0; i < 3; ++i)
            {
                myOwner.GetLine(i).Color = myColors[i];
                myOwner.GetLine(i).Width = myWidths[i];
            }
            myOwner.Layer.OnDataChanged();

            return undo;
        }

        public string GetActionName()
        {
            return "Change Speed Resistance Properties";
        }

        #endregion
    }

    [Serializable]
    public class SpeedResistancePropertiesUndoAction : UndoAction
    {
        private UserAction myAction;
        [SerializeReferenceOnly]
        private SpeedResistanceObject myOwner;
        private System.Drawing.Color[] myColors = new System.Drawing.Color[3];
        private int[] myWidths = new int[3];

        /// <summary>
        /// Captures each line's current color and width, so it must be constructed before the
        /// styles change.
        /// </summary>
        public SpeedResistancePropertiesUndoAction(UserAction action, SpeedResistanceObject owner)
        {
            Param.NotNull(action, owner);
            myAction = action;
            myOwner = owner;
            for (int i = 0; i < 3; ++i)
            {
                myColors[i] = myOwner.GetLine(i).Color;
                myWidths[i] = myOwner.GetLine(i).Width;
            }
        }

        #region UndoAction Members

        /// <summary>
        /// Restores the captured styles and returns the original action so a redo can apply it
        /// again.
        /// </summary>
        public UserAction PerformUndoAction()
        {
            for (int i = 0; i < 3; ++i)
            {
                myOwner.GetLine(i).Color = myColors[i];
                myOwner.GetLine(i).Width = myWidths[i];
            }
            myOwner.Layer.OnDataChanged();
            return myAction;
        }

        public string GetActionName()
        {
            return myAction.GetActionName();
        }

        #endregion
    }
}
