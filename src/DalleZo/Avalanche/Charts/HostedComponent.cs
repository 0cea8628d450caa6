/*
 * Provides a base for chart elements whose window behaviour comes from a ComponentHost: focus, tab
 * order, repainting, cursor, tool tips, point conversion and disposal are all forwarded to that
 * host. The constructor links the component and its host both ways, so a host can be mapped back
 * to its component. Subclasses supply Render and may override DoLayout. DoLayoutWithChildren walks
 * a child list that AddChild and RemoveChild keep in step with the host's own children. The
 * virtual On* methods raise matching events; keyboard events are skipped once they are marked
 * handled.
 */
using System;
using System.Collections;

using System.Drawing;


using System.Windows.Forms;


using Drawing = System.Drawing;
using System.Reflection;
using UtilityLibrary;

using DalleZo.Windows.Forms.Utility;

using DalleZo.Utility;

using DalleZo.Utility.Serialization;
using Windows = System.Windows;

namespace DalleZo.Avalanche.Charts {
	public abstract class HostedComponent : IDisposable {
		/// <summary>
		/// The host must be non-null, as checked by Param.Check. Setting the host's HostedComponent
		/// back to this is what lets Parent turn the host's parent into a HostedComponent.
		/// </summary>
		public HostedComponent(ComponentHost host) {
			Param.Check(host != null);
			myHost = host;
			myHost.HostedComponent = this;
		}

		/// <summary>
		/// This is the only place amIDisposed is set, so IsDisposed stays false until OnDisposed
		/// runs, even after Dispose has been called.
		/// </summary>
		public virtual void OnDisposed() {
			amIDisposed = true;
		}

		private bool amIDisposed = false;

		#region Low level operations
		public void SelectNextControl() {
			myHost.SelectNextControl();
		}
		public void SelectPreviousControl() {
			myHost.SelectPreviousControl();
		}
		public void PerformLayout() {
			myHost.PerformLayout();
		}
		/// <summary>
		/// Dispose only forwards to the host and does not set the flag behind IsDisposed.
		/// </summary>
		public void Dispose() {
			myHost.Dispose();
		}
		public bool IsDisposed {
			get {
				return amIDisposed;
			}
		}
		private readonly ComponentHost myHost;
		public ComponentHost Host {
			get {
				return myHost;
			}
		}
		/// <summary>
		/// Parent is found through the host tree. It is null when the host has no parent host.
		/// </summary>
		public HostedComponent Parent {
			get {
				ComponentHost parent_ = myHost.GetParent();

				if (parent_ == null)
					return null;
				else
					return parent_.HostedComponent;
			}
		}
		public bool TabStop {
			get {
				return myHost.TabStop;
			}
			set {
				myHost.TabStop = value;
			}
		}
		public bool Selectable {
			get {
				return myHost.Selectable;
			}
			set {
				myHost.Selectable = value;
			}
		}

		public bool Focused {
			get {
				return myHost.Focused;
			}
		}
		public bool Focus() {
			return myHost.Focus();
		}
		public int TabIndex {
			get {
				return myHost.TabIndex;
			}
			set {
				myHost.TabIndex = value;
			}
		}
		public void Invalidate() {
			// After the host call, the Invalidated subscribers are run so code listening for
			// repaints can react.
			myHost.InvalidateContents(true);
			if (invalidate != null)
				invalidate();
		}
		/// <summary>
		/// Unlike the other two overloads, this one does not raise Invalidated.
		/// </summary>
		public void Invalidate(Rectangle rect) {
			myHost.InvalidateContents(rect);
		}
		/// <summary>
		/// This differs from Invalidate only in passing false instead of true to the host's
		/// InvalidateContents. It still raises Invalidated.
		/// </summary>
		public void InvalidateSelfOnly() {
			myHost.InvalidateContents(false);
			if (invalidate != null)
				invalidate();
		}
		public void Update() {
			myHost.Update();
		}
		#endregion

		/// <summary>
		/// The backing delegate for Invalidated. It is raised by Invalidate and InvalidateSelfOnly,
		/// and so also by focus changes while RepaintOnFocusChange is set.
		/// </summary>
		MethodInvoker invalidate; [NonSerializedEvent] public event MethodInvoker Invalidated { add { invalidate += value; } remove { invalidate -= value; } }




		public abstract void Render(Graphics g, RenderingContext context);

		//
		// Layout main support
		//
		[NonSerialized]
		private int myLayoutSuspensionCount = 0;
		/// <summary>
		/// When true, a child's InvalidateLayout is passed up to this component instead of stopping
		/// at the child.
		/// </summary>
		private bool myLayoutDependsOnChildren = false;
		/// <summary>
		/// Holds HostedComponent children in the order they were added. AddChild and RemoveChild
		/// update it together with the host's children.
		/// </summary>
		private ArrayList myChildren = new ArrayList();
		/// <summary>
		/// Empty by default, so a component with nothing to arrange needs no override.
		/// </summary>
		public virtual void DoLayout(Graphics g, RenderingContext c) {
		}
		/// <summary>
		/// The component lays itself out before its children, depth first and in list order. For A
		/// with children B and C, where B has child D, the order is A, B, D, C. Layout suspension
		/// is not checked here.
		/// </summary>
		public void DoLayoutWithChildren(Graphics g, RenderingContext c) {
			DoLayout(g, c);

			for (int childGraphicalObjectIndex = 0; childGraphicalObjectIndex < myChildren.Count; childGraphicalObjectIndex++)
				(myChildren[childGraphicalObjectIndex] as HostedComponent).DoLayoutWithChildren(g, c);
		}
		/// <summary>
		/// Suspensions nest as a counter. After two SuspendLayout calls, two ResumeLayout calls are
		/// needed before IsLayoutSuspended returns false.
		/// </summary>
		public virtual void SuspendLayout() {
			myLayoutSuspensionCount++;
		}
		public virtual void ResumeLayout() {
			// Calling ResumeLayout without a matching SuspendLayout fails this check instead of
			// letting the count go negative.
			Param.Check(myLayoutSuspensionCount > 0);
			myLayoutSuspensionCount--;
		}
		public virtual bool IsLayoutSuspended() {
			return myLayoutSuspensionCount > 0;
		}
		protected void AddChild(HostedComponent c) {
			Param.NotNull(c);
			// Adding the same child twice is rejected here, before either the local list or the
			// host is changed.
			Param.NotPartOf(myChildren, c);

			myChildren.Add(c);
			myHost.AddChild(c.Host);
		}
		protected void RemoveChild(HostedComponent c) {
			Param.NotNull(c);
			// The component must already be a child, so a second removal of the same child is
			// rejected.
			Param.PartOf(myChildren, c);

			myChildren.Remove(c);
			myHost.RemoveChild(c.Host);
		}

		public bool LayoutDependsOnChildren {
			get { return myLayoutDependsOnChildren; }
			set { myLayoutDependsOnChildren = value; }
		}

		public void InvalidateLayout() {
			// The request climbs while each parent depends on its children. For C under B under A,
			// where only B depends on its children: C defers to B, A does not depend on its
			// children, so B's host is the one invalidated.
			if (Parent != null && Parent.LayoutDependsOnChildren) {
				Parent.InvalidateLayout();
				return;
			}

			myHost.InvalidateLayout();
		}

		public bool IsPartOfActiveForm() {
			return myHost.IsPartOfActiveForm();
		}
		public Cursor Cursor {
			get { return myHost.Cursor; }
			set { myHost.Cursor = value; }
		}
		public string ToolTipText {
			get { return myHost.ToolTipText; }
			set { myHost.ToolTipText = value; }
		}
		public Point PointToClient(Point p) {
			return myHost.PointToClient(p);
		}

		[NonSerialized]
		public CanDragDelegate CanDrag;

		#region Events
		EventHandler mouseEnter;
		[NonSerializedEvent]
		public event EventHandler MouseEnter { add { mouseEnter += value; } remove { mouseEnter -= value; } }
		public virtual void OnMouseEnter(EventArgs args) {
			if (mouseEnter != null) mouseEnter(this, args);
		}

		MouseEventHandler mouseDown;
		[NonSerializedEvent]
		public event MouseEventHandler MouseDown { add { mouseDown += value; } remove { mouseDown -= value; } }
		public virtual void OnMouseDown(MouseEventArgs args) {
			if (mouseDown != null) mouseDown(this, args);
		}
		MouseEventHandler mouseUp;
		[NonSerializedEvent]
		public event MouseEventHandler MouseUp { add { mouseUp += value; } remove { mouseUp -= value; } }
		public virtual void OnMouseUp(MouseEventArgs args) {
			if (mouseUp != null) mouseUp(this, args);
		}
		MouseEventHandler mouseMove;
		[NonSerializedEvent]
		public event MouseEventHandler MouseMove { add { mouseMove += value; } remove { mouseMove -= value; } }
		public virtual void OnMouseMove(MouseEventArgs args) {
			if (mouseMove != null) mouseMove(this, args);
		}
		EventHandler mouseHover;
		[NonSerializedEvent]
		public event EventHandler MouseHover { add { mouseHover += value; } remove { mouseHover -= value; } }
		public virtual void OnMouseHover(EventArgs args) {
			if (mouseHover != null) mouseHover(this, args);
		}
		MouseEventHandler mouseWheel;
		[NonSerializedEvent]
		public event MouseEventHandler MouseWheel { add { mouseWheel += value; } remove { mouseWheel -= value; } }
		public virtual void OnMouseWheel(MouseEventArgs args) {
			if (mouseWheel != null) mouseWheel(this, args);
		}
		EventHandler mouseLeave;
		[NonSerializedEvent]
		public event EventHandler MouseLeave { add { mouseLeave += value; } remove { mouseLeave -= value; } }
		public virtual void OnMouseLeave(EventArgs args) {
			if (mouseLeave != null) mouseLeave(this, args);
		}

		KeyEventHandler keyDown;
		[NonSerializedEvent]
		public event KeyEventHandler KeyDown { add { keyDown += value; } remove { keyDown -= value; } }
		public virtual void OnKeyDown(KeyEventArgs key) {
			// Handlers are skipped when an earlier stage has already set Handled, so a key is not
			// processed twice.
			if (keyDown != null && !key.Handled) {
				keyDown(this, key);
			}
		}
		KeyPressEventHandler keyPress;
		[NonSerializedEvent]
		public event KeyPressEventHandler KeyPress { add { keyPress += value; } remove { keyPress -= value; } }
		public virtual void OnKeyPress(KeyPressEventArgs key) {
			// Same Handled rule as OnKeyDown, applied to character input.
			if (keyPress != null && !key.Handled) {
				keyPress(this, key);
			}
		}
		KeyEventHandler keyUp;
		[NonSerializedEvent]
		public event KeyEventHandler KeyUp { add { keyUp += value; } remove { keyUp -= value; } }
		public virtual void OnKeyUp(KeyEventArgs key) {
			// Same Handled rule as OnKeyDown, applied to key release.
			if (keyUp != null && !key.Handled) {
				keyUp(this, key);
			}
		}
		/// <summary>
		/// Raises ContextMenu with a caller-chosen sender instead of this. Like the other overload,
		/// it does nothing while the left mouse button is held, as reported by Control.MouseButtons
		/// at call time.
		/// </summary>
		public void OnContextMenu(MouseEventArgs args, object eventSource) {
			if (contextMenu != null && (Control.MouseButtons & MouseButtons.Left) == 0)
				contextMenu(eventSource, args);
		}
		MouseEventHandler contextMenu;
		[NonSerializedEvent]
		public event MouseEventHandler ContextMenu { add { contextMenu += value; } remove { contextMenu -= value; } }
		public virtual void OnContextMenu(MouseEventArgs args) {
			// The left-button test reads the live button state, not args.Button. A context menu is
			// suppressed whenever the left button is down, even if the event came from another
			// button.
			if (contextMenu != null && (Control.MouseButtons & MouseButtons.Left) == 0) {
				contextMenu(this, args);
			}
		}



		[NonSerialized]
		public IsInputKeyFunction IsInputKey;

		[NonSerialized]
		public IsInputCharFunction IsInputChar;





		MouseEventHandler click;
		[NonSerializedEvent]
		public event MouseEventHandler Click { add { click += value; } remove { click -= value; } }
		public virtual void OnClick(MouseEventArgs args) {
			// Focus is taken before the Click handlers run, so the handlers see the component as
			// focused (if Focus succeeded).
			Focus();
			if (click != null) click(this, args);
		}
		MouseEventHandler doubleClick;
		[NonSerializedEvent]
		public event MouseEventHandler DoubleClick { add { doubleClick += value; } remove { doubleClick -= value; } }
		public virtual void OnDoubleClick(MouseEventArgs args) {
			if (doubleClick != null) doubleClick(this, args);
		}
		/// <summary>
		/// Lets a caller raise DoubleClick with another sender, like the two-argument
		/// OnContextMenu.
		/// </summary>
		public virtual void OnDoubleClick(object sender, MouseEventArgs args) {
			if (doubleClick != null) doubleClick(sender, args);
		}
		MouseEventHandler dragStart;
		[NonSerializedEvent]
		public event MouseEventHandler DragStart { add { dragStart += value; } remove { dragStart -= value; } }
		public virtual void OnDragStart(MouseEventArgs args) {
			if (dragStart != null) dragStart(this, args);
		}
		MouseEventHandler drag;
		[NonSerializedEvent]
		public event MouseEventHandler Drag { add { drag += value; } remove { drag -= value; } }
		public virtual void OnDrag(MouseEventArgs args) {
			if (drag != null) drag(this, args);
		}
		MouseEventHandler dragEnd;
		[NonSerializedEvent]
		public event MouseEventHandler DragEnd { add { dragEnd += value; } remove { dragEnd -= value; } }
		public virtual void OnDragEnd(MouseEventArgs args) {
			if (dragEnd != null) dragEnd(this, args);
		}
		EventHandler dragInterrupted;
		[NonSerializedEvent]
		public event EventHandler DragInterrupted { add { dragInterrupted += value; } remove { dragInterrupted -= value; } }
		public virtual void OnDragInterrupted(EventArgs args) {
			if (dragInterrupted != null) dragInterrupted(this, args);
		}
		MouseEventHandler systemDragStart;
		[NonSerializedEvent]
		public event MouseEventHandler SystemDragStart { add { systemDragStart += value; } remove { systemDragStart -= value; } }
		public virtual void OnSystemDragStart(MouseEventArgs args) {
			if (systemDragStart != null) systemDragStart(this, args);
		}
		DragEventHandler systemDragEnter;
		[NonSerializedEvent]
		public event DragEventHandler SystemDragEnter { add { systemDragEnter += value; } remove { systemDragEnter -= value; } }
		public virtual void OnSystemDragEnter(DragEventArgs args) {
			if (systemDragEnter != null) systemDragEnter(this, args);
		}
		DragEventHandler systemDragOver;
		[NonSerializedEvent]
		public event DragEventHandler SystemDragOver { add { systemDragOver += value; } remove { systemDragOver -= value; } }
		public virtual void OnSystemDragOver(DragEventArgs args) {
			if (systemDragOver != null) systemDragOver(this, args);
		}
		DragEventHandler systemDragDrop;
		[NonSerializedEvent]
		public event DragEventHandler SystemDragDrop { add { systemDragDrop += value; } remove { systemDragDrop -= value; } }
		public virtual void OnSystemDragDrop(DragEventArgs args) {
			if (systemDragDrop != null) systemDragDrop(this, args);
		}
		EventHandler systemDragLeave;
		[NonSerializedEvent]
		public event EventHandler SystemDragLeave { add { systemDragLeave += value; } remove { systemDragLeave -= value; } }
		public virtual void OnSystemDragLeave(EventArgs args) {
			if (systemDragLeave != null) systemDragLeave(this, args);
		}
		QueryContinueDragEventHandler systemQueryContinueDrag;
		[NonSerializedEvent]
		public event QueryContinueDragEventHandler SystemQueryContinueDrag { add { systemQueryContinueDrag += value; } remove { systemQueryContinueDrag -= value; } }
		public virtual void OnSystemQueryContinueDrag(QueryContinueDragEventArgs args) {
			if (systemQueryContinueDrag != null) systemQueryContinueDrag(this, args);
		}
		EventHandler sizeChanged;
		[NonSerializedEvent]
		public event EventHandler SizeChanged { add { sizeChanged += value; } remove { sizeChanged -= value; } }
		public virtual void OnSizeChanged(EventArgs args) {
			if (sizeChanged != null) sizeChanged(this, args);
		}

		EventHandler gotFocus;
		[NonSerializedEvent]
		public event EventHandler GotFocus { add { gotFocus += value; } remove { gotFocus -= value; } }
		public virtual void OnGotFocus(EventArgs args) {
			// Subscribers run first. The repaint that follows also raises Invalidated.
			if (gotFocus != null) gotFocus(this, args);
			if (RepaintOnFocusChange) Invalidate();
		}
		EventHandler lostFocus;
		[NonSerializedEvent]
		public event EventHandler LostFocus { add { lostFocus += value; } remove { lostFocus -= value; } }
		public virtual void OnLostFocus(EventArgs args) {
			// Mirrors OnGotFocus, so focus-dependent drawing is refreshed when focus leaves.
			if (lostFocus != null) lostFocus(this, args);
			if (RepaintOnFocusChange) Invalidate();
		}
		/// <summary>
		/// True by default. A subclass that draws nothing focus-specific can clear it to skip the
		/// repaint on each focus change.
		/// </summary>
		protected bool RepaintOnFocusChange = true;

		ControlEnteredByTabOrShiftTab controlEnteredByTabOrShiftTab;
		[NonSerializedEvent]
		public event ControlEnteredByTabOrShiftTab ControlEnteredByTabOrShiftTab { add { controlEnteredByTabOrShiftTab += value; } remove { controlEnteredByTabOrShiftTab -= value; } }
		public virtual void OnControlEnteredByTabOrShiftTab(bool shift) {
			// The shift flag is passed through unchanged to the handlers.
			if (controlEnteredByTabOrShiftTab != null) controlEnteredByTabOrShiftTab(this, shift);
		}
		#endregion
	}
}
