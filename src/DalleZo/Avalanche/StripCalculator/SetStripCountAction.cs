/*
 * An undoable user action that changes a StripCalcForm's strip count. It keeps the count the form
 * had when the action was built, so undo can restore it.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.StripCalculator
{
    [Serializable]
    class SetStripCountAction : UserAction, UndoAction
    {
        [SerializeReferenceOnly]
        private StripCalcForm myForm;
        private int myNewStripCount;
        private int myOldStripCount;

        public SetStripCountAction(StripCalcForm f, int stripCount)        
        {
            myForm = f;
            myNewStripCount = stripCount;
            // The old count is read at construction, so the action must be built before the form's
            // count changes.
            myOldStripCount = f.StripCount;
        }

        public string GetActionName()
        {
            return "Change Strip Count";
        }

        public UndoAction PerformUserAction()
        {
            // When the count is unchanged, returning null yields no undo action. For example,
            // choosing 6 when the form already shows 6.
            if (myNewStripCount == myOldStripCount)
            {
                return null; // no change
            }
            myForm.StripCount = myNewStripCount;
            return this;
        }

        public UserAction PerformUndoAction()
        {
            // Returns itself as the action to redo, which sets the new count again.
            myForm.StripCount = myOldStripCount;
            return this;
        }

    }
}
