/*
 * Base for option-position records: it binds a symbol to an instrument obtained from an
 * OSInstrumentSource, keeps the record's own position and user-entered values in an OSFieldValues
 * set, and exposes the derived prices, greeks and currency amounts, which are recalculated lazily.
 * Changes to the instrument, to the source's options or to any setter only clear a validity flag
 * and raise DataChanged; the next getter that needs a derived value runs recalculate once. Records
 * can be saved to and restored from NamedValues, and a snapshot copies both the instrument and the
 * field values so that reads can target either the live or the frozen state. Concrete record types
 * supply formatting, parsing, update rules, the theoretical-price calculation and portfolio
 * summing.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

using SS=DalleZo.Avalanche.RecordSuite;
using IS=DalleZo.Avalanche.InstrumentSuite;
using AC=DalleZo.Avalanche.OptionSourceAnalytics;

namespace DalleZo.Avalanche.OptionSource
{
    public abstract class OSRecordBase: IOSRecord
    {
        /// <summary>
        /// Live field values that back every position property; mySnapshotValues receives a copy of
        /// these only while a snapshot exists.
        /// </summary>
        private OSFieldValues myValues = new OSFieldValues();
        private OSFieldValues mySnapshotValues = new OSFieldValues();

        /// <summary>
        /// Always non-zero once construction finishes, because a zero passed in is replaced by a
        /// freshly allocated Id.
        /// </summary>
        private long myRecordId;

        private IS.Instrument myInnerInstrument = null;
        private OSInstrumentSource myInstrumentSource;
        /// <summary>
        /// Clone of the inner instrument made by CreateSnapshot; it is null whenever no snapshot is
        /// held or the record has no instrument.
        /// </summary>
        private IS.Instrument myInnerSnapshotInstrument=null;
        /// <summary>
        /// Expiry month and year parsed from the symbol; they stay -1 when the symbol is null or
        /// cannot be segmented.
        /// </summary>
        protected int myExpMonthFromName=-1;
        protected int myExpYearFromName=-1;
        /// <summary>
        /// False means the derived values in myValues are stale; recalculateIfNeeded flips it back
        /// before recalculating.
        /// </summary>
        protected bool myOSValuesValid = false;
        private event OSRecordEventHandler myDataChanged;
        private event VoidFunction myPositionQuantityChanged;
        /// <summary>
        /// Nesting depth of BlockEvents calls; DataChanged is suppressed while it is above zero.
        /// </summary>
        private int myEventsBlockedCnt = 0;
        /// <summary>
        /// Active by default; only the inactive state is persisted, see getUdfValues.
        /// </summary>
        private bool myIsActive = true; 

        //members to be implemented by concrete record types
        public abstract string GetDDELink(SS.RecordField fld);
        public abstract string GetRTDLink(SS.RecordField fld);
        public abstract string RecordType { get; }
        protected abstract string FormatFieldValue(SS.RecordField fld, object fldValue);
        protected abstract object ParseFieldValue(SS.RecordField fld, string strValue);
        public abstract bool IsUpdatableField(SS.RecordField fld);
        public abstract bool UpdateFieldValue(SS.RecordField fld, object fldValue);
        public abstract void UpdateSum(bool ignoreQuantity, Price futuresPrice, Date valuationDate, TVolatility vol, TVolatility volChg, ref OSYValue sum);

        //a constructor without checking "symbol" validity
        private OSRecordBase(OSInstrumentSource instrumentSource,long recordId, string symbol)
        {
            // The source is required, since the record subscribes to it and obtains its instrument
            // from it.
            Param.NotNull(instrumentSource);
            myInstrumentSource = instrumentSource;
            // Every change to the source's options invalidates this record; Dispose removes this
            // subscription.
            myInstrumentSource.OSOptionsChanged += OnOSOptionsChanged;

            //determine and register RecordId
            myRecordId = recordId;
            // Zero means no Id was supplied (manual creation, import, or NamedValues without
            // RecordId), so a new one is allocated; a restored Id is registered with the source
            // instead.
            if (myRecordId == 0)   //automatically assign record Id
                myRecordId = OSInstrumentSource.GetNextRecordId();
            else
                OSInstrumentSource.RegisterRecordId(myRecordId);

            OSValues.vSYMBOL = symbol;      //symbol w/o a "*" at the start

            // A null symbol, for example from NamedValues without a Symbol entry, leaves the
            // record without an instrument, so FormatDef returns null and CurrencyFactor is NaN.
            if (OSValues.vSYMBOL != null) {
                myInnerInstrument = myInstrumentSource.GetInstrument(OSValues.vSYMBOL);
                // Instrument content and status changes both invalidate the derived values; both
                // handlers are detached in Dispose before the instrument is disposed.
                myInnerInstrument.ContentChangedEvent += OnInnerInstrumentContentChanged;
                myInnerInstrument.StatusChangedEvent += OnInnerInstrumentStatusChanged;

                setMYFromSymbolName(OSValues.vSYMBOL);
            }

            // Going through the setter applies MapTheoreticalPriceMode and, when the mode id
            // differs, updateTheoreticalPrice; these virtual calls run before any derived
            // constructor body, so overrides cannot rely on fields that body sets.
            TheoreticalPriceMode = RecordSource.OSOptions.TheoreticalPriceMode;
        }


        //a constructor for manual record creation
        public OSRecordBase(OSInstrumentSource instrumentSource, string symbol)
            : this(instrumentSource, 0, symbol)
        {
        }

        //a constructor which restores record's values from NamedValues set
        public OSRecordBase(OSInstrumentSource instrumentSource, NamedValues nvs)
            : this(instrumentSource,
                   nvs.SafeGetInt64("RecordId", 0),
                   nvs.SafeGetString("Symbol", null))
        {
        }

        //a constructor from import-info
        public OSRecordBase(OSInstrumentSource instrumentSource, OSImportInfo.SRowInfo importRowInfo)
            : this(instrumentSource, 0, importRowInfo.Symbol)
        {
        }

        //IDisposable implementation
        public virtual void Dispose()
        {
            // The snapshot clone is released first so that no instrument this record owns outlives
            // it.
            DropSnapshot();
            if (myInnerInstrument != null) {
                myInnerInstrument.ContentChangedEvent -= OnInnerInstrumentContentChanged;
                myInnerInstrument.StatusChangedEvent -= OnInnerInstrumentStatusChanged;
                myInnerInstrument.Dispose();
                myInnerInstrument = null;
            }

            // Dispose is safe to call twice, since both references are set to null after
            // unhooking.
            if (myInstrumentSource != null) {
                myInstrumentSource.OSOptionsChanged -= OnOSOptionsChanged;
                myInstrumentSource = null;
            }
        }

        //internal method - used for constructing NamedValues set
        protected virtual void getBaseValues(NamedValues nvs, bool skipRecordId)
        {
            nvs.Add("RecordType", RecordType);
            // RecordId is written only when it is non-zero and not skipped; a clone therefore
            // restores with Id 0 and receives a new Id in the constructor.
            nvs.AddIf("RecordId", RecordId, (!skipRecordId)&&(RecordId != 0));
            nvs.AddIfNotNull("Symbol", Symbol);
        }

        protected virtual void getUdfValues(NamedValues nvs)
        {
            // IsActive is stored only when false; setUdfValues defaults a missing entry to true,
            // so the round trip keeps the value.
            nvs.AddIf("IsActive", myIsActive, !myIsActive);
        }
        protected virtual void setUdfValues(NamedValues nvs)
        {
            myIsActive = nvs.SafeGetBoolean("IsActive", true);
        }

        /// <summary>
        /// Import rows carry no user-defined values at this level; derived types may override to
        /// read them.
        /// </summary>
        protected virtual void setUdfValues(OSImportInfo.SRowInfo importRowInfo)
        {
        }

        protected virtual void clearUdfValues()
        {
            myIsActive = true;
        }

        //Public methods
        public NamedValues GetValues(string nvsName)
        {
            NamedValues nvs = new NamedValues(nvsName);
            getBaseValues(nvs, false);
            getUdfValues(nvs);
            return nvs;
        }

        public NamedValues GetValuesForClone()
        {
            NamedValues nvs = new NamedValues("clone");
            getBaseValues(nvs, true);
            getUdfValues(nvs);
            return nvs;
        }

        public NamedValues GetUdfValues()
        {
            NamedValues nvs = new NamedValues("udf");
            getUdfValues(nvs);
            // Null instead of an empty set, so callers can skip storing udf values for records
            // that have none; SetUdfValues ignores null in turn.
            return (nvs.Count > 0) ? nvs : null;
        }

        public void SetUdfValues(NamedValues udfNvs)
        {
            if (udfNvs != null)
                setUdfValues(udfNvs);
        }

        public void SetUdfValues(OSImportInfo.SRowInfo rowInfo)
        {
            // Unlike the NamedValues overload, this one does not check its argument for null.
            setUdfValues(rowInfo);
        }

        public static string ExtractRecordType(NamedValues nvs)      //a static method
        {
            return nvs.GetString("RecordType");
        }

        public long RecordId
        {
            get { return myRecordId; }
        }

        protected long RecreateRecordId()           //allocates a new record Id
        {
            // Replaces the current Id with a newly allocated one; the previous Id is not released
            // here.
            myRecordId = OSInstrumentSource.GetNextRecordId();
            return myRecordId;
        }

        public string Symbol         //an actual symbol w/o a "*" at the start
        {
            get { return OSValues.vSYMBOL; }
        }

        public string Signature
        {
            get
            {
                // The XML of the full persisted set (type, Id, symbol and udf values), so two
                // records give the same signature only when all of these match.
                NamedValues nvs = GetValues("OSRecord");
                return nvs.AsXml;
            }
        }

        public IS.Instrument InnerInstrument
        {
            get { return myInnerInstrument; }
        }

        private void setMYFromSymbolName(string symbolName)
        {
            string root, mm, dd, yy, type, strike;
            int month, year;

            // Month and year are stored only on a successful parse; any other segments returned
            // are discarded.
            bool b = CommonSymbolNameSegmenter.ProcessSymbolName(symbolName, out root, out mm, out dd, out yy, out type, out strike, out month, out year);
            if (b) {
                myExpMonthFromName = month;
                myExpYearFromName = year;
            }
        }

        public virtual FormatDefinition FormatDef
        {
            get
            {
                return myInnerInstrument != null ? myInnerInstrument.FormatDefinition : null;
            }
        }

        //event handlers
        protected virtual void OnOSOptionsChanged(OSInstrumentSource source)
        {
            // The three handlers below share one pattern: mark values stale, then notify, so that
            // a listener reading a derived property triggers a fresh recalculation.
            invalidateOSValues();
            fireDataChanged();
        }

        protected virtual void OnInnerInstrumentContentChanged(object sender, EventArgs e)
        {
            invalidateOSValues();
            fireDataChanged();
        }

        protected virtual void OnInnerInstrumentStatusChanged(StatusSource source)
        {
            invalidateOSValues();
            fireDataChanged();
        }

        protected OSInstrumentSource RecordSource
        {
            get { return myInstrumentSource; }
        }

        protected OSFieldValues OSValues
        {
            get { return myValues;}
        }

        protected void invalidateOSValues()
        {
            myOSValuesValid = false;
        }

        /// <summary>
        /// Empty by default; overrides fill the derived entries of OSValues such as vValue, greeks
        /// and USD amounts.
        /// </summary>
        protected virtual void recalculate()
        {
        }

        protected void recalculateIfNeeded()
        {
            if (!myOSValuesValid) {
                // The flag is set before recalculate runs, so getters called from inside
                // recalculate read the partly filled values instead of recursing; if recalculate
                // throws, the flag stays true.
                myOSValuesValid = true;
                recalculate(); //myOSValuesValid set, so no recursion!
            }
        }

        /// ******** DataChanged events - support for events blocking ********

        public event OSRecordEventHandler DataChanged
        {
            add { myDataChanged += value; }
            remove { myDataChanged -= value; }
        }

        protected void fireDataChanged()
        {
            // PositionQuantityChanged is not affected by blocking, only DataChanged.
            if (!EventsBlocked && (myDataChanged != null))
                myDataChanged(this);
        }

        public event VoidFunction PositionQuantityChanged
        {
            add { myPositionQuantityChanged += value; }
            remove { myPositionQuantityChanged -= value; }
        }

        protected void firePositionQuantityChanged()
        {
            if (myPositionQuantityChanged != null)
                myPositionQuantityChanged();
        }

        public void BlockEvents()       //efectivly blocks DataChanged(). Supports reentriant calls
        {
            // Each BlockEvents needs its own UnblockEvents; two nested blocks need two unblocks
            // before events flow again.
            myEventsBlockedCnt++;
        }

        public void UnblockEvents(bool fireEvents)
        {
            // The counter never goes below zero, so an extra UnblockEvents is harmless.
            if (myEventsBlockedCnt > 0)
                myEventsBlockedCnt--;
            // Fires one collected notification only when the outermost block is released and the
            // caller asks for it; passing false drops the notification.
            if (fireEvents && (myEventsBlockedCnt == 0))
                fireDataChanged();
        }

        public bool EventsBlocked
        {
            get { return myEventsBlockedCnt > 0; }
        }
        //***************************************

        private object readFieldValue(SS.RecordField fld, IS.Instrument instrument, OSFieldValues fldValues)
        {
            // Precedence: analytics-calculated fields come from the instrument through the
            // calculator, record-held fields from the field values, and any other field straight
            // from the instrument.
            if (AC.BaseOSACalculator.IsOSCalculatedField(fld)) {
                if (instrument != null)
                    return AC.BaseOSACalculator.ReadCalculatedFieldValue(instrument, fld);
            }
            else if (fldValues.IsOSFieldValue(fld)) {
                if (fldValues != null)
                    return fldValues.ReadFieldValue(fld);
            }
            else if (instrument != null)
                return instrument.ReadFieldValue(fld);

            // Any branch that cannot supply a value falls through to the undefined value for the
            // field's type.
            return Value.GetUndefinedFor(fld.FieldType);
        }

        public virtual object ReadFieldValue(SS.RecordField fld, bool useSnapshotData)
        {
            // Recalculation always targets the live values, even when snapshot data is requested;
            // the snapshot keeps whatever was copied at CreateSnapshot.
            recalculateIfNeeded();
            IS.Instrument instrument = useSnapshotData ? myInnerSnapshotInstrument : myInnerInstrument;
            OSFieldValues fldValues = useSnapshotData ? mySnapshotValues : myValues;
            return readFieldValue(fld, instrument, fldValues);
        }

        public virtual string ReadFormattedFieldValue(SS.RecordField fld, bool useSnapshotData)
        {
            object v = ReadFieldValue(fld, useSnapshotData);
            return FormatFieldValue(fld, v);
        }

        public bool UpdateFormattedFieldValue(SS.RecordField fld, string strValue)
        {
            // Non-updatable fields return false before any parsing takes place.
            if (!IsUpdatableField(fld))    //just in case ...
                return false;
            object v = ParseFieldValue(fld, strValue);
            return UpdateFieldValue(fld, v);
        }

        public virtual void CreateSnapshot()
        {
            // Dropping first disposes any earlier clone, so repeated calls do not leak
            // instruments.
            DropSnapshot();
            if (InnerInstrument != null)
                myInnerSnapshotInstrument = InnerInstrument.Clone(true);
            // Copies the current field values, including derived ones as they stand; they are not
            // recalculated before the copy.
            mySnapshotValues.AssignFrom(myValues);
        }

        public virtual void DropSnapshot()
        {
            if (myInnerSnapshotInstrument != null) {
                myInnerSnapshotInstrument.Dispose();
                myInnerSnapshotInstrument = null;
            }
            mySnapshotValues.Clear();
        }

        private double CurrencyFactor
        {
            // NaN when there is no instrument, which makes every calcInCurrency result NaN-based.
            get { return (myInnerInstrument != null) ? AC.BaseOSACalculator.GetCurrencyFactor(myInnerInstrument) : Double.NaN; }
        }

        protected TCurrency calcInCurrency(Price p)
        {
            return new TCurrency(CurrencyFactor * p.AsDouble);
        }

        protected TCurrency calcInCurrency(TGreek g)
        {
            return new TCurrency(CurrencyFactor * g.DoubleValue);
        }

        //a group of "in place" adders - {sum} can be undefined
        protected void add(ref double sum, double toAdd, int qty)
        {
            if (qty == 0)
                return;
            // When both sum and toAdd are NaN, sum stays NaN, because NaN times qty is NaN.
            if (Double.IsNaN(sum))
                sum = toAdd*qty;
            else if (!Double.IsNaN(toAdd))
                sum += toAdd * qty;
        }

        protected void add(ref Price sum, Price toAdd, int qty)
        {
            if (qty == 0)
                return;
            // Same rule as the double overload, with IsUndefined and IsDefined in place of the NaN
            // tests; the two overloads after this one follow it too.
            if (sum.IsUndefined())
                sum.AsDouble = toAdd.AsDouble * qty;
            else if (toAdd.IsDefined()) 
                sum.AsDouble += toAdd.AsDouble * qty;
        }

        protected void add(ref TGreek sum, TGreek toAdd, int qty)
        {
            if (qty == 0)
                return;
            if (sum.IsUndefined())
                sum.DoubleValue = toAdd.DoubleValue * qty;
            else if (toAdd.IsDefined())
                sum.DoubleValue += toAdd.DoubleValue * qty;
        }

        protected void add(ref TCurrency sum, TCurrency toAdd, int qty)
        {
            if (qty == 0)
                return;
            if (sum.IsUndefined())
                sum.DoubleValue = toAdd.DoubleValue * qty;
            else if (toAdd.IsDefined())
                sum.DoubleValue += toAdd.DoubleValue * qty;
        }

        //immutable version
        protected TCurrency add(TCurrency sum, TCurrency toAdd, int qty)
        {
            // Returns the adjusted total instead of requiring a ref argument, so it can be used
            // inside expressions.
            add(ref sum, toAdd, qty);
            return sum;
        }

        //Position
        public int PositionQuantity
        {
            get {return OSValues.vQty;}
            set
            {
                // Setting the same quantity raises no events.
                if (OSValues.vQty == value) //no actual changes
                    return;
                OSValues.vQty = value;
                invalidateOSValues();
                fireDataChanged();
                // Quantity listeners are notified after DataChanged and, unlike DataChanged, even
                // while events are blocked.
                firePositionQuantityChanged();
            }
        }

        public Price PositionPrice
        {
            get {return OSValues.vPrice;}
            set
            {
                if (OSValues.vPrice == value) //no actual changes
                    return;
                OSValues.vPrice = value;
                invalidateOSValues();
                fireDataChanged();
            }
        }

        //TheoreticalPrice
        public AC.OSTheoreticalPriceMode TheoreticalPriceMode
        {
            get { return AC.OSTheoreticalPriceMode.FromId(OSValues.vU); }
            set
            {
                // The mode is mapped before comparison, so a value that maps to the current mode
                // is a no-op.
                AC.OSTheoreticalPriceMode mode = MapTheoreticalPriceMode(value);
                if (OSValues.vU == mode.Id)
                    return;
                OSValues.vU = mode.Id;
                invalidateOSValues();
                // The theoretical price is recomputed eagerly here, after invalidation and before
                // notification, so listeners see the price for the new mode.
                updateTheoreticalPrice();
                fireDataChanged();
            }
        }

        //the default implementation returns the mode unchanged
        protected virtual AC.OSTheoreticalPriceMode MapTheoreticalPriceMode(AC.OSTheoreticalPriceMode original)
        {
            return original;
        }

        public Price UserDefinedTheoreticalPrice
        {
            get { return OSValues.vUDFValue; }
            set
            {
                if (OSValues.vUDFValue == value)
                    return;
                OSValues.vUDFValue = value;
                // The user price is always stored, but invalidation and the event happen only when
                // the recomputed theoretical price actually changes.
                if (updateTheoreticalPrice()) {
                    invalidateOSValues();
                    fireDataChanged();
                }
            }
        }

        public Price TheoreticalPrice
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vValue;
            }
        }

        public Price SingleProfit
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vSinglePL;
            }
        }

        public Price TotalProfit
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vTotalPL;
            }
        }

        protected bool IsTradingDaysOnly
        {
            get
            {
                return (bool)InnerInstrument.ReadFieldValue(SS.StandardRecordFields.IS_DTE_USES_TRDAYS);
            }
        }

        protected int InnerDte
        {
            get
            {
                // Trading-day or calendar-day days-to-expiry, chosen by the instrument's own
                // setting.
                return (int)InnerInstrument.ReadFieldValue(IsTradingDaysOnly ? SS.StandardRecordFields.DTE_TD : SS.StandardRecordFields.DTE);
            }
        }
        protected int InnerDpy
        {
            get
            {
                // Days-per-year basis matching InnerDte: 252 for trading days, 365 for calendar
                // days.
                return IsTradingDaysOnly ? 252 : 365;
            }
        }

        protected Price InnerStrike
        {
            get
            {
                return (Price)InnerInstrument.ReadFieldValue(SS.StandardRecordFields.STRIKE);
            }
        }

        public bool IsUserDTE
        {
            get { return Value.IsDefined(OSValues.vUserDTE); }
        }

        public int UserDTE
        {
            // Falls back to the instrument's days-to-expiry when no user value is defined; storing
            // an undefined value brings the fallback back.
            get { return IsUserDTE ? OSValues.vUserDTE : InnerDte; }
            set
            {
                if (OSValues.vUserDTE == value) return;
                OSValues.vUserDTE = value;
                invalidateOSValues();
                fireDataChanged();
            }
        }

        public bool IsUdfStrike
        {
            get { return Value.IsDefined(OSValues.vUserStrike); }
        }

        public Price UserStrike
        {
            // Same fallback rule as UserDTE, using the instrument strike.
            get { return IsUdfStrike ? OSValues.vUserStrike : InnerStrike; }
            set
            {
                if (OSValues.vUserStrike == value) return;
                OSValues.vUserStrike = value;
                invalidateOSValues();
                fireDataChanged();
            }
        }

        public TVolatility Volatility
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vImpVol;
            }
            set
            {
                // The setter stores the value without recalculating; the getter recalculates
                // first, so what it returns depends on recalculate.
                if (OSValues.vImpVol == value) //no actual changes
                    return;
                OSValues.vImpVol = value;
                invalidateOSValues();
                fireDataChanged();
            }
        }

        public TGreek Delta
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vDelta;
            }
        }

        public TGreek Gamma
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vGamma;
            }
        }

        public TGreek Rho
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vRho;
            }
        }

        public TGreek Theta
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vTheta;
            }
        }

        public TGreek Vega
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vVega;
            }
        }

        public TCurrency USD_PositionPrice
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vUSD_Price;
            }
        }

        public TCurrency USD_TheoreticalPrice
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vUSD_Value;
            }
        }

        public TCurrency USD_TotalProfit
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vUSD_TotalPL;
            }
        }

        public TCurrency USD_SingleProfit
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vUSD_SinglePL;
            }
        }

        public TCurrency USD_Theta
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vUSD_Theta;
            }
        }

        public TCurrency USD_Vega
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vUSD_Vega;
            }
        }

        public TCurrency USD_Delta
        {
            get
            {
                recalculateIfNeeded();
                return OSValues.vUSD_Delta;
            }
        }

        public TCurrency USD_Change
        {
            // Read through the field-reading path on live data, so it follows the field precedence
            // in readFieldValue instead of a stored OSValues entry.
            get { return (TCurrency) ReadFieldValue(AC.OSFields.USD_Change, false);}
        }

        protected virtual Price calcTheoreticalPrice(AC.OSTheoreticalPriceMode tpMode)
        {
            // The default yields undefined, which leaves TheoreticalPrice undefined unless a
            // derived type overrides it.
            return Price.UNDEFINED;   //must be overriden
        }

        protected virtual bool updateTheoreticalPrice()
        {
            Price p = calcTheoreticalPrice(TheoreticalPriceMode);
            // Two undefined prices count as equal here before the == test, which may not treat
            // them as equal, so no change is reported.
            if (p.IsUndefined() && OSValues.vValue.IsUndefined()) // don't break same-Undefined references
                return false;
            if (OSValues.vValue == p)       // undefined is a valid value of type Price!
                return false;
            // Returns true only when vValue was replaced; callers use it to decide whether to
            // notify.
            OSValues.vValue = p;
            return true;
        }

        protected virtual void onIsActiveChanged()
        {
            fireDataChanged();
            // Position listeners are told of an activity change only when the record holds a
            // non-zero quantity.
            if (PositionQuantity != 0)
                firePositionQuantityChanged();
        }

        public bool IsActive
        {
            get
            {
                return myIsActive;
            }

            set
            {
                // Setting the current state again raises no events.
                if (value == myIsActive)
                    return;
                myIsActive = value;
                onIsActiveChanged();
            }
        }
    }

}
