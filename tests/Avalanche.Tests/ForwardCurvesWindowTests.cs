using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Avalanche.Application.Charts;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// On the stand-in FS kit: the crude-oil root CL has the contracts CLH27 and CLM27
	/// (MarketData.txt).
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class ForwardCurvesWindowTests
	{
		private readonly StandInFsKit myFs;

		public ForwardCurvesWindowTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		/// <summary>
		/// Pumps until the curve has a point for each of its two contracts, whose prices come one by one.
		/// </summary>
		private static void PumpUntilBothContracts(TimeSeries series)
		{
			StandInFsKit.PumpUntil(() =>
			{
				TimeSeriesIterator last = series.GetSmallerOrEqualIterator(series.LastTime);
				if (last.IsAtHead())
					return false;
				last.Decrement();
				return !last.IsAtHead();
			});
		}

		[Fact]
		public void AForwardCurveShowsTheLastPricesOfARootsContractsByExpiry()
		{
			PlugInManager.Instance.InitLists();
			// As at start-up, the undo buffer knows the kit and reaches the window through the main
			// windows.
			UndoBuffer.Get.RegisterObjectKeyMapping("Kit", myFs.Kit);
			ForwardCurvesWindow window = (ForwardCurvesWindow)ForwardCurvesTemplate.Instance.NewForm(myFs.Kit);
			UndoBuffer.Get.AddTopObject(window);
			try
			{
				// The wizard cleared once more after its EOX term was set to Calendar (at most 7
				// contracts) is back at the monthly term's 84.
				using (ForwardCurveWizard wizard = new ForwardCurveWizard())
				{
					wizard.ClearSettings();
					((ComboBox)Dialogs.Descendants(wizard).Single(c => c.Name == "TermCombo")).SelectedIndex = 1;
					wizard.ClearSettings();
					Assert.Equal(84, ((NumericUpDown)Dialogs.Descendants(wizard).Single(c => c.Name == "EoxNumContractsBox")).Value);
				}

				// Add Forward Curve: the next three contracts of CL, at the current prices.
				Dialogs.Answering(() => Dialogs.Click(window, "OnAddForwardCurve"), dialog =>
				{
					if (dialog is ForwardCurveWizard)
					{
						((ForwardCurveWizard)dialog).GenerationSettings = new ForwardCurvesGenerationSettings("CL", 3, "FGHJKMNQUVXZ", new AtDate[] { new AbsoluteAtDate(DateTime.MaxValue) });
						dialog.DialogResult = DialogResult.OK;
					}
				});

				ForwardCurveLayerObject curve = window.GetChartTabData().TabChartControls[0].Chart.Panes.Cast<Pane>()
					.SelectMany(p => p.LayerGroup.Layers.Cast<Layer>()).SelectMany(l => l.LayerObjects.OfType<ForwardCurveLayerObject>()).Single();
				ChartDataSourceProxy source = curve.GetImbuedIdentity();
				TimeSeries series = source.GetTimeSeries();
				// One point a contract, by expiry, at its last price.
				List<double> closes = new List<double>();
				List<DateTime> times = new List<DateTime>();
				PumpUntilBothContracts(series);
				for (TimeSeriesIterator it = series.GetSmallerOrEqualIterator(series.LastTime); !it.IsAtHead(); it.Decrement())
				{
					closes.Insert(0, it.ReadDoubleField(StandardFields.Close));
					times.Insert(0, it.Time);
				}
				string[] contracts = { "CLH27", "CLM27" };
				Assert.Equal(contracts.Select(c => myFs.Data.Find(c)).Select(c => (c.Minutes.Count > 0 ? c.Minutes : c.Days).Last().Close / 100.0), closes);
				for (int i = 0; i < contracts.Length; i++)
					Assert.InRange((times[i] - myFs.Data.Find(contracts[i]).Expiration).TotalDays, -2, 2);
				series.DecrementRefCount();
				source.DecrementRefCount();

				// Change Scaling... on the curve's scale, manual bounds typed, then Cancel: the scale
				// still scales itself.
				ValueScale scale = window.GetChartTabData().TabChartControls[0].Chart.Panes.Cast<Pane>()
					.SelectMany(p => p.LayerGroup.Layers.Cast<Layer>()).Single(l => l.LayerObjects.Contains(curve)).ValueScale;
				Assert.True(scale.Autoscale);
				MenuItem changeScaling = (MenuItem)typeof(ForwardCurvesWindow).GetMethod("CreateEditScaleMenuItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(window, new object[] { scale });
				Dialogs.Answering(() => changeScaling.PerformClick(), dialog =>
				{
					if (dialog is ValueScaleSettingsDlg)
					{
						((RadioButton)Dialogs.Descendants(dialog).Single(c => c.Name == "myManualScale")).Checked = true;
						Dialogs.Descendants(dialog).Single(c => c.Name == "myScaleMin").Text = "1";
						Dialogs.Descendants(dialog).Single(c => c.Name == "myScaleMax").Text = "2";
						dialog.DialogResult = DialogResult.Cancel;
					}
				});
				Assert.True(scale.Autoscale);

				// Saved and opened again, the window holds its curve; the same file whose curve data
				// names one type more, a framework class that no chart saves, is not read.
				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				ForwardCurvesTemplate.Instance.SerializeForm(writer, writer.WriteStream, window);
				writer.EndWrite();
				string saved = writer.ContentAsXml;
				using (ForwardCurvesWindow reopened = Reopen(saved))
					Assert.Single(reopened.GetChartTabData().TabChartControls[0].Chart.Panes.Cast<Pane>()
						.SelectMany(p => p.LayerGroup.Layers.Cast<Layer>()).SelectMany(l => l.LayerObjects.OfType<ForwardCurveLayerObject>()));
				string named = saved.Replace("type=\"System.Byte\" />", "type=\"System.Byte\" /><Type name=\"StringBuilder\" type=\"System.Text.StringBuilder\" />");
				Assert.NotEqual(saved, named);
				Assert.ThrowsAny<Exception>(() => Reopen(named));
			}
			finally
			{
				window.Dispose();
			}
		}

		[Fact]
		public void AStaticForwardCurvePutsItsContractsAtTheirExpiries()
		{
			PlugInManager.Instance.InitLists();
			UndoBuffer.Get.RegisterObjectKeyMapping("Kit", myFs.Kit);
			ForwardCurvesWindow window = (ForwardCurvesWindow)ForwardCurvesTemplate.Instance.NewForm(myFs.Kit);
			UndoBuffer.Get.AddTopObject(window);
			try
			{
				// Add Forward Curve, its Static tab: the FS kit's CLH27 and CLM27 added, at the current
				// prices.
				Dialogs.Answering(() => Dialogs.Click(window, "OnAddForwardCurve"), dialog =>
				{
					if (dialog is ForwardCurveWizard)
					{
						Dialogs.Descendants(dialog).OfType<TabControl>().Single().SelectedIndex = 1;
						foreach (string contract in new[] { "CLH27", "CLM27" })
						{
							Dialogs.Descendants(dialog).Single(c => c.Name == "SymbolOrRangeText").Text = contract;
							Dialogs.Click(dialog, "AddButton_Click");
						}
						Dialogs.Descendants(dialog).OfType<Button>().Single(b => b.Text == "Real Time").PerformClick();
						dialog.DialogResult = DialogResult.OK;
					}
				});

				ForwardCurveLayerObject curve = window.GetChartTabData().TabChartControls[0].Chart.Panes.Cast<Pane>()
					.SelectMany(p => p.LayerGroup.Layers.Cast<Layer>()).SelectMany(l => l.LayerObjects.OfType<ForwardCurveLayerObject>()).Single();
				ChartDataSourceProxy source = curve.GetImbuedIdentity();
				TimeSeries series = source.GetTimeSeries();
				List<DateTime> times = new List<DateTime>();
				PumpUntilBothContracts(series);
				for (TimeSeriesIterator it = series.GetSmallerOrEqualIterator(series.LastTime); !it.IsAtHead(); it.Decrement())
					times.Insert(0, it.Time);
				// The expiries of ExpChains.tab, not the 15th of the contract month that stands in
				// for an expiry the file does not list.
				Assert.Equal(new DateTime[] { new DateTime(2027, 2, 22), new DateTime(2027, 5, 19) }, times.Select(t => t.Date));
				series.DecrementRefCount();
				source.DecrementRefCount();
			}
			finally
			{
				window.Dispose();
			}
		}

		/// <summary>
		/// The window read back as a workspace reads it, from the text that saved it.
		/// </summary>
		private ForwardCurvesWindow Reopen(string saved)
		{
			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			Hashtable context = new Hashtable();
			context[typeof(Kit)] = myFs.Kit;
			reader.Context = new StreamingContext(StreamingContextStates.All, context);
			reader.BeginRead(saved);
			ForwardCurvesWindow reopened = (ForwardCurvesWindow)ForwardCurvesTemplate.Instance.DeserializeForm(reader, reader.ReadStream);
			reader.EndRead();
			return reopened;
		}
	}
}
