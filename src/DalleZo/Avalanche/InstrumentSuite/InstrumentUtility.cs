/*
 * Picks display suffixes for the LAST, VOLUME and OPEN_INT fields from flag fields of a record.
 * GetSuffixInfo dispatches by comparing the field to those standard fields. Each helper first sets
 * the longest suffix the field can take, then, when a record is given, the suffix for that
 * record's current flags. GetMaxSuffixFor passes no record, so only the longest suffix is worked
 * out.
 */
namespace DalleZo.Avalanche.InstrumentSuite {
    public class InstrumentUtility {
        /// <summary>
        /// Returns false and nulls both suffixes for fields other than LAST, VOLUME and OPEN_INT.
        /// maxSuffix is the widest suffix the field can show; curSuffix is the one for this record,
        /// null when rec is null.
        /// </summary>
        public static bool GetSuffixInfo(DalleZo.Avalanche.RecordSuite.RecordField fld, DalleZo.Avalanche.RecordSuite.Record rec, out string maxSuffix, out string curSuffix) {
            if (fld == DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST) {
                InstrumentUtility.GetLASTSuffixInfo(rec, out maxSuffix, out curSuffix);
                return true;
            }
            if (fld == DalleZo.Avalanche.RecordSuite.StandardRecordFields.VOLUME) {
                InstrumentUtility.GetVOLUMESuffixInfo(rec, out maxSuffix, out curSuffix);
                return true;
            }
            if (fld == DalleZo.Avalanche.RecordSuite.StandardRecordFields.OPEN_INT) {
                InstrumentUtility.GetOPEN_INTSuffixInfo(rec, out maxSuffix, out curSuffix);
                return true;
            }
            maxSuffix = curSuffix = null;
            return false;
        }
        /// <summary>
        /// Returns null for fields that have no suffix.
        /// </summary>
        public static string GetMaxSuffixFor(DalleZo.Avalanche.RecordSuite.RecordField fld) {
            string maxSuffix, curSuffix;
            InstrumentUtility.GetSuffixInfo(fld, null, out maxSuffix, out curSuffix);
            return maxSuffix;
        }
        private static void GetLASTSuffixInfo(DalleZo.Avalanche.RecordSuite.Record rec, out string maxSuffix, out string curSuffix) {
            maxSuffix = "sf";
            if (rec == null) {
                curSuffix = null;
                return;
            }
            // Both flags are unboxed straight to bool, so the record must hold a bool in each.
            bool isSettle = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_SETTLE);
            bool isFastMarket = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_FAST_MARKET);
            // Both flags set gives "sf", equal to maxSuffix; only settle gives "s"; only fast
            // market gives "f"; neither gives an empty string.
            if (isSettle) {
                if (isFastMarket) {
                    curSuffix = "sf";
                    return;
                }
            }
            if (isSettle) {
                curSuffix = "s";
                return;
            }
            if (isFastMarket) {
                curSuffix = "f";
                return;
            }
            curSuffix = "";
            return;
        }
        private static void GetVOLUMESuffixInfo(DalleZo.Avalanche.RecordSuite.Record rec, out string maxSuffix, out string curSuffix) {
            maxSuffix = " E";
            if (rec == null) {
                curSuffix = null;
                return;
            }
            bool isEstimAvail = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_ESTIMATED_VOLUME);
            // Gives " E", with a leading space, when IS_ESTIMATED_VOLUME is true, and an empty
            // string when it is false.
            curSuffix = isEstimAvail ? " E" : "";
        }
        /// <summary>
        /// Same rule as VOLUME, but driven by IS_ESTIMATED_OPEN_INTEREST.
        /// </summary>
        private static void GetOPEN_INTSuffixInfo(DalleZo.Avalanche.RecordSuite.Record rec, out string maxSuffix, out string curSuffix) {
            maxSuffix = " E";
            if (rec == null) {
                curSuffix = null;
                return;
            }
            bool isEstimAvail = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_ESTIMATED_OPEN_INTEREST);
            curSuffix = isEstimAvail ? " E" : "";
        }
    }
}
