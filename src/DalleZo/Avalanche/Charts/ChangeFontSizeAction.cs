/*
 * Undoable change of a text item's font size: Perform writes the new size and returns a mirror
 * action with the two sizes swapped, so performing that mirror puts the earlier size back.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
    [Serializable]
    public class ChangeFontSizeAction : DoAndUndoUserAction
    {
        [SerializeReferenceOnly]
        private FontSizeable myFontSizeable;
        private float myNewSize;
        private float myCurrentSize;

        public ChangeFontSizeAction(FontSizeable textItem, float newSize, float currentSize)
        {
            myFontSizeable = textItem;
            myNewSize = newSize;
            myCurrentSize = currentSize;
        }


        override protected DoAndUndoUserAction Perform()
        {
            myFontSizeable.FontSize = myNewSize;
            
            // Constructor order is (new, current), so passing (current, new) makes the returned
            // action restore myCurrentSize.
            return new ChangeFontSizeAction(myFontSizeable, myCurrentSize, myNewSize);
        }


        public override string GetActionName()
        {
            return "Change Text Size";
        }

	}
}
