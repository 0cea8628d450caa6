namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A chart part that builds the context menu of the chart.
	/// </summary>
	public interface IChartContextMenuSource
	{
	}
}
