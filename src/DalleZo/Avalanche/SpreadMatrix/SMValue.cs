/*
 * Models one cell of a spread matrix and the grid that holds those cells. An SMValue is empty (no
 * first operand), a quoted spread (one operand whose own fields are shown) or a calculated spread
 * (two operands whose fields are subtracted, or whose later time is taken), and optional fut1/fut2
 * operands feed only the settle fields. Each SMValue listens for its operands' content changes,
 * passes DblLast to a FlashItem, and re-raises value, flashing and status events with itself as
 * the source. SMValueMatrixData builds one operand per source and destination future of a
 * SpreadChain and fills a source-by-destination grid of SMValues in either mode. It funnels all
 * three kinds of cell event into its single EvValueChanged, and on Dispose it unhooks and disposes
 * every cell before disposing the operand arrays.
 */
using System;
using System.Collections.Generic;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.SpreadMatrixUtil;

using DalleZo.Avalanche.Utility;

using DalleZo.Utility;


namespace DalleZo.Avalanche.SpreadMatrix {
    //  delegates

    //  SMValue
    class SMValue 
        : 
        IDisposable,
        StatusSource
    {
        //  inner data
        private bool myDisposeOperands;
        /// <summary>
        /// Supplies the IsSettleInverted and IsCalcInverted flags. dblDiff(fld) and dblDiffSettle
        /// read the flag as an argument before any empty or spread check, so DblLast, DblChange and
        /// the settle values dereference this record even for spread cells.
        /// </summary>
        private SMSpreadInfoRecord myInfoRecord;
        /// <summary>
        /// op1/op2 are the legs of the value: op1 alone means a quoted spread, both mean a
        /// calculated difference, and no op1 means empty. fut1/fut2 are read only by the settle
        /// accessors, are not part of the composite status and are never disposed here.
        /// </summary>
        private SMOperand myOp1,
                          myOp2,
                          myFut1,
                          myFut2;
        /// <summary>
        /// Aggregates the status of op1 and op2 only. Its change event is relayed as this object's
        /// StatusChangedEvent, and StatusCode and StatusDescription read straight from it.
        /// </summary>
        private CompositeStatus  myCompositeStatus;
        /// <summary>
        /// Receives DblLast on every content change, and its FlashingEvent is relayed as this
        /// object's FlashingEvent.
        /// </summary>
        private FlashItem myFlashItem;

        #region constructors

        /// <summary>
        /// Core constructor, used directly for calculated cells whose operands are shared with
        /// other cells, so myDisposeOperands stays false and Dispose only unsubscribes. Null
        /// operands are skipped everywhere, which is how the spread and parameterless constructors
        /// reuse this path with op2 or both missing.
        /// </summary>
        internal SMValue(SMSpreadInfoRecord infoRec, SMOperand op1, SMOperand op2) {
            myInfoRecord = infoRec;
            myDisposeOperands = false;
            myOp1 = op1;
            myOp2 = op2;
            myCompositeStatus = new CompositeStatus();
            if (myOp1 != null) {
                myCompositeStatus.Add(myOp1);
            }
            if (myOp2 != null) {
                myCompositeStatus.Add(myOp2);
            }
            myCompositeStatus.StatusChangedEvent += myCompositeStatus_StatusChangedEvent;
            if (myOp1 != null) {
                myOp1.ContentChangedEvent += myOp1_ContentChangedEvent;
            }
            if (myOp2 != null) {
                myOp2.ContentChangedEvent += myOp2_ContentChangedEvent;
            }
            // Each cell gets its own FlashItem, which OnValueChanged feeds with the LAST
            // difference.
            myFlashItem = new FlashItem();
            myFlashItem.FlashingEvent += myFlashItem_FlashingEvent;
            // The four-argument constructor runs this body first and then assigns these only for
            // non-null arguments, so a missing fut stays null here.
            myFut1 = null;
            myFut2 = null;
        }
        /// <summary>
        /// Quoted-spread constructor: the single operand is created for this cell alone, so the
        /// value takes ownership and Dispose also disposes it.
        /// </summary>
        internal SMValue(SMSpreadInfoRecord infoRec, SMOperand opSpread)
            : 
            this(infoRec, opSpread, null)
        {
            // Runs after the chained body has set the flag to false, so ownership ends up true.
            myDisposeOperands = true;
        }
        /// <summary>
        /// Quoted spread with settle sources. It chains through the ownership-taking constructor,
        /// so opSpread is disposed with this value while fut1 and fut2 are only subscribed and
        /// later unsubscribed. A content change on either fut also triggers OnValueChanged.
        /// </summary>
        internal SMValue(SMSpreadInfoRecord infoRec, SMOperand opSpread, SMOperand fut1, SMOperand fut2) 
            : 
            this(infoRec, opSpread)
        {
            if (fut1 != null) {
                myFut1 = fut1;
                myFut1.ContentChangedEvent += myFut1_ContentChangedEvent;
            }
            if (fut2 != null) {
                myFut2 = fut2;
                myFut2.ContentChangedEvent += myFut2_ContentChangedEvent;
            }
        }
        /// <summary>
        /// Builds an empty value with no info record and no operands; ownership is left false.
        /// </summary>
        private SMValue()
            : this(null, null, null) {
            myDisposeOperands = false;
        }

        #endregion constructors

        #region IDisposable

        /// <summary>
        /// Tears down in reverse of construction: first the flash item, then the composite status
        /// with its operands removed, then each operand's change handler. Operands are disposed
        /// only when owned (the quoted-spread constructors), and fut operands never are. Every
        /// field is nulled, so a second call finds nothing left to release.
        /// </summary>
        public void Dispose() {
            if (myFlashItem != null) {
                myFlashItem.Dispose();
                myFlashItem = null;
            }
            if (myCompositeStatus != null) {
                myCompositeStatus.StatusChangedEvent -= myCompositeStatus_StatusChangedEvent;
                if (myOp1 != null) {
                    myCompositeStatus.Remove(myOp1);
                }
                if (myOp2 != null) {
                    myCompositeStatus.Remove(myOp2);
                }
                myCompositeStatus = null;
            }
            if (myOp1 != null) {
                myOp1.ContentChangedEvent -= myOp1_ContentChangedEvent;
                if (myDisposeOperands) {
                    myOp1.Dispose();
                }
                myOp1 = null;
            }
            if (myOp2 != null) {
                myOp2.ContentChangedEvent -= myOp2_ContentChangedEvent;
                if (myDisposeOperands) {
                    myOp2.Dispose();
                }
                myOp2 = null;
            }
            if (myFut1 != null) {
                myFut1.ContentChangedEvent -= myFut1_ContentChangedEvent;
                myFut1 = null;
            }
            if (myFut2 != null) {
                myFut2.ContentChangedEvent -= myFut2_ContentChangedEvent;
                myFut2 = null;
            }
        }

        #endregion IDisposable

        #region properties

        /// <summary>
        /// Emptiness is decided by op1 alone; the grid in this file never builds a cell with op2
        /// but no op1.
        /// </summary>
        public bool IsEmpty {
            get {
                return (myOp1 == null);
            }
        }

        /// <summary>
        /// Calculated and spread are mutually exclusive, and both are false for an empty cell.
        /// </summary>
        public bool IsCalculated {
            get {
                return (myOp1 != null) && (myOp2 != null);
            }
        }

        public bool IsSpread {
            get {
                return (myOp1 != null) && (myOp2 == null);
            }
        }
        /// <summary>
        /// Compares only when both legs exist, so spread and empty cells always report false.
        /// </summary>
        public bool IsEqualSymbol {
            get {
                if (!IsCalculated) {
                    return false;
                }
                return (myOp1.Symbol == myOp2.Symbol);
            }
        }

        public bool IsSettleInverted {
            get {
                return myInfoRecord.IsSettleInverted;
            }
        }

        public bool IsCalcInverted {
            get {
                return myInfoRecord.IsCalcInverted;
            }
        }

        #endregion properties

        #region ValueChangedEvent

        /// <summary>
        /// Backing delegate for ValueChangedEvent, replaced atomically by the accessors below.
        /// </summary>
        private SMValueEvent myValueChangedEvent;
        /// <summary>
        /// The accessors combine or remove the handler on a local snapshot and publish it with
        /// Interlocked.CompareExchange. They retry when another thread changed the field in
        /// between, so a concurrent subscribe or unsubscribe is never overwritten.
        /// </summary>
        internal event SMValueEvent ValueChangedEvent {
            add {
                SMValueEvent ev, comparand;
                ev = myValueChangedEvent;
                do {
                    comparand = ev;
                    var newEv = (SMValueEvent)Delegate.Combine(comparand, value);
                    // CompareExchange returns the field's prior value; when that equals comparand
                    // the write took effect and the loop ends, otherwise it retries from the fresh
                    // value.
                    ev = System.Threading.Interlocked.CompareExchange<SMValueEvent>(ref myValueChangedEvent, newEv, comparand);
                }
                while (ev != comparand);
            }
            remove {
                SMValueEvent ev, comparand;
                ev = myValueChangedEvent;
                do {
                    comparand = ev;
                    var newEv = (SMValueEvent)Delegate.Remove(comparand, value);
                    ev = System.Threading.Interlocked.CompareExchange<SMValueEvent>(ref myValueChangedEvent, newEv, comparand);
                }
                while (ev != comparand);
            }
        }

        #endregion ValueChangedEvent

        #region FlashingEvent

        /// <summary>
        /// Backing delegate for FlashingEvent, using the same lock-free add/remove loop as
        /// ValueChangedEvent.
        /// </summary>
        private SMValueEvent myFlashingEvent;
        internal event SMValueEvent FlashingEvent {
            add {
                SMValueEvent ev, comparand;
                ev = myFlashingEvent;
                do {
                    comparand = ev;
                    var newEv = (SMValueEvent)Delegate.Combine(comparand, value);
                    ev = System.Threading.Interlocked.CompareExchange<SMValueEvent>(ref myFlashingEvent, newEv, comparand);
                }
                while (ev != comparand);
            }
            remove {
                SMValueEvent ev, comparand;
                ev = myFlashingEvent;
                do {
                    comparand = ev;
                    var newEv = (SMValueEvent)Delegate.Remove(comparand, value);
                    ev = System.Threading.Interlocked.CompareExchange<SMValueEvent>(ref myFlashingEvent, newEv, comparand);
                }
                while (ev != comparand);
            }
        }

        #endregion FlashingEvent

        #region accessors

        #region private

        #region double
        /// <summary>
        /// An undefined value on either side yields NaN rather than a meaningless difference, so
        /// (101.25, undefined) gives NaN. Otherwise this is plain subtraction.
        /// </summary>
        private static double dblDiff(double d1, double d2) {
            if (Value.IsUndefined(d1) || Value.IsUndefined(d2)) {
                return double.NaN;
            }
            return d1 - d2;
        }

        /// <summary>
        /// Empty gives NaN. A spread returns op1's own field with no subtraction and no inversion.
        /// A calculated cell gives op1 − op2, or op2 − op1 when invert is true: op1 LAST 101.25 and
        /// op2 LAST 100.75 give 0.5, or −0.5 when inverted.
        /// </summary>
        private double dblDiff(RecordField fld, bool invert) {
            if (IsEmpty) {
                return double.NaN;
            }
            if (IsSpread) {
                return myOp1.DblValue(fld);
            }
            double val1 = myOp1.DblValue(fld);
            double val2 = myOp2.DblValue(fld);
            if (!invert) {
                return dblDiff(val1, val2);
            } else {
                return dblDiff(val2, val1);
            }
        }

        /// <summary>
        /// Applies the calculation inversion; settle prices go through dblDiffSettle instead.
        /// </summary>
        private double dblDiff(RecordField fld) {
            return dblDiff(fld, IsCalcInverted);
        }

        /// <summary>
        /// When both fut operands exist, settle prices come from them even for a quoted spread,
        /// ordered by IsSettleInverted. Otherwise it falls back to op1/op2 but still uses the
        /// settle flag, not the calc flag. Example: fut1 PREV_SETTLE 99.0 and fut2 98.5 give 0.5,
        /// or −0.5 when settle-inverted. With only one fut set, the futs are ignored.
        /// </summary>
        private double dblDiffSettle(RecordField fld) {
            if (myFut1 != null && myFut2 != null) {
                double val1 = myFut1.DblValue(fld);
                double val2 = myFut2.DblValue(fld);
                if (!IsSettleInverted) {
                    return dblDiff(val1, val2);
                } else {
                    return dblDiff(val2, val1);
                }
            } else {
                return dblDiff(fld, IsSettleInverted);
            }
        }
        #endregion double

        #region int
        /// <summary>
        /// int.MinValue is the undefined result for undefined inputs and for empty cells; defined
        /// inputs get plain int subtraction.
        /// </summary>
        private static int intDiff(int i1, int i2) {
            if (Value.IsUndefined(i1) || Value.IsUndefined(i2)) {
                return int.MinValue;
            }
            return i1 - i2;
        }

        /// <summary>
        /// Mirrors dblDiff(fld) for integers using the calc inversion, with int.MinValue instead of
        /// NaN for empty.
        /// </summary>
        private int intDiff(RecordField fld) {
            if (IsEmpty) {
                return int.MinValue;
            }
            if (IsSpread) {
                return myOp1.IntValue(fld);
            }
            int val1 = myOp1.IntValue(fld);
            int val2 = myOp2.IntValue(fld);
            if (!IsCalcInverted) {
                return intDiff(val1, val2);
            } else {
                return intDiff(val2, val1);
            }
        }

        /// <summary>
        /// Calculated sizes are not subtracted for display. The two legs' formatted values are
        /// joined with a colon, so sizes formatted as 5 and 7 show "5:7". A spread formats op1's
        /// integer through Format, and empty gives an empty string.
        /// </summary>
        private string strIntDiff(RecordField fld) {
            if (IsEmpty) {
                return string.Empty;
            }
            if (IsSpread) {
                return Format(myOp1.IntValue(fld));
            }
            return myOp1.FormattedValue(fld) + ":" + myOp2.FormattedValue(fld);
        }
        #endregion int

        #region DateTime
        /// <summary>
        /// Returns the later of two times, and when one side is undefined it returns the other. If
        /// both are undefined, dt2 comes back, so the result is still undefined.
        /// </summary>
        private static DateTime dtMax(DateTime dt1, DateTime dt2) {
            if (Value.IsUndefined(dt1)) {
                return dt2;
            }
            if (Value.IsUndefined(dt2)) {
                return dt1;
            }
            if (dt1 >= dt2) {
                return dt1;
            } else {
                return dt2;
            }
        }
        /// <summary>
        /// The last time of a calculated cell is the later of its two legs' times, with no
        /// inversion involved.
        /// </summary>
        private DateTime dtMax(RecordField fld) {
            if (IsEmpty) {
                return Value.UndefinedDateTime;
            }
            if (IsSpread) {
                return myOp1.DateTimeValue(fld);
            }
            DateTime val1 = myOp1.DateTimeValue(fld);
            DateTime val2 = myOp2.DateTimeValue(fld);
            return dtMax(val1, val2);
        }
        #endregion DateTime

        /// <summary>
        /// Null gives an empty string, and an empty cell uses the value's own ToString. Otherwise
        /// op1's field formatting is applied, so even a calculated difference is formatted by op1's
        /// rules.
        /// </summary>
        private string Format(object objValue) {
            if (objValue == null) {
                return string.Empty;
            }
            if (IsEmpty) {
                return objValue.ToString();
            }
            return myOp1.FormatFieldValue(objValue);
        }
        #endregion private

        #region public

        /// <summary>
        /// The displayed symbol is the formula, so calculated cells show a leading "=".
        /// </summary>
        public string StrSymbol {
            get {
                return Formula;
            }
        }

        public DateTime DtLastTime {
            get {
                return dtMax(StandardRecordFields.LAST_TIME);
            }
        }

        public string StrLastTime {
            get {
                return Format(DtLastTime);
            }
        }

        public double DblLast {
            get {
                return dblDiff(StandardRecordFields.LAST);
            }
        }
        public string StrLast {
            get {
                return Format(DblLast);
            }
        }

        /// <summary>
        /// For a calculated cell the bid is the difference of the legs' ASK fields, while spread
        /// cells read their own BID. DblAsk does the reverse, and the DDE and RTD links below apply
        /// the same swap.
        /// </summary>
        public double DblBid {
            get {
                if (IsCalculated) {
                    return dblDiff(StandardRecordFields.ASK);
                } else {
                    return dblDiff(StandardRecordFields.BID);
                }
            }
        }
        public string StrBid {
            get {
                return Format(DblBid);
            }
        }
        public double DblAsk {
            get {
                if (IsCalculated) {
                    return dblDiff(StandardRecordFields.BID);
                } else {
                    return dblDiff(StandardRecordFields.ASK);
                }
            }
        }
        public string StrAsk {
            get {
                return Format(DblAsk);
            }
        }

        public double DblChange {
            get {
                return dblDiff(StandardRecordFields.NET_CHANGE);
            }
        }
        /// <summary>
        /// Prefixes "+" only when the change rounded to 8 decimals is positive. So 0.25 gets "+"
        /// before its formatted text, 1e-9 rounds to 0 and gets no sign, and NaN compares false and
        /// gets no sign. Negative values carry their own minus from formatting.
        /// </summary>
        public string StrChange {
            get {
                double change = DblChange;
                bool plus = (System.Math.Round(change, 8) > 0);
                return (plus ? "+" : "") + Format(change);
            }
        }

        public int IntBidSize {
            get {
                return intDiff(StandardRecordFields.BID_SIZE);
            }
        }
        public string StrBidSize {
            get {
                return strIntDiff(StandardRecordFields.BID_SIZE);
            }
        }
        public int IntAskSize {
            get {
                return intDiff(StandardRecordFields.ASK_SIZE);
            }
        }
        public string StrAskSize {
            get {
                return strIntDiff(StandardRecordFields.ASK_SIZE);
            }
        }
        public int IntTradeSize {
            get {
                return intDiff(StandardRecordFields.TRADE_SIZE);
            }
        }
        public string StrTradeSize {
            get {
                return strIntDiff(StandardRecordFields.TRADE_SIZE);
            }
        }

        /// <summary>
        /// Settle prices go through dblDiffSettle, so fut operands take precedence over op1/op2
        /// when both are present.
        /// </summary>
        public double DblPrev {
            get {
                return dblDiffSettle(StandardRecordFields.PREV_SETTLE);
            }
        }
        public string StrPrev {
            get {
                return Format(DblPrev);
            }
        }
        public double DblNewSettle {
            get {
                return dblDiffSettle(StandardRecordFields.NEW_SETTLE);
            }
        }
        public string StrNewSettle {
            get {
                return Format(DblNewSettle);
            }
        }
        /// <summary>
        /// Settle change uses op1/op2 with the ordinary calc inversion, not the fut operands or the
        /// settle flag.
        /// </summary>
        public double DblSChg {
            get {
                return dblDiff(StandardRecordFields.SETTLE_CHANGE);
            }
        }
        public string StrSChg {
            get {
                return Format(DblSChg);
            }
        }

        /// <summary>
        /// Maps a standard field to its formatted accessor by comparing field references. Null
        /// gives an empty string and any field not listed gives "?".
        /// </summary>
        public string StrValue(RecordField fld) {
            if (fld == null) {
                return string.Empty;
            }
            if (fld == StandardRecordFields.SYMBOL) {
                return StrSymbol;
            }
            if (fld == StandardRecordFields.LAST_TIME) {
                return StrLastTime;
            }
            if (fld == StandardRecordFields.LAST) {
                return StrLast;
            }
            if (fld == StandardRecordFields.BID) {
                return StrBid;
            }
            if (fld == StandardRecordFields.ASK) {
                return StrAsk;
            }
            if (fld == StandardRecordFields.BID_SIZE) {
                return StrBidSize;
            }
            if (fld == StandardRecordFields.ASK_SIZE) {
                return StrAskSize;
            }
            if (fld == StandardRecordFields.TRADE_SIZE) {
                return StrTradeSize;
            }
            if (fld == StandardRecordFields.PREV_SETTLE) {
                return StrPrev;
            }
            if (fld == StandardRecordFields.NEW_SETTLE) {
                return StrNewSettle;
            }
            if (fld == StandardRecordFields.NET_CHANGE) {
                return StrChange;
            }
            if (fld == StandardRecordFields.SETTLE_CHANGE) {
                return StrSChg;
            }
            return "?";
        }

        /// <summary>
        /// The cell definition resolves which record field sits at a grid position; no field there
        /// gives an empty string rather than "?".
        /// </summary>
        public string StrValue(SMCellDef cell, int rowIndex, int colIndex) {
            RecordField fld = cell.GetRecordFieldAt(rowIndex, colIndex);
            if (fld != null) {
                return StrValue(fld);
            }
            return string.Empty;
        }


        /// <summary>
        /// Builds a DDE formula for sub-column 0 (left) or 1 (right) of a row, where column 1 is
        /// valid only for two-field rows. A quoted spread delegates to the cell with its one
        /// symbol. A calculated cell builds from both symbols: time as a max, bid from the Ask
        /// difference and ask from the Bid difference (matching DblBid/DblAsk), sizes as the
        /// literal "-:-", and anything else via the cell's diff link.
        /// </summary>
        public string DdeLink(SMCellDef cell, int rowIndex, int colIndex) {
            if (IsEmpty) {
                return string.Empty;
            }
            // Only sub-columns 0 and 1 exist; any other index has no link.
            if (colIndex < 0 || colIndex > 1) {
                return string.Empty;
            }
            SMField fld = cell.GetFieldAt(rowIndex);
            if (fld.IsEmpty) {
                return string.Empty;
            }
            if (colIndex != 0) {
                if (!fld.IsDoubleRecordFiled) {
                    return string.Empty;
                }
            }
            if (IsSpread) {
                return cell.GetDdeLink(myOp1.Symbol, rowIndex, colIndex);
            }
            if (fld.IsTime) {
                return SMField.Time.GetDdeLinkMax(myOp1.Symbol, myOp2.Symbol, 0);
            }
            // A combined bid/ask row maps column 0 to the bid and column 1 to the ask.
            if (fld.IsBid || (fld.IsBidAsk && (colIndex == 0))) {
                return SMField.Ask.GetDdeLinkDiff(myOp1.Symbol, myOp2.Symbol, 0);
            }
            if (fld.IsAsk || (fld.IsBidAsk && (colIndex == 1))) {
                return SMField.Bid.GetDdeLinkDiff(myOp1.Symbol, myOp2.Symbol, 0);
            }
            if (fld.IsBidSize || (fld.IsBidAskSize && (colIndex == 0))) {
                return "-:-";
            }
            if (fld.IsAskSize || (fld.IsBidAskSize && (colIndex == 1))) {
                return "-:-";
            }
            return cell.GetDdeLinkDiff(myOp1.Symbol, myOp2.Symbol, rowIndex, colIndex);
        }

        /// <summary>
        /// Same decision tree as DdeLink, producing RTD formulas instead; the two must change
        /// together to stay consistent.
        /// </summary>
        public string RtdLink(SMCellDef cell, int rowIndex, int colIndex) {
            if (IsEmpty) {
                return string.Empty;
            }
            if (colIndex < 0 || colIndex > 1) {
                return string.Empty;
            }
            SMField fld = cell.GetFieldAt(rowIndex);
            if (fld.IsEmpty) {
                return string.Empty;
            }
            if (colIndex != 0) {
                if (!fld.IsDoubleRecordFiled) {
                    return string.Empty;
                }
            }
            if (IsSpread) {
                return cell.GetRtdLink(myOp1.Symbol, rowIndex, colIndex);
            }
            if (fld.IsTime) {
                return SMField.Time.GetRtdLinkMax(myOp1.Symbol, myOp2.Symbol, 0);
            }
            if (fld.IsBid || (fld.IsBidAsk && (colIndex == 0))) {
                return SMField.Ask.GetRtdLinkDiff(myOp1.Symbol, myOp2.Symbol, 0);
            }
            if (fld.IsAsk || (fld.IsBidAsk && (colIndex == 1))) {
                return SMField.Bid.GetRtdLinkDiff(myOp1.Symbol, myOp2.Symbol, 0);
            }
            if (fld.IsBidSize || (fld.IsBidAskSize && (colIndex == 0))) {
                return "-:-";
            }
            if (fld.IsAskSize || (fld.IsBidAskSize && (colIndex == 1))) {
                return "-:-";
            }
            return cell.GetRtdLinkDiff(myOp1.Symbol, myOp2.Symbol, rowIndex, colIndex);
        }
        /// <summary>
        /// Produces one entry per cell row: the first field's text for two-field rows and an empty
        /// string otherwise. RightValues and FullValues fill the other slots the same way.
        /// </summary>
        public string[] LeftValues(SMCellDef cell) {
            string[] rgStr = new string[cell.NRows];
            for (int i = 0; i < cell.NRows; i++) {
                SMField fld = cell[i];
                if (fld.IsDoubleRecordFiled) {
                    rgStr[i] = StrValue(fld.Fld1);
                } else {
                    rgStr[i] = string.Empty;
                }
            }
            return rgStr;
        }

        public string[] RightValues(SMCellDef cell) {
            string[] rgStr = new string[cell.NRows];
            for (int i = 0; i < cell.NRows; i++) {
                SMField fld = cell[i];
                if (fld.IsDoubleRecordFiled) {
                    rgStr[i] = StrValue(fld.Fld2);
                } else {
                    rgStr[i] = string.Empty;
                }
            }
            return rgStr;
        }

        /// <summary>
        /// Only single-field rows get text here; all other rows get an empty string and are covered
        /// by LeftValues/RightValues where they are two-field rows.
        /// </summary>
        public string[] FullValues(SMCellDef cell) {
            string[] rgStr = new string[cell.NRows];
            for (int i = 0; i < cell.NRows; i++) {
                SMField fld = cell[i];
                if (fld.IsSingleRecordField) {
                    rgStr[i] = StrValue(fld.Fld1);
                } else {
                    rgStr[i] = string.Empty;
                }
            }
            return rgStr;
        }

        /// <summary>
        /// A spread cell shows its own symbol. A calculated cell shows both legs joined by " - " in
        /// subtraction order, "A - B", or "B - A" when calc-inverted, matching dblDiff.
        /// </summary>
        public string Symbol {
            get {
                if (IsEmpty) {
                    return string.Empty;
                }
                if (IsSpread) {
                    return myOp1.Symbol;
                }
                if (IsCalcInverted) {
                    return myOp2.Symbol + " - " + myOp1.Symbol;
                } else {
                    return myOp1.Symbol + " - " + myOp2.Symbol;
                }
            }
        }
        /// <summary>
        /// Calculated cells get a leading "=", as in "=A - B"; spread and empty cells return Symbol
        /// unchanged.
        /// </summary>
        public string Formula {
            get {
                if (!IsCalculated) {
                    return Symbol;
                }
                return "=" + Symbol;
            }
        }
        /// <summary>
        /// For a calculated cell the text is the formula, a blank line, each leg's description on
        /// its own line, and then the formatted LAST difference.
        /// </summary>
        public string Description {
            get {
                if (IsEmpty) {
                    return "";
                }
                if (IsSpread) {
                    return Formula;
                }
                return Formula + "\n\n" + myOp1.Description + "\n" + myOp2.Description + "\nSpread = " + StrLast;
            }
        }
        /// <summary>
        /// Grid position: a spread operand carries its own X/Y indices, while in a calculated cell
        /// op1's Index is the source row and op2's Index the destination column. An empty cell
        /// reports −1.
        /// </summary>
        public int XIndex {
            get {
                if (IsEmpty) {
                    return -1;
                }
                if (IsSpread) {
                    return myOp1.XIndex;
                }
                return myOp1.Index;
            }
        }
        public int YIndex {
            get {
                if (IsEmpty) {
                    return -1;
                }
                if (IsSpread) {
                    return myOp1.YIndex;
                }
                return myOp2.Index;
            }
        }

        public bool IsFlashing {
            get {
                return this.myFlashItem.IsFlashing;
            }
        }
        public int FlashingDirection {
            get {
                return this.myFlashItem.FlashingDirection;
            }
        }

        #endregion public

        #endregion accessors

        #region StatusSource Members

        /// <summary>
        /// Status is the aggregate of op1 and op2, taken from the composite.
        /// </summary>
        public StatusCode StatusCode {
            get {
                return myCompositeStatus.StatusCode;
            }
        }
        public StatusDescription StatusDescription {
            get {
                return myCompositeStatus.StatusDescription;
            }
        }
        /// <summary>
        /// Same CompareExchange add/remove loop; the backing field is declared with the event
        /// handlers below.
        /// </summary>
        public event StatusChanged StatusChangedEvent {
            add {
                StatusChanged ev, comparand;
                ev = myStatusChangedEvent;
                do {
                    comparand = ev;
                    var newEv = (StatusChanged)Delegate.Combine(comparand, value);
                    ev = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref myStatusChangedEvent, newEv, comparand);
                }
                while (ev != comparand);
            }
            remove {
                StatusChanged ev, comparand;
                ev = myStatusChangedEvent;
                do {
                    comparand = ev;
                    var newEv = (StatusChanged)Delegate.Remove(comparand, value);
                    ev = System.Threading.Interlocked.CompareExchange<StatusChanged>(ref myStatusChangedEvent, newEv, comparand);
                }
                while (ev != comparand);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// The flash item gets the new LAST difference before subscribers are notified with this
        /// value as the source.
        /// </summary>
        private void OnValueChanged() {
            myFlashItem.Update(DblLast);
            if (myValueChangedEvent != null) {
                myValueChangedEvent(this);
            }
        }
        #endregion methods

        #region events
        /// <summary>
        /// All four operand handlers funnel into OnValueChanged and ignore their source, since
        /// every read recomputes from all legs.
        /// </summary>
        private void myOp1_ContentChangedEvent(SMOperand source) {
            OnValueChanged();
        }
        private void myOp2_ContentChangedEvent(SMOperand source) {
            OnValueChanged();
        }

        private void myFut2_ContentChangedEvent(SMOperand source) {
            OnValueChanged();
        }

        private void myFut1_ContentChangedEvent(SMOperand source) {
            OnValueChanged();
        }

        private StatusChanged myStatusChangedEvent;
        /// <summary>
        /// Relays the composite's change with this value, not the composite, as the source.
        /// </summary>
        private void myCompositeStatus_StatusChangedEvent(StatusSource source) {
            if (myStatusChangedEvent != null) {
                myStatusChangedEvent(this);
            }
        }

        /// <summary>
        /// Relays the flash item's event with this value as the source.
        /// </summary>
        private void myFlashItem_FlashingEvent(FlashItem source) {
            if (myFlashingEvent != null) {
                myFlashingEvent(this);
            }
        }

        #endregion events
    }

    //  class SMValueMatrixData
    class SMValueMatrixData
        :
        IDisposable
    {
        #region inner data
        /// <summary>
        /// Holds one operand per source future (X) and one per destination future (Y). The grid
        /// owns these and disposes them in deinitMatrix, and calculated cells share them without
        /// owning them.
        /// </summary>
        private SMOperand[] myXOperands;
        private SMOperand[] myYOperands;

        /// <summary>
        /// Indexed [source, destination]. A null entry marks a cell the chain leaves empty, so
        /// every reader must check for null.
        /// </summary>
        private SMValue[,] mySMValues;
        private string myRoot;
        /// <summary>
        /// Looked up once from the root and passed to every cell, so all cells share one set of
        /// inversion flags.
        /// </summary>
        private SMSpreadInfoRecord myInfoRecord;
        /// <summary>
        /// Copied from the chain at construction and never updated afterwards.
        /// </summary>
        private int myFutCount;
        private bool myIsCalculated;
        #endregion inner data

        #region constructors

        /// <summary>
        /// Stores mode, root and info record before building, because initMatrix and each new
        /// SMValue read those fields.
        /// </summary>
        public SMValueMatrixData(InstrumentSource iSrc, SpreadChain chain, bool isCalculated) {
            myIsCalculated = isCalculated;
            myRoot = chain.Root;
            myInfoRecord = SMSpreadInfoSet.Instance.GetRecordFor(myRoot);
            myFutCount = chain.FutCount;
            initMatrix(IsCalculated, iSrc, chain);
        }
        #endregion constructors

        #region IDisposable

        public void Dispose() {
            deinitMatrix();
        }

        #endregion IDisposable

        #region accessors

        #region public

        public bool IsCalculated {
            get {
                return myIsCalculated;
            }
        }
        public string Root {
            get {
                return myRoot;
            }
        }
        public int FutCount {
            get {
                return myFutCount;
            }
        }

        /// <summary>
        /// Only a change of mode or root counts as big. A chain with the same root but a different
        /// future count returns false.
        /// </summary>
        public bool IsBigChangeFor(SpreadChain chain, bool isCalculated) {
            if (isCalculated != myIsCalculated) {
                return true;
            }
            if (chain.Root != myRoot) {
                return true;
            }
            return false;
        }
        public SMOperand[] XOperands {
            get {
                return myXOperands;
            }
        }
        public SMOperand[] YOperands {
            get {
                return myYOperands;
            }
        }

        public SMValue[,] Values {
            get {
                return mySMValues;
            }
        }
        /// <summary>
        /// Dimension 0 is the source count and dimension 1 the destination count, in both modes.
        /// </summary>
        public int XCount {
            get {
                return mySMValues.GetLength(0);
            }
        }
        public int YCount {
            get {
                return mySMValues.GetLength(1);
            }
        }
        /// <summary>
        /// Returns null for cells the chain left empty.
        /// </summary>
        public SMValue this[int ix, int iy] {
            get {
                return mySMValues[ix, iy];
            }
        }

        #endregion public

        #endregion accessors

        #region ValueChangedEvent

        private SMValueEvent evValueChanged;
        /// <summary>
        /// Single outgoing event that carries value, flashing and status changes alike, always with
        /// the cell as the argument.
        /// </summary>
        internal event SMValueEvent EvValueChanged {
            add {
                SMValueEvent ev, comparand;
                ev = evValueChanged;
                do {
                    comparand = ev;
                    var newEv = (SMValueEvent)Delegate.Combine(comparand, value);
                    ev = System.Threading.Interlocked.CompareExchange<SMValueEvent>(ref evValueChanged, newEv, comparand);
                }
                while (ev != comparand);
            }
            remove {
                SMValueEvent ev, comparand;
                ev = evValueChanged;
                do {
                    comparand = ev;
                    var newEv = (SMValueEvent)Delegate.Remove(comparand, value);
                    ev = System.Threading.Interlocked.CompareExchange<SMValueEvent>(ref evValueChanged, newEv, comparand);
                }
                while (ev != comparand);
            }
        }

        #endregion ValueChangedEvent

        #region private

        /// <summary>
        /// Chooses the build path by the stored IsCalculated flag.
        /// </summary>
        private void initMatrix(bool isCalculated, InstrumentSource iSrc, SpreadChain chain) {
            if (IsCalculated) {
                initCalculatedMatrix(iSrc, chain);
            } else {
                initSpreadMatrix(iSrc, chain);
            }
        }

        /// <summary>
        /// Each operand receives its position in its own list as its index, which
        /// SMValue.XIndex/YIndex report for calculated cells.
        /// </summary>
        private void initFutures(InstrumentSource iSrc, SpreadChain chain) {
            int srcCount = chain.SrcFutCount;
            myXOperands = new SMOperand[srcCount];
            for (int i = 0; i < srcCount; i++) {
                myXOperands[i] = new SMOperand(iSrc, chain.SrcFutAt(i), i);
            }
            int dstCount = chain.DstFutCount;
            myYOperands = new SMOperand[dstCount];
            for (int i = 0; i < dstCount; i++) {
                myYOperands[i] = new SMOperand(iSrc, chain.DstFutAt(i), i);
            }
        }

        /// <summary>
        /// Cell [iy, ix] pairs source operand iy with destination operand ix through the non-owning
        /// constructor. The same operand object therefore feeds a whole row or column and is
        /// disposed only once, in deinitMatrix. With 3 source and 2 destination futures there are 6
        /// cells using X operands 0..2 and Y operands 0..1.
        /// </summary>
        private void initCalculatedMatrix(InstrumentSource iSrc, SpreadChain chain) {
            initFutures(iSrc, chain);
            int srcCount = chain.SrcFutCount;
            int dstCount = chain.DstFutCount;
            mySMValues = new SMValue[srcCount, dstCount];
            for (int iy = 0; iy < srcCount; iy++) {
                for (int ix = 0; ix < dstCount; ix++) {
                    if (chain.IsEmptySpreadAt(iy, ix)) {
                        mySMValues[iy, ix] = null;
                    } else {
                        SMValue val = new SMValue(myInfoRecord, myXOperands[iy], myYOperands[ix]);
                        mySMValues[iy, ix] = val;
                        linkValueEvents(val);
                    }
                }
            }
        }

        /// <summary>
        /// Each cell whose chain spread symbol is non-empty gets its own operand, created with both
        /// grid indices and owned by its SMValue. The X/Y operand arrays are still created here and
        /// are disposed with the grid.
        /// </summary>
        private void initSpreadMatrix(InstrumentSource iSrc, SpreadChain chain) {
            initFutures(iSrc, chain);
            int srcCount = chain.SrcFutCount;
            int dstCount = chain.DstFutCount;
            mySMValues = new SMValue[srcCount, dstCount];
            for (int iy = 0; iy < srcCount; iy++) {
                for (int ix = 0; ix < dstCount; ix++) {
                    string spreadSymbol = chain.SpreadForwardAt(iy, ix);
                    if (string.IsNullOrEmpty(spreadSymbol)) {
                        mySMValues[iy, ix] = null;
                        continue;
                    }
                    SMOperand op = new SMOperand(iSrc, spreadSymbol, iy, ix);
                    SMValue val = new SMValue(myInfoRecord, op);
                    mySMValues[iy, ix] = val;
                    linkValueEvents(val);
                }
            }
        }
        /// <summary>
        /// Values go first: each is unhooked from the grid's handlers and disposed, which also
        /// disposes owned spread operands. Then the X/Y operands are disposed. Fields are nulled so
        /// a second Dispose does nothing.
        /// </summary>
        private void deinitMatrix() {
            if (mySMValues != null) {
                int srcCount = mySMValues.GetLength(0);
                int dstCount = mySMValues.GetLength(1);
                for (int iy = 0; iy < srcCount; iy++) {
                    for (int ix = 0; ix < dstCount; ix++) {
                        if (mySMValues[iy, ix] != null) {
                            unlinkValueEvents(mySMValues[iy, ix]);
                            mySMValues[iy, ix].Dispose();
                        }
                    }
                }
                mySMValues = null;
            }
            if (myXOperands != null) {
                foreach (SMOperand op in myXOperands) {
                    op.Dispose();
                }
                myXOperands = null;
            }
            if (myYOperands != null) {
                foreach (SMOperand op in myYOperands) {
                    op.Dispose();
                }
                myYOperands = null;
            }
        }

        /// <summary>
        /// Hooks all three cell events; unlinkValueEvents removes the same three before a value is
        /// disposed.
        /// </summary>
        private void linkValueEvents(SMValue val) {
            if (val != null) {
                val.ValueChangedEvent += val_ValueChangedEvent;
                val.FlashingEvent += val_FlashingEvent;
                val.StatusChangedEvent += val_StatusChangedEvent;
            }
        }

        private void unlinkValueEvents(SMValue val) {
            if (val != null) {
                val.ValueChangedEvent -= val_ValueChangedEvent;
                val.FlashingEvent -= val_FlashingEvent;
                val.StatusChangedEvent -= val_StatusChangedEvent;
            }
        }

        #endregion private

        #region event handlers

        private void val_ValueChangedEvent(SMValue source) {
            if (evValueChanged != null) {
                evValueChanged(source);
            }
        }
        /// <summary>
        /// Flashing changes are reported through the same value-changed event as content changes.
        /// </summary>
        private void val_FlashingEvent(SMValue source) {
            if (evValueChanged != null) {
                evValueChanged(source);
            }
        }

        /// <summary>
        /// The cells raise this with themselves as the sender, so the cast yields the SMValue; any
        /// other StatusSource would be forwarded as null.
        /// </summary>
        private void val_StatusChangedEvent(StatusSource source) {
            if (evValueChanged != null) {
                evValueChanged(source as SMValue);
            }
        }
        #endregion event handlers

    }
}
