namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Raised by a point data provider when one of its data sources is removed.
	/// </summary>
	public delegate void OnRemoveDataSourceHandler(IPointDataSource dataSource);
}
