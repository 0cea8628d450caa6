/*
 * Holds a toolbar's name, its context-sensitivity flag and its default item names, plus an
 * optional override list. ItemNames returns the override when one is set and the defaults
 * otherwise. AreItemsChanged reports whether an override exists, and ResetDefaultItems drops it.
 */
using System;
using LorleZo;

namespace DalleZo.Avalanche.Toolbars
{
    public class ToolbarInfo
    {
        public readonly String Name;
        public readonly bool IsContextSensitive;
        public readonly string[] DefaultItemNames;
        internal IToolbarDefiner Definer;
        /// <summary>
        /// Null means the toolbar shows its defaults; non-null only when an assigned list differs
        /// from DefaultItemNames.
        /// </summary>
        private string[] CurrentItemNames;

        public ToolbarInfo(String name, bool isContextSensitive, params string[] defaultItemNames)
        {
            Name = name;
            IsContextSensitive = isContextSensitive;
            DefaultItemNames = defaultItemNames;
        }

        public string[] ItemNames
        {
            get
            {
                return CurrentItemNames == null ? DefaultItemNames : CurrentItemNames;
            }
            set
            {
                // Assigning a list equal to the defaults clears the override, so AreItemsChanged
                // turns false again. For example, with defaults {"Cut","Copy"}, assigning a new
                // {"Cut","Copy"} array stores null.
                if (ToolbarManager.AreEqual(value, DefaultItemNames)) CurrentItemNames = null;
                else CurrentItemNames = value;
            }
        }

        public bool AreItemsChanged()
        {
            return CurrentItemNames != null;
        }

        public void ResetDefaultItems()
        {
            CurrentItemNames = null;
        }
    }
}
