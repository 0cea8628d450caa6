/*
 * Lets the user place a level line on a chart with the left mouse button. OnMouseDown creates a
 * new object through the factory given to the base and adds it to the group's top layer. It then
 * positions the object at the click, snapped to data when snapping is on, and OnDrag keeps
 * repositioning it while myIsDrawingInProgress is set. OnDragEnd, also reached from OnMouseUp,
 * takes the object off its layer and re-adds it through an undo-buffer action, while
 * OnDragInterrupted discards it. A right click cancels the tool unless drawing is in progress.
 */
using System;

using DalleZo.Utility.Undo;

using System.Windows.Forms;
using System.Drawing;

namespace DalleZo.Avalanche.Charts.Annotations
{
    [Serializable]
    public class LevelLineTool : ObjectWithOneControlPointCreationTool
    {
        /// <summary>
        /// Static, so the creator type set through CreatorType is shared by every LevelLineTool
        /// instance.
        /// </summary>
        private static Type myCreatorType;
        /// <summary>
        /// Set when a drag start or mouse up finds an object created by OnMouseDown. OnDrag,
        /// OnDragEnd and OnDragInterrupted act only while it is true, and a right click is ignored
        /// while it is true.
        /// </summary>
        private bool myIsDrawingInProgress;

        public LevelLineTool(Chart chart)
            : base(chart, CreateObject)
        {
            myActionDescription = "Level Line";
        }

        /// <summary>
        /// Factory handed to the base constructor; OnMouseDown calls it through myObjectFactory for
        /// every new line.
        /// </summary>
        private static LayerObjectWithOneControlPoint CreateObject()
        {
            return new LineLevelObject();
        }

        #region ChartTool Members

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

        public override void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args)
        {
            if ((args.Button & MouseButtons.Left) != 0)
            {
                layerGroup.OnDataChanged();
                myNewObject = myObjectFactory();
                layerGroup.TopLayer.AddLayerObject(myNewObject);

                // Remember the screen cursor so that, if snapping to a data point moved it, it is
                // put back and the pointer does not jump.
                Point curPos = Cursor.Position;
                SnapData sd = SnapData.Zero;
                if (InactiveChartTool.Snap)
                {
                    myNewObject.Layer.GetSnapPoint(args.X, args.Y, ref sd);
                    if (sd != SnapData.Zero)
                    {
                        if (curPos != Cursor.Position)
                        {
                            Cursor.Position = curPos;
                        }

                        // A snap yields a data time and value, so the position is set in data
                        // space through the two-argument overload rather than from pixels.
                        LayerObjectWithOneControlPoint2 lcp = myNewObject as LayerObjectWithOneControlPoint2;
                        lcp.SetPosition(sd.DTime, sd.Value);
                    }
                    else
                    {
                       myNewObject.SetPosition(new Point(args.X, args.Y));
                    }
                }
                else
                {
                    myNewObject.SetPosition(new Point(args.X, args.Y));
                }
                
                // Repaint the group and its value scale, then refresh dependent views, so the new
                // line shows at once.
                layerGroup.Invalidate();
                myNewObject.Layer.ValueScale.Invalidate();
                layerGroup.UpdateWithDependants();
            }
        }

        public override void OnDragStart(LayerGroup layerGroup, MouseEventArgs args)
        {
            // A drag is tracked only if the preceding mouse down created an object.
            myIsDrawingInProgress = myNewObject != null;
            layerGroup.OnDataChanged();
        }

        public override void OnDrag(LayerGroup layerGroup, MouseEventArgs args)
        {
            if (myNewObject != null && myIsDrawingInProgress)
            {
                int x = args.X, y = args.Y;

                Point curPos = Cursor.Position;
                SnapData sd = SnapData.Zero;
                if (InactiveChartTool.Snap)
                {
                    myNewObject.Layer.GetSnapPoint(args.X, args.Y, ref sd);
                    if (sd != SnapData.Zero)
                    {
                        if (curPos != Cursor.Position)
                        {
                            Cursor.Position = curPos;
                        }

                        LayerObjectWithOneControlPoint2 lcp = myNewObject as LayerObjectWithOneControlPoint2;
                        lcp.SetPosition(sd.DTime, sd.Value);
                    }
                    else
                    {
                        myNewObject.SetPosition(new Point(x, y));
                    }
                }
                else
                {
                    myNewObject.SetPosition(new Point(x, y));
                }

                layerGroup.Invalidate();
                myNewObject.Layer.ValueScale.Invalidate();
                layerGroup.UpdateWithDependants();
            }
        }

        public override void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args)
        {
            if (myNewObject != null && myIsDrawingInProgress)
            {
                // The object is taken off its layer and re-added by
                // AddNewObjectToExistingLayerAction through the undo buffer, so creating it
                // becomes one undoable step. myNewObject is cleared first so later events cannot
                // touch the committed line.
                myNewObject.SetStartSelection();
                layerGroup.OnDataChanged();
                myIsDrawingInProgress = false;
                Layer o = myNewObject.Layer;
                o.RemoveLayerObject(myNewObject);
                LayerObject stream = myNewObject;
                myNewObject = null;
                UndoBuffer.Get.Execute(new AddNewObjectToExistingLayerAction(o, stream,
                    myActionDescription, o.ChartContext.Kit, o.ChartContext.TimeSeriesProperties));
            }
        }

        public override void OnDragInterrupted(LayerGroup layerGroup, EventArgs args)
        {
            if (myNewObject != null && myIsDrawingInProgress)
            {
                Layer o = myNewObject.Layer;
                // The object was added to the top layer in OnMouseDown, so it is removed from
                // there. Its layer is kept in o beforehand so that layer's value scale can still
                // be repainted.
                layerGroup.TopLayer.RemoveLayerObject(myNewObject);
                myNewObject = null;
                layerGroup.Invalidate();
                o.ValueScale.Invalidate();
                myIsDrawingInProgress = false;
            }
        }

        public override void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args)
        {
            if ((args.Button & MouseButtons.Left) != 0)
            {
                // Lets a click with no drag still commit the line, by reusing OnDragEnd.
                myIsDrawingInProgress = myNewObject != null;
                OnDragEnd(layerGroup, args);
            }
        }

        public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
        {
            if ((args.Button & MouseButtons.Right) == MouseButtons.Right)
            {
                // A right click during drawing is ignored. Otherwise the tool is cancelled and the
                // active chart tool gets a synthetic mouse move at the pointer's client position,
                // so it can update its state.
                if (myIsDrawingInProgress)
                    return;

                Cancel();
                Point p = ((Control)Chart.Host).PointToClient(Cursor.Position);
                Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
            }
        }

        #endregion


    }
}
