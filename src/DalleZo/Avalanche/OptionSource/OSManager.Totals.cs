/*
 * Aggregates a block of option-source rows into one "Total" record. The rows are underlying
 * futures, options on them, and empty spacer rows. OSTotalRecord keeps its child records in
 * display order, with the underliers block first, and rebuilds them from persisted signatures or a
 * legacy text signature. It listens to each child's data and quantity events and marks its sums
 * stale, then recomputes them lazily when a total is read. It also carries record-ordering,
 * cloning, deletion, UDF-value persistence and a shared user valuation date down to its child
 * options.
 */
namespace DalleZo.Avalanche.OptionSource
{
    using DalleZo.Utility;
    using DalleZo.Utility.Serialization;
    using DalleZo.Avalanche.RecordSuite;
    using DalleZo.Avalanche.OptionSourceAnalytics;

    using System;
    using System.Collections;

    /// <summary>
    /// Child records live in myRecords, with positions [0, myUnderCnt) reserved for underlying
    /// futures, and options, extra futures and empty rows after them. The total itself is not
    /// stored in the list, but RecordCnt, AllRecords, GetRecordOrder and RecordIndexOf all treat it
    /// as one extra row at the end.
    /// </summary>
    public class OSTotalRecord: OSRecordBase
    {
        /// <summary>
        /// Separators read by splitSignature in legacy signatures: "&amp;&amp;&amp;" ends the
        /// underlier part and "|||" ends each option part.
        /// </summary>
        const string UNDER_SIG_SEP = "&&&";
        const string OPTION_SIG_SEP = "|||";

        private ILinkStringCreator myValueLinkStringCreator = null;

        /// <summary>
        /// Ordered child records; every insert and remove goes through
        /// insertRecordAt/removeRecordAt so event subscriptions stay paired.
        /// </summary>
        private ArrayList myRecords = new ArrayList();

        /// <summary>
        /// Number of leading entries in myRecords that count as underliers; the insert, delete and
        /// lookup methods all rely on this prefix rule.
        /// </summary>
        private int     myUnderCnt = 0;

        private int     myTotalQty = 0;
        /// <summary>
        /// Snapshot copies of the totals, filled by CreateSnapshot and read by
        /// ReadFormattedFieldValue when snapshot data is requested.
        /// </summary>
        private int     mySShotTotalQty = 0;
        
        private int     myTotalAbsQty = 0;
        private int     mySShotTotalAbsQty = 0;

        private TCurrency   myTotalChange_USD = TCurrency.UNDEFINED;
        private TCurrency   mySShotTotalChange_USD = TCurrency.UNDEFINED;

        /// <summary>
        /// Builds a fresh total from search results. Each option is appended through
        /// InsertOptionAt, whose first call creates the underlier for underSym at index 0. Later
        /// calls reuse that underlier, so every option follows the single underlier.
        /// </summary>
        public OSTotalRecord(OSInstrumentSource instrumentSource, string underSym, SearchedOption[] searchedOptions, ILinkStringCreator valueLinkStringCreator)
            : base(instrumentSource, (string)null)
        {
            myValueLinkStringCreator = valueLinkStringCreator;

            myUnderCnt = 0;
            foreach (SearchedOption so in searchedOptions)
            {
                InsertOptionAt(myRecords.Count, underSym, so.Symbol);
            }

            // The topmost and underlying flags on futures depend on final positions, so they are
            // set once the list is built.
            updateIsUnderlyingFlag();
        }

        /// <summary>
        /// Restores a total from data written by getBaseValues: UnderCnt plus one serialized
        /// signature per child, kept in display order.
        /// </summary>
        public OSTotalRecord(OSInstrumentSource instrumentSource, NamedValues nvs, ILinkStringCreator valueLinkStringCreator)
            : base(instrumentSource, nvs)
        {
            myValueLinkStringCreator = valueLinkStringCreator;

            myUnderCnt = nvs.GetInt32("UnderCnt");

            string[] sigs = (string[])nvs.Get("RecordSignatures");

            foreach (string sig in sigs)
            {
                // The single-letter type tag picks the child class: "O" for option, "U" for
                // underlying future, "E" for empty row. A signature with any other tag is skipped.
                NamedValues recordNvs = NamedValues.CreateFrom(sig);
                string recordType = OSRecordBase.ExtractRecordType(recordNvs);
                if (recordType == "O")
                {
                    // GetRecordById only searches records added earlier in this loop, so an
                    // underlier signature has to precede its options. Otherwise the option gets a
                    // null underlier.
                    long underRecId = OSOptionRecord.ExtractUnderlierRecordId(recordNvs);
                    OSFuturesRecord underRec = GetRecordById(underRecId) as OSFuturesRecord;
                    addRecord(new OSOptionRecord(RecordSource, underRec, recordNvs, myValueLinkStringCreator));
                }
                else if (recordType == "U")
                {
                    addRecord(new OSFuturesRecord(RecordSource, recordNvs, myValueLinkStringCreator));
                }
                else if (recordType == "E")
                {
                    addRecord(new OSEmptyRecord(RecordSource, recordNvs));
                }
            }

            updateIsUnderlyingFlag();
            RecreateRecordId();
        }

        /// <summary>
        /// Writes UnderCnt and each child's Signature in list order; the NamedValues constructor
        /// reads back exactly these two entries.
        /// </summary>
        protected override void getBaseValues(NamedValues nvs, bool skipRecordId)
        {
            base.getBaseValues(nvs, skipRecordId);

            nvs["UnderCnt"] = myUnderCnt;

            string[] recordsSignatures = new string[myRecords.Count];
            for (int i = 0; i < myRecords.Count; i++)
            {
                recordsSignatures[i] = (myRecords[i] as IOSRecord).Signature;
            }
            nvs["RecordSignatures"] = recordsSignatures;
        }

        #region UDF Values

        /// <summary>
        /// Not null iff there is at least one record with UdfValues.
        /// Symbol => encoded NamedValues (tuples NamedValue: string name->TEncodable value).
        /// This map is not updated automatically when UDF values are set to a record,
        /// rather it is updated when "total" object is to be persisted.
        /// In addition, when total is restored from XML, the map is used only to update
        /// records UDF values and then discarded.
        /// </summary>
        private Hashtable myUdfValuesMap;

        /// <summary>
        /// Rebuilds the symbol map from the current children right before persisting, because the
        /// map is not kept current as UDF values change.
        /// </summary>
        protected override void getUdfValues(NamedValues nvs)
        {
            base.getUdfValues(nvs);

            updateUdfValuesMap();
            if (myUdfValuesMap != null)
            {
                nvs.Add("udfValues", myUdfValuesMap.Clone()); // "clone" is useful to verify persisted collection, just in case
            }
        }

        /// <summary>
        /// Restores the map and hands each child the values stored under its decoded symbol.
        /// Children with no entry keep their current UDF values.
        /// </summary>
        protected override void setUdfValues(NamedValues nvs)
        {
            base.setUdfValues(nvs);

            myUdfValuesMap = (Hashtable)nvs.SafeGet("udfValues", null);
            if (myUdfValuesMap != null)
            {
                foreach (OSRecordBase rec in myRecords)
                {
                    string symbol = SymbolNameEncoder.Decode(rec.Symbol);
                    NamedValues recordUdfValues = (myUdfValuesMap[symbol]) as NamedValues;
                    if (recordUdfValues != null)
                    {
                        rec.SetUdfValues(recordUdfValues);
                    }
                }
            }
        }

        /// <summary>
        /// Applies imported UDF rows by decoded symbol. Records with an empty decoded symbol are
        /// skipped, and an empty Symbol in the returned row info means the sheet has no row for
        /// that record.
        /// </summary>
        public void ImportUdfValues(OSImportInfo importInfo)
        {
            if (importInfo == null || importInfo.IsEmpty)
            {
                // Import sheet might be empty (if there is nothing to import basically).
                return;
            }
            foreach (OSRecordBase rec in myRecords)
            {
                string symbol = SymbolNameEncoder.Decode(rec.Symbol);
                if (!string.IsNullOrEmpty(symbol))
                {
                    OSImportInfo.SRowInfo rowInfo = importInfo.GetRowInfoFor(symbol);
                    if (!string.IsNullOrEmpty(rowInfo.Symbol))
                    {
                        rec.SetUdfValues(rowInfo);
                    }
                }
            }

        }

        protected override void clearUdfValues()
        {
            base.clearUdfValues();
        }

        #endregion UDF Values

        #region IRecord Members

        /// <summary>
        /// A total has no live data of its own, so it returns empty DDE and RTD links.
        /// </summary>
        public override string GetDDELink(RecordField fld)
        {
            return "";
        }

        public override string GetRTDLink(RecordField fld)
        {
            return "";
        }

        /// <summary>
        /// Removes children from the end so the remaining indices stay valid. Each removal
        /// unsubscribes and disposes the child and fires a data change before the base class is
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            while (myRecords.Count > 0)
            {
                removeRecordAt(myRecords.Count - 1, true);
            }
            base.Dispose();
        }

        #endregion

        #region Legacy Rec

        /// <summary>
        /// Splits a legacy total signature into an underlier part and trimmed option parts. The
        /// underlier part runs up to "&amp;&amp;&amp;", or is the whole text if there is no such
        /// separator. Each further part runs up to the next "|||" or to the end of the text.
        /// </summary>
        private static String[] splitSignature(String signature)
        {
            ArrayList list = new ArrayList();
            Parser p = new Parser(signature); // 1000346 | 2000012 &&& 16 1444476763 1444478813 K 102250114 106 | 16 1444476781 1444478813 P 40250112 8.6
            string under = p.GetUpToLiteral(UNDER_SIG_SEP, false, false);
            if (under == null)
            {
                under = p.GetRemainingContent(true);
            }
            list.Add(under);
            bool first = true;
            while (!p.IsEOS(true))
            {
                string opt;
                if (first)
                {
                    opt = p.GetUpToLiteral(OPTION_SIG_SEP, false, true);
                    if (opt == null)
                    {
                        opt = p.GetRemainingContent(true);
                    }
                    first = false;
                }
                else
                {
                    opt = p.GetUpToLiteral(OPTION_SIG_SEP, false, true);
                    if (opt == null)
                    {
                        opt = p.GetRemainingContent(true);
                    }
                }
                list.Add(opt.Trim());
            }
            return (String[])list.ToArray(typeof(String));
        }

        /// <summary>
        /// Converts a legacy text signature into the NamedValues layout the restoring constructor
        /// expects: RecordType "T", an optional RecordId, UnderCnt and XML signatures for the
        /// children.
        /// </summary>
        public static NamedValues ParseLegacySignature(string nvsName, string signature)
        {
            NamedValues result = new NamedValues(nvsName);

            string rt = "T";
            long recId = 0;
            // An optional "(n)" prefix carries the total's record id; for "(42)..." recId becomes
            // 42 and parsing continues after the ")".
            if (signature.StartsWith("("))
            {
                int closingParen = signature.IndexOf(")");
                string recString = signature.Substring(1, closingParen - 1);
                signature = signature.Substring(closingParen + 1);

                recId = long.Parse(recString);
            }

            string[] splitSigs = splitSignature(signature);

            string[] sigs = null;
            if (splitSigs.Length > 0)
            {
                // The first part is always parsed as the underlier, and its RecordId links every
                // later option part to it.
                NamedValues underRecord = OSFuturesRecord.ParseLegacySignature("OSXFutures", splitSigs[0]);
                long underId = underRecord.GetInt64("RecordId");

                ArrayList allSigs = new ArrayList();
                allSigs.Add(underRecord.AsXml);
                for (int i = 1; i < splitSigs.Length; i++)
                {
                    NamedValues additional = null;
                    // Later parts that start with "U" are extra futures; all others are parsed as
                    // options on the first underlier.
                    if (splitSigs[i].StartsWith("U"))
                        additional = OSFuturesRecord.ParseLegacySignature("OSXFutures", splitSigs[i]);
                    else
                        additional = OSOptionRecord.ParseLegacySignature("OSXOption", splitSigs[i], underId);

                    allSigs.Add(additional.AsXml);
                }
                sigs = (String[])allSigs.ToArray(typeof(String));
            }
            else
            {
                sigs = new string[0];
            }

            result.Add("RecordType", rt);
            // RecordId is written only when the prefix supplied one; a zero id is left out.
            if (recId != 0)
                result.Add("RecordId", recId);
            // Only the first part is treated as an underlier, so UnderCnt is 1 whenever any
            // signature exists. Extra "U" parts therefore fall outside the underliers block.
            result["UnderCnt"] = sigs.Length > 0 ? 1 : 0;
            result["RecordSignatures"] = sigs;

            return result;
        }

        #endregion Legacy Rec

        #region Public Properties

        public override string RecordType
        {
            get
            {
                return "T";
            }
        }

        /// <summary>
        /// Each total property calls recalculateIfNeeded first, so a stale sum is rebuilt before it
        /// is returned.
        /// </summary>
        public int TotalQuantity
        {
            get
            {
                recalculateIfNeeded();
                return myTotalQty;
            }
        }

        public int TotalAbsQuantity
        {
            get
            {
                recalculateIfNeeded();
                return myTotalAbsQty;
            }
        }

        public TCurrency TotalChange_USD
        {
            get
            {
                recalculateIfNeeded();
                return myTotalChange_USD;
            }
        }

        #endregion Public Properties

        #region OSRecord list handling

        public int UnderCnt
        {
            get
            {
                return myUnderCnt;
            }
        }

        /// <summary>
        /// Counts the children plus one for the total row itself.
        /// </summary>
        public int RecordCnt
        {
            get
            {
                return myRecords.Count + 1;
            }
        }

        /// <summary>
        /// Only a future at index 0 is marked topmost, and a future counts as underlying only while
        /// its index is below myUnderCnt. A future past the block is therefore flagged false and
        /// shown as a plain row.
        /// </summary>
        private void updateIsUnderlyingFlag()
        {
            for (int i = 0; i < myRecords.Count; i++)
            {
                OSFuturesRecord rec = myRecords[i] as OSFuturesRecord;
                if (rec != null)
                {
                    // IMPORTANT: Always first in the totals block, followed by underlyings.
                    bool isTopMost = i == 0;
                    bool isUnderlying = i < myUnderCnt;
                    rec.IsTopmost = isTopMost;
                    rec.IsUnderlying = isUnderlying;
                }
            }
        }

        /// <summary>
        /// First underlying in this totals record.
        /// For grids - first underlying will be on top (right after header but before the Total line)
        /// Together with the first option this "pair" ("under-option" pair) gives the context for
        /// analytic dialog, ie. editing of the spread.
        /// </summary>
        public OSFuturesRecord FirstUnderlier
        {
            // The first underlier is index 0 only when the underliers block is non-empty;
            // otherwise it is null, even if a future sits further down.
            get
            {
                if (myUnderCnt > 0)
                {
                    return myRecords[0] as OSFuturesRecord;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// First option in this totals record.
        /// For grids - first option will be next to the first underlying
        /// Together with the first underlying this "pair" ("under-option" pair) gives the context for
        /// analytic dialog, ie. editing of the spread.
        /// </summary>
        public OSOptionRecord FirstOption
        {
            get
            {
                // Scans only past the underliers block and returns the first option found,
                // skipping empty rows and extra futures.
                for (int i = myUnderCnt; i < myRecords.Count; i++)
                {
                    if (myRecords[i] is OSOptionRecord)
                    {
                        return myRecords[i] as OSOptionRecord;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Prefers the first option and falls back to the first underlier; the formatting code uses
        /// this when an option's format is wanted but may be absent.
        /// </summary>
        public OSRecordBase FirstOptionOrUnderlier
        {
            get
            {
                OSOptionRecord firstOption = this.FirstOption;
                if (firstOption == null)
                {
                    return this.FirstUnderlier;
                }
                return firstOption;
            }
        }

        public OSFuturesRecord[] AllUnderliers
        {
            get
            {
                ArrayList result = new ArrayList();
                // Reads only the underliers block, so futures outside it are not returned.
                for (int i = 0; i < myUnderCnt; i++)
                {
                    if (myRecords[i] is OSFuturesRecord)
                    {
                        result.Add(myRecords[i]);
                    }
                }
                return (OSFuturesRecord[])result.ToArray(typeof(OSFuturesRecord));
            }
        }

        public OSOptionRecord[] AllOptions
        {
            get
            {
                ArrayList result = new ArrayList();
                foreach (IOSRecord rec in myRecords)
                {
                    if (rec is OSOptionRecord)
                    {
                        result.Add(rec);
                    }
                }
                return (OSOptionRecord[])result.ToArray(typeof(OSOptionRecord));
            }
        }

        /// <summary>
        /// Selects options whose UnderlierRecordId matches the first underlier's id, scanning the
        /// whole list; empty when there is no first underlier.
        /// </summary>
        public OSOptionRecord[] AllFirstUnderlierOptions
        {
            get
            {
                ArrayList result = new ArrayList();
                if (this.FirstUnderlier != null)
                {
                    foreach (IOSRecord rec in myRecords)
                    {
                        OSOptionRecord opt = rec as OSOptionRecord;
                        if (opt != null && opt.UnderlierRecordId == this.FirstUnderlier.RecordId)
                        {
                            result.Add(rec);
                        }
                    }
                }
                return (OSOptionRecord[])result.ToArray(typeof(OSOptionRecord));
            }
        }

        /// <summary>
        /// Returns the children in order with the total appended as the last element, matching
        /// RecordCnt.
        /// </summary>
        public IOSRecord[] AllRecords
        {
            get
            {
                IOSRecord[] res = new IOSRecord[myRecords.Count + 1];
                for (int i = 0; i < myRecords.Count; i++)
                {
                    res[i] = myRecords[i] as IOSRecord;
                }
                res[myRecords.Count] = this;
                return res;
            }
        }

        /// <summary>
        /// Totals borrow the first underlier's format definition and have none without one.
        /// </summary>
        public override FormatDefinition FormatDef
        {
            get
            {
                if (FirstUnderlier == null)
                {
                    return null;
                }
                return FirstUnderlier.FormatDef;
            }
        }

        #endregion OSRecord list handling

        #region Value managment

        /// <summary>
        /// Formats totals with the first underlier's settings, and returns an empty string when
        /// there is none. Undefined prices show as blank. The TotalPriceFormat option chooses
        /// decimal, underlier or first-option-or-underlier formatting. Greeks use the first
        /// option's format where one exists, and all other types go through the underlier
        /// instrument.
        /// </summary>
        protected override string FormatFieldValue(RecordField fld, object fldValue)
        {
            if (FirstUnderlier == null)
                return "";

            if (fld.FieldType == typeof(Price))
            {
                Price price = (Price)fldValue;

                if (price.IsUndefined())
                    return "";

                if (RecordSource.OSOptions.TotalPriceFormat.IsDecimal)
                    return FirstUnderlier.FormatDef.Format(price, ValueDisplayFormat.Decimal);

                else if (RecordSource.OSOptions.TotalPriceFormat.IsUnderlying)
                    return FirstUnderlier.FormatDef.Format(price, RecordSource.OSOptions.ValueDisplayFormat);

                else
                    return FirstOptionOrUnderlier.FormatDef.Format(price, RecordSource.OSOptions.ValueDisplayFormat);
            }
            else if (fld.FieldType == typeof(TGreek))
            {
                return FirstOptionOrUnderlier.FormatDef.Format((TGreek)fldValue, RecordSource.OSOptions.GreekDisplayFormat);
            }
            else // otherwise underlying record will do!
            {
                return FirstUnderlier.InnerInstrument.FormatFieldValue(fldValue);
            }
        }

        /// <summary>
        /// A total cannot be edited: no field is updatable, updates are refused and parsing yields
        /// null.
        /// </summary>
        public override bool IsUpdatableField(RecordField fld)
        {
            return false; // Bulk update is not supported yet
        }

        public override bool UpdateFieldValue(RecordField fld, object fldValue)
        {
            return false;
        }

        protected override object ParseFieldValue(RecordField fld, string strValue)
        {
            return null;
        }

        /// <summary>
        /// Totals are not folded into other sums; this override adds nothing to the sum passed in.
        /// </summary>
        public override void UpdateSum(bool ignoreQuantity, Price futuresPrice, Date valuationDate, TVolatility vol, TVolatility volChg, ref OSYValue sum)
        {
            // DO NOTHING -> VALUE AGGREGATION IS NOT ALLOWED!
        }

        public override string ReadFormattedFieldValue(RecordField fld, bool useSnapshotData)
        {
            // The symbol column always shows the literal "Total".
            if (fld == StandardRecordFields.SYMBOL)
            {
                return "Total";
            }

            // Quantity is shown as "net {absolute}". For example, options of 5 and -3 plus a
            // future of 2 give "4 {10}". An absolute total of zero shows blank instead of "0 {0}".
            if (fld == OSFields.Qty)
            {
                if (!useSnapshotData)
                {
                    if (TotalAbsQuantity != 0)
                    {
                        return TotalQuantity.ToString() + " {" + TotalAbsQuantity.ToString() + "}";
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    if (mySShotTotalAbsQty != 0)
                    {
                        return mySShotTotalQty.ToString() + " {" + mySShotTotalAbsQty.ToString() + "}";
                    }
                    else
                    {
                        return "";
                    }
                }
            }

            if (fld == OSFields.USD_Change)
            {
                // USD change reads either the live total, which may trigger recalculation, or the
                // snapshot copy, and both go through FormatFieldValue.
                TCurrency val = (!useSnapshotData) ? TotalChange_USD : mySShotTotalChange_USD;
                return FormatFieldValue(fld, val);
            }

            return base.ReadFormattedFieldValue(fld, useSnapshotData);
        }

        #endregion Value managment

        #region Snapshot part

        /// <summary>
        /// Reading the properties rather than the fields forces a pending recalculation, so the
        /// snapshot holds up-to-date totals.
        /// </summary>
        public override void CreateSnapshot()
        {
            mySShotTotalQty = TotalQuantity;
            mySShotTotalAbsQty = TotalAbsQuantity;
            mySShotTotalChange_USD = TotalChange_USD;
            base.CreateSnapshot();
        }

        /// <summary>
        /// Resets the snapshot fields to the same empty values clearValues uses for the live
        /// totals.
        /// </summary>
        public override void DropSnapshot()
        {
            mySShotTotalQty = 0;
            mySShotTotalAbsQty = 0;
            mySShotTotalChange_USD = TCurrency.UNDEFINED;
            base.DropSnapshot();
        }

        #endregion Snapshot part

        #region Choosing records from list

        /// <summary>
        /// Linear searches over the children only; the total's own id or symbol is never matched
        /// here.
        /// </summary>
        private IOSRecord GetRecordById(long recordId)
        {
            foreach (IOSRecord rec in myRecords)
            {
                if (rec.RecordId == recordId)
                {
                    return rec;
                }
            }
            return null;
        }

        private IOSRecord GetRecordBySymbol(string symbol)
        {
            foreach (IOSRecord rec in myRecords)
            {
                if (rec.Symbol == symbol)
                {
                    return rec;
                }
            }
            return null;
        }

        /// <summary>
        /// Underlier lookups scan only the first myUnderCnt entries, so a future outside the block
        /// is not found by them.
        /// </summary>
        private OSFuturesRecord GetUnderlyingById(long recordId)
        {
            for (int i = 0; i < myUnderCnt; i++)
            {
                OSFuturesRecord rec = myRecords[i] as OSFuturesRecord;
                if (rec != null && rec.RecordId == recordId)
                {
                    return rec;
                }
            }
            return null;
        }

        private OSFuturesRecord GetUnderlyingBySymbol(string symbol)
        {
            for (int i = 0; i < myUnderCnt; i++)
            {
                OSFuturesRecord rec = myRecords[i] as OSFuturesRecord;
                if (rec != null && rec.Symbol == symbol)
                {
                    return rec;
                }
            }
            return null;
        }

        #endregion Choosing records from list

        #region Recalculation

        /// <summary>
        /// Marks the aggregated values stale; the actual sums are rebuilt later by recalculate when
        /// a total is read.
        /// </summary>
        private void invalidateResult(bool fireEvent)
        {
            invalidateOSValues();
            if (fireEvent)
            {
                // This actually fires the 'recalculate' method due to lazy invalidation +
                // effects of recalculateIfNeeded.
                fireDataChanged();
            }
        }

        /// <summary>
        /// Resets all sums before a rebuild. TotalChange_USD starts as UNDEFINED rather than zero,
        /// so with no active children it stays undefined.
        /// </summary>
        private void clearValues()
        {
            OSValues.Clear();
            myTotalQty = 0;
            myTotalAbsQty = 0;
            myTotalChange_USD = TCurrency.UNDEFINED;
        }

        /// <summary>
        /// Rebuilds every sum from active, non-null children. Options contribute prices, values and
        /// greeks with their signed PositionQuantity as the multiplier. Single and total profit use
        /// the absolute quantity, and USD total profit is added once per record. Futures contribute
        /// only delta, profit, quantity and USD change. Empty rows add nothing.
        /// </summary>
        protected override void recalculate()
        {
			clearValues();
			foreach (IOSRecord r in myRecords)
			{
				if (r != null && r.IsActive)
				{
					if (r is OSOptionRecord)
					{
						OSOptionRecord rec = r as OSOptionRecord;

						add(ref OSValues.vPrice, rec.PositionPrice, rec.PositionQuantity);
						add(ref OSValues.vValue, rec.TheoreticalPrice, rec.PositionQuantity);
						add(ref OSValues.vSinglePL, rec.SingleProfit, Math.Abs(rec.PositionQuantity));
						add(ref OSValues.vTotalPL, rec.SingleProfit, Math.Abs(rec.PositionQuantity));
						add(ref OSValues.vDelta, rec.Delta, rec.PositionQuantity);
						add(ref OSValues.vGamma, rec.Gamma, rec.PositionQuantity);
						// Theta and vega are accumulated through a local copy that is written back
						// after each add.
						TGreek theta = OSValues.vTheta;
						add(ref theta, rec.Theta, rec.PositionQuantity);
						OSValues.vTheta = theta;
						TGreek vega = OSValues.vVega;
						add(ref vega, rec.Vega, rec.PositionQuantity);
						OSValues.vVega = vega;
						OSValues.vUSD_Price = add(OSValues.vUSD_Price, rec.USD_PositionPrice, rec.PositionQuantity);
						OSValues.vUSD_Value = add(OSValues.vUSD_Value, rec.USD_TheoreticalPrice, rec.PositionQuantity);
						OSValues.vUSD_SinglePL = add(OSValues.vUSD_SinglePL, rec.USD_TotalProfit, 1);
						OSValues.vUSD_TotalPL = add(OSValues.vUSD_TotalPL, rec.USD_TotalProfit, 1);
						OSValues.vUSD_Theta = add(OSValues.vUSD_Theta, rec.USD_Theta, rec.PositionQuantity);
						OSValues.vUSD_Vega = add(OSValues.vUSD_Vega, rec.USD_Vega, rec.PositionQuantity);
						OSValues.vUSD_Delta = add(OSValues.vUSD_Delta, rec.USD_Delta, rec.PositionQuantity);
						// Net and absolute quantities are summed over options and futures alike.
						// For example, -3 and 5 give a net of 2 and an absolute of 8.
						myTotalQty += rec.PositionQuantity;
						myTotalAbsQty += Math.Abs(rec.PositionQuantity);
						myTotalChange_USD = add(myTotalChange_USD, rec.USD_Change, rec.PositionQuantity);
					}
					else if (r is OSFuturesRecord)
					{
						OSFuturesRecord rec = r as OSFuturesRecord;

						add(ref OSValues.vDelta, rec.Delta, rec.PositionQuantity);
						add(ref OSValues.vSinglePL, rec.SingleProfit, Math.Abs(rec.PositionQuantity));
						add(ref OSValues.vTotalPL, rec.SingleProfit, Math.Abs(rec.PositionQuantity));
						OSValues.vUSD_SinglePL = add(OSValues.vUSD_SinglePL, rec.USD_TotalProfit, 1);
						OSValues.vUSD_TotalPL = add(OSValues.vUSD_TotalPL, rec.USD_TotalProfit, 1);
						myTotalQty += rec.PositionQuantity;
						myTotalAbsQty += Math.Abs(rec.PositionQuantity);
						myTotalChange_USD = add(myTotalChange_USD, rec.USD_Change, rec.PositionQuantity);
					}
				}
			}

			// Theta and vega are rebuilt from their summed double values with the constructor flag
			// set to true once the loop ends.
			OSValues.vTheta = new TGreek(OSValues.vTheta.DoubleValue, true);
			OSValues.vVega = new TGreek(OSValues.vVega.DoubleValue, true);
        }

        #endregion Recalculation

        #region Event handlers
        /// <summary>
        /// Any child data change invalidates the totals and raises this record's own data-changed
        /// event.
        /// </summary>
        private void OnRecord_DataChanged(IOSRecord source)
        {
            invalidateResult(true);
        }

        /// <summary>
        /// A quantity change invalidates silently and forwards only a position-quantity event.
        /// </summary>
        private void OnRecord_PositionQuantityChanged()
        {
            invalidateResult(false);
            firePositionQuantityChanged();
        }

        protected override void OnOSOptionsChanged(OSInstrumentSource source)
        {
            invalidateResult(true);
        }

        #endregion

        #region Modifying records list

        /// <summary>
        /// Subscribes to the child before inserting it, and hands new options the total-level
        /// valuation date when one is set. The record is inserted at the given list index, and
        /// every insert fires a data change.
        /// </summary>
        private void insertRecordAt(int index, IOSRecord record)
        {
            record.DataChanged += new OSRecordEventHandler(OnRecord_DataChanged);
            if (record is OSRecordBase)
            {
                (record as OSRecordBase).PositionQuantityChanged += new VoidFunction(OnRecord_PositionQuantityChanged);
                if (IsUserValuationDate && record is OSOptionRecord)
                {
                    (record as OSOptionRecord).UserValuationDate = myUserValuationDate;
                }
            }
            myRecords.Insert(index, record);

            invalidateResult(true);
        }

        private void addRecord(IOSRecord record)
        {
            insertRecordAt(myRecords.Count, record);
        }

        /// <summary>
        /// Out-of-range indices return false, including the -1 RecordIndexOf gives for unknown
        /// records and the Count it gives for the total itself. Unsubscribing with newly created
        /// delegates works because C# delegates compare equal by target and method.
        /// </summary>
        private bool removeRecordAt(int index, bool shouldDispose)
        {
            if (index < 0 || index >= myRecords.Count)
            {
                return false;
            }

            IOSRecord rec = myRecords[index] as IOSRecord;
            if (rec == null)
            {
                return false;
            }

            rec.DataChanged -= new OSRecordEventHandler(OnRecord_DataChanged);
            if (rec is OSRecordBase)
            {
                (rec as OSRecordBase).PositionQuantityChanged -= new VoidFunction(OnRecord_PositionQuantityChanged);
            }
            myRecords.RemoveAt(index);
            // Only disposes the child when asked, since a caller may move a record rather than
            // drop it.
            if (shouldDispose)
            {
                rec.Dispose();
            }

            invalidateResult(true);

            return true;
        }

        private bool removeRecord(IOSRecord record, bool shouldDispose)
        {
            return removeRecordAt(RecordIndexOf(record), shouldDispose);
        }

        #endregion Modifying records list

        #region Record methods

        /// <summary>
        /// Used to persist order of records, so whenever data recovers, the order can be put in place
        /// Number of records depends on what's in the folder.
        /// </summary>
        /// <returns>Array of record ids (length of this array is the same as length of folder list)</returns>
        public long[] GetRecordOrder()
        {
            // Persists the display order as child ids followed by the total's own id;
            // IsRecordOrder compares against this same layout.
            long[] orderList = new long[myRecords.Count + 1];
            for (int i = 0; i < myRecords.Count; i++)
            {
                orderList[i] = (myRecords[i] as IOSRecord).RecordId;
            }
            orderList[myRecords.Count] = RecordId;
            return orderList;
        }

        /// <summary>
        /// Factory method sets order of records in totals folder, set here is the order that matches the latest folder status - ie.
        /// if this status was persisted before, we want to restore it to the "order as was" (estetics, so user feels comfortable).
        /// </summary>
        /// <param name="recordIds">Record ids to be ordered according to.</param>
        public void SetRecordOrder(long[] recordIds)
        {
            ArrayList underlyings = new ArrayList();
            ArrayList allElse = new ArrayList();
            // Ids that match the total or no current child are skipped. Any child whose id is
            // absent from recordIds is no longer held after the list is rebuilt. Underliers are
            // moved in front of everything else, each group keeping the caller's order.
            foreach (long recId in recordIds)
            {
                if (recId == this.RecordId)
                    continue;

                IOSRecord rec = GetRecordById(recId);
                if (rec != null)
                {
                    // IsUnderlying is evaluated against the positions from before this reorder,
                    // which is why the list is cleared only after classification.
                    if (IsUnderlying(rec))
                        underlyings.Add(rec);
                    else
                        allElse.Add(rec);
                }
            }

            myRecords.Clear();
            myRecords.AddRange(underlyings);
            myRecords.AddRange(allElse);
            updateIsUnderlyingFlag();
        }

        /// <summary>
        /// Applies the same filtering and grouping as SetRecordOrder but only returns the resulting
        /// ids, ending with the total's own id, without touching the list.
        /// </summary>
        public long[] NormalizeRecordOrder(long[] recordIds)
        {
            ArrayList underlyings = new ArrayList();
            ArrayList allElse = new ArrayList();
            foreach (long recId in recordIds)
            {
                if (recId == this.RecordId)
                    continue;

                IOSRecord rec = GetRecordById(recId);
                if (rec != null)
                {
                    if (IsUnderlying(rec))
                        underlyings.Add(recId);
                    else
                        allElse.Add(recId);
                }
            }

            ArrayList result = new ArrayList();
            result.AddRange(underlyings);
            result.AddRange(allElse);
            result.Add(RecordId);
            return (long[])result.ToArray(typeof(long));
        }

        /// <summary>
        /// With given array of record ids, method checks whether record in folder are ordered that way.
        /// Useful for situation when folder has default order set with the <code>SetRecordOrder</code> method, and then
        /// new record is added. Since new record will not be known to caller, underlying will be positioned wrongly - so it
        /// should be checked with this method, and reset with <code>SetRecordOrder</code> if needed.
        /// </summary>
        /// <param name="recordIds">Record ids</param>
        /// <returns>True if sent record ids are equals to get result</returns>
        public bool IsRecordOrder(long[] recordIds)
        {
            // Compares element by element against GetRecordOrder, so the total's id must be last
            // in recordIds for a match.
            long[] currentList = GetRecordOrder();
            if (currentList.Length != recordIds.Length)
                return false;

            for (int i = 0; i < currentList.Length; i++)
            {
                if (currentList[i] != recordIds[i]) return false;
            }
            return true;
        }

        internal int RecordIndexOf(IOSRecord record)
        {
            return RecordIndexOf(record.RecordId);
        }

        /// <summary>
        /// Returns myRecords.Count for the total's own id, matching its last position in
        /// AllRecords, and -1 when nothing matches.
        /// </summary>
        internal int RecordIndexOf(long recordId)
        {
            if (recordId == this.RecordId)
                return myRecords.Count;

            for (int i = 0; i < myRecords.Count; i++)
            {
                if ((myRecords[i] as IOSRecord).RecordId == recordId)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Reuses an underlier with the same symbol. Otherwise a new future is appended at the end
        /// of the underliers block, and the block count grows by one.
        /// </summary>
        internal OSFuturesRecord GetOrCreateUnderlying(string underSymbol)
        {
            OSFuturesRecord fut = GetUnderlyingBySymbol(underSymbol);

            if (fut == null)
            {
                fut = new OSFuturesRecord(RecordSource, underSymbol, myValueLinkStringCreator);
                insertRecordAt(myUnderCnt, fut);
                myUnderCnt++;
                fut.IsUnderlying = true;
            }
            return fut;
        }

        private bool HasUnderlying(string futSymbol)
        {
            OSFuturesRecord fut = GetUnderlyingBySymbol(futSymbol);
            return fut != null;
        }

        /// <summary>
        /// Decides whether a new future joins the underliers block by comparing its uppercased,
        /// trimmed prefix with the first underlier's symbol. The prefix is cut at the first space
        /// or dash after position 0, so "abc-1" becomes "ABC".
        /// </summary>
        internal OSFuturesRecord InsertFuturesAt(int index, string symbol)
        {
            OSFuturesRecord fut = new OSFuturesRecord(RecordSource, symbol, myValueLinkStringCreator);

            int insertPos;
            string strippedUnderSym = symbol.ToUpperInvariant().Trim();
            int stripPos = strippedUnderSym.IndexOfAny(new char[] { ' ', '-' });
            if (stripPos > 0)
            {
                strippedUnderSym = strippedUnderSym.Substring(0, stripPos);
            }
            // A duplicate underlier symbol, or a prefix that differs from the first underlier,
            // makes the future a plain row placed at or after the block. For example, with
            // myUnderCnt 2 and index 1 the insert position becomes 2.
            if (HasUnderlying(symbol) || !FirstUnderlier.Symbol.StartsWith(strippedUnderSym))
            {
                insertPos = index < myUnderCnt ? myUnderCnt : index;
            }
            else
            {
                // A matching prefix joins the block: the index is clamped to [0, myUnderCnt], so
                // with myUnderCnt 2 and index 5 it becomes 2, and then the count grows.
                insertPos = index < 0 ? 0 : index;
                insertPos = insertPos > myUnderCnt ? myUnderCnt : insertPos;
                myUnderCnt++;
                fut.IsUnderlying = true;
            }

            insertRecordAt(insertPos, fut);

            return fut;
        }

        internal OSOptionRecord InsertOptionAt(int index, string underSymbol, string optionSymbol)
        {
            int oldUnderCnt = myUnderCnt;
            OSFuturesRecord under = GetOrCreateUnderlying(underSymbol);

            // Detects whether GetOrCreateUnderlying just inserted a row, because that insert
            // shifted every later row down by one.
            bool underlyingJustCreated = oldUnderCnt < myUnderCnt;

            int insertPos = index;
            if (underlyingJustCreated)
            {
                // For example, with one underlier and index 1, creating a second underlier makes
                // myUnderCnt 2. The index moves to 2, and the clamp below keeps it at 2, after
                // both underliers.
                insertPos = insertPos + 1; // because after creating underlying (previously, note, not there), the whole block down the record is offset by one!
            }
            if (insertPos < myUnderCnt)
            {
                insertPos = myUnderCnt; // options always after underlyings!
            }

            OSOptionRecord opt = new OSOptionRecord(RecordSource, under, optionSymbol, myValueLinkStringCreator);

            insertRecordAt(insertPos, opt);
            return opt;
        }

        /// <summary>
        /// Appends a copy built from the source's clone values. Futures are appended at the end of
        /// the list and do not join the underliers block. Options are attached to an underlier
        /// found or created by the source's UnderlierSymbol. Other record types yield null.
        /// </summary>
        internal OSRecordBase AddRecordBasedOn(OSRecordBase basedOn)
        {
            if (basedOn is OSFuturesRecord)
            {
                OSFuturesRecord newFut = new OSFuturesRecord(
                    this.RecordSource,
                    basedOn.GetValuesForClone(), myValueLinkStringCreator);
                addRecord(newFut);
                return newFut;
            }
            else if (basedOn is OSOptionRecord)
            {
                OSFuturesRecord under = GetOrCreateUnderlying((basedOn as OSOptionRecord).UnderlierSymbol);
                OSOptionRecord opt = new OSOptionRecord(
                    this.RecordSource,
                    under,
                    basedOn.GetValuesForClone(), myValueLinkStringCreator);

                addRecord(opt);
                return opt;
            }
            return null;
        }

        /// <summary>
        /// Empty rows are never placed inside the underliers block; smaller indices are moved to
        /// myUnderCnt.
        /// </summary>
        internal OSEmptyRecord InsertEmptyAt(int index)
        {
            OSEmptyRecord empt = new OSEmptyRecord(this.RecordSource);

            int insertPos = index;
            if (insertPos < myUnderCnt)
            {
                insertPos = myUnderCnt;
            }

            insertRecordAt(insertPos, empt);
            return empt;
        }

        internal IOSRecord CloneRecord(IOSRecord toClone)
        {
            int idx = RecordIndexOf(toClone);
            return CloneRecordAt(idx);
        }

        /// <summary>
        /// A cloned future goes right after the underliers block without being counted in it;
        /// cloned options and empty rows go right after their source. An index outside the list
        /// makes ArrayList throw ArgumentOutOfRangeException.
        /// </summary>
        internal IOSRecord CloneRecordAt(int index)
        {
            IOSRecord srcRec = myRecords[index] as IOSRecord;
            IOSRecord newRec = null;
            int newRecPos = -1;

            if (srcRec is OSFuturesRecord)
            {
                newRec = (srcRec as OSFuturesRecord).Clone();
                newRecPos = myUnderCnt;
            }
            else if (srcRec is OSOptionRecord)
            {
                newRec = (srcRec as OSOptionRecord).Clone();
                newRecPos = index + 1;
            }
            else if (srcRec is OSEmptyRecord)
            {
                newRec = new OSEmptyRecord(this.RecordSource);
                newRecPos = index + 1;
            }
            else
            {
                return null;
            }

            insertRecordAt(newRecPos, newRec);
            return newRec;
        }

        /// <summary>
        /// Finds options linked by UnderlierRecordId, looking only past the underliers block.
        /// </summary>
        internal OSOptionRecord[] DependantOptions(OSFuturesRecord under)
        {
            ArrayList deps = new ArrayList();
            for (int i = myUnderCnt; i < myRecords.Count; i++)
            {
                OSOptionRecord opt = myRecords[i] as OSOptionRecord;
                if (opt != null)
                {
                    if (opt.UnderlierRecordId == under.RecordId)
                    {
                        deps.Add(opt);
                    }
                }
            }
            return (OSOptionRecord[])deps.ToArray(typeof(OSOptionRecord));
        }

        internal int DependantOptionsCount(OSFuturesRecord under)
        {
            return this.DependantOptions(under).Length;
        }

        /// <summary>
        /// When deleting underlier (future) delete all dependant options also.
        /// </summary>
        /// <param name="under">Underlying record</param>
        /// <returns>Number of deleted records</returns>
        internal int DeleteDependantOptions(OSFuturesRecord under)
        {
            // Collects the dependants into an array first, so removing them does not disturb the
            // scan; each one is disposed.
            OSOptionRecord[] toDelete = DependantOptions(under);
            foreach (OSOptionRecord opt in toDelete)
            {
                removeRecord(opt, true);
            }
            return toDelete.Length;
        }

        /// <summary>
        /// True only for a future whose current index lies inside the underliers block.
        /// </summary>
        internal bool IsUnderlying(IOSRecord rec)
        {
            OSFuturesRecord fut = rec as OSFuturesRecord;
            if (fut == null)
            {
                return false;
            }
            int recPos = this.RecordIndexOf(fut.RecordId);
            if (recPos < 0 || recPos >= myUnderCnt)
            {
                return false;
            }
            return true;
        }

        internal bool DeleteUnderlying(OSFuturesRecord toDelete)
        {
            // Checked before removal, because once removed the record's index is -1 and the block
            // count could no longer be kept in step.
            bool isUnder = IsUnderlying(toDelete);
            if (isUnder)
            {
                // Dependant options go first, so no option is left pointing at a removed
                // underlier; the count drops only for block members.
                DeleteDependantOptions(toDelete);
            }

            removeRecord(toDelete, true);

            if (isUnder)
            {
                myUnderCnt--;
            }
            return true;
        }

        internal bool DeleteRecord(IOSRecord toDelete)
        {
            if (toDelete is OSFuturesRecord)
            {
                return DeleteUnderlying(toDelete as OSFuturesRecord);
            }

            return removeRecord(toDelete, true);
        }

        /// <summary>
        /// Finds whether all positioned records share one underlier symbol. commonUnder is taken as
        /// a starting value and set to the first symbol found. For example, options on X and X give
        /// true with "X", while X then Y gives false with commonUnder left as "X". Empty rows are
        /// skipped.
        /// </summary>
        internal bool CheckCommonUnder(ref string commonUnder)
        {
            foreach (OSRecordBase rec in myRecords)
            {
                if (rec.PositionQuantity == 0)
                {
                    // IMPORTANT: if segregated underlier positions are active, out-of-spread underliers
                    // have zero position qty and shouldn't be considered in the 'common' under context
                    continue;
                }
                string under = null;
                if (rec is OSOptionRecord)
                {
                    under = (rec as OSOptionRecord).UnderlierSymbol;
                }
                else if (rec is OSFuturesRecord)
                {
                    under = (rec as OSFuturesRecord).Symbol;
                }

                if (under == null)
                {
                    continue;
                }

                if (commonUnder == null)
                {
                    commonUnder = under;
                    continue;
                }

                if (commonUnder != under)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion Record methods

        #region UserValuationDate
        /// <summary>
        /// Flag for total record level user valuation date.
        /// </summary>
        public bool IsUserValuationDate
        {
            // A user valuation date is considered set whenever the stored date is defined; the
            // undefined date means none.
            get { return Value.IsDefined(myUserValuationDate); }
        }

        /// <summary>
        /// The actual value for total record level user valuation date.
        /// </summary>
        public Date UserValuationDate
        {
            get
            {
                return myUserValuationDate;
            }
            // Setting the same date again does nothing; a new date is pushed to every current
            // option, and insertRecordAt gives it to options added later.
            set
            {
                if (myUserValuationDate == value)
                {
                    return;
                }
                myUserValuationDate = value;
                propagateValuationDate(myUserValuationDate);
            }
        }

        /// <summary>
        /// Will propagate the new/changed user valuation date to the "dependant" options.
        /// </summary>
        /// <param name="valuationDate">User valuation date - might be undefined (<code>Value.UndefinedDate</code>).</param>
        private void propagateValuationDate(Date valuationDate)
        {
            foreach (IOSRecord rec in myRecords)
            {
                OSOptionRecord opt = rec as OSOptionRecord;
                if (opt != null)
                {
                    opt.UserValuationDate = valuationDate;
                }
            }
        }
        #endregion UserValuationDate


        /// <summary>
        /// Holds the total-level user valuation date; Value.UndefinedDate means none is set.
        /// </summary>
        Date myUserValuationDate = Value.UndefinedDate;

        /// <summary>
        /// Stores a record's UDF values under its decoded symbol and creates the map on first use.
        /// Records without a symbol or without values leave the map unchanged.
        /// </summary>
        private void addUdfValuesItem(OSRecordBase rec)
        {
            if (rec.Symbol != null)
            {
                string symbol = SymbolNameEncoder.Decode(rec.Symbol);

                NamedValues recUdfValues = rec.GetUdfValues();
                if (recUdfValues != null)
                {
                    if (myUdfValuesMap == null)
                    {
                        myUdfValuesMap = new Hashtable();
                    }
                    myUdfValuesMap[symbol] = recUdfValues;
                }
            }
        }

        /// <summary>
        /// Drops a symbol's entry and resets the map to null once it is empty, keeping the rule
        /// that the map is null when no record has values.
        /// </summary>
        private void removeUdfValuesItem(OSRecordBase rec)
        {
            if (myUdfValuesMap != null)
            {
                if (rec.Symbol != null)
                {
                    string symbol = SymbolNameEncoder.Decode(rec.Symbol);
                    myUdfValuesMap.Remove(symbol);
                    if (myUdfValuesMap.Count == 0)
                    {
                        myUdfValuesMap = null;
                    }
                }
            }
        }

        private void updateUdfValuesMap()
        {
            // Walks backwards, so when two records decode to the same symbol, the earlier record's
            // values are written last and win.
            for (int i = myRecords.Count - 1; i >= 0; i--)
            {
                OSRecordBase rec = myRecords[i] as OSRecordBase;

                addUdfValuesItem(rec);
            }
        }

        /// <summary>
        /// Copies into this total the records of another total that are missing here, judged by
        /// decoded symbol. missingSyms acts as a multiset: each matching symbol consumes one
        /// occurrence. A symbol that appears twice there but once here therefore copies its second
        /// record, when its quantity is non-zero.
        /// </summary>
        public void CloneNonZeroQtyRecordsFrom(OSTotalRecord other)
        {
            System.Collections.Specialized.StringCollection missingSyms = new System.Collections.Specialized.StringCollection();

            // Generate list of missing symbols
            foreach (OSRecordBase rec in myRecords)
            {
                if (rec.Symbol != null)
                {
                    string symbol = SymbolNameEncoder.Decode(rec.Symbol);
                    missingSyms.Add(symbol);
                }
            }

            foreach (OSRecordBase otherRec in other.myRecords)
            {
                if (otherRec.Symbol != null)
                {
                    string symbol = SymbolNameEncoder.Decode(otherRec.Symbol);
                    if (missingSyms.Contains(symbol))
                    {
                        missingSyms.Remove(symbol);
                    }
                    else
                    {
                        // there is such a record in the "other" total, but is missing here...
                        if (otherRec.PositionQuantity != 0)
                        {
                            this.AddRecordBasedOn(otherRec);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes options with zero quantity, then zero-quantity underliers that have no remaining
        /// dependants. Running the option pass first lets an underlier freed by it be dropped in
        /// the same call. Both loops iterate arrays built before any deletion.
        /// </summary>
        public void DropNonZeroQtyRecords()
        {
            foreach (OSOptionRecord opt in this.AllOptions)
            {
                if (opt.PositionQuantity == 0)
                {
                    this.DeleteRecord(opt);
                }
            }

            foreach (OSFuturesRecord fut in this.AllUnderliers)
            {
                if (fut.PositionQuantity == 0)
                {
                    int depCnt = this.DependantOptionsCount(fut);
                    if (depCnt == 0)
                    {
                        this.DeleteRecord(fut);
                    }
                }
            }
        }
    }
}
