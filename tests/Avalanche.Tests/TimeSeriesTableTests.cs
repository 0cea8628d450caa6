using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.HistoricData;
using DalleZo.Avalanche.TimeSeriesGUIUtils;
using DalleZo.Avalanche.TimeSeriesSuite;
using StandInServers;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	[Collection("Stand-in FS kit")]
	public class TimeSeriesTableTests
	{
		private readonly StandInFsKit myKit;

		public TimeSeriesTableTests(StandInFsKit kit)
		{
			myKit = kit;
		}

		private static Control Grid(TimeSeriesTabularDisplayControl table)
		{
			return table.Controls.Cast<Control>().Single(c => c.GetType().Name == "GridControl");
		}

		/// <summary>
		/// Paints the table's grid and gives the days of the rows it painted, in painting order.
		/// </summary>
		private static string[] Rows(TimeSeriesTabularDisplayControl table)
		{
			List<string> rows = new List<string>();
			table.RowBackgroundColorDelegate = it => { rows.Add(it.Time.ToString("MM-dd")); return Color.White; };
			Control grid = Grid(table);
			using (Bitmap page = new Bitmap(grid.Width, grid.Height))
			using (Graphics g = Graphics.FromImage(page))
				grid.GetType().GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(grid, new object[] { new PaintEventArgs(g, new Rectangle(0, 0, grid.Width, grid.Height)) });
			return rows.ToArray();
		}

		private static void Press(TimeSeriesTabularDisplayControl table, Keys key)
		{
			Control grid = Grid(table);
			grid.GetType().GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new KeyEventArgs(key) });
		}

		[Fact]
		public void TheTableShowsTheLatestBarsOfItsSeriesInTheSeriesColumns()
		{
			HistoricDataForm form = myKit.OpenDataTable("IBM", "Daily");
			try
			{
				TimeSeriesTabularDisplayControl table = StandInFsKit.Table(form);
				Assert.Equal(new string[] { "Date", "Open", "High", "Low", "Close", "HLC Avg", "Volume", "Open Interest" }, table.ColumnNames);
				// A row for each day the grid has room for, up to the last one; it starts on the
				// last bar.
				string[] rows = Rows(table);
				List<MarketData.Bar> days = myKit.Data.Find("IBM").Days;
				Assert.True(rows.Length > 10);
				Assert.Equal(days.Skip(days.Count - rows.Length).Select(d => d.Time.ToString("MM-dd")), rows);
				Assert.True(table.IsOnLastBar);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void TheCursorKeysAndTheFilterChooseTheRowsShown()
		{
			HistoricDataForm form = myKit.OpenDataTable("IBM", "Daily");
			try
			{
				TimeSeriesTabularDisplayControl table = StandInFsKit.Table(form);
				// A time near the first bar shows the bars up to it, and then the end of the data.
				table.Time = new DateTime(2026, 9, 16);
				Assert.Equal(new string[] { "09-14", "09-15", "09-16" }, Rows(table));
				Assert.False(table.IsOnLastBar);

				// Down goes a bar back from the last bar; up comes forward again, back onto it.
				table.GotoLastTime();
				Assert.Equal("12-11", Rows(table).Last());
				Press(table, Keys.Down);
				Press(table, Keys.Down);
				Assert.Equal("12-09", Rows(table).Last());
				Assert.False(table.IsOnLastBar);
				Press(table, Keys.Up);
				Press(table, Keys.Up);
				Assert.Equal("12-11", Rows(table).Last());
				Assert.True(table.IsOnLastBar);

				// Rows the filter hides are neither shown nor stepped on.
				table.FilterDataDelegate = it => it.Time.DayOfWeek == DayOfWeek.Monday;
				table.Time = new DateTime(2026, 9, 22);
				Assert.Equal(new string[] { "09-15", "09-16", "09-17", "09-18", "09-22" }, Rows(table));
				Press(table, Keys.Down);
				Assert.Equal(new string[] { "09-15", "09-16", "09-17", "09-18" }, Rows(table));

				// In ascending order the newest row is at the bottom, and down goes forward.
				table.FilterDataDelegate = null;
				table.SortAscending = true;
				Press(table, Keys.Down);
				Assert.Equal("09-21", Rows(table).Last());
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ASavedColumnOrderIsPutBackWhenItStillFitsTheSeries()
		{
			HistoricDataForm form = myKit.OpenDataTable("IBM", "Daily");
			try
			{
				// What a reopened data table hands its table: the saved columns and its symbol's data.
				TimeSeriesTabularDisplayControl table = StandInFsKit.Table(form);
				object shown = typeof(HistoricDataForm).GetField("mySymbol", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				Func<string, object> get = member => shown.GetType().GetMethod(member).Invoke(shown, null);
				Action<TimeSeriesField[]> reopen = saved => table.SetFieldsAndDataSource(saved, (ChartDataSource)shown.GetType().GetProperty("ChartDataSource").GetValue(shown),
					(TimeSeries)get("GetTimeSeries"), (LiveFormatDef)get("GetFormatDef"), (TimeZoneOffset)get("GetTimeZoneOffset"));
				string[] natural = table.Fields.Select(f => f.Name).ToArray();
				TimeSeriesField[] reversed = Enumerable.Reverse(table.Fields).ToArray();

				reopen(reversed);
				Assert.Equal(reversed.Select(f => f.Name), table.Fields.Select(f => f.Name));
				// The rows are still sorted by the date column, now the last one.
				Assert.Equal(natural.Length - 1, table.Header.SortByColumn);

				// An order saved for other columns is dropped.
				reopen(reversed.Skip(1).ToArray());
				Assert.Equal(natural, table.Fields.Select(f => f.Name));
			}
			finally
			{
				form.Dispose();
			}
		}
	}
}
