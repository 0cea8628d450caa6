using System;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// The opening and closing time of day of one trading session of a symbol.
	/// </summary>
	[Serializable]
	public struct SessionTimes
	{
		private int myStartHour;
		private int myStartMinute;
		private int myEndHour;
		private int myEndMinute;

		public SessionTimes(int startHour, int startMinute, int endHour, int endMinute)
		{
			myStartHour = startHour;
			myStartMinute = startMinute;
			myEndHour = endHour;
			myEndMinute = endMinute;
		}

		public TimeSpan Start
		{
			get { return new TimeSpan(myStartHour, myStartMinute, 0); }
		}

		public TimeSpan End
		{
			get { return new TimeSpan(myEndHour, myEndMinute, 0); }
		}
	}
}
