using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Ascending dates held as a first date, a step in days and a count.
	/// </summary>
	internal class EquidistantDateArray : IDateArray
	{
		public EquidistantDateArray(Date firstDate, int dayStep, int count)
		{
			myFirstDate = firstDate;
			myDayStep = dayStep;
			myCount = count;
		}

		public bool IsEmpty { get { return myCount == 0; } }
		public int Count { get { return myCount; } }
		public Date MinDate { get { return IsEmpty ? Date.Undefined : myFirstDate; } }
		public Date MaxDate { get { return IsEmpty ? Date.Undefined : this[myCount - 1]; } }
		public Date this[int index] { get { return myFirstDate + index * myDayStep; } }

		/// <summary>
		/// Index of the date, or -1 when it is not one of the steps.
		/// </summary>
		public int IndexOf(Date d)
		{
			int offset = d - myFirstDate;
			if (offset < 0 || offset % myDayStep != 0 || offset / myDayStep >= myCount)
				return -1;
			return offset / myDayStep;
		}

		/// <summary>
		/// Index of the first date on or after d, or -1 when all dates are before it.
		/// </summary>
		public int IndexOfGE(Date d)
		{
			int offset = d - myFirstDate;
			int i = offset <= 0 ? 0 : (offset + myDayStep - 1) / myDayStep;
			return i < myCount ? i : -1;
		}

		/// <summary>
		/// Index of the last date on or before d, or -1 when all dates are after it.
		/// </summary>
		public int IndexOfLE(Date d)
		{
			int offset = d - myFirstDate;
			if (offset < 0)
				return -1;
			int i = offset / myDayStep;
			return i < myCount ? i : myCount - 1;
		}

		private Date myFirstDate;
		private int myDayStep;
		private int myCount;
	}
}
