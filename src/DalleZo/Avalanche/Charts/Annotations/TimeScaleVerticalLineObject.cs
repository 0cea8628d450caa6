/*
 * Places a vertical line annotation at one date on a chart's time scale. One anchor point holds
 * the date and value. GetData turns that date into an x pixel spanning the full client height, and
 * the line item uses this data to draw and hit-test. OnConnected must run before moving, copying,
 * reading ChartContext or applying dialog changes, because those use the stored time scale; it
 * also registers a text ornament that shows the anchor date in the line's color. Each line keeps
 * its own color, dash style and width, while static defaults seed new lines and change through
 * undoable actions.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.Charts.Annotations
{
    /// <summary>
    /// A single control point carries the whole annotation, so every point accessor and move method
    /// works on that one anchor.
    /// </summary>
    [Serializable]
    public class TimeScaleVerticalLineObject : TimeScaleObjectWithOneControlPoint2, ControlPoints2, ManipulableObject, Saveable, TimeScaleLineVisualObjectDataSource, ObjectWithAPropertiesDialog
    {

        public TimeScaleVerticalLineObject()
        {
            myControlPoint = new AnchorPoint(false);
            // New lines take their color, dash style and width from the static defaults, so they
            // match whatever default was last set through the dialog or LoadSettings.
            myVerticalLine = new TimeScaleLineItem(this, ourColor, this);
            myVerticalLine.DashStyle = ourDashStyle;
            myVerticalLine.Width = ourLineWidth;

            // The ornament reads its label through the GetOrnamentData delegate each time, so the
            // label follows the anchor as it moves.
            myOrnament = new TextualTimeScaleOrnament(new TextualTimeOrnamentDataProvider(GetOrnamentData));
        }

        /// <summary>
        /// Copy constructor: the copy gets its own anchor at the same point and the source's color,
        /// dash style and width.
        /// </summary>
        public TimeScaleVerticalLineObject(TimeScaleVerticalLineObject other)
        {
            if (other != this)
            {
                myControlPoint = new AnchorPoint(other.GetPoint(0));
                myVerticalLine = new TimeScaleLineItem(this, other.myVerticalLine.Color, this);
                myVerticalLine.DashStyle = other.myVerticalLine.DashStyle;
                myVerticalLine.Width = other.myVerticalLine.Width;

                myOrnament = new TextualTimeScaleOrnament(new TextualTimeOrnamentDataProvider(GetOrnamentData));
            }
        }
        /// <summary>
        /// Passes straight to the reader constructor; renderingContext and kit are not used.
        /// </summary>
        public TimeScaleVerticalLineObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects) : this(timeSeriesProperties, reader, sharedObjects)
        {}

        public TimeScaleVerticalLineObject(TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
        {
            // Elements are read in the order Save writes them: anchor, Color, Width, LineStyle.
            using (XmlReadBlock xrb = new XmlReadBlock(reader, "TimeScaleVerticalLine"))
            {
                int version = int.Parse(xrb.GetAttribute("Version"), CultureInfo.InvariantCulture);
                // The check requires version 1, the only version Save writes.
                Param.Check(version == 1);
                myControlPoint = new AnchorPoint(reader, false);
                myVerticalLine = new TimeScaleLineItem(this,
                    XmlUtils.ReadColorElement(reader, "Color"), this);
                myVerticalLine.Width = XmlUtils.ReadIntElement(reader, "Width");
                // The dash style is stored as its integer enum value.
                myVerticalLine.DashStyle = (DashStyle)XmlUtils.ReadIntElement(reader, "LineStyle");
            }
            myOrnament = new TextualTimeScaleOrnament(new TextualTimeOrnamentDataProvider(GetOrnamentData));
        }

        /// <summary>
        /// Writes version 1; the element order must stay in step with the XmlReader constructor,
        /// which reads positionally.
        /// </summary>
        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using (new XmlWriteBlock(writer, "TimeScaleVerticalLine"))
            {
                writer.WriteAttributeString("Version", "1");
                myControlPoint.Save(writer, sharedObjects);
                DalleZo.Utility.XmlUtils.WriteColorElement(writer, "Color", myVerticalLine.Color);
                DalleZo.Utility.XmlUtils.WriteIntElement(writer, "Width", myVerticalLine.Width);
                DalleZo.Utility.XmlUtils.WriteIntElement(writer, "LineStyle", (int)myVerticalLine.DashStyle);
                
            }
        }

        public string GetName()
        {
            return "Vertical Line";
        }

        /// <summary>
        /// Returns the line item, so color edits through this property act on the drawn line.
        /// </summary>
        public DalleZo.Utility.Colored Colored { get { return myVerticalLine; } }


        public void MovePoint(int x, int y, int pt)
        {

        }


        public int IsAnyHit(int x, int y)
        {
            return -2;
        }

        /// <summary>
        /// The index is ignored; with Count fixed at 1 the anchor is the only point.
        /// </summary>
        public ControlPoint GetPoint(int Index)
        {
            return myControlPoint;
        }

        public int Count
        {
            get { return 1; }
        }

        /// <summary>
        /// The copy is registered with the same time scale, which must be connected, and the line
        /// item is returned rather than the object.
        /// </summary>
        public WithControlPoints Copy()
        {
            TimeScaleVerticalLineObject newobj = new TimeScaleVerticalLineObject(this);
            myTimeScale.AddTimeScaleObject(newobj);
            return newobj.Line;
        }

        public void SetEndDrag()
        {
            myIsMoving = false;
        }

        /// <summary>
        /// Snapshots the anchor at drag start so Move applies each offset to this snapshot, not
        /// cumulatively.
        /// </summary>
        public void SetStartDrag(int x, int y)
        {
            myDragControlPoint = new AnchorPoint(myControlPoint);
            myIsMoving = true;
        }

        public void Move(int x, int y)
        {
            // Offsets are relative to the drag snapshot: if the snapshot maps to x=200, Move(15,
            // y) then Move(30, y) leaves the line at pixel 230, not 245. The y offset is ignored
            // and the value is kept from the snapshot. A zero x offset does nothing.
            if (x != 0)
            {
                // Each layer group converts pixels with its own rendering context. The anchor is
                // set once per group, so the final date comes from the last group's conversion.
                foreach (LayerGroup group in myTimeScale.ChartContext.LayerGroups)
                {
                    using (Graphics g = group.Host.CreateGraphics())
                    {
                        LayerGroupRenderingContext context = new LayerGroupRenderingContext(g,
                        group.Host.RenderingContext, group);
                        myControlPoint.SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoint.GetDateTime()) + x),
                            myDragControlPoint.GetValue());
                        group.Invalidate();
                    }
                }

                // The time scale is invalidated and then updated so the date ornament is redrawn
                // at the new position.
                myTimeScale.Invalidate();
                myTimeScale.Update();
            }
        }

        /// <summary>
        /// Sets the anchor directly, without a drag snapshot, then repaints all groups and the time
        /// scale.
        /// </summary>
        public void Move(DateTime dt, double Value)
        {
            myControlPoint.SetTo(dt, Value);
            foreach (LayerGroup group in myTimeScale.ChartContext.LayerGroups)
            {
                group.Invalidate();
            }

            myTimeScale.Invalidate();
            myTimeScale.Update();
        }

        /// <summary>
        /// pt is ignored because there is only one point.
        /// </summary>
        public void MovePoint(DateTime dt, double Value, int pt)
        {
            myControlPoint.SetTo(dt, Value);
            foreach (LayerGroup group in myTimeScale.ChartContext.LayerGroups)
            {
                group.Invalidate();
            }

            myTimeScale.Invalidate();
            myTimeScale.Update();
        }

        /// <summary>
        /// Only p.X is used and the value is set to 0.0. Unlike the Move methods, this redraws the
        /// layer groups but not the time scale.
        /// </summary>
        public void SetPosition(Point p)
        {
            foreach (LayerGroup group in myTimeScale.ChartContext.LayerGroups)
            {
                using (Graphics g = group.Host.CreateGraphics())
                {
                    LayerGroupRenderingContext context = new LayerGroupRenderingContext(g,
                        group.Host.RenderingContext, group);
                    myControlPoint.SetTo(context.XTODateTime(p.X), 0.0);
                    group.Invalidate();
                }
            }
        }

        public void SetStartSelection()
        {
            
        }

        /// <summary>
        /// Redraws the layer groups only; the time scale is not invalidated here.
        /// </summary>
        public void SetPosition(DateTime dt, double Value)
        {
            myControlPoint.SetTo(dt, Value);
            foreach (LayerGroup group in myTimeScale.ChartContext.LayerGroups)
            {
                group.Invalidate();
            }
        }

        public bool IsHitAt(int x, int y, Graphics g, LayerGroupRenderingContext context)
        {
            return myVerticalLine.IsHitAt(x, y, g, context);
        }


        public void Draw(Graphics g, LayerGroupRenderingContext context, VisualObjectPaintMode mode, bool focused)
        {
            myVerticalLine.Draw(g, context, mode, focused);
        }

        /// <summary>
        /// Stores the scale and registers the ornament; the other members that use the time scale
        /// depend on this having run.
        /// </summary>
        public void OnConnected(TimeScale timeScale)
        {
            Param.NotNull(timeScale);
            myTimeScale = timeScale;
            myTimeScale.AddOrnament(myOrnament, this);
        }
        /// <summary>
        /// Must follow OnConnected, since it uses the stored time scale to remove the ornament
        /// before clearing it.
        /// </summary>
        public void OnDisconnected()
        {
            myTimeScale.RemoveOrnament(myOrnament, this);
            myTimeScale = null;
        }
        public ChartContext ChartContext
        {
            get { return myTimeScale.ChartContext; }
        }

     
        public void Dispose()
        {
        }

        /// <summary>
        /// Exposes the line item as the only sub-object, under the name "Vertical Line".
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("Vertical Line", myVerticalLine);
        }

        /// <summary>
        /// Builds a line from the top of the client area (y=0) to its height, at the bar's centre.
        /// Example: DateTimeToX gives 100 and the usable bar width is 7, so x = 100 + 7/2 = 103
        /// using integer division.
        /// </summary>
        public LineVisualObjectData GetData(TimeScaleLineItem vobj, LayerGroupRenderingContext context)
        {
            LineVisualObjectData data = new LineVisualObjectData();
            float yLinea = 0;

            float yLinec = context.ClientSize.Height;

            DateTime dt = myControlPoint.GetDateTime();
            int columndist = context.GetBarWidth(dt);
            int usefuldist = DrawingTweaks.GetUsefulBarWidth(columndist);

            int undistortedX = context.DateTimeToX(dt);
            int x = undistortedX + usefuldist / 2;

            data.SetData(x, yLinea, x, yLinec,
                false, false);
            return data;
        }

        public bool IsMoving { get { return myIsMoving; } }
        /// <summary>
        /// The label shows the anchor date, built with white and the line's current color, so a
        /// color change also recolors the label.
        /// </summary>
        public TextualTimeOrnamentData GetOrnamentData(TimeScale scale, Graphics g, RenderingContext context,
            TimeScaleRenderingContext context2)
        {
            DateTime dt = myControlPoint.GetDateTime();
            return new TextualTimeOrnamentData(dt, Color.White, myVerticalLine.Color);

        }

        public TimeScaleLineItem Line
        {
            get { return myVerticalLine; }
        }

        /// <summary>
        /// The dialog opens with this line's current values. On OK, an action is created only for
        /// values that actually changed. A defaults action is created only if the user asked to
        /// change defaults and they differ from the statics. The method returns null in every case.
        /// </summary>
        public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent,
            ObjectWithAPropertiesDialogArgument argument)
        {
            using (VerticalLineDlg vld = new VerticalLineDlg(myVerticalLine.Color,
                myVerticalLine.DashStyle, myVerticalLine.Width))
            {
                if (DialogResult.OK == vld.ShowDialog(parent))
                {
                    UserAction changeAction = null;
                    UserAction changeDefaultAction = null;

                    if (myVerticalLine.Color != vld.Color || myVerticalLine.DashStyle != vld.LineStyle ||
                        myVerticalLine.Width != vld.LineWidth)
                    {
                        changeAction = new ChangePropertiesAction(this, vld.Color, vld.LineStyle,
                            vld.LineWidth);
                    }

                    if (vld.IsDefaultChanged())
                    {
                        if (ourColor != vld.Color || ourDashStyle != vld.LineStyle || ourLineWidth != vld.LineWidth)
                        {
                            changeDefaultAction = new ChangeDefaultPropertiesAction(vld.Color, vld.LineStyle,
                                vld.LineWidth);
                        }
                    }

                    // When both actions exist they are wrapped in one composite, so a single undo
                    // reverts both the line and the defaults.
                    if ((null != changeAction) && (null != changeDefaultAction))
                    {
                        UndoBuffer.Get.BeginCompositeAction(changeAction.GetActionName() + " and defaults");
                    }

                    if (null != changeAction)
                    {
                        UndoBuffer.Get.Execute(changeAction);
                    }

                    if (null != changeDefaultAction)
                    {
                        UndoBuffer.Get.Execute(changeDefaultAction);
                    }
                    // Same condition as the begin call, so the composite is always closed when it
                    // was opened.
                    if (null != changeAction && null != changeDefaultAction)
                    {
                        UndoBuffer.Get.EndCompositeAction();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes format version 2, which adds LineWidth after color and dash style.
        /// </summary>
        private static void SaveSettings(IFormatter formatter, Stream stream)
        {
            HierarchicalWriteAdapter atr = new HierarchicalWriteAdapter(formatter, stream);
            atr.Serialize(2, "Version");
            atr.Serialize(ourColor, "Color");
            atr.Serialize(ourDashStyle, "DashStyle");
            atr.Serialize(ourLineWidth, "LineWidth");
            atr.Flush();
        }


        private static void LoadSettings(IFormatter formatter, Stream stream)
        {
            HierarchicalReadAdapter atr = new HierarchicalReadAdapter(formatter, stream);
            // A missing Version node is treated as version 1.
            int ver = (int)atr.DeserializeIfNodeName("Version", 1);
            ourColor = (Color) atr.Deserialize();
            ourDashStyle =(DashStyle) atr.Deserialize();
            // Version 1 data has no width, so the width falls back to 1.
            if (ver >= 2)
            {
                ourLineWidth =(int) atr.DeserializeIfNodeName("LineWidth", 1);
            }
            else
            {
                ourLineWidth = 1;
            }
        }
        
        /// <summary>
        /// Restores the same values as the static field initializers.
        /// </summary>
        private static void ResetSettings()
        {
            ourColor = Color.Blue;
            ourDashStyle = DashStyle.Solid;
            ourLineWidth = 1;
        }

        /// <summary>
        /// Perform swaps the static defaults and returns a new action holding the previous values,
        /// so undo runs this same type in reverse. Only lines created afterwards pick up the new
        /// defaults; existing lines keep their own style.
        /// </summary>
        [Serializable]
        public class ChangeDefaultPropertiesAction : DoAndUndoUserAction
        {
            private readonly Color myColor;
            private readonly DashStyle myStyle;
            private readonly int myWidth;

            public ChangeDefaultPropertiesAction(Color color, DashStyle style, int width)
            {
                myColor = color;
                myStyle = style;
                myWidth = width;
            }
            protected override DalleZo.Utility.Undo.DoAndUndoUserAction Perform()
            {
                Color oldColor = ourColor;
                DashStyle oldStyle = ourDashStyle;
                int oldWidth = ourLineWidth;

                ourColor = myColor;
                ourDashStyle = myStyle;
                ourLineWidth = myWidth;
                return new ChangeDefaultPropertiesAction(oldColor, oldStyle, oldWidth);
            }

            public override string GetActionName()
            {
                return "Change Default Vertical Line Properties";
            }
        }

        /// <summary>
        /// Uses the same swap-and-return-inverse pattern as the defaults action, but on one line.
        /// The line itself is marked for serialization by reference only.
        /// </summary>
        [Serializable]
        public class ChangePropertiesAction : DoAndUndoUserAction
        {
            private readonly Color myColor;
            private readonly DashStyle myStyle;
            private readonly int myWidth;
            [SerializeReferenceOnly]
            private readonly TimeScaleVerticalLineObject myObj;
            public ChangePropertiesAction(TimeScaleVerticalLineObject obj, Color color, DashStyle style, int width)
            {
                myColor = color;
                myStyle = style;
                myWidth = width;
                myObj = obj;
            }


            protected override DoAndUndoUserAction Perform()
            {
                Color color = myObj.myVerticalLine.Color;
                DashStyle style = myObj.myVerticalLine.DashStyle;
                int width = myObj.myVerticalLine.Width;
                myObj.myControlPoint.SetTo(myObj.myControlPoint.GetDateTime(), myObj.myControlPoint.GetValue());
                myObj.myVerticalLine.Color = myColor;
                myObj.myVerticalLine.DashStyle = myStyle;
                myObj.myVerticalLine.Width = myWidth;
                // Every layer group is told its data changed so the new style is drawn. This goes
                // through ChartContext, so the line must be connected.
                foreach (LayerGroup group in myObj.ChartContext.LayerGroups)
                {
                    group.OnDataChanged();
                }

                return new ChangePropertiesAction(myObj, color, style, width);
            }

            public override string GetActionName()
            {
                return "Change Vertical Line Properties";
            }
        }

        /// <summary>
        /// Null until OnConnected and again after OnDisconnected.
        /// </summary>
        private TimeScale myTimeScale;
        private AnchorPoint myControlPoint;
        /// <summary>
        /// Set only by SetStartDrag; Move(int, int) reads it as the drag origin.
        /// </summary>
        private AnchorPoint myDragControlPoint;
        private TimeScaleLineItem myVerticalLine;
        private bool myIsMoving;
        /// <summary>
        /// Defaults shared by all vertical lines and seeded into each new instance; changed through
        /// ChangeDefaultPropertiesAction and LoadSettings.
        /// </summary>
        private static Color ourColor = System.Drawing.Color.Blue;
        private static DashStyle ourDashStyle = DashStyle.Solid;
        internal static int ourLineWidth = 1;
        private TextualTimeScaleOrnament myOrnament;

        #region TimeScaleLineVisualObjectDataSource Members

        /// <summary>
        /// Null while disconnected.
        /// </summary>
        public TimeScale Owner { get { return myTimeScale; } }

        #endregion
    }
}
