/*
 * Represents one futures position row. It keeps quantity, entry price, price-update mode and a
 * user-defined price in the shared OSValues store, moves them to and from NamedValues or import
 * rows, and derives profit, delta and currency figures from them. User edits go through
 * UpdateFieldValue, and IsUpdatableField decides which fields accept them. Each constructor and
 * each setUdfValues overload invalidates the cached values so that recalculate refills them.
 * recalculate picks a theoretical price through updateTheoreticalPrice and calcTheoreticalPrice,
 * then computes per-unit profit, total profit and the currency columns. Changes to the inner
 * instrument or to the options invalidate the values and fire a data-changed event.
 */
namespace DalleZo.Avalanche.OptionSource {
    using System;

    using DalleZo.Utility;
    using DalleZo.Utility.Serialization;

    using DalleZo.Avalanche.RecordSuite;
    using DalleZo.Avalanche.OptionSourceAnalytics;

    //================================================================================
    // OSFuturesRecord
    //================================================================================
    public class OSFuturesRecord : OSRecordBase {
        //------------------------------------------------------------------------------
        private static readonly string[] MONTH_STRINGS = { "Jan", "Feb", "Mar", "Apr", "May"
                                                         , "Jun", "Jul", "Aug", "Sep", "Oct"
                                                         , "Nov", "Dec" };

        /// <summary>
        /// Holds one letter per calendar month, indexed by month minus one, in the same order as
        /// MONTH_STRINGS; FormatMY reads it.
        /// </summary>
        private static readonly char[] MONTH_CHARS     = "FGHJKMNQUVXZ".ToCharArray();

        //------------------------------------------------------------------------------
        private ILinkStringCreator myValueLinkStringCreator;

        /// <summary>
        /// Set from outside. When IsTopmost is false, this flag makes the PC column show "U"
        /// instead of "F".
        /// </summary>
        private bool myIsUnderlying;

        /// <summary>
        /// Checked before IsUnderlying in the PC column, where it shows "UB"; it also appends "
        /// [Base]" to MYDisplay.
        /// </summary>
        private bool myIsTopmost;

        //------------------------------------------------------------------------------
        public OSFuturesRecord(OSInstrumentSource instrumentSource,
                               string symbol, ILinkStringCreator valueLinkStringCreator)
            : base(instrumentSource, symbol) {
            // Kept for GetDDELink and GetRTDLink, and handed on unchanged by Clone.
            this.myValueLinkStringCreator = valueLinkStringCreator;

            // Marks derived values stale so the next read recomputes them from the new inputs.
            base.invalidateOSValues();
        }

        public OSFuturesRecord(OSInstrumentSource instrumentSource,
                               NamedValues nvs, ILinkStringCreator valueLinkStringCreator)
            : base(instrumentSource, nvs) {
            this.myValueLinkStringCreator = valueLinkStringCreator;

            // Reads U, Qty, Price, Value and UDFValue, keeping the current value for any key that
            // is absent.
            this.setUdfValues(nvs);

            base.invalidateOSValues();
        }

        public OSFuturesRecord(OSInstrumentSource instrumentSource,
                               OSImportInfo.SRowInfo importRowInfo, ILinkStringCreator valueLinkStringCreator)
            : base(instrumentSource, importRowInfo) {
            this.myValueLinkStringCreator = valueLinkStringCreator;

            // Only import cells that are non-empty, non-zero or non-NaN replace current values;
            // Value and UDFValue are never taken from an import row.
            this.setUdfValues(importRowInfo);

            base.invalidateOSValues();
        }

        //------------------------------------------------------------------------------
        //getting and setting NamedValues
        protected override void getUdfValues(NamedValues nvs) {
            // Writes each value only when it differs from its default (Qty non-zero, U different
            // from the options' mode, prices defined), so saved output omits defaults and
            // clearUdfValues supplies them again.
            base.getUdfValues(nvs);

            nvs.AddIf("Qty"  , OSValues.vQty  , OSValues.vQty != 0);
            nvs.AddIf("U"    , OSValues.vU    , RecordSource.OSOptions.TheoreticalPriceMode.Id != OSValues.vU);
            nvs.AddIf("Price", OSValues.vPrice, OSValues.vPrice.IsDefined());
            nvs.AddIf("Value", OSValues.vValue, OSValues.vValue.IsDefined());
            nvs.AddIf("UDFValue", OSValues.vUDFValue, OSValues.vUDFValue.IsDefined());
        }

        protected override void setUdfValues(NamedValues nvs) {
            base.setUdfValues(nvs);

            // Each key falls back to the current value when missing; the Price casts assume the
            // stored object is a Price.
            OSValues.vU        = nvs.SafeGetString("U"        , OSValues.vU);
            OSValues.vQty      = nvs.SafeGetInt32 ("Qty"      , OSValues.vQty);
            OSValues.vPrice    = (Price)nvs.SafeGet("Price"    , OSValues.vPrice);
            OSValues.vValue    = (Price)nvs.SafeGet("Value"    , OSValues.vValue);
            OSValues.vUDFValue = (Price)nvs.SafeGet("UDFValue" , OSValues.vUDFValue);

            // Inputs may have changed, so cached profit and currency values must be recomputed.
            base.invalidateOSValues();
        }

        protected override void setUdfValues(OSImportInfo.SRowInfo importRowInfo) {
            base.setUdfValues(importRowInfo);

            // An empty update mode leaves the current mode in place.
            if (!String.IsNullOrEmpty(importRowInfo.UpdateMode)) {
                OSValues.vU     = importRowInfo.UpdateMode;
            }

            // A zero Qty in an import row means "no value", so an import cannot reset the quantity
            // to zero.
            if (importRowInfo.Qty != 0) {
                OSValues.vQty   = importRowInfo.Qty;
            }

            // NaN marks a missing price cell.
            if (!Double.IsNaN(importRowInfo.Price)) {
                OSValues.vPrice = new Price(importRowInfo.Price);
            }
        }

        protected override void clearUdfValues() {
            base.clearUdfValues();

            // The default mode comes from the source options, matching the default that
            // getUdfValues leaves out.
            OSValues.vU        = RecordSource.OSOptions.TheoreticalPriceMode.Id;

            OSValues.vQty      = 0;

            OSValues.vPrice    = Price.UNDEFINED;
            OSValues.vValue    = Price.UNDEFINED;
            OSValues.vUDFValue = Price.UNDEFINED;
        }

        //------------------------------------------------------------------------------
        private OSAFuturesInput getFuturesInput() {
            // Builds a fresh input object on each call from the record's current position, mode
            // and user-defined price.
            OSAFuturesInput result = new OSAFuturesInput();

            result.Symbol     = new SymbolName(Symbol);
            
            result.PositionQty   = PositionQuantity;
            result.PositionPrice = PositionPrice;
            result.UpdateMode    = TheoreticalPriceMode;
            result.UdfValue      = UserDefinedTheoreticalPrice;

            return result;
        }

        public override string GetDDELink(RecordField fld) {
            // Both link methods pass the same freshly built input, so links reflect the state at
            // the moment of the call.
            return myValueLinkStringCreator.CreateLinkString(getFuturesInput(), fld);
        }

        public override string GetRTDLink(RecordField fld) {
            return myValueLinkStringCreator.CreateRtdLinkString(false, getFuturesInput(), fld);
        }

        //------------------------------------------------------------------------------
        public override String RecordType {
            // "U" is also the marker that ParseLegacySignature looks for as an optional first
            // token.
            get { return("U"); }
        }

        //------------------------------------------------------------------------------
        public override void Dispose() {
            base.Dispose();
        }

        //------------------------------------------------------------------------------
        public OSFuturesRecord Clone() {
            // Cloning goes through a NamedValues round trip, so the copy is built by the same
            // setUdfValues path as a loaded record and shares the link creator instance.
            return(new OSFuturesRecord(this.RecordSource,
                                       this.GetValuesForClone(),
                                       this.myValueLinkStringCreator));
        }

        //------------------------------------------------------------------------------
        public static NamedValues ParseLegacySignature(string nvsName, string signature) {
            NamedValues result = new NamedValues(nvsName);
            SignatureAnalyzer analyzer = new SignatureAnalyzer(signature);

            // Index of the next token. The read order fixes the layout: an optional "U" plus
            // record id, then symbol, quantity, price, update mode and user-defined price.
            int oldId = 0;

            string oldRecType = "U";

            long oldRecId;
            // With tokens "U","7","X",… the id is 7 and the symbol is read at index 2; without a
            // leading "U", index 0 is the symbol and the id becomes 0.
            if (analyzer[oldId] == "U") {
                oldId++;
                oldRecId      = analyzer.GetLong(oldId++);
            } else {
                oldRecId      = 0;
            }

            string oldSymbol  = analyzer[oldId++];
            // An empty symbol becomes null so that AddIfNotNull leaves the Symbol key out.
            if (oldSymbol == "") {
                oldSymbol = null;
            }

            // A missing or unparsable quantity falls back to 0.
            int oldQty        = analyzer.GetInt(oldId++, 0);
            Price oldPrice    = analyzer.GetPrice(oldId++);
            OSTheoreticalPriceMode oldUpdateMode
                              = analyzer.GetTheoreticalPriceMode(oldId++);
            Price oldUdfValue = analyzer.GetPrice(oldId++);

            //------------------------------------------------------------------------------
            result.Add("RecordType"	, oldRecType);
            // The record type is written as "U" whatever the signature held.
            result.Add("RecordId"	, oldRecId);

            result.AddIfNotNull("Symbol", oldSymbol);

            // Stored as the mode Id string, the form setUdfValues reads back with SafeGetString.
            result.Add("U"			, oldUpdateMode .Id);

            result.Add("Qty"		, oldQty);
            result.Add("Price"		, oldPrice);
           
            // legacy signature - not consider <uValue>

            result.Add("UDFValue"	, oldUdfValue);

            return result;
        }

        //------------------------------------------------------------------------------
        protected override string FormatFieldValue(RecordField fld, object fldValue) {
            // A zero quantity displays blank; ParseFieldValue turns "" back into 0, so display and
            // parse round-trip.
            if (fld == OSFields.Qty) {
                if ((int)fldValue == 0) {
                    return("");
                }
            }

            if (fld == OSFields.U) {
                // U holds a mode Id string, shown to the user as that mode's description.
                return(OSTheoreticalPriceMode.FromId((string)fldValue).Description);
            }

            if (fld.FieldType == typeof(Price)) {
                return FormatDef.Format((Price)fldValue, RecordSource.OSOptions.ValueDisplayFormat);
            }
            if (fld.FieldType == typeof(TGreek)) {
                return FormatDef.Format((TGreek)fldValue, RecordSource.OSOptions.GreekDisplayFormat);
            }

            // Types not handled above are formatted by the inner instrument.
            return InnerInstrument.FormatFieldValue(fldValue);
        }

        //------------------------------------------------------------------------------
        public override String ReadFormattedFieldValue(RecordField fld, bool useSnapshotData) {
            //------------------------------------------------------------------------------
            if (fld == StandardRecordFields.SYMBOL) {
                // The symbol column shows the month/year text chosen by the options' MY column
                // format.
                return(MYDisplay);
            }

            if (fld == OSFields.DTE_OS) {
                // The instrument's flag decides which of its two days-to-expiration fields is
                // shown.
                bool fIsDteUsesTrDays = (bool)InnerInstrument.ReadFieldValue
                    (StandardRecordFields.IS_DTE_USES_TRDAYS);

                object fldValue = InnerInstrument.ReadFieldValue
                    (fIsDteUsesTrDays ? StandardRecordFields.DTE_TD : StandardRecordFields.DTE);

                return(FormatFieldValue(fld, fldValue));
            }

            if (fld == OSFields.PC) {
                // IsTopmost takes priority over IsUnderlying. This only affects display, because
                // recalculate always stores "F" in vPC.
                if (this.IsTopmost) {
                    return("UB");
                } else
                if (this.IsUnderlying) {
                    return("U");
                } else {
                    return("F");
                }
            }

            return base.ReadFormattedFieldValue(fld, useSnapshotData);
        }

        //------------------------------------------------------------------------------
        protected override object ParseFieldValue(RecordField fld, string strValue) {
            // A blank quantity cell parses as 0, mirroring FormatFieldValue.
            if (fld == OSFields.Qty) {
                if (strValue == "") {
                    return 0;
                }
            }

            // Dispatches on the field's declared type; the double, int and long branches throw on
            // malformed text.
            if (fld.FieldType == typeof(Price)) {
                return FormatDef.ParsePrice(strValue);
            }

            if (fld.FieldType == typeof(TGreek)) {
                return TGreek.Parse(strValue);
            }
            if (fld.FieldType == typeof(TVolatility)) {
                return TVolatility.Parse(strValue);
            }
            if (fld.FieldType == typeof(TCurrency)) {
                return TCurrency.Parse(strValue);
            }

            if (fld.FieldType == typeof(double)) {
                return double.Parse(strValue);
            }
            if (fld.FieldType == typeof(int)) {
                return int.Parse(strValue);
            }
            if (fld.FieldType == typeof(long)) {
                return long.Parse(strValue);
            }
            if (fld.FieldType == typeof(string)) {
                return strValue;
            }

            // Field types not listed get their undefined value instead of a parse.
            return Value.GetUndefinedFor(fld.FieldType);
        }

        //------------------------------------------------------------------------------
        public override bool IsUpdatableField(RecordField fld) {
            //--------------------------------------
            if (fld == OSFields.Qty) { return true; }

            //--------------------------------------
            if (fld == OSFields.Price) { return true; }
            // The update mode is always editable; UpdateFieldValue still rejects modes not allowed
            // for non-options.
            if (fld == OSFields.U    ) { return true; }

            // Value is editable only in user-defined mode; UpdateFieldValue stores it in any mode
            // but returns false otherwise.
            if (fld == OSFields.Value) {
                //--- теоретическая ---
                if (this.TheoreticalPriceMode.IsUserDefined) {
                    return(true);
                }
            }

            //--------------------------------------
            return false;
        }

        //------------------------------------------------------------------------------
        /// <returns>true - если данное поле обновилось</returns>
        public override Boolean UpdateFieldValue(RecordField fld, object fldValue) {
            OSTheoreticalPriceMode  updateMode;

            //--- кол-во ---
            if (fld == OSFields.Qty) {
                // A non-zero quantity with an undefined entry price takes the current theoretical
                // price as its entry. For example, quantity 5 with theoretical price 101.5 gives
                // entry 101.5 and a per-unit profit of zero.
                PositionQuantity = (int)fldValue;

                if (PositionQuantity != 0) {
                    Price posPrice = PositionPrice;

                    if (posPrice.IsUndefined()) {
                        PositionPrice = this.TheoreticalPrice;
                    }
                }

                return true;
            }

            //--- цена ---
            if (fld == OSFields.Price) {
                // The new entry price is taken as given, even if undefined.
                PositionPrice = (Price)fldValue;

                return true;
            }

            //--- теоретическая ---
            if (fld == OSFields.U) {
                // Mapping happens first, so modes that become Recent pass the allowed-mode check.
                updateMode = MapTheoreticalPriceMode
                    (OSTheoreticalPriceMode.Find((String)fldValue));

                // A rejected mode leaves the current mode unchanged and reports no update.
                if (!IsAllowedTheoreticalPriceMode(updateMode)) {
                    return(false);
                }

                this.TheoreticalPriceMode = updateMode;

                //--------------------------------------
                if (UserDefinedTheoreticalPrice.IsUndefined()) {
                    // The RECENT field seeds the user-defined price only when none is set, so
                    // switching modes keeps an existing user value.
                    this.UserDefinedTheoreticalPrice = (Price)InnerInstrument
                        .ReadFieldValue(StandardRecordFields.RECENT);
                }

                return true;
            }

            if (fld == OSFields.Value) {
                // The value is stored in any mode; the return value reports whether it affects the
                // current mode.
                this.UserDefinedTheoreticalPrice = (Price)fldValue;

                return(this.TheoreticalPriceMode.IsUserDefined);
            }

            //--------------------------------------
            return false;
        }

        //------------------------------------------------------------------------------
        protected override OSTheoreticalPriceMode MapTheoreticalPriceMode(OSTheoreticalPriceMode original) {
            // The three option-oriented kinds of mode (UDF IV, old set IV, theoretical value) all
            // fall back to Recent for a futures record.
            if (original.IsFromUdfIV) {
                return(OSTheoreticalPriceMode.Recent);
            }

            if (original.IsFromOldSetIV) {
                return(OSTheoreticalPriceMode.Recent);
            }

            if (original.IsThValue) {
                return(OSTheoreticalPriceMode.Recent);
            }

            return(original);
        }

        //------------------------------------------------------------------------------
        private bool IsAllowedTheoreticalPriceMode(OSTheoreticalPriceMode priceMode) {
            // Linear search comparing Ids against the modes listed for non-option records.
            foreach (OSTheoreticalPriceMode otpMode in OSTheoreticalPriceMode.AllForNonOption) {
                if (otpMode.Id == priceMode.Id) {
                    return(true);
                }
            }

            //--------------------------------------
            return false;
        }

        //------------------------------------------------------------------------------
        public override void UpdateSum(bool ignoreQuantity,
                                       Price futuresPrice, Date valuationDate, TVolatility vol, TVolatility volChg,
                                       ref OSYValue sum) {
            // ignoreQuantity counts a single unit; a zero quantity contributes nothing to the sum.
            int qty = ignoreQuantity ? 1 : PositionQuantity;
            if (qty == 0) return;

            // A defined futures price from the caller overrides the record's own theoretical
            // price.
            Price curPrice = futuresPrice.IsUndefined() ? this.TheoreticalPrice : futuresPrice;

            // Per-unit difference without the sign of the quantity. The quantity goes to add
            // separately, unlike recalculate, which applies Math.Sign itself.
            double singlePL = curPrice.AsDouble - this.PositionPrice.AsDouble;
            Price  singlePLPrice = new Price(singlePL);

            TCurrency singleUSD = this.calcInCurrency(singlePLPrice);

            add(ref sum.Profit    , singlePL       , qty);
            add(ref sum.USD_Profit, singleUSD      , qty);

            // The record's delta is added with the same quantity weighting as profit.
            add(ref sum.Delta     , this.Delta     , qty);
        }

        //------------------------------------------------------------------------------
        protected override void OnInnerInstrumentContentChanged(Object sender, EventArgs e) {
            // Events fire only when updateTheoreticalPrice reports a change, so unrelated
            // instrument updates cause no redraw.
            if (this.updateTheoreticalPrice()) {
                this.invalidateOSValues();
                this.fireDataChanged();
            }
        }

        protected override void OnInnerInstrumentStatusChanged(StatusSource source) {
            if (this.updateTheoreticalPrice()) {
                this.invalidateOSValues();
                this.fireDataChanged();
            }
        }

        protected override void OnOSOptionsChanged(OSInstrumentSource source) {
            // Options drive the default mode and the display formats, so any options change
            // invalidates and notifies without first checking the price.
            this.invalidateOSValues();

            this.fireDataChanged();
        }

        //--------------------------------------
        protected override Price calcTheoreticalPrice(OSTheoreticalPriceMode tpMode) {
            //--- рыночная ---
            if (this.TheoreticalPriceMode.IsMarket) {
                // The check uses the record's stored mode, not tpMode, so market mode wins
                // whatever mode is passed in.
                return (Price)InnerInstrument.ReadFieldValue
                    (StandardRecordFields.MARKET);
            }

            //--- теоретическая ---
            if (tpMode.IsUserDefined  ) { return this.UserDefinedTheoreticalPrice; } else
            if (tpMode.IsRecordField  ) { return (Price)InnerInstrument
                                                  .ReadFieldValue(tpMode.GetRecordField());
            }

            //--- закончили ---
            return Price.UNDEFINED;
        }

        //--------------------------------------
        private void calcUSD() {
            // Converts values filled earlier in recalculate, so it must run after profit and delta
            // are set.
            OSValues.vUSD_Price     = this.calcInCurrency(OSValues.vPrice);
            OSValues.vUSD_Value     = this.calcInCurrency(OSValues.vValue);
            OSValues.vUSD_SinglePL  = this.calcInCurrency(OSValues.vSinglePL);
            OSValues.vUSD_TotalPL   = this.calcInCurrency(OSValues.vTotalPL);
            OSValues.vUSD_Theta     = this.calcInCurrency(OSValues.vTheta);
            OSValues.vUSD_Vega      = this.calcInCurrency(OSValues.vVega);
            OSValues.vUSD_Delta     = this.calcInCurrency(OSValues.vDelta);
        }

        protected override void recalculate() {
            // vPC is always "F" here; the PC column text comes from ReadFormattedFieldValue
            // instead.
            OSValues.vPC = "F";

            // Must run before the profit lines, which read TheoreticalPrice.
            this.updateTheoreticalPrice();

            //--- прибыль ---
            OSValues.vSinglePL.AsDouble
                = Math.Sign(PositionQuantity)
                * (this.TheoreticalPrice.AsDouble - this.PositionPrice.AsDouble);

            // With quantity -3, theoretical 98 and entry 100, SinglePL is -1 × (98 − 100) = 2, so
            // a short position gains when the price falls; TotalPL is 3 × SingleProfit.
            OSValues.vTotalPL.AsDouble
                = Math.Abs(PositionQuantity) * SingleProfit.AsDouble;

            // Per-unit delta of a futures record is fixed at 1.
            OSValues.vDelta.DoubleValue = 1.0d;

            //--- /USD ---
            this.calcUSD();
        }

        //------------------------------------------------------------------------------
        public String MYDisplay {
            get {
                // Without a record source there are no options to choose a format, so the text is
                // empty.
                if (RecordSource == null) { return(""); }

                String result;

                OSMYColumnFormat fmt = RecordSource.OSOptions.MYColumnFormat;

                if (fmt.IsSymbolName) {
                    result = InnerInstrument.ShortErgonomicName; 
                } else
                if (fmt == OSMYColumnFormat.MY) {
                    result = this.MY; 
                } else
                if (fmt == OSMYColumnFormat.MonthYear) {
                    result = this.MonthAndYear;
                } else {
                    // A format not handled above shows "???".
                    result = "???"; 
                }

                if (IsTopmost) {
                    result += " [Base]";
                }

                return(result);
            }
        }

        public Date ExpDate {
            get {
                // Reads the expiration without snapshot data.
                return (Date)ReadFieldValue(StandardRecordFields.EXPIRATION, false);
            }
        }

        public int Month {
            get {
                // A month parsed from the name (zero or more) takes precedence over the expiration
                // date. An undefined expiration gives 0, which both formatters turn into "".
                if (myExpMonthFromName >= 0) { return(myExpMonthFromName); }

                Date expDate = this.ExpDate;
                if (expDate != Value.UndefinedDate) {
                    return(expDate.Month);
                } else {
                    return(0);
                }
            }
        }

        public int Year {
            get {
                // Same precedence as Month: the year from the name, then the expiration year, then
                // 0.
                if (myExpYearFromName >= 0) { return(myExpYearFromName); }

                Date expDate = this.ExpDate;
                if (expDate != Value.UndefinedDate) {
                    return(expDate.Year);
                } else {
                    return(0);
                }
            }
        }

        public static String FormatMonthAndYear(int month, int year) {
            // Months outside 1–12, including the 0 that Month gives when no expiration is known,
            // produce "".
            if ((month < 1) || (month > 12)) return "";

            // Month 2 and year 47 give "Feb 47"; the year is printed in full.
            return(MONTH_STRINGS[month - 1] + " " + year.ToString());
        }

        public static String FormatMY(int month, int year) {
            if ((month < 1) || (month > 12)) return "";

            String strYear = year.ToString();
            // Only the last digit of the year is kept: year 47 becomes "7", and a negative year
            // such as -5 becomes "5".
            if (strYear.Length > 0) {
                strYear = strYear.Substring(strYear.Length - 1);
            }

            // Month 3 and year 47 give 'H' plus "7", which is "H7".
            return(MONTH_CHARS[month - 1] + strYear);
        }

        public String MonthAndYear {
            get { return(FormatMonthAndYear(this.Month, this.Year)); }
        }

        public String MY {
            get { return(FormatMY(this.Month, this.Year)); }
        }

        public bool IsUnderlying {
            get { return(myIsUnderlying); }
            set { myIsUnderlying = value; }
        }

        public bool IsTopmost {
            get { return(myIsTopmost); }
            set { myIsTopmost = value; }
        }
    }
}
