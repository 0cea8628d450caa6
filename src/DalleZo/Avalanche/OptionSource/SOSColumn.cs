/*
 * Describes one table column as a wrapper around a RecordField, where a null field marks an empty
 * padding column. A column built from a name resolves its field from OSFields first, then from
 * RecordAnalyticsManager. If neither knows the name, it falls back to a new string-typed field
 * named after the column.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.OptionSource
    {
    /// <summary>
    /// As a struct, default(SOSColumn) has a null fld and therefore behaves as an empty column.
    /// </summary>
    public struct SOSColumn
        {
        /// <summary>
        /// The BaseField. If null, it is &lt;empty&gt; column padding
        /// </summary>
        public RecordField fld;

        public SOSColumn(RecordField aFld)
            {
            fld = aFld;
            }
        public SOSColumn(string columnName)
            {
                fld = GetOrCreateRecordField(columnName);
            }
        public override string ToString()
            {
            if (fld == null)
                return "<empty>";
            return fld.Description;
            }
        /// <summary>
        /// The Is* tests compare fld with == against the shared fields in StandardRecordFields and
        /// OSFields.
        /// </summary>
        public bool IsSymbol()
            {
            return fld == StandardRecordFields.SYMBOL;
            }
        public bool IsQty()
            {
            return fld == OSFields.Qty;
            }
        public bool IsUpdateMode()
            {
            return fld == OSFields.U;
            }
        public bool IsPrice()
            {
            return fld == OSFields.Price;
            }
        public bool IsDTE_OS()
            {
            return fld == OSFields.DTE_OS;
            }
        public bool IsStrike()
            {
            return fld == StandardRecordFields.STRIKE;
            }
        public bool IsRecordField()
            {
            return fld != null;
            }
        public string ColumnName
            {
            get { return fld == null ? "" : fld.Name; }
            }
        /// <summary>
        /// Needs a non-null fld: calling this on an empty column throws.
        /// </summary>
        public string GetCaption(bool isAbbreviated)
            {
            return isAbbreviated ? fld.AbbreviatedCaption : fld.Caption;
            }
            public static RecordField GetRecordField(string columnName)
            {
                var recField = OSFields.GetRecordFieldByName(columnName);
                if (recField != null)
                    return recField;

                return RecordAnalyticsManager.Instance.GetFieldByName(columnName);
            }

            /// <summary>
            /// Never returns null: an unknown name becomes a new field that uses the name for both
            /// of its first two arguments and string as its type.
            /// </summary>
            public static RecordField GetOrCreateRecordField(string columnName)
            {
                var recField = GetRecordField(columnName);
                if (recField == null)
                    recField = new RecordField(columnName, columnName, typeof (string));

                return recField;
            }
        }
    }
