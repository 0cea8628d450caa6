/*
 * Holds a from/to pair of TimeOfDay values that the range owns and updates in place. Constructors
 * and Assign copy values into these two objects, so references taken through From and To keep
 * reflecting later changes. The range is valid only when both ends are valid, and it is empty when
 * invalid or when both ends have equal minutes. The string form is the from end, a dash, then the
 * to end; parsing also sets the IsUTC flag.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Utility;

namespace DalleZo.Avalanche.HistoricRecord
{
	public class TimeOfDayRange
	{
        /// <summary>
        /// Both ends are created here and never replaced; every setter copies into them instead.
        /// </summary>
        private TimeOfDay myFrom = new TimeOfDay();
        private TimeOfDay myTo = new TimeOfDay();

        public TimeOfDayRange()
		{
		}

        public TimeOfDayRange(TimeOfDayRange other)
        {
            Assign(other);
        }

        public TimeOfDayRange(int fromTotMins, int toTotMins)
		{
			myFrom.TotalMinutes = fromTotMins;
            myTo.TotalMinutes = toTotMins;
        }

        /// <summary>
        /// Only TotalMinutes is read from each argument, so the range keeps no reference to the
        /// passed objects.
        /// </summary>
        public TimeOfDayRange(TimeOfDay from, TimeOfDay to)
        {
            myFrom.TotalMinutes = from.TotalMinutes;
            myTo.TotalMinutes = to.TotalMinutes;
        }

        public void Clear()
        {
            myFrom.Clear();
            myTo.Clear();
        }

        public void Invalidate()
        {
            myFrom.Invalidate();
            myTo.Invalidate();
        }

        public bool IsValid
        {
            get
            {
                return myFrom.IsValid && myTo.IsValid;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // A valid range whose ends match, such as 600 and 600, is empty; a range whose
                // from is later than its to is not counted as empty here.
                return !IsValid || myFrom.TotalMinutes == myTo.TotalMinutes;
            }
        }

        public bool IsFull
        {
            get
            {
                return myFrom.IsMIN && myTo.IsMAX;
            }
        }

        public void SetFull()
        {
            Assign(TimeOfDay.MIN, TimeOfDay.MAX);
        }

		/// <summary>
		/// Shared range from TimeOfDay.MIN to TimeOfDay.MAX, built through the minute-copying
		/// constructor.
		/// </summary>
		public static readonly TimeOfDayRange FULL = 
			new TimeOfDayRange(TimeOfDay.MIN, TimeOfDay.MAX);

		public void Assign(TimeOfDayRange other)
		{
			myFrom.Assign(other.myFrom);
            myTo.Assign(other.myTo);
		}

        public void Assign(TimeOfDay from, TimeOfDay to)
        {
            myFrom.Assign(from);
            myTo.Assign(to);
        }

        #region string marshal

        public override string ToString()
        {
            return myFrom.ToString() + "-" + myTo.ToString();
        }

        public bool TrySetString(string s)
        {
            // Invalidating first means that a failure before an end is parsed leaves that end
            // invalid rather than holding its old value.
            Invalidate();
            Parser p = new Parser(s);
            // IsUTC depends only on whether an "L" appears anywhere in the input, and it is set
            // even if parsing fails later.
            this.IsUTC = !s.Contains("L");
            string from = p.GetUpToDelimiter('-', true);
            // A null from part fails the parse with both ends still invalid.
            if (from == null)
                return false;

            if (!myFrom.TrySetString(from))
                return false;

            // Whatever follows the dash becomes the to end, and the method returns whether that
            // end parsed.
            return myTo.TrySetString(p.GetRemainingContent(true));
        }

        public bool IsUTC { get; set; }

        /// <summary>
        /// The setter discards TrySetString's result, so callers that need to know whether parsing
        /// worked should call TrySetString directly.
        /// </summary>
        public string AsString
		{
			get
			{
				return ToString();
			}
			set
			{
				TrySetString(value);
			}
		}

		#endregion

        #region Access
        public TimeOfDay From
        {
            get
            {
                return myFrom;
            }
        }

        public TimeOfDay To
        {
            get
            {
                return myTo;
            }
        }
        #endregion
    }
}
