/*
 * Reports the UTC offset of an external-data symbol from a cache item it creates and owns,
 * following the same pattern as ExtDataFormatDef. The cache item's Changed event refreshes status
 * and then raises TimeZoneOffsetChanged. dispose unhooks and disposes the item.
 */
using System;

using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataTimeZoneOffset : RefCountedStatusSource, TimeZoneOffset
	{
		#region EVENTS

		public event TimeZoneOffsetChanged TimeZoneOffsetChanged;

		#endregion

		private SymbolName mySymbolName;
		private ExtDataCacheItem myCacheItem;

		public ExtDataTimeZoneOffset(SymbolName symbol)
		{
			mySymbolName = symbol;
			myCacheItem = new ExtDataCacheItem(symbol.Decoded);
			myCacheItem.Changed += new ExtDataCacheItemEvent(myCacheItem_Changed);

			updateStatus();
		}

		protected override void dispose()
		{
			if (myCacheItem != null)
			{
				myCacheItem.Changed -= new ExtDataCacheItemEvent(myCacheItem_Changed);
				myCacheItem.Dispose();
				myCacheItem = null;
			}
		}

		/// <summary>
		/// The offset is a single value taken from the cache item; t is not used, so every moment
		/// gets the same offset.
		/// </summary>
		public TimeSpan GetOffsetFromUTC(DateTime t)
		{
			return myCacheItem.TimeZoneOffset;
		}

		public bool IsSnapshot
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// Status is updated before the event fires, so listeners that read it see the new state.
		/// </summary>
		private void myCacheItem_Changed(IExtDataCacheItem source)
		{
			updateStatus();

			if (TimeZoneOffsetChanged != null)
				TimeZoneOffsetChanged(this);
		}

		private void updateStatus()
		{
			if (myCacheItem.IsError)
				SetStatus(StatusCode.Failure, new SimpleStatusDescription(myCacheItem.ErrorDescription));
			else if (StatusCode != StatusCode.Success)
				SetStatus(StatusCode.Success, new SimpleStatusDescription(StatusCode.Success));
		}

		public void Refresh()
		{
		}
	}
}
