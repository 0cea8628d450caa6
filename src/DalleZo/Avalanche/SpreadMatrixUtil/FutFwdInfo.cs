/*
 * Tracks one futures or forward symbol from a kit and keeps its short name, month-and-year part
 * and expiration date current. The constructor looks up the record and the ergonomic name through
 * the kit's facets and stops quietly at the first missing piece. Only when all of them are found
 * does it subscribe to their change events. Every event funnels into processChange, which re-reads
 * the values and raises Changed only when the symbol or the expiration actually differs. Dispose
 * unsubscribes and decrements the reference counts of whatever it holds.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    public class FutFwdInfo : IFuturesChainItem, IDisposable {
        public FutFwdInfo(Kit kit, SymbolName snFutFwd) {
            myFutFwdSym = snFutFwd;
            // An empty symbol name leaves every field at its default, so IsReady stays false and
            // Symbol returns null.
            if (string.IsNullOrEmpty(myFutFwdSym.ToString())) {
                return;
            }
            RecordFacet recordFacet = kit as RecordFacet;
            if (recordFacet == null) {
                return;
            }
            myRecord = recordFacet.GetRecordFor(myFutFwdSym);
            if (myRecord == null) {
                return;
            }
            SymbolInfoFacet symbolInfoFacet = kit as SymbolInfoFacet;
            if (symbolInfoFacet == null) {
                return;
            }
            myErgonomicName = symbolInfoFacet.GetErgonomicNameFor(myFutFwdSym);
            if (myErgonomicName == null) {
                return;
            }

            myRecord.ReadField(StandardRecordFields.LAST);

            myRecord.StatusChangedEvent += new StatusChanged(myRecord_StatusChangedEvent);
            myRecord.FieldsChangedEvent += new FieldsChangedDelegate(myRecord_FieldsChangedEvent);
            myErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(myErgonomicName_ErgonomicNameChanged);
            // Runs once so the values are filled in right away when the record is already Ok,
            // instead of waiting for the first event.
            processChange();
        }

        public void Dispose() {
            if (myErgonomicName != null) {
                myErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(myErgonomicName_ErgonomicNameChanged);
                myErgonomicName.DecrementRefCount();
                myErgonomicName = null;
            }
            if (myRecord != null) {
                myRecord.StatusChangedEvent -= new StatusChanged(myRecord_StatusChangedEvent);
                myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(myRecord_FieldsChangedEvent);
                myRecord.DecrementRefCount();
                myRecord = null;
            }
        }

        public bool IsReady {
            // Ready only while the record's status is Ok; without a record it is never ready.
            get { return myRecord != null ? myRecord.StatusCode == StatusCode.Ok : false; }
        }

        public bool IsMatch(IFuturesChainItem item) {
            if (!IsReady) {
                return false;
            }
            string s = item != null ? item.Symbol : null;
            // Compares month-and-year parts only, so "6E H9-FWD" matches any item whose symbol
            // also yields "H9".
            string myThat = ChainRoot.ExtractMY(s);
            return myMY == myThat;
        }

        public event EventHandler Changed;

        public SymbolName FutFwdSymbolName {
            get { return myFutFwdSym; }
        }

        public string Symbol {
            get { return mySymbol; }
        }

        public string MY {
            get { return myMY; }
        }

        public DateTime ExpirationDate {
            get { return myExpirationDate; }
        }

        void myRecord_FieldsChangedEvent(Record record, RecordField[] changedFields) {
            processChange();
        }

        void myRecord_StatusChangedEvent(StatusSource source) {
            processChange();
        }

        void myErgonomicName_ErgonomicNameChanged(ErgonomicName n) {
            processChange();
        }

        private void processChange() {
            // When not ready, both values fall back to null and the undefined date, so a status
            // drop from Ok clears them and raises Changed once.
            string newSymbol = IsReady ? myErgonomicName.ShortName : null;
            Date nd = IsReady ? (Date)myRecord.ReadField(StandardRecordFields.EXPIRATION) : Value.UndefinedDate;
            DateTime newExpDate = nd.IsDefined ? nd.ToDateTime() : Value.UndefinedDateTime;
            // MY is derived from the new symbol right here, so it always stays in step with
            // Symbol.
            if ((newSymbol != mySymbol) || (newExpDate != myExpirationDate)) {
                mySymbol = newSymbol;
                myMY = ChainRoot.ExtractMY(mySymbol);
                myExpirationDate = newExpDate;
                if (Changed != null) {
                    // Raised with null event arguments.
                    Changed(this, null);
                }
            }
        }

        private Record myRecord;
        private ErgonomicName myErgonomicName;
        private SymbolName myFutFwdSym;
        private string mySymbol;
        private string myMY;
        private DateTime myExpirationDate = Value.UndefinedDateTime;
    }
}
