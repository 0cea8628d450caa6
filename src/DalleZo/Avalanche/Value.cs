using System;

using DalleZo.Unmanaged;

using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Value provides general purpose functions operating on undefined 
	/// Value instances.
	/// </summary>
	public abstract class Value
	{
		#region Undefined Value constants

		public static readonly Price UndefinedPrice = Price.UNDEFINED;
		public static readonly TVolatility UndefinedVolatility = TVolatility.UNDEFINED;
		public static readonly TGreek UndefinedGreek = TGreek.UNDEFINED;
		public static readonly TCurrency UndefinedCurrency = TCurrency.UNDEFINED;
		public static readonly DateTime UndefinedDateTime = DateTime.MinValue;
		public static readonly Date UndefinedDate = Date.Undefined;
		public const double UndefinedDouble = Double.NaN;
		public const int UndefinedInt = Int32.MinValue;
		public const long UndefinedLong = Int64.MinValue;
		public const float UndefinedFloat = Single.NaN;
		public static TimeSpan UndefinedTimeSpan = TimeSpan.MinValue;
		#endregion

		#region SoftComparison Methods

		/// <summary>
		/// NaN sorts below every defined number and equals another NaN, so undefined values order
		/// consistently instead of failing every comparison.
		/// </summary>
		public static int SoftCompare(double d1, double d2)
		{
			if (Double.IsNaN(d1))
				return Double.IsNaN(d2)? 0 : -1;
			if (Double.IsNaN(d2))
				return +1;

			double math = d1 - d2;
			// The tolerance is relative to the smaller magnitude: 1.0 vs 1.0000000001 counts as
			// equal, but any nonzero value vs 0 never does, since the tolerance becomes 0.
			double zero = Math.Min(Math.Abs(d1), Math.Abs(d2))/1e10;
			return
				Math.Abs(math) < zero ? 0 : Math.Sign(math);
		}

		public static int SoftCompare(Price p1, Price p2)
		{
			return
				Value.SoftCompare(p1.AsDouble, p2.AsDouble);
		}

		public static int SoftCompare(TVolatility v1, TVolatility v2)
		{
			return
				Value.SoftCompare(v1.DoubleValue, v2.DoubleValue);
		}

		public static int SoftCompare(TGreek g1, TGreek g2)
		{
			return
				Value.SoftCompare(g1.DoubleValue, g2.DoubleValue);
		}

		#endregion

		#region Public DataInspection Methods

		/// <summary>
		/// An undefined operand acts as "missing" rather than poisoning the sum: Add(UndefinedInt,
		/// 5) is 5. Two defined values add unchecked and can overflow.
		/// </summary>
		public static int Add(int i1, int i2)
		{
			if (Value.IsUndefined(i1))
				return i2;
			if (Value.IsUndefined(i2))
				return i1;

			return i1 + i2;
		}
		public static long Add(long l1, long l2)
		{
			if (Value.IsUndefined(l1))
				return l2;
			if (Value.IsUndefined(l2))
				return l1;

			return l1 + l2;
		}

		/// <summary>
		/// Undefined acts as missing, so Max(NaN, 3) is 3; the result is NaN only when both inputs
		/// are NaN.
		/// </summary>
		public static double Max(double a, double b)
		{
			if (Value.IsUndefined(a))
				return b;
			if (Value.IsUndefined(b))
				return a;

			return a > b? a : b;
		}

		public static double Min(double a, double b)
		{
			if (Value.IsUndefined(a))
				return b;
			if (Value.IsUndefined(b))
				return a;

			return a < b? a : b;
		}

		/// <summary>
		/// These go through the double conversions, so an undefined Price only survives if it
		/// converts to NaN.
		/// </summary>
		public static Price Max(Price a, Price b)
		{
			return
				new Price(Value.Max(
					(double) a,
					(double) b));
		}

		public static Price Min(Price a, Price b)
		{
			return new Price(Value.Min(
				(double) a,
				(double) b));
		}

		/// <summary>
		/// Unlike ==, two undefined (NaN) values compare equal here, and a defined value never
		/// equals an undefined one.
		/// </summary>
		public static bool Equal(double d1, double d2)
		{
			if (Value.IsDefined(d1) && Value.IsDefined(d2))
				return d1 == d2;

			return Value.IsUndefined(d1) && Value.IsUndefined(d2);
		}


		//AVF-24 Change Undefine To NaN Values In Avalanche
		/// <summary>
		/// Transorm raw values to double
		/// </summary>
		/// <param name="val">The value to parse as double</param>
		/// <remarks>A raw value could be undefined, that's why this method convert undefined raw values
		/// to double.NaN, so don't assume that this function does not return double.NaN.</remarks>
		/// <returns>The int32 as double</returns>
		public static double ToDouble(int val)
		{
			return val != Value.UndefinedInt ? val : double.NaN;//AVF-24
		}

		/// <summary>
		/// Transorm raw values to double
		/// </summary>
		/// <param name="val">The value to parse as double</param>
		/// <remarks>A raw value could be undefined, that's why this method convert undefined raw values
		/// to double.NaN, so don't assume that this function does not return double.NaN.</remarks>
		/// <returns>The int64 as double</returns>
		public static double ToDouble(long val)
		{
			return val != Value.UndefinedLong ? val : double.NaN;//AVF-24
		}

		/// <summary>
		/// Transorm raw values to double
		/// </summary>
		/// <param name="val">The value to parse as double</param>
		/// <returns>The string as double</returns>
		public static double ToDouble(string val)
		{
			double Val;
			try
			{
				// A trailing percent sign divides by 100, so "12.5 %" gives 0.125.
				if (val.EndsWith("%"))
				{
					String tmp = val.Substring(0, val.Length-1).Trim();
					double d = double.Parse(tmp);
					Val = d / 100; // val.Percent
				}
				else
				{
					Val = Double.Parse(val);
				}
			}
			catch(System.Exception)
			{
				Val = Double.NaN;
			}
			return Val;
		}

		public static DateTime ToDateTime(Date d)
		{
			return d != UndefinedDate ? Date.ToDateTime(d) : UndefinedDateTime;
		}

		public static Date ToDate(DateTime t)
		{
			return t != UndefinedDateTime ? Date.From(t) : UndefinedDate;
		}

		public static bool IsSoftEqual(double d1, double d2)
		{
			return (Value.SoftCompare(d1, d2) == 0);
		}

		public static bool IsSoftEqual(Price p1, Price p2)
		{
			return (Value.SoftCompare(p1, p2) == 0);
		}

		public static bool IsSoftEqual(TVolatility v1, TVolatility v2)
		{
			return (Value.SoftCompare(v1, v2) == 0);
		}

		public static bool IsSoftEqual(TGreek g1, TGreek g2)
		{
			return (Value.SoftCompare(g1, g2) == 0);
		}
		public static bool IsNaN( double d )
		{
			// NaN fails both comparisons, so only NaN makes this true.
			return !( d >= 0.0 || d < 0.0 ); // if negative or not negative it is defined, i.e. not a NaN
		}

		#endregion

		#region Undefined/Defined Tests for Value Types

		public static bool IsDefined(Price p)
		{
			return p.IsDefined();
		}
		public static bool IsUndefined(Price p)
		{
			return p.IsUndefined();
		}

		public static bool IsDefined(TVolatility p)
		{
			return p.IsDefined();
		}
		public static bool IsUndefined(TVolatility p)
		{
			return p.IsUndefined();
		}

		public static bool IsDefined(TGreek p)
		{
			return p.IsDefined();
		}
		public static bool IsUndefined(TGreek p)
		{
			return p.IsUndefined();
		}

		public static bool IsDefined(TCurrency p)
		{
			return p.IsDefined();
		}
		public static bool IsUndefined(TCurrency p)
		{
			return p.IsUndefined();
		}

		public static bool IsDefined(double p)
		{
			return ! Double.IsNaN(p);
		}
		public static bool IsUndefined(double p)
		{
			return Value.IsNaN( p ) ;
		}

		public static bool IsDefined(float p)
		{
			return ! Single.IsNaN(p);
		}
		public static bool IsUndefined(float p)
		{
			return Single.IsNaN(p);
		}

		public static bool IsDefined(DateTime t)
		{
			return t != DateTime.MinValue;
		}
		public static bool IsUndefined(DateTime t)
		{
			return t == DateTime.MinValue;
		}

		public static bool IsDefined(int i)
		{
			return i != Value.UndefinedInt;
		}
		public static bool IsUndefined(int i)
		{
			return i == Value.UndefinedInt;
		}

		public static bool IsDefined(long l)
		{
			return l != Value.UndefinedLong;
		}
		public static bool IsUndefined(long l)
		{
			return l == Value.UndefinedLong;
		}

		public static bool IsUndefined(Date d)
		{
			return d.IsUndefined;
		}
		public static bool IsDefined(Date d)
		{
			return d.IsDefined;
		}

		public static bool IsUndefined(InstrumentType type)
		{
			return type == InstrumentType.UNKNOWN_TYPE;
		}
		public static bool IsDefined(InstrumentType type)
		{
			return type != InstrumentType.UNKNOWN_TYPE;
		}

		public static bool IsDefined(DateOrDateTime d)
		{
			return ! d.IsUndefined;
		}
		public static bool IsUndefined(DateOrDateTime d)
		{
			return d.IsUndefined;
		}

		public static bool IsDefined(TimeSpan ts)
		{
			return ts != Value.UndefinedTimeSpan;
		}
		public static bool IsUndefined(TimeSpan ts)
		{
			return !IsDefined(ts);
		}

		public static Object GetUndefinedFor(Type t)
		{
			if (t == typeof(Price))
				return Value.UndefinedPrice;
			if (t == typeof(TVolatility))
				return Value.UndefinedVolatility;
			if (t == typeof(TGreek))
				return Value.UndefinedGreek;
			if (t == typeof(TCurrency))
				return Value.UndefinedCurrency;
			if (t == typeof(InstrumentType))
				return InstrumentType.UNKNOWN_TYPE;
			if (t == typeof(DateTime))
				return Value.UndefinedDateTime;
			if (t == typeof(double))
				return Double.NaN;
			if (t == typeof(int))
				return Value.UndefinedInt;
			if (t == typeof(long))
				return Value.UndefinedLong;
			if (t == typeof(String))
				return ""; // strings are never undefined, but next best thing
			if (t == typeof(Date))
				return Value.UndefinedDate;
			if (t == typeof(DateOrDateTime))
				return DateOrDateTime.Undefined;
			if (t == typeof(char))
				return ' ';
			if (t == typeof(bool))
				return false; // there is no undefined for boolean -- but there wasn't for previous versions
			if (t == typeof(SymbolName))
				return new SymbolName("");
			return null; // unhandled undefined type
		}

		#endregion
	} // Value
} // namespace DalleZo.Avalanche
