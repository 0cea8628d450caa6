using System;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class MoveObjectAction : UserAction
    {
        /// <summary>
        /// Layer this object is in
        /// </summary>
        [SerializeReferenceOnly]
        private Layer myLayer = null;

        /// <summary>
        /// object which will be stretched
        /// </summary>
        [SerializeReferenceOnly]	
        LayerObject myObject;

        /// <summary>
        /// description
        /// </summary>
        string myDescription;

        /// <summary>
        /// which point will stretch,
        /// negative for moving, nonnegative for stretching
        /// </summary>
        int myStretchingPoint;

        /// <summary>
        /// x coord of stretching point
        /// </summary>
        int myDistX;

        /// <summary>
        /// y coord of stretching point
        /// </summary>
        int myDistY;

        /// <summary>
        /// record for preventing cycling redo/undo
        /// </summary>
        bool myIgnore;

        System.DateTime myDateTime;
        double myValue;

        /// <summary>
        /// A negative stretchPoint moves the whole object; zero or above moves just that control
        /// point.
        /// </summary>
        public MoveObjectAction(LayerObject obj, Layer layer, string description, int stretchPoint, int distX, int distY, bool ignore)
        {
            myLayer = layer;
            myObject = obj;
            this.myDescription = description;
            myStretchingPoint = stretchPoint;
            myDistX = distX;
            myDistY = distY;
            myIgnore = ignore;

            // The drop position is turned into a time and a value so the move can be replayed
            // after the price mapping has changed.
            using (System.Drawing.Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext (g, myLayer.LayerGroup.Host.RenderingContext);
                myDateTime = context.XTODateTime(myDistX);
                myValue = context.YToValue(myDistY);
            }
        }

        public UndoAction PerformUserAction()
        {
            ControlPoints2 obj = myObject as ControlPoints2;
            // If the object is still being dragged, nothing is applied here; the undo step is
            // still returned.
            if (!obj.IsMoving)
            {
                using (System.Drawing.Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);

                    //adjust to new mapping
                    myDistY = (int)(context.ValueToY(myValue));
                }

                //set start drag to (0,0)
                obj.SetStartDrag(0, 0);
                if (myStretchingPoint > -1)
                {
                    obj.MovePoint(myDistX, myDistY, myStretchingPoint);
                }
                else
                {
                    obj.Move(myDistX, myDistY);
                }

                //finish drag
                obj.SetEndDrag();

                //redraw
                myLayer.LayerGroup.OnDataChanged();
            }

            // The undo step uses the negated distances; for example a move of (+20, -15) is undone
            // with (-20, +15).
            return new UndoMoveObject(myObject, this, myDescription, myStretchingPoint, -myDistX, -myDistY);
        }


        /// <summary>
        /// Get action name
        /// </summary>
        public string GetActionName()
        {
            return myDescription;
        }
    }


    /// <summary>
    /// Inverse of MoveObjectAction; returning the stored user action gives the redo step.
    /// </summary>
    [Serializable]
    public class UndoMoveObject : UndoAction
    {
        /// <summary>
        /// layer object that is being moved
        /// </summary>
        [SerializeReferenceOnly]
        private readonly LayerObject myObject;
        /// <summary>
        /// return value
        /// </summary>
        private readonly UserAction myUserAction;
        /// <summary>
        /// description
        /// </summary>
        private string myDescription = "";

        /// <summary>
        /// which point will stretch,
        /// negative for moving, nonnegative for stretching
        /// </summary>
        private int myStretchingPoint;

        /// <summary>
        /// x coord of stretching point
        /// </summary>
        private int myDistX;

        /// <summary>
        /// y coord of stretching point
        /// </summary>
        private int myDistY;

        System.DateTime myDateTime;
        double myValue;

        public UndoMoveObject(LayerObject layerObject, UserAction action, string description, int stretchPoint, int distX, int distY)
        {
            myObject = layerObject;
            myUserAction = action;
            myDescription = description;
            myStretchingPoint = stretchPoint;
            myDistX = distX;
            myDistY = distY;

            using (System.Drawing.Graphics g = myObject.Layer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myObject.Layer.GetLayerRenderingContext(g, myObject.Layer.LayerGroup.Host.RenderingContext);
                myDateTime = context.XTODateTime(myDistX);
                myValue = context.YToValue(myDistY);
            }
        }

        /// <summary>
        /// Get action name
        /// </summary>
        public string GetActionName()
        {
            return myDescription;
        }

        /// <summary>
        /// performs undo actions
        /// </summary>
        public UserAction PerformUndoAction()
        {
            // The cast to ControlPoints is not checked; a layer object that is not ControlPoints
            // would fail at GetPoint.
            ControlPoints obj = myObject as ControlPoints;

            int offset = 0;
            using (System.Drawing.Graphics g = myObject.Layer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myObject.Layer.GetLayerRenderingContext(g, myObject.Layer.LayerGroup.Host.RenderingContext);

                // The width of the bar at the first control point is added to X when undoing.
                offset = context.GetBarWidth(obj.GetPoint(0).GetDateTime());

                //adjust to new mapping
                myDistY = (int)(context.ValueToY(myValue));
            }

            //set start drag to (0,0)
            obj.SetStartDrag(0, 0);
            if (myStretchingPoint > -1)
            {
                obj.MovePoint(myDistX + offset, myDistY, myStretchingPoint);
            }
            else
            {
                obj.Move(myDistX + offset, myDistY);
            }

            //finish drag
            obj.SetEndDrag();

            //redraw
            myObject.Layer.LayerGroup.OnDataChanged();

            return myUserAction;
        }
    }


    [Serializable]
    public class MoveTimeScaleObjectAction : UserAction
    {
        /// <summary>
        /// LayerGroup this time scale object is in
        /// </summary>
        [SerializeReferenceOnly]
        private LayerGroup myLayerGroup = null;

        /// <summary>
        /// object which will be stretched
        /// </summary>
        [SerializeReferenceOnly]
        TimeScaleObject myObject;

        /// <summary>
        /// description
        /// </summary>
        string myDescription;

        /// <summary>
        /// which point will stretch,
        /// negative for moving, nonnegative for stretching
        /// </summary>
        int myStretchingPoint;

        /// <summary>
        /// x coord of stretching point
        /// </summary>
        int myDistX;

        /// <summary>
        /// y coord of stretching point
        /// </summary>
        int myDistY;

        /// <summary>
        /// record for preventing cycling redo/undo
        /// </summary>
        bool myIgnore;

        System.DateTime myDateTime;

        /// <summary>
        /// Same as MoveObjectAction but on the time scale; only the time is stored, since a time
        /// scale object has no price value.
        /// </summary>
        public MoveTimeScaleObjectAction(TimeScaleObject obj, LayerGroup layerGroup, string description, int stretchPoint, int distX, int distY, bool ignore)
        {
            myLayerGroup = layerGroup;
            myObject = obj;
            this.myDescription = description;
            myStretchingPoint = stretchPoint;
            myDistX = distX;
            myDistY = distY;
            myIgnore = ignore;

            // Compute the time corresponding to the mouse position.
            using (System.Drawing.Graphics g = myLayerGroup.Host.CreateGraphics())
            {
                LayerGroupRenderingContext context = new LayerGroupRenderingContext(g,
                    myLayerGroup.Host.RenderingContext, myLayerGroup);
                
                myDateTime = context.XTODateTime(myDistX);
                context.GetBarWidth(myDateTime);
            }
        }

        public UndoAction PerformUserAction()
        {
            ControlPoints2 obj = myObject as ControlPoints2;
            // When the object is still being dragged, the move is not applied again; only the undo
            // step is built.
            if (!obj.IsMoving)
            {
                //set start drag to (0,0)
                obj.SetStartDrag(0, 0);
                if (myStretchingPoint > -1)
                {
                    obj.MovePoint(myDistX, myDistY, myStretchingPoint);
                }
                else
                {
                    obj.Move(myDistX, myDistY);
                }

                //finish drag
                obj.SetEndDrag();

                //redraw
                foreach (LayerGroup layerGroup in myLayerGroup.ChartContext.LayerGroups)
                {
                    layerGroup.OnDataChanged();
                }
            }

            // The undo step gets the negated distances and the group so it can rebuild a rendering
            // context.
            return new UndoMoveTimeScaleObject(myObject, myLayerGroup, this, myDescription, myStretchingPoint, -myDistX, -myDistY);
        }


        /// <summary>
        /// Get action name
        /// </summary>
        public string GetActionName()
        {
            return myDescription;
        }
    }


    /// <summary>
    /// Inverse of MoveTimeScaleObjectAction; Y is used as given because it is not rebuilt from a
    /// value.
    /// </summary>
    [Serializable]
    public class UndoMoveTimeScaleObject : UndoAction
    {
        /// <summary>
        /// time scale object that is being moved
        /// </summary>
        [SerializeReferenceOnly]
        private readonly TimeScaleObject myObject;
        /// <summary>
        /// layer group layer
        /// </summary>
        [SerializeReferenceOnly]
        private readonly LayerGroup myLayerGroup;
        /// <summary>
        /// return value
        /// </summary>
        private readonly UserAction myUserAction;
        /// <summary>
        /// description
        /// </summary>
        private string myDescription = "";

        /// <summary>
        /// which point will stretch,
        /// negative for moving, nonnegative for stretching
        /// </summary>
        private int myStretchingPoint;

        /// <summary>
        /// x coord of stretching point
        /// </summary>
        private int myDistX;

        /// <summary>
        /// y coord of stretching point
        /// </summary>
        private int myDistY;

        System.DateTime myDateTime;

        public UndoMoveTimeScaleObject(TimeScaleObject timeScaleObject, LayerGroup layerGroup, UserAction action, string description, int stretchPoint, int distX, int distY)
        {
            myObject = timeScaleObject;
            myLayerGroup = layerGroup;
            myUserAction = action;
            myDescription = description;
            myStretchingPoint = stretchPoint;
            myDistX = distX;
            myDistY = distY;

            using (System.Drawing.Graphics g = myLayerGroup.Host.CreateGraphics())
            {
                LayerGroupRenderingContext context = new LayerGroupRenderingContext(g,
                    myLayerGroup.Host.RenderingContext, myLayerGroup);
                myDateTime = context.XTODateTime(myDistX);
            }
        }

        /// <summary>
        /// Get action name
        /// </summary>
        public string GetActionName()
        {
            return myDescription;
        }

        /// <summary>
        /// performs undo actions
        /// </summary>
        public UserAction PerformUndoAction()
        {
            ControlPoints obj = myObject as ControlPoints;

            int offset = 0;
            using (System.Drawing.Graphics g = myLayerGroup.Host.CreateGraphics())
            {
                LayerGroupRenderingContext context = new LayerGroupRenderingContext(g,
                    myLayerGroup.Host.RenderingContext, myLayerGroup);

                // As for layer objects, the bar width at the first point is added to X on undo.
                offset = context.GetBarWidth(obj.GetPoint(0).GetDateTime());
            }

            //set start drag to (0,0)
            obj.SetStartDrag(0, 0);
            if (myStretchingPoint > -1)
            {
                obj.MovePoint(myDistX + offset, myDistY, myStretchingPoint);
            }
            else
            {
                obj.Move(myDistX + offset, myDistY);
            }

            //finish drag
            obj.SetEndDrag();

            //redraw
            foreach (LayerGroup layerGroup in myLayerGroup.ChartContext.LayerGroups)
            {
                layerGroup.OnDataChanged();
            }

            return myUserAction;
        }
    }
}
