/*
 * Holds the X-axis ranges an option chart can switch between (futures price, strike, time,
 * volatility, volatility change and history) and which one is active. It also builds default
 * ranges from market inputs. Instances come only from the static CreateRangeDefault and
 * CreateContourDefault factories, which call the matching Set method on a fresh object. Every
 * property setter, SetValues and both Set methods raise Changed. Default price ranges come from
 * CreateRange, which centres a spread on a value and rounds both ends and the step to a few
 * significant digits.
 */
using System;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;


namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	///	User can not set a new begin or end of the each range
	///	but can only set a new range new instance.
	/// </summary>
	public class OSXRangeData
	{
		private OSPriceRange myFutures;
		private OSPriceRange myStrike;
		private OSDateRange myTime;
		private OSVolatilityRange myVolatility;
		private OSVolatilityRange myVolChange;
		private OSDateRange myHistory;
		private EOSXRangeType myRangeType;


		private OSXRangeData()
		{
		}


		public OSPriceRange Futures
		{
			get { return myFutures; }
			set
			{
				myFutures = value;
				fireChanged();
			}
		}

		public OSPriceRange Strike
		{
			get { return myStrike; }
			set
			{
				myStrike = value;
				fireChanged();
			}
		}

		public OSDateRange Time
		{
			get { return myTime; }
			set
			{
				myTime = value;
				fireChanged();
			}
		}

		public OSVolatilityRange Volatility
		{
			get { return myVolatility; }
			set
			{
				myVolatility = value;
				fireChanged();
			}
		}

		public OSVolatilityRange VolChange
		{
			get { return myVolChange; }
			set
			{
				myVolChange = value;
				fireChanged();
			}
		}


		public OSDateRange History
		{
			get { return myHistory; }
			set
			{
				myHistory = value;
				fireChanged();
			}
		}

		public EOSXRangeType RangeType
		{
			get { return myRangeType; }
			set
			{
				myRangeType = value;
				fireChanged();
			}
		}

		public event OSXRangeDataEvent Changed;

		/// <summary>
		/// Counts the digits of the integer part: 1234 gives log10 3.09, truncated to 3, plus 1,
		/// which is 4.
		/// </summary>
		private static int NDigits(double val)
		{
			return (int)Math.Log10(val) + 1;
		}

		/// <summary>
		/// Keeps nDigits significant digits. For 1234 and 2, m = 10^(4−2) = 100 and
		/// Math.Round(12.34) = 12, giving 1200. Math.Round sends halves to the even neighbour, so
		/// 1050 kept to 2 digits becomes 1000.
		/// </summary>
		private static double RoundToMSDigits(double val, int nDigits)
		{
			int d = NDigits(val);
			double m = Math.Pow(10, d - nDigits);
			return m * Math.Round(val / m);
		}

		/// <summary>
		/// Uses a spread of 10% of val.
		/// </summary>
		private static void CreateRange(double val, int nSteps, out double min, out double max, out double step)
		{
			CreateRange(val, val * 0.1, nSteps, out min, out max, out step);
		}

		private static void CreateRange(double val, double valSpread, int nSteps, out double min, out double max, out double step)
		{
			// A NaN or non-positive spread falls back to 10% of val.
			if (double.IsNaN(valSpread) || valSpread <= 0)
			{
				valSpread = val * 0.1;
			}

			min = max = double.NaN;
			// Rounds both ends to 2 significant digits first, adding precision up to 6 until they
			// differ by more than a relative 0.00001. This keeps the ends distinct for a narrow
			// spread around a large value. For example, val 1234 with spread 100 gives 1184 and
			// 1284, rounded to 1200 and 1300 at p = 2.
			for (int p = 2; p < 7; ++p)
			{
				min = RoundToMSDigits(val - valSpread/2, p);
				max = RoundToMSDigits(val + valSpread/2, p);
				if (min * 1.00001 < max)
					break;
			}

			if (nSteps <= 0)
			{
				nSteps = 1;
			}

			// The step is the span per step rounded to one significant digit: a span of 100 over 3
			// steps is 33.3, giving 30; over 100 steps it gives 1.
			step = RoundToMSDigits((max - min) / nSteps, 1);
			// If rounding leaves a zero step, 10^(digits of val − digits of nSteps) is used
			// instead; for example, 1234 and 3 give 10^(4−1) = 1000.
			if (step == 0)
				step = Math.Pow(10, NDigits(val) - NDigits(nSteps));
		}

		public static OSXRangeData CreateRangeDefault(Price futuresPrice, double minStrike, double maxStrike, double strikeInterval, double midVolatility, int daysToExpiration)
		{
			OSXRangeData xr = new OSXRangeData();
			xr.SetRangeDefault(futuresPrice, minStrike, maxStrike, strikeInterval, midVolatility, daysToExpiration);
			return xr;
		}

		public static OSXRangeData CreateRangeDefault()
		{
			return CreateRangeDefault(Price.UNDEFINED, double.NaN, double.NaN, double.NaN, double.NaN, 60);
		}

		public static OSXRangeData CreateContourDefault(Price futuresPrice, double strikeInterval, double midVolatility, int daysToExpiration)
		{
			OSXRangeData xr = new OSXRangeData();
			xr.SetContourDefault(futuresPrice, double.NaN, double.NaN, strikeInterval, midVolatility, daysToExpiration);
			return xr;
		}

		public static OSXRangeData CreateContourDefault()
		{
			return CreateContourDefault(Price.UNDEFINED, double.NaN, double.NaN, 60);
		}


		private void fireChanged()
		{
			if (Changed != null)
				Changed(this);
		}

		/// <summary>
		/// History is not among the saved groups, so SetValues leaves it unchanged.
		/// </summary>
		public NamedValues GetValues(string nvsName)
		{
			NamedValues nvs = new NamedValues(nvsName);

			nvs.Add(myFutures.GetValues("Futures"));
			nvs.Add(myStrike.GetValues("Strike"));
			nvs.Add(myTime.GetValues("Time"));
			nvs.Add(myVolatility.GetValues("Volatility"));
			nvs.Add(myVolChange.GetValues("VolChange"));
			nvs.Add("RangeType", myRangeType);

			return nvs;
		}

		public void SetValues(NamedValues nvs)
		{
			myFutures.SetValues(nvs.GetNamedValues("Futures"));
			myStrike.SetValues(nvs.GetNamedValues("Strike"));
			myTime.SetValues(nvs.GetNamedValues("Time"));
			myVolatility.SetValues(nvs.GetNamedValues("Volatility"));
			myVolChange.SetValues(nvs.GetNamedValues("VolChange"));
			// A missing RangeType falls back to Futures.
			myRangeType = (EOSXRangeType)nvs.SafeGet("RangeType", EOSXRangeType.Futures);

			fireChanged();
		}

		public void SetRangeDefault(Price futuresPrice, double minStrike, double maxStrike, double strikeInterval, double midVolatility, int daysToExpiration)
		{
			if (futuresPrice.IsUndefined())
			{
				// Without a futures price, the futures axis spans 600 to 1400 in steps of 1.
				myFutures = new OSPriceRange(600, 1400, 1.0);
			}
			else
			{
				// The spread is ten strike intervals split into 100 steps: price 1234 with
				// interval 10 gives 1200 to 1300 in steps of 1. A NaN interval makes the spread
				// fall back to 10% of the price.
				double fb, fe, fd;
				// Adjust Futures range - in the Contour chart's Y axis case.
				CreateRange(futuresPrice.AsDouble, strikeInterval * 10, 100, out fb, out fe, out fd);
				myFutures = new OSPriceRange(fb, fe, fd);
			}

			//Strike - Default strikeInterval
			if (!Value.IsUndefined(minStrike))
			{
				myStrike = new OSPriceRange(minStrike, maxStrike, strikeInterval);
			}
			else
			{
				myStrike = new OSPriceRange(600, 1400, strikeInterval);
			}

			myTime = new OSDateRange(Date.Today, Date.Today + daysToExpiration, 1);

			Date today = Date.Today;
			// History runs from the same calendar day one year back through today.
			Date yearAgo = new Date(today.Year - 1, today.Month, today.Day);
			myHistory = new OSDateRange(yearAgo, today, 1);

			// Picks the volatility band from midVolatility: NaN or below 0.005 gives 0 to 0.1,
			// below 0.05 gives ±0.005, and otherwise ±0.05. For example, 0.2 gives 0.15 to 0.25,
			// all in steps of 0.001.
			if (double.IsNaN(midVolatility) || midVolatility < 0.005)
			{
				myVolatility = new OSVolatilityRange(0, 0.1, 0.001);
			}
			else if (midVolatility < 0.05)
			{
				myVolatility = new OSVolatilityRange(midVolatility - 0.005, midVolatility + 0.005, 0.001);
			}
			else
			{
				myVolatility = new OSVolatilityRange(midVolatility - 0.05, midVolatility + 0.05, 0.001);
			}
			myVolChange = new OSVolatilityRange(-0.05, 0.05, 0.001);

			// Setting through the property fires Changed here, and the call below fires it again.
			RangeType = EOSXRangeType.Futures;

			fireChanged();
		}

		public void SetRangeDefault()
		{
			SetRangeDefault(Price.UNDEFINED, double.NaN, double.NaN, double.NaN, double.NaN, 60);
		}

		public void SetContourDefault(Price futuresPrice, double minStrike, double maxStrike, double strikeInterval, double midVolatility, int daysToExpiration)
		{
			if (futuresPrice.IsUndefined())
			{
				myFutures = new OSPriceRange(600, 1400, 400);
			}
			else
			{
				double fb, fe, fd;
				// Uses three steps over a 10% spread. Price 1234 gives 1200 to 1300 with step 30,
				// so the axis points are 1200, 1230, 1260, 1290 and 1300.
				CreateRange(futuresPrice.AsDouble, 3, out fb, out fe, out fd);
				myFutures = new OSPriceRange(fb, fe, fd);
			}

			if (futuresPrice.IsUndefined())
			{
				myStrike = new OSPriceRange(600, 1400, 400);
			}
			else
			{
				double sb, se, sd;
				// The strike axis gets the same range as the futures axis, centred on the futures
				// price.
				CreateRange(futuresPrice.AsDouble, 3, out sb, out se, out sd);
				myStrike = new OSPriceRange(sb, se, sd);
			}

			// Splits time into about four steps of at least one day: 60 days gives step 15 and an
			// end of today + 61.
			int dsi = daysToExpiration / 4;
			if (dsi <= 0)
				dsi = 1;
			myTime = new OSDateRange(Date.Today, Date.Today + daysToExpiration + 1, dsi);

			// History here reaches back 365 days rather than one calendar year.
			myHistory = new OSDateRange(Date.Today - 365, Date.Today, 1);

			// Uses the same volatility bands as SetRangeDefault, but with coarser steps of 0.05,
			// 0.0025 and 0.025.
			if (double.IsNaN(midVolatility) || midVolatility < 0.005)
			{
				myVolatility = new OSVolatilityRange(0.0, 0.1, 0.05);
			}
			else if (midVolatility < 0.05)
			{
				myVolatility = new OSVolatilityRange(midVolatility - 0.005, midVolatility + 0.005, 0.0025);
			}
			else
			{
				myVolatility = new OSVolatilityRange(midVolatility - 0.05, midVolatility + 0.05, 0.025);
			}

			myVolChange = new OSVolatilityRange(-0.05, 0.05, 0.025);

			// Contour defaults make Time the active range; the property setter fires Changed
			// before the final call does.
			RangeType = EOSXRangeType.Time;

			fireChanged();
		}

		public void SetContourDefault()
		{
			SetContourDefault(Price.UNDEFINED, double.NaN, double.NaN, double.NaN, double.NaN, 60);
		}
	}
}
