/*
 * Holds one tick read from external data: a date, a time of day, a last price and a size, each
 * starting out undefined. ExtDataRecordUtil turns undefined values into empty strings and
 * re-splits a date and time after a time shift. The record maps ExtDataColumn values to its fields
 * for setting, getting and formatting. It maps time series fields through those columns, checks
 * that the required fields are present, and derives sort keys and timestamps. AdjustTickTime
 * pushes equal or earlier timestamps forward by one millisecond so that a run of ticks keeps
 * rising strictly.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
#region DalleZoUtility
using DalleZoUtility = DalleZo.Utility;
#endregion

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	class ExtDataRecordUtil
	{
		internal static string Format(DalleZoUtility::Date val)
		{
			// Undefined values become empty text; all others use their default ToString form.
			return val.IsUndefined ? "" : val.ToString();
		}

		internal static string Format(TimeSpan val)
		{
			return Value.IsUndefined(val) ? "" : val.ToString();
		}

		internal static string Format(double val)
		{
			return Value.IsUndefined(val) ? "" : val.ToString();
		}

		internal static string Format(int val)
		{
			return Value.IsUndefined(val) ? "" : val.ToString();
		}

		internal static string Format(long val)
		{
			return Value.IsUndefined(val) ? "" : val.ToString();
		}

		internal static void ApplyTimeOffset(ref DalleZoUtility::Date d, ref TimeSpan t, TimeSpan tOffset)
		{
			// Date and time are recomputed from one shifted instant, so t is always that instant
			// minus the start of d. For example, 23:30 plus one hour lands on the next day at
			// 00:30.
			DateTime actualDateTime = d.ToDateTime() + t + tOffset;

			d = DalleZoUtility::Date.From(actualDateTime);
			t = actualDateTime - d.ToDateTime();
		}
	}

	public class ExtDataRecord_Tick : IExtDataRecord
	{
		public DalleZoUtility::Date Date;
		public TimeSpan	Time;
		public double Last;
		public int Size;

		public ExtDataRecord_Tick()
		{
			// Every field starts at an undefined marker so that CheckDataValidity can tell which
			// columns were never read.
			Date = Value.UndefinedDate;
			Time = Value.UndefinedTimeSpan;
			Last = double.NaN;
			Size = int.MinValue;
		}

		public void SetValue(ExtDataColumn col, object val)
		{
			if(col == ExtDataColumn.Empty)
			{
				return;
			}

			// Each value must already be boxed as the field's exact type; for example, a boxed
			// long for Size fails the unboxing cast.
			if(col == ExtDataColumn.Date)
			{
				Date = (DalleZoUtility::Date) val;
			}
			else if(col == ExtDataColumn.Time)
			{
				Time = (TimeSpan) val;
			}
			else if(col == ExtDataColumn.Last)
			{
				Last = (double) val;
			}
			else if(col == ExtDataColumn.Close)
			{
				Last = (double) val;
			}
			else if(col == ExtDataColumn.Size)
			{
				Size = (int) val;
			}
			else
			{
				throw new FormatException("ExtDataColumn " + col.Name + " is not supported int Tick record");
			}
		}

		public object GetValue(ExtDataColumn col)
		{
			if(col == ExtDataColumn.Empty)
			{
				return null;
			}

			if(col == ExtDataColumn.Date)
			{
				return Date;
			}
			else if(col == ExtDataColumn.Time)
			{
				return Time;
			}
			else if(col == ExtDataColumn.Last)
			{
				return Last;
			}
			else if(col == ExtDataColumn.Size)
			{
				return Size;
			}
			else
			{
				throw new FormatException("ExtDataColumn " + col.Name + " is not supported int Tick record");
			}
		}

		public double GetDoubleValue(ExtDataColumn col)
		{
			if(col == ExtDataColumn.Last)
			{
				return Last;
			}
			else
			{
				throw new FormatException("ExtDataColumn " + col.Name + " is not a double");
			}
		}

		public int GetIntValue(ExtDataColumn col)
		{
			if(col == ExtDataColumn.Size)
			{
				return Size;
			}
			else
			{
				throw new FormatException("ExtDataColumn " + col.Name + " is not an int");
			}
		}

		public long GetLongValue(ExtDataColumn col)
		{
			throw new FormatException("ExtDataColumn " + col.Name + " is not a long int");
		}

		public string GetStrValue(ExtDataColumn col)
		{
			if(col == ExtDataColumn.Empty)
			{
				return "";
			}

			if(col == ExtDataColumn.Date)
			{
				return ExtDataRecordUtil.Format(Date);
			}
			else if(col == ExtDataColumn.Time)
			{
				return ExtDataRecordUtil.Format(Time);
			}
			else if(col == ExtDataColumn.Last)
			{
				return ExtDataRecordUtil.Format(Last);
			}
			else if(col == ExtDataColumn.Size)
			{
				return ExtDataRecordUtil.Format(Size);
			}
			else
			{
				throw new FormatException("ExtDataColumn " + col.Name + " is not supported int Tick record");
			}
		}

		public object GetValue(TimeSeriesField tsField)
		{
			TimeSeriesField tsLastField = tsField;
			// A request for Price is answered from Last. A field with no matching column gives the
			// undefined value for its type, while a matching but unsupported column throws in
			// GetValue.
			if(tsLastField == StandardFields.Price)
			{
				tsLastField = StandardFields.Last;
			}

			ExtDataColumn col = ExtDataColumn.Find(tsLastField);
			if(col != null)
			{
				return GetValue(col);
			}
			else
			{
				return Value.GetUndefinedFor(tsField.FieldType);
			}
		}

		public void InventMissingFields()
		{
		}

		public void CheckDataValidity()
		{
			// Date, time and price are required. Size is optional, but a defined Size must not be
			// negative.
			if(Date.IsUndefined)
			{
				throw new FormatException("Date value not defined");
			}

			if(Value.IsUndefined(Time))
			{
				throw new FormatException("Time value not defined");
			}

			if(Value.IsUndefined(Last))
			{
				throw new FormatException("Price value not defined");
			}

			if(Value.IsDefined(Size) && (Size < 0))
			{
				throw new FormatException("Invalid Size value");
			}
		}

		public ExtDataColumnSet AllColumns => ExtDataColumn.AllTick;


		#region IExtDataRecord Members

		public TimeSpan GetTimeSpan()
		{
			// The source index is added as raw ticks of 100 ns, so records with the same date and
			// time still get distinct keys in source order; indices 4 and 5 differ by one tick.
			long ticks = Date.TotalDays * TimeSpan.TicksPerDay + Time.Ticks + mySourceIndex;
			return new TimeSpan(ticks);
		}

		public DalleZoUtility::Date GetDate()
		{
			return Date;
		}

		public DateTime GetDateTime()
		{
			return Date.ToDateTime() + Time;
		}

		public void ApplyTimeOffset(TimeSpan timeOffset)
		{
			ExtDataRecordUtil.ApplyTimeOffset(ref Date, ref Time, timeOffset);
		}

		public bool IsTick => true;

		public bool IsIntraday => false;

		public bool IsDWM => false;

		#endregion

		private int mySourceIndex;

		public int SourceIndex
		{
			get => mySourceIndex;
			set => mySourceIndex = value;
		}

		public DateTime AdjustTickTime(DateTime prevRecDT)
		{
			DateTime recDT = GetDateTime();

			// Equal or earlier times move to one millisecond after the previous record, and Date
			// and Time are rewritten to match. For example, 10:00:00.000 after 10:00:00.000
			// becomes 10:00:00.001. The returned value is meant to be passed as prevRecDT for the
			// next record.
			if(prevRecDT >= recDT)
			{
				recDT = prevRecDT + new TimeSpan(TimeSpan.TicksPerMillisecond);

				Date = DalleZoUtility::Date.From(recDT);
				Time = recDT - Date.ToDateTime();
			}

			return recDT;
		}

		public object ReadField(RecordField fld)
		{
			// Only LAST is answered, wrapped as a Price; every other field reads as undefined for
			// its type.
			if(fld == StandardRecordFields.LAST)
			{
				return new Price(Last);
			}
			return Value.GetUndefinedFor(fld.FieldType);
		}
	}
}
