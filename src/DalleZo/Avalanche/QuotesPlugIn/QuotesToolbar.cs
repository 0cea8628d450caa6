/*
 * Creates proxies for six toolbar items and routes their events to whichever QDataSource is
 * currently active. The owner calls OnDataSourceActivate and OnDataSourceDeactivate as sources
 * change. While a source is active, the toolbar copies its auto-fit settings and column-set list
 * into the items, writes user changes back to it, and listens to its change events so both sides
 * stay in step. All item handlers do nothing while no source is active. mySkipInitColumnsCombo
 * stops the combo from being rebuilt while the combo itself is pushing a column-set change.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LorleZo;

namespace DalleZo.Avalanche.QuotesPlugIn
{
    /// <summary>
    /// Contains toolbar buttons and their implementation used when this application runs as MDI child in Application Shell
    /// </summary>
    /// <remarks>
    /// i don't want an explicit instance of application shell here, only this plugin
    /// So, i'm going to use the indirect way, save activePlugin member that 
    /// will be updated when appropriate event from the application shell is firing 
    /// and use that member in all callbacks of buttons to retrieve a needed information.
    /// </remarks>
    public class QuotesToolbar
    {
        #region members
        private ToolbarButtonProxy btnInsertSymbol;
        private ToolbarButtonProxy btnInsertTitle;
        private ToolbarButtonProxy btnBestFit;
        private ToolbarButtonProxy chkFitColumns;
        private ToolbarButtonProxy chkResizeFont;
        private ToolbarTextComboBoxProxy comboColumnSet;

        /// <summary>
        /// Proxies returns this array in this order.
        /// </summary>
        private IToolbarItemProxy[] proxies;
        #endregion

        #region Construction

        public QuotesToolbar()
        {
            btnInsertSymbol = new ToolbarButtonProxy("InsertSymbolButton");
            btnInsertTitle = new ToolbarButtonProxy("InsertTitleButton");
            btnBestFit = new ToolbarButtonProxy("BestFitButton");
            chkFitColumns = new ToolbarButtonProxy("FitColumnsButton");
            chkResizeFont = new ToolbarButtonProxy("ResizeFontButton");
            comboColumnSet = new ToolbarTextComboBoxProxy("QuotesColumnSetComboBox");
            proxies = new IToolbarItemProxy[]{btnInsertSymbol,
                                               btnInsertTitle,
                                               btnBestFit,
                                               chkFitColumns,
                                               chkResizeFont,
                                               comboColumnSet};

            // event handlers
            btnInsertSymbol.Click += OnInsertSymbol;
            btnInsertTitle.Click += OnInsertTitle;
            btnBestFit.Click += OnBestFit;
            chkFitColumns.CheckedChanged += OnFitColumns;
            chkResizeFont.CheckedChanged += OnResizeFont;
            comboColumnSet.SelectedValueChanged += comboColumnSet_SelectedValueChanged;

        }

        #endregion Construction

        #region properties
        public IToolbarItemProxy[] Proxies
        {
            get { return proxies; }
        }
        #endregion

        #region implementations
        private void OnInsertSymbol(object sender, EventArgs e)
        {
            // Null between a deactivation and the next activation, and then the click is ignored.
            QDataSource dataSource = ActiveDataSource;
            if (dataSource == null) return;

            dataSource.ChooseAndInsertSymbols();
        }

        private void OnInsertTitle(object sender, EventArgs e)
        {
            QDataSource dataSource = ActiveDataSource;
            if (dataSource == null) return;

            dataSource.InsertTitle();
        }

        private void OnBestFit(object sender, EventArgs e)
        {
            QDataSource dataSource = ActiveDataSource;
            if (dataSource == null) return;

            dataSource.BestFitColumns();
        }

        private void OnFitColumns(object sender, EventArgs e)
        {
            if (ActiveDataSource != null)
            {
                ActiveDataSource.AutoFitColumns = chkFitColumns.Checked;
            }
        }

        private void OnResizeFont(object sender, EventArgs e)
        {
            if (ActiveDataSource != null)
            {
                ActiveDataSource.AutoFitFont = chkResizeFont.Checked;
            }         
        }
        #endregion


        #region Data Source support (called by DataSource)

        private QDataSource ActiveDataSource
        {
            get { return myActiveDataSource; }
        }
        private QDataSource myActiveDataSource;

        internal void OnDataSourceActivate(QDataSource dataSource)
        {
            // The source is stored before the check boxes are set. That way, any CheckedChanged
            // raised by those assignments writes back to this same source.
            myActiveDataSource = dataSource;

            // set local displays
             chkFitColumns.Checked = dataSource.AutoFitColumns;
             chkResizeFont.Checked = dataSource.AutoFitFont;

            // register event handlers
            dataSource.AutoFitColumnsChanged += OnAutoFitColumnsChanged;
            dataSource.AutoFitFontChanged += OnAutoFitFontChanged;
            dataSource.ColumnSetChanged += OnColumnSetChanged;

            // set dependent stuff            
            setDisplayProperties();

            // do initial rollout
            initColumnsCombo(dataSource);

        }

        internal void OnDataSourceDeactivate(QDataSource dataSource)
        {
            // Clearing the source turns every toolbar handler into a no-op until the next
            // activation.
            myActiveDataSource = null;

            // unregister event handlers
            dataSource.AutoFitColumnsChanged -= OnAutoFitColumnsChanged;
            dataSource.AutoFitFontChanged -= OnAutoFitFontChanged;
            dataSource.ColumnSetChanged -= OnColumnSetChanged;
        }

        private void OnAutoFitColumnsChanged(QDataSource dataSource, Boolean newValue)
        {
            chkFitColumns.Checked = dataSource.AutoFitColumns;
            setDisplayProperties();
        }

        private void OnAutoFitFontChanged(QDataSource dataSource, Boolean newValue)
        {
            chkResizeFont.Checked = dataSource.AutoFitFont;
            setDisplayProperties();
        }

        private void OnColumnSetChanged(QDataSource dataSource, string newColumnSet)
        {
            initColumnsCombo(dataSource);
        }


        private void setDisplayProperties()
        {
            // Font resizing can be toggled only while column fitting is checked.
            chkResizeFont.Enabled = chkFitColumns.Checked;
        }

        private void initColumnsCombo(QDataSource dataSource)
        {
            // This is skipped while the combo is itself pushing a selection into the source.
            if (dataSource != null && !mySkipInitColumnsCombo)
            {
                comboColumnSet.Items_Clear();
                comboColumnSet.Items_AddRange(dataSource.GetAllColumnSetNames());
                // The current name is added when the source's list does not contain it, so
                // selecting it below finds an item.
                if (!comboColumnSet.Items.Contains(dataSource.CurrentColumnSetName))
                {
                    comboColumnSet.Items_Add(dataSource.CurrentColumnSetName);
                }

                comboColumnSet.SelectedItem = dataSource.CurrentColumnSetName;
                comboColumnSet.FitOptimalSize();
            }
        }
        bool mySkipInitColumnsCombo = false;

        private void comboColumnSet_SelectedValueChanged(object sender, EventArgs e)
        {
            if (ActiveDataSource != null)
            {
                // The flag is raised around the setter. If the source reacts by raising
                // ColumnSetChanged, the combo is then not cleared and refilled during its own
                // selection change.
                mySkipInitColumnsCombo = true;
                ActiveDataSource.CurrentColumnSetName = comboColumnSet.Text;
                mySkipInitColumnsCombo = false;
            }
        }
        #endregion
    }


}
