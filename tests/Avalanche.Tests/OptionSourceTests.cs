using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.OptionSource;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// The option source on the stand-in FS kit: the crude-oil root CL has options on CLM27 struck at
	/// 60 and 65 (MarketData.txt).
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class OptionSourceTests
	{
		private readonly StandInFsKit myFs;

		public OptionSourceTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		/// <summary>
		/// Opens an option source window and sets its search query, as the menu of another window
		/// does; returns once the search has finished and, when it found options, once their records
		/// are in and every line takes its prices from the last trades (Update Mode › Last).
		/// </summary>
		private IOSRecordSet Open(string query, out OSForm form)
		{
			form = (OSForm)OSFormTemplate.Instance.NewForm(myFs.Kit);
			new OnSetSymbol(query).Do(form);
			IOSRecordSet set = ((OSDataSource)form.ActiveDataSource).RecordSet;
			StandInFsKit.PumpUntil(() => set.IsError || set.IsReady && set.AllOptions != null);
			if (!set.IsError)
			{
				StandInFsKit.PumpUntil(() => set.AllOptions.All(o => !double.IsNaN(o.UserStrike.AsDouble)));
				set.FirstUnderlier.UpdateFieldValue(OSFields.U, "Last");
				foreach (OSOptionRecord option in set.AllOptions)
					option.UpdateFieldValue(OSFields.U, "Last");
			}
			return set;
		}

		/// <summary>
		/// The last price of a symbol in the data file.
		/// </summary>
		private double Last(string symbol)
		{
			return myFs.Data.Find(symbol).Days.Last().Close / 100.0;
		}

		[Fact]
		public void TheWindowListsTheChainAroundTheUnderlyerWithImpliedVolatilityAndGreeks()
		{
			OSForm form;
			IOSRecordSet set = Open("CL", out form);
			try
			{
				Assert.Equal("CLM27", set.FirstUnderlier.Symbol);
				// Out of the money around the future's 63.45: the put below, the call above.
				Assert.Equal(new[] { "CLM27C65", "CLM27P60" }, set.AllOptions.Select(o => o.Symbol).OrderBy(o => o).ToArray());
				Assert.All(set.AllOptions, o => Assert.True(o.IsPutOption ? o.UserStrike.AsDouble < Last("CLM27") : o.UserStrike.AsDouble > Last("CLM27")));

				// The volatility implied by each option's last price, and its delta.
				OSOptionRecord call = set.AllOptions.First(o => o.Symbol == "CLM27C65");
				Assert.InRange(call.Volatility.DoubleValue, 0.2, 0.4);
				Assert.InRange(call.Delta.DoubleValue, 0.4, 0.6);
				OSOptionRecord put = set.AllOptions.First(o => o.Symbol == "CLM27P60");
				Assert.InRange(put.Volatility.DoubleValue, 0.2, 0.4);
				Assert.InRange(put.Delta.DoubleValue, -0.45, -0.25);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void PositionsEnteredOnTheLinesAreSummedOnTheTotalLine()
		{
			OSForm form;
			IOSRecordSet set = Open("CL", out form);
			try
			{
				OSOptionRecord call = set.AllOptions.First(o => o.Symbol == "CLM27C65");
				OSOptionRecord put = set.AllOptions.First(o => o.Symbol == "CLM27P60");
				Assert.True(call.UpdateFormattedFieldValue(OSFields.Qty, "-3"));
				Assert.True(put.UpdateFormattedFieldValue(OSFields.Qty, "2"));
				Assert.True(set.FirstUnderlier.UpdateFormattedFieldValue(OSFields.Qty, "1"));
				// Bought at the market, a position starts with no profit; the call was sold at 2.
				Assert.Equal(0, put.TotalProfit.AsDouble, 6);
				Assert.True(call.UpdateFormattedFieldValue(OSFields.Price, "2.00"));

				OSTotalRecord total = set.TotalRecord;
				Assert.Equal(0, total.TotalQuantity);
				Assert.Equal(6, total.TotalAbsQuantity);
				Assert.Equal(-3 * call.Delta.DoubleValue + 2 * put.Delta.DoubleValue + 1, total.Delta.DoubleValue, 6);
				Assert.Equal(-3 * (Last("CLM27C65") - 2), total.TotalProfit.AsDouble, 3);
				Assert.False(set.IsZeroQuantity);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ImportedPositionsTakeTheirPricesAndLeaveAnEmptyPriceUnset()
		{
			// A position file as the grid export writes it, imported on a machine with comma
			// decimals: the call's price is 2.5, the put's price cell is empty.
			string file = Path.Combine(Path.GetTempPath(), "positions-" + Guid.NewGuid().ToString("N") + ".csv");
			File.WriteAllText(file, "Symbol,Qty,Price\r\nCLM27,,\r\nCLM27C65,-3,2.5\r\nCLM27P60,2,\r\n");
			// The program hands its data kit to the analytics manager at start-up; the import finds
			// the columns by their field names there.
			RecordAnalyticsManager.Instance.BaseKit = myFs.Kit;
			OSForm form = (OSForm)OSFormTemplate.Instance.NewForm(myFs.Kit);
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				OSImportInfo importInfo = new OSImportInfo();
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				Assert.True(importInfo.ImportFile(file));
				Thread.CurrentThread.CurrentCulture = culture;
				UndoBuffer.Get.AddTopObject(form);
				form.ActionImportTab(importInfo);
				IOSRecordSet set = ((OSDataSource)form.ActiveDataSource).RecordSet;
				StandInFsKit.PumpUntil(() => set.IsError || set.IsReady && set.AllOptions != null);
				OSOptionRecord call = set.AllOptions.First(o => o.Symbol == "CLM27C65");
				OSOptionRecord put = set.AllOptions.First(o => o.Symbol == "CLM27P60");
				Assert.Equal(-3, call.PositionQuantity);
				Assert.Equal(2.5, call.PositionPrice.AsDouble, 6);
				Assert.Equal(2, put.PositionQuantity);
				Assert.True(put.PositionPrice.IsUndefined());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				File.Delete(file);
				form.Dispose();
			}
		}

		[Fact]
		public void AnalyzeGivesTheProfitOfAPositionOverTheFuturesPrice()
		{
			OSForm form;
			IOSRecordSet set = Open("CL", out form);
			try
			{
				OSOptionRecord call = set.AllOptions.First(o => o.Symbol == "CLM27C65");
				Assert.True(call.UpdateFormattedFieldValue(OSFields.Qty, "1"));
				OSControl control = form.OSControls[0];
				UndoBuffer.Get.AddTopObject(form);
				control.ShowTest = true;

				// Today's line is at no profit at the future's price, where the call was bought; the
				// last, at expiry, is the call's payoff less its price.
				OSPointSeries[] lines = control.TestControl.OSCalculator.Result;
				OSPoint atMarket = lines[0].Points.OrderBy(p => Math.Abs(p.X.AsPrice.AsDouble - Last("CLM27"))).First();
				Assert.Equal(0, atMarket.Y.Profit, 1);
				Assert.All(lines.Last().Points, p => Assert.Equal(Math.Max(p.X.AsPrice.AsDouble - 65, 0) - Last("CLM27C65"), p.Y.Profit, 6));

				// The drawing tools toolbar, activated with the window, checks the tool the chart takes.
				AvalancheFormBase.ActiveAvalancheForm = form;
				OSToolbar_DrawingTools toolbar = new OSToolbar_DrawingTools();
				toolbar.OnEasyActivated();
				control.ChangeChartTool(OSChartTools.Line);
				Assert.Equal(new[] { false, true, false, false, false, false }, OSChartTools.All.Select((t, i) => ((EasyToolbarCheckButton)toolbar.EasyGetToolbarItemAt(i)).Checked));
				toolbar.OnEasyDeactivating();

				// Cross tracking from the chart's menu, resting at one pixel: when the profit axis is
				// fitted to a larger position, the crosshair reads the value at its pixel again.
				form.Size = new System.Drawing.Size(900, 700);
				form.Show();
				Chart chart = Dialogs.Descendants(control.TestControl).OfType<Chart>().First();
				chart.GetContextMenuForObject(chart).MenuItems.Cast<MenuItem>().First(m => m.Text == "Tracking").MenuItems.Cast<MenuItem>().First(m => m.Text == "Cross Tracking").PerformClick();
				DataInfoTool tool = (DataInfoTool)chart.ActiveTool;
				StandInFsKit.PumpUntil(() => chart.YAxis.AxisSettings.MaxValue < 50 && chart.Measures.ValueScalesValid);
				tool.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 100, 60, 0));
				Assert.True(call.UpdateFormattedFieldValue(OSFields.Qty, "5"));
				StandInFsKit.PumpUntil(() => chart.YAxis.AxisSettings.MaxValue > 50 && chart.Measures.ValueScalesValid);
				Assert.Equal(chart.Measures.YToValue(chart.YAxis.ClientSize.Height - tool.CurrentPosition.Y), tool.Data.y, 6);
			}
			finally
			{
				AvalancheFormBase.ActiveAvalancheForm = null;
				form.Dispose();
			}
		}

		[Fact]
		public void ANewValuationDateAndOptionSelectionAreAppliedTogether()
		{
			OSForm form;
			IOSRecordSet set = Open("CL", out form);
			try
			{
				UndoBuffer.Get.AddTopObject(form);
				OSControlParams cp = form.OSControls[0].GetControlParams();
				cp.UserValuationDate = Date.Today + 30;
				cp.OptionSelectionMode = OSOptionSelectionMode.CallsOnly;
				form.OSControls[0].ApplyControlParams(cp);

				Assert.Equal(Date.Today + 30, form.OSControls[0].GetControlParams().UserValuationDate);
				Assert.Equal(new[] { "CLM27C60", "CLM27C65" }, set.AllOptions.Select(o => o.Symbol).OrderBy(o => o).ToArray());
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void AbbreviatedColumnNamesLeaveAnInsertedEmptyColumnBlank()
		{
			OSForm form;
			Open("CL", out form);
			try
			{
				UndoBuffer.Get.AddTopObject(form);
				OSDataSource source = (OSDataSource)form.ActiveDataSource;
				source.InsertEmptyColumn(1);
				source.AbbreviatedColumnHeaders = true;

				GridControl grid = form.OSControls[0].Grid;
				Assert.Equal(new[] { "", "Qty", "Pr", "Upd" }, Enumerable.Range(1, 4).Select(i => grid.Columns[i].Text).ToArray());
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void KeysTypedBeforeASearchGoToTheSymbolEntryAsTheirCharacters()
		{
			OSForm form = (OSForm)OSFormTemplate.Instance.NewForm(myFs.Kit);
			try
			{
				string typed = "";
				form.OSControls[0].OnAlNumPressed += key => typed += key;
				foreach (Keys key in new[] { Keys.C, Keys.L, Keys.NumPad1, Keys.D2, Keys.OemPeriod, Keys.F5, Keys.Left })
					form.OSControls[0].PreviewKey(new KeyEventArgs(key));
				Assert.Equal("CL12.", typed);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void ACopiedThemeKeepsItsSimulationFontsWhenTheOriginalIsDisposed()
		{
			ThemeRecord theme = new ThemeRecord();
			ThemeRecord copy = theme.Clone();
			theme.Dispose();
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.MeasureString("65", copy.SimulationGrid.TextFont);
				graphics.MeasureString("65", copy.SimulationChart.TextFont);
			}
			copy.Dispose();
		}

		[Fact]
		public void ASearchThatCannotBeShownSaysWhy()
		{
			OSForm form;
			IOSRecordSet set = Open("NOPE", out form);
			try
			{
				Assert.True(set.IsError);
				Assert.Equal("Query error: no options for NOPE", set.ErrorText);
				Assert.Null(set.TotalRecord);
			}
			finally
			{
				form.Dispose();
			}
		}
	}
}
