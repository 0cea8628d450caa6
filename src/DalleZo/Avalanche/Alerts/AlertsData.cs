/*
 * Holds one set of alert state: four alert collections (price, condition, news, time),
 * notification settings, an alert log and a condition history, each created on construction.
 */
namespace DalleZo.Avalanche.Alerts
{
	public class AlertsData
	{
		public AlertsCollection PriceAlerts			= new AlertsCollection();
		public AlertsCollection ConditionAlerts		= new AlertsCollection();
		public AlertsCollection NewsAlerts			= new AlertsCollection();
		public AlertsCollection TimeAlerts			= new AlertsCollection();
		public NotificationParams NotificationParams = NotificationParams.CreateDefault();
		public AlertsLogCollection AlertsLog				= new AlertsLogCollection();
		public string[] ConditionHistory			= new string[0];
	}
}
