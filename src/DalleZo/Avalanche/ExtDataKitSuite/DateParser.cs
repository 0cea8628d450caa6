namespace DalleZo.Avalanche.ExtDataKitSuite
{
	using System;
	using System.Windows.Forms;
	using System.Collections;
	using System.Globalization;

    using DalleZo.Utility;
	using DalleZo.Avalanche.TimeSeriesSuite;

	/// <summary>
	/// A parser either matches a day-month-year order or counts days from a base date.
	/// </summary>
	public class DateParser
	{
		#region Enumerated types.
		private enum EYmdOrder
		{
			Undefined = 0,
			YearMonthDay = 1,
			MonthDayYear = 2,
			DayMonthYear = 3,
		}
		#endregion

		#region Constants.
		private static readonly char[] VALID_DATE_SEPARATORS = new char[] { '/', '-', '.' };
		private static readonly char WILDCARD_DATE_SEPARATOR = ' ';
		#endregion

		#region Instances.
		/// <summary>
		/// All supported date parsers.
		/// </summary>
		public static readonly DateParser[] All = new DateParser[]
            {	// dateorder & '/' first's the default.
				new DateParser(EYmdOrder.MonthDayYear),
				new DateParser(EYmdOrder.DayMonthYear),
				new DateParser(EYmdOrder.YearMonthDay),

				// next days-since:
				new DateParser(new Date(1903, 12, 31)),
				new DateParser(new Date(1899, 12, 30)), // MS Excel's day -1 (due to a historical bug)
            };
		#endregion

		private Date myBaseDate;
		private EYmdOrder myYmdOrder;
		private char mySeparator;
		private string myDescription;
		private string[] myStrFormats;

		/// <summary>
		/// Parses a date field, returns an integer day number.
		/// </summary>
		public Date Parse(string strDate)
		{
			if (myYmdOrder == EYmdOrder.Undefined)
			{   // date-number
				try
				{
					// Fractional days are truncated, e.g. "5.9" counts as 5 days past the base
					// date.
					double dayN = double.Parse(strDate, CultureInfo.InvariantCulture);
					Date Date = myBaseDate + (int)dayN;
					return Date;
				}
				catch (Exception ex)
				{
					throw new FormatException("Date number not recognized: " + strDate, ex);
				}
			}
			else
			{		// proper date:
				try
				{
					// AllowWhiteSpaces tolerates surrounding spaces, and both "y" and "yyyy" forms
					// are accepted, so two- and four-digit years both parse.
					DateTime dt = DateTime.ParseExact(
						strDate, myStrFormats, CultureInfo.InvariantCulture,
						DateTimeStyles.AllowWhiteSpaces
					);
					return Date.From(dt);
				}
				catch (Exception ex)
				{
					throw new FormatException("Date string not recognized as valid date: " + strDate, ex);
				}
			}
		}

		/// <summary>
		/// Gets the description of date parser (usually user visible).
		/// </summary>
		public string Description
		{
			get
			{
				return myDescription;
			}
		}

		#region Construction.
		/// <summary>
		/// Unused by All; builds a parser for a single fixed separator.
		/// </summary>
		private DateParser(EYmdOrder ymdOrder, char separator)
		{
			myYmdOrder = ymdOrder;
			mySeparator = separator;
			myDescription = compose("Year", "Month", "Day", mySeparator, myYmdOrder);
			myStrFormats = new string[]
			    {
			        compose("y", "M", "d", mySeparator, myYmdOrder),
			        compose("yyyy", "M", "d", mySeparator, myYmdOrder),
			    };
		}

		/// <summary>
		/// The description uses a space as wildcard separator while formats are produced for every
		/// valid separator, e.g. "M/d/y", "M-d-y", "M.d.y".
		/// </summary>
		private DateParser(EYmdOrder ymdOrder)
		{
			myYmdOrder = ymdOrder;
			mySeparator = WILDCARD_DATE_SEPARATOR;
			myDescription = compose("Year", "Month", "Day", mySeparator, myYmdOrder);
			ArrayList al = new ArrayList();
			foreach (char separator in VALID_DATE_SEPARATORS)
			{
				al.Add(compose("y", "M", "d", separator, myYmdOrder));
				al.Add(compose("yyyy", "M", "d", separator, myYmdOrder));
			}
			myStrFormats = (string[])al.ToArray(typeof(string));
		}

		private DateParser(Date baseDate)
		{
			myYmdOrder = EYmdOrder.Undefined;
			myBaseDate = baseDate;
			mySeparator = '\0';
			// Days-since parsers keep the Undefined order, which sends Parse down the numeric
			// branch.
			myDescription = "Days past " + myBaseDate.ToString();
			myStrFormats = new string[0];
		}

		private string compose(string year, string month, string day, char separator, EYmdOrder ymdOrder)
		{
			switch (ymdOrder)
			{
				case EYmdOrder.YearMonthDay: return year + separator + month + separator + day;
				case EYmdOrder.MonthDayYear: return month + separator + day + separator + year;
				case EYmdOrder.DayMonthYear: return day + separator + month + separator + year;
				// Reached only for Undefined, which the date-number constructor never passes here.
				default: throw new FormatException("Unknown YmdOrder in DateParser");
			}
		}
		#endregion

		/// <summary>
		/// Gets all descriptions of all supported date parsers.
		/// </summary>
		public static string[] AllDescriptions
		{
			get
			{
				string[] names = new string[All.Length];
				for (int i = 0; i < names.Length; i++)
				{
					names[i] = All[i].Description;
				}
				return names;
			}
		}

		/// <summary>
		/// Gets the default date parser's description.
		/// </summary>
		public static string DefaultDescription
		{
			get
			{
				return All[0].Description;
			}
		}

		/// <summary>
		/// Finds the date parser with the given description.
		/// Such operation is expected to take place during metadata file processing.
		/// </summary>
		public static DateParser Find(string description)
		{
			foreach (DateParser parser in All)
			{
				if (parser.Description == description)
				{
					return parser;
				}
			}
			// try heavier, more expensive descriptions strings matching.
			string norm = description;
			// Normalizes a specific separator to the wildcard, so "Month/Day/Year" matches "Month
			// Day Year".
			foreach (char sep in VALID_DATE_SEPARATORS)
			{
				norm = norm.Replace(sep, WILDCARD_DATE_SEPARATOR);
			}
			foreach (DateParser parser in All)
			{
				if (parser.Description == norm)
				{
					return parser;
				}
			}
			return null;
		}
	}
}
