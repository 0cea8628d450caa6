/*
 * Collects the settings of one RSS channel and, on OK, creates the channel through
 * RssManager.AddNewChannel or writes the settings back into the existing channel. The constructor
 * loads an RssChannelData (the channel's UdfData or the defaults) into five controls. OnClosing
 * checks the address and copies the control values back before the form closes, and show returns
 * myChannel only when the result is OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Avalanche.RssReader.Dialogs
{
	/// <summary>
	/// Asks for the feed address, title, category, refresh interval and item lifetime of a new or
	/// edited RSS channel and stores them in the manager. A channel needs an address.
	/// </summary>
	public class ChannelDialog : AutoLayoutDialog
	{
		private TextBox txtLink = new TextBox();
		private TextBox txtTitle = new TextBox();
		private ComboBox cbCategory = new ComboBox();
		private NumericUpDown udRefresh = new NumericUpDown();
		private NumericUpDown udRemoveAfter = new NumericUpDown();
		private RssManager myManager;
		private RssChannel myChannel;
		private RssChannelData myData;

		private ChannelDialog(RssManager manager, RssChannel channel, RssCategory category)
		{
			myManager = manager;
			myChannel = channel;
			// A new channel starts from the defaults. A given category is preselected only when it
			// is not a special one.
			myData = channel != null ? channel.UdfData : RssChannelData.GetDefault();
			if (channel == null && category != null && !category.IsSpecial)
				myData.CategoryId = category.Id;
			Caption = channel == null ? "New Channel" : "Edit Channel";

			txtLink.Width = txtTitle.Width = 300;
			txtLink.Text = myData.Link;
			txtTitle.Text = myData.Title;
			cbCategory.DropDownStyle = ComboBoxStyle.DropDownList;
			cbCategory.DisplayMember = "Name";
			cbCategory.Width = 200;
			// Item 0 is the unassigned description as a plain string. It is the fallback
			// selection, and because it is not an RssCategory it is saved as CategoryId 0.
			cbCategory.Items.Add(RssCategory.Unassigned.Description);
			foreach (RssCategory cat in manager.GetCategories(false, false))
			{
				// Categories are matched by Id. When none matches, the selection falls back to
				// item 0 below.
				int index = cbCategory.Items.Add(cat);
				if (cat.Id == myData.CategoryId)
					cbCategory.SelectedIndex = index;
			}
			if (cbCategory.SelectedIndex < 0)
				cbCategory.SelectedIndex = 0;
			udRefresh.Minimum = 1;
			udRefresh.Maximum = 24 * 60;
			// Stored values are clamped to 1 to 1440 minutes (24 * 60) before assignment, because
			// NumericUpDown throws outside its range. For example, a stored 0 shows as 1.
			udRefresh.Value = Math.Max(udRefresh.Minimum, Math.Min(udRefresh.Maximum, myData.RefreshIntervalMins));
			udRemoveAfter.Minimum = 1;
			udRemoveAfter.Maximum = 3650;
			// The item lifetime is kept between 1 and 3650 days in the same way.
			udRemoveAfter.Value = Math.Max(udRemoveAfter.Minimum, Math.Min(udRemoveAfter.Maximum, myData.RemoveAfterDays));
			SetControls(new string[] { "Feed address", "Title", "Category", "Refresh every (minutes)", "Remove items after (days)" },
				new Control[] { txtLink, txtTitle, cbCategory, udRefresh, udRemoveAfter });
		}

		/// <summary>
		/// Returns the added channel, or null when the user cancels.
		/// </summary>
		public static RssChannel AddNew(IWin32Window parent, RssManager manager, RssCategory category)
		{
			return show(parent, manager, null, category);
		}

		/// <summary>
		/// Returns the edited channel, or null when the user cancels.
		/// </summary>
		public static RssChannel Edit(IWin32Window parent, RssManager manager, RssChannel channel, RssCategory category)
		{
			return show(parent, manager, channel, category);
		}

		private static RssChannel show(IWin32Window parent, RssManager manager, RssChannel channel, RssCategory category)
		{
			using (ChannelDialog dlg = new ChannelDialog(manager, channel, category))
			{
				return dlg.ShowDialog(parent) == DialogResult.OK ? dlg.myChannel : null;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Checks and copying run only for OK. Cancel or closing the window leaves the channel
			// untouched.
			if (DialogResult == DialogResult.OK)
			{
				if (txtLink.Text.Trim().Length == 0)
				{
					MessageBox.Show(this, "Enter the address of the feed.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					// Cancelling the close keeps the dialog open so the address can be entered.
					e.Cancel = true;
				}
				else
				{
					myData.Link = txtLink.Text.Trim();
					myData.Title = txtTitle.Text.Trim();
					RssCategory cat = cbCategory.SelectedItem as RssCategory;
					myData.CategoryId = cat != null ? cat.Id : 0;
					myData.RefreshIntervalMins = (int)udRefresh.Value;
					myData.RemoveAfterDays = (int)udRemoveAfter.Value;
					// A new channel is created only here, which is how AddNew gets its result. An
					// edit reassigns UdfData so the channel takes the updated settings.
					if (myChannel == null)
						myChannel = myManager.AddNewChannel(myData);
					else
						myChannel.UdfData = myData;
				}
			}
			base.OnClosing(e);
		}
	}
}
