using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Ascending dates kept one by one.
	/// </summary>
	internal class FullDateArray : IDateArray
	{
		public FullDateArray(Date[] dates)
		{
			myDates = dates;
		}

		public bool IsEmpty { get { return myDates.Length == 0; } }
		public int Count { get { return myDates.Length; } }
		public Date MinDate { get { return IsEmpty ? Date.Undefined : myDates[0]; } }
		public Date MaxDate { get { return IsEmpty ? Date.Undefined : myDates[myDates.Length - 1]; } }
		public Date this[int index] { get { return myDates[index]; } }

		/// <summary>
		/// Index of the date, or -1 when it is not in the array.
		/// </summary>
		public int IndexOf(Date d)
		{
			int i = Array.BinarySearch(myDates, d);
			return i >= 0 ? i : -1;
		}

		/// <summary>
		/// Index of the first date on or after d, or -1 when all dates are before it.
		/// </summary>
		public int IndexOfGE(Date d)
		{
			int i = Array.BinarySearch(myDates, d);
			if (i < 0) i = ~i;
			return i < myDates.Length ? i : -1;
		}

		/// <summary>
		/// Index of the last date on or before d, or -1 when all dates are after it.
		/// </summary>
		public int IndexOfLE(Date d)
		{
			int i = Array.BinarySearch(myDates, d);
			return i >= 0 ? i : ~i - 1;
		}

		private Date[] myDates;
	}
}
