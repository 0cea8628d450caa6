/*
 * Wraps a ZEDataRecord in a RecordProxy and lets callers reach the underlying record.
 */
using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ZEDataRecordProxy : RecordProxy
    {
        /// <summary>
        /// The reference count is raised before the record is returned, so the caller owns one
        /// reference. A null base record returns null.
        /// </summary>
        public ZEDataRecord GetInnerRecord()
        {
            if (BaseRecord != null)
                BaseRecord.IncrementRefCount();
            return BaseRecord as ZEDataRecord;
        }

        public ZEDataRecordProxy(ZEDataRecord zeRecord)
            : base(zeRecord)
        {

        }
    }
}
