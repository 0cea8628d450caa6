/*
 * Controller for toolbar items that are WinForms controls; it keeps their Enabled state in step
 * with an attached ToolbarControlProxy. Items are disabled while no proxy is attached, receive the
 * proxy's state when one attaches, and hand the current item's state back when it detaches. Enter
 * and Click on any item make that item the current one, and both events are forwarded to the
 * proxy.
 */
using System;
using System.Windows.Forms;

namespace LorleZo {
	public class ToolbarControlController : ToolbarItemControllerBase {
		
		public ToolbarControlController(string name) : base(name) {
		}

		public override void AddItem(IToolbarItem item) {
			// Items that are not Controls are ignored, here and in RemoveItem.
			Control control = item as Control;

			if (control != null) {
				base.AddItem(item);

				if (IsProxyAttached) {
					ControlProxy.PropagateState(control);
				} else {
					control.Enabled = false;
				}

				control.Enter += new EventHandler(OnEnter);
				control.Click += new EventHandler(OnClick);
			}
		}

		public override void RemoveItem(IToolbarItem item) {
			Control control = item as Control;

			if (control != null) {
				// Removing with a new delegate instance works because delegates compare equal by
				// target and method.
				control.Enter -= new EventHandler(OnEnter);
				control.Click -= new EventHandler(OnClick);

				base.RemoveItem(item);
			}
		}

		public override void AttachProxy(IToolbarItemProxy proxy) {
			ToolbarControlProxy controlProxy = proxy as ToolbarControlProxy;

			// A proxy of any other type is ignored, and nothing is attached.
			if (controlProxy != null) {
				foreach (IToolbarItem item in Items) {
					// State is pushed to every item before the link is made.
					controlProxy.PropagateState(item as Control);
				}

				base.AttachProxy(controlProxy);
			}
		}

		public sealed override void DetachProxy() {
			if (IsProxyAttached && HasCurrentItem) {
				// The current control's state is saved into the proxy before the base class
				// disables all items, so a later reattach restores the state the user last saw
				// rather than the disabled one.
				ControlProxy.PickState(CurrentControl);
			}
            base.DetachProxy();
		}

		protected ToolbarControlProxy ControlProxy {
			get {
				return (ToolbarControlProxy) Proxy;
			}
		}

		protected Control CurrentControl {
			get {
				return (Control) CurrentItem;
			}
		}

		internal void SetEnabled(bool enabled) {
			foreach (IToolbarItem item in Items) {
				((Control) item).Enabled = enabled;
			}
		}

		#region Event Handlers

		private void OnEnter(object sender, EventArgs args) {
			UpdateCurrentControl(sender);

			if (IsProxyAttached) {
				ControlProxy.OnEnter(sender, args);
			}
		}

		private void OnClick(object sender, EventArgs args) {
			UpdateCurrentControl(sender);

			if (IsProxyAttached) {
				ControlProxy.OnClick(sender, args);
			}
		}

		#endregion

		private void UpdateCurrentControl(object sender) {
			Control control = sender as Control;
			if (control != null) {
				UpdateCurrentItem(control as IToolbarItem);
			}
		}
	}
}
