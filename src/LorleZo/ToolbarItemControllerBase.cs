using System.Collections;
using System.Windows.Forms;

namespace LorleZo {
	/// <summary>
	/// Base for item controllers. It holds the list of toolbar items, tracks a current item, and
	/// links to at most one proxy, setting back-references on both the items and the proxy. The
	/// current item is re-evaluated lazily: reading CurrentItem swaps an item that is no longer
	/// placed for the first active item, or null.
	/// </summary>
	public abstract class ToolbarItemControllerBase : IToolbarItemController {
		public ToolbarItemControllerBase(string name) {
			myName = name;
		}

		#region IToolbarItemController Members

		public string Name {
			get {
				return myName;
			}
		}

		public int ItemCount {
			get {
				return myItems.Count;
			}
		}

		public IToolbarItem[] Items {
			get {
				// Returns a copy, so callers can iterate while items are added or removed.
				return (IToolbarItem[]) myItems.ToArray(typeof(IToolbarItem));
			}
		}

		public IToolbarItem CurrentItem {
			get {
				// Reading this property can change the stored current item.
				if ((myCurrentItem != null) && !IsActive(myCurrentItem)) {
					myCurrentItem = FindFirstActiveItem();
				}

				return myCurrentItem;
			}
		}

		protected internal bool HasCurrentItem {
			get {
				return (CurrentItem != null);
			}
		}

		protected void UpdateCurrentItem(IToolbarItem item) {
			myCurrentItem = item;
		}

		public virtual void AddItem(IToolbarItem item) {
			// The first item added becomes current; later ones do not replace it.
			if (myCurrentItem == null) {
				myCurrentItem = item;
			}

			myItems.Add(item);
			item.Controller = this;
		}

		public virtual void RemoveItem(IToolbarItem item) {
			item.Controller = null;
			myItems.Remove(item);

			if (item == myCurrentItem) {
				myCurrentItem = FindFirstActiveItem();
			}
		}

		public IToolbarItemProxy Proxy {
			get {
				return myProxy;
			}
		}

		public virtual void AttachProxy(IToolbarItemProxy proxy) {
			myProxy = proxy;
			proxy.Controller = this;
		}

		public virtual void DetachProxy() {
			if (myProxy != null) {
				foreach (IToolbarItem item in myItems) {
					// Items are disabled so they cannot be used while no proxy backs them.
					item.Control.Enabled = false;
				}

				myProxy.Controller = null;
				myProxy = null;
			}
		}

		public bool IsProxyAttached {
			get {
				return (myProxy != null);
			}
		}

		#endregion

		private IToolbarItem FindFirstActiveItem() {
			foreach (IToolbarItem item in myItems) {
				if (IsActive(item)) {
					return item;
				}
			}

			return null;
		}

		protected virtual bool IsActive(IToolbarItem item) {
			Control parent = item.Control.Parent;
			// Active means the item's parent is a Form, or that parent itself has a parent; an
			// item with no parent is inactive.
			return ((parent != null) &&
				((parent is Form) || (parent.Parent != null)));
		}

		#region Variables

		private string myName;
		private ArrayList myItems = new ArrayList();

		private IToolbarItem myCurrentItem;
		private IToolbarItemProxy myProxy;

		#endregion
	}
}
