/*
 * Runs a two-stage symbol pick and reports it as an SResult rather than a bare array. The quick
 * search dialog's result picks the route. Yes opens the full SymbolChoice dialog on the typed
 * text. Any other result except Cancel runs a progress dialog search with the kit used as an
 * InstrumentSearchFacet.
 */
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SymbolChoice;


namespace DalleZo.Avalanche.SymbolChoice {
	public class QuickSymbolChoice {
		[System.Serializable]
		public struct SResult {
			public bool IsCanceled, IsSearchByRoot;
			public string Root;
			public string[] Symbols;
			public SearchedInstrument[] Instruments;
		}

		public static SResult QuickChoose(string caption, string initString, Kit kit, Control parentCtl) {
			// The result starts out canceled with no symbols, so each early return reports a
			// cancel.
			SResult res = new SResult();
			res.IsCanceled = true;
			res.IsSearchByRoot = false;
			res.Root = initString;
			res.Symbols = new string[0];
			res.Instruments = null;
			QuickSymbolSearchDialog dlg = new QuickSymbolSearchDialog(initString);
			dlg.Text = caption;
			if (parentCtl == null) {
				dlg.TopMost = true;
			}
			DialogResult diaRes = dlg.ShowDialog(parentCtl);
			// Root takes the typed text even when the dialog is then canceled, so a caller can
			// reuse it.
			res.Root = dlg.txtSymbol.Text;
			dlg.Dispose();
			if (diaRes == DialogResult.Cancel) return res;
			if (diaRes == DialogResult.Yes) {
				string[] symbols = SymbolChoice.Choose(kit, parentCtl, new Point(0, 0), new SymbolName(res.Root), true);
				if (symbols != null && symbols.Length > 0) {
					res.Symbols = symbols;
					res.IsCanceled = false;
					return res;
				}
				return res;
			}

			// IsSearchByRoot is set before the cast, so a kit that is not an InstrumentSearchFacet
			// comes back canceled but flagged as a root search.
			res.IsSearchByRoot = true;
			InstrumentSearchFacet instFacet;
			try {
				instFacet = (InstrumentSearchFacet)(object)kit;
			} catch (System.InvalidCastException) {
				return res;
			}

			QuickSymbolSearchProgressDialog progressDlg = new QuickSymbolSearchProgressDialog(instFacet, res.Root);
			try {
				if (parentCtl == null) {
					progressDlg.TopMost = true;
				}
				diaRes = progressDlg.ShowDialog(parentCtl);
				if (diaRes == DialogResult.Cancel) return res;
				string[] symbols = progressDlg.GetResults();
				if (symbols == null || symbols.Length == 0) {return res;}
				// Instruments is filled only on this path; the Yes path leaves it null.
				res.IsCanceled = false;
				res.Symbols = symbols;
				res.Instruments = progressDlg.GetInstruments();
				return res;
			} finally {
				if (progressDlg != null) progressDlg.Dispose();
			}
		}
	}
}
