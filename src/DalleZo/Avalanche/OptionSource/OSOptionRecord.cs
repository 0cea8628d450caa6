/*
 * Represents an option position tied to a futures underlier record. It stores user-entered values
 * (quantity, entry price, update mode, user theoretical value, implied volatility, DTE, strike and
 * valuation date) in NamedValues and reads them back, and it derives the theoretical price, P/L,
 * Greeks and currency values through a Black-Scholes calculator. Changes to the inner instrument,
 * the source options or the underlier all go through onAnyInputChanged, which clears cached values
 * and raises DataChanged; recalculate later fills them in again. One calculator serves the
 * record's own values, and a second one is reused for scenario overrides in UpdateSum. Days to
 * expiry come from the user valuation date if set, else the user DTE, else the instrument.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.InstrumentSuite;

namespace DalleZo.Avalanche.OptionSource
{
  /// <summary>
  /// An OptionSource option record.
  /// Uses BSCalculator for Black-Scholes model calculations.
  /// </summary>
  public class OSOptionRecord : OSRecordBase
  {
    private ILinkStringCreator myValueLinkStringCreator;
    /// <summary>
    /// Each constructor subscribes to this record's DataChanged and Dispose unsubscribes; after
    /// Dispose it is null and calcTheoreticalPrice returns an undefined price.
    /// </summary>
    private OSFuturesRecord myUnderlier;

    /// <summary>
    /// calculateBS returns at once while this is true; invalidateBS sets it false.
    /// </summary>
    private bool myBSCalculatorInputValid;
    /// <summary>
    /// Set true only when the inner instrument reports SUCCESS, is an option and calculateBS has
    /// run its full calculation.
    /// </summary>
    private bool myBSCalculatorOutputValid;

    /// <summary>
    /// Holds the record's own Black-Scholes inputs and outputs, which calcGreeks copies into
    /// OSValues.
    /// </summary>
    private BSCalculatorRecord myBSCalculator = new BSCalculatorRecord();
    /// <summary>
    /// Scratch calculator for scenario runs from UpdateSum; it is fully reconfigured on every call,
    /// so scenario inputs never leak into the record's own results.
    /// </summary>
    private BSCalculatorRecord myBSCalculatorExt = new BSCalculatorRecord();

    /// <summary>
    /// Created on first use by getWorkdayChecker and disposed in Dispose.
    /// </summary>
    private IWorkdayChecker myWorkdayChecker;

    /// <summary>
    /// UndefinedDate means no user valuation date; MasterDTE and IsUpdatableField both depend on
    /// whether this is defined.
    /// </summary>
    private Date myUserValuationDate = Value.UndefinedDate;

    /// <summary>
    /// Indexed by month - 1 in FormatMonthAndYear.
    /// </summary>
    private static readonly string[] MONTH_STRINGS = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
    /// <summary>
    /// Standard futures month codes, January to December, indexed by month - 1 in FormatMY.
    /// </summary>
    private static readonly char[] MONTH_CHARS = "FGHJKMNQUVXZ".ToCharArray();


    /// <summary>
    /// Constructs a new OSOptionRecord instance for a DDE/RTD request.
    /// </summary>
    public OSOptionRecord(OSInstrumentSource instrumentSource, OSFuturesRecord underlier, string symbol, ILinkStringCreator valueLinkStringCreator)
      : base(instrumentSource, symbol) {
      // Must not be null, because the next lines subscribe to its events.
      Param.NotNull(underlier);

      myUnderlier = underlier;
      // Any change in the underlier triggers onAnyInputChanged for this option, since the option
      // price depends on the underlier's theoretical price.
      myUnderlier.DataChanged += OnUnderlier_DataChanged;

      myValueLinkStringCreator = valueLinkStringCreator;

      // The request constructor computes a theoretical price at once; the import constructors load
      // stored user values instead.
      updateTheoreticalPrice();
      invalidateOSValues();
    }

    /// <summary>
    /// Constructs a new OSOptionRecord instance for import (from .oso file).
    /// </summary>
    public OSOptionRecord(OSInstrumentSource instrumentSource, OSFuturesRecord underlier, NamedValues nvs, ILinkStringCreator valueLinkStringCreator)
      : base(instrumentSource, nvs) {
      Param.NotNull(underlier);

      myUnderlier = underlier;
      myUnderlier.DataChanged += OnUnderlier_DataChanged;

      myValueLinkStringCreator = valueLinkStringCreator;

      // Restores the persisted user values; setUdfValues invalidates as well, so the following
      // call is repeated but harmless.
      setUdfValues(nvs);
      invalidateOSValues();
    }

    /// <summary>
    /// Constructs a new OSOptionRecord instance for import of records.
    /// </summary>
    public OSOptionRecord(OSInstrumentSource instrumentSource, OSFuturesRecord underlier, OSImportInfo.SRowInfo importRowInfo, ILinkStringCreator valueLinkStringCreator)
      : base(instrumentSource, importRowInfo) {
      Param.NotNull(underlier);

      myUnderlier = underlier;
      myUnderlier.DataChanged += OnUnderlier_DataChanged;

      myValueLinkStringCreator = valueLinkStringCreator;

      setUdfValues(importRowInfo);
      invalidateOSValues();
    }

    protected override void getBaseValues(NamedValues nvs, bool skipRecordId) {
      base.getBaseValues(nvs, skipRecordId);

      // Persisting the underlier id lets a later import reconnect the record to its underlier
      // through ExtractUnderlierRecordId.
      nvs.Add("UnderlierRecordId", UnderlierRecordId);
    }

    protected override void getUdfValues(NamedValues nvs) {
      base.getUdfValues(nvs);

      // AddIf writes a key only when its condition holds, so default values are left out: quantity
      // 0, an update mode equal to the source's default mode, undefined prices and volatility, and
      // an undefined DTE, strike or valuation date.
      nvs.AddIf("Qty", OSValues.vQty, OSValues.vQty != 0);
      nvs.AddIf("U", OSValues.vU, RecordSource.OSOptions.TheoreticalPriceMode.Id != OSValues.vU);
      nvs.AddIf("Price", OSValues.vPrice, OSValues.vPrice.IsDefined());
      nvs.AddIf("Value", OSValues.vValue, OSValues.vValue.IsDefined());
      nvs.AddIf("UDFValue", OSValues.vUDFValue, OSValues.vUDFValue.IsDefined());
      nvs.AddIf("UDFImpVol", OSValues.vImpVol, OSValues.vImpVol.IsDefined());
      nvs.AddIf("UserDTE", OSValues.vUserDTE, Value.IsDefined(OSValues.vUserDTE));
      nvs.AddIf("UserStrike", OSValues.vUserStrike, Value.IsDefined(OSValues.vUserStrike));
      nvs.AddIf("UserValuationDate", myUserValuationDate, myUserValuationDate.IsDefined);
    }

    protected override void setUdfValues(NamedValues nvs) {
      base.setUdfValues(nvs);
      // Each SafeGet uses the current value as its fallback, so a missing key keeps whatever value
      // the record already holds.
      OSValues.vQty = nvs.SafeGetInt32("Qty", OSValues.vQty);
      OSValues.vU = nvs.SafeGetString("U", OSValues.vU);
      OSValues.vPrice = (Price)nvs.SafeGet("Price", OSValues.vPrice);
      OSValues.vValue = (Price)nvs.SafeGet("Value", OSValues.vValue);
      OSValues.vUDFValue = (Price)nvs.SafeGet("UDFValue", OSValues.vUDFValue);
      OSValues.vImpVol = (TVolatility)nvs.SafeGet("UDFImpVol", OSValues.vImpVol);
      OSValues.vUserDTE = nvs.SafeGetInt32("UserDTE", OSValues.vUserDTE);
      OSValues.vUserStrike = (Price)nvs.SafeGet("UserStrike", OSValues.vUserStrike);
      myUserValuationDate = (Date)nvs.SafeGet("UserValuationDate", myUserValuationDate);

      invalidateOSValues();
    }

    protected override void setUdfValues(OSImportInfo.SRowInfo importRowInfo) {
      base.setUdfValues(importRowInfo);
      // An import row overrides only what it actually carries: an empty update mode, zero quantity
      // or NaN price or strike count as absent and leave the current value alone.
      if (!String.IsNullOrEmpty(importRowInfo.UpdateMode))
        OSValues.vU = importRowInfo.UpdateMode;
      if (importRowInfo.Qty != 0)
        OSValues.vQty = importRowInfo.Qty;
      if (!Double.IsNaN(importRowInfo.Price))
        OSValues.vPrice = new Price(importRowInfo.Price);
      if (!Double.IsNaN(importRowInfo.Strike))
        OSValues.vUserStrike = new Price(importRowInfo.Strike);
      invalidateOSValues();
    }

    protected override void clearUdfValues() {
      base.clearUdfValues();

      OSValues.vQty = 0;
      // The default update mode is the source's theoretical price mode; getUdfValues compares
      // against it to decide whether to write "U".
      OSValues.vU = RecordSource.OSOptions.TheoreticalPriceMode.Id;
      OSValues.vPrice = Price.UNDEFINED;
      OSValues.vValue = Price.UNDEFINED;
      OSValues.vUDFValue = Price.UNDEFINED;
      OSValues.vImpVol = TVolatility.UNDEFINED;
      // Int32.MinValue is the undefined DTE marker used throughout this class (see ParseFieldValue
      // and ValuationDateDte).
      OSValues.vUserDTE = Int32.MinValue;
      OSValues.vUserStrike = Price.UNDEFINED;
      myUserValuationDate = Value.UndefinedDate;

      invalidateOSValues();
    }

    /// <summary>
    /// Builds a fresh snapshot of every pricing input on each call, so a DDE or RTD link string
    /// always reflects the current options and user values.
    /// </summary>
    private OSAOptionInput getOptionInput() {
      return new OSAOptionInput() {
        OptionSymbol = new SymbolName(Symbol), //used in LinkString for RTD
        UnderlierSymbol = new SymbolName(UnderlierSymbol), //used in LinkString for RTD

        InterestRate = RecordSource.OSOptions.InterestRate,
        DividendRate = RecordSource.OSOptions.DividendRate,

        UnderlierUpdateMode = Underlier.TheoreticalPriceMode,
        UnderlierUdfValue = Underlier.UserDefinedTheoreticalPrice,

        OptionUpdateMode = TheoreticalPriceMode,
        OptionUdfValue = UserDefinedTheoreticalPrice,
        UdfVolatility = Volatility,
        IsUdfValuationDate = IsUserValuationDate, UdfValuationDate = UserValuationDate,
        IsUdfDTE = IsUserDTE, UdfDTE = UserDTE,

        PositionQty = PositionQuantity,
        PositionPrice = PositionPrice,

        ThetaMultiplier = RecordSource.OSOptions.ThetaMultiplier,
        GammaMultiplierExp = RecordSource.OSOptions.GammaMultiplierExp
      };
    }

    public override string GetDDELink(RecordField fld) {
      return myValueLinkStringCreator.CreateLinkString(getOptionInput(), fld);
    }

    public override string GetRTDLink(RecordField fld) {
      return myValueLinkStringCreator.CreateRtdLinkString(false, getOptionInput(), fld);
    }

    public static bool ExtractIsOptionRecord(NamedValues nvs) {
      // "O" is the record-type tag this class reports through RecordType and writes in
      // ParseLegacySignature.
      return ExtractRecordType(nvs) == "O";
    }

    public static long ExtractUnderlierRecordId(NamedValues nvs) {
      return nvs.GetInt64("UnderlierRecordId");
    }

    internal OSFuturesRecord Underlier {
      get { return myUnderlier; }
    }

    /// <summary>
    /// The record-id of our underlier record.
    /// </summary>
    public long UnderlierRecordId {
      get { return myUnderlier.RecordId; }
    }

    public string UnderlierSymbol {
      get { return myUnderlier.Symbol; }
    }

    public override string RecordType {
      get { return "O"; }
    }

    /// <summary>
    /// Releases the workday checker and detaches from the underlier before base disposal, so later
    /// underlier events no longer reach this record.
    /// </summary>
    public override void Dispose() {
      if (myWorkdayChecker != null) {
        myWorkdayChecker.Dispose();
        myWorkdayChecker = null;
      }
      if (myUnderlier != null) {
        myUnderlier.DataChanged -= OnUnderlier_DataChanged;
        myUnderlier = null;
      }

      base.Dispose();
    }

    public OSOptionRecord Clone() {
      // The clone shares the same underlier and link creator and gets its values through the
      // NamedValues import constructor, which also subscribes it to the underlier.
      return new OSOptionRecord(RecordSource, myUnderlier, GetValuesForClone(), myValueLinkStringCreator);
    }

    /// <summary>
    /// Reads the tokens of a legacy signature by position. An optional leading "O" followed by a
    /// record id comes first; for example, tokens starting "O", "42" give recId 42 and put the
    /// symbol at index 2, while without the "O" recId stays 0 and the symbol is token 0. After the
    /// symbol come quantity (default 0), price, price mode, user theoretical price and volatility.
    /// </summary>
    public static NamedValues ParseLegacySignature(string nvsName, string signature, long underlierRecordId) {
      NamedValues nvs = new NamedValues(nvsName);

      SignatureAnalyzer sa = new SignatureAnalyzer(signature);
      int n = 0;

      string recType = "O";
      long recId = 0L;
      if (sa[n] == "O") {
        n++;
        recId = sa.GetLong(n++);
      }
      string sym = sa[n++];
      // An empty symbol becomes null, so AddIfNotNull leaves the Symbol key out.
      if (sym == "") sym = null;
      int qty = sa.GetInt(n++, 0);
      Price price = sa.GetPrice(n++);
      OSTheoreticalPriceMode priceMode = sa.GetTheoreticalPriceMode(n++);
      Price udfTheoPrice = sa.GetPrice(n++);
      TVolatility volatility = sa.GetVolatility(n++);

      nvs.Add("RecordType", recType);
      nvs.Add("RecordId", recId);
      nvs.AddIfNotNull("Symbol", sym);
      nvs.Add("U", priceMode.Id);
      nvs.Add("Qty", qty);
      nvs.Add("Price", price);
      nvs.Add("UDFValue", udfTheoPrice);
      nvs.Add("UDFImpVol", volatility);
      // The underlier id comes from the caller, not from the signature.
      nvs.Add("UnderlierRecordId", underlierRecordId);

      return nvs;
    }

    #region Formatting

    protected override string FormatFieldValue(RecordField fld, object fldValue) {
      // A zero quantity is shown as blank; ParseFieldValue turns a blank back into 0.
      if (fld == OSFields.Qty && (int)fldValue == 0) {
        return "";
      }
      // A defined user DTE is shown as entered. Otherwise the instrument's DTE is shown, in
      // trading days or calendar days according to IS_DTE_USES_TRDAYS, and an undefined value
      // appears as blank.
      if (fld == OSFields.DTE_OS) {
        int udfDte = (int)fldValue;
        if (Value.IsDefined(udfDte)) {
          return udfDte.ToString();
        }

        bool isDteTradingDays = (bool)InnerInstrument.ReadFieldValue(StandardRecordFields.IS_DTE_USES_TRDAYS);

        int recDte = (int)InnerInstrument.ReadFieldValue(isDteTradingDays ? StandardRecordFields.DTE_TD : StandardRecordFields.DTE);
        return Value.IsUndefined(recDte) ? "" : recDte.ToString();
      }
      if (fld == OSFields.U) {
        // The update mode is stored as an id string and shown as its description.
        return OSTheoreticalPriceMode.FromId((string)fldValue).Description;
      }
      if (fld.FieldType == typeof(Price)) {
        return FormatDef.Format((Price)fldValue, RecordSource.OSOptions.ValueDisplayFormat);
      }
      if (fld.FieldType == typeof(TGreek)) {
        return FormatDef.Format((TGreek)fldValue, RecordSource.OSOptions.GreekDisplayFormat);
      }
      // Fields not handled above use the inner instrument's formatting.
      return InnerInstrument.FormatFieldValue(fldValue);
    }

    /// <summary>
    /// Reverses FormatFieldValue for Qty and DTE: a blank parses to 0 and to the undefined DTE
    /// marker. Other values are parsed by field type, and the Double, Int32 and Int64 Parse calls
    /// throw on malformed text. An unrecognised field type yields the undefined value for that
    /// type.
    /// </summary>
    protected override object ParseFieldValue(RecordField fld, string strValue) {
      if (fld == OSFields.Qty && strValue == "") {//empty-->0
        return 0;
      }
      if (fld == OSFields.DTE_OS && strValue == "") { //empty-->undefined
        return Int32.MinValue;
      }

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
      if (fld.FieldType == typeof(Double)) {
        return Double.Parse(strValue);
      }
      if (fld.FieldType == typeof(Int32)) {
        return Int32.Parse(strValue);
      }
      if (fld.FieldType == typeof(Int64)) {
        return Int64.Parse(strValue);
      }
      if (fld.FieldType == typeof(String)) {
        return strValue;
      }
      return Value.GetUndefinedFor(fld.FieldType);
    }

    #endregion Formatting

    #region IUpdatableRecord members

    /// <summary>
    /// DTE is editable only without a user valuation date, because MasterDTE gives the valuation
    /// date priority. Value is editable only in user-defined mode, and ImpVol only in user-IV mode,
    /// the modes in which those inputs drive the price.
    /// </summary>
    public override bool IsUpdatableField(RecordField fld) {
      if (fld == OSFields.Qty)
        return true;
      if (fld == OSFields.Price)
        return true;
      if (fld == OSFields.DTE_OS)
        return !IsUserValuationDate;
      if (fld == OSFields.U)
        return true;
      if (fld == OSFields.Value)
        return TheoreticalPriceMode.IsUserDefined;
      if (fld == BlackScholesRecordFields.ImpVol)
        return TheoreticalPriceMode.IsFromUdfIV;
      if (fld == StandardRecordFields.STRIKE)
        return true;
      return false;
    }

    public override bool UpdateFieldValue(RecordField fld, object fldValue) {
      if (fld == OSFields.Qty) {
        PositionQuantity = (int)fldValue;
        // Opening a position with no entry price sets the entry to the current theoretical price;
        // for example, changing quantity from 0 to 5 with an undefined price records the
        // theoretical price as the entry.
        if (PositionQuantity != 0) {
          Price thePrice = PositionPrice;
          if (thePrice.IsUndefined()) {
            PositionPrice = TheoreticalPrice;
          }
        }
        return true;
      }
      if (fld == OSFields.DTE_OS) {
        UserDTE = (int)fldValue;
        return true;
      }
      if (fld == OSFields.Price) {
        PositionPrice = (Price)fldValue;
        return true;
      }
      if (fld == OSFields.U) {
        TheoreticalPriceMode = OSTheoreticalPriceMode.Find((string)fldValue);
        // When the mode changes and no user theoretical price exists, it is set from the
        // instrument's RECENT field, so user-defined mode starts from a real value.
        if (UserDefinedTheoreticalPrice.IsUndefined()) {
          UserDefinedTheoreticalPrice = (Price)InnerInstrument.ReadFieldValue(StandardRecordFields.RECENT);
        }
        return true;
      }
      if (fld == OSFields.Value) {
        UserDefinedTheoreticalPrice = (Price)fldValue;
        return TheoreticalPriceMode.IsUserDefined; //recalc if changed (which is checked in setter)
      }
      if (fld == BlackScholesRecordFields.ImpVol) {
        Volatility = (TVolatility)fldValue;
        return TheoreticalPriceMode.IsFromUdfIV; //recalc if changed (which is checked in setter)
      }
      if (fld == StandardRecordFields.STRIKE) {
        UserStrike = (Price)fldValue;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Adds this record's scenario result to sum. With ignoreQuantity the record counts once
    /// (quantity 1); a zero quantity, or an instrument that is not a usable option, adds nothing.
    /// The scenario premium, profit (premium minus entry price), Greeks and their currency
    /// conversions are passed to add with the quantity, followed by the implied volatility for the
    /// put or call side.
    /// </summary>
    public override void UpdateSum(bool ignoreQuantity, Price futuresPrice, Date valuationDate, TVolatility vol, TVolatility volChg, ref OSYValue sum) {
      int theQty = ignoreQuantity ? 1 : PositionQuantity;
      if (theQty != 0) {
        if (!calculateBSWithExtOverrides(futuresPrice, valuationDate, vol, volChg)) {
          //Error, skip record
          return;
        }

        // Example: a scenario premium of 12.5 and an entry price of 10 give a per-unit profit of
        // 2.5.
        double dbl_prof = myBSCalculatorExt.Premium - PositionPrice.AsDouble;
        Price price_prof = new Price(dbl_prof);
        Price price_theo = new Price(myBSCalculatorExt.Premium);

        TGreek greek_delta = new TGreek(myBSCalculatorExt.Delta);
        TGreek greek_gamma = new TGreek(myBSCalculatorExt.Gamma);
        TGreek greek_theta = new TGreek(myBSCalculatorExt.Theta, true);
        TGreek greek_vega = new TGreek(myBSCalculatorExt.Vega, true);

        add(ref sum.Profit, dbl_prof, theQty);
        add(ref sum.TheoreticalPrice, price_theo, theQty);
        add(ref sum.Delta, greek_delta, theQty);
        add(ref sum.Gamma, greek_gamma, theQty);
        add(ref sum.Theta, greek_theta, theQty);
        add(ref sum.Vega, greek_vega, theQty);
        add(ref sum.USD_Profit, calcInCurrency(price_prof), theQty);
        add(ref sum.USD_TheoreticalPrice, calcInCurrency(price_theo), theQty);
        add(ref sum.USD_Theta, calcInCurrency(greek_theta), theQty);
        add(ref sum.USD_Vega, calcInCurrency(greek_vega), theQty);

        // Must come after every read of myBSCalculatorExt above, because this call reconfigures
        // the same calculator and overwrites its results. The implied volatility is solved from
        // the record's theoretical price using the scenario DTE and underlier price.
        double dbl_iv = calculateVolatilityForExtOverrides(futuresPrice, valuationDate, vol, volChg).DoubleValue;
        sum.ImpVol.Add(dbl_iv, IsPutOption);
      }
    }

    #endregion IUpdatableRecord members

    #region Public interface

    public bool IsOption {
      get { return InnerInstrument.InstrumentType.IsOption; }
    }

    /// <summary>
    /// Both IsPutOption and IsCallOption return false for a non-option instrument.
    /// </summary>
    public bool IsPutOption {
      get { return IsOption && (bool)InnerInstrument.ReadFieldValue(StandardRecordFields.IS_PUT); }
    }

    public bool IsCallOption {
      get { return IsOption && !(bool)InnerInstrument.ReadFieldValue(StandardRecordFields.IS_PUT); }
    }

    /// <summary>
    /// The symbol column shows MYDisplay, and DTE shows MasterDTE, so user valuation date and user
    /// DTE overrides appear in the display.
    /// </summary>
    public override string ReadFormattedFieldValue(RecordField fld, bool useSnapshotData) {
      if (fld == StandardRecordFields.SYMBOL) {
        return MYDisplay;
      }
      if (fld == OSFields.DTE_OS) {
        return FormatFieldValue(fld, MasterDTE);
      }
      return base.ReadFormattedFieldValue(fld, useSnapshotData);
    }

    /// <summary>
    /// Both caches are cleared before DataChanged fires, so a handler that reads this record does
    /// not find the old valuation-date DTE still cached.
    /// </summary>
    private void onAnyInputChanged() {
      invalidateOSValues();
      invalidateValuationDateDte();
      fireDataChanged();
    }

    /// <summary>
    /// Calculates and returns the theoretical price based on the given parameters.
    /// </summary>
    protected override Price calcTheoreticalPrice(OSTheoreticalPriceMode tpMode) {
      // A disposed record has no underlier and therefore no price.
      if (myUnderlier == null)
        return Price.UNDEFINED;

      // Modes are checked in order: market, user-defined, record field, then from volatility. The
      // first match wins, and any other mode yields an undefined price.
      if (TheoreticalPriceMode.IsMarket) {
        return (Price)InnerInstrument.ReadFieldValue(StandardRecordFields.MARKET);
      }
      if (TheoreticalPriceMode.IsUserDefined) {
        return OSValues.vUDFValue;
      }
      if (TheoreticalPriceMode.IsRecordField) {
        return (Price)InnerInstrument.ReadFieldValue(TheoreticalPriceMode.GetRecordField());
      }
      if (TheoreticalPriceMode.IsFromVolatility) {
        // calcGreeks stores the Black-Scholes premium in vValue as a side effect, and that value
        // is returned.
        calcGreeks();
        return OSValues.vValue;
      }
      return Price.UNDEFINED;
    }

    /// <summary>
    /// EITHER calculates the Black-Scholes premium (if UdfImpVol or InnerImpVol are available) 
    /// or calculates the Black-Scholes volatility (if a premium is available).
    /// Then calculates all Greeks.
    /// </summary>
    protected void calcGreeks() {
      // All outputs, including the premium and volatility, are copied from myBSCalculator after
      // calculateBS has filled it.
      calculateBS();
      OSValues.vValue.AsDouble = myBSCalculator.Premium;
      OSValues.vImpVol.DoubleValue = myBSCalculator.Volatility;
      OSValues.vDelta.DoubleValue = myBSCalculator.Delta;
      OSValues.vGamma.DoubleValue = myBSCalculator.Gamma;
      OSValues.vRho.DoubleValue = myBSCalculator.Rho;
      OSValues.vTheta = new TGreek(myBSCalculator.Theta, true);
      OSValues.vVega = new TGreek(myBSCalculator.Vega, true);
    }

    /// <summary>
    /// Each price, P/L and Greek value is converted with calcInCurrency; call this after the values
    /// it reads have been computed.
    /// </summary>
    private void calcUSD() {
      OSValues.vUSD_Price = calcInCurrency(OSValues.vPrice);
      OSValues.vUSD_Value = calcInCurrency(OSValues.vValue);
      OSValues.vUSD_SinglePL = calcInCurrency(OSValues.vSinglePL);
      OSValues.vUSD_TotalPL = calcInCurrency(OSValues.vTotalPL);
      OSValues.vUSD_Theta = calcInCurrency(OSValues.vTheta);
      OSValues.vUSD_Vega = calcInCurrency(OSValues.vVega);
      OSValues.vUSD_Delta = calcInCurrency(OSValues.vDelta);
    }

    /// <summary>
    /// Calculates all values in vSingleProfit and vGreeks.
    /// </summary>
    protected override void recalculate() {
      // The theoretical price is updated first because P/L uses it. SinglePL is signed by the
      // position direction: quantity -2, theoretical 8 and entry 10 give -1 * (8 - 10) = 2.
      // TotalPL multiplies SingleProfit by the absolute quantity. Currency conversion runs last
      // because it reads the P/L and Greeks.
      OSValues.vPC = IsPutOption ? "P" : "C";

      updateTheoreticalPrice();
      OSValues.vSinglePL.AsDouble = Math.Sign(PositionQuantity) * (TheoreticalPrice.AsDouble - PositionPrice.AsDouble);
      OSValues.vTotalPL.AsDouble = Math.Abs(PositionQuantity) * SingleProfit.AsDouble;
      calcGreeks();
      calcUSD();
    }

    #endregion Public interface

    /// <summary>
    /// Changes to the instrument's content or status, the source options and the underlier all take
    /// this single path.
    /// </summary>
    protected override void OnInnerInstrumentContentChanged(Object sender, EventArgs e) {
      onAnyInputChanged();
    }

    protected override void OnInnerInstrumentStatusChanged(StatusSource source) {
      onAnyInputChanged();
    }

    protected override void OnOSOptionsChanged(OSInstrumentSource source) {
      onAnyInputChanged();
    }

    private void OnUnderlier_DataChanged(IOSRecord source) {
      onAnyInputChanged();
    }

    #region BSCalculator input/output section

    /// <summary>
    /// Makes the BSCalculatorRecord-Input invalid.
    /// </summary>
    private void invalidateBS() {
      myBSCalculatorInputValid = false;
    }

    /// <summary>
    /// Maps the instrument type to the calculator's underlier type: equity options use STOCK,
    /// future options use CONTIR when yield-based and STOCK otherwise, index options use INDEX, and
    /// anything else uses UNKNOWN.
    /// </summary>
    private EUnderlierInstrumentType getUnderlierInstrumentType() {
      if (this.InnerInstrument.InstrumentType == InstrumentType.EQUITYOPTION) {
        return EUnderlierInstrumentType.STOCK;
      }
      if (this.InnerInstrument.InstrumentType == InstrumentType.FUTUREOPTION) {
        bool isYieldBased = (bool)this.InnerInstrument.ReadFieldValue(StandardRecordFields.IS_YIELD_BASED);
        return isYieldBased ? EUnderlierInstrumentType.CONTIR : EUnderlierInstrumentType.STOCK;
      }
      if (this.InnerInstrument.InstrumentType == InstrumentType.INDEXOPTION) {
        return EUnderlierInstrumentType.INDEX;
      }
      return EUnderlierInstrumentType.UNKNOWN;
    }

    private void extractDteValues(out bool isTradingDaysOnly, out int dte, out int dpy) {
      isTradingDaysOnly = this.IsTradingDaysOnly;
      dte = this.MasterDTE;
      dpy = this.InnerDpy;
    }

    /// <summary>
    /// Like the overload above, but the DTE is measured against valDate through CalcDteForDate.
    /// </summary>
    private void extractDteValues(Date valDate, out bool isTradingDaysOnly, out int dte, out int dpy) {
      isTradingDaysOnly = this.IsTradingDaysOnly;
      dte = this.CalcDteForDate(valDate);
      dpy = this.InnerDpy;
    }

    /// <summary>
    /// Returns the underlier instrument's previous settlement price, or an undefined price when
    /// there is no underlier or underlier instrument.
    /// </summary>
    private Price getOldSetUnderlierPrice() {
      if (myUnderlier == null || myUnderlier.InnerInstrument == null)
        return Price.UNDEFINED;
      return (Price)myUnderlier.InnerInstrument.ReadFieldValue(StandardRecordFields.PREV_SETTLE);
    }

    /// <summary>
    /// Returns NaN unless the instrument status is SUCCESS and it is an option.
    /// </summary>
    private double calcOldSetIV() {
      if (this.InnerInstrument.StatusCode != StatusCode.SUCCESS)
        return Double.NaN;
      if (!this.IsOption)
        return Double.NaN;

      return ((TVolatility)this.InnerInstrument.ReadFieldValue(DalleZo.Avalanche.BlackScholes.BlackScholesRecordFields.OldSetIV)).DoubleValue;
    }

    /// <summary>
    /// The user volatility or user premium is seeded before the status check. The calculation runs
    /// only for an option whose instrument reports SUCCESS. In user-IV mode the premium is computed
    /// from the user volatility; in OldSetIV mode it is computed from the instrument's OldSetIV; in
    /// every other mode the theoretical price is taken as the premium and the volatility is solved.
    /// The Greeks are computed afterwards in all cases.
    /// </summary>
    private void calculateBS() {
      if (myBSCalculatorInputValid) {
        return;
      }

      if (this.TheoreticalPriceMode.IsFromUdfIV) {
        myBSCalculator.Volatility = this.OSValues.vImpVol.DoubleValue;
      }
      else if (this.TheoreticalPriceMode.IsUserDefined) {
        myBSCalculator.Premium = this.OSValues.vUDFValue.AsDouble;
      }

      myBSCalculatorOutputValid = this.InnerInstrument.StatusCode == StatusCode.SUCCESS && this.IsOption;
      if (!myBSCalculatorOutputValid)
        return;

      myBSCalculator.UnderlierType = getUnderlierInstrumentType();
      bool isTradingDaysOnly = this.IsTradingDaysOnly;
      myBSCalculator.DTE = this.MasterDTE;
      myBSCalculator.DPY = this.InnerDpy;

      myBSCalculator.ThetaMultiplier = RecordSource.OSOptions.ThetaMultiplier;

      // The option is priced off the underlier's theoretical price, so the underlier's update mode
      // affects every option on it.
      myBSCalculator.UnderlierPrice = myUnderlier.TheoreticalPrice.AsDouble;
      myBSCalculator.StrikePrice = this.UserStrike.AsDouble;

      myBSCalculator.InterestRate = RecordSource.OSOptions.InterestRate;
      myBSCalculator.DividendRate = RecordSource.OSOptions.DividendRate;

      myBSCalculator.IsPutOption = this.IsPutOption;
      myBSCalculator.GammaMultiplierExp = RecordSource.OSOptions.GammaMultiplierExp;

      if (this.TheoreticalPriceMode.IsFromUdfIV) {
        myBSCalculator.Volatility = this.Volatility.DoubleValue;
        myBSCalculator.PrepareCalculation();
        myBSCalculator.CalcPremium();
      }
      else if (this.TheoreticalPriceMode.IsFromOldSetIV) {
        myBSCalculator.Volatility = ((TVolatility)this.InnerInstrument.ReadFieldValue(DalleZo.Avalanche.BlackScholes.BlackScholesRecordFields.OldSetIV)).DoubleValue;
        myBSCalculator.PrepareCalculation();
        myBSCalculator.CalcPremium();
      }
      else {
        myBSCalculator.Premium = this.TheoreticalPrice.AsDouble;
        myBSCalculator.PrepareCalculation();
        myBSCalculator.CalcVolatility();
      }

      myBSCalculator.CalcGreeks();

      myBSCalculatorOutputValid = true;
    }

    private TVolatility calculateVolatilityForExtOverrides(Price futPrice, Date valDate, TVolatility vol, TVolatility volChg) {
      if (!calculateVolatilityWithExtOverrides(futPrice, valDate, vol, volChg)) {
        return TVolatility.UNDEFINED;
      }
      return new TVolatility(myBSCalculatorExt.Volatility);
    }

    /// <summary>
    /// The vol and volChg parameters do not change this result. The record's theoretical price is
    /// the premium, and only the DTE and underlier price follow the scenario.
    /// </summary>
    private bool calculateVolatilityWithExtOverrides(Price futPrice, Date valDate, TVolatility vol, TVolatility volChg) {
      bool calcVol = this.InnerInstrument.StatusCode == StatusCode.SUCCESS && this.IsOption;
      if (!calcVol) {
        return false;
      }

      myBSCalculatorExt.UnderlierType = this.getUnderlierInstrumentType();

      bool isTradingDaysOnly = this.IsTradingDaysOnly;
      // A defined valuation date gives a DTE measured against that date; otherwise MasterDTE is
      // used.
      myBSCalculatorExt.DTE = Value.IsDefined(valDate) ? this.CalcDteForDate(valDate) : this.MasterDTE;
      myBSCalculatorExt.DPY = this.InnerDpy;

      myBSCalculatorExt.ThetaMultiplier = RecordSource.OSOptions.ThetaMultiplier;

      myBSCalculatorExt.UnderlierPrice = myUnderlier.TheoreticalPrice.AsDouble;
      // A defined scenario futures price replaces the underlier's theoretical price.
      if (futPrice.IsDefined()) {
        myBSCalculatorExt.UnderlierPrice = futPrice.AsDouble;
      }

      myBSCalculatorExt.StrikePrice = this.UserStrike.AsDouble;

      myBSCalculatorExt.InterestRate = RecordSource.OSOptions.InterestRate;
      myBSCalculatorExt.DividendRate = RecordSource.OSOptions.DividendRate;

      myBSCalculatorExt.IsPutOption = this.IsPutOption;
      myBSCalculatorExt.GammaMultiplierExp = RecordSource.OSOptions.GammaMultiplierExp;

      myBSCalculatorExt.Premium = this.TheoreticalPrice.AsDouble;
      myBSCalculatorExt.PrepareCalculation();
      myBSCalculatorExt.CalcVolatility();

      return true;
    }

    /// <summary>
    /// Scenario volatility is chosen in this order: an absolute vol if defined, else the record's
    /// volatility plus volChg, else the record's volatility. For example, a record volatility of
    /// 0.25 with volChg 0.02 and no vol gives 0.27.
    /// </summary>
    private bool calculateBSWithExtOverrides(Price futPrice, Date valDate, TVolatility vol, TVolatility volChg) {
      bool calcGreeksEtc = this.InnerInstrument.StatusCode == StatusCode.SUCCESS && this.IsOption;
      if (!calcGreeksEtc) {
        return false;
      }

      myBSCalculatorExt.UnderlierType = this.getUnderlierInstrumentType();

      bool isTradingDaysOnly = this.IsTradingDaysOnly;
      myBSCalculatorExt.DTE = Value.IsDefined(valDate) ? this.CalcDteForDate(valDate) : this.MasterDTE;
      myBSCalculatorExt.DPY = this.InnerDpy;

      myBSCalculatorExt.ThetaMultiplier = RecordSource.OSOptions.ThetaMultiplier;

      myBSCalculatorExt.UnderlierPrice = myUnderlier.TheoreticalPrice.AsDouble;
      if (futPrice.IsDefined()) {
        myBSCalculatorExt.UnderlierPrice = futPrice.AsDouble;
      }

      myBSCalculatorExt.StrikePrice = this.UserStrike.AsDouble;

      myBSCalculatorExt.InterestRate = RecordSource.OSOptions.InterestRate;
      myBSCalculatorExt.DividendRate = RecordSource.OSOptions.DividendRate;

      myBSCalculatorExt.IsPutOption = this.IsPutOption;
      myBSCalculatorExt.GammaMultiplierExp = RecordSource.OSOptions.GammaMultiplierExp;

      if (vol.IsDefined()) {
        myBSCalculatorExt.Volatility = vol.DoubleValue;
      }
      else if (volChg.IsDefined()) {
        myBSCalculatorExt.Volatility = Volatility.DoubleValue + volChg.DoubleValue;
      }
      else {
        myBSCalculatorExt.Volatility = Volatility.DoubleValue;
      }
      myBSCalculatorExt.PrepareCalculation();
      myBSCalculatorExt.CalcPremium();

      myBSCalculatorExt.CalcGreeks();
      return true;
    }

    #endregion BSCalculator input/output section

    /// <summary>
    /// Builds the symbol label according to the configured MYColumnFormat, showing "???" for an
    /// unhandled format, and appends a user strike in brackets when one is set.
    /// </summary>
    public string MYDisplay {
      get {
        string ergo;
        OSMYColumnFormat fmt = RecordSource.OSOptions.MYColumnFormat;
        if (fmt.IsSymbolName) {
          ergo = InnerInstrument.ShortErgonomicName;
        }
        else if (fmt == OSMYColumnFormat.MY) {
          ergo = this.MY;
        }
        else if (fmt == OSMYColumnFormat.MonthYear) {
          ergo = this.MonthAndYear;
        }
        else {
          ergo = "???";
        }

        if (IsUdfStrike) {
          string cust_strike = this.FormatFieldValue(StandardRecordFields.STRIKE, UserStrike);
          ergo = ergo + " [" + cust_strike + "]";
        }

        return ergo;
      }
    }

    public int Month {
      get {
        // myExpMonthFromName wins when it is non-negative; otherwise the OPTION_MONTH field is
        // read.
        if (myExpMonthFromName >= 0) {
          return myExpMonthFromName;
        }
        return (int)ReadFieldValue(StandardRecordFields.OPTION_MONTH, false);
      }
    }
    public int Year {
      get {
        // myExpYearFromName wins when it is non-negative; otherwise the OPTION_YEAR field is read.
        if (myExpYearFromName >= 0) {
          return myExpYearFromName;
        }
        return (int)ReadFieldValue(StandardRecordFields.OPTION_YEAR, false);
      }
    }

    /// <summary>
    /// A month outside 1 to 12 yields an empty string; month 3 and year 2025 give "Mar 2025".
    /// </summary>
    public static string FormatMonthAndYear(int month, int year) {
      if (month < 1 || month > 12) {
        return "";
      }
      return MONTH_STRINGS[month - 1] + " " + year.ToString();
    }

    /// <summary>
    /// Combines the month code with the year's last digit: month 3 and year 2025 give "H5". An
    /// invalid month yields an empty string.
    /// </summary>
    public static string FormatMY(int month, int year) {
      if (month < 1 || month > 12) {
        return "";
      }
      string year_part = year.ToString();
      if (year_part.Length > 0) {
        year_part = year_part.Substring(year_part.Length - 1);
      }
      return MONTH_CHARS[month - 1] + year_part;
    }


    public string MonthAndYear {
      get {
        return FormatMonthAndYear(this.Month, this.Year);
      }
    }
    public string MY {
      get {
        return FormatMY(this.Month, this.Year);
      }
    }

    /// <summary>
    /// DTE is chosen in this order: user valuation date, user DTE, then the instrument's DTE.
    /// </summary>
    public int MasterDTE {
      get {
        if (this.IsUserValuationDate) {
          return this.ValuationDateDte;
        }

        if (this.IsUserDTE) {
          return this.UserDTE;
        }

        return this.InnerDte;
      }
    }

    /// <summary>
    /// Return DTE calculated vs. given Date.
    /// Uses InnerDte and optional trading-days calculate.
    /// </summary>
    public int CalcDteForDate(Date d) {
      // Example with calendar days: InnerDte 30 and d five days after today give 30 + (today - d)
      // = 25. An undefined d leaves InnerDte unchanged.
      int innerDte = this.InnerDte;

      if (Value.IsDefined(d)) {
        innerDte += getDteDifference(d, Date.Today);
      }

      return innerDte;
    }

    public bool IsUserValuationDate {
      get { return Value.IsDefined(myUserValuationDate); }
    }

    public Date UserValuationDate {
      get { return myUserValuationDate; }
      set {
        // Setting a valuation date clears the user DTE, so the two overrides never stack, and then
        // triggers a full recompute.
        myUserValuationDate = value;
        OSValues.vUserDTE = Int32.MinValue;
        onAnyInputChanged();
      }
    }

    public int ValuationDateDte {
      get {
        recalculateValuationDateDteIfNeeded();
        return myValuationDateDte;
      }
    }

    /// <summary>
    /// Int32.MinValue means not yet computed; onAnyInputChanged resets it through
    /// invalidateValuationDateDte.
    /// </summary>
    private int myValuationDateDte = Int32.MinValue;

    private void invalidateValuationDateDte() {
      myValuationDateDte = Int32.MinValue;
    }

    private void recalculateValuationDateDteIfNeeded() {
      // Computed lazily and only when a user valuation date is set. If InnerDte is undefined, the
      // marker is stored unchanged, so the value is tried again on the next read.
      if (this.IsUserValuationDate && Value.IsUndefined(myValuationDateDte)) {
        int innerDte = this.InnerDte;
        if (Value.IsDefined(innerDte)) {
          innerDte += getDteDifference(myUserValuationDate, Date.Today);
        }
        myValuationDateDte = innerDte;
      }
    }

    private int getDteDifference(Date from, Date to) {
      // Trading-day mode counts working days with the symbol's workday checker; otherwise the
      // result is the plain date difference to - from.
      if (IsTradingDaysOnly) {
        return getWorkdayChecker().NumberOfWorkingDaysBetween(from, to);
      }
      return (to - from);
    }

    private IWorkdayChecker getWorkdayChecker() {
      // Created once per record for its symbol and kept until Dispose.
      if (myWorkdayChecker == null) {
        myWorkdayChecker = RecordSource.GetWorkdayChecker(this.Symbol);
      }

      return myWorkdayChecker;
    }
  } // OSOptionRecord

}
