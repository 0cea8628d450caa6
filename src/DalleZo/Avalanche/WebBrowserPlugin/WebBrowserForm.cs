/*
 * Hosts an ExtendedWebBrowser control in an Avalanche form, with a status line, a progress bar, a
 * toolbar and a Favorites menu built from .url files on disk. The form serializes only LastURL and
 * LinkGuid. When first shown as an MDI child, it navigates to LastURL or, if that is empty, to the
 * template's home URL. Two flags track each navigation: the Do* toolbar actions reset them,
 * StartNavigate sets them, and DocumentCompleted clears them, so the address box follows the page.
 * The browser control sits in a panel only while the form is visible, and windows that pages
 * request are opened as new WebBrowserForm instances through the form factory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Avalanche.Printing;
using LorleZo;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using AvalancheResources;

using ExtendedWebBrowser;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.WebBrowserPlugin.Toolbar;

namespace DalleZo.Avalanche.WebBrowserPlugin
{
    /// <summary>
    /// Implements the printing hooks by handing off to the browser's own print dialogs, and gives
    /// its toolbar proxies to the host through IToolbarSource.
    /// </summary>
    [Serializable]
    public class WebBrowserForm : AvalancheFormBase, ISerializable, INonExportableAsImage, IPrintable, ICustomPrinting, IToolbarSource
    {

        #region class OnNewBrowserInstance
        /// <summary>
        /// Form action given to AvalancheFormFactory.Create by myWebBrowser_StartNewWindow.
        /// AutomationObject and AdjustControl use the form stored by Do, so Do must have received a
        /// WebBrowserForm before either is called.
        /// </summary>
        [Serializable]
        private class OnNewBrowserInstance : AvalancheFormFactory.FormAction
        {
            #region Fields
            private WebBrowserForm myForm;
            #endregion

            #region Constructors
            public OnNewBrowserInstance() { }
            #endregion

            #region FormAction methods
            public void Do(AvalancheForm form)
            {
                myForm = form as WebBrowserForm;
                // Anything other than a WebBrowserForm is ignored and myForm stays null.
                if (null == myForm) return;

                myForm.Focus();
                // Setting IsNewCreated makes MakeBrowserVisible skip its first navigation, so the
                // new window loads only the page its opener requested.
                myForm.IsNewCreated = true;
            }
            #endregion

            #region Properties
            /// <summary>
            /// The new form's browser Application object, which StartNewWindow hands back as the
            /// target for the requested window.
            /// </summary>
            public object AutomationObject { get { return myForm.GetAutomationObject(); } }
            #endregion

            #region methods
            public void AdjustControl() { myForm.DoAdjustControl(); }
            #endregion

        }
        #endregion

        #region Fields

        private System.ComponentModel.Container components;

        /// <summary>
        /// Not serialized, and the deserialization constructor does not set it, so it is null on a
        /// restored form.
        /// </summary>
        [NonSerialized]
        private Kit myKit;

        /// <summary>
        /// Updated by myWebBrowser_StartNavigate, saved by GetObjectData, and used by
        /// MakeBrowserVisible for the first navigation.
        /// </summary>
        public String LastURL = null;
        public setHomePage HomePageDlg = null;
        private StatusBar statusLine;
        private StatusBarPanel statusPanelInfo;
        private ProgressBar docProgress;
        private ExtendedWebBrowser.ExtendedWebBrowser myWebBrowser;
        private Panel myBrowserPanel;
        /// <summary>
        /// Limits the initial navigation in MakeBrowserVisible to one time.
        /// </summary>
        private bool myFirstTime = true;
        /// <summary>
        /// While true, StartNavigate records the event's target URL rather than the browser's
        /// current Url. Each Do* navigation action sets it, and a completed tracked navigation
        /// clears it.
        /// </summary>
        private bool myForceNewPage = true;
        public bool IsNewCreated = false;
        /// <summary>
        /// True from the first StartNavigate of a navigation until its DocumentCompleted. Later
        /// StartNavigate events in the same navigation are therefore ignored, and Navigated and
        /// DocumentCompleted only update the address box while it is set.
        /// </summary>
        private bool myBeforeNavigateStarted = false;
        private MenuItem myFavoritesMenu;
        private WebBrowserToolbarEx myToolBarEx;

        /// <summary>
        /// Serialized together with LastURL. When restoring, it is read only if the stream contains
        /// it.
        /// </summary>
        public string LinkGuid = "";


        #endregion

        #region Constructors
        /// <summary>
        /// The toolbar is created before InitializeComponent. ClientSize is set afterwards so the
        /// given size replaces the designer's 573x384.
        /// </summary>
        public WebBrowserForm(Kit kit, FormTemplate template, Size size)
        {
            Caption = "Browser";

            myKit = kit;
            myTemplate = template;
            myToolBarEx = new WebBrowserToolbarEx(this);
            InitializeComponent();
            ClientSize = size;
            CommonInit();

        }

        /// <summary>
        /// Defaults the client size to 600x400.
        /// </summary>
        public WebBrowserForm(Kit kit, FormTemplate template) : this(kit, template, new Size(600, 400)) { }

        /// <summary>
        /// The URL is not loaded here. It is stored in LastURL and loaded on first display unless
        /// IsNewCreated is set.
        /// </summary>
        public WebBrowserForm(Kit kit, FormTemplate template, string initialUrl) : this(kit, template)
        {
            LastURL = initialUrl;
        }

        public WebBrowserForm(Kit kit, FormTemplate template, Size size, string initialUrl) : this(kit, template, size)
        {
            LastURL = initialUrl;
        }


        /// <summary>
        /// Entry names are collected first because SerializationInfo.GetString throws on a missing
        /// name. LastURL must be present; LinkGuid is optional, so older streams without it still
        /// load. The client size stays at the designer value.
        /// </summary>
        protected WebBrowserForm(SerializationInfo info, StreamingContext context)
        {
            Caption = "Browser";

            List<string> entries = new List<string>();

            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext()) entries.Add(enumerator.Name);

            LastURL = info.GetString("LastURL");

            if (entries.Contains("LinkGuid")) LinkGuid = info.GetString("LinkGuid");

            myToolBarEx = new WebBrowserToolbarEx(this);
            InitializeComponent();
            CommonInit();

        }

        /// <summary>
        /// The placeholder child makes Favorites open as a submenu. IEFavorites_Popup rebuilds the
        /// real contents every time it opens.
        /// </summary>
        private void CommonInit()
        {
            myFavoritesMenu = new MenuItem("F&avorites");
            myFavoritesMenu.Popup += new EventHandler(IEFavorites_Popup);
            myFavoritesMenu.MenuItems.Add(new MenuItem("  "));
        }

        #endregion
        /// <summary>
        /// The static IsWebFormDisposing flag is set while base.Dispose runs, so new-window
        /// requests raised during teardown are cancelled in myWebBrowser_StartNewWindow.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) GC.SuppressFinalize(this);
            WebBrowserTemplate.IsWebFormDisposing = true;
            if (disposing)
            {
                myFavoritesMenu.Dispose();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
            WebBrowserTemplate.IsWebFormDisposing = false;
        }

        #region Methods
        /// <summary>
        /// myWebBrowser is set up and its events are wired here, but it is not added to
        /// myBrowserPanel. AttachBrowser does that when the form becomes visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusLine = new System.Windows.Forms.StatusBar();
            this.statusPanelInfo = new System.Windows.Forms.StatusBarPanel();
            this.docProgress = new System.Windows.Forms.ProgressBar();
            this.myWebBrowser = new ExtendedWebBrowser.ExtendedWebBrowser();
            this.myBrowserPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.statusPanelInfo)).BeginInit();
            this.myBrowserPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusLine
            // 
            this.statusLine.Location = new System.Drawing.Point(0, 362);
            this.statusLine.Name = "statusLine";
            this.statusLine.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusPanelInfo});
            this.statusLine.ShowPanels = true;
            this.statusLine.Size = new System.Drawing.Size(573, 22);
            this.statusLine.SizingGrip = false;
            this.statusLine.TabIndex = 1;
            this.statusLine.Text = "statusBar1";
            this.statusLine.Resize += new System.EventHandler(this.statusLine_Resize);
            // 
            // statusPanelInfo
            // 
            this.statusPanelInfo.Name = "statusPanelInfo";
            this.statusPanelInfo.Text = "StatusPanelInfo";
            this.statusPanelInfo.Width = 280;
            // 
            // docProgress
            // 
            this.docProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.docProgress.Location = new System.Drawing.Point(478, 364);
            this.docProgress.Name = "docProgress";
            this.docProgress.Size = new System.Drawing.Size(79, 20);
            this.docProgress.Step = 1;
            this.docProgress.TabIndex = 2;
            // 
            // myWebBrowser
            // 
            this.myWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myWebBrowser.Location = new System.Drawing.Point(0, 0);
            this.myWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.myWebBrowser.Name = "myWebBrowser";
            this.myWebBrowser.ScriptErrorsSuppressed = true;
            this.myWebBrowser.Size = new System.Drawing.Size(573, 362);
            this.myWebBrowser.TabIndex = 3;
            this.myWebBrowser.CanGoForwardChanged += new System.EventHandler(this.myWebBrowser_CanGoBackOrForwardChanged);
            this.myWebBrowser.CanGoBackChanged += new System.EventHandler(this.myWebBrowser_CanGoBackOrForwardChanged);
            this.myWebBrowser.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(this.myWebBrowser_ProgressChanged);
            this.myWebBrowser.StartNewWindow += new System.EventHandler<ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs>(this.myWebBrowser_StartNewWindow);
            this.myWebBrowser.StartNavigate += new System.EventHandler<ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs>(this.myWebBrowser_StartNavigate);
            this.myWebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.myWebBrowser_DocumentCompleted);
            this.myWebBrowser.StatusTextChanged += new System.EventHandler(this.myWebBrowser_StatusTextChanged);
            this.myWebBrowser.DocumentTitleChanged += new System.EventHandler(this.myWebBrowser_DocumentTitleChanged);
            this.myWebBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.myWebBrowser_Navigated);
            this.myWebBrowser.NavigateError += new ExtendedWebBrowser.ExtendedWebBrowser.WebBrowserNavigateErrorEventHandler(this.myWebBrowser_NavigateError);
            // 
            // myBrowserPanel
            // 
            this.myBrowserPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myBrowserPanel.Location = new System.Drawing.Point(0, 0);
            this.myBrowserPanel.Name = "myBrowserPanel";
            this.myBrowserPanel.Size = new System.Drawing.Size(573, 362);
            this.myBrowserPanel.TabIndex = 4;
            // 
            // WebBrowserForm
            // 
            this.Caption = "Browser";
            this.ClientSize = new System.Drawing.Size(573, 384);
            this.Controls.Add(this.myBrowserPanel);
            this.Controls.Add(this.docProgress);
            this.Controls.Add(this.statusLine);
            this.Name = "WebBrowserForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Browser";
            ((System.ComponentModel.ISupportInitialize)(this.statusPanelInfo)).EndInit();
            this.myBrowserPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region Toolbar actions methods

        /// <summary>
        /// Intentionally empty. The first navigation happens in MakeBrowserVisible.
        /// </summary>
        public override void DoDefaultInit()
        {
        }

        /// <summary>
        /// Resetting both flags makes the next StartNavigate treat this as a new page and record
        /// url as LastURL.
        /// </summary>
        public void DoNavigate(string url)
        {
            myBeforeNavigateStarted = false;
            myForceNewPage = true;
            myToolBarEx.edtURL.Text = url;

            myWebBrowser.Navigate(url);
        }

        /// <summary>
        /// Resets the flags so the next navigation is tracked from its start.
        /// </summary>
        public void DoStop()
        {
            myBeforeNavigateStarted = false;
            myForceNewPage = true;
            myWebBrowser.Stop();
        }

        /// <summary>
        /// Does not reset the navigation flags.
        /// </summary>
        public void DoRefresh()
        {
            myWebBrowser.Refresh();
        }

        /// <summary>
        /// With myForceNewPage set, StartNavigate records the history entry's URL rather than the
        /// page being left.
        /// </summary>
        public void DoBack()
        {
            myBeforeNavigateStarted = false;
            myForceNewPage = true;
            myWebBrowser.GoBack();
        }

        public void DoForward()
        {
            myBeforeNavigateStarted = false;
            myForceNewPage = true;
            myWebBrowser.GoForward();
        }

        public void DoFind()
        {
            myWebBrowser.InvokeFindDialog();
        }

        public void DoFavorites()
        {
            // Mono's browser has no engine and so no Url: there the address shown is saved.
            myWebBrowser.AddFavorite(myWebBrowser.Url != null ? myWebBrowser.Url.ToString() : myToolBarEx.edtURL.Text, Caption);
        }


        public void DoOrganizeFavorites()
        {
            myWebBrowser.OrganizeFavorites();
        }

        /// <summary>
        /// The dialog instance is reused across calls. The shared WebBrowserTemplate.HomeURL
        /// changes only when the user confirms with OK.
        /// </summary>
        public void DoSetHomePage()
        {
            if (HomePageDlg == null) HomePageDlg = new setHomePage();
            HomePageDlg.textBox1.Text = WebBrowserTemplate.HomeURL;
            HomePageDlg.CurrentPage = this.LastURL;
            DialogResult result = HomePageDlg.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                WebBrowserTemplate.HomeURL = HomePageDlg.textBox1.Text;
            }
        }

        public void DoPrint()
        {
            myWebBrowser.Print();
        }

        public void DoPrintPreview()
        {
            myWebBrowser.ShowPrintPreviewDialog();
        }

        #endregion Toolbar actions methods
        /// <summary>
        /// Writes the same two keys that the deserialization constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LastURL", LastURL);
            info.AddValue("LinkGuid", LinkGuid);
        }

        private void UpdateToolbarEnablements()
        {
        }

        private bool AnythingToChange()
        {
            return true;
        }

        #region Visibility controlling methods
        /// <summary>
        /// The browser is attached and the first page loaded only once a handle exists and the form
        /// is an MDI child.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs args)
        {
            base.OnVisibleChanged(args);
            if (Visible && IsHandleCreated && null != MdiParent)
            {
                MakeBrowserVisible();
            }
        }
        private bool IsBrowserAttached
        {
            get { return myBrowserPanel.Contains(myWebBrowser); }
        }
        /// <summary>
        /// Guarded so the browser is never added twice.
        /// </summary>
        private void AttachBrowser()
        {
            if (myBrowserPanel.Contains(myWebBrowser)) return;
            myBrowserPanel.Controls.Add(myWebBrowser);
        }
        private void DetachBrowser()
        {
            if (!myBrowserPanel.Contains(myWebBrowser)) return;

            myBrowserPanel.Controls.Remove(myWebBrowser);
        }
        /// <summary>
        /// Example: a restored form with a saved LastURL returns to that page, while one with a
        /// null or empty LastURL opens WebBrowserTemplate.HomeURL. A form with IsNewCreated set
        /// keeps myFirstTime true and never navigates here.
        /// </summary>
        private void MakeBrowserVisible()
        {
            if (!IsBrowserAttached)
            {
                AttachBrowser();
            }

            if (myFirstTime && !IsNewCreated)
            {
                myFirstTime = false;
                if (LastURL != null && LastURL != "")
                {
                    DoNavigate(LastURL);
                }
                else
                {
                    DoNavigate(WebBrowserTemplate.HomeURL);
                }
            }
        }
        /// <summary>
        /// Acts only while the form is currently visible. Hiding removes the browser from the panel
        /// before the base hides the form. Showing a hidden form relies on OnVisibleChanged
        /// instead.
        /// </summary>
        protected override void SetVisibleCore(bool becomeVisible)
        {
            if (Visible)
            {
                if (!becomeVisible)
                {
                    if (IsBrowserAttached) DetachBrowser();
                }
                else
                {
                    if (IsHandleCreated && null != MdiParent)
                    {
                        MakeBrowserVisible();
                    }
                }
            }
            base.SetVisibleCore(becomeVisible);
        }
        #endregion Visibility controlling methods

        /// <summary>
        /// Leaves 17 pixels beside the progress bar. Example: a 573-wide status line with a 79-wide
        /// progress bar gives 573 - 79 - 17 = 477, which is raised to MinWidth if it falls below
        /// it.
        /// </summary>
        private void setStatusPanelWidth()
        {
            int docprogressWd = docProgress.Width;
            int width = Math.Max(statusLine.Width - docprogressWd - 17, statusPanelInfo.MinWidth);
            statusPanelInfo.Width = width;
        }

        /// <summary>
        /// Skipped while this form or its MDI parent is minimized, where the status line width
        /// would shrink the panel to its minimum.
        /// </summary>
        private void statusLine_Resize(object sender, EventArgs e)
        {
            if (MdiParent != null)
            {
                if (MdiParent.WindowState != FormWindowState.Minimized && WindowState != FormWindowState.Minimized)
                {
                    setStatusPanelWidth();
                }
            }
            else
            {
                if (WindowState != FormWindowState.Minimized)
                {
                    setStatusPanelWidth();
                }
            }
        }

        /// <summary>
        /// If reading the title throws UnauthorizedAccessException, the same handler is posted to
        /// run again later through MessageQueuePoster, and no layout adjustment is made this time.
        /// </summary>
        private void myWebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            try
            {
                Caption = myWebBrowser.DocumentTitle;
            }
            catch (UnauthorizedAccessException)
            {
                MessageQueuePoster.Post(new EventHandler(myWebBrowser_DocumentTitleChanged), new object[] { sender, e });
                return;
            }

            DoAdjustControl();
        }

        public object GetAutomationObject()
        {
            return myWebBrowser.Application;
        }

        #region Commands and Control Properties
        /// <summary>
        /// Recomputes this form's bounds, lays out the browser and repaints. Used after title
        /// changes and by OnNewBrowserInstance.
        /// </summary>
        public void DoAdjustControl()
        {
            this.UpdateBounds();
            myWebBrowser.PerformLayout();
            this.Refresh();
        }


        private void DoCreateNewInstance()
        {
        }

        /// <summary>
        /// Handles both CanGoBackChanged and CanGoForwardChanged, so each change refreshes both
        /// buttons.
        /// </summary>
        private void myWebBrowser_CanGoBackOrForwardChanged(object sender, EventArgs e)
        {
            this.myToolBarEx.btnGoBack.Enabled = myWebBrowser.CanGoBack;
            this.myToolBarEx.btnGoForward.Enabled = myWebBrowser.CanGoForward;
        }

        /// <summary>
        /// Gives the host the single Favorites menu created in CommonInit.
        /// </summary>
        public override MenuItem[] TopLevelMenuItems
        {
            get
            {
                MenuItem[] items = { myFavoritesMenu };
                return items;
            }
        }

        /// <summary>
        /// The user's Favorites folder. Mono gives none: there it is the Favorites folder of the
        /// application data, where the browser's Add to Favorites saves, made when missing.
        /// </summary>
        private static string FavoritesFolder
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                // Directory.CreateDirectory also returns an existing directory, so this works on
                // every read.
                if (path == "")
                    path = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Favorites")).FullName;
                return path;
            }
        }

        /// <summary>
        /// Fills mnu with four fixed commands and a separator, then the favorites folder's
        /// subfolders, then its .url shortcuts.
        /// </summary>
        public void BuildFavMnu(MenuItem mnu)
        {
            MenuItem mnAdd = new MenuItem("&Add to Favorites", this.Addtofav_click);
            MenuItem mnOrg = new MenuItem("&Organize Favorites", this.Orgfav_click);
            MenuItem mnHomePage = new MenuItem("&Home Page", this.HomePage_click);
            MenuItem mnSetHomePage = new MenuItem("&Set Home Page", this.SetHomePage_click);
            MenuItem mnSep = new MenuItem("-");

            string path = FavoritesFolder;
            MenuItem.MenuItemCollection mnuCol = mnu.MenuItems; ;
            mnuCol.Add(mnAdd);
            mnuCol.Add(mnOrg);
            mnuCol.Add(mnHomePage);
            mnuCol.Add(mnSetHomePage);
            mnuCol.Add(mnSep);

            LoadFavItems(path, ref mnuCol);
            LoadFavoritesfromFolder(path, ref mnuCol);
        }

        /// <summary>
        /// Each subfolder gets an owner-drawn item with a single blank stub child, so it shows as a
        /// submenu. FavsubMenu_Popup replaces the stub with the folder's contents when it opens, so
        /// deeper folders are read only on demand.
        /// </summary>
        private void LoadFavItems(string pathfolder, ref MenuItem.MenuItemCollection mnuCol)
        {
            DirectoryInfo di = new DirectoryInfo(pathfolder);
            MenuItem mnHomePage;
            MenuItem mnStubItem;

            foreach (DirectoryInfo d in di.GetDirectories())
            {
                mnHomePage = null;
                mnStubItem = null;


                mnHomePage = new MenuItem();
                mnHomePage.OwnerDraw = true;
                mnHomePage.MeasureItem += MeasureFolderMenuItem;
                mnHomePage.DrawItem += DrawFolderMenuItem;
                mnHomePage.Enabled = true;
                mnHomePage.Text = d.Name;
                mnHomePage.Popup += new EventHandler(this.FavsubMenu_Popup);
                mnuCol.Add(mnHomePage);

                mnStubItem = new MenuItem();
                mnStubItem.Text = " ";
                mnHomePage.MenuItems.Add(mnStubItem);

            }
        }

        /// <summary>
        /// The width leaves 20 pixels for the icon, and the height is at least 20 so the 16-pixel
        /// icon fits.
        /// </summary>
        private static void MeasureFolderMenuItem(Object sender, MeasureItemEventArgs args)
        {
            MenuItem item = sender as MenuItem;
            Param.NotNull(item);

            string text = item.Text;
            Size s = args.Graphics.MeasureString(text, MenuFont.Instance).ToSize();
            args.ItemHeight = Math.Max(s.Height, 20);
            args.ItemWidth = 20 + s.Width;
        }

        /// <summary>
        /// Items with children (folders and their stubs) get the folder icon, and others the URL
        /// icon. Example: with 20-pixel bounds, the 16-pixel icon is drawn 2 pixels below the top.
        /// </summary>
        private static void DrawFolderMenuItem(Object sender, DrawItemEventArgs args)
        {
            MenuItem item = sender as MenuItem;
            Param.NotNull(item);
            Param.NotNull(AvalancheImages.Folder, AvalancheImages.Url);

            bool isSelected = ((args.State & DrawItemState.Selected) == DrawItemState.Selected);
            string text = item.Text;
            Size s = args.Graphics.MeasureString(text, MenuFont.Instance).ToSize();

            Brush bkgrBrush = isSelected ? SystemBrushes.Highlight : SystemBrushes.Menu;
            args.Graphics.FillRectangle(bkgrBrush, args.Bounds);

            Brush textBrush = isSelected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;

            args.Graphics.DrawImageUnscaled(item.MenuItems.Count > 0 ? AvalancheImages.Folder : AvalancheImages.Url, args.Bounds.Left + 2, args.Bounds.Top + (args.Bounds.Height - 16) / 2);
            args.Graphics.DrawString(text, MenuFont.Instance, textBrush, args.Bounds.Left + 20, args.Bounds.Top + (args.Bounds.Height - s.Height) / 2);
            args.DrawFocusRectangle();
        }

        /// <summary>
        /// The caption is the file name without its extension. Example: "News.url" has ".url" at
        /// index 4, giving "News". If ".url" is not found, or is found at index 0, the whole name
        /// is used.
        /// </summary>
        private void LoadFavoritesfromFolder(string pathfolder, ref MenuItem.MenuItemCollection mnuCol)
        {
            DirectoryInfo di = new DirectoryInfo(pathfolder);
            int strlgth;
            MenuItem mnHomePage;
            foreach (FileInfo f in di.GetFiles("*.url"))
            {
                strlgth = f.Name.IndexOf(".url");
                strlgth = (strlgth <= 0) ? f.Name.Length : strlgth;

                mnHomePage = null;
                mnHomePage = new MenuItem();
                mnHomePage.OwnerDraw = true;
                mnHomePage.MeasureItem += MeasureFolderMenuItem;
                mnHomePage.DrawItem += DrawFolderMenuItem;
                mnHomePage.Enabled = true;
                mnHomePage.Text = f.Name.Substring(0, strlgth);
                mnHomePage.Click += new EventHandler(this.favoritemnuItem_click);
                mnuCol.Add(mnHomePage);
            }
        }
        #region ManageFavoritesMenu methods
        /// <summary>
        /// Cleared and rebuilt on every open, so changes on disk appear the next time the menu
        /// opens.
        /// </summary>
        private void IEFavorites_Popup(object sender, EventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            mnu.MenuItems.Clear();
            BuildFavMnu(mnu);
        }
        /// <summary>
        /// Rebuilds the shortcut path from menu captions by walking up the parent items and
        /// skipping the top "F&amp;avorites" item. Example: "News" under submenu "Daily" resolves
        /// to FavoritesFolder\Daily\News.url. It then navigates to the URL value in that file's
        /// InternetShortcut section. Captions must therefore match folder and file names.
        /// </summary>
        private void favoritemnuItem_click(object sender, EventArgs e)
        {
            MenuItem itm = (MenuItem)sender;
            MenuItem pt = itm.Parent as MenuItem;
            string fullpath = FavoritesFolder + "\\";
            string tmpath = "";

            if (!itm.IsParent)
            {
                while (pt != null)
                {
                    if (pt.Text != "F&avorites") tmpath = pt.Text + "\\" + tmpath;
                    pt = pt.Parent as MenuItem;
                }

                tmpath = fullpath + tmpath + itm.Text + ".url";

                ExtendedWebBrowser.IniReader ir = new ExtendedWebBrowser.IniReader(tmpath);

                myToolBarEx.edtURL.Text = ir.ReadValue("InternetShortcut", "URL");
                DoNavigate(ir.ReadValue("InternetShortcut", "URL"));
            }
        }
        /// <summary>
        /// Uses the same parent walk as favoritemnuItem_click to locate this submenu's folder. The
        /// stub or earlier contents are cleared first, so reopening reloads the folder.
        /// </summary>
        public void FavsubMenu_Popup(object sender, EventArgs e)
        {
            MenuItem mnu = (MenuItem)sender;
            mnu.MenuItems.Clear();
            string fullpath = FavoritesFolder + "\\";
            MenuItem pt = mnu.Parent as MenuItem;
            string tmpath = "";
            while (pt != null)
            {
                if (pt.Text != "F&avorites") tmpath = pt.Text + "\\" + tmpath;
                pt = pt.Parent as MenuItem;
            }
            tmpath = fullpath + tmpath + mnu.Text;
            MenuItem.MenuItemCollection mnuCol = mnu.MenuItems;
            LoadFavItems(tmpath, ref mnuCol);
            LoadFavoritesfromFolder(tmpath, ref mnuCol);
        }
        //Click methods
        private void Addtofav_click(object sender, EventArgs e)
        {
            DoFavorites();
        }
        private void Orgfav_click(object sender, EventArgs e)
        {
            DoOrganizeFavorites();
        }
        private void HomePage_click(object sender, EventArgs e)
        {
            DoNavigate(WebBrowserTemplate.HomeURL);
        }

        private void SetHomePage_click(object sender, EventArgs e)
        {
            DoSetHomePage();
        }
        #endregion
        #endregion

        #region printing methods
        /// <summary>
        /// Shows the browser's own print dialog and returns Cancel whatever happens there.
        /// </summary>
        public DialogResult ShowCustomPrintDialog(System.Drawing.Printing.PrintDocument doc)
        {
            DoPrint();
            return DialogResult.Cancel;
        }

        /// <summary>
        /// Opens the browser's print preview and returns Cancel.
        /// </summary>
        public DialogResult ShowCustomPrintOptionsDialog(System.Drawing.Printing.PrintDocument doc)
        {
            DoPrintPreview();
            return DialogResult.Cancel;

        }

        /// <summary>
        /// Reports data only when the print request is not a print-all.
        /// </summary>
        public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
        {
            return !wsPrintFlags.IsPrintAll;
        }

        public void BeginPrint(WSPrintEventArgs e)
        {

        }

        public void CreateSnapshot(WSPrintFlags wsPrintFlags)
        {
        }

        public void DropSnapshot()
        {
        }

        public void EndPrint(WSPrintEventArgs e)
        {
        }

        /// <summary>
        /// Cancels every page that is sent through this path.
        /// </summary>
        public void PrintPage(WSPrintPageEventArgs e)
        {
            e.Cancel = true;

        }
        #endregion printing methods

        /// <summary>
        /// The proxies come from the WebBrowserToolbarEx created in the constructor.
        /// </summary>
        public override IToolbarItemProxy[] GetToolbarItemProxies()
        {
            return myToolBarEx.Proxies;
        }

        /// <summary>
        /// The address box is updated only during a navigation that StartNavigate is tracking.
        /// </summary>
        private void myWebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            docProgress.Value = 0;
            if (myBeforeNavigateStarted)
            {
                myToolBarEx.edtURL.Text = myWebBrowser.Url.ToString();
            }
        }

        /// <summary>
        /// Stops the browser on any navigation error.
        /// </summary>
        private void myWebBrowser_NavigateError(object sender, ExtendedWebBrowser.ExtendedWebBrowser.WebBrowserNavigateErrorEventArgs e)
        {
            myWebBrowser.Stop();
        }

        /// <summary>
        /// Converts progress to a percentage. Example: 250 of 1000 gives 25, and a value outside 0
        /// to 100 is shown as 100. A MaximumProgress of 0 or less returns early, which avoids
        /// division by zero.
        /// </summary>
        private void myWebBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            if (e == null) return;
            if (e.MaximumProgress <= 0) return;

            int progress = (int)((e.CurrentProgress * 100) / e.MaximumProgress);
            docProgress.Value = progress <= 100 && progress >= 0 ? progress : 100;
        }

        /// <summary>
        /// Ends the tracked navigation. With myForceNewPage cleared, a later navigation not started
        /// by a Do* action records the page being left as LastURL, unless that Url is null or
        /// empty. The script error handler is then attached to the new document's window.
        /// </summary>
        private void myWebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            docProgress.Value = 0;
            if (myBeforeNavigateStarted)
            {
                myToolBarEx.edtURL.Text = myWebBrowser.Url.ToString();
                myBeforeNavigateStarted = false;
                myForceNewPage = false;
                if (myWebBrowser.Document != null) myWebBrowser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
            }

        }

        /// <summary>
        /// Attaches Window_Error to the current document's window when one exists.
        /// </summary>
        private void myWebBrowser_DownloadComplete(Object sender, EventArgs e)
        {
            if (myWebBrowser.Document != null) myWebBrowser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
        }

        /// <summary>
        /// Writes script errors to Trace and marks them handled so the browser does not report them
        /// itself.
        /// </summary>
        void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Scripting error at Url: " + e.Url + ", " + e.Description + " at " + e.LineNumber);
            e.Handled = true;
        }

        /// <summary>
        /// Runs only for the first event of a navigation. LastURL becomes the target URL when
        /// myForceNewPage is set or the browser has no current Url; otherwise it is the current
        /// Url.
        /// </summary>
        private void myWebBrowser_StartNavigate(object sender, BrowserExtendedNavigatingEventArgs e)
        {
            if (!myBeforeNavigateStarted)
            {
                docProgress.Value = 0;
                string lastInternalUrl = myWebBrowser.Url == null ? null : myWebBrowser.Url.ToString();
                LastURL = myForceNewPage || lastInternalUrl == null || lastInternalUrl == "" ? e.Url.ToString() : lastInternalUrl;

                myToolBarEx.edtURL.Text = LastURL;

                myBeforeNavigateStarted = true;
            }
        }

        /// <summary>
        /// The request is cancelled while forms are being disposed, while this form or its browser
        /// is hidden, or while an undo-buffer action is running. Otherwise a new browser form is
        /// created through the factory, and its automation object is returned so the requested
        /// window opens in that form.
        /// </summary>
        private void myWebBrowser_StartNewWindow(object sender, BrowserExtendedNavigatingEventArgs e)
        {
            if (WebBrowserTemplate.IsWebFormDisposing
                || !this.Visible
                || !myWebBrowser.Visible
                || DalleZo.Utility.Undo.UndoBuffer.Get.ActionExecutionInProgress)
            {
                e.Cancel = true;
                if (DalleZo.Utility.Undo.UndoBuffer.Get.ActionExecutionInProgress) return;
            }
            else
            {
                OnNewBrowserInstance action = new OnNewBrowserInstance();
                AvalancheFormFactory.Instance.Create(new WebBrowserTemplate().Moniker, action, "Open Web Browser");
                action.AdjustControl();
                e.AutomationObject = action.AutomationObject;
            }
        }

        /// <summary>
        /// Any exception from reading StatusText is swallowed, and the panel keeps its previous
        /// text.
        /// </summary>
        private void myWebBrowser_StatusTextChanged(object sender, EventArgs e)
        {
            try
            {
                statusPanelInfo.Text = myWebBrowser.StatusText; 
            }
            catch (Exception) { }
        }
    }
    #endregion
}
