using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.HistoricData;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.QuantumKitSuite;
using DalleZo.Avalanche.TimeSeriesGUIUtils;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using StandInServers;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// The FS kit signed in to the stand-in data server of stubs/Servers, its searches served by the
	/// stand-in directory services, with the context that the program gives its undo buffer at
	/// start-up (the kit and the study templates). Data table windows opened on it show the bars of
	/// MarketData.txt.
	/// </summary>
	public class StandInFsKit : IDisposable
	{
		public readonly MarketData Data = MarketData.Load(MarketData.DefaultPath);
		public readonly QuantumKit Kit;
		private readonly DataServer myServer;
		private readonly XmlRpcServer myDirectory;
		private readonly IDictionary mySavedContext = UndoBuffer.Get.GetImbuedContext();

		public StandInFsKit()
		{
			MessageQueuePoster.Init();
			// The study templates are read beside the program's assembly, which the test runner
			// runs from a copy of its own.
			string studies = Path.Combine(Path.GetDirectoryName(typeof(StandardStudyTemplates).Assembly.Location), "Studies.xml");
			if (!File.Exists(studies))
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Studies.xml"), studies);
			myServer = new DataServer(Data, IPAddress.Loopback, 0);
			System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			myDirectory = new XmlRpcServer("127.0.0.1", new[] { port }, new DirectoryServices(Data, new Dictionary<string, string[]>()).Methods);
			Kit = new QuantumKit("demo", "demo", "127.0.0.1", myServer.Port, "127.0.0.1", port, "127.0.0.1", port, "127.0.0.1", port, "127.0.0.1", port, null);
			PumpUntil(() => Kit.IsConnected());
			Hashtable context = new Hashtable();
			context[typeof(Kit)] = Kit;
			context["StudyTemplates"] = global::Avalanche.Application.Charts.ChartsTemplate.StudyTemplates;
			UndoBuffer.Get.ImbueContext(context);
		}

		public static void PumpUntil(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
			{
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(condition(), "timed out");
		}

		/// <summary>
		/// The last price of a symbol in the data file: the close of its last minute, or of its last
		/// day when it has no minutes.
		/// </summary>
		public double Last(string symbol)
		{
			MarketData.Symbol s = Data.Find(symbol);
			return (s.Minutes.Count > 0 ? s.Minutes : s.Days).Last().Close / 100.0;
		}

		/// <summary>
		/// A data table window opened the way other windows open one, once its bars are there.
		/// </summary>
		public HistoricDataForm OpenDataTable(string symbol, string aggregation)
		{
			HistoricDataForm form = (HistoricDataForm)HistoricDataTemplate.Instance.NewForm(Kit);
			new HistoricDataForm.OnSetSymbolAndAggregation(symbol, aggregation).Do(form);
			object shown = typeof(HistoricDataForm).GetField("mySymbol", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			TimeSeries series = (TimeSeries)shown.GetType().GetMethod("GetTimeSeries").Invoke(shown, null);
			PumpUntil(() => series.StatusCode == StatusCode.Ok && !series.GetSmallerOrEqualIterator(series.LastTime).IsAtHead());
			series.DecrementRefCount();
			return form;
		}

		public static TimeSeriesTabularDisplayControl Table(HistoricDataForm form)
		{
			return (TimeSeriesTabularDisplayControl)typeof(HistoricDataForm).GetField("myTimeSeriesDisplayControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		public void Dispose()
		{
			UndoBuffer.Get.ImbueContext(mySavedContext);
			Kit.Dispose();
			myServer.Dispose();
			myDirectory.Dispose();
		}
	}

	[CollectionDefinition("Stand-in FS kit")]
	public class StandInFsKitCollection : ICollectionFixture<StandInFsKit>
	{
	}

	/// <summary>
	/// Runs a command that opens modal dialogs, answering each visible window as it comes up.
	/// </summary>
	public static class Dialogs
	{
		public static void Answering(Action command, Action<Form> answer)
		{
			System.Windows.Forms.Timer answering = new System.Windows.Forms.Timer();
			answering.Interval = 50;
			answering.Tick += delegate
			{
				foreach (Form dialog in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToArray())
					answer(dialog);
			};
			answering.Start();
			try
			{
				command();
			}
			finally
			{
				answering.Dispose();
			}
		}

		public static IEnumerable<Control> Descendants(Control control)
		{
			return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
		}

		/// <summary>
		/// Calls a menu handler of a window.
		/// </summary>
		public static void Click(Form window, string handler)
		{
			window.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
		}
	}
}
