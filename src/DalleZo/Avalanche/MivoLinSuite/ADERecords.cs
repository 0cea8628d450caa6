/*
 * Maps the program's standard record fields to pairs of a numeric field id and a type code.
 * FieldMapper keeps a single Hashtable in a static field. BuildFieldsMap fills it when the one
 * instance is first created through Instance, and FindFieldInfo looks fields up in it.
 * RecordFieldInfo carries one such pair, and IsValid reports whether both parts are set. A field
 * with no entry, or with a null entry, gives null from FindFieldInfo, so callers must check for
 * null before calling IsValid.
 */
using DalleZo.Avalanche.Drivers.Utilities;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.UDBCBridgeLib;
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Avalanche.MivoLinSuite
{
    /// <summary>
    /// This class exposes AVL and ADE pieces of information so that we can do cross domain interopration.
    /// </summary>
    public class RecordFieldInfo
    {
        /// <summary>
        /// Starts at -1, which IsValid treats as unset; the constructor always overwrites it, so -1
        /// remains only when a caller passes it.
        /// </summary>
        public int FieldId = -1;
        /// <summary>
        /// Starts at -1, but IsValid checks this field against FieldTypes.AVLEMPTY, not against -1.
        /// </summary>
        public int FieldTypeCode = -1;

        public RecordFieldInfo(int fieldId, int typeCode)
        {
            FieldId = fieldId;
            FieldTypeCode = typeCode;
        }

        /// <summary>
        /// U1 marshals the result as a one-byte boolean for native callers. The method returns true
        /// only when the id is not -1 and the type code is not FieldTypes.AVLEMPTY.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsValid()
        {
            if (FieldId != -1
                && FieldTypeCode != FieldTypes.AVLEMPTY)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    class FieldMapper
    {
        /// <summary>
        /// Created on the first read of Instance and then reused; the lookup data lives in the
        /// static ourFieldsMap, not in this object.
        /// </summary>
        private static FieldMapper ourFieldMapper = null;

        public static FieldMapper Instance
        {
            get
            {
                // The first read constructs the mapper, which builds the map; every later read
                // returns that same object.
                if (ourFieldMapper == null)
                {
                    ourFieldMapper = new FieldMapper();
                }
                return ourFieldMapper;
            }
        }

        /// <summary>
        /// A missing key and a key stored with a null value (SYMBOL) both return null, so a null
        /// result does not tell the caller which case occurred. The as cast also yields null for
        /// any stored value that is not a RecordFieldInfo.
        /// </summary>
        public RecordFieldInfo FindFieldInfo(RecordField field)
        {
            if (ourFieldsMap.Contains(field))
            {
                return ourFieldsMap[field] as RecordFieldInfo;
            }
            return null;
        }

        /// <summary>
        /// Protected, so outside code goes through Instance. Each construction rebuilds the static
        /// map, replacing the one that earlier instances read.
        /// </summary>
        protected FieldMapper()
        {
            BuildFieldsMap();
        }
        
        /// <summary>
        /// Hashtable.Add throws ArgumentException when the key is already present, so each
        /// StandardRecordFields key may appear only once below. Values may repeat, and several ids
        /// and type codes do.
        /// </summary>
        private static void BuildFieldsMap()
        {
            ourFieldsMap = new System.Collections.Hashtable();

            // SYMBOL is present as a key with a null value: Contains is true for it, yet
            // FindFieldInfo still returns null.
            ourFieldsMap.Add(StandardRecordFields.SYMBOL, null);
            // Each entry passes the field id first and the type code second. For example,
            // LISTEXCHANGE gets FieldId 60007 and FieldTypeCode 4.
            ourFieldsMap.Add(StandardRecordFields.LISTEXCHANGE, new RecordFieldInfo(60007, 4));
            ourFieldsMap.Add(StandardRecordFields.BIDEXCHANGE, new RecordFieldInfo(60008, 4));
            ourFieldsMap.Add(StandardRecordFields.ASKEXCHANGE, new RecordFieldInfo(60009, 4));
            ourFieldsMap.Add(StandardRecordFields.TRADEEXCHANGE, new RecordFieldInfo(60010, 4));
            ourFieldsMap.Add(StandardRecordFields.TICK, new RecordFieldInfo(60011, 4));
            ourFieldsMap.Add(StandardRecordFields.BIDTICK, new RecordFieldInfo(20004, 0));
            ourFieldsMap.Add(StandardRecordFields.OPEN, new RecordFieldInfo(4, 2));
            ourFieldsMap.Add(StandardRecordFields.HIGH, new RecordFieldInfo(5, 2));
            ourFieldsMap.Add(StandardRecordFields.LOW, new RecordFieldInfo(6, 2));
            ourFieldsMap.Add(StandardRecordFields.CLOSE, new RecordFieldInfo(3, 2));
            ourFieldsMap.Add(StandardRecordFields.VOLUME, new RecordFieldInfo(10001, 2));
            ourFieldsMap.Add(StandardRecordFields.OPEN_INT, new RecordFieldInfo(10004, 2));
            ourFieldsMap.Add(StandardRecordFields.LAST, new RecordFieldInfo(2, 2));
            ourFieldsMap.Add(StandardRecordFields.ASK, new RecordFieldInfo(8, 2));
            ourFieldsMap.Add(StandardRecordFields.BID, new RecordFieldInfo(9, 2));
            ourFieldsMap.Add(StandardRecordFields.ASK_SIZE, new RecordFieldInfo(10005, 2));
            ourFieldsMap.Add(StandardRecordFields.BID_SIZE, new RecordFieldInfo(10006, 2));
            ourFieldsMap.Add(StandardRecordFields.NET_CHANGE, new RecordFieldInfo(10, 2));
            ourFieldsMap.Add(StandardRecordFields.TRADEPRICE, new RecordFieldInfo(1, 2));
            ourFieldsMap.Add(StandardRecordFields.TRADE_SIZE, new RecordFieldInfo(10003, 2));
            ourFieldsMap.Add(StandardRecordFields.DATACHANGETIME, new RecordFieldInfo(30003, 8));
            ourFieldsMap.Add(StandardRecordFields.UPC, new RecordFieldInfo(40001, 1));
            ourFieldsMap.Add(StandardRecordFields.ISFUTURE, new RecordFieldInfo(40002, 1));
            ourFieldsMap.Add(StandardRecordFields.ISLOWCOST, new RecordFieldInfo(40003, 1));
            ourFieldsMap.Add(StandardRecordFields.ISFREE, new RecordFieldInfo(40004, 1));
            ourFieldsMap.Add(StandardRecordFields.ISOPTION, new RecordFieldInfo(40005, 1));
            ourFieldsMap.Add(StandardRecordFields.ISTRADE, new RecordFieldInfo(40006, 1));
            ourFieldsMap.Add(StandardRecordFields.ISQUOTE, new RecordFieldInfo(40007, 1));
            ourFieldsMap.Add(StandardRecordFields.ISREALTIMEBID, new RecordFieldInfo(40008, 1));
            ourFieldsMap.Add(StandardRecordFields.ISREALTIMEASK, new RecordFieldInfo(40009, 1));
            ourFieldsMap.Add(StandardRecordFields.ISSNAPSHOT, new RecordFieldInfo(40010, 1));
            ourFieldsMap.Add(StandardRecordFields.ISREADY, new RecordFieldInfo(40011, 1));
            ourFieldsMap.Add(StandardRecordFields.ISLASTVALID, new RecordFieldInfo(40012, 1));
            ourFieldsMap.Add(StandardRecordFields.ISINTERNATIONAL, new RecordFieldInfo(40013, 1));
            ourFieldsMap.Add(StandardRecordFields.ISFORMT, new RecordFieldInfo(40014, 1));
            ourFieldsMap.Add(StandardRecordFields.ISREALTIME, new RecordFieldInfo(40015, 1));
            ourFieldsMap.Add(StandardRecordFields.ISBIDWANTED, new RecordFieldInfo(40016, 1));
            ourFieldsMap.Add(StandardRecordFields.ISASKWANTED, new RecordFieldInfo(40017, 1));
            ourFieldsMap.Add(StandardRecordFields.ISUNPRICEDBID, new RecordFieldInfo(40018, 1));
            ourFieldsMap.Add(StandardRecordFields.ISUNPRICEDASK, new RecordFieldInfo(40019, 1));
            ourFieldsMap.Add(StandardRecordFields.HIGH52WEEK, new RecordFieldInfo(18, 2));
            ourFieldsMap.Add(StandardRecordFields.LOW52WEEK, new RecordFieldInfo(19, 2));
            ourFieldsMap.Add(StandardRecordFields.DATE52WEEKHIGH, new RecordFieldInfo(30015, 8));
            ourFieldsMap.Add(StandardRecordFields.DATE52WEEKLOW, new RecordFieldInfo(30014, 8));

            ourFieldsMap.Add(StandardRecordFields.COMPANYNAME, new RecordFieldInfo(60018, 4));
            ourFieldsMap.Add(StandardRecordFields.ASSETS, new RecordFieldInfo(60022, 2));
            ourFieldsMap.Add(StandardRecordFields.AVERAGE_VOLUME, new RecordFieldInfo(10007, 2));
            ourFieldsMap.Add(StandardRecordFields.COUPON, new RecordFieldInfo(60023, 2));
            ourFieldsMap.Add(StandardRecordFields.CURRENCY_CODE, new RecordFieldInfo(60024, 4));
            ourFieldsMap.Add(StandardRecordFields.CUSIP, new RecordFieldInfo(60026, 4));
            ourFieldsMap.Add(StandardRecordFields.DESCRIPTION, new RecordFieldInfo(60027, 4));
            ourFieldsMap.Add(StandardRecordFields.KASSAPRICE, new RecordFieldInfo(14, 2));
            ourFieldsMap.Add(StandardRecordFields.MATURITY, new RecordFieldInfo(60028, 32));
            ourFieldsMap.Add(StandardRecordFields.MATURITY_DATE, new RecordFieldInfo(60029, 8));
            ourFieldsMap.Add(StandardRecordFields.MID_PRICE, new RecordFieldInfo(15, 2));
            ourFieldsMap.Add(StandardRecordFields.NAV, new RecordFieldInfo(12, 2));
            ourFieldsMap.Add(StandardRecordFields.SOES_SIZE, new RecordFieldInfo(60030, 2));
            ourFieldsMap.Add(StandardRecordFields.CDATE, new RecordFieldInfo(30016, 4));
            ourFieldsMap.Add(StandardRecordFields.YIELD_7DAY, new RecordFieldInfo(26, 2));
            ourFieldsMap.Add(StandardRecordFields.YIELD_7DAY_EFF, new RecordFieldInfo(27, 2));
            ourFieldsMap.Add(StandardRecordFields.FORMT_LAST, new RecordFieldInfo(16, 2));
            ourFieldsMap.Add(StandardRecordFields.DELAY, new RecordFieldInfo(60032, 32));
            ourFieldsMap.Add(StandardRecordFields.PREV_SETTLE, new RecordFieldInfo(7, 2));
            ourFieldsMap.Add(StandardRecordFields.PREV_SETTLETIME, new RecordFieldInfo(30009, 8));
            ourFieldsMap.Add(StandardRecordFields.UND_INSTRUMENT, new RecordFieldInfo(60033, 4));
            ourFieldsMap.Add(StandardRecordFields.STRIKE, new RecordFieldInfo(40, 2));
            ourFieldsMap.Add(StandardRecordFields.PERCENT_CHANGE, new RecordFieldInfo(50001, 2));
            ourFieldsMap.Add(StandardRecordFields.EXPIRATION, new RecordFieldInfo(60002, 32));
            ourFieldsMap.Add(StandardRecordFields.LAST_TRADING_DAY, new RecordFieldInfo(60004, 32));
            ourFieldsMap.Add(StandardRecordFields.CALL_OR_PUT, new RecordFieldInfo(20012, 16));
            // EXCHANGE has the same id 60007 and type code 4 as LISTEXCHANGE; the two lookups
            // return equal but separate RecordFieldInfo objects.
            ourFieldsMap.Add(StandardRecordFields.EXCHANGE, new RecordFieldInfo(60007, 4));
            ourFieldsMap.Add(StandardRecordFields.CATEGORY_CODE, new RecordFieldInfo(20002, 4));
            ourFieldsMap.Add(StandardRecordFields.SUBCATEGORY_CODE, new RecordFieldInfo(20003, 4));
            ourFieldsMap.Add(StandardRecordFields.BASECODE, new RecordFieldInfo(20001, 16));
            ourFieldsMap.Add(StandardRecordFields.LAST_TIME, new RecordFieldInfo(30005, 8));
            ourFieldsMap.Add(StandardRecordFields.NEW_SETTLE, new RecordFieldInfo(11, 2));
            ourFieldsMap.Add(StandardRecordFields.SETTLEMENTTIME, new RecordFieldInfo(30017, 32));
            // NEW_SETTLETIME and SETTLEMENTTIME both map to id 30017 with type code 32.
            ourFieldsMap.Add(StandardRecordFields.NEW_SETTLETIME, new RecordFieldInfo(30017, 32));
            // DATE and LAST_TIME both map to id 30005 with type code 8.
            ourFieldsMap.Add(StandardRecordFields.DATE, new RecordFieldInfo(30005, 8));
            ourFieldsMap.Add(StandardRecordFields.UPDATE_TIME, new RecordFieldInfo(30001, 8));
            ourFieldsMap.Add(StandardRecordFields.ACC_VOLUME, new RecordFieldInfo(10013, 2));
            ourFieldsMap.Add(StandardRecordFields.OPEN2, new RecordFieldInfo(23, 2));
            ourFieldsMap.Add(StandardRecordFields.CLOSE2, new RecordFieldInfo(41, 2));
            ourFieldsMap.Add(StandardRecordFields.DTE, new RecordFieldInfo(60099, 32));
            ourFieldsMap.Add(StandardRecordFields.DTE_TD, new RecordFieldInfo(60100, 32));
            ourFieldsMap.Add(StandardRecordFields.YIELD, new RecordFieldInfo(60031, 2));
            ourFieldsMap.Add(StandardRecordFields.OPEN_TIME, new RecordFieldInfo(30007, 8));
            ourFieldsMap.Add(StandardRecordFields.POINT_VALUE, new RecordFieldInfo(60107, 2));
            ourFieldsMap.Add(StandardRecordFields.MIN_MOVE, new RecordFieldInfo(60106, 2));
            ourFieldsMap.Add(StandardRecordFields.MSTATUS, new RecordFieldInfo(20011, 32));
            ourFieldsMap.Add(StandardRecordFields.DELIVERY, new RecordFieldInfo(60109, 4));
            ourFieldsMap.Add(StandardRecordFields.CURRENT_TRADING_DAY, new RecordFieldInfo(60005, 32));
            ourFieldsMap.Add(StandardRecordFields.CONTRACTLOW, new RecordFieldInfo(22, 2));
            ourFieldsMap.Add(StandardRecordFields.CONTRACTHIGH, new RecordFieldInfo(21, 2));
            ourFieldsMap.Add(StandardRecordFields.FORWARD_TIME, new RecordFieldInfo(30035, 8));
        }

        /// <summary>
        /// Static and null until a FieldMapper is constructed. FindFieldInfo needs an instance, so
        /// the map is built before it is ever read.
        /// </summary>
        private static System.Collections.Hashtable ourFieldsMap;
    }
}
