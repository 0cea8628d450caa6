/*
 * WinForms control that hosts a single HostedComponent and turns control events into calls on it.
 * Painting and layout are handed over with the shared screen rendering context, focus and keys are
 * forwarded, and raw mouse down, move and up are turned into click, double-click, internal drag
 * and system drag notifications. Layout requests are queued with BeginInvoke and counted, so a
 * burst of requests collapses into one PerformLayout, or into one forced layout once the burst has
 * run longer than half a second. Many handlers call the hosted component directly, so one needs to
 * be set before input arrives.
 */
using System;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts {
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.Serialization;

    public class ScreenHost : Control, ComponentHost, IDisposable, ISerializable {
        /// <summary>
        /// Parent as a ComponentHost, refreshed in OnParentChanged; null when the parent is not
        /// one.
        /// </summary>
        private ComponentHost myCachedParent;
        /// <summary>
        /// MinValue so the first click can never count as part of a double click.
        /// </summary>
        private DateTime myTimeOfLastClick = DateTime.MinValue;
        private ToolTip myToolTip;
        /// <summary>
        /// Layout callbacks queued by InvalidateLayout and not yet consumed.
        /// </summary>
        private int myInvalidateLayoutCount;
        /// <summary>
        /// Queued callbacks to discard because a forced layout has already covered them.
        /// </summary>
        private int myInvalidateLatersToIgnore;
        private DateTime myFirstInvalidateLayoutTime;
        /// <summary>
        /// Press awaiting its release or a drag; null when none is pending.
        /// </summary>
        private MouseEventArgs myLastMouseDown;
        private bool myDragStarted;
        private Point myPositionOfLastClick;
        /// <summary>
        /// 1 after a single click, 2 after a double click, so a third quick click starts over as a
        /// single.
        /// </summary>
        private int myLastClickCount;
        private HostedComponent myHostedComponent;

        public ScreenHost() {
            // Double buffering with all painting in WM_PAINT, together with the empty
            // OnPaintBackground, keeps repaints flicker-free; ResizeRedraw repaints on every
            // resize, and AllowDrop enables the drag-and-drop handlers.
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.AllowDrop = true;
            this.Selectable = true;
        }

        protected override void Select(bool directed, bool forward) {
            base.Select(directed, forward);
            // Tab navigation (directed) tells the hosted component it was entered, passing true
            // when moving backwards.
            if (directed) {
                myHostedComponent.OnControlEnteredByTabOrShiftTab(!forward);
            }
        }


        public bool Selectable {
            get { return GetStyle(ControlStyles.Selectable); }
            set { SetStyle(ControlStyles.Selectable, value); }
        }

        /// <summary>
        /// Walks up parents until an AvalancheFormBase; the control must sit inside one, or the
        /// walk runs past the top and fails.
        /// </summary>
        private Control FindActiveControl(Control someControlDeepInForm) {
            Control c = someControlDeepInForm;
            while (!(c is AvalancheFormBase)) {
                c = c.Parent;
            }

            AvalancheFormBase form = (AvalancheFormBase) c;
            return form.ActiveControl;
        }

        protected override void OnGotFocus(EventArgs args) {
            if (myHostedComponent != null) {
                myHostedComponent.OnGotFocus(args);
            }
        }

        protected override void OnLostFocus(EventArgs args) {
            base.OnLostFocus(args);
            if (myHostedComponent != null) {
                myHostedComponent.OnLostFocus(args);
            }
        }

        // ISerializable
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Children go in as a copied ArrayList of the Controls collection, so the stored list
            // does not follow later changes to it.
            info.AddValue("myHostedComponent", myHostedComponent);

            System.Collections.ArrayList controls = new System.Collections.ArrayList(this.Controls);
            info.AddValue("children", controls);

            // information that updates myHostedComponent.Parent etc
            info.AddValue("TabStop", this.TabStop);
            info.AddValue("TabIndex", this.TabIndex);
            info.AddValue("Selectable", this.Selectable);

            // Serialization of the parent relationship is turned off
            // because it screws up the copying of graphical views (because
            // the copy would have the original view as its parent).
        }

        public HostedComponent HostedComponent {
            get { return myHostedComponent; }
            // Setting a component repaints, since the component draws the whole surface.
            set {
                myHostedComponent = value;
                Invalidate();
            }
        }

        public ComponentHost GetParent() {
            return myCachedParent;
        }

        protected override void OnParentChanged(EventArgs e) {
            base.OnParentChanged(e);
            myCachedParent = Parent as ComponentHost;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                GC.SuppressFinalize(this);
            }

            // Tells the hosted component it is gone and drops the reference, which OnMouseUp
            // checks for; the tooltip, if one was created, is disposed with the control.
            if (disposing) {
                if (myHostedComponent != null) {
                    myHostedComponent.OnDisposed();
                    myHostedComponent = null;
                }

                if (myToolTip != null) {
                    myToolTip.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e) {

            if (myHostedComponent != null) {
                // Renders through the shared screen context before base.OnPaint raises the Paint
                // event, so Paint handlers draw on top.
                myHostedComponent.Render(e.Graphics, ScreenRenderingContext.Instance);
            }

            base.OnPaint(e);
        }
        
        protected override void OnPaintBackground(PaintEventArgs pevent) {
            // don't paint background because this leads to flicker
            // in particular when using Invalidate()
            // maybe it would be also okay to paint the entire background here
            // but as our component draws the entire background it's okay
            // to not to paint it here
            // do not call base.OnPaintBackground
        }

        public bool IsPartOfActiveForm() {
            Form myForm = this.FindForm();
            // An MDI child counts as active when it is its parent's ActiveMdiChild, because
            // Form.ActiveForm reports the MDI parent rather than the child; FindForm must find a
            // form.
            if (myForm.IsMdiChild) {
                return myForm.MdiParent.ActiveMdiChild == myForm;
            } else {
                return Form.ActiveForm == myForm;
            }
        }

        public RenderingContext RenderingContext {
            get { return ScreenRenderingContext.Instance; }
        }

        /// <summary>
        /// An empty string means no tooltip: the getter returns it when none exists, setting it
        /// disposes the ToolTip, and a non-empty value creates one on first use. Null is rejected
        /// and an unchanged value does nothing.
        /// </summary>
        public new string ToolTipText {
            get {
                return myToolTip != null ? myToolTip.GetToolTip(this) : "";
            }
            set {
                Param.NotNull(value);
                if (value == ToolTipText) return;

                if (value != "") {
                    if (myToolTip == null) {
                        myToolTip = new ToolTip();
                        // Mono shows a tip only while its own form is Form.ActiveForm, which an MDI child never is.
                        myToolTip.ShowAlways = Environment.OSVersion.Platform != PlatformID.Win32NT;
                    }
                    myToolTip.SetToolTip(this, value);
                } else {
                    if (myToolTip != null) {
                        myToolTip.Dispose();
                        myToolTip = null;
                    }
                }
            }
        }

        /// <summary>
        /// The argument must be a ScreenHost; setting Parent runs OnParentChanged, which refreshes
        /// the child's cached parent.
        /// </summary>
        public void AddChild(ComponentHost host) {
            ScreenHost child = (ScreenHost) host;
            child.Parent = this;
        }

        public void RemoveChild(ComponentHost host) {
            ScreenHost child = (ScreenHost)host;
            child.Parent = null;
        }

        protected override void OnLayout(LayoutEventArgs levent) {

            if (myHostedComponent != null) {
                // Lays out the hosted component and its children with a temporary Graphics for
                // measuring, disposed right after.
                using (Graphics g = CreateGraphics()) {
                    myHostedComponent.DoLayoutWithChildren(g, this.RenderingContext);
                }
            }
        }

        protected override bool IsInputKey(Keys k) {
            // A null IsInputKey delegate means false, leaving the key to normal dialog handling.
            return myHostedComponent.IsInputKey != null && myHostedComponent.IsInputKey(k);
        }

        // this tells .NET that we want to process this keypress
        // even if it's a dialog character; for example, if the focus is on
        // the tree but the mouse is over a chart and we want the chart to intercept 
        // the repeated keypresses that are to scroll the chart.
        protected override bool IsInputChar(char c) {
            return myHostedComponent.IsInputChar != null && myHostedComponent.IsInputChar(c);
        }

        #region ComponentHost Members

        /// <summary>
        /// Hidden controls are skipped; withChildren also invalidates child controls.
        /// </summary>
        public void InvalidateContents(bool withChildren) {
            if (Visible) {
                Invalidate(withChildren);
            }
        }

        public void InvalidateContents(Rectangle rect) {
            if (Visible) {
                Invalidate(rect);
            }
        }

        // This can be used to call PerformLayout() on the Control:
        // When not visible:
        //      It could call it if useful but need not call it
        // When visible
        //      It must call PerformLayout() if it hasn't been called already.
        //      Just calling PerformLayout() isn't sufficient because it doesn't take
        //      into account the time of resizing.
        //
        // Working description:
        //
        // In ScreenHost:
        //   It will delay calling of PerformLayout() even if calls have been made.
        //
        //   In this way, performance is dramatically improved when Serializing
        //   a lot of controls onto a form.
        //
        //   The delay is 0.5 seconds from the first invalidation
        public void InvalidateLayout() {
            if (myHostedComponent.IsLayoutSuspended()) {
                return;
            }
            
            if (IsHandleCreated) {
                // The first request of a burst starts the half-second clock; each request then
                // queues one InvalidateLayoutLater on the UI thread, and the count tracks how many
                // are outstanding.
                if (myInvalidateLayoutCount == 0) {
                    myFirstInvalidateLayoutTime = DateTime.Now;
                }
                myInvalidateLayoutCount++;
                BeginInvoke(new MethodInvoker(InvalidateLayoutLater));
            }

            else {
                // Without a handle BeginInvoke cannot be used, so the counters are reset;
                // OnHandleCreated requests layout again once the handle exists.
                myInvalidateLayoutCount = 0;
                myInvalidateLatersToIgnore = 0;
            }
        }

        /// <summary>
        /// Consumes one queued request, first dropping callbacks made redundant by a forced layout.
        /// Layout runs only when the last outstanding request arrives or the burst has lasted over
        /// 0.5 seconds: three quick requests give count 3, the first two callbacks bring it to 2
        /// and 1 and do nothing, and the third reaches 0 and lays out.
        /// </summary>
        private void InvalidateLayoutLater() {
            if (myInvalidateLatersToIgnore > 0) {
                myInvalidateLatersToIgnore--;
                return;
            }

            if (IsDisposed) {
                return;
            }

            if (!IsHandleCreated) {
                // something like the chart has been disposed
                return;
            }

            myInvalidateLayoutCount--;

            // Any zero-sized or hidden control up the parent chain cancels this pass after the
            // decrement above; OnVisibleChanged lays out again when the control is shown.
            for(Control ctrl = this; ctrl != null; ctrl = ctrl.Parent) {
                if (ctrl.ClientSize == new Size(0,0) || !ctrl.Visible) {
                    // we don't want to Perform layout on
                    // controls with zero size: it damages
                    // the look of the control when we do
                    // need to perform layout - for example
                    // VBScriptControl could be serialized in
                    // with a false width and height.
                    return;
                }
            }

            if (myInvalidateLayoutCount == 0) {
                PerformLayout();
            }
            else {
                // Forced layout: if 4 callbacks are still queued, all 4 are marked to be ignored
                // and the count restarts at 0, so the next request starts a new burst.
                DateTime now = DateTime.Now;
                if (now - myFirstInvalidateLayoutTime > TimeSpan.FromSeconds(0.5)) {
                    myInvalidateLatersToIgnore = myInvalidateLayoutCount;
                    myInvalidateLayoutCount = 0;
                    PerformLayout();
                }
            }
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            
            // Requests made before the handle existed were dropped, so layout is requested again
            // here.
            this.InvalidateLayout();
        }

        public void SelectNextControl() {
            // Moves through the parent's tab order forwards, tab stops only, into nested
            // containers and wrapping at the end; requires a parent.
            Parent.SelectNextControl(this, true, true, true, true);
        }

        public void SelectPreviousControl() {
            Parent.SelectNextControl(this, false, true, true, true);
        }
        #endregion


        protected override void WndProc(ref Message m) {
            // Handles one window message itself, raising a right-button context-menu event on the
            // hosted component instead of passing it to base; every other message goes to base.
            if (m.Msg == 0x007B) {
                // The low and high 16 bits of lParam are the screen x and y, cast to short so
                // negative coordinates keep their sign: lParam 0x00640032 gives (50, 100).
                int lParam = (int)m.LParam;
                uint x = (uint)lParam;
                short xx = (short)(x % 65536);
                short xy = (short)(x / 65536);
                Point p = new Point(xx, xy);
                if (xx != -1 && xy != -1) // not keyboard
                {
                p = this.PointToClient(p);
                }
                // In the (-1, -1) case the point is passed on unconverted.
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Right, 1, p.X, p.Y, 0);
                myHostedComponent.OnContextMenu(e);

            }
            else {
            base.WndProc(ref m);
        }
        }

        protected override void OnMouseEnter(EventArgs args) {
            base.OnMouseEnter(args);
            myHostedComponent.OnMouseEnter(args);
        }

        protected override void OnMouseDown(MouseEventArgs args) {
            
            base.OnMouseDown(args);
            // The press takes focus first, so the key events that follow reach this control.
            if (!this.Focused) {
                Focus();
            }

            myHostedComponent.OnMouseDown(args);
            // A press that arrives during an internal drag interrupts that drag.
            if (myDragStarted) {
                myHostedComponent.OnDragInterrupted(args);
                myDragStarted = false;
            }
            
            // The pending press toggles: a second press while one is still pending, such as
            // another button, clears it, so the next release gives neither a click nor a drag.
            if (myLastMouseDown == null) {
                myLastMouseDown = args;
            }
            else {
                myLastMouseDown = null;
            }
        }

        protected override void OnMouseUp(MouseEventArgs args) {
            base.OnMouseUp (args);

            if (myHostedComponent == null) {
                // hostedComponent reset to null, for example, by deleting a view
                return;
            }

            myHostedComponent.OnMouseUp(args);

            // A drag ends normally only when released with the button that started it; any other
            // button interrupts it.
            if (myDragStarted) {
                if (args.Button == myLastMouseDown.Button) {
                    myHostedComponent.OnDragEnd(args);
                }
                else {
                    myHostedComponent.OnDragInterrupted(args);
                }
                myDragStarted = false;
            }

            else if (myLastMouseDown != null) {
                // Without a drag, a release within SystemInformation.DragSize of the press is a
                // click; the click and double-click events receive the press arguments, not the
                // release.
                int dx = Math.Abs(args.X - myLastMouseDown.X);
                int dy = Math.Abs(args.Y - myLastMouseDown.Y);
                Size dragSize = SystemInformation.DragSize;
                if (dx < dragSize.Width && dy < dragSize.Height) {
                    // Double click: within DoubleClickTime, converted from milliseconds to ticks
                    // (500 ms is 5,000,000 ticks), inside DoubleClickSize of the previous click,
                    // and only if that one was a single click.
                    bool isDoubleClick = DateTime.Now - myTimeOfLastClick < new TimeSpan(SystemInformation.DoubleClickTime * TimeSpan.TicksPerMillisecond) &&
                        Math.Abs(myPositionOfLastClick.X - args.X) < SystemInformation.DoubleClickSize.Width &&
                        Math.Abs(myPositionOfLastClick.Y - args.Y) < SystemInformation.DoubleClickSize.Height &&
                        myLastClickCount == 1;

                    if (isDoubleClick) {
                        myHostedComponent.OnDoubleClick(myLastMouseDown);
                        myLastClickCount = 2;
                    }
                    else {
                        myHostedComponent.OnClick(myLastMouseDown);
                        myLastClickCount = 1;
                    }

                    myTimeOfLastClick = DateTime.Now;
                    myPositionOfLastClick = new Point(args.X, args.Y);
                }
            }

            // Cleared after every release, so the next press starts afresh.
            myLastMouseDown = null;
        }

        protected override void OnMouseMove(MouseEventArgs args) {
            base.OnMouseMove(args);
            try {
                myHostedComponent.OnMouseMove(args);
            }
            catch (Exception) {
                // Happens when the mouse moves over some controls
                // after they were invalidated on a background thread.
            }

            // With a press pending, moving at least DragSize on either axis asks CanDrag: Internal
            // starts an in-control drag and sends its first OnDrag, System starts a system
            // drag-and-drop.
            if (myLastMouseDown != null) {
                if (myDragStarted) {
                    myHostedComponent.OnDrag(args);
                }
                else {
                    int dx = Math.Abs(args.X - myLastMouseDown.X);
                    int dy = Math.Abs(args.Y - myLastMouseDown.Y);
                    Size dragSize = SystemInformation.DragSize;
                    if (dx >= dragSize.Width || dy >= dragSize.Height) {
                        if (myHostedComponent.CanDrag != null && myHostedComponent.CanDrag(myHostedComponent, myLastMouseDown) == ECanDrag.Internal) {
                            myHostedComponent.OnDragStart(myLastMouseDown);
                            myHostedComponent.OnDrag(args);
                            myDragStarted = true;
                        }

                        else if (myHostedComponent.CanDrag != null && myHostedComponent.CanDrag(myHostedComponent, myLastMouseDown) == ECanDrag.System) {
                            myHostedComponent.OnSystemDragStart(args);
                            // The synthetic release runs the mouse-up path, which clears the
                            // pending press so later moves do not start another drag.
                            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                        }
                    }
                }
            }
        }

        protected override void OnMouseHover(EventArgs args) {
            base.OnMouseHover(args);
            myHostedComponent.OnMouseHover(args);
        }

        protected override void OnMouseWheel(MouseEventArgs args) {
            base.OnMouseWheel(args);
            
            myHostedComponent.OnMouseWheel(args);
        }

        protected override void OnMouseLeave(EventArgs args) {
            base.OnMouseLeave(args);
            
            myHostedComponent.OnMouseLeave(args);
        }

        protected override void OnKeyDown(KeyEventArgs key) {
            // During an internal drag key events reach base but not the hosted component; keys
            // already handled go nowhere.
            if(!key.Handled) {
                base.OnKeyDown(key);
                if (!myDragStarted) {
                    myHostedComponent.OnKeyDown(key);
                }
            }
        }


        protected override void OnKeyPress(KeyPressEventArgs key) {
            if(!key.Handled) {
                base.OnKeyPress(key);
                if (!myDragStarted) {
                    myHostedComponent.OnKeyPress(key);
                }

                // Character 27 during an internal drag interrupts it, clears the pending press and
                // marks the key handled.
                if (key.KeyChar == (char) 27) {
                    if (myDragStarted) {
                        myHostedComponent.OnDragInterrupted(key);
                        myDragStarted = false;
                        myLastMouseDown = null;
                        key.Handled = true;
                    }
                }
            }
        }

        protected override void OnKeyUp(KeyEventArgs key) {
            if(!key.Handled) {
                base.OnKeyUp(key);
                if (!myDragStarted) {
                    myHostedComponent.OnKeyUp(key);
                }
            }
        }

        protected override void OnSizeChanged(EventArgs args) {

            // Layout is suspended around base.OnSizeChanged and resumed without running, so the
            // resize is laid out through the deferred InvalidateLayout path; during a drag neither
            // that layout nor the size notification happens.
            this.SuspendLayout();

            base.OnSizeChanged(args);
            this.ResumeLayout(false);

            if(!myDragStarted) {
                this.InvalidateLayout();
                myHostedComponent.OnSizeChanged(args);
            }
        }

        #region File DragDrop

        protected override void OnDragEnter(DragEventArgs drgevent) {
            base.OnDragEnter (drgevent);
            myHostedComponent.OnSystemDragEnter(drgevent);
        }

        protected override void OnDragOver(DragEventArgs drgevent) {
            base.OnDragOver (drgevent);
            myHostedComponent.OnSystemDragOver(drgevent);
        }

        protected override void OnDragLeave(EventArgs e) {
            base.OnDragLeave (e);
            myHostedComponent.OnSystemDragLeave(e);
        }


        protected override void OnDragDrop(DragEventArgs drgevent) {
            base.OnDragDrop (drgevent);
            myHostedComponent.OnSystemDragDrop(drgevent);
        }


        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent) {
            base.OnQueryContinueDrag (qcdevent);

            // right or middle mouse button pressed
            if ((qcdevent.KeyState & 18) != 0) {
                qcdevent.Action = DragAction.Cancel;
            }

            // The hosted component sees the event after the cancel decision, with Action possibly
            // already set to Cancel.
            myHostedComponent.OnSystemQueryContinueDrag(qcdevent);
        }
        #endregion

        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            // Showing the control lays it out at once, since deferred layout skips hidden
            // controls.
            if (Visible) {
                PerformLayout();
            }
        }

        /// <summary>
        /// Runs the ControlRemoved handling for ctrl without removing it from Controls.
        /// </summary>
        public void UpdateCtrlStatus(Control ctrl) {
            OnControlRemoved(new ControlEventArgs(ctrl));
        }
    }
}
