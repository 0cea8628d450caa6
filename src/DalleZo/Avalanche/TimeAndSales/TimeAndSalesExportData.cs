using System.Windows.Forms;
using DalleZo.Avalanche.HistoricData;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// Asks which Time &amp; Sales rows to export or copy and how to write them. It is the data
	/// table's dialog without the "all records" choice, which a tick history cannot offer.
	/// </summary>
	public class TimeAndSalesExportData : HistoricDataExportData
	{
		public TimeAndSalesExportData()
		{
			foreach (Control control in Controls)
			{
				if (control is RadioButton && control.Text == "All records")
					control.Visible = false;
			}
			Text = "Export Time & Sales Data";
		}

		public new STimeAndSalesData.RangeOption RangeOption
		{
			get
			{
				switch (base.RangeOption)
				{
					case SHistoricDataProps.RangeOption.RecordsTo: return STimeAndSalesData.RangeOption.RecordsTo;
					case SHistoricDataProps.RangeOption.FromTo: return STimeAndSalesData.RangeOption.FromTo;
					default: return STimeAndSalesData.RangeOption.LastRecords;
				}
			}
			set
			{
				switch (value)
				{
					case STimeAndSalesData.RangeOption.RecordsTo: base.RangeOption = SHistoricDataProps.RangeOption.RecordsTo; break;
					case STimeAndSalesData.RangeOption.FromTo: base.RangeOption = SHistoricDataProps.RangeOption.FromTo; break;
					default: base.RangeOption = SHistoricDataProps.RangeOption.LastRecords; break;
				}
			}
		}
	}
}
