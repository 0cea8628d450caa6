namespace DetailedQuotes {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Printing;
    using System.IO;
    using System.Windows.Forms;
    using System.Linq;
    using System.Runtime.Serialization;
    using LorleZo;
    using DalleZo.Avalanche;
    using DalleZo.Avalanche.DataExchange;
    using DalleZo.Avalanche.Charts;
    using DalleZo.Avalanche.ExpressionFunctions;
    using DalleZo.Avalanche.KitSupport;
    using DalleZo.Avalanche.PlugIn;
    using DalleZo.Avalanche.Printing;
    using DalleZo.Avalanche.RecordSuite;
    using DalleZo.Avalanche.SymbolChoice;
    using DalleZo.Utility;
    using DetailedQuotes.Actions;
    using DalleZo.Utility.Serialization;
    using DalleZo.Utility.Undo;
    
    // Summary:
    //     A form for Detailed Quotes
    [Serializable]
    public class DetailedQuotesForm : AvalancheFormBase, IPrintable, DomObjectContainer, DomObject, IToolbarSource, ISymbolEditReplacer, IDQDnDHandler, ISymbolLinkReceiver, ISymbolLinkClient {
        #region Initialization and Cleanup

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && mySubscribedToACEvents) {
                SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= OnAutoCompleteSearchDone;
            }
            if (disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // DetailedQuotesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(407, 430);
            this.KeyPreview = true;
            this.Name = "DetailedQuotesForm";
            this.Text = "Detailed Quotes";
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructors

        // Summary:
        //     creates a new instance of a form to show detailed quotes for the given template
        // Parameters:
        //   kit:
        //     the kit to use to subscribe to the appropriate market data
        //
        //   template:
        //     the DetailQuote Template to use to create this form
        public DetailedQuotesForm(Kit kit, FormTemplate template) {
            // The form starts with an empty client area. With AutoSizeMode GrowAndShrink, its size
            // comes from the docked display control.
            this.ClientSize = new System.Drawing.Size(0, 0);

            // The toolbar is built first because the EditMode setter below writes to
            // myEditModeButton.
            this.BuildToolbar();

            //create our own kit based on the provided one
            base.CreateLocalKit(kit);

            //create our dao and subscribe to symbol updates
            this.myDataSource = new DetailedQuotesDataSource(base.LocalKit);

            //remember the template
            this.myTemplate = template;

            //set caption
            base.Caption = "Detailed Quotes";

            // The display control must exist before EditMode, ShowToolTip and
            // ApplyDefaultProperties run, since each of them writes to it.
            this.DetailQuoteDisplayControl = new DetailedQuotesDisplayControl();
            this.DetailQuoteDisplayControl.DataSource = this.myDataSource;
            this.DetailQuoteDisplayControl.PopupMenuItemsDelegate = new DetailedQuotesGrid.PopupMenuItemsDelegateType(this.GetDefaultPopupMenuItems);
            this.DetailQuoteDisplayControl.DnDHandler = this;
            this.DetailQuoteDisplayControl.AllowDrop = true;
            this.DetailQuoteDisplayControl.DetailedQuoteKeyPressEvent += new KeyPressEventHandler(this.DetailQuoteDisplayControl_DetailedQuoteKeyPressEvent);            

            // EditMode is set directly here and not through the undo buffer, so this initial state
            // cannot be undone.
            this.EditMode = true;
            this.ShowToolTip = true;

            // Loads the template defaults into myProperties and pushes a clone to the grid.
            this.ApplyDefaultProperties();

            // Add the control to the form.
            base.Controls.Add(this.DetailQuoteDisplayControl);
            this.DetailQuoteDisplayControl.Dock = DockStyle.Fill;
            this.ClientSizeChanged += new EventHandler(this.DetailedQuotesForm_ClientSizeChanged);

            // Keeps the caption in step with the symbol's display name.
            this.myDataSource.SymbolNameChanged += this.Symbol_NameChanged;

            this.mySymbolEntryTextBox.Focus();

            // New windows join symbol link group LINK_2. The deserializing constructor uses the
            // same value when the stream has none.
            this.SymbolLinkLevel = ESymbolLinkLevel.LINK_2;
        }

        /// <summary>
        /// Only keys the grid did not handle are forwarded, so typing on the grid starts symbol
        /// entry without stealing the grid's own keys.
        /// </summary>
        private void DetailQuoteDisplayControl_DetailedQuoteKeyPressEvent(object sender, KeyPressEventArgs e) {
            if (!e.Handled)
                this.ProcessText(e.KeyChar);
        }

        /// <summary>
        /// The toolbar button shows the inverse of EditMode: Checked is true when edit mode is off.
        /// </summary>
        public bool EditMode {
            get { return this.myEditMode; }
            set {
                this.DetailQuoteDisplayControl.EditMode = value;
                this.myEditMode = value;
                // Setting Checked to the inverse makes Checked differ from EditMode, so
                // btnEditMode_CheckedChanged sees no user toggle and queues no second undo action.
                if (this.myEditModeButton.Checked == value) {
                    this.myEditModeButton.Checked = !value;
                }
            }
        }

        public bool ShowToolTip {
            get { return this.myShowToolTip; }
            set {
                this.DetailQuoteDisplayControl.ShowToolTip = value;
                this.myShowToolTip = value;
            }
        }

        /// <summary>
        /// The border width is the outer width minus the client width, recomputed on every client
        /// resize so the minimum-size calculation works from the current frame.
        /// </summary>
        private void DetailedQuotesForm_ClientSizeChanged(object sender, EventArgs e) {
            this.borderWidth = base.Size.Width - base.ClientSize.Width;
            this.SetMinimumSize();
        }

        public DetailedQuotesDataSource DataSource {
            get { return this.myDataSource; }
        }

        public string CaptionBase {
            get { return "Detailed Quotes"; }
        }


        // Summary:
        //     creates a new form to show detailed quotes based on the template and second constructor
        //     modifying the kit, template and serialization stream
        // Parameters:
        //   kit:
        //     the kit to use to subscribe to the appropriate market data
        //
        //   template:
        //     the Detailed Quotes Template to use to create this form
        //
        //   formatter:
        //     the formatter to use when serializing the content stream below
        //
        //   stream:
        //     the understood serialized content
        public DetailedQuotesForm(Kit kit, FormTemplate template, IFormatter formatter, System.IO.Stream stream) {
            // The read order below must match the write order in Serialize: display control, last
            // symbol, properties, then the optional editMode, showToolTip and SymbolLinkLevel
            // nodes, then the data source.
            HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);

            //build the toolbar
            BuildToolbar();

            //prepare to read our symbol
            ha.BeginRead();

            //create our own kit based on the provided one
            base.CreateLocalKit(kit);

            //create our dao and subscribe to symbol updates
            this.myDataSource = new DetailedQuotesDataSource(base.LocalKit);

            //create our form according to the template
            this.myTemplate = template;

            //set the caption
            base.Caption = CaptionBase;

            //deserialize ourselves

            //DetailQuotesDisplayControl
            this.DetailQuoteDisplayControl = (DetailedQuotesDisplayControl)ha.Formatter.Deserialize();

            //last symbol
            this.LastSymbol = (string)ha.Formatter.Deserialize();

            //properties
            this.FormProperties = (DetailedQuotesProperties)ha.Formatter.Deserialize();

            // EditMode
            string peek = ha.Formatter.PeekNodeName();
            // Streams written without an editMode node skip it, and EditMode keeps its field
            // default of false.
            if (peek == "editMode")
                this.EditMode = (bool)ha.Formatter.Deserialize();

            peek = ha.Formatter.PeekNodeName();
            // A missing showToolTip node leaves ShowToolTip at its field default of false.
            if (peek == "showToolTip")
                this.ShowToolTip = (bool)ha.Formatter.Deserialize();

            peek = ha.Formatter.PeekNodeName();
            // A missing SymbolLinkLevel node falls back to LINK_2, the same level a newly created
            // form gets.
            if (peek == "SymbolLinkLevel")
                this.SymbolLinkLevel = (ESymbolLinkLevel)ha.Formatter.Deserialize();
            else
                this.SymbolLinkLevel = ESymbolLinkLevel.LINK_2;

            // Properties are pushed to the display control only after all form-level nodes are
            // read, so the grid gets the restored settings rather than defaults.
            this.ApplyProperties();

            //create a new DataSource and read it in
            this.myDataSource = new DetailedQuotesDataSource(base.LocalKit);
            // This data source replaces the one created above. It is the one that reads its state
            // from the stream and gets wired to the grid, caption and DOM, so it must be hooked up
            // before Deserialize raises SymbolNameChanged.
            this.myDataSource.SymbolNameChanged += this.Symbol_NameChanged;
            // The data source reads from the raw stream inside the adapter's BeginRead/EndRead
            // pair, right after the form's own nodes, mirroring Serialize.
            myDataSource.Deserialize(formatter, stream);

            //can't do in toolbar as toolbar above loads just once, so add it here
            this.ClientSizeChanged += new EventHandler(this.DetailedQuotesForm_ClientSizeChanged);

            //redirect the grid's DataSource to the new dataSource
            this.DetailQuoteDisplayControl.DataSource = myDataSource;
            this.DetailQuoteDisplayControl.PopupMenuItemsDelegate = new DetailedQuotesGrid.PopupMenuItemsDelegateType(this.GetDefaultPopupMenuItems);
            this.DetailQuoteDisplayControl.Dock = DockStyle.Fill;
            // Restores the grid's symbol from the deserialized LastSymbol.
            this.DetailQuoteDisplayControl.Symbol = this.LastSymbol;
            this.DetailQuoteDisplayControl.AllowDrop = true;
            this.DetailQuoteDisplayControl.DnDHandler = this;
            this.DetailQuoteDisplayControl.DetailedQuoteKeyPressEvent += new KeyPressEventHandler(this.DetailQuoteDisplayControl_DetailedQuoteKeyPressEvent);

            // Add the control to the form.
            base.Controls.Add(this.DetailQuoteDisplayControl);

            //done with deserialization
            ha.EndRead();

            this.mySymbolEntryTextBox.Focus();
        }

        /// <summary>
        /// A null name resets the caption to "Detailed Quotes". Otherwise the short name is
        /// appended, as in "Detailed Quotes - X".
        /// </summary>
        private void Symbol_NameChanged(ErgonomicName ename) {
            base.Caption = CaptionBase + ((ename != null) ? " - " + ename.ShortName : string.Empty);
        }
        
        // Summary:
        //     updates the detailed quotes form to respect changed properties
        public void ApplyProperties() {
            /* DQ Associated properties */
            //tell the grid to update itself
            this.DetailQuoteDisplayControl.Properties = this.FormProperties.Clone();
            // The grid gets a clone, so later changes to the grid's copy do not alter the form's
            // properties, and the form's copy does not alter the grid's.
            this.DetailQuoteDisplayControl.Refresh();

            //extract border information
            this.borderWidth = this.Width - this.ClientSize.Width;

            //resize the window
            this.SetMinimumSize();
        }

        private void SetMinimumSize() {
        }

        // Summary:
        //     Resets the properties to the defaults. Calling this function is similar to
        //     the user clicking Reset on the Display Settings Dialog
        public void ApplyDefaultProperties() {
            // Returns silently when called before the display control exists. Properties then stay
            // unset until the control is created.
            if (this.DetailQuoteDisplayControl == null)
                return;

            this.myProperties = DetailedQuotesTemplate.DefaultFormProperties.Clone();

            this.ApplyProperties();
        }

        /// <summary>
        /// Builds the grid's context menu. Record-source items come first, followed by a separator,
        /// and only when a symbol is set. Then come the display toggles and the settings entry.
        /// </summary>
        private MenuItem[] GetDefaultPopupMenuItems(bool isEmptySelection) {
			List<MenuItem> menuItems = new List<MenuItem>();

            List<MenuItem> fromFormMenuItems = this.getParentFormMenuItems();
            if(fromFormMenuItems != null && fromFormMenuItems.Count > 0) {
                menuItems.AddRange(fromFormMenuItems);
                menuItems.Add(new MenuItem("-"));
            }

			MenuItem showHeader = new MenuItem("Show Header", this.OnShowHeader);
            showHeader.Checked = this.myProperties.ShowHeader;
            // Each show item is enabled only while at least one of the other two parts is visible,
            // so the last visible part cannot be hidden. For example, with only the grid shown,
            // Show Grid is disabled.
            showHeader.Enabled = this.myProperties.ShowGrid || this.myProperties.ShowChart;
			menuItems.Add(showHeader);
			
			MenuItem showChart = new MenuItem("Show Chart", this.OnShowChart);
            showChart.Checked = this.myProperties.ShowChart;
            showChart.Enabled = this.myProperties.ShowGrid || this.myProperties.ShowHeader;
			menuItems.Add(showChart);

            MenuItem showGrid = new MenuItem("Show Grid", this.OnShowGrid);
            showGrid.Checked = this.myProperties.ShowGrid;
            showGrid.Enabled = this.myProperties.ShowHeader || this.myProperties.ShowChart;
            menuItems.Add(showGrid);

			menuItems.Add(new MenuItem("-"));

            MenuItem flipMenuItem = new MenuItem("Flip Layout", this.OnFlipLayout);
            
            menuItems.Add(flipMenuItem);

            menuItems.Add(new MenuItem("-"));           

            MenuItem displayProperties = new MenuItem("Display Settings...", this.OnDisplayProperties);
            menuItems.Add(displayProperties);
            
            return menuItems.ToArray();
        }

        private List<MenuItem> getParentFormMenuItems() {
            // With no symbol there is no record to offer actions for, so an empty list is returned
            // and the leading separator is skipped.
            if(!string.IsNullOrEmpty(this.DetailQuoteDisplayControl.Symbol))
                return (PopUpMenuManager.Instance.GetMenuItemsForSingleRecordSource(DetailedQuotesTemplate.Instance, this.DetailQuoteDisplayControl.Symbol)).ToList();
            return new List<MenuItem>();
        }

        #endregion

        #region Event Handlers

        private void OnFlipLayout(object sender, EventArgs e) {
            if(sender is MenuItem) {
                // Display changes always work on a clone passed to an undoable action. The current
                // properties are never modified in place, so undo can restore them.
                var newcp = this.myProperties.Clone();
                newcp.Orientation = newcp.Orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;

                UserAction action = new ChangeFormDisplaySettingsAction(this, newcp);
                UndoBuffer.Get.Execute(action);
            }
        }

        private void OnHorizontalLayout(object sender, EventArgs e) {
            if(sender is MenuItem) {
                var newcp = this.myProperties.Clone();
                newcp.Orientation = Orientation.Horizontal;

                UserAction action = new ChangeFormDisplaySettingsAction(this, newcp);
                UndoBuffer.Get.Execute(action);
            }
        }

        private void OnVerticalLayout(object sender, EventArgs e) {
            if(sender is MenuItem) {
                var newcp = this.myProperties.Clone();
                newcp.Orientation = Orientation.Vertical;

                UserAction action = new ChangeFormDisplaySettingsAction(this, newcp);
                UndoBuffer.Get.Execute(action);
            }
        }

        private void OnShowHeader(object sender, EventArgs e) {
            if(sender is MenuItem) {
                MenuItem showHeader = sender as MenuItem;
                var newcp = this.myProperties.Clone();
                // The new value is the inverse of the check state captured when the menu was
                // built.
                newcp.ShowHeader = !showHeader.Checked;

                UserAction action = new ChangeFormDisplaySettingsAction(this, newcp);
                UndoBuffer.Get.Execute(action);
            }
        }

        private void OnShowChart(object sender, EventArgs e) {
            if(sender is MenuItem) {
                MenuItem showChart = sender as MenuItem;
                var newcp = this.myProperties.Clone();
                newcp.ShowChart = showChart.Checked ? false : true;

                UserAction action = new ChangeFormDisplaySettingsAction(this, newcp);
                UndoBuffer.Get.Execute(action);
            }
        }

        private void OnShowGrid(object sender, EventArgs e) {
            if(sender is MenuItem) {
                MenuItem showGrid = sender as MenuItem;
                var newcp = this.myProperties.Clone();
                newcp.ShowGrid = !showGrid.Checked;

                UserAction action = new ChangeFormDisplaySettingsAction(this, newcp);
                UndoBuffer.Get.Execute(action);
            }
        }

        private void OnDisplayProperties(object sender, EventArgs e) {
            using(DetailedQuotesPropertiesDialog dlg = new DetailedQuotesPropertiesDialog(this)) {
                dlg.ApplyTo = OnApplyPropertiesToHandler;
                var newcp = this.myProperties.Clone();
                // The dialog gets the live properties to show. Changes come back only through
                // OnApplyPropertiesToHandler.
                dlg.SetData(this.myProperties);

                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Applies the dialog's settings to every Detailed Quotes form in the environment, plus the
        /// default for new windows if requested, as one composite undo step.
        /// </summary>
        private void OnApplyPropertiesToHandler(AvalancheEnvironmentForms env, DetailedQuotesProperties newcp, bool isChangeDefaultChecked) {
            CompositeAction userAction = new CompositeAction(String.Empty);
            bool changed = false;
            bool changedDefault = false;

            foreach(AvalancheForm form in env.FormSet) {
                if(!(form is DetailedQuotesForm))
                    continue;

                DetailedQuotesForm dqform = form as DetailedQuotesForm;

                // Forms whose settings already equal the new ones are skipped, so they add no undo
                // entries.
                if(!newcp.Equals(dqform.myProperties)) {
                    UserAction action = new ChangeFormDisplaySettingsAction(dqform, newcp);
                    userAction.AddUserAction(action);
                    changed = true;
                }
            }

            // The default is changed only if it actually differs, so a no-op does not create an
            // undo entry.
            if(isChangeDefaultChecked && !newcp.Equals(DetailedQuotesTemplate.DefaultFormProperties)) {
                UserAction action = new ChangeDefaultPropertiesForNewWindows(newcp);
                userAction.AddUserAction(action);
                changedDefault = true;
            }

            // Nothing differs: no undo entry is recorded.
            if(userAction.ActionCount <= 0) {               // no actions have been added
                return;
            }
            else {
                // The undo entry's name reflects which of the two kinds of change it contains.
                if(changedDefault) {
                    if(changed) {
                        userAction.SetActionName("Change Default and Display Settings For " + env.AvalancheEnvironmentName);
                    }
                    else {
                        userAction.SetActionName("Change Default Quotes Grid Display Settings");
                    }
                }
                else {
                    if(changed) {
                        userAction.SetActionName("Change Display Settings For " + env.AvalancheEnvironmentName);
                    }
                }

                UndoBuffer.Get.Execute(userAction);
            }
        }

        private void OnMenuProperties(object sender, EventArgs e) {
        }

        #region Toolbar

        // Summary:
        //     Builds the toolbar represented by this form
        private void BuildToolbar() {
            // symbol
            mySymbolEntryTextBox = new ToolbarAutoCompleteTextBoxProxy("SymbolEntryComboBox");

            // pick symbol button
            myPickSymbolButton = new ToolbarButtonProxy("PickSymbolButton");

            // Edit mode button
            myEditModeButton = new ToolbarButtonProxy("DetailedQuoteEditModeButton");

            // The toolbar shows these proxies in this order: symbol box, pick button, edit-mode
            // button.
            myProxies = new IToolbarItemProxy[] 
			{ 
				mySymbolEntryTextBox, 
				myPickSymbolButton, 
				myEditModeButton
			};

            #region events
            mySymbolEntryTextBox.TextChangedByUser += OnSymbolEntryTextChangedByUser;
            mySymbolEntryTextBox.EnterKeyPressed += OnSymbolEntryEnterPressed;
            mySymbolEntryTextBox.KeyPress += OnSymbolEntryTextboxKeyPressed;
            mySymbolEntryTextBox.SelectionChangeCommitted += OnSymbolEntryTextBoxSelectionChangeCommitted;
            mySymbolEntryTextBox.ArrowRMBClick += OnSymbolEntryTextBox_ArrowRMBClick;

            myPickSymbolButton.Click += OnPickSymbolButtonClicked;

            myEditModeButton.CheckedChanged += new EventHandler(this.btnEditMode_CheckedChanged);
            #endregion
        }
        
        // Summary:
        //     A wrapper around the EditMode property for the toolbar use
        private void btnEditMode_CheckedChanged(object sender, EventArgs e) {
            // Checked equal to EditMode can only mean the user clicked the button, since the
            // EditMode setter always leaves them opposite. The change goes through the undo buffer
            // and does not take effect here directly.
            if(this.myEditModeButton.Checked == this.EditMode) {
                SwitchEditModeAction action = new SwitchEditModeAction(this, !EditMode);
                UndoBuffer.Get.Execute(action);
            }
        }
        // Summary:
        //     handles TextChangedByUser event for the symbol text box on the toolbar
        private void OnSymbolEntryTextChangedByUser(object sender, EventArgs e) {

            // Auto-complete queries run only when a search mode is active, which means a mode
            // value above zero.
            if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0) {
                // The flag keeps the search-done handler from being attached more than once. It is
                // detached on Escape, when a symbol is committed and when the form is disposed.
                if (!mySubscribedToACEvents) {
                    SymbolsAutoComplete.Instance.AutoCompleteSearchDone += OnAutoCompleteSearchDone;
                    mySubscribedToACEvents = true;
                }
                SymbolsAutoComplete.Instance.AddQuery(mySymbolEntryTextBox.Text);
            }
        }
        private void OnSymbolEntryTextBoxSelectionChangeCommitted(object sender, EventArgs e) {
            // Committing a drop-down choice behaves like pressing Enter: the symbol is set only if
            // the text differs from the last one.
            this.mySymbolEntryTextBox.Text = (string)this.mySymbolEntryTextBox.SelectedItem;

            if (AnythingToChange())
                OnSetSymbolButtonClicked(null, new EventArgs());
        }

        private void OnPickSymbolButtonClicked(object sender, EventArgs e) {
            // The dialog can be cancelled. An empty result leaves the text box and the symbol
            // unchanged.
            string[] symbols = SymbolChoice.Choose(LocalKit, this, new Point(0, 0), new SymbolName(this.mySymbolEntryTextBox.Text), false, false);
            if (symbols.Length == 0)
                return;
            else
                this.mySymbolEntryTextBox.Text = symbols[0];

            if (mySymbol != null) {
                UndoBuffer.Get.Execute(new SetSymbolAction(this, mySymbol.ToString()));
            }
            else {
                UndoBuffer.Get.Execute(new SetSymbolAction(this, this.mySymbolEntryTextBox.Text));
            }
            DetailQuoteDisplayControl.Focus();
        }

        private void OnACSearchTypeChanged() {
            // After the search mode changes, any text already typed is re-queried under the new
            // mode.
            this.mySymbolEntryTextBox.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
            if (SymbolsAutoComplete.Instance.CurrentSearchMode > 0 && this.mySymbolEntryTextBox.Text.Length > 0)
                this.OnSymbolEntryTextChangedByUser(null, null);
        }

        private void OnSymbolEntryTextBox_ArrowRMBClick(object sender, EventArgs e) {
            SymbolsAutoComplete.Instance.SearchTypeChanged = OnACSearchTypeChanged;
            // The settings popup opens below the text box, 12 pixels in from its right edge.
            SymbolsAutoComplete.Instance.InvokeAutoCompleteSettings(sender as Control,
                                             new Point((sender as Control).Width - 12, (sender as Control).Height));
        }

        private void OnSymbolEntryTextboxKeyPressed(object sender, KeyPressEventArgs e) {
            // Character 27 is Escape. It stops listening for auto-complete results and returns
            // focus to the grid without setting a symbol.
            if (e.KeyChar == 27) {
                if (mySubscribedToACEvents) {
                    SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= OnAutoCompleteSearchDone;
                    mySubscribedToACEvents = false;
                }
                DetailQuoteDisplayControl.Focus();
            }
        }

        private void OnAutoCompleteSearchDone(string keyword, int searchType, AutoCompleteSymbol[] symbols) {
            // Results are used only if they match the current trimmed, upper-cased text and the
            // current search mode. This drops late answers to earlier keystrokes.
            if (symbols != null && symbols.Length > 0 && keyword == mySymbolEntryTextBox.Text.Trim().ToUpperInvariant() && searchType == SymbolsAutoComplete.Instance.CurrentSearchMode)
                mySymbolEntryTextBox.LookupList = symbols;
        }

        private void OnSymbolEntryEnterPressed(object sender, EventArgs e) {
            if (AnythingToChange())
                OnSetSymbolButtonClicked(sender, new EventArgs());
            DetailQuoteDisplayControl.Focus();
        }

        /// <summary>
        /// Compares the raw text with the last committed symbol. Re-entering the same text does
        /// nothing.
        /// </summary>
        private bool AnythingToChange() {
            return mySymbolEntryTextBox.Text != myLastSymbol;
        }

        private void ProcessText(char key) {
            // Only characters that can start a symbol (letters, digits and @%+-$=) are redirected
            // from the grid to the symbol box.
            if (char.IsLetterOrDigit(key) || "@%+-$=".IndexOf(key) != -1) {
                ToolbarAutoCompleteTextBox textBox = mySymbolEntryTextBox.CurrentTextBox;
                // The box must be hosted in a toolbar (two parent levels up) before it can take
                // focus.
                if (textBox != null && textBox.Parent.Parent != null) {
                    // Selecting all first makes the forwarded key replace the old text instead of
                    // appending to it.
                    mySymbolEntryTextBox.SelectAll();
                    mySymbolEntryTextBox.Focus();
                    mySymbolEntryTextBox.ForceKey(key);
                }
            }
        }

        // Summary:
        //     handler for when the SetSymbol button is clicked
        private void OnSetSymbolButtonClicked(object sender, EventArgs e) {
            // Empty text clears the form's symbol through an undoable action.
            if (mySymbolEntryTextBox.Text.Length == 0) {
                UndoBuffer.Get.Execute(new SetSymbolAction(this, null));
                return;
            }

            string symbolFormatted = mySymbolEntryTextBox.Text;

            // The validator may rewrite the text into its preferred form. A false result aborts
            // without changing the symbol.
            if (!InputValidator.UpdateValidateAndShowHint(LocalKit, ref symbolFormatted, PreferWhat.PREFER_NAMES, this.mySymbolEntryTextBox.CurrentTextBox))
                return;

            if (this.mySymbolEntryTextBox.Text != symbolFormatted)
                this.mySymbolEntryTextBox.Text = symbolFormatted;

            if (mySubscribedToACEvents) {
                SymbolsAutoComplete.Instance.AutoCompleteSearchDone -= OnAutoCompleteSearchDone;
                mySubscribedToACEvents = false;
            }
            // Only validated symbols are added to the most-recently-used list.
            mySymbolEntryTextBox.SetMRUItem(mySymbolEntryTextBox.Text);

            if (mySymbol != null) {
                UndoBuffer.Get.Execute(new SetSymbolAction(this, mySymbol.ToString()));
            }
            else {
                UndoBuffer.Get.Execute(new SetSymbolAction(this, symbolFormatted));
            }

            DetailQuoteDisplayControl.Focus();
        }

        // Summary:
        //     A wrapper around myLastSymbol to encapsulate the symbol entered by the user
        public string LastSymbol {
            get { return this.myLastSymbol; }
            set {
                // Null is stored and shown as an empty string, so comparisons in AnythingToChange
                // never see null.
                this.myLastSymbol = value ?? string.Empty;
                if(this.mySymbolEntryTextBox != null)
                    this.mySymbolEntryTextBox.Text = value ?? string.Empty;
            }
        }

        // Summary:
        //     Gets an array of the toolbar items that make this toolbar for a DetailQuotes Form
        //
        // Returns:
        //     an array of the toolbar items that make this toolbar for a DetailQuotes Form
        public override IToolbarItemProxy[] GetToolbarItemProxies() {
            return myProxies;
        }
        #endregion

        #endregion

        private bool myEditMode;

        private bool myShowToolTip;
        
        private int borderWidth;
        private IToolbarItemProxy[] myProxies;

        // toolbar controls
        private bool mySubscribedToACEvents;
        private Symbol mySymbol;
        private string myLastSymbol;
        private ToolbarAutoCompleteTextBoxProxy mySymbolEntryTextBox;
        private ToolbarButtonProxy myPickSymbolButton;
        private ToolbarButtonProxy myEditModeButton;

        // needed for printing
        private List<string> snapshotFieldNames;
        private List<string> snapshotFieldValues;
        private List<string> remainingFieldNames;
        private List<string> remainingFieldValues;

        private string tradeTime;
        private string last;
        private string netChange;
        private string percentChange;

        private int pageNumber;
        private bool isRecent;

        [Serializable]
        public class OnSetSymbol : AvalancheFormFactory.FormAction {
            private string mySymbol;

            public OnSetSymbol(string symbol) {
                this.mySymbol = symbol;
            }

            /// <summary>
            /// Runs the set-symbol action directly, not through the undo buffer, so it adds no undo
            /// entry. Forms of other types and null symbols are ignored.
            /// </summary>
            public void Do(AvalancheForm form) {
                DetailedQuotesForm detailedQuotesForm = form as DetailedQuotesForm;

                if(detailedQuotesForm != null && this.mySymbol != null) {
                    UserAction action = new DetailedQuotes.Actions.SetSymbolAction(detailedQuotesForm, this.mySymbol);
                    action.PerformUserAction();
                }
            }
        }

        private DetailedQuotesDataSource myDataSource;

        #region DetailedQuotesDisplayControl

        // Summary:
        //     The main display control for DetailedQuotes involving both a chart and a grid
        public DetailedQuotesDisplayControl DetailQuoteDisplayControl;

        #endregion

        #region myProperties

        private DetailedQuotesProperties myProperties;

        // Summary:
        //     A wrapper around the myProperties data member encapsulating the properties
        //     used by the form. Always clone instead of directly modifying the properties
        internal DetailedQuotesProperties FormProperties {
            get { return myProperties; }
            set { myProperties = value; }
        }

		#endregion

        #region IDQDnDHandler Implementation
        #region System Dragging

        private bool myAmIDragSource;
        private bool myAmIDropTarget;

        private int myDropTargetIndex;
        private int myDropSourceIndex;


        // Summary:
        //     dictates whether to accept a drag in this controller if it did not originate
        //     here or in the grid
        // Parameters:
        //   args:
        //     args describing the drag operation
        //
        // Returns:
        //     true if this is a valid drag, false otherwise
        public bool OnSystemDragEnter(DragEventArgs args) {
            //default - accepting nothing
            args.Effect = DragDropEffects.None;

            // ACCEPTING DETAILED QUOTES RECORDS/FIELDS
            if (args.Data.GetDataPresent(typeof(List<DetailedQuotesField>))) {
                // Field lists are accepted only while this form is the drag source, so fields can
                // be rearranged within one window but not dropped onto another.
                if (myAmIDragSource) {
                    List<DetailedQuotesField> recordsDnDed = (List<DetailedQuotesField>)args.Data.GetData(typeof(List<DetailedQuotesField>));

					// DNDSymbols is set to one "name : value" string per dragged field, with nulls
					// skipped.
					DetailQuoteDisplayControl.DNDSymbols = recordsDnDed
						.Where(f => f != null)
						.Select(field =>
						string.Format("{0} : {1}", field.GetRecordDisplayName(myProperties.ShowShortFieldNames), field.RecordValueAsString))
						.ToArray();

                    // Limits the effect to copy or move, and only if the source allows them.
                    args.Effect = args.AllowedEffect & (DragDropEffects.Copy | DragDropEffects.Move);
                    return true;
                }
            }

            //Accepting DalleZo Symbols 
            else if (args.Data.GetDataPresent("DalleZoDESymbol")) {
                object descoll = args.Data.GetData("DalleZoDESymbol");

                // Only the first dragged symbol is used. An empty collection is rejected.
                if (((descoll as DESymbols).Count > 0)) {

                    DetailQuoteDisplayControl.DNDSymbols = new string[] { (descoll as DESymbols)[0].Symbol };
                    args.Effect = args.AllowedEffect & (DragDropEffects.Copy | DragDropEffects.Move);
                    return true;
                }
            }
            return false;
        }

        // Summary:
        //     dictates whether to accept a drag over us if it did not originate us or in
        //     the grid
        // Parameters:
        //   args:
        //     args describing the drag operation
        //
        // Returns:
        //     true if this drag over is valid, false otherwise
        public bool OnSystemDragOver(DragEventArgs args) {
            // Drag-over uses the same acceptance rules as drag-enter.
            return OnSystemDragEnter(args);
        }

        // Summary:
        //     called when a system drag operation begins
        // Parameters:
        //   e:
        //     EventArgs associated with the drag start event
        public void OnSystemDragStart(EventArgs e) {

            myAmIDropTarget = false;
            myAmIDragSource = false;


            // Nothing is selected: no drag starts, and both flags stay cleared.
            List<DetailedQuotesField> selectedFields = DetailQuoteDisplayControl.SelectedCells;

            if(selectedFields == null)
                return;

            DataObject obj = prepareDataTransferObject(selectedFields);

            myAmIDropTarget = false;
            myAmIDragSource = true;

            // DoDragDrop does not return until the drop completes or is cancelled, so
            // myAmIDragSource stays true for the whole drag and drop, including the drop onto this
            // form.
            DetailQuoteDisplayControl.DoSystemDragDrop(obj, DragDropEffects.Copy | DragDropEffects.Move);

            // A full invalidate clears any drag feedback left on the grid.
            DetailQuoteDisplayControl.RefreshData(-1, EChangeType.InvalidateAll);

            myAmIDropTarget = false;
            myAmIDragSource = false;
        }

		/// <summary>
		/// selectedIndices must not be empty: First() throws on an empty list. The first index
		/// becomes the current cell.
		/// </summary>
		public void SetSelectedIndices(List<int> selectedIndices) {
			DetailQuoteDisplayControl.SelectedIndices.Clear();
			DetailQuoteDisplayControl.CurrentCellIndex = selectedIndices.First();
			DetailQuoteDisplayControl.SelectedIndices.AddRange(selectedIndices);
		}

        private DataObject prepareDataTransferObject(List<DetailedQuotesField> fields) {
            DataObject obj;
            obj = new DataObject();

            // In-process value:
            obj.SetData(fields);

            return obj;
        }
		
        // Summary:
        //     called when a system drop operation is ready to take place
        // Parameters:
        //   args:
        //     drop operation arguments
        //
        //   insertFromIndex:
        //     index of the element from which to insert
        //
        //   insertAtIndex:
        //     the index at which to drop
        public void OnSystemDragDrop(DragEventArgs args, int insertFromIndex, int insertAtIndex) {
            IDataObject obj = args.Data;
            executeDropOrPaste(obj, insertFromIndex, insertAtIndex, true);
        }

        // Summary:
        //     executes the given IDataObject
        // Parameters:
        //   dobj:
        //     the IDataObject containing data to drop/paste
        //
        //   insertFromIndex:
        //     the origin index of the drop/paste
        //
        //   insertAtIndex:
        //     the destination index of the drop/paste
        //
        //   isDrop:
        //     true if this is a drop, false if a paste
        public void executeDropOrPaste(System.Windows.Forms.IDataObject dobj, int insertFromIndex, int insertAtIndex, bool isDrop) {
            // Only drops are handled here. A call with isDrop false changes nothing.
            if(isDrop) {
                myAmIDropTarget = true;

                if(myAmIDragSource) {
                    if(dobj.GetDataPresent(typeof(List<DetailedQuotesField>))) {
                        
                        string undoActionName = "Drag and Drop";
                        // The field change and the selection change form one composite undo step,
                        // so a single undo reverts both.
                        UndoBuffer.Get.BeginCompositeAction(undoActionName);

                        List<DetailedQuotesField> fields = (List<DetailedQuotesField>)dobj.GetData(typeof(List<DetailedQuotesField>));
                        // Holding Shift while dragging a single field swaps it with the target
                        // instead of inserting it.
                        if(fields.Count == 1 && System.Windows.Forms.Control.ModifierKeys == Keys.Shift) {
                                //do a switch
                                UndoBuffer.Get.Execute(new SwitchFieldsAction(this.myDataSource, insertFromIndex, insertAtIndex));
                                // change selection
                                UndoBuffer.Get.Execute(new ChangeSelectionAction(this, new List<int> { insertFromIndex }, new List<int> { insertAtIndex }));
                        }
                        else {
                            // insert dropped fields
                            UndoBuffer.Get.Execute(new InsertFieldsAction(this.myDataSource, this.DetailQuoteDisplayControl.SelectedIndices, insertAtIndex));
                            // change selection
                            int minIndex = DetailQuoteDisplayControl.SelectedIndices.Min();
                            // The selection is shifted so the lowest selected index lands on
                            // insertAtIndex and the gaps stay the same. For example, a selection
                            // of {4, 6} dropped at 1 becomes {1, 3}.
                            UndoBuffer.Get.Execute(new ChangeSelectionAction(this, DetailQuoteDisplayControl.SelectedIndices, DetailQuoteDisplayControl.SelectedIndices.Select(si => si + insertAtIndex - minIndex).ToList()));
                        }

                        UndoBuffer.Get.EndCompositeAction(undoActionName);
                    }
                }
                else if(dobj.GetDataPresent("DalleZoDESymbol")) {
                    // Symbols dropped from elsewhere replace the form's symbol, using only the
                    // first one.
                    DESymbols symbols = (DESymbols)dobj.GetData("DalleZoDESymbol");
                    if(symbols.Count > 0) {
                        string symbolName = symbols[0].Symbol;
                        SetSymbolAction action = new SetSymbolAction(this, symbolName);
                        UndoBuffer.Get.Execute(action);
                    }
                }
            }
        }

        #endregion

        #endregion

        #region ISymbolLinkReceiver Members
        public new ESymbolLinkLevel SymbolLinkLevel {
            get {
                return base.SymbolLinkLevel;
            }
            set {
                base.SymbolLinkLevel = value;
            }
        }

        public void ReceiveSymbolLink(string linkedSymbol) {
            UndoBuffer.Get.Execute(new SetSymbolAction(this, linkedSymbol));
        }

        #endregion

        #region Printing

        // Summary:
        //     determines whether we have data to print
        // Parameters:
        //   wsPrintFlags:
        //     the print flags requested by the user
        //
        // Returns:
        //     true if we have data to print, false otherwise
        public bool HasDataToPrint(WSPrintFlags wsPrintFlags) {
            return DataSource.Symbol != null;
        }

        // Summary:
        //     called when the printing operation begins
        // Parameters:
        //   e:
        //     print control event arguments
        public void BeginPrint(WSPrintEventArgs e) {
            // Printing consumes copies of the snapshot, so each print run starts from the full
            // field list.
            remainingFieldNames = snapshotFieldNames.ToList<string>();
            remainingFieldValues = snapshotFieldValues.ToList<string>();
            // Page 1 is the only page that carries the chart and the header text.
            pageNumber = 1;
        }

        // Summary:
        //     called when the next page has to be printed
        // Parameters:
        //   e:
        //     print control event arguments
        public void PrintPage(WSPrintPageEventArgs e) {
            // Every field row is 23 units high on every page.
            const int rowHeight = 23;

            if(pageNumber == 1) {
                // Auto bar count charts 100 bars.
                int barCount = myProperties.AutoBarCount ? 100 : myProperties.BarCount;

                List<double> prices;
                if(DataSource.Symbol != null)
                    prices = DataSource.Symbol.GetPrices(barCount).ToList();
                else
                    prices = new List<double>();
                
                // A line needs at least two prices, and the x step divides by Count - 1. With
                // fewer prices the chart is skipped and the text starts at the left margin.
                bool dataAvailable = prices.Count > 1;

                //Chart is always 150 pixels high
                int chartHeight = 150;
                int chartWidth = 0;
                double priceMax = 0, priceMin = 0;
                if(dataAvailable) {
                    priceMax = prices.Max();
                    priceMin = prices.Min();

                    //header chart is always 250 pixels wide
                    chartWidth = 250;

                    List<Point> points = new List<Point>();
                    for(int priceIndex = 0; priceIndex < prices.Count; ++priceIndex) {
                        // The x positions spread over 248 of the 250 units, offset by 1. For
                        // example, with 101 prices, index 50 sits at 50*248/100+1 = 125 from the
                        // left margin. For y, the maximum price maps to 1 and the minimum to 148,
                        // because y grows downward.
                        Point newPoint = new Point(
                            e.MarginBounds.X + priceIndex * (chartWidth - 2) / (prices.Count - 1) + 1,      //remove two pixels because of the border, then add 1 to leave some space at the left border
                            e.MarginBounds.Y + (int)((chartHeight - 3) * (1 - (priceMax > priceMin ? (prices[priceIndex] - priceMin) / (priceMax - priceMin) : 0.5))) + 1   //remove 3 pixel for top border, and bottom border because origin is at top
                        );
                        points.Add(newPoint);
                    }

                    Pen pen = new Pen(Brushes.Black);
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    e.Graphics.DrawRectangle(pen, e.MarginBounds.X, e.MarginBounds.Y, chartWidth, chartHeight);
                    e.Graphics.DrawLines(pen, points.ToArray());
                    pen.Dispose();
                }

                // The 9-unit gap separates the text from the chart, and is dropped when there is
                // no chart.
                int spacing = dataAvailable ? 9 : 0;

                //Draw the Symbol Name in plain text
                const int lineHeight = 43;
                Font nonChartFont = new Font("Tahoma", 12, FontStyle.Regular);
                // The change line shows "net : percent" only when both values exist. Otherwise it
                // is left blank.
                string change = string.IsNullOrEmpty(netChange) || string.IsNullOrEmpty(percentChange) ? string.Empty : String.Format("{0} : {1}", netChange, percentChange);
                e.Graphics.DrawString(String.Format("Symbol name: {0}", DataSource.Symbol != null ? DataSource.Symbol.ErgonomicName : String.Empty), nonChartFont, Brushes.Black, new PointF((float)e.MarginBounds.X + chartWidth + spacing, e.MarginBounds.Y));
                e.Graphics.DrawString(String.Format("Last: {0}", last), nonChartFont, Brushes.Black, new PointF((float)e.MarginBounds.X + chartWidth + spacing, (float)e.MarginBounds.Y + lineHeight));
                e.Graphics.DrawString("Change: " + change, nonChartFont, Brushes.Black, new PointF((float)e.MarginBounds.X + chartWidth + spacing, (float)e.MarginBounds.Y + 2 * lineHeight));
                e.Graphics.DrawString(String.Format("Trade time: {0}", tradeTime), nonChartFont, Brushes.Black, new PointF((float)e.MarginBounds.X + chartWidth + spacing, (float)e.MarginBounds.Y + 3 * lineHeight));
                nonChartFont.Dispose();

                e.Graphics.SmoothingMode = SmoothingMode.Default;

                int tablePadding = 9;
                // The field table sits below the 150-unit chart band with 9 units of padding. For
                // example, a 600-unit margin height leaves 441 units, or 19 rows of 23.
                int tableHeight = e.MarginBounds.Height - chartHeight - tablePadding;
                int tableY = e.MarginBounds.Y + chartHeight + tablePadding;

                int rowCount = tableHeight / rowHeight;

                Rectangle table = new Rectangle(e.MarginBounds.X, tableY, e.MarginBounds.Width, e.MarginBounds.Height - chartHeight - tablePadding);
                List<int> cellWidths = CalculateCellWidths(e.Graphics, table, rowCount);

				// Fields are laid out column by column, so a page holds rows times the number of
				// columns that fit.
				int recordsOnPage = rowCount * cellWidths.Count;
                for(int remainingFieldIndex = 0; remainingFieldIndex < recordsOnPage && remainingFieldIndex < remainingFieldNames.Count; ++remainingFieldIndex) {
                    // The index maps column-major. With 19 rows, index 20 goes to column 1, row 1.
                    Point cellCoordinate = new Point(remainingFieldIndex / rowCount, remainingFieldIndex % rowCount);
                    // A column's x position is the sum of the widths of the columns before it.
                    int startX = cellCoordinate.X == 0 ? 0 : cellWidths.Take(cellCoordinate.X).Sum();
                    DrawField(e.Graphics, remainingFieldNames[remainingFieldIndex], remainingFieldValues[remainingFieldIndex],
                        new Point(startX + e.MarginBounds.Left, cellCoordinate.Y * rowHeight + tableY), new Size(cellWidths[cellCoordinate.X], rowHeight));
                }
                // The printed fields are removed, and the rest carry over to the next page.
                remainingFieldNames = remainingFieldNames.Skip(recordsOnPage).ToList();
                remainingFieldValues = remainingFieldValues.Skip(recordsOnPage).ToList();
            }
            else {
                // Later pages have no header band, so the table uses the full margin height.
                int rowCount = e.MarginBounds.Height / rowHeight;
                List<int> cellWidths = CalculateCellWidths(e.Graphics, e.MarginBounds, rowCount);

				int recordsOnPage = rowCount * cellWidths.Count;
				for(int remainingFieldIndex = 0; remainingFieldIndex < recordsOnPage && remainingFieldIndex < remainingFieldNames.Count; ++remainingFieldIndex) {
                    Point cellCoordinate = new Point(remainingFieldIndex / rowCount, remainingFieldIndex % rowCount);
                    int startX = cellCoordinate.X == 0 ? 0 : cellWidths.Take(cellCoordinate.X).Sum();
                    DrawField(e.Graphics, remainingFieldNames[remainingFieldIndex], remainingFieldValues[remainingFieldIndex],
                        new Point(startX + e.MarginBounds.Left, cellCoordinate.Y * rowHeight + e.MarginBounds.Y), new Size(cellWidths[cellCoordinate.X], rowHeight)
                    );
                }
                remainingFieldNames = remainingFieldNames.Skip(recordsOnPage).ToList();
                remainingFieldValues = remainingFieldValues.Skip(recordsOnPage).ToList();
            }

            ++pageNumber;
            //continuation happens according to proxy variable that determines whether or not remaining records are left
            e.HasMorePages = remainingFieldNames.Count > 0;
        }

        // Summary:
        //     calculates cell widths for fields
        // Parameters:
        //   graphics:
        //     Graphics object to draw with
        //
        //   rectangle:
        //     the rectangle to fit fields into
        //
        //   rowCount:
        //     the number of rows to create in the rectangle
        private List<int> CalculateCellWidths(Graphics graphics, Rectangle rectangle, int rowCount) {
            // Works on copies, so measuring does not consume the remaining fields. Each width is
            // 1.2 times the widest "name value" text among that column's rows.
            List<int> widths = new List<int>();

            List<string> recordNames = remainingFieldNames.ToList<string>();
            List<string> recordValues = remainingFieldValues.ToList<string>();
            Font font = DetailQuoteDisplayControl.Properties.GeneralTextFont;
            int currentWidthIndex = 0;
            while(recordNames.Count > 0) {
                widths.Add(0);
                for(int rowIndex = 0; rowIndex < rowCount && rowIndex < recordNames.Count; ++rowIndex) {
                    widths[currentWidthIndex] = (int)Math.Max(widths[currentWidthIndex],
						1.2 * Utils.MeasureDisplayStringWidth(graphics,
						recordNames[rowIndex] + " " + recordValues[rowIndex],
						font
						).Width
					);
                }
                //check if we exceeded the table width
                if(widths.Sum() > rectangle.Width) {
                    // The column that overflows the width is dropped along with all columns after
                    // it. Its fields print on the next page.
                    widths.RemoveAt(widths.Count - 1);
                    break;
                }
                ++currentWidthIndex;
                recordNames = recordNames.Skip(rowCount).ToList();
                recordValues = recordValues.Skip(rowCount).ToList();
            }
            font.Dispose();
            return widths;
        }

        // Summary:
        //     draws a field and a value into a rectangle
        // Parameters:
        //   g:
        //     graphics object to draw with
        //
        //   recordName:
        //     the name of the field to draw
        //
        //   recordValue:
        //     the value of the field to draw
        //
        //   location:
        //     the top left corner of the bounding rectangle in which to draw the field
        //
        //   size:
        //     the size of the bounding rectangle in which to draw the field
        private void DrawField(Graphics g, string recordName, string recordValue, Point location, Size size) {
            Font font = DetailQuoteDisplayControl.Properties.GeneralTextFont;
            // Name and value share one cell: the name is left-aligned, the value right-aligned,
            // both centred vertically.
            g.DrawString(recordName, font, SystemBrushes.ControlText, 
                new Rectangle(location, size),
				new StringFormat {
					Alignment = StringAlignment.Near,
					LineAlignment = StringAlignment.Center
			});

            Size valueSize = Utils.MeasureDisplayStringWidth(g, recordValue, font).Size;

            g.DrawString(recordValue, font, SystemBrushes.ControlText,
                new Rectangle(location, size),
				new StringFormat {
					Alignment = StringAlignment.Far,
					LineAlignment = StringAlignment.Center
			});

            Pen pen = new Pen(Brushes.Black);
            g.DrawRectangle(pen, new Rectangle(location, size));
            pen.Dispose();
            font.Dispose();
        }

        // Summary:
        //     called when printing has ended
        // Parameters:
        //   e:
        //     print control event arguments
        public void EndPrint(WSPrintEventArgs e) {
        }

        // Summary:
        //     called to create a snapshot of data
        // Parameters:
        //   wsPrintFlags:
        //     the print flags requested by the user
        public void CreateSnapshot(WSPrintFlags wsPrintFlags) {
            List<DetailedQuotesField> fields = DataSource.AddedFields.ToList();
            // Sorting by Index makes the printout follow the grid's field order.
            fields.Sort((a, b) => a.Index.CompareTo(b.Index));
            snapshotFieldNames = fields.Select(f => f.GetRecordDisplayName(myProperties.ShowShortFieldNames)).ToList();
            snapshotFieldValues = fields.Select(f => f.RecordValueAsString).ToList();
            // A window with no symbol prints its field list without the symbol's header values.
            if (DataSource.Symbol == null) {
                tradeTime = last = netChange = percentChange = String.Empty;
                return;
            }

            DateTime tradeTimeValue = (DateTime)DataSource.Symbol.ReadField(StandardRecordFields.LAST_TIME);
            tradeTime = Value.IsDefined(tradeTimeValue) ? tradeTimeValue.ToString() : String.Empty;

            DalleZo.Avalanche.Price pLast = (DalleZo.Avalanche.Price)myDataSource.Symbol.ReadField(StandardRecordFields.LAST);
            // With no last trade, the recent price is used instead and marked with "[R]".
            if (Value.IsUndefined(pLast)) {
                pLast = (DalleZo.Avalanche.Price)myDataSource.Symbol.ReadField(StandardRecordFields.RECENT);
                if (Value.IsDefined(pLast))
                    isRecent = true;
                else
                    isRecent = false;
            } else
                isRecent = false;
            last = (Value.IsDefined(pLast) ? DataSource.Symbol.Format(pLast) : String.Empty) + (isRecent ? "[R]" : String.Empty);

            DalleZo.Avalanche.Price pNetChange = (DalleZo.Avalanche.Price)DataSource.Symbol.ReadField(StandardRecordFields.NET_CHANGE);
            netChange = Value.IsDefined(pNetChange) ? DataSource.Symbol.Format(pNetChange) : String.Empty;

            double pPercentChange = (double)myDataSource.Symbol.ReadField(StandardRecordFields.PERCENT_CHANGE);
            // The percent change prints in brackets, for example "(1.5%)". It is blank when
            // undefined.
            percentChange = Value.IsDefined(pPercentChange) ? String.Format("({0}%)", pPercentChange) : string.Empty;
        }

        // Summary:
        //     called to delete a snapshot of data
        public void DropSnapshot() {
            snapshotFieldNames.Clear();
            snapshotFieldValues.Clear();
        }

        #endregion

        #region DomObjectContainer

        public void GetDomSubObjects(DomObjectCollection collection) {
            collection.Add("DQDS", myDataSource);
        }

        #endregion

        #region ISymbolEditReplacer
        
        public int ReplaceSymbol(string oldSymbol, string newSymbol) {
            throw new NotSupportedException();
        }

        #endregion

        public void Serialize(IFormatter formatter, Stream stream) {
            HierarchicalAdapter ha = new HierarchicalAdapter(formatter, stream);

            //call BeginWrite to serialize our own stuff
            ha.BeginWrite();

            // The node names and order must match what the deserializing constructor reads. New
            // optional nodes go after props, and are read with a peek so older streams still load.
            ha.Formatter.Serialize(this.DetailQuoteDisplayControl, "DQDC");
            ha.Formatter.Serialize(this.LastSymbol, "ms");
            ha.Formatter.Serialize(this.myProperties, "props");
            ha.Formatter.Serialize(this.EditMode, "editMode");
            ha.Formatter.Serialize(this.ShowToolTip, "showToolTip");
            ha.Formatter.Serialize(this.SymbolLinkLevel, "SymbolLinkLevel");

            // The data source writes itself into the same stream inside the form's
            // BeginWrite/EndWrite pair, after the form's nodes.
            this.myDataSource.Serialize(formatter, stream);

            //call EndWrite to finish serialization
            ha.EndWrite();
        }
        

        public void Deserialize(Formatter formatter, Stream stream) {
        }
    }
}
