/*
 * Presents live data for one symbol as a record backed by a cache item, which is built from the
 * symbol's decoded form. Each change reported by the cache item first refreshes this record's
 * status and then raises FieldsChangedEvent naming all standard fields. Disposal unhooks the
 * handler before disposing the cache item.
 */
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.ExtDataKitSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtData_Record : RefCountedStatusSource, Record
	{
		public event FieldsChangedDelegate FieldsChangedEvent;

		SymbolName mySymbol;
		ExtDataCacheItem myCacheItem;

		public ExtData_Record (SymbolName symbol)
		{
			mySymbol = symbol;
			myCacheItem = new ExtDataCacheItem (mySymbol.Decoded);
			myCacheItem.Changed += myCacheItem_Changed;
			// Sets the starting status so an error the cache item already holds shows before any
			// change arrives.
			this.updateStatus ();
		}

		protected override void dispose ()
		{
			if (myCacheItem != null) {
				myCacheItem.Changed -= myCacheItem_Changed;
				myCacheItem.Dispose ();
				myCacheItem = null;
			}
		}

		#region Record Members

		public object ReadField (RecordField field)
		{
			if (field == StandardRecordFields.SYMBOL) {
				return mySymbol;
			} else if (field == StandardRecordFields.KIT_ID) {
				return ExtDataKit.KIT_PREFIX;
			} else if (field == StandardRecordFields.KIT_Name) {
				return ExtDataKit.KIT_NAME;
			}
			// Every non-identity field is delegated to the cache item.
			return myCacheItem.ReadField (field);
		}

		public RecordField[] GetFields ()
		{
			return StandardRecordFields.All;
		}

		public bool Initialized {
			get { return true; }
		}

		public bool IsSnapshot {
			get { return false; }
			set { }
		}

		public void Refresh ()
		{
			myCacheItem.Refresh ();
		}

		void myCacheItem_Changed (IExtDataCacheItem source)
		{
			this.updateStatus ();	
			// Raised after the status update, so handlers already see the new status.
			if (FieldsChangedEvent != null) {
				FieldsChangedEvent (this, this.GetFields ());
			}
		}

		private void updateStatus ()
		{
			if (myCacheItem.IsError) {
				this.SetStatus (StatusCode.Error, new SimpleStatusDescription (myCacheItem.ErrorDescription));
			} else if (this.StatusCode != StatusCode.Ok) {
				this.SetStatus (StatusCode.Ok, new SimpleStatusDescription (StatusCode.Ok));
			}
		}

		#endregion
	}
}
