/*
 * Converts RSS date strings and internal timestamps, and parses RSS XML from a file or a string
 * into an SRssRoot through EasyXmlReader.
 */
using System;
using System.Globalization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	public class RssParser
	{
		public static DateTime ParseRssDateTime(String dateTimeString)
		{
			return DateTimeExt.Parse(dateTimeString);
		}

		public static string ToInternalTimeStamp(DateTime dt)
		{
			// Invariant culture keeps stamps written here readable by ParseInternalTimeStamp on
			// any locale, though the default format drops sub-second precision.
			return dt.ToString(CultureInfo.InvariantCulture);
		}

		public static DateTime ParseInternalTimeStamp(string dateTimeString)
		{
			return DateTime.Parse(dateTimeString, CultureInfo.InvariantCulture);
		}

		public SRssRoot ParseFile(string fileName)
		{
			EasyXmlReader reader = EasyXmlReader.FromFile(fileName);
			return SRssRoot.Parse(reader);
		}

		public SRssRoot ParseXml(string xml)
		{
			EasyXmlReader reader = EasyXmlReader.FromXml(xml);
			return SRssRoot.Parse(reader);
		}
	}
}
