/*
 * Static entry points that open SymbolChoiceDlg in single or multi selection and flatten the
 * outcome to a string array, which is empty on cancel or when nothing is picked. The public Choose
 * and ChooseOneWithoutForwards overloads fill in defaults and route to three private helpers that
 * configure, show and dispose the dialog. QuickChoose first shows a quick search dialog, then
 * either calls Choose or runs an instrument search progress dialog. SymbolChoiceDefaults and
 * AutoCompleteDefaults are serializable holders for dialog settings.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.SymbolChoice { 
	/// <summary>
	/// CreateDefault gives the starting values; a default-constructed struct instead has every flag
	/// false and a null AutoSelSymbolTypes.
	/// </summary>
	[Serializable]
	internal struct SymbolChoiceDefaults {
		public bool SearchTypeAutomatic;
		public bool SearchByID;
		public bool ReturnAsForwards;
		public bool HideSessionSymbols;
		public SymbolType[] AutoSelSymbolTypes;

		public static SymbolChoiceDefaults CreateDefault () {
			return new SymbolChoiceDefaults() {
				AutoSelSymbolTypes = new SymbolType[] {new SymbolType(2), new SymbolType(0)},
						  SearchTypeAutomatic = false, SearchByID = true, ReturnAsForwards = true, HideSessionSymbols = true
			};
		}
	}
    
	/// <summary>
	/// Serializable holder for one int search type, which is 0 until set; SymbolsAutoComplete's
	/// menu sets values 0 to 7.
	/// </summary>
	[Serializable]
	internal class AutoCompleteDefaults {
		int mySearchType;

		public AutoCompleteDefaults () {}

		public int SearchType {
			get { return mySearchType; }
			set { mySearchType = value; }
		}
	}
    
	public class SymbolChoice {
		public static string[] Choose (Kit kit, Control parentCtl, Point position, SymbolName initSymbol, bool multiChoice) { 
			return Choose(kit, parentCtl, position, initSymbol, multiChoice, false);
		}

        /// <summary>
        /// A single choice is wrapped as a one-element array, and an empty string from chooseOne
        /// becomes an empty array, so this path never returns null.
        /// </summary>
        public static string[] Choose (Kit kit, Control parentCtl, Point position, SymbolName initSymbol, bool multiChoice, bool showNumPrevPricesCombo) {
			if (multiChoice) {
				return chooseMulti(parentCtl, initSymbol.Decoded, kit, showNumPrevPricesCombo, false, false);
			} else {
                        string symb = chooseOne(parentCtl, initSymbol.Decoded, kit, showNumPrevPricesCombo, false, false);
			    if (symb.Length > 0) return new string[] { symb };
			    return new string[0];
			}
		}

		public static string[] Choose (Kit kit, Control parentCtl, Point position, SymbolName initSymbol, bool multiChoice, bool showNumPrevPricesCombo, bool showContinuationPage, bool showExpiredSymbols) {
			if (multiChoice) {
				return chooseMulti(parentCtl, initSymbol.Decoded, kit, showNumPrevPricesCombo, showContinuationPage, showExpiredSymbols);
			} else {
			    string symb = chooseOne(parentCtl, initSymbol.Decoded, kit, showNumPrevPricesCombo, showContinuationPage, showExpiredSymbols);
			    if (symb.Length > 0) return new string[] { symb };
			    return new string[0];
			}
		}

		/// <summary>
		/// Passing null as the filter leaves the symbol types unrestricted in the dialog.
		/// </summary>
		public static string[] ChooseOneWithoutForwards(Kit kit, Control parentCtl, Point position, SymbolName initSymbol) {
            string symb = chooseOneWithoutForwards(parentCtl, initSymbol.Decoded, kit, null);
            if (symb.Length > 0) return new string[] { symb };
            return new string[0];
        }

        public static string[] ChooseOneWithoutForwards(Kit kit, Control parentCtl, Point position, SymbolName initSymbol, SymbolType filter) {
			string symb = chooseOneWithoutForwards(parentCtl, initSymbol.Decoded, kit, filter);
			if (symb.Length > 0) return new string[] { symb };
			return new string[0];
		}

		/// <summary>
		/// Defaults to multi selection with an empty starting text.
		/// </summary>
		public static string[] QuickChoose(string caption, Kit kit, Control parentCtl) {
			return QuickChoose(caption, kit, parentCtl, true, false);
		}

        public static string[] QuickChoose(string caption, Kit kit, Control parentCtl, bool multiChoice, bool showNumPrevPricesCombo) {
			return QuickChoose(caption, "", kit, parentCtl, multiChoice, showNumPrevPricesCombo);
		}

		/// <summary>
		/// Returns only symbols. Cancel, a kit that is not an InstrumentSearchFacet and a canceled
		/// search all give an empty array; otherwise the search path returns whatever GetResults
		/// gives.
		/// </summary>
		public static string[] QuickChoose(string caption, string initString, Kit kit, Control parentCtl, bool multiChoice, bool showNumPrevPricesCombo) {
			using (QuickSymbolSearchDialog dlg = new QuickSymbolSearchDialog(initString)) {
				dlg.Text = caption;
				if (parentCtl == null) {
					dlg.TopMost = true;
				}
				DialogResult res = dlg.ShowDialog(parentCtl);
				if (res == DialogResult.Cancel) return new string[0];
				// Yes hands the typed text to the full choice dialog; the using block disposes the
				// quick dialog only after that nested dialog closes.
				if (res == DialogResult.Yes) return Choose(kit, parentCtl, new Point(0, 0), new SymbolName(dlg.txtSymbol.Text), multiChoice, showNumPrevPricesCombo);
				InstrumentSearchFacet instFacet;
				try {
					// The cast goes through object so any kit can be tried; a failed cast is
					// treated like a cancel.
					instFacet = (InstrumentSearchFacet)(object)kit;
				} catch (InvalidCastException) {
					return new string[0];
				}

				using (QuickSymbolSearchProgressDialog progressDlg = new QuickSymbolSearchProgressDialog(instFacet, dlg.txtSymbol.Text)) {
					if (parentCtl == null) {
						progressDlg.TopMost = true;
					}
					res = progressDlg.ShowDialog(parentCtl);
					if (res == DialogResult.Cancel) return new string[0];
					return progressDlg.GetResults();
				}
			}
		}
        
        /// <summary>
        /// Shows the dialog in single mode and returns the first entry of GetResult on OK, and an
        /// empty string otherwise. With no owner the dialog is made TopMost.
        /// </summary>
        private static string chooseOne(Control parent, string initString, Kit kit, bool showNumPrevPricesCombo, bool showContinuationPage, bool showExpiredSymbols) {
			string ret;
            SymbolChoiceDlg dlg = new SymbolChoiceDlg(initString, kit, false, showExpiredSymbols);
            dlg.NumPrevPricesVisible = false;
			dlg.ContinuationTabVisible = showContinuationPage;
			if (parent == null) {
				dlg.TopMost = true;
			}
			DialogResult result = dlg.ShowDialog(parent);
			if (result == DialogResult.OK) {
				if (dlg.GetResult() != null && dlg.GetResult().Length > 0) {
					ret = dlg.GetResult()[0]; 
				} else ret = ""; 
			} else ret = ""; 
			// Dispose comes only after the result has been read from the dialog.
			dlg.Dispose();
			return ret;
		}
        
		/// <summary>
		/// Same flow as chooseOne, but expired symbols are off and the continuation tab and
		/// return-as-forwards control are hidden. The filter, possibly null, is applied to both the
		/// main search and the additional searches.
		/// </summary>
		private static string chooseOneWithoutForwards(Control parent, string initString, Kit kit, SymbolType filter) {
			string ret;
			SymbolChoiceDlg dlg = new SymbolChoiceDlg(initString, kit, false, false);
			dlg.NumPrevPricesVisible = false;
			dlg.ContinuationTabVisible = false;
			dlg.ReturnAsForwardsVisible = false;
			dlg.SymbolTypeFilter = filter;
			dlg.ApplySymbolTypeFilterToAdditionalSearches(filter);
			if (parent == null) {
				dlg.TopMost = true;
			} 
			DialogResult result = dlg.ShowDialog(parent);
			if (result == DialogResult.OK) {
				if (dlg.GetResult() != null && dlg.GetResult().Length > 0) {
					ret = dlg.GetResult()[0]; 
				} else ret = ""; 
			} else ret = ""; 
			dlg.Dispose();
			return ret;
		}

        /// <summary>
        /// Multi mode returns the dialog's array as given on OK; a null result or any other dialog
        /// result yields an empty array.
        /// </summary>
        private static string[] chooseMulti(Control parent, string initString, Kit kit, bool showNumPrevPricesCombo, bool showContinuationPage, bool showExpiredSymbols) {
            string[] ret;
            SymbolChoiceDlg dlg = new SymbolChoiceDlg(initString, kit, true, showExpiredSymbols);
            dlg.NumPrevPricesVisible = false;
			dlg.ContinuationTabVisible = showContinuationPage;
			if (parent == null) {
				dlg.TopMost = true;
			}
			DialogResult result = dlg.ShowDialog(parent);
			if (result == DialogResult.OK) {
				if (dlg.GetResult() != null) {
					ret = dlg.GetResult();
				} else ret = new string[0];
			} else ret = new string[0];
			dlg.Dispose();
			return ret;
		}
        
	}
	// end of class SymbolChoice
}
