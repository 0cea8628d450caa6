using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The trading calendar of a symbol: which days are working days.
	/// </summary>
	public interface IWorkdayChecker : IDisposable
	{
		bool IsWorkingDay(Date d);

		/// <summary>
		/// Counts the working days from d1 up to but not including d2; negative when d2 is
		/// before d1.
		/// </summary>
		int NumberOfWorkingDaysBetween(Date d1, Date d2);
	}
}
