using System;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;

namespace DalleZo.Avalanche.RssReader.Dialogs
{
	/// <summary>
	/// Asks for the name and description of a new or edited RSS category and stores it in the
	/// manager. A name the category set refuses (empty or taken) is reported and asked again.
	/// </summary>
	public class CategoryDialog : AutoLayoutDialog
	{
		private TextBox txtName = new TextBox();
		private TextBox txtDescription = new TextBox();
		private RssManager myManager;
		private RssCategory myOriginal;
		private RssCategory myResult;

		private CategoryDialog(RssManager manager, RssCategory original)
		{
			myManager = manager;
			myOriginal = original;
			Caption = original == null ? "New Category" : "Edit Category";
			txtName.Width = txtDescription.Width = 240;
			if (original != null)
			{
				txtName.Text = original.Name;
				txtDescription.Text = original.Description;
			}
			SetControls(new string[] { "Name", "Description" }, new Control[] { txtName, txtDescription });
		}

		/// <summary>
		/// Returns the added category, or null when the user cancels.
		/// </summary>
		public static RssCategory AddNew(IWin32Window parent, RssManager manager)
		{
			return show(parent, manager, null);
		}

		/// <summary>
		/// Returns the category that replaced cat, or null when the user cancels.
		/// </summary>
		public static RssCategory Edit(IWin32Window parent, RssManager manager, RssCategory cat)
		{
			return show(parent, manager, cat);
		}

		private static RssCategory show(IWin32Window parent, RssManager manager, RssCategory original)
		{
			using (CategoryDialog dlg = new CategoryDialog(manager, original))
			{
				return dlg.ShowDialog(parent) == DialogResult.OK ? dlg.myResult : null;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				try
				{
					string name = txtName.Text.Trim();
					string description = txtDescription.Text.Trim();
					if (myOriginal == null)
					{
						int id = myManager.Categories.AddNew(new RssCategory(0, name, description));
						myResult = myManager.Categories[id];
					}
					else
					{
						myResult = new RssCategory(myOriginal.Id, name, description);
						myManager.ReplaceCategory(myOriginal, myResult);
					}
				}
				catch (RssException ex)
				{
					MessageBox.Show(this, ex.Message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel = true;
				}
			}
			base.OnClosing(e);
		}
	}
}
