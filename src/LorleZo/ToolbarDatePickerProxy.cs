/*
 * Proxy for date picker controllers that adds a Date value alongside Enabled. The value is read
 * from the current picker when there is one and kept locally otherwise. It is pushed to all
 * pickers on set and captured again when the controller detaches.
 */
using System;

using DalleZo.Utility;

namespace LorleZo {
	public partial class ToolbarDatePickerProxy : ToolbarControlProxy {
		public ToolbarDatePickerProxy(string name) : base(name) {
		}

		#region Datetime Properties

		public Date Value {
			get {
				if (HasCurrentItem) {
					return (CurrentControl as ToolbarDatePicker).Value;
				} else {
					return myValue;
				}
			}

			set {
				myValue = value;

				if (IsAttached) {
					(ControlController as ToolbarDatePickerController).SetValue(value);
				}
			}
		}

		#endregion

		#region Events

		public event EventHandler ValueChanged;

		internal void OnValueChanged(object sender, EventArgs e) {
			if (ValueChanged != null) {
				// Unlike Enter and Click, this event is raised with the proxy as sender, not the
				// picker.
				ValueChanged(this, e);
			}
		}

		#endregion

		protected internal override void PickState(System.Windows.Forms.Control control) {
			base.PickState(control);

			ToolbarDatePicker datePicker = control as ToolbarDatePicker;

			if (datePicker != null) {
				myValue = datePicker.Value;
			}
		}

		#region Variables

		private Date myValue;

		#endregion
	}
}
