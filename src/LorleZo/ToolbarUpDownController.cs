/*
 * Connects ToolbarNumericUpDown controls to one ToolbarUpDownProxy, following the same pattern as
 * the text combo box controller. AddItem accepts only numeric up-downs and hooks ValueChanged and
 * KeyPress; RemoveItem unhooks them. Each handler first makes the sending control the current item
 * and then forwards the event to the proxy, if one is attached. SetValue applies one value to
 * every control.
 */
namespace LorleZo {
using System;
using System.Windows.Forms;
using DalleZo.Utility;


/// <summary>
/// A <b>Toolbar</b> numeric up-down display controller.
/// </summary>
public class ToolbarUpDownController : ToolbarControlController {
	public ToolbarUpDownController(string name) : base(name) {
		}

	// IToolbarItemController Members
	public override void AddItem(IToolbarItem item) {
		ToolbarNumericUpDown upDown = item as ToolbarNumericUpDown;
		// Items of any other type are neither added to the base nor hooked.
		if(upDown != null) {
			// Super
			base.AddItem(item);
			
		   	upDown.ValueChanged += new EventHandler(OnValueChanged);
			upDown.KeyPress += new KeyPressEventHandler(OnKeyPress);
			}
		}
	public override void RemoveItem(IToolbarItem item) {
		ToolbarNumericUpDown upDown = item as ToolbarNumericUpDown;
		if(upDown != null) {
		   	upDown.ValueChanged -= new EventHandler(OnValueChanged);
			upDown.KeyPress -= new KeyPressEventHandler(OnKeyPress);
			// Super
			base.RemoveItem(item);
			}
		}
	public override void AttachProxy(IToolbarItemProxy proxy) {
		// A proxy of any other type is not attached.
		ToolbarUpDownProxy upDownProxy = proxy as ToolbarUpDownProxy;
		if(upDownProxy != null) {
			// Super
			base.AttachProxy(upDownProxy);
			}
		}
	// Protected
	protected ToolbarUpDownProxy UpDownProxy {get {return (ToolbarUpDownProxy)Proxy;}}

	internal void SetValue(decimal value) {
		foreach(ToolbarNumericUpDown upDown in Items) {
			// NumericUpDown throws if the value lies outside Minimum..Maximum. Each change raises
			// ValueChanged, so the controls become current one after another.
			upDown.Value = value;
			}
		}
		
	// Events
	private void OnValueChanged(object sender, EventArgs args) {
		UpdateCurrentUpDown(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			UpDownProxy.OnValueChanged(sender, args);
			}
		}
	private void OnKeyPress(object sender, KeyPressEventArgs args) {
		UpdateCurrentUpDown(sender);
		// Notify Proxy
		if(IsProxyAttached) {
			UpDownProxy.OnKeyPress(sender, args);
			}
		}
	private void UpdateCurrentUpDown(object sender) {
		ToolbarNumericUpDown upDown = sender as ToolbarNumericUpDown;
		// A sender of any other type leaves the current item unchanged.
		if(upDown != null) {
			UpdateCurrentItem(upDown);
			}		
		}
	}
}
