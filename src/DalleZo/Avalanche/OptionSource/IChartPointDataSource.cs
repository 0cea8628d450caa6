using System;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A point data source as a chart plots it: the points of an X range.
	/// </summary>
	public interface IChartPointDataSource : IPointDataSource
	{
		int GetStartPointXIndex(double startPointXValue);
		int GetEndPointXIndex(double endPointXValue);
		int GetStartPointXIndex(double startPointXValue, int fromIndex, int toIndex);
		int GetEndPointXIndex(double endPointXValue, int fromIndex, int toIndex);
	}
}
