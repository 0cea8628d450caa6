/*
 * Draws and hit-tests one straight line annotation owned by a TimeScaleVerticalLineObject, and
 * reads its endpoints from a TimeScaleLineVisualObjectDataSource on every draw and hit test. Draw
 * and IsHitAt both tilt the second endpoint by OffsetAngle, then stretch the segment across the
 * whole client area with GetDots. Draw also refreshes the Selected flag from the paint mode, and
 * IsHitAt reads that flag to accept hits on the owner's control points first. A colour change
 * notifies every layer group of the owner's chart and then raises ColoredChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	[Serializable]
	public class TimeScaleLineItem : Colored, WithControlPoints, DomObject
	{
		/// <summary>
		/// Delegate chain behind the ColoredChanged event; null while no handler is attached.
		/// </summary>
		private ColoredChanged myColorChanged = null;
		public static readonly int MaxLineWidth = 25;
		private int myWidth = 1;
		/// <summary>
		/// When true, Draw skips the line and only paints control point markers, and only while
		/// focused.
		/// </summary>
		private bool myDrawPointsOnly = false;
		/// <summary>
		/// When true, Draw paints only the piece from the clipped start point to the first data
		/// point.
		/// </summary>
		private bool myDrawExtensionOnly = false;
		/// <summary>
		/// Angle in degrees; 0 leaves the second endpoint as the data source reports it.
		/// </summary>
		private double myOffsetAngle = 0.0;
		private Color myColor;
		private DashStyle myDashStyle;
		private TimeScaleVerticalLineObject myOwner = null;
		/// <summary>
		/// Recomputed by each Draw; IsHitAt relies on the value left by the last paint.
		/// </summary>
		private bool mySelected = false;
		private TimeScaleLineVisualObjectDataSource myDataSource;
		private bool myForceSelected = false;

		public TimeScaleLineItem(TimeScaleVerticalLineObject owner, Color color, TimeScaleLineVisualObjectDataSource dataSource)
		{
			Param.NotNull(owner, dataSource);

			myOwner = owner;
			myColor = color;
			myDataSource = dataSource;
		}

		public Color Color
		{
			get	{ return myColor; }
			// Assigning the current colour does nothing. Otherwise all layer groups are told the
			// data changed and the owner's host is invalidated before listeners hear of the new
			// colour.
			set
			{
				if (myColor != value)
				{
					myColor = value;
					if(myOwner != null) 
					{
						foreach (LayerGroup layers in myOwner.ChartContext.LayerGroups) layers.OnDataChanged();
				
						myOwner.Owner.Invalidate();
					}

					if (myColorChanged != null) myColorChanged(this, value);
				}
			}

		}

		#region Colored Members

		public bool IsColored
		{
			get	{ return true; }
		}

		public event ColoredChanged ColoredChanged
		{
			add { myColorChanged = (ColoredChanged)System.Delegate.Combine(myColorChanged, value); }
			remove	{ myColorChanged = (ColoredChanged)System.Delegate.Remove(myColorChanged, value); }
		}

		#endregion

		public void Dispose()	{ }

		/// <summary>
		/// Replaces both endpoints in place with the points where the line through them meets the
		/// client area edges, so the line spans the whole view. Horizontal lines run from x 0 to
		/// size.Width, reversed when x2 &lt;= x1. Vertical lines run from y size.Height to 0,
		/// reversed when y2 &lt;= y1. Two identical points count as horizontal because that test
		/// comes first.
		/// </summary>
		internal void GetDots(ref float x1, ref float x2, ref float y1, ref float y2, Size size)
		{
			float topY = y1, bottomY = y2;
			bool isVertical = x1 == x2;
			bool isHorizontal = y1 == y2;
			
			if (isHorizontal)
			{
				float leftX = 0;
				float rightX = size.Width;
				if (x2 <= x1)
				{
					rightX = 0;
					leftX = size.Width;
				}
				x1 = leftX;
				x2 = rightX;
			}
			else if (isVertical)
			{
				topY = size.Height;
				bottomY = 0;
				if (y2 <= y1)
				{
					topY = 0;
					bottomY = size.Height;
				}
				y1 = topY;
				y2 = bottomY;
			}
			else
			{
				// Slope of the segment; both axes differ in this branch, so the division is
				// defined. Example: (10,20)-(30,60) in a 200x100 area gives a slope of 2, so the
				// new ends are x 10+round(80/2)=50 at y 100 and x 10+round(-20/2)=0 at y 0.
				double angle = (double)(y2 - y1) / (double)(x2 - x1);

				topY = size.Height;
				bottomY = 0;
				if (y2 <= y1)
				{
					topY = 0;
					bottomY = size.Height;
				}

				// Each x is found by solving the line equation for the target y, measured from the
				// first point.
				float topX = (float)Math.Round((topY - y1) / angle, 0);
				float bottomX = (float)Math.Round((bottomY - y1) / angle, 0);
				x2 = x1 + bottomX;
				x1 = x1 + topX;
				y1 = topY;
				y2 = bottomY;
			}
		}

		#region VisualObject Members

		/// <summary>
		/// Tests a pixel against the stretched line, stroked with a pen as wide as the line width
		/// plus a slope-dependent tolerance. A line the data source reports as invisible is never
		/// hit.
		/// </summary>
		public bool IsHitAt(int x, int y, Graphics g, LayerGroupRenderingContext context)
		{
			LineVisualObjectData d = myDataSource.GetData(this, context);
			if (!d.IsVisible) return false;
			float x1 = d.X1F;
			float x2 = d.X2F;
			float y1 = d.Y1F;
			float y2 = d.Y2F;
			
			
			// Tilts the second endpoint: its y offset is divided by the tangent of the angle. At
			// 45 degrees it stays unchanged; at 60 degrees it shrinks to about 0.577 of its
			// length.
			if(myOffsetAngle != 0) y2 = y1 + (float)((y2 - y1)/Math.Tan(myOffsetAngle * Math.PI/180));
			float ax1 = x1;
			float ax2 = x2;
			float ay1 = y1;
			float ay2 = y2;

			// Axis-aligned segments take fixed tolerances instead of the slope formula, which
			// would divide by zero when x1 equals x2.
			bool isWrongPosition = (x1 == x2 || y1 == y2);


			float hitX = 0;
			float hitY = 0;

			GetDots(ref ax1, ref ax2, ref ay1, ref ay2, context.ClientSize);

			// While the line is selected, a hit on one of the owner's control points counts before
			// the line itself is tested.
			if (mySelected)
			{
				ControlPoints t = myOwner;

				if (t != null)
					if (t.IsAnyHit(x, y) > -1.0) return true;
			}

			hitX = myWidth;

			
			if (!isWrongPosition)
			{
				// Blends the X and Y tolerances by slope and divides by sqrt(1 + slope²). For a
				// slope of 1 this adds (ToleranceX + ToleranceY) / sqrt(2) to the width.
				hitY = (float)(Math.Abs((y2 - y1)/(x2 - x1)));
				hitX += ((float)(hitY*DrawingTweaks.HitTestingToleranceX) + DrawingTweaks.HitTestingToleranceY)
					/(float)Math.Sqrt(1 + hitY*hitY);
			}
			else
			{
				// Vertical lines get the X tolerance and horizontal lines the Y tolerance.
				hitX += (x1 == x2)? DrawingTweaks.HitTestingToleranceX: DrawingTweaks.HitTestingToleranceY;
			}
			
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddLine(ax1, ay1, ax2, ay2);	//paint a line on graph
                        
				using(Pen pen = new Pen(Color.Black, hitX))	//do a bitmap with the line
				{
					return path.IsOutlineVisible(x, y, pen, g);	//would the pixel x,y be outline the bitmap (logical)
				}
			}
		}

		/// <summary>
		/// Returns NaN for both bounds, since the line has no value range of its own.
		/// </summary>
		public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
		{
			return new DoubleRange(double.NaN, double.NaN);
		}

		public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
		{
			top = 0; bottom = 0;
		}

		/// <summary>
		/// Paints the stretched line, an optional translucent highlight behind it and, when
		/// focused, round markers at the unstretched data points. Forced black-and-white rendering
		/// drops the highlight and markers and draws the line in black.
		/// </summary>
		public void Draw(Graphics g, LayerGroupRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			const float dotWidth = 4;
			LineVisualObjectData data = myDataSource.GetData(this, context);
			if (!data.IsVisible) return ;

			float x1 = data.X1F;
			float x2 = data.X2F;
			float y1 = data.Y1F;
			float y2 = data.Y2F;

			float ax1 = x1;
			float ax2 = x2;
			float ay1 = y1;
			float ay2 = y2;
			// Keeps the second endpoint's y from before the offset tilt, so the second marker
			// stays on the data point.
			float by = y2;

			// Selection is only shown in non-Normal paint modes and only while focused.
			mySelected = (mode == VisualObjectPaintMode.Normal)? false: focused;
			bool DrawBW = context.RenderingContext.IsForcedBW;

			if (!myDrawPointsOnly)
			{
				using(Pen pen = new Pen(DrawBW ? Color.Black : this.Color))
				{
					if(myOffsetAngle != 0) y2 = y1 + (float)((y2 - y1)/Math.Tan(myOffsetAngle * Math.PI/180));
					ay2 = y2;
					GetDots(ref ax1, ref ax2, ref ay1, ref ay2, context.ClientSize);
					// A selected line is drawn one pixel wider.
					pen.Width = mySelected? myWidth + 1: myWidth;
					pen.DashStyle = myDashStyle;

					// Shortens the drawn line to the segment from the clipped start to the first
					// data point.
					if (myDrawExtensionOnly)
					{
						ax2 = x1;
						ay2 = y1;
					}

					if (!DrawBW && focused && (this.myForceSelected || mySelected))
					{
						using(Brush brush = new SolidBrush(Color.FromArgb(150, context.SelectedObjectHighlightColor)))
						{
							// Highlight pen width, using integer division. With a HighlightSize of
							// 8, a width of 5 passes 5 >= 4 and gives 5 + 7*3/2 = 15, while a
							// width of 2 gives just 8.
							int hiWidth = myWidth >= DrawingTweaks.HighlightSize/2 ?
								myWidth + (DrawingTweaks.HighlightSize - 1)*3/2 :
								DrawingTweaks.HighlightSize;
							using(Pen hilitePen = new Pen(brush, hiWidth))
							{
								g.DrawLine(hilitePen, ax1, ay1, ax2, ay2);
							}
						}
					}

					g.DrawLine(pen, ax1, ay1, ax2, ay2);
				}
			}

			// Markers appear only when focused and either force-selected or in points-only mode.
			if (!DrawBW && focused && (this.myForceSelected || myDrawPointsOnly))
			{
				using(Brush brush = new SolidBrush(Color.FromArgb(170, Color.White)))
				{
					if (data.DrawControlPoint1)
					{
						// Each marker is an 8-pixel circle centred on the point, filled white at
						// alpha 170 and outlined in black.
						g.FillEllipse(brush, x1 - dotWidth, y1 - dotWidth, dotWidth * 2, dotWidth * 2);
						g.DrawEllipse(Pens.Black, x1 - dotWidth, y1 - dotWidth, dotWidth * 2, dotWidth * 2);
					}

					if (data.DrawControlPoint2)
					{
						g.FillEllipse(brush, x2 - dotWidth, by - dotWidth, dotWidth * 2, dotWidth * 2);
						g.DrawEllipse(Pens.Black, x2 - dotWidth, by - dotWidth, dotWidth * 2, dotWidth * 2);
					}

				}
			}
		}

		#endregion

		public TimeScaleVerticalLineObject Owner { get { return myOwner; } }

		#region ControlPointOwner Members

		public ControlPoints ControlPoints {
			get { return Owner; }
		}

		#endregion

		/// <summary>
		/// Only marks every layer group's data as changed; unlike the Color setter, it does not
		/// invalidate the host.
		/// </summary>
		public void Redraw()
		{
			if (myOwner != null) 
				foreach (LayerGroup layers in myOwner.ChartContext.LayerGroups) layers.OnDataChanged();
		}
		
		/// <summary>
		/// Draw overwrites this on every paint.
		/// </summary>
		public bool Selected { get { return mySelected; } set { mySelected = value; } }

		public bool ForceSelected { get { return myForceSelected; } set { myForceSelected = value; } }

		public int Width
		{
			get { return myWidth; }
			set 
			{ 
				// Values of zero or less, values above LineItem.MaxLineWidth, and the current
				// width are all ignored without notice.
				if (myWidth != value && value > 0 && value <= LineItem.MaxLineWidth)
				{
					myWidth = value;
				}
			}
		}

		/// <summary>
		/// Degrees; Draw and IsHitAt apply it through the tangent.
		/// </summary>
		public double OffsetAngle { get { return myOffsetAngle; } set { myOffsetAngle = value; } }

		public bool DrawExtensionOnly { get { return this.myDrawExtensionOnly; } set { this.myDrawExtensionOnly=value; } }

		public bool DrawPointsOnly { get { return this.myDrawPointsOnly; } set { this.myDrawPointsOnly=value; } }

		public TimeScaleLineVisualObjectDataSource DataSource { get { return myDataSource; } }

		public DashStyle DashStyle { get { return myDashStyle; } set { myDashStyle = value; } }
	}

	
}
