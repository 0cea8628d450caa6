/*
 * Records a change of a data source's instrument-type-specific fields so it can be undone and
 * redone. The constructor captures the current and requested field types, and each perform call
 * applies one of them and returns this same object as the opposite action.
 */
using System;

using DalleZo.Utility.Undo;

namespace DetailedQuotes.Actions {

    [Serializable()]
    public class ChangeInstrumentSpecificFieldsAction : UserAction, UndoAction {

        [SerializeReferenceOnly]
        private DetailedQuotesDataSource myDataSource;
        private PredefinedInstrumentTypeField newFieldType;
        private PredefinedInstrumentTypeField oldFieldType;

        public ChangeInstrumentSpecificFieldsAction(DetailedQuotesDataSource dataSource, PredefinedInstrumentTypeField newFieldType) {
            myDataSource = dataSource;
            // With a null source, both field types stay unset and the perform methods do nothing.
            if (dataSource != null) {
                this.newFieldType = newFieldType;
                // The old value is read at construction, so the action must be built before the
                // change is applied.
                this.oldFieldType = dataSource.PredefinedInstrumentTypeField;
            }
        }
        public string GetActionName() {
            return "Change Instrument Type Specific Field";
        }

        public UserAction PerformUndoAction() {
            if (myDataSource != null) {
                myDataSource.SetInstrumentTypeSpecificFields(this.oldFieldType);
            }
            return this;
        }

        public UndoAction PerformUserAction() {
            if (myDataSource != null) {
                myDataSource.SetInstrumentTypeSpecificFields(this.newFieldType);
            }
            return this;
        }
    }
}
