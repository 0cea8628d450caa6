using System;

namespace DalleZo.Avalanche.OptionSource
{
	public class CommonPointDataSource : PointDataSourceBase, IChartPointDataSource, IGridPointDataSource
	{
		#region IPointDataSource Members

		public CommonPointDataSource()
		{
		}

		/// <remarks>This method can be used only if X values sorted in ascending order. You SHOULD handle -1 resut (end of search range) by yourself !!!</remarks>
		public int GetStartPointXIndex(double startPointXValue)
		{
			return GetStartPointXIndex(startPointXValue, 0, myPointData.Length - 1);
		}

		/// <remarks>This method can be used only if X values sorted in ascending order. You SHOULD handle -1 resut (end of search range) by yourself !!!</remarks>
		public int GetStartPointXIndex(double startPointXValue, int fromIndex, int toIndex)
		{
			// Both searches can land on the neighbour above xValue; the step below moves back so
			// the start never lies past the value.
			int pos = myUseInternalBinarySearch 
				? 
				InternalBinarySearch(startPointXValue, fromIndex, toIndex) 
				: 
				InternalSimpleSearch(startPointXValue, fromIndex, toIndex);

			if (pos >= 0 && myPointData[pos].x > startPointXValue)
			{
				// Clamped at 0, so a value below the first x still yields index 0.
				pos = Math.Max(0, pos - 1);
			}
			return pos;
		}

		/// <remarks>This method can be used only if X values sorted in ascending order</remarks>
		public int GetEndPointXIndex(double endPointXValue)
		{
			// Throws if no data has been set, as myPointData is dereferenced before the search
			// checks for null.
			return GetEndPointXIndex(endPointXValue, 0, myPointData.Length - 1);
		}
		
		/// <remarks>This method can be used only if X values sorted in ascending order</remarks>
		public int GetEndPointXIndex(double endPointXValue, int fromIndex, int toIndex)
		{
			int pos = myUseInternalBinarySearch 
				? 
				InternalBinarySearch(endPointXValue, fromIndex, toIndex) 
				: 
				InternalSimpleSearch(endPointXValue, fromIndex, toIndex);
			// Moves right when the probe landed below the value, so the range covers
			// endPointXValue. The simple search can return Length; that index is then used
			// unchecked above.
			if (pos >= 0 && myPointData[pos].x < endPointXValue)
			{
				pos = Math.Min(myPointData.Length - 1, pos + 1);
			}
			return pos;
		}


		/// <summary>
		/// Returns Y value for given X value or double.NaN if there is no point with given X value in data source
		/// </summary>
		/// <param name="xValue"></param>
		/// <returns></returns>
		public double GetYValue(double xValue)
		{
			// Only an exact x match counts; nearby x values give NaN, as there is no
			// interpolation.
			int pos = myUseInternalBinarySearch ? InternalBinarySearch(xValue, 0, myPointData.Length - 1) : InternalSimpleSearch(xValue, 0, myPointData.Length - 1);
			if (pos < 0 || myPointData[pos].x != xValue)
			{
				return double.NaN;
			}
			return myPointData[pos].y;
		}
		#endregion

	}
}
