/*
 * Exposes the price format definition of an external-data symbol and reports load failures as
 * status. A per-instance ExtDataCacheItem, built from the decoded symbol, supplies FormatDef. The
 * item's Changed event re-evaluates status and then raises FormatDefChanged. The instance owns the
 * cache item and detaches and disposes it in dispose.
 */
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataFormatDef : RefCountedStatusSource, LiveFormatDef
	{
		public event FormatDefChanged FormatDefChanged;

		private SymbolName mySymbolName;
		private ExtDataCacheItem myCacheItem;

		public ExtDataFormatDef(SymbolName symbol)
		{
			mySymbolName = symbol;
			myCacheItem = new ExtDataCacheItem(symbol.Decoded);
			myCacheItem.Changed += new ExtDataCacheItemEvent(myCacheItem_Changed);

			// Status is set once here because the handler only runs on later changes.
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

		public FormatDefinition FormatDef
		{
			get { return myCacheItem.FormatDef; }
		}

		public bool IsSnapshot
		{
			get { return false; }
			set { }
		}

		private void myCacheItem_Changed(IExtDataCacheItem source)
		{
			updateStatus();

			if (FormatDefChanged != null)
				FormatDefChanged(this);
		}

		/// <summary>
		/// Success is set only when the status is not already Success, so repeat calls in the
		/// healthy state do not call SetStatus again.
		/// </summary>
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
