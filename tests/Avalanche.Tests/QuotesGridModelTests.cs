using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.QuotesGrid;
using DalleZo.Avalanche.RecordSuite;
using Xunit;

namespace Avalanche.Tests
{
	public class QuotesGridModelTests
	{
		/// <summary>
		/// A kit without data: cells keep their symbols but subscribe to nothing.
		/// </summary>
		private class EmptyKit : Kit
		{
			public string KitPrefix { get { return ""; } }
			public void Dispose() { }
		}

		private static string RowText(QGridDataSource grid, int row, int columns)
		{
			string text = "";
			for (int c = 0; c < columns; c++)
				text += grid[row, c] == null ? "." : grid[row, c].SymbolName;
			return text;
		}

		[Fact]
		public void InsertingSymbolsShiftsTheRunOfCellsAndClearingShrinksTheGrid()
		{
			QGridDataSource grid = new QGridDataSource(new EmptyKit());
			grid.InsertSymbols(0, 0, new string[] { "A", "B", "C" });
			grid.InsertSymbols(0, 5, new string[] { "F" });
			Assert.Equal("ABC..F", RowText(grid, 0, 6));

			// Inserting pushes the adjoining cells right only up to the first empty column.
			grid.InsertSymbols(0, 1, new string[] { "X" });
			Assert.Equal("AXBC.F", RowText(grid, 0, 6));

			// Symbols past the last column are dropped.
			int last = QuotesGridDisplayControl.MAX_CELLS_X - 1;
			grid.InsertSymbols(0, last - 1, new string[] { "Y", "Z", "W" });
			Assert.Equal("Z", grid[0, last].SymbolName);
			Assert.Equal(last, grid.MaxColumnIndex);

			// Clearing cells brings the bounds back; a row left empty goes away.
			grid[0, last] = null;
			grid[0, last - 1] = null;
			Assert.Equal(5, grid.MaxColumnIndex);
			grid.InsertSymbols(3, 2, new string[] { "Q" });
			Assert.Equal(3, grid.MaxRowIndex);
			grid[3, 2] = null;
			Assert.Null(grid[3]);
			Assert.Equal(0, grid.MaxRowIndex);
			Assert.Equal(0, grid.MinColumnIndex);
		}

		[Fact]
		public void ACellClearedWhileItsRecordLivesOnHearsNoMoreUpdates()
		{
			FuturesTestKit kit = new FuturesTestKit();
			FuturesTestKit.Quote ibm = kit.Add("IBM");
			QGridDataSource grid = new QGridDataSource(kit);
			grid.InsertSymbols(0, 0, new string[] { "IBM", "IBM" });
			string changed = "";
			grid.DataChangedEvent += delegate(int row, int column, EChangeType type) { changed += column; };

			// The other cell keeps the record alive; only it reports the next trade.
			grid[0, 0] = null;
			ibm.Update(StandardRecordFields.LAST, new Price(121));
			Assert.Equal("1", changed);
		}
	}
}
