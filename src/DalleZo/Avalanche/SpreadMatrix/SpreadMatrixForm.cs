/*
 * Hosts a spread matrix grid in a form and keeps its toolbar, its caption and its saved state in
 * step with a SpreadMatrixDataSource that fills the grid. Startup values flow from
 * SpreadMatrixStartupData into the data source and grid during Init, and Serialize copies the live
 * values back before saving. Toolbar edits go through the internal properties, or through undo
 * actions for the root and the theme, and each property updates the data source and the caption.
 * Printing is passed straight to the data source.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.IO;
using System.Windows.Forms;

using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.RecordSuite;
using FSLib = DalleZo.Utility;
using FSLibSerialization = DalleZo.Utility.Serialization;
using FSLibUndo = DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.SpreadMatrix
{
    /// <summary>
    /// Holds the data source, grid and toolbar proxies from Init until Deinit. Deinit releases the
    /// toolbar and the data source, and it runs from Dispose.
    /// </summary>
    public class SpreadMatrixForm : AvalancheFormBase, LorleZo.IToolbarSource, IPrintable
    {
        private SpreadMatrixDataSource myDataSource;
        private GridControl myGrid;

        /// <summary>
        /// Starts with default values. The stream constructor loads into it, and Serialize copies
        /// the current values into it before saving.
        /// </summary>
        private SpreadMatrixStartupData myStartupData = new SpreadMatrixStartupData();

        private LorleZo.ToolbarTextBoxProxy myRootTextBox;
        private LorleZo.ToolbarUpDownProxy myMatrixDimLimit;
        private LorleZo.ToolbarButtonProxy myIsCalculated;
        private LorleZo.ToolbarButtonProxy myMinFitColumns;
        private LorleZo.ToolbarButtonProxy myBestFitColumns;
        private LorleZo.ToolbarButtonProxy myAutoFitColumns;
        private LorleZo.ToolbarButtonProxy myShortHeaders;
        private LorleZo.IToolbarItemProxy[] myProxies;

        /// <summary>
        /// Creates the local kit before Init because Init hands LocalKit to the data source.
        /// </summary>
        public SpreadMatrixForm(Kit kit, FormTemplate template)
        {
            myTemplate = template;
            CreateLocalKit(kit);

            Init();
        }

        /// <summary>
        /// Deserialize runs before Init so that the data source and the grid are built from the
        /// saved settings rather than the defaults.
        /// </summary>
        public SpreadMatrixForm(Kit kit, FormTemplate template, IFormatter formatter, Stream stream)
        {
            myTemplate = template;
            CreateLocalKit(kit);
            Deserialize(formatter, stream);

            Init();
        }

        /// <summary>
        /// The order here matters. The data source needs the grid and the startup data, and
        /// initToolbar reads the root, limit and flags back from the data source, so the toolbar is
        /// built last. The caption is set only once that state exists.
        /// </summary>
        private void Init()
        {
            Caption = "Spread Matrix";

            myGrid = new GridControl();
            myGrid.Parent = this;
            myGrid.Dock = DockStyle.Fill;
            myGrid.KeyDown += OnGridKeyDown;
            myGrid.KeyPress += OnGridKeyPress;

            myDataSource = new SpreadMatrixDataSource(LocalKit, myGrid, myStartupData);
            myDataSource.ParametersChanged += myDataSource_ParametersChanged;

            if (myStartupData.ColumnWidths != null) {
                myGrid.Columns.Widths = myStartupData.ColumnWidths;
            }
            myGrid.AutoFitColumns = myStartupData.IsAutoFitColumns;
            ThemeAsString = myStartupData.ThemeAsString;

            initToolbar();

            updateCaption();
        }

        private void myDataSource_ParametersChanged()
        {
            updateCaption();
        }

        /// <summary>
        /// Detaches the ParametersChanged handler before disposing, so later data source events
        /// cannot call into a disposed form. Clearing the field makes a second call do nothing.
        /// </summary>
        private void Deinit()
        {
            deinitToolbar();

            if (myDataSource != null)
            {
                myDataSource.ParametersChanged -= myDataSource_ParametersChanged;
                myDataSource.Dispose();
                myDataSource = null;
            }
        }

        /// <summary>
        /// Copies every live value from the grid and data source into the startup data before
        /// saving. Any setting that is changed at run time but not copied here would be saved with
        /// its old value.
        /// </summary>
        public void Serialize(IFormatter formatter, Stream stream)
        {
            myStartupData.Root = myDataSource.Root;
            myStartupData.ColumnWidths = myGrid.Columns.Widths;
            myStartupData.IsAutoFitColumns = myGrid.AutoFitColumns;
            myStartupData.ThemeAsString = myDataSource.ThemeAsString;
            myStartupData.SizeLimit = myDataSource.CountLimit;
            myStartupData.IsCalculated = myDataSource.IsCalculated;
            myStartupData.ShortHeaders = myDataSource.ShortHeaders;
            myStartupData.FieldNames = myDataSource.FieldNames;
            myStartupData.Save(formatter, stream);
        }

        public void Deserialize(IFormatter formatter, Stream stream)
        {
            myStartupData.Load(formatter, stream);
        }

        /// <summary>
        /// The equality check makes setting the current root do nothing. The text box is updated
        /// only for a real change, so an undo action can set Root without the user typing.
        /// </summary>
        internal string Root
        {
            get { return myDataSource.Root; }
            set {
                if (myDataSource.Root == value)
                    return;
                myDataSource.Root = value;
                myRootTextBox.Text = value;
                updateCaption();
            }
        }

        /// <summary>
        /// Shown as one less than the data source's CountLimit. For example, the default SizeLimit
        /// of 13 shows as 12 on the toolbar, and choosing 20 on the toolbar sets CountLimit to 21.
        /// </summary>
        internal int MatrixDimLimit
        {
            get { return myDataSource.CountLimit - 1; }
            set {
                // The equality check ends the call that the ValueChanged handler makes once the
                // toolbar already shows this value.
                if (MatrixDimLimit == value)
                    return;
                myMatrixDimLimit.Value = value;
                myDataSource.CountLimit = value + 1;
                updateCaption();
            }
        }

        internal bool IsCalculated
        {
            get { return myDataSource.IsCalculated; }
            set {
                if (IsCalculated == value)
                    return;
                myIsCalculated.Checked = value;
                myDataSource.IsCalculated = value;
                updateCaption();
            }
        }

        internal bool ShortHeaders
        {
            get { return myDataSource.ShortHeaders; }
            set {
                if (ShortHeaders == value)
                    return;
                myShortHeaders.Checked = value;
                myDataSource.ShortHeaders = value;
            }
        }

        /// <summary>
        /// For example, a calculated matrix with root "AB" gets " CALCULATED Spread Matrix AB", and
        /// an empty root leaves only the plain title.
        /// </summary>
        internal void updateCaption()
        {
            Caption = (IsCalculated ? " CALCULATED " : "")+"Spread Matrix"+(string.IsNullOrEmpty(Root)?"":" "+Root);
        }

        internal int[] ColumnWidths
        {
            get { return myGrid.Columns.Widths; }
            set { myGrid.Columns.Widths = value; }
        }

        internal bool IsAutoFitColumns
        {
            get { return myGrid.AutoFitColumns; }
            set {myGrid.AutoFitColumns = value; }
        }

        internal string ThemeAsString
        {
            get { return myDataSource.ThemeAsString; }
            set { myDataSource.ThemeAsString = value; }
        }

        /// <summary>
        /// Records the theme change in the undo buffer only when the string actually changes, so
        /// that no empty undo steps appear.
        /// </summary>
        internal void SubmitThemeChange(string prevThemeString, string nextThemeString)
        {
            if (prevThemeString != nextThemeString)
                FSLibUndo.UndoBuffer.Get.Execute(new SetThemeAction(this, prevThemeString, nextThemeString));
        }

        /// <summary>
        /// Deinit runs whether or not disposing is true, while the components are disposed only
        /// when it is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                GC.SuppressFinalize(this);

            Deinit();

            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.Container components;
        private void InitializeComponent()
        {
            this.components = new Container();
            this.Size = new Size(300, 300);
            Text = "SpreadMatrixForm";
        }

        /// <summary>
        /// Each proxy is created from a string identifier. Initial values are set before the change
        /// handlers are attached, so filling the toolbar does not push the same values back through
        /// the properties.
        /// </summary>
        private void initToolbar()
        {
            myRootTextBox = new LorleZo.ToolbarTextBoxProxy("SM:RootEntryTextBox");
            myMatrixDimLimit = new LorleZo.ToolbarUpDownProxy("SM:MatrixMaxDimUpDown");
            myIsCalculated = new LorleZo.ToolbarButtonProxy("SM:MatrixIsCalculatedCheckBox");
            myMinFitColumns = new LorleZo.ToolbarButtonProxy("SM:MinFitColumnsButton");
            myShortHeaders = new LorleZo.ToolbarButtonProxy("SM:ShortHeaders");
            myBestFitColumns = new LorleZo.ToolbarButtonProxy("BestFitButton");
            myAutoFitColumns = new LorleZo.ToolbarButtonProxy("FitColumnsButton");
            // GetToolbarItemProxies returns this array. Its being null after Deinit is what makes
            // deinitToolbar run only once.
            myProxies = new LorleZo.IToolbarItemProxy[] {
                myRootTextBox, myMatrixDimLimit, myIsCalculated, myMinFitColumns, myBestFitColumns,  myAutoFitColumns, myShortHeaders };

            myRootTextBox.Text = myDataSource.Root;
            myAutoFitColumns.Checked = myGrid.AutoFitColumns;

            myRootTextBox.EnterKeyPressed += OnSymbolEntryEnterPressed;
            myRootTextBox.TextBoxKeyDown += OnSymbolEntryKeyDown;
            myMatrixDimLimit.Value = MatrixDimLimit;
            myMatrixDimLimit.ValueChanged += myMatrixDimLimit_ValueChanged;
            myIsCalculated.Checked = myDataSource.IsCalculated;
            myIsCalculated.CheckedChanged += myIsCalculated_CheckedChanged;
            myMinFitColumns.Click += myMinFitColumns_Click;
            myBestFitColumns.Click += OnBestFitColumnsClicked;
            myAutoFitColumns.CheckedChanged += OnAutoFitColumnsCheckedChanged;
            myShortHeaders.Checked = myDataSource.ShortHeaders;
            myShortHeaders.CheckedChanged += myShortHeaders_CheckedChanged;
        }

        /// <summary>
        /// Detaches every handler that initToolbar attached, in the same pairs, so the proxies no
        /// longer call into this form.
        /// </summary>
        private void deinitToolbar()
        {
            if (myProxies != null)
            {
                myRootTextBox.EnterKeyPressed -= OnSymbolEntryEnterPressed;
                myRootTextBox.TextBoxKeyDown -= OnSymbolEntryKeyDown;
                myMatrixDimLimit.ValueChanged -= myMatrixDimLimit_ValueChanged;
                myIsCalculated.CheckedChanged -= myIsCalculated_CheckedChanged;
                myMinFitColumns.Click -= myMinFitColumns_Click;
                myBestFitColumns.Click -= OnBestFitColumnsClicked;
                myAutoFitColumns.CheckedChanged -= OnAutoFitColumnsCheckedChanged;
                myShortHeaders.CheckedChanged -= myShortHeaders_CheckedChanged;
                myProxies = null;

                myRootTextBox = null;
                myMatrixDimLimit = null;
                myIsCalculated = null;
                myMinFitColumns = null;
                myBestFitColumns = null;
                myAutoFitColumns = null;
                myShortHeaders = null;
            }
        }

        /// <summary>
        /// Requires LocalKit to be a RecordFacet. It collects the names of the kit's Price-typed
        /// fields, sorted by the ArrayList default ordering.
        /// </summary>
        private string[] getAllPriceFieldNames()
        {
            RecordFacet kitRec = LocalKit as RecordFacet;
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            RecordField[] fields = kitRec.GetFields();
            foreach (RecordField f in fields)
                if (f.FieldType == typeof(Price))
                    list.Add(f.Name);

            list.Sort();

            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Changes the root through a SetRootAction in the undo buffer rather than setting Root
        /// directly, so that the change can be undone. Focus returns to the grid even when the text
        /// is unchanged.
        /// </summary>
        private void OnSymbolEntryEnterPressed(object sender, EventArgs e)
        {
            string newRoot = myRootTextBox.Text;
            if (newRoot != Root) {
                FSLibUndo.UndoBuffer.Get.Execute(new SetRootAction(this, newRoot));
            }
            myGrid.Select();
        }

        /// <summary>
        /// Escape throws away the typed text by restoring the data source's current root, then
        /// returns focus to the grid.
        /// </summary>
        private void OnSymbolEntryKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                myRootTextBox.Text = myDataSource.Root;
                myGrid.Select();
            }
        }

        private void OnGridKeyDown(object sender, KeyEventArgs e)
        {
        }
        
        /// <summary>
        /// Typing a letter or digit on the grid starts a new root entry. For example, pressing "a"
        /// puts "A" in the text box with the caret after it, so further keys extend it.
        /// </summary>
        private void OnGridKeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsLetter(e.KeyChar) || char.IsDigit(e.KeyChar))
            {
                myRootTextBox.Select();
                myRootTextBox.Text = e.KeyChar.ToString().ToUpper();
                myRootTextBox.SelectionStart = 1;
                myRootTextBox.SelectionLength = 0;
            }
        }

        private void myMinFitColumns_Click(object sender, EventArgs e)
        {
            myDataSource.MinFitColumns();
        }

        private void OnBestFitColumnsClicked(object sender, EventArgs e)
        {
            myDataSource.BestFitColumns();
        }

        /// <summary>
        /// Passes the value on only when it differs from the grid, so a toggle that already matches
        /// the grid does nothing.
        /// </summary>
        private void OnAutoFitColumnsCheckedChanged(object sender, EventArgs e)
        {
            if (myGrid.AutoFitColumns != myAutoFitColumns.Checked)
                myDataSource.AutoFitColumns = myAutoFitColumns.Checked;
        }

        /// <summary>
        /// The up-down control's value is cast to int and then goes through the MatrixDimLimit
        /// setter, which adds one for the data source.
        /// </summary>
        private void myMatrixDimLimit_ValueChanged(object sender, EventArgs e)
        {
            MatrixDimLimit = (int)myMatrixDimLimit.Value;
        }

        private void myIsCalculated_CheckedChanged(object sender, EventArgs e)
        {
            IsCalculated = myIsCalculated.Checked;
        }

        private void myShortHeaders_CheckedChanged(object sender, EventArgs e)
        {
            ShortHeaders = myShortHeaders.Checked;
        }

        public override LorleZo.IToolbarItemProxy[] GetToolbarItemProxies()
        {
            return myProxies;
        }

        #region IPrintable Members

        bool IPrintable.HasDataToPrint(WSPrintFlags wsPrintFlags)
        {
            return myDataSource.HasDataToPrint(wsPrintFlags);
        }

        void IPrintable.BeginPrint(WSPrintEventArgs e)
        {
            myDataSource.BeginPrint(e);
        }

        void IPrintable.PrintPage(WSPrintPageEventArgs e)
        {
            myDataSource.PrintPage(e);
        }

        void IPrintable.EndPrint(WSPrintEventArgs e)
        {
            myDataSource.EndPrint(e);
        }

        /// <summary>
        /// The print flags are not passed on; the data source always takes the same kind of
        /// snapshot.
        /// </summary>
        void IPrintable.CreateSnapshot(WSPrintFlags wsPrintFlags)
        {
            myDataSource.CreateSnapshot();
        }

        void IPrintable.DropSnapshot()
        {
            myDataSource.DropSnapshot();
        }

        #endregion
    }
}
