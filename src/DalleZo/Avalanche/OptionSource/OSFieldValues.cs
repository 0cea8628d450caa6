/*
 * Holds the values of one option row in public fields and maps record fields onto them.
 * ReadFieldValue and WriteFieldValue check the OSFields set first, then the Black-Scholes fields,
 * then the standard SYMBOL and STRIKE fields. IsOSFieldValue reports which fields this object
 * answers for. Clear resets every field to an undefined marker and runs from the default
 * constructor, while AssignFrom copies every field and backs the copy constructor and Clone. Theta
 * and vega sit behind properties that build a new TGreek on each read.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.OptionSourceAnalytics;



namespace DalleZo.Avalanche.OptionSource
	
{
	public class OSFieldValues
	{
		
		public string vSYMBOL;
		public string vPC;
		public int vQty;
		public string vU;
		public Price vPrice;
		public Price vValue;
		public Price vUDFValue;
		public Price vTotalPL;
		public Price vSinglePL;
		public int vUserDTE;
		public Price vUserStrike;
		public TVolatility vImpVol;
		public TGreek vDelta;
		public TGreek vGamma;
		public TGreek vRho;
        /// <summary>
        /// Theta and vega are kept private so that reads go through the vTheta and vVega getters.
        /// </summary>
        private TGreek myvTheta;
	    private TGreek myvVega;
		
		
		public TCurrency vUSD_Price;
		public TCurrency vUSD_Value;
		public TCurrency vUSD_TotalPL;
		public TCurrency vUSD_SinglePL;
		public TCurrency vUSD_Theta;
		public TCurrency vUSD_Vega;
		public TCurrency vUSD_Delta;
		
		public TGreek vTheta
		{
			get
			{
				// Each read builds a new TGreek from the stored double with the second argument
				// set to true, so callers never receive the stored instance itself.
				return new TGreek(myvTheta.DoubleValue,true);
			}
			set
			{
				myvTheta=value;
			}
		}
		
		public TGreek vVega
		{
			get
			{
				return new TGreek(myvVega.DoubleValue,true);
			}
			set
			{
				myvVega=value;
			}
		}
		
		public OSFieldValues()
		{
			// Without this call, the reference fields start as null and the value-type fields
			// start at their defaults instead of the undefined markers.
			this.Clear();
			
		}
		public OSFieldValues(OSFieldValues other)
		{
			// A null argument throws NullReferenceException at the first field access.
			AssignFrom(other);
		}
		
		public OSFieldValues Clone()
		{
			return new OSFieldValues(this);
		}
		
		public void Clear()
		{
			
			vSYMBOL = null;
			vPC = null;
			vQty = 0;
			vU = null;
			vPrice = Price.UNDEFINED;
			vValue = Price.UNDEFINED;
			vUDFValue = Price.UNDEFINED;
			vTotalPL = Price.UNDEFINED ;
			vSinglePL = Price.UNDEFINED ;
			// Int32.MinValue marks the day count as unset, because the int field has no undefined
			// value of its own.
			vUserDTE = Int32.MinValue;
			vUserStrike = Value.UndefinedPrice ;
			vImpVol = TVolatility.UNDEFINED ;
			vDelta = TGreek.UNDEFINED ;
			vGamma = TGreek.UNDEFINED ;
			vRho = TGreek.UNDEFINED ;
			// This goes through the property setter, so myvTheta holds UNDEFINED directly, and the
			// getter rebuilds it from its DoubleValue.
			vTheta = TGreek.UNDEFINED ;
			vVega = TGreek.UNDEFINED ;
			vUSD_Price = TCurrency.UNDEFINED ;
			vUSD_Value = TCurrency.UNDEFINED ;
			vUSD_TotalPL = TCurrency.UNDEFINED ;
			vUSD_SinglePL = TCurrency.UNDEFINED ;
			vUSD_Theta = TCurrency.UNDEFINED ;
			vUSD_Vega = TCurrency.UNDEFINED ;
			vUSD_Delta = TCurrency.UNDEFINED ;

			
		}
		
		public void AssignFrom(OSFieldValues other)
		
		{
			vSYMBOL = other.vSYMBOL;
			vPC = other.vPC;
			vQty = other.vQty;
			vU = other.vU;
			vPrice = other.vPrice;
			vValue = other.vValue;
			vUDFValue = other.vUDFValue;
			vTotalPL = other.vTotalPL ;
			vSinglePL = other.vSinglePL ;
			vUserDTE = other.vUserDTE;
			vUserStrike = other.vUserStrike ;
			vImpVol = other.vImpVol ;
			vDelta = other.vDelta ;
			vGamma = other.vGamma ;
			vRho = other.vRho ;
			// Reading other.vTheta and other.vVega goes through the getters, so the copy receives
			// newly built TGreek values.
			vTheta = other.vTheta ;
			vVega = other.vVega ;
			vUSD_Price = other.vUSD_Price ;
			vUSD_Value = other.vUSD_Value ;
			vUSD_SinglePL = other.vUSD_SinglePL ;
			vUSD_TotalPL = other.vUSD_TotalPL ;
			vUSD_Theta = other.vUSD_Theta ;
			vUSD_Vega = other.vUSD_Vega ;
			vUSD_Delta = other.vUSD_Delta ;

		}
		
		public override bool Equals(object obj)
		{
			OSFieldValues other = obj as OSFieldValues ;
			if  (other==null) return  false;
			
			// All 24 values take part in the comparison, with theta and vega read through their
			// getters on both sides.
			return (   vSYMBOL==other.vSYMBOL 
			        && vPC==other.vPC 
			        && vQty==other.vQty 
			        && vU==other.vU 
			        && vPrice==other.vPrice 
			        && vValue==other.vValue 
			        && vUDFValue==other.vUDFValue 
			        && vTotalPL==other.vTotalPL 
			        && vSinglePL==other.vSinglePL 
			        && vUserDTE==other.vUserDTE 
			        && vUserStrike==other.vUserStrike 
			        && vImpVol==other.vImpVol 
			        && vDelta==other.vDelta 
			        && vGamma==other.vGamma 
			        && vRho==other.vRho 
			        && vTheta==other.vTheta 
			        && vVega==other.vVega 
			        && vUSD_Price==other.vUSD_Price 
			        && vUSD_Value==other.vUSD_Value 
			        && vUSD_SinglePL==other.vUSD_SinglePL 
			        && vUSD_TotalPL==other.vUSD_TotalPL 
			        && vUSD_Theta==other.vUSD_Theta 
			        && vUSD_Vega==other.vUSD_Vega 
			        && vUSD_Delta==other.vUSD_Delta );
	
		}
		
		public override int GetHashCode()
		{
			
			return base.GetHashCode();
			
		}
       
		/// <summary>
		/// A Black-Scholes field counts only if IsThGreekField rejects it. STRIKE counts only once
		/// a defined user strike has been set, so a cleared object does not claim it.
		/// </summary>
		public bool IsOSFieldValue(RecordField fld)
		{
			if (OSFields.IsOSField(fld)) return true ;
			
			if (BlackScholesRecordFields.IsBlackScholesField(fld)) 
			{
				if (BlackScholesRecordFields.IsThGreekField(fld)) return false;
				
				return true;
			}
			
			if (fld == StandardRecordFields.SYMBOL) return true;
			
			if (fld == StandardRecordFields.STRIKE && vUserStrike.IsDefined()) return true ;
			
			return false ;
		}
		
		
		public object ReadFieldValue(RecordField fld)
		{
			
			// OS fields are tested first. An OS field with no matching branch returns the
			// undefined value for its field type instead of falling through to the later groups.
			if (OSFields.IsOSField(fld))
			{
			
				if (fld == OSFields.PC) return vPC;
				if (fld == OSFields.Qty) return vQty ;
				if (fld == OSFields.Price) return vPrice ;
				if (fld== OSFields.U) return vU ;
				// This returns vValue, but WriteFieldValue stores this same field into vUDFValue.
				if (fld == OSFields.Value) return vValue;
				if (fld==OSFields.SinglePL) return vSinglePL;
				if (fld==OSFields.DTE_OS) return vUserDTE  ;
				
				if (fld==OSFields.TotalPL) return vTotalPL ;
				
				if (fld==OSFields.USD_Price) return vUSD_Price ;
				if (fld==OSFields.USD_Value) return vUSD_Value;
				if (fld == OSFields.USD_SinglePL) return vUSD_SinglePL;
				if (fld == OSFields.USD_TotalPL) return vUSD_TotalPL ;
				if (fld == OSFields.USD_Theta) return vUSD_Theta;
				if (fld == OSFields.USD_Vega) return vUSD_Vega ;
				if (fld == OSFields.USD_Delta) return vUSD_Delta ;

				return Value.GetUndefinedFor(fld.FieldType) ;
				
			}
			
			
			if (BlackScholesRecordFields.IsBlackScholesField(fld))
			{
				
				if (fld==BlackScholesRecordFields.ImpVol) return vImpVol ;
				if (fld==BlackScholesRecordFields.Delta) return vDelta ;
				if (fld==BlackScholesRecordFields.Gamma) return  vGamma ;
				if (fld == BlackScholesRecordFields.Rho) return vRho ;
				if (fld == BlackScholesRecordFields.Theta) return vTheta ;
				if (fld == BlackScholesRecordFields.Vega) return vVega ;

				return Value.GetUndefinedFor(fld.FieldType) ;
				
			}
			if (fld==StandardRecordFields.SYMBOL) return vSYMBOL; 
			// Unlike IsOSFieldValue, this returns vUserStrike even while it is undefined.
			if (fld == StandardRecordFields.STRIKE) return vUserStrike ;
			
			return Value.GetUndefinedFor(fld.FieldType) ;
			
		}
	
		/// <summary>
		/// Returns true only when the field maps to a stored member. The USD fields, unlisted OS or
		/// Black-Scholes fields, and foreign fields all return false and change nothing. The casts
		/// throw InvalidCastException when fldValue has the wrong type, and Qty and DTE_OS need a
		/// boxed int exactly.
		/// </summary>
		public bool  WriteFieldValue(RecordField fld,object fldValue)
		{
			if (OSFields.IsOSField(fld))
			{
			
				if (fld == OSFields.PC)  vPC = (string)fldValue;
				else if (fld == OSFields.Qty) vQty = (int)fldValue;
				else if (fld == OSFields.Price) vPrice = (Price)fldValue;
				else if (fld == OSFields.U)  vU = (string)fldValue;
				else if (fld == OSFields.Value) vUDFValue = (Price)fldValue;
				else if (fld == OSFields.SinglePL) vSinglePL = (Price)fldValue;
				else if (fld == OSFields.DTE_OS) vUserDTE = (int)fldValue;
				else if (fld == OSFields.TotalPL) vTotalPL = (Price)fldValue;
				else return false;
			}
			
			else if (BlackScholesRecordFields.IsBlackScholesField(fld))
			{
				// Theta and vega are stored through the property setters, so a later read returns
				// a newly built TGreek.
				if (fld==BlackScholesRecordFields.ImpVol) vImpVol = (TVolatility)fldValue ;
				else if (fld==BlackScholesRecordFields.Delta) vDelta = (TGreek)fldValue ;
				else if (fld==BlackScholesRecordFields.Gamma) vGamma= (TGreek)fldValue ;
				else if (fld==BlackScholesRecordFields.Rho) vRho= (TGreek)fldValue ;
				else if (fld == BlackScholesRecordFields.Theta) vTheta = (TGreek)fldValue ;
				else if (fld == BlackScholesRecordFields.Vega) vVega = (TGreek)fldValue ;
				else return false;
			}
			else if (fld==StandardRecordFields.SYMBOL) vSYMBOL = (string)fldValue; 
			else if (fld == StandardRecordFields.STRIKE) vUserStrike = (Price)fldValue;
			else return false;
			
			// Reached only after one of the branches above has assigned a field.
			return true;
			
		}
	}
}
