/*
 * Context-menu handlers and menu builders for the quotes grid. Each handler reads the grid's
 * current selection, mostly through `SelectedCellPositionInfo`, and calls this data source's own
 * editing methods. Handlers that change layout or appearance then call `SubmitUndo` so the change
 * is recorded as one undoable step. The `get...MenuItem(s)` builders create `MenuItem` objects
 * whose captions, enabled state and check marks come from the selection, the selected row's object
 * or the clipboard contents. The `append...MenuItems` methods add those items to a parent item and
 * return a bool, which `getRtdMenuItemEx` uses as the parent's visibility.
 * `getViewSymbolMenuItems` picks a `PopUpMenuManager` menu set from the kind of row and the shape
 * of its chart data source, and calls `DecrementRefCount` on each data source it obtains once it
 * has finished with it.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Charts.Expressions;
using DalleZo.Avalanche.Grid;



namespace DalleZo.Avalanche.QuotesPlugIn
{
	public partial class QDataSource : IGridDataSource, IGridMixedSource, IGridRowSource, IGridCellSource, IGridContextMenuSource, IGridInPlaceEditSource, IGridFontSizeFitter, IGridSystemDnDHandler, IDisposable, IUndoTarget, DomObject, ISymbolEditReplacer
	{
		#region local commands
        /// <summary>
        /// The RTD copy handlers differ only in their flags. For the row variants the second
        /// argument is true in the "with column headers" case, and for the selection variants the
        /// first argument is.
        /// </summary>
        private void cmenuEditCopyRtdSelectedRows(object sender, System.EventArgs e)
        {
            CopyRowsToClipboardAsRtdLink(true, false, false);
        }
        private void cmenuEditCopyRtdSelectedRowsWithColumnHeaders(object sender, System.EventArgs e)
        {
            CopyRowsToClipboardAsRtdLink(true, true, false);
        }
        private void cmenuEditCopyAsRtdLink(object sender, System.EventArgs e)
        {
            CopySelectionToClipboardAsRtdLink(false, false);
        }
        private void cmenuEditCopyAsRtdLinkWithColumnHeaders(object sender, System.EventArgs e)
        {
            CopySelectionToClipboardAsRtdLink(true, false);
        }

        /// <summary>
        /// The `as` cast returns null when the selected row's object is null or is not a
        /// `QInstrument`, so callers must check before using the result.
        /// </summary>
        private QInstrument getSelectedQInstrument()
        {
            return getRowObject(myGrid.SelectedRow) as QInstrument;
        }
        /// <summary>
        /// Does nothing unless the selected row holds an instrument. The dialog title is built from
        /// the instrument's ergonomic name and the dialog is owned by `ParentForm`.
        /// </summary>
        private void cmenuEditAnalyticParameters(object sender, System.EventArgs e)
        {
            QInstrument inst = getSelectedQInstrument();
            if (inst != null)
            {
                string title = "Model parameters for " + inst.ErgonomicName;
                inst.EditAnalyticParameters(ParentForm, title);
            }
        }
        /// <summary>
        /// Like the analytic-parameters handler, this is a no-op when the selected row holds no
        /// instrument.
        /// </summary>
        private void cmenuWhatIf(object sender, System.EventArgs e)
        {
            QInstrument inst = getSelectedQInstrument();
            if (inst != null)
            {
                inst.WhatIf();
            }
        }
		private void cmenuInsertSymbol(object sender, System.EventArgs e)
		{
			ChooseAndInsertSymbols();
		}
		/// <summary>
		/// A valid column index inserts only at or after `NonScrollableColumnCount`, so the fixed
		/// columns cannot be split. For example, with two fixed columns, selecting column 1 does
		/// nothing and selecting column 3 inserts at 3. When no column is valid, the column is
		/// appended at the end.
		/// </summary>
		private void cmenuInsertEmptyColumn(object sender, System.EventArgs e)
		{
            if (myGrid.SelectedCellPositionInfo.isColValid)
            {
                if (myGrid.SelectedCellPositionInfo.colIndex >= myGrid.NonScrollableColumnCount)
                {
                    InsertEmptyColumn(myGrid.SelectedCellPositionInfo.colIndex);
                }
            }
            else
            {
                AppendEmptyColumn();
            }
		}
        /// <summary>
        /// "Above" is done by inserting at the selected row's own index, which pushes that row
        /// down. With no valid row selected, the empty row is appended instead.
        /// </summary>
        private void cmenuInsertEmptyRow(object sender, System.EventArgs e)
		{
            if (myGrid.SelectedCellPositionInfo.isRowValid)
            {
                InsertEmptyRow(myGrid.SelectedCellPositionInfo.rowIndex);
            }
            else
            {
                AppendEmptyRow();
            }
		}
        /// <summary>
        /// Inserts at `rowIndex + 1` when that row exists. When the selected row is the last one,
        /// it falls back to inserting at `rowIndex`: with 5 rows and row 4 selected,
        /// `IsRowValid(5)` fails and the insert goes to 4. With no valid selection, it inserts at
        /// the top.
        /// </summary>
        private void cmenuInsertEmptyRowBelow(object sender, System.EventArgs e)
        {
            if (myGrid.SelectedCellPositionInfo.isRowValid)
            {
                if (myGrid.IsRowValid(myGrid.SelectedCellPositionInfo.rowIndex + 1))
                {
                    InsertEmptyRow(myGrid.SelectedCellPositionInfo.rowIndex + 1);
                }
                else
                {
                    InsertEmptyRow(myGrid.SelectedCellPositionInfo.rowIndex);
                }
            }
            else
            {
                InsertEmptyRow(0);
            }
        }
		/// <summary>
		/// Any open in-place editor is closed before the row structure changes, then the new title
		/// row is opened for editing.
		/// </summary>
		private void cmenuInsertTitle(object sender, System.EventArgs e)
		{
            myGrid.CloseInPlaceEditor(true);

            int induceEditRow;

            if (myGrid.SelectedCellPositionInfo.isRowValid)
            {
                // The row count and selected row are recorded in `myIpeInfo` before `InsertTitle`
                // runs, so they describe the grid as it was before the title row was added.
                myIpeInfo.RowCount = myGrid.Rows.Count;
                myIpeInfo.RowIndex = myGrid.SelectedRow;
                myIpeInfo.WasInsertTitle = true;

                InsertTitle("", myGrid.SelectedCellPositionInfo.rowIndex);
                induceEditRow = myGrid.SelectedCellPositionInfo.rowIndex;
            }
            else
            {
                // `induceEditRow` is taken after `AppendTitle` but before `AppendEmptyRow`, so it
                // points at the new title and not at the trailing empty row. For example, 10 rows
                // become 11 with the title (`induceEditRow` = 10) and 12 with the empty row.
                AppendTitle("");
                induceEditRow = myGrid.Rows.Count - 1;
                AppendEmptyRow();
            }

            // The editor opens on column 0 of the title row with empty initial text.
            myGrid.InPlaceEdit(induceEditRow, 0, "");
		}
		private void cmenuInsertAlert(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Re-opens the in-place editor on the currently selected cell after closing any editor
		/// that is already open.
		/// </summary>
		private void cmenuEditRow(object sender, System.EventArgs e)
		{
            myGrid.CloseInPlaceEditor(true);

            int row = myGrid.SelectedRow;
            int col = myGrid.SelectedColumn;
            
            myGrid.InPlaceEdit(row, col, "");        
		}

		/// <summary>
		/// Acts only on a valid row and uses `ClearRow` on it, unlike `cmenuDeleteRow`, which calls
		/// `DeleteRow`.
		/// </summary>
		private void cmenuDeleteSymbol(object sender, System.EventArgs e)
		{
            if (myGrid.SelectedCellPositionInfo.isRowValid)
            {
                ClearRow(myGrid.SelectedCellPositionInfo.rowIndex);
            }
		}
        private void cmenuDeleteSelectedSymbols(object sender, System.EventArgs e)
        {
            ClearSelectedRows();
        }
		private void cmenuDeleteRow(object sender, System.EventArgs e)
		{
            if (myGrid.SelectedCellPositionInfo.isRowValid)
            {
                DeleteRow(myGrid.SelectedCellPositionInfo.rowIndex);
            }
		}
        /// <summary>
        /// Falls back in three steps. First it uses the rows returned by `GetSelectedRows(true)`
        /// when there are any. Next it uses the row in the selected cell position info when that
        /// row is valid. Last it uses `SelectedRow` without checking it.
        /// </summary>
        private void cmenuDeleteSelectedRows(object sender, System.EventArgs e)
        {
            if (myGrid.GetSelectedRows(true).Count > 0)
            {
                DeleteSelectedRows(true);
            }
            else if (myGrid.SelectedCellPositionInfo.isRowValid)
            {
                DeleteRow(myGrid.SelectedCellPositionInfo.rowIndex); 
            }
            else
            {
                DeleteRow(myGrid.SelectedRow);
            }
        }
		/// <summary>
		/// Ignored unless the selected cell position has a valid column.
		/// </summary>
		private void cmenuDeleteColumn(object sender, System.EventArgs e)
		{
            if (myGrid.SelectedCellPositionInfo.isColValid)
            {
                DeleteColumn(myGrid.SelectedCellPositionInfo.colIndex);
            }
		}
		private void cmenuSelectColumns(object sender, System.EventArgs e)
		{
			ChooseColumns();
		}
		/// <summary>
		/// The collection name is the clicked menu item's caption, so the caption text must match a
		/// name that `CreateColumnsFromCollectionName` recognises.
		/// </summary>
		private void cmenuQuickSetColumns(object sender, System.EventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			string collectionName = menuItem.Text;
			CreateColumnsFromCollectionName(collectionName);
		}
		/// <summary>
		/// The theme is looked up in `myThemeCollection` by the menu item's caption and assigned
		/// through the `Theme` property. The undo entry is recorded afterwards.
		/// </summary>
		private void cmenuQuickSetTheme(object sender, System.EventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			string themeName = menuItem.Text;
			Theme = myThemeCollection[themeName];

            SubmitUndo("change theme");
		}
		/// <summary>
		/// Row and column auto-size apply to the selected cell position only when it is valid. No
		/// undo entry is submitted if nothing was sized.
		/// </summary>
		private void cmenuAutoSizeRow(object sender, System.EventArgs e)
		{
            if (myGrid.SelectedCellPositionInfo.isRowValid)
            {
                myGrid.AutoSizeRow(myGrid.SelectedCellPositionInfo.rowIndex);
                SubmitUndo("auto size row");
            }
		}
		private void cmenuAutoSizeColumn(object sender, System.EventArgs e)
		{
            if (myGrid.SelectedCellPositionInfo.isColValid)
            {
                myGrid.AutoSizeColumn(myGrid.SelectedCellPositionInfo.colIndex);
                SubmitUndo("auto size column");
            }
		}
		private void cmenuAutoSizeAllRows(object sender, System.EventArgs e)
		{
            myGrid.AutoSizeAllRows();
            SubmitUndo("auto size all rows");
		}
		private void cmenuAutoSizeAllColumns(object sender, System.EventArgs e)
		{
            myGrid.AutoSizeAllColumns();
            SubmitUndo("auto size all columns");
		}
		/// <summary>
		/// Flips the persistent auto-fit setting through its property, whereas
		/// `cmenuAutoFitColumnsOnce` fits the columns a single time and records an undo step.
		/// </summary>
		private void cmenuAutoFitColumns(object sender, System.EventArgs e)
		{
			AutoFitColumns = !AutoFitColumns;
		}
		private void cmenuAutoFitColumnsOnce(object sender, System.EventArgs e)
		{
			myGrid.FitColumns();

            SubmitUndo("fit columns");
		}
		private void cmenuAutoSizeGrid(object sender, System.EventArgs e)
		{
            myGrid.AutoSizeGrid();
            SubmitUndo("auto size grid");
		}
		/// <summary>
		/// The dialog edits a local copy of the theme through `ref`. `Theme` is reassigned only
		/// when `Execute` returns true, so a cancelled dialog leaves the current theme untouched.
		/// </summary>
		private void cmenuProperties(object sender, System.EventArgs e)
		{
            ThemeRecord themeRecord = Theme;
            if (QuotesPropertyDialog.Execute(myGrid,ParentForm, ref themeRecord))
            {
                Theme = themeRecord;
            }
		}
		private void cmenuToggleAbbreviatedColumnHeaders(object sender, System.EventArgs e)
		{
			AbbreviatedColumnHeaders = !AbbreviatedColumnHeaders;
		}
        /// <summary>
        /// The new header style is the opposite of what `RowHeaderVisible` currently reports.
        /// </summary>
        private void cmenuToggleRowHeadersVisible(object sender, System.EventArgs e)
        {
            if (myGrid.RowHeaderVisible)
            {
                myGrid.RowHeaderStyle = GridControl.ERowHeaderStyle.NoRowHeaders;
            }
            else
            {
                myGrid.RowHeaderStyle = GridControl.ERowHeaderStyle.ShowRowHeaders;
            }
            SubmitUndo("toggle row header visibility");
        }
		private void cmenuViewHideScrollbars(object sender, System.EventArgs e)
		{
            myGrid.HideScrollbars = !myGrid.HideScrollbars;
            SubmitUndo("toggle scrollbars visibility");
        }
        /// <summary>
        /// Tab visibility and the long ergonomic name are toggled on the parent form rather than on
        /// this data source.
        /// </summary>
        private void cmenuViewHideTab(object sender, System.EventArgs e)
        {
            QuotesParentForm.ToggleHideTabs();
        }

        private void cmenuShowLongErgonomicName(object source, System.EventArgs e)
		{
            QuotesParentForm.ToggleShowLongErgonomicName();
		}
        private void cmenuShowExpandedExpressions(object source, System.EventArgs e)
        {
            ShowExpandedExpressions = !ShowExpandedExpressions;
        }

		/// <summary>
		/// Collects the `IQRow` objects behind the selected rows, read from each grid row's
		/// `ExtId`. A row qualifies only when it is an `IQRow` with a `PrevRowCount` of zero or
		/// more; a negative count leaves it out.
		/// </summary>
		private QRowCollection getPrevPricesCountSelectedRows()
		{
			IndexCollection indexes = myGrid.GetSelectedRows(false);
			
			QRowCollection rows = new QRowCollection();
			
			for (int i = 0; i < indexes.Count; ++i)
			{
				IQRow row = myGrid.Rows[indexes[i]].ExtId as IQRow;
				
				if (row != null && row.PrevRowCount >= 0)
				{
					rows.Add(row);
				}
			}
			
			return rows;
		}
		/// <summary>
		/// The count is parsed from the menu caption, which is one of "0" to "3" as built in
		/// `getPrevPricesCountQuickSelectMenuItems`.
		/// </summary>
		private void cmenuPrevPrices(object sender, System.EventArgs e)
		{
			MenuItem menuItem = (MenuItem) sender;
			int count = Int32.Parse(menuItem.Text);
			
			QRowCollection rows = getPrevPricesCountSelectedRows();
			
			if (rows.Count > 0)
			{
				// Every qualifying row is updated between a single `SuspendGridStructure` and
				// `ResumeGridStructure` pair, and a single undo entry covers all of them.
				myGrid.SuspendGridStructure();
				
				foreach (IQRow row in rows)
				{
					row.PrevRowCount = count;
				}
				
				myGrid.ResumeGridStructure();
				
				SubmitUndo("Previous prices count");
			}
		}	
		/// <summary>
		/// Returns null when no selected row qualifies, which the caller turns into a disabled
		/// parent item.
		/// </summary>
		private MenuItem[] getPrevPricesCountQuickSelectMenuItems()
		{
			QRowCollection rows = getPrevPricesCountSelectedRows();
			
			if (rows.Count == 0)
			{
				return null;
			}
			
			MenuItem[] result = new MenuItem[]
			{
				new MenuItem("0", new EventHandler(cmenuPrevPrices)),
				new MenuItem("1", new EventHandler(cmenuPrevPrices)),
				new MenuItem("2", new EventHandler(cmenuPrevPrices)),
				new MenuItem("3", new EventHandler(cmenuPrevPrices))
			};
			
			// `min` and `max` start outside the range of any count, so the first row sets both.
			int min = 100;
			int max = -1;
			
			foreach (IQRow row in rows)
			{
				int count = row.PrevRowCount;
				
				min = Math.Min(min, count);
				max = Math.Max(max, count);
			}
			
			// A check mark appears only when every qualifying row has the same count. For example,
			// counts {2, 2} check item "2", while {1, 3} check nothing. Indexing `result` by that
			// count relies on it being between 0 and 3.
			if (min == max)
			{
				result[min].RadioCheck = true;
				result[min].Checked = true;
			}
			
			return result;
		}
		/// <summary>
		/// With no qualifying rows, the parent item is disabled and gets no children. Otherwise the
		/// four count items become its submenu.
		/// </summary>
		private MenuItem getPrevPricesCountQuickSelectMenuItem()
		{
			MenuItem item = new MenuItem("Previous price count");
			MenuItem[] items = getPrevPricesCountQuickSelectMenuItems();
			
			if (items == null)
			{
				item.Enabled = false;
			}
			else
			{
				item.MenuItems.AddRange(items);
			}
			
			return item;
		}
        /// <summary>
        /// Local view items are always appended first. The "Symbol ..." submenu and its separator
        /// are added only when there are symbol menu items, and the submenu is disabled on rows
        /// that `isSymbolRow` rejects. The method returns true on every path.
        /// </summary>
        private bool appendViewSymbolMenuItems(MenuItem item, SPositionInfo posInfo)
        {
            appendLocalViewMenuItems(item, posInfo);
			
			MenuItem[] symbolMenuItems = getViewSymbolMenuItems(getSymbol(posInfo.rowExtId), posInfo.rowExtId);
			
			if (symbolMenuItems.Length == 0)
			{
				return true;
			}
			
			MenuItem symbolMenuItem = new MenuItem("Symbol " + getSymbol(posInfo.rowExtId), symbolMenuItems);
			
            symbolMenuItem.Enabled = isSymbolRow(posInfo.rowExtId);
			
			item.MenuItems.Add(new MenuItem("-"));
			item.MenuItems.Add(symbolMenuItem);

            return true;
        }
		/// <summary>
		/// Instruments get the single-symbol menu with a future flag, read from the record's `TYPE`
		/// field, and the short ergonomic name. Valid expressions get a menu chosen by their record
		/// data source. Every other row, including invalid expressions, gets an empty array.
		/// </summary>
		private MenuItem[] getViewSymbolMenuItems(string sym, object row)
		{
			if (row is QInstrument)
			{
				bool isFuture = InstrumentType.FUTURE == (InstrumentType)((QInstrument)row).ReadFieldValue(DalleZo.Avalanche.RecordSuite.StandardRecordFields.TYPE);
				string shortErgName = ((QInstrument)row).ShortErgonomicName;
				return PopUpMenuManager.Instance.GetMenuItemsForSingle(QuotesPlugInFormTemplate.Instance, sym, isFuture, shortErgName);
			} 
			else if (row is QExpression && ((QExpression)row).IsValid())
			{
				RecordDataSource recordDataSource = ((QExpression)row).GetRecordDataSource();
				
				MenuItem[] result;
				
				string str = sym;
				
				// Symbol-bound sources use the plain single-symbol menu with `sym`.
				if (recordDataSource is SymbolBoundRecordDataSource)
				{
					result = PopUpMenuManager.Instance.GetMenuItemsForSingle(QuotesPlugInFormTemplate.Instance, str);
				}
				else
				if (recordDataSource is ChartDataSourceBasedRecordDataSource)
				{
					// For chart-based sources, the name passed to the menu is the chart data
					// source's `DIRECT` name rather than `sym`.
					ChartDataSource cds = ((ChartDataSourceBasedRecordDataSource)recordDataSource).GetChartDataSource();
					str = cds.GetName(KindOfName.DIRECT);
					
					// Aggregation-specific sources may replace that name with the inner name of a
					// `ModifierChartDataSource`. The inner source is checked either directly or
					// one level down inside an `ExpressionChartDataSource`.
					if (cds.IsAggregationSpecific())
					{
						if (cds is ExpressionChartDataSource)
						{
							ExpressionChartDataSource ecds = (ExpressionChartDataSource)cds;
							
							ChartDataSource innerCds = ecds.GetInnerDataSource();
							
							if (innerCds is ModifierChartDataSource)
							{
								ModifierChartDataSource mcds = (ModifierChartDataSource)innerCds;
								
								str = mcds.GetInnerName();
							}
							
							// The inner source returned by `GetInnerDataSource` is released as
							// soon as its name has been read.
							innerCds.DecrementRefCount();
						}
						else if (cds is ModifierChartDataSource)
						{
							ModifierChartDataSource mcds = (ModifierChartDataSource)cds;
							
							str = mcds.GetInnerName();
						}
						
						TimeSeries ts = cds.GetTimeSeries();
						Aggregation aggr = ts.GetAggregation();
						
						// Cumulative aggregations pass the `Aggregation` itself to the menu
						// manager. Others use the overloads without it. In both cases
						// `IsWithDefaultField` selects between the two menu variants.
						if (aggr.AggregationType == AggregationType.CUMULATIVE)
						{
							if (cds.IsWithDefaultField())
							{
								result = PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(QuotesPlugInFormTemplate.Instance, str, aggr);
							}
							else
							{
								result = PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(QuotesPlugInFormTemplate.Instance, str, aggr);
							}
						}
						else
						{
							if (cds.IsWithDefaultField())
							{
								result = PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithDefaultField(QuotesPlugInFormTemplate.Instance, str);
							}
							else
							{
								result = PopUpMenuManager.Instance.GetMenuItemsForSingleChartSourceWithoutDefaultField(QuotesPlugInFormTemplate.Instance, str);
							}
						}
						
						// The time series, the chart data source and the record data source are
						// each released after the menu items have been built from them.
						ts.DecrementRefCount();
					}
					else
					{
						result = PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(QuotesPlugInFormTemplate.Instance, str);
					}
					
					cds.DecrementRefCount();
				}
				else
				{
					result = PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(QuotesPlugInFormTemplate.Instance, str);
				}
				
				recordDataSource.DecrementRefCount();
				
				return result;
			}

			return new MenuItem[] {};
		}
		private MenuItem[] getViewSymbolsMenuItems(string[] syms)
		{
			return PopUpMenuManager.Instance.GetMenuItemsForMulti(QuotesPlugInFormTemplate.Instance, syms);
		}

        /// <summary>
        /// Tab options come from an external delegate. Without one, the method returns false and
        /// adds nothing.
        /// </summary>
        private bool appendTabOptionsMenuItems(MenuItem item, SPositionInfo posInfo)
        {
            if (myToiDelegate == null)
            {
                return false;
            }
            return myToiDelegate(item);
        }

        private MenuItem getSeparatorMenuItem()
        {
            return new MenuItem("-");
        }

        private MenuItem getEditAlertsMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Alerts", new EventHandler(cmenuEditAlerts));
        }
        private MenuItem getEditSelectAllMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Select &All", new EventHandler(cmenuEditSelectAll));
        }
        /// <summary>
        /// The caption is pluralised from the count of selected rows. For example, one selected row
        /// gives "&amp;Copy Row" and three give "&amp;Copy Rows".
        /// </summary>
        private MenuItem getEditCopyMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("&Copy Row" + (myGrid.GetSelectedRows(false).SortedArray.Length>1? "s" : ""), new EventHandler(cmenuEditCopy));
        }
        private MenuItem getEditCutMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Cu&t Row" + (myGrid.GetSelectedRows(false).SortedArray.Length > 1 ? "s" : ""), new EventHandler(cmenuEditCut));
        }
        /// <summary>
        /// The paste caption describes what the clipboard holds. It checks, in order, quote rows,
        /// then symbols, then plain text, and uses the first format present. For example, three
        /// quote rows give "&amp;Paste 3 rows".
        /// </summary>
        private MenuItem getEditPasteMenuItem(SPositionInfo posInfo)
        {
            string extra = "";

            try
            {
                IDataObject dataObject = DataExchange.ClipboardWrapper.GetDataObject();

                if (dataObject.GetDataPresent(DataExchange.DEFormats.DEQuoteRowFormat))
                {
                    DataExchange.DEQuoteRows rows = (DataExchange.DEQuoteRows)dataObject.GetData(DataExchange.DEFormats.DEQuoteRowFormat);

                    if (rows.Count == 1)
                    {
                        extra = " " + rows[0].Text;
                    }
                    else
                        if (rows.Count > 1)
                        {
                            extra = " " + rows.Count + " rows";
                        }
                }
                else
                    if (dataObject.GetDataPresent(DataExchange.DEFormats.DESymbolFormat))
                    {
                        DataExchange.DESymbols s = (DataExchange.DESymbols)dataObject.GetData(DataExchange.DEFormats.DESymbolFormat);

                        if (s.Count == 1)
                        {
                            extra = " " + s[0].RecordExpression;
                        }
                        else
                            if (s.Count > 1)
                            {
                                extra = " " + s.Count + " symbols";
                            }
                    }
                    else
                        if (dataObject.GetDataPresent(System.Windows.Forms.DataFormats.StringFormat, true))
                        {
                            string data = (string)dataObject.GetData(DataFormats.StringFormat, true);

                            // Plain text is split on CRLF with empty entries dropped, so blank
                            // lines are not counted as symbols.
                            string[] rows = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                            if (rows.Length > 0)
                            {
                                extra = rows.Length == 1 ? " symbol" : " symbols";
                            }
                        }
            }
            catch (DataExchange.ClipboardException)
            {
            }
            catch (Exception)
            {
            }

            MenuItem item = new MenuItem("&Paste" + extra, new EventHandler(cmenuEditPaste));

            item.Enabled = extra != "";

            return item;

        }
        private MenuItem getEditCopyAsTextMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Copy as &Text", new EventHandler(cmenuEditCopyAsText));
        }
        private MenuItem getEditCopyAsTextWithColumnHeadersMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Copy as &Text With Headers", new EventHandler(cmenuEditCopyAsTextWithColumnHeaders));
        }
        private MenuItem getEditCopyLinkMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Copy as &DDE Link", new EventHandler(cmenuEditCopyAsLink));
        }
        private MenuItem getEditCopyLinkWithColumnHeadersMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Copy as &DDE Link With Headers", new EventHandler(cmenuEditCopyAsLinkWithColumnHeaders));
        }
        private MenuItem getEditCopyRtdAllMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("All Symbols", new EventHandler(cmenuEditCopyRtdAll));
        }
        private MenuItem getEditCopyRtdSelectedRowsMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Selected Rows", new EventHandler(cmenuEditCopyRtdSelectedRows));
        }
        private MenuItem getEditCopyRtdSelectedRowsWithColumnHeadersMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Selected Rows With Headers", new EventHandler(cmenuEditCopyRtdSelectedRowsWithColumnHeaders));
        }
        private MenuItem getEditCopyRtdLinkMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Selected Cells", new EventHandler(cmenuEditCopyAsRtdLink));
        }
        private MenuItem getEditCopyRtdLinkWithColumnHeadersMenuItem(SPositionInfo posInfo)
        {
            return new MenuItem("Selected Cells With Headers", new EventHandler(cmenuEditCopyAsRtdLinkWithColumnHeaders));
        }
        /// <summary>
        /// Returns null when the cell under the menu is not editable. Otherwise the caption comes
        /// from the edit info's action title.
        /// </summary>
        private MenuItem getEditRowMenuItem(SPositionInfo posInfo)
        {
            SQRowEditInfo editInfo = getEditInfo(posInfo.rowExtId, posInfo.colExtId);

            if (editInfo.isEditable)
            {
                return new MenuItem(editInfo.editActionTitle, new EventHandler(cmenuEditRow));
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// The item is always created, so the menu layout stays fixed. It is enabled only for an
        /// instrument whose analytic parameters are editable. The what-if item follows the same
        /// rule with `HasWhatIf`.
        /// </summary>
        private MenuItem getEditAnalyticParametersMenuItem(SPositionInfo posInfo)
        {
            QInstrument inst = getSelectedQInstrument();

            string title = "Model parameters";

            if (inst != null)
            {
                title += " for " + inst.ErgonomicName;
            }

            MenuItem result = new MenuItem(title, new EventHandler(cmenuEditAnalyticParameters));

            result.Enabled = inst != null? inst.HasEditableAnalyticParameters() : false;

            return result;
        }
        private MenuItem getWhatIfAnalyticsMenuItem(SPositionInfo posInfo)
        {
            QInstrument inst = getSelectedQInstrument();

            string title = "What If";

            if (inst != null)
            {
                title += " for " + inst.ErgonomicName;
            }

            MenuItem result = new MenuItem(title, new EventHandler(cmenuWhatIf));

            result.Enabled = inst != null ? inst.HasWhatIf() : false;

            return result;
        }
        /// <summary>
        /// Builds the Edit submenu in a fixed order: an optional edit-row item, Select All, the
        /// copy/cut/paste group, the text and DDE copy group, and finally the RTD submenu. The
        /// edit-row item and its separator are added only when that item exists and is visible.
        /// </summary>
        private MenuItem[] getEditMenuItems(SPositionInfo posInfo)
        {
            ArrayList items = new ArrayList();

            MenuItem rowItem = getEditRowMenuItem(posInfo);

            if (rowItem != null && rowItem.Visible)
            {
                items.Add(rowItem);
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
            items.Add(getEditCopyLinkWithColumnHeadersMenuItem(posInfo));

            items.Add(getRtdMenuItemEx(posInfo));

            return (MenuItem[])items.ToArray(typeof(MenuItem));
        }
        private bool appendEditMenuItems(MenuItem item, SPositionInfo posInfo)
        {
            item.MenuItems.AddRange(getEditMenuItems(posInfo));
            return true;
        }

        /// <summary>
        /// Always builds the same five RTD items in a fixed order: all symbols, selected rows (with
        /// and without headers), then selected cells (with and without headers).
        /// </summary>
        private MenuItem[] getRtdMenuItems(SPositionInfo posInfo)
        {
            MenuItem[] items = new MenuItem[5] { getEditCopyRtdAllMenuItem(posInfo)
                                               , getEditCopyRtdSelectedRowsMenuItem(posInfo) 
                                               , getEditCopyRtdSelectedRowsWithColumnHeadersMenuItem(posInfo) 
                                               , getEditCopyRtdLinkMenuItem(posInfo) 
                                               , getEditCopyRtdLinkWithColumnHeadersMenuItem(posInfo)};

            return items;
        }

        private bool appendRtdMenuItems(MenuItem item, SPositionInfo posInfo)
        {

            item.MenuItems.AddRange(getRtdMenuItems(posInfo));
            return true;
        }

        /// <summary>
        /// The RTD parent's visibility is the return value of `appendRtdMenuItems`, which is always
        /// true here.
        /// </summary>
        private MenuItem getRtdMenuItemEx(SPositionInfo posInfo)
        {
            MenuItem ret = new MenuItem("RTD");

            ret.Visible = appendRtdMenuItems(ret, posInfo);

            return ret;
        }

        /// <summary>
        /// Enable rules are based on the passed position. The two empty-row items need a valid row,
        /// and the column item needs a column at or after the fixed columns. The symbol and title
        /// items are always enabled. The handlers themselves re-read
        /// `myGrid.SelectedCellPositionInfo` when they run.
        /// </summary>
        private MenuItem[] getInsertMenuItems(SPositionInfo posInfo)
        {
            MenuItem insertSymbolItem = new MenuItem("Symbol(s)", new EventHandler(cmenuInsertSymbol));
            MenuItem insertEmptyRowItem = new MenuItem("Empty Row Above", new EventHandler(cmenuInsertEmptyRow));
            insertEmptyRowItem.Enabled = myGrid.IsRowValid(posInfo.rowIndex);
            
            MenuItem insertEmptyRowBelowItem = new MenuItem("Empty Row Below", new EventHandler(cmenuInsertEmptyRowBelow));
            insertEmptyRowBelowItem.Enabled = myGrid.IsRowValid(posInfo.rowIndex);

            MenuItem insertEmptyColumnItem = new MenuItem("Empty Column", new EventHandler(cmenuInsertEmptyColumn));
            insertEmptyColumnItem.Enabled = posInfo.colIndex >= myGrid.NonScrollableColumnCount;
            
            MenuItem insertTitleItem = new MenuItem("Title", new EventHandler(cmenuInsertTitle));

            return new MenuItem[] { insertSymbolItem, insertEmptyRowItem, insertEmptyRowBelowItem, insertEmptyColumnItem, insertTitleItem };
        }
		
		/// <summary>
		/// The public entry point stores the current selection in `cmenuPosInfo` before building
		/// the items from that same selection.
		/// </summary>
		public MenuItem[] GetInsertMenuItems()
        {
            cmenuPosInfo = myGrid.SelectedCellPositionInfo;
            
            return getInsertMenuItems(myGrid.SelectedCellPositionInfo);
        }

        private bool appendInsertMenuItems(MenuItem item, SPositionInfo posInfo)
        {
            item.MenuItems.AddRange(getInsertMenuItems(posInfo));
            return true;
        }

        /// <summary>
        /// Enabled only when `SymbolOnlySelectedRowsCount(true)` reports at least one row.
        /// </summary>
        private MenuItem getDeleteSelectedSymbolsMenuItem(SPositionInfo posInfo)
        {
            MenuItem item = new MenuItem("Row Content", new EventHandler(cmenuDeleteSelectedSymbols));

            int selected = SymbolOnlySelectedRowsCount(true);

            item.Enabled = selected > 0;

            return item;
        }
        /// <summary>
        /// The caption and enabled state depend on `FullySelectedRowsCount`. With no fully selected
        /// rows, the item stays "Row" and is disabled during a multi-selection. One row gives
        /// "Selected row", and more give "Selected rows".
        /// </summary>
        private MenuItem getDeleteSelectedRowsMenuItem(SPositionInfo posInfo)
        {
            MenuItem item = new MenuItem("Row", new EventHandler(cmenuDeleteSelectedRows));
            int selected = FullySelectedRowsCount();
            if (selected == 0)
            {
                item.Enabled = !myGrid.IsMultiSelection;
            }
            else if (selected == 1)
            {
                item.Text = "Selected row";
            }
            else
            {
                item.Text = "Selected rows";
            }

            return item;
        }
		#endregion
    }
}
