/*
 * Sums a list of OSTotalRecord children into one read-only grand-total row of record type "G".
 * Adding, removing or clearing children, any child DataChanged event and any options change all
 * call invalidateResult, which marks the cached values stale and raises this record's own
 * DataChanged. Getters call recalculateIfNeeded before returning the cached totals, which
 * recalculate rebuilds by adding up every child's prices, P/L, greeks, USD figures and quantities.
 * CreateSnapshot copies the current quantity and USD change totals so snapshot display can read
 * them without recalculating, and editing, parsing and DDE/RTD links are all disabled.
 */
using System.Collections;

using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.OptionSourceAnalytics;

namespace DalleZo.Avalanche.OptionSource {
	public class OSGrandTotalRecord : OSRecordBase {
		/// <summary>
		/// No child records exist yet, so the totals stay empty until AddTotalRecord is called.
		/// </summary>
		public OSGrandTotalRecord(OSInstrumentSource instrumentSource) : base (instrumentSource, (string)null) {
		}

		public override string RecordType {
			get { return "G"; }
		}

		public override string GetDDELink(RecordField fld) { return ""; }
		public override string GetRTDLink(RecordField fld) { return ""; }

		public int TotalQuantity {
			get {
				recalculateIfNeeded();
				return myTotalQty;
			}
		}
		/// <summary>
		/// The live totals are rebuilt by recalculate, while the snapshot copies change only in
		/// CreateSnapshot and DropSnapshot.
		/// </summary>
		private int myTotalQty = 0,
					mySShotTotalQty = 0;

		public int TotalAbsQuantity {
			get {
				recalculateIfNeeded();
				return myTotalAbsQty;
			}
		}
		private int myTotalAbsQty = 0,
					mySShotTotalAbsQty = 0;

		public TCurrency TotalChange_USD {
			get {
				recalculateIfNeeded();
				return myTotalChange_USD;
			}
		}
		private TCurrency myTotalChange_USD = TCurrency.UNDEFINED,
						  mySShotTotalChange_USD = TCurrency.UNDEFINED;

		public OSTotalRecord FirstTotalRecord {
			// Returns the first child in insertion order, or null when the list is empty.
			get { foreach (OSTotalRecord rec in myRecords) return rec; return null; }
		}

		private Instrument FormatDefInstrument {
			// Returns the inner instrument of the first child whose first underlier has one,
			// checking children in insertion order, or null if none qualifies.
			get { foreach (OSTotalRecord rec in myRecords) {
				OSFuturesRecord rec_u = rec.FirstUnderlier;
				if (rec_u != null && rec_u.InnerInstrument != null) return rec_u.InnerInstrument;
			} return null; }
		}
		public override FormatDefinition FormatDef { 
			// Formatting is borrowed from the first child, so with no children this is null and
			// FormatFieldValue returns an empty string.
			get { foreach (OSTotalRecord rec in myRecords) return rec.FormatDef; return null; } 
		}
		protected override string FormatFieldValue(RecordField fld, object fldValue) {
			if (FormatDef == null) return "";
			if (fld.FieldType == typeof(Price)) {
				Price p = (Price) fldValue;
				// Prices are shown as decimals when the total price format is decimal, and in the
				// general value display format otherwise.
				if (RecordSource.OSOptions.TotalPriceFormat.IsDecimal)
					return FormatDef.Format(p, ValueDisplayFormat.DECIMAL);
				else
					return FormatDef.Format(p, RecordSource.OSOptions.ValueDisplayFormat);
			}
			if (fld.FieldType == typeof(TGreek)) return FormatDef.Format((TGreek)fldValue, RecordSource.OSOptions.GreekDisplayFormat);
			return FormatDefInstrument.FormatFieldValue(fldValue);
		}
		protected override object ParseFieldValue(RecordField fld, string strValue) {
			return null;
		}

		public override string ReadFormattedFieldValue(RecordField fld, bool useSnapshotData) {
			if (fld == StandardRecordFields.SYMBOL) {
				// The leading asterisk marks that the children do not share a common underlying.
				return IsCommonUnderlying ? "Total" : "* Total";
			}
			if (fld == OSFields.Qty) {
				// Shown as "signed {absolute}", so children with quantities 5 and -3 (absolute 5
				// and 3) give "2 {8}", and the cell is blank when the absolute total is zero.
				if (useSnapshotData)
					return mySShotTotalAbsQty == 0 ? "" : (mySShotTotalQty.ToString() + " {" + mySShotTotalAbsQty.ToString() + "}");
				else
					return TotalAbsQuantity == 0 ? "" : (TotalQuantity.ToString() + " {" + TotalAbsQuantity.ToString() + "}");
			}
			if (fld == OSFields.USD_Change) {
				TCurrency curr = useSnapshotData ? mySShotTotalChange_USD : TotalChange_USD;
				return FormatFieldValue(fld, curr);
			}
			return base.ReadFormattedFieldValue (fld, useSnapshotData);
		}		
	
		public override bool IsUpdatableField(RecordField fld) { return false; }
		public override bool UpdateFieldValue(RecordField fld, object fldValue) { return false; }

		public override void UpdateSum(bool ignoreQuantity, Price futuresPrice, Date valuationDate, TVolatility vol, TVolatility volChg, ref OSYValue sum) {}

		public override void CreateSnapshot() {
			// Reading the properties first triggers recalculation, so the snapshot holds
			// up-to-date totals.
			mySShotTotalQty = TotalQuantity;
			mySShotTotalAbsQty = TotalAbsQuantity;
			mySShotTotalChange_USD = TotalChange_USD;
			base.CreateSnapshot ();
		}

		public override void DropSnapshot() {
			mySShotTotalQty = 0;
			mySShotTotalAbsQty = 0;
			mySShotTotalChange_USD = TCurrency.UNDEFINED;
			base.DropSnapshot ();
		}

		public override void Dispose() {
			// Unsubscribes from every child before base disposal, so children no longer call back
			// into this record.
			ClearTotalRecords();
			base.Dispose();
		}

		// OSOptions events handling
		protected override void OnOSOptionsChanged(OSInstrumentSource source) {
			invalidateResult(true);
		}

		#region Total records management

		// total records management
		public void AddTotalRecord(OSTotalRecord rec) {
			// Subscribing means later child changes invalidate this total; ArrayList accepts
			// duplicates, so adding the same record twice would sum it twice and subscribe twice.
			rec.DataChanged += new OSRecordEventHandler(OnRec_DataChanged);
			myRecords.Add(rec);
			invalidateResult(true);
		}

		public void RemoveTotalRecord(OSTotalRecord rec) {
			// A freshly created delegate still unsubscribes, because delegate equality compares
			// the target object and method.
			rec.DataChanged -= new OSRecordEventHandler(OnRec_DataChanged);
			myRecords.Remove(rec);
			invalidateResult(true);
		}

		public void ClearTotalRecords() {
			foreach (OSTotalRecord rec in myRecords)
				rec.DataChanged -= new OSRecordEventHandler(OnRec_DataChanged);
			myRecords.Clear();
			invalidateResult(true);
		}

		// rec handlers 
		private void OnRec_DataChanged(IOSRecord source) {
			invalidateResult(true);
		}

		#endregion
		
		#region Grand total calculation

		private ArrayList myRecords = new ArrayList();

		private void invalidateResult(bool fireEvent) {
			// Marks the cached values stale, then notifies listeners only when fireEvent is true.
			invalidateOSValues();
			if (fireEvent) fireDataChanged();
		}

		// Calculations
		private void clearValues() {
			OSValues.Clear();
			myTotalQty = 0; myTotalAbsQty = 0;
			myTotalChange_USD = TCurrency.UNDEFINED;
			myCommonUnder = true;
		}
		
		// this method adds info from detail to GTR
		protected override void recalculate() {
			// Resets the sums to zero or UNDEFINED and the common-underlying flag to true before
			// adding up the children.
			clearValues();

			// Passed by ref to each child's CheckCommonUnder, so it carries state from one child
			// to the next.
			string vPrefixUnd = null;

			foreach (OSTotalRecord rec in myRecords) {
				add(ref OSValues.vPrice, rec.PositionPrice, 1);
				add(ref OSValues.vValue, rec.TheoreticalPrice, 1);
				add(ref OSValues.vSinglePL, rec.SingleProfit, 1);
				add(ref OSValues.vTotalPL, rec.TotalProfit, 1);
				add(ref OSValues.vDelta, rec.Delta, 1);
				add(ref OSValues.vGamma, rec.Gamma, 1);
				TGreek g;
				g = OSValues.vTheta;
				add(ref g, rec.Theta, 1);
				OSValues.vTheta = g;
				g = OSValues.vVega;
				add(ref g, rec.Vega, 1);
				OSValues.vVega = g;

				OSValues.vUSD_Price = add(OSValues.vUSD_Price, rec.USD_PositionPrice, 1);
				OSValues.vUSD_Value = add(OSValues.vUSD_Value, rec.USD_TheoreticalPrice, 1);
				OSValues.vUSD_SinglePL = add(OSValues.vUSD_SinglePL, rec.USD_TotalProfit, 1);
				OSValues.vUSD_TotalPL = add(OSValues.vUSD_TotalPL, rec.USD_TotalProfit, 1);
				OSValues.vUSD_Theta = add(OSValues.vUSD_Theta, rec.USD_Theta, 1);
				OSValues.vUSD_Vega = add(OSValues.vUSD_Vega, rec.USD_Vega, 1);
				OSValues.vUSD_Delta = add(OSValues.vUSD_Delta, rec.USD_Delta, 1);

				myTotalQty += rec.TotalQuantity;
				myTotalAbsQty += rec.TotalAbsQuantity;
				add(ref myTotalChange_USD, rec.TotalChange_USD, 1);

				// Because && short-circuits, once the flag turns false the remaining children are
				// not checked and vPrefixUnd stops changing.
				myCommonUnder = myCommonUnder && rec.CheckCommonUnder(ref vPrefixUnd);	
			}
		}

		public bool IsCommonUnderlying {
			get {
				recalculateIfNeeded();
				return myCommonUnder;
			}
		}
		/// <summary>
		/// Stays true when there are no children, so an empty total shows "Total".
		/// </summary>
		private bool myCommonUnder = true;

		#endregion

	}

}
