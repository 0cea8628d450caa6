/*
 * Feeds a grid control with a two-dimensional value matrix from an SMValueMatrix: grid column 0
 * shows row labels and each further grid column maps to matrix column index minus one, while each
 * value cell is split into stacked field lines defined by an SMCellDef. The matrix raises status
 * and value events; status changes rebuild all columns and rows, and value changes repaint single
 * cells that the grid then measures and draws through the cell-source interface members here.
 * Themes come from a shared ThemeRecordCollection, are cloned and pushed into the grid's cell
 * kits, and are serialized to an XML string for undo and persistence. Context menus, clipboard
 * copies and drag data all read the grid selection, and copies expand each selected cell into a
 * block of field positions before writing tab-separated text. The constructor must run initGrid
 * and initThemes before the first Theme assignment, and Dispose hands back the shared instances it
 * obtained.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.RssReader;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

using DalleZo.Windows.Forms.Utility;


#endregion

namespace DalleZo.Avalanche.SpreadMatrix {
/// <summary>
/// Row Header     Bid Ask Last
/// ----------     --------------
/// XXS            XXS XXS XXS
/// XXS            XXS XXS XXW
/// XXS            XXS XXS XXW
/// </summary>
public class SpreadMatrixDataSource : IDisposable,
    IGridCellSource, IGridContextMenuSource, IGridRowHeaderCellSource, IGridCellDnDSource {

    /// <summary>
    /// Pixel offset of the status message box from the grid's top-left corner and also the padding
    /// between its border and its text; with 1 the border starts at (1, 1) and the text at (2, 2).
    /// </summary>
    private const int MSG_DX = 1;

    /// <summary>
    /// Vertical counterpart of MSG_DX, used the same way by getMessageRects.
    /// </summary>
    private const int MSG_DY = 1;

    /// <summary>
    /// Because this is true, the constructor passes false for the calculated flag to the matrix
    /// whatever the startup data says, and the menu item that toggles it is created hidden; the
    /// IsCalculated property still forwards to the matrix.
    /// </summary>
    private static readonly bool DISABLE_CALCULATED = true;

    private static readonly object DUMMY_ROW_EXT_ID = 1;

    private GridControl myGrid;
    /// <summary>
    /// Value matrix supplying row and column counts, header texts, values and formulas; its X index
    /// is the grid row and its Y index is the grid column minus one.
    /// </summary>
    private SMValueMatrix myCalc;
    /// <summary>
    /// Defines the fields each value cell shows and how many sub-rows (NRows) and sub-columns
    /// (NCols) it splits into; drawing, measuring and flat copying all read its current state.
    /// </summary>
    private SMCellDef myCellDef;
    /// <summary>
    /// Shared manager obtained with GetInstance in the constructor and handed back with
    /// ReleaseInstance in Dispose; used to list and look up named field presets.
    /// </summary>
    private SMCellDefManager myCellDefMgr;
    private bool myUseShortHeaders;
    /// <summary>
    /// Widths reapplied whenever columns are rebuilt; null means none are saved and initColWidths
    /// seeds a fresh set.
    /// </summary>
    private int[] myPrevColumnWidths;

    /// <summary>
    /// Order matters here: initGrid makes this object the grid's data source, initThemes fetches
    /// the theme collection whose default the Theme assignment reads, and the Theme setter needs
    /// the grid already set. Columns are built before rows because setGridRows only fits column 0
    /// when columns exist, and widths from the startup data are applied last so they override the
    /// computed ones.
    /// </summary>
    public SpreadMatrixDataSource(Avalanche.KitSupport.Kit kit, GridControl grid, SpreadMatrixStartupData startupData) {
        String root = startupData.Root;
        bool isCalculated = !DISABLE_CALCULATED && startupData.IsCalculated;
        int countLimit = startupData.SizeLimit;
        myUseShortHeaders = startupData.ShortHeaders;

        myCellDefMgr = SMCellDefManager.GetInstance();
        myCellDef = SMCellDef.Create(startupData.FieldNames);
        myPrevColumnWidths = startupData.ColumnWidths;

        myGrid = grid;
        myCalc = new SMValueMatrix(kit, root, isCalculated, countLimit);
        myCalc.EvStatusChanged += new VoidFunction(myCalc_EvStatusChanged);
        myCalc.EvValueChanged += new SMValueEvent(myCalc_EvValueChanged);
        initGrid();
        initThemes();
        Theme = myThemeCollection.DefaultTheme.Clone();
        setGridColumns();
        setGridRows();
        if (myPrevColumnWidths != null) {
            myGrid.Columns.Widths = myPrevColumnWidths;
        }
    }

    /// <summary>
    /// Detaches from themes first, which also disposes the current theme and kit collection, then
    /// cuts the grid link, and unsubscribes from the matrix before disposing it so its handlers are
    /// no longer attached once the grid reference is gone.
    /// </summary>
    public void Dispose() {
        deinitThemes();
        deinitGrid();
        if (myCalc != null) {
            // A freshly created delegate removes the earlier subscription because delegates
            // compare equal by target and method.
            myCalc.EvStatusChanged -= new VoidFunction(myCalc_EvStatusChanged);
            myCalc.EvValueChanged -= new SMValueEvent(myCalc_EvValueChanged);
            myCalc.Dispose();
            myCalc = null;
        }
        if (myCellDefMgr != null) {
            myCellDefMgr = null;
            SMCellDefManager.ReleaseInstance();
        }
    }

    public event VoidFunction ParametersChanged;

    /// <summary>
    /// Tells listeners that a user-visible parameter changed; in this class only the
    /// calculated-spreads menu toggle calls it.
    /// </summary>
    private void fireParametersChanged() {
        if (ParametersChanged != null) {
            ParametersChanged();
        }
    }

    public string Root {
        get { return myCalc.Root; }
        set { myCalc.Root = value; }
    }

    public int CountLimit {
        get { return myCalc.CountLimit; }
        set {
            if (myCalc.CountLimit == value) {
                return;
            }
            // Current widths are captured before the matrix changes its size limit so that a later
            // column rebuild through initColWidths keeps them and only extends them for added
            // columns; an unchanged value returns above and leaves the saved widths untouched.
            myPrevColumnWidths = myGrid.Columns.Widths;
            myCalc.CountLimit = value;
        }
    }

    public bool ShortHeaders {
        get { return myUseShortHeaders; }
        set {
            if (myUseShortHeaders == value) {
                return;
            }
            // Header text is rewritten in place; updateHeaders also clears saved widths so the
            // next column rebuild reseeds them.
            myUseShortHeaders = value;
            updateHeaders();
        }
    }

    public bool IsCalculated {
        get { return myCalc.IsCalculated; }
        set { myCalc.IsCalculated = value; }
    }

    public String[] FieldNames {
        get { return myCellDef.FieldNames; }
        set {
            // A new field list changes how many sub-rows each value cell has, so rows are rebuilt
            // and column 0 is fitted again.
            myCellDef.FieldNames = value;
            setGridRows();
        }
    }

    #region Content access
    /// <summary>
    /// Counts only matrix columns; the label column is added on top of these in setGridColumns, so
    /// the grid holds one more column than this returns.
    /// </summary>
    private int getColumnCount() {
        return myCalc.YCount;
    }

    private int getRowCount() {
        return myCalc.XCount;
    }

    /// <summary>
    /// Lets the link getters return empty text instead of null.
    /// </summary>
    private static string safeString(string s) {
        if (s == null) {
            return string.Empty;
        }
        return s;
    }

    /// <summary>
    /// Missing or empty header text shows as a question mark; getRowHeaderText does the same for
    /// rows.
    /// </summary>
    private string getColumnHeaderText(int colIndex) {
        string ret = myCalc.GetYHeader(colIndex, myUseShortHeaders);
        if (string.IsNullOrEmpty(ret)) {
            ret = "?";
        }
        return ret;
    }

    private string getColumnHeaderRtdLink(int colIndex) {
        return safeString(myCalc.GetYHeaderRTD(colIndex, myUseShortHeaders));
    }

    private string getColumnHeaderDdeLink(int colIndex) {
        return safeString(myCalc.GetYHeaderDDE(colIndex, myUseShortHeaders));
    }

    /// <summary>
    /// Every value column is centered whatever the index.
    /// </summary>
    private EHorAlign getColumnAlignment(int colIndex) {
        return EHorAlign.Center;
    }

    private string getRowHeaderText(int rowIndex) {
        string ret = myCalc.GetXHeader(rowIndex, myUseShortHeaders);
        if (string.IsNullOrEmpty(ret)) {
            return "?";
        }
        return ret;
    }

    private string getRowHeaderRtdLink(int rowIndex) {
        return safeString(myCalc.GetXHeaderRTD(rowIndex, myUseShortHeaders));
    }

    private string getRowHeaderDdeLink(int rowIndex) {
        return safeString(myCalc.GetXHeaderDDE(rowIndex, myUseShortHeaders));
    }

    // Make up last valid value for new columns from range.  Default to standard size if no columns defined yet.
    // Grow columns to accomodate current count if not enough columns available
    private void initColWidths() {
        int colCount = myGrid.Columns.Count;

        // Start off fresh if none available
        if (myPrevColumnWidths == null || myPrevColumnWidths.Length == 0) {
            // Only setGridColumns calls this, after appending columns, so colCount is the new
            // count and column 0 is the label column created with width 150.
            if (colCount > 0) {
                myPrevColumnWidths = new int[] { myGrid.Columns[0].Width };
            } else {
                // Initialize with default sizes
                myPrevColumnWidths = new int[] { myUseShortHeaders ? 100 : 150 };
            }
        }

        // Add size of last available column for new columns
        if (myPrevColumnWidths.Length >= colCount) {
            // Enough saved entries already; entries beyond the column count are kept as they are.
            return;
        }

        // Example: saved widths {150, 80} with five columns become {150, 80, 80, 80, 80}; with
        // nothing saved and columns present, every column starts at column 0's current width.
        int[] newColWidths = new int[myGrid.Columns.Count];
        for (int i = 0; i < myPrevColumnWidths.Length; i++) {
            newColWidths[i] = myPrevColumnWidths[i];
        }
        for (int i = myPrevColumnWidths.Length; i < myGrid.Columns.Count; i++) {
            newColWidths[i] = myPrevColumnWidths[myPrevColumnWidths.Length - 1];
        }
        myPrevColumnWidths = newColWidths;
    }

    private void saveColWidths() {
        // Snapshot taken after auto-size actions so a later rebuild restores those widths.
        myPrevColumnWidths = myGrid.Columns.Widths;
    }

    private void clearColWidths() {
        myPrevColumnWidths = null;
    }

    /// <summary>
    /// Rebuilds every column from the matrix inside a suspended grid structure. Column 0 holds row
    /// labels with Root as its header; when the matrix has no columns no column is created at all,
    /// not even the label column. The widths passed to each header here are replaced by
    /// myPrevColumnWidths at the end.
    /// </summary>
    private void setGridColumns() {
        myGrid.SuspendGridStructure();
        myGrid.DeleteAllColumns();

        int columnCount = getColumnCount();

        // Create the column for the row headers
        if (columnCount > 0) {
            GridColumnHeader symbolColumnHeader = new GridColumnHeader(null, Root, EHorAlign.Center, 150);
            myGrid.AppendColumn(symbolColumnHeader);
            for (int i = 0; i < columnCount; ++i) {
                int width = myUseShortHeaders ? 70 : 100;
                GridColumnHeader colHeader = new GridColumnHeader(null, getColumnHeaderText(i), getColumnAlignment(i), width);
                myGrid.AppendColumn(colHeader);
            }
        }
        // Keeps the label column fixed while value columns scroll; zero when the grid has no
        // columns.
        myGrid.NonScrollableColumnCount = (columnCount > 0) ? 1 : 0;

        initColWidths();
        myGrid.Columns.Widths = myPrevColumnWidths;

        myGrid.ResumeGridStructure();
    }

    /// <summary>
    /// Each row's ExtId is its matrix X index, equal to its grid position here. Column 0's measured
    /// size comes from row labels and field names in MeasureRowHeaderCell, so it is fitted again
    /// after the rows change.
    /// </summary>
    private void setGridRows() {
        myGrid.SuspendGridStructure();

        int rowCount = getRowCount();

        myGrid.DeleteAllRows();
        myGrid.AppendEmptyRows(rowCount);
        for (int i = 0; i < rowCount; ++i) {
            myGrid.Rows[i].ExtId = i;
        }

        if (myGrid.Columns.Count > 0) {
            myGrid.AutoSizeColumn(0);
        }

        myGrid.ResumeGridStructure();
    }

    private void updateHeaders() {
        if (myGrid.Columns.Count == 0) {
            return;
        }
        myGrid.SuspendGridStructure();
        // Grid column i shows matrix column i − 1; column 0 keeps the Root header.
        for (int i = 1; i < myGrid.Columns.Count; i++) {
            myGrid.Columns[i].Text = getColumnHeaderText(i - 1);
        }
        myGrid.AutoSizeColumn(0);
        myGrid.ResumeGridStructure();
        // Clearing the saved widths makes the next setGridColumns reseed them from column 0
        // instead of reusing widths chosen for the other header length.
        myPrevColumnWidths = null;
    }

    /// <summary>
    /// Column 0 is the label column and has no value; value columns map to matrix column
    /// gridColIndex − 1, so grid cell (2, 3) reads matrix value (2, 2).
    /// </summary>
    private SMValue getCellValue(int gridRowIndex, int gridColIndex) {
        if (gridColIndex == 0) {
            return null;
        }
        return myCalc.GetSMValue(gridRowIndex, gridColIndex - 1);
    }

    private SMValue getCellValue(SCellDrawInfo cdInfo) {
        return getCellValue(cdInfo.rowIndex, cdInfo.colIndex);
    }

    /// <summary>
    /// Label cells return the row header, empty value cells return empty text, and value cells
    /// return only their last-value string.
    /// </summary>
    private string getCellText(int gridRowIndex, int gridColIndex) {
        SMValue val = getCellValue(gridRowIndex, gridColIndex);
        if (val == null) {
            if (gridColIndex == 0) {
                return getRowHeaderText(gridRowIndex);
            }
            return "";
        }

        return val.StrLast;
    }

    private string getCellText(SCellDrawInfo cdInfo) {
        return getCellText(cdInfo.rowIndex, cdInfo.colIndex);
    }

    /// <summary>
    /// Draws a 5 by 5 pixel dot 5 pixels in from the cell's top-left corner: red for Red status,
    /// orange for Yellow, nothing for Green or any other code. The brush is created for each call
    /// and disposed at the end.
    /// </summary>
    private void drawStatusHint(SCellDrawInfo cdInfo, CellKitPair cellKit, StatusCode sts) {
        int x = cdInfo.drawRect.Left + 5;
        int y = cdInfo.drawRect.Top + 5;
        int dx = 5;
        int dy = 5;
        UniversalGDI.UniBrush brush = null;
        switch (sts) {
        case StatusCode.Red:
            brush = new UniversalGDI.UniBrush(Color.Red);
            cdInfo.g.FillEllipse(brush, x, y, dx, dy);
            break;
        case StatusCode.Yellow:
            brush = new UniversalGDI.UniBrush(Color.Orange);
            cdInfo.g.FillEllipse(brush, x, y, dx, dy);
            break;
        case StatusCode.Green:
        default:
            // Don't draw anything
            break;
        }
        if (brush != null) {
            brush.Dispose();
        }
    }
    #endregion

    #region Size calcs
    /// <summary>
    /// Width and height are maximised separately, so the result can take its width from one string
    /// and its height from another; an empty array gives Size(0, 0).
    /// </summary>
    private Size measureMaxCellSize(CellKitPair cellKit, UniversalGDI.UniGraphics g, string[] strVals) {
        int maxWidth = 0;
        int maxHeight = 0;
        foreach (String strVal in strVals) {
            Size strSize = cellKit.Measure(g, strVal);
            maxWidth = Math.Max(maxWidth, strSize.Width);
            maxHeight = Math.Max(maxHeight, strSize.Height);
        }
        return new Size(maxWidth, maxHeight);
    }

    private Size measureRowHeaderCell_Sym(SCellDrawInfo cdInfo) {
        CellKitPair sym_cellKit = myGrid.HeaderCellKit;
        return sym_cellKit.Measure(cdInfo.g, getCellText(cdInfo));
    }

    /// <summary>
    /// A selected row uses the default kit's selected face; the centered alignment is assigned on
    /// the grid's shared default kit object and stays set after this call.
    /// </summary>
    private void drawRowHeaderCell_Sym(SCellDrawInfo cdInfo) {
        bool selected = myGrid.IsRowSelected(cdInfo.rowIndex, false);
        CellKitPair sym_cellKit = myGrid.HeaderCellKit;
        Rectangle drawRect = cdInfo.drawRect;
        string sym = getCellText(cdInfo);
        if (selected) {
            myGrid.DefaultCellKit.HorizontalAlignment = EHorAlign.Center;
            myGrid.DefaultCellKit.Selected.Draw(cdInfo.g, drawRect, sym);
        } else {
            sym_cellKit.Normal.Draw(cdInfo.g, drawRect, sym);
        }
    }

    /// <summary>
    /// Width is the widest field name; height is one name's height times the number of names
    /// because they are stacked one per sub-row, so three names 15 high measure 45.
    /// </summary>
    private Size measureRowHeaderCell_FldNames(SCellDrawInfo cdInfo) {
        CellKitPair headerCellKit = myGrid.HeaderCellKit;
        string[] fldNames = myCellDef.FieldNames;
        Size maxSize = measureMaxCellSize(headerCellKit, cdInfo.g, fldNames);
        maxSize.Height = maxSize.Height * fldNames.Length;
        return maxSize;
    }

    /// <summary>
    /// Splits the rectangle into NRows bands by integer division, one per field name: 47 pixels
    /// with three fields gives bands of 15 starting at offsets 0, 15 and 30. Zero fields draws
    /// nothing and skips the division.
    /// </summary>
    private void drawRowHeaderCell_FldNames(SCellDrawInfo cdInfo) {
        int fldCount = myCellDef.NRows;
        if (fldCount == 0) {
            return;
        }
        CellKitPair headerCellKit = myGrid.HeaderCellKit;
        
        Rectangle drawRect = cdInfo.drawRect;
        int x = drawRect.X;
        int dx = drawRect.Width;
        int y = drawRect.Y;
        int dy = drawRect.Height / fldCount;

        for (int i = 0; i < fldCount; i++) {
            string fldName = myCellDef.GetNameAt(i);
            Rectangle fldRect = new Rectangle(x, y, dx, dy);
            headerCellKit.Draw(cdInfo.g, fldRect, fldName, false);
            y += dy;
        }
    }

    /// <summary>
    /// The label cell is drawn in two equal halves, symbol left and field names right, so the width
    /// doubles the wider half and adds 2, and the height is the larger of the two. Example: symbol
    /// 60×15 and names 40×45 measure 122×45.
    /// </summary>
    private Size MeasureRowHeaderCell(SCellDrawInfo cdInfo) {
        Size sym_size = measureRowHeaderCell_Sym(cdInfo);
        Size fld_size = measureRowHeaderCell_FldNames(cdInfo);
        int dx = Math.Max(sym_size.Width, fld_size.Width) * 2 + 2;
        int dy = Math.Max(sym_size.Height, fld_size.Height);

        return new Size(dx, dy);
    }

    /// <summary>
    /// Passes cdInfo on with a replaced drawRect for each half; an odd width such as 121 gives two
    /// halves of 60 at x and x + 60.
    /// </summary>
    private void DrawRowHeaderCell(SCellDrawInfo cdInfo) {
        Rectangle drawRect = cdInfo.drawRect;
        int halfX = drawRect.Width / 2;
        Rectangle sym_rect = new Rectangle(drawRect.X, drawRect.Y, halfX, drawRect.Height);
        Rectangle fld_rect = new Rectangle(drawRect.X + halfX, drawRect.Y, halfX, drawRect.Height);
        cdInfo.drawRect = sym_rect;
        drawRowHeaderCell_Sym(cdInfo);
        cdInfo.drawRect = fld_rect;
        drawRowHeaderCell_FldNames(cdInfo);
    }

    /// <summary>
    /// Left and right strings share a line with half the width each, so their widest entry is
    /// doubled and compared with the widest full-width string, and one line's height times NRows
    /// gives the total. Example: left 40, right 30 and full 70 wide yields max(70, 80) = 80. The
    /// label column yields Size.Empty here.
    /// </summary>
    private Size MeasureStdCell(SCellDrawInfo cdInfo) {
        SMValue cellValue = getCellValue(cdInfo);
        if (cellValue == null) {
            return Size.Empty;
        }
        string[] lftStrings = cellValue.LeftValues(myCellDef);
        string[] rghStrings = cellValue.RightValues(myCellDef);
        string[] fullStrings = cellValue.FullValues(myCellDef);

        CellKitPair defaultCellKit = myGrid.DefaultCellKit;
        Size lftSize = measureMaxCellSize(defaultCellKit, cdInfo.g, lftStrings);
        Size rghSize = measureMaxCellSize(defaultCellKit, cdInfo.g, rghStrings);
        Size fullSize = measureMaxCellSize(defaultCellKit, cdInfo.g, fullStrings);

        int dx = Math.Max(fullSize.Width, Math.Max(lftSize.Width, rghSize.Width) * 2);
        int dy1 = Math.Max(fullSize.Height, Math.Max(lftSize.Height, rghSize.Height));
        int dy = dy1 * myCellDef.NRows;
        return new Size(dx, dy);
    }

    /// <summary>
    /// Flashing takes precedence over direction shading, shading is skipped on selected cells, and
    /// otherwise the row's base kit is returned. Kits are looked up by row index so alternating row
    /// colours still apply.
    /// </summary>
    private CellKitPair getFlashingDrawKit(CellKitPair baseCellKit, SCellDrawInfo cdInfo, SMValue cellValue) {
        SDirectionRecord dirTheme = Theme.Direction;
        bool extFlashing = cellValue.IsFlashing && dirTheme.Flash;
        bool extShading = dirTheme.Paint;
        if (extFlashing) {
            return ThemeKitCollection.GetInstrumentFlash(cdInfo.rowIndex, cellValue.FlashingDirection);
        } else if (extShading && !cdInfo.isSelected) {
            return ThemeKitCollection.GetInstrumentDir(cdInfo.rowIndex, cellValue.DblChange);
        }
        return baseCellKit;
    }

    /// <summary>
    /// Draws one value cell as NRows stacked bands. Single-record fields span the full width,
    /// centered; double-record fields split it into two halves, and only the right half switches to
    /// the flash or shading kit when the field reports IsLastChg. Example: a 101×60 cell with four
    /// fields gives halves of 50 and 51 and bands 15 high.
    /// </summary>
    private void DrawStdCell(SCellDrawInfo cdInfo) {
        SMValue cellValue = getCellValue(cdInfo);
        if (cellValue == null) {
            myGrid.AltCellKit.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
            return;
        }
        int fldCount = myCellDef.NRows;
        // Also keeps the band height division below from dividing by zero.
        if (fldCount == 0) {
            myGrid.DefaultCellKit.Draw(cdInfo.g, cdInfo.drawRect, "", cdInfo.isSelected);
            return;
        }
        int dx = cdInfo.drawRect.Width;
        int halfDx = dx / 2;
        int otherHalfDx = dx - halfDx;
        int dy = cdInfo.drawRect.Height;
        int cellDy = dy / fldCount;

        int leftX = cdInfo.drawRect.Left;
        int rightX = leftX + halfDx;
        int y = cdInfo.drawRect.Top;

        CellKitPair defaultCellKit = ThemeKitCollection.GetDefault(cdInfo.rowIndex);

        for (int i = 0; i < fldCount; i++) {
            CellKitPair drawKit = defaultCellKit;

            SMField fld = myCellDef.GetFieldAt(i);
            if (fld.IsSingleRecordField) {
                if (fld.IsChg) {
                    drawKit = getFlashingDrawKit(defaultCellKit, cdInfo, cellValue);
                }
                // Alignment is assigned on the shared kit object, so it carries into later bands
                // that draw with the same kit.
                drawKit.HorizontalAlignment = EHorAlign.Center;
                string cellText = cellValue.StrValue(fld.Fld1);
                Rectangle rect = new Rectangle(leftX, y, dx, cellDy);
                drawKit.Draw(cdInfo.g, rect, cellText, cdInfo.isSelected);
            } else if (fld.IsDoubleRecordFiled) {
                drawKit.HorizontalAlignment = EHorAlign.Left;
                string cellText_1st = cellValue.StrValue(fld.Fld1);
                Rectangle rect_1st = new Rectangle(leftX, y, halfDx, cellDy);
                drawKit.Draw(cdInfo.g, rect_1st, cellText_1st, cdInfo.isSelected);

                if (fld.IsLastChg) {
                    drawKit = getFlashingDrawKit(defaultCellKit, cdInfo, cellValue);
                }
                string cellText_2nd = cellValue.StrValue(fld.Fld2);
                Rectangle rect_2nd = new Rectangle(rightX, y, otherHalfDx, cellDy);
                drawKit.Draw(cdInfo.g, rect_2nd, cellText_2nd, cdInfo.isSelected);
            } else {
                // Nothing to draw
                string cellText = String.Empty;
                Rectangle rect = new Rectangle(leftX, y, dx, cellDy);
                drawKit.Draw(cdInfo.g, rect, cellText, cdInfo.isSelected);
            }

            y += cellDy;
        }
        // The status dot is drawn after the bands so it sits on top of the field text.
        drawStatusHint(cdInfo, defaultCellKit, cellValue.StatusCode);
    }
    #endregion

    #region Interface IGridCellSource
    /// <summary>
    /// Column 0 is the label column; every other column is a value cell.
    /// </summary>
    Size IGridCellSource.MeasureCell(SCellDrawInfo cdInfo) {
        if (cdInfo.colIndex == 0) {
            return MeasureRowHeaderCell(cdInfo);
        } else {
            return MeasureStdCell(cdInfo);
        }
    }

    void IGridCellSource.DrawCell(SCellDrawInfo cdInfo) {
        if (cdInfo.colIndex == 0) {
            DrawRowHeaderCell(cdInfo);
        } else {
            DrawStdCell(cdInfo);
        }
    }
    #endregion

    #region Interface IGridRowHeaderCellSource
    /// <summary>
    /// Reserves two label widths across and four label heights down, with the label width fixed by
    /// an eight-character sample string.
    /// </summary>
    Size IGridRowHeaderCellSource.RowHeaderCellSize {
        get {
            using (UniversalGDI.UniGraphics g = new UniversalGDI.UniGraphics(myGrid)) {
                Size lblSize = myGrid.HeaderCellKit.Measure(g, "WWWWWWWW");
                return new Size(lblSize.Width * 2, lblSize.Height * 4);
            }
        }
    }

    /// <summary>
    /// Puts the symbol on the left and four stacked labels in a right-hand strip as wide as a
    /// four-character sample. Example: a 200-pixel-wide rectangle with a 40-pixel sample gives a
    /// symbol area 160 wide and labels at Right − 40, each one sample height below the previous.
    /// </summary>
    void IGridRowHeaderCellSource.DrawRowHeaderCell(UniversalGDI.UniGraphics g, Rectangle drawRect, int rowIndex) {
        CellKitPair lblKit = myGrid.HeaderCellKit;
        Rectangle clientRect = drawRect;
        Size valueCellSize = lblKit.Measure(g, "WWWW");
        int x = clientRect.Width - valueCellSize.Width;
        Size symSize = new Size(x, clientRect.Height);
        Rectangle symRect = new Rectangle(clientRect.Location, symSize);
        int valMinX = clientRect.Right - valueCellSize.Width;
        int valMinY = clientRect.Top;
        Rectangle bidAskRect = new Rectangle(valMinX, valMinY, valueCellSize.Width, valueCellSize.Height);
        valMinY += valueCellSize.Height;
        Rectangle sizeRect = new Rectangle(valMinX, valMinY, valueCellSize.Width, valueCellSize.Height);
        valMinY += valueCellSize.Height;
        Rectangle lastRect = new Rectangle(valMinX, valMinY, valueCellSize.Width, valueCellSize.Height);
        valMinY += valueCellSize.Height;
        Rectangle chgRect = new Rectangle(valMinX, valMinY, valueCellSize.Width, valueCellSize.Height);

        string symLabel = getRowHeaderText(rowIndex);
        lblKit.Draw(g, symRect, symLabel, false);
        lblKit.Draw(g, bidAskRect, "B/A", false);
        lblKit.Draw(g, sizeRect, "Size", false);
        lblKit.Draw(g, lastRect, "Last", false);
        lblKit.Draw(g, chgRect, "Chg", false);
    }
    #endregion

    #region Column fit to view
    /// <summary>
    /// Fits each column to its content and saves the result so a rebuild keeps it.
    /// </summary>
    public void MinFitColumns() {
        myGrid.AutoSizeAllColumns();
        saveColWidths();
    }

    /// <summary>
    /// After fitting, all value columns take the widest value column's width while column 0 keeps
    /// its own fit; value widths 60, 85 and 70 all become 85.
    /// </summary>
    public void BestFitColumns() {
        myGrid.SuspendGridStructure();
        myGrid.AutoSizeAllColumns();
        int width = 0;
        // Start at 1 to skip the first column (row labels)
        for (int i = 1; i < myGrid.Columns.Count; ++i) {
            width = Math.Max(width, myGrid.Columns[i].Width);
        }
        for (int i = 1; i < myGrid.Columns.Count; ++i) {
            myGrid.Columns[i].Width = width;
        }
        myGrid.ResumeGridStructure();
        saveColWidths();
    }

    public bool AutoFitColumns {
        get { return myGrid.AutoFitColumns; }
        set {
            // Setting the flag saves whatever widths the grid holds at that moment.
            myGrid.AutoFitColumns = value;
            saveColWidths();
        }
    }
    #endregion

    #region Mouse
    private void initGrid() {
        // Makes this object the grid's data source; the Paint subscription below draws the status
        // message overlay.
        myGrid.DataSource = this;

        myGrid.TrailingEmptyRowsCount = -1;
        myGrid.ColumnHeaderVisible = true;
        myGrid.EnableColumnDnd = false;
        myGrid.EnableRowDnd = false;
        myGrid.EnableColumnResizing = true;
        myGrid.EnableRowResizing = false;
        myGrid.HighlightCurrentHeaderCell = true;
        myGrid.BlockedColumnCount = 1;

        myGrid.Paint += new PaintEventHandler(myGrid_Paint);
        myGrid.MouseMove += new MouseEventHandler(myGrid_MouseMove);
    }

    /// <summary>
    /// Unsubscribes, detaches the data source and drops the grid reference; a null grid makes it do
    /// nothing.
    /// </summary>
    private void deinitGrid() {
        if (myGrid != null) {
            myGrid.Paint -= new PaintEventHandler(myGrid_Paint);
            myGrid.MouseMove -= new MouseEventHandler(myGrid_MouseMove);
            myGrid.DataSource = null;
            myGrid = null;
        }
    }

    /// <summary>
    /// On error the whole grid is repainted so myGrid_Paint draws the error message. Columns and
    /// rows are rebuilt on every status change, reusing saved widths through setGridColumns.
    /// </summary>
    private void myCalc_EvStatusChanged() {
        // Invalidate as well (since still not ready)
        if (myCalc.IsError) {
            myGrid.InvalidateAll();
        }

        // Status change implies significant change to row/column count
        setGridColumns();
        setGridRows();
    }

    /// <summary>
    /// Repaints just the one changed cell, mapping matrix X to the grid row and matrix Y to the
    /// grid column plus one; positions that are not valid grid cells are ignored.
    /// </summary>
    private void myCalc_EvValueChanged(SMValue source) {
        int rowIndex = source.XIndex; // xIndex is row index
        int colIndex = source.YIndex + 1; // Add one for the row header column
        if (myGrid.IsCellValid(rowIndex, colIndex)) {
            myGrid.InvalidateCell(rowIndex, colIndex);
        }
    }

    private enum EMsgType {
        Info, Downloading, Error
    }

    /// <summary>
    /// Places the message box at a fixed point near the top-left: border at (MSG_DX, MSG_DY), text
    /// inset by the same amounts, border sized to the measured text plus padding on both sides.
    /// Example: text measuring 80×13 gets an 82×15 border at (1, 1) and text at (2, 2).
    /// </summary>
    private void getMessageRects(Graphics g, string msg, out RectangleF borderRect, out RectangleF textRect) {
        Rectangle clRect = myGrid.GetHeaderRectangle();
        PointF borderPt = new PointF(MSG_DX, MSG_DY);
        PointF textPt = new PointF(borderPt.X + MSG_DX, borderPt.Y + MSG_DY);
        SizeF textSize = g.MeasureString(msg, myGrid.Font);
        SizeF borderSize = new SizeF(textSize.Width + 2*MSG_DX, textSize.Height + 2*MSG_DY);

        textRect = new RectangleF(textPt, textSize);
        borderRect = new RectangleF(borderPt, borderSize);
    }

    /// <summary>
    /// Info messages use the grid's own colours, so the box blends into the background; Downloading
    /// and Error draw a yellow box with a gold border and blue or red text.
    /// </summary>
    private void DrawGridMessage(Graphics g, string msg, EMsgType msgType) {
        RectangleF borderRect, textRect;
        getMessageRects(g, msg, out borderRect, out textRect);
        Color interiorColor, borderColor, textColor;
        switch (msgType) {
        case EMsgType.Info:
            interiorColor = myGrid.BackColor;
            borderColor = myGrid.BackColor;
            textColor = myGrid.ForeColor;
            break;
        case EMsgType.Downloading:
            interiorColor = Color.FromKnownColor(KnownColor.Yellow);
            borderColor = Color.FromKnownColor(KnownColor.Gold);
            textColor = Color.FromKnownColor(KnownColor.Blue);
            break;
        case EMsgType.Error:
            interiorColor = Color.FromKnownColor(KnownColor.Yellow);
            borderColor = Color.FromKnownColor(KnownColor.Gold);
            textColor = Color.FromKnownColor(KnownColor.Red);
            break;
        default:
            interiorColor = myGrid.BackColor;
            borderColor = myGrid.BackColor;
            textColor = myGrid.ForeColor;
            break;
        }
        using (Brush bg_br = new SolidBrush(interiorColor))
        using (Pen border_pn = new Pen(borderColor))
        using (Brush txt_br = new SolidBrush(textColor)) {
            g.FillRectangle(bg_br, borderRect);
            g.DrawRectangle(border_pn,
                borderRect.X, borderRect.Y, borderRect.Width, borderRect.Height);
            g.DrawString(msg, myGrid.Font, txt_br, textRect.Location);
        }
    }

    /// <summary>
    /// Overlay drawn after the grid paints: "No Data" when the matrix is ready but has no rows, its
    /// error text on error, and "Downloading..." when it is neither ready nor in error. Readiness
    /// is tested first, so a ready matrix shows no error text.
    /// </summary>
    private void myGrid_Paint(object sender, PaintEventArgs e) {
        if (myCalc.IsReady) {
            if (getRowCount() == 0) {
                DrawGridMessage(e.Graphics, "No Data", EMsgType.Info);
            }
        } else if (myCalc.IsError) {
            DrawGridMessage(e.Graphics, myCalc.ErrorMessage, EMsgType.Error);
        } else {
            DrawGridMessage(e.Graphics, "Downloading...", EMsgType.Downloading);
        }
    }

    private void updateToolTip(SPositionInfo posInfo) {
        string msg = "";
        if (posInfo.isOverCell) {
            int rowIndex = posInfo.rowIndex;
            int colIndex = posInfo.colIndex - 1;
            msg = myCalc.GetSpreadDescription(rowIndex, colIndex);
        }
        myGridToolTip.SetToolTip(myGrid, msg);
        myLastGridToolTipText = msg;
    }

    private ToolTip myGridToolTip = new ToolTip();
    private string myLastGridToolTipText = "";

    private void myGrid_MouseMove(object sender, MouseEventArgs e) {
    }
    #endregion

    #region Theme
    /// <summary>
    /// Walks up the parent chain from the grid and returns the first SpreadMatrixForm, or null when
    /// there is none.
    /// </summary>
    public SpreadMatrixForm ParentForm {
        get {
            Control cur = myGrid;
            while (cur != null) {
                SpreadMatrixForm ret = cur as SpreadMatrixForm;
                if (ret != null) {
                    return ret;
                }
                cur = cur.Parent;
            }
            return null;
        }
    }

    public ThemeKitCollection ThemeKitCollection {
        get { return myThemeKitCollection; }
    }

    /// <summary>
    /// Obtains the shared theme collection and listens for updates, deletions and apply requests;
    /// deinitThemes reverses each step and releases the instance.
    /// </summary>
    private void initThemes() {
        myThemeCollection = ThemeRecordCollection.GetInstance();
        myThemeCollection.ThemeUpdated += new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
        myThemeCollection.ThemeDeleted += new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
        myThemeCollection.ThemeApply += new ThemeRecordCollection.ApplyToEventHandler(themeApply);
    }

    /// <summary>
    /// Also disposes the current theme and kit collection, which the Theme setter creates.
    /// </summary>
    private void deinitThemes() {
        myThemeCollection.ThemeUpdated -= new ThemeRecordCollection.UpdatedEventHandler(themeUpdated);
        myThemeCollection.ThemeDeleted -= new ThemeRecordCollection.DeletedEventHandler(themeDeleted);
        myThemeCollection.ThemeApply -= new ThemeRecordCollection.ApplyToEventHandler(themeApply);
        ThemeRecordCollection.ReleaseInstance();
        myThemeCollection = null;

        myTheme.Dispose();
        myThemeKitCollection.Dispose();
    }

    /// <summary>
    /// Reacts only when the updated theme is the one in use, and takes a fresh clone of its new
    /// definition.
    /// </summary>
    private void themeUpdated(object sender, ThemeRecordCollection.UpdatedArgs args) {
        if (Theme.Name != args.ThemeName) {
            return;
        }

        Theme = myThemeCollection[args.ThemeName].Clone();
    }

    /// <summary>
    /// When the theme in use is deleted, the view falls back to a clone of the default theme.
    /// </summary>
    private void themeDeleted(object sender, ThemeRecordCollection.DeletedArgs args) {
        if (Theme.Name != args.ThemeName) {
            return;
        }

        Theme = myThemeCollection.DefaultTheme.Clone();
    }

    /// <summary>
    /// A request targets this view when its control is this grid, or failing that when its form is
    /// this view's parent form; with neither set, every view applies it. The change goes through
    /// setThemeWithUndo so it can be undone.
    /// </summary>
    private void themeApply(object sender, ThemeRecordCollection.ApplyToArgs args) {
        bool doUpdate;
        if (args.Control != null) {
            doUpdate = (myGrid == args.Control);
        } else if (args.Form != null) {
            doUpdate = (ParentForm == args.Form);
        } else {
            doUpdate = true; // No form or control means we should update no matter what. This should not ever happen.
        }
        if (doUpdate) {
            setThemeWithUndo(args.Theme.Clone());
        }
    }

    /// <summary>
    /// Returns 0 whatever the row index; passed to the kit collection as its alternation restart
    /// callback.
    /// </summary>
    private int GetAltColorRestartIndex(int forIndex) {
        return 0;
    }

    /// <summary>
    /// Pushes the theme's header, default and alternate kits, alternation count and grid line
    /// colours and widths into the grid, then repaints everything.
    /// </summary>
    private void applyThemeToGrid() {
        myGrid.SuspendGridStructure();

        myGrid.HeaderCellKit = myTheme.CreateCellKitPair(ECellType.Header);
        myGrid.DefaultCellKit = myTheme.CreateCellKitPair(ECellType.Default);
        myGrid.AltCellKit = myTheme.CreateCellKitPair(ECellType.Alternate);
        myGrid.AltCount = myTheme.AltCount;
        myGrid.HGridLinesColor = myTheme.GridLines.Horizontal.Color;
        myGrid.HGridLinesWidth = myTheme.GridLines.Horizontal.Width;
        myGrid.VGridLinesColor = myTheme.GridLines.Vertical.Color;
        myGrid.VGridLinesWidth = myTheme.GridLines.Vertical.Width;
        myGrid.TrailingEmptyRowsCount = -1;
        myGrid.RemoveExtraTrailingRows = false;
        // Very unlikely that any cells will need to be remeasured, but we should check anyway
        myGrid.ResumeGridStructure();
        myGrid.InvalidateAll();
    }

    /// <summary>
    /// The setter stores a clone, so callers keep their own instance. A new kit collection is built
    /// and applied to the grid, rows are auto-sized again, and only then are the previous theme and
    /// kit collection disposed.
    /// </summary>
    public ThemeRecord Theme {
        get { return myTheme; }
        set {
            ThemeRecord prevTheme = myTheme;
            ThemeKitCollection prevKitCollection = myThemeKitCollection;
            myTheme = value.Clone();
            myThemeKitCollection = new ThemeKitCollection(myTheme, new ThemeKitCollection.CellKitAlternationRestartDelegate(GetAltColorRestartIndex));
            myGrid.SuspendGridStructure();
            applyThemeToGrid();
            myGrid.AutoSizeAllRows();
            myGrid.ResumeGridStructure();

            if (prevTheme != null) {
                prevTheme.Dispose();
            }
            if (prevKitCollection != null) {
                prevKitCollection.Dispose();
            }
        }
    }

    private ThemeRecord myTheme;
    private ThemeKitCollection myThemeKitCollection;
    private ThemeRecordCollection myThemeCollection;
    #endregion

    #region Context menu
    public ContextMenu GetContextMenu(SPositionInfo posInfo) {
        return new ContextMenu(GetContextMenuItems(posInfo));
    }

    /// <summary>
    /// Groups come in order: spread curve, external views, selection actions, each followed by a
    /// separator when non-empty, then the calculated toggle, email, a separator, field presets and
    /// display settings. External items whose text starts with "What-if" or "Show Market Profile",
    /// in any letter case, stay in the menu but hidden.
    /// </summary>
    public MenuItem[] GetContextMenuItems(SPositionInfo posInfo) {
        System.Collections.ArrayList menuItems = new System.Collections.ArrayList();

        MenuItem[] circuit = getViewCurveMenuItems(posInfo);
        if (circuit.Length > 0) {
            menuItems.AddRange(circuit);
            menuItems.Add(new MenuItem("-"));
        }

        MenuItem[] external = getExternalViewMenuItems(posInfo);
        if (external.Length > 0) {
            foreach (MenuItem item in external) {
                if (item.Text.StartsWith("What-if", true, System.Globalization.CultureInfo.InvariantCulture)) {
                    item.Visible = false;
                }
                else if (item.Text.StartsWith("Show Market Profile", true, System.Globalization.CultureInfo.InvariantCulture)) {
                    item.Visible = false;
                }
            }
            menuItems.AddRange(external);
            menuItems.Add(new MenuItem("-"));
        }

        MenuItem[] selected = getSelectedCellsMenuItems(posInfo);
        if (selected.Length > 0) {
            menuItems.AddRange(selected);
            menuItems.Add(new MenuItem("-"));
        }

        menuItems.Add(getIsCalculatedMenuItem());

        menuItems.Add(getEmailImageMenuItem());
        
        menuItems.Add(new MenuItem("-"));
        menuItems.AddRange(getCellDefMenuItems(posInfo));
        menuItems.AddRange(getThemesMenuItems(posInfo));

        return (MenuItem[])menuItems.ToArray(typeof(MenuItem));
    }

    private MenuItem getEmailImageMenuItem() {
        MenuItem ret = new MenuItem("Email Window Image...");
        ret.Click += new EventHandler(miEmailImage_Click);
        return ret;
    }

    /// <summary>
    /// Takes a picture of the grid and opens an email window whose title names the current Root.
    /// </summary>
    private void miEmailImage_Click(object sender, EventArgs e) {
        EmailImage.TakeSnapshotAndShowEmailWindow(myGrid, "SpreadMatrix", "Spread Matrix for " + myCalc.Root, null);
    }

    /// <summary>
    /// Presets are listed alphabetically and the one matching the current field definition by
    /// content is checked; the separator before Customize is added only when at least one preset
    /// exists.
    /// </summary>
    private MenuItem[] getCellDefMenuItems(SPositionInfo posInfo) {
        MenuItem selCellMenu = new MenuItem("Select Fields");

        string[] cellDefNames = myCellDefMgr.GetAllCellDefNames();
        Array.Sort(cellDefNames);
        foreach (string cellDefName in cellDefNames) {
            MenuItem preset = new MenuItem(cellDefName);
            preset.Checked = myCellDef.IsEqualContent(new SMCellDef(cellDefName));
            preset.Click += new EventHandler(miQuickSetCellDef_Click);
            selCellMenu.MenuItems.Add(preset);
        }
        if (cellDefNames.Length > 0) {
            selCellMenu.MenuItems.Add(new MenuItem("-"));
        }

        MenuItem customized = new MenuItem("Customize...");
        customized.Click += new EventHandler(OnCellDefinitionCustomize);
        selCellMenu.MenuItems.Add(customized);

        return new MenuItem[] { selCellMenu };
    }

    /// <summary>
    /// The menu text doubles as the preset name; names the manager no longer holds are ignored.
    /// Going through FieldNames rebuilds the rows.
    /// </summary>
    private void miQuickSetCellDef_Click(object sender, EventArgs e) {
        MenuItem mi = (MenuItem)sender;
        string cellDefName = mi.Text; // Menu item is named after the actual cell def
        if (myCellDefMgr.Contains(cellDefName)) {
            SMCellDef cellDef = new SMCellDef(cellDefName);
            FieldNames = cellDef.FieldNames;
        }
    }

    /// <summary>
    /// On OK the chosen definition replaces the current one outright and rows are rebuilt for its
    /// sub-row count.
    /// </summary>
    private void OnCellDefinitionCustomize(object sender, EventArgs e) {
        SMCellDef outCellDef;
        if (SMCellDefDialog.Choose(myCellDef, out outCellDef)) {
            myCellDef = outCellDef;
            setGridRows();
            if (myGrid.Columns.Count > 0) {
                myGrid.AutoSizeColumn(0);
            }
        }
    }

    private MenuItem[] getThemesMenuItems(SPositionInfo posInfo) {
        return new MenuItem[] {
            new MenuItem("Display Settings...", new EventHandler(cmenuProperties))
        };
    }

    /// <summary>
    /// Collects each selected cell's formula in the selection's sorted order, shifting the column
    /// by one for the label column and skipping cells with no formula.
    /// </summary>
    private string[] getSelectedSymbols() {
        List<string> symbols = new List<string>();
        foreach (CellPosition cp in myGrid.GetSelectedCells().SortedArray) {
            int gridRowIndex = cp.RowIndex;
            int gridColIndex = cp.ColumnIndex - 1;
            string symbol = myCalc.GetSpreadFormula(gridRowIndex, gridColIndex);
            if (!String.IsNullOrEmpty(symbol)) {
                symbols.Add(symbol);
            }
        }
        return symbols.ToArray();
    }

    private string getSymbolAt(int gridRowIndex, int gridColIndex) {
        int rowIndex = gridRowIndex;
        // Grid column to matrix column: grid column 3 is matrix column 2.
        int colIndex = gridColIndex - 1;
        return myCalc.GetSpreadFormula(rowIndex, colIndex);
    }

    private string getSymbolAt(SPositionInfo posInfo) {
        return getSymbolAt(posInfo.rowIndex, posInfo.colIndex);
    }

    private bool isSMValueAt(SPositionInfo posInfo) {
        int rowIndex = posInfo.rowIndex;
        int colIndex = posInfo.colIndex - 1;
        return myCalc.IsSMValue(rowIndex, colIndex);
    }

    private string getSelectedSymbol() {
        return getSymbolAt(myGrid.SelectedCellPositionInfo);
    }

    /// <summary>
    /// Walks the diagonal through the given cell: curveIndex is column minus row, and step i asks
    /// for grid cell (i, i + curveIndex), which is matrix cell (i, i + curveIndex − 1). From grid
    /// cell (0, 1) it visits matrix cells (0, 0), (1, 1), (2, 2) and onward, skipping cells without
    /// a formula.
    /// </summary>
    private string[] getCurveSymbolsAt(SPositionInfo posInfo) {
        // Is a SMValue
        if (!isSMValueAt(posInfo)) {
            // No spread at all found
            return new string[] { };
        }

        List<string> symbols = new List<string>();

        int curveIndex = posInfo.colIndex - posInfo.rowIndex;
        for (int i = 0; i < myGrid.Columns.Count; ++i) {
            int j = i + curveIndex;

            // Value beyond maxium column
            if (j > myGrid.Columns.Count) {
                break;
            }

            string symbol = getSymbolAt(i, j);
            if (!String.IsNullOrEmpty(symbol)) {
                symbols.Add(symbol);
            }
        }

        return symbols.ToArray();
    }

    private string[] getSelectedCurveSymbols() {
        return getCurveSymbolsAt(myGrid.SelectedCellPositionInfo);
    }

    /// <summary>
    /// Starts the curve at the first value cell, so the curve menu does not depend on where the
    /// user clicked.
    /// </summary>
    private string[] getDefaultCurveSymbols() {
        SPositionInfo posInfo = new SPositionInfo();
        posInfo.rowIndex = 0;
        posInfo.colIndex = 1; // Skip label column
        return getCurveSymbolsAt(posInfo);
    }

    /// <summary>
    /// One selected formula asks the pop-up manager for single-symbol items and several ask for
    /// multi-symbol items; no formula yields no items.
    /// </summary>
    private MenuItem[] getExternalViewMenuItems(SPositionInfo posInfo) {
        List<String> symbols = new List<String>(getSelectedSymbols());

        if (symbols.Count == 0) {
            return new MenuItem[] { };
        }
        if (symbols.Count == 1) {
            return PopUpMenuManager.Instance.GetMenuItemsForSingle(this, symbols[0]);
        }
        return PopUpMenuManager.Instance.GetMenuItemsForMulti(this, symbols.ToArray());
    }

    /// <summary>
    /// Needs at least two curve symbols. Of the multi-symbol items only those starting with "Show
    /// Quotes for" stay visible, renamed to the spread curve for the current Root; the rest are
    /// hidden.
    /// </summary>
    private MenuItem[] getViewCurveMenuItems(SPositionInfo posInfo) {
        string[] symbols = getDefaultCurveSymbols();
        if (symbols.Length < 2) {
            return new MenuItem[] { };
        }

        MenuItem[] plugs = PopUpMenuManager.Instance.GetMenuItemsForMulti(this, symbols);
        foreach (MenuItem mi in plugs) {
            if (mi.Text.StartsWith("Show Quotes for")) {
                mi.Text = "Show Spread Curve for " + Root;
            } else {
                mi.Visible = false;
            }
        }

        return plugs;
    }

    private MenuItem[] getSelectedCellsMenuItems(SPositionInfo posInfo) {
        MenuItem selectAll = new MenuItem("Select All");
        selectAll.Click += new EventHandler(miSelectAll_Click);

        // Copy tab favor row, tab content formatted to clipboard
        MenuItem copyText = new MenuItem("Copy as &Text");
        copyText.Click += new EventHandler(miCopyAsTextWithHeaders_Click);

        // Copy tab favor row, tab ddelink formatted to clipboard
        MenuItem copyDdeLink = new MenuItem("Copy as &DDE Link");
        copyDdeLink.Click += new EventHandler(miCopyAsDDELinkWithHeaders_Click);

        // Copy tab favor row, tab rtdlink formatted to clipboard
        MenuItem copyRtdLink = new MenuItem("Copy as &RTD Link");
        copyRtdLink.Click += new EventHandler(miCopyAsRTDLinkWithHeaders_Click);

        // All three copy items write headers along with the content.
        return new MenuItem[] { selectAll, copyText, copyDdeLink, copyRtdLink };
    }

    /// <summary>
    /// The check mark mirrors the matrix; with DISABLE_CALCULATED set the item is created but
    /// hidden.
    /// </summary>
    private MenuItem getIsCalculatedMenuItem() {
        MenuItem cmdIsCalculated = new MenuItem("Display Calculated Spreads");
        cmdIsCalculated.Checked = IsCalculated;
        cmdIsCalculated.Click += new EventHandler(miIsCalculated_Click);
        if (DISABLE_CALCULATED) {
            cmdIsCalculated.Visible = false;
        }
        return cmdIsCalculated;
    }

    private void miIsCalculated_Click(object sender, EventArgs e) {
        // Toggling goes to the matrix, then ParametersChanged lets listeners record the new
        // setting.
        IsCalculated = !IsCalculated;
        fireParametersChanged();
    }


    private MenuItem getLongHeadersMenuItem() {
        MenuItem cmdLongHdr = new MenuItem("Long Headers");
        cmdLongHdr.Checked = !ShortHeaders;
        cmdLongHdr.Click += new EventHandler(miLongHeaders_Click);
        return cmdLongHdr;
    }

    private void miLongHeaders_Click(object sender, EventArgs e) {
        ShortHeaders = !ShortHeaders;
    }

    private void miSelectAll_Click(object sender, EventArgs e) {
        myGrid.SelectAll();
    }

    /// <summary>
    /// Hands the current theme to the property dialog and assigns it back only on OK, where the
    /// setter clones it.
    /// </summary>
    private void cmenuProperties(object sender, EventArgs e) {
        ThemeRecord copy = Theme;
        if (SpreadMatrixPropertyDialog.Execute(myGrid, ParentForm, ref copy)) {
            Theme = copy;
        }
    }

    private void cmenuQuickSetTheme(object sender, EventArgs e) {
        MenuItem miSelected = (MenuItem)sender;
        string themeName = miSelected.Text;
        setThemeWithUndo(myThemeCollection[themeName]);
    }

    /// <summary>
    /// Captures the theme as text before and after the change and submits both strings to the
    /// parent form as undo and redo states.
    /// </summary>
    private void setThemeWithUndo(ThemeRecord themeRecord) {
        string undo = ThemeAsString;
        Theme = themeRecord;
        string redo = ThemeAsString;
        ParentForm.SubmitThemeChange(undo, redo);
    }

    private void serializeTheme(IFormatter formatter, Stream stream) {
        // A theme with an empty name is treated as private: the placeholder token is written
        // followed by the full definition, while a named theme writes only its name and is looked
        // up again on load.
        bool themeIsPrivate = myTheme.Name.Length == 0;      // Zapped name implies private
        // Save name or placeholder
        string themeToken = themeIsPrivate ? "***PRIVATE THEME***" : myTheme.Name;
        formatter.Serialize(stream, themeToken);
        // Save private definition if needed
        if (themeIsPrivate) {
            myTheme.Save(formatter, stream);
        }
    }

    /// <summary>
    /// Reads the token serializeTheme wrote: the placeholder means a full definition follows, a
    /// known name clones that theme from the collection, and an unknown name falls back to the
    /// default theme.
    /// </summary>
    private void deserializeTheme(IFormatter formatter, Stream stream) {
        string themeToken = (string)formatter.Deserialize(stream);
        bool themeIsPrivate = themeToken == "***PRIVATE THEME***";
        ThemeRecord restoredTheme;
        if (themeIsPrivate) {
            // Private theme
            restoredTheme = new ThemeRecord();
            restoredTheme.Load(formatter, stream);
        } else if (myThemeCollection.Contains(themeToken)) {
            // Public theme
            restoredTheme = myThemeCollection[themeToken].Clone();
        } else {
            // Default
            restoredTheme = myThemeCollection.DefaultTheme.Clone();
        }
        Theme = restoredTheme;
    }

    private string saveThemeToString() {
        // Serializes through an XML formatter between BeginWrite and EndWrite and returns the
        // resulting XML text.
        HierarchicalXmlFormatter serializer = new HierarchicalXmlFormatter();
        serializer.BeginWrite();
        serializeTheme(serializer, serializer.WriteStream);
        serializer.EndWrite();
        return serializer.ContentAsXml;
    }

    private void restoreThemeFromString(string s) {
        // Grid structure updates resume in finally so a failed parse does not leave the grid
        // suspended; the exception still reaches the ThemeAsString setter.
        myGrid.SuspendGridStructure();
        try {
            HierarchicalXmlFormatter serializer = new HierarchicalXmlFormatter();
            serializer.BeginRead(s);
            deserializeTheme(serializer, serializer.ReadStream);
            serializer.EndRead();
        } finally {
            myGrid.ResumeGridStructure();
        }
    }

    public string ThemeAsString {
        get { return saveThemeToString(); }
        // Any exception while restoring, like a null value, ends with a clone of the default
        // theme.
        set {
            bool happy = false;
            if (value != null) {
                try {
                    restoreThemeFromString(value);
                    // No exception means we are ok
                    happy = true;
                } catch { }
            }
            // Corrupt preferences? damaged deserialization? doesn't matter were not, set the default theme
            if (!happy) {
                Theme = myThemeCollection.DefaultTheme.Clone();
            }
        }
    }

    private void miCopyAsText_Click(object sender, EventArgs e) {
        CopySelectionToClipboardAsText(false);
    }

    private void miCopyAsTextWithHeaders_Click(object sender, EventArgs e) {
        CopySelectionToClipboardAsText(true);
    }

    private void miCopyAsDDELink_Click(object sender, EventArgs e) {
        CopySelectionToClipboardAsLink(false);
    }

    private void miCopyAsDDELinkWithHeaders_Click(object sender, EventArgs e) {
        CopySelectionToClipboardAsLink(true);
    }

    private void miCopyAsRTDLink_Click(object sender, EventArgs e) {
        CopySelectionToClipboardAsRtdLink(false);
    }

    private void miCopyAsRTDLinkWithHeaders_Click(object sender, EventArgs e) {
        CopySelectionToClipboardAsRtdLink(true);
    }

    private string ReadCellAsString(CellPosition cp) {
        return getCellText(cp.RowIndex, cp.ColumnIndex);
    }
    #endregion

    #region Printing
    /// <summary>
    /// Ignores the flags and answers whether the grid holds a non-empty row.
    /// </summary>
    public bool HasDataToPrint(WSPrintFlags wsPrintFlags) {
        return myGrid.HasNonEmptyRow;
    }

    public void BeginPrint(PrintEventArgs e) {
        myGrid.BeginPrint(e);
    }

    public void PrintPage(PrintPageEventArgs e) {
        // InPrintPage reads true while the grid renders the page and false again once PrintPage
        // returns.
        myInPrintPage = true;
        myGrid.PrintPage(e);
        myInPrintPage = false;
    }

    public void EndPrint(PrintEventArgs e) {
        myGrid.EndPrint(e);
    }

    public bool InPrintPage {
        get { return myInPrintPage; }
    }

    private bool myInPrintPage = false;
    #endregion

    #region Snapshot
    public void CreateSnapshot() {
    }

    public void DropSnapshot() {
    }
    #endregion

    #region Flat snapshot

    private int FlatRowCount {
        get { return myCellDef.NRows * myGrid.Rows.Count; }
    }

    private int FlatColCount {
        get { return myCellDef.NCols * myGrid.Columns.Count; }
    }

    private FlatSize TotalFlatSize {
        get { return new FlatSize(FlatRowCount, FlatColCount); }
    }


    /// <summary>
    /// Position in the flat copy layout, where each value cell becomes NRows by NCols sub-cells;
    /// default struct equality compares both fields, which is what List.Contains relies on to find
    /// duplicates.
    /// </summary>
    public struct FlatPosition : IComparable {
        public int RowIndex;
        public int ColumnIndex;

        public FlatPosition(int rowIndex, int colIndex) {
            RowIndex = rowIndex;
            ColumnIndex = colIndex;
        }

        public FlatPosition(FlatPosition other) {
            RowIndex = other.RowIndex;
            ColumnIndex = other.ColumnIndex;
        }

        public bool IsEqual(FlatPosition other) {
            return
                RowIndex == other.RowIndex &&
                ColumnIndex == other.ColumnIndex;
        }

        public void Clear() {
            RowIndex = ColumnIndex = 0;
        }

        #region IComparable Members
        /// <summary>
        /// Row-major order, rows first then columns, so (1, 9) sorts before (2, 0); ArrayList
        /// sorting of these positions goes through this method.
        /// </summary>
        public int CompareTo(object other) {
            FlatPosition pos = (FlatPosition)other;
            if (RowIndex != pos.RowIndex) {
                return RowIndex - pos.RowIndex;
            }
            return ColumnIndex - pos.ColumnIndex;
        }
        #endregion
    }

    /// <summary>
    /// Row and column extent; a zero count on either axis makes it empty.
    /// </summary>
    public struct FlatSize {
        public int RowCount;
        public int ColumnCount;

        public FlatSize(int rowCount, int colCount) {
            RowCount = rowCount;
            ColumnCount = colCount;
        }

        public FlatSize(FlatSize other) {
            RowCount = other.RowCount;
            ColumnCount = other.ColumnCount;
        }

        public bool IsZeroRows {
            get { return RowCount == 0; }
        }

        public bool IsZeroColumns {
            get { return ColumnCount == 0; }
        }

        public bool IsEmpty {
            get { return IsZeroRows || IsZeroColumns; }
        }

        public void Clear() {
            RowCount = ColumnCount = 0;
        }
    }

    /// <summary>
    /// Bounding box that grows one position at a time. A default range has zero size and its Max
    /// bounds sit one below its Min bounds, e.g. start 0 gives MaxRow −1, so Contains is false and
    /// loops from Min to Max run zero times.
    /// </summary>
    public struct FlatRange {
        public FlatPosition Position;
        public FlatSize Size;

        private FlatRange(FlatPosition pos, FlatSize size) {
            Position = pos;
            Size = size;
        }

        private FlatRange(FlatRange other) {
            Position = other.Position;
            Size = other.Size;
        }

        public bool IsEmpty {
            get { return Size.IsEmpty; }
        }

        public void Clear() {
            Position.Clear();
            Size.Clear();
        }

        /// <summary>
        /// Extends the range (as needed) to constain the specified position
        /// </summary>
        /// <param name="pos">Position to be included in inclusive range</param>
        public void Add(FlatPosition pos) {
            Add(pos.RowIndex, pos.ColumnIndex);
        }

        /// <summary>
        /// Extends the range (as needed) to constain the specified position
        /// </summary>
        /// <param name="rowIndex">Position to be included in inclusive range</param>
        public void Add(int rowIndex, int colIndex) {
            addRow(rowIndex);
            addColumn(colIndex);
        }

        /// <summary>
        /// Provides containment test. Containment is inclusive of boundaries.
        /// </summary>
        /// <param name="pos">Position to be tested for containment</param>
        /// <returns>True if position is contained</returns>
        public bool Contains(FlatPosition pos) {
            return
                (MinRow <= pos.RowIndex) && (pos.RowIndex <= MaxRow) &&
                (MinColumn <= pos.ColumnIndex) && (pos.ColumnIndex <= MaxColumn);
        }

        public int MinRow {
            get { return Position.RowIndex; }
        }

        public int MaxRow {
            // Inclusive bound: start 5 with count 3 gives 7.
            get { return Position.RowIndex + Size.RowCount - 1; }
        }

        public int MinColumn {
            get { return Position.ColumnIndex; }
        }

        public int MaxColumn {
            get { return Position.ColumnIndex + Size.ColumnCount - 1; }
        }

        // Range extension helpers
        private void addRow(int rowIndex) {
            // Special case for first element ever added
            if (Size.IsZeroRows) {
                // Replace position
                Position.RowIndex = rowIndex;
                // The first row sets both start and count; later rows only widen it. Example: rows
                // 5 to 7 (start 5, count 3) extended by row 2 become start 2, count 6; extended
                // instead by row 10 they become count 3 + (10 − 7) = 6, covering 5 to 10. A row
                // already inside changes nothing.
                Size.RowCount = 1;
                return;
            }
            // Add above limit
            if (rowIndex < MinRow) {
                // Add header rows
                Size.RowCount += MinRow - rowIndex;
                // Shift offset to accomodate header rows
                Position.RowIndex = rowIndex;
                return;
            }
            // Add below limit
            if (rowIndex > MaxRow) {
                // Simple count increase
                Size.RowCount += rowIndex - MaxRow;
            }
        }

        private void addColumn(int colIndex) {
            // Special case for first element ever added
            if (Size.IsZeroColumns) {
                // Replace position
                Position.ColumnIndex = colIndex;
                // Columns grow exactly as rows do in addRow, and the axes are independent, so
                // adding (0, 9) then (9, 0) covers the box from (0, 0) to (9, 9).
                Size.ColumnCount = 1;
                return;
            }
            // Add above limit
            if (colIndex < MinColumn) {
                // Add header columns
                Size.ColumnCount += MinColumn - colIndex;
                // Shift offset to accomodate header columns
                Position.ColumnIndex = colIndex;
                return;
            }
            // Add below limit
            if (colIndex > MaxColumn) {
                // Simple count increase
                Size.ColumnCount += colIndex - MaxColumn;
            }
        }
    }

    public class FlatPositionCollection : System.Collections.CollectionBase {
        /// <summary>
        /// Bounding range of every position added, widened on each successful Add.
        /// </summary>
        private FlatRange myRange = new FlatRange();

        public void Add(FlatPosition val) {
            // Don't allow duplicate adds
            if (List.Contains(val)) {
                return;
            }
            List.Add(val);
            myRange.Add(val);
        }

        public void AddRange(int fromRow, int toRow, int fromCol, int toCol) {
            // Adds each position in the inclusive rectangle row by row; rows 3 to 5 with columns 4
            // to 5 add six positions.
            for (int rowIndex = fromRow; rowIndex <= toRow; ++rowIndex) {
                for (int colIndex = fromCol; colIndex <= toCol; ++colIndex) {
                    Add(new FlatPosition(rowIndex, colIndex));
                }
            }
            myRange.Add(fromRow, fromCol);
            myRange.Add(toRow, toCol);
        }

        public void Remove(FlatPosition val) {
            List.Remove(val);
        }

        public bool Contains(FlatPosition val) {
            return List.Contains(val);
        }

        public FlatPosition this[int index] {
            get { return (FlatPosition)List[index]; }
        }

        public FlatPosition[] SortedArray {
            get {
                FlatPosition[] ret = new FlatPosition[InnerList.Count];
                // Sorts the inner list itself in row-major order before copying, so later index
                // access also sees that order.
                InnerList.Sort();
                InnerList.CopyTo(ret);
                return ret;
            }
        }

        public FlatRange Range {
            get { return myRange; }
        }

        /// <summary>
        /// Utility access to the grid row containing the requested column (if any).
        /// </summary>
        /// <param name="colIndex">Index of desired flat column</param>
        /// <returns>Row index for any member, or -1 if none found</returns>
        public int AnyRowIndexFor(int colIndex) {
            foreach (FlatPosition pos in InnerList) {
                if (pos.ColumnIndex == colIndex) {
                    return pos.RowIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Row counterpart of AnyRowIndexFor: the first column found in the given flat row, or -1.
        /// </summary>
        public int AnyColIndexFor(int rowIndex) {
            foreach (FlatPosition pos in InnerList) {
                if (pos.RowIndex == rowIndex) {
                    return pos.ColumnIndex;
                }
            }
            return -1;
        }
    }

    private enum ECellTextType {
        Content,
        DdeLink,
        RtdLink,
        RowHdrText,
        RowHdrDde,
        RowHdrRtd,
        ColHdrText,
        ColHdrDde,
        ColHdrRtd,
        RowFieldHdr,
    }

    private string GetFlatCellValueText(FlatPosition pos, ECellTextType textType) {
        // Maps a flat position to its value cell by division and to the field inside it by
        // remainder. Example: with NRows 3 and NCols 2, flat (7, 5) is matrix cell (2, 2), sub-row
        // 1, sub-column 1. Flat columns are already matrix columns, with no label-column offset,
        // and a missing value gives empty text.
        int gridRowIndex = pos.RowIndex / myCellDef.NRows;
        int gridColIndex = pos.ColumnIndex / myCellDef.NCols;

        SMValue val = myCalc.GetSMValue(gridRowIndex, gridColIndex);
        if (val == null) {
            return string.Empty;
        }

        int smRowIndex = pos.RowIndex % myCellDef.NRows;
        int smColIndex = pos.ColumnIndex % myCellDef.NCols;

        switch (textType) {
            case ECellTextType.Content:
                return val.StrValue(myCellDef, smRowIndex, smColIndex);
            case ECellTextType.DdeLink:
                return val.DdeLink(myCellDef, smRowIndex, smColIndex);
            case ECellTextType.RtdLink:
                return val.RtdLink(myCellDef, smRowIndex, smColIndex);

            default:
                return string.Empty;
        }
    }

    private string GetFlatCellHeaderText(FlatPosition pos, ECellTextType textType) {
        int gridRowIndex = pos.RowIndex / myCellDef.NRows;
        int gridColIndex = pos.ColumnIndex / myCellDef.NCols;

        SMValue val = myCalc.GetSMValue(gridRowIndex, gridColIndex);

        int smRowIndex = pos.RowIndex % myCellDef.NRows;
        int smColIndex = pos.ColumnIndex % myCellDef.NCols;

        switch (textType) {
            case ECellTextType.RowHdrText:
                // Row header text appears only on the first sub-row of a value cell and column
                // header text only on its first sub-column, so each label shows once per block;
                // the field caption is taken from the sub-row.
                return (smRowIndex != 0) ? string.Empty : getRowHeaderText(gridRowIndex);
            case ECellTextType.RowHdrDde:
                return (smRowIndex != 0) ? string.Empty : getRowHeaderDdeLink(gridRowIndex);
            case ECellTextType.RowHdrRtd:
                return (smRowIndex != 0) ? string.Empty : getRowHeaderRtdLink(gridRowIndex);

            case ECellTextType.ColHdrText:
                return (smColIndex != 0) ? string.Empty : getColumnHeaderText(gridColIndex);
            case ECellTextType.ColHdrDde:
                return (smColIndex != 0) ? string.Empty : getColumnHeaderDdeLink(gridColIndex);
            case ECellTextType.ColHdrRtd:
                return (smColIndex != 0) ? string.Empty : getColumnHeaderRtdLink(gridColIndex);

            case ECellTextType.RowFieldHdr:
                return myCellDef[smRowIndex].Caption;

            default:
                return string.Empty;
        }
    }

    private string GetFlatCellText(FlatPosition pos, ECellTextType textType) {
        // Content and link kinds read the value; every header kind reads labels; anything else is
        // empty.
        switch (textType) {
            case ECellTextType.Content:
            case ECellTextType.DdeLink:
            case ECellTextType.RtdLink:
                return GetFlatCellValueText(pos, textType);

            case ECellTextType.RowHdrText:
            case ECellTextType.RowHdrDde:
            case ECellTextType.RowHdrRtd:
            case ECellTextType.ColHdrText:
            case ECellTextType.ColHdrDde:
            case ECellTextType.ColHdrRtd:
            case ECellTextType.RowFieldHdr:
                return GetFlatCellHeaderText(pos, textType);

            default:
                return string.Empty;
        }
    }

    private ECellTextType getRowHdrTypeFor(ECellTextType textType) {
        // Matches the row header kind to the content kind, so DDE copies get DDE row headers and
        // RTD copies get RTD ones; plain text uses text headers.
        switch (textType) {
            case ECellTextType.DdeLink:
                return ECellTextType.RowHdrDde;
            case ECellTextType.RtdLink:
                return ECellTextType.RowHdrRtd;
            default:
                return ECellTextType.RowHdrText;
        }
    }

    private ECellTextType getColHdrTypeFor(ECellTextType textType) {
        switch (textType) {
            case ECellTextType.DdeLink:
                return ECellTextType.ColHdrDde;
            case ECellTextType.RtdLink:
                return ECellTextType.ColHdrRtd;
            default:
                return ECellTextType.ColHdrText;
        }
    }

    private FlatPositionCollection GetFlatSelection() {
        // Each selected value cell becomes an NRows by NCols block. Example: with NRows 3 and
        // NCols 2, grid cell (1, 3) is matrix column 2 and adds flat rows 3 to 5 and columns 4 to
        // 5.
        FlatPositionCollection ret = new FlatPositionCollection();
        foreach (CellPosition gridCP in myGrid.GetSelectedCells()) {
            int gridRowIndex = gridCP.RowIndex;
            int gridColIndex = gridCP.ColumnIndex - 1; // Grid has extra row header column

            // Row headers don't count as part of flat selection
            if (gridColIndex < 0) {
                continue;
            }

            // Expand each grid cell position into its flattend list of cell positions
            int minFlatRow = gridRowIndex * myCellDef.NRows;
            int maxFlatRow = minFlatRow + myCellDef.NRows - 1;
            int minFlatCol = gridColIndex * myCellDef.NCols;
            int maxFlatCol = minFlatCol + myCellDef.NCols - 1;
            ret.AddRange(minFlatRow, maxFlatRow, minFlatCol, maxFlatCol);
        }
        return ret;
    }

    private string getFlatSelectionAsString(ECellTextType textType, bool includeHeader) {
        // Writes tab-separated lines over the selection's bounding range. With headers, each data
        // line starts with the row header and field caption, and the header line starts with two
        // empty cells so titles line up: tab, tab, H1, tab, H2 above R, tab, F, tab, V1, tab, V2.
        // An empty selection gives an empty string, or a single tab and line break with headers.
        FlatPositionCollection flatSel = GetFlatSelection();
        FlatRange range = flatSel.Range;

        System.Text.StringBuilder ret = new System.Text.StringBuilder();
        // Header row (if needed)
        if (includeHeader) {
            // Firstline of header
            ret.Append("\t"); // (for row field names)
            for (int flatColIndex = range.MinColumn; flatColIndex <= range.MaxColumn; ++flatColIndex) {
                // Item might be not selected, that's ok (it's just clutter)
                int selRowIndex = flatSel.AnyRowIndexFor(flatColIndex);
                if (selRowIndex < 0) {
                    continue;
                }
                FlatPosition pos = new FlatPosition(selRowIndex, flatColIndex);
                string colLine = "\t" + GetFlatCellText(pos, getColHdrTypeFor(textType));
                ret.Append(colLine);
            }
            ret.AppendLine();
        }
        for (int flatRowIndex = range.MinRow; flatRowIndex <= range.MaxRow; ++flatRowIndex) {
            // Counts positions written on this line; it decides both the row-title prefix and the
            // tab separators, and a line with no selected position is not written at all.
            int nCols = 0;
            for (int flatColIndex = range.MinColumn; flatColIndex <= range.MaxColumn; ++flatColIndex) {
                FlatPosition pos = new FlatPosition(flatRowIndex, flatColIndex);
                if (flatSel.Contains(pos)) {
                    // For first column in row, write row header first
                    if (includeHeader && nCols == 0) {
                        string title = GetFlatCellText(pos, getRowHdrTypeFor(textType)) + "\t" + GetFlatCellText(pos, ECellTextType.RowFieldHdr) + "\t";
                        ret.Append(title);
                    }
                    // Separate any but first column in row with a tab
                    if (nCols++ > 0) {
                        ret.Append("\t");
                    }
                    ret.Append(GetFlatCellText(pos, textType));
                }
            }
            if (nCols > 0) {
                ret.AppendLine();
            }
        }

        return ret.ToString();
    }

    private void copyFlatSelectionToClipboard(ECellTextType textType, bool includeHeader) {
        string selAsString = getFlatSelectionAsString(textType, includeHeader);
        // Clipboard failures are caught and reported through a dialog on the grid's form instead
        // of propagating.
        try {
            ClipboardWrapper.SetDataObject(selAsString, true);
        } catch {
            DataExchangeExceptionDialog.Execute(myGrid.FindForm());
        }
    }

    private bool isRowHeaderCell(CellPosition cp) {
        return cp.ColumnIndex == 0;
    }
    #endregion

    #region Clipboard
    public void CopySelectionToClipboardAsText(bool includeHdr) {
            // Content text of each selected field, tab-separated, optionally with row and column
            // headers.
            copyFlatSelectionToClipboard(ECellTextType.Content, includeHdr);
    }

    public void CopySelectionToClipboardAsLink(bool includeHdr) {
        copyFlatSelectionToClipboard(ECellTextType.DdeLink, includeHdr);
    }

    public void CopySelectionToClipboardAsRtdLink(bool includeHdr) {
        copyFlatSelectionToClipboard(ECellTextType.RtdLink, includeHdr);
    }
    #endregion

    #region Drag n Drop
    DataObject IGridCellDnDSource.GetDataTransferObject(GridControl src, SPositionInfo positionInfo) {
        // Dragging starts only from a cell that has a formula; the data then carries every
        // selected formula, not just the dragged one, each as a DESymbolInfo built from the same
        // string three times. No formulas in the selection means no drag.
        string cellSym = getSymbolAt(positionInfo);
        if (String.IsNullOrEmpty(cellSym)) {
            return null;
        }
        DESymbols symbols = new DESymbols();
        string[] selectedSyms = getSelectedSymbols();
        foreach (string sym in selectedSyms) {
            symbols.Add(new DESymbolInfo(sym, sym, sym));
        }
        if (symbols.Count == 0) {
            return null;
        }
        return new DataObject(DEFormats.DESymbolFormat, symbols);
    }
    #endregion
}
}
