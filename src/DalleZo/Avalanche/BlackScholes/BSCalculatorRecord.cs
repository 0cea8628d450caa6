using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.BlackScholes
{
	#region BSCalculatorRecord
	public class BSCalculatorRecord
	{
		#region Static data
		public EUnderlierInstrumentType UnderlierType = EUnderlierInstrumentType.Futures;
		/// <summary>
		/// DTE is days to expiration and DPY is days per year; their ratio becomes the model time.
		/// </summary>
		public int DTE = 30;
		public int DPY = 365;
		#endregion // Static data

		#region Public interface
		/// <summary>
		/// The inner record holds the model-side values; prices, dividend and put flag here are
		/// external values transformed in PrepareCalculation.
		/// </summary>
		private BaseBSCalculatorRecord calcRecord = new BaseBSCalculatorRecord();

		/// <summary>
		/// The scalling factor Theta, for example, if Theta is 100%, each calculated theta will be shown as it is.
		/// If Theta is 50%, each theta will be *0.5 to be shown.
		/// 
		/// The Theta is one of option sesitivity, this information of monetary value
		/// represents the change in the option premium as the 
		/// days to option expiration change from day X to day X+1.
		/// 
		/// For example, if Theta for a call is $28, 
		/// it means that if we hold everything constant and 
		/// move exactly one day into the future, the call value
		/// should fall approximately $.28.
		/// </summary>
		public double ThetaMultiplier
		{
			get { return this.calcRecord.ThetaMultiplier; }
			set { this.calcRecord.ThetaMultiplier = value; }
		}

		private double myExternalUnderlierPrice;
		public double UnderlierPrice
		{
			get { return this.myExternalUnderlierPrice; }
			set { this.myExternalUnderlierPrice = value;}
		}
		private double myExternalStrikePrice;
		public double StrikePrice
		{
			get { return this.myExternalStrikePrice; }
			set { this.myExternalStrikePrice = value; }
		}
		public double InterestRate
		{
			get { return this.calcRecord.InterestRate; }
			set { this.calcRecord.InterestRate = value; }
		}

		private double myExternalDividendRate;
		public double DividendRate
		{
			get { return this.myExternalDividendRate; }
			set { this.myExternalDividendRate = value; }
		}

		private bool myExternalIsPutOption;
		public bool IsPutOption
		{
			get { return this.myExternalIsPutOption; }
			set { this.myExternalIsPutOption = value; }
		}

		public bool IsYieldBased
		{
			get { return this.UnderlierType == EUnderlierInstrumentType.YieldBasedFutures; }
		}

		/// <summary>
		/// The exponent to multiplay Gamma.
		/// For example, The Gamma = Gamma *= (10 ^ Exp).
		/// However, if Gamma is -100, the real gamma should be -100
		/// instead of -100 * (10 ^ Exp). It is a metric.
		/// </summary>
		public double GammaMultiplierExp
		{
			get { return this.calcRecord.GammaMultiplierExp; }
			set { this.calcRecord.GammaMultiplierExp = value; }
		}

		public double Premium
		{
			get { return this.calcRecord.Premium; }
			set { this.calcRecord.Premium = value; }
		}
		public double Volatility
		{
			get { return this.calcRecord.Volatility; }
			set { this.calcRecord.Volatility = value; }
		}

		public double Delta
		{
			get { return this.calcRecord.Delta; }
		}
		public double Gamma
		{
			get { return this.calcRecord.Gamma; }
		}
		public double Rho
		{
			get { return this.calcRecord.Rho; }
		}
		public double Theta
		{
			get { return this.calcRecord.Theta; }
		}
		public double Vega
		{
			get { return this.calcRecord.Vega; }
		}

		public void SetDefaultInput()
		{
			this.UnderlierType= EUnderlierInstrumentType.Futures;
			this.DTE=30;
			this.DPY=365;
			this.UnderlierPrice=100;
			this.StrikePrice=100;
			this.InterestRate=0.02;
			this.DividendRate=0.02;
			this.IsPutOption=false;
			this.GammaMultiplierExp=0;
			this.Volatility=0.1;
		}

		public void PrepareCalculation()
		{
			if (this.DTE < 0)
			{
				this.calcRecord.Time = 0;
			}
			else if (this.DTE == 0)
			{
				// Zero days is priced as half a day; e.g. DPY 365 gives about 0.00137 years, above
				// MIN_CALC_TIME, so the model still applies.
				calcRecord.Time = 0.5 / this.DPY;
			}
			else
			{
				calcRecord.Time = this.DTE / (double)this.DPY;
			}

			if (this.UnderlierType == EUnderlierInstrumentType.Futures || this.UnderlierType == EUnderlierInstrumentType.YieldBasedFutures)
			{
				// Setting the dividend equal to the interest rate gives the futures form of the
				// model, where the carry cancels.
				this.calcRecord.DividendRate = this.calcRecord.InterestRate;
			}
			else
			{
				this.calcRecord.DividendRate = this.myExternalDividendRate;
			}

			bool isYieldBased = UnderlierType == EUnderlierInstrumentType.YieldBasedFutures;
			if (isYieldBased)
			{
				// A yield-based price moves opposite to its yield, so calls and puts swap and
				// prices are mirrored against the unit.
				this.calcRecord.IsPutOption = !this.myExternalIsPutOption;
				double underUnit;
				// Prices above 1 are taken as quoted out of 100; e.g. a price of 95.5 becomes a
				// yield of 4.5.
				if (this.myExternalUnderlierPrice > 1 || this.myExternalStrikePrice > 1)
				{
					underUnit = 100.0f;
				}
				else
				{
					underUnit = 1.0f;
				}
				this.calcRecord.UnderlierPrice = underUnit - this.myExternalUnderlierPrice;
				this.calcRecord.StrikePrice = underUnit - this.myExternalStrikePrice;
			}
			else
			{
				this.calcRecord.IsPutOption = this.myExternalIsPutOption;
				this.calcRecord.UnderlierPrice = this.myExternalUnderlierPrice;
				this.calcRecord.StrikePrice = this.myExternalStrikePrice;
			}
		}

		/// <summary>
		/// PrepareCalculation must run first so that time, dividend, put flag and prices reach the
		/// inner record.
		/// </summary>
		public void CalcPremium()
		{
			this.calcRecord.CalcPremium();
		}
		public void CalcVolatility()
		{
			this.calcRecord.CalcVolatility();
		}
		public void CalcGreeks()
		{
			this.calcRecord.CalcGreeks();
		}
		#endregion // Public interface
	}
	#endregion // BSCalculatorRecord

}
