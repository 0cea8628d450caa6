/*
 * Keeps one series and header per point data source of a provider, adding each header to the plot
 * area and removing and disposing it when its source goes away. Setting the provider copies its X
 * and Y formatter settings into the chart axes, moves the add and remove subscriptions to the new
 * provider and rebuilds every series. Series data changes, additions and removals are relayed
 * through one data-changed event.
 */
using System;
using System.Collections;
using System.Drawing;


namespace DalleZo.Avalanche.OptionSource
{
	public class ChartSeriesManager : IChartSeriesContainer, IChartSeriesHeaderContainer, IDisposable
	{
		public IPointDataProvider PointDataProvider
		{
			get
			{
				return myDataProvider;
			}
			set
			{
				if (value != null)
				{
					// The formatter settings are copied before the equality check, so assigning
					// the same provider again still refreshes the axis formats.
					myChartContext.XAxis.AxisSettings.ValueFormatter.ValueUnit = value.XValueFormatter.ValueUnit;
					myChartContext.XAxis.AxisSettings.ValueFormatter.DecimalPlaces = value.XValueFormatter.DecimalPlaces;
					myChartContext.XAxis.AxisSettings.ValueFormatter.FormatDef = value.XValueFormatter.FormatDef;
					myChartContext.YAxis.AxisSettings.ValueFormatter.ValueUnit = value.YValueFormatter.ValueUnit;
					myChartContext.YAxis.AxisSettings.ValueFormatter.DecimalPlaces = value.YValueFormatter.DecimalPlaces;
					myChartContext.YAxis.AxisSettings.ValueFormatter.FormatDef = value.YValueFormatter.FormatDef;
				}
				if (myDataProvider == value)
				{
					return;
				}
				if (myDataProvider != null)
				{
					myDataProvider.OnNewDataSourceEvent -= new DalleZo.Utility.VoidFunction (OnDataSourcesChanged);
					myDataProvider.OnRemoveDataSourceEvent -= new OnRemoveDataSourceHandler(OnRemoveDataSource);
				}
				myDataProvider = value;
				if (myDataProvider != null)
				{
					myDataProvider.OnNewDataSourceEvent += new DalleZo.Utility.VoidFunction (OnDataSourcesChanged);
					myDataProvider.OnRemoveDataSourceEvent += new OnRemoveDataSourceHandler(OnRemoveDataSource);
				}
				// Every existing series is dropped even when the new provider is null, which
				// leaves an empty chart.
				ClearDataSources();
				if (myDataProvider != null)
				{
					AddDataSources();
				}
			}
		}

		public ChartSeriesManager(IChartContext chartContext)
		{
			if (chartContext == null)
			{
				throw new ChartException ("Valid ChartContext expected");
			}
			myChartContext = chartContext;
		}

		#region IChartSeriesContainer Members

		public IChartSeries AddSeries(IChartPointDataSource dataSource)
		{
			// At most one series per data source; asking again returns the existing series without
			// raising events.
			IChartSeries val = GetSeries(dataSource);
			if (val == null)
			{
				val = new ChartSeries (dataSource, new FormatDoubleFunction(myChartContext.YAxis.AxisSettings.ValueFormatter.Format));
				val.OnDataChangedEvent += new DalleZo.Utility.VoidFunction(OnDataChanged);
				dataSource.OnDataChangedEvent += new DalleZo.Utility.VoidFunction(val.OnDataChanged);
				// Colors cycle by the count before adding; with 4 auto colors and 5 existing
				// series, the new series gets index 1.
				val.Line.Color = myChartContext.Settings.AutoAssignColors[mySeries.Count % myChartContext.Settings.AutoAssignColors.Length];
				ChartSeriesHeader header = new ChartSeriesHeader (val, myChartContext, myChartContext.PlotArea);
				AddSeriesHeader(header);
				OnDataChanged();
			}
			return val;
		}

		public IChartSeries GetSeries(IChartPointDataSource dataSource)
		{
			foreach (IChartSeriesHeader header in mySeries)
			{
				if (header.ChartSeries.DataSource == dataSource)
				{
					return header.ChartSeries;
				}
			}
			return null;
		}

		public ArrayList GetSeries()
		{
			ArrayList val = new ArrayList();
			foreach (IChartSeriesHeader header in mySeries)
			{
				val.Add(header.ChartSeries);
			}
			return val;
		}

		public void RemoveSeries(IChartPointDataSource dataSource)
		{
			// The loop breaks right after the removal, because continuing to enumerate an
			// ArrayList after Remove throws.
			foreach (IChartSeriesHeader header in mySeries)
			{
				if (header.ChartSeries.DataSource == dataSource)
				{
					RemoveSeriesHeader(header);
					OnDataChanged();
					break;
				}
			}
		}

		public event DalleZo.Utility.VoidFunction OnDataChangedEvent;
		#endregion

		#region IChartSeriesHeaderContainer Members

		public ArrayList GetSeriesHeaders()
		{
			return mySeries;
		}

		public void AddSeriesHeader(IChartSeriesHeader header)
		{
			mySeries.Add (header);
			myChartContext.PlotArea.AddSeriesHeader(header);
			myChartContext.InvalidatePlot();
		}

		public void RemoveSeriesHeader(IChartSeriesHeader header)
		{
			mySeries.Remove(header);
			myChartContext.PlotArea.RemoveSeriesHeader(header);
			DisposeHeader(header);
			myChartContext.InvalidatePlot();
		}

		public IChartSeriesHeader FindNearestSeries(Point point)
		{
			IChartSeriesHeader headerToShowData = null;
			PointData nearestPoint = new PointData (double.MaxValue, double.MaxValue);
			PointData p = new PointData (myChartContext.Measures.XToValue(point.X), myChartContext.Measures.YToValue(point.Y));
			// The tolerance is three pixels converted to Y units, so 0.5 value units per pixel
			// gives 1.5. X is scanned three pixels either side of the point, and the series whose
			// Y is within the tolerance and closest wins; on a tie, the later series wins.
			double distance = 3 * Math.Abs (myChartContext.Measures.YToValue(1) - myChartContext.Measures.YToValue(0));
			for(int curX = point.X - 3; curX <= point.X + 3; curX++)
			{
				double x = myChartContext.Measures.XToValue(curX);
				foreach (IChartSeriesHeader item in mySeries)
				{
					double curY = item.ChartSeries.GetYValue(x, myChartContext);
					if (double.IsNaN(curY))
					{
						continue;
					}
					curY = Math.Abs(p.y - curY);
					if (curY <= distance && curY <= nearestPoint.y)
					{
						nearestPoint.y = curY;
						headerToShowData = item;
					}
				}
			}
			return headerToShowData;
		}

		#endregion

		#region Private utils...
		private void AddDataSources()
		{
			foreach (IPointDataSource dataSource in myDataProvider.GetPointDataSources())
			{
				// Each source from the provider must also be an IChartPointDataSource, or the cast
				// throws.
				IChartPointDataSource chartDataSource = (IChartPointDataSource)dataSource;
				AddSeries (chartDataSource);
			}
		}

		private void DisposeHeader(IChartSeriesHeader header)
		{
			// Exceptions during disposal are swallowed, so one failing header does not stop the
			// removal of the rest.
			try
			{
				if (header.ChartSeries != null)
				{
					header.ChartSeries.OnDataChangedEvent -= new DalleZo.Utility.VoidFunction(OnDataChanged);
					header.ChartSeries.Dispose();
				}
				header.GetMyControl().Dispose();
			}
			catch (Exception)
			{
			}
		}

		private void ClearDataSources()
		{
			// Walks backward because RemoveSeriesHeader removes from this same list.
			for (int i = mySeries.Count - 1; i >= 0; i--)
			{
				RemoveSeriesHeader((IChartSeriesHeader)mySeries[i]);
			}
			mySeries.Clear();
		}

		public void OnDataChanged()
		{
			if (OnDataChangedEvent != null)
			{
				OnDataChangedEvent();
			}
		}

		public void OnDataSourcesChanged()
		{
			// Only new sources get series here, because AddSeries returns early for sources
			// already shown.
			AddDataSources();
		}

		public void OnRemoveDataSource(IPointDataSource dataSource)
		{
			foreach (IChartSeriesHeader header in mySeries)
			{
				if (header.ChartSeries.DataSource == dataSource)
				{
					RemoveSeriesHeader(header);
					OnDataChanged();
					break;
				}
			}
		}
		#endregion

		#region Data members...

		private IPointDataProvider myDataProvider;
		private IChartContext myChartContext;

		/// <summary>
		/// Holds IChartSeriesHeader items; GetSeriesHeaders returns this list itself, so callers
		/// see later changes.
		/// </summary>
		private ArrayList mySeries = new ArrayList();
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			ClearDataSources();
			if (myDataProvider != null)
			{
				myDataProvider.OnNewDataSourceEvent -= new DalleZo.Utility.VoidFunction (OnDataSourcesChanged);
				myDataProvider.OnRemoveDataSourceEvent -= new OnRemoveDataSourceHandler(OnRemoveDataSource);
			}
		}

		#endregion
	}
}
