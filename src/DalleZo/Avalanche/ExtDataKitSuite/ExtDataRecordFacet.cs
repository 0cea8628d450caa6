/*
 * Hands out ext-data records. Live requests get an ExtData_Record, historic requests an
 * ExtData_HistoricRecord, and both report the standard record field list.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataRecordFacet :  RecordFacet
	{
		public RecordField[] GetFields ()
		{
			return StandardRecordFields.All;
		}

		public Record GetRecordFor (SymbolName symbol, bool isSnapshot)
		{
			// isSnapshot is ignored, so this builds the same live record as the one-argument
			// overload.
			return new ExtData_Record (symbol);
		}

		public Record GetRecordFor (SymbolName symbol)
		{
			return new ExtData_Record (symbol);
		}

		public Record GetHistoricRecordFor (SymbolName symbol, System.DateTime forWhen, Aggregation ag, bool exactTime)
		{
			return new ExtData_HistoricRecord (symbol, forWhen, ag, exactTime);
		}

		/// <summary>
		/// Throttling is always reported as on, and the setter discards whatever it is given.
		/// </summary>
		public bool ThrottleRecordUpdates {
			get { return true; }
			set { }
		}
	}
}
