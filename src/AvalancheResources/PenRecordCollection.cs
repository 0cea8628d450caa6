/*
 * A single dictionary for the process that maps PenKey.ToString() to a PenRecord and counts its
 * users. GetRecord creates a missing record and raises its count. ReleaseRecord lowers the count,
 * and at zero it removes and disposes the record. ReleaseAllPens frees the drawing objects of
 * every record but keeps its entry and count.
 */
using System.Collections;

namespace AvalancheResources {
    internal class PenRecordCollection:DictionaryBase {
        public PenRecord GetRecord(PenKey key) {
            // Pens with the same ARGB value and rounded width produce the same string, for example
            // "-16777216:1", and so share one record.
            string       hash = key.ToString();
            PenRecord rec =Dictionary[hash] as PenRecord;
            if(rec == null) {
                rec=new PenRecord(key);
                Dictionary[hash] = rec;
            }
            rec.myRefCount++;
            return rec;
        }
        public void ReleaseRecord(PenRecord rec) {
            // Each release must match one earlier GetRecord. The record is removed and disposed
            // only when the count reaches exactly zero.
            rec.myRefCount--;
            if(rec.myRefCount == 0) {
                // The entry is removed before disposal, so the next request for this key builds a
                // fresh record.
                Dictionary.Remove(rec.myKey.ToString());
                rec.Dispose();
            }

        }
        public void ReleaseAllPens(){
            // Entries and counts are kept, and only the Pen objects and handles are freed. They
            // rebuild on next access.
            foreach(DictionaryEntry entry in Dictionary ) {
                PenRecord rec = entry.Value as PenRecord;
                if(rec != null){
                    rec.ReleasePen();
                }
            }
        }
        public static PenRecordCollection Instance {
            get {
                // The single instance is created on first access.
                if(ourPenRecordCollection== null) {
                    ourPenRecordCollection= new PenRecordCollection();
                }
                return ourPenRecordCollection;
            }
        }
        private static PenRecordCollection ourPenRecordCollection;
    }

}
