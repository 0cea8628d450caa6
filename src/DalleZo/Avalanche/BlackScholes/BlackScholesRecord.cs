/*
 * Wraps one base record with Black-Scholes analytics. Option fields from the base record and price
 * fields from its underlying record are copied into a BlackScholesCalculator, and output fields
 * are read back from the calculator on demand. The underlying record and a workday checker are
 * looked up lazily from the base record's UND_INSTRUMENT field, and the record follows the
 * underlying through its FieldsChangedEvent. Interest rates and the two price field names form the
 * parameter set; myUseDefaultParams decides whether it tracks the template defaults or holds user
 * or imported values. Each instance adds a reference to its base record and releases it, together
 * with the underlying and the checker, in Dispose.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Avalanche.BlackScholes
{
	public class BlackScholesRecord : RecordAnalytics
	{
		#region Debug

		private void Dbg( string s )
		{
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Both price field names start as "Recent" and are set before OnAnalyticFieldsChanged
		/// runs. The base record's reference count is raised here and lowered once in Dispose.
		/// </summary>
		public BlackScholesRecord(Record baseRecord,  BlackScholesAnalyticsTemplate parent )
			: base( baseRecord,parent )
		{
			this.Template.DefaultAnalyticsParametersChanged += OnDefaultParamsChanged;

			myCalculator.Input.ValueChangedEvent += OnInputChanged;
			myCalculator.Output.ValueChangedEvent += OnOutputChanged;

			myBaseRecord = baseRecord;
			myBaseRecord.IncrementRefCount();
			myOptionImpVolPriceFieldName = "Recent";
			myUnderImpVolPriceFieldName = "Recent";

			OnAnalyticFieldsChanged(); // Create operands

		}

		/// <summary>
		/// Copy constructor. The rates, the non-trading-day flag and the field names are copied
		/// before the input and output handlers are attached, so these copies do not reach
		/// OnInputChanged on this instance. It shares the same base record and adds its own
		/// reference to it. It starts without an underlying, which is looked up again later.
		/// </summary>
		public BlackScholesRecord( BlackScholesRecord other )
			: base( other )
		{
			this.Template.DefaultAnalyticsParametersChanged += OnDefaultParamsChanged;
			myUseDefaultParams = other.myUseDefaultParams;

			myCalculator.Input.InterestRate.Option.ObjValue = other.myCalculator.Input.InterestRate.Option.ObjValue;
			myCalculator.Input.InterestRate.Dividend.ObjValue = other.myCalculator.Input.InterestRate.Dividend.ObjValue;
			myCalculator.Input.CalculationFlags.IncludeNonTradingDays.ObjValue = other.myCalculator.Input.CalculationFlags.IncludeNonTradingDays.ObjValue;

			myBaseRecord = other.myBaseRecord;
			myBaseRecord.IncrementRefCount();
			myOptionImpVolPriceFieldName = other.myOptionImpVolPriceFieldName;
			myUnderImpVolPriceFieldName = other.myUnderImpVolPriceFieldName;

			myCalculator.Input.ValueChangedEvent += OnInputChanged;
			myCalculator.Output.ValueChangedEvent += OnOutputChanged;

			OnAnalyticFieldsChanged(); // Create operands
		}

		#endregion

		public override RecordAnalytics Clone()
		{
			return new BlackScholesRecord( this );
		}
		#region Calculator

		private BlackScholesCalculator myCalculator = new BlackScholesCalculator();
		/// <summary>
		/// True while the parameters follow the template defaults. OnDefaultParamsChanged,
		/// EditAnalyticParameters and the signature import and export all branch on it.
		/// </summary>
		private bool myUseDefaultParams = true;
		/// <summary>
		/// Compares relative to the smaller magnitude. For example, 0.05 and 0.05000000001 differ
		/// by 1e-11, and 1e-11*1e9 = 0.01 &lt; 0.05, so they count as near. Two NaNs are near, and
		/// NaN against a number is not. Two zeros are not near, since 0 &lt; 0 is false.
		/// </summary>
		private bool equalOrNear(double d1, double d2)
		{
			if(double.IsNaN(d1) && double.IsNaN(d2))
				return true;
			if(double.IsNaN(d1) || double.IsNaN(d2))
				return false;
			double maxAbs=Math.Min(Math.Abs(d1),Math.Abs(d2));
			double absDiff=Math.Abs(d1-d2);
			return absDiff*1000000000<maxAbs;
		}

		public override object[] ParameterValues
		{
			get
			{
				return new object[]
					{
						myCalculator.Input.InterestRate.Option.ObjValue,
						myCalculator.Input.InterestRate.Dividend.ObjValue,
						myOptionImpVolPriceFieldName,
						myUnderImpVolPriceFieldName 
					};
			}
			set
			{
				// The order is fixed: option interest rate, dividend rate, option imp-vol price
				// field name, underlying imp-vol price field name. The casts throw if an element
				// has another type.
				Param.Check( value.Length == 4, "Invalid number of parameters" );
				double intRateOp = (double)value[ 0 ];
				double intRateCall = (double)value[ 1 ];
				string optionImpVolPriceFieldName = (string)value[ 2 ];
				string underImpVolPriceFieldName = (string)value[ 3 ];

				// Nothing is written when all four values match, so a push of unchanged defaults
				// does not rebuild the operands.
				if(equalOrNear(intRateOp,myCalculator.Input.InterestRate.Option.Value) &&
					equalOrNear(intRateCall,myCalculator.Input.InterestRate.Dividend.Value) &&
					optionImpVolPriceFieldName==myOptionImpVolPriceFieldName &&
					underImpVolPriceFieldName==myUnderImpVolPriceFieldName)
					return;
				myCalculator.Input.InterestRate.Option.Value = intRateOp;
				myCalculator.Input.InterestRate.Dividend.Value = intRateCall;
				myOptionImpVolPriceFieldName = optionImpVolPriceFieldName;
				myUnderImpVolPriceFieldName = underImpVolPriceFieldName;

				// The premium is re-read because the option imp-vol price field name may have
				// changed.
				myCalculator.Input.Option.Premium.Value = ReadPriceAsDouble( myBaseRecord, myOptionImpVolPriceFieldName );

				// We need to redo underlying, since the imp vol price field has changed

				myCalculator.Input.Underlying.Price.Value = ReadUnderlyingPriceAsDouble();
				myCalculator.Input.Underlying.ImpVolPrice.Value = ReadUnderlyingImpVolPriceAsDouble();
				OnAnalyticFieldsChanged(); // Create operands
			}
		}
		/// <summary>
		/// Looks the field up by name on the template and turns a null read into NaN, so a missing
		/// price yields NaN instead of failing the unboxing cast.
		/// </summary>
		private double ReadPriceAsDouble( Record baseRecord, string fldName )
		{
			BlackScholesAnalyticsTemplate template = this.Template as BlackScholesAnalyticsTemplate;
			RecordField fld = template.GetFieldByName( fldName );
			object obj = ReadInputPriceAsDouble( baseRecord, fld );
			if(obj==null)
				return double.NaN;
			return (double)obj;
		}
		#endregion

		#region Event Handlers

		internal BlackScholesInput InputValues
		{
			get
			{
				return myCalculator.Input;
			}
		}

		internal BlackScholesOutput OutputValues
		{
			get
			{
				return myCalculator.Output;
			}
		}

		/// <summary>
		/// Any calculator input change rebuilds the operands.
		/// </summary>
		private void OnInputChanged( IValueWithEvent input )
		{
			OnAnalyticFieldsChanged();
		}

		private void OnOutputChanged( IValueWithEvent output )
		{

		}

		#endregion

		#region IDisposable impl

		/// <summary>
		/// Reverses the constructor by removing the template subscription, the base record
		/// reference, the underlying's handler and reference, and the calculator handlers. The
		/// workday checker is normally already dropped by DropUnderlyingInstrument, so the final
		/// call then finds null and does nothing.
		/// </summary>
		public override void Dispose()
		{
			this.Template.DefaultAnalyticsParametersChanged -= OnDefaultParamsChanged;

			// Dereference base record
			if(myBaseRecord!=null)
			{
				myBaseRecord.DecrementRefCount();
				myBaseRecord = null;
			}
			DropUnderlyingInstrument();

			// Unsubscribe as a listener of calculator
			if(myCalculator!=null)
			{
				myCalculator.Input.ValueChangedEvent -= OnInputChanged;
				myCalculator.Output.ValueChangedEvent -= OnOutputChanged;
				myCalculator = null;
			}

			// Drop workday checker
			DropWorkdayChecker();

		}

		#endregion

		#region Base fields

		/// <summary>
		/// On each base change the underlying is looked up if it is still missing, and then the
		/// option inputs are refreshed.
		/// </summary>
		public override void OnBaseFieldsChanged(Record baseRecord, RecordField[] changedFields)
		{
			CreateUnderlyingInstrument(baseRecord);
			SetBaseInstrumentData(baseRecord);
		}

		private Record myUnderlying;
		private string myOptionImpVolPriceFieldName;
		private string myUnderImpVolPriceFieldName;
		private Record myBaseRecord;
		private IWorkdayChecker myWorkdayChecker;

		/// <summary>
		/// Returns true when an underlying is already held or has just been attached, and false
		/// when UND_INSTRUMENT is null or empty. After attaching, it feeds all of the underlying's
		/// fields through OnUnderlyingFieldsChanged at once, so the inputs are filled without
		/// waiting for the first change event.
		/// </summary>
		private bool CreateUnderlyingInstrument(Record baseRecord)
		{
			if(myUnderlying!=null)
				return true;

			string undName = (string)baseRecord.ReadField( StandardRecordFields.UND_INSTRUMENT );
			if(undName==null)
				return false;
			if(undName.Length==0)
				return false;
			SymbolName undSymName = new SymbolName( undName );
			myUnderlying = Template.GetBaseRecordFor( undSymName, baseRecord.IsSnapshot );
			CreateWorkdayChecker( undSymName );

			myUnderlying.FieldsChangedEvent += OnUnderlyingFieldsChanged;
			OnUnderlyingFieldsChanged( myUnderlying, myUnderlying.GetFields() );
			return true;
		}

		/// <summary>
		/// Undoes CreateUnderlyingInstrument. The workday checker was created for the underlying's
		/// symbol, so it is dropped as well.
		/// </summary>
		private void DropUnderlyingInstrument()
		{
			if(myUnderlying==null)
				return;
			myUnderlying.FieldsChangedEvent -= OnUnderlyingFieldsChanged;
			myUnderlying.DecrementRefCount();
			myUnderlying = null;
			DropWorkdayChecker(); // Same as Und workday-checker
		}

		/// <summary>
		/// Any previously held checker is disposed before it is replaced.
		/// </summary>
		private void CreateWorkdayChecker(SymbolName symName)
		{
			if(myWorkdayChecker!=null)
				myWorkdayChecker.Dispose();
			myWorkdayChecker = RecordAnalyticsManager.Instance.GetWorkdayCheckerFor( symName );
		}

		private void DropWorkdayChecker()
		{
			if(myWorkdayChecker!=null)
			{
				myWorkdayChecker.Dispose();
				myWorkdayChecker = null;
			}
		}

		private void OnUnderlyingFieldsChanged( Record underRecord, RecordField[] changedFields )
		{
			SetUnderlyingInstrumentData(underRecord);
		}

		#endregion

		#region Output fields

		/// <summary>
		/// Execute runs first. Only when implied volatility is still NaN and the base record's
		/// status is OK are the inputs refilled from both records and ForcedExecute run. This
		/// covers an underlying that was not yet available when the base fields arrived.
		/// </summary>
		private void makeSureAnalyticsIsCalculated()
		{
			myCalculator.Execute();
			if(Double.IsNaN(myCalculator.Output.ImpVol.SafeValue))
			{
				if(myBaseRecord.StatusCode!=StatusCode.OK)
					return;
				// Probably only parent was set, but not underlying. In this case,
				// underlying might have arrived now.
				if(myUnderlying==null)
					CreateUnderlyingInstrument( myBaseRecord );

				SetBaseInstrumentData(myBaseRecord);
				if(myUnderlying!=null)
					SetUnderlyingInstrumentData( myUnderlying );

				myCalculator.ForcedExecute();
			}
		}

		/// <summary>
		/// Each read runs the calculation check first. Fields not listed here return null.
		/// </summary>
		protected override object ReadOutputField(RecordField field)
		{
			makeSureAnalyticsIsCalculated();
			if(field==BlackScholesRecordFields.ImpVol)
				return new TVolatility( myCalculator.Output.ImpVol.SafeValue );
			else if(field==BlackScholesRecordFields.Delta)
			{
				// For a base record that is not an option, delta is fixed at 1.0.
				if(this.IsOption(myBaseRecord))
					return new TGreek( myCalculator.Output.Delta.SafeValue );
				return new TGreek(1.0);
			}else if(field==BlackScholesRecordFields.Gamma)
				return new TGreek( myCalculator.Output.Gamma.SafeValue );
			else if(field==BlackScholesRecordFields.Rho)
				return new TGreek( myCalculator.Output.Rho.SafeValue );
			else if(field==BlackScholesRecordFields.Theta)
				return new TGreek( myCalculator.Output.Theta.SafeValue, true );
			else if(field==BlackScholesRecordFields.Vega)
				return new TGreek( myCalculator.Output.Vega.SafeValue, true );
			else if(field==BlackScholesRecordFields.TheoreticalPrice)
				return new Price( myCalculator.Output.TheoreticalPrice.SafeValue );
			else if(field==BlackScholesRecordFields.OldSetIV)
				return new TVolatility( myCalculator.Output.OldSetIV.SafeValue );
			else if(field==BlackScholesRecordFields.ThDelta)
			{
				// The theoretical delta follows the same rule as Delta.
				if(this.IsOption(myBaseRecord))
					return new TGreek( myCalculator.Output.ThDelta.SafeValue );
				return new TGreek(1.0);
			}
			else if(field==BlackScholesRecordFields.ThGamma)
				return new TGreek( myCalculator.Output.ThGamma.SafeValue );
			else if(field==BlackScholesRecordFields.ThRho)
				return new TGreek( myCalculator.Output.ThRho.SafeValue );
			else if(field==BlackScholesRecordFields.ThTheta)
				return new TGreek( myCalculator.Output.ThTheta.SafeValue, true );
			else if(field==BlackScholesRecordFields.ThVega)
				return new TGreek( myCalculator.Output.ThVega.SafeValue, true );
			else if(field==BlackScholesRecordFields.BidImpVol)
				return new TVolatility( myCalculator.Output.BidImpVol.SafeValue );
			else if(field==BlackScholesRecordFields.AskImpVol)
				return new TVolatility( myCalculator.Output.AskImpVol.SafeValue );
			return null;
		}
		private bool isOptionLastDefined()
		{
			return ((Price)myBaseRecord.ReadField( StandardRecordFields.LAST )).IsDefined();
		}

		#endregion

		#region Underlying

		/// <summary>
		/// The underlying price always comes from its RECENT field. It is NaN when there is no
		/// underlying or when the read gives null.
		/// </summary>
		private double ReadUnderlyingPriceAsDouble()
		{
			if(myUnderlying==null)
				return double.NaN;
			object undPrice = ReadInputPriceAsDouble( myUnderlying, StandardRecordFields.RECENT );
			if( undPrice==null )
				return double.NaN;
			return (double)undPrice;
		}
		/// <summary>
		/// Unlike the price, the imp-vol price uses the configurable field name.
		/// </summary>
		private double ReadUnderlyingImpVolPriceAsDouble()
		{
			if(myUnderlying==null)
				return double.NaN;
			return ReadPriceAsDouble( myUnderlying, myUnderImpVolPriceFieldName );
		}
		/// <summary>
		/// DTE as it stood just before the previous settlement. It steps back from the day before
		/// today past non-working days, for up to 100 steps. Example: with dte 10 and a weekend
		/// just behind, d lands on the Friday and the result is 12. Without an expiry date or a
		/// checker it falls back to dte+1; an undefined dte is returned as is.
		/// </summary>
		private int calcOldSetDte( Record record )
		{
			int dte = (int)record.ReadField( StandardRecordFields.DTE );
			if(Value.IsUndefined(dte))
				return dte;
			Date exp = (Date)record.ReadField( StandardRecordFields.EXPIRATION );
			if(exp.IsUndefined)
				return dte+1;
			if(myWorkdayChecker==null)
				return dte+1;
			//What was the dte at an instant before the old settlement was set
			Date d = exp - (dte+1);
			// Gives up after 101 steps back and returns dte+1, for example when the checker never
			// reports a working day.
			int n = 0; // Infinite loop is a problem otherwise
			while(!myWorkdayChecker.IsWorkingDay(d))
			{
				d -=1;
				++n;
				if(n>100)
					return dte+1;
			}
			return exp-d;
		}
		/// <summary>
		/// In trading days the previous settlement is always one day earlier, so one day more to
		/// expiry.
		/// </summary>
		private int calcOldSetDteTd( Record record )
		{
			int dte = (int)record.ReadField( StandardRecordFields.DTE_TD );
			if(Value.IsUndefined(dte))
				return dte;

			return dte+1;
		}
		/// <summary>
		/// Only option records feed the option inputs. For any other instrument type, the earlier
		/// option inputs stay as they are.
		/// </summary>
		private void SetBaseInstrumentData(Record record)
		{
			if(!IsOption(record))
				return;
			// All option inputs are written as one group between BlockEvent and UnblockEvent.
			myCalculator.Input.Option.BlockEvent();
			BlackScholesAnalyticsTemplate template = this.Template as BlackScholesAnalyticsTemplate;
			myCalculator.Input.Option.Premium.Value = ReadPriceAsDouble( record, myOptionImpVolPriceFieldName );
			myCalculator.Input.Option.Strike.ObjValue = ReadInputPriceAsDouble( record, StandardRecordFields.STRIKE );
			myCalculator.Input.Option.DTE.ObjValue = ReadInputIntAsDouble( record, StandardRecordFields.DTE );
			myCalculator.Input.Option.DTE_TD.ObjValue = ReadInputIntAsDouble( record, StandardRecordFields.DTE_TD );
			myCalculator.Input.Option.IsPut.Value = (bool)ReadInputField( record, StandardRecordFields.IS_PUT );
			myCalculator.Input.Option.IsYieldBased.Value = (bool)ReadInputField( record, StandardRecordFields.IS_YIELD_BASED );
			myCalculator.Input.Option.DTEUsesTradingDays.Value = (bool)ReadInputField( record, StandardRecordFields.IS_DTE_USES_TRDAYS );
			myCalculator.Input.Option.InstrumentType.Value = (InstrumentType) record.ReadField( StandardRecordFields.TYPE );
			myCalculator.Input.Option.OldSet.ObjValue = ReadInputPriceAsDouble( record, StandardRecordFields.PREV_SETTLE );
			// The old-settlement DTE values come from calcOldSetDte, which steps over non-working
			// days, and calcOldSetDteTd, which adds one trading day.
			myCalculator.Input.Option.OldSet_DTE.ObjValue = (double)calcOldSetDte( record );
			myCalculator.Input.Option.OldSet_DTE_TD.ObjValue = (double)calcOldSetDteTd( record );
			myCalculator.Input.Option.Bid.ObjValue = ReadInputPriceAsDouble( record, StandardRecordFields.BID );
			myCalculator.Input.Option.Ask.ObjValue = ReadInputPriceAsDouble( record, StandardRecordFields.ASK );
			myCalculator.Input.Option.UnblockEvent();
		}

		/// <summary>
		/// Strike and previous settlement come from the record argument, while price and imp-vol
		/// price are read through myUnderlying.
		/// </summary>
		private void SetUnderlyingInstrumentData(Record record)
		{
			myCalculator.Input.Underlying.BlockEvent();
			object undStrike = ReadInputPriceAsDouble( record, StandardRecordFields.STRIKE );
			object undRawStrike = ReadInputIntAsDouble( record, StandardRecordFields.RAW_STRIKE );
			// The underlying's STRIKE field feeds GammaMultiplierExp.
			myCalculator.Input.Underlying.GammaMultiplierExp.ObjValue = undStrike;
			myCalculator.Input.Underlying.Price.Value = ReadUnderlyingPriceAsDouble();
			myCalculator.Input.Underlying.ImpVolPrice.Value = ReadUnderlyingImpVolPriceAsDouble();
			myCalculator.Input.Underlying.OldSet.ObjValue = ReadInputPriceAsDouble( record, StandardRecordFields.PREV_SETTLE );

			myCalculator.Input.Underlying.UnblockEvent();
		}
		#endregion

		#region EditSignature

		public override void EditAnalyticParameters(Form parentForm, string caption )
		{
			string[] names = ParameterNames;
			ValueDomain[]  domains = ParameterDomains;
			// The dialog starts from the defaults while they are in use, and otherwise from the
			// current values. Both init and the flag are updated by reference.
			object[] init = myUseDefaultParams ? ParameterDefaultValues : ParameterValues;
			if(DynamicPropertyDialog.ExecuteExt( parentForm, caption, names, domains, ref init,ref myUseDefaultParams, "Use Defaults" ) )
			{
				// On confirmation, the flag as left in the dialog decides between the defaults and
				// the edited values.
				if(myUseDefaultParams)
				{
					ParameterValues = ParameterDefaultValues;
				}
				else
				{
					ParameterValues = init;
				}
			}
		}

		private void OnDefaultParamsChanged(object sender, EventArgs e)
		{
			// Template default changes are ignored once own values are in use.
			if(myUseDefaultParams)
				ParameterValues = ParameterDefaultValues;
		}
		#endregion

		#region Import/Export Signature

		public override bool ImportSignature(string[] strParams, out string errText)
		{
			// An empty parameter list means "use defaults". Any other list switches to own values
			// before the base class parses it.
			if(strParams.Length==0)
			{
				myUseDefaultParams = true;
				ParameterValues = ParameterDefaultValues;
				errText = "";
				return true;
			}
			myUseDefaultParams = false;
			return base.ImportSignature( strParams, out errText );
		}
		public override string ExportSignature()
		{
			// With defaults only Name is exported. Otherwise the base class export is used, which
			// ExportFullSignature also returns.
			if( myUseDefaultParams)
				return Name;
			else
				return ExportFullSignature();
		}
		public string ExportFullSignature()
		{
			return base.ExportSignature();
		}
		#endregion
	} // Record
}
