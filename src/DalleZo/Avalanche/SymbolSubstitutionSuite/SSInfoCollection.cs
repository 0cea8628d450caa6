/*
 * Caches one SSInfoRecord per macro name for a kit and answers lookups for a symbol's record,
 * format definition, display name, time zone offset and time series through it. Each GetXFor call
 * normalizes the symbol and returns null when MacroManager does not know it. Otherwise it reuses
 * the cached info record, or creates one on first use. Entries leave the table when their record
 * reports that nothing references it any more, and every cached record is rebuilt whenever
 * MacroManager raises Changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using System.Globalization;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite
{
	// an internal class
	//
	internal class SSInfoCollection
	{
		public SSInfoCollection(Kit baseKit)
		{
			myKit = baseKit;

			MacroManager.Instance.Changed += new MacroManagerEvent(MacroManager_Changed);
		}

		public int Count
		{
			get { return myInfoRecords.Count; }
		}

		public Record GetRecordFor(SymbolName sym)
		{
			SSInfoRecord ssRec = GetInfoRecord(sym);
			return (ssRec == null) ? null : ssRec.GetRecord();
		}

		public LiveFormatDef GetFormatDefFor(SymbolName sym)
		{
			SSInfoRecord ssRec = GetInfoRecord(sym);
			return (ssRec == null) ? null : ssRec.GetFormatDef();
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName sym)
		{
			SSInfoRecord ssRec = GetInfoRecord(sym);
			return (ssRec == null) ? null : ssRec.GetErgonomicName();
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName sym)
		{
			SSInfoRecord ssRec = GetInfoRecord(sym);
			return (ssRec == null) ? null : ssRec.GetTimeZoneOffset();
		}

		public TimeSeries GetTimeSeriesFor(SymbolName symbol, TimeSeriesProperties timeSeriesProperties)
		{
			SSInfoRecord ssRec = GetInfoRecord(symbol);
			return (ssRec == null) ? null : ssRec.GetTimeSeries(timeSeriesProperties);
		}

		private SSInfoRecord GetInfoRecord(SymbolName sym)
		{
			// Keys are trimmed and upper-cased with the invariant culture, so " abc " and "ABC"
			// share one entry.
			string macroName = sym.ToString().Trim().ToUpper(CultureInfo.InvariantCulture);

			if (!MacroManager.Instance.Contains(macroName))
				return null;

			if (myInfoRecords.Contains(macroName))
				return myInfoRecords[macroName] as SSInfoRecord;
			else
			{
				SSInfoRecord ssRec = new SSInfoRecord(macroName, myKit);
				// The handler lets the record drop out of the table, unsubscribed and disposed,
				// once its summed reference count falls to zero.
				ssRec.ZeroRefCount += new SSInfoRecordEvent(SSInfoRecord_ZeroRefCount);
				myInfoRecords.Add(macroName, ssRec);
				return ssRec;
			}
		}

		private void SSInfoRecord_ZeroRefCount(SSInfoRecord source)
		{
			myInfoRecords.Remove(source.MacroName);
			source.ZeroRefCount -= new SSInfoRecordEvent(SSInfoRecord_ZeroRefCount);
			source.Dispose();
		}

		private void ChartAndQuotesMacros_Changed(MacroCollectionExt source)
		{
			foreach (SSInfoRecord ssRec in myInfoRecords.Values)
				ssRec.Rebuild();
		}

		private void MacroManager_Changed(MacroManager source)
		{
			// Rebuild catches its own exceptions, so one failing macro does not stop the loop over
			// the others.
			foreach (SSInfoRecord ssRec in myInfoRecords.Values)
				ssRec.Rebuild();
		}

		private Hashtable myInfoRecords = new Hashtable();
		private Kit myKit;
	}
}
