/*
 * Reuses the historic-data print options dialog for the Time & Sales window by converting between
 * the two forms' TSPrintOptions types one field at a time. ExtraData hides the base property: a
 * read converts the stored base value into a newly built Time & Sales value, and a write converts
 * it back before storing it.
 */
using DalleZo.Avalanche.HistoricData;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// Edits the Time &amp; Sales print options (rows, fit to width, colour); the data table's
	/// dialog, carrying TimeAndSalesForm.TSPrintOptions.
	/// </summary>
	public class TimeAndSalesPrintOptionsDialog : HistoricDataPrintOptionsDialog
	{
		public TimeAndSalesPrintOptionsDialog()
		{
			Text = "Time & Sales Print Options";
		}

		public new TimeAndSalesForm.TSPrintOptions ExtraData
		{
			// The value returned is built fresh on each read, so changing one of its fields has no
			// effect on the dialog until the whole value is assigned back through the setter.
			get { return ToTimeAndSales((HistoricDataForm.TSPrintOptions)base.ExtraData); }
			set { base.ExtraData = ToHistoricData(value); }
		}

		/// <summary>
		/// Only NumBars, FitWidth and Color are carried. A field added to either type must go into
		/// both converters, or it is dropped on the way through.
		/// </summary>
		internal static TimeAndSalesForm.TSPrintOptions ToTimeAndSales(HistoricDataForm.TSPrintOptions options)
		{
			TimeAndSalesForm.TSPrintOptions result = new TimeAndSalesForm.TSPrintOptions();
			result.NumBars = options.NumBars;
			result.FitWidth = options.FitWidth;
			result.Color = options.Color;
			return result;
		}

		internal static HistoricDataForm.TSPrintOptions ToHistoricData(TimeAndSalesForm.TSPrintOptions options)
		{
			HistoricDataForm.TSPrintOptions result = new HistoricDataForm.TSPrintOptions();
			result.NumBars = options.NumBars;
			result.FitWidth = options.FitWidth;
			result.Color = options.Color;
			return result;
		}
	}
}
