/*
 * A single dictionary for the process that maps FontKey.ToString() to a FontRecord and counts its
 * users. GetRecord creates a missing record and raises its count. ReleaseRecord lowers the count,
 * and at zero it removes and disposes the record. ReleaseAllFonts frees the drawing objects of all
 * records but keeps their entries.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace AvalancheResources {
    internal class FontRecordCollection:DictionaryBase {
        // Holders release records from the finalizer thread too, so getting and releasing
        // take the collection's lock, as PenHolder does.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public FontRecord GetRecord(FontKey key) {
            // Keys with equal family, size and style produce the same string, for example
            // "Arial:10:Regular", and so share one record.
            string       hash = key.ToString();
            FontRecord rec =Dictionary[hash] as FontRecord;
            if(rec == null) {
                rec=new FontRecord(key);
                Dictionary[hash] = rec;
            }
            rec.myRefCount++;
            return rec;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ReleaseRecord(FontRecord rec) {
            // A release on a record that is already at zero is ignored, so the count never goes
            // negative.
            if(rec.myRefCount >0){
                rec.myRefCount--;
                if(rec.myRefCount == 0) {
                    // The string is rebuilt from the record's own key copy, so it matches the one
                    // GetRecord stored. The record is removed before disposal so that a later
                    // request builds a fresh one.
                    Dictionary.Remove(rec.myKey.ToString());
                    rec.Dispose();
                }
            }
        }
        /// <summary>
        /// Entries and counts are kept, and only the Font objects and handles are freed. Holders
        /// keep their records, which rebuild on next use.
        /// </summary>
        public void ReleaseAllFonts(){
            foreach(DictionaryEntry entry in Dictionary ) {
                FontRecord rec = entry.Value as FontRecord;
                if(rec != null){
                    rec.ReleaseFont();
                }
            }
        }
        public static FontRecordCollection Instance {
            get {
                // The single instance is created on first access.
                if(ourFontRecordCollection== null) {
                    ourFontRecordCollection= new FontRecordCollection();
                }
                return ourFontRecordCollection;
            }
        }
        private static FontRecordCollection ourFontRecordCollection;
    }

}
