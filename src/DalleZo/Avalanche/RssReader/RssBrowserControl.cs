/*
 * Hosts a web browser ActiveX control that shows either an external URL or an HTML page generated
 * by the theme from one feed item and written to a numbered temp file. ExternalUrl, DisplayData,
 * Theme and AttachBrowser lead to Reload, which picks the source, deletes the previous temp file
 * and navigates if the browser is attached. Once the generated page has loaded, navigation to any
 * other URL is cancelled and raised as LinkRequested, and the control becomes the document's UI
 * handler to supply its context menu and block some keys. Print, copy and select-all are forwarded
 * to the browser.
 */
using UtilityLibrary.Old;
using DalleZo.Utility;
using DalleZo.Unmanaged.Utility;
using Microsoft.Win32;

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;
using System.Reflection;

using SHDocVw;

namespace DalleZo.Avalanche.RssReader
{
    /// <summary>
    /// Summary description for RssBrowserControl.
    /// </summary>
    public class RssBrowserControl : System.Windows.Forms.UserControl, IDocHostUIHandler
    {
        #region Private Fields

        #region Win32 Constants
        /// <summary>
        /// HRESULT codes: S_OK tells the browser the host handled a call, and S_FALSE lets the
        /// browser apply its default behaviour.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        #endregion

        #region Fields
        private AxSHDocVw.AxWebBrowser ieCtrl;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Path or URL that Reload last chose; for a generated page it is also the temp file to
        /// delete, and the navigation handlers compare URLs against it case-insensitively.
        /// </summary>
        private string mySourceFile;
        private string myExternalUrl;

        /// <summary>
        /// Item data kept by DisplayData so that every later Reload, for example after a theme
        /// change, can regenerate the page.
        /// </summary>
        private string myEncoding = null;
        private string myTitle = null;
        private string myDate = null;
        private string myDescription = null;
        private string myPageLink = null;
        private string myImageLink = null;

        /// <summary>
        /// Cleared by Reload and set by OnNavigateComplete2 once the current source finishes
        /// loading; until then OnBeforeNavigate2 lets every navigation through.
        /// </summary>
        private bool myIsDocumentLoaded;

        private RssItemPreviewTheme myTheme;
        public event LinkRequestedDelegate LinkRequested;
        /// <summary>
        /// Static, so every instance draws temp file names from one ascending sequence.
        /// </summary>
        private static int ourSourceFileCounter;

        /// <summary>
        /// Passed to the browser as the host UI flags in GetHostInfo.
        /// </summary>
        private DOCHOSTUIFLAG _flags;
        /// <summary>
        /// Checked by OnTranslateAccelerator on each key press; setting one to false lets that key
        /// reach the browser.
        /// </summary>
        public bool DisableBackSpace = true;
        public bool DisableCtrlF = true;
        public bool DisableCtrlN = true;
        public bool DisableCtrlO = true;
        public bool DisableCtrlP = true;
        /// <summary>
        /// Makes the first MakeBrowserVisible call reload even if the browser was already attached.
        /// </summary>
        private bool myFirstTime = true;
        #endregion

        #endregion

        #region Private Guid - CGID_MSHTML

        /// <summary>
        /// Command group passed with every ExecOleCMdMSHT call.
        /// </summary>
        Guid CGID_MSHTML = new Guid("{DE4BA900-59CA-11CF-9592-444553540000}");
 
        #endregion

        #region Public Constructor
        public RssBrowserControl()
		{
            //
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            myTheme = new RssItemPreviewTheme();
            // InitEvents subscribes to ieCtrl, so it must run after InitializeComponent has
            // created the control.
            InitEvents();
        }


        #endregion

        #region Protected Methods, Properties & Delegates

        #region Dispose [method]

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                GC.SuppressFinalize(this);
            // The temp page is deleted and the browser events are unhooked only on explicit
            // disposal.
            if (disposing)
            {
                if (mySourceFile != null)
                {
                    dropTempFile(mySourceFile);
                    mySourceFile = null;
                }
                    
                DeinitEvents();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            
            // Exceptions from the base disposal are swallowed.
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region CreateHandle [method]
        /// <summary>
        /// Any exception while creating the window handle is swallowed, leaving the control without
        /// one.
        /// </summary>
        protected override void CreateHandle()
        {
            try
            {
                base.CreateHandle();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ExternalUrl [property]
        public string ExternalUrl
        {
            get { return myExternalUrl; }
            // Setting the same value returns without reloading; any other value, including null or
            // empty, reloads, and an empty value makes Reload generate the item page instead.
            set
            {
                if (myExternalUrl == value)
                    return;
                myExternalUrl = value;
                Reload();
            }
        }
        #endregion

        #region Navigate [method]
        /// <summary>
        /// This method related to <code>Web Browser Control</code> management.
        /// It is just alias of ExternalUrl [property].
        /// <seealso cref="ExternalUrl" />
        /// </summary>
        /// <param name="externalUrl"></param>
        public void Navigate(string externalUrl)
        {
            ExternalUrl = externalUrl;
        }
        #endregion

        #region DisplayData [method]
        /// <summary>
        /// This method displays an item page generated from the given data
        /// and clears the external url.
        /// <seealso cref="ExternalUrl" />
        /// </summary>
        public void DisplayData(String encoding, String title, String description, String pageLink, String date, String imageLink)
        {
            this.myEncoding = encoding;
            this.myTitle = title;
            this.myDescription = description;
            this.myPageLink = pageLink;
            this.myDate = date;
            this.myImageLink = imageLink;
            // Clearing the URL makes IsExternalUrl false, so Reload generates the item page
            // instead of returning to an earlier external address; the field is set directly, so
            // only the single Reload below runs.
            this.myExternalUrl = null;
            Reload();
        }
        #endregion

        #region IsExternalUrl [property]
        /// <summary>
        /// This method related to <code>Web Browser Control</code> management.
        /// </summary>
        private bool IsExternalUrl
        {
            get { return myExternalUrl != null && myExternalUrl.Length > 0; }
        }
        #endregion

        #region Reload [method]
        /// <summary>
        /// An external URL is used as it is; otherwise the theme's HTML goes to a new temp file.
        /// The new file is written before the old one is deleted, and the old one is deleted only
        /// if it sits in the temp folder, so an external URL held in mySourceFile is left alone.
        /// </summary>
        public void Reload()
        {
            if (IsExternalUrl)
            {
                dropTempFile(mySourceFile);
                mySourceFile = myExternalUrl;
            }
            else
            {
                string url = GenerateHtmlFile();
                dropTempFile(mySourceFile);
                mySourceFile = url;
            }
            // Reset so that OnBeforeNavigate2 does not cancel the navigation started below.
            myIsDocumentLoaded = false;
            try
            {
                // When detached, only the source is updated; AttachBrowser reloads and navigates
                // later.
                if (!IsBrowserAttached)
                    return;
                object headers = null;
                object postData = null;
                object frame = null;
                object flags = null;
                // Unused optional arguments are passed as null, and navigation errors are
                // swallowed.
                ieCtrl.Navigate(mySourceFile, ref flags, ref frame, ref postData, ref headers);
            }
            catch
            {
            }
        }

        private string GenerateHtmlFile()
        {
            var html = myTheme.GetHtml(myEncoding, myTitle, myDescription, myPageLink, myImageLink, myDate);
            return createTempFile(html);
        }

        #endregion

        #region LinkRequested [event delegate]
        public delegate void LinkRequestedDelegate(RssBrowserControl source, string url);

        /// <summary>
        /// Raised from OnBeforeNavigate2 with the URL whose navigation was cancelled.
        /// </summary>
        protected virtual void OnLinkRequested(string linkString)
        {
            if (LinkRequested != null)
                LinkRequested(this, linkString);
        }
        #endregion

        #region Test [method]
        public void Test()
        {
            var sheets = Document2.styleSheets;
            foreach(mshtml.HTMLStyleSheet s in sheets)
            {
                var rules = s.rules;
                for(int i=0; i<rules.length; i++)
                {
                    mshtml.HTMLStyleSheetRule r = rules.item(i);
                    string sr = r.selectorText;
                }      
            }
        }
        #endregion

        #region BodyHtml [property]
        /// <summary>
        /// Gets or sets the element of body in web browser
        /// </summary>
        public string BodyHtml
        {
            // Reads the live document each time; with no document loaded Document2 is null and the
            // access throws.
            get { return Document2.body.innerHTML; }
            set { setBodyHtml(value); }
        }
        #endregion

        #region CurrentText [property]
        public string CurrentText
        {
            get
            {
                return Document2.body.innerText;
            }
        }
        #endregion

        #region CopySelectionToClipboard [method]
        public void CopySelectionToClipboard()
        {
            object o1 = null;
            object o2 = null;
            ieCtrl.ExecWB(OLECMDID.OLECMDID_COPY, OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref o1, ref o2);
        }
        #endregion

        #region SelectAll [method]
        public void SelectAll()
        {
            object o1 = null;
            object o2 = null;
            ieCtrl.ExecWB(OLECMDID.OLECMDID_SELECTALL, OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref o1, ref o2);
        }
        #endregion

        #region HasSelectedText [property]
        public bool HasSelectedText
        {
            get
            {
                // The ENABLED bit of the copy command's status is taken to mean that there is a
                // selection to copy.
                int iStatus = (int)(ieCtrl.QueryStatusWB(OLECMDID.OLECMDID_COPY));
                return ((iStatus & (int)OLECMDF.OLECMDF_ENABLED) != 0);
            }
        }
        #endregion

        #region setBodyHtml [method]
        /// <summary>
        /// Attempts to do a simple text insert of the body.
        /// </summary>
        /// <param name="bodyHtml">The html content to insert.</param>
        /// <remarks>Depending on how this is used, you may want to use a StringReader to walk through
        /// this string line-by-line to set each paragraph individually so that the screen is 
        /// updated frequently.  I know it's not fun but it really does work well.</remarks>
        private void setBodyHtml(string bodyHtml)
        {
            try
            {
                // A null value clears the body; the body border is removed after each set, and any
                // failure, such as no document being loaded, is swallowed.
                this.Document2.body.innerHTML = (bodyHtml == null) ? "" : bodyHtml;
                this.Document2.body.style.border = "none";
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region SetElementText [method]
        /// <summary>
        /// Does nothing when the document lacks IHTMLDocument3 or when no element has the given id.
        /// </summary>
        private void SetElementText(string id, string text)
        {
            mshtml.IHTMLDocument3 doc3 = ieCtrl.Document as mshtml.IHTMLDocument3;
            if (doc3 != null)
            {
                mshtml.IHTMLElement elem = doc3.getElementById(id);
                if (elem != null)
                {
                    elem.innerText = text;
                }
            }
        }
        #endregion

        #region Document* [properties]
        /// <summary>
        /// Each of these casts the browser's current document with as, giving null when no document
        /// is loaded or when it lacks that interface.
        /// </summary>
        private mshtml.IHTMLDocument Document
        {
            get
            {
                return ieCtrl.Document as mshtml.IHTMLDocument;
            }
        }

        private mshtml.IHTMLDocument2 Document2
        {
            get
            {
                return ieCtrl.Document as mshtml.IHTMLDocument2;
            }
        }

        private mshtml.IHTMLDocument3 Document3
        {
            get
            {
                return ieCtrl.Document as mshtml.IHTMLDocument3;
            }
        }

        private mshtml.IHTMLDocument4 Document4
        {
            get
            {
                return ieCtrl.Document as mshtml.IHTMLDocument4;
            }
        }

        private mshtml.IHTMLDocument5 Document5
        {
            get
            {
                return ieCtrl.Document as mshtml.IHTMLDocument5;
            }
        }

        private mshtml.HTMLDocumentEvents DocumentEvents
        {
            get
            {
                return ieCtrl.Document as mshtml.HTMLDocumentEvents;
            }
        }

        #endregion

        #endregion

        #region Web Browser Control Support Code

        /// <summary>
        /// The ActiveX state comes from the control's resources, and docking makes the browser fill
        /// the whole control.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RssBrowserControl));
            this.ieCtrl = new AxSHDocVw.AxWebBrowser();
            ((System.ComponentModel.ISupportInitialize)(this.ieCtrl)).BeginInit();
            this.SuspendLayout();
            // 
            // ieCtrl
            // 
            this.ieCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ieCtrl.Enabled = true;
            this.ieCtrl.Location = new System.Drawing.Point(0, 0);
            this.ieCtrl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ieCtrl.OcxState")));
            this.ieCtrl.Size = new System.Drawing.Size(150, 150);
            this.ieCtrl.TabIndex = 0;
            // 
            // RssBrowserControl
            // 
            this.Name = "RssBrowserControl";
            ((System.ComponentModel.ISupportInitialize)(this.ieCtrl)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Public Theme Property
        public RssItemPreviewTheme Theme
        {
            set
            {
                // An existing theme is updated in place with Assign, and a clone is made only when
                // none is held; either way the page is regenerated.
                if (myTheme == null)
                    myTheme = value.Clone();
                else
                    myTheme.Assign(value);
                Reload();
            }
            get { return myTheme; }
        }
        #endregion

        #region TempDirectory, getTempFileName, createTempFile, dropTempFile, isTempFileName [private methods]
        /// <summary>
        /// Resolves a fixed subfolder of the roaming application data folder and creates it if it
        /// is missing, on every access.
        /// </summary>
        private string TempDirectory
        {
            get
            {
                string tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalleZo Workstation Data\\Temp");
                if (!Directory.Exists(tempDir)) 
                    Directory.CreateDirectory(tempDir);
                return tempDir;
            }
        }

        /// <summary>
        /// Advances the shared counter until the name is free; for example, with the counter at 4
        /// and RSS5.htm already present, it returns RSS6.htm and leaves the counter at 6.
        /// </summary>
        private string getTempFileName()
        {
            string retVal;
            do
            {
                ourSourceFileCounter ++;
                retVal = Path.Combine(TempDirectory, string.Format("RSS{0}.htm", ourSourceFileCounter));
            } while(File.Exists(retVal));
            return retVal;
        }

        /// <summary>
        /// Writes the page with File.CreateText, which uses UTF-8 and overwrites any file of that
        /// name.
        /// </summary>
        private string createTempFile(string content)
        {
            var retVal = getTempFileName();
            StreamWriter s = File.CreateText(retVal);
            s.Write(content);
            s.Close();
            return retVal;
        }

        /// <summary>
        /// Only files recognised by isTempFileName are deleted, so external URLs and other paths
        /// are ignored; null input and any error from checking or deleting are swallowed.
        /// </summary>
        private void dropTempFile(string url)
        {
            try
            {
                if (isTempFileName(url) && File.Exists(url))
                    File.Delete(url);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A path counts as a temp page when its folder equals the temp folder and its extension is
        /// .htm, both compared case-insensitively; for example, an RSS1.htm in any other folder is
        /// rejected.
        /// </summary>
        private bool isTempFileName(string url)
        {
            if (url == null || url.Length == 0) return false;
            string directory = Path.GetDirectoryName(url);
            string extension = Path.GetExtension(url);
            if (directory == null || directory.Length == 0 || 
                extension == null || extension.Length == 0) return false;
            return (directory.ToUpper() == TempDirectory.ToUpper() &&
                extension.ToUpper() == ".HTM");
        }
        #endregion

        #region IDocHostUIHandler Members

        uint IDocHostUIHandler.ShowContextMenu(uint dwID, ref mshtml.tagPOINT ppt, object pcmdtReserved, object pdispReserved)
        {
            // ppt is treated as a screen point and converted to client coordinates for the menu.
            if (this.ContextMenu != null)
            {
                Point p = new Point(ppt.x, ppt.y);
                p = PointToClient(p);
                this.ContextMenu.Show(this, p);
                // The interop layer returns the exception's HRESULT, so throwing with S_OK reports
                // the menu as shown and suppresses the browser's own, while S_FALSE below lets the
                // browser show its default menu.
                throw new COMException("", S_OK);
            }
            else
                throw new COMException("", S_FALSE);
        }

        void IDocHostUIHandler.GetHostInfo(ref DOCHOSTUIINFO pInfo)
        {
            pInfo.dwFlags = (uint)_flags;
        }

        void IDocHostUIHandler.ShowUI(uint dwID, ref object pActiveObject, ref object pCommandTarget, ref object pFrame, ref object pDoc)
        {
        }

        void IDocHostUIHandler.HideUI()
        {

        }

        void IDocHostUIHandler.UpdateUI()
        {

        }

        void IDocHostUIHandler.EnableModeless(int fEnable)
        {

        }

        void IDocHostUIHandler.OnDocWindowActivate(int fActivate)
        {

        }

        void IDocHostUIHandler.OnFrameWindowActivate(int fActivate)
        {

        }

        void IDocHostUIHandler.ResizeBorder(ref mshtml.tagRECT prcBorder, int pUIWindow, int fRameWindow)
        {
   
        }

        uint IDocHostUIHandler.TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID)
        {
            return OnTranslateAccelerator(ref lpMsg, ref pguidCmdGroup, nCmdID);

        }

        void IDocHostUIHandler.GetOptionKeyPath(ref string pchKey, uint dw)
        {

        }

        /// <summary>
        /// Returning null here, in GetExternal and in FilterDataObject supplies no replacement
        /// object.
        /// </summary>
        object IDocHostUIHandler.GetDropTarget(ref object pDropTarget)
        {
            return null;
        }

        int IDocHostUIHandler.GetExternal(out object ppDispatch)
        {
            ppDispatch = null;
            return 0;
        }

        uint IDocHostUIHandler.TranslateUrl(uint dwTranslate, string pchURLIn, ref string ppchURLOut)
        {
            return OnTranslateUrl(dwTranslate, pchURLIn, ref ppchURLOut);
        }

        IDataObject IDocHostUIHandler.FilterDataObject(IDataObject pDO)
        {
            return null;
        }

        #endregion

        #region ICustomDocCP event handlers

        /// <summary>
        /// Passes the URL through unchanged and returns S_FALSE to say it was not translated.
        /// </summary>
        protected virtual uint OnTranslateUrl(uint dwTranslate, string urlIn, ref string urlOut)
        {
            urlOut = urlIn;
            return S_FALSE;
        }

        // Upon return of this the message is sent to the windproc for processing, therefore, we need to handle
        // it here.
        protected virtual uint OnTranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID)
        {
            // Only key-down messages are considered; everything else returns S_FALSE so that the
            // browser handles it.
            int WM_KEYDOWN = 0x0100;
            if (lpMsg.message != WM_KEYDOWN)
                throw new COMException("", S_FALSE);
            // The low byte of wParam is the virtual-key code, and letter keys arrive as uppercase
            // codes, so with Ctrl held and wParam 0x46 the Ctrl+F check matches.
            uint c = (lpMsg.wParam & 0xff);
            if ( DisableBackSpace && c == 8)				// BS
                throw new COMException("", S_OK);			// disable backspace (and return S_OK to indicate we have handled this)
            if ( DisableCtrlF && ((Control.ModifierKeys & Keys.Control) == Keys.Control) && c == 'F')	
                throw new COMException("", S_OK);
            if ( DisableCtrlN && ((Control.ModifierKeys & Keys.Control) == Keys.Control) && c == 'N')	
                throw new COMException("", S_OK);
            if ( DisableCtrlO && ((Control.ModifierKeys & Keys.Control) == Keys.Control) && c == 'O')	
                throw new COMException("", S_OK);
            if ( DisableCtrlP && ((Control.ModifierKeys & Keys.Control) == Keys.Control) && c == 'P')	
                throw new COMException("", S_OK);

            // F5 is re-posted to this control's own window and reported as handled, so the browser
            // does not act on it itself.
            if (c == VK_F5)
            {
                WindowsAPI.PostMessage
                    (this.Handle, (int)lpMsg.message, (int)(lpMsg.wParam), lpMsg.lParam);
                throw new COMException("", S_OK);
            }
            throw new COMException("", S_FALSE);
        }

        private const int VK_F5 = 116;
        #endregion

        #region Private Event Handlers

        private void OnThemeChanged(ThemeRecordCollection source, string themeName)
        {
        }

        private void OnThemeDeleted(ThemeRecordCollection source, string themeName)
        {
        }
        #endregion

        #region WNDPROC OVERRIDE

        // Handles WM_PRINT by drawing the browser control into the
        // device context passed with the message.
        protected override void WndProc(ref Message m)
        {
            // Draws the browser into a bitmap of its size through OleDrawProxy, then copies the
            // bitmap onto the device context passed in WParam.
            if (m.Msg == WindowsAPI.WM_PRINT)
            {
                object ax = ieCtrl.GetOcx();
                IntPtr pUnknown = Marshal.GetComInterfaceForObject(ax, typeof(SHDocVw.IWebBrowser2));
                Graphics dc = CreateGraphics();
                Bitmap bmpNew = new Bitmap(ieCtrl.Width, ieCtrl.Height, dc);
                // The screen graphics only make the bitmap compatible and are released straight
                // after.
                dc.Dispose();

                dc = Graphics.FromImage(bmpNew);
                IntPtr hDC = dc.GetHdc();
                DalleZo.Unmanaged.Utility.ComPrintHelpers.OleDrawProxy(pUnknown, hDC, new Rectangle(0, 0, ieCtrl.Width, ieCtrl.Height));
                dc.ReleaseHdc(hDC);

                dc = Graphics.FromHdc(m.WParam);
                dc.DrawImage(bmpNew, 0, 0);

                dc.Dispose();
                bmpNew.Dispose();
            
            }
            else
            {
                // Exceptions raised while handling all other messages are swallowed.
                try
                {
                    base.WndProc(ref m);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region QUASI-SHARED OPERATIONS

        #region IsBrowserAttached [property]
        public bool IsBrowserAttached
        {
            // The browser counts as attached while it is one of this control's children;
            // DetachBrowser removes it without disposing it, so it can be added again.
            get { return Controls.Contains(ieCtrl); }
        }
        #endregion

        #region AttachBrowser, DetachBrowser [method]
        /// <summary>
        /// Re-adding the browser also reloads, since Reload skips navigation while it is detached.
        /// </summary>
        public void AttachBrowser()
        {
            if (!IsBrowserAttached)
            {
                Controls.Add(ieCtrl);
                Reload();
            }
        }

        public void DetachBrowser()
        {
            if (IsBrowserAttached)
            {
                Controls.Remove(ieCtrl);
            }
        }
        #endregion

        #region MakeBrowserVisible [method]
        public void MakeBrowserVisible()
        {
            if (!IsBrowserAttached)
            {
                AttachBrowser();
            }
            // On the first call the page is reloaded once more, even if AttachBrowser has just
            // reloaded it.
            if (myFirstTime)
            {
                myFirstTime = false;
                Reload();
            }
        }
        #endregion

        #region DoPrint[method]
        public void DoPrint()
        {
            object arg = Missing.Value;
            ExecOleCMdMSHT(27, 0, ref arg, ref arg);
        }
        #endregion

        #region DoPrintPreview[method]
        public void DoPrintPreview()
        {
            object arg = Missing.Value;
            ExecOleCMdMSHT(2003, 0, ref arg, ref arg);
        }
        #endregion

        #region ExecOleCMdMSHT[method]
        /// <summary>
        /// Sends a command in the CGID_MSHTML group to the document's IOleCommandTarget; when no
        /// document is loaded the cast gives null and the call throws.
        /// </summary>
        public void ExecOleCMdMSHT(uint cmdID, uint cmdexecopt, ref object pvaIn, ref object pvaOut)
        {
            // From the MS KB Article "Command Groups and Command Identifiers Supported with the
            // MSHTML Editor" (http://support.microsoft.com/default.aspx?scid=kb;EN-US;182789), the
            // MSHTML parameters are passed with CGID_MSHTML GUID.
            IOleCommandTarget target = Document2 as IOleCommandTarget;
            target.Exec(ref CGID_MSHTML, cmdID, cmdexecopt, ref pvaIn, ref pvaOut);
        }
        #endregion

        #endregion

        #region Browser Control Events

        /// <summary>
        /// Subscribes the two navigation handlers; DeinitEvents removes the same pair during
        /// disposal.
        /// </summary>
        private void InitEvents()
        {
            this.ieCtrl.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.OnBeforeNavigate2);
            this.ieCtrl.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.OnNavigateComplete2);
        }

        private void DeinitEvents()
        {
            this.ieCtrl.BeforeNavigate2 -= new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(this.OnBeforeNavigate2);
            this.ieCtrl.NavigateComplete2 -= new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.OnNavigateComplete2);
        }

        /// <summary>
        /// Before the current source has loaded, and for external URLs, navigation proceeds. After
        /// the generated page has loaded, navigation to the page itself (compared
        /// case-insensitively) proceeds, and any other URL, such as a clicked link, is cancelled
        /// and passed to LinkRequested.
        /// </summary>
        private void OnBeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e)
        {
            if (!myIsDocumentLoaded)
                return;
            if (IsExternalUrl)
                return;
            var url = (string)e.uRL;
            var isCancel = (0 != String.Compare(url, mySourceFile, true, System.Globalization.CultureInfo.InvariantCulture));
            if (!isCancel) 
                return;
            e.cancel = true;
			OnLinkRequested(url);
        }
        
        /// <summary>
        /// Deletes the file of any temp page that has finished navigating, including the current
        /// one; mySourceFile keeps the path for later URL comparisons.
        /// </summary>
        private void OnNavigateComplete2(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
        {
            var url = (string)e.uRL;
            dropTempFile(url);
            if (0 != String.Compare(url, mySourceFile, true, System.Globalization.CultureInfo.InvariantCulture)) 
                return;

            // Only the current source marks the document loaded and installs this control as the
            // UI handler, which routes context menu, key and host-info calls to the
            // IDocHostUIHandler members above.
            this.myIsDocumentLoaded = true;
            mshtml.IHTMLDocument2 ihtmlDocument2 = (mshtml.IHTMLDocument2)this.ieCtrl.Document;

            if (ihtmlDocument2 != null)
                ((ICustomDoc)ihtmlDocument2).SetUIHandler(this);
        }

        #endregion
    }
}
