/*
 * Base for calculators that each derive one record field from a fixed set of input fields.
 * Subclasses name both fields in the constructor, implement Calculate, and use the protected
 * readers to fetch inputs converted by each field's declared type.
 */
using System;


namespace DalleZo.Avalanche.RecordSuite {
	public abstract class RecordFieldCalculator :  IRecordFieldCalculator {

		private RecordField myCalculatedField;
		private RecordFieldSet myInputFields;
		
		public abstract object Calculate(Record rec);

		/// <summary>
		/// The input list is wrapped in a RecordFieldSet, which backs both InputFields and
		/// IsInputField.
		/// </summary>
		public RecordFieldCalculator(RecordField calculatedField, params RecordField[] inputFields) {
			myCalculatedField = calculatedField;
			myInputFields = new RecordFieldSet(inputFields);
		}

		public RecordField CalculatedField {
			get { return myCalculatedField; }
		}
		
		public IRecordFieldSet InputFields {
			get { return myInputFields; }
		}
		
		/// <summary>
		/// Conversion follows fld.FieldType, not the runtime value: a Price is cast, a double or
		/// int is wrapped in a new Price, and any other type yields Value.UndefinedPrice.
		/// </summary>
		protected Price ReadAsPrice(Record rec, RecordField fld) {
			CheckIsInputField(fld) ;
			
			object o = rec.ReadField(fld) ;
			if (fld.FieldType == typeof(Price)) {
				return (Price) o ;
			} else if (fld.FieldType == typeof(double)) {
				return new Price((double)o) ;
			} else if (fld.FieldType == typeof(int)) {
				return new Price((int)o) ;
			} else {
				return Value.UndefinedPrice ;				
			}
		}

		/// <summary>
		/// Uses the same type switch as ReadAsPrice, but unsupported types give NaN; ReadAsInt and
		/// ReadAsBool likewise fall back to int.MinValue and false.
		/// </summary>
		protected double ReadAsDouble(Record rec, RecordField fld) {
			CheckIsInputField(fld) ;
			
			object o = rec.ReadField(fld) ;
			if (fld.FieldType == typeof(Price)) {
				return ((Price) o).AsDouble ;
			} else if (fld.FieldType == typeof(double)) {
				return (double) o ;
			} else if (fld.FieldType == typeof(int)) {
				return (int) o ;
			} else {
				return double.NaN ;	
			}
		}
		
		protected int ReadAsInt(Record rec, RecordField fld) {
			CheckIsInputField(fld);
			
			object o = rec.ReadField(fld);
			if (fld.FieldType == typeof(int)) {
				return (int) o ;
			} else {
				return int.MinValue ;	
			}
		}
		
		protected bool ReadAsBool(Record rec, RecordField fld) {
			CheckIsInputField(fld);
			
			object o = rec.ReadField(fld);
			if (fld.FieldType == typeof(bool)) {
				return (bool) o ;
			} else {
				return false;	
			}
		}
		
		protected void CheckIsInputField(RecordField fld) {
		}
		
		protected bool IsInputField(RecordField fld) {
			return myInputFields.Contains(fld);
		}
		
	}
}
