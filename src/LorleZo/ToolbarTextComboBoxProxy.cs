/*
 * Keeps the state of a logical text combo box whether or not real controls are attached. Each
 * setter stores the value in a private field and, when attached, pushes it through the controller
 * to every box. Getters read the current box if there is one, otherwise the stored field.
 * PropagateState copies the stored state into a control that is being attached, and PickState
 * copies it back out of a control, so text and selection survive a detach. Events forwarded by the
 * controller are raised again to this proxy's subscribers with the original sender.
 */
namespace LorleZo {
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using DalleZo.Utility;


public class ToolbarTextComboBoxProxy : ToolbarControlProxy {
	public ToolbarTextComboBoxProxy(string name)
		:
		base(name) {
		}

	// Events
	public event EventHandler TextChanged;
	public event KeyPressEventHandler KeyPress;
	public event EventHandler EnterKeyPressed;	
	public event EventHandler SelectedValueChanged;
	public event EventHandler SelectionChangeCommitted;		
	public event EventHandler SelectedIndexChanged;
	public event EventHandler ArrowRMBClick;	// Right mouse button

		
	// Protected accessors
	protected ToolbarTextComboBoxController TextComboBoxController {get {return (ToolbarTextComboBoxController)Controller;}}
		
	// Public accessors
	public ToolbarTextComboBox CurrentTextComboBox {get {return (ToolbarTextComboBox)CurrentItem;}}

	// Internal event propagators
	internal void OnTextChanged(object sender, EventArgs args) {
		if(TextChanged != null) {
			TextChanged(sender, args);
			}
		}
	internal void OnKeyPress(object sender, KeyPressEventArgs args) {
		if(KeyPress != null) {
			KeyPress(sender, args);
			}
		}
	internal void OnEnterKeyPressed(object sender, EventArgs args) {
		if(EnterKeyPressed != null) {
			EnterKeyPressed(sender, args);
			}
		}	
	internal void OnSelectedValueChanged(object sender, EventArgs args) {
		if(SelectedValueChanged != null) {
			SelectedValueChanged(sender, args);
			}
		}
	internal void OnSelectionChangeCommitted(object sender, EventArgs args) {
		if(SelectionChangeCommitted != null) {
			SelectionChangeCommitted(sender, args);
			}
		}		
	internal void OnSelectedIndexChanged(object sender, EventArgs args) {
		if(SelectedIndexChanged != null) {
			SelectedIndexChanged(sender, args);
			}
		}
	internal void OnArrowRMBClick(object sender, EventArgs args) {
		if(ArrowRMBClick != null) {
			ArrowRMBClick(sender, args);
			}
		}
		
	// Public properties
	public string Text {
		get {
			// The getter prefers the live current box; the field is only a fallback when there is
			// none.
			return HasCurrentItem ? CurrentTextComboBox.Text : myText;
			}
		set {
			// The field is updated even when attached, so a later PropagateState restores this
			// value.
			myText = value;
			if(IsAttached) {
				TextComboBoxController.SetText(value);
				}
			}
		}
			
	public int SelectedIndex {
		get {
			return HasCurrentItem ? CurrentTextComboBox.SelectedIndex : mySelectedIndex;
			}
		set {
			mySelectedIndex = value;
			if(IsAttached) {
				TextComboBoxController.SetSelectedIndex(value);
				}
			}
		}
		
	public object SelectedItem {
		get {
			return HasCurrentItem ? CurrentTextComboBox.SelectedItem : mySelectedItem;
			}
		set {
			mySelectedItem = value;
			if(IsAttached) {
				TextComboBoxController.SetSelectedItem(value);
				}
			}
		} 

	public int SelectionStart {
		get {
			return HasCurrentItem ? CurrentTextComboBox.SelectionStart : mySelectionStart;
			}
		set {
			mySelectionStart = value;
			if(IsAttached) {
				TextComboBoxController.SetSelectionStart(value);
				}
			}
		}		
		
	public int SelectionLength {
		get {
			return HasCurrentItem ? CurrentTextComboBox.SelectionLength : mySelectionLength;
			}
		set {
			mySelectionLength = value;
			if(IsAttached) {
				TextComboBoxController.SetSelectionLength(value);
				}
			}
		}

	public Color ForeColor {
		get {
			return HasCurrentItem ? CurrentTextComboBox.ForeColor : myForeColor;
			}
		set {
			myForeColor = value;
			if(IsAttached) {
				TextComboBoxController.SetForeColor(value);
				}
			}
		}

	public IList Items {
		get {
			// When a current box exists, its own collection is returned, and changes made through
			// it reach neither the cache nor the other boxes. The Items_ methods keep both in
			// step.
			if(HasCurrentItem) {
				return CurrentTextComboBox.Items;
				}
			InitItems();
			return myItems;
			}
		}

	public StringHistory StringHistory {
		set {
			// This value is not cached, so when nothing is attached it is dropped, and
			// PropagateState never reapplies it.
			if(IsAttached) {
				TextComboBoxController.SetStringHistory(value);
				}
			}
		}

	// Public functions
	public void Items_Clear() {
		if(IsAttached) {
			TextComboBoxController.Items_Clear();
			}
		// InitItems creates the cache on first use, so the clear also marks it as existing.
		// PropagateState then copies the empty list, replacing a control's items.
		InitItems();
		myItems.Clear();
		}

	public void Items_Add(object item) {
		if(IsAttached) {
			TextComboBoxController.Items_Add(item);
			}
		InitItems();
		myItems.Add(item);
		}

	public void Items_AddRange(object[] items) {
		if(IsAttached) {
			TextComboBoxController.Items_AddRange(items);
			}
		InitItems();
		myItems.AddRange(items);
		}

	public void Items_Insert(int index, object item) {
		if(IsAttached) {
			TextComboBoxController.Items_Insert(index, item);
			}
		InitItems();
		myItems.Insert(index, item);
		}
		
	public void FitOptimalSize() {
		if(IsAttached) {
			TextComboBoxController.FitOptimalSize();
			}
		} 

	public void SetMRUItem(string text) {
		if(IsAttached) {
			TextComboBoxController.SetMRUItem(text);
			}
		}
	
	public void SelectAll() {
		if(IsAttached) {
			TextComboBoxController.SelectAll();
			}
		}
		
	public void Focus() {
		if(IsAttached) {
			TextComboBoxController.Focus();
			}
		}

	public void ForceKey(char key) {
		if(IsAttached) {
			TextComboBoxController.ForceKey(key);
			}
		}
		
	/// <summary>
	/// Without a current box, the cache is searched in order. For example, with ["a","b"] and s "b"
	/// the result is 1. With no cache or no match the result is -1.
	/// </summary>
	public int FindStringExact(string s) {
		if(HasCurrentItem) {
			return CurrentTextComboBox.FindStringExact(s);
			}
		// Not attached
		if(myItems != null) {
			for(int i = 0, l = myItems.Count; i < l; i++) {
				// s.Equals(object) matches only string items with the same characters.
				if(s.Equals(myItems[i])) {
					return i;
					}
				}
			}
		return -1;
		}
		
	// Helpers
	private void InitItems() {
		if(myItems == null) {
			myItems = new ArrayList();
			}
		}

	// IToolbarItemProxy Members
	private string myText = "";
	/// <summary>
	/// -1 means no selection. PropagateState applies an index only when it is 0 or more.
	/// </summary>
	private int mySelectedIndex = -1;
	private object mySelectedItem;
	private int mySelectionStart;
	private int mySelectionLength;
	private ArrayList myItems;
	private Color myForeColor = Color.Empty;
	/// <summary>
	/// Only the first PropagateState lets the cached index or item decide the text. Later ones
	/// restore the text directly.
	/// </summary>
	private bool myFirstAttach = true;
	
	protected internal override void PropagateState(Control control) {
		// Super
		base.PropagateState(control);
		// The cast throws for any control that is not a ToolbarTextComboBox.
		ToolbarTextComboBox combo = (ToolbarTextComboBox)control;
		// Store items
		if(myItems != null) {
			combo.Items.Clear();
			combo.Items.AddRange(myItems.ToArray());
			combo.FitOptimalSize();
			}
		// Set text
		if(myFirstAttach) {
			bool haveTextFollowedSelectedIndex = false;
			if(mySelectedIndex >= 0) {
				// Any exception from the index, such as one out of range for the list, is
				// swallowed, and the flag is still set.
				try {
					combo.SelectedIndex = mySelectedIndex;
					}
				catch {
					}
				haveTextFollowedSelectedIndex = true;
				}
			if(mySelectedItem != null) {
				combo.SelectedItem = mySelectedItem;
				haveTextFollowedSelectedIndex = true;
				}
			// If text defaulted or remembered from last time
			if(myText != "" || !haveTextFollowedSelectedIndex) {
				combo.Text = myText;
				}
			// Attach completed
			myFirstAttach = false;
			}
		else {
			combo.Text = myText;
			}
		// Update position only if the text is enabled and non-null
		if(Enabled && (myText.Length > 0) && (combo.DropDownStyle != ComboBoxStyle.DropDownList)) {
			combo.SelectionStart = mySelectionStart;
			combo.SelectionLength = mySelectionLength;
			}
		// Update appearance
		combo.ForeColor = myForeColor;
		}
	/// <summary>
	/// Only text, selection range and color are read back. Items, selected index and selected item
	/// keep their cached values.
	/// </summary>
	protected internal override void PickState(Control control) {
		// Super
		base.PickState(control);
		ToolbarTextComboBox combo = (ToolbarTextComboBox)control;
		// Pick relevant props
		myText = combo.Text;
		mySelectionStart = combo.SelectionStart;
		mySelectionLength = combo.SelectionLength;
		myForeColor = combo.ForeColor;
		}
	}
}
