using System;
using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The offset of a symbol's exchange time from UTC, which may depend on the date (daylight
	/// saving) and may arrive later from the data feed.
	/// </summary>
	public interface TimeZoneOffset : StatusSource, RefCounted
	{
		/// <summary>
		/// The exchange time is the UTC time t plus the returned offset.
		/// </summary>
		TimeSpan GetOffsetFromUTC(DateTime t);

		/// <summary>
		/// True when the offset is a single capture and not kept up to date.
		/// </summary>
		bool IsSnapshot { get; set; }

		/// <summary>
		/// Asks a live source to fetch its offset again.
		/// </summary>
		void Refresh();

		event TimeZoneOffsetChanged TimeZoneOffsetChanged;
	}
}
