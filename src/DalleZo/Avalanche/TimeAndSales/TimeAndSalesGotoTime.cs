using DalleZo.Avalanche.HistoricData;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// Asks where the Time &amp; Sales grid should go: to its last tick or to a given time. It is
	/// the data table's dialog under its own caption.
	/// </summary>
	public class TimeAndSalesGotoTime : HistoricDataGotoTime
	{
		public TimeAndSalesGotoTime()
		{
			Text = "Go To Time";
			rbLast.Text = "Last tick";
		}
	}
}
