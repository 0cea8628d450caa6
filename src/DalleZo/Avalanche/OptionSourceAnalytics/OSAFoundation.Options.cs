/*
 * Pairs an option instrument with its underlying and an OSAOptionCalc, recomputing the option's
 * result from both whenever a field is read or either instrument reports a change.
 * recalculateIfNeeded feeds the stored input and both instruments into the calc input, runs the
 * calculation and raises ResultChanged when the result or the combined status changed; only the
 * option's content change forces the event. Readiness needs both instruments Ok, and a failure of
 * either one is an error. Constructors do not calculate, so the first result appears on the first
 * read or instrument event. RefCount is kept by the factory that shares the record.
 */
using System;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionSourceAnalytics
{
	/// <summary>
	/// Analytical calculation record for an option and its underlying instrument.
	/// </summary>
	public class OSAOptionCalcRecord: IOSACalcRecord, IDisposable
	{
    private OSAOptionInput myInput;
    private string mySignature;
    private OSAOptionCalc myCalc;
    private Instrument myUnderInstrument;
    private Instrument myOptionInstrument;

    public OSAOptionCalcRecord(InstrumentSource instrumentSource, OSAOptionInput input)
    {
      myInput= input;
      // Left null so the Signature getter builds it from the input on first use.
      mySignature= null; //force recreation in getter
      myCalc= new OSAOptionCalc();

      //prepare underlying instrument
      myUnderInstrument= instrumentSource.CreateInstrument(myInput.UnderlierSymbol.Normalized);
      // Both instruments get handlers; each keeps this record reachable until Dispose detaches
      // them.
      myUnderInstrument.StatusChangedEvent+= new StatusChanged(myUnderInstrument_StatusChangedEvent);
      myUnderInstrument.ContentChangedEvent+= new EventHandler(myUnderInstrument_ContentChangedEvent);

      //prepare option instrument
      myOptionInstrument= instrumentSource.CreateInstrument(myInput.OptionSymbol.Normalized);
      myOptionInstrument.StatusChangedEvent+= new StatusChanged(myOptionInstrument_StatusChangedEvent);
      // No calculation runs here, so Result and the remembered status stay at their initial values
      // until the first read or event.
      myOptionInstrument.ContentChangedEvent+= new EventHandler(myOptionInstrument_ContentChangedEvent);
    }

    public OSAOptionCalcRecord(InstrumentSource instrumentSource, string signature)
    {
      myInput= OSAOptionInput.ParseSignature(signature);
      mySignature= signature;
      myCalc= new OSAOptionCalc();

      //prepare underlying instrument
      myUnderInstrument= instrumentSource.CreateInstrument(myInput.UnderlierSymbol.Normalized);
      myUnderInstrument.StatusChangedEvent+= new StatusChanged(myUnderInstrument_StatusChangedEvent);
      myUnderInstrument.ContentChangedEvent+= new EventHandler(myUnderInstrument_ContentChangedEvent);

      //prepare option instrument
      myOptionInstrument= instrumentSource.CreateInstrument(myInput.OptionSymbol.Normalized);
      myOptionInstrument.StatusChangedEvent+= new StatusChanged(myOptionInstrument_StatusChangedEvent);
      myOptionInstrument.ContentChangedEvent+= new EventHandler(myOptionInstrument_ContentChangedEvent);
    }

    public void Dispose()
    {
      // The option instrument is detached and disposed before the underlying; each step is skipped
      // if already done.
      if(myOptionInstrument!= null)
      {
        // A new delegate for the same target and method compares equal, so this removes the
        // handler added in the constructor.
        myOptionInstrument.StatusChangedEvent-= new StatusChanged(myOptionInstrument_StatusChangedEvent);
        myOptionInstrument.ContentChangedEvent-= new EventHandler(myOptionInstrument_ContentChangedEvent);
        myOptionInstrument.Dispose();
        myOptionInstrument= null;
      }

      if(myUnderInstrument!= null)
      {
        myUnderInstrument.StatusChangedEvent-= new StatusChanged(myUnderInstrument_StatusChangedEvent);
        myUnderInstrument.ContentChangedEvent-= new EventHandler(myUnderInstrument_ContentChangedEvent);
        
        myUnderInstrument.Dispose();
        myUnderInstrument= null;
      }
    }

    #region IOSACalcRecord Members
    public OSAOptionInput Input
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
        return myOptionInstrument;
      }
    }

    public Instrument InnerUnderlying
    {
      get
      {
        return myUnderInstrument;
      }
    }

    public event OSACalcRecordEventHandler ResultChanged;
    
    public object ReadFieldValue(RecordSuite.RecordField fld)
    {
      // Recomputing first also refreshes myCalc.Input, which the put/call, DTE and DPY cases below
      // read.
      recalculateIfNeeded(false);

      #region BS fields
      // A Black-Scholes field other than these six drops out of the chain to the option instrument
      // read at the end.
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
        if(fld== OSFields.PC)
        {
          // Put or call comes from the calc input filled by FillCalcInput, not from the stored
          // input directly.
          return myCalc.Input.IsPutOption ? "P" : "C";
        }
        else if(fld== OSFields.Qty)
        {
          return Input.PositionQty;
        }
        else if(fld== OSFields.U)
        {
          return Input.OptionUpdateMode.Description;
        }
        else if(fld== OSFields.Price)
        {
          return Input.PositionPrice;
        }
        else if(fld== OSFields.Value)
        {
          return Result.Value;
        }
        else if(fld== OSFields.DTE_OS)
        {
          // DTE and DPY come from the calc input, unlike the futures record, which asks the
          // instrument.
          return myCalc.Input.DTE;
        }
        else if(fld== OSFields.DPY_OS)
        {
          return myCalc.Input.DPY;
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
      }
      else if(fld== RecordSuite.StandardRecordFields.SYMBOL)
      {
        // SYMBOL shows the option's name, not the underlying's.
        return InnerInstrument.ShortErgonomicName;
      }
      #endregion

      // Any field not matched above, including OS fields without a case here, is read from the
      // option instrument, never the underlying.
      return InnerInstrument.ReadFieldValue(fld);
    }
    
    public bool IsReady
    {
      get
      {
        // Example: option Ok with underlying still loading gives not ready; if either is Failed,
        // IsError is true.
        return (myOptionInstrument.StatusCode== StatusCode.Ok) && (myUnderInstrument.StatusCode== StatusCode.Ok);
      }
    }

    public bool IsError
    {
      get
      {
        return (myOptionInstrument.StatusCode== StatusCode.Failed) || (myUnderInstrument.StatusCode== StatusCode.Failed);
      }
    }

    public string ErrorText
    {
      get
      {
        // When both failed, the option's description wins; with no failure the text is empty.
        if(myOptionInstrument.StatusCode== StatusCode.Failed)
          return myOptionInstrument.StatusDescription.ToString();
        if(myUnderInstrument.StatusCode== StatusCode.Failed)
          return myUnderInstrument.StatusDescription.ToString();
        return "";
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
      myInput.FillCalcInput(myCalc.Input, myUnderInstrument, myOptionInstrument);

      bool didChangeResult= myCalc.CalculateResult();
      bool didChangeStatus= checkStatusChange();

      // forceEvent fires ResultChanged even when neither the result nor the combined status
      // changed.
      if(forceEvent || didChangeResult || didChangeStatus)
        OnResultChanged();
    }
    
    private void myUnderInstrument_StatusChangedEvent(StatusSource source)
    {
      recalculateIfNeeded(false);
    }

    private void myUnderInstrument_ContentChangedEvent(object sender, EventArgs e)
    {
      // Underlying price changes only raise ResultChanged if they move the result or the status.
      recalculateIfNeeded(false);
    }

    private void myOptionInstrument_StatusChangedEvent(StatusSource source)
    {
      recalculateIfNeeded(false);
    }

    private void myOptionInstrument_ContentChangedEvent(object sender, EventArgs e)
    {
      // Forced so listeners re-read fields served straight from the option instrument, which may
      // change while the calc result stays the same.
      recalculateIfNeeded(true);
    }

    /// <summary>
    /// Both start false, so the first check after both instruments are Ok, or either fails, reports
    /// a change.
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
