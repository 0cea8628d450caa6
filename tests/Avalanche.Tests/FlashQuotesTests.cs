/*
 * Tests the Flash Quotes board built from FuturesTestKit quotes. Open imitates the template,
 * giving quotes a status before and after the form is built. Reflection reaches the form's private
 * grid and data source. Cell reads a cell's text by column name and group, and Background draws
 * one cell into a bitmap and samples its colour. The tests cover futures rows with a totals row,
 * options paired by strike, tick flashing colours, and column widths fitted on opening.
 */
using System.Drawing;
using System.Reflection;
using DalleZo.Avalanche;
using DalleZo.Avalanche.FlashQuotes;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class FlashQuotesTests
	{
		/// <summary>
		/// Reads a private field of FlashQuotesForm by name and casts it to T.
		/// </summary>
		private static T Get<T>(FlashQuotesForm form, string name)
		{
			return (T)typeof(FlashQuotesForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		// The board for a symbol list, as the template builds it once the user has chosen. As from
		// a live kit, the quotes are still downloading then, and the board is built once they are in;
		// quotes already open elsewhere are in at once.
		private static FlashQuotesForm Open(FuturesTestKit kit, bool downloading, params FuturesTestKit.Quote[] quotes)
		{
			// The message queue is set up before any status change or form creation.
			MessageQueuePoster.Init();
			// Before the form exists, quotes are either downloading or already Ok. This gives the
			// two opening paths.
			foreach (FuturesTestKit.Quote quote in quotes)
				quote.SetStatus(downloading ? StatusCode.Downloading : StatusCode.Ok, new SimpleStatusDescription("Downloading"));
			// The downloader is asked for exactly the given symbols.
			FlashQuotesForm form = new FlashQuotesForm(kit, InstrumentInfoDownloader.Get(kit,
				new SRootOrSymbolSet { SymbolSet = System.Array.ConvertAll(quotes, q => q.Symbol) }));
			// Every quote turns Ok after the form exists, so the downloading path builds the board
			// only at this point.
			foreach (FuturesTestKit.Quote quote in quotes)
				quote.SetStatus(StatusCode.Ok, new SimpleStatusDescription("OK"));
			return form;
		}

		/// <summary>
		/// Finds a column by name and group. Options boards repeat a name in group 0 for calls and
		/// group 1 for puts. Other columns use -1.
		/// </summary>
		private static int Column(GridControl grid, string name, int group)
		{
			for (int c = 0; ; c++)
			{
				SFColumn col = (SFColumn)grid.Columns[c].ExtId;
				if (col.Name == name && col.GroupId == group)
					return c;
			}
		}

		/// <summary>
		/// The row's ExtId is the instrument and the column's ExtId is the column, and the
		/// instrument formats its own cell.
		/// </summary>
		private static string Cell(FlashQuotesForm form, int row, string name, int group = -1)
		{
			GridControl grid = Get<GridControl>(form, "myGrid");
			return ((IFlashQuotesInstrument)grid.Rows[row].ExtId).GetCellContentAsString(grid.Columns[Column(grid, name, group)].ExtId);
		}

		/// <summary>
		/// Draws one cell, through the data source's own DrawCell, into an 80x16 bitmap. Pixel
		/// (1,1), near the corner, is returned as the cell's background.
		/// </summary>
		private static int Background(FlashQuotesForm form, int row, string name)
		{
			GridControl grid = Get<GridControl>(form, "myGrid");
			int col = Column(grid, name, -1);
			using (Bitmap bitmap = new Bitmap(80, 16))
			{
				using (UniGraphics g = new UniGraphics(bitmap))
				{
					SCellDrawInfo info = new SCellDrawInfo { grid = grid, rowIndex = row, colIndex = col, g = g,
						extRowId = grid.Rows[row].ExtId, extColId = grid.Columns[col].ExtId, drawRect = new Rectangle(0, 0, 80, 16) };
					info.clipRect = info.drawRect;
					Get<FlashQuotesDataSource>(form, "myDataSource").DrawCell(info);
				}
				return bitmap.GetPixel(1, 1).ToArgb();
			}
		}

		private static FuturesTestKit.Quote Add(FuturesTestKit kit, string symbol, InstrumentType type, double last)
		{
			return kit.Add(symbol).Set(StandardRecordFields.TYPE, type).Set(StandardRecordFields.LAST, new Price(last));
		}

		[Fact]
		public void FuturesGetARowEachAndATotalsRowThatFollowsTheirVolume()
		{
			FuturesTestKit kit = new FuturesTestKit();
			FuturesTestKit.Quote f9 = Add(kit, "CLF9", InstrumentType.FUTURE, 70.12).Set(StandardRecordFields.VOLUME, 1200L).Set(StandardRecordFields.OPEN_INT, 300);
			FuturesTestKit.Quote g9 = Add(kit, "CLG9", InstrumentType.FUTURE, 69.5).Set(StandardRecordFields.VOLUME, 900L).Set(StandardRecordFields.OPEN_INT, 310);
			// The quotes are downloading when the board is chosen, so the rows appear once they
			// turn Ok.
			FlashQuotesForm form = Open(kit, true, f9, g9);

			Assert.Equal("CLF9", Cell(form, 0, "Symbol"));
			Assert.Equal("70.12", Cell(form, 0, "Last"));
			Assert.Equal("69.50", Cell(form, 1, "Last"));
			Assert.Equal("Totals:", Cell(form, 2, "Symbol"));
			// The totals row follows the futures rows: volume 1200 + 900 = 2100 and open interest
			// 300 + 310 = 610.
			Assert.Equal("2100", Cell(form, 2, "Volume"));
			Assert.Equal("610", Cell(form, 2, "OpenInt"));
			f9.Update(StandardRecordFields.VOLUME, 1500L);
			// After the update, 1500 + 900 = 2400, so the totals follow live changes.
			Assert.Equal("2400", Cell(form, 2, "Volume"));
			form.Dispose();
		}

		[Fact]
		public void OptionsArePairedIntoCallAndPutRowsByStrike()
		{
			FuturesTestKit kit = new FuturesTestKit();
			Add(kit, "CLF9", InstrumentType.FUTURE, 70);
			// Price: 0.5 for the 75 strike, 1.5 for the 70 call, 1.25 for the 70 put. symbol[4] is
			// 'C' or 'P', and Substring(5) is the strike: "CLF9C75" gives 75.
			FuturesTestKit.Quote[] options = System.Array.ConvertAll(new string[] { "CLF9C75", "CLF9P70", "CLF9C70" }, symbol =>
				Add(kit, symbol, InstrumentType.FUTUREOPTION, symbol.EndsWith("75") ? 0.5 : symbol[4] == 'C' ? 1.5 : 1.25)
					.Set(StandardRecordFields.IS_PUT, symbol[4] == 'P').Set(StandardRecordFields.RAW_STRIKE, int.Parse(symbol.Substring(5)))
					.Set(StandardRecordFields.OPTION_MONTH, 1).Set(StandardRecordFields.OPTION_YEAR, 2009).Set(StandardRecordFields.UND_INSTRUMENT, "CLF9"));
			FlashQuotesForm form = Open(kit, false, options);

			// Rows are ordered by strike, so 70 comes first although C75 was listed first.
			Assert.Equal("70", Cell(form, 0, "Strike"));
			// OPTION_MONTH 1 and OPTION_YEAR 2009 are shown as "Jan 2009".
			Assert.Equal("Jan 2009", Cell(form, 0, "MY"));
			Assert.Equal("1.50", Cell(form, 0, "Last", 0));
			Assert.Equal("1.25", Cell(form, 0, "Last", 1));
			Assert.Equal("75", Cell(form, 1, "Strike"));
			Assert.Equal("0.50", Cell(form, 1, "Last", 0));
			// Strike 75 has no put, so that side is empty.
			Assert.Equal("", Cell(form, 1, "Last", 1));
			form.Dispose();
		}

		[Fact]
		public void ALastTickFlashesItsCellInTheDirectionOfTheNetChangeAndANewHighFlashesTheHigh()
		{
			FuturesTestKit kit = new FuturesTestKit();
			FuturesTestKit.Quote f9 = Add(kit, "CLF9", InstrumentType.FUTURE, 70).Set(StandardRecordFields.NET_CHANGE, new Price(0.5));
			FlashQuotesForm form = Open(kit, true, f9);
			FlashQuotesDataSource source = Get<FlashQuotesDataSource>(form, "myDataSource");
			// The theme is cloned, changed and assigned back, so the board sees a new theme
			// object.
			ThemeRecord theme = source.Theme.Clone();
			theme.Direction.FlashCellName = "Last";
			theme.Direction.NewHLCellName = "High/Low";
			source.Theme = theme;
			form.Show();
			int white = Color.White.ToArgb(), up = Color.Green.ToArgb(), down = Color.Red.ToArgb();

			// The first tick only sets the baseline.
			f9.Update(StandardRecordFields.LAST, new Price(70));
			// The first tick only sets the baseline, so the cell stays white even though the value
			// is the same.
			Assert.Equal(white, Background(form, 0, "Last"));
			f9.Set(StandardRecordFields.NET_CHANGE, new Price(0.75)).Update(StandardRecordFields.LAST, new Price(70.25));
			// Last rises from 70 to 70.25 while net change goes to 0.75, and the Last cell turns
			// green.
			Assert.Equal(up, Background(form, 0, "Last"));
			// Only the cell named in FlashCellName flashes, so Change stays white.
			Assert.Equal(white, Background(form, 0, "Change"));
			f9.Set(StandardRecordFields.NET_CHANGE, new Price(0.25)).Update(StandardRecordFields.LAST, new Price(69.75));
			// Net change falls to 0.25 and last to 69.75, and the cell turns red.
			Assert.Equal(down, Background(form, 0, "Last"));

			f9.Update(StandardRecordFields.HIGH, new Price(71));
			// The first high only sets the baseline. Raising it from 71 to 72 flashes High green
			// and leaves Low white.
			Assert.Equal(white, Background(form, 0, "High"));
			f9.Update(StandardRecordFields.HIGH, new Price(72));
			Assert.Equal(up, Background(form, 0, "High"));
			Assert.Equal(white, Background(form, 0, "Low"));
			form.Dispose();
		}

		/// <summary>
		/// Takes the current width of every column, in column order.
		/// </summary>
		private static int[] Widths(GridControl grid)
		{
			int[] widths = new int[grid.Columns.Count];
			for (int c = 0; c < widths.Length; c++)
				widths[c] = grid.Columns[c].Width;
			return widths;
		}

		[Fact]
		public void ABoardOpensWithItsColumnsFittedToTheirContent()
		{
			// Quotes still downloading when the board is chosen, and quotes already in.
			foreach (bool downloading in new[] { true, false })
			{
				// Each pass uses a fresh kit and board, so the two opening paths don't share
				// state.
				FuturesTestKit kit = new FuturesTestKit();
				FlashQuotesForm form = Open(kit, downloading, Add(kit, "CLF9", InstrumentType.FUTURE, 70.12));
				GridControl grid = Get<GridControl>(form, "myGrid");
				FlashQuotesDataSource source = Get<FlashQuotesDataSource>(form, "myDataSource");
				int[] opened = Widths(grid);
				source.BestFitColumns();
				// Fitting the columns again changes no width, so the board already opened with
				// fitted columns on both paths.
				Assert.Equal(Widths(grid), opened);
				form.Dispose();
			}
		}
	}
}
