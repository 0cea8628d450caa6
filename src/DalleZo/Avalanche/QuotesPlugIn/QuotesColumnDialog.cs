/*
 * Shows a modal dialog for choosing which quote columns appear and for managing named column sets.
 * Choose builds the dialog, loads a set with SetColumnSet, shows it, and on OK reads the chosen
 * columns back with GetColumnSet. Each combo box entry is a display name: a base name followed by
 * suffix marks for "modified" and "default". The helper region builds these names and parses them
 * back. Edits in the selection control mark the current set as modified and enable or disable the
 * buttons. Save, Save As, Delete and Set As Default work through the QColumnCollectionManager
 * taken in the constructor and released in Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// Summary description for QuotesColumnDialog.
	/// </summary>
	public class QuotesColumnDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private ItemListSelectionControl itemListSelectionControl1;
		private System.Windows.Forms.Button btnSetAsDefault;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnSaveAs;
		private System.Windows.Forms.ComboBox comboBoxColumnSet;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnSave;

		public QuotesColumnDialog()
		{
			InitializeComponent();
			// Runs after InitializeComponent, because the selection control does not exist before
			// it.
			itemListSelectionControl1.SetListBoxesItemHeights();
			this.ShowInTaskbar = false;
			// Dispose calls ReleaseInstance, so each dialog pairs this GetInstance with one
			// release.
			myCollectionManager = QColumnCollectionManager.GetInstance();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}

			if( disposing && (components != null) )
				components.Dispose();

			// Runs whether or not disposing is true, so the manager instance taken in the
			// constructor is released on both paths.
			QColumnCollectionManager.ReleaseInstance();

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
			this.itemListSelectionControl1 = new DalleZo.Utility.ItemListSelectionControl();
			this.btnSetAsDefault = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnSaveAs = new System.Windows.Forms.Button();
			this.comboBoxColumnSet = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnSave = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnCancel.Location = new System.Drawing.Point(528, 392);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 24);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnOK.Location = new System.Drawing.Point(424, 392);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 24);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// itemListSelectionControl1
			// 
			this.itemListSelectionControl1.Label1 = "Available aspects:";
			this.itemListSelectionControl1.Label2 = "Selected aspects:";
			this.itemListSelectionControl1.Location = new System.Drawing.Point(8, 56);
			this.itemListSelectionControl1.Name = "itemListSelectionControl1";
			this.itemListSelectionControl1.Size = new System.Drawing.Size(616, 328);
			this.itemListSelectionControl1.TabIndex = 8;
			this.itemListSelectionControl1.SomethingChangedEvent += new System.EventHandler(this.itemListSelectionControl1_SomethingChangedEvent);
			// 
			// btnSetAsDefault
			// 
			this.btnSetAsDefault.Location = new System.Drawing.Point(216, 24);
			this.btnSetAsDefault.Name = "btnSetAsDefault";
			this.btnSetAsDefault.Size = new System.Drawing.Size(96, 24);
			this.btnSetAsDefault.TabIndex = 4;
			this.btnSetAsDefault.Text = "Set As Default";
			this.btnSetAsDefault.Click += new System.EventHandler(this.btnSetAsDefault_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(528, 24);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(96, 24);
			this.btnDelete.TabIndex = 7;
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnSaveAs
			// 
			this.btnSaveAs.Location = new System.Drawing.Point(424, 24);
			this.btnSaveAs.Name = "btnSaveAs";
			this.btnSaveAs.Size = new System.Drawing.Size(96, 24);
			this.btnSaveAs.TabIndex = 6;
			this.btnSaveAs.Text = "Save As...";
			this.btnSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
			// 
			// comboBoxColumnSet
			// 
			this.comboBoxColumnSet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxColumnSet.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.comboBoxColumnSet.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.comboBoxColumnSet.Location = new System.Drawing.Point(8, 24);
			this.comboBoxColumnSet.Name = "comboBoxColumnSet";
			this.comboBoxColumnSet.Size = new System.Drawing.Size(200, 24);
			this.comboBoxColumnSet.Sorted = true;
			this.comboBoxColumnSet.TabIndex = 3;
			this.comboBoxColumnSet.SelectionChangeCommitted += new System.EventHandler(this.comboBoxColumnSet_SelectionChangeCommitted);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 14;
			this.label1.Text = "Column Set:";
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(320, 24);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(96, 24);
			this.btnSave.TabIndex = 5;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// QuotesColumnDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(626, 422);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnSetAsDefault);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnSaveAs);
			this.Controls.Add(this.comboBoxColumnSet);
			this.Controls.Add(this.itemListSelectionControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.Name = "QuotesColumnDialog";
			this.Text = "Quotes Column Selection";
			this.ResumeLayout(false);

		}
		#endregion

		private QColumnCollectionManager myCollectionManager;
		/// <summary>
		/// Guards against re-entry while SetColumnSet refills the combo box and the selection
		/// control.
		/// </summary>
		private bool myInSetColumnSet = false;
		/// <summary>
		/// Set by the first edit after a load or save, so later edits skip re-marking the combo
		/// box; load and save paths clear it.
		/// </summary>
		private bool myIsDirty;
		/// <summary>
		/// False while SetColumnSet populates the control, so the items it inserts are not counted
		/// as user edits.
		/// </summary>
		private bool myCatchDialogChanges;

		/// <summary>
		/// The order matters: combo first, then a spacer, fixed items, all presentable columns, and
		/// the selected set last. Change tracking stays off until the control is fully built, and
		/// then the dirty flag and buttons are reset.
		/// </summary>
		public void SetColumnSet(QColumnCollection inSet)
		{
			if (myInSetColumnSet) return;
			myInSetColumnSet = true;

			myCatchDialogChanges = false;

			// An empty set name also adds the "(No Name)" entry and selects it.
			FillColumnSetsCombo(inSet.Name);
			itemListSelectionControl1.ClearAllItems();

			// Insert spacer at the beginning
			itemListSelectionControl1.CreateItem(new SQColumn(""), true);

			// ... fixed items go at the end - they will show in italic
			itemListSelectionControl1.CreateFixedItems(QColumnCollectionFactory.CreateFixedCollection());

			// ... then available columns that are not in set
			itemListSelectionControl1.CreateItems(QColumnCollectionFactory.CreateFullPresentableCollection(), false);

			// Create item in the beginning, so it becomes the selected collection
			// (do after items above have been created, because the sel set won't be empty after that)
			itemListSelectionControl1.CreateSelectedItems(inSet);

			// Tracking resumes only after the control is filled; turning it on earlier would mark
			// a freshly loaded set as modified.
			myInSetColumnSet = false;

			myCatchDialogChanges = true;

			myIsDirty = false;
			SetButtonsState();
		}

		/// <summary>
		/// Unknown names are ignored and leave the dialog as it is.
		/// </summary>
		public void SetColumnSet(string colSetName)
		{
			if (!myCollectionManager.Contains(colSetName))
				return;

			SetColumnSet(myCollectionManager[colSetName]);
		}

		/// <summary>
		/// Builds a new collection from the control's selected items in their order; every item is
		/// cast to SQColumn.
		/// </summary>
		public QColumnCollection GetColumnSet()
		{
			QColumnCollection outSet = new QColumnCollection();

			object[] selItems = itemListSelectionControl1.GetSelectedItems();
			for (int i = 0; i < selItems.Length; i++)
			{
				outSet.Add( (SQColumn)selItems[i] );
			}

			return outSet;
		}

		/// <summary>
		/// Clears the modified marks before the manager update and resets the dirty flag, so the
		/// next edit marks the set again; returns the manager's result.
		/// </summary>
		private bool SaveExistingColumnSet(string colName)
		{
			QColumnCollection colSet = GetColumnSet();
			colSet.Name = colName;
			ClearModifiedMarks();
			bool ret = myCollectionManager.UpdateColumns(colName, colSet);
			myIsDirty = false;
			return ret;
		}

		/// <summary>
		/// Stores the clone under the new name, then adds the name to the combo box and selects it,
		/// so the combo box shows the saved set.
		/// </summary>
		private bool SaveNewColumnSet(string colName)
		{
			QColumnCollection colSet = GetColumnSet().Clone();
			colSet.Name = colName;
			bool ret = myCollectionManager.AddNewColumnSet(colName, colSet);
			ClearModifiedMarks();
			myIsDirty = false;
			AddColumnSetToCombo(colName);
			SelectColumnSetInCombo(colName);
			return ret;
		}

		private bool DeleteColumnSet(string colName)
		{
			bool ret = myCollectionManager.DeleteColumnSet(colName);
			RemoveColumnSetFromCombo(colName);
			int curSelInd = comboBoxColumnSet.SelectedIndex;
			comboBoxColumnSet.Items.Remove(colName);
			// Clamps the selection to the last remaining entry, e.g. index 2 with two items left
			// becomes 1.
			comboBoxColumnSet.SelectedIndex = Math.Min(curSelInd, comboBoxColumnSet.Items.Count - 1);

			// Fill in our collection with the contents of the new selected column set
			SetColumnSet( myCollectionManager[SelectedColumnSetName] );

			return ret;
		}

		/// <summary>
		/// Returns the first unused name from "User Columns 1" to "User Columns 9999"; if 1 and 2
		/// exist, the result is "User Columns 3".
		/// </summary>
		private string NewColumnSetName()
		{
			string prefix = "User Columns ";
			for (int number=1; number<10000; number++)
			{
				string newName = prefix + number.ToString();
				if (!myCollectionManager.Contains(newName))
					return newName;
			}
			// Reached only when every numbered name is taken.
			return "User Columns";
		}

		#region ColumnSetsCombo helpers

		private string DefaultColumnSetMark
		{
			get { return " (default)"; }
		}

		private string ModifiedColumnSetMark
		{
			get { return "*"; }
		}

		private string PrivateColumnSetName
		{
			get { return "(No Name)"; }
		}


		/// <summary>
		/// Builds base + "*" if modified + " (default)" if default, with an empty base shown as
		/// "(No Name)"; e.g. "Mine", default, modified gives "Mine* (default)".
		/// </summary>
		private string CreateColumnSetDisplayName(string baseColumnSetName, bool isDefault, bool isModified)
		{
			bool isPrivate = baseColumnSetName.Length == 0;
			string columnSetDisplayName = isPrivate ? PrivateColumnSetName : baseColumnSetName;

			if (isModified)
				columnSetDisplayName += ModifiedColumnSetMark;

			if (isDefault)
				columnSetDisplayName += DefaultColumnSetMark;

			return columnSetDisplayName;
		}

		/// <summary>
		/// Strips the marks in reverse order of CreateColumnSetDisplayName: "Mine* (default)" loses
		/// " (default)", then "*", leaving "Mine"; "(No Name)" becomes "". Returns whether the
		/// resulting base name is valid.
		/// </summary>
		private bool AnalyzeColumnSetDisplayName(string columnSetDisplayName,
			out string columnSetBaseName,
			out bool isPrivate,
			out bool isDefault,
			out bool isModified)
		{
			isDefault = columnSetDisplayName.EndsWith(DefaultColumnSetMark);
			if (isDefault)
				columnSetDisplayName = columnSetDisplayName.Substring(0, columnSetDisplayName.Length-DefaultColumnSetMark.Length);

			isModified = columnSetDisplayName.EndsWith(ModifiedColumnSetMark);
			if (isModified)
				columnSetDisplayName = columnSetDisplayName.Substring(0, columnSetDisplayName.Length-ModifiedColumnSetMark.Length);

			isPrivate = columnSetDisplayName == PrivateColumnSetName;
			if (isPrivate)
				columnSetDisplayName = "";

			columnSetBaseName = columnSetDisplayName;
			return IsColumnSetBaseNameValid(columnSetBaseName);
		}

		private struct SColumnSetInfo
		{
			public string BaseName;
			/// <summary>
			/// Derived from an empty BaseName; assigning any value empties BaseName.
			/// </summary>
			public bool IsPrivate
			{
				get
				{
					return BaseName.Length == 0;
				}
				set
				{
					BaseName = "";
				}
			}

			public bool IsDefault;
			public bool IsModified;
		}
		
		private string CreateColumnSetDisplayName(SColumnSetInfo thInfo)
		{
			return CreateColumnSetDisplayName(thInfo.BaseName, thInfo.IsDefault, thInfo.IsModified);
		}

		private SColumnSetInfo GetColumnSetInfo(string columnSetDisplayName)
		{
			SColumnSetInfo thInfo = new SColumnSetInfo();
			// The private flag is discarded because SColumnSetInfo derives it from BaseName.
			bool dummy;
			AnalyzeColumnSetDisplayName(columnSetDisplayName,
				out thInfo.BaseName,
				out dummy,
				out thInfo.IsDefault,
				out thInfo.IsModified);
			return thInfo;
		}

		private string GetColumnSetBaseName(string columnSetDisplayName)
		{
			return GetColumnSetInfo(columnSetDisplayName).BaseName;
		}

		/// <summary>
		/// Compares base names, so marks are ignored; returns the first matching display name or
		/// null.
		/// </summary>
		private string FindColumnSetDisplayName(string columnSetBaseName)
		{
			foreach (string columnSetDisplayName in comboBoxColumnSet.Items)
			{
				if (columnSetBaseName == GetColumnSetBaseName(columnSetDisplayName))
					return columnSetDisplayName;
			}
			return null;
		}

		/// <summary>
		/// Same match as FindColumnSetDisplayName, but returns the index, or -1 when nothing
		/// matches.
		/// </summary>
		private int FindColumnSetIndex(string columnSetBaseName)
		{
			for (int i=0; i<comboBoxColumnSet.Items.Count; i++)
			{
				string columnSetDisplayName = (string)comboBoxColumnSet.Items[i];
				if (columnSetBaseName == GetColumnSetBaseName(columnSetDisplayName))
					return i;
			}
			return -1;
		}

		private bool IsPrivateColumnSetDisplayName(string columnSetDisplayName)
		{
			return GetColumnSetInfo(columnSetDisplayName).IsPrivate;
		}

		private bool IsDefaultColumnSetDisplayName(string columnSetDisplayName)
		{
			return GetColumnSetInfo(columnSetDisplayName).IsDefault;
		}

		private bool IsModifiedColumnSetDisplayName(string columnSetDisplayName)
		{
			return GetColumnSetInfo(columnSetDisplayName).IsModified;
		}

		/// <summary>
		/// Rejects names containing any mark text, e.g. "A*B", so parsing a display name cannot cut
		/// a real name short.
		/// </summary>
		private bool IsColumnSetBaseNameValid(string columnSetBaseName)
		{
			if (!LoadSaveSerializer.IsNameValid(columnSetBaseName))
				return false;

			if (columnSetBaseName.IndexOf(DefaultColumnSetMark) >= 0)
				return false;

			if (columnSetBaseName.IndexOf(ModifiedColumnSetMark) >= 0)
				return false;

			if (columnSetBaseName.IndexOf(PrivateColumnSetName) >= 0)
				return false;

			return true;
		}

		private bool SelectColumnSetInCombo(string columnSetBaseName)
		{
			string columnSetDisplayName = FindColumnSetDisplayName(columnSetBaseName);
			if (columnSetDisplayName == null)
				return false;
			
			comboBoxColumnSet.SelectedItem = columnSetDisplayName;
			return true;
		}

		private bool AddColumnSetToCombo(string columnSetBaseName)
		{
			if (FindColumnSetDisplayName(columnSetBaseName) != null)
				return false;

			comboBoxColumnSet.Items.Add(CreateColumnSetDisplayName(columnSetBaseName, false, false));

			return true;
		}

		/// <summary>
		/// When the removed entry is the selected one, a neighbour is selected: with 4 items and
		/// index 3 selected, maxRetInd = min(3, 2) = 2, and after removal index min(3, 2) = 2 is
		/// selected. With a single item, maxRetInd is -1, so nothing is selected.
		/// </summary>
		private bool RemoveColumnSetFromCombo(string columnSetBaseName)
		{
			string columnSetDisplayName = FindColumnSetDisplayName(columnSetBaseName);
			if (columnSetDisplayName == null)
				return false;

			if (columnSetDisplayName != SelectedColumnSetDisplayName)
			{
				comboBoxColumnSet.Items.Remove(columnSetDisplayName);
				return true;
			}

			int curSelInd = comboBoxColumnSet.SelectedIndex;
			int maxRetInd = Math.Min(curSelInd, comboBoxColumnSet.Items.Count-2);
			comboBoxColumnSet.Items.Remove(columnSetDisplayName);
			if (maxRetInd >= 0)
				comboBoxColumnSet.SelectedIndex = Math.Min(curSelInd, comboBoxColumnSet.Items.Count-1);
			return true;
		}

		/// <summary>
		/// This and the next three helpers parse the display name and rebuild it with one flag
		/// forced, keeping the other flag.
		/// </summary>
		private string SetDefaultMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool dummy;
			bool isModified;
			AnalyzeColumnSetDisplayName(
				columnSetDisplayName,
				out columnSetBaseName,
				out isPrivate,
				out dummy,
				out isModified);

			return CreateColumnSetDisplayName(columnSetBaseName, true, isModified);
		}

		private string ClearDefaultMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool dummy;
			bool isModified;
			AnalyzeColumnSetDisplayName(
				columnSetDisplayName,
				out columnSetBaseName,
				out isPrivate,
				out dummy,
				out isModified);

			return CreateColumnSetDisplayName(columnSetBaseName, false, isModified);
		}

		private string SetModifiedMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool isDefault;
			bool dummy;
			AnalyzeColumnSetDisplayName(
				columnSetDisplayName,
				out columnSetBaseName,
				out isPrivate,
				out isDefault,
				out dummy);

			return CreateColumnSetDisplayName(columnSetBaseName, isDefault, true);
		}

		private string ClearModifiedMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool isDefault;
			bool dummy;
			AnalyzeColumnSetDisplayName(
				columnSetDisplayName,
				out columnSetBaseName,
				out isPrivate,
				out isDefault,
				out dummy);

			return CreateColumnSetDisplayName(columnSetBaseName, isDefault, false);
		}

		/// <summary>
		/// Rewrites every entry in place, so the next default mark is the only one.
		/// </summary>
		private void ClearDefaultMarks()
		{
			for (int i=0; i < comboBoxColumnSet.Items.Count; i++)
			{
				comboBoxColumnSet.Items[i] = ClearDefaultMark((string)comboBoxColumnSet.Items[i]);
			}
		}

		private void ClearModifiedMarks()
		{
			for (int i=0; i < comboBoxColumnSet.Items.Count; i++)
			{
				comboBoxColumnSet.Items[i] = ClearModifiedMark((string)comboBoxColumnSet.Items[i]);
			}
		}

		/// <summary>
		/// Clears all default marks first, so at most one entry shows " (default)".
		/// </summary>
		private void SetDefaultMarkInCombo(string columnSetBaseName)
		{
			int columnSetIndex = FindColumnSetIndex(columnSetBaseName);
			if (columnSetIndex < 0)
				return;

			ClearDefaultMarks();
			comboBoxColumnSet.Items[columnSetIndex] =
				SetDefaultMark((string)comboBoxColumnSet.Items[columnSetIndex]);
		}

		/// <summary>
		/// Clears the other modified marks, so only this entry shows "*".
		/// </summary>
		private void SetModifiedMarkInCombo(string columnSetBaseName)
		{
			int columnSetIndex = FindColumnSetIndex(columnSetBaseName);
			if (columnSetIndex < 0)
				return;

			ClearModifiedMarks();
			comboBoxColumnSet.Items[columnSetIndex] =
				SetModifiedMark((string)comboBoxColumnSet.Items[columnSetIndex]);
		}

		/// <summary>
		/// Rebuilds the list from the manager and marks the manager's default. The combo is sorted,
		/// so entries appear alphabetically, not in the order they are added here.
		/// </summary>
		private void FillColumnSetsCombo(bool hasPrivateColumnSet, string selectedColumnSetBaseName)
		{
			comboBoxColumnSet.Items.Clear();

			// Populate combo box with any column sets
			string[] columnSetNames = myCollectionManager.GetAllColumnSetNames();
			foreach (string columnSetName in columnSetNames)
			{
				bool isDefault = columnSetName == myCollectionManager.DefaultColumnSetName;
				comboBoxColumnSet.Items.Add(CreateColumnSetDisplayName(columnSetName, isDefault, false));
			}

			if (hasPrivateColumnSet)
			{
				comboBoxColumnSet.Items.Add(CreateColumnSetDisplayName("", false, false));
			}

			SelectColumnSetInCombo(selectedColumnSetBaseName);
		}

		private void FillColumnSetsCombo(string selectedColumnSetBaseName)
		{
			// An empty selected name means an unnamed set, which needs the "(No Name)" entry.
			bool hasPrivateColumnSet = selectedColumnSetBaseName.Length == 0;
			FillColumnSetsCombo(hasPrivateColumnSet, selectedColumnSetBaseName);
		}

		private string SelectedColumnSetDisplayName
		{
			get
			{
				// Null when no entry is selected.
				return (string)comboBoxColumnSet.SelectedItem;
			}
		}

		private string SelectedColumnSetBaseName
		{
			get
			{
				return GetColumnSetBaseName(SelectedColumnSetDisplayName);
			}
		}

		#endregion

		private bool isPrivateColumnSetName(string colName)
		{
			// Compares without regard to case.
			return colName.ToUpper() == PrivateColumnSetName.ToUpper();
		}

		/// <summary>
		/// Strips the default mark only when the selected text equals the default name plus the
		/// mark; any other display text is returned as it stands.
		/// </summary>
		private string SelectedColumnSetName
		{
			get
			{
				string selColSetName = comboBoxColumnSet.SelectedItem.ToString();
				if (selColSetName != null
					&& selColSetName == myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark)
				{
					// This is DEFAULT
					return myCollectionManager.DefaultColumnSetName;
				}

				// Not DEFAULT - return as is
				return selColSetName;
			}
		}

		private bool ColumnSetExists(string colName)
		{
			return FindColumnSetDisplayName(colName) != null;
		}

		private void unmarkDefaultColumnSet()
		{
			// FindString returns the first entry starting with this text, or -1, and ignores case.
			int defaultInd = comboBoxColumnSet.FindString(myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark);
			if (defaultInd >= 0)
			{
				// Replaces the entry with the plain default name.
				comboBoxColumnSet.Items[defaultInd] = myCollectionManager.DefaultColumnSetName;
			}
		}

		/// <summary>
		/// Must run after DefaultColumnSetName is updated, so it finds and marks the new default's
		/// entry.
		/// </summary>
		private void markDefaultColumnSet()
		{
			int defaultInd = comboBoxColumnSet.FindString(myCollectionManager.DefaultColumnSetName);
			if (defaultInd >= 0)
			{
				comboBoxColumnSet.Items[defaultInd] = myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark;
			}
		}

		/// <summary>
		/// Proposes a free name that the user can edit. It stops on cancel or an invalid name, asks
		/// before overwriting an existing set, and otherwise adds a new one.
		/// </summary>
		private void actionSaveAs()
		{
			string newName = NewColumnSetName();

			if (!InputBox.ExecuteCombo("Save Theme As", "New theme name:", myCollectionManager.GetAllColumnSetNames(), ref newName, this))
				return;

			if (!IsColumnSetBaseNameValid(newName))
			{
				MessageBox.Show("Not a valid column set name");
				return;
			}

			if (ColumnSetExists(newName))
			{
				if (InputBox.Confirm("Save changes to column set " + newName + "?", ""))
				{
					SaveExistingColumnSet(newName);
					SelectColumnSetInCombo(newName);
				}
			}
			else
			{
				SaveNewColumnSet(newName);
			}
			SetButtonsState();
		}

		/// <summary>
		/// Saves under the selected base name, asking before overwriting when that name already
		/// exists.
		/// </summary>
		private void actionSave()
		{
			string newName = SelectedColumnSetBaseName;

			if (!IsColumnSetBaseNameValid(newName))
			{
				MessageBox.Show("Not a valid column set name");
				return;
			}

			if (ColumnSetExists(newName))
			{
				if (InputBox.Confirm("Save changes to column set " + newName + "?", ""))
				{
					SaveExistingColumnSet(newName);
				}
			}
			else
			{
				SaveNewColumnSet(newName);
			}
			SetButtonsState();
		}

		/// <summary>
		/// Refuses unknown sets and the default set, then asks for confirmation before deleting.
		/// </summary>
		private void actionDelete()
		{
			string colSetName = SelectedColumnSetBaseName;
			if (!ColumnSetExists(colSetName))
			{
				MessageBox.Show("Column set does not exist");
				return;
			}

			if (colSetName == myCollectionManager.DefaultColumnSetName)
			{
				MessageBox.Show("Cannot delete default column set");
				return;
			}

			if (InputBox.Confirm("Delete column set " + colSetName + "?", ""))
			{
				DeleteColumnSet(colSetName);
			}
		}

		private void actionSetDefaultColumnSet()
		{
			string colSetName = SelectedColumnSetBaseName;
			if (!IsColumnSetBaseNameValid(colSetName))
			{
				MessageBox.Show("Not a valid column set name");
				return;
			}
			if (!ColumnSetExists(colSetName))
			{
				MessageBox.Show("Column set does not exist");
				return;
			}

			// Unmarking runs before the assignment because it looks up the old default name.
			unmarkDefaultColumnSet();
			myCollectionManager.DefaultColumnSetName = colSetName;
			markDefaultColumnSet();
		}

		#region Choose static function

		/// <summary>
		/// Returns false with a null set on any result other than OK. The dialog is disposed in
		/// every case, which also releases the manager instance.
		/// </summary>
		public static bool Choose(QColumnCollection inSelSet, out QColumnCollection outSelSet)
		{
			QuotesColumnDialog dlg = new QuotesColumnDialog();
			try
			{
				dlg.SetColumnSet(inSelSet);
				
				// Uses the currently active form as the owner window.
				if (dlg.ShowDialog(System.Windows.Forms.Form.ActiveForm) != DialogResult.OK)
				{
					outSelSet = null;
					return false;
				};
				
				outSelSet = dlg.GetColumnSet();
				return true;
			}
			finally
			{
				dlg.Dispose();
			}
		}

		#endregion

		/// <summary>
		/// A modified set must be saved before it can be made default or deleted. A private set can
		/// only be saved with Save As.
		/// </summary>
		private void SetButtonsState()
		{
			SColumnSetInfo thInfo = GetColumnSetInfo(SelectedColumnSetDisplayName);

			// Set As Default button
			btnSetAsDefault.Enabled = !thInfo.IsDefault && !thInfo.IsPrivate
				&& !thInfo.IsModified;

			// Save button: disabled if no changes
			btnSave.Enabled = !thInfo.IsPrivate && thInfo.IsModified;

			// Save As button: always enabled
			btnSaveAs.Enabled = true;

			// Delete button: delete any custom colsets, except for DEFAULT
			btnDelete.Enabled = !thInfo.IsPrivate && !thInfo.IsModified
				&& !thInfo.IsDefault;
		}

		private void comboBoxColumnSet_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			SetColumnSet( SelectedColumnSetName );
			SetButtonsState();
		}

		private void btnSetAsDefault_Click(object sender, System.EventArgs e)
		{
			actionSetDefaultColumnSet();
		}

		private void btnSaveAs_Click(object sender, System.EventArgs e)
		{
			actionSaveAs();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			actionSave();
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			actionDelete();
		}

		/// <summary>
		/// Only the first edit after a load or save updates the combo box and buttons; later edits
		/// return early until myIsDirty is cleared.
		/// </summary>
		private void OnAnythingChanged()
		{
			if (!myCatchDialogChanges) return;

			if (myIsDirty)
				return;

			myIsDirty = true;

			SetModifiedMarkInCombo(SelectedColumnSetBaseName);
			SetButtonsState();
		}

		private void itemListSelectionControl1_SomethingChangedEvent(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		/// <summary>
		/// Sizes the selection control to reach the Delete button's right edge and stop a quarter
		/// button height above OK; e.g. OK top 392, control top 56, OK height 24 gives 392 - 56 - 6
		/// = 330.
		/// </summary>
		protected override void OnLayout(System.Windows.Forms.LayoutEventArgs levent)
		{
			base.OnLayout(levent);

			// Avoid drunken placement of certain controls
			itemListSelectionControl1.Width = btnDelete.Right - itemListSelectionControl1.Left;

			itemListSelectionControl1.Height = btnOK.Top - itemListSelectionControl1.Top
				- btnOK.Height/4;
		}
	}
}
