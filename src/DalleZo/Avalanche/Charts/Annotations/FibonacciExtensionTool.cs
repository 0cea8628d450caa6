/*
 * Lets the user place a three-point Fibonacci extension on a chart by clicking. A state machine
 * moves from NothingDrawn to DrawnFirstPoint to DrawnSecondPoint as left clicks arrive. Mouse
 * moves update the pending point and invalidate the layer so PaintHook draws a preview: two
 * horizontal control lines after the first click, and the full object after the second. The third
 * click fixes all three points and adds the object to the layer through the undo buffer. A right
 * click or Escape cancels and hands the chart back to a SelectionTool.
 */
using System;
using System.Drawing;

using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
    public class FibonacciExtensionTool : ChartScalingTool
    {
        /// <summary>
        /// Static, so a creator type set through any instance is shared by every instance of this
        /// tool.
        /// </summary>
        private static Type myCreatorType;

        /// <summary>
        /// Chart-space anchors: point 1 from the first click, point 2 from the second click, point
        /// 3 from the third click; before each click, that point follows the mouse.
        /// </summary>
        private DateTime x1;
        private DateTime x2;
        private DateTime x3;
        private double y1;
        private double y2;
        private double y3;

        private enum MyState
        {
            NothingDrawn,
            DrawnFirstPoint,
            DrawnSecondPoint
        }

        /// <summary>
        /// Records how many points are fixed; it drives painting, mouse tracking and what the next
        /// left click does.
        /// </summary>
        private MyState myState = MyState.NothingDrawn;
        /// <summary>
        /// Layer the drawing is on; null when idle after a cancel or a completed object.
        /// </summary>
        private Layer myLayer;
        /// <summary>
        /// Created on the second click; until the third click it is only a preview whose points are
        /// rewritten on every paint.
        /// </summary>
        private FibonacciExtension myObj;
        private Chart myChart;

        public FibonacciExtensionTool(Chart chart)
            : base(chart)
        {
            this.myChart = chart;
        }

        public override void PaintHook(LayerGroup layerGroup, Graphics g, RenderingContext context)
        {
            base.PaintHook(layerGroup, g, context);

            // Only the layer group that holds the drawing layer gets the preview; other groups get
            // base painting only.
            if (myLayer != null && myLayer.LayerGroup == layerGroup)
            {
                if (myState == MyState.DrawnFirstPoint)
                {
                    var c = myLayer.GetLayerRenderingContext(g, context);

                    // Both control lines span x1 to x2, one at the first value and one at the
                    // second; e.g. first click at 100 and mouse at 120 gives lines at the y of 100
                    // and of 120.
                    int startX = c.DateTimeToXMid(x1);
                    int endX = c.DateTimeToXMid(x2);
                    float startY = c.ValueToY(y1);
                    float endY = c.ValueToY(y2);

                    using (Pen p = new Pen(FibonacciExtension.ourControlLine1Color))
                    {
                        g.DrawLine(p, startX, startY, endX, startY);
                    }

                    using (Pen p = new Pen(FibonacciExtension.ourControlLine2Color))
                    {
                        g.DrawLine(p, startX, endY, endX, endY);
                    }

                    ControlPointUtil.DrawPoint(g, startX, startY);
                    ControlPointUtil.DrawPoint(g, endX, endY);
                }
                else if (myState == MyState.DrawnSecondPoint)
                {
                    // Points are copied in on each paint so the preview follows x3/y3 as the mouse
                    // moves.
                    myObj.GetPoint(0).SetTo(x1, y1);
                    myObj.GetPoint(1).SetTo(x2, y2);
                    myObj.GetPoint(2).SetTo(x3, y3);

                    var c = myLayer.GetLayerRenderingContext(g, context);
                    foreach (LineItem item in myObj.GetVisualObjects())
                    {
                        // Forces full line rendering instead of only the control points.
                        item.DrawPointsOnly = false;
                        item.Draw(g, c, VisualObjectPaintMode.Normal, false);
                    }
                }
            }
        }

        public override void OnMouseEnter(LayerGroup layerGroup, EventArgs args)
        {
            layerGroup.Cursor = Cursors.Cross;
        }

        public override void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args)
        {
            layerGroup.Cursor = Cursors.Cross;
            // Before the first click there is no anchor, so mouse positions are not tracked.
            if (myState == MyState.DrawnFirstPoint || myState == MyState.DrawnSecondPoint)
            {
                using (Graphics g = layerGroup.Host.CreateGraphics())
                {
                    var c = myLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
                    var xx = c.XTODateTime(args.X);
                    var yy = c.YToValue(args.Y);

                    // The mouse stands in for the next unfixed point: point 2 until the second
                    // click, point 3 after it.
                    if (myState == MyState.DrawnFirstPoint)
                    {
                        x2 = xx;
                        y2 = yy;
                    }
                    else
                    {
                        x3 = xx;
                        y3 = yy;
                    }

                    myLayer.Invalidate();
                }
            }
        }

        public override void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args)
        {
            // Forwards to the base OnClick rather than OnMouseDown.
            base.OnClick(layerGroup, args);

            if (args.Button == MouseButtons.Right)
            {
                CancelDrawing();
                return;
            }
            else if (args.Button != MouseButtons.Left)
            {
                return;
            }
            else if (myLayer != null && myLayer != layerGroup.TopLayer)
            {
                myLayer.Invalidate();
                myLayer = layerGroup.TopLayer;
                myState = MyState.NothingDrawn;
            }
            else
            {
                myLayer = layerGroup.TopLayer;
            }

            if (myState == MyState.NothingDrawn)
            {
                using (Graphics g = layerGroup.Host.CreateGraphics())
                {
                    var c = myLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
                    // Point 2 starts equal to point 1, so the first preview shows zero-length
                    // lines until the mouse moves.
                    this.x1 = this.x2 = c.XTODateTime(args.X);
                    this.y1 = this.y2 = c.YToValue(args.Y);

                    myState = MyState.DrawnFirstPoint;
                    myLayer.Invalidate();
                }
            }
            else if (myState == MyState.DrawnFirstPoint)
            {
                myObj = new FibonacciExtension();
                // While drawing, the object finds its layer through GetLayer, which returns
                // myLayer.
                myObj.LayerProvider = new LayerProvider(GetLayer);

                using (Graphics g = layerGroup.Host.CreateGraphics())
                {
                    var c = myLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
                    this.x2 = c.XTODateTime(args.X);
                    this.y2 = c.YToValue(args.Y);

                    myState = MyState.DrawnSecondPoint;
                    myLayer.Invalidate();
                }
            }
            else if (myState == MyState.DrawnSecondPoint)
            {
                using (Graphics g = layerGroup.Host.CreateGraphics())
                {
                    var c = myLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
                    x3 = c.XTODateTime(args.X);
                    y3 = c.YToValue(args.Y);
                    myObj.GetPoint(0).SetTo(x1, y1);
                    myObj.GetPoint(1).SetTo(x2, y2);
                    myObj.GetPoint(2).SetTo(x3, y3);

                    myLayer.Invalidate();
                    // Detached from the tool before commit; the undo action receives the layer
                    // explicitly.
                    myObj.LayerProvider = null;
                    // Running the add through UndoBuffer makes it undoable under this label.
                    UndoBuffer.Get.Execute(new AddNewObjectToExistingLayerAction(myLayer, myObj, "Add Fibonacci Extension", myLayer.ChartContext.Kit, myLayer.ChartContext.TimeSeriesProperties));
                    myState = MyState.NothingDrawn;
                    // Clearing myLayer ends the preview, and the tool stays active for another
                    // extension, unlike CancelDrawing, which switches tools.
                    myLayer = null;
                }
            }
        }

        public override void OnKeyPress(HeaderCell cell, KeyPressEventArgs key)
        {
            base.OnKeyPress(cell, key);
            HandleKeyPress(key);
        }

        public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
        {
            base.OnKeyPress(layerGroup, key);
            HandleKeyPress(key);
        }

        public override void OnKeyPress(TimeScale timeScale, KeyPressEventArgs key)
        {
            base.OnKeyPress(timeScale, key);
            HandleKeyPress(key);
        }

        public override void OnKeyPress(ValueScale valueScale, KeyPressEventArgs key)
        {
            base.OnKeyPress(valueScale, key);
            HandleKeyPress(key);
        }

        /// <summary>
        /// Every OnKeyPress overload routes here, so Escape (character 27) cancels whether the key
        /// reaches a header cell, layer group, time scale or value scale.
        /// </summary>
        private void HandleKeyPress(KeyPressEventArgs key)
        {
            if (key.KeyChar == (char)27)
            {
                CancelDrawing();
            }
        }

        /// <summary>
        /// Erases any preview, resets the state and replaces this tool with a SelectionTool, so
        /// after a cancel this tool no longer receives input.
        /// </summary>
        private void CancelDrawing()
        {
            if (myLayer != null)
            {
                myLayer.Invalidate();
                myLayer = null;
            }

            myState = MyState.NothingDrawn;
            myChart.ChartTool = new SelectionTool(myChart.SelectionManager, myChart);
        }

        /// <summary>
        /// Target of the LayerProvider delegate, so the preview object always sees the current
        /// drawing layer.
        /// </summary>
        private Layer GetLayer()
        {
            return this.myLayer;
        }

        public override Type CreatorType
        {
            get { return myCreatorType; }
            set { myCreatorType = value; }
        }
    }
}
