/*
 * Declares the record fields that carry Black-Scholes results and groups them into two sets for
 * membership checks. Static initializers create each field, then the static constructor wraps the
 * two private arrays in sets, and both query methods test against those sets.
 */
using System;
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.BlackScholes
{
	#region BlackScholesRecordFields
	public class BlackScholesRecordFields
	{
		#region Public interface
		public static bool IsBlackScholesField(RecordField recordField)
		{
			return All.Contains(recordField);
		}
		/// <summary>
		/// Returns true for the five Th greek fields and also for OldSetIV and TheoreticalPrice,
		/// since those two are in the same set; ImpVol, Delta and the other plain greeks return
		/// false.
		/// </summary>
		public static bool IsThGreekField(RecordField recordField)
		{
			return ThGreeks.Contains(recordField);
		}
		#endregion

		#region Record field sets
		public static readonly RecordFieldSet All;
		public static readonly RecordFieldSet ThGreeks;
		#endregion

		#region Record fields
		public static readonly RecordField ImpVol = new RecordField("ImpVol", "IV", typeof(TVolatility));
		public static readonly RecordField Delta = new RecordField("Delta", "Dl", typeof(TGreek));
		public static readonly RecordField Gamma = new RecordField("Gamma", "Gm", typeof(TGreek));
		public static readonly RecordField Rho = new RecordField("Rho", "Rh", typeof(TGreek));
		public static readonly RecordField Theta = new RecordField("Theta", "Th", typeof(TGreek));
		public static readonly RecordField Vega = new RecordField("Vega", "Vg", typeof(TGreek));

        public static readonly RecordField TheoreticalPrice = new RecordField("TheoreticalPrice", "ThPr", typeof(Price));
		public static readonly RecordField OldSetIV = new RecordField("OldSetIV", "OSIV", typeof(TVolatility));
		public static readonly RecordField ThDelta = new RecordField("ThDelta", "ThDl", typeof(TGreek));
		public static readonly RecordField ThGamma = new RecordField("ThGamma", "ThGm", typeof(TGreek));
		public static readonly RecordField ThRho = new RecordField("ThRho", "ThRh", typeof(TGreek));
		public static readonly RecordField ThTheta = new RecordField("ThTheta", "ThTh", typeof(TGreek));
		public static readonly RecordField ThVega = new RecordField("ThVega", "ThVg", typeof(TGreek));

		public static readonly RecordField BidImpVol = new RecordField("BidIV", "BIV", typeof(TVolatility));
		public static readonly RecordField AskImpVol = new RecordField("AskIV", "AIV", typeof(TVolatility));

		#endregion
		#region data
		/// <summary>
		/// Static field initializers run in textual order, so this array must stay below the field
		/// declarations; placed above them, it would capture nulls.
		/// </summary>
		private static readonly RecordField[] _All = new RecordField[] 
		{
            ImpVol, 
		    Delta, 
		    Gamma, 
		    Rho, 
		    Theta, 
		    Vega,

            TheoreticalPrice,
			OldSetIV,
			ThDelta,
			ThGamma,
			ThRho,
			ThTheta,
			ThVega,

            BidImpVol,
            AskImpVol
        };
		/// <summary>
		/// These seven fields are a subset of _All, so any field that passes IsThGreekField also
		/// passes IsBlackScholesField.
		/// </summary>
		private static readonly RecordField[] _ThGreeks = new RecordField[] 
		{
			OldSetIV, TheoreticalPrice, ThDelta, ThGamma, ThRho, ThTheta, ThVega
		};
		#endregion
		#region Cctor
		/// <summary>
		/// The body runs after every static field initializer, so both arrays are already filled
		/// when the sets are built.
		/// </summary>
		static BlackScholesRecordFields()
		{
			All = new RecordFieldSet(_All);
			ThGreeks = new RecordFieldSet(_ThGreeks);
		}
		#endregion
	}
	#endregion
}
