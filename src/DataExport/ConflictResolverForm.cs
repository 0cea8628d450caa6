using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DataExport
{
	/// <summary>
	/// Asks what to do with an imported item whose name is already taken: skip it, overwrite the
	/// existing one, or add it under a new name that no existing item uses. "Apply to all" makes
	/// the answer the default for the rest of the import. The three typed resolver forms map the
	/// choice onto their own conflict-solution enums.
	/// </summary>
	public class ConflictResolverForm : Form
	{
		protected const int CHOICE_SKIP = 0;
		protected const int CHOICE_OVERWRITE = 1;
		protected const int CHOICE_RENAME = 2;

		private readonly HashSet<string> myExistingNames;

		private Label lblMessage;
		private RadioButton rbSkip;
		private RadioButton rbOverwrite;
		private RadioButton rbRename;
		private TextBox txtNewName;
		private CheckBox chkApplyToAll;
		private Button btnOK;
		private Button btnCancel;

		public ConflictResolverForm()
			: this("item", "", "", new string[0], CHOICE_SKIP)
		{
		}

		protected ConflictResolverForm(string itemKind, string name, string details, IEnumerable<string> existingNames, int defaultChoice)
		{
			myExistingNames = new HashSet<string>(existingNames ?? new string[0], StringComparer.OrdinalIgnoreCase);
			InitializeComponent();
			Text = "Import " + itemKind;
			lblMessage.Text = itemKind + " \"" + name + "\" already exists." + details;
			txtNewName.Text = SuggestName(name);
			rbSkip.Checked = defaultChoice == CHOICE_SKIP;
			rbOverwrite.Checked = defaultChoice == CHOICE_OVERWRITE;
			rbRename.Checked = defaultChoice == CHOICE_RENAME;
			txtNewName.Enabled = rbRename.Checked;
		}

		/// <summary>
		/// Ticked when the answer is to be used for every later clash of this import.
		/// </summary>
		public bool IsDefaultAction
		{
			get { return chkApplyToAll.Checked; }
		}

		protected int Choice
		{
			get { return rbRename.Checked ? CHOICE_RENAME : rbOverwrite.Checked ? CHOICE_OVERWRITE : CHOICE_SKIP; }
		}

		protected string NewName
		{
			get { return txtNewName.Text.Trim(); }
		}

		/// <summary>
		/// The first "name (n)" that no existing item uses.
		/// </summary>
		private string SuggestName(string name)
		{
			for (int i = 1; ; i++)
			{
				string candidate = name + " (" + i + ")";
				if (!myExistingNames.Contains(candidate))
					return candidate;
			}
		}

		/// <summary>
		/// Called once the answer is accepted; a rename gives the incoming item its new name here.
		/// </summary>
		protected virtual void ApplyNewName(string newName)
		{
		}

		private void OnOK(object sender, EventArgs e)
		{
			if (Choice == CHOICE_RENAME)
			{
				if (NewName.Length == 0 || myExistingNames.Contains(NewName))
				{
					MessageBox.Show(this, "Enter a name that is not used yet.", Text);
					txtNewName.Focus();
					return;
				}
				ApplyNewName(NewName);
			}
			DialogResult = DialogResult.OK;
		}

		private void OnChoiceChanged(object sender, EventArgs e)
		{
			txtNewName.Enabled = rbRename.Checked;
		}

		private void InitializeComponent()
		{
			lblMessage = new Label();
			rbSkip = new RadioButton();
			rbOverwrite = new RadioButton();
			rbRename = new RadioButton();
			txtNewName = new TextBox();
			chkApplyToAll = new CheckBox();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();

			lblMessage.Location = new Point(12, 9);
			lblMessage.Size = new Size(360, 48);

			rbSkip.Location = new Point(12, 60);
			rbSkip.Size = new Size(360, 20);
			rbSkip.Text = "&Skip the imported one";
			rbSkip.CheckedChanged += new EventHandler(OnChoiceChanged);

			rbOverwrite.Location = new Point(12, 82);
			rbOverwrite.Size = new Size(360, 20);
			rbOverwrite.Text = "&Overwrite the existing one";
			rbOverwrite.CheckedChanged += new EventHandler(OnChoiceChanged);

			rbRename.Location = new Point(12, 104);
			rbRename.Size = new Size(140, 20);
			rbRename.Text = "&Rename it to:";
			rbRename.CheckedChanged += new EventHandler(OnChoiceChanged);

			txtNewName.Location = new Point(152, 104);
			txtNewName.Size = new Size(220, 20);

			chkApplyToAll.Location = new Point(12, 134);
			chkApplyToAll.Size = new Size(360, 20);
			chkApplyToAll.Text = "&Apply to all conflicts";

			btnOK.Location = new Point(216, 164);
			btnOK.Size = new Size(75, 23);
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(OnOK);

			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(297, 164);
			btnCancel.Size = new Size(75, 23);
			btnCancel.Text = "Cancel";

			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(384, 199);
			Controls.AddRange(new Control[] { lblMessage, rbSkip, rbOverwrite, rbRename, txtNewName, chkApplyToAll, btnOK, btnCancel });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
