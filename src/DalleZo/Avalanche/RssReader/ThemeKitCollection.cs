/*
 * Builds the cell drawing kits for a grid's row types from one theme record and returns the right
 * kit for each row. Each row type except title and header has a default and an alternate kit.
 * useAltCellKit chooses between them from the row index, the theme's AltCount and an optional
 * restart delegate that shifts the index. Direction kits recolor the text by the sign of a net
 * change, and flash kits swap the normal fore and back brushes of those. Kits are created in Init
 * and disposed in Deinit, which Init calls first and Dispose calls at the end.
 */
using System;

using DalleZo.Avalanche.DrawingResourceKit;
using ThemeRecord = DalleZo.Avalanche.SpreadMatrix.ThemeRecord;

namespace DalleZo.Avalanche.RssReader {
	public class ThemeKitCollection : IDisposable {

		/// <summary>
		/// Returns, for a row index, an offset subtracted before banding, so the alternation
		/// pattern can start over partway down the grid.
		/// </summary>
		public delegate int CellKitAlternationRestartDelegate(int forIndex);

		/// <summary>
		/// Rows per band; zero turns alternation off, and a negative value also makes empty rows
		/// use the alternate kit.
		/// </summary>
		private int myAltCount;

		private SDoubleKitPair myDefault;
		private CellKitPair myTitle;
		private CellKitPair myHeader;

		private SDoubleKitPair myInstrumentDirUndefined;
		private SDoubleKitPair myInstrumentDirZero;
		private SDoubleKitPair myInstrumentDirUp;
		private SDoubleKitPair myInstrumentDirDown;

		private SDoubleKitPair myInstrumentFlashZero;
		private SDoubleKitPair myInstrumentFlashUp;
		private SDoubleKitPair myInstrumentFlashDown;

		private SDoubleKitPair myExpression;

		private ThemeRecord myTheme;
		private CellKitAlternationRestartDelegate myAltRestart;

		/// <summary>
		/// The default and alternate kit of one row type.
		/// </summary>
		private struct SDoubleKitPair {
			public CellKitPair Default;
			public CellKitPair Alternate;
		};

		public ThemeKitCollection(ThemeRecord theme) {
			myAltRestart = null;
			Init(theme);
		}

		public ThemeKitCollection(ThemeRecord theme, CellKitAlternationRestartDelegate altRestart) {
			myAltRestart = altRestart;
			Init(theme);
		}

		public void Dispose() {
			Deinit();
		}

		/// <summary>
		/// A negative AltCount gives empty rows the alternate kit outright. Otherwise they follow
		/// the default banding, which means the default kit when AltCount is 0.
		/// </summary>
		public CellKitPair GetEmpty(int rowIndex) {
			return myAltCount < 0 ? myDefault.Alternate : GetDefault(rowIndex);
		}

		public CellKitPair GetDefault(int rowIndex) {
			return GetSingleFrom(myDefault, rowIndex);
		}

		/// <summary>
		/// Title and header ignore the row index and never alternate.
		/// </summary>
		public CellKitPair GetTitle(int rowIndex) {
			return myTitle;
		}

		public CellKitPair GetHeader(int rowIndex) {
			return myHeader;
		}


		public CellKitPair GetInstrumentDirUndefined(int rowIndex) {
			return GetSingleFrom(myInstrumentDirUndefined, rowIndex);
		}

		public CellKitPair GetInstrumentDirZero(int rowIndex) {
			return GetSingleFrom(myInstrumentDirZero, rowIndex);
		}

		public CellKitPair GetInstrumentDirUp(int rowIndex) {
			return GetSingleFrom(myInstrumentDirUp, rowIndex);
		}

		public CellKitPair GetInstrumentDirDown(int rowIndex) {
			return GetSingleFrom(myInstrumentDirDown, rowIndex);
		}

		/// <summary>
		/// The sign of netChange picks the kit: NaN gives undefined, 1.5 gives up, -0.2 gives down,
		/// and 0 or -0.0 gives zero, since -0.0 is neither above nor below 0.
		/// </summary>
		public CellKitPair GetInstrumentDir(int rowIndex, double netChange) {
			if(double.IsNaN(netChange)) {
				return GetInstrumentDirUndefined(rowIndex);
			}
			if(netChange > 0) {
				return GetInstrumentDirUp(rowIndex);
			}
			if(netChange < 0) {
				return GetInstrumentDirDown(rowIndex);
			}
			return GetInstrumentDirZero(rowIndex);
		}


		public CellKitPair GetInstrumentFlashZero(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashZero, rowIndex);
		}

		public CellKitPair GetInstrumentFlashUp(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashUp, rowIndex);
		}

		public CellKitPair GetInstrumentFlashDown(int rowIndex) {
			return GetSingleFrom(myInstrumentFlashDown, rowIndex);
		}


		/// <summary>
		/// Only the sign counts: 0 gives the zero flash, any negative gives down and any positive
		/// gives up.
		/// </summary>
		public CellKitPair GetInstrumentFlash(int rowIndex, int flashDirection) {
			if(flashDirection == 0) {
				return GetInstrumentFlashZero(rowIndex);
			}
			if(flashDirection < 0) {
				return GetInstrumentFlashDown(rowIndex);
			}
			return GetInstrumentFlashUp(rowIndex);
		}

		public CellKitPair GetExpression(int rowIndex) {
			return GetSingleFrom(myExpression, rowIndex);
		}

		/// <summary>
		/// Rows form bands of myAltCount, and odd bands use the alternate kit. With AltCount 2,
		/// rows 0-1 are default, 2-3 alternate and 4-5 default. A restart returning 10 for row 13
		/// gives 3, which is band 1, so alternate. A negative shifted index leaves a remainder of 0
		/// or -1, never 1, so such rows stay default.
		/// </summary>
		private bool useAltCellKit(int rowIndex) {
			if(myAltCount <= 0) {
				return false;
			}
			int stdOf = rowIndex;
			if(myAltRestart != null) {
				stdOf -= myAltRestart(rowIndex);
			}
			return ( ( ( stdOf/myAltCount ) % 2 ) == 1 );
		}

		private void Init(ThemeRecord theme) {
			// Releases the kits of an earlier theme before they are replaced; on first use myTheme
			// is null and nothing is freed.
			Deinit();

			myTheme = theme;

			myAltCount = myTheme.AltCount;

			myDefault.Default = myTheme.CreateCellKitPair(ECellType.Default);
			myDefault.Alternate = myTheme.CreateCellKitPair(ECellType.Alternate);

			myTitle = myTheme.CreateCellKitPair(ECellType.Title);
			myHeader = myTheme.CreateCellKitPair(ECellType.Header);

			// Each variant is a Clone, so it can be recolored and disposed on its own without
			// touching the base kits.
			myInstrumentDirUndefined.Default = myDefault.Default.Clone();
			myInstrumentDirUndefined.Alternate = myDefault.Alternate.Clone();

			myInstrumentDirZero.Default = myDefault.Default.Clone();
			// Zero-change rows keep the default background and take the theme's ChangeZero text
			// color.
			myInstrumentDirZero.Default.ForeColor = myTheme.Direction.ChangeZero;
			myInstrumentDirZero.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirZero.Alternate.ForeColor = myTheme.Direction.ChangeZero;

			myInstrumentDirUp.Default = myDefault.Default.Clone();
			myInstrumentDirUp.Default.ForeColor = myTheme.Direction.ChangeUp;
			myInstrumentDirUp.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirUp.Alternate.ForeColor = myTheme.Direction.ChangeUp;

			myInstrumentDirDown.Default = myDefault.Default.Clone();
			myInstrumentDirDown.Default.ForeColor = myTheme.Direction.ChangeDown;
			myInstrumentDirDown.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirDown.Alternate.ForeColor = myTheme.Direction.ChangeDown;

			// Flash kits start from the direction kits and swap the normal fore and back brushes.
			// Both brushes are read from the direction kit, so the second assignment does not pick
			// up the first.
			myInstrumentFlashZero.Default = myInstrumentDirZero.Default.Clone();
			myInstrumentFlashZero.Default.Normal.ForeBrush = myInstrumentDirZero.Default.Normal.BackBrush;
			myInstrumentFlashZero.Default.Normal.BackBrush = myInstrumentDirZero.Default.Normal.ForeBrush;

			myInstrumentFlashZero.Alternate = myInstrumentDirZero.Alternate.Clone();
			myInstrumentFlashZero.Alternate.Normal.ForeBrush = myInstrumentDirZero.Alternate.Normal.BackBrush;
			myInstrumentFlashZero.Alternate.Normal.BackBrush = myInstrumentDirZero.Alternate.Normal.ForeBrush;

			myInstrumentFlashUp.Default = myInstrumentDirUp.Default.Clone();
			myInstrumentFlashUp.Default.Normal.ForeBrush = myInstrumentDirUp.Default.Normal.BackBrush;
			myInstrumentFlashUp.Default.Normal.BackBrush = myInstrumentDirUp.Default.Normal.ForeBrush;

			myInstrumentFlashUp.Alternate = myInstrumentDirUp.Alternate.Clone();
			myInstrumentFlashUp.Alternate.Normal.ForeBrush = myInstrumentDirUp.Alternate.Normal.BackBrush;
			myInstrumentFlashUp.Alternate.Normal.BackBrush = myInstrumentDirUp.Alternate.Normal.ForeBrush;

			myInstrumentFlashDown.Default = myInstrumentDirDown.Default.Clone();
			myInstrumentFlashDown.Default.Normal.ForeBrush = myInstrumentDirDown.Default.Normal.BackBrush;
			myInstrumentFlashDown.Default.Normal.BackBrush = myInstrumentDirDown.Default.Normal.ForeBrush;

			myInstrumentFlashDown.Alternate = myInstrumentDirDown.Alternate.Clone();
			myInstrumentFlashDown.Alternate.Normal.ForeBrush = myInstrumentDirDown.Alternate.Normal.BackBrush;
			myInstrumentFlashDown.Alternate.Normal.BackBrush = myInstrumentDirDown.Alternate.Normal.ForeBrush;

			myExpression.Default = myDefault.Default.Clone();
			myExpression.Alternate = myDefault.Alternate.Clone();
		}

		/// <summary>
		/// Guards the first Init, when no kits exist yet.
		/// </summary>
		private void Deinit() {
			if(myTheme == null) {
				return;
			}

			myDefault.Default.Dispose();
			myDefault.Alternate.Dispose();

			myTitle.Dispose();
			myHeader.Dispose();

			myInstrumentDirUndefined.Default.Dispose();
			myInstrumentDirUndefined.Alternate.Dispose();

			myInstrumentDirZero.Default.Dispose();
			myInstrumentDirZero.Alternate.Dispose();

			myInstrumentDirUp.Default.Dispose();
			myInstrumentDirUp.Alternate.Dispose();

			myInstrumentDirDown.Default.Dispose();
			myInstrumentDirDown.Alternate.Dispose();

			myInstrumentFlashZero.Default.Dispose();
			myInstrumentFlashZero.Alternate.Dispose();

			myInstrumentFlashUp.Default.Dispose();
			myInstrumentFlashUp.Alternate.Dispose();

			myInstrumentFlashDown.Default.Dispose();
			myInstrumentFlashDown.Alternate.Dispose();
		}

		/// <summary>
		/// Returns the alternate or default member, as useAltCellKit decides for this row.
		/// </summary>
		private CellKitPair GetSingleFrom(SDoubleKitPair dblKitPair, int rowIndex) {
			return useAltCellKit(rowIndex) ? dblKitPair.Alternate : dblKitPair.Default;
		}
	}
}
