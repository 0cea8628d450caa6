/*
 * Builds the WinForms menu items for the quotes grid's context menu and menu bar, and handles
 * mouse input on the grid. Small get...MenuItem builders each make one item whose text, Checked
 * and Enabled state come from current settings and the clicked SPositionInfo. get...MenuItems
 * methods collect them into arrays, and append...MenuItems methods add those arrays under a parent
 * item and return a flag used as that parent's Visible state. GetContextMenuItems combines these
 * sections with symbol, parent-form and split items into the right-click menu, while
 * GetEditMenuItems and GetViewMenuItems build the menu bar from the grid's selected cell. The
 * mouse handlers sort on a header double-click, feed cell references to an active formula editor,
 * send symbol links and keep the grid tooltip current.
 */
namespace DalleZo.Avalanche.QuotesPlugIn;

using System;
using AvalancheResources;
using DalleZo.Avalanche.Grid;

public partial class QDataSource :
    IGridDataSource,
    IGridMixedSource,
    IGridRowSource,
    IGridCellSource,
    IGridContextMenuSource,
    IGridInPlaceEditSource,
    IGridFontSizeFitter,
    IGridSystemDnDHandler {

    /// <summary>
    /// Builds the "Column" delete entry. For a valid column its caption gets the column title
    /// appended, and it is disabled only for column index 0. For an invalid position it keeps the
    /// bare caption and is disabled.
    /// </summary>
    private System.Windows.Forms.MenuItem getDeleteColumnMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Column", new System.EventHandler(this.cmenuDeleteColumn));

        if (posInfo.isColValid) {
            result.Text = result.Text + " " + this.getColumnTitle(posInfo);
            result.Enabled = (posInfo.colIndex != 0);
        } else {
            result.Enabled = false;
        }/* if */
        return result;
    }/* private System.Windows.Forms.MenuItem getDeleteColumnMenuItem */


    /// <summary>
    /// Returns a fresh three-item array in a fixed order: selected symbols, selected rows, then the
    /// column entry built above.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getDeleteMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[3];

        result[0] = getDeleteSelectedSymbolsMenuItem(posInfo);
        result[1] = getDeleteSelectedRowsMenuItem(posInfo);
        result[2] = getDeleteColumnMenuItem(posInfo);
        return result;
    }/* private System.Windows.Forms.MenuItem[] getDeleteMenuItems */

    /// <summary>
    /// Wraps the three delete entries in a "&amp;Delete" submenu for the Edit menu bar. The
    /// ampersand marks D as the access key.
    /// </summary>
    private System.Windows.Forms.MenuItem getDeleteMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        return new System.Windows.Forms.MenuItem("&Delete", getDeleteMenuItems(posInfo));
    }/* private System.Windows.Forms.MenuItem getDeleteMenuItem */

    /// <summary>
    /// Appends the delete entries directly under the given item, for the context menu's "Delete"
    /// entry. Its return value becomes that entry's Visible state.
    /// </summary>
    private bool appendDeleteMenuItems(System.Windows.Forms.MenuItem item, DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem[] menuItems = this.getDeleteMenuItems(posInfo);
        if (menuItems == null)
            return false;

        // Calls getDeleteMenuItems a second time, so the appended items are new instances rather
        // than the ones checked for null above.
        item.MenuItems.AddRange(this.getDeleteMenuItems(posInfo));
        return true;
    }/* private bool appendDeleteMenuItems */

    private System.Windows.Forms.MenuItem getThemesDialogMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        return new System.Windows.Forms.MenuItem("Customize...", new EventHandler(this.cmenuProperties));
    }/* private System.Windows.Forms.MenuItem getThemesDialogMenuItem */

    /// <summary>
    /// Lists every theme name in sorted order, followed by a separator and "Customize...". For two
    /// themes the array holds 4 items: indices 0 and 1 are theme names, 2 is the separator and 3
    /// opens the dialog.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getThemesMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        string[] themeNames = this.myThemeCollection.GetAllNames();
        // Sorting makes the menu order independent of the order the theme collection returns its
        // names in.
        System.Array.Sort(themeNames);
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[themeNames.Length + 2];

        for (int i = 0; i < themeNames.Length; i++) {
            // Every theme entry shares one click handler, so the handler has to identify the theme
            // from the clicked item rather than from separate delegates.
            result[i] = new System.Windows.Forms.MenuItem(themeNames[i], new System.EventHandler(this.cmenuQuickSetTheme));
        }/* for i */

        result[themeNames.Length] = getSeparatorMenuItem();
        result[themeNames.Length + 1] = this.getThemesDialogMenuItem(posInfo);
        return result;
    }/* private System.Windows.Forms.MenuItem[] getThemesMenuItems */

    private System.Windows.Forms.MenuItem getThemesMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        return new System.Windows.Forms.MenuItem("Display Settings", this.getThemesMenuItems(posInfo));
    }/* private System.Windows.Forms.MenuItem getThemesMenuItem */

    /// <summary>
    /// Always returns true, so a parent using this result as its Visible state is always shown.
    /// </summary>
    private bool appendPropertiesMenuItems(System.Windows.Forms.MenuItem item, DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        item.MenuItems.AddRange(this.getThemesMenuItems(posInfo));
        return true;
    }/* private bool appendPropertiesMenuItems */

    /// <summary>
    /// Returns the column manager's names as-is; unlike the quick-set menu below, this result is
    /// not sorted here.
    /// </summary>
    public string[] GetAllColumnSetNames() {
        return myColumnManager.GetAllColumnSetNames();
    }/* public string[] GetAllColumnSetNames */

    /// <summary>
    /// Makes one item per column set, sorted by name. An item is checked when the grid's current
    /// column collection has the same content as that set. Matching is by content, not by name, so
    /// every set whose content matches is checked, and none are checked after the columns have been
    /// customized away from all sets.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetQuickSetColumnsMenuItems() {
        string[] columnSetNames = this.myColumnManager.GetAllColumnSetNames();
        System.Array.Sort(columnSetNames);
        // Sized exactly to the set count, so an empty manager yields an empty array.
        // getColumnMenuItems relies on that to drop its separator.
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[columnSetNames.Length];

        // Look up current column set, and set its index as the selected one
        QColumnCollection curCollection = getCurColumnCollection();

        int i = 0;
        foreach (string columnSetName in columnSetNames) {
            result[i] = new System.Windows.Forms.MenuItem(columnSetName, new System.EventHandler(this.cmenuQuickSetColumns));
            result[i].Checked = curCollection.IsEqualContent(myColumnManager[columnSetName]);
            i++;
        }/* foreach */

        return result;
    }/* public System.Windows.Forms.MenuItem[] GetQuickSetColumnsMenuItems */

    /// <summary>
    /// Puts the quick-set items first, then a separator, then "Customize...". With three sets
    /// itemCount is 5: indices 0 to 2 are sets, 3 is the separator and 4 is Customize. With no sets
    /// itemCount is 1 and only Customize remains, so the menu never starts with a bare separator.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getColumnMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem[] quickSetItems = this.GetQuickSetColumnsMenuItems();
        System.Windows.Forms.MenuItem propertiesMenuItem = new System.Windows.Forms.MenuItem("Customize...", new EventHandler(cmenuSelectColumns));

        bool hasQuickSetItems = quickSetItems.Length > 0;
        int itemCount = hasQuickSetItems ? quickSetItems.Length + 2 : 1;
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[itemCount];

        if (hasQuickSetItems) {
            quickSetItems.CopyTo(result, 0);
            result[itemCount - 2] = getSeparatorMenuItem();
        }/* if */
        result[itemCount - 1] = propertiesMenuItem;
        return result;
    }/* private System.Windows.Forms.MenuItem[] getColumnMenuItems */

    /// <summary>
    /// Entry point for the menu bar. It works on the grid's selected cell rather than a clicked
    /// position, and stores that position in cmenuPosInfo before building.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetColumnMenuItems() {
        this.cmenuPosInfo = this.myGrid.SelectedCellPositionInfo;
        return this.getColumnMenuItems(this.myGrid.SelectedCellPositionInfo);
    }/* public System.Windows.Forms.MenuItem[] GetColumnMenuItems */

    private bool appendColumnMenuItems(System.Windows.Forms.MenuItem item, DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        item.MenuItems.AddRange(this.getColumnMenuItems(posInfo));
        return true;
    }/* private bool appendColumnMenuItems */

    /// <summary>
    /// Checked mirrors the AutoFitColumns setting. The three items below it enable or disable
    /// themselves from the same setting.
    /// </summary>
    private System.Windows.Forms.MenuItem getAutoFitColumnsMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Auto Fit Columns", new EventHandler(this.cmenuAutoFitColumns));
        result.Checked = this.AutoFitColumns;
        return result;
    }/* private System.Windows.Forms.MenuItem getAutoFitColumnsMenuItem */

    /// <summary>
    /// Manual one-time fitting is offered only when continuous auto-fit is off, since auto-fit
    /// already keeps columns fitted.
    /// </summary>
    private System.Windows.Forms.MenuItem getFitColumnsMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Fit Columns To Window Once", new EventHandler(this.cmenuAutoFitColumnsOnce));
        result.Enabled = !this.AutoFitColumns;
        return result;
    }/* private System.Windows.Forms.MenuItem getFitColumnsMenuItem */

    /// <summary>
    /// Caption becomes "Column &lt;title&gt;", or "Column " with a trailing space when the title is
    /// empty. The item is enabled only with auto-fit off and a valid column under the position.
    /// </summary>
    private System.Windows.Forms.MenuItem getAutoSizeColumnMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Column " + this.getColumnTitle(posInfo), new EventHandler(this.cmenuAutoSizeColumn));
        result.Enabled = !this.AutoFitColumns && posInfo.isColValid;
        return result;
    }/* private System.Windows.Forms.MenuItem getAutoSizeColumnMenuItem */

    private System.Windows.Forms.MenuItem getAutoSizeAllColumnsMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        return new System.Windows.Forms.MenuItem("Best Fit", new EventHandler(this.cmenuAutoSizeAllColumns));
    }/* private System.Windows.Forms.MenuItem getAutoSizeAllColumnsMenuItem */

    /// <summary>
    /// Flips AutoFitFont. The resulting effect on the grid depends on that property's setter.
    /// </summary>
    private void cmenuAutoFitFont(object sender, System.EventArgs e) {
        this.AutoFitFont = !this.AutoFitFont;
    }
    /// <summary>
    /// Font resizing is tied to auto-fit: the item is enabled only while AutoFitColumns is on,
    /// though its check mark shows AutoFitFont either way.
    /// </summary>
    private System.Windows.Forms.MenuItem getAutoFitFontMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Resize Font", new EventHandler(this.cmenuAutoFitFont));
        result.Enabled = this.AutoFitColumns;
        result.Checked = this.AutoFitFont;
        return result;
    }/* private System.Windows.Forms.MenuItem getAutoFitFontMenuItem */

    /// <summary>
    /// Fixed six-slot layout: the per-column and one-time fit items, a separator, then Best Fit,
    /// the auto-fit toggle and the font toggle.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getAutoSizeMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[6];
        result[0] = this.getAutoSizeColumnMenuItem(posInfo);
        result[1] = this.getFitColumnsMenuItem(posInfo);
        result[2] = getSeparatorMenuItem();
        result[3] = this.getAutoSizeAllColumnsMenuItem(posInfo);
        result[4] = this.getAutoFitColumnsMenuItem(posInfo);
        result[5] = this.getAutoFitFontMenuItem(posInfo);
        return result;
    }/* private System.Windows.Forms.MenuItem[] getAutoSizeMenuItems */

    private System.Windows.Forms.MenuItem getAutoSizeMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        return new System.Windows.Forms.MenuItem("Auto Size", this.getAutoSizeMenuItems(posInfo));
    }/* private System.Windows.Forms.MenuItem getAutoSizeMenuItem */

    private bool appendAutoSizeMenuItems(System.Windows.Forms.MenuItem item, DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        item.MenuItems.AddRange(this.getAutoSizeMenuItems(posInfo));
        return true;
    }/* private bool appendAutoSizeMenuItems */

    /// <summary>
    /// Returns the record field's Name for the column, or an empty string when the position has no
    /// column object or the column has no field. Callers test Length &gt; 0 to decide whether
    /// sorting or a caption suffix applies. A non-null colExtId that is not an SQColumn makes the
    /// cast throw InvalidCastException.
    /// </summary>
    private string getColumnTitle(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        if (posInfo.colExtId != null) {
            SQColumn sqColumn = (SQColumn)posInfo.colExtId;
            if (sqColumn.fld != null) {
                return sqColumn.fld.Name;
            }/* if */
        }/* if */
        return "";
    }/* private string getColumnTitle */

    /// <summary>
    /// Builds a nested "Sort" submenu for the View menu bar. With a title the parent reads "Sort by
    /// &lt;title&gt;"; without one the whole submenu is disabled, while its children stay enabled.
    /// </summary>
    private System.Windows.Forms.MenuItem getSortMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        string columnTitle = this.getColumnTitle(posInfo);
        bool hasColumnTitle = columnTitle.Length > 0;

        System.Windows.Forms.MenuItem subItemAscending = new System.Windows.Forms.MenuItem("Ascending", new System.EventHandler(cmenuSortAscending));
        System.Windows.Forms.MenuItem subItemDescending = new System.Windows.Forms.MenuItem("Descending", new System.EventHandler(cmenuSortDescending));

        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Sort", new System.Windows.Forms.MenuItem[] { subItemAscending, subItemDescending });

        if (hasColumnTitle) {
            result.Text = result.Text + " by " + columnTitle;
        } else {
            result.Enabled = false;
        }

        return result;
    }/* private System.Windows.Forms.MenuItem getSortMenuItem */

    /// <summary>
    /// Context-menu variant: instead of nesting, it adds the two sort commands straight under the
    /// given item. Each command carries the column title, or is disabled when there is none. It
    /// always returns true, so GetContextMenuItems then gates the parent with posInfo.isColValid.
    /// </summary>
    private bool appendSortMenuItems(System.Windows.Forms.MenuItem item, DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        string columnTitle = this.getColumnTitle(posInfo);
        System.Windows.Forms.MenuItem subItemAscending = new System.Windows.Forms.MenuItem("Ascending", new System.EventHandler(cmenuSortAscending));
        System.Windows.Forms.MenuItem subItemDescending = new System.Windows.Forms.MenuItem("Descending", new System.EventHandler(cmenuSortDescending));
        if (columnTitle.Length == 0) {
            subItemAscending.Enabled = false;
            subItemDescending.Enabled = false;
        } else {
            subItemAscending.Text = subItemAscending.Text + " by " + columnTitle;
            subItemDescending.Text = subItemDescending.Text + " by " + columnTitle;
        }/* if */
        item.MenuItems.Add(subItemAscending);
        item.MenuItems.Add(subItemDescending);
        return true;
    }/* private bool appendSortMenuItems */

    private System.Windows.Forms.MenuItem getLocalViewAbbreviatedColumnHeadersMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Abbreviated Column Headers", new System.EventHandler(cmenuToggleAbbreviatedColumnHeaders));
        result.Checked = this.AbbreviatedColumnHeaders;
        return result;
    }/* private System.Windows.Forms.MenuItem getLocalViewAbbreviatedColumnHeadersMenuItem */

    /// <summary>
    /// The check marks are read from live grid and form state when the item is built. A menu kept
    /// open across changes needs rebuilding to stay accurate, which LocalViewMenuItems_Popup does.
    /// </summary>
    private System.Windows.Forms.MenuItem getLocalViewRowHeadersMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Row headers", new System.EventHandler(cmenuToggleRowHeadersVisible));
        result.Checked = this.myGrid.RowHeaderVisible;
        return result;
    }/* private System.Windows.Forms.MenuItem getLocalViewRowHeadersMenuItem */

    /// <summary>
    /// The check mark is inverted from HideScrollbars so that checked means scrollbars are shown.
    /// The Tabs item below does the same with HideTabControl.
    /// </summary>
    private System.Windows.Forms.MenuItem getLocalViewScrollbarsMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Scrollbars", new System.EventHandler(cmenuViewHideScrollbars));
        result.Checked = !this.myGrid.HideScrollbars;
        return result;
    }/* private System.Windows.Forms.MenuItem getLocalViewScrollbarsMenuItem */

    private System.Windows.Forms.MenuItem getLocalViewTabsMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Tabs", new System.EventHandler(cmenuViewHideTab));
        // Reads QuotesParentForm, which is null when the grid is not hosted in a QuotesPlugInForm;
        // dereferencing it then throws. The Contract Name item below reads the same property.
        result.Checked = !this.QuotesParentForm.HideTabControl;
        return result;
    }/* private System.Windows.Forms.MenuItem getLocalViewTabsMenuItem */

    private System.Windows.Forms.MenuItem getShowLongErgonomicNameMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {

        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Contract Name", new System.EventHandler(cmenuShowLongErgonomicName));
        result.Checked = QuotesParentForm.ShowLongErgonomicName;
        return result;
    }/* private System.Windows.Forms.MenuItem getShowLongErgonomicNameMenuItem */

    private System.Windows.Forms.MenuItem getShowExpandedExpressionsMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("Expanded Expressions", new System.EventHandler(cmenuShowExpandedExpressions));
        result.Checked = this.ShowExpandedExpressions;
        return result;
    }/* private System.Windows.Forms.MenuItem getShowExpandedExpressionsMenuItem */

    /// <summary>
    /// The six view toggles in display order. getViewMenuItems repeats the same six calls as its
    /// first six entries, so a change here usually belongs there too.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getLocalViewMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[6];
        result[0] = this.getLocalViewAbbreviatedColumnHeadersMenuItem(posInfo);
        result[1] = this.getLocalViewRowHeadersMenuItem(posInfo);
        result[2] = this.getLocalViewScrollbarsMenuItem(posInfo);
        result[3] = this.getLocalViewTabsMenuItem(posInfo);
        result[4] = this.getShowLongErgonomicNameMenuItem(posInfo);
        result[5] = this.getShowExpandedExpressionsMenuItem(posInfo);
        return result;
    }/* private System.Windows.Forms.MenuItem[] getLocalViewMenuItems */

    /// <summary>
    /// Returns the hosting QuotesPlugInForm's own items, or an empty array when the grid sits in
    /// another kind of form or in none. Callers still test for null because the form's method may
    /// return it.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getParentFormMenuItems() {
        QuotesPlugInForm customForm = this.ParentForm as QuotesPlugInForm;
        if (customForm != null) {
            return customForm.GetAvalancheFormMenuItems();
        }

        return new System.Windows.Forms.MenuItem[0];
    }/* private System.Windows.Forms.MenuItem[] getParentFormMenuItems */

    /// <summary>
    /// Rebuilds the submenu's children each time it opens, from the currently selected cell rather
    /// than the position captured when the item was created.
    /// </summary>
    private void LocalViewMenuItems_Popup(object sender, EventArgs e) {
        // Blush up whatever we need next to show... since this is a popup handler,
        // there may have been something that changed between the times that
        // the user right-clicked, and since the GetContextMenuItems need to be
        // invoked (popup menu handler)...
        this.cmenuPosInfo = this.myGrid.SelectedCellPositionInfo;
        // The handler assumes it is attached only to a MenuItem, as getLocalViewMenuItem does; any
        // other sender makes the cast throw.
        System.Windows.Forms.MenuItem menuItem = (System.Windows.Forms.MenuItem)sender;
        // Clearing before AddRange keeps repeated openings from stacking duplicate copies of the
        // six toggles.
        menuItem.MenuItems.Clear();
        menuItem.MenuItems.AddRange(this.getLocalViewMenuItems(this.myGrid.SelectedCellPositionInfo));
    }/* private void LocalViewMenuItems_Popup */

    /// <summary>
    /// The item is created with children already in place so it shows an arrow and can open. The
    /// Popup handler then replaces those children on every opening.
    /// </summary>
    private System.Windows.Forms.MenuItem getLocalViewMenuItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem("&View", this.getLocalViewMenuItems(posInfo));
        result.Popup += new EventHandler(this.LocalViewMenuItems_Popup);
        return result;
    }/* private System.Windows.Forms.MenuItem getLocalViewMenuItem */

    /// <summary>
    /// Adds the six view toggles, then a separator followed by the analytics and previous-prices
    /// quick-select items when at least one of them is visible. Both are added even if only one is
    /// visible, and the hidden one simply stays hidden, so the separator appears only when
    /// something follows it.
    /// </summary>
    private bool appendLocalViewMenuItems(System.Windows.Forms.MenuItem item, DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        item.MenuItems.AddRange(getLocalViewMenuItems(posInfo));

        // Determine whether to show pre-session history count menu item
        System.Windows.Forms.MenuItem itemPrevPricesCount = this.getPrevPricesCountQuickSelectMenuItem();
        System.Windows.Forms.MenuItem itemQuickAnalytics = this.getQuickSelectAnalyticsMenuItem();
        if (itemPrevPricesCount.Visible || itemQuickAnalytics.Visible) {
            item.MenuItems.Add(getSeparatorMenuItem());
            item.MenuItems.Add(itemQuickAnalytics);
            item.MenuItems.Add(itemPrevPricesCount);
        }/* if */
        return true;
    }/* private bool appendLocalViewMenuItems */

    /// <summary>
    /// Delegates to the local-view builder and ignores its result, always reporting the parent as
    /// visible.
    /// </summary>
    private bool appendTestMenuItems(System.Windows.Forms.MenuItem item, DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        this.appendLocalViewMenuItems(item, posInfo);
        return true;
    }/* private bool appendTestMenuItems */

    /// <summary>
    /// Wraps GetContextMenuItems in a new ContextMenu, so each call builds a complete, independent
    /// menu for the given position.
    /// </summary>
    public System.Windows.Forms.ContextMenu CreateContextMenu(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        return new System.Windows.Forms.ContextMenu(this.GetContextMenuItems(posInfo));
    }/* public System.Windows.Forms.ContextMenu CreateContextMenu */

    /// <summary>
    /// Returns null, meaning the data source contributes no File menu items; callers must handle a
    /// null array.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetFileMenuItems() {
        return null;
    }/* public System.Windows.Forms.MenuItem[] GetFileMenuItems */

    /// <summary>
    /// Builds the Edit menu bar from the grid's selected cell. An ArrayList is used because the
    /// leading edit-row item and its separator are optional.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetEditMenuItems() {
        DalleZo.Avalanche.Grid.SPositionInfo posInfo = this.myGrid.SelectedCellPositionInfo;
        System.Collections.ArrayList items = new System.Collections.ArrayList();
        System.Windows.Forms.MenuItem itemEditRow = this.getEditRowMenuItem(posInfo);
        // The edit-row entry and its separator are added only when the builder returns a visible
        // item, so the menu does not start with an empty separator group.
        if (itemEditRow != null && itemEditRow.Visible) {
            items.Add(itemEditRow);
            items.Add(getSeparatorMenuItem());
        }
        items.Add(getEditSelectAllMenuItem(posInfo));
        items.Add(getSeparatorMenuItem());
        items.Add(getEditCopyMenuItem(posInfo));
        items.Add(getEditCutMenuItem(posInfo));
        items.Add(getEditPasteMenuItem(posInfo));
        items.Add(getSeparatorMenuItem());
        items.Add(getEditCopyAsTextMenuItem(posInfo));
        items.Add(getEditCopyAsTextWithColumnHeadersMenuItem(posInfo));
        items.Add(getEditCopyLinkMenuItem(posInfo));
        items.Add(getRtdMenuItemEx(posInfo));
        items.Add(getEditCopyRtdLinkWithColumnHeadersMenuItem(posInfo));
        items.Add(getSeparatorMenuItem());
        items.Add(getDeleteMenuItem(posInfo));
        // ToArray with the element type produces a typed MenuItem[] instead of object[].
        return (System.Windows.Forms.MenuItem[])items.ToArray(typeof(System.Windows.Forms.MenuItem));
    }/* public System.Windows.Forms.MenuItem[] GetEditMenuItems */

    /// <summary>
    /// Fixed 13-slot layout for the View menu bar: the six view toggles, a separator, the Auto
    /// Size, Display Settings and Sort submenus, a separator, and the two quick-select items.
    /// Unlike the context menu, the quick-select items are always included, and their own Visible
    /// flags decide whether they show.
    /// </summary>
    private System.Windows.Forms.MenuItem[] getViewMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[13];
        result[0] = this.getLocalViewAbbreviatedColumnHeadersMenuItem(posInfo);
        result[1] = this.getLocalViewRowHeadersMenuItem(posInfo);
        result[2] = this.getLocalViewScrollbarsMenuItem(posInfo);
        result[3] = this.getLocalViewTabsMenuItem(posInfo);
        result[4] = this.getShowLongErgonomicNameMenuItem(posInfo);
        result[5] = this.getShowExpandedExpressionsMenuItem(posInfo);
        result[6] = this.getSeparatorMenuItem();
        result[7] = this.getAutoSizeMenuItem(posInfo);
        result[8] = this.getThemesMenuItem(posInfo);
        result[9] = this.getSortMenuItem(posInfo);
        result[10] = this.getSeparatorMenuItem();
        result[11] = this.getQuickSelectAnalyticsMenuItem();
        result[12] = this.getPrevPricesCountQuickSelectMenuItem();
        return result;
    }/* private System.Windows.Forms.MenuItem[] getViewMenuItems */

    /// <summary>
    /// Like GetColumnMenuItems, it records the selected cell in cmenuPosInfo and builds from that
    /// same position.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetViewMenuItems() {
        this.cmenuPosInfo = this.myGrid.SelectedCellPositionInfo;
        return this.getViewMenuItems(this.myGrid.SelectedCellPositionInfo);
    }/* public System.Windows.Forms.MenuItem[] GetViewMenuItems */

    /// <summary>
    /// Returns null for rows that are not QInstrument, such as title or expression rows, so callers
    /// must check before using the definition.
    /// </summary>
    private FormatDefinition GetFormatDefinitionAtRow(int rowIndex) {
        QInstrument instrumentAtRow = this.getRowObject(rowIndex) as QInstrument;
        if (instrumentAtRow == null)
            return null;
        return instrumentAtRow.GetFormatDefinition();
    }/* private FormatDefinition GetFormatDefinitionAtRow */

    /// <summary>
    /// Each non-null piece is prefixed with a newline so that concatenated results each start on
    /// their own line. A null result contributes nothing.
    /// </summary>
    private string getPriceFormattingInfo(QInstrument instrument, object colExtId) {
        string priceFormatInfo = instrument.GetPriceFormattingInfo(colExtId);
        return priceFormatInfo == null ? "" : ('\n' + priceFormatInfo);
    }/* private string getPriceFormattingInfo */

    /// <summary>
    /// Collects formatting info for every grid column in the Columns collection's order. Columns
    /// whose info is null add nothing, so the result can be empty.
    /// </summary>
    private string getAllPricesFormattingInfo(QInstrument instrument) {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        for (int iCol = 0; iCol < this.myGrid.Columns.Count; iCol++) {
            DalleZo.Avalanche.Grid.GridColumnHeader column = this.myGrid.Columns[iCol];
            builder.Append(this.getPriceFormattingInfo(instrument, column.ExtId));
        }/* for iCol */

        return builder.ToString();
    }/* private string getAllPricesFormattingInfo */

    /// <summary>
    /// Shows a message box for the selected row's instrument. The body is the format definition's
    /// description plus per-column formatting lines, with the lines omitted while raw prices are
    /// shown. Rows that are not instruments produce no message.
    /// </summary>
    private void cmenuDescribeFormat(object source, System.EventArgs e) {
        QInstrument instrumentAtRow = this.getRowObject(this.myGrid.SelectedRow) as QInstrument;
        if (instrumentAtRow != null) {
            string prefix = "Format definition for " + instrumentAtRow.ShortErgonomicName;
            string mainMessage = instrumentAtRow.GetFormatDefinition().Describe();
            object colExtId = this.myGrid.Columns[this.myGrid.SelectedColumn].ExtId;
            string formattingMessage = this.myShowRawPrices ? "" : this.getAllPricesFormattingInfo(instrumentAtRow);
            string messageToShow = mainMessage + formattingMessage;
            System.Windows.Forms.MessageBox.Show(messageToShow, prefix);
        }/* if */
    }/* private void cmenuDescribeFormat */

    /// <summary>
    /// Toggles ShowRawPrices, which also decides whether cmenuDescribeFormat includes the
    /// per-column formatting lines.
    /// </summary>
    private void cmenuShowRawPrices(object source, System.EventArgs e) {
        this.ShowRawPrices = !this.ShowRawPrices;
    }/* private void cmenuShowRawPrices */

    /// <summary>
    /// Returns null, so GetContextMenuItems adds no Debug submenu.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetDebugContextMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        return null;
    }/* public System.Windows.Forms.MenuItem[] GetDebugContextMenuItems */

    /// <summary>
    /// Assembles the right-click menu in order: symbol view items, the fixed sections, the parent
    /// form's items, Display Settings, an optional Debug submenu, and finally split items placed at
    /// the very front.
    /// </summary>
    public System.Windows.Forms.MenuItem[] GetContextMenuItems(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        System.Windows.Forms.MenuItem itemView = new System.Windows.Forms.MenuItem("View");
        this.appendLocalViewMenuItems(itemView, posInfo);

        System.Windows.Forms.MenuItem itemColumns = new System.Windows.Forms.MenuItem("Columns");
        // Each section's Visible state is the return value of its append method. The column,
        // delete, auto-size and sort appenders always return true.
        itemColumns.Visible = this.appendColumnMenuItems(itemColumns, posInfo);

        System.Windows.Forms.MenuItem itemEdit = new System.Windows.Forms.MenuItem("Edit");
        itemEdit.Visible = this.appendEditMenuItems(itemEdit, posInfo);

        System.Windows.Forms.MenuItem itemRtd = this.getRtdMenuItemEx(posInfo);

        System.Windows.Forms.MenuItem itemInsert = new System.Windows.Forms.MenuItem("Insert");
        itemInsert.Visible = this.appendInsertMenuItems(itemInsert, posInfo);

        System.Windows.Forms.MenuItem itemDelete = new System.Windows.Forms.MenuItem("Delete");
        itemDelete.Visible = this.appendDeleteMenuItems(itemDelete, posInfo);

        System.Windows.Forms.MenuItem itemAutoSize = new System.Windows.Forms.MenuItem("Auto size");
        itemAutoSize.Visible = this.appendAutoSizeMenuItems(itemAutoSize, posInfo);

        System.Windows.Forms.MenuItem itemSort = new System.Windows.Forms.MenuItem("Sort");
        itemSort.Visible = this.appendSortMenuItems(itemSort, posInfo);
        // Sort stays visible but is enabled only over a valid column. Its children were already
        // disabled by appendSortMenuItems when the column has no title.
        if (itemSort.Visible) {
            itemSort.Enabled = posInfo.isColValid;
        }/* if */

        System.Windows.Forms.MenuItem itemProperties = new System.Windows.Forms.MenuItem("Display Settings...", new EventHandler(cmenuProperties));
        // A MenuItem whose text is "-" is drawn by WinForms as a separator line.
        System.Windows.Forms.MenuItem itemSeparator = new System.Windows.Forms.MenuItem("-");
        System.Windows.Forms.MenuItem itemTab = new System.Windows.Forms.MenuItem("Tab options");
        itemTab.Visible = this.appendTabOptionsMenuItems(itemTab, posInfo);

        System.Collections.ArrayList symbolItems = new System.Collections.ArrayList();
        IQRow row = getRowObject(posInfo.rowExtId);
        // Symbol entries are offered only when the click is on a valid column or a row header, and
        // the clicked row is a symbol or expression row.
        if (posInfo.isColValid || posInfo.isOverRowHeader) {
            if (row != null && row.IsSymbolOrExpressionRow()) {
                string[] allSymbols = this.GetSelectedSymbolsOrExpressions();
                if (allSymbols.Length > 0) {
                    // A single selection gets that symbol's own view items, with the row object
                    // passed along, and a separator only if any were returned. Multiple selections
                    // get the combined items and a separator unconditionally.
                    if (allSymbols.Length == 1) {
                        System.Windows.Forms.MenuItem[] viewItems = this.getViewSymbolMenuItems(allSymbols[0], posInfo.rowExtId);
                        if (viewItems.Length > 0) {
                            symbolItems.AddRange(viewItems);
                            symbolItems.Add(new System.Windows.Forms.MenuItem("-"));
                        }//if
                    } else {
                        symbolItems.AddRange(this.getViewSymbolsMenuItems(allSymbols));
                        symbolItems.Add(new System.Windows.Forms.MenuItem("-"));
                    }/* if */
                }/* if */
            }
        }

        // This is the same list as symbolItems, not a copy, so the fixed sections are appended
        // after any symbol entries.
        System.Collections.ArrayList allMenuItems = symbolItems;
        allMenuItems.AddRange(new System.Windows.Forms.MenuItem[] { itemView, itemColumns, itemEdit, itemRtd, itemInsert, itemDelete, itemAutoSize, itemSort, itemSeparator, itemTab });

        System.Windows.Forms.MenuItem[] parentFormItems = this.getParentFormMenuItems();
        if (parentFormItems != null && parentFormItems.Length > 0) {
            allMenuItems.Add(new System.Windows.Forms.MenuItem("-"));
            allMenuItems.AddRange(parentFormItems);
        }/* if */

        allMenuItems.Add(new System.Windows.Forms.MenuItem("-"));
        allMenuItems.Add(itemProperties);
        System.Windows.Forms.MenuItem[] debugMenuItems = this.GetDebugContextMenuItems(posInfo);
        if (debugMenuItems != null && debugMenuItems.Length > 0) {
            allMenuItems.Add(new System.Windows.Forms.MenuItem("Debug", debugMenuItems));
        }/* if */

        QControlSet controlSet = this.ParentQControlSet;
        if (controlSet != null && !this.IsSharedSymbolList) {
            System.Windows.Forms.MenuItem[] splitMenuItems = controlSet.GetSplitMenuItems(this);
            // Split items go in front of everything. With two split items they occupy indices 0
            // and 1 and the separator is inserted at index 2, just before the first symbol or View
            // entry. No separator is added when the list is empty. Grids with a shared symbol list
            // or no parent control set skip this step.
            allMenuItems.InsertRange(0, splitMenuItems);
            if (splitMenuItems.Length > 0) {
                allMenuItems.Insert(splitMenuItems.Length, new System.Windows.Forms.MenuItem("-"));
            }
        }

        // Copies into a typed array sized to the final count, since the list holds a varying
        // number of entries.
        System.Windows.Forms.MenuItem[] result = new System.Windows.Forms.MenuItem[allMenuItems.Count];
        allMenuItems.CopyTo(result);
        return result;
    }/* public System.Windows.Forms.MenuItem[] GetContextMenuItems */

    /// <summary>
    /// Reads the static GlobalActiveInPlaceEditor, which can belong to any grid, not necessarily
    /// this one. ContainsGlobalInPlaceEditor compares the two.
    /// </summary>
    private DalleZo.Avalanche.Grid.Utilities.IInPlaceEditor getActiveInPlaceEditor() {
        // The global in-place editor
        return DalleZo.Avalanche.Grid.GridControl.GlobalActiveInPlaceEditor;
    }/* private DalleZo.Avalanche.Grid.Utilities.IInPlaceEditor getActiveInPlaceEditor */

    private InPlaceEditTBBWrapper getActiveSymbolEditor() {
        return this.getActiveInPlaceEditor() as InPlaceEditTBBWrapper;
    }/* private InPlaceEditTBBWrapper getActiveSymbolEditor */

    /// <summary>
    /// Returns the active editor only when it is an InPlaceEditTBBWrapper in formula-editing mode.
    /// Any other editor, or none, yields null.
    /// </summary>
    private InPlaceEditTBBWrapper getActiveFormulaEditor() {
        InPlaceEditTBBWrapper editor = this.getActiveSymbolEditor();
        if (editor != null && editor.IsFormulaEdit) {
            return editor;
        } else {
            return null;
        }/* if */
    }/* private InPlaceEditTBBWrapper getActiveFormulaEditor */

    /// <summary>
    /// True only when this grid has an active in-place editor and that exact instance is the global
    /// one. Reference equality is used, so a different editor of the same kind does not count.
    /// </summary>
    public bool ContainsGlobalInPlaceEditor {
        get {
            if (!this.myGrid.IsInPlaceEditorActive) {
                return false;
            }

            return DalleZo.Avalanche.Grid.GridControl.GlobalActiveInPlaceEditor == this.myGrid.ActiveInPlaceEditor;
        }/* get */
    }/* public bool ContainsGlobalInPlaceEditor */

    public bool ContainsLocalInPlaceEditor {
        get {
            return myGrid.IsInPlaceEditorActive;
        }/* get */
    }/* public bool ContainsLocalInPlaceEditor */

    /// <summary>
    /// Turns the cell into text for a formula. A symbol row gives the normalized symbol, and an
    /// expression row gives its text in parentheses. A field column other than SYMBOL adds
    /// ".&lt;field name&gt;", so a symbol row in a field named Bid gives "&lt;symbol&gt;.Bid". Any
    /// other row, or a position without a column, gives an empty string.
    /// </summary>
    private string ReadCellAsFormulaItem(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        IQRow row = posInfo.rowExtId as IQRow;
        if (row != null && posInfo.colExtId != null && row.IsSymbolOrExpressionRow()) {
            SQColumn sQColumn = (SQColumn)posInfo.colExtId;
            DalleZo.Avalanche.RecordSuite.RecordField recordField = sQColumn.fld;
            bool isValidField = recordField != null && recordField != DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL;
            string str = isValidField ? ("." + recordField.Name) : "";
            if (row.IsSymbolRow()) {
                QInstrument instrument = row as QInstrument;
                string symbol = DalleZo.Utility.SymbolNameEncoder.Normalize(instrument.GetSymbol());
                return isValidField ? (symbol + str) : symbol;
            } else {
                QExpression expression = row as QExpression;
                string expr = "(" + expression.GetExpressionAsString(true) + ")";
                return isValidField ? (expr + str) : expr;
            }
        } else {
            return "";
        }/* if */
    }/* private string ReadCellAsFormulaItem */

    /// <summary>
    /// Returns false when no formula editor is active. Otherwise it appends the clicked cell's
    /// formula text and returns whatever AppendToFormula reports.
    /// </summary>
    private bool updateFormulaEditor(DalleZo.Avalanche.Grid.SPositionInfo posInfo) {
        InPlaceEditTBBWrapper editor = getActiveFormulaEditor();
        if (editor == null) {
            return false;
        }/* if */

        string formulaItem = this.ReadCellAsFormulaItem(posInfo);
        return editor.AppendToFormula(formulaItem);
    }/* private bool updateFormulaEditor */

    private bool isFormulaEditorActive() {
        return this.getActiveFormulaEditor() != null;
    }/* private bool isFormulaEditorActive */

    /// <summary>
    /// WinForms raises MouseDown with Clicks 1 and then Clicks 2 for a double-click, so a
    /// double-click on a cell first runs the single-click branch. The right edge of a column is
    /// excluded from both header and cell handling.
    /// </summary>
    private void gridMouseDownHandler(object sender, System.Windows.Forms.MouseEventArgs e) {
        DalleZo.Avalanche.Grid.SPositionInfo posInfo = this.myGrid.GetPositionInfo(e.X, e.Y);
        // A header double-click sorts by that column using the current direction, then flips
        // isSortAscending, so successive double-clicks alternate ascending and descending.
        if (posInfo.isColValid && posInfo.isOverHeader && !posInfo.isColRightEdge && e.Clicks == 2) {
            this.Sort(posInfo, this.isSortAscending);
            this.isSortAscending = !this.isSortAscending;
        } else if (posInfo.isOverCell && !posInfo.isColRightEdge && e.Clicks == 1) {
            // While a formula is being edited, a single click appends the clicked cell's reference
            // to it instead of sending a symbol link.
            if (this.isFormulaEditorActive()) {
                this.updateFormulaEditor(posInfo);
                return;
            }

            IQRow row = this.getRowObject(posInfo.rowExtId);
            if (row != null && (row is QInstrument || row is QExpression)) {
                string rowSymbol = null;
                if (row is QInstrument) {
                    rowSymbol = ((QInstrument)row).GetSymbol();
                } else {
                    rowSymbol = ((QExpression)row).GetSymbol();
                }
                if (e.Button == System.Windows.Forms.MouseButtons.Left && mySendSymbolLinkDelegate != null && rowSymbol != null) {
                    // Sends the row's symbol on a left single-click with the second argument
                    // false. The third argument is whether Alt is held at the time of the click.
                    mySendSymbolLinkDelegate(rowSymbol, false, (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Alt) == System.Windows.Forms.Keys.Alt, false);
                    return;
                }
            }
        } else if (posInfo.isOverCell && !posInfo.isColRightEdge && e.Clicks == 2) {
            IQRow row = this.getRowObject(posInfo.rowExtId);
            if (row != null && (row is QInstrument || row is QExpression)) {
                string rowSymbol = null;
                if (row is QInstrument) {
                    rowSymbol = ((QInstrument)row).GetSymbol();
                } else {
                    rowSymbol = ((QExpression)row).GetSymbol();
                }
                if (e.Button == System.Windows.Forms.MouseButtons.Left && mySendSymbolLinkDelegate != null && rowSymbol != null) {
                    // The double-click variant passes true. When the delegate returns true the
                    // click is handled; otherwise processing falls through to the Model-column
                    // check below.
                    if (mySendSymbolLinkDelegate(rowSymbol, true, (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Alt) == System.Windows.Forms.Keys.Alt, false)) {
                        return;
                    }
                }
            }

            QInstrument instrumentInfo = row as QInstrument;
            if (instrumentInfo != null) {
                object extID = posInfo.colExtId;
                // A double-click in the column named "Model" on an instrument row opens that
                // instrument's analytic-parameter editor, owned by the currently active form. The
                // cast assumes every column object is an SQColumn.
                if (((SQColumn)extID).ColumnName == "Model") {
                    instrumentInfo.EditAnalyticParameters(System.Windows.Forms.Form.ActiveForm, "Edit analytic parameters for " + instrumentInfo.GetSymbol());
                }
            }
        }
    }/* private void gridMouseDownHandler */

    /// <summary>
    /// Looks up the tooltip for the cell under the mouse and shows an empty tooltip elsewhere.
    /// </summary>
    private void gridMouseMoveHandler(object sender, System.Windows.Forms.MouseEventArgs e) {
        DalleZo.Avalanche.Grid.SPositionInfo posInfo = this.myGrid.GetPositionInfo(e.X, e.Y);
        string tooltipText = "";
        if (posInfo.isOverCell) {
            // This looks the row up by grid row index, unlike the mouse-down handler, which uses
            // the row object id.
            IQRow row = getRowObject(posInfo.rowIndex);
            if (row != null && posInfo.colExtId != null) {
                SQColumn col = (SQColumn)posInfo.colExtId;
                tooltipText = row.GetCellToolTip(col);
            }
        }

        // SetToolTip is called only when the text changes. Calling it on every mouse move would
        // keep resetting the tooltip.
        if (tooltipText != myLastGridToolTipText) {
            myGridToolTip.SetToolTip(myGrid, tooltipText);
            myLastGridToolTipText = tooltipText;
        }/* if */
    }/* private void gridMouseMoveHandler */

    /// Finds the form this grid data object is embedded in
    public System.Windows.Forms.Form ParentForm {
        // The walk starts at the grid itself and follows Parent upward, returning the nearest
        // Form. It returns null while the grid is not placed on any form.
        get {
            for (System.Windows.Forms.Control parent = this.myGrid; parent != null; parent = parent.Parent) {
                System.Windows.Forms.Form parentForm = parent as System.Windows.Forms.Form;
                if (parentForm != null) {
                    return parentForm;
                }/* if */
            }/* for */
            return null;
        }/* get */
    }/* public System.Windows.Forms.Form ParentForm */

    /// The QControl instance this grid data object is embedded in, or null if not
    /// embedded into a QControl.
    public QControl ParentQControl {
        get {
            // Finds the nearest QControl, checking the grid itself first; an outer QControl
            // further up is never reached once an inner one is found.
            for (System.Windows.Forms.Control parent = this.myGrid; parent != null; parent = parent.Parent) {
                QControl result = parent as QControl;
                if (result != null) {
                    return result;
                }/* if */
            }/* for */
            return null;
        }/* get */
    }/* public QControl ParentQControl */

    /// The QControlSet instance this grid data object is embedded in, or null if not
    /// embedded into a QControlSet.
    public QControlSet ParentQControlSet {
        get {
            // Same upward walk as ParentQControl, stopping at the nearest QControlSet.
            for (System.Windows.Forms.Control parent = this.myGrid; parent != null; parent = parent.Parent) {
                QControlSet result = parent as QControlSet;
                if (result != null) {
                    return result;
                }/* if */
            }/* for */
            return null;
        }/* get */
    }/* public QControlSet ParentQControlSet */


    /// <summary>
    /// Null when there is no parent form or the form is not a QuotesPlugInForm. Several view items
    /// and getParentFormMenuItems depend on this.
    /// </summary>
    public QuotesPlugInForm QuotesParentForm {
        get {
            return this.ParentForm as QuotesPlugInForm;
        }
    }

    // Returns the index of the previous row which is a title row
    private int GetPreviousTitleIndex(int forIndex) {
        // Scans backward from the row just above forIndex, so a title at forIndex itself is
        // skipped. With titles at rows 0 and 4, forIndex 7 gives 4 and forIndex 4 gives 0. If no
        // title is found the result is -1.
        for (int i = forIndex - 1; i >= 0; i--) {
            object extID = myGrid.Rows[i].ExtId;
            // The exact type comparison means only rows whose object is a QTitle itself match, not
            // instances of types derived from it.
            if (extID != null && extID.GetType() == typeof(QTitle)) {
                return i;
            }/* if */
        }/* for i = forIndex down to 0 */
        return -1;
    }/* private int GetPreviousTitleIndex */

    // Returns the start index of a color chunk that could be
    // continued at 'forIndex'
    private int GetAltColorRestartIndex(int forIndex) {
        // The chunk starts right after the previous title. With a title at row 4 the restart index
        // is 5, and with no title above, -1 + 1 gives 0, the first row.
        return this.GetPreviousTitleIndex(forIndex) + 1;
    }
}/* public class QDataSource */
