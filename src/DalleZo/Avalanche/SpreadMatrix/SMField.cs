/*
 * Describes the columns a spread matrix can show and turns them into spreadsheet link formulas.
 * Each SMField has a name and a caption, and up to two RecordFields; a two-field column such as
 * "B/A" takes each field from an already built single-field column. The link methods pick one
 * field by index through GetFldAt and hand it to ValueLinkUtil, which returns an empty string when
 * that field is null. Find maps a name or a RecordField to one of the members of ALL, and returns
 * Empty when nothing matches.
 */
using System;
using DalleZo.Avalanche.RecordSuite;
using FSLib = DalleZo.Utility;
using FSLibSerialization = DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
    /// <summary>
    /// Instances are made only by the private constructors, so the static members declared below
    /// are the only SMField values. Callers compare them with Is or IsName rather than by
    /// reference.
    /// </summary>
    public class SMField
    {
        public static readonly RecordField SChg_RecordField = new RecordField("SettleChg", "SChg", typeof(Price));
        /// <summary>
        /// Has an empty name, so IsEmpty is true. Find returns it when there is no match, which
        /// spares callers a null check.
        /// </summary>
        public static readonly SMField Empty = new SMField();

        /// <summary>
        /// Fld1 alone marks a single-field column. Fld1 and Fld2 together mark a two-field column
        /// such as bid and ask, and index 0 or 1 in GetFldAt selects between them.
        /// </summary>
        private RecordField myFld1;
        private RecordField myFld2;
        private string myName;
        private string myCaption;


        private SMField()
        {
            myName = myCaption = string.Empty;
            myFld1 = myFld2 = null;
        }

        /// <summary>
        /// Unlike the other constructors, this one does not pass the name through safeStr, so a
        /// null name stays null. IsEmpty and Caption still cope with that.
        /// </summary>
        private SMField(string name)
        {
            myName = myCaption = name;
            myFld1 = myFld2 = null;
        }

        private SMField(string name, string caption)
        {
            myName = safeStr(name);
            myCaption = safeStr(caption);
            myFld1 = myFld2 = null;
        }

        /// <summary>
        /// Takes both name and caption from the field itself. A null field gives empty strings and
        /// a column with no record field.
        /// </summary>
        private SMField(RecordField fld)
        {
            myName = safeFldName(fld);
            myCaption = safeFldCaption(fld);
            myFld1 = fld;
            myFld2 = null;
        }

        private SMField(string caption, RecordField fld)
        {
            myName = safeFldName(fld);
            myCaption = safeStr(caption);
            myFld1 = fld;
            myFld2 = null;
        }

        private SMField(string name, string caption, RecordField fld)
        {
            myName = safeStr(name);
            myCaption = safeStr(caption);
            myFld1 = fld;
            myFld2 = null;
        }

        /// <summary>
        /// Name and caption share one string. This overload takes raw RecordFields rather than
        /// other SMFields.
        /// </summary>
        private SMField(string name, RecordField fld1, RecordField fld2)
        {
            myName = myCaption = safeStr(name);
            myFld1 = fld1;
            myFld2 = fld2;
        }

        private SMField(string name, string caption, RecordField fld1, RecordField fld2)
        {
            myName = safeStr(name);
            myCaption = safeStr(caption);
            myFld1 = fld1;
            myFld2 = fld2;
        }

        private SMField(string name, SMField f1, SMField f2)
        {
            myName = myCaption = safeStr(name);
            myFld1 = f1.Fld1;
            myFld2 = f1.Fld1;
        }

        /// <summary>
        /// Copies the first field of each source column. For example, BidAsk gets Bid's field as
        /// Fld1 and Ask's field as Fld2, so the sources must already be built.
        /// </summary>
        private SMField(string name, string caption, SMField f1, SMField f2)
        {
            myName = safeStr(name);
            myCaption = safeStr(caption);
            myFld1 = f1.Fld1;
            myFld2 = f2.Fld1;
        }

        /// <summary>
        /// The index chooses which of the column's fields to link. Any index other than 0 or 1
        /// gives a null field, and ValueLinkUtil turns that into an empty string.
        /// </summary>
        public string GetDdeLink(string sym, int index)
        {
            return ValueLinkUtil.GetDdeLink(sym, GetFldAt(index));
        }

        /// <summary>
        /// For example, on BidAsk with index 0 this builds a DDE difference formula for Bid's field
        /// between sym1 and sym2. On a single-field column, index 1 gives an empty string.
        /// </summary>
        public string GetDdeLinkDiff(string sym1, string sym2, int index)
        {
            return ValueLinkUtil.GetDdeLinkDiff(sym1, sym2, GetFldAt(index));
        }

        public string GetDdeLinkMax(string sym1, string sym2, int index)
        {
            return ValueLinkUtil.GetDdeLinkMax(sym1, sym2, GetFldAt(index));
        }

        public string GetRtdLink(string sym, int index)
        {
            return ValueLinkUtil.GetRtdLink(sym, GetFldAt(index));
        }

        public string GetRtdLinkDiff(string sym1, string sym2, int index)
        {
            return ValueLinkUtil.GetRtdLinkDiff(sym1, sym2, GetFldAt(index));
        }

        public string GetRtdLinkMax(string sym1, string sym2, int index)
        {
            return ValueLinkUtil.GetRtdLinkMax(sym1, sym2, GetFldAt(index));
        }



        /// <summary>
        /// Turns null into an empty string so that comparisons and captions never see null.
        /// </summary>
        private static string safeStr(string s)
        {
            return s == null ? string.Empty : s;
        }

        private static string safeFldName(RecordField fld)
        {
            return fld == null ? string.Empty : safeStr(fld.Name);
        }

        private static string safeFldCaption(RecordField fld)
        {
            return fld == null ? string.Empty : safeStr(fld.Caption);
        }

        public string Name
        {
            get { return myName; }
        }

        /// <summary>
        /// Passes the stored caption through safeStr again, so a null caption from the one-string
        /// constructor comes back as empty. ToString below returns the raw value instead.
        /// </summary>
        public string Caption
        {
            get { return safeStr(myCaption); }
        }

        public RecordField Fld1
        {
            get { return myFld1; }
        }

        public RecordField Fld2
        {
            get { return myFld2; }
        }

        public RecordField GetFldAt(int index)
        {
            if (index == 0)
                return myFld1;
            if (index == 1)
                return myFld2;
            return null;
        }

        public override string ToString()
        {
            return myCaption;
        }

        /// <summary>
        /// Empty is defined by the name alone. A column that has only a caption still counts as
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(myName); }
        }

        public bool IsRecordField
        {
            get { return myFld1 != null; }
        }

        /// <summary>
        /// The Is*RecordField checks depend only on which of the two fields are null. A column with
        /// a null Fld1 and a set Fld2 counts as neither single nor double.
        /// </summary>
        public bool IsSingleRecordField
        {
            get { return myFld1 != null && myFld2 == null; }
        }

        public bool IsDoubleRecordFiled
        {
            get { return myFld1 != null && myFld2 != null; }
        }

        /// <summary>
        /// Matches only single-field columns, so a two-field column such as BidAsk never matches a
        /// RecordField, even one of its own.
        /// </summary>
        public bool Is(RecordField f)
        {
            return IsSingleRecordField && f == myFld1;
        }

        /// <summary>
        /// Both IsName and IsCaption compare with culture-invariant, case-insensitive rules, so
        /// "chg" matches the "Chg" column.
        /// </summary>
        public bool IsName(string name)
        {
            return string.Equals(myName, name, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool IsCaption(string caption)
        {
            return string.Equals(myCaption, caption, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Accepts either the column's name or its caption. The name is tried first.
        /// </summary>
        public bool Is(string fldName)
        {
            if (IsName(fldName)) return true;
            if (IsCaption(fldName)) return true;
            return false;
        }

        /// <summary>
        /// Compares names only. Two columns with the same name but different fields count as the
        /// same.
        /// </summary>
        public bool Is(SMField fld)
        {
            return IsName(fld.Name);
        }

        /// <summary>
        /// Each check compares by name with one of the static columns below.
        /// </summary>
        public bool IsSymbolName { get { return Is(SMField.SymbolName); } }
        public bool IsBid { get { return Is(SMField.Bid); } }
        public bool IsAsk { get { return Is(SMField.Ask); } }
        public bool IsBidAsk { get { return Is(SMField.BidAsk); } }
        public bool IsBidSize { get { return Is(SMField.BidSize); } }
        public bool IsAskSize { get { return Is(SMField.AskSize); } }
        public bool IsBidAskSize { get { return Is(SMField.BidAskSize); } }
        public bool IsLast { get { return Is(SMField.Last); } }
        public bool IsTradeSize { get { return Is(SMField.TradeSize); } }
        public bool IsChg { get { return Is(SMField.Chg); } }
        public bool IsLastChg { get { return Is(SMField.LastChg); } }
        public bool IsTime { get { return Is(SMField.Time); } }
        public bool IsPrev { get { return Is(SMField.Prev); } }
        public bool IsNewSettle { get { return Is(SMField.NewSettle); } }
        public bool IsSettleChg { get { return Is(SMField.SettleChg); } }


        /// <summary>
        /// Returns the first member of ALL whose name or caption matches, ignoring case, so the
        /// order of ALL decides ties. SymbolName, Bid, Ask, BidSize and AskSize are not in ALL and
        /// are never returned. Only after that scan is "Change" mapped to Chg, and that check is
        /// case-sensitive; anything else gives Empty.
        /// </summary>
        public static SMField Find(string name)
        {
            foreach (SMField f in SMField.ALL)
                if (f.Is(name))
                    return f;
            //  special case for Change
            if (name == "Change")
                return SMField.Chg;
            return SMField.Empty;
        }

        /// <summary>
        /// Only single-field members of ALL can match: Last, TradeSize, Chg, Time, Prev, NewSettle
        /// and SettleChg. Any other field, including null, gives Empty.
        /// </summary>
        public static SMField Find(RecordField fld)
        {
            foreach (SMField f in SMField.ALL)
                if (f.Is(fld))
                    return f;
            return SMField.Empty;
        }

        /// <summary>
        /// Static initializers run in the order written. The single-field columns must come before
        /// BidAsk, BidAskSize and LastChg, which read them, and all of them must come before ALL.
        /// </summary>
        public static readonly SMField SymbolName = new SMField(StandardRecordFields.SYMBOL);
        public static readonly SMField Bid = new SMField(StandardRecordFields.BID);
        public static readonly SMField Ask = new SMField(StandardRecordFields.ASK);
        /// <summary>
        /// Built from the Bid and Ask columns, so GetFldAt(0) is the bid field and GetFldAt(1) is
        /// the ask field.
        /// </summary>
        public static readonly SMField BidAsk = new SMField("B/A", "B/A", SMField.Bid, SMField.Ask);
        public static readonly SMField BidSize = new SMField(StandardRecordFields.BID_SIZE);
        public static readonly SMField AskSize = new SMField(StandardRecordFields.ASK_SIZE);
        public static readonly SMField BidAskSize = new SMField("Size", "Size", SMField.BidSize, SMField.AskSize);
        public static readonly SMField Last = new SMField(StandardRecordFields.LAST);
        /// <summary>
        /// Sets the name and caption explicitly to "TSize" instead of taking them from the record
        /// field.
        /// </summary>
        public static readonly SMField TradeSize = new SMField("TSize", "TSize", StandardRecordFields.TRADE_SIZE);
        public static readonly SMField Chg = new SMField("Chg", "Chg", StandardRecordFields.NET_CHANGE);
        public static readonly SMField LastChg = new SMField("L/C", "L/C", SMField.Last, SMField.Chg);
        public static readonly SMField Time = new SMField("Time", "Time", StandardRecordFields.LAST_TIME);
        public static readonly SMField Prev = new SMField("Prev", "Prev", StandardRecordFields.PREV_SETTLE);
        public static readonly SMField NewSettle = new SMField("Settle", "Settle", StandardRecordFields.NEW_SETTLE);
        public static readonly SMField SettleChg = new SMField("SChg", "SChg", StandardRecordFields.SETTLE_CHANGE);

        /// <summary>
        /// Gives the search order for both Find methods. An entry placed here before the static
        /// field it names is initialized would be null.
        /// </summary>
        public static readonly SMField[] ALL = new SMField[] {
            SMField.BidAsk,
            SMField.BidAskSize,
            SMField.Last,
            SMField.TradeSize,
            SMField.Chg,
            SMField.LastChg,
            SMField.Time,
            SMField.Prev,
            SMField.NewSettle,
            SMField.SettleChg
        };
    }
}
