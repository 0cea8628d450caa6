/*
 * Holds metadata for one data series: its date range, time interval, category, numerator and
 * denominator, and aggregation. It can be copied, saved as text and read back with Parse.
 * CreateKey joins the source, report and observation names with semicolons, for example "S;R;O".
 */
using System;
using DalleZo.Avalanche.ExtDataKitSuite.DataDirectService;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ZEDataInformation
	{
		public DateTime MinDate { get; set; }
		public DateTime MaxDate { get; set; }
		public ZETimeInterval TimeInterval { get; set; }
		public string ObservationCategory { get; set; }
		public string Numerator { get; set; }
		public string Denominator { get; set; }
		public ZEObservationAggregation ObservationAggregarion { get; set; }

		public static string CreateKey(ZEDataSource dataSource, ZEDataReport dataReport, ZEDataObservation dataObservation)
		{
			return string.Format("{0};{1};{2}", dataSource.Name, dataReport.Name, dataObservation.Name);
		}

		public string ToSerializationString()
		{
			// The first four fields are separated by pipes and the last three by tabs. The dates
			// use the current culture's default format, so Parse only reads them back reliably
			// under the same culture.
			return string.Format("{0}|{1}|{2}|{3}\t{4}\t{5}\t{6}",
						new object[] { MinDate.ToString(), MaxDate.ToString(), TimeInterval.ToString(), ObservationCategory.ToString(),
									   Numerator, Denominator, ObservationAggregarion.OriginalAggregationType.ToString()});

		}

		public ZEDataInformation() { }

		public ZEDataInformation(ZEDataInformation other)
		{
			Denominator = other.Denominator;
			Numerator = other.Numerator;
			MinDate = other.MinDate;
			MaxDate = other.MaxDate;
			ObservationAggregarion = other.ObservationAggregarion;
			ObservationCategory = other.ObservationCategory;
			TimeInterval = other.TimeInterval;
		}

		public static ZEDataInformation Parse(string text)
		{
			// The text is split on tabs first, so the pipe-separated head is ps[0] and the
			// numerator, denominator and aggregation are ps[1] to ps[3].
			var ps = text.Split('\t');

			var ps0 = ps[0].Split('|');
			// A head with fewer than four pipe-separated fields gives null instead of a partly
			// filled object.
			if (ps0.Length < 4)
				return null;

			var ssi = new ZEDataInformation();
			ssi.MinDate = DateTime.Parse(ps0[0]);
			ssi.MaxDate = DateTime.Parse(ps0[1]);
			ssi.TimeInterval = (ZETimeInterval)Enum.Parse(typeof(ZETimeInterval), ps0[2]);
			ssi.ObservationCategory = ps0[3];
			// The tab-separated fields are optional. Without all three, Numerator, Denominator and
			// ObservationAggregarion stay at their defaults.
			if (ps.Length >= 4)
			{
				ssi.Numerator = ps[1];
				ssi.Denominator = ps[2];
				var at = (aggregationType)Enum.Parse(typeof(aggregationType), ps[3]);
				ssi.ObservationAggregarion = ZEObservationAggregation.FromZEAggregationType(at);
			}
			return ssi;

		}

		/// <summary>
		/// Maps "PRICE" to double and every other value to object.
		/// </summary>
		private Type GetTrueType(string p)
		{
			if (p == "PRICE")
				return typeof(double);
			return typeof(object);
		}
	}

}
