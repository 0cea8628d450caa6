/*
 * Holds one text value as a record, saving and restoring it under the "Text" key of a named-value
 * set and showing it as the symbol field. It adds nothing to sums and gives no DDE or RTD link.
 * Writes to any field replace the text, and a change notification fires only when the text
 * actually differs.
 */
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionSource {
	public class OSEmptyRecord : OSRecordBase {

		#region Private members
		private string myText = "";
		#endregion

		#region Constructors
		public OSEmptyRecord(OSInstrumentSource instrumentSource) : base(instrumentSource, (string)null) {
		}
		public OSEmptyRecord(OSInstrumentSource instrumentSource, DalleZo.Utility.Serialization.NamedValues nvs) :
			base(instrumentSource, nvs) {
			SetUdfValues(nvs);
		}
		#endregion

		#region Public and protected methods
		protected override void getUdfValues(DalleZo.Utility.Serialization.NamedValues nvs) {
			base.getUdfValues(nvs);
			nvs["Text"]=myText;
		}

		protected override void setUdfValues(DalleZo.Utility.Serialization.NamedValues nvs) {
			base.setUdfValues(nvs);
			// A missing "Text" entry gives an empty string rather than null.
			myText=nvs.SafeGetString("Text", "");
		}

		protected override void clearUdfValues() {
			base.clearUdfValues();
			myText="";
		}

		// base class overrides
		public override string RecordType { get { return "E"; } }
		/// <summary>
		/// Every field counts as updatable, and any update replaces Text whichever field is named.
		/// </summary>
		public override bool IsUpdatableField(RecordField fld) {
			return true;
		}
		public override bool UpdateFieldValue(RecordField fld, object fldValue) {
			// A non-string value throws InvalidCastException here, while null is accepted.
			Text=(string)fldValue;
			return true;
		}
		public override void UpdateSum(bool ignoreQuantity, Price futuresPrice, DalleZo.Utility.Date valuationDate, TVolatility vol,
			TVolatility volChg, ref OSYValue sum) {
			// EMPTY RECORDS NEVER SUM
		}

		public override object ReadFieldValue(DalleZo.Avalanche.RecordSuite.RecordField fld, bool useSnapshotData) {
			// This compares references, so only the SYMBOL field instance returns the text; other
			// fields get null, which FormatFieldValue shows as "".
			if((object)fld==(object)StandardRecordFields.SYMBOL)
				return myText;
			return null;
		}

		public override string GetDDELink(RecordField fld) {
			return "";
		}
		public override string GetRTDLink(RecordField fld) {
			return "";
		}

		protected override string FormatFieldValue(RecordField fld, object fldValue) {
			if(fldValue==null)
				return "";
			return (string)fldValue;
		}
		protected override object ParseFieldValue(RecordField fld, string strValue) {
			return strValue;
		}
		#endregion

		#region Public members and properties
		public string Text {
			get { return myText; }
			set {
				// Setting "ABC" twice fires fireDataChanged only once.
				if(myText==value)
					return;
				myText=value;
				fireDataChanged();
			}
		}
		#endregion
	}
}
