/*
 * Builds the drawing kits a spread matrix uses for each cell role from one ThemeRecord, and hands
 * them out per row. Init creates default, alternate, title and header kits from the theme. It then
 * derives direction kits (the default kits recoloured with the theme's zero, up and down colours)
 * and flash kits (direction kits with foreground and background brushes swapped). Most getters
 * choose between a Default and an Alternate kit through useAltCellKit, which bands rows in runs of
 * the theme's AltCount, optionally counted from a group start given by the restart delegate.
 * Dispose releases the kits through Deinit.
 */
using System;
using DRK = DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.SpreadMatrix
{
	public class ThemeKitCollection : IDisposable
	{
		/// <summary>
		/// Given a row index, returns an offset that useAltCellKit subtracts from that index, so
		/// banding restarts there.
		/// </summary>
		public delegate int CellKitAlternationRestartDelegate(int forIndex);

		/// <summary>
		/// Holds one cell role's kit for normal rows and its kit for alternate rows.
		/// </summary>
		struct SDoubleKitPair
		{
			public DRK.CellKitPair Default;
			public DRK.CellKitPair Alternate;
		}
		/// <summary>
		/// Length of each band of rows, copied from the theme; zero or less turns banding off, and
		/// a negative value also makes GetEmpty use the alternate kit.
		/// </summary>
		int myAltCount;

		SDoubleKitPair myDefault;
		DRK.CellKitPair myTitle;
		DRK.CellKitPair myHeader;

		SDoubleKitPair myInstrumentDirUndefined;
		SDoubleKitPair myInstrumentDirZero;
		SDoubleKitPair myInstrumentDirUp;
		SDoubleKitPair myInstrumentDirDown;

		SDoubleKitPair myInstrumentFlashZero;
		SDoubleKitPair myInstrumentFlashUp;
		SDoubleKitPair myInstrumentFlashDown;

		SDoubleKitPair myExpression;

		ThemeRecord myTheme;

		CellKitAlternationRestartDelegate myAltRestart;

		// constructors
		public ThemeKitCollection(ThemeRecord theme)
		{
			myAltRestart = null;
			Init(theme);
		}
		public ThemeKitCollection(ThemeRecord theme, CellKitAlternationRestartDelegate altRestart)
		{
			myAltRestart = altRestart;
			Init(theme);
		}
		public void Dispose()
		{
			Deinit();
		}
		/// <summary>
		/// When AltCount is negative, empty cells use the alternate kit on every row; otherwise
		/// they band like default cells.
		/// </summary>
		public DRK.CellKitPair GetEmpty(int rowIndex)
		{
			if (myAltCount < 0)
				return myDefault.Alternate;
			return GetDefault(rowIndex);
		}
		public DRK.CellKitPair GetDefault(int rowIndex)
		{
			return GetSingleFrom(myDefault, rowIndex);
		}
		/// <summary>
		/// Title and header have a single kit each, so the row index is ignored here and in
		/// GetHeader.
		/// </summary>
		public DRK.CellKitPair GetTitle(int rowIndex)
		{
			return myTitle;
		}
		public DRK.CellKitPair GetHeader(int rowIndex)
		{
			return myHeader;
		}
		public DRK.CellKitPair GetInstrumentDirUndefined(int rowIndex)
		{
			return GetSingleFrom(myInstrumentDirUndefined, rowIndex);
		}
		public DRK.CellKitPair GetInstrumentDirZero(int rowIndex)
		{
			return GetSingleFrom(myInstrumentDirZero, rowIndex);
		}
		public DRK.CellKitPair GetInstrumentDirUp(int rowIndex)
		{
			return GetSingleFrom(myInstrumentDirUp, rowIndex);
		}
		public DRK.CellKitPair GetInstrumentDirDown(int rowIndex)
		{
			return GetSingleFrom(myInstrumentDirDown, rowIndex);
		}
		/// <summary>
		/// NaN is tested first because every comparison with NaN is false, so it would otherwise
		/// fall through to the zero kit.
		/// </summary>
		public DRK.CellKitPair GetInstrumentDir(int rowIndex, double netChange)
		{
			if (Double.IsNaN(netChange))
				return GetInstrumentDirUndefined(rowIndex);
			if (netChange > 0)
				return GetInstrumentDirUp(rowIndex);
			if (netChange < 0)
				return GetInstrumentDirDown(rowIndex);
			return GetInstrumentDirZero(rowIndex);
		}
		public DRK.CellKitPair GetInstrumentFlashZero(int rowIndex)
		{
			return GetSingleFrom(myInstrumentFlashZero, rowIndex);
		}
		public DRK.CellKitPair GetInstrumentFlashUp(int rowIndex)
		{
			return GetSingleFrom(myInstrumentFlashUp, rowIndex);
		}
		public DRK.CellKitPair GetInstrumentFlashDown(int rowIndex)
		{
			return GetSingleFrom(myInstrumentFlashDown, rowIndex);
		}
		/// <summary>
		/// Only the sign matters: any negative value gives the down kit, any positive one the up
		/// kit.
		/// </summary>
		public DRK.CellKitPair GetInstrumentFlash(int rowIndex, int flashDirection)
		{
			if (flashDirection == 0)
				return GetInstrumentFlashZero(rowIndex);
			if (flashDirection < 0)
				return GetInstrumentFlashDown(rowIndex);
			return GetInstrumentFlashUp(rowIndex);
		}
		public DRK.CellKitPair GetExpression(int rowIndex)
		{
			return GetSingleFrom(myExpression, rowIndex);
		}

		private bool useAltCellKit(int rowIndex)
		{
			if (myAltCount <= 0)
				return false;
			int useIndex = rowIndex;
			if (myAltRestart != null)
				useIndex -= myAltRestart(rowIndex);	// extracts first row of group containing rowIndex from rowIndex
			// With AltCount 2 and no restart delegate, rows 0 and 1 get Default, 2 and 3
			// Alternate, 4 and 5 Default; row 5 gives 5/2 = 2, even, so Default. If the delegate
			// returns 3 for row 5, useIndex is 2, 2/2 = 1, odd, so Alternate.
			return (useIndex / myAltCount) % 2 == 1;
		}

		private void Init(ThemeRecord theme)
		{
			// Releases kits from an earlier Init before the fields are overwritten; on the first
			// call Deinit returns at once because no theme is set yet.
			Deinit();
			myTheme = theme;
			myAltCount = myTheme.AltCount;

			myDefault.Default = myTheme.CreateCellKitPair(ECellType.Default);
			myDefault.Alternate = myTheme.CreateCellKitPair(ECellType.Alternate);
			myTitle = myTheme.CreateCellKitPair(ECellType.Title);
			myHeader = myTheme.CreateCellKitPair(ECellType.Header);

			// Every derived kit is cloned from a base kit before recolouring, so the default and
			// alternate kits keep the theme's own colours.
			myInstrumentDirUndefined.Default = myDefault.Default.Clone();
			myInstrumentDirUndefined.Alternate = myDefault.Alternate.Clone();

			myInstrumentDirZero.Default = myDefault.Default.Clone();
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

			// Flash kits start from the matching direction kit and swap its Normal foreground and
			// background brushes, drawing the cell in inverted colours.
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

			// Expression kits are plain clones of the default and alternate kits, with no
			// recolouring.
			myExpression.Default = myDefault.Default.Clone();
			myExpression.Alternate = myDefault.Alternate.Clone();
		}
		/// <summary>
		/// Does nothing until a theme has been set, since the kit fields are filled only by Init.
		/// </summary>
		private void Deinit()
		{
			if (myTheme == null)
				return;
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
		/// Returns the Alternate kit for rows that useAltCellKit puts in an odd band, and the
		/// Default kit otherwise.
		/// </summary>
		private DRK.CellKitPair GetSingleFrom(SDoubleKitPair dblKitPair, int rowIndex)
		{
            if (useAltCellKit(rowIndex))
            {
                return dblKitPair.Alternate;
            }
            return dblKitPair.Default;
		}
	}
}
