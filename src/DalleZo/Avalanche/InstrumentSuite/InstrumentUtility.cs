namespace DalleZo.Avalanche.InstrumentSuite {
    public class InstrumentUtility {
        /// <summary>
        /// Returns false and nulls both suffixes for fields other than LAST, VOLUME and OPEN_INT.
        /// maxSufix is the widest suffix the field can show; curSufix is the one for this record,
        /// null when rec is null.
        /// </summary>
        public static bool GetSufixInfo(DalleZo.Avalanche.RecordSuite.RecordField fld, DalleZo.Avalanche.RecordSuite.Record rec, out string maxSufix, out string curSufix) {
            if (fld == DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST) {
                InstrumentUtility.GetLASTSufixInfo(rec, out maxSufix, out curSufix);
                return true;
            }
            if (fld == DalleZo.Avalanche.RecordSuite.StandardRecordFields.VOLUME) {
                InstrumentUtility.GetVOLUMESufixInfo(rec, out maxSufix, out curSufix);
                return true;
            }
            if (fld == DalleZo.Avalanche.RecordSuite.StandardRecordFields.OPEN_INT) {
                InstrumentUtility.GetOPEN_INTSufixInfo(rec, out maxSufix, out curSufix);
                return true;
            }
            maxSufix = curSufix = null;
            return false;
        }
        /// <summary>
        /// Passes a null record so only the widest suffix is filled, e.g. "sf" for LAST, for sizing
        /// a column before data arrives.
        /// </summary>
        public static string GetMaxSufixFor(DalleZo.Avalanche.RecordSuite.RecordField fld) {
            string maxSufix, curSufix;
            InstrumentUtility.GetSufixInfo(fld, null, out maxSufix, out curSufix);
            return maxSufix;
        }
        private static void GetLASTSufixInfo(DalleZo.Avalanche.RecordSuite.Record rec, out string maxSufix, out string curSufix) {
            maxSufix = "sf";
            if (rec == null) {
                curSufix = null;
                return;
            }
            // The status fields are unboxed straight to bool, so the record must hold a bool in
            // each.
            bool isSettle = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_SETTLE);
            bool isFastMarket = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_FAST_MARKET);
            // Settled and fast market together give "sf"; this check must stay ahead of the
            // single-flag cases below.
            if (isSettle) {
                if (isFastMarket) {
                    curSufix = "sf";
                    return;
                }
            }
            if (isSettle) {
                curSufix = "s";
                return;
            }
            if (isFastMarket) {
                curSufix = "f";
                return;
            }
            // Neither flag set gives an empty suffix, not null, so null still means no record.
            curSufix = "";
            return;
        }
        private static void GetVOLUMESufixInfo(DalleZo.Avalanche.RecordSuite.Record rec, out string maxSufix, out string curSufix) {
            // The leading space separates the marker from the number, e.g. "1200 E".
            maxSufix = " E";
            if (rec == null) {
                curSufix = null;
                return;
            }
            bool isEstimAvail = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_ESTIMATED_VOLUME);
            curSufix = isEstimAvail ? " E" : "";
        }
        private static void GetOPEN_INTSufixInfo(DalleZo.Avalanche.RecordSuite.Record rec, out string maxSufix, out string curSufix) {
            maxSufix = " E";
            if (rec == null) {
                curSufix = null;
                return;
            }
            bool isEstimAvail = (bool)rec.ReadField(DalleZo.Avalanche.RecordSuite.StandardRecordFields.IS_ESTIMATED_OPEN_INTEREST);
            curSufix = isEstimAvail ? " E" : "";
        }
    }
}
