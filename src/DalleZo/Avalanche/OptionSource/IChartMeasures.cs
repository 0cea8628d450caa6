using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Maps values to pixels and back for the plot area of an option source chart, on screen or on
	/// a printed page.
	/// </summary>
	public interface IChartMeasures
	{
		void CalculateValueScales(Graphics g);
		bool DrawSelections { get; }
		void InvalidateValueScales();
		bool IsForcedBW { get; set; }
		void MeasureChart();
		Size ParentSize { get; }
		Rectangle PlotAreaRect { get; }
		Size PlotAreaSize { get; }
		bool ValueScalesValid { get; }
		PointF ValueToPointF(PointData val);
		float ValueToX(Double val);
		float ValueToY(Double val);
		int XAxisRealWidth { get; set; }
		Size XAxisSize { get; }
		Double XCoef { get; }
		Rectangle XTitleRect { get; }
		Size XTitleSize { get; }
		Double XToValue(Double x);
		ValueScaleRange XValueScaleRange { get; set; }
		Size YAxisSize { get; }
		Rectangle YTitleRect { get; }
		Size YTitleSize { get; }
		Double YToValue(Double y);
		ValueScaleRange YValueScaleRange { get; set; }
		int XMargin { get; }
		int YMargin { get; }
		Point ValueToPoint(PointData val);
	}
}
