using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalleZo.Avalanche.VWAPCalc;
using DalleZo.Avalanche.VWAPCalculator;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// The calculator on the stand-in FS kit: its trades are the closes of the one-minute bars of
	/// MarketData.txt, each with the bar's volume.
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class VWAPCalculatorTests
	{
		private readonly StandInFsKit myFs;

		public VWAPCalculatorTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		private static T Get<T>(VWAPCalculatorForm form, string name)
		{
			return (T)typeof(VWAPCalculatorForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		/// <summary>
		/// Runs a calculation and returns its result once it has ended.
		/// </summary>
		private static string Calculate(VWAPCalculatorForm form, string symbol, DateTime start, DateTime end)
		{
			Get<Control>(form, "cbSymbolEntry").Text = symbol;
			Get<DateTimePicker>(form, "dtpStartTime").Value = start;
			Get<DateTimePicker>(form, "dtpEndTime").Value = end;
			typeof(VWAPCalculatorForm).GetMethod("OnCalculateBtnClicked", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(form, new object[] { null, EventArgs.Empty });
			TextBox result = Get<TextBox>(form, "CalculateText");
			if (Get<IVWAPCalc>(form, "myCalc") != null)
				StandInFsKit.PumpUntil(() => result.Text != "");
			return result.Text;
		}

		// The session of 11 Dec 2026, in the local time the pickers hold.
		private static readonly DateTime Open = new DateTime(2026, 12, 11, 14, 30, 0, DateTimeKind.Utc).ToLocalTime();
		private static readonly DateTime Close = Open.AddHours(6.5);

		/// <summary>
		/// The result text for IBM's trades of the session of at least the given size, worked out
		/// from the data file.
		/// </summary>
		private string Expected(int minSize)
		{
			var trades = myFs.Data.Find("IBM").Minutes.Where(b => b.Time >= Open.ToUniversalTime() && b.Time < Close.ToUniversalTime() && b.Volume >= minSize).ToList();
			double size = trades.Sum(b => (double)b.Volume);
			return (trades.Sum(b => b.Close / 100.0 * b.Volume) / size).ToString("f4") + " ( " + size.ToString("n0") + " ) ";
		}

		[Fact]
		public void TheKitCalculatesOverTheChosenTimesAndSizesAndTheResultIsShown()
		{
			VWAPCalculatorForm form = (VWAPCalculatorForm)VWAPCalculatorTemplate.Instance.NewForm(myFs.Kit);
			Get<CheckBox>(form, "chkMinimumSize").Checked = true;
			Get<NumericUpDown>(form, "udMinimumSize").Value = 15000;
			Assert.Equal(Expected(15000), Calculate(form, "IBM", Open, Close));
			Assert.Equal("Ready", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel").Text);
			form.Dispose();
		}

		[Fact]
		public void BadInputsAreRefusedAndMissingSymbolsAreReported()
		{
			VWAPCalculatorForm form = (VWAPCalculatorForm)VWAPCalculatorTemplate.Instance.NewForm(myFs.Kit);
			ErrorProvider errors = Get<ErrorProvider>(form, "myErrorProvider");

			Assert.Equal("", Calculate(form, " ", Open, Close));
			Assert.Equal("Please enter a symbol name", errors.GetError(Get<Control>(form, "btnSymbolLookup")));
			Assert.Equal("", Calculate(form, "IBM", Close, Close));
			Assert.Equal("Start Time must be less than End Time", errors.GetError(Get<Control>(form, "dtpStartTime")));
			Assert.Equal("", Calculate(form, "IBM", Close.AddDays(-14).AddSeconds(-1), Close));
			Assert.NotEqual("", errors.GetError(Get<Control>(form, "dtpEndTime")));

			// Fourteen days is still allowed; an emptied price box means no limit.
			Get<CheckBox>(form, "chkMinimumPrice").Checked = true;
			Get<TextBox>(form, "txtMinimumPrice").Text = "";
			Assert.Equal(Expected(0), Calculate(form, "IBM", Close.AddDays(-14), Close));

			// A run that ends with no progress and no value has found no such symbol.
			Assert.Equal("0.0000 ( 0 ) ", Calculate(form, "NOSUCH", Open, Close));
			Assert.Equal("Symbol does not exist", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel").Text);
			form.Dispose();
		}
	}
}
