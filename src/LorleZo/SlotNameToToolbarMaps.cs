/*
 * Two slot-name lookups for the slot manager. One records which toolbar source currently owns each
 * slot; the other records the initial docking location for each slot, with a fallback default.
 */
using System;
using System.Collections;

namespace LorleZo {
	internal class SlotNameToToolbarSourceMap : DictionaryBase {
		public void Add(IToolbarSource source) {
			string[] slotNames = source.GetToolbarSlotNames();
			foreach (string slotName in slotNames) {
				// A slot already owned by another source is taken over, so the source added most
				// recently wins.
				if (Dictionary.Contains(slotName)) {
					Dictionary.Remove(slotName);
				}

				Dictionary.Add(slotName, source);
			}
		}

		public void Remove(IToolbarSource source) {
			string[] slotNames = source.GetToolbarSlotNames();
			foreach (string slotName in slotNames) {
				// Only entries that still point at this source are dropped, so a slot taken over
				// by a later source keeps its new owner.
				if ((IToolbarSource) Dictionary[slotName] == source) {
					Dictionary.Remove(slotName);
				}
			}
		}

		public IToolbarSource this[string slotName] {
			get {
				return Dictionary[slotName] as IToolbarSource;
			}
		}
	}

	internal class SlotNameToToolbarLocationMap : DictionaryBase {

		private EToolbarLocation myDefaultLocation;
	
		public void Add(string slotName, EToolbarLocation location) {
			Dictionary[slotName] = location;
		}

		public void SetDefault(EToolbarLocation location) {
			myDefaultLocation = location;
		}

		public EToolbarLocation Get(string slotName) {
			if (Dictionary.Contains(slotName)) {
				return (EToolbarLocation) Dictionary[slotName];
			}

			// Until SetDefault is called, this is the enum's zero value.
			return myDefaultLocation;
		}
	}
}
