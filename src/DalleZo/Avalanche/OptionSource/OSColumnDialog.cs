/*
 * Lets the user pick columns and manage the named column sets held by the shared
 * OSColumnCollectionManager. The combo shows each set by its base name plus '*' for unsaved edits
 * and ' (default)' for the default set, or '(No Name)' for an unnamed private set; helpers parse
 * these display names back so lookups work on base names. SetColumnSet loads a set into the item
 * list control, and later edits there set the dirty flag and the '*' mark. The buttons save, save
 * as, delete or set the default through the manager, and Choose runs the dialog and returns the
 * selection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Utility.Undo;
using DalleZo.Utility;

namespace DalleZo.Avalanche.OptionSource
{
	public class OSColumnDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;

		private System.ComponentModel.Container components = null;
		private DalleZo.Utility.ItemListSelectionControl itemListSelectionControl1;
		private System.Windows.Forms.Button btnSetAsDefault;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnSaveAs;
		private System.Windows.Forms.ComboBox comboBoxColumnSet;
		private System.Windows.Forms.Button btnSave;

		/// <summary>
		/// Shared manager obtained in the constructor; Dispose releases it, so each dialog pairs
		/// one GetInstance with one ReleaseInstance.
		/// </summary>
		OSColumnCollectionManager myCollectionManager = null;

		/// <summary>
		/// Set while SetColumnSet runs, so a nested call returns at once.
		/// </summary>
		bool myInSetColumnSet = false;
		/// <summary>
		/// True once the loaded set has been edited; only the first edit after a load adds the '*'
		/// mark.
		/// </summary>
		bool myIsDirty = false;
		/// <summary>
		/// False while the item list is being filled, so change events raised by the filling itself
		/// are not taken as user edits.
		/// </summary>
		bool myCatchDialogChanges = false;

		//-------- helper structures
		struct SColumnSetInfo
		{
			/// <summary>
			/// Parsed form of a combo display name; an empty BaseName stands for the private,
			/// unnamed set.
			/// </summary>
			public string BaseName;
			public bool IsDefault;
			public bool IsModified;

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
		}

		//-------- special OSColumnDialog functions
		#region OSColumnDialog API
		public OSColumnDialog()
		{
			InitializeComponent();

			ShowInTaskbar = false;

			myCollectionManager = OSColumnCollectionManager.GetInstance();
		}
		protected override void Dispose( bool disposing )
		{
			if (disposing)
				GC.SuppressFinalize(this);

			if( disposing && components != null )
				components.Dispose();
			
			// Balances the GetInstance call in the constructor.
			OSColumnCollectionManager.ReleaseInstance();

			base.Dispose( disposing );
		}


		/// <summary>
		/// Rebuilds the combo and the item list for the given set. The list is cleared, then gets
		/// an empty column entry, the fixed columns and every presentable column, and finally the
		/// columns of inSet are selected. Change tracking is off during this and the dirty flag is
		/// reset afterwards, so a freshly loaded set shows no '*' mark.
		/// </summary>
		public void SetColumnSet(OSColumnCollection inSet)
		{
			if (myInSetColumnSet)
				return;

			myInSetColumnSet = true;
			myCatchDialogChanges = false;

			FillColumnSetsCombo(inSet.Name);

			itemListSelectionControl1.ClearAllItems();
			itemListSelectionControl1.CreateItem(new SOSColumn(""), true);
			itemListSelectionControl1.CreateFixedItems(OSColumnCollectionFactory.CreateFixedCollection());
			itemListSelectionControl1.CreateItems(OSColumnCollectionFactory.CreateFullPresentableCollection(), false);
			itemListSelectionControl1.CreateSelectedItems(inSet);

			myInSetColumnSet = false;
			myCatchDialogChanges = true;
			myIsDirty = false;
			SetButtonsState();
		}

		public void SetColumnSet(string colSetName)
		{
			// Unknown names are ignored and the current view is left as it is.
			if (!myCollectionManager.Contains(colSetName))
				return;

			OSColumnCollection theCollection = myCollectionManager[colSetName];

			SetColumnSet(theCollection);
		}

		public OSColumnCollection GetColumnSet()
		{
			// Builds a new collection from the control's selected items in array order; each item
			// must be an SOSColumn, and Name is left unset.
			OSColumnCollection theCollection = new OSColumnCollection();

			object[] theObjs = itemListSelectionControl1.GetSelectedItems();
			for (int i=0; i<theObjs.Length; i++)
				theCollection.Add((SOSColumn)theObjs[i]);

			return theCollection;
		}

		private bool SaveExistingColumnSet(string colName)
		{
			OSColumnCollection theCollection = GetColumnSet();
			theCollection.Name = colName;

			// Marks are cleared before the manager is updated, so the combo stops showing '*'
			// whatever the update returns.
			ClearModifiedMarks();

			bool res = myCollectionManager.UpdateColumns(colName, theCollection);
			myIsDirty = false;

			return res;
		}

		private bool SaveNewColumnSet(string colName)
		{
			OSColumnCollection theCollection = GetColumnSet().Clone();
			theCollection.Name = colName;

			bool res = myCollectionManager.AddNewColumnSet(colName, theCollection);

			ClearModifiedMarks();
			myIsDirty = false;

			// The new name is added as a plain entry and selected; the combo is sorted, so it
			// appears in its alphabetical place.
			AddColumnSetToCombo(colName);
			SelectColumnSetInCombo(colName);

			return res;
		}

		/// <summary>
		/// Removes the set from the manager and the combo, clamps the selection to the last
		/// remaining entry when needed, and reloads the set now selected so the item list matches
		/// the combo.
		/// </summary>
		private bool DeleteColumnSet(string colName)
		{
			bool res = myCollectionManager.DeleteColumnSet(colName);

			// Now replace current set with the same set ever here
			RemoveColumnSetFromCombo(colName);

			int orgIndex = comboBoxColumnSet.SelectedIndex;
			comboBoxColumnSet.Items.Remove(colName);
			comboBoxColumnSet.SelectedIndex = Math.Min(orgIndex, comboBoxColumnSet.Items.Count-1);

			SetColumnSet(myCollectionManager[SelectedColumnSetName]); 

			return res;
		}

		/// <summary>
		/// Proposes 'User Columns 1', 'User Columns 2' and so on, returning the first the manager
		/// does not know; if every number up to 9999 is taken, it falls back to the name without a
		/// number.
		/// </summary>
		private string NewColumnSetName()
		{
			string baseName = "User Columns ";

			for (int i = 1; i < 10000; i++)
			{
				string completeName = baseName + i.ToString();
				if (!myCollectionManager.Contains(completeName))
					return completeName;
			}

			return "User Columns";
		}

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

		//
		// Column set-dispname-naming system
		// Colset Name := (private | <basename>) + [" (default)"]
		// e.g.: "order name (default)"
		//
		private string CreateColumnSetDisplayName(string baseColumnSetName, bool isDefault, bool isModified)
		{
			// An empty base name is shown as '(No Name)'. The '*' goes before ' (default)', so
			// ('Orders', true, true) gives 'Orders* (default)'.
			bool isPrivate = baseColumnSetName.Length == 0;
			string name = isPrivate ? PrivateColumnSetName : baseColumnSetName;

			if (isModified)
				name += ModifiedColumnSetMark;

			if (isDefault)
				name += DefaultColumnSetMark;

			return name;
		}

		// Returns whether the resulting base name is valid.
		private bool AnalyzeColumnSetDisplayName(string columnSetDisplayName, out string columnSetBaseName, out bool isPrivate, out bool isDefault, out bool isModified)
		{
			// Marks are stripped in the reverse order CreateColumnSetDisplayName appends them:
			// 'Orders* (default)' loses ' (default)', then '*', leaving 'Orders'; '(No Name)'
			// becomes an empty base name.
			isDefault = columnSetDisplayName.EndsWith(DefaultColumnSetMark);
			if (isDefault)
				columnSetDisplayName = columnSetDisplayName.Substring(0, columnSetDisplayName.Length - DefaultColumnSetMark.Length);

			isModified = columnSetDisplayName.EndsWith(ModifiedColumnSetMark);
			if (isModified)
				columnSetDisplayName = columnSetDisplayName.Substring(0, columnSetDisplayName.Length - ModifiedColumnSetMark.Length);

			isPrivate = columnSetDisplayName == PrivateColumnSetName;
			if (isPrivate)
				columnSetDisplayName = "";

			columnSetBaseName = columnSetDisplayName;

			// When names contains questionable characters is also invalid
			return IsColumnSetBaseNameValid(columnSetBaseName);
		}

		private string CreateColumnSetDisplayName(SColumnSetInfo thInfo)
		{
			return CreateColumnSetDisplayName(thInfo.BaseName, thInfo.IsDefault, thInfo.IsModified);
		}

		private SColumnSetInfo GetColumnSetInfo(string columnSetDisplayName)
		{
			SColumnSetInfo res;
			res = new SColumnSetInfo();

			// The validity result and the private flag are ignored; IsPrivate is derived from
			// BaseName instead.
			bool nouseIsPrivate;
			AnalyzeColumnSetDisplayName(columnSetDisplayName, out res.BaseName, out nouseIsPrivate, out res.IsDefault, out res.IsModified);
			return res;
		}

		// Gets base name
		private string GetColumnSetBaseName(string columnSetDisplayName)
		{
			return GetColumnSetInfo(columnSetDisplayName).BaseName;
		}

		private string FindColumnSetDisplayName(string columnSetBaseName)
		{
			// Compares base names, so an entry is found whatever marks it carries.
			foreach (object obj in comboBoxColumnSet.Items)
			{
				string columnSetDisplayName = (string)obj;

				if (columnSetBaseName == GetColumnSetBaseName(columnSetDisplayName))
					return columnSetDisplayName;
			}

			return null;
		}

		private int FindColumnSetIndex(string columnSetBaseName)
		{
			// The index holds only until the items change, because the combo is sorted and
			// insertions shift positions.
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

		private bool IsColumnSetBaseNameValid(string columnSetBaseName)
		{
			// our own name validator
			if (!LoadSaveSerializer.IsNameValid(columnSetBaseName))
				return false;

			// Names holding a mark or the private caption are refused, since they could not be
			// parsed back unambiguously from a display name.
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
			string dispName = FindColumnSetDisplayName(columnSetBaseName);
			if (dispName == null)
				return false;

			comboBoxColumnSet.SelectedItem = dispName;

			return true;
		}

		private bool AddColumnSetToCombo(string columnSetBaseName)
		{
			if (FindColumnSetDisplayName(columnSetBaseName) != null)
				return false;

			comboBoxColumnSet.Items.Add(CreateColumnSetDisplayName(columnSetBaseName, false, false));

			return true;
		}

		private bool RemoveColumnSetFromCombo(string columnSetBaseName)
		{
			string dispName = FindColumnSetDisplayName(columnSetBaseName);
			if (dispName == null)
				return false;

			string selectedDispName = SelectedColumnSetDisplayName;
			if (dispName != selectedDispName)
			{
				comboBoxColumnSet.Items.Remove(dispName);
				return true;
			}

			// Current selection shall be removed
			int curIndex = comboBoxColumnSet.SelectedIndex;

			// Picks the entry that takes the removed one's place: with three entries and the last
			// selected, curIndex 2 gives 1; with a single entry the result is -1 and nothing is
			// selected afterwards.
			int destIndex = Math.Min(curIndex, comboBoxColumnSet.Items.Count-2);

			comboBoxColumnSet.Items.Remove(dispName);

			if (destIndex >= 0)
				comboBoxColumnSet.SelectedIndex = Math.Min(curIndex, comboBoxColumnSet.Items.Count-1);

			return true;
		}

		/// <summary>
		/// This and the next three helpers parse a display name and rebuild it with one mark set or
		/// cleared, keeping the other mark as it was.
		/// </summary>
		private string SetDefaultMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool isDefault;
			bool isModified;
			AnalyzeColumnSetDisplayName(columnSetDisplayName, out columnSetBaseName, out isPrivate, out isDefault, out isModified);

			return CreateColumnSetDisplayName(columnSetBaseName, true, isModified);
		}

		private string ClearDefaultMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool isDefault;
			bool isModified;
			AnalyzeColumnSetDisplayName(columnSetDisplayName, out columnSetBaseName, out isPrivate, out isDefault, out isModified);

			return CreateColumnSetDisplayName(columnSetBaseName, false, isModified);
		}
		
		private string SetModifiedMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool isDefault;
			bool isModified;
			AnalyzeColumnSetDisplayName(columnSetDisplayName, out columnSetBaseName, out isPrivate, out isDefault, out isModified);

			return CreateColumnSetDisplayName(columnSetBaseName, isDefault, true);
		}

		private string ClearModifiedMark(string columnSetDisplayName)
		{
			string columnSetBaseName;
			bool isPrivate;
			bool isDefault;
			bool isModified;
			AnalyzeColumnSetDisplayName(columnSetDisplayName, out columnSetBaseName, out isPrivate, out isDefault, out isModified);

			return CreateColumnSetDisplayName(columnSetBaseName, isDefault, false);
		}

		private void ClearDefaultMarks()
		{
			for (int i=0; i<comboBoxColumnSet.Items.Count; i++)
				comboBoxColumnSet.Items[i] = ClearDefaultMark((string)comboBoxColumnSet.Items[i]);
		}

		private void ClearModifiedMarks()
		{
			for (int i=0; i<comboBoxColumnSet.Items.Count; i++)
				comboBoxColumnSet.Items[i] = ClearModifiedMark((string)comboBoxColumnSet.Items[i]);
		}

		private void SetDefaultMarkInCombo(string columnSetBaseName)
		{
			int index = FindColumnSetIndex(columnSetBaseName);
			if (index < 0)
				return;

			// Every default mark is cleared first, so at most one entry ends up marked.
			ClearDefaultMarks();
			comboBoxColumnSet.Items[index] = SetDefaultMark((string)comboBoxColumnSet.Items[index]);
		}

		private void SetModifiedMarkInCombo(string columnSetBaseName)
		{
			int index = FindColumnSetIndex(columnSetBaseName);
			if (index < 0)
				return;

			// Likewise, only the given entry keeps a '*'.
			ClearModifiedMarks();
			comboBoxColumnSet.Items[index] = SetModifiedMark((string)comboBoxColumnSet.Items[index]);
		}

		private void FillColumnSetsCombo(bool hasPrivateColumnSet, string selectedColumnSetBaseName)
		{
			comboBoxColumnSet.Items.Clear();

			string[] names = myCollectionManager.GetAllColumnSetNames();
			foreach (string name in names)
			{
				// Only the manager's default set gets the ' (default)' mark; no entry starts out
				// modified.
				bool isDefault = name == myCollectionManager.DefaultColumnSetName;
				comboBoxColumnSet.Items.Add(CreateColumnSetDisplayName(name, isDefault, false));
			}

			// The unnamed entry is added only on request; the string overload requests it when the
			// selected base name is empty.
			if (hasPrivateColumnSet)
				comboBoxColumnSet.Items.Add(CreateColumnSetDisplayName("", false, false));

			SelectColumnSetInCombo(selectedColumnSetBaseName);
		}

		private void FillColumnSetsCombo(string selectedColumnSetBaseName)
		{
			bool hasPrivateColumnSet = selectedColumnSetBaseName.Length == 0;
			FillColumnSetsCombo(hasPrivateColumnSet, selectedColumnSetBaseName);
		}

		private string SelectedColumnSetDisplayName
		{
			get { return (string)comboBoxColumnSet.SelectedItem; }
		}

		private string SelectedColumnSetBaseName
		{
			get { return GetColumnSetBaseName(SelectedColumnSetDisplayName); }
		}

		private bool isPrivateColumnSetName(string colName)
		{
			return colName.ToUpper() == PrivateColumnSetName.ToUpper();
		}

		private string SelectedColumnSetName
		{
			// Strips ' (default)' only from the default set's entry; any other display name,
			// including one with '*', is returned unchanged.
			get 
			{
				string s = comboBoxColumnSet.SelectedItem.ToString();

				if (s != null)
				{
					if (s == myCollectionManager.DefaultColumnSetName+DefaultColumnSetMark)
						return myCollectionManager.DefaultColumnSetName;
				}

				return s;
			}
		}

		private bool ColumnSetExists(string colName)
		{
			return FindColumnSetDisplayName(colName) != null; 
		}

		private void unmarkDefaultColumnSet()
		{
			int index;

			// FindString returns the first entry that starts with the given text, ignoring case.
			index=comboBoxColumnSet.FindString(myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark);
			if (index>=0)
				comboBoxColumnSet.Items[index]=myCollectionManager.DefaultColumnSetName;
		}

		private void markDefaultColumnSet()
		{
			int index;

			// Rewrites the found entry as the default name plus ' (default)'.
			index=comboBoxColumnSet.FindString(myCollectionManager.DefaultColumnSetName);
			if (index>=0)
				comboBoxColumnSet.Items[index]=myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark;
		}

		/// <summary>
		/// Asks for a name, with the proposed one prefilled and existing names offered; cancelling
		/// ends here. A valid new name is added, and an existing one is overwritten only after
		/// confirmation.
		/// </summary>
		private void actionSaveAs()
		{
			// original name for new one, if we have nothing "User Columns "+ the current number+1 calculated by the system
			string initiValue = NewColumnSetName();

			// ask for new nme
			bool res = InputBox.ExecuteCombo("Save Theme As", "New theme name:", myCollectionManager.GetAllColumnSetNames(), ref initiValue, this);
			if (!res)
				return;

			// if name is invalid, nothing else to do
			if (!IsColumnSetBaseNameValid(initiValue))
			{
				MessageBox.Show("Not a valid column set name");
				return;
			}
			
			// does this name already exists?
			if (ColumnSetExists(initiValue))
			{
				// ask to override it
				if (InputBox.Confirm("Save changes to column set "+initiValue+"?", ""))
					SaveExistingColumnSet(initiValue);
			}
			else
			{
				// save the new one
				SaveNewColumnSet(initiValue);
			}

			SetButtonsState();
		}

		private void actionSave()
		{
			// The selected entry's base name with its marks removed; for the private entry this is
			// empty.
			string colName=SelectedColumnSetBaseName;

			if (!IsColumnSetBaseNameValid(colName))
			{
				MessageBox.Show("Not a valid column set name");
				return;
			}
			
			if (ColumnSetExists(colName))
			{
				// ask to override it
				if (InputBox.Confirm("Save changes to column set "+colName+"?", ""))
					SaveExistingColumnSet(colName);
			}
			else
			{
				// save the new one
				SaveNewColumnSet(colName);
			}

			SetButtonsState();
		}

		private void actionDelete()
		{
			string colName=SelectedColumnSetBaseName;

			if (!ColumnSetExists(colName))
			{
				MessageBox.Show("Column set does not exist");
				return;
			}

			// The default set cannot be deleted, which matches the Delete button being disabled
			// for it.
			if (colName == myCollectionManager.DefaultColumnSetName)
			{
				MessageBox.Show("Cannot delete default column set");
				return;
			}

			if (InputBox.Confirm("Delete column set "+colName+"?", ""))
				DeleteColumnSet(colName);
		}

		private void actionSetDefaultColumnSet()
		{
			string colName=SelectedColumnSetBaseName;

			if (!IsColumnSetBaseNameValid(colName))
			{
				MessageBox.Show("Not a valid column set name");
				return;
			}

			if (!ColumnSetExists(colName))
			{
				MessageBox.Show("Column set does not exist");
				return;
			}

			// The old default is unmarked before the manager's default name changes, because
			// unmarkDefaultColumnSet looks the entry up by that name.
			unmarkDefaultColumnSet();

			myCollectionManager.DefaultColumnSetName = colName;

			markDefaultColumnSet();
		}

		/// <summary>
		/// Shows the dialog modally over the active form with inSelSet loaded; only OK yields the
		/// chosen columns. The using block disposes the dialog, which also releases the manager.
		/// </summary>
		public static bool Choose(OSColumnCollection inSelSet, out OSColumnCollection outSelSet)
		{
			using (OSColumnDialog aDialog = new OSColumnDialog())
			{
				aDialog.SetColumnSet(inSelSet);

				if (aDialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
				{
					outSelSet = null;
					return false;
				}

				outSelSet = aDialog.GetColumnSet();
				return true;
			}
		}
		#endregion OSColumnDialog API


		//---------

		private void SetButtonsState()
		{
			// Set As Default and Delete need a named, unmodified set that is not already the
			// default; Save needs a named, modified set; Save As is always available.
			SColumnSetInfo info = GetColumnSetInfo(SelectedColumnSetDisplayName);

			btnSetAsDefault.Enabled = !info.IsDefault && !info.IsPrivate && !info.IsModified;
			btnSave.Enabled = !info.IsPrivate && info.IsModified; 
			btnSaveAs.Enabled = true;
			btnDelete.Enabled = !info.IsPrivate && !info.IsModified && !info.IsDefault;
		}

		/// <summary>
		/// SelectionChangeCommitted is raised only by user choices, so the programmatic selection
		/// changes in this class do not reload the set.
		/// </summary>
		private void comboBoxColumnSet_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			SetColumnSet(SelectedColumnSetName);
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

		private void OnAnythingChanged()
		{
			// Ignored while a set is being loaded, and after the first edit, since the mark and
			// the buttons are already updated by then.
			if (!myCatchDialogChanges)
				return;

			if (myIsDirty)
				return;
			myIsDirty = true;

			SetModifiedMarkInCombo(SelectedColumnSetBaseName);
			SetButtonsState();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer layout: the combo is a sorted drop-down list, OK and Cancel close the form with
		/// their DialogResult, and edits in the item list reach OnAnythingChanged through
		/// SomethingChangedEvent.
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
			this.itemListSelectionControl1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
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
			// OSColumnDialog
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
			this.Name = "OSColumnDialog";
			this.Text = "OptionSource Column Selection";
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Forwards every change in the item list to the dirty tracking.
		/// </summary>
		private void itemListSelectionControl1_SomethingChangedEvent(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}
	}

}
