namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// What the shims (which hook a scale or layer group up to the chart's tool and events) ask of
	/// the chart: the active tool, and a call when they changed something the chart shows.
	/// </summary>
	public interface ChartShimContext
	{
		ChartTool ActiveTool();
		/// <summary>
		/// Repaints the chart and tells its listeners that it changed.
		/// </summary>
		void OnChartChanged();
	}
}
