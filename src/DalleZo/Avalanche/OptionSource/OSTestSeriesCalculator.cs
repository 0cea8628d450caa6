/*
 * Builds an X range and a contour range from a record set and, when asked, computes a grid of
 * point series: one series per contour value, with one point per X value. Change events from the
 * ranges, the underlying data, the sum calculator, the record source options and the historical
 * volatility calculator all lead to invalidateResult. That method either starts a one-shot delay
 * timer or at once marks the result stale, disposes the old series and raises ResultChanged. The
 * Result getter recomputes lazily on its first read after invalidation. SetRecordSet must run
 * before the other members are used, and Dispose or ClearRecordSet unhook every subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.OptionSource;
using DalleZo.Utility.Serialization;
using DalleZo.Windows.Forms.Utility;

using TVolatility = DalleZo.Avalanche.TVolatility;

namespace DalleZo.Avalanche.OptionSource
{
	// This class calculates a set of curves based on two range collections, X range and Contour range.
	// if any object that affects the calculation is changed (possible by outsider code),
	// OSTestSeriesCalculator fires an event and the results can be accessed via Result property.

	public class OSTestSeriesCalculator : IDisposable, ICalculationDetails
	{
		/// <summary>
		/// Subscribers of ResultChanged; invalidateResult_Inner invokes them with this instance as
		/// the argument.
		/// </summary>
		private OSTestSeriesCalculatorEvent myResultChangedHandler;

		/// <summary>
		/// Uses a 2000 ms delay: the first change starts the one-shot timer, later changes inside
		/// that window do not restart it, and a single ResultChanged fires 2000 ms after the first
		/// change.
		/// </summary>
		public OSTestSeriesCalculator(IOSRecordSet recordSet)
			: this(recordSet, 2000) // The past 2 seconds should be good.
		{
		}

		/// <summary>
		/// While false, RecalcAndFireEvent ignores changes coming from the ranges, the underlying
		/// data and the sum calculator; option and historical volatility changes still invalidate.
		/// </summary>
		private bool myEnabled = true;

		/// <summary>
		/// An eventDelayMs of zero or less creates no timer, so every invalidation fires
		/// ResultChanged at once.
		/// </summary>
		public OSTestSeriesCalculator(IOSRecordSet recordSet, int eventDelayMs)
		{
			SetRecordSet(recordSet, eventDelayMs);
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the historical volatility calculator and its data inspection registration
		/// first, then unhooks and releases everything ClearRecordSet owns.
		/// </summary>
		public void Dispose()
		{
			deinitHVCalc();
			ClearRecordSet();
		}

		/// <summary>
		/// Each handler is removed before its object is dropped, so a replaced object can no longer
		/// call back into this instance. Every step is null-guarded, so the method may run before
		/// any record set is set or run repeatedly. The underlying data, timer and sum calculator
		/// are disposed, while the two ranges are only unsubscribed and dropped.
		/// </summary>
		public void ClearRecordSet()
		{
			if (myRecordSet != null)
			{
				myRecordSet.RecordSource.OSOptionsChanged -= new OSInstrumentSourceEventHandler(RecordSource_OSOptionsChanged);
			}
			if (myEventDelayTimer != null)
			{
				myEventDelayTimer.Tick -= new EventHandler(OnEventDelayTimer_Tick);
				myEventDelayTimer.Dispose();
				myEventDelayTimer = null;
			}
			if (myUnderlying != null)
			{
				myUnderlying.Changed -= new OSUnderlyingDataEvent(myUnderlying_Changed);
				myUnderlying.Dispose();
				myUnderlying = null;
			}
			if (myXRange != null)
			{
				myXRange.Changed -= new OSXRangeDataEvent(myXRange_Changed);
				myXRange = null;
			}
			if (myContour != null)
			{
				myContour.Changed -= new OSXRangeDataEvent(myContour_Changed);
				myContour = null;
			}
			if (mySumCalculator != null)
			{
				mySumCalculator.FormulaChanged -= new OSSumCalculatorEventHandler(mySumCalculator_FormulaChanged);
				mySumCalculator.Dispose();
				mySumCalculator = null;
			}
		}

		/// <summary>
		/// recordSet must be non-null because it is dereferenced at once. The defaults for both
		/// ranges come from the first underlier's recent price and a days-to-expiry value, and new
		/// listener objects are created and subscribed.
		/// </summary>
		public void SetRecordSet(IOSRecordSet recordSet, int eventDelayMs)
		{
			ClearRecordSet();

			myRecordSet = recordSet;

			myRecordSet.RecordSource.OSOptionsChanged += new OSInstrumentSourceEventHandler(RecordSource_OSOptionsChanged);

			// Without an underlier the price stays undefined and the range defaults are built from
			// it as is.
			Price firstPrice = myRecordSet.FirstUnderlier != null ?
				(Price)myRecordSet.FirstUnderlier.ReadFieldValue(StandardRecordFields.RECENT, false)
				: Price.UNDEFINED;

			// Days to expiry resolves in order: AnyOptionDTE, then the first option's DTE, then
			// the first underlier's DTE, which overwrites the option's value when both records
			// exist. If the result is still undefined it becomes 60. For example, a set with only
			// an underlier whose DTE is undefined ends with 60.
			int firstDTE = myRecordSet.AnyOptionDTE;
			if (Value.IsUndefined(firstDTE))
			{
				if (myRecordSet.FirstOption != null)
				{
					firstDTE = (int)myRecordSet.FirstOption.ReadFieldValue(StandardRecordFields.DTE, false);
				}
				if (myRecordSet.FirstUnderlier != null)
				{
					firstDTE = (int)myRecordSet.FirstUnderlier.ReadFieldValue(StandardRecordFields.DTE, false);
				}
				if (Value.IsUndefined(firstDTE))
				{
					// Somebody might have GT records for underlying only.
					firstDTE = 60;
				}
			}

			// Strike bounds for the X range come from the record set's search result; the contour
			// default takes no strike bounds.
			double minStrike = myRecordSet.Search.Result.MinStrike;
			double maxStrike = myRecordSet.Search.Result.MaxStrike;
			myXRange = OSXRangeData.CreateRangeDefault(firstPrice, minStrike, maxStrike,
				recordSet.StrikeInterval, recordSet.MidVolatility, firstDTE);
			myXRange.Changed += new OSXRangeDataEvent(myXRange_Changed);

			myContour = OSXRangeData.CreateContourDefault(firstPrice,
				recordSet.StrikeInterval, recordSet.MidVolatility, firstDTE);
			myContour.Changed += new OSXRangeDataEvent(myContour_Changed);

			myUnderlying = new OSUnderlyingData(myRecordSet);
			myUnderlying.Changed += new OSUnderlyingDataEvent(myUnderlying_Changed);

			mySumCalculator = new OSRecordSetTestSeriesCalculator(myRecordSet);
			mySumCalculator.FormulaChanged += new OSSumCalculatorEventHandler(mySumCalculator_FormulaChanged);

			// Circular = false makes the timer one-shot: invalidateResult starts it, and
			// invalidateResult_Inner stops it when the tick arrives.
			if (eventDelayMs > 0)
			{
				myEventDelayTimer = new CommonTimer(eventDelayMs);
				myEventDelayTimer.Tick += new EventHandler(OnEventDelayTimer_Tick);
				myEventDelayTimer.Circular = false;
			}
			else
			{
				myEventDelayTimer = null;
			}

			// Dropping the reference first means the inner invalidation has no old series to
			// dispose. With a timer, ResultChanged arrives only after the delay.
			myResult = null;
			invalidateResult();
		}

		/// <summary>
		/// Calls invalidateResult directly rather than RecalcAndFireEvent, so Enabled = false does
		/// not hold back option changes.
		/// </summary>
		private void RecordSource_OSOptionsChanged(OSInstrumentSource source)
		{
			invalidateResult();
		}
		#endregion

		#region Interface IOSTestSeriesAlgorithm

		public OSXRangeData XRange
		{
			get
			{
				return myXRange;
			}
		}

		public OSXRangeData Contour
		{
			get
			{
				return myContour;
			}
		}

		/// <summary>
		/// Packs both ranges under the fixed names "XRange" and "Contour", which SetRangeValues
		/// looks up again.
		/// </summary>
		public NamedValues GetRangeValues(string nvsName)
		{
			NamedValues retval = new NamedValues(nvsName);

			retval.Add(myXRange.GetValues("XRange"));
			retval.Add(myContour.GetValues("Contour"));

			return retval;
		}

		/// <summary>
		/// Enabled is forced off while both ranges load, so their Changed events cause no separate
		/// invalidations. A single RecalcAndFireEvent follows, and it does nothing if the
		/// calculator was already disabled on entry.
		/// </summary>
		public void SetRangeValues(NamedValues nvs)
		{
			bool oldEnabled = myEnabled;
			myEnabled = false;

			myXRange.SetValues(nvs.GetNamedValues("XRange"));
			myContour.SetValues(nvs.GetNamedValues("Contour"));

			myEnabled = oldEnabled;

			RecalcAndFireEvent();
		}

		/// <summary>
		/// Resets both ranges to defaults from the current record set and does nothing when there
		/// is none. Unlike SetRecordSet, it reads strike bounds from MinStrike and MaxStrike on the
		/// record set itself and gives the contour NaN bounds. When no option DTE is defined it
		/// uses the underlier's DTE, or 60 if there is no underlier.
		/// </summary>
		public void RecalculateRangeValues()
		{
			if (myRecordSet == null)
				return;

			Price firstPrice = myRecordSet.FirstUnderlier != null ?
				(Price)myRecordSet.FirstUnderlier.ReadFieldValue(StandardRecordFields.RECENT, false)
				: Price.UNDEFINED;

			int firstDTE = myRecordSet.AnyOptionDTE;
			if (Value.IsUndefined(firstDTE))
			{
				// Somebody might have GT records for underlying only.
				firstDTE = myRecordSet.FirstUnderlier != null ?
					(int)myRecordSet.FirstUnderlier.ReadFieldValue(StandardRecordFields.DTE, false)
					: 60;
			}

			double minStrike = myRecordSet.MinStrike;
			double maxStrike = myRecordSet.MaxStrike;

			myXRange.SetRangeDefault(firstPrice, minStrike, maxStrike,
				myRecordSet.StrikeInterval, myRecordSet.MidVolatility, firstDTE);
			myContour.SetContourDefault(firstPrice, double.NaN, double.NaN,
				myRecordSet.StrikeInterval, myRecordSet.MidVolatility, firstDTE);

			// The forced invalidation bypasses the delay timer, so subscribers hear of the reset
			// at once.
			myResult = null;
			invalidateResult(true);
		}

		/// <summary>
		/// Serialises both ranges as XML under the root name "TestRange"; the setter parses the XML
		/// and goes through SetRangeValues with its single recalculation.
		/// </summary>
		public string RangeValuesAsXml
		{
			get
			{
				NamedValues nvs = GetRangeValues("TestRange");
				return nvs.AsXml;
			}
			set
			{
				SetRangeValues(NamedValues.CreateFrom(value));
			}
		}

		public OSUnderlyingData UnderlyingData
		{
			get
			{
				return myUnderlying;
			}
		}

		/// <summary>
		/// Lazy: calculate runs only on the first read after an invalidation. The result may be
		/// null when the range-type pair has no calculation.
		/// </summary>
		public OSPointSeries[] Result
		{
			get
			{
				if (myResultValid == false)
				{
					myResult = calculate();
					myResultValid = true;
				}

				return myResult;
			}
		}

		public event OSTestSeriesCalculatorEvent ResultChanged
		{
			add { myResultChangedHandler += value; }
			remove { myResultChangedHandler -= value; }
		}

		#endregion

		/// <summary>
		/// Only invalidates; the actual computation waits until the next Result read.
		/// </summary>
		private void RecalcAndFireEvent()
		{
			if (myEnabled == false)
				return;

			invalidateResult();
		}

		/// <summary>
		/// A History X range takes precedence over any contour type and creates or refreshes the
		/// historical volatility calculator. Every other X type releases that calculator. The
		/// remaining pairs dispatch on contour then X type; pairs on the same axis, Volatility
		/// paired with VolChange, and a Current contour with anything but Strike all yield null.
		/// </summary>
		private OSPointSeries[] calculate()
		{
			if (myXRange.RangeType == EOSXRangeType.History)
			{
				initHVCalc();
				return calcHistory();
			}
			else
			{
				deinitHVCalc();
			}

			switch (myContour.RangeType)
			{
				case EOSXRangeType.Futures:
					switch (myXRange.RangeType)
					{
						case EOSXRangeType.Futures: return null;
						case EOSXRangeType.Time: return calcFutTim();
						case EOSXRangeType.Volatility: return calcFutVol();
						case EOSXRangeType.VolChange: return calcFutVCh();
						case EOSXRangeType.Strike: return calcFutStr();
					}
					break;
				case EOSXRangeType.Time:
					switch (myXRange.RangeType)
					{
						case EOSXRangeType.Futures: return calcTimFut();
						case EOSXRangeType.Time: return null;
						case EOSXRangeType.Volatility: return calcTimVol();
						case EOSXRangeType.VolChange: return calcTimVCh();
						case EOSXRangeType.Strike: return calcTimStr();
					}
					break;
				case EOSXRangeType.Volatility:
					switch (myXRange.RangeType)
					{
						case EOSXRangeType.Futures: return calcVolFut();
						case EOSXRangeType.Time: return calcVolTim();
						case EOSXRangeType.Volatility: return null;
						case EOSXRangeType.VolChange: return null;
						case EOSXRangeType.Strike: return calcVolStr();
					}
					break;
				case EOSXRangeType.VolChange:
					switch (myXRange.RangeType)
					{
						case EOSXRangeType.Futures: return calcVChFut();
						case EOSXRangeType.Time: return calcVChTim();
						case EOSXRangeType.Volatility: return null;
						case EOSXRangeType.VolChange: return null;
						case EOSXRangeType.Strike: return calcVChStr();
					}
					break;
				case EOSXRangeType.Current:
					switch (myXRange.RangeType)
					{
						case EOSXRangeType.Strike: return calcCurStr();
					}
					break;
			}

			return null;
		}

		/// <summary>
		/// Pattern shared by the calculator-based grids: defaults are set once, then the contour
		/// parameter is set per series and the X parameter per point, and mySumCalculator.Result is
		/// read each time. Other parameters keep their defaults for the whole grid. Three contour
		/// prices and ten dates give three series of ten points, in CreateRange order.
		/// </summary>
		private OSPointSeries[] calcFutTim()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (Price contourPrice in myContour.Futures.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsPrice = contourPrice;

				mySumCalculator.FuturesPrice = contourPrice;

				ArrayList seriesPointsL = new ArrayList();
				foreach (DalleZo.Utility.Date dt in myXRange.Time.CreateRange())
				{
					mySumCalculator.ValuationDate = dt;

					seriesPointsL.Add(new OSPoint(dt, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Same grid with futures prices as contours and volatilities on the X axis.
		/// </summary>
		private OSPointSeries[] calcFutVol()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (Price contourPrice in myContour.Futures.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsPrice = contourPrice;

				mySumCalculator.FuturesPrice = contourPrice;

				ArrayList seriesPointsL = new ArrayList();
				foreach (TVolatility vol in myXRange.Volatility.CreateRange())
				{
					mySumCalculator.Volatility = vol;

					seriesPointsL.Add(new OSPoint(vol, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Same grid with the volatility change applied per point and stored as the point's X
		/// value.
		/// </summary>
		private OSPointSeries[] calcFutVCh()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (Price contourPrice in myContour.Futures.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsPrice = contourPrice;

				mySumCalculator.FuturesPrice = contourPrice;

				ArrayList seriesPointsL = new ArrayList();
				foreach (TVolatility vol in myXRange.VolChange.CreateRange())
				{
					mySumCalculator.VolChange = vol;

					seriesPointsL.Add(new OSPoint(vol, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Contours are valuation dates; each series varies the futures price along the X axis.
		/// </summary>
		private OSPointSeries[] calcTimFut()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (DalleZo.Utility.Date contourDate in myContour.Time.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsDate = contourDate;

				mySumCalculator.ValuationDate = contourDate;

				ArrayList seriesPointsL = new ArrayList();
				foreach (Price prices in myXRange.Futures.CreateRange())
				{
					mySumCalculator.FuturesPrice = prices;

					seriesPointsL.Add(new OSPoint(prices, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Contours are valuation dates; each series varies the volatility along the X axis.
		/// </summary>
		private OSPointSeries[] calcTimVol()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (DalleZo.Utility.Date contourDate in myContour.Time.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsDate = contourDate;

				mySumCalculator.ValuationDate = contourDate;

				ArrayList seriesPointsL = new ArrayList();
				foreach (TVolatility vol in myXRange.Volatility.CreateRange())
				{
					mySumCalculator.Volatility = vol;

					seriesPointsL.Add(new OSPoint(vol, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Contours are valuation dates; each series varies the volatility change along the X axis.
		/// </summary>
		private OSPointSeries[] calcTimVCh()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (DalleZo.Utility.Date contourDate in myContour.Time.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsDate = contourDate;

				mySumCalculator.ValuationDate = contourDate;

				ArrayList seriesPointsL = new ArrayList();
				foreach (TVolatility vol in myXRange.VolChange.CreateRange())
				{
					mySumCalculator.VolChange = vol;

					seriesPointsL.Add(new OSPoint(vol, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Contours are volatilities; each series varies the futures price along the X axis.
		/// </summary>
		private OSPointSeries[] calcVolFut()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (TVolatility contourVola in myContour.Volatility.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsVolatility = contourVola;

				mySumCalculator.Volatility = contourVola;

				ArrayList seriesPointsL = new ArrayList();
				foreach (Price prices in myXRange.Futures.CreateRange())
				{
					mySumCalculator.FuturesPrice = prices;

					seriesPointsL.Add(new OSPoint(prices, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Contours are volatilities; each series varies the valuation date along the X axis.
		/// </summary>
		private OSPointSeries[] calcVolTim()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (TVolatility contourVola in myContour.Volatility.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsVolatility = contourVola;

				mySumCalculator.Volatility = contourVola;

				ArrayList seriesPointsL = new ArrayList();
				foreach (DalleZo.Utility.Date date in myXRange.Time.CreateRange())
				{
					mySumCalculator.ValuationDate = date;

					seriesPointsL.Add(new OSPoint(date, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Contours are volatility changes; each series varies the futures price along the X axis.
		/// </summary>
		private OSPointSeries[] calcVChFut()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (TVolatility contourVolChange in myContour.VolChange.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				// A volatility change is stored in the contour through AsVolatility.
				seriesP.Contour.AsVolatility = contourVolChange;

				mySumCalculator.VolChange = contourVolChange;

				ArrayList seriesPointsL = new ArrayList();
				foreach (Price prices in myXRange.Futures.CreateRange())
				{
					mySumCalculator.FuturesPrice = prices;

					seriesPointsL.Add(new OSPoint(prices, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Contours are volatility changes; each series varies the valuation date along the X axis.
		/// </summary>
		private OSPointSeries[] calcVChTim()
		{
			ArrayList aL = new ArrayList();

			mySumCalculator.SetDefaults();

			foreach (TVolatility contourVolChange in myContour.VolChange.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);
				seriesP.Contour.AsVolatility = contourVolChange;

				mySumCalculator.VolChange = contourVolChange;

				ArrayList seriesPointsL = new ArrayList();
				foreach (DalleZo.Utility.Date date in myXRange.Time.CreateRange())
				{
					mySumCalculator.ValuationDate = date;

					seriesPointsL.Add(new OSPoint(date, mySumCalculator.Result));
				}
				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Strike X ranges bypass the sum calculator. Active options inside the X strike bounds are
		/// sorted by strike, and each record adds its contribution to a running sum through
		/// UpdateSum. Only the contour price is passed; the date and both volatility inputs are
		/// undefined. The sorted list is extracted again for every contour value.
		/// </summary>
		private OSPointSeries[] calcFutStr()
		{
			ArrayList aL = new ArrayList();
			bool hasData;

			foreach (Price contourPrice in myContour.Futures.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);

				seriesP.Contour.AsPrice = contourPrice;

				ArrayList seriesPointsL = new ArrayList();

				OSOptionRecord[] sortedOptions = extractOptionsSortedByStrike(
					myXRange.Strike.Begin, myXRange.Strike.End);

				Price oldStrike = Price.UNDEFINED;
				OSYValue sum = default(OSYValue);
				sum.Clear();
				hasData = false;
				foreach (OSOptionRecord optRec in sortedOptions)
				{
					// Records whose strikes are soft-equal to the current group's strike fold into
					// one point. Strikes 100, 100 and 105 give a point at 100 holding the sum of
					// two records, then a point at 105.
					bool isSameStrike = Value.IsSoftEqual(optRec.UserStrike.AsDouble, oldStrike.AsDouble);
					if (isSameStrike == false)
					{
						if (hasData == true)
							seriesPointsL.Add(new OSPoint(oldStrike, sum));

						oldStrike = optRec.UserStrike;
						sum.Clear();
					}

					optRec.UpdateSum(true, contourPrice, DalleZo.Utility.Date.Undefined,
						TVolatility.UNDEFINED, TVolatility.UNDEFINED, ref sum);

					hasData = true;
				}
				// Flushes the last strike group. With no matching options hasData stays false and
				// the series has zero points.
				if (hasData == true)
					seriesPointsL.Add(new OSPoint(oldStrike, sum));

				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Same strike grouping as calcFutStr, passing only the contour date to UpdateSum.
		/// </summary>
		private OSPointSeries[] calcTimStr()
		{
			ArrayList aL = new ArrayList();
			bool hasData;

			DalleZo.Utility.Date[] timeCollection = myContour.Time.CreateRange();
			foreach (DalleZo.Utility.Date contourTime in timeCollection)
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);

				seriesP.Contour.AsDate = contourTime;

				ArrayList seriesPointsL = new ArrayList();

				OSOptionRecord[] sortedOptions = extractOptionsSortedByStrike(
					myXRange.Strike.Begin, myXRange.Strike.End);

				Price oldStrike = Price.UNDEFINED;
				OSYValue sum = default(OSYValue);
				sum.Clear();
				hasData = false;
				foreach (OSOptionRecord optRec in sortedOptions)
				{
					bool isSameStrike = Value.IsSoftEqual(optRec.UserStrike.AsDouble, oldStrike.AsDouble);
					if (isSameStrike == false)
					{
						if (hasData == true)
							seriesPointsL.Add(new OSPoint(oldStrike, sum));

						oldStrike = optRec.UserStrike;
						sum.Clear();
					}

					optRec.UpdateSum(true, Price.UNDEFINED, contourTime,
						TVolatility.UNDEFINED, TVolatility.UNDEFINED, ref sum);

					hasData = true;
				}
				if (hasData == true)
					seriesPointsL.Add(new OSPoint(oldStrike, sum));

				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Same strike grouping as calcFutStr, passing only the contour volatility to UpdateSum.
		/// </summary>
		private OSPointSeries[] calcVolStr()
		{
			ArrayList aL = new ArrayList();
			bool hasData;

			foreach (TVolatility contourVola in myContour.Volatility.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);

				seriesP.Contour.AsVolatility = contourVola;

				ArrayList seriesPointsL = new ArrayList();

				OSOptionRecord[] sortedOptions = extractOptionsSortedByStrike(
					myXRange.Strike.Begin, myXRange.Strike.End);

				Price oldStrike = Price.UNDEFINED;
				OSYValue sum = default(OSYValue);
				sum.Clear();
				hasData = false;
				foreach (OSOptionRecord optRec in sortedOptions)
				{
					bool isSameStrike = Value.IsSoftEqual(optRec.UserStrike.AsDouble, oldStrike.AsDouble);
					if (isSameStrike == false)
					{
						if (hasData == true)
							seriesPointsL.Add(new OSPoint(oldStrike, sum));

						oldStrike = optRec.UserStrike;
						sum.Clear();
					}

					optRec.UpdateSum(true, Price.UNDEFINED, DalleZo.Utility.Date.Undefined, contourVola,
						TVolatility.UNDEFINED, ref sum);

					hasData = true;
				}
				if (hasData == true)
					seriesPointsL.Add(new OSPoint(oldStrike, sum));

				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Same strike grouping as calcFutStr, passing only the contour volatility change to
		/// UpdateSum.
		/// </summary>
		private OSPointSeries[] calcVChStr()
		{
			ArrayList aL = new ArrayList();
			bool hasData;

			foreach (TVolatility contourVolChange in myContour.VolChange.CreateRange())
			{
				OSPointSeries seriesP = new OSPointSeries(myRecordSet);

				seriesP.Contour.AsVolatility = contourVolChange;

				ArrayList seriesPointsL = new ArrayList();

				OSOptionRecord[] sortedOptions = extractOptionsSortedByStrike(
					myXRange.Strike.Begin, myXRange.Strike.End);

				Price oldStrike = Price.UNDEFINED;
				OSYValue sum = default(OSYValue);
				sum.Clear();
				hasData = false;
				foreach (OSOptionRecord optRec in sortedOptions)
				{
					bool isSameStrike = Value.IsSoftEqual(optRec.UserStrike.AsDouble, oldStrike.AsDouble);
					if (isSameStrike == false)
					{
						if (hasData == true)
							seriesPointsL.Add(new OSPoint(oldStrike, sum));

						oldStrike = optRec.UserStrike;
						sum.Clear();
					}

					optRec.UpdateSum(true, Price.UNDEFINED, DalleZo.Utility.Date.Undefined,
						TVolatility.UNDEFINED, contourVolChange, ref sum);

					hasData = true;
				}
				if (hasData == true)
					seriesPointsL.Add(new OSPoint(oldStrike, sum));

				seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

				aL.Add(seriesP);
			}

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		/// <summary>
		/// Produces two date-based series, historical volatility and historical implied volatility,
		/// labelled with the symbol, the period and the centering mode.
		/// </summary>
		private OSPointSeries[] calcHistory()
		{
			List<OSPointSeries> list = new List<OSPointSeries>();
			// initHVCalc returns without creating myHVCalc when there is no record set or first
			// underlier, and there is then nothing to calculate.
			if (myHVCalc == null)
				return null;
			OSHistoricalVolatility.SSeries sSeries = myHVCalc.Series;
			string symbol = myHVCalc.Input.Symbol;
			int period = myHVCalc.Input.HistVolPeriod;
			bool center = myHVCalc.Input.IsHistVolCentered;

			OSPointSeries historicalSeries = new OSPointSeries(myRecordSet);
			historicalSeries.Contour.AsString = "HV(" + symbol + ", " + period + ", " + (center ? "Centered" : "NonCentered") + ")";
			List<OSPoint> historicalPoints = new List<OSPoint>();

			OSPointSeries implSeries = new OSPointSeries(myRecordSet);
			implSeries.Contour.AsString = "Hist IV(" + symbol + ")";
			List<OSPoint> implPoints = new List<OSPoint>();

			double maxHistorical = 0.0;

			// An empty series still returns both curves, each with zero points.
			if (sSeries.IsNullOrEmpty == false)
			{
				// The first period times are skipped, and historical volatility is read at an
				// offset of period while implied volatility uses the time index itself. With a
				// period of 20 and 100 times, each curve gets 80 points, and the point at time 25
				// uses GetHistVol(5) and GetHistImpVol(25).
				for (int i = period; i < sSeries.Times.Count; ++i)
				{
					DalleZo.Utility.Date fsDate = DalleZo.Utility.Date.From(sSeries.Times[i]);

					double histVol = sSeries.GetHistVol(i - period);
					if (double.IsNaN(histVol) == false)
					{
						if (histVol > maxHistorical)
							maxHistorical = histVol;
					}
					historicalPoints.Add(new OSPoint(fsDate, OSYValue.SetHistory(histVol)));

					double histImplVol = sSeries.GetHistImpVol(i);
					implPoints.Add(new OSPoint(fsDate, OSYValue.SetHistory(histImplVol)));
				}
			}

			historicalSeries.Points = historicalPoints.ToArray();
			implSeries.Points = implPoints.ToArray();

			list.Add(historicalSeries);
			list.Add(implSeries);

			return list.ToArray();
		}

		/// <summary>
		/// Single series labelled "Current": active options in the X strike bounds are grouped by
		/// strike with every scenario input undefined.
		/// </summary>
		private OSPointSeries[] calcCurStr()
		{
			ArrayList aL = new ArrayList();
			bool hasData;

			OSPointSeries seriesP = new OSPointSeries(myRecordSet);

			seriesP.Contour.AsString = "Current";

			ArrayList seriesPointsL = new ArrayList();

			OSOptionRecord[] sortedOptions = extractOptionsSortedByStrike(
				myXRange.Strike.Begin, myXRange.Strike.End);

			Price oldStrike = Price.UNDEFINED;
			OSYValue sum = default(OSYValue);
			sum.Clear();
			hasData = false;
			foreach (OSOptionRecord optRec in sortedOptions)
			{
				bool isSameStrike = Value.IsSoftEqual(optRec.UserStrike.AsDouble, oldStrike.AsDouble);
				if (isSameStrike == false)
				{
					if (hasData == true)
						seriesPointsL.Add(new OSPoint(oldStrike, sum));

					oldStrike = optRec.UserStrike;
					sum.Clear();
				}

				optRec.UpdateSum(true, Price.UNDEFINED, DalleZo.Utility.Date.Undefined,
					TVolatility.UNDEFINED, TVolatility.UNDEFINED, ref sum);

				hasData = true;
			}
			if (hasData == true)
				seriesPointsL.Add(new OSPoint(oldStrike, sum));

			seriesP.Points = (OSPoint[])seriesPointsL.ToArray(typeof(OSPoint));

			aL.Add(seriesP);

			return (OSPointSeries[])aL.ToArray(typeof(OSPointSeries));
		}

		private OSOptionRecord[] extractOptionsSortedByStrike()
		{
			return extractOptionsSortedByStrike(Price.UNDEFINED, Price.UNDEFINED);
		}

		/// <summary>
		/// Sorts by UserStrike in ascending order. Null entries, and objects that are not
		/// OSOptionRecord, sort first and compare equal to each other.
		/// </summary>
		private class OSOptionRecordStrikeComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				OSOptionRecord recX = x as OSOptionRecord;
				OSOptionRecord recY = y as OSOptionRecord;

				if (recX == null)
				{
					if (recY != null)
						return -1;
					else
						return 0;
				}
				if (recY == null)
				{
					return 1;
				}

				double val = recX.UserStrike.AsDouble;
				return val.CompareTo(recY.UserStrike.AsDouble);
			}

			#endregion

			public static readonly IComparer Instance = new OSOptionRecordStrikeComparer();
		}

		/// <summary>
		/// A NaN value is always out of range, and a NaN bound leaves that side open. Bounds are
		/// inclusive under soft comparison: with 100 and 110, both 100 and 110 pass and 99 fails.
		/// </summary>
		private bool isInRange(double d, double dMin, double dMax)
		{
			if (double.IsNaN(d))
				return false;

			if (double.IsNaN(dMin) == false)
			{
				if (Value.SoftCompare(dMin, d) > 0)
					return false;
			}
			if (double.IsNaN(dMax) == false)
			{
				if (Value.SoftCompare(dMax, d) < 0)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Keeps only active options whose strike lies in range and sorts them by strike. Without a
		/// record set the result is an empty array.
		/// </summary>
		private OSOptionRecord[] extractOptionsSortedByStrike(Price minStrike, Price maxStrike)
		{
			ArrayList res = new ArrayList();

			if (myRecordSet != null)
			{
				foreach (OSOptionRecord rec in myRecordSet.AllOptions)
				{
					if (rec.IsActive == false)
						continue;

					if (isInRange(rec.UserStrike.AsDouble, minStrike.AsDouble, maxStrike.AsDouble))
						res.Add(rec);
				}
			}

			res.Sort(OSOptionRecordStrikeComparer.Instance);

			return (OSOptionRecord[])res.ToArray(typeof(OSOptionRecord));
		}

		/// <summary>
		/// The range, underlying and formula handlers all pass through the Enabled gate in
		/// RecalcAndFireEvent.
		/// </summary>
		private void myXRange_Changed(OSXRangeData source)
		{
			RecalcAndFireEvent();
		}

		private void myContour_Changed(OSXRangeData source)
		{
			RecalcAndFireEvent();
		}

		private void myUnderlying_Changed(OSUnderlyingData source)
		{
			RecalcAndFireEvent();
		}

		private void mySumCalculator_FormulaChanged(IOSSumCalculator source)
		{
			RecalcAndFireEvent();
		}

		/// <summary>
		/// Re-enabling fires one invalidation to catch up on changes ignored while disabled;
		/// disabling fires nothing.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return myEnabled;
			}
			set
			{
				if (myEnabled == value)
					return;
				myEnabled = value;
				if (myEnabled == true)
				{
					RecalcAndFireEvent();
				}
			}
		}

		#region Result-Invalidation Cluster

		private void invalidateResult()
		{
			invalidateResult(false);
		}

		/// <summary>
		/// Without force and with a timer, the timer starts only if it is idle, so the delay counts
		/// from the first change of a burst. Forced calls, or a missing timer, invalidate at once.
		/// </summary>
		private void invalidateResult(bool forceInvalidation)
		{
			if ((forceInvalidation == false) && (myEventDelayTimer != null))
			{
				if (myEventDelayTimer.Enabled == false)
				{
					myEventDelayTimer.Start();
				}
			}
			else
			{
				invalidateResult_Inner();
			}
		}

		private void OnEventDelayTimer_Tick(object sender, EventArgs e)
		{
			invalidateResult_Inner();
		}

		/// <summary>
		/// Stopping the timer keeps a pending tick from firing a second event after a forced
		/// invalidation. Old series are disposed and their slots nulled before subscribers are
		/// told, so a handler that reads Result gets a fresh calculation.
		/// </summary>
		private void invalidateResult_Inner()
		{
			if (myEventDelayTimer != null)
				myEventDelayTimer.Stop();

			myResultValid = false;
			if (myResult != null)
			{
				for (int i = 0; i < myResult.Length; ++i)
				{
					if (myResult[i] != null)
					{
						myResult[i].Dispose();
						myResult[i] = null;
					}
				}
			}
			if (myResultChangedHandler != null)
			{
				myResultChangedHandler(this);
			}
		}
		#endregion

		#region HistoricalVolatility Cluster
		/// <summary>
		/// Creates the historical volatility calculator on first use and registers it for data
		/// inspection. Every call then rewrites its input from the X history range and the record
		/// source options. It returns early without a record set or first underlier, which leaves
		/// calcHistory with nothing to compute.
		/// </summary>
		private void initHVCalc()
		{
			if (myRecordSet == null)
				return;

			OSFuturesRecord und = myRecordSet.FirstUnderlier;
			if (und == null)
				return;

			string underlyingSymbol = und.Symbol;

			if (myHVCalc == null)
			{
				myHVCalc = new OSHistoricalVolatility(myRecordSet);
				myHVCalc.Changed += new OSHistoricalVolatility.ChangedHandler(myHVCalc_Changed);

				RegisterDataInspection();
			}

			// The edited input is written back as a whole through the Input setter, which is how
			// the new settings reach the calculator.
			OSHistoricalVolatility.SInput hvInput = myHVCalc.Input;
			hvInput.Symbol = myRecordSet.FirstUnderlier.Symbol;
			hvInput.FromDate = myXRange.History.Begin.ToDateTime();
			hvInput.ToDate = myXRange.History.End.ToDateTime();
			hvInput.HistVolPeriod = myRecordSet.RecordSource.OSOptions.HistVolDays;
			hvInput.IsHistVolCentered = myRecordSet.RecordSource.OSOptions.HistVolCentered;
			hvInput.HistVolIncludeIncomplete = myRecordSet.RecordSource.OSOptions.HistVolIncludeIncomplete;
			hvInput.Aggregation = Avalanche.TimeSeriesSuite.Aggregation.Daily;
			hvInput.CalculateHV = true;
			myHVCalc.Input = hvInput;
		}

		/// <summary>
		/// The returned key is kept so UnregisterDataInspection can remove the same entry.
		/// </summary>
		private void RegisterDataInspection()
		{
			myDataInspectionKey = global::DataInspection.DataInspectionManager.Instance.Register(
			    "OptionSource", myHVCalc);
		}

		private void UnregisterDataInspection()
		{
			global::DataInspection.DataInspectionManager.Instance.Unregister(myDataInspectionKey);
		}

		/// <summary>
		/// No-op when no calculator exists. The handler is removed before disposal so a disposed
		/// calculator cannot trigger invalidation.
		/// </summary>
		private void deinitHVCalc()
		{
			if (myHVCalc != null)
			{
				myHVCalc.Changed -= new OSHistoricalVolatility.ChangedHandler(myHVCalc_Changed);
				myHVCalc.Dispose();
				myHVCalc = null;

				UnregisterDataInspection();
			}
		}

		/// <summary>
		/// Invalidates directly, bypassing Enabled; isLastBarUpdateOnly does not change the
		/// handling.
		/// </summary>
		private void myHVCalc_Changed(OSHistoricalVolatility sender, bool isLastBarUpdateOnly)
		{
			invalidateResult();
		}
		#endregion

		#region ICalculationDetails Members

		/// <summary>
		/// True only while a historical volatility calculator exists, that is after a History
		/// calculation and before the X range leaves History.
		/// </summary>
		public bool CanExport()
		{
			return myHVCalc != null;
		}

		void ICalculationDetails.ExportToFile(string fileName)
		{
			if (myHVCalc != null)
				((ICalculationDetails)myHVCalc).ExportToFile(fileName);
		}

		/// <summary>
		/// Exposes the historical volatility calculator, or null when none exists.
		/// </summary>
		public DataInspection.IDataInspection DataInspection
		{
			get
			{
				return myHVCalc;
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Set by RegisterDataInspection and passed back on unregistration.
		/// </summary>
		private string myDataInspectionKey;

		private OSHistoricalVolatility myHVCalc;

		private IOSRecordSet myRecordSet;

		private OSXRangeData myXRange;
		private OSXRangeData myContour;
		private OSUnderlyingData myUnderlying;

		private IOSSumCalculator mySumCalculator;

		/// <summary>
		/// Starts false so the first Result read runs calculate.
		/// </summary>
		private bool myResultValid = false;
		private OSPointSeries[] myResult = null;
		/// <summary>
		/// Null when the record set was set with a delay of zero or less, which makes every
		/// invalidation immediate.
		/// </summary>
		private CommonTimer myEventDelayTimer;

		#endregion
	}
}
