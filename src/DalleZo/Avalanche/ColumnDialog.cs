/*
 * Modal WinForms dialog for choosing the columns of a generic column collection and for managing
 * the named column sets held by a shared ColumnCollectionManager. The combo box holds display
 * names: a set's base name, followed by "*" when modified and " (default)" when it is the default,
 * or "(No Name)" for an unsaved private set. Helper methods build and parse these strings so that
 * each action can recover the base name. SetColumnSet fills the combo and the item selection
 * control and then turns on change tracking, so later edits mark the selected set as modified.
 * Choose shows the dialog and returns the chosen columns on OK; disposing it releases the manager
 * instance taken when the dialog was built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche
{
    // This dialog allows to select and save ColumnCollection instances (column sets).
    //
    // It is the user's responsibility to process notifications about column collection changes
    // in ColumnCollectionManager<TColumn, TFactory>.
    // If that responsibility is not met, this control display column sets correctly as long
    // as only one instance of this control exists on the host application.
    public class ColumnDialog<TColumn, TFactory> : Form
        where TColumn : IColumn, new()
        where TFactory : IColumnCollectionFactory<TColumn>, new()
    {
        #region Designer
        private IContainer components;
        private Button btnSave;
        private Label label1;
        private Button btnSetAsDefault;
        private Button btnDelete;
        private Button btnSaveAs;
        /// <summary>
        /// Items are display names, not base names; with Sorted set, added items are placed in sort
        /// order, not at the end.
        /// </summary>
        private ComboBox comboBoxColumnSet;
        private ItemListSelectionControl itemListSelectionControl1;
        private Button btnCancel;
        private Button btnOK;

        /// <summary>
        /// Creates and places the controls and wires their handlers; SelectionChangeCommitted fires
        /// on user picks, and OK and Cancel close the modal dialog with their DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSave = new Button();
            this.label1 = new Label();
            this.btnSetAsDefault = new Button();
            this.btnDelete = new Button();
            this.btnSaveAs = new Button();
            this.comboBoxColumnSet = new ComboBox();
            this.itemListSelectionControl1 = new ItemListSelectionControl();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.SuspendLayout();
            //
            // btnSave
            //
            this.btnSave.Location = new Point(324, 24);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(96, 24);
            this.btnSave.TabIndex = 19;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            //
            // label1
            //
            this.label1.Location = new Point(12, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(200, 16);
            this.label1.TabIndex = 23;
            this.label1.Text = "Column Set:";
            //
            // btnSetAsDefault
            //
            this.btnSetAsDefault.Location = new Point(220, 24);
            this.btnSetAsDefault.Name = "btnSetAsDefault";
            this.btnSetAsDefault.Size = new Size(96, 24);
            this.btnSetAsDefault.TabIndex = 18;
            this.btnSetAsDefault.Text = "Set As Default";
            this.btnSetAsDefault.Click += new EventHandler(this.btnSetAsDefault_Click);
            //
            // btnDelete
            //
            this.btnDelete.Location = new Point(532, 24);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(96, 24);
            this.btnDelete.TabIndex = 21;
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            //
            // btnSaveAs
            //
            this.btnSaveAs.Location = new Point(428, 24);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new Size(96, 24);
            this.btnSaveAs.TabIndex = 20;
            this.btnSaveAs.Text = "Save As...";
            this.btnSaveAs.Click += new EventHandler(this.btnSaveAs_Click);
            //
            // comboBoxColumnSet
            //
            this.comboBoxColumnSet.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxColumnSet.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxColumnSet.ImeMode = ImeMode.NoControl;
            this.comboBoxColumnSet.Location = new Point(12, 24);
            this.comboBoxColumnSet.Name = "comboBoxColumnSet";
            this.comboBoxColumnSet.Size = new Size(200, 24);
            this.comboBoxColumnSet.Sorted = true;
            this.comboBoxColumnSet.TabIndex = 17;
            this.comboBoxColumnSet.SelectionChangeCommitted += new EventHandler(this.comboBoxColumnSet_SelectionChangeCommitted);
            //
            // itemListSelectionControl1
            //
            this.itemListSelectionControl1.Label1 = "Available aspects:";
            this.itemListSelectionControl1.Label2 = "Selected aspects:";
            this.itemListSelectionControl1.Location = new Point(12, 56);
            this.itemListSelectionControl1.Name = "itemListSelectionControl1";
            this.itemListSelectionControl1.Size = new Size(616, 328);
            this.itemListSelectionControl1.TabIndex = 22;
            this.itemListSelectionControl1.SomethingChangedEvent += new EventHandler(this.itemListSelectionControl1_SomethingChangedEvent);
            //
            // btnCancel
            //
            this.btnCancel.Anchor = AnchorStyles.None;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new Point(532, 389);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(96, 24);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Text = "Cancel";
            //
            // btnOK
            //
            this.btnOK.Anchor = AnchorStyles.None;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnOK.Location = new Point(428, 389);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(96, 24);
            this.btnOK.TabIndex = 15;
            this.btnOK.Text = "OK";
            //
            // ColumnDialog
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(643, 427);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnSetAsDefault);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnSaveAs);
            this.Controls.Add(this.comboBoxColumnSet);
            this.Controls.Add(this.itemListSelectionControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "ColumnDialog";
            this.Text = "ColumnManager";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// EnableEmptyColumn is set here, before any SetColumnSet call, because it is read only
        /// while the selection control is being filled.
        /// </summary>
        public ColumnDialog()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            itemListSelectionControl1.SomethingChangedEvent += itemListSelectionControl1_SomethingChangedEvent;
            EnableEmptyColumn = false;
        }

        /// <summary>
        /// The manager release runs whether or not disposing is true, which pairs it with the
        /// GetInstance call made in the field initializer of every instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            ColumnCollectionManager<TColumn, TFactory>.ReleaseInstance();
            base.Dispose(disposing);
        }

        #region Column sets
        /// <summary>
        /// Repopulates everything from inSet, which must not be null because its Name is read at
        /// once; if the manager does not know that name, the combo gets a selected "(No Name)"
        /// private entry.
        /// </summary>
        public void SetColumnSet(ColumnCollection<TColumn> inSet)
        {
            // Reentrancy guard: a nested call made while the controls are being refilled returns
            // here without doing anything.
            if (myInSetColumnSet) return;
            myInSetColumnSet = true;
            // Turns off dirty tracking so that the item changes made below are not taken as user
            // edits.
            myCatchDialogChanges = false;

            FillColumnSetsCombo(myCollectionManager.Contains(inSet.Name) ? inSet.Name : "");   // May fire Combo's change event.
            // The fill order matters: the optional empty column first, then fixed items, then
            // every presentable column as unselected, and only then the selection from inSet.
            itemListSelectionControl1.ClearAllItems();
            if (EnableEmptyColumn)
            {
                itemListSelectionControl1.CreateItem(new TColumn(), true);
            }
            itemListSelectionControl1.CreateFixedItems(new TFactory().CreateFixedCollection());
            itemListSelectionControl1.CreateItems(new TFactory().CreateFullPresentableCollection(), false);
            itemListSelectionControl1.CreateSelectedItems(inSet);

            // Tracking is turned back on only after the load, and dirty is reset, so the freshly
            // loaded set shows no "*" mark.
            myInSetColumnSet = false;
            myCatchDialogChanges = true;
            myIsDirty = false;
            SetButtonsState();
        }

        /// <summary>
        /// Unknown names, including marked display strings such as "Trading*", are ignored and
        /// leave the dialog unchanged.
        /// </summary>
        public void SetColumnSet(string colSetName)
        {
            if (!myCollectionManager.Contains(colSetName)) return;
            SetColumnSet(myCollectionManager[colSetName]);
        }

        // Returns ColumnCollection instance that depends on the UI state (doesn't access dialog's content).
        public ColumnCollection<TColumn> GetColumnSet()
        {
            // The returned collection's Name is not set here; the save helpers assign it
            // afterwards.
            ColumnCollection<TColumn> cs = new ColumnCollection<TColumn>();
            object[] selectedColumns = itemListSelectionControl1.GetSelectedItems();
            for (int i = 0; i < selectedColumns.Length; ++i)
            {
                // The cast assumes the selection control holds only TColumn items, which
                // SetColumnSet ensures by filling it only with TColumn values.
                cs.Add((TColumn)selectedColumns[i]);
            }
            return cs;
        }

        /// <summary>
        /// Overwrites an existing set with the current selection; the dirty flag and every "*" mark
        /// are cleared even when UpdateColumns returns false.
        /// </summary>
        private bool SaveExistingColumnSet(string colName)
        {
            ColumnCollection<TColumn> cs;
            cs = GetColumnSet();
            cs.Name = colName;
            ClearModifiedMarks();
            bool b = myCollectionManager.UpdateColumns(colName, cs);
            myIsDirty = false;
            return b;
        }

        /// <summary>
        /// Stores the selection under a new name, adds that name to the combo unmarked and selects
        /// it, so later actions work on the new set.
        /// </summary>
        private bool SaveNewColumnSet(string colName)
        {
            ColumnCollection<TColumn> cs;
            cs = GetColumnSet().Clone();
            cs.Name = colName;
            bool b = myCollectionManager.AddNewColumnSet(colName, cs);
            ClearModifiedMarks();
            myIsDirty = false;
            AddColumnSetToCombo(colName);
            SelectColumnSetInCombo(colName);
            return b;
        }

        /// <summary>
        /// Removes the set from the manager and the combo, keeps a valid selection by clamping the
        /// index, and reloads the dialog from whatever set is now selected.
        /// </summary>
        private bool DeleteColumnSet(string colName)
        {
            bool b = myCollectionManager.DeleteColumnSet(colName);
            RemoveColumnSetFromCombo(colName);
            int ind = comboBoxColumnSet.SelectedIndex;
            comboBoxColumnSet.Items.Remove(colName);
            // If ind - 1 made sense, it would be better.
            comboBoxColumnSet.SelectedIndex = Math.Min(ind, comboBoxColumnSet.Items.Count - 1);
            SetColumnSet(myCollectionManager[this.SelectedColumnSetName]); // It's odd, but it works.
            return b;
        }

        #endregion
        #region Local working set of ColumnSets

        /// <summary>
        /// Acquired when the dialog is built and released in Dispose, so each dialog instance holds
        /// exactly one reference.
        /// </summary>
        private ColumnCollectionManager<TColumn, TFactory> myCollectionManager = ColumnCollectionManager<TColumn, TFactory>.GetInstance();
        #endregion

        #region ZooKeeper

        /// <summary>
        /// Returns the first free name of the form "User Columns N" with N from 1 to 9999; if "User
        /// Columns 1" and "User Columns 2" exist, it returns "User Columns 3".
        /// </summary>
        private string NewColumnSetName()
        {
            string autoBaseName = "User Columns ";
            string autoName;
            for (int i = 1; i < 10000; ++i)
            {
                autoName = autoBaseName + i.ToString();
                if (!myCollectionManager.Contains(autoName))
                    return autoName;
            }
            // Reached only when all 9999 numbered names are taken; this fallback is not checked
            // against the manager.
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

        /// <summary>
        /// The marks are appended in a fixed order, modified first, then default: base "Trading"
        /// modified and default gives "Trading* (default)", and an empty base gives "(No Name)".
        /// </summary>
        private string CreateColumnSetDisplayName(string baseColumnSetName, bool isDefault, bool isModified)
        {
            bool isPrivate = baseColumnSetName.Length == 0;
            string displayName = isPrivate
                ? PrivateColumnSetName
                : baseColumnSetName;
            if (isModified) displayName += ModifiedColumnSetMark;
            if (isDefault) displayName += DefaultColumnSetMark;
            return displayName;
        }

        /// Returns false if columnSetBaseName is incorrect.
        private bool AnalyzeColumnSetDisplayName(string columnSetDisplayName, out string columnSetBaseName,
            out bool isPrivate, out bool isDefault, out bool isModified)
        {
            // Strips the marks in the reverse of the order used in CreateColumnSetDisplayName:
            // "Trading* (default)" drops " (default)", then "*", and leaves base "Trading".
            isDefault = columnSetDisplayName.EndsWith(DefaultColumnSetMark);
            if (isDefault) columnSetDisplayName = columnSetDisplayName.Substring(0, columnSetDisplayName.Length - DefaultColumnSetMark.Length);
            isModified = columnSetDisplayName.EndsWith(ModifiedColumnSetMark);
            if (isModified) columnSetDisplayName = columnSetDisplayName.Substring(0, columnSetDisplayName.Length - ModifiedColumnSetMark.Length);
            isPrivate = (columnSetDisplayName == PrivateColumnSetName);
            // The private placeholder maps back to an empty base name, which is how the rest of
            // the dialog detects the private set.
            if (isPrivate) columnSetDisplayName = "";
            columnSetBaseName = columnSetDisplayName;
            return IsColumnSetBaseNameValid(columnSetBaseName);
        }

        private string CreateColumnSetDisplayName(SColumnSetInfo thInfo)
        {
            return CreateColumnSetDisplayName(thInfo.BaseName, thInfo.IsDefault, thInfo.IsModified);
        }

        private SColumnSetInfo GetColumnSetInfo(string columnSetDisplayName)
        {
            SColumnSetInfo thInfo = new SColumnSetInfo();
            bool isPrivate;
            // The isPrivate out value is discarded because SColumnSetInfo.IsPrivate is computed
            // from BaseName being empty.
            AnalyzeColumnSetDisplayName(columnSetDisplayName,
                out thInfo.BaseName, out isPrivate, out thInfo.IsDefault, out thInfo.IsModified);
            return thInfo;
        }

        private string GetColumnSetBaseName(string columnSetDisplayName)
        {
            return GetColumnSetInfo(columnSetDisplayName).BaseName;
        }

        /// Returns null if not found.
        private string FindColumnSetDisplayName(string columnSetBaseName)
        {
            // Compares base names case-insensitively, so "trading" finds "Trading* (default)".
            foreach (object item in comboBoxColumnSet.Items)
            {
                string columnSetDisplayName = (string)item; // Can fall here.
                string baseName = GetColumnSetBaseName(columnSetDisplayName);
                if (columnSetBaseName.ToLower() == baseName.ToLower())
                    return columnSetDisplayName;
            }
            return null;
        }

        /// Returns -1 if not found.
        private int FindColumnSetIndex(string columnSetBaseName)
        {
            // Unlike FindColumnSetDisplayName, this comparison is case-sensitive.
            for (int i = 0; i < comboBoxColumnSet.Items.Count; ++i)
            {
                string columnSetDisplayName = (string)comboBoxColumnSet.Items[i];
                if (columnSetBaseName == GetColumnSetBaseName(columnSetDisplayName)) return i;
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
        /// Names that contain a mark or the private placeholder are rejected because they could not
        /// be parsed back to the same base name.
        /// </summary>
        private bool IsColumnSetBaseNameValid(string columnSetBaseName)
        {
            if (!LoadSaveSerializer.IsNameValid(columnSetBaseName)) return false;
            if (columnSetBaseName.IndexOf(DefaultColumnSetMark) >= 0) return false;
            if (columnSetBaseName.IndexOf(ModifiedColumnSetMark) >= 0) return false;
            if (columnSetBaseName.IndexOf(PrivateColumnSetName) >= 0) return false;
            return true;
        }

        private bool SelectColumnSetInCombo(string columnSetBaseName)
        {
            string columnSetDisplayName = FindColumnSetDisplayName(columnSetBaseName);
            if (columnSetDisplayName == null) return false; // Doesn't exist.
            comboBoxColumnSet.SelectedItem = columnSetDisplayName;
            return true;
        }

        private bool AddColumnSetToCombo(string columnSetBaseName)
        {
            if (FindColumnSetDisplayName(columnSetBaseName) != null) return false; // Already exists.
            comboBoxColumnSet.Items.Add(CreateColumnSetDisplayName(columnSetBaseName, false, false));
            return true;
        }

        private bool RemoveColumnSetFromCombo(string columnSetBaseName)
        {
            string columnSetDisplayName = FindColumnSetDisplayName(columnSetBaseName);
            if (columnSetDisplayName == null) return false;

            // A set that is not selected is simply removed; removing the selected one needs the
            // index logic below so the combo keeps a selection.
            if (columnSetDisplayName != SelectedColumnSetDisplayName)
            {
                comboBoxColumnSet.Items.Remove(columnSetDisplayName);
                return true;
            }

            // Remove selected item.

            int index = comboBoxColumnSet.SelectedIndex;
            // Computed before removal: Count - 2 is the last index that will remain, so -1 means
            // the combo will be empty and nothing is selected.
            int newIndex = Math.Min(index, comboBoxColumnSet.Items.Count - 2);
            comboBoxColumnSet.Items.Remove(columnSetDisplayName);

            if (newIndex >= 0)
            {
                // Example: one item at index 0 gives newIndex -1 and no selection; three items
                // with index 1 selected leave index 1 pointing at the following item.
                comboBoxColumnSet.SelectedIndex = Math.Min(index, comboBoxColumnSet.Items.Count - 1);
            }
            return true;
        }

        /// Returns columnSetDisplayName unchanged if columnSetDisplayName is invalid.
        private string SetDefaultMark(string columnSetDisplayName)
        {
            string columnSetBaseName;
            bool isPrivate, isDefault, isModified;
            AnalyzeColumnSetDisplayName(columnSetDisplayName,
                out columnSetBaseName, out isPrivate, out isDefault, out isModified);
            return CreateColumnSetDisplayName(columnSetBaseName, true, isModified);
        }

        /// Returns columnSetDisplayName unchanged if columnSetDisplayName is invalid.
        private string ClearDefaultMark(string columnSetDisplayName)
        {
            string columnSetBaseName;
            bool isPrivate, isDefault, isModified;
            AnalyzeColumnSetDisplayName(columnSetDisplayName,
                out columnSetBaseName, out isPrivate, out isDefault, out isModified);
            return CreateColumnSetDisplayName(columnSetBaseName, false, isModified);
        }

        private string SetModifiedMark(string columnSetDisplayName)
        {
            string columnSetBaseName;
            bool isPrivate, isDefault, isModified;
            AnalyzeColumnSetDisplayName(columnSetDisplayName,
                out columnSetBaseName, out isPrivate, out isDefault, out isModified);
            return CreateColumnSetDisplayName(columnSetBaseName, isDefault, true);
        }

        private string ClearModifiedMark(string columnSetDisplayName)
        {
            string columnSetBaseName;
            bool isPrivate, isDefault, isModified;
            AnalyzeColumnSetDisplayName(columnSetDisplayName,
                out columnSetBaseName, out isPrivate, out isDefault, out isModified);
            return CreateColumnSetDisplayName(columnSetBaseName, isDefault, false);
        }

        /// <summary>
        /// Every item is rewritten even when it is unchanged, because the rebuilt string is
        /// assigned back to each position.
        /// </summary>
        private void ClearDefaultMarks()
        {
            for (int i = 0; i < comboBoxColumnSet.Items.Count; ++i)
            {
                comboBoxColumnSet.Items[i] = ClearDefaultMark((string)comboBoxColumnSet.Items[i]);
            }
        }

        private void ClearModifiedMarks()
        {
            for (int i = 0; i < comboBoxColumnSet.Items.Count; ++i)
            {
                comboBoxColumnSet.Items[i] = ClearModifiedMark((string)comboBoxColumnSet.Items[i]);
            }
        }

        /// <summary>
        /// All default marks are cleared first so that at most one entry shows " (default)".
        /// </summary>
        private void SetDefaultMarkInCombo(string columnSetBaseName)
        {
            int index = FindColumnSetIndex(columnSetBaseName);
            if (index < 0) return;
            ClearDefaultMarks();
            comboBoxColumnSet.Items[index] = SetDefaultMark((string)comboBoxColumnSet.Items[index]);
        }

        /// <summary>
        /// As with the default mark, only the given set keeps a "*" afterwards.
        /// </summary>
        private void SetModifiedMarkInCombo(string columnSetBaseName)
        {
            int index = FindColumnSetIndex(columnSetBaseName);
            if (index < 0) return;
            ClearModifiedMarks();
            comboBoxColumnSet.Items[index] = SetModifiedMark((string)comboBoxColumnSet.Items[index]);
        }

        /// <summary>
        /// Rebuilds the combo from the manager's names, marking the manager's default; the private
        /// "(No Name)" entry is added only on request, and none is marked modified.
        /// </summary>
        private void FillColumnSetsCombo(bool hasPrivateColumnSet, string selectedColumnSetBaseName)
        {
            comboBoxColumnSet.Items.Clear();
            string[] columnSetNames = myCollectionManager.GetAllColumnSetNames();
            bool isDefault;
            foreach (string columnSetName in columnSetNames)
            {
                isDefault = (columnSetName == myCollectionManager.DefaultColumnSetName);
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
            // An empty base name means the set being shown has no stored name, so the private
            // entry is needed for it to be selectable.
            bool hasPrivateColumnSet = (selectedColumnSetBaseName.Length == 0);
            FillColumnSetsCombo(hasPrivateColumnSet, selectedColumnSetBaseName);
        }

        private string SelectedColumnSetDisplayName
        {
            get { return (string)comboBoxColumnSet.SelectedItem; }
        }

        /// If the name is not proper (private or default), may return "" or invalid names.
        private string SelectedColumnSetBaseName
        {
            get { return GetColumnSetBaseName(SelectedColumnSetDisplayName); }
        }

        private bool isPrivateColumnSetName(string colName)
        {
            return colName.ToUpper() == PrivateColumnSetName.ToUpper();
        }

        /// <summary>
        /// Only the default set's " (default)" suffix is stripped here; a "*" or any other mark
        /// stays part of the returned string.
        /// </summary>
        private string SelectedColumnSetName
        {
            get
            {
                string s = comboBoxColumnSet.SelectedItem.ToString();
                if (s != null && s == myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark)
                    return myCollectionManager.DefaultColumnSetName;
                return s;
            }
        }

        private bool ColumnSetExists(string colName)
        {
            return FindColumnSetDisplayName(colName) != null;
        }

        private void unmarkDefaultColumnSet()
        {
            // ComboBox.FindString matches the first item that starts with the text, ignoring case;
            // the entry is then replaced by the bare default name, dropping any "*" as well.
            int ind = comboBoxColumnSet.FindString(myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark);
            if (ind >= 0)
                comboBoxColumnSet.Items[ind] = myCollectionManager.DefaultColumnSetName;
        }

        private void markDefaultColumnSet()
        {
            // Also a prefix match, so in sorted order the first item that begins with the default
            // name is the one that gets the mark.
            int ind = comboBoxColumnSet.FindString(myCollectionManager.DefaultColumnSetName);
            if (ind >= 0)
                comboBoxColumnSet.Items[ind] = myCollectionManager.DefaultColumnSetName + DefaultColumnSetMark;
        }

        #endregion
        #region Actions of the dialog

        /// <summary>
        /// Offers a fresh "User Columns N" name; cancelling the input box ends the action, an
        /// existing name needs confirmation before it is overwritten, and a new name is added and
        /// selected.
        /// </summary>
        private void actionSaveAs()
        {
            string colName = NewColumnSetName();
            if (!InputBox.ExecuteCombo("Save Theme As", "New theme name:", myCollectionManager.GetAllColumnSetNames(), ref colName, this))
                return;
            if (!IsColumnSetBaseNameValid(colName))
            {
                MessageBox.Show("Not a valid column set name");
                return;
            }
            if (ColumnSetExists(colName))
            {
                if (InputBox.Confirm("Save changes to column set " + colName + "?", ""))
                {
                    SaveExistingColumnSet(colName);
                    SelectColumnSetInCombo(colName);
                }
            }
            else
            {
                SaveNewColumnSet(colName);
            }
            SetButtonsState();
        }

        /// <summary>
        /// Saves under the selected set's own base name; the Save button is enabled only for a
        /// modified set that is not private.
        /// </summary>
        private void actionSave()
        {
            string colName = SelectedColumnSetBaseName;
            if (!IsColumnSetBaseNameValid(colName))
            {
                MessageBox.Show("Not a valid column set name");
                return;
            }
            if (ColumnSetExists(colName))
            {
                if (InputBox.Confirm("Save changes to column set " + colName + "?", ""))
                    SaveExistingColumnSet(colName);
            }
            else
            {
                SaveNewColumnSet(colName);
            }
            SetButtonsState();
        }

        /// <summary>
        /// The default set cannot be deleted; a user who declines the confirmation leaves
        /// everything unchanged.
        /// </summary>
        private void actionDelete()
        {
            string colName = SelectedColumnSetBaseName;
            if (!ColumnSetExists(colName))
            {
                MessageBox.Show("Column set does not exist");
                return;
            }
            if (colName == myCollectionManager.DefaultColumnSetName)
            {
                MessageBox.Show("Cannot delete default column set");
                return;
            }
            if (!InputBox.Confirm("Delete column set " + colName + "?", "")) return;
            DeleteColumnSet(colName);
        }

        private void actionSetDefaultColumnSet()
        {
            string colName = SelectedColumnSetBaseName;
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
            // Order matters: unmark finds the entry through the old default name, so it must run
            // before the manager's default changes, and mark runs after so it finds the new one.
            unmarkDefaultColumnSet();
            myCollectionManager.DefaultColumnSetName = colName;
            markDefaultColumnSet();
        }

        #endregion
        #region Dialog flow

        /// <summary>
        /// Owned by the using block, so Dispose and the manager release run on both OK and cancel;
        /// outSelSet is null whenever false is returned.
        /// </summary>
        public static bool Choose(ColumnCollection<TColumn> inSelSet, out ColumnCollection<TColumn> outSelSet)
        {
            using (ColumnDialog<TColumn, TFactory> cvd = new ColumnDialog<TColumn, TFactory>())
            {
                cvd.SetColumnSet(inSelSet);
                // Anything other than OK, including closing the window, counts as cancel.
                if (cvd.ShowDialog(ActiveForm) != DialogResult.OK)
                {
                    outSelSet = null;
                    return false;
                }
                outSelSet = cvd.GetColumnSet();
                return true;
            }
        }
        #endregion
        #region Interface

        /// <summary>
        /// Example: a modified private "(No Name)*" leaves only Save As enabled; an unmodified
        /// named set that is not the default enables Set As Default and Delete but not Save.
        /// </summary>
        private void SetButtonsState()
        {
            SColumnSetInfo thInfo = GetColumnSetInfo(SelectedColumnSetDisplayName);
            btnSetAsDefault.Enabled = !thInfo.IsDefault && !thInfo.IsPrivate
                                       && !thInfo.IsModified;
            btnSave.Enabled = !thInfo.IsPrivate && thInfo.IsModified;
            btnSaveAs.Enabled = true;
            btnDelete.Enabled = !thInfo.IsPrivate && !thInfo.IsModified && !thInfo.IsDefault;
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Reloads the dialog from the picked set, which discards unsaved edits to the set shown
        /// before.
        /// </summary>
        private void comboBoxColumnSet_SelectionChangeCommitted(object sender, EventArgs e)
        {
            SetColumnSet(SelectedColumnSetName);
            SetButtonsState();
        }

        private void btnSetAsDefault_Click(object sender, EventArgs e)
        {
            actionSetDefaultColumnSet();
        }

        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            actionSaveAs();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            actionSave();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            actionDelete();
        }

        // Sets dirty flag if has not yet done it.
        private void OnAnythingChanged()
        {
            // Ignores changes made while SetColumnSet is loading, and returns early once dirty, so
            // repeated change events mark the combo only once.
            if (!myCatchDialogChanges) return;
            if (myIsDirty) return;
            myIsDirty = true;
            // The modified mark goes on the currently selected entry, found through its base name.
            SetModifiedMarkInCombo(SelectedColumnSetBaseName);
            SetButtonsState();
        }

        /// <summary>
        /// Parsed form of a combo display name.
        /// </summary>
        private struct SColumnSetInfo
        {
            public string BaseName;
            /// <summary>
            /// Derived from BaseName; the setter ignores its value and always clears BaseName.
            /// </summary>
            public bool IsPrivate { get { return BaseName.Length == 0; } set { BaseName = ""; } }
            public bool IsDefault;
            public bool IsModified;
        }
        #endregion
        #region Flags
        /// <summary>
        /// These flags start false, so changes are ignored until the first SetColumnSet call has
        /// armed tracking.
        /// </summary>
        private bool myInSetColumnSet;
        private bool myIsDirty;
        private bool myCatchDialogChanges;
        #endregion

        /// Should the empty item (column None) be added to an item selection control.
        public bool EnableEmptyColumn { get; set; }

        /// <summary>
        /// Every change event from the selection control goes through OnAnythingChanged, which
        /// decides whether to mark the set dirty.
        /// </summary>
        private void itemListSelectionControl1_SomethingChangedEvent(object sender, EventArgs e)
        {
            OnAnythingChanged();
        }
    }
}
