/*
 * Wraps a kit as a source of instruments. Assigning the kit casts it to a record facet and a
 * symbol-info facet, and fills a case-insensitive field cache from the record facet's fields.
 * Field lookups and alignment queries read that cache, while GetFields asks the record facet
 * directly. Alignment is chosen from a field's value type, and each instrument is created bound to
 * this source. Analytics queries go to the shared RecordAnalyticsManager instance and do not
 * depend on the kit.
 */
using System;


namespace DalleZo.Avalanche.InstrumentSuite {
    public class InstrumentSource: IDisposable {
        DalleZo.Avalanche.KitSupport.Kit myKit;
        DalleZo.Avalanche.RecordSuite.RecordFacet myRecordFacet;
        SymbolInfoFacet mySymbolInfoFacet;
        /// <summary>
        /// Name cache rebuilt on every kit change; GetField and GetFieldNames read only this.
        /// </summary>
        FieldDictionary myFieldDictionary = new FieldDictionary();
        public InstrumentSource(DalleZo.Avalanche.KitSupport.Kit kit) {
            Kit = kit;
        }
        /// <summary>
        /// Goes through the Kit setter, so both facets are nulled and the cache is emptied; IsOK is
        /// false afterwards.
        /// </summary>
        public void Dispose() {
            Kit = null;
        }
        public bool IsOK {
            get { return myKit != null; }
        }
        /// <summary>
        /// Assigning the same kit again returns early and keeps the cache. Any other value clears
        /// the cache first, so fields of an old kit never linger. It then refills the cache from
        /// the new kit's record facet, or nulls both facets when the value is null.
        /// </summary>
        public DalleZo.Avalanche.KitSupport.Kit Kit {
            set {
                if (myKit == value) return;
                myKit = value;
                myFieldDictionary.Clear();
                if (myKit != null) {
                    myRecordFacet = (DalleZo.Avalanche.RecordSuite.RecordFacet)myKit;
                    mySymbolInfoFacet = (SymbolInfoFacet)myKit;
                    myFieldDictionary.AddRange(myRecordFacet.GetFields());
                }
                else {
                    myRecordFacet = null;
                    mySymbolInfoFacet = null;
                }
            }
            get { return myKit; }
        }
        public DalleZo.Avalanche.RecordSuite.RecordFacet RecordFacet {
            get { return myRecordFacet; }
        }
        public bool IsLoadedAnalytics(string analyticsName) {
            return DalleZo.Avalanche.PlugIn.RecordAnalyticsManager.Instance.IsLoadedAnalytics(analyticsName);
        }
        public DalleZo.Avalanche.RecordSuite.Record GetAnalyticsRecordProxyFor( SymbolName sym, bool isSnapshot, string analyticsName) {
            return DalleZo.Avalanche.PlugIn.RecordAnalyticsManager.Instance.GetAnalyticsRecordProxyFor(sym, isSnapshot, analyticsName);
        }
        public SymbolInfoFacet SymbolInfoFacet {
            get { return mySymbolInfoFacet; }
        }
        /// <summary>
        /// Reads the record facet rather than the cache, so it needs a kit to be set; with none,
        /// myRecordFacet is null.
        /// </summary>
        public DalleZo.Avalanche.RecordSuite.RecordField[] GetFields() {
            return myRecordFacet.GetFields();
        }
        /// <summary>
        /// Name matching ignores case; an unknown name yields null.
        /// </summary>
        public DalleZo.Avalanche.RecordSuite.RecordField GetField(string fldName) {
            return myFieldDictionary[fldName];
        }
        public string[] GetFieldNames() {
            return myFieldDictionary.GetFieldNames();
        }
        /// <summary>
        /// Matches the exact type only, so subclasses and nullable forms fall to the final Left
        /// default: typeof(int) gives Right but typeof(int?) gives Left.
        /// </summary>
        public static DalleZo.Avalanche.DrawingResourceKit.EHorAlign GetHorizontalAlignment(Type fieldType) {
            if (fieldType == typeof(string)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Left;
            }
            if (fieldType == typeof(SymbolName)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Left;
            }
            if (fieldType == typeof(Price)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(TVolatility)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(TGreek)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(TCurrency)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(double)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(int)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(long)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(DateTime)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(DalleZo.Utility.Date)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(DalleZo.Utility.DateOrDateTime)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            if (fieldType == typeof(InstrumentType)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Left;
            }
            if (fieldType == typeof(bool)) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Center;
            }
            return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Left;
        }
        /// <summary>
        /// A null value is aligned Left; otherwise the runtime type decides, so a boxed double
        /// gives Right.
        /// </summary>
        public static DalleZo.Avalanche.DrawingResourceKit.EHorAlign GetHorizontalAlignment(object fieldValue) {
            if (fieldValue == null) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Left;
            }
            Type fieldType = fieldValue.GetType();
            return GetHorizontalAlignment(fieldType);
        }
        public static DalleZo.Avalanche.DrawingResourceKit.EHorAlign GetHorizontalAlignment(DalleZo.Avalanche.RecordSuite.RecordField recordField) {
            // BID_ASK is aligned Right whatever its FieldType says, because it is checked before
            // the type lookup.
            if (recordField == DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID_ASK) {
                return DalleZo.Avalanche.DrawingResourceKit.EHorAlign.Right;
            }
            return GetHorizontalAlignment(recordField.FieldType);
        }
        public DalleZo.Avalanche.DrawingResourceKit.EHorAlign GetFieldAlignment(string fieldName) {
            return GetHorizontalAlignment(GetField(fieldName));
        }
        public Instrument CreateInstrument(string symbolName) {
            return new Instrument(this, symbolName);
        }
        public Instrument CreateInstrument(string symbolName, string analyticsName) {
            return new Instrument(this, symbolName, analyticsName);
        }
        /// <summary>
        /// Creates one instrument per name, in the same order, all with the same analytics name; an
        /// empty array gives an empty result.
        /// </summary>
        public Instrument[] CreateInstruments(string[] symbolNames, string analyticsName) {
            Instrument[] retVal = new Instrument[symbolNames.Length];
            for (int i = 0; i < symbolNames.Length; i++) {
                retVal[i] = new Instrument(this, symbolNames[i], analyticsName);
            }
            return retVal;
        }
    }
}
