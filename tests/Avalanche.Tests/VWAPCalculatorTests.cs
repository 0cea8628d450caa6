using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.VWAPCalc;
using DalleZo.Avalanche.VWAPCalculator;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class VWAPCalculatorTests
	{
		// A kit with a VWAP facet: it keeps each request and answers with a calculation the test
		// drives, or with none, as for a quotes-only symbol.
		private class VwapKit : Kit, VWAPCalcFacet
		{
			public readonly List<object[]> Requests = new List<object[]>();
			public Calc Answer;
			public string KitPrefix { get { return ""; } }
			public void Dispose() { }
			public IVWAPCalc GetVWAPCalcFor(SymbolName symbol, DateTime from, DateTime to, double minPrice, double maxPrice, int minSize, int maxSize)
			{
				Requests.Add(new object[] { symbol.ToString(), from, to, minPrice, maxPrice, minSize, maxSize });
				return Answer;
			}
		}

		private class Calc : RefCountedImpl, IVWAPCalc
		{
			public double CalculatedValue { get; set; }
			public double CalculatedSize { get; set; }
			public void Cancel() { }
			public event VWAPCalcUpdateDelegate VWAPCalcUpdate;
			public void Report(double percent, bool finished) { VWAPCalcUpdate(percent, finished); }
			protected override void dispose() { }
		}

		private static T Get<T>(VWAPCalculatorForm form, string name)
		{
			return (T)typeof(VWAPCalculatorForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		private static void Calculate(VWAPCalculatorForm form, string symbol, DateTime start, DateTime end)
		{
			Get<Control>(form, "cbSymbolEntry").Text = symbol;
			Get<DateTimePicker>(form, "dtpStartTime").Value = start;
			Get<DateTimePicker>(form, "dtpEndTime").Value = end;
			typeof(VWAPCalculatorForm).GetMethod("OnCalculateBtnClicked", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(form, new object[] { null, EventArgs.Empty });
		}

		private static readonly DateTime End = new DateTime(2024, 3, 4, 16, 0, 0);

		[Fact]
		public void TheKitCalculatesOverTheChosenTimesAndSizesAndTheResultIsShown()
		{
			MessageQueuePoster.Init();
			VwapKit kit = new VwapKit { Answer = new Calc() };
			VWAPCalculatorForm form = (VWAPCalculatorForm)VWAPCalculatorTemplate.Instance.NewForm(kit);
			Get<CheckBox>(form, "chkMinimumSize").Checked = true;
			Get<NumericUpDown>(form, "udMinimumSize").Value = 100;
			Calculate(form, "IBM", End.AddHours(-6), End);

			// The pickers hold local time; the kit gets UTC. An unchecked limit is sent as 0.
			Assert.Equal(new object[] { "IBM", End.AddHours(-6).ToUniversalTime(), End.ToUniversalTime(), 0.0, 0.0, 100, 0 }, kit.Requests[0]);
			kit.Answer.Report(40, false);
			Assert.Equal(40, Get<ToolStripProgressBar>(form, "toolStripProgressBar").Value);
			kit.Answer.CalculatedValue = 100.25;
			kit.Answer.CalculatedSize = 900;
			kit.Answer.Report(100, true);
			Assert.Equal("100.2500 ( 900 ) ", Get<TextBox>(form, "CalculateText").Text);
			Assert.Equal("Ready", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel").Text);
			form.Dispose();
		}

		[Fact]
		public void BadInputsAreRefusedAndMissingOrQuotesOnlySymbolsAreReported()
		{
			MessageQueuePoster.Init();
			VwapKit kit = new VwapKit();
			VWAPCalculatorForm form = (VWAPCalculatorForm)VWAPCalculatorTemplate.Instance.NewForm(kit);
			ErrorProvider errors = Get<ErrorProvider>(form, "myErrorProvider");

			Calculate(form, " ", End.AddHours(-1), End);
			Assert.Equal("Please enter a symbol name", errors.GetError(Get<Control>(form, "btnSymbolLookup")));
			Calculate(form, "IBM", End, End);
			Assert.Equal("Start Time must be less than End Time", errors.GetError(Get<Control>(form, "dtpStartTime")));
			Calculate(form, "IBM", End.AddDays(-14).AddSeconds(-1), End);
			Assert.NotEqual("", errors.GetError(Get<Control>(form, "dtpEndTime")));
			Assert.Empty(kit.Requests);

			// Fourteen days is still allowed; an emptied price box means no limit.
			Get<CheckBox>(form, "chkMinimumPrice").Checked = true;
			Get<TextBox>(form, "txtMinimumPrice").Text = "";
			Calculate(form, "IBM", End.AddDays(-14), End);
			Assert.Equal(0.0, kit.Requests[0][3]);
			Assert.Equal("Symbol is quotes-only symbol", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel").Text);
			Assert.Equal("0.0000 ( 0 ) ", Get<TextBox>(form, "CalculateText").Text);

			// A run that ends with no progress and no value has found no such symbol.
			kit.Answer = new Calc();
			Calculate(form, "NOSUCH", End.AddHours(-1), End);
			kit.Answer.Report(100, true);
			Assert.Equal("Symbol does not exist", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel").Text);
			form.Dispose();
		}
	}
}
