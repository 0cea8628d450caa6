using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Stores options for how to parse the values contained in a row of text.
	/// </summary>
	public class ExtDataParsingOptions : IEasyXmlTarget
	{
		public string DateFormat;
		public string PriceFormat;
		public string AggregationType;
		public string[] ColumnNames;

		/// <summary>Offset to add to time values derived from this symbol. Time values internal to the application have no timezone designation. This value allows us to 
		/// designate the timezone for time values derived from this security.</summary>
		public int TimeZoneOffsetHrs;

		/// <summary>
		/// Defaults describe daily data with the default date and price formats and a zero time
		/// zone offset.
		/// </summary>
		public ExtDataParsingOptions()
		{
			DateFormat = DateParser.DefaultDescription;
			PriceFormat = SimplifiedPriceParser.DefaultName;
			AggregationType = ExtDataAggregationType.DailyOrGreater.Name;
			ColumnNames = ExtDataColumn.AllDWM.GetNames();
			TimeZoneOffsetHrs = 0;
		}

		public ExtDataParsingOptions(EasyXmlReader rd)
		{
			Read(rd);
		}

		public void Read(EasyXmlReader rd)
		{
			// DateFormat, PriceFormat and ColumnNames are required nodes; the others fall back to
			// defaults when absent.
			DateFormat = rd.ReadNode("DateFormat");
			PriceFormat = rd.ReadNode("PriceFormat");
			AggregationType = rd.SafeReadNode("AggregationType", ExtDataAggregationType.DefaultName);
			ColumnNames = rd.ReadNode("ColumnNames").Split(new char[] { ',' });
			string sTzOff = rd.SafeReadNode("TimeZoneOffset", null);
			// A non-numeric TimeZoneOffset node makes int.Parse throw and aborts the read.
			TimeZoneOffsetHrs = sTzOff != null ? int.Parse(sTzOff) : 0;
		}

		public void Write(EasyXmlWriter wr)
		{
			wr.AddNode("DateFormat", DateFormat);
			wr.AddNode("PriceFormat", PriceFormat);
			wr.AddNode("AggregationType", AggregationType);
			wr.AddNode("ColumnNames", string.Join(",", ColumnNames));
			// A zero offset is omitted, and Read restores it to 0 when the node is missing.
			if (TimeZoneOffsetHrs != 0)
				wr.AddNode("TimeZoneOffset", TimeZoneOffsetHrs.ToString());
		}
	}
}
