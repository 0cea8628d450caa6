/*
 * A details-mode list view with a checkbox per row, filled from a MultiChoiceListContentBase that
 * also compares rows for sorting on header clicks. InitMultiChoice must run first, as header
 * clicks and sorting use its content. Each item's Tag keeps its original row index, so choices
 * read back stay correct after re-sorting.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using UtilityLibrary.Win32;

namespace DalleZo.Utility
{
	public class MultiChoiceList : ListView
	{
		public MultiChoiceList()
		{
			base.HideSelection = false;
			base.FullRowSelect = true;
			base.View = View.Details; 
			base.CheckBoxes = true;
			base.GridLines = true;
			base.HeaderStyle = ColumnHeaderStyle.Clickable;
			base.ColumnClick += new ColumnClickEventHandler(this.OnColumnClick);
			}

		public void InitMultiChoice(MultiChoiceListContentBase content, int[] initSelected)
		{
			myContent = content;
			// With the sorter detached, item positions equal row indices while initSelected is
			// applied; attaching it last sorts the finished list.
			base.ListViewItemSorter = null;
			base.Items.Clear();
			base.Columns.Clear();
			for (int i = 0; i < content.ColumnCount; i++)
				{
				// Width -2 sizes each column to fit its header text.
				base.Columns.Add(content.GetColumnHeader(i), -2, content.GetColumnAlign(i));
				}
			object originalData = content.OriginalData;
			for (int i = 0; i < content.RowCount; i++)
				{
				string[] rowData = content.GetRow(i);
				// Rows shorter than the column count get empty cells.
				ListViewItem item = base.Items.Add((rowData.Length > 0) ? rowData[0] : "");
				for (int j = 1; j < content.ColumnCount; j++)
					{
					item.SubItems.Add((rowData.Length > j) ? rowData[j] : "");
					}
				item.Tag = i;
				}
			foreach (int i in initSelected)
				{
				if (i < base.Items.Count)
					{
					base.Items[i].Checked = true;
					}
				}
			base.ListViewItemSorter = content;
		}

		public int[] GetMultiChoice()
		{
			int[] verified = new int[CheckedIndices.Count];
			for (int i = 0; i < CheckedIndices.Count; i++)
				{
				// Reads row indices from Tag rather than screen positions.
				verified[i] = (int)base.Items[CheckedIndices[i]].Tag;
				}
			return verified;
		}

		public int GetColumnWidth(int col)
		{
			return WindowsAPI.SendMessage(Handle, LVM_GETCOLUMNWIDTH, col, 0);
		}

		public int GetRowWidth()
		{
			int width = 0;
			for (int i = 0; i < base.Columns.Count; i++)
				{
				width += GetColumnWidth(i);
				}
			return width;
		}

		private int GetVisibleRowCount(IntPtr handle)
		{
			return WindowsAPI.SendMessage(handle, LVM_GETCOUNTPERPAGE, 0, 0);
		}

		public void FixColumnWidths()
		{
			int visibleRowCount = GetVisibleRowCount(Handle);
			// Scales every column by one ratio so together they fill the client width; e.g.
			// columns 100 and 50 wide in a 300-pixel client give ratio 2, making them 200 and 100.
			double ratio = ClientSize.Width / (double) GetRowWidth();
			for (int i = 0; i < base.Columns.Count; i++)
				{
				base.Columns[i].Width = (int) (GetColumnWidth(i) * ratio);
				}
		}

		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			BeginUpdate();
			try
				{
				// Clicking the current sort column flips the order; any other column starts
				// ascending.
				if (myContent.SortingColumn == e.Column)
					{
					if (myContent.Sorting == SortOrder.Ascending)
						{
						myContent.Sorting = SortOrder.Descending;
						}
					else
						{
						myContent.Sorting = SortOrder.Ascending;
						}
					}
				else
					{
					myContent.SortingColumn = e.Column;
					myContent.Sorting = SortOrder.Ascending;
					}
				myContent.SortingColumn = e.Column;
				this.Sort();
				}
			finally
				{
				EndUpdate();
				}
		}
 
		private static int LVM_FIRST = 0x1000;
		private static int LVM_GETCOLUMNWIDTH = LVM_FIRST + 29;
		private static int LVM_GETCOUNTPERPAGE = (LVM_FIRST + 40);

		private MultiChoiceListContentBase myContent;
	} // class MultiChoiceList
} // namespace DalleZo.Utility
