/*
 * Builds, from a ThemeRecord, the cell kit pairs a flash quotes grid draws with, and chooses per
 * row between a Default and an Alternate variant of each. Init creates the base, total and header
 * kits from the theme, clones the base pair into direction kits that carry the theme's direction
 * colours, and clones those into flash kits with their normal fore and back brushes swapped. The
 * per-cell getters take a row index and go through GetSingleFrom, which asks useAltCellKit whether
 * that row lies in an alternate band, optionally measured from a restart row given by a delegate.
 * Dispose runs Deinit, which disposes the base, direction and flash kits while a theme is set.
 */
using System;

using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Summary description for ThemeKitCollection.
	/// </summary>
	public class ThemeKitCollection : IDisposable
	{
		//////////////////////
		////// Nested Class SDoubleKitPair

		private struct SDoubleKitPair
		{
			/// <summary>
			/// Used on rows outside an alternate band, and on every row when banding is off.
			/// </summary>
			public CellKitPair Default;
			/// <summary>
			/// Used on rows for which useAltCellKit returns true, and by GetEmpty on every row when
			/// AltCount is negative.
			/// </summary>
			public CellKitPair Alternate;
		}

		/// <summary>
		/// Returns the row index where the current alternation block starts, so banding can restart
		/// within a group of rows.
		/// </summary>
		public delegate int CellKitAlternationRestartDelegate(int forIndex);

		/// <summary>
		/// The theme's AltCount sets the number of rows per band. Zero or less turns banding off. A
		/// negative value also makes GetEmpty always use the Alternate kit.
		/// </summary>
		private int myAltCount = 0;

		/// <summary>
		/// Built straight from the theme; each direction and expression pair starts as a clone of
		/// these two kits.
		/// </summary>
		private SDoubleKitPair myDefault;
		/// <summary>
		/// Total and header are single kits, so those rows keep one look whatever their index.
		/// </summary>
		private CellKitPair myTotal;
		private CellKitPair myHeader;

		/// <summary>
		/// Direction pairs differ from the base pair only in ForeColor, taken from the theme's
		/// Direction; the undefined pair keeps the base ForeColor.
		/// </summary>
		private SDoubleKitPair myInstrumentDirUndefined;
		private SDoubleKitPair myInstrumentDirZero;
		private SDoubleKitPair myInstrumentDirUp;
		private SDoubleKitPair myInstrumentDirDown;

		/// <summary>
		/// Flash pairs clone the matching direction pair and swap its normal brushes, so a flashing
		/// cell shows the direction colour as its background.
		/// </summary>
		private SDoubleKitPair myInstrumentFlashZero;
		private SDoubleKitPair myInstrumentFlashUp;
		private SDoubleKitPair myInstrumentFlashDown;

		/// <summary>
		/// High and low are built like the other direction pairs, from ChangeHigh and ChangeLow.
		/// </summary>
		private SDoubleKitPair myInstrumentDirHigh;
		private SDoubleKitPair myInstrumentDirLow;

		/// <summary>
		/// Flash variants of high and low, built by the same brush swap.
		/// </summary>
		private SDoubleKitPair myInstrumentFlashHigh;
		private SDoubleKitPair myInstrumentFlashLow;

		/// <summary>
		/// Plain clones of the base pair, with no colour changed.
		/// </summary>
		private SDoubleKitPair myExpression;

		/// <summary>
		/// Stays null until Init assigns it, which is how Deinit tells whether any kits exist.
		/// </summary>
		private ThemeRecord myTheme;
		/// <summary>
		/// When null, bands are counted from grid row 0 rather than from a group start.
		/// </summary>
		private CellKitAlternationRestartDelegate myAltRestart = null;
		
		//----
		public ThemeKitCollection(ThemeRecord theme)
		{
			// Without a delegate, banding follows the absolute row index across the whole grid.
			myAltRestart = null;
			Init(theme);
		}

		//----
		public ThemeKitCollection(ThemeRecord theme, CellKitAlternationRestartDelegate altRestart)
		{
			// A null altRestart behaves the same as the single-argument constructor.
			myAltRestart = altRestart;
			Init(theme);
		}

		//----
		public void Dispose()
		{
			Deinit();
		}

		//----
		/* cell specific kit selectors */
		public CellKitPair GetEmpty(int rowIndex)
		{
			// Empty cells ignore the row index when the count is negative.
			if (myAltCount < 0)
				return myDefault.Alternate;

			// With a count of zero or more, empty cells band exactly like default cells.
			return GetDefault(rowIndex);
		}

		//----
		public CellKitPair GetDefault(int rowIndex)
		{
			return GetSingleFrom(myDefault, rowIndex);
		}

		//----
		public CellKitPair GetTotal(int rowIndex)
		{
			// Totals and headers never alternate, so rowIndex is ignored.
			return myTotal;
		}

		//----
		public CellKitPair GetHeader(int rowIndex)
		{
			return myHeader;
		}

		//----
		public CellKitPair GetInstrumentDirUndefined(int rowIndex)
		{
			// Direction kits are cloned from the banded base kits, so a coloured cell keeps its
			// row's band background.
			return GetSingleFrom(myInstrumentDirUndefined, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentDirZero(int rowIndex)
		{
			return GetSingleFrom(myInstrumentDirZero, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentDirUp(int rowIndex)
		{
			return GetSingleFrom(myInstrumentDirUp, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentDirDown(int rowIndex)
		{
			return GetSingleFrom(myInstrumentDirDown, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentFlashZero(int rowIndex)
		{
			// The band is chosen the same way, so a flashing cell on an alternate row uses the
			// alternate row's swapped colours.
			return GetSingleFrom(myInstrumentFlashZero, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentFlashUp(int rowIndex)
		{
			return GetSingleFrom(myInstrumentFlashUp, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentFlashDown(int rowIndex)
		{
			return GetSingleFrom(myInstrumentFlashDown, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentFlashHigh(int rowIndex)
		{
			return GetSingleFrom(myInstrumentFlashHigh, rowIndex);
		}

		//----
		public CellKitPair GetInstrumentFlashLow(int rowIndex)
		{
			return GetSingleFrom(myInstrumentFlashLow, rowIndex);
		}

		//----
		public CellKitPair GetExpression(int rowIndex)
		{
			return GetSingleFrom(myExpression, rowIndex);
		}	

		//----
		private bool useAltCellKit(int rowIndex)
		{
			if (myAltCount <= 0)
				return false;

			// With a delegate, altIndex is the offset inside the current group. For example, if
			// the group of row 13 starts at 10, altIndex is 3; with a count of 2, 3 / 2 = 1, which
			// is odd, so Alternate is used.
			int altIndex = rowIndex;
			// The delegate runs on every kit lookup, so it should be cheap.
			if (myAltRestart != null)
				altIndex -= myAltRestart(rowIndex);

			// Rows alternate in blocks of myAltCount. For example, with a count of 2, rows 0 and 1
			// use Default, 2 and 3 use Alternate, and 4 and 5 use Default again.
			return (altIndex / myAltCount) % 2 == 1;

		}

		//----
		private void Init(ThemeRecord theme)
		{
			// Init disposes any kits from a previous theme before building new ones. On first use
			// myTheme is null, so nothing is disposed.
			Deinit();

			myTheme = theme;

			// Copied once here, so banding uses the count the theme had when this collection was
			// built.
			myAltCount = myTheme.AltCount;

			// ECellType picks which of the theme's styles each new kit takes.
			myDefault.Default = myTheme.CreateCellKitPair(ECellType.Default);
			myDefault.Alternate = myTheme.CreateCellKitPair(ECellType.Alternate);
			myTotal = myTheme.CreateCellKitPair(ECellType.Total);
			myHeader = myTheme.CreateCellKitPair(ECellType.Header);

			// Every derived kit is a clone, so changing its colours never affects the base Default
			// or Alternate kits.
			myInstrumentDirUndefined.Default = myDefault.Default.Clone();
			myInstrumentDirUndefined.Alternate = myDefault.Alternate.Clone();

			myInstrumentDirZero.Default = myDefault.Default.Clone();
			// Only the clone's ForeColor changes; the base kit keeps the theme's colour.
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

			//==

			myInstrumentFlashZero.Default = myInstrumentDirZero.Default.Clone();
			// Both brushes are read from the untouched direction kit, not from the clone; reading
			// the clone after its ForeBrush was set would copy that brush back and lose the swap.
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

			myInstrumentDirHigh.Default = myDefault.Default.Clone();
			myInstrumentDirHigh.Default.ForeColor = myTheme.Direction.ChangeHigh;
			myInstrumentDirHigh.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirHigh.Alternate.ForeColor = myTheme.Direction.ChangeHigh;

			myInstrumentDirLow.Default = myDefault.Default.Clone();
			myInstrumentDirLow.Default.ForeColor = myTheme.Direction.ChangeLow;
			myInstrumentDirLow.Alternate = myDefault.Alternate.Clone();
			myInstrumentDirLow.Alternate.ForeColor = myTheme.Direction.ChangeLow;

			// High and low flash kits follow the same pattern, reading both brushes from their
			// direction kit.
			myInstrumentFlashHigh.Default = myInstrumentDirHigh.Default.Clone();
			myInstrumentFlashHigh.Default.Normal.ForeBrush = myInstrumentDirHigh.Default.Normal.BackBrush;
			myInstrumentFlashHigh.Default.Normal.BackBrush = myInstrumentDirHigh.Default.Normal.ForeBrush;

			myInstrumentFlashHigh.Alternate = myInstrumentDirHigh.Alternate.Clone();
			myInstrumentFlashHigh.Alternate.Normal.ForeBrush = myInstrumentDirHigh.Alternate.Normal.BackBrush;
			myInstrumentFlashHigh.Alternate.Normal.BackBrush = myInstrumentDirHigh.Alternate.Normal.ForeBrush;

			myInstrumentFlashLow.Default = myInstrumentDirLow.Default.Clone();
			myInstrumentFlashLow.Default.Normal.ForeBrush = myInstrumentDirLow.Default.Normal.BackBrush;
			myInstrumentFlashLow.Default.Normal.BackBrush = myInstrumentDirLow.Default.Normal.ForeBrush;

			myInstrumentFlashLow.Alternate = myInstrumentDirLow.Alternate.Clone();
			myInstrumentFlashLow.Alternate.Normal.ForeBrush = myInstrumentDirLow.Alternate.Normal.BackBrush;
			myInstrumentFlashLow.Alternate.Normal.BackBrush = myInstrumentDirLow.Alternate.Normal.ForeBrush;

			// myExpression is built here but not disposed in Deinit, unlike the other kits.
			myExpression.Default = myDefault.Default.Clone();
			myExpression.Alternate = myDefault.Alternate.Clone();
		}

		//----
		private void Deinit()
		{
			// A null theme means Init has never run, so there are no kits to release.
			if (myTheme == null)
				return;

			// Disposal follows Init's groups: base, total and header first, then direction, flash,
			// high and low, and their flash kits.
			myDefault.Default.Dispose();
			myDefault.Alternate.Dispose();
			myTotal.Dispose();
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

			myInstrumentDirHigh.Default.Dispose();
			myInstrumentDirHigh.Alternate.Dispose();
			myInstrumentDirLow.Default.Dispose();
			myInstrumentDirLow.Alternate.Dispose();

			myInstrumentFlashHigh.Default.Dispose();
			myInstrumentFlashHigh.Alternate.Dispose();
			myInstrumentFlashLow.Default.Dispose();
			myInstrumentFlashLow.Alternate.Dispose();
		}

		//----
		private CellKitPair GetSingleFrom(SDoubleKitPair dblKitPair, int rowIndex)
		{
			// When banding is off, useAltCellKit returns false, so every row gets the Default kit.
			if (useAltCellKit(rowIndex))
				return dblKitPair.Alternate;

			return dblKitPair.Default;
		}
	}
}
