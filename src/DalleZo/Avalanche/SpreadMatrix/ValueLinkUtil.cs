/*
 * Builds spreadsheet formula strings that link cells to live quote values, in RTD form and in DDE
 * form. Each kind has a plain link for one symbol and field, plus a difference and a maximum
 * across two symbols. Each builder also has a RecordField overload, which uses RtdName for RTD and
 * Name for DDE. An empty symbol, a null field or an empty field name gives an empty string rather
 * than a partial formula.
 */
using System;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using FSLib = DalleZo.Utility;
using FSLibSerialization = DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
    internal class ValueLinkUtil
    {
        public static string GetRtdLink(string sym, string rtdFldName)
        {
            if (string.IsNullOrEmpty(sym))
                return string.Empty;
            if (string.IsNullOrEmpty(rtdFldName))
                return String.Empty;
            return ValueLinkSource.GetRtdFieldLinkString(sym, rtdFldName, false);
        }

        public static string GetRtdLink(string sym, RecordField fld)
        {
            if (fld == null)
                return string.Empty;
            return GetRtdLink(sym, fld.RtdName);
        }

        /// <summary>
        /// Removes the leading "=" so that the link can be embedded inside a larger formula. For
        /// example, "=X" becomes "X", and an empty link stays empty.
        /// </summary>
        public static string GetRtdLinkCont(string sym, string rtdFldName)
        {
            string s = GetRtdLink(sym, rtdFldName);
            if (s.StartsWith("="))
                s = s.Substring(1);
            return s;
        }

        public static string GetRtdLinkCont(string sym, RecordField fld)
        {
            if (fld == null)
                return string.Empty;
            return GetRtdLinkCont(sym, fld.RtdName);
        }

        /// <summary>
        /// Wraps an expression so that the cell shows blank on error. For example, "A-B" becomes
        /// =IFERROR(A-B, "").
        /// </summary>
        private static string formatErrorAsBlank(string rtdCont)
        {
            if (string.IsNullOrEmpty(rtdCont))
                return string.Empty;
            return "=IFERROR(" + rtdCont + ", \"\")";
        }

        /// <summary>
        /// Both links must be non-empty. The result has a single leading "=" because the parts were
        /// taken without theirs, for example =IFERROR(R1-R2, "").
        /// </summary>
        public static string GetRtdLinkDiff(string sym1, string sym2, string rtdFldName)
        {
            string rtdCont1 = GetRtdLinkCont(sym1, rtdFldName);
            string rtdCont2 = GetRtdLinkCont(sym2, rtdFldName);
            if (string.IsNullOrEmpty(rtdCont1) || string.IsNullOrEmpty(rtdCont2))
                return string.Empty;
            return formatErrorAsBlank(rtdCont1 + "-" + rtdCont2);
        }

        public static string GetRtdLinkDiff(string sym1, string sym2, RecordField fld)
        {
            if (fld == null)
                return string.Empty;
            return GetRtdLinkDiff(sym1, sym2, fld.RtdName);
        }

        public static string GetRtdLinkMax(string sym1, string sym2, string rtdFldName)
        {
            string rtdCont1 = GetRtdLinkCont(sym1, rtdFldName);
            string rtdCont2 = GetRtdLinkCont(sym2, rtdFldName);
            if (string.IsNullOrEmpty(rtdCont1) || string.IsNullOrEmpty(rtdCont2))
                return string.Empty;
            return formatErrorAsBlank("MAX(" + rtdCont1 + "," + rtdCont2 + ")");
        }

        public static string GetRtdLinkMax(string sym1, string sym2, RecordField fld)
        {
            if (fld == null)
                return string.Empty;
            return GetRtdLinkMax(sym1, sym2, fld.RtdName);
        }

        /// <summary>
        /// The name is first decoded by SymbolNameEncoder. It is wrapped in double quotes only when
        /// ShouldEncode says the decoded form needs it; otherwise it is used as is.
        /// </summary>
        private static string ddeEncodedName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            name = FSLib.SymbolNameEncoder.Decode(name);
            if (FSLib.SymbolNameEncoder.ShouldEncode(name))
                return "\"" + name + "\"";
            return name;
        }

        private static string ddeSymFld(string sym, string fldName)
        {
            return ddeEncodedName(sym) + "." + ddeEncodedName(fldName);
        }

        /// <summary>
        /// For symbol "X1" and a field named "F" that need no quoting, this gives
        /// =FSDDE|Quote!'fld:X1.F'.
        /// </summary>
        public static string GetDdeLink(string sym, string fldName)
        {
            if (string.IsNullOrEmpty(sym) || string.IsNullOrEmpty(fldName))
                return string.Empty;
            return "=FSDDE|Quote!'fld:" + ddeSymFld(sym, fldName) + "'";
        }

        public static string GetDdeLink(string sym, RecordField fld)
        {
            if (fld == null)
                return string.Empty;
            return GetDdeLink(sym, fld.Name);
        }

        /// <summary>
        /// For example, symbols "X1" and "X2" with field "F" give =FSDDE|Quote!'rec:=X1.F-X2.F'.
        /// </summary>
        public static string GetDdeLinkDiff(string sym1, string sym2, string fldName)
        {
            if (string.IsNullOrEmpty(sym1) || string.IsNullOrEmpty(sym2) || string.IsNullOrEmpty(fldName))
                return string.Empty;
            return "=FSDDE|Quote!'rec:=" + ddeSymFld(sym1, fldName) + "-" + ddeSymFld(sym2, fldName) + "'";
        }

        public static string GetDdeLinkDiff(string sym1, string sym2, RecordField fld)
        {
            if (fld == null)
                return string.Empty;
            return GetDdeLinkDiff(sym1, sym2, fld.Name);
        }

        /// <summary>
        /// Takes the same inputs as the difference builder but wraps the two symbol-field pairs in
        /// Max with a comma between them.
        /// </summary>
        public static string GetDdeLinkMax(string sym1, string sym2, string fldName)
        {
            if (string.IsNullOrEmpty(sym1) || string.IsNullOrEmpty(sym2) || string.IsNullOrEmpty(fldName))
                return string.Empty;
            return "=FSDDE|Quote!'rec:=Max(" + ddeSymFld(sym1, fldName) + "," + ddeSymFld(sym2, fldName) + ")'";
        }

        public static string GetDdeLinkMax(string sym1, string sym2, RecordField fld)
        {
            if (fld == null)
                return string.Empty;
            return GetDdeLinkMax(sym1,sym2,fld.Name);
        }
    }
}
