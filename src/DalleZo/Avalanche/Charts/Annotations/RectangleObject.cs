/*
 * Implements a rectangle chart annotation whose two opposite corners are anchor points stored as a
 * date and a value, so the shape stays tied to chart data rather than to pixels. The rectangle
 * item it owns uses this object as its data source, and GetData turns the corners into pixel
 * bounds from the layer's rendering context. Drawing sets the first corner through
 * SetStartPosition and the second through SetEndPosition. Moving needs SetStartDrag first, because
 * Move and MovePoint add pixel offsets to the snapshot taken there rather than to the current
 * points. Every pixel conversion needs a layer, which OnConnected sets and OnDisconnected clears.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class RectangleObject : LayerObjectWithTwoControlPoints, ControlPoints2, Annotation, ManipulableObject, RectVisualObjectDataSource
	{
		private RectangleItem myRectangle;
		private Layer myLayer;
		private AnchorPoint[] myControlPoints = new AnchorPoint[2];
		private bool myStillDrawing = false;

		/// <summary>
		/// structures storing point o drag, for separated move for separated poinds
		/// </summary>
		private AnchorPoint[] myDragControlPoints = new AnchorPoint[2];
		private bool myMoving;

		public RectangleObject()
		{
			myRectangle = new RectangleItem(this, Color.Red, this);
			myRectangle.VisibleBorder = true;
			myRectangle.FillInterior = true;
			InitInstance();
		}

		/// <summary>
		/// Requires Version 1, then reads two AnchorPoint elements and a Color element in the order
		/// Save writes them; the points read here replace those made by InitInstance.
		/// </summary>
		public RectangleObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
		{
			InitInstance();
			using (XmlReadBlock block = new XmlReadBlock(reader, "RectangleAnnotation"))
			{
				Param.Check(block.GetAttribute("Version") == "1");
				myControlPoints[0] = new AnchorPoint(reader, true);
				myControlPoints[1] = new AnchorPoint(reader, true);

				Color color = XmlUtils.ReadColorElement(reader, "Color");
				myRectangle = new RectangleItem(this, color, this);
				myRectangle.VisibleBorder = true;
				myRectangle.FillInterior = true;
			}
		}

		public void Save(XmlWriter writer ,ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using (XmlWriteBlock block = new XmlWriteBlock(writer, "RectangleAnnotation"))
			{
				writer.WriteAttributeString("Version", "1");
				myControlPoints[0].Save(writer, sharedObjects);
				myControlPoints[1].Save(writer, sharedObjects);
				XmlUtils.WriteColorElement(writer, "Color", myRectangle.Color);
			}
		}

		/// <summary>
		/// InitInstance must run before the loop because SetTo is called on this object's own
		/// points; the copy takes the other rectangle's corners and color but has no layer yet.
		/// </summary>
		public RectangleObject(RectangleObject other)
		{
			InitInstance();
			for (int i = 0; i < myControlPoints.Length; i++)
			{
				myControlPoints[i].SetTo(other.GetPoint(i).GetDateTime(), other.GetPoint(i).GetValue());
			}
			myRectangle = new RectangleItem(this, other.BoundRect.Color, this);
			myRectangle.VisibleBorder = true;
			myRectangle.FillInterior = true;
		}

		#region LayerObject Members

		public VisualObject[] GetVisualObjects()
		{
			VisualObject[] list = new VisualObject[1];
			list[0] = myRectangle;
			return list;
		}

		public string GetShortName()
		{
			return "Rectangle";
		}

		public string GetLongName()
		{
			return GetShortName();
		}

		public bool HasFirstTime
		{
			get { return false; }
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
		}
		#endregion

		#region VisualObjects interaction
		public void OnDeselected()
		{
			myRectangle.ForceSelected = false;
		}

		public void OnSelected()
		{
			myRectangle.ForceSelected = true;
		}

		public void OnDisconnected()
		{
			// Uses the connected layer, then drops the reference so the object no longer points at
			// its old layer.
			myLayer.RemoveVisualObjectBelow(myRectangle);
			myLayer = null;
		}

		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);
			myLayer = layer;
			myLayer.AddVisualObjectBelow(myRectangle);
		}

		public Layer Layer
		{
			get { return this.myLayer; }
		}

		#endregion

		#region ManipulableObject Members

		/// <summary>
		/// The handle index picks which corner coordinates change: indexes 1 and 5 leave x alone,
		/// and 3 and 7 leave y alone. For x, indexes 2 to 4 move corner 1's date and any other
		/// index moves corner 0's. For y, indexes 4 to 6 move corner 1's value. So index 4 moves
		/// both coordinates of corner 1, and index 1 moves only corner 0's value.
		/// </summary>
		public void MovePoint(int x, int y, int pt)
		{
			if (x != 0 || y != 0)
			{
				using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);

					bool move_x = pt != 1 && pt != 5;
					bool move_y = pt != 3 && pt != 7;

					if (move_x)
					{
						bool use_first = pt == 2 || pt == 3 || pt == 4;
						ControlPoint changed_point = myControlPoints[use_first ? 1 : 0];
						ControlPoint start_point_drag = myDragControlPoints[use_first ? 1 : 0];

						// x is the total offset since SetStartDrag: a drag-start date at pixel 100
						// with x = 15 becomes the date at pixel 115.
						changed_point.SetTo(context.XTODateTime(context.DateTimeToX(start_point_drag.GetDateTime()) + x), changed_point.GetValue());
					}

					if (move_y)
					{
						bool use_first = pt == 4 || pt == 5 || pt == 6;
						ControlPoint changed_point = myControlPoints[use_first ? 1 : 0];
						ControlPoint start_point_drag = myDragControlPoints[use_first ? 1 : 0];

						// The drag-start y pixel is truncated to int before the offset is added.
						changed_point.SetTo(
							changed_point.GetDateTime(),
							context.YToValue((int)context.ValueToY(start_point_drag.GetValue()) + y));
					}
					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns the index of the point at this position, or -1
		/// </summary>
		public int IsAnyHit(int x, int y)
		{
			using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
				// Bounds come from the same GetData used for drawing; InvalidRectangleF means both
				// corners lie outside the visible time range, so no handle can be hit.
				RectangleF bounds = ((RectVisualObjectDataSource)this).GetData(null, context);
				if (bounds == InvalidRectangleF.Instance)
				{
					return -1;
				}
				PointF[] point_positions = myRectangle.GetPointPositions(bounds);

				for (int i = 0; i < point_positions.Length; i++)
				{
					float x1 = point_positions[i].X;
					float y1 = point_positions[i].Y;
					// A handle counts as hit within 4 pixels of it on each axis; where handles
					// overlap, the lowest index wins.
					if (x >= x1 - 4 && x <= x1 + 4 && y >= y1 - 4 && y <= y1 + 4)
					{
						return i;
					}
				}
			}
			return -1;
		}

		#endregion

		#region ControlPoints Members

		public ControlPoint GetPoint(int Index)
		{
			return myControlPoints[Index];
		}

		#endregion

		#region ObjectWithControlPoints Members

		/// <summary>
		/// Adds the copy to this object's layer, so this object must be connected; the caller
		/// receives the copy's rectangle item, not the RectangleObject.
		/// </summary>
		public WithControlPoints Copy()
		{
			RectangleObject newRectangle = new RectangleObject(this);
			myLayer.AddLayerObject(newRectangle);
			return newRectangle.BoundRect;
		}

		public void SetEndDrag()
		{
			myMoving = false;

		}

		/// <summary>
		/// Snapshots both corners so that Move and MovePoint can apply total offsets from the drag
		/// start.
		/// </summary>
		public void SetStartDrag(int x, int y)
		{
			myDragControlPoints[0] = new AnchorPoint(myControlPoints[0]);
			myDragControlPoints[1] = new AnchorPoint(myControlPoints[1]);
			myMoving = true;
		}

		public void Move(int x, int y)
		{
			if (x != 0 || y != 0)
			{
				using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
					for (int i = 0; i < myControlPoints.Length; i++)
					{
						// Both corners shift by the same pixel offset from their snapshots.
						myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x), context.YToValue((int)context.ValueToY(myDragControlPoints[i].GetValue()) + y));
					}
					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		public int Count
		{
			get { return myControlPoints.Length;}
		}

		public bool IsMoving
		{
			get { return myMoving;}
		}

		#endregion

		/// <summary>
		/// Converts a pixel position into a date and value for corner 0; needs a connected layer.
		/// </summary>
		public void SetStartPosition(Point startposition)
		{
			using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
			}
		}

		/// <summary>
		/// Sets corner 1 the same way from a pixel position.
		/// </summary>
		public void SetEndPosition(Point endposition)
		{
			using (Graphics graphics = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(graphics, myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
			}
		}

		public bool StillDrawing
		{
			get { return myStillDrawing; }
			set	{ myStillDrawing = value; }
		}

		/// <summary>
		/// Selects the rectangle item, not this object, in the layer group's selection manager.
		/// </summary>
		public void SetStartSelection()
		{
			myLayer.LayerGroup.SelectionManager.SelectedObject = myRectangle;
		}

		#region RectVisualObjectDataSource Members

		/// <summary>
		/// Returns InvalidRectangleF only when both dates fall before the first visible time or
		/// both fall after the last one, so a rectangle with a single corner off screen is still
		/// drawn. Width and height keep their sign: x0 = 200 and x1 = 150 give width -50.
		/// </summary>
		RectangleF RectVisualObjectDataSource.GetData(VisualObject vobj, LayerRenderingContext context)
		{
			ControlPoint pv0;
			ControlPoint pv1;

			pv0 = this.GetPoint(0);
			pv1 = this.GetPoint(1);
			DateTime dt0 = pv0.GetDateTime();
			DateTime dt1 = pv1.GetDateTime();

			if ((dt0 < context.FirstVisibleTime && dt1 < context.FirstVisibleTime)
				|| (dt0 > context.LastVisibleTime && dt1 > context.LastVisibleTime))
			{
				return InvalidRectangleF.Instance;
			}

			float iX0 = context.DateTimeToXMid(dt0);
			float iX1 = context.DateTimeToXMid(dt1);
			float iV0 = context.ValueToY(pv0.GetValue());
			float iV1 = context.ValueToY(pv1.GetValue());

			return new RectangleF(
				iX0,
				iV0,
				iX1 - iX0,
				iV1 - iV0);
		}

		/// <summary>
		/// Fills both slots with visible, unset anchor points; every constructor calls it.
		/// </summary>
		private void InitInstance()
		{
			for (int i = 0; i < myControlPoints.Length; i++)
			{
				myControlPoints[i] = new AnchorPoint(true);
			}
		}

		#endregion

		public RectangleItem BoundRect
		{
			get { return myRectangle; }
		}

		#region DomObjectContainer Members

		/// <summary>
		/// Exposes the rectangle item under the name Rectangle.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("Rectangle", myRectangle);
		}

		#endregion
	}
}
