/*
 * Wraps a ChartTool so that a subclass can change a chosen part of its behaviour while every other
 * call passes through unchanged. Each overridable member forwards its call, with the same
 * arguments, to the inner tool held in a readonly field, and returns the inner's result where
 * there is one. Events travel the other way. The constructor attaches one private relay of the
 * proxy to each inner event listed there, and each relay re-raises the proxy's own event of the
 * same name. The subscribers of those proxy events are kept in the proxy's own delegate fields,
 * not on the inner tool. The inner tool is fixed at construction and cannot be swapped later.
 */
namespace DalleZo.Avalanche.Charts
{
    #region Using Directives

    using System;
    using System.Drawing;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// ChartToolProxy is designed to allow the user to easily override only those methods and
    /// handlers of ChartTool that are of interest. The methods and handlers are overridable
    /// virtuals forwarding all calls to the corresponding methods and handlers on the inner
    /// ChartTool. Hence, the method or handler to be overridden can be overridden in a subclass of
    /// ChartToolProxy, overriding the virtual forwarding the call. Thereafter, if so desired, the
    /// base class implementation of the method can be called to forward the call onwards to the
    /// inner ChartTool.
    /// </summary>
    public class ChartToolProxy : ChartTool, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Takes the tool that every forwarded call will reach, and wires the return path for its
        /// events. The inner reference is stored first because the subscriptions below dereference
        /// it. Passing null makes the first subscription throw NullReferenceException, so no
        /// half-built proxy is returned. One inner may be wrapped by several proxies. Each proxy
        /// adds its own relays, and the inner then calls all of them.
        /// </summary>
        public ChartToolProxy(ChartTool inner)
        {
            // myInner is readonly, so this is its only assignment. The wrapped tool stays the same
            // for the proxy's whole lifetime, and Inner reports this same object.
            this.myInner = inner;

            // Each line attaches a private relay of this proxy to one event of the inner tool. The
            // delegate handed to the inner points at this instance, so the inner holds a reference
            // to the proxy for as long as the subscription stays. Nothing in this class detaches
            // these relays, and Dispose does not detach them either, so they remain on the inner.
            this.myInner.ContextMenuOpeningByLayerGroup += new ContextMenuOpeningByLayerGroup(this.OnInnerContextMenuOpeningByLayerGroup);
            this.myInner.ContextMenuOpeningByHeaderCell += new ContextMenuOpeningByHeaderCell(this.OnInnerContextMenuOpeningByHeaderCell);
            this.myInner.ContextMenuOpeningByGenerationSettingsHeaderCell += new ContextMenuOpeningByGenerationSettingsHeaderCell(this.OnInnerContextMenuOpeningByGenerationSettingsHeaderCell);
            this.myInner.ContextMenuOpeningByTimeScale += new ContextMenuOpeningByTimeScale(this.OnInnerContextMenuOpeningByTimeScale);
            this.myInner.ContextMenuOpeningByValueScale += new ContextMenuOpeningByValueScale(this.OnInnerContextMenuOpeningByValueScale);
            // PaneDeleted carries only the pane number as an Int32. The relay passes that number
            // on unchanged, and no pane object reaches proxy subscribers.
            this.myInner.PaneDeleted += new PaneDeleted(this.OnInnerPaneDeleted);
            this.myInner.LayerGroupSystemDragStart += new LayerGroupSystemDragStart(this.OnInnerLayerGroupSystemDragStart);
            this.myInner.LayerGroupSystemDragEnter += new LayerGroupSystemDragEnter(this.OnInnerLayerGroupSystemDragEnter);
            this.myInner.LayerGroupSystemDragOver += new LayerGroupSystemDragOver(this.OnInnerLayerGroupSystemDragOver);
            this.myInner.LayerGroupSystemDragLeave += new LayerGroupSystemDragLeave(this.OnInnerLayerGroupSystemDragLeave);
            this.myInner.LayerGroupSystemDragDrop += new LayerGroupSystemDragDrop(this.OnInnerLayerGroupSystemDragDrop);
            this.myInner.ValueScaleSystemDragEnter += new ValueScaleSystemDragEnter(this.OnInnerValueScaleSystemDragEnter);
            this.myInner.ValueScaleSystemDragOver += new ValueScaleSystemDragOver(this.OnInnerValueScaleSystemDragOver);
            this.myInner.ValueScaleSystemDragLeave += new ValueScaleSystemDragLeave(this.OnInnerValueScaleSystemDragLeave);
            this.myInner.ValueScaleSystemDragDrop += new ValueScaleSystemDragDrop(this.OnInnerValueScaleSystemDragDrop);
            this.myInner.TimeScaleSystemDragEnter += new TimeScaleSystemDragEnter(this.OnInnerTimeScaleSystemDragEnter);
            this.myInner.TimeScaleSystemDragOver += new TimeScaleSystemDragOver(this.OnInnerTimeScaleSystemDragOver);
            this.myInner.TimeScaleSystemDragLeave += new TimeScaleSystemDragLeave(this.OnInnerTimeScaleSystemDragLeave);
            this.myInner.TimeScaleSystemDragDrop += new TimeScaleSystemDragDrop(this.OnInnerTimeScaleSystemDragDrop);
            this.myInner.KeyPressValueScale += new KeyPressValueScaleHandler(this.OnInnerKeyPressValueScale);
            this.myInner.KeyUpValueScale += new KeyValueScaleHandler(this.OnInnerKeyUpValueScale);
            this.myInner.KeyDownValueScale += new KeyValueScaleHandler(this.OnInnerKeyDownValueScale);
            this.myInner.KeyPressTimeScale += new KeyPressTimeScaleHandler(this.OnInnerKeyPressTimeScale);
            this.myInner.KeyUpTimeScale += new KeyTimeScaleHandler(this.OnInnerKeyUpTimeScale);
            this.myInner.KeyDownTimeScale += new KeyTimeScaleHandler(this.OnInnerKeyDownTimeScale);
            this.myInner.KeyPressLayerGroup += new KeyPressLayerGroupHandler(this.OnInnerKeyPressLayerGroup);
            this.myInner.KeyUpLayerGroup += new KeyLayerGroupHandler(this.OnInnerKeyUpLayerGroup);
            this.myInner.KeyDownLayerGroup += new KeyLayerGroupHandler(this.OnInnerKeyDownLayerGroup);
            // The six IsInput… events take an IsInputKeyData by ref. The relays keep it as ref all
            // the way to the proxy's subscribers. So a value a subscriber writes into it is what
            // the inner tool sees once its event call returns. A relay that copied it into a local
            // would lose that answer.
            this.myInner.IsLayerGroupInputKeyEvent += new IsLayerGroupInputKeyHandler(this.OnInnerIsLayerGroupInputKeyEvent);
            this.myInner.IsValueScaleInputKeyEvent += new IsValueScaleInputKeyHandler(this.OnInnerIsValueScaleInputKeyEvent);
            this.myInner.IsTimeScaleInputKeyEvent += new IsTimeScaleInputKeyHandler(this.OnInnerIsTimeScaleInputKeyEvent);
            this.myInner.IsLayerGroupInputCharEvent += new IsLayerGroupInputCharHandler(this.OnInnerIsLayerGroupInputCharEvent);
            this.myInner.IsValueScaleInputCharEvent += new IsValueScaleInputCharHandler(this.OnInnerIsValueScaleInputCharEvent);
            this.myInner.IsTimeScaleInputCharEvent += new IsTimeScaleInputCharHandler(this.OnInnerIsTimeScaleInputCharEvent);
            // This is the last subscription. Among these, it is the only one whose handler takes a
            // ValueScale alone, with no event-args object.
            this.myInner.ValueScaleGenerationModificationRequested += new ValueScaleGenerationModificationRequestedHandler(this.OnInnerValueScaleGenerationModificationRequested);
        }

        /// <summary>
        /// Gives callers the wrapped tool itself. Calls made through it go straight to the inner
        /// and skip any override in a subclass of the proxy. Events subscribed on it are raised by
        /// the inner directly, not through this proxy's relays.
        /// </summary>
        public ChartTool Inner 
        { 
            get { return this.myInner; }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Forwards disposal to the inner tool, so disposing the proxy ends the inner as well, and
        /// the proxy in effect owns the tool it wraps. The relays attached in the constructor and
        /// the proxy's own subscriber fields are left as they are. An override that does not call
        /// this base leaves the inner undisposed.
        /// </summary>
        public virtual void Dispose() 
        { 
            this.myInner.Dispose(); 
        }
  
        #endregion

        #region Overridables

        /// <summary>
        /// Window activation and deactivation take no arguments and only forward. An override that
        /// does not call the base keeps the inner tool from hearing of the change.
        /// </summary>
        public virtual void OnContainerWindowActivated() 
        { 
            this.myInner.OnContainerWindowActivated(); 
        }

        public virtual void OnContainerWindowDeactivated() 
        { 
            this.myInner.OnContainerWindowDeactivated(); 
        }

        /// <summary>
        /// The three PaintHook overloads are chosen at compile time by the static type of the first
        /// argument. The TimeScale and ValueScale overloads take a second, scale-specific rendering
        /// context, while the LayerGroup overload takes only the shared RenderingContext. Each
        /// passes the same Graphics to the inner. Anything a subclass draws before the base call
        /// can therefore end up under the inner's drawing, and anything it draws after can end up
        /// on top.
        /// </summary>
        public virtual void PaintHook(TimeScale timeScale, Graphics g, RenderingContext context, TimeScaleRenderingContext context2) 
        { 
            this.myInner.PaintHook(timeScale, g, context, context2); 
        }
        public virtual void PaintHook(ValueScale valueScale, Graphics g, RenderingContext context, ValueScaleRenderingContext context2) 
        {
            this.myInner.PaintHook(valueScale, g, context, context2); 
        }
        
        public virtual void PaintHook(LayerGroup layerGroup, Graphics g, RenderingContext context) 
        {
            this.myInner.PaintHook(layerGroup, g, context); 
        }

        /// <summary>
        /// CreatorType keeps no state in the proxy. The getter reads the inner's property and the
        /// setter writes it, so a value set through the proxy is visible through Inner, and the
        /// other way round.
        /// </summary>
        public virtual System.Type CreatorType 
        { 
            get { return this.myInner.CreatorType; } 
            set { this.myInner.CreatorType = value; }
        }

        /// <summary>
        /// Returns whatever object the inner reports as manipulated, null included. The proxy adds
        /// no check of its own.
        /// </summary>
        public virtual DalleZo.Avalanche.Charts.ManipulableObject GetManipulatedObject() { return this.myInner.GetManipulatedObject(); }
        /// <summary>
        /// The System drag members follow Windows Forms drag-and-drop for each area. Enter, Over
        /// and Drop receive DragEventArgs, whose Effect a handler can set, and Leave receives plain
        /// EventArgs. The same args object is forwarded, so an override can read or change Effect
        /// before or after calling the base, and whichever write comes last stands.
        /// </summary>
        public virtual void OnTimeScaleSystemDragDrop(TimeScale timeScale, DragEventArgs args) { this.myInner.OnTimeScaleSystemDragDrop(timeScale, args); }
        public virtual void OnTimeScaleSystemDragLeave(TimeScale timeScale, EventArgs args) { this.myInner.OnTimeScaleSystemDragLeave(timeScale, args); }
        public virtual void OnTimeScaleSystemDragOver (TimeScale timeScale, DragEventArgs args) { this.myInner.OnTimeScaleSystemDragOver(timeScale, args); }
        public virtual void OnTimeScaleSystemDragEnter(TimeScale timeScale, DragEventArgs args) { this.myInner.OnTimeScaleSystemDragEnter(timeScale, args); }
        /// <summary>
        /// The value-scale system drag members forward in exactly the same way as the time-scale
        /// ones above, with the ValueScale passed through untouched.
        /// </summary>
        public virtual void OnValueScaleSystemDragDrop(ValueScale valueScale, DragEventArgs args) { this.myInner.OnValueScaleSystemDragDrop(valueScale, args); }
        public virtual void OnValueScaleSystemDragLeave(ValueScale valueScale, EventArgs args) { this.myInner.OnValueScaleSystemDragLeave(valueScale, args); }
        public virtual void OnValueScaleSystemDragOver (ValueScale valueScale, DragEventArgs args) { this.myInner.OnValueScaleSystemDragOver(valueScale, args); }
        public virtual void OnValueScaleSystemDragEnter(ValueScale valueScale, DragEventArgs args) { this.myInner.OnValueScaleSystemDragEnter(valueScale, args); }
        public virtual void OnLayerGroupSystemDragDrop(LayerGroup layerGroup, DragEventArgs args) { this.myInner.OnLayerGroupSystemDragDrop(layerGroup, args); }
        public virtual void OnLayerGroupSystemDragLeave(LayerGroup layerGroup, EventArgs args) { this.myInner.OnLayerGroupSystemDragLeave(layerGroup, args); }
        public virtual void OnLayerGroupSystemDragOver (LayerGroup layerGroup, DragEventArgs args) { this.myInner.OnLayerGroupSystemDragOver(layerGroup, args); }
        public virtual void OnLayerGroupSystemDragEnter(LayerGroup layerGroup, DragEventArgs args) { this.myInner.OnLayerGroupSystemDragEnter(layerGroup, args); }
        /// <summary>
        /// Only the layer group has a system drag start in this list. Unlike the other system drag
        /// members, it takes MouseEventArgs instead of DragEventArgs.
        /// </summary>
        public virtual void OnLayerGroupSystemDragStart(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnLayerGroupSystemDragStart(layerGroup, args);}
        /// <summary>
        /// The pane is identified by number only, and an override receives the same Int32 the inner
        /// would.
        /// </summary>
        public virtual void OnPaneDeleted(System.Int32 paneNumber) { this.myInner.OnPaneDeleted(paneNumber); }

        /// <summary>
        /// Five OnContextMenu overloads cover the value scale, the time scale, two kinds of header
        /// cell and the layer group, chosen by the static type of the first argument. A
        /// HeaderCellWithAssociatedVisualObject and a HeaderCellWithAssociatedGenerationSettings
        /// reach different overloads. This matches the separate ContextMenuOpeningBy… events
        /// relayed further down.
        /// </summary>
        public virtual void OnContextMenu(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnContextMenu(valueScale, args); }
        public virtual void OnContextMenu(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnContextMenu(timeScale, args); }
        public virtual void OnContextMenu(HeaderCellWithAssociatedVisualObject cell, MouseEventArgs args) { this.myInner.OnContextMenu(cell, args); }
        public virtual void OnContextMenu(HeaderCellWithAssociatedGenerationSettings cell, MouseEventArgs args) { this.myInner.OnContextMenu(cell, args); }
        public virtual void OnContextMenu(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnContextMenu(layerGroup, args); }

        /// <summary>
        /// The user has pressed Tab or Shift-Tab to arrive at this control, from some other control.
        /// </summary>
        public virtual void OnControlEnteredByTabOrShiftTab(LayerGroup layerGroup, bool shift) { this.myInner.OnControlEnteredByTabOrShiftTab(layerGroup, shift); }
        /// <summary>
        /// The bool is the shift flag, so true means arrival by Shift-Tab. The value-scale and
        /// time-scale overloads sit beside the layer-group one above and forward in the same way.
        /// </summary>
        public virtual void OnControlEnteredByTabOrShiftTab(ValueScale valueScale, bool shift) { this.myInner.OnControlEnteredByTabOrShiftTab(valueScale, shift); }
        public virtual void OnControlEnteredByTabOrShiftTab(TimeScale timeScale, bool shift) { this.myInner.OnControlEnteredByTabOrShiftTab(timeScale, shift); }

        /// <summary>
        /// The IsInput… queries return the inner's answer unchanged. Overriding one lets a subclass
        /// claim or release a key or character for one area: return a fixed result for the keys it
        /// cares about and call the base for the rest. The layer-group pair is named
        /// IsLayerInputChar and IsLayerInputKey.
        /// </summary>
        public virtual bool IsTimeScaleInputChar(TimeScale timeScale, char c) { return this.myInner.IsTimeScaleInputChar(timeScale, c); }
        public virtual bool IsTimeScaleInputKey(TimeScale timeScale, Keys k) { return this.myInner.IsTimeScaleInputKey(timeScale, k); }
        public virtual bool IsValueScaleInputChar(ValueScale valueScale, char c) { return this.myInner.IsValueScaleInputChar(valueScale, c); }
        public virtual bool IsValueScaleInputKey(ValueScale valueScale, Keys k) { return this.myInner.IsValueScaleInputKey(valueScale, k); }
        public virtual bool IsLayerInputChar(LayerGroup layerGroup, char c) { return this.myInner.IsLayerInputChar(layerGroup, c); }
        public virtual bool IsLayerInputKey(LayerGroup layerGroup, Keys k) { return this.myInner.IsLayerInputKey(layerGroup, k); }

        /// <summary>
        /// HeaderCell input covers keys and mouse only; there is no click or double-click overload
        /// for cells in this list. The key members pass on the same KeyEventArgs or
        /// KeyPressEventArgs object. If an override sets Handled before calling the base, the inner
        /// sees that change on that object.
        /// </summary>
        public virtual void OnKeyUp(HeaderCell cell, KeyEventArgs key) { this.myInner.OnKeyUp(cell, key); }
        public virtual void OnKeyPress(HeaderCell cell, KeyPressEventArgs key) { this.myInner.OnKeyPress(cell, key); }
        public virtual void OnKeyDown(HeaderCell cell, KeyEventArgs key) { this.myInner.OnKeyDown(cell, key); }
        public virtual void OnMouseLeave(HeaderCell cell, EventArgs args) { this.myInner.OnMouseLeave(cell, args); }
        public virtual void OnMouseWheel(HeaderCell cell, MouseEventArgs args) { this.myInner.OnMouseWheel(cell, args); }
        public virtual void OnMouseHover(HeaderCell cell, EventArgs args) { this.myInner.OnMouseHover(cell, args); }
        public virtual void OnMouseMove(HeaderCell cell, MouseEventArgs args) { this.myInner.OnMouseMove(cell, args); }
        public virtual void OnMouseUp(HeaderCell cell, MouseEventArgs args) { this.myInner.OnMouseUp(cell, args); }
        public virtual void OnMouseDown(HeaderCell cell, MouseEventArgs args) { this.myInner.OnMouseDown(cell, args); }
        public virtual void OnMouseEnter(HeaderCell cell, EventArgs args) { this.myInner.OnMouseEnter(cell, args); }

        /// <summary>
        /// The layer-group block repeats the header-cell set of ten key and mouse members with a
        /// LayerGroup as the target. Click and double-click for layer groups follow just below.
        /// </summary>
        public virtual void OnKeyUp(LayerGroup layerGroup, KeyEventArgs key) { this.myInner.OnKeyUp(layerGroup, key); }
        public virtual void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key) { this.myInner.OnKeyPress(layerGroup, key); }
        public virtual void OnKeyDown(LayerGroup layerGroup, KeyEventArgs key) { this.myInner.OnKeyDown(layerGroup, key); }
        public virtual void OnMouseLeave(LayerGroup layerGroup, EventArgs args) { this.myInner.OnMouseLeave(layerGroup, args); }
        public virtual void OnMouseWheel(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnMouseWheel(layerGroup, args); }
        public virtual void OnMouseHover(LayerGroup layerGroup, EventArgs args) { this.myInner.OnMouseHover(layerGroup, args); }
        public virtual void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnMouseMove(layerGroup, args); }
        public virtual void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnMouseUp(layerGroup, args); }
        public virtual void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnMouseDown(layerGroup, args); }
        public virtual void OnMouseEnter(LayerGroup layerGroup, EventArgs args) { this.myInner.OnMouseEnter(layerGroup, args); }

        /// <summary>
        /// OnDoubleClick has a LayerObject overload. It is the only member here that targets a
        /// single layer object rather than a group, scale or cell.
        /// </summary>
        public virtual void OnDoubleClick(LayerObject layerObject, MouseEventArgs args) { this.myInner.OnDoubleClick(layerObject, args); }
        public virtual void OnDoubleClick(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnDoubleClick(layerGroup, args); }
        public virtual void OnClick(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnClick(layerGroup, args); }

        /// <summary>
        /// The value-scale block carries the same ten key and mouse members, followed by click and
        /// double-click. Each forwards its ValueScale and args untouched.
        /// </summary>
        public virtual void OnKeyUp(ValueScale valueScale, KeyEventArgs key) { this.myInner.OnKeyUp(valueScale, key); }
        public virtual void OnKeyPress(ValueScale valueScale, KeyPressEventArgs key) { this.myInner.OnKeyPress(valueScale, key); }
        public virtual void OnKeyDown(ValueScale valueScale, KeyEventArgs key) { this.myInner.OnKeyDown(valueScale, key); }
        public virtual void OnMouseLeave(ValueScale valueScale, EventArgs args) { this.myInner.OnMouseLeave(valueScale, args); }
        public virtual void OnMouseWheel(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnMouseWheel(valueScale, args); }
        public virtual void OnMouseHover(ValueScale valueScale, EventArgs args) { this.myInner.OnMouseHover(valueScale, args); }
        public virtual void OnMouseMove(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnMouseMove(valueScale, args); }
        public virtual void OnMouseUp(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnMouseUp(valueScale, args); }
        public virtual void OnMouseDown(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnMouseDown(valueScale, args); }
        public virtual void OnMouseEnter(ValueScale valueScale, EventArgs args) { this.myInner.OnMouseEnter(valueScale, args); }

        public virtual void OnDoubleClick(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnDoubleClick(valueScale, args); }
        public virtual void OnClick(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnClick(valueScale, args); }

        /// <summary>
        /// The time-scale block mirrors the value-scale block member for member, with a TimeScale
        /// in place of the ValueScale.
        /// </summary>
        public virtual void OnKeyUp(TimeScale timeScale, KeyEventArgs key) { this.myInner.OnKeyUp(timeScale, key); }
        public virtual void OnKeyPress(TimeScale timeScale, KeyPressEventArgs key) { this.myInner.OnKeyPress(timeScale, key); }
        public virtual void OnKeyDown(TimeScale timeScale, KeyEventArgs key) { this.myInner.OnKeyDown(timeScale, key); }
        public virtual void OnMouseLeave(TimeScale timeScale, EventArgs args) { this.myInner.OnMouseLeave(timeScale, args); }
        public virtual void OnMouseWheel(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnMouseWheel(timeScale, args); }
        public virtual void OnMouseHover(TimeScale timeScale, EventArgs args) { this.myInner.OnMouseHover(timeScale, args); }
        public virtual void OnMouseMove(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnMouseMove(timeScale, args); }
        public virtual void OnMouseUp(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnMouseUp(timeScale, args); }
        public virtual void OnMouseDown(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnMouseDown(timeScale, args); }
        public virtual void OnMouseEnter(TimeScale timeScale, EventArgs args) { this.myInner.OnMouseEnter(timeScale, args); }

        public virtual void OnDoubleClick(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnDoubleClick(timeScale, args); }
        public virtual void OnClick(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnClick(timeScale, args); }

        /// <summary>
        /// Each area has CanDrag, OnDragStart, OnDrag, OnDragEnd and OnDragInterrupted. Only
        /// OnDragInterrupted takes plain EventArgs. The proxy keeps no drag state, so any
        /// bookkeeping lives in the inner. An override that blocks one of these calls but lets the
        /// others through changes which steps the inner receives.
        /// </summary>
        public virtual void OnDragInterrupted(LayerGroup layerGroup, EventArgs args) { this.myInner.OnDragInterrupted(layerGroup, args); }
        public virtual void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnDragEnd(layerGroup, args); }
        public virtual void OnDrag(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnDrag(layerGroup, args); }
        public virtual void OnDragStart(LayerGroup layerGroup, MouseEventArgs args) { this.myInner.OnDragStart(layerGroup, args); }
        /// <summary>
        /// Returns the inner's ECanDrag value unchanged. Overriding only this member lets a
        /// subclass decide whether a layer-group drag may begin, without touching the drag steps
        /// that follow.
        /// </summary>
        public virtual ECanDrag CanDrag(LayerGroup layerGroup, MouseEventArgs args) { return this.myInner.CanDrag(layerGroup, args); }

        public virtual void OnDragInterrupted(ValueScale valueScale, EventArgs args) { this.myInner.OnDragInterrupted(valueScale, args); }
        public virtual void OnDragEnd(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnDragEnd(valueScale, args); }
        public virtual void OnDrag(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnDrag(valueScale, args); }
        public virtual void OnDragStart(ValueScale valueScale, MouseEventArgs args) { this.myInner.OnDragStart(valueScale, args); }
        public virtual ECanDrag CanDrag(ValueScale valueScale, MouseEventArgs args) { return this.myInner.CanDrag(valueScale, args); }

        public virtual void OnDragInterrupted(TimeScale timeScale, EventArgs args) { this.myInner.OnDragInterrupted(timeScale, args); }
        public virtual void OnDragEnd(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnDragEnd(timeScale, args); }
        public virtual void OnDrag(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnDrag(timeScale, args); }
        public virtual void OnDragStart(TimeScale timeScale, MouseEventArgs args) { this.myInner.OnDragStart(timeScale, args); }
        public virtual ECanDrag CanDrag(TimeScale timeScale, MouseEventArgs args) { return this.myInner.CanDrag(timeScale, args); }

        /// <summary>
        /// Selection changes take no arguments and only forward to the inner.
        /// </summary>
        public virtual void OnDeselected() { this.myInner.OnDeselected(); }
        public virtual void OnSelected() { this.myInner.OnSelected(); }

        /// <summary>
        /// This is a call into the inner about a value scale's generation. The
        /// ValueScaleGenerationModificationRequested event further down is a separate path, on
        /// which the inner raises a request and the proxy relays it outward.
        /// </summary>
        public virtual void OnGenerationModificationRequested(ValueScale valueScale) { this.myInner.OnGenerationModificationRequested(valueScale); }

        #endregion

        #region Handler overriders

        /// <summary>
        /// Each proxy event uses explicit add and remove accessors over a private field.
        /// Subscribers added here are stored in that field of the proxy and are not passed to the
        /// inner. They hear the event only when the inner raises its own event and the relay below
        /// calls them.
        /// </summary>
        public event ContextMenuOpeningByLayerGroup ContextMenuOpeningByLayerGroup
        {
            // Delegate.Combine treats a null field as empty, so the first subscriber becomes the
            // field itself. Adding the same handler twice stores it twice, and it then runs twice
            // per event. Adding null leaves the field unchanged.
            add { this.myContextMenuOpeningByLayerGroup = (ContextMenuOpeningByLayerGroup)System.Delegate.Combine(this.myContextMenuOpeningByLayerGroup, value); }
            // Delegate.Remove takes out the last occurrence of the handler and returns null once
            // nothing is left, which is why the relay checks for null. Removing a handler that was
            // never added returns the field as it was, without an error.
            remove { this.myContextMenuOpeningByLayerGroup = (ContextMenuOpeningByLayerGroup)System.Delegate.Remove(this.myContextMenuOpeningByLayerGroup, value); }
        }

        /// <summary>
        /// Called by the inner tool when it raises its ContextMenuOpeningByLayerGroup event. The
        /// same LayerGroup and MouseEventArgs reach the proxy's subscribers, so they see exactly
        /// what the inner raised; the proxy is not passed as a source.
        /// </summary>
        private void OnInnerContextMenuOpeningByLayerGroup(LayerGroup layerGroup, MouseEventArgs args) 
        { 
            // With no subscribers the field is null, and invoking it would throw. So the event is
            // dropped instead. Every relay below follows this same check-then-invoke pattern.
            if (this.myContextMenuOpeningByLayerGroup != null) 
            { 
                // Subscribers run in the order they were added, on the thread that raised the
                // event in the inner. An exception from one subscriber stops the remaining ones
                // and propagates back into the inner's raising code.
                this.myContextMenuOpeningByLayerGroup(layerGroup, args); 
            }
        }

        public event ContextMenuOpeningByHeaderCell ContextMenuOpeningByHeaderCell
        {
            add { this.myContextMenuOpeningByHeaderCell = (ContextMenuOpeningByHeaderCell)System.Delegate.Combine(this.myContextMenuOpeningByHeaderCell, value); }
            remove { this.myContextMenuOpeningByHeaderCell = (ContextMenuOpeningByHeaderCell)System.Delegate.Remove(this.myContextMenuOpeningByHeaderCell, value); }
        }

        /// <summary>
        /// Only cells with an associated visual object arrive here. Cells with associated
        /// generation settings have their own event and relay next.
        /// </summary>
        private void OnInnerContextMenuOpeningByHeaderCell(HeaderCellWithAssociatedVisualObject cell, MouseEventArgs args) 
        { 
            if (this.myContextMenuOpeningByHeaderCell != null) 
            { 
                this.myContextMenuOpeningByHeaderCell(cell, args); 
            }
        }

        public event ContextMenuOpeningByGenerationSettingsHeaderCell ContextMenuOpeningByGenerationSettingsHeaderCell
        {
            add { this.myContextMenuOpeningByGenerationSettingsHeaderCell = (ContextMenuOpeningByGenerationSettingsHeaderCell)System.Delegate.Combine(this.myContextMenuOpeningByGenerationSettingsHeaderCell, value); }
            remove { this.myContextMenuOpeningByGenerationSettingsHeaderCell = (ContextMenuOpeningByGenerationSettingsHeaderCell)System.Delegate.Remove(this.myContextMenuOpeningByGenerationSettingsHeaderCell, value); }
        }

        private void OnInnerContextMenuOpeningByGenerationSettingsHeaderCell(HeaderCellWithAssociatedGenerationSettings cell, MouseEventArgs args) 
        { 
            if (this.myContextMenuOpeningByGenerationSettingsHeaderCell != null) 
            { 
                this.myContextMenuOpeningByGenerationSettingsHeaderCell(cell, args); 
            }
        }

        public event ContextMenuOpeningByTimeScale ContextMenuOpeningByTimeScale
        {
            add { this.myContextMenuOpeningByTimeScale = (ContextMenuOpeningByTimeScale)System.Delegate.Combine(this.myContextMenuOpeningByTimeScale, value); }
            remove { this.myContextMenuOpeningByTimeScale = (ContextMenuOpeningByTimeScale)System.Delegate.Remove(this.myContextMenuOpeningByTimeScale, value); }
        }

        private void OnInnerContextMenuOpeningByTimeScale(TimeScale timeScale, MouseEventArgs args) 
        { 
            if (this.myContextMenuOpeningByTimeScale != null) 
            { 
                this.myContextMenuOpeningByTimeScale(timeScale, args); 
            }
        }

        public event ContextMenuOpeningByValueScale ContextMenuOpeningByValueScale
        {
            add { this.myContextMenuOpeningByValueScale = (ContextMenuOpeningByValueScale)System.Delegate.Combine(this.myContextMenuOpeningByValueScale, value); }
            remove { this.myContextMenuOpeningByValueScale = (ContextMenuOpeningByValueScale)System.Delegate.Remove(this.myContextMenuOpeningByValueScale, value); }
        }

        private void OnInnerContextMenuOpeningByValueScale(ValueScale valueScale, MouseEventArgs args) 
        { 
            if (this.myContextMenuOpeningByValueScale != null) 
            { 
                this.myContextMenuOpeningByValueScale(valueScale, args); 
            }
        }

        /// <summary>
        /// PaneDeleted uses the same accessor pattern. Its relay passes on only the deleted pane's
        /// number.
        /// </summary>
        public event PaneDeleted PaneDeleted
        {
            add { this.myPaneDeleted = (PaneDeleted)System.Delegate.Combine(this.myPaneDeleted, value); }
            remove { this.myPaneDeleted = (PaneDeleted)System.Delegate.Remove(this.myPaneDeleted, value); }
        }

        private void OnInnerPaneDeleted(System.Int32 paneNumber) 
        { 
            if (this.myPaneDeleted != null) 
            { 
                this.myPaneDeleted(paneNumber); 
            }
        }

        /// <summary>
        /// The system drag events come in three families, for layer group, value scale and time
        /// scale. Each event has its own delegate type and field. Only the layer-group family has a
        /// DragStart, and it carries MouseEventArgs.
        /// </summary>
        public event LayerGroupSystemDragStart LayerGroupSystemDragStart
        {
            add { this.myLayerGroupSystemDragStart = (LayerGroupSystemDragStart)System.Delegate.Combine(this.myLayerGroupSystemDragStart, value); }
            remove { this.myLayerGroupSystemDragStart = (LayerGroupSystemDragStart)System.Delegate.Remove(this.myLayerGroupSystemDragStart, value); }
        }

        private void OnInnerLayerGroupSystemDragStart(LayerGroup layerGroup, MouseEventArgs args) 
        { 
            if (this.myLayerGroupSystemDragStart != null) 
            { 
                this.myLayerGroupSystemDragStart(layerGroup, args); 
            }
        }

        public event LayerGroupSystemDragEnter LayerGroupSystemDragEnter
        {
            add { this.myLayerGroupSystemDragEnter = (LayerGroupSystemDragEnter)System.Delegate.Combine(this.myLayerGroupSystemDragEnter, value); }
            remove { this.myLayerGroupSystemDragEnter = (LayerGroupSystemDragEnter)System.Delegate.Remove(this.myLayerGroupSystemDragEnter, value); }
        }

        /// <summary>
        /// The DragEventArgs instance is shared between the inner and the proxy's subscribers. So
        /// an Effect a subscriber sets is visible to the inner once the relay returns.
        /// </summary>
        private void OnInnerLayerGroupSystemDragEnter(LayerGroup layerGroup, DragEventArgs args) 
        { 
            if (this.myLayerGroupSystemDragEnter != null) 
            { 
                this.myLayerGroupSystemDragEnter(layerGroup, args); 
            }
        }

        public event LayerGroupSystemDragOver LayerGroupSystemDragOver
        {
            add { this.myLayerGroupSystemDragOver = (LayerGroupSystemDragOver)System.Delegate.Combine(this.myLayerGroupSystemDragOver, value); }
            remove { this.myLayerGroupSystemDragOver = (LayerGroupSystemDragOver)System.Delegate.Remove(this.myLayerGroupSystemDragOver, value); }
        }

        private void OnInnerLayerGroupSystemDragOver(LayerGroup layerGroup, DragEventArgs args) 
        { 
            if (this.myLayerGroupSystemDragOver != null) 
            { 
                this.myLayerGroupSystemDragOver(layerGroup, args); 
            }
        }

        public event LayerGroupSystemDragLeave LayerGroupSystemDragLeave
        {
            add { this.myLayerGroupSystemDragLeave = (LayerGroupSystemDragLeave)System.Delegate.Combine(this.myLayerGroupSystemDragLeave, value); }
            remove { this.myLayerGroupSystemDragLeave = (LayerGroupSystemDragLeave)System.Delegate.Remove(this.myLayerGroupSystemDragLeave, value); }
        }

        private void OnInnerLayerGroupSystemDragLeave(LayerGroup layerGroup, EventArgs args) 
        { 
            if (this.myLayerGroupSystemDragLeave != null) 
            { 
                this.myLayerGroupSystemDragLeave(layerGroup, args); 
            }
        }

        public event LayerGroupSystemDragDrop LayerGroupSystemDragDrop
        {
            add { this.myLayerGroupSystemDragDrop = (LayerGroupSystemDragDrop)System.Delegate.Combine(this.myLayerGroupSystemDragDrop, value); }
            remove { this.myLayerGroupSystemDragDrop = (LayerGroupSystemDragDrop)System.Delegate.Remove(this.myLayerGroupSystemDragDrop, value); }
        }

        private void OnInnerLayerGroupSystemDragDrop(LayerGroup layerGroup, DragEventArgs args) 
        { 
            if (this.myLayerGroupSystemDragDrop != null) 
            { 
                this.myLayerGroupSystemDragDrop(layerGroup, args); 
            }
        }

        /// <summary>
        /// The value-scale drag relays behave like the layer-group ones above, and the same
        /// shared-args rule applies to Effect.
        /// </summary>
        public event ValueScaleSystemDragEnter ValueScaleSystemDragEnter
        {
            add { this.myValueScaleSystemDragEnter = (ValueScaleSystemDragEnter)System.Delegate.Combine(this.myValueScaleSystemDragEnter, value); }
            remove { this.myValueScaleSystemDragEnter = (ValueScaleSystemDragEnter)System.Delegate.Remove(this.myValueScaleSystemDragEnter, value); }
        }

        private void OnInnerValueScaleSystemDragEnter(ValueScale valueScale, DragEventArgs args) 
        { 
            if (this.myValueScaleSystemDragEnter != null) 
            { 
                this.myValueScaleSystemDragEnter(valueScale, args); 
            }
        }

        public event ValueScaleSystemDragOver ValueScaleSystemDragOver
        {
            add { this.myValueScaleSystemDragOver = (ValueScaleSystemDragOver)System.Delegate.Combine(this.myValueScaleSystemDragOver, value); }
            remove { this.myValueScaleSystemDragOver = (ValueScaleSystemDragOver)System.Delegate.Remove(this.myValueScaleSystemDragOver, value); }
        }

        private void OnInnerValueScaleSystemDragOver(ValueScale valueScale, DragEventArgs args) 
        { 
            if (this.myValueScaleSystemDragOver != null) 
            { 
                this.myValueScaleSystemDragOver(valueScale, args); 
            }
        }

        public event ValueScaleSystemDragLeave ValueScaleSystemDragLeave
        {
            add { this.myValueScaleSystemDragLeave = (ValueScaleSystemDragLeave)System.Delegate.Combine(this.myValueScaleSystemDragLeave, value); }
            remove { this.myValueScaleSystemDragLeave = (ValueScaleSystemDragLeave)System.Delegate.Remove(this.myValueScaleSystemDragLeave, value); }
        }

        private void OnInnerValueScaleSystemDragLeave(ValueScale valueScale, EventArgs args) 
        { 
            if (this.myValueScaleSystemDragLeave != null) 
            { 
                this.myValueScaleSystemDragLeave(valueScale, args); 
            }
        }

        public event ValueScaleSystemDragDrop ValueScaleSystemDragDrop
        {
            add { this.myValueScaleSystemDragDrop = (ValueScaleSystemDragDrop)System.Delegate.Combine(this.myValueScaleSystemDragDrop, value); }
            remove { this.myValueScaleSystemDragDrop = (ValueScaleSystemDragDrop)System.Delegate.Remove(this.myValueScaleSystemDragDrop, value); }
        }

        private void OnInnerValueScaleSystemDragDrop(ValueScale valueScale, DragEventArgs args) 
        { 
            if (this.myValueScaleSystemDragDrop != null) 
            { 
                this.myValueScaleSystemDragDrop(valueScale, args); 
            }
        }

        /// <summary>
        /// The time-scale drag relays complete the third family and follow the same pattern.
        /// </summary>
        public event TimeScaleSystemDragEnter TimeScaleSystemDragEnter
        {
            add { this.myTimeScaleSystemDragEnter = (TimeScaleSystemDragEnter)System.Delegate.Combine(this.myTimeScaleSystemDragEnter, value); }
            remove { this.myTimeScaleSystemDragEnter = (TimeScaleSystemDragEnter)System.Delegate.Remove(this.myTimeScaleSystemDragEnter, value); }
        }

        private void OnInnerTimeScaleSystemDragEnter(TimeScale timeScale, DragEventArgs args) 
        { 
            if (this.myTimeScaleSystemDragEnter != null) 
            { 
                this.myTimeScaleSystemDragEnter(timeScale, args); 
            }
        }

        public event TimeScaleSystemDragOver TimeScaleSystemDragOver
        {
            add { this.myTimeScaleSystemDragOver = (TimeScaleSystemDragOver)System.Delegate.Combine(this.myTimeScaleSystemDragOver, value); }
            remove { this.myTimeScaleSystemDragOver = (TimeScaleSystemDragOver)System.Delegate.Remove(this.myTimeScaleSystemDragOver, value); }
        }

        private void OnInnerTimeScaleSystemDragOver(TimeScale timeScale, DragEventArgs args) 
        { 
            if (this.myTimeScaleSystemDragOver != null) 
            { 
                this.myTimeScaleSystemDragOver(timeScale, args); 
            }
        }

        public event TimeScaleSystemDragLeave TimeScaleSystemDragLeave
        {
            add { this.myTimeScaleSystemDragLeave = (TimeScaleSystemDragLeave)System.Delegate.Combine(this.myTimeScaleSystemDragLeave, value); }
            remove { this.myTimeScaleSystemDragLeave = (TimeScaleSystemDragLeave)System.Delegate.Remove(this.myTimeScaleSystemDragLeave, value); }
        }

        private void OnInnerTimeScaleSystemDragLeave(TimeScale timeScale, EventArgs args) 
        { 
            if (this.myTimeScaleSystemDragLeave != null) 
            { 
                this.myTimeScaleSystemDragLeave(timeScale, args); 
            }
        }

        public event TimeScaleSystemDragDrop TimeScaleSystemDragDrop
        {
            add { this.myTimeScaleSystemDragDrop = (TimeScaleSystemDragDrop)System.Delegate.Combine(this.myTimeScaleSystemDragDrop, value); }
            remove { this.myTimeScaleSystemDragDrop = (TimeScaleSystemDragDrop)System.Delegate.Remove(this.myTimeScaleSystemDragDrop, value); }
        }

        private void OnInnerTimeScaleSystemDragDrop(TimeScale timeScale, DragEventArgs args) 
        { 
            if (this.myTimeScaleSystemDragDrop != null) 
            { 
                this.myTimeScaleSystemDragDrop(timeScale, args); 
            }
        }

        /// <summary>
        /// KeyPress events pass KeyPressEventArgs, and KeyUp and KeyDown pass KeyEventArgs. For one
        /// area, KeyUp and KeyDown share a delegate type but keep separate fields, so a handler
        /// added to KeyUpValueScale does not hear KeyDownValueScale.
        /// </summary>
        public event KeyPressValueScaleHandler KeyPressValueScale
        {
            add { this.myKeyPressValueScale = (KeyPressValueScaleHandler)System.Delegate.Combine(this.myKeyPressValueScale, value); }
            remove { this.myKeyPressValueScale = (KeyPressValueScaleHandler)System.Delegate.Remove(this.myKeyPressValueScale, value); }
        }

        /// <summary>
        /// Setting Handled or KeyChar in a subscriber changes the same KeyPressEventArgs object the
        /// inner passed in, so the inner can read it back afterwards.
        /// </summary>
        private void OnInnerKeyPressValueScale(ValueScale valueScale, KeyPressEventArgs e)
        {
            if (this.myKeyPressValueScale != null)
            {
                this.myKeyPressValueScale(valueScale, e);
            }
        }

        public event KeyValueScaleHandler KeyUpValueScale
        {
            add { this.myKeyUpValueScale = (KeyValueScaleHandler)System.Delegate.Combine(this.myKeyUpValueScale, value); }
            remove { this.myKeyUpValueScale = (KeyValueScaleHandler)System.Delegate.Remove(this.myKeyUpValueScale, value); }
        }

        private void OnInnerKeyUpValueScale(ValueScale valueScale, KeyEventArgs e)
        {
            if (this.myKeyUpValueScale != null)
            {
                this.myKeyUpValueScale(valueScale, e);
            }
        }

        public event KeyValueScaleHandler KeyDownValueScale
        {
            add { this.myKeyDownValueScale = (KeyValueScaleHandler)System.Delegate.Combine(this.myKeyDownValueScale, value); }
            remove { this.myKeyDownValueScale = (KeyValueScaleHandler)System.Delegate.Remove(this.myKeyDownValueScale, value); }
        }

        private void OnInnerKeyDownValueScale(ValueScale valueScale, KeyEventArgs e)
        {
            if (this.myKeyDownValueScale != null)
            {
                this.myKeyDownValueScale(valueScale, e);
            }
        }

        public event KeyPressTimeScaleHandler KeyPressTimeScale
        {
            add { this.myKeyPressTimeScale = (KeyPressTimeScaleHandler)System.Delegate.Combine(this.myKeyPressTimeScale, value); }
            remove { this.myKeyPressTimeScale = (KeyPressTimeScaleHandler)System.Delegate.Remove(this.myKeyPressTimeScale, value); }
        }

        private void OnInnerKeyPressTimeScale(TimeScale timeScale, KeyPressEventArgs e)
        {
            if (this.myKeyPressTimeScale != null)
            {
                this.myKeyPressTimeScale(timeScale, e);
            }
        }

        public event KeyTimeScaleHandler KeyUpTimeScale
        {
            add { this.myKeyUpTimeScale = (KeyTimeScaleHandler)System.Delegate.Combine(this.myKeyUpTimeScale, value); }
            remove { this.myKeyUpTimeScale = (KeyTimeScaleHandler)System.Delegate.Remove(this.myKeyUpTimeScale, value); }
        }

        /// <summary>
        /// The parameter, here and in the next relay, is the TimeScale that
        /// raised the event.
        /// </summary>
        private void OnInnerKeyUpTimeScale(TimeScale timeScale, KeyEventArgs e)
        {
            if (this.myKeyUpTimeScale != null)
            {
                this.myKeyUpTimeScale(timeScale, e);
            }
        }

        public event KeyTimeScaleHandler KeyDownTimeScale
        {
            add { this.myKeyDownTimeScale = (KeyTimeScaleHandler)System.Delegate.Combine(this.myKeyDownTimeScale, value); }
            remove { this.myKeyDownTimeScale = (KeyTimeScaleHandler)System.Delegate.Remove(this.myKeyDownTimeScale, value); }
        }

        private void OnInnerKeyDownTimeScale(TimeScale timeScale, KeyEventArgs e)
        {
            if (this.myKeyDownTimeScale != null)
            {
                this.myKeyDownTimeScale(timeScale, e);
            }
        }

        public event KeyPressLayerGroupHandler KeyPressLayerGroup
        {
            add { this.myKeyPressLayerGroup = (KeyPressLayerGroupHandler)System.Delegate.Combine(this.myKeyPressLayerGroup, value); }
            remove { this.myKeyPressLayerGroup = (KeyPressLayerGroupHandler)System.Delegate.Remove(this.myKeyPressLayerGroup, value); }
        }

        private void OnInnerKeyPressLayerGroup(LayerGroup layerGroup, KeyPressEventArgs e)
        {
            if (this.myKeyPressLayerGroup != null)
            {
                this.myKeyPressLayerGroup(layerGroup, e);
            }
        }

        public event KeyLayerGroupHandler KeyUpLayerGroup
        {
            add { this.myKeyUpLayerGroup = (KeyLayerGroupHandler)System.Delegate.Combine(this.myKeyUpLayerGroup, value); }
            remove { this.myKeyUpLayerGroup = (KeyLayerGroupHandler)System.Delegate.Remove(this.myKeyUpLayerGroup, value); }
        }

        private void OnInnerKeyUpLayerGroup(LayerGroup layerGroup, KeyEventArgs e)
        {
            if (this.myKeyUpLayerGroup != null)
            {
                this.myKeyUpLayerGroup(layerGroup, e);
            }
        }

        public event KeyLayerGroupHandler KeyDownLayerGroup
        {
            add { this.myKeyDownLayerGroup = (KeyLayerGroupHandler)System.Delegate.Combine(this.myKeyDownLayerGroup, value); }
            remove { this.myKeyDownLayerGroup = (KeyLayerGroupHandler)System.Delegate.Remove(this.myKeyDownLayerGroup, value); }
        }

        private void OnInnerKeyDownLayerGroup(LayerGroup layerGroup, KeyEventArgs e)
        {
            if (this.myKeyDownLayerGroup != null)
            {
                this.myKeyDownLayerGroup(layerGroup, e);
            }
        }

        /// <summary>
        /// The IsInput… events differ from the rest. Their handlers take the key or character plus
        /// a ref IsInputKeyData, so subscribers can report an answer back to the inner instead of
        /// only observing.
        /// </summary>
        public event IsLayerGroupInputKeyHandler IsLayerGroupInputKeyEvent
        {
            add { this.myIsLayerGroupInputKeyEvent = (IsLayerGroupInputKeyHandler)System.Delegate.Combine(this.myIsLayerGroupInputKeyEvent, value); }
            remove { this.myIsLayerGroupInputKeyEvent = (IsLayerGroupInputKeyHandler)System.Delegate.Remove(this.myIsLayerGroupInputKeyEvent, value); }
        }

        /// <summary>
        /// The parameter has to stay ref here. The relay then forwards the inner's own variable,
        /// not a copy of it.
        /// </summary>
        private void OnInnerIsLayerGroupInputKeyEvent(LayerGroup layerGroup, Keys key, ref IsInputKeyData isInputKey)
        {
            if (this.myIsLayerGroupInputKeyEvent != null)
            {
                // With several subscribers, each receives the same variable in turn, so a later
                // subscriber sees, and can overwrite, what an earlier one wrote. With none,
                // isInputKey returns exactly as the inner passed it.
                this.myIsLayerGroupInputKeyEvent(layerGroup, key, ref isInputKey);
            }
        }

        public event IsValueScaleInputKeyHandler IsValueScaleInputKeyEvent
        {
            add { this.myIsValueScaleInputKeyEvent = (IsValueScaleInputKeyHandler)System.Delegate.Combine(this.myIsValueScaleInputKeyEvent, value); }
            remove { this.myIsValueScaleInputKeyEvent = (IsValueScaleInputKeyHandler)System.Delegate.Remove(this.myIsValueScaleInputKeyEvent, value); }
        }

        /// <summary>
        /// The value-scale and time-scale relays name their first parameter scale instead of
        /// valueScale or timeScale. Their parameter types still match the right delegates.
        /// </summary>
        private void OnInnerIsValueScaleInputKeyEvent(ValueScale scale, Keys key, ref IsInputKeyData isInputKey)
        {
            if (this.myIsValueScaleInputKeyEvent != null)
            {
                this.myIsValueScaleInputKeyEvent(scale, key, ref isInputKey);
            }
        }

        public event IsTimeScaleInputKeyHandler IsTimeScaleInputKeyEvent
        {
            add { this.myIsTimeScaleInputKeyEvent = (IsTimeScaleInputKeyHandler)System.Delegate.Combine(this.myIsTimeScaleInputKeyEvent, value); }
            remove { this.myIsTimeScaleInputKeyEvent = (IsTimeScaleInputKeyHandler)System.Delegate.Remove(this.myIsTimeScaleInputKeyEvent, value); }
        }

        private void OnInnerIsTimeScaleInputKeyEvent(TimeScale scale, Keys key, ref IsInputKeyData isInputKey)
        {
            if (this.myIsTimeScaleInputKeyEvent != null)
            {
                this.myIsTimeScaleInputKeyEvent(scale, key, ref isInputKey);
            }
        }

        public event IsLayerGroupInputCharHandler IsLayerGroupInputCharEvent
        {
            add { this.myIsLayerGroupInputCharEvent = (IsLayerGroupInputCharHandler)System.Delegate.Combine(this.myIsLayerGroupInputCharEvent, value); }
            remove { this.myIsLayerGroupInputCharEvent = (IsLayerGroupInputCharHandler)System.Delegate.Remove(this.myIsLayerGroupInputCharEvent, value); }
        }

        /// <summary>
        /// The char relays take the character as a Char named key. They use the same IsInputKeyData
        /// type as the key relays to hold the answer.
        /// </summary>
        private void OnInnerIsLayerGroupInputCharEvent(LayerGroup layerGroup, Char key, ref IsInputKeyData isInputKey)
        {
            if (this.myIsLayerGroupInputCharEvent != null)
            {
                this.myIsLayerGroupInputCharEvent(layerGroup, key, ref isInputKey);
            }
        }

        public event IsValueScaleInputCharHandler IsValueScaleInputCharEvent
        {
            add { this.myIsValueScaleInputCharEvent = (IsValueScaleInputCharHandler)System.Delegate.Combine(this.myIsValueScaleInputCharEvent, value); }
            remove { this.myIsValueScaleInputCharEvent = (IsValueScaleInputCharHandler)System.Delegate.Remove(this.myIsValueScaleInputCharEvent, value); }
        }

        private void OnInnerIsValueScaleInputCharEvent(ValueScale scale, Char key, ref IsInputKeyData isInputKey)
        {
            if (this.myIsValueScaleInputCharEvent != null)
            {
                this.myIsValueScaleInputCharEvent(scale, key, ref isInputKey);
            }
        }

        public event IsTimeScaleInputCharHandler IsTimeScaleInputCharEvent
        {
            add { this.myIsTimeScaleInputCharEvent = (IsTimeScaleInputCharHandler)System.Delegate.Combine(this.myIsTimeScaleInputCharEvent, value); }
            remove { this.myIsTimeScaleInputCharEvent = (IsTimeScaleInputCharHandler)System.Delegate.Remove(this.myIsTimeScaleInputCharEvent, value); }
        }

        private void OnInnerIsTimeScaleInputCharEvent(TimeScale scale, Char key, ref IsInputKeyData isInputKey)
        {
            if (this.myIsTimeScaleInputCharEvent != null)
            {
                this.myIsTimeScaleInputCharEvent(scale, key, ref isInputKey);
            }
        }

        /// <summary>
        /// Raised through the relay below when the inner raises its own request event for a value
        /// scale. This is separate from the OnGenerationModificationRequested method, which carries
        /// calls the other way, into the inner.
        /// </summary>
        public event ValueScaleGenerationModificationRequestedHandler ValueScaleGenerationModificationRequested
        {
            add { this.myValueScaleGenerationModificationRequested = (ValueScaleGenerationModificationRequestedHandler)System.Delegate.Combine(this.myValueScaleGenerationModificationRequested, value); }
            remove { this.myValueScaleGenerationModificationRequested = (ValueScaleGenerationModificationRequestedHandler)System.Delegate.Remove(this.myValueScaleGenerationModificationRequested, value); }
        }

        /// <summary>
        /// The handler receives only the ValueScale. There is no args object a subscriber could
        /// write into, so this event carries information outward only.
        /// </summary>
        private void OnInnerValueScaleGenerationModificationRequested(ValueScale valueScale)
        {
            if (this.myValueScaleGenerationModificationRequested != null)
            {
                this.myValueScaleGenerationModificationRequested(valueScale);
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Each field holds the combined subscribers of one proxy event and starts as null. These
        /// lists are separate from the inner's: the inner holds the relays, and these fields hold
        /// the handlers the relays call.
        /// </summary>
        private ContextMenuOpeningByLayerGroup myContextMenuOpeningByLayerGroup;
        private ContextMenuOpeningByHeaderCell myContextMenuOpeningByHeaderCell;
        private ContextMenuOpeningByGenerationSettingsHeaderCell myContextMenuOpeningByGenerationSettingsHeaderCell;
        private ContextMenuOpeningByTimeScale myContextMenuOpeningByTimeScale;
        private ContextMenuOpeningByValueScale myContextMenuOpeningByValueScale;
        private PaneDeleted myPaneDeleted;
        private LayerGroupSystemDragStart myLayerGroupSystemDragStart;
        private LayerGroupSystemDragEnter myLayerGroupSystemDragEnter;
        private LayerGroupSystemDragOver myLayerGroupSystemDragOver;
        private LayerGroupSystemDragLeave myLayerGroupSystemDragLeave;
        private LayerGroupSystemDragDrop myLayerGroupSystemDragDrop;
        private ValueScaleSystemDragEnter myValueScaleSystemDragEnter;
        private ValueScaleSystemDragOver myValueScaleSystemDragOver;
        private ValueScaleSystemDragLeave myValueScaleSystemDragLeave;
        private ValueScaleSystemDragDrop myValueScaleSystemDragDrop;
        private TimeScaleSystemDragEnter myTimeScaleSystemDragEnter;
        private TimeScaleSystemDragOver myTimeScaleSystemDragOver;
        private TimeScaleSystemDragLeave myTimeScaleSystemDragLeave;
        private TimeScaleSystemDragDrop myTimeScaleSystemDragDrop;
        private KeyPressValueScaleHandler myKeyPressValueScale;
        private KeyValueScaleHandler myKeyUpValueScale;
        private KeyValueScaleHandler myKeyDownValueScale;
        private KeyPressTimeScaleHandler myKeyPressTimeScale;
        private KeyTimeScaleHandler myKeyUpTimeScale;
        private KeyTimeScaleHandler myKeyDownTimeScale;
        private KeyPressLayerGroupHandler myKeyPressLayerGroup;
        private KeyLayerGroupHandler myKeyUpLayerGroup;
        private KeyLayerGroupHandler myKeyDownLayerGroup;
        private IsLayerGroupInputKeyHandler myIsLayerGroupInputKeyEvent;
        private IsValueScaleInputKeyHandler myIsValueScaleInputKeyEvent;
        private IsTimeScaleInputKeyHandler myIsTimeScaleInputKeyEvent;
        private IsLayerGroupInputCharHandler myIsLayerGroupInputCharEvent;
        private IsValueScaleInputCharHandler myIsValueScaleInputCharEvent;
        private IsTimeScaleInputCharHandler myIsTimeScaleInputCharEvent;
        private ValueScaleGenerationModificationRequestedHandler myValueScaleGenerationModificationRequested;
        /// <summary>
        /// The wrapped tool. readonly fixes it at construction. Every overridable member and
        /// Dispose read it without a null check, since a null inner already fails inside the
        /// constructor.
        /// </summary>
        private readonly ChartTool myInner;

        #endregion
    }
}
