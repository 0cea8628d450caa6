/*
 * Sums the active records of a record set into one OSYValue under a test scenario of futures
 * price, valuation date, volatility and vol change, and caches that sum. The property setters and
 * the record set's DataChanged handler only clear the valid flag, and Result recomputes lazily on
 * the next read. During the sum, each record gets the scenario futures price shifted by its own
 * futures' theoretical price minus the first underlier's. FormulaChanged is raised only when the
 * record set changes or reports new data, not when a scenario property changes.
 */
using System;

using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource {

public class OSRecordSetTestSeriesCalculator : IOSSumCalculator, IDisposable {
	private OSSumCalculatorEventHandler OSSumCalculatorEvent;

	private IOSRecordSet myRecordSet;
	private Price myFuturesPrice;
	private Date myValuationDate;
	private TVolatility myVolatility;
	private TVolatility myVolChange;

	private OSYValue myResult;
	private bool myResultValid;


	public OSRecordSetTestSeriesCalculator( IOSRecordSet recordSet )
	{
		SetRecordSet(recordSet);
	}
	public void Dispose() {
		// Detaching also raises FormulaChanged once more, with the source passed as null.
		SetRecordSet(null);
	}

	public void SetRecordSet( IOSRecordSet recordSet )
	{
		// Returning early on the same set avoids a second DataChanged subscription and a needless
		// FormulaChanged.
		if (recordSet == myRecordSet)
			return;
		if (myRecordSet != null) {
			myRecordSet.DataChanged -= OnRecordSet_DataChanged;
			myRecordSet = null; }
		myRecordSet = recordSet;
		if (myRecordSet != null)
			myRecordSet.DataChanged += OnRecordSet_DataChanged;
		// Runs even when the new set is null, so the cached sum is dropped and listeners are told.
		OnRecordSet_DataChanged(myRecordSet);
	}
	/// <summary>
	/// Raises no FormulaChanged, so listeners only see the reset through Result.
	/// </summary>
	public void SetDefaults() {
		myFuturesPrice = Price.UNDEFINED;
		myValuationDate = Value.UndefinedDate;
		myVolatility = TVolatility.UNDEFINED;
		myVolChange = TVolatility.UNDEFINED;
		myResultValid = false;
	}


	public Price FuturesPrice {
		get { return myFuturesPrice; }
		set {
			// Assigning an equal value keeps the cached sum valid.
			if (myFuturesPrice == value)
				return;
			myFuturesPrice = value;
			myResultValid = false;
		}
	}
	public Date ValuationDate {
		get { return myValuationDate; }
		set {
			if (myValuationDate == value)
				return;
			myValuationDate = value;
			myResultValid = false;
		}
	}
	public TVolatility Volatility {
		get { return myVolatility; }
		set {
			if (myVolatility == value)
				return;
			myVolatility = value;
			myResultValid = false;
		}
	}
	public TVolatility VolChange {
		get { return myVolChange; }
		set {
			if (myVolChange == value)
				return;
			myVolChange = value;
			myResultValid = false;
		}
	}

	public OSYValue Result {
		get { calculateIfNeeded();  return myResult; }
	}


	public event OSSumCalculatorEventHandler FormulaChanged {
		add { OSSumCalculatorEvent += value; }
		remove { OSSumCalculatorEvent -= value; }
	}

	#region Private
	private void OnRecordSet_DataChanged( IOSRecordSet source )
	{
		myResultValid = false;
		if (OSSumCalculatorEvent != null)
			OSSumCalculatorEvent(this);
	}

	/// <summary>
	/// Gives NaN if there is no set, no first underlier or no futures, and that NaN then flows into
	/// the shifted price. Example: futures at 102 and first underlier at 100 give 2, so a scenario
	/// price of 95 becomes 97.
	/// </summary>
	private double getFuturesPriceDelta( OSFuturesRecord futures )
	{
		if (myRecordSet == null)
			return Double.NaN;
		if (myRecordSet.FirstUnderlier == null)
			return Double.NaN;
		if (futures == null) return Double.NaN;
		Price fp = futures.TheoreticalPrice;
		return fp.AsDouble - myRecordSet.FirstUnderlier.TheoreticalPrice.AsDouble;
	}
	private Price updateFuturesPriceForFutures( Price mainUnderlierPrice, OSFuturesRecord fut )
	{
		double d = getFuturesPriceDelta(fut);
		double newPrice = mainUnderlierPrice.AsDouble + d;
		return new Price(newPrice);
	}

	private Price updateFuturesPriceForOption( Price mainUnderlierPrice, OSOptionRecord opt )
	{
		return updateFuturesPriceForFutures(mainUnderlierPrice, opt.Underlier);
	}
	private Price updateFuturesPriceFor( Price mainUnderlierPrice, IOSRecord rec )
	{
		// An undefined scenario price is passed on unshifted, as are records that are neither
		// futures nor options.
		if (mainUnderlierPrice.IsUndefined())
			return mainUnderlierPrice;
		if (rec is OSFuturesRecord)
			return updateFuturesPriceForFutures(mainUnderlierPrice, rec as OSFuturesRecord);
		if (rec is OSOptionRecord)
			return updateFuturesPriceForOption(mainUnderlierPrice, rec as OSOptionRecord);
		return mainUnderlierPrice;
	}
	private void calculateIfNeeded()
	{
		if (myResultValid)
			return;
		// UpdateSum adds into the result by ref, so it must start empty.
		myResult.Clear();
		Price myfp;
		// With no record set present the result stays empty.
		if (myRecordSet != null)
		foreach (IOSRecord rec in myRecordSet.Records)
			if (rec.IsActive) {
				myfp = updateFuturesPriceFor(FuturesPrice, rec);
				rec.UpdateSum(false, myfp, ValuationDate, Volatility, VolChange, ref myResult);
			}

		// Theta and Vega are rebuilt with the second argument set to true, keeping their double
		// values.
		myResult.Theta = new TGreek(myResult.Theta.DoubleValue, true);
		myResult.Vega = new TGreek(myResult.Vega.DoubleValue, true);
		myResultValid = true;
	}
	#endregion
}
}
