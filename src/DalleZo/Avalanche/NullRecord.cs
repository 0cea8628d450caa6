/*
 * Placeholder record that holds only a symbol name and a status chosen by the caller. It reads as
 * initialized and not a snapshot, and it exposes the symbol as its single field.
 */
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche
{
    class NullRecord : NullRefCountedStatusSource, Record
    {
        public NullRecord(string symOrExp, StatusCode statusCode)
            : base(statusCode)
        {
            this.mySymOrExp = new SymbolName(symOrExp);
        }

        public event FieldsChangedDelegate FieldsChangedEvent;
        /// <summary>
        /// The SYMBOL field yields the stored SymbolName. Every other field yields the undefined
        /// value for that field's type, not null.
        /// </summary>
        public object ReadField(RecordField field)
        {
            if (field == StandardRecordFields.SYMBOL)
                return this.mySymOrExp;
            else
                return Value.GetUndefinedFor(field.FieldType);
        }

        public RecordField[] GetFields()
        {
            return new RecordField[]
			{
				StandardRecordFields.SYMBOL
			};
        }

        public bool Initialized
        {
            get { return true; }
        }

        public bool IsSnapshot
        {
            get { return false; }
            set { }
        }

        public void Refresh() { }

        SymbolName mySymOrExp;
    }
}
