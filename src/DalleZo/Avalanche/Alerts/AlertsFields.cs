/*
 * Fixed display lists of price field names and day choices used by alert entries.
 */
namespace DalleZo.Avalanche.Alerts
{	
	public class AlertsFields
	{
		public static readonly string[] FieldItems = {
			"Open", "High", "Low", "Last",
			"Change", "%Change", "Volume", "OpenInt",
			"TradeSize", "BidSize", "AskSize", "Bid", "Ask"
			};

		public static readonly string[] DayItems =
			{
			"Today", "Tomorrow", "Weekdays", "mm/dd/yyyy"
			};	
	}
}
