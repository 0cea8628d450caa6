/*
 * Combines several point data sources into a grid. Column 0 holds the distinct X values of all
 * sources, sorted, and each further column holds one source's Y value at those X values, shown as
 * empty text where the value is NaN. The X list is rebuilt whenever a source is added, removed or
 * reports changed data, and additions and removals are passed on through provider events. When
 * SameXValues is set, only the first source's X values are used, in their own order.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.OptionSource
{
	public class CommonPointDataProvider : IGridPointDataProvider, IDisposable
	{
		public bool SameXValues
		{
			get
			{
				return myIsSameXValue;
			}
			set
			{
				if (myIsSameXValue == value)
				{
					return;
				}
				myIsSameXValue = value;
				// Turning the flag on does not recollect, so the X list stays as it is until the
				// next change.
				if (!myIsSameXValue)
				{
					CollectRowValues();
				}
			} 
		}

		public CommonPointDataProvider()
		{
			myPointDataSources = new ArrayList();
			myXValueFormatter = new ValueFormatter(EUpDownType.Decimal, 2);
			myYValueFormatter = new ValueFormatter(EUpDownType.Decimal, 2);
			myRowValues = new ArrayList();
			myZeroColumnHeader = "Test";
		}

		#region IPointDataProvider Members

		public event DalleZo.Utility.VoidFunction OnNewDataSourceEvent;
		public event OnRemoveDataSourceHandler OnRemoveDataSourceEvent;
		public IPointDataSource [] GetPointDataSources()
		{
			return (IPointDataSource[])myPointDataSources.ToArray(typeof(IPointDataSource));
		}

		/// <summary>
		/// You can use this method to set new data sources. Previously registered data sources will be unregistered.
		/// </summary>
		/// <param name="dataSources"></param>
		public void SetPointDataSources(IPointDataSource [] dataSources)
		{
			// Old sources are removed, with their removal events, before the new set is added; one
			// added event follows for the whole set.
			RemoveAllDataSources();
			myPointDataSources.AddRange(dataSources);
			foreach (IPointDataSource dataSource in dataSources)
			{
				dataSource.OnDataChangedEvent += new DalleZo.Utility.VoidFunction(CollectRowValues);
			}
			CollectRowValues();
			FireAdded();
		}
		
		public ValueFormatter XValueFormatter
		{
			get
			{
				return myXValueFormatter;
			}
		}

		public ValueFormatter YValueFormatter
		{
			get
			{
				return myYValueFormatter;
			}
		}

		public void AddDataSource(IPointDataSource dataSource)
		{
			if (dataSource == null)
			{
				return;
			}
			myPointDataSources.Add(dataSource);
			dataSource.OnDataChangedEvent += new DalleZo.Utility.VoidFunction(CollectRowValues);
			CollectRowValues();
			FireAdded();
		}

		/// <summary>
		/// To unregister particular data source.
		/// </summary>
		/// <param name="dataSource"></param>
		public void RemoveDataSource(IPointDataSource dataSource)
		{
			if (dataSource == null)
			{
				return;
			}
			myPointDataSources.Remove(dataSource);
			dataSource.OnDataChangedEvent -= new DalleZo.Utility.VoidFunction(CollectRowValues);
			CollectRowValues();
			FireRemoved(dataSource);
		}

		/// <summary>
		/// To unregister all registered data sources.
		/// </summary>
		public void RemoveAllDataSources()
		{
			// The list is swapped out first, so the X values are rebuilt empty before any removal
			// event fires and listeners querying the grid see no rows.
			ArrayList tmp = myPointDataSources;
			myPointDataSources = new ArrayList();
			CollectRowValues();
			foreach (IPointDataSource dataSource in tmp)
			{
				dataSource.OnDataChangedEvent -= new DalleZo.Utility.VoidFunction(CollectRowValues);
				FireRemoved(dataSource);
			}
			tmp.Clear();
		}

		#endregion	

		#region Fire events...
		private void FireAdded()
		{
			if (OnNewDataSourceEvent != null)
			{
				OnNewDataSourceEvent();
			}
		}

		private void FireRemoved(IPointDataSource dataSource)
		{
			if (OnRemoveDataSourceEvent != null)
			{
				OnRemoveDataSourceEvent(dataSource);
			}
		}
		#endregion

		private void CollectRowValues()
		{
			myRowValues.Clear();
			foreach (IPointDataSource dataSource in myPointDataSources)
			{
				foreach (PointData item in dataSource.GetData())
				{
					myRowValues.Add(item.x);
				}
				// Returning after the first source skips sorting and deduplication.
				if (myIsSameXValue)
				{
					return;
				}
			} 
			//cleanup...
			myRowValues.Sort();
			// Deduplication in place over the sorted list: i marks the last kept value and j scans
			// ahead. For 1,1,2,3,3 the prefix becomes 1,2,3, i ends at 2, and the tail from index
			// 3 is removed. An empty list gives i = 1, so nothing is removed.
			int i = 0;
			for (int j = 1; j < myRowValues.Count; j++)
			{
				if ((double)myRowValues[i] == (double)myRowValues[j])
				{
					continue;
				}

				if (++i != j)
				{
					myRowValues[i] = myRowValues[j];
				}
			}
			if (++i < myRowValues.Count)
			{
				myRowValues.RemoveRange(i, myRowValues.Count - i);
			}
		}

		#region IGridPointDataProvider Members

		public event DalleZo.Utility.VoidFunction OnHeaderChanged;

		public int ColCount
		{
			get
			{
				// One column per source plus the X column; with no sources there is no X column
				// either.
				return myPointDataSources.Count == 0 ? 0 : myPointDataSources.Count + 1;
			}
		}

		public int RowCount
		{
			get
			{
				return myRowValues.Count;
			}
		}

		public string ZeroColumnHeader
		{
			get
			{
				return myZeroColumnHeader;
			}
			set
			{
				if (myZeroColumnHeader != value)
				{
					myZeroColumnHeader = value;
					if (OnHeaderChanged != null)
					{
						OnHeaderChanged();
					}
				}
			}
		}

		public string GetHeader(int colIndex)
		{
			string val = null;
			if (colIndex >= 0 && colIndex < ColCount)
			{
				if (colIndex == 0)
				{
					val = myZeroColumnHeader;
				}
				else
				{
					val = ((IPointDataSource)myPointDataSources[colIndex - 1]).ShortName;
				}
			}
			return val;
		}

		public double GetCell(int rowIndex, int colIndex)
		{
			double val = double.NaN;
			if (colIndex >= 0 && colIndex < ColCount && rowIndex >= 0 && rowIndex < RowCount)
			{
				if (colIndex == 0)
				{
					val = (double)myRowValues[rowIndex];
				}
				else
				{
					// The cast throws if a source is not also an IGridPointDataSource.
					val = ((IGridPointDataSource)myPointDataSources[colIndex - 1]).GetYValue((double)myRowValues[rowIndex]);
				}
			}
			return val;
		}

		public string GetCellFormatted(int rowIndex, int colIndex)
		{
			double val = GetCell(rowIndex, colIndex);
			string s = "";
			if (!double.IsNaN(val))
			{
				if (colIndex == 0)
				{
					s = myXValueFormatter.Format(val);
				}
				else
				{
					s = myYValueFormatter.Format(val);
				}
			}
			return s;
		}
		#endregion

		#region Data members
		private ArrayList myPointDataSources;// IPointDataSource
		private ValueFormatter myXValueFormatter;
		private ValueFormatter myYValueFormatter;
		private ArrayList myRowValues;
		private string myZeroColumnHeader;
		private bool myIsSameXValue = false;
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			RemoveAllDataSources();
		}
		#endregion

	}
}
