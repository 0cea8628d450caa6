/*
 * Hosts an embedded web browser in an MDI child form that shows a market-news page picked by a
 * news type, with back, forward, stop, refresh and find driven from a separate toolbar object.
 * Navigation state is tracked across the browser's start-navigate, progress and document-completed
 * events so that LastURL holds the page to restore. The browser control is detached from its panel
 * while the form is hidden and reattached, with a first navigation to LastURL, when it is shown
 * again. Requests for new windows are sent to a WebBrowserForm on the same page that shares this
 * form's link guid, or to a newly created one. Only the news type and link guid are serialized,
 * and the URL and caption are rebuilt from the type when the form is loaded.
 */
using System;
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.Printing;
using AvalancheResources;
using DalleZo.Avalanche.WebBrowserPlugin;

using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;

namespace Avalanche.Application.News
{
    /// <summary>
    /// Only the news type and link guid go into the serialized state; printing is handed to the
    /// browser's own print and preview dialogs instead of the host's page-by-page printing.
    /// </summary>
    [Serializable()]
    public class FRNewsForm : AvalancheFormBase, ISerializable
            , DalleZo.Avalanche.Printing.IPrintable
            , DalleZo.Avalanche.Printing.ICustomPrinting, LorleZo.IToolbarSource
            , DalleZo.Avalanche.INonExportableAsImage
    {
        private System.ComponentModel.Container components = null;
        private StatusBar statusLine;
        private StatusBarPanel statusPanelInfo;
        private ExtendedWebBrowser.ExtendedWebBrowser myWebBrowser;
        private System.Windows.Forms.Panel myBrowserPanel;
        private ProgressBar docProgress;
        /// <summary>
        /// Page to load on first display; it is set from the news type and then updated as
        /// navigations start.
        /// </summary>
        public string LastURL;
        [NonSerialized()]
        private DalleZo.Avalanche.KitSupport.Kit myKit;
        private EFRNewsType myNewsType;
        /// <summary>
        /// Makes sure the first navigation to LastURL runs once, on the first time the form is
        /// shown.
        /// </summary>
        private bool myFirstTime = true;
        /// <summary>
        /// When true, the first-display navigation is skipped.
        /// </summary>
        public bool IsNewCreated;

        /// <summary>
        /// Identifies this form so that new-window requests go to the one browser window created
        /// for it; it is kept through serialization.
        /// </summary>
        private string myLinkGuid = "";

        /// <summary>
        /// True while a navigation was asked for through the Do* methods; it makes StartNavigate
        /// store the target URL instead of the page already shown.
        /// </summary>
        private bool myForceNewPage = true;
        /// <summary>
        /// Marks that a navigation sequence has begun, so that only its first start event updates
        /// LastURL, and a later DocumentCompleted ends the sequence.
        /// </summary>
        private bool myBeforeNavigateStarted;

        private FRNewsToolbarEx myToolBarEx;

        /// <summary>
        /// The toolbar is built before CommonInit, because CommonInit disables its back and forward
        /// buttons, and InitializeComponent must run first so the browser exists.
        /// </summary>
        public FRNewsForm(Kit kit, FormTemplate template)
        {
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Caption = "C&E News";
            this.myKit = kit;
            this.myTemplate = template;
            this.myToolBarEx = new FRNewsToolbarEx(this);
            InitializeComponent();
            CommonInit();
            myLinkGuid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Chains to the base constructor and then replaces the default caption and LastURL with
        /// those for the given news type.
        /// </summary>
        public FRNewsForm(Kit kit, FormTemplate template, EFRNewsType newsType)
            : this(kit, template)
        {
            myNewsType = newsType;
            this.Caption = GetCaptionForNewsType(myNewsType);
            this.LastURL = GetUrlForNewsType(newsType);
        }

        protected FRNewsForm(SerializationInfo info, StreamingContext context)
        {
            // Rebuilds the form from the news type alone; the URL and caption are derived from it,
            // not stored.
            myNewsType = (EFRNewsType)info.GetInt32("NewsType");
            try
            {
                myLinkGuid = info.GetString("LinkGuid");
            }
            catch (Exception e)
            {
                // GetString throws when the stream has no LinkGuid entry, so a fresh guid is made
                // and the form then pairs with a new browser window.
                myLinkGuid = System.Guid.NewGuid().ToString();
            }
            this.LastURL = GetUrlForNewsType(myNewsType);
            this.myToolBarEx = new FRNewsToolbarEx(this);
            InitializeComponent();
            this.Caption = GetCaptionForNewsType(myNewsType);
            CommonInit();
        }

        /// <summary>
        /// Returns about:blank when the news enablement is off or the type has no case; otherwise
        /// it returns a fixed page for each of the three types.
        /// </summary>
        private string GetUrlForNewsType(EFRNewsType newsType)
        {
            if (!DalleZo.Avalanche.EnablementsHandler.Instance.AllowFRNews) return "about:blank";
            switch (newsType)
            {
                case EFRNewsType.EFRNTEnergy:
                    return "http://apps.firstrain.com/miroza/001/dynamic/enterprise.do?entrprsid=ENTERPRISE_ID&entityid=114799&view=landingview";
                case EFRNewsType.EFRNTAgricultural:
                    return "http://apps.firstrain.com/miroza/001/dynamic/enterprise.do?entrprsid=ENTERPRISE_ID&entityid=114797&view=landingview";
                case EFRNewsType.EFRNTMetals:
                    return "http://apps.firstrain.com/miroza/001/dynamic/enterprise.do?entrprsid=ENTERPRISE_ID&entityid=114801&view=landingview";

            }
            return "about:blank";
        }

        /// <summary>
        /// Any type other than the three listed keeps the default caption.
        /// </summary>
        private string GetCaptionForNewsType(EFRNewsType newsType)
        {
            switch (newsType)
            {
                case EFRNewsType.EFRNTEnergy:
                    return "Energy Market Insight";
                case EFRNewsType.EFRNTAgricultural:
                    return "Agriculture Market Insight";
                case EFRNewsType.EFRNTMetals:
                    return "Metals Market Instight";
            }
            return "C&E News";
        }

        /// <summary>
        /// Back and forward start disabled because the browser has no history yet;
        /// CanGoBackOrForwardChanged enables them later.
        /// </summary>
        private void CommonInit()
        {
            this.myWebBrowser.IsWebBrowserContextMenuEnabled = false;
            this.myToolBarEx.btnGoBack.Enabled = false;
            this.myToolBarEx.btnGoForward.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                System.GC.SuppressFinalize(this);

            // The static flag is raised for the whole base dispose so that
            // myWebBrowser_StartNewWindow cancels any new-window request made while the form is
            // being torn down, and it is lowered again afterwards.
            FRNewsTemplate.IsWebFormDisposing = true;

            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);

            FRNewsTemplate.IsWebFormDisposing = false;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            statusLine = new StatusBar();
            statusPanelInfo = new StatusBarPanel();
            docProgress = new ProgressBar();
            myWebBrowser = new ExtendedWebBrowser.ExtendedWebBrowser();
            myBrowserPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)statusPanelInfo).BeginInit();
            myBrowserPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusLine
            // 
            statusLine.Location = new System.Drawing.Point(0, 295);
            statusLine.Name = "statusLine";
            statusLine.Panels.AddRange(new StatusBarPanel[] {
            statusPanelInfo});
            statusLine.ShowPanels = true;
            statusLine.Size = new System.Drawing.Size(376, 22);
            statusLine.SizingGrip = false;
            statusLine.TabIndex = 1;
            statusLine.Text = "statusBar1";
            statusLine.Resize += new EventHandler(statusLine_Resize);
            // 
            // statusPanelInfo
            // 
            statusPanelInfo.Name = "statusPanelInfo";
            statusPanelInfo.Text = "StatusPanelInfo";
            statusPanelInfo.Width = 280;
            // 
            // docProgress
            // 
            docProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            docProgress.Location = new System.Drawing.Point(281, 297);
            docProgress.Name = "docProgress";
            docProgress.Size = new System.Drawing.Size(79, 20);
            docProgress.Step = 1;
            docProgress.TabIndex = 2;
            // 
            // myWebBrowser
            // 
            myWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            myWebBrowser.Location = new System.Drawing.Point(0, 0);
            myWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            myWebBrowser.Name = "myWebBrowser";
            myWebBrowser.Size = new System.Drawing.Size(573, 362);
            myWebBrowser.TabIndex = 3;
            myWebBrowser.CanGoForwardChanged += new System.EventHandler(myWebBrowser_CanGoBackOrForwardChanged);
            myWebBrowser.CanGoBackChanged += new System.EventHandler(myWebBrowser_CanGoBackOrForwardChanged);
            myWebBrowser.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(this.myWebBrowser_ProgressChanged);
            myWebBrowser.StartNewWindow += new System.EventHandler<ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs>(this.myWebBrowser_StartNewWindow);
            myWebBrowser.StartNavigate += new System.EventHandler<ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs>(this.myWebBrowser_StartNavigate);
            myWebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.myWebBrowser_DocumentCompleted);
            myWebBrowser.StatusTextChanged += new System.EventHandler(this.myWebBrowser_StatusTextChanged);
            myWebBrowser.DocumentTitleChanged += new System.EventHandler(this.myWebBrowser_DocumentTitleChanged);
            myWebBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.myWebBrowser_Navigated);
            // 
            // myBrowserPanel
            // 
            this.myBrowserPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myBrowserPanel.Location = new System.Drawing.Point(0, 0);
            this.myBrowserPanel.Name = "myBrowserPanel";
            this.myBrowserPanel.Size = new System.Drawing.Size(573, 362);
            this.myBrowserPanel.TabIndex = 4;
            // 
            // FRNewsForm
            // 
            this.Caption = "C&E News";
            this.ClientSize = new System.Drawing.Size(573, 384);
            this.Controls.Add(this.myBrowserPanel);
            this.Controls.Add(docProgress);
            this.Controls.Add(statusLine);
            this.Name = "FRNewsForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "C&E News";
            ((System.ComponentModel.ISupportInitialize)statusPanelInfo).EndInit();
            this.myBrowserPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        public override void DoDefaultInit()
        {
        }

        /// <summary>
        /// Each user-driven navigation resets the sequence flag and forces the requested target to
        /// become LastURL on the next start event.
        /// </summary>
        public void DoNavigate(string url)
        {
            myBeforeNavigateStarted = false;
            myForceNewPage = true;
            myWebBrowser.Navigate(url);
        }

        public void DoStop()
        {
            myBeforeNavigateStarted = false;
            myForceNewPage = true;
            myWebBrowser.Stop();
        }

        /// <summary>
        /// Unlike the other commands this one leaves the navigation flags alone, so a refresh keeps
        /// the LastURL already recorded.
        /// </summary>
        public void DoRefresh()
        {
            myWebBrowser.Refresh();
        }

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

        public void DoPrint()
        {
            myWebBrowser.Print();
        }
        public void DoPrintPreview()
        {
            myWebBrowser.ShowPrintPreviewDialog();
        }

        /// <summary>
        /// Writes the same two keys that the deserializing constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("NewsType", (int)myNewsType);
            info.AddValue("LinkGuid", myLinkGuid);
        }

        private void UpdateToolbarEnablements()
        {
        }

        private bool AnythingToChange()
        {
            bool anythingToChange = true;

            return anythingToChange;
        }

        /// <summary>
        /// Covers the case where the form becomes visible without SetVisibleCore having attached
        /// the browser.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs args)
        {
            base.OnVisibleChanged(args);

            if (Visible && IsHandleCreated && MdiParent != null)
            {
                MakeBrowserVisible();
            }
        }

        /// <summary>
        /// The browser counts as attached while it is a child of the panel.
        /// </summary>
        private bool IsBrowserAttached
        {
            get { return myBrowserPanel.Contains(myWebBrowser); }
        }

        private void AttachBrowser()
        {
            if (!myBrowserPanel.Contains(myWebBrowser))
                myBrowserPanel.Controls.Add(myWebBrowser);
        }

        private void DetachBrowser()
        {
            if (myBrowserPanel.Contains(myWebBrowser))
                myBrowserPanel.Controls.Remove(myWebBrowser);
        }

        /// <summary>
        /// Attaches the browser if needed, then on the first showing navigates to LastURL, or to
        /// about:blank when it is null or empty, unless IsNewCreated is set.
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
                    DoNavigate("about:blank");
                }
            }
        }

        /// <summary>
        /// The browser leaves the panel when a visible form is hidden and returns when it is shown
        /// again, but only once a handle exists and the form has an MDI parent.
        /// </summary>
        protected override void SetVisibleCore(bool becomeVisible)
        {
            if (this.Visible)
            {
                if (!becomeVisible)
                {
                    if (IsBrowserAttached)
                        DetachBrowser();
                }
                else
                {
                    if (IsHandleCreated && MdiParent != null)
                    {
                        MakeBrowserVisible();
                    }
                }
            }
            base.SetVisibleCore(becomeVisible);
        }

        private void setStatusPanelWidth()
        {
            // The info panel takes the width left beside the progress bar, with a 17-pixel margin
            // and never less than its MinWidth; for example a 376-pixel bar and a 79-pixel
            // progress bar give 376 - 79 - 17 = 280.
            int statusPanelWidth = Math.Max(this.statusLine.Width - this.docProgress.Width - 17, this.statusPanelInfo.MinWidth);
            this.statusPanelInfo.Width = statusPanelWidth;
        }

        /// <summary>
        /// Resizing is skipped while this form or its MDI parent is minimized.
        /// </summary>
        private void statusLine_Resize(object sender, System.EventArgs e)
        {
            if (this.MdiParent != null)
            {
                if (this.MdiParent.WindowState != FormWindowState.Minimized && this.WindowState != FormWindowState.Minimized)
                    setStatusPanelWidth();
            }
            else if (this.WindowState != FormWindowState.Minimized)
                setStatusPanelWidth();
        }

        private void myWebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            DoAdjustControl();
        }

        /// <summary>
        /// This is the object handed to a new-window request so that the new page opens in this
        /// browser.
        /// </summary>
        public object GetAutomationObject()
        {
            return myWebBrowser.Application;
        }

        /// <summary>
        /// Recomputes the form bounds, relays out the browser and repaints; it runs on title
        /// changes and after a linked browser window is created.
        /// </summary>
        public void DoAdjustControl()
        {
            this.UpdateBounds();
            myWebBrowser.PerformLayout();
            Refresh();
        }

        private void DoCreateNewInstance()
        {
        }

        /// <summary>
        /// Both history events share this handler, so each one re-reads both flags.
        /// </summary>
        private void myWebBrowser_CanGoBackOrForwardChanged(object sender, EventArgs e)
        {
            myToolBarEx.btnGoBack.Enabled = myWebBrowser.CanGoBack;
            myToolBarEx.btnGoForward.Enabled = myWebBrowser.CanGoForward;
        }

        #region IMenuSource Members

        public override MenuItem[] TopLevelMenuItems
        {
            get
            {
                // The form adds no top-level menu items.
                return new MenuItem[0];
            }
        }
        /// <summary>
        /// Rows are at least 20 pixels high, and the width leaves 20 pixels at the left for the
        /// icon before the text.
        /// </summary>
        private static void MeasureFolderMenuItem(object sender, MeasureItemEventArgs args)
        {
            MenuItem menu = sender as MenuItem;
            Param.NotNull(menu);

            string text = menu.Text;

            Size textSize = args.Graphics.MeasureString(text, MenuFont.Instance).ToSize();
            args.ItemHeight = Math.Max(textSize.Height, 20);
            args.ItemWidth = 20 + textSize.Width;
        }

        private static void DrawFolderMenuItem(object sender, DrawItemEventArgs args)
        {
            MenuItem menu = sender as MenuItem;
            Param.NotNull(menu);
            Param.NotNull(AvalancheResources.AvalancheImages.Folder, AvalancheResources.AvalancheImages.Url);

            bool selected = (args.State & DrawItemState.Selected) == DrawItemState.Selected;
            string text = menu.Text;

            Size textSize = args.Graphics.MeasureString(text, MenuFont.Instance).ToSize();
            Brush bgBrush = selected ? SystemBrushes.Highlight : SystemBrushes.Menu;
            args.Graphics.FillRectangle(bgBrush, args.Bounds);

            Brush fontBrush = selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;
            // Items with submenus get the folder image and the others get the URL image, drawn 2
            // pixels from the left and centred for a 16-pixel icon; a 22-pixel row puts it at Top
            // + 3.
            args.Graphics.DrawImageUnscaled(menu.MenuItems.Count > 0 ? AvalancheResources.AvalancheImages.Folder : AvalancheResources.AvalancheImages.Url, args.Bounds.Left + 2, args.Bounds.Top + (args.Bounds.Height - 16) / 2);
            args.Graphics.DrawString(text, MenuFont.Instance, fontBrush, args.Bounds.Left + 20, args.Bounds.Top + (args.Bounds.Height - textSize.Height) / 2);
            args.DrawFocusRectangle();
        }

        #endregion

        #region ExpandableForm Members

        private void HomePage_click(object sender, EventArgs e)
        {
            DoNavigate("about:blank");
        }
        #endregion

        #region ICustomPrinting Members

        /// <summary>
        /// Hands printing to the browser's own print dialog and reports Cancel to the caller.
        /// </summary>
        public DialogResult ShowCustomPrintDialog(PrintDocument doc)
        {
            DoPrint();
            return DialogResult.Cancel;
        }

        public DialogResult ShowCustomPrintOptionsDialog(PrintDocument doc)
        {
            DoPrintPreview();
            return DialogResult.Cancel;
        }

        #endregion // ICustomPrinting

        #region IPrintable Members

        public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
        {
            // The form reports print data only when not printing everything, and PrintPage cancels
            // at once.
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

        public void PrintPage(WSPrintPageEventArgs e)
        {
            e.Cancel = true;
        }
        #endregion IPrintable Members

        public override LorleZo.IToolbarItemProxy[] GetToolbarItemProxies()
        {
            return myToolBarEx.Proxies;
        }

        private void myWebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            this.docProgress.Value = 0;
        }

        private void myWebBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            // A zero MaximumProgress is skipped so there is no division by zero; for example 50 of
            // 200 gives 25, and any result outside 0 to 100 is shown as 100.
            if (e != null && e.MaximumProgress > 0)
            {
                int value = (int)((e.CurrentProgress * 100) / e.MaximumProgress);
                docProgress.Value = value >= 0 && value <= 100 ? value : 100;
            }
        }

        /// <summary>
        /// Ends the navigation sequence and clears the forced-new-page flag, so that navigations
        /// the page starts by itself keep the page already shown as LastURL; the script error
        /// handler is hooked on the finished document.
        /// </summary>
        private void myWebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.docProgress.Value = 0;
            if (myBeforeNavigateStarted)
            {
                myBeforeNavigateStarted = false;
                myForceNewPage = false;

                if (myWebBrowser.Document != null)
                    myWebBrowser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
            }
        }

        private void myWebBrowser_DownloadComplete(object sender, EventArgs e)
        {
            if (myWebBrowser.Document != null)
                myWebBrowser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
        }

        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            Trace.WriteLine("Scripting error at Url: " + e.Url + ", " + e.Description
                + " at " + e.LineNumber);
            // Setting Handled stops the browser's own script error handling, so the error is only
            // written to the trace.
            e.Handled = true;
        }

        private void myWebBrowser_StartNavigate(object sender, ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs e)
        {
            // Only the first start event of a sequence records LastURL; it takes the target URL
            // when a new page is forced or nothing is loaded yet, and otherwise keeps the current
            // URL.
            if (!myBeforeNavigateStarted)
            {
                this.docProgress.Value = 0;

                string currentUrl = myWebBrowser.Url == null ? null : myWebBrowser.Url.ToString();
                LastURL = myForceNewPage || currentUrl == null || currentUrl == "" ? e.Url.ToString() : currentUrl;
                myBeforeNavigateStarted = true;
            }
        }

        private void myWebBrowser_StartNewWindow(object sender, ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs e)
        {
            // New windows are refused while any FRNews form is disposing, while this form or its
            // browser is hidden, or while an undo action is running.
            if (FRNewsTemplate.IsWebFormDisposing
                || !Visible || !myWebBrowser.Visible
                || UndoBuffer.Get.ActionExecutionInProgress)
            {
                e.Cancel = true;
                return;
            }

            AvalancheForm[] formSet = GetOpenWindowsOfTypeOnTheCurrentPage(this
                , typeof(WebBrowserForm));

            // Try to see if there's an existing WebBrowserForm within the form-set that is with LinkGuid
            WebBrowserForm existingWebBrowserForm = null;
            // Reuses the first WebBrowserForm on the page whose LinkGuid matches this form's guid.
            foreach (AvalancheForm avf in formSet)
            {
                WebBrowserForm bf = (WebBrowserForm)avf;
                if (bf.LinkGuid == myLinkGuid)
                {
                    existingWebBrowserForm = bf;
                    break;
                }
            }

            if (existingWebBrowserForm != null)
            {
                if (existingWebBrowserForm.WindowState == FormWindowState.Minimized)
                {
                    existingWebBrowserForm.WindowState = FormWindowState.Normal;
                }
                existingWebBrowserForm.Focus();

                // Passing the existing form's automation object makes the requested window open in
                // that form.
                e.AutomationObject = existingWebBrowserForm.GetAutomationObject();
            }
            else
            {
                // The factory runs the action on the new form, which stamps it with this form's
                // guid so later requests reuse it.
                OnNewBrowserInstance onNewBrowserInstance = new OnNewBrowserInstance(myLinkGuid);
                AvalancheFormFactory.Instance.Create(new WebBrowserTemplate().Moniker, onNewBrowserInstance, "Open Web Browser");
                onNewBrowserInstance.AdjustControl();
                e.AutomationObject = onNewBrowserInstance.AutomationObject;
            }
        }

        /// <summary>
        /// Form action that tags a new WebBrowserForm with a link guid and keeps it so its
        /// automation object and layout can be reached after creation.
        /// </summary>
        [Serializable]
        private class OnNewBrowserInstance : AvalancheFormFactory.FormAction
        {
            private WebBrowserForm myForm;
            private string myLinkGuid;
            public OnNewBrowserInstance(string linkGuid)
            {
                myLinkGuid = linkGuid;
            }
            /// <summary>
            /// A form of any other type is ignored; a WebBrowserForm is linked, focused and marked
            /// as newly created.
            /// </summary>
            public void Do(AvalancheForm form)
            {
                myForm = form as WebBrowserForm;
                if (myForm != null)
                {
                    myForm.LinkGuid = myLinkGuid;
                    myForm.Focus();

                    myForm.IsNewCreated = true;
                }
            }
            /// <summary>
            /// Both this and AdjustControl read the form captured by Do.
            /// </summary>
            public object AutomationObject
            {
                get { return myForm.GetAutomationObject(); }
            }
            public void AdjustControl()
            {
                myForm.DoAdjustControl();
            }
        }

        /// <summary>
        /// Searches the form set of the parent environment of the form's own environment, and
        /// matches on the exact type, so subclasses are left out; a null form or no such
        /// environment gives an empty array.
        /// </summary>
        private AvalancheForm[] GetOpenWindowsOfTypeOnTheCurrentPage(AvalancheForm parentForm, Type windowType)
        {
            List<AvalancheForm> openUrlSet = new List<AvalancheForm>();

            if (parentForm == null)
                return openUrlSet.ToArray();

            AvalancheEnvironmentForms environment
                = parentForm.AvalancheEnvironment as AvalancheEnvironmentForms;
            if (environment != null)
                environment = environment.ParentEnvironment;
            if (environment != null)
            {
                AvalancheForm[] formSet = environment.FormSet;
                foreach (AvalancheForm form in formSet)
                {
                    if (form.GetType() == windowType)
                        openUrlSet.Add(form);
                }
            }
            return openUrlSet.ToArray();
        }

        private void myWebBrowser_StatusTextChanged(object sender, EventArgs e)
        {
            // Any exception while copying the status text is ignored.
            try
            {
                this.statusPanelInfo.Text = this.myWebBrowser.StatusText;
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Builds the five toolbar button proxies for an FRNewsForm and forwards each click to the
    /// matching Do* method on the owner.
    /// </summary>
    public class FRNewsToolbarEx
    {
        /// <summary>
        /// Back and forward are public so the form can enable them from the browser's history
        /// state.
        /// </summary>
        public LorleZo.ToolbarButtonProxy btnGoBack;
        public LorleZo.ToolbarButtonProxy btnGoForward;
        private LorleZo.ToolbarButtonProxy btnStop;
        private LorleZo.ToolbarButtonProxy btnRefresh;
        private LorleZo.ToolbarButtonProxy btnFind;
        private LorleZo.IToolbarItemProxy[] myProxies;

        private FRNewsForm myOwner;

        /// <summary>
        /// Win32 shell call that turns on autocomplete for an edit control handle, with options
        /// from SHAutoCompleteMode.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "SHAutoComplete", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern int SHAutoComplete(IntPtr hWndEdit, [MarshalAs(UnmanagedType.U4)] SHAutoCompleteMode dwFlags);

        public FRNewsToolbarEx(FRNewsForm owner)
        {
            myOwner = owner;
            btnGoBack = new LorleZo.ToolbarButtonProxy("GoBackButton");
            btnGoForward = new LorleZo.ToolbarButtonProxy("GoForwardButton");
            btnStop = new LorleZo.ToolbarButtonProxy("FRNewsStopButton");
            btnRefresh = new LorleZo.ToolbarButtonProxy("FRNewsRefreshButton");
            btnFind = new LorleZo.ToolbarButtonProxy("FRNewsSearchButton");
            // Proxies returns the buttons in this order.
            myProxies = new LorleZo.IToolbarItemProxy[]
            {
                btnGoBack, btnGoForward, btnStop, btnRefresh, btnFind
            };
            btnGoBack.Click += new System.EventHandler(OnBack);
            btnGoForward.Click += new System.EventHandler(OnForward);
            btnStop.Click += new System.EventHandler(OnStop);
            btnRefresh.Click += new System.EventHandler(OnRefresh);
            btnFind.Click += new System.EventHandler(OnSearch);
        }

        #region Toolbar handlers

        internal LorleZo.IToolbarItemProxy[] Proxies
        {
            get { return myProxies; }
        }

        private void OnBack(object sender, EventArgs e)
        {
            myOwner.DoBack();
        }
        private void OnForward(object sender, EventArgs e)
        {
            myOwner.DoForward();
        }
        private void OnStop(object sender, EventArgs e)
        {
            myOwner.DoStop();
        }
        private void OnRefresh(object sender, EventArgs e)
        {
            myOwner.DoRefresh();
        }
        private void OnSearch(object sender, EventArgs e)
        {
            myOwner.DoFind();
        }

        #endregion

        /// <summary>
        /// Flag values for SHAutoComplete that can be combined; SHACF_URLALL is history plus
        /// recently used URLs, 0x2 | 0x4 = 0x6.
        /// </summary>
        [Flags]
        internal enum SHAutoCompleteMode : uint
        {
            SHACF_DEFAULT = 0x0,
            SHACF_FILESYSTEM = 0x1,
            SHACF_URLHISTORY = 0x2,
            SHACF_URLMRU = 0x4,
            SHACF_USETAB = 0x8,
            SHACF_FILESYS_ONLY = 0x10,
            SHACF_AUTOSUGGEST_FORCE_ON = 0x10000000,
            SHACF_AUTOSUGGEST_FORCE_OFF = 0x20000000,
            SHACF_AUTOAPPEND_FORCE_ON = 0x40000000,
            SHACF_AUTOAPPEND_FORCE_OFF = 0x80000000,
            SHACF_URLALL = SHACF_URLHISTORY | SHACF_URLMRU,
        }
    }
}
