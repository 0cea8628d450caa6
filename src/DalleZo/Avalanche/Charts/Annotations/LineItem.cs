using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Drawable straight line of an annotation object (trend line, fan line, retracement level...).
	/// Its end points come from the data source on every draw and hit test; the line may be
	/// extended beyond them, turned by an offset angle and labelled with the texts of the data.
	/// </summary>
	[Serializable]
	public class LineItem : VisualObject, IDisposable, DomObject, Colored, WithControlPoints
	{
		/// <summary>
		/// The widest line a user can set.
		/// </summary>
		public static readonly int MaxLineWidth = 25;

		private const float DotWidth = 4;

		private ColoredChanged myColoredChanged;
		private Color myColor;
		private int myWidth = 1;
		private DashStyle myDashStyle = DashStyle.Solid;
		private Layer myLayer;
		private readonly LayerObject myOwner;
		private readonly LineVisualObjectDataSource myDataSource;
		private bool mySelected;
		private bool myForceSelected;
		private bool myDrawPointsOnly;
		private bool myEnableDrawing = true;
		private bool myVisibleText;
		private bool myDisplayEndPointPrices;
		private double myOffsetAngle;
		private LineExtension myExtension = LineExtension.None;

		public LineItem(LayerObject owner, Color color, LineVisualObjectDataSource dataSource)
		{
			Param.NotNull(dataSource);
			myOwner = owner;
			myColor = color;
			myDataSource = dataSource;
		}

		#region Colored Members

		public Color Color
		{
			get { return myColor; }
			set
			{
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

		#endregion

		#region Properties

		public LayerObject Owner
		{
			get { return myOwner; }
		}

		public ControlPoints ControlPoints
		{
			get { return myOwner as ControlPoints; }
		}

		/// <summary>
		/// Set by the last Draw: whether the line was drawn selected.
		/// </summary>
		public bool Selected
		{
			get { return mySelected; }
			set { mySelected = value; }
		}

		/// <summary>
		/// Draws the line highlighted although it is not the selected object itself.
		/// </summary>
		public bool ForceSelected
		{
			get { return myForceSelected; }
			set { myForceSelected = value; }
		}

		/// <summary>
		/// Widths of 0 or less, or above MaxLineWidth, are ignored.
		/// </summary>
		public int Width
		{
			get { return myWidth; }
			set
			{
				if (myWidth != value && value > 0 && value <= MaxLineWidth)
				{
					myWidth = value;
				}
			}
		}

		public DashStyle DashStyle
		{
			get { return myDashStyle; }
			set { myDashStyle = value; }
		}

		/// <summary>
		/// Angle in degrees by whose tangent the rise of the line is multiplied; 0 leaves the line
		/// as the data gives it, 45 does too.
		/// </summary>
		public double OffsetAngle
		{
			get { return myOffsetAngle; }
			set { myOffsetAngle = value; }
		}

		/// <summary>
		/// Only the control points are drawn, not the line.
		/// </summary>
		public bool DrawPointsOnly
		{
			get { return myDrawPointsOnly; }
			set { myDrawPointsOnly = value; }
		}

		/// <summary>
		/// A line that is not enabled draws nothing and is never hit.
		/// </summary>
		public bool EnableDrawing
		{
			get { return myEnableDrawing; }
			set { myEnableDrawing = value; }
		}

		/// <summary>
		/// Draws the line text of the data beside the line.
		/// </summary>
		public bool VisibleText
		{
			get { return myVisibleText; }
			set { myVisibleText = value; }
		}

		/// <summary>
		/// Draws the point texts of the data (the prices) at the end points.
		/// </summary>
		public bool DisplayEndPointPrices
		{
			get { return myDisplayEndPointPrices; }
			set { myDisplayEndPointPrices = value; }
		}

		/// <summary>
		/// How far beyond its end points the line is drawn.
		/// </summary>
		public LineExtension Extension
		{
			get { return myExtension; }
			set { myExtension = value; }
		}

		public void ExtendForever(LineExtension extension)
		{
			Extension = extension;
		}

		#endregion

		#region VisualObject Members

		public void OnConnected(Layer layer)
		{
			myLayer = layer;
		}

		public void OnDisconnected()
		{
			myLayer = null;
		}

		public void Dispose()
		{
		}

		public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
		{
			// Annotations do not take part in autoscaling.
			return new DoubleRange(double.NaN, double.NaN);
		}

		public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
		{
			top = 0;
			bottom = 0;
		}

		public bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
		{
			if (!myEnableDrawing)
			{
				return false;
			}
			LineVisualObjectData data = myDataSource.GetData(this, context);
			if (!data.IsVisible)
			{
				return false;
			}

			// While selected, a hit on any control point counts, even away from the line.
			if (mySelected)
			{
				ControlPoints points = ControlPoints;
				if (points != null && points.IsAnyHit(x, y) > -1)
				{
					return true;
				}
			}
			if (myDrawPointsOnly)
			{
				return false;
			}

			PointF p1, p2;
			GetEndPoints(data, out p1, out p2);
			PointF a, b;
			GetExtendedSegment(p1, p2, context.ClientSize, out a, out b);

			float tolerance = myWidth;
			if (p1.X == p2.X || p1.Y == p2.Y)
			{
				tolerance += (p1.X == p2.X) ? DrawingTweaks.HitTestingToleranceX : DrawingTweaks.HitTestingToleranceY;
			}
			else
			{
				// The tolerance moves from the vertical one to the horizontal one as the line gets steeper.
				float slope = Math.Abs((p2.Y - p1.Y) / (p2.X - p1.X));
				tolerance += (slope * DrawingTweaks.HitTestingToleranceX + DrawingTweaks.HitTestingToleranceY)
					/ (float)Math.Sqrt(1 + slope * slope);
			}

			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddLine(a, b);
				using (Pen pen = new Pen(Color.Black, tolerance))
				{
					return path.IsOutlineVisible(x, y, pen, g);
				}
			}
		}

		public void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
		{
			if (!myEnableDrawing)
			{
				return;
			}
			LineVisualObjectData data = myDataSource.GetData(this, context);
			if (!data.IsVisible)
			{
				return;
			}

			mySelected = mode != VisualObjectPaintMode.Normal;
			bool bw = context.RenderingContext.IsForcedBW;
			Color color = bw ? Color.Black : myColor;

			PointF p1, p2;
			GetEndPoints(data, out p1, out p2);

			if (!myDrawPointsOnly)
			{
				PointF a, b;
				GetExtendedSegment(p1, p2, context.ClientSize, out a, out b);

				if (!bw && focused && (mySelected || myForceSelected) && myLayer != null)
				{
					using (Brush brush = new SolidBrush(Color.FromArgb(150, myLayer.ChartColors.SelectedObjectHighlight)))
					{
						int highlightWidth = myWidth >= DrawingTweaks.HighlightSize / 2
							? myWidth + (DrawingTweaks.HighlightSize - 1) * 3 / 2
							: DrawingTweaks.HighlightSize;
						using (Pen highlightPen = new Pen(brush, highlightWidth))
						{
							g.DrawLine(highlightPen, a, b);
						}
					}
				}

				using (Pen pen = new Pen(color, (mySelected && focused) ? myWidth + 1 : myWidth))
				{
					pen.DashStyle = myDashStyle;
					g.DrawLine(pen, a, b);
				}
			}

			Font font = myLayer != null && myLayer.LayerGroup != null ? myLayer.LayerGroup.Font : SystemFonts.DefaultFont;
			using (Brush textBrush = new SolidBrush(color))
			{
				if (myDisplayEndPointPrices)
				{
					if (data.PointText1.Length != 0)
						g.DrawString(data.PointText1, font, textBrush, p1.X + 2, p1.Y - font.Height);
					if (data.PointText2.Length != 0)
						g.DrawString(data.PointText2, font, textBrush, p2.X + 2, p2.Y - font.Height);
				}
				if (myVisibleText && data.LineText.Length != 0)
				{
					g.DrawString(data.LineText, font, textBrush, Math.Max(p1.X, p2.X) + 2, (p1.X >= p2.X ? p1.Y : p2.Y) - font.Height);
				}
			}

			// The control points show while the line is highlighted, or when only they are drawn.
			if (!bw && focused && (myForceSelected || myDrawPointsOnly || mySelected))
			{
				using (Brush brush = new SolidBrush(Color.FromArgb(170, Color.White)))
				{
					if (data.DrawControlPoint1)
					{
						g.FillEllipse(brush, p1.X - DotWidth, p1.Y - DotWidth, DotWidth * 2, DotWidth * 2);
						g.DrawEllipse(Pens.Black, p1.X - DotWidth, p1.Y - DotWidth, DotWidth * 2, DotWidth * 2);
					}
					if (data.DrawControlPoint2)
					{
						g.FillEllipse(brush, data.X2F - DotWidth, data.Y2F - DotWidth, DotWidth * 2, DotWidth * 2);
						g.DrawEllipse(Pens.Black, data.X2F - DotWidth, data.Y2F - DotWidth, DotWidth * 2, DotWidth * 2);
					}
				}
			}
		}

		#endregion

		#region Values along the line

		/// <summary>
		/// The value of the line at time t, as drawn; NaN where the line does not reach or when it
		/// is not on a chart. text stays null: the value is always numeric.
		/// </summary>
		public double GetValueInside(DateTime t, out Color color, out string text)
		{
			color = myColor;
			text = null;
			if (myLayer == null || myLayer.LayerGroup == null)
			{
				return double.NaN;
			}
			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				LineVisualObjectData data = myDataSource.GetData(this, context);
				if (!data.IsVisible)
				{
					return double.NaN;
				}
				PointF p1, p2;
				GetEndPoints(data, out p1, out p2);
				return ValueAt(context, context.DateTimeToX(t), p1, p2);
			}
		}

		/// <summary>
		/// The value at time t of the line through the two given points, drawn with this line's
		/// extension; NaN where it does not reach or when it is not on a chart.
		/// </summary>
		public double GetValueInside(DateTime t, out Color color, double value1, DateTime time1, double value2, DateTime time2)
		{
			color = myColor;
			if (myLayer == null || myLayer.LayerGroup == null)
			{
				return double.NaN;
			}
			using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
			{
				LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
				PointF p1 = new PointF(context.DateTimeToX(time1), context.ValueToY(value1));
				PointF p2 = new PointF(context.DateTimeToX(time2), context.ValueToY(value2));
				return ValueAt(context, context.DateTimeToX(t), p1, p2);
			}
		}

		private double ValueAt(LayerRenderingContext context, float x, PointF p1, PointF p2)
		{
			if (p1.X == p2.X)
			{
				return x == p1.X ? context.YToValue(p1.Y) : double.NaN;
			}
			double s = (x - p1.X) / (p2.X - p1.X);
			double minS, maxS;
			GetParameterRange(p1, p2, out minS, out maxS);
			if (s < minS || s > maxS)
			{
				return double.NaN;
			}
			return context.YToValue((float)(p1.Y + s * (p2.Y - p1.Y)));
		}

		#endregion

		#region Geometry

		/// <summary>
		/// The end points of the data, the second turned by the offset angle.
		/// </summary>
		private void GetEndPoints(LineVisualObjectData data, out PointF p1, out PointF p2)
		{
			p1 = new PointF(data.X1F, data.Y1F);
			float y2 = data.Y2F;
			if (myOffsetAngle != 0)
			{
				y2 = data.Y1F + (float)((data.Y2F - data.Y1F) * Math.Tan(myOffsetAngle * Math.PI / 180));
			}
			p2 = new PointF(data.X2F, y2);
		}

		/// <summary>
		/// The part of the line p1 + s (p2 - p1) that is drawn: s from 0 to 1, widened to minus or
		/// plus infinity on the extended sides.
		/// </summary>
		private void GetParameterRange(PointF p1, PointF p2, out double minS, out double maxS)
		{
			minS = 0;
			maxS = 1;
			float dx = p2.X - p1.X;
			switch (myExtension)
			{
				case LineExtension.ThroughPoint2:
					maxS = double.PositiveInfinity;
					break;
				case LineExtension.ThroughPoint1:
					minS = double.NegativeInfinity;
					break;
				case LineExtension.Both:
					minS = double.NegativeInfinity;
					maxS = double.PositiveInfinity;
					break;
				case LineExtension.IntoFuture:
					if (dx > 0) maxS = double.PositiveInfinity;
					else if (dx < 0) minS = double.NegativeInfinity;
					break;
				case LineExtension.IntoPast:
					if (dx > 0) minS = double.NegativeInfinity;
					else if (dx < 0) maxS = double.PositiveInfinity;
					break;
			}
		}

		/// <summary>
		/// The segment to draw: the extended sides end well outside the client area.
		/// </summary>
		private void GetExtendedSegment(PointF p1, PointF p2, Size clientSize, out PointF a, out PointF b)
		{
			double minS, maxS;
			GetParameterRange(p1, p2, out minS, out maxS);
			float dx = p2.X - p1.X;
			float dy = p2.Y - p1.Y;
			double reach = 2.0 * (clientSize.Width + clientSize.Height + Math.Abs(p1.X) + Math.Abs(p1.Y))
				/ Math.Max(1.0, Math.Max(Math.Abs(dx), Math.Abs(dy)));
			if (double.IsInfinity(minS)) minS = -reach;
			if (double.IsInfinity(maxS)) maxS = 1 + reach;
			a = new PointF((float)(p1.X + minS * dx), (float)(p1.Y + minS * dy));
			b = new PointF((float)(p1.X + maxS * dx), (float)(p1.Y + maxS * dy));
		}

		#endregion
	}
}
