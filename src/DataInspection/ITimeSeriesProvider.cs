namespace DataInspection
{
	/// <summary>
	/// Inspects the time series it is given.
	/// </summary>
	public interface ITimeSeriesProvider
	{
		DalleZo.Avalanche.TimeSeriesSuite.TimeSeries TimeSeries
		{
			get;
			set;
		}
	}
}
