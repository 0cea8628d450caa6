namespace DalleZo.Utility
{
    using System;

    /// <summary>Represents dates.</summary>
    /// <remarks>
    /// <para>A <c>Date</c> is stored as the number of days since
    /// <c>Date.MinValue</c>, and provides similar operations to
    /// <c>DateTime</c>.</para>
    /// <para>You can convert between between <c>Date</c> and <c>DateTime</c> values 
    /// using <c>Date.ToDateTime</c> and <c>Date.From</c>.</para>
    /// <para>To convert a <c>Date</c> to a text value, use 
    /// <c>Date.ToString</c>.  To parse text into a <c>Date</c>, use 
    /// <c>DateTime.Parse</c> followed by <c>Date.From</c>.</para>
    /// <para>It is still acceptable to perform &quot;+&quot; and &quot;-&quot;
    /// operations directly on <c>Dates</c>.</para>
    /// </remarks>
    public struct Date : IComparable
    {
        /// <summary>
        /// This is the count of days since 0001-01-01, the same origin as DateTime ticks, so
        /// converting either way divides or multiplies by 864,000,000,000. ToDateTime only succeeds
        /// for counts from 0 to 3,652,058 (31/12/9999). MaxValue and any negative count lie outside
        /// that range.
        /// </summary>
        private int myEncodedDate;
        /// <summary>
        /// This flag affects ToString only; equality, ordering and hashing ignore it.
        /// </summary>
        private bool myHideDayOfMonth;

        /// <summary>The smallest possible date, whose <c><see cref="Date.TotalDays">TotalDays</see></c> 
        /// is <m>0</m>.</summary>
        /// <remarks>
        /// <para>This does not mean it is the day of the start of the universe,
        /// the first year of the Common Era or the start of AD. The
        /// <c>TotalDays</c> is an internal encoding of which the external
        /// ("properties") representation is the three components of year,
        /// month and day.</para>
        /// </remarks>
        /// <seealso>TotalDays</seealso>
        /// <seealso>Date.Undefined</seealso>
        public static readonly Date MinValue = new Date(1, 1, 1);

        /// <summary>The largest possible date.</summary>
        public static readonly Date MaxValue = new Date(Int32.MaxValue);

        /// <summary>A value which means "no date".</summary>
        /// <remarks>
        /// <para>If you need a default you can use Date.Today.  If you need
        /// to indicate the absence of a date, use <c>Date.Undefined</c>.</para>
        /// </remarks>
        /// <seealso>Date.IsDefined</seealso>
        /// <seealso>Date.IsUndefined</seealso>
        /// <seealso><see cref="Date.TotalDays">TotalDays</see></seealso>
        /// <seealso>Date.MinValue</seealso>
        public static readonly Date Undefined = MinValue;

        /// <summary>Initialises a new instance for the given year, month, and
        /// day of month.</summary>
        public Date(int year, int month, int day)
        {
            // The count must agree with DateTime's day numbering, because ToDateTime and From both
            // rely on it.
            myEncodedDate = DateUtil.EncodeDate(year, month, day);
            myHideDayOfMonth = false;
        }

        /// <summary>Initialises a new instance for the given year and month,
        /// with an unspecified day.</summary>
        /// <remarks>
        /// <para>The day is stored internally as the first of the month and
        /// hidden from the user, this is to simplify date arithmetic for
        /// monthly intervals.  Displaying the date will show the month and
        /// year only.</para>
        /// </remarks>
        public Date(int year, int month)
        {
            // Arithmetic builds its result through the day-count constructor, which drops the
            // hidden-day flag. For example, Date(2003, 5) + 31 prints as a full date.
            myEncodedDate = DateUtil.EncodeDate(year, month, 1);
            myHideDayOfMonth = true;
        }

        /// <summary>Initialises a new instance with the given number of days,
        /// where <m>0</m> represents <c>Date.MinValue</c>.</summary>
        private Date(int totalDays)
        {
            myEncodedDate = totalDays;
            myHideDayOfMonth = false;
        }


        /// <summary>Gets the number of days since <c>Date.MinValue</c>.</summary>
        public int TotalDays
        {
            get { return myEncodedDate; }
        }

        /// <summary>Gets the day of the month (a day in the range <m>1</m> to
        /// <m>31</m>).</summary>
        public int Day
        {
            get { return DateUtil.GetDay(myEncodedDate); }
        }

        /// <summary>Gets the day of the week as an enum value.</summary>
        public DayOfWeek DayOfWeek
        {
            get { return DateUtil.GetWeekday(myEncodedDate); }
        }

        /// <summary>Returns true if this <c>Date</c> is has a defined value.</summary>
        public bool IsDefined
        {
            // Undefined is MinValue, so 0001-01-01 itself counts as undefined. So does
            // default(Date), whose count is 0.
            get { return (TotalDays != Undefined.TotalDays); }
        }

        /// <summary>Returns true if this <c>Date</c> has the undefined value.</summary>
        public bool IsUndefined
        {
            get { return (TotalDays == Undefined.TotalDays); }
        }

        /// <summary>Gets the month (a value in the range <m>1</m> to 
        /// <m>12</m>).</summary>
        public int Month
        {
            get { return DateUtil.GetMonth(myEncodedDate); }
        }

        /// <summary>Creates a new instance for today according to the local
        /// system clock.</summary>
        public static Date Today
        {
            get
            {
                DateTime dt = DateTime.Now;
                // Only the local calendar date is kept; the time of day is dropped.
                return new Date(dt.Year, dt.Month, dt.Day);
            }
        }


        /// <summary>Gets the year.</summary>
        /// <example>For a date like "23/05/2003", this returns
        /// <c>2003</c>.</example>
        public int Year
        {
            get { return DateUtil.GetYear(myEncodedDate); }
        }


        /// <summary>Formats a <c>Date</c> according to the current
        /// culture.</summary>
        public override string ToString()
        {
            if ( myHideDayOfMonth )
            {
                DateTime dt = Date.ToDateTime(this);
                // "MMM" gives the current culture's abbreviated month name, for example "May
                // 2003".
                return dt.ToString("MMM yyyy");
            }
            else
                return Date.ToDateTime(this).ToShortDateString();
        }

        /// <summary>Gets a <c>Date</c> for the given number of days since 
        /// <c>Date.MinValue</c>.</summary>
        /// <seealso><see cref="Date.TotalDays">TotalDays</see></seealso>
        public static Date operator+(Date t, int days)
        {
            // No range check is made: the sum wraps on int overflow, and a negative count is
            // stored as it is.
            return new Date(t.TotalDays + days);
        }

        /// <summary>Gets a <c>Date</c> for the given earlier number of days 
        /// than a given <c>Date</c>.</summary>
        public static Date operator-(Date t, int days)
        {
            return new Date(t.TotalDays - days);
        }

        /// <summary>Gets the number of days difference between two 
        /// <c>Date</c>s.</summary>
        public static int operator-(Date t1, Date t2)
        {
            // For example, 23/05/2003 minus 20/05/2003 gives 3; the result is negative when t1 is
            // the earlier date.
            return t1.myEncodedDate - t2.myEncodedDate;
        }

        public static bool operator==(Date t1, Date t2)
        {
            // This compares day counts only, so Date(2003, 5) == Date(2003, 5, 1) is true even
            // though the two print differently.
            return t1.TotalDays == t2.TotalDays;
        }

        public static bool operator<(Date t1, Date t2)
        {
            return t1.TotalDays < t2.TotalDays;
        }

        public static bool operator>(Date t1, Date t2)
        {
            return t1.TotalDays > t2.TotalDays;
        }

        public static bool operator<=(Date t1, Date t2)
        {
            return t1.TotalDays <= t2.TotalDays;
        }

        public static bool operator>=(Date t1, Date t2)
        {
            return t1.TotalDays >= t2.TotalDays;
        }

        public static bool operator!=(Date t1, Date t2)
        {
            return t1.TotalDays != t2.TotalDays;
        }

        /// <summary>Returns true if both instances have the same value.</summary>
        [ParametersChecked]
        public override bool Equals(object other)
        {
            // Null and boxed values of any other type, including DateTime, give false.
            if ( other is Date ) 
            {
                Date dd = (Date) other;
                return dd == this;
            }
            else
                return false;
        }

        /// <summary>Returns the internal representation of the date, which is
        /// the number of days since <c>Date.MinValue</c>.</summary>
        public override int GetHashCode()
        {
            // Equal dates have equal day counts, which keeps the hash consistent with ==.
            return myEncodedDate;
        }


        /// <summary>Returns a new instance with the hours, minutes, and
        /// seconds set to zero.</summary>
        public static DateTime ToDateTime(Date d)
        {
            return new DateTime(d.myEncodedDate * Time.TICKS_PER_DAY);
        }


        /// <summary>Returns a new instance with the hours, minutes, and
        /// seconds set to zero.</summary>
        public DateTime ToDateTime()
        {
            return new DateTime(myEncodedDate * Time.TICKS_PER_DAY);
        }

        /// <summary>Returns a new Date object with the
        /// same day, month and year as the supplied <c>DateTime</c>.</summary>
        /// <seealso>Date.Split</seealso>
        [ParametersChecked]
        public static Date From(DateTime t)
        {
            return new Date((int)(t.Ticks / Time.TICKS_PER_DAY));
        }

        /// <summary>Returns a new instance, given a
        /// number of days relative to <c>Date.MinValue</c>.</summary>
        /// <seealso><see cref="Date.TotalDays">TotalDays</see></seealso>
        public static Date From(int totalDays)
        {
            return new Date(totalDays);
        }

        /// <summary>Returns Date and TimeSpan objects representing the
        /// supplied <c>DateTime</c>.</summary>
        /// <seealso>Date.From(DateTime)</seealso>
        public static void Split(DateTime dt, out Date d, out TimeSpan t)
        {
            // From truncates the ticks to whole days, so t is the time of day, from zero up to
            // just under 24 hours. d.ToDateTime() + t gives back the ticks of dt, with Kind
            // Unspecified.
            d = Date.From(dt);
            t = dt - d.ToDateTime();
        }

        [ParametersChecked]
        public int CompareTo(object obj)
        {
            // For null, unboxing throws NullReferenceException, and for anything other than a Date
            // it throws InvalidCastException, so no ordering is returned in either case.
            Date d = (Date)obj;
            return myEncodedDate.CompareTo(d.myEncodedDate);
        }

    }
}
