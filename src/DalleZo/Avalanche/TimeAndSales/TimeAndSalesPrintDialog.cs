using DalleZo.Avalanche.HistoricData;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// The Time &amp; Sales print dialog: printer, then print options; the data table's dialog,
	/// carrying TimeAndSalesForm.TSPrintOptions.
	/// </summary>
	public class TimeAndSalesPrintDialog : HistoricDataPrintDialog
	{
		public TimeAndSalesPrintDialog()
		{
			Text = "Print Time & Sales";
		}

		public new TimeAndSalesForm.TSPrintOptions ExtraData
		{
			get { return TimeAndSalesPrintOptionsDialog.ToTimeAndSales((HistoricDataForm.TSPrintOptions)base.ExtraData); }
			set { base.ExtraData = TimeAndSalesPrintOptionsDialog.ToHistoricData(value); }
		}
	}
}
