/*
 * Shows a strip calculator as a form that holds a grid, fills it from a StripCalcDataSource, and
 * adds toolbar proxies for a root symbol, a strip count and column fitting. Settings live in a
 * nested StartupData holder. The stream constructor loads them before Init builds the grid and
 * data source from them, and Serialize copies the live values back before saving them as
 * NamedValues. Root and strip-count edits from the toolbar are sent through UndoBuffer actions,
 * while the property setters keep the toolbar controls in step with the data source. The file also
 * declares status enums and callback delegates.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;

using LorleZo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Grid;


using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.StripCalculator
{
	public class StripCalcForm : AvalancheFormBase, IToolbarSource
    {
       	private System.ComponentModel.Container components = null;

		/// <summary>
		/// Builds from the defaults in myStartupData: empty root, 3 strips, no saved widths,
		/// auto-fit on and no theme.
		/// </summary>
		public StripCalcForm(Kit kit, FormTemplate template)
		{
            myTemplate = template;
            CreateLocalKit(kit);

            Init();
		}

		/// <summary>
		/// Deserialize has to run before Init, because Init reads myStartupData to create the data
		/// source. In the reverse order, the loaded settings would be ignored.
		/// </summary>
		public StripCalcForm(Kit kit, FormTemplate template, IFormatter formatter, Stream stream)
		{
            myTemplate = template;
            CreateLocalKit(kit);

            Deserialize(formatter,stream);
			
            Init();
		}

        /// <summary>
        /// The field initializer runs before any constructor body, so this holder already exists
        /// when the stream constructor calls Deserialize.
        /// </summary>
        StartupData myStartupData = new StartupData();

        void Init()
        {
            Caption = "Strip Calculator";

            // The grid is created first because the data source constructor receives it.
            myGrid = new GridControl();
            myGrid.Parent = this;
            myGrid.Dock   = DockStyle.Fill;

            myGrid.KeyDown += new KeyEventHandler(OnGridKeyDown);
            myGrid.KeyPress += new KeyPressEventHandler(OnGridKeyPress);

            myDataSource = new StripCalcDataSource(
                LocalKit,
                myGrid,
                myStartupData.Root,
                myStartupData.StripCount,
                myStartupData.ThemeAsString );

            // A null width array, from the defaults or a missing saved value, leaves the grid's
            // own widths in place.
            if ( myStartupData.ColumnWidths != null ) {
                myGrid.Columns.Widths = myStartupData.ColumnWidths;
            }
            myGrid.AutoFitColumns = myStartupData.IsAutoFitColumns;

            ThemeAsString = myStartupData.ThemeAsString;

            // initToolbar reads myDataSource and myGrid, so it must come after both are created.
            initToolbar();		

            updateCaption();
        }

        /// <summary>
        /// Called from Dispose. The null check on the data source means a second call does nothing
        /// more.
        /// </summary>
        void Deinit()
        {
            deinitToolbar();            
            if ( myDataSource != null ) {
                myDataSource.Dispose();
                myDataSource = null;
            }
        }

        public void Serialize( IFormatter formatter, Stream stream )
        {
            // Copies the current data source and grid state into myStartupData first, so the
            // stream gets live values rather than those loaded at startup.
            myStartupData.Root           = myDataSource.Root;
            myStartupData.StripCount     = myDataSource.StripCount;
            myStartupData.ColumnWidths   = myGrid.Columns.Widths;
            myStartupData.IsAutoFitColumns = myGrid.AutoFitColumns;
            myStartupData.ThemeAsString  = myDataSource.ThemeAsString;
            
            myStartupData.Save( formatter, stream );
        }

        public void Deserialize( IFormatter formatter, Stream stream )
        {
            myStartupData.Load( formatter, stream );
        }

        internal String Root
        {
            get { return myDataSource.Root; }
            // Acts only on a real change, then mirrors the value into the toolbar text box and the
            // caption. No undo entry is recorded here; the toolbar handlers wrap their changes in
            // SetRootAction.
            set {
                if ( myDataSource.Root != value ) {                        
                    myDataSource.Root = value;
                    mySymbolEntryTextBox.Text = value;
                    updateCaption();
                }
            }
        }

        internal void updateCaption()
        {
            // A root of "ABC" gives "Strip Calculator: ABC". A null or empty root gives just
            // "Strip Calculator".
            String s = Root != null && Root.Length > 0 ? ": " + Root : "";
            Caption = "Strip Calculator" + s;
        }

        internal int StripCount
        {
            get { return myDataSource.StripCount; }
            set {
                if ( myDataSource.StripCount != value ) {
                    // The data source is updated before the up-down control. If the control then
                    // raises ValueChanged, OnStripsUpDownValueChanged sees n equal to StripCount
                    // and queues no second undo action.
                    myDataSource.StripCount = value;
                    myStripsUpDown.Value = value;
                }
            }
        }

        internal int[] ColumnWidths
        {
            get { return myGrid.Columns.Widths; }
            set { myGrid.Columns.Widths = value; }
        }

        internal bool IsAutoFitColumns
        {
            get { return myGrid.AutoFitColumns; }
            set { myGrid.AutoFitColumns = value; }
        }

        internal String ThemeAsString
        {
            get { return myDataSource.ThemeAsString; }
            set { myDataSource.ThemeAsString = value; }
        }

        internal void SubmitThemeChange( String prevThemeString, String nextThemeString )
        {            
            // String != compares contents, so an unchanged theme (including null to null) adds
            // nothing to the undo buffer.
            if ( prevThemeString != nextThemeString ) {
                UndoBuffer.Get.Execute(
                    new SetThemeAction( this, prevThemeString, nextThemeString ) );   
            }
        }

        /// <summary>
        /// The same defaults appear in the field initializers, SetDefaults and the fallbacks in
        /// Load. They must be kept in agreement.
        /// </summary>
        private class StartupData
        {
            public String   Root = "";
            public int      StripCount = 3;
            public int[]    ColumnWidths = null;
            public bool     IsAutoFitColumns = true;
            public String   ThemeAsString = null;

            public StartupData()
            {
                SetDefaults();
            }

            public void Save( IFormatter formatter, Stream stream  )
            {
                // These key strings must match the ones read in Load. Note that the field
                // IsAutoFitColumns is stored under "AutoFitColumns".
                NamedValues v = new NamedValues( "Data" );
                v.Add( "Root", Root );
                v.Add( "StripCount", StripCount );
                v.Add( "ColumnWidths", ColumnWidths );
                v.Add( "AutoFitColumns", IsAutoFitColumns );
                v.Add( "ThemeAsString", ThemeAsString );
                
                formatter.Serialize( stream, v );
            }
            public void Load( IFormatter formatter, Stream stream )
            {
                // The as cast yields null when the stream holds some other object type, and then
                // every field is reset to its default instead of an exception being thrown.
                NamedValues v = formatter.Deserialize( stream ) as NamedValues;
                if ( v != null ) {
                    Root           = v.SafeGetString( "Root", "" );
                    StripCount     = v.SafeGetInt32( "StripCount", 3 );
                    // A null result casts to a null array. A stored value of any other type would
                    // throw InvalidCastException here.
                    ColumnWidths   = (int[]) v.SafeGet( "ColumnWidths", null );
                    IsAutoFitColumns = v.SafeGetBoolean( "AutoFitColumns", true );
                    ThemeAsString  = v.SafeGetString( "ThemeAsString", null );
                }
                else {
                    SetDefaults();
                }
            }

            public void SetDefaults()
            {
                Root = "";
                StripCount = 3;
                ColumnWidths = null;
                IsAutoFitColumns = true;
                ThemeAsString = null;
            }
        }

		/// <summary>
		/// Deinit runs whether or not disposing is true, so toolbar handlers are detached and the
		/// data source is released on either path.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				GC.SuppressFinalize(this);

            Deinit();

			if( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "StripCalcForm";
		}
		#endregion

        private void initToolbar()
        {
            mySymbolEntryTextBox = new ToolbarTextBoxProxy("SymbolEntryTextBox");            
            myStripsUpDown       = new ToolbarUpDownProxy("NumberOfStripsUpDown");
            myBestFitColumns     = new ToolbarButtonProxy("BestFitButton");                           
            myAutoFitColumns     = new ToolbarButtonProxy("FitColumnsButton");

            // This array is what GetToolbarItemProxies returns. It is null before initToolbar and
            // after deinitToolbar.
            myProxies = new IToolbarItemProxy[] {
                mySymbolEntryTextBox,  myStripsUpDown, 
                myBestFitColumns, myAutoFitColumns };

            // insert data into controls
            mySymbolEntryTextBox.Text = myDataSource.Root;
            // The controls are filled before the handlers are attached, so these initial values do
            // not trigger the change handlers or create undo actions.
            myStripsUpDown.Value = myDataSource.StripCount;
            myAutoFitColumns.Checked = myGrid.AutoFitColumns;

            mySymbolEntryTextBox.EnterKeyPressed += new EventHandler(OnSymbolEntryEnterPressed);
            mySymbolEntryTextBox.TextBoxKeyPress += new KeyPressEventHandler(OnSymbolEntryKeyPressed);
            mySymbolEntryTextBox.TextBoxKeyDown += new KeyEventHandler(OnSymbolEntryKeyDown);
            myStripsUpDown.ValueChanged += new EventHandler(OnStripsUpDownValueChanged);
            myStripsUpDown.KeyPress += new KeyPressEventHandler(OnStripsUpDownKeyPress);
            myBestFitColumns.Click += new EventHandler(OnBestFitColumnsClicked);
            myAutoFitColumns.CheckedChanged += new EventHandler(OnAutoFitColumnsCheckedChanged);
        }

        private void deinitToolbar()
        {
            // myProxies serves as the flag that handlers are attached. Removing new delegate
            // instances works because delegates compare equal by target and method.
            if ( myProxies != null ) {
                mySymbolEntryTextBox.EnterKeyPressed -= new EventHandler(OnSymbolEntryEnterPressed);
                mySymbolEntryTextBox.TextBoxKeyPress -= new KeyPressEventHandler(OnSymbolEntryKeyPressed);
                mySymbolEntryTextBox.TextBoxKeyDown -= new KeyEventHandler(OnSymbolEntryKeyDown);
                myStripsUpDown.ValueChanged -= new EventHandler(OnStripsUpDownValueChanged);
                myStripsUpDown.KeyPress -= new KeyPressEventHandler(OnStripsUpDownKeyPress);
                myBestFitColumns.Click -= new EventHandler(OnBestFitColumnsClicked);
                myAutoFitColumns.CheckedChanged -= new EventHandler(OnAutoFitColumnsCheckedChanged);

                myProxies = null;
                mySymbolEntryTextBox = null;
                myStripsUpDown = null;
                myBestFitColumns = null;
                myAutoFitColumns = null;
            }
        }

        public override LorleZo.IToolbarItemProxy[] GetToolbarItemProxies() 
        {
            return myProxies;
        }

        void OnSymbolEntryEnterPressed(object sender, System.EventArgs e)
        {
            // Commits the typed text as the root only when it differs. Either way, focus goes back
            // to the grid.
            String s = mySymbolEntryTextBox.Text;
            if ( s != Root ) {
                UndoBuffer.Get.Execute( new SetRootAction( this, s ) );
            }
            myGrid.Select();

        }

        void OnSymbolEntryKeyPressed(object sender, KeyPressEventArgs e)
        {
        }

        void OnSymbolEntryKeyDown(object sender, KeyEventArgs e)
        {
            // Escape throws away the typed text by restoring the data source's root.
            if ( e.KeyCode == Keys.Escape ) {
                mySymbolEntryTextBox.Text = myDataSource.Root;
                myGrid.Select();
            }
        }
                  
        void OnStripsUpDownValueChanged(object sender, System.EventArgs e)
        {
            int n = (int) myStripsUpDown.Value;
            // This guard stops an undo entry when the control only echoes a value that was set
            // through the StripCount property.
            if ( n != StripCount )
                UndoBuffer.Get.Execute( new SetStripCountAction( this, (int) myStripsUpDown.Value) );
        }

        void OnGridKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void OnGridKeyPress(object sender, KeyPressEventArgs e)
        {
            // A letter typed in the grid moves focus to the symbol box and starts it with that
            // letter in upper case. Pressing 'm' gives "M" with the caret at 1, so later keys add
            // to it.
            if ( Char.IsLetter( e.KeyChar ) ) {
                mySymbolEntryTextBox.Select();
                mySymbolEntryTextBox.Text = e.KeyChar.ToString().ToUpper();
                mySymbolEntryTextBox.SelectionStart = 1;
                mySymbolEntryTextBox.SelectionLength = 0;
            }
        }
        
        void OnBestFitColumnsClicked(object sender, System.EventArgs e)
        {
            // Resizes once on request, unlike the auto-fit toggle, which stays in effect.
            myGrid.AutoSizeAllColumns();
        }

        void OnAutoFitColumnsCheckedChanged(object sender, EventArgs e)
        {
            // Only assigns when the grid and the check state differ, so the value already in place
            // is not reassigned.
            if ( myGrid.AutoFitColumns != myAutoFitColumns.Checked ) {
                myGrid.AutoFitColumns = myAutoFitColumns.Checked;
            }
        }

        void OnStripsUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // 0x0d is the Enter key's carriage return. It commits the symbol text box, not the
            // strip count, through the same undo path as OnSymbolEntryEnterPressed.
            if ( e.KeyChar == 0x0d ) {
                // same as Symbol TextBox
                String s = mySymbolEntryTextBox.Text;
                if ( s != myDataSource.Root )
                    UndoBuffer.Get.Execute( new SetRootAction( this, s ) );                
                myGrid.Select();
            }
        }

        private GridControl            myGrid;
        private ToolbarTextBoxProxy    mySymbolEntryTextBox;
        private ToolbarUpDownProxy     myStripsUpDown;
        private ToolbarButtonProxy     myBestFitColumns;
        private ToolbarButtonProxy     myAutoFitColumns;
        /// <summary>
        /// Proxies and data source are created in Init and cleared in Deinit, so they are null
        /// outside the form's working lifetime.
        /// </summary>
        private IToolbarItemProxy[]    myProxies;
        private StripCalcDataSource    myDataSource;
    }

    internal enum EFuturesDownloaderState
    {
        EFDSNotInitialized,
        EFDSSearching,
        EFDSChecking,
        EFDSOK,
        EFDSError
    }

    internal delegate void StructureChangedDelegate() ;
    /// <summary>
    /// Receivers are given the row and column index of the changed cell.
    /// </summary>
    internal delegate void CellChangedDelegate( int rowIndex, int colIndex );

    internal delegate void StripCalculatorDelegate();
    internal enum EStripCalcStatus
    {
        Error,
        Downloading,
        Warning,
        Ok
    }

    /// <summary>
    /// Public, unlike the other enums and delegates declared alongside it.
    /// </summary>
    public enum ECellType
    {
        NotSet,
        Alternate,
        Default,
        Title,
        Header
    }
  
}
