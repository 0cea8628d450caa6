/*
 * Positions and paints the Y-axis title. Unlike the X title, its visibility depends only on
 * AxisTitleStyle, not on the Y axis. In the Labels style it is right-aligned in the top-right
 * corner, and its width may be cut so it stops three pixels to the right of the first series
 * header. In any other style it is a full-width strip at the top, with a line along its bottom.
 * Drawing uses measures.YTitleSize, and black on white when IsForcedBW is set.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.OptionSource {
	public class ChartYTitle : ChartLabel	{
		public ChartYTitle(IChartContext chartContext) : base(chartContext) {
		}
		
		//---------------------------------------------------------------------
		override public void DoLayout() {
			if (myChartContext.Settings == null) {
				return;
			}
		
			if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Hide) {
				Visible = false;
				return;
			}
			
			// Any style other than Hide shows the title, whatever the Y axis visibility.
			Visible = true;
			
			// Position the label depending on the selected AxisTitleStyle
			if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels) {
				// Put the label in the top right corner
				TextAlign = HorizontalAlignment.Right;
				DrawBounds = false;
				
				// Ensure there is no space between the series name and the series headers by accounting for the headers height
				if (myChartContext.Settings.ShowingHeaders != EChartHeadersLayout.Hide && myChartContext.SeriesHeadersManager.GetSeriesHeaders().Count > 0) {
					// Only the first header is checked. Its right edge in context coordinates is
					// taken as PlotArea.Left plus the header control's Left and Width.
					IChartSeriesHeader header = (IChartSeriesHeader) myChartContext.SeriesHeadersManager.GetSeriesHeaders()[0];
					Size size = myChartContext.GetClientSize();
					// Example: client width 500, label width 120, PlotArea.Left 40, header Left 10
					// and header Width 360 give a header edge at 410. Since 500 - 120 - 3 = 377 is
					// less than 410, the width becomes 500 - 3 - 410 = 87.
					if (size.Width - Width - 3 < myChartContext.PlotArea.Left + header.GetMyControl().Left + header.GetMyControl().Width) {
				 		Width = myChartContext.GetClientSize().Width - 3 - (myChartContext.PlotArea.Left + header.GetMyControl().Left + header.GetMyControl().Width);
				 	}
				}
				
				// With the example width of 87 the label is placed at x 413, three pixels right of
				// the header edge at 410.
				Location = new Point(myChartContext.GetClientSize().Width - Width, 0);
			} else {
				// Put the label above the PlotArea
				TextAlign = HorizontalAlignment.Right;
				DrawBounds = true;
				// The strip spans the full client width at the top and keeps its current height.
				SetBounds(0, 0, myChartContext.GetClientSize().Width, Height);
			}
		}
		
		//---------------------------------------------------------------------
		override internal void DrawBoundingLines(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			using (Pen pen = new Pen(myChartContext.YAxis.AxisSettings.Line.Color, 1)) {
				if (measures.IsForcedBW) {
					pen.Color = Color.Black;
				}
				// Only the bottom edge is drawn, one pixel above YTitleSize.Height.
				g.DrawLine(pen, 0, measures.YTitleSize.Height - 1, measures.YTitleSize.Width - 1, measures.YTitleSize.Height - 1);
			}
		}
		
		//---------------------------------------------------------------------
		override internal void DrawBackground(Graphics g, Rectangle clipRect, IChartMeasures measures) {
			using (Brush brush = new SolidBrush((measures.IsForcedBW) ? Color.White : myChartContext.Settings.TitleBackgroundColor)) {
				// The fill covers YTitleSize, not ClientSize, and is white in forced
				// black-and-white mode.
				g.FillRectangle(brush, 0, 0, measures.YTitleSize.Width, measures.YTitleSize.Height);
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
					// against YTitleSize.Width.
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, measures.YTitleSize.Width / 2, 0, format);
				} else if (myTextAlign == HorizontalAlignment.Right) {
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Far;
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, measures.YTitleSize.Width - 3, 0, format);
				} else {
					g.DrawString(Text, myChartContext.Settings.ActiveTitleFont, brush, 0, 0);
				}
			}
		}
	}
}
