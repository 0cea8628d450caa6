/*
 * Keeps a list of per-record view state entries, each holding a record id, an expanded flag and a
 * selected flag, and saves or restores them through an IFormatter. Rows become entries only when
 * they have a nonzero TotalRecordId. Lookup finds the entry whose RecordId equals a control's
 * TotalRecordId. Serialize writes a count and then three values per entry, in the same order that
 * Deserialize reads them back.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
    public class OSSingleTotalInfoMap : List<OSSingleTotalInfo>
    {
        public OSSingleTotalInfoMap()
            : base()
        {
        }
        public OSSingleTotalInfoMap(IFormatter formatter, Stream stream)
            : base()
        {
            Deserialize(formatter, stream);
        }

        public void AddInfo(OSSingleTotalRow stRow)
        {
            if (stRow != null)
            {
                // Rows whose TotalRecordId is zero are skipped.
                if (stRow.TotalRecordId != 0)
                {
                    OSSingleTotalInfo info = new OSSingleTotalInfo(stRow);
                    Add(info);
                }
            }
        }

        public OSSingleTotalInfo GetInfoFor(OSControl osControl)
        {
            long osRecordId = osControl.TotalRecordId;
            // Linear scan that returns the first match, so a later duplicate is never returned;
            // null means no entry matched.
            foreach (OSSingleTotalInfo info in this)
            {
                if (info.RecordId == osRecordId)
                {
                    return info;
                }
            }
            return null;
        }

        public OSSingleTotalInfo GetInfoAt(int index)
        {
            // An index at or past Count yields null rather than an exception.
            if (index >=Count)
            {
                return null;
            }
            return this[index];
        }


        public void Serialize(IFormatter formatter, Stream stream)
        {
            int count = Count;
            formatter.Serialize(stream,count);
            foreach (OSSingleTotalInfo info in this)
            {
                formatter.Serialize(stream, info.RecordId);
                formatter.Serialize(stream, info.IsExpanded);
                formatter.Serialize(stream, info.IsSelected);
            }

        }

        public void Deserialize(IFormatter formatter, Stream stream)
        {

            // Clearing first makes the stream's contents replace the current entries rather than
            // extend them.
            Clear();
            int count = (int)formatter.Deserialize(stream);
            for (int i = 0; i < count; i++)
            {
                long recordId = (long)formatter.Deserialize(stream);
                bool isExpanded = (bool)formatter.Deserialize(stream);
                bool isSelected = (bool)formatter.Deserialize(stream);
                // The constructor takes isSelected before isExpanded, which is the reverse of the
                // order they were read.
                OSSingleTotalInfo info = new OSSingleTotalInfo(recordId, isSelected, isExpanded);
                Add(info);
            }
        }


    }
}
