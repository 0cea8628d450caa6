/*
 * Declares one plotted series: its settable data source, the index range and the min and max
 * points it keeps, and lookups of the closest point or a Y value for an X value in a given chart
 * context. Being IDisposable, a series is disposed by whoever owns it.
 */
using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// One plotted series of an option source chart.
	/// </summary>
	public interface IChartSeries : IPointDataChangedNotificator, IDisposable
	{
		IChartPointDataSource DataSource { get; set; }
		int EndIndex { get; }
		PointData GetClosestXValue(double xValue, IChartContext context);
		double GetYValue(double xValue, IChartContext context);
		ChartLineSettings Line { get; }
		PointData MaxValue { get; }
		string MaxValueStr { get; }
		PointData MinValue { get; }
		string MinValueStr { get; }
		void OnDataChanged();
		void ResetMeasures(double startValue, double endValue);
		EChartSinglePointAction SinglePointAction { get; set; }
		int StartIndex { get; }
		bool ValidMeasures { get; }
	}
}
