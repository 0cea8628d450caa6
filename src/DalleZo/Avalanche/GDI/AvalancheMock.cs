using System;
using System.IO;

namespace DalleZo.Avalanche.GDI
{
    /// <summary>
    /// Values match the Win32 BS_ brush style constants, so they can go straight into
    /// LOGBRUSH.lbStyle once cast to uint.
    /// </summary>
    public enum BrushStyles : uint
    {
        BS_SOLID = 0,
        BS_NULL = 1,
        /// <summary>
        /// BS_HOLLOW shares the value 1 with BS_NULL. Enum.ToString and Enum.Parse cannot tell the
        /// two apart, and a switch cannot have a case for both.
        /// </summary>
        BS_HOLLOW = 1,
        BS_HATCHED = 2,
        BS_PATTERN = 3,
        BS_INDEXED = 4,
        BS_DIBPATTERN = 5,
        BS_DIBPATTERNPT = 6,
        BS_PATTERN8X8 = 7,
        BS_DIBPATTERN8X8 = 8,
        BS_MONOPATTERN = 9
    }

    /// <summary>
    /// Values match the Win32 background mix modes, where 1 is transparent and 2 is opaque. Zero is
    /// not a valid mode, so a default-initialised field of this type holds no named member.
    /// </summary>
    public enum HDCBkMode
    {
        TRANSPARENT = 1,
        OPAQUE = 2
    }

    /// <summary>
    /// Values match the Win32 HS_ hatch constants. They belong in LOGBRUSH.lbHatch only when
    /// lbStyle is BS_HATCHED.
    /// </summary>
    public enum HatchStyles : uint
    {
        HS_HORIZONTAL = 0,
        HS_VERTICAL = 1,
        HS_FDIAGONAL = 2,
        HS_BDIAGONAL = 3,
        HS_CROSS = 4,
        HS_DIAGCROSS = 5
    }

    /// <summary>
    /// Mirrors the Win32 LOGBRUSH layout. Every field is a uint, so enum values must be cast before
    /// they are stored, and the field order must stay as it is for marshalling.
    /// </summary>
    public struct LOGBRUSH
    {
        public uint lbStyle;
        /// <summary>
        /// lbColor is a packed colour value, not a System.Drawing.Color, so it must be converted
        /// before assignment.
        /// </summary>
        public uint lbColor;
        public uint lbHatch;
    }

    public struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Uses edge coordinates, not a width and height. Width is right - left, so {10, 0, 30, 5} is
    /// 20 wide and 5 high.
    /// </summary>
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public struct SIZE
    {
        public int cx;
        public int cy;
    }

    /// <summary>
    /// Follows the Win32 TRACKMOUSEEVENT layout. cbSize has to hold the marshalled size of this
    /// struct before the struct is passed on.
    /// </summary>
    public struct TRACKMOUSEEVENTS
    {
        public uint cbSize;
        public uint dwFlags;
        /// <summary>
        /// IntPtr keeps the window handle at pointer width, so the struct is laid out correctly in
        /// both 32-bit and 64-bit processes.
        /// </summary>
        public IntPtr hWnd;
        public uint dwHoverTime;
    }
}

namespace DalleZo.Avalanche.Grid
{
    /// <summary>
    /// NotSet comes first, so it is the default value of an uninitialised field. It is kept
    /// separate from Empty, which is a real choice of style.
    /// </summary>
    public enum ERowDrawStyle
    {
        NotSet,
        Empty,
        RowAtOnce,
        AllCells,
        VisibleCells,
        // Names the option source rows use
        Normal = VisibleCells,
        Custom = VisibleCells,
        FullspanEmpty = Empty,
        FullRow = AllCells,
        Doublewide = AllCells,
        mdsMeasureAndDraw = RowAtOnce,
        mdsMeasureOnly = VisibleCells,
        // Names the quotes board rows use: titles and chains draw the whole row, instruments,
        // expressions and empty rows draw cell by cell; SameHeight adds nothing to a style
        Default = VisibleCells,
        CELLS = VisibleCells,
        StrictByCells = VisibleCells,
        SameHeight = NotSet,
        ROW_MERGED = RowAtOnce,
        RowDraw = RowAtOnce
    }

    public enum ESortDirectionArrow
    {
        None,
        Up,
        Down,
        sdNone = None,
        sdUp = Up,
        sdDown = Down
    }

    public interface IGridCellDnDSource
    {
        System.Windows.Forms.DataObject GetDataTransferObject(GridControl src, SPositionInfo positionInfo);
    }

    public interface IGridCellSource
    {
        System.Drawing.Size MeasureCell(SCellDrawInfo cdInfo);
        void DrawCell(SCellDrawInfo cdInfo);
    }

    public interface IGridContextMenuSource
    {
        System.Windows.Forms.ContextMenu GetContextMenu(SPositionInfo posInfo);
    }

    public interface IGridFontSizeFitter
    {
        float FitToCellWidthFontRatio(SCellDrawInfo cdInfo, int width);
        int QuickRowHeight(DalleZo.Avalanche.UniversalGDI.UniGraphics g, float fontResizeRatio, object extRowId);
    }

    public interface IGridInPlaceEditSource
    {
        DalleZo.Avalanche.Grid.Utilities.IInPlaceEditor GetInPlaceEditor(SPositionInfo posInfo, string keyPressed);
        void InPlaceEditFinished(SPositionInfo posInfo, DalleZo.Avalanche.Grid.Utilities.IInPlaceEditor ipe, bool isCanceled);
    }

    /// <summary>
    /// A mixed source has both row-level and cell-level drawing. GetRowDrawStyle decides for each
    /// row which of the two is used.
    /// </summary>
    public interface IGridMixedSource : IGridRowSource, IGridCellSource
    {
        ERowDrawStyle GetRowDrawStyle(object extRowId);
    }

    public interface IGridRowHeaderCellSource
    {
        System.Drawing.Size RowHeaderCellSize { get; }
        void DrawRowHeaderCell(DalleZo.Avalanche.UniversalGDI.UniGraphics g, System.Drawing.Rectangle drawRect, int rowIndex);
    }

    public interface IGridRowSource
    {
        System.Drawing.Size MeasureRow(SRowDrawInfo rdInfo);
        void DrawRow(SRowDrawInfo rdInfo);
    }

    public interface IGridSystemDnDHandler
    {
        bool OnSystemDragEnter(System.Windows.Forms.DragEventArgs args);
        bool OnSystemDragOver(System.Windows.Forms.DragEventArgs args);
        void OnSystemDragStart(EventArgs e);
        void OnSystemDragDrop(System.Windows.Forms.DragEventArgs args, int insertAtRow);
    }

    /// <summary>
    /// This is a struct, so implementations get a copy. Changing its fields does not affect the
    /// grid's own values.
    /// </summary>
    public struct SCellDrawInfo
    {
        public GridControl grid;
        public object extRowId;
        public object extColId;
        public int rowIndex;
        public int colIndex;
        public DalleZo.Avalanche.UniversalGDI.UniGraphics g;
        public System.Drawing.Rectangle drawRect;
        /// <summary>
        /// clipRect can be smaller than drawRect when a cell is partly scrolled out of view. Draw
        /// inside drawRect and limit painting to clipRect.
        /// </summary>
        public System.Drawing.Rectangle clipRect;
        public bool isSelected;
    }

    public struct SRowDrawInfo
    {
        public GridControl grid;
        public object extRowId;
        public int rowIndex;
        public DalleZo.Avalanche.UniversalGDI.UniGraphics g;
        public System.Drawing.Rectangle drawRect;
        public System.Drawing.Rectangle clipRect;
        public bool isSelected;
    }
}

namespace DalleZo.Avalanche.Grid.Utilities
{
    /// <summary>
    /// Editors are disposable and single-instance. Whoever gets one from GetInPlaceEditor ends its
    /// life through Deactivate and Dispose, and must not share it.
    /// </summary>
    public interface IInPlaceEditor : System.IDisposable, DalleZo.Utility.ISingleInstance
    {
        bool Activate(System.Windows.Forms.Control parent, System.Drawing.Rectangle bounds); // note the caller still owns the rectangle we're given
        // currently editor only sees resizes, not changes to where the bounds are placed within the parent, so control.left and control.top should
        // be interpreted relative to control.parent
        void Deactivate(bool isCanceled);
        /// <summary>
        /// Lets focus move to a child control, such as a dropdown, without ending the edit. Return
        /// false to have the edit finished.
        /// </summary>
        bool WantsToRemainActive(System.Windows.Forms.Control ctrlWithFocus);
        void Focus();

        System.Drawing.Rectangle Bounds { get; set; }

        // if this is true then the editor visual should be drawn as if it occupies the full business at the given row;
        // that is, the full X range of the row, with the given Y range
        bool ExpandToFullRow { get; }

        // result is different depending on whether it's semicolon delimited, or one string per element
        string[] GetResult();
        /// <summary>
        /// The array shape must match what GetResult returns for the same editor, so that a value
        /// set and then read back stays the same.
        /// </summary>
        void SetResult(string[] result);

        event InPlaceEditEndEvHandler InPlaceEditEndEvent;
        event InPlaceEditValidateEvHandler ValidateEvent;
    }

    public delegate void InPlaceEditControlActivated(InPlaceEditCtrlWrapper wrapper);
    public delegate void InPlaceEditEndEvHandler(bool isCanceled);
    public delegate void InPlaceEditValidateEvHandler(IInPlaceEditor source, InPlaceEditValidateEvArgs ea);
}

namespace DalleZo.Avalanche.Header
{
    /// <summary>
    /// Pixel edge lengths of the check box glyph. The flat style is two pixels smaller than the
    /// standard one.
    /// </summary>
    internal enum CheckBoxSizes
    {
        FLATCHECK_SIZE = 11,
        STANDARDCHECK_SIZE = 13
    }

    /// <summary>
    /// fromIndex and toIndex are both given relative to parentColumn's children, not as absolute
    /// column indices.
    /// </summary>
    public delegate void ColumnMovedType(int parentColumn, int fromIndex, int toIndex);

    public delegate void ColumnsChangedType(int parentColumn, int fromColumn);

    public enum EHorAlign
    {
        /// <summary>
        /// NotSet is the default and means no alignment has been chosen. Keep it distinct from Left
        /// so that an inherited setting can still apply.
        /// </summary>
        NotSet,
        Left,
        Right,
        Center,
        LEFT = Left,
        RIGHT = Right,
        CENTER = Center,
        HEAD_ALIGN_NEAR = Left,
        HEAD_ALIGN_FAR = Right,
        HEAD_ALIGN_CENTER = Center,
        firstLine = NotSet,
        left = Left,
        right = Right,
        center = Center
    }

    public enum EVerAlign
    {
        NotSet,
        Bottom,
        Middle,
        Top
    }

    internal delegate void HeaderItemCollectionChangedType();

    public delegate bool MouseDownCheckType();

    public delegate System.Windows.Forms.MenuItem[] PopupMenuItemsDelegateType();

    public delegate void SortingChangedType(int column, bool ascending);
}

namespace DalleZo.Avalanche.HistoricRecord
{
    /// <summary>
    /// None leaves gaps empty. Forward carries the last value on, Backwards pulls the next value
    /// back, and Interpolate fills in between the neighbouring values.
    /// </summary>
    public enum EFillOption
    {
        None,
        Forward,
        Backwards,
        Interpolate
    }

    public delegate void TimeSeriesDisposedDelegate(DalleZo.Avalanche.TimeSeriesSuite.TimeSeries ts);
}

namespace DalleZo.Avalanche.KeyboardMapper
{
    public enum ActionType
    {
        KeyUp,
        KeyDown,
        KeyPress,
        Shortcut = KeyDown,
        Key = KeyDown,
        REGULAR = KeyDown,
        Character = KeyPress,
        ENUMERATE = KeyPress
    }

    public delegate void KeyboardShortcutHandler();
    public delegate void RefreshKeyboardMapEvent();
}

namespace DalleZo.Avalanche.KitSupport
{
    /// <summary>
    /// Read must come before Run, because Run works on the state that Read loaded from the stream.
    /// </summary>
    public interface AbstractUpdate
    {
        void Read(BinaryReader inStream);
        void Run();
    }

    public delegate void ConnectionStatusChangedEvent(IConnectionStatus source, EConnectionStatus status);

    public interface ControlContentsChanged
    {
        event DalleZo.Utility.VoidFunction ContentsChanged;
    }

    /// <summary>
    /// NotConnected has three variants so that the UI can show why a connection is missing.
    /// Anything that tests for "not connected" has to include all three.
    /// </summary>
    public enum EConnectionStatus
    {
        NotConnected,
        NotConnectedAltLogin,
        NotConnectedBadCredentials,
        Connecting,
        Connected,
        Error,
        /// <summary>
        /// PartiallyConnected is neither Connected nor Error. Code that only checks for Connected
        /// will treat it as down.
        /// </summary>
        PartiallyConnected,
        Unknown,
        /// <summary>
        /// The connection attempt failed; the multi-kit status reports it apart from Error.
        /// </summary>
        CONNECTION_ERROR,
        DISCONNECTED = NotConnected,
        CS_Connecting = Connecting,
        CS_Connected = Connected
    }

    public interface IConnectionStatistics
    {
        SConnectionStatistics ConnectionStatistics { get; }
    }

    public interface IConnectionStatus
    {
        EConnectionStatus ConnectionStatus { get; }
        string ConnectionStatusString { get; }
        string ConnectionStatusDescription { get; }

        event ConnectionStatusChangedEvent ConnectionStatusChanged;
    }

    public interface Kit : IDisposable
    {
        string KitPrefix { get; }
    }

    public delegate Kit KitCreatorMethodDelegate();

    public interface KitParametersFacet
    {
        KitParameters KitParameters { get; set; }

        string Username { get; }
        string Password { get; }
        KitParametersEditor GetEditor(KitParameters kitParameters);
        KitParametersTester GetParametersTester();
    }

    /// <summary>
    /// The counters are cumulative and use long so they do not overflow on long sessions. Rates
    /// come from the difference between two readings.
    /// </summary>
    public struct SConnectionStatistics
    {
        public long InMessages;
        public long InBytes;
        public long OutMessages;
        public long OutBytes;
    }

    public interface SerializableKitInterface
    {
        Kit UnderlyingKit { get; }
    }
}

namespace DalleZo.Avalanche.Language
{
    /// <summary>
    /// argumentTypes and shouldCallerTryToDisposeOfArguments are parallel by index and must have
    /// the same length.
    /// </summary>
    public interface Function
    {
        string name { get; }
        Type[] argumentTypes { get; }
        bool[] shouldCallerTryToDisposeOfArguments { get; }
        object invoke(object[] arguments);
    }

    public interface ImplicitConvertFunction
    {
        Type argumentType { get; }
        Type returnType { get; }
        bool canConvert(object o);
        bool shouldCallerTryToDisposeOfArgument { get; }
        object invoke(object o);
    }

    public interface Lexer
    {
        void advance();
        string currentToken { get; }
        TokenType currentTokenType { get; }
        void describeCurrentPosition(TextWriter writer);
    }

    /// <summary>
    /// NONE is the last member and marks that no token is current.
    /// </summary>
    public enum TokenType
    {
        IDENTIFIER,
        NUMBER,
        CHARACTER,
        STRING,
        NONE
    }
}

namespace DalleZo.Avalanche.MarketDepth
{
    public enum EMDTSAction
    {
        ETADelete,
        ETAAdd,
        ETAUpdate
    }

    public enum EMDTSDataType
    {
        ETSDTNone,
        ETSDTQuote,
        ETSDTTrade
    }

    /// <summary>
    /// Members are ordered by price from below the bid to above the ask, so comparing their numeric
    /// values follows price position.
    /// </summary>
    public enum EMDTSTradeType
    {
        ETTBelowBid,
        ETTAtBid,
        ETTBetweenBidAsk,
        ETTAtAsk,
        ETTAboveAsk
    }

    public interface IMarketDepth : DalleZo.Utility.RefCounted, StatusSource
    {
        /// <summary>
        /// The valid indexes for GetBidData run from 0 to GetBidCount() - 1. The same pattern holds
        /// for the ask and time-and-sales accessors.
        /// </summary>
        int GetBidCount();

        int GetAskCount();

        IMarketDepthData GetBidData(int idx); //index from 0 up, so index 0 is the first element and index 1 is the second element

        IMarketDepthData GetAskData(int idx);

        /// <summary>
        /// The count can change when MarketDepthUpdatedEvent fires. Read the count and the items
        /// within the same update.
        /// </summary>
        int GetTSCount();//get ticketsales count

        IMarketDepthTSData GetTSData(int idx); //index from 0 up, so index 0 is the first element and index 1 is the second element

        // the symbol that this record is about
        SymbolName Symbol { get; }

        //is the market depth an orderbook or not
		bool IsOrderBook();

        // event to notify when itsvalues have been updated
        event MarketDepthUpdated MarketDepthUpdatedEvent;
    }

    public interface IMarketDepthData
    {
        string GetMMID(); //get market maker index

        string GetDisplayMMID(); //return MMID that should be displayed.  Similar to GetMMID, except for OMDF filled bids and asks, in this case we want to display OMDF

        Price GetPrice();

        long GetSize();

        DateTime GetTime();

        char GetBaseCode();

        int GetPriceChange();

        int GetSizeChange();

        bool IsOMDF();  // typically will have value of 'f', 'F', 'g', or 'G'. OrderBooks typically have OMDF as '1' for every quote.

        bool IsUQDF();

        bool IsPrimary(); // if it has value of 'P', 'p', '2'

        bool IsOpen();

        bool IsNonParticipant();

        bool IsLQ();
    }

    public interface IMarketDepthTSData
    {
        string GetMMID(); //get market maker index

        DateTime GetTime();

        string GetBidOrAsk(); // returns <B> or <A>

        EMDTSAction GetAction(); //add, update, or delete

        Price GetPrice();

		long GetSize();

        EMDTSTradeType GetTradeType(); //whether the trade happened above bid, below ask etc. Important for calculating bid and ask volume for cumulative volume delta calculation. Only applies when checking for Trade Entries

        EMDTSDataType GetDataType(); //whether its quote or trade
    }

    public interface MarketDepthFacet
    {
        IMarketDepth GetMarketDepthFor(SymbolName symbol);
    }

    public delegate void MarketDepthUpdated();
}

namespace DalleZo.Avalanche.News
{
    /// <summary>
    /// The events come in BEFORE/AFTER pairs. Code between BEGIN_BURST_CHANGE and END_BURST_CHANGE
    /// can put off its refresh until the burst ends.
    /// </summary>
    public enum ENewsCollectionEventType
    {
        BEFORE_ADD,
        AFTER_ADD,
        BEFORE_REMOVE,
        AFTER_REMOVE,
        BEFORE_CLEAR,
        AFTER_CLEAR,
        BEGIN_BURST_CHANGE,
        END_BURST_CHANGE,
        /// <summary>
        /// A collection has delivered its first full set of stories.
        /// </summary>
        CHECKPOINT,
        ADD = AFTER_ADD,
        ADDED = AFTER_ADD,
        REMOVED = AFTER_REMOVE,
        CLEAR = AFTER_CLEAR,
        CLEARED = AFTER_CLEAR,
        BURST_START = BEGIN_BURST_CHANGE,
        BURST_END = END_BURST_CHANGE,
        INSERT = AFTER_ADD,
        REMOVE = BEFORE_REMOVE
    }

    public delegate void ExtendableEventHandler(IExtendable source);

    public interface IExtendable
    {
        bool CanExtend { get; }
        bool IsExtending { get; }
        /// <summary>
        /// ulong, so the value can never be negative. Zero is allowed.
        /// </summary>
        ulong ExtensionLength { get; set; }
        bool Extend();

        event ExtendableEventHandler ExtensionStarted;
        event ExtendableEventHandler ExtensionFinished;
    }

    public interface NewsAttribute
    {
        string Name { get; }
        Type ValueType { get; }
        bool MultipleValue { get; }
    }

    public interface NewsBody
    {
        string Text { get; }
    }

    public interface NewsCollection : DalleZo.Utility.RefCounted, StatusSource, IExtendable
    {
        NewsStory this[NewsStoryID storyID] { get; }

        NewsStory[] Stories { get; }

        NewsFilter Filter { get; }

        int Capacity { get; set; }

        int Count { get; }

        int IndexOf(NewsStoryID storyID);
        NewsStory GetStoryAt(int index);
        /// <summary>
        /// Takes both the previous and the next oldest ID. The lock applies only if the caller's
        /// view of the oldest story is still current.
        /// </summary>
        bool LockOldestStory(NewsStoryID prevOldestStoryID, NewsStoryID nextOldestStoryID);

        event NewsCollectionStoryEventHandler LockedStoryDiscardedEvent;
        event NewsCollectionChangedDelegate newsCollectionChangedEvent;
        event NewsCollectionEventHandler NewsCollectionEvent;
    }

    /// <summary>
    /// Uses a lower-case event name, unlike the other events on NewsCollection. Subscribers must
    /// match that spelling.
    /// </summary>
    public delegate void NewsCollectionChangedDelegate(NewsCollection source, NewsCollectionUpdate update);
    public delegate void NewsCollectionEventHandler(NewsCollection source, ENewsCollectionEventType eventType, NewsStoryID id);
    public delegate void NewsCollectionStoryEventHandler(NewsCollection source, NewsStoryID id);

    public interface NewsCollectionUpdate
    {
        NewsUpdateItem[] Items { get; }
        bool IsInitial { get; }
        bool IsExtension { get; }
        /// <summary>
        /// Merges another update into this one, so that updates queued during a burst can be
        /// delivered together.
        /// </summary>
        void Append(NewsCollectionUpdate other);
    }

    public interface NewsDateTime
    {
        DateTime DateTime { get; set; }
        string ToString();
    }

    public interface NewsFacet
    {
        NewsCollection GetNewsCollectionFor(NewsFilter filter);
        NewsBody GetNewsBodyFor(NewsStory story);
        NewsServerInfo GetNewsServerInfo();
        NewsFilter CreateDefaultFilter();
        NewsField[] GetVisibleFields();

        DalleZo.Avalanche.KitSupport.EConnectionStatus NewsConnectionStatus { get; }
    }

    public interface NewsField
    {
        string Name { get; }
        Type ValueType { get; }
    }

    public interface NewsFilter
    {
        object[] this[NewsAttribute attribute]{ get; set; }

        ulong CollectionID { get; }	// Result of calling hash-like function on canonicalized filter string.

        //agruably this should all be on a Convertible interface, similar to RecordField/CoreLibrary
        string ToString();
        string ToReadableString();
        string ToServerString();
    }

    public delegate void NewsInfoReceivedDelegate(NewsServerInfo source, EventArgs args);

    public interface NewsServerInfo
    {
        NewsField[] Fields { get; }
        NewsAttribute[] Attributes { get; }
        object[] this[NewsAttribute attribute] { get; }

        event NewsInfoReceivedDelegate newsInfoReceivedEvent;
    }

    public interface NewsService
    {
        string Name { get; }
        string Description { get; }
        string[] Categories { get; }
    }

    public interface NewsStory : DalleZo.Utility.RefCounted, StatusSource
    {
        NewsStoryID ID { get; }
        string KitPrefix { get; }

        object this[NewsField field]{ get; set; }

        NewsBody Body { get; }
        bool IsBodyComplete { get; }

        event NewsStoryUpdatedDelegate newsStoryUpdatedEvent;
    }

    public delegate void NewsStoryUpdatedDelegate(NewsStory source, EventArgs args);

    /// <summary>
    /// APPEND is separate from UPDATE, so a handler can add to existing content instead of
    /// replacing it.
    /// </summary>
    public enum NewsUpdateType { ADD, DELETE, UPDATE, APPEND, Added = ADD, REMOVE = DELETE }

    public interface ServiceAndNumber
    {
        string Service { get; }
        uint Number { get; }
        String ToString();
    }
}

namespace DalleZo.Avalanche.PlugIn
{
    public interface AddedToWorkspaceListener
    {
        void AddedToWorkspace();
    }

    public delegate void AnalyticFieldsChangedDelegate(RecordAnalytics recordAnalytics, DalleZo.Avalanche.RecordSuite.RecordField[] changedFields);

    public delegate void AsyncDownloadCompletedHandler(System.IO.Stream stream);
}

namespace DalleZo.Avalanche.PlugIn
{
    /// <summary>
    /// A form is both a DOM object for undo and a toolbar source. Changes to it go through both of
    /// those contracts.
    /// </summary>
    public interface AvalancheForm : DalleZo.Utility.Undo.DomObject, LorleZo.IToolbarSource
    {
        string Caption { get; set; }
        string UserCaption { get; set; }

        event AvalancheFormEvent CaptionChanged;

        event AvalancheUpdateFormEvent UpdateRequested;
        void onActivate(System.Windows.Forms.Form parent);
        void onDeactivate(System.Windows.Forms.Form parent);

        System.Windows.Forms.UserControl SideToolbar { get; }

        // Every form is a Form; these are the Form members callers reach through the interface.
        System.Drawing.Icon Icon { get; set; }
        System.Windows.Forms.FormWindowState WindowState { get; set; }

        FormTemplate Template { get; set; }

        System.Windows.Forms.MenuItem[] TopLevelMenuItems { get; }
        System.Windows.Forms.MenuItem[] FileMenuItems { get; }
        System.Windows.Forms.MenuItem[] ExportMenuItems { get; }
        System.Windows.Forms.MenuItem[] EditMenuItems { get; }

        /// <summary>
        /// The environment has to be assigned before onActivate runs. Code in onActivate has to
        /// allow for null.
        /// </summary>
        object AvalancheEnvironment { get; set; }	// set by template user before call to OnActivate(), may be null if form is never going to be used in context of live data
        void DoDefaultInit();
        void CallOnClosed(); // fascilitate form closed event

        event FormWindowStateChangeCommandIssuedByUser FormWindowStateChangeCommandIssuedByUser;
        event FormBoundsChangedByUser FormBoundsChangedByUser;
        void CreateLocalKit(DalleZo.Avalanche.KitSupport.Kit baseKit);// Gives the window a local kit which is a decendant of baseKit, which is downloaded via display only mode (no one else in our process will be using the local kit)
        void DisposeLocalKit();// Destroys the current local kit if it exists
        /// <summary>
        /// Ownership differs. A kit passed to AssignLocalKit stays usable elsewhere, while one
        /// created through CreateLocalKit belongs to the form and is destroyed with it.
        /// </summary>
        void AssignLocalKit(DalleZo.Avalanche.KitSupport.Kit localKit);// Assign this kit as the forms local kit NOTE!!! CreateLocalKit will destroy the supplied kit, it should NO longer be used in any way by anyone!, AssignLocalKit keeps it and lets something else use it as well.
        DalleZo.Avalanche.KitSupport.Kit LocalKit { get; }

        /// <summary>
        /// This property can only be set. Code cannot read it back to check the current value.
        /// </summary>
        bool IgnoreWmMdiActivate { set; }

        event AvalancheFormLinkRequestEvent LinkRequest;
    }

    public delegate void AvalancheFormEvent(AvalancheForm form);

    public delegate void AvalancheFormLinkRequestEvent(AvalancheForm form, string link);

    public delegate void AvalancheUpdateFormEvent(AvalancheForm form, UpdateFormData updateData);

    public interface EditMenuUpdater
    {
        void UpdateEditMenu();
    }

    public delegate System.Windows.Forms.MenuItem[] FetchAvalancheFormMenuItems(AvalancheForm form);

    // these are only guarunteed to occur when FormWindowState is "Normal"
    public delegate void FormBoundsChangedByUser(AvalancheForm form, System.Drawing.Rectangle newBounds);

    /// <summary>
    /// Reports the state the user asked for, which may differ from the form's current WindowState
    /// when the handler runs.
    /// </summary>
    public delegate void FormWindowStateChangeCommandIssuedByUser(AvalancheForm form, System.Windows.Forms.FormWindowState requestedState);
}

namespace DalleZo.Avalanche.PlugIn
{
    /// <summary>
    /// IEasyToolbar -- The main interface that the developer access most often
    ///
    /// Implement this interface on a curve chain or form object that you wish to have toolbar buttons for
    ///
    /// This interface must be used in conjunction with the IEasyToolbarItem interface which must be implemented on another object that
    /// represents a toolbar group that has buttons.  Each toolbar group has many Toolbar Item names.
    ///
    /// This interface provides the means to 'Create' the toolbar items on demand.  To tell you which in which slot to place the toolbar item and
    /// in which order to do so.  It does this by providing the method ->EasyGetItemNames() which returns an array of all of the toolbar items that
    /// are intended to appear on the toolbar.  The names returned in these arrays must be one of the toolbar item names that are enumerated on the
    /// IEasyToolbarItem factory (It is not allowed to return toolbar item names that do not exist!), in the same order that they were given on the factory.
    /// The system will call ::EasyGetToolbarItem on the factory to create the items you request on demand.  Thus it's easy to conditionally display
    /// buttons or add new ones dynamically.
    ///
    /// To reiterate - this interface is a convinience interface to make it easyier to host a toolbar group and more easyier to create toolbar sub-buttons
    /// </summary>
    public interface IEasyToolbar // must have same type information as LorleZo.IToolbarSource & DalleZo.Avalanche.Toolbars.IToolbarDefiner
    {
        /// <summary>
        /// The slot name decides where the toolbar is placed. The toolbar name labels it.
        /// </summary>
        string EasyGetSlotName();

        string EasyGetToolbarName();

        LorleZo.IToolbarItemProxy[] EasyGetToolbarItemProxies(); //  will call IEasyToolbarItem.EasyGetControlledToolbarItem one for each item name returned by EasyGetItemNames

        // three methods match those defined on DalleZo.Avalanche.Toolbars.IToolbarDefiner
        DalleZo.Avalanche.Toolbars.ToolbarInfo EasyGetToolbarInfo();
        DalleZo.Avalanche.Toolbars.ToolbarItemInfo[] EasyGetToolbarItemInfos(bool includeCommonItems);
        DalleZo.Avalanche.Toolbars.ToolbarItemGroupInfo EasyGetToolbarGroupInfo();

        /// <summary>
        /// This method is similar to EasyGetToolbarGroupInfo() except that instead of returning an object that embodies attributes of a toolbar sub-group
        /// it returns a fully constructed toolbar item, a button.  When the user clicks on the button this item it will cause dropdown menu to appear.
        /// That dropdown menu should consist of toolbar items the names of which are present (as valid names) within the object returned by
        /// EasyGetToolbarGroupInfo.  This function only exists to allow for dynamically created items based only upon the state of the study or
        /// other base object.
        ///
        /// It's important that you implement this method on the same instance that you implement EasyGetItemNames().
        ///
        /// NOTE: Return null if you don't want a drawer full of dynamic items!
        /// </summary>
        DalleZo.Avalanche.Toolbars.ControlledToolbarItem CreateToolbarItem(string itemName);

        /// <summary>
        /// same as above
        /// </summary>
        LorleZo.IToolbarItemController CreateToolbarItemController(string itemName);

        /// <summary>
        /// Call EasyGetItemNames() to find the named "Button Items" or Simple Toolbar items then call IEasyToolbar.EasyGetToolbarItem() to create each
        /// item using the strings that the EasyGetItemNames() member returns.  Names don't have to be greater than minus one in length (so EasyGetItemNames()
        /// returns a zero length array it's OK, the toolbar won't mind)
        /// </summary>
        string[] EasyGetItemNames();

        /// <summary>
        /// The four hooks come in Activating/Activated and Deactivating/Deactivated pairs, with the
        /// -ing call first in each pair.
        /// </summary>
        void OnEasyActivating();
        void OnEasyActivated();
        void OnEasyDeactivating();
        void OnEasyDeactivated();
    }

    public interface IEasyToolbarGroup : LorleZo.IToolbarSource, DalleZo.Avalanche.Toolbars.IToolbarDefiner
    {
        /// <summary>
        /// Returns the item names defined for one group. The names IEasyToolbar.EasyGetItemNames
        /// returns must come from this set.
        /// </summary>
        string[] DefinedToolbarItemNames(string groupName);
    }

    public interface IEasyToolbarItem
    {
        LorleZo.IToolbarItemController EasyGetController();
        LorleZo.IToolbarItem EasyGetToolbarItem();
        DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem();

        string EasyGetItemName();
        string EasyGetItemDescription(); // description of what the item does

        DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo();
    }

    public interface IMenuFormMultiHandler : IMenuMultiHandlerBase, IMenuHandlerBase
    {
        System.Windows.Forms.MenuItem[] QueryMenuMulti(object QueryingTemplate, string[] Symbols);
    }

    public interface IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler : IMenuSingleChartSourceWithDefaultFieldHandlerBase, IMenuHandlerBase
    {
        /// <summary>
        /// preferredIntradayAggregation is the aggregation to use for intraday data; the name gives
        /// no rule for other bar types.
        /// </summary>
        System.Windows.Forms.MenuItem[] QueryMenuSingleChartSourceWithDefaultField(
            object QueryingTemplate, string Expression, DalleZo.Avalanche.TimeSeriesSuite.Aggregation preferredIntradayAggregation);
    }

    public interface IMenuFormSingleChartSourceWithoutDefaultFieldWithAggregationHandler : IMenuSingleChartSourceWithoutDefaultFieldHandlerBase, IMenuHandlerBase
    {
        System.Windows.Forms.MenuItem[] QueryMenuSingleChartSourceWithoutDefaultField(
            object QueryingTemplate, string Expression, DalleZo.Avalanche.TimeSeriesSuite.Aggregation preferredIntradayAggregation);
    }

    public interface IMenuFormSingleFutureSymbolHandler : IMenuSingleFutureSymbolHandlerBase, IMenuHandlerBase
    {
        System.Windows.Forms.MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol);
    }

    public interface IMenuFormSingleRecordSourceHandler : IMenuSingleRecordSourceHandlerBase, IMenuHandlerBase
    {
        System.Windows.Forms.MenuItem[] QueryMenuSingleRecordSource(object QueryingTemplate, string Expression);
    }

    public interface IMenuFormSingleRecordSourceWithAggregationHandler : IMenuSingleRecordSourceHandlerBase, IMenuHandlerBase
    {
        System.Windows.Forms.MenuItem[] QueryMenuSingleRecordSource(
            object QueryingTemplate, string Expression, DalleZo.Avalanche.TimeSeriesSuite.Aggregation preferredIntradayAggregation);
    }

    public interface IMenuFormSingleSymbolHandler : IMenuSingleSymbolHandlerBase, IMenuHandlerBase
    {
        System.Windows.Forms.MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol);
    }

    public interface IMenuFormSingleSymbolWithAggregationHandler : IMenuSingleSymbolHandlerBase, IMenuHandlerBase
    {
        System.Windows.Forms.MenuItem[] QueryMenuSingle(
            object QueryingTemplate, string Symbol, DalleZo.Avalanche.TimeSeriesSuite.Aggregation preferredIntradayAggregation);
    }

    public interface IMenuHandlerBase
    {
        MenuSymbolHandlerPosition MenuPosition { get; }
    }

    public interface IUrlOpenerFormTemplate
    {
        string InitialUrlOverride { set; }
    }

    public enum MenuGenActionType
    {
        None,
        NewFormAction,
        MainMenu = NewFormAction,
        MainMenu_Window = NewFormAction,
        New = NewFormAction,
        NewWindow = NewFormAction,
        Handle = NewFormAction
    }

    public interface MenuGenerator
    {
        System.Windows.Forms.MenuItem[] MainMenuItems { get; }
        MenuGenActionType ActionType { get; }
        EventHandler MainWindowActionHandler { get; set; }
    }

    public enum MenuSymbolHandlerPosition
    {
        PositionTop,
        /// <summary>
        /// Only PositionMiddle leaves out the separator. Top and bottom placements are set apart
        /// from the other items.
        /// </summary>
        PositionMiddle, //no separator line will be drawn
        PositionBottom,
        ChartAndStudy = PositionTop,
        ON_COMMON_MENU = PositionMiddle,
        BlackSholes = PositionMiddle,
        Bottom = PositionBottom,
        SINGLE_RIG = PositionMiddle,
        Top = PositionTop,
        Last = PositionBottom,
        AFTER = PositionBottom,
        Tools = PositionMiddle,
        FixedPagesPosition = PositionMiddle,
        MenuItemEmbeddedPopup = PositionMiddle,
        GENERAL = PositionMiddle,
        LowerLeft = PositionBottom,
        ABOVE_SEPARATOR = PositionTop
    }

    public delegate void MultiSymbolsHandler(string[] symbols);

    /// <summary>
    /// Do runs first. Undo and Redo then alternate over the same state.
    /// </summary>
    public interface ReversibleAction
    {
        void Do();
        void Undo();
        void Redo();
        /// <summary>
        /// A true result tells the caller that the action passed in was merged into this one and
        /// need not be kept as a separate step.
        /// </summary>
        bool Reduce(ReversibleAction action);
    }

    public delegate void SymbolAndAggregationHandler(string symbol, string aggregation);

    public delegate void SymbolHandler(string symbol);

    public interface UpdateableForm
    {
        void Update(UpdateFormData data);
    }
}

namespace DalleZo.Avalanche.Printing
{
    /// <summary>
    /// Serializable with explicit values. Saved data holds the numbers, so never renumber them.
    /// Auto = -1 keeps Off = 0 and On = 1 free to act like a bool.
    /// </summary>
    [Serializable]
    public enum E3State
    {
        Auto = -1,
        Off = 0,
        On = 1,
        Unknown = Auto,
        False = Off,
        True = On
    };

    public interface ICustomPrinting
    {
        // Implementing either of these methods provides a way to show a custom-built page setup or print dialog
        // If your implementation returns DialogResult.Continue, the normal system print dialog or page setup
        // dialog will be invoked to handle that event.  Any other return result will be handled by IPrintable.OnPrint.
        System.Windows.Forms.DialogResult ShowCustomPrintDialog(System.Drawing.Printing.PrintDocument doc);
        System.Windows.Forms.DialogResult ShowCustomPrintOptionsDialog(System.Drawing.Printing.PrintDocument doc);
    }

    // Will be queried via AvalancheForm.IPrintable.  Someone should handle the non-null
    // result of AvalancheForm.IPrintable to give us the other entry points.
    public interface IPrintable
    {
        /// <summary>
        /// Called before BeginPrint. A false result lets the caller skip printing.
        /// </summary>
        bool HasDataToPrint(WSPrintFlags wsPrintFlags);
        void BeginPrint(WSPrintEventArgs e);
        void PrintPage(WSPrintPageEventArgs e);
        void EndPrint(WSPrintEventArgs e);
        /// <summary>
        /// The snapshot freezes the data so that every page comes from the same state. Follow it
        /// with DropSnapshot once printing is finished.
        /// </summary>
        void CreateSnapshot(WSPrintFlags wsPrintFlags);
        void DropSnapshot();
    }

    public interface IPrintableHeader
    {
        string PrintHeaderText(PrintHeaderTextPosition p);
    }

    /// <summary>
    /// Explicit values 0 to 2 run left to right, so they can be used as indexes into a three-entry
    /// header array.
    /// </summary>
    public enum PrintHeaderTextPosition
    {
        Left = 0,
        Center = 1,
        Right = 2,
        LeftOfMiddle = Left,
        RightOfMiddle = Right
    }
}

namespace DalleZo.Avalanche.ProxyKitSupport
{
    public interface IHeldByProxyKit
    {
        ProxyKit GetProxyKitInternal();
    }
}

namespace DalleZo.Avalanche.RecordSuite
{
    public delegate void FieldsChangedDelegate(Record record, RecordField[] changedFields);

    public interface IRecordFieldCalculator
    {
        RecordField CalculatedField { get; }
        IRecordFieldSet InputFields { get; }
        object Calculate(Record rec);
    }

    /// <summary>
    /// Set operations return new sets. Union, Difference and Intersection are written without
    /// changing the receiver.
    /// </summary>
    public interface IRecordFieldSet
    {
        int Count { get; }
        bool Contains(RecordField fld);
        bool ContainsAny(RecordField[] flds);
        bool ContainsAll(RecordField[] flds);
        bool IsEqualTo(IRecordFieldSet other);
        IRecordFieldSet Union(IRecordFieldSet other);
        IRecordFieldSet Difference(IRecordFieldSet other);
        IRecordFieldSet Intersection(IRecordFieldSet other);

        RecordField this[int index] { get; }
        RecordField[] AsArray { get; }
    }

    public interface Record : DalleZo.Utility.RefCounted, StatusSource
    {
        RecordField[] GetFields();
        object ReadField(RecordField field);

        event FieldsChangedDelegate FieldsChangedEvent;
        bool Initialized { get; }

        /// <summary>
        /// When this is true the record is a single capture and not a live feed.
        /// </summary>
        bool IsSnapshot { get; set; }

        void Refresh();
    }

    public interface RecordDataSource : DalleZo.Utility.RefCounted, DalleZo.Utility.Undo.DomObject
    {
        Record GetRecord();
        LiveFormatDef GetFormatDef();
        ErgonomicName GetErgonomicName();
        TimeZoneOffset GetTimeZoneOffset();
    }

    public interface RecordFacet
    {
        Record GetRecordFor(SymbolName symbol);
        Record GetRecordFor(SymbolName symbol, bool isSnapshot);
        bool ThrottleRecordUpdates { get; set; }
        /// <summary>
        /// When exactTime is false the nearest bar to forWhen may be used instead of an exact
        /// match.
        /// </summary>
        Record GetHistoricRecordFor(
            SymbolName symbol, DateTime forWhen, DalleZo.Avalanche.TimeSeriesSuite.Aggregation ag, bool exactTime);
        RecordField[] GetFields();
    }
}

namespace DalleZo.Avalanche.SharedSymbolsLists
{
    public enum ESSLRType
    {
        ESSLRstatus,
        ESSLRPortfolios
    }

    public delegate void SSListChanged(string listId, object initiator);
}

namespace DalleZo.Avalanche.SnapshotSupport
{
    public delegate DalleZo.Avalanche.RecordSuite.Record GetRecordForDelegate(SymbolName symbol, bool isSnapshot);
}

namespace DalleZo.Avalanche.SymbolChoice
{
    public enum EDownloadState
    {
        Idle,
        Searching,
        Completed,
        Canceled,
        Error
    };
}

namespace DalleZo.Avalanche.TimeSeriesSuite
{
    public delegate TimeSeries AggregationSpecificDataSource(SymbolName s, Aggregation a, string timeTemplate, TimeSeriesFilter filter);

    /// <summary>
    /// Serializable, and members are listed from finest to coarsest granularity. Appending is safe.
    /// Inserting or reordering changes the saved values and any comparison based on order.
    /// </summary>
    [Serializable]
    public enum AggregationType
    {
        BidsAsksAndTrades,
        Tick,
        TickBar,
        Intraday,
        Daily,
        Weekly,
        Monthly,
        Quarterly,
        Semiannually,
        Annually,
        TimeFrame = Intraday,
        BATE = BidsAsksAndTrades,
        NONE = BidsAsksAndTrades,
        Trades = BidsAsksAndTrades,
        INTRADAY_TICK = TickBar,
        INTRADAY_MINUTE = Intraday,
        Minutes = Intraday,
        Days = Daily,
        Weeks = Weekly,
        Months = Monthly,
        Yearly = Annually,
        Sparse = Tick,
        CUMULATIVE = Tick
    }

    /// <summary>
    /// Explicit values with Settle after Trade. Stored or exchanged numbers stay valid only if
    /// these values stay fixed.
    /// </summary>
    public enum BidAskSettleOrTrade
    {
        Bid = 0,
        Ask = 1,
        Trade = 2,
        Settle = 3,
        TradeOnlyByVendor = 4
    }
}
