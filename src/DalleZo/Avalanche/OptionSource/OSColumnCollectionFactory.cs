using System.Collections;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.OptionSource {
	/// <summary>
	/// This class has a few convenient static methods for the creation of standard predefined OSColumnSets.
	/// </summary>
	public class OSColumnCollectionFactory {

		/// <summary>
		/// Columns are added in array order, which sets their display order.
		/// </summary>
		private static OSColumnCollection createColumnCollection(RecordField[] flds, string colName) {
			OSColumnCollection cc = new OSColumnCollection();
			for (int k=0; k<flds.Length; k++) {
				cc.Add(new SOSColumn(flds[k]));
			}
			cc.Name = colName;
			return cc;
		}

		private static OSColumnCollection createPresentableColumnCollection(RecordField[] flds, string colName) {
			OSColumnCollection cc = new OSColumnCollection();
			for (int k=0; k<flds.Length; k++) {
				// Fields that are not presentable are left out of the set.
				if (flds[k].IsPresentable) {
					cc.Add(new SOSColumn(flds[k]));
				} 
			}
			cc.Name = colName;
			return cc;
		}

		/// <summary>
		/// Create the default (idicating Futures) OSColumnSet.
		/// </summary>
		/// <returns>A new default OSColumnCollection.</returns>
		public static OSColumnCollection CreateDefaultCollection() {
			// Order here is the column order of the default grid.
			RecordField[] flds = {
									 StandardRecordFields.SYMBOL,
									 OSFields.Qty,
									 OSFields.Price,
									 OSFields.U,
									 OSFields.Value,
									 OSFields.SinglePL,
									 BlackScholesRecordFields.ImpVol,
									 BlackScholesRecordFields.Delta,
									 BlackScholesRecordFields.Gamma,
									 BlackScholesRecordFields.Theta,
									 BlackScholesRecordFields.Vega,
									 OSFields.DTE_OS
								 };
			return createColumnCollection(flds, "Default Columns");
		}

		/// <summary>
		/// Create a clone of the old default column set which we used to have in Avalanche 1.0. 
		/// This is necessary to support backward compatiability.
		/// </summary>
		/// <returns>A new instance of the legacy OSColumnCollection.</returns>
		public static OSColumnCollection CreateLegacyCollection() {
			// This order differs from the default set and must stay as is for saved legacy layouts
			// to match.
			RecordField[] flds = {
									 StandardRecordFields.SYMBOL,
									 OSFields.PC,
									 StandardRecordFields.STRIKE,
									 OSFields.Qty,
									 OSFields.U,
									 OSFields.Price,
									 OSFields.Value,
									 BlackScholesRecordFields.ImpVol,
									 OSFields.SinglePL,
									 OSFields.DTE_OS,
									 BlackScholesRecordFields.Delta,
									 BlackScholesRecordFields.Gamma,
									 BlackScholesRecordFields.Theta,
									 BlackScholesRecordFields.Vega
								 };
			return createColumnCollection(flds, "Legacy Columns");
		}

		/// <summary>
		/// Create a collection with the minimal columns to be used as top level summary.
		/// </summary>
		/// <returns></returns>
		public static OSColumnCollection CreateSummaryCollection() {
			RecordField[] flds = {
									 StandardRecordFields.SYMBOL,
									 OSFields.USD_Price,
									 OSFields.USD_Value,
									 OSFields.USD_SinglePL,
									 BlackScholesRecordFields.Delta,
									 BlackScholesRecordFields.Gamma,
									 OSFields.USD_Theta,
									 OSFields.USD_Vega
								 };
			return createColumnCollection(flds, "Summary Columns");
		}
		
		/// <summary>
		/// Create the maximal column set containing all known fields.
		/// </summary>
		/// <returns>New OSColumnCollection.</returns>
		public static OSColumnCollection CreateFullCollection() {
			ArrayList arl = new ArrayList();
			// Analytics fields come first, then OS fields, giving the column order of the full
			// set.
			arl.AddRange(RecordAnalyticsManager.Instance.GetFields());
			arl.AddRange(OSFields.All.AsArray);
			// The removal list is empty, so nothing is removed now; ArrayList.Remove drops only
			// the first equal entry.
			RecordField[] toRemove = CreateCollectionForRemoval();
			if (toRemove != null) {
				foreach (RecordField fld in toRemove) {
					arl.Remove(fld);
				}
			}
			return createColumnCollection((RecordField[])arl.ToArray(typeof(RecordField)), "Full Column Set");
		}
		
		/// <summary>
		/// Create the maximal column set containing all known presentable fields.
		/// </summary>
		/// <returns>New OSColumnCollection.</returns>
		public static OSColumnCollection CreateFullPresentableCollection() {
			ArrayList arl = new ArrayList();
			arl.AddRange(RecordAnalyticsManager.Instance.GetFields());
			arl.AddRange(OSFields.All.AsArray);
			RecordField[] toRemove = CreateCollectionForRemoval();
			if (toRemove != null) {
				foreach (RecordField fld in toRemove) {
					arl.Remove(fld);
				}
			}
			return createPresentableColumnCollection((RecordField[])arl.ToArray(typeof(RecordField)), "Full Presentable Column Set");
		}

		/// <summary>
		/// Create a collection of fields that should not appear in 
		/// the full presentable collection.
		/// </summary>
		/// <returns>Collection of fields that should not be included.</returns>
		public static RecordField[] CreateCollectionForRemoval() {
			RecordField[] flds = { };
			return flds;
		}

		/// <summary>
		/// Create a column set which cannot be changed by the user.
		/// </summary>
		/// <returns></returns>
		public static OSColumnCollection CreateFixedCollection() {
			RecordField[] flds = {
									 StandardRecordFields.SYMBOL,
								 };
			return createColumnCollection(flds, "Fixed Column Set");
		}

	}
}
