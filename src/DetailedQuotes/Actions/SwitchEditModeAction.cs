namespace DetailedQuotes.Actions 
{
    using DalleZo.Utility.Undo;
    using System;

    /// <summary>
    /// Represents an action of changing the switch mode action in the grid
    /// </summary>
    [Serializable]
    public class SwitchEditModeAction : UserAction, UndoAction
    {
        /// <summary>
        /// Constructs an instance
        /// </summary>
        /// <param name="form">the form containing the grid</param>
        /// <param name="newValue">switch mode value after switching</param>
        public SwitchEditModeAction(DetailedQuotesForm form, bool newValue)
        {
            this.myDetailedQuotesForm = form;
            this.newValue = newValue;
            // The form's current mode is captured at construction so undo returns to it.
            this.oldValue = form.EditMode;
        }

        /// <summary>
        /// Gets the action name for undo/redo text
        /// </summary>
        /// <returns>the action name</returns>
        public string GetActionName()
        {
            return "Switch Grid Lock";
        }

        /// <summary>
        /// Performs the user action and constructs and returns its "opposite" undo-action.
        /// </summary>
        /// <returns></returns>
        public UndoAction PerformUserAction()
        {
            this.myDetailedQuotesForm.EditMode = newValue;
            // The same instance serves as undo and redo, because newValue and oldValue stay fixed.
            return this;
        }

        /// <summary>
        /// Called when undo operation occurs
        /// </summary>
        /// <returns>the opposite (redo) action </returns>
        public UserAction PerformUndoAction()
        {
            this.myDetailedQuotesForm.EditMode = oldValue;
            return this;
        }

        private bool newValue;
        private bool oldValue;

        /// <summary>
        /// Serialized as a reference to the form, not a copy of it.
        /// </summary>
        [SerializeReferenceOnly]
        private DetailedQuotesForm myDetailedQuotesForm;

    }
}
