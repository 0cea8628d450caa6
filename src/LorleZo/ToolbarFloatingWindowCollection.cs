/*
 * Keeps floating toolbar windows in a list with no duplicates: Add skips a window already held,
 * Remove skips one that is absent, and the indexer reads windows back by position.
 */
using System;
using System.Collections;

namespace LorleZo
{
    internal class ToolbarFloatingWindowCollection : CollectionBase
    {
        public void Add(ToolbarFloatingWindow wnd)
        {
            if (!List.Contains(wnd))
                List.Add(wnd);
        }

        public void Remove(ToolbarFloatingWindow wnd)
        {
            if (List.Contains(wnd))
                List.Remove(wnd);
        }

        public bool Contains(ToolbarFloatingWindow wnd)
        {
            return List.Contains(wnd);
        }

        public ToolbarFloatingWindow this[int index]
        {
            get
            {
                // Entries come from Add, which takes only ToolbarFloatingWindow, so this cast
                // matches them.
                return (ToolbarFloatingWindow)List[index];
            }
        }
    }
}
