/*
 * Defines a fixed set of snapshot fields and the subsets that apply to each aggregation level.
 * Callers pick a subset with GetApplicableAspects, or resolve fields from names with
 * GetAspectByName and GetAspectsByNames, which both search AllAspects. All fields and arrays are
 * static and shared by every caller.
 */
using System;
using System.Xml.Serialization;
using CookComputing.XmlRpc;
using DalleZo.Utility;
using DalleZo.Serialization.CleanXml;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	public class StandardSnapshotFields
	{
		public static readonly TimeSeriesField Date = new TimeSeriesField("Date", typeof(DateTime), "Date");
		public static readonly TimeSeriesField Time = new TimeSeriesField("Time", typeof(DateTime), "Time");
		public static readonly TimeSeriesField TickValue = new TimeSeriesField("TickValue", typeof(double), "Close");
		public static readonly TimeSeriesField Size = new TimeSeriesField("Size", typeof(int), "Size");
		public static readonly TimeSeriesField TickCount = new TimeSeriesField("TickCount", typeof(int), "Tick Count");
		public static readonly TimeSeriesField Open = new TimeSeriesField("Open", typeof(double), "Open");
		public static readonly TimeSeriesField High = new TimeSeriesField("High", typeof(double), "High");
		public static readonly TimeSeriesField Low = new TimeSeriesField("Low", typeof(double), "Low");
		public static readonly TimeSeriesField Close = new TimeSeriesField("Close", typeof(double), "Close");
		public static readonly TimeSeriesField Volume = new TimeSeriesField("Volume", typeof(int), "Volume");
		public static readonly TimeSeriesField OpenInt = new TimeSeriesField("OpenInt", typeof(int), "Open Interest");

		/// <summary>
		/// Master list that name lookups search; every field in the smaller subsets below also
		/// appears here, so each of them can be found by name.
		/// </summary>
		public static readonly TimeSeriesField[] AllAspects = new TimeSeriesField[] {
																						 Date,
																						 Time,
																						 TickValue,
																						 Size,
																						 TickCount,
																						 Open,
																						 High,
																						 Low,
																						 Close,
																						 Volume,
																						 OpenInt
																					 };

		public static readonly TimeSeriesField[] TickAspects = new TimeSeriesField[] {
																						 Date,
																						 Time,
																						 TickValue,
																						 Size
																					 };

		public static readonly TimeSeriesField[] IntraDayAspects = new TimeSeriesField[] {
																							 Date,
																							 Time,
																							 Open,
																							 High,
																							 Low,
																							 Close,
																							 Volume,
																							 TickCount
																						 };

		public static readonly TimeSeriesField[] DailyAspects = new TimeSeriesField[] {
																					   Date,
																					   Open,
																					   High,
																					   Low,
																					   Close,
																					   Volume,
																					   OpenInt
																				   };

		/// <summary>
		/// Weekly and monthly reuse the same array instance as daily, and readonly only fixes the
		/// reference, so writing an element through any of the three names changes it for all of
		/// them.
		/// </summary>
		public static readonly TimeSeriesField[] WeeklyAspects = DailyAspects;
		public static readonly TimeSeriesField[] MonthlyAspects = DailyAspects;

		public static TimeSeriesField[] GetApplicableAspects(AggregationType aggregationType)
		{
			switch (aggregationType)
			{
				case AggregationType.Tick: return TickAspects;
				case AggregationType.Intraday: return IntraDayAspects;
				case AggregationType.Daily: return DailyAspects;
				case AggregationType.Weekly: return WeeklyAspects;
				case AggregationType.Monthly: return MonthlyAspects;
				// Any other AggregationType value falls back to the full field list.
				default: return AllAspects;
			}
		}

		public static TimeSeriesField GetAspectByName(string fieldName)
		{
			// Both sides are upper-cased with the current culture before comparing, so lookups
			// ignore letter case; the first match in AllAspects order wins, and a null name throws
			// here.
			string upperName = fieldName.ToUpper();
			foreach (TimeSeriesField aspect in AllAspects)
				if (aspect.Name.ToUpper() == upperName)
					return aspect;
			// An unmatched name yields a fresh placeholder field named "unknown" of type object
			// rather than null, so callers get a new instance on each miss.
			return new TimeSeriesField("unknown", typeof(object));
		}

		/// <summary>
		/// Resolves each name in order into a result of the same length; unknown names are kept as
		/// placeholders, so ["close", "foo"] gives the matching field followed by an "unknown"
		/// field.
		/// </summary>
		public static TimeSeriesField[] GetAspectsByNames(string[] fieldNames)
		{
			TimeSeriesField[] aspects = new TimeSeriesField[fieldNames.Length];
			for (int i = 0; i < aspects.Length; i++)
				aspects[i] = GetAspectByName(fieldNames[i]);
			return aspects;
		}
	}
}
