using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.StripCalculator;
using DalleZo.Utility.Serialization;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// On the stand-in FS kit: the crude-oil root CL has the contracts CLH27 and CLM27
	/// (MarketData.txt).
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class StripCalculatorTests
	{
		private readonly StandInFsKit myFs;

		public StripCalculatorTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		private static string Cell(StripCalculator calc, int row, int column, out string text)
		{
			StripCellValue value = calc.GetCellValue(row, column);
			text = value.CellText;
			return value.StatusText;
		}

		[Fact]
		public void StripsAverageTheLastPricesOfConsecutiveMonths()
		{
			// The program hands its data kit to the analytics manager at start-up; instruments read
			// their records through it.
			RecordAnalyticsManager.Instance.BaseKit = myFs.Kit;

			StripCalculator calc = new StripCalculator(myFs.Kit, "CL", 3);
			StandInFsKit.PumpUntil(() => calc.IsDataReady);
			Assert.Equal(2, calc.RowCount);
			Assert.Equal("Mar 27", calc.GetColumnHeaderText(4));

			// Row r, strip column c averages months c to c + r: one month is its own last price.
			string text;
			Assert.Equal("Ok", Cell(calc, 0, 5, out text));
			Assert.Equal(myFs.Last("CLM27"), double.Parse(text, CultureInfo.InvariantCulture));
			Assert.Equal("Ok", Cell(calc, 1, 4, out text));
			Assert.Equal((myFs.Last("CLH27") + myFs.Last("CLM27")) / 2, double.Parse(text, CultureInfo.InvariantCulture), 2);

			// Past the last month the strip is shorter than asked for.
			Assert.Equal("Approximated with 1 (instead of 2) value", Cell(calc, 1, 5, out text));
			Assert.Equal(myFs.Last("CLM27"), double.Parse(text, CultureInfo.InvariantCulture));
			calc.Dispose();
		}

		[Fact]
		public void AStripCalculatorSavedWithAnUnreadableThemeReopensFittingItsColumns()
		{
			RecordAnalyticsManager.Instance.BaseKit = myFs.Kit;
			// A saved page whose theme can no longer be read: the window falls back to the default
			// theme.
			NamedValues saved = new NamedValues("Data");
			saved.Add("Root", "CL");
			saved.Add("ThemeAsString", "<Theme");
			HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
			writer.BeginWrite();
			writer.Serialize(writer.WriteStream, saved);
			writer.EndWrite();
			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			Hashtable context = new Hashtable();
			context[typeof(Kit)] = myFs.Kit;
			reader.Context = new StreamingContext(StreamingContextStates.All, context);
			reader.BeginRead(writer.ContentAsXml);
			StripCalcForm form = (StripCalcForm)new StripCalcTemplate().DeserializeForm(reader, reader.ReadStream);
			reader.EndRead();
			try
			{
				form.Show();
				GridControl grid = form.Controls.OfType<GridControl>().Single();
				// Its grid still lays out: the strips' columns are fitted to the window.
				StandInFsKit.PumpUntil(() => grid.Rows.Count == 2 && grid.Columns.Widths.Sum() <= grid.ClientSize.Width);
				Assert.False(grid.IsGridStructureSuspended);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void SaveAsStoresTheTypedNameAndSelectsATakenThemeOnceOverwritten()
		{
			ThemeRecordCollection themes = ThemeRecordCollection.GetInstance();
			StripCalcPropertyDialog dialog = new StripCalcPropertyDialog();
			try
			{
				dialog.SetTheme(themes.DefaultTheme.Clone());
				dialog.Show();
				ComboBox combo = Dialogs.Descendants(dialog).OfType<ComboBox>().Single(c => c.Name == "comboBoxTheme");
				MethodInfo saveAs = typeof(StripCalcPropertyDialog).GetMethod("actionSaveAs", BindingFlags.NonPublic | BindingFlags.Instance);
				string typed = null;
				// The name is typed into the Save As box; an overwrite is confirmed.
				Action<Form> answer = box =>
				{
					ComboBox name = Dialogs.Descendants(box).OfType<ComboBox>().FirstOrDefault();
					if (name != null)
						name.Text = typed;
					box.DialogResult = name != null ? DialogResult.OK : DialogResult.Yes;
				};
				foreach (string name in new[] { "Mine", "Mine 2", "Mine" })
				{
					typed = name;
					Dialogs.Answering(() => saveAs.Invoke(dialog, null), answer);
					Assert.True(themes.Contains(name));
					Assert.Equal(name, combo.Text);
				}
			}
			finally
			{
				dialog.Dispose();
				themes.DeleteTheme("Mine");
				themes.DeleteTheme("Mine 2");
				ThemeRecordCollection.ReleaseInstance();
			}
		}
	}
}
