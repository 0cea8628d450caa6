using System;
using System.Diagnostics.CodeAnalysis;
using DalleZo.Utility;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.QuotesPlugIn
{

    /// <summary>
    /// Generic Undo/Redo action class that represents a change to any target
    /// and stores the target's change deltas to support undo/redo
    /// At execution time, the target is asked to save a snapshot of itself and
    /// to return the delta-encoded difference between the snapshot and the target's current state.
    /// At undo/redo time, the target is asked to apply the specified delta, and to
    /// save a snapshot of the pre-application state.
    /// </summary>
    [Serializable]
    [RecordAfterExecute]
    internal class GenericUndoAction : UserAction, UndoAction
    {
        [SerializeReferenceOnly]
        private IUndoTarget myTarget;
        private String myActionName;
        private MyStringHolder myUndoDelta;
        private MyStringHolder myRedoDelta;
        private bool myFirstExecution;

        public GenericUndoAction(IUndoTarget target, String actionName)
        {
            myTarget = target;
            myActionName = actionName;

            myUndoDelta = null;
            myRedoDelta = null;
            myFirstExecution = true;
        }


        #region UndoAction Members

        public string GetActionName()
        {
            return myActionName;
        }

        public UndoAction PerformUserAction()
        {
            // The first call records the change and later calls replay it as a redo.
            if (myFirstExecution)
            {
                myFirstExecution = false;
                Do();

                //If there was an actual change, ie target was modified, return a new action
                //Otherwise (nothing to undo), return null.
                if (myUndoDelta.IsNull)
                {
                    return null;
                }
                return this;
            }
            else
            {
                Redo();
                return this;
            }
        }

        public UserAction PerformUndoAction()
        {
            Undo();
            return this;
        }

        #endregion

        private void Do()
        {
            // The snapshot taken here is the base for the next delta, so do not reorder this with
            // other target calls.
            String delta = myTarget.GetDeltaAndSaveSnapshot();
            myUndoDelta = new MyStringHolder(delta);
            // No redo delta is built for an empty change, so myRedoDelta stays null for a step
            // that was never recorded.
            if (!myUndoDelta.IsNull)
            {
                // The reversed delta turns the state back into the changed one and is stored for
                // redo.
                String deltaReverse = myTarget.GetReversedDelta(delta);
                myRedoDelta = new MyStringHolder(deltaReverse);

                // when the data source is linked to the symbol list, notify the 
                // symbol list.

                if (myTarget is QDataSource)
                {
                    QDataSource ds = (myTarget as QDataSource);
                    if (ds.IsSharedSymbolList)
                    {
                        ds.NotifySharedSymbolList();
                    }
                }
            }
        }

        private void Redo()
        {
            if (!myRedoDelta.IsNull)
            {
                String delta = myRedoDelta.Content;
                // Applying a delta returns its inverse, so undo and redo keep swapping deltas and
                // each stays valid for the next step.
                String undoDelta = myTarget.SaveSnapshotAndApplyDelta(delta);

                myUndoDelta = new MyStringHolder(undoDelta);

                // when the data source is linked to the symbol list, notify the 
                // symbol list.

                if (myTarget is QDataSource)
                {
                    QDataSource ds = (myTarget as QDataSource);
                    if (ds.IsSharedSymbolList)
                    {
                        ds.NotifySharedSymbolList();
                    }
                }
            }
        }

        private void Undo()
        {
            if (!myUndoDelta.IsNull)
            {
                String delta = myUndoDelta.Content;
                // The returned inverse becomes the new redo delta, so redo replays the state
                // exactly as it was before this undo.
                String redoDelta = myTarget.SaveSnapshotAndApplyDelta(delta);

                myRedoDelta = new MyStringHolder(redoDelta);

                // when the data source is linked to the symbol list, notify the 
                // symbol list.

                if (myTarget is QDataSource)
                {
                    QDataSource ds = (myTarget as QDataSource);
                    if (ds.IsSharedSymbolList)
                    {
                        ds.NotifySharedSymbolList();
                    }
                }
            }
        }

        public static void Execute(IUndoTarget target, String actionName)
        {
            // The undo buffer calls PerformUserAction, which runs the change and decides whether
            // it is recorded.
            UndoBuffer.Get.Execute(new GenericUndoAction(target, actionName));
        }
    }



    /// <summary>
    /// Base class for undo/redo actions that relate to an individual row
    /// </summary>
    [Serializable]
    internal class RowUndoActionBase : UserAction, UndoAction
    {
        [SerializeReferenceOnly]
        protected QDataSource myDataSource;
        private string myActionName;

        private bool myFirstExecution;


        /// <summary>
        /// Subclasses override Do, Undo and Redo, and these base versions do nothing and record no
        /// step.
        /// </summary>
        public RowUndoActionBase(QDataSource dataSource, String actionName)
        {
            myDataSource = dataSource;
            myActionName = actionName;
            myFirstExecution = true;
        }

        #region UndoAction Members

        public string GetActionName()
        {
            return myActionName;
        }

        public UndoAction PerformUserAction()
        {
            if (myFirstExecution)
            {
                myFirstExecution = false;
                
                //This action was not actually carried out =>
                //no change to the data source =>
                //no undo action to be recorded
                if (!Do())
                {
                    return null;
                }
                return this;
            }
            else
            {
                Redo();
                return this;
            }
        }

        public UserAction PerformUndoAction()
        {
            Undo();
            return this;
        }

        #endregion



        #region Override

        protected virtual bool Do()
        {
            return false;
        }

        protected virtual void Undo()
        {
            //does nothing
        }

        protected virtual void Redo()
        {
            //does nothing
        }

        #endregion
    }



    /// <summary>
    /// Action to undo/redo the insertion of a row
    /// </summary>
    [Serializable]
    internal class InsertInstrumentAction : RowUndoActionBase
    {
        private int myRowIndex;
        private string myExpression;

        public InsertInstrumentAction(QDataSource dataSource, String actionName, int rowIndex, String expression)
            : base(dataSource, actionName)
        {
            myRowIndex = rowIndex;
            myExpression = expression;
        }


        protected override bool Do()
        {
            // Undo deletes at the same index, so that index must still hold this row when undo
            // runs.
            myDataSource.InsertInstrument(myExpression, myRowIndex);
            return true;
        }

        protected override void Undo()
        {
            myDataSource.DeleteRow(myRowIndex);
        }

        protected override void Redo()
        {
            // Redo inserts again at the stored index with the same expression.
            Do();
        }
    }
}
