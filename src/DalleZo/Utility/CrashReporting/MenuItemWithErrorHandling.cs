/*
 * A WinForms menu item that behaves like a plain MenuItem but sends any exception from its click
 * handlers to the crash reporter. The constructors only forward their arguments to the base class;
 * the added behaviour is in OnClick.
 */
using System;
using System.Windows.Forms;

namespace DalleZo.Utility.CrashReporting
{
    public class MenuItemWithErrorHandling : MenuItem
    {
        public MenuItemWithErrorHandling()
        {
        }

        public MenuItemWithErrorHandling(string itemName) : base(itemName)
        {
        }

        public MenuItemWithErrorHandling(string itemName, EventHandler onClick)
            : base(itemName, onClick)
        {
        }

        public MenuItemWithErrorHandling(string itemName, MenuItem[] menuItems)
            : base(itemName, menuItems)
        {
        }

        public MenuItemWithErrorHandling(string itemName, EventHandler onClick, Shortcut shortcut)
            : base(itemName, onClick, shortcut)
        {
        }

        public MenuItemWithErrorHandling(MenuMerge menuMerge, int mergeOrder, Shortcut shortcut, string itemName, EventHandler onClick, EventHandler onPopup, EventHandler onSelect, MenuItem[] menuItems)
            : base(menuMerge, mergeOrder, shortcut, itemName, onClick, onPopup, onSelect, menuItems)
        {
        }

        override protected void OnClick(EventArgs e)
        {
            try
            {
                // Raising Click here runs every attached handler, so an exception from any of them
                // lands in the catch below instead of leaving OnClick.
                base.OnClick(e);
            }
            catch (Exception ex)
            {
                // The exception goes to the shared CrashReporter instance and is then swallowed,
                // so the caller sees a normal return.
                CrashReporter.Instance.ProblemReport(ex);
            }
        }

    }
}
