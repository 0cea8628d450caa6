/*
 * Groups the calculator inputs into nested ValueEventComposer objects: option terms, underlying
 * prices, rates and flags, all gathered under BlackScholesInput. Each constructor creates its
 * value holders and passes them to AddValues. The calculator checks IsValueChanged on the root
 * BlackScholesInput and clears it with ClearValueChangedFlag.
 */
using DalleZo.Utility;

namespace DalleZo.Avalanche.BlackScholes
{
	/// <summary>
	/// The calculator picks either DTE or DTE_TD; the OldSet fields feed the separate solve that
	/// yields OldSetIV.
	/// </summary>
	public class OptionInput : ValueEventComposer
	{
		public readonly InstrumentTypeWithEvent InstrumentType;
		public readonly BoolWithEvent	IsPut;
		public readonly BoolWithEvent IsYieldBased;
		public readonly DoubleWithEvent Premium;
		public readonly DoubleWithEvent Strike;
		public readonly DoubleWithEvent DTE;
		public readonly DoubleWithEvent DTE_TD;
		public readonly BoolWithEvent DTEUsesTradingDays;
		public readonly DoubleWithEvent OldSet;
		public readonly DoubleWithEvent OldSet_DTE;
		public readonly DoubleWithEvent OldSet_DTE_TD;
		public readonly DoubleWithEvent Bid;
		public readonly DoubleWithEvent Ask;

		public OptionInput()
		{
			InstrumentType = new InstrumentTypeWithEvent();
			IsPut = new BoolWithEvent();
			IsYieldBased = new BoolWithEvent();
			Premium = new DoubleWithEvent();
			Strike = new DoubleWithEvent();
			DTE = new DoubleWithEvent();
			DTE_TD = new DoubleWithEvent();
			DTEUsesTradingDays = new BoolWithEvent();
			OldSet = new DoubleWithEvent();
			OldSet_DTE = new DoubleWithEvent();
			OldSet_DTE_TD = new DoubleWithEvent();
			Bid = new DoubleWithEvent();
			Ask = new DoubleWithEvent();

			// All thirteen fields are registered, in declaration order.
			AddValues( InstrumentType, IsPut, IsYieldBased, Premium, Strike, DTE, DTE_TD, DTEUsesTradingDays, OldSet, OldSet_DTE, OldSet_DTE_TD, Bid, Ask );
		}
	}

	public class UnderlyingInput : ValueEventComposer
	{
		public readonly DoubleWithEvent Price;
		/// <summary>
		/// ImpVolPrice is used only for the main implied volatility solve; Price is used for the
		/// greeks and the theoretical price.
		/// </summary>
		public readonly DoubleWithEvent ImpVolPrice;
		public readonly DoubleWithEvent GammaMultiplierExp;
		public readonly DoubleWithEvent OldSet;


		public UnderlyingInput()
		{
			Price = new DoubleWithEvent();
			ImpVolPrice = new DoubleWithEvent();
			GammaMultiplierExp = new DoubleWithEvent();
			OldSet = new DoubleWithEvent();

			AddValues( Price, ImpVolPrice, GammaMultiplierExp, OldSet );
		}
	}

	public class InterestRateInput : ValueEventComposer
	{
		public readonly DoubleWithEvent Option;
		public readonly DoubleWithEvent Dividend;

		public InterestRateInput()
		{
			// Both rates start at 0.02, while the other values in these groups use the default
			// constructor.
			Option = new DoubleWithEvent( 0.02 );
			Dividend = new DoubleWithEvent( 0.02 );

			AddValues( Option, Dividend );
		}
	}
	
	public class CalculationFlagsInput : ValueEventComposer
	{
		/// <summary>
		/// When true, the calculator ignores DTEUsesTradingDays and uses calendar DTE with 365 days
		/// a year.
		/// </summary>
		public readonly BoolWithEvent IncludeNonTradingDays;

		public CalculationFlagsInput()
		{
			IncludeNonTradingDays = new BoolWithEvent();

			AddValues( IncludeNonTradingDays );
		}
	}

	public class BlackScholesInput : ValueEventComposer
	{
		public readonly OptionInput Option;
		public readonly UnderlyingInput Underlying;
		public readonly InterestRateInput InterestRate;
		public readonly CalculationFlagsInput CalculationFlags;

		public BlackScholesInput()
		{
			Option = new OptionInput();
			Underlying = new UnderlyingInput();
			InterestRate = new InterestRateInput();
			CalculationFlags = new CalculationFlagsInput();

			// Nests the four groups so that the calculator can test and clear change state on this
			// one root.
			AddValues( Option, Underlying, InterestRate, CalculationFlags );
		}
	}
}
