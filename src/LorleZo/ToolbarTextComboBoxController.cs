/*
 * Fans the events of several ToolbarTextComboBox controls into one ToolbarTextComboBoxProxy, and
 * spreads the proxy's changes back to all of them. AddItem accepts only text combo boxes and hooks
 * seven of their events; RemoveItem unhooks the same seven. Every handler records its sender as
 * the current item and then forwards the event to the proxy, if one is attached. The exception is
 * the right-button arrow handler, which only forwards. The internal Set and Items methods apply
 * one value to every box, while Focus and ForceKey act only on the current box.
 */
namespace LorleZo {
using System;
using System.Windows.Forms;
using System.Drawing;
using DalleZo.Utility;


/// <summary>
/// A <b>Toolbar</b> textual combo box display controller.
/// </summary>
public class ToolbarTextComboBoxController : ToolbarControlController {	
	public ToolbarTextComboBoxController(string name) : base(name) {
		}

	// IToolbarItemController Members
	public override void AddItem(IToolbarItem item) {
		// Items of any other type are ignored: they are neither passed to the base nor hooked.
		ToolbarTextComboBox textComboBox = item as ToolbarTextComboBox;
		if(textComboBox != null) {
			// Super
			base.AddItem(item);
			
		   	textComboBox.TextChanged += new EventHandler(OnTextChanged);
		   	textComboBox.KeyPress += new KeyPressEventHandler(OnKeyPress);
			textComboBox.EnterKeyPressed += new EventHandler(OnEnterKeyPressed);
		   	textComboBox.SelectedValueChanged += new EventHandler(OnSelectedValueChanged);
		   	textComboBox.SelectionChangeCommitted += new EventHandler(OnSelectionChangeCommitted);
		   	textComboBox.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
		   	textComboBox.RightButtonArrowClick += new EventHandler(OnRightButtonArrowClick);
			}
		}
	public override void RemoveItem(IToolbarItem item) {
		ToolbarTextComboBox textComboBox = item as ToolbarTextComboBox;
		if(textComboBox != null) {
		   	// Removing with new delegate instances works because delegates compare equal when
		   	// their target and method match.
		   	textComboBox.TextChanged -= new EventHandler(OnTextChanged);
		   	textComboBox.KeyPress -= new KeyPressEventHandler(OnKeyPress);
			textComboBox.EnterKeyPressed -= new EventHandler(OnEnterKeyPressed);
		   	textComboBox.SelectedValueChanged -= new EventHandler(OnSelectedValueChanged);
		   	textComboBox.SelectionChangeCommitted -= new EventHandler(OnSelectionChangeCommitted);
		   	textComboBox.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
		   	textComboBox.RightButtonArrowClick -= new EventHandler(OnRightButtonArrowClick);
			// Super
			base.RemoveItem(item);
			}
		}
	public override void AttachProxy(IToolbarItemProxy proxy) {
		// A proxy of any other type is not attached.
		ToolbarTextComboBoxProxy textComboBoxProxy = proxy as ToolbarTextComboBoxProxy;
		if(textComboBoxProxy != null) {
			// Super
			base.AttachProxy(textComboBoxProxy);
			}
		}
	// Protected
	protected ToolbarTextComboBoxProxy TextComboBoxProxy {get {return (ToolbarTextComboBoxProxy)Proxy;}}
	/// <summary>
	/// The cast assumes the current item is a text combo box. Focus and ForceKey check
	/// HasCurrentItem before using it.
	/// </summary>
	protected ToolbarTextComboBox CurrentTextComboBox {get {return (ToolbarTextComboBox)CurrentItem;}}

	internal void SetText(string text) {
		// The foreach cast relies on Items holding only ToolbarTextComboBox instances, which
		// AddItem guarantees for items added through it.
		foreach(ToolbarTextComboBox textComboBox in Items) {
			// Setting Text raises TextChanged on each box whose text changes. That routes back
			// through OnTextChanged, so each box becomes current in turn and the last one changed
			// ends as current.
			textComboBox.Text = text;
			}
		}
		
	internal void SetSelectedIndex(int selectedIndex) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.SelectedIndex = selectedIndex;
			}
		}
		
	internal void SetSelectedItem(object selectedItem) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.SelectedItem = selectedItem;
			}
		}
		
	internal void SetSelectionStart(int selectionStart) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.SelectionStart = selectionStart;
			}
		}
		
	internal void SetSelectionLength(int selectionLength) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.SelectionLength = selectionLength;
			}
		}
		
	internal void SetForeColor(Color color) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.ForeColor = color;
			}
		}

	internal void SetStringHistory(StringHistory stringHistory) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.StringHistory = stringHistory;
			}
		}

	internal void Items_Clear() {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.Items.Clear();
			}
		}

	internal void Items_Add(object item) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			// The same object instance is added to every box's list.
			textComboBox.Items.Add(item);
			}
		}
		
	internal void Items_AddRange(object[] items) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.Items.AddRange(items);
			}
		}		
		
	internal void Items_Insert(int index, object item) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.Items.Insert(index, item);
			}
		}		

	internal void FitOptimalSize() {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.FitOptimalSize();
			}
		}	

	internal void SetMRUItem(string text) {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.SetMRUItem(text);
			}
		}
	
	internal void SelectAll() {
		foreach(ToolbarTextComboBox textComboBox in Items) {
			textComboBox.SelectAll();
			}
		}
		
	internal void Focus() {
		// With no current item the call does nothing. The same holds for ForceKey below.
		if(HasCurrentItem) {
			CurrentTextComboBox.Focus();
			}
		}

	internal void ForceKey(char key) {
		if(HasCurrentItem) {
			CurrentTextComboBox.ForceKey(key);
			}
		}

	// Events
	private void OnTextChanged(object sender, EventArgs args) {
		// The sender is made current before forwarding, so proxy getters read from the box that
		// raised the event.
		UpdateCurrentComboBox(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			TextComboBoxProxy.OnTextChanged(sender, args);
			}
		}
	private void OnKeyPress(object sender, KeyPressEventArgs args) {
		UpdateCurrentComboBox(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			TextComboBoxProxy.OnKeyPress(sender, args);
			}
		}
	private void OnEnterKeyPressed(object sender, EventArgs args) {
		UpdateCurrentComboBox(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			TextComboBoxProxy.OnEnterKeyPressed(sender, args);
			}
		}
	private void OnSelectedValueChanged(object sender, EventArgs args) {
		UpdateCurrentComboBox(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			TextComboBoxProxy.OnSelectedValueChanged(sender, args);
			}
		}
	private void OnSelectionChangeCommitted(object sender, EventArgs args) {
		UpdateCurrentComboBox(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			TextComboBoxProxy.OnSelectionChangeCommitted(sender, args);
			}
		}		
	private void OnSelectedIndexChanged(object sender, EventArgs args) {
		UpdateCurrentComboBox(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			TextComboBoxProxy.OnSelectedIndexChanged(sender, args);
			}
		}
	private void UpdateCurrentComboBox(object sender) {
		ToolbarTextComboBox combo = sender as ToolbarTextComboBox;
		// A sender of any other type leaves the current item unchanged.
		if(combo != null) {
			UpdateCurrentItem(combo);
			}		
		}
		
	// Right mouse button
	private void OnRightButtonArrowClick(object sender, EventArgs e)
		{
		// Notify Proxy
		if(IsProxyAttached) {
			// Unlike the other handlers, this one does not update the current item before
			// forwarding. The proxy raises it as ArrowRMBClick.
			TextComboBoxProxy.OnArrowRMBClick(sender, e);
			}
		}
	}
}
