using System;
using System.Collections;
using System.Windows.Forms;

namespace DalleZo.Utility
{
	/// <summary>
	/// Columns and rows of text that a MultiChoiceList shows, and the sorter of its items: by
	/// default the text of the sorting column, compared in the sort order.
	/// </summary>
	public abstract class MultiChoiceListContentBase : IComparer
	{
		/// <summary>
		/// The objects the rows were made from, for subclasses that sort by them.
		/// </summary>
		protected object myOriginalData;
		/// <summary>
		/// Int32.MinValue (Value.UndefinedInt) while no column is sorted.
		/// </summary>
		protected int mySortingColumn = Int32.MinValue;
		protected SortOrder mySortOrder = SortOrder.None;

		private readonly ArrayList myColumnHeaders = new ArrayList();
		private readonly ArrayList myColumnAligns = new ArrayList();
		private readonly ArrayList myRows = new ArrayList();

		protected MultiChoiceListContentBase()
		{
		}

		protected void AddColumn(string header, HorizontalAlignment align)
		{
			myColumnHeaders.Add(header);
			myColumnAligns.Add(align);
		}

		/// <summary>
		/// Adds a row: one text per column.
		/// </summary>
		protected void AddRow(string[] cells)
		{
			Param.NotNull(cells);
			myRows.Add(cells);
		}

		public int ColumnCount
		{
			get { return myColumnHeaders.Count; }
		}

		public string GetColumnHeader(int column)
		{
			return (string)myColumnHeaders[column];
		}

		public HorizontalAlignment GetColumnAlign(int column)
		{
			return (HorizontalAlignment)myColumnAligns[column];
		}

		public int RowCount
		{
			get { return myRows.Count; }
		}

		public string[] GetRow(int row)
		{
			return (string[])myRows[row];
		}

		public object OriginalData
		{
			get { return myOriginalData; }
		}

		public int SortingColumn
		{
			get { return mySortingColumn; }
			set { mySortingColumn = value; }
		}

		public SortOrder Sorting
		{
			get { return mySortOrder; }
			set { mySortOrder = value; }
		}

		/// <summary>
		/// Compares two ListViewItems by the text of the sorting column; 0 while nothing is
		/// sorted.
		/// </summary>
		public virtual int Compare(object x, object y)
		{
			if (mySortingColumn < 0 || mySortOrder == SortOrder.None)
				return 0;
			string textX = CellText((ListViewItem)x);
			string textY = CellText((ListViewItem)y);
			int comp = String.Compare(textX, textY, StringComparison.CurrentCultureIgnoreCase);
			return (mySortOrder == SortOrder.Ascending) ? comp : -comp;
		}

		private string CellText(ListViewItem item)
		{
			return mySortingColumn < item.SubItems.Count ? item.SubItems[mySortingColumn].Text : "";
		}
	}
}
