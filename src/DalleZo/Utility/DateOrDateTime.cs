using System;

namespace DalleZo.Utility {
	/// <summary>A Date or a DateTime</summary>
	/// <remarks>
	/// <para>A DateOrDateTime consists of either:</para>
	/// <list type="bullet">
	/// <item>a Date</item>
	/// <item>a DateTime</item>
	/// </list>
	/// <para>Dates and DateTimes can always coerce to each other as per the rules of the DateTime and Date structs. Hence, it's valid to use one where the other is expected (knowing that coercion will occur) but not vice versa. For instance, a DateTime can be passed to a method expecting a Date argument.</para>
	/// <para>The DateOrDateTime struct also has a Boolean "HasTimeComponent" to record whether the its value represents a date-only or a date-and-time.</para>
	/// <para>Most uses of this structure will be in code that is generalized over Date vs. DateTime.</para>
	/// <para>As with a Date or DateTime, the value of a DateOrDateTime may be undefined.</para>
	/// </remarks>
	public struct DateOrDateTime {
		
		/// <summary>An DateOrDateTime values for which IsUndefined is true</summary>
		public static readonly DateOrDateTime Undefined = new DateOrDateTime(Date.Undefined);
		
		/// <summary>The date componenet of this structure (DateTime coerces to Date, so this will be defined even if the structure is constructed from a DateTime)</summary>
		private Date myDate;
		/// <summary>The Time componenet of this structure</summary>
		private DateTime myDateTime;
		/// <summary>True iff the struct is undefined</summary>
		/// <remarks>Precalculated for convenience.</remarks>
		private bool myIsUndefined;

		/// <summary>True iff this represents a full DateTime (as opposed to just a Date)</summary>
		private bool myHasTimeComponent;

		/// <summary>Constructs a date-and-time</summary>
		public DateOrDateTime(DateTime dateTime) {
			// DateTime.MinValue is treated as the undefined marker, so a date-and-time built from
			// it is undefined.
			myDateTime = dateTime;
			myHasTimeComponent = true;
			myIsUndefined = (myDateTime == DateTime.MinValue);
			// The time of day is dropped; only year, month and day go into the date part.
			myDate = myIsUndefined ? Date.Undefined : new Date (dateTime.Year, dateTime.Month, dateTime.Day);
		}
		
		/// <summary>Constructs a date-only</summary>
		public DateOrDateTime(Date date) {
			// The date-only form keeps a DateTime at midnight of the same day, so both views are
			// always filled in.
			myDate = date;
			myHasTimeComponent = false;
			myIsUndefined = myDate.IsUndefined;
			// An undefined date maps to DateTime.MinValue, matching the undefined check in the
			// other constructor.
			myDateTime = myIsUndefined ? DateTime.MinValue : new DateTime (date.Year, date.Month, date.Day);
		}

		/// <summary>Returns the date componenet (whether this struct represents a date-only or a date-and-time)</summary>
		/// <returns>Date</returns>
		public Date Date { get { return myDate; } }

		/// <summary>Returns the time componenet (whether this struct represents a date-only or a date-and-time)</summary>
		/// <returns>DateTime</returns>
		public DateTime DateTime { get { return myDateTime; } }
		
		/// <summary>Tells whether this DateOrDateTime is defined (i.e., IsUndefined is false)</summary>
		/// <returns>True iff this DateOrDateTime is defined</returns>
		public bool IsDefined { get { return !IsUndefined; } }
		
		/// <summary>Tells whether this DateOrDateTime is undefined (i.e., equal to Date.Undefined)</summary>
		/// <returns>True iff this DateOrDateTime is undefined</returns>
		public bool IsUndefined { get { return myIsUndefined; } }
		
		/// <summary>Is this a date-and-time or just a date?</summary>
		/// <returns>True iff this DateOrDateTime represents a date-and-time (as opposed to just a date)</returns>
		public bool HasTimeComponent { get { return myHasTimeComponent; } }

		/// <summary>Tells whether this DateOrDateTime equals another object</summary>
		/// <param name="other">Another object</param>
		/// <returns>True iff other is a DateOrDateTime and this.DateTime.Equals (other.DateTime) is true</returns>
		[ParametersChecked]
		public override bool Equals(Object other) {
			// Only DateTime is compared; HasTimeComponent is ignored, so a date-only value equals
			// the date-and-time at midnight of that day.
			if (other is DateOrDateTime) {
				DateOrDateTime isOther = (DateOrDateTime)other;
				return DateTime.Equals (isOther.DateTime);
			}
			return false;
		}
		
		/// <summary>get a hash-coe for this DateOrDateTime</summary>
		/// <returns>A hash code, as specified by DateOrDateTime.GetHashCode</returns>
		public override int GetHashCode() {
			// Hashes the same field Equals compares, so values that are equal hash alike.
			return DateTime.GetHashCode();
		}
	}
}
