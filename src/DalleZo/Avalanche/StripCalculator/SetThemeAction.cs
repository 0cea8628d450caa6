/*
 * An undoable action that switches a StripCalcForm's theme by name, holding both the previous and
 * the next theme strings.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.StripCalculator
{
    [Serializable]
    [RecordAfterExecute]
    class SetThemeAction : UserAction, UndoAction
    {
        [SerializeReferenceOnly]
        private StripCalcForm myForm;
        private string myPrevTheme;
        private string myNextTheme;
        private bool myFirstUserAction;

        public SetThemeAction(StripCalcForm f, string prevTheme, string nextTheme)
        {
            myForm = f;
            myPrevTheme = prevTheme;
            myNextTheme = nextTheme;
            myFirstUserAction = true;
        }

        public string GetActionName()
        {
            return "Change Theme";
        }

        /// <summary>
        /// The first run only clears the flag and leaves the form alone, so the form must already
        /// show the next theme when the action is first performed. Every later run, as a redo,
        /// applies the next theme.
        /// </summary>
        public UndoAction PerformUserAction()
        {
            if(myFirstUserAction)
            {
                myFirstUserAction = false;
            }
            else
            {
                myForm.ThemeAsString = myNextTheme;
            }
            return this;
        }

        public UserAction PerformUndoAction()
        {
            // Undo sets the previous theme. Returning this lets a redo run PerformUserAction again
            // with the flag already cleared.
            myForm.ThemeAsString = myPrevTheme;
            return this;
        }
    }    
}
