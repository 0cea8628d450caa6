/*
 * Wraps one futures instrument and an OSAFuturesCalc, and recomputes the calculation from the
 * instrument whenever a field is read or the instrument reports a change. recalculateIfNeeded
 * copies the stored input and the instrument's data into the calc input, runs the calculation, and
 * raises ResultChanged when the result or the ready/error status changed, or always after a
 * content change. ReadFieldValue serves Black-Scholes and OS fields from the calc result, the
 * input or the instrument, and passes any other field to the instrument. RefCount is kept by the
 * factory that shares the record.
 */
using System;
using DalleZo.Avalanche.InstrumentSuite;

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
	/// <summary>
	/// Analytical calculation record for a futures instrument.
	/// </summary>
	public class OSAFuturesCalcRecord: IOSACalcRecord, IDisposable
	{
    private OSAFuturesInput myInput;
    private string mySignature;
    private OSAFuturesCalc myCalc;
    private Instrument myInstrument;

    public OSAFuturesCalcRecord(InstrumentSource instrumentSource, OSAFuturesInput input)
    {
      myInput= input;
      // Left null so the Signature getter builds it from the input on first use.
      mySignature= null; //force recreation in getter
      myCalc= new OSAFuturesCalc();

      //prepare instrument
      myInstrument= instrumentSource.CreateInstrument(myInput.Symbol.Normalized);
      // These handlers let the instrument reach this record until Dispose detaches them.
      myInstrument.StatusChangedEvent+= new StatusChanged(myInstrument_StatusChangedEvent);
      myInstrument.ContentChangedEvent+= new EventHandler(myInstrument_ContentChangedEvent);

      //(re)calculate result
      recalculateIfNeeded(false);
    }

    public OSAFuturesCalcRecord(InstrumentSource instrumentSource, string signature)
    {
      myInput= OSAFuturesInput.ParseSignature(signature);
      mySignature= signature;
      myCalc= new OSAFuturesCalc();

      //prepare instrument
      myInstrument= instrumentSource.CreateInstrument(myInput.Symbol.Normalized);
      myInstrument.StatusChangedEvent+= new StatusChanged(myInstrument_StatusChangedEvent);
      myInstrument.ContentChangedEvent+= new EventHandler(myInstrument_ContentChangedEvent);

      //(re)calculate result
      recalculateIfNeeded(false);
    }

    public void Dispose()
    {
      if(myInstrument!= null)
      {
        // A new delegate for the same target and method compares equal, so this detaches the
        // handler added in the constructor.
        myInstrument.StatusChangedEvent-= new StatusChanged(myInstrument_StatusChangedEvent);
        myInstrument.ContentChangedEvent-= new EventHandler(myInstrument_ContentChangedEvent);

        myInstrument.Dispose();
        myInstrument= null;
      }
    }

    #region IOSACalcRecord Members
    public OSAFuturesInput Input
    {
      get
      {
        return myInput;
      }
    }

    public string Signature
    {
      get
      {
        // Built once and cached; later input changes do not alter it.
        if(mySignature== null)
        {
          mySignature= myInput.GetSignature();
        }
        
        return mySignature;
      }
    }  

    public OSACalcResult Result
    {
      get
      {
        return myCalc.Result;
      }
    }

    public Instrument InnerInstrument
    {
      get
      {
        return myInstrument;
      }
    }

    public event OSACalcRecordEventHandler ResultChanged;
    
    public object ReadFieldValue(RecordSuite.RecordField fld)
    {
      // Each read recomputes first, so values follow the instrument even with no events, and a
      // read may itself raise ResultChanged.
      recalculateIfNeeded(false);

      #region BS fields
      // A Black-Scholes field other than these six drops out of the chain to the instrument read
      // at the end.
      if(BlackScholes.BlackScholesRecordFields.IsBlackScholesField(fld))
      {
        if(fld== BlackScholes.BlackScholesRecordFields.ImpVol)
          return Result.Volatility;
        if(fld== BlackScholes.BlackScholesRecordFields.Delta)
          return Result.Delta;
        if(fld== BlackScholes.BlackScholesRecordFields.Gamma)
          return Result.Gamma;
        if(fld== BlackScholes.BlackScholesRecordFields.Theta)
          return Result.Theta;
        if(fld== BlackScholes.BlackScholesRecordFields.Vega)
          return Result.Vega;
        if(fld== BlackScholes.BlackScholesRecordFields.Rho)
          return Result.Rho;
      }
      #endregion
      #region OS fields
      else if(OSFields.IsOSField(fld))
      {
        // Fields the shared calculator computes are read from the instrument before any
        // record-specific case.
        if(BaseOSACalculator.IsOSCalculatedField(fld))
        {
          return BaseOSACalculator.ReadCalculatedFieldValue(InnerInstrument, fld);
        }
        else if(fld== OSFields.PC)
        {
          // Futures rows report "F" in the put/call column.
          return "F";
        }
        else if(fld== OSFields.Qty)
        {
          return Input.PositionQty;
        }
        else if(fld== OSFields.U)
        {
          return Input.UpdateMode.Description;
        }
        else if(fld== OSFields.Price)
        {
          return Input.PositionPrice;
        }
        else if(fld== OSFields.Value)
        {
          return Result.Value;
        }
        else if(fld== OSFields.DTE_OS || fld== OSFields.DPY_OS)
        {
          #region Dte/dpy
          bool isExp;
          int dte, dpy;
          // DTE and DPY are taken from the instrument on every read; the expiry flag is not used.
          BaseOSACalculator.ExtractDteDpy(InnerInstrument, out isExp, out dte, out dpy);
          if(fld== OSFields.DTE_OS)
            return dte;
          else
            return dpy;
          #endregion
        }
        else if(fld== OSFields.TotalPL)
        {
          return Result.TotalPL;
        }
        else if(fld== OSFields.SinglePL)
        {
          return Result.SinglePL;
        }
        else if(fld== OSFields.USD_Price)
        {
          return Result.USD_Price;
        }
        else if(fld== OSFields.USD_Value)
        {
          return Result.USD_Value;
        }
        else if(fld== OSFields.USD_TotalPL)
        {
          return Result.USD_TotalPL;
        }
        else if(fld== OSFields.USD_SinglePL)
        {
          return Result.USD_SinglePL;
        }
        else if(fld== OSFields.USD_Theta)
        {
          return Result.USD_Theta;
        }
        else if(fld== OSFields.USD_Vega)
        {
          return Result.USD_Vega;
        }
        else if(fld== OSFields.USD_Delta)
        {
          return Result.USD_Delta;
        }
      }
      else if(fld== RecordSuite.StandardRecordFields.SYMBOL)
      {
        return InnerInstrument.ShortErgonomicName;
      }
      #endregion

      // Reached by unmatched Black-Scholes or OS fields and by every other field.
      return InnerInstrument.ReadFieldValue(fld);
    }
    
    public bool IsReady
    {
      get
      {
        // Any status other than Ok and Failed leaves the record neither ready nor in error.
        return myInstrument.StatusCode== StatusCode.Ok;
      }
    }

    public bool IsError
    {
      get
      {
        return myInstrument.StatusCode== StatusCode.Failed;
      }
    }

    public string ErrorText
    {
      get
      {
        // Returns the description whatever the status, not only after a failure.
        return myInstrument.StatusDescription.ToString();
      }
    }
    #endregion //IOSACalcRecord Members


    private void OnResultChanged()
    {
      if(this.ResultChanged!= null)
        ResultChanged(this);
    }
    /// <summary>
    /// Holder count maintained by OSACalcRecordFactory; this class never reads it.
    /// </summary>
    internal int RefCount;

    private void recalculateIfNeeded(bool forceEvent)
    {
      myInput.FillCalcInput(myCalc.Input, myInstrument);

      bool didChangeResult= myCalc.CalculateResult();
      bool didChangeStatus= checkStatusChange();

      // Example: content event with unchanged result and status still fires, because forceEvent is
      // true; a status event with nothing changed fires nothing.
      if(forceEvent || didChangeResult || didChangeStatus)
        OnResultChanged();
    }
    
    private void myInstrument_ContentChangedEvent(object sender, EventArgs e)
    {
      // Forced so listeners re-read fields served straight from the instrument, which may change
      // while the calc result stays the same.
      recalculateIfNeeded(true);
    }

    private void myInstrument_StatusChangedEvent(StatusSource source)
    {
      recalculateIfNeeded(false);
    }

    /// <summary>
    /// Both start false, so the first check reports a change if the instrument is already ready or
    /// failed.
    /// </summary>
    private bool myWasReady, myWasError;
    private bool checkStatusChange()
    {
      bool isReady= this.IsReady;
      bool isError= this.IsError;

      if(isReady!= myWasReady || isError!= myWasError)
      {
        this.myWasReady= isReady;
        this.myWasError= isError;
        return true;
      }

      return false;
    }
	}
}
