using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Avalanche.Utility;
using DalleZo.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using UniGraphics = DalleZo.Avalanche.UniversalGDI.UniGraphics;

namespace DalleZo.Avalanche.Charts {
    public delegate void KeyValueScaleHandler(ValueScale valueScale, KeyEventArgs e);
    public delegate void KeyPressValueScaleHandler(ValueScale valueScale, KeyPressEventArgs e);
    public delegate void KeyTimeScaleHandler(TimeScale timeScale, KeyEventArgs e);
    public delegate void KeyPressTimeScaleHandler(TimeScale timeScale, KeyPressEventArgs e);
    public delegate void KeyLayerGroupHandler(LayerGroup layerGroup, KeyEventArgs e);
    public delegate void KeyPressLayerGroupHandler(LayerGroup layerGroup, KeyPressEventArgs e);
    #region Header Cells
    /// <summary>
    /// Contract for the active chart tool. The chart routes every mouse, keyboard, drag and
    /// context-menu input for the time scale, value scales, layer groups and header cells to the
    /// current tool.
    /// </summary>
    public interface ChartTool : IDisposable {
        /// <summary>
        /// Called when the chart switches to this tool.
        /// </summary>
        void OnSelected();                              // Event zu diesem Tool gewechselt
        /// <summary>
        /// Called when the chart switches away from this tool to another one.
        /// </summary>
        void OnDeselected();                            // Event zu anderem Tool gewechselt
        /// <summary>
        /// Called when the top-level window that contains the chart is activated.
        /// </summary>
        void OnContainerWindowActivated();              // Toplevel-Window in dem das Chart liegt ist aktiviert worden
        void OnContainerWindowDeactivated();            // Toplevel-Window in dem das Chart liegt ist deaktiviert worden
        /// <summary>
        /// The result picks the drag path: No refuses the drag, Internal uses the OnDrag* calls,
        /// System uses system drag and drop.
        /// </summary>
        ECanDrag CanDrag(TimeScale timeScale, MouseEventArgs args);
        void OnDragStart(TimeScale timeScale, MouseEventArgs args);
        void OnDrag(TimeScale timeScale, MouseEventArgs args);
        void OnDragEnd(TimeScale timeScale, MouseEventArgs args);
        /// <summary>
        /// Takes EventArgs, not mouse data, because an interrupted drag has no final mouse
        /// position.
        /// </summary>
        void OnDragInterrupted(TimeScale timeScale, EventArgs args);
        ECanDrag CanDrag(ValueScale valueScale, MouseEventArgs args);
        void OnDragStart(ValueScale valueScale, MouseEventArgs args);
        void OnDrag(ValueScale valueScale, MouseEventArgs args);
        void OnDragEnd(ValueScale valueScale, MouseEventArgs args);
        void OnDragInterrupted(ValueScale valueScale, EventArgs args);
        ECanDrag CanDrag(LayerGroup layerGroup, MouseEventArgs args);
        void OnDragStart(LayerGroup layerGroup, MouseEventArgs args);
        void OnDrag(LayerGroup layerGroup, MouseEventArgs args);
        void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args);
        void OnDragInterrupted(LayerGroup layerGroup, EventArgs args);
        void OnClick(TimeScale timeScale, MouseEventArgs args);
        void OnDoubleClick(TimeScale timeScale, MouseEventArgs args);
        void OnMouseEnter(TimeScale timeScale, EventArgs args);
        void OnMouseDown(TimeScale timeScale, MouseEventArgs args);
        void OnMouseUp(TimeScale timeScale, MouseEventArgs args);
        void OnMouseMove(TimeScale timeScale, MouseEventArgs args);
        void OnMouseHover(TimeScale timeScale, EventArgs args);
        void OnMouseWheel(TimeScale timeScale, MouseEventArgs args);
        void OnMouseLeave(TimeScale timeScale, EventArgs args);
        void OnKeyDown(TimeScale timeScale, KeyEventArgs key);
        void OnKeyPress(TimeScale timeScale, KeyPressEventArgs key);
        void OnKeyUp(TimeScale timeScale, KeyEventArgs key);

        void OnClick(ValueScale valueScale, MouseEventArgs args);
        void OnDoubleClick(ValueScale valueScale, MouseEventArgs args);
        /// <summary>
        /// Called when a value scale asks for its generation settings to be changed.
        /// </summary>
        void OnGenerationModificationRequested(ValueScale valueScale);
        void OnMouseEnter(ValueScale valueScale, EventArgs args);
        void OnMouseDown(ValueScale valueScale, MouseEventArgs args);
        void OnMouseUp(ValueScale valueScale, MouseEventArgs args);
        void OnMouseMove(ValueScale valueScale, MouseEventArgs args);
        void OnMouseHover(ValueScale valueScale, EventArgs args);
        void OnMouseWheel(ValueScale valueScale, MouseEventArgs args);
        void OnMouseLeave(ValueScale valueScale, EventArgs args);
        void OnKeyDown(ValueScale valueScale, KeyEventArgs key);
        void OnKeyPress(ValueScale valueScale, KeyPressEventArgs key);
        void OnKeyUp(ValueScale valueScale, KeyEventArgs key);

        void OnClick(LayerGroup layerGroup, MouseEventArgs args);
        void OnDoubleClick(LayerGroup layerGroup, MouseEventArgs args);
        /// <param name="layerObject">can be null</param>
        void OnDoubleClick(LayerObject layerObject, MouseEventArgs args);
        void OnMouseEnter(LayerGroup layerGroup, EventArgs args);
        void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseHover(LayerGroup layerGroup, EventArgs args);
        void OnMouseWheel(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseLeave(LayerGroup layerGroup, EventArgs args);
        void OnKeyDown(LayerGroup layerGroup, KeyEventArgs key);
        void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key);
        void OnKeyUp(LayerGroup layerGroup, KeyEventArgs key);

        void OnMouseEnter(HeaderCell cell, EventArgs args);
        void OnMouseDown(HeaderCell cell, MouseEventArgs args);
        void OnMouseUp(HeaderCell cell, MouseEventArgs args);
        void OnMouseMove(HeaderCell cell, MouseEventArgs args);
        void OnMouseHover(HeaderCell cell, EventArgs args);
        void OnMouseWheel(HeaderCell cell, MouseEventArgs args);
        void OnMouseLeave(HeaderCell cell, EventArgs args);
        void OnKeyDown(HeaderCell cell, KeyEventArgs key);
        void OnKeyPress(HeaderCell cell, KeyPressEventArgs key);
        void OnKeyUp(HeaderCell cell, KeyEventArgs key);

        // -- Keyboard support
        bool IsLayerInputKey(LayerGroup layerGroup, Keys k);
        bool IsLayerInputChar(LayerGroup layerGroup, char c);
        bool IsValueScaleInputKey(ValueScale valueScale, Keys k);
        bool IsValueScaleInputChar(ValueScale valueScale, char c);
        bool IsTimeScaleInputKey(TimeScale timeScale, Keys k);
        bool IsTimeScaleInputChar(TimeScale timeScale, char c);

        /// <summary>
        /// shift is true when focus arrived through Shift+Tab, so the tool can start at the last
        /// item instead of the first.
        /// </summary>
        void OnControlEnteredByTabOrShiftTab(TimeScale timeScale, bool shift);
        void OnControlEnteredByTabOrShiftTab(ValueScale valueScale, bool shift);
        void OnControlEnteredByTabOrShiftTab(LayerGroup layerGroup, bool shift);
        // -- Keyboard support End

        void OnContextMenu(LayerGroup layerGroup, MouseEventArgs args);
        void OnContextMenu(HeaderCellWithAssociatedVisualObject cell, MouseEventArgs args);
        void OnContextMenu(HeaderCellWithAssociatedGenerationSettings cell, MouseEventArgs args);
        void OnContextMenu(TimeScale timeScale, MouseEventArgs args);
        void OnContextMenu(ValueScale valueScale, MouseEventArgs args);
        event ContextMenuOpeningByLayerGroup ContextMenuOpeningByLayerGroup;
        event ContextMenuOpeningByHeaderCell ContextMenuOpeningByHeaderCell;
        event ContextMenuOpeningByGenerationSettingsHeaderCell ContextMenuOpeningByGenerationSettingsHeaderCell;
        event ContextMenuOpeningByTimeScale ContextMenuOpeningByTimeScale;
        event ContextMenuOpeningByValueScale ContextMenuOpeningByValueScale;
        event PaneDeleted PaneDeleted;
    /// <summary>
    /// Pane identified by number, not object, because the pane has already been deleted by then.
    /// </summary>
    void OnPaneDeleted(int paneNumber);

        /// <summary>
        /// System drag events serve OLE drag and drop across controls and are independent of the
        /// internal OnDrag* calls.
        /// </summary>
        event LayerGroupSystemDragStart LayerGroupSystemDragStart; // less common system drag and drop support, i.e. OLE drag and drop
        event LayerGroupSystemDragEnter LayerGroupSystemDragEnter;
        event LayerGroupSystemDragOver LayerGroupSystemDragOver;
        event LayerGroupSystemDragLeave LayerGroupSystemDragLeave;
        event LayerGroupSystemDragDrop LayerGroupSystemDragDrop;

        event ValueScaleSystemDragEnter ValueScaleSystemDragEnter;
        event ValueScaleSystemDragOver ValueScaleSystemDragOver;
        event ValueScaleSystemDragLeave ValueScaleSystemDragLeave;
        event ValueScaleSystemDragDrop ValueScaleSystemDragDrop;

        event TimeScaleSystemDragEnter TimeScaleSystemDragEnter;
        event TimeScaleSystemDragOver TimeScaleSystemDragOver;
        event TimeScaleSystemDragLeave TimeScaleSystemDragLeave;
        event TimeScaleSystemDragDrop TimeScaleSystemDragDrop;

        /// <summary>
        /// Only layer groups can start a system drag; value and time scales only accept drops.
        /// </summary>
        void OnLayerGroupSystemDragStart(LayerGroup layerGroup, MouseEventArgs args);
        void OnLayerGroupSystemDragEnter(LayerGroup layerGroup, DragEventArgs args);
        void OnLayerGroupSystemDragOver(LayerGroup layerGroup, DragEventArgs args);
        void OnLayerGroupSystemDragLeave(LayerGroup layerGroup, EventArgs args);
        void OnLayerGroupSystemDragDrop(LayerGroup layerGroup, DragEventArgs args);

        void OnValueScaleSystemDragEnter(ValueScale valueScale, DragEventArgs args);
        void OnValueScaleSystemDragOver(ValueScale valueScale, DragEventArgs args);
        void OnValueScaleSystemDragLeave(ValueScale valueScale, EventArgs args);
        void OnValueScaleSystemDragDrop(ValueScale valueScale, DragEventArgs args);

        void OnTimeScaleSystemDragEnter(TimeScale timeScale, DragEventArgs args);
        void OnTimeScaleSystemDragOver(TimeScale timeScale, DragEventArgs args);
        void OnTimeScaleSystemDragLeave(TimeScale timeScale, EventArgs args);
        void OnTimeScaleSystemDragDrop(TimeScale timeScale, DragEventArgs args);

        /// <summary>
        /// The object the tool is currently manipulating.
        /// </summary>
        ManipulableObject GetManipulatedObject();
        /// <summary>
        /// The type that created this tool.
        /// </summary>
        Type CreatorType { get; set; }

        event KeyPressValueScaleHandler KeyPressValueScale;
        event KeyValueScaleHandler KeyUpValueScale;
        event KeyValueScaleHandler KeyDownValueScale;

        event KeyPressTimeScaleHandler KeyPressTimeScale;
        event KeyTimeScaleHandler KeyUpTimeScale;
        event KeyTimeScaleHandler KeyDownTimeScale;

        event KeyPressLayerGroupHandler KeyPressLayerGroup;
        event KeyLayerGroupHandler KeyUpLayerGroup;
        event KeyLayerGroupHandler KeyDownLayerGroup;

        event ValueScaleGenerationModificationRequestedHandler ValueScaleGenerationModificationRequested;

        // Paint hooks. They are special and they should be called last to not overwrite any neccessary for the work of the tool painting. The contexts passed to these hooks have all information available and make it possible to paint adornments at any place (e.g. inside the header).
        void PaintHook(LayerGroup layerGroup, Graphics g, RenderingContext context);
        void PaintHook(ValueScale valueScale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2);
        void PaintHook(TimeScale timeScale, Graphics g, RenderingContext context, TimeScaleRenderingContext context2);

        /// <summary>
        /// Subscribers may change the ref IsInputKeyData to override whether a key counts as input.
        /// </summary>
        event IsLayerGroupInputKeyHandler IsLayerGroupInputKeyEvent;
        event IsValueScaleInputKeyHandler IsValueScaleInputKeyEvent;
        event IsTimeScaleInputKeyHandler IsTimeScaleInputKeyEvent;

        event IsLayerGroupInputCharHandler IsLayerGroupInputCharEvent;
        event IsValueScaleInputCharHandler IsValueScaleInputCharEvent;
        event IsTimeScaleInputCharHandler IsTimeScaleInputCharEvent;
    }

    public delegate void ContextMenuOpeningByLayerGroup(LayerGroup layerGroup, MouseEventArgs args);
    public delegate void ContextMenuOpeningByHeaderCell(HeaderCellWithAssociatedVisualObject cell, MouseEventArgs args);
    public delegate void ContextMenuOpeningByGenerationSettingsHeaderCell(HeaderCellWithAssociatedGenerationSettings cell, MouseEventArgs args);
    public delegate void ContextMenuOpeningByTimeScale(TimeScale timeScale, MouseEventArgs args);
    public delegate void ContextMenuOpeningByValueScale(ValueScale valueScale, MouseEventArgs args);
    public delegate void PaneDeleted(int paneNumber);

    public delegate void LayerGroupSystemDragStart(LayerGroup layerGroup, MouseEventArgs args);
    public delegate void LayerGroupSystemDragEnter(LayerGroup layerGroup, DragEventArgs args);
    public delegate void LayerGroupSystemDragOver(LayerGroup layerGroup, DragEventArgs args);
    public delegate void LayerGroupSystemDragLeave(LayerGroup layerGroup, EventArgs args);
    public delegate void LayerGroupSystemDragDrop(LayerGroup layerGroup, DragEventArgs args);

    public delegate void ValueScaleSystemDragEnter(ValueScale valueScale, DragEventArgs args);
    public delegate void ValueScaleSystemDragOver(ValueScale valueScale, DragEventArgs args);
    public delegate void ValueScaleSystemDragLeave(ValueScale valueScale, EventArgs args);
    public delegate void ValueScaleSystemDragDrop(ValueScale valueScale, DragEventArgs args);

    public delegate void TimeScaleSystemDragEnter(TimeScale timeScale, DragEventArgs args);
    public delegate void TimeScaleSystemDragOver(TimeScale timeScale, DragEventArgs args);
    public delegate void TimeScaleSystemDragLeave(TimeScale timeScale, EventArgs args);
    public delegate void TimeScaleSystemDragDrop(TimeScale timeScale, DragEventArgs args);

    /// <summary>
    /// Simple predicate forms of the input-key and input-char tests.
    /// </summary>
    public delegate bool IsInputKeyFunction(Keys k);
    public delegate bool IsInputCharFunction(char c);
    /// <summary>
    /// The data is passed by ref so that several handlers in a row can each read and change the
    /// decision.
    /// </summary>
    public delegate void IsLayerGroupInputKeyHandler(LayerGroup layerGroup, Keys key, ref IsInputKeyData isInputKey);
    public delegate void IsValueScaleInputKeyHandler(ValueScale scale, Keys key, ref IsInputKeyData isInputKey);
    public delegate void IsTimeScaleInputKeyHandler(TimeScale scale, Keys key, ref IsInputKeyData isInputKey);
    public delegate void IsLayerGroupInputCharHandler(LayerGroup layerGroup, char key, ref IsInputKeyData isInputKey);
    public delegate void IsValueScaleInputCharHandler(ValueScale scale, char key, ref IsInputKeyData isInputKey);
    public delegate void IsTimeScaleInputCharHandler(TimeScale scale, char key, ref IsInputKeyData isInputKey);

    /// <summary>
    /// Raised when focus enters a component through Tab or Shift+Tab; shift is true for Shift+Tab.
    /// </summary>
    public delegate void ControlEnteredByTabOrShiftTab(HostedComponent component, bool shift);
    /// <summary>
    /// Fix for controls from external libraries which inherit from Control and do not use ComponentHost to inherit.
    /// </summary>
    public interface ControlFix {
        /// <summary>
        /// For external controls that inherit from Control without using ComponentHost; the caller
        /// passes the control whose status must be brought up to date.
        /// </summary>
        void UpdateCtrlStatus(Control ctrl);
    }
    public delegate void ChartToolChanged(ChartTool oldTool, ChartTool newTool);

    public interface LineWidthConfigurablePlot {
        float PenWidth { get; set; }
        /// <summary>
        /// When true, the plot can pick its pen width itself instead of using PenWidth.
        /// </summary>
        bool SupportsAutomaticWidth();
    }
    public interface LineConfigurablePlot : LineWidthConfigurablePlot {
        DashStyle PenDashStyle { get; set; }
    }
    public interface FontSizeable {
        float FontSize { get; set; }
    }
    public interface GenerationSettings : Saveable {
        string[] Expressions { get; }
        string Name { get; }
        string Description { get; }
        /// <summary>
        /// An empty settings object generates no expressions.
        /// </summary>
        bool IsEmpty();
        /// <summary>
        /// The overloads match a generated item by expression text, by the object produced, or by
        /// both.
        /// </summary>
        bool IsGenerated(string expression);
        bool IsGenerated(LayerObject layerObject);
        bool IsGenerated(string expression, LayerObject layerObject);
        /// <summary>
        /// Returns a separate settings object, so changes to the copy leave this one untouched.
        /// </summary>
        GenerationSettings Copy();
        void Remove(string expression);
        void Remove(LayerObject layerObject);
    }
    public delegate void LayerChanged(Layer l);
    public delegate void LayerDataChanged(Layer l);
    /// <summary>
    /// Predicate used to filter or search layer objects.
    /// </summary>
    public delegate bool LayerObjectFunction(LayerObject o);
    public delegate void LayerObjectsChanged(Layer l, LayerObject obj);
    /// <param name="grp">may be null in the case of a new pane</param>
    public delegate void LayersChanged(LayerGroup grp, Layer layer);
    /// <summary>
    /// Reports a layer group change together with the chart context it belongs to.
    /// </summary>
    public delegate void LayerGroupChangeDelegate(ChartContext context, LayerGroup group);
    public delegate void LayerGroupChanged(LayerGroup l);
    /// <summary>
    /// Internal so that only this assembly tracks replacement of a pane's layer group; both the new
    /// and the old group are passed.
    /// </summary>
    internal delegate void LayerGroupSet(Pane pane, LayerGroup newGroup, LayerGroup oldGroup);
    internal delegate void ValueScaleAdded(Pane pane, ValueScale vs);
    internal delegate void ValueScaleRemoved(Pane pane, ValueScale vs);
    /// <summary>
    /// integrate UI for generation
    /// </summary>
    public delegate void NewPlotStyleDefaultsSetRequested(PlotStyle plotStyle, AdditionalSettings settings);
    public delegate void ObjectWithAPropertiesDialogDoubleClickedHandler(ObjectWithAPropertiesDialog objectWithAPropertiesDialog);
    public delegate void OnSnapChanged(bool newValue);
    /// <summary>
    /// The plot only reads its style; the owner assigns styles, and the plot does not dispose the
    /// style.
    /// </summary>
    public interface Plot : VisualObject, IDisposable, DomObject {
        /// <summary>
        /// Not setable, as this is managed by the owner and also here GDI+ will not dispose the style in the plot.
        /// This property changes when a new style is assigned to the owner.
        /// </summary>
        PlotStyle PlotStyle { get; }
        /// <summary>
        /// Shared objects are written by id through the map, so an object referenced by several
        /// plots is saved once.
        /// </summary>
        void Save(XmlWriter writer, ObjectToIdMap sharedObjects);
    }
    /// <summary>
    /// This interface is a restricted view on the LayerObject, which can know its Plots and which have a PlotStyle assigned.
    /// </summary>
    public interface PlotOwner {
        /// <summary>
        /// Setter makes no protection against insertion of a PlotStyle with incompatible type
        /// </summary>
        PlotStyle PlotStyle { get; set; }
        event PlotStyleChanged PlotStyleChanged;
        PlotStyle[] CompatiblePlotStyles { get; }
    }
    public delegate void PlotStyleChanged(PlotOwner owner, PlotStyle newStyle);
    /// <summary>
    /// The type of plots calculated from a symbol
    /// </summary>
    public enum PlotStyleTraditional { Traditional, MarketConditions, NBars }
    /// <summary>
    /// Components query their size and bounds here rather than from their host, because one window
    /// can be split across several hosts and the host's answer may come from the wrong control.
    /// </summary>
    public interface RenderingContext {
        Size GetClientSize(HostedComponent c); // <- einige von diesen z.B. GetClientSize sind eigentlich im ComponentHost-Interface enthalten, gehen aber in der Praxis nicht auf das korrekte Control, da sie potentiell mehrfach zu die Aufteilung des Fensters in VerHostPane und ComponentIHost gereicht werden wie z.B. mit dem darunterliegenden LayerGroup
        Rectangle GetBounds(HostedComponent c);
        Rectangle GetAbsolutePosition(HostedComponent c);
        Graphics CreateGraphics(HostedComponent c);
        ComponentHost CreateNewComponentHost();
        float DpiX { get; }
        float DpiY { get; }
        void SetBounds(HostedComponent c, int x, int y, int width, int height);
        void SetVisible(HostedComponent c, bool visible);
        bool IsVisible(HostedComponent c);
        Rectangle GetDeviceCoordinateBounds(); // Returns the RenderingContext contents bounds in device coordinates.
        /// <summary>
        /// When true, printing and rendering use black and white instead of colour.
        /// </summary>
        bool IsForcedBW { get; } // Force Printing and Rendering in BW mode yes/no
    }
    /// <summary>
    /// Base interface for all symbol-derived plots, objects which can handle any symbol change, for SymbolChartDataInfo. 
    /// This is used to replace a symbol name in all objects referencing this symbol in case the symbol was renamed.
    /// </summary>
    public interface ReplacableSymbolDomObject : DomObject {
        SymbolName SymbolName { get; }
        void SetSymbol(SymbolName newSymbol, Kit kit, TimeSeriesProperties properties);
    }

    /// <summary>
    /// Generic selection changed handler no specific types.
    /// </summary>
    public delegate void SelectionChanged(object before, object after);

    public enum ShadowLocation { None, TopLeft, TopRight, BottomLeft, BottomRight }

    public interface Snappable {
        /// <summary>
        /// snapPoint is passed by ref so that several snappable objects can each refine the same
        /// candidate point.
        /// </summary>
        void GetSnapPointAt(int x, int y, Graphics g, LayerRenderingContext context, ref SnapData snapPoint);
    }
    public delegate void SymbolChartDataSourceSymbolChanged(SymbolName symbol, TimeSeriesProperties properties, Kit kit);
    /// <summary>
    /// Owned by a time scale, not a layer, so it keeps existing when layers change. It is drawn in
    /// the time scale header.
    /// </summary>
    public interface TimeScaleObject : IDisposable, DomObject, Saveable, ManipulableObject { // TimeScaleObjects are visual objects appearing inside the HorzScaleheader but they are workspace level object, i.e. they to not need a Layer in which they appear to be owned but they keep on existing.
        string GetName();
        TimeScale Owner { get; }
        bool IsHitAt(int x, int y, Graphics g, LayerGroupRenderingContext context);
        void Draw(Graphics g, LayerGroupRenderingContext context, VisualObjectPaintMode mode, bool focused);
        /// <summary>
        /// Connect and disconnect bracket the object's attachment to a time scale.
        /// </summary>
        void OnConnected(TimeScale timeScale);
        void OnDisconnected();
    }
    public delegate void TimeScaleObjectsChanged(TimeScale timeScale, TimeScaleObject obj);

    /// <summary>
    /// Order runs from lowest to highest priority.
    /// </summary>
    public enum VisualObjectPriority { Lowest, Study, Symbol, Plot = Symbol, Overlay = Study }
    /// <summary>
    /// A drawable part of a layer object. Hit tests and drawing use layer coordinates from the
    /// rendering context.
    /// </summary>
    public interface VisualObject : IDisposable, DomObject {
        LayerObject Owner { get; }
        bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context);
        void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused);
        /// <summary>
        /// Returns the value range visible between from and to, used to autoscale the value axis.
        /// </summary>
        DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to);
        /// <summary>
        /// Extra space needed above and below the data, for example for labels.
        /// </summary>
        void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom);
        void OnConnected(Layer layer);
        void OnDisconnected();
    }

    public enum VisualObjectHeight { AboveGrid, BelowGrid }
    public enum VisualObjectPaintMode { Normal, Selected, Cached, NonSelectableObjectMode, PaintForPrinting, DynamicDefault = Normal, SelectedOrLocked = Selected, SelectedTools = Selected }

    /// <summary>
    /// Generic interface of value scale ornaments which are extensions of the ValueScale painting enabling to paint at absolute positions inside a ValueScale. Limit Value and Arrow ornaments are prominent examples of such rendering extensions, see specific documentation of these ornaments.
    /// </summary>
    public interface ValueScaleOrnament {
        void Render(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2);
    }
    public enum OrnamentType { None, Value, Arrow, NonNull = None, Full = Value }
    /// <summary>
    /// Provider delegates compute ornament data for each render from the current scale and context.
    /// </summary>
    public delegate OrnamentData OrnamentDataProvider(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2);
    public delegate TextualOrnamentData TextualOrnamentDataProvider(ValueScale scale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2);
    public delegate TextualTimeOrnamentData TextualTimeOrnamentDataProvider(TimeScale scale, Graphics g, RenderingContext context, TimeScaleRenderingContext context2);
    /// <summary>
    /// When autoScale is true, min and max are not fixed by the user.
    /// </summary>
    public delegate void ValueScaleRangeSet(bool autoScale, double min, double max);
    public interface WithAdditionalSettings {
        AdditionalSettings AdditionalSettings { get; set; }
    }
    public interface WithControlPoints {
        ControlPoints ControlPoints { get; }
    }
    /// <summary>
    /// Mechanism that makes it possible for objects to know about all the headercells that are associated with them.
    /// Will probably not be used at all. Should be the root behind the on-scroll thing, and the relation between
    /// hcs and dlgs.
    /// </summary>
    public interface WithHeaderCellLifecycleManagement { // Implemented by LayerObjectWithHeader
        void OnHeaderShown(Layer layer);
        void OnHeaderHidden(Layer layer);

        /// <summary>
        /// Needed by DblView.
        /// </summary>
        void SetChartActiveAndHeadersShown(Layer layer, bool createHeaderCells);
    }
    public interface WithPlotStyleAdditionalSettings {
        PlotStyleAdditionalSettings PlotStyleAdditionalSettings { get; set; }
    }
    /// <summary>
    /// Maps between DateTime and the x axis in device coordinates.
    /// </summary>
    public interface XCoordinateMap {
        int DateTimeToX(DateTime t);
        DateTime XTODateTime(int x);

        /// <summary>
        /// Returns the in device coordinates rounded to nearest integer width of a bar for given date time.
        /// </summary>
        int GetBarWidth(DateTime t);
        int GetBarWidthForPainting(DateTime t);
    }
    #endregion Header Cells
}
