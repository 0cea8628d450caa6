/*
 * Manages named toolbar slots on a form. Each slot name resolves to a toolbar from whichever
 * registered source owns it, or to an empty placeholder, and the toolbar is stamped with the slot
 * name as its Text so the docking manager can find it again. It tracks which slots are defined and
 * which are visible, places new toolbars at a per-slot initial location, and can snapshot and
 * restore the layout as ToolbarSlotInfo records. Attach must be called before any slot operation,
 * since they all go through the docking manager it creates. Activating or deactivating a source
 * re-resolves that source's visible slots.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.Windows.Forms;

using DalleZo.Utility;

namespace LorleZo {
	/// <summary>
	/// Serializable snapshot of one slot: its name, docking location and display style, as produced
	/// by GetSlotInfos and consumed by SetSlotInfos.
	/// </summary>
	[Serializable]
	public class ToolbarSlotInfo {
		public string Name;
		internal ToolbarDockingManager.ToolbarLocationInfo Location;
		internal ToolbarItemDisplayStyle DisplayStyle;

		internal ToolbarSlotInfo(string name, ToolbarDockingManager.ToolbarLocationInfo location,
			ToolbarItemDisplayStyle displayStyle)
		{
			Name = name;
			Location = location;
			DisplayStyle = displayStyle;
		}
	}

	public class ToolbarSlotManager : IDisposable {
		public System.Windows.Forms.ContextMenu ContextMenu {
			get { return myDockingManager.ContextMenu; }
			set { myDockingManager.ContextMenu = value; }
		}
		#region Attach/Dettach

		public ToolbarSlotManager() {
			myDockingManager = null;
		}

		public ToolbarSlotManager(Form form) {
			myDockingManager = null;
			// Same as calling Attach right after the parameterless constructor.
			Attach(form);	
		}

		public void Dispose() {
			if (myDockingManager != null) {
				myDockingManager.Dispose();
			}
			myDockingManager = null;
		}

		public void Attach(System.Windows.Forms.Form form) {

			// The form serves as main source only if it implements IToolbarSource; otherwise the
			// main source is null.
			myMainSource = form as IToolbarSource;
			myDockingManager = new ToolbarDockingManager(form);

			myDockingManager.ToolbarReleased += new ToolbarDelegate(DockingManager_ToolbarReleased);
			myDockingManager.FloatingToolbarClosed += new ToolbarDelegate(DockingManager_FloatingToolbarClosed);
		}

		public void Detach() {
			// Clearing runs first, while the docking manager still exists.
			Clear();
			
			myDockingManager.FloatingToolbarClosed -= new ToolbarDelegate(DockingManager_FloatingToolbarClosed);
			myDockingManager.ToolbarReleased -= new ToolbarDelegate(DockingManager_ToolbarReleased);
			
			myDockingManager.Dispose();
			myDockingManager = null;
			myMainSource = null;
		}

		#endregion

		public IToolbarSource MainSource {
			get {
				return myMainSource;
			}
		}

		public void DefineSlot(string slotName) {	
			// Names are kept without duplicates; defining a slot twice has no effect.
			if (!myDefinedSlots.Contains(slotName)) {
				myDefinedSlots.Add(slotName);
			}
		}

		public void DefineSlotRange(string[] slotNames) {
			foreach (string slotName in slotNames) {
				DefineSlot(slotName);
			}
		}

		public void UndefineSlot(string slotName) {
			if (myDefinedSlots.Contains(slotName)) {
				myDefinedSlots.Remove(slotName);
			}
		}

		public void UndefineSlotRange(string[] slotNames) {
			foreach (string slotName in slotNames) {
				UndefineSlot(slotName);
			}
		}

		/// <summary>
		/// Removes every toolbar from the docking manager and empties the visible set; defined
		/// slots and registered sources remain.
		/// </summary>
		public void Clear() {
			myDockingManager.Clear();
			myVisibleSlots.Clear();
		}

		public void ShowSlot(string slotName) {
			// A slot that is already visible stays where it is; the ToolbarSlotInfo overload moves
			// one.
			if (myVisibleSlots.Contains(slotName)) {
				return;
			}

			Toolbar toolbar = GetToolbarFor(slotName);
			EToolbarLocation location = GetInitialToolbarLocationFor(slotName);
			myDockingManager.Add(toolbar, location);

			// The slot counts as visible only if the docking manager actually kept the toolbar.
			if (myDockingManager.Contains(toolbar)) {
				myVisibleSlots.Add(slotName);
			}
		}

		public void ShowSlotRange(string[] slotNames) {
			foreach (string slotName in slotNames) {
				ShowSlot(slotName);
			}
		}

		public void ShowSlot(ToolbarSlotInfo slotInfo) {
			// A visible slot is hidden first so it can be added again with the saved style and
			// location.
			if (myVisibleSlots.Contains(slotInfo.Name)) {
				HideSlot(slotInfo.Name);
			}

			Toolbar toolbar = GetToolbarFor(slotInfo.Name);
			toolbar.DisplayStyle = slotInfo.DisplayStyle;
			myDockingManager.Add(toolbar, slotInfo.Location);
			myVisibleSlots.Add(slotInfo.Name);
		}

		public void HideSlot(string slotName) {
			if (!myVisibleSlots.Contains(slotName)) {
				return;
			}

			// Toolbars are found by their Text, which GetToolbarFor set to the slot name; the slot
			// leaves the visible set even if no toolbar is found.
			Toolbar toolbar = myDockingManager.FindToolbarWithText(slotName);
			if (toolbar != null) {
				myDockingManager.Remove(toolbar);
			}
			
			myVisibleSlots.Remove(slotName);
		}

		public void HideSlotRange(string[] slotNames) {
			foreach (string slotName in slotNames) {
				HideSlot(slotName);
			}
		}

		public void UpdateSlot(string slotName) {
			// Only visible slots are refreshed; a hidden slot picks up its current toolbar the
			// next time it is shown.
			if (!myVisibleSlots.Contains(slotName)) {
				return;
			}

			Toolbar oldToolbar = myDockingManager.FindToolbarWithText(slotName);
			Toolbar newToolbar = GetToolbarFor(slotName);

			if (oldToolbar == null) {
				// No toolbar with this name is docked, so the new one is added without an explicit
				// location.
				myDockingManager.Add(newToolbar);
			} else {
				// When both are placeholders, the old one stays and the newly created one is
				// disposed. Otherwise a different toolbar replaces the old one in place, for
				// example a source's real toolbar taking the place of an empty placeholder.
				if (oldToolbar.IsEmpty && newToolbar.IsEmpty) {
					EmptyToolbarCreator.Release(newToolbar);
				} else {
					if (oldToolbar != newToolbar) {
						myDockingManager.Replace(oldToolbar, newToolbar);
					}
				}
			}
		}

		public void UpdateSlotRange(string[] slotNames) {
			foreach (string slotName in slotNames) {
				UpdateSlot(slotName);
			}
		}

		public void Activate(IToolbarSource tbSource) {
			// Registering first lets the update below resolve the source's slots to its toolbars;
			// the source takes over slots owned by earlier sources.
			mySlotNameToToolbarSourceMap.Add(tbSource);

			UpdateSlotRange(tbSource.GetToolbarSlotNames());
		}

		public void Deactivate(IToolbarSource tbSource) {
			// After removal, a slot owned by no source resolves to an empty placeholder, because
			// the main source is consulted only for slots that have an owner.
			mySlotNameToToolbarSourceMap.Remove(tbSource);

			UpdateSlotRange(tbSource.GetToolbarSlotNames());
		}

		public IToolbarSource GetToolbarSource(string slotName) {
			return mySlotNameToToolbarSourceMap[slotName];
		}

		public ToolbarSlotInfo[] GetSlotInfos() {
			Toolbar[] toolbars = myDockingManager.GetAllToolbars();
			ToolbarDockingManager.ToolbarLocationInfo[] locations = myDockingManager.GetAllLocationInfos();
			ToolbarSlotInfo[] slotInfos = new ToolbarSlotInfo[toolbars.Length];

			// Toolbars and locations are paired by index, so both arrays from the docking manager
			// must list the toolbars in the same order.
			for (int i = 0; i < slotInfos.Length; ++i) {
				slotInfos[i] = new ToolbarSlotInfo(
					toolbars[i].Text,
					locations[i],
					toolbars[i].DisplayStyle);
			}

			return slotInfos;
		}

		public ToolbarSlotInfo GetSlotInfo(string slotName) {
			Toolbar toolbar = myDockingManager.FindToolbarWithText(slotName);

			if (toolbar == null) {
				return null;
			}

			ToolbarDockingManager.ToolbarLocationInfo location = 
				myDockingManager.GetToolbarLocationInfo(toolbar);

			return new ToolbarSlotInfo(toolbar.Text, location,
				toolbar.DisplayStyle);
		}

		public void SetSlotInfos(ToolbarSlotInfo[] slotInfos) {
			// Replaces the whole layout: everything is cleared, then each saved slot is shown in
			// order with its saved location and style. For example, records for A at the top and B
			// on the left leave exactly A and B visible.
			Clear();
			foreach (ToolbarSlotInfo slotInfo in slotInfos) {
				ShowSlot(slotInfo);
			}
		}

		public string[] DefinedSlots {
			get {
				// Returns a copy; changing it does not affect the defined slots.
				string[] defSlots = new string[myDefinedSlots.Count];
				for (int i = 0; i < myDefinedSlots.Count; ++i) {
					defSlots[i] = myDefinedSlots[i];
				}

				return defSlots;
			}
		}

		public string[] VisibleSlots {
			get {
				string[] visSlots = new string[myVisibleSlots.Count];
				for (int i = 0; i < myVisibleSlots.Count; ++i) {
					visSlots[i] = myVisibleSlots[i];
				}

				return visSlots;
			}
		}

		public bool IsSlotDefined(string slotName) {
			return myDefinedSlots.Contains(slotName);
		}

		public bool IsSlotVisible(string slotName) {
			return myVisibleSlots.Contains(slotName);
		}

		public Toolbar ToolbarFromPoint(Point screenPt) {
			return myDockingManager.FindToolbarFromPoint(screenPt);
		}

		public void BeginModalDialog() {
			myDockingManager.BeginModalDialog();
		}

		public void EndModalDialog() {
			myDockingManager.EndModalDialog();
		}

		public string GetToolbarNameFor(string slotName) {
			// Resolves the slot the same way showing it would, which also defines the slot if it
			// was not defined yet.
			Toolbar toolbar = GetToolbarFor(slotName);

			if (toolbar == null) {
				return null;
			}

			return toolbar.Name;
		}

		private ToolbarDockingManager myDockingManager;
		private IToolbarSource myMainSource;

		private SlotNameToToolbarLocationMap myInitialSlotLocationMap =
			new SlotNameToToolbarLocationMap();

		private SlotNameToToolbarSourceMap mySlotNameToToolbarSourceMap =
			new SlotNameToToolbarSourceMap();

		private StringCollection myDefinedSlots = new StringCollection();
		private StringCollection myVisibleSlots = new StringCollection();


		private Toolbar GetToolbarFor(string slotName) {
			// Resolving a slot always leaves it defined.
			bool defined = myDefinedSlots.Contains(slotName);
			if (!defined) {
				DefineSlot(slotName);
			}

			// find the correct toolbar
			Toolbar toolbar = null;

			// The owning source is asked first; the main source is a fallback only when an owner
			// exists but returns no toolbar for this slot.
			IToolbarSource tbSource = mySlotNameToToolbarSourceMap[slotName];
			if (tbSource != null) {
				toolbar = tbSource.GetToolbar(slotName);
				if ((toolbar == null) && (myMainSource != null)) {
					toolbar = myMainSource.GetToolbar(slotName);
				}
			}

			// use empty toolbar if not found
			if (toolbar == null) {
				// Placeholders carry IsEmpty, which lets UpdateSlot and the release handler
				// recognise and dispose them.
				toolbar = EmptyToolbarCreator.Create();
			}

			// mark toolbar with slot name
			toolbar.Text = slotName;

			// The returned toolbar's Text now equals the slot name, which HideSlot, UpdateSlot,
			// GetSlotInfo and the close handler use as its key.
			return toolbar;
		}

		private EToolbarLocation GetInitialToolbarLocationFor(string slotName) {
			return myInitialSlotLocationMap.Get(slotName);
		}

		public void DefineInitialToolbarLocation(string slotName, EToolbarLocation location) {
			myInitialSlotLocationMap.Add(slotName, location);
		}

		public void DefineDefaultInitialToolbarLocation(EToolbarLocation location) {
			myInitialSlotLocationMap.SetDefault(location);
		}

		public void SetVisibleSlotsEnabled(bool enabled) {
			// Only the four docking rebars are toggled.
			myDockingManager.TopRebar.Enabled = enabled;
			myDockingManager.BottomRebar.Enabled = enabled;
			myDockingManager.LeftRebar.Enabled = enabled;
			myDockingManager.RightRebar.Enabled = enabled;
		}

		#region ToolbarDockingManager Event Handlers

		private void DockingManager_ToolbarReleased(Toolbar toolbar) {
			// When the docking manager releases a toolbar, only placeholders are disposed;
			// toolbars from sources are not disposed here.
			EmptyToolbarCreator.Release(toolbar);
		}

		private void DockingManager_FloatingToolbarClosed(Toolbar toolbar) {
			// The closed toolbar's Text is its slot name; removing it from the visible set lets a
			// later ShowSlot bring it back.
			string slotName = toolbar.Text;
			if (myVisibleSlots.Contains(slotName)) {
				myVisibleSlots.Remove(slotName);
			}
		}

		#endregion
	}
}
