using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DalleZo.Utility
{
	/// <summary>
	/// Date parsing for the formats feeds use besides the local ones: RFC 822 dates of RSS
	/// ("Sat, 07 Sep 2002 00:00:01 GMT", "7 Sep 02 10:15 -0500", zone names such as EST) and the
	/// ISO 8601 dates of Atom and Dublin Core ("2002-09-07T00:00:01Z"). A date with a zone is
	/// returned in local time.
	/// </summary>
	public static class DateTimeExt
	{
		private static readonly string[] ourZoneNames = { "UT", "GMT", "Z", "EST", "EDT", "CST", "CDT", "MST", "MDT", "PST", "PDT" };
		private static readonly string[] ourZoneOffsets = { "+00:00", "+00:00", "+00:00", "-05:00", "-04:00", "-06:00", "-05:00", "-07:00", "-06:00", "-08:00", "-07:00" };

		private static readonly string[] ourRfc822Formats =
		{
			"d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm zzz", "d MMM yy HH:mm:ss zzz", "d MMM yy HH:mm zzz",
			"d MMM yyyy HH:mm:ss", "d MMM yyyy HH:mm", "d MMM yy HH:mm:ss", "d MMM yy HH:mm"
		};

		private static readonly Regex ourDayName = new Regex(@"^[A-Za-z]{3,9},\s*");
		private static readonly Regex ourZone = new Regex(@"\s+([A-Za-z]{1,3}|[+-]\d{2}:?\d{2})$");

		/// <summary>
		/// Parses s, throwing FormatException when no known format fits.
		/// </summary>
		public static DateTime Parse(string s)
		{
			if (s == null)
				throw new ArgumentNullException("s");
			string text = Regex.Replace(s.Trim(), @"\s+", " ");

			string rfc822 = ourDayName.Replace(text, "");
			Match zone = ourZone.Match(rfc822);
			if (zone.Success)
				rfc822 = rfc822.Substring(0, zone.Index) + " " + normalizeZone(zone.Groups[1].Value);
			DateTimeOffset result;
			if (DateTimeOffset.TryParseExact(rfc822, ourRfc822Formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
				return result.LocalDateTime;

			if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
				return result.LocalDateTime;
			return DateTime.Parse(text, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// A zone name or a "+hhmm" offset as the "+hh:mm" that the zzz format reads. An unknown
		/// name (a military zone letter other than Z) is taken as UTC.
		/// </summary>
		private static string normalizeZone(string zone)
		{
			if (zone[0] == '+' || zone[0] == '-')
				return zone.Length == 5 ? zone.Substring(0, 3) + ":" + zone.Substring(3) : zone;
			int index = Array.IndexOf(ourZoneNames, zone.ToUpperInvariant());
			return index >= 0 ? ourZoneOffsets[index] : "+00:00";
		}
	}
}
