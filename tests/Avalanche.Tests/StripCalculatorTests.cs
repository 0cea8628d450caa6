using System;
using System.Globalization;
using System.Threading;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.StripCalculator;
using DalleZo.Utility;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	[Collection("MessageQueuePoster")]
	public class StripCalculatorTests
	{
		private static string Cell(StripCalculator calc, int row, int column, out string text)
		{
			StripCellValue value = calc.GetCellValue(row, column);
			text = value.CellText;
			return value.StatusText;
		}

		[Fact]
		public void StripsAverageTheLastPricesOfConsecutiveMonths()
		{
			MessageQueuePoster.Init();
			FuturesTestKit kit = new FuturesTestKit();
			kit.Add("CL Z24").Set(StandardRecordFields.LAST, new Price(80));
			kit.Add("CL F25").Set(StandardRecordFields.LAST, new Price(82));
			kit.Add("CL G25");
			kit.Add("CL H25").Set(StandardRecordFields.LAST, new Price(86.5));
			kit.AddChain("CL", "CL Z24", "CL F25", "CL G25", "CL H25");
			// The program hands its data kit to the analytics manager at start-up; instruments read
			// their records through it.
			RecordAnalyticsManager.Instance.BaseKit = kit;

			StripCalculator calc = new StripCalculator(kit, "CL", 3);
			DateTime until = DateTime.Now.AddSeconds(10);
			while (!calc.IsDataReady && DateTime.Now < until)
			{
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.Equal(4, calc.RowCount);
			Assert.Equal("Dec 24", calc.GetColumnHeaderText(4));

			// Row r, strip column c averages months c to c + r: one month is its own last price.
			string text;
			Cell(calc, 0, 5, out text);
			Assert.Equal(82, double.Parse(text, CultureInfo.InvariantCulture));
			Assert.Equal("Ok", Cell(calc, 1, 4, out text));
			Assert.Equal(81, double.Parse(text, CultureInfo.InvariantCulture));

			// A month without a last price is left out, and the cell says so.
			Assert.Equal("Approximated with 3 (instead of 4) values", Cell(calc, 3, 4, out text));
			Assert.Equal(82.83, double.Parse(text, CultureInfo.InvariantCulture), 2);
			// Past the last month the strip is shorter than asked for.
			Assert.Equal("Approximated with 1 (instead of 3) value", Cell(calc, 2, 6, out text));
			Assert.Equal(86.5, double.Parse(text, CultureInfo.InvariantCulture));
			// A strip of months that all lack a price has no value.
			Assert.Equal("No Data", Cell(calc, 0, 6, out text));
			Assert.Equal("-", text);

			calc.Dispose();
		}
	}
}
