/*
 * Converts time-of-day text to a TimeSpan and back. Parse chooses between two readers: text
 * starting with "0." is read as a fraction of a day, and any other text goes through a token
 * reader that accepts h, h:mm or h:mm:ss with an optional AM or PM suffix. ToTimeOfDayString
 * formats a TimeSpan as zero-padded hours and minutes, with seconds optional.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
	using System;
	using System.Windows.Forms;
	using System.Globalization;

    using DalleZo.Utility;

	public class TimeParser
	{
		/// <summary>
		/// Parses a time field, returns a TimeSpan representing that time.
		/// </summary>
		public static TimeSpan Parse(string strValue)
		{
			// Only a leading "0." selects the fraction reader, so text such as ".5" or "1.5" goes
			// to Parse_fmt instead.
			if (strValue.StartsWith("0."))
			{
				return Parse_fracnum(strValue);
			}
			else
			{
				return Parse_fmt(strValue);
			}
		}

		public static TimeSpan Parse_fracnum(string strValue)
		{
			double frPortion = double.Parse(strValue, CultureInfo.InvariantCulture);
			// A day has 86400 seconds, so 0.5 gives 43200 seconds, which is 12:00:00. Rounding
			// yields whole seconds.
			double frSeconds = frPortion * 24 * 60 * 60;
			double seconds = Math.Round(frSeconds);
			TimeSpan result = TimeSpan.FromSeconds(seconds);
			return result;
		}

		public static TimeSpan Parse_fmt(string strValue)
		{
			int h = 0, m = 0, s = 0;
			bool am = false, pm = false;

			Parser p = new Parser(strValue);
			string hStr = p.GetNumToken(true);
			if (hStr == null)
			{
				throw new FormatException("Invalid time: " + strValue);
			}
			h = int.Parse(hStr);
			if (p.SkipChar(':', false, false))
			{
				string mStr = p.GetNumToken(false);
				if (mStr == null)
				{
					throw new FormatException("Invalid time: " + strValue);
				}
				m = int.Parse(mStr);
				if (p.SkipChar(':', false, false))
				{
					string sStr = p.GetNumToken(false);
					if (sStr == null)
					{
						throw new FormatException("Invalid time: " + strValue);
					}
					s = int.Parse(sStr);
				}
			}

			if (p.SkipLiteral("PM", true, true))
			{
				pm = true;
			}
			else if (p.SkipLiteral("AM", true, true))
			{
				am = true;
			}
			// 12 PM stays 12 and 12 AM becomes 0. For example, 1:30 PM becomes 13:30.
			if (pm)
			{
				if (h < 12)
				{
					h += 12;
				}
			}
			else if (am)
			{
				if (h >= 12)
				{
					h -= 12;
				}
			}

			// The range is checked after the AM/PM shift, so "25 PM" still fails here.
			if (h > 23 || m > 59 || s > 59)
			{
				throw new FormatException("Invalid time: " + strValue);
			}

			// Any text left after the optional suffix makes the whole string invalid.
			if (!p.IsEOS(true))
			{
				throw new FormatException("Invalid time: " + strValue);
			}

			TimeSpan result = new TimeSpan(h, m, s);
			return result;
		}

		/// <summary>
		/// Converts TimeSpan to a valid time of day (result should be less than 24 hours).
		/// </summary>
		public static string ToTimeOfDayString(TimeSpan ts, bool includeSeconds)
		{
			if (includeSeconds)
			{
				// Hours is only the hour component, so days are dropped: a span of 25 hours prints
				// as "01".
				return ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");
			}
			else
			{
				return ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00");
			}
		}
	}
}
