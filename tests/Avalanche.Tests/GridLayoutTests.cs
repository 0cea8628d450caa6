using System.Collections;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using Xunit;

namespace Avalanche.Tests
{
	public class GridLayoutTests
	{
		private class ByExtId : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((int)((GridRowHeader)x).ExtId).CompareTo((int)((GridRowHeader)y).ExtId);
			}
		}

		private static int[] RowIds(GridControl grid)
		{
			int[] ids = new int[grid.Rows.Count];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = (int)grid.Rows[i].ExtId;
			return ids;
		}

		[Fact]
		public void SortRowsOrdersOnlyTheGivenRangeInEitherDirection()
		{
			using (GridControl grid = new GridControl())
			{
				// No empty rows kept at the bottom: only the rows appended here.
				grid.TrailingEmptyRowsCount = 0;
				grid.AppendColumn(new GridColumnHeader("id", "Id", EHorAlign.Left, 50));
				foreach (int id in new[] { 5, 3, 9, 1, 3, 7 })
					grid.AppendRow(new GridRowHeader(id));

				grid.SortRows(0, 6, new ByExtId(), true);
				Assert.Equal(new[] { 1, 3, 3, 5, 7, 9 }, RowIds(grid));

				grid.SortRows(0, 6, new ByExtId(), false);
				Assert.Equal(new[] { 9, 7, 5, 3, 3, 1 }, RowIds(grid));

				// Rows outside the range keep their places.
				grid.SortRows(1, 3, new ByExtId(), true);
				Assert.Equal(new[] { 9, 3, 5, 7, 3, 1 }, RowIds(grid));
			}
		}

		[Fact]
		public void ColumnWidthsFollowTheirSharesOfTheTotal()
		{
			using (GridControl grid = new GridControl())
			{
				grid.AppendColumns(new GridColumnHeader[] {
					new GridColumnHeader("a", "A", EHorAlign.Left, 100),
					new GridColumnHeader("b", "B", EHorAlign.Right, 200),
					new GridColumnHeader("c", "C", EHorAlign.Center, 100) });

				grid.Columns.CalculatePercents();
				Assert.Equal(new[] { 0.25, 0.5, 0.25 }, grid.Columns.WidthPercents);

				// Each share is rounded on its own and the last column takes the remainder.
				grid.Columns.ApplyPercents(801);
				Assert.Equal(new[] { 200, 400, 201 }, grid.Columns.Widths);
				Assert.Equal(1, grid.Columns.IndexFromText("B"));

				// Widening a column takes the room from the columns to its right, in proportion.
				double[] percents = grid.Columns.WidthPercents;
				LengthPercentsCalculator.ForcePercentForResizing(ref percents, 0, 0.5);
				Assert.Equal(0.5, percents[0], 10);
				Assert.Equal(2 * percents[2], percents[1], 10);
				Assert.True(LengthPercentsCalculator.CheckPercents(percents));

				// A column can grow only as far as the others can shrink.
				percents = new[] { 0.25, 0.5, 0.25 };
				LengthPercentsCalculator.ForcePercentForResizing(ref percents, 0, 1.2);
				Assert.Equal(new[] { 1.0, 0.0, 0.0 }, percents);
			}
		}
	}
}
