/*
 * Shows a news article body in a hosted web browser control and wraps it with text-box style
 * members such as Text, Lines, colours and selection commands. The constructor loads about:blank;
 * once that navigation completes, the document is captured and the stored body text is rendered
 * into it as HTML. Text, AppendText, ForeColor, BackColor and font changes all rebuild the body
 * through RenderBodyText, which does nothing until the document exists. The control also acts as
 * the document's IDocHostUIHandler, which lets it replace the context menu, filter keystrokes and
 * turn every navigation into a LinkClicked event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SHDocVw;
using mshtml;
using Microsoft.Win32;
using DalleZo.Unmanaged.Utility;
using Avalanche;
using UtilityLibrary.Win32;

namespace Avalanche.Application.News {
	public delegate void LinkClickedDelegate(string linkClicked);
	public delegate void ContextMenuPopupDelegate();

	public class NewsBodyControl : System.Windows.Forms.UserControl, IDocHostUIHandler {
		#region Win32 constants
		private const int S_OK = 0;
		private const int S_FALSE = 1;
		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;
		#endregion

		private System.ComponentModel.Container components;
		private AxSHDocVw.AxWebBrowser myBrowserControl;

		private event ContextMenuPopupDelegate BeforeContextMenuPopupEvent;
		private event LinkClickedDelegate LinkClickedEvent;
		/// <summary>
		/// Stays null until the initial about:blank navigation completes, so every rendering or
		/// selection call before then is skipped.
		/// </summary>
		private mshtml.IHTMLDocument2 myDocument;
		/// <summary>
		/// Raw body as assigned; text starting with "&lt;" is treated as HTML when read back
		/// through PlainText.
		/// </summary>
		private string myBodyText = "";
		private string[] myKeywords;
		private Color myForeColor = Color.Black; 
		private Color myBackColor = Color.White;
		private System.Windows.Forms.ContextMenu myContextMenu;

		public NewsBodyControl() {
			InitializeComponent();
			myBrowserControl.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(OnDocumentComplete);
			// If the browser has no document yet, it navigates to about:blank, and
			// OnNavigateComplete captures the document and renders whatever text was assigned
			// meanwhile.
			myDocument = myBrowserControl.Document as IHTMLDocument2;
			if (myDocument == null) {
				myBrowserControl.NavigateComplete2 += new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(OnNavigateComplete);
				object url = "about:blank";
				object postDataMem = null, headers = null, targetFrameName = null, flags = null;
				myBrowserControl.Navigate2(ref url, ref postDataMem, ref targetFrameName, ref flags, ref headers);		
			}
		}

		public override string Text {
			get {
				return PlainText;
			}
			set {
				myBodyText = value;
				// Selection is cleared before re-rendering so that no stale selection survives the
				// content swap.
				ClearSelection();
				MarkKeywords();
				RenderBodyText();
			}
		}

		/// <summary>
		/// Appends "\r\n" after every line, including the last, so "a\nb" becomes "a\r\nb\r\n".
		/// </summary>
		public string GetText() {
			string s = "";
			foreach (string line in Lines) {
				s += line + "\r\n";
			}
			return s;
		}

		public void AppendText(string text) {
			myBodyText = myBodyText + text;
			RenderBodyText();
		}

		public void SetKeywords(string[] keywords) {
			myKeywords = keywords;
		}

		public void MarkKeywords() {
		}

		public string[] Lines {
			get {
				// Splits only on '\n', so any '\r' from CRLF input stays at the end of each line.
				return PlainText.Split('\n');
			}
		}
		protected override void OnVisibleChanged(System.EventArgs e) {
			try { 
				base.OnVisibleChanged(e); 
			} catch (Exception) { 
			}
		}

		protected override void CreateHandle() {
			try { 
				base.CreateHandle(); 
			} catch (Exception) { 
			}
		}

		public override Color ForeColor {
			get {
				return myForeColor;
			}
			set {
				myForeColor = value;
				RenderBodyText();
			}
		}

		public override Color BackColor {
			get {
				return myBackColor;
			}
			set {
				myBackColor = value;
				RenderBodyText();
			}
		}

		public event ContextMenuPopupDelegate BeforeContextMenuPopup {
			add { BeforeContextMenuPopupEvent += value; }
			remove { BeforeContextMenuPopupEvent -= value; }
		}

		public event LinkClickedDelegate LinkClicked {
			add { LinkClickedEvent += value; }
			remove { LinkClickedEvent -= value; }
		}
		
		public override ContextMenu ContextMenu {
			get { 
				return myContextMenu; 
			}
			set { 
				myContextMenu = value; 
			}
		}

		public bool HasSelectedText {
			get {
				// The browser enables the copy command only when something is selected, so its
				// enabled flag stands in for a selection check.
				OLECMDF state = myBrowserControl.QueryStatusWB(OLECMDID.OLECMDID_COPY);
				return ((state & OLECMDF.OLECMDF_ENABLED) != 0);
			}
		}

		public void CopySelectionToClipboard() {
			object pvaIn = null, pvaOut = null;
			myBrowserControl.ExecWB(OLECMDID.OLECMDID_COPY, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref pvaIn, ref pvaOut);
		}

		public void SelectAll() {
			object pvaIn = null, pvaOut = null;
			myBrowserControl.ExecWB(OLECMDID.OLECMDID_SELECTALL, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref pvaIn, ref pvaOut);
		}

		public void ClearSelection() {
			if (myDocument != null) {
				object pvaIn = null, pvaOut = null;
				myBrowserControl.ExecWB(OLECMDID.OLECMDID_CLEARSELECTION, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref pvaIn, ref pvaOut);
			}
		}

		protected override void OnFontChanged(EventArgs e) {
			RenderBodyText();
		}

		public bool IsBrowserAttached {
			get {
				return Controls.Contains(myBrowserControl);
			}
		}

		/// <summary>
		/// Silent is cleared while attached and set while detached, so a detached browser raises no
		/// dialog boxes.
		/// </summary>
		public void AttachBrowser() {
			myBrowserControl.Silent = false;
			Controls.Add(myBrowserControl);
		}

		public void DetachBrowser() {
			myBrowserControl.Silent = true;
			Controls.Remove(myBrowserControl);
		}

		private string Color2Hex(Color color) {
			// Pads each channel to two hex digits; R=10, G=255, B=0 gives "0aff00".
			return (color.R < 16 ? "0" : "") + color.R.ToString("x") + (color.G < 16 ? "0" : "") + color.G.ToString("x") + (color.B < 16 ? "0" : "") + color.B.ToString("x");
		}

		private string EncodeFont(Font font) {
			string fontString = "font-family: " + font.Name + "; font-size: " + font.Size.ToString() + "pt;";
			if (font.Bold) fontString += "font-weight: bold;";
			return fontString;
		}

		private string EncodeFontWithoutFace(Font font) {
			string fontString = "font-size: " + font.Size.ToString() + "pt;";
			if (font.Bold) fontString += "font-weight: bold;";
			return fontString;
		}

		private string PlainText {
			get {
				// Plain text is returned unchanged; HTML is read back as the rendered document's
				// innerText, which is empty before the document loads.
				if (!myBodyText.StartsWith("<")) {
					return myBodyText;
				}
				if (myDocument == null || myDocument.body == null) {
					return "";
				}
				return myDocument.body.innerText;
			}
		}

		private void RenderBodyText() {
			if (myDocument == null || myDocument.body == null) {
				return;
			}
			// Sets the border and background on the body itself so the area outside the wrapper
			// matches the chosen colours.
			myDocument.body.style.border = "none";
			string foreColorHtml = "#" + Color2Hex(myForeColor);
			string backColorHtml = "#" + Color2Hex(myBackColor);
			myDocument.body.style.background = backColorHtml;
			// A body that already contains "<pre>" is wrapped in a div that sets only size and
			// weight; any other body is wrapped in a pre carrying the full font, so line breaks
			// and spacing are kept. Italic fonts add an <i> wrapper in either case.
			if (myBodyText.IndexOf("<pre>") >= 0) {
				string divOpener = "<div id=\"storytext\" style = \"" + EncodeFontWithoutFace(Font) + " color: " + foreColorHtml + "; background: " + backColorHtml + ";\">";
				myDocument.body.innerHTML = divOpener + (Font.Italic ? "<i>" : "") + myBodyText + (Font.Italic ? "</i>" : "") + "</div>";
			} else {
				string preOpener = "<pre style = \"" + EncodeFont(Font) + " color: " + foreColorHtml + "; background: " + backColorHtml + ";\">";
				myDocument.body.innerHTML = preOpener + (Font.Italic ? "<i>" : "") + myBodyText + (Font.Italic ? "</i>" : "") + "</pre>";
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				GC.SuppressFinalize(this);
			}
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The HRESULT returned to the browser is carried by the thrown COMException: S_OK means
		/// the menu was handled, so the browser shows none of its own, and S_FALSE, used when no
		/// ContextMenu is set, lets the browser show its default menu.
		/// </summary>
		uint IDocHostUIHandler.ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved) {
			if (ContextMenu != null) {
				// notify before the menu is shown
				if (BeforeContextMenuPopupEvent != null) {
					BeforeContextMenuPopupEvent();
				}
				Point pt = new Point(ppt.x, ppt.y);
				// The browser supplies screen coordinates, but ContextMenu.Show expects
				// coordinates relative to this control.
				pt = this.PointToClient(pt);
				ContextMenu.Show(this, pt);
				throw new COMException("", S_OK);
			} else {
				throw new COMException("", S_FALSE);
			}
		}

		void IDocHostUIHandler.GetHostInfo(ref DOCHOSTUIINFO pInfo) {
		}

		void IDocHostUIHandler.ShowUI(uint dwID, ref object pActiveObject, ref object pCommandTarget, ref object pFrame, ref object pDoc) {
		}

		void IDocHostUIHandler.HideUI() {
		}

		void IDocHostUIHandler.UpdateUI() {
		}

		void IDocHostUIHandler.EnableModeless(int fEnable) {
		}

		void IDocHostUIHandler.OnDocWindowActivate(int fActivate) {
		}

		void IDocHostUIHandler.OnFrameWindowActivate(int fActivate) {
		}

		void IDocHostUIHandler.ResizeBorder(ref tagRECT prcBorder, int pUIWindow, int fRameWindow) {
		}

		uint IDocHostUIHandler.TranslateAccelerator(ref tagMSG lpMsg, ref Guid pguidCmdGroup, uint nCmdID) {
			return OnTranslateAccelerator(ref lpMsg, ref pguidCmdGroup, nCmdID);
		}

		void IDocHostUIHandler.GetOptionKeyPath(ref string pchKey, uint dw) {
		}

		object IDocHostUIHandler.GetDropTarget(ref object pDropTarget) {
			return null;
		}

		int IDocHostUIHandler.GetExternal(out object ppDispatch) {
			ppDispatch = null;
			return 0;
		}

		uint IDocHostUIHandler.TranslateUrl(uint dwTranslate, string pchURLIn, ref string ppchURLOut) {
			return OnTranslateUrl(dwTranslate, pchURLIn, ref ppchURLOut);
		}

		System.Windows.Forms.IDataObject IDocHostUIHandler.FilterDataObject(System.Windows.Forms.IDataObject pDO) {
			return null;
		}

		/////////////////////////////////////////////////////////////////////////////////////
		// IDocHostUIHandler helpers
		protected virtual uint OnTranslateUrl(uint dwTranslate, string urlIn, ref string urlOut) {
			// Passes the URL through unchanged and returns 1, the S_FALSE value, so no translation
			// is reported.
			urlOut = urlIn;
			return 1u;
		}

		protected virtual uint OnTranslateAccelerator(ref tagMSG lpMsg, ref System.Guid pguidCmdGroup, uint nCmdID) {
			// Only key-down and key-up messages are inspected; every other message is thrown back
			// as S_FALSE so the browser processes it normally.
			if (lpMsg.message != WM_KEYDOWN && lpMsg.message != WM_KEYUP) {
				throw new System.Runtime.InteropServices.COMException("", S_FALSE);
			}
			// The low byte of wParam holds the virtual-key code that is compared with the Keys
			// values below.
			uint key = lpMsg.wParam & 255u;
			if (key == (uint) Keys.F5) {
				// F5 is posted to this control's own window instead of the browser, so the host
				// sees the key and the browser does no refresh.
				WindowsAPI.PostMessage(Handle, (int) lpMsg.message, (int) lpMsg.wParam, lpMsg.lParam);
				throw new System.Runtime.InteropServices.COMException("", S_OK);
			}
			// Backspace is reported as handled, so the browser never acts on it.
			if (key == (uint) Keys.Back) {
				// Suppress
				throw new System.Runtime.InteropServices.COMException("", S_OK);
			}
			if ((ModifierKeys & Keys.Control) == Keys.Control && key == (uint) Keys.F) {
				// suppress find
				throw new System.Runtime.InteropServices.COMException("", S_OK);
			}
			if ((ModifierKeys & Keys.Control) == Keys.Control && key == (uint) Keys.N) {
				// suppress ctrl-n
				throw new System.Runtime.InteropServices.COMException("", S_OK);
			}
			if ((ModifierKeys & Keys.Control) == Keys.Control && key == (uint) Keys.O) {
				// suppress ctrl-o
				throw new System.Runtime.InteropServices.COMException("", S_OK);
			}
			if ((ModifierKeys & Keys.Control) == Keys.Control && key == (uint) Keys.P) {
				// suppress ctrl-p
				throw new System.Runtime.InteropServices.COMException("", S_OK);
			}
			// Keys not listed above go back to the browser through S_FALSE.
			throw new System.Runtime.InteropServices.COMException("", S_FALSE);
		}

		protected override void WndProc(ref Message m) {
			// For this message, the browser is drawn through OleDrawProxy into an offscreen bitmap
			// of its size, which is then copied onto the device context passed in WParam.
			if (m.Msg == 0x317) {
				object ocx = myBrowserControl.GetOcx();
				IntPtr punk = Marshal.GetComInterfaceForObject(ocx, typeof(SHDocVw.IWebBrowser2));
				Graphics graphics = CreateGraphics();
				Bitmap cached_image = new Bitmap(myBrowserControl.Width, myBrowserControl.Height, graphics);
				graphics.Dispose();
				graphics = Graphics.FromImage(cached_image);
				IntPtr hdc = graphics.GetHdc();
				ComPrintHelpers.OleDrawProxy(punk, hdc, new Rectangle(0, 0, myBrowserControl.Width, myBrowserControl.Height));
				graphics.ReleaseHdc(hdc);
				graphics = System.Drawing.Graphics.FromHdc(m.WParam);
				graphics.DrawImage(cached_image, 0, 0);
				graphics.Dispose();
				cached_image.Dispose();
			} else {
				try {
					// Exceptions from the base handler are swallowed, as they are in
					// OnVisibleChanged and CreateHandle.
					base.WndProc (ref m);
				} catch (Exception) {
				}
			}
		}

		private void OnDocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e) {
			// Registers this control as the document's UI handler, which routes context menu,
			// accelerator and URL callbacks to the interface methods above.
			IHTMLDocument2 htmldoc = (IHTMLDocument2) myBrowserControl.Document;
			if (htmldoc != null) {
				((ICustomDoc) htmldoc).SetUIHandler(this);
			}
		}

		private void OnNavigateComplete(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e) {
			// Captures the document that the about:blank load produced and renders any text that
			// was assigned before it existed.
			myDocument = myBrowserControl.Document as IHTMLDocument2;
			RenderBodyText();
			// BeforeNavigate2 is hooked only after the first navigation finishes, so the initial
			// about:blank load is not cancelled.
			myBrowserControl.BeforeNavigate2 += new AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler(OnBeforeNavigate2);
		}
		private void OnBeforeNavigate2(object sender, AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event e) {
			// Every navigation is cancelled, so the shown document always remains in place and
			// links are only reported.
			e.cancel = true;
			string link = e.uRL as string;
			// Links resolved against the blank page keep that prefix, so "about:blank#top" is
			// reported as "#top".
			if (link.ToLower().StartsWith("about:blank")) {
				link = link.Substring("about:blank".Length);
			}
			if (LinkClickedEvent != null) {
				LinkClickedEvent(link);
			}
		}


		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NewsBodyControl));
			this.myBrowserControl = new AxSHDocVw.AxWebBrowser();
			((System.ComponentModel.ISupportInitialize)(this.myBrowserControl)).BeginInit();
			this.SuspendLayout();
			// 
			// myBrowserControl
			// 
			this.myBrowserControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myBrowserControl.Enabled = true;
			this.myBrowserControl.Location = new System.Drawing.Point(0, 0);
			this.myBrowserControl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("myBrowserControl.OcxState")));
			this.myBrowserControl.Size = new System.Drawing.Size(150, 150);
			this.myBrowserControl.TabIndex = 0;
			// 
			// NewsBodyControl
			// 
			this.Controls.Add(this.myBrowserControl);
			this.Name = "NewsBodyControl";
			((System.ComponentModel.ISupportInitialize)(this.myBrowserControl)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
