/*
 * Handles the main window's menu and toolbar commands: Help pages, document and tool launching,
 * the recent-file list, workspace clipboard actions, window-state commands, page and window
 * pickers, printing options and time-series settings. Most click handlers hand off to something
 * else: DoOpenUrl for fixed addresses, a modal dialog disposed right after ShowDialog, an undoable
 * action run through UndoBuffer.Get, or a static setting on another class. The recent-file menu is
 * rebuilt from ApplicationMain.RecentFileList between two tag items of the File menu.
 * OnMRUFileClick later reads the list position back out of each item's text, so the two methods
 * must agree on the "&N " label format. Commands that act on the active MDI child, or on the
 * window or page picked in a dialog, go through the MainForm.SysCommand helpers or activate the
 * chosen form directly.
 */
namespace AvalancheUI
{
    using DalleZo.Utility.Undo;

    using DomObject = DalleZo.Utility.Undo.DomObject;
    using DomObjectContainer = DalleZo.Utility.Undo.DomObjectContainer;

    public partial class MainForm : System.Windows.Forms.Form, DomObjectContainer, DomObject, LorleZo.IToolbarSource
    {
        /// <summary>
        /// Shows the address modally in a 550x450 WebBrowserForm centred on owner, with caption as
        /// its title. It does nothing at all when the plug-in manager has no URL-opener template.
        /// </summary>
        internal void DoOpenUrlModal(string url, System.Windows.Forms.IWin32Window owner, string caption)
        {
            DalleZo.Avalanche.PlugIn.IUrlOpenerFormTemplate template = DalleZo.Avalanche.PlugIn.PlugInManager.Instance.InternalUrlOpenerTemplate;
            if (template != null) // Should never be null
            {
                // The "as" cast leaves ft null when the template is not a FormTemplate, and that
                // null is passed straight to the form's constructor.
                DalleZo.Avalanche.PlugIn.FormTemplate ft = template as DalleZo.Avalanche.PlugIn.FormTemplate;
                // ShowDialog does not dispose a modal form when it closes, so the using block
                // releases the browser form once the dialog returns.
                using (DalleZo.Avalanche.WebBrowserPlugin.WebBrowserForm form = new DalleZo.Avalanche.WebBrowserPlugin.WebBrowserForm(ApplicationMain.Kit, ft, new System.Drawing.Size(550, 450), url))
                {
                    form.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    form.Text = caption;
                    form.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Launches the file at location\filename through ProcessStarter, tied to this form's
        /// desktop. An InvalidOperationException is dropped silently. A Win32Exception, for example
        /// a missing file or no associated program, is shown to the user as its message in an error
        /// box.
        /// </summary>
        private void DoOpenDocument(string location, string filename)
        {
            try
            {
                // Path.Combine(@"C:\Docs", "a.pdf") gives "C:\Docs\a.pdf". If filename is already
                // rooted, Combine returns filename alone. Argument errors from Combine are not
                // caught here and reach the caller.
                string fullPathname = System.IO.Path.Combine(location, filename);
                DalleZo.Windows.UsefulFunctions.ProcessStarter.RunProgramOnSameDesktopAs(this, fullPathname, null);
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (System.ComponentModel.Win32Exception virtualizationException)
            {
                System.Windows.Forms.MessageBox.Show(
                    virtualizationException.Message,
                    AvalancheResources.CompanyInfo.FullProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void DisplaySystemInformation()
        {
            // The msinfo32 path is built under Program Files, which Mono leaves empty. Any failure
            // to build the path or start it is shown to the user together with the attempted path.
            string exeName = @"Common Files\Microsoft Shared\Msinfo\msinfo32.exe";
            try
            {
                // The DirectoryInfo constructor throws on an empty path, so an empty ProgramFiles
                // lookup goes straight to the catch while exeName still holds the relative path.
                System.IO.DirectoryInfo common = new System.IO.DirectoryInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));
                // With ProgramFiles at "C:\Program Files", exeName becomes "C:\Program
                // Files\Common Files\Microsoft Shared\Msinfo\msinfo32.exe". It is overwritten
                // before the launch, so a failed start reports this full path.
                exeName = System.IO.Path.Combine(common.FullName, exeName);
                DalleZo.Windows.UsefulFunctions.ProcessStarter.RunProgramOnSameDesktopAs(this, exeName, null);
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Error starting " + exeName + "\n" + e.Message, AvalancheResources.CompanyInfo.FullProductName,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void DisplayFSHelp(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://downloads.example/products/workstation/help/Workstation.htm", false);
        }

        private void DisplayFSQuickStart(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://downloads.example/workstation/docs/Workstation%20QuickStart%20Guide%20US.pdf", false, "Open Quick Start Quide");
        }

        private void GoToOwnerURL(object sender, System.EventArgs e)
        {
            DoOpenUrl("www.vendor.example", true, "Go to DalleZo on the Web");
        }

        /// <summary>
        /// Replace a given Symbol on all corresponding windows of the current workspace
        /// </summary>
        /// <param name="oldSymbol">the old symbol to be replaced</param>
        /// <param name="newSymbol">the new symbol</param>
        /// <returns>the number of replacements made</returns>
        public int DoReplaceSymbols(string oldSymbol, string newSymbol)
        {
            // Both arguments are checked through Param.NotNull before any undo grouping is opened.
            DalleZo.Utility.Param.NotNull(oldSymbol, newSymbol);
            DalleZo.Avalanche.ISymbolEditReplacer rep = null;
            int replaceSymbol = 0;

            // Every window's replacements are recorded inside one composite action under this
            // name, so they land in the undo buffer together rather than one per window.
            UndoBuffer.Get.BeginCompositeAction("Replace Symbol(s)");

            foreach (Window wnd in this.myCurrentWorkspace.Windows)
            {
                // Windows whose AvalancheForm does not implement ISymbolEditReplacer are skipped.
                // For example, with three windows of which two are replacers returning 2 and 0,
                // the method returns 2.
                rep = wnd.AvalancheForm as DalleZo.Avalanche.ISymbolEditReplacer;

                if (rep != null)
                {
                    replaceSymbol += rep.ReplaceSymbol(oldSymbol, newSymbol);
                }
            }

            // The composite action is closed after the loop, even when no window was a replacer
            // and the count is 0.
            UndoBuffer.Get.EndCompositeAction();

            return replaceSymbol;
        }

        private void MyAccountMenuItem_Click(object sender, System.EventArgs e)
        {
            // The account dialog is built with the user name held by the enablements singleton and
            // is disposed when it closes.
            using (DalleZo.Avalanche.AccountInfoDialog dialog = new DalleZo.Avalanche.AccountInfoDialog(ApplicationMain.Kit, DalleZo.Avalanche.EnablementsHandler.Instance.Username))
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Rebuilds the recent-file part of the File menu: one owner-drawn item per usable entry,
        /// then a separator when at least one item exists. The result goes to
        /// AdjustMenuItemsBetweenTags with the start and end tag items that bracket that region. An
        /// empty list passes an empty array and adds no separator.
        /// </summary>
        private void AdjustMRUListMenuItems()
        {
            System.Collections.ArrayList menus = new System.Collections.ArrayList();
            System.Collections.Specialized.StringCollection list = ApplicationMain.RecentFileList;
            // Labels use the list index i, not the menu position. If the second of three entries
            // is skipped, the items read "&1 ..." and "&3 ...", so the digit still maps back to
            // the right RecentFileList position.
            for (int i = 0; i < list.Count; ++i)
            {
                try
                {
                    // Constructing a FileInfo throws for a malformed path. That sends the entry to
                    // the empty catch, and it gets no menu item.
                    System.IO.FileInfo info = new System.IO.FileInfo(list[i]);
                    // For i = 0 and "C:\x.xls" the text is "&1 C:\x.xls". The ampersand marks 1 as
                    // the access key, and OnMRUFileClick reads the character right after it.
                    System.Windows.Forms.MenuItem menuItem = new System.Windows.Forms.MenuItem("&" + (i + 1).ToString() + " " + list[i], new System.EventHandler(OnMRUFileClick));
                    // OwnerDraw makes the menu call the two handlers below for size and painting,
                    // instead of drawing the text itself.
                    menuItem.OwnerDraw = true;
                    menuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(MeasureMRUListItem);
                    menuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(DrawMRUListItem);

                    menus.Add(menuItem);
                }
                catch
                {
                }
            }

            if (menus.Count > 0)
            {// add separator
                // A MenuItem whose text is "-" is shown by Windows Forms as a separator line.
                menus.Add(new System.Windows.Forms.MenuItem("-"));
            }
            AdjustMenuItemsBetweenTags(myFileMenuItem.MenuItems, myRecentWorkspacesStartTagMenuItem, myRecentWorkspacesEndTagMenuItem, (System.Windows.Forms.MenuItem[])menus.ToArray(typeof(System.Windows.Forms.MenuItem)));
        }

        private void MeasureMRUListItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
        {
            // The label is measured in the shared MenuFont, and the full path is included in that
            // width.
            System.Drawing.SizeF stringSize = e.Graphics.MeasureString(((System.Windows.Forms.MenuItem)sender).Text, DalleZo.Windows.Forms.Utility.MenuFont.Instance);
            // Three extra pixels on top of the text height leave room for the one-pixel insets
            // applied when drawing.
            e.ItemHeight = (int)(stringSize.Height) + 3; // menu height
            // Width is capped at 250 pixels: a 412.7-wide label reports 250, and a 180.4-wide one
            // reports 180 because the cast truncates. Longer paths are then shortened when drawn.
            e.ItemWidth = stringSize.Width > 250 ? 250 : (int)stringSize.Width; // item width
        }

        private void DrawMRUListItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            // Standard background first, then a fill chosen by selection state, so the item
            // matches the other menu items.
            e.DrawBackground();

            if ((e.State & System.Windows.Forms.DrawItemState.Selected) == System.Windows.Forms.DrawItemState.Selected)
            {// draw selection highlight
                e.Graphics.FillRectangle(System.Drawing.SystemBrushes.Highlight, e.Bounds);
            }
            else
            {// draw background highlight
                e.Graphics.FillRectangle(System.Drawing.SystemBrushes.Menu, e.Bounds);
            }

            System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
            // Show hides the "&" and underlines the digit after it, so "&1 C:\x.xls" is drawn as
            // "1 C:\x.xls" with 1 underlined.
            stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show; // for accelerator key
            // EllipsisPath trims the middle of the path to fit the capped width while keeping the
            // file name at the end.
            stringFormat.Trimming = System.Drawing.StringTrimming.EllipsisPath; // like c:\...\blah.xls

            System.Drawing.Rectangle rectString = e.Bounds;
            rectString.Y += 1;
            rectString.Height -= 2;
            // The text starts past the check-mark column plus 2 pixels. With bounds X=0, Width=250
            // and a 13-pixel check width, the text rectangle is X=15, Width=235.
            rectString.X = rectString.X + System.Windows.Forms.SystemInformation.MenuCheckSize.Width + 2;
            rectString.Width = rectString.Width - (System.Windows.Forms.SystemInformation.MenuCheckSize.Width + 2);            // remove the checkSize with the string area width.

            // Highlight text colour is used on the selected fill and window text colour otherwise,
            // so the label stays readable in both states.
            e.Graphics.DrawString(((System.Windows.Forms.MenuItem)sender).Text, e.Font, (e.State & System.Windows.Forms.DrawItemState.Selected) == System.Windows.Forms.DrawItemState.Selected ? System.Drawing.SystemBrushes.HighlightText : System.Drawing.SystemBrushes.WindowText, (System.Drawing.RectangleF)rectString, stringFormat);
        }

        private void OnMRUFileClick(object sender, System.EventArgs e)
        {
            // The single character after "&" is the 1-based number. "&3 C:\b.xls" yields "3",
            // which becomes index 2 for ApplicationMain.
            int index = int.Parse(((System.Windows.Forms.MenuItem)sender).Text.Substring(1, 1)) - 1;
            ApplicationMain.OnFileMruFileChosen(index);
        }

        /// <summary>
        /// Builds a fresh context menu for the workspace tabs from copies of the Workspace menu's
        /// items.
        /// </summary>
        private System.Windows.Forms.ContextMenu CreateTabPagesContextMenu()
        {
            System.Windows.Forms.ContextMenu menu = new System.Windows.Forms.ContextMenu();

            // Workspaces-related items
            OnMyWorkspaceMenuItem_Popup(this.myWorkspaceMenuItem, null);
            OnMenuF12MenuItem_Popup(this.myMenuF12MenuItem, null);
            foreach (System.Windows.Forms.MenuItem workspaceItem in this.myWorkspaceMenuItem.MenuItems)
            {
                // A MenuItem can belong to only one menu, so each item is cloned instead of moved.
                // The originals stay in the Workspace menu.
                menu.MenuItems.Add(workspaceItem.CloneMenu());
            }

            return menu;
        }

        private void ShowTabPagesContextMenu(System.Drawing.Point clientPt)
        {
            // A new menu is built on every show. The point is taken as client coordinates of
            // myWorkspaceTabs.
            DalleZo.Windows.Forms.Utility.OneTimeContextMenuManager.Show(CreateTabPagesContextMenu(), this.myWorkspaceTabs, clientPt);
        }

        private void OnMyWorkspaceTabs_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a right-button release opens the menu. The mouse position is passed on
            // unchanged as the client point.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ShowTabPagesContextMenu(new System.Drawing.Point(e.X, e.Y));
            }
        }

        private void ToolbarManager_WantToGiveUpFocus(object sender, System.EventArgs e)
        {
            // The flag is raised for the whole sequence below and cleared at the end, so the code
            // that reads it can tell the activations caused here apart from real ones.
            this.myIgnoreOnMdiChildActivateEvent = true;

            // The following may be a hack; it arises because of the .NET Toolbar's
            // deep horrible bug that moves keyboard focus away from the toolbar buttons
            // (such as color combo boxes whenever you drop them down.
            // I suppose they tried to implement setting keyboard focus when you click
            // on a toolbar button, but mistakenly included more that button.
            // Note that the sorts of buttons that have problems are our own color combo
            // buttons and the system's font combo button. Because the Tab key moves the
            // focus away from the toolbar, it stops working. Part of the problem is that
            // .NET disables the toolbar buttons whenever you add an MDI child (a Workspace),
            // and this clears the keyboard focus.
            // Anyway this hack temporarily changes keyboard order to try to minimize damage.
            System.Windows.Forms.Form activeForm = this.ActiveMdiChild;
            // Only the non-active children lose TabStop, and only until the loop below restores
            // it. The active child stays in the tab order throughout.
            foreach (System.Windows.Forms.Form form in this.MdiChildren)
            {
                if (form != activeForm)
                    form.TabStop = false;
            }
            // Tabs are disabled, the visible toolbar slots are disabled and re-enabled, then the
            // tabs are enabled again. This order brackets the toolbar refresh with the tab control
            // switched off.
            this.myWorkspaceTabs.Enabled = false; // Reset tabbing order to child forms
            this.myToolbarManager.DisableVisibleSlots();
            this.myToolbarManager.EnableVisibleSlots();
            this.myWorkspaceTabs.Enabled = true;

            // restore tabbing order to child forms
            foreach (System.Windows.Forms.Form form in this.MdiChildren)
            {
                if (form != activeForm)
                    form.TabStop = true;
            }

            this.myIgnoreOnMdiChildActivateEvent = false;
        }

        private void myReplaceSymbolMenuItem_Click(object sender, System.EventArgs e)
        {
            // The dialog is given this form and shown modally. It is disposed when it closes.
            using (ReplaceSymbolsDlg dlg = new ReplaceSymbolsDlg(this))
            {
                dlg.ShowDialog(this);
            }
        }

        private void mnuAutoRecovery_Click(object sender, System.EventArgs e)
        {
            // Shown modally and disposed when it closes. The dialog is created without a reference
            // to this form.
            using (AutoRecoverySettingsDlg dlg = new AutoRecoverySettingsDlg())
            {
                dlg.ShowDialog(this);
            }
        }

        private void OnMyCutWorkspaceMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Serialize the workspace to a clipboard
                WorkspaceActionsHelper.SetToClipboard(WorkspaceActionsHelper.SerializeWorkspace(this.myConfiguration, this.ActiveWorkspaceIndex));

                // Delete the workspace if it is not the only one
                if (this.myConfiguration.Workspaces.Count > 1)
                {
                    // The deletion runs as an undoable action, so undo brings the cut workspace
                    // back.
                    UndoBuffer.Get.Execute(new DeleteWorkspaceAction(this.myConfiguration, this.ActiveWorkspace));
                }
            }
            catch (DalleZo.Avalanche.DataExchange.ClipboardException)
            {
                DalleZo.Avalanche.DataExchange.DataExchangeExceptionDialog.Execute(this);
            }
        }

        private void OnMyCopyWorkspaceMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Unlike Cut, this reads from ApplicationMain.Configuration and changes nothing.
                WorkspaceActionsHelper.CopyWorkspaceToClipboard(ApplicationMain.Configuration, this.ActiveWorkspaceIndex);
            }
            catch (DalleZo.Avalanche.DataExchange.ClipboardException)
            {
                DalleZo.Avalanche.DataExchange.DataExchangeExceptionDialog.Execute(this);
            }
        }

        private void OnMyPasteWorkspaceMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                // GetFromClipboard runs before the action is built. A ClipboardException therefore
                // leaves the undo buffer untouched and shows the exchange error dialog.
                UndoBuffer.Get.Execute(new PastWorkspaceAction(this, WorkspaceActionsHelper.GetFromClipboard()));
            }
            catch (DalleZo.Avalanche.DataExchange.ClipboardException)
            {
                DalleZo.Avalanche.DataExchange.DataExchangeExceptionDialog.Execute(this);
            }
        }

        /// <summary>
        /// Builds an image of the MDI client area: first the client itself, then each window of the
        /// active workspace painted over it at its own location. Windows are drawn in list order,
        /// so later ones cover earlier ones. The caller receives and owns the returned bitmap.
        /// </summary>
        private System.Drawing.Bitmap GetMdiClientBitmap()
        {
            DalleZo.Windows.Forms.Utility.FormBitmap.PrintFlags flags;
            // These flags match the Win32 PrintWindow options: full content rendering, limited to
            // the client area.
            flags = DalleZo.Windows.Forms.Utility.FormBitmap.PrintFlags.PW_RENDERFULLCONTENT
                    | DalleZo.Windows.Forms.Utility.FormBitmap.PrintFlags.PW_CLIENTONLY;
            System.Drawing.Bitmap bitmap = DalleZo.Windows.Forms.Utility.FormBitmap.GetControlBitmap(this.myClientArea, flags);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
            foreach (Window wnd in ActiveWorkspace.Windows)
            {
                System.Windows.Forms.Form form = wnd.Form;
                System.Drawing.Bitmap wholeImage = DalleZo.Windows.Forms.Utility.FormBitmap.GetWholeWindow(form);
                // The rectangle is used as the destination: the window image is placed at
                // form.Location at its own size, so it is not scaled.
                System.Drawing.Rectangle srcRectangle = new System.Drawing.Rectangle(form.Location, wholeImage.Size);
                graphics.DrawImage(wholeImage, srcRectangle);
                // Each per-window capture is released as soon as it has been drawn.
                wholeImage.Dispose();
            }
            graphics.Dispose();

            return bitmap;
        }

        /// <summary>
        /// Process-wide setting held in a static field. The setter does nothing when the value is
        /// unchanged; for example, setting true over true raises no event.
        /// </summary>
        public static bool HideScrollBars
        {
            get
            {
                return MainForm.ourHideScrollBars;
            }
            set
            {
                if (MainForm.ourHideScrollBars == value)
                {
                    return;
                }

                MainForm.ourHideScrollBars = value;
                // HideScrollBarsChanged is raised only on a real change and only when it has
                // subscribers. It is called with no arguments.
                if (MainForm.HideScrollBarsChanged != null)
                {
                    HideScrollBarsChanged();
                }
            }
        }

        /// <summary>
        /// Pass-through to FormatDefinition's static flag. No change event is raised here.
        /// </summary>
        public static bool VolatilityDisplayInPercents
        {
            get
            {
                return DalleZo.Avalanche.FormatDefinition.VolatilityDisplayInPercents;
            }

            set
            {
                DalleZo.Avalanche.FormatDefinition.VolatilityDisplayInPercents = value;
            }
        }

        private void myHideClientAreaScrollbarsMenuItem_Click(object sender, System.EventArgs e)
        {
            // Toggling goes through the property, so subscribers are notified of each flip.
            HideScrollBars = !HideScrollBars;
        }

        private void mySystemInformationMenuItem_Click(object sender, System.EventArgs e)
        {
            DisplaySystemInformation();
        }

        private void myUserFeedbackMenuItem_Click(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://www.provider.example/workstation/feedback.asp", true, "Go to User Feedback");
        }

        private void OnEmailWindowImage(object sender, System.EventArgs e)
        {
            // Without an active window the command does nothing.
            if (this.ActiveWindow == null)
            {
                return;
            }

            // The snapshot is taken of the active window's form, with "Window" and the window
            // caption passed as the label text.
            DalleZo.Windows.Forms.Utility.EmailImage.TakeSnapshotAndShowEmailWindow(this.ActiveWindow.Form, "Window", this.ActiveWindow.Caption, null);
        }

        /// <summary>
        /// Each call builds a new EmailWindowHandler bound to the given form, so the item acts on
        /// that form and not on whatever window is active when it is clicked.
        /// </summary>
        private static System.Windows.Forms.MenuItem[] GetFormMenuItems(DalleZo.Avalanche.PlugIn.AvalancheForm form)
        {
            System.Windows.Forms.MenuItem[] items = new System.Windows.Forms.MenuItem[]
            {
                new System.Windows.Forms.MenuItem("Email Window Image...", new System.EventHandler(new EmailWindowHandler(form).OnEmailWindowImage)),
            };

            return items;
        }

        private void ShowF12Dialog()
        {
            // With fewer than two pages there is nothing to choose, so no dialog is shown.
            if (this.myWorkspaceTabs.TabPages.Count < 2)
            {
                return;
            }

            System.Drawing.Size clientSize = this.myClientArea.Size;
            // The dialog may use at most two thirds of the client area: 1200x900 gives 800x600.
            System.Drawing.Size formMaxSize = new System.Drawing.Size(clientSize.Width * 2 / 3, clientSize.Height * 2 / 3);
            System.Collections.ArrayList workspaceNames = new System.Collections.ArrayList();
            int i;
            for (i = 0; i < this.myWorkspaceTabs.TabPages.Count; i++)
            {
                // Page titles are collected in tab order, so a title's index in workspaceNames is
                // also its tab index.
                workspaceNames.Add(this.myWorkspaceTabs.TabPages[i].Title);
            }
            string activeWorkspaceName = this.myWorkspaceTabs.SelectedTab.Title;
            using (DalleZo.Windows.Forms.Utility.NameSelectionDialog dlg = new DalleZo.Windows.Forms.Utility.NameSelectionDialog())
            {
                dlg.Names = (string[])workspaceNames.ToArray(typeof(string));
                dlg.InitialName = activeWorkspaceName;
                // Minimum and maximum are both 6, which fixes the grid at six buttons per row.
                dlg.MinCellsPerRow = 6;
                dlg.MaxCellsPerRow = 6;
                dlg.MaxFormSize = formMaxSize;
                dlg.ToolTipPrefix = "Go to ";
                dlg.Text = "Select Active Page";
                dlg.BackColor = System.Drawing.SystemColors.ControlDarkDark;
                dlg.ForeColor = System.Drawing.SystemColors.ControlLightLight;
                dlg.MaxDisplayNameLength = -1;
                // The grid is built before Width and Height are read, so the centring below uses
                // the dialog's final size.
                dlg.CreateButtonGrid();

                System.Drawing.Point screen = this.myClientArea.PointToScreen(new System.Drawing.Point(0, 0));
                // Centres within the client area: a 1200-wide client and a 600-wide dialog give dx
                // = 300 from the client's screen origin. A dialog wider than the client gives a
                // negative offset.
                int dx = (clientSize.Width - dlg.Width) / 2;
                int dy = (clientSize.Height - dlg.Height) / 2;
                System.Drawing.Point dialogLocation = new System.Drawing.Point(screen.X + dx, screen.Y + dy);

                dlg.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                dlg.Location = dialogLocation;
                if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    string clickedWorkspaceName = dlg.SelectedName;
                    // Choosing the current page does nothing. With duplicate titles, IndexOf
                    // returns the first match, and choosing another page that shares the active
                    // title also does nothing.
                    if (clickedWorkspaceName != activeWorkspaceName)
                    {
                        int clickedWorkspaceIndex = workspaceNames.IndexOf(clickedWorkspaceName);
                        if (clickedWorkspaceIndex >= 0)
                        {
                            this.myWorkspaceTabs.SelectedIndex = clickedWorkspaceIndex;
                        }
                    }
                }
            }
        }

        private void ShowWindowSelectionDialog()
        {
            // Needs at least two windows in the active workspace.
            if (this.ActiveWorkspace.Windows.Count < 2)
            {
                return;
            }

            System.Drawing.Size clientSize = this.myClientArea.Size;
            System.Drawing.Size formMaxSize = new System.Drawing.Size(clientSize.Width * 2 / 3, clientSize.Height * 2 / 3);
            System.Collections.ArrayList windowNames = new System.Collections.ArrayList();
            int i;
            for (i = 0; i < this.ActiveWorkspace.Windows.Count; i++)
            {
                windowNames.Add(this.ActiveWorkspace.Windows[i].Caption);
            }
            string activeWindowName = this.ActiveWindow.Caption;
            using (DalleZo.Windows.Forms.Utility.NameSelectionDialog dlg = new DalleZo.Windows.Forms.Utility.NameSelectionDialog())
            {
                dlg.Names = (string[])windowNames.ToArray(typeof(string));
                dlg.InitialName = activeWindowName;
                // Unlike the page picker, the row may hold anywhere from one to six buttons.
                dlg.MinCellsPerRow = 1;
                dlg.MaxCellsPerRow = 6;
                dlg.MaxFormSize = formMaxSize;
                dlg.ToolTipPrefix = "Select ";
                dlg.Text = "Select Active Window";
                dlg.BackColor = System.Drawing.SystemColors.ControlDarkDark;
                dlg.ForeColor = System.Drawing.SystemColors.ControlLightLight;
                dlg.MaxDisplayNameLength = -1;
                dlg.CreateButtonGrid();

                System.Drawing.Point screen = this.myClientArea.PointToScreen(new System.Drawing.Point(0, 0));
                int dx = (clientSize.Width - dlg.Width) / 2;
                int dy = (clientSize.Height - dlg.Height) / 2;
                System.Drawing.Point dialogLocation = new System.Drawing.Point(screen.X + dx, screen.Y + dy);

                dlg.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                dlg.Location = dialogLocation;

                if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    string clickedWindowName = dlg.SelectedName;
                    // Picking the active window's caption is ignored, including a different window
                    // that has the same caption.
                    if (clickedWindowName != activeWindowName)
                    {
                        // The dialog's SelectedIndex is used rather than a name lookup. It matches
                        // the order of windowNames, which follows ActiveWorkspace.Windows.
                        int clickedWindowIndex = dlg.SelectedIndex;
                        if (clickedWindowIndex >= 0)
                        {
                            this.ActiveWorkspace.Windows[clickedWindowIndex].Form.Activate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds window commands that follow the standard window system menu: Restore, Move, Size,
        /// Minimize, Maximize, then Close and Next. Items are enabled from the active child's
        /// state. A maximised child, for example, enables Restore and Minimize but disables
        /// Maximize, Size and Move. With no active child, every item except Next is disabled.
        /// </summary>
        private System.Windows.Forms.MenuItem[] CreateActiveWindowActionMenuItems(bool startWithSeparator, bool endWithSeparator)
        {
            System.Windows.Forms.MenuItem maximizeActiveMenuItem = new System.Windows.Forms.MenuItem("Ma&ximize", new System.EventHandler(OnMaximizeActiveWindow));
            maximizeActiveMenuItem.Enabled = ActiveMdiChild != null && (ActiveMdiChild.WindowState != System.Windows.Forms.FormWindowState.Maximized);
            System.Windows.Forms.MenuItem minimizeActiveMenuItem = new System.Windows.Forms.MenuItem("Mi&nimize", new System.EventHandler(OnMinimizeActiveWindow));
            minimizeActiveMenuItem.Enabled = ActiveMdiChild != null && (ActiveMdiChild.WindowState != System.Windows.Forms.FormWindowState.Minimized);
            System.Windows.Forms.MenuItem restoreActiveMenuItem = new System.Windows.Forms.MenuItem("&Restore", new System.EventHandler(OnRestoreActiveWindow));
            restoreActiveMenuItem.Enabled = ActiveMdiChild != null && (ActiveMdiChild.WindowState != System.Windows.Forms.FormWindowState.Normal);
            System.Windows.Forms.MenuItem sizeActiveMenuItem = new System.Windows.Forms.MenuItem("&Size", new System.EventHandler(OnSizeActiveWindow));
            sizeActiveMenuItem.Enabled = ActiveMdiChild != null && (ActiveMdiChild.WindowState == System.Windows.Forms.FormWindowState.Normal);
            System.Windows.Forms.MenuItem moveActiveMenuItem = new System.Windows.Forms.MenuItem("&Move", new System.EventHandler(OnMoveActiveWindow));
            moveActiveMenuItem.Enabled = ActiveMdiChild != null && (ActiveMdiChild.WindowState == System.Windows.Forms.FormWindowState.Normal);
            System.Windows.Forms.MenuItem closeActiveMenuItem = new System.Windows.Forms.MenuItem("C&lose", new System.EventHandler(OnCloseActiveWindow), System.Windows.Forms.Shortcut.CtrlF4);
            closeActiveMenuItem.Enabled = ActiveMdiChild != null;
            System.Windows.Forms.MenuItem nextWindowMenuItem = new System.Windows.Forms.MenuItem("Nex&t", new System.EventHandler(OnSelectNextWindow), System.Windows.Forms.Shortcut.CtrlF6);
            // Next depends only on the window count: it needs more than one window in the active
            // workspace, whatever the active child is.
            nextWindowMenuItem.Enabled = this.ActiveWorkspace.Windows.Count > 1;

            System.Collections.ArrayList items = new System.Collections.ArrayList();
            // The optional separators at the start and end let callers place this block inside
            // other menus.
            if (startWithSeparator)
            {
                items.Add(new System.Windows.Forms.MenuItem("-"));
            }
            items.Add(restoreActiveMenuItem);
            items.Add(moveActiveMenuItem);
            items.Add(sizeActiveMenuItem);
            items.Add(minimizeActiveMenuItem);
            items.Add(maximizeActiveMenuItem);
            items.Add(new System.Windows.Forms.MenuItem("-"));
            items.Add(closeActiveMenuItem);
            items.Add(nextWindowMenuItem);
            if (endWithSeparator)
            {
                items.Add(new System.Windows.Forms.MenuItem("-"));
            }
            return (System.Windows.Forms.MenuItem[])items.ToArray(typeof(System.Windows.Forms.MenuItem));
        }

        /// <summary>
        /// Changes the active window's state through the undo buffer. It does nothing when there is
        /// no active window or the state is already the requested one.
        /// </summary>
        private void SetActiveWindowFormState(System.Windows.Forms.FormWindowState windowState)
        {
            if (this.ActiveWindow == null)
            {
                return;
            }
            if (this.ActiveWindow.WindowState == windowState)
            {
                return;
            }

            // Both the current and the target state go into the action, so undo can return the
            // window to where it was.
            ChangeWindowStateAction action = new ChangeWindowStateAction(this.ActiveWindow, this.ActiveWindow.WindowState, true, windowState, true);
            UndoBuffer.Get.Execute(action);
        }

        private void OnMaximizeActiveWindow(object sender, System.EventArgs e)
        {
            // The active MDI child is passed as is, including when it is null. The handlers below
            // do the same, except Close, which checks it first.
            MainForm.SysCommand.Maximize(this.ActiveMdiChild);
        }

        private void OnMinimizeActiveWindow(object sender, System.EventArgs e)
        {
            MainForm.SysCommand.Minimize(this.ActiveMdiChild);
        }

        private void OnRestoreActiveWindow(object sender, System.EventArgs e)
        {
            MainForm.SysCommand.Restore(this.ActiveMdiChild);
        }

        private void OnMoveActiveWindow(object sender, System.EventArgs e)
        {
            MainForm.SysCommand.Move(this.ActiveMdiChild);
        }

        private void OnSizeActiveWindow(object sender, System.EventArgs e)
        {
            MainForm.SysCommand.Size(this.ActiveMdiChild);
        }

        private void OnCloseActiveWindow(object sender, System.EventArgs e)
        {
            if (this.ActiveMdiChild != null)
            {
                this.ActiveMdiChild.Close();
            }
        }

        private void OnSelectNextWindow(object sender, System.EventArgs e)
        {
            MainForm.SysCommand.NextWindow(this.ActiveMdiChild);
        }

        private void OnShowDalleZoSymbolList(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://www.vendor.example/reference/symlist.jsp", true, "Show the DalleZo Symbol List");
        }

        private void OnPageDragged(Crownwood.Magic.Controls.TabControl ctrl, int from, int to)
        {
            // A drop on the starting position changes nothing and records no undo step.
            if (from == to)
            {
                return;
            }

            this.myWorkspaceTabs.MoveTab(to, from);
            UndoBuffer.Get.Execute(new MoveActivePage(ApplicationMain.Configuration, from, to));
        }

        private void myPreviewPageImageMenuItem_Click(object sender, System.EventArgs e)
        {
            // Preview uses the composite capture of the client and all workspace windows.
            System.Drawing.Bitmap bitmap = GetMdiClientBitmap();
            DalleZo.Avalanche.Printing.ImagePrinter.PrintPreview(bitmap);
        }

        private void myPrintPageImageMenuItem_Click(object sender, System.EventArgs e)
        {
            // Printing captures the client area through FormBitmap.GetClientArea, not through the
            // composite used by preview.
            System.Drawing.Bitmap bitmap = DalleZo.Windows.Forms.Utility.FormBitmap.GetClientArea(this.myClientArea);
            DalleZo.Avalanche.Printing.ImagePrinter.Print(bitmap);
        }

        private void myExpressionMacrosMenuItem_Click(object sender, System.EventArgs e)
        {
            ExpressionMacrosList.Execute(this);
        }

        private void myNewTopLevelWindowMenuItem_Click(object sender, System.EventArgs e)
        {
            ApplicationMain.OnFileNewTopLevelWindow(myToolbarManager);
        }

        /// <summary>
        /// Checks exactly one of the three items to match the current colour printing option. The
        /// default label shares the Unknown branch, so any other value shows Auto as checked.
        /// </summary>
        private void myColorPrintingMenuItem_Popup(object sender, System.EventArgs e)
        {
            DalleZo.Avalanche.Printing.E3State option = DalleZo.Avalanche.Printing.PrintManager.ColorPrintingOption;
            switch (option)
            {
                default:
                case DalleZo.Avalanche.Printing.E3State.Unknown:
                    this.myColorPrintingOnMenuItem.Checked = false;
                    this.myColorPrintingOffMenuItem.Checked = false;
                    this.myColorPrintingAutoMenuItem.Checked = true;
                    break;

                case DalleZo.Avalanche.Printing.E3State.False:
                    this.myColorPrintingOnMenuItem.Checked = false;
                    this.myColorPrintingOffMenuItem.Checked = true;
                    this.myColorPrintingAutoMenuItem.Checked = false;
                    break;

                case DalleZo.Avalanche.Printing.E3State.True:
                    this.myColorPrintingOnMenuItem.Checked = true;
                    this.myColorPrintingOffMenuItem.Checked = false;
                    this.myColorPrintingAutoMenuItem.Checked = false;
                    break;
            }
        }

        private void myColorPrintingOnMenuItem_Click(object sender, System.EventArgs e)
        {
            // Only the option is changed here. The check marks are refreshed the next time the
            // submenu opens.
            DalleZo.Avalanche.Printing.PrintManager.ColorPrintingOption = DalleZo.Avalanche.Printing.E3State.True;
        }

        private void myColorPrintingOffMenuItem_Click(object sender, System.EventArgs e)
        {
            DalleZo.Avalanche.Printing.PrintManager.ColorPrintingOption = DalleZo.Avalanche.Printing.E3State.False;
        }

        private void myColorPrintingAutoMenuItem_Click(object sender, System.EventArgs e)
        {
            DalleZo.Avalanche.Printing.PrintManager.ColorPrintingOption = DalleZo.Avalanche.Printing.E3State.Unknown;
        }

        private void myExportGUIMenuItem_Click(object sender, System.EventArgs e)
        {
            // The export form is started with an empty argument list.
            ApplicationMain.CreateDataExportForm(new string[0]);
        }

        private void exportUserDataMenuItem_Click(object sender, System.EventArgs e)
        {
            DalleZo.Avalanche.ImportExportUserDataHandlers.Instance.ShowExportForm(true, true, true);
        }

        private void importUserDataMenuItem_Click(object sender, System.EventArgs e)
        {
            DalleZo.Avalanche.ImportExportUserDataHandlers.Instance.ShowImportForm(true, true, true);
        }

        private void myKnowledgeBaseMenuItem_Click(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://kb.provider.example/?cid=15&c=12&cpc=CPC_PLACEHOLDER", false, "Knowledge Base");
        }

        private void myTrainingVideosMenuItem_Click(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://www.parent.example/index.php/Contents/show/content/Workstation-Product%20Training", false, "Training Videos");
        }

        private void myRemoteSupportMenuItem_Click(object sender, System.EventArgs e)
        {
            DoOpenUrl("https://remote-support.example/sc30/customer.php", false, "Remote Support");
        }

        private void OnMenuOnlineTraining(object sender, System.EventArgs e)
        {
            DoOpenUrl(" http://www.parent.example/index.php/Contents/show/content/Workstation-Support", false, "Online Training");
        }

        private void OnShowESignalSymbolList(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://www.symbols.example/blq/trading/Default.asp", true, "Show the eSignal Symbol List");
        }

        private void OnShowExchangeCodeList(object sender, System.EventArgs e)
        {
            DoOpenUrl("http://downloads.example/workstation/symbols/masterlist/exchangecodes.htm", true, "Exchange Code List");
        }

        private void myGaplessIntradayChartsMenuItem_Click(object sender, System.EventArgs e)
        {
            // The setting is toggled only when the kit is a TimeSeriesFacet. Otherwise nothing
            // changes.
            if (ApplicationMain.Kit is DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)
            {
                ((DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)ApplicationMain.Kit).GaplessIntraday = !((DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)ApplicationMain.Kit).GaplessIntraday;
            }

            // The configuration is marked modified even when the kit is not a TimeSeriesFacet and
            // nothing changed.
            SetConfigurationModified();
        }

        private void myUseSettleThenCloseMenuItem_Click(object sender, System.EventArgs e)
        {
            if (ApplicationMain.Kit is DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)
            {
                ((DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)ApplicationMain.Kit).UseCloseOnlyForDailyBars = false;
            }

            SetConfigurationModified();
        }

        private void myUseCloseOnlyMenuItem_Click(object sender, System.EventArgs e)
        {
            if (ApplicationMain.Kit is DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)
            {
                ((DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)ApplicationMain.Kit).UseCloseOnlyForDailyBars = true;
            }

            SetConfigurationModified();
        }

        private void myFixHighLowRangeMenuItem_Click(object sender, System.EventArgs e)
        {
            if (ApplicationMain.Kit is DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)
            {
                ((DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)ApplicationMain.Kit).FixSettleRange = !((DalleZo.Avalanche.TimeSeriesSuite.TimeSeriesFacet)ApplicationMain.Kit).FixSettleRange;
            }

            SetConfigurationModified();
        }

        private void miDebugOptionsCalculator_Click(object sender, System.EventArgs e)
        {
            DalleZo.Avalanche.BlackScholes.BlackScholesCalculatorDialog.Execute();
        }

        private void miDebugFuturesChainFacetTest_Click(object sender, System.EventArgs e)
        {
            // Requests the chain for "US" from the kit's futures-chain facet. This is a debug menu
            // test.
            DalleZo.Avalanche.IFuturesChainFacet futuresChainFacet = ApplicationMain.Kit as DalleZo.Avalanche.IFuturesChainFacet;
            DalleZo.Avalanche.IFuturesChain futuresChain = futuresChainFacet.GetFuturesChainFor("US");
            futuresChain.StatusChanged += new System.EventHandler(futuresChain_StatusChanged);
            // A chain that is already ready or in error is handled at once rather than waiting for
            // StatusChanged.
            if (futuresChain.IsError || futuresChain.IsReady)
            {
                futuresChain_StatusChanged(futuresChain, null);
            }
        }

        /// <summary>
        /// Unsubscribes and disposes the chain once it reaches error or ready. For any other status
        /// it keeps waiting for the next change.
        /// </summary>
        private void futuresChain_StatusChanged(object sender, System.EventArgs e)
        {
            DalleZo.Avalanche.IFuturesChain futuresChain = sender as DalleZo.Avalanche.IFuturesChain;
            if (futuresChain.IsError)
            {
                // Removing with a new delegate works because delegates compare equal when they
                // have the same target and method.
                futuresChain.StatusChanged -= new System.EventHandler(futuresChain_StatusChanged);
                futuresChain.Dispose();
            }
            else if (futuresChain.IsReady)
            {
                for (int i = 0; i < futuresChain.Count; i++)
                {
                    string contract = futuresChain[i].Symbol;
                }
                futuresChain.StatusChanged -= new System.EventHandler(futuresChain_StatusChanged);
                futuresChain.Dispose();
            }
        }

    }
}
