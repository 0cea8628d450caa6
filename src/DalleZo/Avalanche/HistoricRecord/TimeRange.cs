namespace DalleZo.Avalanche.HistoricRecord
{
	/// <summary>
	/// Constants of the time-of-day ranges used by historic records.
	/// </summary>
	public class TimeRange
	{
		/// <summary>
		/// The minutes of one day; a TimeOfDay runs from 0 to this value inclusive.
		/// </summary>
		public const int kOneDayInMins = 24 * 60;
	}
}
