/*
 * Supplies toolbars defined only by name, kept in a StringCollection. Each name serves as both the
 * slot name and the toolbar name, and each toolbar is reported with a false flag and no items. No
 * item groups, items or controllers are defined.
 */
using System;
using System.Collections.Specialized;
using LorleZo;


namespace DalleZo.Avalanche.Toolbars
{
	public class CustomToolbarDefiner : IToolbarDefiner
	{
		public string[] DefinedToolbarSlotNames()
		{
			string[] result = new string[myCustomToolbars.Count];
			myCustomToolbars.CopyTo(result, 0);
			return result;
		}

		public ToolbarInfo[] DefinedToolbars()
		{
			ToolbarInfo[] result = new ToolbarInfo[myCustomToolbars.Count];
			int i = 0;
			foreach (string name in myCustomToolbars)
				result[i++] = new ToolbarInfo(name, false, new string[0]);
			return result;
		}

		public string GetToolbarNameForSlot(string slotName)
		{
			return myCustomToolbars.Contains(slotName) ? slotName : null;
		}

		public ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[0];
		}

		public ControlledToolbarItem CreateToolbarItem(string itemName)
		{
			return ControlledToolbarItem.EMPTY;
		}

		public IToolbarItemController CreateToolbarItemController(string itemName)
		{
			return null;
		}

		/// <summary>
		/// The collection accepts duplicates, so adding a name twice lists that toolbar twice.
		/// RemoveToolbar removes only the first occurrence.
		/// </summary>
		public void AddToolbar(string toolbarName)
		{
			myCustomToolbars.Add(toolbarName);
		}

		public void AddToolbarRange(string[] toolbarNames)
		{
			myCustomToolbars.AddRange(toolbarNames);
		}

		public void RemoveToolbar(string toolbarName)
		{
			myCustomToolbars.Remove(toolbarName);
		}

		public void RemoveAllToolbars()
		{
			myCustomToolbars.Clear();
		}

		public bool ContainsToolbar(string toolbarName)
		{
			return myCustomToolbars.Contains(toolbarName);
		}

		private StringCollection myCustomToolbars = new StringCollection();

	}
}
