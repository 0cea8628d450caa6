/*
 * Hosts an embedded web browser in a host form that shows a news page chosen by an EDJNewsType
 * value, with enablement checks deciding whether the real page or about:blank is loaded. Both
 * constructors and the deserialization constructor pick the caption and LastURL, build the toolbar
 * helper, create the designer controls and then turn off the browser context menu; only the news
 * type is serialized. The browser is attached to its panel when the form is shown inside an MDI
 * parent and removed when it is hidden, and the first showing navigates to LastURL unless the form
 * was opened to receive a popup. The fields myForceNewPage and myBeforeNavigateStarted are shared
 * by the Do* commands and the browser event handlers and decide which address is recorded in
 * LastURL. Print requests are handed to the browser's own print and preview dialogs.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics;

using LorleZo;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Printing;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility.Undo;

using ExtendedWebBrowser;
namespace Avalanche.Application.News
{
	/// <summary>
	/// Summary description for DJNewsPlusForm.
	/// </summary>
	[Serializable]
	public class DJNewsPlusForm : AvalancheFormBase, ISerializable, INonExportableAsImage, IPrintable, ICustomPrinting, IToolbarSource
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		System.ComponentModel.Container components = null;
		/// <summary>
		/// Not serialized, and the deserialization constructor does not set it, so a restored form
		/// holds null here.
		/// </summary>
		[NonSerialized] DalleZo.Avalanche.KitSupport.Kit myKit;

		/// <summary>
		/// Stays true until MakeBrowserVisible runs the first navigation; the deserialization
		/// constructor sets it to true again so a restored form reloads its page.
		/// </summary>
		private bool myFirstTime = true;
		private System.Windows.Forms.StatusBar statusLine;
		private System.Windows.Forms.StatusBarPanel statusPanelInfo;
		private ExtendedWebBrowser.ExtendedWebBrowser myWebBrowser;
		private System.Windows.Forms.Panel myBrowserPanel;
		private System.Windows.Forms.ProgressBar docProgress;
		/// <summary>
		/// Address loaded on first showing and updated by myWebBrowser_StartNavigate; it is not
		/// serialized, so a restored form gets it back from its news type.
		/// </summary>
		public string LastURL;
		private EDJNewsType myNewsType;
		/// <summary>
		/// Set by OnNewBrowserInstance so that a form opened as a popup target skips its own first
		/// navigation and the popup content is loaded into it instead.
		/// </summary>
		public bool IsNewCreated = false;
		/// <summary>
		/// When true, the next StartNavigate records the requested URL in LastURL;
		/// DocumentCompleted sets it false so navigations started by the page keep the current
		/// address.
		/// </summary>
		private bool myForceNewPage = true;
		/// <summary>
		/// True from the first StartNavigate of a navigation until DocumentCompleted or a Do*
		/// command, so later StartNavigate events in the same cycle (such as frames) leave LastURL
		/// alone.
		/// </summary>
		private bool myBeforeNavigateStarted = false;
		
		/// <summary>
		/// Created before InitializeComponent because the back/forward handler sets this helper's
		/// buttons.
		/// </summary>
		private DJNewsPlusToolbarEx myToolBarEx;

		/// <summary>
		/// Leaves myNewsType at the enum's default value and LastURL null, so the first showing
		/// navigates to about:blank.
		/// </summary>
		public DJNewsPlusForm(DalleZo.Avalanche.KitSupport.Kit kit, 
												DalleZo.Avalanche.PlugIn.FormTemplate template) : base() 
		{
			// InitializeComponent below sets its own ClientSize and Caption, and those replace
			// these values.
			ClientSize = new Size (600, 400);
			Caption = "Dow Jones NewsPlus";

			myKit = kit;

			myTemplate	= template;

			myToolBarEx = new DJNewsPlusToolbarEx (this);

			InitializeComponent();

			// Must follow InitializeComponent, which creates myWebBrowser.
			CommonInit();
		}

		public DJNewsPlusForm(DalleZo.Avalanche.KitSupport.Kit kit, 
												   DalleZo.Avalanche.PlugIn.FormTemplate template,
												   EDJNewsType newsType):
			this(kit, template)
		{
			myNewsType = newsType;
			// Set after the chained constructor so that it replaces the caption given by
			// InitializeComponent.
			Caption = GetCaptionForNewsType(myNewsType);
			// Becomes about:blank when the current enablements do not allow this news type.
			LastURL = GetUrlForNewsType(newsType);
		}
		protected DJNewsPlusForm(SerializationInfo info, StreamingContext context):
			base()
		{
			// The news type is the only value read back; the URL is rebuilt from it using the
			// current enablements rather than restored.
			myNewsType = (EDJNewsType)info.GetInt32("NewsType");
			LastURL = GetUrlForNewsType(myNewsType);
			myFirstTime = true;

			myToolBarEx = new DJNewsPlusToolbarEx (this);
			InitializeComponent();

			Caption = GetCaptionForNewsType(myNewsType);

			CommonInit();
		}

		/// <summary>
		/// Returns the fixed page address for a type only when its enablement flag is on. For
		/// example, EDJNTPlusGlobal with AllowDJNewsPlusGlobal false breaks out of the switch and
		/// gets about:blank, as does any value not listed.
		/// </summary>
		private string GetUrlForNewsType(EDJNewsType newsType) 
		{
			switch(newsType) 
			{
				case EDJNewsType.EDJNTPlus:
					if(EnablementsHandler.Instance.AllowDJNewsPlus)
						return "http://news-partner.example/prod/misc/dj/djnp.jsp";
					break;

				case EDJNewsType.EDJNTPlusGlobal:
					if(EnablementsHandler.Instance.AllowDJNewsPlusGlobal)
						return "http://news-partner.example/prod/misc/dj/edjnp.jsp";
					break;
				case EDJNewsType.EDJNTPlusEnergy:
					if(EnablementsHandler.Instance.AllowDJNewsPlusEnergy)
						return "http://news-partner.example/prod/misc/dj/engdjnp.jsp";
					break;
			}

			//if we pass here there is some fail on the enablements
			return "about:blank";
		}

		/// <summary>
		/// Any value not listed falls back to the same caption as EDJNTPlus.
		/// </summary>
		private string GetCaptionForNewsType(EDJNewsType newsType) 
		{
			switch(newsType) 
			{
				case EDJNewsType.EDJNTPlus:
					return "Dow Jones NewsPlus";
    	
				case EDJNewsType.EDJNTPlusGlobal:
					return "Dow Jones NewsPlus Global";
    	         
				case EDJNewsType.EDJNTPlusEnergy:
					return "Dow Jones NewsPlus Energy";

				default:
					return "Dow Jones NewsPlus";
			}
		}

		private void CommonInit() 	 
		{
			//NewsPlus Form has no context
			myWebBrowser.IsWebBrowserContextMenuEnabled = false;
		}		

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				GC.SuppressFinalize(this);
			}
			
			// Raises the template's static flag for the duration of the teardown so that
			// myWebBrowser_StartNewWindow cancels any popup requested while controls are being
			// disposed.
			DJNewsPlusTemplate.IsWebFormDisposing = true;

			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );

			DJNewsPlusTemplate.IsWebFormDisposing = false;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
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
			this.statusLine.Location = new System.Drawing.Point(0, 295);
			this.statusLine.Name = "statusLine";
			this.statusLine.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						   this.statusPanelInfo});
			this.statusLine.ShowPanels = true;
			this.statusLine.Size = new System.Drawing.Size(376, 22);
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
			this.docProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.docProgress.Location = new System.Drawing.Point(281, 297);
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
			// 
			// myBrowserPanel
			// 
			this.myBrowserPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myBrowserPanel.Location = new System.Drawing.Point(0, 0);
			this.myBrowserPanel.Name = "myBrowserPanel";
			this.myBrowserPanel.Size = new System.Drawing.Size(573, 362);
			this.myBrowserPanel.TabIndex = 4;
			// 
			// DJNewsPlusForm
			// 
			this.Caption = "Dow Jones News Plus";
			this.ClientSize = new System.Drawing.Size(376, 317);
			this.Controls.Add(this.myBrowserPanel);
			this.Controls.Add(this.docProgress);
			this.Controls.Add(this.statusLine);
			this.Name = "DJNewsPlusForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Dow Jones NewsPlus";
			((System.ComponentModel.ISupportInitialize)(this.statusPanelInfo)).EndInit();
			this.myBrowserPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public override void DoDefaultInit()
		{
		}

		#region DoWeb Methods

		/// Runs a Web navigation commad.
		public void DoNavigate(string url) 
		{
			// Resetting both flags makes the next StartNavigate record the requested url as
			// LastURL; DoStop, DoBack and DoForward do the same before their browser call.
			myBeforeNavigateStarted = false;
			myForceNewPage = true;
			myWebBrowser.Navigate(url);

		}

		/// Runs a Web navigation commad.
		public void DoStop() 
		{
			myBeforeNavigateStarted = false;
			myForceNewPage = true;
			myWebBrowser.Stop();
		}

		/// Runs a Web navigation commad.
		public void DoRefresh() 
		{
			// Unlike the other navigation commands this leaves both flags unchanged.
			myWebBrowser.Refresh();
		}
		
		/// Runs a Web navigation commad.
		public void DoBack() 
		{
			myBeforeNavigateStarted = false;
			myForceNewPage = true;
			myWebBrowser.GoBack();
		}

		/// Runs a Web navigation commad.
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

		#endregion
		
		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Stored as an int under "NewsType", which the deserialization constructor reads back
			// with GetInt32.
			info.AddValue("NewsType", (int)myNewsType);
		}
		#endregion
		#region Toolbar Handling

		void UpdateToolbarEnablements()
		{
		}

		private bool AnythingToChange()
		{
			return true;
		}

		#endregion
		#region Browser Assures Work

		protected override void OnVisibleChanged(EventArgs args)
		{
			base.OnVisibleChanged(args);

			// Attaching needs a created handle and an MDI parent; without them the browser stays
			// detached until a later visibility change.
			if (Visible && IsHandleCreated && MdiParent != null)
			{
				MakeBrowserVisible();
			}
		}

		private bool IsBrowserAttached
		{
			get
			{
				return myBrowserPanel.Contains(myWebBrowser);
			}
		}

		private void AttachBrowser()
		{
			if (!myBrowserPanel.Contains(myWebBrowser))
			{
				myBrowserPanel.Controls.Add(myWebBrowser);
			}
		}

		private void DetachBrowser()
		{
			if (myBrowserPanel.Contains(myWebBrowser))
			{
				myBrowserPanel.Controls.Remove(myWebBrowser);
			}
		}

		/// <summary>
		/// Attaches the browser if needed, then performs the first navigation once, to LastURL or
		/// about:blank when LastURL is null or empty.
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
				if(LastURL != null && LastURL != "")
					DoNavigate(LastURL);
				else
					DoNavigate("about:blank");			
			}
		}

		/// <summary>
		/// Acts only while the form is already visible: hiding removes the browser from its panel
		/// and showing again reattaches it; the first showing is handled by OnVisibleChanged. The
		/// base call runs last in every case.
		/// </summary>
		protected override void SetVisibleCore(bool becomeVisible)
		{
			if (Visible)
			{
				if (!becomeVisible)
				{
					if (IsBrowserAttached)
					{
						DetachBrowser();
					}
				}
				else if (IsHandleCreated && MdiParent != null)
				{
					MakeBrowserVisible();
				}
			}

			base.SetVisibleCore(becomeVisible);
		}

		#endregion

		#region Layout Problems

		private void setStatusPanelWidth()
		{
			// Gives the info panel the status bar width minus the progress bar and a 17 pixel
			// margin, never below its MinWidth. For example 376 - 79 - 17 = 280, the designer
			// width.
			int wdFrame = statusLine.Width - docProgress.Width - 17;

			int panelWidth = Math.Max(wdFrame, statusPanelInfo.MinWidth);
			statusPanelInfo.Width = panelWidth;
		}

		private void statusLine_Resize(object sender, System.EventArgs e)
		{
			// Skipped while this form or its MDI parent is minimized, when the status bar width
			// would not be the real one.
			if (MdiParent != null)
			{
				if (MdiParent.WindowState != FormWindowState.Minimized &&
					WindowState != FormWindowState.Minimized)
				{
					setStatusPanelWidth();
				}
			}
			else if (WindowState != FormWindowState.Minimized)
			{
				setStatusPanelWidth();
			}
		}


		#endregion

		private void myWebBrowser_DocumentTitleChanged(object sender, System.EventArgs e)
		{
			DoAdjustControl();
		}

		/// <summary>
		/// Used by OnNewBrowserInstance to hand this browser to a popup request.
		/// </summary>
		public object GetAutomationObject(){return myWebBrowser.Application;}

		public void DoAdjustControl()
		{
			UpdateBounds();
			myWebBrowser.PerformLayout();
			Refresh();
		}

		private void DoCreateNewInstance()
		{
		}				

		private void myWebBrowser_CanGoBackOrForwardChanged(object sender, System.EventArgs e)
		{			
			// Keeps the toolbar history buttons in step with the browser's CanGoBack and
			// CanGoForward.
			myToolBarEx.btnGoBack.Enabled = myWebBrowser.CanGoBack;
			myToolBarEx.btnGoForward.Enabled = myWebBrowser.CanGoForward;
		}

		public override MenuItem[] TopLevelMenuItems
		{
			get
			{
				return new MenuItem[0];
			}			
		}

		/// <summary>
		/// Height is the text height but at least 20; width adds 20 pixels to the text width for
		/// the icon column.
		/// </summary>
		private static void MeasureFolderMenuItem (object sender, MeasureItemEventArgs args)
		{
			MenuItem item = sender as MenuItem;
			Param.NotNull(item);

			string text = item.Text;
			Size sizeText = args.Graphics.MeasureString(text, MenuFont.Instance).ToSize();
			args.ItemHeight = Math.Max(sizeText.Height, 20);
			args.ItemWidth = 20 + sizeText.Width;
		}

		private static void DrawFolderMenuItem (object sender, DrawItemEventArgs args)
		{
			MenuItem item = sender as MenuItem;
			Param.NotNull(item);
			Param.NotNull(AvalancheResources.AvalancheImages.Folder, AvalancheResources.AvalancheImages.Url);

			bool selected = (args.State&DrawItemState.Selected) == DrawItemState.Selected;
			string text = item.Text;
			Size sizeText = args.Graphics.MeasureString(text, MenuFont.Instance).ToSize();
			Brush backgroundBrush = selected ? SystemBrushes.Highlight : SystemBrushes.Menu;

			args.Graphics.FillRectangle(backgroundBrush, args.Bounds);

			Brush foreBrush = selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;

			// Uses the folder image when the item has subitems and the URL image otherwise,
			// centred vertically for a 16 pixel image; the text starts after the 20 pixel icon
			// column.
			args.Graphics.DrawImageUnscaled(item.MenuItems.Count > 0 ? AvalancheResources.AvalancheImages.Folder : AvalancheResources.AvalancheImages.Url, args.Bounds.Left + 2, args.Bounds.Top + (args.Bounds.Height-16)/2);
			args.Graphics.DrawString(text, MenuFont.Instance, foreBrush, args.Bounds.Left+20, args.Bounds.Top + (args.Bounds.Height - sizeText.Height)/2);
			args.DrawFocusRectangle();
		}

		private void HomePage_click(object sender, System.EventArgs e)
		{
			DoNavigate("about:blank");
		}

		public DialogResult ShowCustomPrintDialog(PrintDocument doc)
		{
			// Opens the browser's print dialog and returns Cancel whatever the user chooses there.
			DoPrint();
			return DialogResult.Cancel;
		}

		public DialogResult ShowCustomPrintOptionsDialog(PrintDocument doc)
		{
			DoPrintPreview();
			return DialogResult.Cancel;
		}

		public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
		{
			// Reports data only when the print-all flag is not set.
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
			// Cancels every page, so nothing is drawn through the host print path.
			e.Cancel = true;
		}

		#region IToolbarSource implementation
		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return myToolBarEx.Proxies;
		}
		#endregion

		private void myWebBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
		{
			docProgress.Value = 0; //hide the progress bar
		}

		private void myWebBrowser_ProgressChanged(object sender, System.Windows.Forms.WebBrowserProgressChangedEventArgs e)
		{
			if (e != null && e.MaximumProgress > 0)
			{
				// For example CurrentProgress 512 of MaximumProgress 1024 gives 50; a result
				// outside 0 to 100 is shown as 100. The MaximumProgress check keeps the division
				// from running with zero.
				int percent = (int)((e.CurrentProgress * 100)/e.MaximumProgress);
				docProgress.Value = (percent <= 100 && percent >= 0) ? percent : 100; 
			}
		}

		private void myWebBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			docProgress.Value = 0; //hide the progress bar
			// Only the first completion after a started navigation ends the cycle, clears the
			// forced-page flag and hooks the script error handler on the loaded document.
			if(myBeforeNavigateStarted)
			{
				myBeforeNavigateStarted = false;
				myForceNewPage = false;
				if(myWebBrowser.Document != null)
				{
					myWebBrowser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
				}
			}
		}

		private void myWebBrowser_DownloadComplete(object sender, System.EventArgs e)
		{
			//set to handle any problems with script in HTML docs.
			if(myWebBrowser.Document != null)
			{
				// Hooks the script error handler on the current document window.
				myWebBrowser.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);
			}
		}
		private void Window_Error(object sender, HtmlElementErrorEventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Scripting error at Url: " + e.Url + ", " + e.Description + " at " + e.LineNumber);
			// Marking the error handled keeps the browser from showing its script error dialog;
			// the error is written only to the trace output.
			e.Handled = true;
		}

		private void myWebBrowser_StartNavigate(object sender, ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs e)
		{
			// Only the first event of a navigation cycle records LastURL: the target URL when a
			// new page is forced or the browser has no current URL, otherwise the current URL.
			// After DoNavigate(x), for example, LastURL becomes x.
			if(!myBeforeNavigateStarted)
			{
				docProgress.Value = 0;
				string sURL = myWebBrowser.Url == null ? null : myWebBrowser.Url.ToString();
				LastURL = myForceNewPage || sURL == null || sURL == "" ? e.Url.ToString() : sURL;
				myBeforeNavigateStarted = true;
			}
		}

		/// <summary>
		/// Passed to the form factory when a popup opens; Do takes the created form and marks it as
		/// a popup target. AutomationObject and AdjustControl dereference myForm, so they need Do
		/// to have run first with a DJNewsPlusForm.
		/// </summary>
		[Serializable]
		private class OnNewBrowserInstance : DalleZo.Avalanche.PlugIn.AvalancheFormFactory.FormAction
		{
			private DJNewsPlusForm myForm;

			public void Do(AvalancheForm form) 
			{
				myForm = form as DJNewsPlusForm;

				if(myForm != null)
				{
					myForm.Focus();
					myForm.IsNewCreated = true;
				}
			}

			public object AutomationObject 
			{ 
				get 
				{ 
					return myForm.GetAutomationObject(); 
				}
			}

			public void AdjustControl()
			{
				myForm.DoAdjustControl();
			}
		}

		private void myWebBrowser_StartNewWindow(object sender, ExtendedWebBrowser.BrowserExtendedNavigatingEventArgs e)
		{
			// The popup is cancelled while a form is being disposed, while this form or its
			// browser is hidden, or while an undo action is executing.
			if(DJNewsPlusTemplate.IsWebFormDisposing || !this.Visible || !this.myWebBrowser.Visible || 
					 DalleZo.Utility.Undo.UndoBuffer.Get.ActionExecutionInProgress)
			{
				e.Cancel = true;
				
				if(DalleZo.Utility.Undo.UndoBuffer.Get.ActionExecutionInProgress)
					return;
			}
			else
			{
				OnNewBrowserInstance action = new OnNewBrowserInstance();
				// Opens a new form from the template and gives its browser object to the event, so
				// the popup content loads into that form.
				AvalancheFormFactory.Instance.Create(new DJNewsPlusTemplate().Moniker, action, "Open Dow Jones NewsPlus");
				action.AdjustControl();
				e.AutomationObject = action.AutomationObject;
			}

		}

		private void myWebBrowser_StatusTextChanged(object sender, System.EventArgs e)
		{
			statusPanelInfo.Text = myWebBrowser.StatusText;
		}
	}
}
