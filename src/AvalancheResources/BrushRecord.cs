/*
 * Keeps one shared brush per ARGB color, together with a use count. BrushRecord builds a GDI+
 * SolidBrush and a native GDI brush handle on first request. BrushRecordCollection is a single
 * dictionary for the process, keyed by Color.ToArgb(). GetRecord hands out records and raises
 * their counts. ReleaseRecord lowers the count, and at zero it removes the record and disposes it.
 * ReleaseAllBrushes frees only the drawing objects and keeps the records and counts, so the next
 * Brush or GdiBrush access builds them again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace AvalancheResources {
    class BrushRecord : IDisposable{
        public BrushRecord(Color c){
            myColor=c;
            // The count starts at zero. GetRecord raises it to 1 before any holder sees the
            // record.
            myRefCount=0;
        }

        public void Dispose() {ReleaseBrush();}

        public void ReleaseBrush(){
            if(myBrush != null){
                myBrush.Dispose();
                myBrush = null;
            }
            if(myGdiBrush != IntPtr.Zero) {
                // The native handle is not owned by the GDI+ brush, so it is deleted separately
                // through GdiBrushHelpers.
                GdiBrushHelpers.ReleaseGdiBrush(myGdiBrush);
                myGdiBrush=IntPtr.Zero;
            }

        }
        public Brush Brush {
            get{
                if(myBrush == null){
                    myBrush = new SolidBrush(myColor);
                }
                return myBrush;
            }
        }
        public IntPtr  GdiBrush {
            get{
                if(myGdiBrush == IntPtr.Zero ){
                    myGdiBrush = GdiBrushHelpers.CreateGdiBrush(myColor);
                }
                return myGdiBrush;
            }
        }

        public Color  Color{
            get{ return myColor; }
        }

        private Color myColor;
        private Brush  myBrush;
        private IntPtr myGdiBrush;
        /// <summary>
        /// Changed only under the collection's lock, in GetRecord and ReleaseRecord.
        /// </summary>
        internal int myRefCount;

    }
    internal class BrushRecordCollection : DictionaryBase {
        private static BrushRecordCollection ourBrushRecordCollection;

        // Holders release records from the finalizer thread too, so getting and releasing
        // take the collection's lock, as PenHolder does.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public BrushRecord GetRecord(Color c) {
            // Keying by ToArgb merges colors that Color equality keeps apart. Color.Red and
            // Color.FromArgb(255, 255, 0, 0) share one record, and the record keeps whichever
            // Color value created it.
            Int32       key = c.ToArgb();
            BrushRecord rec=Dictionary[key] as BrushRecord;
            if(rec == null) {
                rec=new BrushRecord(c);
                Dictionary[key] = rec;
            }
            rec.myRefCount++;
            return rec;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ReleaseRecord(BrushRecord rec) {
            // An extra release on a record that is already at zero is ignored, so the count never
            // goes negative.
            if (rec.myRefCount <= 0) return;
            rec.myRefCount--;
            if (rec.myRefCount == 0) {
                // The entry is removed before the record is disposed. A later GetRecord for the
                // same color then builds a fresh record instead of reusing the disposed one.
                Dictionary.Remove(rec.Color.ToArgb());
                rec.Dispose();
            }
        }
        public void ReleaseAllBrushes(){
            // Entries and counts stay in place and only their brush objects are freed. Holders
            // keep valid records that rebuild on next use.
            foreach(DictionaryEntry entry in Dictionary ) {
                BrushRecord rec = entry.Value as BrushRecord;
                if(rec!=null){
                    rec.ReleaseBrush();
                }
            }
        }
        public static BrushRecordCollection Instance{
            get{
                // The single instance is created on first access.
                if(ourBrushRecordCollection==null) {
                    ourBrushRecordCollection = new BrushRecordCollection();
                }
                return ourBrushRecordCollection;
            }
        }
    }
}
