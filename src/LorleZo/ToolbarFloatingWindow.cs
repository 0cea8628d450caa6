using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorleZo
{
    internal class ToolbarFloatingWindow : Form, IToolbarContainer
    {
        // Floating location info.
        [Serializable]
        public class ToolbarLocationInfo
        {
            public int FloatingX;
            public int FloatingY;
            public bool IsVertical;

            public ToolbarLocationInfo(int floatingX, int floatingY, bool isVertical)
            {
                FloatingX = floatingX;
                FloatingY = floatingY;
                IsVertical = isVertical;
            }
        }

        public bool InCreation_Debug = true;

        private bool myIsInitialized = false;
        private bool myIsInDragMove = false;
        private IRebarContainer myRebarContainer;
        private Point myLocation = Point.Empty;
        private Form myParentForm;
        private Toolbar myToolbar;
        private int myWindowCaptionHeight;
        private bool myInRestoreLocation = false;

        public ToolbarFloatingWindow(Toolbar toolbar, Form parentForm)
        {
            // This overload places the window at the toolbar's current desired drag location.
            Initialize(toolbar, parentForm, toolbar.DesiredDragScreenLocation);
        }

        public ToolbarFloatingWindow(Toolbar toolbar, 
            Form parentForm, 
            Point toolbarInitScreenLocation)
        {
            Initialize(toolbar, parentForm, toolbarInitScreenLocation);
        }

        protected void Initialize(Toolbar toolbar, 
            Form parentForm, 
            Point toolbarInitScreenLocation)
        {
            ControlBox = false;
            Text = "";
            // The frame border height is used as the offset of the caption. It is taken away from
            // Y below, so that the toolbar lands at the requested screen point and the window
            // frame sits above it.
            myWindowCaptionHeight = SystemInformation.FixedFrameBorderSize.Height;
            ShowInTaskbar = false;
            BackColor = SystemColors.ControlLight;

            // support fixing this window to the parent window
            Owner = parentForm;
            myParentForm = parentForm;
            myParentForm.LocationChanged += myParentForm_LocationChanged;

            // update toolbar params and take ownership
            myToolbar = toolbar;
            AdjustToolbarParams();

            // subscribe event handlers
            SubscribeToToolbarEvents();

            // adjust form size to content (toolbar) and show
            ClientSize = myToolbar.Size;
            // ClientSize is set from the toolbar before the toolbar is added, so the window is
            // already sized to its contents.
            Controls.Add(myToolbar);

            // put toolbar in place and show the floating window
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            toolbarInitScreenLocation.Y -= myWindowCaptionHeight;
            DesktopLocation = toolbarInitScreenLocation;

            // just mark that operations like MouseUp can work now
            myIsInitialized = true;
            SaveLocation();
        }

        protected override void Dispose(bool disposing)
        {
            // cleanup
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            // remove children
            if (myToolbar != null)
            {
                // PassToolbarTo(null) releases the toolbar without docking it anywhere. On its
                // own, it leaves myToolbar null.
                PassToolbarTo(null);
            }

            // unsubscribe event handlers
            UnsubscribeFromToolbarEvents();

            // dispose form
            base.Dispose(disposing);
        }

        private void SubscribeToToolbarEvents()
        {
            if (myToolbar != null)
            {
                myToolbar.AlignDefinitionChanged += Toolbar_AlignDefinitionChanged;
                myToolbar.CloseButtonPressed += Toolbar_CloseButtonPressed;
            }
        }

        private void UnsubscribeFromToolbarEvents()
        {
            if (myToolbar != null)
            {
                myToolbar.AlignDefinitionChanged -= Toolbar_AlignDefinitionChanged;
                myToolbar.CloseButtonPressed -= Toolbar_CloseButtonPressed;
            }
        }

        private void AdjustToolbarParams()
        {
            myToolbar.Location = new Point(0, 0);
            myToolbar.ShowToolWindowCaption = true;
            myToolbar.ShowHeader = false;
            Size size = myToolbar.OptimalSize;
            // The toolbar is made one pixel wider and taller than its optimal size.
            size.Width += 1;
            size.Height += 1;
            myToolbar.Size = size;
            // From here on the toolbar reports to this window as its container. Dock Fill keeps it
            // matched to the client area.
            myToolbar.ToolbarContainer = this;
            myToolbar.Dock = DockStyle.Fill;
        }

        private void RestoreToolbarParams()
        {
            // This reverses AdjustToolbarParams so the toolbar looks and sizes like a docked bar
            // again before a rebar takes it.
            myToolbar.Dock = DockStyle.None;
            myToolbar.ShowToolWindowCaption = false;
            myToolbar.ShowHeader = true;
        }

        public void DragStarted(Toolbar source)
        {
        }

        public void DragMoved(Toolbar source)
        {
            if (!myIsInitialized) return;
            // The flag sends InternalDragMoved down the drag branch. It is cleared right after, so
            // other calls take the non-drag branch.
            myIsInDragMove = true;
            InternalDragMoved(source);
            myIsInDragMove = false;
            return;
        }

        public void DragStopped(Toolbar source)
        {
        }

        public void AutoDestruct(Rebar passToolbarTo)
        {
            // Try to destruct only if not already in progress.
            if (!myIsInitialized) return;

            // Return toolbar to rebar.
            PassToolbarTo(passToolbarTo);

            // hide self and destruct
            Hide();
            // base.Dispose() ends in Dispose(true). By then PassToolbarTo has already cleared
            // myIsInitialized and myToolbar, so the override does not release the toolbar a second
            // time.
            base.Dispose();
        }

        public void Replace(Toolbar replaceWith)
        {
            // Set the IsVertical property and the caption of the new toolbar.
            replaceWith.IsVertical = myToolbar.IsVertical;
            replaceWith.ShowToolWindowCaption = true;

            // Release the old toolbar.
            PassToolbarTo(null);
            myToolbar = replaceWith;

            // Set toolbar parameters
            AdjustToolbarParams();

            // subscribe to the toolbar events.
            SubscribeToToolbarEvents();

            // Resize the toolbar and continue to work. 
            ClientSize = myToolbar.Size;
            Controls.Add(myToolbar);
            // Replace re-arms the window only after the new toolbar is fully attached.
            // PassToolbarTo had cleared the flag.
            myIsInitialized = true;
        }

        private void PassToolbarTo(Rebar rebar)
        {
            // Verify not destructing.
            if (!myIsInitialized) return;
            // The flag is cleared first, so that any handler or nested call raised during the
            // hand-over returns early and the toolbar is released only once.
            myIsInitialized = false;

            // unsubscribe event handlers
            UnsubscribeFromToolbarEvents();
            RestoreToolbarParams();
            // remove children
            Controls.Remove(myToolbar);
            // if parent rebar exists, toollbar goes back to being child
            // of the rebar
            if (rebar != null)
                rebar.DockToolbar(myToolbar);

            myToolbar = null;
        }

        private void InternalDragMoved(Toolbar source)
        {
            // don't continue if form is already in destruction progress.
            if (!myIsInitialized) return;

            if (myIsInDragMove)
            {
                // Get toolbar initial offset of Desired drag location
                // from the Top-Left cornet of the toolbar.
                Point offsetPoint = source.OffsetFromDesiredDragPoint;

                // Calculate a new location for the floating wibdow considering
                // the Top-Left cornet of the toolbar.
                Point curLocation = this.Location;
                Point relatedDesiredLocation =
                    new Point(curLocation.X + offsetPoint.X,
                        (Location.Y + offsetPoint.Y));

                // if the required location is not the current one, set the new
                // floating window location to fit the dragging operation.
                if ((this.Location.X != relatedDesiredLocation.X) ||
                    (this.Location.Y != relatedDesiredLocation.Y))
                {
                    this.Location = relatedDesiredLocation;

                    // test whether the toolbar with its new location and size
                    // should float instead of being adjusted to one of the
                    // rebars.
                    Point mouse_POS = MousePosition;
                    // The screen mouse position, not the window position, decides whether a rebar
                    // takes the toolbar.
                    Rebar rebar =
                        myRebarContainer.GetDockingRebar(mouse_POS);
                    if (rebar != null)
                    {
                        // rebar defines ownership over the window

                        // remove children
                        PassToolbarTo(rebar);

                        // hide self and destruct
                        Hide();
                        // The window hides first and then disposes. It is unusable after this
                        // call.
                        base.Dispose();
                    }
                }
            }
            else
            {
                // The mouse button wasn't held (alt + tab)
                // If we're not docked, check if we're not supposed
                // to be docked by this time.
                Point mouse_POS = MousePosition;
                // Outside a drag the window position is left as it is, and only the docking test
                // under the current mouse position runs.
                Rebar rebar =
                    myRebarContainer.GetDockingRebar(mouse_POS);
                if (rebar != null)
                {
                    // remove children
                    PassToolbarTo(rebar);

                    // hide self and destruct
                    Hide();
                    base.Dispose();
                }
            }
            return;
        }

        public Toolbar Toolbar
        {
            get
            {
                return myToolbar;
            }
        }

        public bool IsVertical
        {
            get
            {
                return myToolbar.IsVertical;
            }
            set
            {
                myToolbar.IsVertical = value;
            }
        }

        public IRebarContainer DockingManager
        {
            get
            {
                return myRebarContainer;
            }
            set
            {
                myRebarContainer = value;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing the floating window is refused. The parent form is closed instead, so the
            // window goes away with the parent.
            e.Cancel = true;
            myParentForm.Close();
        }

        internal ToolbarLocationInfo GetToolbarLocationInfo()
        {
            // These are the offsets saved relative to the parent form's client origin, not screen
            // coordinates.
            return new ToolbarLocationInfo(myLocation.X,
                myLocation.Y,
                IsVertical);
        }

        internal void SetToolbarLocationInfo(ToolbarLocationInfo info)
        {
            myToolbar.IsVertical = info.IsVertical;
            myLocation = new Point(info.FloatingX, info.FloatingY);
            RestoreLocation();
        }

        private void SaveLocation()
        {
            // While RestoreLocation is moving the window, the saved offset is not overwritten by
            // the move it causes.
            if (myInRestoreLocation) return;

            // Save the location relative to the parent form
            Point p = myParentForm.PointToScreen(Point.Empty);
            Point myScreenPoint = Location;
            int relativeX = myScreenPoint.X - p.X;
            int relativeY = myScreenPoint.Y - p.Y;
            myLocation = new Point(relativeX, relativeY);
        }

        private void RestoreLocation()
        {
            if (myInRestoreLocation) return;
            // The guard blocks re-entry from the LocationChanged raised by setting Location below.
            // It also makes SaveLocation skip that move.
            myInRestoreLocation = true;

            // Restore the windows relative to the parent form
            Point p = myParentForm.PointToScreen(Point.Empty);
            int x = myLocation.X;
            int y = myLocation.Y;
            Point myScreenPoint = new Point(p.X + x, p.Y + y);
            Location = myScreenPoint;

            myInRestoreLocation = false;
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // don't continue if form is already in destruction progress.
            if (!myIsInitialized) return;
            // Every move of this window after initialization, user drags included, updates the
            // offset relative to the parent.
            SaveLocation();
        }

        // Private event handlers
        private void myParentForm_LocationChanged(object sender, EventArgs e)
        {
            // don't continue if form is already in destruction progress.
            if (!myIsInitialized) return;
            // When the parent moves, this window is placed again at its saved offset, so it
            // travels with the parent.
            RestoreLocation();
        }

        private void Toolbar_AlignDefinitionChanged(object sender, EventArgs e)
        {
            Toolbar toolbar = sender as Toolbar;
            // The border is made sizable only while the new ClientSize is applied, then fixed
            // again so the user still cannot resize the window by hand.
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ClientSize = toolbar.OptimalSize;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
        }

        private void Toolbar_CloseButtonPressed(object sender, EventArgs e)
        {
            // The event is raised again with this window as sender, so listeners see the floating
            // window rather than the toolbar.
            if (CloseButtonPressed != null)
                CloseButtonPressed(this, null);
        }

        public event EventHandler CloseButtonPressed;
    }
}
