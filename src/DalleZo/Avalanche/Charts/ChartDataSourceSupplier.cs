namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// An object drawn from a chart data source, which it exposes (without taking a reference).
	/// </summary>
	public interface ChartDataSourceSupplier
	{
		ChartDataSource ChartDataSource { get; }
	}
}
