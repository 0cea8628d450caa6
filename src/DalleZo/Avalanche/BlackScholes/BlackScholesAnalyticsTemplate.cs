/*
 * Defines the Black-Scholes analytics template: the base-record fields it reads, the fields it
 * computes, and four shared default parameters, which are the option rate, the dividend rate and
 * two price field names. A single shared instance, created lazily, backs static accessors for the
 * default rates and fields. Each new record analytics starts from the current defaults. Setting
 * the defaults first updates the records that follow them, then raises a static event.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using System.Collections;

namespace DalleZo.Avalanche.BlackScholes
{
	/// <summary>
	/// The template for Black-Scholes analytics: it declares the input and output fields and holds
	/// the shared defaults that records on defaults follow.
	/// </summary>
	public class BlackScholesAnalyticsTemplate : RecordAnalyticsTemplate
	{
		#region Constructor & singleton instance

		public BlackScholesAnalyticsTemplate()
		{
			// The last instance constructed becomes the shared one that the static default
			// accessors read.
			ourInstance = this;
			// Registers the output fields in the master set; the fields are added again each time
			// a template is constructed.
			RecordFieldSet.MasterSet.AddRange( BlackScholesRecordFields.All );
		}
		internal static BlackScholesAnalyticsTemplate ourInstance = null;
		/// <summary>
		/// Lazily creates the template on first use. The constructor assigns ourInstance itself, so
		/// the object from new does not need to be kept here.
		/// </summary>
		internal static BlackScholesAnalyticsTemplate Instance
		{
			get
			{
				if(ourInstance==null)
					new BlackScholesAnalyticsTemplate();
				return ourInstance;
			}
		}
		#endregion

		#region Template's properties

		public override RecordField[] InputRecordFields
		{
			get
			{
				// A fresh array is built on each read, so a caller that changes it cannot alter
				// the template's field list.
				RecordField[] flds = new RecordField[]
					{
						StandardRecordFields.TYPE,
						StandardRecordFields.UND_INSTRUMENT, 
						StandardRecordFields.STRIKE,
						StandardRecordFields.LAST,
						StandardRecordFields.DTE,
						StandardRecordFields.DTE_TD,
						StandardRecordFields.IS_PUT,
						StandardRecordFields.IS_DTE_USES_TRDAYS,
						StandardRecordFields.IS_YIELD_BASED,
						StandardRecordFields.PREV_SETTLE,
						StandardRecordFields.BID,
						StandardRecordFields.ASK
					};
				return flds;
			}
		}
		public override RecordField[] OutputRecordFields
		{
			get
			{
				RecordField[] flds = new RecordField[]
					{
						BlackScholesRecordFields.ImpVol,
						BlackScholesRecordFields.Delta,
						BlackScholesRecordFields.Gamma,
						BlackScholesRecordFields.Rho,
						BlackScholesRecordFields.Theta,
						BlackScholesRecordFields.Vega,
						BlackScholesRecordFields.TheoreticalPrice,
						BlackScholesRecordFields.OldSetIV,
						BlackScholesRecordFields.ThDelta,
						BlackScholesRecordFields.ThGamma,
						BlackScholesRecordFields.ThRho,
						BlackScholesRecordFields.ThTheta,
						BlackScholesRecordFields.ThVega, 
						BlackScholesRecordFields.BidImpVol,           
						BlackScholesRecordFields.AskImpVol 
					};
				return flds;
			}
		}

		/// <summary>
		/// The record is bound to this template, so it can receive later default changes.
		/// </summary>
		public override RecordAnalytics NewRecordAnalytics( Record record )
		{
			BlackScholesRecord analytics = new BlackScholesRecord(record,this);
			// Each new record starts from the current defaults.
			analytics.ParameterValues = ParameterDefaultValues;
			return analytics;
		}
		/// <summary>
		/// The index order here must match ParameterDomains, ParameterDefaultValues and both
		/// ParameterValues accessors, which all use four slots: option rate, dividend rate, option
		/// price field, underlying price field.
		/// </summary>
		public override string[] ParameterNames
		{
			get
			{
				return new string[]{ "Option interest rate", 
									   "Dividend interest rate",
									   "Option ImpVol Price", 
									   "Underlying ImpVol Price"};
			}
		}
		public override bool HasWhatIf()
		{
			return false;
		}
		public override void WhatIf()
		{
			BlackScholesCalculatorDialog.Execute();
		}
		/// <summary>
		/// Passes the record's exported signature to the dialog; a record that follows the defaults
		/// exports only its name.
		/// </summary>
		public override void WhatIf( AnalyticsRecordProxy recordProxy )
		{
			string signature = recordProxy.ExportSignature();
			BlackScholesCalculatorDialog.Execute( signature );
		}

		#endregion

		#region Misc helpers for record editing support

		/// <summary>
		/// Lists every Price-typed base field plus any extra names, sorted, as the choices offered
		/// for the imp-vol price parameters.
		/// </summary>
		private string[] getAllPriceFieldNames( params string[] extraNames )
		{
			ArrayList list = new ArrayList();
			RecordField[] fields = RecordAnalyticsManager.Instance.BaseRecordFields;
			// Only base fields whose type is exactly Price are offered, and the extra names are
			// sorted in with them.
			foreach (RecordField fld in fields)
				if(fld.FieldType==typeof(Price))
					list.Add( fld.Name );
			list.AddRange( extraNames );
			list.Sort();
			return (string[]) list.ToArray( typeof( string ) );
		}

		private ValueDomain getAllPriceFieldNamesDomain()
		{
			// No extra names are passed, so the choices are just the Price-typed base fields.
			string[] list = getAllPriceFieldNames( new string[]{} );
			ValueDomain domain = new ValueDomain( typeof( string ),
				"",
				list );
			return domain;
		}
		/// <summary>
		/// baseRecord is ignored; the field is looked up by name alone.
		/// </summary>
		internal RecordField GetPremiumField(string fldName, Record baseRecord)
		{
			return RecordAnalyticsManager.Instance.GetFieldByName( fldName );
		}
		internal RecordField GetFieldByName( string fldName )
		{
			return RecordAnalyticsManager.Instance.GetFieldByName( fldName );
		}
		internal string GetProfessionalDefaultPremiumFldName( Record baseRecord )
		{
			bool isPut = (bool)baseRecord.ReadField( StandardRecordFields.IS_PUT );
			InstrumentType type = (InstrumentType)baseRecord.ReadField( StandardRecordFields.TYPE );
			// Both branches return LAST, so the option type and put flag do not change the result.
			if(type==InstrumentType.FUTUREOPTION && !isPut)
				return StandardRecordFields.LAST.Name;
			else
				return StandardRecordFields.LAST.Name;
		}

		#region Default interest and div rates
		/// <summary>
		/// Both rate accessors go through Instance, so reading either one creates the template if
		/// none exists yet.
		/// </summary>
		public static double DefaultInterestRate { get { return Instance.myDefaultInput.Option.Value; } }
		public static double DefaultDividendRate { get { return Instance.myDefaultInput.Dividend.Value; } }

		private InterestRateInput myDefaultInput = new InterestRateInput();
		/// <summary>
		/// These starting names match the ones a new BlackScholesRecord sets before the defaults
		/// are applied, so applying them changes only what differs.
		/// </summary>
		private string myDefaultOptionImpVolPriceFieldName = "Recent";
		private string myDefaultUnderImpVolPriceFieldName = "Recent";

		public static event EventHandler DefaultRatesChangedEvent;
		#endregion

		#region Default parameters

		public override ValueDomain[] ParameterDomains
		{
			get
			{
				// The domain is rebuilt from the current base fields on every read. The two
				// price-field slots share this one domain object.
				ValueDomain fldChoice = getAllPriceFieldNamesDomain();
				return new ValueDomain[]
						{
							myDefaultInput.Option.Domain,
							myDefaultInput.Dividend.Domain,
							fldChoice,
							fldChoice
						};
			}
		}
		public override object[] ParameterDefaultValues
		{
			get
			{
				return new object[]
						{
							myDefaultInput.Option.ObjValue,
							myDefaultInput.Dividend.ObjValue,
							myDefaultOptionImpVolPriceFieldName,
							myDefaultUnderImpVolPriceFieldName
						};
			}
			set
			{
				// Exactly four values are required. Entries 2 and 3 are cast to string, so a value
				// of another type throws, and a null is stored as is.
				Param.Check( value.Length==4, "Invalid number of parameters" );
				myDefaultInput.Option.ObjValue = value[0];
				myDefaultInput.Dividend.ObjValue = value[1];
				myDefaultOptionImpVolPriceFieldName = (string)(value[2]);
				myDefaultUnderImpVolPriceFieldName = (string)(value[3]);
				// Records on defaults are updated first, then the static event fires with a null
				// sender and null args.
				OnDefaultAnalyticsParametersChanged();
				// The event is read once, and listeners are raised only when at least one is
				// subscribed.
				if(DefaultRatesChangedEvent!=null)
					DefaultRatesChangedEvent(null, null );
			}
		}

		public override void EditDefaultAnalyticParameters(Form parentForm )
		{
			base.EditDefaultAnalyticParameters (parentForm);
		}

		public static RecordField DefaultOptionImpVolPriceField
		{
			get
			{
				// The name is resolved on every call, so a change to the default name takes effect
				// on the next read without any caching.
				RecordField @field = RecordAnalyticsManager.Instance.GetFieldByName( Instance.myDefaultOptionImpVolPriceFieldName );
				return @field;
			}
		}
		public static RecordField DefaultUnderImpVolPriceField
		{
			get
			{
				RecordField @field = RecordAnalyticsManager.Instance.GetFieldByName( Instance.myDefaultUnderImpVolPriceFieldName );
				return @field;
			}
		}

		#endregion

		#region Overriden properties

		public override string Name
		{
			get { return "Black Scholes"; }
		}

		#endregion
		#endregion
	}
}
