/*
 * Holds a point array that can be replaced at any time, raising a change event, and searches it by
 * X with either a binary or a linear search; both searches assume X is sorted ascending.
 */
namespace DalleZo.Avalanche.OptionSource
{
	public class PointDataSourceBase : IPointDataSource
	{
		protected volatile PointData[] myPointData;

		public bool UseInternalBinarySearch
		{
			get
			{
				return myUseInternalBinarySearch;
			}
			set
			{
				myUseInternalBinarySearch = value;
			}
		}

		protected int InternalBinarySearch(double xValue, int fromIndex, int toIndex)
		{
			if (myPointData == null || fromIndex > toIndex || fromIndex < 0 || toIndex > myPointData.Length - 1)
			{
				return -1;
			}
			int low = fromIndex;
			int high = toIndex;
			int mid = low;
			while (low <= high) 
			{
				// Taking low plus half the span keeps the midpoint from overflowing int, which low
				// + high could do.
				mid = low + (high - low) / 2;
				if (myPointData[mid].x ==  xValue)
				{
					return mid;
				}
				if (myPointData[mid].x > xValue)
				{
					high = mid - 1;
				}
				else
				{
					low = mid + 1;
				}
			}

			// Without an exact match, the last probed index is returned, which may lie on either
			// side; for X values 1, 3, 5, a search for 4 ends at index 2, and so does a search for
			// 6.
			return mid;
		}
		
		protected int InternalSimpleSearch(double xValue, int fromIndex, int toIndex)
		{
			if (myPointData == null || fromIndex > toIndex || fromIndex < 0 || toIndex > myPointData.Length - 1)
			{
				return -1;
			}
			int i = fromIndex;
			for (; i <= toIndex; i++)
			{
				if (myPointData[i].x >= xValue)
				{
					break;
				}
			}
			// If every X in the range is smaller, i ends at toIndex + 1.
			return i;
		}

		#region IPointDataChangedNotificator Members
		public event DalleZo.Utility.VoidFunction OnDataChangedEvent;

		public PointData[] GetData()
		{
			return myPointData;
		}

		public void SetData(PointData[] data)
		{
			myPointData = data;
			if (OnDataChangedEvent != null)
			{
				OnDataChangedEvent();
			}
		}

		#endregion

		#region IPointDataSource Members

		private string myShortName = "";
		public string ShortName
		{
			get
			{
				return myShortName;
			}
			set
			{
				myShortName = value;
			}
		}
	
		protected bool myUseInternalBinarySearch = true;

		#endregion
	
		public PointDataSourceBase()
		{
		}
	}
}
