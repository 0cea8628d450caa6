namespace DetailedQuotes.Actions
{
    using DalleZo.Utility.Undo;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represnts an action of selection change
    /// </summary>
    [Serializable]
    public class ChangeSelectionAction : UserAction, UndoAction
    {
        /// <summary>
        /// Constructs an instance
        /// </summary>
        /// <param name="form">The form containing the grid</param>
        /// <param name="oldSelectedIndex">The indices of the items that were selected before the change</param>
        /// <param name="newSelectedIndex">The indices of the items that will be selected after the change</param>
        public ChangeSelectionAction(DetailedQuotesForm form, List<int> oldSelectedIndex, List<int> newSelectedIndex)
        {
            this.myForm = form;
            // Copied so later changes to the caller's lists do not alter what undo and redo
            // restore.
            this.myOldIndices = oldSelectedIndex.ToList();
            this.myNewIndices = newSelectedIndex.ToList();
        }

        /// <summary>
        /// Gets the action name for undo/redo text
        /// </summary>
        /// <returns>the action name</returns>
        public string GetActionName()
        {
            return "Change Selection";
        }

        /// <summary>
        /// Performs the user action and constructs and returns its "opposite" undo-action.
        /// </summary>
        /// <returns>The opposite (to this) action</returns>
        public UndoAction PerformUserAction()
        {
            // Returning this lets one instance flip between redo and undo by applying the new or
            // old indices.
            this.myForm.SetSelectedIndices(this.myNewIndices);
            return this;
        }

        /// <summary>
        /// Performs the "opposite" undo-action after undo.
        /// </summary>
        /// <returns>The opposite (to this) action</returns>
        public UserAction PerformUndoAction()
        {
            this.myForm.SetSelectedIndices(this.myOldIndices);
            return this;
        }

        private List<int> myOldIndices;
        private List<int> myNewIndices;

        [SerializeReferenceOnly]
        private DetailedQuotesForm myForm;

    }
}
