/*
 * A modal dialog for choosing the fields shown in a spread matrix cell and for keeping named field
 * lists, whose names are their own field name list strings. The combo lists the stored lists plus
 * the current one. The selection control offers every field from SMCellDef.CreateFull() and shows
 * the chosen ones. Choosing a combo entry loads it into the control, and editing the control
 * rebuilds the combo around the edited list. Save, delete and set-default go through the shared
 * SMCellDefManager taken in the constructor and released in Dispose, which writes its file at
 * once, so these changes stay even when the dialog is cancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SpreadMatrix
{
	public class SMCellDefDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private DalleZo.Utility.ItemListSelectionControl itemListSelectionControl1;
		private System.Windows.Forms.Button btnSetAsDefault;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.ComboBox comboBoxCellDef;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnSave;

		private SMCellDefManager myCollectionManager;
		/// <summary>
		/// Re-entrancy guard for SetCellDef, so a nested call made while the controls are being
		/// refilled returns at once.
		/// </summary>
		private bool myInSetCellDef;
		/// <summary>
		/// False while SetCellDef refills the controls, so OnAnythingChanged ignores change events
		/// raised during that refill.
		/// </summary>
		private bool myCatchDialogChanges;

		public SMCellDefDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			itemListSelectionControl1.SetListBoxesItemHeights();

			ShowInTaskbar = false;

			// Increments the manager's shared use count and loads the file only if no other user
			// holds it; the ReleaseInstance call in Dispose must balance this.
			myCollectionManager = SMCellDefManager.GetInstance();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if ( disposing && components != null )
			{
				components.Dispose();
			}

			// Each Dispose call decrements the shared count; when it reaches zero the manager is
			// disposed and the next GetInstance reloads from file.
			SMCellDefManager.ReleaseInstance();

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnSetAsDefault = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.comboBoxCellDef = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnSave = new System.Windows.Forms.Button();
			this.itemListSelectionControl1 = new DalleZo.Utility.ItemListSelectionControl();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(395, 209);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 24);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnOK.Location = new System.Drawing.Point(395, 179);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 24);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			// 
			// btnSetAsDefault
			// 
			this.btnSetAsDefault.Location = new System.Drawing.Point(395, 24);
			this.btnSetAsDefault.Name = "btnSetAsDefault";
			this.btnSetAsDefault.Size = new System.Drawing.Size(96, 24);
			this.btnSetAsDefault.TabIndex = 2;
			this.btnSetAsDefault.Text = "Set As Default";
			this.btnSetAsDefault.Click += new System.EventHandler(this.btnSetAsDefault_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(395, 84);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(96, 24);
			this.btnDelete.TabIndex = 4;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// comboBoxCellDef
			// 
			this.comboBoxCellDef.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxCellDef.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.comboBoxCellDef.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.comboBoxCellDef.Location = new System.Drawing.Point(8, 24);
			this.comboBoxCellDef.Name = "comboBoxCellDef";
			this.comboBoxCellDef.Size = new System.Drawing.Size(360, 24);
			this.comboBoxCellDef.Sorted = true;
			this.comboBoxCellDef.TabIndex = 1;
			this.comboBoxCellDef.SelectionChangeCommitted += new System.EventHandler(this.comboBoxCellDef_SelectionChangeCommitted);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Field List:";
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(395, 54);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(96, 24);
			this.btnSave.TabIndex = 3;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// itemListSelectionControl1
			// 
			this.itemListSelectionControl1.Label1 = "Available";
			this.itemListSelectionControl1.Label2 = "Selected";
			this.itemListSelectionControl1.Location = new System.Drawing.Point(12, 59);
			this.itemListSelectionControl1.Name = "itemListSelectionControl1";
			this.itemListSelectionControl1.Size = new System.Drawing.Size(356, 171);
			this.itemListSelectionControl1.TabIndex = 5;
			this.itemListSelectionControl1.SomethingChangedEvent += new System.EventHandler(this.itemListSelectionControl1_SomethingChangedEvent);
			// 
			// SMCellDefDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(493, 237);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnSetAsDefault);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.comboBoxCellDef);
			this.Controls.Add(this.itemListSelectionControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.Name = "SMCellDefDialog";
			this.Text = "Spread Matrix Fields";
			this.ResumeLayout(false);

		}
		#endregion

		#region Set/Get Column Defs

		public void SetCellDef(SMCellDef inSet)
		{
			// Returns at once if a SetCellDef call is already running.
			if (myInSetCellDef)
				return;
			myInSetCellDef = true;
			myCatchDialogChanges = false;

			// Rebuilds the combo from the stored lists and makes sure the incoming list is present
			// and selected even if it is not stored.
			FillCellDefsCombo(inSet.FieldNameList);

			itemListSelectionControl1.ClearAllItems();
			// Resets the available side to the full field set before marking the incoming list's
			// fields as selected.
			itemListSelectionControl1.CreateItems(SMCellDef.CreateFull(), false);
			itemListSelectionControl1.CreateSelectedItems(inSet);

			myInSetCellDef = false;
			myCatchDialogChanges = true;

			SetButtonsState();
		}
		/// <summary>
		/// Builds the definition from a field name list string, such as a combo entry.
		/// </summary>
		public void SetCellDef(string colSetName)
		{
			SetCellDef(new SMCellDef(colSetName));
		}
		public SMCellDef GetCellDef()
		{
			// Builds a fresh definition in the order the control reports its selected items; each
			// item is cast to SMField.
			SMCellDef cs = new SMCellDef();
			foreach (SMField fd in itemListSelectionControl1.GetSelectedItems())
				cs.Add(fd);
			return cs;
		}
		public string GetCellDefList()
		{
			return GetCellDef().FieldNameList;
		}

		#endregion

		#region Col set manipulations

		private bool SaveCellDef()
		{
			SMCellDef css = GetCellDef();
			// Fails when the set refuses the list (empty or already stored) or when the file write
			// fails.
			if (!myCollectionManager.Add(GetCellDef()))
				return false;

			string curSpec = css.FieldNameList;
			// Adding the name does nothing if it is already there; the sorted combo places it
			// alphabetically before it is selected.
			AddCellDefToCombo(curSpec); 
			SelectCellDefInCombo(curSpec);
			return true;
		}
		private bool DeleteCellDef()
		{
			SMCellDef css = GetCellDef();
			// The default list is refused here as well as in actionDelete and by the set itself.
			if (myCollectionManager.IsDefault(css))
				return false;

			if (!myCollectionManager.Drop(css))
				return false;

			string curSpec = css.FieldNameList;
			RemoveCellDefFromCombo(curSpec);

			// Reloads the control from whatever entry RemoveCellDefFromCombo left selected.
			string selCellDef = comboBoxCellDef.SelectedItem as string;
			SetCellDef(selCellDef);

			return true;
		}

		#endregion

		#region Combo Management

		private bool SelectCellDefInCombo(string dispName)
		{
			if (!comboBoxCellDef.Items.Contains(dispName))
				return false;
			comboBoxCellDef.SelectedItem = dispName;
			return true;
		}
		private bool AddCellDefToCombo(string dispName)
		{
			if (comboBoxCellDef.Items.Contains(dispName))
				return false;
			comboBoxCellDef.Items.Add(dispName);
			return true;
		}
		private bool RemoveCellDefFromCombo(string dispName)
		{
			// Removing an entry that is not selected leaves the current selection unchanged.
			if (dispName != SelectedCellDefName)
			{
				comboBoxCellDef.Items.Remove(dispName);
				return true;
			}


			// When the selected entry goes, the entry that moves into its index is selected, or
			// the new last entry. With 5 entries and index 4 selected, newSel is min(4,3)=3; after
			// removal 4 remain and index min(4,3)=3 is chosen. With a single entry newSel is -1,
			// so nothing is selected.
			int ind = comboBoxCellDef.SelectedIndex;
			int newSel = Math.Min(ind, comboBoxCellDef.Items.Count - 2);
			comboBoxCellDef.Items.Remove(dispName);

			if (newSel >= 0)
				comboBoxCellDef.SelectedIndex = Math.Min(ind, comboBoxCellDef.Items.Count-1);
			return true;
		}
		private void FillCellDefsCombo(string selectedDispName)
		{
			comboBoxCellDef.Items.Clear();
			string[] names = myCollectionManager.GetAllCellDefNames();
			foreach (string name in names)
			{
				comboBoxCellDef.Items.Add(name);
			}
			// Lets the combo show an edited list that has not been saved yet.
			if (!comboBoxCellDef.Items.Contains(selectedDispName))
				comboBoxCellDef.Items.Add(selectedDispName);
			SelectCellDefInCombo(selectedDispName);
		}
		private void FillCurrentCellDefsCombo()
		{
			// Uses the control's current selection, so after an edit the combo shows the edited
			// list selected.
			string spec = GetCellDefList();
			FillCellDefsCombo(spec);
		}

		#endregion

		private string SelectedCellDefName 
		{
			get { return (string) comboBoxCellDef.SelectedItem; }
		}
		private bool CellDefExists(string colName)
		{
			return myCollectionManager.Contains(colName);
		}

		#region Actions
		private void actionSave()
		{
			if (!SaveCellDef())
			{
				MessageBox.Show("Field List Already Exists");
				return;
			}
			// On failure the message is shown and the button state is left as it was.
			SetButtonsState();
		}
		private void actionDelete()
		{
			string name = SelectedCellDefName;
			// Checks by the combo's selected name before asking for confirmation.
			if (!CellDefExists(name))
			{
				MessageBox.Show("Column set does not exist");
				return;
			}
			if (name == myCollectionManager.DefaultCellDefName)
			{
				MessageBox.Show("Cannot delete default column set");
				return;
			}
			if (InputBox.Confirm("Delete column set "+name+"?", ""))
				DeleteCellDef();
			// Runs even when the user declines the confirmation.
			SetButtonsState();
		}
		private void actionSetDefaultCellDef()
		{
			string name = SelectedCellDefName;
			// The manager's setter saves the file. The set appends a default that it does not yet
			// contain, so an unsaved selection made default also becomes stored.
			myCollectionManager.DefaultCellDefName = name;
			SetButtonsState();
		}
		#endregion

		public static bool Choose(SMCellDef inSelSet, out SMCellDef outSelSet)
		{
			using (SMCellDefDialog dialog = new SMCellDefDialog())
			{
				dialog.SetCellDef(inSelSet);
				// The dialog is owned by the active form. Any result other than OK returns false
				// with a null output.
				if (dialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
				{
					outSelSet = null;
					return false;
				}

				// The selection is read before the using block disposes the dialog and releases
				// the manager.
				outSelSet = dialog.GetCellDef();
				return true;
			}
		}

		private void SetButtonsState()
		{
			// Enablement is derived from the combo's selected name rather than from the control.
			// After any edit the combo is rebuilt to select the current list, so the two match.
			string name = SelectedCellDefName;
			SMCellDef selCollectionSpec = new SMCellDef(name);

			btnSetAsDefault.Enabled = myCollectionManager.CanSetDefault(selCollectionSpec);
			btnSave.Enabled = myCollectionManager.CanAdd(selCollectionSpec);
			btnDelete.Enabled = myCollectionManager.CanDrop(selCollectionSpec);
		}

		private void comboBoxCellDef_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// SetCellDef already refreshes the buttons; the second call repeats it on the same
			// selection.
			SetCellDef(SelectedCellDefName);
			SetButtonsState();
		}

		private void btnSetAsDefault_Click(object sender, System.EventArgs e)
		{
			actionSetDefaultCellDef();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			actionSave();
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			actionDelete();
		}

		private void OnAnythingChanged()
		{
			// Skips changes raised while SetCellDef is repopulating the control.
			if (!myCatchDialogChanges)
				return;
			FillCurrentCellDefsCombo();
			SetButtonsState();
		}
		private void itemListSelectionControl1_SomethingChangedEvent(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
	}
}
