using System;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A point data source as the simulation table shows it.
	/// </summary>
	public interface IGridPointDataSource : IPointDataSource
	{
		double GetYValue(double xValue);
	}
}
