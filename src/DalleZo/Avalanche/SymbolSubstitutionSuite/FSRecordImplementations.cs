/*
 * Two fixed records that each expose a single symbol field, holding the symbol or expression text
 * they were built with. Each reports a constant status: one is always Error with a caller-given
 * description, the other always Ok. Every other field reads back as the undefined value for that
 * field's type. Neither record ever changes, so their events are never raised, Initialized is
 * always true, and the snapshot setter and Refresh do nothing.
 */
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite {
	internal class ErrorRecord : RefCountedImpl, Record, StatusSource {
		private SymbolName mySymOrExp;
        private DalleZo.Avalanche.Utility.SimpleStatusDescription myErrorDescription;

        public ErrorRecord(string symOrExp, string errorDescription) {
				mySymOrExp = new SymbolName(symOrExp);
                myErrorDescription = new DalleZo.Avalanche.Utility.SimpleStatusDescription(errorDescription);
		}
		protected override void dispose() {
			// nothing to do
		}

		public object ReadField(RecordField field) {
			// The casts force a reference comparison, so only the shared SYMBOL instance matches.
			// Any other field object, even one that looks equal, falls to the undefined branch.
			if ((object)field == (object)StandardRecordFields.SYMBOL) {
				return mySymOrExp;
			} else {
				return Value.GetUndefinedFor(field.FieldType);
			}
		}

		public RecordField[] GetFields() {
			// A new array on every call, so a caller that changes the result does not affect the
			// record.
			return new RecordField[]{StandardRecordFields.SYMBOL};
		}

		public event FieldsChangedDelegate FieldsChangedEvent;

		public bool Initialized {
			get { return true; }
		}

		public StatusDescription StatusDescription {
			get { return myErrorDescription; }
		}

		public event StatusChanged	StatusChangedEvent;

        public StatusCode StatusCode {
            get { return StatusCode.Error; }
        }

		/// <summary>
		/// The setter discards the value, so IsSnapshot reads false whatever a caller assigns.
		/// </summary>
		public bool IsSnapshot {
			get { return false; }
			set {}
		}


		public void Refresh() {}
	}

	/// <summary>
	/// Same shape as ErrorRecord, but the status is Ok with the fixed description "Ok".
	/// </summary>
	internal class EmptyRecord : RefCountedImpl, Record, StatusSource {
		private SymbolName mySymOrExp;
        private StatusDescription myStatusDescription;

		public EmptyRecord(string symOrExpr) {
			mySymOrExp = new SymbolName(symOrExpr);
			myStatusDescription = new SimpleStatusDescription("Ok");
		}
		protected override void dispose() {
			// nothing to do
		}

		public object ReadField(RecordField field) {
			if ((object)field == (object)StandardRecordFields.SYMBOL) {
				return mySymOrExp;
			} else {
				// A field type given here yields its undefined value, for example for price or
				// time fields asked of a symbol-only record.
				return Value.GetUndefinedFor(field.FieldType);
			}
		}

		public RecordField[] GetFields() {
			return new RecordField[]{StandardRecordFields.SYMBOL};
		}

		public event FieldsChangedDelegate FieldsChangedEvent;

		public bool Initialized {
			get { return true; }
		}

        public StatusDescription StatusDescription {
			get { return myStatusDescription; }
		}
		public event StatusChanged	StatusChangedEvent;

        public StatusCode StatusCode {
            get { return StatusCode.Ok; }
        }

		public bool IsSnapshot {
			get { return false; }
			set {}
		}

		public void Refresh() {}
    }

}
