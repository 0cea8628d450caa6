/*
 * A WinForms search panel for a symbol-choice dialog. The user picks a search mode (symbol,
 * keyword or CUSIP), can narrow it to an exchange or exchange group and to an instrument type,
 * then types criteria and runs a paged search through ESignalSymbolSearchExt. The panel subscribes
 * to the search's StatusChangedEvent, and when the status reaches Idle, FillResultsView fills the
 * list and sets up the paging buttons. Hits then returns the selected rows' symbols, normalized
 * and optionally prefixed. The chosen options live in one static SearchState shared by every
 * instance: they are saved on Dispose and restored in the constructor. Two helpers complete the
 * panel: a text box that takes Enter before the dialog does, and a badge that paints the search
 * status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Utility;
using DalleZo.Utility.Controls;

namespace DalleZo.Avalanche.ESignalKitSuite 
{
    /// <summary>
    /// Combines a criteria group box, a virtual results list and paging buttons. The one search
    /// being followed is held in mySearch, and starting another one unhooks and cancels the
    /// previous one first.
    /// </summary>
    public class eSignalExtendedSearch : UserControl, AdditionalSearch
    {
        /* Designer stuff */
        private GroupBox groupBox1;
        /// <summary>
        /// The three radio buttons share groupBox1, so one of them is checked at a time. SaveState
        /// records which one as 0, 1 or 2.
        /// </summary>
        private RadioButton rbSearchBySymbol;
        private RadioButton rbSearchByKeyword;
        private RadioButton rbSearchByCUSIP;
        private CheckBox chkExchange;
        private ComboBox cbExchanges;
        /// <summary>
        /// Rows go in through Add and come back through SelectedItemsEx. Each real result row
        /// carries its eSSSResultItem in Tag.
        /// </summary>
        private VirtualSortableListView lvResults;
        private Button btnSearch;
        private Button btnSelectAll;
        private Button btnClearSelection;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private Label laSearchPrompt;
        private CheckBox chkInstrumentType;
        private ComboBox cbInstrumentTypes;
        /// <summary>
        /// Shows the status reported by the current search, or Idle after a cancel.
        /// </summary>
        private FinderFeedback ffSearch;
        /// <summary>
        /// Enter in this box goes to OnQueryTextEnterPressed instead of the dialog's default
        /// button.
        /// </summary>
        private EnterHandlingTextBox txtSearchExpression;
        /// <summary>
        /// Holds the "first to last of total" text for the page on display, and is blank when there
        /// are no results.
        /// </summary>
        private Label laPosition;
        private Button btnNext;
        private Button btnPrevious;

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// This is static, so every instance of the panel shares one set of remembered options. It
        /// is written on dispose and read in the constructor.
        /// </summary>
        private static SearchState ourState;

        /// <summary>
        /// Marks the shared state as empty, so LoadState does nothing until some instance has run
        /// SaveState.
        /// </summary>
        static eSignalExtendedSearch() {
            ourState.Valid = false;
        }

        /// <summary>
        /// Fills both combos, then restores the saved options. LoadState must run after the combos
        /// are filled, because it restores selections by matching against their items.
        /// </summary>
        public eSignalExtendedSearch()
        {
            InitializeComponent();

            eSExchangeGroup[] groups = eSExchangeManager.Instance.ExchangeGroups;
            foreach (eSExchangeGroup group in groups)
            {
                // The lookup is per group, so exchanges sharing a name within one group collapse
                // into one entry with all their codes. The same name in another group gets its own
                // entry.
                Hashtable xchgHash = new Hashtable();

                // The group name goes in first, so each group's exchanges are listed after it. The
                // indent from ExchangeHolder.ToString makes them read as children.
                cbExchanges.Items.Add(group.Name);

                foreach (eSExchange xchg in group.Exchanges)
                {
                    if (xchgHash.ContainsKey(xchg.Name))
                        ((ExchangeHolder) xchgHash[xchg.Name]).AddCode(xchg.Code);
                    else
                    {
                        ExchangeHolder holder = new ExchangeHolder(xchg);
                        xchgHash[xchg.Name] = holder;
                        cbExchanges.Items.Add(holder);
                    }
                }

            }

            // Index 0 is the first group's name, and the exchange checkbox starts checked, so a
            // new panel filters by that whole group unless a saved state says otherwise.
            cbExchanges.SelectedIndex = 0;

            cbInstrumentTypes.Items.AddRange(eSInstrumentType.All);
            // Stock is the default type filter until LoadState or SetSymbolTypeFilter overrides
            // it.
            cbInstrumentTypes.SelectedItem = eSInstrumentType.Stock;

            // Setting the focus control can throw during first construction. The panel works
            // without it.
            try
            {
                ActiveControl = txtSearchExpression;
            }
            catch (Exception)
            {
                // Gobble, gobble.  May be the first time and it's not available yet as per legacy comments.
            }

            LoadState();
        }

        /// <summary>
        /// Copies the shared state onto the controls. The exchange is matched by display text, so a
        /// group name matches its plain string entry and a single exchange matches its indented
        /// ToString. If no item matches, the current selection stays.
        /// </summary>
        private void LoadState()
        {
            // Before any panel has been disposed there is nothing saved, and the designer defaults
            // stay in place.
            if ( ! ourState.Valid )
                return;

            if (ourState.SearchType == 0)
                rbSearchBySymbol.Checked = true;
            else if (ourState.SearchType == 1)
                rbSearchByKeyword.Checked = true;
            else 
                rbSearchByCUSIP.Checked = true;

            chkExchange.Checked = ourState.SearchByExchange;
            
            if ( ourState.Exchange != null ) 
            {
                foreach (object item in cbExchanges.Items)
                {
                    if (item.ToString() == ourState.Exchange) 
                    {
                        cbExchanges.SelectedItem = item;
                        break;
                    }
                }
            }
            
            chkInstrumentType.Checked = ourState.SearchBySymbolType;

            // The saved type is restored only if the combo holds that same item, as decided by
            // Contains.
            if (ourState.SymbolType != null && cbInstrumentTypes.Items.Contains(ourState.SymbolType))
                cbInstrumentTypes.SelectedItem = ourState.SymbolType;
        }

        /// <summary>
        /// Called from Dispose. Reads cbExchanges.SelectedItem.ToString(), so it depends on the
        /// combo having a selection.
        /// </summary>
        private void SaveState()
        {
            // SearchType encoding is 0 = symbol, 1 = keyword, 2 = CUSIP. LoadState treats any
            // value other than 0 or 1 as CUSIP.
            ourState.SearchType = rbSearchBySymbol.Checked ? 0 : (rbSearchByKeyword.Checked ? 1 : 2);
            ourState.SearchByExchange = chkExchange.Checked;
            ourState.Exchange = cbExchanges.SelectedItem.ToString();
            ourState.SearchBySymbolType = chkInstrumentType.Checked;
            ourState.SymbolType = cbInstrumentTypes.SelectedItem as eSInstrumentType;
            ourState.Valid = true;
        }

        /// <summary>
        /// Fixed identifying text for this panel. Title is the shorter caption.
        /// </summary>
        public string Designator 
        {
            get { return "eSignal Advanced Search"; }
        }

        public string Title 
        {
            get { return "Filtered Search"; }
        }

        /// <summary>
        /// One combo entry per exchange name within a group, collecting every code seen for that
        /// name. The first exchange passed in supplies the displayed name.
        /// </summary>
        private class ExchangeHolder
        {
            private eSExchange myXchange;
            private ArrayList myCodes;

            public ExchangeHolder(eSExchange xchg)
            {
                myXchange = xchg;
                myCodes = new ArrayList();
                myCodes.Add(xchg.Code);
            }

            public override string ToString()
            {
                // The two leading spaces are part of the display text. SaveState stores ToString()
                // and LoadState matches on it, so changing this text breaks restoring a saved
                // exchange.
                return "  " + myXchange.Name;
            }

            /// <summary>
            /// Builds a new string array on each read, in the order the codes were added. For
            /// example, a name first seen with code A and then with code B yields {A, B}.
            /// </summary>
            public string[] Codes
            {
                get {
                    return (string[]) myCodes.ToArray(typeof(string));
                }
            }

            public void AddCode(string code)
            {
                myCodes.Add(code);
            }
        }

        /// <summary>
        /// When set, each hit gets "ES@" in front of it. It can only be set from outside and starts
        /// false.
        /// </summary>
        private bool myAppendKitPrefix = false;
        public bool AppendKitPrefix
        {
            set { myAppendKitPrefix = value; }
        }

        /// <summary>
        /// Reads the current selection and passes each row's first column, the symbol, through
        /// SymbolNameEncoder.Normalize. The selection order of the list decides the order of the
        /// hits.
        /// </summary>
        public String[] Hits
        {
            get {
                // With nothing selected, this returns an empty array rather than null.
                if (lvResults.SelectedItemsEx.Length == 0)
                    return new string[0];

                ListViewItem[] selectedItems = lvResults.SelectedItemsEx;
                string[] hits = new string[selectedItems.Length];
                for (int i = 0; i < selectedItems.Length; i++)
                    hits[i] = (myAppendKitPrefix ? "ES@" : "") + SymbolNameEncoder.Normalize(selectedItems[i].Text);
                return hits;
            }
        }

        /// <summary>
        /// Only single-select mode changes anything here. Passing true leaves the designer's
        /// multi-select setup as it is.
        /// </summary>
        public void SetMulti(bool multiSearch)
        {
            // Hiding Select All and Unselect All matches the list allowing only one selected row.
            if (!multiSearch) 
            {
                btnSelectAll.Visible = false;
                btnClearSelection.Visible = false;
                lvResults.MultiSelect = false;
            }
        }

        /// <summary>
        /// Maps the caller's SymbolType to an eSignal instrument type through SymbolTypeMatcher. A
        /// null, unmapped or UNDEFINED type re-enables the checkbox and makes the combo follow it.
        /// A type found in the combo by code is selected and locked. A mapped code that is not in
        /// the combo changes nothing.
        /// </summary>
        public void SetSymbolTypeFilter(SymbolType stFilter) 
        {
            eSInstrumentType esiTypeToFind = null;
            if ( stFilter != null) 
                esiTypeToFind = SymbolTypeMatcher.GetEsInstrumentType(stFilter);

            // Without a usable type from the caller, the user decides whether to filter by type. A
            // known type locks both the checkbox and the combo to that type.
            if (stFilter == null || esiTypeToFind == null || esiTypeToFind.Code == eSInstrumentType.UNDEFINED.Code ) 
            {
                chkInstrumentType.Enabled = true;
                cbInstrumentTypes.Enabled = chkInstrumentType.Checked;
            }
            else 
            {
                eSInstrumentType matchingType = null;
                // The loop stops at the first item whose code matches.
                for (int i = 0; i < cbInstrumentTypes.Items.Count && matchingType == null ; i++) 
                    if ( ((eSInstrumentType) cbInstrumentTypes.Items[i]).Code == esiTypeToFind.Code ) 
                        matchingType = (eSInstrumentType) cbInstrumentTypes.Items[i];
                        
                if (matchingType != null) 
                {   // Necessary since the match is by code and not object identity.
                    cbInstrumentTypes.SelectedItem = matchingType;
                    chkInstrumentType.Checked = true;
                    chkInstrumentType.Enabled = false;
                    cbInstrumentTypes.Enabled = false; // So the user can not confuse him or herself.
                }
            }

        }

        /// <summary>
        /// Exposes the criteria text box itself.
        /// </summary>
        public Control SearchEntryControl 
        {
            get { return txtSearchExpression; }
        }

        /// <summary>
        /// Does nothing. Searches here start only from the Search button, Enter in the box, or the
        /// paging buttons.
        /// </summary>
        public void InitiateSymbolSearch()
        {
            // no op.
        }


        /// <summary>
        /// SaveState runs only when disposing is true, and it runs before components and the base
        /// control are disposed, while the controls still hold their values.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
                GC.SuppressFinalize( this );

            if ( disposing )
            {
                // The options are captured here, so what is remembered is whatever the controls
                // held when the panel was disposed.
                SaveState();

                if ( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region InitializeComponent
        /// <summary>
        /// Layout and defaults. Keyword mode, both filter checkboxes checked and disabled paging
        /// buttons are the state that remains when LoadState finds nothing saved.
        /// </summary>
        private void InitializeComponent() {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtSearchExpression = new EnterHandlingTextBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.cbInstrumentTypes = new System.Windows.Forms.ComboBox();
            this.chkInstrumentType = new System.Windows.Forms.CheckBox();
            this.cbExchanges = new System.Windows.Forms.ComboBox();
            this.chkExchange = new System.Windows.Forms.CheckBox();
            this.laSearchPrompt = new System.Windows.Forms.Label();
            this.rbSearchByCUSIP = new System.Windows.Forms.RadioButton();
            this.rbSearchByKeyword = new System.Windows.Forms.RadioButton();
            this.rbSearchBySymbol = new System.Windows.Forms.RadioButton();
            this.lvResults = new DalleZo.Utility.Controls.VirtualSortableListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.btnClearSelection = new System.Windows.Forms.Button();
            this.ffSearch = new FinderFeedback();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.laPosition = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.txtSearchExpression);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.btnSearch);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.cbInstrumentTypes);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.chkInstrumentType);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.cbExchanges);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.chkExchange);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.laSearchPrompt);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.rbSearchByCUSIP);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.rbSearchByKeyword);
            this.groupBox1.Controls.Add((System.Windows.Forms.Control) this.rbSearchBySymbol);
            this.groupBox1.Location = new System.Drawing.Point(0, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(552, 120);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Search (to search on wildcards, use an asterisk *)";
            // 
            // txtSearchExpression
            // 
            this.txtSearchExpression.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearchExpression.Location = new System.Drawing.Point(248, 24);
            this.txtSearchExpression.Name = "txtSearchExpression";
            this.txtSearchExpression.Size = new System.Drawing.Size(296, 21);
            this.txtSearchExpression.TabIndex = 4;
            this.txtSearchExpression.Text = "";
            this.txtSearchExpression.EnterKeyPressed = new VoidFunction(this.OnQueryTextEnterPressed);
            this.txtSearchExpression.TextChanged += new System.EventHandler(this.txtSearchExpression_TextChanged);
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.Location = new System.Drawing.Point(472, 92);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(72, 24);
            this.btnSearch.TabIndex = 9;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // cbInstrumentTypes
            // 
            this.cbInstrumentTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbInstrumentTypes.Location = new System.Drawing.Point(248, 88);
            this.cbInstrumentTypes.Name = "cbInstrumentTypes";
            this.cbInstrumentTypes.Size = new System.Drawing.Size(184, 21);
            this.cbInstrumentTypes.TabIndex = 8;
            this.cbInstrumentTypes.SelectedIndexChanged += new System.EventHandler(this.cbInstrumentTypes_SelectedIndexChanged);
            // 
            // chkInstrumentType
            // 
            this.chkInstrumentType.Checked = true;
            this.chkInstrumentType.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkInstrumentType.Location = new System.Drawing.Point(128, 90);
            this.chkInstrumentType.Name = "chkInstrumentType";
            this.chkInstrumentType.Size = new System.Drawing.Size(112, 16);
            this.chkInstrumentType.TabIndex = 7;
            this.chkInstrumentType.Text = "Instrument Type:";
            this.chkInstrumentType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkInstrumentType.CheckedChanged += new System.EventHandler(this.chkInstrumentType_CheckedChanged);
            // 
            // cbExchanges
            // 
            this.cbExchanges.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbExchanges.Location = new System.Drawing.Point(248, 56);
            this.cbExchanges.Name = "cbExchanges";
            this.cbExchanges.Size = new System.Drawing.Size(184, 21);
            this.cbExchanges.TabIndex = 6;
            this.cbExchanges.SelectedIndexChanged += new System.EventHandler(this.cbExchanges_SelectedIndexChanged);
            // 
            // chkExchange
            // 
            this.chkExchange.Checked = true;
            this.chkExchange.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExchange.Location = new System.Drawing.Point(160, 58);
            this.chkExchange.Name = "chkExchange";
            this.chkExchange.Size = new System.Drawing.Size(80, 16);
            this.chkExchange.TabIndex = 5;
            this.chkExchange.Text = "Exchange:";
            this.chkExchange.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkExchange.CheckedChanged += new System.EventHandler(this.chkExchange_CheckedChanged);
            // 
            // laSearchPrompt
            // 
            this.laSearchPrompt.Location = new System.Drawing.Point(144, 24);
            this.laSearchPrompt.Name = "laSearchPrompt";
            this.laSearchPrompt.Size = new System.Drawing.Size(96, 16);
            this.laSearchPrompt.TabIndex = 0;
            this.laSearchPrompt.Text = "Name Search:";
            this.laSearchPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rbSearchByCUSIP
            // 
            this.rbSearchByCUSIP.Location = new System.Drawing.Point(8, 72);
            this.rbSearchByCUSIP.Name = "rbSearchByCUSIP";
            this.rbSearchByCUSIP.Size = new System.Drawing.Size(104, 16);
            this.rbSearchByCUSIP.TabIndex = 3;
            this.rbSearchByCUSIP.Text = "CUSIP";
            this.rbSearchByCUSIP.CheckedChanged += new System.EventHandler(this.rbSearchOptionCheckedChanged);
            // 
            // rbSearchByKeyword
            // 
            this.rbSearchByKeyword.Checked = true;
            this.rbSearchByKeyword.Location = new System.Drawing.Point(8, 48);
            this.rbSearchByKeyword.Name = "rbSearchByKeyword";
            this.rbSearchByKeyword.Size = new System.Drawing.Size(104, 16);
            this.rbSearchByKeyword.TabIndex = 2;
            this.rbSearchByKeyword.TabStop = true;
            this.rbSearchByKeyword.Text = "Name/Keyword";
            this.rbSearchByKeyword.CheckedChanged += new System.EventHandler(this.rbSearchOptionCheckedChanged);
            // 
            // rbSearchBySymbol
            // 
            this.rbSearchBySymbol.Location = new System.Drawing.Point(8, 24);
            this.rbSearchBySymbol.Name = "rbSearchBySymbol";
            this.rbSearchBySymbol.Size = new System.Drawing.Size(104, 16);
            this.rbSearchBySymbol.TabIndex = 1;
            this.rbSearchBySymbol.Text = "Symbol";
            this.rbSearchBySymbol.CheckedChanged += new System.EventHandler(this.rbSearchOptionCheckedChanged);
            // 
            // lvResults
            // 
            this.lvResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
            this.lvResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                         this.columnHeader1,
                                                                                         this.columnHeader2,
                                                                                         this.columnHeader3,
                                                                                         this.columnHeader4,
                                                                                         this.columnHeader5});
            this.lvResults.FullRowSelect = true;
            this.lvResults.HideSelection = false;
            this.lvResults.Location = new System.Drawing.Point(0, 134);
            this.lvResults.Name = "lvResults";
            this.lvResults.Size = new System.Drawing.Size(464, 224);
            this.lvResults.SortingColumn = 0;
            this.lvResults.TabIndex = 10;
            this.lvResults.View = System.Windows.Forms.View.Details;
            this.lvResults.DoubleClick += new System.EventHandler(this.lvResults_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Symbol";
            this.columnHeader1.Width = 119;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "CUSIP";
            this.columnHeader2.Width = 68;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Type";
            this.columnHeader3.Width = 68;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Exchange";
            this.columnHeader4.Width = 68;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Name";
            this.columnHeader5.Width = 208;
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectAll.Location = new System.Drawing.Point(472, 168);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(72, 24);
            this.btnSelectAll.TabIndex = 11;
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearSelection.Location = new System.Drawing.Point(472, 200);
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(72, 24);
            this.btnClearSelection.TabIndex = 12;
            this.btnClearSelection.Text = "Unselect All";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // ffSearch
            // 
            this.ffSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ffSearch.Location = new System.Drawing.Point(472, 136);
            this.ffSearch.Name = "ffSearch";
            this.ffSearch.Size = new System.Drawing.Size(72, 17);
            this.ffSearch.TabIndex = 13;
            this.ffSearch.TabStop = false;
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(472, 328);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(72, 24);
            this.btnNext.TabIndex = 15;
            this.btnNext.Text = "Next";
            this.btnNext.Enabled = false;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnPrevious
            // 
            this.btnPrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrevious.Location = new System.Drawing.Point(472, 296);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new System.Drawing.Size(72, 24);
            this.btnPrevious.TabIndex = 14;
            this.btnPrevious.Text = "Previous";
            this.btnPrevious.Enabled = false;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // laPosition
            // 
            this.laPosition.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.laPosition.Location = new System.Drawing.Point(472, 240);
            this.laPosition.Name = "laPosition";
            this.laPosition.Size = new System.Drawing.Size(72, 48);
            this.laPosition.TabIndex = 16;
            this.laPosition.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // eSignalExtendedSearch
            // 
            this.Controls.Add((System.Windows.Forms.Control) this.laPosition);
            this.Controls.Add((System.Windows.Forms.Control)this.btnNext);
            this.Controls.Add((System.Windows.Forms.Control)this.btnPrevious);
            this.Controls.Add((System.Windows.Forms.Control) this.ffSearch);
            this.Controls.Add((System.Windows.Forms.Control) this.btnClearSelection);
            this.Controls.Add((System.Windows.Forms.Control) this.btnSelectAll);
            this.Controls.Add((System.Windows.Forms.Control) this.lvResults);
            this.Controls.Add((System.Windows.Forms.Control) this.groupBox1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Name = "eSignalExtendedSearch";
            this.Size = new System.Drawing.Size(552, 360);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
}
        #endregion

        /// <summary>
        /// myStartRec is the zero-based index of the first record of the page to request.
        /// myTotalNumRecs is the total last reported by a search with hits. Both are sent with
        /// every request.
        /// </summary>
        private int myStartRec = 0;
        private int myTotalNumRecs = 0;
        /// <summary>
        /// This is called whenever a search option changes, so the paging buttons never apply to
        /// results from a different query.
        /// </summary>
        private void ResetPrevNext() {
            myStartRec = 0;
            btnPrevious.Enabled = false;
            btnNext.Enabled = false;
        }
 
        // Shared handler for all search option radio buttons.
        private void rbSearchOptionCheckedChanged(object sender, System.EventArgs e)
        {
            if (rbSearchBySymbol.Checked)
                laSearchPrompt.Text = "Symbol Search:";
            else if (rbSearchByKeyword.Checked)
                laSearchPrompt.Text = "Name Search:";
            else
                laSearchPrompt.Text = "CUSIP Search:";
            ResetPrevNext();
        }

        /// <summary>
        /// Each checkbox keeps its combo's enabled state in step with it, and changing either
        /// filter starts paging over.
        /// </summary>
        private void chkExchange_CheckedChanged(object sender, System.EventArgs e)
        {
            cbExchanges.Enabled = chkExchange.Checked;
            ResetPrevNext();
        }
        private void chkInstrumentType_CheckedChanged(object sender, System.EventArgs e)
        {
            cbInstrumentTypes.Enabled = chkInstrumentType.Checked;
            ResetPrevNext();
        }

        /// <summary>
        /// Once results are shown and the text has not changed, Enter accepts through the dialog.
        /// Otherwise Enter starts a search, even while one is running, because InitiateSearch
        /// replaces the current one.
        /// </summary>
        private void OnQueryTextEnterPressed()
        {
            if ( myShouldCloseOnEnter )
            {
                CloseParentDialog();
                return;
            }
            
            InitiateSearch();                
        }

        /// <summary>
        /// Set by FillResultsView, and cleared by InitiateSearch and by any text edit.
        /// </summary>
        private bool myShouldCloseOnEnter = false;
        /// <summary>
        /// The search being followed. It is replaced by InitiateSearch, cleared by CancelSearch and
        /// read by FillResultsView.
        /// </summary>
        private ESignalSymbolSearchExt mySearch;
        /// <summary>
        /// Puts the controls into the running state, drops any previous search, builds the request
        /// from the current controls, creates the search object and subscribes to its status
        /// changes.
        /// </summary>
        private void InitiateSearch()
        {
            myShouldCloseOnEnter = false;
            ffSearch.SetStatus(StatusCode.Working);
            btnSearch.Text = "Stop";
            btnPrevious.Enabled = false;
            btnNext.Enabled = false;

            // The handler is unhooked before cancelling, so a status change from the abandoned
            // search cannot fill the list with its results.
            if (mySearch != null)
            {
                mySearch.StatusChangedEvent -= 
                    new StatusChanged(OnSearchStatusChanged);
                mySearch.CancelSearch();
            }

            // With the exchange checkbox clear, an empty code array is passed.
            string[] xchgArray = new string[0];
            if (chkExchange.Checked)
            {
                // The combo mixes two kinds of entry: group names added as plain strings, which
                // expand to every code in the group, and ExchangeHolder entries for single
                // exchanges, which carry their own merged codes.
                if (cbExchanges.SelectedItem is System.String) 
                    xchgArray = eSExchangeManager.Instance.GetExchangeCodesForGroup((string) cbExchanges.SelectedItem);
                else
                    xchgArray = ((ExchangeHolder) cbExchanges.SelectedItem).Codes;
            }

            // Null when type filtering is off. Otherwise the type's Name is sent, not its Code.
            string instrument = null;
            if (chkInstrumentType.Checked)
                instrument = ((eSInstrumentType)cbInstrumentTypes.SelectedItem).Name;

            string criteria = txtSearchExpression.Text.Trim();
            // A term without a wildcard becomes a contains-match: "IBM" is sent as "*IBM*". An
            // empty box becomes "**". A term that already has an asterisk is sent unchanged.
            if (criteria.IndexOf('*') < 0)
                criteria = "*" + criteria + "*";
            
            // Paging state travels with the request. myStartRec is the zero-based first record,
            // REC_COUNT is the page size, and myTotalNumRecs is the total from the previous page.
            mySearch = new ESignalSymbolSearchExt(criteria,
                                                  rbSearchByKeyword.Checked,
                                                  rbSearchBySymbol.Checked,
                                                  rbSearchByCUSIP.Checked,
                                                  xchgArray,
                                                  instrument,
                                                  myStartRec, REC_COUNT, myTotalNumRecs);
            mySearch.StatusChangedEvent +=
                new StatusChanged(OnSearchStatusChanged);
        }

        /// <summary>
        /// Used by the Stop button. It unhooks and cancels the search, clears mySearch and restores
        /// the caption. The badge is set to Idle even when no search was held.
        /// </summary>
        private void CancelSearch()
        {
            if ( mySearch != null )
            {
                mySearch.StatusChangedEvent -= 
                    new StatusChanged(OnSearchStatusChanged);
                mySearch.CancelSearch();
                mySearch = null;
                btnSearch.Text = "Search";
            }
            ffSearch.SetStatus(StatusCode.Idle);
        }
				
        /// <summary>
        /// Copies each status onto the badge, and only Idle loads results. On Error the caption
        /// stays "Stop", so the next click on the button goes to CancelSearch.
        /// </summary>
        private void OnSearchStatusChanged(StatusSource source)
        {
            ffSearch.SetStatus(source.StatusCode);

            if( source.StatusCode == StatusCode.Idle )
                FillResultsView();
        }

        /// <summary>
        /// Acts only when the panel is hosted in a SymbolChoiceDlg, and accepts it through ExitOk.
        /// </summary>
        private void CloseParentDialog()
        {
            SymbolChoiceDlg parent = 
                this.ParentForm as SymbolChoiceDlg;

            if ( parent == null )
                return;

            parent.ExitOk();
        }

        /// <summary>
        /// Double-clicking a row accepts the dialog with the current selection.
        /// </summary>
        private void lvResults_DoubleClick(object sender, System.EventArgs e)
        {
            CloseParentDialog();
        }

        /// <summary>
        /// Runs when the search reports Idle. Outside a SymbolChoiceDlg it returns before touching
        /// the list, so no rows are shown there.
        /// </summary>
        private void FillResultsView()
        {
            SymbolChoiceDlg parent = 
                this.ParentForm as SymbolChoiceDlg;

            if ( parent == null )
                return;

            // After results arrive, the dialog's default button becomes OK. Typing switches it
            // back to Search.
            parent.AcceptButton = parent.btnOK;

            btnSearch.Text = "Search";
            ActiveControl = lvResults;
            // Once results are shown, Enter in the search box closes the dialog instead of
            // searching again. Any edit to the text turns this back off.
            myShouldCloseOnEnter = true;
            lvResults.Clear();
            // mySearch is set here, because this handler is only subscribed on the current search.
            eSSSResultItem[] remoteHits = mySearch.Hits;
            if (remoteHits == null || remoteHits.Length == 0)
            {
                // This placeholder row only carries text. The list is disabled so it is not picked
                // like a real symbol.
                lvResults.Add(new ListViewItem(new string[] {"No results", "", "", "", ""} ));
                lvResults.Enabled = false;
                laPosition.Text = "";
                return;
            }

            // The total is only updated when there are hits. An empty result keeps the old total
            // and shows no position.
            myTotalNumRecs = mySearch.TotalNumRecs;

            Cursor = Cursors.WaitCursor;

            foreach (eSSSResultItem localItem in remoteHits)
            {
                // The cells follow the header order Symbol, CUSIP, Type, Exchange, Name. The
                // instrument type code is looked up to get its display name.
                ListViewItem item = new ListViewItem(new string[] {
                                     localItem.Symbol, 
                                     localItem.Cusip,
                                     eSInstrumentType.FindByCode(localItem.InstrumentType).Name,
                                     localItem.Exchange,
                                     localItem.Name});
                item.Tag = localItem; 
                lvResults.Add(item);
            }
            
            lvResults.Enabled = true;
            // The first row is preselected so that Enter or OK right after a search returns a
            // symbol.
            lvResults.SetSelected(0, true);
            // For example, start 500 with 500 hits of 1234 total shows "501 to 1000 of 1234". Both
            // Previous and Next are enabled, because 500 > 0 and 1000 < 1234.
            laPosition.Text = (myStartRec+1).ToString() + " to " + (myStartRec+remoteHits.Length).ToString() + "\nof\n" +
                              myTotalNumRecs.ToString();
            btnPrevious.Enabled = myStartRec > 0;
            // For example, with start 1000 and a total of 1234, 1000 + 500 is not below 1234, so
            // Next is off while Previous is on.
            btnNext.Enabled = myStartRec + REC_COUNT < myTotalNumRecs;

            Cursor = Cursors.Default;
        }

        private void btnSearch_Click(object sender, System.EventArgs e)
        {
            // The button caption doubles as the state flag: "Search" means idle, and "Stop" means
            // a search is running.
            if ( btnSearch.Text == "Search" )
            {
                InitiateSearch();
            }
            else
            {
                CancelSearch();
            }
        }

        /// <summary>
        /// Each edit undoes what FillResultsView set up: Search becomes the default button again,
        /// Enter searches instead of closing, and paging starts over.
        /// </summary>
        private void txtSearchExpression_TextChanged(object sender, System.EventArgs e)
        {
            SymbolChoiceDlg dlg = this.ParentForm as SymbolChoiceDlg;
            if (dlg != null)
                dlg.AcceptButton = btnSearch;
            myShouldCloseOnEnter = false;
            ResetPrevNext();
        }

        /// <summary>
        /// These buttons are hidden in single-select mode by SetMulti.
        /// </summary>
        private void btnSelectAll_Click(object sender, System.EventArgs e)
        {
            lvResults.SelectAll();
        }

        private void btnClearSelection_Click(object sender, System.EventArgs e)
        {
            lvResults.DeselectAll();
        }

        private void btnNext_Click(object sender, System.EventArgs e)
        {
            // The start index moves by whole pages. Any change to the criteria calls
            // ResetPrevNext, which sends the next search back to record 0.
            myStartRec += REC_COUNT;
            InitiateSearch();
        }

        /// <summary>
        /// Enabled only when myStartRec is above 0. Starts change only in steps of REC_COUNT from
        /// 0, so this never goes below 0.
        /// </summary>
        private void btnPrevious_Click(object sender, System.EventArgs e)
        {
            myStartRec -= REC_COUNT;
            InitiateSearch();
        }

        /// <summary>
        /// Changing either combo starts paging over, so the next search asks for record 0.
        /// </summary>
        private void cbExchanges_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ResetPrevNext();
        }

        private void cbInstrumentTypes_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ResetPrevNext();
        }

        /// <summary>
        /// A snapshot of the option controls. Because it is a struct in a static field, SaveState
        /// and LoadState read and write ourState's fields in place.
        /// </summary>
        private struct SearchState
        {
            public int SearchType;
            public bool SearchByExchange;
            public string  Exchange;
            public bool SearchBySymbolType;
            public eSInstrumentType SymbolType;
            public bool Valid;
        }

        /// <summary>
        /// The number of records asked for per request, and the step used by Next and Previous.
        /// </summary>
        private const int REC_COUNT = 500;
    }
    /// <summary>
    /// This text box routes Enter to a callback before normal key processing, so the host dialog's
    /// default button does not see that Enter.
    /// </summary>
    internal class EnterHandlingTextBox : TextBox
    {
        /// <summary>
        /// Called on Enter. When it is null, Enter goes through normal processing.
        /// </summary>
        public VoidFunction EnterKeyPressed;

        public override bool PreProcessMessage(ref Message msg)
        {
            // The raw key-down message number. Only this message, with the Enter key code in
            // wParam, is intercepted.
            const int WM_KEYDOWN = 0x100;
            if ( msg.Msg == WM_KEYDOWN &&
                 (int) msg.WParam == (int) Keys.Enter &&
                 EnterKeyPressed != null )
            {
                EnterKeyPressed();
                // Returning true marks the key as handled, so the base TextBox and the dialog skip
                // it.
                return true;
            }

            return base.PreProcessMessage (ref msg);

        }

    }

    /// <summary>
    /// This is a small status badge. It paints "Searching" or "Error" inside a rounded outline,
    /// nothing when idle, and "?" for any other status.
    /// </summary>
    internal class FinderFeedback : UserControl
    {
        /// <summary>
        /// The last status passed to SetStatus, which OnPaint reads.
        /// </summary>
        private StatusCode myCode;

        public FinderFeedback()
        {
            // User painting with double buffering avoids flicker. The control is not selectable,
            // so it never takes focus from the search box.
            SetStyle( ControlStyles.AllPaintingInWmPaint, true );	
            SetStyle( ControlStyles.UserPaint, true );	
            SetStyle( ControlStyles.Selectable, false );
            SetStyle( ControlStyles.DoubleBuffer, true );
        }

        /// <summary>
        /// Invalidate queues a repaint rather than drawing at once, so repeated calls repaint only
        /// with the latest status.
        /// </summary>
        public void SetStatus(StatusCode code)
        {
            myCode = code;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            
            // The whole client area is cleared on every paint, so switching to Idle erases the
            // previous badge.
            g.FillRectangle(SystemBrushes.Control, ClientRectangle);

            switch( myCode )
            {
                case StatusCode.Working:
                    PaintBackground( g );
                    PaintText( g, Brushes.Blue, "Searching" );
                    break;
                    
                case StatusCode.Error:
                    PaintBackground( g );
                    PaintText( g, Brushes.Red, "Error" );
                    break;
                case StatusCode.Idle:
                    break;
                // An unknown status gets only the "?" text, with no outline.
                default:
                    PaintText( g, SystemBrushes.WindowText, "?" );
                    break;
            }
        }

        private void PaintBackground( Graphics g )
        {
            System.Drawing.Drawing2D.GraphicsPath gp =
                new System.Drawing.Drawing2D.GraphicsPath();
            // The four 11-pixel arcs are joined by CloseFigure into a rounded rectangle that
            // follows the control's current size.
            gp.AddArc( 0, 0, 11, 11, 180.0f, 90.0f );
            // Each right and bottom arc starts at Width - 12 or Height - 12 and is 11 wide, so it
            // ends at Width - 1 or Height - 1, the last pixel inside the control.
            gp.AddArc( Width - 12, 0, 11, 11, 280.0f, 90.0f);
            gp.AddArc( Width - 12, Height - 12, 11, 11, 0.0f, 90.0f);
            gp.AddArc( 0, Height - 12, 11, 11, 90.0f, 90.0f);
            gp.CloseFigure();

            g.DrawPath( SystemPens.ControlDark, gp );
        }

        /// <summary>
        /// Centers the text both ways in the client area, using the control's Font.
        /// </summary>
        private void PaintText( Graphics g, Brush brush, string text )
        {
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            
            g.DrawString( text, Font, brush, ClientRectangle, format );
        }
    }
}
