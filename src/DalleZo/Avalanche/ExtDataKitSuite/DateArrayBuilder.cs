/*
 * Collects strictly increasing dates and turns them into an IDateArray. A date can be added
 * directly, or as a positive offset from the last accepted date. Each Add runs a Check overload
 * first and stores the date only when it passes, updating myLastDate so the next check and offset
 * build on it. Build picks a compact start-plus-step form when more than two dates share one
 * spacing, else copies every date.
 */
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite {
	internal class DateArrayBuilder
	{
		private Date myLastDate = Date.Undefined;
		private ArrayList myDates = new ArrayList();

		public int Count => myDates.Count;

        public void Clear()
		{
			myDates.Clear();
			myLastDate = Date.Undefined;
		}

		public bool Add(Date d)
		{
			if (!Check(d))
				return false;

			myDates.Add(d);
			myLastDate = d;

			return true;
		}

		public bool Add(int dOffset)
		{
			if (!Check(dOffset))
				return false;

			return Add(myLastDate + dOffset);
		}

		public bool AddRange(Date[] dates)
		{
			foreach (Date d in dates)
				if (!Add(d)) return false;
			return true;
		}

        public bool AddList(params Date[] dates)
        {
            return (AddRange(dates));
        }

		public Date this[int index] => (Date) myDates[index];

        public IDateArray Build()
		{
			// Two or fewer dates go to FullDateArray; e.g. three dates each 3 apart give dStep 3
			// and EquidistantDateArray(first, 3, 3).
			if (Count > 2 && isEquidistant())
			{
				Date d0 = this[0];
				int dStep = this[1] - d0;
				return new EquidistantDateArray(d0, dStep, Count);
				
			}
			else
				return new FullDateArray((Date[])myDates.ToArray(typeof(Date)));
		}

		private bool isEquidistant()
		{
			if (Count <= 2)
				return true;
			Date prevDate = this[0];
			Date d1 = this[1];
			int dStep = d1 - prevDate;
			prevDate = d1;
			for (int i=2; i < Count; ++i)
			{
				Date d = this[i];
				int dOffs = d - prevDate;
				if (dOffs != dStep)
					return false;
				prevDate = d;
			}
			return true;
		}

		private bool Check(Date d)
		{
			if (d.IsUndefined)
				return false;

			return (!myLastDate.IsDefined || d > myLastDate);
		}

		private bool Check(int dOffset)
		{
			if (myLastDate.IsUndefined || dOffset <= 0)
				return false;
			return true;
		}
	}
}
