/*
 * Defines four string-typed record fields for the two spread legs and their month-year parts, with
 * display names the same as their field names.
 */
using System;

using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    public class SpreadRecordFields {
        protected static readonly bool IS_DEBUG = false;

        public static readonly RecordField SPREAD_LEG_1 = new RecordField("SLeg1", "SLeg1", typeof(String));
        public static readonly RecordField SPREAD_LEG_2 = new RecordField("SLeg2", "SLeg2", typeof(String));
        public static readonly RecordField SPREAD_MY_1 = new RecordField("SMY1", "SMY1", typeof(String));
        public static readonly RecordField SPREAD_MY_2 = new RecordField("SMY2", "SMY2", typeof(String));

        /// <summary>
        /// Lists the same four fields in leg-then-month-year order, for code that needs them all at
        /// once.
        /// </summary>
        public static readonly RecordField[] ALL = new RecordField[] {
            SPREAD_LEG_1,
            SPREAD_LEG_2,
            SPREAD_MY_1,
            SPREAD_MY_2
        };
    }
}
