/*
 * Drives the data table window, HistoricDataForm, over the StandInFsKit fixture. Tests open a
 * table for a symbol and an aggregation, answer the range dialog through Dialogs.Answering, and
 * compare the rows put on the clipboard or written to a file with the kit's market data. One test
 * saves and reloads a window through HierarchicalXmlFormatter, and another builds a historic
 * record over a kit that has no series. The constructor sets the invariant culture, and Dispose
 * restores both that culture and the template's form properties, so neither formatting nor
 * property changes carry over to later tests.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.HistoricData;
using DalleZo.Avalanche.HistoricRecord;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility.Serialization;
using StandInServers;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// Tests in the same xunit collection run one after another, not in parallel.
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class HistoricDataTests : IDisposable
	{
		private readonly StandInFsKit myKit;
		/// <summary>
		/// This clone is taken before any test replaces FormProperties, and Dispose installs it
		/// again.
		/// </summary>
		private readonly SHistoricDataProps mySavedProperties = HistoricDataTemplate.Instance.FormProperties.Clone();
		private readonly CultureInfo mySavedCulture = Thread.CurrentThread.CurrentCulture;

		public HistoricDataTests(StandInFsKit kit)
		{
			myKit = kit;
			// Puts prices and dates in the copied rows under the invariant culture so the expected
			// strings hold on any machine.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		public void Dispose()
		{
			HistoricDataTemplate.Instance.FormProperties = mySavedProperties;
			Thread.CurrentThread.CurrentCulture = mySavedCulture;
		}

		/// <summary>
		/// Edit > Copy with the range dialog answered by the given choices: the rows it puts on the
		/// clipboard.
		/// </summary>
		private static string[] Copy(HistoricDataForm form, Action<HistoricDataExportData> choose)
		{
			// The handler answers only the range dialog. It applies the caller's choices and sets
			// OK, which closes the modal dialog and lets the copy go on.
			Dialogs.Answering(() => Dialogs.Click(form, "OnMenuCopy"), dialog =>
			{
				if (dialog is HistoricDataExportData)
				{
					choose((HistoricDataExportData)dialog);
					dialog.DialogResult = DialogResult.OK;
				}
			});
			// Empty entries are removed, so a trailing line break adds no row.
			return Clipboard.GetText().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		}

		[Fact]
		public void TheDataTableCopiesTheLastBarsOfItsSymbol()
		{
			HistoricDataForm form = myKit.OpenDataTable("IBM", "Daily");
			try
			{
				Assert.StartsWith("Data Table (Daily)", form.Caption);
				// For the first expected row, the average column is (207.28 + 201.89 + 206.20) / 3
				// = 205.12.
				string[] rows = Copy(form, dialog =>
				{
					dialog.RangeOption = SHistoricDataProps.RangeOption.LastRecords;
					dialog.udLastRecords.Value = 3;
					dialog.chkLastRecordFirst.Checked = false;
				});
				// The last three days of IBM in MarketData.txt, oldest first, in the table's
				// columns: date, open, high, low, close, the high-low-close average, volume and
				// open interest.
				Assert.Equal(new string[]
				{
					"12/09/2026\t203.41\t207.28\t201.89\t206.20\t205.12\t4633562\t0",
					"12/10/2026\t206.53\t206.78\t205.82\t206.32\t206.31\t3028211\t0",
					"12/11/2026\t206.32\t211.38\t205.67\t209.29\t208.78\t4198010\t0",
				}, rows);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void TheDataTableOfAFormulaShowsTheFormulasValues()
		{
			// A formula in place of a symbol; the table shows its computed bars.
			HistoricDataForm form = myKit.OpenDataTable("=IBM*2", "Daily");
			try
			{
				string[] rows = Copy(form, dialog =>
				{
					dialog.RangeOption = SHistoricDataProps.RangeOption.LastRecords;
					// One record. Each expected field is IBM's last value doubled, e.g. open
					// 206.32 × 2 = 412.64, and this table has only date, open, high, low and
					// close.
					dialog.udLastRecords.Value = 1;
				});
				// IBM's last day doubled, field by field.
				Assert.Equal(new string[] { "12/11/2026\t412.64\t422.76\t411.34\t418.58" }, rows);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void TheDataTableExportsItsLastBarsToACommaDelimitedFile()
		{
			// The program keeps its export folder, and Mono's file dialog its recent files, in the
			// home folder: what this test makes there goes again.
			string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Keeps only the home paths that don't exist yet, so cleanup deletes what the test
			// made and nothing that was there before.
			string[] made = new string[] { "My DalleZo Workspaces", ".recently-used" }
				.Select(p => Path.Combine(home, p)).Where(p => !File.Exists(p) && !Directory.Exists(p)).ToArray();
			// A GUID in the name keeps runs from sharing an export file.
			string file = Path.Combine(Path.GetTempPath(), "data-table-" + Guid.NewGuid().ToString("N") + ".csv");
			SHistoricDataProps properties = HistoricDataTemplate.Instance.FormProperties.Clone();
			// Changed on a clone and installed before the form opens, so the new window takes the
			// setting; Dispose reinstalls the saved properties.
			properties.DefExportDataFilter = 2;
			HistoricDataTemplate.Instance.FormProperties = properties;
			HistoricDataForm form = myKit.OpenDataTable("IBM", "Daily");
			try
			{
				Dialogs.Answering(() => Dialogs.Click(form, "OnMenuExportData"), dialog =>
				{
					if (dialog is HistoricDataExportData)
					{
						((HistoricDataExportData)dialog).RangeOption = SHistoricDataProps.RangeOption.LastRecords;
						((HistoricDataExportData)dialog).udLastRecords.Value = 2;
						((HistoricDataExportData)dialog).chkLastRecordFirst.Checked = true;
						// After the range dialog, a save dialog titled "Export Data As" follows.
						dialog.DialogResult = DialogResult.OK;
					}
					else if (dialog.Text == "Export Data As")
					{
						// The name box holds "IBM-D" when the dialog opens; that text is replaced
						// by the temp path before Save is clicked.
						Dialogs.Descendants(dialog).OfType<ComboBox>().Single(c => c.Text == "IBM-D").Text = file;
						Dialogs.Descendants(dialog).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
					}
				});
				// With last record first, the newest day leads, and the fields are comma- and
				// space-separated.
				Assert.Equal(new string[]
				{
					"12/11/2026, 206.32, 211.38, 205.67, 209.29, 208.78, 4198010, 0",
					"12/10/2026, 206.53, 206.78, 205.82, 206.32, 206.31, 3028211, 0",
				}, File.ReadAllLines(file));
			}
			finally
			{
				form.Dispose();
				File.Delete(file);
				// Deletes only the paths recorded as missing before the test, either as a folder
				// tree or as a file.
				foreach (string path in made)
					if (Directory.Exists(path))
						Directory.Delete(path, true);
					else
						File.Delete(path);
			}
		}

		[Fact]
		public void CopiedRowsFollowTheChosenRangeAndOrder()
		{
			HistoricDataForm form = myKit.OpenDataTable("IBM", "Daily");
			try
			{
				// All records: every day the server has.
				string[] rows = Copy(form, dialog =>
				{
					dialog.RangeOption = SHistoricDataProps.RangeOption.AllRecords;
					dialog.chkLastRecordFirst.Checked = false;
				});
				// The kit's own data gives the expected row count and the first row's date.
				MarketData.Symbol ibm = myKit.Data.Find("IBM");
				Assert.Equal(ibm.Days.Count, rows.Length);
				Assert.StartsWith(ibm.Days[0].Time.ToString("MM/dd/yyyy") + "\t", rows[0]);

				// A from-to range, newest first.
				rows = Copy(form, dialog =>
				{
					// Both ends of the range are included, giving four days, with the newest
					// first.
					dialog.RangeOption = SHistoricDataProps.RangeOption.FromTo;
					dialog.dtpFrom.Value = new DateTime(2026, 12, 1);
					dialog.dtpTo.Value = new DateTime(2026, 12, 4);
					dialog.chkLastRecordFirst.Checked = true;
				});
				Assert.Equal(new string[] { "12/04/2026", "12/03/2026", "12/02/2026", "12/01/2026" }, rows.Select(r => r.Split('\t')[0]));

				// Two records up to a day, with two-digit years.
				rows = Copy(form, dialog =>
				{
					dialog.RangeOption = SHistoricDataProps.RangeOption.RecordsTo;
					// Two records ending at the up-to day, oldest first, with years printed as two
					// digits.
					dialog.udRecordsUntil.Value = 2;
					dialog.dtpUpTo.Value = new DateTime(2026, 12, 4);
					dialog.chkLastRecordFirst.Checked = false;
					dialog.chkFourDigitYears.Checked = false;
				});
				Assert.Equal(new string[] { "12/03/26", "12/04/26" }, rows.Select(r => r.Split('\t')[0]));
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ASavedDataTableReopensWithItsSymbolAggregationAndColumnOrder()
		{
			HistoricDataForm form = myKit.OpenDataTable("IBM", "Weekly");
			HistoricDataForm reloaded = null;
			try
			{
				// The user drags the volume column to the front.
				HeaderItemCollection columns = StandInFsKit.Table(form).Header.Items;
				// Index 6 is volume in the column order date, open, high, low, close, average,
				// volume, so after the move VOLUME is first.
				HeaderItem volume = columns[6];
				columns.RemoveAt(6);
				columns.AddAt(0, volume);
				string[] order = StandInFsKit.Table(form).Fields.Select(f => f.Name).ToArray();
				Assert.Equal("VOLUME", order[0]);

				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				// The form is written to the writer's stream between BeginWrite and EndWrite.
				HistoricDataTemplate.Instance.SerializeForm(writer, writer.WriteStream, form);
				writer.EndWrite();
				HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
				Hashtable context = new Hashtable();
				// Puts the kit in the streaming context under the key typeof(Kit) before
				// BeginRead.
				context[typeof(Kit)] = myKit.Kit;
				reader.Context = new StreamingContext(StreamingContextStates.All, context);
				reader.BeginRead(writer.ContentAsXml);
				reloaded = (HistoricDataForm)HistoricDataTemplate.Instance.DeserializeForm(reader, reader.ReadStream);
				reader.EndRead();

				Assert.Equal("IBM", reloaded.CurrentSymbol);
				Assert.StartsWith("Data Table (Weekly)", reloaded.Caption);
				// The reloaded table keeps the field order captured before the save.
				Assert.Equal(order, StandInFsKit.Table(reloaded).Fields.Select(f => f.Name));
			}
			finally
			{
				form.Dispose();
				// Stays null if the reload threw before assigning it.
				if (reloaded != null)
					reloaded.Dispose();
			}
		}

		/// <summary>
		/// A kit that has no time series for any symbol.
		/// </summary>
		private class NoSeriesKit : Kit, TimeSeriesFacet
		{
			public string KitPrefix { get { return "T"; } }
			public void Dispose() { }
			/// <summary>
			/// Returns null for every symbol, so nothing can supply bars.
			/// </summary>
			public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties) { return null; }
			public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties) { return new TimeSeriesField[0]; }
			public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties) { return TimeSeriesField.None; }
			public bool ThrottleTimeSeriesUpdates { get { return false; } set { } }
			public int TimeSeriesUpdatesPerSecond { get { return 0; } set { } }
			public SessionTimes GetSessionTimes(SymbolName symbol, int nSession) { return new SessionTimes(9, 0, 17, 0); }
			public bool GaplessIntraday { get { return false; } set { } }
			public bool UseCloseOnlyForDailyBars { get { return false; } set { } }
			public bool FixSettleRange { get { return false; } set { } }
		}

		[Fact]
		public void AHistoricLinkToABarIndexThatTheKitHasNoSeriesForEndsInError()
		{
			// The bar before the last daily bar of a symbol, as a spreadsheet link asks for it.
			HistoricRTDRecord record = new HistoricRTDRecord(new NoSeriesKit(), new SymbolName("IBM"), EFillOption.None, null,
				Value.UndefinedDateTime, Aggregation.Daily, null, 1, "IBM");
			// Bar index 1 cannot be served without a series, so the record ends in Error and does
			// not use a time series.
			Assert.Equal(StatusCode.Error, record.StatusCode);
			Assert.False(record.IsUsingTimeSeries());
		}
	}
}
