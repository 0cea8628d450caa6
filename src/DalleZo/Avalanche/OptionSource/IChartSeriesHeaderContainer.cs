using System;
using System.Collections;
using System.Drawing;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Holds and lays out the series headers of an option source chart.
	/// </summary>
	public interface IChartSeriesHeaderContainer
	{
		ArrayList GetSeriesHeaders();
		IChartSeriesHeader FindNearestSeries(Point point);
	}
}
