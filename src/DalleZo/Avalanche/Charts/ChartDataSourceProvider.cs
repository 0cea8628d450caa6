namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// A layer object that draws a chart data source and carries its identity, so that a
	/// replacement object can take the identity over and whoever refers to it keeps following.
	/// </summary>
	public interface ChartDataSourceProvider : LayerObject
	{
		/// <summary>
		/// The identity, with a reference for the caller to release.
		/// </summary>
		ChartDataSourceProxy GetImbuedIdentity();
		/// <summary>
		/// Gives the object another identity, which is then pointed at the object's data source.
		/// </summary>
		void ImbueIdentity(ChartDataSourceProxy identity);
	}
}
