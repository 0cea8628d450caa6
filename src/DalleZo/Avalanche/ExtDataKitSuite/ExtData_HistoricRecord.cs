/*
 * Serves one moment of a symbol's history as a record. The constructor opens a time series for the
 * symbol with the requested aggregation. Each ReadField call then looks up the bar at or before
 * the requested time and maps the record field onto a bar field. Identity fields are answered
 * without touching the series. Disposal releases the series reference.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.ExtDataKitSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtData_HistoricRecord : RefCountedStatusSource, Record
	{
		public event FieldsChangedDelegate FieldsChangedEvent;

		SymbolName mySymbol;
		DateTime myForWhen;
		bool myExactTime;
		ExtDataTimeSeries myTimeSeries;

		public ExtData_HistoricRecord (SymbolName symbol, DateTime forWhen, Aggregation ag, bool exactTime)
		{
			mySymbol = symbol;
			myForWhen = forWhen;
			myExactTime = exactTime;
			myTimeSeries = new ExtDataTimeSeries (symbol, new SimpleTimeSeriesProperties (ag));
		}

		protected override void dispose ()
		{
			// Nulling the field after the decrement makes a repeated dispose a no-op, so the
			// series count drops only once.
			if (myTimeSeries != null) {
				myTimeSeries.DecrementRefCount ();
				myTimeSeries = null;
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

			// The lookup is repeated on every read rather than cached, so a read picks up bars
			// that arrived after construction.
			TimeSeriesIterator iter = myTimeSeries.GetSmallerOrEqualIterator (myForWhen);
			// With exactTime, landing on an earlier bar gives null for every data field. For
			// example, asking for 10:05 when the nearest bar starts at 10:00 yields null.
			if (myExactTime && myForWhen != iter.Time)
				return null;

			// Both LAST and RECENT come from the bar's close.
			if (field == StandardRecordFields.LAST || field == StandardRecordFields.RECENT) {
				return iter.ReadField (StandardFields.Close);
			} else if (field == StandardRecordFields.OPEN) {
				return iter.ReadField (StandardFields.Open);
			} else if (field == StandardRecordFields.HIGH) {
				return iter.ReadField (StandardFields.High);
			} else if (field == StandardRecordFields.LOW) {
				return iter.ReadField (StandardFields.Low);
			} else if (field == StandardRecordFields.VOLUME) {
				return iter.ReadField (StandardFields.Volume);
			} else if (field == StandardRecordFields.OPEN_INT) {
				return iter.ReadField (StandardFields.OpenInterest);
			}

			// Any other standard field has no bar counterpart and reads as null.
			return null;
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
		}

		#endregion
	}
}
