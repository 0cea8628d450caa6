/*
 * Shows fixed pages from news services: the user picks a service and page number on the toolbar,
 * and the form displays the stories that arrive for that page. A FixedPagesDataSource fetches the
 * stories and a FixedPagesDisplayControl renders them. Events from the data source update the
 * display, the caption and which toolbar buttons are enabled. Display-setting changes, the
 * scrollbar and flash toggles, and Back/Forward each run as a UserAction through UndoBuffer, and
 * those actions act on the form through FormProperties and ApplyProperties. The form saves its
 * theme, service, page ID and snapshot flag with Serialize and reads them back with Deserialize.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Microsoft.Win32;

using DalleZo.Utility;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using LorleZo;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// MDI child form with toolbar proxies, a View menu and a context menu. It follows theme events
	/// from the FpThemeRecordCollection singleton and subscribes to them until it is disposed.
	/// </summary>
	[Serializable]
	public class FixedPagesForm : AvalancheFormBase, IPrintable, IPrintableHeader, ICustomPrinting, DomObject, IToolbarSource {

		// Required designer variable.
		private Container components = null;
		/// <summary>
		/// Holds only the View menu, built once in CommonInit. TopLevelMenuItems returns it and
		/// Dispose disposes it.
		/// </summary>
		private MenuItem[] myTopLevelMenuItems;
		/// <summary>
		/// Zero-based index of the page being printed. BeginPrint resets it and PrintHeaderText
		/// shows it plus one.
		/// </summary>
		private int myCurrentPrintPageIndex;
		/// <summary>
		/// Set only by Deserialize. The restoring constructor uses these two fields to reopen the
		/// page, and OnServicesListUpdated uses them to preselect the combo entry; an empty name or
		/// a page ID of 0 means nothing to restore.
		/// </summary>
		string mySerializedServiceName = "";
		uint mySerializedPageID;

		ToolbarTextComboBoxProxy myServiceCombo;
		ToolbarTextComboBoxProxy myPageNumberCombo;
		ToolbarButtonProxy myGoButton;
		ToolbarButtonProxy myPreviousPageButton, myNextPageButton;
		ToolbarButtonProxy myBackButton, myForwardButton;
		ToolbarButtonProxy mySnapshotToggleButton, mySnapshotRefreshButton;
		/// <summary>
		/// The toolbar proxies in the order GetToolbarItemProxies hands them out, filled by
		/// BuildToolbar.
		/// </summary>
		IToolbarItemProxy[] myProxies;
		/// <summary>
		/// Current theme record. The undo actions replace it with a fresh clone rather than editing
		/// it in place.
		/// </summary>
		FpThemeRecord myProps;
		/// <summary>
		/// Created in CommonInit, after BuildToolbar has already run, and set to null in Dispose;
		/// this is why UpdateToolbarEnablements checks it for null.
		/// </summary>
		FixedPagesDataSource myDataSource;
		FixedPagesDisplayControl myFixedPagesDisplayControl;

		/// <summary>
		/// Constructor for a new form: it forces the snapshot defaults on and applies the
		/// template's default theme.
		/// </summary>
		public FixedPagesForm(Kit kit, FormTemplate template) {
			ClientSize = new Size(600,400);
			CreateLocalKit(kit);
			this.ProxyKit.IsSnapshot_ForceDefault = true;
			this.ProxyKit.IsSnapshot_Default = true;
			this.myTemplate = template;

			myFixedPagesDisplayControl = new FixedPagesDisplayControl(LocalKit);
			// Must come after the display control exists, because ApplyDefaultProperties returns
			// without doing anything while the control is null.
			ApplyDefaultProperties();
			myFixedPagesDisplayControl.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
			myFixedPagesDisplayControl.LinkToPage += new LinkToPageType(this.OnLinkToPage);
			myFixedPagesDisplayControl.LinkRequested += new LinkRequested(OnLinkRequested);
			myFixedPagesDisplayControl.AlNumPressed += new AlNumPressedType(OnAlNumPressed);
			myFixedPagesDisplayControl.IsDynamicPageChanged += new EventHandler(OnIsDynamicPageChanged);
			myFixedPagesDisplayControl.Dock = DockStyle.Fill;
			
			this.Controls.Add(myFixedPagesDisplayControl);
			// CommonInit goes last because it assigns the data source to the display control
			// created above.
			CommonInit();
		}

		/// <summary>
		/// Constructor that restores a saved form. The theme and page come from the stream, and the
		/// snapshot flag set just below may be overwritten by the value read in Deserialize.
		/// </summary>
		public FixedPagesForm(Kit kit, FormTemplate template, IFormatter formatter, System.IO.Stream stream) {
			
			this.CreateLocalKit(kit);
			this.myTemplate = template;
			this.ProxyKit.IsSnapshot_ForceDefault = true;
			this.ProxyKit.IsSnapshot_Default = true;

			// Deserialize must run before the display control is created and ApplyProperties is
			// called, since ApplyProperties reads myProps.
			Deserialize(formatter, stream);

			myFixedPagesDisplayControl = new FixedPagesDisplayControl(LocalKit);
			ApplyProperties();
		 
			myFixedPagesDisplayControl.PopupMenuItemsDelegate = new PopupMenuItemsDelegateType(GetPopupMenuItems);
			myFixedPagesDisplayControl.LinkToPage += new LinkToPageType(this.OnLinkToPage);
			myFixedPagesDisplayControl.LinkRequested += new LinkRequested(OnLinkRequested);
			myFixedPagesDisplayControl.AlNumPressed += new AlNumPressedType(OnAlNumPressed);
			myFixedPagesDisplayControl.IsDynamicPageChanged += new EventHandler(OnIsDynamicPageChanged);
			myFixedPagesDisplayControl.Dock = DockStyle.Fill;
			this.Controls.Add(myFixedPagesDisplayControl);
			CommonInit();
			// Reopens the saved page only when a service name and a nonzero page ID were read.
			// This has to follow CommonInit, which creates myDataSource.
			if((mySerializedServiceName!=null) && (mySerializedServiceName!="") && (mySerializedPageID>0)) {
				myDataSource.SetServiceAndPageID(mySerializedServiceName, mySerializedPageID);
			}
		}

		/// <summary>
		/// Reads the values in the same order Serialize writes them. A named theme is looked up by
		/// name and falls back to the default theme if no theme has that name.
		/// </summary>
		public void Deserialize(IFormatter formatter, System.IO.Stream stream) {
			HierarchicalReadAdapter har = new HierarchicalReadAdapter(formatter, stream);
			try {
				bool isNamedTheme = (bool)har.Deserialize();
				if(isNamedTheme) {
					String themeName = (string)har.Deserialize();
					myProps = FpThemeRecordCollection.Instance[themeName];
					if(myProps==null) {
						myProps = FpThemeRecordCollection.Instance.DefaultTheme;
					}
				}
				else {
					this.myProps = (FpThemeRecord)har.Formatter.Deserialize();
				}
				this.mySerializedServiceName = (string)har.Formatter.Deserialize();
				this.mySerializedPageID = (uint)har.Formatter.Deserialize();
				// IsSnapshot is optional: a stream whose next node has another name leaves the
				// snapshot default at true.
				if(har.Formatter.PeekNodeName()=="IsSnapshot") {
					base.ProxyKit.IsSnapshot_Default = (bool)har.Formatter.Deserialize();
				}
				else {
					base.ProxyKit.IsSnapshot_Default = true;
				}
			}
				//	gracefully handle no properties/serialization error - just use default values
			catch {
				myProps = FpThemeRecordCollection.Instance.DefaultTheme;
			}
		}

		/// <summary>
		/// Writes the theme (by name only if it is named, otherwise the whole record), then the
		/// service, the page ID and the snapshot flag, in the order Deserialize reads them.
		/// </summary>
		public void Serialize(IFormatter formatter, System.IO.Stream stream) {
			HierarchicalWriteAdapter haw = new HierarchicalWriteAdapter(formatter, stream);
			haw.Serialize(myProps.IsNamed, "IsNamedTheme");
			if(myProps.IsNamed) {
				haw.Serialize(myProps.Name, "ThemeName");
			}
			else {
				haw.Serialize(myProps, "Theme");
			}
			//	write rest of custom part
			haw.Serialize(myDataSource.CurrentServiceName, "Service");
			// An empty current page ID is written as 0, which the restoring constructor treats as
			// "no page".
			haw.Serialize(myDataSource.CurrentFixedPageID!="" ? uint.Parse(myDataSource.CurrentFixedPageID) : 0, "PageID");
			haw.Serialize(base.ProxyKit.IsSnapshot_Default, "IsSnapshot");
			haw.Flush();	
		}

		/// <summary>
		/// Shared setup for both constructors. The order is: toolbar, data source with its
		/// handlers, then the View menu and the theme subscriptions.
		/// </summary>
		private void CommonInit() {
			Caption = "Fixed Pages";
			BuildToolbar();

			myDataSource = new FixedPagesDataSource(LocalKit);
			myDataSource.ServicesListUpdated += new VoidFunction(this.OnServicesListUpdated);
			myDataSource.FirstStoryArrived += new StoryArrived(this.OnFirstStoryArrived);
			myDataSource.NewStoryArrived += new VoidFunction(this.OnNewStoryArrived);
			myDataSource.CollectionMessage += new CollectionRetrievalMessage(this.OnCollectionMessage);
			// Handlers are attached before Init, so any of these events raised during Init reach
			// this form.
			myDataSource.Init();

			myFixedPagesDisplayControl.DataSource = myDataSource;

			// The View submenu is rebuilt on each popup so its check marks match the current
			// theme.
			MenuItem viewMenu = new MenuItem("&View", this.GetViewMenuItems());
			viewMenu.Popup+=new EventHandler(this.OnViewMenuPopup);
			this.myTopLevelMenuItems = new MenuItem[] {viewMenu};
			// The singleton's events hold references to this form. Dispose removes these three
			// handlers.
			FpThemeRecordCollection.Instance.ThemeApply += new FpThemeRecordCollection.ApplyToEventHandler(OnThemeApply);
			FpThemeRecordCollection.Instance.ThemeChanged += new FpThemeDelegate(OnThemeChanged);
			FpThemeRecordCollection.Instance.ThemeDeleted += new FpThemeDelegate(OnThemeDeleted);
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				GC.SuppressFinalize(this);
			}
			if( disposing ) {
				// Unsubscribing with new delegate instances works because delegate equality
				// compares the target and the method.
				FpThemeRecordCollection.Instance.ThemeApply -= new FpThemeRecordCollection.ApplyToEventHandler(OnThemeApply);
				FpThemeRecordCollection.Instance.ThemeChanged -= new FpThemeDelegate(OnThemeChanged);
				FpThemeRecordCollection.Instance.ThemeDeleted -= new FpThemeDelegate(OnThemeDeleted);
				if(myDataSource!=null) {
					myDataSource.Dispose();
					myDataSource = null;
				}
				foreach(MenuItem mi in myTopLevelMenuItems) {
					mi.Dispose();
				}
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Caption = "FixedPagesForm";
			this.ClientSize = new System.Drawing.Size(400, 302);
			this.Name = "FixedPagesForm";
			this.Text = "Fixed Pages";

		}
		#endregion

		/// <summary>
		/// Creates the nine toolbar proxies by identifier and wires their events. The service combo
		/// stays disabled until OnServicesListUpdated fills it.
		/// </summary>
		private void BuildToolbar() {
			myServiceCombo = new ToolbarTextComboBoxProxy("FixedPagesServiceComboBox");
			myPageNumberCombo = new ToolbarTextComboBoxProxy("FixedPageNumberComboBox");
			myGoButton = new ToolbarButtonProxy("FixedPageNumberGoButton");
			myPreviousPageButton = new ToolbarButtonProxy("PreviousPageButton");
			myNextPageButton = new ToolbarButtonProxy("NextPageButton");
			myBackButton = new ToolbarButtonProxy("GoBackButton");
			myForwardButton = new ToolbarButtonProxy("GoForwardButton");
			mySnapshotToggleButton = new ToolbarButtonProxy("SnapshotToggleButton");
			mySnapshotRefreshButton = new ToolbarButtonProxy("SnapshotRefreshButton");
			myProxies = new IToolbarItemProxy[] { myServiceCombo, myPageNumberCombo, myGoButton,
													myPreviousPageButton, myNextPageButton, myBackButton,
													myForwardButton, mySnapshotToggleButton, mySnapshotRefreshButton };

			myServiceCombo.EnterKeyPressed += new EventHandler(this.OnServiceComboEnterKeyPressed);
			myServiceCombo.SelectedIndexChanged += new EventHandler(this.OnServiceComboSelectedIndexChanged);
			myServiceCombo.Enabled = false;

			myPageNumberCombo.EnterKeyPressed += new EventHandler(this.OnPageNumberComboEnterKeyPressed);
			myPageNumberCombo.TextChanged += new EventHandler(this.OnPageNumberComboTextChanged);
			myPageNumberCombo.KeyPress += new KeyPressEventHandler(this.OnPageNumberComboKeyPress);

			myGoButton.Click += new EventHandler(this.OnGoButtonClick);
			myPreviousPageButton.Click += new EventHandler(this.OnPreviousPageButtonClick);
			myNextPageButton.Click += new EventHandler(this.OnNextPageButtonClick);
			// Double clicks go to the same handlers as clicks, so each click of a fast pair moves
			// one page.
			myPreviousPageButton.DoubleClick += new EventHandler(this.OnPreviousPageButtonClick);
			myNextPageButton.DoubleClick += new EventHandler(this.OnNextPageButtonClick);
			myBackButton.Click += new EventHandler(this.OnBackButtonClick);
			myForwardButton.Click += new EventHandler(this.OnForwardButtonClick);
			// The toggle starts from the snapshot default, and CheckedChanged writes any later
			// change back to that default.
			mySnapshotToggleButton.Checked = this.ProxyKit.IsSnapshot_Default;
			mySnapshotToggleButton.Click+=new EventHandler(OnSnapshotToggleButton_Click);
			mySnapshotToggleButton.CheckedChanged += new EventHandler(OnSnapshotToggleButton_CheckedChanged);
			mySnapshotRefreshButton.Click+=new EventHandler(OnSnapshotRefreshButton_Click);
			// Runs while myDataSource is still null, so every navigation and snapshot button
			// starts disabled.
			UpdateToolbarEnablements();
		}

		public override void onActivate(Form parent) {
			if(myFixedPagesDisplayControl!=null) {
				myFixedPagesDisplayControl.Focus();
			}
		}
		
		public override void onDeactivate(Form parent) {
		}

		public override void DoDefaultInit() {
		}
		
		/// <summary>
		/// Index 0 of the service combo is the "&lt;Select a service&gt;" placeholder, so only an
		/// index above 0 enables the page combo. Go also needs non-empty page text: service at
		/// index 2 with text "" gives Go disabled, and with "101" gives Go enabled.
		/// </summary>
		private void UpdateToolbarEnablements() {
			if(myServiceCombo.SelectedIndex > 0) {
				myPageNumberCombo.Enabled = true;
				if(myPageNumberCombo.Text != "") { 
					myGoButton.Enabled = true;
				}
				else { myGoButton.Enabled = false; }
			}
			else {
				myGoButton.Enabled = false;
				myPageNumberCombo.Enabled = false;
			}
			if(myDataSource!=null) {
				myNextPageButton.Enabled = myDataSource.HasNextPage;
				myPreviousPageButton.Enabled = myDataSource.HasPreviousPage;
				myForwardButton.Enabled = myDataSource.HasPageForward;
				myBackButton.Enabled = myDataSource.HasPageBack;
				// Snapshot controls apply only to dynamic pages, and Refresh also requires the
				// toggle to be checked.
				mySnapshotToggleButton.Enabled = myFixedPagesDisplayControl.IsDynamicPage;
				mySnapshotRefreshButton.Enabled = myFixedPagesDisplayControl.IsDynamicPage && mySnapshotToggleButton.Checked;
			}
			else {
				myNextPageButton.Enabled = false;
				myPreviousPageButton.Enabled = false;
				myForwardButton.Enabled = false;
				myBackButton.Enabled = false;
				mySnapshotToggleButton.Enabled = false;
				mySnapshotRefreshButton.Enabled = false;
			}
		}

		/// <summary>
		/// The service name is the combo text before its first space; for an entry "XYZ Something"
		/// that is "XYZ".
		/// </summary>
		private void OnGoButtonClick(object sender, System.EventArgs e) {
			string svcname = myServiceCombo.Text.Substring(0, myServiceCombo.Text.IndexOf(" "));
			uint pgnum = 0;
			// uint.Parse throws on text that is not a number and on values above 4294967295.
			// Either case shows the message, selects the text and leaves the current page
			// unchanged.
			try {
				pgnum = uint.Parse(myPageNumberCombo.Text);
			}
			catch {
				MessageBox.Show("Invalid page number: "+myPageNumberCombo.Text+"\nPage number must be a positive integer.", 
								"Invalid Page Number", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				myPageNumberCombo.SelectAll();
				myPageNumberCombo.Focus();
				return;
			}
			myDataSource.SetServiceAndPageID(svcname, pgnum);
			// The caption uses the names the data source now reports, not the raw combo text.
			Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
						myDataSource.CurrentFixedPageID;
			myFixedPagesDisplayControl.Focus();
		}

		/// <summary>
		/// Enter triggers Go only when Go is enabled, meaning a real service is selected and the
		/// page text is non-empty.
		/// </summary>
		private void OnServiceComboEnterKeyPressed(object sender, EventArgs e) {
			if(myGoButton.Enabled) {
				OnGoButtonClick(null, null);
			}
		}
		
		private void OnPageNumberComboEnterKeyPressed(object sender, EventArgs e) {
			if(myGoButton.Enabled) {
				OnGoButtonClick(null, null);
			}
		}
		
		/// <summary>
		/// Selecting a real service loads that service's page-number history into the page combo.
		/// </summary>
		private void OnServiceComboSelectedIndexChanged(object sender, EventArgs e) {
			UpdateToolbarEnablements();
			if(myServiceCombo.SelectedIndex > 0) {
				string name = myServiceCombo.Text.Substring(0, myServiceCombo.Text.IndexOf(" "));
				myPageNumberCombo.StringHistory = myDataSource.GetStringHistoryFor(name);
			}
		}
		
		private void OnPageNumberComboTextChanged(object sender, EventArgs e) {
			UpdateToolbarEnablements();
		}
		
		/// <summary>
		/// Blocks printable characters other than digits; control characters such as Backspace
		/// still get through.
		/// </summary>
		private void OnPageNumberComboKeyPress(object sender, KeyPressEventArgs e) {
			if(!Char.IsControl(e.KeyChar) && ((e.KeyChar < '0') || (e.KeyChar > '9'))) {
				e.Handled = true;
			}
		}
		
		public override MenuItem[] TopLevelMenuItems {
			get {
				return myTopLevelMenuItems;
			}
		}


		/// <summary>
		/// Replaces the submenu's items with newly built ones on each popup.
		/// </summary>
		private void OnViewMenuPopup(object sender, EventArgs e) {
			MenuItem mi = (MenuItem)sender;
			mi.MenuItems.Clear();
			mi.MenuItems.AddRange(GetViewMenuItems());
		}
		
		private MenuItem[] GetViewMenuItems() {

			MenuItem scrMenu = new MenuItem("&Scrollbars", new EventHandler(this.OnMenuScrollbars));
			scrMenu.Checked = myProps.ShowScrollbars;
			
			MenuItem flasher = new MenuItem("&Flash On Update", new EventHandler(this.OnMenuIsFlashing));
			flasher.Checked = myProps.FlashOnUpdate;
		
			MenuItem propsMenu = new MenuItem("Display Settings", new EventHandler(this.OnMenuProperties));
			
			return  new MenuItem[] {scrMenu,flasher,new MenuItem("-"),propsMenu};
		}

		/// <summary>
		/// Builds the context menu anew on each request. It holds the navigation items, the
		/// scrollbar and flash toggles, copy items when a complete story is shown, the shared form
		/// items if there are any, and finally Display Settings.
		/// </summary>
		private MenuItem[] GetPopupMenuItems() {
					// Display settings
			MenuItem propsMenu = new MenuItem("Display Settings...", new EventHandler(this.OnMenuProperties));
			propsMenu.Enabled = true;

			MenuItem[] chromeItems = AvalancheFormMenuItems.Get( this );
			
			ArrayList result = new ArrayList();

				// Next page
			MenuItem nextPage = new MenuItem("&Next Page",new EventHandler(this.OnNextPageButtonClick));
			nextPage.Enabled = myDataSource.HasNextPage;

				// Prev page
			MenuItem prevPage = new MenuItem("&Previous Page",new EventHandler(this.OnPreviousPageButtonClick));
			prevPage.Enabled = myDataSource.HasPreviousPage;

				// Back
			MenuItem backMenu = new MenuItem("&Back",new EventHandler(this.OnBackButtonClick));
			backMenu.Enabled = myDataSource.HasPageBack;

				// Forward
			MenuItem forwardMenu = new MenuItem("&Forward",new EventHandler(this.OnForwardButtonClick));
			forwardMenu.Enabled = myDataSource.HasPageForward;

			result.AddRange(new MenuItem[] {nextPage,prevPage,backMenu,forwardMenu});

			MenuItem useScrollbarsMenu = new MenuItem("&Scrollbars",new EventHandler(this.OnMenuScrollbars));
			useScrollbarsMenu.Checked = myProps.ShowScrollbars;
			MenuItem isFlashing = new MenuItem("&Flash On Update", new EventHandler(this.OnMenuIsFlashing));
			isFlashing.Checked = myProps.FlashOnUpdate;

			result.AddRange(new MenuItem[] {new MenuItem("-"), useScrollbarsMenu, isFlashing });

			if(myFixedPagesDisplayControl.HasACompleteStory) {
				result.Add(new MenuItem("-"));
				result.Add(new MenuItem("Co&py Entire Story", new EventHandler(this.OnMenuCopyEntireStory)));
				MenuItem copymenu = new MenuItem("Copy &Selection", new EventHandler(this.OnMenuCopySelection));
				copymenu.Enabled = myFixedPagesDisplayControl.HasSomethingSelected;
				result.Add(copymenu);
			}
			if(chromeItems.Length > 0) {
				result.Add(new MenuItem("-"));
				result.AddRange(chromeItems);
			}
			result.Add(new MenuItem("-"));
			result.Add(propsMenu);
			return (MenuItem[])result.ToArray(typeof(MenuItem));
		}

		/// <summary>
		/// The toggle itself is done by ToggleScrollbarsAction so it can be undone.
		/// </summary>
		private void OnMenuScrollbars(object sender, System.EventArgs e) {
			FpThemeRecord newprops = myProps.Clone();
			newprops.ShowScrollbars = !myProps.ShowScrollbars;
			UndoBuffer.Get.Execute(new ToggleScrollbarsAction(this));
		}

		private void OnMenuIsFlashing(object sender, EventArgs e) {
			UndoBuffer.Get.Execute(new ChangeFlashModeAction(this));
		}

		/// <summary>
		/// Copies the headline and body text joined by CRLF. Clipboard failures open the
		/// data-exchange dialog, and any other exception goes to the crash reporter.
		/// </summary>
		private void OnMenuCopyEntireStory(object sender, System.EventArgs e) {
			string headline = (string)myDataSource.CurrentStory[StandardNewsFields.HEADLINE];
			string bodytext = myFixedPagesDisplayControl.GetBodyText();
			try {
				ClipboardWrapper.SetDataObject(headline +"\r\n"+ bodytext, true);
			}
			catch(ClipboardException) {
				DataExchangeExceptionDialog.Execute(this);
			}
			catch(Exception exc) {
				CrashReporter.Instance.ProblemReport(exc);
			}
		}

		private void OnMenuCopySelection(object sender, System.EventArgs e) {
			myFixedPagesDisplayControl.CopySelectionToClipboard();
		}

		/// <summary>
		/// The dialog starts from the current theme, and its ApplyTo callback is
		/// OnApplyPropertiesToHandler.
		/// </summary>
		private void OnMenuProperties(object sender, EventArgs e) {
			using( FpDisplaySettingsDialog dlg = new FpDisplaySettingsDialog(this) ) {
				dlg.ApplyTo = new FpDisplaySettingsDialog.ApplyToHandler(OnApplyPropertiesToHandler);
				FpThemeRecord newprops = myProps.Clone();
				dlg.SetTheme(myProps);
				dlg.ShowDialog( this );
			}
		}
		
		/// <summary>
		/// Collects one ChangeFormDisplaySettingsAction for each FixedPagesForm in the environment
		/// whose theme differs from newcp. They run as a single composite action, so one undo
		/// reverts all of them, and nothing runs if no form differs.
		/// </summary>
		private void OnApplyPropertiesToHandler(AvalancheEnvironmentForms env, FpThemeRecord newcp, bool isChangeDefaultChecked) {
			CompositeAction ca = new CompositeAction("");
			bool changedEm = false;
			bool changedPropTemplate = false;
			foreach( AvalancheForm form in env.FormSet) {
				if(form is FixedPagesForm) {
					FixedPagesForm fpf = form as FixedPagesForm;
					if(!newcp.Equals(fpf.FormProperties)) {
						// Each action clones newcp, so the forms do not end up sharing one record.
						UserAction ua = new ChangeFormDisplaySettingsAction(fpf, newcp);
						ca.AddUserAction(ua);
						changedEm = true;
					}
				}
			}

			if(ca.ActionCount > 0) {
				if(changedPropTemplate) {
					if(changedEm) {
						ca.SetActionName("Change Default and Display Settings For "+env.AvalancheEnvironmentName);
					}
					else {
						ca.SetActionName("Change Default Fixed Pages Display Settings");
					}
				}
				else {
					if(changedEm) {
						ca.SetActionName("Change Display Settings For "+env.AvalancheEnvironmentName);
					}
				}
				UndoBuffer.Get.Execute(ca);
			}
		}

		#region IPrintableHeader implementation
		/// <summary>
		/// The left header shows the current story's service, story number and time labelled GMT,
		/// and the centre shows the one-based page number. Any other position gets an empty string.
		/// </summary>
		public string PrintHeaderText(PrintHeaderTextPosition p) {
			if(p == PrintHeaderTextPosition.Left) {
				return "DalleZo News: "+myDataSource.CurrentStory[StandardNewsFields.SERVICE]+" "+myDataSource.CurrentStory[StandardNewsFields.STORY_NUM]+" "+myDataSource.CurrentStory[StandardNewsFields.TIME]+" (GMT)";
			}
			if(p == PrintHeaderTextPosition.Center) {
				return "Page "+(myCurrentPrintPageIndex+1);
			}
			return "";
		}
		#endregion

		#region IPrintable implementation
		/// <summary>
		/// Printing is offered only while the display control holds a complete story.
		/// </summary>
		public bool HasDataToPrint(WSPrintFlags wsPrintFlags) {
			return myFixedPagesDisplayControl.HasACompleteStory;
		}
		
		public void CreateSnapshot(WSPrintFlags wsPrintFlags) {}
		
		public void DropSnapshot() {}
			
		public void BeginPrint(WSPrintEventArgs e) {
			myCurrentPrintPageIndex = 0;
		}
		
		/// <summary>
		/// Cancels the standard page loop; this form's output is produced by the display control
		/// from ShowCustomPrintDialog.
		/// </summary>
		public void PrintPage(WSPrintPageEventArgs e) {
			e.Cancel = true;
		}
			
		public void EndPrint(WSPrintEventArgs e) {
		}
		#endregion

		/// <summary>
		/// Works on a clone, so later edits never change the template's shared default record.
		/// </summary>
		public void ApplyDefaultProperties() {
			if( myFixedPagesDisplayControl == null ) {
				return;
			}
			myProps = FixedPagesTemplate.DefaultFormProperties.Clone();
			ApplyProperties();
		}

		/// <summary>
		/// Pushes myProps to the display control: the header font and colours come from PageTitle,
		/// and the rest goes through SetBodyTheme. It needs both the display control and myProps to
		/// be non-null, and the undo actions call it after replacing FormProperties.
		/// </summary>
		private void ApplyProperties() {
			myFixedPagesDisplayControl.HeaderFont = myProps.PageTitle.Font.CreateFont();
			myFixedPagesDisplayControl.ForeColor = myProps.PageTitle.ColorPair.Fg;
			myFixedPagesDisplayControl.BackColor = myProps.PageTitle.ColorPair.Bg;

			myFixedPagesDisplayControl.SetBodyTheme(myProps);
		}

		protected override void OnGotFocus(EventArgs e) {
			if(myFixedPagesDisplayControl!=null) {
				myFixedPagesDisplayControl.Focus();
			}
		}

		#region IToolbarSource Members
		public override IToolbarItemProxy[] GetToolbarItemProxies() {
			return myProxies;
		}
		#endregion

		/// <summary>
		/// Rebuilds the service list with the placeholder at index 0. If a service was restored, it
		/// then selects the first entry that starts with the saved name and puts the saved page ID
		/// into the page combo.
		/// </summary>
		private void OnServicesListUpdated() {
			myServiceCombo.Items_Clear();
			myServiceCombo.Items_Add("<Select a service>");
			myServiceCombo.Items_AddRange(myDataSource.Services);
			myServiceCombo.SelectedIndex = 0;
			myServiceCombo.FitOptimalSize();
			myServiceCombo.Enabled = true;
			if(mySerializedServiceName!="") {
				foreach (string s in myServiceCombo.Items) {
					if (s.StartsWith(mySerializedServiceName)) {
						myServiceCombo.SelectedItem = s;
						myPageNumberCombo.Text = mySerializedPageID.ToString();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Converts the name to invariant upper case and adds a space, so "abc" matches "ABC ..."
		/// but not "ABCD ...". Returns false when no entry matches.
		/// </summary>
		private bool SetServiceNameInCombo(String curSvcName) {
			string svcstarter = curSvcName.ToUpper(System.Globalization.CultureInfo.InvariantCulture) + " ";
			foreach(string s in myServiceCombo.Items) {
				if (s.StartsWith(svcstarter)) {
					myServiceCombo.SelectedItem = s;
					return true;
				}
			}
			return false;
		}
			
		/// <summary>
		/// Shows the first story and puts its time in the caption.
		/// </summary>
		private void OnFirstStoryArrived(NewsStory story) {
			myFixedPagesDisplayControl.SetStory(story);
			Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
				myDataSource.CurrentFixedPageID + " " + myDataSource.CurrentStory[StandardNewsFields.TIME].ToString();
			UpdateToolbarEnablements();
		}
		
		/// <summary>
		/// If the user was on the last page, the view follows to the new last page. If the data
		/// source then reports position 1, the form moves one page on through the Next handler, and
		/// it ends by flashing the display.
		/// </summary>
		private void OnNewStoryArrived() {
			if(myDataSource.WasOnLastPage) {
				if(myDataSource.GoToLastPage()) {
					myFixedPagesDisplayControl.SetStory(myDataSource.CurrentStory);
					Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
						myDataSource.CurrentFixedPageID + " " + myDataSource.CurrentStory[StandardNewsFields.TIME].ToString();
				}
			}
			if(myDataSource.CurrentStoryPosition == 1) {
				OnNextPageButtonClick(null, null);
			}
			UpdateToolbarEnablements();
			myFixedPagesDisplayControl.Flash();
		}
			
		private void OnCollectionMessage(String message) {
			myFixedPagesDisplayControl.SetMessage(message);
		}
		
		/// <summary>
		/// The display and caption change only when the data source actually moved.
		/// </summary>
		private void OnPreviousPageButtonClick(object sender, System.EventArgs e) {
			if(myDataSource.GoToPreviousPage()) {
				myFixedPagesDisplayControl.SetStory(myDataSource.CurrentStory);
				Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
					myDataSource.CurrentFixedPageID + " " + myDataSource.CurrentStory[StandardNewsFields.TIME].ToString();
				UpdateToolbarEnablements();
			}
		}
					
		private void OnNextPageButtonClick(object sender, System.EventArgs e) {
			if(myDataSource.GoToNextPage()) {
				myFixedPagesDisplayControl.SetStory(myDataSource.CurrentStory);
				Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
					myDataSource.CurrentFixedPageID + " " +
					myDataSource.CurrentStory[StandardNewsFields.TIME].ToString();
				UpdateToolbarEnablements();
			}
		}

		/// <summary>
		/// An empty service means the current one. The page text is set even when the service is
		/// not found in the combo, in which case the link is ignored.
		/// </summary>
		private void OnLinkToPage(uint pageID, string service) {
			myPageNumberCombo.Text = pageID.ToString();

			if( service == null || service.Length == 0 ) {
				service = myDataSource.CurrentServiceName;
			}
			
			if( !SetServiceNameInCombo( service ) ) {
				return;
			}

			myDataSource.SetServiceAndPageID( service, pageID );
			Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
						myDataSource.CurrentFixedPageID;
		}

		private void OnLinkRequested(string link) {
			this.FireLinkRequest(link);
		}

		/// <summary>
		/// A digit typed in the display starts a new page number with the caret after it. Any other
		/// character selects the first service whose first letter matches, ignoring case; the
		/// placeholder starts with '&lt;', so letters never select it.
		/// </summary>
		private void OnAlNumPressed(char chr) {
			if( Char.IsDigit( chr ) ) {
				if(!myPageNumberCombo.Enabled) { return; }
				myPageNumberCombo.Focus();
				myPageNumberCombo.Text = chr.ToString();
				myPageNumberCombo.SelectionStart = 1;
				UpdateToolbarEnablements();
			}
			else {
				if(!myServiceCombo.Enabled) { return; }
				myServiceCombo.Focus();
				foreach(string s in myServiceCombo.Items) {
					if(Char.ToUpper(s[0]) == Char.ToUpper(chr)) {
						myServiceCombo.SelectedItem = s;
						break;
					}
				}
			}
		}

		private void OnIsDynamicPageChanged(object sender, EventArgs e) {
			UpdateToolbarEnablements();
		}

		/// <summary>
		/// Called through GoToAction. After a successful move it syncs the combos with the page now
		/// shown.
		/// </summary>
		internal void GoBack() {
			if(myDataSource.GoBack()) {
				Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
					myDataSource.CurrentFixedPageID + " " + myDataSource.CurrentStory[StandardNewsFields.TIME].ToString();
				UpdateToolbarEnablements();
				foreach(string s in myServiceCombo.Items) {
					if(s.StartsWith(myDataSource.CurrentServiceName)) {
						myServiceCombo.SelectedItem = s;
						myPageNumberCombo.Text = myDataSource.CurrentFixedPageID;
						break;
					}
				}
			}
		}
                
		internal void GoForward() {
			if(myDataSource.GoForward()) {
				Caption = "Fixed Pages " + myDataSource.CurrentServiceName + " " +
					myDataSource.CurrentFixedPageID + " " + myDataSource.CurrentStory[StandardNewsFields.TIME].ToString();
				UpdateToolbarEnablements();
				foreach(string s in myServiceCombo.Items) {
					if(s.StartsWith(myDataSource.CurrentServiceName)) {
						myServiceCombo.SelectedItem = s;
						myPageNumberCombo.Text = myDataSource.CurrentFixedPageID;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Back and Forward run through the undo buffer, and GoToAction undoes each with the
		/// opposite move.
		/// </summary>
		private void OnBackButtonClick(object sender, EventArgs e) {
			UndoBuffer.Get.Execute(new GoToAction(this, true));
		}

		private void OnForwardButtonClick(object sender, EventArgs e) {
			UndoBuffer.Get.Execute(new GoToAction(this, false));
		}
		
		/// <summary>
		/// Used by the undo actions and by OnApplyPropertiesToHandler to compare and replace this
		/// form's theme.
		/// </summary>
		internal FpThemeRecord FormProperties {
			get { return myProps; }
			set { myProps = value; }
		}

		/// <summary>
		/// Detaches the browser when a visible form is being hidden. It attaches the browser only
		/// when the form is shown with a handle already created and an MDI parent set.
		/// </summary>
		protected override void SetVisibleCore(bool becomeVisible) {
			if(Visible && !becomeVisible) {
				myFixedPagesDisplayControl.DetachBrowser();
			}
			else if( becomeVisible && IsHandleCreated && MdiParent != null ) {
				myFixedPagesDisplayControl.AttachBrowser();
			}
			base.SetVisibleCore( becomeVisible );
		}

		/// <summary>
		/// Printing is handed to the display control, and Cancel is returned in place of a dialog
		/// result.
		/// </summary>
		public DialogResult ShowCustomPrintDialog( PrintDocument doc ) {
			myFixedPagesDisplayControl.DoPrint();
			return DialogResult.Cancel;
		}

		public DialogResult ShowCustomPrintOptionsDialog( PrintDocument doc ) {
			myFixedPagesDisplayControl.DoPrintPreview();
			return DialogResult.Cancel;
		}

		/// <summary>
		/// A null Form means the theme applies to every form. Each form then runs its own undoable
		/// change.
		/// </summary>
		private void OnThemeApply(object sender, FpThemeRecordCollection.ApplyToArgs args) {
			if(args.Form == null || args.Form == this) {
				UndoBuffer.Get.Execute(new ChangeFormDisplaySettingsAction(this, args.Theme));
			}
		}

		/// <summary>
		/// A named theme is fetched again from the collection by name, so the form uses the
		/// collection's record.
		/// </summary>
		private void OnThemeChanged(FpThemeRecordCollection source, String themeName) {
			if(myProps.IsNamed && myProps.Name==themeName) {
				myProps = FpThemeRecordCollection.Instance[themeName];
				ApplyProperties();
			}
		}

		/// <summary>
		/// Clears the name on the form's current record and reapplies it, leaving the other
		/// settings as they are.
		/// </summary>
		private void OnThemeDeleted(FpThemeRecordCollection source, String themeName) {
			if(myProps.IsNamed && myProps.Name==themeName) {
				myProps.Name = "";
				ApplyProperties();
			}
		}

		private void OnSnapshotToggleButton_Click(object sender, EventArgs e) {
		}

		/// <summary>
		/// Stores the new state as the snapshot default and updates whether Refresh is enabled.
		/// </summary>
		private void OnSnapshotToggleButton_CheckedChanged(object sender, EventArgs e) {
			this.ProxyKit.IsSnapshot_Default = mySnapshotToggleButton.Checked;
			UpdateToolbarEnablements();
		}

		private void OnSnapshotRefreshButton_Click(object sender, EventArgs e) {
			this.ProxyKit.Refresh();
		}

		#region UserAction classes
		/// <summary>
		/// Clones the new and old themes at construction. Perform and undo each assign a fresh
		/// clone, so later edits to the form's record cannot change the saved states.
		/// </summary>
		[Serializable]
		class ChangeFormDisplaySettingsAction : UserAction, UndoAction {
			[SerializeReferenceOnly] FixedPagesForm myFPForm;
			FpThemeRecord myNewProps;
			FpThemeRecord myOldProps;

			public ChangeFormDisplaySettingsAction(FixedPagesForm form, FpThemeRecord newprops) {
				myFPForm = form;
				myNewProps = newprops.Clone();
				myOldProps = form.FormProperties.Clone();
			}

			#region UserAction Members
			public string GetActionName() { return "Fixed Pages Display Settings"; }
			public UndoAction PerformUserAction() {
				myFPForm.FormProperties = myNewProps.Clone();
				myFPForm.ApplyProperties();
				return this;
			}
			#endregion

			#region UndoAction Members
			public UserAction PerformUndoAction() {
				myFPForm.FormProperties = myOldProps.Clone();
				myFPForm.ApplyProperties();
				return this;
			}
			#endregion
		}

		/// <summary>
		/// Perform and undo both flip ShowScrollbars on a clone, so each undoes the other.
		/// </summary>
		[Serializable]
		class ToggleScrollbarsAction : UserAction, UndoAction {
			[SerializeReferenceOnly] FixedPagesForm myFPForm;

			public ToggleScrollbarsAction(FixedPagesForm form) { myFPForm = form; }

			#region UserAction Members
			public string GetActionName() { return "Toggle Scrollbars"; }
			public UndoAction PerformUserAction() {
				FpThemeRecord newprops = myFPForm.FormProperties.Clone();
				newprops.ShowScrollbars = !newprops.ShowScrollbars;
				myFPForm.FormProperties = newprops;
				myFPForm.ApplyProperties();
				return this;
			}
			#endregion

			public UserAction PerformUndoAction() {
				FpThemeRecord newprops = myFPForm.FormProperties.Clone();
				newprops.ShowScrollbars = !newprops.ShowScrollbars;
				myFPForm.FormProperties = newprops;
				myFPForm.ApplyProperties();
				return this;
			}
		}

		/// <summary>
		/// Stores the old and new flash values when created, so undo restores the exact earlier
		/// value.
		/// </summary>
		[Serializable]
		class ChangeFlashModeAction : UserAction, UndoAction {
			[SerializeReferenceOnly] FixedPagesForm myFPForm;
			bool myOldMode;
			bool myNewMode;

			public ChangeFlashModeAction(FixedPagesForm form) {
				myFPForm = form;
				myOldMode = myFPForm.FormProperties.FlashOnUpdate;
				myNewMode = !myOldMode;
			}

			#region UserAction Members
			public string GetActionName() { return "Change Flash On Update Mode"; }
			public UndoAction PerformUserAction() {
				FpThemeRecord fp = myFPForm.FormProperties.Clone();
				fp.FlashOnUpdate = myNewMode;
				myFPForm.FormProperties = fp;
				myFPForm.ApplyProperties();
				return this;
			}
			#endregion

			#region UndoAction Members
			public UserAction PerformUndoAction() {
				FpThemeRecord fp = myFPForm.FormProperties.Clone();
				fp.FlashOnUpdate = myOldMode;
				myFPForm.FormProperties = fp;
				myFPForm.ApplyProperties();
				return this;
			}
			#endregion
		}

		/// <summary>
		/// Undoing Back moves forward and undoing Forward moves back, using the form's own history
		/// methods.
		/// </summary>
		[Serializable]
		class GoToAction : UserAction, UndoAction {
			[SerializeReferenceOnly] FixedPagesForm myFPForm;
			bool myGoBack;
			public GoToAction(FixedPagesForm form, bool back) {
				myFPForm = form;
				myGoBack = back;
			}

			#region UserAction Members
			public string GetActionName() { return myGoBack ? "Back" : "Forward"; }
			public UndoAction PerformUserAction() {
				if(myGoBack) {
					myFPForm.GoBack();
				}
				else {
					myFPForm.GoForward();
				}
				return this;
			}
			#endregion

			#region UndoAction Members
			public UserAction PerformUndoAction() {
				if(myGoBack) {
					myFPForm.GoForward();
				}
				else {
					myFPForm.GoBack();
				}
				return this;
			}
			#endregion
		}
		#endregion
	}
}
