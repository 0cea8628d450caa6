/*
 * Declares, without implementing, what the parts of a chart share: both axes, their titles, the
 * plot area, the managers for series, series headers, selection and visual objects, and the
 * settings. Two parameterless events cover data changes and layout changes, and ActiveTool is the
 * only member that can be set.
 */
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// What the parts of an option source chart (axes, plot area, series, tools) reach the chart
	/// through.
	/// </summary>
	public interface IChartContext
	{
		event VoidFunction OnDataChangedEvent;
		event VoidFunction OnLayoutChangedEvent;

		ChartXAxis XAxis { get; }
		ChartYAxis YAxis { get; }
		ChartPlotArea PlotArea { get; }
		ChartLabel XTitle { get; }
		ChartLabel YTitle { get; }
		IChartMeasures Measures { get; }
		SelectionManager SelectionManager { get; }
		VisualObjectManager VisualObjectManager { get; }
		ChartSettings Settings { get; }
		IChartSeriesContainer SeriesManager { get; }
		IChartSeriesHeaderContainer SeriesHeadersManager { get; }
		IChartTool ActiveTool { get; set; }

		Control GetChartControl();
		Size GetClientSize();
		ContextMenu GetContextMenuForObject(object sender);
		void DoLayout();
		void InvalidateContext();
		void InvalidatePlot();
		void InvalidateSeries();
		void SubmitUndo(string actionName);
	}
}
