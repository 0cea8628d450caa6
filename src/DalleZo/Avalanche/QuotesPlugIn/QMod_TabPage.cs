/*
 * Hosts one QControlSet that fills a tab page, forwards queries and keystrokes to it, and
 * re-raises its ActiveDataSourceChanged with the page as sender. Persistence goes through
 * HierarchicalAdapter: Serialize writes a "TabPage" block with the title and then the control
 * set's data, and the stream constructor reads the same items in the same order.
 * SQuotesPropertyDialogData is a flat copy of ThemeRecord settings for a dialog. Import fills it
 * from a theme, and Export writes it back, spreading single values over several theme slots.
 * CheckColors tests colors that are drawn over each other and leaves a message in WarningText at
 * the first clash.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

#region --- Namespace DalleZo.Avalanche.QuotesPlugIn ---
namespace DalleZo.Avalanche.QuotesPlugIn
{    
    #region --- Class QTabPage ------------------------------------------------

    /// <summary>
    /// The page is both a DOM object and a container, so its control set appears as a named child
    /// in the DOM tree.
    /// </summary>
    public class QTabPage  : Crownwood.Magic.Controls.TabPage, DomObjectContainer, DomObject
    {

        // === Public: ===

        public QTabPage( Kit kit, AddTabOptionsMenuItems toiDelegate,
            ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate, string pageText )
        {
            Title = pageText;
            TabStop = false;
            // The control set gets the same kit and menu/link delegates; docking it with Fill
            // after parenting makes it cover the whole page.
            myControlSet = new QControlSet( kit, toiDelegate,
                viewSymDelegate, sendSymbolLinkDelegate );
            myControlSet.Parent = this;
            myControlSet.Dock = DockStyle.Fill;
            // The page subscribes so it can relay the change to its own listeners; Dispose removes
            // this handler again.
            myControlSet.ActiveDataSourceChanged
                += new QControlSetEventHandler( myControlSet_ActiveDataSourceChanged );
        }

        public QTabPage( Kit kit, AddTabOptionsMenuItems toiDelegate,
            ViewSymbolMenuItems viewSymDelegate, SendSymbolLinkDelegateType sendSymbolLinkDelegate,
            System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream )
        {
            // The read order must match Serialize: begin the read, open the block, read the title,
            // let the control set read its part, then close the block.
            HierarchicalAdapter adp = new HierarchicalAdapter( formatter, stream );
            adp.BeginRead();

            adp.Formatter.BeginReadBlock();
            // Relies on the first item in the block being the title string that Serialize writes
            // under "Title".
            string str = (string) adp.Formatter.Deserialize();
            Title = str;
            TabStop = false;
            // The control set reads its own data from the same formatter and stream before the
            // page's block is closed.
            myControlSet = new QControlSet( kit, toiDelegate,
                viewSymDelegate, sendSymbolLinkDelegate, formatter, stream );
            myControlSet.Parent = this;
            myControlSet.Dock = DockStyle.Fill;
            myControlSet.ActiveDataSourceChanged
                += new QControlSetEventHandler( myControlSet_ActiveDataSourceChanged );
            
            adp.Formatter.EndReadBlock();
            adp.EndRead();
        }

        public void Serialize( System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream )
        {
            // The nested write lets the control set put its data inside this page's "TabPage"
            // block, right after the title.
            HierarchicalAdapter adp = new HierarchicalAdapter( formatter, stream );
            adp.BeginWrite();
            adp.Formatter.BeginWriteBlock("TabPage");
            adp.Formatter.Serialize(Title, "Title");
            myControlSet.Serialize( adp.Formatter, adp.WriteStream );
            adp.Formatter.EndWriteBlock();

            adp.EndWrite();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
                GC.SuppressFinalize( this );

            // Teardown of children only happens on explicit disposal, not from a finalizer.
            if ( disposing )
            {
                // Open in-place editors are closed as canceled before the set goes away, so no
                // pending edit is committed during teardown.
                CloseInPlaceEditor( true );
                if ( myControlSet != null )
                {
                    // Unhooking first stops the disposed set from calling back into this page;
                    // nulling the field makes a later CloseInPlaceEditor or Dispose skip the set.
                    myControlSet.ActiveDataSourceChanged
                        -= new QControlSetEventHandler( myControlSet_ActiveDataSourceChanged );
                    myControlSet.Dispose();
                    myControlSet = null;
                }
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Passes isCanceled unchanged to every QControl in the set; does nothing once the page has
        /// been disposed.
        /// </summary>
        public void CloseInPlaceEditor( bool isCanceled )
        {
            if( myControlSet != null )
            {
                foreach( QControl qControl in myControlSet.AllQControls )
                {
                    qControl.CloseInPlaceEditor( isCanceled );
                }
            }
        }

        void DomObjectContainer.GetDomSubObjects( DomObjectCollection collection )
        {
            // The control set is the only child reported, under the name "QControlSet".
            collection.Add( "QControlSet", myControlSet );
        }

        public void PreviewKey( KeyEventArgs e )
        {
            // Assumes the page is not disposed, because the field is null after Dispose; the same
            // holds for the forwarding properties below, except ActiveDataSource.
            this.myControlSet.PreviewKey( e );
        }

        // --- Properties: ---

        public QControl ActiveQControl
        {
            get
            {
                return myControlSet.ActiveQControl;
            }
        }
        
        public QControl[] AllQControls
        {
            get
            {
                return myControlSet.AllQControls;
            }
        }
        
        public QDataSource ActiveDataSource
        {
            get
            {
                // After Dispose this returns null instead of reading the cleared field.
                return ( myControlSet == null ) ? null :
                    myControlSet.ActiveDataSource;
            }
        }

        public QDataSource[] AllDataSources
        {
            get
            {
                return myControlSet.AllDataSources;
            }
        }

        public QControlSet QControlSet
        {
            get
            {
                return myControlSet;
            }
        }

        // --- Events: ---

        public event QTabPageEventHandler ActiveDataSourceChanged;

        // --- Private: ---

        private void myControlSet_ActiveDataSourceChanged( QControlSet source )
        {
            // Listeners receive the tab page rather than the control set; with no subscribers
            // nothing happens.
            if ( ActiveDataSourceChanged != null )
                ActiveDataSourceChanged( this );
        }

        // --- Protected: ---

        protected override void OnGotFocus(EventArgs e)
        {
            // Focus given to the page is handed on to the control set before the base handler
            // raises GotFocus.
            myControlSet.Select();
            base.OnGotFocus (e);
        }

        // ---

        private QControlSet myControlSet;
    }

    #endregion

    #region --- Structure SQuotesPropertyDialogData ----------------------
    
    /// <summary>
    /// Public fields let a property dialog edit theme values directly between Import and Export.
    /// </summary>
    public struct SQuotesPropertyDialogData
    {
        public string Name;
        public Color CellBgColor1;
        public Color CellBgColor2;
        public int CellBgColorAltCnt;
        public Color TitleBgColor;
        public Color SelectionBgColor;
        public Font CellFont;
        public Color CellTextColor;
        public Color LessCurrentBidAskTextColor;
        public Font TitleFont;
        public Color TitleTextColor;
        public string DirectionPaintCellName;
        public string DirectionFlashCellName;
        public string DirectionNewHLCellName;
        public Color DirectionUpColor;
        public Color DirectionDownColor;
        public Color DirectionZeroColor;
        public Color DirectionHighColor;
        public Color DirectionLowColor;
        public bool  HGridLines;
        public bool  VGridLines;
        public Color GridLinesColor;
        public int GridLinesWidth;
        public int SplitterWidth;
        public Color SplitterColor;

        /// <summary>
        /// Set only by CheckColors: empty after a passing check, otherwise the message for the
        /// first clashing pair.
        /// </summary>
        private string myWarningText;

        // ---

        public void Import( ThemeRecord themeRecord )
        {
            Name = themeRecord.Name;
            CellBgColor1 = themeRecord.ColorPairs.Normal.Default.Bg;
            CellBgColor2 = themeRecord.ColorPairs.Normal.Alternate.Bg;
            CellBgColorAltCnt =themeRecord.AltCount;
            TitleBgColor = themeRecord.ColorPairs.Normal.Title.Bg;
            SelectionBgColor = themeRecord.ColorPairs.Selected.Default.Bg;
            CellFont = themeRecord.Fonts.Default.GdiPlusFont;
            CellTextColor = themeRecord.ColorPairs.Normal.Default.Fg;
            TitleFont = themeRecord.Fonts.Title.GdiPlusFont;
            TitleTextColor = themeRecord.ColorPairs.Normal.Title.Fg;
            DirectionPaintCellName = themeRecord.Direction.PaintCellName;
            DirectionFlashCellName = themeRecord.Direction.FlashCellName;
            DirectionNewHLCellName = themeRecord.Direction.NewHLCellName;
            DirectionUpColor = themeRecord.Direction.ChangeUp;
            DirectionDownColor = themeRecord.Direction.ChangeDown;
            DirectionZeroColor = themeRecord.Direction.ChangeZero;
            DirectionHighColor = themeRecord.Direction.ChangeHigh;
            DirectionLowColor = themeRecord.Direction.ChangeLow;
            // A grid direction counts as shown when its width is above zero; only the horizontal
            // color and width are read, so both directions share them.
            HGridLines = (themeRecord.GridLines.Horizontal.Width > 0);
            VGridLines = (themeRecord.GridLines.Vertical.Width > 0);
            GridLinesColor = themeRecord.GridLines.Horizontal.Color;
            // The width is kept at least 1, so turning lines on in the dialog gives a usable
            // width: a horizontal width of 0 yields HGridLines false and GridLinesWidth 1, while a
            // width of 3 stays 3.
            GridLinesWidth = Math.Max(themeRecord.GridLines.Horizontal.Width,1);
            LessCurrentBidAskTextColor = themeRecord.LessCurrentBidAskColor;
            
            SplitterWidth = themeRecord.SplitterWidth;
            SplitterColor = themeRecord.SplitterColor;
        }

        // ---

        public void Export( ref ThemeRecord themeRecord )
        {
            // Writes into the caller's record through ref; some single dialog values are spread
            // across several slots.
            themeRecord.Name = Name;
            themeRecord.ColorPairs.Normal.Default.Bg = CellBgColor1;
            themeRecord.ColorPairs.Normal.Alternate.Bg = CellBgColor2;
            themeRecord.ColorPairs.Normal.Title.Bg = TitleBgColor;
            // One selection color fills all three selected backgrounds, and selected text is
            // always set to white.
            themeRecord.ColorPairs.Selected.Default.Bg = themeRecord.ColorPairs.Selected.Alternate.Bg =
                themeRecord.ColorPairs.Selected.Title.Bg = SelectionBgColor;
            themeRecord.ColorPairs.Selected.Default.Fg = themeRecord.ColorPairs.Selected.Alternate.Fg =
                themeRecord.ColorPairs.Selected.Title.Fg = Color.White;
            themeRecord.AltCount = CellBgColorAltCnt;
            // The cell font serves both default and alternate rows, just as the cell text color
            // serves both their foregrounds.
            themeRecord.Fonts.Default.SetFont( CellFont );
            themeRecord.Fonts.Alternate.SetFont( CellFont );

            themeRecord.ColorPairs.Normal.Default.Fg = themeRecord.ColorPairs.Normal.Alternate.Fg = CellTextColor;

            themeRecord.Fonts.Title.SetFont( TitleFont );
            themeRecord.ColorPairs.Normal.Title.Fg = TitleTextColor;
            themeRecord.Direction.PaintCellName = DirectionPaintCellName;
            themeRecord.Direction.FlashCellName = DirectionFlashCellName;
            themeRecord.Direction.NewHLCellName = DirectionNewHLCellName;
            themeRecord.Direction.ChangeUp = DirectionUpColor;
            themeRecord.Direction.ChangeDown = DirectionDownColor;
            // Undefined changes get the same color as zero change.
            themeRecord.Direction.ChangeUndefined=themeRecord.Direction.ChangeZero = DirectionZeroColor;
            themeRecord.Direction.ChangeHigh = DirectionHighColor;
            themeRecord.Direction.ChangeLow = DirectionLowColor;
            // A width of 0 turns a direction off: HGridLines true, VGridLines false and
            // GridLinesWidth 2 give horizontal 2 and vertical 0, both in GridLinesColor.
            themeRecord.GridLines.Horizontal.Width = HGridLines ? GridLinesWidth : 0;
            themeRecord.GridLines.Vertical.Width = VGridLines ? GridLinesWidth : 0;
            themeRecord.GridLines.Horizontal.Color = GridLinesColor;
            themeRecord.GridLines.Vertical.Color = GridLinesColor;
            themeRecord.LessCurrentBidAskColor=LessCurrentBidAskTextColor;
            themeRecord.SplitterWidth = SplitterWidth;
            themeRecord.SplitterColor = SplitterColor;
        }


        public string WarningText
        {
            get { return myWarningText; }
        }

        // === Private: ===

        private bool CheckColorPair( Color c1, string c1Name, Color c2, string c2Name )
        {
            // The colors are compared with ==, which for System.Drawing.Color also compares name
            // and known-color state, not only the ARGB value.
            if ( c1 == c2 )
            {
                myWarningText = "Colors " + c1Name + " and " + c2Name + " are the same.";
                return false;
            }
            return true;
        }
        // ---

        public bool CheckColors()
        {
            // Cleared first so a passing check leaves WarningText empty; each failing step returns
            // at once, so only the first clash is reported.
            myWarningText = "";

            if ( !CheckColorPair( TitleBgColor, "title background",
                TitleTextColor, "title text") )
                return false;
            if ( !CheckColorPair( CellBgColor1, "cell bg",
                CellTextColor, "cell fg") )
                return false;
            
            // The alternate background only matters when alternation is on, that is, when the
            // count is above zero.
            if ( CellBgColorAltCnt > 0
                && !CheckColorPair( CellBgColor2, "alternate cell bg",
                CellTextColor, "cell fg") )
                return false;
            
            // The "(none)" name means direction colors are not painted, so the up, down and zero
            // colors are not checked against the backgrounds.
            if ( DirectionPaintCellName != "(none)" )
            {
                if ( !CheckColorPair( CellBgColor1, "cell bg",
                    DirectionUpColor, "direction up") )
                    return false;
                if ( !CheckColorPair( CellBgColor1, "cell bg",
                    DirectionDownColor, "direction down") )
                    return false;
                if ( !CheckColorPair( CellBgColor1, "cell bg",
                    DirectionZeroColor, "direction zero") )
                    return false;
                if ( CellBgColorAltCnt > 0
                    && !CheckColorPair( CellBgColor2, "alternate cell bg",
                    DirectionUpColor, "direction up") )
                    return false;
                if ( CellBgColorAltCnt > 0
                    && !CheckColorPair( CellBgColor2, "alternate cell bg",
                    DirectionDownColor, "direction down") )
                    return false;
                if ( CellBgColorAltCnt > 0
                    && !CheckColorPair( CellBgColor2, "alternate cell bg",
                    DirectionZeroColor, "direction zero") )
                    return false;
            }

            // Likewise, the high and low colors are checked only when a new-high/low cell is
            // named.
            if ( DirectionNewHLCellName != "(none)" )
            {
                if ( !CheckColorPair( CellBgColor1, "cell bg",
                    DirectionHighColor, "direction high") )
                    return false;
                if ( !CheckColorPair( CellBgColor1, "cell bg",
                    DirectionLowColor, "direction low") )
                    return false;
                
                if ( CellBgColorAltCnt > 0
                    && !CheckColorPair( CellBgColor2, "alternate cell bg",
                    DirectionHighColor, "direction high") )
                    return false;
                if ( CellBgColorAltCnt > 0
                    && !CheckColorPair( CellBgColor2, "alternate cell bg",
                    DirectionLowColor, "direction low") )
                    return false;
            }
            return true;
        }


    }   

    #endregion
}

#endregion
