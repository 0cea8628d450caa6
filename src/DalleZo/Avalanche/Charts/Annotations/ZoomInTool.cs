/*
 * Implements a chart zoom-in tool. Pressing the left button places a temporary rectangle object on
 * the top layer, moving the mouse stretches it, and releasing the button zooms the time scale.
 * ZoomInRectangleObject keeps the two corners as time/value anchor points and serves as the data
 * source from which its ZoomInRectangleItem gets the screen bounds it draws. A click without
 * horizontal drag zooms by a factor of three, while a drag zooms so that the spanned bars fill the
 * view. Each zoom is recorded as one composite undo entry.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Resources;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.Charts.Annotations 
{
	/// <summary>
	/// Represents the zoom in rectangle drawn on a layer.
	/// </summary>
	public class ZoomInRectangleItem : VisualObject, IDisposable
	{
		private  LayerObject			myOwner;
		private  Color                  myColor;
		private  Layer					myLayer;
		private  RectVisualObjectDataSource myDataSource;


		public	ZoomInRectangleItem(LayerObject owner, Color color, RectVisualObjectDataSource dataSource)
		{
			myColor = color;
			myOwner = owner;
			myDataSource = dataSource;
		}

		public void Dispose()
		{
		}
		/// <summary>
		/// Overriden from VisualObject
		/// </summary>
		public virtual bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			// Always false, so the rectangle can never be picked with the mouse.
			return false;
		}
		/// <summary>
		/// Overriden from VisualObject
		/// </summary>
		public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
		{		
			top = 0;
			bottom = 0;
		}

		/// <summary>
		/// Overrides VisualObject.OnDisconnected
		/// </summary>
		public void OnDisconnected()
		{
			myLayer = null;
		}
		/// <summary>
		/// Overrides VisualObject.GetVisibleDataRange
		/// </summary>
		public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
		{
			// Both ends are NaN, so the rectangle reports no value range of its own.
			return new DoubleRange(double.NaN,double.NaN);
		}
		public void OnConnected(Layer layer)
		{
			myLayer = layer;
		}
		/// <summary>
		/// Draws the Rectangle.
		/// </summary>
		/// <param name="g">Graphics object to draw on</param>
		/// <param name="context">Current rendering context</param>
		/// <param name="mode">Mode to paint data objects in</param>
		/// <param name="focused">True if current object is in focus</param>
		public virtual void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
            // Bounds come from the data source; the invalid-rectangle marker means nothing is
            // drawn.
            RectangleF rawBounds = myDataSource.GetData(this, context);

            if (rawBounds == InvalidRectangleF.Instance)
            {
                return;
            }

			// Width and height are negative when the end lies left of or above the start, and this
			// turns them into a positive rectangle. For example, (110, 0, -70, 299) becomes (40,
			// 0, 70, 299).
			RectangleF bounds = new RectangleF(Math.Min(rawBounds.X,rawBounds.X+rawBounds.Width),
				Math.Min(rawBounds.Y,rawBounds.Y+rawBounds.Height),
				Math.Abs(rawBounds.Width),
				Math.Abs(rawBounds.Height));

			// The outline is fully opaque, and the fill uses alpha 100 of the same color. Filling
			// first keeps the outline on top.
			using(Pen pen = new Pen(Color.FromArgb(255,myColor)))
			{
				using (SolidBrush br = new SolidBrush (Color.FromArgb(100,myColor)))
				{
					// To cope with excluded coordinates
					RectangleF armour = new RectangleF(Math.Min(bounds.X,bounds.X+bounds.Width), 
						Math.Min(bounds.Y,bounds.Y+bounds.Height), Math.Abs(bounds.Width), Math.Abs(bounds.Height));
					g.FillRectangle(br,armour);
				}
				g.DrawRectangle(pen,bounds.X,bounds.Y,bounds.Width,bounds.Height);
			}
			
        }
		/// <summary>
		/// Calculates position of anchor points based on the data returned from RectVisualObjectDataSource.GetData
		/// </summary>
		public PointF[] GetPointPositions(RectangleF data)
		{
			// Returns the top-left and bottom-right corners. For example, data (10, 20, 30, 40)
			// gives (10, 20) and (40, 60).
			PointF[] res = new PointF[2];
			res[0].X = data.Left;
			res[0].Y = data.Top;
			res[1].X = data.Left+data.Width;
			res[1].Y = data.Top+data.Height;
			return res;
		}
		public LayerObject Owner
		{
			get
			{
				return myOwner;
			}
		}

		public bool Selected
		{
			get
			{
				return true;
			}
		}

		public RectVisualObjectDataSource GetDS
		{
			get
			{
				return myDataSource;
			}
		}
	}

	/// <summary>
	/// Tool which attaches zoomInrectangle object to the group
	/// </summary>
	[Serializable]
	public class ZoomInTool : ChartScrollingAndScalingTool
	{
		/// <summary>
		/// Press position in client pixels, used only to measure how far the mouse has moved
		/// horizontally.
		/// </summary>
		private Point	 myStartPos		= Point.Empty;
        /// <summary>
        /// The rectangle being drawn. It is null when no zoom gesture is in progress, which makes
        /// the move and up handlers return at once.
        /// </summary>
        private ZoomInRectangleObject myZoomInRectangle;
		private Chart		myChart;
		/// <summary>
		/// Creates an instance of ZoomInTool
		/// </summary>
		public ZoomInTool(Chart chart) : base(chart)
		{
			myChart = chart;
		}

		

		#region Other events
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// Sets the new cursor
		/// </summary>
		/// <param name="layerGroup"></param>
		public override void OnMouseEnter(LayerGroup layerGroup, EventArgs args)
		{
			layerGroup.Cursor = AvalancheResources.AvalancheCursors.ZoomIn;
		}
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// </summary>
		public override void OnMouseLeave(LayerGroup layerGroup, EventArgs args)
		{
			if(myZoomInRectangle==null)
				return;
			// Leaving the group drops any rectangle in progress, so a later release does not zoom.
			myZoomInRectangle.Layer.RemoveLayerObject(myZoomInRectangle);
			myZoomInRectangle.Dispose();
			myZoomInRectangle = null;
		}
		#endregion
		#region Mouse events
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// </summary>
		public override void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args)
		{			
			// Any leftover rectangle is removed before the button check, so even a right press
			// clears it.
			if (myZoomInRectangle!= null)
			{
				myZoomInRectangle.Layer.RemoveLayerObject(myZoomInRectangle);
				myZoomInRectangle.Dispose();
				myZoomInRectangle = null;
			}
			if(args.Button != MouseButtons.Left)
				return;
			myStartPos = new Point(args.X, args.Y);
            myZoomInRectangle = new ZoomInRectangleObject(myChart.ChartColors.Foreground);

            // The object must join the layer before its corners are set, because SetStartPosition
            // and SetEndPosition read its layer, which only OnConnected assigns. Both corners
            // start at the press point.
            layerGroup.TopLayer.AddLayerObject(myZoomInRectangle);
            myZoomInRectangle.SetStartPosition(new Point(args.X, args.Y));
			myZoomInRectangle.SetEndPosition(new Point(args.X, args.Y));
		}
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// </summary>
		public override void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args)
		{
            if (myZoomInRectangle == null)
            {
                return;
            }

            // Only horizontal movement counts. Once it exceeds the system drag width, the gesture
            // becomes a drag, and nothing here sets it back. With a drag width of 4, a move from x
            // = 100 to 105 turns dragging on, while a move to 103 does not.
            if (Math.Abs(args.X - myStartPos.X) > SystemInformation.DragSize.Width)
			{
				myZoomInRectangle.Dragging = true;
			}

            myZoomInRectangle.SetEndPosition(new Point(args.X, args.Y));
			layerGroup.OnDataChanged();
		}
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// </summary>
		public override void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args)
		{
            if (myZoomInRectangle == null)
            {
                return;
            }

            // These times may already have been clamped by GetData, which moves a corner back
            // inside the visible width when it is drawn outside it.
            ControlPoint startPoint = myZoomInRectangle.GetPoint(0);
            ControlPoint endPoint = myZoomInRectangle.GetPoint(1);

			DateTime startPointTime = startPoint.GetDateTime();
			DateTime endPointTime = endPoint.GetDateTime();

			// Orders the two times so that startPointTime is the earlier one, whichever way the
			// mouse moved.
			if (startPointTime > endPointTime)
			{
				DateTime temp = startPointTime;
				startPointTime = endPointTime;
				endPointTime = temp;
			}

			if (!myZoomInRectangle.Dragging)
			{
				TimeScale ts = myChart.TimeScale;
				// A release without a drag triples the bar width, for example from 10 to 30
				// pixels.
				int bw = ts.AverageBarWidth * 3;

				// When the tripled width reaches a million or more, no zoom is done.
				if (bw < 1000000)
				{
					// bw is newAvgBarWidth
					DateTime firstP;

					using (Graphics g = layerGroup.Host.CreateGraphics())
					{
						LayerRenderingContext lc = layerGroup.TopLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
						// The new reference time lies to the right of the earlier corner's bar by
						// half the view width, scaled by the old bar width over the new one, all
						// in integer pixels. With an 800-pixel view and bars going from 10 to 30
						// pixels, the offset is 400 * 10 / 30 = 133 pixels. A result past the last
						// time is clamped to it.
						firstP = lc.XTODateTime(lc.DateTimeToXMid(startPointTime) + lc.ClientSize.Width / 2 * (ts.AverageBarWidth) / bw);

						if (firstP > ts.LastTime)
							firstP = ts.LastTime;

					}

					// Opens one composite undo entry named Zoom In. The old reference time and bar
					// width are pushed first, followed by the bar width change and then the
					// reference time change.
					UndoBuffer.Get.BeginCompositeAction("Zoom In");
					UndoBuffer.Get.Execute(new PushZoomInDataAction(myChart,layerGroup, ts.ReferenceTime, ts.AverageBarWidth));
					// The old position is taken before the bar width action and the reference time
					// assignment, and the new one is taken after both.
					TimeScalePosition oldPos = new TimeScalePosition(ts);
					UndoBuffer.Get.Execute(new ChangeAverageBarWidth(ts, ts.AverageBarWidth, bw));
                    // Assigned directly so that the new TimeScalePosition on the next line already
                    // holds it.
                    ts.ReferenceTime = firstP;
					UndoBuffer.Get.Execute(new ChangeReferenceTimeAction(ts, oldPos, new TimeScalePosition(ts)));
                    UndoBuffer.Get.EndCompositeAction();
					// Called once, after the composite action is closed.
					ts.UpdateWithDependants();
				}
            }
			else
			{
				// A drag whose two ends map to the same time does not zoom.
				if (startPointTime != endPointTime)
				{
					TimeScale ts = myChart.TimeScale;
					int newWidth, newBarWidth;

					using (Graphics g = layerGroup.Host.CreateGraphics())
					{
						LayerRenderingContext lc = layerGroup.TopLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
						// The pixel distance between the two bar midpoints, divided by the bar
						// width, gives the number of bars spanned; the view width divided by that
						// count gives the new bar width. A 300-pixel span with 10-pixel bars is 30
						// bars, and a 900-pixel view then gives a new width of 30.
						newWidth = Math.Abs(lc.DateTimeToXMid(startPointTime) - lc.DateTimeToXMid(endPointTime)) 
							/ ts.AverageBarWidth;
						// Integer division: a span under one bar makes newWidth zero, and then no
						// zoom is done.
						newBarWidth = newWidth > 0 ? lc.ClientSize.Width / newWidth : 0;
					}

					if (newBarWidth > 0)
					{
					UndoBuffer.Get.BeginCompositeAction("Zoom In");
					UndoBuffer.Get.Execute(new PushZoomInDataAction(myChart,layerGroup, ts.ReferenceTime, ts.AverageBarWidth));
					TimeScalePosition oldPos = new TimeScalePosition(ts);
					UndoBuffer.Get.Execute(new ChangeAverageBarWidth(ts, ts.AverageBarWidth, newBarWidth));
					// The later of the two times becomes the new reference time.
					ts.ReferenceTime = endPointTime;
					UndoBuffer.Get.Execute(new ChangeReferenceTimeAction(ts, oldPos, new TimeScalePosition(ts)));
					UndoBuffer.Get.EndCompositeAction();
					ts.UpdateWithDependants();
					}
				}
			}
            // Whatever happened above, the rectangle is removed and the tool returns to its idle
            // state.
            myZoomInRectangle.Layer.RemoveLayerObject(myZoomInRectangle);
            myZoomInRectangle.Dispose();
            myZoomInRectangle = null;
		}
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// </summary>
		public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
		{
			// A right click ends the tool. Cancel installs a new SelectionTool, and a synthetic
			// mouse move at the current cursor position, converted to host client coordinates, is
			// passed to that new tool at once.
			if((args.Button & MouseButtons.Right) != 0)
			{
				Cancel();
				Point p = myChart.Host.PointToClient(Cursor.Position);
				myChart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
				return;
			}
			base.OnClick(layerGroup, args);
		}
		#endregion
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// </summary>
		public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
		{
			// Keys.Escape cast to char is the escape character, 27. Pressing Escape is marked as
			// handled and cancels the tool in the same way as a right click.
			if (key.KeyChar.Equals((Char)(int)Keys.Escape))
			{
				key.Handled = true;

				Cancel();
				Point p = myChart.Host.PointToClient(Cursor.Position);
				myChart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
			}
			else
				base.OnKeyPress(layerGroup, key);
		}
		/// <summary>
		/// Overriden from ChartScrollingAndScalingTool
		/// Cannot drag zoom In rectangle so return ECanDrag.None
		/// </summary>
		public override ECanDrag CanDrag(LayerGroup layerGroup, MouseEventArgs args)
		{
			return ECanDrag.None;
		}

		/// <summary>
		/// Switches the chart to a new SelectionTool built on the chart's selection manager.
		/// </summary>
		private void Cancel()
		{
			myChart.ChartTool = new SelectionTool(myChart.SelectionManager, myChart);
		}

		
		/// <summary>
		/// Static, so one creator type is shared by every ZoomInTool instance.
		/// </summary>
		[NonSerialized()]
		private static Type myCreatorType;

		public override System.Type CreatorType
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
    /// Represents the ZoomInRectangle object added to the group.
    /// </summary>
    [Serializable()]
    public class ZoomInRectangleObject : LayerObjectWithTwoControlPoints, RectVisualObjectDataSource
    {
        /// <summary>
        /// Set in OnConnected and cleared in OnDisconnected. The position setters, the Dragging
        /// setter and GetData all use it, so they need the object to be connected.
        /// </summary>
        private Layer myLayer;
        private bool myStillDrawing;
        /// <summary>
        /// False for a plain click and true once a drag passes the drag width. It switches GetData
        /// between the one-pixel marker and a full rectangle.
        /// </summary>
        private bool myDragging;
        private ZoomInRectangleItem myRectangle;
        private AnchorPoint[] myControlPoints = new AnchorPoint[2];
        private AnchorPoint[] myDragControlPoints = new AnchorPoint[2];
        public ZoomInRectangleObject(Color color)
        {
            // The object is both the owner and the data source of its drawn item, so the item
            // reads its bounds back from GetData below.
            myRectangle = new ZoomInRectangleItem(this, color, this);
            InitInstance();
        }

        #region LayerObject implementation
        /// <summary>
        /// Implements LayerObject
        /// </summary>
        public VisualObject[] GetVisualObjects()
        {
            VisualObject[] res = new VisualObject[1];
            res[0] = myRectangle;
            return res;
        }
        /// <summary>
        /// Implements NamedObject
        /// </summary>
        public string GetShortName()
        {
            return "Zoom In Rectangle";
        }
        /// <summary>
        /// Implements NamedObject
        /// </summary>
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
        #endregion
        public void Dispose()
        {
        }
        /// <summary>
        /// Overrides LayerObject.OnDisconnected
        /// </summary>
        public void OnDisconnected()
        {
            // Removes the drawn item from the layer that OnConnected added it to.
            myLayer.RemoveVisualObject(myRectangle);
            myLayer = null;
        }
        /// <summary>
        /// Overrides LayerObject.OnConnected
        /// </summary>
        public void OnConnected(Layer layer)
        {
            Param.NotNull(layer);
            myLayer = layer;
            myLayer.AddVisualObject(myRectangle);
        }
        /// <summary>
        /// Implements LayerObject
        /// </summary>
        public Layer Layer
        {
            get
            {
                return myLayer;
            }
        }

        /// <summary>
        /// These members are empty or return fixed values, so the object cannot be moved, hit,
        /// saved or copied through them.
        /// </summary>
        public void SetEndDrag()
        {
        }

        public void SetStartDrag(int x, int y)
        {
        }

        public void Move(int x, int y)
        {
        }

        public bool IsMoving
        {
            get
            {
                return false;
            }
        }

        public void OnSelected()
        {
        }

        public void OnDeselected()
        {
        }

        public void MovePoint(int x, int y, int pt)
        {
        }

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
        }
        public int IsAnyHit(int x, int y)
        {
            return -1;
        }

        public WithControlPoints Copy()
        {
            return null;
        }

        /// <summary>
        /// Index 0 is the start corner and index 1 the end; any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public ControlPoint GetPoint(int Index)
        {
            return myControlPoints[Index];
        }

         public int Count { get { return myControlPoints.Length; } }

        public void SetStartPosition(Point startposition)
        {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext lc = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                // Pixel positions are stored as a time and a value, converted through a rendering
                // context built from a new Graphics of the host.
                myControlPoints[0].SetTo(lc.XTODateTime(startposition.X), lc.YToValue(startposition.Y));
            }
        }

        public void SetEndPosition(Point endposition)
        {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext lc = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                myControlPoints[1].SetTo(lc.XTODateTime(endposition.X), lc.YToValue(endposition.Y));
            }
        }

        public bool Dragging
        {
            get
            {
                return myDragging;
            }

            set
            {
                // Only a real change notifies the layer, so setting it to true again on every move
                // does not raise repeated data changes.
                if (myDragging != value)
                {
                    myDragging = value;
                    myLayer.OnDataChanged();
                }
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
            myLayer.LayerGroup.SelectionManager.SelectedObject = myRectangle;
        }

        RectangleF RectVisualObjectDataSource.GetData(VisualObject vobj, LayerRenderingContext context)
        {
            ControlPoint startPoint = GetPoint(0);
            ControlPoint endPoint = GetPoint(1);

            // While dragging, x comes from DateTimeToX; otherwise it comes from DateTimeToXMid,
            // the bar midpoint.
            float firstX = myDragging ? context.DateTimeToX(startPoint.GetDateTime()) : context.DateTimeToXMid(startPoint.GetDateTime());
            float secondX = myDragging ? context.DateTimeToX(endPoint.GetDateTime()) : context.DateTimeToXMid(endPoint.GetDateTime());

            if (myDragging)
            {
                // The later side is pushed out by one bar width so that both end bars lie inside.
                // With the start at 100, the end at 40 and 10-pixel bars, firstX becomes 110 and
                // the rectangle spans 40 to 110 with a width of -70, which Draw normalizes.
                if (firstX > secondX)
                {
                    firstX += myLayer.TimeScale.AverageBarWidth;
                }
                else
                {
                    secondX += myLayer.TimeScale.AverageBarWidth;
                }
            }
            else
            {
                // A click shows only a one-pixel-wide marker at the start bar.
                secondX = firstX + 1;
            }

            // Each edge is clamped into 0 to width - 1. The clamped corner's time is rewritten to
            // match while its value is kept, so OnMouseUp works with the visible part only.
            if (firstX < 0)
            {
                firstX = 0;
                DateTime newTime = context.XTODateTime((int)firstX);
                startPoint.SetTo(newTime, startPoint.GetValue());
            }

            if (firstX >= context.ClientSize.Width)
            {
                firstX = context.ClientSize.Width - 1;
                DateTime newTime = context.XTODateTime((int)firstX);
                startPoint.SetTo(newTime, startPoint.GetValue());
            }

            if (secondX < 0)
            {
                secondX = 0;
                DateTime newTime = context.XTODateTime((int)secondX);
                endPoint.SetTo(newTime, endPoint.GetValue());
            }

            if (secondX >= context.ClientSize.Width)
            {
                secondX = context.ClientSize.Width - 1;
                DateTime newTime = context.XTODateTime((int)secondX);
                endPoint.SetTo(newTime, endPoint.GetValue());
            }

            // The rectangle always spans the full height; the corners' values play no part in the
            // bounds.
            float firstY = 0;

            float secondY = context.ClientSize.Height - 1;

            return new RectangleF (firstX, firstY, secondX - firstX, secondY - firstY);            



        }
        private void InitInstance()
        {
            // Each corner gets its own AnchorPoint, which GetPoint returns and the position
            // setters update in place.
            for (int i = 0; i < myControlPoints.Length; i++)
            {
                myControlPoints[i] = new AnchorPoint(true);
            }
        }
        public ZoomInRectangleItem BoundRect
        {
            get
            {
                return myRectangle;
            }
        }
        /// <summary>
        /// Implements DomObject
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("Rectangle", myRectangle);
        }
    }
}
