/*
 * Holds helper types for the main window. MainFormData is a serializable snapshot of toolbar
 * layout, window placement and the active page. FormFactory opens windows from a form template,
 * reusing or replacing an existing singleton window when the template asks for it. Each undoable
 * action returns its inverse when performed, so the undo buffer can alternate undo and redo; some
 * return themselves because the change is its own inverse or the object holds both states.
 * MdiClientWrapper subclasses the MDI client window and strips its scrollbar styles while the
 * static hide-scrollbars option is on, and SysCommand sends system commands to forms through
 * SendMessage.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Resources;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Windows.Forms.Utility;
using LorleZo;
using DalleZo.Avalanche.Toolbars;
using UtilityLibrary.Win32;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;



using DalleZo.MultiKitHandlers;
using DalleZo.Avalanche.ESignalKitSuite;


namespace AvalancheUI {
    #region MainFormData
    /// <summary>
    /// Snapshot of main window state; every field is readonly and set only by a constructor.
    /// </summary>
    [Serializable]
    public class MainFormData {
        public readonly ToolbarSlotInfo[] ToolbarSlots;
        public readonly ToolbarItemsInfo[] ToolbarItems;
        public readonly string[] CustomToolbarNames;

        public readonly FormWindowState WindowState;
        public readonly Rectangle NormalBounds;
        public readonly int ActivePage;

        /// <summary>
        /// Default state: all three toolbar arrays null, a normal window state, an empty rectangle
        /// for the restored bounds and page 0.
        /// </summary>
        public MainFormData() {
            ToolbarSlots = null;
            ToolbarItems = null;
            CustomToolbarNames = null;

            WindowState = FormWindowState.Normal;
            NormalBounds = new Rectangle();
            ActivePage = 0;
        }

        /// <summary>
        /// The parameters take the bounds before the window state, while the fields list the state
        /// first.
        /// </summary>
        public MainFormData(ToolbarSlotInfo[] toolbarSlots, ToolbarItemsInfo[] toolbarItems, string[] customToolbarNames,
            Rectangle normalBounds, FormWindowState windowState, int activePage) {
            ToolbarSlots = toolbarSlots;
            ToolbarItems = toolbarItems;
            CustomToolbarNames = customToolbarNames;

            WindowState = windowState;
            NormalBounds = normalBounds;
            ActivePage = activePage;
        }
    }
    #endregion

    public partial class MainForm : Form, DomObjectContainer, DomObject, IToolbarSource {
        #region FormFactory
        /// <summary>
        /// FormFactory is a simple helper class that allows users
        /// to create templated forms using the standardized 
        /// code.
        /// 
        /// FormFactory is intended for use as a nested class
        /// within MainForm.
        /// </summary>
        class FormFactory {
            private FormTemplate myFormTemplate;
            private IStartupOptionSource myStartupOptionSource;

            public FormFactory(FormTemplate formTemplate) {
                myFormTemplate = formTemplate;
                // Null when the template does not implement IStartupOptionSource; SetStartupOption
                // then does nothing, so startup options are ignored for such templates.
                myStartupOptionSource = formTemplate as IStartupOptionSource;
            }

            public void Make() {
                // Clears any option left from an earlier call, so a plain make never uses an old
                // option.
                SetStartupOption(null);
                make();
            }

            public void Make(IStartupOption startupOption) {
                SetStartupOption(startupOption);
                make();
                // Resets the option after creation, so it applies to this one window only.
                SetStartupOption(null);
            }

            /// <summary>
            /// These delegates let the factory be wired straight to events; both route into Make.
            /// </summary>
            public EventHandler GetMakeEventHandler() {
                return new EventHandler(MakeEventHandler);
            }

            public StartupOptionEventHandler GetMakeWithStartupOptionEventHandler() {
                return new StartupOptionEventHandler(MakeWithStartupOptionEventHandler);
            }

            private void MakeEventHandler(object sender, EventArgs e) {
                Make();
            }

            private void MakeWithStartupOptionEventHandler(IStartupOption startupOption) {
                Make(startupOption);
            }

            /// <summary>
            /// Works against the topmost main form and the application's current kit, and records
            /// every window change through the undo buffer so it can be undone.
            /// </summary>
            private void make() {
                MainForm mainForm = ApplicationMain.TopMostMainForm;

                // Returns without doing anything when the template refuses to create a form for
                // the current kit.
                if (!myFormTemplate.CanCreateForm(ApplicationMain.Kit)) {
                    return;
                }

                // Repainting of the client area is held back only while the active MDI child is
                // maximized; the prohibitor is disposed in the finally block even if an action
                // throws.
                bool paintingProhibitor = mainForm != null && mainForm.ActiveMdiChild != null && mainForm.ActiveMdiChild.WindowState == FormWindowState.Maximized;
                PaintingProhibitor paintingProh = (paintingProhibitor == true) ? new PaintingProhibitor(mainForm.myClientArea) : null;
                try {
                    // A non-null result means a window for this singleton template already exists;
                    // null leads to the ordinary new-window path.
                    Window existingSingletonWindow = mainForm.SingletonWindowToRemove(myFormTemplate);
                    if (existingSingletonWindow != null) {
                        // Choose/CreateNew singleton window
                        existingSingletonWindow.WakeUp();
                        if (myFormTemplate.SingletonType == FormTemplate.ESingletonType.ChooseExisting) {
                            // A window living in another workspace is moved into the active one
                            // through an undoable action; one already in the active workspace is
                            // just activated.
                            if (mainForm.ActiveWorkspace != existingSingletonWindow.Owner) {
                                UndoBuffer.Get.Execute(new MoveWindowToWorkspaceUserAction(existingSingletonWindow, mainForm.ActiveWorkspace, "View " + myFormTemplate.MenuItemText + " Window"));
                            }
                            else {
                                existingSingletonWindow.Form.Activate();
                            }
                        }
                        else if (myFormTemplate.SingletonType == FormTemplate.ESingletonType.CreateNewOrChooseExisting) {
                            // Creating the new window and removing the old one are grouped into
                            // one composite undo step named after the template's menu text.
                            UndoBuffer.Get.BeginCompositeAction("New " + myFormTemplate.MenuItemText + " Window");

                            Rectangle bounds = existingSingletonWindow.Form.Bounds;
                            // The new window takes the existing window's bounds, so the
                            // replacement appears in the same place.
                            UndoBuffer.Get.Execute(new NewWindowFromTemplateUserAction(mainForm.ActiveWorkspace, myFormTemplate, ApplicationMain.Kit, "New " + myFormTemplate.MenuItemText + " Window", mainForm.GetMdiClientBounds(), bounds));
                            // Creation counts as done only when the active window is now a
                            // different window built from this template; only then is the old
                            // singleton closed and disposed, otherwise it is kept.
                            bool madeNew = mainForm.ActiveWindow != null && mainForm.ActiveWindow.AvalancheForm.Template == myFormTemplate && mainForm.ActiveWindow != existingSingletonWindow;

                            if (madeNew == true) {
                                existingSingletonWindow.Form.Activate();
                                existingSingletonWindow.Form.Close();
                                existingSingletonWindow.Dispose();
                            }
                            UndoBuffer.Get.EndCompositeAction();
                        }
                    }
                    else {

                        // Create New Window
                        UndoBuffer.Get.Execute(new NewWindowFromTemplateUserAction(mainForm.ActiveWorkspace, myFormTemplate, ApplicationMain.Kit, "New " + myFormTemplate.MenuItemText + " Window", mainForm.GetMdiClientBounds(), mainForm.GetGoodNewWindowRect()));
                    }
                }
                finally {
                    if (paintingProh != null)
                        paintingProh.Dispose();
                }
            }

            private void SetStartupOption(IStartupOption startupOption) {
                if (myStartupOptionSource != null) {
                    myStartupOptionSource.SetStartupOption(startupOption);
                }
            }
        }
        #endregion

        #region  MyMRUWindowMenuItem
        class MyMRUWindowMenuItem : MenuItem {
            public MyMRUWindowMenuItem() {

            }

        }
        #endregion
        #region ActivateWindowEventHandler
        /// <summary>
        /// Class that allows us to activate a window with an "EventArgs" delegate.
        /// Intended to be used as a nested class.
        /// </summary>
        class ActivateWindowEventHandler {
            private Window myWindow;

            /// <summary>
            /// Binds one window so an EventHandler-shaped delegate can activate it.
            /// </summary>
            public ActivateWindowEventHandler(Window w) {
                myWindow = w;
            }

            /// <summary>
            /// Matches the EventHandler signature so it can be attached to events such as menu
            /// clicks; sender and args are ignored.
            /// </summary>
            public void Execute(object sender, EventArgs args) {
                myWindow.Form.Activate();
            }
        }
        #endregion

        /// <summary>
        /// Undoable change of one window's title bar style that knows both the style before and the
        /// style after.
        /// </summary>
        [Serializable]
        private class ChangeWindowTitleBarStyleAction : DoAndUndoUserAction {
            FormTitleBarStyle myNewStyle;
            FormTitleBarStyle myOldStyle;
            [SerializeReferenceOnly]
            Window myWindow;
            string myActionName;

            /// <summary>
            /// The short constructor derives the action name from the target style; the long one
            /// lets Perform keep the original name on the inverse action.
            /// </summary>
            public ChangeWindowTitleBarStyleAction(Window window, FormTitleBarStyle before, FormTitleBarStyle newStyle) :
                this(window, before, newStyle, GetActionName(newStyle)) {
            }

            public ChangeWindowTitleBarStyleAction(Window window, FormTitleBarStyle before, FormTitleBarStyle newStyle, string actionName) {
                myWindow = window;
                myNewStyle = newStyle;
                myOldStyle = before;

                myActionName = actionName;
            }
            /// <summary>
            /// Names the action after the target style; a style outside the three listed cases gets
            /// the fallback name "Error".
            /// </summary>
            private static string GetActionName(FormTitleBarStyle style) {
                switch (style) {
                    case FormTitleBarStyle.Normal:
                        return "Set Normal Title Bar";
                    case FormTitleBarStyle.Hidden:
                        return "Hide Title Bar";
                    case FormTitleBarStyle.Small:
                        return "Set Small Title Bar";
                }

                return "Error";
            }
            public override string GetActionName() {
                return myActionName;
            }

            /// <summary>
            /// Applies the new style and returns a copy with old and new swapped under the same
            /// name. For example, a Normal-to-Hidden action returns a Hidden-to-Normal action, and
            /// performing that returns Normal-to-Hidden again.
            /// </summary>
            override protected DoAndUndoUserAction Perform() {
                myWindow.FormTitleBarStyle = myNewStyle;

                return new ChangeWindowTitleBarStyleAction(myWindow,
                    myNewStyle,
                    myOldStyle,
                    myActionName);

            }
        }


        /// <summary>
        /// Sets the default title bar style and the style of every window in every workspace of the
        /// configuration, recording only what it changes so undo can restore it.
        /// </summary>
        [Serializable]
        private class ChangeAllWindowsTitleBarStyle : UserAction {
            FormTitleBarStyle myNewStyle;

            [SerializeReferenceOnly]
            Configuration myConfiguration;

            public ChangeAllWindowsTitleBarStyle(FormTitleBarStyle newStyle, Configuration configuration) {
                myNewStyle = newStyle;
                myConfiguration = configuration;
            }

            public string GetActionName() {
                switch (myNewStyle) {
                    case FormTitleBarStyle.Normal:
                        return "Set Normal Title Bars";
                    case FormTitleBarStyle.Hidden:
                        return "Hide Title Bars";
                    case FormTitleBarStyle.Small:
                        return "Set Small Title Bars";
                }

                return "Error";
            }




            public UndoAction PerformUserAction() {
                // The old default is read before it is overwritten so undo can put it back.
                FormTitleBarStyle oldDefaultStyle = Window.DefaultFormTitleBarStyle;
                Window.DefaultFormTitleBarStyle = myNewStyle;

                ArrayList prevWindowStyles = new ArrayList();

                foreach (Workspace workspace in myConfiguration.Workspaces) {
                    foreach (Window window in workspace.Windows) {
                        FormTitleBarStyle before = window.FormTitleBarStyle;
                        // Windows already at the target style are neither changed nor recorded, so
                        // undo leaves them alone. For example, with windows Normal, Small and
                        // Normal and target Small, only the two Normal windows are recorded, and
                        // undo sets them back to Normal.
                        if (before != myNewStyle) {
                            prevWindowStyles.Add(new WindowAndTitleBarStylePairs(window, before));
                            window.FormTitleBarStyle = myNewStyle;
                        }
                    }
                }

                return new UndoChangeAllWindowsTitleBarStyle(this, prevWindowStyles, oldDefaultStyle);
            }








            /// <summary>
            /// One recorded window and the style it had before the change.
            /// </summary>
            [Serializable]
            class WindowAndTitleBarStylePairs {
                [SerializeReferenceOnly]
                public Window Window;
                public FormTitleBarStyle Style;

                public WindowAndTitleBarStylePairs(Window window, FormTitleBarStyle style) {
                    Window = window;
                    Style = style;
                }
            }





            [Serializable]
            private class UndoChangeAllWindowsTitleBarStyle : UndoAction {
                private ChangeAllWindowsTitleBarStyle myAction;
                /// <summary>
                /// Holds WindowAndTitleBarStylePairs entries for only the windows that were
                /// changed.
                /// </summary>
                private ArrayList myPrevWindowStyles;
                private FormTitleBarStyle myPrevDefaultStyle;

                public UndoChangeAllWindowsTitleBarStyle(ChangeAllWindowsTitleBarStyle action, ArrayList prevWindowStyles, FormTitleBarStyle prevDefaultStyle) {
                    myAction = action;
                    myPrevWindowStyles = prevWindowStyles;
                    myPrevDefaultStyle = prevDefaultStyle;
                }

                public string GetActionName() {
                    return myAction.GetActionName();
                }

                /// <summary>
                /// Restores each recorded window, then the previous default, and returns the
                /// original action so redo reapplies the same style to the same configuration.
                /// </summary>
                public UserAction PerformUndoAction() {
                    foreach (WindowAndTitleBarStylePairs pair in myPrevWindowStyles) {
                        pair.Window.FormTitleBarStyle = pair.Style;
                    }

                    Window.DefaultFormTitleBarStyle = myPrevDefaultStyle;
                    return myAction;
                }
            }


        }
        /// <summary>
        /// Serves as both the user action and its undo. Both captions are known once it is
        /// constructed, so each direction returns this same object.
        /// </summary>
        [Serializable]
        private class RenameWindowUserAction : UserAction, UndoAction {
            [SerializeReferenceOnly]
            Window myWindow;
            string myOldUserCaption;
            string myNewUserCaption;

            public RenameWindowUserAction(Window window, string userCaption) {
                myWindow = window;
                // Captured at construction, not when performed; undo restores the caption as it
                // was when the action was built.
                myOldUserCaption = window.AvalancheForm.UserCaption;
                myNewUserCaption = userCaption;
            }



            public string GetActionName() {
                return "Rename window";
            }




            public UndoAction PerformUserAction() {
                myWindow.AvalancheForm.UserCaption = myNewUserCaption;
                return this;
            }

            public UserAction PerformUndoAction() {
                myWindow.AvalancheForm.UserCaption = myOldUserCaption;

                return this;
            }
        }

        /// <summary>
        /// Flipping the workspace's NeverSuspend flag is its own inverse, so Perform returns this
        /// for both undo and redo.
        /// </summary>
        [Serializable]
        private class ToggleNeverHibernateAction : DoAndUndoUserAction {
            [SerializeReferenceOnly]
            Workspace myWorkspace;

            public ToggleNeverHibernateAction(Workspace workspace) {
                myWorkspace = workspace;
            }

            public override string GetActionName() {
                return "Toggle Never Hibernate";
            }

            override protected DoAndUndoUserAction Perform() {
                myWorkspace.NeverSuspend = !myWorkspace.NeverSuspend;

                return this;
            }
        }








        #region SysCommand
        /// <summary>
        /// Class for sending system commands to windows.
        /// </summary>
        class SysCommand {
            private const int WM_SYSCOMMAND = 0x112;
            private const int SC_SIZE = 0xF000;
            private const int SC_MOVE = 0xF010;
            private const int SC_MINIMIZE = 0xF020;
            private const int SC_MAXIMIZE = 0xF030;
            private const int SC_NEXTWINDOW = 0xF040;
            private const int SC_PREVWINDOW = 0xF050;
            private const int SC_CLOSE = 0xF060;
            private const int SC_VSCROLL = 0xF070;
            private const int SC_HSCROLL = 0xF080;
            private const int SC_MOUSEMENU = 0xF090;
            private const int SC_KEYMENU = 0xF100;
            private const int SC_ARRANGE = 0xF110;
            private const int SC_RESTORE = 0xF120;
            private const int SC_TASKLIST = 0xF130;
            private const int SC_SCREENSAVE = 0xF140;
            private const int SC_HOTKEY = 0xF150;
            /// <summary>
            /// Binding to user32 SendMessage; the call is synchronous and returns after the target
            /// window has handled the message.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

            /// <summary>
            /// Each helper sends WM_SYSCOMMAND with one SC_ code to the form's handle, so the
            /// window acts as if the command came from its system menu; a null form is ignored.
            /// Reading Handle creates the handle if the form has none yet.
            /// </summary>
            public static void Minimize(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_MINIMIZE, 0);
                }
            }
            public static void Maximize(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_MAXIMIZE, 0);
                }
            }
            public static void Restore(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_RESTORE, 0);
                }
            }
            public static void Size(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_SIZE, 0);
                }
            }
            public static void Move(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_MOVE, 0);
                }
            }
            public static void Close(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_CLOSE, 0);
                }
            }
            public static void NextWindow(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_NEXTWINDOW, 0);
                }
            }
            public static void PrevWindow(Form f) {
                if (f != null) {
                    SendMessage(f.Handle, WM_SYSCOMMAND, SC_PREVWINDOW, 0);
                }
            }
        }
        #endregion

        #region MdiClientWrapper
        /// <summary>
        /// Class that wraps the MDIClient and provides message filtering utilities for
        /// hiding scrolling events.
        /// Also handles the logic for the "Hide ScrollBars" option.
        /// </summary>
        class MdiClientWrapper : NativeWindow, System.IDisposable {
            /// <summary>
            /// WndProc watches these two messages, which come before position and style changes on
            /// the MDI client.
            /// </summary>
            const int WM_WINDOWPOSCHANGING = 0x0046;
            const int WM_STYLECHANGING = 0X007C;
            const int GWL_STYLE = -16;
            const int WS_HSCROLL = 0x00100000;
            const int WS_VSCROLL = 0x00200000;

            /// <summary>
            /// Determines if a message ID requires a check if its style needs to change in
            /// order to support the "Hide ScrollBars" option.
            /// </summary>
            private bool CanShowScrollbars(int msgId) {
                // True only for WM_WINDOWPOSCHANGING and WM_STYLECHANGING; every other message is
                // passed through untouched.
                switch (msgId) {
                    case WM_WINDOWPOSCHANGING:
                    case WM_STYLECHANGING:
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Unsubscribes from the static HideScrollBarsChanged event and the client's
            /// HandleCreated; without this the static event keeps the wrapper reachable and
            /// reacting to option changes.
            /// </summary>
            public void Dispose() {
                MainForm.HideScrollBarsChanged -= new VoidFunction(OnHideScrollBarsChanged);
                myMdiClient.HandleCreated -= new EventHandler(MdiClient_HandleCreated);
            }

            private System.Windows.Forms.MdiClient myMdiClient;
            /// <summary>
            /// Stays IntPtr.Zero until the client's handle is known; UpdateScrollerState does
            /// nothing before then.
            /// </summary>
            private IntPtr myMdiClientHandle = IntPtr.Zero;
            private Hashtable myMessagesIDs = new Hashtable();

            public MdiClientWrapper(MdiClient mdiClient) {
                myMdiClient = mdiClient;
                // With a handle already present the client is subclassed at once; otherwise
                // subclassing waits for HandleCreated.
                if (myMdiClient.IsHandleCreated) {
                    myMdiClientHandle = myMdiClient.Handle;
                    AssignHandle(myMdiClientHandle);
                }
                else {
                    myMdiClient.HandleCreated += new EventHandler(MdiClient_HandleCreated);
                }

                MainForm.HideScrollBarsChanged += new VoidFunction(OnHideScrollBarsChanged);
            }

            /// <summary>
            /// Applies the current option to the client's style, then forces a relayout so the
            /// change shows.
            /// </summary>
            private void OnHideScrollBarsChanged() {
                UpdateScrollerState();
                ForceLayout();
            }

            /// <summary>
            /// Shrinks the client by one pixel in each direction and restores it, causing two
            /// resizes so the client lays out again with its new style. For example, 800x600
            /// becomes 799x599 and then 800x600.
            /// </summary>
            private void ForceLayout() {
                Size savedSize = myMdiClient.Size;
                Size tempSize = new Size(savedSize.Width - 1, savedSize.Height - 1);

                myMdiClient.Size = tempSize;
                myMdiClient.Size = savedSize;
            }

            protected override void WndProc(ref Message m) {
                // Default processing runs first; then, while the hide option is on, the scrollbar
                // bits are stripped again from the window that got one of the two messages.
                base.WndProc(ref m);
                if (MainForm.ourHideScrollBars && CanShowScrollbars(m.Msg)) {
                    DisableScrollers(m.HWnd);
                }
            }

            private void MdiClient_HandleCreated(object sender, EventArgs e) {
                myMdiClientHandle = myMdiClient.Handle;
                AssignHandle(myMdiClientHandle);
                // Applies the current option as soon as the handle exists, because option changes
                // before that point were skipped.
                UpdateScrollerState();
            }

            private void UpdateScrollerState() {
                if (myMdiClientHandle == IntPtr.Zero) {
                    return;
                }

                // When hiding is on, the scrollbars are removed and the method returns; otherwise
                // both scrollbar bits are set again.
                if (MainForm.ourHideScrollBars) {
                    DisableScrollers(myMdiClientHandle);
                    return;
                }

                EnableScrollers(myMdiClientHandle);
            }


            /// <summary>
            /// Disables scrollers and collects the message IDs for which the
            /// scrollers had to be disabled.
            /// </summary>
            private bool DisableScrollersAndCollectMessageIDs(ref Message m) {

                if (DisableScrollers(m.HWnd)) {
                    AddMessageId(m.Msg);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Disable the scrollers.
            /// </summary>
            /// <param name="hWnd"></param>
            /// <returns>true if successfully disabled the scrollers.</returns>
            private bool DisableScrollers(IntPtr hWnd) {
                int style = WindowsAPI.GetWindowLong(hWnd, GWL_STYLE);

                int HORIZ_SCROLLBAR = WS_HSCROLL;
                int VERT_SCROLLBAR = WS_VSCROLL;
                int FLAGS_TO_REMOVE = ~HORIZ_SCROLLBAR;
                int FLAGS_TO_REMOVE_2 = ~VERT_SCROLLBAR;

                // Clears both bits. For example, a style holding 0x00300000 plus other bits keeps
                // only the other bits. The style is written back, and true returned, only when at
                // least one bit was set.
                int newStyle = style & FLAGS_TO_REMOVE & FLAGS_TO_REMOVE_2;
                if (newStyle != style) {
                    WindowsAPI.SetWindowLong(hWnd, GWL_STYLE, newStyle);
                    return true;
                }

                // Else it is already good
                return false;
            }

            private void EnableScrollers(IntPtr hWnd) {
                int style = WindowsAPI.GetWindowLong(hWnd, GWL_STYLE);
                int HORIZ_SCROLLBAR = WS_HSCROLL;
                int VERT_SCROLLBAR = WS_VSCROLL;
                // Sets both scrollbar bits; SetWindowLong is skipped when both were already set.
                int newStyle = style | HORIZ_SCROLLBAR | VERT_SCROLLBAR;
                if (newStyle != style) {
                    WindowsAPI.SetWindowLong(hWnd, GWL_STYLE, newStyle);
                }
            }

            private void AddMessageId(int msgId) {
                // Key and value are the same ID; the Contains check keeps Hashtable.Add from
                // throwing on a duplicate key.
                if (!myMessagesIDs.Contains(msgId)) {
                    myMessagesIDs.Add(msgId, msgId);
                }
            }
        }
        #endregion
        #region EmailWindowHandler
        /// <summary>
        /// Class that handles the emailing of the current window.
        /// 
        /// This class is intended to be used a nested class.
        /// </summary>
        class EmailWindowHandler {
            private readonly AvalancheForm myForm;

            public EmailWindowHandler(AvalancheForm form) {
                myForm = form;
            }

            public void OnEmailWindowImage(object sender, EventArgs e) {
                // Takes a snapshot of the form and opens an email window, passing "Window" and the
                // form's caption; the cast throws if the AvalancheForm is not a Form.
                DalleZo.Windows.Forms.Utility.EmailImage.TakeSnapshotAndShowEmailWindow((Form)myForm, "Window", myForm.Caption, null);
            }
        }
        #endregion

        #region MoveActivePage
        /// <summary>
        /// Moves one workspace from index myFrom to index myTo, shifting the ones in between, and
        /// moves the matching tab in every main form.
        /// </summary>
        [Serializable]
        private class MoveActivePage : DoAndUndoUserAction {
            [SerializeReferenceOnly]
            Configuration myConfig;
            int myFrom;
            int myTo;

            public MoveActivePage(Configuration config, int from, int to) {
                myConfig = config;
                myFrom = from;
                myTo = to;
            }

            override protected DoAndUndoUserAction Perform() {
                if (myFrom != myTo) {
                    Workspace workspace = myConfig.Workspaces[myFrom];
                    // For example, with workspaces A, B, C, D and a move from 1 to 3, B is saved,
                    // C and D shift down to indexes 1 and 2, and B lands at 3, giving A, C, D, B.
                    // A move from 3 to 1 shifts the other way and restores A, B, C, D.
                    if (myFrom < myTo) {
                        for (int i = myFrom; i < myTo; i++) {
                            myConfig.Workspaces[i] = myConfig.Workspaces[i + 1];
                        }
                    }
                    else {
                        for (int i = myFrom; i > myTo; i--) {
                            myConfig.Workspaces[i] = myConfig.Workspaces[i - 1];
                        }
                    }

                    myConfig.Workspaces[myTo] = workspace;
                }

                // Tabs are moved in every open main form, even when myFrom equals myTo.
                foreach (MainForm m in ApplicationMain.MainForms) {
                    m.myWorkspaceTabs.MoveTab(myFrom, myTo);
                }

                // The returned action swaps the two indexes, so undo moves the workspace back.
                return new MoveActivePage(myConfig, myTo, myFrom);
            }

            public override string GetActionName() {
                return "Move Page";
            }
        }
        #endregion
    }
}
