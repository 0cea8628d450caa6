/*
 * Wraps a reversible form edit so it can go through the undo buffer. Performing the user action
 * runs the edit's Do on the form and returns an undo object. Performing that undo runs Undo and
 * returns a fresh FormChangeAction. Each side passes the same form, edit and name to the other, so
 * undo and redo can keep alternating.
 */
using System;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;

namespace AvalancheUI {
    [Serializable]
    public class FormChangeAction : UserAction {
        AvalancheFormFactory.ReversibleFormAction myContainedAction;
        [SerializeReferenceOnly]
        AvalancheForm myForm;
        String myName;

        public FormChangeAction(AvalancheForm form, AvalancheFormFactory.ReversibleFormAction action, String name) {
            myContainedAction = action;
            myForm = form;
            myName = name;
        }

        public string GetActionName() {
            return myName;
        }

        /// <summary>
        /// Applies the edit first, then returns the object that reverses it.
        /// </summary>
        public UndoAction PerformUserAction() {
            myContainedAction.Do(myForm);

            return new UndoFormChangeAction(myForm, myContainedAction, myName);
        }

        [Serializable]
        private class UndoFormChangeAction : UndoAction {
            AvalancheFormFactory.ReversibleFormAction myContainedAction;
            [SerializeReferenceOnly]
            AvalancheForm myForm;
            String myName;

            public UndoFormChangeAction(AvalancheForm form, AvalancheFormFactory.ReversibleFormAction action, String name) {
                myContainedAction = action;
                myForm = form;
                myName = name;
            }

            public String GetActionName() {
                return myName;
            }

            public UserAction PerformUndoAction() {
                myContainedAction.Undo(myForm);

                // Builds a new redo action rather than reusing one; it carries the same edit, form
                // and name as the undo that created it.
                return new FormChangeAction(myForm, myContainedAction, myName);
            }
        }
    }
}
