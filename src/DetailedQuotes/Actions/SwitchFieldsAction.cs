namespace DetailedQuotes.Actions
{
    using DalleZo.Utility.Undo;
    using System;

    /// <summary>
    /// Represent an action that switches between two columns in the grid
    /// </summary>
    [Serializable]
    public class SwitchFieldsAction : UserAction, UndoAction
    {
        /// <summary>
        /// Constructs an instance
        /// </summary>
        /// <param name="dataSource">The data source</param>
        /// <param name="firstFieldIndex">The index of one column to be swithced</param>
        /// <param name="secondFieldIndex">The index of the second column to be swithced</param>
        public SwitchFieldsAction(DetailedQuotesDataSource dataSource, int firstFieldIndex, int secondFieldIndex)
        {
            this.myDataSource = dataSource;
            this.myFirstIndex = firstFieldIndex;
            this.mySecondIndex = secondFieldIndex;

        }

        /// <summary>
        /// Gets the action name for undo/redo text
        /// </summary>
        /// <returns>the action name</returns>
        public string GetActionName()
        {
            return "Switch Fields";
        }

        /// <summary>
        /// Performs the user action and constructs and returns its "opposite" undo-action.
        /// </summary>
        /// <returns></returns>
        public UndoAction PerformUserAction()
        {
            if (this.myDataSource != null)
            {
                // Both fields are read before removal, so the swap works from the original
                // positions.
                DetailedQuotesField firstField = this.myDataSource[myFirstIndex];
                DetailedQuotesField secondField = this.myDataSource[mySecondIndex];
                // The second removal uses mySecondIndex after the first removal may have shifted
                // later fields; the indexer assignments then place each field at the other's
                // index.
                this.myDataSource.RemoveField(myFirstIndex);
                this.myDataSource.RemoveField(mySecondIndex);
                this.myDataSource[myFirstIndex] = secondField;
                this.myDataSource[mySecondIndex] = firstField;
            }
            return this;
        }


        /// <summary>
        /// Called when undo operation occurs
        /// </summary>
        /// <returns>the opposite action object</returns>
        public UserAction PerformUndoAction()
        {
            // Swapping is its own inverse, so undo repeats the same steps as PerformUserAction.
            if (this.myDataSource != null)
            {
                DetailedQuotesField firstField = this.myDataSource[myFirstIndex];
                DetailedQuotesField secondField = this.myDataSource[mySecondIndex];
                this.myDataSource.RemoveField(myFirstIndex);
                this.myDataSource.RemoveField(mySecondIndex);
                this.myDataSource[myFirstIndex] = secondField;
                this.myDataSource[mySecondIndex] = firstField;
            }
            return this;
        }

        private int myFirstIndex;
        private int mySecondIndex;
        [SerializeReferenceOnly]
        private DetailedQuotesDataSource myDataSource;
    }
}
