/*
 * Wraps a caller-supplied label and Windows Forms menu item as a startup menu option that has no
 * shortcut and no sub-options and is always selectable. It stores an event handler for other code
 * to set and read, and it disposes the menu item it was given.
 */
using DalleZo.Windows.Forms.Utility;

namespace Avalanche.Application.Charts
{
    class MyStartupOption : IStartupMenuOption
    {
        private string myText;
        private System.Windows.Forms.MenuItem myMenuItem;

        /// <summary>
        /// From here on this object takes ownership of the menu item, since Dispose releases it.
        /// </summary>
        public MyStartupOption(string text, System.Windows.Forms.MenuItem menuItem)
        {
            myText = text;
            myMenuItem = menuItem;
        }

        #region IStartupOption Members

        public string Text
        {
            get
            {
                return myText;
            }
        }

        public System.Windows.Forms.Shortcut Shortcut
        {
            get
            {
                return System.Windows.Forms.Shortcut.None;
            }
        }

        public bool IsSelectable
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region IStartupMenuOption Members

        public System.Windows.Forms.MenuItem MenuItem
        {
            get
            {
                return myMenuItem;
            }
        }

        public IStartupOption[] SubOptions
        {
            get
            {
                // Returns null rather than an empty array, so callers must check for null before
                // iterating.
                return null;
            }
        }

        private StartupOptionEventHandler myStartupOptionEventHandler;
        public StartupOptionEventHandler StartupOptionEventHandler
        {
            get
            {
                return myStartupOptionEventHandler;
            }
            set
            {
                myStartupOptionEventHandler = value;
            }
        }

        #endregion

        public void Dispose()
        {
            if ( this.myMenuItem != null )
            {
                this.myMenuItem.Dispose();
                // Clearing the field makes a second Dispose call do nothing, and MenuItem returns
                // null afterward.
                this.myMenuItem = null;
            }
        }
    }
}
