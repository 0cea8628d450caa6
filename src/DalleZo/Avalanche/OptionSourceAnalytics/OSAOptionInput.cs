/*
 * Holds the settings for one option position and converts them between a signature string, a
 * positional RTD string array and the input of an option pricing pass. As in the futures input,
 * each conversion builds a new private ParameterList, fills it from the struct, a signature or an
 * array, and reads it back out in another form. Three optional inputs (valuation date, days to
 * expiry and strike) are each kept as a flag plus a value. In the list form an unset one is
 * cleared, and on the way back a null parameter turns the flag off. FillCalcInput combines these
 * settings with fields read from the option and underlier instruments. From them it picks the
 * strike, day count, days to expiry, price or volatility source, and the underlier type and value.
 */
using System;

using DalleZo.Utility;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionSourceAnalytics 
{
  /// <summary>
  /// A value type: the Set methods rewrite the instance they are called on, while ParseSignature
  /// and ParseRtdParams return a new copy.
  /// </summary>
  public struct OSAOptionInput 
  {
    #region Input parameters

    // option input
    public SymbolName OptionSymbol;
    public SymbolName UnderlierSymbol;
    public double InterestRate;
    public double DividendRate;
    /// <summary>
    /// Selects where getUnderlierValue finds the underlier price: the user value, a record field of
    /// the underlier instrument, or none.
    /// </summary>
    public OSTheoreticalPriceMode UnderlierUpdateMode;
    public Price UnderlierUdfValue;
    /// <summary>
    /// Selects whether FillCalcInput passes an option price (user value or record field) or a
    /// volatility (user value or the OldSetIV record field).
    /// </summary>
    public OSTheoreticalPriceMode OptionUpdateMode;
    public Price OptionUdfValue;
    public TVolatility UdfVolatility;
    /// <summary>
    /// Each Is... flag says whether the value after it is set. When a flag is false, FillInput
    /// stores an undefined value there and LoadFromInput clears the parameter.
    /// </summary>
    public bool IsUdfValuationDate;
    public Date UdfValuationDate;
    public bool IsUdfDTE;
    public int UdfDTE;
    public bool IsUdfStrike;
    public Price UdfStrike;
    public int PositionQty;
    public Price PositionPrice;
    public double ThetaMultiplier;
    public double GammaMultiplierExp;
    #endregion
    #region Serialization & deserialization
    
    //----------------------------------------------------------------------
    public string GetSignature()
    {
      ParameterList p = new ParameterList();
      p.LoadFromInput(this);
      return p.ToString();
    }

    //----------------------------------------------------------------------
    public void SetSignature(string signature)
    {
      ParameterList p = new ParameterList();
      p.Parse(signature);
      // Replaces every field of this instance, including the three Is... flags.
      p.FillInput(ref this);
    }

    //----------------------------------------------------------------------
    public string[] GetRtdParams(string fldName)
    {
      ParameterList p = new ParameterList();
      p.LoadFromInput(this);
      return p.FillRtdParams(fldName);
    }

    //----------------------------------------------------------------------
    public void SetRtdParams(string[] rtdParams)
    {
      ParameterList p = new ParameterList();
      string fldName;
      // The field name at position 1 is read and discarded here.
      p.LoadFromRtdParams(rtdParams, out fldName); 
      p.FillInput(ref this);
    }

    //----------------------------------------------------------------------
    public static OSAOptionInput ParseSignature(string signature)
    {
      OSAOptionInput oi = new OSAOptionInput();
      oi.SetSignature(signature);
      return oi;
    }

    //----------------------------------------------------------------------
    public static OSAOptionInput ParseRtdParams(string[] rtdParams)
    {
      OSAOptionInput oi = new OSAOptionInput();
      oi.SetRtdParams(rtdParams);
      return oi;
    }

    //----------------------------------------------------------------------
    public static void RtdParamsToSignature(string[] rtdParams, out string signature, out string fldName)
    {
      // The field name at position 1 is returned separately; the signature is built only from the
      // struct's values.
      OSAOptionInput oi = ParameterList.InputFromRtdParams(rtdParams, out fldName);
      signature = oi.GetSignature();
    }

    //----------------------------------------------------------------------
    public static void SignatureToRtdParams(string signature, string fldName, out string[] rtdParams)
    {
      OSAOptionInput oi = ParameterList.InputFromSignature(signature);
      // Parses the signature into a struct, then lays it out as an array with fldName at position
      // 1.
      rtdParams = ParameterList.RtdParamsFromInput(oi, fldName);
    }

    #endregion
    #region Calculation 

    //----------------------------------------------------------------------
    internal void FillCalcInput(OSAOptionCalcInput optParams,
      Instrument undInstrument, Instrument optInstrument)
    {      
      optParams.InterestRate = InterestRate;
      optParams.DividendRate = DividendRate;
        
      // The underlier type is worked out from the option record, not from undInstrument.
      optParams.UnderlierType = getUnderlierInstrumentType(optInstrument);
      optParams.UnderlierValue = getUnderlierValue(undInstrument);

      // Because of &&, IS_PUT is only read when the instrument is an option; any other type gives
      // false without touching that field.
      optParams.IsPutOption = optInstrument.InstrumentType.IsOption &&
        (bool)optInstrument.ReadFieldValue(StandardRecordFields.IS_PUT);
      // A user strike overrides the STRIKE record field.
      optParams.StrikePrice = IsUdfStrike ? UdfStrike :
        (Price)optInstrument.ReadFieldValue(StandardRecordFields.STRIKE);
      // One record flag picks both the year length and which DTE field is read. Trading days give
      // 252 per year with DTE_TD; calendar days give 365 with DTE.
      bool isDtet = (bool)optInstrument.ReadFieldValue(StandardRecordFields.IS_DTE_USES_TRDAYS);
      optParams.DPY = isDtet ? 252 : 365;
      // A user valuation date takes precedence over a user DTE. UdfDTE is only used when no
      // valuation date is set, and the record DTE only when neither is set.
      if (IsUdfValuationDate)
      {
        Int32 dte = (Int32)optInstrument.ReadFieldValue(isDtet ? StandardRecordFields.DTE_TD : StandardRecordFields.DTE);
        // If either the record DTE or the user date is undefined, the record DTE is passed on
        // unchanged.
        if (Value.IsDefined(dte) && Value.IsDefined(UdfValuationDate))
        {
          Date udfDate = UdfValuationDate,
            todayDate = Date.Today;

          // Shifts the record DTE by the gap between the user date and today. With calendar days,
          // a record DTE of 30 and a valuation date 5 days before today give a gap of 5, so DTE
          // becomes 35. A date after today makes the gap negative and shortens DTE. With trading
          // days the gap comes from the option's WorkdayChecker instead.
          Int32 readDate = isDtet ? optInstrument.WorkdayChecker.NumberOfWorkingDaysBetween(udfDate, todayDate) :
                        todayDate - udfDate;

          dte += readDate;
        }
        optParams.DTE = dte;
      }
      else if (IsUdfDTE)
      {
        optParams.DTE = UdfDTE;
      }
      else
      {
        optParams.DTE = (Int32)optInstrument.ReadFieldValue(isDtet ? StandardRecordFields.DTE_TD :
          StandardRecordFields.DTE);
      }
       
      // Volatility modes leave Value undefined and pass a volatility; price modes do the reverse.
      // If the mode is none of the three kinds, IsFromVolatility, Value and Volatility keep
      // whatever optParams already held.
      if (OptionUpdateMode.IsFromVolatility)
      {
        optParams.IsFromVolatility = true;
        optParams.Value = Price.UNDEFINED;

        if (OptionUpdateMode.IsFromUdfIV)
        {
          optParams.Volatility = UdfVolatility;
        }
        else if (OptionUpdateMode.IsFromOldSetIV)
        {
          // Takes the volatility stored on the option record under the Black-Scholes OldSetIV
          // field.
          optParams.Volatility = (TVolatility)optInstrument.ReadFieldValue(BlackScholesRecordFields.OldSetIV);
        }
        else
        {
          // A volatility mode other than the two handled here gives an undefined volatility.
          optParams.Volatility = TVolatility.UNDEFINED;
        }
      }
      else if (OptionUpdateMode.IsUserDefined)
      {
        optParams.IsFromVolatility = false;
        optParams.Value = OptionUdfValue;
        optParams.Volatility = TVolatility.UNDEFINED;
      }
      else if (OptionUpdateMode.IsRecordField)
      {
        optParams.IsFromVolatility = false;
        optParams.Value = (Price)optInstrument.ReadFieldValue(OptionUpdateMode.GetRecordField());
        optParams.Volatility = TVolatility.UNDEFINED;
      }

      optParams.PositionQty = PositionQty;
      optParams.PositionPrice = PositionPrice;
      optParams.ThetaMultiplier = ThetaMultiplier;
      optParams.GammaMultiplierExp = GammaMultiplierExp;
      // Read from the option record for every mode, so optInstrument is always dereferenced.
      optParams.CurrencyFactor = (double)optInstrument.ReadFieldValue(StandardRecordFields.POINT_VALUE);
    }

    //----------------------------------------------------------------------
    private EUnderlierInstrumentType getUnderlierInstrumentType(Instrument optInstrument)
    {
      InstrumentType optType = optInstrument.InstrumentType;
      // Equity options and non-yield-based future options share one type. IS_YIELD_BASED is only
      // read for future options. Index options have their own type, and every other instrument
      // type returns Undefined.
      if (optType == InstrumentType.EQUITYOPTION)
      {
        return EUnderlierInstrumentType.EquityOrFutureOption;
      }
      else if (optType == InstrumentType.FUTUREOPTION)
      {
        bool isYieldBased = (bool)optInstrument.ReadFieldValue(StandardRecordFields.IS_YIELD_BASED);
        if (!isYieldBased)
        {
          return EUnderlierInstrumentType.EquityOrFutureOption;
        }
        else
        {
          return EUnderlierInstrumentType.YieldBasedFutureOption;
        }
      }
      else if (optType == InstrumentType.INDEXOPTION)
      {
        return EUnderlierInstrumentType.IndexOption;
      }

      return EUnderlierInstrumentType.Undefined;
    }

    //----------------------------------------------------------------------
    private Price getUnderlierValue(Instrument undInstrument)
    {
      // Same three-way choice as the futures value: user value, the underlier field named by the
      // mode, or Price.UNDEFINED. undInstrument is only touched in the record-field case.
      if (UnderlierUpdateMode.IsUserDefined)
      {
        return UnderlierUdfValue;
      }
      else if (UnderlierUpdateMode.IsRecordField)
      {
        return (Price)undInstrument.ReadFieldValue(UnderlierUpdateMode.GetRecordField());
      }
      else
      {
        return Price.UNDEFINED;
      }      
    }
    
    #endregion
    #region Inner class ParameterList

    //----------------------------------------------------------------------
    private class ParameterList : NamedParameterList
    {
      /// <summary>
      /// One parameter per struct value. The three Is... flags have no parameter of their own; they
      /// are carried by whether ValDate, DTE and Strike are null.
      /// </summary>
      public readonly NamedParameter.Text Symbol;
      public readonly NamedParameter.Text Under;
      public readonly NamedParameter.Double InterestRate;
      public readonly NamedParameter.Double DividendRate;
      public readonly NamedParameter.Text UnderUpdateMode;
      public readonly NamedParameter.Double UnderUdfValue;
      public readonly NamedParameter.Text OptionUpdateMode;
      public readonly NamedParameter.Double OptionUdfValue;
      public readonly NamedParameter.Double OptionUdfVolatility;
      public readonly NamedParameter.Int UdfValuationDate;
      public readonly NamedParameter.Int UdfDTE;
      public readonly NamedParameter.Int PositionQty;
      public readonly NamedParameter.Double PositionPrice;
      public readonly NamedParameter.Double ThetaMultiplier;
      public readonly NamedParameter.Double GammaMultiplierExp;
      public readonly NamedParameter.Double UdfStrike;

      //----------------------------------------------------------------------
      public ParameterList()
      {
        // Short keys for each parameter. The registration order below differs from the RTD
        // positions in LoadFromRtdParams, so the two orders are maintained separately.
        Symbol =              new NamedParameter.Text("Sym");
        Under =              new NamedParameter.Text("Und");
        InterestRate =        new NamedParameter.Double("IR");
        DividendRate =        new NamedParameter.Double("DR");
        UnderUpdateMode =     new NamedParameter.Text("UU");
        UnderUdfValue =       new NamedParameter.Double("UValue");
        OptionUpdateMode =    new NamedParameter.Text("OU");
        OptionUdfValue =      new NamedParameter.Double("OValue");
        OptionUdfVolatility = new NamedParameter.Double("OImpVol");
        UdfValuationDate =    new NamedParameter.Int("ValDate");
        UdfDTE =              new NamedParameter.Int("DTE");
        PositionQty =	        new NamedParameter.Int("Qty");
        PositionPrice =	      new NamedParameter.Double("Price");
        ThetaMultiplier =     new NamedParameter.Double("ThMul");
        GammaMultiplierExp =  new NamedParameter.Double("GmMulExp");
        UdfStrike =           new NamedParameter.Double("Strike");

        AddParameterList(
          Symbol, 
          Under, 
          InterestRate,
          DividendRate,
          UnderUpdateMode, 
          UnderUdfValue,
          OptionUpdateMode, 
          OptionUdfValue,
          OptionUdfVolatility, 
          UdfValuationDate,
          UdfDTE,
          PositionQty, 
          PositionPrice, 
          ThetaMultiplier,
          GammaMultiplierExp,
          UdfStrike
        );
      }

      //----------------------------------------------------------------------
      public void LoadFromInput(OSAOptionInput oi)
      {
        Symbol.Value = oi.OptionSymbol.Original;
        Under.Value = oi.UnderlierSymbol.Original;
        InterestRate.Value = oi.InterestRate;
        DividendRate.Value = oi.DividendRate;
        UnderUpdateMode.Value = oi.UnderlierUpdateMode.Id;
        UnderUdfValue.Value = oi.UnderlierUdfValue.AsDouble;
        OptionUpdateMode.Value = oi.OptionUpdateMode.Id;
        OptionUdfValue.Value = oi.OptionUdfValue.AsDouble;
        OptionUdfVolatility.Value = oi.UdfVolatility.DoubleValue;
        if (oi.IsUdfValuationDate)
        {
          // Stores the date as a day count; FillInput rebuilds it with Date.From.
          UdfValuationDate.Value = oi.UdfValuationDate.TotalDays;
        }
        else
        {
          // An unset date is cleared rather than written, which pairs with the IsNull check in
          // FillInput.
          UdfValuationDate.Clear();
        }
        if (oi.IsUdfDTE)
        {
          UdfDTE.Value = oi.UdfDTE;
        }
        else
        {
          UdfDTE.Clear();
        }
        PositionQty.Value = oi.PositionQty;
        PositionPrice.Value = oi.PositionPrice.AsDouble;
        ThetaMultiplier.Value = oi.ThetaMultiplier;
        GammaMultiplierExp.Value = oi.GammaMultiplierExp;
        if (oi.IsUdfStrike)
        {
          UdfStrike.Value = oi.UdfStrike.AsDouble;
        }
        else
        {
          UdfStrike.Clear();
        }
      }

      //----------------------------------------------------------------------
      public void FillInput(ref OSAOptionInput oi)
      {
        oi.OptionSymbol = new SymbolName(Symbol.Value);
        oi.UnderlierSymbol = new SymbolName(Under.Value);
        oi.InterestRate = InterestRate.SafeValue;
        oi.DividendRate = DividendRate.SafeValue;
        oi.UnderlierUpdateMode = OSTheoreticalPriceMode.FromId(UnderUpdateMode.Value);
        oi.UnderlierUdfValue.AsDouble = UnderUdfValue.SafeValue;
        oi.OptionUpdateMode = OSTheoreticalPriceMode.FromId(OptionUpdateMode.Value);
        oi.OptionUdfValue.AsDouble = OptionUdfValue.SafeValue;
        oi.UdfVolatility.DoubleValue = OptionUdfVolatility.SafeValue;
        // A null parameter means no user valuation date, so FillCalcInput will skip the
        // valuation-date branch.
        if (UdfValuationDate.IsNull)
        {
          oi.IsUdfValuationDate = false;
          oi.UdfValuationDate = Value.UndefinedDate;
        }
        else
        {
          oi.IsUdfValuationDate = true;
          oi.UdfValuationDate = Date.From(UdfValuationDate.Value);
        }
        if (UdfDTE.IsNull)
        {
          oi.IsUdfDTE = false;
          // Int32.MinValue marks an unset DTE; FillCalcInput never reads it while IsUdfDTE is
          // false.
          oi.UdfDTE = Int32.MinValue;
        }
        else
        {
          oi.IsUdfDTE = true;
          oi.UdfDTE = UdfDTE.Value;
        }
        oi.PositionQty = PositionQty.SafeValue;
        oi.PositionPrice.AsDouble = PositionPrice.SafeValue;
        oi.ThetaMultiplier = ThetaMultiplier.SafeValue;
        oi.GammaMultiplierExp = GammaMultiplierExp.SafeValue;
        if (UdfStrike.IsNull)
        {
          oi.IsUdfStrike = false;
          // With the flag off, FillCalcInput falls back to the STRIKE record field.
          oi.UdfStrike = Value.UndefinedPrice;
        }
        else
        {
          oi.IsUdfStrike = true;
          oi.UdfStrike.AsDouble = UdfStrike.Value;
        }
      }

      //----------------------------------------------------------------------
      private string safeRtdParam(string[] rtdParams, int index)
      {
        // Returns null for positions past the end, so a short array leaves the later parameters
        // null instead of throwing.
        if (0 <= index && index < rtdParams.Length)
        {
          return rtdParams[index];
        }
        else
        {
          return null;
        }
      }
      //----------------------------------------------------------------------
      public void LoadFromRtdParams(string[] rtdParams, out string fldName)
      {
        // Positions: 0 symbol, 1 field name, 2 interest rate, 3 dividend rate, 4 underlier, 5
        // underlier mode, 6 underlier value, 7 option mode, 8 option value, 9 volatility, 10
        // valuation date, 11 DTE, 12 quantity, 13 price, 14 theta multiplier, 15 gamma multiplier
        // exponent, 16 strike. FillRtdParams must keep the same order.
        Symbol.RtdValue = safeRtdParam(rtdParams, 0);
        fldName = safeRtdParam(rtdParams, 1);
        InterestRate.RtdValue = safeRtdParam(rtdParams, 2);
        DividendRate.RtdValue = safeRtdParam(rtdParams, 3);
        Under.RtdValue = safeRtdParam(rtdParams, 4);
        UnderUpdateMode.RtdValue = safeRtdParam(rtdParams, 5);
        UnderUdfValue.RtdValue = safeRtdParam(rtdParams, 6);
        OptionUpdateMode.RtdValue = safeRtdParam(rtdParams, 7);
        OptionUdfValue.RtdValue = safeRtdParam(rtdParams, 8);
        OptionUdfVolatility.RtdValue = safeRtdParam(rtdParams, 9);
        UdfValuationDate.RtdValue = safeRtdParam(rtdParams, 10);
        UdfDTE.RtdValue = safeRtdParam(rtdParams, 11);
        PositionQty.RtdValue = safeRtdParam(rtdParams, 12); 
        PositionPrice.RtdValue = safeRtdParam(rtdParams, 13);
        ThetaMultiplier.RtdValue = safeRtdParam(rtdParams, 14);
        GammaMultiplierExp.RtdValue = safeRtdParam(rtdParams, 15);
        UdfStrike.RtdValue = safeRtdParam(rtdParams, 16);
      }

      //----------------------------------------------------------------------
      public string[] FillRtdParams(string fldName)
      {
        // Same layout as LoadFromRtdParams, with fldName at position 1; the array always has 17
        // entries.
        return new string[] {
          Symbol.RtdValue,
          fldName,
          InterestRate.RtdValue,
          DividendRate.RtdValue,
          Under.RtdValue,
          UnderUpdateMode.RtdValue,
          UnderUdfValue.RtdValue,
          OptionUpdateMode.RtdValue,
          OptionUdfValue.RtdValue,
          OptionUdfVolatility.RtdValue,
          UdfValuationDate.RtdValue,
          UdfDTE.RtdValue,
          PositionQty.RtdValue,
          PositionPrice.RtdValue,
          ThetaMultiplier.RtdValue,
          GammaMultiplierExp.RtdValue,
          UdfStrike.RtdValue
        };
      }

      //----------------------------------------------------------------------
      public static OSAOptionInput InputFromSignature(string signature)
      {
        // Each static helper builds a fresh list, so it needs no struct instance and keeps no
        // state between calls.
        ParameterList p = new ParameterList();
        p.Parse(signature);
        OSAOptionInput oi = new OSAOptionInput();
        p.FillInput(ref oi);
        return oi;
      }

      //----------------------------------------------------------------------
      public static string SignatureFromInput(OSAOptionInput oi)
      {
        ParameterList p = new ParameterList();
        p.LoadFromInput(oi);
        return p.ToString();
      }

      //----------------------------------------------------------------------
      public static OSAOptionInput InputFromRtdParams(string[] rtdParams, out string fldName)
      {
        ParameterList p = new ParameterList();
        p.LoadFromRtdParams(rtdParams, out fldName);
        OSAOptionInput oi = new OSAOptionInput();
        p.FillInput(ref oi);
        return oi;
      }

      //----------------------------------------------------------------------
      public static string[] RtdParamsFromInput(OSAOptionInput oi, string fldName)
      {
        ParameterList p = new ParameterList();
        p.LoadFromInput(oi);
        return p.FillRtdParams(fldName);
      }
    }
    #endregion
  }
}
