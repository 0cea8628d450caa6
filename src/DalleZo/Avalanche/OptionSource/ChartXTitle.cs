/*
 * Positions and paints the X-axis title. DoLayout hides it when AxisTitleStyle is Hide and
 * otherwise ties its visibility to the X axis. In the Labels style it sits right-aligned at the
 * right edge just below the top of the axis. In any other style it spans the full width at the
 * bottom, with a line along its top. The drawing overrides size themselves from
 * measures.XTitleSize rather than ClientSize, and switch to black on white when
 * measures.IsForcedBW is set.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.OptionSource {
	public class ChartXTitle : ChartLabel	{
		public ChartXTitle(IChartContext chartContext) : base(chartContext) {
		}
		
		//---------------------------------------------------------------------
		override public void DoLayout() {
			// Without settings the title keeps its current visibility and position.
			if (myChartContext.Settings == null) {
				return;
			}
			
			if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Hide) {
				Visible = false;
				return;
			} 
			
			// When the X axis is hidden the title is hidden too, and its position is not updated.
			Visible = myChartContext.XAxis.Visible;
			
			if (myChartContext.XAxis.Visible) {
				// Position the label depending on the selected AxisTitleStyle
				if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels) {
					// Put the label at the right end, just below the top of the X axis
					TextAlign = HorizontalAlignment.Right;
					// The setters call UpdateControl only when the value actually changes, so
					// repeated layout passes do not re-measure an unchanged title.
					DrawBounds = false;
					// X equals the client width minus the label width, so the label's right edge
					// meets the context's right edge. The +3 moves it three pixels below the axis
					// top.
					Location = new Point(myChartContext.GetClientSize().Width - Width, myChartContext.XAxis.Top + 3);
				} else {
					// Put the label below the PlotArea
					TextAlign = HorizontalAlignment.Left;
					DrawBounds = true;
					// Y is the client height minus the label height plus one, so the strip sits
					// one pixel lower than flush with the bottom and keeps its current height.
					SetBounds(0, myChartContext.GetClientSize().Height - Height + 1, myChartContext.GetClientSize().Width, Height);
				}
			}
		}
		
		//---------------------------------------------------------------------
		override internal void DrawBoundingLines(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			// The line takes the X axis line color, or black in forced black-and-white mode.
			using (Pen pen = new Pen(myChartContext.XAxis.AxisSettings.Line.Color, 1)) {
				if (measures.IsForcedBW) {
					pen.Color = Color.Black;
				}
				// Only the top edge is drawn, across the XTitleSize width.
				g.DrawLine(pen, 0, 0, measures.XTitleSize.Width - 1, 0);
			}
		}
		
		//---------------------------------------------------------------------
		override internal void DrawBackground(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			using (Brush brush = new SolidBrush((measures.IsForcedBW) ? Color.White : myChartContext.Settings.TitleBackgroundColor)) {
				g.FillRectangle(brush, 0, 0, measures.XTitleSize.Width, measures.XTitleSize.Height);
			}
		}
		
		//---------------------------------------------------------------------
		override internal void DrawText(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			// Draw the text at the correct location depending on the selected text alignment
			using (Brush brush = new SolidBrush((measures.IsForcedBW) ? Color.Black : myChartContext.Settings.TitleForegroundColor)) {
				if (myTextAlign == HorizontalAlignment.Center) {
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Center;
					// This uses the same three alignment cases as ChartLabel.DrawText, measured
					// against XTitleSize.Width instead of ClientSize.Width.
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, measures.XTitleSize.Width / 2, 0, format);
				} else if (myTextAlign == HorizontalAlignment.Right) {
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Far;
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, measures.XTitleSize.Width - 3, 0, format);
				} else {
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, 0, 0);
				}
			}
		}
	}
}
