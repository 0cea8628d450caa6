using System;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// What a time series holds: the times of its first and last bars, and whether no older data
	/// can be had any more.
	/// </summary>
	[Serializable]
	public struct TimeSeriesDataInfo
	{
		public DateTime FirstBarTime;
		public DateTime LastBarTime;
		public bool IsExhausted;

		public TimeSeriesDataInfo(DateTime firstBarTime, DateTime lastBarTime, bool isExhausted)
		{
			FirstBarTime = firstBarTime;
			LastBarTime = lastBarTime;
			IsExhausted = isExhausted;
		}
	}
}
