using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.OptionBoard;
using DalleZo.Avalanche.RecordSuite;
using Xunit;

namespace Avalanche.Tests
{
	public class OptionBoardTests
	{
		/// <summary>
		/// Lays out strikes 100 to 119 on a board showing five rows at the given underlyer price;
		/// returns for each displayed row whether it is highlighted as matching the price.
		/// </summary>
		private static bool[] MatchingRows(double price, bool showAll)
		{
			using (OBDisplayControl display = new OBDisplayControl())
			{
				display.DisplayState = EDisplayState.Full;
				display.Header.Items.Clear();
				display.Header.Items.Add(new HeaderItem("Call Last", EHorAlign.Right, 10, StandardRecordFields.LAST));
				display.LinesToDisplay = 5;
				display.ShowAllSymbols = showAll;
				OBDataSource source = new OBDataSource(null);
				OBRowDataSource[] rows = new OBRowDataSource[20];
				for (int i = 0; i < rows.Length; i++)
					rows[i] = source.CreateRowDataSource(null, null, 100 + i);
				display.SetGridDataSources(rows);
				display.SetMatchingPrice(price);

				PrintCell[,] cells = display.Grid.GetPrintSnapshot();
				bool[] matching = new bool[cells.GetLength(0)];
				for (int i = 0; i < matching.Length; i++)
					matching[i] = cells[i, 0].IsMatching;
				return matching;
			}
		}

		[Fact]
		public void StrikesShownAreCentredOnTheUnderlyerPrice()
		{
			// The strike nearest the price is the middle one of the five shown.
			Assert.Equal(new[] { false, false, true, false, false }, MatchingRows(110.2, false));
			// Near the ends the window stops at the first or the last strike.
			Assert.Equal(new[] { false, true, false, false, false }, MatchingRows(101, false));
			Assert.Equal(new[] { false, false, false, true, false }, MatchingRows(117.9, false));
			// Halfway between two strikes both are highlighted.
			Assert.Equal(new[] { false, false, true, true, false }, MatchingRows(110.5, false));
			// Showing all strikes keeps every row.
			bool[] all = MatchingRows(110.2, true);
			Assert.Equal(20, all.Length);
			Assert.True(all[10]);
		}
	}
}
