using DalleZo.Utility;

namespace DalleZo.Avalanche.HistoricRecord
{
	/// <summary>
	/// TimeOfDay encapsulates the notion of the time of day to the nearest minute
	/// </summary>
	public class TimeOfDay
	{
		/// <summary>
		/// A constant that represents the minimum value that TimeOfDay can have
		/// </summary>
		public static readonly TimeOfDay MIN = new TimeOfDay(0, 0);

		/// <summary>
		/// A constant that represents the maximum value that TimeOfDay can have
		/// </summary>
		public static readonly TimeOfDay MAX = new TimeOfDay(24, 0);

		// -- member variables --
		int myTotMins;

		// ---- constructors

		/// <summary>
		/// Constructor for the TimeOfDay class
		/// </summary>
		public TimeOfDay()
		{
			myTotMins = 0;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public TimeOfDay(TimeOfDay other)
		{
			myTotMins = other.myTotMins;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public TimeOfDay(int totalMinutes)
		{
			// No range check is made here or in Set(int); callers use IsValid to find values
			// outside the day.
			myTotMins = totalMinutes;
		}
	
		/// <summary>
		/// Constructor
		/// </summary>
		public TimeOfDay(int hour, int minute)
		{
			Set(hour, minute);
		}

		// ---- sets ----

		/// <summary>
		/// Sets the time of day to the the specified number of minutes
		/// </summary>
		/// <param name="totalMinutes">Total number of minutes to set this to</param>
		public void Set(int totalMinutes)
		{
			myTotMins = totalMinutes;
		}

		/// <summary>
		/// Sets the time of day to the specified hour and minute
		/// </summary>
		/// <param name="hour">Hour to set</param>
		/// <param name="minute">Minute to set</param>
		public void Set(int hour, int minute)
		{
			myTotMins = hour * 60 + minute;
		}

		/// <summary>
		/// Sets the time of day to the earlist time of day - no hour or minute
		/// </summary>
		public void SetMIN()
		{
			Set (0);
		}

		/// <summary>
		/// Sets the time of day to the latest time of day - hour is 24 and minute is 0
		/// </summary>
		public void SetMAX()
		{
			Set (24, 0);
		}

		/// <summary>
		/// Sets the time to the zero time of day
		/// </summary>
		public void Clear()
		{
			Set(0);
		}

		/// <summary>
		/// Sets the time of day to the invalid time of day
		/// </summary>
		public void Invalidate()
		{
			Set(-1);
		}

		/// <summary>
		/// Answers true if the time of day is valid
		/// </summary>
		public bool IsValid {
			get {
				// The upper bound is inclusive, so the end-of-day value tested by IsMAX also
				// counts as valid.
				return 0 <= myTotMins && myTotMins <= TimeRange.kOneDayInMins;
			}
		}

		/// <summary>
		/// Anwers true if this time of day equals the earlist time of day
		/// </summary>
		public bool IsMIN {
			get {
				return myTotMins == 0;
			}
		}

		/// <summary>
		/// Answers true if this time of day equals the latest time of day - hour = 24, minute = 0
		/// </summary>
		public bool IsMAX {
			get {
				return myTotMins  == TimeRange.kOneDayInMins;
			}
		}

		// ---- gets and sets ----

		/// <summary>
		/// Property for the total number of minutes that define a time of day
		/// </summary>
		public int TotalMinutes {
			get {
				return myTotMins;
			}
			set {
				myTotMins = value;
			}
		}

		/// <summary>
		/// Propery for the hour of the time of day
		/// </summary>
		public int Hour {
			get {
				return myTotMins/60;
			}
			set {
				// keep minute the same and adjust hour
				int currHour = Hour;
				int reqdHour = value;
				// Shifting by whole hours keeps the minute, e.g. 9:30 (570) set to hour 11 adds
				// 120 to give 690.
				int adjMinutes = (reqdHour - currHour) * 60;
				myTotMins += adjMinutes;
			}
		}

		/// <summary>
		/// Property for the minute of the time of day
		/// </summary>
		public int Minute {
			get {
				return myTotMins % 60;
			}
			set {
				// keep hour the same and adjust minute
				int currMin = Minute;
				int reqdMin = value;
				int adjMinutes = reqdMin - currMin;
				myTotMins += adjMinutes;
			}
		}
	
		// ---- methods ----

		/// <summary>
		/// Assign - sets all properties to the values of the given instance
		/// </summary>
		/// <param name="other"></param>
		public void Assign(TimeOfDay other)
		{
			myTotMins = other.myTotMins;
		}

		/// <summary>
		/// Answers the string representation of the receiver
		/// </summary>
		public override string ToString()
		{
			if (IsValid)
			{
				int hour = Hour;
				// Minutes are not zero-padded, so 545 minutes prints as "9:5"; TrySetString reads
				// that form back to 545.
				return hour.ToString() + ":" + Minute.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// TrySetString parses the given string in hh:mm format and sets the receiver to
		/// that value. Answers true if successful.
		/// </summary>
		/// <param name="s">The string to parse</param>
		public bool TrySetString(string s)
		{
			// Every early false return below leaves the value at -1, so a failed parse always
			// leaves IsValid false.
			Invalidate();

			Parser parser = new Parser(s);
			
			// try to get hour
			string sHour = parser.GetInt(true);
			if (sHour == null)
			{
				return false;
			}
			int hour;
			if (!int.TryParse(sHour, out hour))
			{
				return false;
			}
			// Hour 24 passes here only to be accepted later with minute 0.
			if (hour < 0 || hour > 24)
			{
				return false;
			}
			// next char should be a ":"
			if (!parser.SkipChar(':', false, true))
			{
				return false;
			}
			
			// get minutes
			string sMinute = parser.GetInt(true);
			if (sMinute == null)
			{
				return false;
			}
			int minute;
			if (!int.TryParse(sMinute, out minute))
			{
				return false;
			}
			if (minute < 0 || minute > 60)
			{
				return false;
			}

			if (hour == 24)
			{
				if (minute == 0)
				{
					// An input of 24:00 is stored as the end of day, so it comes back as IsMAX.
					myTotMins = TimeRange.kOneDayInMins;
					return true;
				}
				else 
				{
					return false;
				}
			}

			myTotMins = hour * 60 + minute;
			return true;
		}

        /// <summary>
        /// Gets or sets the string representation of the receiver
        /// </summary>
        public string AsString
        {
            get { return ToString(); }
            // A failed parse is not reported here; the instance is left invalid and reading
            // AsString then gives an empty string.
            set { TrySetString(value); }
        }
	}
}
