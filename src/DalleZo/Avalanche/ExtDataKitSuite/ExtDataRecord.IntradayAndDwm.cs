/*
 * Two bar records, one for intraday bars and one for daily, weekly or monthly (DWM) bars, that
 * hold date, OHLC prices, volume and a count field, filled either column by column through
 * SetValue or by merging smaller records into a bucket. For aggregation, a record is built from an
 * Aggregation and a sample time, which sets the bucket start. IsInRange then decides whether a
 * later sample still belongs to that bucket, and Aggregate folds tick, intraday or DWM records
 * into it. Fields start out undefined (NaN or MinValue), and the safe* helpers let the first
 * defined input win. Readers then get values by column, by time-series field or by record field,
 * with some values derived (HLC average, last, range, midpoint, net change).
 */
using System;
using System.Collections;
using DalleZo.Utility;

using TimeSeriesField = DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesField;
using Aggregation = DalleZo.Avalanche.TimeSeriesSuite.Aggregation;
using StandardFields = DalleZo.Avalanche.TimeSeriesSuite.StandardFields;
using RecordField = DalleZo.Avalanche.RecordSuite.RecordField;
using StandardRecordFields = DalleZo.Avalanche.RecordSuite.StandardRecordFields;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	//===========================ExtDataRecord_Intraday=============================
	public class ExtDataRecord_Intraday : IExtDataRecord
	{
		/// <summary>
		/// Intraday bars carry a time of day alongside Date; GetDateTime and GetTimeSpan combine
		/// the two.
		/// </summary>
		public Date Date; 
		public TimeSpan Time; 
		public double Open; 
		public double High; 
		public double Low; 
		public double Close; 
		public long Volume; 
		public int TickCount; 

		/// <summary>
		/// NaN and MinValue serve as the "not set" values, so a fresh bucket takes its first
		/// Aggregate input unchanged through the safe* helpers.
		/// </summary>
		public ExtDataRecord_Intraday() 
		{ Date = Value.UndefinedDate;
			Time = Value.UndefinedTimeSpan;
			Open = double.NaN;
			High = double.NaN;
			Low = double.NaN;
			Close = double.NaN;
			Volume = long.MinValue;
			TickCount = int.MinValue;
		}

		/// <summary>
		/// Starts an aggregation bucket whose Date and Time are the sample's date and its time of
		/// day floored to the bucket width.
		/// </summary>
		public ExtDataRecord_Intraday(Aggregation agg, DateTime sampleDateTime) : this()
		{ initAggregation (agg, sampleDateTime); }

		/// <summary>
		/// Each cast unboxes, so val must be boxed as exactly the field's type: a boxed int passed
		/// for Open or a boxed double for Volume throws InvalidCastException. Unknown columns throw
		/// FormatException, and Empty is silently ignored.
		/// </summary>
		public void SetValue(ExtDataColumn col, object val)
		{ if (col == ExtDataColumn.Empty) return;
			if (col == ExtDataColumn.Date) 
			{ Date = (Date) val; return; }
			if (col == ExtDataColumn.Time) 
			{ Time = (TimeSpan) val; return; }
			if (col == ExtDataColumn.Open) 
			{ Open = (double) val; return; }
			if (col == ExtDataColumn.High) 
			{ High = (double) val; return; }
			if (col == ExtDataColumn.Low) 
			{ Low = (double) val; return; }
			if (col == ExtDataColumn.Close) 
			{ Close = (double) val; return; }
			if (col == ExtDataColumn.Volume) 
			{ Volume = (long) val; return; }
			if (col == ExtDataColumn.TickCount) 
			{ TickCount = (int) val; return; }
			throw new FormatException 
			("ExtDataColumn "+col.Name+" is not supported int Intraday record");
		}

		/// <summary>
		/// Values come back boxed in their field types (Date, TimeSpan, double, long, int); Empty
		/// maps to null.
		/// </summary>
		public object GetValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Empty) return null;
			if (col == ExtDataColumn.Date) return Date;
			if (col == ExtDataColumn.Time) return Time;
			if (col == ExtDataColumn.Open) return Open;
			if (col == ExtDataColumn.High) return High;
			if (col == ExtDataColumn.Low) return Low;
			if (col == ExtDataColumn.Close) return Close;
			if (col == ExtDataColumn.Volume) return Volume;
			if (col == ExtDataColumn.TickCount) return TickCount;
			throw new FormatException 
			("ExtDataColumn "+col.Name+" is not supported int Intraday record");
		}

		/// <summary>
		/// Only the four price columns are doubles; asking for Volume or TickCount here throws
		/// rather than converting.
		/// </summary>
		public double GetDoubleValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Open) return Open;
			if (col == ExtDataColumn.High) return High;
			if (col == ExtDataColumn.Low) return Low;
			if (col == ExtDataColumn.Close) return Close;
			throw new FormatException("ExtDataColumn "+col.Name+" is not a double");
		}

		public int GetIntValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.TickCount) return TickCount;
			throw new FormatException("ExtDataColumn "+col.Name+" is not an int");
		}

		public long GetLongValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Volume) return Volume;
			throw new FormatException("ExtDataColumn "+col.Name+" is not a long int");
		}

		public string GetStrValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Empty) return "";
			if (col == ExtDataColumn.Date) return ExtDataRecordUtil.Format(Date);
			if (col == ExtDataColumn.Time) return ExtDataRecordUtil.Format(Time);
			if (col == ExtDataColumn.Open) return ExtDataRecordUtil.Format(Open);
			if (col == ExtDataColumn.High) return ExtDataRecordUtil.Format(High);
			if (col == ExtDataColumn.Low) return ExtDataRecordUtil.Format(Low);
			if (col == ExtDataColumn.Close) return ExtDataRecordUtil.Format(Close);
			if (col == ExtDataColumn.Volume) return ExtDataRecordUtil.Format(Volume);
			if (col == ExtDataColumn.TickCount) return ExtDataRecordUtil.Format(TickCount);
			throw new FormatException 
			("ExtDataColumn "+col.Name+" is not supported int Intraday record");
		}

		/// <summary>
		/// Time-series fields with a matching column are read directly. HLCAvg is computed on the
		/// spot, and any other field yields the undefined value for its type instead of throwing.
		/// </summary>
		public object GetValue(TimeSeriesField tsField)
		{ ExtDataColumn edCol = ExtDataColumn.Find(tsField);
			if (edCol != null) return GetValue(edCol);
			if (tsField == StandardFields.HLCAvg) return calcHlcAvg();
			return Value.GetUndefinedFor(tsField.FieldType);
		}

		public void InventMissingFields()
		{ inventMissingValues(ref Open, ref High, ref Low, ref Close); }

		/// <summary>
		/// Only open or only close set: the other copies it. Then a missing high or low becomes the
		/// larger or smaller of the two. Example: open 10, close unset gives close 10, high 10, low
		/// 10. With both open and close unset, high and low come out as NaN from Math.Max and
		/// Math.Min.
		/// </summary>
		internal void inventMissingValues(ref double open, ref double high,
				ref double low, ref double close)
		{ //o: ... c: o; h: max(o1, c1); l: min(o1, c1)
			if (Value.IsDefined(open) && Value.IsUndefined(close)) close = open;
			else if (Value.IsDefined(close) && Value.IsUndefined(open)) open = close;
			if (Value.IsUndefined(high))
				high = Math.Max(open, close);
			if (Value.IsUndefined(low))
				low = Math.Min(open, close);
		}

		/// <summary>
		/// Volume and TickCount are checked only when defined, because their MinValue markers are
		/// negative and would otherwise always fail the &lt; 0 test.
		/// </summary>
		public void CheckDataValidity()
		{ if (Date.IsUndefined)
			throw new FormatException("Date value not defined");
			if (Value.IsUndefined(Time))
			throw new FormatException("Time value not defined");
			if (Value.IsDefined(Volume) && Volume < 0)
			throw new FormatException("Invalid Volume value");
			if (Value.IsDefined(TickCount) && TickCount < 0)
			throw new FormatException("Invalid TickCount value");
		}

		public ExtDataColumnSet AllColumns { get { return ExtDataColumn.AllIntraday; } }

		/// <summary>
		/// Combines the day count and the time of day into one tick total. Example: TotalDays 3 and
		/// Time 01:00 give 3 × 864,000,000,000 + 36,000,000,000 ticks.
		/// </summary>
		public TimeSpan GetTimeSpan()
		{ long ticks = Date.TotalDays * TimeSpan.TicksPerDay + Time.Ticks;
			return new TimeSpan(ticks);
		}

		public Date GetDate()
		{ return Date; }

		public DateTime GetDateTime()
		{ return Date.ToDateTime() + Time; }

		public void ApplyTimeOffset(TimeSpan timeOffset)
		{ ExtDataRecordUtil.ApplyTimeOffset (ref Date, ref Time, timeOffset); }

		public bool IsTick { get { return false; } }
		public bool IsIntraday { get { return true; } }
		public bool IsDWM { get { return false; } }

		/// <summary>
		/// Floors the time of day to a multiple of the bucket width; the int variable holds the
		/// bucket count, not minutes. Example: 10:37 with 15-minute buckets is 637 / 15 = 42.46,
		/// truncated to 42, giving 630 minutes = 10:30.
		/// </summary>
		static TimeSpan normalizeMinutes (TimeSpan t, int intradayMinutes)
		{ int totalMinutes = (int) (t.TotalMinutes / intradayMinutes);
			int clippedTotalMinutes = totalMinutes * intradayMinutes;
			long ticks = clippedTotalMinutes * TimeSpan.TicksPerMinute;
			return new TimeSpan (ticks);
		}

		/// <summary>
		/// Date gets the calendar day of dt, and t gets the remaining time of day.
		/// </summary>
		static void splitDateTime (DateTime dt, int intradayMinutes, out Date d, out TimeSpan t)
		{ d = Date.From(dt);
			t = dt - d.ToDateTime();
		}

		/// <summary>
		/// The bucket is half-open, [start, start + width). Example: with start 10:30 and 15
		/// minutes, 10:44:59 is inside and 10:45:00 is not, and earlier times are rejected by the
		/// delta &gt;= 0 test.
		/// </summary>
		static bool isInRange (DateTime startDateTime, int intradayMinutes, DateTime testDateTime)
		{ long delta = testDateTime.Ticks - startDateTime.Ticks;
			return 0 <= delta && delta < (intradayMinutes * TimeSpan.TicksPerMinute);
		}

		void initAggregation (Aggregation agg, DateTime sampleDateTime)
		{ splitDateTime(sampleDateTime, agg.IntradayMinutes, out Date, out Time);
			Time = normalizeMinutes(Time, agg.IntradayMinutes);
		}

		public bool IsInRange (Aggregation agg, DateTime testDateTime)
		{ return isInRange (GetDateTime(), agg.IntradayMinutes, testDateTime); }

		/// <summary>
		/// Records must arrive in time order: Open keeps the first defined price and Close takes
		/// each newer defined price. Each tick adds its Size to Volume and one to TickCount.
		/// </summary>
		public void Aggregate(ExtDataRecord_Tick tRec)
		{ Open = firstDefined(Open,tRec.Last);
			High = safeMax(High,tRec.Last);
			Low = safeMin(Low,tRec.Last);
			Close = firstDefined(tRec.Last,Close);
			Volume = safeSumLI(Volume,tRec.Size);
			TickCount = safeSumII(TickCount, 1);
		}

		/// <summary>
		/// Same merge as for ticks, except that the incoming bar's own tick count is added.
		/// </summary>
		public void Aggregate(ExtDataRecord_Intraday iRec)
		{ Open = firstDefined(Open,iRec.Open);
			High = safeMax(High,iRec.High);
			Low = safeMin(Low,iRec.Low);
			Close = firstDefined(iRec.Close,Close);
			Volume = safeSumLL(Volume,iRec.Volume);
			TickCount = safeSumII(TickCount,iRec.TickCount);
		}

		/// <summary>
		/// Unlike the other overloads, this replaces every price and volume field with the DWM
		/// record's values and puts its OpenInt into TickCount.
		/// </summary>
		public void Aggregate(ExtDataRecord_DWM dwmRec)
		{ Open = dwmRec.Open;
			High = dwmRec.High;
			Low = dwmRec.Low;
			Close = dwmRec.Close;
			Volume =dwmRec.Volume;
			TickCount = dwmRec.OpenInt;
		}

		/// <summary>
		/// Used with the current value first for Open and the incoming value first for Close, so an
		/// undefined input never erases a value already set.
		/// </summary>
		double firstDefined(double d1, double d2)
		{ return (Value.IsDefined(d1)) ? d1 : d2; }

		/// <summary>
		/// Either side undefined returns the other, so a NaN never reaches Math.Max and poisons the
		/// running high.
		/// </summary>
		double safeMax(double d1, double d2)
		{ return (Value.IsUndefined(d1)) ? d2
						: (Value.IsUndefined(d2)) ? d1 : Math.Max(d1,d2);
		}

		double safeMin(double d1, double d2)
		{ return (Value.IsUndefined(d1)) ? d2
						: (Value.IsUndefined(d2)) ? d1 : Math.Min(d1,d2);
		}

		int safeSumII(int i1, int i2)
		{ return (Value.IsUndefined(i1)) ? i2
						: (Value.IsUndefined(i2)) ? i1 : i1 + i2;
		}

		/// <summary>
		/// Needed because an undefined int (int.MinValue) widened to long is not long.MinValue. The
		/// explicit branch keeps the result undefined when both inputs are unset.
		/// </summary>
		long safeSumLI(long longVal, int intVal)
		{ if (Value.IsUndefined(longVal))
			{ return (Value.IsUndefined(intVal)) ? long.MinValue : intVal; }
			return (Value.IsUndefined(intVal)) ? longVal : longVal + intVal;
		}

		long safeSumLL(long l1, long l2)
		{ return (Value.IsUndefined(l1)) ? l2 
						: (Value.IsUndefined(l2)) ? l1 : l1 + l2;
		}

		/// <summary>
		/// No undefined check: any NaN among High, Low and Close makes the result NaN. Example: 12,
		/// 9 and 10.5 average to 10.5.
		/// </summary>
		internal double calcHlcAvg()
		{ return (High + Low + Close) / 3.0; }

		public int SourceIndex
		{ get { return mySourceIndex; }
			set { mySourceIndex = value; }
		}
		int mySourceIndex;

		/// <summary>
		/// Falls back to Open when Close is unset, so a bar with only an opening price still
		/// reports a last price.
		/// </summary>
		internal double calcLast ()
		{ return Value.IsDefined(Close) ? Close : Open; }

		/// <summary>
		/// LAST is the only record field this record answers; all others come back undefined.
		/// </summary>
		public object ReadField(RecordField fld)
		{ if (fld == StandardRecordFields.LAST) return new Price(calcLast());
			return Value.GetUndefinedFor (fld.FieldType);
		}
	}

	//===========================ExtDataRecord_DWM=============================
	public class ExtDataRecord_DWM : IExtDataRecord
	{
		/// <summary>
		/// DWM bars have no time of day; the bucket start is held in Date alone.
		/// </summary>
		public Date Date; 
		public double Open; 
		public double High; 
		public double Low; 
		public double Close; 
		public long Volume; 
		public int OpenInt; 

		public ExtDataRecord_DWM()
		{ Date = Value.UndefinedDate;
			Open = double.NaN;
			High = double.NaN;
			Low = double.NaN;
			Close = double.NaN;
			Volume = long.MinValue;
			OpenInt = int.MinValue;
		}

		/// <summary>
		/// Sets Date to the first day of the bucket containing sampleDate; see calcInitialDateFor.
		/// </summary>
		public ExtDataRecord_DWM(Aggregation agg, Date sampleDate) : this()
		{ initAggregation (agg, sampleDate); }

		/// <summary>
		/// Same unboxing rule as the intraday SetValue; this record has OpenInterest in place of
		/// Time and TickCount.
		/// </summary>
		public void SetValue(ExtDataColumn col, object val)
		{ if (col == ExtDataColumn.Empty) return;
			if (col == ExtDataColumn.Date) 
			{ Date = (Date) val; return; }
			if (col == ExtDataColumn.Open) 
			{ Open = (double) val; return; }
			if (col == ExtDataColumn.High) 
			{ High = (double) val; return; }
			if (col == ExtDataColumn.Low) 
			{ Low = (double) val; return; }
			if (col == ExtDataColumn.Close) 
			{ Close = (double) val; return; }
			if (col == ExtDataColumn.Volume) 
			{ Volume = (long) val; return; }
			if (col == ExtDataColumn.OpenInterest) 
			{ OpenInt = (int) val; return; }
			throw new FormatException("Unknown ExtDataColumn");
		}

		public object GetValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Empty) return null;
			if (col == ExtDataColumn.Date) return Date;
			if (col == ExtDataColumn.Open) return Open;
			if (col == ExtDataColumn.High) return High;
			if (col == ExtDataColumn.Low) return Low;
			if (col == ExtDataColumn.Close) return Close;
			if (col == ExtDataColumn.Volume) return Volume;
			if (col == ExtDataColumn.OpenInterest) return OpenInt;
			throw new FormatException ("Unknown ExtDataColumn");
		}

		public double GetDoubleValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Open) return Open;
			if (col == ExtDataColumn.High) return High;
			if (col == ExtDataColumn.Low) return Low;
			if (col == ExtDataColumn.Close) return Close;
			throw new FormatException("ExtDataColumn "+col.Name+" is not a double");
		}

		public int GetIntValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.OpenInterest) return OpenInt;
			throw new FormatException("ExtDataColumn "+col.Name+" is not an int");
		}

		public long GetLongValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Volume) return Volume;
			throw new FormatException("ExtDataColumn "+col.Name+" is not a long");
		}

		public string GetStrValue(ExtDataColumn col)
		{ if (col == ExtDataColumn.Empty) return "";
			if (col == ExtDataColumn.Date) return ExtDataRecordUtil.Format(Date);
			if (col == ExtDataColumn.Open) return ExtDataRecordUtil.Format(Open);
			if (col == ExtDataColumn.High) return ExtDataRecordUtil.Format(High);
			if (col == ExtDataColumn.Low) return ExtDataRecordUtil.Format(Low);
			if (col == ExtDataColumn.Close) return ExtDataRecordUtil.Format(Close);
			if (col == ExtDataColumn.Volume) return ExtDataRecordUtil.Format(Volume);
			if (col == ExtDataColumn.OpenInterest) return ExtDataRecordUtil.Format(OpenInt);
			throw new FormatException ("Unknown ExtDataColumn");
		}

		/// <summary>
		/// Same lookup order as the intraday version: column, then computed HLCAvg, then undefined.
		/// </summary>
		public object GetValue(TimeSeriesField tsField)
		{ ExtDataColumn edCol = ExtDataColumn.Find(tsField);
			if (edCol != null) return GetValue(edCol);
			if (tsField == StandardFields.HLCAvg) return calcHlcAvg();
			return Value.GetUndefinedFor(tsField.FieldType);
		}
		public void InventMissingFields()
		{ inventMissingValues(ref Open, ref High, ref Low, ref Close); }

		/// <summary>
		/// No time check here, since these records have no time of day.
		/// </summary>
		public void CheckDataValidity()
		{ if (Date.IsUndefined)
			throw new FormatException("Date value not defined");
			if (Value.IsDefined(Volume) && Volume < 0)
			throw new FormatException("Invalid Volume value");
			if (Value.IsDefined(OpenInt) && OpenInt < 0)
			throw new FormatException("Invalid OpenInt value");
		}

		public ExtDataColumnSet AllColumns { get { return ExtDataColumn.AllDWM; } }

		/// <summary>
		/// Whole days only, so the record sorts by GetTimeSpan at midnight of its date.
		/// </summary>
		public TimeSpan GetTimeSpan()
		{ long ticks = Date.TotalDays * TimeSpan.TicksPerDay;
			return new TimeSpan(ticks);
		}

		public Date GetDate()
		{ return Date; }

		public DateTime GetDateTime()
		{ return Date.ToDateTime(); }

		/// <summary>
		/// Does nothing: a date-only record has no time of day to shift.
		/// </summary>
		public void ApplyTimeOffset(TimeSpan timeOffset)
		{ }

		public bool IsTick { get { return false; } }
		public bool IsIntraday { get { return false; } }
		public bool IsDWM { get { return true; } }

		/// <summary>
		/// Weekly buckets start on Saturday: the loop steps back one day at a time, at most six
		/// steps, and a Saturday sample is its own start. Example: a Wednesday goes back 4 days.
		/// Monthly buckets start on day 1, and intraday or other aggregations give an undefined
		/// date.
		/// </summary>
		static Date calcInitialDateFor (Aggregation agg, Date sampleDate)
		{ if (!agg.IsDailyOrGreater) return Date.Undefined;
			if (Value.IsUndefined (sampleDate)) return Date.Undefined;
			if (agg == Aggregation.Daily) return sampleDate;
		
			if (agg == Aggregation.Weekly)
			{ Date date = sampleDate;
				while (date.DayOfWeek != DayOfWeek.Saturday) date -= 1;
				return date;
			}
		
			if (agg == Aggregation.Monthly)
				return new Date (sampleDate.Year, sampleDate.Month, 1);
			return Date.Undefined;
		}

		/// <summary>
		/// Must match calcInitialDateFor: weekly covers the start day plus the next six days,
		/// monthly compares year and month, and daily needs the exact date.
		/// </summary>
		static bool isInRange (Aggregation agg, Date startDate, Date testDate)
		{ if (!agg.IsDailyOrGreater) return false;
			if (Value.IsUndefined (testDate)) return false;
			if (agg == Aggregation.Daily) return startDate == testDate;
			if (agg == Aggregation.Weekly)
			{ int delta = testDate - startDate;
				return 0 <= delta && delta < 7;
			}
			if (agg == Aggregation.Monthly)
			{ return testDate.Year == startDate.Year
					 			&& testDate.Month == startDate.Month;
			}
			return false; // none other is supported at this point...
		}

		void initAggregation (Aggregation agg, Date sampleDate)
		{ Date = calcInitialDateFor(agg,sampleDate); }

		public bool IsInRange (Aggregation agg, Date testDate)
		{ return isInRange (agg, Date, testDate); }

		/// <summary>
		/// OpenInt here counts ticks, one per record, mirroring TickCount on intraday bars.
		/// </summary>
		public void Aggregate(ExtDataRecord_Tick tRec)
		{ Open = firstDefined(Open,tRec.Last);
			High = safeMax(High,tRec.Last);
			Low = safeMin(Low,tRec.Last);
			Close = firstDefined(tRec.Last,Close);
			Volume = safeSumLI(Volume,tRec.Size);
			OpenInt = safeSumII(OpenInt,1);
		}

		/// <summary>
		/// The intraday bar's TickCount is added into OpenInt.
		/// </summary>
		public void Aggregate(ExtDataRecord_Intraday iRec)
		{ Open = firstDefined(Open,iRec.Open);
			High = safeMax(High,iRec.High);
			Low = safeMin(Low,iRec.Low);
			Close = firstDefined(iRec.Close,Close);
			Volume = safeSumLL(Volume,iRec.Volume);
			OpenInt = safeSumII(OpenInt,iRec.TickCount);
		}

		/// <summary>
		/// Unlike the intraday record's DWM overload, this merges: Volume and OpenInt are summed
		/// across the merged bars.
		/// </summary>
		public void Aggregate(ExtDataRecord_DWM dwmRec)
		{ Open = firstDefined(Open,dwmRec.Open);
			High = safeMax(High,dwmRec.High);
			Low = safeMin(Low,dwmRec.Low);
			Close = firstDefined(dwmRec.Close,Close);
			Volume = safeSumLL(Volume,dwmRec.Volume);
			OpenInt =safeSumII(OpenInt,dwmRec.OpenInt);
		}

		double firstDefined(double d1, double d2)
		{ return (Value.IsDefined(d1)) ? d1 : d2; }

		double safeMax(double d1, double d2)
		{ return (Value.IsUndefined(d1)) ? d2
						: (Value.IsUndefined(d2)) ? d1 : Math.Max(d1,d2);
		}

		double safeMin(double d1, double d2)
		{ return (Value.IsUndefined(d1)) ? d2
						: (Value.IsUndefined(d2)) ? d1 : Math.Min(d1,d2);
		}

		int safeSumII(int i1, int i2)
		{ return (Value.IsUndefined(i1)) ? i2
						: (Value.IsUndefined(i2)) ? i1 : i1 + i2;
		}

		long safeSumLI(long longVal, int intVal)
		{ if (Value.IsUndefined(longVal))
			{ return (Value.IsUndefined(intVal)) ? long.MinValue : intVal; }
			return (Value.IsUndefined(intVal)) ? longVal : longVal + intVal;
		}

		long safeSumLL(long l1, long l2)
		{ return (Value.IsUndefined(l1)) ? l2 
						: (Value.IsUndefined(l2)) ? l1 : l1 + l2;
		}

		/// <summary>
		/// Fall back to the other price when one is unset; when both are unset the result stays
		/// undefined.
		/// </summary>
		internal double safeOpen
		{ get { return (Value.IsDefined(Open)) ? Open : Close; } }

		internal double safeClose
		{ get { return (Value.IsDefined(Close)) ? Close : Open; } }

		/// <summary>
		/// Same fill rule as the intraday version: open and close cover each other, then high and
		/// low default to their max and min.
		/// </summary>
		internal void inventMissingValues(ref double open, ref double high,
				ref double low, ref double close)
		{ if (Value.IsDefined(open) && Value.IsUndefined(close)) close = open;
			else if (Value.IsDefined(close) && Value.IsUndefined(open)) open = close;
			if (Value.IsUndefined(high))
				high = Math.Max(open, close);
			if (Value.IsUndefined(low))
				low = Math.Min(open, close);
		}

		internal double calcLast ()
		{ return Value.IsDefined(Close) ? Close : Open; }

		/// <summary>
		/// Plain arithmetic, so an unset High or Low gives NaN. Example: High 12 and Low 9 give
		/// range 3 and midpoint 10.5.
		/// </summary>
		internal double calcRange ()
		{ return High - Low; }

		internal double calcMidpoint ()
		{ return (High + Low) / 2.0; }

		/// <summary>
		/// Uses calcLast, so a bar with only an open reports a change of 0.
		/// </summary>
		internal double calcNetChange ()
		{ return calcLast() - Open; }

		internal double calcHlcAvg()
		{ return (High + Low + Close) / 3.0; }

		public int SourceIndex
		{ get { return mySourceIndex; }
			set { mySourceIndex = value; }
		}
		int mySourceIndex;

		/// <summary>
		/// The _0 variants turn an undefined count into 0. Because the conditional's type is long
		/// for Volume and int for OpenInt, the boxed result keeps the field's type either way.
		/// </summary>
		public object ReadField(RecordField fld)
		{ if (fld == StandardRecordFields.OPEN) return new Price (Open);
			if (fld == StandardRecordFields.HIGH) return new Price (High);
			if (fld == StandardRecordFields.LOW) return new Price (Low);
			if (fld == StandardRecordFields.CLOSE) return new Price (Close);
			if (fld == StandardRecordFields.VOLUME) return Volume;
			if (fld == StandardRecordFields.VOLUME_0) return Value.IsUndefined (Volume) ? 0 : Volume;
			if (fld == StandardRecordFields.OPEN_INT) return OpenInt;
			if (fld == StandardRecordFields.OPEN_INT_0) return Value.IsUndefined (OpenInt) ? 0 : OpenInt;
			if (fld == StandardRecordFields.LAST) return new Price (calcLast());
			if (fld == StandardRecordFields.RANGE) return new Price (calcRange());
			if (fld == StandardRecordFields.MIDPOINT) return new Price (calcMidpoint());
			if (fld == StandardRecordFields.NET_CHANGE) return new Price (calcNetChange());
			return Value.GetUndefinedFor (fld.FieldType);
		}

		/// <summary>
		/// Ascending and descending date orderings for sorting collections of DWM records.
		/// </summary>
		public static IComparer DateComparer = new ExtDataRecord_DateComparer(false);
		public static IComparer InvertedDateComparer = new ExtDataRecord_DateComparer(true);

		class ExtDataRecord_DateComparer : IComparer
		{ bool myInvert;

			public ExtDataRecord_DateComparer (bool invert)
			{ myInvert = invert; }

			/// <summary>
			/// Both arguments must be ExtDataRecord_DWM; anything else makes the "as" cast yield
			/// null and the .Date access throw. The inverted comparer only flips the sign of
			/// CompareTo.
			/// </summary>
			public int Compare (object x, object y)
			{ Date xDate = (x as ExtDataRecord_DWM).Date;
				Date yDate = (y as ExtDataRecord_DWM).Date;
				int cmp = xDate.CompareTo(yDate);
				if (myInvert) cmp = -cmp;
				return cmp;
			}
		}
	}
}
