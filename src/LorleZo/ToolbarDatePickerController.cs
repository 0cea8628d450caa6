/*
 * Controller for ToolbarDatePicker items. It accepts only those pickers and only a
 * ToolbarDatePickerProxy, pushes a Date to every picker, and relays each picker's ValueChanged to
 * the attached proxy.
 */
using System;
using System.Windows.Forms;

using DalleZo.Utility;

namespace LorleZo
{
	public class ToolbarDatePickerController : ToolbarControlController {
		public ToolbarDatePickerController(string name) : base(name) {
		}

		public override void AddItem(IToolbarItem item) {
			ToolbarDatePicker datePicker = item as ToolbarDatePicker;

			if (datePicker != null) {
				// Base registration runs first, so the picker is already disabled, or given the
				// proxy's state, before its value event is hooked.
				base.AddItem(item);
				datePicker.ValueChanged +=new EventHandler(OnValueChanged);
			}
		}

		public override void RemoveItem(IToolbarItem item) {
			ToolbarDatePicker datePicker = item as ToolbarDatePicker;

			if (datePicker != null) {
				base.RemoveItem(item);				
				datePicker.ValueChanged -= new EventHandler(OnValueChanged);
			}
		}

		public override void AttachProxy(IToolbarItemProxy proxy) {
			ToolbarDatePickerProxy datePickerProxy = proxy as ToolbarDatePickerProxy;
			if (datePickerProxy != null) {
				// Goes through ToolbarControlController.AttachProxy, which pushes the Enabled
				// state to the items.
				base.AttachProxy(datePickerProxy);
			}
		}

		internal void SetValue(Date value) {
			// Each picker assigned here may raise ValueChanged, which OnValueChanged below passes
			// on to the proxy.
			foreach (IToolbarItem item in Items) {
				(item as ToolbarDatePicker).Value = value;
			}
		}

		#region With Proxy

		private void OnValueChanged(object sender, EventArgs e) {
			if (IsProxyAttached) {
				(Proxy as ToolbarDatePickerProxy).OnValueChanged(sender, e);
			}
		}

		#endregion
	}
}
