/*
 * Builds a three-pane feed reader control, with the category and feed tree on the left, the item
 * grid at top right and the item preview at bottom right, each pair divided by a splitter. A
 * selection moves from tree to grid to preview through event handlers, and link requests from any
 * pane are forwarded to this control's own LinkRequest subscribers. Layout, theme, filter and grid
 * settings are saved and restored through the Read/Write pair. The action/can method pairs and
 * GetMenuItems let a host form drive the control, and all three panes share the RssManager given
 * at construction.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RssReader;

namespace DalleZo.Avalanche.RssReader {
	public class RssControl : System.Windows.Forms.UserControl, IEasyXmlTarget {
		private System.ComponentModel.Container components = null;

		private RssCCTreeView myTree;
		private RssItemGrid myGrid;
		private RssItemPreviewControl myPreview;	
		private RssManager myManager;
		private RssTheme myTheme;

		/// <summary>
		/// The manager must be stored before initControls runs, because initControls passes
		/// myManager to every pane; swapping these two lines would give the panes null.
		/// </summary>
		public RssControl(RssManager rssManager)
		{
			InitializeComponent();
			myManager = rssManager;
			initControls();
		}

		/// <summary>
		/// Must be called when this object is about to embedded in a control
		/// to ensure HTML transparency setting is correct.
		/// </summary>
		public void MakeBrowserVisible() {
			myPreview.MakeBrowserVisible();
		}

		/// <summary>
		/// Must be called when this object is about to be removed from a control
		/// to ensure HTML transparency setting gets reset to default.
		/// </summary>
		public void DetachBrowser() {
			myPreview.DetachBrowser();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing) {
				deinitControls();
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
			this.Name = "RssControl";
			this.Size = new System.Drawing.Size(824, 368);

		}
		#endregion

		#region IEasyXmlTarget Members

		/// <summary>
		/// Every section is optional: a missing Alignment, theme, Filter or Grid node leaves the
		/// current values alone. The sections match those that Write emits.
		/// </summary>
		public void Read(EasyXmlReader rd) {
			if (rd.BeginReadNode("Alignment")) {
				// Sizes are taken as stored, with no clamping, so a saved tree width of 200
				// restores the left pane to exactly 200 pixels.
				myTree.Width = rd.ReadIntNode("treeWidth");
				myGrid.Height = rd.ReadIntNode("gridHeight");
				rd.EndReadNode();
			}

			if (rd.ContainsNode("theme")) {
				// The theme is read into a fresh object and then applied through the Theme setter,
				// so each pane gets its section of it.
				RssTheme theme = new RssTheme();
				rd.EasyReadNode("theme", theme);
				this.Theme = theme;
			}

			if (rd.BeginReadNode("Filter")) {
				ShowUnreadItemsOnly			= EasyXmlUtil.ReadBool(rd, "showUnreadItemsOnly");
				ShowFlaggedItemsOnly		= EasyXmlUtil.ReadBool(rd, "showFlaggedItemsOnly");
				ShowItemsNewerThanDays		= rd.ReadIntNode("showItemsNewerThanDays");
				rd.EndReadNode();
			}

			if (rd.BeginReadNode("Grid")) {
				myGrid.Read(rd);
				rd.EndReadNode();
			}

		}
		
		/// <summary>
		/// All four sections are always written. Because the Theme getter builds a theme from the
		/// panes when none has been set, a theme node is written even if no theme was ever
		/// assigned.
		/// </summary>
		public void Write(EasyXmlWriter wr) {
			wr.BeginWriteNode("Alignment");
			wr.AddNode("treeWidth", myTree.Width);
			wr.AddNode("gridHeight", myGrid.Height);
            wr.EndWriteNode();
				
			wr.EasyWriteNode("theme", this.Theme);

			wr.BeginWriteNode("Filter");
			EasyXmlUtil.WriteBool(wr, "showUnreadItemsOnly", this.ShowUnreadItemsOnly);
			EasyXmlUtil.WriteBool(wr, "showFlaggedItemsOnly", this.ShowFlaggedItemsOnly);
			wr.AddNode("showItemsNewerThanDays", this.ShowItemsNewerThanDays);
			wr.EndWriteNode();				

			wr.EasyWriteNode("Grid", myGrid);
		}


		#endregion


		/// <summary>
		/// The grid and the preview also receive this control, so they can refer back to it.
		/// </summary>
		private void initControls() {
			myTree = new RssCCTreeView(myManager);
			myTree.SelectedRssObjectChanged += new EventHandler(myTree_SelectedRssObjectChanged);
			myTree.LinkRequest += new VoidFunctionString(myTree_LinkRequest);

			myGrid = new RssItemGrid(myManager, this);
			myGrid.SelectedRssItemChanged +=new EventHandler(myGrid_SelectedRssItemChanged);
			myGrid.LinkRequest += new VoidFunctionString(myGrid_LinkRequest);

			myPreview = new RssItemPreviewControl(myManager, this);
			myPreview.LinkRequest +=new VoidFunctionString(myPreview_LinkRequest);

			// The grid is stacked above the preview with a splitter to form the right side. That
			// result is then placed right of the tree with a second splitter, and the combined
			// control fills this control.
			Control cRightAligner = ControlDocker.AlignTopToBottom(
				new CreateSplitterDelegate(createHSplitter),
				myGrid, myPreview);

			Control cTreeAligner = ControlDocker.AlignLeftToRight(
				new CreateSplitterDelegate(createVSplitter),
				myTree, cRightAligner);

			cTreeAligner.Dock = DockStyle.Fill;
			Controls.Add(cTreeAligner);
		}

		/// <summary>
		/// Removing a handler with a new delegate instance works because delegates compare equal by
		/// target and method. The null checks and nulling of fields make a second call do nothing.
		/// </summary>
		private void deinitControls() {
			if (myTree != null) {
				myTree.SelectedRssObjectChanged -= new EventHandler(myTree_SelectedRssObjectChanged);
				myTree.LinkRequest -= new VoidFunctionString(myTree_LinkRequest);
				myTree.Dispose();
				myTree = null;
			}
			if (myGrid != null) {
				myGrid.SelectedRssItemChanged -= new EventHandler(myGrid_SelectedRssItemChanged);
				myGrid.LinkRequest -= new VoidFunctionString(myGrid_LinkRequest);
				myGrid.Dispose();
				myGrid = null;
			}
			if (myPreview != null) {
				myPreview.LinkRequest -= new VoidFunctionString(myPreview_LinkRequest);
				myPreview.Dispose();
				myPreview = null;
			}
		}

		/// <summary>
		/// Both splitter factories build the same sunken, border-coloured splitter, and each is
		/// passed as a CreateSplitterDelegate for its own alignment.
		/// </summary>
		private Splitter createHSplitter() {
			Splitter sp = new Splitter();
			sp.BorderStyle = BorderStyle.Fixed3D;
			sp.BackColor = SystemColors.ActiveBorder;
			return sp;
		}

		private Splitter createVSplitter() {
			Splitter sp = new Splitter();
			sp.BorderStyle = BorderStyle.Fixed3D;
			sp.BackColor = SystemColors.ActiveBorder;
			return sp;
		}

		/// <summary>
		/// The grid is updated first because the preview is then fed the grid's selected item.
		/// </summary>
		private void updateControlLinks() {
			myGrid.ParentRssObject = myTree.SelectedRssObject;
			myPreview.ParentRssItem = myGrid.SelectedRssItem;
		}

		/// <summary>
		/// ParentRssForm is null unless the control sits on an RssReaderForm, so this handler needs
		/// that host to refresh the toolbar.
		/// </summary>
		private void myTree_SelectedRssObjectChanged(object sender, EventArgs e) {
			myGrid.ParentRssObject = myTree.SelectedRssObject;
			ParentRssForm.Toolbar.UpdateEnablements();
		}

		private void myGrid_SelectedRssItemChanged(object sender, EventArgs e) {
			myPreview.ParentRssItem = myGrid.SelectedRssItem;
		}

		/// <summary>
		/// Runs the grid-to-preview propagation again on demand; the handler does not look at its
		/// null arguments.
		/// </summary>
		public void SetRssItem() {
			myGrid_SelectedRssItemChanged(null, null);
		}

		/// <summary>
		/// The getter lazily builds a composite theme by copying each pane's current theme. The
		/// setter clones the value on first use and afterwards copies into the same instance, so
		/// any reference to the theme stays valid, and then gives each pane its section.
		/// </summary>
		public RssTheme Theme {
			get {
				if (myTheme == null) {
					myTheme = new RssTheme();
					myTheme.CategoryTree.Assign(myTree.Theme);
					myTheme.ItemList.Assign(myGrid.RssSpecificTheme);
					myTheme.ItemPreview.Assign(myPreview.Theme);
				}
				return myTheme;
			}
			set {
				if (myTheme == null) {
					myTheme = value.Clone();
				} else {
					myTheme.Assign(value);
				}
				myTree.Theme = myTheme.CategoryTree;
				myGrid.RssSpecificTheme = myTheme.ItemList;
				myPreview.Theme = myTheme.ItemPreview;
			}
		}

        /// <summary>
        /// This backing delegate stores subscribers through the explicit add and remove accessors
        /// below, using Delegate.Combine and Delegate.Remove.
        /// </summary>
        event VoidFunctionString linkRequest;
        public event VoidFunctionString LinkRequest {
			add { linkRequest = (VoidFunctionString)VoidFunctionString.Combine(linkRequest, value); }
			remove { linkRequest = (VoidFunctionString)VoidFunctionString.Remove(linkRequest, value); }
		}

		/// <summary>
		/// The delegate is null when nobody is subscribed, hence the check before invoking.
		/// </summary>
		protected void fireLinkRequest(string link) {
			if (linkRequest != null) {
				linkRequest(link);
			}
		}

		#region Our actions
		/// <summary>
		/// The as cast yields null when the control is not hosted, or is hosted on another form
		/// type.
		/// </summary>
		private RssReaderForm ParentRssForm {
			get { return ParentForm as RssReaderForm; }
		}

		public RssCategory SelectedCategory {
			get { return myTree.SelectedRssCategory; }
		}

		public RssChannel SelectedChannel {
			get { return myTree.SelectedRssChannel; }
		}

		public ERssItemPreview PreviewType {
			get { return myPreview.PreviewType; }
			set { myPreview.PreviewType = value; }
		}

		public bool ShowUnreadItemsOnly {
			get { return myGrid.ShowUnreadItemsOnly; }
			set { myGrid.ShowUnreadItemsOnly = value; }
		}

		public bool ShowFlaggedItemsOnly {
			get { return myGrid.ShowFlaggedItemsOnly; }
			set { myGrid.ShowFlaggedItemsOnly = value; }
		}

		public int ShowItemsNewerThanDays {
			get { return myGrid.ShowItemsNewerThanDays; }
			set { myGrid.ShowItemsNewerThanDays = value; }
		}

		public void actionAddNewCategory() { myTree.AddNewCategory(); }
		public bool canAddNewCategory() { return true; }

		public void actionEditSelectedCategory() { myTree.EditSelectedCategory(); }
		/// <summary>
		/// Special categories cannot be edited or deleted; only an ordinary selected category
		/// qualifies.
		/// </summary>
		public bool canEditSelectedCategory() {
			return SelectedCategory != null && !SelectedCategory.IsSpecial;
		}

		public void actionDeleteSelectedCategory() {
			// The && short-circuits, so the confirmation dialog, and the SelectedCategory.Name
			// lookup inside it, run only when deletion is allowed.
			if (canDeleteSelectedCategory() && InputBox.Confirm("Delete Category " + SelectedCategory.Name + "?", "Confirmation")) {
				myTree.DeleteSelectedCategory();
			}
		}
		public bool canDeleteSelectedCategory() { return SelectedCategory != null && !SelectedCategory.IsSpecial; }

		public void actionAddNewChannel() { myTree.AddNewChannel(); }
		public bool canAddNewChannel() { return true; }

		public void actionEditSelectedChannel() { myTree.EditSelectedChannel(); }
		public bool canEditSelectedChannel() { return SelectedChannel != null; }

		public void actionDeleteSelectedChannel() {
			if (canDeleteSelectedChannel() && InputBox.Confirm("Delete Feed " + SelectedChannel.GetDisplayTitle() + "?", "Confirmation")) {
				myTree.DeleteSelectedChannel();
			}
		}
		public bool canDeleteSelectedChannel() { return SelectedChannel != null; }

		public void actionRefreshAll() {
			myManager.RefreshAll();
		}

		public bool canRefreshAll() { return true; }

		public void actionRefreshSelectedCategory() {
			// The null guard matches canRefreshSelectedCategory, so calling this with nothing
			// selected does nothing.
			if (SelectedCategory != null) {
				myManager.RefreshCategory(SelectedCategory);
			}
		}

		public bool canRefreshSelectedCategory() { return SelectedCategory != null; }

		public void actionRefreshSelectedChannel() {
			if (SelectedChannel != null) {
				myManager.RefreshChannel(SelectedChannel);
			}
		}
		public bool canRefreshSelectedChannel() { return SelectedChannel != null; }

		/// <summary>
		/// The text action selects Auto mode. Each can method returns false for the mode already
		/// active, so the control for the current mode is disabled.
		/// </summary>
		public void actionPreviewText() { PreviewType = ERssItemPreview.Auto; }
		public bool canPreviewText() { return PreviewType != ERssItemPreview.Auto; }

		public void actionPreviewLink() { PreviewType = ERssItemPreview.Link; }
		public bool canPreviewLink() { return PreviewType != ERssItemPreview.Link; }

		/// <summary>
		/// The parent form is the dialog's owner, and this control is the target whose settings are
		/// edited.
		/// </summary>
		public void actionDisplaySettings() { RssDisplaySettingsDialog.Execute(this.ParentForm, this);  }
		public bool canDisplaySettings() { return true; }
		#endregion

		#region Our Menu Items
		/// <summary>
		/// Each call builds new items whose Enabled flags are a snapshot of the can methods at that
		/// moment; they are not updated later. The result has 13 entries: ten actions in four
		/// groups split by three "-" separator items.
		/// </summary>
		public MenuItem[] GetMenuItems() {
			MenuItem miCategoryAddNew = new MenuItem("Add New Category");
			miCategoryAddNew.Click += new System.EventHandler(miCategoryAddNew_Click);
			miCategoryAddNew.Enabled = canAddNewCategory();

			MenuItem miCategoryEdit = new MenuItem("Edit Selected Category");
			miCategoryEdit.Click += new System.EventHandler(miCategoryEdit_Click);
			miCategoryEdit.Enabled = canEditSelectedCategory();

			MenuItem miCategoryDelete = new MenuItem("Delete Selected Category");
			miCategoryDelete.Click += new System.EventHandler(miCategoryDelete_Click);
			miCategoryDelete.Enabled = canDeleteSelectedCategory();

			MenuItem miChannelAddNew = new MenuItem("Add New Feed");
			miChannelAddNew.Click += new System.EventHandler(miChannelAddNew_Click);
			miChannelAddNew.Enabled = canAddNewChannel();

			MenuItem miChannelEdit = new MenuItem("Edit Selected Feed");
			miChannelEdit.Click += new System.EventHandler(miChannelEdit_Click);
			miChannelEdit.Enabled = canEditSelectedChannel();

			MenuItem miChannelDelete = new MenuItem("Delete Selected Feed");
			miChannelDelete.Click += new System.EventHandler(miChannelDelete_Click);
			miChannelDelete.Enabled = canDeleteSelectedChannel();


			MenuItem miRefreshChannel = new MenuItem("Refresh Selected Feed");
			miRefreshChannel.Click += new System.EventHandler(miRefreshChannel_Click);
			miRefreshChannel.Enabled = canRefreshSelectedChannel();

			MenuItem miRefreshCategory = new MenuItem("Refresh Selected Category");
			miRefreshCategory.Click += new System.EventHandler(miRefreshCategory_Click);
			miRefreshCategory.Enabled = canRefreshSelectedCategory();

			MenuItem miRefreshAll = new MenuItem("Refresh All");
			miRefreshAll.Click += new System.EventHandler(miRefreshAll_Click);
			miRefreshAll.Enabled = canRefreshAll();

			MenuItem miDisplaySettings = new MenuItem("Display Settings...");
			miDisplaySettings.Click += new System.EventHandler(miDisplaySettings_Click);
			miDisplaySettings.Enabled = canDisplaySettings();

			MenuItem[] res = {
								 miCategoryAddNew, miCategoryEdit, miCategoryDelete,
								 new MenuItem("-"),
								 miChannelAddNew, miChannelEdit, miChannelDelete,
								 new MenuItem("-"),
								 miRefreshChannel, miRefreshCategory, miRefreshAll,
								 new MenuItem("-"),
								 miDisplaySettings
							 };
			return res;
		}

		private void miCategoryAddNew_Click(object sender, EventArgs e) { actionAddNewCategory(); }
		private void miCategoryEdit_Click(object sender, EventArgs e) { actionEditSelectedCategory(); }
		private void miCategoryDelete_Click(object sender, EventArgs e) { actionDeleteSelectedCategory(); }

		private void miChannelAddNew_Click(object sender, EventArgs e) { actionAddNewChannel(); }
		private void miChannelEdit_Click(object sender, EventArgs e) { actionEditSelectedChannel(); }
		private void miChannelDelete_Click(object sender, EventArgs e) { actionDeleteSelectedChannel(); }

		private void miRefreshChannel_Click(object sender, EventArgs e) { actionRefreshSelectedChannel(); }
		private void miRefreshCategory_Click(object sender, EventArgs e) { actionRefreshSelectedCategory(); }
		private void miRefreshAll_Click(object sender, EventArgs e) { actionRefreshAll(); }
		#endregion

		#region Links
		/// <summary>
		/// All three panes feed the same outgoing LinkRequest event, so subscribers cannot tell
		/// which pane raised a link.
		/// </summary>
		private void myTree_LinkRequest(string s) { fireLinkRequest(s); }
		private void myGrid_LinkRequest(string s) { fireLinkRequest(s); }
		private void myPreview_LinkRequest(string s) { fireLinkRequest(s); }

		private void miDisplaySettings_Click(object sender, EventArgs e) { actionDisplaySettings(); }

		#endregion
	}
}
