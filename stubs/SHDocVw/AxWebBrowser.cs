// Stand-in for the Internet Explorer browser control wrapper (namespace AxSHDocVw), built over the
// WinForms WebBrowser: Navigate/Navigate2, the BeforeNavigate2, NavigateComplete2 and
// DocumentComplete events, the copy/select commands, and the loaded page as an mshtml document.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SHDocVw;

namespace AxSHDocVw
{
	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		/// <summary>The address; a local file is given as its path.</summary>
		public object uRL;
		/// <summary>Set to stop the navigation.</summary>
		public bool cancel;

		public DWebBrowserEvents2_BeforeNavigate2Event(object uRL)
		{
			this.uRL = uRL;
		}
	}

	public class DWebBrowserEvents2_NavigateComplete2Event
	{
		public object uRL;

		public DWebBrowserEvents2_NavigateComplete2Event(object uRL)
		{
			this.uRL = uRL;
		}
	}

	public class DWebBrowserEvents2_DocumentCompleteEvent
	{
		public object uRL;

		public DWebBrowserEvents2_DocumentCompleteEvent(object uRL)
		{
			this.uRL = uRL;
		}
	}

	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);
	public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object sender, DWebBrowserEvents2_NavigateComplete2Event e);
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	/// <summary>
	/// The browser control. Its Document is the loaded page as mshtml.IHTMLDocument2/3 (null
	/// before a page is loaded); a UI handler set on it through ICustomDoc gets the page's
	/// context-menu requests.
	/// </summary>
	public class AxWebBrowser: WebBrowser, ISupportInitialize
	{
		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		private AxHost.State myOcxState;
		private HtmlDocumentAdapter myDocument;

		/// <summary>
		/// The designer's saved control state; kept, not used.
		/// </summary>
		public AxHost.State OcxState
		{
			get { return myOcxState; }
			set { myOcxState = value; }
		}

		/// <summary>
		/// The browser is always enabled: the WebBrowser base refuses any set, so the designer's
		/// Enabled = true is taken and not passed on.
		/// </summary>
		public new bool Enabled
		{
			get { return base.Enabled; }
			set { }
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}

		/// <summary>
		/// Script error dialogs off.
		/// </summary>
		public bool Silent
		{
			get { return ScriptErrorsSuppressed; }
			set { ScriptErrorsSuppressed = value; }
		}

		public object GetOcx()
		{
			return ActiveXInstance;
		}

		public new object Document
		{
			get
			{
				HtmlDocument doc = base.Document;
				if (doc == null)
					return null;
				if (myDocument == null || myDocument.Document != doc)
					myDocument = new HtmlDocumentAdapter(doc);
				return myDocument;
			}
		}

		public void Navigate(string url, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			base.Navigate(url);
		}

		public void Navigate2(ref object url, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			base.Navigate(Convert.ToString(url));
		}

		/// <summary>
		/// Copy is enabled while a page is loaded; the other commands are always enabled.
		/// </summary>
		public OLECMDF QueryStatusWB(OLECMDID cmdID)
		{
			if (cmdID == OLECMDID.OLECMDID_COPY && base.Document == null)
				return OLECMDF.OLECMDF_SUPPORTED;
			return OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED;
		}

		public void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
		{
			HtmlDocument doc = base.Document;
			if (doc == null)
				return;
			switch (cmdID)
			{
				case OLECMDID.OLECMDID_COPY:
					doc.ExecCommand("Copy", false, null);
					break;
				case OLECMDID.OLECMDID_SELECTALL:
					doc.ExecCommand("SelectAll", false, null);
					break;
				case OLECMDID.OLECMDID_CLEARSELECTION:
					doc.ExecCommand("Unselect", false, null);
					break;
			}
		}

		/// <summary>
		/// A local file is reported by its path, other addresses as their text.
		/// </summary>
		private static string ReportedUrl(Uri url)
		{
			if (url == null)
				return "";
			return url.IsFile ? url.LocalPath : url.ToString();
		}

		protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
		{
			base.OnNavigating(e);
			if (BeforeNavigate2 != null && !e.Cancel)
			{
				DWebBrowserEvents2_BeforeNavigate2Event args = new DWebBrowserEvents2_BeforeNavigate2Event(ReportedUrl(e.Url));
				BeforeNavigate2(this, args);
				e.Cancel = args.cancel;
			}
		}

		protected override void OnNavigated(WebBrowserNavigatedEventArgs e)
		{
			base.OnNavigated(e);
			if (NavigateComplete2 != null)
				NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event(ReportedUrl(e.Url)));
		}

		protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
		{
			base.OnDocumentCompleted(e);
			if (base.Document != null)
				base.Document.ContextMenuShowing += OnContextMenuShowing;
			if (DocumentComplete != null)
				DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(ReportedUrl(e.Url)));
		}

		/// <summary>
		/// Hands the page's context-menu request to the UI handler; S_OK from it suppresses the
		/// browser's own menu.
		/// </summary>
		private void OnContextMenuShowing(object sender, HtmlElementEventArgs e)
		{
			IDocHostUIHandler handler = myDocument != null ? myDocument.UIHandler : null;
			if (handler == null)
				return;
			mshtml.tagPOINT pt = new mshtml.tagPOINT();
			System.Drawing.Point screen = PointToScreen(e.ClientMousePosition);
			pt.x = screen.X;
			pt.y = screen.Y;
			try
			{
				handler.ShowContextMenu(0, ref pt, null, null);
				e.ReturnValue = false;
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				e.ReturnValue = ex.ErrorCode != 0;
			}
		}
	}
}
