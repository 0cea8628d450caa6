using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

//--------------------------------------------------

namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// Keyboard routing contract. The host asks whether a key or character belongs to the tool
    /// before dispatching it, once for each kind of visual object.
    /// </summary>
    public interface InputInterpreter : IDisposable
    {
        /// <summary>
        /// Specifies whether a given input key is a key associated with the input interpretation of the chart tool.
        /// </summary>
        /// <param name="valueScale">Object on which the key depends</param>
        /// <param name="k">Pressed key</param>
        /// <returns>A value that specifies whether a given input key is a key associated with input interpretation for the chart tool.</returns>
        bool IsValueScaleInputKey(ValueScale valueScale, Keys k);

        /// <summary>
        /// Specifies whether a given input key is a key associated with the input interpretation of the chart tool.
        /// </summary>
        /// <param name="timeScale">Object on which the key depends</param>
        /// <param name="k">Pressed key</param>
        /// <returns>A value that specifies whether a given input key is a key associated with input interpretation for the chart tool.</returns>
        bool IsTimeScaleInputKey(TimeScale timeScale, Keys k);

        /// <summary>
        /// Specifies whether a given input key is a key associated with the input interpretation of the chart tool.
        /// </summary>
        /// <param name="layerGroup">Object on which the key depends</param>
        /// <param name="k">Pressed key</param>
        /// <returns>A value that specifies whether a given input key is a key associated with input interpretation for the chart tool.</returns>
        bool IsLayerInputKey(LayerGroup layerGroup, Keys k);

        /// <summary>
        /// Specifies whether a given character is associated with the input interpretation in the chart tool.
        /// </summary>
        /// <param name="valueScale">Object on which the key depends</param>
        /// <param name="c">Pressed key</param>
        /// <returns>A value that specifies whether a given character is associated with input interpretation in the chart tool.</returns>
        bool IsValueScaleInputChar(ValueScale valueScale, char c);

        /// <summary>
        /// Specifies whether a given character is associated with the input interpretation in the chart tool.
        /// </summary>
        /// <param name="timeScale">Object on which the key depends</param>
        /// <param name="c">Pressed key</param>
        /// <returns>A value that specifies whether a given character is associated with input interpretation in the chart tool.</returns>
        bool IsTimeScaleInputChar(TimeScale timeScale, char c);

        /// <summary>
        /// Specifies whether a given character is associated with the input interpretation in the chart tool.
        /// </summary>
        /// <param name="layerGroup">Object on which the key depends</param>
        /// <param name="c">Pressed key</param>
        /// <returns>A value that specifies whether a given character is associated with input interpretation in the chart tool.</returns>
        bool IsLayerInputChar(LayerGroup layerGroup, char c);

        /// <summary>
        /// This is called when focus reaches the object through Tab navigation. The shift argument
        /// is true for Shift+Tab, so an implementation can pick the first or last focus target.
        /// </summary>
        void OnControlEnteredByTabOrShiftTab(TimeScale timeScale, bool shift);
        /// <summary>
        /// This is the same Tab entry notification for a value scale.
        /// </summary>
        void OnControlEnteredByTabOrShiftTab(ValueScale valueScale, bool shift);
        /// <summary>
        /// This is the same Tab entry notification for a layer group.
        /// </summary>
        void OnControlEnteredByTabOrShiftTab(LayerGroup layerGroup, bool shift);
    }

    /// <summary>
    /// Drag lifecycle contract: CanDrag, then OnDragStart, then any number of OnDrag calls, ending
    /// with either OnDragEnd or OnDragInterrupted. The interrupted callback takes plain EventArgs
    /// because there may be no mouse position when a drag is cancelled.
    /// </summary>
    public interface VisualObjectManipulator : IDisposable
    {
        /// <summary>
        /// Specifies whether the chart visual object is subject to the drag operation specified in the <see cref="EDrag"/> enumeration.
        /// </summary>
        /// <param name="timeScale">Object to be dragged</param>
        /// <param name="args">Event data</param>
        /// <returns>A value indicating whether the chart visual object can start one of the drag operations specified in the <see cref="EDrag"/> enumeration.</returns>
        ECanDrag CanDrag(TimeScale timeScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object starts the drag operation.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragStart(TimeScale timeScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object moves the drag operation.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDrag(TimeScale timeScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation normally.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragEnd(TimeScale timeScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation abnormally.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragInterrupted(TimeScale timeScale, EventArgs args);

        /// <summary>
        /// Specifies whether the chart visual object is subject to the drag operation specified in the <see cref="EDrag"/> enumeration.
        /// </summary>
        /// <param name="valueScale">Object to be dragged</param>
        /// <param name="args">Event data</param>
        /// <returns>A value indicating whether the chart visual object can start one of the drag operations specified in the <see cref="EDrag"/> enumeration.</returns>
        ECanDrag CanDrag(ValueScale valueScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object starts the drag operation.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragStart(ValueScale valueScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object moves the drag operation.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDrag(ValueScale valueScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation normally.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragEnd(ValueScale valueScale, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation abnormally.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragInterrupted(ValueScale valueScale, EventArgs args);

        /// <summary>
        /// Specifies whether the chart visual object is subject to the drag operation specified in the <see cref="EDrag"/> enumeration.
        /// </summary>
        /// <param name="layerGroup">Object to be dragged</param>
        /// <param name="args">Event data</param>
        /// <returns>A value indicating whether the chart visual object can start one of the drag operations specified in the <see cref="EDrag"/> enumeration.</returns>
        ECanDrag CanDrag(LayerGroup layerGroup, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object starts the drag operation.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragStart(LayerGroup layerGroup, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object moves the drag operation.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDrag(LayerGroup layerGroup, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation normally.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args);

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation abnormally.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        void OnDragInterrupted(LayerGroup layerGroup, EventArgs args);
    }

    /// <summary>
    /// Notifications about selection and container activation, plus click and double-click
    /// notifications for each kind of visual object.
    /// </summary>
    public interface UserInterfaceAwareness : IDisposable
    {
        /// <summary>
        /// Occurs when the chart tool activates in an instance of the <see cref="ChartPanel"/> class.
        /// </summary>
        void OnSelected();

        /// <summary>
        /// Occurs when the chart tool deactivates in an instance of the <see cref="ChartPanel"/> class.
        /// </summary>
        void OnDeselected();

        /// <summary>
        /// Occurs when the container of an instance of the <see cref="ChartPanel"/> class is activated (for example, when the panel is added to the active form).
        /// </summary>
        void OnContainerWindowActivated();

        /// <summary>
        /// Occurs when the container of an instance of the <see cref="ChartPanel"/> class is deactivated (for example, when the panel is removed from the form).
        /// </summary>
        void OnContainerWindowDeactivated();

        /// <summary>
        /// Single-click notification for a time scale.
        /// </summary>
        void OnClick(TimeScale timeScale, MouseEventArgs args);
        /// <summary>
        /// Single-click notification for a value scale.
        /// </summary>
        void OnClick(ValueScale valueScale, MouseEventArgs args);
        /// <summary>
        /// Single-click notification for a layer group.
        /// </summary>
        void OnClick(LayerGroup layerGroup, MouseEventArgs args);

        /// <summary>
        /// Double-click notification for a time scale.
        /// </summary>
        void OnDoubleClick(TimeScale timeScale, MouseEventArgs args);
        /// <summary>
        /// Double-click notification for a value scale.
        /// </summary>
        void OnDoubleClick(ValueScale valueScale, MouseEventArgs args);
        /// <summary>
        /// Double-click notification for a layer group.
        /// </summary>
        void OnDoubleClick(LayerGroup layerGroup, MouseEventArgs args);
        /// <summary>
        /// Double-click notifications also reach individual layer objects, not only their group.
        /// </summary>
        void OnDoubleClick(LayerObject layerObject, MouseEventArgs args);
        /// <summary>
        /// Double-click notification for a time scale object.
        /// </summary>
        void OnDoubleClick(TimeScaleObject timeScaleObject, MouseEventArgs args);
    }

    /// <summary>
    /// Mouse and key notifications for a time scale, on top of the drag contract.
    /// </summary>
    public interface ManipulatorOfTimeScale : VisualObjectManipulator
    {
        /// <summary>
        /// Enter, hover and leave take plain EventArgs because they carry no button or position
        /// data.
        /// </summary>
        void OnMouseEnter(TimeScale timeScale, EventArgs args);
        void OnMouseDown(TimeScale timeScale, MouseEventArgs args);
        void OnMouseUp(TimeScale timeScale, MouseEventArgs args);
        void OnMouseMove(TimeScale timeScale, MouseEventArgs args);
        void OnMouseHover(TimeScale timeScale, EventArgs args);
        void OnMouseWheel(TimeScale timeScale, MouseEventArgs args);
        void OnMouseLeave(TimeScale timeScale, EventArgs args);

        /// <summary>
        /// Notifies the chart tool that the time scale has received the key down event.
        /// </summary>
        /// <param name="timeScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyDown(TimeScale timeScale, KeyEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the time scale has received the key press event.
        /// </summary>
        /// <param name="timeScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyPress(TimeScale timeScale, KeyPressEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the time scale has received the key up event.
        /// </summary>
        /// <param name="timeScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyUp(TimeScale timeScale, KeyEventArgs key);
    }

    /// <summary>
    /// Mouse and key notifications for a value scale, on top of the drag contract.
    /// </summary>
    public interface ManipulatorOfValueScale : VisualObjectManipulator
    {
        /// <summary>
        /// Enter, hover and leave take plain EventArgs because they carry no button or position
        /// data.
        /// </summary>
        void OnMouseEnter(ValueScale valueScale, EventArgs args);
        void OnMouseDown(ValueScale valueScale, MouseEventArgs args);
        void OnMouseUp(ValueScale valueScale, MouseEventArgs args);
        void OnMouseMove(ValueScale valueScale, MouseEventArgs args);
        void OnMouseHover(ValueScale valueScale, EventArgs args);
        void OnMouseWheel(ValueScale valueScale, MouseEventArgs args);
        void OnMouseLeave(ValueScale valueScale, EventArgs args);

        /// <summary>
        /// Notifies the chart tool that the value scale has received the key down event.
        /// </summary>
        /// <param name="valueScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyDown(ValueScale valueScale, KeyEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the value scale has received the key press event.
        /// </summary>
        /// <param name="valueScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyPress(ValueScale valueScale, KeyPressEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the value scale has received the key up event.
        /// </summary>
        /// <param name="valueScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyUp(ValueScale valueScale, KeyEventArgs key);
    }

    /// <summary>
    /// Mouse and key notifications for a layer group, on top of the drag contract.
    /// </summary>
    public interface ManipulatorOfLayerGroup : VisualObjectManipulator
    {
        /// <summary>
        /// Enter, hover and leave take plain EventArgs because they carry no button or position
        /// data.
        /// </summary>
        void OnMouseEnter(LayerGroup layerGroup, EventArgs args);
        void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseHover(LayerGroup layerGroup, EventArgs args);
        void OnMouseWheel(LayerGroup layerGroup, MouseEventArgs args);
        void OnMouseLeave(LayerGroup layerGroup, EventArgs args);

        /// <summary>
        /// Notifies the chart tool that the layer group has received the key down event.
        /// </summary>
        /// <param name="layerGroup">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyDown(LayerGroup layerGroup, KeyEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the layer group has received the key press event.
        /// </summary>
        /// <param name="layerGroup">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the layer group has received the key up event.
        /// </summary>
        /// <param name="layerGroup">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyUp(LayerGroup layerGroup, KeyEventArgs key);
    }

    /// <summary>
    /// Header cells have observation callbacks only. Unlike the manipulator interfaces, this one
    /// does not extend VisualObjectManipulator or IDisposable, so header cells take part in no drag
    /// lifecycle here.
    /// </summary>
    public interface VisualObjectObservatorOfHeaderCell
    {
        /// <summary>
        /// Enter, hover and leave take plain EventArgs because they carry no button or position
        /// data.
        /// </summary>
        void OnMouseEnter(HeaderCell cell, EventArgs args);
        void OnMouseDown(HeaderCell cell, MouseEventArgs args);
        void OnMouseUp(HeaderCell cell, MouseEventArgs args);
        void OnMouseMove(HeaderCell cell, MouseEventArgs args);
        void OnMouseHover(HeaderCell cell, EventArgs args);
        void OnMouseWheel(HeaderCell cell, MouseEventArgs args);
        void OnMouseLeave(HeaderCell cell, EventArgs args);

        /// <summary>
        /// Notifies the chart tool that the header cell has received the key down event.
        /// </summary>
        /// <param name="cell">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyDown(HeaderCell cell, KeyEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the header cell has received the key press event.
        /// </summary>
        /// <param name="cell">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyPress(HeaderCell cell, KeyPressEventArgs key);

        /// <summary>
        /// Notifies the chart tool that the header cell has received the key up event.
        /// </summary>
        /// <param name="cell">Owner of the key event</param>
        /// <param name="key">Event data</param>
        void OnKeyUp(HeaderCell cell, KeyEventArgs key);
    }

    /// <summary>
    /// System drag-and-drop notifications. Only a layer group has a drag start, so only a layer
    /// group can act as a drag source here; both scales can only be drop targets.
    /// </summary>
    public interface DragDrop
    {
        // layer group

        void OnLayerGroupSystemDragStart(LayerGroup layerGroup, MouseEventArgs args);
        /// <summary>
        /// Enter, over and drop carry DragEventArgs, so a handler can set the allowed effect. Leave
        /// carries only EventArgs.
        /// </summary>
        void OnLayerGroupSystemDragEnter(LayerGroup layerGroup, DragEventArgs args);
        /// <summary>
        /// Over is raised repeatedly while the drag stays on the layer group.
        /// </summary>
        void OnLayerGroupSystemDragOver(LayerGroup layerGroup, DragEventArgs args);
        /// <summary>
        /// Leave carries no drag data.
        /// </summary>
        void OnLayerGroupSystemDragLeave(LayerGroup layerGroup, EventArgs args);
        /// <summary>
        /// Drop notification for the layer group.
        /// </summary>
        void OnLayerGroupSystemDragDrop(LayerGroup layerGroup, DragEventArgs args);

        // value scale

        void OnValueScaleSystemDragEnter(ValueScale valueScale, DragEventArgs args);
        /// <summary>
        /// Over is raised repeatedly while the drag stays on the value scale.
        /// </summary>
        void OnValueScaleSystemDragOver(ValueScale valueScale, DragEventArgs args);
        /// <summary>
        /// Leave carries no drag data.
        /// </summary>
        void OnValueScaleSystemDragLeave(ValueScale valueScale, EventArgs args);
        /// <summary>
        /// Drop notification for the value scale.
        /// </summary>
        void OnValueScaleSystemDragDrop(ValueScale valueScale, DragEventArgs args);

        // time scale

        void OnTimeScaleSystemDragEnter(TimeScale timeScale, DragEventArgs args);
        /// <summary>
        /// Over is raised repeatedly while the drag stays on the time scale.
        /// </summary>
        void OnTimeScaleSystemDragOver(TimeScale timeScale, DragEventArgs args);
        /// <summary>
        /// Leave carries no drag data.
        /// </summary>
        void OnTimeScaleSystemDragLeave(TimeScale timeScale, EventArgs args);
        /// <summary>
        /// Drop notification for the time scale.
        /// </summary>
        void OnTimeScaleSystemDragDrop(TimeScale timeScale, DragEventArgs args);
    }

    /// <summary>
    /// The snapper exposes Snap and SnapChanged as instance members. InactiveChartTool implements
    /// them as static members and does not list Snapper among its interfaces.
    /// </summary>
    public interface Snapper
    {
        /// <summary>
        /// Snap switch exposed through the interface.
        /// </summary>
        bool Snap { get; set; }
        /// <summary>
        /// Raised when the Snap value changes.
        /// </summary>
        event OnSnapChanged SnapChanged;
    }

    /// <summary>
    /// Lets a tool ask for generation modification on a value scale.
    /// </summary>
    public interface GenerationModificationRequestMaker
    {
        /// <summary>
        /// Notifies the chart tool that generation modification for the value scale was requested.
        /// </summary>
        /// <param name="valueScale">Value scale on which to operate to change the modification mode</param>
        void OnGenerationModificationRequested(ValueScale valueScale);
    }

    //--------------------------------------------------

    public class InactiveChartTool : ChartTool
    {
        //--------------------------------------------------

        public virtual void Dispose()
        {
        }

        // interface VisualObjectManipulator

        /// <summary>
        /// Specifies whether the chart visual object is subject to the drag operation specified in the <see cref="EDrag"/> enumeration.
        /// </summary>
        /// <param name="timeScale">Object to be dragged</param>
        /// <param name="args">Event data</param>
        /// <returns>A value indicating whether the chart visual object can start one of the drag operations specified in the <see cref="EDrag"/> enumeration.</returns>
        public virtual ECanDrag CanDrag(TimeScale timeScale, MouseEventArgs args)
        {
            // The base tool never allows dragging a time scale. Subclasses opt in by overriding
            // this method.
            return ECanDrag.No;
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object starts the drag operation.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragStart(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object moves the drag operation.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDrag(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation normally.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragEnd(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation abnormally.
        /// </summary>
        /// <param name="timeScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragInterrupted(TimeScale timeScale, EventArgs args)
        {
        }

        /// <summary>
        /// Specifies whether the chart visual object is subject to the drag operation specified in the <see cref="EDrag"/> enumeration.
        /// </summary>
        /// <param name="valueScale">Object to be dragged</param>
        /// <param name="args">Event data</param>
        /// <returns>A value indicating whether the chart visual object can start one of the drag operations specified in the <see cref="EDrag"/> enumeration.</returns>
        public virtual ECanDrag CanDrag(ValueScale valueScale, MouseEventArgs args)
        {
            // The base tool never allows dragging a value scale.
            return ECanDrag.No;
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object starts the drag operation.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragStart(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object moves the drag operation.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDrag(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation normally.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragEnd(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation abnormally.
        /// </summary>
        /// <param name="valueScale">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragInterrupted(ValueScale valueScale, EventArgs args)
        {
        }

        /// <summary>
        /// Specifies whether the chart visual object is subject to the drag operation specified in the <see cref="EDrag"/> enumeration.
        /// </summary>
        /// <param name="layerGroup">Object to be dragged</param>
        /// <param name="args">Event data</param>
        /// <returns>A value indicating whether the chart visual object can start one of the drag operations specified in the <see cref="EDrag"/> enumeration.</returns>
        public virtual ECanDrag CanDrag(LayerGroup layerGroup, MouseEventArgs args)
        {
            // The base tool never allows dragging a layer group.
            return ECanDrag.No;
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object starts the drag operation.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragStart(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object moves the drag operation.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDrag(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation normally.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that chart visual object ends the drag operation abnormally.
        /// </summary>
        /// <param name="layerGroup">Object on which the drag operation occurs</param>
        /// <param name="args">Event data</param>
        public virtual void OnDragInterrupted(LayerGroup layerGroup, EventArgs args)
        {
        }

        // interface UserInterfaceAwareness

        /// <summary>
        /// Occurs when the chart tool activates in an instance of the <see cref="ChartPanel"/> class.
        /// </summary>
        public virtual void OnSelected()
        {
        }

        /// <summary>
        /// Occurs when the chart tool deactivates in an instance of the <see cref="ChartPanel"/> class.
        /// </summary>
        public virtual void OnDeselected()
        {
        }

        /// <summary>
        /// Occurs when the container of an instance of the <see cref="ChartPanel"/> class is activated (for example, when the panel is added to the active form).
        /// </summary>
        public virtual void OnContainerWindowActivated()
        {
        }

        /// <summary>
        /// Occurs when the container of an instance of the <see cref="ChartPanel"/> class is deactivated (for example, when the panel is removed from the form).
        /// </summary>
        public virtual void OnContainerWindowDeactivated()
        {
        }

        //--------------------------------------------------

        public virtual void OnClick(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Empty hook. Clicks on a value scale are ignored unless a subclass overrides this.
        /// </summary>
        public virtual void OnClick(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Empty hook. Clicks on a layer group are ignored unless a subclass overrides this.
        /// </summary>
        public virtual void OnClick(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        //--------------------------------------------------

        public virtual void OnDoubleClick(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Empty hook for a double-click on a value scale.
        /// </summary>
        public virtual void OnDoubleClick(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Empty hook for a double-click on a layer group.
        /// </summary>
        public virtual void OnDoubleClick(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer object has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="layerObject">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnDoubleClick(LayerObject layerObject, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the time scale object has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="timeScaleObject">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnDoubleClick(TimeScaleObject timeScaleObject, MouseEventArgs args)
        {
        }

        //--------------------------------------------------

        // interface ManipulatorOfTimeScale

        /// <summary>
        /// Notifies the chart tool that the time scale has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="timeScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseEnter(TimeScale timeScale, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="timeScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseDown(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="timeScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseUp(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="timeScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseMove(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="timeScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseHover(TimeScale timeScale, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="timeScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseWheel(TimeScale timeScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="timeScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseLeave(TimeScale timeScale, EventArgs args)
        {
        }



        /// <summary>
        /// Notifies the chart tool that the time scale has received the key down event.
        /// </summary>
        /// <param name="timeScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyDown(TimeScale timeScale, KeyEventArgs key)
        {
            // The key is forwarded only while it is still unhandled. A subclass that overrides
            // this and sets Handled before calling the base method stops subscribers from seeing
            // the key. Once forwarding starts, every subscriber in the list runs, even if an
            // earlier one sets Handled.
            if ((key.Handled == false) && (keyDownTimeScaleEvent != null))
                keyDownTimeScaleEvent(timeScale, key);
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received the key press event.
        /// </summary>
        /// <param name="timeScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyPress(TimeScale timeScale, KeyPressEventArgs key)
        {
            // The same Handled gate applies to key press. Subscribers receive the key only if
            // nothing earlier in the chain marked it handled.
            if ((key.Handled == false) && (keyPressTimeScaleEvent != null))
                keyPressTimeScaleEvent(timeScale, key);
        }

        /// <summary>
        /// Notifies the chart tool that the time scale has received the key up event.
        /// </summary>
        /// <param name="timeScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyUp(TimeScale timeScale, KeyEventArgs key)
        {
            // The same Handled gate applies to key up. Key down and key up are filtered
            // independently, so a subscriber can see one without the other.
            if ((key.Handled == false) && (keyUpTimeScaleEvent != null))
                keyUpTimeScaleEvent(timeScale, key);
        }

        //--------------------------------------------------

        // interface ManipulatorOfValueScale

        /// <summary>
        /// Notifies the chart tool that the value scale has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="valueScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseEnter(ValueScale valueScale, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="valueScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseDown(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="valueScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseUp(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="valueScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseMove(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="valueScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseHover(ValueScale valueScale, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="valueScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseWheel(ValueScale valueScale, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="valueScale">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseLeave(ValueScale valueScale, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received the key down event.
        /// </summary>
        /// <param name="valueScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyDown(ValueScale valueScale, KeyEventArgs key)
        {
            // Value scale key down is forwarded only while the event is unhandled and at least one
            // subscriber exists.
            if ((key.Handled == false) && (keyDownValueScaleEvent != null))
                keyDownValueScaleEvent(valueScale, key);
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received the key press event.
        /// </summary>
        /// <param name="valueScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyPress(ValueScale valueScale, KeyPressEventArgs key)
        {
            // Value scale key press is forwarded under the same rule as key down.
            if ((key.Handled == false) && (keyPressValueScaleEvent != null))
                keyPressValueScaleEvent(valueScale, key);
        }

        /// <summary>
        /// Notifies the chart tool that the value scale has received the key up event.
        /// </summary>
        /// <param name="valueScale">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyUp(ValueScale valueScale, KeyEventArgs key)
        {
            // Value scale key up is forwarded under the same rule as key down.
            if ((key.Handled == false) && (keyUpValueScaleEvent != null))
                keyUpValueScaleEvent(valueScale, key);
        }

        //--------------------------------------------------

        // interface ManipulatorOfLayerGroup

        /// <summary>
        /// Notifies the chart tool that the layer group has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="layerGroup">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseEnter(LayerGroup layerGroup, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="layerGroup">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseDown(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="layerGroup">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseUp(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="layerGroup">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="layerGroup">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseHover(LayerGroup layerGroup, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="layerGroup">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseWheel(LayerGroup layerGroup, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="layerGroup">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseLeave(LayerGroup layerGroup, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received the key down event.
        /// </summary>
        /// <param name="layerGroup">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyDown(LayerGroup layerGroup, KeyEventArgs key)
        {
            // Layer group key down is forwarded only while the event is unhandled and at least one
            // subscriber exists.
            if ((key.Handled == false) && (keyDownLayerGroupEvent != null))
                keyDownLayerGroupEvent(layerGroup, key);
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received the key press event.
        /// </summary>
        /// <param name="layerGroup">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
        {
            // Layer group key press is forwarded under the same rule as key down.
            if ((key.Handled == false) && (keyPressLayerGroupEvent != null))
                keyPressLayerGroupEvent(layerGroup, key);
        }

        /// <summary>
        /// Notifies the chart tool that the layer group has received the key up event.
        /// </summary>
        /// <param name="layerGroup">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyUp(LayerGroup layerGroup, KeyEventArgs key)
        {
            // Layer group key up is forwarded under the same rule as key down.
            if ((key.Handled == false) && (keyUpLayerGroupEvent != null))
                keyUpLayerGroupEvent(layerGroup, key);
        }

        //--------------------------------------------------

        // interface VisualObjectObservatorOfHeaderCell

        /// <summary>
        /// Notifies the chart tool that the header cell has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="cell">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseEnter(HeaderCell cell, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="cell">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseDown(HeaderCell cell, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="cell">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseUp(HeaderCell cell, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="cell">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseMove(HeaderCell cell, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="cell">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseHover(HeaderCell cell, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received a <see cref="MouseEventArgs"/> event.
        /// </summary>
        /// <param name="cell">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseWheel(HeaderCell cell, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received a <see cref="EventArgs"/> event.
        /// </summary>
        /// <param name="cell">Owner of the event</param>
        /// <param name="args">Event data</param>
        public virtual void OnMouseLeave(HeaderCell cell, EventArgs args)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received the key down event.
        /// </summary>
        /// <param name="cell">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyDown(HeaderCell cell, KeyEventArgs key)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received the key press event.
        /// </summary>
        /// <param name="cell">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyPress(HeaderCell cell, KeyPressEventArgs key)
        {
        }

        /// <summary>
        /// Notifies the chart tool that the header cell has received the key up event.
        /// </summary>
        /// <param name="cell">Owner of the key event</param>
        /// <param name="key">Event data</param>
        public virtual void OnKeyUp(HeaderCell cell, KeyEventArgs key)
        {
        }

        //--------------------------------------------------

        /// <summary>
        /// Notifies the chart tool that generation modification for the value scale was requested.
        /// </summary>
        /// <param name="valueScale">Value scale on which to operate to change the modification mode</param>
        public virtual void OnGenerationModificationRequested(ValueScale valueScale)
        {
            // The generation modification request is passed straight to subscribers. With none
            // attached, the request is silently dropped.
            if (ValueScaleGenerationModificationRequested != null)
                ValueScaleGenerationModificationRequested(valueScale);
        }

        /// <summary>
        /// Occurs when the chart tool requested generation modification for the value scale.
        /// </summary>
        public event ValueScaleGenerationModificationRequestedHandler ValueScaleGenerationModificationRequested;

        //--------------------------------------------------

        /// <summary>
        /// Occurs when the chart tool needs to check whether a certain key is the input key for a layer group.
        /// </summary>
        public event IsLayerGroupInputKeyHandler IsLayerGroupInputKeyEvent;
        /// <summary>
        /// Occurs when the chart tool needs to check whether a certain key is the input key for a value scale.
        /// </summary>
        public event IsValueScaleInputKeyHandler IsValueScaleInputKeyEvent;
        /// <summary>
        /// Occurs when the chart tool needs to check whether a certain key is the input key for a time scale.
        /// </summary>
        public event IsTimeScaleInputKeyHandler IsTimeScaleInputKeyEvent;

        /// <summary>
        /// Occurs when the chart tool needs to check whether a certain character is the input character for a layer group.
        /// </summary>
        public event IsLayerGroupInputCharHandler IsLayerGroupInputCharEvent;
        /// <summary>
        /// Occurs when the chart tool needs to check whether a certain character is the input character for a value scale.
        /// </summary>
        public event IsValueScaleInputCharHandler IsValueScaleInputCharEvent;
        /// <summary>
        /// Occurs when the chart tool needs to check whether a certain character is the input character for a time scale.
        /// </summary>
        public event IsTimeScaleInputCharHandler IsTimeScaleInputCharEvent;

        //--------------------------------------------------

        /// <summary>
        /// Specifies whether a given input key is a key associated with the input interpretation of the chart tool.
        /// </summary>
        /// <param name="layerGroup">Object on which the key depends</param>
        /// <param name="k">Pressed key</param>
        /// <returns>A value that specifies whether a given input key is a key associated with input interpretation for the chart tool.</returns>
        public virtual bool IsLayerInputKey(LayerGroup layerGroup, Keys k)
        {
            // A fresh IsInputKeyData is created per query and passed by reference. Every
            // subscriber in the invocation list can then read and overwrite the same result, and
            // the value left by the last handler wins. With no subscribers, the result is whatever
            // the type's default Value is.
            IsInputKeyData data = new IsInputKeyData();

            // With no subscriber, the default value of data is returned unchanged.
            if (IsLayerGroupInputKeyEvent != null)
                IsLayerGroupInputKeyEvent(layerGroup, k, ref data);

            // This returns the value left in data after all handlers ran. When the event has no
            // subscribers, the default-constructed Value decides whether the key counts as an
            // input key.
            return data.Value;
        }

        /// <summary>
        /// Specifies whether a given input key is a key associated with the input interpretation of the chart tool.
        /// </summary>
        /// <param name="valueScale">Object on which the key depends</param>
        /// <param name="k">Pressed key</param>
        /// <returns>A value that specifies whether a given input key is a key associated with input interpretation for the chart tool.</returns>
        public virtual bool IsValueScaleInputKey(ValueScale valueScale, Keys k)
        {
            // This works the same as the layer group query: the shared data instance is passed by
            // reference, and the last handler to set Value decides the answer.
            IsInputKeyData data = new IsInputKeyData();

            // With no subscriber, the default value of data is returned unchanged.
            if (IsValueScaleInputKeyEvent != null)			
                IsValueScaleInputKeyEvent(valueScale, k, ref data);

            return data.Value;
        }

        /// <summary>
        /// Specifies whether a given input key is a key associated with the input interpretation of the chart tool.
        /// </summary>
        /// <param name="timeScale">Object on which the key depends</param>
        /// <param name="k">Pressed key</param>
        /// <returns>A value that specifies whether a given input key is a key associated with input interpretation for the chart tool.</returns>
        public virtual bool IsTimeScaleInputKey(TimeScale timeScale, Keys k)
        {
            // This works the same as the layer group query: the shared data instance is passed by
            // reference, and the last handler to set Value decides the answer.
            IsInputKeyData data = new IsInputKeyData();

            // With no subscriber, the default value of data is returned unchanged.
            if (IsTimeScaleInputKeyEvent != null)
                IsTimeScaleInputKeyEvent(timeScale, k, ref data);

            return data.Value;
        }

        /// <summary>
        /// Specifies whether a given character is associated with the input interpretation in the chart tool.
        /// </summary>
        /// <param name="layerGroup">Object on which the key depends</param>
        /// <param name="c">Pressed key</param>
        /// <returns>A value that specifies whether a given character is associated with input interpretation in the chart tool.</returns>
        public virtual bool IsLayerInputChar(LayerGroup layerGroup, char c)
        {
            // Character queries reuse IsInputKeyData, so key handlers and character handlers
            // report through the same result type.
            IsInputKeyData data = new IsInputKeyData();

            // With no subscriber, the default value of data is returned unchanged.
            if (IsLayerGroupInputCharEvent != null)
                IsLayerGroupInputCharEvent(layerGroup, c, ref data);

            return data.Value;
        }

        /// <summary>
        /// Specifies whether a given character is associated with the input interpretation in the chart tool.
        /// </summary>
        /// <param name="valueScale">Object on which the key depends</param>
        /// <param name="c">Pressed key</param>
        /// <returns>A value that specifies whether a given character is associated with input interpretation in the chart tool.</returns>
        public virtual bool IsValueScaleInputChar(ValueScale valueScale, char c)
        {
            // This works the same as the layer group character query. The last handler to set
            // Value decides the result.
            IsInputKeyData data = new IsInputKeyData();

            // With no subscriber, the default value of data is returned unchanged.
            if (IsValueScaleInputCharEvent != null)
                IsValueScaleInputCharEvent(valueScale, c, ref data);

            return data.Value;
        }

        /// <summary>
        /// Specifies whether a given character is associated with the input interpretation in the chart tool.
        /// </summary>
        /// <param name="timeScale">Object on which the key depends</param>
        /// <param name="c">Pressed key</param>
        /// <returns>A value that specifies whether a given character is associated with input interpretation in the chart tool.</returns>
        public virtual bool IsTimeScaleInputChar(TimeScale timeScale, char c)
        {
            // This works the same as the layer group character query. The last handler to set
            // Value decides the result.
            IsInputKeyData data = new IsInputKeyData();

            // With no subscriber, the default value of data is returned unchanged.
            if (IsTimeScaleInputCharEvent != null)
                IsTimeScaleInputCharEvent(timeScale, c, ref data);

            return data.Value;
        }

        /// <summary>
        /// Empty hook. The base tool takes no action on Tab entry.
        /// </summary>
        public virtual void OnControlEnteredByTabOrShiftTab(TimeScale timeScale, bool shift)
        {
        }

        /// <summary>
        /// Empty hook for Tab entry into a value scale.
        /// </summary>
        public virtual void OnControlEnteredByTabOrShiftTab(ValueScale valueScale, bool shift)
        {
        }

        /// <summary>
        /// Empty hook for Tab entry into a layer group.
        /// </summary>
        public virtual void OnControlEnteredByTabOrShiftTab(LayerGroup layerGroup, bool shift)
        {
        }

        /// <summary>
        /// Gets the object that is being manipulated by the chart tool at the moment.
        /// </summary>
        /// <returns>The object that is being manipulated by the chart tool at the moment.</returns>
        public virtual ManipulableObject GetManipulatedObject()
        {
            // Null means the tool is manipulating nothing. Callers must allow for a null return.
            return null;
        }

        // ---------------------------------------------------------------------------------

        private PaneDeleted paneDeleted;

        /// <summary>
        /// The event is marked NonSerializedEvent so that subscribers are not carried along when
        /// the tool is serialized through this attribute's serializer.
        /// </summary>
        [NonSerializedEvent]
        public event PaneDeleted PaneDeleted
        {
            // Plain add with no lock, unlike the context menu and snap events.
            add { paneDeleted += value; }
            // Removing a handler that was never added leaves the delegate unchanged.
            remove { paneDeleted -= value; }
        }

        /// <summary>
        /// The pane is identified by its number only. Subscribers get no pane object.
        /// </summary>
        public virtual void OnPaneDeleted(int paneNumber)
        {
            // With no subscriber, the deletion notice is dropped.
            if (paneDeleted != null)
                paneDeleted(paneNumber);
        }

        // ---------------------------------------------------------------------------------
        // DragDrop

        private LayerGroupSystemDragStart layerGroupSystemDragStart;
        /// <summary>
        /// One backing delegate for each drag phase. The explicit accessors exist so that the
        /// NonSerializedEvent attribute can be applied to each event.
        /// </summary>
        private LayerGroupSystemDragEnter layerGroupSystemDragEnter;
        private LayerGroupSystemDragOver layerGroupSystemDragOver;
        private LayerGroupSystemDragLeave layerGroupSystemDragLeave;
        private LayerGroupSystemDragDrop layerGroupSystemDragDrop;

        /// <summary>
        /// Value scales have no drag-start delegate.
        /// </summary>
        private ValueScaleSystemDragEnter valueScaleSystemDragEnter;
        private ValueScaleSystemDragOver valueScaleSystemDragOver;
        private ValueScaleSystemDragLeave valueScaleSystemDragLeave;
        private ValueScaleSystemDragDrop valueScaleSystemDragDrop;

        /// <summary>
        /// Time scales have no drag-start delegate.
        /// </summary>
        private TimeScaleSystemDragEnter timeScaleSystemDragEnter;
        private TimeScaleSystemDragOver timeScaleSystemDragOver;
        private TimeScaleSystemDragLeave timeScaleSystemDragLeave;
        private TimeScaleSystemDragDrop timeScaleSystemDragDrop;

        // layer group

        [NonSerializedEvent]
        public event LayerGroupSystemDragStart LayerGroupSystemDragStart
        {
            // Plain add with no lock. The drag events assume subscriptions are made on the UI
            // thread.
            add { layerGroupSystemDragStart += value; }
            // Plain remove with no lock.
            remove { layerGroupSystemDragStart -= value; }
        }

        /// <summary>
        /// Excluded from serialization, like the other drag events.
        /// </summary>
        [NonSerializedEvent]
        public event LayerGroupSystemDragEnter LayerGroupSystemDragEnter
        {
            // Plain add with no lock.
            add { layerGroupSystemDragEnter += value; }
            // Plain remove with no lock.
            remove { layerGroupSystemDragEnter -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event LayerGroupSystemDragOver LayerGroupSystemDragOver
        {
            // Plain add with no lock.
            add { layerGroupSystemDragOver += value; }
            // Plain remove with no lock.
            remove { layerGroupSystemDragOver -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event LayerGroupSystemDragLeave LayerGroupSystemDragLeave
        {
            // Plain add with no lock.
            add { layerGroupSystemDragLeave += value; }
            // Plain remove with no lock.
            remove { layerGroupSystemDragLeave -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event LayerGroupSystemDragDrop LayerGroupSystemDragDrop
        {
            // Plain add with no lock.
            add { layerGroupSystemDragDrop += value; }
            // Plain remove with no lock.
            remove { layerGroupSystemDragDrop -= value; }
        }

        // value scale

        [NonSerializedEvent]
        public event ValueScaleSystemDragEnter ValueScaleSystemDragEnter
        {
            // Plain add with no lock.
            add { valueScaleSystemDragEnter += value; }
            // Plain remove with no lock.
            remove { valueScaleSystemDragEnter -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event ValueScaleSystemDragOver ValueScaleSystemDragOver
        {
            // Plain add with no lock.
            add { valueScaleSystemDragOver += value; }
            // Plain remove with no lock.
            remove { valueScaleSystemDragOver -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event ValueScaleSystemDragLeave ValueScaleSystemDragLeave
        {
            // Plain add with no lock.
            add { valueScaleSystemDragLeave += value; }
            // Plain remove with no lock.
            remove { valueScaleSystemDragLeave -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event ValueScaleSystemDragDrop ValueScaleSystemDragDrop
        {
            // Plain add with no lock.
            add { valueScaleSystemDragDrop += value; }
            // Plain remove with no lock.
            remove { valueScaleSystemDragDrop -= value; }
        }

        // time scale

        [NonSerializedEvent]
        public event TimeScaleSystemDragEnter TimeScaleSystemDragEnter
        {
            // Plain add with no lock.
            add { timeScaleSystemDragEnter += value; }
            // Plain remove with no lock.
            remove { timeScaleSystemDragEnter -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event TimeScaleSystemDragOver TimeScaleSystemDragOver
        {
            // Plain add with no lock.
            add { timeScaleSystemDragOver += value; }
            // Plain remove with no lock.
            remove { timeScaleSystemDragOver -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event TimeScaleSystemDragLeave TimeScaleSystemDragLeave
        {
            // Plain add with no lock.
            add { timeScaleSystemDragLeave += value; }
            // Plain remove with no lock.
            remove { timeScaleSystemDragLeave -= value; }
        }

        /// <summary>
        /// Excluded from serialization.
        /// </summary>
        [NonSerializedEvent]
        public event TimeScaleSystemDragDrop TimeScaleSystemDragDrop
        {
            // Plain add with no lock.
            add { timeScaleSystemDragDrop += value; }
            // Plain remove with no lock.
            remove { timeScaleSystemDragDrop -= value; }
        }

        // layer group

        public virtual void OnLayerGroupSystemDragStart(LayerGroup layerGroup, MouseEventArgs args)
        {
            // Forwarded only when someone is subscribed. The base tool itself takes no part in the
            // drag.
            if (layerGroupSystemDragStart != null)
                layerGroupSystemDragStart(layerGroup, args);
        }

        public virtual void OnLayerGroupSystemDragEnter(LayerGroup layerGroup, DragEventArgs args)
        {
            // The args go to subscribers unchanged. Any Effect they set is what the drag source
            // sees.
            if (layerGroupSystemDragEnter != null)
                layerGroupSystemDragEnter(layerGroup, args);
        }

        public virtual void OnLayerGroupSystemDragOver(LayerGroup layerGroup, DragEventArgs args)
        {
            // Raised repeatedly during the drag, so handlers should stay cheap.
            if (layerGroupSystemDragOver != null)
                layerGroupSystemDragOver(layerGroup, args);
        }

        public virtual void OnLayerGroupSystemDragLeave(LayerGroup layerGroup, EventArgs args)
        {
            // Leave carries plain EventArgs, so there is no drop data here.
            if (layerGroupSystemDragLeave != null)
                layerGroupSystemDragLeave(layerGroup, args);
        }

        public virtual void OnLayerGroupSystemDragDrop(LayerGroup layerGroup, DragEventArgs args)
        {
            // Forwarded only when someone is subscribed. With none, the drop is ignored.
            if (layerGroupSystemDragDrop != null)
                layerGroupSystemDragDrop(layerGroup, args);
        }

        // value scale

        public virtual void OnValueScaleSystemDragEnter(ValueScale valueScale, DragEventArgs args)
        {
            // Forwarded only when someone is subscribed.
            if (valueScaleSystemDragEnter != null)
                valueScaleSystemDragEnter(valueScale, args);
        }

        public virtual void OnValueScaleSystemDragOver(ValueScale valueScale, DragEventArgs args)
        {
            // Raised repeatedly during the drag.
            if (valueScaleSystemDragOver != null)
                valueScaleSystemDragOver(valueScale, args);
        }

        public virtual void OnValueScaleSystemDragLeave(ValueScale valueScale, EventArgs args)
        {
            // Forwarded only when someone is subscribed.
            if (valueScaleSystemDragLeave != null)
                valueScaleSystemDragLeave(valueScale, args);
        }

        public virtual void OnValueScaleSystemDragDrop(ValueScale valueScale, DragEventArgs args)
        {
            // Forwarded only when someone is subscribed.
            if (valueScaleSystemDragDrop != null)
                valueScaleSystemDragDrop(valueScale, args);
        }

        // time scale

        public virtual void OnTimeScaleSystemDragEnter(TimeScale timeScale, DragEventArgs args)
        {
            // Forwarded only when someone is subscribed.
            if (timeScaleSystemDragEnter != null)
                timeScaleSystemDragEnter(timeScale, args);
        }

        public virtual void OnTimeScaleSystemDragOver(TimeScale timeScale, DragEventArgs args)
        {
            // Raised repeatedly during the drag.
            if (timeScaleSystemDragOver != null)
                timeScaleSystemDragOver(timeScale, args);
        }

        public virtual void OnTimeScaleSystemDragLeave(TimeScale timeScale, EventArgs args)
        {
            // Forwarded only when someone is subscribed.
            if (timeScaleSystemDragLeave != null)
                timeScaleSystemDragLeave(timeScale, args);
        }

        public virtual void OnTimeScaleSystemDragDrop(TimeScale timeScale, DragEventArgs args)
        {
            // Forwarded only when someone is subscribed.
            if (timeScaleSystemDragDrop != null)
                timeScaleSystemDragDrop(timeScale, args);
        }

        // ---------------------------------------------------------------------------------
        // ContextMenu

        private ContextMenuOpeningByLayerGroup contextMenuOpeningByLayerGroup;
        /// <summary>
        /// Unlike the drag events, the context menu events carry no NonSerializedEvent attribute.
        /// </summary>
        private ContextMenuOpeningByHeaderCell contextMenuOpeningByHeaderCell;
        /// <summary>
        /// Kept apart from the visual object header cell delegate, so each cell kind has its own
        /// subscribers.
        /// </summary>
        private ContextMenuOpeningByGenerationSettingsHeaderCell contextMenuOpeningByGenerationSettingsHeaderCell;
        /// <summary>
        /// Backing delegate for context menus from a time scale.
        /// </summary>
        private ContextMenuOpeningByTimeScale contextMenuOpeningByTimeScale;
        /// <summary>
        /// Backing delegate for context menus from a value scale.
        /// </summary>
        private ContextMenuOpeningByValueScale contextMenuOpeningByValueScale;

        /// <summary>
        /// The layer group menu request is forwarded only to subscribers. The base tool builds no
        /// menu itself.
        /// </summary>
        public virtual void OnContextMenu(LayerGroup layerGroup, MouseEventArgs args)
        {
            // The field is read without the lock that guards add and remove.
            if (contextMenuOpeningByLayerGroup != null)
                contextMenuOpeningByLayerGroup(layerGroup, args);
        }

        /// <summary>
        /// Forwarded only when someone is subscribed.
        /// </summary>
        public virtual void OnContextMenu(HeaderCellWithAssociatedVisualObject cell, MouseEventArgs args)
        {
            // The field is read without the lock that guards add and remove.
            if (contextMenuOpeningByHeaderCell != null)
                contextMenuOpeningByHeaderCell(cell, args);
        }

        /// <summary>
        /// Forwarded only when someone is subscribed.
        /// </summary>
        public virtual void OnContextMenu(HeaderCellWithAssociatedGenerationSettings cell, MouseEventArgs args)
        {
            // The field is read without the lock that guards add and remove.
            if (contextMenuOpeningByGenerationSettingsHeaderCell != null)
                contextMenuOpeningByGenerationSettingsHeaderCell(cell, args);
        }

        /// <summary>
        /// Forwarded only when someone is subscribed.
        /// </summary>
        public virtual void OnContextMenu(TimeScale timeScale, MouseEventArgs args)
        {
            // The field is read without the lock that guards add and remove.
            if (contextMenuOpeningByTimeScale != null)
                contextMenuOpeningByTimeScale(timeScale, args);
        }

        /// <summary>
        /// Forwarded only when someone is subscribed.
        /// </summary>
        public virtual void OnContextMenu(ValueScale valueScale, MouseEventArgs args)
        {
            // The field is read without the lock that guards add and remove.
            if (contextMenuOpeningByValueScale != null)
                contextMenuOpeningByValueScale(valueScale, args);
        }

        /// <summary>
        /// Occurs when a context menu is opened by a layer group.
        /// </summary>
        public event ContextMenuOpeningByLayerGroup ContextMenuOpeningByLayerGroup
        {
            // Subscription is serialized by locking on this instance. The OnContextMenu methods
            // read the field without that lock, so the lock only orders concurrent add and remove
            // calls.
            add { lock (this) { contextMenuOpeningByLayerGroup += value; } }
            // The removal is locked on the instance like the add.
            remove { lock (this) { contextMenuOpeningByLayerGroup -= value; } }
        }

        /// <summary>
        /// Occurs when a context menu is opened by a header cell.
        /// </summary>
        public event ContextMenuOpeningByHeaderCell ContextMenuOpeningByHeaderCell
        {
            // The add is locked on the instance.
            add { lock (this) { contextMenuOpeningByHeaderCell += value; } }
            // The removal is locked on the instance.
            remove { lock (this) { contextMenuOpeningByHeaderCell -= value; } }
        }

        /// <summary>
        /// Occurs when a context menu is opened by a header cell with associated generation settings.
        /// </summary>
        public event ContextMenuOpeningByGenerationSettingsHeaderCell ContextMenuOpeningByGenerationSettingsHeaderCell
        {
            // The add is locked on the instance.
            add { lock (this) { contextMenuOpeningByGenerationSettingsHeaderCell += value; } }
            // The removal is locked on the instance.
            remove { lock (this) { contextMenuOpeningByGenerationSettingsHeaderCell -= value; } }
        }

        /// <summary>
        /// Occurs when a context menu is opened by a time scale.
        /// </summary>
        public event ContextMenuOpeningByTimeScale ContextMenuOpeningByTimeScale
        {
            // The add is locked on the instance.
            add { lock (this) { contextMenuOpeningByTimeScale += value; } }
            // The removal is locked on the instance.
            remove { lock (this) { contextMenuOpeningByTimeScale -= value; } }
        }

        /// <summary>
        /// Occurs when a context menu is opened by a value scale.
        /// </summary>
        public event ContextMenuOpeningByValueScale ContextMenuOpeningByValueScale
        {
            // The add is locked on the instance.
            add { lock (this) { contextMenuOpeningByValueScale += value; } }
            // The removal is locked on the instance.
            remove { lock (this) { contextMenuOpeningByValueScale -= value; } }
        }

        // ---------------------------------------------------------------------------------
        // Snapper

        private static OnSnapChanged snapChanged;

        /// <summary>
        /// Gets or sets a value indicating whether <i>snap</i> is enabled.
        /// </summary>
        public static bool Snap
        {
            // Snap reads and writes the protected static SnapIsActive, so the setting is shared by
            // every chart tool in the process rather than held per instance. A subclass that
            // assigns SnapIsActive directly changes the value without raising SnapChanged.
            get { return SnapIsActive; }
            // The setter is static, so changing Snap through any tool affects all tools.
            set
            {
                // The event is raised only on a real change. Assigning the current value again
                // does nothing, so subscribers never see a duplicate notification for the same
                // state.
                if (SnapIsActive != value)
                {
                    // The field is updated before subscribers are called, so a handler that reads
                    // Snap inside the callback sees the new value.
                    SnapIsActive = value;

                    // The delegate field is read twice, once for the null test and once for the
                    // call, without a lock. The add and remove accessors do lock on the type, so a
                    // handler removed on another thread between the two reads can still leave this
                    // check racing with the call.
                    if (snapChanged != null)
                        snapChanged(value);
                }
            }
        }

        /// <summary>
        /// The base tool reports no creator type.
        /// </summary>
        public virtual System.Type CreatorType
        {
            // Callers must allow for a null creator type.
            get { return null; }

            // The setter discards the value, so writing and then reading gives null unless a
            // subclass overrides the property.
            set {}
        }

        /// <summary>
        /// Occurs when the value of the <see cref="Snap"/> property is changed.
        /// </summary>
        public static event OnSnapChanged SnapChanged
        {
            // The lock is taken on the type object because the backing delegate is static and
            // shared across instances. Per-instance locking would not serialize subscriptions made
            // through different tools.
            add { lock (typeof(InactiveChartTool)) { snapChanged += value; } }
            // Removal locks on the same type object as the add.
            remove { lock (typeof(InactiveChartTool)) { snapChanged -= value; } }
        }

        // ---------------------------------------------------------------------------------

        private KeyPressValueScaleHandler keyPressValueScaleEvent;
        /// <summary>
        /// Key up and key down share one delegate type but use separate fields, so each can be
        /// subscribed independently.
        /// </summary>
        private KeyValueScaleHandler keyUpValueScaleEvent;
        /// <summary>
        /// Backing delegate for value scale key down.
        /// </summary>
        private KeyValueScaleHandler keyDownValueScaleEvent;

        /// <summary>
        /// Backing delegates for time scale key events.
        /// </summary>
        private KeyPressTimeScaleHandler keyPressTimeScaleEvent;
        /// <summary>
        /// Backing delegate for time scale key up.
        /// </summary>
        private KeyTimeScaleHandler keyUpTimeScaleEvent;
        /// <summary>
        /// Backing delegate for time scale key down.
        /// </summary>
        private KeyTimeScaleHandler keyDownTimeScaleEvent;

        /// <summary>
        /// Backing delegates for layer group key events.
        /// </summary>
        private KeyPressLayerGroupHandler keyPressLayerGroupEvent;
        /// <summary>
        /// Backing delegate for layer group key up.
        /// </summary>
        private KeyLayerGroupHandler keyUpLayerGroupEvent;
        /// <summary>
        /// Backing delegate for layer group key down.
        /// </summary>
        private KeyLayerGroupHandler keyDownLayerGroupEvent;

        /// <summary>
        /// Handles key pressing having occurred on a value scale.
        /// </summary>
        public event KeyPressValueScaleHandler KeyPressValueScale
        {
            // Plain add with no lock and no serialization attribute.
            add { keyPressValueScaleEvent += value; }
            // Plain remove.
            remove { keyPressValueScaleEvent -= value; }
        }

        /// <summary>
        /// Handles key uping having occurred on a value scale.
        /// </summary>
        public event KeyValueScaleHandler KeyUpValueScale
        {
            // Plain add with no lock.
            add { keyUpValueScaleEvent += value; }
            // Plain remove.
            remove { keyUpValueScaleEvent -= value; }
        }

        /// <summary>
        /// Handles key downing having occurred on a value scale.
        /// </summary>
        public event KeyValueScaleHandler KeyDownValueScale
        {
            // Plain add with no lock.
            add { keyDownValueScaleEvent += value; }
            // Plain remove.
            remove { keyDownValueScaleEvent -= value; }
        }

        /// <summary>
        /// Handles key pressing having occurred on a time scale.
        /// </summary>
        public event KeyPressTimeScaleHandler KeyPressTimeScale
        {
            // Plain add with no lock.
            add { keyPressTimeScaleEvent += value; }
            // Plain remove.
            remove { keyPressTimeScaleEvent -= value; }
        }

        /// <summary>
        /// Handles key uping having occurred on a time scale.
        /// </summary>
        public event KeyTimeScaleHandler KeyUpTimeScale
        {
            // Plain add with no lock.
            add { keyUpTimeScaleEvent += value; }
            // Plain remove.
            remove { keyUpTimeScaleEvent -= value; }
        }

        /// <summary>
        /// Handles key downing having occurred on a time scale.
        /// </summary>
        public event KeyTimeScaleHandler KeyDownTimeScale
        {
            // Plain add with no lock.
            add { keyDownTimeScaleEvent += value; }
            // Plain remove.
            remove { keyDownTimeScaleEvent -= value; }
        }

        /// <summary>
        /// Handles key pressing having occurred on a layer group.
        /// </summary>
        public event KeyPressLayerGroupHandler KeyPressLayerGroup
        {
            // Plain add with no lock.
            add { keyPressLayerGroupEvent += value; }
            // Plain remove.
            remove { keyPressLayerGroupEvent -= value; }
        }

        /// <summary>
        /// Handles key uping having occurred on a layer group.
        /// </summary>
        public event KeyLayerGroupHandler KeyUpLayerGroup
        {
            // Plain add with no lock.
            add { keyUpLayerGroupEvent += value; }
            // Plain remove.
            remove { keyUpLayerGroupEvent -= value; }
        }

        /// <summary>
        /// Handles key downing having occurred on a layer group.
        /// </summary>
        public event KeyLayerGroupHandler KeyDownLayerGroup
        {
            // Plain add with no lock.
            add { keyDownLayerGroupEvent += value; }
            // Plain remove.
            remove { keyDownLayerGroupEvent -= value; }
        }

        /// <summary>
        /// Hooks the parent layer group and performing painting.
        /// </summary>
        /// <param name="layerGroup">Parent layer group</param>
        /// <param name="g">Graphics object</param>
        /// <param name="context">Rendering context</param>
        public virtual void PaintHook(LayerGroup layerGroup, System.Drawing.Graphics g, RenderingContext context)
        {
        }

        /// <summary>
        /// Hooks the parent value scale and performing painting.
        /// </summary>
        /// <param name="valueScale">Parent value scale</param>
        /// <param name="g">Graphics object</param>
        /// <param name="context">Rendering context</param>
        /// <param name="context2">Value scale rendering context</param>
        public virtual void PaintHook(ValueScale valueScale, System.Drawing.Graphics g, RenderingContext context, ValueScaleRenderingContext context2)
        {
        }

        /// <summary>
        /// Hooks the parent time scale and performing painting.
        /// </summary>
        /// <param name="timeScale">Parent time scale</param>
        /// <param name="g">Graphics object</param>
        /// <param name="context">Rendering context</param>
        /// <param name="context2">Time scale rendering context</param>
        public virtual void PaintHook(TimeScale timeScale, System.Drawing.Graphics g, RenderingContext context, TimeScaleRenderingContext context2)
        {
        }

        //--------------------------------------------------
        #region Snapping

        /// <summary>
        /// Indicates whether snapping is active.
        /// </summary>
        protected static bool SnapIsActive = true;

        #endregion
        //--------------------------------------------------
    }

    //--------------------------------------------------
}
