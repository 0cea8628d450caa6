/*
 * Static DateTime helpers. They truncate a time to whole seconds, minutes, hours or days by
 * subtracting the remainder of Ticks. They also convert among UTC, machine-local time and exchange
 * time, where exchange time is UTC plus a fixed offset. Every conversion returns its input
 * unchanged when Value.IsDefined rejects it. ToUTC and FromUTC choose a conversion by
 * ETimeDisplayZone.
 */
using System;

using DalleZo.Avalanche;
using DalleZo.Utility.Serialization;

namespace DalleZo.Utility
{
	public sealed class Time
	{
		/// <summary>
		/// A DateTime tick is 100 ns, so there are 10^7 ticks per second; each following constant
		/// is a multiple of that.
		/// </summary>
		public const long TICKS_PER_SECOND = 10000000;
		public const long TICKS_PER_MINUTE = 600000000;
		public const long TICKS_PER_HOUR = 36000000000;
		public const long TICKS_PER_DAY = 864000000000;

		public static void TruncateToSecondPrecision(ref DateTime t)
		{
			t -= new TimeSpan(t.Ticks % TICKS_PER_SECOND);
		}

		public static void TruncateToMinutePrecision(ref DateTime t)
		{
			t -= new TimeSpan(t.Ticks % TICKS_PER_MINUTE);
		}

		public static void TruncateToHourPrecision(ref DateTime t)
		{
			t -= new TimeSpan(t.Ticks % TICKS_PER_HOUR);
		}

		public static void TruncateToDayPrecision(ref DateTime t)
		{
			// Subtracting the remainder of a day's ticks gives midnight, so 14:35 becomes 00:00 on
			// the same date. DateTime minus TimeSpan keeps the value's Kind.
			t -= new TimeSpan(t.Ticks % TICKS_PER_DAY);
		}

		public static DateTime UTCToLocal(DateTime UTC)
		{
			if (Value.IsDefined(UTC))
				return UTC.ToLocalTime();
			return UTC;
		}

		public static DateTime LocalToUTC(DateTime local)
		{
			if (Value.IsDefined(local))
				return local.ToUniversalTime();
			return local;
		}

		public static DateTime UTCToExchange(DateTime UTC, TimeSpan offsetfromUTC)
		{
			if (Value.IsDefined(UTC))
				return UTC + offsetfromUTC;
			return UTC;
		}

		public static DateTime ExchangeToUTC(DateTime xchg, TimeSpan offsetfromUTC)
		{
			if (Value.IsDefined(xchg))
				return xchg - offsetfromUTC;
			return xchg;
		}

		public static DateTime LocalToExchange(DateTime local, TimeSpan xchgfromUTC)
		{
			// Goes through UTC first and then adds the exchange offset.
			if (Value.IsDefined(local))
				return local.ToUniversalTime() + xchgfromUTC;
			return local;
		}

		public static DateTime ExchangeToLocal(DateTime xchg, TimeSpan xchgfromUTC)
		{
			if (Value.IsDefined(xchg))
				return (xchg - xchgfromUTC).ToLocalTime();
			return xchg;
		}

		public static DateTime ToUTC(DateTime time, TimeSpan xchgfromUTC, ETimeDisplayZone timezone)
		{
			switch ( timezone )
			{
				case ETimeDisplayZone.DisplayInExchange:
					return ExchangeToUTC(time, xchgfromUTC);
				case ETimeDisplayZone.DisplayInLocal:
					return LocalToUTC(time);
				case ETimeDisplayZone.DisplayInUtc:
					return time;
			}
			// Any other zone value returns the time unchanged.
			return time;
		}

		public static DateTime FromUTC(DateTime UTC, TimeSpan xchgfromUTC, ETimeDisplayZone timezone)
		{
			switch ( timezone )
			{
				case ETimeDisplayZone.DisplayInExchange:
					return UTCToExchange(UTC, xchgfromUTC);
				case ETimeDisplayZone.DisplayInLocal:
					return UTCToLocal(UTC);
				case ETimeDisplayZone.DisplayInUtc:
					return UTC;
			}
			// Any other zone value returns the UTC time unchanged.
			return UTC;
		}
	}
}
