/*
 * Draws an annotation arc, half of an ellipse, on a chart layer, tests mouse hits against it and
 * reports its value at a given time. The geometry comes from the data source passed at
 * construction and is fetched again on each call with the current rendering context, so the item
 * itself keeps only color, width and selection state. OnConnected stores the layer that color
 * changes notify and that GetValueInside reads its rendering context from.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class ArcItem : VisualObject, IDisposable, DomObject, Colored, WithControlPoints
	{
		private ColoredChanged myColoredChanged;
		private Color myColor;
		/// <summary>
		/// Base line width in pixels; a focused arc in SelectedTools mode is drawn one pixel wider.
		/// </summary>
		private int myWidth = 1;
		private Layer myLayer;
		private LayerObject myOwner;
		private bool mySelected;
		private bool myForceSelected;
		private ArcVisualObjectDataSource myDataSource;

		public ArcItem(LayerObject owner, Color color, ArcVisualObjectDataSource dataSource)
		{
			myOwner = owner;
			myColor = color;
			myDataSource = dataSource;
		}

		public Color Color
		{
			get { return myColor; }
			set
			{
				// Only a real change notifies anyone: first the layer, so it can react to the new
				// data, then the ColoredChanged subscribers.
				if (myColor != value)
				{
					myColor = value;

					if (myLayer != null)
					{
						myLayer.OnDataChanged();
					}

					if (myColoredChanged != null)
					{
						myColoredChanged(this, value);
					}
				}
			}
		}

		public bool IsColored
		{
			get { return true; }
		}

		public event ColoredChanged ColoredChanged
		{
			add { myColoredChanged += value; }
			remove { myColoredChanged -= value; }
		}

		public void Dispose()
		{
		}

		public LayerObject Owner
		{
			get { return myOwner; }
		}

		public ControlPoints ControlPoints
		{
			// Null when the owner does not implement ControlPoints.
			get { return Owner as ControlPoints; }
		}

		public void OnConnected(Layer layer)
		{
			myLayer = layer;
		}

		public void OnDisconnected()
		{
			myLayer = null;
		}

		public bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			bool retVal = false;

			using (GraphicsPath path = new GraphicsPath())
			{
				ArcVisualObjectData arcData = myDataSource.GetArcData(this, context);

				float left = arcData.X1;
				float top = arcData.Y1;
				float width = Math.Abs(arcData.X2 - arcData.X1);
				float height = Math.Abs(arcData.Y2 - arcData.Y1);
				// In GDI+ screen coordinates a start of 0 with a 180-degree sweep traces the lower
				// half of the bounding box, and 180 traces the upper half.
				int startAngle = arcData.DownwardArc ? 0 : 180;

				path.AddArc(left, top, width, height, startAngle, 180);

				// Widening the pen by the hit-testing tolerance lets clicks that land near the
				// thin line still count as hits.
				using (Pen hitTestPen = new Pen(myColor, myWidth + DrawingTweaks.HitTestingToleranceX))
				{
					retVal = path.IsOutlineVisible(x, y, hitTestPen, g);
				}
			}

			return retVal;
		}

		public void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			if (!myEnableDrawing)
				return;

			bool bw = context.RenderingContext.IsForcedBW;

			using (Pen pen = new Pen(bw ? Color.Black : myColor))
			{
				ArcVisualObjectData arcData = myDataSource.GetArcData(this, context);

				float left = arcData.X1;
				// Draw uses absolute extents, as hit-testing does, so a reversed arc is drawn
				// where it is hit.
				float width = Math.Abs(arcData.X2 - arcData.X1);
				float top = arcData.Y1;
				float height = Math.Abs(arcData.Y2 - arcData.Y1);
				int startAngle = arcData.DownwardArc ? 0 : 180;

				// Drawing also records the selection state: Normal clears it and SelectedTools
				// sets it. Other modes leave both the selection and the pen width of 1 unchanged.
				switch (mode)
				{
					case VisualObjectPaintMode.Normal:
						mySelected = false;
						pen.Width = myWidth;
						break;

					case VisualObjectPaintMode.SelectedTools:
						mySelected = true;
						pen.Width = focused ? myWidth + 1 : myWidth;
						break;
				}

				if (!bw)
				{
					if (focused)
					{
						if (mySelected || myForceSelected)
						{
							// The translucent highlight (alpha 150) is drawn before the arc, so
							// the arc stays on top of it. Black-and-white output skips the
							// highlight.
							using (Brush brush = new SolidBrush(Color.FromArgb(150, context.SelectedObjectHighlightColor)))
							using (Pen highlightPen = new Pen(brush, DrawingTweaks.HighlightSize))
							{
								g.DrawArc(highlightPen, left, top, width, height, startAngle, 180);
							}
						}
					}
				}

				g.DrawArc(pen, left, top, width, height, startAngle, 180);
			}
		}

		public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
		{
			top = bottom = 0.0f;
		}

		public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
		{
			return new DoubleRange(double.NaN, double.NaN);
		}

		public bool Selected
		{
			get { return mySelected; }
			set { mySelected = value; }
		}

		public bool ForceSelected
		{
			get { return myForceSelected; }
			set { myForceSelected = value; }
		}

		bool myEnableDrawing = true;

		public bool EnableDrawing
		{
			get { return myEnableDrawing; }
			set { myEnableDrawing = value; }
		}

		/// <summary>
		/// Gets current arc value if time inside arc range
		/// </summary>
		/// <param name="t">Date</param>
		/// <param name="val">Current value</param>
		/// <param name="clr">Color</param>
		internal bool GetValueInside(DateTime t, ref double val, ref Color clr)
		{
			// Reads myLayer, so OnConnected must have run before this is called.
			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext
					(g, myLayer.LayerGroup.Host.RenderingContext);
				ArcVisualObjectData arcData = myDataSource.GetArcData(this, context);

				int xt = context.DateTimeToXMid(t);
				if (xt < arcData.X1 || xt > arcData.X2)
				{
					val = double.NaN;
					return false;
				}

				double vddt = arcData.Value1;
				double vddv = arcData.Value2;

				double x = context.DateTimeToXMid(t);
				// Value1 and Value2 act as the horizontal and vertical radii, so (x0, y0) is the
				// centre of the ellipse.
				double x0 = (double)arcData.X1 + vddt;
				double y0 = (double)arcData.Y1 + vddv;
				DateTime d1 = context.XTODateTime((int)arcData.X1);
				DateTime d2 = context.XTODateTime((int)arcData.X2);

				// The dates are compared in either order, because X1 may map to a later date than
				// X2.
				bool inrange = d1 > d2 ? t >= d2 && t <= d1 : t >= d1 && t <= d2;

				double moveUpDn = arcData.DownwardArc ? 1.0 : -1.0;
				double RR = x - x0;
				// The ellipse is solved for y at x. For example, with X1=100, Y1=200, Value1=50,
				// Value2=20 and x=180, RR=30 and sqrt(2500-900)=40, so a downward arc gives
				// 220+16=236. When x lies beyond the radius, the square root is NaN and the method
				// returns false.
				double yt = y0 + moveUpDn * (vddv / vddt * Math.Sqrt(vddt * vddt - RR * RR));
				val = inrange && !double.IsNaN(yt) ? context.YToValue((int)Math.Round(yt)) : double.NaN;
				clr = myColor;

				return inrange && !double.IsNaN(yt);
			}
		}
	}
}
