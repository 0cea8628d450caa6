using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// The header (legend entry) of one series of an option source chart.
	/// </summary>
	public interface IChartSeriesHeader
	{
		IChartSeries ChartSeries { get; }
		void DoLayout(HeaderLayoutData data);
		void DrawHeader(Graphics g, HeaderLayoutData layoutData, IChartMeasures measures);
		Control GetMyControl();
	}
}
