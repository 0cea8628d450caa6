using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Avalanche.Application.Charts;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Annotations;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.ReflectionCache;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using Xunit;

namespace Avalanche.Tests
{
	public class ChartsTests
	{
		[Fact]
		public void TimeScaleMapsBarTimesToPixelsAndBack()
		{
			using (ChartControl control = new ChartControl())
			{
				control.Size = new Size(800, 400);
				DalleZo.Avalanche.Charts.Chart chart = control.Chart;
				chart.AppendNewPane();
				chart.SimpleTimeSeriesProperties.Aggregation = Aggregation.Daily;
				using (Graphics g = control.CreateGraphics())
				{
					TimeScaleRenderingContext context = chart.TimeScale.GetTimeScaleRenderingContext(g, control.RenderingContext);
					int barWidth = context.BarWidth;
					Assert.True(barWidth > 0);

					// Bars lie one bar width apart, earlier bars to the left; a bar's time maps to
					// the pixel it was read at and back.
					DateTime last = context.ReferenceTime;
					int xLast = context.DateTimeToX(last);
					Assert.Equal(last, context.XTODateTime(xLast));
					DateTime previous = context.XTODateTime(xLast - barWidth);
					DateTime tenBack = context.XTODateTime(xLast - 10 * barWidth);
					Assert.True(tenBack < previous && previous < last);
					Assert.Equal(xLast - barWidth, context.DateTimeToX(previous));
					Assert.Equal(xLast - 10 * barWidth, context.DateTimeToX(tenBack));
					// Daily bars: one bar per day at least (weekends have none).
					Assert.True((last - previous).TotalDays >= 1);
					Assert.True((last - tenBack).TotalDays >= 10);
				}
			}
		}

		[Fact]
		public void ValueScaleMapsValuesToPixelsLinearlyAndLogarithmically()
		{
			using (ChartControl control = new ChartControl())
			{
				Layer layer = control.Chart.AppendNewPane();
				ValueScale scale = layer.ValueScale;

				// 201 pixels high, no margins: 200 at the top row, 100 at the bottom row.
				ValueScaleRenderingContext linear = new ValueScaleRenderingContext(control.RenderingContext, new Size(60, 201), 0, 0, 100, 200);
				scale.Type = ValueScaleType.Linear;
				Assert.Equal(0f, scale.ValueToY(200, linear));
				Assert.Equal(200f, scale.ValueToY(100, linear));
				Assert.Equal(100f, scale.ValueToY(150, linear));
				Assert.Equal(150.0, scale.YToValue(100, linear), 6);
				Assert.Equal(175.0, scale.YToValue(scale.ValueToY(175, linear), linear), 6);

				// Margins keep the range off the edges.
				ValueScaleRenderingContext withMargins = new ValueScaleRenderingContext(control.RenderingContext, new Size(60, 221), 10, 10, 100, 200);
				Assert.Equal(10f, scale.ValueToY(200, withMargins));
				Assert.Equal(210f, scale.ValueToY(100, withMargins));

				// Logarithmic: equal ratios take equal heights, 10 to 100 as much as 100 to 1000.
				ValueScaleRenderingContext logarithmic = new ValueScaleRenderingContext(control.RenderingContext, new Size(60, 201), 0, 0, 10, 1000);
				scale.Type = ValueScaleType.Logarithmic;
				Assert.Equal(0f, scale.ValueToY(1000, logarithmic));
				Assert.Equal(100f, scale.ValueToY(100, logarithmic));
				Assert.Equal(200f, scale.ValueToY(10, logarithmic));
				Assert.Equal(100.0, scale.YToValue(100, logarithmic), 6);
			}
		}

		[Fact]
		public void ScalingGoesFromAutoscaleToALockedRangeAndBackByUndo()
		{
			using (ChartControl control = new ChartControl())
			{
				ValueScale scale = control.Chart.AppendNewPane().ValueScale;
				Assert.True(scale.Autoscale);
				DalleZo.Utility.Undo.UndoAction undo = new ChangeValueScaleScaling(scale, true, new DalleZo.Utility.DoubleRange(), false, false,
					false, new DalleZo.Utility.DoubleRange(100, 200), true, false).PerformUserAction();
				Assert.False(scale.Autoscale);
				Assert.True(scale.IsLocked);
				undo.PerformUndoAction();
				Assert.True(scale.Autoscale);
				Assert.False(scale.IsLocked);
			}
		}

		[Fact]
		public void ClosingAChartLeavesASharedTimeZoneToItsOtherHolders()
		{
			SimpleTimeZoneOffset shared = new SimpleTimeZoneOffset(TimeSpan.FromHours(-5));
			using (ChartControl control = new ChartControl())
			{
				control.Chart.TimeScale.AddTimeZoneOffset(shared, VisualObjectPriority.Symbol);
				Assert.Equal(2, shared.RefCount);
			}
			Assert.Equal(1, shared.RefCount);
		}

		[Fact]
		public void FibonacciRetracementLevelsLieBetweenItsTwoPoints()
		{
			using (ChartControl control = new ChartControl())
			{
				Layer layer = control.Chart.AppendNewPane();
				DateTime earlier = new DateTime(2020, 1, 6);
				DateTime later = new DateTime(2020, 2, 3);
				double[] expected = { 200, 161.8, 150, 138.2, 100 };
				string[] names = { "Ret 0%", "Ret 38.2%", "Ret 50%", "Ret 61.8%", "Ret 100%" };

				// From 100 to 200, and the same line drawn the other way round: level 0% sits at
				// the later point, 100% at the earlier one, whichever point was set first.
				foreach (bool reversed in new bool[] { false, true })
				{
					FibonacciRetrObject retracement = new FibonacciRetrObject();
					layer.AddLayerObject(retracement);
					retracement.MovePoint(reversed ? later : earlier, reversed ? 200 : 100, 0);
					retracement.MovePoint(reversed ? earlier : later, reversed ? 100 : 200, 1);

					DataPointInfo[] levels = retracement.GetInfoFor(later);
					Assert.Equal(expected.Length, levels.Length);
					for (int i = 0; i < expected.Length; i++)
					{
						Assert.Equal(names[i], levels[i].Name);
						Assert.Equal(expected[i], double.Parse(levels[i].Value, CultureInfo.CurrentCulture), 6);
					}
					layer.RemoveLayerObject(retracement);
				}
			}
		}

		[Fact]
		public void FibonacciPropertiesAreUndoneAndABlankFactorIsRefused()
		{
			using (ChartControl control = new ChartControl())
			{
				Layer layer = control.Chart.AppendNewPane();
				FibonacciExtension extension = new FibonacciExtension();
				layer.AddLayerObject(extension);
				double oldPercent = extension.GetRetracementFactor(1);
				FibonacciExtensionProperties changed = extension.Properties;
				changed.Percents = new double[] { 0, 40, 50, 61.8, 100, 161.8, 33.3, 66.6 };
				changed.DisplayLines = new bool[] { true, true, true, true, true, true, true, true };

				// Undo puts back the levels the extension had before the change.
				UndoAction undo = new ChangeFibonacciExtensionProperties(extension, changed, FibonacciExtension.DefaultProperties, true, false).PerformUserAction();
				Assert.Equal(40, extension.GetRetracementFactor(1));
				Assert.True(extension.GetVisibleState(5));
				undo.PerformUndoAction();
				Assert.Equal(oldPercent, extension.GetRetracementFactor(1));
				Assert.False(extension.GetVisibleState(5));

				// A blank extension factor keeps the retracement dialog open instead of failing.
				FibonacciRetrObject retracement = new FibonacciRetrObject();
				layer.AddLayerObject(retracement);
				using (FibonacciRetracementPropDlg dialog = new FibonacciRetracementPropDlg(retracement))
				{
					BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
					((TextBox)typeof(FibonacciRetracementPropDlg).GetField("txtExtendRetracementWidth", hidden).GetValue(dialog)).Text = "";
					dialog.DialogResult = DialogResult.OK;
					typeof(FibonacciRetracementPropDlg).GetMethod("btnOK_Click", hidden).Invoke(dialog, new object[] { null, EventArgs.Empty });
					Assert.Equal(DialogResult.None, dialog.DialogResult);
				}
			}
		}

		/// <summary>
		/// A pane of an 800 by 400 chart, its value scale fixed at 100 to 200, laid out.
		/// </summary>
		private static Layer LaidOutPane(ChartControl control)
		{
			control.Size = new Size(800, 400);
			Layer layer = control.Chart.AppendNewPane();
			new ChangeValueScaleScaling(layer.ValueScale, true, new DalleZo.Utility.DoubleRange(), false, false,
				false, new DalleZo.Utility.DoubleRange(100, 200), true, false).PerformUserAction();
			using (Graphics g = control.CreateGraphics())
				control.Chart.DoLayoutWithChildren(g, control.RenderingContext);
			return layer;
		}

		[Fact]
		public void ALevelLineDraggedAwayAndBackEndsAtItsStartLevel()
		{
			using (ChartControl control = new ChartControl())
			{
				Layer layer = LaidOutPane(control);
				LineLevelObject level = new LineLevelObject();
				layer.AddLayerObject(level);
				level.SetPosition(new DateTime(2020, 1, 6), 150);
				double start = level.GetPoint(0).GetValue();

				// The selection tool's offsets from the drag start: 20 pixels up, then back to the
				// start height a little to the side, and the move recorded at the mouse's release.
				level.SetStartDrag(0, 0);
				level.Move(3, -20);
				double away = level.GetPoint(0).GetValue();
				level.Move(3, 0);
				new MoveObjectAction(level, layer, "Move object", -1, 3, 0, true).PerformUserAction();
				level.SetEndDrag();
				Assert.True(Math.Abs(level.GetPoint(0).GetValue() - start) < Math.Abs(away - start) / 10);

				// Made a dashed line named Stop in its properties dialog, then copied by a Ctrl-drag:
				// the copy is dashed and named Stop too.
				new LineLevelObject.ChangePropertiesAction(level, 150, Color.Red, "Stop", DashStyle.Dash, 2).PerformUserAction();
				LineItem copy = (LineItem)level.Copy();
				Assert.Equal(DashStyle.Dash, copy.DashStyle);
				using (Graphics g = control.CreateGraphics())
					Assert.Equal("Stop", ((LineLevelObject)copy.Owner).GetData(copy, layer.GetLayerRenderingContext(g, control.RenderingContext)).LineText);
			}
		}

		[Fact]
		public void ATrendLineDraggedByTheSelectionToolIsRecordedAtTheMouseRelease()
		{
			using (ChartControl control = new ChartControl())
			{
				Layer layer = LaidOutPane(control);
				LineObject line = new LineObject();
				layer.AddLayerObject(line);
				line.SetStartPosition(new DateTime(2020, 1, 6), 150);
				line.SetEndPosition(new DateTime(2020, 1, 10), 160);
				double start = line.GetPoint(0).GetValue();

				// The drag moves the line 20 pixels up; the release records the move for undo.
				line.SetStartDrag(0, 0);
				line.Move(0, -20);
				new MoveObjectAction(line, layer, "Move object", -1, 0, -20, true).PerformUserAction();
				line.SetEndDrag();
				Assert.True(line.GetPoint(0).GetValue() > start);
			}
		}

		[Fact]
		public void GannFanLinesRiseTheMoreTheSteeperTheirAngle()
		{
			using (ChartControl control = new ChartControl())
			{
				Layer layer = LaidOutPane(control);
				DateTime start, later;
				using (Graphics g = control.CreateGraphics())
				{
					TimeScaleRenderingContext context = control.Chart.TimeScale.GetTimeScaleRenderingContext(g, control.RenderingContext);
					later = context.XTODateTime(context.DateTimeToX(context.ReferenceTime) - 20 * context.BarWidth);
					start = context.XTODateTime(context.DateTimeToX(later) - 10 * context.BarWidth);
				}
				Color color;
				string text;
				Func<GannFannCommon, int, double> rise = (fan, line) => fan.GetFanLine(line).GetValueInside(later, out color, out text) - 150;
				// A fan drawn from 150 to 160 over ten bars: that is its 1x1 line at 45 degrees.
				// The 1x2 line at 63.75 degrees rises about twice as much, the 2x1 line half.
				GannFanObject drawn = new GannFanObject();
				layer.AddLayerObject(drawn);
				drawn.MovePoint(start, 150, 0);
				drawn.MovePoint(later, 160, 1);
				Assert.Equal(2.03, rise(drawn, 3) / rise(drawn, 4), 2);
				Assert.Equal(0.49, rise(drawn, 5) / rise(drawn, 4), 2);

				// An up fan from 150, a cent a bar being its 1x1 line: its 1x8 line at 82.5 degrees
				// rises 7.6 cents a bar, though a cent is less than a pixel here. Shown from 150 to
				// 151, the 1x8 line rises most, the 8x1 line least. Its 1x1 line then set to 60
				// degrees in its properties rises tan 60 times as much as before.
				FixedGannFanObject up = new FixedGannFanObject(false);
				layer.AddLayerObject(up);
				up.SetPosition(start, 150);
				Assert.InRange(rise(up, 0), 0.7, 0.8);
				new ChangeValueScaleScaling(layer.ValueScale, true, new DalleZo.Utility.DoubleRange(), false, false,
					false, new DalleZo.Utility.DoubleRange(150, 151), true, false).PerformUserAction();
				Assert.True(rise(up, 0) > rise(up, 3) && rise(up, 3) > rise(up, 5) && rise(up, 5) > rise(up, 8) && rise(up, 8) > 0);
				double oneByOne = rise(up, 4);
				float[] angles = (float[])up.Angles.Clone();
				angles[4] = 60;
				new FixedGannFanPropertiesAction(up, up.VisibleLines, new Color[9], new int[9], angles).PerformUserAction();
				Assert.Equal(1.73, rise(up, 4) / oneByOne, 2);
			}
		}

		[Fact]
		public void AnUndonePaneDeletionLeavesAnInactiveChartInactive()
		{
			using (ChartControl control = new ChartControl())
			{
				DalleZo.Avalanche.Charts.Chart chart = control.Chart;
				chart.AppendNewPane();
				chart.AppendNewPane();
				chart.IsActive = false;
				UndoAction undo = new DeletePaneAction(chart, (Pane)chart.Panes[0]).PerformUserAction();
				undo.PerformUndoAction();
				Assert.Equal(2, chart.Panes.Count);
				Assert.False(((Pane)chart.Panes[0]).LayerGroup.IsActive);
			}
		}

		/// <summary>
		/// A data kit whose futures chains cannot be had: Fail tells them so.
		/// </summary>
		private class FailingChainKit : FuturesTestKit, IFuturesChainFacet, IFuturesChain
		{
			public event EventHandler StatusChanged;
			public IFuturesChain GetFuturesChainFor(string root) { return this; }
			public void Fail() { IsError = true; StatusChanged(this, EventArgs.Empty); }
			public string Root { get { return "CL"; } }
			public int Count { get { return 0; } }
			public IFuturesChainItem this[int index] { get { throw new ArgumentOutOfRangeException(); } }
			public bool IsReady { get { return false; } }
			public bool IsError { get; private set; }
			public string ErrorMessage { get { return "No chain"; } }
		}

		[Fact]
		public void ASeasonAverageWhoseContractsCannotBeFoundSaysSo()
		{
			// SUMMER(CL, 24) charted while the chain of CL contracts is still asked for, then
			// cannot be had: the chart's series shows the error instead of waiting on.
			FailingChainKit kit = new FailingChainKit();
			kit.Add("CL 1!");
			SeasonAverageChartDataSource summer = new SeasonAverageChartDataSource(kit, new SimpleTimeSeriesProperties(Aggregation.Daily), "CL", 24, ESeason.ESSummer, false);
			TimeSeries series = summer.GetTimeSeries();
			Assert.Equal(StatusCode.Downloading, series.StatusCode);
			kit.Fail();
			Assert.Equal(StatusCode.Error, series.StatusCode);
			series.DecrementRefCount();
			summer.DecrementRefCount();
		}

		/// <summary>
		/// Hands the plug-in manager the chart tool template types of the program, last first, as
		/// the reflection cache would list them.
		/// </summary>
		private class ChartToolTemplateTypes : IReflectionCacheUser
		{
			public string RCClassName
			{
				get { return "PlugInManager"; }
			}

			public RCItemInfo[] RCEnumerate()
			{
				ArrayList items = new ArrayList();
				foreach (Type type in typeof(ChartToolTemplate).Assembly.GetExportedTypes())
				{
					if (type.IsSubclassOf(typeof(ChartToolTemplate)) && !type.IsAbstract)
						items.Insert(0, new RCItemInfo(type));
				}
				return (RCItemInfo[])items.ToArray(typeof(RCItemInfo));
			}
		}

		[Fact]
		public void ChartToolsComeInTheOrderOfTheirLevels()
		{
			// Another test may have listed the plug-in manager's types already, from the test host's
			// folder; the program's own types are listed again.
			((NamedValues)typeof(ReflectionCache).GetField("myItems", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(ReflectionCache.Instance)).Remove("PlugInManager");
			ReflectionCache.Instance.GetRCItems(new ChartToolTemplateTypes());
			PlugInManager.Instance.InitLists();
			ChartToolTemplate[] tools = PlugInManager.Instance.ChartToolTemplates;
			Assert.True(tools.Length >= 20);

			// Selection first, then the two tracking tools, the line tools and, last, zooming;
			// the drawing tools between by level.
			Assert.IsType<SelectionToolTemplate>(tools[0]);
			Assert.IsType<StickyTrackingToolTemplate>(tools[1]);
			Assert.IsType<PageWideTrackingToolTemplate>(tools[2]);
			Assert.IsType<LineToolTemplate>(tools[3]);
			Assert.IsType<RayToolTemplate>(tools[4]);
			Assert.IsType<AndrewsPitchforkToolTemplate>(tools[5]);
			Assert.IsType<LevelLineToolTemplate>(tools[6]);
			Assert.IsType<VerticalLineToolTemplate>(tools[7]);
			Assert.IsType<ZoomInToolTemplate>(tools[tools.Length - 1]);
			int previous = int.MinValue;
			foreach (ChartToolTemplate tool in tools)
			{
				int level = ((OrderAttribute)tool.GetType().GetCustomAttributes(typeof(OrderAttribute), false)[0]).Level;
				Assert.True(level >= previous);
				previous = level;
			}

			// The drawing tools offered in menus keep that order.
			AnnotationToolTemplate[] annotations = PlugInManager.Instance.AnnotationToolTemplates;
			Assert.True(annotations.Length > 0);
			int last = -1;
			foreach (AnnotationToolTemplate annotation in annotations)
			{
				int index = Array.IndexOf(tools, annotation);
				Assert.True(index > last);
				last = index;
			}
		}
	}
}
