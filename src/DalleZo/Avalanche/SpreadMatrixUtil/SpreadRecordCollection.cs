/*
 * Caches live spread records by decoded symbol so callers share one record per symbol, with its
 * reference count raised on reuse; SpreadRecord.dispose removes its entry through Release.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.SpreadMatrixUtil
{
	internal class SpreadRecordCollection
	{
		private Dictionary<string, SpreadRecord> myRecords =
			new Dictionary<string, SpreadRecord>();

		public SpreadRecord Get(Kit baseKit, SymbolName symbol, bool isSnapshot)
		{
			// snapshot records are not shared
			if (isSnapshot)
				return new SpreadRecord(null, baseKit, symbol, isSnapshot);

			{
				string key = calcKey(symbol);

				if (myRecords.ContainsKey(key))
				{
					SpreadRecord existing = myRecords[key];
					existing.IncrementRefCount();
					return existing;
				}

				SpreadRecord record = new SpreadRecord(this, baseKit, symbol, isSnapshot);
				myRecords[key] = record;
				return record;
			}
		}

		public void Release(SpreadRecord rec)
		{
			// Removes by key, so the record's symbol must decode to the key it was stored under.
			myRecords.Remove(calcKey(rec.Symbol));
		}

		private string calcKey(SymbolName symbol)
		{
			return symbol.Decoded;
		}
	}
}
