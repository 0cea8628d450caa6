/*
 * Base for proxies: a name plus a back-reference to the controller, which the controller's
 * AttachProxy and DetachProxy set and clear. The current item is read through the controller, so
 * it is null while detached and can be re-picked on each read.
 */
using System.Windows.Forms;

namespace LorleZo {
	public abstract class ToolbarItemProxyBase : IToolbarItemProxy {
		public ToolbarItemProxyBase(string name) {
			myName = name;
		}

		#region IToolbarItemProxy Members

		public string Name {
			get {
				return myName;
			}
		}

		public IToolbarItemController Controller {
			get {
				return myController;
			}

			set {
				myController = value;
			}
		}

		protected bool IsAttached {
			get {
				return (myController != null);
			}
		}

		protected IToolbarItem CurrentItem {
			get {
				if (myController == null) {
					return null;
				}

				return myController.CurrentItem;
			}
		}

		protected bool HasCurrentItem {
			get {
				return (myController != null) && (myController.CurrentItem != null);
			}
		}

		#endregion

		#region Variables

		private string myName;
		private IToolbarItemController myController;

		#endregion
	}
}
