/*
 * Builds one theme's cell drawing kit pairs up front and hands them out by cell state and row
 * index. The constructors run Init, which reads the ThemeRecord once and clones every state kit
 * from the plain default and alternate kits. Each getter then picks the default or alternate
 * variant through useAltCellKit, which can shift the row index by an optional restart delegate.
 * Dispose runs Deinit to free the kits. Getters return the stored pairs themselves, so every
 * caller shares them. The direction and expression getters also rewrite the Default variant's back
 * brush on each call.
 */
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// Prebuilt drawing kits for one theme, one per cell state with a default and an alternate row
    /// variant. Owns all kits and disposes them.
    /// </summary>
    public class ThemeKitCollection : System.IDisposable
    {
        /// <summary>
        /// Value-type holder for the default-row and alternate-row variants of one cell state; Init
        /// writes its two fields directly through the containing field.
        /// </summary>
        private struct SDoubleKitPair
        {
            public DalleZo.Avalanche.DrawingResourceKit.CellKitPair Default;
            public DalleZo.Avalanche.DrawingResourceKit.CellKitPair Alternate;
        };
        /// <summary>
        /// Returns an offset subtracted from the row index, so alternation can restart partway down
        /// the grid.
        /// </summary>
        public delegate int CellKitAlternationRestartDelegate(int forIndex);

        /// <summary>
        /// Copied from the theme in Init, which only the constructors call, so it stays fixed for
        /// this collection's lifetime even if the theme's AltCount later changes.
        /// </summary>
        private int myAltCount;
        private SDoubleKitPair myDefault;
        /// <summary>
        /// Title and header have a single pair each; their getters ignore the row index.
        /// </summary>
        private DalleZo.Avalanche.DrawingResourceKit.CellKitPair myTitle;
        private DalleZo.Avalanche.DrawingResourceKit.CellKitPair myHeader;
        private SDoubleKitPair myInstrumentDirUndefined;
        private SDoubleKitPair myInstrumentDirZero;
        private SDoubleKitPair myInstrumentDirUp;
        private SDoubleKitPair myInstrumentDirDown;
        private SDoubleKitPair myInstrumentFlashZero;
        private SDoubleKitPair myInstrumentFlashUp;
        private SDoubleKitPair myInstrumentFlashDown;
        private SDoubleKitPair myInstrumentDirHigh;
        private SDoubleKitPair myInstrumentDirLow;
        private SDoubleKitPair myInstrumentFlashHigh;
        private SDoubleKitPair myInstrumentFlashLow;
        private SDoubleKitPair myExpression;
        /// <summary>
        /// Built from the Default cell type only, so editable cells have no alternate-row variant;
        /// its normal back brush is what editable direction and expression cells borrow.
        /// </summary>
        private DalleZo.Avalanche.DrawingResourceKit.CellKitPair myEditableCellKitPair;
        /// <summary>
        /// Kept after Init: Deinit uses null to mean "not initialised", and the mixing getter reads
        /// UseEditableCellBgColor from it at call time, so later flag changes on the theme take
        /// effect. The collection never disposes the theme.
        /// </summary>
        private ThemeRecord myTheme;
        /// <summary>
        /// Null means alternation counts straight from row 0.
        /// </summary>
        private CellKitAlternationRestartDelegate myAltRestart;

        /// <summary>
        /// Deinit runs first so a second Init frees the previous theme's kits before replacing
        /// them.
        /// </summary>
        private void Init(ThemeRecord theme)
        {
            Deinit();

            myTheme = theme;

            myAltCount = myTheme.AltCount;

            // The Alternate cell type supplies the theme's alternate-row fonts, colours and
            // borders, so alternation differs in more than back colour.
            myDefault.Default = myTheme.CreateCellKitPair(ECellType.Default);
            myDefault.Alternate = myTheme.CreateCellKitPair(ECellType.Alternate);
            myTitle = myTheme.CreateCellKitPair(ECellType.Title);
            myHeader = myTheme.CreateCellKitPair(ECellType.Header);
            myEditableCellKitPair = myTheme.CreateEditableCellKitPair(ECellType.Default);

            // Each state is cloned from the plain kits and only the fore colour is changed, so
            // fonts and backgrounds stay the same across states.
            myInstrumentDirUndefined.Default = myDefault.Default.Clone();
            // The undefined state keeps the plain fore colour; it is the same look as the default
            // kits but held in separate objects.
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

            // Flash kits swap fore and back brushes of the direction kit, drawing the direction
            // colour as the background. Must run after the direction kits are built.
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

            // High and low follow the same pattern as up and down, taking ChangeHigh and ChangeLow
            // from the theme's direction record.
            myInstrumentDirHigh.Default = myDefault.Default.Clone();
            myInstrumentDirHigh.Default.ForeColor = myTheme.Direction.ChangeHigh;
            myInstrumentDirHigh.Alternate = myDefault.Alternate.Clone();
            myInstrumentDirHigh.Alternate.ForeColor = myTheme.Direction.ChangeHigh;

            myInstrumentDirLow.Default = myDefault.Default.Clone();
            myInstrumentDirLow.Default.ForeColor = myTheme.Direction.ChangeLow;
            myInstrumentDirLow.Alternate = myDefault.Alternate.Clone();
            myInstrumentDirLow.Alternate.ForeColor = myTheme.Direction.ChangeLow;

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

            // Expression kits are built here but Deinit never disposes them.
            myExpression.Default = myDefault.Default.Clone();
            myExpression.Alternate = myDefault.Alternate.Clone();
        }

        private void Deinit()
        {
            // A null theme means Init never ran, so there is nothing to free.
            if (myTheme == null) return;

            // Title, header and the editable pair have no alternate variant, so each is disposed
            // once.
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

            myInstrumentDirHigh.Default.Dispose();
            myInstrumentDirHigh.Alternate.Dispose();

            myInstrumentDirLow.Default.Dispose();
            myInstrumentDirLow.Alternate.Dispose();

            myInstrumentFlashHigh.Default.Dispose();
            myInstrumentFlashHigh.Alternate.Dispose();

            myInstrumentFlashLow.Default.Dispose();
            myInstrumentFlashLow.Alternate.Dispose();

            myEditableCellKitPair.Dispose();
        }

        /// <summary>
        /// The pair struct arrives by value; only the choice between its two members depends on the
        /// row.
        /// </summary>
        private DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetSingleFrom(SDoubleKitPair dblKitPair, int rowIndex)
        {
            if (useAltCellKit(rowIndex))
                return dblKitPair.Alternate;
            return dblKitPair.Default;
        }

        /// <summary>
        /// Alternation switches every myAltCount rows. Example: myAltCount 2, rows 0-1 default, 2-3
        /// alternate, 4-5 default. Zero or below turns alternation off.
        /// </summary>
        private bool useAltCellKit(int rowIndex)
        {
            // Also keeps the division below from ever dividing by zero.
            if (myAltCount <= 0) return false;
            int indent = rowIndex;
            if (myAltRestart != null)
                indent -= myAltRestart(rowIndex);
            // A negative indent, when the restart offset exceeds the row index, never yields 1,
            // because C# division truncates toward zero and % keeps the sign: for myAltCount 2, -3
            // / 2 = -1 and -1 % 2 = -1. Such rows always get the default kit.
            return ((indent / myAltCount) % 2) == 1;
        }

        public ThemeKitCollection(ThemeRecord theme)
        {
            myAltRestart = null;
            Init(theme);
        }
        public ThemeKitCollection(ThemeRecord theme, CellKitAlternationRestartDelegate altRestart)
        {
            // The delegate is called on every alternation check, once per requested row, so it
            // should be cheap.
            myAltRestart = altRestart;
            Init(theme);
        }

        public void Dispose()
        {
            // Frees the kits only; the theme passed to the constructor stays with the caller.
            Deinit();
        }

        /// <summary>
        /// A negative myAltCount makes empty cells always use the alternate kit, even though
        /// regular rows then never alternate.
        /// </summary>
        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetEmpty(int rowIndex)
        {
            if (myAltCount < 0) return myDefault.Alternate;
            // With myAltCount 0 this reaches GetDefault, where alternation is off, so every empty
            // row gets the default kit.
            return GetDefault(rowIndex);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetDefault(int rowIndex)
        {
            return GetSingleFrom(myDefault, rowIndex);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetTitle(int rowIndex)
        {
            // Same pair for every row; rowIndex is accepted but unused.
            return myTitle;
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetHeader(int rowIndex)
        {
            return myHeader;
        }        

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetEditableCellKitPair()
        {
            // Returns the stored pair, not a copy; the collection still disposes it in Deinit.
            return myEditableCellKitPair;
        }

        /// <summary>
        /// Changes the shared Default kit's back brush in place on every call, so the last call
        /// decides what that kit draws; editable cells always get the Default variant, never the
        /// alternate one.
        /// </summary>
        private DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetMixedWithEditableCellKitPair(SDoubleKitPair cellKitPair, int rowIndex, bool editableCell)
        {
            // Both inputs are read at call time: the caller's flag and the theme's current
            // UseEditableCellBgColor.
            if (editableCell && myTheme.UseEditableCellBgColor)
            {
                // Uses the editable kit's normal-state brush; only Normal is changed, so the
                // selected look stays the state kit's own.
                cellKitPair.Default.Normal.BackBrush = myEditableCellKitPair.Normal.BackBrush;
                return cellKitPair.Default;
            }
            // Restores the plain default back brush on the Default variant only; the Alternate
            // variant's back brush is never rewritten and keeps the value it was cloned with.
            cellKitPair.Default.Normal.BackBrush = myDefault.Default.Normal.BackBrush;
            return GetSingleFrom(cellKitPair, rowIndex);

        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentDirUndefined(int rowIndex, bool editableCell)
        {
            // Undefined, zero, up and down, plus expression, go through the editable mixing; high
            // and low direction kits have no getter that hands them out, only their flash forms
            // do.
            return GetMixedWithEditableCellKitPair(myInstrumentDirUndefined, rowIndex, editableCell);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentDirZero(int rowIndex, bool editableCell)
        {
            return GetMixedWithEditableCellKitPair(myInstrumentDirZero, rowIndex, editableCell);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentDirUp(int rowIndex, bool editableCell)
        {
            return GetMixedWithEditableCellKitPair(myInstrumentDirUp, rowIndex, editableCell);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentDirDown(int rowIndex, bool editableCell)
        {
            return GetMixedWithEditableCellKitPair(myInstrumentDirDown, rowIndex, editableCell);
        }

        /// <summary>
        /// Flash kits ignore editableCell and keep their swapped colours.
        /// </summary>
        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentFlashZero(int rowIndex, bool editableCell)
        {

            // The flash zero pair's brushes were swapped in Init, so the direction colour fills
            // the cell background.
            return GetSingleFrom(myInstrumentFlashZero, rowIndex);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentFlashUp(int rowIndex, bool editableCell)
        {

            return GetSingleFrom(myInstrumentFlashUp, rowIndex);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentFlashDown(int rowIndex, bool editableCell)
        {

            return GetSingleFrom(myInstrumentFlashDown, rowIndex);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentFlashHigh(int rowIndex, bool editableCell)
        {

            return GetSingleFrom(myInstrumentFlashHigh, rowIndex);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetInstrumentFlashLow(int rowIndex, bool editableCell)
        {

            return GetSingleFrom(myInstrumentFlashLow, rowIndex);
        }

        public DalleZo.Avalanche.DrawingResourceKit.CellKitPair GetExpression(int rowIndex, bool editableCell)
        {
            // Expression kits are plain default clones with no colour change, so expression cells
            // differ from default cells only when the editable background applies.
            return GetMixedWithEditableCellKitPair(myExpression, rowIndex, editableCell);
        }
    }
}
