/*
 * Displays a single line of chart title text in the title font from the chart context's settings,
 * with a configurable alignment and an optional border. Changing Text, AutoSize, DrawBounds or
 * TextAlign goes through UpdateControl. With auto-size on, it re-measures the label and asks the
 * chart context to lay out again; with auto-size off, it only repaints. OnPaint calls
 * DrawBackground, then DrawBoundingLines when DrawBounds is set, then DrawText. These three are
 * virtual internal, so subclasses can change what they draw. The mouse-move and mouse-down
 * overrides have empty bodies and do not call the base handlers.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System;

namespace DalleZo.Avalanche.OptionSource {
	public class ChartLabel : ChartControlBase {
		protected bool myDrawBounds;
		/// <summary>
		/// Auto-size starts on, so the label resizes to its text as soon as the text changes.
		/// </summary>
		protected bool myAutoSize = true;
		protected HorizontalAlignment myTextAlign = HorizontalAlignment.Center;

		public ChartLabel(IChartContext chartContext) : base(chartContext) {
			// Not selectable, so the label does not take focus.
			SetStyle(ControlStyles.Selectable, false);
			// Empty text makes CalculateLabelSize return 0 x 0 until real text is assigned.
			Text = "";
		}

		//---------------------------------------------------------------------
		public bool AutoSize {
			get { return myAutoSize; }
			set {
				// The early return skips a re-measure and a layout pass when the value is
				// unchanged; the other two setters follow the same rule.
				if (myAutoSize == value) {
					return;
				}
				myAutoSize = value;
				UpdateControl();
			}
		}

		//---------------------------------------------------------------------
		public bool DrawBounds {
			get { return myDrawBounds; }
			set {
 				if (myDrawBounds == value) {
 					return;
 				}
				myDrawBounds = value;
				UpdateControl();
			}
		}

		//---------------------------------------------------------------------
		public HorizontalAlignment TextAlign {
			get { return myTextAlign; }
			set {
				if (myTextAlign == value) {
					return;
				}
				myTextAlign = value;
				UpdateControl();
			}
		}

		//---------------------------------------------------------------------
		private void UpdateControl() {
			// The Graphics comes from CreateGraphics and is disposed right after measuring.
			// DoLayout then runs with the new Size already set.
			if (myAutoSize) {
				using (Graphics g = CreateGraphics()) {
					MeasureLabel(g);
				}
				myChartContext.DoLayout();
			} else {
				Invalidate();
			}
		}

		//---------------------------------------------------------------------
		override protected void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
			// New text can change the measured size, so it goes through the same update path as
			// the properties.
			UpdateControl();
		}

		//---------------------------------------------------------------------
		public virtual void MeasureLabel(Graphics g) {
			// Measuring needs ActiveTitleFont from Settings, so there is nothing to do without
			// settings or when auto-size is off.
			if (!myAutoSize || myChartContext.Settings == null) {
				return;
			}
			Size = CalculateLabelSize(g);
		}

		//---------------------------------------------------------------------
		public Size CalculateLabelSize(Graphics g) {
			// The padding is added to each side of the width only; the height gets none. For
			// example, a measured 40.3 x 13.6 rounds up to 41 x 14 and returns 43 x 14.
			const int minimumPadding = 1;
		
			// Empty text returns 0 x 0 without calling MeasureString.
			if (Text == "") {
				return new Size(0, 0);
			}
			
			SizeF stringSize = g.MeasureString(Text, myChartContext.Settings.ActiveTitleFont);
			int width = (int) Math.Ceiling(stringSize.Width);
			int height = (int) Math.Ceiling(stringSize.Height);
			
			return new Size(width + 2 * minimumPadding, height);
		}
		
		//---------------------------------------------------------------------
		virtual internal void DrawBackground(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			using (Brush brush = new SolidBrush(myChartContext.Settings.TitleBackgroundColor)) {
				g.FillRectangle(brush, 0, 0, ClientSize.Width, ClientSize.Height);
			}
		}

		//---------------------------------------------------------------------
		virtual internal void DrawBoundingLines(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			using (Pen pen = new Pen(myChartContext.Settings.ForegroundColor, 1)) {
				// The width and height are reduced by one because DrawRectangle with a one-pixel
				// pen covers Width + 1 pixels; this keeps the right and bottom edges visible.
				g.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
			}
		}
		
		//---------------------------------------------------------------------
		virtual internal void DrawText(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			// Draw the text at the correct location depending on the selected text alignment
			using (Brush brush = new SolidBrush(myChartContext.Settings.TitleForegroundColor)) {
				// Center anchors the text at the midpoint with Center alignment. Right anchors it
				// 3 pixels in from the right edge with Far alignment, so the text ends there. Left
				// draws from 0,0. For a width of 100 the anchors are x 50 and x 97.
				if (myTextAlign == HorizontalAlignment.Center) {
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Center;
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, ClientSize.Width / 2, 0, format);
				} else if (myTextAlign == HorizontalAlignment.Right) {
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Far;
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, ClientSize.Width - 3, 0, format);
				} else {
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, 0, 0);
				}
			}
		}
		
		//---------------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs e) {
			// The background is filled first so that the border and the text are drawn on top of
			// it.
			base.OnPaint(e);
			Graphics g = e.Graphics;
			
			DrawBackground(g, e.ClipRectangle, myChartContext.Measures);
			
			if (myDrawBounds) {
				DrawBoundingLines(g, e.ClipRectangle, myChartContext.Measures);
			}
			
			DrawText(g, e.ClipRectangle, myChartContext.Measures);
		}
		
		//---------------------------------------------------------------------
		protected override void OnMouseMove(MouseEventArgs e) {
		}

		//---------------------------------------------------------------------
		protected override void OnMouseDown(MouseEventArgs e) {
		}
	}
}
