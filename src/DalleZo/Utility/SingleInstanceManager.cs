/*
 * Keeps at most one current ISingleInstance per name, storing a holder for each name in a
 * Hashtable keyed by SingleInstanceName. Setting a different instance for a name calls
 * SingleInstanceDiscardedCallback on the previous one, then SingleInstanceActivatedCallback on the
 * new one. Discard notifies the instance and drops the holder, while Remove clears it without any
 * callback. Holders are created on Set and removed when they become empty. The static Instance
 * field provides one shared manager.
 */
using System.Collections;

namespace DalleZo.Utility {
	public class SingleInstanceManager {

		public ISingleInstance this[string name] {
			get {
				Param.NotNull(name);
				return Get(name);
			}
			set {
				Param.NotNull(name);
				// The key must equal the instance's own SingleInstanceName, since Set files the
				// instance under that name.
				Param.Check(name == value.SingleInstanceName);
				Set(value);
			}
		}

		public void Set(ISingleInstance instance) {
			
			Param.NotNull(instance);

			string name = instance.SingleInstanceName;
			GetOrCreateHolder(name).CurrentInstance = instance;
		}

		public ISingleInstance Get(string name) {
			Param.NotNull(name);

			SingleInstanceHolder holder = GetHolder(name);
			if (holder == null) {
				return null;
			}
			return holder.CurrentInstance;
		}

		public void Remove(ISingleInstance instance) {

			Param.NotNull(instance);

			string name = instance.SingleInstanceName;
			SingleInstanceHolder holder = GetHolder(name);
			if (holder != null) {
				// Clears the holder only if this exact instance is current; another instance with
				// the same name stays in place.
				holder.Remove(instance);
				
				// remove holder if empty
				if (! holder.HasInstance) {
					// The holder is already empty here, so the Discard inside RemoveHolder
					// triggers no callback.
					RemoveHolder(name);
				}
			}

		}
		
		public void Discard(string name) {

			Param.NotNull(name);

			SingleInstanceHolder holder = GetHolder(name);
			if (holder != null) {
				holder.Discard();
				// holder.Discard has already cleared the instance, so the second Discard inside
				// RemoveHolder does nothing.
				RemoveHolder(name);
			}
		}

		public bool HasInstance(string name) {
			Param.NotNull(name);

			return this.mySingleInstanceHolders.Contains(name);
		}

		private SingleInstanceHolder GetHolder(string name) {
			return this.mySingleInstanceHolders[name] as SingleInstanceHolder;
		}

		private SingleInstanceHolder GetOrCreateHolder(string name) {
			SingleInstanceHolder holder = GetHolder(name);
			if (holder == null) {
				holder = new SingleInstanceHolder();
				this.mySingleInstanceHolders[name] = holder;
			}
			return holder;
		}

		private void RemoveHolder(string name) {
			SingleInstanceHolder holder = GetHolder(name);
			if (holder != null) {
				holder.Discard();	
				this.mySingleInstanceHolders.Remove(name);
			}
		}

		private class SingleInstanceHolder {
			// deligate implementation

			public void Set(ISingleInstance instance) {
				// Re-setting the current instance is ignored, so it gets no second activation
				// callback.
				if (instance == null || (object)instance == (object)this.myCurrentInstance) {
					return;
				}

				if (this.myCurrentInstance != null) {
					ISingleInstance prevInstance = this.myCurrentInstance;
					// The new instance is stored before the old one is told it was discarded. So a
					// callback that calls Get for this name already sees the replacement.
					this.myCurrentInstance = instance;
					prevInstance.SingleInstanceDiscardedCallback();
				}
				else {
					this.myCurrentInstance = instance;
				}	
				this.myCurrentInstance.SingleInstanceActivatedCallback();
			}

			public void Remove(ISingleInstance instance) {
				if ((object)instance == (object)this.myCurrentInstance) {
					this.myCurrentInstance = null;
				}
			}

			public void Discard() {
				if (this.myCurrentInstance != null) {
					ISingleInstance prevInstance = this.myCurrentInstance;
					// Cleared before the callback, so the callback sees no current instance for
					// this name.
					this.myCurrentInstance = null;
					prevInstance.SingleInstanceDiscardedCallback();
				}
			}

			public bool HasInstance {
				get {
					return this.myCurrentInstance != null;
				}
			}

			public ISingleInstance CurrentInstance {
				get {
					return this.myCurrentInstance;
				}
				set {
					if (value != null) {
						Set(value);
					}
					else {
						Discard();
					}
				}
			}

			private ISingleInstance myCurrentInstance;
		}

		private Hashtable mySingleInstanceHolders = new Hashtable();
		public static readonly SingleInstanceManager Instance = new SingleInstanceManager();
	}
}
