/*
 * A ListView that sorts its own items: clicking a column header makes that column the first sort
 * key, and clicking it again flips between ascending and descending. The control is its own item
 * comparer. Items are compared column by column in the order held in mySortingOrder, using
 * upper-cased sub-item text, and Compare applies the Sorting direction to that result.
 */
#region Using directives

using System;
using System.Collections;

using System.Windows.Forms;

#endregion

namespace DalleZo.Utility.Controls
{
	public class SortableListView : ListView, IComparer
	{
		public SortableListView()
		{
			this.ColumnClick += new ColumnClickEventHandler(OnColumnClick);
			this.ListViewItemSorter = this;

		}
		public int SortingColumn
		{
			get { return mySortingColumn; }
			set
			{
				// The array is sized from the column count and resized whenever that count changes.
				if ( mySortingOrder == null || mySortingOrder.Length != this.Columns.Count )
					mySortingOrder = new int [this.Columns.Count];
				mySortingColumn = value;
				// The chosen column comes first and the others follow in index order; with 4
				// columns and SortingColumn = 2 the order is {2, 0, 1, 3}.
				mySortingOrder[0] = mySortingColumn;
				for ( int i = 1; i < this.Columns.Count; i ++ )
				{
					mySortingOrder[i] = i <= mySortingColumn ? i -1 : i;
				}

			}
		}
		private int InternalCompare(object x, object y)
		{
			ListViewItem itemX = x as ListViewItem;
			ListViewItem itemY = y as ListViewItem;
			// The order is rebuilt here as well, so columns added or removed after SortingColumn
			// was last set still get a full-length order.
			if ( mySortingOrder == null || mySortingOrder.Length != this.Columns.Count )
			{
				mySortingOrder = new int [this.Columns.Count];
				mySortingOrder[0] = mySortingColumn;
				for ( int i = 1; i < this.Columns.Count; i ++ )
				{
					mySortingOrder[i] = i <= mySortingColumn ? i -1 : i;
				}
			}
			for ( int i = 0; i < this.Columns.Count; i ++ )
			{
				if ( ( (mySortingOrder[i] < itemX.SubItems.Count)
					&& itemX.SubItems[mySortingOrder[i]] != null )
					&&
					( (mySortingOrder[i] < itemY.SubItems.Count)
					&& itemY.SubItems[mySortingOrder[i]] != null ) )
				{
					// Both texts are upper-cased first, so letter case never decides the order.
					int currentComparison =
						itemX.SubItems[mySortingOrder[i]].Text.ToUpper().CompareTo(
						itemY.SubItems[mySortingOrder[i]].Text.ToUpper());
					if ( currentComparison != 0 )
						return currentComparison;
				}
				else
				{
					// An item missing this sub-item sorts before one that has it; if both lack it,
					// the next column decides.
					if ( (mySortingOrder[i] >= itemX.SubItems.Count) || itemX.SubItems[mySortingOrder[i]] == null )
					{
						if ( ( (mySortingOrder[i] < itemY.SubItems.Count) && itemY.SubItems[mySortingOrder[i]] != null ) )
						{
							return -1;
						}
					}
					else
					{
						if ( ( (mySortingOrder[i] >= itemY.SubItems.Count) || itemY.SubItems[mySortingOrder[i]] == null ) )
						{
							return 1;
						}
					}
				}
				
			}
			return 0;
		}
		public int Compare(object x, object y)
		{
			if (this.Sorting == SortOrder.None)
				return 0;
			else if ( this.Sorting == SortOrder.Ascending)
				return InternalCompare(x,y);
			else
				return -InternalCompare(x,y);
		}

		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the current column only toggles direction, while a new column always starts
			// ascending.
			if ( mySortingColumn == e.Column )
			{
				if ( this.Sorting == SortOrder.Ascending )
					this.Sorting = SortOrder.Descending;
				else
					this.Sorting = SortOrder.Ascending;
			}
			else
			{
				this.SortingColumn = e.Column;
				this.Sorting = SortOrder.Ascending;
			}
			this.Sort();
		}
		private int mySortingColumn;
		private int [] mySortingOrder;
	}
}
