using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Avalanche.Application.Charts;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// In the stand-in FS kit's collection for the start-up it shares (the message queue, the
	/// study templates beside the program); the curves come from a futures test kit.
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class ForwardCurvesWindowTests
	{
		/// <summary>
		/// The futures test kit with the time series facet that chart windows take every kit to have;
		/// its contracts have no bars.
		/// </summary>
		private class FuturesChartKit : FuturesTestKit, TimeSeriesFacet
		{
			public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties properties) { return new EmptyTimeSeries(this, properties); }
			public TimeSeriesField[] GetFieldsFor(SymbolName symbol, TimeSeriesProperties properties) { return new TimeSeriesField[0]; }
			public TimeSeriesField GetDefaultFieldFor(SymbolName symbol, TimeSeriesProperties properties) { return StandardFields.Close; }
			public bool ThrottleTimeSeriesUpdates { get; set; }
			public int TimeSeriesUpdatesPerSecond { get; set; }
			public SessionTimes GetSessionTimes(SymbolName symbol, int session) { return new SessionTimes(); }
			public bool GaplessIntraday { get; set; }
			public bool UseCloseOnlyForDailyBars { get; set; }
			public bool FixSettleRange { get; set; }
		}

		[Fact]
		public void AForwardCurveShowsTheLastPricesOfARootsContractsByExpiry()
		{
			PlugInManager.Instance.InitLists();
			FuturesChartKit kit = new FuturesChartKit();
			Action<string, DateTime, double> contract = (symbol, expiry, last) =>
				kit.Add(symbol).Set(StandardRecordFields.RECENT, new Price(last)).ExpirationDate = expiry;
			DateTime today = DateTime.Today;
			contract("CL Z25", today.AddDays(-30), 60);
			contract("CL F27", today.AddDays(20), 70.5);
			contract("CL G27", today.AddDays(50), 71.25);
			contract("CL H27", today.AddDays(80), 72);
			contract("CL J27", today.AddDays(110), 73);
			kit.AddChain("CL", "CL Z25", "CL F27", "CL G27", "CL H27", "CL J27");

			// As at start-up, the undo buffer knows the kit and the study templates, and reaches the
			// window through the main windows.
			IDictionary savedContext = UndoBuffer.Get.GetImbuedContext();
			Hashtable context = new Hashtable();
			context[typeof(Kit)] = kit;
			context["StudyTemplates"] = ChartsTemplate.StudyTemplates;
			UndoBuffer.Get.ImbueContext(context);
			UndoBuffer.Get.RegisterObjectKeyMapping("Kit", kit);
			ForwardCurvesWindow window = (ForwardCurvesWindow)ForwardCurvesTemplate.Instance.NewForm(kit);
			UndoBuffer.Get.AddTopObject(window);
			try
			{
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
				// The expired contract is left out; one point a contract, by expiry, at its last price.
				List<double> closes = new List<double>();
				List<DateTime> times = new List<DateTime>();
				StandInFsKit.PumpUntil(() => !series.GetSmallerOrEqualIterator(series.LastTime).IsAtHead());
				for (TimeSeriesIterator it = series.GetSmallerOrEqualIterator(series.LastTime); !it.IsAtHead(); it.Decrement())
				{
					closes.Insert(0, it.ReadDoubleField(StandardFields.Close));
					times.Insert(0, it.Time);
				}
				Assert.Equal(new double[] { 70.5, 71.25, 72 }, closes);
				// The points lie at the expiries, a weekend one moved to a weekday.
				int[] days = { 20, 50, 80 };
				for (int i = 0; i < days.Length; i++)
					Assert.InRange((times[i] - today).TotalDays, days[i] - 2, days[i] + 2);
				series.DecrementRefCount();
				source.DecrementRefCount();
			}
			finally
			{
				window.Dispose();
				UndoBuffer.Get.ImbueContext(savedContext);
			}
		}
	}
}
