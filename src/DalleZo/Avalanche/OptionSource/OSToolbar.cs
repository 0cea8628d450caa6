/*
 * Binds a fixed set of toolbar item proxies to whichever grid control is active, either an
 * OSControl or an OSSummaryControl. On activation it detaches from the previous control, copies
 * the new control's settings into the items, subscribes to that control's change events and
 * decides which items are enabled; deactivation removes the same subscriptions. User edits flow
 * back through ApplyControlParams, which builds a complete OSControlParams from the current item
 * values and hands it to the active OSControl. While the toolbar fills its own items, the shared
 * flag myApplyControlParamsEnabled is cleared so those programmatic changes are not pushed back
 * into the control. A nested helper turns a valuation-date string or a dialog choice into a Date.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;
using LorleZo;

using DalleZo.Avalanche;
using DalleZo.Windows.Forms;

namespace DalleZo.Avalanche.OptionSource
{
    public class OSToolbar
    {

        /// <summary>
        /// Its text becomes OSControlParams.SearchQuery; it is also written by OnAlNumPressed,
        /// OnPickSymbol and RefreshControlParams.
        /// </summary>
        private ToolbarTextBoxProxy tbSymbolEntry;
        private ToolbarButtonProxy btnPickSymbol;
        private ToolbarTextComboBoxProxy comboOptSelMode;
        /// <summary>
        /// Its value becomes OSControlParams.NStrikes; the constructor starts it at 10.
        /// </summary>
        private ToolbarUpDownProxy udLines;
        private ToolbarButtonProxy btnShowAll;
        private ToolbarButtonProxy btnHideZeroQty;
        private ToolbarButtonProxy btnBestFit;
        private ToolbarButtonProxy chkFitColumns;
        private ToolbarButtonProxy chkResizeFont;
        private ToolbarTextComboBoxProxy comboColumnSet;
        private ToolbarButtonProxy chkShowTest;
        private ToolbarButtonProxy btnRecalculateRange;
        /// <summary>
        /// Checked state mirrors ProxyKit.IsSnapshot_Default of the active OSForm; the refresh
        /// button below is enabled only while this one is both enabled and checked.
        /// </summary>
        private ToolbarButtonProxy mySnapshotToggleButton;
        private ToolbarButtonProxy mySnapshotRefreshButton;
        private ToolbarDatePickerProxy dtPickerValuationDate;
        /// <summary>
        /// Parallel to OSChartTools.All: element i is the button for tool i, and both
        /// ChartToolOnCheckedChange and ActiveChartToolChanged depend on that index match.
        /// </summary>
        private ToolbarButtonProxy[] myChartToolsToolbarButtons;

        /// <summary>
        /// Holds the fixed items in the order they are added in the constructor, followed by the
        /// chart tool buttons.
        /// </summary>
        private IToolbarItemProxy[] proxies;
        public IToolbarItemProxy[] Proxies { get { return proxies; } }

        /// <summary>
        /// The only record of which control the toolbar serves; null when none is active.
        /// ActiveOSControl and ActiveSummaryOSControl are downcasts of it, so at most one of them
        /// is non-null at a time.
        /// </summary>
        private Control myActiveControl;

        /// <summary>
        /// Set only around the column-set assignment in ApplyControlParams; while it is true
        /// initColumnsCombo leaves the combo untouched.
        /// </summary>
        private bool mySkipInitColumnsCombo = false;
        /// <summary>
        /// When false, ApplyControlParams returns at once. The init and refresh methods clear it
        /// before writing item values and set it back afterwards, so filling the toolbar from a
        /// control does not send those values back to the same control.
        /// </summary>
        private bool myApplyControlParamsEnabled;
        /// <summary>
        /// Re-entrancy guard shared by the two valuation-date handlers, which write the picker
        /// value themselves through initValuationDatePicker.
        /// </summary>
        private bool myInOnValuationDateChanged;

        public OSToolbar()
        {
            myApplyControlParamsEnabled = true;

            tbSymbolEntry       = new ToolbarTextBoxProxy("SymbolEntryTextBox");
            btnPickSymbol       = new ToolbarButtonProxy("PickSymbolButton");
            comboOptSelMode     = new ToolbarTextComboBoxProxy("OS_OptionSelectionModeComboBox");
            udLines             = new ToolbarUpDownProxy("OS_LinesUpDown");
            btnShowAll          = new ToolbarButtonProxy("OS_LinesShowAll");
            btnHideZeroQty      = new ToolbarButtonProxy("OS_LinesHideZeroQty");
            btnBestFit          = new ToolbarButtonProxy("BestFitButton");
            chkFitColumns       = new ToolbarButtonProxy("FitColumnsButton");
            chkResizeFont       = new ToolbarButtonProxy("OS_ResizeFontButton");
            comboColumnSet      = new ToolbarTextComboBoxProxy("OS_ColumnSetComboBox");
            chkShowTest         = new ToolbarButtonProxy("OS_ShowTest");
            btnRecalculateRange = new ToolbarButtonProxy("OS_RecalculateRange");
            dtPickerValuationDate = new ToolbarDatePickerProxy("OS_ValuationDate");

            mySnapshotToggleButton = new ToolbarButtonProxy("SnapshotToggleButton");
            mySnapshotRefreshButton = new ToolbarButtonProxy("SnapshotRefreshButton");

            // Collection order here becomes the order of Proxies; the chart tool buttons are
            // appended after the loop below.
            ArrayList proxiesList = new ArrayList();
            proxiesList.AddRange(new IToolbarItemProxy[]{
                tbSymbolEntry,
                btnPickSymbol,
                udLines,
                btnShowAll,
                btnHideZeroQty,
                comboOptSelMode,
                btnBestFit,
                chkFitColumns,
                comboColumnSet,
                chkShowTest,
                btnRecalculateRange,
                dtPickerValuationDate,

                mySnapshotToggleButton,
                mySnapshotRefreshButton
            });

            // Pressing Enter in the symbol box validates the symbol and applies it.
            tbSymbolEntry.EnterKeyPressed += new EventHandler( OnSymbolEntryEnterKeyPressed );
                  tbSymbolEntry.TextBoxKeyPress += new KeyPressEventHandler( OnSymbolEntryKeyPressed );

            btnPickSymbol.Click += new EventHandler( OnPickSymbol );
            // Hooked before the initial value is set, but with no active control
            // ApplyControlParams does nothing, so setting 10 here has no effect on any grid.
            udLines.ValueChanged += new EventHandler( ApplyControlParams );
            udLines.Value = 10;
            // These items all route to ApplyControlParams, which rebuilds the whole parameter set
            // instead of changing one field.
            comboOptSelMode.SelectedValueChanged += new EventHandler( ApplyControlParams );
            btnShowAll.CheckedChanged += new EventHandler( ApplyControlParams );
            btnHideZeroQty.CheckedChanged += new EventHandler( ApplyControlParams );
            btnBestFit.Click += new EventHandler( OnBestFit );
            chkFitColumns.CheckedChanged += new EventHandler( OnFitColumns );
            // Column set has its own handler because a summary control takes the name directly
            // rather than through ApplyControlParams.
            comboColumnSet.SelectedValueChanged += new EventHandler(OnColumnSetChanged);
            dtPickerValuationDate.ValueChanged += new EventHandler(OnValuationDateValueChanged);
            chkShowTest.CheckedChanged += new EventHandler( chkShowTest_CheckedChanged );
            btnRecalculateRange.Click += new EventHandler( btnRecalculateRange_Click );
            mySnapshotToggleButton.Click += new EventHandler(OnSnapshotToggleButton_Click);
            mySnapshotToggleButton.CheckedChanged += new EventHandler(OnSnapshotToggleButton_CheckedChanged);
            mySnapshotRefreshButton.Click += new EventHandler(OnSnapshotRefreshButton_Click);

            // chart tools
            myChartToolsToolbarButtons = new ToolbarButtonProxy[ OSChartTools.All.Length ];
            // One button per entry of OSChartTools.All, named by prefixing the tool's Name, kept
            // at the same index as its tool.
            for( int i = 0; i < OSChartTools.All.Length; i++ )
            {
                ChartToolInfo chartToolInfo = OSChartTools.All[i];
                ToolbarButtonProxy tbb = new ToolbarButtonProxy("OSDrawingTool." + chartToolInfo.Name);
                // All tool buttons share one Click handler, which tells them apart by comparing
                // the sender with each button's CurrentButton.
                tbb.Click += new EventHandler(this.ChartToolOnCheckedChange);
                myChartToolsToolbarButtons[i] = tbb;
            }
            proxiesList.AddRange(myChartToolsToolbarButtons);

            // ToArray with the element type yields a typed IToolbarItemProxy[] rather than
            // object[].
            this.proxies = (IToolbarItemProxy[])proxiesList.ToArray(typeof(IToolbarItemProxy));
        }

        /// <summary>
        /// Lets a key typed elsewhere start symbol entry: a letter, digit, symbol or punctuation
        /// character replaces the box text with its uppercase form and puts the caret after it, so
        /// 'a' gives "A" with SelectionStart 1. Space only moves focus to the box; any other key is
        /// ignored.
        /// </summary>
        public void OnAlNumPressed(char key)
        {
            if (char.IsLetterOrDigit(key)  ||  char.IsSymbol(key)  ||  char.IsPunctuation(key))
            {
                tbSymbolEntry.Focus();
                tbSymbolEntry.Text = char.ToUpper(key).ToString();
                tbSymbolEntry.SelectionStart = 1;
            }
            else
            {
                if (key == ' ')
                {
                    tbSymbolEntry.Focus();
                }
            }
        }


        /// <summary>
        /// Acts on the OSControl if one is active, otherwise on the summary control; with neither
        /// it does nothing.
        /// </summary>
        private void OnBestFit( object sender, EventArgs e )
        {
            if( ActiveOSControl != null )
                ActiveOSControl.BestFitColumns();
            else if( ActiveSummaryOSControl != null )
                ActiveSummaryOSControl.BestFitColumns();
        }

        /// <summary>
        /// Pushes the checkbox state to the active control; the reverse direction is handled by the
        /// AutoFitColumnsChanged handlers.
        /// </summary>
        private void OnFitColumns( object sender, EventArgs e )
        {
            if( ActiveOSControl != null )
                ActiveOSControl.AutoFitColumns = chkFitColumns.Checked;
            else if( ActiveSummaryOSControl != null )
                ActiveSummaryOSControl.AutoFitColumns = chkFitColumns.Checked;
        }

        ////////////////////////////////////////////////////////////

        private OSControl ActiveOSControl { get { return myActiveControl as OSControl; } }
        private OSSummaryControl ActiveSummaryOSControl { get { return myActiveControl as OSSummaryControl; } }

        /// <summary>
        /// Parent form of the active control's data source, cast to OSForm; null when no control is
        /// active or the parent is not an OSForm.
        /// </summary>
        private OSForm ActiveOSForm
        {
            get
            {
                if (ActiveOSControl != null)
                    return ActiveOSControl.DataSource.ParentForm as OSForm;
                if (ActiveSummaryOSControl != null)
                    return ActiveSummaryOSControl.DataSource.ParentForm as OSForm;
                return null;
            }
        }

        /// <summary>
        /// Copies the active OSControl's parameters into the items with the apply guard cleared, so
        /// each assignment does not trigger ApplyControlParams. For a summary control only the
        /// column set text is refreshed.
        /// </summary>
        private void RefreshControlParams()
        {
            myApplyControlParamsEnabled = false;
            if( ActiveOSControl != null )
            {
                OSControlParams osControlParams = ActiveOSControl.GetControlParams();
                tbSymbolEntry.Text = osControlParams.SearchQuery;
                // Stored as the mode's Name; ApplyControlParams turns it back into a mode with
                // OSOptionSelectionMode.FromName.
                comboOptSelMode.Text = osControlParams.OptionSelectionMode.Name;
                udLines.Value = osControlParams.NStrikes;
                btnShowAll.Checked = osControlParams.ShowAllStrikes;
                btnHideZeroQty.Checked = osControlParams.HideZeroQtyLines;
                comboColumnSet.Text = osControlParams.CurrentColumnSetName;
            }
            else
                if( ActiveSummaryOSControl != null )
                {
                    comboColumnSet.Text = ActiveSummaryOSControl.DataSource.CurrentColumnSetName;
                }

            myApplyControlParamsEnabled = true;
        }

        ////////////////////////////////////////////////////////////

        internal void OnOSControlActivate( Control osControl )
        {
            // Detaches handlers from the previous control first so they do not pile up.
            // OnOSControlDeactivate ignores its argument and works on myActiveControl, then sets
            // it to null before it is reassigned below.
            OnOSControlDeactivate( myActiveControl );

            myActiveControl = osControl;

            if( ActiveOSControl != null )
            {
                // Exceptions from reading the auto-fit properties are swallowed, leaving both
                // checkboxes at their earlier state.
                try
                {
                    chkFitColumns.Checked = ActiveOSControl.AutoFitColumns;
                    chkResizeFont.Checked = ActiveOSControl.AutoFitFont;
                }
                catch( Exception )
                {
                }

                // The combos and the date picker are filled before RefreshControlParams so the
                // texts it sets match entries already in the lists.
                setDisplayProperties();
                initColumnsCombo( ActiveOSControl );
                initOptSelModeCombo( ActiveOSControl );
                initValuationDatePicker( ActiveOSControl );
                RefreshControlParams();

                // Each handler added here has a matching removal in OnOSControlDeactivate; a new
                // subscription needs both sides or it stays attached after the control is left.
                ActiveOSControl.TestControlAvailabilityEvent += new VoidFunctionBool( OnTestControlAvailabilityChanged );
                ActiveOSControl.TestControlVisibilityEvent += new VoidFunctionBool( OnTestControlVisibilityChanged );
                ActiveOSControl.AutoFitColumnsChanged += new OSControl.AutoFitColumnsChangedProxyHandler( OnAutoFitColumnsChanged );
                ActiveOSControl.AutoFitFontChanged += new OSControl.AutoFitFontChangedProxyHandler(OnAutoFitFontChanged );
                ActiveOSControl.ColumnSetChanged += new OSControl.ColumnSetChangedProxyHandler( OnColumnSetChanged );
                ActiveOSControl.ValuationDateChanged += new OSControl.ValuationDateChangedProxyHandler( OnValuationDateChanged );
                ActiveOSControl.RefreshControlParamsEvent += new VoidFunction( RefreshControlParams );
                ActiveOSControl.OnActiveChartToolChangedEvent += new VoidFunction(ActiveChartToolChanged);

                // ShowTest is read before HandleChartToolEnablements, which enables the tool
                // buttons only when it is true.
                chkShowTest.Checked = ActiveOSControl.ShowTest;
                chkShowTest.Enabled = ActiveOSControl.IsTestControlAvailable;
                btnRecalculateRange.Enabled = ActiveOSControl.CanReinitRanges();

                // переключаем на тулбар тумблер показа снапшота или нет
                mySnapshotToggleButton.Checked = ActiveOSForm.ProxyKit.IsSnapshot_Default;

                // Enables the chart tool buttons, then checks the one matching the control's
                // current tool.
                HandleChartToolEnablements();
                ActiveChartToolChanged();
            }
            else
                if( ActiveSummaryOSControl != null )
                {
                    // The summary path has no option-selection-mode combo and no try block;
                    // RefreshControlParams only refreshes the column set for it.
                    chkFitColumns.Checked = ActiveSummaryOSControl.AutoFitColumns;
                    chkResizeFont.Checked = ActiveSummaryOSControl.AutoFitFont;
                    setDisplayProperties();
                    initColumnsCombo( ActiveSummaryOSControl );
                    initValuationDatePicker( ActiveSummaryOSControl );
                    RefreshControlParams();

                    // переключаем на тулбар тумблер показа снапшота или нет
                    mySnapshotToggleButton.Checked = ActiveOSForm.ProxyKit.IsSnapshot_Default;

                    ActiveSummaryOSControl.AutoFitColumnsChanged += new OSSummaryControl.AutoFitColumnsChangedProxyHandler( OnAutoFitColumnsChanged_Summary );
                    ActiveSummaryOSControl.AutoFitFontChanged += new OSSummaryControl.AutoFitFontChangedProxyHandler( OnAutoFitFontChanged_Summary );
                    ActiveSummaryOSControl.ColumnSetChanged += new OSSummaryControl.ColumnSetChangedProxyHandler( OnColumnSetChanged_Summary );
                }

            // Runs last so enablement reflects the control just activated, or the no-control case
            // when osControl is neither type.
            setToolbarItemEnablements();
        }

        internal void OnOSControlDeactivate( Control osControl )
        {
            if( ActiveOSControl != null )
            {
                ActiveOSControl.TestControlAvailabilityEvent -= new VoidFunctionBool( OnTestControlAvailabilityChanged );
                ActiveOSControl.TestControlVisibilityEvent -= new VoidFunctionBool( OnTestControlVisibilityChanged );
                ActiveOSControl.AutoFitColumnsChanged -= new OSControl.AutoFitColumnsChangedProxyHandler( OnAutoFitColumnsChanged );
                ActiveOSControl.AutoFitFontChanged -= new OSControl.AutoFitFontChangedProxyHandler( OnAutoFitFontChanged );
                ActiveOSControl.ColumnSetChanged -= new OSControl.ColumnSetChangedProxyHandler( OnColumnSetChanged );
                ActiveOSControl.ValuationDateChanged -= new OSControl.ValuationDateChangedProxyHandler( OnValuationDateChanged );
                ActiveOSControl.RefreshControlParamsEvent -= new VoidFunction( RefreshControlParams );
                ActiveOSControl.OnActiveChartToolChangedEvent -= new VoidFunction(ActiveChartToolChanged);

                // Runs while myActiveControl still refers to the control being left.
                HandleChartToolEnablements();
                ActiveChartToolChanged();
            }
            else
                if( ActiveSummaryOSControl != null )
                {
                    ActiveSummaryOSControl.AutoFitColumnsChanged -= new OSSummaryControl.AutoFitColumnsChangedProxyHandler( OnAutoFitColumnsChanged_Summary );
                    ActiveSummaryOSControl.AutoFitFontChanged -= new OSSummaryControl.AutoFitFontChangedProxyHandler( OnAutoFitFontChanged_Summary );
                    ActiveSummaryOSControl.ColumnSetChanged -= new OSSummaryControl.ColumnSetChangedProxyHandler( OnColumnSetChanged_Summary );
                }

            myActiveControl = null;
            setToolbarItemEnablements();
        }

        /// <summary>
        /// Three cases: an OSControl enables every item except the test and recalculate buttons,
        /// which follow the control; a summary control keeps only best fit, fit columns, resize
        /// font, column set and snapshot usable; no control disables everything.
        /// </summary>
        private void setToolbarItemEnablements()
        {
            if( ActiveOSControl != null )
            {
                tbSymbolEntry.Enabled = true;
                btnPickSymbol.Enabled = true;
                comboOptSelMode.Enabled = true;
                udLines.Enabled = true;
                btnShowAll.Enabled = true;
                btnHideZeroQty.Enabled = true;
                btnBestFit.Enabled = true;
                chkFitColumns.Enabled = true;
                chkResizeFont.Enabled = true;
                comboColumnSet.Enabled = true;
                dtPickerValuationDate.Enabled = true;

                chkShowTest.Enabled = ActiveOSControl.IsTestControlAvailable;
                btnRecalculateRange.Enabled = ActiveOSControl.CanReinitRanges();

                mySnapshotToggleButton.Enabled = true;
                // Refresh is usable only when the toggle is checked; an enabled but unchecked
                // toggle leaves refresh disabled.
                mySnapshotRefreshButton.Enabled = mySnapshotToggleButton.Enabled && mySnapshotToggleButton.Checked;
            }
            else
                if( ActiveSummaryOSControl != null )
                {
                    tbSymbolEntry.Enabled = false;
                    btnPickSymbol.Enabled = false;
                    comboOptSelMode.Enabled = false;
                    udLines.Enabled = false;
                    btnShowAll.Enabled = false;
                    btnHideZeroQty.Enabled = false;
                    btnBestFit.Enabled = true;
                    chkFitColumns.Enabled = true;
                    chkResizeFont.Enabled = true;
                    comboColumnSet.Enabled = true;
                    dtPickerValuationDate.Enabled = false;

                    chkShowTest.Enabled = false;
                    btnRecalculateRange.Enabled = false;

                    mySnapshotToggleButton.Enabled = true;
                    mySnapshotRefreshButton.Enabled = mySnapshotToggleButton.Enabled && mySnapshotToggleButton.Checked;
                }
                else
                {
                    tbSymbolEntry.Enabled = false;
                    btnPickSymbol.Enabled = false;
                    comboOptSelMode.Enabled = false;
                    udLines.Enabled = false;
                    btnShowAll.Enabled = false;
                    btnHideZeroQty.Enabled = false;
                    btnBestFit.Enabled = false;
                    chkFitColumns.Enabled = false;
                    chkResizeFont.Enabled = false;
                    comboColumnSet.Enabled = false;
                    dtPickerValuationDate.Enabled = false;

                    chkShowTest.Enabled = false;
                    btnRecalculateRange.Enabled = false;

                    mySnapshotToggleButton.Enabled = false;
                    // The toggle has just been disabled, so refresh is always disabled here.
                    mySnapshotRefreshButton.Enabled = mySnapshotToggleButton.Enabled && mySnapshotToggleButton.Checked;
                }
        }

        /// <summary>
        /// Reached only through the subscription made on the active OSControl, so ActiveOSControl
        /// is set when this runs.
        /// </summary>
        private void OnTestControlAvailabilityChanged( bool testControlAvailable )
        {
            chkShowTest.Enabled = testControlAvailable;
            btnRecalculateRange.Enabled = ActiveOSControl.CanReinitRanges();
        }

        private void OnTestControlVisibilityChanged( bool testControlVisible )
        {
            chkShowTest.Checked = testControlVisible;
            btnRecalculateRange.Enabled = ActiveOSControl.CanReinitRanges();
        }

        /// <summary>
        /// Reads the control's current property rather than newValue, then updates the resize-font
        /// enablement that depends on it.
        /// </summary>
        private void OnAutoFitColumnsChanged( OSControl osControl, bool newValue )
        {
            chkFitColumns.Checked = osControl.AutoFitColumns;
            setDisplayProperties();
        }

        private void OnAutoFitColumnsChanged_Summary( OSSummaryControl osControl, bool newValue )
        {
            chkFitColumns.Checked = osControl.AutoFitColumns;
            setDisplayProperties();
        }

        private void OnAutoFitFontChanged( OSControl osControl, bool newValue )
        {
            chkResizeFont.Checked = osControl.AutoFitFont;
            setDisplayProperties();
        }

        private void OnAutoFitFontChanged_Summary( OSSummaryControl osControl, bool newValue )
        {
            chkResizeFont.Checked = osControl.AutoFitFont;
            setDisplayProperties();
        }

        /// <summary>
        /// The control's column set changed, so the combo is rebuilt from its data source.
        /// </summary>
        private void OnColumnSetChanged( OSControl osControl, string newColumnSet )
        {
           initColumnsCombo( osControl );
        }

        private void OnValuationDateChanged(OSControl osControl, Date valuationDate)
        {
            initValuationDatePicker(osControl);
        }

        private void OnColumnSetChanged_Summary( OSSummaryControl osControl, string newColumnSet )
        {
           initColumnsCombo( osControl );
        }

        /// <summary>
        /// Toolbar-side overload, distinguished from the control events by its signature. An
        /// OSControl receives the full parameter set; a summary control gets the selected name
        /// written directly to its data source.
        /// </summary>
        private void OnColumnSetChanged( object sender, EventArgs e )
        {
            if( ActiveOSControl != null )
            {
                ApplyControlParams( sender, e );
            }
            else
                if( ActiveSummaryOSControl != null )
                {
                    ActiveSummaryOSControl.DataSource.CurrentColumnSetName = ( string ) comboColumnSet.SelectedItem;
                }
        }

        /// <summary>
        /// Resize font can only be switched while fit columns is checked.
        /// </summary>
        private void setDisplayProperties()
        {
            chkResizeFont.Enabled = chkFitColumns.Checked;
        }

        /// <summary>
        /// Rebuilds the list from the data source and appends the current name if it is missing, so
        /// it can always be selected: names {A, B} with current "C" give {A, B, C} with C selected.
        /// Does nothing to the combo while mySkipInitColumnsCombo is set.
        /// </summary>
        private void initColumnsCombo( Control osControl )
        {
            myApplyControlParamsEnabled = false;

            if( mySkipInitColumnsCombo == false )
            {
                if( osControl is OSControl )
                {
                    comboColumnSet.Items_Clear();
                    comboColumnSet.Items_AddRange( ( osControl as OSControl ).DataSource.GetAllColumnSetNames() );

                    if( comboColumnSet.Items.Contains( ( osControl as OSControl ).DataSource.CurrentColumnSetName ) == false )
                        comboColumnSet.Items_Add( ( osControl as OSControl ).DataSource.CurrentColumnSetName );

                    comboColumnSet.SelectedItem = ( osControl as OSControl ).DataSource.CurrentColumnSetName;
                    comboColumnSet.FitOptimalSize();
                }
                else
                    if( osControl is OSSummaryControl )
                    {
                        comboColumnSet.Items_Clear();
                        comboColumnSet.Items_AddRange( ( osControl as OSSummaryControl ).DataSource.GetAllColumnSetNames() );
                        if( comboColumnSet.Items.Contains( ( osControl as OSSummaryControl ).DataSource.CurrentColumnSetName ) == false )
                            comboColumnSet.Items_Add( ( osControl as OSSummaryControl ).DataSource.CurrentColumnSetName );

                        comboColumnSet.SelectedItem = ( osControl as OSSummaryControl ).DataSource.CurrentColumnSetName;
                        comboColumnSet.FitOptimalSize();
                    }
            }

            myApplyControlParamsEnabled = true;
        }

        /// <summary>
        /// Only an OSControl carries a user valuation date; a summary control or null shows
        /// Date.Undefined. A null argument matches neither type test, so it is handled without a
        /// cast.
        /// </summary>
        private void initValuationDatePicker(Control osControl)
        {
            myApplyControlParamsEnabled = false;

            Date value;
            if (osControl is OSControl)
            {
                var osOSControl = osControl as OSControl;
                value = osOSControl.DataSource.UserValuationDate;
            }
            else if (osControl is OSSummaryControl)
            {
                value = Date.Undefined;
            }
            else
            {
                value = Date.Undefined;
            }

            dtPickerValuationDate.Value = value;

            myApplyControlParamsEnabled = true;
        }

        ////////////////////////////////////////////////////////////

        private void OnSymbolEntryEnterKeyPressed( object sender, EventArgs e )
        {
            // Enter does nothing when the active control is a summary control or none.
            if( ActiveOSControl == null )
                return;

            string symbol = tbSymbolEntry.Text.Trim();
            // The validator can rewrite symbol through ref; the box is updated to that form in
            // both outcomes, but parameters are applied only when the symbol is accepted.
            if( DalleZo.Avalanche.ExpressionFunctions.InputValidator.UpdateValidateSymbolNameAndShowHint( ActiveOSControl.Kit, ref symbol, tbSymbolEntry.CurrentTextBox ) == false )
            {
                if( tbSymbolEntry.Text.Trim() != symbol )
                    tbSymbolEntry.Text = symbol;
                return;
            }
            else
                if( tbSymbolEntry.Text.Trim() != symbol )
                    tbSymbolEntry.Text = symbol;

            // After applying, focus returns to the grid so typing continues there.
            ApplyControlParams(sender, e);
            if( myActiveControl != null )
                myActiveControl.Focus();
        }

        /// <summary>
        /// Builds a new OSControlParams on each call from every item value and hands it to the
        /// active OSControl; summary controls and no control are left unchanged.
        /// </summary>
        private void ApplyControlParams( object sender, EventArgs e )
        {
            if (!myApplyControlParamsEnabled)
                return;

            if (ActiveOSControl != null)
            {
                OSControlParams osControlParams = new OSControlParams();
                osControlParams.SearchQuery = tbSymbolEntry.Text;
                osControlParams.NStrikes = (int) udLines.Value;
                osControlParams.ShowAllStrikes = btnShowAll.Checked;
                osControlParams.HideZeroQtyLines = btnHideZeroQty.Checked;
                osControlParams.OptionSelectionMode = OSOptionSelectionMode.FromName( comboOptSelMode.Text );
                mySkipInitColumnsCombo = true;
                osControlParams.CurrentColumnSetName = comboColumnSet.Text;
                mySkipInitColumnsCombo = false;
                osControlParams.UserValuationDate = dtPickerValuationDate.Value;
                ActiveOSControl.ApplyControlParams( osControlParams );
            }
            else
                if (ActiveSummaryOSControl != null)
                {
                    // не применяем
                }
        }

        private void OnSymbolEntryKeyPressed( object sender, KeyPressEventArgs e )
        {

        }

        /// <summary>
        /// Opens the symbol chooser for option symbols, seeded with the box text; an empty result
        /// cancels, otherwise only the first pick is used and applied.
        /// </summary>
        private void OnPickSymbol( object sender, EventArgs e )
        {
            if( ActiveOSControl == null )
                return;

            string[] pickedSymbols = DalleZo.Avalanche.SymbolChoice.SymbolChoice.ChooseOneWithoutForwards(
                ActiveOSControl.Kit,
                ActiveOSControl,
                new Point( 0, 0 ),
                new SymbolName( tbSymbolEntry.Text ),
                SymbolType.Option
                );
            if( pickedSymbols.Length == 0 )
                return;

            tbSymbolEntry.Text = pickedSymbols[ 0 ];
            ApplyControlParams(sender, e);

            myActiveControl.Focus();
        }

        /// <summary>
        /// Lists every OSOptionSelectionMode by Name and selects the control's current mode, with
        /// the apply guard cleared during the fill.
        /// </summary>
        private void initOptSelModeCombo( OSControl osControl )
        {
            myApplyControlParamsEnabled = false;

            comboOptSelMode.Items.Clear();
            foreach (OSOptionSelectionMode optSelMode in OSOptionSelectionMode.All)
                comboOptSelMode.Items_Add( optSelMode.Name );

            comboOptSelMode.SelectedItem = osControl.DataSource.OptionSelectionMode.Name;
            comboOptSelMode.FitOptimalSize();

            myApplyControlParamsEnabled = true;
        }

        /// <summary>
        /// Changing ShowTest can change test availability and always changes whether chart tools
        /// apply, so both are recomputed.
        /// </summary>
        private void chkShowTest_CheckedChanged( object sender, EventArgs e )
        {
            if( ActiveOSControl != null )
            {
                ActiveOSControl.ShowTest = chkShowTest.Checked;
                chkShowTest.Enabled = ActiveOSControl.IsTestControlAvailable;

                HandleChartToolEnablements();
            }
        }

        private void btnRecalculateRange_Click( object sender, EventArgs e )
        {
            if( ActiveOSControl != null )
                ActiveOSControl.ReinitRanges();
        }

        /// <summary>
        /// Finds the tool whose button raised the event. Clicking the already active tool returns
        /// without calling ChangeChartTool.
        /// </summary>
        private void ChartToolOnCheckedChange(object sender, EventArgs e)
        {
            if (ActiveOSControl != null)
            {
                for (int i = 0; i < myChartToolsToolbarButtons.Length; i++)
                {
                    if (myChartToolsToolbarButtons[i].CurrentButton == sender)
                    {
                        ChartToolInfo chartToolInfo = OSChartTools.All[i];

                        // если это текущий, то нужно включить выпуклую кнопку обратно и выйти без изменений
                        {
                            Type curTooltype = ActiveOSControl.GetActiveChartTool().GetType();
                            Type thisDrawingtype = OSChartTools.All[i].ToolType;
                            if (thisDrawingtype == curTooltype)
                            {
                                return;
                            }
                        }

                            ActiveOSControl.ChangeChartTool(chartToolInfo);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks exactly the buttons whose ToolType equals the active tool's type; with no active
        /// control the comparison is against null.
        /// </summary>
        private void ActiveChartToolChanged()
        {
            IChartTool activeChartTool = ActiveOSControl == null ? null : ActiveOSControl.GetActiveChartTool();
            Type activeDrawingType = activeChartTool == null ? null : activeChartTool.GetType();

            for (int i = 0; i < OSChartTools.All.Length; i++)
                myChartToolsToolbarButtons[i].Checked = OSChartTools.All[i].ToolType == activeDrawingType;
        }

        /// <summary>
        /// Tool buttons are enabled only while an OSControl is active and its ShowTest is on.
        /// </summary>
        private void HandleChartToolEnablements()
        {
            for( int i = 0; i < myChartToolsToolbarButtons.Length; i++ )
                myChartToolsToolbarButtons[ i ].Enabled = ActiveOSControl != null && ActiveOSControl.ShowTest;
        }

        /// <summary>
        /// Same guarded sequence as OnValuationDateValueChanged.
        /// </summary>
        private void OnValuationDateChanged( object sender, EventArgs e )
        {
            if( myInOnValuationDateChanged )
                return;
            myInOnValuationDateChanged = true;

            ApplyControlParams(sender, e);
            initValuationDatePicker(ActiveOSControl);

            myInOnValuationDateChanged = false;
        }

        /// <summary>
        /// Applies the picked date, then reloads the picker from the control's stored
        /// UserValuationDate so it shows the value the control kept; the guard stops that write
        /// from re-entering this handler.
        /// </summary>
        private void OnValuationDateValueChanged( object sender, EventArgs e )
        {
            if (myInOnValuationDateChanged)
                return;
            myInOnValuationDateChanged = true;

            ApplyControlParams(sender, e);
            initValuationDatePicker(ActiveOSControl);

            myInOnValuationDateChanged = false;
        }

        private void OnSnapshotToggleButton_Click( object sender, EventArgs e )
        {
        }

        /// <summary>
        /// Stores the toggle state as the form's snapshot default, then recomputes enablement
        /// because the refresh button depends on Checked.
        /// </summary>
        private void OnSnapshotToggleButton_CheckedChanged(object sender, EventArgs e)
        {
            ActiveOSForm.ProxyKit.IsSnapshot_Default = mySnapshotToggleButton.Checked;
            setToolbarItemEnablements();
        }

        ////////////////////

        private void OnSnapshotRefreshButton_Click(object sender, EventArgs e)
        {
            // Asks the active form's ProxyKit to refresh.
            ActiveOSForm.ProxyKit.Refresh();
        }

        ////////////////////////////////////////////////////////////

        /// <summary>
        /// Отвечает за определение и выбор даты задёжки котировки, которую используем для расчетов.
        /// </summary>
        internal class ValuationDateUtility
        {
            /// <summary>
            /// Three cases by value: TODAY_STRING gives Value.UndefinedDate, SELECT_STRING opens
            /// the date dialog, and any other text is parsed with DateTime.Parse under the current
            /// culture, with a parse failure also giving Value.UndefinedDate.
            /// </summary>
            static public Date GetValuationDate( Form parentForm, Date currentDate, string valDateString )
            {
                if( valDateString == TODAY_STRING )
                {
                    return Value.UndefinedDate; // ‘UndefinedDate’ значит “Today”
                }
                else
                    if( valDateString == SELECT_STRING )
                    {
                        return SelectValuationDate( parentForm, currentDate );
                    }
                    else
                    {
                        try
                        {
                            DateTime valDateDateTime = DateTime.Parse( valDateString );
                            return Date.From( valDateDateTime );
                        }
                        catch
                        {
                            return Value.UndefinedDate;
                        }
                    }
            }

            /// <summary>
            /// The dialog opens on today when currentDate is undefined; cancelling returns
            /// currentDate unchanged, which may still be undefined.
            /// </summary>
            static public Date SelectValuationDate( Form parentForm, Date currentDate )
            {
                Date valDate = currentDate;
                if( Value.IsUndefined( valDate ) )
                    valDate = Date.Today;
                bool accepted = DatePickerDialog.Execute( parentForm, "Select Valuation Date", ref valDate );
                if( accepted == false )
                {
                    valDate = currentDate;
                }
                return valDate;
            }

            ////////////////////////////////////////////////////////////

            static public readonly string TODAY_STRING = "<Today>";
            /// <summary>
            /// Both strings are matched by value in GetValuationDate, so their text must equal what
            /// the caller passes in.
            /// </summary>
            static public readonly string SELECT_STRING = "<Choose>...";
        }
    }
}
