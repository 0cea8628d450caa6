/*
 * Serves records through the RecordFacet shape by passing record and field requests to the
 * ZEDataRecordManager singleton. Throttling always reads false and ignores writes, and historic
 * lookups always throw NotSupportedException.
 */
using System;
using System.Linq;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ZEDataRecordFacet : RecordFacet
    {
        public Record GetRecordFor(SymbolName symbol)
        {
            // Without the flag, a non-snapshot record is requested.
            return ZEDataRecordManager.Instance.GetRecord(symbol, false);
        }

        public Record GetRecordFor(SymbolName symbol, bool isSnapshot)
        {
            return ZEDataRecordManager.Instance.GetRecord(symbol, isSnapshot);
        }

        public bool ThrottleRecordUpdates
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public Record GetHistoricRecordFor(SymbolName symbol, DateTime forWhen, DalleZo.Avalanche.TimeSeriesSuite.Aggregation ag, bool exactTime)
        {
            throw new NotSupportedException("Historic records are not supported.");
        }

        public RecordField[] GetFields()
        {
            return ZEDataRecordManager.Instance.GetAllRecordFields().ToArray();
        }
    }
}
