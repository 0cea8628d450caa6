namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// A chart data source of a forward curve: the prices of the contracts of a futures chain at
	/// one date, laid out along their expiration dates.
	/// </summary>
	public interface ForwardCurveDataSource : ChartDataSource
	{
	}
}
