using System;

namespace DalleZo.Avalanche.Toolbars
{
    /// <summary>
    /// we need a class to serialize an array.
    /// </summary>
    [Serializable]
    public class ToolbarItemsInfo
    {
        /// <summary>
        /// toolbar name
        /// </summary>
        public readonly string ToolbarName;

        /// <summary>
        /// item names
        /// </summary>
        public readonly string[] ItemNames;

        public ToolbarItemsInfo(string toolbarName, string[] itemNames)
        {
            ToolbarName = toolbarName;
            ItemNames = itemNames;
        }

        /// <summary>
        /// Compares by content; this is an overload, not an override of object.Equals.
        /// </summary>
        public bool Equals(ToolbarItemsInfo itemsInfo)
        {
            return ToolbarName.Equals(itemsInfo.ToolbarName) &&
                ToolbarManager.AreEqual(ItemNames, itemsInfo.ItemNames);
        }
    }
}
