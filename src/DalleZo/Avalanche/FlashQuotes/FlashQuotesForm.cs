/*
 * Shows a quote grid for one chosen instrument. An InstrumentInfoDownloader supplies the data, and
 * a FlashQuotesDataSource builds it into a GridControl. While a downloader is still running the
 * form is in busy state and shows only a message label. When the downloader's result is available,
 * the data source is constructed and the form switches to active state: it shows the grid and the
 * hint label and hooks the toolbar to the data source. Picking a new instrument goes through
 * ChangeRootAction, which snapshots the form before and after the change for undo and redo. The
 * form can also be written to and restored from a stream, and it forwards printing to the data
 * source. GenericUndoAction keeps compressed text deltas for any IUndoTarget.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;


using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.SymbolChoice;
using LorleZo;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;



namespace DalleZo.Avalanche.FlashQuotes
{
    ///
    /// <summary>
    /// This class is the form that contains the FlashQuotes plugin.
    /// </summary>
    /// <font size="7"><b><font color="#ff0000">Important:</font></b>  This object supports
    /// binary serializtion to be used by Undo and TestFramework which may change after this writing. 
    /// Any changes made to this class may affect the corresponding serialization support. <p>
    /// If a new variable is added to this class which contains a reference to an object need to 
    /// support serialization then 2 items must be done.<p>
    /// 1)  Mark the variable as <b>SerializeReferenceOnly</b> using the SeriablizeReferenceOnlyAttribute.
    /// Marking a variable as <b>SeriablizeReferenceOnly</b> tells the Undo/Redo Runtime to treat
    /// <b>myVariable</b> as only a reference and don't serialize its contents.  </p>
    /// 2)  All objects subject to serialization through this variable <b>myVariable</b>
    /// must be accounted for and found through <b>GetDomSubObjects</b> function.</p>
    /// </font>
    ///
    public class FlashQuotesForm : AvalancheFormBase, DomObjectContainer, IPrintable
    {
        //+------------------------------------------------------------------+
        //|                     External definitions                         |
        //+------------------------------------------------------------------+
        #region External_definitions
        
        public FlashQuotesForm(Kit kit, InstrumentInfoDownloader infoDownloader)
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
            // The child controls must exist before initExt or setActiveState run, because both
            // touch myGrid and the labels.
            createControls();

            myKit = kit;
            Caption = infoDownloader.Description;
            
            // initExt builds the grid now if the downloader has already finished. Otherwise it
            // keeps the downloader pending and the form stays in busy state until it finishes.
            initExt(infoDownloader);
        }
        
        /// <summary>
        /// Restores a form written by Serialize. The reads must follow the same order as the
        /// writes: caption, the constructed flag, then exactly one payload.
        /// </summary>
        public FlashQuotesForm(Kit kit, IFormatter formatter, Stream stream)
        {
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

            myKit = kit;
            createControls();

            HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);

            // Caption
            Caption = (string)adapter.Deserialize();
            
            // This is the flag Serialize writes as "DataSourceConstructed". It decides whether the
            // next payload is data source state or downloader state.
            bool constructed = (bool)adapter.Deserialize();
            if (constructed)
            {
                // A data source that was already built restores itself from the adapter's stream,
                // so no downloader is created and the grid is shown at once.
                myDataSource.Construct(myKit, myGrid, adapter.Formatter, adapter.ReadStream);
                // The grid is already filled, so the form goes straight to active state and skips
                // creating a downloader.
                setActiveState();
                return;
            }
            
            // The stream holds a downloader's state instead. The downloader is rebuilt from it and
            // then completed or resumed through initExt, the same as a freshly constructed form.
            InstrumentInfoDownloader infoDownloader = new InstrumentInfoDownloader(kit, adapter.Formatter, adapter.ReadStream);
            initExt(infoDownloader);
        }
        
        /// <summary>
        /// Writes the caption, then whether the data source is constructed, then either the data
        /// source or the pending downloader. The stream-reading constructor reads them back in this
        /// order.
        /// </summary>
        public void Serialize(IFormatter formatter, Stream stream)
        {
            HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);

            // Caption
            adapter.Serialize(Caption, "Caption");

            adapter.Serialize(myDataSource.IsConstructed, "DataSourceConstructed");
            
            if (myDataSource.IsConstructed)
            {
                myDataSource.Serialize(adapter.Formatter, adapter.WriteStream);
            }
            else
            {
                myPendingInfoDownloader.Serialize(adapter.Formatter, adapter.WriteStream);
            }
            
            adapter.Flush();
        }
        
        #endregion External_definitions



        //+------------------------------------------------------------------+
        //|                     Local definitions                            |
        //+------------------------------------------------------------------+
        #region Local_definitions
        
        private void initExt(InstrumentInfoDownloader infoDownloader)
        {
            // An unfinished downloader becomes the pending one. Its StateChanged events later
            // construct the grid through procPendingDownloaderStateChanged.
            if (!infoDownloader.IsCompleted)
            {
                setPendingDownloader(infoDownloader);
                return;
            }
            
            // Construct runs between SuspendGridStructure and ResumeGridStructure. Columns are
            // best-fitted only after the structure is resumed, so the fit sees the final columns.
            myGrid.SuspendGridStructure();
            myDataSource.Construct(myKit, myGrid, infoDownloader.Result);
            myGrid.ResumeGridStructure();
            myDataSource.BestFitColumns();
            setActiveState();
        }
        
        /// <summary>
        /// Unlike initExt, this first tears down what the form currently shows. It switches to busy
        /// state, cancels and disposes any pending downloader, and clears the data source. After
        /// that it builds from the new downloader or waits on it.
        /// </summary>
        private void reinitExt(InstrumentInfoDownloader infoDownloader, string actionName)
        {
            Caption = infoDownloader.Description;
            // Going busy first deactivates the toolbar and unhooks ColumnsChanged while the data
            // source is still populated, before Clear runs.
            setBusyState();
            
            clearPendingDownloader(true);
            myDataSource.Clear();
            
            if (!infoDownloader.IsCompleted)
            {
                setPendingDownloader( infoDownloader );
                return;
            }
            
            myGrid.SuspendGridStructure();
            myDataSource.Construct(myKit, myGrid, infoDownloader.Result);
            myGrid.ResumeGridStructure();
            myDataSource.BestFitColumns();
            setActiveState();
        }
        
        /// <summary>
        /// Called from Dispose. myGrid is null-checked because it may not exist yet. The data
        /// source is cleared only if it was constructed, and the grid structure stays suspended
        /// while the clearing happens.
        /// </summary>
        private void deinitExt()
        {
            setBusyState();
            if (myGrid != null)
                myGrid.SuspendGridStructure();
            clearPendingDownloader(true);

            if (myDataSource.IsConstructed)
                myDataSource.Clear();

            if (myGrid != null)
                myGrid.ResumeGridStructure();
        }
        
        /// <summary>
        /// Cancels and disposes any earlier downloader so only one StateChanged subscription
        /// exists. It then processes the new downloader's current state at once, so one that is
        /// already searching, failed or done is handled without waiting for an event.
        /// </summary>
        private void setPendingDownloader(InstrumentInfoDownloader infoDownloader)
        {
            setBusyState();
            clearPendingDownloader(true);
            
            myPendingInfoDownloader = infoDownloader;
            myPendingInfoDownloader.StateChanged += 
                    new InstrumentInfoDownloader.StateChangedHandler(PendingDownloader_StateChanged);

            procPendingDownloaderStateChanged();
        }
        
        /// <summary>
        /// Cancel is called even on a finished downloader. disposeIt is false only when the
        /// downloader completed and its Result was handed to the data source.
        /// </summary>
        private void clearPendingDownloader(bool disposeIt)
        {
            if (myPendingInfoDownloader != null)
            {
                myPendingInfoDownloader.StateChanged -= 
                        new InstrumentInfoDownloader.StateChangedHandler(PendingDownloader_StateChanged);
                myPendingInfoDownloader.Cancel();
                if (disposeIt)
                    myPendingInfoDownloader.Dispose();
                myPendingInfoDownloader = null;
            }
        }
        
        /// <summary>
        /// States are checked in this order: completed, searching, error, otherwise idle. Only
        /// completion leaves busy state. For the other states the label text is set directly,
        /// because setBusyState() with no message does not change the text.
        /// </summary>
        private void procPendingDownloaderStateChanged()
        {
            if (myPendingInfoDownloader.IsCompleted)
            {
                // The first result constructs the data source. A later result goes to Reinit on
                // the existing data source.
                if (!myDataSource.IsConstructed)
                {
                    myDataSource.Construct(myKit, myGrid, myPendingInfoDownloader.Result);
                }
                else
                {
                    myDataSource.Reinit(myPendingInfoDownloader.Result, null);
                }
                // The downloader is not disposed here, right after its Result was passed on. It is
                // only unsubscribed, cancelled and dropped.
                clearPendingDownloader(false);
                setActiveState();
                return;
            }
            
            if (myPendingInfoDownloader.IsSearching)
            {
                myMessageLabel.Text = "Searching";
                setBusyState();
                return;
            }
            
            if (myPendingInfoDownloader.IsError)
            {
                myMessageLabel.Text = "Error";
                setBusyState();
                return;
            }
            
            myMessageLabel.Text = "Idle";
            setBusyState();
        }
        
        private void PendingDownloader_StateChanged(InstrumentInfoDownloader source)
        {
            procPendingDownloaderStateChanged();
        }
        
        #endregion Local_definitions

        //+------------------------------------------------------------------+
        //|                        Toolbar events                            |
        //+------------------------------------------------------------------+
        #region Toolbar_support
        
        private void activateToolbar()
        {
            // The flag makes activation idempotent. The toolbar is attached and ColumnsChanged is
            // hooked once per activation, with the data source's undo suspended for the hookup.
            if (!myIsToolbarActive)
            {
                myIsToolbarActive = true;
                myDataSource.SuspendUndo();
                FlashQuotesToolbar.OnDataSourceActivate(myDataSource);
                myDataSource.ColumnsChanged += new EventHandler(this.OnColumnsChanged);
                myDataSource.ResumeUndo();
                FlashQuotesToolbar.Enabled = true;
            }
        }
        
        /// <summary>
        /// Reverses activateToolbar. The toolbar is disabled first, then detached with undo
        /// suspended.
        /// </summary>
        private void deactivateToolbar()
        {
            if (myIsToolbarActive)
            {
                myIsToolbarActive = false;
                FlashQuotesToolbar.Enabled = false;
                myDataSource.SuspendUndo();
                myDataSource.ColumnsChanged -= new EventHandler(this.OnColumnsChanged);
                FlashQuotesToolbar.OnDataSourceDeactivate(myDataSource);
                myDataSource.ResumeUndo();
            }
        }
        
        private void OnColumnsChanged(object source, EventArgs e)
        {
        }
        
        
        #endregion Toolbar_support



        //+------------------------------------------------------------------+
        //|                      Instrument changes                          |
        //+------------------------------------------------------------------+
        #region Instrument_changes
        
        internal void Reinit()
        {
            // Opens the instrument chooser with no preset text. A null result leaves the form
            // unchanged.
            InstrumentInfoDownloader infoDownloader = 
                    InstrumentInfoDownloader.ChooseAndGet(myKit, "", this);
            Reinit(infoDownloader);
        }
        
        /// <summary>
        /// ChangeRootAction's constructor already performs the switch and takes the before and
        /// after snapshots. Execute then hands the finished action to the undo buffer.
        /// </summary>
        internal void Reinit(InstrumentInfoDownloader infoDownloader)
        {
            if (infoDownloader != null) 
            {
                // I.e., I did get something (vs. cancel or escape)
                UndoBuffer.Get.Execute( new ChangeRootAction(this, infoDownloader) );
            }
        }

        #endregion Instrument_changes



        //+------------------------------------------------------------------+
        //|                      Component Designer Support                  |
        //+------------------------------------------------------------------+
        #region Component_designer_support
        
        private Container components = null;
        
        /// <summary>
        /// Teardown runs only when disposing and sits inside a catch-all, so base.Dispose is always
        /// reached even if a step throws.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            if (disposing)
            {
                try
                {
                    // deinitExt runs before the data source is disposed and nulled, because it
                    // calls Clear on the data source.
                    deinitExt();
                    if (myDataSource != null)
                    {
                        myDataSource.Dispose();
                        myDataSource = null;
                    }
                    if (myToolbar != null)
                    {
                        myToolbar = null;
                    }
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                catch (Exception) {}
            }
            base.Dispose( disposing );
        }

        
        
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FlashQuotesForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.KeyPreview = true;
            this.Name = "FlashQuotesForm";
            this.Text = "FlashQuotesForm";
            this.ResumeLayout(false);

        }
        #endregion Component_designer_support

        
        /// <summary>
        /// Per the class note, objects reached through serialized references must be listed here.
        /// The data source is registered under the name "FlashQuotesDataSource".
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("FlashQuotesDataSource", myDataSource);
        }
        
        
        //+------------------------------------------------------------------+
        //|                       Form related code
        //+------------------------------------------------------------------+
        #region Form_related
        
        protected override void OnResize(EventArgs e)
        {
            // The top label and grid are resized to the new client size before the base handler
            // runs.
            alignControls();
            base.OnResize (e);
        }
        
        /// <summary>
        /// In active state, draws a line in the ControlDark color along the bottom of the visible
        /// top label. That line sits in the one-pixel gap left above the grid.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // +-----------------------------------------+
            // | Use Left/Right ...
            // TopLabel|-------------------ControlDark---|
            
            if (myIsActiveState)
            {
                using (Pen dark = new Pen(SystemColors.ControlDark))
                {
                    int left = myTopLabel.Left;
                    int right = myTopLabel.Right;
                    int y = myTopLabel.Bottom;

                    e.Graphics.DrawLine(dark, left, y, right, y);
                }
            }
            
            base.OnPaint(e);
        }
        
        public override IToolbarItemProxy[] GetToolbarItemProxies()
        {
            return myToolbar.Proxies;
        }

        private FlashQuotesToolbar FlashQuotesToolbar { get { return myToolbar; } }

        /// <summary>
        /// myInOnKeyDown makes a nested OnKeyDown call during handling a no-op. Left and Right
        /// switch column collections, Up and Down scroll, Esc closes the form, and any other key
        /// goes to the base class.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (myInOnKeyDown)
                return;
            
            myInOnKeyDown = true;
            if (e.KeyCode == Keys.Left)
            {
                e.Handled = true;
                myDataSource.ApplyPrevColumnCollection();
            }
            else if (e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                myDataSource.ApplyNextColumnCollection();
            }
            else if (e.KeyCode == Keys.Up)
            {
                e.Handled = true;
                myDataSource.ScrollUp();
            }
            else if (e.KeyCode == Keys.Down)
            {
                e.Handled = true;
                myDataSource.ScrollDown();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                Close();
            }
            else
            {
                base.OnKeyDown (e);
            }
            myInOnKeyDown = false;
        }

        /// <summary>
        /// Any non-control character opens the chooser preset with that character in upper case;
        /// for example, typing 'q' presets "Q". A chosen instrument goes through Reinit and so
        /// becomes undoable.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar))
            {
                e.Handled = true;

                InstrumentInfoDownloader infoDownloader = 
                        InstrumentInfoDownloader.ChooseAndGet(
                            myKit, e.KeyChar.ToString().ToUpper(), this);
                if (infoDownloader != null)
                    Reinit(infoDownloader);
            }
            else
            {
                base.OnKeyPress (e);
            }
        }
        #endregion Form_related


        //+------------------------------------------------------------------+
        //|                     Form state migration
        //+------------------------------------------------------------------+
        #region Form_state_migration
        
        
        private bool myIsToolbarActive = false;
        private bool myInOnKeyDown = false;
        
        #endregion Form_state_migration



        //+------------------------------------------------------------------+
        //|                     Control set-up
        //+------------------------------------------------------------------+
        #region Control_setup
      
        private Kit myKit;
        /// <summary>
        /// Non-null only while a download is in progress. GetSnapshot uses this to set
        /// IsDownloading, and Serialize writes this downloader when the data source is not
        /// constructed.
        /// </summary>
        private InstrumentInfoDownloader myPendingInfoDownloader;
        private GridControl myGrid;
        private DalleZoLabel myTopLabel;
        private DalleZoLabel myMessageLabel;
        
        /// <summary>
        /// True while the grid and top label are shown and the toolbar is active. False while the
        /// message label is shown instead.
        /// </summary>
        private bool myIsActiveState;
        
        private FlashQuotesToolbar myToolbar = new FlashQuotesToolbar();
        
        /// <summary>
        /// Created when the field is initialized, so it exists before either constructor calls
        /// Construct on it.
        /// </summary>
        private FlashQuotesDataSource myDataSource = new FlashQuotesDataSource();
        
        /// <summary>
        /// Set only by CreateSnapshot in active state. Every print callback checks it before
        /// touching the data source.
        /// </summary>
        private bool myPrintStarted = false;


        /// <summary>
        /// Creates a hidden hint label at the top, a hidden grid filling the area below it, and a
        /// visible message label docked to fill the form. A new form therefore starts out looking
        /// busy with "Searching".
        /// </summary>
        private void createControls()
        {
            SuspendLayout();
            
            myTopLabel = new DalleZoLabel();
            myTopLabel.Visible = false;
            myTopLabel.Parent = this;
            myTopLabel.Text = "Use Left/Right Arrows for additional column headings. Esc When Done";
            myTopLabel.TextAlign = ContentAlignment.MiddleCenter;
            myTopLabel.ForeColor = SystemColors.InfoText;
            myTopLabel.Location = new Point(0, 0);
            myTopLabel.Width = ClientSize.Width;
            myTopLabel.Height = myTopLabel.PreferredHeight;
            
            myGrid = new GridControl();
            myGrid.Visible = false;
            myGrid.Parent = this;
            // The grid starts one pixel below the label. For example, with a label height of 20
            // the grid's top is 21 and its height is ClientSize.Height minus 21.
            myGrid.Location = new Point(0, myTopLabel.Height + 1);
            myGrid.Size = new Size(ClientSize.Width, 
                    ClientSize.Height - myGrid.Top);
            myGrid.EnableRowDnd = false;

            myMessageLabel = new DalleZoLabel();
            myMessageLabel.Visible = true;
            myMessageLabel.Parent = this;
            myMessageLabel.Text = "Searching";
            myMessageLabel.ForeColor = SystemColors.InfoText;
            myMessageLabel.TextAlign = ContentAlignment.MiddleCenter;
            myMessageLabel.Dock = DockStyle.Fill;

            ResumeLayout(false);
        }

        private void alignControls()
        {
            SuspendLayout();
            
            // InitializeComponent sets ClientSize before createControls runs, so a resize can
            // arrive while these controls are still null.
            if ((myTopLabel != null) && (myGrid != null))
            {
                myTopLabel.Width = ClientSize.Width;
                myTopLabel.Height = myTopLabel.PreferredHeight;
                
                myGrid.Size = new Size(ClientSize.Width, 
                        ClientSize.Height - myGrid.Top);
            }

            ResumeLayout(false);
        }

        /// <summary>
        /// Does nothing if already active. Otherwise it swaps visibility, re-aligns, activates the
        /// toolbar and repaints at once. If the form held focus before the swap, focus moves to the
        /// grid.
        /// </summary>
        private void setActiveState()
        {
            if (myIsActiveState)
                return;
            
            // Focus is read before the visibility change, because hiding the message label can
            // move focus.
            bool havefocus = ContainsFocus; 
            
            myIsActiveState = true;
            myTopLabel.Visible = true;
            myGrid.Visible = true;
            myMessageLabel.Visible = false;
            alignControls();
            activateToolbar();
            Update();
            if (havefocus)
                myGrid.Focus();
        }
        
        private void setBusyState() 
            {setBusyState(null);}
        
        /// <summary>
        /// If the form is already busy, this only replaces the label text, and only for a non-null
        /// message that differs; the label is then repainted at once. When leaving active state it
        /// hides the grid and top label and deactivates the toolbar.
        /// </summary>
        private void setBusyState(string message)
        {
            if (!myIsActiveState)
            {
                if ((message != null) && (message != myMessageLabel.Text))
                {
                    myMessageLabel.Text = message;
                    myMessageLabel.Update();
                }
                return;
            }
            
            bool havefocus = ContainsFocus; 

            myIsActiveState = false;
            if (message != null)
                myMessageLabel.Text = message;
            myMessageLabel.Visible = true;
            myTopLabel.Visible = false;
            myGrid.Visible = false;
            deactivateToolbar();
            Update();
            if (havefocus)
                Focus();
        }


        #endregion Control_setup



        //+-------------------------------------------------------+
        //| Form state snapshot                                   |
        //+-------------------------------------------------------+
        #region Save_restore_snapshot
        
        [Serializable]
        private struct SFormSnapshot
        {
            public string Caption;
            /// <summary>
            /// Decides which of the two snapshot fields below is filled.
            /// </summary>
            public bool IsDownloading;
            
            public SRootOrSymbolSet InstrumentDownloaderSnapshot;

            public FlashQuotesDataSource.SSnapshot DataSourceSnapshot;
        }
        
        /// <summary>
        /// A pending downloader is recorded as its search, SearchedFor. Otherwise the constructed
        /// data source's own snapshot is taken.
        /// </summary>
        private SFormSnapshot GetSnapshot()
        {
            SFormSnapshot result = new SFormSnapshot();
            
            result.Caption = Caption;
            result.IsDownloading = (myPendingInfoDownloader != null);
            if (result.IsDownloading)
            {
                result.InstrumentDownloaderSnapshot = myPendingInfoDownloader.SearchedFor;
            }
            else
            {
                result.DataSourceSnapshot = myDataSource.GetSnapshot();
            }
            
            return result;
        }
        
        //+----------------------------------------------------+
        //| ApplySnapshot
        //|
        private void ApplySnapshot(SFormSnapshot snapshot)
        {
            // Everything is torn down first. The form is then rebuilt either by restarting a
            // download from the saved search through reinitExt, or by constructing the data source
            // directly from its saved snapshot.
            clearPendingDownloader(true);
            myDataSource.Clear();
            
            Caption = snapshot.Caption;
            
            bool downloading = snapshot.IsDownloading;
            if ( downloading )
            {
                InstrumentInfoDownloader infoDownloader = 
                        InstrumentInfoDownloader.Get( myKit, snapshot.InstrumentDownloaderSnapshot );
                reinitExt( infoDownloader, null );
                return;
            }
            
            myDataSource.Construct(myKit, myGrid, snapshot.DataSourceSnapshot);
            setActiveState();
        }
        
        /// <summary>
        /// The constructor performs the change. The first PerformUserAction does nothing, because
        /// the change is already applied. Later calls are redos and apply myNextState, while undo
        /// applies myPrevState. The form is kept only as a reference for serialization.
        /// </summary>
        [Serializable]
        private class ChangeRootAction : UserAction, UndoAction
        {
            private bool myFirstDo;
            private string myActionName;
            
            [SerializeReferenceOnly]
            private FlashQuotesForm myForm;
            
            private SFormSnapshot myPrevState;
            private SFormSnapshot myNextState;
            
            public ChangeRootAction(FlashQuotesForm f, InstrumentInfoDownloader infoDownloader)
            {
                myForm = f;
                // Built from the caption before the change; for example, caption "ABC" and
                // description "XYZ" give "Change ABC to XYZ".
                myActionName = "Change " + myForm.Caption + " to " + infoDownloader.Description;
                myPrevState = myForm.GetSnapshot();
                
                // The previous snapshot is taken before reinitExt and the next one after it. If
                // the download is still pending at that point, myNextState records the search
                // rather than grid data.
                myForm.reinitExt(infoDownloader, null);

                myNextState = myForm.GetSnapshot();
                myFirstDo = true;
            }

            public UndoAction PerformUserAction()
            {
                if ( myFirstDo )
                {
                    myFirstDo = false;
                }
                else
                {
                    myForm.setBusyState("Performing redo action");
                    myForm.ApplySnapshot(myNextState);
                }

                return this;
            }
            
            public string GetActionName() 
                {return myActionName;}

            public UserAction PerformUndoAction()
            {
                myForm.setBusyState("Performing undo action");
                myForm.ApplySnapshot(myPrevState);
                return this;
            }
        }
        
        public MenuItem[] GetAvalancheFormMenuItems()
            {return AvalancheFormMenuItems.Get(this);}
        
        
        #endregion Save_restore_snapshot


        #region IPrintable Members

        public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
        {
            return myDataSource.HasDataToPrint(wsPrintFlags);
        }

        /// <summary>
        /// A print snapshot is taken only in active state. Otherwise myPrintStarted stays false and
        /// BeginPrint cancels the job.
        /// </summary>
        public void CreateSnapshot(WSPrintFlags wsPrintFlags)
        {
            if (myIsActiveState)
            {
                myPrintStarted = true;
                myDataSource.CreateSnapshot(wsPrintFlags);
            }
        }

        public void DropSnapshot()
        {
            if (myPrintStarted)
            {
                myDataSource.DropSnapshot();
                myPrintStarted = false;
            }
        }

        public void BeginPrint(WSPrintEventArgs e)
        {
            if (myPrintStarted)
                myDataSource.BeginPrint(e);
            else
                e.Cancel = true;
        }

        public void PrintPage(WSPrintPageEventArgs e)
        {
            if (myPrintStarted)
                myDataSource.PrintPage(e);
        }

        public void EndPrint(WSPrintEventArgs e)
        {
            if (myPrintStarted)
                myDataSource.EndPrint(e);
        }
        
        #endregion
    }
    
    /// <summary>
    /// Stores the target's forward and reverse text deltas, compressed. The first execution
    /// computes them, later executions redo, and undo applies the other delta.
    /// </summary>
    [Serializable]
    [RecordAfterExecute]
    internal class GenericUndoAction : UserAction, UndoAction
    {   
        [SerializeReferenceOnly]
        private IUndoTarget myTarget;

        private string myActionName;
        
        private byte[] myUndoDelta;
        private byte[] myRedoDelta;
        
        private bool myFirstExecution;
        
        public GenericUndoAction(IUndoTarget target, string actionName)
        {
            myTarget = target;
            myActionName = actionName;
            myUndoDelta = null;
            myRedoDelta = null;
            myFirstExecution = true;
        }
        
        public string GetActionName()
        {
            return myActionName;
        }

        /// <summary>
        /// On the first run, if Do produced no undo delta, this returns null instead of the action.
        /// </summary>
        public UndoAction PerformUserAction()
        {
            if (myFirstExecution)
            {
                myFirstExecution = false;
                Do();
                if (myUndoDelta == null)
                    return null;
                
                return this;
            }
            
            Redo();
            return this;
        }

        public UserAction PerformUndoAction()
        {
            Undo();
            return this;
        }
        
        /// <summary>
        /// The delta from GetDeltaAndSaveSnapshot is stored as the undo direction. Its reversal is
        /// stored as the redo direction, and it is computed only when the compressed undo delta is
        /// non-null.
        /// </summary>
        private void Do()
        {
            string delta = myTarget.GetDeltaAndSaveSnapshot();
            myUndoDelta = Compression.CompressString(delta);
            if (myUndoDelta != null)
            {
                string redo = myTarget.GetReversedDelta(delta);
                myRedoDelta = Compression.CompressString( redo );
            }
        }


        /// <summary>
        /// Redo applies the decompressed redo delta with true, and Undo applies the undo delta with
        /// false. When a delta is null, either call does nothing.
        /// </summary>
        private void Redo()
        {
            if (myRedoDelta != null)
            {
                string redo = Compression.DecompressString(myRedoDelta);
                myTarget.ApplyDeltaAndSaveSnapshot(redo, true);
            }            
        }

        private void Undo()
        {
            if (myUndoDelta != null)
            {
                string undo = Compression.DecompressString(myUndoDelta);
                myTarget.ApplyDeltaAndSaveSnapshot(undo, false);
            }
        }

        public static void Execute(IUndoTarget target, string actionName)
        {
            UndoBuffer.Get.Execute( new GenericUndoAction(target, actionName) );
        }        
    }
}
