using System;
using DalleZo.Utility;

// Implements the Black Scholes option pricing model.
namespace DalleZo.Avalanche.BlackScholes
{
	#region BaseBSCalculator
	public class BaseBSCalculator
	{
		#region Constatns
		/// <summary>
		/// Below this time in years (about 0.4 day at 365 days per year) the pricing and greek
		/// formulas are not evaluated; the guards treat shorter times as expired.
		/// </summary>
		private const double MIN_CALC_TIME = .001;

		private const double IV_SEED = 0.8;
		private const double Normal1 = -0.12741479;
		private const double Normal2 = 0.14223809;
		private const double Normal3 = -0.71070693;
		private const double Normal4 = 0.72657606;
		private const double Normal5 = -0.53070257;
		private const double Normalshift = 4.3170082787;
		#endregion // Constatns

		#region Public interface
		/// <summary>
		/// Black-Scholes options evaluation formula.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <param name="put">True - put option; False - call option</param>
		/// <returns>Theorerical option value</returns>
		public static double TheoreticalValue(double underlier, double strike, double volatility, double time, double interest, double dividend, bool put)
		{
			// Outside the model's domain (tiny time, zero volatility, non-positive prices, or NaN
			// inputs, which fail every comparison) the intrinsic value is returned instead.
			if (time > MIN_CALC_TIME && volatility > 0 && underlier > 0 && strike > 0)
			{
				double SigmaSqrt = volatility * Math.Sqrt(time);
				// d1 = (ln(S/K) + (r - q + sigma^2/2) t) / (sigma sqrt t); e.g. S=K=100, r=q=0.02,
				// sigma=0.1, t=30/365 gives d1 of about 0.0143 and d2 of about -0.0143.
				double d1 = (Math.Log(underlier / strike) + (interest - dividend + volatility * volatility / 2) * time) / SigmaSqrt;
				double d2 = d1 - SigmaSqrt;

				if (put)
				{
					double N_d1 = Nor(-d1);
					double N_d2 = Nor(-d2);
					double DiscountedStrike = Math.Exp(-time * interest);
					double DiscountedAsset = Math.Exp(-time * dividend);
					double Put = -DiscountedAsset * underlier * N_d1 + DiscountedStrike * strike * N_d2;
					// The approximated normal distribution can push a deep out of the money value
					// slightly below zero, so the result is clamped at zero.
					return Math.Max(Put, 0);
				}
				else
				{
					double N_d1 = Nor(d1);
					double N_d2 = Nor(d2);
					double DiscountedStrike = Math.Exp(-time * interest);
					double DiscountedAsset = Math.Exp(-time * dividend);
					double Call = DiscountedAsset * underlier * N_d1 - DiscountedStrike * strike * N_d2;
					return Math.Max(Call, 0);
				}
			}
			else
			{
				if (put)
				{
					// Intrinsic value at expiry: max(K - S, 0) for a put, max(S - K, 0) for a
					// call.
					if (underlier < strike)
						return strike - underlier;
					else
						return 0;
				}
				else
				{
					if (underlier > strike)
						return underlier - strike;
					else
						return 0;
				}
			}
		}

		/// <summary>
		/// Calculates option implied volatility.  Solves the option evaluation equation for volatility,
		/// starting from the given seed and falling back to a set of other seeds until a
		/// reasonable volatility is found. A seed outside of (0.01, 3) is replaced by 0.8.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <param name="put">True - put option; False - call option</param>
		/// <param name="premium">Option premium</param>
		/// <param name="start">Initial volatility seed</param>
		/// <returns>Implied option volatility</returns>
		public static double ImpliedVolatility(double underlier,
											   double strike,
											   double time,
											   double interest,
											   double dividend,
											   bool put,
											   double premium,
											   double start)
		{
            double impliedVol = 0;
            // Seeds are tried in order; slot 0 is replaced by the caller's seed, and the trailing
            // 0 is the last resort.
            double[] volSeeds = new double[] { 0, 0.3, 1, 2, 0.05, 0 };
            // NaN fails both range comparisons, so it is tested explicitly.
            if (start <= 0.01 || start >= 3 || Double.IsNaN(start))
            {
                start = IV_SEED;
            }
            volSeeds[0] = start;
            for (int i = 0; i < volSeeds.Length; i++)
            {
                impliedVol = BaseBSCalculator.ImpliedVolatility_Inner(underlier, strike, time, interest, dividend, put, premium, volSeeds[i]);
                // A result is accepted only inside (0.00001, 10); if no seed gives one, the last
                // seed's result is returned, which may be NaN, negative or out of range.
                if (impliedVol > 0.00001 && impliedVol < 10)
                    break;
            }
            return impliedVol;
		}

		/// <summary>
		/// Calculates option delta. Option does not store the sign of underlying event,
		/// therefore "call"s delta could be subtracted from "put"s delta, so the sign needs to be added.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <param name="put">True - put option; False - call option</param>
		/// <returns>Option delta</returns>
		public static double Delta(double underlier,
								   double strike,
								   double volatility,
								   double time,
								   double interest,
								   double dividend,
								   bool put)
		{
			double delta = Delta_Inner(underlier, strike, volatility, time, interest, dividend, put);
			// The inner delta is forced to a non-positive value for puts and a non-negative value
			// for calls, whatever sign it had.
			return (put) ? -Math.Abs(delta) : Math.Abs(delta);
		}

		/// <summary>
		/// Calculates option gamma.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <param name="gammaMultExp">The exponent to multiplay Gamma.
		/// For example, The Gamma = Gamma *= (10 ^ Exp).
		/// However, if Gamma is -100, the real gamma should be -100
		/// instead of -100 * (10 ^ Exp). It is a metric.</param>
		/// <returns>Option gamma</returns>
		public static double Gamma( double underlier,
									double strike,
									double volatility,
									double time,
									double interest,
									double dividend,
									double gammaMultExp)
		{
			// Math.Pow gives NaN when the exponent is NaN, which is the cleared record's default,
			// so the multiplier then falls back to 1.
			double gammaMultiplier = Math.Pow(10, gammaMultExp);
			if (Double.IsNaN(gammaMultiplier))
			{
				gammaMultiplier = 1;
			}
			double gamma = Gamma_Inner(underlier, strike, volatility, time, interest, dividend);
			// Example: an exponent of 2 shows a raw gamma of 0.0137 as 1.37.
			return gammaMultiplier * gamma;
		}

		/// <summary>
		/// Calculates option rho.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <returns></returns>
		public static double Rho(double underlier, double strike, double volatility, double time, double interest, double dividend, bool put)
		{
			if (time > MIN_CALC_TIME && volatility > 0 && underlier > 0 && strike > 0)
			{
				double SigmaSqrt = volatility * Math.Sqrt(time);
				double d1 = (Math.Log(underlier / strike) + (interest - dividend + volatility * volatility / 2) * time) / SigmaSqrt;
				double d2 = d1 - SigmaSqrt;

				if (put)
				{
					// Rho is scaled per one percentage point of interest rate, hence the division
					// by 100.
					return ((-time) * Math.Exp(-time * interest) * strike * Nor(-d2)) / 100;
				}
				else
				{
					return (time * Math.Exp(-time * interest) * strike * Nor(d2)) / 100;
				}
			}
			// Rho, theta and vega return NaN outside the model's domain rather than an intrinsic
			// value.
			return Double.NaN;
		}

		/// <summary>
		/// Computes Theta.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <param name="put">True - put option; False - call option</param>
		/// <returns></returns>
		public static double Theta(double underlier, double strike, double volatility, double time, double interest, double dividend, bool put, double thetaMultiplier)
		{
			double result = double.NaN;
			if (time > MIN_CALC_TIME && volatility > 0 && underlier > 0 && strike > 0)
			{
				double SigmaSqrt = volatility * Math.Sqrt(time);
				double d1 = (Math.Log(underlier / strike) + (interest - dividend + volatility * volatility / 2) * time) / SigmaSqrt;
				double d2 = d1 - SigmaSqrt;
				if (put)
				{
					// 0.3989422804 is 1/sqrt(2*pi), the standard normal density factor; dividing
					// by 365 turns an annual theta into a per-day value regardless of DPY.
					result = (Math.Exp(-time * dividend) * underlier * volatility / (2 * Math.Sqrt(time)) * SafeExp(-d1 * d1 / 2) * 0.3989422804
					   - Math.Exp(-time * dividend) * underlier * dividend * (Nor(d1) - 1) + Math.Exp(-time * interest) * strike * interest * (Nor(d2) - 1)) / 365;
				}
				else
				{
					result = (Math.Exp(-time * dividend) * underlier * volatility / (2 * Math.Sqrt(time)) * SafeExp(-d1 * d1 / 2) * 0.3989422804
					  - Math.Exp(-time * dividend) * underlier * dividend * Nor(d1) + Math.Exp(-time * interest) * strike * interest * Nor(d2)) / 365;
				}
			}
			// The multiplier scales the displayed theta; NaN from an invalid input passes through
			// unchanged.
			return result * thetaMultiplier;
		}

		/// <summary>
		/// Computes Vega.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <returns></returns>
		public static double Vega(double underlier, double strike, double volatility, double time, double interest, double dividend)
		{
			if (time > MIN_CALC_TIME && volatility > 0 && underlier > 0 && strike > 0)
			{
				double SigmaSqrt = volatility * Math.Sqrt(time);
				double d1 = (Math.Log(underlier / strike) + (interest - dividend + volatility * volatility / 2) * time) / SigmaSqrt;
				// Vega is scaled per one percentage point of volatility, hence the division by
				// 100.
				return SafeExp(-time * dividend - d1 * d1 / 2) * 0.3989422804 * underlier * Math.Sqrt(time) / 100;
			}
			return Double.NaN;
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Calculates option implied volatility.  Uses Newton's method for solving option evaluation
		/// equation for volatility.  Known illogical volatility set to return NaN.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <param name="put">True - put option; False - call option</param>
		/// <param name="premium">Option premium</param>
		/// <returns>Implied option volatility</returns>
		private static double ImpliedVolatility_Inner(double underlier,
													  double strike,
													  double time,
													  double interest,
													  double dividend,
													  bool put,
													  double premium,
													  double start)
		{
			// Comparisons with NaN are always false, so NaN prices must be rejected before the
			// intrinsic value check below.
			if (Double.IsNaN(underlier) || Double.IsNaN(strike) || Double.IsNaN(premium))
			{
				return Double.NaN;
			}
			// Null option value check
			if (put)
			{
				// A premium below intrinsic value, beyond the soft comparison tolerance, has no
				// volatility solution.
				if (Value.SoftCompare(strike - underlier, premium) > 0)
					return Double.NaN;
			}
			else
			{
				if (Value.SoftCompare(underlier - strike, premium) > 0)
					return Double.NaN;
			}

			// at most about 500 iterations are done; the last estimation is kept
			int iterations = 0;

			// two initial values needed fro Newton's method
			// in this case we pick two numbers close enough so that we can take advantage
			// of the fact that most of the time the premium is the same or changing has a plain slope

			double volatility = start;
			// The secant method needs two starting points; a 0.01 offset gives a first slope near
			// the seed.
			double lastVolatility = start - 0.01;

			// f(lastVolatility)
			double lastCost = BaseBSCalculator.TheoreticalValue(underlier, strike, lastVolatility, time, interest, dividend, put) - premium;

			double cost = 0;
			double slope = 0;
			double deltaVolatility = 0;

			do
			{
				// f(volatility)
				cost = BaseBSCalculator.TheoreticalValue(underlier, strike, volatility, time, interest, dividend, put) - premium;

				// finite derivative f'(volatility)
				slope = (cost - lastCost) / (volatility - lastVolatility);
				// A zero slope, e.g. where the price has no sensitivity to volatility, cannot be
				// divided by, so the search stops with volatility 0.
				if (Math.Abs(slope) > 0.0)
				{
					// Newton's step to the approximate zero
					deltaVolatility = cost / slope;

					// update estimations
					lastVolatility = volatility;
					lastCost = cost;
					// The update is applied before the stop test, so the step that trips either
					// bound is still taken.
					volatility -= deltaVolatility;

					// (-0.0005)<>0.0005 safeguards
					// numerical stability for instable derivative and deep out of money options
					if (Math.Abs(deltaVolatility) > 100 || Math.Abs(deltaVolatility) < 0.0005)
						break;

					// try again
					iterations++;
				}
				else
				{
					// give up
					volatility = 0.0;
					break;
				}
			}
			while (iterations <= 500);

			// no luck - we cant find a logical value for the given set
			if (volatility < 0.0)
				return Double.NaN;

			// all good
			return volatility;
		}

		/// <summary>
		/// Calculates option delta. Inner variant of the function - does not takes into account the sign of
		/// underlying event.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <param name="put">True - put option; False - call option</param>
		/// <returns>Option delta</returns>
		private static double Delta_Inner(double underlier, double strike, double volatility, double time, double interest, double dividend, bool put)
		{
			if (time > MIN_CALC_TIME && volatility > 0 && underlier > 0 && strike > 0)
			{
				double SigmaSqrt = volatility * Math.Sqrt(time);
				double d1 = (Math.Log(underlier / strike) + (interest - dividend + volatility * volatility / 2) * time) / SigmaSqrt;
				double result;
				if (put)
				{
					result = -Math.Exp(-time * dividend) * Nor(-d1);
				}
				else
				{
					result = Math.Exp(-time * dividend) * Nor(d1);
				}
				return result;
			}
			// The intrinsic-style delta of 0 or +/-1 applies only when time or volatility is
			// exactly zero; a tiny positive time below MIN_CALC_TIME gives NaN.
			if (time == 0 || volatility == 0)
			{
				if (underlier > 0 && strike > 0)
				{
					if (put)
					{
						return ((underlier < strike) ? -1 : 0);
					}
					else
					{
						return ((underlier > strike) ? 1 : 0);
					}
				}
			}

			return Double.NaN;
		}

		/// <summary>
		/// Calculates option gamma. Inner variant of the function - does not takes into account the sign of
		/// underlying event.
		/// </summary>
		/// <param name="underlier">Price at option expiration</param>
		/// <param name="strike">Strike price</param>
		/// <param name="volatility">Volatility</param>
		/// <param name="time">Expiration time</param>
		/// <param name="interest">Interest rate</param>
		/// <param name="dividend">Dividend</param>
		/// <returns>Option gamma</returns>
		private static double Gamma_Inner(double underlier, double strike, double volatility, double time, double interest, double dividend)
		{
			if (time > MIN_CALC_TIME && volatility > 0 && underlier > 0 && strike > 0)
			{
				double SigmaSqrt = volatility * Math.Sqrt(time);
				double d1 = (Math.Log(underlier / strike) + (interest - dividend + volatility * volatility / 2) * time) / SigmaSqrt;
				// Gamma is the same for calls and puts, so it takes no put flag.
				return SafeExp(-time * dividend - d1 * d1 / 2) / (underlier * SigmaSqrt) * 0.3989422804;
			}
			return Double.NaN;
		}

		private static double SafeExp(double x)
		{
			// Below -80 the exponential is negligible for these formulas and is taken as exactly
			// zero.
			if (x < -80)
				return 0;
			return Math.Exp(x);
		}

		private static void RoundOff(ref double dblVal)
		{
			if (Math.Abs(dblVal) > 10)
				dblVal = 9.99;
			if (Math.Abs(dblVal) < 0.00001)
				dblVal = 0.00001;
			return;
		}

		/// <summary>
		/// Cumulative normal distribution
		/// </summary>
		/// <param name="z"></param>
		/// <returns></returns>
		private static double Nor(double z)
		{
			return NormSDist_Excel(z);
		}

		private static double Poly2(double x)
		{
			return x * (Normal1 + x * (Normal2 + x * (Normal3 + x * (Normal4 + x * (Normal5)))));
		}

        /// <summary>
        /// Polynomial approximation of the normal distribution.
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
		private static double Nor_Professional(double z)
		{
			double ret = SafeExp((-0.5) * z * z);
			if (z > 0)
			{
				return 1 + ret * Poly2(Normalshift / (Normalshift + z));
			}
			else
			{
				return -1 * ret * Poly2(Normalshift / (Normalshift - z));
			}
		}

        /// <summary>
        /// FunctionNormsdist(x) - calculates the area under the normal curve
        /// from -infinity to x.  It will give the same output as MS Excel's normsdist()
        /// functions
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        static double NormSDist_Excel(double z)
        {
            #region Variable Definitions

            // Local variables for holding various constants
            double a1, a2, a3, a4, a5, l, k, f, x, m, n, p, pp1, r, q;
            // Their respective values, taken from Abramowitz & Stegun
            a1 = 0.31938153;
            a2 = -0.356563782;
            a3 = 1.781477937;
            a4 = -1.821255978;
            a5 = 1.330274429;
            l = 0.2316419;


            // Absolute value of z
            m = (z < 0) ? -z : z;

            // Standard normal density at m
            n = 1 / Math.Sqrt(2 * Math.PI) * Math.Exp(-0.5 * m * m);

            // Abramowitz and Stegun polynomial approximation of the cumulative normal, computed on
            // |z| and mirrored with 1 - x for negative z.
            k = 1 / (1 + l * m);

            p = k * k;

            q = p * k;

            r = q * k;

            f = r * k;

            x = 1 - n * (a1 * k + a2 * p + a3 * q + a4 * r + a5 * f);
            #endregion

            return (z < 0) ? 1 - x : x;

        }
		#endregion
	}
	#endregion // BaseBSCalculator

	#region BaseBSCalculatorRecord
	public class BaseBSCalculatorRecord
	{
		#region Public interface
		public double UnderlierPrice
		{
			get { return this.myUnderlierPrice; }
			set
			{
				// Each setter ignores changes within the soft tolerance, so the cached implied
				// volatility stays valid for them.
				if(Value.IsSoftEqual(this.myUnderlierPrice, value))
					return;
				this.myUnderlierPrice = value; this.myIsVolatilityCalculated = false;
			}
		}
		public double StrikePrice
		{
			get { return this.myStrikePrice; }
			set
			{
				if(Value.IsSoftEqual(this.myStrikePrice, value))
					return;
				this.myStrikePrice = value; this.myIsVolatilityCalculated = false;
			}
		}
		public double Time
		{
			get { return this.myTime; }
			set
			{
				if(Value.IsSoftEqual(this.myTime, value))
					return;
				this.myTime = value; this.myIsVolatilityCalculated = false;
			}
		}
		public double InterestRate
		{
			get { return this.myInterestRate; }
			set
			{
				if(Value.IsSoftEqual(this.myInterestRate, value))
					return;
				this.myInterestRate = value; this.myIsVolatilityCalculated = false;
			}
		}
		public double DividendRate
		{
			get { return this.myDividendRate; }
			set
			{
				if(Value.IsSoftEqual(this.myDividendRate, value))
					return;
				this.myDividendRate = value; this.myIsVolatilityCalculated = false;
			}
		}
		/// <summary>
		/// Gamma exponent and theta multiplier affect only display scaling, so they do not reset
		/// the implied volatility.
		/// </summary>
		public double GammaMultiplierExp
		{
			get { return this.myGammaMultiplierExp; }
			set
			{
				if(Value.IsSoftEqual(this.myGammaMultiplierExp, value))
					return;
				this.myGammaMultiplierExp = value;
			}
		}
		public double ThetaMultiplier
		{
			get { return this.myThetaMultiplier; }
			set
			{
				if(Value.IsSoftEqual(this.myThetaMultiplier, value))
					return;
				this.myThetaMultiplier = value;
			}
		}

		public bool IsPutOption
		{
			get { return this.myIsPutOption; }
			set
			{
				if (this.myIsPutOption == value)
                    return;
                this.myIsPutOption = value; 
				this.myIsVolatilityCalculated = false;
			}
		}
		public double Premium
		{
			get { return this.myPremium; }
			set
			{
				if(Value.IsSoftEqual(this.myPremium, value))
					return;
				this.myPremium = value; this.myIsVolatilityCalculated = false;
			}
		}
		public double Volatility
		{
			get { return this.myVolatility; }
			set
			{
				if(Value.IsSoftEqual(this.myVolatility, value))
					return;
				this.myVolatility = value;
				// Setting volatility directly marks it as not computed, so the next CalcVolatility
				// overwrites it from the premium.
				this.myIsVolatilityCalculated = false;
			}
		}

		public double Delta
		{
			get { return this.myDelta; }
		}
		public double Gamma
		{
			get { return this.myGamma; }
		}
		public double Rho
		{
			get { return this.myRho; }
		}
		public double Theta
		{
			get { return this.myTheta; }
		}
		public double Vega
		{
			get { return this.myVega; }
		}

		public void Clear()
		{
			this.myUnderlierPrice	= Double.NaN;
			this.myStrikePrice		= Double.NaN;
			this.myTime				= Double.NaN;
			this.myInterestRate		= Double.NaN;
			this.myDividendRate		= Double.NaN;
			this.myGammaMultiplierExp = Double.NaN;
			this.myThetaMultiplier	= 1;
			this.myPremium			= Double.NaN;
			this.myVolatility		= Double.NaN;
			this.myIsPutOption		= false;
			// Starts as already computed so CalcVolatility does nothing until an input changes.
			this.myIsVolatilityCalculated = true;
			this.myDelta			= Double.NaN;
			this.myGamma			= Double.NaN;
			this.myRho				= Double.NaN;
			this.myTheta			= Double.NaN;
			this.myVega				= Double.NaN;
		}
		public void CalcPremium()
		{
			// Setting Premium through the property resets the volatility flag, so a later
			// CalcVolatility may re-solve volatility from this premium.
			this.Premium = BaseBSCalculator.TheoreticalValue(this.UnderlierPrice, this.StrikePrice, this.Volatility, this.Time, this.InterestRate, this.DividendRate, this.IsPutOption);
		}
		public void CalcVolatility()
		{
			if(this.myIsVolatilityCalculated)
				return;
			// A NaN volatility becomes seed 0, which ImpliedVolatility replaces with its default
			// seed.
			double defaultVol = (Double.IsNaN(this.myVolatility)) ? 0 : this.Volatility;
            // Writes the field, not the property, so the computed flag set below is not cleared.
            this.myVolatility = BaseBSCalculator.ImpliedVolatility(this.UnderlierPrice, this.StrikePrice, this.Time, this.InterestRate, this.DividendRate, this.IsPutOption, this.Premium, defaultVol);
            this.myIsVolatilityCalculated = true;
		}
		/// <summary>
		/// Greeks use the current volatility, so CalcVolatility should run first when the premium
		/// is the input.
		/// </summary>
		public void CalcGreeks()
		{
			this.myDelta = BaseBSCalculator.Delta(UnderlierPrice, StrikePrice, Volatility, Time, InterestRate,DividendRate, IsPutOption);
			this.myGamma = BaseBSCalculator.Gamma(UnderlierPrice, StrikePrice, Volatility, Time, InterestRate, DividendRate, GammaMultiplierExp);
			this.myRho = BaseBSCalculator.Rho(UnderlierPrice, StrikePrice, Volatility, Time, InterestRate, DividendRate, IsPutOption);
			this.myTheta = BaseBSCalculator.Theta(UnderlierPrice, StrikePrice, Volatility, Time, InterestRate, DividendRate, IsPutOption, this.ThetaMultiplier);
			this.myVega = BaseBSCalculator.Vega(UnderlierPrice, StrikePrice, Volatility, Time, InterestRate, DividendRate);
		}
		#endregion // Public interface

		#region Data members
		private double myUnderlierPrice = Double.NaN;
		private double myStrikePrice =Double.NaN;
		private double myTime = Double.NaN;
		private double myInterestRate =Double.NaN;
		private double myDividendRate =Double.NaN;
		private double myGammaMultiplierExp =Double.NaN;
		private double myThetaMultiplier = 1;
		private double myPremium =Double.NaN;
		private double myVolatility = Double.NaN;
		private double myDelta = Double.NaN;
		private double myGamma = Double.NaN;
		private double myRho = Double.NaN;
		private double myTheta = Double.NaN;
		private double myVega = Double.NaN;
		private bool myIsVolatilityCalculated = true;
        private bool myIsPutOption = false;
		#endregion // Data members
	}
	#endregion // BaseBSCalculatorRecord
}
