/*
 * Specializes the symbol data source for an underlyer. It re-raises the base class's name-change
 * and field-change notifications through its own events, whose handlers receive the instance typed
 * as OBUnderlyerDataSource. The subscription to the base field event is made in the constructor
 * and removed in Dispose, before the base cleanup runs.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility.CrashReporting;

namespace DalleZo.Avalanche.OptionBoard {
    public delegate void UnderlyerNameChangedType(OBUnderlyerDataSource dataSource);
    public delegate void UnderlyerFieldsChangedType(OBUnderlyerDataSource dataSource);

    public class OBUnderlyerDataSource : SymbolDataSource, IDataSource, IDisposable {
        public event UnderlyerNameChangedType SymbolNameChanged;
        public event UnderlyerFieldsChangedType FieldsChanged;

        public OBUnderlyerDataSource(OBDataSource parent, string symbol)
            : base(parent, symbol) {
            FieldsChangedEvent += OnSymbolFieldsChanged;
        }

        public override void Dispose() {
            FieldsChangedEvent -= OnSymbolFieldsChanged;
            base.Dispose();
        }

        /// <summary>
        /// This replaces the base hook without calling it, so for this instance only
        /// SymbolNameChanged fires and the base SymbolNameChangedEvent is not raised.
        /// </summary>
        protected override void OnNameChanged(ErgonomicName ename) {
            if(SymbolNameChanged != null) {
                SymbolNameChanged(this);
            }
        }

        private void OnSymbolFieldsChanged(SymbolDataSource dataSource) {
            if(FieldsChanged != null) {
                FieldsChanged(this);
            }
        }
    }
}
