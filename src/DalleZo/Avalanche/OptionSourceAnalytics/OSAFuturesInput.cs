/*
 * Holds the settings for one futures position and converts them between a signature string, a
 * positional string array for RTD requests and the input of a calculation. Each conversion goes
 * through the private ParameterList. The list is filled from the struct (LoadFromInput), from a
 * signature (Parse) or from an array (LoadFromRtdParams). It is then read back out as a struct
 * (FillInput), a string (ToString) or an array (FillRtdParams). A new ParameterList is built for
 * every call, so calls share no state. FillCalcInput is the separate step that turns the stored
 * settings into calculation values, reading fields from the futures instrument.
 */
using System;

using DalleZo.Utility;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.BlackScholes;

namespace DalleZo.Avalanche.OptionSourceAnalytics 
{
  /// <summary>
  /// As a value type it is copied on assignment; SetSignature and SetRtdParams overwrite the fields
  /// of the copy they are called on.
  /// </summary>
  public struct OSAFuturesInput 
  {
    #region Input Parameters
    // futures input
    public SymbolName Symbol;
    public int PositionQty;
    public Price PositionPrice;
    /// <summary>
    /// Decides where FillCalcInput takes Value from; UdfValue only matters when this mode is user
    /// defined.
    /// </summary>
    public OSTheoreticalPriceMode UpdateMode;
    public Price UdfValue;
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
      // Writes through ref this, so every field of this instance is replaced by what the parsed
      // list holds.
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
      // The field name at position 1 is read out but dropped, since the struct has no place to
      // keep it.
      p.LoadFromRtdParams(rtdParams, out fldName);
      p.FillInput(ref this);
    }

    //----------------------------------------------------------------------
    public static OSAFuturesInput ParseSignature(string signature)
    {
      OSAFuturesInput fi = new OSAFuturesInput();
      fi.SetSignature(signature);
      return fi;
    }

    //----------------------------------------------------------------------
    public static OSAFuturesInput ParseRtdParams(string[] rtdParams)
    {
      OSAFuturesInput fi = new OSAFuturesInput();
      fi.SetRtdParams(rtdParams);
      return fi;
    }

    //----------------------------------------------------------------------
    public static void RtdParamsToSignature(string[] rtdParams, out string signature, out string fldName)
    {
      // Goes from array to struct to signature, so the field name is split off and returned on its
      // own beside the signature.
      OSAFuturesInput fi = ParameterList.InputFromRtdParams(rtdParams, out fldName);
      signature = fi.GetSignature();
    }

    //----------------------------------------------------------------------
    public static void SignatureToRtdParams(string signature, string fldName, out string[] rtdParams)
    {
      OSAFuturesInput fi = ParameterList.InputFromSignature(signature);
      // The reverse trip: the signature is parsed into a struct, then laid out as an array with
      // fldName inserted at position 1.
      rtdParams = ParameterList.RtdParamsFromInput(fi, fldName);
    }
        
    #endregion
    #region Calculation 

    //----------------------------------------------------------------------
    internal void FillCalcInput(OSAFuturesCalcInput futParams, Instrument futInstrument)
    {
      futParams.PositionQty = PositionQty;
      futParams.PositionPrice = PositionPrice;
      // Chooses the value source by mode. A user-defined mode copies UdfValue, and a record-field
      // mode reads the field that the mode names from the instrument. Any other mode leaves Value
      // as Price.UNDEFINED.
      if (UpdateMode.IsUserDefined)
      {
        futParams.Value = UdfValue;
      }
      else if (UpdateMode.IsRecordField)
      {
        futParams.Value = (Price)futInstrument.ReadFieldValue(UpdateMode.GetRecordField());
      }
      else
      {
        futParams.Value = Price.UNDEFINED;
      }

      // Runs for every mode, including user defined, so futInstrument is dereferenced even when
      // the price was entered by hand.
      futParams.CurrencyFactor = (double)futInstrument.ReadFieldValue(StandardRecordFields.POINT_VALUE);
    }

    #endregion

    #region Inner class ParameterList

    //----------------------------------------------------------------------
    private class ParameterList : NamedParameterList
    {
      /// <summary>
      /// Mirrors the five struct fields with primitive-typed parameters: symbol and mode as text,
      /// quantity as int, and both prices as double.
      /// </summary>
      public readonly NamedParameter.Text Symbol;
      public readonly NamedParameter.Int PositionQty;
      public readonly NamedParameter.Double PositionPrice;
      public readonly NamedParameter.Text UpdateMode;
      public readonly NamedParameter.Double UdfValue;

      //----------------------------------------------------------------------
      public ParameterList()
      {
        Symbol =		      new NamedParameter.Text("Sym");
        PositionQty =	      new NamedParameter.Int("Qty");
        PositionPrice =	      new NamedParameter.Double("Price");
        UpdateMode =          new NamedParameter.Text("U");
        UdfValue =            new NamedParameter.Double("Value");

        // Each parameter is created under a short key above and then handed to the base list here.
        AddParameterList(
          Symbol,
          PositionQty,
          PositionPrice,
          UpdateMode,
          UdfValue
        );
      }

      //----------------------------------------------------------------------
      public void LoadFromInput(OSAFuturesInput fi)
      {
        // Converts each domain type to a primitive: the symbol's Original text, the price's double
        // and the mode's Id. FillInput reverses each of these steps.
        Symbol.Value = fi.Symbol.Original;
        PositionQty.Value = fi.PositionQty;
        PositionPrice.Value = fi.PositionPrice.AsDouble;
        UpdateMode.Value = fi.UpdateMode.Id;
        UdfValue.Value = fi.UdfValue.AsDouble;
      }

      //----------------------------------------------------------------------
      public void FillInput(ref OSAFuturesInput fi)
      {
        fi.Symbol = new SymbolName(Symbol.Value);
        fi.PositionQty = PositionQty.SafeValue;
        fi.PositionPrice.AsDouble = PositionPrice.SafeValue;
        // The mode is rebuilt from its stored Id, so an Id must stay the same for older signatures
        // to load into the same mode.
        fi.UpdateMode = OSTheoreticalPriceMode.FromId(UpdateMode.Value);
        fi.UdfValue.AsDouble = UdfValue.SafeValue;
      }



      //----------------------------------------------------------------------
      private string safeRtdParam(string[] rtdParams, int index)
      {
        // Returns null instead of throwing when the array is too short; for a 3-entry array,
        // positions 3 to 5 come back null.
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
        // Fixed positions: 0 symbol, 1 field name, 2 quantity, 3 price, 4 update mode, 5 user
        // value. FillRtdParams must use the same order, or a round trip moves values into the
        // wrong parameters.
        Symbol.RtdValue = safeRtdParam(rtdParams, 0);
        fldName = safeRtdParam(rtdParams, 1);
        PositionQty.RtdValue = safeRtdParam(rtdParams, 2); 
        PositionPrice.RtdValue = safeRtdParam(rtdParams, 3);
        UpdateMode.RtdValue = safeRtdParam(rtdParams, 4);
        UdfValue.RtdValue = safeRtdParam(rtdParams, 5);
      }

      //----------------------------------------------------------------------
      public string[] FillRtdParams(string fldName)
      {
        // Always returns six entries, with fldName placed at position 1 between the symbol and the
        // quantity.
        return new string[] {
          Symbol.RtdValue,
          fldName,
          PositionQty.RtdValue,
          PositionPrice.RtdValue,
          UpdateMode.RtdValue,
          UdfValue.RtdValue
        };
      }

      //----------------------------------------------------------------------
      public static OSAFuturesInput InputFromSignature(string signature)
      {
        ParameterList p = new ParameterList();
        p.Parse(signature);
        OSAFuturesInput fi = new OSAFuturesInput();
        p.FillInput(ref fi);
        return fi;
      }

      //----------------------------------------------------------------------
      public static string SignatureFromInput(OSAFuturesInput fi)
      {
        ParameterList p = new ParameterList();
        p.LoadFromInput(fi);
        return p.ToString();
      }

      //----------------------------------------------------------------------
      public static OSAFuturesInput InputFromRtdParams(string[] rtdParams, out string fldName)
      {
        ParameterList p = new ParameterList();
        p.LoadFromRtdParams(rtdParams, out fldName);
        OSAFuturesInput fi = new OSAFuturesInput();
        p.FillInput(ref fi);
        return fi;
      }

      //----------------------------------------------------------------------
      public static string[] RtdParamsFromInput(OSAFuturesInput fi, string fldName)
      {
        ParameterList p = new ParameterList();
        p.LoadFromInput(fi);
        return p.FillRtdParams(fldName);
      }
    }

    #endregion
  }
}
