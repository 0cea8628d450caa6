/*
 * Records a toolbar customization as an undoable action holding the toolbar data from before and
 * after it. Do and Redo install the new data and Undo the old, each then calling UpdateToolbars
 * with the pair in that direction to bring the live toolbars in line. UpdateToolbars works out
 * which custom toolbars disappear, appear or have different items, then hides, deactivates,
 * removes, defines, reactivates and shows slots and sources in a fixed order.
 */
using System;
using System.Collections;
using LorleZo;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Toolbars
{
	[Serializable]
	public class ToolbarCustomizedAction : DoUndoRedoAction
	{
		[SerializeReferenceOnly]
		private ToolbarManager myToolbarManager;
		private ToolbarsData myOldToolbarsData;
		private ToolbarsData myNewToolbarsData;

		public ToolbarCustomizedAction(ToolbarManager toolbarManager, ToolbarsData oldToolbarsData, ToolbarsData newToolbarsData)
		{
			myToolbarManager = toolbarManager;
			myOldToolbarsData = oldToolbarsData;
			myNewToolbarsData = newToolbarsData;
		}

		public override string GetActionName()
		{
			return "Customize toolbars";
		}

		protected override bool Do()
		{
			myToolbarManager.ToolbarsData = myNewToolbarsData;

			UpdateToolbars(myOldToolbarsData, myNewToolbarsData);			
			return true;
		}

		protected override void Undo()
		{
			myToolbarManager.ToolbarsData = myOldToolbarsData;

			UpdateToolbars(myNewToolbarsData, myOldToolbarsData);			
		}

		protected override void Redo()
		{
			Do();
		}

		private void UpdateToolbars(ToolbarsData oldToolbarsData, ToolbarsData newToolbarsData)
		{
			string[] toolbarNamesToDelete = RemoveStringRange(oldToolbarsData.CustomToolbarNames, newToolbarsData.CustomToolbarNames);
			string[] toolbarNamesToCreate = RemoveStringRange(newToolbarsData.CustomToolbarNames, oldToolbarsData.CustomToolbarNames);

			string[] toolbarNamesWithChangedItems = GetChangedToolbars(oldToolbarsData.ToolbarItemsInfos, newToolbarsData.ToolbarItemsInfos);

			// Slots showing a deleted or changed toolbar are collected and their sources are
			// deactivated around the removal and recreation; the main source is included whenever
			// any toolbar is created.
			string[] slotNamesToTemporarilyDeactivate = GetVisibleSlotsFor(AddStringRange(toolbarNamesToDelete, toolbarNamesWithChangedItems));
			IToolbarSource[] sourcesToTemporarilyDeactivate = GetActiveSources(slotNamesToTemporarilyDeactivate, toolbarNamesToCreate.Length > 0);

			myToolbarManager.HideSlotRange(toolbarNamesToDelete);
			myToolbarManager.DeactivateRange(sourcesToTemporarilyDeactivate);

			myToolbarManager.UndefineSlotRange(toolbarNamesToDelete);

			myToolbarManager.RemoveToolbarRange(toolbarNamesWithChangedItems);
			myToolbarManager.RemoveToolbarRange(toolbarNamesToDelete);

			myToolbarManager.DefineSlotRange(toolbarNamesToCreate);

			myToolbarManager.ActivateRange(sourcesToTemporarilyDeactivate);

			myToolbarManager.ShowSlotRange(toolbarNamesToCreate);
		}

		/// <summary>
		/// Returns toolbar names present on only one side or whose item lists differ. Example: old
		/// {A:[x], B:[y]} and new {A:[x], C:[z]}: A matches and is dropped, B stays, C is added,
		/// giving B and C in Hashtable order. Duplicate names in the old list keep only the last
		/// entry.
		/// </summary>
		private string[] GetChangedToolbars(ToolbarItemsInfo[] oldItems, ToolbarItemsInfo[] newItems)
		{
			ArrayList resItems = new ArrayList();
			Hashtable oldItemsTable = new Hashtable();
			foreach (ToolbarItemsInfo item in oldItems)
			{
				oldItemsTable[item.ToolbarName] = item;
			}
			foreach (ToolbarItemsInfo item in newItems)
			{
				string toolbarName = item.ToolbarName;
				if (oldItemsTable.Contains(toolbarName))
				{
					ToolbarItemsInfo oldItem = (ToolbarItemsInfo)oldItemsTable[toolbarName];
					if (ToolbarManager.AreEqual(oldItem.ItemNames, item.ItemNames))
						oldItemsTable.Remove(toolbarName);
				}
				else
				{
					oldItemsTable[toolbarName] = item;
				}
			}
			foreach (string name in oldItemsTable.Keys)
			{
				if (!resItems.Contains(name))
					resItems.Add(name);
			}

			return (string[])resItems.ToArray(typeof(string));
		}

		private string[] GetVisibleSlotsFor(string[] toolbarNames)
		{
			ArrayList result = new ArrayList();
			foreach (string slotName in myToolbarManager.VisibleSlots)
			{
				string toolbarName = myToolbarManager.GetActiveToolbarName(slotName);
				if (Array.IndexOf(toolbarNames, toolbarName) >= 0)
				{
					result.Add(slotName);
				}
			}
			return (string[])result.ToArray(typeof(string));
		}

		/// <summary>
		/// Collects each distinct non-null source behind the given slots, adding the manager's main
		/// source when requested and not already present.
		/// </summary>
		private IToolbarSource[] GetActiveSources(string[] slotNames, bool includeMainSource)
		{
			ArrayList result = new ArrayList();
			foreach (string slotName in slotNames)
			{
				IToolbarSource source = myToolbarManager.GetToolbarSource(slotName);
				if ((source != null) && !result.Contains(source))
					result.Add(source);
			}
			if (includeMainSource && !result.Contains(myToolbarManager.MainSource))
				result.Add(myToolbarManager.MainSource);
			return (IToolbarSource[])result.ToArray(typeof(IToolbarSource));
		}

		/// <summary>
		/// Set difference that keeps source order and duplicates: [A, B, C] minus [B] gives [A, C].
		/// </summary>
		private static string[] RemoveStringRange(string[] source, string[] range)
		{
			ArrayList res = new ArrayList();
			foreach (string item in source)
				if (Array.IndexOf(range, item) < 0)
					res.Add(item);
			return (string[])res.ToArray(typeof(string));
		}

		/// <summary>
		/// Appends range items not already present: [A, B] plus [B, C] gives [A, B, C].
		/// </summary>
		private static string[] AddStringRange(string[] source, string[] range)
		{
			ArrayList res = new ArrayList(source);
			foreach (string item in range)
				if (!res.Contains(item))
					res.Add(item);
			return (string[])res.ToArray(typeof(string));
		}
	}
}
