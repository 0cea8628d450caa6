/*
 * Collects named properties, each with a value and a ValueDomain, and edits them in an
 * AutoLayoutDialog. Show builds one control per entry: a drop-down list for a defined domain, a
 * checkbox for bool, a text box for double, and a label otherwise. On OK it copies the control
 * states back into the entries, where GetValues reads them. myControls is rebuilt on each Show and
 * matches myEntries by index. ExecuteExt puts an extra bool entry at index 0, and checking it
 * disables every other control through OnPropertyChanged.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using DalleZo.Avalanche;

namespace DalleZo.Utility.DynamicPropertyDialogs
{
    /// <summary>
    /// Summary description for DynamicPropertyDialog.
    /// </summary>
    public class DynamicPropertyDialog
    {
        #region SetEntries methods
        private class DynEntry
        {
            public string name;
            public object val;
            public ValueDomain domain;
        };

        /// <summary>
        /// Receives the index of the entry whose control changed.
        /// </summary>
        public delegate void PropertyChanged(int index);

        /// <summary>
        /// A public field invoked by OnControlChanged while the dialog is open. ExecuteExt sets it
        /// only for the length of Show.
        /// </summary>
        public DynamicPropertyDialog.PropertyChanged OnPropertyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public DynamicPropertyDialog()
        {
        }
        #region Basic properties
        private System.Collections.ArrayList myEntries = new System.Collections.ArrayList();
        private System.Windows.Forms.Control[] myControls;
        /// <summary>
        /// When true, entry 0 is a checkbox that enables or disables all the other controls.
        /// </summary>
        private bool myHasSpecialItem = false;
        /// <summary>
        /// Remove all entries from the dialog
        /// </summary>
        public void Clear()
        {
            myEntries.Clear();
        }
        /// <summary>
        /// Adds new entry for single property
        /// <param name="name">Name of the property</param>
        /// <param name="defvalue">Default value of the property</param>
        /// <param name="domain">Property domain</param>
        /// </summary>
        public void AddEntry(string name, object defvalue, ValueDomain domain)
        {
            DynEntry e = new DynEntry();
            e.name = name;
            e.val = defvalue;
            e.domain = domain;
            myEntries.Add(e);
        }

        /// <summary>
        /// Adds several new entries for properties. Old entries are unchanged.
        /// <param name="names">Array of property names</param>
        /// <param name="defvalues">Array of corresonding default values</param>
        /// <param name="domains">Array of corresonding value domains</param>
        /// <returns>True on success, false on error</returns>
        /// </summary>
        public bool AddEntries(string[] names, object[] defvalues, ValueDomain[] domains)
        {
            // The lengths are checked before anything is added, so a false return leaves the
            // existing entries untouched.
            if (names.Length != defvalues.Length)
                return false;
            if (names.Length != domains.Length)
                return false;
            for (int i = 0; i < names.Length; i++)
            {
                DynEntry e = new DynEntry();
                e.name = names[i];
                e.val = defvalues[i];
                e.domain = domains[i];
                myEntries.Add(e);
            }
            return true;
        }

        /// <summary>
        /// Removes all entries from previous use of SetEntries method,
        /// adds several entries for properties
        /// <param name="names">Array of property names</param>
        /// <param name="defvalues">Array of corresonding default values</param>
        /// <param name="domains">Array of corresonding value domains</param>
        /// <returns>True on success, false on error</returns>
        /// </summary>
        public bool SetEntries(string[] names, object[] defvalues, ValueDomain[] domains)
        {
            // Entries are cleared first, so a length mismatch leaves the dialog with no entries at
            // all.
            myEntries.Clear();
            return AddEntries(names, defvalues, domains);
        }
        #endregion

        /// <summary>
        /// Returns value of the property with specified index
        /// </summary>
        public object GetValue(int index)
        {
            // An out-of-range index gives null instead of throwing.
            if (index < 0 || index >= myEntries.Count)
                return null;
            else
                return (((DynEntry)myEntries[index]).val);
        }

        /// <summary>
        /// Returns array of property values
        /// </summary>
        public object[] GetValues()
        {
            object[] Result = new object[myEntries.Count];
            for (int i = 0; i < myEntries.Count; i++)
            {
                Result[i] = (((DynEntry)myEntries[i]).val);
            }
            return Result;
        }
        /// <summary>
        /// Returns value of the property which returns modal Dialog
        /// </summary>
        public object GetDialogValue(int index)
        {           
            // Reads the live controls from the most recent Show, so Show must have run first. A
            // text box uses double.Parse, which throws on non-numeric text.
            if (index < 0 || index >= myEntries.Count)
                return null;
            Control ctrl = myControls[index];
            if (ctrl is TextBox)
                return double.Parse(((TextBox)ctrl).Text);
            if (ctrl is CheckBox)
                return ((CheckBox)ctrl).Checked;
            if (ctrl is ComboBox)
                return ((ComboBox)ctrl).SelectedItem;
            return null;
        }

        /// <summary>
        /// Show the dialog
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <returns>OK or Cancel</returns>
        public DialogResult Show(System.Windows.Forms.Form parent)
        {
            return Show(parent, null);
        }

        /// <summary>
        /// Show the dialog
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="caption">dialog caption</param>
        /// <returns>OK or Cancel</returns>
        public DialogResult Show(System.Windows.Forms.Form parent, string caption)
        {
            // With no entries nothing is shown, and Cancel is returned.
            if (myEntries.Count == 0)
                return DialogResult.Cancel;
            string[] names = new string[myEntries.Count];
            myControls = new Control[myEntries.Count];
            for (int i = 0; i < myEntries.Count; i++)
            {
                DynEntry e = ((DynEntry)myEntries[i]);
                names[i] = e.name;
                // A defined domain wins over the value type, so even a bool property with a domain
                // gets a drop-down list.
                if (e.domain.IsDomainDefined)
                {
                    ComboBox combo = new ComboBox();
                    combo.DropDownStyle = ComboBoxStyle.DropDownList;
                    combo.Items.AddRange(e.domain.Domain);
                    // Each change handler is attached after the initial value is set, so filling
                    // in the dialog does not raise OnPropertyChanged.
                    combo.SelectedItem = e.val;
                    myControls[i] = combo;
                    combo.SelectedIndexChanged += new EventHandler(OnControlChanged);
                }
                else if (e.domain.ValueType.Equals(typeof(bool)))
                {
                        CheckBox checkbox = new CheckBox();
                        // Only a boxed bool is used; any other default leaves the box unchecked.
                        if (e.val != null && e.val is bool)
                            checkbox.Checked = (bool)e.val;
                        myControls[i] = checkbox;
                        checkbox.CheckedChanged += new EventHandler(OnControlChanged);
                }
                else if (e.domain.ValueType.Equals(typeof(double)))
                {
                    TextBox textbox = new TextBox();
                    if (e.val != null && e.val is double)
                        textbox.Text = ((double)e.val).ToString();
                    textbox.TextChanged += new EventHandler(OnControlChanged);
                    myControls[i] = textbox;
                }
                else
                {
                    // Unsupported types get a read-only label, and their values are not written
                    // back on OK.
                    Label label = new Label();
                    label.Text = "Unknown property type";
                    myControls[i] = label;
                }
            }
            AutoLayoutDialog dlg = new AutoLayoutDialog();
            if (caption != null)
                dlg.Caption = caption;
            // Entry names become the prompts. A checkbox with no text takes its name as its own
            // caption during layout.
            dlg.SetControls(names, myControls);
            // Applies the initial state of the special checkbox before showing, so a true starting
            // value opens with the other controls disabled.
            if(myHasSpecialItem)
                ProcSpecialItemChanged(0); 
            DialogResult Result = dlg.ShowDialog(parent);

            // Values are written back only on OK; Cancel keeps the previous values.
            if (Result == DialogResult.OK)
            {
                for (int i = 0; i < myControls.Length; i++)
                {
                    if (myControls[i] is TextBox)
                        ((DynEntry)myEntries[i]).val = Value.ToDouble(((TextBox)myControls[i]).Text);
                    else if(myControls[i] is CheckBox)
                        ((DynEntry)myEntries[i]).val = ((CheckBox)myControls[i]).Checked;
                    else if(myControls[i] is ComboBox)
                        ((DynEntry)myEntries[i]).val = ((ComboBox)myControls[i]).SelectedItem;
                }
            }
            dlg.Dispose();
            return Result;
        }

        /// <summary>
        /// Finds the index of the sending control by a linear scan and reports only the first
        /// match.
        /// </summary>
        private void OnControlChanged(object sender, EventArgs e)
        {
            if (OnPropertyChanged == null)
                return;
			for (int i = 0; i < myControls.Length; i++)
			{
                if (sender == myControls[i])
                {
                    OnPropertyChanged(i);
                    return;
                }
			}
        }

        /// <summary>
        /// Execute dialog with passed properties
        /// </summary>
        public static bool Execute(System.Windows.Forms.Form parent, string caption,
                                 string[] names, ValueDomain[] domains, ref object[] values)
        {
            Param.NotNull(names, domains, values);
            Param.Check(names.Length == domains.Length && domains.Length == values.Length);

            // An empty property list returns false without showing anything.
            if (names.Length == 0)
                return false;

            DynamicPropertyDialog dlg = new DynamicPropertyDialog();
            dlg.SetEntries(names, values, domains);
            bool Result = dlg.Show(parent, caption) == DialogResult.OK;
            if (Result)
            {
                // The caller's array is replaced only on OK.
                values = dlg.GetValues();
            }
            return Result;
        }

        //dialog execution with special checkbox item
        public static bool ExecuteExt(System.Windows.Forms.Form parent, string caption,
            string[] names, ValueDomain[] domains, ref object[] values, ref bool extVal, string extText)
        {
            Param.NotNull(names, domains, values);
            Param.Check(names.Length == domains.Length && domains.Length == values.Length);
            if (names.Length == 0)
                return false;

            DynamicPropertyDialog dlg = new DynamicPropertyDialog();
            dlg.myHasSpecialItem = true;
            // The special checkbox becomes entry 0, so every caller entry shifts up by one index.
            dlg.AddEntry(extText, extVal, new ValueDomain(typeof(bool), true));
            dlg.AddEntries(names, values, domains);
            // Hooked before Show, so toggling the special checkbox enables or disables the rest
            // while the dialog is open.
            dlg.OnPropertyChanged = new PropertyChanged(dlg.ProcSpecialItemChanged);
            bool Result = (dlg.Show(parent, caption) == DialogResult.OK);
            dlg.OnPropertyChanged = null;
            if (Result)
            {
                object[] retvals = dlg.GetValues();
                extVal = (bool)retvals[0];
                // Undo the shift by one. With two names, retvals holds three items; values[0] gets
                // retvals[1] and values[1] gets retvals[2].
                for (int i = 0; i < values.Length; i++)
                   values[i] = retvals[i + 1];
            }
            return Result;
        }

        /// <summary>
        /// Only a change to entry 0 matters. Checking it disables every other control, and
        /// unchecking it enables them.
        /// </summary>
        private void ProcSpecialItemChanged(int index)
        {
            if (index == 0)
            {
                bool enabled = !((CheckBox)myControls[0]).Checked;
                for (int i = 1; i < myControls.Length; i++)
                {
                    myControls[i].Enabled = enabled;
                }
            }
        }

        #endregion
    }//DynamicPropertyDialog
}
