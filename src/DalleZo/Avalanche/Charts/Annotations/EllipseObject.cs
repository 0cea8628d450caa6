/*
 * An ellipse annotation is kept as two control points, each holding a date and a value, so the
 * shape is re-projected through the current LayerRenderingContext whenever it is drawn or
 * hit-tested. EllipseObject owns the points and converts mouse pixels to and from chart
 * coordinates. It also caches eight pixel handle positions for hit testing and saves and restores
 * itself as XML. EllipseItem is the visual object registered on the layer; it asks its data
 * source, the owning EllipseObject, for the bounding rectangle on every draw and hit test. A drag
 * is expected to call SetStartDrag, then Move or MovePoint with offsets measured from the start,
 * then SetEndDrag.
 */
using System;
using System.Drawing;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class EllipseObject : LayerObjectWithTwoControlPoints, ControlPoints2, RectVisualObjectDataSource
	{
		private Layer myLayer;
		private bool myStillDrawing;

		private EllipseItem myEllipse;

		private bool myMoving;

		#region private storages

		/// <summary>
		/// Pixel positions of the eight resize handles, indexed by handle number as filled in
		/// RecalculatePoints and read by IsAnyHit; they are only as current as the last
		/// RecalculatePoints call.
		/// </summary>
		private readonly float[] myLeftPos = new float[8];
		private readonly float[] myTopPos = new float[8];

		/// <summary>
		/// Index 0 is the corner set by SetStartPosition and index 1 the opposite corner set by
		/// SetEndPosition; GetData treats them as the two corners of the bounding rectangle.
		/// </summary>
		private readonly AnchorPoint[] myControlPoints = new AnchorPoint[2];
		/// <summary>
		/// Snapshot taken in SetStartDrag; Move and MovePoint add the mouse offset to these copies,
		/// so offsets are measured from the drag start, not accumulated step by step.
		/// </summary>
		private readonly AnchorPoint[] myDragControlPoints = new AnchorPoint[2];

		#endregion

		#region ctors
		
		/// <summary>
		/// Starts red with two fresh anchor points; SetStartPosition and SetEndPosition then place
		/// the corners.
		/// </summary>
		public EllipseObject()
		{
			myEllipse = new EllipseItem(this, Color.Red, this);
			InitInstance();
		}

		/// <summary>
		/// Copies the other ellipse's dates, values and color into the fresh anchor points made by
		/// InitInstance, so moving the clone leaves the source's points untouched.
		/// </summary>
		public EllipseObject(EllipseObject other)
		{
			InitInstance();
			for (int i = 0; i < myControlPoints.Length; i++)
			{
				myControlPoints[i].SetTo(other.GetPoint(i).GetDateTime(), other.GetPoint(i).GetValue());
			}
			myEllipse = new EllipseItem(this, other.Ellipse.Color, this);
		}

		// restore from text
		public EllipseObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader,
			IdToObjectMap sharedObjects)
		{
			InitInstance();
			// Reads the layout Save writes: an EllipseAnnotation element whose Version attribute
			// is checked to be "1", then both anchor points in order, then the Color element.
			using (XmlReadBlock ellipseBlock = new XmlReadBlock(reader, "EllipseAnnotation"))
			{
				Param.Check(ellipseBlock.GetAttribute("Version") == "1");
				myControlPoints[0] = new AnchorPoint(reader, true);
				myControlPoints[1] = new AnchorPoint(reader, true);
				Color color = XmlUtils.ReadColorElement(reader, "Color");
				myEllipse = new EllipseItem(this, color, this);
			}
		}

		#endregion

		/// <summary>
		/// Writes the element the XML constructor reads back; the order of the two points and the
		/// color must stay in step with that reader.
		/// </summary>
		public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
		{
			using (XmlWriteBlock annotationBlock = new XmlWriteBlock(writer, "EllipseAnnotation"))
			{
				writer.WriteAttributeString("Version", "1");
				myControlPoints[0].Save(writer, sharedObjects);
				myControlPoints[1].Save(writer, sharedObjects);
				XmlUtils.WriteColorElement(writer, "Color", myEllipse.Color);
			}
		}


		#region VisualObject[] GetVisualObjects()

		/// <summary>
		/// The ellipse item is the only visual object this annotation contributes.
		/// </summary>
		public VisualObject[] GetVisualObjects()
		{
			VisualObject[] objs = new VisualObject[1];
			objs[0] = myEllipse;
			return objs;
		}

		#endregion

		public string GetShortName()
		{
			return "Ellipse";
		}

		public string GetLongName()
		{
			return GetShortName();
		}

		public bool HasFirstTime { get { return false; }}

		public void Dispose()
		{
		}

		#region void OnDesselected()
		
		public void OnDeselected()
		{
			myEllipse.ForceSelected = false;
		}
		
		#endregion

		#region void OnSelected()
		
		/// <summary>
		/// ForceSelected lets EllipseItem.Draw paint the highlight, border and the eight handles
		/// while focused and not in black-and-white, whatever the paint mode.
		/// </summary>
		public void OnSelected()
		{
			myEllipse.ForceSelected = true;
		}
		
		#endregion

		#region void OnDisconnected()

		/// <summary>
		/// Removes the ellipse from the layer and drops the reference; methods that reach the host
		/// through myLayer need a connected layer again before use.
		/// </summary>
		public void OnDisconnected()
		{
			myLayer.RemoveVisualObjectBelow(myEllipse);
			myLayer = null;
		}

		#endregion

		#region void OnConnected()
		
		/// <summary>
		/// MovePoint, Move, IsAnyHit, Copy and SetStartSelection all reach the host and its
		/// Graphics through the layer stored here.
		/// </summary>
		public void OnConnected(Layer layer)
		{
			Param.NotNull(layer);
			myLayer = layer;
			myLayer.AddVisualObjectBelow(myEllipse);
		}
		
		#endregion

		public Layer Layer
		{
			get { return myLayer; }
		}

		#region void MovePoint()

		/// <summary>
		/// Resizes through handle pt, numbered as in RecalculatePoints, by the pixel offset x, y
		/// from the drag start. Edge handles 2, 4, 5 and 7 move one coordinate of one point; corner
		/// handles 3 and 6 split the offset between both points. Example: dragging handle 2 by (10,
		/// 5) drops y, picks point 0 and shifts its pixel x by 10.
		/// </summary>
		public void MovePoint(int x, int y, int pt)
		{
			// A zero offset changes nothing, so no Graphics is created.
			if (x != 0 || y != 0)
			{
				using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
				{
					int p = pt;
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
						myLayer.LayerGroup.Host.RenderingContext);

					// Handles 7 and 4 sit mid-edge on point 0's and point 1's rows, so only y
					// applies; a purely horizontal drag returns before anything is recomputed.
					if ((pt == 7) || (pt == 4))
					{
						if (y == 0)
						{
							return;
						}
						p = pt == 7 ? 0 : 1;
						x = 0;
					}
					else if ((pt == 2) || (pt == 5))
					{
						// Handles 2 and 5 sit mid-edge on point 0's and point 1's columns, so only
						// x applies.
						if (x == 0)
						{
							return;
						}
						p = (pt == 2) ? 0 : 1;
						y = 0;
					}
					else if (pt == 3)
					{
						// Handle 3 sits at point 0's x and point 1's y: x moves point 0 sideways
						// here, then the shared step below moves point 1 vertically by y.
						if (x != 0)
						{
							myControlPoints[0].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[0].GetDateTime()) + x),
								context.YToValue((int) context.ValueToY(myDragControlPoints[0].GetValue())));
						}
						p = 1;
						x = 0;
					}
					else if (pt == 6)
					{
						// Handle 6 mirrors handle 3: y moves point 0 here, and x is left for point
						// 1 below.
						if (y != 0)
						{
							myControlPoints[0].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[0].GetDateTime())),
								context.YToValue((int) context.ValueToY(myDragControlPoints[0].GetValue()) + y));
						}
						p = 1;
						y = 0;
					}

					// The y pixel is truncated to int before converting back, so the stored value
					// snaps to a whole pixel row even on an axis that did not move.
					myControlPoints[p].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[p].GetDateTime()) + x),
						context.YToValue((int) context.ValueToY(myDragControlPoints[p].GetValue()) + y));

					// Handle positions are refreshed before invalidating so the next IsAnyHit sees
					// the new shape.
					RecalculatePoints(context);
					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		#endregion

		#region int IsAnyHit()

		/// <summary>
		/// Returns the first handle whose 9x9 pixel box (±4 around the cached position) contains
		/// the point, or -1; lower indices win where boxes overlap. Example: a handle at (100, 50)
		/// is hit by (104, 46) but not by (105, 50).
		/// </summary>
		public int IsAnyHit(int x, int y)
		{
			int result = -1;

			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);

				for (int i = 0; i < myLeftPos.Length; i++)
				{
					float xpos = myLeftPos[i];
					float ypos = myTopPos[i];

					if (x >= (xpos - 4) && x <= (xpos + 4) && y >= (ypos - 4) && y <= (ypos + 4))
					{
						result = i;
						break;
					}
				}
			}
			return result;
		}

		#endregion

		public ControlPoint GetPoint(int Index)
		{
			return myControlPoints[Index];
		}

		/// <summary>
		/// Adds a copy with the same corners and color to this annotation's layer and returns the
		/// copy's visual item, not the EllipseObject itself.
		/// </summary>
		public WithControlPoints Copy()
		{
			EllipseObject clone = new EllipseObject(this);
			myLayer.AddLayerObject(clone);
			return clone.Ellipse;
		}

		#region void SetEndDrag()
		
		public void SetEndDrag()
		{
			myMoving = false;
		}

		#endregion

		#region void SetStartDrag()
		
		/// <summary>
		/// x and y are not used; both control points are copied as the drag origin, which Move and
		/// MovePoint need before their first call.
		/// </summary>
		public void SetStartDrag(int x, int y)
		{
			myDragControlPoints[0] = new AnchorPoint(myControlPoints[0]);
			myDragControlPoints[1] = new AnchorPoint(myControlPoints[1]);
			myMoving = true;
		}

		#endregion

		#region void Move()

		/// <summary>
		/// Shifts both corners by the same pixel offset from the drag start, translating the whole
		/// shape, then refreshes the handle cache.
		/// </summary>
		public void Move(int x, int y)
		{
			if (x != 0 || y != 0)
			{
				using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
						myLayer.LayerGroup.Host.RenderingContext);

					for (int i = 0; i < myControlPoints.Length; i++)
					{
						myControlPoints[i].SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoints[i].GetDateTime()) + x),
							context.YToValue((int) context.ValueToY(myDragControlPoints[i].GetValue()) + y));
					}

					RecalculatePoints(context);
					myLayer.LayerGroup.Invalidate();
				}
			}
		}

		#endregion

		public int Count{ get { return myControlPoints.Length; }}
		public bool IsMoving{ get { return myMoving; }}

		#region ObjectWithAPropertiesDialogResult ShowPropertiesDialog()
		
		public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(System.Windows.Forms.IWin32Window parent,
			ObjectWithAPropertiesDialogArgument argument)
		{
			return null;
		}

		#endregion

		#region void SetStartPosition()

		/// <summary>
		/// Sets only point 0 from a pixel position; the handle cache waits for SetEndPosition.
		/// </summary>
		public void SetStartPosition(Point startposition)
		{
			Param.NotNull(myLayer);

			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
					myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[0].SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
			}
		}
		
		#endregion

		#region void SetEndPosition()
		
		/// <summary>
		/// Sets point 1 and then caches the eight handle positions for the finished rectangle.
		/// </summary>
		public void SetEndPosition(Point endposition)
		{
			Param.NotNull(myLayer);

			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g,
					myLayer.LayerGroup.Host.RenderingContext);
				myControlPoints[1].SetTo(context.XTODateTime(endposition.X), context.YToValue(endposition.Y));
				RecalculatePoints(context);
			}
		}
		
		#endregion

		#region bool StillDrawing

		public bool StillDrawing
		{
			get { return myStillDrawing; }

			set { myStillDrawing = value; }
		}

		#endregion


		public void SetStartSelection()
		{
			myLayer.LayerGroup.SelectionManager.SelectedObject = myEllipse;
		}

		#region RectangleF GetData()

		/// <summary>
		/// Converts both corners with DateTimeToXMid and ValueToY. Returns
		/// InvalidRectangleF.Instance only when both dates lie on the same side outside the visible
		/// span, so an ellipse straddling the view is still drawn. Width and height may be
		/// negative: point 0 at x 100 and point 1 at x 60 give width -40.
		/// </summary>
		RectangleF RectVisualObjectDataSource.GetData(VisualObject vobj, LayerRenderingContext context)
		{
			ControlPoint cp1 = GetPoint(0);
			ControlPoint cp2 = GetPoint(1);

			DateTime d1 = cp1.GetDateTime();
			DateTime d2 = cp2.GetDateTime();

			if ((d1 < context.FirstVisibleTime && d2 < context.FirstVisibleTime) ||
			    (d1 > context.LastVisibleTime && d2 > context.LastVisibleTime))
			{
				return InvalidRectangleF.Instance;
			}

			float x = context.DateTimeToXMid(d1);
			float y1 = context.ValueToY(cp1.GetValue());
			float x2 = context.DateTimeToXMid(d2);
			float y2 = context.ValueToY(cp2.GetValue());

			return new RectangleF(x, y1, x2 - x, y2 - y1);
		}


		#endregion

		#region private methods

		/// <summary>
		/// Gives each slot its own AnchorPoint, so every constructor starts with two distinct,
		/// non-null points.
		/// </summary>
		private void InitInstance()
		{
			for (int i = 0; i < myControlPoints.Length; i++)
			{
				myControlPoints[i] = new AnchorPoint(true);
			}
		}

		private void RecalculatePoints(LayerGroup layerGroup)
		{
			using (Graphics g = layerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext renderingContext = myLayer.GetLayerRenderingContext(g, layerGroup.Host.RenderingContext);
				RecalculatePoints(renderingContext);
			}
		}

		/// <summary>
		/// Handles 0 and 1 are the corners, 3 and 6 the other two corners, 2 and 5 the midpoints of
		/// point 0's and point 1's columns, and 7 and 4 the midpoints of point 0's and point 1's
		/// rows; MovePoint depends on this numbering. Example: corners (10, 20) and (50, 60) put
		/// handle 4 at (30, 60).
		/// </summary>
		private void RecalculatePoints(LayerRenderingContext context)
		{
			float x0 = context.DateTimeToXMid(myControlPoints[0].GetDateTime());
			float y0 = context.ValueToY(myControlPoints[0].GetValue());
			float x1 = context.DateTimeToXMid(myControlPoints[1].GetDateTime());
			float y1 = context.ValueToY(myControlPoints[1].GetValue());
			float w = x1 - x0;
			float h = y1 - y0;

			myLeftPos[0] = x0;
			myLeftPos[1] = x1;
			myLeftPos[2] = x0;
			myLeftPos[3] = x0;
			myLeftPos[4] = x0 + w/2;
			myLeftPos[5] = x1;
			myLeftPos[6] = x1;
			myLeftPos[7] = x0 + w/2;

			myTopPos[0] = y0;
			myTopPos[1] = y1;
			myTopPos[2] = y0 + h/2;
			myTopPos[3] = y1;

			myTopPos[4] = y1;
			myTopPos[5] = y0 + h/2;
			myTopPos[6] = y0;
			myTopPos[7] = y0;
		}

		#endregion

		public EllipseItem Ellipse
		{
			get { return myEllipse; }
		}

		#region void GetDomSubObjects()

		public void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("Ellipse", myEllipse);
		}

		#endregion
	}

	#region class EllipseItem

	/// <summary>
	/// Holds color and selection state and reads its rectangle from the data source on every draw
	/// and hit test; the only geometry it stores is the handle pixels computed while drawing.
	/// </summary>
	[Serializable]
	public class EllipseItem : VisualObject, Colored, WithControlPoints
	{
		private ColoredChanged myColoredChanged;
		private Color myColor;

		private bool mySelected;
		/// <summary>
		/// Set by the owning EllipseObject on selection; unlike mySelected, which Draw takes from
		/// the paint mode, it also enables the drawn handles.
		/// </summary>
		private bool myForceSelected;
		/// <summary>
		/// Nothing in this class sets myVisibleBorder, so the border shows only while selected;
		/// myFillInterior likewise keeps its initial true.
		/// </summary>
		private bool myVisibleBorder;
		private bool myFillInterior = true;

		/// <summary>
		/// Handle pixels filled by FillPointPositions during Draw, kept apart from the owner's
		/// hit-test cache.
		/// </summary>
		private readonly float[] myLeftPos = new float[8];
		private readonly float[] myTopPos = new float[8];

		private LayerObject myOwner;

		private Layer myLayer;

		private readonly RectVisualObjectDataSource myDataSource;

		public EllipseItem(LayerObject owner, Color color, RectVisualObjectDataSource dataSource)
		{
			myOwner = owner;
			myColor = color;
			myDataSource = dataSource;
		}

		#region ctors

		public EllipseItem(EllipseItem other)
		{}

		#endregion


		#region Color Color

		public Color Color
		{
			get { return myColor; }
			set
			{
				// Notifies only on a real change: the layer is told its data changed if connected,
				// then ColoredChanged subscribers receive the new color.
				if (myColor != value)
				{
					myColor = value;
					if (myLayer != null)
					{
						myLayer.OnDataChanged();
					}
					if (myColoredChanged != null)
					{
						myColoredChanged.Invoke(this, value);
					}
				}
			}
		}

		#endregion

		#region bool IsColored

		public bool IsColored
		{
			get { return true; }
		}

		#endregion

		public event ColoredChanged ColoredChanged
		{
			add { myColoredChanged = (ColoredChanged) Delegate.Combine(myColoredChanged, value); }
			remove { myColoredChanged = (ColoredChanged) Delegate.Remove(myColoredChanged, value); }
		}

		#region bool IsHitAt()

		/// <summary>
		/// If the item was last painted as Selected, a hit on any of the owner's handles counts
		/// first. Otherwise the ellipse is grown by half HighlightSize on each side, the width of
		/// the highlight band drawn around it, and the point hits if it is inside or on the
		/// outline.
		/// </summary>
		public bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			bool result = false;
			ControlPoints cp = myOwner as ControlPoints;

			if (mySelected && cp.IsAnyHit(x, y) > -1)
			{
				return true;
			}

			using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
			{
				RectangleF rect = myDataSource.GetData(this, context);
				rect.Inflate(DrawingTweaks.HighlightSize/2, DrawingTweaks.HighlightSize/2);
				gp.AddEllipse(rect);
				result = gp.IsVisible(x, y, g) || gp.IsOutlineVisible(x, y, Pens.Black, g);
			}

			return result;
		}

		#endregion

		public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
		{
			top = 0f;
			bottom = 0f;
		}

		#region void OnDisconnected()

		public void OnDisconnected()
		{
			myLayer = null;
		}

		#endregion

		#region DoubleRange GetVisibleDataRange()

		/// <summary>
		/// NaN bounds: the ellipse reports no data range of its own.
		/// </summary>
		public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
		{
			return new DoubleRange(double.NaN, double.NaN);
		}

		#endregion

		#region void OnConnected()
		
		public void OnConnected(Layer layer)
		{
			myLayer = layer;
		}
		
		#endregion

		#region void Draw()
		
		public void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			// rect keeps the signed size for the handle positions, while frect flips negative
			// width or height into a positive box: X 100 with width -40 becomes X 60 with width
			// 40.
			RectangleF rect = myDataSource.GetData(this, context);
			RectangleF frect = new RectangleF(Math.Min(rect.X, rect.X + rect.Width),
				Math.Min(rect.Y, rect.Y + rect.Height), Math.Abs(rect.Width), Math.Abs(rect.Height));
			// Forced black-and-white paints in black and skips the translucent highlight and the
			// handles.
			bool isbw = context.RenderingContext.IsForcedBW;

			using (Pen darkPen = new Pen(isbw ? Color.Black : myColor))
			{
				// mySelected is recorded here from the paint mode and later read by IsHitAt; other
				// modes leave it unchanged.
				switch (mode)
				{
					case VisualObjectPaintMode.Normal:
						mySelected = false;
						darkPen.Width = 1;
						break;

					case VisualObjectPaintMode.Selected:
						mySelected = true;
						darkPen.Width = focused ? 2 : 1;
						break;
				}

				if (!isbw)
				{
					if (focused)
					{
						if (mySelected || myForceSelected)
						{
							// Highlight ring: a HighlightSize-wide pen in the selection color at
							// alpha 150 of 255, drawn before the fill so the fill covers its inner
							// half.
							using (Brush semiWhite = new SolidBrush(Color.FromArgb(150, context.SelectedObjectHighlightColor)))
							using (Pen p = new Pen(semiWhite, DrawingTweaks.HighlightSize))
							{
								g.DrawEllipse(p, frect);
							}
						}
					}
				}

				if (myFillInterior)
				{
					using (Brush b = new SolidBrush(isbw ? Color.Black : myColor))
					{
						g.FillEllipse(b, frect);
					}
				}

				// The outline is drawn only in the focused view.
				if (focused)
				{
					if (myVisibleBorder || mySelected || myForceSelected)
					{
						g.DrawEllipse(darkPen, frect);
					}
				}
			}

			// Handle circles are 8 pixels across, centered on each position.
			const float pointSize = 4;

			if (!isbw && focused)
			{
				if (myForceSelected)
				{
					using (Brush semiWhite = new SolidBrush(Color.FromArgb(170, Color.White)))
					{
						FillPointPositions(rect);
						for (int i = 0; i < myLeftPos.Length; i++)
						{
							g.FillEllipse(semiWhite, myLeftPos[i] - pointSize, myTopPos[i] - pointSize, pointSize*2, pointSize*2);
							g.DrawEllipse(Pens.Black, myLeftPos[i] - pointSize, myTopPos[i] - pointSize, pointSize*2, pointSize*2);
						}
					}
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Index 0 is the rect origin, point 0's pixel; indices run along the origin's row to the
		/// far corner (2), down the far side (3, 4), back along the far row (5, 6) and up to the
		/// middle of the origin's side (7).
		/// </summary>
		private void FillPointPositions(RectangleF data)
		{
			myLeftPos[0] = data.Left;
			myLeftPos[1] = data.Left + data.Width/2;
			myLeftPos[2] = data.Left + data.Width;
			myLeftPos[3] = data.Left + data.Width;
			myLeftPos[4] = data.Left + data.Width;
			myLeftPos[5] = data.Left + data.Width/2;
			myLeftPos[6] = data.Left;
			myLeftPos[7] = data.Left;

			myTopPos[0] = data.Top;
			myTopPos[1] = data.Top;
			myTopPos[2] = data.Top;
			myTopPos[3] = data.Top + data.Height/2;
			myTopPos[4] = data.Top + data.Height;
			myTopPos[5] = data.Top + data.Height;
			myTopPos[6] = data.Top + data.Height;
			myTopPos[7] = data.Top + data.Height/2;
		}

		public LayerObject Owner
		{
			get { return myOwner; }
		}

		#region ControlPoints ControlPoints

		/// <summary>
		/// Null when the owner does not implement ControlPoints.
		/// </summary>
		public ControlPoints ControlPoints
		{
			get { return Owner as ControlPoints; }
		}

		#endregion

		public void Dispose()
		{}

		#region bool ForceSelected

		public bool ForceSelected
		{
			get { return myForceSelected; }
			set { myForceSelected = value; }
		}

		#endregion
	}

	#endregion
}
