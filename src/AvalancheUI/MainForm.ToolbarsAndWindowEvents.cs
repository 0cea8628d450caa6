/*
 * Builds the plug-in start menu, answers toolbar queries, and moves workspaces and their MDI child
 * windows into and out of this main window. A toolbar slot resolves through the quick-start
 * definer, then the custom definer, then the active child form's template, and the toolbar manager
 * is switched over whenever the active MDI child changes. Changing workspace hides the old
 * workspace's windows, reparents and shows the new ones, and holds off MDI-activation and
 * WM_ACTIVATE handling meanwhile, through flags that other MainForm instances also set on this
 * one. User changes to window bounds, state and z-order, new pages and closing a main window
 * become UndoBuffer actions. OnLoad sets up toolbars before the configuration, and Dispose
 * releases the workspace before the toolbars, status bar and menus.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Xml.XPath;
using LorleZo;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Windows.UsefulFunctions;
using DalleZo.Utility.Undo;

namespace AvalancheUI {
    public partial class MainForm : Form, DomObjectContainer, DomObject, IToolbarSource {

        /// <summary>
        /// Rebuilds the menu from the plug-in template groups. A group with one template adds its
        /// item directly, and a larger group becomes a submenu titled with the first template's
        /// GroupText. Example: groups [[A],[B,C]] give a top-level item A and a submenu holding B
        /// and C.
        /// </summary>
        private void FillPlugInStartMenu(Menu menu) {
            // Existing items are disposed, not just removed, so rebuilding the menu again does not
            // leave the old menu items alive.
            MenuUtilities.DisposeAndClearMenuItems(menu);

            FormTemplate[][] groups = GetFormTemplateOrderedGroups();
            foreach(FormTemplate[] templates in groups) {
                ArrayList list = new ArrayList();
                foreach(FormTemplate template in templates) {
                    MenuItem item = new NewFormFromTemplateMenuItem(template);
                    list.Add(item);
                }
                MenuItem[] items = (MenuItem[])list.ToArray(typeof(MenuItem));
                if(items.Length == 1) {
                    menu.MenuItems.Add(items[0]);
                } else {
                    MenuItem groupItem = new MenuItem();
                    groupItem.MenuItems.AddRange(items);
                    groupItem.Text = templates[0].GroupText;
                    menu.MenuItems.Add(groupItem);
                }
            }
        }

        #region Toolbar Related

        public ToolbarManager ToolbarManager {
            get {
                return myToolbarManager;
            }
        }

        /// <summary>
        /// Concatenates the quick-start slot names and the custom slot names, quick-start first.
        /// Example: one quick-start slot and two custom slots give a three-element array with the
        /// quick-start name at index 0.
        /// </summary>
        public string[] GetToolbarSlotNames() {
            string[] quickStartSlotNames = myQuickStartToolbarDefiner.DefinedToolbarSlotNames();
            string[] customSlotNames = myToolbarManager.CustomToolbarDefiner.DefinedToolbarSlotNames();
            string[] slotNames = new string[quickStartSlotNames.Length + customSlotNames.Length];
            Array.Copy(quickStartSlotNames, slotNames, quickStartSlotNames.Length);
            Array.Copy(customSlotNames, 0, slotNames, quickStartSlotNames.Length, customSlotNames.Length);
            return slotNames;
        }
        /// <summary>
        /// Picks the toolbar for a slot in a fixed order: the literal "Quick Start" slot, then a
        /// slot the custom definer contains, then the active child form's template. Returns null
        /// when none of these names a toolbar, including when no child form is active.
        /// </summary>
        public Toolbar GetToolbar(string slotName) {
            string toolbarName = null;
            if(slotName == "Quick Start") {
                toolbarName = myQuickStartToolbarDefiner.GetToolbarNameForSlot(slotName);
            } else if(myToolbarManager.CustomToolbarDefiner.ContainsToolbar(slotName)) {
                toolbarName = myToolbarManager.CustomToolbarDefiner.GetToolbarNameForSlot(slotName);
            } else if(myActiveChildForm != null) {
                toolbarName = myActiveChildForm.Template.GetToolbarNameForSlot(slotName);
            }
            if(toolbarName != null) {
                return myToolbarManager.GetToolbar(toolbarName);
            }
            return null;
        }

        private void OnCustomizeToolbar(object sender, EventArgs e) {
            ToolbarEditorForm.CustomizeToolbars(this, myToolbarManager);
        }

        public IToolbarItemProxy[] GetToolbarItemProxies() {
            return myProxies;
        }

        /// <summary>
        /// Empty virtual hooks, so a subclass can react to the activating and deactivating steps
        /// without the base doing anything.
        /// </summary>
        public virtual void OnEasyActivating() {
        }
        public virtual void OnEasyActivated() {
        }

        public virtual void OnEasyDeactivating() {
        }
        public virtual void OnEasyDeactivated() {
        }
        #endregion

        /// <summary>
        /// Null when there is no active window, so callers must handle null. ActiveFormTemplate
        /// chains the same null check one step further.
        /// </summary>
        private AvalancheForm ActiveAvalancheForm {
            get {
                Window active = ActiveWindow;
                return active == null ? null : active.AvalancheForm;
            }
        }

        private FormTemplate ActiveFormTemplate {
            get {
                AvalancheForm form = ActiveAvalancheForm;
                return form == null ? null : form.Template;
            }
        }

        /// <summary>
        /// Both kit sources are taken with 'as', so a kit that does not implement IConnectionStatus
        /// or IConnectionStatistics leaves that source null. The status bar asks to be hidden by
        /// raising HideStatusBarRequested, and that only clears StatusBarsVisible.
        /// </summary>
        private void InitializeStatusBar() {
            myStatusBarManager = new StatusBarManager();
            myStatusBarManager.Form = this;
            myStatusBarManager.ConnectionStatusSource = ApplicationMain.Kit as IConnectionStatus;
            myStatusBarManager.ConnectionStatisticsSource = ApplicationMain.Kit as IConnectionStatistics;
            myStatusBarManager.Visible = StatusBarsVisible;
            myStatusBarManager.HideStatusBarRequested += OnHideStatusBarRequested;
        }

        /// <summary>
        /// Safe to call twice, because the manager field is nulled after it is disposed. The
        /// handler is unsubscribed before Dispose so no further hide request reaches this form.
        /// </summary>
        private void DeinitializeStatusBar() {
            if(myStatusBarManager != null) {
                myStatusBarManager.HideStatusBarRequested -= OnHideStatusBarRequested;
                myStatusBarManager.Dispose();
                myStatusBarManager = null;
            }
        }

        private void OnHideStatusBarRequested() {
            StatusBarsVisible = false;
        }

        /// <summary>
        /// Registration order is quick-start, common items, each plug-in form template, and finally
        /// the custom definer.
        /// </summary>
        private void DefineToolbars(ToolbarManager toolbarManager) {
            toolbarManager.DefineToolbars(myQuickStartToolbarDefiner);
            toolbarManager.DefineToolbars(new CommonToolbarItemsDefiner());
            foreach(IToolbarDefiner definer in PlugInManager.Instance.FormTemplates) {
                toolbarManager.DefineToolbars(definer);
            }
            toolbarManager.DefineToolbars(myToolbarManager.CustomToolbarDefiner);
        }

        /// <summary>
        /// The order matters here. Slot locations are set before any toolbar is defined, and the
        /// saved custom toolbar names are added before DefineToolbars so the custom definer already
        /// holds them when it is registered.
        /// </summary>
        private void InitializeToolbars() {
            myToolbarManager = new ToolbarManager(this);
            myToolbarManager.Customize = OnCustomizeToolbar;
            SetDefaultToolbarSlotLocations();
            if(myInitData.CustomToolbarNames != null) {
                myToolbarManager.CustomToolbarDefiner.AddToolbarRange(myInitData.CustomToolbarNames);
            }
            DefineToolbars(myToolbarManager);
            // With no saved slot layout, every defined slot is shown. Otherwise the saved layout
            // replaces it.
            if(myInitData.ToolbarSlots == null) {
                myToolbarManager.ShowSlotRange(myToolbarManager.DefinedSlots);
            } else {
                myToolbarManager.ToolbarSlots = myInitData.ToolbarSlots;
            }
            if(myInitData.ToolbarItems != null) {
                myToolbarManager.ChangedToolbarItems = myInitData.ToolbarItems;
            }
            InitializeToolbarControls();

            // The manager is first activated with the main form itself. Child forms are activated
            // later in AdjustToolbarsBasedOnActiveMdiChild.
            myToolbarManager.Activate(this);
            ToolbarManager.WantToGiveUpFocus += ToolbarManager_WantToGiveUpFocus;
        }

        /// <summary>
        /// Every slot starts at the top except "Drawing Tools", which starts on the left.
        /// </summary>
        private void SetDefaultToolbarSlotLocations() {
            myToolbarManager.DefineDefaultInitialSlotLocation(EToolbarLocation.TOP);
            myToolbarManager.DefineInitialSlotLocation("Drawing Tools", EToolbarLocation.LEFT);
        }

        private void CancelWorkspaceTabInPlaceEditing() {
            if (myWorkspaceTabs.InPlaceEditingActive) {
                myWorkspaceTabs.CancelIPE();
            }
        }
        /// <summary>
        /// A mouse press anywhere on the form cancels a pending in-place rename of a workspace tab
        /// before normal handling.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            CancelWorkspaceTabInPlaceEditing();
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Moves a workspace into this window after a user action here; nothing happens if it is
        /// already viewed. Another main form showing the same workspace is emptied first, and is
        /// told to ignore WM_ACTIVATE while this form takes the windows. Afterwards the first other
        /// main form whose ActiveWorkspace is still the old workspace shows it again without
        /// activation.
        /// </summary>
        private void SetWorkspaceAsResultOfUserActionOnThisWindow(Workspace newWorkspace) {
            if (myViewedWorkspace == newWorkspace) {
                return;
            }
            Workspace oldWorkspace = myViewedWorkspace;
            MainForm hackThis = null;
            if (newWorkspace != null) {
                foreach (MainForm window in ApplicationMain.MainForms) {
                    if (window != this && window.myViewedWorkspace == newWorkspace) {
                        window.SetWorkspace(null, false);
                        window.IgnoreWMActivate = true;
                        // Only the last matching form is remembered, and only that form has
                        // IgnoreWMActivate reset below.
                        hackThis = window;
                    }
                }
            }
            SetWorkspace(newWorkspace, true);
            if (oldWorkspace != null) {
                foreach (MainForm window in ApplicationMain.MainForms) {
                    if (window != this && window.ActiveWorkspace == oldWorkspace) {
                        window.SetWorkspace(window.ActiveWorkspace, false);
                        break;
                    }
                }
            }
            if (hackThis != null) {
                hackThis.IgnoreWMActivate = false;
            }
        }

        public bool IgnoreWMActivate {
            get {
                return myIgnoreWMActivate;
            }
            set {
                myIgnoreWMActivate = value;
            }
        }

        /// <summary>
        /// Hides the current workspace's windows and shows newWorkspace's windows as MDI children,
        /// activating each only when activate is true. myIgnoreOnMdiChildActivateEvent is set for
        /// the whole method, because every Show and reparent raises MDI activation; the toolbars
        /// are adjusted once at the end instead. myViewedWorkspace is set in the outer finally, so
        /// it equals newWorkspace even if showing failed. myCurrentWorkspace is set only when the
        /// work completes.
        /// </summary>
        private void SetWorkspace(Workspace newWorkspace, bool activate) {
            myClientArea.Invalidate();

            // When this form is not the application's active form, its focused control is cleared
            // first.
            if(Form.ActiveForm != this) {
                this.ActiveControl = null;
            }
            try {
                myIgnoreOnMdiChildActivateEvent = true;
                if (newWorkspace != null && ActiveWorkspace != null) {
                    // The tab selection is synced with the handler detached, so setting
                    // SelectedIndex does not start another workspace change.
                    myWorkspaceTabs.SelectionChanged -= OnMyWorkspaceTabsSelectionChanged;
                    myWorkspaceTabs.SelectedIndex = ActiveWorkspaceIndex;
                    myWorkspaceTabs.SelectionChanged += OnMyWorkspaceTabsSelectionChanged;
                }
                if (myCurrentWorkspace != null) {
                    try {
                        // Activation events stay ignored while the old windows are hidden, and the
                        // finally re-enables them even if a Hide or Deactivate throws.
                        myCurrentWorkspace.IgnoreWindowActivationEvents();
                        foreach (Window window in myCurrentWorkspace.Windows) {
                            window.BlockWindowPlacement = true;
                            window.Form.Hide();
                            window.BlockWindowPlacement = false;
                        }
                        myCurrentWorkspace.Deactivate();
                    } finally {
                        myCurrentWorkspace.DontIgnoreWindowActivationEvents();
                    }
                    DisconnectWorkspaceEventListeners(myCurrentWorkspace);
                }
                if (newWorkspace != null) {
                    try {
                        newWorkspace.Activate();
                        newWorkspace.IgnoreWindowActivationEvents();
                        // For a non-activating show, every window ignores MDI activate messages
                        // until the finally below clears the flag on all of them.
                        if(!activate) {
                            foreach(Window window in newWorkspace.Windows) {
                                window.AvalancheForm.IgnoreWmMdiActivate = true;
                            }
                        }
                        foreach (Window window in newWorkspace.Windows) {
                            window.Form.StartPosition = FormStartPosition.Manual;
                            window.BlockWindowPlacement = true;
                            bool restoreMaximized = false;
                            // A maximized window is set to Normal before it is reparented and
                            // restored, then maximized again after it is shown.
                            if (window.Form.WindowState == FormWindowState.Maximized) {
                                window.Form.WindowState = FormWindowState.Normal;
                                restoreMaximized = true;
                            }
                            // A form owned by another MDI parent is detached first. A form already
                            // parented here is assigned again.
                            if (window.Form.MdiParent != this) {
                                window.Form.MdiParent = null;
                            }
                            window.Form.MdiParent = this;
                            window.BlockWindowPlacement = false;
                            window.RestoreBoundsAndState();
                            //Need to show a window before we set it as the active MDI child.
                            window.Form.Show();
                            if (window.Form is AddedToWorkspaceListener) {
                                ((AddedToWorkspaceListener)window.Form).AddedToWorkspace();
                            }
                            window.Form.BringToFront();
                            if (restoreMaximized) {
                                window.Form.WindowState = FormWindowState.Maximized;
                            }
                            // Each window is activated in turn, so after the loop the last window
                            // in the Windows order is the active one.
                            if(activate) {
                                window.Form.Activate();
                            }
                            window.RestoreMinLocation();
                            window.SavePositionData();
                            window.OnFormShown();
                        }
                    } finally {
                        foreach(Window window in newWorkspace.Windows) {
                            window.AvalancheForm.IgnoreWmMdiActivate = false;
                        }
                        newWorkspace.DontIgnoreWindowActivationEvents();
                    }
                    ConnectWorkspaceEventListeners(newWorkspace);
                }
                // myCurrentWorkspace must be updated before the toolbar adjustment, which reads
                // the now-active MDI child.
                myCurrentWorkspace = newWorkspace;
                AdjustToolbarsBasedOnActiveMdiChild();
                AdjustTopLevelPluginMenuItems();
            } finally {
                myIgnoreOnMdiChildActivateEvent = false;
                myViewedWorkspace = newWorkspace;
            }
        }

        /// <summary>
        /// These handlers turn user edits to a window into undo actions.
        /// DisconnectWindowEventListeners removes exactly the same set, so the two must be kept in
        /// step.
        /// </summary>
        private void ConnectWindowEventListeners(Window window) {
            window.UserClosingWindow += OnUserClosingWindow;
            window.LocationChangedByUser += OnWindowLocationChangedByUser;
            window.SizeChangedByUser += OnWindowSizeChangedByUser;
            window.WindowStateChangeCommandIssuedByUser += OnWindowStateChangeCommandIssuedByUser;
            window.WindowActivatedByUser += OnWindowActivatedByUser;
            window.WindowUpdateRequested += OnWindowUpdateRequested;
            window.LinkRequested += OnWindowLinkRequested;
        }
        private void DisconnectWindowEventListeners(Window window) {
            window.UserClosingWindow -= OnUserClosingWindow;
            window.LocationChangedByUser -= OnWindowLocationChangedByUser;
            window.SizeChangedByUser -= OnWindowSizeChangedByUser;
            window.WindowStateChangeCommandIssuedByUser -= OnWindowStateChangeCommandIssuedByUser;
            window.WindowActivatedByUser -= OnWindowActivatedByUser;
            window.WindowUpdateRequested -= OnWindowUpdateRequested;
            window.LinkRequested -= OnWindowLinkRequested;
        }

        /// <summary>
        /// Reparents a window that was just added to a workspace into this form while painting of
        /// the client area is held off. If another MainForm owned it, that form ignores WM_ACTIVATE
        /// while the window is detached. Listeners are connected only after the window has been
        /// shown and positioned, so the setup steps raise no undo actions.
        /// </summary>
        private void OnWindowAdded(Workspace owner, Window window) {
            CancelWorkspaceTabInPlaceEditing();
            using (new PaintingProhibitor(myClientArea)) {
                window.Form.StartPosition = FormStartPosition.Manual;
                window.BlockWindowPlacement = true;
                if (window.Form.MdiParent != this && window.Form.MdiParent != null) {
                    MainForm oldMainForm = window.Form.MdiParent as MainForm;
                    oldMainForm.IgnoreWMActivate = true;
                    window.Form.MdiParent = null;
                    oldMainForm.IgnoreWMActivate = false;
                }
                window.Form.MdiParent = this;
                window.BlockWindowPlacement = false;
                window.RestoreBoundsAndState();
                window.Form.Show();
                if (window.Form is AddedToWorkspaceListener) {
                    ((AddedToWorkspaceListener)window.Form).AddedToWorkspace();
                }
                window.RestoreMinLocation();
                window.SavePositionData();
                window.OnFormShown();
            }
            ConnectWindowEventListeners(window);
        }
        /// <summary>
        /// Listeners are removed before hiding and detaching, so those steps are not recorded as
        /// user changes.
        /// </summary>
        private void OnWindowRemoved(Workspace owner, Window window) {
            DisconnectWindowEventListeners(window);
            if (window.Form != null) {
                window.Form.Hide();
                window.Form.Parent = null;
                window.Form.MdiParent = null;
                // Mono raises no MdiChildActivate when the active child leaves, so the toolbars
                // would keep the closed form.
                if (window.Form == myActiveChildForm as Form)
                    OnMdiChildActivate(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A settings-change message reapplies the menu font if it changed, and reports zero
        /// without reaching the default handler.
        /// </summary>
        protected override void DefWndProc(ref Message m) {
            if(m.Msg == WM_SETTINGCHANGE) {
                MenuFont.ApplyIfChanged();
                m.Result = IntPtr.Zero;
            } else {
                base.DefWndProc(ref m);
            }
        }
        /// <summary>
        /// With one main form the application close path runs directly. Otherwise a dialog asks:
        /// Cancel does nothing, Retry closes the application, and any other result removes only
        /// this window through an undoable DeleteTopLevelWindowAction. The message is never passed
        /// to base.WndProc here.
        /// </summary>
        private void WmClose(ref System.Windows.Forms.Message m) {
            bool close = ApplicationMain.MainForms.Count == 1;
            if (!close) {
                using (CloseWindowOrApp dlg = new CloseWindowOrApp()) {
                    DialogResult result = dlg.ShowDialog(this);
                    if (result == DialogResult.Cancel) {
                        return;
                    } else if (result == DialogResult.Retry) {
                        close = true;
                    }
                }
            }
            if (close) {
                // Clearing the private ContainerControl field by reflection before Validate()
                // stops a pending unvalidated control from blocking validation of the form. A
                // Windows Forms without that field (Mono) keeps no such control, so there is
                // nothing to clear.
                FieldInfo fi = typeof(ContainerControl).GetField("unvalidatedControl", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi != null)
                    fi.SetValue(this, null);
                System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
                // If validation fails, OnClosing is not called, so the exit command is never
                // issued.
                e.Cancel = !Validate();
                if (!e.Cancel) {
                    OnClosing(e);
                }
            } else {
                UndoBuffer.Get.Execute(new DeleteTopLevelWindowAction(this));
            }
        }

        /// <summary>
        /// Finds an existing window that conflicts with a singleton template. WORKSPACE singletons
        /// are searched across the whole configuration, and FORM singletons only in the active
        /// workspace. It returns null for a null template, for NONE, for an unknown type, or when
        /// there is no active workspace.
        /// </summary>
        private Window SingletonWindowToRemove(FormTemplate template) {
            if (template == null) {
                return null;
            }
            switch (template.SingletonType) {
                case FormTemplate.ESingletonType.WORKSPACE:
                    return ApplicationMain.Configuration.FindWindowFromTemplate(template.Moniker);
                case FormTemplate.ESingletonType.FORM:
                    if (ActiveWorkspace != null) {
                        return ActiveWorkspace.FindWindowFromTemplate(template.Moniker);
                    } else {
                        return null;
                    }
                case FormTemplate.ESingletonType.NONE:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Records main-window state changes as undo actions, but treats minimizing as temporary.
        /// Example: Maximized to Minimized stores Maximized and records nothing. Minimized back to
        /// Maximized then matches the stored state and records nothing. Minimized to Normal is
        /// recorded as Maximized to Normal.
        /// </summary>
        private void OnMainWindowStateChanged(MainForm window, FormWindowState oldState, FormWindowState newState) {
            if (oldState == FormWindowState.Minimized && newState == FormWindowState.Minimized) {
                return;
            }
            if (newState == FormWindowState.Minimized) {
                myWindowStateBeforeMinimization = oldState;
                return;
            }
            if (oldState == FormWindowState.Minimized) {
                if (myWindowStateBeforeMinimization == newState) {
                    return;
                }
                oldState = myWindowStateBeforeMinimization;
            }
            UndoBuffer.Get.ExecuteIfNotPartOfOtherAction(new ChangeMainWindowStateAction(window, oldState, newState));
        }

        /// <summary>
        /// Only state changes are passed on, and only once a configuration exists. myLastKnownState
        /// is updated before the notification, so a nested resize sees the new state.
        /// </summary>
        protected override void OnResize(EventArgs args) {
            base.OnResize(args);
            if (ApplicationMain.Configuration != null && myLastKnownState != this.WindowState) {
                FormWindowState lastState = myLastKnownState;
                myLastKnownState = this.WindowState;
                OnMainWindowStateChanged(this, lastState, this.WindowState);
            }
            PerformLayout();
        }

        protected override void WndProc(ref Message m) {
            // Every message is passed to the editor tracker first, whatever branch handles it
            // afterwards.
            EditorTracker.Instance.TrackWndProcMessage(ref m);
            // WM_CLOSE is routed together with session-end messages to
            // WmClose, so logging off or shutting down Windows goes through the same
            // close-window-or-app choice as the close button instead of the default close path.
            if(m.Msg == WM_CLOSE || m.Msg == WM_QUERYENDSESSION || m.Msg == WM_ENDSESSION) {
                WmClose(ref m);
            } else if(m.Msg == WM_EXITSIZEMOVE) {
                // The default handling finishes the move or resize first. The bounds change is
                // recorded only in Normal state, going from myLastKnownBounds to the current
                // Bounds.
                base.WndProc(ref m);
                if(WindowState == FormWindowState.Normal) {
                    OnMainWindowSizeChangedByUser(this, myLastKnownBounds, this.Bounds);
                }
            } else if(m.Msg == WM_ACTIVATE) {
                // Skipped while IgnoreWMActivate is set, which other main forms and
                // SetWorkspaceAsResultOfUserActionOnThisWindow do while moving windows between
                // forms.
                if(!myIgnoreWMActivate) {
                    base.WndProc(ref m);
                }
            } else {
                base.WndProc(ref m);
            }
        }
        /// <summary>
        /// The close continues only when OnExitApplicationCommandIssued returns true. A false
        /// result sets Cancel.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            bool isCancelled = ApplicationMain.OnExitApplicationCommandIssued();
            e.Cancel = !isCancelled;
        }

        #region Maintain toolbars based on which MDI Child is active

        /// <summary>
        /// Fully deactivates the previous child, both in the toolbar manager and in
        /// AvalancheFormBase.ActiveAvalancheForm, before the new one is activated. An active MDI
        /// child that is not an AvalancheForm counts as none, and then all slots are refreshed.
        /// Layout is suspended so the toolbar changes are laid out once. Nothing is done while the
        /// form is disposing.
        /// </summary>
        private void AdjustToolbarsBasedOnActiveMdiChild() {
            if(this.Disposing) {
                return;
            }
            this.SuspendLayout();
            if(myActiveChildForm != null) {
                myToolbarManager.Deactivate(myActiveChildForm);
                myActiveChildForm.onDeactivate(this);
                AvalancheFormBase.ActiveAvalancheForm = null;
                myActiveChildForm = null;
            }
            myActiveChildForm = ActiveMdiChild as AvalancheForm;
            if(myActiveChildForm != null) {
                AvalancheFormBase.ActiveAvalancheForm = myActiveChildForm;
                myActiveChildForm.onActivate(this);
                myToolbarManager.Activate(myActiveChildForm);
            } else {
                myToolbarManager.UpdateAllSlots();
            }
            SetToolbarItemEnablements();
            this.ResumeLayout();
        }
        protected override void OnMdiChildActivate(EventArgs e) {
            // Returns without calling the base handler while SetWorkspace is running, because that
            // method adjusts toolbars and menus itself when it finishes.
            if(myIgnoreOnMdiChildActivateEvent) {
                return;
            }
            base.OnMdiChildActivate(e);
            AdjustToolbarsBasedOnActiveMdiChild();
            AdjustTopLevelPluginMenuItems();
        }
        #endregion

        protected override void Dispose(bool disposing) {
            if(disposing) {
                System.GC.SuppressFinalize(this);
            }
            if(disposing) {
                StopAutoChangePagesTimer();
                DisconnectConfigurationListeners();
                DeinitializeStatusBar();
                ToolbarManager.WantToGiveUpFocus -= ToolbarManager_WantToGiveUpFocus;
                // Clearing the workspace first hides and disconnects its windows and lets another
                // main form pick them up. Only then are the remaining MDI children detached and
                // the toolbar manager disposed.
                SetWorkspaceAsResultOfUserActionOnThisWindow(null);
                foreach(Form form in this.MdiChildren) {
                    form.MdiParent = null;
                }
                if(components != null) {
                    components.Dispose();
                }
                if(myToolbarManager != null) {
                    myToolbarManager.Dispose();
                    myToolbarManager = null;
                }

                StatusBarsVisibleChanged -= OnStatusBarsVisibleChanged;
                if(myStatusBarManager != null) {
                    myStatusBarManager.Dispose();
                    myStatusBarManager = null;
                }
                myMdiClientWrapper.Dispose();
                myWorkspaceTabs.Dispose();
                if (myMainMenu != null) {
                    myMainMenu.Dispose();
                    myMainMenu = null;
                }
                // ApplicationMain is told last, after this form's own resources are released.
                ApplicationMain.OnMainFormDisposed(this);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Saved normal bounds are applied only when they differ from the default empty rectangle.
        /// The last known bounds and state are then taken as the baseline for later undo actions.
        /// Debug playback items are shown only while an action is playing. Toolbars are set up
        /// before the configuration, and mySetWorkspaceOnActivation is set only after both are
        /// done.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            if(myInitData.NormalBounds != default(Rectangle)) {
                RestoredWindowPosition.Set(this, myInitData.NormalBounds);
            }
            this.myLastKnownBounds = RestoredWindowPosition.Get(this);
            this.myLastKnownState = WindowState;
            if(ActionPlayer.IsPlaying) {
                myDebugMenuItem.Enabled = true;
                myDebugMenuItem.Visible = true;
                myDebugExecuteMenuItem.Visible = true;
                myDebugSkipMenuItem.Visible = true;
                myDebugSeparator1.Visible = true;
                myDebugPlaybackMenuItem.Visible = true;
            }
            InitializeToolbars();
            myToolbarManager.ShowSlots();

            InitializeBasedOnConfiguration();

            mySetWorkspaceOnActivation = true;
        }

        /// <summary>
        /// A new snapshot of the toolbar layout, window position, state and active workspace index
        /// is built on every read.
        /// </summary>
        public MainFormData MainFormData {
            get {
                return new MainFormData(
                    myToolbarManager.ToolbarSlots,
                    myToolbarManager.ChangedToolbarItems,
                    myToolbarManager.CustomToolbarNames,
                    RestoredWindowPosition.Get(this),
                    WindowState,
                    ActiveWorkspaceIndex
                );
            }
        }
        /// <summary>
        /// Adds one tab per workspace, tagged with its Workspace, with the selection handler
        /// detached. The handler is attached again before SelectedIndex is set, so that selection
        /// goes through the normal handler. Close buttons appear only when there is more than one
        /// workspace. The active workspace is shown before the configuration listeners are
        /// connected. A "Page-1" workspace is added only when the list is empty, after those
        /// listeners are in place.
        /// </summary>
        private void InitializeBasedOnConfiguration() {
            InitializeStatusBar();
            if(ActionRecorder.IsRecording) {
                myDebugMenuItem.Enabled = true;
                myDebugMenuItem.Visible = true;
                myDebugSaveAsMenuItem.Visible = true;
                ActionRecorder.Get.RecordInitialState(ApplicationMain.GetAsXml());
            }
            myWorkspaceTabs.SelectionChanged -= OnMyWorkspaceTabsSelectionChanged;
            foreach (Workspace workspace in ApplicationMain.Configuration.Workspaces) {
                Crownwood.Magic.Controls.TabPage workspaceTab = new Crownwood.Magic.Controls.TabPage(workspace.Name);
                workspaceTab.Tag = workspace;
                myWorkspaceTabs.TabPages.Add(workspaceTab);
            }
            myWorkspaceTabs.SelectionChanged += OnMyWorkspaceTabsSelectionChanged;
            myWorkspaceTabs.SelectedIndex = ActiveWorkspaceIndex;
            myWorkspaceTabs.ShowClose = ApplicationMain.Configuration.Workspaces.Count > 1;

            if (ApplicationMain.ShouldConvertExpressions || ApplicationMain.ShouldConvertSymbols) {
                // All pages are woken only when a conversion is requested and
                // WakeAllPagesOnFormLoad is set.
                if (ApplicationMain.WakeAllPagesOnFormLoad) {
                    foreach (Workspace workspace in ApplicationMain.Configuration.Workspaces) {
                        workspace.WakeUp();
                    }
                }
            }

            SetWorkspaceAsResultOfUserActionOnThisWindow(this.ActiveWorkspace);
            ConnectConfigurationListeners();

            if (ApplicationMain.Configuration.Workspaces.Count == 0) {
                Workspace firstWorkspace = new Workspace("Page-1");
                ApplicationMain.Configuration.Workspaces.Add(firstWorkspace);
            }
            AdjustTopLevelPluginMenuItems();
            AdjustHibernateAfterMenuCheckState();
            if (ApplicationMain.ShouldConvertExpressions) {
                UpdateTitle();
            }
            if (ApplicationMain.ShouldConvertSymbols && ApplicationMain.ourSymbolNameMappingTracker.Map.Count > 0) {
                UpdateTitle();
            }
        }


        private void OnShowConvertedSymbols(object sender, EventArgs ea) {
            ShowConvertedSymbols();
        }
        private void ShowConvertedSymbols() {
            ApplicationMain.ShowConvertedSymbols(this);
        }

        private void OnShowSymbolConversionMap(object sender, EventArgs ea) {
            ShowSymbolConversionMap();
        }
        private void ShowSymbolConversionMap() {
            ApplicationMain.ShowConvertedSymbols(this);
        }

        /// <summary>
        /// Names a new page one above the highest "Page-N" number. parts[1] is the text between the
        /// first and second '-', and text that does not parse counts as 0. Example: "Page-1",
        /// "Page-3" and "Page-x" give 3, so the new page is "Page-4". With no matching names the
        /// result is "Page-1". The workspace is created through an undoable action.
        /// </summary>
        private void OnMyNewWorkspaceMenuItem_Click(object sender, EventArgs e) {
            int largestPageNumber = 0;
            foreach (Workspace workspace in ApplicationMain.Configuration.Workspaces) {
                if (workspace.Name.StartsWith("Page-")) {
                    string[] parts = workspace.Name.Split('-');
                    int potentialPageNumber;
                    try {
                        potentialPageNumber = int.Parse(parts[1]);
                    } catch {
                        potentialPageNumber = 0;
                    }
                    largestPageNumber = potentialPageNumber > largestPageNumber ? potentialPageNumber : largestPageNumber;
                }
            }
            largestPageNumber++;
            string workspaceName = "Page-" + largestPageNumber;
            UndoBuffer.Get.Execute(new NewWorkspaceUserAction(this, workspaceName));
        }
        /// <summary>
        /// The getter uses IndexOf on the configuration's workspace list, and the setter indexes
        /// that list directly, so the value must be a valid index.
        /// </summary>
        public int ActiveWorkspaceIndex {
            get {
                return myConfiguration.Workspaces.IndexOf(ActiveWorkspace);
            }
            set {
                ActiveWorkspace = myConfiguration.Workspaces[value];
            }
        }

        private void OnMyRenameWorkspaceMenuItem_Click(object sender, EventArgs e) {
            InPlaceEditSelectedWorkspaceTitle();
        }

        
        private void myUndoMenuItem_Click(object sender, EventArgs e) {
            // The precondition is checked with Param.Check before the buffer is asked to undo. The
            // redo handler below does the same.
            Param.Check(UndoBuffer.Get.CanUndo());
            UndoBuffer.Get.Undo();
        }

        private void myRedoMenuItem_Click(object sender, EventArgs e) {
            Param.Check(UndoBuffer.Get.CanRedo());
            UndoBuffer.Get.Redo();
        }

        /// <summary>
        /// Size and location changes use Execute, while state and z-order changes use
        /// ExecuteIfNotPartOfOtherAction.
        /// </summary>
        private void OnMainWindowSizeChangedByUser(MainForm window, Rectangle before, Rectangle after) {
            UndoBuffer.Get.Execute(new ChangeMainWindowBoundsAction(window, before, after));
        }

        private void OnWindowSizeChangedByUser(Window window, Rectangle before, Rectangle after) {
            UndoBuffer.Get.Execute(new ChangeWindowSizeAction(window, before, after));
        }
        private void OnWindowLocationChangedByUser(Window window, Point before, Point after) {
            UndoBuffer.Get.Execute(new ChangeWindowLocationAction(window, before, after));
        }
        /// <summary>
        /// Does nothing when the window already has the requested state. oldState is captured
        /// before the action runs, because the action changes WindowState. Maximizing has its own
        /// action. Other changes also record whether this window was the active MDI child, and a
        /// flag that is true only when not minimizing and the window's workspace has more than one
        /// window. Every window in the active workspace, this one included, is then told of the
        /// change.
        /// </summary>
        private void OnWindowStateChangeCommandIssuedByUser(Window window, FormWindowState requestedState) {
            if (requestedState == window.WindowState) {
                return;
            }
            FormWindowState oldState = window.WindowState;
            if (requestedState == FormWindowState.Maximized) {
                UndoBuffer.Get.Execute(new MaximizeWindowAction(window));
            } else {
                UndoBuffer.Get.Execute(
                    new ChangeWindowStateAction(
                        window, 
                        window.WindowState, 
                        ActiveMdiChild == window.Form,
                        requestedState, 
                        requestedState != FormWindowState.Minimized && window.Owner.Windows.Count > 1            
                    )
                );
            }
            foreach (Window otherWindow in this.ActiveWorkspace.Windows) {
                otherWindow.OnTopWindowStateChanged(window, oldState, requestedState);
            }
        }
        private void OnWindowActivatedByUser(Window window) {
        }
        private void OnWindowZOrderChanged(Workspace workspace, int[] changeVector) {
            UndoBuffer.Get.ExecuteIfNotPartOfOtherAction(new ChangeWindowZOrderAction(workspace, changeVector, true));
        }
    }
}
