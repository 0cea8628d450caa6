/*
 * Implements a chart drawing tool for straight lines through two points, and a subclass for rays
 * that extend to the right. One instance acts as the active tool: its mouse handlers create a
 * separate inactive line object once the pointer has moved past the system drag threshold, and
 * they stretch its end point as the mouse moves. The placed line keeps its endpoints both as chart
 * values and as pixels. It paints itself, optionally extended to the plot edges, and hit-tests,
 * drags, serializes and edits itself through a property dialog. Static fields hold the defaults
 * that each new instance copies.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.OptionSource
{
	public class TwoPointLine : ChartToolBase, IVisualObject, IChartDnDParent, IChartToolWithPropertyDialog, DomObjectContainer
	{
		/// <summary>
		/// Radius in pixels of the endpoint handles, used both for drawing them and for hit-testing
		/// them.
		/// </summary>
		protected const int ControlPointRadius = 4;

		protected Point myStartPoint = Point.Empty;
		protected Point myEndPoint = Point.Empty;
		protected PointData myStartValue = PointData.Empty;
		protected PointData myEndValue = PointData.Empty;
		/// <summary>
		/// The line being created by this tool instance during a left-button drag; null when no
		/// creation drag is in progress.
		/// </summary>
		protected TwoPointLine myNewLine = null;
		protected ETwoPointLineExtendType myExtendType;
		protected Color myColor = Color.Red;
		protected DashStyle myStyle;
		protected bool myDisplayValues = true;
		
		/// <summary>
		/// Per-class defaults copied into every new instance by the constructor and overwritten by
		/// StoreDefaultValues when the dialog's change-default box is checked.
		/// </summary>
		protected static Color ourColor = Color.Red;
		protected static bool ourDisplayValues = true;
		protected static DashStyle ourStyle = DashStyle.Solid;
		protected static ETwoPointLineExtendType ourExtendType = ETwoPointLineExtendType.None;

		/// <summary>
		/// Pixel position of the last left-button press; Point.Empty means no press is pending.
		/// </summary>
		protected Point myStartDnDPoint = Point.Empty;

		/// <summary>
		/// Which part of the line the current drag moves, chosen in StartDrag and reset in EndDrag.
		/// </summary>
		private ETwoPointLineDragAnchor myDragAnchor;
		private Point myPreviousDnDPoint = Point.Empty;

		public TwoPointLine(IChartContext chartContext, VoidFunction cancelThisTool) : base(chartContext, cancelThisTool)
		{
			myColor = TwoPointLine.ourColor;
			myDisplayValues = TwoPointLine.ourDisplayValues;
			myExtendType = TwoPointLine.ourExtendType;
			myStyle = TwoPointLine.ourStyle;

			myToolName = "Line";
		}
		
		/// <summary>
		/// True when the pixel point lies within ControlPointRadius of the given value projected to
		/// pixels; a NaN center never matches.
		/// </summary>
		private bool IsPointInsideCircle(PointData centerValue, Point point)
		{
			if (PointData.IsNaN(centerValue))
			{
				return false;
			}

			Point center = myChartContext.Measures.ValueToPoint(centerValue);

			return (Math.Sqrt(Math.Pow(center.X - point.X, 2) + Math.Pow(center.Y - point.Y, 2)) <= TwoPointLine.ControlPointRadius);
		}

		#region IChartTool Membres

		/// <summary>
		/// While the selection tool is active, the cross cursor is shown during an endpoint drag or
		/// when hovering over either endpoint handle; any other active tool gets a cross anywhere
		/// over the plot area.
		/// </summary>
		public override Cursor GetCursor(object target, MouseEventArgs e)
		{
			if (target is ChartPlotArea)
			{
				if (myChartContext.ActiveTool is SelectionTool)
				{
					if (myDragAnchor == ETwoPointLineDragAnchor.StartPoint || myDragAnchor == ETwoPointLineDragAnchor.EndPoint)
					{
						return Cursors.Cross;
					}

					Point pos = new Point(e.X, e.Y);
					if (IsPointInsideCircle(myStartValue, pos) || IsPointInsideCircle(myEndValue, pos))
					{
						return Cursors.Cross;
					}
					return Cursors.Default;
				}
				return Cursors.Cross;
			}
			return Cursors.Default;
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				myStartDnDPoint = new Point(e.X, e.Y);
			}
		}

		/// <summary>
		/// A right click first discards a line still being created; if none exists it cancels the
		/// tool itself through the callback.
		/// </summary>
		public override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				if (myNewLine != null)
				{
					myChartContext.VisualObjectManager.RemoveVisualObject(myNewLine);
					myNewLine = null;
				}
				else
				{
					if (myCancelThisTool != null)
					{
						myCancelThisTool();
					}
				}
			}
			// Reached with a non-null new line only after a left-button creation drag, because the
			// right-button branch has already cleared it.
			if (myIsToolActive && myNewLine != null)
			{
				myChartContext.SubmitUndo("Add new " + myToolName + " to the chart");
			}
			myNewLine = null;
			myStartDnDPoint = Point.Empty;
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			// Moves with the left button held only count after a press was recorded in
			// OnMouseDown.
			if (myIsToolActive && e.Button == MouseButtons.Left && myStartDnDPoint != Point.Empty)
			{
				if (myNewLine == null)
				{		
					// Creation waits until the pointer has moved at least the system drag size on
					// either axis, so a plain click adds no line.
					if (Math.Abs(myStartDnDPoint.X - e.X) >= SystemInformation.DragSize.Width || Math.Abs(myStartDnDPoint.Y - e.Y) >= SystemInformation.DragSize.Height)
					{
						// Both ends start at the press point; the return makes this move only
						// create the line, and later moves stretch the end point.
						myNewLine = new TwoPointLine(myChartContext, myCancelThisTool);
						myNewLine.SetStartPoint(myStartDnDPoint);
						myNewLine.SetEndPoint(myStartDnDPoint);
						myChartContext.VisualObjectManager.AddVisualObject(myNewLine);
						return;
					}
				}
				if (myNewLine != null)
				{
					myNewLine.SetEndPoint(new Point(e.X, e.Y));
				}
			}
		}

		/// <summary>
		/// Stores the pixel position and derives the chart value from it; the Y pixel is measured
		/// from the top while YToValue takes a distance up from the bottom of the Y axis, hence the
		/// subtraction from its height.
		/// </summary>
		public void SetStartPoint(Point newPos)
		{
			if (myStartPoint != newPos)
			{
				myStartPoint = newPos;
				myStartValue = new PointData(
					myChartContext.Measures.XToValue(myStartPoint.X),
					myChartContext.Measures.YToValue(myChartContext.YAxis.ClientSize.Height - myStartPoint.Y));

				myChartContext.InvalidateContext();
			}
		}

		public void SetEndPoint(Point newPos)
		{
			if (myEndPoint != newPos)
			{
				myEndPoint = newPos;
				myEndValue = new PointData(
					myChartContext.Measures.XToValue(myEndPoint.X),
					myChartContext.Measures.YToValue(myChartContext.YAxis.ClientSize.Height - myEndPoint.Y));

				myChartContext.InvalidateContext();
			}
		}

		/// <summary>
		/// The active tool instance is never drawn; only placed lines with both values defined are
		/// painted.
		/// </summary>
		public override void PlotAreaPaintHook(Graphics g, IChartMeasures measures)
		{
			if (myIsToolActive || PointData.IsNaN(myStartValue) || PointData.IsNaN(myEndValue))
			{
				return;
			}

			// Endpoints are ordered by X so that the Left extension always applies to the smaller
			// X and Right to the larger.
			PointData leftModel = (myStartValue.x <= myEndValue.x) ? myStartValue : myEndValue;
			PointData rightModel = (myStartValue.x <= myEndValue.x) ? myEndValue : myStartValue;
			PointF left; 
			PointF right;

			// A vertical line has no slope, so extension just stretches Y to the values at the two
			// pixel extremes of the Y axis, after ordering the ends by Y.
			if (leftModel.x == rightModel.x)
			{
				if (leftModel.y > rightModel.y)
				{
					PointData temp = leftModel;
					leftModel = rightModel;
					rightModel = temp;
				}
				if (myExtendType == ETwoPointLineExtendType.Left ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					leftModel.y = measures.YToValue(0);
				}
				if (myExtendType == ETwoPointLineExtendType.Right ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					rightModel.y = measures.YToValue(measures.YAxisSize.Height);
				}
			}
			else
			{
				// Implicit line a*x + b*y + c = 0 through both points, so y = -a/b*x - c/b; e.g.
				// (1,1) and (3,5) give a=-4, b=2, c=2, hence y = 2x - 1.
				double a, b, c;
				
				a = leftModel.y - rightModel.y;
				b = rightModel.x - leftModel.x;
				c = leftModel.x * (rightModel.y - leftModel.y) -
					leftModel.y * (rightModel.x - leftModel.x);

				if (myExtendType == ETwoPointLineExtendType.Left ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					double x = measures.XToValue(0);
					leftModel = new PointData(x, - a/b*x - c/b);
				}
				if (myExtendType == ETwoPointLineExtendType.Right ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					// Extension recomputes Y at the chart values of the left edge (pixel 0) and
					// right edge (XAxisRealWidth) of the X axis.
					double x = measures.XToValue(measures.XAxisRealWidth);
					rightModel = new PointData(x, - a/b*x - c/b);
				}
			}

			left = measures.ValueToPointF(leftModel);
			right = measures.ValueToPointF(rightModel);
			// If any projected coordinate is undefined, nothing is drawn.
			if (DalleZo.Avalanche.Value.IsUndefined(left.X) ||
				DalleZo.Avalanche.Value.IsUndefined(left.Y) ||
				DalleZo.Avalanche.Value.IsUndefined(right.X) ||
				DalleZo.Avalanche.Value.IsUndefined(right.Y))
			{
				return;
			}

			// A selected line gets a translucent width-7 highlight underneath, then the line at
			// width 2, then black handles at the stored endpoints rather than the extended ones.
			if (myChartContext.SelectionManager.SelectedObject == this &&
				measures.DrawSelections)
			{
				using (Brush br = new SolidBrush(Color.FromArgb(150, myChartContext.Settings.SelectedObjectHighlightColor)))
				using (Pen p = new Pen(br, 7))
				{
					g.DrawLine(p, left.X, left.Y, right.X, right.Y);
				}

				using (Pen p = new Pen(myColor, 2))
				{
					p.DashStyle = myStyle;
					g.DrawLine(p, left.X, left.Y, right.X, right.Y);
				}

				using (Pen p = new Pen(Color.Black, 1))
				{
					left = measures.ValueToPointF(myStartValue);
					right = measures.ValueToPointF(myEndValue);
					g.DrawEllipse(p, left.X - ControlPointRadius, left.Y - ControlPointRadius, 2 * ControlPointRadius, 2 * ControlPointRadius);
					g.DrawEllipse(p, right.X - ControlPointRadius, right.Y - ControlPointRadius, 2 * ControlPointRadius, 2 * ControlPointRadius);
				}
			}
			else
			{
				// Unselected lines are drawn at width 1, in black when the chart forces black and
				// white.
				using (Pen p = new Pen((measures.IsForcedBW) ? Color.Black : myColor, 1))
				{
					p.DashStyle = myStyle;
					g.DrawLine(p, left.X, left.Y, right.X, right.Y);
				}
			}

			if (myDisplayValues)
			{
				// Draw text
				using (SolidBrush eb = new SolidBrush((measures.IsForcedBW) ? Color.Black : myColor))
				{
					// Labels are anchored at the stored endpoints, not at the extended ones.
					left = measures.ValueToPointF(myStartValue);
					right = measures.ValueToPointF(myEndValue);
					// Line direction in degrees from start to end; angles in [90, 180] or below
					// -90 are turned by 180 so the text stays upright, and the label then goes on
					// the other side of the baseline.
					float angle = (float) (180.0*Math.Atan2(right.Y - left.Y, right.X - left.X) / Math.PI);
					bool drawAbove = true;
					if (angle < -90 || angle >= 90)
					{
						angle += 180;
						drawAbove = false;
					}
				
					StringFormat sf = new StringFormat(StringFormat.GenericDefault);
					sf.Alignment = StringAlignment.Center;
					string text = myChartContext.YAxis.AxisSettings.ValueFormatter.Format(myStartValue.y);
					// An empty formatted value gets no label.
					if (text != "")
					{
						DrawRotatedString(g, text, myChartContext.Settings.Font, eb, left.X, left.Y, drawAbove, angle, sf);
					}
					text = myChartContext.YAxis.AxisSettings.ValueFormatter.Format(myEndValue.y);
					if (text != "")
					{
						DrawRotatedString(g, text, myChartContext.Settings.Font, eb, right.X, right.Y, drawAbove, angle, sf);
					}
				}
			}
		}

		/// <summary>
		/// Rotates the graphics about (x, y), draws the text centered there either its height plus
		/// 2 pixels above the anchor or 2 pixels below it, and restores the caller's transform even
		/// if drawing throws.
		/// </summary>
		private static void DrawRotatedString(Graphics g, string s, Font font, Brush brush, 
			float x, float y, bool drawAbove, float angle, StringFormat format)
		{
			Matrix saveTransform = g.Transform;
			try
			{
				Matrix m = saveTransform.Clone();
				m.RotateAt(angle, new PointF(x, y));
				g.Transform = m;
				float dy = drawAbove ? - 2 - g.MeasureString(s, font).Height : 2;
				g.DrawString(s, font, brush, x, y + dy, format);
			}
			finally
			{
				g.Transform = saveTransform;
			}
		}

		/// <summary>
		/// Values are written in a fixed order that RestoreFromString reads back in the same order.
		/// </summary>
		public override string SaveToString()
		{
			HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
			f.BeginWrite();
			f.Serialize(myStartValue, "StartValue");
			f.Serialize(myEndValue, "EndValue");
			f.Serialize(myColor, "EndValue");
			f.Serialize(myStyle, "Style");
			f.Serialize(myDisplayValues, "DisplayValues");
			f.Serialize(myExtendType, "ExtendType");
			f.Serialize(myVisible, "Visible");
			f.EndWrite();
			return f.ContentAsXml;
		}

		public override void RestoreFromString(string str)
		{
			HierarchicalXmlFormatter f = new HierarchicalXmlFormatter();
			f.BeginRead(str);
			// Start and end values are read outside the try, so a failure there propagates to the
			// caller.
			myStartValue = (PointData) f.Deserialize();
			myEndValue = (PointData) f.Deserialize();
			// If any later read throws, it and every field after it keep the values they already
			// had.
			try
			{
				myColor = (Color) f.Deserialize();
				myStyle = (DashStyle) f.Deserialize();
				myDisplayValues = (bool) f.Deserialize();
				myExtendType = (ETwoPointLineExtendType)f.Deserialize();
				myVisible = (bool) f.Deserialize();
			}
			catch (Exception)
			{ }
			f.EndRead();

			// Pixel positions are recomputed from the restored values under the current chart
			// measures.
			myStartPoint = myChartContext.Measures.ValueToPoint(myStartValue);
			myEndPoint = myChartContext.Measures.ValueToPoint(myEndValue);
		}
		
		/// <summary>
		/// Endpoint handles win first; otherwise the point must lie within 3 pixels of the segment
		/// or, with extension, of the segment stretched to the plot edges.
		/// </summary>
		public bool HitTest(Point pos)
		{
			if (IsPointInsideCircle(myStartValue, pos) ||
				IsPointInsideCircle(myEndValue, pos))
			{
				return true;
			}

			PointF mp = new PointF(pos.X, pos.Y);
			float sensitivity = 3;
			PointF leftModel = myChartContext.Measures.ValueToPointF(myStartValue);
			PointF rightModel = myChartContext.Measures.ValueToPointF(myEndValue);
			// Endpoints are ordered by their chart X so that the extension flags act on the
			// correct ends.
			PointF left =  (myStartValue.x <= myEndValue.x) ? leftModel : rightModel;
			PointF right = (myStartValue.x <= myEndValue.x) ? rightModel : leftModel;

			// a special case where line is perpendicular to the X axis
			if (left.X == right.X)
			{
				if (Math.Abs(mp.X - left.X) > sensitivity)
				{
					return false;
				}
				if (myExtendType == ETwoPointLineExtendType.Left ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					left.Y = 0;
				}
				if (myExtendType == ETwoPointLineExtendType.Right ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					right.Y = myChartContext.YAxis.ClientSize.Height;
				}
				// A product of differences that is zero or negative means mp lies between the two
				// ends; e.g. ends at Y 10 and 50 with mp.Y 30 give 20 * -20 = -400.
				return (mp.Y - left.Y) * (mp.Y - right.Y) <= 0;
			}

			// another special case where line is parallel to the X axis
			if (left.Y == right.Y)
			{
				if (Math.Abs(mp.Y - left.Y) > sensitivity)
				{
					return false;
				}
				if (myExtendType == ETwoPointLineExtendType.Left ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					left.X = 0;
				}
				if (myExtendType == ETwoPointLineExtendType.Right ||
					myExtendType == ETwoPointLineExtendType.Both)
				{
					right.X = myChartContext.Measures.XAxisRealWidth;
				}
				return (mp.X - left.X) * (mp.X - right.X) <= 0;
			}

			// so, line is defined as a*x + b*y + c = 0
			double a, b, c;
			
			a = left.Y - right.Y;
			b = right.X - left.X;
			c = left.X * (right.Y - left.Y) -
				left.Y * (right.X - left.X);

			// if extension is active, add one or two points to map
			// the segment to be checked against the clipped line
			if (myExtendType == ETwoPointLineExtendType.Left ||
				myExtendType == ETwoPointLineExtendType.Both)
			{
				// At pixel x = 0 the line equation gives y = -c/b.
				left = new PointF(0, (float)(- c/b));
			}
			if (myExtendType == ETwoPointLineExtendType.Right ||
				myExtendType == ETwoPointLineExtendType.Both)
			{
				right = new PointF(myChartContext.Measures.XAxisRealWidth, (float) (- a/b * myChartContext.Measures.XAxisRealWidth - c/b));
			}

			// The bounding-box tests limit the match to the (possibly extended) segment, and the
			// last term is the perpendicular distance |a*x + b*y + c| / sqrt(a^2 + b^2).
			return
				(mp.Y - left.Y) * (mp.Y - right.Y) <= 0 && // check if point's y is between ext points y's
				(mp.X - left.X) * (mp.X - right.X) <= 0 &&  // same for x's
				Math.Abs(a * mp.X + b * mp.Y + c) / Math.Sqrt(a * a + b * b) <= sensitivity; // distance from a line
		}

		#endregion

		#region IChartDnDParent Membres

		/// <summary>
		/// The start handle is checked first, so when both handles overlap the start point is the
		/// one dragged; a press away from both drags the whole line.
		/// </summary>
		public void StartDrag(object sender, Point pos)
		{
			if (IsPointInsideCircle(myStartValue, pos))
			{
				myDragAnchor = ETwoPointLineDragAnchor.StartPoint;
			}
			else if (IsPointInsideCircle(myEndValue, pos))
			{
				myDragAnchor = ETwoPointLineDragAnchor.EndPoint;
			}
			else
			{
				myDragAnchor = ETwoPointLineDragAnchor.Line;
			}
			myPreviousDnDPoint = pos;
			// With the previous point equal to pos, this first call leaves a whole-line drag
			// unmoved but snaps a dragged endpoint to the cursor.
			DoDrag(sender, pos);
		}

		public void EndDrag(object sender, Point pos)
		{
			DoDrag(sender, pos);
			myDragAnchor = ETwoPointLineDragAnchor.None;
			// An undo entry is submitted at the end of every drag, whichever part was moved.
			myChartContext.SubmitUndo("Move object");
		}

		public void DragOverParent(object sender, Point pos)
		{
			DoDrag(sender, pos);
		}

		public void DragPaintHook(object sender, Graphics g, Rectangle clipRect)
		{
			// Do nothing
		}
		
		/// <summary>
		/// Drags the part chosen in StartDrag; myPreviousDnDPoint must be updated after every call
		/// because the whole-line offset is measured from it.
		/// </summary>
		private void DoDrag(object sender, Point pos)
		{
			if (myDragAnchor == ETwoPointLineDragAnchor.Line)
			{
				// Move both line points by the same offset
				myStartPoint = myChartContext.Measures.ValueToPoint(myStartValue);
				// Pixels are re-derived from the stored values so the move applies to where the
				// line is drawn now; e.g. previous (100,50) and pos (110,45) give change (-10,5),
				// moving a start at (20,30) to (30,25).
				myEndPoint = myChartContext.Measures.ValueToPoint(myEndValue);
				Point change = new Point(myPreviousDnDPoint.X - pos.X, myPreviousDnDPoint.Y - pos.Y);
				SetStartPoint(new Point(myStartPoint.X - change.X, myStartPoint.Y - change.Y));
				SetEndPoint(new Point(myEndPoint.X - change.X, myEndPoint.Y - change.Y));
			}
			else if (myDragAnchor == ETwoPointLineDragAnchor.StartPoint)
			{
				SetStartPoint(pos);
			}
			else if (myDragAnchor == ETwoPointLineDragAnchor.EndPoint)
			{
				SetEndPoint(pos);
			}
			myPreviousDnDPoint = pos;
		}

		public virtual MenuItem[] GetContextMenuItems()
		{
			MenuItem modifyTool = new MenuItem("Modify Line...", new EventHandler(OnModifyTool));
			return new MenuItem[] {modifyTool, new MenuItem("-")};
		}

		public virtual void ExecChartToolPropertyDialog()
		{
			using (TwoPointLinePropertiesDialog d = new TwoPointLinePropertiesDialog())
			{
				d.Text = "Line Properties";
				d.cpColor.Color = myColor;
				d.dspDashStyle.SelectedStyle = myStyle;
				d.cbDisplayValues.Checked = myDisplayValues;
				d.cbExtendLeft.Checked = (myExtendType == ETwoPointLineExtendType.Left ||
					myExtendType == ETwoPointLineExtendType.Both);
				d.cbExtendRight.Checked = (myExtendType == ETwoPointLineExtendType.Right ||
					myExtendType == ETwoPointLineExtendType.Both);
				// Only an exact TwoPointLine may change its extension; subclasses such as RayLine
				// keep the extension their constructor set.
				d.cbExtendLeft.Enabled = GetType() == typeof(TwoPointLine);
				d.cbExtendRight.Enabled = d.cbExtendLeft.Enabled;
				if (d.ShowDialog(myChartContext.PlotArea) == DialogResult.OK)
				{
					ETwoPointLineExtendType eExt = ETwoPointLineExtendType.None;
					if (d.cbExtendLeft.Checked && d.cbExtendRight.Checked)
					{
						eExt = ETwoPointLineExtendType.Both;
					}
					else if (d.cbExtendLeft.Checked)
					{
						eExt = ETwoPointLineExtendType.Left;
					}
					else if (d.cbExtendRight.Checked)
					{
						eExt = ETwoPointLineExtendType.Right;
					}
					else
					{
						eExt = ETwoPointLineExtendType.None;
					}
					// An undo entry is submitted only when at least one property actually changed.
					if (myColor != d.cpColor.Color || myStyle != d.dspDashStyle.SelectedStyle ||
						myDisplayValues != d.cbDisplayValues.Checked ||
						myExtendType != eExt)
					{
						myColor = d.cpColor.Color;
						myStyle = d.dspDashStyle.SelectedStyle;
						myDisplayValues = d.cbDisplayValues.Checked;
						myExtendType = eExt;
						myChartContext.SubmitUndo("Change " + myToolName + " properties");
					}
					// Saving defaults calls the virtual StoreDefaultValues, so each subclass
					// writes to its own static defaults.
					if (d.cbChangeDefault.Checked)
					{
						StoreDefaultValues();
					}
					myChartContext.InvalidateContext();
				}
			}
		}

		protected virtual void StoreDefaultValues()
		{
			TwoPointLine.ourColor = myColor;
			TwoPointLine.ourStyle = myStyle;
			TwoPointLine.ourDisplayValues = myDisplayValues;
			TwoPointLine.ourExtendType = myExtendType;
		}

		protected void OnModifyTool(object sender, EventArgs e)
		{
			ExecChartToolPropertyDialog();
		}

		#endregion

		#region DomObject Members

		public virtual void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("OS Line", this);
		}

		#endregion

		/// <summary>
		/// Works in pixel space: a vertical line, or one collapsed to a single point, reports
		/// "n/a"; a horizontal one reports the start value; otherwise the Y at the cursor's pixel X
		/// is interpolated and converted back to a chart value.
		/// </summary>
		public DataWindowData GetDataWindowData(double forXValue)
		{
			PointF leftModel = myChartContext.Measures.ValueToPointF(myStartValue);
			PointF rightModel = myChartContext.Measures.ValueToPointF(myEndValue);
			PointF left =  (myStartValue.x <= myEndValue.x) ? leftModel : rightModel;
			PointF right = (myStartValue.x <= myEndValue.x) ? rightModel : leftModel;
			string value = "n/a";
			// Vertical lines and single points always give "n/a".
			if (left.X != right.X)
			{
				if (left.Y == right.Y)
				{
					value = myChartContext.YAxis.AxisSettings.ValueFormatter.Format(myStartValue.y);
				}
				else
				{
					float cursorModelX = myChartContext.Measures.ValueToX(forXValue);
					// modify points according to the extension flags
					if (myExtendType == ETwoPointLineExtendType.Left ||
						myExtendType == ETwoPointLineExtendType.Both)
					{
						// Moves the left end to pixel x = 0 along the line's slope; the right
						// extension below then uses this moved left end, which lies on the same
						// line.
						left = new PointF(0, left.Y + (right.Y - left.Y) / (right.X - left.X) * (- left.X));
					}
					if (myExtendType == ETwoPointLineExtendType.Right ||
						myExtendType == ETwoPointLineExtendType.Both)
					{
						right = new PointF(myChartContext.Measures.XAxisRealWidth, left.Y + (right.Y - left.Y) / (right.X - left.X) * (myChartContext.Measures.XAxisRealWidth - left.X));
					}
					// Outside the (possibly extended) segment the value stays "n/a".
					if (cursorModelX >= left.X && cursorModelX <= right.X)
					{
						double yvalue = myChartContext.Measures.YToValue(myChartContext.YAxis.ClientSize.Height - (left.Y + (right.Y - left.Y) / (right.X - left.X) * (cursorModelX - left.X)));
						value = myChartContext.YAxis.AxisSettings.ValueFormatter.Format(yvalue);
					}
				}
			}
			return new DataWindowData("Line", value, myColor);
		}
	}

	/// <summary>
	/// A line that always extends to the right, with its own static defaults for color, style and
	/// value display.
	/// </summary>
	public class RayLine : TwoPointLine
	{
        private static Color ourColor = Color.Red;
        private static bool ourDisplayValues = true;
        private static DashStyle ourStyle = DashStyle.Solid;

		public RayLine(IChartContext chartContext, VoidFunction cancelThisTool) : base(chartContext, cancelThisTool)
		{
			// The base constructor first copied the TwoPointLine defaults; these assignments
			// replace them with the ray's own, and the extension is forced to Right.
			myColor = RayLine.ourColor;
			myDisplayValues = RayLine.ourDisplayValues;
			myStyle = RayLine.ourStyle;

			myExtendType = ETwoPointLineExtendType.Right;
		}

		#region IChartTool Membres

		/// <summary>
		/// Same creation logic as the base class, but the object created is a RayLine.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs e)
		{
			if (myIsToolActive && e.Button == MouseButtons.Left && myStartDnDPoint != Point.Empty)
			{
				if (myNewLine == null)
				{		
					if (Math.Abs(myStartDnDPoint.X - e.X) >= SystemInformation.DragSize.Width || Math.Abs(myStartDnDPoint.Y - e.Y) >= SystemInformation.DragSize.Height)
					{
						myNewLine = new RayLine(myChartContext, myCancelThisTool);
						myNewLine.SetStartPoint(myStartDnDPoint);
						myNewLine.SetEndPoint(myStartDnDPoint);
						myChartContext.VisualObjectManager.AddVisualObject(myNewLine);
						return;
					}
				}
				if (myNewLine != null)
				{
					myNewLine.SetEndPoint(new Point(e.X, e.Y));
				}
			}
		}

		#endregion

		#region IChartDnDParent Membres

		public override MenuItem[] GetContextMenuItems()
		{
			MenuItem modifyTool = new MenuItem("Modify Ray...", new EventHandler(OnModifyTool));
			return new MenuItem[] {modifyTool, new MenuItem("-")};
		}

		/// <summary>
		/// Stores every default except the extension, which a ray never changes.
		/// </summary>
		protected override void StoreDefaultValues()
		{
			RayLine.ourColor = myColor;
			RayLine.ourStyle = myStyle;
			RayLine.ourDisplayValues = myDisplayValues;
		}

		#endregion

		#region DomObject Members

		public override void GetDomSubObjects(DomObjectCollection collection)
		{
			collection.Add("OS Ray", this);
		}

		#endregion
	}
}
