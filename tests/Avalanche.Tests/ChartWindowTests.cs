using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Avalanche.Application.Charts;
using DalleZo.Avalanche;
using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	[Collection("Stand-in FS kit")]
	public class ChartWindowTests : IDisposable
	{
		private readonly StandInFsKit myKit;
		private readonly CultureInfo mySavedCulture = Thread.CurrentThread.CurrentCulture;

		public ChartWindowTests(StandInFsKit kit)
		{
			myKit = kit;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			// As at start-up: the plug-in manager lists the chart tools that chart windows offer.
			PlugInManager.Instance.InitLists();
			// Start-up also names the kit to the undo buffer, which actions refer to it by.
			UndoBuffer.Get.RegisterObjectKeyMapping("Kit", myKit.Kit);
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = mySavedCulture;
		}

		private static IEnumerable<LayerObject> LayerObjects(ChartWindow window)
		{
			foreach (Pane pane in window.Chart.Chart.Panes)
				foreach (Layer layer in pane.LayerGroup.Layers)
					foreach (LayerObject layerObject in layer.LayerObjects)
						yield return layerObject;
		}

		/// <summary>
		/// A chart window opened the way the main window opens one, showing a symbol once its bars
		/// are there; the time of its last bar.
		/// </summary>
		private ChartWindow OpenChart(string symbol, string aggregation, out DateTime last)
		{
			ChartWindow window = (ChartWindow)new ChartsTemplate().NewForm(myKit.Kit);
			// The undo buffer reaches windows through the main windows that hold them.
			UndoBuffer.Get.AddTopObject(window);
			new ChartWindow.OnSetSymbolAndAggregation(symbol, aggregation).Do(window);
			ChartDataSourceProxy source = LayerObjects(window).OfType<ChartDataSourceLayerObject>().Single().GetImbuedIdentity();
			TimeSeries series = source.GetTimeSeries();
			StandInFsKit.PumpUntil(() => series.StatusCode == StatusCode.Ok && !series.GetSmallerOrEqualIterator(series.LastTime).IsAtHead());
			last = series.GetSmallerOrEqualIterator(series.LastTime).Time;
			series.DecrementRefCount();
			source.DecrementRefCount();
			return window;
		}

		[Fact]
		public void AChartShowsTheLastBarsOfItsSymbolAndAStudyOverThem()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Daily", out last);
			try
			{
				// The last day of IBM in MarketData.txt, its close as the chart's data window shows it.
				Assert.Equal(new DateTime(2026, 12, 11), last.Date);
				ChartDataSourceLayerObject symbol = LayerObjects(window).OfType<ChartDataSourceLayerObject>().Single();
				Assert.Equal("209.29", symbol.GetInfoFor(last).Single().Value);

				// Add Study > Moving Average, from the window's study menu.
				MenuItem menu = new MenuItem();
				typeof(ChartWindow).GetMethod("FillStudiesMenu", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { menu });
				menu.MenuItems.Cast<MenuItem>().First(m => m.Text.StartsWith("Moving Average")).PerformClick();

				// Its default: the average of the last nine closes.
				Study study = LayerObjects(window).OfType<Study>().Single();
				double[] closes = { 201.15, 200.54, 201.00, 201.50, 201.86, 202.52, 206.20, 206.32, 209.29 };
				StandInFsKit.PumpUntil(() => study.GetInfoFor(last)[0].Value != "n/a");
				Assert.Equal(closes.Average(), double.Parse(study.GetInfoFor(last)[0].Value, CultureInfo.InvariantCulture), 2);
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void AnExpressionRegroupsItsMinutesIntoTheChartsBars()
		{
			// As for an expression of several symbols on a 5-minute chart: the expression is read
			// in minutes and regrouped into 5-minute bars.
			ExpressionTimeSeriesPropertiesProxy properties = new ExpressionTimeSeriesPropertiesProxy(new SimpleTimeSeriesProperties(Aggregation.Intraday5min));
			properties.SpecialIntradayHandling = true;
			SymbolChartDataSource ibm = new SymbolChartDataSource(new SymbolName("IBM"), properties, myKit.Kit);
			TimeSeries minutes = ibm.GetTimeSeries();
			StandInFsKit.PumpUntil(() => minutes.StatusCode == StatusCode.Ok && !minutes.GetSmallerOrEqualIterator(minutes.LastTime).IsAtHead());
			ExpressionAggregationTimeSeries bars = new ExpressionAggregationTimeSeries(minutes, properties);

			TimeSeriesIterator it = bars.GetSmallerOrEqualIterator(new DateTime(2026, 12, 11, 20, 32, 0));
			Assert.False(it.IsAtHead());
			Assert.Equal(new DateTime(2026, 12, 11, 20, 30, 0), it.Time);
			// The bar of 20:30 to 20:35 holds the minutes 20:30 to 20:34.
			Assert.Equal(new double[] { 211.13, 211.13, 210.41, 210.56 }, new double[] { it.ReadDoubleField(StandardFields.Open),
				it.ReadDoubleField(StandardFields.High), it.ReadDoubleField(StandardFields.Low), it.ReadDoubleField(StandardFields.Close) });
			bars.DecrementRefCount();
			minutes.DecrementRefCount();
			ibm.DecrementRefCount();
		}

		[Fact]
		public void AnIntersectConditionCountsTheDailyCloseReachingItsLevel()
		{
			// IBM's daily close rose from 206.32 to 209.29. A condition on the daily bars, as an
			// alert takes it, sees the crossing of a level the last close reaches, given as the
			// last bar's record or as a number, but not of one the close before it stood at.
			SimpleTimeSeriesProperties daily = new SimpleTimeSeriesProperties(Aggregation.Daily);
			SymbolChartDataSource ibm = new SymbolChartDataSource(new SymbolName("IBM"), daily, myKit.Kit);
			TimeSeries closes = ibm.GetTimeSeries();
			StandInFsKit.PumpUntil(() => closes.StatusCode == StatusCode.Ok && !closes.GetSmallerOrEqualIterator(closes.LastTime).IsAtHead());
			TimeSeriesIterator it = closes.GetSmallerOrEqualIterator(closes.LastTime);
			string last = it.ReadDoubleField(StandardFields.Close).ToString("R", CultureInfo.InvariantCulture);
			it.Decrement();
			string previous = it.ReadDoubleField(StandardFields.Close).ToString("R", CultureInfo.InvariantCulture);
			Assert.Equal(new[] { "209.29", "206.32" }, new[] { last, previous });
			closes.DecrementRefCount();
			ibm.DecrementRefCount();

			foreach (string level in new[] { "IBM(0)", last, previous })
			{
				BooleanDataSource condition = RecordExpressionCreator.CreateBooleanDataSource("=DAILY(INTERSECT(IBM, " + level + "))", myKit.Kit, true);
				StandInFsKit.PumpUntil(() => condition.IsValid());
				Assert.Equal(level != previous, condition.ReadCurrentValue());
				condition.DecrementRefCount();
			}
		}

		[Fact]
		public void AStudySeriesMadeWithItsDefaultFieldListsTheStudysFieldsAndComputesThem()
		{
			SimpleTimeSeriesProperties daily = new SimpleTimeSeriesProperties(Aggregation.Daily);
			SymbolChartDataSource ibm = new SymbolChartDataSource(new SymbolName("IBM"), daily, myKit.Kit);
			TimeSeries input = ibm.GetTimeSeries();
			StandInFsKit.PumpUntil(() => input.StatusCode == StatusCode.Ok && !input.GetSmallerOrEqualIterator(input.LastTime).IsAtHead());
			Hashtable parameters = new Hashtable();
			parameters["Input"] = ibm;
			StudyTemplate5 template = ChartsTemplate.StudyTemplates.Cast<StudyTemplate5>().First(t => t.LongName == "Moving Average");
			StudyChartDataSource average = new StudyChartDataSource(template, parameters, myKit.Kit, daily);
			TimeSeriesField plot = average.GetTimeSeriesFields()[0];

			StudyTimeSeries series = new StudyTimeSeries(input, average, plot);
			Assert.Equal(new TimeSeriesField[] { plot }, series.Fields);
			Assert.Equal(plot, series.DefaultField);
			// The average of IBM's last nine closes.
			double[] closes = { 201.15, 200.54, 201.00, 201.50, 201.86, 202.52, 206.20, 206.32, 209.29 };
			Assert.Equal(closes.Average(), series.GetSmallerOrEqualIterator(input.LastTime).ReadDoubleField(plot), 2);
			series.DecrementRefCount();
			average.DecrementRefCount();
			input.DecrementRefCount();
			ibm.DecrementRefCount();
		}

		[Fact]
		public void ASavedChartReopensWithItsSymbolAggregationAndStudy()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Weekly", out last);
			ChartWindow reloaded = null;
			try
			{
				MenuItem menu = new MenuItem();
				typeof(ChartWindow).GetMethod("FillStudiesMenu", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { menu });
				menu.MenuItems.Cast<MenuItem>().First(m => m.Text.StartsWith("Moving Average")).PerformClick();
				Study study = LayerObjects(window).OfType<Study>().Single();
				StandInFsKit.PumpUntil(() => study.GetInfoFor(last)[0].Value != "n/a");

				// Saved as a workspace saves its windows, and reopened.
				ChartsTemplate template = new ChartsTemplate();
				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				template.SerializeForm(writer, writer.WriteStream, window);
				writer.EndWrite();
				HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
				Hashtable context = new Hashtable();
				context[typeof(Kit)] = myKit.Kit;
				reader.Context = new StreamingContext(StreamingContextStates.All, context);
				reader.BeginRead(writer.ContentAsXml);
				reloaded = (ChartWindow)template.DeserializeForm(reader, reader.ReadStream);
				reader.EndRead();

				Assert.Equal(Aggregation.Weekly, reloaded.Aggregation);
				ChartDataSourceProxy source = LayerObjects(reloaded).OfType<ChartDataSourceLayerObject>().Single().GetImbuedIdentity();
				Assert.Equal("IBM", source.GetName(KindOfName.ShortAsEntered));
				source.DecrementRefCount();
				Study reread = LayerObjects(reloaded).OfType<Study>().Single();
				StandInFsKit.PumpUntil(() => reread.GetInfoFor(last)[0].Value != "n/a");
				Assert.Equal(study.GetInfoFor(last)[0].Value, reread.GetInfoFor(last)[0].Value);
			}
			finally
			{
				window.Dispose();
				if (reloaded != null)
					reloaded.Dispose();
			}
		}

		[Fact]
		public void ASavedChartNamingATypeNoChartHoldsIsRefused()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Daily", out last);
			try
			{
				ChartsTemplate template = new ChartsTemplate();
				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				template.SerializeForm(writer, writer.WriteStream, window);
				writer.EndWrite();
				// Its chart data names one type more, a framework class that no chart saves.
				string named = writer.ContentAsXml.Replace("type=\"System.Byte\" />", "type=\"System.Byte\" /><Type name=\"StringBuilder\" type=\"System.Text.StringBuilder\" />");
				Assert.NotEqual(writer.ContentAsXml, named);
				HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
				Hashtable context = new Hashtable();
				context[typeof(Kit)] = myKit.Kit;
				reader.Context = new StreamingContext(StreamingContextStates.All, context);
				reader.BeginRead(named);
				Assert.ThrowsAny<Exception>(() => template.DeserializeForm(reader, reader.ReadStream));
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void AnAggregationModifierFindsTheFunctionsItMadeBefore()
		{
			// An expression such as WEEKLY(IBM) asks for the weekly functions at each parse, and
			// gets the ones made the first time.
			DalleZo.Avalanche.Expressions.FunctionCollection daily = ChartDataSourceCreator.GetLayerObjectExpressionFunctions(myKit.Kit, new SimpleTimeSeriesProperties(Aggregation.Daily));
			DalleZo.Avalanche.Expressions.FunctionCollection weekly = ChartDataSourceCreator.GetAggregationModifierExpressionFunctions(daily, Aggregation.Weekly);
			Assert.Same(weekly, ChartDataSourceCreator.GetAggregationModifierExpressionFunctions(daily, Aggregation.Weekly));
			// So does one in a record expression, as an alert or a quote board column has it.
			DalleZo.Avalanche.Expressions.FunctionCollection record = RecordExpressionCreator.GetRecordExpressionFunctions(myKit.Kit);
			Assert.Same(RecordExpressionCreator.GetAggregationModifierExpressionFunctions(record, Aggregation.Weekly),
				RecordExpressionCreator.GetAggregationModifierExpressionFunctions(record, Aggregation.Weekly));
		}

		[Fact]
		public void TheTimeAxisSelectsAndAnAddedPaneDeletes()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Daily", out last);
			try
			{
				Chart chart = window.Chart.Chart;
				// Dragging the time axis with the selection tool selects it.
				chart.SelectionManager.SelectedObject = chart.TimeScale;
				// Add > Add to New Pane of SPX, then the toolbar's Delete on that pane.
				((LorleZo.ToolbarAutoCompleteTextBoxProxy)typeof(ChartWindow).GetField("mySymbolEntryField", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window)).Text = "SPX";
				Dialogs.Click(window, "OnAddToNewPane");
				Assert.Equal(2, chart.Panes.Count);
				chart.SelectionManager.SelectedObject = ((Pane)chart.Panes[1]).LayerGroup;
				Dialogs.Click(window, "OnDeleteButtonClicked");
				Assert.Equal(1, chart.Panes.Count);
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void AScrolledLineRunsOnToTheEdgeOverADayWithoutABar()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Daily", out last);
			try
			{
				// Wide bars, scrolled back so that the right edge shows Thanksgiving, when IBM did
				// not trade: the line goes on from the day before towards the day after.
				Chart chart = window.Chart.Chart;
				chart.TimeScale.AverageBarWidth = 40;
				chart.TimeScale.ReferenceTime = new DateTime(2026, 11, 25);
				ChartDataSourceLayerObject symbol = LayerObjects(window).OfType<ChartDataSourceLayerObject>().Single();
				LinePlot line = (LinePlot)symbol.GetVisualObject();
				Layer layer = line.Layer;
				using (Graphics g = layer.LayerGroup.Host.CreateGraphics())
				{
					LayerRenderingContext context = layer.GetLayerRenderingContext(g, layer.LayerGroup.Host.RenderingContext);
					int edge = context.RenderingContext.GetClientSize(layer.LayerGroup).Width - 1;
					Assert.Equal(new DateTime(2026, 11, 26), context.XTODateTime(edge + 1));
					DateTime before = new DateTime(2026, 11, 25), after = new DateTime(2026, 11, 27);
					float x0 = context.DateTimeToXMid(before), x1 = context.DateTimeToXMid(after);
					float y0 = context.ValueToY(200.54), y1 = context.ValueToY(201.32);
					Assert.True(line.IsHitAt(edge, (int)Math.Round(y0 + (edge - x0) * (y1 - y0) / (x1 - x0)), g, context));
				}
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void ANewTabIsAddedSelectedAndUndone()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Daily", out last);
			try
			{
				// New Tab from the tab strip's menu, then Undo.
				Crownwood.Magic.Controls.TabControl tabs = (Crownwood.Magic.Controls.TabControl)typeof(ChartWindow).GetField("myTabs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
				Dialogs.Click(window, "OnNewTab");
				Assert.Equal(2, tabs.TabPages.Count);
				Assert.Equal(1, tabs.SelectedIndex);
				UndoBuffer.Get.Undo();
				Assert.Equal(1, tabs.TabPages.Count);
				Assert.Equal(0, tabs.SelectedIndex);
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void ASeasonalFuturesSpreadNamesPastContractsByTheirFullYear()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Daily", out last);
			try
			{
				// Add Seasonal Spread: CL March less CL June, of 2020.
				string[] expressions = null;
				Dialogs.Answering(() => Dialogs.Click(window, "OnAddSeasonalSpread"), dialog =>
				{
					if (!(dialog is SeasonalSpreadWizard) || expressions != null)
						return;
					Func<string, Control> field = name => Dialogs.Descendants(dialog).Single(c => c.Name == name);
					((RadioButton)field("FuturesSpreadRadioButton")).Checked = true;
					field("RootText1").Text = field("RootText2").Text = "CL";
					((ComboBox)field("ExpiryMonthCombo1")).SelectedIndex = 2;
					((ComboBox)field("ExpiryMonthCombo2")).SelectedIndex = 5;
					((ListBox)field("YearsList")).SelectedItem = 2020;
					expressions = ((SeasonalSpreadWizard)dialog).Expressions;
					dialog.DialogResult = DialogResult.Cancel;
				});
				// Expired contracts keep their four-digit year; "CL H20" would be read as 2120.
				Assert.Equal(new[] { "=('CL H2020'-'CL M2020')[2020]" }, expressions);
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void TheChartMenuFillsTheCopyThatAMaximizedWindowShows()
		{
			DateTime last;
			ChartWindow window = OpenChart("IBM", "Daily", out last);
			try
			{
				// Under Mono the main menu of a maximized window is a copy, with its own Chart item.
				MenuItem shown = window.TopLevelMenuItems[0].CloneMenu();
				typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shown, new object[] { EventArgs.Empty });
				Assert.Contains("Edit Studies...", shown.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void AnUnknownExternalSymbolsChartSaysItIsNotFound()
		{
			ChartWindow window = (ChartWindow)new ChartsTemplate().NewForm(new ExtDataKit());
			try
			{
				UndoBuffer.Get.AddTopObject(window);
				window.Show();
				new ChartWindow.OnSetSymbolAndAggregation("NOSUCH", "Daily").Do(window);
				ChartDataSourceLayerObject symbol = LayerObjects(window).OfType<ChartDataSourceLayerObject>().Single();
				FieldInfo cell = typeof(ChartDataSourceLayerObject).GetField("myStatusCell", BindingFlags.NonPublic | BindingFlags.Instance);
				StandInFsKit.PumpUntil(() => cell.GetValue(symbol) != null);
				// The red square's tip, which the symbol's series was already in error for when the square was made.
				Assert.Equal("Symbol 'NOSUCH' not found", ((StatusCell)cell.GetValue(symbol)).ToolTipText);
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void AChartOpenedAfterANewStudyTemplateTakesAndLeavesTheToolbars()
		{
			StudyTemplateCollection templates = (StudyTemplateCollection)typeof(ChartsTemplate).GetField("myStudyTemplates", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			using (Form main = new Form())
			using (ToolbarManager toolbars = new ToolbarManager(main))
			{
				// As at start-up, then a template added in Chart > Edit Studies.
				toolbars.DefineToolbars(new CommonToolbarItemsDefiner());
				toolbars.DefineToolbars(ChartsTemplate.Instance);
				StudyTemplate5 template = SomeStudyTemplates.CreateMovingAverageTemplate();
				template.LongName = "Second Moving Average";
				templates.Add(template);
				try
				{
					ChartWindow window = (ChartWindow)new ChartsTemplate().NewForm(myKit.Kit);
					toolbars.Activate(window);
					toolbars.Deactivate(window);
					window.Dispose();
				}
				finally
				{
					templates.Remove(template);
				}
			}
		}
	}
}
