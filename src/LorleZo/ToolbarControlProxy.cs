/*
 * Proxy side of a control controller. It holds an Enabled value while detached, re-raises item
 * Enter and Click events to its own subscribers, and copies state to and from controls through
 * PropagateState and PickState.
 */
using System;
using System.Windows.Forms;

namespace LorleZo {
	public class ToolbarControlProxy : ToolbarItemProxyBase {
		public ToolbarControlProxy(string name) : base(name) {
		}

		public event EventHandler Enter;
		public event EventHandler Click;

		protected ToolbarControlController ControlController {
			get {
				return (ToolbarControlController) Controller;
			}
		}

		protected Control CurrentControl {
			get {
				return (Control) CurrentItem;
			}
		}

		internal void OnEnter(object sender, EventArgs args) {
			if (Enter != null) {
				Enter(sender, args);
			}
		}

		internal void OnClick(object sender, EventArgs args) {
			if (Click != null) {
				Click(sender, args);
			}
		}

		public bool Enabled {
			get {
				// With a current item, the live control's value is reported; otherwise the stored
				// value is, which defaults to true.
				if (!HasCurrentItem) {
					return myEnabled;
				} else {
					return CurrentControl.Enabled;
				}
			}

			set {
				// The stored value is always updated so it survives detaching; when attached,
				// every item is set, not just the current one.
				myEnabled = value;

				if (IsAttached) {
					ControlController.SetEnabled(value);
				}
			}
		}

		#region Protected Copy Methods

		protected internal virtual void PropagateState(Control control) {
			control.Enabled = myEnabled;
		}

		protected internal virtual void PickState(Control control) {
			myEnabled = control.Enabled;
		}

		#endregion

		#region Variables

		private bool myEnabled = true;

		#endregion
	}
}
