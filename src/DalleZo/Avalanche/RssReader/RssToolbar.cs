/*
 * Builds a toolbar of RSS reader commands and filter controls and connects it to the RSS control
 * of whichever form is active. The items are created once and start disabled. EasyActivate or
 * SetParent then picks a control, stores it in myParent, attaches the event handlers and enables
 * each command according to the control's can* queries. Button clicks are forwarded to the
 * matching action method on myParent, and the filter items write their values back to the
 * control's properties. EasyDeactivate or SetParent(null) disables everything, detaches the
 * handlers and clears myParent, so the items stay inert until a control is attached again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

using DalleZo.Windows.Forms;
using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.PlugIn;

using LorleZo;

namespace DalleZo.Avalanche.RssReader {
	/// <summary>
	/// Within this class the item objects are created only in the constructor; activation changes
	/// just their handlers, Enabled state and values.
	/// </summary>
	public class RssToolbar : EasyCommonPlugInToolbar {
		public EasyToolbarPushButton AddNewCategory;
		public EasyToolbarPushButton EditCategory;
		public EasyToolbarPushButton DeleteCategory;

		public EasyToolbarPushButton AddNewChannel;
		public EasyToolbarPushButton EditChannel;
		public EasyToolbarPushButton DeleteChannel;

		public EasyToolbarPushButton RefreshChannel;
		public EasyToolbarPushButton RefreshCategory;
		public EasyToolbarPushButton RefreshAll;

		public EasyToolbarPushButton PreviewText;
		public EasyToolbarPushButton PreviewLink;

		public EasyToolbarCheckButton ShowUnreadItemsOnly;
		public EasyToolbarCheckButton ShowFlaggedItemsOnly;
		public EasyToolbarNumericUpDown ShowItemsNewerThan;

		/// <summary>
		/// Control the toolbar currently drives, or null when none is attached; the click and
		/// check-box handlers test it before forwarding, so while it is null those items do
		/// nothing.
		/// </summary>
		private RssControl myParent = null;

		/// <summary>
		/// Creates each item with a command id, caption, tooltip and image, except the day counter,
		/// which gets a -1 to 999 range instead.
		/// </summary>
		public RssToolbar() : base("Rss Reader Toolbar") {
			// Create The Toolbar Items
			AddNewCategory = EasyToolbarBuilder.CreatePushButton("RSS.NewCategory", "New Category", "Add New RSS Category", AvalancheResources.AvalancheImages.Rss.CategoryAdd, ToolbarItemDisplayStyle.Image);
			EditCategory = EasyToolbarBuilder.CreatePushButton("RSS.EditCategory", "Edit Category", "Edit Selected RSS Category", AvalancheResources.AvalancheImages.Rss.CategoryEdit, ToolbarItemDisplayStyle.Image);
			DeleteCategory = EasyToolbarBuilder.CreatePushButton("RSS.DeleteCategory", "Delete Category", "Delete Selected RSS Category", AvalancheResources.AvalancheImages.Rss.CategoryDelete, ToolbarItemDisplayStyle.Image);

			AddNewChannel = EasyToolbarBuilder.CreatePushButton("RSS.NewFeed", "New Feed", "Add New RSS Feed", AvalancheResources.AvalancheImages.Rss.FeedAdd, ToolbarItemDisplayStyle.Image);
			EditChannel = EasyToolbarBuilder.CreatePushButton("RSS.EditFeed", "Edit Feed", "Edit Selected RSS Feed", AvalancheResources.AvalancheImages.Rss.FeedEdit, ToolbarItemDisplayStyle.Image);
			DeleteChannel = EasyToolbarBuilder.CreatePushButton("RSS.DeleteFeed", "Delete Feed", "Delete Selected RSS Feed", AvalancheResources.AvalancheImages.Rss.FeedDelete, ToolbarItemDisplayStyle.Image);

			RefreshChannel = EasyToolbarBuilder.CreatePushButton("RSS.RefreshFeed", "Refresh Feed", "Refresh Selected RSS Feed", AvalancheResources.AvalancheImages.Rss.FeedRefresh, ToolbarItemDisplayStyle.Image);
			RefreshCategory = EasyToolbarBuilder.CreatePushButton("RSS.RefreshCategory", "Refresh Category", "Refresh Selected RSS Category", AvalancheResources.AvalancheImages.Rss.CategoryRefresh, ToolbarItemDisplayStyle.Image);
			RefreshAll = EasyToolbarBuilder.CreatePushButton("RSS.RefreshAll", "Refresh All", "Refresh All Defined RSS Feeds", AvalancheResources.AvalancheImages.Rss.RefreshAll, ToolbarItemDisplayStyle.Image);

			PreviewText = EasyToolbarBuilder.CreatePushButton("RSS.PreviewText", "Preview Text", "Preview Selected RSS Item's description", AvalancheResources.AvalancheImages.Rss.PreviewText, ToolbarItemDisplayStyle.Image);
			PreviewLink = EasyToolbarBuilder.CreatePushButton("RSS.PreviewLink", "Preview Link", "Preview Selected RSS Item's link", AvalancheResources.AvalancheImages.Rss.PreviewLink, ToolbarItemDisplayStyle.Image);

			ShowUnreadItemsOnly = EasyToolbarBuilder.CreateCheckButton("RSS.UnreadOnly", "Unread Only", "Show Only Unread RSS Items", AvalancheResources.AvalancheImages.Rss.StoryClosed, ToolbarItemDisplayStyle.Image);
			ShowFlaggedItemsOnly = EasyToolbarBuilder.CreateCheckButton("RSS.FlaggedOnly", "Flagged Only", "Show Only Flagged RSS Items", AvalancheResources.AvalancheImages.Rss.StoryFlagged, ToolbarItemDisplayStyle.Image);
			ShowItemsNewerThan = EasyToolbarBuilder.CreateNumericUpDown("RSS.NewerThan", "Newer Than", "Show Only Items Newer Than Number of Days", -1, 999);

			// Argument order is the on-screen order, in five groups split by separators; it
			// differs from the field order, e.g. RefreshAll comes before RefreshCategory and
			// RefreshChannel.
			Add(	AddNewCategory, EditCategory, DeleteCategory,
				EasyToolbar.SEPARATOR,
				AddNewChannel, EditChannel, DeleteChannel,
				EasyToolbar.SEPARATOR,
				RefreshAll, RefreshCategory, RefreshChannel,
				EasyToolbar.SEPARATOR,
				PreviewText, PreviewLink,
				EasyToolbar.SEPARATOR,
				ShowUnreadItemsOnly,
				ShowFlaggedItemsOnly,
				ShowItemsNewerThan
				);
			// No control is attached and no handlers are subscribed yet, so everything starts
			// disabled until EasyActivate or SetParent runs.
			clearEnablements();
		}

		/// <summary>
		/// The active Avalanche form is cast with 'as', so any other form type, or no form, yields
		/// null rather than an exception.
		/// </summary>
		public RssReaderForm ActiveRssForm {
			get {
				return this.ActiveAvalancheForm as RssReaderForm;
			}
		}

		public RssControl ActiveRssControl {
			get {
				RssReaderForm myActiveRssForm = this.ActiveRssForm;
				if (myActiveRssForm != null) { 
					return myActiveRssForm.RssControl;
				}
				return null;
			}
		}

		/// <summary>
		/// If the active form has no RSS control, myParent stays null and the method returns before
		/// touching handlers or item state.
		/// </summary>
		public override void EasyActivate() {
			myParent = this.ActiveRssControl;
			if (myParent == null) {
				return;
			}
			// updateValues runs last so the filter items show this control's settings rather than
			// those left from the previously active form.
			subscribeToEvents();
			setEnablements(myParent);
			updateValues(myParent);
		}

		/// <summary>
		/// Reverse of EasyActivate: disables the items, detaches the handlers and forgets the
		/// control, so a later click cannot reach a form that is no longer active.
		/// </summary>
		public override void EasyDeactivate() {
			clearEnablements();
			unsubscribeFromEvents();
			myParent = null;
		}

		/// <summary>
		/// Lets outside code re-query the control's can* methods when the state they depend on may
		/// have changed; does nothing while no control is attached.
		/// </summary>
		public void UpdateEnablements() {
			if (myParent != null) {
				setEnablements(myParent);
			}
		}

		/// <summary>
		/// Each call adds one more copy of every handler, so it must be balanced by
		/// unsubscribeFromEvents; activation and deactivation pair the two.
		/// </summary>
		private void subscribeToEvents() {
			AddNewCategory.Click += new EventHandler(AddNewCategory_Click);
			EditCategory.Click += new EventHandler(EditCategory_Click);
			DeleteCategory.Click += new EventHandler(DeleteCategory_Click);

			AddNewChannel.Click += new EventHandler(AddNewChannel_Click);
			EditChannel.Click += new EventHandler(EditChannel_Click);
			DeleteChannel.Click += new EventHandler(DeleteChannel_Click);

			RefreshChannel.Click += new EventHandler(RefreshChannel_Click);
			RefreshCategory.Click += new EventHandler(RefreshCategory_Click);
			RefreshAll.Click += new EventHandler(RefreshAll_Click);

			PreviewText.Click += new EventHandler(PreviewText_Click);
			PreviewLink.Click += new EventHandler(PreviewLink_Click);

			ShowUnreadItemsOnly.CheckedChanged += new EventHandler(ShowUnreadItemsOnly_CheckedChanged);
			ShowFlaggedItemsOnly.CheckedChanged += new EventHandler(ShowFlaggedItemsOnly_CheckedChanged);
			ShowItemsNewerThan.ValueChanged += new EventHandler(ShowItemsNewerThan_ValueChanged);
		}

		/// <summary>
		/// Removing with freshly created delegates works because delegate equality compares target
		/// and method, so these match the ones added in subscribeToEvents; removing a handler that
		/// was never added has no effect.
		/// </summary>
		private void unsubscribeFromEvents() {
			AddNewCategory.Click -= new EventHandler(AddNewCategory_Click);
			EditCategory.Click -= new EventHandler(EditCategory_Click);
			DeleteCategory.Click -= new EventHandler(DeleteCategory_Click);

			AddNewChannel.Click -= new EventHandler(AddNewChannel_Click);
			EditChannel.Click -= new EventHandler(EditChannel_Click);
			DeleteChannel.Click -= new EventHandler(DeleteChannel_Click);

			RefreshChannel.Click -= new EventHandler(RefreshChannel_Click);
			RefreshCategory.Click -= new EventHandler(RefreshCategory_Click);
			RefreshAll.Click -= new EventHandler(RefreshAll_Click);

			PreviewText.Click -= new EventHandler(PreviewText_Click);
			PreviewLink.Click -= new EventHandler(PreviewLink_Click);

			ShowUnreadItemsOnly.CheckedChanged -= new EventHandler(ShowUnreadItemsOnly_CheckedChanged);
			ShowFlaggedItemsOnly.CheckedChanged -= new EventHandler(ShowFlaggedItemsOnly_CheckedChanged);
			ShowItemsNewerThan.ValueChanged -= new EventHandler(ShowItemsNewerThan_ValueChanged);
		}

		/// <summary>
		/// Each command button mirrors the matching can* query on c; the two check buttons and the
		/// day counter do not consult c and are simply enabled.
		/// </summary>
		private void setEnablements(RssControl c) {
			AddNewCategory.Enabled = c.canAddNewCategory();
			EditCategory.Enabled = c.canEditSelectedCategory();
			DeleteCategory.Enabled = c.canDeleteSelectedCategory();

			AddNewChannel.Enabled = c.canAddNewChannel();
			EditChannel.Enabled = c.canEditSelectedChannel();
			DeleteChannel.Enabled = c.canDeleteSelectedChannel();

			RefreshChannel.Enabled = c.canRefreshSelectedChannel();
			RefreshCategory.Enabled = c.canRefreshSelectedCategory();
			RefreshAll.Enabled = c.canRefreshAll();

			PreviewText.Enabled = c.canPreviewText();
			PreviewLink.Enabled = c.canPreviewLink();

			ShowUnreadItemsOnly.Enabled = true;
			ShowFlaggedItemsOnly.Enabled = true;
			ShowItemsNewerThan.Enabled = true;
		}

		/// <summary>
		/// Disables all fourteen items, filters included.
		/// </summary>
		private void clearEnablements() {
			AddNewCategory.Enabled = false;
			EditCategory.Enabled = false;
			DeleteCategory.Enabled = false;

			AddNewChannel.Enabled = false;
			EditChannel.Enabled = false;
			DeleteChannel.Enabled = false;

			RefreshChannel.Enabled = false;
			RefreshCategory.Enabled = false;
			RefreshAll.Enabled = false;

			PreviewText.Enabled = false;
			PreviewLink.Enabled = false;

			ShowUnreadItemsOnly.Enabled = false;
			ShowFlaggedItemsOnly.Enabled = false;
			ShowItemsNewerThan.Enabled = false;
		}

		/// <summary>
		/// Copies the control's three filter settings into the toolbar, the opposite direction from
		/// the change handlers; a null control leaves the items unchanged.
		/// </summary>
		private void updateValues(RssControl c) {
			if (c != null) {
				ShowUnreadItemsOnly.Checked = c.ShowUnreadItemsOnly;
				ShowFlaggedItemsOnly.Checked = c.ShowFlaggedItemsOnly;
				ShowItemsNewerThan.Value = c.ShowItemsNewerThanDays;
			}
		}

		/// <summary>
		/// This and the next eight click handlers share one pattern: forward to the same-named
		/// action on myParent, and skip when no control is attached.
		/// </summary>
		private void AddNewCategory_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionAddNewCategory();
			}
		}

		private void EditCategory_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionEditSelectedCategory();
			}
		}

		private void DeleteCategory_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionDeleteSelectedCategory();
			}
		}

		private void AddNewChannel_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionAddNewChannel();
			}
		}

		private void EditChannel_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionEditSelectedChannel();
			}
		}

		private void DeleteChannel_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionDeleteSelectedChannel();
			}
		}

		private void RefreshChannel_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionRefreshSelectedChannel();
			}
		}

		private void RefreshCategory_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionRefreshSelectedCategory();
			}
		}

		private void RefreshAll_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionRefreshAll();
			}
		}

		/// <summary>
		/// Attaches or detaches a control directly rather than through the active form; unlike
		/// EasyActivate it does not copy the filter values, so those items keep what they showed
		/// before.
		/// </summary>
		public void SetParent(RssControl parent) {
			myParent = parent;
			if (myParent != null) {
				subscribeToEvents();
				setEnablements(parent);
			} else {
				unsubscribeFromEvents();
				clearEnablements();
			}
		}

		private void PreviewText_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionPreviewText();
				// Enablements are recomputed after the preview runs so the buttons match whatever
				// state the action left in the control; PreviewLink_Click does the same.
				setEnablements(myParent);
			}
		}

		private void PreviewLink_Click(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.actionPreviewLink();
				setEnablements(myParent);
			}
		}

		private void ShowUnreadItemsOnly_CheckedChanged(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.ShowUnreadItemsOnly = ShowUnreadItemsOnly.Checked;
			}
		}

		private void ShowFlaggedItemsOnly_CheckedChanged(object sender, EventArgs e) {
			if (myParent != null) {
				myParent.ShowFlaggedItemsOnly = ShowFlaggedItemsOnly.Checked;
			}
		}

		private void ShowItemsNewerThan_ValueChanged(object sender, EventArgs e) {
			// The counter's value is converted to an Int32 day count before it is stored on the
			// control; its range was set to -1 to 999 in the constructor.
			int val = (Int32)ShowItemsNewerThan.Value;
			myParent.ShowItemsNewerThanDays = val;
		}
	}
}
