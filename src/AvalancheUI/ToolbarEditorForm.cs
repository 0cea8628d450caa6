/*
 * A modal editor over a ToolbarManager with three lists: the toolbars, the items of the selected
 * toolbar, and the items allowed on it. Each button edits the manager directly. Changed then rolls
 * that edit back and replays it through the undo buffer as a ToolbarCustomizedAction, so every
 * edit applies at once and is one undo step. After each change the lists are rebuilt from the
 * manager and the relevant toolbar is selected again. Rename and Delete are enabled only for
 * custom toolbars.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Customizes the toolbars of a main window: the items of each toolbar, custom toolbars of the
	/// user's own, and a reset of the built-in toolbars to their default items. Changes apply at
	/// once.
	/// </summary>
	public class ToolbarEditorForm : Form
	{
		private readonly ToolbarManager myToolbarManager;
		private readonly ListBox myToolbarsListBox;
		private readonly ListBox myItemsListBox;
		private readonly ListBox myAvailableListBox;
		private readonly Button myRenameButton;
		private readonly Button myDeleteButton;

		public static void CustomizeToolbars(IWin32Window owner, ToolbarManager toolbarManager)
		{
			using (ToolbarEditorForm form = new ToolbarEditorForm(toolbarManager))
			{
				form.ShowDialog(owner);
			}
		}

		private ToolbarEditorForm(ToolbarManager toolbarManager)
		{
			myToolbarManager = toolbarManager;
			Text = "Customize Toolbars";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(620, 340);

			myToolbarsListBox = AddList("Toolbars:", 12);
			myItemsListBox = AddList("Items on the toolbar:", 212);
			myAvailableListBox = AddList("Available items:", 412);
			// This handler keeps the item lists and the Rename and Delete buttons in step with the
			// selected toolbar.
			myToolbarsListBox.SelectedIndexChanged += delegate { ShowToolbarItems(); };

			AddButton("&New...", 12, 260, new EventHandler(OnNewToolbar));
			myRenameButton = AddButton("Re&name...", 82, 260, new EventHandler(OnRenameToolbar));
			myDeleteButton = AddButton("&Delete", 152, 260, new EventHandler(OnDeleteToolbar));
			AddButton("&Remove", 212, 260, new EventHandler(OnRemoveItem));
			AddButton("&Add", 412, 260, new EventHandler(OnAddItem));
			AddButton("Re&set", 12, 300, new EventHandler(OnReset));
			Button close = DialogButtons.Add(this, "Close", DialogResult.OK, 498, 300);
			AcceptButton = close;
			CancelButton = close;

			// Passing null selects the first toolbar, if there is one, and fills the item lists.
			FillToolbars(null);
		}

		private ListBox AddList(string caption, int left)
		{
			Label label = new Label();
			label.Text = caption;
			label.SetBounds(left, 12, 196, 18);
			Controls.Add(label);
			ListBox list = new ListBox();
			list.SetBounds(left, 32, 196, 220);
			Controls.Add(list);
			return list;
		}

		private Button AddButton(string text, int left, int top, EventHandler onClick)
		{
			Button button = new Button();
			button.Text = text;
			button.SetBounds(left, top, 66, 26);
			button.Click += onClick;
			Controls.Add(button);
			return button;
		}

		private string SelectedToolbar
		{
			// Null when no toolbar is selected, for example when the manager has no toolbars.
			get { return (string)myToolbarsListBox.SelectedItem; }
		}

		private void FillToolbars(string select)
		{
			myToolbarsListBox.Items.Clear();
			foreach (ToolbarInfo info in myToolbarManager.Toolbars)
			{
				myToolbarsListBox.Items.Add(info.Name);
			}
			// A requested name that is not in the list gives -1 from IndexOf, and Math.Max then
			// falls back to the first toolbar.
			int index = select != null ? myToolbarsListBox.Items.IndexOf(select) : 0;
			if (myToolbarsListBox.Items.Count > 0)
				myToolbarsListBox.SelectedIndex = Math.Max(0, index);
			// Setting SelectedIndex may already have refreshed the lists through the selection
			// event. That does not happen when the list is empty or the index is unchanged, so
			// this call covers those cases.
			ShowToolbarItems();
		}

		private void ShowToolbarItems()
		{
			myItemsListBox.Items.Clear();
			myAvailableListBox.Items.Clear();
			string toolbar = SelectedToolbar;
			bool isCustom = toolbar != null && myToolbarManager.IsCustomToolbar(toolbar);
			myRenameButton.Enabled = isCustom;
			myDeleteButton.Enabled = isCustom;
			if (toolbar == null)
				return;
			foreach (ToolbarInfo info in myToolbarManager.Toolbars)
			{
				if (info.Name == toolbar)
					myItemsListBox.Items.AddRange(info.ItemNames);
			}
			foreach (ToolbarItemGroupInfo group in myToolbarManager.GetToolbarItemGroupInfos())
			{
				foreach (ToolbarItemInfo item in group.ItemInfos)
				{
					// The manager decides, per toolbar, which items are offered in the available
					// list.
					if (myToolbarManager.IsToolbarItemAllowed(toolbar, item.Name))
						myAvailableListBox.Items.Add(item.Name);
				}
			}
		}

		private void OnAddItem(object sender, EventArgs e)
		{
			if (SelectedToolbar == null || myAvailableListBox.SelectedItem == null)
				return;
			// The new item goes just after the selected item, or at the end when nothing is
			// selected. With five items at 0 to 4 and item 2 selected, it is inserted at 3.
			int index = myItemsListBox.SelectedIndex >= 0 ? myItemsListBox.SelectedIndex + 1 : myItemsListBox.Items.Count;
			// The data from before the edit is kept so that Changed can record it as the undo
			// state.
			ToolbarsData oldData = myToolbarManager.ToolbarsData;
			myToolbarManager.InsertToolbarItem((string)myAvailableListBox.SelectedItem, SelectedToolbar, index);
			Changed(oldData, SelectedToolbar);
		}

		private void OnRemoveItem(object sender, EventArgs e)
		{
			if (SelectedToolbar == null || myItemsListBox.SelectedIndex < 0)
				return;
			ToolbarsData oldData = myToolbarManager.ToolbarsData;
			// Items are removed by position, so duplicate items on a toolbar are removed one at a
			// time.
			myToolbarManager.RemoveToolbarItem(SelectedToolbar, myItemsListBox.SelectedIndex);
			Changed(oldData, SelectedToolbar);
		}

		private void OnNewToolbar(object sender, EventArgs e)
		{
			string name = "";
			// The name is trimmed only after IsNewName has checked it, so surrounding spaces never
			// become part of a toolbar name.
			if (InputBox.Execute(Text, "Name of the new toolbar:", ref name, this) && IsNewName(name))
			{
				ToolbarsData oldData = myToolbarManager.ToolbarsData;
				myToolbarManager.AddCustomToolbar(name.Trim());
				Changed(oldData, name.Trim());
			}
		}

		private void OnRenameToolbar(object sender, EventArgs e)
		{
			string oldName = SelectedToolbar;
			string name = oldName;
			// The old name is the starting text so the user can edit it. Leaving it unchanged
			// fails IsNewName, because that name is already defined.
			if (oldName != null && InputBox.Execute(Text, "New name of the toolbar:", ref name, this) && IsNewName(name))
			{
				ToolbarsData oldData = myToolbarManager.ToolbarsData;
				myToolbarManager.RenameCustomToolbar(oldName, name.Trim());
				Changed(oldData, name.Trim());
			}
		}

		private void OnDeleteToolbar(object sender, EventArgs e)
		{
			if (SelectedToolbar != null)
			{
				ToolbarsData oldData = myToolbarManager.ToolbarsData;
				myToolbarManager.RemoveCustomToolbar(SelectedToolbar);
				Changed(oldData, null);
			}
		}

		private void OnReset(object sender, EventArgs e)
		{
			ToolbarsData oldData = myToolbarManager.ToolbarsData;
			myToolbarManager.ResetToolbars();
			Changed(oldData, SelectedToolbar);
		}

		private bool IsNewName(string name)
		{
			// A blank name is refused silently, while a duplicate name gets a message.
			if (name == null || name.Trim().Length == 0)
				return false;
			if (myToolbarManager.IsToolbarDefined(name.Trim()))
			{
				MessageBox.Show(this, "A toolbar named " + name.Trim() + " exists already.", Text);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The edit made on the manager is taken back and made again as an undoable customization,
		/// which rebuilds the changed toolbars and shows new ones.
		/// </summary>
		private void Changed(ToolbarsData oldData, string select)
		{
			// The order matters: newData is read first, then the manager is set back to oldData.
			// That way Execute applies the change starting from the old state, and the undo buffer
			// holds both states.
			ToolbarsData newData = myToolbarManager.ToolbarsData;
			myToolbarManager.ToolbarsData = oldData;
			UndoBuffer.Get.Execute(new ToolbarCustomizedAction(myToolbarManager, oldData, newData));
			FillToolbars(select);
		}
	}
}
