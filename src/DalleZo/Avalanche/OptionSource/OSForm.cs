/*
 * Hosts a tab control whose pages are position pages (OSTabPage), summary pages (OSSummaryTabPage)
 * and OptionWorks pages (OptionWorksTabPage), each wrapping a control that exposes an
 * IOSDataSource. User edits to the tab set (add, clone, delete, rename, drag, select, hide tabs,
 * import) are wrapped in nested undo action classes, run through UndoBuffer.Get.Execute, which
 * call back into the form's private methods. Whenever position pages change, UpdateSummaryTabs
 * hands the current position list to every summary page. Serialize writes a named header followed
 * by each page with a kind marker, and Deserialize reads that layout as well as one without the
 * IsMultiSummary node. Printing either delegates to the active page or chains through every page's
 * data source in turn.
 */
using System;
using System.Drawing;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SystemAlias = System;

using Crownwood.Magic.Controls;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.Printing;


using LorleZo;

using DalleZo.Avalanche.OptionSourceAnalytics;

namespace DalleZo.Avalanche.OptionSource
{
	public class OSForm : AvalancheFormBase, IPrintable, DomObjectContainer, IToolbarSource
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		
		#region Private fields

		/// <summary>
		/// Every page in this control is cast to OSTabPageBase, so only pages deriving from it may
		/// be added.
		/// </summary>
		private Crownwood.Magic.Controls.TabControl myTabControl;
		/// <summary>
		/// Receives AlNumPressed events from each position page's control, and activate/deactivate
		/// notices as the selection moves.
		/// </summary>
		private OSToolbar myToolbar = new OSToolbar();
		private ViewSymbolMenuItems myViewSymbolMenuItemsDelegate;
		/// <summary>
		/// Naming counters for new Position, Summary and OptionWorks tabs; each is incremented on
		/// add, decremented on undo and saved with the form, so names keep increasing across
		/// sessions.
		/// </summary>
		private int myNewTabCounter;
		private int myNewSummaryTabCounter;
		private int myNewOptionWorksTabCounter;
		/// <summary>
		/// Page that was selected after the last SelectionChanged; its control is deactivated on
		/// the toolbar at the next change, and it is cleared when that page is deleted.
		/// </summary>
		private OSTabPageBase myPrvSelPage;
		/// <summary>
		/// Print-all state: the data sources captured by BeginPrint and the index of the one
		/// currently printing, -1 until a print-all run starts.
		/// </summary>
		private IOSDataSource[] myPrintDataSources;
		private int myPrintDataSourceIndex = -1;
		/// <summary>
		/// While false, selection changes are not recorded as undo actions; setSelectedTab clears
		/// it around programmatic selection.
		/// </summary>
		private bool myShouldUndoSelectTab;
		#endregion

		#region Construction
		public OSForm(FormTemplate template, Kit kit)
		{
			InitializeComponent();
			myTemplate = template;
			// The form works on a local kit built from the passed kit; all pages are created
			// against LocalKit.
			CreateLocalKit(kit);
			ProxyKit.IsSnapshot_Default = false;
			ProxyKit.IsSnapshot_ForceDefault = true;
			myViewSymbolMenuItemsDelegate = null;

			// Starts with a single position tab; the counter goes from 0 to 1, so its title is
			// "Position-1".
			addNewTab();
			setSelectedTab(0);
			myShouldUndoSelectTab = true;
		}
		#endregion Construction

		/// <summary>
		/// Returns false and changes nothing when the active data source is null or is not an
		/// OSDataSource.
		/// </summary>
		internal bool SetSearchQuery(string srchQuery)
		{
			var ds = ActiveDataSource as OSDataSource;
			if (ds != null) { ds.SrchQuery = srchQuery; return true; }
			return false;
		}

		#region DomObjectContainer Members
		/// <summary>
		/// Each page's control is keyed by its tab index as a string; OptionWorks pages contribute
		/// nothing.
		/// </summary>
		public void GetDomSubObjects(DomObjectCollection collection)
		{
			for (int i = 0; i < myTabControl.TabPages.Count; i++)
			{
				OSTabPageBase tb = (OSTabPageBase)myTabControl.TabPages[i];
				if (tb is OSTabPage)
				{
					collection.Add(i.ToString(), (tb as OSTabPage).OSControl);
				}
				else if (tb is OSSummaryTabPage)
				{
					collection.Add(i.ToString(), (tb as OSSummaryTabPage).OSSummaryControl);
				}
			}
		}
		#endregion

		/// <summary>
		/// Position pages in tab order, excluding summary and OptionWorks pages; an empty list
		/// yields an empty typed array.
		/// </summary>
		public OSTabPage[] OSTabPages
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (OSTabPageBase otpb in myTabControl.TabPages)
				{
					if (otpb is OSTabPage)
						list.Add(otpb);
				}
				return (OSTabPage[])list.ToArray(typeof(OSTabPage));
			}
		}

		public OSControl[] OSControls
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (OSTabPageBase otpb in myTabControl.TabPages)
				{
					if (otpb is OSTabPage)
						list.Add((otpb as OSTabPage).OSControl);
				}
				return (OSControl[])list.ToArray(typeof(OSControl));
			}
		}

		public OSSummaryTabPage[] OSSummaryTabPages
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach (OSTabPageBase otpb in myTabControl.TabPages)
				{
					if (otpb is OSSummaryTabPage)
						list.Add(otpb);
				}
				return (OSSummaryTabPage[])list.ToArray(typeof(OSSummaryTabPage));
			}
		}

		#region IPrintable Members

		/// <summary>
		/// In print-all mode the form has data when any one data source has data; otherwise only
		/// the active page is asked.
		/// </summary>
		public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
		{
			if (wsPrintFlags.IsPrintAll)
			{
				foreach (IOSDataSource ds in AllDataSources)
				{
					if (ds.HasDataToPrint(wsPrintFlags))
						return true;
				}
				//no data source has data to print
				return false;
			}
			else
				return ActiveDataSource.HasDataToPrint(wsPrintFlags);
		}


		/// <summary>
		/// Starts printing the source at myPrintDataSourceIndex, moving forward past sources with
		/// no data or whose BeginPrint cancels, and returns false once the index runs past the end.
		/// Example: sources [A without data, B with data] from index 0: A is skipped, the index
		/// becomes 1 and B begins, returning true.
		/// </summary>
		private bool beginPrintCurDataSource()
		{
			if (myPrintDataSources == null)
				return false;
			while (true)
			{
				if (myPrintDataSourceIndex < 0 || myPrintDataSourceIndex >= myPrintDataSources.Length)
					return false;
				IOSDataSource ds = myPrintDataSources[myPrintDataSourceIndex];
				var wsArgs = new WSPrintEventArgs();
				wsArgs.WSPrintFlags.IsPrintAll = true;
				if (ds.HasDataToPrint(wsArgs.WSPrintFlags))
				{
					ds.BeginPrint(wsArgs, false);
					if (!wsArgs.Cancel)
						return true;
				}
				//probably does not have data to print
				myPrintDataSourceIndex++;
			}
		}

		/// <summary>
		/// Resets to the first source; called once per print-all run from BeginPrint.
		/// </summary>
		private bool beginPrintFirstDataSource()
		{
			myPrintDataSourceIndex = 0;
			return beginPrintCurDataSource();
		}
		
		private bool beginPrintNextDataSource()
		{
			myPrintDataSourceIndex++;
			return beginPrintCurDataSource();
		}

		/// <summary>
		/// Ends the current source with print-all flags; indexes myPrintDataSources, so a print-all
		/// run must have begun.
		/// </summary>
		private void endPrintCurDataSource()
		{
			var wsArgs = new WSPrintEventArgs();
			wsArgs.WSPrintFlags.IsPrintAll = true;
			IOSDataSource ds = myPrintDataSources[myPrintDataSourceIndex];
			ds.EndPrint(wsArgs);
		}

		/// <summary>
		/// Prints one page from the current source; a source that cancels is treated as finished
		/// and the next one is begun and asked again, with Cancel cleared. When a page completes a
		/// source, that source is ended and the next begun, and HasMorePages is forced to true so
		/// the print loop requests another page for it. Returns false when no source is left.
		/// </summary>
		private bool printNextPageCurDataSource(WSPrintPageEventArgs e)
		{
			while (true)
			{
				IOSDataSource ds = myPrintDataSources[myPrintDataSourceIndex];
				ds.PrintPage(e);
				if (!e.Cancel) break;
				//nothing more to print in this data source
				if (!beginPrintNextDataSource())
					return false; //no more data sources
				e.Cancel = false;
			}
			if (!e.HasMorePages)
			{
				endPrintCurDataSource();
				if (!beginPrintNextDataSource())
					return false;
				e.HasMorePages = true; //let the next one print it
			}
			return true;
		}

		/// <summary>
		/// Print-all captures AllDataSources once and cancels the whole job when no source can
		/// begin; otherwise only the active source prints.
		/// </summary>
		public void BeginPrint(WSPrintEventArgs e)
		{
			if (e.WSPrintFlags.IsPrintAll)
			{
				//do print setup for all data sources
				myPrintDataSources = this.AllDataSources;
				e.Cancel = !beginPrintFirstDataSource();
			}
			else
			{
				ActiveDataSource.BeginPrint(e, true);
			}
		}

		public void PrintPage(WSPrintPageEventArgs e)
		{
			if (e.WSPrintFlags.IsPrintAll)
			{
				//print all data sources
				printNextPageCurDataSource(e);
			}
			else
			{
				ActiveDataSource.PrintPage(e);
			}
		}

		/// <summary>
		/// In print-all mode each source is ended inside printNextPageCurDataSource after its last
		/// page, so nothing is left to do here.
		/// </summary>
		public void EndPrint(WSPrintEventArgs e)
		{
			if (e.WSPrintFlags.IsPrintAll)
			{
				return;
			}
			ActiveDataSource.EndPrint(e);
		}

		public void CreateSnapshot(WSPrintFlags wsPrintFlags)
		{
		}

		public void DropSnapshot()
		{
		}

		#endregion IPrintable Members

		private void CheckOwner()
		{
			Form owner = Owner;
		}


		private void CheckParent()
		{
			Control parent = Parent;
		}

		/// <summary>
		/// Pushes the current position-page list into every summary page; called after any change
		/// that adds, removes or alters position pages.
		/// </summary>
		public void UpdateSummaryTabs()
		{
			foreach (OSSummaryTabPage ostp in OSSummaryTabPages)
			{
				ostp.SetOSTabPages(OSTabPages, true);
			}
		}

		#region Serialization
		/// <summary>
		/// Same setup as the other constructor, but the pages come from the stream instead of a
		/// default tab.
		/// </summary>
		public OSForm(FormTemplate template, IFormatter formatter, Stream stream, Kit kit)
		{
			InitializeComponent();
			myTemplate = template;
			CreateLocalKit(kit);
			ProxyKit.IsSnapshot_Default = false;
			ProxyKit.IsSnapshot_ForceDefault = true;
			myViewSymbolMenuItemsDelegate = null;
			Deserialize(formatter, stream);
		}

		/// <summary>
		/// Reads the layout without the IsMultiSummary flag; in it a summary tab can only be the
		/// first page.
		/// </summary>
		void DeserializeLegacy(HierarchicalReadAdapter adapter)
		{
			bool isSummaryTabVisible = (bool)adapter.DeserializeIfNodeName(
					"IsSummaryTabVisible", false);
			bool isExpanded = (bool)adapter.DeserializeIfNodeName(
					"IsExpandedPositions", false);

			// These three values carry no node names, so they must be read in exactly this order.
			int tabCount = (int)adapter.Formatter.Deserialize();
			int tabIndex = (int)adapter.Formatter.Deserialize();
			bool hideTabControl = (bool)adapter.Formatter.Deserialize();

			adapter.Formatter.BeginReadBlock();
			for (int i = 0; i < tabCount; i++)
			{
				// With the summary flag set, page 0 is loaded as the summary and every later page
				// as a position page.
				if (isSummaryTabVisible && i == 0)
					loadSummaryTab(adapter.Formatter, adapter.ReadStream);
				else
					loadTab(adapter.Formatter, adapter.ReadStream);
			}
			adapter.Formatter.EndReadBlock();

			bool isSnapshot;
			// The snapshot flag is optional here and defaults to false when its node is absent.
			if (adapter.Formatter.PeekNodeName() == "IsSnapshot")
			{
				isSnapshot = (bool)adapter.Formatter.Deserialize();
			}
			else
			{
				isSnapshot = false;
			}
			ProxyKit.IsSnapshot_Default = isSnapshot;

			// Selection and summary refresh wait until every page is loaded, so summaries see all
			// position pages.
			setSelectedTab(tabIndex);
			UpdateSummaryTabs();
			// The position counter is set to the total page count, summary included; three pages
			// with a summary give 3, so the next new tab is "Position-4".
			myNewTabCounter = tabCount;
			myNewSummaryTabCounter = (isSummaryTabVisible ? 1 : 0);
			HideTabControl = hideTabControl;//must come last
			myShouldUndoSelectTab = true;
		}

		/// <summary>
		/// The IsMultiSummary node picks the layout; Serialize always writes it as true.
		/// </summary>
		public void Deserialize(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(
					formatter, stream);

			bool multiSummary = (bool)adapter.DeserializeIfNodeName("IsMultiSummary", false);
			if (!multiSummary)
			{
				//legacy serialization
				DeserializeLegacy(adapter);
			}
			else
			{
				//new style serialization
				NamedValues nvs = (NamedValues)adapter.Formatter.Deserialize();
				// Page count, selected index and the hide flag are required, while the counters
				// and snapshot flag fall back to defaults when missing.
				int tabCount = nvs.GetInt32("TabPagesCount");
				int tabCounter = nvs.SafeGetInt32("NewTabCounter", 0);
				int sumCounter = nvs.SafeGetInt32("NewSummaryTabCounter", 0);
				int optWorksCounter = nvs.SafeGetInt32("NewOptionWorksTabCounter", 0);
				int tabIndex = nvs.GetInt32("SelectedTabIndex");
				bool hideTabControl = nvs.GetBoolean("HideTabControl");

				adapter.Formatter.BeginReadBlock();
				for (int i = 0; i < tabCount; i++)
				{
					// Each page may be preceded by one marker node; with neither marker present
					// the page is read as a position page.
					bool isSummaryTab = (bool)adapter.DeserializeIfNodeName(
							"IsSummaryTab", false);
					bool isOptionWorks = (bool)adapter.DeserializeIfNodeName(
							"IsOptionWorks", false);
					if (isOptionWorks)
						loadOptionWorksTab(adapter.Formatter, adapter.ReadStream);
					else if (isSummaryTab)
						loadSummaryTab(adapter.Formatter, adapter.ReadStream);
					else
						loadTab(adapter.Formatter, adapter.ReadStream);
				}
				adapter.Formatter.EndReadBlock();

				bool isSnapshot = nvs.SafeGetBoolean("IsSnapshot", false);
				ProxyKit.IsSnapshot_Default = isSnapshot;

				setSelectedTab(tabIndex);
				UpdateSummaryTabs();
				myNewTabCounter = tabCounter;
				myNewSummaryTabCounter = sumCounter;
				myNewOptionWorksTabCounter = optWorksCounter;
				HideTabControl = hideTabControl;//must come last
				myShouldUndoSelectTab = true;
			}
			adapter.Flush();
		}

		/// <summary>
		/// Write order must mirror the new-layout branch of Deserialize: the IsMultiSummary flag,
		/// the NamedValues header, then the TabPages block.
		/// </summary>
		public void Serialize(IFormatter formatter, Stream stream)
		{
			//this is to be backwards compatible with old serialize/deserialize
			HierarchicalAdapter adapter = new HierarchicalAdapter(
					formatter, stream);

			adapter.BeginWrite();
			adapter.Formatter.Serialize(true, "IsMultiSummary");

			var nvs2Serialize = new NamedValues("nvs");
			nvs2Serialize["TabPagesCount"] = myTabControl.TabPages.Count;
			nvs2Serialize["SelectedTabIndex"] = myTabControl.SelectedIndex;
			nvs2Serialize["NewTabCounter"] = myNewTabCounter;
			nvs2Serialize["NewSummaryTabCounter"] = myNewSummaryTabCounter;
			nvs2Serialize["NewOptionWorksTabCounter"] = myNewOptionWorksTabCounter;
			nvs2Serialize["HideTabControl"] = HideTabControl;
			nvs2Serialize["IsSnapshot"] = ProxyKit.IsSnapshot_Default;
			adapter.Formatter.Serialize(nvs2Serialize);

			adapter.Formatter.BeginWriteBlock("TabPages");
			for (int ti = 0; ti < myTabControl.TabPages.Count; ti++)
			{
				OSTabPageBase tg = myTabControl.TabPages[ti] as OSTabPageBase;
				// At most one marker is written per page, ahead of the page's own data, matching
				// the markers Deserialize checks for.
				if (tg.IsSummary)
					adapter.Formatter.Serialize(true, "IsSummaryTab");
				else if (tg is OptionWorksTabPage)
					adapter.Formatter.Serialize(true, "IsOptionWorks");
				tg.Serialize(adapter.Formatter, adapter.WriteStream);
			}
			adapter.Formatter.EndWriteBlock();

			adapter.EndWrite();
		}
		#endregion Serialization

		#region Events
		public override void onActivate(Form parent)
		{
		}

		/// <summary>
		/// Closes any open in-place editor, discarding its edits, when the form loses activation.
		/// </summary>
		public override void onDeactivate(System.Windows.Forms.Form parent)
		{
			if (ActiveDataSource != null)
				ActiveDataSource.CloseInPlaceEditor(true/*discardChanges*/);
		}
		#endregion Events

		#region Visibility

		/// <summary>
		/// Override to notify child controls for visibility
		/// </summary>
		protected override void SetVisibleCore(bool makeVisible)
		{
			// Pages are told only when visibility actually changes, before the base class applies
			// it.
			if (makeVisible != Visible)
			{
				foreach (OSTabPageBase otp in myTabControl.TabPages)
				{
					otp.OnParentChangingVisibility(makeVisible);
				}
			}
			base.SetVisibleCore(makeVisible);
		}

		#endregion

		public override void DoDefaultInit()
		{
		}

		/// <summary>
		/// Removes the form from SimpleObjectIdMap and disposes each tab page before the base class
		/// disposes the form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
				System.GC.SuppressFinalize(this);
			SimpleObjectIdMap.Instance.RemoveObject(this);
			if(disposing && components != null)
			{
				components.Dispose();
			}
			foreach (Crownwood.Magic.Controls.TabPage tb in myTabControl.TabPages)
			{
				OSTabPageBase ototb = (OSTabPageBase)tb;
				ototb.Dispose();
			}
			if (myToolbar != null)
				myToolbar = null;

			base.Dispose( disposing );
		}

		/// <summary>
		/// Tab-control events feed the selection, context-menu, delete, rename and drag handlers
		/// below, most of which record undo actions.
		/// </summary>
		private void InitializeComponent()
		{
			this.myTabControl = new Crownwood.Magic.Controls.TabControl();
			this.SuspendLayout();
			// 
			// myTabControl
			// 
			this.myTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myTabControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.myTabControl.HotTrack = true;
			this.myTabControl.Location = new System.Drawing.Point(0, 0);
			this.myTabControl.Name = "myTabControl";
			this.myTabControl.PageDragEnabled = true;
			this.myTabControl.ShowArrows = true;
			this.myTabControl.ShowClose = true;
			this.myTabControl.ShrinkPagesToFit = false;
			this.myTabControl.Size = new System.Drawing.Size(400, 206);
			this.myTabControl.TabIndex = 2;
			this.myTabControl.SelectionChanged += new EventHandler(myTabControl_SelectionChanged);
			this.myTabControl.MouseUp += new MouseEventHandler(myTabControl_MouseUp);
			this.myTabControl.ClosePressed += new EventHandler(myTabControl_ClosePressed);
			this.myTabControl.DoubleClickTab += new Crownwood.Magic.Controls.TabControl.DoubleClickTabHandler(OnDoubleClickTab);
			this.myTabControl.PageDragEnd += new Crownwood.Magic.Controls.TwoPagesEvent(myTabControl_PageDragEnd);
			this.myTabControl.TabPageIPERenamed += new Crownwood.Magic.Controls.TabControl.TabPageIPERenamedHandler(myTabControl_TabPageIPERenamed);
			// 
			// AvalancheForm
			// 
			base.Caption = "OptionSource";
			base.ClientSize = new System.Drawing.Size(400, 206);
			this.Controls.Add(this.myTabControl);
			this.KeyPreview = true;
			this.Name = "OSForm";
			this.Text = "OptionSource";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Sets the caption to "OptionSource - " plus the selected page's title, and gives focus to
		/// that page's grid when it has one.
		/// </summary>
		private void setCaption()
		{
			if (myTabControl.SelectedTab != null)
			{
				OSTabPageBase page = (OSTabPageBase)myTabControl.SelectedTab;
				Caption = "OptionSource - " + page.Title;
				if (page.Grid != null)
					page.Grid.Select();
			}
			else
			{
				Caption = "OptionSource";
			}
		}

		/// <summary>
		/// The previous page is deactivated before the new one is activated, and selectedTabChanged
		/// must run before myPrvSelPage is overwritten because it needs the old page.
		/// </summary>
		private void myTabControl_SelectionChanged(object sender, EventArgs e)
		{
			if (myPrvSelPage != null)
				OSToolbar.OnOSControlDeactivate(myPrvSelPage.BaseControl);

			OSTabPageBase otp = (OSTabPageBase)myTabControl.SelectedTab;

			if (otp != null)
				OSToolbar.OnOSControlActivate(otp.BaseControl);

			selectedTabChanged(myPrvSelPage, otp);

			myPrvSelPage = otp;

			setCaption();
		}


		/// <summary>
		/// Builds a position page and subscribes to three of its control's events; loadTab,
		/// restoreTabFromString and importTab repeat this wiring, so any new subscription belongs
		/// in all four places.
		/// </summary>
		private void addNewTab(string tabText)
		{
			OSTabPage tab = new OSTabPage(
					LocalKit,
					new AddTabOptionsMenuItems(tabOptMenu),
					myViewSymbolMenuItemsDelegate,
					tabText);
			tab.OSControl.OnAlNumPressed += new AlNumPressed(myToolbar.OnAlNumPressed);
			tab.OSControl.OnTitleChangedEvent += new VoidFunctionString(OnOSControlTitleChanged);
			tab.OSControl.TestControlAvailabilityEvent += new VoidFunctionBool(this.OnTestControlAvailabilityChanged);
			myTabControl.TabPages.Add(tab);
			setSelectedTab(tab);
			UpdateSummaryTabs();
		}

		private void OnTestControlAvailabilityChanged(bool b) { UpdateSummaryTabs(); }

		/// <summary>
		/// Increments before naming, so a counter of 2 yields "Position-3".
		/// </summary>
		private void addNewTab()
		{
			myNewTabCounter++;
			addNewTab("Position-" + myNewTabCounter.ToString());
		}

		/// <summary>
		/// Deletes the selected tab, relying on undo order having left the added tab selected.
		/// </summary>
		private void undoAddNewTab()
		{
			myNewTabCounter--;
			deleteSelectedTab();
		}

		
		/// <summary>
		/// Summary pages receive the current position list when created and have no control events
		/// wired.
		/// </summary>
		private void addNewSummaryTab( string tabText )
		{
			OSSummaryTabPage tab = new OSSummaryTabPage(
					LocalKit,
					new AddTabOptionsMenuItems(this.tabOptMenu),
					myViewSymbolMenuItemsDelegate,
					tabText);
			myTabControl.TabPages.Add(tab);
			tab.SetOSTabPages(OSTabPages, true);
			setSelectedTab(tab);
		}

		private void addNewSummaryTab()
		{
			// The first summary is named "Summary" and later ones "Summary-1", "Summary-2": with
			// the counter at 0 the suffix is empty and the counter then becomes 1.
			string tabText = "Summary" + (myNewSummaryTabCounter == 0 ? "" : ("-" + myNewSummaryTabCounter.ToString()));
			myNewSummaryTabCounter++;
			addNewSummaryTab(tabText);
		}

		private void undoAddNewSummaryTab()
		{
			myNewSummaryTabCounter--;
			deleteSelectedTab();
		}

		private void addNewOptionWorksTab(string tabText)
		{
			OptionWorksTabPage tab = new OptionWorksTabPage(
					LocalKit,
					new AddTabOptionsMenuItems(this.tabOptMenu),
					myViewSymbolMenuItemsDelegate,
					tabText);
			myTabControl.TabPages.Add(tab);
			setSelectedTab(tab);
		}

		private void addNewOptionWorksTab()
		{
			// Same naming scheme as summaries: "OptionWorks", then "OptionWorks-1" and so on.
			string tabText = "OptionWorks" + (myNewOptionWorksTabCounter == 0 ? "" : ("-" + myNewOptionWorksTabCounter.ToString()));
			myNewOptionWorksTabCounter++;
			addNewOptionWorksTab(tabText);
		}

		private void undoAddNewOptionWorksTab()
		{
			myNewOptionWorksTabCounter--;
			deleteSelectedTab();
		}

		private void moveTab(int fromIndex, int toIndex)
		{
			myTabControl.MoveTab(fromIndex, toIndex);
		}

		#region Load Tab
		/// <summary>
		/// Loaders append pages without selecting them; Deserialize selects the saved tab and
		/// refreshes summaries once every page is loaded.
		/// </summary>
		private void loadOptionWorksTab(IFormatter formatter, Stream stream)
		{
			OptionWorksTabPage tab = new OptionWorksTabPage(
					LocalKit,
					new AddTabOptionsMenuItems(this.tabOptMenu),
					myViewSymbolMenuItemsDelegate,
					formatter,
					stream);
			myTabControl.TabPages.Add(tab);
		}

		private void loadSummaryTab(IFormatter formatter, Stream stream)
		{
			OSSummaryTabPage tab = new OSSummaryTabPage(
					LocalKit,
					new AddTabOptionsMenuItems(this.tabOptMenu),
					myViewSymbolMenuItemsDelegate,
					formatter,
					stream);
			myTabControl.TabPages.Add(tab);
		}

		private void loadTab(IFormatter formatter, Stream stream)
		{
			OSTabPage tab = new OSTabPage(
					LocalKit,
					new AddTabOptionsMenuItems(this.tabOptMenu),
					myViewSymbolMenuItemsDelegate,
					formatter,
					stream);
			tab.OSControl.OnAlNumPressed += new AlNumPressed(myToolbar.OnAlNumPressed);
			tab.OSControl.OnTitleChangedEvent += new VoidFunctionString(OnOSControlTitleChanged);
			tab.OSControl.TestControlAvailabilityEvent += new VoidFunctionBool(this.OnTestControlAvailabilityChanged);
			myTabControl.TabPages.Add(tab);
		}
		#endregion

		#region Clone Tab

		/// <summary>
		/// The restored copy is inserted at tabIndexToClone, pushing the source page to
		/// tabIndexToClone + 1, which then gets the "Copy of" title and is selected. Example:
		/// cloning index 2 titled "Position-3" inserts the copy at 2, moves the source to 3 and
		/// retitles it "Copy of Position-3".
		/// </summary>
		private void cloneTab(int tabIndexToClone)
		{
			string s = saveTabToString(tabIndexToClone, false);
			restoreTabFromString(s);

			int newTabIndex = tabIndexToClone + 1;
			myTabControl.TabPages[newTabIndex].Title = "Copy of " + myTabControl.TabPages[tabIndexToClone].Title;
			setSelectedTab(newTabIndex);
		}

		private void cloneSelectedTab()
		{
			cloneTab(myTabControl.SelectedIndex);
		}

		/// <summary>
		/// Goes through the undo buffer; undoing deletes the page at the selected index plus one.
		/// </summary>
		private void actionCloneSelectedTab()
		{
			CloneTabPageAction ua = new CloneTabPageAction(this, myTabControl.SelectedIndex);
			UndoBuffer.Get.Execute(ua);
		}
		#endregion Clone Tab

		/// <summary>
		/// Returns quietly when no import path is returned and shows a message when the file holds
		/// no import data.
		/// </summary>
		internal void ActionImportTab()
		{
			string fileToImport = OSDataSource.GetImportFilePath();
			if (fileToImport == null)
				return;

			OSImportInfo importInfo = new OSImportInfo();
			bool success = importInfo.ImportFile(fileToImport);
			if (!success)
			{
				MessageBox.Show(
						"Data for import not found in file: \n" + fileToImport,
						"Import Failed",
						MessageBoxButtons.OK,
						MessageBoxIcon.Stop);
				return;
			}

			ActionImportTab(importInfo);
		}

        internal void ActionImportTab(OSImportInfo importInfo)
        {
            var ua = new ImportTabPageAction(this, importInfo);
            UndoBuffer.Get.Execute(ua);
        }

		/// <summary>
		/// Encodes the page kind into the saved index: OptionWorks as 1000000 + index, summary as
		/// -index - 1, position as the plain index. For index 2 these give 1000002, -3 and 2; the
		/// -1 keeps index 0 negative. With remove set, the page is deleted after it is written.
		/// </summary>
		private string saveTabToString(int index, bool remove)
		{
			var xml = new XmlStringSerializer("Tab");
			if (myTabControl.TabPages[index] is OptionWorksTabPage)
			{
				//put distinctive number for index
				//this number will serve as a marker to
				//differenciate a OsTab from a SummaryTab and
				//from an OptionWorks tab
				int val = 1000000 + index;

				xml.Serialize(val, "index");
				OptionWorksTabPage owtp = (OptionWorksTabPage)myTabControl.TabPages[index];
				owtp.Serialize(xml.Formatter, xml.Stream);
				if (remove)
					deleteTab(owtp);
			}
			else if (myTabControl.TabPages[index] is OSSummaryTabPage)
			{
				//put any negative values to index
				//the negative value will serve as a marker to
				//this specific tab as a "summary" tab
				int val = -index - 1;

				xml.Serialize(val, "index");
				OSSummaryTabPage osstp = (OSSummaryTabPage)myTabControl.TabPages[index];
				osstp.Serialize(xml.Formatter, xml.Stream);
				if (remove)
					deleteTab(osstp);
			}
			else
			{
				xml.Serialize(index, "index");
				OSTabPageBase otp = (OSTabPageBase)myTabControl.TabPages[index];
				otp.Serialize(xml.Formatter, xml.Stream);
				if (remove)
					deleteTab(otp);
			}
			return xml.Content;
		}

		/// <summary>
		/// Decodes the kind and index written by saveTabToString and inserts the page at its old
		/// position; OptionWorks and summary pages are selected here, position pages are left to
		/// the caller.
		/// </summary>
		private void restoreTabFromString(string s)
		{
			var xml = new XmlStringDeserializer(s);

			int oldIndex = (int)xml.Deserialize();
			if (oldIndex >= 1000000)//OptionWorks tab
			{
				int newIndex = oldIndex - 1000000; 
				OptionWorksTabPage otp = new OptionWorksTabPage(
						LocalKit,
						new AddTabOptionsMenuItems(this.tabOptMenu),
						myViewSymbolMenuItemsDelegate, xml.Formatter, xml.Stream);
				myTabControl.TabPages.Insert(newIndex, otp);
				setSelectedTab(otp);
			}
			else if (oldIndex < 0)
			{
				int newIndex = -oldIndex - 1;
				OSSummaryTabPage otp = new OSSummaryTabPage(
						LocalKit,
						new AddTabOptionsMenuItems(this.tabOptMenu),
						myViewSymbolMenuItemsDelegate, xml.Formatter, xml.Stream);
				myTabControl.TabPages.Insert(newIndex, otp);
				otp.SetOSTabPages(OSTabPages, true);
				setSelectedTab(otp);
			}
			else
			{
				int newIndex = oldIndex;
				OSTabPage otp = new OSTabPage(
						LocalKit,
						new AddTabOptionsMenuItems(this.tabOptMenu),
						myViewSymbolMenuItemsDelegate, xml.Formatter, xml.Stream);
				otp.OSControl.OnAlNumPressed += new AlNumPressed(myToolbar.OnAlNumPressed);
				otp.OSControl.OnTitleChangedEvent += new VoidFunctionString(OnOSControlTitleChanged);
				otp.OSControl.TestControlAvailabilityEvent += new VoidFunctionBool(OnTestControlAvailabilityChanged);
				myTabControl.TabPages.Insert(newIndex, otp);
				// A restored position page changes the position list, so every summary page is
				// refreshed.
				UpdateSummaryTabs();
			}
		}

		/// <summary>
		/// Imported pages share the position counter but use the "ImpPos-" prefix, so an import
		/// after "Position-2" is titled "ImpPos-3".
		/// </summary>
		private void importTab(OSImportInfo importInfo)
		{
			myNewTabCounter++;
			string newTabName = "ImpPos-" + myNewTabCounter.ToString();
			var otp = new OSTabPage(
					LocalKit,
					new AddTabOptionsMenuItems(this.tabOptMenu),
					myViewSymbolMenuItemsDelegate,
					newTabName,
					importInfo);
			otp.OSControl.OnAlNumPressed += new AlNumPressed(myToolbar.OnAlNumPressed);
			otp.OSControl.OnTitleChangedEvent += new VoidFunctionString(OnOSControlTitleChanged);
			otp.OSControl.TestControlAvailabilityEvent += new VoidFunctionBool(OnTestControlAvailabilityChanged);
			myTabControl.TabPages.Add(otp);
			setSelectedTab(otp);
			UpdateSummaryTabs();
		}

		private void undoImportTab()
		{
			myNewTabCounter--;
			deleteSelectedTab();
		}

		private void OnOSControlTitleChanged(string title)
		{
			setCaption();
		}

		private void renameSelectedTab(string tabName)
		{
			myTabControl.SelectedTab.Title = tabName;
		}

		/// <summary>
		/// Returns null for a page that is none of the three known kinds.
		/// </summary>
		private IOSDataSource getDataSourceAt(int tabPageIndex)
		{
			var otp = myTabControl.TabPages[tabPageIndex] as OSTabPageBase;
			if (otp is OSTabPage)
				return (otp as OSTabPage).OSControl.DataSource;
			if (otp is OSSummaryTabPage)
				return (otp as OSSummaryTabPage).OSSummaryControl.DataSource;
			if (otp is OptionWorksTabPage)
				return (otp as OptionWorksTabPage).OptionWorksControl.DataSource;
			return null;
		}

		public IOSDataSource ActiveDataSource { get { return getDataSourceAt(myTabControl.SelectedIndex); } }
		public IOSDataSource FirstDataSource 
		{
			get
			{
				if (myTabControl.TabPages.Count == 0) return null;
				return getDataSourceAt(0);
			}
		}

		/// <summary>
		/// One entry per tab in tab order, so its length always equals the page count.
		/// </summary>
		public IOSDataSource[] AllDataSources
		{
			get
			{
				int tabsCount = myTabControl.TabPages.Count;
				var arr = new IOSDataSource[tabsCount];
				for (int i = 0; i < tabsCount; i++)
				{
					arr[i] = getDataSourceAt(i);
				}
				return arr;
			}
		}

		private void ipeSelectedTab()
		{
			myTabControl.InPlaceEditTitle(myTabControl.SelectedIndex);
		}

        /// <summary>
        /// Selects the clicked page first so in-place editing targets it; the finished rename
        /// arrives through TabPageIPERenamed.
        /// </summary>
        void OnDoubleClickTab(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page)
        {
            sender.SelectedTab = page;
            ipeSelectedTab();
        }


		private void deleteTab(int pageIndex)
		{
			deleteTab((OSTabPageBase)myTabControl.TabPages[pageIndex]);
		}
		
		/// <summary>
		/// Clearing myPrvSelPage here keeps the next SelectionChanged from deactivating the control
		/// of a disposed page; the page is removed before it is disposed, then summaries are
		/// refreshed.
		/// </summary>
		private void deleteTab(OSTabPageBase page)
		{
			if (myPrvSelPage == page)
			{
				OSToolbar.OnOSControlDeactivate(myPrvSelPage.BaseControl);
				myPrvSelPage = null;
			}
			myTabControl.TabPages.Remove(page);
			page.Dispose();
			UpdateSummaryTabs();
		}
		
		private void deleteSelectedTab()
		{
			deleteTab((OSTabPageBase)myTabControl.SelectedTab);
		}

		/// <summary>
		/// The last remaining tab cannot be deleted; after the dialogs the form is reactivated when
		/// no form is active.
		/// </summary>
		private void actionDeleteSelectedTab()
		{
			if (myTabControl.TabPages.Count == 1)
			{
				MessageBox.Show("A window must contain at least one sheet");
			}
			else if (InputBox.Confirm("The selected sheet and all of its contents will be deleted.\nTo delete the selected sheet, click Yes.\nTo cancel the deletion, click No.", "Delete tab"))
			{
				UndoBuffer.Get.Execute(new DeleteTabPageAction(this, myTabControl.SelectedIndex));
			}
			if (Form.ActiveForm == null) Activate();

		}

		#region Menu handlers

		private void cmenuAddNewSummaryTab(object sender, System.EventArgs e)
		{
			UndoBuffer.Get.Execute(new OSForm.AddSummaryTabPageAction(this));
		}

		private void cmenuAddNewTab(object sender, System.EventArgs e)
		{
			UndoBuffer.Get.Execute(new AddNewTabPageAction(this));
		}
		
		private void cmenuAddNewOptionWorksTab(object sender, System.EventArgs e)
		{
			UndoBuffer.Get.Execute(new AddNewOptionWorksPageAction(this));
		}

		private void cmenuRenameTab( object sender, System.EventArgs e )
		{
			HideTabControl = false;
			ipeSelectedTab();
		}


		private void cmenuCloneTab(object sender, System.EventArgs e)
		{
			actionCloneSelectedTab();
			ipeSelectedTab();
		}

		private void cmenuDeleteTab( object sender, System.EventArgs e )
		{
			actionDeleteSelectedTab();
		}

		private void cmenuClearTab(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Callback given to each page through AddTabOptionsMenuItems so its own menu gains the
		/// form's tab items.
		/// </summary>
		private bool tabOptMenu(MenuItem item)
		{
			item.MenuItems.AddRange(TabOptionMenuItems);
			return true;
		}

		/// <summary>
		/// Rebuilt on every call so titles and enabled states follow the current selection; clone,
		/// rename and delete are disabled when there are no tabs or the selected title is empty.
		/// The numbered tab selection items are appended after the last separator.
		/// </summary>
		private MenuItem[] TabOptionMenuItems
		{
			get
			{
				MenuItem m1 = new MenuItem("Add Summary", new EventHandler(cmenuAddNewSummaryTab));
				MenuItem m2 = new MenuItem("Add Position", new EventHandler(cmenuAddNewTab));
				MenuItem m3 = new MenuItem("Add OptionWorks", new EventHandler(cmenuAddNewOptionWorksTab));
				string curSelTabTitle = myTabControl.TabPages.Count > 0 ? myTabControl.SelectedTab.Title : "";
				MenuItem m4 = new MenuItem("Clone Tab " + curSelTabTitle, new EventHandler(cmenuCloneTab));
				m4.Enabled = (curSelTabTitle.Length > 0);
				MenuItem m5 = new MenuItem("Import Tab", new EventHandler(cmenuImport));
				MenuItem m7 = new MenuItem("Rename Tab " + curSelTabTitle, new EventHandler(cmenuRenameTab));
				m7.Enabled = (curSelTabTitle.Length > 0);
				MenuItem m8 = new MenuItem("Delete Tab " + curSelTabTitle, new EventHandler(cmenuDeleteTab));
				m8.Enabled = (curSelTabTitle.Length > 0);
				MenuItem m9 = new MenuItem("-");
				MenuItem[] mis = new MenuItem[]{
						m1, m2, m3, m4, m5, 
						new MenuItem("-"), 
						m7, m8, m9
				};
				MenuItem[] selTabItems = this.GetSelectTabMenuItems();
				MenuItem[] ret_items = new MenuItem[mis.Length + selTabItems.Length];
				for (int i = 0; i < mis.Length; i++)
				{
					ret_items[i] = mis[i];
				}
				for (int i = 0; i < selTabItems.Length; i++)
				{
					ret_items[mis.Length + i] = selTabItems[i];
				}
				return ret_items;
			}
		}

		private void cmenuImport(object sender, System.EventArgs e)
		{
			ActionImportTab();
		}

		private ContextMenu TabContextMenu
		{
			get
			{
				return new ContextMenu(TabOptionMenuItems);
			}
		}
		#endregion 

		/// <summary>
		/// With no tabs left, a right-click on the form offers only "Add new tab".
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && myTabControl.TabPages.Count == 0) 
			{
				ContextMenu cmnu = new ContextMenu();
				cmnu.MenuItems.Add(new MenuItem("Add new tab", new EventHandler(cmenuAddNewTab)));
				cmnu.Show(myTabControl, new Point(e.X, e.Y));
			}
			else
			{
				base.OnMouseUp (e);
			}
		}

		/// <summary>
		/// KeyPreview is set, so keys reach this method first; position and summary pages may
		/// handle them unless a title is being edited, and the base class only sees unhandled keys.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (!myTabControl.InPlaceEditingActive && myTabControl.SelectedTab != null)
			{
				OSTabPageBase otpb = (OSTabPageBase)myTabControl.SelectedTab;
				if (otpb is OSTabPage)
					(otpb as OSTabPage).PreviewKey(e);
				else if (otpb is OSSummaryTabPage)
					(otpb as OSSummaryTabPage).PreviewKey(e);
			}
			if (!e.Handled)
				base.OnKeyDown(e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
		}

		#region HideTabControl Handling

		/// <summary>
		/// Returns whether the user interface for magic tab control is hidden.
		/// </summary>
		public bool HideTabControl
		{
			get
			{
				return myTabControl.HideTabsAlways;
			}
			set
			{
				myTabControl.HideTabsAlways = value;
			}
		}

		public void ToggleHideTabs()
		{
			UndoBuffer.Get.Execute(new HideTabsAction(this));
		}
		#endregion

		#region tab selection using ctrl key
		/// <summary>
		/// Numbers are one-based and only the first nine get an "&amp;" mnemonic: index 0 titled
		/// "A" gives "&amp;1. A", index 9 gives "10. A".
		/// </summary>
		private string TabPageMenuItemText(int index, string title)
		{
			return (index < 9 ? "&" : "") + (index + 1).ToString() + ". " + title;
		}

		/// <summary>
		/// Finds the tab by regenerating each item's text and comparing it to the clicked item; the
		/// change goes through SelectionChanged and is recorded for undo.
		/// </summary>
		private void cmenuSelectTab(object sender, System.EventArgs e)
		{
			MenuItem m = sender as MenuItem;
			string s = m.Text;

			int tabInd = 0;

			foreach (Crownwood.Magic.Controls.TabPage tb in myTabControl.TabPages)
			{
				string title = TabPageMenuItemText(tabInd, tb.Title); 
				if (title == s) 
				{
					myTabControl.SelectedTab = tb;
					break;
				}
				tabInd++;
			}
		}

		public MenuItem[] GetSelectTabMenuItems()
		{
			MenuItem[] miArr = new MenuItem[myTabControl.TabPages.Count];

			int i = 0;
			foreach (Crownwood.Magic.Controls.TabPage tb in myTabControl.TabPages)
			{
				string itemTitle = TabPageMenuItemText(i, tb.Title);
				miArr[i] = new MenuItem(itemTitle, new EventHandler(cmenuSelectTab));
				if (tb == myTabControl.SelectedTab)
					miArr[i].Checked = true;
				i++;
			}
			return miArr;
		}
		#endregion

		#region myTabControl events


		private void myTabControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && myTabControl.TabPages.Count > 0) 
			{
				TabContextMenu.Show(myTabControl, new Point(e.X, e.Y));
			}
		}

		private void myTabControl_ClosePressed(object sender, System.EventArgs e)
		{
			actionDeleteSelectedTab();
		}

		/// <summary>
		/// The control has already applied the new title, so executing the action sets the same
		/// title again and keeps the old one for undo; an unchanged name records nothing.
		/// </summary>
		private void myTabControl_TabPageIPERenamed(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page, string oldName)
		{
			string newName = page.Title;
			if (newName == oldName) return;
			int pageIndex = sender.TabPages.IndexOf(page);
			UndoBuffer.Get.Execute(new RenameTabPageAction(this, pageIndex, oldName, newName));
		}

		/// <summary>
		/// The control has already moved the page, so the action is created to skip its first move
		/// and only records it.
		/// </summary>
		private void myTabControl_PageDragEnd(Crownwood.Magic.Controls.TabControl ctrl,
					int page1, int page2)
		{
			UndoBuffer.Get.Execute(new MoveTabPageAction(this, page1, page2, true));
		}

		#endregion

		#region IToolbarSource Implementation
		private OSToolbar OSToolbar { get { return myToolbar; } }
		
		public override IToolbarItemProxy[] GetToolbarItemProxies()
		{
			return OSToolbar.Proxies;
		}
		public override string[] GetToolbarSlotNames()
		{
			string[] slotNames = new string[]{
					"Active Plug-in",
					"Drawing Tools"
			};
			return slotNames;
		}
		#endregion IToolbarSource Implementation

		#region UndoActions

		/// <summary>
		/// Undo recording is suppressed while the selection is set programmatically; the page is
		/// scrolled into view only when the tab control is visible.
		/// </summary>
		private void setSelectedTab(OSTabPageBase page)
		{
			myShouldUndoSelectTab = false;
			if (((OSTabPageBase)myTabControl.SelectedTab) != page)
			{
				myTabControl.SelectedTab = page;
				if (myTabControl.Visible)
					myTabControl.MakePageVisible(page);
			}
			myShouldUndoSelectTab = true;
		}

		private void setSelectedTab(int pageIndex)
		{
			myShouldUndoSelectTab = false;
			if (myTabControl.SelectedIndex != pageIndex)
			{
				myTabControl.SelectedIndex = pageIndex;
				if (myTabControl.Visible)
					myTabControl.MakePageVisible(pageIndex);
			}
			myShouldUndoSelectTab = true;
		}

		/// <summary>
		/// Records only changes between two existing, different pages while recording is enabled.
		/// Executing the action selects the already-selected page, which changes nothing.
		/// </summary>
		private void selectedTabChanged(OSTabPageBase prvPage, OSTabPageBase nxtPage)
		{
			if (!myShouldUndoSelectTab)
				return;
			if (prvPage == null || nxtPage == null)
				return;
			if (prvPage == nxtPage)
				return;
			UndoBuffer.Get.Execute(new SelectTabPageAction(this,
					myTabControl.TabPages.IndexOf(prvPage),
					myTabControl.TabPages.IndexOf(nxtPage)));
		}

		/// <summary>
		/// Toggles the tab strip both when performed and when undone, so both directions flip the
		/// current state.
		/// </summary>
		[Serializable]
		private class HideTabsAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;

			public HideTabsAction(OSForm f)
			{
				myForm = f;
			}

			public string GetActionName()
			{
				return "Toggle Tabs Visibility";
			}

			public UndoAction PerformUserAction()
			{
				myForm.HideTabControl = !myForm.HideTabControl;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.HideTabControl = !myForm.HideTabControl;
				return this;
			}
		}

		/// <summary>
		/// Works by page index, so undo depends on the tab order matching the one at rename time.
		/// </summary>
		[Serializable]
		private class RenameTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private int myPageIndex;
			private string myOldName;
			private string myNewName;

			public RenameTabPageAction(OSForm f, int pageIndex, string oldName, string newName)
			{
				myForm = f;
				myPageIndex = pageIndex;
				myOldName = oldName;
				myNewName = newName;
			}

			public string GetActionName()
			{
				return "Rename Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				myForm.myTabControl.TabPages[myPageIndex].Title = myNewName;
				myForm.setCaption();
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myTabControl.TabPages[myPageIndex].Title = myOldName;
				myForm.setCaption();
				return this;
			}

		}

		[Serializable]
		private class SelectTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private int myPrevPageIndex;
			private int myNextPageIndex;

			public SelectTabPageAction(OSForm f, int prevPageIndex, int nextPageIndex)
			{
				myForm = f;
				myPrevPageIndex = prevPageIndex;
				myNextPageIndex = nextPageIndex;
			}

			public string GetActionName()
			{
				return "Change Selected Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				myForm.setSelectedTab(myNextPageIndex);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.setSelectedTab(myPrevPageIndex);
				return this;
			}
		}

		/// <summary>
		/// The page content is captured only when performed, and restoring reinserts it at the
		/// index encoded by saveTabToString before reselecting it.
		/// </summary>
		[Serializable]
		private class DeleteTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private int myPageIndex;
			private string myPageContent;

			public DeleteTabPageAction(OSForm f, int pageIndex)
			{
				myForm = f;
				myPageIndex = pageIndex;
			}

			public string GetActionName()
			{
				return "Delete Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				myPageContent = myForm.saveTabToString(myPageIndex, true);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.restoreTabFromString(myPageContent);
				myForm.setSelectedTab(myPageIndex);
				return this;
			}
		}

		/// <summary>
		/// The hidden state and prior selection are captured when the action is built, before it
		/// runs; performing it shows the tab strip so the new page is visible, and undo restores
		/// both.
		/// </summary>
		[Serializable]
		private class AddSummaryTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private bool myTabControlHidden;
			private int myPrvTabIndex;

			public AddSummaryTabPageAction(OSForm f)
			{
				myForm = f;
				myTabControlHidden = f.HideTabControl;
				myPrvTabIndex = myForm.myTabControl.SelectedIndex;
			}

			public string GetActionName()
			{
				return "Add New Summary Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				myForm.addNewSummaryTab();
				myForm.HideTabControl = false;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.undoAddNewSummaryTab();
				myForm.HideTabControl = myTabControlHidden;
				myForm.setSelectedTab(myPrvTabIndex);
				return this;
			}
		}

		[Serializable]
		private class AddNewTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private bool myTabControlHidden;
			private int myPrvTabIndex;

			public AddNewTabPageAction(OSForm f)
			{
				myForm = f;
				myTabControlHidden = f.HideTabControl;
				myPrvTabIndex = myForm.myTabControl.SelectedIndex;
			}

			public string GetActionName()
			{
				return "Add New Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				myForm.addNewTab();
				myForm.HideTabControl = false;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.undoAddNewTab();
				myForm.HideTabControl = myTabControlHidden;
				myForm.setSelectedTab(myPrvTabIndex);
				return this;
			}
		}

		[Serializable]
		private class AddNewOptionWorksPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private bool myTabControlHidden;
			private int myPrvTabIndex;

			public AddNewOptionWorksPageAction(OSForm f)
			{
				myForm = f;
				myTabControlHidden = f.HideTabControl;
				myPrvTabIndex = myForm.myTabControl.SelectedIndex;
			}

			public string GetActionName()
			{
				return "Add New OptionWorks Page";
			}

			public UndoAction PerformUserAction()
			{
				myForm.addNewOptionWorksTab();
				myForm.HideTabControl = false;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.undoAddNewOptionWorksTab();
				myForm.HideTabControl = myTabControlHidden;
				myForm.setSelectedTab(myPrvTabIndex);
				return this;
			}
		}

		/// <summary>
		/// Equal indices return null, so no undo entry is kept; after an undo, mySkip is false and
		/// a redo really moves the page.
		/// </summary>
		[Serializable]
		private class MoveTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private int myPrvTabIndex;
			private int myNxtTabIndex;

			//The page movement is executed first by the
			//win forms control. So first time when this action is executed
			//we just record this fact
			private bool mySkip;

			public MoveTabPageAction(OSForm f, int fromIndex, int toIndex, bool skipFirstExecution)
			{
				myForm = f;
				myPrvTabIndex = fromIndex;
				myNxtTabIndex = toIndex;
				mySkip = skipFirstExecution;
			}

			public string GetActionName()
			{
				return "Move Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				if (myPrvTabIndex == myNxtTabIndex)
					return null;//no undo actions in this case
				if (mySkip)
				{
					mySkip = false;
				}
				else
				{
					myForm.moveTab(myPrvTabIndex, myNxtTabIndex);
				}
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.moveTab(myNxtTabIndex, myPrvTabIndex);
				return this;
			}
		}


		/// <summary>
		/// The clone ends up at pageIndex + 1, the index undo deletes.
		/// </summary>
		[Serializable]
		private class CloneTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private int myPageIndex;
			private int myCloneIndex;
			public CloneTabPageAction(OSForm f, int pageIndex)
			{
				myForm = f;
				myPageIndex = pageIndex;
				myCloneIndex = pageIndex + 1;
			}

			public string GetActionName()
			{
				return "Clone Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				myForm.cloneTab(myPageIndex);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.deleteTab(myCloneIndex);
				return this;
			}
		}


		/// <summary>
		/// Keeps the import info so performing it again after an undo rebuilds the same page.
		/// </summary>
		[Serializable]
		private class ImportTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private OSForm myForm;
			private OSImportInfo myImportInfo;
			public ImportTabPageAction(OSForm f, OSImportInfo importInfo)
			{
				myForm = f;
				myImportInfo = importInfo;
			}

			public string GetActionName()
			{
				return "Import Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				myForm.importTab(myImportInfo);
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.undoImportTab();
				return this;
			}
		}

        #endregion

        #region IAvalancheForms implementation
        /// <summary>
        /// Supplies the form-level menu items built by AvalancheFormMenuItems for this form.
        /// </summary>
        public MenuItem[] GetAvalancheFormMenuItems()
        {
            return AvalancheFormMenuItems.Get(this);
        }

        #endregion
	}
}
