using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// What the parts of a chart (layer groups, layers, scales, tools) ask of the chart they belong
	/// to: its time scale, its layer groups, the shared colours and selection, the kit the data
	/// comes from and the active tool.
	/// </summary>
	public interface ChartContext
	{
		Kit Kit { get; }
		TimeSeriesProperties TimeSeriesProperties { get; }
		TimeScale TimeScale { get; }
		/// <summary>
		/// The layer groups of the panes, top to bottom.
		/// </summary>
		LayerGroup[] LayerGroups { get; }
		SelectionManager SelectionManager { get; }
		ChartColors ChartColors { get; }
		bool AbbreviateHeaderText { get; set; }
		bool ShowSymbolDescriptions { get; set; }
		/// <summary>
		/// The tool that currently receives the chart's input.
		/// </summary>
		ChartTool ActiveTool();
		/// <summary>
		/// Asks whoever listens on the chart to make this style and its settings the default for
		/// new plots.
		/// </summary>
		void FireNewPlotStyleDefaultsSetRequested(PlotStyle plotStyle, AdditionalSettings settings);
	}
}
